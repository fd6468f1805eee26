using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Web.WebView2.Core;
using QRCoder;
using Sentry;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace SelvoNor.ViewModels;

public partial class MainViewModel
{
    /// <summary>
    /// Periodic evidence is refreshed at most every 10s unless forced.
    /// </summary>
    private void RefreshRuntimeDiagnosticEvidence(bool force = false)
    {
        long now = Environment.TickCount64;
        // This is a tick-count difference. For example, if the last snapshot was at 5,000 and now
        // is 12,000, the difference is 7,000, which is under 10,000, so the refresh is skipped.
        if (!force && unchecked(now - _lastDiagnosticSnapshotAt) < 10_000) return;
        // The timestamp is stored before the snapshot is attempted, so a failing snapshot also
        // waits the full 10 s before the next try.
        _lastDiagnosticSnapshotAt = now;

        try
        {
            var snapshot = GetRuntimeDiagnosticSnapshot();
            ApprovedDiagnosticContext.Shared.Update(
                snapshot, TelemetryService.IsEnabled && AppSettings.Instance.Get<bool>("CrashReportingEnabled", true), now);
            Logger.Log("RuntimeEvidence", snapshot.ToJsonString());
        }
        catch (Exception ex)
        {
            // Only the exception type name is logged.
            Logger.Log("RuntimeEvidence", "snapshot unavailable type=" + ex.GetType().Name);
        }
    }

    internal void EvaluateHardwareGiftPrompt()
    {
        bool hardwareGift = _entitlementStore.TryGetMembershipV2(out CommercialMembershipV2 membership, out _)
            && membership.Sources.Any(source => HardwareGiftPromptPolicy.IsHardwareOrderGift(source.Source, source.SourceId));
        bool shown = AppSettings.Instance.Get<bool>("hardware_gift_prompt_shown_v3", false);
        if (!HardwareGiftPromptPolicy.ShouldShow(IsPririliaDevice, hardwareGift, shown)) return;
        // The flag is persisted before the prompt becomes visible, so the prompt is offered at
        // most once even if it is never dismissed.
        AppSettings.Instance.Set("hardware_gift_prompt_shown_v3", true);
        IsHardwareGiftPromptVisible = true;
    }

    internal Uri? HardwareGiftClaimUri
        => MembershipPortalLinks.TryForRegion(AccountEndpoint.Region, UsesStagingWebsite)?.Activate;

    internal void NotifyHighlightWave2ReplayStopped()
    {
        if (HighlightDetectionService.ShadowV21Enabled && !_hlShadowRecordingBound)
            HighlightDetectionService.Shadow.NoteReplayStopped();
    }

    internal void NotifyHighlightWave2CaptureStopped()
    {
        // Finalizing is forced only when no recording is running or being finalized.
        if (HighlightDetectionService.ShadowV21Enabled && !IsRecording && !IsFinalizingRecording)
            HighlightDetectionService.Shadow.ForceFinalizeCurrentSession();
    }

    public bool HasLutDraft => _lutDraft is not null;

    public string? SelectedBuiltinLutId => _lutSelectedBuiltinId;

    /// <summary>
    /// Applying also requires active capture.
    /// </summary>
    public bool CanApplyLutDraft => _lutDraftDirty && CanEditLut && _captureService.IsCapturing;

    public bool IsLightStudioNew => !AppSettings.Instance.Get<bool>("LightStudioFeatureSeenV2", false);

    /// <summary>UI slider range is 0-100; the native strength is clamped to 0-1.</summary>
    public double LutStrength
    {
        // Stored strength runs 0 to 1, so 0.35 reads as 35.
        get => _lutStrength * 100d;
        set
        {
            if (IsLutMutationLocked) return;
            // For example, a slider value of 150 becomes 1 and -5 becomes 0.
            float normalized = Math.Clamp((float)value / 100f, 0f, 1f);
            // Changes under 0.0001, which is 0.01 on the slider, are ignored.
            if (Math.Abs(normalized - _lutStrength) < 0.0001f) return;
            QueueLutStrength(normalized);
        }
    }

    internal Func<bool> CaptureLutOutputAdmission()
    {
        bool enabled = _isLutEnabled;
        var recipe = _lutDraft;
        string? lookId = _lutSelectedBuiltinId;
        // Both the state captured when this was created and the state at call time must be
        // allowed, so a look or entitlement change in between denies output admission.
        return () => (!enabled || LutRecipeAllowed(recipe, lookId)) &&
            (!_isLutEnabled || LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId));
    }

    private bool LutRecipeAllowed(CanonicalLutPayload? payload, string? id)
    {
        // A null payload has nothing to gate. A null id means a custom LUT. Ids that are neither
        // built-in nor monitor looks are gated as online LUTs.
        if (payload is null) return true;
        if (id is null) return IsCustomLutUnlocked;
        if (LutContractGenerated.BuiltinLooks.Any(look => look.Id == id)) return CanUseBuiltinLook(id);
        if (MonitorColorChecks.Looks.Any(look => look.Id == id)) return IsExposureMonitorUnlocked;
        // Without membership V2, online LUTs are always allowed.
        return !_entitlementStore.UsesMembershipV2
            || (_entitlementStore.TryGetMembershipV2(out var membership, out var now)
                && membership.Allows("image.online_luts", now));
    }

    private bool ReportLutAccessDenied(string? id, Action<MembershipGateNotice>? present = null)
    {
        if (id is null) return ReportMembershipAccessDenied(
            "lut/custom_required", MinimumFeatureTier(WindowsMembershipFeature.CustomLut),
            "image.custom_lut", present);
        if (LutContractGenerated.BuiltinLooks.Any(look => look.Id == id)) return ReportMembershipAccessDenied(
            "lut/pro_required", MinimumBuiltinLookTier(id), "image.builtin_luts", present);
        if (MonitorColorChecks.Looks.Any(look => look.Id == id)) return ReportMembershipAccessDenied(
            "pro/exposure_locked", MinimumFeatureTier(WindowsMembershipFeature.ExposureMonitor),
            "monitor.exposure_color", present);
        return ReportMembershipAccessDenied(
            "lut/pro_required", MinimumPublishedTier("image.online_luts",
                WindowsMembershipTier.Free), "image.online_luts", present);
    }

    private async Task ReconcileLutPreviewAfterOutputUnderGateAsync()
    {
        // Once disposal has started, nothing is reconciled.
        if (Volatile.Read(ref _disposeStarted) != 0) return;
        if (RequiresNeutralLutPreview) { PrepareLutPreviewForRawOutputUnderGate(); return; }
        if (!_captureService.IsCapturing || !_isLutEnabled || _lutDraft is null) return;
        if (!LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId))
        {
            // No pause happens while output is frozen, so recording or finalizing output keeps its
            // current look.
            if (!HasFrozenLutOutput) PauseLutPreviewUnderGate();
            return;
        }
        // Identity, payload, look id and strength are captured before the await, because the LUT
        // state can change while the apply runs.
        var current = CaptureLutIdentity();
        var payload = _lutDraft;
        string? lookId = _lutSelectedBuiltinId;
        float strength = _lutStrength;
        var result = await ApplyColorRecipeAsync(payload.Bytes, strength, payload.SkinSmoothingAmount);
        // After the await, a changed identity or a revoked entitlement pauses the preview instead
        // of publishing a result for stale state.
        if (!current() || !LutRecipeAllowed(payload, lookId))
        {
            if (!HasFrozenLutOutput) PauseLutPreviewUnderGate();
            NotifyLutStateChanged(); return;
        }
        // The result is published only if the draft is still the same object that was applied.
        if (_captureService.IsCapturing && !RequiresNeutralLutPreview && _isLutEnabled && ReferenceEquals(payload, _lutDraft))
        {
            PublishLutResult(result, expectRgb24: false);
            Logger.Log("LUT", $"preview restored after raw output status={result.Status}");
            NotifyLutStateChanged();
        }
    }

    private async Task ReconcileLutPreviewAfterOutputAsync()
    {
        using var transition = await _lutOutputTransitionGate
            .EnterAsync(CancellationToken.None);
        await ReconcileLutPreviewAfterOutputUnderGateAsync();
    }

    private void QueueLutStrength(double next)
    {
        // Only the latest requested strength is kept, and a single drain loop runs at a time.
        _pendingLutStrength = (float)next;
        if (_updatingLutStrength) return;
        _updatingLutStrength = true;
        _lutStrengthUpdateTask = DrainLutStrengthAsync();
    }
}

/*
 * Manages the colour-look preview for the main view model. It tracks a draft payload and a
 * committed payload, the strength, the enabled flag and the selected look id, and uses entitlement
 * rules to decide whether a look may run. Enabling, builtin selection and strength edits each take
 * an operation token and `_lutOutputTransitionGate`, then call the preview controller through a
 * software style session or the native core. The view model's fields change only after
 * `PublishLutResult` accepts the result. Strength edits and builtin selections are coalesced so
 * that the latest request wins and only one drain loop runs at a time. The file also throttles
 * diagnostic snapshots, decides when to show the hardware-gift prompt, and snapshots the committed
 * look for the studio single view.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Capture;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Signals;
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
using SelvoNor.Audio;

namespace SelvoNor.ViewModels;

public partial class MainViewModel
{
    /// <summary>
    /// Periodic evidence is refreshed at most every 10s unless forced.
    /// </summary>
    private void RefreshRuntimeDiagnosticEvidence(bool force = false)
    {
        // The throttle uses unchecked tick subtraction with a 10,000 ms window. For example,
        // last=5,000 and now=12,000 gives 7,000, so the call returns early. The timestamp is
        // stored before the try, so a failed snapshot still blocks retries for the whole window.
        long now = Environment.TickCount64;
        if (!force && unchecked(now - _lastDiagnosticSnapshotAt) < 10_000) return;
        _lastDiagnosticSnapshotAt = now;

        try
        {
            var snapshot = GetRuntimeDiagnosticSnapshot();
            // Sharing is allowed only when telemetry is enabled and the CrashReportingEnabled
            // setting is true, which is its default.
            ApprovedDiagnosticContext.Shared.Update(
                snapshot, TelemetryService.IsEnabled && AppSettings.Instance.Get<bool>("CrashReportingEnabled", true), now);
            Logger.Log("RuntimeEvidence", snapshot.ToJsonString());
        }
        catch (Exception ex)
        {
            // Only the exception's type name is logged, not its message.
            Logger.Log("RuntimeEvidence", "snapshot unavailable type=" + ex.GetType().Name);
        }
    }

    internal void EvaluateHardwareGiftPrompt()
    {
        // The gift flag is true only when the membership V2 read succeeds and at least one source
        // qualifies as a hardware-order gift.
        bool hardwareGift = _entitlementStore.TryGetMembershipV2(out CommercialMembershipV2 membership, out _)
            && membership.Sources.Any(source => HardwareGiftPromptPolicy.IsHardwareOrderGift(source.Source, source.SourceId));
        bool shown = AppSettings.Instance.Get<bool>("hardware_gift_prompt_shown_v3", false);
        if (!HardwareGiftPromptPolicy.ShouldShow(IsPririliaDevice, hardwareGift, shown)) return;
        // The shown flag is saved before the prompt becomes visible, so the prompt appears at most
        // once for this settings key.
        AppSettings.Instance.Set("hardware_gift_prompt_shown_v3", true);
        IsHardwareGiftPromptVisible = true;
    }

    internal void DismissHardwareGiftPrompt() => IsHardwareGiftPromptVisible = false;

    /// <summary>
    /// This is null when no portal links exist for the region.
    /// </summary>
    internal Uri? HardwareGiftClaimUri
        => MembershipPortalLinks.TryForRegion(AccountEndpoint.Region, UsesStagingWebsite)?.Activate;

    internal void NotifyHighlightWave2ReplayStopped()
    {
        if (HighlightDetectionService.ShadowV21Enabled && !_hlShadowRecordingBound)
            HighlightDetectionService.Shadow.NoteReplayStopped();
    }

    internal void NotifyHighlightWave2CaptureStopped()
    {
        if (HighlightDetectionService.ShadowV21Enabled && !IsRecording && !IsFinalizingRecording)
            HighlightDetectionService.Shadow.ForceFinalizeCurrentSession();
    }

    public bool IsNativeSpatialPreviewAvailable
        => _captureService.IsNativeCoreActive && PreviewFXAA.Supported;

    public string LutDisplayName
        => _lutDraft?.Title ?? L10n.L("lut/neutral");

    public string LutStatus
        => string.IsNullOrEmpty(_lutStatus) ? L10n.L("lut/status_neutral") : _lutStatus;

    public bool HasLutDraft => _lutDraft is not null;

    public string? SelectedBuiltinLutId => _lutSelectedBuiltinId;

    /// <summary>
    /// The look's own name appears only when a draft exists and the look is enabled.
    /// </summary>
    public string LightStudioEntryLabel
        => HasLutDraft && IsLutEnabled ? LutDisplayName : L10n.L("lut/entry_title");

    public bool IsLutDraftDirty => _lutDraftDirty;

    /// <summary>
    /// Editing is blocked in director mode, while the in-flight operation counter is nonzero, or
    /// while mutation is locked.
    /// </summary>
    public bool CanEditLut
        => !IsDirectorMode && Volatile.Read(ref _lutOperationInFlight) == 0
            && !IsLutMutationLocked;

    /// <summary>
    /// Apply also needs capture to be running, but cancel does not.
    /// </summary>
    public bool CanApplyLutDraft => _lutDraftDirty && CanEditLut && _captureService.IsCapturing;

    public bool CanCancelLutDraft => _lutDraftDirty && CanEditLut;

    public bool IsLutEnabled => _isLutEnabled;

    /// <summary>
    /// Builds the snapshot from the committed state, not the draft. Builtin ids are passed by id
    /// with no cube. Custom, monitor-check and other ids get a copy of the cube bytes and are
    /// replaced by a `StudioLookStore` address. If the director look is refused, the look and cube
    /// are dropped and `policyDenied` is set. The beauty recipe is included only when it is
    /// enabled.
    /// </summary>
    internal StudioSingleViewAppearance CaptureSingleViewAppearance()
    {
        StudioPictureLook? look = null;
        byte[]? cube = null;
        bool policyDenied = false;
        if (_isLutEnabled && _lutCommitted is CanonicalLutPayload payload
            && LutRecipeAllowed(payload, _lutCommittedBuiltinId))
        {
            string? id = _lutCommittedBuiltinId;
            if (id is null || !LutContractGenerated.BuiltinLooks.Any(item => item.Id == id))
            {
                cube = payload.Bytes.ToArray();
                id = StudioLookStore.Address(cube, id is not null,
                    MonitorColorChecks.Looks.Any(item => item.Id == id));
            }
            // The display name has control characters removed and is cut to 128 characters. A null
            // title becomes an empty name.
            look = new(id, _lutCommittedStrength) { DisplayName = new string((payload.Title ?? "").Where(c => !char.IsControl(c)).Take(128).ToArray()) };
            if (!CanUseDirectorLook(id)) { look = null; cube = null; policyDenied = true; }
        }
        return new(new((float)ActiveFilter.Brightness, (float)ActiveFilter.Contrast, (float)ActiveFilter.Saturation),
            look, ActiveBeautyRecipe.Smoothing, IsMirrored, cube, policyDenied,
            ActiveBeautyRecipe.Enabled ? ActiveBeautyRecipe : null);
    }

    public bool IsLightStudioNew => !AppSettings.Instance.Get<bool>("LightStudioFeatureSeenV2", false);

    public double LightStudioNewOpacity => IsLightStudioNew ? 1 : 0;

    public void MarkLightStudioSeen()
    {
        // The early return avoids rewriting the setting and raising notifications again after the
        // feature has been seen.
        if (!IsLightStudioNew) return;
        AppSettings.Instance.Set("LightStudioFeatureSeenV2", true);
        OnPropertyChanged(nameof(IsLightStudioNew));
        OnPropertyChanged(nameof(LightStudioNewOpacity));
    }

    /// <summary>UI slider range is 0-100; the native strength is clamped to 0-1.</summary>
    public double LutStrength
    {
        // Internal strength runs from 0 to 1, so 0.35 shows as 35 on the slider.
        get => _lutStrength * 100d;
        set
        {
            if (IsLutMutationLocked) return;
            // A value of 150 becomes 1.5 and clamps to 1, and -5 clamps to 0. Changes under 0.0001
            // (0.01 on the slider) are ignored. `_lutStrength` itself is written later by the
            // drain loop.
            float normalized = Math.Clamp((float)value / 100f, 0f, 1f);
            if (Math.Abs(normalized - _lutStrength) < 0.0001f) return;
            QueueLutStrength(normalized);
        }
    }

    private bool IsLutMutationLocked => IsDirectorMode;

    private bool RequiresNeutralLutPreview => false;

    /// <summary>
    /// Output counts as frozen while recording, while either recorder or instant replay is
    /// finalizing media, while the studio owns output, or while a studio recording cannot start. In
    /// those states a refused look is not cleared from the preview.
    /// </summary>
    private bool HasFrozenLutOutput =>
        _recordingService.IsRecording || _recordingService.HasPendingMediaFinalization
            || _instantReplay.HasPendingMediaFinalization || StudioSession.HasOutputOwnership
            || !StudioRecordingLifetime.CanStart;

    private void PauseLutPreviewUnderGate()
    {
        // A success, or a missing renderer, turns the look off locally. Any other failure is
        // published and leaves `_isLutEnabled` unchanged.
        var result = ClearColorRecipe();
        if (result.IsSuccess || result.Status is LutNativeApplyStatus.RendererUnavailable)
        {
            _isLutEnabled = false;
            _lutStatus = L10n.L("lut/status_neutral");
        }
        else PublishLutResult(result, expectRgb24: false);
        NotifyLutStateChanged();
    }

    internal Task ReconcileLutEntitlementAtBoundaryAsync(Task? completion = null)
        => ReconcileMembershipEntitlementAsync(completion);

    private bool PrepareLutPreviewForRawOutputUnderGate()
    {
        // Returns true when the look is off or allowed. Otherwise it returns whatever the denial
        // report returns.
        if (!_isLutEnabled || LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId)) return true;
        return ReportLutAccessDenied(_lutSelectedBuiltinId);
    }

    internal Func<bool> CaptureLutOutputAdmission()
    {
        // The state is captured at call time. The returned predicate requires both the captured
        // state and the state at evaluation time to be allowed, so switching to a refused look or
        // losing entitlement later fails admission.
        bool enabled = _isLutEnabled;
        var recipe = _lutDraft;
        string? lookId = _lutSelectedBuiltinId;
        return () => (!enabled || LutRecipeAllowed(recipe, lookId)) &&
            (!_isLutEnabled || LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId));
    }

    private bool LutRecipeAllowed(CanonicalLutPayload? payload, string? id)
    {
        // Checks run in this order: no payload is allowed; a null id means a custom import; then
        // builtin looks; then monitor checks. Any other id is treated as an online LUT and is
        // allowed without membership V2 or when V2 grants "image.online_luts".
        if (payload is null) return true;
        if (id is null) return IsCustomLutUnlocked;
        if (LutContractGenerated.BuiltinLooks.Any(look => look.Id == id)) return CanUseBuiltinLook(id);
        if (MonitorColorChecks.Looks.Any(look => look.Id == id)) return IsExposureMonitorUnlocked;
        return !_entitlementStore.UsesMembershipV2
            || (_entitlementStore.TryGetMembershipV2(out var membership, out var now)
                && membership.Allows("image.online_luts", now));
    }

    public bool RequireBuiltinLook(string id, Action<MembershipGateNotice>? present = null)
        => ((MonitorColorChecks.Looks.Any(look => look.Id == id) ? IsExposureMonitorUnlocked : CanUseBuiltinLook(id))
            || ReportLutAccessDenied(id, present));

    private bool ReportLutAccessDenied(string? id, Action<MembershipGateNotice>? present = null)
    {
        // Picks the message key, minimum tier and feature key using the same classification as
        // `LutRecipeAllowed`.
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

    private Task<LutNativeApplyResult> ApplyColorRecipeAsync(byte[] bytes, float strength, float smoothing = 0)
    {
        ulong softwareSession = _captureService.SoftwareStyleSession;
        // Apply, clear and strength share this guard. With no software session (0) and no native
        // core, they return RendererUnavailable without calling the controller. Only apply runs on
        // the thread pool.
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return Task.FromResult(new LutNativeApplyResult(LutNativeApplyStatus.RendererUnavailable, 0));
        return Task.Run(() =>
            _lutPreviewController.Apply(bytes, strength, smoothing, softwareSession));
    }

    private LutNativeApplyResult ClearColorRecipe()
    {
        ulong softwareSession = _captureService.SoftwareStyleSession;
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return new(LutNativeApplyStatus.RendererUnavailable, 0);
        return _lutPreviewController.Clear(softwareSession);
    }

    private LutNativeApplyResult SetColorRecipeStrength(float strength)
    {
        ulong softwareSession = _captureService.SoftwareStyleSession;
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return new(LutNativeApplyStatus.RendererUnavailable, 0);
        return _lutPreviewController.SetStrength(strength, softwareSession);
    }

    private async Task ReconcileLutPreviewAfterOutputUnderGateAsync()
    {
        // Reapplies the draft after raw output ends. It does nothing during dispose, when capture
        // is off, when the look is off, or when there is no draft.
        if (Volatile.Read(ref _disposeStarted) != 0) return;
        if (RequiresNeutralLutPreview) { PrepareLutPreviewForRawOutputUnderGate(); return; }
        if (!_captureService.IsCapturing || !_isLutEnabled || _lutDraft is null) return;
        if (!LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId))
        {
            if (!HasFrozenLutOutput) PauseLutPreviewUnderGate();
            return;
        }
        // The identity snapshot is taken before the await. If the identity or the entitlement
        // changes during the apply, the result is thrown away and the preview is paused.
        var current = CaptureLutIdentity();
        var payload = _lutDraft;
        string? lookId = _lutSelectedBuiltinId;
        float strength = _lutStrength;
        var result = await ApplyColorRecipeAsync(payload.Bytes, strength, payload.SkinSmoothingAmount);
        if (!current() || !LutRecipeAllowed(payload, lookId))
        {
            if (!HasFrozenLutOutput) PauseLutPreviewUnderGate();
            NotifyLutStateChanged(); return;
        }
        // The result is published only if the same draft object is still current and capture is
        // still running.
        if (_captureService.IsCapturing && !RequiresNeutralLutPreview && _isLutEnabled && ReferenceEquals(payload, _lutDraft))
        {
            PublishLutResult(result, expectRgb24: false);
            Logger.Log("LUT", $"preview restored after raw output status={result.Status}");
            NotifyLutStateChanged();
        }
    }

    private async Task ReconcileLutPreviewAfterOutputAsync()
    {
        // Entering the gate keeps this from interleaving with enable, select and strength work,
        // which enter the same gate.
        using var transition = await _lutOutputTransitionGate
            .EnterAsync(CancellationToken.None);
        await ReconcileLutPreviewAfterOutputUnderGateAsync();
    }

    public void SetLutEnabled(bool enabled)
    {
        if (enabled == _isLutEnabled) return;
        // This runs fire-and-forget and is a no-op when the state is unchanged.
        _ = SetLutEnabledAsync(enabled);
    }

    private async Task SetLutEnabledAsync(bool enabled)
    {
        // Waits for any strength drain to finish, then checks again, because state may change
        // during the await.
        await _lutStrengthUpdateTask;
        if (enabled == _isLutEnabled) return;
        if (enabled && !LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId))
        {
            ReportLutAccessDenied(_lutSelectedBuiltinId);
            return;
        }
        // When disabling, both `lookId` and `payload` are null.
        if (!TryBeginLutOperation(out long operationIntent, startNativeCaller: true,
                revalidateEntitlement: true, lookId: enabled ? _lutSelectedBuiltinId : null,
                payload: enabled ? _lutDraft : null))
        { NotifyLutStateChanged(); return; }
        try
        {
            if (enabled && _lutDraft is null)
            {
                ShowToast(L10n.L("lut/import_first")); return;
            }
            LutNativeApplyResult result;
            using (await _lutOutputTransitionGate.EnterAsync(CancellationToken.None))
            {
                // The operation token is checked again after the gate is acquired.
                if (!ContinueLutOperation(operationIntent, startNativeCaller: true)) return;
                // Disabling sets the renderer strength to 0 and leaves `_lutStrength` alone, so
                // re-enabling applies the earlier strength.
                result = enabled
                    ? await ApplyColorRecipeAsync(_lutDraft.Bytes, _lutStrength,
                        _lutDraft.SkinSmoothingAmount)
                    : SetColorRecipeStrength(0f);
                if (!CompleteLutNativeOperation(operationIntent, startNativeCaller: true)) return;
                // The enabled flag flips only when the published result is accepted.
                if (PublishLutResult(result, expectRgb24: true)) _isLutEnabled = enabled;
            }
        }
        finally { EndLutOperation(operationIntent); NotifyLutStateChanged(); }
    }

    private void QueueLutStrength(double next)
    {
        // Only the latest value is kept. A running drain picks it up, so no second drain starts.
        _pendingLutStrength = (float)next;
        if (_updatingLutStrength) return;
        _updatingLutStrength = true;
        _lutStrengthUpdateTask = DrainLutStrengthAsync();
    }

    private async Task DrainLutStrengthAsync()
    {
        var current = CaptureLutIdentity();
        try
        {
            while (_pendingLutStrength is { } requested)
            {
                // Reading the pending value before and after the 16 ms delay merges quick slider
                // moves. For example, 0.2, 0.3 and 0.4 within 16 ms produce one renderer call with
                // 0.4.
                requested = _pendingLutStrength ?? requested;
                await Task.Delay(16);
                requested = _pendingLutStrength ?? requested;
                _pendingLutStrength = null;
                using var transition = await _lutOutputTransitionGate
                    .EnterAsync(CancellationToken.None);
                // The drain stops and drops pending values if editing is locked, the identity has
                // changed, the look is no longer allowed, or membership V2 lacks
                // "image.lut_strength".
                if (IsLutMutationLocked || !current() || !LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId)
                    || _entitlementStore.UsesMembershipV2 && (!_entitlementStore.TryGetMembershipV2(out var membership, out var now)
                        || !membership.Allows("image.lut_strength", now)))
                {
                    _pendingLutStrength = null; return;
                }
                // When nothing is being previewed, the strength is stored without a renderer call.
                // If the renderer rejects the value, `continue` skips storing it, and the loop
                // ends unless a newer value has arrived.
                if (_captureService.IsCapturing && _isLutEnabled && _lutDraft is not null)
                {
                    var result = SetColorRecipeStrength(requested);
                    if (!PublishLutResult(result, expectRgb24: false)) continue;
                }
                _lutStrength = requested;
                // The draft counts as dirty when it differs from the committed payload or when the
                // strength differs by at least 0.0001.
                _lutDraftDirty = _lutDraft != _lutCommitted
                    || Math.Abs(_lutStrength - _lutCommittedStrength) >= 0.0001f;
                NotifyLutStateChanged();
            }
        }
        catch (Exception ex) { Logger.Error("ColorStyle", ex, "strength update failed"); }
        finally { _updatingLutStrength = false; }
    }

    public async Task SelectBuiltinLutAsync(string id)
    {
        // Calls made while the loop runs only replace the pending id. The loop polls every 16 ms
        // until no LUT operation is in flight, then takes the newest id.
        _pendingBuiltinLook = id;
        if (_selectingBuiltinLook) return;
        _selectingBuiltinLook = true;
        try
        {
            while (_pendingBuiltinLook is { } next)
            {
                _pendingBuiltinLook = null;
                while (Volatile.Read(ref _lutOperationInFlight) != 0) await Task.Delay(16);
                next = _pendingBuiltinLook ?? next;
                _pendingBuiltinLook = null;
                await SelectBuiltinLutCoreAsync(next);
            }
        }
        finally { _selectingBuiltinLook = false; }
    }

    private async Task SelectBuiltinLutCoreAsync(string id)
    {
        await _lutStrengthUpdateTask;
        // The builtin list is searched first, then the monitor-check list. An unknown id returns
        // silently.
        var look = LutContractGenerated.BuiltinLooks.FirstOrDefault(candidate => candidate.Id == id)
            ?? MonitorColorChecks.Looks.FirstOrDefault(candidate => candidate.Id == id);
        if (look is null) return;
        if (!RequireBuiltinLook(id)) return;
        // `RequireBuiltinLook` has already checked entitlement, so revalidation is off here.
        if (!TryBeginLutOperation(out long operationIntent, startNativeCaller: true,
                revalidateEntitlement: false, lookId: id)) return;
        try
        {
            // The cube is read from the LUTPreviews folder under the application base directory.
            var bytes = await File.ReadAllBytesAsync(Path.Combine(AppContext.BaseDirectory,
                "LUTPreviews", look.CanonicalFileName));
            // Files shorter than 36 bytes are rejected. The 16-bit value at byte offset 10 is
            // taken as the cube dimension.
            if (bytes.Length < 36)
                throw new FormatException("builtin LUT is truncated");
            ushort size = BitConverter.ToUInt16(bytes, 10);
            // Dots in the key become slashes for the localisation lookup, so "a.b" becomes "a/b".
            string title = L10n.L(look.DisplayNameKey.Replace('.', '/'));
            var payload = new CanonicalLutPayload(bytes, title, size, bytes.Length,
                SkinSmoothingPolicy.AmountForBuiltin(look.Id));

            LutNativeApplyResult result;
            using (await _lutOutputTransitionGate.EnterAsync(CancellationToken.None))
            {
                if (!ContinueLutOperation(operationIntent, startNativeCaller: false)) return;
                // When capture is off, the selection is stored with a "start preview" status and
                // no renderer call.
                if (_captureService.IsCapturing)
                {
                    result = await ApplyColorRecipeAsync(payload.Bytes, look.DefaultStrength,
                        payload.SkinSmoothingAmount);
                    if (!CompleteLutNativeOperation(operationIntent, startNativeCaller: true)
                        || !PublishLutResult(result, expectRgb24: true))
                        return;
                }
                else _lutStatus = L10n.L("lut/status_start_preview");
                // The draft fields change only after an accepted publish, or when capture is idle,
                // so a rejected apply keeps the previous look. Strength resets to the look's
                // default.
                _lutDraft = payload; _lutSelectedBuiltinId = look.Id;
                _lutStrength = look.DefaultStrength; _isLutEnabled = true;
                RecordRecentLut(look.Id);
                _lutDraftDirty = _lutDraft != _lutCommitted
                    || Math.Abs(_lutStrength - _lutCommittedStrength) >= 0.0001f;
                Logger.Log("ColorStyle", $"builtin selection ready id={look.Id} dimension={size}");
            }
        }
        catch (Exception ex)
        {
            // A missing or truncated file ends up here and shows the failed status as a toast. The
            // token is still released in finally.
            Logger.Error("LUT", ex, "builtin LUT failed");
            _lutStatus = L10n.L("lut/status_failed");
            ShowToast(_lutStatus);
        }
        finally { EndLutOperation(operationIntent); }
    }
}

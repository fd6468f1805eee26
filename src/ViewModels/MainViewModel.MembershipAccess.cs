/*
 * Works out membership access for the main view model from the entitlement store: the shown badge,
 * the tier, creation quotas and whether each feature or LUT look is allowed. Most checks take one
 * of two paths: a signed V2 membership snapshot when the store uses V2, or legacy capability flags
 * otherwise. When access is denied, the gate methods build a notice and send it to a caller
 * callback, a tier tip or a plain toast. A tip notice is kept so a later tip action can open the
 * plan page. The LUT helpers run the same checks on the current color recipe, and re-apply the
 * preview after output changes while holding the output transition gate.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using WinRT;
using WindowsFile = Windows.Storage.FileIO;
using WindowsPath = Windows.Storage.Pickers.FileOpenPicker;
using WindowsRect = Windows.Graphics.RectInt32;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Models;
using SelvoNor.Studio;
using Microsoft.UI;
using Microsoft.UI.Windowing;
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

namespace SelvoNor.ViewModels {
public partial class MainViewModel
{
    /// <summary>
    /// Badge state is worked out on each read, not cached: it starts from the stored presentation
    /// and then applies the trial overrides below.
    /// </summary>
    private MembershipBadgeKind MembershipBadge {
        get {
            WindowsMembershipPresentationStatus? presentation;
            // The stored presentation is used only while its login epoch, region and snapshot
            // revision all still match the current ones; if any one of them changed, it reads as
            // null, so a badge from an earlier login or region is not shown.
            lock (_membershipRequestGate)
                presentation = _badgeLoginEpoch is not null
                    && _accessTokenProvider.IsCurrentLoginEpoch(_badgeLoginEpoch)
                    && _badgeRegion == AccountEndpoint.Region
                    && _badgeSnapshotRevision == _entitlementStore.SnapshotRevision
                        ? _badgePresentation
                        : null;
            // On V2, trial-only sources force Trial, and a stored Trial that no longer matches
            // those sources becomes Active for Pro or the enum default otherwise. On legacy, any
            // source named trial, trial_gift or registration_trial forces Trial.
            if (UsesMembershipV2 &&
                WindowsMembershipSourceDetail.IsTrialOnly(MembershipTier, MembershipSourceDetails))
                presentation = WindowsMembershipPresentationStatus.Trial;
            else if (UsesMembershipV2 &&
                presentation == WindowsMembershipPresentationStatus.Trial)
                presentation = HasProMembership
                    ? WindowsMembershipPresentationStatus.Active
                    : default(WindowsMembershipPresentationStatus);
            else if (!UsesMembershipV2 && MembershipSources.Any(static source =>
                source.Source is "trial" or "trial_gift" or "registration_trial"))
                presentation = WindowsMembershipPresentationStatus.Trial;
            // Grace status is passed on its own so the policy can tell a grace period apart from a
            // fully active Pro membership.
            return MembershipBadgePolicy.Resolve(HasProMembership, presentation, ProMembershipStatus == EntitlementStatus.Grace);
        }
    }

    public bool UsesMembershipV2 => _entitlementStore.UsesMembershipV2;

    /// <summary>
    /// The tier comes from the signed membership as of the store's current time; legacy maps the
    /// Pro flag to Pro or Free.
    /// </summary>
    public WindowsMembershipTier MembershipTier {
        get {
            if (_entitlementStore.TryGetMembershipV2(out var membership, out var now))
                return membership.EffectiveTier(now);
            // In V2 mode with no readable snapshot the tier is Free, even if HasProMembership is
            // true.
            return _entitlementStore.UsesMembershipV2 ? WindowsMembershipTier.Free :
                (HasProMembership ? WindowsMembershipTier.Pro : WindowsMembershipTier.Free);
        }
    }

    /// <summary>
    /// Recomputed on every read, so callers that read several fields call the store and the policy
    /// each time.
    /// </summary>
    public WindowsCreationAllowance CreationAllowance {
        get {
            // With no V2 snapshot, V2 mode reports UnavailableV2, while legacy builds a Pro or
            // Free allowance and replaces its picture, receiver and scene limits with the
            // published or fallback values for that tier.
            if (!_entitlementStore.TryGetMembershipV2(out var membership, out var now))
                return _entitlementStore.UsesMembershipV2 ? WindowsCreationAllowance.UnavailableV2 :
                    WindowsCreationAllowance.Legacy(HasProMembership) with {
                        Pictures = PublishedTierQuota(HasProMembership ? WindowsMembershipTier.Pro : WindowsMembershipTier.Free, "studio_inputs"),
                        LinkReceivers = PublishedTierQuota(HasProMembership ? WindowsMembershipTier.Pro : WindowsMembershipTier.Free, "link_receivers"),
                        Scenes = VerifiedSceneLimit(HasProMembership ? WindowsMembershipTier.Pro : WindowsMembershipTier.Free, false)
                    };
            // The pictures quota is also passed into the link ingress limit below, so it is
            // computed once and reused.
            int pictures = SignedQuota(membership, now, "studio_inputs");
            int receivers = SignedQuota(membership, now, "link_receivers");
            // A missing link_senders quota becomes 0, while active_workstations is passed on as it
            // is, possibly null.
            return new WindowsCreationAllowance(
                pictures,
                receivers,
                membership.Quota("link_senders", now) ?? 0,
                membership.Quota("active_workstations", now),
                membership.PolicySha256,
                VerifiedSceneLimit(membership.EffectiveTier(now), false),
                WindowsCreationAllowance.VerifiedLinkIngressLimit(
                    membership.EffectiveTier(now), membership.Quota("link_ingress_sources", now),
                    membership.Allows("link.ingress_source_quota", now), pictures));
        }
    }
    /// <summary>
    /// The published tier quota is passed as the default that the signed membership's creation
    /// quota falls back to.
    /// </summary>
    private int SignedQuota(CommercialMembershipV2 membership, DateTimeOffset now, string key) =>
        membership.CreationQuota(key, PublishedTierQuota(membership.EffectiveTier(now), key), now);

    /// <summary>
    /// Reads the published policy quota for the tier and key; a missing policy, tier or key gives
    /// 0.
    /// </summary>
    private int PublishedTierQuota(WindowsMembershipTier tier, string key) {
        int value = _publishedMembershipPolicy?.Quotas.GetValueOrDefault(tier)?.GetValueOrDefault(key) ?? 0;
        // Only values 1 through 8 are accepted; for example a published 4 is returned as 4, but 0
        // or 12 falls back to the built-in tier default.
        return value is >= 1 and <= 8
            ? value
            : WindowsCreationAllowance.TierFallback(tier, key);
    }
    public IReadOnlyList<WindowsMembershipGrant> MembershipSources => _entitlementStore.MembershipSources;
    public IReadOnlyList<WindowsMembershipSourceDetail> MembershipSourceDetails =>
        _entitlementStore.MembershipSourceDetails;

    /// <summary>
    /// Empty unless a V2 snapshot exists, every quota below is present and pictures is above 0;
    /// each line is filled in through localized format strings.
    /// </summary>
    public string VerifiedMembershipQuotaDetail =>
        !_entitlementStore.TryGetMembershipV2(out var membership, out var now) ? "" :
        membership.Quota("builtin_luts", now) is { } builtinLooks &&
        CreationAllowance.Pictures is var pictures and > 0 &&
        CreationAllowance.LinkReceivers is var receivers &&
        membership.Quota("link_senders", now) is { } senders &&
        membership.Quota("active_workstations", now) is { } workstations
            ? $"{L10n.L("membership/quota/summary", builtinLooks, pictures, receivers)}\n" +
              $"{L10n.L("membership/quota/receiver", receivers)}\n" +
              $"{L10n.L("membership/quota/sender", senders)}\n" +
              $"{L10n.L("membership/quota/workstation", workstations)}"
            : "";


    /// <summary>
    /// Checks run in order: baseline features are always allowed, phone control is open while the
    /// lab policy is active, and legacy mode defers to capability unlocks.
    /// </summary>
    public bool CanUseMembershipFeature(WindowsMembershipFeature feature) {
        if (WindowsMembershipAccess.IsBaselineFeature(feature))
            return true;
        if (PhoneAIControlLabPolicy.IsActive && feature is
                WindowsMembershipFeature.AndroidControl or
                WindowsMembershipFeature.IosControl)
            return true;
        if (!_entitlementStore.UsesMembershipV2)
            return WindowsMembershipAccess.Allows(feature, IsCapabilityUnlocked);
        // A feature with no V2 key is denied in V2 mode.
        if (WindowsMembershipAccess.V2Key(feature) is null)
            return false;
        string? originalCapability = WindowsMembershipAccess.OriginalHardwareCapability(feature);
        bool originalUnlocked = originalCapability is not null && IsCapabilityUnlocked(originalCapability);
        // With no V2 snapshot, access falls back to the feature's hardware capability, if it has
        // one.
        if (!_entitlementStore.TryGetMembershipV2(out var membership, out var now))
            return originalUnlocked;
        // iOS control also needs the Ultra tier on top of the general V2 check.
        return WindowsMembershipAccess.AllowsV2(feature, membership, now, IsCapabilityUnlocked) &&
            (feature != WindowsMembershipFeature.IosControl ||
                membership.EffectiveTier(now) == WindowsMembershipTier.Ultra);
    }

    /// <summary>
    /// In legacy mode an unknown look id is denied, and a known look passes if it is free or
    /// built-in LUTs are unlocked; in V2 the signed membership decides.
    /// </summary>
    public bool CanUseBuiltinLook(string lookId) {
        if (!_entitlementStore.UsesMembershipV2)
            return LutContractGenerated.BuiltinLooks.Any(look =>
                look.Id == lookId && (look.AccessTier == "free" || IsBuiltinLutUnlocked));
        return _entitlementStore.TryGetMembershipV2(out var membership, out var now) &&
            membership.AllowsLook(lookId, now);
    }

    /// <summary>
    /// Returns true when the feature is allowed; otherwise it presents a notice and returns false.
    /// </summary>
    public bool RequireMembershipFeature(WindowsMembershipFeature feature, string messageKey, Action<MembershipGateNotice>? present = null) {
        if (CanUseMembershipFeature(feature))
            return true;
        // Features this build does not ship get a notice with no tier, so without a callback it
        // ends up as a plain toast rather than a plan tip.
        if (!WindowsMembershipAccess.IsDelivered(feature)) {
            PresentMembershipNotice(new MembershipGateNotice(WindowsMembershipAccess.V2Key(feature) ?? messageKey,
                L10n.L("membership/gate/not_delivered"), null, null), present);
            return false;
        }
        return ReportMembershipAccessDenied(messageKey, MinimumFeatureTier(feature), WindowsMembershipAccess.V2Key(feature), present);
    }

    /// <summary>
    /// A caller-supplied callback takes priority; otherwise notices that name a tier become a tip
    /// and the rest a toast.
    /// </summary>
    private void PresentMembershipNotice(MembershipGateNotice notice, Action<MembershipGateNotice>? present) {
        if (present is not null) {
            present(notice);
            return;
        }
        if (notice.LearnTier is not null) {
            ShowMembershipGateTip(notice);
            return;
        }
        ShowToast(notice.Message, null);
    }

    /// <summary>
    /// Returns the tier to open the plan page at, or null when the notice is missing or names no
    /// tier.
    /// </summary>
    public WindowsMembershipTier? OpenPlanPageFromGate(MembershipGateNotice? notice) {
        if (notice?.LearnTier is not { } requiredTier) return null;
        Logger.Log("Membership", "Plan page opened from gate key=" + notice.FeatureKey +
                " tier=" + WindowsMembershipPlanComparison.TierId(requiredTier));
        return requiredTier;
    }

    /// <summary>
    /// Takes the stored tip notice, so a second call returns null; the toast is dismissed only when
    /// a tier came out.
    /// </summary>
    public WindowsMembershipTier? TakeMembershipGateTipAction() {
        var notice = _toastGateNotice;
        _toastGateNotice = null;
        var result = OpenPlanPageFromGate(notice);
        if (result is not null) DismissToast();
        return result;
    }

    /// <summary>
    /// Uses the published policy, limited to features this build delivers, or the built-in
    /// comparison when none is published.
    /// </summary>
    public WindowsPlanComparison MembershipPlanComparison =>
        _publishedMembershipPolicy is { } published
            ? WindowsMembershipPlanComparison.Project(published, WindowsMembershipPlanComparison.DeliveredByThisBuild)
            : WindowsMembershipPlanComparison.Fallback;

    /// <summary>
    /// Features with a V2 key use the published minimum tier with a per-key fallback; the others
    /// use the label table.
    /// </summary>
    private WindowsMembershipTier MinimumFeatureTier(WindowsMembershipFeature feature) {
        string? key = WindowsMembershipAccess.V2Key(feature);
        return key is null
            ? WindowsMembershipLabels.RequiredTier(feature)
            : MinimumPublishedTier(key, WindowsMembershipPlanComparison.FallbackMinimumTier(key));
    }
    /// <summary>
    /// The published policy wins; otherwise the look label maps ULTRA and PRO, and any other label
    /// means Free.
    /// </summary>
    private WindowsMembershipTier MinimumBuiltinLookTier(string id) =>
        _publishedMembershipPolicy?.MinimumLookTier(id) ??
        WindowsMembershipLabels.Look(id, false) switch {
            "ULTRA" => WindowsMembershipTier.Ultra,
            "PRO" => WindowsMembershipTier.Pro,
            _ => WindowsMembershipTier.Free
        };
    /// <summary>
    /// Each badge string is computed from its feature on read.
    /// </summary>
    public string ReplayAccessBadge => FeatureAccessBadge(WindowsMembershipFeature.Replay);
    public string GifAccessBadge => FeatureAccessBadge(WindowsMembershipFeature.Gif);
    public string HighlightAccessBadge => FeatureAccessBadge(WindowsMembershipFeature.Highlight);
    public string SilentReplayAccessBadge => FeatureAccessBadge(WindowsMembershipFeature.SilentReplay);
    public string AdjustmentAccessBadge => FeatureAccessBadge(WindowsMembershipFeature.Adjustment);
    public string BeautyAccessBadge => FeatureAccessBadge(WindowsMembershipFeature.Beauty);
    public string StreamingAccessBadge => FeatureAccessBadge(WindowsMembershipFeature.StudioStreaming);
    public string FilterAccessBadge => FeatureAccessBadge(WindowsMembershipFeature.Filter);
    public string LinkQualityAccessBadge => FeatureAccessBadge(WindowsMembershipFeature.LinkQuality);
    public string SeparateAudioAccessBadge => FeatureAccessBadge(WindowsMembershipFeature.SeparateAudioTracks);
    public string HardwareMembershipDetail => L10n.L(IsPririliaDevice ?
        "windows/tiers/hardware_recognized" : "windows/tiers/hardware_generic");

    public bool IsCompositionUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Composition);
    public bool IsExposureMonitorUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.ExposureMonitor);

    public bool IsCustomLutUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.CustomLut);

    public bool IsBuiltinLutUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.BuiltinLut);
    public bool IsAndroidControlUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.AndroidControl);
    /// <summary>
    /// The Android badge follows the feature chosen for the serial of the phone being controlled.
    /// </summary>
    public string CurrentAndroidControlAccessBadge => FeatureAccessBadge(
        WindowsMembershipAccess.AndroidControlFeature(_captureService.PhoneSourceService.ActiveControlSerial));

    public bool IsLinkQualityUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.LinkQuality);

    public bool IsBeautyUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Beauty);

    /// <summary>
    /// Periodic evidence is refreshed at most every 10s unless forced.
    /// </summary>
    private void RefreshRuntimeDiagnosticEvidence(bool force = false)
    {
        // TickCount64 with unchecked subtraction gives elapsed milliseconds; for example last
        // 50_000 and now 58_000 gives 8_000, so the refresh is skipped.
        long now = Environment.TickCount64;
        if (!force && unchecked(now - _lastDiagnosticSnapshotAt) < 10_000) return;
        // The timestamp is set before the snapshot, so a failed snapshot also waits the full
        // interval before the next try.
        _lastDiagnosticSnapshotAt = now;

        try
        {
            var snapshot = GetRuntimeDiagnosticSnapshot();
            // Crash reporting counts as enabled unless the setting is stored as false, and
            // telemetry must also be enabled.
            ApprovedDiagnosticContext.Shared.Update(
                snapshot, TelemetryService.IsEnabled && AppSettings.Instance.Get<bool>("CrashReportingEnabled", true), now);
            Logger.Log("RuntimeEvidence", snapshot.ToJsonString());
        }
        catch (Exception ex)
        {
            // Only the exception type name is logged, not its message.
            Logger.Log("RuntimeEvidence", "snapshot unavailable type=" + ex.GetType().Name);
        }
    }


    /// <summary>
    /// A hardware gift is any V2 source that the prompt policy classes as a hardware order gift.
    /// </summary>
    internal void EvaluateHardwareGiftPrompt()
    {
        bool hardwareGift = _entitlementStore.TryGetMembershipV2(out CommercialMembershipV2 membership, out _)
            && membership.Sources.Any(source => HardwareGiftPromptPolicy.IsHardwareOrderGift(source.Source, source.SourceId));
        bool shown = AppSettings.Instance.Get<bool>("hardware_gift_prompt_shown_v3", false);
        if (!HardwareGiftPromptPolicy.ShouldShow(IsPririliaDevice, hardwareGift, shown)) return;
        // The shown flag is saved before the prompt becomes visible, so the prompt is raised at
        // most once per settings store.
        AppSettings.Instance.Set("hardware_gift_prompt_shown_v3", true);
        IsHardwareGiftPromptVisible = true;
    }


    /// <summary>
    /// Null when there are no portal links for the current region and website choice.
    /// </summary>
    internal Uri? HardwareGiftClaimUri
        => MembershipPortalLinks.TryForRegion(AccountEndpoint.Region, UsesStagingWebsite)?.Activate;


    internal void NotifyHighlightWave2ReplayStopped()
    {
        // Only passed to the shadow detector while it is not bound to a recording.
        if (HighlightDetectionService.ShadowV21Enabled && !_hlShadowRecordingBound)
            HighlightDetectionService.Shadow.NoteReplayStopped();
    }


    internal void NotifyHighlightWave2CaptureStopped()
    {
        // Finalizes the shadow session only when no recording is running or being finalized.
        if (HighlightDetectionService.ShadowV21Enabled && !IsRecording && !IsFinalizingRecording)
            HighlightDetectionService.Shadow.ForceFinalizeCurrentSession();
    }


    public bool HasLutDraft => _lutDraft is not null;


    public string? SelectedBuiltinLutId => _lutSelectedBuiltinId;


    /// <summary>
    /// Needs unsaved changes, edit rights and an active capture.
    /// </summary>
    public bool CanApplyLutDraft => _lutDraftDirty && CanEditLut && _captureService.IsCapturing;


    /// <summary>
    /// Counts as new until the seen flag is stored as true.
    /// </summary>
    public bool IsLightStudioNew => !AppSettings.Instance.Get<bool>("LightStudioFeatureSeenV2", false);


    /// <summary>UI slider range is 0-100; the native strength is clamped to 0-1.</summary>
    public double LutStrength
    {
        // The stored 0 to 1 strength is shown as 0 to 100; for example 0.35 reads as 35.
        get => _lutStrength * 100d;
        set
        {
            if (IsLutMutationLocked) return;
            // A value of 150 clamps to 1.0, and -5 clamps to 0.
            float normalized = Math.Clamp((float)value / 100f, 0f, 1f);
            // Changes under 0.0001, which is 0.01 on the slider, are ignored so tiny jitter queues
            // no update.
            if (Math.Abs(normalized - _lutStrength) < 0.0001f) return;
            QueueLutStrength(normalized);
        }
    }


    /// <summary>
    /// The recipe state is captured now, and the returned check also reads the live state when it
    /// runs, so output is admitted only if both the captured and the current recipe are allowed.
    /// </summary>
    internal Func<bool> CaptureLutOutputAdmission()
    {
        bool enabled = _isLutEnabled;
        var recipe = _lutDraft;
        string? lookId = _lutSelectedBuiltinId;
        return () => (!enabled || LutRecipeAllowed(recipe, lookId)) &&
            (!_isLutEnabled || LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId));
    }


    /// <summary>
    /// A null payload always passes; a null id means a custom LUT; known built-in and monitor looks
    /// use their own gates; anything else counts as an online LUT, which legacy mode allows.
    /// </summary>
    private bool LutRecipeAllowed(CanonicalLutPayload? payload, string? id)
    {
        if (payload is null) return true;
        if (id is null) return IsCustomLutUnlocked;
        if (LutContractGenerated.BuiltinLooks.Any(look => look.Id == id)) return CanUseBuiltinLook(id);
        if (MonitorColorChecks.Looks.Any(look => look.Id == id)) return IsExposureMonitorUnlocked;
        return !_entitlementStore.UsesMembershipV2
            || (_entitlementStore.TryGetMembershipV2(out var membership, out var now)
                && membership.Allows("image.online_luts", now));
    }


    /// <summary>
    /// Uses the same classification as LutRecipeAllowed, so each denied recipe reports the matching
    /// key and minimum tier.
    /// </summary>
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


    /// <summary>
    /// Callers must hold the output transition gate.
    /// </summary>
    private async Task ReconcileLutPreviewAfterOutputUnderGateAsync()
    {
        if (Volatile.Read(ref _disposeStarted) != 0) return;
        // When a neutral preview is required, the raw output path takes over and no recipe is
        // applied.
        if (RequiresNeutralLutPreview) { PrepareLutPreviewForRawOutputUnderGate(); return; }
        if (!_captureService.IsCapturing || !_isLutEnabled || _lutDraft is null) return;
        if (!LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId))
        {
            // A denied recipe pauses the preview unless output is already frozen.
            if (!HasFrozenLutOutput) PauseLutPreviewUnderGate();
            return;
        }
        // The identity check and the recipe snapshot are taken before the await, so that any state
        // changes during the apply can be detected afterwards.
        var current = CaptureLutIdentity();
        var payload = _lutDraft;
        string? lookId = _lutSelectedBuiltinId;
        float strength = _lutStrength;
        var result = await ApplyColorRecipeAsync(payload.Bytes, strength, payload.SkinSmoothingAmount);
        // If the identity changed or the recipe was denied during the apply, the result is
        // dropped.
        if (!current() || !LutRecipeAllowed(payload, lookId))
        {
            if (!HasFrozenLutOutput) PauseLutPreviewUnderGate();
            NotifyLutStateChanged(); return;
        }
        // The result is published only if capture is still live, the preview may carry a look, the
        // LUT is still enabled and the draft is the same object that was applied.
        if (_captureService.IsCapturing && !RequiresNeutralLutPreview && _isLutEnabled && ReferenceEquals(payload, _lutDraft))
        {
            PublishLutResult(result, showFailureToast: true);
            Logger.Log("LUT", $"preview restored after raw output status={result.Status}");
            NotifyLutStateChanged();
        }
    }


    private async Task ReconcileLutPreviewAfterOutputAsync()
    {
        // Holds the transition gate for the whole reconcile, which the under-gate variant expects.
        using var transition = await _lutOutputTransitionGate
            .EnterAsync(CancellationToken.None);
        await ReconcileLutPreviewAfterOutputUnderGateAsync();
    }


    /// <summary>
    /// While a drain is marked as running, new values only overwrite the pending strength, so fast
    /// slider moves merge into the latest value and only one drain task is started.
    /// </summary>
    private void QueueLutStrength(double next)
    {
        _pendingLutStrength = (float)next;
        if (_updatingLutStrength) return;
        _updatingLutStrength = true;
        _lutStrengthUpdateTask = DrainLutStrengthAsync();
    }

}
}

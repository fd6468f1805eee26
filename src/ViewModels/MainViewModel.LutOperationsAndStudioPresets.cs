/*
 * Guards LUT edits with an in-flight flag and an intent number. It also records the login epoch,
 * the account region and any required feature or look, so that work resumed after an await can be
 * dropped if any of them changed. A caller starts with TryBeginLutOperation, calls
 * ContinueLutOperation after each await, and finishes with EndLutOperation in a finally block, as
 * RestoreStudioPreset does. Studio presets are built from the current LUT draft, filter, guide and
 * preview settings. They are restored under that guard and inside the output transition gate, and
 * only then are the new values written to fields and AppSettings. The remaining members turn the
 * published membership policy, or local fallbacks, into messages, scene limits and quotas.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Entitlement;
using SelvoNor.Studio;
using SelvoNor.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using IO = System.IO;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Data;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Storage.Pickers;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Windows.System;
using Windows.Graphics;
using SelvoNor.Controls;
using SelvoNor.Services;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Returns false without taking the flag in three cases: capture is required but not running
    /// (the start-preview status is set and optionally toasted), director mode or the mutation lock
    /// is on, or another operation already holds _lutOperationInFlight. On success intent is the
    /// new generation that later checks compare against. A recipe with no lookId defaults the
    /// required feature to CustomLut; with a lookId and no feature passed, no feature is required
    /// and the look is checked instead.
    /// </summary>
    private bool TryBeginLutOperation(out long intent, bool showLockedToast = true, bool requireCapturing = true,
        WindowsMembershipFeature? feature = null, string? lookId = null, CanonicalLutPayload? recipe = null)
    {
        // Every path that returns false leaves intent at 0.
        intent = 0;
        if (requireCapturing && !_captureService.IsCapturing)
        {
            _lutStatus = SelvoNor.Helpers.L10n.L("lut/status_start_preview");
            if (showLockedToast) ShowToast(_lutStatus);
            NotifyLutStateChanged();
            return false;
        }
        if (IsDirectorMode || IsLutMutationLocked)
        {
            if (showLockedToast) ShowToast(IsDirectorMode ? SelvoNor.Studio.StudioText.Key("s_ce765d2156") : SelvoNor.Helpers.L10n.L("lut/stop_output_first"));
            return false;
        }
        // The compare-exchange makes the 0-to-1 step atomic, so two concurrent callers cannot both
        // proceed; the loser returns false with no toast.
        if (Interlocked.CompareExchange(ref _lutOperationInFlight, 1, 0) != 0)
            return false;
        intent = Interlocked.Increment(ref _lutIntentGeneration);
        // A null owner records that nobody was logged in, and ContinueLutOperation then treats any
        // later login as a change of identity.
        _lutLoginOwner = _accessTokenProvider.TryCaptureLoginEpoch(out var owner) ? owner : null;
        _lutOwnerRegion = AccountEndpoint.Region;
        _lutRequiredFeature = feature
            ?? (recipe != null && lookId == null ? WindowsMembershipFeature.CustomLut : null);
        _lutRequiredLookId = lookId;
        NotifyLutStateChanged();
        return true;
    }

    /// <summary>
    /// Re-validates after an await. It fails once disposal has started, the flag was released, a
    /// newer intent exists or the region changed. It also fails if someone is logged in when no
    /// owner was recorded, or if the recorded epoch is no longer current.
    /// </summary>
    private bool ContinueLutOperation(long intent, bool requireCapturing = false)
    {
        if (Volatile.Read(ref _disposeStarted) != 0 ||
            Volatile.Read(ref _lutOperationInFlight) != 1 ||
            Interlocked.Read(ref _lutIntentGeneration) != intent ||
            _lutOwnerRegion != AccountEndpoint.Region)
            return false;
        if (_lutLoginOwner is null
            ? _accessTokenProvider.TryCaptureLoginEpoch(out _)
            : !_accessTokenProvider.IsCurrentLoginEpoch(_lutLoginOwner))
            return false;
        if (_lutRequiredFeature is { } feature && !CanUseMembershipFeature(feature))
            return false;
        // A look from MonitorColorChecks needs the exposure monitor unlocked, and a built-in look
        // needs CanUseBuiltinLook. Any other id passes when membership v2 is off; otherwise it
        // passes only if the v2 membership allows image.online_luts.
        if (_lutRequiredLookId is { } lookId)
        {
            bool laboratoryLook = MonitorColorChecks.Looks.Any(look => look.Id == lookId);
            if (!(laboratoryLook
                ? IsExposureMonitorUnlocked
                : LutContractGenerated.BuiltinLooks.Any(look => look.Id == lookId)
                    ? CanUseBuiltinLook(lookId)
                    : !_entitlementStore.UsesMembershipV2 ||
                      (_entitlementStore.TryGetMembershipV2(out var membership, out var membershipModel) &&
                       membership.Allows("image.online_luts", membershipModel))))
                return false;
        }
        // Capture is checked here only when requireCapturing is passed; by default the last check
        // covers director mode and the mutation lock.
        return !IsDirectorMode && !IsLutMutationLocked && (!requireCapturing || _captureService.IsCapturing);
    }

    /// <summary>
    /// The returned closure compares the current region and login epoch with the ones captured now,
    /// independently of the in-flight flag. A caller can therefore check the identity it had before
    /// TryBeginLutOperation was called.
    /// </summary>
    private Func<bool> CaptureLutIdentity()
    {
        var owner = _accessTokenProvider.TryCaptureLoginEpoch(out var captured) ? captured : null;
        var region = AccountEndpoint.Region;
        return () => region == AccountEndpoint.Region &&
            (owner is null ? !_accessTokenProvider.TryCaptureLoginEpoch(out _) : _accessTokenProvider.IsCurrentLoginEpoch(owner));
    }

    /// <summary>
    /// Only the operation whose intent is still the latest clears the flag; notifications are
    /// raised in either case.
    /// </summary>
    private void EndLutOperation(long intent)
    {
        if (Interlocked.Read(ref _lutIntentGeneration) == intent)
            Interlocked.Exchange(ref _lutOperationInFlight, 0);
        NotifyLutStateChanged();
    }

    /// <summary>
    /// Returns early when output admission is closed or there is no current capture publication.
    /// Inside the transition gate it re-checks output ownership, admission and whether the
    /// publication is still current. If the publication went stale while replay was starting,
    /// replay is stopped again.
    /// </summary>
    private async Task StartInstantReplayWithLutTransitionAsync()
    {
        if (Volatile.Read(ref _captureOutputAdmissionClosed) != 0) return;
        var capturePublication = _captureService.CaptureCurrentPublication();
        if (capturePublication is null) return;
        using var transition = await _lutOutputTransitionGate.EnterAsync();
        if (StudioSession.HasOutputOwnership || Volatile.Read(ref _captureOutputAdmissionClosed) != 0 || !capturePublication.IsCurrent) return;
        await _instantReplay.StartAsync(capturePublication);
        if (!capturePublication.IsCurrent && _instantReplay.IsRunning)
            await _instantReplay.StopAsync();
        NotifyLutStateChanged();
    }

    /// <summary>
    /// Raises change notifications for every LUT-derived property, so callers invoke it after
    /// changing any LUT field.
    /// </summary>
    private void NotifyLutStateChanged()
    {
        OnPropertyChanged(nameof(LutDisplayName));
        OnPropertyChanged(nameof(SelectedBuiltinLutId));
        OnPropertyChanged(nameof(LightStudioEntryLabel));
        OnPropertyChanged(nameof(LutStatus));
        OnPropertyChanged(nameof(HasLutDraft));
        OnPropertyChanged(nameof(IsLutDraftDirty));
        OnPropertyChanged(nameof(CanApplyLutDraft));
        OnPropertyChanged(nameof(CanCancelLutDraft));
        OnPropertyChanged(nameof(CanEditLut));
        OnPropertyChanged(nameof(IsLutEnabled));
        OnPropertyChanged(nameof(LutStrength));
    }

    /// <summary>
    /// Throws while CanEditLut is false. A stored threshold missing from
    /// GuideAnalysisSetup.Thresholds gives IndexOf -1 and falls back to index 1. With the LUT
    /// disabled, LookId is empty and Canonical is an empty array, so restoring this preset leaves
    /// the LUT disabled.
    /// </summary>
    internal StudioPreset SnapshotStudioPreset(string name)
    {
        if (!CanEditLut)
            throw new InvalidOperationException("output active");
        var settings = AppSettings.Instance;
        var guides = GuideConfiguration.Decode(settings.Get("compositionGuides.current.v1", "")) ?? GuideConfiguration.Off;
        var thresholdIndex = Array.IndexOf(GuideAnalysisSetup.Thresholds, settings.Get("monitor.analysis.threshold.v1", 230));
        var analysis = new GuideAnalysisSetup(
            settings.Get("monitor.analysis.scope.v1", 0), settings.Get("monitor.analysis.zebra.v1", false),
            settings.Get("monitor.analysis.peaking.v1", false), thresholdIndex < 0 ? 1 : thresholdIndex,
            SelvoNor.Helpers.PreviewFXAA.Enabled);
        return new StudioPreset
        {
            Name = name,
            LookId = _isLutEnabled ? _lutSelectedBuiltinId ?? "" : "",
            LookName = LutDisplayName,
            Canonical = _isLutEnabled ? _lutDraft?.Bytes.ToArray() ?? [] : [],
            Strength = _lutStrength,
            GuideCode = new GuideTransfer(guides, settings.Get("preview.scanlines.v1", false),
                settings.Get("preview.lcdGrid.v1", false), analysis).Code,
            Cas = SelvoNor.Helpers.PreviewCAS.Amount,
            Bcs = [ActiveFilter.Brightness, ActiveFilter.Contrast, ActiveFilter.Saturation],
            Accent = SelvoNor.Helpers.StudioAppearance.Accent,
            Skin = SelvoNor.Helpers.StudioAppearance.Skin
        };
    }

    /// <summary>
    /// Identity is captured before waiting on any pending strength update, so a login or region
    /// change during that wait is still caught. Each part is entitlement-checked separately, and
    /// any refusal returns false. An exception shows the preset failure toast, and the operation is
    /// always ended in finally.
    /// </summary>
    internal async Task<bool> RestoreStudioPreset(StudioPreset value)
    {
        var restoreIdentity = CaptureLutIdentity();
        await _lutStrengthUpdateTask;
        if (!TryBeginLutOperation(out long intent, requireCapturing: false))
            return false;
        try
        {
            await Task.Run(value.Validate);
            if (!ContinueLutOperation(intent)) return false;

            // The neutral filter is brightness 0, contrast 1, saturation 1; any other triple
            // counts as an adjustment and needs the Adjustment feature.
            bool standard = value.Bcs.SequenceEqual(new[] { 0, 1d, 1d });
            string? verifiedLookId = null;
            if (value.Canonical.Length > 0)
            {
                var look = LutContractGenerated.BuiltinLooks
                    .Concat(MonitorColorChecks.Looks)
                    .FirstOrDefault(candidate => candidate.Id == value.LookId);
                // A canonical LUT counts as a built-in look only if its bytes match the bundled
                // file for its LookId; anything else needs CustomLut.
                if (look != null)
                {
                    var bundled = await IO.File.ReadAllBytesAsync(IO.Path.Combine(AppContext.BaseDirectory, "LUTPreviews", look.CanonicalFileName));
                    if (!ContinueLutOperation(intent)) return false;
                    if (bundled.SequenceEqual(value.Canonical))
                        verifiedLookId = look.Id;
                }
                if (verifiedLookId != null)
                {
                    if (!RequireBuiltinLook(verifiedLookId)) return false;
                    // Recording the verified look or CustomLut makes every later
                    // ContinueLutOperation re-check that entitlement.
                    _lutRequiredLookId = verifiedLookId;
                }
                else
                {
                    if (!RequireMembershipFeature(WindowsMembershipFeature.CustomLut, "lut/custom_required")) return false;
                    _lutRequiredFeature = WindowsMembershipFeature.CustomLut;
                }
            }
            var guides = GuideTransfer.Decode(value.GuideCode);
            var analysis = guides.Analysis;
            if (!standard && !RequireMembershipFeature(WindowsMembershipFeature.Adjustment, "pro/access_required")) return false;
            if (guides.Config.Encode() != GuideConfiguration.Off.Encode() && !RequireMembershipFeature(WindowsMembershipFeature.Composition, "pro/composition_locked")) return false;
            if ((analysis.Scope != 0 || analysis.Zebra || analysis.Peaking) &&
                !RequireMembershipFeature(WindowsMembershipFeature.ExposureMonitor, "pro/exposure_locked")) return false;
            if (!ContinueLutOperation(intent)) return false;
            // A CAS above 0, or FXAA, can be restored only when native spatial preview is
            // available; otherwise the whole restore is refused rather than applied in part.
            if ((value.Cas > 0 || analysis.Fxaa) && !IsNativeSpatialPreviewAvailable)
                return false;

            // Everything from here to the commit runs inside the output transition gate that
            // StartInstantReplayWithLutTransitionAsync also enters.
            using var transition = await _lutOutputTransitionGate.EnterAsync();
            if (!ContinueLutOperation(intent) || !restoreIdentity()) return false;

            // The third constructor argument is the UInt16 at byte offset 10 of the canonical
            // bytes, read in BitConverter's machine byte order. An empty Canonical gives no
            // payload.
            var payload = value.Canonical.Length == 0 ? null :
                new CanonicalLutPayload(value.Canonical.ToArray(), value.LookName,
                    (int)BitConverter.ToUInt16(value.Canonical, 10), value.Canonical.Length, 0);
            // The previous values are kept so that a failed spatial preview update can be rolled
            // back.
            var oldDraft = _lutDraft;
            float oldStrength = _lutStrength;
            bool oldEnabled = _isLutEnabled;
            float oldCAS = SelvoNor.Helpers.PreviewCAS.Amount;
            bool oldFXAA = SelvoNor.Helpers.PreviewFXAA.Enabled;
            var previousSoftwareSession = _captureService.SoftwareStyleSession;
            // While capturing with no software style session and no native core, nothing can take
            // the recipe, so the failure is published without a toast.
            if (_captureService.IsCapturing && previousSoftwareSession == 0 && !_captureService.IsNativeCoreActive)
            {
                PublishLutResult(new LutNativeApplyResult(LutNativeApplyStatus.RendererUnavailable, 0, 0, 0), showFailureToast: false);
                return false;
            }
            if (_captureService.IsCapturing)
            {
                // If the identity check or the published result fails, the method returns before
                // any field below is changed.
                var nativeResult = await ApplyColorRecipeAsync(value.Canonical.ToArray(), (float)value.Strength);
                if (!CompleteLutNativeOperation(intent, restoreIdentity()) || !PublishLutResult(nativeResult, showFailureToast: true)) return false;
            }
            // If setting CAS or FXAA fails, both are reset to their old values. When capturing,
            // the renderer gets the old draft in the previous software session, or is cleared if
            // there was none.
            if (IsNativeSpatialPreviewAvailable &&
                (!SelvoNor.Helpers.PreviewCAS.Set((float)value.Cas, true) ||
                 !SelvoNor.Helpers.PreviewFXAA.Set(analysis.Fxaa, true)))
            {
                SelvoNor.Helpers.PreviewCAS.Set(oldCAS, true);
                SelvoNor.Helpers.PreviewFXAA.Set(oldFXAA, true);
                if (_captureService.IsCapturing) await Task.Run(() => previousSoftwareSession != 0 && oldDraft != null ? _lutPreviewController.Apply(oldDraft.Bytes, oldStrength, 0f, previousSoftwareSession) : ClearColorRecipe());
                return false;
            }
            // Fields change only after every check and renderer step has succeeded, and the LUT is
            // enabled exactly when the preset carried LUT bytes.
            _lutDraft = payload;
            _lutSelectedBuiltinId = verifiedLookId;
            _lutStrength = (float)value.Strength;
            _isLutEnabled = payload != null;
            // The draft is dirty when it is != the committed draft or when strength moved by at
            // least 0.0001. For example, committed 0.5 and restored 0.6 is dirty, while 0.5 and
            // 0.50005 is not.
            _lutDraftDirty = _lutDraft != _lutCommitted || Math.Abs(_lutStrength - _lutCommittedStrength) >= 0.0001f;
            ActiveFilter = new FilterPreset { Name = "custom", Brightness = value.Bcs[0], Contrast = value.Bcs[1], Saturation = value.Bcs[2] };
            OnPropertyChanged(nameof(ActiveFilter));
            ApplyFilterToCaptureService();
            var app = AppSettings.Instance;
            // The guide and analysis keys are the same ones SnapshotStudioPreset reads. The
            // threshold is stored as the table value, not its index, because the snapshot looks
            // the value up with IndexOf.
            app.Set("compositionGuides.current.v1", guides.Config.Encode());
            app.Set("preview.scanlines.v1", guides.Scanlines); app.Set("preview.lcdGrid.v1", guides.Lcd);
            app.Set("monitor.analysis.scope.v1", analysis.Scope); app.Set("monitor.analysis.zebra.v1", analysis.Zebra);
            app.Set("monitor.analysis.peaking.v1", analysis.Peaking);
            app.Set("monitor.analysis.threshold.v1", GuideAnalysisSetup.Thresholds[analysis.ThresholdIndex]);
            app.Set("preview.cas.v1", (float)value.Cas); app.Set("preview.fxaa.v1", analysis.Fxaa);
            SelvoNor.Helpers.StudioAppearance.Select("studio.appearance.accent.v1", value.Accent);
            SelvoNor.Helpers.StudioAppearance.Select("studio.appearance.skin.v1", value.Skin);
            // The overlay and guides are reloaded after the writes so that they read the new
            // settings.
            MonitorAnalysisOverlay.NotifySettingsChanged(); CompositionGuides.ReloadAll();
            NotifyLutStateChanged(); return true;
        }
        catch (Exception)
        {
            ShowToast(SelvoNor.Helpers.L10n.L("preset/failure"));
            return false;
        }
        finally { EndLutOperation(intent); }
    }

    /// <summary>
    /// Returns an empty string when the feature is usable and an unavailable message when it is not
    /// delivered. When the policy says authorization should be refreshed it returns a pending
    /// message. Otherwise it returns a locked text: the Ultra one for IosControl and the Android
    /// control one for any other feature.
    /// </summary>
    public string PhoneAIAccessMessage(WindowsMembershipFeature feature)
    {
        if (CanUseMembershipFeature(feature)) return "";
        if (!WindowsMembershipAccess.IsDelivered(feature))
            return SelvoNor.Helpers.L10n.L("windows/tiers/unavailable");
        return WindowsMembershipPresentationPolicy.ResolveDeniedAction(
                UsesMembershipV2, MembershipTier, MinimumFeatureTier(feature)) ==
            WindowsMembershipDeniedAction.RefreshAuthorization
            ? SelvoNor.Helpers.L10n.L("windows/membership/feature_pending")
            : SelvoNor.Helpers.L10n.L(feature == WindowsMembershipFeature.IosControl
                ? "ios_ai_control/ultra_required"
                : "pro/android_control/locked");
    }

    /// <summary>
    /// The published policy decides when one is present; without it the local creation allowance
    /// gives the limit.
    /// </summary>
    private int VerifiedSceneLimit(WindowsMembershipTier tier, bool legacyFullPro = false) =>
        _publishedMembershipPolicy?.RestrictScenes(tier, legacyFullPro) ??
        WindowsCreationAllowance.SceneLimit(tier, legacyFullPro);

    /// <summary>
    /// True only when the published policy lists link.ingress_source_quota and every tier's quota
    /// map contains link_ingress_sources. With no published policy it is false.
    /// </summary>
    public bool HasPublishedLinkIngressQuota =>
        _publishedMembershipPolicy?.Features.Any(feature => feature.Id == "link.ingress_source_quota") == true &&
        Enum.GetValues<WindowsMembershipTier>().All(tier =>
            _publishedMembershipPolicy.Quotas.GetValueOrDefault(tier)?.ContainsKey("link_ingress_sources") == true);

    /// <summary>
    /// Published values are used first, then local fallbacks. Scenes fall back to the creation
    /// allowance, link_ingress_sources to 0, link_senders to 1 and unknown keys to 0.
    /// </summary>
    public int MembershipComparisonQuota(WindowsMembershipTier tier, string key) =>
        key == "scenes"
            ? _publishedMembershipPolicy?.SceneLimits.GetValueOrDefault(tier) ??
              WindowsCreationAllowance.SceneLimit(tier, false)
            : _publishedMembershipPolicy?.Quotas.GetValueOrDefault(tier)?.GetValueOrDefault(key) ?? key switch
            {
                "builtin_luts" => WindowsMembershipDraft.Looks(tier),
                "studio_inputs" => WindowsMembershipDraft.Pictures(tier),
                "link_receivers" => WindowsMembershipDraft.Receivers(tier),
                "active_workstations" => WindowsMembershipDraft.Workstations(tier),
                "link_ingress_sources" => 0,
                "link_senders" => 1,
                _ => 0
            };

    /// <summary>
    /// Under the request gate, summaries are dropped if they are not backed by a snapshot, come
    /// from a superseded request, or arrive while nobody is logged in. A presentation is computed
    /// only when the summary's entitlement revision is current for the stored snapshot revision and
    /// verification state; otherwise it is null.
    /// </summary>
    private void UpdateMembershipPresentation(
        MembershipSummary summary,
        bool backedBySnapshot,
        MembershipSummaryRequest request)
    {
        lock (_membershipRequestGate)
        {
            if (!backedBySnapshot || !IsCurrentMembershipRequest(request) ||
                !_accessTokenProvider.TryCaptureLoginEpoch(out var epoch)) return;
            // Login, region and snapshot revision are stored with the summary so the badge can be
            // tied to the identity it was built for.
            _badgeLoginEpoch = epoch;
            _badgeRegion = AccountEndpoint.Region;
            _badgeSnapshotRevision = _entitlementStore.SnapshotRevision;
            _badgeSummary = summary;
            _badgePresentation = WindowsMembershipReconciliationPolicy.IsSummaryCurrent(
                summary.EntitlementRevision, _badgeSnapshotRevision, _entitlementStore.Verified) ?
                WindowsMembershipPresentationPolicy.Resolve(
                    summary.Status, summary.WillRenew, HasProMembership,
                    ProMembershipStatus.GetValueOrDefault() == EntitlementStatus.Grace) : null;
        }
        // Notification runs outside the lock and only when the summary was stored, since each
        // early exit returns from the method.
        NotifyMembershipPresentation();
    }
}

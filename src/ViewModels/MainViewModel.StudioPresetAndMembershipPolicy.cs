/*
 * Restores a saved studio preset onto the live preview and capture pipeline, and works out
 * membership access, quotas and badge state from the entitlement store and a published policy
 * document. RestoreStudioPreset runs between TryBeginLutOperation and EndLutOperation. It checks a
 * membership gate for each part of the preset, swaps the native LUT and spatial filters, and only
 * then commits fields and persisted settings. RefreshMembershipAccessAsync chains entitlement
 * sync, policy refresh, profile refresh and summary fetch, and stops between steps on
 * cancellation. Quota and tier properties prefer signed V2 membership data, then the published
 * policy, then built-in fallbacks. Badge fields are written and read under _membershipRequestGate
 * and count only while the login epoch, region and snapshot revision still match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using SelvoNor.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Windows.Graphics;
using Windows.Graphics.DirectX;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Windows.System;
using WinRT;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    internal async Task<bool> RestoreStudioPreset(StudioPreset value)
    {
        // A pending strength update finishes before this restore tries to claim the LUT operation.
        await _lutStrengthUpdateTask;
        // If the operation cannot start, nothing has been touched yet; intent identifies this
        // restore in every later ContinueLutOperation check.
        if (!TryBeginLutOperation(out var intent)) return false;
        try
        {
            // Validation runs off the UI thread; a throw lands in the catch block and shows the
            // generic preset failure toast.
            await Task.Run(value.Validate);
            // After each await the operation is re-checked, and the restore quietly returns false
            // once it may no longer continue.
            if (!ContinueLutOperation(intent, emitToast: false)) return false;
            // Bcs holds brightness, contrast and saturation, so [0, 1, 1] is the neutral filter;
            // only other values need the Adjustment feature.
            var standard = value.Bcs.SequenceEqual([0, 1, 1]);
            string? verifiedLookId = null;
            // An empty Canonical means the preset carries no LUT, and the native LUT is cleared
            // further down.
            if (value.Canonical.Length != 0)
            {
                // The look is matched by file name only: the preset's LookName against each look's
                // CanonicalFileName, built-in looks first, then monitor checks.
                var look = LutContractGenerated.BuiltinLooks.Concat(MonitorColorChecks.Looks)
                    .FirstOrDefault(look => look.CanonicalFileName == value.LookName);
                if (look is not null)
                {
                    var path = Path.Combine(AppContext.BaseDirectory, "LUTPreviews", look.CanonicalFileName);
                    var candidate = await File.ReadAllBytesAsync(path);
                    if (!ContinueLutOperation(intent, emitToast: false)) return false;
                    // Only a byte-for-byte match with the shipped file makes this a built-in look;
                    // anything else is treated as a custom LUT.
                    if (candidate.SequenceEqual(value.Canonical))
                        verifiedLookId = look.Id;
                }
                if (verifiedLookId is not null)
                {
                    // A verified look is gated per look, and its id is recorded as the one this
                    // LUT requires.
                    if (!RequireBuiltinLook(verifiedLookId)) return false;
                    _lutRequiredLookId = verifiedLookId;
                }
                else
                {
                    // Bytes that differ from the shipped file, or a name with no known look, need
                    // the CustomLut feature.
                    if (!RequireMembershipFeature(
                        WindowsMembershipFeature.CustomLut,
                        "lut/custom_required")) return false;
                    _lutRequiredFeature = WindowsMembershipFeature.CustomLut;
                }
            }
            // One guide code carries the composition config, the scanline and LCD overlays and the
            // monitor analysis settings.
            var guides = GuideTransfer.Decode(value.GuideCode);
            var analysis = guides.Analysis;
            if (!standard && !RequireMembershipFeature(
                WindowsMembershipFeature.Adjustment,
                "pro/access_required")) return false;
            // Configs are compared by their encoded form, so any setting other than Off needs
            // Composition.
            if (guides.Config.Encode() != GuideConfiguration.Off.Encode()
                && !RequireMembershipFeature(
                    WindowsMembershipFeature.Composition,
                    "pro/composition_locked")) return false;
            // A nonzero scope, zebra or peaking needs ExposureMonitor.
            if ((analysis.Scope != 0 || analysis.Zebra || analysis.Peaking)
                && !RequireMembershipFeature(
                    WindowsMembershipFeature.ExposureMonitor,
                    "pro/exposure_locked"))
                return false;
            if (!ContinueLutOperation(intent, emitToast: false)) return false;
            // CAS or FXAA in the preset without native spatial preview fails the restore with no
            // toast.
            if ((value.Cas > 0 || analysis.Fxaa) && !IsNativeSpatialPreviewAvailable)
                return false;

            // The gate is held until the method ends. After entering, the operation must still
            // continue and still be the current one.
            using var outputTransition =
                await _lutOutputTransitionGate.EnterAsync();
            if (!ContinueLutOperation(intent, emitToast: false)
                || !IsCurrentLutOperation(intent))
                return false;

            // The payload copies the bytes and passes the look name, an int read from the two
            // bytes at offset 10 (host byte order), the total length and 0.
            var payload = value.Canonical.Length == 0 ? null :
                new CanonicalLutPayload(value.Canonical.ToArray(), value.LookName,
                    (int)BitConverter.ToUInt16(value.Canonical, 10), value.Canonical.Length, 0);
            // The previous draft and spatial values are kept so the native state can be rolled
            // back if a spatial setting is rejected.
            var oldDraft = _lutDraft;
            var oldStrength = _lutStrength;
            var oldEnabled = _isLutEnabled;
            var oldCAS = PreviewCAS.Amount;
            var oldFXAA = PreviewFXAA.Enabled;
            var softwareSession = _captureService.SoftwareStyleSession;
            // While capturing with neither a software style session nor the native core, no
            // renderer can take the LUT, so RendererUnavailable is published as a failure.
            if (_captureService.IsCapturing && softwareSession == 0
                && !_captureService.IsNativeCoreActive)
            {
                PublishLutResult(new LutNativeApplyResult(
                    LutNativeApplyStatus.RendererUnavailable, 0, 0, 0), emitFailure: true);
                return false;
            }
            if (_captureService.IsCapturing)
            {
                // The native apply runs off the UI thread; a null payload clears the LUT instead
                // of activating one.
                var native = await Task.Run(() => payload is null
                    ? _captureService.ClearNativeLut()
                    : _captureService.ActivateNativeLut(payload.Bytes,
                        payload.Size, payload.Shaper));
                // The native result counts only if this operation is still current and its result
                // publishes as a success.
                if (!CompleteLutNativeOperation(intent, IsCurrentLutOperation(intent))
                    || !PublishLutResult(native, emitFailure: true))
                    return false;
            }
            if (IsNativeSpatialPreviewAvailable)
            {
                // If either spatial setting fails, both revert and the old draft is reapplied
                // natively, so the preview matches the state before the restore.
                if (!PreviewCAS.Set((float)value.Cas)
                    || !PreviewFXAA.Set(analysis.Fxaa))
                {
                    PreviewCAS.Set(oldCAS);
                    PreviewFXAA.Set(oldFXAA);
                    if (_captureService.IsCapturing)
                        await Task.Run(() => oldDraft is null
                            ? _captureService.ClearNativeLut()
                            : _captureService.ActivateNativeLut(
                                oldDraft.Bytes, oldDraft.Size, oldDraft.Shaper));
                    return false;
                }
            }
            // Fields are committed only after every native step succeeded. For example, a
            // committed strength of 0.5 and a restored 0.50005 differ by less than 0.0001, so the
            // draft stays clean unless the payload differs.
            _lutDraft = payload;
            _lutSelectedBuiltinId = verifiedLookId;
            _lutStrength = (float)value.Strength;
            _isLutEnabled = payload is not null;
            _lutDraftDirty = _lutDraft != _lutCommitted
                || MathF.Abs(_lutStrength - _lutCommittedStrength) >= 0.0001f;
            // The three Bcs values become a new filter named custom, which is then pushed to the
            // capture service.
            ActiveFilter = new FilterPreset
            {
                Name = "custom",
                Brightness = value.Bcs[0],
                Contrast = value.Bcs[1],
                Saturation = value.Bcs[2],
            };
            OnPropertyChanged(nameof(ActiveFilter));
            ApplyFilterToCaptureService();
            // The restored guide, overlay, analysis and spatial values are persisted. The
            // threshold is stored as the value looked up by ThresholdIndex, not as the index.
            var settings = AppSettings.Instance;
            settings.Set("compositionGuides.current.v1",
                guides.Config.Encode());
            settings.Set("preview.scanlines.v1", guides.Scanlines);
            settings.Set("preview.lcdGrid.v1", guides.Lcd);
            settings.Set("monitor.analysis.scope.v1", analysis.Scope);
            settings.Set("monitor.analysis.zebra.v1", analysis.Zebra);
            settings.Set("monitor.analysis.peaking.v1", analysis.Peaking);
            settings.Set("monitor.analysis.threshold.v1",
                GuideAnalysisSetup.Thresholds[analysis.ThresholdIndex]);
            settings.Set("preview.cas.v1", (float)value.Cas);
            settings.Set("preview.fxaa.v1", analysis.Fxaa);
            StudioAppearance.Select(
                "studio.appearance.accent.v1", value.Accent);
            StudioAppearance.Select(
                "studio.appearance.skin.v1", value.Skin);
            // The overlay and guides reload after the settings are written, so they read the new
            // values.
            MonitorAnalysisOverlay.NotifySettingsChanged();
            CompositionGuides.ReloadAll();
            NotifyLutStateChanged();
            return true;
        }
        catch (Exception)
        {
            // Any exception, including one from Validate, becomes one generic toast and a false
            // result.
            ShowToast(L10n.L("preset/failure"));
            return false;
        }
        finally
        {
            // The finally block closes the operation on every path after it began, including the
            // early returns inside the try.
            EndLutOperation(intent);
        }
    }

    /// <summary>
    /// Fetches the public API document. A missing value clears the published policy; otherwise the
    /// policy is parsed, the raw bytes are written only when the stored file differs, and currency
    /// is re-checked after the write so a newer request wins.
    /// </summary>
    public async Task RefreshMembershipPolicyAsync(
        CancellationToken cancellationToken = default)
    {
        var request = CreateMembershipRequest();
        try
        {
            var document = await _apiService.GetPublicApiDocumentAsync(cancellationToken);
            if (document.Value is null)
            {
                _publishedMembershipPolicy = null;
                OnPropertyChanged(nameof(PublishedMembershipFeatures));
                OnPropertyChanged(nameof(CreationAllowance));
                NotifyMembershipPresentation();
                return;
            }
            if (!IsCurrentMembershipRequest(request))
                return;
            var parsed = WindowsPublishedMembershipWire.Parse(
                document.Value.PublicApi);
            if (!PublishedMembershipPolicyStore.FileMatches(document.Value.RawBytes))
                await PublishedMembershipPolicyStore.WriteAsync(document.Value.RawBytes);
            if (!IsCurrentMembershipRequest(request)) return;
            _publishedMembershipPolicy = parsed;
            OnPropertyChanged(nameof(PublishedMembershipFeatures));
            OnPropertyChanged(nameof(CreationAllowance));
            NotifyMembershipPresentation();
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or JsonException)
        {
            System.Diagnostics.Debug.WriteLine(
                $"[membership] published policy unavailable: {ex.Message}");
        }
    }

    public async Task RefreshMembershipAccessAsync(
        CancellationToken cancellationToken = default)
    {
        // Entitlements sync before the policy and profile refresh, and cancellation is checked
        // between steps so no later step starts once it is requested.
        await SyncEntitlementsAsync(cancellationToken);
        if (cancellationToken.IsCancellationRequested) return;
        await RefreshMembershipPolicyAsync(cancellationToken);
        if (cancellationToken.IsCancellationRequested) return;
        await RefreshAccountProfileAsync(cancellationToken);
        if (cancellationToken.IsCancellationRequested) return;
        // Manual refresh updates the user-facing access snapshot in the same bounded step.
        await GetMembershipSummaryAsync(cancellationToken);
    }

    public string PhoneAIAccessMessage(WindowsMembershipFeature feature)
    {
        // An empty string means the feature is allowed. Otherwise the message is, in order: not
        // delivered, authorization pending, or the tier lock, which names Ultra for IosControl and
        // uses the Android control text for every other feature.
        if (CanUseMembershipFeature(feature)) return "";
        if (!WindowsMembershipAccess.IsDelivered(feature))
            return L10n.L("windows/tiers/unavailable");
        var action = WindowsMembershipPresentationPolicy.ResolveDeniedAction(
            usesV2: UsesMembershipV2,
            currentTier: MembershipTier,
            minimumTier: MinimumFeatureTier(feature));
        return action == WindowsMembershipDeniedAction.RefreshAuthorization
            ? L10n.L("windows/membership/feature_pending")
            : L10n.L(feature == WindowsMembershipFeature.IosControl
                ? "ios_ai_control/ultra_required"
                : "pro/android_control/locked");
    }

    /// <summary>
    /// The published policy's scene restriction wins; without a policy the built-in tier limit is
    /// used.
    /// </summary>
    private int VerifiedSceneLimit(WindowsMembershipTier tier,
        bool legacyFullPro = false) =>
        _publishedMembershipPolicy?.RestrictScenes(tier, legacyFullPro) ??
        WindowsCreationAllowance.SceneLimit(tier, legacyFullPro);

    /// <summary>
    /// True only when the published policy lists the ingress quota feature and every tier's quota
    /// map contains link_ingress_sources; with no policy it is false.
    /// </summary>
    public bool HasPublishedLinkIngressQuota =>
        _publishedMembershipPolicy?.Features.Any(feature =>
            feature.Id == "link.ingress_source_quota") == true
        && Enum.GetValues<WindowsMembershipTier>().All(tier =>
            _publishedMembershipPolicy.Quotas.GetValueOrDefault(tier)?.ContainsKey(
                "link_ingress_sources") == true);

    /// <summary>
    /// Scenes come from the policy's SceneLimits, other keys from its quotas, and then built-in
    /// defaults, where link_senders falls back to 1 and ingress or unknown keys fall back to 0.
    /// </summary>
    public int MembershipComparisonQuota(WindowsMembershipTier tier, string key) => key == "scenes"
        ? _publishedMembershipPolicy?.SceneLimits.GetValueOrDefault(tier)
        ?? WindowsCreationAllowance.SceneLimit(tier)
        : _publishedMembershipPolicy?.Quotas.GetValueOrDefault(tier)
        ?.GetValueOrDefault(key)
        ?? key switch
        {
            "builtin_luts" => WindowsMembershipDraft.Looks(tier),
            "studio_inputs" => WindowsMembershipDraft.Pictures(tier),
            "link_receivers" => WindowsMembershipDraft.Receivers(tier),
            "active_workstations" => WindowsMembershipDraft.Workstations(tier),
            "link_ingress_sources" => 0,
            "link_senders" => 1,
            _ => 0
        };

    public IReadOnlyList<WindowsPublishedMembershipFeature> PublishedMembershipFeatures =>
        _publishedMembershipPolicy?.Features
        ?? Array.Empty<WindowsPublishedMembershipFeature>();

    private void UpdateMembershipPresentation(
        MembershipSummary summary,
        bool backedBySnapshot,
        MembershipSummaryRequest request)
    {
        lock (_membershipRequestGate)
        {
            // Nothing changes unless the summary is backed by a snapshot, the request is still
            // current and a login epoch can be captured. The presentation is null when the
            // summary's entitlement revision is not current for the stored snapshot. Listeners are
            // notified only after an update, outside the lock.
            if (!backedBySnapshot || !IsCurrentMembershipRequest(request)
                || !_accessTokenProvider.TryCaptureLoginEpoch(out var loginEpoch)) return;
            _badgeLoginEpoch = loginEpoch;
            _badgeRegion = AccountEndpoint.Region;
            _badgeSnapshotRevision = _entitlementStore.SnapshotRevision;
            _badgeSummary = summary;
            _badgePresentation =
                WindowsMembershipReconciliationPolicy.IsSummaryCurrent(
                    summary.EntitlementRevision, _badgeSnapshotRevision,
                    _entitlementStore.Verified)
                    ? WindowsMembershipPresentationPolicy.Resolve(
                        summary.Status,
                        summary.WillRenew,
                        HasProMembership,
                        ProMembershipStatus == EntitlementStatus.Grace)
                    : null;
        }
        NotifyMembershipPresentation();
    }

    public bool IsCurrentMembershipSummary(MembershipSummary summary)
    {
        lock (_membershipRequestGate)
        {
            // A summary is current only if it is the stored instance and the login epoch, region,
            // snapshot revision and reconciliation check all still hold.
            return ReferenceEquals(summary, _badgeSummary)
                   && _badgeLoginEpoch is not null
                   && _accessTokenProvider.IsCurrentLoginEpoch(_badgeLoginEpoch)
                   && _badgeRegion == AccountEndpoint.Region
                   && _badgeSnapshotRevision == _entitlementStore.SnapshotRevision
                   && WindowsMembershipReconciliationPolicy.IsSummaryCurrent(
                       summary.EntitlementRevision, _entitlementStore.SnapshotRevision,
                       _entitlementStore.Verified);
        }
    }

    private MembershipBadgeKind MembershipBadge
    {
        get
        {
            WindowsMembershipPresentationStatus? status;
            lock (_membershipRequestGate)
            {
                // Badge fields captured under another login epoch, region or snapshot revision
                // give a null status.
                status = _badgeLoginEpoch is not null
                         && _accessTokenProvider.IsCurrentLoginEpoch(_badgeLoginEpoch)
                         && _badgeRegion == AccountEndpoint.Region
                         && _badgeSnapshotRevision == _entitlementStore.SnapshotRevision
                    ? _badgePresentation
                    : null;
            }
            // Under V2, Trial comes only from the signed source details; a stored Trial that no
            // longer holds becomes Renewing for Pro members and Inactive otherwise. The legacy
            // path forces Trial when any grant source is a trial kind.
            if (UsesMembershipV2)
            {
                // Use the signed Source Detail guards.
                if (WindowsMembershipSourceDetail.IsTrialOnly(
                        MembershipTier, MembershipSourceDetails))
                    status = WindowsMembershipPresentationStatus.Trial;
                else if (status == WindowsMembershipPresentationStatus.Trial)
                    status = HasProMembership
                        ? WindowsMembershipPresentationStatus.Renewing
                        : WindowsMembershipPresentationStatus.Inactive;
            }
            else if (MembershipSources.Any(source => source.Source is
                "trial" or "trial_gift" or "registration_trial"))
                status = WindowsMembershipPresentationStatus.Trial;
            return MembershipBadgePolicy.Resolve(
                HasProMembership,
                status,
                ProMembershipStatus == EntitlementStatus.Grace);
        }
    }
    public bool UsesMembershipV2 => _entitlementStore.UsesMembershipV2;

    /// <summary>
    /// Readable V2 data gives the effective tier at the store's time. V2 in use but unreadable
    /// gives Free. Legacy mode gives Pro or Free from HasProMembership.
    /// </summary>
    public WindowsMembershipTier MembershipTier =>
        _entitlementStore.TryGetMembershipV2(out var membership, out var now)
            ? membership.EffectiveTier(now)
            : !_entitlementStore.UsesMembershipV2
                ? HasProMembership
                    ? WindowsMembershipTier.Pro
                    : WindowsMembershipTier.Free
                : WindowsMembershipTier.Free;

    /// <summary>
    /// There are three cases: signed V2 quotas with published fallbacks, UnavailableV2 when V2 is
    /// in use but unreadable, and legacy defaults overridden by published quotas and the verified
    /// scene limit.
    /// </summary>
    public WindowsCreationAllowance CreationAllowance =>
        _entitlementStore.TryGetMembershipV2(out var membership, out var now)
            ? new WindowsCreationAllowance(
                SignedQuota(membership, now, "studio_inputs"),
                SignedQuota(membership, now, "link_receivers"),
                membership.Quota("link_senders", now).GetValueOrDefault(),
                membership.Quota("active_workstations", now),
                membership.PolicySha256,
                VerifiedSceneLimit(membership.EffectiveTier(now)),
                // Ingress is deliberately absent from the ordinary V2 push path.
                // The comparison page may show a separately fetched ingress-policy
                // version, but never borrows that version for this exact account.
                WindowsCreationAllowance.VerifiedLinkIngressLimit(
                    membership.EffectiveTier(now), membership.Quota(
                        "link_ingress_sources", now),
                    membership.Allows("link.ingress_source_quota", now),
                    SignedQuota(membership, now, "studio_inputs")))
            : _entitlementStore.UsesMembershipV2
                ? WindowsCreationAllowance.UnavailableV2
                : WindowsCreationAllowance.Legacy(HasProMembership) with
                {
                    Pictures = PublishedTierQuota(
                        HasProMembership
                            ? WindowsMembershipTier.Pro
                            : WindowsMembershipTier.Free,
                        "studio_inputs"),
                    LinkReceivers = PublishedTierQuota(
                        HasProMembership
                            ? WindowsMembershipTier.Pro
                            : WindowsMembershipTier.Free,
                        "link_receivers"),
                    Scenes = VerifiedSceneLimit(HasProMembership
                        ? WindowsMembershipTier.Pro
                        : WindowsMembershipTier.Free)
                };
    /// <summary>
    /// The published quota for the member's current tier is passed as the fallback that
    /// CreationQuota receives alongside the signed key.
    /// </summary>
    private int SignedQuota(
        CommercialMembershipV2 membership,
        DateTimeOffset now, string key) =>
        membership.CreationQuota(
            key,
            PublishedTierQuota(membership.EffectiveTier(now), key),
            now);

    /// <summary>
    /// A published value is used only within 1 to 8. For example, 12, 0 or a missing key falls back
    /// to TierFallback for that tier.
    /// </summary>
    private int PublishedTierQuota(
        WindowsMembershipTier tier, string key) =>
        _publishedMembershipPolicy?.Quotas
            .GetValueOrDefault(tier)
            ?.GetValueOrDefault(key) is { } limit and >= 1 and <= 8
            ? limit
            : WindowsCreationAllowance.TierFallback(tier, key);

    public IReadOnlyList<WindowsMembershipGrant> MembershipSources =>
        _entitlementStore.MembershipSources;

    public IReadOnlyList<WindowsMembershipSourceDetail> MembershipSourceDetails =>
        _entitlementStore.MembershipSourceDetails;

    /// <summary>
    /// Empty unless V2 data is readable, every quota is present and pictures is above zero;
    /// otherwise four localized lines joined by newlines.
    /// </summary>
    public string VerifiedMembershipQuotaDetail =>
        _entitlementStore.TryGetMembershipV2(out var membership, out var now)
            ? membership.Quota("builtin_luts", now) is { } looks
              && CreationAllowance.Pictures is { } pictures and > 0
              && CreationAllowance.LinkReceivers is { } receivers
              && membership.Quota("link_senders", now) is { } senders
              && membership.Quota("active_workstations", now) is { } workstations
                ? $"{L10n.L("membership/quota/summary", looks, pictures, receivers)}\n"
                    + $"{L10n.L("membership/quota/receiver", receivers)}\n"
                    + $"{L10n.L("membership/quota/sender", senders)}\n"
                    + L10n.L("membership/quota/workstation", workstations)
                : ""
            : "";

    public bool CanUseMembershipFeature(WindowsMembershipFeature feature)
    {
        // Checks in order: baseline features, the phone AI lab override, legacy capability rules,
        // then V2. Under V2, a feature with no V2 key is denied, unreadable membership falls back
        // to the hardware capability, and IosControl additionally needs the Ultra tier.
        if (WindowsMembershipAccess.IsBaselineFeature(feature)) return true;
        if (PhoneAIControlLabPolicy.IsActive
            && (feature is WindowsMembershipFeature.RemoteLink
                or WindowsMembershipFeature.IosControl
                or WindowsMembershipFeature.IosModules))
            return true;
        if (!_entitlementStore.UsesMembershipV2)
            return WindowsMembershipAccess.Allows(feature, IsCapabilityUnlocked);
        if (WindowsMembershipAccess.V2Key(feature) is null) return false;
        var hardware = WindowsMembershipAccess.OriginalHardwareCapability(feature);
        var hardwareAllowed = hardware is not null && IsCapabilityUnlocked(hardware);
        if (!_entitlementStore.TryGetMembershipV2(
                out var membership, out var now))
            return hardwareAllowed;
        return WindowsMembershipAccess.AllowsV2(
                   feature, membership, now, IsCapabilityUnlocked)
               && (feature != WindowsMembershipFeature.IosControl
                   || membership.EffectiveTier(now) == WindowsMembershipTier.Ultra);
    }

    public bool CanUseBuiltinLook(string lookId)
    {
        // Legacy mode needs a known built-in look that is free or unlocked. Under V2 the signed
        // membership decides, and unreadable membership denies.
        if (!_entitlementStore.UsesMembershipV2)
            return LutContractGenerated.BuiltinLooks.Any(look =>
                look.Id == lookId &&
                (look.AccessTier == "free" || IsBuiltinLutUnlocked));
        return _entitlementStore.TryGetMembershipV2(out var membership, out var now) &&
               membership.AllowsLook(lookId, now);
    }

    public bool RequireMembershipFeature(
        WindowsMembershipFeature feature,
        string messageKey,
        Action<MembershipGateNotice>? present = null)
    {
        // An undelivered feature shows its notice under the V2 key when one exists, else under
        // messageKey. Other denials are reported with the feature's minimum tier.
        if (CanUseMembershipFeature(feature)) return true;
        if (!WindowsMembershipAccess.IsDelivered(feature))
        {
            PresentMembershipNotice(
                new MembershipGateNotice(
                    WindowsMembershipAccess.V2Key(feature) ?? messageKey,
                    L10n.L("membership/gate/not_delivered")),
                present);
            return false;
        }
        return ReportMembershipAccessDenied(messageKey,
            MinimumFeatureTier(feature), WindowsMembershipAccess.V2Key(feature),
            present);
    }
}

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

namespace SelvoNor.ViewModels {
public partial class MainViewModel
{
    /// <summary>
    /// The cached presentation applies only while its login epoch, region and snapshot revision all
    /// match the current state. It is read under _membershipRequestGate so those four fields are
    /// seen together. If any differs, it falls back to null rather than show a badge from a
    /// previous session.
    /// </summary>
    private MembershipBadgeKind MembershipBadge {
        get {
            WindowsMembershipPresentationStatus? presentation;
            lock (_membershipRequestGate)
                presentation = _badgeLoginEpoch is not null
                    && _accessTokenProvider.IsCurrentLoginEpoch(_badgeLoginEpoch)
                    && _badgeRegion == AccountEndpoint.Region
                    && _badgeSnapshotRevision == _entitlementStore.SnapshotRevision
                        ? _badgePresentation
                        : null;
            // Under V2, a trial-only source list forces Trial. A cached Trial with no trial-only
            // sources is demoted to ActiveProDisplay or default, so a stale Trial badge outlives
            // no trial. Legacy accounts detect a trial from the raw source names instead.
            if (UsesMembershipV2 &&
                WindowsMembershipSourceDetail.IsTrialOnly(MembershipTier, MembershipSourceDetails))
                presentation = WindowsMembershipPresentationStatus.Trial;
            else if (UsesMembershipV2 &&
                presentation == WindowsMembershipPresentationStatus.Trial)
                presentation = HasProMembership
                    ? WindowsMembershipPresentationStatus.ActiveProDisplay
                    : default(WindowsMembershipPresentationStatus);
            else if (!UsesMembershipV2 && MembershipSources.Any(static source =>
                source.Source is "trial" or "trial_gift" or "registration_trial"))
                presentation = WindowsMembershipPresentationStatus.Trial;
            return MembershipBadgePolicy.Resolve(HasProMembership, presentation, ProMembershipStatus == EntitlementStatus.Grace);
        }
    }

    public bool UsesMembershipV2 => _entitlementStore.UsesMembershipV2;

    public WindowsMembershipTier MembershipTier {
        get {
            if (_entitlementStore.TryGetMembershipV2(out var membership, out var now))
                return membership.EffectiveTier(now);
            return _entitlementStore.UsesMembershipV2 ? WindowsMembershipTier.Free :
                (HasProMembership ? WindowsMembershipTier.Pro : WindowsMembershipTier.Free);
        }
    }

    public WindowsCreationAllowance CreationAllowance {
        get {
            // V2 accounts whose signed membership can't be read get UnavailableV2 rather than
            // legacy limits. Only non-V2 accounts derive allowances from HasProMembership.
            if (!_entitlementStore.TryGetMembershipV2(out var membership, out var now))
                return _entitlementStore.UsesMembershipV2 ? WindowsCreationAllowance.UnavailableV2 :
                    WindowsCreationAllowance.Legacy(HasProMembership) with {
                        Pictures = PublishedTierQuota(HasProMembership ? WindowsMembershipTier.Pro : WindowsMembershipTier.Free, "studio_inputs"),
                        LinkReceivers = PublishedTierQuota(HasProMembership ? WindowsMembershipTier.Pro : WindowsMembershipTier.Free, "link_receivers"),
                        Scenes = VerifiedSceneLimit(HasProMembership ? WindowsMembershipTier.Pro : WindowsMembershipTier.Free, false)
                    };
            int pictures = SignedQuota(membership, now, "studio_inputs");
            int receivers = SignedQuota(membership, now, "link_receivers");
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
    /// The published tier quota, already clamped to 1..8, is the default that the signed membership
    /// may override for this key.
    /// </summary>
    private int SignedQuota(CommercialMembershipV2 membership, DateTimeOffset now, string key) =>
        membership.CreationQuota(key, PublishedTierQuota(membership.EffectiveTier(now), key), now);

    private int PublishedTierQuota(WindowsMembershipTier tier, string key) {
        int value = _publishedMembershipPolicy?.Quotas.GetValueOrDefault(tier)?.GetValueOrDefault(key) ?? 0;
        // Published quotas outside 1..8, missing, or zero fall back to the built-in tier default.
        // For example, a published 0 or 12 becomes TierFallback(tier, key).
        return value is >= 1 and <= 8
            ? value
            : WindowsCreationAllowance.TierFallback(tier, key);
    }
    public IReadOnlyList<WindowsMembershipGrant> MembershipSources => _entitlementStore.MembershipSources;
    public IReadOnlyList<WindowsMembershipSourceDetail> MembershipSourceDetails =>
        _entitlementStore.MembershipSourceDetails;

    /// <summary>
    /// Empty unless every quota is present and pictures is at least 1. A partial summary is never
    /// shown.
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
    /// Checks run in order: baseline features, the phone-control lab override, legacy capability
    /// checks, then V2. Under V2, a feature with no V2 key is always denied.
    /// </summary>
    public bool CanUseMembershipFeature(WindowsMembershipFeature feature) {
        if (WindowsMembershipAccess.IsBaselineFeature(feature))
            return true;
        if (PhoneAIControlLabPolicy.IsActive && feature is
                WindowsMembershipFeature.AndroidControl or
                WindowsMembershipFeature.PririliaAndroidControl or
                WindowsMembershipFeature.IosControl)
            return true;
        if (!_entitlementStore.UsesMembershipV2)
            return WindowsMembershipAccess.Allows(feature, IsCapabilityUnlocked);
        if (WindowsMembershipAccess.V2Key(feature) is null)
            return false;
        string? originalCapability = WindowsMembershipAccess.OriginalHardwareCapability(feature);
        bool originalUnlocked = originalCapability is not null && IsCapabilityUnlocked(originalCapability);
        // If the V2 snapshot is unavailable, only features tied to an unlocked hardware capability
        // are admitted.
        if (!_entitlementStore.TryGetMembershipV2(out var membership, out var now))
            return originalUnlocked;
        // iOS control additionally requires the effective tier to be Ultra, beyond what AllowsV2
        // grants.
        return WindowsMembershipAccess.AllowsV2(feature, membership, now, IsCapabilityUnlocked) &&
            (feature != WindowsMembershipFeature.IosControl ||
                membership.EffectiveTier(now) == WindowsMembershipTier.Ultra);
    }

    public bool CanUseBuiltinLook(string lookId) {
        if (!_entitlementStore.UsesMembershipV2)
            return LutContractGenerated.BuiltinLooks.Any(look =>
                look.Id == lookId && (look.AccessTier == "free" || IsBuiltinLutUnlocked));
        return _entitlementStore.TryGetMembershipV2(out var membership, out var now) &&
            membership.AllowsLook(lookId, now);
    }

    public bool RequireMembershipFeature(WindowsMembershipFeature feature, string messageKey, Action<MembershipGateNotice>? present = null) {
        if (CanUseMembershipFeature(feature))
            return true;
        // Features this build doesn't deliver get a plain notice with no upgrade tier, so no
        // purchase is suggested.
        if (!WindowsMembershipAccess.IsDelivered(feature)) {
            PresentMembershipNotice(new MembershipGateNotice(WindowsMembershipAccess.V2Key(feature) ?? messageKey,
                L10n.L("membership/gate/not_delivered"), null, null), present);
            return false;
        }
        return ReportMembershipAccessDenied(messageKey, MinimumFeatureTier(feature), WindowsMembershipAccess.V2Key(feature), present);
    }

    /// <summary>
    /// A caller-supplied presenter takes precedence. Otherwise, notices with an upgrade tier use
    /// the gate tip and the rest use a plain toast.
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

    public WindowsMembershipTier? OpenPlanPageFromGate(MembershipGateNotice? notice) {
        if (notice?.LearnTier is not { } requiredTier) return null;
        Logger.Log("Membership", "Plan page opened from gate key=" + notice.FeatureKey +
                " tier=" + WindowsMembershipPlanComparison.TierId(requiredTier));
        return requiredTier;
    }

    /// <summary>
    /// Consumes the pending notice so a second tap can't reopen the plan page. The toast is
    /// dismissed only when a plan page will open.
    /// </summary>
    public WindowsMembershipTier? TakeMembershipGateTipAction() {
        var notice = _toastGateNotice;
        _toastGateNotice = null;
        var result = OpenPlanPageFromGate(notice);
        if (result is not null) DismissToast();
        return result;
    }

    public WindowsPlanComparison MembershipPlanComparison =>
        _publishedMembershipPolicy is { } published
            ? WindowsMembershipPlanComparison.Project(published, WindowsMembershipPlanComparison.DeliveredByThisBuild)
            : WindowsMembershipPlanComparison.Fallback;

    private WindowsMembershipTier MinimumFeatureTier(WindowsMembershipFeature feature) {
        string? key = WindowsMembershipAccess.V2Key(feature);
        return key is null
            ? WindowsMembershipLabels.RequiredTier(feature)
            : MinimumPublishedTier(key, WindowsMembershipPlanComparison.FallbackMinimumTier(key));
    }
    private WindowsMembershipTier MinimumBuiltinLookTier(string id) =>
        _publishedMembershipPolicy?.MinimumLookTier(id) ??
        WindowsMembershipLabels.Look(id, false) switch {
            "ULTRA" => WindowsMembershipTier.Ultra,
            "PRO" => WindowsMembershipTier.Pro,
            _ => WindowsMembershipTier.Free
        };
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
    public string CurrentAndroidControlAccessBadge => FeatureAccessBadge(
        WindowsMembershipAccess.AndroidControlFeature(_captureService.PhoneSourceService.ActiveControlSerial));

    public bool IsLinkQualityUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.LinkQuality);

    public bool IsBeautyUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Beauty);
}
}

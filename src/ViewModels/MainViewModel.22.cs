using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using SelvoNor.Controls;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Diagnostics;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Entitlement;
using ObsSettings = SelvoNor.Models.ObsSettings;
using JemCore = SelvoNor.Native.JemCore;
using SelvoNor.Audio;
#pragma warning disable CS8981

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    private bool ReportMembershipAccessDenied(
        string messageKey,
        WindowsMembershipTier requiredTier,
        string? featureKey = null,
        Action<MembershipGateNotice> present = null!)
    {
        var key = featureKey ?? messageKey;
        // A Free requirement or a refresh-authorization outcome means the account should already
        // qualify, so the notice only reports that admission is pending and never points to a
        // purchase.
        if (requiredTier == WindowsMembershipTier.Free
            || WindowsMembershipPresentationPolicy.ResolveDeniedAction(
                UsesMembershipV2, MembershipTier, requiredTier) ==
                WindowsMembershipDeniedAction.RefreshAuthorization)
        {
            PresentMembershipNotice(new MembershipGateNotice(
                key, L10n.L("windows/membership/feature_pending")), present);
            Logger.Log("Account",
                $"Feature admission pending key={key} tier={MembershipTier}; no purchase requested");
            return false;
        }
        var requiredTierId = WindowsMembershipPlanComparison.TierId(requiredTier);
        Logger.Log("Membership", "Gate tip key=" + key + " tier=" + requiredTierId);
        // The sign-up gift hint is appended only to Pro gates.
        var giftSuffix = requiredTier == WindowsMembershipTier.Pro ? SignUpGiftSuffix : string.Empty;
        PresentMembershipNotice(new MembershipGateNotice(
            key,
            L10n.L("membership/gate/requires_" + requiredTierId) + giftSuffix,
            requiredTier,
            L10n.L("membership/gate/learn_" + requiredTierId)), present);
        // Always false so callers can return this value directly from a denied access check.
        return false;
    }

    private void PresentMembershipNotice(MembershipGateNotice notice, Action<MembershipGateNotice>? present)
    {
        // A caller-supplied presenter takes over display entirely; otherwise notices with a tier
        // get the gate tip and the rest a plain toast.
        if (present is not null)
        {
            present(notice);
            return;
        }
        if (notice.LearnTier is not null)
        {
            ShowMembershipGateTip(notice);
        }
        else
        {
            ShowToast(notice.Message);
        }
    }

    public void ShowMembershipQuotaTip(string quotaId, string featureKey, string message)
    {
        var quota = MembershipPlanComparison.Quotas.FirstOrDefault(candidate => candidate.Id == quotaId);
        var current = MembershipTier;
        WindowsMembershipTier? required = null;
        // Walks upward from the next tier to Ultra and picks the first tier whose quota value
        // exceeds the current one; e.g. values [1, 3, 3] from Free give Pro. With an unknown quota
        // id or no higher value, only the plain toast is shown.
        for (var candidate = current + 1; quota is not null && candidate <= WindowsMembershipTier.Ultra; candidate++)
        {
            if (quota.Values[(int)candidate] > quota.Values[(int)current])
            {
                required = candidate;
                break;
            }
        }
        if (required is not { } tier)
        {
            ShowToast(message);
            return;
        }
        var tierId = WindowsMembershipPlanComparison.TierId(tier);
        Logger.Log("Membership", "Gate tip key=" + featureKey + " tier=" + tierId);
        ShowMembershipGateTip(new MembershipGateNotice(
            featureKey,
            message,
            tier,
            L10n.L("membership/gate/learn_" + tierId)));
    }

    public WindowsMembershipTier? OpenPlanPageFromGate(MembershipGateNotice? notice)
    {
        if (notice?.LearnTier is not { } tier)
        {
            return null;
        }
        Logger.Log("Membership",
            "Plan page opened from gate key=" + notice.FeatureKey + " tier="
            + WindowsMembershipPlanComparison.TierId(tier));
        return tier;
    }

    public WindowsMembershipTier? TakeMembershipGateTipAction()
    {
        // The stored notice is cleared before use so one tip can open the plan page at most once.
        var notice = _toastGateNotice;
        _toastGateNotice = null;
        var tier = OpenPlanPageFromGate(notice);
        if (tier is not null)
        {
            DismissToast();
        }
        return tier;
    }

    public WindowsPlanComparison MembershipPlanComparison =>
        _publishedMembershipPolicy is { } policy
            ? WindowsMembershipPlanComparison.Project(policy, WindowsMembershipPlanComparison.DeliveredByThisBuild)
            : WindowsMembershipPlanComparison.Fallback;

    private WindowsMembershipTier MinimumPublishedTier(string key, WindowsMembershipTier fallback)
    {
        // A key present in the published policy takes precedence; an unrecognised tier string
        // there maps to Free rather than to the fallback.
        if (_publishedMembershipPolicy?.TierBits.ContainsKey(key) == true)
        {
            return _publishedMembershipPolicy.MinimumTier(key) switch
            {
                "ULTRA" => WindowsMembershipTier.Ultra,
                "PRO" => WindowsMembershipTier.Pro,
                _ => WindowsMembershipTier.Free
            };
        }
        return fallback;
    }

    private WindowsMembershipTier MinimumFeatureTier(WindowsMembershipFeature feature)
    {
        var key = WindowsMembershipAccess.V2Key(feature);
        // Features without a V2 key always use the built-in label tier and ignore the published
        // policy.
        return key is null
            ? WindowsMembershipLabels.RequiredTier(feature)
            : MinimumPublishedTier(key, WindowsMembershipPlanComparison.FallbackMinimumTier(key));
    }

    public string MembershipStatusDetail
    {
        get
        {
            var summary = HasProMembership
                ? MembershipTier.ToString().ToUpperInvariant() + " · " +
                    L10n.L(MembershipBadge == MembershipBadgeKind.Trial ? "membership/pro_trial"
                        : MembershipBadge == MembershipBadgeKind.Grace ? "membership/pro_grace"
                        : "account/membership/status/active") +
                    " · " + L10n.L("account/membership/valid_until") + " " +
                    (ProMembershipValidUntil?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "—")
                : "FREE";
            // The legacy line is appended even for Free accounts when an active legacy full Pro
            // source exists.
            if (MembershipSourceDetails.Any(source => source.IsActive && source.IsLegacyFullPro))
            {
                summary += "\n" + L10n.L("membership/status/legacy_pro");
            }
            return summary;
        }
    }

    public string FeatureAccessBadge(WindowsMembershipFeature feature)
    {
        // Usable or undelivered features get no badge.
        if (CanUseMembershipFeature(feature) || !WindowsMembershipAccess.IsDelivered(feature))
        {
            return "";
        }
        // Under V2 the account already meets the tier but access is not yet granted, so a pending
        // badge is shown instead of an upgrade tier.
        if (UsesMembershipV2 && MembershipTier >= MinimumFeatureTier(feature))
        {
            return L10n.L("windows/membership/pending_badge");
        }
        return MinimumFeatureTier(feature) switch
        {
            WindowsMembershipTier.Pro => "PRO",
            WindowsMembershipTier.Ultra => "ULTRA",
            _ => ""
        };
    }

    private WindowsMembershipTier MinimumBuiltinLookTier(string id) =>
        _publishedMembershipPolicy?.MinimumLookTier(id) ??
            WindowsMembershipLabels.Look(id) switch
            {
                "PRO" => WindowsMembershipTier.Pro,
                "ULTRA" => WindowsMembershipTier.Ultra,
                _ => WindowsMembershipTier.Free
            };

    public string BuiltinLookAccessBadge(string id)
    {
        if (CanUseBuiltinLook(id))
        {
            return "";
        }
        if (WindowsMembershipPresentationPolicy.ResolveDeniedAction(
                UsesMembershipV2, MembershipTier, MinimumBuiltinLookTier(id)) ==
                WindowsMembershipDeniedAction.RefreshAuthorization)
        {
            return L10n.L("windows/membership/pending_badge");
        }
        return MinimumBuiltinLookTier(id) switch
        {
            WindowsMembershipTier.Pro => "PRO",
            WindowsMembershipTier.Ultra => "ULTRA",
            _ => ""
        };
    }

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

    public Visibility ToolbarUpgradeVisibility =>
        MembershipTier == WindowsMembershipTier.Ultra
            ? Visibility.Collapsed : Visibility.Visible;

    public string ToolbarUpgradeText
    {
        get
        {
            // Priority is sign-up gift, then trial countdown, then the next tier up.
            if (SignUpGiftDays is int days)
            {
                return L10n.L("win/promo/toolbar_signup", days);
            }
            if (TrialDaysLeft is int left)
            {
                return L10n.L("win/promo/trial_left", left);
            }
            return L10n.L(MembershipTier == WindowsMembershipTier.Pro
                ? "membership/toolbar/upgrade_ultra"
                : "membership/toolbar/upgrade_pro");
        }
    }

    public int? SignUpGiftDays
    {
        get
        {
            // The first read starts a background fetch and returns null until the policy arrives;
            // listeners are notified afterwards.
            EnsureRegistrationGiftPolicy();
            var policy = _registrationGiftPolicy;
            return policy is not null
                ? RegistrationGiftPromoPolicy.SignUpGiftDays(
                    _accessTokenProvider.TryCaptureAuthenticatedSession(out _), policy.Enabled, policy.Days)
                : null;
        }
    }

    public int? TrialDaysLeft
    {
        get
        {
            if (MembershipBadge != MembershipBadgeKind.Trial
                || ProMembershipValidUntil is not { } until)
            {
                return null;
            }
            // Rounded up, so 2.1 days remaining shows as 3; values outside 1 to 7 hide the
            // countdown, including an already expired trial.
            var left = (int)Math.Ceiling((until - DateTimeOffset.UtcNow).TotalDays);
            return left is >= 1 and <= 7 ? left : null;
        }
    }

    internal string WatermarkPromoSuffix()
    {
        var last = AppSettings.Instance.Get(WatermarkPromoShownKey, 0L);
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // The promo is shown at most once per 7 days (604800 seconds); a stored 0 means never
        // shown.
        if (last > 0 && now - last < 7L * 24 * 3600)
        {
            return string.Empty;
        }
        // The timestamp is saved before the text is built, so this call counts as a showing.
        AppSettings.Instance.Set(WatermarkPromoShownKey, now);
        if (SignUpGiftDays is { } days)
        {
            return " " + L10n.L("win/promo/watermark_signup", days);
        }
        return " " + L10n.L("win/promo/watermark_upgrade");
    }

    public string SignUpGiftSuffix => SignUpGiftDays is int days
        ? " " + L10n.L("win/promo/gate_signup", days)
        : string.Empty;

    private void EnsureRegistrationGiftPolicy()
    {
        // Fetch states: 0 not started or failed, 1 in flight, 2 loaded. Only the caller that moves
        // 0 to 1 starts a fetch, so concurrent getters never issue duplicate requests.
        if (Interlocked.CompareExchange(ref _registrationGiftFetch, 1, 0) != 0)
        {
            return;
        }
        _ = Task.Run(async () =>
        {
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                _registrationGiftPolicy = await _accountProfileClient
                    .GetTrialPolicyAsync(cts.Token).ConfigureAwait(false);
                Volatile.Write(ref _registrationGiftFetch, 2);
                Helpers.Logger.Log("Membership",
                    $"registration gift policy enabled={_registrationGiftPolicy?.Enabled} days={_registrationGiftPolicy?.Days}");
            }
            catch (Exception ex)
            {
                Helpers.Logger.Log("Membership",
                    "registration gift policy unavailable: " + ex.GetType().Name);
                // Resetting to 0 lets the next read of SignUpGiftDays retry the fetch after a
                // failure or the 15 second timeout.
                Volatile.Write(ref _registrationGiftFetch, 0);
                return;
            }
            // Property change notifications are raised on the UI dispatcher because this
            // continuation runs on a pool thread; if no dispatcher exists the values only refresh
            // on the next read.
            _dispatcherQueue?.TryEnqueue(() =>
            {
                OnPropertyChanged(nameof(SignUpGiftDays));
                OnPropertyChanged(nameof(SignUpGiftSuffix));
                OnPropertyChanged(nameof(ToolbarUpgradeText));
            });
        });
    }

    public string HardwareMembershipDetail => L10n.L(IsPririliaDevice
        ? "windows/tiers/hardware_recognized"
        : "windows/tiers/hardware_generic");

    public bool IsCompositionUnlocked =>
        CanUseMembershipFeature(WindowsMembershipFeature.Composition);

    public bool IsExposureMonitorUnlocked =>
        CanUseMembershipFeature(WindowsMembershipFeature.ExposureMonitor);

    public bool IsCustomLutUnlocked =>
        CanUseMembershipFeature(WindowsMembershipFeature.CustomLut);

    public bool IsBuiltinLutUnlocked =>
        CanUseMembershipFeature(WindowsMembershipFeature.BuiltinLut);

    public bool IsAndroidControlUnlocked =>
        CanUseMembershipFeature(WindowsMembershipFeature.AndroidControl);

    public bool IsCurrentAndroidControlUnlocked =>
        CanUseMembershipFeature(
            WindowsMembershipAccess.AndroidControlFeature(
                _captureService.PhoneSourceService.ActiveControlSerial));

    public string CurrentAndroidControlAccessBadge =>
        FeatureAccessBadge(WindowsMembershipAccess.AndroidControlFeature(
            _captureService.PhoneSourceService.ActiveControlSerial));

    public bool IsLinkQualityUnlocked =>
        CanUseMembershipFeature(WindowsMembershipFeature.LinkQuality);

    public bool IsBeautyUnlocked =>
        CanUseMembershipFeature(WindowsMembershipFeature.Beauty);

    /// Captures the current login epoch and account region; the returned check
    /// fails once disposal starts, the region or login changes, or the feature
    /// is no longer usable.
    public Func<bool> CaptureMembershipAdmission(WindowsMembershipFeature feature)
    {
        var owner = _accessTokenProvider.TryCaptureLoginEpoch(out var captured) ? captured : null;
        var region = AccountEndpoint.Region;
        // The check reads live state on every call, so it can be passed to long-running work and
        // re-evaluated; a null owner means the capture happened signed out, and the check then
        // fails as soon as any login appears.
        return () => Volatile.Read(ref _disposeStarted) == 0
            && region == AccountEndpoint.Region
            && (owner is null
                ? !_accessTokenProvider.TryCaptureLoginEpoch(out _)
                : _accessTokenProvider.IsCurrentLoginEpoch(owner))
            && CanUseMembershipFeature(feature);
    }

    private bool RequiresCommercialCreationAllowance(WindowsMembershipFeature feature) =>
        WindowsMembershipAccess.RequiresCommercialReservation(
            _entitlementStore.UsesMembershipV2, feature);

    internal bool StudioConcurrentOutputAllowed =>
        !_entitlementStore.UsesMembershipV2
            || CanUseMembershipFeature(WindowsMembershipFeature.SimultaneousOutputs);

    public async Task<CreationReservation?> ReserveCreationAsync(
        WindowsMembershipFeature feature,
        CreationReservationKind kind = CreationReservationKind.Workstation,
        CancellationToken cancellationToken = default)
    {
        if (!RequiresCommercialCreationAllowance(feature))
        {
            return null;
        }

        var current = CaptureMembershipAdmission(feature);
        var endpoint = AccountEndpoint;
        if (!current())
        {
            throw new CreationReservationException("QUOTA_UNAVAILABLE");
        }

        // The token call can refresh or change the signed-in session, so admission is checked
        // again after it returns before a session is captured.
        _ = await _accessTokenProvider.GetAccessTokenAsync(cancellationToken);
        if (!current()
            || !_accessTokenProvider.TryCaptureAuthenticatedSession(out var session))
        {
            throw new OperationCanceledException("Creation identity changed");
        }

        // Link senders get a fresh identity per reservation, while workstation reservations reuse
        // the stable install id so repeated reservations from this machine share one identity.
        var identity = kind == CreationReservationKind.LinkSender
            ? Guid.NewGuid().ToString("N")
            : AppSettings.Instance.GetOrCreateInstallId();
        // The admit callback combines the captured admission with cancellation, so the reservation
        // can stop admitting once the login, region or feature access changes.
        return await CreationReservation.AcquireAsync(
            endpoint, session, identity, kind,
            () => current() && !cancellationToken.IsCancellationRequested,
            cancellationToken,
            refreshingAccessTokenProvider: _accessTokenProvider);
    }

    private async Task<T?> ExecuteReservedCreationAsync<T>(
        WindowsMembershipFeature feature,
        Func<bool> current,
        Func<Task<T?>> create)
    {
        if (!current())
        {
            throw new OperationCanceledException("Creation owner changed");
        }

        // A recording or an owned studio output already holds a commercial slot, so a second
        // creation is refused locally without contacting the account service.
        if (RequiresCommercialCreationAllowance(feature)
            && (IsRecording || Studio.StudioSession.HasOutputOwnership))
        {
            throw new CreationReservationException("CREATION_LIMIT_REACHED");
        }

        // The reservation is disposed when creation finishes or throws, so the slot is held only
        // for the duration of create(); a null reservation means no reservation is required.
        await using var reservation = await ReserveCreationAsync(feature);
        // CanAdmit false means the reservation was obtained but may no longer admit; null, meaning
        // no reservation was needed, passes.
        if (!current() || reservation?.CanAdmit == false)
        {
            throw new OperationCanceledException("Creation admission changed");
        }

        return await create();
    }

    private void ShowCreationAdmissionFailure(CreationReservationException error)
    {
        // CREATION_LIMIT_REACHED and QUOTA_BUSY both mean a slot is held elsewhere and get the
        // busy message; every other code falls back to the unavailable message.
        var busy = error.Code is "CREATION_LIMIT_REACHED" or "QUOTA_BUSY";
        ShowToast(L10n.L(busy ? "windows/tiers/quota_busy" : "windows/tiers/quota_unavailable"));
    }

    public DateTimeOffset? LastHardwareClaimProUntil { get; private set; }

}

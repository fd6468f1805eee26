/*
 * Gates membership features and builds the badge, status and promo strings the UI binds to, then
 * restores and drives 4K capture switching for the selected device. Denied features raise either a
 * pending notice or an upgrade notice that names the lowest tier that unlocks them. The sign-up
 * gift text depends on a registration gift policy that is fetched once in the background;
 * `_registrationGiftFetch` is 0 when idle or after a failure, 1 while fetching and 2 once loaded.
 * After it loads, the gift-dependent properties are re-raised through the dispatcher queue. The 4K
 * restore path re-checks the device session after every await and abandons work when a newer
 * device switch has started.
 */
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
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Entitlement;
#pragma warning disable CS8981

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Always returns false, so callers can return its result directly as the denial. A Free
    /// requirement, or a policy verdict of RefreshAuthorization, shows a pending notice with no
    /// purchase offer. Any other requirement shows a notice whose text and learn-more keys are
    /// built from the required tier's id.
    /// </summary>
    private bool ReportMembershipAccessDenied(
        string messageKey,
        WindowsMembershipTier requiredTier,
        string? featureKey = null,
        Action<MembershipGateNotice> present = null!)
    {
        // The feature key, when given, replaces the message key as the notice key and in the log
        // lines.
        var key = featureKey ?? messageKey;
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
        // Only a Pro requirement carries the sign-up gift text, and that text is empty until gift
        // days are known.
        var giftSuffix = requiredTier == WindowsMembershipTier.Pro ? SignUpGiftSuffix : string.Empty;
        PresentMembershipNotice(new MembershipGateNotice(
            key,
            L10n.L("membership/gate/requires_" + requiredTierId) + giftSuffix,
            requiredTier,
            L10n.L("membership/gate/learn_" + requiredTierId)), present);
        return false;
    }

    /// <summary>
    /// Scans the tiers above the current one and picks the first whose quota value is strictly
    /// larger. For example, with values {3, 10, 10} and a current tier indexed 0, the tier at index
    /// 1 is chosen. An unknown quota id, a current tier of Ultra, or no larger value above the
    /// current tier falls back to a plain toast.
    /// </summary>
    public void ShowMembershipQuotaTip(string quotaId, string featureKey, string message)
    {
        var quota = MembershipPlanComparison.Quotas.FirstOrDefault(candidate => candidate.Id == quotaId);
        var current = MembershipTier;
        WindowsMembershipTier? required = null;
        for (var candidate = current + 1; quota is not null && candidate <= WindowsMembershipTier.Ultra; candidate++)
        {
            // Indexes `Values` by each tier's numeric value, so the array has to cover every tier
            // up to Ultra.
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

    /// <summary>
    /// The fallback is used only when the published policy lacks the key. A present key whose
    /// minimum is neither "ULTRA" nor "PRO" maps to Free, not to the fallback.
    /// </summary>
    private WindowsMembershipTier MinimumPublishedTier(string key, WindowsMembershipTier fallback)
    {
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

    public string MembershipStatusDetail
    {
        get
        {
            // Paid tiers render as "TIER · state · valid until date", with the date in local time
            // or a dash when none is known. Every other case renders as just "FREE".
            var summary = HasProMembership
                ? MembershipTier.ToString().ToUpperInvariant() + " · " +
                    L10n.L(MembershipBadge == MembershipBadgeKind.Trial ? "membership/pro_trial"
                        : MembershipBadge == MembershipBadgeKind.Grace ? "membership/pro_grace"
                        : "account/membership/status/active") +
                    " · " + L10n.L("account/membership/valid_until") + " " +
                    (ProMembershipValidUntil?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "—")
                : "FREE";
            // A legacy full-Pro note is added on its own line whenever any active source is
            // flagged as legacy.
            if (MembershipSourceDetails.Any(source => source.IsActive && source.IsLegacyFullPro))
            {
                summary += "\n" + L10n.L("membership/status/legacy_pro");
            }
            return summary;
        }
    }

    public string FeatureAccessBadge(WindowsMembershipFeature feature)
    {
        // Usable features and features not yet delivered get no badge.
        if (CanUseMembershipFeature(feature) || !WindowsMembershipAccess.IsDelivered(feature))
        {
            return "";
        }
        // Under membership V2, a tier that already meets the minimum but still cannot use the
        // feature shows the pending badge instead of an upgrade label.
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

    public string BuiltinLookAccessBadge(string id)
    {
        if (CanUseBuiltinLook(id))
        {
            return "";
        }
        // Here the pending badge follows the shared presentation policy, not a direct tier
        // comparison.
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

    /// <summary>
    /// Only Ultra hides the upgrade button, because no higher tier exists.
    /// </summary>
    public Visibility ToolbarUpgradeVisibility =>
        MembershipTier == WindowsMembershipTier.Ultra
            ? Visibility.Collapsed : Visibility.Visible;

    public string ToolbarUpgradeText
    {
        get
        {
            // The text priority is sign-up gift days first, then trial days left, then the next
            // tier up.
            if (SignUpGiftDays is int days)
            {
                return L10n.L("win/promo/toolbar_signup", days);
            }
            if (TrialDaysLeft is int left)
            {
                return L10n.L("win/promo/trial_left", left);
            }
            // Pro points to Ultra and every other tier points to Pro; Ultra never sees this text
            // because the button is collapsed.
            return L10n.L(MembershipTier == WindowsMembershipTier.Pro
                ? "membership/toolbar/upgrade_ultra"
                : "membership/toolbar/upgrade_pro");
        }
    }

    public int? SignUpGiftDays
    {
        get
        {
            // Each read starts the background fetch if none is running or done, so the value is
            // null until the policy has arrived.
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
            // Rounds the remaining time up, so 2.1 days reads as 3 and 0.2 days reads as 1. An
            // expired trial or one with more than 7 days left returns null.
            var left = (int)Math.Ceiling((until - DateTimeOffset.UtcNow).TotalDays);
            return left is >= 1 and <= 7 ? left : null;
        }
    }

    internal string WatermarkPromoSuffix()
    {
        // Zero means the promo has never been shown.
        var last = AppSettings.Instance.Get(WatermarkPromoShownKey, 0L);
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Limits the watermark promo to once every 604800 seconds (7 days).
        if (last > 0 && now - last < 7L * 24 * 3600)
        {
            return string.Empty;
        }
        // The timestamp is stored as soon as the promo text is handed out, so a call counts as a
        // showing even if the caller discards the text.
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
        // The compare-exchange lets only the first reader move the flag from 0 to 1. Any later
        // call returns early while a fetch is running or after it has succeeded.
        if (Interlocked.CompareExchange(ref _registrationGiftFetch, 1, 0) != 0)
        {
            return;
        }
        _ = Task.Run(async () =>
        {
            try
            {
                // The fetch gives up after 15 seconds and lands in the failure branch.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                _registrationGiftPolicy = await _accountProfileClient
                    .GetTrialPolicyAsync(cts.Token).ConfigureAwait(false);
                // The policy is stored before the flag moves to 2, so it stays in place and no
                // second fetch starts.
                Volatile.Write(ref _registrationGiftFetch, 2);
                Helpers.Logger.Log("Membership",
                    $"registration gift policy enabled={_registrationGiftPolicy?.Enabled} days={_registrationGiftPolicy?.Days}");
            }
            catch (Exception ex)
            {
                Helpers.Logger.Log("Membership",
                    "registration gift policy unavailable: " + ex.GetType().Name);
                // Resetting the flag to 0 lets the next gift-days read retry the fetch.
                Volatile.Write(ref _registrationGiftFetch, 0);
                return;
            }
            // The fetch finishes on the thread pool, so the change notifications go through the
            // dispatcher queue. When no queue is set, none are raised.
            _dispatcherQueue?.TryEnqueue(() =>
            {
                OnPropertyChanged(nameof(SignUpGiftDays));
                OnPropertyChanged(nameof(SignUpGiftSuffix));
                OnPropertyChanged(nameof(ToolbarUpgradeText));
            });
        });
    }

    public bool IsCurrentAndroidControlUnlocked =>
        CanUseMembershipFeature(
            WindowsMembershipAccess.AndroidControlFeature(
                _captureService.PhoneSourceService.ActiveControlSerial));

    /// Captures the current login epoch and account region; the returned check
    /// fails once disposal starts, the region or login changes, or the feature
    /// is no longer usable.
    public Func<bool> CaptureMembershipAdmission(WindowsMembershipFeature feature)
    {
        // `owner` is null when nobody was logged in at capture time, and in that case the check
        // stays true only while nobody logs in.
        var owner = _accessTokenProvider.TryCaptureLoginEpoch(out var captured) ? captured : null;
        var region = AccountEndpoint.Region;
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


        /// <summary>
        /// Restores a remembered 4K tier after the device starts. It first lets the stream run for
        /// 1500 ms at the 1080p baseline and requires a received frame. It then moves to 4K30 and,
        /// for a remembered 60, on to 4K60. When the verified frame-rate tier misses, it forgets
        /// the preference, and a miss at the final check also rolls back to 1080p with safe mode
        /// persisted.
        /// </summary>
        private async Task TryApplyRememberedFourKPreferenceAsync(
            CaptureDevice device,
            CancellationToken cancellationToken,
            int deviceSwitchEpoch)
        {
            var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
            var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
            // The generation and device key are captured on entry, so any later device switch
            // marks this run stale.
            bool IsStaleSession() => IsStaleDeviceSwitch(cancellationToken, deviceSwitchEpoch, sessionGeneration, sessionDeviceKey);
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "remembered-4k-entry"))
            {
                return;
            }

            if (CaptureService.IsSafeModeActive(device.DevicePath, device.Name))
            {
                Logger.Log("Switch4k", $"remembered preference skipped: safe_mode device='{device.Name}'");
                return;
            }

            var key = GetDeviceFourKPreferenceKey(device);
            var availability = CaptureDeviceIdentityPolicy.GetFourKControlAvailability(device.SupportedFormats.Count > 0 ? device.SupportedFormats : []);
            var tier = DeviceFourKPreferencePolicy.ResolveStartupTier(LoadDeviceFourKPreferences(), key, availability);
            // A tier of 0 means there is no preference to restore.
            if (tier == 0) return;
            Logger.Log("Switch4k", $"remembered preference found key={key} tier={tier}; warming generic 1080p baseline for 1500ms");
            await Task.Delay(1500, cancellationToken).ConfigureAwait(true);
            if (IsStaleSession()) return;
            // Without a first 1080p frame there is no baseline to fall back to, so the preference
            // is dropped.
            if (!CaptureService.HasReceivedFrame)
            {
                ForgetDeviceFourKPreference(device, "remembered_upgrade_no_1080_anchor");
                Logger.Log("Switch4k", "remembered preference aborted: no 1080p first-frame anchor");
                return;
            }
            await SwitchTo4kAsync(device, false, 30).ConfigureAwait(true);
            if (IsStaleSession()) return;
            // 4K30 has to verify before 4K60 is tried; a 4K30 miss only forgets the preference.
            if (VerifiedFourKFpsTier != 30)
            {
                ForgetDeviceFourKPreference(device, "remembered_4k30_not_verified");
                return;
            }
            if (tier == 60)
            {
                await SwitchTo4k60Async(device, false).ConfigureAwait(true);
                if (IsStaleSession()) return;
            }
            if (VerifiedFourKFpsTier != tier)
            {
                var actual = VerifiedFourKFpsTier;
                // For example, a remembered 60 that verifies at 30 records the reason
                // "remembered_tier_60_failed_actual_30".
                ForgetDeviceFourKPreference(device, $"remembered_tier_{tier}_failed_actual_{actual}");
                await Rollback1080pFromFailedSwitchAsync(device, $"remembered_tier_{tier}_failed_actual_{actual}", persistSafeMode: true).ConfigureAwait(true);
                IsStaleSession();
                return;
            }
            Logger.Log("Switch4k", $"remembered preference ACT verified key={key} tier={tier}");
        }


        /// <summary>
        /// A null device or a device with no formats falls back to `AvailableFormats`.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<MediaFormat> FourKDeliveryFormats(CaptureDevice? device)
            => device?.SupportedFormats.Count > 0 ? device.SupportedFormats : AvailableFormats;


        // ── 4K capability split + user-initiated switch ──────────
        public bool IsFourKControlsVisible
            => IsProgressive4kEnabled && (SelectedVideoDevice?.IsCaptureCard ?? false);


        public bool IsFourK1080Available
            => IsFourKControlsVisible && !IsSwitchingTo4k;


        public string FourK30Tooltip => IsFourK30Available ? L10n.L("res4k/capability_available_30") : L10n.L("res4k/status/unsupported");

        public string FourK60Tooltip => IsFourK60Available ? L10n.L("res4k/capability_available_60") : L10n.L("res4k/status/unsupported");


        /// <summary>
        /// Repeated values raise nothing. `IsFourK1080Available` is re-raised too, because it
        /// depends on the switching state.
        /// </summary>
        private void SetSwitchingTo4k(bool value)
        {
            if (IsSwitchingTo4k == value)
            {
                return;
            }

            IsSwitchingTo4k = value;
            OnPropertyChanged(nameof(IsSwitchingTo4k));
            OnPropertyChanged(nameof(IsFourK1080Available));
        }


        /// <summary>
        /// User-initiated switches pass explicit confirmation, while the remembered-preference path
        /// passes false.
        /// </summary>
        public Task SwitchToFourKTierAsync(CaptureDevice device, int targetTier)
            => SwitchTo4kAsync(device, userExplicitlyConfirmed: true, targetTier);



        /// <summary>
        /// A device that is not selected never matches. A selected device matches when nothing is
        /// capturing. While capturing, any non-blank path, WinRT id or id of the device has to
        /// equal the streaming identity, ignoring case.
        /// </summary>
        private bool IsCurrentFourKSwitchDevice(CaptureDevice device)
        {
            if (!IsSameSelectedVideoDevice(device))
            {
                return false;
            }

            if (!_captureService.IsCapturing)
            {
                return true;
            }

            var streamingIdentity = _captureService.CurrentDeviceIdentity;
            // A blank streaming identity cannot be tied to the device, so the match fails.
            if (string.IsNullOrWhiteSpace(streamingIdentity))
            {
                return false;
            }

            return new[] { device.DevicePath, device.WinRTDeviceId, device.Id }
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .Any(value => string.Equals(value, streamingIdentity, StringComparison.OrdinalIgnoreCase));
        }

}

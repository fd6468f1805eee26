using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        private async Task TryApplyRememberedFourKPreferenceAsync(
            CaptureDevice device,
            CancellationToken cancellationToken,
            int deviceSwitchEpoch)
        {
            var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
            var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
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
            if (tier == 0) return;
            Logger.Log("Switch4k", $"remembered preference found key={key} tier={tier}; warming generic 1080p baseline for 1500ms");
            // Hold the generic 1080p stream for 1500 ms before upgrading, so a first frame can
            // prove the device delivers at 1080p. Cancellation throws out of this method, not a
            // silent return.
            await Task.Delay(1500, cancellationToken).ConfigureAwait(true);
            if (IsStaleSession()) return;
            // Without a 1080p first frame there is nothing to fall back on, so the remembered tier
            // is forgotten rather than tried.
            if (!CaptureService.HasReceivedFrame)
            {
                ForgetDeviceFourKPreference(device, "remembered_upgrade_no_1080_anchor");
                Logger.Log("Switch4k", "remembered preference aborted: no 1080p first-frame anchor");
                return;
            }
            // The remembered path always climbs through 4K30 first, even when the stored tier is
            // 60. It passes userExplicitlyConfirmed=false, so this is not treated as a user
            // request.
            await SwitchTo4kAsync(device, false, 30).ConfigureAwait(true);
            if (IsStaleSession()) return;
            // A 4K30 step that does not end with VerifiedFourKFpsTier at 30 drops the preference.
            // No rollback is issued here, because the switch method has already handled its own
            // failure.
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
            // This check covers both tiers. For tier 30 it repeats the earlier test, and for tier
            // 60 it catches a 4K60 step that settled back on 30.
            if (VerifiedFourKFpsTier != tier)
            {
                var actual = VerifiedFourKFpsTier;
                ForgetDeviceFourKPreference(device, $"remembered_tier_{tier}_failed_actual_{actual}");
                // A remembered 60 that lands on 30 still forgets the preference and rolls back to
                // 1080p with safe mode persisted. The restored 4K30 is not kept.
                await Rollback1080pFromFailedSwitchAsync(device, $"remembered_tier_{tier}_failed_actual_{actual}", persistSafeMode: true).ConfigureAwait(true);
                // The result is ignored. The call is kept only for whatever side effect
                // IsStaleSession has at the end of the sequence.
                IsStaleSession();
                return;
            }
            Logger.Log("Switch4k", $"remembered preference ACT verified key={key} tier={tier}");
        }

        /// <summary>
        /// Prefer the device's own format list, and use AvailableFormats only when that list is
        /// empty. A null device also takes AvailableFormats.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<MediaFormat> FourKDeliveryFormats(CaptureDevice? device)
            => device?.SupportedFormats.Count > 0 ? device.SupportedFormats : AvailableFormats;

        // ── v1.2: 4K capability split + user-initiated switch ──────────
        public bool IsFourKControlsVisible
            => IsProgressive4kEnabled && (SelectedVideoDevice?.IsCaptureCard ?? false);

        /// <summary>
        /// 1080p is offered only while no switch is running. SetSwitchingTo4k raises this property
        /// alongside IsSwitchingTo4k.
        /// </summary>
        public bool IsFourK1080Available
            => IsFourKControlsVisible && !IsSwitchingTo4k;

        public string FourK30Tooltip => IsFourK30Available ? L10n.L("res4k/capability_available_30") : L10n.L("res4k/status/unsupported");
        public string FourK60Tooltip => IsFourK60Available ? L10n.L("res4k/capability_available_60") : L10n.L("res4k/status/unsupported");

        private void SetSwitchingTo4k(bool value)
        {
            // Returning early on an unchanged value avoids raising the two change notifications
            // again.
            if (IsSwitchingTo4k == value)
            {
                return;
            }

            IsSwitchingTo4k = value;
            OnPropertyChanged(nameof(IsSwitchingTo4k));
            OnPropertyChanged(nameof(IsFourK1080Available));
        }

        /// <summary>
        /// Any UI-initiated tier request counts as user-confirmed. Tiers other than 30 or 60 are
        /// rejected inside SwitchTo4kAsync.
        /// </summary>
        public Task SwitchToFourKTierAsync(CaptureDevice device, int targetTier)
            => SwitchTo4kAsync(device, userExplicitlyConfirmed: true, targetTier);


        private bool IsCurrentFourKSwitchDevice(CaptureDevice device)
        {
            if (!IsSameSelectedVideoDevice(device))
            {
                return false;
            }

            // When nothing is streaming, matching the selected device is enough. While capturing,
            // the stream's identity must also match.
            if (!_captureService.IsCapturing)
            {
                return true;
            }

            var streamingIdentity = _captureService.CurrentDeviceIdentity;
            // While capturing with no reported stream identity, the request counts as stale rather
            // than matching.
            if (string.IsNullOrWhiteSpace(streamingIdentity))
            {
                return false;
            }

            // Any non-blank identifier of the device may match, compared without regard to case,
            // since the stream may report any of the three forms.
            return new[] { device.DevicePath, device.WinRTDeviceId, device.Id }
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .Any(value => string.Equals(value, streamingIdentity, StringComparison.OrdinalIgnoreCase));
        }

    }
}

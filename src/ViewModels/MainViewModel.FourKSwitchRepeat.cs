/*
 * Moves a capture device between 1080p and UHD at 30 or 60 fps, either on user request or by
 * replaying a tier remembered for the device. Each operation snapshots the device-session
 * generation and key, then checks them after every await; if the session has moved on, it stops
 * quietly. Switches share the IsSwitchingTo4k flag and the capture transition gate, so only one
 * runs at a time. An exact MS2130S does not reconfigure the live stream: it stages a planned
 * launch and asks for a process restart. Other devices run start-and-verify stages, 30 first and
 * then 60, mark the tier that verified, and roll back to 1080p on failure. The computed properties
 * turn format availability into UI visibility and text.
 */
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
        /// <summary>
        /// Replays a stored 4K tier on a device that has just started at 1080p. It resolves the
        /// tier, waits for a 1080p frame, then climbs through SwitchTo4kAsync and
        /// SwitchTo4k60Async. Success is judged by reading VerifiedFourKFpsTier after each call,
        /// not by a return value, and any failure forgets the stored preference so the next start
        /// does not retry it.
        /// </summary>
        private async Task TryApplyRememberedFourKPreferenceAsync(
            CaptureDevice device,
            CancellationToken cancellationToken,
            int deviceSwitchEpoch)
        {
            // The generation and key are captured here so later checks can tell whether another
            // device session has started in the meantime.
            var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
            var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "remembered-4k-entry"))
            {
                return;
            }

            // A device in safe mode never gets an automatic upgrade. The stored preference is left
            // untouched in this case.
            if (CaptureService.IsSafeModeActive(device.DevicePath, device.Name))
            {
                Logger.Log("Switch4k", $"remembered preference skipped: safe_mode device='{device.Name}'");
                return;
            }

            var key = GetDeviceFourKPreferenceKey(device);
            // Availability is taken from the device's own formats only; an empty list yields an
            // empty collection instead of the AvailableFormats fallback that SwitchTo4kAsync uses.
            var availability = CaptureDeviceIdentityPolicy.GetFourKControlAvailability(device.SupportedFormats.Count > 0 ? device.SupportedFormats : []);
            // A tier of 0 means there is nothing to apply, such as no stored entry or one the
            // availability does not allow.
            var tier = DeviceFourKPreferencePolicy.ResolveStartupTier(LoadDeviceFourKPreferences(), key, availability);
            if (tier == 0) return;
            Logger.Log("Switch4k", $"remembered preference found key={key} tier={tier}; warming generic 1080p baseline for 1500ms");
            // The delay gives the generic 1080p stream time to deliver a first frame. If the token
            // is cancelled, Task.Delay throws and the method ends with that exception.
            await Task.Delay(1500, cancellationToken).ConfigureAwait(true);
            if (IsStaleSession()) return;
            // Without a received 1080p frame there is no working baseline to climb from, so the
            // preference is dropped rather than attempting UHD on a stream that never started.
            if (!CaptureService.HasReceivedFrame)
            {
                ForgetDeviceFourKPreference(device, "remembered_upgrade_no_1080_anchor");
                Logger.Log("Switch4k", "remembered preference aborted: no 1080p first-frame anchor");
                return;
            }
            // The 30 tier is always verified first, even when the stored tier is 60.
            // userExplicitlyConfirmed is false because this is not a user action.
            await SwitchTo4kAsync(device, false, 30).ConfigureAwait(true);
            if (IsStaleSession()) return;
            if (VerifiedFourKFpsTier != 30)
            {
                ForgetDeviceFourKPreference(device, "remembered_4k30_not_verified");
                return;
            }
            // A 60 preference is reached only from a verified 30 baseline, through the separate 60
            // switch.
            if (tier == 60)
            {
                await SwitchTo4k60Async(device, false).ConfigureAwait(true);
                if (IsStaleSession()) return;
            }
            // The tier is compared with the result actually verified. For example, if tier is 60
            // and the tier afterwards is still 30, the reason becomes
            // "remembered_tier_60_failed_actual_30". The preference is then forgotten and the
            // device rolls back to 1080p with persistSafeMode set.
            if (VerifiedFourKFpsTier != tier)
            {
                var actual = VerifiedFourKFpsTier;
                ForgetDeviceFourKPreference(device, $"remembered_tier_{tier}_failed_actual_{actual}");
                await Rollback1080pFromFailedSwitchAsync(device, $"remembered_tier_{tier}_failed_actual_{actual}", persistSafeMode: true).ConfigureAwait(true);
                IsStaleSession();
                return;
            }
            Logger.Log("Switch4k", $"remembered preference ACT verified key={key} tier={tier}");
        }

        /// <summary>
        /// Uses the device's own format list when it has entries. A null device or an empty list
        /// falls back to AvailableFormats, because null?.Count &gt; 0 evaluates to false.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<MediaFormat> FourKDeliveryFormats(CaptureDevice? device)
            => device?.SupportedFormats.Count > 0 ? device.SupportedFormats : AvailableFormats;

        // ── 4K capability split + user-initiated switch ──────────
        public bool IsFourKControlsVisible
            => IsProgressive4kEnabled && (SelectedVideoDevice?.IsCaptureCard ?? false);

        /// <summary>
        /// Requires visible 4K controls and a selectable UHD@30 baseline among the delivery
        /// formats.
        /// </summary>
        public bool IsFourK30Available
            => IsFourKControlsVisible &&
               FourKDeliveryPolicy.SelectThirtyFpsBaseline(FourKDeliveryFormats(SelectedVideoDevice)) is not null;

        /// <summary>
        /// The 60 candidate depends on the chip family. The device identity falls back from
        /// DevicePath to WinRTDeviceId to Id. With no selected device, &amp;&amp; short-circuits on
        /// IsFourKControlsVisible, so the profile lookup is not reached.
        /// </summary>
        public bool IsFourK60Available
            => IsFourKControlsVisible &&
               FourKDeliveryPolicy.SelectSixtyFpsCandidate(
                   FourKDeliveryFormats(SelectedVideoDevice),
                   DeviceProfile.From(SelectedVideoDevice?.DevicePath ?? SelectedVideoDevice?.WinRTDeviceId ?? SelectedVideoDevice?.Id, SelectedVideoDevice?.Name ?? string.Empty).ChipFamily) is not null;

        /// <summary>
        /// The 1080 option is offered only while no transition is in progress, which is why
        /// SetSwitchingTo4k raises this property too.
        /// </summary>
        public bool IsFourK1080Available
            => IsFourKControlsVisible && !IsSwitchingTo4k;

        /// <summary>
        /// Shows the 60 message whenever 60 is available and the 30 message when only 30 is
        /// available. The unsupported text appears only when neither tier is available, and the
        /// text is empty when the controls are hidden.
        /// </summary>
        public string FourKCapabilityText
            => !IsFourKControlsVisible ? string.Empty
                : !IsFourK60Available
                    ? (!IsFourK30Available
                        ? L10n.L("res4k/status/unsupported")
                        : L10n.L("res4k/capability_available_30"))
                    : L10n.L("res4k/capability_available_60");

        public string FourK30Tooltip => IsFourK30Available ? L10n.L("res4k/capability_available_30") : L10n.L("res4k/status/unsupported");
        public string FourK60Tooltip => IsFourK60Available ? L10n.L("res4k/capability_available_60") : L10n.L("res4k/status/unsupported");

        /// <summary>
        /// Changes the flag and notifies the UI about it and about IsFourK1080Available, which is
        /// derived from it. The equality check avoids raising duplicate notifications when the
        /// value does not change.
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
        /// The UI entry point, so the request is always marked as explicitly confirmed by the user.
        /// </summary>
        public Task SwitchToFourKTierAsync(CaptureDevice device, int targetTier)
            => SwitchTo4kAsync(device, userExplicitlyConfirmed: true, targetTier);


        /// <summary>
        /// A request is current only for the selected device. When nothing is streaming, selection
        /// alone is enough. While streaming, one of the device's non-blank identifiers must match
        /// the streaming identity, ignoring case; a blank streaming identity never matches.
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
            if (string.IsNullOrWhiteSpace(streamingIdentity))
            {
                return false;
            }

            return new[] { device.DevicePath, device.WinRTDeviceId, device.Id }
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .Any(value => string.Equals(value, streamingIdentity, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Throws FourKDeviceChangedException after logging the stage name. Both switch methods
        /// catch it and treat it as a silent cancellation without rollback.
        /// </summary>
        private void ThrowIfFourKSwitchDeviceChanged(CaptureDevice device, string stage)
        {
            if (IsCurrentFourKSwitchDevice(device))
            {
                return;
            }

            Logger.Log(
                "Switch4k",
                $"★ stale 4K transaction cancelled at {stage}; " +
                $"requested='{device.Name}' current='{SelectedVideoDevice?.Name ?? "(none)"}'");
            throw new FourKDeviceChangedException();
        }

        /// <summary>User-initiated 4K switch.
        /// MS2130S devices stage a planned launch and restart the process into the requested UHD tier.
        /// Other devices verify 4K30 (then 4K60 when allowed) and roll back to 1080P on failure.
        /// </summary>
        public async Task SwitchTo4kAsync(
            CaptureDevice device,
            bool userExplicitlyConfirmed = false,
            int targetTier = 30)
        {
            // The session snapshot taken here is checked after every verification stage, and again
            // in finally before the flag is cleared.
            ArgumentNullException.ThrowIfNull(device);
            var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
            var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "switch-4k30-entry"))
            {
                return;
            }
            // Unlike the remembered-preference path, this check falls back to AvailableFormats
            // when the device lists no formats of its own.
            var availability = CaptureDeviceIdentityPolicy.GetFourKControlAvailability(device.SupportedFormats.Count > 0 ? device.SupportedFormats : AvailableFormats);
            if (!availability.HasThirtyFpsCapability) { Logger.Log("Switch4k","SwitchTo4kAsync skipped — no real 4K30 CAP");return;}
            // The switch proceeds when either the progressive 4K setting is on or the availability
            // policy shows the controls.
            if (!IsProgressive4kEnabled && !availability.ShowControls)
            {
                Logger.Log("Switch4k", "★ SwitchToFourKTierAsync skipped — v1_1_progressive_4k=false");
                return;
            }
            // Only 30 and 60 are valid targets; any other value is logged and ignored without
            // touching the switching state.
            if (targetTier != 30 && targetTier != 60)
            {
                Logger.Log("Switch4k", $"★ invalid target tier={targetTier}");
                return;
            }
            if (IsSwitchingTo4k)
            {
                Logger.Log("Switch4k", "★ tier switch skipped — already switching (device='" + device.Name + "')");
                return;
            }
            if (!IsCurrentFourKSwitchDevice(device))
            {
                Logger.Log("Switch4k", "★ tier switch skipped — stale device request (device='" + device.Name + "')");
                return;
            }
            // The flag is set before awaiting the gate. A second request that arrives during the
            // wait is therefore rejected by the IsSwitchingTo4k check above.
            SetSwitchingTo4k(true);
            FourKFallbackReason = "—";
            Logger.Log("Switch4k", $"★ SwitchToFourKTierAsync entry: device='{device.Name}' target={targetTier}");
            // The finally block releases the gate only when this flag is set. This means a failed
            // or cancelled wait does not release a gate slot it never took.
            var transitionGateAcquired = false;
            try
            {
                await _captureTransitionGate.WaitAsync().ConfigureAwait(true);
                transitionGateAcquired = true;
                // The selection may have changed while this call waited for the gate.
                ThrowIfFourKSwitchDeviceChanged(device, "post-transition-gate");

                // A tier that is already verified and still measuring healthy is left running. The
                // early return still passes through finally, which releases the gate and clears
                // the flag.
                if (VerifiedFourKFpsTier == targetTier &&
                    FourKDeliveryPolicy.IsHealthy(_captureService.CurrentWidth, _captureService.CurrentHeight, _captureService.MeasuredFps, targetTier))
                {
                    Logger.Log("Switch4k", $"★ tier {targetTier} already verified and healthy for '{device.Name}'; " +
                        $"skipping destructive restart");
                    return;
                }
                IsRecommend4kBannerVisible = false;

                var plannerFormats = FourKDeliveryFormats(device);
                var chipFamily = DeviceProfile.From(device.DevicePath, device.Name).ChipFamily;
                // The planned-launch route requires both an exact MS2130S match and the MS2130S
                // chip family from the profile.
                if (IsExactMs2130s(device) && chipFamily == ChipFamily.MS2130S)
                {
                    var target = targetTier >= 60
                        ? FourKDeliveryPolicy.SelectSixtyFpsCandidate(plannerFormats, chipFamily)
                        : FourKDeliveryPolicy.SelectThirtyFpsBaseline(plannerFormats);
                    if (target is null)
                    {
                        FourKFallbackReason = targetTier >= 60 ? "no_4k60_cap" : "no_4k30_cap";
                        FourKVerificationSummary = L10n.L("res4k/status/unsupported");
                        Logger.Log("PlannedLaunch", $"switch rejected tier={targetTier} reason=no_exact_cap " +
                            $"device='{device.Name}' path='{device.DevicePath}'");
                        // Toast failures are swallowed here. Otherwise they would reach the
                        // general catch below and trigger a 1080p rollback of a stream that was
                        // never changed.
                        try
                        {
                            ShowToast(FourKVerificationSummary);
                        }
                        catch
                        {
                        }
                        return;
                    }

                    ThrowIfFourKSwitchDeviceChanged(device, "pre-planned-stage");
                    var requestId = Guid.NewGuid().ToString("N");
                    // When restarts are blocked, short-circuit evaluation skips Stage entirely and
                    // the attempt counts as a stage failure. The live graph keeps running in
                    // either failure case.
                    var staged = !ApplicationRestartCoordinator.IsRestartBlocked &&
                        _plannedCaptureLaunchStore.Stage(requestId, ToCaptureDeviceIdentity(device), Ms2130sVidPid, targetTier, Environment.ProcessId, 0, target);
                    if (!staged)
                    {
                        FourKFallbackReason = "planned_stage_failed";
                        FourKVerificationSummary = L10n.L("toast/format_switch_failed", "restart intent");
                        Logger.Log("PlannedLaunch", $"switch stage failed tier={targetTier}; live graph preserved");
                        try
                        {
                            ShowToast(FourKVerificationSummary);
                        }
                        catch
                        {
                        }
                        return;
                    }

                    // Only a Failed result is treated as failure, in which case the staged request
                    // is completed before the failure is reported. Any other result is logged as
                    // accepted, and the method returns without changing the current stream.
                    ApplicationRestartCoordinator.Request($"planned-ms2130s-uhd-{targetTier}", out var restartResult);
                    if (restartResult == ApplicationRestartRequestResult.Failed)
                    {
                        _plannedCaptureLaunchStore.Complete(requestId);
                        FourKFallbackReason = "planned_restart_failed";
                        FourKVerificationSummary = L10n.L("toast/format_switch_failed", "process restart");
                        try
                        {
                            ShowToast(FourKVerificationSummary);
                        }
                        catch
                        {
                        }
                        return;
                    }
                    Logger.Log("PlannedLaunch", $"switch restart accepted tier={targetTier} result={restartResult} " +
                        $"request={requestId}");
                    return;
                }

                // The verification state is cleared before probing, so an interrupted attempt
                // cannot leave an earlier verified tier displayed.
                VerifiedFourKFpsTier = 0;
                HasFailed4k60AndRecovered30 = false;
                FourKVerificationSummary = L10n.L("res4k/status/probing");

                var profile = DeviceProfile.From(device.DevicePath, device.Name);
                var fourKFormats = FourKDeliveryFormats(device);
                // The diagnostic subtype override is read only for an exact Windows MS2130S. Any
                // value other than NV12 or MJPG, compared without case, is discarded: "nv12" is
                // kept, while "YUY2" becomes null.
                var subtypeOverride = IsExactWindowsMs2130S(device)
                    ? Environment.GetEnvironmentVariable("PRIRILIA_4K30_SUBTYPE")
                    : null;
                if (!string.Equals(subtypeOverride, "NV12", StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(subtypeOverride, "MJPG", StringComparison.OrdinalIgnoreCase))
                {
                    subtypeOverride = null;
                }
                var baseline = FourKDeliveryPolicy.SelectThirtyFpsBaseline(fourKFormats, subtypeOverride);
                Logger.Log("Switch4k", $"4K30 subtype policy selected={baseline?.PixelFormat ?? "none"} " +
                    $"diagnosticOverride={subtypeOverride ?? "none"}");
                if (baseline is null)
                {
                    FourKFallbackReason = "no_4k30_cap";
                    FourKVerificationSummary = L10n.L("res4k/status/unsupported");
                    Logger.Log("Switch4k", "★ no UHD@30 CAP for device='" + device.Name + "' — keeping 1080P");
                    try
                    {
                        ShowToast(L10n.L("res4k/status/unsupported"));
                    }
                    catch
                    {
                    }
                    return;
                }
                var baselineWidth = baseline?.Width ?? 0;
                var baselineHeight = baseline?.Height ?? 0;
                var baselineFps = baseline?.MaxFrameRate ?? 0;
                // Runs the 30 stage on the chosen baseline, with 30 as the expected tier and the
                // baseline's pixel format.
                var baselineResult = await StartAndVerifyFourKStageAsync(device, baselineWidth, baselineHeight, baselineFps, 30, baseline?.PixelFormat).ConfigureAwait(true);
                // If the session changed during the stage, the method stops without rolling back,
                // because the stream now belongs to another session. The finally block also leaves
                // the flag alone in that case.
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "switch-4k30-after-stage"))
                {
                    return;
                }
                if (!baselineResult.Healthy)
                {
                    // The rollback carries the stage's own reason and safe-mode decision. The
                    // session check after it only logs and does not change the outcome.
                    await Rollback1080pFromFailedSwitchAsync(device, baselineResult.Reason, baselineResult.PersistSafeMode).ConfigureAwait(true);
                    ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "switch-4k30-after-rollback");
                    return;
                }

                // A 30 target stops here, as does a 60 target when the policy says no 60 stage may
                // follow a 30 result. 4K30 is then marked verified with its measured fps, max PTS
                // gap and frame count.
                if (targetTier < 60 || !FourKDeliveryPolicy.CanRunSixtyStage(30, false))
                {
                    // baseline is known to be non-null here because the null case returned
                    // earlier.
                    MarkVerifiedFourK(device, baseline!, 30, baselineResult.MeasuredFps, baselineResult.MaxPtsGapMs, baselineResult.FrameCount, userExplicitlyConfirmed);
                    return;
                }

                // The 60 candidate depends on the chip family from the device profile.
                var sixty = FourKDeliveryPolicy.SelectSixtyFpsCandidate(fourKFormats, profile.ChipFamily);
                // For a 60 target, the 60 stage is attempted whenever a candidate exists.
                if (sixty is not null)
                {
                    var sixtyResult = await StartAndVerifyFourKStageAsync(device, sixty.Width, sixty.Height, sixty.MaxFrameRate, 60, sixty.PixelFormat).ConfigureAwait(true);
                    if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "switch-4k-after-60-stage"))
                    {
                        return;
                    }
                    if (sixtyResult.Healthy)
                    {
                        // A verified 60 is recorded with a PTS gap and frame count of 0, unlike
                        // the 30 marking above.
                        MarkVerifiedFourK(device, sixty, 60, sixtyResult.MeasuredFps, 0, 0, userExplicitlyConfirmed);
                        return;
                    }

                    // The 30 stage is re-run so the device returns to the format that already
                    // verified after the failed 60 attempt.
                    FourKFallbackReason = sixtyResult.Reason;
                    Logger.Log("Switch4k", "★ 4K60 verification failed (" + sixtyResult.Reason + "); restoring verified 4K30 baseline");
                    var restore30Result = await StartAndVerifyFourKStageAsync(device, baselineWidth, baselineHeight, baselineFps, 30, baseline?.PixelFormat).ConfigureAwait(true);
                    if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "switch-4k-after-30-restore"))
                    {
                        return;
                    }
                    if (!restore30Result.Healthy)
                    {
                        // If the restored 30 also fails, the device drops to 1080p with a prefixed
                        // reason. For example, a 30 failure reason of R becomes
                        // "4k30_restore_failed:R".
                        await Rollback1080pFromFailedSwitchAsync(device, "4k30_restore_failed:" + restore30Result.Reason, restore30Result.PersistSafeMode).ConfigureAwait(true);
                        return;
                    }
                }
                else if (targetTier >= 60)
                {
                    FourKFallbackReason = "no_4k60_cap";
                    Logger.Log("Switch4k", "★ requested 4K60 but no UHD@60 CAP; keeping verified 4K30");
                }
                // This line is reached after a 60 fallback. The fps is read live from the capture
                // service rather than from a stage result.
                MarkVerifiedFourK(device, baseline!, 30, _captureService.MeasuredFps, 0, 0, userExplicitlyConfirmed);
            }
            catch (FourKDeviceChangedException)
            {
                // A change of device is not a failure, so no rollback is attempted on a device
                // that is no longer selected.
                Logger.Log("Switch4k", "★ 4K transaction cancelled because the selected device changed");
            }
            catch (NativeRestartRequiredException ex)
            {
                // A native transition that needs a restart is handled by restarting the process
                // instead of rolling back in place.
                Logger.Error("Switch4k", ex, "SwitchToFourKTierAsync requires process restart");
                RequestNativeProcessRestart("4k-switch-native-transition", device.Name);
            }
            catch (ManagedUhdStartException ex)
            {
                Logger.Error("Switch4k", ex, "SwitchToFourKTierAsync managed UHD failure reason='" + ex.Reason + "'");
                try
                {
                    // The rollback uses the exception's reason and safe-mode flag. The rollback
                    // itself can demand a process restart, which is handled below.
                    await Rollback1080pFromFailedSwitchAsync(device, ex.Reason, ex.PersistSafeMode).ConfigureAwait(true);
                }
                catch (NativeRestartRequiredException rollbackFatal)
                {
                    Logger.Error("Switch4k", rollbackFatal, "Managed UHD rollback requires process restart");
                    RequestNativeProcessRestart("4k-managed-rollback-native-transition", device.Name);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Switch4k", ex, "SwitchToFourKTierAsync uncaught — attempting rollback");
                try
                {
                    // Unexpected errors roll back without persisting safe mode. For example, an
                    // InvalidOperationException gives the reason
                    // "exception:InvalidOperationException".
                    await Rollback1080pFromFailedSwitchAsync(device, "exception:" + ex.GetType().Name, false).ConfigureAwait(true);
                }
                catch (NativeRestartRequiredException rollbackFatal)
                {
                    Logger.Error("Switch4k", rollbackFatal, "Rollback after exception requires process restart");
                    RequestNativeProcessRestart("4k-switch-rollback-native-transition", device.Name);
                }
                catch (Exception rollbackEx)
                {
                    // A rollback that fails for any other reason is only logged, so the method
                    // still completes normally.
                    Logger.Error("Switch4k", rollbackEx, "Rollback after exception ALSO failed — user may need to refresh manually");
                }
            }
            finally
            {
                if (transitionGateAcquired)
                {
                    _captureTransitionGate.Release();
                }
                // The flag is cleared only if the session is unchanged. The assignment is direct,
                // so IsFourK1080Available gets no notification from here.
                if (IsCurrentDeviceSession(sessionGeneration, sessionDeviceKey))
                {
                    IsSwitchingTo4k = false;
                }
            }
        }

        /// <summary>User-initiated return to 1080P.</summary>
        public async Task SwitchTo1080pAsync(CaptureDevice device)
        {
            ArgumentNullException.ThrowIfNull(device);
            // Returns silently while any transition is running, including one started by
            // Restore1080pAsync.
            if (IsSwitchingTo4k) return;
            if (!IsCurrentFourKSwitchDevice(device))
            {
                Logger.Log("Switch4k", "★ 1080 switch skipped — stale device request (device='" + device.Name + "')");
                return;
            }
            SetSwitchingTo4k(true);
            var transitionGateAcquired = false;
            try
            {
                await _captureTransitionGate.WaitAsync().ConfigureAwait(true);
                transitionGateAcquired = true;
                ThrowIfFourKSwitchDeviceChanged(device, "1080-post-transition-gate");

                var chipFamily = DeviceProfile.From(device.DevicePath, device.Name).ChipFamily;
                // An exact MS2130S has three cases. It does nothing when already at 1080p or below
                // with frames arriving, and stages a restart when streaming above 1080p.
                // Otherwise, when not capturing or capturing at 1080p with no frame yet, it falls
                // through to the live stop and start path below.
                if (IsExactMs2130s(device) && chipFamily == ChipFamily.MS2130S)
                {
                    if (_captureService.IsCapturing &&
                        _captureService.HasReceivedFrame &&
                        _captureService.CurrentWidth <= 1920 &&
                        _captureService.CurrentHeight <= 1080)
                    {
                        Logger.Log("PlannedLaunch", "1080 switch no-op; healthy legacy graph device='" + device.Name + "'");
                        return;
                    }
                    if (_captureService.IsCapturing &&
                        (_captureService.CurrentWidth > 1920 || _captureService.CurrentHeight > 1080))
                    {
                        ThrowIfFourKSwitchDeviceChanged(device, "1080-pre-planned-stage");
                        var plannerFormats = FourKDeliveryFormats(device);
                        // Picks a legacy 1080p format from the delivery formats, which is handed
                        // to the staged launch.
                        var legacyFormat = PickLegacyFallback(plannerFormats, 0, 0);
                        var requestId = Guid.NewGuid().ToString("N");
                        // Tier 0 with the format list, chip family and legacy format asks the
                        // planned launch to come back at 1080p. A blocked restart skips Stage and
                        // counts as a failure.
                        var staged = !ApplicationRestartCoordinator.IsRestartBlocked &&
                            _plannedCaptureLaunchStore.Stage(requestId, ToCaptureDeviceIdentity(device), Ms2130sVidPid, 0, Environment.ProcessId, 0, plannerFormats, chipFamily, legacyFormat);
                        if (!staged)
                        {
                            FourKFallbackReason = "planned_stage_failed";
                            FourKVerificationSummary = L10n.L("toast/format_switch_failed", "restart intent");
                            Logger.Log("PlannedLaunch", "1080 stage failed; live UHD graph preserved");
                            try
                            {
                                ShowToast(FourKVerificationSummary);
                            }
                            catch
                            {
                            }
                            return;
                        }

                        IsRecommend4kBannerVisible = false;
                        FourKVerificationSummary = L10n.L("res4k/status/probing");
                        // Only a Failed result rolls back the staged request. Any other result is
                        // logged as accepted.
                        ApplicationRestartCoordinator.Request("planned-ms2130s-restore-1080", out var restartResult);
                        if (restartResult == ApplicationRestartRequestResult.Failed)
                        {
                            _plannedCaptureLaunchStore.Complete(requestId);
                            FourKFallbackReason = "planned_restart_failed";
                            FourKVerificationSummary = L10n.L("toast/format_switch_failed", "process restart");
                            try
                            {
                                ShowToast(FourKVerificationSummary);
                            }
                            catch
                            {
                            }
                            return;
                        }
                        Logger.Log("PlannedLaunch", $"1080 restart accepted result={restartResult} request={requestId}");
                        return;
                    }
                }

                ThrowIfFourKSwitchDeviceChanged(device, "1080-pre-legacy-stop");
                // For every path that reaches here, the 1080p format comes from the same legacy
                // fallback picker.
                var fallbackFmt = PickLegacyFallback(FourKDeliveryFormats(device), 0, 0);
                // The flag is set only for these two assignments and is cleared in finally even if
                // a setter throws. Capture is restarted explicitly further down.
                _suppressFormatRestart = true;
                try
                {
                    SelectedFormat = fallbackFmt;
                    SelectedFpsOption = fallbackFmt.DisplayFrameRate;
                }
                finally
                {
                    _suppressFormatRestart = false;
                }

                // The verification state is reset before the restart, so the UI no longer shows a
                // verified 4K tier.
                VerifiedFourKFpsTier = 0;
                FourKFallbackReason = "—";
                FourKVerificationSummary = L10n.L("res4k/status/idle");

                IsRecommend4kBannerVisible = false;

                // Stop must complete before the device is started again on the newly selected
                // format.
                await StopCaptureAsync().ConfigureAwait(true);
                await StartCaptureWithDeviceAsync(device).ConfigureAwait(true);
                Logger.Log("Switch4k", "★ explicit 1080p restore complete device='" + device.Name + "'");
            }
            catch (FourKDeviceChangedException)
            {
                Logger.Log("Switch4k", "★ 1080 transaction cancelled because the selected device changed");
            }
            catch (NativeRestartRequiredException ex)
            {
                Logger.Error("Switch4k", ex, "SwitchTo1080pAsync requires process restart");
                RequestNativeProcessRestart("4k-1080p-restore-native-transition", device.Name);
            }
            catch (Exception ex)
            {
                Logger.Error("Switch4k", ex, "SwitchTo1080pAsync failed");
            }
            finally
            {
                if (transitionGateAcquired)
                {
                    _captureTransitionGate.Release();
                }
                // The flag is cleared unconditionally through the helper, which also notifies
                // IsFourK1080Available.
                SetSwitchingTo4k(false);
            }
        }

        /// <summary>
        /// Immediate manual recovery for users whose capture card is stuck:
        /// forgets the remembered 4K preference and restarts capture on the safe 1080p selection.
        /// </summary>
        public async Task Restore1080pAsync(CaptureDevice device)
        {
            ArgumentNullException.ThrowIfNull(device);
            var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
            var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
            // The session must be current on entry and is checked again after each await.
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "restore-1080-entry"))
            {
                return;
            }
            if (IsSwitchingTo4k)
            {
                Logger.Log("Switch4k", $"Restore1080pAsync skipped: transition active device='{device.Name}'");
                return;
            }

            // The flag is set directly, so the notifications that depend on it are raised by hand
            // here and again in finally.
            IsSwitchingTo4k = true;
            OnPropertyChanged(nameof(CanRestore1080p));
            OnPropertyChanged(nameof(CanTestFourK60));
            Logger.Log("Switch4k", $"User restore 1080p START device='{device.Name}'");
            try
            {
                // The preference is forgotten first, so a later failure in stop or start still
                // prevents the next startup from replaying 4K.
                ForgetDeviceFourKPreference(device, "user_restore_1080p");
                if (_captureService.IsCapturing)
                {
                    // Stop runs only while capturing, and is bounded to 3000 ms by the timeout
                    // overload.
                    await StopCaptureWithTimeoutAsync(3000).ConfigureAwait(true);
                }

                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "restore-1080-after-stop"))
                {
                    return;
                }

                // The safe 1080p selection is applied only after stop and the session check, and
                // before the restart that uses it.
                ApplySafe1080pSelection(device);
                VerifiedFourKFpsTier = 0;
                HasFailed4k60AndRecovered30 = false;
                FourKFallbackReason = "user_restore_1080p";
                FourKVerificationSummary = L10n.L("res4k/status/rolledback");

                await StartCaptureWithDeviceAsync(device).ConfigureAwait(true);
                // If the session changed during start, the method leaves without logging a result
                // or showing the success toast.
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "restore-1080-after-start"))
                {
                    return;
                }
                Logger.Log("Switch4k", $"User restore 1080p VERIFIED ACT={_captureService.CurrentWidth}x{_captureService.CurrentHeight} " +
                    $"fps={_captureService.CurrentFps:F1}");
                ShowToast(L10n.L("res4k/restore_1080_done"));
            }
            catch (Exception ex)
            {
                // A failure after the session has moved on stays silent; otherwise it is logged
                // and the user is told to recover manually.
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "restore-1080-exception"))
                {
                    return;
                }
                Logger.Error("Switch4k", ex, "Restore1080pAsync failed");
                ShowToast(L10n.L("toast/4k_rollback_failed_manual_required"));
            }
            finally
            {
                // The flag is cleared only for the same session, but both dependent properties are
                // re-raised regardless, so the UI refreshes either way.
                if (IsCurrentDeviceSession(sessionGeneration, sessionDeviceKey))
                {
                    IsSwitchingTo4k = false;
                }
                OnPropertyChanged(nameof(CanRestore1080p));
                OnPropertyChanged(nameof(CanTestFourK60));
            }
        }

    }
}

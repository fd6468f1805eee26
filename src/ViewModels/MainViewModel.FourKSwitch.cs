/*
 * Moves a capture device between 1080p and UHD capture on behalf of the main view model.
 * SwitchTo4kAsync, SwitchTo1080pAsync and Restore1080pAsync each return at once while
 * IsSwitchingTo4k is set, and the two switch methods run their work under _captureTransitionGate,
 * releasing it in finally only if it was acquired. For exact MS2130S devices a switch leaves the
 * live graph alone: it stages a planned launch with _plannedCaptureLaunchStore and asks
 * ApplicationRestartCoordinator to restart the process. Other devices are restarted in place: a 30
 * fps UHD baseline is verified, a 60 fps stage may follow, and the outcome goes to
 * MarkVerifiedFourK or Rollback1080pFromFailedSwitchAsync. After each await, the code compares a
 * device-session snapshot taken on entry with the current session and returns without writing
 * state if they differ. A separate background task decides whether to show the UHD recommendation
 * banner.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Channels;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.SystemBackdrops;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.ViewManagement;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Win32;
using Windows.Graphics.Capture;
using Windows.Media.Capture;
using Windows.Media.Devices;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Switches the device to a UHD tier (30 or 60 fps).
        ///
        /// Behavior:
        ///   - Requires a real UHD@30 capability on the device.
        ///   - Gated by IsSwitchingTo4k (re-entry guard) and the current device session.
        ///   - Exact MS2130S devices stage a planned launch and restart the process.
        ///   - Other devices start and verify the UHD@30 baseline, then optionally UHD@60.
        ///   - On any failure: rolls back to 1080p and records the failure reason.
        /// </summary>
        public async Task SwitchTo4kAsync(
            CaptureDevice device,
            bool userExplicitlyConfirmed = false,
            int targetTier = 30)
        {
            ArgumentNullException.ThrowIfNull(device);
            // Snapshot the session generation and device key before any await; every later
            // ContinueCurrentDeviceOperation call compares against these values, so work resumed
            // after a device swap stops instead of writing to the new session.
            var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
            var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                    "switch-4k30-entry"))
            {
                return;
            }
            // Use the device's own format list when it has one, and fall back to the view model's
            // AvailableFormats when the device reports zero formats.
            IReadOnlyList<MediaFormat> deviceFormats = device.SupportedFormats.Count > 0
                ? device.SupportedFormats
                : AvailableFormats;
            var fourKControls = CaptureDeviceIdentityPolicy.GetFourKControlAvailability(
                deviceFormats);
            // A real UHD@30 capability is the minimum; without it no tier, including 60, is
            // attempted.
            if (!fourKControls.HasThirtyFpsCapability)
            {
                Logger.Log("Switch4k", "SwitchTo4kAsync skipped — no real 4K30 CAP");
                return;
            }
            // The call is refused only when the feature flag is off and the policy also hides the
            // UHD controls; either one being true lets it through.
            if (!IsProgressive4kEnabled && !fourKControls.ShowControls)
            {
                Logger.Log("Switch4k", "★ SwitchToFourKTierAsync skipped — v1_1_progressive_4k=false");
                return;
            }
            // Only 30 and 60 are valid tiers; a value such as 45 is logged and ignored.
            if (targetTier != 30 && targetTier != 60)
            {
                Logger.Log("Switch4k", $"★ invalid target tier={targetTier}");
                return;
            }
            // Re-entry guard: a second request made while a transition is running is dropped
            // rather than queued.
            if (IsSwitchingTo4k)
            {
                Logger.Log("Switch4k",
                    "★ tier switch skipped — already switching (device='" + device.Name + "')");
                return;
            }
            // Rejects a request for a device that is no longer the current switch target.
            if (!IsCurrentFourKSwitchDevice(device))
            {
                Logger.Log("Switch4k",
                    "★ tier switch skipped — stale device request (device='" + device.Name + "')");
                return;
            }

            // The flag is raised before waiting on the gate, so a second call made while this one
            // waits is already rejected by the guard above.
            SetSwitchingTo4k(true);
            // Clear the previous fallback reason so a stale failure is not shown during the new
            // attempt.
            FourKFallbackReason = "—";

            Logger.Log("Switch4k", $"★ SwitchToFourKTierAsync entry: device='{device.Name}' target={targetTier}");
            // Tracks whether WaitAsync actually returned, so finally releases the semaphore only
            // when this call holds it.
            var transitionGateAcquired = false;
            try
            {
                // ConfigureAwait(true) resumes on the captured synchronization context, which the
                // bound property writes that follow rely on.
                await _captureTransitionGate.WaitAsync().ConfigureAwait(true);
                transitionGateAcquired = true;
                // The device may have changed while this call waited for the gate; the
                // FourKDeviceChangedException handler below ends the transaction without a
                // rollback.
                ThrowIfFourKSwitchDeviceChanged(device, "post-transition-gate");

                // If the requested tier is already verified and the policy reports the current
                // width, height and measured fps as healthy for it, the stop-and-restart is
                // skipped entirely.
                if (VerifiedFourKFpsTier == targetTier
                    && FourKDeliveryPolicy.IsHealthy(
                        _captureService.CurrentWidth,
                        _captureService.CurrentHeight,
                        _captureService.MeasuredFps,
                        targetTier))
                {
                    Logger.Log("Switch4k",
                        $"★ tier {targetTier} already verified and healthy for '{device.Name}'; " +
                        "skipping destructive restart");
                    return;
                }

                // Once a real switch proceeds, the recommendation banner is hidden.
                IsRecommend4kBannerVisible = false;

                // The format list is read again after the gate wait, so selection uses the list as
                // it stands now.
                deviceFormats = device.SupportedFormats.Count > 0
                    ? device.SupportedFormats
                    : AvailableFormats;
                var profile = DeviceProfile.From(device.DevicePath, device.Name);
                // The restart-based pipeline needs both the exact-device check and a matching chip
                // family in the profile.
                var useManagedMs2130SFourKPipeline = IsExactMs2130s(device)
                    && profile.ChipFamily == ChipFamily.MS2130S;
                if (useManagedMs2130SFourKPipeline)
                {
                    // Tier 60 picks a 60 fps candidate using the chip family; tier 30 picks the 30
                    // fps baseline with no subtype override.
                    var candidate = targetTier >= 60
                        ? FourKDeliveryPolicy.SelectSixtyFpsCandidate(deviceFormats, profile.ChipFamily)
                        : FourKDeliveryPolicy.SelectThirtyFpsBaseline(deviceFormats, null);
                    if (candidate == null)
                    {
                        // The reason names the tier that had no capability, e.g. "no_4k60_cap" for
                        // a 60 request.
                        FourKFallbackReason = targetTier >= 60 ? "no_4k60_cap" : "no_4k30_cap";
                        FourKVerificationSummary = L10n.L("res4k/status/unsupported");
                        Logger.Log("PlannedLaunch",
                            $"switch rejected tier={targetTier} reason=no_exact_cap " +
                            $"device='{device.Name}' path='{device.DevicePath}'");
                        try
                        {
                            // Toast failures are swallowed so a notification problem cannot turn a
                            // rejected switch into the generic exception path.
                            ShowToast(FourKVerificationSummary);
                        }
                        catch
                        {
                        }
                        return;
                    }

                    // Last device check before anything is persisted for the next launch.
                    ThrowIfFourKSwitchDeviceChanged(device, "pre-planned-stage");
                    // The "N" format gives 32 hex digits with no hyphens; the same id is used
                    // later to complete the staged request if the restart fails.
                    var requestId = Guid.NewGuid().ToString("N");
                    // Short-circuits: when restarts are blocked, Stage is never called and the
                    // outcome is reported as a staging failure.
                    var staged = !ApplicationRestartCoordinator.IsRestartBlocked &&
                        _plannedCaptureLaunchStore.Stage(
                            requestId,
                            ToCaptureDeviceIdentity(device),
                            Ms2130sVidPid,
                            targetTier,
                            Environment.ProcessId,
                            0,
                            candidate);
                    // A failed stage leaves the running capture untouched; only status text and a
                    // toast change.
                    if (!staged)
                    {
                        FourKFallbackReason = "planned_stage_failed";
                        FourKVerificationSummary = L10n.L(
                            "toast/format_switch_failed",
                            "restart intent");
                        Logger.Log("PlannedLaunch",
                            $"switch stage failed tier={targetTier}; live graph preserved");
                        try { ShowToast(FourKVerificationSummary); } catch { }
                        return;
                    }

                    ApplicationRestartCoordinator.Request(
                        $"planned-ms2130s-uhd-{targetTier}",
                        out var restartResult);
                    // Only Failed is treated as a failure; any other result counts as accepted and
                    // the method returns without touching the live graph.
                    if (restartResult == ApplicationRestartRequestResult.Failed)
                    {
                        // No restart will follow, so the staged request is marked complete with
                        // the id created above.
                        _plannedCaptureLaunchStore.Complete(requestId);
                        FourKFallbackReason = "planned_restart_failed";
                        FourKVerificationSummary = L10n.L(
                            "toast/format_switch_failed",
                            "process restart");
                        try { ShowToast(FourKVerificationSummary); } catch { }
                        return;
                    }

                    Logger.Log("PlannedLaunch",
                        $"switch restart accepted tier={targetTier} result={restartResult} " +
                        $"request={requestId}");
                    // The rest of the switch happens in the restarted process from the staged
                    // launch, so nothing else is done here.
                    return;
                }
                // Clear the verified tier and the 60-to-30 recovery marker before probing, so the
                // UI shows no tier while the stages run.
                VerifiedFourKFpsTier = 0;
                HasFailed4k60AndRecovered30 = false;
                FourKVerificationSummary = L10n.L("res4k/status/probing");

                IReadOnlyList<MediaFormat> fourKFormats = device.SupportedFormats.Count > 0
                    ? device.SupportedFormats
                    : AvailableFormats;
                // The subtype override is read only for exact Windows MS2130S devices.
                var subtypeOverride = IsExactWindowsMs2130S(device)
                    ? Environment.GetEnvironmentVariable("PRIRILIA_4K30_SUBTYPE")
                    : null;
                // Only NV12 or MJPG, compared case-insensitively, survive; "nv12" is kept, while
                // "YUY2" or an unset variable becomes null and the policy chooses freely.
                if (!string.Equals(subtypeOverride, "NV12", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(subtypeOverride, "MJPG", StringComparison.OrdinalIgnoreCase))
                {
                    subtypeOverride = null;
                }
                var baseline = FourKDeliveryPolicy.SelectThirtyFpsBaseline(
                    fourKFormats, subtypeOverride);
                Logger.Log("Switch4k",
                    $"4K30 subtype policy selected={baseline?.PixelFormat ?? "none"} " +
                    $"diagnosticOverride={subtypeOverride ?? "none"}");

                // Without a baseline the device stays at 1080p and no capture restart happens.
                if (baseline == null)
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

                // Width, height and fps are captured once so the later 30 fps restore reuses
                // exactly these numbers.
                var baselineWidth = baseline?.Width ?? 0;
                var baselineHeight = baseline?.Height ?? 0;
                var baselineFps = baseline?.MaxFrameRate ?? 0;

                // The fifth argument is the tier being verified; the result carries Healthy,
                // Reason, PersistSafeMode and measured delivery figures.
                var baselineResult = await StartAndVerifyFourKStageAsync(
                    device,
                    baselineWidth,
                    baselineHeight,
                    baselineFps,
                    30,
                    baseline?.PixelFormat).ConfigureAwait(true);
                // The stage awaited capture work, so the session may have changed; if it did,
                // nothing further is written.
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                        "switch-4k30-after-stage"))
                {
                    return;
                }
                if (!baselineResult.Healthy)
                {
                    // The stage's own reason and its PersistSafeMode choice go straight to the
                    // rollback.
                    await Rollback1080pFromFailedSwitchAsync(
                        device,
                        baselineResult.Reason,
                        baselineResult.PersistSafeMode).ConfigureAwait(true);
                    // The post-rollback check result is not used; the method returns either way.
                    ContinueCurrentDeviceOperation(
                        device, sessionGeneration, sessionDeviceKey, "switch-4k30-after-rollback");
                    return;
                }

                // When the policy disallows a 60 stage, the verified 30 baseline is final and its
                // measured fps, max PTS gap and frame count are recorded.
                if (!FourKDeliveryPolicy.CanRunSixtyStage(30, false))
                {
                    MarkVerifiedFourK(device, baseline!, 30, baselineResult.MeasuredFps,
                        baselineResult.MaxPtsGapMs, baselineResult.FrameCount,
                        userExplicitlyConfirmed);
                    return;
                }

                // The 60 stage runs whenever a candidate exists and the policy allows it, whatever
                // targetTier was.
                var sixty = FourKDeliveryPolicy.SelectSixtyFpsCandidate(fourKFormats, profile.ChipFamily);
                if (sixty is not null)
                {
                    var sixtyResult = await StartAndVerifyFourKStageAsync(
                        device, sixty.Width, sixty.Height, sixty.MaxFrameRate, 60, sixty.PixelFormat)
                        .ConfigureAwait(true);
                    if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                            "switch-4k-after-60-stage"))
                    {
                        return;
                    }
                    if (sixtyResult.Healthy)
                    {
                        // Gap and frame count are passed as 0 for the 60 tier.
                        MarkVerifiedFourK(device, sixty, 60, sixtyResult.MeasuredFps, 0, 0,
                            userExplicitlyConfirmed);
                        return;
                    }

                    // Stored before the restore; MarkVerifiedFourK keeps the existing reason for
                    // tiers below 60, so this 60 failure remains visible after a successful 30
                    // restore.
                    FourKFallbackReason = sixtyResult.Reason;
                    Logger.Log("Switch4k",
                        $"★ 4K60 verification failed ({sixtyResult.Reason}); restoring verified " +
                        "4K30 baseline");
                    // The 60 attempt replaced the baseline stream, so the same 30 format is
                    // started and verified again.
                    var restoreResult = await StartAndVerifyFourKStageAsync(
                        device, baselineWidth, baselineHeight, baselineFps, 30, baseline?.PixelFormat)
                        .ConfigureAwait(true);
                    if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                            "switch-4k-after-30-restore"))
                    {
                        return;
                    }
                    if (!restoreResult.Healthy)
                    {
                        // The reason is prefixed, so a restore reason r becomes
                        // "4k30_restore_failed:r".
                        await Rollback1080pFromFailedSwitchAsync(
                            device, "4k30_restore_failed:" + restoreResult.Reason,
                            restoreResult.PersistSafeMode).ConfigureAwait(true);
                        return;
                    }
                }
                else if (targetTier >= 60)
                {
                    // Same retained-reason rule: MarkVerifiedFourK at tier 30 keeps "no_4k60_cap"
                    // visible.
                    FourKFallbackReason = "no_4k60_cap";
                    Logger.Log("Switch4k", "★ requested 4K60 but no UHD@60 CAP; keeping verified 4K30");
                }

                // Reached after a successful 30 restore or when no 60 candidate exists; it uses
                // the service's current measured fps rather than a stage result.
                MarkVerifiedFourK(device, baseline!, 30, _captureService.MeasuredFps, 0, 0,
                    userExplicitlyConfirmed);
            }
            catch (FourKDeviceChangedException)
            {
                // A device change cancels the transaction with no rollback, since the old device
                // is no longer the one being driven.
                Logger.Log("Switch4k", "★ 4K transaction cancelled because the selected device changed");
                return;
            }
            catch (NativeRestartRequiredException ex)
            {
                Logger.Error("Switch4k", ex, "SwitchToFourKTierAsync requires process restart");
                // A native transition that cannot complete in-process is handed to a process
                // restart instead of a rollback.
                RequestNativeProcessRestart("4k-switch-native-transition", device.Name);
                return;
            }
            catch (ManagedUhdStartException ex)
            {
                Logger.Error(
                    "Switch4k",
                    ex,
                    "SwitchToFourKTierAsync managed UHD failure reason='" + ex.Reason + "'");
                try
                {
                    // Managed UHD failures carry their own reason and safe-mode choice into the
                    // rollback.
                    await Rollback1080pFromFailedSwitchAsync(
                        device,
                        ex.Reason,
                        ex.PersistSafeMode).ConfigureAwait(true);
                    return;
                }
                catch (NativeRestartRequiredException rollbackEx)
                {
                    Logger.Error(
                        "Switch4k",
                        rollbackEx,
                        "Managed UHD rollback requires process restart");
                    // The rollback itself can require a native restart; that is escalated the same
                    // way.
                    RequestNativeProcessRestart(
                        "4k-managed-rollback-native-transition",
                        device.Name);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Switch4k", ex, "SwitchToFourKTierAsync uncaught — attempting rollback");
                try
                {
                    // Unexpected failures roll back with a reason built from the exception type,
                    // e.g. "exception:InvalidOperationException", and never persist safe mode.
                    await Rollback1080pFromFailedSwitchAsync(
                        device,
                        "exception:" + ex.GetType().Name,
                        false).ConfigureAwait(true);
                    return;
                }
                catch (NativeRestartRequiredException rollbackEx)
                {
                    Logger.Error(
                        "Switch4k",
                        rollbackEx,
                        "Rollback after exception requires process restart");
                    RequestNativeProcessRestart(
                        "4k-switch-rollback-native-transition",
                        device.Name);
                    return;
                }
                catch (Exception rollbackEx)
                {
                    // If the rollback fails for any other reason, only a log entry is written; no
                    // further recovery is attempted here.
                    Logger.Error("Switch4k", rollbackEx,
                        "Rollback after exception ALSO failed — user may need to refresh manually");
                }
            }
            finally
            {
                // Released in finally so every return and every handled exception frees the gate
                // for the next transition.
                if (transitionGateAcquired)
                {
                    _captureTransitionGate.Release();
                }
                // The flag is cleared only when the entry session is still current; a newer
                // session's switching state is left as it is.
                if (IsCurrentDeviceSession(sessionGeneration, sessionDeviceKey))
                {
                    IsSwitchingTo4k = false;
                }
            }
        }

        /// <summary>Switch from UHD back to 1080p.</summary>
        public async Task SwitchTo1080pAsync(CaptureDevice device)
        {
            ArgumentNullException.ThrowIfNull(device);
            // Silent return while any transition is active.
            if (IsSwitchingTo4k)
            {
                return;
            }
            if (!IsCurrentFourKSwitchDevice(device))
            {
                Logger.Log("Switch4k",
                    "★ 1080 switch skipped — stale device request (device='" + device.Name + "')");
                return;
            }
            // Raised before the gate wait, so overlapping requests are rejected at the guard
            // above.
            SetSwitchingTo4k(true);
            var transitionGateAcquired = false;
            try
            {
                await _captureTransitionGate.WaitAsync().ConfigureAwait(true);
                transitionGateAcquired = true;
                ThrowIfFourKSwitchDeviceChanged(device, "1080-post-transition-gate");
                var profile = DeviceProfile.From(device.DevicePath, device.Name);
                // Exact MS2130S devices leave UHD through a planned restart instead of an in-place
                // restart.
                if (IsExactMs2130s(device)
                    && profile.ChipFamily == ChipFamily.MS2130S)
                {
                    // Capturing, with at least one frame received, at 1920x1080 or less is already
                    // the target state, so nothing changes.
                    if (_captureService.IsCapturing
                        && _captureService.HasReceivedFrame
                        && _captureService.CurrentWidth <= 1920
                        && _captureService.CurrentHeight <= 1080)
                    {
                        Logger.Log("PlannedLaunch",
                            "1080 switch no-op; healthy legacy graph device='" + device.Name + "'");
                        return;
                    }

                    // Only a live stream above 1920x1080 in either dimension is staged for
                    // restart; an idle device or one with no frame yet falls through to the
                    // in-place path below.
                    if (_captureService.IsCapturing
                        && (_captureService.CurrentWidth > 1920
                            || _captureService.CurrentHeight > 1080))
                    {
                        ThrowIfFourKSwitchDeviceChanged(device, "1080-pre-planned-stage");
                        var deliveryFormats = FourKDeliveryFormats(device);
                        // The legacy fallback is chosen from the delivery formats with both extra
                        // arguments at 0 and staged with the launch request.
                        var legacy = PickLegacyFallback(deliveryFormats, 0, 0);
                        var requestId = Guid.NewGuid().ToString("N");
                        // Tier 0 is staged, together with the delivery formats, chip family and
                        // chosen legacy format.
                        var staged = !ApplicationRestartCoordinator.IsRestartBlocked &&
                            _plannedCaptureLaunchStore.Stage(
                                requestId,
                                ToCaptureDeviceIdentity(device),
                                Ms2130sVidPid,
                                0,
                                Environment.ProcessId,
                                0,
                                deliveryFormats,
                                profile.ChipFamily,
                                legacy);
                        // As in the UHD path, a failed stage keeps the live UHD graph running.
                        if (!staged)
                        {
                            FourKFallbackReason = "planned_stage_failed";
                            FourKVerificationSummary = L10n.L(
                                "toast/format_switch_failed",
                                "restart intent");
                            Logger.Log("PlannedLaunch",
                                "1080 stage failed; live UHD graph preserved");
                            try { ShowToast(FourKVerificationSummary); } catch { }
                            return;
                        }

                        // The banner and status text change only after staging succeeded, so a
                        // failed stage leaves them as they were.
                        IsRecommend4kBannerVisible = false;
                        FourKVerificationSummary = L10n.L("res4k/status/probing");
                        ApplicationRestartCoordinator.Request(
                            "planned-ms2130s-restore-1080",
                            out var restartResult);
                        if (restartResult == ApplicationRestartRequestResult.Failed)
                        {
                            // No restart follows, so the staged request is marked complete.
                            _plannedCaptureLaunchStore.Complete(requestId);
                            FourKFallbackReason = "planned_restart_failed";
                            FourKVerificationSummary = L10n.L(
                                "toast/format_switch_failed",
                                "process restart");
                            try { ShowToast(FourKVerificationSummary); } catch { }
                            return;
                        }

                        Logger.Log("PlannedLaunch",
                            $"1080 restart accepted result={restartResult} request={requestId}");
                        return;
                    }
                }

                ThrowIfFourKSwitchDeviceChanged(device, "1080-pre-legacy-stop");
                var deliveryFallback = PickLegacyFallback(
                    FourKDeliveryFormats(device), 0, 0);
                // The flag is raised around the selection writes, with the stop and start below
                // doing the restart in a controlled order; finally resets it even if a setter
                // throws.
                _suppressFormatRestart = true;
                try
                {
                    // SelectedFormat and SelectedFpsOption both come from the same fallback, so
                    // the header and fps selector agree.
                    SelectedFormat = deliveryFallback;
                    SelectedFpsOption = deliveryFallback.DisplayFrameRate;
                }
                finally
                {
                    _suppressFormatRestart = false;
                }
                VerifiedFourKFpsTier = 0;
                FourKFallbackReason = "—";
                FourKVerificationSummary = L10n.L("res4k/status/idle");
                IsRecommend4kBannerVisible = false;
                // Stop then start on the same device; the start picks up the selection set above.
                await StopCaptureAsync().ConfigureAwait(true);
                await StartCaptureWithDeviceAsync(device).ConfigureAwait(true);
                Logger.Log("Switch4k", "★ explicit 1080p restore complete device='" + device.Name + "'");
            }
            catch (FourKDeviceChangedException)
            {
                Logger.Log("Switch4k", "★ 1080 transaction cancelled because the selected device changed");
                return;
            }
            catch (NativeRestartRequiredException ex)
            {
                Logger.Error("Switch4k", ex, "SwitchTo1080pAsync requires process restart");
                RequestNativeProcessRestart("4k-1080p-restore-native-transition", device.Name);
                return;
            }
            catch (Exception ex)
            {
                // Other failures are only logged here; unlike the UHD switch, no rollback is
                // attempted.
                Logger.Error("Switch4k", ex, "SwitchTo1080pAsync failed");
            }
            finally
            {
                if (transitionGateAcquired)
                {
                    _captureTransitionGate.Release();
                }
                // Always cleared, with no session check, once this call ends.
                SetSwitchingTo4k(false);
            }
        }

        /// <summary>
        /// Called when the user explicitly goes back to 1080p from the UI toggle.
        /// Forgets the device's UHD preference, stops capture and restarts it
        /// with the safe 1080p selection.
        ///
        /// On restore failure, surfaces a clear error.
        /// </summary>
        public async Task Restore1080pAsync(CaptureDevice device)
        {
            ArgumentNullException.ThrowIfNull(device);
            // Session snapshot taken before any await, as in the switch methods.
            var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
            var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                    "restore-1080-entry"))
            {
                return;
            }
            if (IsSwitchingTo4k)
            {
                Logger.Log("Switch4k", "Restore1080pAsync skipped: transition active device='" + device.Name + "'");
                return;
            }

            // The flag is set directly, so the CanRestore1080p and CanTestFourK60 notifications
            // are raised by hand here and again in finally.
            IsSwitchingTo4k = true;
            OnPropertyChanged(nameof(CanRestore1080p));
            OnPropertyChanged(nameof(CanTestFourK60));
            Logger.Log("Switch4k", "User restore 1080p START device='" + device.Name + "'");

            try
            {
                // The device's remembered UHD preference is forgotten first, so a later start does
                // not return to UHD.
                ForgetDeviceFourKPreference(device, "user_restore_1080p");
                if (_captureService.IsCapturing)
                {
                    // Stop is bounded by a 3000 ms timeout and is called only when capture is
                    // running.
                    await StopCaptureWithTimeoutAsync(timeoutMs: 3000).ConfigureAwait(true);
                }
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                        "restore-1080-after-stop"))
                {
                    return;
                }

                // The safe 1080p selection is applied before the verified tier and status are
                // reset and capture starts again.
                ApplySafe1080pSelection(device);
                VerifiedFourKFpsTier = 0;
                HasFailed4k60AndRecovered30 = false;
                // The reason records that the user, not a failed probe, chose 1080p.
                FourKFallbackReason = "user_restore_1080p";
                FourKVerificationSummary = L10n.L("res4k/status/rolledback");
                await StartCaptureWithDeviceAsync(device).ConfigureAwait(true);
                // If the device changed during the start, the success log and toast are skipped.
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                        "restore-1080-after-start"))
                {
                    return;
                }
                Logger.Log("Switch4k",
                    $"User restore 1080p VERIFIED ACT={_captureService.CurrentWidth}x{_captureService.CurrentHeight} " +
                    $"fps={_captureService.CurrentFps:F1}");
                ShowToast(L10n.L("res4k/restore_1080_done"));
            }
            catch (Exception ex)
            {
                // For a stale session no error toast is shown, so the user is not told about a
                // device that is gone.
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                        "restore-1080-exception"))
                {
                    return;
                }
                Logger.Error("Switch4k", ex, "Restore1080pAsync failed");
                ShowToast(L10n.L("toast/4k_rollback_failed_manual_required"));
            }
            finally
            {
                // Same rule as the UHD switch: the flag is cleared only for the session that set
                // it, while the notifications always fire.
                if (IsCurrentDeviceSession(sessionGeneration, sessionDeviceKey))
                {
                    IsSwitchingTo4k = false;
                }
                OnPropertyChanged(nameof(CanRestore1080p));
                OnPropertyChanged(nameof(CanTestFourK60));
            }
        }


    /// <summary>
    /// Post-verification finalization for the staged 4K path. Marks the
    /// verified tier (60/30), records the probe success, reflects the proven
    /// format in the UI header, optionally persists the device-level
    /// preference, and shows the confirmation toast. NEVER triggers a
    /// rollback or sets HasFailed4k60AndRecovered30.
    /// </summary>
private void MarkVerifiedFourK(CaptureDevice device, MediaFormat format, int tier, double measuredFps, double maxPtsGapMs = 0, long frameCount = 0, bool persistDevicePreference = false)
    {
        // Takes its own session snapshot; both the immediate check and the deferred UI update
        // compare against it.
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, $"mark-4k{tier}-verified")) return;

        VerifiedFourKFpsTier = tier;
        // Tier 60 clears the reason; tier 30 keeps it, so a 60 failure or missing 60 capability
        // stays visible after landing on 30.
        FourKFallbackReason = tier >= 60
            ? "—"
            : FourKFallbackReason;
        // The width and height come from the capture service's current values, not from format; at
        // 3840, 2160 and tier 60 the text ends with " · 60 FPS".
        FourKVerificationSummary = $"{L10n.L("toast/4k_switch_succeeded", _captureService.CurrentWidth, _captureService.CurrentHeight)} · {tier} FPS";

        // Probe success is recorded against the device path and name.
        CaptureService.MarkProbeSuccess(device.DevicePath, device.Name);
        Logger.Log("Switch4k",
            $"delivery evidence DEV/CAP={_captureService.CurrentWidth}x{_captureService.CurrentHeight}@{tier} " +
            $"ACT=verified PTS={measuredFps:F2} maxGap={maxPtsGapMs:F1}ms " +
            $"frames={frameCount} releaseCertified=false");

        // Reflect the negotiated format in the UI header so it reads as
        // 3840×2160 at the verified tier. The assignment is deferred to the
        // UI queue and runs with _suppressFormatRestart set, so the live
        // capture is not restarted by it.
        if (format != null)
        {
            // Matches on width, height and an fps within 1.0, so a 29.97 fps format finds a listed
            // 30 fps entry (difference 0.03) while a 25 fps entry does not.
            var displayedFormat = AvailableFormats.FirstOrDefault(candidate =>
                candidate.Width == format.Width &&
                candidate.Height == format.Height &&
                Math.Abs(candidate.MaxFrameRate - format.MaxFrameRate) < 1.0);
            if (displayedFormat != null)
            {
                // When there is no main window, or TryEnqueue returns false, the header is simply
                // not updated.
                App.MainWindow?.DispatcherQueue.TryEnqueue(() =>
                {
                    // The deferred callback may run after a device swap, so the session is checked
                    // again before SelectedFormat is written.
                    if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "deferred-verified-format")) return;
                    _suppressFormatRestart = true;
                    try
                    {
                        SelectedFormat = displayedFormat;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Switch4k", ex, "Deferred SelectedFormat update after verified 4K");
                    }
                    finally
                    {
                        // Reset in finally so a throwing setter cannot leave format restarts
                        // suppressed.
                        _suppressFormatRestart = false;
                    }
                });
            }
        }

        Logger.Log("Switch4k", $"★ 4K VERIFIED tier={tier} ACT={_captureService.CurrentWidth}x{_captureService.CurrentHeight}@{measuredFps:F1}");
        // Only the explicit 4K path persists the device-level preference.
        if (persistDevicePreference)
        {
            // The preference is written with the verified tier, and only when the caller requested
            // persistence.
            RememberVerifiedFourKPreference(device, tier, true);
        }
        // A toast failure is logged and does not undo the verification.
        try { ShowToast(FourKVerificationSummary, null); }
        catch (Exception ex) { Logger.Error("Switch4k", ex, "ShowToast verified 4K"); }
    }


    /// <summary>
    /// Shared rollback used after a failed
    /// staged 4K switch:
    ///   • forgets the device's remembered 4K preference
    ///   • restarts the session on the safe legacy 1080p baseline
    ///   • optionally persists safe_mode (so subsequent app launches also default to 1080p)
    ///   • shows a human-friendly toast explaining the rollback
    ///
    /// Every step is guarded by try/catch + Logger.Error. The
    /// HasFailed4k60AndRecovered30 UI marker is cleared in this path.
    /// </summary>
    private async Task Rollback1080pFromFailedSwitchAsync(CaptureDevice device, string reason, bool persistSafeMode = true)
    {
        // Capture session generation BEFORE
        // any await; sub-operations inside the rollback check it in case the
        // device is unplugged mid-rollback, so the rollback's own
        // await-resumes are not vulnerable to stale-write races.
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        // Rollback returns at once for a stale session, before any state is reset.
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-entry")) return;

        Logger.Log("Switch4k", $"★ Rollback1080pFromFailedSwitchAsync: device='{device.Name}' reason='{reason}'");
        // The failure reason is written before the stop and start, so the UI shows why the
        // rollback is happening while it runs.
        FourKFallbackReason = reason;
        FourKVerificationSummary = L10n.L("res4k/status/rolledback");
        VerifiedFourKFpsTier = 0;
        // The 60-to-30 recovery marker is cleared here as well as the verified tier.
        HasFailed4k60AndRecovered30 = false;
        // Tier-blind forget.
        // This rollback path may be invoked after a 4K60 attempt fails OR a
        // 4K30 attempt fails -- either way the device is NOT guaranteed
        // 4K-capable.
        ForgetDeviceFourKPreference(device, "rollback:" + reason);

        try
        {
            if (_captureService.IsCapturing)
            {
                // Stop failures are non-fatal and the rollback continues to the start, except a
                // native-restart requirement, which is rethrown so the caller can restart the
                // process.
                try { await StopCaptureWithTimeoutAsync(3000).ConfigureAwait(true); }
                catch (NativeRestartRequiredException) { throw; }
                catch (Exception stopEx) { Logger.Error("Switch4k", stopEx, "StopAsync during rollback (non-fatal)"); }
            }

            // If the device changed during the stop, the 1080p start is not attempted.
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-after-stop")) return;

            // Pick the best legacy 1080p format.
            var safe = PickLegacyFallback(FourKDeliveryFormats(device), 0, 0);

            // The flag blocks the usual restart while the safe format and fps are assigned, and
            // finally always resets it.
            _suppressFormatRestart = true;
            try
            {
                SelectedFormat = safe;
                SelectedFpsOption = safe.DisplayFrameRate;
            }
            finally
            {
                _suppressFormatRestart = false;
            }

            Logger.Log("Switch4k", "→ StartCaptureWithDeviceAsync (legacy 1080p60 rollback)");
            // The safe 1080p selection is applied as well before starting, and the start is called
            // with null for both optional arguments.
            ApplySafe1080pSelection(device);
            await StartCaptureWithDeviceAsync(device, null, null).ConfigureAwait(true);

            // A stale session after the start skips persisting safe mode and the toast.
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-after-start")) return;

            // Callers choose persistence: stage results pass their own flag, and the generic
            // exception path passes false.
            if (persistSafeMode)
            {
                // Persist safe_mode across app launches; the reason marker
                // explains why the 4K probe is skipped next time.
                CaptureService.RecordFailure(device.DevicePath, device.Name, reason);
            }
            else
            {
                Logger.Log("SafeMode", $"explicit 4K rollback did not persist safe_mode reason='{reason}'");
            }

            try
            {
                // The localized toast includes the raw reason string.
                ShowToast(L10n.L("toast/4k_rollback_to_1080p", reason), null);
            }
            catch (Exception toastEx) { Logger.Error("Switch4k", toastEx, "ShowToast 4k_rollback_to_1080p"); }
        }
        catch (NativeRestartRequiredException)
        {
            // Rethrown so SwitchTo4kAsync can turn it into a process restart; every other
            // exception ends here with a log entry and a manual-refresh toast.
            throw;
        }
        catch (Exception ex)
        {
            Logger.Error("Switch4k", ex, "Rollback1080pFromFailedSwitchAsync FATAL — user may need to refresh manually");
            try
            {
                ShowToast(L10n.L("toast/4k_rollback_failed_manual_required"), null);
            }
            catch { }
        }
    }


    /// Device that the banner is prompting the user about. Null when banner hidden.
    public CaptureDevice? Recommend4kTargetDevice { get; private set; }


    /// <summary>
    /// Schedule a one-time Recommend4kSwitch banner check. Fires only when:
    ///   • device self-reports max_width/max_height > 1920 x 1080
    ///   • user has NOT toggled "don't show again" for this device
    /// Spawned as a background Task so it never blocks the 1080p start.
    /// </summary>
    public void ScheduleRecommend4kBanner(CaptureDevice device, int probedW, int probedH, int delayMs = 5000, bool allowKnownDeviceWithoutFeatureFlag = false)
    {
        // Capture session generation BEFORE the async dispatch;
        // the in-task body re-checks at every await boundary so a banner
        // triggered for one device can never light up for a different
        // device after the user has unplugged and replugged.
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        // Snapshot taken on the calling thread; the background task compares against it at each
        // await boundary.
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-schedule")) return;
        // Passive advisory banners remain feature-gated unless the
        // caller explicitly allows a known device without the flag.
        if (!IsProgressive4kEnabled && !allowKnownDeviceWithoutFeatureFlag)
        {
            Logger.Log("Switch4k", "ScheduleRecommend4kBanner skipped — v1_1_progressive_4k=false");
            return;
        }

        // If user previously dismissed forever for this device, never show again.
        if (CaptureService.HasUserDismissed4kFor(device.DevicePath, device.Name))
        {
            Logger.Log("Switch4k", $"ScheduleRecommend4kBanner skipped — user previously dismissed for device='{device.Name}'");
            return;
        }

        // Target device and probed signal size are stored before the task starts, even if the
        // banner never appears.
        Recommend4kTargetDevice = device;
        Recommend4kSignalWidth = probedW;
        Recommend4kSignalHeight = probedH;
        // Fire-and-forget on the thread pool: the caller does not wait for the delay or the
        // capability query, and the catch below handles this task's exceptions.
        _ = Task.Run(async () =>
        {
            try
            {
                // Re-check session BEFORE the long sleep so we
                // bail out quickly if the device has changed during that
                // window, then re-check again AFTER the sleep before
                // writing UI state.
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-pre-sleep")) return;
                // The default wait is 5000 ms, and the session is checked again after it.
                await Task.Delay(delayMs);
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-post-sleep")) return;
                // The capability query uses the capture service's buffer-timeout constant and is
                // followed by another session check.
                var caps = await device.GetCapabilityDetailsAsync(
                    CaptureService.KsCapJackBufferTimeout);
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-post-caps")) return;
                // Both dimensions must be larger: 3840x2160 shows the banner, while 2560x1080 does
                // not because 1080 is not greater than 1080.
                if (caps.MaxSignalWidth > 1920 && caps.MaxSignalHeight > 1080)
                {
                    Logger.Log("Switch4k", $"★ Recommend4kSwitch banner ON for device='{device.Name}' (self-report={caps.MaxSignalWidth}x{caps.MaxSignalHeight}, probed={probedW}x{probedH})");
                    if (App.MainWindow?.DispatcherQueue is { } dq)
                    {
                        // The visibility write is sent to the UI dispatcher because this code runs
                        // on a pool thread.
                        dq.TryEnqueue(() => IsRecommend4kBannerVisible = true);
                    }
                }
                else
                {
                    Logger.Log("Switch4k", $"Recommend4kSwitch banner suppressed — device self-report {caps.MaxSignalWidth}x{caps.MaxSignalHeight} not > 1920x1080");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Switch4k", ex, "ScheduleRecommend4kBanner");
            }
        });
    }


    // Hide the USB 3.0 guidance InfoBar.
    public void DismissFourKUsb3Guidance()
    {
        Logger.Log("Switch4k", "User dismissed USB 3.x guidance for this device session");
        // Hides the USB 3.x guidance for the current device session only; nothing is persisted
        // here.
        IsFourKUsb3GuidanceVisible = false;
    }

    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using Windows.Graphics.Capture;
using Windows.Media.Capture;
using Windows.Media.Devices;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Outcome-aware version of the
    /// start path. The shared <see cref="CaptureService.StartManagedFallbackAsync"/> call
    /// is raced against <see cref="ManagedUhdStartDeadline"/> so a stuck
    /// start can deterministically escape to RESTART_REQUIRED.
    /// </summary>
    private async Task StartManagedUhdWithDeadlineAsync(
        CaptureDevice device,
        int width,
        int height,
        double fps,
        string? preferredPixelFormat)
    {
        var startTask = _captureService.StartManagedFallbackAsync(device, width, height, fps, preferredPixelFormat);
        var delay = Task.Delay(ManagedUhdStartDeadline);
        var winner = await Task.WhenAny(startTask, delay).ConfigureAwait(true);

        if (ReferenceEquals(winner, startTask))
        {
            // Awaiting the finished task rethrows its fault (such as ManagedUhdStartException) to
            // the retry catch blocks instead of swallowing it.
            await startTask.ConfigureAwait(true);
            return;
        }

        // The abandoned start keeps running because no token was passed. OnlyOnFaulted guarantees
        // completed.Exception is non-null, and logging it here observes the fault so it is not
        // left unobserved.
        startTask.ContinueWith(
            static completed => Logger.Error("Switch4k", completed.Exception!, "managed UHD start faulted after the process-restart deadline"),
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        // The caller gets restart-required instead of a late result, even if the start completes a
        // moment after the deadline.
        throw new NativeRestartRequiredException("managed UHD frame-reader start", ManagedUhdStartDeadline);
    }

    /// <summary>
    /// Start the staged 4K capture and verify it from actual delivered-frame
    /// evidence, retrying once through the managed UHD path when the first
    /// frame times out or is not 4K.
    /// </summary>
    private async Task<FourKStageResult> StartAndVerifyFourKStageAsync(CaptureDevice device, int width, int height, double fps, int tier, string? preferredPixelFormat = null)
    {
        // Delayed gates carry device-key + generation.
        // Any family change invalidates the captured generation before stale
        // state/media/device work can run.
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        // Nothing is stopped or started if the device session already moved on before entry.
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, $"4k-stage-{tier}-entry"))
        {
            return DeviceChangedStageResult();
        }

        // Step-4.4 BLOCKER-3: per-attempt correlation ID. Every await in
        // this method re-checks the device session so a concurrent device
        // change can not finish physical work on old device state. The
        // primary attempt ID is cancelled in the method-level finally block,
        // scoping the watchdog to this attempt only.
        var primaryAttemptId = _captureService.BeginWatchdogAttempt();

        try
        {
            Logger.Log("Switch4k", $"→ staged start {width}x{height}@{fps:F0} tier={tier} primaryAttemptId={primaryAttemptId}");

            if (_captureService.IsCapturing)
            {
                // Any running capture is stopped before the validation start so the two pipelines
                // never overlap. The wait is bounded at 3000 ms.
                await StopCaptureWithTimeoutAsync(3000).ConfigureAwait(true);
            }

            // Each await can resume after a device change, so the session is re-checked before the
            // next physical step.
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, $"4k-stage-{tier}-after-stop"))
            {
                return DeviceChangedStageResult();
            }

            await _captureService.StartFourKValidationAsync(device, width, height, fps, preferredPixelFormat).ConfigureAwait(true);

            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, $"4k-stage-{tier}-after-start"))
            {
                return DeviceChangedStageResult();
            }

            // Bring the audio-source + passthrough setup up to date for
            // the new capture pipeline before the first-frame watchdog runs.
            try
            {
                await SetupCaptureCardAudioPipelineAsync(device, $"Switch4k{tier}");
            }
            catch (NativeRestartRequiredException)
            {
                // Restart-required must escape this non-fatal catch so the whole stage aborts.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error("Switch4k", ex, "audio pipeline restart (non-fatal)");
            }

            if (IsHighlightDetectionEnabled)
            {
                // A highlight failure is logged and never fails the 4K stage.
                try { _highlightDetection.Start(); } catch (Exception ex) { Logger.Error("Switch4k", ex, "highlight restart (non-fatal)"); }
            }

            var firstFrameResult = await _captureService.Watch4kFirstFrameAsync(primaryAttemptId, CancellationToken.None).ConfigureAwait(true);

            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, $"4k-stage-{tier}-after-first-frame"))
            {
                return DeviceChangedStageResult();
            }

            // The pattern `or` binds tighter than `&&`, so both watchdog results need a UHD
            // request. A 3840x2160 stage that times out retries through managed capture, while a
            // 1920x1080 request never retries and fails straight to the check below.
            if (firstFrameResult.Result is CaptureService.FirstFrameWatchdogResult.Timeout
                or CaptureService.FirstFrameWatchdogResult.ActualNot4k
                && width > 1920
                && height > 1080)
            {
                var detail = firstFrameResult.Result == CaptureService.FirstFrameWatchdogResult.ActualNot4k
                    ? $"★ NativeCore delivered {firstFrameResult.LastFrameWidth}x{firstFrameResult.LastFrameHeight} for UHD stage; retrying exact stage through managed MediaCapture"
                    : "★ NativeCore UHD stage timed out after mode change; retrying exact stage through managed MediaCapture";
                Logger.Log("Switch4k", detail);

                // The managed UHD
                // start goes through StartManagedUhdWithDeadlineAsync, which
                // re-raises a deadline overrun as
                // NativeRestartRequiredException so the orchestrator does
                // not falsely report this tier as VERIFIED.

                // A fresh watchdog attempt scopes the managed retry's
                // first-frame evidence.
                var retryAttemptId = _captureService.BeginWatchdogAttempt();
                try
                {
                    await StartManagedUhdWithDeadlineAsync(
                        device, width, height, fps, preferredPixelFormat).ConfigureAwait(true);

                    // Inside the retry a device change throws rather than returning, and the catch
                    // below rethrows it to the caller.
                    ThrowIfFourKSwitchDeviceChanged(device, $"tier-{tier}-managed-retry");

                    try
                    {
                        // Parameterised tag.
                        await SetupCaptureCardAudioPipelineAsync(device, $"Switch4k{tier}Managed");
                    }
                    catch (NativeRestartRequiredException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Switch4k", ex, "managed UHD audio restart (non-fatal)");
                    }

                    firstFrameResult = await _captureService.Watch4kFirstFrameAsync(retryAttemptId, CancellationToken.None).ConfigureAwait(true);
                    ThrowIfFourKSwitchDeviceChanged(device, $"tier-{tier}-managed-first-frame");
                    Logger.Log("Switch4k", $"★ managed UHD retry result={firstFrameResult.Result} delivered={firstFrameResult.LastFrameWidth}x{firstFrameResult.LastFrameHeight}");
                }
                catch (FourKDeviceChangedException)
                {
                    // A device change is rethrown so the generic catch below cannot turn it into a
                    // rollback result for the old device.
                    throw;
                }
                catch (NativeRestartRequiredException)
                {
                    throw;
                }
                catch (ManagedUhdStartException startEx)
                {
                    // Carry the precise reason and the safe-mode decision of
                    // the failed managed start to the rollback.
                    Logger.Error("Switch4k", startEx, $"managed UHD retry failed reason='{startEx.Reason}' (will rollback)");
                    // Zeros mean no delivery evidence was gathered. Only the final return reports
                    // measured fps, gap and frame count.
                    return new FourKStageResult(false, 0, 0, 0, startEx.Reason, startEx.PersistSafeMode);
                }
                catch (Exception retryEx)
                {
                    Logger.Error("Switch4k", retryEx, "managed UHD retry failed (will rollback)");
                    // An unexpected retry exception does not persist safe mode. A
                    // ManagedUhdStartException above carries its own decision instead.
                    return new FourKStageResult(false, 0, 0, 0, $"managed_retry_exception:{retryEx.GetType().Name}", false);
                }
                finally
                {
                    // Always close the retry watchdog attempt.
                    _captureService.CancelWatchdogAttempt(retryAttemptId);
                }
            }

            // By this point firstFrameResult holds the retry's result whenever a retry ran. Any
            // outcome other than FrameDelivered fails the stage with a reason such as
            // "first_frame_timeout".
            if (firstFrameResult.Result != CaptureService.FirstFrameWatchdogResult.FrameDelivered)
            {
                var reason = firstFrameResult.Result == CaptureService.FirstFrameWatchdogResult.ActualNot4k
                    ? FourKDeliveredFrameClassifier.ActualNotFourKReason(
                        firstFrameResult.LastFrameWidth,
                        firstFrameResult.LastFrameHeight)
                    : $"first_frame_{firstFrameResult.Result.ToString().ToLowerInvariant()}";
                // Mark failure as "breaking" so
                // the caller persists `safe_mode` for UHD negotiation failures.
                return new FourKStageResult(false, 0, 0, 0, reason, persistFailure: true);
            }

            // The first 1.5 s after the first frame are kept out of the evidence window opened
            // below.
            await Task.Delay(1500).ConfigureAwait(true);

            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, $"4k-stage-{tier}-after-warmup"))
            {
                return DeviceChangedStageResult();
            }

            _captureService.BeginFrameDeliveryEvidenceWindow();
            // The frame floor below is absolute, so this window must be long enough to reach it.
            // At a true 60 fps, 180 frames take 3 s.
            await Task.Delay(FirstFrameWatchdogMs).ConfigureAwait(true);

            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, $"4k-stage-{tier}-after-evidence"))
            {
                return DeviceChangedStageResult();
            }

            var ptsEvidence = _captureService.GetFrameDeliveryEvidence();
            var measuredFps = ptsEvidence.PtsFps;
            // Judge the evidence window on the per-tier minimum frame count
            // (180 frames for 60 fps tiers, 90 otherwise) and the shared
            // delivery-health policy. A degraded or non-4K stream fails here.
            var expectedFrames = tier >= 60 ? 180 : 90;
            // Both conditions must hold. For a 60 tier, 175 frames fail even if IsHealthy accepts
            // the measured rate.
            var verified = ptsEvidence.FrameCount >= expectedFrames &&
                SelvoNor.CoreLogic.FourKDeliveryPolicy.IsHealthy(
                    _captureService.CurrentWidth,
                    _captureService.CurrentHeight,
                    measuredFps,
                    tier);
            // The 52/27 figures appear only in the label and the pass or fail decision comes from
            // IsHealthy, e.g. "delivery_below_52fps:pts=48.3:frames=145:max_gap_ms=40.2".
            var verificationDetail = verified
                ? "verified"
                : $"delivery_below_{(tier >= 60 ? 52 : 27)}fps:" +
                  $"pts={measuredFps:F1}:" +
                  $"frames={ptsEvidence.FrameCount}:" +
                  $"max_gap_ms={ptsEvidence.MaxPtsGapMs:F1}";
            Logger.Log("Switch4k", $"★ staged verification tier={tier}: ACT={_captureService.CurrentWidth}x{_captureService.CurrentHeight} " +
                $"PTS={measuredFps:F2} frames={ptsEvidence.FrameCount} " +
                $"maxPtsGapMs={ptsEvidence.MaxPtsGapMs:F2} " +
                $"nonMonotonicPts={ptsEvidence.NonMonotonicPtsCount} healthy={verified}");
            return new FourKStageResult(verified, measuredFps, ptsEvidence.MaxPtsGapMs, ptsEvidence.FrameCount, verificationDetail, persistFailure: true);
        }
        finally
        {
            // The primary attempt is closed on every exit, including early device-changed returns
            // and rethrown exceptions.
            _captureService.CancelWatchdogAttempt(primaryAttemptId);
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
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        // The method returns before touching any state if the device changed since verification.
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, $"mark-4k{tier}-verified")) return;

        VerifiedFourKFpsTier = tier;
        // A 60 tier clears the fallback reason. A 30 tier keeps whatever reason is already set.
        FourKFallbackReason = tier >= 60
            ? "—"
            : FourKFallbackReason;
        FourKVerificationSummary = $"{L10n.L("toast/4k_switch_succeeded", _captureService.CurrentWidth, _captureService.CurrentHeight)} · {tier} FPS";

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
            // The 1.0 fps tolerance lets 59.94 match a 60 entry, and width and height must match
            // exactly.
            var displayedFormat = AvailableFormats.FirstOrDefault(candidate =>
                candidate.Width == format.Width &&
                candidate.Height == format.Height &&
                Math.Abs(candidate.MaxFrameRate - format.MaxFrameRate) < 1.0);
            if (displayedFormat != null)
            {
                // This runs later on the UI queue, so the session is re-checked inside the
                // closure. With no main window, the header is left unchanged.
                App.MainWindow?.DispatcherQueue.TryEnqueue(() =>
                {
                    if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "deferred-verified-format")) return;
                    // The flag keeps the SelectedFormat setter from restarting the live capture.
                    // The finally block resets it even if the assignment throws.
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
                        _suppressFormatRestart = false;
                    }
                });
            }
        }

        Logger.Log("Switch4k", $"★ 4K VERIFIED tier={tier} ACT={_captureService.CurrentWidth}x{_captureService.CurrentHeight}@{measuredFps:F1}");
        // Only the explicit 4K path persists the device-level preference.
        if (persistDevicePreference)
        {
            RememberVerifiedFourKPreference(device, tier, true);
        }
        // A toast failure is logged and does not undo the verified state set above.
        try { ShowToast(FourKVerificationSummary, null); }
        catch (Exception ex) { Logger.Error("Switch4k", ex, "ShowToast verified 4K"); }
    }

    private void PinVerifiedFormatSelection(MediaFormat format)
    {
        _suppressFormatRestart = true;
        try
        {
            var existing = AvailableFormats.FirstOrDefault(candidate =>
                candidate.Width == format.Width &&
                candidate.Height == format.Height);
            if (existing != null && !ReferenceEquals(existing, format))
            {
                var existingIndex = AvailableFormats.IndexOf(existing);
                // An entry of the same size (any frame rate) is replaced in place, so
                // SelectedFormat is the very instance held in the list and the list order stays
                // the same.
                AvailableFormats[existingIndex] = format;
            }
            else if (existing == null)
            {
                AvailableFormats.Add(format);
            }

            SelectedFormat = format;

            var device = SelectedVideoDevice;
            // Distinct keeps first occurrences, so the options stay in descending frame-rate
            // order. With no selected device the list is empty.
            var fpsOptions = device == null
                ? null
                : device.SupportedFormats
                    .Where(candidate => candidate.Width == format.Width && candidate.Height == format.Height)
                    .OrderByDescending(candidate => candidate.MaxFrameRate)
                    .Select(candidate => candidate.DisplayFrameRate)
                    .Distinct()
                    .ToList();
            var options = fpsOptions ?? new List<string>();
            AvailableFpsOptions = new ObservableCollection<string>(options);
            SelectedFpsOption = format.DisplayFrameRate;
        }
        finally
        {
            _suppressFormatRestart = false;
        }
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
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        // If the session already changed, the rollback touches neither UI state nor the stored
        // preference.
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-entry")) return;

        Logger.Log("Switch4k", $"★ Rollback1080pFromFailedSwitchAsync: device='{device.Name}' reason='{reason}'");
        // UI state and the forgotten preference are written before any await, so they apply even
        // if a later step returns early.
        FourKFallbackReason = reason;
        FourKVerificationSummary = L10n.L("res4k/status/rolledback");
        VerifiedFourKFpsTier = 0;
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
                // A stop failure is non-fatal here, but restart-required still escapes to the
                // caller.
                try { await StopCaptureWithTimeoutAsync(3000).ConfigureAwait(true); }
                catch (NativeRestartRequiredException) { throw; }
                catch (Exception stopEx) { Logger.Error("Switch4k", stopEx, "StopAsync during rollback (non-fatal)"); }
            }

            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-after-stop")) return;

            // Pick the best legacy 1080p format.
            var safe = PickLegacyFallback(FourKDeliveryFormats(device), 0, 0);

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
            // When the baseline policy finds a format it overwrites the selection made just above.
            // When it returns null, the PickLegacyFallback selection stays.
            ApplySafe1080pSelection(device);
            await StartCaptureWithDeviceAsync(device, null, null).ConfigureAwait(true);

            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-after-start")) return;

            // Safe mode is recorded only after the 1080p restart succeeded and the device is
            // unchanged.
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
                ShowToast(L10n.L("toast/4k_rollback_to_1080p", reason), null);
            }
            catch (Exception toastEx) { Logger.Error("Switch4k", toastEx, "ShowToast 4k_rollback_to_1080p"); }
        }
        catch (NativeRestartRequiredException)
        {
            // Restart-required is rethrown rather than reported as a manual-refresh failure.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure leaves capture in an unknown state, so the user is asked to act.
            Logger.Error("Switch4k", ex, "Rollback1080pFromFailedSwitchAsync FATAL — user may need to refresh manually");
            try
            {
                ShowToast(L10n.L("toast/4k_rollback_failed_manual_required"), null);
            }
            catch { }
        }
    }

    /// <summary>Legacy 1080p FPS safety clamp. <see cref="FpsClamp.ClampFpsToSafeBand"/> is the single SOT.</summary>
    private void ApplySafe1080pSelection(CaptureDevice device)
    {
        var sel = CaptureDeviceIdentityPolicy.Resolve(device.DevicePath, device.WinRTDeviceId, device.Id);
        var safe = GenericUvcBaselinePolicy.SelectForDevice(device.SupportedFormats, sel);
        // With no baseline, the current format and fps are left untouched.
        if (safe == null)
        {
            Logger.Log("Switch4k",
                $"No real safe baseline CAP for device='{device.Name}'; preserving current selection");
            return;
        }

        _suppressFormatRestart = true;
        try
        {
            SelectedFormat = safe;
            var clampedFps = FpsClamp.ClampFpsToSafeBand(
                safe.Width, safe.Height, safe.MaxFrameRate);
            SelectedFps = clampedFps;
            // The "0.#" format gives "60 fps" for 60 and "59.9 fps" for 59.94.
            SelectedFpsOption = $"{clampedFps:0.#} fps";
        }
        finally
        {
            _suppressFormatRestart = false;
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
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        // The check runs before any state is written, so a stale call sets no target device.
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

        // Target and signal size are set at once, but the banner turns visible only after the
        // delay and the capability check below.
        Recommend4kTargetDevice = device;
        Recommend4kSignalWidth = probedW;
        Recommend4kSignalHeight = probedH;
        // The task is fire-and-forget, so every failure must be caught inside it. Nothing awaits
        // the returned task.
        _ = Task.Run(async () =>
        {
            try
            {
                // Re-check session BEFORE the long sleep so we
                // bail out quickly if the device has changed during that
                // window, then re-check again AFTER the sleep before
                // writing UI state.
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-pre-sleep")) return;
                await Task.Delay(delayMs);
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-post-sleep")) return;
                var caps = await device.GetCapabilityDetailsAsync(
                    CaptureService.KsCapJackBufferTimeout);
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-post-caps")) return;
                // Both sides must exceed 1080p. 2560x1440 shows the banner, while 1920x1200 does
                // not because its width is not above 1920.
                if (caps.MaxSignalWidth > 1920 && caps.MaxSignalHeight > 1080)
                {
                    Logger.Log("Switch4k", $"★ Recommend4kSwitch banner ON for device='{device.Name}' (self-report={caps.MaxSignalWidth}x{caps.MaxSignalHeight}, probed={probedW}x{probedH})");
                    if (App.MainWindow?.DispatcherQueue is { } dq)
                    {
                        // The body runs on a pool thread, so the bound property is set through the
                        // UI dispatcher.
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

    public void DismissRecommend4kForever(CaptureDevice device)
    {
        Logger.Log("Switch4k", $"★ DismissRecommend4kForever: device='{device.Name}' (persisting dismissal)");
        // The dismissal is persisted before the banner hides, so the check in
        // ScheduleRecommend4kBanner skips this device on later calls.
        CaptureService.MarkUserDismissed4k(device.DevicePath, device.Name);
        IsRecommend4kBannerVisible = false;
    }

    // Hide the USB 3.0 guidance InfoBar.
    public void DismissFourKUsb3Guidance()
    {
        Logger.Log("Switch4k", "User dismissed USB 3.x guidance for this device session");
        // Nothing is persisted here, so the guidance can appear again in a later session.
        IsFourKUsb3GuidanceVisible = false;
    }
}

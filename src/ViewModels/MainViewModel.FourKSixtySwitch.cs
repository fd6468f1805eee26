/*
 * Runs an explicit 4K60 capture stage and, when 60 fps delivery is not healthy, tries an exact
 * 4K30 recovery before rolling back to 1080p. SwitchTo4k60Async picks a 60 fps candidate and a 30
 * fps baseline, holds _captureTransitionGate, and calls StartAndVerifyFourKStageAsync once per
 * tier. That method stops capture, starts a validation stream, restarts audio and highlight
 * detection, and waits for a first frame. For UHD sizes it can retry through a managed start with
 * a deadline, then measures frame delivery over a timed window. After each await, both methods
 * compare the session generation and device key taken at entry, and a changed session ends the
 * work with no further state change. PinVerifiedFormatSelection writes a verified format into the
 * displayed format list and fps options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using FirstFrameWatchdogResult = SelvoNor.Services.CaptureService.FirstFrameWatchdogResult;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>Explicit 4K60 stage; when 60 fails, exact 4K30 recovery is
    /// verified before falling back to 1080p.</summary>
    public async Task SwitchTo4k60Async(
        CaptureDevice device,
        bool userExplicitlyConfirmed = false)
    {
        ArgumentNullException.ThrowIfNull(device);

        // Taken once at entry; each later ContinueCurrentDeviceOperation compares against this
        // pair, so a device change during any await makes the method return quietly instead of
        // marking or rolling back.
        long sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        string sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
            "switch-4k60-entry"))
        {
            return;
        }

        // The 60 stage runs only when the policy accepts the current VerifiedFourKFpsTier; a
        // rejection only logs and leaves every flag and reason unchanged.
        if (!FourKDeliveryPolicy.CanRunSixtyStage(
            VerifiedFourKFpsTier, true))
        {
            Logger.Log("Switch4k",
                $"4K60 explicit stage rejected: verifiedTier={VerifiedFourKFpsTier}");
            return;
        }
        // A transition already in progress makes this call a no-op rather than queueing it behind
        // the gate.
        if (IsSwitchingTo4k)
        {
            Logger.Log("Switch4k",
                "4K60 explicit stage skipped: another 4K transition is active");
            return;
        }

        // Exact MS2130s devices take SwitchTo4kAsync with tier 60 instead of the staged ladder
        // below.
        if (IsExactMs2130s(device))
        {
            await SwitchTo4kAsync(device, userExplicitlyConfirmed, 60);
            return;
        }

        var deviceProfile = DeviceProfile.From(device.DevicePath, device.Name);
        // The device's own format list is used when it has any entries; AvailableFormats is
        // consulted only when the device reports none.
        var formatSource = device.SupportedFormats.Count > 0
            ? (IReadOnlyList<MediaFormat>)device.SupportedFormats
            : AvailableFormats;
        MediaFormat? sixty = FourKDeliveryPolicy.SelectSixtyFpsCandidate(
            formatSource,
            deviceProfile.ChipFamily);
        MediaFormat? baseline = FourKDeliveryPolicy.SelectThirtyFpsBaseline(formatSource);
        // Both formats must exist before anything is started, so a failed 60 stage always has a 30
        // fps target. When both are null, the reason reports the missing 60 candidate.
        if (sixty is null || baseline is null)
        {
            FourKFallbackReason = sixty is null
                ? "no_4k60_candidate"
                : "no_4k30_recovery_anchor";
            Logger.Log("Switch4k",
                $"4K60 explicit stage unavailable: {FourKFallbackReason}");
            return;
        }

        // The flags are set before waiting on the gate; the finally block clears IsSwitchingTo4k
        // only if this session is still current.
        IsSwitchingTo4k = true;
        HasFailed4k60AndRecovered30 = false;
        FourKVerificationSummary =
            "DEV/CAP 4K60 candidate | ACT testing | Release certified: NO";
        // Set only after WaitAsync completes, so finally releases the semaphore only when this
        // call actually holds it.
        bool transitionGateAcquired = false;
        try
        {
            await _captureTransitionGate.WaitAsync().ConfigureAwait(true);
            transitionGateAcquired = true;
            // Checked again because the gate wait can last as long as another transition runs.
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                "switch-4k60-after-transition-gate"))
            {
                return;
            }
            Logger.Log("Switch4k", $"4K60 explicit stage START device='{device.Name}'");
            var sixtyResult = await StartAndVerifyFourKStageAsync(
                device,
                sixty.Width,
                sixty.Height,
                sixty.MaxFrameRate,
                60,
                sixty.PixelFormat).ConfigureAwait(true);
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                "switch-4k60-after-stage"))
            {
                return;
            }

            // Only the healthy 60 path forwards userExplicitlyConfirmed; the 30 recovery calls
            // pass persistDevicePreference: false instead.
            if (sixtyResult.Healthy)
            {
                MarkVerifiedFourK(device, sixty, 60,
                    sixtyResult.MeasuredFps, sixtyResult.MaxPtsGapMs,
                    sixtyResult.FrameCount,
                    userExplicitlyConfirmed);
                return;
            }

            // The 60 failure reason stays in FourKFallbackReason even if the 30 recovery below
            // succeeds.
            FourKFallbackReason = sixtyResult.Reason;
            Logger.Log("Switch4k",
                $"4K60 ACT failed reason={sixtyResult.Reason}; verifying exact 4K30 recovery");
            var recoveryResult = await StartAndVerifyFourKStageAsync(
                device,
                baseline.Width,
                baseline.Height,
                baseline.MaxFrameRate,
                30,
                baseline.PixelFormat).ConfigureAwait(true);
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                "switch-4k60-after-30-restore"))
            {
                return;
            }

            // When both stages fail, the rollback reason joins both, e.g.
            // "4k60_failed:A;4k30_restore_failed:B", and safe mode is persisted.
            if (!recoveryResult.Healthy)
            {
                await Rollback1080pFromFailedSwitchAsync(
                    device,
                    $"4k60_failed:{sixtyResult.Reason};" +
                    $"4k30_restore_failed:{recoveryResult.Reason}",
                    persistSafeMode: true).ConfigureAwait(true);
                return;
            }

            // Marks that 60 was tried and 30 recovered, so the verified tier recorded here is 30
            // rather than 60.
            HasFailed4k60AndRecovered30 = true;
            MarkVerifiedFourK(device, baseline, 30,
                recoveryResult.MeasuredFps,
                recoveryResult.MaxPtsGapMs,
                recoveryResult.FrameCount,
                persistDevicePreference: false);
            FourKVerificationSummary = FourKVerificationSummary + " | " +
                L10n.L("windows/res4k/recovered_to_30");
            Logger.Log("Switch4k",
                $"4K60 ACT failed; exact 4K30 recovery VERIFIED " +
                $"PTS={recoveryResult.MeasuredFps:F2} " +
                $"maxPtsGapMs={recoveryResult.MaxPtsGapMs:F2}");
        }
        catch (NativeRestartRequiredException)
        {
            // Rethrown untouched so the generic handler below does not try a 4K30 recovery; the
            // finally block still releases the gate.
            throw;
        }
        catch (Exception ex)
        {
            Logger.Error("Switch4k", ex,
                "4K60 explicit stage exception; verifying 4K30 recovery");
            // An exception thrown after the session changed ends here without a recovery or a
            // rollback.
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                "switch-4k60-exception"))
            {
                return;
            }
            // Records only the exception type name, e.g. "4k60_exception:TimeoutException".
            FourKFallbackReason = "4k60_exception:" + ex.GetType().Name;
            // The recovery is wrapped separately so that a throw during it still ends in a 1080p
            // rollback rather than escaping.
            try
            {
                var recoveryResult = await StartAndVerifyFourKStageAsync(
                    device,
                    baseline.Width,
                    baseline.Height,
                    baseline.MaxFrameRate,
                    30,
                    baseline.PixelFormat).ConfigureAwait(true);
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
                    "switch-4k60-exception-after-30-restore"))
                {
                    return;
                }
                if (!recoveryResult.Healthy)
                {
                    await Rollback1080pFromFailedSwitchAsync(
                        device, "4k30_restore_failed:" + recoveryResult.Reason,
                        persistSafeMode: true).ConfigureAwait(true);
                    return;
                }

                HasFailed4k60AndRecovered30 = true;
                MarkVerifiedFourK(device, baseline, 30,
                    recoveryResult.MeasuredFps,
                    recoveryResult.MaxPtsGapMs,
                    recoveryResult.FrameCount,
                    persistDevicePreference: false);
                FourKVerificationSummary = FourKVerificationSummary + " | " +
                    L10n.L("windows/res4k/recovered_to_30");
            }
            catch (Exception recoveryEx)
            {
                Logger.Error("Switch4k", recoveryEx,
                    "4K30 recovery after 4K60 exception failed");
                await Rollback1080pFromFailedSwitchAsync(
                    device, "4k30_restore_exception:" + recoveryEx.GetType().Name,
                    persistSafeMode: true).ConfigureAwait(true);
            }
        }
        finally
        {
            // Runs on every exit, including the early returns and the rethrown
            // NativeRestartRequiredException.
            if (transitionGateAcquired)
                _captureTransitionGate.Release();
            // A stale operation leaves the flag alone, so it cannot clear a transition that
            // belongs to a newer session.
            if (IsCurrentDeviceSession(sessionGeneration, sessionDeviceKey))
            {
                IsSwitchingTo4k = false;
            }
        }
    }

    /// <summary>
    /// Races the managed start against ManagedUhdStartDeadline. If the start finishes first, it is
    /// awaited so its exception surfaces here. Otherwise the start keeps running unobserved and the
    /// caller receives NativeRestartRequiredException.
    /// </summary>
    private async Task StartManagedUhdWithDeadlineAsync(
        CaptureDevice device,
        int     width,
        int     height,
        double  fps,
        string? preferredPixelFormat)
    {
        var startTask = _captureService.StartManagedFallbackAsync(
            device, width, height, fps, preferredPixelFormat);
        var deadlineTask = Task.Delay(ManagedUhdStartDeadline);
        var completed = await Task.WhenAny(startTask, deadlineTask).ConfigureAwait(true);
        if (ReferenceEquals(completed, startTask))
        {
            // Awaiting the finished task rethrows any fault it had, such as
            // ManagedUhdStartException, to the retry handler.
            await startTask.ConfigureAwait(true);
            return;
        }
        // NotOnRanToCompletion combined with NotOnCanceled leaves only the faulted case, so a late
        // failure is logged; a late success or cancellation does nothing.
        _ = startTask.ContinueWith(
            static completedTask => Logger.Error(
                "Switch4k",
                completedTask.Exception,
                "managed UHD start faulted after the process-restart deadline"),
            CancellationToken.None,
            TaskContinuationOptions.NotOnRanToCompletion |
            TaskContinuationOptions.NotOnCanceled |
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        throw new NativeRestartRequiredException(
            "managed UHD frame-reader start", ManagedUhdStartDeadline);
    }

    /// <summary>Start one exact stage and classify its delivery.  4K30 recovery
    /// and 4K60 promotion share this ladder so neither path invents passes.</summary>
    private async Task<FourKStageResult> StartAndVerifyFourKStageAsync(
        CaptureDevice device,
        int width,
        int height,
        double fps,
        int tier,
        string? preferredPixelFormat = null)
    {
        // This method takes its own session snapshot, so it stays correct when called from the
        // exception path of SwitchTo4k60Async.
        long sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        string sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        // Session changes return a failed result with reason "capture_or_switch_session_changed"
        // and PersistSafeMode unset; they do not throw.
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
            $"4k-stage-{tier}-entry"))
            return new FourKStageResult(false, 0, 0, 0, "capture_or_switch_session_changed");
        // The watchdog attempt is cancelled in the outer finally on every exit, including early
        // returns and exceptions.
        Guid primaryAttemptId = _captureService.BeginWatchdogAttempt();
        try
        {
        Logger.Log("Switch4k",
            $"→ staged start {width}x{height}@{fps:F0} tier={tier} primaryAttemptId={primaryAttemptId}");

        if (_captureService.IsCapturing)
        {
            // An existing capture is stopped with a 3000 ms timeout before the exact stage starts.
            await StopCaptureWithTimeoutAsync(3000).ConfigureAwait(true);
        }
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
            $"4k-stage-{tier}-after-stop"))
            return new FourKStageResult(false, 0, 0, 0, "capture_or_switch_session_changed");
        // 4K is an independent stage.  Never repeat the ordinary
        // first chain.
        await _captureService.StartFourKValidationAsync(
            device, width, height, fps, preferredPixelFormat).ConfigureAwait(true);
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
            $"4k-stage-{tier}-after-start"))
            return new FourKStageResult(false, 0, 0, 0, "capture_or_switch_session_changed");

        // Audio failures do not fail the stage, but a native restart request still propagates.
        try
        {
            await SetupCaptureCardAudioPipelineAsync(device, $"Switch4k{tier}").ConfigureAwait(true);
        }
        catch (NativeRestartRequiredException)
        {
            throw;
        }
        catch (Exception ex)
        { Logger.Error("Switch4k", ex, "audio pipeline restart (non-fatal)"); }

        // Highlight detection is restarted only when enabled, and its failure is only logged.
        if (IsHighlightDetectionEnabled)
        {
            try { _highlightDetection.Start(); }
            catch (Exception hdEx) { Logger.Error("Switch4k", hdEx, "highlight restart (non-fatal)"); }
        }

        var firstFrame = await _captureService.Watch4kFirstFrameAsync(primaryAttemptId)
            .ConfigureAwait(true);
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
            $"4k-stage-{tier}-after-first-frame"))
            return new FourKStageResult(false, 0, 0, 0, "capture_or_switch_session_changed");
        // The managed retry runs only for a Timeout or ActualNot4k result on sizes above 1920x1080
        // in both dimensions. For example, 3840x2160 qualifies, while a 1920x1080 request goes
        // straight to the failure check below.
        if ((firstFrame.Result == FirstFrameWatchdogResult.Timeout ||
                firstFrame.Result == FirstFrameWatchdogResult.ActualNot4k) &&
            width > 1920 && height > 1080)
        {
            Logger.Log("Switch4k",
                firstFrame.Result == FirstFrameWatchdogResult.ActualNot4k
                    ? $"★ NativeCore delivered {firstFrame.LastFrameWidth}x" +
                      $"{firstFrame.LastFrameHeight} for UHD stage; retrying exact stage through managed MediaCapture"
                    : "★ NativeCore UHD stage timed out after mode change; retrying exact stage through managed MediaCapture");
            // The retry gets its own attempt id so its first-frame watch is separate from the
            // primary attempt; this id is cancelled in the inner finally.
            Guid retryAttemptId = _captureService.BeginWatchdogAttempt();
            try
            {
                await StartManagedUhdWithDeadlineAsync(
                    device, width, height, fps, preferredPixelFormat).ConfigureAwait(true);
                // A device change here throws FourKDeviceChangedException, which is rethrown below
                // rather than turned into a failed result.
                ThrowIfFourKSwitchDeviceChanged(device, $"tier-{tier}-managed-retry");
                try
                {
                    await SetupCaptureCardAudioPipelineAsync(
                        device, $"Switch4k{tier}Managed").ConfigureAwait(true);
                }
                catch (NativeRestartRequiredException)
                {
                    throw;
                }
                catch (Exception audioEx)
                { Logger.Error("Switch4k", audioEx, "managed UHD audio restart (non-fatal)"); }

                firstFrame = await _captureService.Watch4kFirstFrameAsync(retryAttemptId)
                    .ConfigureAwait(true);
                ThrowIfFourKSwitchDeviceChanged(device, $"tier-{tier}-managed-first-frame");
                Logger.Log("Switch4k",
                    $"★ managed UHD retry result={firstFrame.Result} " +
                    $"delivered={firstFrame.LastFrameWidth}x{firstFrame.LastFrameHeight}");
            }
            catch (FourKDeviceChangedException)
            { throw; }
            catch (NativeRestartRequiredException)
            { throw; }
            catch (ManagedUhdStartException retryEx)
            {
                // The exception's own reason and PersistSafeMode flow into the result. A generic
                // exception below yields "managed_retry_exception:<type>" with PersistSafeMode
                // false.
                Logger.Error("Switch4k", retryEx,
                    $"managed UHD retry failed reason='{retryEx.Reason}' (will rollback)");
                return new FourKStageResult(
                    false, 0, 0, 0, retryEx.Reason, retryEx.PersistSafeMode);
            }
            catch (Exception retryEx)
            {
                Logger.Error("Switch4k", retryEx, "managed UHD retry failed (will rollback)");
                return new FourKStageResult(
                    false, 0, 0, 0, "managed_retry_exception:" + retryEx.GetType().Name, false);
            }
            finally
            {
                _captureService.CancelWatchdogAttempt(retryAttemptId);
            }
        }

        // Any result other than Success, including one left after the managed retry,
        // fails the stage with PersistSafeMode set.
        if (firstFrame.Result != FirstFrameWatchdogResult.Success)
        {
            // ActualNot4k takes its reason from the delivered size. Other results become, e.g.,
            // "first_frame_timeout" for Timeout.
            string firstFrameReason = firstFrame.Result == FirstFrameWatchdogResult.ActualNot4k
                ? FourKDeliveredFrameClassifier.ActualNotFourKReason(
                    firstFrame.LastFrameWidth, firstFrame.LastFrameHeight)
                : "first_frame_" + firstFrame.Result.ToString().ToLowerInvariant();
            return new FourKStageResult(
                false, 0, 0, 0, firstFrameReason,
                PersistSafeMode: true);
        }

        // A 1500 ms warm-up passes before the evidence window opens, so startup frames are not
        // counted toward delivery.
        await Task.Delay(1500).ConfigureAwait(true);
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
            $"4k-stage-{tier}-after-warmup"))
            return new FourKStageResult(false, 0, 0, 0, "capture_or_switch_session_changed");
        // The window opens here and is read after FirstFrameWatchdogMs, so frame count and PTS
        // rate cover only that interval.
        _captureService.BeginFrameDeliveryEvidenceWindow();
        await Task.Delay(FirstFrameWatchdogMs).ConfigureAwait(true);
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey,
            $"4k-stage-{tier}-after-evidence"))
            return new FourKStageResult(false, 0, 0, 0, "capture_or_switch_session_changed");
        var deliveryEvidence = _captureService.GetFrameDeliveryEvidence();
        double pts          = deliveryEvidence.PtsFps;
        // Tiers of 60 and above need 180 frames in the window, and lower tiers need 90. The frame
        // count must also pass IsHealthy, which checks the current size against the PTS rate.
        int minFrames       = tier >= 60
            ? 180
            : 90;
        bool healthy =
            deliveryEvidence.FrameCount >= minFrames &&
            FourKDeliveryPolicy.IsHealthy(
                _captureService.CurrentWidth,
                _captureService.CurrentHeight,
                pts,
                tier);
        // The 52 and 27 in the text are only labels; the threshold itself comes from IsHealthy.
        // For example, tier 60 with pts 48.3, 150 frames and a 40 ms gap gives
        // "delivery_below_52fps:pts=48.3:frames=150:max_gap_ms=40.0".
        string deliveryReason = !healthy
            ? $"delivery_below_{(tier >= 60 ? 52 : 27)}fps:" +
              $"pts={pts:F1}:frames={deliveryEvidence.FrameCount}:" +
              $"max_gap_ms={deliveryEvidence.MaxPtsGapMs:F1}"
            : "verified";

        Logger.Log("Switch4k",
            $"★ staged verification tier={tier}: ACT={_captureService.CurrentWidth}x{_captureService.CurrentHeight} " +
            $"PTS={pts:F2} frames={deliveryEvidence.FrameCount} " +
            $"maxPtsGapMs={deliveryEvidence.MaxPtsGapMs:F2} " +
            $"nonMonotonicPts={deliveryEvidence.NonMonotonicPtsCount} healthy={healthy}");
        // Every measured stage, healthy or not, returns PersistSafeMode true; only the early
        // session-change returns leave it unset.
        return new FourKStageResult(
            healthy,
            pts,
            deliveryEvidence.MaxPtsGapMs,
            deliveryEvidence.FrameCount,
            deliveryReason,
            true);
        }
        finally
        {
            _captureService.CancelWatchdogAttempt(primaryAttemptId);
        }
    }

    /// <summary>The ACT-verified format becomes the displayed selection. FormatSwitched
    /// projection must not restart a lower rebind candidate after success.</summary>
    private void PinVerifiedFormatSelection(MediaFormat format)
    {
        // Held true for the whole update and reset in finally, even if one of the assignments
        // below throws.
        _suppressFormatRestart = true;
        try
        {
            // The match uses width and height only, so a displayed 3840x2160 entry of any frame
            // rate is replaced in place by the verified format object. When no entry matches, the
            // format is appended instead.
            var displayed = AvailableFormats.FirstOrDefault(candidate =>
                candidate.Width == format.Width &&
                candidate.Height == format.Height);
            if (displayed is not null && !ReferenceEquals(displayed, format))
            {
                int index = AvailableFormats.IndexOf(displayed);
                AvailableFormats[index] = format;
            }
            else if (displayed is null)
            {
                AvailableFormats.Add(format);
            }
            SelectedFormat = format;
            List<string>? supportedForResolution;
            if (SelectedVideoDevice == null)
            {
                supportedForResolution = null;
            }
            else
            {
                // The fps choices come from the selected device's formats at the same resolution,
                // highest MaxFrameRate first, with repeated display strings removed; with no
                // selected device the list is empty.
                supportedForResolution = SelectedVideoDevice.SupportedFormats
                    .Where(candidate => candidate.Width == format.Width &&
                        candidate.Height == format.Height)
                    .OrderByDescending(candidate => candidate.MaxFrameRate)
                    .Select(candidate => candidate.DisplayFrameRate)
                    .Distinct()
                    .ToList();
            }
            if (supportedForResolution == null) { supportedForResolution = new List<string>(); }
            AvailableFpsOptions = new ObservableCollection<string>(supportedForResolution);
            // The verified format's rate is selected even if it is missing from the option list
            // built above.
            SelectedFpsOption = format.DisplayFrameRate;
        }
        finally
        {
            _suppressFormatRestart = false;
        }
    }
}

/*
 * Opens the primary MediaCapture either through a matched frame source group or through a device
 * id, and runs a polling watchdog that waits for a fresh 4K frame after a start attempt. Both open
 * paths try two sharing modes in an order set by the requested size. Each holds an owner lease
 * only around initialization, checks the capture session around each awaited step, then hands off
 * to FinalizeMCAsync, stopping capture before the next mode. Unexpected exceptions are recorded,
 * and if no mode succeeds the first one is rethrown as a non-retryable ManagedUhdStartException,
 * while cancellation, native restart and existing ManagedUhdStartException pass through. The
 * watchdog reads the shared active attempt under a lock and ends as Success, Cancelled, Stale,
 * ActualNot4k or Timeout.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using Sentry;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;

namespace SelvoNor.Services;

/// <summary>
/// Service de capture vidéo basé sur MediaCapture (WinRT).
/// </summary>
public sealed partial class CaptureService : IDisposable
{
    /// <summary>
    /// Returns true as soon as one sharing mode initializes and FinalizeMCAsync succeeds. It
    /// returns false when the device matches no group or several, or when every mode finalizes
    /// without success and without throwing.
    /// </summary>
    private async Task<bool> TryMCWithSourceGroupAsync(
        SelvoNor.Models.CaptureDevice device,
        int w,
        int h,
        double fps,
        string preferredPixelFormat,
        CaptureSessionSnapshot captureSession)
    {
        try
        {
            // Enumeration sits inside the outer try, so a failure here is logged and wrapped by
            // the last catch.
            var sourceGroups = (await MediaFrameSourceGroup.FindAllAsync()).ToList();
            EnsureCaptureSessionCurrent(captureSession, "media_capture_group_enumeration");
            // Only groups whose match result equals CaptureDeviceMatchResult.Match by ordinal
            // comparison are kept, so any other result is excluded.
            var selectedGroups = sourceGroups.Where(group => string.Equals(
                EvaluateCaptureDeviceMatch(device, group).Result,
                CaptureDeviceMatchResult.Match,
                StringComparison.Ordinal)).ToList();
            // Zero matches and two or more matches are both refused with false rather than an
            // exception, so an ambiguous name never picks one group arbitrarily.
            if (selectedGroups.Count != 1)
            {
                Logger.Log("Capture", $"MC SourceGroup name fallback refused: device='{device.Name}' " +
                                      $"matchCount={selectedGroups.Count}");
                return false;
            }

            var selectedGroup = selectedGroups[0];
            // A request above 1920 in width or 1080 in height tries exclusive control first. For
            // example, 3840x2160 and 2560x1080 start with ExclusiveControl, while 1920x1080 starts
            // with SharedReadOnly.
            var sharingModes = w > 1920 || h > 1080
                ? new[] { MediaCaptureSharingMode.ExclusiveControl, MediaCaptureSharingMode.SharedReadOnly }
                : new[] { MediaCaptureSharingMode.SharedReadOnly, MediaCaptureSharingMode.ExclusiveControl };
            // Only the first failure is kept. Later modes are still tried, and a later success
            // discards it.
            Exception? uhdLastError = null;

            foreach (var sharingMode in sharingModes)
            {
                try
                {
                    Logger.Log("Capture", $"MC: SourceGroup={selectedGroup.DisplayName}, Sharing={sharingMode}");

                    // The lease is disposed when the using block ends, so FinalizeMCAsync runs
                    // after the lease has been released.
                    using (var primaryOwnerLease = _mediaCaptureOwnerDomain.AcquireOwnerLease(
                        ManagedMediaCaptureOwnerLeaseKind.PrimaryInitialize,
                        "primary MediaCapture SourceGroup start operation"))
                    {
                        EnsureCaptureSessionCurrent(captureSession, "media_capture_group_before_owner");
                        // MemoryPreference.Cpu asks MediaCapture to deliver frames in system
                        // memory rather than GPU memory.
                        await CreatePrimaryMediaCaptureOwner().InitializeAsync(new MediaCaptureInitializationSettings
                        {
                            SourceGroup = selectedGroup,
                            SharingMode = sharingMode,
                            StreamingCaptureMode = StreamingCaptureMode.Video,
                            MemoryPreference = MediaCaptureMemoryPreference.Cpu
                        });
                        EnsureCaptureSessionCurrent(captureSession, "media_capture_group_initialize");
                    }

                    if (await FinalizeMCAsync(w, h, fps, preferredPixelFormat, captureSession))
                    {
                        return true;
                    }

                    // Finalize returned false without throwing: check the session, then stop
                    // capture so the next sharing mode starts from a stopped state.
                    EnsureCaptureSessionCurrent(captureSession, "media_capture_group_finalize");
                    await StopMediaCaptureAsync(true);
                }
                catch (NativeRestartRequiredException)
                {
                    // A native restart request propagates without stopping capture here.
                    throw;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation and an already-classified start failure stop capture first,
                    // then propagate unchanged.
                    await StopMediaCaptureAsync(true);
                    throw;
                }
                catch (ManagedUhdStartException)
                {
                    await StopMediaCaptureAsync(true);
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other error counts as a failed mode; capture is stopped and the loop
                    // moves on.
                    uhdLastError ??= ex;
                    Logger.Log("Capture", $"MC SourceGroup failed ({sharingMode}): {ex.Message}");
                    RecordDiagnosticBackendFailure("MediaCapture.source_group", error: ex);
                    // An error from the Sentry call is swallowed so reporting cannot replace the
                    // original error.
                    try { SentrySdk.CaptureException(ex); } catch { }
                    await StopMediaCaptureAsync(true);
                }
            }

            // Throws only if some mode threw and none succeeded. If every mode only returned
            // false, the method returns false.
            if (uhdLastError != null)
            {
                throw new ManagedUhdStartException(
                    "managed_uhd_backend_exception",
                    attemptRetryable: false,
                    "The managed UHD SourceGroup backend failed unexpectedly.",
                    uhdLastError);
            }

            return false;
        }
        catch (OperationCanceledException)
        {
            // These rethrows keep the inner loop's exceptions, including its own
            // ManagedUhdStartException, from being wrapped a second time below.
            throw;
        }
        catch (NativeRestartRequiredException)
        {
            throw;
        }
        catch (ManagedUhdStartException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Anything else, such as an enumeration or matching error, becomes a non-retryable
            // start exception.
            Logger.Log("Capture", $"MC SourceGroup enumeration failed: {ex.Message}");
            RecordDiagnosticBackendFailure("MediaCapture.enumeration", error: ex);
            try { SentrySdk.CaptureException(ex); } catch { }
            throw new ManagedUhdStartException(
                "managed_uhd_backend_exception",
                attemptRetryable: false,
                "The managed UHD SourceGroup enumeration failed unexpectedly.",
                ex);
        }
    }

    /// <summary>
    /// Same sharing-mode loop and exception rules as TryMCWithSourceGroupAsync, but it opens by
    /// VideoDeviceId with no group matching, so it never returns false for an ambiguous match.
    /// </summary>
    private async Task<bool> TryMCWithDeviceIdAsync(
        string deviceId,
        int w,
        int h,
        double fps,
        string preferredPixelFormat,
        CaptureSessionSnapshot captureSession)
    {
        var sharingModes = w > 1920 || h > 1080
            ? new[] { MediaCaptureSharingMode.ExclusiveControl, MediaCaptureSharingMode.SharedReadOnly }
            : new[] { MediaCaptureSharingMode.SharedReadOnly, MediaCaptureSharingMode.ExclusiveControl };
        Exception? uhdLastError = null;

        foreach (var sharingMode in sharingModes)
        {
            try
            {
                // The log keeps at most the first 50 characters of the id and always appends
                // "...", even when the id is shorter.
                Logger.Log("Capture", $"MC: DeviceId={deviceId.Substring(0, Math.Min(50, deviceId.Length))}... Sharing={sharingMode}");

                using (var primaryOwnerLease = _mediaCaptureOwnerDomain.AcquireOwnerLease(
                    ManagedMediaCaptureOwnerLeaseKind.PrimaryInitialize,
                    "primary MediaCapture device start operation"))
                {
                    EnsureCaptureSessionCurrent(captureSession, "media_capture_device_before_owner");
                    await CreatePrimaryMediaCaptureOwner().InitializeAsync(new MediaCaptureInitializationSettings
                    {
                        VideoDeviceId = deviceId,
                        StreamingCaptureMode = StreamingCaptureMode.Video,
                        SharingMode = sharingMode,
                        MemoryPreference = MediaCaptureMemoryPreference.Cpu
                    });
                    EnsureCaptureSessionCurrent(captureSession, "media_capture_device_initialize");
                }

                if (await FinalizeMCAsync(w, h, fps, preferredPixelFormat, captureSession))
                {
                    return true;
                }

                EnsureCaptureSessionCurrent(captureSession, "media_capture_device_finalize");
                await StopMediaCaptureAsync(true);
            }
            catch (NativeRestartRequiredException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                await StopMediaCaptureAsync(true);
                throw;
            }
            catch (ManagedUhdStartException)
            {
                await StopMediaCaptureAsync(true);
                throw;
            }
            catch (Exception ex)
            {
                uhdLastError ??= ex;
                Logger.Log("Capture", $"MC DeviceId failed ({sharingMode}): {ex.Message}");
                RecordDiagnosticBackendFailure("MediaCapture.device", error: ex);
                try { SentrySdk.CaptureException(ex); } catch { }
                await StopMediaCaptureAsync(true);
            }
        }

        if (uhdLastError != null)
        {
            throw new ManagedUhdStartException(
                "managed_uhd_backend_exception",
                attemptRetryable: false,
                "The managed UHD DeviceId backend failed unexpectedly.",
                uhdLastError);
        }

        return false;
    }

    /// <summary>
    /// Polls every 200 ms until the active attempt delivers a fresh 4K frame. It also stops when
    /// the attempt is cancelled, replaced or times out.
    /// </summary>
    private async Task<FirstFrameWatchdogOutcome> Watch4kFirstFrameOrFallbackAsync(
        Guid attemptId,
        int? timeoutMsOverride,
        CancellationToken ct)
    {
        if (attemptId == Guid.Empty) throw new ArgumentException("attemptId must not be Guid.Empty", nameof(attemptId));
        var sw = Stopwatch.StartNew();
        // With no override, the timeout comes from the app setting and defaults to 8000 ms.
        var timeoutMs = timeoutMsOverride ?? AppSettings.Instance.Get<int>(
            "v1_1_first_frame_watchdog_ms",
            8000);
        // Integer division sets the number of polls: 8000 gives 40 and 8100 also gives 40. A
        // timeout under 200 gives 0, so the loop is skipped and the result is an immediate
        // Timeout.
        var pollLimit = timeoutMs / 200;

        Logger.Log("Watchdog", $"★ Watch4kFirstFrame ARM attemptId={attemptId} timeout={timeoutMs}ms");
        // Holds the size of the last frame that was not Missing, which separates ActualNot4k from
        // Timeout after the loop.
        int lastDeliveredW = 0, lastDeliveredH = 0;
        int pollCount = 0;
        while (pollCount < pollLimit)
        {
            // Cancellation is checked only at the top of each poll. The delay below ignores the
            // token, so a cancel is noticed up to about 200 ms late.
            if (ct.IsCancellationRequested)
            {
                sw.Stop();
                // Cancelled, Success, ActualNot4k and Timeout each complete the attempt; Stale
                // does not.
                CompleteWatchdogAttempt(attemptId);
                Logger.Log("Watchdog", $"★ Watch4kFirstFrame CANCELLED attemptId={attemptId} after {sw.ElapsedMilliseconds}ms (poll #{pollCount})");
                return new FirstFrameWatchdogOutcome(FirstFrameWatchdogResult.Cancelled, attemptId, sw.ElapsedMilliseconds);
            }

            // Staleness guard: 把 snapshot + Equals 合并到至少 `lock` 独占覆盖整个序列。
            WatchdogAttemptState? liveAttempt;
            // Both reads of _activeWatchdogAttempt happen under one lock, so the id check and the
            // returned state refer to the same object.
            lock (_watchdogAttemptLock)
            {
                var snapshot = _activeWatchdogAttempt;
                liveAttempt = (snapshot is not null && snapshot.AttemptId == attemptId)
                    ? _activeWatchdogAttempt
                    : null;
            }
            // Another attempt replaced this one or the slot was cleared. The watchdog leaves
            // without completing, so the newer attempt is left alone.
            if (liveAttempt is null)
            {
                sw.Stop();
                Logger.Log("Watchdog", $"★ Watch4kFirstFrame STALE attemptId={attemptId} " +
                    $"after {sw.ElapsedMilliseconds}ms (poll #{pollCount})");
                return new FirstFrameWatchdogOutcome(
                    FirstFrameWatchdogResult.Stale,
                    attemptId,
                    sw.ElapsedMilliseconds);
            }

            var obs = GetDeliveredFrameObservation();
            // Frames are classified against the baseline stored when the attempt was armed, so a
            // frame from before the attempt is not counted as fresh.
            var liveClassification = FourKDeliveredFrameClassifier.ClassifyForAttempt(obs, liveAttempt.Baseline);
            // Any delivered frame, even one that is not 4K, updates the last seen size.
            if (liveClassification != DeliveredFrameAttemptClassification.Missing)
            {
                lastDeliveredW = obs.Width;
                lastDeliveredH = obs.Height;
                if (liveClassification == DeliveredFrameAttemptClassification.Fresh4k)
                {
                    sw.Stop();
                    CompleteWatchdogAttempt(attemptId);
                    Logger.Log("Watchdog", $"★ Watch4kFirstFrame SUCCESS attemptId={attemptId} " +
                        $"delivered={obs.Width}x{obs.Height} " +
                        $"after {sw.ElapsedMilliseconds}ms (poll #{pollCount})");
                    return new FirstFrameWatchdogOutcome(
                        FirstFrameWatchdogResult.Success,
                        attemptId,
                        sw.ElapsedMilliseconds,
                        obs.Width,
                        obs.Height);
                }
            }

            await Task.Delay(200, CancellationToken.None).ConfigureAwait(false);
            pollCount++;
        }

        sw.Stop();
        CompleteWatchdogAttempt(attemptId);
        // A frame was seen but none was classified as a fresh 4K frame, so the outcome reports the
        // last delivered size.
        if (lastDeliveredW > 0 && lastDeliveredH > 0)
        {
            Logger.Log("Watchdog", $"★ Watch4kFirstFrame ACTUAL_NOT_4K attemptId={attemptId} " +
                $"lastDelivered={lastDeliveredW}x{lastDeliveredH} " +
                $"after {sw.ElapsedMilliseconds}ms — caller must rollback");
            return new FirstFrameWatchdogOutcome(
                FirstFrameWatchdogResult.ActualNot4k,
                attemptId,
                sw.ElapsedMilliseconds,
                lastDeliveredW,
                lastDeliveredH);
        }

        Logger.Log("Watchdog", $"★ Watch4kFirstFrame TIMEOUT attemptId={attemptId} after {sw.ElapsedMilliseconds}ms — caller must rollback");
        return new FirstFrameWatchdogOutcome(
            FirstFrameWatchdogResult.Timeout,
            attemptId,
            sw.ElapsedMilliseconds);
    }
}

/*
 * Opens the primary MediaCapture either by device id or by a frame source group matched on display
 * name, and watches a start attempt for its first 4K frame. Each open path tries two sharing
 * modes, holding an owner lease only while the owner is created and initialized, then hands off to
 * FinalizeMCAsync; a false result or an ordinary exception stops the capture and moves on to the
 * next mode. Cancellation, NativeRestartRequiredException and ManagedUhdStartException propagate,
 * while other failures are logged and reported, and the first of them is rethrown wrapped once
 * every mode has been tried. The watchdog polls delivered-frame observations against the active
 * attempt's baseline until a fresh 4K frame arrives, the attempt is replaced, cancellation is
 * seen, or the poll budget runs out.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.CoreLogic;
using Sentry;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// Returns true on the first sharing mode that finalizes, even if an earlier mode threw;
        /// returns false only when every mode finalized false without an exception; otherwise
        /// throws a ManagedUhdStartException that wraps the first failure.
        /// </summary>
        private async Task<bool> TryMCWithDeviceIdAsync(string deviceId, int w, int h, double fps, string? preferredPixelFormat, CaptureSessionSnapshot captureSession)
        {
            // Either dimension over 1080p puts ExclusiveControl first: 3840x2160 and 2560x1080
            // both try exclusive first, while 1920x1080 tries SharedReadOnly first.
            var sharingModes = w > 1920 || h > 1080
                ? new[] { MediaCaptureSharingMode.ExclusiveControl, MediaCaptureSharingMode.SharedReadOnly }
                : new[] { MediaCaptureSharingMode.SharedReadOnly, MediaCaptureSharingMode.ExclusiveControl };
            // Only the first exception is kept for the final wrap; later ones reach the log and
            // the diagnostics but are not surfaced to the caller.
            Exception? firstFailure = null;

            foreach (var sharingMode in sharingModes)
            {
                try
                {
                    // Math.Min keeps Substring in range for ids shorter than 50 characters.
                    Logger.Log("Capture", $"MC: DeviceId={deviceId.Substring(0, Math.Min(50, deviceId.Length))}... Sharing={sharingMode}");
                    // The lease covers only owner creation and InitializeAsync, and is released
                    // before FinalizeMCAsync runs.
                    using (_mediaCaptureOwnerDomain.AcquireOwnerLease(ManagedMediaCaptureOwnerLeaseKind.PrimaryInitialize, "primary MediaCapture device start operation"))
                    {
                        EnsureCaptureSessionCurrent(captureSession, "media_capture_device_before_owner");
                        await CreatePrimaryMediaCaptureOwner().InitializeAsync(new MediaCaptureInitializationSettings
                        {
                            VideoDeviceId = deviceId,
                            StreamingCaptureMode = StreamingCaptureMode.Video,
                            SharingMode = sharingMode,
                            MemoryPreference = MediaCaptureMemoryPreference.Cpu,
                        });
                        // Checked again after the await, because the session can be superseded
                        // while initialization is in progress.
                        EnsureCaptureSessionCurrent(captureSession, "media_capture_device_initialize");
                    }

                    if (await FinalizeMCAsync(w, h, fps, preferredPixelFormat, captureSession))
                    {
                        return true;
                    }

                    EnsureCaptureSessionCurrent(captureSession, "media_capture_device_finalize");
                    // Tearing down before the loop continues means the next sharing mode
                    // initializes without this mode's capture still open.
                    await StopMediaCaptureAsync(true);
                }
                catch (NativeRestartRequiredException)
                {
                    throw;
                }
                catch (OperationCanceledException)
                {
                    // A cancelled attempt still releases the partly opened capture before the
                    // cancellation propagates.
                    await StopMediaCaptureAsync(true);
                    throw;
                }
                catch (ManagedUhdStartException)
                {
                    await StopMediaCaptureAsync(true);
                    // Rethrown as is, after teardown, so no further sharing mode is tried and it
                    // is not wrapped a second time below.
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Log("Capture", $"MC DeviceId failed ({sharingMode}): {ex.Message}");
                    RecordDiagnosticBackendFailure("MediaCapture.device", null, ex);
                    // Reporting is guarded so a failure inside Sentry cannot replace the capture
                    // failure or skip the teardown that follows.
                    try
                    {
                        SentrySdk.CaptureException(ex);
                    }
                    catch
                    {
                    }

                    await StopMediaCaptureAsync(true);
                    // ??= keeps the earliest failure; a later mode's exception does not overwrite
                    // it.
                    firstFailure ??= ex;
                }
            }

            if (firstFailure != null)
            {
                throw new ManagedUhdStartException("managed_uhd_backend_exception", false, "The managed UHD DeviceId backend failed unexpectedly.", firstFailure);
            }

            // Reached only when every mode's FinalizeMCAsync returned false and nothing threw.
            return false;
        }

        /// <summary>
        /// Same per-mode flow as the device id path, but it first enumerates frame source groups
        /// and needs exactly one whose display name matches the device name.
        /// </summary>
        private async Task<bool> TryMCWithSourceGroupAsync(CaptureDevice device, int w, int h, double fps, string? preferredPixelFormat, CaptureSessionSnapshot captureSession)
        {
            try
            {
                var groups = await MediaFrameSourceGroup.FindAllAsync();
                EnsureCaptureSessionCurrent(captureSession, "media_capture_group_enumeration");
                // Names are compared with OrdinalIgnoreCase, so groups differing only in letter
                // case count as the same match.
                var matches = groups.Where(group => string.Equals(group.DisplayName, device.Name, StringComparison.OrdinalIgnoreCase)).ToList();
                // Zero matches, or several that a name alone cannot tell apart, return false
                // without an exception, leaving the caller free to take another route.
                if (matches.Count != 1)
                {
                    Logger.Log("Capture", $"MC SourceGroup name fallback refused: device='{device.Name}' matchCount={matches.Count}");
                    return false;
                }

                var sourceGroup = matches[0];
                var sharingModes = w > 1920 || h > 1080
                    ? new[] { MediaCaptureSharingMode.ExclusiveControl, MediaCaptureSharingMode.SharedReadOnly }
                    : new[] { MediaCaptureSharingMode.SharedReadOnly, MediaCaptureSharingMode.ExclusiveControl };
                Exception? firstFailure = null;

                foreach (var sharingMode in sharingModes)
                {
                    try
                    {
                        Logger.Log("Capture", $"MC: SourceGroup={sourceGroup.DisplayName}, Sharing={sharingMode}");
                        using (_mediaCaptureOwnerDomain.AcquireOwnerLease(ManagedMediaCaptureOwnerLeaseKind.PrimaryInitialize, "primary MediaCapture SourceGroup start operation"))
                        {
                            EnsureCaptureSessionCurrent(captureSession, "media_capture_group_before_owner");
                            await CreatePrimaryMediaCaptureOwner().InitializeAsync(new MediaCaptureInitializationSettings
                            {
                                SourceGroup = sourceGroup,
                                SharingMode = sharingMode,
                                StreamingCaptureMode = StreamingCaptureMode.Video,
                                MemoryPreference = MediaCaptureMemoryPreference.Cpu,
                            });
                            EnsureCaptureSessionCurrent(captureSession, "media_capture_group_initialize");
                        }

                        if (await FinalizeMCAsync(w, h, fps, preferredPixelFormat, captureSession))
                        {
                            return true;
                        }

                        EnsureCaptureSessionCurrent(captureSession, "media_capture_group_finalize");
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
                        Logger.Log("Capture", $"MC SourceGroup failed ({sharingMode}): {ex.Message}");
                        RecordDiagnosticBackendFailure("MediaCapture.source_group", null, ex);
                        try
                        {
                            SentrySdk.CaptureException(ex);
                        }
                        catch
                        {
                        }

                        await StopMediaCaptureAsync(true);
                        firstFailure ??= ex;
                    }
                }

                if (firstFailure != null)
                {
                    throw new ManagedUhdStartException("managed_uhd_backend_exception", false, "The managed UHD SourceGroup backend failed unexpectedly.", firstFailure);
                }

                return false;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (NativeRestartRequiredException)
            {
                throw;
            }
            catch (ManagedUhdStartException)
            {
                // This also covers the exception thrown after the loop, so the catch-all below
                // does not wrap it again as an enumeration failure.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Log("Capture", "MC SourceGroup enumeration failed: " + ex.Message);
                RecordDiagnosticBackendFailure("MediaCapture.enumeration", null, ex);
                try
                {
                    SentrySdk.CaptureException(ex);
                }
                catch
                {
                }

                // Anything else escaping the per-mode handling, mainly FindAllAsync failing,
                // becomes a ManagedUhdStartException with the original as the inner exception.
                throw new ManagedUhdStartException("managed_uhd_backend_exception", false, "The managed UHD SourceGroup enumeration failed unexpectedly.", ex);
            }
        }

        /// <summary>
        /// Callers get an outcome rather than an exception for every end state except an empty
        /// attempt id; Timeout and ActualNot4k are logged as needing rollback by the caller.
        /// </summary>
        public async Task<FirstFrameWatchdogOutcome> Watch4kFirstFrameAsync(Guid attemptId, int? timeoutMsOverride = null, CancellationToken ct = default)
        {
            if (attemptId == Guid.Empty) throw new ArgumentException("attemptId must not be Guid.Empty", nameof(attemptId));
            var clock = Stopwatch.StartNew();
            // An explicit override wins, then the app setting, then the default constant.
            var timeoutMs = timeoutMsOverride ?? AppSettings.Instance.Get<int>("v1_1_first_frame_watchdog_ms", kFirstFrameWatchdogDefaultTimeoutMs);
            // Integer division sets the poll budget: a 3000 ms timeout with a 250 ms interval
            // gives 12 polls, a remainder is dropped, and a timeout shorter than one interval
            // gives zero polls and goes straight to Timeout.
            int pollsRemaining = timeoutMs / kFirstFrameWatchdogPollIntervalMs;
            Logger.Log("Watchdog", $"★ Watch4kFirstFrame ARM attemptId={attemptId} timeout={timeoutMs}ms");

            int observedWidth = 0;
            int observedHeight = 0;
            int pollCount = 0;

            // Wall time can run past the timeout, since each poll's own work is added to every
            // delay.
            while (pollCount < pollsRemaining)
            {
                // Cancellation is checked only at the top of each poll; Task.Delay is not given
                // the token, so a cancel during the delay is seen on the next pass.
                if (ct.IsCancellationRequested)
                {
                    clock.Stop();
                    CompleteWatchdogAttempt(attemptId);
                    Logger.Log("Watchdog", $"★ Watch4kFirstFrame CANCELLED attemptId={attemptId} after {clock.ElapsedMilliseconds}ms (poll #{pollCount})");
                    return new FirstFrameWatchdogOutcome(FirstFrameWatchdogResult.Cancelled, attemptId, clock.ElapsedMilliseconds, 0, 0);
                }

                WatchdogAttemptState? attempt;
                // The attempt is read under the lock and taken only if its id still matches the
                // active one.
                lock (_watchdogAttemptLock) attempt = _activeWatchdogAttempt?.AttemptId == attemptId ? _activeWatchdogAttempt : null;
                if (attempt is null)
                {
                    // A replaced attempt is not completed here, because the active attempt state
                    // now belongs to another attempt.
                    clock.Stop();
                    Logger.Log("Watchdog", $"★ Watch4kFirstFrame STALE attemptId={attemptId} after {clock.ElapsedMilliseconds}ms (poll #{pollCount})");
                    return new FirstFrameWatchdogOutcome(FirstFrameWatchdogResult.Stale, attemptId, clock.ElapsedMilliseconds, 0, 0);
                }

                var observed = GetDeliveredFrameObservation();
                var classification = FourKDeliveredFrameClassifier.ClassifyForAttempt(observed, attempt.Baseline);
                if (classification != DeliveredFrameAttemptClassification.NotForAttempt)
                {
                    observedWidth = observed.Width;
                    observedHeight = observed.Height;
                    // Only a fresh 4K frame ends the wait early; other frames for the attempt keep
                    // polling until the budget runs out.
                    if (classification == DeliveredFrameAttemptClassification.Fresh4k)
                    {
                        clock.Stop();
                        CompleteWatchdogAttempt(attemptId);
                        Logger.Log("Watchdog", $"★ Watch4kFirstFrame SUCCESS attemptId={attemptId} delivered={observed.Width}x{observed.Height} after {clock.ElapsedMilliseconds}ms (poll #{pollCount})");
                        return new FirstFrameWatchdogOutcome(FirstFrameWatchdogResult.Success, attemptId, clock.ElapsedMilliseconds, observed.Width, observed.Height);
                    }
                }

                await Task.Delay(kFirstFrameWatchdogPollIntervalMs).ConfigureAwait(false);
                pollCount++;
            }

            clock.Stop();
            CompleteWatchdogAttempt(attemptId);
            // Both exhausted-budget outcomes complete the attempt first; the last recorded size
            // tells a non-4K delivery apart from no delivery at all.
            if (observedWidth > 0 && observedHeight > 0)
            {
                Logger.Log("Watchdog", $"★ Watch4kFirstFrame ACTUAL_NOT_4K attemptId={attemptId} lastDelivered={observedWidth}x{observedHeight} after {clock.ElapsedMilliseconds}ms — caller must rollback");
                return new FirstFrameWatchdogOutcome(FirstFrameWatchdogResult.ActualNot4k, attemptId, clock.ElapsedMilliseconds, observedWidth, observedHeight);
            }

            Logger.Log("Watchdog", $"★ Watch4kFirstFrame TIMEOUT attemptId={attemptId} after {clock.ElapsedMilliseconds}ms — caller must rollback");
            return new FirstFrameWatchdogOutcome(FirstFrameWatchdogResult.Timeout, attemptId, clock.ElapsedMilliseconds, 0, 0);
        }
    }
}

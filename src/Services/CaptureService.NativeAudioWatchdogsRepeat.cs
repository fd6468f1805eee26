/*
 * Coordinates stopping the native capture core with later native or managed starts, and runs
 * delayed audio watchdogs that check native audio metrics and restart the audio path when samples
 * or render writes are missing. Stops run inside _nativeStopTransitions and the
 * generation-numbered _nativeStopCoordinator. Start gates wait up to 8 seconds for both to go idle
 * and throw NativeRestartRequiredException when they do not, or when the core reports capture
 * blocked. Each watchdog stamps itself from _audioWatchdogGeneration so only the newest one acts.
 * Recovery is admitted by _audioRecoveryGate, keyed by the session generation and device key that
 * BindNativeAudioToCurrentDeviceSession records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.CompilerServices;
using System.Text.Json; 
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Devices;
using Windows.Media.Playback;
using Windows.Media.MediaProperties;
using System.IO.Pipes;
using SelvoNor.Models;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using NAudio.CoreAudioApi;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Windows.Networking.BackgroundTransfer;
using SelvoNor.CoreLogic;
using WgcSoftwareBitmap = Windows.Graphics.Imaging.SoftwareBitmap;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// A null device yields the default identity; otherwise the identity policy resolves from
        /// the device path, the WinRT id and the plain id together.
        /// </summary>
        private static CaptureUsbIdentity IdentityOf(CaptureDevice? device) =>
            device is null ? default :
            CaptureDeviceIdentityPolicy.Resolve(device.DevicePath, device.WinRTDeviceId, device.Id);

        /// <summary>
        /// Wrapping the core stop in _nativeStopTransitions.TrackAsync keeps it visible to
        /// WaitForNativeStopTransitionsAsync and to the managed-start gate until the whole stop,
        /// including the transition wait, has finished.
        /// </summary>
        internal async Task StopNativeCoreForDeviceAsync(
            CaptureDevice? device,
            string reason,
            NativeStartLease? ownedFailedStart = null)
        {
            await _nativeStopTransitions.TrackAsync(
                () => StopNativeCoreForDeviceCoreAsync(device, reason, ownedFailedStart)).ConfigureAwait(false);
        }

        private async Task StopNativeCoreForDeviceCoreAsync(
            CaptureDevice? device,
            string reason,
            NativeStartLease? ownedFailedStart)
        {
            // The timestamp is taken before the transition gate is awaited, so the logged elapsed
            // time includes any wait for that gate as well as the native stop itself.
            var startedAt = Stopwatch.GetTimestamp();
            var deviceName = device?.Name ?? "(none)";
            // The transition is opened with requestedNextStart false because this path only stops.
            // Release runs in the finally, so a failed or faulted stop still frees the transition
            // for the next caller.
            using var transition = await BeginNativeAudioTransitionAsync(
                deviceName,
                requestedNextStart: false).ConfigureAwait(false);
            try
            {
                // The coordinator receives the native stop as a delegate and returns a lease
                // carrying a generation number. The log records whether this request started a new
                // stop (StartedNew), which lets stops be correlated with the start-gate messages.
                var lease = _nativeStopCoordinator.Request(
                    () => NativeCoreInterop.sdi_core_stop_for_device());
                Logger.Log(
                    "NativeCore",
                    $"[NativeStop] generation={lease.Generation} requested device='{deviceName}' " +
                    $"reason={reason} startedNew={lease.StartedNew}");
                try
                {
                    // Awaiting the lease's completion makes this method finish only when the
                    // native stop does. A failure is logged with its generation and rethrown, so
                    // StopNativeAfterFailedStartAsync can turn it into the restart contract.
                    await lease.Completion.ConfigureAwait(false);
                    var elapsed = Stopwatch.GetElapsedTime(startedAt).TotalMilliseconds;
                    Logger.Log(
                        "NativeCore",
                        $"[NativeStop] generation={lease.Generation} completed elapsedMs={elapsed:F0}");
                }
                catch (Exception ex)
                {
                    Logger.Error(
                        "NativeCore",
                        ex,
                        $"[NativeStop] generation={lease.Generation} failed reason={reason}");
                    throw;
                }
            }
            finally
            {
                transition.Release();
            }
        }

        /// <summary>
        /// Fire-and-forget stop. Passing the task through ObserveBackgroundFault makes sure a
        /// failed stop does not surface later as an unobserved task exception.
        /// </summary>
        private void RequestNativeStopWithoutWaiting(CaptureDevice? device, string reason)
        {
            ObserveBackgroundFault(StopNativeCoreForDeviceAsync(device, reason));
        }

        /// <summary>
        /// The continuation runs only when the task faults, synchronously, with no cancellation.
        /// Reading Exception is what marks the fault as observed. Successful or cancelled tasks
        /// need no continuation work.
        /// </summary>
        private static void ObserveBackgroundFault(Task task)
        {
            _ = task.ContinueWith(
                completed =>
                {
                    _ = completed.Exception;
                },
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted |
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Either returns true or throws; it never returns false. The generation is read before
        /// waiting, so the log and the exception name the stop that was pending when the start
        /// arrived, even if a newer one begins during the wait.
        /// </summary>
        private async Task<bool> AwaitNativeStopBeforeStartAsync(CaptureDevice device)
        {
            var generation = _nativeStopCoordinator.CurrentGeneration;
            if (IsNativeStopInProgress)
            {
                Logger.Log(
                    "NativeCore",
                    $"[NativeStop] start-gate waiting generation={generation} " +
                    $"nextDevice='{device.Name}'");
            }

            // Both idle waits run at the same time with an 8-second limit, so the gate takes about
            // 8 seconds at worst, not 16.
            if (await WaitForNativeStopTransitionsAsync(
                    TimeSpan.FromSeconds(8))
                .ConfigureAwait(false))
            {
                return true;
            }

            // On timeout the start is refused instead of falling back to a managed graph, and the
            // exception tells callers that a process restart is needed.
            Logger.Log(
                "NativeCore",
                $"[NativeStop] start-gate unavailable generation={generation}; " +
                $"device='{device.Name}' requires process restart (managed fallback suppressed)");
            throw new NativeRestartRequiredException(
                $"native stop generation {generation} did not quiesce before next start");
        }

        /// <summary>
        /// _currentNativeAudioRequiresProof is set by the general watchdog once it has seen
        /// samples. After that, startup checks use the capture-card proof watchdog without a
        /// silence notice. Before that, they use the general watchdog in startup mode.
        /// </summary>
        private void ScheduleAudioSilenceWatchdog(string? audioId)
        {
            if (_currentNativeAudioRequiresProof)
            {
                ScheduleCaptureCardAudioProofWatchdog(audioId, notifySourceSilenceAfterRecovery: false);
                return;
            }
            ScheduleAudioSilenceWatchdog(audioId, allowPersistentSilence: false);
        }

        public event EventHandler? NativeAudioSourceSilenceDetected;

        /// <summary>
        /// Interlocked.Exchange lets only the first caller fire the event until the flag is reset
        /// to 0. The reset happens on session rebind or when a watchdog sees energy. Handler
        /// exceptions are logged and swallowed so the calling watchdog keeps running.
        /// </summary>
        private void NotifyNativeSourceSilenceOnce()
        {
            if (Interlocked.Exchange(ref _nativeAudioSourceSilenceNotified, 1) != 0)
                return;
            Logger.Log("NativeCore", "source remained all-zero after recovery; notifying UI");
            try { NativeAudioSourceSilenceDetected?.Invoke(this, EventArgs.Empty); }
            catch (Exception ex) { Logger.Error("NativeCore", ex, "source silence notice failed"); }
        }

        /// <summary>
        /// Clears the once-only silence flag and snapshots the device session generation and key
        /// that recovery leases are checked against. After a rebind, leases taken under the earlier
        /// session stop being current.
        /// </summary>
        private void BindNativeAudioToCurrentDeviceSession()
        {
            Interlocked.Exchange(ref _nativeAudioSourceSilenceNotified, 0);
            _currentNativeAudioSessionGeneration = Interlocked.Read(ref _deviceSessionGeneration);
            _currentNativeAudioDeviceKey = Volatile.Read(ref _deviceSessionKey);
        }

        /// <summary>
        /// Each admission is logged with the gate's attempt count and next allowed time. The "/3"
        /// in the log line is fixed text. Callers must check IsAccepted, and an accepted lease must
        /// reach CompleteAudioRecovery, as the watchdogs do in their finally blocks.
        /// </summary>
        private AudioRecoveryLease TryBeginAudioRecovery(string source)
        {
            var generation = Interlocked.Read(ref _currentNativeAudioSessionGeneration);
            var deviceKey = Volatile.Read(ref _currentNativeAudioDeviceKey);
            var lease = _audioRecoveryGate.TryBegin(generation, deviceKey, DateTimeOffset.UtcNow);
            Logger.Log(
                "NativeCore",
                $"[CaptureAudio] recovery gate source={source} " +
                $"generation={generation} key='{deviceKey ?? "unresolved"}' " +
                $"accepted={lease.IsAccepted} reason={lease.Reason} " +
                $"attempt={lease.Attempt}/{3} " +
                $"next={lease.NextAllowedAt:O}");
            return lease;
        }

        /// <summary>
        /// The generation and key are re-read on every call. This is what makes a recovery started
        /// before a session rebind report itself as stale after one, alongside the gate's own
        /// operation-id check.
        /// </summary>
        private bool IsAudioRecoveryCurrent(AudioRecoveryLease lease)
        {
            return _audioRecoveryGate.IsCurrent(
                Interlocked.Read(ref _currentNativeAudioSessionGeneration),
                Volatile.Read(ref _currentNativeAudioDeviceKey),
                lease.OperationId);
        }

        /// <summary>
        /// Completion passes the same current generation, key and operation id, so the gate can
        /// match it to the admission made by TryBeginAudioRecovery.
        /// </summary>
        private void CompleteAudioRecovery(AudioRecoveryLease lease)
        {
            _audioRecoveryGate.Complete(
                Interlocked.Read(ref _currentNativeAudioSessionGeneration),
                Volatile.Read(ref _currentNativeAudioDeviceKey),
                lease.OperationId);
        }

        /// <summary>
        /// A nonzero blocked flag from the core turns into the restart contract.
        /// DllNotFoundException is swallowed only while _nativeCoreInitialized is false; once the
        /// core has been initialized it propagates. A missing entry point always becomes the
        /// restart exception.
        /// </summary>
        private void ThrowIfNativeCaptureBlocked()
        {
            // Only query the core when it was actually brought up. A project
            // with a missing/stale C++ DLL never initializes the engine, so
            // the ABI probe throws DllNotFoundException ("CaptureCoreBg.dll
            // could not be loaded" from every later click). On a core that
            // never started there is no native state to gate on.
            try
            {
                if (CaptureCore.cc_is_capture_blocked() != 0)
                {
                    throw new NativeRestartRequiredException(
                        "native cleanup is outstanding or quarantined");
                }
            }
            catch (DllNotFoundException) when (!_nativeCoreInitialized)
            {
                // No native engine exists yet; nothing to be blocked by.
            }
            catch (EntryPointNotFoundException)
            {
                throw new NativeRestartRequiredException(
                    "native lifecycle ABI is outdated; matching application and DLL required");
            }
        }

        /// <summary>
        /// Fast path: when both the tracked transitions and the coordinator task have already
        /// completed, a fault or cancellation in either refuses the managed start. Otherwise only
        /// the blocked flag is checked. Unlike the native start gate, the slow-path await keeps the
        /// caller's context.
        /// </summary>
        private async Task EnsureNativeStopSettledBeforeManagedStartAsync(CaptureDevice device)
        {
            var generation = _nativeStopCoordinator.CurrentGeneration;
            // Task.WhenAll over the two current tasks completes immediately when both are done. It
            // carries a fault or cancellation from either, which the IsFaulted/IsCanceled test
            // relies on.
            var wait = Task.WhenAll(
                _nativeStopTransitions.Current,
                _nativeStopCoordinator.Current);
            if (wait.IsCompleted)
            {
                if (wait.IsFaulted || wait.IsCanceled)
                {
                    Logger.Log(
                        "NativeCore",
                        $"[NativeStop] managed-start gate saw failed generation={generation}; " +
                        "process restart required (managed graph suppressed)");
                    throw new NativeRestartRequiredException(
                        $"native stop generation {generation} completed with failure");
                }
                ThrowIfNativeCaptureBlocked();
                return;
            }

            Logger.Log("NativeCore", $"[NativeStop] managed-start gate waiting generation={generation} " +
                $"device='{device.Name}'");
            // After a bounded wait that reaches idle, the core is still asked whether capture is
            // blocked, since a completed stop may leave cleanup outstanding.
            if (await WaitForNativeStopTransitionsAsync(
                    TimeSpan.FromSeconds(8)))
            {
                ThrowIfNativeCaptureBlocked();
                return;
            }

            Logger.Log(
                "NativeCore",
                $"[NativeStop] managed-start gate failed generation={generation}; " +
                "process restart required (managed graph suppressed)");
            throw new NativeRestartRequiredException(
                $"native stop generation {generation} did not quiesce before managed start");
        }

        /// <summary>
        /// Runs both idle waits concurrently with the same timeout. The result is true only if both
        /// report idle, so an idle tracker with a still-busy coordinator gives false.
        /// </summary>
        private async Task<bool> WaitForNativeStopTransitionsAsync(TimeSpan timeout)
        {
            var results = await Task.WhenAll(
                _nativeStopTransitions.WaitForIdleAsync(timeout),
                _nativeStopCoordinator.WaitForIdleAsync(timeout)).ConfigureAwait(false);
            return results[0] && results[1];
        }

        /// <summary>
        /// Throws OperationCanceledException when the lifecycle generation moved on, the device is
        /// no longer the current one by reference, or a given owner lease was superseded in the
        /// start fence. A null owner skips the fence check, and the message then shows generation
        /// 0.
        /// </summary>
        private void EnsureFailedNativeStartCurrent(
            NativeStartLease? owner,
            CaptureSessionSnapshot captureSession,
            CaptureDevice? device,
            long lifecycleGeneration,
            string stage)
        {
            EnsureCaptureSessionCurrent(captureSession, stage);
            if (lifecycleGeneration != Volatile.Read(ref _lifecycleGeneration) ||
                !ReferenceEquals(device, _currentDevice) ||
                (owner is { } capturedOwner && !_nativeStartFence.IsCurrent(capturedOwner)))
            {
                throw new OperationCanceledException(
                    $"native_start_generation_{(owner is { } observed ? observed.Generation : 0)}_superseded");
            }
        }

        /// <summary>
        /// The stop starts at once and is raced against an 8-second delay. If the delay wins, the
        /// stop keeps running detached with its fault observed, and the restart exception is thrown
        /// instead of hanging. The awaits resume on the caller's context.
        /// </summary>
        private async Task StopNativeAfterFailedStartAsync(
            CaptureDevice device,
            string reason,
            NativeStartLease? ownedFailedStart)
        {
            var stopTask = StopNativeCoreForDeviceAsync(device, reason, ownedFailedStart);
            // A failed start can be wedged in native init/start rather than
            // failing fast. Bound the wait; on timeout, observe the detached
            // stop and report the restart contract instead of hanging.
            var bound = TimeSpan.FromSeconds(8);
            if (!ReferenceEquals(await Task.WhenAny(stopTask, Task.Delay(bound)).ConfigureAwait(true), stopTask))
            {
                ObserveBackgroundFault(stopTask);
                throw new NativeRestartRequiredException(
                    $"native cleanup after failed start did not quiesce ({reason})");
            }
            try
            {
                // Awaiting the already-finished stop rethrows its fault, if any, so it can be
                // logged and converted to the restart contract.
                await stopTask.ConfigureAwait(true);
            }
            catch (Exception stopFailure)
            {
                // A cleanup fault after a failed start is surfaced as the
                // restart contract.
                Logger.Error("NativeCore", stopFailure, $"native cleanup after failed start faulted ({reason})");
                throw new NativeRestartRequiredException(
                    $"native cleanup after failed start faulted ({reason})");
            }
        }

        /// <summary>
        /// When both expected generations are supplied, the caller's admission is checked twice,
        /// once before and once after taking a watchdog generation. Without them, the watchdog is
        /// scheduled unconditionally.
        /// </summary>
        private void ScheduleAudioSilenceWatchdog(
            string? audioId,
            bool allowPersistentSilence = false,
            int? expectedRecoveryGeneration = null,
            long? expectedAudioSessionGeneration = null,
            CaptureDevice? expectedDevice = null)
        {
            if (expectedRecoveryGeneration is { } capturedGeneration &&
                expectedAudioSessionGeneration is { } capturedSession &&
                !IsAudioRecoveryCurrent(capturedGeneration, capturedSession, expectedDevice))
            {
                Logger.Log("NativeCore",
                    $"{(allowPersistentSilence ? "post-recovery" : "startup")} " +
                    $"silence verifier not scheduled: stale admission generation={capturedGeneration}");
                return;
            }

            // A post-recovery check on a source that already needs proof is handed to the
            // capture-card watchdog with the silence notice enabled.
            if (_currentNativeAudioRequiresProof && allowPersistentSilence)
            {
                ScheduleCaptureCardAudioProofWatchdog(audioId, notifySourceSilenceAfterRecovery: true);
                return;
            }

            // Incrementing the counter supersedes every earlier pending watchdog, even if this one
            // then declines to run.
            var myGeneration = Interlocked.Increment(ref _audioWatchdogGeneration);
            var myAudioSessionGeneration = CurrentAudioSessionGeneration;
            var watchdogDevice = _currentDevice;
            var watchdogKind = allowPersistentSilence ? "post-recovery" : "startup";
            // The caller's captured generation must be exactly one below the new one. For example,
            // a caller that saw 7 gets 8 and proceeds; if another watchdog was scheduled in
            // between, this one gets 9 and is dropped.
            if (expectedRecoveryGeneration is { } expectedGeneration &&
                expectedAudioSessionGeneration is { } expectedSession &&
                (myGeneration != expectedGeneration + 1 ||
                 !IsAudioRecoveryCurrent(myGeneration, expectedSession, expectedDevice)))
            {
                Logger.Log("NativeCore",
                    $"{watchdogKind} silence verifier not scheduled: session changed " +
                    $"during admission generation={expectedGeneration}");
                return;
            }

            _ = Task.Run(async () =>
            {
                try
                {
                    // After 3.2 seconds the watchdog quits if a newer one was scheduled or capture
                    // has stopped, so only the latest check acts.
                    await Task.Delay(3200).ConfigureAwait(false);
                    if (myGeneration != Volatile.Read(ref _audioWatchdogGeneration) ||
                        !IsCapturing)
                        return;

                    var hr = CaptureCore.cc_get_audio_metrics(out var metrics);
                    // Samples count as flowing only when the metrics call succeeds and both the
                    // callback count and the captured frames are positive. Seeing samples once
                    // switches later scheduling to the proof watchdog.
                    var sampleSeen = hr == 0 && metrics.CallbackCount > 0 && metrics.CapturedFrames > 0;
                    if (sampleSeen)
                        _currentNativeAudioRequiresProof = true;
                    // Energy uses the window peak RMS against the VU meter's silence threshold and
                    // also needs nonsilent frames. Render proof needs both write count and
                    // rendered frames.
                    var energySeen = metrics.MaxPeakRms >= LiveVuMeter.InputChannel1SilenceThreshold &&
                                     metrics.NonSilentFrames > 0;
                    var renderSeen = metrics.RenderWriteCount > 0 && metrics.RenderedFrames > 0;
                    var muted = AppSettings.Instance.Get("IsAudioMuted", false);

                    // Seeing energy re-arms the once-only silence notice and reports energy to the
                    // recovery gate for the current session.
                    if (energySeen)
                    {
                        Interlocked.Exchange(ref _nativeAudioSourceSilenceNotified, 0);
                        _audioRecoveryGate.ObserveEnergy(
                            Interlocked.Read(ref _currentNativeAudioSessionGeneration),
                            Volatile.Read(ref _currentNativeAudioDeviceKey));
                    }
                    AudioEndpointResolver.LogDefaultRenderAndProcessSession("proof");
                    Logger.Log(
                        "NativeCore",
                        $"[CaptureAudio] audio proof hr=0x{hr:X8} sample_seen={sampleSeen} " +
                        $"callbacks={metrics.CallbackCount} capturedFrames={metrics.CapturedFrames} " +
                        $"energy_seen={energySeen} maxRms={metrics.MaxRms:F6} " +
                        $"windowPeakRms={metrics.MaxPeakRms:F6} " +
                        $"passthrough_write={renderSeen} writes={metrics.RenderWriteCount} " +
                        $"renderedFrames={metrics.RenderedFrames} " +
                        $"format={metrics.SampleRate}Hz/{metrics.BitsPerSample}bit/{metrics.Channels}ch");
                    Logger.Log("NativeCore", $"[CaptureAudio] {ReadNativeChannelRmsEvidence()}");

                    // Samples without energy are treated as a silent source, not a broken path, so
                    // no restart happens. The UI is notified only for post-recovery checks while
                    // unmuted with passthrough enabled, which defaults to true.
                    if (sampleSeen && !energySeen)
                    {
                        if (allowPersistentSilence && !muted &&
                            AppSettings.Instance.Get("IsAudioPassthroughEnabled", true))
                        {
                            NotifyNativeSourceSilenceOnce();
                        }
                        Logger.Log(
                            "NativeCore",
                            "[CaptureAudio] audio status=source_silence_observed; samples flow, no recovery");
                        return;
                    }

                    // Muted passthrough is accepted without render writes. A mirrored endpoint
                    // gain is stored transiently only when it is nonnegative and IsMaxUnity
                    // rejects it.
                    if (sampleSeen && (renderSeen || muted))
                    {
                        var mirror = CoreAudioLevelService.GetEffectiveGain();
                        if (mirror >= 0f && !CoreAudioLevelService.IsMaxUnity(mirror))
                            AppSettings.Instance.SetTransient(
                                "CoreAudioEndpointGain", mirror);
                        Logger.Log("NativeCore",
                            muted
                                ? "[CaptureAudio] audio status=sample_energy_verified; passthrough muted"
                                : "[CaptureAudio] audio status=verified; sample energy and render write observed");
                        return;
                    }

                    // Reached when no samples arrived, or samples with energy but no render write
                    // while unmuted. The gate may refuse, for example when attempts are spent or
                    // the retry time has not come.
                    var recovery = TryBeginAudioRecovery("capture_audio_proof");
                    if (!recovery.IsAccepted)
                        return;
                    try
                    {
                        var reason = !sampleSeen ? "no_capture_samples" : "energy_without_render_write";
                        Logger.Log(
                            "NativeCore",
                            $"[CaptureAudio] audio proof recovery reason={reason} endpoint='{audioId}'");

                        // Audio is stopped, then after 500 ms the watchdog generation, the lease
                        // and the capture state are rechecked, so a superseded watchdog or a
                        // rebound session never restarts audio for the wrong device.
                        CaptureCore.cc_stop_audio();
                        await Task.Delay(500).ConfigureAwait(false);
                        if (myGeneration != Volatile.Read(ref _audioWatchdogGeneration) ||
                            !IsAudioRecoveryCurrent(recovery) ||
                            !IsCapturing)
                            return;

                        // The mute setting is read again here rather than reused, so a mute change
                        // during the wait is honored on restart.
                        var recoveryHr = CaptureCore.cc_start_audio(
                            audioId,
                            AppSettings.Instance.Get("IsAudioMuted", false) ? 1 : 0);
                        Logger.Log("NativeCore", $"[CaptureAudio] cc_start_audio recovery hr=0x{recoveryHr:X8}");

                        // On success, endpoint gain is reapplied and the result is logged after
                        // 1.8 seconds. The watchdog does not schedule another check itself, and
                        // the finally completes the lease on every exit.
                        if (recoveryHr == 0)
                        {
                            CoreAudioLevelService.ApplyEndpointGainForCurrentMode();
                            await Task.Delay(1800).ConfigureAwait(false);
                            if (!IsAudioRecoveryCurrent(recovery))
                                return;
                            var verifyHr = CaptureCore.cc_get_audio_metrics(out var verifyMetrics);
                            Logger.Log(
                                "NativeCore",
                                $"[CaptureAudio] audio proof recovery result hr=0x{verifyHr:X8} " +
                                $"callbacks={verifyMetrics.CallbackCount} capturedFrames={verifyMetrics.CapturedFrames} " +
                                $"maxRms={verifyMetrics.MaxRms:F6} writes={verifyMetrics.RenderWriteCount} " +
                                $"renderedFrames={verifyMetrics.RenderedFrames}");
                        }
                        return;
                    }
                    finally { CompleteAudioRecovery(recovery); }
                }
                catch (Exception ex)
                {
                    // The Task.Run task is discarded, so this catch is the only place watchdog
                    // exceptions are seen.
                    Logger.Error("NativeCore", ex, "ScheduleAudioSilenceWatchdog (non-fatal)");
                }
            });
        }

        /// <summary>
        /// Unlike the general watchdog, this one does no admission check and uses a fixed 0.0001
        /// threshold on MaxRms, not the window peak. It stamps a new watchdog generation that
        /// supersedes any pending watchdog, and waits 3.2 seconds before reading metrics.
        /// </summary>
        private void ScheduleCaptureCardAudioProofWatchdog(
            string? audioId,
            bool notifySourceSilenceAfterRecovery = false)
        {
            var myGeneration = Interlocked.Increment(ref _audioWatchdogGeneration);
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(3200).ConfigureAwait(false);
                    if (myGeneration != Volatile.Read(ref _audioWatchdogGeneration) || !IsCapturing)
                        return;

                    var hr = CaptureCore.cc_get_audio_metrics(out var metrics);
                    var sampleSeen = hr == 0 && metrics.CallbackCount > 0 && metrics.CapturedFrames > 0;
                    var energySeen = metrics.MaxRms >= 0.0001f &&
                                     metrics.NonSilentFrames > 0;
                    var renderSeen = metrics.RenderWriteCount > 0 && metrics.RenderedFrames > 0;
                    var muted = AppSettings.Instance.Get("IsAudioMuted", false);
                    if (energySeen)
                    {
                        Interlocked.Exchange(ref _nativeAudioSourceSilenceNotified, 0);
                        _audioRecoveryGate.ObserveEnergy(
                            Interlocked.Read(ref _currentNativeAudioSessionGeneration),
                            Volatile.Read(ref _currentNativeAudioDeviceKey));
                    }
                    AudioEndpointResolver.LogDefaultRenderAndProcessSession("proof");
                    Logger.Log(
                        "NativeCore",
                        $"[CaptureAudio] audio proof hr=0x{hr:X8} sample_seen={sampleSeen} " +
                        $"callbacks={metrics.CallbackCount} capturedFrames={metrics.CapturedFrames} " +
                        $"energy_seen={energySeen} maxRms={metrics.MaxRms:F6} " +
                        $"passthrough_write={renderSeen} writes={metrics.RenderWriteCount} " +
                        $"renderedFrames={metrics.RenderedFrames} " +
                        $"format={metrics.SampleRate}Hz/{metrics.BitsPerSample}bit/{metrics.Channels}ch");
                    Logger.Log("NativeCore", $"[CaptureAudio] {ReadNativeChannelRmsEvidence()}");

                    if (sampleSeen && !energySeen)
                    {
                        if (notifySourceSilenceAfterRecovery && !muted &&
                            AppSettings.Instance.Get("IsAudioPassthroughEnabled", true))
                        {
                            NotifyNativeSourceSilenceOnce();
                        }
                        Logger.Log(
                            "NativeCore",
                            "[CaptureAudio] audio status=source_silence_observed; samples flow, no recovery");
                        return;
                    }

                    if (sampleSeen && (renderSeen || muted))
                    {
                        // Quiet sources get a compensated passthrough gain;
                        // the recorded signal stays raw.
                        var identity = CaptureDeviceIdentityPolicy.Resolve(
                            _currentDevice?.DevicePath,
                            _currentDevice?.WinRTDeviceId,
                            _currentDevice?.Id);
                        // The policy receives the device identity, whether the user set a gain,
                        // the configured gain and the source MaxRms. The new gain is pushed only
                        // when it differs from the configured one by at least 0.001. The target,
                        // cap and soft-clip values in the log are fixed text.
                        var explicitUserGain = AppSettings.Instance.ContainsKey("PassthroughGain");
                        var configuredGain = (float)AppSettings.Instance.Get("PassthroughGain", 1d);
                        var effectiveGain = AudioGainPolicy.ResolvePassthroughGain(
                            identity, explicitUserGain, configuredGain, metrics.MaxRms);
                        if (Math.Abs(effectiveGain - configuredGain) >= 0.001f)
                        {
                            CaptureCore.cc_set_audio_gain(effectiveGain);
                            Logger.Log(
                                "NativeCore",
                                $"[CaptureAudio] quiet-source passthrough compensation " +
                                $"sourceMaxRms={metrics.MaxRms:F6} " +
                                $"configured={configuredGain:F2} effective={effectiveGain:F2} " +
                                $"targetMonitorRms={0.18f:F2} " +
                                $"autoGainCap={3f:F2} " +
                                $"softClip=tanh explicitUserGain={explicitUserGain} " +
                                "recordingGain=raw");
                        }
                        Logger.Log(
                            "NativeCore",
                            muted
                                ? "[CaptureAudio] audio status=sample_energy_verified; passthrough muted"
                                : "[CaptureAudio] audio status=verified; sample energy and render write observed");
                        return;
                    }

                    // Recovery follows the same gate, stop, 500 ms wait and staleness recheck as
                    // the general watchdog.
                    var recovery = TryBeginAudioRecovery("capture_audio_proof");
                    if (!recovery.IsAccepted)
                        return;
                    try
                    {
                        var reason = !sampleSeen ? "no_capture_samples" : "energy_without_render_write";
                        Logger.Log(
                            "NativeCore",
                            $"[CaptureAudio] audio proof recovery reason={reason} endpoint='{audioId}'");

                        CaptureCore.cc_stop_audio();
                        await Task.Delay(500).ConfigureAwait(false);
                        if (myGeneration != Volatile.Read(ref _audioWatchdogGeneration) ||
                            !IsAudioRecoveryCurrent(recovery) ||
                            !IsCapturing)
                            return;

                        // Audio always restarts muted. Gain is then clamped to 0.5–4 and volume to
                        // 0–100 percent before conversion, so a gain of 6 becomes 4 and a volume
                        // of 150 becomes 1.0. Mute is restored from the value read before
                        // recovery.
                        var recoveryHr = CaptureCore.cc_start_audio(audioId, 1);
                        Logger.Log("NativeCore", $"[CaptureAudio] cc_start_audio recovery hr=0x{recoveryHr:X8}");

                        if (recoveryHr == 0)
                        {
                            // Restarted muted; re-apply the configured gain,
                            // volume and mute state before verifying.
                            var gain = Math.Clamp(
                                (float)AppSettings.Instance.Get("PassthroughGain", 1d), 0.5f, 4f);
                            var volumePercent = Math.Clamp(
                                AppSettings.Instance.Get("PassthroughVolumePercent", 100), 0, 100);
                            CaptureCore.cc_set_audio_gain(gain);
                            CaptureCore.cc_set_audio_volume(volumePercent / 100f);
                            CaptureCore.cc_set_muted(muted ? 1 : 0);
                            await Task.Delay(1800).ConfigureAwait(false);
                            if (!IsAudioRecoveryCurrent(recovery))
                                return;
                            var verifyHr = CaptureCore.cc_get_audio_metrics(out var verifyMetrics);
                            Logger.Log(
                                "NativeCore",
                                $"[CaptureAudio] audio proof recovery result hr=0x{verifyHr:X8} " +
                                $"callbacks={verifyMetrics.CallbackCount} capturedFrames={verifyMetrics.CapturedFrames} " +
                                $"maxRms={verifyMetrics.MaxRms:F6} writes={verifyMetrics.RenderWriteCount} " +
                                $"renderedFrames={verifyMetrics.RenderedFrames}");
                        }
                        return;
                    }
                    finally { CompleteAudioRecovery(recovery); }
                }
                catch (Exception ex)
                {
                    Logger.Error("NativeCore", ex, "ScheduleCaptureCardAudioProofWatchdog (non-fatal)");
                }
            });
        }

        /// <summary>
        /// Uses a fixed eight-slot buffer. A count of zero or less, or any exception, returns an
        /// empty list with pair -1. A larger reported count is capped, so 12 channels give eight
        /// values.
        /// </summary>
        public (IReadOnlyList<double> Channels, int ActiveStereoPairStart) ReadNativeAudioChannelEvidence()
        {
            var values = new float[8];
            try
            {
                var actualChannels = CaptureCore.cc_get_audio_channel_rms(
                    values,
                    values.Length,
                    out var activePair);
                if (actualChannels <= 0)
                {
                    return (Array.Empty<double>(), -1);
                }

                var channelCount = Math.Min(actualChannels, values.Length);
                var channels = new double[channelCount];
                for (var index = 0; index < channelCount; index++)
                {
                    channels[index] = values[index];
                }

                return (channels, activePair);
            }
            catch
            {
                return (Array.Empty<double>(), -1);
            }
        }

        /// <summary>
        /// Returns null on a nonzero result, a nonpositive sample rate or channel count, or any
        /// exception. Bits per sample is passed through without a check.
        /// </summary>
        public (int SampleRate, int BitsPerSample, int Channels)? ReadNativeAudioFormatEvidence()
        {
            try
            {
                if (CaptureCore.cc_get_audio_format(
                        out var sampleRate,
                        out var bitsPerSample,
                        out var channels) != 0 ||
                    sampleRate <= 0 ||
                    channels <= 0)
                    return null;
                return (sampleRate, bitsPerSample, channels);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Channel names and the pair are printed one-based. Values [0.01, 0.02] with pair 0 give
        /// "channelRms=[ch1=0.010000,ch2=0.020000] activeStereoPair=1/2".
        /// </summary>
        private string ReadNativeChannelRmsEvidence()
        {
            var (values, activePair) = ReadNativeAudioChannelEvidence();
            if (values.Count == 0)
            {
                return "channelRms=unavailable activeStereoPair=unavailable";
            }

            var formatted = values.Select((rms, index) => $"ch{index + 1}={rms:F6}");
            return $"channelRms=[{string.Join(",", formatted)}] " +
                   $"activeStereoPair={activePair + 1}/{activePair + 2}";
        }
    }
}

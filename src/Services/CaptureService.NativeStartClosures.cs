/*
 * Holds the per-call state objects that CaptureService uses to start capture, watch it and recover
 * audio. One object reads audio samples from a Media Foundation source reader and raises them as
 * events. Others check that a native start is still current, commit it as the active session, and
 * turn native error 3 into a bounded stop-then-start audio recovery. The rest attach or detach the
 * managed frame reader and match frame source groups and formats. Many steps re-read generation
 * counters, leases or the current device before they touch shared service state, so work from a
 * replaced start or session stops without publishing anything.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Vortice.MediaFoundation;

using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Interop;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;
using WFoundation = Windows.Foundation;
using WMedia = Windows.Media;
using WMFrames = Windows.Media.Capture.Frames;

namespace SelvoNor.Services
{
    // =========================================================================
    // CaptureService — capture device, frame processing
    // =========================================================================
    public sealed partial class CaptureService : IDisposable
    {
        private sealed partial class ayj
        {
            /// <summary>
            /// Reads audio samples from audioOnlyReader until one of these happens: the session
            /// generation is no longer current, end of stream, a reboot-class error,
            /// ObjectDisposedException, or more than 30 consecutive errors. Each sample's bytes are
            /// copied into a new array and raised through MFAudioDataAvailable, tagged with
            /// audioSessionGeneration.
            /// </summary>
            internal void RunAudioReadLoop()
            {
                    Logger.Log("Capture", $"MF-Audio-Only: Reading loop started generation={audioSessionGeneration}");
                    // Stream error flags and thrown read exceptions share this counter, and only a
                    // non-null sample resets it. The check is ++consecutiveErrors > 30, so the
                    // 31st error in a row ends the loop. For example, 31 flagged errors in a row
                    // end the loop after 30 sleeps of 10 ms, about 300 ms in all.
                    int consecutiveErrors = 0;

                    // The generation is checked again on every pass, so starting a new audio
                    // session ends this loop at its next iteration.
                    while (rly.rlw.IsMFAudioSessionCurrent(audioSessionGeneration))
                    {
                        try
                        {
                            // actualStreamIndex and timestamp are not used. Only streamFlags and
                            // the sample decide what happens next.
                            IMFSample sample = audioOnlyReader.ReadSample(
                                SourceReaderIndex.FirstAudioStream,
                                SourceReaderControlFlag.None,
                                out int actualStreamIndex,
                                out SourceReaderFlag streamFlags,
                                out long timestamp);

                            // The session can be replaced while ReadSample is running. The sample
                            // is disposed here because it will not be delivered.
                            if (!rly.rlw.IsMFAudioSessionCurrent(audioSessionGeneration))
                            {
                                sample?.Dispose();
                                break;
                            }

                            // End of stream ends the loop without raising any data.
                            if ((streamFlags & SourceReaderFlag.Endofstream) != 0)
                                break;

                            // Stream error → count and retry (transient device glitch)
                            if ((streamFlags & SourceReaderFlag.Error) != 0)
                            {
                                // Flag errors use a shorter 10 ms backoff than thrown exceptions,
                                // which use 50 ms. Both count toward the same limit of 30.
                                if (++consecutiveErrors > 30)
                                    break;
                                Thread.Sleep(10);
                                continue;
                            }

                            // A read with no sample and no error or end flag is skipped. It
                            // neither counts as an error nor resets the error streak.
                            if (sample == null) continue;

                            // Successful read → reset error streak
                            consecutiveErrors = 0;

                            // Wrap all post-ReadSample work so a COM exception on a
                            // single sample never skips the Dispose() call below.
                            bool fatalAudioFormatError = false;
                            try
                            {
                                // ConvertToContiguousBuffer gives one buffer over the whole
                                // sample, so a single Lock exposes every audio byte. The using
                                // statement disposes that buffer, while the sample itself is
                                // disposed after the try.
                                using var buffer = sample.ConvertToContiguousBuffer();
                                // maxLength is not used. currentLength is the number of valid
                                // bytes, and only that many are copied.
                                buffer.Lock(out IntPtr dataPtr, out int maxLength, out int currentLength);
                                try
                                {
                                    // An empty buffer raises no event, but the sample is still
                                    // disposed below.
                                    if (currentLength > 0)
                                    {
                                        // The bytes are copied into a managed array so that
                                        // subscribers keep valid data after Unlock and
                                        // sample.Dispose release the native memory.
                                        byte[] audioData = new byte[currentLength];
                                        Marshal.Copy(dataPtr, audioData, 0, currentLength);
                                        // The generation is checked once more just before raising,
                                        // so bytes read just as a session was replaced are dropped
                                        // instead of delivered.
                                        if (rly.rlw.IsMFAudioSessionCurrent(audioSessionGeneration))
                                            rly.rlw.MFAudioDataAvailable?.Invoke(rly.rlw,
                                                new MFAudioDataEventArgs(audioData, currentLength, audioSessionGeneration));
                                    }
                                }
                                finally { buffer.Unlock(); }
                            }
                            catch (Exception fmtEx)
                            {
                                // A failure while processing one sample is swallowed, unless it
                                // needs an audio reboot and the session is still current. In that
                                // case the reboot is recorded and the loop ends after the sample
                                // is disposed. Any other processing failure drops only that sample
                                // and does not count as an error.
                                if (IsAudioRebootRequired(fmtEx) &&
                                    rly.rlw.IsMFAudioSessionCurrent(audioSessionGeneration))
                                {
                                    rly.rlw.MarkAudioRebootRequired(
                                        "audio sample buffer",
                                        fmtEx,
                                        audioSessionGeneration);
                                    fatalAudioFormatError = true;
                                }
                            }
                            // This runs after the inner try/catch, so the sample is released both
                            // on success and after a swallowed processing exception.
                            sample.Dispose();
                            if (fatalAudioFormatError) break;
                        }
                        catch (ObjectDisposedException) { break; }
                        catch (Exception ex)
                        {
                            // An exception after the session was replaced ends the loop quietly:
                            // no reboot flag and no retry.
                            if (!rly.rlw.IsMFAudioSessionCurrent(audioSessionGeneration))
                                break;
                            // Reboot-class read failures are recorded against this generation and
                            // end the loop. No retry can help them.
                            if (IsAudioRebootRequired(ex))
                            {
                                rly.rlw.MarkAudioRebootRequired(
                                    "audio sample read",
                                    ex,
                                    audioSessionGeneration);
                                break;
                            }
                            // Transient MF errors → retry
                            if (++consecutiveErrors > 30) break;
                            // Other read exceptions back off for 50 ms and retry, and count toward
                            // the same limit of 30 consecutive errors.
                            Thread.Sleep(50);
                        }
                    }

                    // Logged on every exit path, since every break leaves the while loop and
                    // reaches this line.
                    Logger.Log("Capture", $"MF-Audio-Only: Reading loop ended generation={audioSessionGeneration}");
            }
        }
        /// <summary>
        /// Carries the values of one native heartbeat (source generation and present result) to
        /// PublishHeartbeat.
        /// </summary>
        private sealed class NativeHeartbeatState
        {
            public CaptureService service;
            public ulong sourceGeneration;
            public int presentResult;
            public NativeHeartbeatState()
            {
            }
            internal void PublishHeartbeat()
            {
                    // The heartbeat is published as one new object with a single volatile
                    // reference write, so a reader sees either the old snapshot or the new one,
                    // never a mix. The timestamp is Environment.TickCount64, taken at the moment
                    // of publishing.
                    Volatile.Write(
                        ref service._nativePreviewHeartbeat,
                        new NativePreviewHeartbeat(
                            sourceGeneration,
                            Environment.TickCount64,
                            presentResult));
                    // The sequence goes up after the snapshot is written, so two heartbeats with
                    // identical fields still differ by sequence number.
                    Interlocked.Increment(ref service._nativeFrameHeartbeatSequence);
            }
        }
        /// <summary>
        /// Holds what one native start attempt must check against the service: its fence lease,
        /// session snapshot, publication context, lifecycle generation, device and requested width,
        /// height and fps. The same object also receives the native error, frame and heartbeat
        /// callbacks for that attempt.
        /// </summary>
        private sealed class NativeStartState
        {
            /// <summary>
            /// Null means there is no lease left to complete. CompleteStartLease sets it to null
            /// after completing it.
            /// </summary>
            public NativeStartLease? nativeStartLease;
            public CaptureService service;
            public CaptureSessionSnapshot captureSession;
            public CaptureStartPublicationContext publicationContext;
            public long lifecycleGeneration;
            public CaptureDevice device;
            public int width;
            public int height;
            public double fps;
            public NativeStartState()
            {
            }
            /// <summary>
            /// Completes the fence for the held lease, then clears it, so a second call does
            /// nothing.
            /// </summary>
            internal void CompleteStartLease()
            {
                if (nativeStartLease is NativeStartLease completedNativeLease)
                    service._nativeStartFence.Complete(completedNativeLease);
                nativeStartLease = null;
            }
            /// <summary>
            /// Does nothing once disposal has started. Every other code is logged, but only code 3
            /// leads to audio recovery.
            /// </summary>
            internal void OnNativeError(int code, string message)
            {
                if (Volatile.Read(ref service._disposeStarted) != 0)
                    return;

                // The code is logged as eight hex digits. For example, code 3 logs as
                // [error#0x00000003].
                Logger.Log("NativeCore", $"[error#0x{code:X8}] {message}");
                if (code == 3)
                {
                    // Snapshots the watchdog generation, the audio session generation, the device
                    // and the endpoint id at the moment of the error. RunAsync later compares
                    // these with the live values to tell whether the recovery has gone stale.
                    var recoveryState = new NativeAudioRecovery();
                    recoveryState.owner = this;
                    recoveryState.recoveryGeneration = Volatile.Read(ref service._audioWatchdogGeneration);
                    recoveryState.recoveryAudioGeneration = Interlocked.Read(ref service._audioSessionGeneration);
                    recoveryState.recoveryDevice = service._currentDevice;
                    recoveryState.recoveryAudioId = service._currentNativeAudioEndpointId;
                    // Recovery needs all of these: a current capture-card device, a non-blank
                    // native endpoint id, and native capture-card audio marked active. If any is
                    // missing, the method only logs and returns.
                    if (recoveryState.recoveryDevice == null ||
                        !recoveryState.recoveryDevice.IsCaptureCard ||
                        string.IsNullOrWhiteSpace(recoveryState.recoveryAudioId) ||
                        !service._isNativeCaptureCardAudioActive)
                    {
                        Logger.Log("NativeCore",
                            "audio recovery skipped: no active exact capture-card endpoint");
                        return;
                    }
                    // If the service refuses to open a recovery, for example because one is
                    // already running, the error is dropped here and no budget is used.
                    recoveryState.recovery = service.TryBeginAudioRecovery("native_error_3");
                    if (!recoveryState.recovery.IsAccepted) return;
                    // A start that the budget does not accept releases the recovery lease and
                    // starts nothing. Managed audio fallback is requested only when the budget is
                    // Exhausted and the recovery and all three snapshots are still current.
                    recoveryState.recoveryStart = service._nativeAudioRecoveryBudget.TryBegin();
                    if (recoveryState.recoveryStart.Result != RecoveryStartResult.Accepted)
                    {
                        if (recoveryState.recoveryStart.Result == RecoveryStartResult.Exhausted &&
                            service.IsAudioRecoveryCurrent(recoveryState.recovery) &&
                            service.IsAudioRecoveryCurrent(
                                recoveryState.recoveryGeneration,
                                recoveryState.recoveryAudioGeneration,
                                recoveryState.recoveryDevice))
                        {
                            service.RequestManagedAudioFallbackOnce(
                                "native_runtime_stall_budget_exhausted",
                                recoveryState.recoveryStart.Lease);
                        }
                        service.CompleteAudioRecovery(recoveryState.recovery);
                        return;
                    }
                    // error#3 is an acquisition/audio path failure, never
                    // capture readiness. Recover acquisition on a bounded
                    // managed task so the exact cc_stop_audio -> cc_start_audio
                    // sequence proceeds without re-entering the callback.
                    Task.Run(recoveryState.RunAsync);
                }
            }
            /// <summary>
            /// Forwards a native frame-arrival callback to the service, moving sourceGeneration to
            /// the first argument.
            /// </summary>
            internal void OnNativeFrameArrived(int w, int h, long timestamp, ulong sourceGeneration)
            {
                    service.OnNativeFrameArrivedFromNative(
                        sourceGeneration,
                        w,
                        h,
                        timestamp);
            }
            /// <summary>
            /// Forwards a native frame heartbeat to the service's heartbeat handler, including the
            /// present result.
            /// </summary>
            internal void OnNativeFrameHeartbeat(int w, int h, long timestamp, ulong sourceGeneration, int presentResult)
            {
                    service.OnNativeFrameHeartbeatFromNative(
                        sourceGeneration,
                        w,
                        h,
                        timestamp,
                        presentResult);
            }
            /// <summary>
            /// Returns only if every check passes, and throws OperationCanceledException otherwise.
            /// The checks are: restart not blocked, lease still current in the start fence, session
            /// still current, capture start published, service not disposed, lifecycle generation
            /// unchanged, and the same device still current. When expectedAudioSessionGeneration is
            /// given, the audio session generation must also match.
            /// </summary>
            internal void EnsureStartCurrent(long? expectedAudioSessionGeneration = null)
            {
                ApplicationRestartCoordinator.ThrowIfRestartBlocked(
                    "native capture transition");

                // A replacement start can advance the fence before this
                // completely prepared native call reaches its callback.
                // Re-check Core's session and generation token before
                // mutating shared backend/session/telemetry state.
                NativeStartLease? lease = nativeStartLease;
                // && stops at the first failing check, so TryPublishCaptureStart runs only after
                // the lease and session checks pass. Every check after it runs only if the publish
                // succeeds.
                if (lease is NativeStartLease currentLease &&
                    service._nativeStartFence.IsCurrent(currentLease) &&
                    service._captureSessionGate.IsCurrent(captureSession) &&
                    service.TryPublishCaptureStart(
                        captureSession,
                        publicationContext,
                        static () => { }) &&
                    !service.IsDisposed &&
                    lifecycleGeneration == Volatile.Read(ref service._lifecycleGeneration) &&
                    ReferenceEquals(device, service._currentDevice) &&
                    (!expectedAudioSessionGeneration.HasValue ||
                     expectedAudioSessionGeneration.Value
                     == service.CurrentAudioSessionGeneration))
                {
                    return;
                }
                // The message names the lease generation, or 0 when there is no lease. For
                // example, a stale lease with generation 7 throws
                // native_start_generation_7_superseded.
                long supersededGeneration = lease.HasValue ? lease.Value.Generation : 0L;
                throw new OperationCanceledException(
                    $"native_start_generation_{supersededGeneration}_superseded");
            }
            /// <summary>
            /// Present heartbeats go to the same service handler as frame heartbeats, so both feed
            /// the same heartbeat path.
            /// </summary>
            internal void OnNativePresentHeartbeat(int w, int h, long timestamp, ulong sourceGeneration, int presentResult)
            {
                    service.OnNativeFrameHeartbeatFromNative(
                        sourceGeneration,
                        w,
                        h,
                        timestamp,
                        presentResult);
            }
        }
        /// <summary>
        /// Holds the requested formats, the native source and delivery generations, and the start
        /// lease. PublishNativeStart uses them to commit a native start as the active capture
        /// session.
        /// </summary>
        private sealed class NativeStartPublication
        {
            /// <summary>
            /// Item1 and Item2 are passed to cc_start_capture_ex2 as its two frame-rate ratio
            /// arguments.
            /// </summary>
            public ValueTuple<int, int> requestedFpsRatio;
            public string requestedSubtype;
            public string requestedOutputSubtype;
            /// <summary>
            /// The source generation is used for the frame session binding, presentation admission
            /// and the context mark. The delivery generation is used for the binding and for
            /// activating the delivered frame session.
            /// </summary>
            public ulong nativeSourceGeneration;
            public long nativeDeliveryGeneration;
            public NativeStartLease startLease;
            public NativeStartState start;
            public NativeStartPublication()
            {
            }
            internal void PublishNativeStart()
            {
                // The backend, the capturing flag and the frame session binding are set before
                // admission. This way callbacks for nativeSourceGeneration find their route and
                // context once admission lets presentation through.
                start.service._activeBackend = CaptureBackend.NativeCore;
                start.service.IsCapturing = true;
                // Publish this route so every frame, C2 result, and terminal
                // notification queued for this generation has its exact
                // runtime and context.
                Volatile.Write(
                    ref start.service._nativeFrameSessionBinding,
                    new NativeFrameSessionBinding(
                        nativeSourceGeneration,
                        nativeDeliveryGeneration,
                        start.publicationContext));
                // Core may already have admitted the native callback
                // packet; this commits route activation only.
                start.service.ActivateDeliveredFrameSession(nativeDeliveryGeneration);
                // The context is committed before admission, so an admission failure below throws
                // with the route already committed.
                start.publicationContext.MarkCommitted();
                // A non-zero result throws with the lease generation and the code in hex. For
                // example, generation 4 and 0x80004005 give
                // native_start_generation_4_presentation_admission_0x80004005.
                int admitHr = CaptureCore.cc_admit_presentation_generation(
                    nativeSourceGeneration);
                if (admitHr != 0)
                {
                    throw new OperationCanceledException(
                        $"native_start_generation_{startLease.Generation}_" +
                        $"presentation_admission_0x{admitHr:X8}");
                }
                start.publicationContext.MarkNativePresentationAdmitted(
                    nativeSourceGeneration);

                // Bound only after admission succeeds. An admission failure throws before this
                // line.
                StudioSession.BindNativePrimary(start.service);

                // Query dimensions + pixel format AFTER start succeeds
                int actualW = CaptureCore.cc_get_frame_width();
                // A native width or height of 0 or less falls back to the requested value. For
                // example, if cc_get_frame_width returns 0 with a requested width of 1920,
                // CurrentWidth is 1920. CurrentFps always takes the requested fps.
                int actualH = CaptureCore.cc_get_frame_height();
                start.service.CurrentWidth  = actualW > 0 ? actualW : start.width;
                start.service.CurrentHeight = actualH > 0 ? actualH : start.height;
                start.service.CurrentFps    = start.fps;

                // The builder's capacity of 32 is passed as the buffer size. An empty result
                // becomes unavailable instead of an empty string.
                var pfSb = new StringBuilder(32);
                CaptureCore.cc_get_pixel_format(pfSb, pfSb.Capacity);
                start.service.PixelFormat = pfSb.Length > 0 ? pfSb.ToString() : "unavailable";

                var outSb = new StringBuilder(32);
                CaptureCore.cc_get_output_pixel_format(outSb, outSb.Capacity);
                start.service._negotiatedOutputSubtype =
                    outSb.Length > 0 ? outSb.ToString() : "unavailable";

                // Resets first-frame telemetry and arms first-native-frame handling for this new
                // session.
                start.service.CaptureStartedAt = DateTime.UtcNow;
                start.service._firstFrameTelemetrySent = false;
                start.service._firstNativeFrameArmed = true;

                // The negotiated backend truth names the acquisition API.
                string backendTruth = "Unknown";
                try
                {
                    // Maps the native backend code 1, 2 or 3 to a name, and any other value to
                    // Unknown. If the native library lacks this export,
                    // EntryPointNotFoundException is caught and backendTruth stays Unknown.
                    backendTruth = CaptureCore.cc_get_capture_backend() switch
                    {
                        1 => "DirectShow",
                        2 => "MediaFoundation",
                        3 => "AndroidPhone",
                        _ => "Unknown"
                    };
                }
                catch (EntryPointNotFoundException) { /* rebuild-required native */ }

                // The log line combines the format evidence with the requested ratio, the
                // operational size and rate, the input and output pixel formats, and the backend
                // name.
                CaptureFormatEvidenceSnapshot evidence = start.service.ReadCaptureFormatEvidence();
                Logger.Log("Capture", $"✓ NativeCore pipeline active — {evidence.ToLogString()} | " +
                    $"ratio={start.service._requestedFpsRatio} " +
                    $"operational={start.service.CurrentWidth}x{start.service.CurrentHeight}@{start.service.CurrentFps:F2} " +
                    $"pipeline_input={start.service.PixelFormat} " +
                    $"pipeline_output={start.service._negotiatedOutputSubtype} " +
                    $"backend={backendTruth} " +
                    "(C++ D3D11)");
                // The backend and state events are raised last, after all dimensions, formats and
                // flags are set, so subscribers see the final values.
                start.service.PublishBackendChanged(CaptureBackend.NativeCore,
                    start.publicationContext);
                start.service.PublishStateChanged(true, start.publicationContext);
            }
        }
        /// <summary>
        /// Holds the snapshots taken in OnNativeError, the recovery and budget leases, and the
        /// owning start state for one reactive audio recovery.
        /// </summary>
        private sealed class NativeAudioRecovery
        {
            public int recoveryGeneration;
            public long recoveryAudioGeneration;
            public CaptureDevice recoveryDevice;
            public string recoveryAudioId;
            public AudioRecoveryLease recovery;
            public RecoveryStart recoveryStart;
            public NativeStartState owner;
            public NativeAudioRecovery()
            {
            }
            /// <summary>
            /// Holds the native audio transition for the whole run. It stops native audio, waits
            /// 500 ms, resolves the endpoint again, starts audio again and reapplies the gain,
            /// volume and mute settings. The finally block completes the budget lease and the
            /// recovery lease on every path, including early returns.
            /// </summary>
            internal async Task RunAsync()
            {
                    using var transition = await owner.service
                        .AcquireNativeAudioTransitionAsync()
                        .ConfigureAwait(false);
                    try
                    {
                        // Staleness is checked again after the gate is acquired, because another
                        // transition may have run while this task waited for it.
                        if (!owner.service.IsAudioRecoveryCurrent(
                                recoveryGeneration,
                                recoveryAudioGeneration,
                                recoveryDevice) ||
                            recoveryDevice == null ||
                            !recoveryDevice.IsCaptureCard)
                        {
                            Logger.Log("NativeCore",
                                $"audio recovery skipped under transition gate: " +
                                $"stale generation={recoveryGeneration}");
                            return;
                        }
                        Logger.Log("NativeCore", "★ error#3 received — scheduling cc_stop_audio + cc_start_audio (reactive recovery)");
                        CaptureDevice device = recoveryDevice;
                        string audioId = recoveryAudioId;
                        // Checks a non-blank endpoint id, which the earlier staleness check under
                        // the gate does not cover.
                        if (device == null || !device.IsCaptureCard ||
                            string.IsNullOrWhiteSpace(audioId))
                        {
                            Logger.Log("NativeCore",
                                "audio recovery skipped: no resolved capture-card endpoint in flight");
                            return;
                        }
                        if (!owner.service.IsAudioRecoveryCurrent(recovery))
                        {
                            return;
                        }
                        // The stop runs through the held transition, so no other native audio
                        // transition can run between this stop and the start below.
                        await owner.service.StopNativeAudioBoundedCoreAsync(
                                "reactive audio stop",
                                transition)
                            .ConfigureAwait(false);
                        // After the 500 ms grace, the recovery must still be current and the
                        // service must still be capturing. Otherwise the restart is dropped.
                        await Task.Delay(500).ConfigureAwait(false);
                        if (!owner.service.IsAudioRecoveryCurrent(recovery) ||
                            !owner.service.IsCapturing)
                        {
                            Logger.Log("NativeCore",
                                "[CaptureAudio] stale recovery discarded after grace");
                            return;
                        }
                        // The endpoint is resolved from the device again instead of reusing the
                        // snapshot id, so a changed endpoint is picked up.
                        AudioEndpointSelection endpoint =
                            AudioEndpointResolver.Resolve(device);
                        if (!owner.service.IsAudioRecoveryCurrent(recovery) ||
                            !owner.service.IsAudioRecoveryCurrent(
                                recoveryGeneration,
                                recoveryAudioGeneration,
                                device))
                        {
                            return;
                        }
                        // An unresolved endpoint asks for managed fallback with the budget lease,
                        // and does not attempt a native start.
                        if (!endpoint.IsUsable)
                        {
                            Logger.Log("NativeCore",
                                "[CaptureAudio] reactive recovery exact endpoint unresolved " +
                                $"reason={endpoint.Reason}");
                            owner.service.RequestManagedAudioFallbackOnce(
                                "native_runtime_exact_endpoint_unresolved",
                                recoveryStart.Lease);
                            return;
                        }
                        // The resolved id replaces the local id and is stored on the service
                        // before cc_start_audio runs.
                        audioId = endpoint.EndpointId;
                        owner.service._currentNativeAudioEndpointId = audioId;
                        Logger.Log("NativeCore",
                            $"→ P/Invoke cc_start_audio(id='{audioId}', isCaptureCard=1) [recovery]");
                        int hr = await owner.service.StartNativeAudioBoundedCoreAsync(
                                audioId,
                                "cc_start_audio (reactive recovery)",
                                transition)
                            .ConfigureAwait(false);
                        Logger.Log("NativeCore", $"← cc_start_audio hr=0x{hr:X8} [recovery]");
                        if (hr == 0)
                        {
                            // Gain defaults to 1.8 and is clamped to the range 0.5 to 4.0. For
                            // example, a stored 5.0 becomes 4.0. Volume is clamped to 0 to 100 and
                            // sent as a fraction, so 80 becomes 0.8. Audio is muted when muted is
                            // set or passthrough is off.
                            float gain = (float)AppSettings.Instance.Get("PassthroughGain", 1.8);
                            if (gain < 0.5f) gain = 0.5f;
                            if (gain > 4.0f) gain = 4.0f;
                            int volume = Math.Clamp(
                                AppSettings.Instance.Get("PassthroughVolumePercent", 100), 0, 100);
                            bool muted = AppSettings.Instance.Get("IsAudioMuted", false) ||
                                !AppSettings.Instance.Get("IsAudioPassthroughEnabled", true);
                            // Errors from setting the levels are swallowed, so the silence
                            // verifier below is still armed.
                            try
                            {
                                CaptureCore.cc_set_audio_gain(gain);
                                CaptureCore.cc_set_audio_volume(volume / 100f);
                                CaptureCore.cc_set_muted(muted ? 1 : 0);
                            }
                            catch { }

                            // Arms the silence check for the restarted endpoint, using the same
                            // snapshots that made this recovery current.
                            owner.service.ArmPostRecoveryAudioSilenceVerifier(
                                audioId,
                                recoveryGeneration,
                                recoveryAudioGeneration,
                                recoveryDevice);
                        }
                        else if (owner.service.IsAudioRecoveryCurrent(
                                     recoveryGeneration,
                                     recoveryAudioGeneration,
                                     recoveryDevice))
                        {
                            // Reboot-class start codes are recorded as a COMException carrying hr,
                            // against the recovery audio generation.
                            if (CaptureFailureClassifier.IsAudioRebootRequired(hr))
                            {
                                owner.service.MarkAudioRebootRequired(
                                    "reactive native audio restart",
                                    new COMException(
                                        "Native audio restart requires a Windows restart",
                                        hr),
                                    recoveryAudioGeneration);
                            }
                            string restartFailure =
                                CaptureFailureClassifier.DescribeAudioRecoveryFailure(hr);
                            Logger.Log("NativeCore",
                                $"★ reactive audio restart failed hr=0x{hr:X8} " +
                                $"category={restartFailure}; " +
                                $"{(owner.service.AudioRebootRequired ? "suppressing managed audio fallback" : "requesting managed audio fallback")}");
                            // Busy and invalidated endpoints only add a log line. The fallback
                            // decision below does not depend on them.
                            if (CaptureFailureClassifier.IsAudioEndpointBusy(hr))
                            {
                                Logger.Log("NativeCore",
                                    "capture-card audio endpoint is in use by another program; native retry suppressed for this generation");
                            }
                            else if (CaptureFailureClassifier.IsAudioEndpointInvalidated(hr))
                            {
                                Logger.Log("NativeCore",
                                    "capture-card audio endpoint was invalidated; the next start re-resolves the endpoint");
                            }
                            // Managed fallback is skipped once an audio reboot has been flagged,
                            // whether it was flagged here or earlier.
                            if (!owner.service.AudioRebootRequired)
                            {
                                owner.service.RequestManagedAudioFallbackOnce(
                                    $"native_runtime_stall_restart_failed_" +
                                    $"{restartFailure}",
                                    recoveryStart.Lease);
                            }
                        }
                    }
                    catch (NativeRestartRequiredException ex)
                    {
                        // A native start past its deadline asks for an application restart instead
                        // of managed fallback.
                        Logger.Error("NativeCore", ex,
                            "audio recovery native start exceeded deadline");
                        ApplicationRestartCoordinator.Request(
                            "audio-reactive-native-start-timeout");
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions flag a reboot when classified as needing one. Fallback
                        // is requested only if no reboot is flagged and all three snapshots are
                        // still current.
                        if (IsAudioRebootRequired(ex))
                        {
                            owner.service.MarkAudioRebootRequired(
                                "reactive native audio restart",
                                ex,
                                recoveryAudioGeneration);
                        }
                        Logger.Error("NativeCore", ex, "audio recovery after error#3 failed");
                        if (!owner.service.AudioRebootRequired &&
                            owner.service.IsAudioRecoveryCurrent(
                                recoveryGeneration,
                                recoveryAudioGeneration,
                                recoveryDevice))
                        {
                            owner.service.RequestManagedAudioFallbackOnce(
                                "native_runtime_stall_restart_exception",
                                recoveryStart.Lease);
                        }
                    }
                    finally
                    {
                        // Runs on every path, so both the budget lease and the recovery lease are
                        // released even after a return or an exception.
                        owner.service._nativeAudioRecoveryBudget.Complete(recoveryStart.Lease);
                        owner.service.CompleteAudioRecovery(recovery);
                    }
            }
        }
        /// <summary>
        /// Carries the device path, WinRT id and DirectShow preference to StartNativeCapture, which
        /// reads everything else from publication and its start state.
        /// </summary>
        private sealed class NativeStartCall
        {
            public string devicePath;
            public string winRtDeviceId;
            public bool preferDirectShow;
            public NativeStartPublication publication;
            public NativeStartCall()
            {
            }
            internal int StartNativeCapture()
            {
                // Returns the native start result unchanged. preferDirectShow is passed as 1 or 0.
                return Interop.CaptureCore.cc_start_capture_ex2(
                    publication.start.device.Name,
                    devicePath,
                    winRtDeviceId,
                    publication.start.width, publication.start.height, publication.start.fps,
                    publication.requestedFpsRatio.Item1,
                    publication.requestedFpsRatio.Item2,
                    publication.requestedSubtype,
                    publication.requestedOutputSubtype,
                    preferDirectShow ? 1 : 0);
            }
        }
        /// <summary>
        /// Matches a frame source group by name, not by id.
        /// </summary>
        private sealed class SourceGroupMatch
        {
            public CaptureDevice device;
            public SourceGroupMatch()
            {
            }
            /// <summary>
            /// Matching is case-insensitive containment in either direction. For example, device
            /// USB Video matches group USB Video Capture, and the reverse is also true.
            /// </summary>
            internal bool Matches(WMFrames.MediaFrameSourceGroup g) =>
                    g.DisplayName.Contains(device.Name, StringComparison.OrdinalIgnoreCase) ||
                    device.Name.Contains(g.DisplayName, StringComparison.OrdinalIgnoreCase);
        }
        private sealed class ManagedCaptureStart
        {
            public CaptureService service;
            public CaptureSessionSnapshot captureSession;
            public ManagedCaptureStart()
            {
            }
            /// <summary>
            /// Clears the MF audio format and its initialized flag so it is set again for this
            /// session. It then tries to begin the software color style for the session generation
            /// and records the backend and start time.
            /// </summary>
            internal void OnFrameDeliveryConfirmed()
            {
                service.MFAudioFormat = default;
                Interlocked.Exchange(ref service._mfAudioFormatInitialized, 0);
                // The managed MC frame reader can be the active path while
                // both native backends are absent. That reader has no native
                // C2 route, so arm the Color processor here with the exact
                // generation that gates frame admission and atomic S3.
                try
                {
                    // The long session generation is cast to ulong for the native call and back to
                    // long for storage. The style session is stored only when
                    // cc_software_style_begin returns 0 or more.
                    ulong colorSession = (ulong)captureSession.Generation;
                    if (CaptureCore.cc_software_style_begin(colorSession) >= 0)
                        Volatile.Write(ref service._softwareStyleSession, (long)colorSession);
                }
                catch (Exception ex) when (ex is DllNotFoundException ||
                                           ex is EntryPointNotFoundException)
                {
                    Logger.Error("ColorStyle", ex,
                        "WinRT color processor unavailable");
                }
                service._activeBackend = CaptureBackend.MediaCapture;
                service.CaptureStartedAt = DateTime.UtcNow;
                Logger.Log("Capture", "MC: ★ Frame delivery confirmed");
            }
        }
        private sealed class FrameReaderAttach
        {
            public WMFrames.MediaFrameReader frameReader;
            public WFoundation.TypedEventHandler<WMFrames.MediaFrameReader, WMFrames.MediaFrameArrivedEventArgs> handler;
            public ManagedCaptureStart start;
            public FrameReaderAttach()
            {
            }
            /// <summary>
            /// Subscribes first, then stores the reader and the same handler instance on the
            /// service, so a later detach can remove exactly that delegate.
            /// </summary>
            internal void AttachFrameReader()
            {
                frameReader.FrameArrived += handler;
                start.service._frameReader               = frameReader;
                start.service._mediaFrameArrivedHandler  = handler;
            }
        }
        private sealed class FrameReaderDetach
        {
            public WMFrames.MediaFrameReader frameReader;
            public WFoundation.TypedEventHandler<WMFrames.MediaFrameReader, WMFrames.MediaFrameArrivedEventArgs> handler;
            public FrameReaderDetach()
            {
            }
            /// <summary>
            /// Removing a handler only works with the same delegate instance that was added. Any
            /// other instance leaves the subscription in place.
            /// </summary>
            internal void DetachFrameReader()
            {
                frameReader.FrameArrived -= handler;
            }
        }
        private sealed partial class azd
        {
            /// <summary>
            /// The requested width, height and fps, plus the UHD flag and preferred pixel format,
            /// that MatchesRequestedFormat compares against.
            /// </summary>
            public int width;
            public int height;
            public double fps;
            public bool requiresExactUhdFormat;
            public string preferredPixelFormat;
            public CaptureService service;
            public CaptureSessionSnapshot captureSession;
            public azd()
            {
            }
            /// <summary>
            /// A format must match the requested width, height and timing. Its subtype must also be
            /// equivalent to preferredPixelFormat, but only when requiresExactUhdFormat is set.
            /// </summary>
            internal bool MatchesRequestedFormat(WMedia.MediaProperties.VideoEncodingProperties format) =>
                    ManagedCaptureFormatPolicy.MatchesRequestedTiming(
                        (int)format.Width,
                        (int)format.Height,
                        ega(format),
                        width, height, fps) &&
                    (!requiresExactUhdFormat ||
                     ManagedCaptureFormatPolicy.SubtypesEquivalent(
                         format.Subtype,
                         preferredPixelFormat));
        }
    }
}

/*
 * Shuts down the phone-source capture backend and runs a one-shot 4K capability probe on the
 * native capture core. Stops are gated by a transition generation kept under
 * _phoneSourceTransitionLock. A caller takes the current owner generation, and StopPhoneSourceCore
 * acts only if that generation still holds, so stops from a superseded start are dropped. Stops
 * that arrive during a phone-source recording are parked in one deferred-owner slot and replayed
 * by DrainDeferredPhoneSourceStop once recording has ended. Probe4kAsync starts a device at its
 * native format, polls for the first frame, classifies its size, and stops native capture on each
 * exit path.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// Rooted set of every <see cref="Delegate"/> handed to the native core
        /// across the P/Invoke boundary, so the GC cannot collect a delegate
        /// while native code still holds its function pointer.
        /// </summary>
        private static readonly System.Collections.Generic.List<System.Delegate> s_nativeCallbackRoots = new System.Collections.Generic.List<System.Delegate>();

        /// <summary>
        /// Creates the shutdown task once, under _phoneSourceDisposeGate. Later calls get the
        /// stored task back while that field is set, so concurrent callers share one shutdown.
        /// RunContinuationsAsynchronously keeps awaiters' continuations off the thread that
        /// completes the task.
        /// </summary>
        internal global::System.Threading.Tasks.Task DisposePhoneSourceAsync()
        {
            global::System.Threading.Tasks.TaskCompletionSource completion;
            lock (_phoneSourceDisposeGate)
            {
                if (_phoneSourceDisposeTask is not null) return _phoneSourceDisposeTask;
                completion = new global::System.Threading.Tasks.TaskCompletionSource(
                    global::System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
                _phoneSourceDisposeTask = completion.Task;
            }

            // The work is started outside the lock and its task is discarded.
            // CompletePhoneSourceDisposeAsync catches everything and reports through completion,
            // so failures surface on the returned task.
            _ = CompletePhoneSourceDisposeAsync(completion);
            return completion.Task;
        }

        private async global::System.Threading.Tasks.Task CompletePhoneSourceDisposeAsync(
            global::System.Threading.Tasks.TaskCompletionSource completion)
        {
            try
            {
                global::System.Collections.Generic.List<global::System.Exception>? failures = null;
                // Both services are read once into locals, so the disposal below works on a stable
                // pair even if the fields change meanwhile.
                var aiControl = _phoneAIControlService;
                var phoneSource = _phoneSourceService;

                // AI control shuts down before the phone source.
                if (aiControl is not null)
                {
                    try { await aiControl.DisposeAsync().ConfigureAwait(false); }
                    catch (global::System.Exception ex) { (failures ??= new global::System.Collections.Generic.List<global::System.Exception>()).Add(ex); }
                }
                // Each disposal has its own try, so an AI-control failure still lets the phone
                // source be disposed. Errors are collected rather than ending the sequence.
                if (phoneSource is not null)
                {
                    try { await phoneSource.DisposeAsync().ConfigureAwait(false); }
                    catch (global::System.Exception ex) { (failures ??= new global::System.Collections.Generic.List<global::System.Exception>()).Add(ex); }
                }
                // Collected failures become one AggregateException, which the outer catch turns
                // into a faulted completion. For example, if both disposals throw, the task faults
                // with an aggregate holding two inner exceptions.
                if (failures is { Count: > 0 })
                    throw new global::System.AggregateException("Phone source shutdown failed.", failures);
                completion.TrySetResult();
            }
            catch (global::System.OperationCanceledException ex)
            {
                completion.TrySetCanceled(ex.CancellationToken);
            }
            catch (global::System.Exception ex)
            {
                completion.TrySetException(ex);
            }
        }

        /// <summary>
        /// Forwards straight to the phone source service; no transition-owner check is made here.
        /// </summary>
        public global::System.Threading.Tasks.Task SetPhoneSourceAudioEnabledAsync(
            bool enabled,
            System.Threading.CancellationToken cancellationToken = default)
        {
            return PhoneSourceService.SetAudioEnabledAsync(enabled, cancellationToken);
        }

        /// <summary>
        /// Stops only if an owner has been assigned (a positive generation). Passing preserve=false
        /// advances the generation, so a start still running for that owner sees itself superseded.
        /// </summary>
        public void StopPhoneSource()
        {
            var owner = ReadPhoneSourceTransitionOwner();
            if (owner > 0L) StopPhoneSourceCore(owner, preserveOwnerForReplacement: false);
        }

        private long ReadPhoneSourceTransitionOwner()
        {
            // The read uses the same lock as StopPhoneSourceCore and
            // EnsurePhoneSourceTransitionCurrent, so the value is consistent with their checks at
            // the moment it is read.
            lock (_phoneSourceTransitionLock) return _phoneSourceTransitionGeneration;
        }

        /// <summary>
        /// Passes preserve=true, so the generation is not advanced and the replacing caller keeps
        /// ownership for its following start.
        /// </summary>
        private bool StopPhoneSourceForReplacementCore(long phoneSourceOwnerToPreserve)
        {
            return StopPhoneSourceCore(phoneSourceOwnerToPreserve, true);
        }

        /// <summary>
        /// Returns false only when Decide reports StaleOwner. Otherwise it returns true, after
        /// tearing down the published graph for StopPublishedPhoneSource, or else only releasing
        /// format evidence owned by this generation.
        /// </summary>
        private bool StopPhoneSourceCore(long expectedOwner, bool preserveOwnerForReplacement)
        {
            lock (_phoneSourceTransitionLock)
            {
                var evidence = Volatile.Read(in _captureFormatEvidence);
                // Evidence counts as owned only if it is tagged PhoneSource and carries exactly
                // expectedOwner; otherwise ownedEvidence is 0 and nothing is cleared. For example,
                // evidence from generation 7 with expectedOwner 8 is left in place.
                var ownedEvidence = evidence.OwnerKind == CaptureFormatEvidenceOwnerKind.PhoneSource &&
                    evidence.OwnerGeneration == expectedOwner
                    ? evidence.OwnerGeneration
                    : 0L;
                // Decide gets the expected owner, the current generation and whether phone source
                // is the active backend. Everything here runs under the transition lock, so the
                // generation cannot move between this decision and the increment.
                var disposition = SelvoNor.CoreLogic.PhoneSourceStopOwnership.Decide(
                    expectedOwner,
                    _phoneSourceTransitionGeneration,
                    _activeBackend == CaptureBackend.PhoneSource);
                if (disposition == SelvoNor.CoreLogic.PhoneSourceStopDisposition.StaleOwner)
                    return false;
                // Advancing the generation makes an in-flight start for the old owner fail its
                // next EnsurePhoneSourceTransitionCurrent check. For example, stopping owner 5
                // moves the generation to 6, so a start still holding 5 throws
                // OperationCanceledException.
                if (!preserveOwnerForReplacement) _phoneSourceTransitionGeneration++;
                // When the source is not published, the stop only releases owned evidence; the
                // native graph, properties and events are left untouched.
                if (disposition != SelvoNor.CoreLogic.PhoneSourceStopDisposition.StopPublishedPhoneSource)
                {
                    if (ownedEvidence > 0L)
                        ClearCaptureFormatEvidenceOwner(
                            CaptureFormatEvidenceOwnerKind.PhoneSource,
                            ownedEvidence);
                    return true;
                }
                // Teardown order is: retire native presentation, stop the native graph, invalidate
                // the delivered frame session, release evidence, then reset the published fields.
                RetirePhoneNativePresentationLocked("phone-stop");
                SelvoNor.Interop.CaptureCore.cc_stop_phone_source();
                InvalidateDeliveredFrameSession();
                if (ownedEvidence > 0L)
                    ClearCaptureFormatEvidenceOwner(
                        CaptureFormatEvidenceOwnerKind.PhoneSource,
                        ownedEvidence);
                // All published capture properties return to idle values, so readers notified
                // below see no leftover size, rate or format.
                IsCapturing = false;
                _hasReceivedFrame = false;
                CurrentWidth = 0;
                CurrentHeight = 0;
                Volatile.Write(ref _allowNativeCodecPadding, 0);
                CurrentFps = 0;
                MeasuredFps = 0;
                PixelFormat = "";
                ColorSpace = "";
                _activeBackend = CaptureBackend.None;
                // Listeners learn that the backend is None, then state is published as not
                // capturing. Both calls happen while the transition lock is still held.
                ActiveBackendChanged?.Invoke(this, CaptureBackend.None);
                PublishStateChanged(false);
                return true;
            }
        }

        /// <summary>
        /// Throws OperationCanceledException if the token is cancelled, or if a stop or a newer
        /// start has moved the generation away from expectedOwner. Callers use this as a checkpoint
        /// before native publication.
        /// </summary>
        private void EnsurePhoneSourceTransitionCurrent(long expectedOwner, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (_phoneSourceTransitionLock)
            {
                if (expectedOwner != _phoneSourceTransitionGeneration)
                    throw new OperationCanceledException("Phone source start was superseded before native publication.", cancellationToken);
            }
        }

        /// <summary>
        /// Stops the native graph of a start that never published. It does not touch the
        /// generation, evidence, properties or backend events.
        /// </summary>
        private void StopUnpublishedPhoneSourceGraph()
        {
            lock (_phoneSourceTransitionLock)
            {
                SelvoNor.Interop.CaptureCore.cc_stop_phone_source();
                InvalidateDeliveredFrameSession();
            }
        }

        /// <summary>
        /// The compare-exchange clears the binding only if it is still phoneBinding, so a binding
        /// installed since then is kept. The finally resets properties even if the native stop
        /// throws, and unlike StopPhoneSourceCore it raises no backend or state event.
        /// </summary>
        private void RollbackProvisionalPhonePresentationLocked(NativeFrameSessionBinding phoneBinding)
        {
            global::System.Threading.Interlocked.CompareExchange(ref _nativeFrameSessionBinding, null, phoneBinding);
            try
            {
                StopUnpublishedPhoneSourceGraph();
            }
            finally
            {
                IsCapturing = false;
                _activeBackend = CaptureBackend.None;
                CurrentWidth = 0;
                CurrentHeight = 0;
                CurrentFps = 0;
                MeasuredFps = 0;
                PixelFormat = "";
                ColorSpace = "";
            }
        }

        private void RetirePhoneNativePresentationLocked(string reason)
        {
            var binding = Volatile.Read(in _nativeFrameSessionBinding);
            // With no binding, a binding that carries a publication context, or a source
            // generation of 0, the only action is to rebind the managed primary to 0 in
            // StudioSession. No native retirement happens in these cases.
            if (binding is null ||
                binding.PublicationContext is not null ||
                binding.SourceGeneration == 0UL)
            {
                SelvoNor.Studio.StudioSession.BindManagedPrimary(this, 0L);
                return;
            }
            // The binding is detached only if it is still the one read above; native retirement
            // then uses its source generation.
            Interlocked.CompareExchange(ref _nativeFrameSessionBinding, null, binding);
            try
            {
                SelvoNor.Interop.CaptureCore.cc_retire_presentation_generation(
                    binding.SourceGeneration);
            }
            catch (Exception ex) when (
                ex is DllNotFoundException or EntryPointNotFoundException)
            {
                // A missing native library or entry point is logged and tolerated, so
                // StudioSession and listeners are still told; any other exception propagates.
                Logger.Error("PhoneSource", ex,
                    $"native presentation retirement unavailable generation={binding.SourceGeneration}");
            }
            SelvoNor.Studio.StudioSession.RetireNativePrimary(
                this,
                binding.SourceGeneration);
            Logger.Log("PhoneSource",
                $"Native phone presentation retired generation={binding.SourceGeneration} reason={reason}");
            // The invalidation event is raised through PublishOnUiThread, together with a
            // descriptive label.
            PublishOnUiThread(
                () => NativePresentationInvalidated?.Invoke(this, System.EventArgs.Empty),
                "NativePresentationInvalidated(PhoneSource)");
        }

        /// <summary>
        /// Uses the current owner and does nothing when none has been assigned (0 or below).
        /// </summary>
        internal void RequestPhoneSourceStop()
        {
            var owner = ReadPhoneSourceTransitionOwner();
            if (owner <= 0L) return;
            RequestPhoneSourceStop(owner);
        }

        private void RequestPhoneSourceStop(long expectedOwner)
        {
            // While a phone-source recording is active the stop is not carried out; the owner is
            // parked for later instead.
            if (IsPhoneSourceRecordingActive)
            {
                RememberDeferredPhoneSourceStop(expectedOwner);
                Logger.Log("PhoneSource", $"Transport ended during recording; native graph stop deferred owner={expectedOwner}");
                // Re-checks after parking: if recording ended between the first check and the
                // store, the stop runs here rather than staying parked.
                if (!IsPhoneSourceRecordingActive) DrainDeferredPhoneSourceStop();
                return;
            }
            StopPhoneSourceCore(expectedOwner, preserveOwnerForReplacement: false);
        }

        private void RememberDeferredPhoneSourceStop(long expectedOwner)
        {
            // Updates the single deferred slot without a lock. PreferNewestDeferredOwner picks
            // between the stored and the incoming owner. If the pick equals the stored value
            // nothing changes; otherwise a compare-exchange installs it and the loop retries on
            // contention. Owners of 0 or below are ignored.
            while (expectedOwner > 0L)
            {
                var existing = Interlocked.Read(ref _deferredPhoneSourceStopOwnerGeneration);
                var preferred = SelvoNor.CoreLogic.PhoneSourceStopOwnership.PreferNewestDeferredOwner(
                    existing,
                    expectedOwner);
                if (preferred == existing) return;
                if (Interlocked.CompareExchange(ref _deferredPhoneSourceStopOwnerGeneration, preferred, existing) == existing)
                    return;
            }
        }

        private void DrainDeferredPhoneSourceStop()
        {
            if (IsPhoneSourceRecordingActive) return;
            // Exchange takes the parked owner and empties the slot in one step, so two concurrent
            // drains cannot both stop the same owner.
            var expectedOwner = Interlocked.Exchange(ref _deferredPhoneSourceStopOwnerGeneration, 0L);
            if (expectedOwner <= 0L) return;
            // If recording started again after the exchange, the owner is put back instead of
            // being stopped under a live recording.
            if (IsPhoneSourceRecordingActive)
            {
                RememberDeferredPhoneSourceStop(expectedOwner);
                return;
            }
            // The stop still goes through the owner check, so a parked owner that has since been
            // superseded returns false and has no effect.
            StopPhoneSourceCore(expectedOwner, false);
        }

        /// <summary>
        /// Each callback delegate is created once (??=), rooted, and then registered with the
        /// native core. Repeated calls register the same delegate instances again.
        /// </summary>
        private void EnsurePhoneSourceCallbacks()
        {
            // The unchecked cast prints codes as unsigned eight-digit hex, so a code of -1 logs as
            // FFFFFFFF.
            _nativeErrorCallbackDelegate ??=
                (code, message) => Logger.Log("NativeCore", $"[error#0x{unchecked((uint)code):X8}] {message}");
            // Audio-level reports are accepted and discarded.
            _nativeAudioLevelCallbackDelegate ??= _ => { };
            _nativeStateCallbackDelegate ??=
                (code, message) => Logger.Log("NativeCore", $"[state#{code}] {message}");
            // Native argument order is width, height, timestamp, generation; the managed handler
            // takes the generation first.
            _nativeFrameCallbackDelegate ??= (width, height, timestamp, sourceGeneration) =>
                OnNativeFrameArrivedFromNative(sourceGeneration, width, height, timestamp);

            // Pin every native-boundary delegate into s_nativeCallbackRoots
            // so the GC cannot collect it while native code still holds it.
            RootNativeCallback(_nativeErrorCallbackDelegate);
            RootNativeCallback(_nativeAudioLevelCallbackDelegate);
            RootNativeCallback(_nativeStateCallbackDelegate);
            RootNativeCallback(_nativeFrameCallbackDelegate);

            SelvoNor.Interop.CaptureCore.cc_set_error_callback(_nativeErrorCallbackDelegate);
            SelvoNor.Interop.CaptureCore.cc_set_audio_level_callback(_nativeAudioLevelCallbackDelegate);
            SelvoNor.Interop.CaptureCore.cc_set_state_callback(_nativeStateCallbackDelegate);
            SelvoNor.Interop.CaptureCore.cc_set_frame_callback(_nativeFrameCallbackDelegate);

            // The heartbeat callback follows the same create, root and register sequence, and
            // passes the native present result through.
            _nativeFrameHeartbeatCallbackDelegate ??= (w, h, timestamp, sourceGeneration, presentResult) =>
                OnNativeFrameHeartbeatFromNative(sourceGeneration, w, h, timestamp, presentResult);
            RootNativeCallback(_nativeFrameHeartbeatCallbackDelegate);
            SelvoNor.Interop.CaptureCore.cc_set_frame_heartbeat_callback(_nativeFrameHeartbeatCallbackDelegate);
        }

        // ---------- Pro 4K 1-shot probe ----------

        /// <summary>
        /// True while a Probe4kAsync session is open.
        /// </summary>
        public bool IsProbing { get; private set; }

        /// <summary>
        /// 1-shot 4K probe. Starts the device at its native format and polls every
        /// 200 ms until the first frame arrives, the timeout elapses (default 8 s,
        /// "v1_1_probe_timeout_ms" in AppSettings) or the caller cancels.
        ///
        /// Returns:
        ///   - Result.Success       — first frame >= 3840x2160
        ///   - Result.Failure       — first frame received below 3840x2160
        ///   - Result.Error         — start failure, timeout or exception
        ///   - Result.Cancelled     — caller CT
        /// </summary>
        public async System.Threading.Tasks.Task<Probe4kOutcome> Probe4kAsync(
            CaptureDevice device,
            System.Threading.CancellationToken ct = default,
            int? timeoutMsOverride = null)
        {
            ArgumentNullException.ThrowIfNull(device);
            // The compare-exchange claims _probeInFlight, allowing one probe at a time. A second
            // caller gets an Error outcome with reason probe_already_in_flight instead of waiting.
            if (System.Threading.Interlocked.CompareExchange(ref _probeInFlight, 1, 0) != 0)
            {
                return new Probe4kOutcome(
                    Probe4kResult.Error,
                    0,
                    0,
                    0d,
                    0L,
                    "probe_already_in_flight");
            }

            IsProbing = true;
            var stopwatch = Stopwatch.StartNew();
            // An explicit override takes precedence over the stored setting.
            var timeoutMs = timeoutMsOverride ?? AppSettings.Instance.Get<int>("v1_1_probe_timeout_ms", kDefaultProbeTimeoutMs);
            Logger.Log("Probe4k", $"★ Probe4kAsync entry: device='{device.Name}' " +
                $"path='{device.DevicePath ?? "(none)"}' " +
                $"wrtId='{device.WinRTDeviceId ?? "(none)"}' timeout={timeoutMs}ms");
            try
            {
                try
                {
                    // Refuses to run alongside another native start.
                    // NativeRestartRequiredException passes through the rethrow below rather than
                    // becoming an Error outcome.
                    if (IsNativeStartInProgress)
                        throw new NativeRestartRequiredException("4K probe requested while another native start is in flight");
                    try
                    {
                        await StopNativeCoreForDeviceAsync(device, "probe_before", null).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        // Any failure to stop the device's current capture becomes
                        // NativeRestartRequiredException, so the probe does not start on a core
                        // that failed to stop.
                        throw new NativeRestartRequiredException("native stop did not quiesce before 4K probe");
                    }

                    // Cleared before start, so a flag left over from earlier capture cannot end
                    // the poll loop at once.
                    _hasReceivedFrame = false;
                    var devicePath = device.DevicePath;
                    var winRtDeviceId = device.WinRTDeviceId;
                    var identity = CaptureDeviceIdentityPolicy.Resolve(devicePath, winRtDeviceId, device.Id);
                    // DirectShow preference is computed with mode AUTO and both trailing flags
                    // false, then passed to native as 1 or 0.
                    var preferDShow = NativeCaptureRequestPolicy.PreferDirectShow(
                        identity,
                        device.IsCaptureCard,
                        !string.IsNullOrWhiteSpace(devicePath),
                        "AUTO",
                        false,
                        false) ? 1 : 0;
                    Logger.Log("Probe4k", $"→ P/Invoke cc_start_capture(name='{device.Name}', 0x0@0, ds={preferDShow}) [PROBE]");
                    // Width, height and rate of 0 leave the format to the device. The start runs
                    // under an 8 s deadline and is tracked through TrackNativeStartOperation.
                    var hr = await NativeCaptureStartDeadline.RunAsync(
                        () => CaptureCore.cc_start_capture(device.Name, devicePath, winRtDeviceId, 0, 0, 0d, null, preferDShow),
                        TimeSpan.FromSeconds(8),
                        "4K probe native start",
                        TrackNativeStartOperation).ConfigureAwait(false);
                    Logger.Log("Probe4k", $"← cc_start_capture hr=0x{hr:X8} [PROBE]");
                    if (hr != 0)
                    {
                        stopwatch.Stop();
                        Logger.Log("Probe4k", $"★ Probe4k FAIL: cc_start_capture hr=0x{hr:X8} after {stopwatch.ElapsedMilliseconds}ms");
                        // A best-effort stop; its failure is ignored because the outcome is
                        // already Error.
                        try
                        {
                            await StopNativeCoreForDeviceAsync(device, "probe_start_failed", null).ConfigureAwait(false);
                        }
                        catch
                        {
                        }
                        return new Probe4kOutcome(Probe4kResult.Error, 0, 0, 0d, stopwatch.ElapsedMilliseconds, $"cc_start_capture_hr_0x{hr:X8}");
                    }

                    var pollCount = 0;
                    // Integer division sets the poll budget: with a 200 ms interval, 8000 ms gives
                    // 40 polls and 8150 ms also gives 40. A timeout below one interval gives 0
                    // polls, so the probe times out without checking for a frame.
                    var maxPolls = timeoutMs / kProbePollIntervalMs;
                    // pollCount is incremented in the condition, so the logged poll numbers start
                    // at 1.
                    while (pollCount++ < maxPolls)
                    {
                        // Cancellation is checked only at the top of each iteration.
                        if (ct.IsCancellationRequested)
                        {
                            stopwatch.Stop();
                            Logger.Log("Probe4k", $"★ Probe4k CANCELLED after {stopwatch.ElapsedMilliseconds}ms (poll #{pollCount})");
                            try
                            {
                                await StopNativeCoreForDeviceAsync(device, "probe_cancelled", null).ConfigureAwait(false);
                            }
                            catch
                            {
                            }
                            return new Probe4kOutcome(Probe4kResult.Cancelled, 0, 0, 0d, stopwatch.ElapsedMilliseconds, "user_cancelled");
                        }

                        if (_hasReceivedFrame)
                        {
                            // Size and rate are read from the core before it is stopped just
                            // below.
                            var w = CaptureCore.cc_get_frame_width();
                            var h = CaptureCore.cc_get_frame_height();
                            var fps = CaptureCore.cc_get_measured_fps();
                            stopwatch.Stop();
                            Logger.Log("Probe4k", $"★ Probe4k first frame after {stopwatch.ElapsedMilliseconds}ms (poll #{pollCount}): {w}x{h}@{fps:F1}fps");
                            // Unlike the other exit paths, a stop failure here is logged and the
                            // measured result is still returned.
                            try
                            {
                                await StopNativeCoreForDeviceAsync(device, "probe_first_frame", null).ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Probe4k", ex, "cc_stop_capture after probe (non-fatal)");
                            }
                            // Both dimensions must reach their thresholds. A frame wide enough but
                            // short of the height threshold is NotCapable.
                            var result = w >= k4kWidthThreshold && h >= k4kHeightThreshold
                                ? Probe4kResult.Capable
                                : Probe4kResult.NotCapable;
                            Logger.Log("Probe4k", $"★ Probe4k Result.{result} ({w}x{h}; UHD requires >= {k4kWidthThreshold}x{k4kHeightThreshold})");
                            return new Probe4kOutcome(result, w, h, fps, stopwatch.ElapsedMilliseconds, null);
                        }

                        // The delay ignores cancellation, so a cancel is noticed at the next
                        // iteration, up to one interval later.
                        await System.Threading.Tasks.Task.Delay(kProbePollIntervalMs, CancellationToken.None).ConfigureAwait(false);
                    }

                    stopwatch.Stop();
                    Logger.Log("Probe4k", $"★ Probe4k TIMEOUT after {stopwatch.ElapsedMilliseconds}ms ({maxPolls} polls × 200ms)");
                    try
                    {
                        await StopNativeCoreForDeviceAsync(device, "probe_timeout", null).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Probe4k", ex, "cc_stop_capture after probe timeout (non-fatal)");
                    }
                    // The reason string embeds the timeout, for example no_frame_within_8000ms.
                    return new Probe4kOutcome(Probe4kResult.Error, 0, 0, 0d, stopwatch.ElapsedMilliseconds, $"no_frame_within_{timeoutMs}ms");
                }
                catch (NativeRestartRequiredException)
                {
                    // Restart-required is passed up to the caller instead of becoming an outcome.
                    throw;
                }
                catch (Exception ex)
                {
                    stopwatch.Stop();
                    Logger.Error("Probe4k", ex, "Probe4kAsync uncaught (will return Result.Error)");
                    try
                    {
                        await StopNativeCoreForDeviceAsync(device, "probe_exception", null).ConfigureAwait(false);
                    }
                    catch
                    {
                    }
                    // The reason is "exception:" plus the type name, for example
                    // exception:InvalidOperationException.
                    return new Probe4kOutcome(Probe4kResult.Error, 0, 0, 0d, stopwatch.ElapsedMilliseconds, "exception:" + ex.GetType().Name);
                }
            }
            finally
            {
                // Runs on every exit, including the rethrow. Releasing _probeInFlight with
                // Volatile.Write lets a later probe claim it.
                IsProbing = false;
                Volatile.Write(ref _probeInFlight, 0);
                _hasReceivedFrame = false;
            }
        }

        /// <summary>
        /// Stops the native core for the probed device, bounded to 8 seconds.
        /// A stop that does not finish in time requires a native restart.
        /// </summary>
        private async global::System.Threading.Tasks.Task StopProbeNativeAsync(
            CaptureDevice device,
            string operation)
        {
            // Races the stop against an 8 s delay. On timeout, the still-running stop is handed to
            // ObserveBackgroundFault and NativeRestartRequiredException is thrown.
            var stopTask = StopNativeCoreForDeviceAsync(device, operation, null);
            if (await global::System.Threading.Tasks.Task.WhenAny(
                stopTask,
                global::System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(8))).ConfigureAwait(true) != stopTask)
            {
                ObserveBackgroundFault(stopTask);
                throw new NativeRestartRequiredException(operation + " did not quiesce within 8.0s");
            }

            try
            {
                // A completed stop is awaited to surface its exception. DllNotFoundException is
                // swallowed and others propagate, with ConfigureAwait(true) resuming on the
                // captured context.
                await stopTask.ConfigureAwait(true);
            }
            catch (DllNotFoundException)
            {
            }
        }

        /// <summary>
        /// Identifiers named after Media Foundation format, media-type and attribute constants,
        /// held as static Guid values.
        /// </summary>
        private static readonly Guid MFVideoFormat_RGB32 = new Guid(22, 0, 16, 128, 0, 0, 170, 0, 56, 155, 113);
        private static readonly Guid MFVideoFormat_RGB24 = new Guid(20, 0, 16, 128, 0, 0, 170, 0, 56, 155, 113);
        private static readonly Guid MFVideoFormat_ARGB32 = new Guid(21, 0, 16, 128, 0, 0, 170, 0, 56, 155, 113);
        private static readonly Guid MFMediaType_Video = new Guid(1935960438, 0, 16, 128, 0, 0, 170, 0, 56, 155, 113);
        private static readonly Guid MF_SOURCE_READER_ENABLE_VIDEO_PROCESSING = new Guid(4214836512u, 1016, 19825, 137, 133, 138, 10, 67, 228, 191, 118);
        private static readonly Guid MF_READWRITE_ENABLE_HARDWARE_TRANSFORMS = new Guid(2788469020u, 33323, 16825, 164, 148, 77, 228, 100, 54, 18, 176);
        private static readonly Guid MF_SOURCE_READER_D3D_MANAGER = new Guid(3967954338u, 57833, 19241, 160, 216, 86, 60, 113, 159, 82, 105);
        private static readonly Guid MF_SOURCE_READER_ENABLE_ADVANCED_VIDEO_PROCESSING = new Guid(258822036, 23001, 19146, 148, 55, 137, 43, 147, 114, 144, 208);
        private static readonly Guid MFMediaType_Audio = new Guid(1935963489, 0, 16, 128, 0, 0, 170, 0, 56, 155, 113);
        private static readonly Guid MFAudioFormat_PCM = new Guid(1, 0, 16, 128, 0, 0, 170, 0, 56, 155, 113);
        private static readonly Guid MF_MT_AUDIO_NUM_CHANNELS = new Guid(937724917, 25694, 19547, 137, 222, 173, 169, 226, 155, 105, 106);
        private static readonly Guid MF_MT_AUDIO_SAMPLES_PER_SECOND = new Guid(1605298919, 656, 19505, 158, 138, 197, 52, 246, 141, 157, 186);
        private static readonly Guid MF_MT_AUDIO_BITS_PER_SAMPLE = new Guid(4074681727u, 16634, 18276, 170, 51, 237, 79, 45, 31, 246, 105);
        private static readonly Guid MF_MT_MAJOR_TYPE = new Guid(1223401870u, 63689, 18055, 191, 17, 10, 116, 201, 249, 106, 143);
        private static readonly Guid MF_MT_SUBTYPE = new Guid(4158868634u, 17128, 18196, 183, 75, 203, 41, 215, 44, 53, 229);
        /// <summary>
        /// Deadlines for native swap-chain attachment, start quiesce, audio start and frame
        /// snapshot requests.
        /// </summary>
        private static readonly TimeSpan NativeSwapChainAttachmentDeadline = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan NativeStartQuiesceDeadline = TimeSpan.FromSeconds(8);
        private static readonly TimeSpan NativeAudioStartDeadline = TimeSpan.FromSeconds(8);
        private static readonly TimeSpan FrameSnapshotRequestTimeout = TimeSpan.FromSeconds(2);
        private static readonly Guid MF_MT_DEFAULT_STRIDE = new Guid(1682656840, 7682, 17686, 176, 235, 192, 28, 169, 212, 154, 198);
        /// <summary>
        /// Stopwatch.Frequency is ticks per second, so this interval is one second in Stopwatch
        /// ticks.
        /// </summary>
        private static readonly long FrameContentSampleIntervalTicks = Stopwatch.Frequency;
    }
}

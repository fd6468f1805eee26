/*
 * Runs a phone camera source fed through a native receiver, probes a capture device for a
 * UHD-sized first frame, and passes processed frames to recorders. Phone starts and stops are
 * ordered by a generation counter guarded by _phoneSourceTransitionLock. Each start takes a new
 * generation and rechecks it after every awaited step. A stop that is neither ignored nor a
 * replacement advances the generation, so an older start aborts at its next check. A stop that
 * arrives while recording is parked in one deferred-owner slot and later run by
 * DrainDeferredPhoneSourceStop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Windows.Graphics.DirectX.Direct3D11;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Helpers;
using SelvoNor.Studio;
using Microsoft.UI.Dispatching;
using Sentry;
using WinRT.Interop;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// Static list of delegate references, reachable for the life of the process. A delegate
        /// handed to native code as a function pointer must stay reachable for as long as native
        /// code may call it.
        /// </summary>
        private static readonly List<Delegate> s_nativeCallbackRoots = new List<Delegate>();

        /// <summary>
        /// Disposes the AI control service and then the phone source, and settles the given
        /// completion with success or with the collected failures.
        /// </summary>
        private async Task CompletePhoneSourceDisposeAsync(TaskCompletionSource completion)
        {
            // The completion is settled in every branch, including cancellation and
            // failure, before this continuation unwinds.
            try
            {
                List<Exception> failures = null;
                // The fields are copied into locals first, so both disposals act on the instances
                // present when teardown began.
                PhoneAIControlService aiControl = _phoneAIControlService;
                AndroidPhoneSourceService phoneSource = _phoneSourceService;
                if (aiControl is not null)
                {
                    // Each disposal has its own catch, so a failure in the AI control service
                    // still lets the phone source be disposed, and both errors end up in one
                    // AggregateException.
                    try { await aiControl.DisposeAsync().ConfigureAwait(false); }
                    catch (Exception ex) { (failures ??= []).Add(ex); }
                }

                if (phoneSource is not null)
                {
                    try { await phoneSource.DisposeAsync().ConfigureAwait(false); }
                    catch (Exception ex) { (failures ??= []).Add(ex); }
                }

                // Surface the failure(s) so shutdown cannot report a completed
                // teardown after phone cleanup has failed.
                if (failures is { Count: > 0 })
                {
                    throw new AggregateException(
                        "Phone source shutdown failed.",
                        failures);
                }

                // TrySet calls are used, so a completion that is already settled is left as it is
                // instead of throwing.
                completion.TrySetResult();
            }
            catch (OperationCanceledException ex)
            {
                completion.TrySetCanceled(ex.CancellationToken);
            }
            catch (Exception ex)
            {
                completion.TrySetException(ex);
            }
        }

        /// <summary>
        /// Forwards straight to the phone source service and adds no generation check or lock.
        /// </summary>
        public Task SetPhoneSourceAudioEnabledAsync(
            bool enabled,
            CancellationToken cancellationToken = default)
            => PhoneSourceService.SetAudioEnabledAsync(enabled, cancellationToken);

        /// <summary>
        /// Takes a new transition generation, starts the managed adb source, then the native H.264
        /// receiver, and publishes the phone backend only if the generation is still current after
        /// each step. On any exception, the catch undoes whichever pieces were started and
        /// rethrows.
        /// </summary>
        public async Task StartPhoneSourceAsync(
            int width,
            int height,
            double fps,
            CancellationToken cancellationToken = default)
        {
            // Any stop or newer start advances the transition owner and invalidates
            // this operation before its next effect.
            long transitionOwner;
            lock (_phoneSourceTransitionLock)
            {
                transitionOwner = ++_phoneSourceTransitionGeneration;
            }

            AndroidPhoneSourceService phoneSource = null;
            bool nativeGraphUnpublished = false;
            try
            {
                // This first check runs before any side effect, so a start that is already
                // superseded or cancelled touches nothing.
                EnsurePhoneSourceTransitionCurrent(transitionOwner, cancellationToken);
                // Phone preview and recording are exclusive. This throw happens before phoneSource
                // is assigned, so the catch has nothing to stop.
                if (IsRecording())
                { throw new InvalidOperationException("Cannot start native phone preview during recording"); }

                // Native callbacks are registered before cc_start_phone_source is called.
                EnsurePhoneSourceCallbacks();
                // phoneSource is assigned before StartAsync, so the catch also stops the managed
                // source when StartAsync itself throws.
                phoneSource = PhoneSourceService;
                await phoneSource.StartAsync(width, height, fps, cancellationToken).ConfigureAwait(false);
                // A stop or a newer start can advance the generation while StartAsync is awaited.
                // In that case this throws OperationCanceledException and the catch stops the
                // managed source.
                EnsurePhoneSourceTransitionCurrent(transitionOwner, cancellationToken);

                Logger.Log(
                    "PhoneSource",
                    $"★ adb connected, starting native H.264 receiver {phoneSource.Width}x{phoneSource.Height}@{phoneSource.Fps:0.###}");

                // Takes width, height, fps and the port from phoneSource after StartAsync, not
                // from the method arguments, so the native graph uses the values the source
                // settled on.
                int hr = Interop.CaptureCore.cc_start_phone_source(
                    phoneSource.Width,
                    phoneSource.Height,
                    phoneSource.Fps,
                    phoneSource.TcpPort,
                    phoneSource.PublishedAudio ?
                        Interop.CaptureCore.CC_AUDIO_SOURCE_PHONE_MIC :
                        Interop.CaptureCore.CC_AUDIO_SOURCE_NONE,
                    48000,
                    2);

                // Only negative results count as failure here. Non-negative codes are treated as
                // success.
                if (hr < 0)
                {
                    throw new InvalidOperationException(
                        $"Native phone source failed hr=0x{hr:X8}");
                }

                // Marks the window in which the native graph runs but nothing is published yet. If
                // the check below throws, the catch must stop the native graph too.
                nativeGraphUnpublished = true;
                // Last ownership check before state becomes public; if superseded here the catch
                // stops both the native graph just started and the managed source.
                EnsurePhoneSourceTransitionCurrent(transitionOwner, cancellationToken);
                nativeGraphUnpublished = false;
                // The backend is set and announced before IsCapturing and the state message, so
                // listeners of the state change already see PhoneSource as the active backend.
                _activeBackend = CaptureBackend.PhoneSource;
                ActiveBackendChanged?.Invoke(this, CaptureBackend.PhoneSource);
                IsCapturing = true;
                PublishStateChanged(true, "Native phone source active");
            }
            catch
            {
                // The native graph is stopped before the managed source it reads from. Cleanup
                // here does not advance the generation or raise stop events.
                if (nativeGraphUnpublished)
                { StopUnpublishedPhoneSourceGraph(); }
                if (phoneSource is not null)
                { await phoneSource.StopAsync().ConfigureAwait(false); }
                throw;
            }
        }

        /// <summary>
        /// Stops whichever start owns the current generation. A non-positive generation is treated
        /// as nothing to stop.
        /// </summary>
        public void StopPhoneSource()
        {
            long expectedOwner = ReadPhoneSourceTransitionOwner();
            if (expectedOwner > 0)
            { StopPhoneSourceCore(expectedOwner, false); }
        }

        /// <summary>
        /// Reads the generation under the same lock that writers use, so the reader never sees a
        /// stale value compared with StartPhoneSourceAsync.
        /// </summary>
        private long ReadPhoneSourceTransitionOwner()
        {
            lock (_phoneSourceTransitionLock)
                return _phoneSourceTransitionGeneration;
        }

        /// <summary>
        /// Stops the source but leaves the generation unchanged, so the owner passed in stays
        /// current and is not cancelled by its own replacement stop.
        /// </summary>
        private bool StopPhoneSourceForReplacementCore(long phoneSourceOwnerToPreserve)
            => StopPhoneSourceCore(phoneSourceOwnerToPreserve, true);

        /// <summary>
        /// Under the transition lock, PhoneSourceStopOwnership.Decide picks one of three paths:
        /// ignore the stop, only bump the generation and clear matching evidence, or fully tear
        /// down a published phone source. It returns false only for Ignore.
        /// </summary>
        private bool StopPhoneSourceCore(
            long expectedOwner,
            bool preserveOwnerForReplacement)
        {
            lock (_phoneSourceTransitionLock)
            {
                // The capture-format evidence is cleared only when it belongs to the phone source
                // with exactly this generation. Otherwise rawPhoneOwner is 0 and evidence from
                // another owner stays.
                var rawOwner = Volatile.Read(ref _captureFormatEvidence);
                long rawPhoneOwner =
                    rawOwner.OwnerKind == CaptureFormatEvidenceOwnerKind.PhoneSource
                    && rawOwner.OwnerGeneration == expectedOwner
                        ? rawOwner.OwnerGeneration
                        : 0;
                var disposition = PhoneSourceStopOwnership.Decide(
                    expectedOwner,
                    _phoneSourceTransitionGeneration,
                    _activeBackend == CaptureBackend.PhoneSource);
                // An ignored stop returns before the generation is touched, so it cannot cancel a
                // newer start.
                if (disposition == PhoneSourceStopDisposition.Ignore)
                { return false; }

                // Advancing here makes any StartPhoneSourceAsync still holding the old generation
                // throw at its next EnsurePhoneSourceTransitionCurrent.
                if (!preserveOwnerForReplacement)
                { _phoneSourceTransitionGeneration++; }

                // Dispositions other than StopPublishedPhoneSource leave native and public state
                // alone. They only clear matching evidence and report that the stop was handled.
                if (disposition != PhoneSourceStopDisposition
                        .StopPublishedPhoneSource)
                {
                    if (rawPhoneOwner > 0)
                    {
                        ClearCaptureFormatEvidenceOwner(
                            CaptureFormatEvidenceOwnerKind.PhoneSource,
                            rawPhoneOwner);
                    }

                    return true;
                }

                // The presentation is retired before cc_stop_phone_source, so presentation users
                // are detached before the native graph goes away.
                RetirePhoneNativePresentationLocked(
                    "phone-stop");
                Interop.CaptureCore.cc_stop_phone_source();
                // Invalidates the delivered-frame session, so frames from the stopped graph are no
                // longer accepted as current.
                this.InvalidateDeliveredFrameSession();
                if (rawPhoneOwner > 0)
                {
                    ClearCaptureFormatEvidenceOwner(
                        CaptureFormatEvidenceOwnerKind.PhoneSource,
                        rawPhoneOwner);
                }
                // Resets every format and rate field to its empty value, so readers see no
                // leftover size from the stopped phone stream.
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
                // These events are raised while _phoneSourceTransitionLock is still held, so
                // handlers run inside the lock.
                ActiveBackendChanged?.Invoke(this, CaptureBackend.None);
                PublishStateChanged(false, null);
                return true;
            }
        }

        /// <summary>
        /// Throws OperationCanceledException on token cancellation or when the generation has moved
        /// on. Both cases reach the same catch in StartPhoneSourceAsync.
        /// </summary>
        private void EnsurePhoneSourceTransitionCurrent(
            long expectedOwner,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (_phoneSourceTransitionLock)
            {
                // The compare happens under the lock, so a stop cannot advance the generation
                // between this check and the lock's release.
                if (expectedOwner != _phoneSourceTransitionGeneration)
                {
                    throw new OperationCanceledException(
                        "Phone source start was superseded before native publication.",
                        cancellationToken);
                }
            }
        }

        /// <summary>
        /// Stops the native graph of a start that never published. Public fields such as
        /// IsCapturing and _activeBackend stay as they are.
        /// </summary>
        private void StopUnpublishedPhoneSourceGraph()
        {
            lock (_phoneSourceTransitionLock)
            {
                // This private rollback path deliberately does not advance the
                // owner or publish public stop callbacks.
                Interop.CaptureCore.cc_stop_phone_source();
                this.InvalidateDeliveredFrameSession();
            }
        }

        /// <summary>
        /// Undoes a provisional native phone presentation: it clears the binding, stops the native
        /// graph and resets capture fields.
        /// </summary>
        private void RollbackProvisionalPhonePresentationLocked(
            NativeFrameSessionBinding phoneBinding)
        {
            // Clear only this attempt's provisional binding.
            Interlocked.CompareExchange(
                ref _nativeFrameSessionBinding,
                null,
                phoneBinding);
            // The finally resets the capture fields even if the native stop throws. The exception
            // still propagates afterwards.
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

        /// <summary>
        /// Retires the published native frame binding and tells the studio session and the UI. If
        /// the binding is absent, already has a PublicationContext or has SourceGeneration 0, it
        /// only rebinds the managed primary to 0.
        /// </summary>
        private void RetirePhoneNativePresentationLocked(string reason)
        {
            NativeFrameSessionBinding binding =
                Volatile.Read(ref _nativeFrameSessionBinding);
            if (binding == null ||
                binding.PublicationContext != null ||
                binding.SourceGeneration == 0)
            {
                StudioSession.BindManagedPrimary(this, 0L);
                return;
            }

            // The compare-exchange clears the field only if it still holds the binding read above,
            // so a binding installed by another thread in between is kept.
            Interlocked.CompareExchange(
                ref _nativeFrameSessionBinding,
                null,
                binding);
            try
            {
                Interop.CaptureCore.cc_retire_presentation_generation(binding.SourceGeneration);
            }
            catch (Exception ex) when (
                ex is DllNotFoundException ||
                ex is EntryPointNotFoundException)
            {
                // Only a missing native library or entry point is logged and passed over. Any
                // other exception from the native call propagates and skips the studio and UI
                // notifications below.
                Logger.Error(
                    "PhoneSource",
                    ex,
                    $"native presentation retirement unavailable generation={binding.SourceGeneration}");
            }

            // The studio session and the UI notification still run after a missing-native-library
            // error, so managed state does not keep a retired generation.
            StudioSession.RetireNativePrimary(
                this,
                binding.SourceGeneration);
            Logger.Log(
                "PhoneSource",
                $"Native phone presentation retired generation={binding.SourceGeneration} reason={reason}");
            // Raises the event through the UI-thread dispatcher.
            // NotifyNativePresentationInvalidated, by contrast, raises it on the calling thread.
            PublishOnUiThread(
                () => NativePresentationInvalidated?.Invoke(this, EventArgs.Empty),
                "NativePresentationInvalidated(PhoneSource)");
        }

        /// <summary>
        /// Entry point for transport loss. It targets the current generation and does nothing when
        /// that generation is not positive.
        /// </summary>
        internal void RequestPhoneSourceStop()
        {
            long expectedOwner = ReadPhoneSourceTransitionOwner();
            if (expectedOwner <= 0)
            { return; }
            RequestPhoneSourceStop(expectedOwner);
        }

        private void RequestPhoneSourceStop(long expectedOwner)
        {
            // While recording, the native graph is kept running and the stop is recorded for later
            // instead of being run now.
            if (IsPhoneSourceRecordingActive)
            {
                RememberDeferredPhoneSourceStop(expectedOwner);
                Logger.Log(
                    "PhoneSource",
                    $"Transport ended during recording; native graph stop deferred owner={expectedOwner}");
                // Recording may have ended between the first check and storing the owner. Draining
                // here makes sure such a stop is not left parked with no later drain.
                if (!IsPhoneSourceRecordingActive)
                { DrainDeferredPhoneSourceStop(); }
                return;
            }
            StopPhoneSourceCore(expectedOwner, false);
        }

        /// <summary>
        /// Lock-free update of the single deferred slot. PreferNewestDeferredOwner chooses between
        /// the stored owner and the new one, and a non-positive owner skips the loop entirely.
        /// </summary>
        private void RememberDeferredPhoneSourceStop(long expectedOwner)
        {
            while (expectedOwner > 0)
            {
                long current = Interlocked.Read(
                    ref _deferredPhoneSourceStopOwnerGeneration);
                long preferred = PhoneSourceStopOwnership.PreferNewestDeferredOwner(
                    current,
                    expectedOwner);
                // No write is needed when the stored owner is already preferred.
                if (preferred == current)
                { return; }

                // If another thread changed the slot since the read, the compare-exchange fails
                // and the loop retries with the fresh value.
                if (Interlocked.CompareExchange(
                        ref _deferredPhoneSourceStopOwnerGeneration,
                        preferred,
                        current) == current)
                { return; }
            }
        }

        /// <summary>
        /// Runs the parked stop once recording is no longer active.
        /// </summary>
        private void DrainDeferredPhoneSourceStop()
        {
            if (IsPhoneSourceRecordingActive)
            {
                return;
            }

            // The exchange with 0 claims the parked owner atomically, so only one of several
            // concurrent drainers gets a non-zero value to stop.
            long expectedOwner = Interlocked.Exchange(
                ref _deferredPhoneSourceStopOwnerGeneration,
                0);
            if (expectedOwner <= 0)
                return;

            // Recording may have restarted after the claim. The owner is put back instead of
            // dropped, so a later drain can still run it.
            if (IsPhoneSourceRecordingActive)
            {
                RememberDeferredPhoneSourceStop(expectedOwner);
                return;
            }

            StopPhoneSourceCore(expectedOwner, false);
        }

        /// <summary>
        /// Creates each native callback delegate once and keeps it in a field, then registers all
        /// five with the native core on every call. Calling it again therefore re-registers the
        /// same instances.
        /// </summary>
        private void EnsurePhoneSourceCallbacks()
        {
            if (_nativeErrorCallbackDelegate == null)
            {
                _nativeErrorCallbackDelegate = (code, message) =>
                {
                    Logger.Log("NativeCore", $"[error#0x{code:X8}] {message}");
                };
            }

            // The audio-level callback discards its value. It is still registered alongside the
            // other callbacks.
            if (_nativeAudioLevelCallbackDelegate == null)
            { _nativeAudioLevelCallbackDelegate = _ => { }; }

            if (_nativeStateCallbackDelegate == null)
            {
                _nativeStateCallbackDelegate = (code, message) =>
                {
                    Logger.Log("NativeCore", $"[state#{code}] {message}");
                };
            }

            if (_nativeFrameCallbackDelegate == null)
            {
                // Native code passes width, height, timestamp and generation. The managed handler
                // takes the generation first, so the arguments are reordered here.
                _nativeFrameCallbackDelegate = (width, height, timestamp, sourceGeneration) =>
                {
                    OnNativeFrameArrivedFromNative(
                        sourceGeneration,
                        width,
                        height,
                        timestamp);
                };
            }

            // Each delegate is passed to RootNativeCallback before its registration call below,
            // and the heartbeat delegate follows the same order further down.
            RootNativeCallback(_nativeErrorCallbackDelegate);
            RootNativeCallback(_nativeAudioLevelCallbackDelegate);
            RootNativeCallback(_nativeStateCallbackDelegate);
            RootNativeCallback(_nativeFrameCallbackDelegate);

            Interop.CaptureCore.cc_set_error_callback(_nativeErrorCallbackDelegate);
            Interop.CaptureCore.cc_set_audio_level_callback(_nativeAudioLevelCallbackDelegate);
            Interop.CaptureCore.cc_set_state_callback(_nativeStateCallbackDelegate);
            Interop.CaptureCore.cc_set_frame_callback(_nativeFrameCallbackDelegate);

            if (_nativeFrameHeartbeatCallbackDelegate == null)
            {
                _nativeFrameHeartbeatCallbackDelegate = (w, h, timestamp, sourceGeneration, presentResult) =>
                {
                    OnNativeFrameHeartbeatFromNative(
                        sourceGeneration,
                        w,
                        h,
                        timestamp,
                        presentResult);
                };
            }
            RootNativeCallback(_nativeFrameHeartbeatCallbackDelegate);
            Interop.CaptureCore.cc_set_frame_heartbeat_callback(_nativeFrameHeartbeatCallbackDelegate);
        }

        /// <summary>
        /// True only between the in-flight guard and the finally of Probe4kAsync.
        /// </summary>
        public bool IsProbing { get; private set; }

        /// <summary>
        /// Opens the device with no size requested and polls every 200 ms until a first frame
        /// arrives, the token is cancelled or the timeout runs out. It then stops the device and
        /// reports Confirmed or Blocked from the frame size, or Cancelled or Error otherwise.
        /// NativeRestartRequiredException is the only exception that escapes.
        /// </summary>
        public async Task<Probe4kOutcome> Probe4kAsync(
            CaptureDevice device,
            CancellationToken ct = default,
            int? timeoutMsOverride = null)
        {
            ArgumentNullException.ThrowIfNull(device);
            // A second concurrent probe gets an Error outcome straight away. This return sits
            // outside the try, so the finally cannot release the flag that the first probe still
            // owns.
            if (Interlocked.CompareExchange(ref _probeInFlight, 1, 0) != 0)
            {
                return new Probe4kOutcome(
                    Probe4kResult.Error,
                    0,
                    0,
                    0,
                    0,
                    "probe_already_in_flight");
            }

            IsProbing = true;
            var sw = Stopwatch.StartNew();
            // An explicit override wins. Otherwise the setting is read, with 8000 ms as the
            // fallback value.
            int timeoutMs = timeoutMsOverride
                ?? AppSettings.Instance.Get<int>("v1_1_probe_timeout_ms", 8000);
            const string Tag = "Probe4k";

            Logger.Log(Tag,
                $"★ Probe4kAsync entry: device='{device.Name}' " +
                $"path='{device.DevicePath ?? "(none)"}' " +
                $"wrtId='{device.WinRTDeviceId ?? "(none)"}' timeout={timeoutMs}ms");

            try
            {
                // Refuses to probe while another native start is running. This exception passes
                // through the outer catch unchanged.
                if (IsNativeStartInProgress)
                {
                    throw new NativeRestartRequiredException(
                        "4K probe requested while another native start is in flight");
                }

                // Quiesce any same-device backend before the probe opens the device.
                try
                {
                    // Any failure to stop a backend on the same device is turned into
                    // NativeRestartRequiredException, so the caller learns that native state is
                    // unknown instead of getting an Error outcome.
                    await StopNativeCoreForDeviceAsync(
                        device,
                        "probe_before").ConfigureAwait(false);
                }
                catch (Exception)
                {
                    throw new NativeRestartRequiredException(
                        "native stop did not quiesce before 4K probe");
                }

                // Cleared before the start, so only a frame that arrives after this point can end
                // the poll loop. The flag is set outside this method.
                _hasReceivedFrame = false;
                string path = device.DevicePath;
                string wrtId = device.WinRTDeviceId;
                var identity = CaptureDeviceIdentityPolicy.Resolve(
                    path,
                    wrtId,
                    device.Id);
                int preferDshow = NativeCaptureRequestPolicy.PreferDirectShow(
                    identity,
                    device.IsCaptureCard,
                    !string.IsNullOrWhiteSpace(path),
                    "AUTO",
                    false,
                    false) ? 1 : 0;

                Logger.Log(Tag,
                    $"→ P/Invoke cc_start_capture(name='{device.Name}', 0x0@0, ds={preferDshow}) [PROBE]");

                // The native start runs under an 8-second deadline. As the log line shows, it asks
                // for 0x0 at a rate of 0, not for a UHD size.
                int hr = await NativeCaptureStartDeadline.RunAsync(
                    () => Interop.CaptureCore.cc_start_capture(
                        device.Name,
                        path,
                        wrtId,
                        0,
                        0,
                        0.0,
                        null,
                        preferDshow),
                    TimeSpan.FromSeconds(8),
                    "4K probe native start",
                    TrackNativeStartOperation)
                    .ConfigureAwait(false);

                Logger.Log(Tag, $"← cc_start_capture hr=0x{hr:X8} [PROBE]");

                // Unlike the phone path, any non-zero result counts as failure here, including
                // positive codes. Cleanup is best-effort and its errors are discarded.
                if (hr != 0)
                {
                    sw.Stop();
                    Logger.Log(Tag,
                        $"★ Probe4k FAIL: cc_start_capture hr=0x{hr:X8} after {sw.ElapsedMilliseconds}ms");
                    try
                    {
                        await StopNativeCoreForDeviceAsync(
                            device,
                            "probe_start_failed").ConfigureAwait(false);
                    }
                    catch
                    {
                    }
                    return new Probe4kOutcome(
                        Probe4kResult.Error,
                        0,
                        0,
                        0,
                        sw.ElapsedMilliseconds,
                        $"cc_start_capture_hr_0x{hr:X8}");
                }

                // Poll every 200 ms until the first frame arrives or the timeout expires.
                int pollCount = 0;
                // Integer division sets the poll count. With the 8000 ms default that is 40 polls,
                // about 8 s of delays. A timeout below 200 ms gives 0 polls and reports a timeout
                // at once.
                int maxPolls = timeoutMs / 200;
                while (pollCount++ < maxPolls)
                {
                    // The token is checked only at the top of each poll. Because the delay below
                    // ignores it, a cancellation can take up to about 200 ms to be seen.
                    if (ct.IsCancellationRequested)
                    {
                        sw.Stop();
                        Logger.Log(Tag,
                            $"★ Probe4k CANCELLED after {sw.ElapsedMilliseconds}ms (poll #{pollCount})");
                        try
                        {
                            await StopNativeCoreForDeviceAsync(
                                device,
                                "probe_cancelled").ConfigureAwait(false);
                        }
                        catch
                        {
                        }
                        return new Probe4kOutcome(
                            Probe4kResult.Cancelled,
                            0, 0, 0, sw.ElapsedMilliseconds,
                            "user_cancelled");
                    }

                    if (_hasReceivedFrame)
                    {
                        // Size and measured rate are read from the native side before the stop
                        // call, while the device is still open.
                        int w = Interop.CaptureCore.cc_get_frame_width();
                        int h = Interop.CaptureCore.cc_get_frame_height();
                        double fps = Interop.CaptureCore.cc_get_measured_fps();
                        sw.Stop();

                        Logger.Log(Tag,
                            $"★ Probe4k first frame after {sw.ElapsedMilliseconds}ms (poll #{pollCount}): {w}x{h}@{fps:F1}fps");

                        try
                        {
                            await StopNativeCoreForDeviceAsync(
                                device,
                                "probe_first_frame").ConfigureAwait(false);
                        }
                        catch (Exception stopEx)
                        {
                            Logger.Error(Tag, stopEx,
                                "cc_stop_capture after probe (non-fatal)");
                        }

                        // Both dimensions must reach their thresholds. A frame that falls short in
                        // either one is Blocked, even if the other dimension passes.
                        var probeResult = w >= k4kWidthThreshold && h >= k4kHeightThreshold
                            ? Probe4kResult.Confirmed
                            : Probe4kResult.Blocked;
                        Logger.Log(Tag,
                            $"★ Probe4k Result.{probeResult} ({w}x{h}; UHD requires >= {k4kWidthThreshold}x{k4kHeightThreshold})");

                        return new Probe4kOutcome(
                            probeResult,
                            w, h, fps,
                            sw.ElapsedMilliseconds);
                    }

                    // CancellationToken.None means the delay itself never throws on cancellation.
                    // Cancellation is handled only by the check above, which also stops the
                    // device.
                    await Task.Delay(
                        200,
                        CancellationToken.None)
                        .ConfigureAwait(false);
                }

                // Reached only after every poll ran without a frame. The device is still stopped,
                // and a failed stop is logged as non-fatal.
                sw.Stop();
                Logger.Log(Tag,
                    $"★ Probe4k TIMEOUT after {sw.ElapsedMilliseconds}ms ({maxPolls} polls × 200ms)");

                try
                {
                    await StopNativeCoreForDeviceAsync(
                        device,
                        "probe_timeout").ConfigureAwait(false);
                }
                catch (Exception stopEx)
                {
                    Logger.Error(Tag, stopEx,
                        "cc_stop_capture after probe timeout (non-fatal)");
                }

                return new Probe4kOutcome(
                    Probe4kResult.Error,
                    0, 0, 0,
                    sw.ElapsedMilliseconds,
                    $"no_frame_within_{timeoutMs}ms");
            }
            catch (NativeRestartRequiredException)
            {
                // Rethrown as is, so it is not turned into an Error outcome by the general catch
                // below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure becomes an Error outcome carrying the exception type name,
                // after a best-effort stop of the device.
                sw.Stop();
                Logger.Error(Tag, ex,
                    "Probe4kAsync uncaught (will return Result.Error)");
                try
                {
                    await StopNativeCoreForDeviceAsync(
                        device,
                        "probe_exception").ConfigureAwait(false);
                }
                catch
                {
                }
                return new Probe4kOutcome(
                    Probe4kResult.Error,
                    0, 0, 0,
                    sw.ElapsedMilliseconds,
                    "exception:" + ex.GetType().Name);
            }
            finally
            {
                // Clears the in-flight flag and the frame flag on every path, so the next probe
                // can run and a probe frame does not leak into the next session's first-frame
                // check.
                IsProbing = false;
                Volatile.Write(ref _probeInFlight, 0);
                _hasReceivedFrame = false;
            }
        }

        /// <summary>
        /// Stops the device with an 8-second limit. When the stop is late, the still-running stop
        /// task is observed in the background and NativeRestartRequiredException is thrown. A
        /// missing native library after completion is ignored.
        /// </summary>
        private async Task StopProbeNativeAsync(
            CaptureDevice device,
            string operation)
        {
            Task stopTask = StopNativeCoreForDeviceAsync(device, operation);
            // ConfigureAwait(true) resumes on the captured context, unlike the rest of this file.
            Task completed = await Task.WhenAny(
                stopTask,
                Task.Delay(TimeSpan.FromSeconds(8))).ConfigureAwait(true);
            if (!ReferenceEquals(completed, stopTask))
            {
                ObserveBackgroundFault(stopTask);
                throw new NativeRestartRequiredException(
                    $"{operation} did not quiesce within 8.0s");
            }

            try
            {
                await stopTask.ConfigureAwait(true);
            }
            catch (DllNotFoundException)
            {
            }
        }

        /// <summary>
        /// Identifiers built once as static readonly values.
        /// </summary>
        private static readonly Guid MFVideoFormat_RGB32 =
            new(0x00000016, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
        private static readonly Guid MFVideoFormat_RGB24 =
            new(0x00000014, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
        private static readonly Guid MFVideoFormat_ARGB32 =
            new(0x00000015, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
        private static readonly Guid MFMediaType_Video =
            new(0x73646976, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
        private static readonly Guid MF_SOURCE_READER_ENABLE_VIDEO_PROCESSING =
            new(0xFB394D20, 0x03F8, 0x4D71, 0x89, 0x85, 0x8A, 0x0A, 0x43, 0xE4, 0xBF, 0x76);
        private static readonly Guid MF_READWRITE_ENABLE_HARDWARE_TRANSFORMS =
            new(0xA634A91C, 0x822B, 0x41B9, 0xA4, 0x94, 0x4D, 0xE4, 0x64, 0x36, 0x12, 0xB0);
        private static readonly Guid MF_SOURCE_READER_D3D_MANAGER =
            new(0xEC822DA2, 0xE1E9, 0x4B29, 0xA0, 0xD8, 0x56, 0x3C, 0x71, 0x9F, 0x52, 0x69);
        private static readonly Guid MF_SOURCE_READER_ENABLE_ADVANCED_VIDEO_PROCESSING =
            new(0x0F6D4F94, 0x59D9, 0x4ACA, 0x94, 0x37, 0x89, 0x2B, 0x93, 0x72, 0x90, 0xD0);
        private static readonly Guid MFMediaType_Audio =
            new(0x73647561, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
        private static readonly Guid MFAudioFormat_PCM =
            new(0x00000001, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
        private static readonly Guid MF_MT_AUDIO_NUM_CHANNELS =
            new(0x37E48BF5, 0x645E, 0x4C5B, 0x89, 0xDE, 0xAD, 0xA9, 0xE2, 0x9B, 0x69, 0x6A);
        private static readonly Guid MF_MT_AUDIO_SAMPLES_PER_SECOND =
            new(0x5FAEEAE7, 0x0290, 0x4C31, 0x9E, 0x8A, 0xC5, 0x34, 0xF6, 0x8D, 0x9D, 0xBA);
        private static readonly Guid MF_MT_AUDIO_BITS_PER_SAMPLE =
            new(0xF2DEB57F, 0x40FA, 0x4764, 0xAA, 0x33, 0xED, 0x4F, 0x2D, 0x1F, 0xF6, 0x69);
        private static readonly Guid MF_MT_MAJOR_TYPE =
            new(0x48EBA18E, 0xF8C9, 0x4687, 0xBF, 0x11, 0x0A, 0x74, 0xC9, 0xF9, 0x6A, 0x8F);
        private static readonly Guid MF_MT_SUBTYPE =
            new(0xF7E34C9A, 0x42E8, 0x4714, 0xB7, 0x4B, 0xCB, 0x29, 0xD7, 0x2C, 0x35, 0xE5);
        /// <summary>
        /// Fixed time limits held as static readonly TimeSpan values.
        /// </summary>
        private static readonly TimeSpan NativeSwapChainAttachmentDeadline =
            TimeSpan.FromSeconds(5);
        private static readonly TimeSpan NativeStartQuiesceDeadline =
            TimeSpan.FromSeconds(8);
        private static readonly TimeSpan NativeAudioStartDeadline =
            TimeSpan.FromSeconds(8);
        private static readonly TimeSpan FrameSnapshotRequestTimeout =
            TimeSpan.FromSeconds(2);
        private static readonly Guid MF_MT_DEFAULT_STRIDE =
            new(0x644B4E48, 0x1E02, 0x4516, 0xB0, 0xEB, 0xC0, 0x1C, 0xA9, 0xD4, 0x9A, 0xC6);
        /// <summary>
        /// Stopwatch.Frequency is the number of Stopwatch ticks in one second, so this interval is
        /// one second on any hardware timer.
        /// </summary>
        private static readonly long FrameContentSampleIntervalTicks = Stopwatch.Frequency;

        /// <summary>
        /// Raises the event synchronously on the calling thread, with no dispatcher hop.
        /// </summary>
        private void NotifyNativePresentationInvalidated()
        {
            NativePresentationInvalidated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Converts the rational frame rate to a double and returns 0 for a zero denominator
        /// instead of dividing by zero. For example, 30000/1001 gives about 29.97, where integer
        /// division would give 29.
        /// </summary>
        internal static double ReadFormatFrameRate(Windows.Media.MediaProperties.VideoEncodingProperties format)
        {
            if (format.FrameRate.Denominator == 0)
            { return 0; }

            return (double)format.FrameRate.Numerator / format.FrameRate.Denominator;
        }

        /// <summary>
        /// A delivered frame may be published only if both the session generation and the device
        /// key still match. The key uses an ordinal compare, and two null keys count as equal.
        /// </summary>
        private bool CanPublishDeliveredFrame(
            long expectedSessionGeneration,
            string expectedDeviceKey)
        {
            return expectedSessionGeneration ==
                   Interlocked.Read(ref _deviceSessionGeneration) &&
                   string.Equals(
                       expectedDeviceKey,
                       Volatile.Read(ref _deviceSessionKey),
                       StringComparison.Ordinal);
        }

        /// <summary>
        /// Flags the primary and replay writers as failed, each only when SoftwareOutputFramePolicy
        /// confirms that this item's generation and owner belong to that writer, so a newer writer
        /// is not marked by a stale item.
        /// </summary>
        private static void MarkRecorderItemOutputFailed(WriteItem item)
        {
            SinkWriterRecorder primary = item.RecordingWriter;
            if (primary is not null &&
                    SoftwareOutputFramePolicy.Owns(
                        item.Generation,
                        primary.SourceGeneration,
                        item.RecordingOwner,
                        primary.OwnerId))
            { primary.MarkOutputFailure(); }

            SinkWriterRecorder replay = item.ReplayWriter;
            if (replay is not null &&
                    SoftwareOutputFramePolicy.Owns(
                        item.Generation,
                        replay.SourceGeneration,
                        item.ReplayOwner,
                        replay.OwnerId))
            { replay.MarkOutputFailure(); }
        }

        /// <summary>
        /// Writes one processed payload to the primary writer and then the replay writer. The same
        /// buffer and length go to both.
        /// </summary>
        private static void CommitProcessedItem(
            WriteItem item,
            byte[] data,
            int length)
        {
            WriteRecorders(item.RecordingWriter, item.RecordingOwner);
            WriteRecorders(item.ReplayWriter, item.ReplayOwner);

            void WriteRecorders(
                SinkWriterRecorder recorder,
                ulong owner)
            {
                // A writer is skipped if it is missing, already failed, or not owned by this
                // item's generation and owner.
                if (recorder is null ||
                        recorder.OutputFailed ||
                        !SoftwareOutputFramePolicy.Owns(
                            item.Generation,
                            recorder.SourceGeneration,
                            owner,
                            recorder.OwnerId))
                { return; }

                if (!item.IsVideo)
                {
                    recorder.WriteAudioData(
                        data,
                        length,
                        item.Timestamp);
                    return;
                }

                // A non-zero SoftwareSession means the payload is a BGRA frame and needs its width
                // and height. Otherwise it goes to WriteVideoFrame with only the length and
                // timestamp.
                if (item.SoftwareSession != 0)
                {
                    recorder.WriteBgraFrame(
                        data,
                        length,
                        item.Width,
                        item.Height,
                        item.Timestamp);
                }
                else
                {
                    recorder.WriteVideoFrame(
                        data,
                        length,
                        item.Timestamp);
                }
            }
        }

        /// <summary>
        /// Pulls completed GPU outputs, commits those whose handle is still pending, and stops when
        /// the processor reports none left. It gives up with TimeoutException after 250 ms.
        /// </summary>
        private static void WaitForCompleteOutputDrain(
            GpuProcessor processor,
            Dictionary<long, WriteItem> pending)
        {
            Stopwatch drainTimer = Stopwatch.StartNew();
            int remaining;
            do
            {
                if (processor.ReadPending(
                        out byte[] data,
                        out long handle,
                        out remaining))
                {
                    // Outputs whose handle is not in the dictionary are read and dropped.
                    if (pending.Remove(handle, out WriteItem item))
                    {
                        // The length is 4 bytes per pixel, for example 1920 x 1080 x 4 =
                        // 8,294,400. checked turns an overflowing product into an
                        // OverflowException instead of a wrapped length.
                        CommitProcessedItem(
                            item,
                            data,
                            checked(item.Width * item.Height * 4));
                    }
                }

                // Once nothing remains, pending entries with no matching output are discarded
                // along with the rest.
                if (remaining == 0)
                {
                    pending.Clear();
                    break;
                }

                // The 250 ms limit is checked after each read, so an output read on this pass is
                // committed before the timeout throws.
                if (drainTimer.ElapsedMilliseconds >= 250)
                {
                    throw new TimeoutException(
                        "GPU output drain did not complete; original material retained");
                }

                // Sleeps 1 ms between reads to avoid spinning while the processor finishes.
                Thread.Sleep(1);
            }
            while (remaining > 0);
        }

        private sealed partial record SafeModeRecord
        {
            private readonly int _code;
            private readonly string _reason;
            private readonly string _detail;
        }
    }
}

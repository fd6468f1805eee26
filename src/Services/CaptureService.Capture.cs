/*
 * Starts a native phone video source and tears down a Media Foundation capture pipeline.
 * StartPhoneSourceAsync takes a new transition generation, waits its turn at a start gate, stops
 * whatever backend is running, then initializes the native core, resizes the preview and starts
 * the native phone graph. After each await it rechecks the generation and its native start fence
 * lease, so a newer start supersedes an older one with OperationCanceledException. Service state
 * is published only when the final admission, made under _phoneSourceTransitionLock, succeeds.
 * StopMediaFoundationCaptureAsync invalidates sessions, disposes the reader so its thread can
 * exit, joins the threads, and then releases the source, recorders and D3D11 resources in that
 * order.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService
    {
        /// <summary>
        /// Replaces any running capture with the phone source at the requested size and rate. Any
        /// exit after the native start lease is taken stops the audio sink and clears the format
        /// evidence unless the backend was published.
        /// </summary>
        public async Task StartPhoneSourceAsync(
            int width,
            int height,
            double fps,
            CancellationToken cancellationToken = default)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("CaptureService");
            // A zero panel pointer means there is no preview surface yet, so nothing is started.
            if (_swapChainPanelPtr == 0)
                throw new InvalidOperationException("The preview surface is not ready.");
            if (!AndroidPhoneSourceService.CanSwitchSession(IsPhoneSourceRecordingActive))
                throw new InvalidOperationException(L10n.L("error/cannot_switch_recording"));

            // The generation is bumped before waiting on the gate. A call that arrives while an
            // older one is still queued or running makes every later generation check in that
            // older call fail.
            long transitionGeneration;
            lock (_phoneSourceTransitionLock)
            {
                transitionGeneration = ++_phoneSourceTransitionGeneration;
            }

            // Only one start transition runs at a time. The gate is released in the outer finally
            // on every path.
            await _captureStartTransitionGate.WaitAsync(cancellationToken).ConfigureAwait(true);
            try
            {
                EnsurePhoneSourceTransitionCurrent(transitionGeneration, cancellationToken);
                if (_activeBackend == CaptureBackend.PhoneSource)
                {
                    // A running phone source is stopped through the replacement path, which
                    // returns false when this generation has already been superseded during the
                    // stop.
                    if (!StopPhoneSourceForReplacementCore(transitionGeneration))
                    {
                        throw new OperationCanceledException(
                            "Phone source start was superseded while stopping its previous graph.",
                            cancellationToken);
                    }
                }
                else if (IsCapturing || _activeBackend != CaptureBackend.None || IsNativeStartInProgress)
                {
                    // Any other backend, or a native start still in flight, is stopped before the
                    // phone graph is built.
                    await StopAsyncInternal(false, transitionGeneration).ConfigureAwait(true);
                }

                EnsurePhoneSourceTransitionCurrent(transitionGeneration, cancellationToken);
                // Waits up to three seconds for earlier native teardown to finish. Starting the
                // decoder while the previous graph is still stopping is refused instead.
                bool nativeStopped = await WaitForNativeStopTransitionsAsync(TimeSpan.FromSeconds(3)).ConfigureAwait(true);
                EnsurePhoneSourceTransitionCurrent(transitionGeneration, cancellationToken);
                if (!nativeStopped)
                {
                    Logger.Log("PhoneSource", "Native teardown did not finish before PRIRILIA Link start; decoder start refused");
                    throw new InvalidOperationException("The previous capture source is still stopping. Please retry PRIRILIA Link.");
                }

                // Format evidence is keyed to this generation, and the finally clears it under the
                // same key if publication never happens.
                BeginPhoneSourceFormatEvidence(transitionGeneration, width, height, fps);

                NativeStartLease startLease;
                // The lease is taken under the same lock that guards the generation, so no newer
                // start can bump the generation between this check and Begin.
                lock (_phoneSourceTransitionLock)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (transitionGeneration != _phoneSourceTransitionGeneration)
                    {
                        throw new OperationCanceledException(
                            "Phone source start was superseded before native initialization.",
                            cancellationToken);
                    }
                    startLease = _nativeStartFence.Begin();
                }

                // Decides whether the inner finally undoes the audio sink and format evidence.
                bool published = false;
                try
                {
                    ThrowIfNativeCaptureBlocked();
                    // The sink is created once and then reused by later starts. It is prepared
                    // before the native callbacks are registered.
                    await (_phoneSourceAudioSink ??= new CaptureCorePhoneAudioSink(this))
                        .PrepareForPhoneSourceAsync(cancellationToken)
                        .ConfigureAwait(true);
                    EnsurePhoneSourceTransitionCurrent(transitionGeneration, cancellationToken);
                    EnsurePhoneSourceCallbacks();

                    if (!_nativeCoreInitialized)
                    {
                        // Captures the lifecycle generation, so an initialization that overlaps a
                        // lifecycle change is not marked as done.
                        var lifecycleGeneration = Volatile.Read(ref _lifecycleGeneration);
                        bool phoneNativeWorkStarted = false;
                        // The callback sets the flag only once native work has actually begun, and
                        // cc_shutdown is called only in that case.
                        int initResult = await InvokeCcInitOnUiThreadAsync(
                                startLease,
                                () => phoneNativeWorkStarted = true)
                            .ConfigureAwait(true);

                        if (!_nativeStartFence.IsCurrent(startLease))
                            throw new OperationCanceledException($"native_start_generation_{startLease.Generation}_phone_init_superseded");

                        if (initResult != 0)
                        {
                            if (phoneNativeWorkStarted)
                            {
                                // The shutdown runs only if this lease can still publish, so a
                                // stale start cannot shut down a core that a newer start owns. Its
                                // exceptions are ignored so that the initialization error below is
                                // what surfaces.
                                _nativeStartFence.TryPublish(startLease, () =>
                                {
                                    try
                                    {
                                        CaptureCore.cc_shutdown();
                                    }
                                    catch
                                    {
                                    }
                                });
                            }
                            // X8 prints the result as eight hex digits. For example, a result of
                            // -1 appears as 0xFFFFFFFF.
                            throw new InvalidOperationException($"capture_core initialization failed: 0x{initResult:X8}");
                        }

                        bool generationCurrent = false;
                        bool lifecyclePublished = false;
                        bool initPublished = false;
                        lock (_phoneSourceTransitionLock)
                        {
                            if (transitionGeneration == _phoneSourceTransitionGeneration)
                            {
                                generationCurrent = true;
                                // _nativeCoreInitialized becomes true only when the lease is still
                                // current, the generation matches and the lifecycle generation is
                                // unchanged. All three must hold, or the core this call brought up
                                // is shut down inside the lock.
                                initPublished = _nativeStartFence.TryPublish(startLease, () =>
                                {
                                    if (Volatile.Read(ref _lifecycleGeneration) != lifecycleGeneration)
                                        return;
                                    _nativeCoreInitialized = true;
                                    lifecyclePublished = true;
                                });
                            }
                            if ((!initPublished || !generationCurrent || !lifecyclePublished) && phoneNativeWorkStarted)
                            {
                                try
                                {
                                    CaptureCore.cc_shutdown();
                                }
                                catch
                                {
                                }
                            }
                        }
                        if (!initPublished || !generationCurrent || !lifecyclePublished)
                            throw new OperationCanceledException($"native_start_generation_{startLease.Generation}_phone_init_publish_rejected");
                    }

                    EnsurePhoneSourceTransitionCurrent(transitionGeneration, cancellationToken);
                    lock (_phoneSourceTransitionLock)
                    {
                        EnsurePhoneSourceTransitionCurrent(transitionGeneration, cancellationToken);
                        // The resize goes through the fence while the lock is held, so a
                        // superseded start cannot resize a preview that a newer start now owns.
                        if (!_nativeStartFence.TryPublish(startLease, () => ResizeNativePreview(width, height)))
                        {
                            throw new OperationCanceledException(
                                "Phone preview resize owner was superseded.",
                                cancellationToken);
                        }
                    }

                    // The session is prepared now but only activated at admission. Until then the
                    // binding stays null, so no frame session is bound to the new graph.
                    var deliveredFrameSession = PrepareDeliveredFrameSession();
                    Volatile.Write(ref _nativeFrameSessionBinding, null);
                    // Expected dimensions, codec padding allowance, rejection records and
                    // first-frame tracking are reset for the new stream before native start.
                    Volatile.Write(ref _expectedNativeFrameWidth, width);
                    Volatile.Write(ref _expectedNativeFrameHeight, height);
                    Volatile.Write(ref _allowNativeCodecPadding, 1);
                    Volatile.Write(ref _lastRejectedNativeFrameWidth, 0);
                    Volatile.Write(ref _lastRejectedNativeFrameHeight, 0);
                    _firstNativeFrameArmed = true;
                    _nativeFrameCount = 0L;
                    _hasReceivedFrame = false;
                    // The unique request id lets a failed or cancelled start be abandoned by id
                    // further down.
                    var requestId = Interlocked.Increment(ref _nextPhoneStartRequest);

                    bool startSucceeded = false;
                    int startResult;
                    try
                    {
                        Task<int> startTask;
                        lock (_phoneSourceTransitionLock)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            if (transitionGeneration != _phoneSourceTransitionGeneration || !_nativeStartFence.IsCurrent(startLease))
                            {
                                throw new OperationCanceledException(
                                    "Phone source start was superseded before native admission.",
                                    cancellationToken);
                            }
                            // The native start is launched inside the lock, right after the
                            // generation and lease checks, and runs under an eight-second
                            // deadline. It is awaited outside the lock because C# does not allow
                            // await inside lock.
                            startTask = NativeCaptureStartDeadline.RunAsync(
                                () => CaptureCore.cc_start_phone_source_ex(width, height, fps, requestId),
                                TimeSpan.FromSeconds(8),
                                "phone source start",
                                TrackNativeStartOperation);
                        }
                        startResult = await startTask.ConfigureAwait(true);
                        startSucceeded = startResult == 0;
                        // A cancellation that arrives after a successful start still enters the
                        // catch below, which then stops the graph that was built.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    catch (Exception ex) when (ex is NativeRestartRequiredException || ex is OperationCanceledException)
                    {
                        // A graph that started but was cancelled must be stopped. A start that
                        // never succeeded is abandoned by its request id instead.
                        if (startSucceeded)
                            StopUnpublishedPhoneSourceGraph();
                        else
                            CaptureCore.cc_abandon_phone_source_start(requestId);
                        throw;
                    }

                    if (startResult != 0)
                        throw new InvalidOperationException($"H.264 phone source failed: 0x{startResult:X8}");

                    // Optional hook that runs between native start and publication. If it fails or
                    // cancellation follows, the unpublished graph is torn down.
                    var publicationBarrier = PhoneSourceNativeStartPublicationBarrierForTesting;
                    if (publicationBarrier != null)
                    {
                        try
                        {
                            await publicationBarrier().ConfigureAwait(true);
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        catch
                        {
                            StopUnpublishedPhoneSourceGraph();
                            throw;
                        }
                    }

                    // The monitor generation is read once and used both for the frame-session
                    // binding and for presentation admission.
                    var monitorGeneration = CaptureCore.cc_get_monitor_generation();
                    bool admitted = false;
                    bool graphReleased = false;
                    lock (_phoneSourceTransitionLock)
                    {
                        if (!cancellationToken.IsCancellationRequested
                            && transitionGeneration == _phoneSourceTransitionGeneration
                            && _nativeStartFence.IsCurrent(startLease))
                        {
                            // Service state is set provisionally before admission. A nonzero
                            // admission result or an exception rolls it back through the binding.
                            var binding = new NativeFrameSessionBinding(monitorGeneration, deliveredFrameSession, null);
                            Volatile.Write(ref _nativeFrameSessionBinding, binding);
                            ActivateDeliveredFrameSession(deliveredFrameSession);
                            CurrentWidth = width;
                            CurrentHeight = height;
                            CurrentFps = fps;
                            MeasuredFps = 0d;
                            PixelFormat = "NV12";
                            ColorSpace = "BT.709";
                            CaptureStartedAt = DateTime.UtcNow;
                            IsCapturing = true;
                            _activeBackend = CaptureBackend.PhoneSource;

                            int admission;
                            try
                            {
                                admission = CaptureCore.cc_admit_presentation_generation(monitorGeneration);
                            }
                            catch
                            {
                                RollbackProvisionalPhonePresentationLocked(binding);
                                throw;
                            }

                            if (admission != 0)
                            {
                                RollbackProvisionalPhonePresentationLocked(binding);
                                graphReleased = true;
                            }
                            else
                            {
                                admitted = true;
                                published = true;
                                // Binding, the backend event and the state notification all happen
                                // inside the lock, only after a successful admission.
                                SelvoNor.Studio.StudioSession.BindNativePrimary(this);
                                ActiveBackendChanged?.Invoke(this, CaptureBackend.PhoneSource);
                                PublishStateChanged(true, null);
                            }
                        }
                        else
                        {
                            // Superseded or cancelled at the last check: the native graph is
                            // stopped and never published.
                            StopUnpublishedPhoneSourceGraph();
                            graphReleased = true;
                        }
                    }

                    if (!admitted)
                    {
                        // A graph that has not already been released is stopped here before the
                        // superseded start reports cancellation.
                        if (!graphReleased)
                            StopUnpublishedPhoneSourceGraph();
                        throw new OperationCanceledException(
                            "Phone source start was superseded before backend publication.",
                            cancellationToken);
                    }

                    var status = PhoneSourceService.CurrentStatus;
                    Logger.Log(
                        "PhoneSource",
                        $"Native phone source ready: device='{status.DeviceLabel ?? "Android"}' "
                        + $"transport={status.Transport} control={status.ControlAvailable} "
                        + $"audio={status.AudioState} {width}x{height}@{fps:F1} H.264->NV12");
                }
                finally
                {
                    try
                    {
                        // The inner finally still clears the evidence and completes the lease even
                        // if stopping the audio sink throws.
                        if (!published && _phoneSourceAudioSink != null)
                            await _phoneSourceAudioSink.StopAsync().ConfigureAwait(true);
                    }
                    finally
                    {
                        if (!published)
                            ClearCaptureFormatEvidenceOwner(CaptureFormatEvidenceOwnerKind.PhoneSource, transitionGeneration);
                        // The lease is completed on every path out of this block, whether or not
                        // publication happened.
                        _nativeStartFence.Complete(startLease);
                    }
                }
            }
            finally
            {
                _captureStartTransitionGate.Release();
            }
        }

        private async Task StopMediaFoundationCaptureAsync()
        {
            // Sessions are invalidated and the stop flag set before the reader is disposed, so the
            // read loops see the stop as soon as they unblock.
            InvalidateMFVideoSession();
            _mfStopRequested = true;
            InvalidateMFAudioSession();
            HasMFAudioStream = false;

            Logger.Log("Capture", "MF: Disposing reader to unblock ReadSample...");
            // Disposing the reader under the lifecycle lock is what unblocks a pending ReadSample
            // in the read thread.
            lock (_mfLifecycleLock)
            {
                try
                {
                    _mfReader?.Dispose();
                }
                catch
                {
                }
                _mfReader = null;
            }

            if (_mfReadThread != null)
            {
                var readThread = _mfReadThread;
                _mfReadThread = null;
                // The join runs through Task.Run so the caller is not blocked. Its result goes to
                // the quiescence gate, which the log message says requires a process restart if
                // the thread did not join.
                bool joined = await Task.Run(() => readThread.Join(2000));
                if (joined)
                    Logger.Log("Capture", "MF: Read thread exited cleanly");
                else
                    Logger.Log("Capture", "MF: Read thread did not exit in 2s; process restart required");
                MFReadThreadQuiescenceGate.RequireJoined(joined);
            }

            if (_mfAudioThread != null)
            {
                var audioThread = _mfAudioThread;
                _mfAudioThread = null;
                // The audio thread gets one second, and its join result is not checked.
                await Task.Run(() => audioThread.Join(1000));
            }

            CleanupMFAudioOnlyResources(null);

            lock (_mfLifecycleLock)
            {
                try
                {
                    // The source is disposed only after both threads have been joined or timed
                    // out.
                    _mfSource?.Dispose();
                }
                catch
                {
                }
                _mfSource = null;
            }

            // The writer thread is stopped before the recorders it may be feeding are disposed.
            StopWriterThread();

            SinkWriterRecorder? sinkRecorder;
            SinkWriterRecorder? replayRecorder;
            // The recorders are detached under the lock and then stopped and disposed outside it.
            lock (_recorderLock)
            {
                sinkRecorder = _sinkRecorder;
                replayRecorder = _replayRecorder;
                _sinkRecorder = null;
                _sinkRecordingPath = null;
                _replayRecorder = null;
                _replayTempPath = null;
            }
            sinkRecorder?.Stop();
            sinkRecorder?.Dispose();
            replayRecorder?.Stop();
            replayRecorder?.Dispose();

            // D3D11 resources are released last, after everything that may use them has stopped.
            CleanupD3D11();
        }
    }
}

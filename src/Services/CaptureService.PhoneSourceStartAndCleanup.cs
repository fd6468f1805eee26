/*
 * Starts the phone-stream capture source and tears down the media-reader, recorder and Direct3D
 * resources this class owns. StartAsync increments a transition generation under
 * _phoneSourceTransitionLock and holds _captureStartTransitionGate for the whole start. It stops
 * whatever source is active, waits for native teardown, initializes the native core if needed,
 * resizes the preview, starts the native phone graph, and publishes the new backend state under
 * the lock. After each await it re-checks the generation, cancellation and a native start lease,
 * so a newer start or stop wins and the older attempt unwinds its native work.
 * CleanupOwnedServicesAsync releases resources in dependency order: reader, threads, source,
 * recorders, then Direct3D.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;
using static SelvoNor.Interop.CaptureCore;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    /// <summary>
    /// Throws ObjectDisposedException when disposed and InvalidOperationException when the preview
    /// surface is missing, switching is refused, or native work fails. Throws
    /// OperationCanceledException when a later transition supersedes this one.
    /// </summary>
    public async Task StartAsync(
        int width,
        int height,
        double fps,
        System.Threading.CancellationToken cancellationToken = default)
    {
        if (IsDisposed)
            throw new System.ObjectDisposedException(nameof(CaptureService));
        // A zero panel pointer means no preview surface has been attached yet.
        if (_swapChainPanelPtr == 0)
            throw new InvalidOperationException("The preview surface is not ready.");
        if (!AndroidPhoneSourceService.CanSwitchSession(IsPhoneSourceRecordingActive))
            throw new InvalidOperationException(L10n.L("error/cannot_switch_recording"));

        // The generation is claimed before waiting on the gate, so a newer call supersedes a
        // waiting older one. For example, call A takes 5 and waits, then call B takes 6; when A
        // resumes, its checks compare 5 with 6 and it cancels.
        long lifecycleGeneration;
        object lifecycleGate = _phoneSourceTransitionLock;
        lock (lifecycleGate)
            lifecycleGeneration = ++_phoneSourceTransitionGeneration;

        // The flag stays false if WaitAsync throws, so the outer finally releases the gate only
        // when this call actually holds it.
        bool startTransitionHeld = false;
        await _captureStartTransitionGate.WaitAsync(cancellationToken)
            .ConfigureAwait(true);
        startTransitionHeld = true;
        try
        {
        EnsurePhoneSourceTransitionCurrent(lifecycleGeneration, cancellationToken);
        // Switching in either direction requires the old source to be fully
        // closed first.
        if (_activeBackend == CaptureBackend.PhoneSource)
        {
            // Replacing a phone source uses the core stop helper, which reports false when a newer
            // transition took over. Other backends stop with publishIdle false, so no idle state
            // is announced between the two sources.
            if (!StopPhoneSourceForReplacementCore(lifecycleGeneration))
                throw new OperationCanceledException(
                    "Phone source start was superseded while stopping its previous graph.",
                    cancellationToken);
        }
        else if (IsCapturing || _activeBackend != CaptureBackend.None || IsNativeStartInProgress)
            await StopAsyncInternal(publishIdle: false, lifecycleGeneration)
                .ConfigureAwait(true);

        EnsurePhoneSourceTransitionCurrent(lifecycleGeneration, cancellationToken);
        // Starting the decoder while the previous native graph is still stopping is refused after
        // a three-second wait.
        bool nativeStopCompleted = await WaitForNativeStopTransitionsAsync(
            TimeSpan.FromSeconds(3)).ConfigureAwait(true);
        EnsurePhoneSourceTransitionCurrent(lifecycleGeneration, cancellationToken);
        if (!nativeStopCompleted)
        {
            Logger.Log("PhoneSource",
                "Native teardown did not finish before PRIRILIA Link start; decoder start refused");
            throw new InvalidOperationException(
                "The previous capture source is still stopping. Please retry PRIRILIA Link.");
        }
        // Evidence is begun for this generation, and the outer finally clears it unless the source
        // is handed off.
        BeginPhoneSourceFormatEvidence(lifecycleGeneration, width, height, fps);
        NativeStartLease nativeStartLease;
        lock (lifecycleGate)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (lifecycleGeneration != _phoneSourceTransitionGeneration)
                throw new OperationCanceledException(
                    "Phone source start was superseded before native initialization.",
                    cancellationToken);
            // The lease is taken under the same lock as the generation check, so no newer
            // transition can slip in between the two steps.
            nativeStartLease = _nativeStartFence.Begin();
        }
        // This becomes true only after successful publication, and it decides whether the finally
        // block stops the audio sink and clears format evidence.
        bool phoneSourceHandedOff = false;
        try
        {
            ThrowIfNativeCaptureBlocked();
            // The sink is created once and then reused by later starts.
            await (_phoneSourceAudioSink
                   ??= new CaptureCorePhoneAudioSink(this))
                .PrepareForPhoneSourceAsync(cancellationToken)
                .ConfigureAwait(true);
            EnsurePhoneSourceTransitionCurrent(lifecycleGeneration, cancellationToken);
            EnsurePhoneSourceCallbacks();
            if (!_nativeCoreInitialized)
            {
                // The snapshot lets publication detect a lifecycle change, such as a stop, that
                // happened during initialization.
                long nativeLifecycleGeneration = Volatile.Read(ref _lifecycleGeneration);
                bool phoneNativeWorkStarted = false;
                // The callback marks that native work began, so cc_shutdown runs on failure only
                // when there is something to shut down.
                int initHr = await InvokeCcInitOnUiThreadAsync(
                    nativeStartLease,
                    () => phoneNativeWorkStarted = true).ConfigureAwait(true);
                if (!_nativeStartFence.IsCurrent(nativeStartLease))
                    throw new OperationCanceledException(
                        $"native_start_generation_{nativeStartLease.Generation}_phone_init_superseded");
                // A failed result is reported as eight hex digits; for example, 1 becomes
                // 0x00000001.
                if (initHr != 0)
                {
                    if (phoneNativeWorkStarted)
                    {
                        _nativeStartFence.TryPublish(
                            nativeStartLease,
                            () =>
                            {
                                try { cc_shutdown(); } catch { }
                            });
                    }
                    throw new InvalidOperationException(
                        $"capture_core initialization failed: 0x{initHr:X8}");
                }
                // Admit the initialized graph exactly once. If this generation
                // was superseded between initialization and publication, shut
                // the native core down before a newer start may reuse it.
                bool retainPhoneInitializedCore = false;
                // The initialized core is kept only when all three flags end up true. Otherwise it
                // is shut down inside the lock, before any newer start can reuse it.
                bool nativeLifecyclePublished = false;
                bool phoneLifecyclePublished = false;
                lock (lifecycleGate)
                {
                    if (lifecycleGeneration == _phoneSourceTransitionGeneration)
                    {
                        retainPhoneInitializedCore = true;
                        phoneLifecyclePublished = _nativeStartFence.TryPublish(
                            nativeStartLease,
                            () =>
                            {
                                nativeLifecyclePublished =
                                    Volatile.Read(ref _lifecycleGeneration) == nativeLifecycleGeneration;
                                if (nativeLifecyclePublished)
                                    _nativeCoreShutdownOwnerActive = true;
                            });
                    }
                    if ((!phoneLifecyclePublished ||
                         !retainPhoneInitializedCore ||
                         !nativeLifecyclePublished) &&
                        phoneNativeWorkStarted)
                    {
                        try { cc_shutdown(); } catch { }
                    }
                }
                if (!phoneLifecyclePublished ||
                    !retainPhoneInitializedCore ||
                    !nativeLifecyclePublished)
                    throw new OperationCanceledException(
                        $"native_start_generation_{nativeStartLease.Generation}_phone_init_publish_rejected");
            }

            EnsurePhoneSourceTransitionCurrent(lifecycleGeneration, cancellationToken);
            // The resize runs through TryPublish, so it happens only while this lease is still
            // current.
            lock (lifecycleGate)
            {
                EnsurePhoneSourceTransitionCurrent(lifecycleGeneration, cancellationToken);
                if (!_nativeStartFence.TryPublish(
                        nativeStartLease,
                        () => ResizePhonePreview(width, height)))
                    throw new OperationCanceledException(
                        "Phone preview resize owner was superseded.",
                        cancellationToken);
            }
            // Frame validation state is reset for the new session: expected size, codec padding
            // allowed, first-frame arming and counters. The binding is cleared so no binding from
            // the previous session stays in place.
            ulong phoneFrameGeneration = PrepareDeliveredFrameSession();
            Volatile.Write(ref _nativeFrameSessionBinding, null);
            Volatile.Write(ref _expectedNativeFrameWidth, width);
            Volatile.Write(ref _expectedNativeFrameHeight, height);
            Volatile.Write(ref _allowNativeCodecPadding, 1);
            Volatile.Write(ref _lastRejectedNativeFrameWidth, 0);
            Volatile.Write(ref _lastRejectedNativeFrameHeight, 0);
            _firstNativeFrameArmed = true;
            _nativeFrameCount = 0;
            _hasReceivedFrame = false;
            // Each attempt gets its own request id, which both the start call and the abandon call
            // receive.
            int phoneStartRequestId = Interlocked.Increment(ref _nextPhoneStartRequest);
            bool phoneStartResultAccepted = false;
            int phoneStartHr;
            try
            {
                Task<int> phoneStartTask;
                lock (lifecycleGate)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (lifecycleGeneration != _phoneSourceTransitionGeneration ||
                        !_nativeStartFence.IsCurrent(nativeStartLease))
                        throw new OperationCanceledException(
                            "Phone source start was superseded before native admission.",
                            cancellationToken);
                    // The native start is admitted under the lock after a final check, bounded by
                    // an eight-second deadline, and awaited outside the lock.
                    phoneStartTask = NativeCaptureStartDeadline.RunAsync(
                        () => cc_start_phone_source(phoneStartRequestId, width, height, fps),
                        TimeSpan.FromSeconds(8),
                        "phone source start",
                        TrackNativeStartOperation);
                }
                phoneStartHr = await phoneStartTask.ConfigureAwait(true);
                // If the native start succeeded but cancellation follows, the started graph is
                // stopped; otherwise the pending request is abandoned by its id.
                phoneStartResultAccepted = phoneStartHr == 0;
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception exception)
                when (exception is NativeRestartRequiredException ||
                      exception is OperationCanceledException)
            {
                if (phoneStartResultAccepted)
                    StopUnpublishedPhoneSourceGraph();
                else
                    cc_abandon_phone_source_start(phoneStartRequestId);
                throw;
            }
            if (phoneStartHr != 0)
                throw new InvalidOperationException(
                    $"H.264 phone source failed: 0x{phoneStartHr:X8}");
            // An optional hook is awaited before publication; if it throws or cancellation is
            // requested, the started graph is stopped.
            var phoneSourceBarrier = PhoneSourceNativeStartPublicationBarrierForTesting;
            if (phoneSourceBarrier is not null)
            {
                try
                {
                    await phoneSourceBarrier().ConfigureAwait(true);
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch
                {
                    StopUnpublishedPhoneSourceGraph();
                    throw;
                }
            }

            // The monitor generation is read outside the lock and bound, together with the frame
            // generation, into the new frame session.
            ulong phoneGeneration = cc_get_monitor_generation();
            bool phoneWasPublished = false;
            bool preserveProvisionalPhonePresentation = false;
            lock (lifecycleGate)
            {
                // Backend state is published only if the call was not cancelled and both the
                // generation and the lease are still current; otherwise the graph is stopped here.
                if (!cancellationToken.IsCancellationRequested &&
                    lifecycleGeneration == _phoneSourceTransitionGeneration &&
                    _nativeStartFence.IsCurrent(nativeStartLease))
                {
                    var phoneFrameSession = new NativeFrameSessionBinding(
                        phoneGeneration,
                        phoneFrameGeneration);
                    Volatile.Write(ref _nativeFrameSessionBinding, phoneFrameSession);
                    ActivateDeliveredFrameSession(phoneFrameGeneration);
                    CurrentWidth = width;
                    CurrentHeight = height;
                    CurrentFps = fps;
                    MeasuredFps = 0.0;
                    PixelFormat = "NV12";
                    ColorSpace = "BT.709";
                    CaptureStartedAt = DateTime.UtcNow;
                    IsCapturing = true;
                    _activeBackend = CaptureBackend.PhoneSource;
                    // State is set before the presentation generation is admitted, and rolled back
                    // if admission throws or returns nonzero.
                    int phonePresentationResult;
                    try
                    {
                        phonePresentationResult =
                            cc_admit_presentation_generation(
                                phoneGeneration);
                    }
                    catch
                    {
                        RollbackProvisionalPhonePresentationLocked(
                            phoneFrameSession);
                        throw;
                    }
                    if (phonePresentationResult != 0)
                    {
                        RollbackProvisionalPhonePresentationLocked(
                            phoneFrameSession);
                        // Setting this flag skips the stop call below for this rollback path.
                        preserveProvisionalPhonePresentation = true;
                    }
                    else
                    {
                        // Once handed off, the audio sink and format evidence are kept by the
                        // finally block.
                        phoneWasPublished = true;
                        phoneSourceHandedOff = true;
                        StudioSession.BindNativePrimary(this);
                        ActiveBackendChanged?.Invoke(this, CaptureBackend.PhoneSource);
                        PublishStateChanged(true);
                    }
                }
                else
                {
                    StopUnpublishedPhoneSourceGraph();
                    // The graph has already been stopped inside the lock, so the stop below is
                    // skipped.
                    preserveProvisionalPhonePresentation = true;
                }
            }
            if (!phoneWasPublished)
            {
                if (!preserveProvisionalPhonePresentation)
                    StopUnpublishedPhoneSourceGraph();
                throw new OperationCanceledException(
                    "Phone source start was superseded before backend publication.",
                    cancellationToken);
            }
            var phoneSourceStatus = PhoneSourceService.CurrentStatus;
            Logger.Log("PhoneSource",
                $"Native phone source ready: device='{phoneSourceStatus.DeviceLabel ?? "Android"}' " +
                $"transport={phoneSourceStatus.Transport} control={phoneSourceStatus.ControlAvailable} " +
                $"audio={phoneSourceStatus.AudioState} " +
                $"{width}x{height}@{fps:F1} H.264->NV12");
        }
        finally
        {
            // The nested finally completes the lease even if stopping the audio sink throws.
            try
            {
                if (!phoneSourceHandedOff && _phoneSourceAudioSink is not null)
                    await _phoneSourceAudioSink.StopAsync().ConfigureAwait(true);
            }
            finally
            {
                if (!phoneSourceHandedOff)
                    ClearCaptureFormatEvidenceOwner(
                        CaptureFormatEvidenceOwnerKind.PhoneSource,
                        lifecycleGeneration);
                _nativeStartFence.Complete(nativeStartLease);
            }
        }
        return;
        }
        finally
        {
            // Released only when WaitAsync succeeded.
            if (startTransitionHeld)
                _captureStartTransitionGate.Release();
        }
    }

    /// <summary>
    /// Sessions are invalidated and the stop flag is set first. The reader is then disposed so a
    /// blocking read can return, which lets both threads be joined before the source is disposed.
    /// Recorders and Direct3D resources are released last.
    /// </summary>
    private async Task CleanupOwnedServicesAsync()
    {
        InvalidateMFVideoSession();
        _mfStopRequested = true;
        InvalidateMFAudioSession();
        HasMFAudioStream = false;

        Logger.Log("Capture", "MF: Disposing reader to unblock ReadSample...");
        // Disposal errors are ignored and the field is nulled under the lifecycle lock, so later
        // accessors under the same lock see no reader.
        lock (_mfLifecycleLock)
        {
            try { _mfReader?.Dispose(); } catch { }
            _mfReader = null;
        }
        if (_mfReadThread is Thread readThread)
        {
            _mfReadThread = null;
            // Join runs on the thread pool so the caller's thread is not blocked. It returns false
            // after two seconds without exit, and that result is passed to the quiescence gate.
            bool readThreadExited = await Task.Run(() => readThread.Join(2000))
                .ConfigureAwait(true);
            if (readThreadExited)
                Logger.Log("Capture", "MF: Read thread exited cleanly");
            else
                Logger.Log("Capture",
                    "MF: Read thread did not exit in 2s; process restart required");
            MFReadThreadQuiescenceGate.RequireJoined(readThreadExited);
        }
        if (_mfAudioThread is Thread audioThread)
        {
            _mfAudioThread = null;
            // The audio thread gets one second, and the join result is not checked.
            await Task.Run(() => audioThread.Join(1000)).ConfigureAwait(true);
        }
        CleanupMFAudioOnlyResources(null);
        lock (_mfLifecycleLock)
        {
            try { _mfSource?.Dispose(); } catch { }
            _mfSource = null;
        }

        StopWriterThread();
        SinkWriterRecorder? sinkRecorder;
        SinkWriterRecorder? replayRecorder;
        // References are taken and nulled under the lock, then stopped and disposed outside it, so
        // the lock is not held during recorder shutdown.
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

        CleanupD3D11();
    }
}

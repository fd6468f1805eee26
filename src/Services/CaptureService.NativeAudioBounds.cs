/*
 * Gates user-visible publication, native audio start and stop, and capture bookkeeping on
 * generation counters and leases, so work from a stopped or replaced session has no effect.
 * First-frame publication takes a token bound to either the native start context or the phone
 * binding, and runs on the UI dispatcher when one exists. MF video and audio sessions, audio
 * recovery and the reboot-required marker each compare a caller's generation with the current one.
 * Recording writes snapshot the active writers and re-check them under an admission lock before
 * queueing. Native audio start and stop share one transition gate, whose release is deferred to
 * native completion when a deadline passes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using Microsoft.UI.Dispatching;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    private void RetireCurrentCaptureStartPublicationContext(string reason)
    {
        // The context is read once so the null check and the retire call act on the same instance.
        // When no context is active this does nothing.
        var context = Volatile.Read(ref _captureStartPublicationContext);
        if (context is not null)
            RetireCaptureStartPublicationContext(context, reason);
    }

    /// <summary>
    /// Captures the active first-frame publication authority without exposing
    /// the mutable source instance as the caller's authority boundary.
    /// </summary>
    internal CapturePublicationToken? CaptureCurrentPublication()
    {
        // A native start context takes precedence over the phone binding. The generation is
        // captured here, so the deferred publish delegate checks against the generation at token
        // creation, not whatever is current later.
        var publicationContext = Volatile.Read(ref _captureStartPublicationContext);
        if (publicationContext is not null)
        {
            var nativeGeneration = publicationContext.NativePresentationGeneration;
            var nativeToken = new CapturePublicationToken(
                nativeGeneration,
                publish => TryPublishCapturedNativePresentation(
                    publicationContext,
                    nativeGeneration,
                    publish));
            // A token that is already stale is turned into null, so callers never hold an
            // authority that cannot publish.
            return nativeToken.IsCurrent ? nativeToken : null;
        }

        // The phone path applies only when no native context exists. A binding that carries its
        // own publication context, or whose source generation is 0, yields no token.
        var phoneBinding = Volatile.Read(ref _nativeFrameSessionBinding);
        if (phoneBinding is null ||
            phoneBinding.PublicationContext is not null ||
            phoneBinding.SourceGeneration == 0UL)
            return null;

        var phoneToken = new CapturePublicationToken(
            phoneBinding.SourceGeneration,
            publish => TryPublishCapturedPhonePresentation(phoneBinding, publish));
        return phoneToken.IsCurrent ? phoneToken : null;
    }

    /// <summary>
    /// Runs a first-frame UI publication only while the capture generation
    /// remains current. A false return means stopped, disposed, panel-invalid,
    /// or superseded publications must not mutate user-visible overlay state.
    /// </summary>
    internal bool TryPublishCurrentNativePresentation(Action publish)
    {
        ArgumentNullException.ThrowIfNull(publish);

        // A token whose NativePresentationGeneration is 0 is refused even if it reports itself
        // current, so publish never runs without a nonzero generation.
        var token = CaptureCurrentPublication();
        return token is { NativePresentationGeneration: not 0 } &&
            token.TryPublish(publish);
    }

    private bool TryPublishNativeAndCaptureStart(
        NativeStartLease nativeLease,
        CaptureSessionSnapshot captureSession,
        Action publish)
    {
        // Without a start context for this session snapshot, nothing is published and publish is
        // never called.
        var publicationContext = CaptureStartContext(captureSession);
        if (publicationContext is null)
            return false;

        // nativePublished stays false if TryPublishCaptureContext never invokes the delegate.
        // Success therefore needs both the capture-context gate and the native start gate to
        // accept.
        var nativePublished = false;
        var capturePublished = TryPublishCaptureContext(
            publicationContext,
            () => nativePublished = CaptureStartPublicationGate.TryPublish(
                _nativeStartFence,
                nativeLease,
                _captureSessionGate,
                captureSession,
                publish));
        return capturePublished && nativePublished;
    }

    private Task<bool> TryPublishNativeStartOnUiThreadAsync(
        NativeStartLease nativeLease,
        CaptureSessionSnapshot captureSession,
        Action publish)
    {
        // With no dispatcher, or when already on the UI thread, the publication runs inline.
        // Exceptions are logged and turned into false, so the returned task never faults.
        var dispatcher = _uiDispatcher;
        if (dispatcher is null || dispatcher.HasThreadAccess)
        {
            try
            {
                return Task.FromResult(
                    TryPublishNativeAndCaptureStart(nativeLease, captureSession, publish));
            }
            catch (Exception ex)
            {
                Logger.Error("NativeCore", ex, "native start publication failed");
                return Task.FromResult(false);
            }
        }

        // RunContinuationsAsynchronously keeps the awaiting caller's continuation from running on
        // the UI thread inside the dispatcher callback.
        var completion = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        // If the dispatcher rejects the work item, publish never runs and the task completes with
        // false at once.
        if (!dispatcher.TryEnqueue(() =>
            {
                try
                {
                    completion.TrySetResult(
                        TryPublishNativeAndCaptureStart(nativeLease, captureSession, publish));
                }
                catch (Exception ex)
                {
                    Logger.Error("NativeCore", ex, "native start UI publication failed");
                    completion.TrySetResult(false);
                }
            }))
        {
            Logger.Log("NativeCore", "native start UI publication skipped — dispatcher unavailable");
            completion.TrySetResult(false);
        }
        return completion.Task;
    }

    // ──────────────────────────────────────────────────────────────
    // Native <-> managed dual-backend dispatch (CaptureCore.dll)
    // ──────────────────────────────────────────────────────────────

    /// <summary>Records the resize request so it can be replayed once the
    /// native core has been initialised, and applies it synchronously when
    /// the native core is already running.</summary>
    public void QueueNativeResize(int pxW, int pxH, float scaleX, float scaleY)
    {
        // After disposal the request is not even recorded.
        if (IsDisposed)
            return;

        // The size and scale are stored before the initialisation check, so a request that arrives
        // before the native core is up is still kept.
        _pendingResizeW = pxW;
        _pendingResizeH = pxH;
        _pendingScaleX = scaleX;
        _pendingScaleY = scaleY;

        if (!_nativeCoreInitialized)
            return;

        try
        {
            // A nonzero HRESULT is only logged, not thrown. The stored pending values stay as they
            // are.
            int hr = CaptureCore.cc_resize_swapchain(pxW, pxH, scaleX, scaleY);
            if (hr != 0)
                Logger.Log("Capture", $"cc_resize_swapchain({pxW}x{pxH} @{scaleX:F2}x{scaleY:F2}) hr=0x{hr:X8}");
        }
        catch (DllNotFoundException)
        {
            // Native core unavailable; nothing to resize.
        }
    }

    /// <summary>
    /// True when the active backend is CaptureCore.dll.
    /// </summary>
    public bool UseNativeCore => _useNativeCore;

    /// <summary>
    /// True when the native core could not be loaded.
    /// </summary>
    public bool IsNativeCoreUnavailable => _nativeCoreUnavailable;

    /// <summary>
    /// Sets the SrcSizeMode for the current capture session.
    /// </summary>
    public int InitialScaleMode { get; set; }

    /// <summary>
    /// Fires when the source video aspect (native dimensions) is reported.
    /// Tuple is (width, height).
    /// </summary>
    public event EventHandler<(int W, int H)>? SourceAspectChanged;

    /// <summary>
    /// Reads 0 while no MF video session is active, because invalidation zeroes the active value.
    /// </summary>
    public long MFVideoSessionGeneration =>
        Volatile.Read(ref _activeMFVideoSessionGeneration);

    private long BeginMFVideoSession()
    {
        // The counter only grows, while the active field holds the current session or 0. Example:
        // the second session gets 2; after invalidation the active value is 0, so a callback still
        // carrying 2 fails IsCurrentMFVideoSession.
        var generation = Interlocked.Increment(ref _mfVideoSessionGeneration);
        Volatile.Write(ref _activeMFVideoSessionGeneration, generation);
        return generation;
    }

    private void InvalidateMFVideoSession()
    {
        Interlocked.Exchange(ref _activeMFVideoSessionGeneration, 0);
    }

    private bool IsCurrentMFVideoSession(long sessionGeneration, Vortice.MediaFoundation.IMFSourceReader reader)
    {
        // A generation of 0 or below never matches. The generation check runs without the lock,
        // and the reader identity is then confirmed under _mfLifecycleLock, so a reader replaced
        // within the same generation is also rejected.
        if (sessionGeneration <= 0 ||
            sessionGeneration != Volatile.Read(ref _activeMFVideoSessionGeneration))
            return false;

        lock (_mfLifecycleLock)
            return ReferenceEquals(reader, _mfReader);
    }

    /// <summary>
    /// Clearing the stop flag and publishing the new generation under one lock keeps a concurrent
    /// invalidation from interleaving between the two writes.
    /// </summary>
    private long BeginMFAudioSession()
    {
        lock (_mfLifecycleLock)
        {
            _mfAudioStopRequested = false;
            var generation = Interlocked.Increment(ref _audioSessionGeneration);
            Volatile.Write(ref _mfAudioSessionGeneration, generation);
            return generation;
        }
    }

    private void InvalidateMFAudioSession()
    {
        lock (_mfLifecycleLock)
        {
            _mfAudioStopRequested = true;
            // Invalidation increments instead of zeroing, so each stop yields a generation that no
            // earlier reader holds.
            var generation = Interlocked.Increment(ref _audioSessionGeneration);
            Volatile.Write(ref _mfAudioSessionGeneration, generation);
        }
    }

    /// <summary>
    /// Both the MF and the shared audio generation must match. Example: Begin sets both to 5;
    /// ClearAudioRebootRequiredForNewSession moves the shared value to 6 and leaves the MF value at
    /// 5, so readers stay stale until BeginMFAudioSession runs again.
    /// </summary>
    private bool IsMFAudioSessionCurrent(long generation) =>
        generation == Volatile.Read(ref _mfAudioSessionGeneration) &&
        generation == CurrentAudioSessionGeneration &&
        !_mfAudioStopRequested && !IsDisposed;

    /// <summary>
    /// True if a MediaFoundation audio stream was successfully selected
    /// for the active capture.
    /// </summary>
    public bool HasMFAudioStream { get; private set; }
    public (int SampleRate, int BitsPerSample, int Channels) MFAudioFormat
    {
        get
        {
            // The three values are read from a single published instance, so they are never mixed
            // across two writes.
            var format = Volatile.Read(ref _sinkAudioFormat);
            return (format.SampleRate, format.BitsPerSample, format.Channels);
        }
        private set
        {
            lock (_sinkAudioFormatLock)
            {
                // Each set replaces the whole instance, always with the final flag false. The lock
                // orders it with ReadSinkAudioFormat.
                Volatile.Write(ref _sinkAudioFormat,
                    new SinkAudioFormat(value.SampleRate, value.BitsPerSample,
                        value.Channels, false));
            }
        }
    }

    private SinkAudioFormat ReadSinkAudioFormat()
    {
        lock (_sinkAudioFormatLock)
            return _sinkAudioFormat;
    }

    /// <summary>
    /// Forwarded MF native audio samples.
    /// </summary>
    public event EventHandler<MFAudioDataEventArgs>? MFAudioDataAvailable;

    /// <summary>
    /// Each commit gets a revision one higher than the previous one, taken atomically, so
    /// concurrent commits never share a revision.
    /// </summary>
    internal void CommitSoftwareOutput(byte[] bytes, float strength, float smoothing)
    {
        Volatile.Write(
            ref _committedSoftwareOutput,
            SoftwareOutputRecipe.Create(
                bytes,
                strength,
                smoothing,
                Interlocked.Increment(ref _softwareOutputRevision)));
    }

    private WriteItem CreateWriteItem(
        byte[] data,
        int length,
        bool isVideo,
        bool pooled)
    {
        // The current recording and replay writers, with their owner ids (0 when absent), are
        // captured at creation. TryEnqueueWriteItem later compares against them.
        var recording = Volatile.Read(ref _sinkRecorder);
        var replay = Volatile.Read(ref _replayRecorder);
        return new WriteItem(
            data,
            length,
            isVideo,
            pooled,
            DiagnosticCaptureGeneration,
            recording?.OwnerId ?? 0,
            replay?.OwnerId ?? 0,
            Stopwatch.GetTimestamp(),
            RecordingWriter: recording,
            ReplayWriter: replay);
    }

    private bool TryEnqueueWriteItem(
        BlockingCollection<WriteItem> queue,
        WriteItem item)
    {
        // Enter rather than TryEnter: a producer waits briefly behind writer admission so a busy
        // lock does not drop the item.
        Monitor.Enter(_writerAdmissionLock);

        try
        {
            // A writer replaced since the item was created is dropped from the item, so data never
            // reaches a retired writer. Its owner is reset to 0 with it.
            if (!ReferenceEquals(
                    item.RecordingWriter,
                    Volatile.Read(ref _sinkRecorder)))
            {
                item = item with { RecordingWriter = null, RecordingOwner = 0 };
            }
            if (!ReferenceEquals(
                    item.ReplayWriter,
                    Volatile.Read(ref _replayRecorder)))
            {
                item = item with { ReplayWriter = null, ReplayOwner = 0 };
            }
            // An item with neither writer still current is not queued, and false is returned.
            // Otherwise the result is TryAdd's, which is false when a bounded queue is full.
            if (item.RecordingWriter is null && item.ReplayWriter is null)
                return false;
            return queue.TryAdd(item);
        }
        finally
        {
            Monitor.Exit(_writerAdmissionLock);
        }
    }

    private void DrainRetiredWriter(BlockingCollection<WriteItem> queue)
    {
        if (queue is null)
            return;

        // RunContinuationsAsynchronously keeps the thread that completes the signal from running
        // this method's wait continuation inline.
        var drain = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            // An empty sentinel carrying DrainSignal goes behind every item already queued. The
            // method then blocks until that signal is completed.
            queue.Add(new WriteItem(
                Array.Empty<byte>(),
                0,
                false,
                false,
                0,
                0,
                0,
                0,
                DrainSignal: drain));
        }
        catch (InvalidOperationException)
        {
            // The queue has already been completed; wait for the writer thread instead.
            _writerThread?.Join();
            return;
        }
        drain.Task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Waits on the shared gate; the returned lease holds it. Release happens through Dispose,
    /// Release, or ReleaseWhenCompleted when native work outlives a deadline.
    /// </summary>
    private async Task<NativeAudioTransitionLease> AcquireNativeAudioTransitionAsync()
    {
        await _nativeAudioTransitionGate.WaitAsync().ConfigureAwait(false);
        return new NativeAudioTransitionLease(_nativeAudioTransitionGate);
    }

    /// <summary>
    /// True when a native core stop is mid-teardown.
    /// </summary>
    public bool IsNativeStopInProgress => _nativeStopTransitions.IsStopInProgress ||
                                           _nativeStopCoordinator.IsStopInProgress;

    /// <summary>
    /// Monotonic ownership epoch for native stop.
    /// </summary>
    public long NativeStopGeneration => _nativeStopCoordinator.CurrentGeneration;

    /// <summary>
    /// True when a native start page or its background start task is still in
    /// flight. Stop must not call the native core until this becomes false.
    /// </summary>
    public bool IsNativeStartInProgress =>
        _nativeStartFence.IsStartInFlight || HasNativeStartOperationInFlight;

    private bool HasNativeStartOperationInFlight
    {
        get
        {
            // Entries are removed by a continuation, so a task that just finished can still count
            // for a short time.
            lock (_nativeStartOperationGate)
                return _nativeStartOperations.Count > 0;
        }
    }

    private void TrackNativeStartOperation(Task operationTask)
    {
        ArgumentNullException.ThrowIfNull(operationTask);
        lock (_nativeStartOperationGate)
            _nativeStartOperations.Add(operationTask);

        // Reading Exception marks a fault as observed, so it is not reported as unobserved. A task
        // that has already completed is removed as soon as the continuation runs.
        _ = operationTask.ContinueWith(
            completed =>
            {
                if (completed.IsFaulted)
                    _ = completed.Exception;
                lock (_nativeStartOperationGate)
                    _nativeStartOperations.Remove(operationTask);
            },
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    private Task<int> StartNativeAudioBoundedAsync(
        string audioId,
        string operationName)
        => StartNativeAudioBoundedWithGateAsync(audioId, operationName);

    private async Task<int> StartNativeAudioBoundedWithGateAsync(
        string audioId,
        string operationName)
    {
        // Starts are serialized with every native audio stop through the same gate.
        var transition = await AcquireNativeAudioTransitionAsync().ConfigureAwait(false);
        try
        {
            return await StartNativeAudioBoundedCoreAsync(audioId, operationName, transition)
                .ConfigureAwait(false);
        }
        finally
        {
            transition?.Dispose();
        }
    }

    private async Task<int> StartNativeAudioBoundedCoreAsync(
        string audioId,
        string operationName,
        NativeAudioTransitionLease transition)
    {
        ArgumentNullException.ThrowIfNull(transition);
        Task? nativeOperation = null;
        try
        {
            // The deadline wrapper reports the underlying native task through the callback. That
            // task is recorded here and tracked, so teardown can wait for it even after the
            // deadline has passed.
            return await NativeCaptureStartDeadline.RunAsync<int>(
                    () => CaptureCore.cc_start_audio(audioId, 1),
                    NativeAudioStartDeadline,
                    operationName,
                    operation =>
                    {
                        nativeOperation = operation;
                        TrackNativeStartOperation(operation);
                    })
                .ConfigureAwait(false);
        }
        catch (NativeRestartRequiredException)
        {
            // The transition gate is released only after the native worker completes.
            if (nativeOperation is not null)
                transition.ReleaseWhenCompleted(nativeOperation);
            else
                transition.Release();
            throw;
        }
    }

    private async Task StopNativeAudioBoundedAsync(string operationName)
    {
        var transition = await AcquireNativeAudioTransitionAsync().ConfigureAwait(false);
        try
        {
            await StopNativeAudioBoundedCoreAsync(operationName, transition).ConfigureAwait(false);
        }
        finally
        {
            transition?.Dispose();
        }
    }

    public async Task<bool> TryStopNativeAudioForManagedFallbackAsync(TimeSpan deadline)
    {
        // A zero or negative deadline becomes 1500 ms.
        if (deadline <= TimeSpan.Zero)
            deadline = TimeSpan.FromMilliseconds(1500);

        // Nothing to stop while native capture-card audio is idle.
        if (!_isNativeCaptureCardAudioActive)
            return true;

        var transition = await AcquireNativeAudioTransitionAsync().ConfigureAwait(false);
        try
        {
            var lease = _nativeStopCoordinator.Request(() =>
            {
                Logger.Log("NativeCore",
                    $"[NativeAudioStop] generation={_nativeStopCoordinator.CurrentGeneration} " +
                    "native-enter reason=managed_audio_fallback");
                CaptureCore.cc_stop_audio();
            });

            // The stop runs through the stop coordinator, and the wait is bounded by the deadline.
            var quiesced = await Task.WhenAny(lease.Completion, Task.Delay(deadline))
                .ConfigureAwait(false) == lease.Completion;
            if (!quiesced)
            {
                Logger.Log("NativeCore",
                    "[NativeAudioStop] managed-audio fallback deadline reached; " +
                    "retaining audio transition gate until worker completion");
                // After a timeout the active flag is cleared only once native stop really
                // finishes. The gate is held until then, and false tells the caller the native
                // side has not yet quiesced.
                _ = lease.Completion.ContinueWith(
                    static (_, state) => ((CaptureService)state!)._isNativeCaptureCardAudioActive = false,
                    this,
                    CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
                transition.ReleaseWhenCompleted(lease.Completion);
                return false;
            }

            try
            {
                await lease.Completion.ConfigureAwait(false);
            }
            finally
            {
                // The flag is cleared even when the stop faulted. The fault still propagates from
                // the await.
                _isNativeCaptureCardAudioActive = false;
            }
            return true;
        }
        finally
        {
            transition?.Dispose();
        }
    }

    private async Task StopNativeAudioBoundedCoreAsync(
        string operationName,
        NativeAudioTransitionLease transition)
    {
        ArgumentNullException.ThrowIfNull(transition);
        var lease = _nativeStopCoordinator.Request(() =>
        {
            Logger.Log("NativeCore",
                $"[NativeAudioStop] generation={_nativeStopCoordinator.CurrentGeneration} " +
                $"native-enter reason={operationName}");
            CaptureCore.cc_stop_audio();
        });

        // Stop reuses NativeAudioStartDeadline as its bound. A timeout keeps the gate until
        // completion and throws NativeRestartRequiredException.
        var completed = await Task.WhenAny(lease.Completion, Task.Delay(NativeAudioStartDeadline))
            .ConfigureAwait(false);
        if (completed != lease.Completion)
        {
            Logger.Log("NativeCore",
                "[NativeAudioStop] did not quiesce before deadline reason=" +
                operationName + "; retaining audio transition gate until worker completion");
            transition.ReleaseWhenCompleted(lease.Completion);
            throw new NativeRestartRequiredException(operationName, NativeAudioStartDeadline);
        }

        await lease.Completion.ConfigureAwait(false);
    }

    private Task[] SnapshotNativeStartOperations()
    {
        lock (_nativeStartOperationGate)
        {
            // Only incomplete tasks are copied under the lock, so the wait below happens outside
            // it.
            return _nativeStartOperations
                .Where(task => !task.IsCompleted)
                .ToArray();
        }
    }

    private async Task<bool> WaitForNativeStartOperationsAsync(
        TimeSpan timeout,
        string reason)
    {
        var operations = SnapshotNativeStartOperations();
        if (operations.Length == 0)
            return true;

        Logger.Log("NativeCore",
            $"[NativeStart] waiting for {operations.Length} worker(s) to quiesce " +
            $"before native stop reason={reason} deadline={timeout.TotalSeconds:F1}s");
        var all = Task.WhenAll(operations);
        // Returns false on timeout; the workers keep running. A worker fault is logged and still
        // counts as quiesced, returning true.
        var quiesced = await Task.WhenAny(all, Task.Delay(timeout)).ConfigureAwait(false) == all;
        if (!quiesced)
        {
            Logger.Log("NativeCore",
                "[NativeStart] worker(s) did not quiesce before native stop reason=" +
                reason);
            return false;
        }

        try
        {
            await all.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Individual failures are surfaced to their own caller. Teardown only
            // needs to know the native start edge is complete.
            Logger.Error("NativeCore", ex,
                $"[NativeStart] worker completed with error before native stop reason={reason}; continuing teardown");
        }
        return true;
    }

    /// <summary>
    /// Audio session generation recorded when MF audio was marked as
    /// requiring a Windows restart.
    /// </summary>
    public long AudioRebootRequiredGeneration => Volatile.Read(ref _audioRebootRequiredGeneration);
    public long AudioSessionGeneration => Volatile.Read(ref _audioSessionGeneration);

    private long CurrentAudioSessionGeneration => Volatile.Read(ref _audioSessionGeneration);

    private bool IsAudioRecoveryCurrent(
        int recoveryGeneration,
        long audioSessionGeneration,
        CaptureDevice device)
    {
        // A recovery is current only when nothing is disposed, its watchdog generation and audio
        // session generation both match, and capture is still running.
        if (IsDisposed ||
            recoveryGeneration != Volatile.Read(ref _audioWatchdogGeneration) ||
            audioSessionGeneration != CurrentAudioSessionGeneration ||
            !IsCapturing)
        {
            return false;
        }

        var current = _currentDevice;
        if (device is null || current is null)
            return false;
        // The device matches by reference, or by a case-insensitive DevicePath. A blank path
        // matches only by reference.
        if (ReferenceEquals(device, current))
            return true;
        return !string.IsNullOrWhiteSpace(device.DevicePath) &&
            string.Equals(device.DevicePath, current.DevicePath, StringComparison.OrdinalIgnoreCase);
    }

    private void RequestManagedAudioFallbackOnce(string reason, RecoveryLease lease)
    {
        // The recovery budget admits one fallback per claim. Later requests are only logged, and
        // handler exceptions are logged and swallowed.
        if (!_nativeAudioRecoveryBudget.TryClaimFallback(lease))
        {
            Logger.Log("NativeCore",
                $"managed audio fallback already requested; reason='{reason}'");
            return;
        }

        Logger.Log("NativeCore", $"requesting managed audio fallback; reason='{reason}'");
        try
        {
            NativeAudioSilenceDetected?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            Logger.Error("NativeCore", ex, "NativeAudioSilenceDetected handler failed (non-fatal)");
        }
    }

    /// <summary>
    /// True once MF audio has reported an error that requires a Windows restart.
    /// </summary>
    public bool AudioRebootRequired => Volatile.Read(ref _audioRebootRequired) != 0;

    public event EventHandler? AudioRebootRequiredDetected;

    private static bool IsAudioRebootRequired(Exception ex) =>
        CaptureFailureClassifier.IsAudioRebootRequired(ex.HResult);

    private void MarkAudioRebootRequired(
        string stage,
        Exception ex,
        long? expectedAudioSessionGeneration = null)
    {
        var activeGeneration = CurrentAudioSessionGeneration;
        // A signal tagged with an older session generation is ignored. A signal without a tag is
        // always accepted.
        if (expectedAudioSessionGeneration is long expected && expected != activeGeneration)
        {
            Logger.Log("Capture",
                $"Ignoring stale MF audio reboot signal stage='{stage}' " +
                $"generation={expected}, active={activeGeneration}");
            return;
        }

        // Only the first caller records the generation and raises the event. Later calls do
        // nothing until ClearAudioRebootRequiredForNewSession resets the flag.
        if (Interlocked.Exchange(ref _audioRebootRequired, 1) != 0)
            return;

        Volatile.Write(ref _audioRebootRequiredGeneration, activeGeneration);
        Logger.Error("Capture", ex, $"MF audio requires Windows restart at {stage} (HRESULT=0x{ex.HResult:X8})");
        try
        {
            AudioRebootRequiredDetected?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception handlerEx)
        {
            Logger.Error("Capture", handlerEx, "AudioRebootRequiredDetected handler failed");
        }
    }

    public void ClearAudioRebootRequiredForNewSession()
    {
        // Bumping the watchdog and audio session generations makes in-flight recoveries and MF
        // audio readers stale. The budget, flag and recorded generation are then reset.
        Interlocked.Increment(ref _audioWatchdogGeneration);
        var generation = Interlocked.Increment(ref _audioSessionGeneration);
        _nativeAudioRecoveryBudget.Reset();
        Interlocked.Exchange(ref _audioRebootRequired, 0);
        Volatile.Write(ref _audioRebootRequiredGeneration, 0L);
        Logger.Log("Capture", $"Cleared audio reboot-required marker for explicit new session generation={generation}");
    }

    /// <summary>
    /// Diagnostic snapshot of the backend the active video source
    /// chose during initial setup.
    /// </summary>
    public string ActiveBackendName => _activeBackend.ToString();

    /// <summary>
    /// Target capture width / height / fps stored for the debug
    /// metadata line.
    /// </summary>
    public int RequestedWidth => _requestedWidth;
    public int RequestedHeight => _requestedHeight;
    public double RequestedFps => _requestedFps;
    public string RequestedSubtype => _requestedSubtype;
    public string RequestedOutputSubtype => _requestedOutputSubtype;
    public string RequestedFpsRatio => _requestedFpsRatio;
    /// <summary>
    /// Backend output subtype observed during startup negotiation.
    /// </summary>
    public string NegotiatedOutputSubtype => _negotiatedOutputSubtype;
    /// <summary>Native video backend in use.</summary>
    public string NativeVideoBackendName => _nativeVideoBackend;
    /// <summary>
    /// Native endpoint id currently backing the capture-card audio toggle.
    /// </summary>
    public string CurrentNativeAudioEndpointId => _currentNativeAudioEndpointId;

    public CaptureFormatEvidenceSnapshot ReadCaptureFormatEvidence()
    {
        for (var attempt = 0; attempt < 3; attempt++)
        {
            // Evidence and both generations are read and then checked again; if any changed during
            // the read, the attempt repeats. After three unstable attempts an all-zero snapshot is
            // returned.
            var evidence = Volatile.Read(ref _captureFormatEvidence);
            var captureGeneration = _captureSessionGate.Current.Generation;
            var phoneSourceGeneration =
                Interlocked.Read(ref _phoneSourceTransitionGeneration);
            var deliveredFrame = CurrentDeliveredFrameEvidence;
            var fps = MeasuredFps;

            if (!ReferenceEquals(evidence, Volatile.Read(ref _captureFormatEvidence)))
                continue;
            if (captureGeneration != _captureSessionGate.Current.Generation)
                continue;
            if (phoneSourceGeneration !=
                Interlocked.Read(ref _phoneSourceTransitionGeneration))
            {
                continue;
            }

            // Evidence counts only when its owner generation is positive and equals the current
            // generation of its own kind. Example: evidence owned by capture session 4 while the
            // gate is at 5 yields zeros. An unknown kind never counts.
            var ownerIsCurrent = evidence.OwnerKind switch
            {
                CaptureFormatEvidenceOwnerKind.CaptureSession =>
                    evidence.OwnerGeneration > 0 &&
                    evidence.OwnerGeneration == captureGeneration,
                CaptureFormatEvidenceOwnerKind.PhoneSource =>
                    evidence.OwnerGeneration > 0 &&
                    evidence.OwnerGeneration == phoneSourceGeneration,
                _ => false
            };
            if (!ownerIsCurrent)
                return CaptureFormatEvidencePolicy.Create(0, 0, 0, null, null, 0, 0, 0, null, null, 0, 0, 0, null, null);

            return CaptureFormatEvidencePolicy.Create(
                evidence.Requested.Width ?? 0,
                evidence.Requested.Height ?? 0,
                evidence.Requested.Fps ?? 0,
                evidence.Requested.InputSubtype,
                evidence.Requested.OutputSubtype,
                evidence.Negotiated.Width ?? 0,
                evidence.Negotiated.Height ?? 0,
                evidence.Negotiated.Fps ?? 0,
                evidence.Negotiated.InputSubtype,
                evidence.Negotiated.OutputSubtype,
                deliveredFrame.HasCurrentFrame ? deliveredFrame.Width : 0,
                deliveredFrame.HasCurrentFrame ? deliveredFrame.Height : 0,
                deliveredFrame.HasCurrentFrame ? fps : 0,
                null,
                null);
        }

        return CaptureFormatEvidencePolicy.Create(0, 0, 0, null, null, 0, 0, 0, null, null, 0, 0, 0, null, null);
    }

    private void ResetCaptureFormatEvidence()
    {
        // Replaces all evidence with the policy's empty state, so no owner generation remains to
        // match.
        Volatile.Write(ref _captureFormatEvidence, CaptureFormatEvidencePolicy.EmptyState);
    }

    private void BeginCaptureFormatEvidence(
        long captureSessionGeneration,
        int width,
        int height,
        double fps,
        string? inputSubtype,
        string? outputSubtype)
    {
        Volatile.Write(
            ref _captureFormatEvidence,
            CaptureFormatEvidencePolicy.BeginSession(
                CaptureFormatEvidenceOwnerKind.CaptureSession,
                captureSessionGeneration,
                width,
                height,
                fps,
                inputSubtype,
                outputSubtype));
    }

    private void BeginPhoneSourceFormatEvidence(
        long phoneSourceGeneration,
        int width,
        int height,
        double fps)
    {
        // Phone sources always record H264 input and NV12 output.
        Volatile.Write(
            ref _captureFormatEvidence,
            CaptureFormatEvidencePolicy.BeginSession(
                CaptureFormatEvidenceOwnerKind.PhoneSource,
                phoneSourceGeneration,
                width,
                height,
                fps,
                "H264",
                "NV12"));
    }

    private void RecordRequestedFormat(
        long captureSessionGeneration,
        int width,
        int height,
        double fps,
        string? inputSubtype,
        string? outputSubtype)
    {
        // The session generation goes to the update and into the policy call, together with the
        // CaptureSession owner kind.
        UpdateCaptureFormatEvidence(
            captureSessionGeneration,
            state => CaptureFormatEvidencePolicy.WithRequested(
                state,
                CaptureFormatEvidenceOwnerKind.CaptureSession,
                captureSessionGeneration,
                width,
                height,
                fps,
                inputSubtype,
                outputSubtype));
    }

    private void RecordNegotiatedFormat(
        long captureSessionGeneration,
        int width,
        int height,
        double fps,
        string? inputSubtype,
        string? outputSubtype)
    {
        UpdateCaptureFormatEvidence(
            captureSessionGeneration,
            state => CaptureFormatEvidencePolicy.WithNegotiated(
                state,
                CaptureFormatEvidenceOwnerKind.CaptureSession,
                captureSessionGeneration,
                width,
                height,
                fps,
                inputSubtype,
                outputSubtype));
    }

    private void ClearNegotiatedFormat(long captureSessionGeneration)
    {
        // Only the negotiated part is cleared; the requested format stays.
        UpdateCaptureFormatEvidence(
            captureSessionGeneration,
            state => CaptureFormatEvidencePolicy.ClearNegotiated(
                state,
                CaptureFormatEvidenceOwnerKind.CaptureSession,
                captureSessionGeneration));
    }
}

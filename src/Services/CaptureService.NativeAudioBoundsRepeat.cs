/*
 * Coordinates the capture service's cross-thread state for native and Media Foundation capture. It
 * publishes a native start on the UI dispatcher, forwards swapchain resizes, and serializes native
 * audio start and stop behind a transition gate. When a deadline passes, the release of that gate
 * is handed to the native worker. Video and audio sessions carry generation counters, so late
 * callbacks compare their stamped generation with the current one. Write items are re-checked
 * against the live writers before queueing. Capture format evidence is published as one object and
 * read back with a bounded retry loop.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Windows.Foundation.Metadata;
using Windows.Graphics.Capture;
using Vortice.MediaFoundation;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Interop.Capture;
using SelvoNor.Localization;
using SelvoNor.Models;

namespace SelvoNor.Services;
public sealed partial class CaptureService : IDisposable
{
    private void RetireCurrentCaptureStartPublicationContext(string reason)
    {
        // One volatile read fixes the context, so the null check and the retire call act on the
        // same object even if the field is replaced concurrently.
        var context = Volatile.Read(ref _captureStartPublicationContext);
        if (context != null)
        {
            RetireCaptureStartPublicationContext(context, reason);
        }
    }

    internal bool TryPublishCurrentNativePresentation(Action publish)
    {
        ArgumentNullException.ThrowIfNull(publish);
        // A missing token or a zero native presentation generation means no native presentation is
        // current, so false is returned and publish is never run.
        var token = CaptureCurrentPublication();
        return token != null &&
               token.NativePresentationGeneration != 0UL &&
               token.TryPublish(publish);
    }

    private bool TryPublishNativeAndCaptureStart(
        NativeStartLease nativeLease,
        CaptureSessionSnapshot captureSession,
        Action publish)
    {
        // Without a capture-start context there is nothing to publish into, so the native gate is
        // never entered.
        var context = CaptureStartContext(captureSession);
        if (context == null) return false;

        // Set only inside the callback. If TryPublishCaptureContext does not run it, the flag
        // stays false and the combined result is false.
        var nativePublished = false;
        return TryPublishCaptureContext(context, () =>
        {
            // The result needs both to succeed: the context publication reports true, and the
            // gate, checked against the native start fence and the capture session gate, actually
            // runs publish. The flag is read only after TryPublishCaptureContext returns.
            nativePublished = CaptureStartPublicationGate.TryPublish(
                _nativeStartFence,
                nativeLease,
                _captureSessionGate,
                captureSession,
                publish);
        }) & nativePublished;
    }

    private Task<bool> TryPublishNativeStartOnUiThreadAsync(
        NativeStartLease nativeLease,
        CaptureSessionSnapshot captureSession,
        Action publish)
    {
        var dispatcher = _uiDispatcher;
        // With no dispatcher, or when already on the UI thread, publication runs inline and the
        // result is wrapped in a completed task.
        if (dispatcher == null || dispatcher.HasThreadAccess)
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

        // RunContinuationsAsynchronously keeps the awaiting caller's continuation from running
        // inside the dispatcher callback that sets the result.
        var tcs = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        // Exceptions inside the queued callback become a false result and are not faulted into the
        // task, so callers only ever observe true or false.
        if (!dispatcher.TryEnqueue(() =>
        {
            try
            {
                tcs.TrySetResult(
                    TryPublishNativeAndCaptureStart(nativeLease, captureSession, publish));
            }
            catch (Exception ex)
            {
                Logger.Error("NativeCore", ex, "native start UI publication failed");
                tcs.TrySetResult(false);
            }
        }))
        {
            // TryEnqueue returning false means the callback will never run, so the task is
            // completed with false here to avoid leaving the caller waiting.
            Logger.Log("NativeCore",
                "native start UI publication skipped — dispatcher unavailable");
            tcs.TrySetResult(false);
        }
        return tcs.Task;
    }

    public void QueueNativeResize(int pxW, int pxH, float scaleX, float scaleY)
    {
        if (IsDisposed) return;
        // The requested size and scale are kept in the pending fields even when the native core is
        // not yet initialized, and are only sent on when it is.
        _pendingResizeW = pxW;
        _pendingResizeH = pxH;
        _pendingScaleX = scaleX;
        _pendingScaleY = scaleY;
        if (!_nativeCoreInitialized) return;
        try
        {
            var hr = CaptureCore.cc_resize_swapchain(pxW, pxH, scaleX, scaleY);
            // A failing HRESULT from the native resize is only logged. The method never throws for
            // it.
            if (hr != 0)
            {
                Logger.Log("Capture",
                    $"cc_resize_swapchain({pxW}x{pxH} @{scaleX:F2}x{scaleY:F2}) hr=0x{hr:X8}");
            }
        }
        catch (DllNotFoundException)
        {
        }
    }

    public bool UseNativeCore { get { return _useNativeCore; } }

    public bool IsNativeCoreUnavailable { get { return _nativeCoreUnavailable; } }

    public int InitialScaleMode { get; set; }

    public event EventHandler<(int, int)>? SourceAspectChanged;

    /// <summary>
    /// Thread-safe read of the monotonic committed source-video generation.
    /// </summary>
    public long MFVideoSessionGeneration =>
        Volatile.Read(ref _activeMFVideoSessionGeneration);

    /// <summary>
    /// Every new MF video session receives a strictly increasing generation;
    /// invalidation clears the active generation.
    /// </summary>
    private long BeginMFVideoSession()
    {
        // Interlocked.Increment gives each session a unique, strictly larger value even when
        // sessions start on different threads. The active copy is then published for readers.
        var generation = Interlocked.Increment(ref _mfVideoSessionGeneration);
        Volatile.Write(ref _activeMFVideoSessionGeneration, generation);
        return generation;
    }

    private void InvalidateMFVideoSession()
    {
        // Zero marks no active session. IsCurrentMFVideoSession rejects any generation at or below
        // zero, so every previously issued generation stops matching.
        Interlocked.Exchange(ref _activeMFVideoSessionGeneration, 0);
    }

    private bool IsCurrentMFVideoSession(
        long sessionGeneration,
        Vortice.MediaFoundation.IMFSourceReader? reader)
    {
        // For example, session 3 is started and then invalidated, so the active value is 0. A late
        // callback stamped 3 fails here before the lock is taken.
        if (sessionGeneration <= 0 ||
            sessionGeneration != Volatile.Read(ref _activeMFVideoSessionGeneration))
        {
            return false;
        }

        // Even with a matching generation, the callback must hold the same reader object that is
        // installed now. The comparison is made under the lifecycle lock that guards _mfReader.
        lock (_mfLifecycleLock)
        {
            return ReferenceEquals(reader, _mfReader);
        }
    }

    private long BeginMFAudioSession()
    {
        lock (_mfLifecycleLock)
        {
            // Starting a session clears the stop request under the same lock that sets it. This
            // keeps the flag and the generation consistent with each other.
            _mfAudioStopRequested = false;
            // The shared audio session counter is bumped, not a private one. Any earlier audio
            // generation, including one issued by ClearAudioRebootRequiredForNewSession, stops
            // being current.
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
            // Invalidation also increments rather than zeroing, so producers holding the old value
            // fail the equality check in IsMFAudioSessionCurrent.
            var generation = Interlocked.Increment(ref _audioSessionGeneration);
            Volatile.Write(ref _mfAudioSessionGeneration, generation);
        }
    }

    private bool IsMFAudioSessionCurrent(long generation)
    {
        // Both copies must match. For example, BeginMFAudioSession returns 5 and both fields are
        // 5. ClearAudioRebootRequiredForNewSession then raises the shared counter to 6, so
        // generation 5 is rejected even though _mfAudioSessionGeneration is still 5.
        return generation == Volatile.Read(ref _mfAudioSessionGeneration) &&
               generation == CurrentAudioSessionGeneration &&
               !_mfAudioStopRequested &&
               !IsDisposed;
    }

    /// <summary>
    /// True if the current MF source has an audio stream.
    /// </summary>
    public bool HasMFAudioStream { get; private set; }

    /// <summary>Configured native audio format, read as one immutable snapshot.</summary>
    public (int Rate, int Bits, int Channels) MFAudioFormat
    {
        get
        {
            // One volatile read of the format object yields rate, bits and channels from the same
            // write, never a mix of two formats.
            var published = Volatile.Read(ref _sinkAudioFormat);
            return (published.SampleRate, published.BitsPerSample, published.Channels);
        }
        private set
        {
            lock (_sinkAudioFormatLock)
            {
                // Formats set through this property are always recorded as integer PCM, with
                // FloatPcm false.
                Volatile.Write(
                    ref _sinkAudioFormat,
                    new SinkAudioFormat(value.Item1, value.Item2, value.Item3, FloatPcm: false));
            }
        }
    }

    private SinkAudioFormat ReadSinkAudioFormat()
    {
        // Takes the same lock as the setter, so this read is ordered after any setter that has
        // already finished.
        lock (_sinkAudioFormatLock) return _sinkAudioFormat;
    }

    public event System.EventHandler<MFAudioDataEventArgs>? MFAudioDataAvailable;

    /// <summary>
    /// Callers must not mutate the supplied buffer after publication.
    /// </summary>
    internal void CommitSoftwareOutput(byte[] bytes, float strength, float smoothing)
    {
        // Each commit carries a revision strictly larger than the previous one, even when two
        // commits hold identical settings.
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
        // Both writers and their owner ids are snapshotted once, at creation. An absent writer is
        // recorded with owner 0.
        var recording = Volatile.Read(ref _sinkRecorder);
        var replay = Volatile.Read(ref _replayRecorder);
        return new WriteItem(
            data,
            length,
            isVideo,
            pooled,
            DiagnosticCaptureGeneration,
            recording?.OwnerId ?? 0UL,
            replay?.OwnerId ?? 0UL,
            Stopwatch.GetTimestamp())
        { RecordingWriter = recording, ReplayWriter = replay };
    }

    private bool TryEnqueueWriteItem(
        BlockingCollection<WriteItem> queue,
        WriteItem item)
    {
        // Admission waits briefly while the lock is held elsewhere, so a writer change does not
        // drop the item.
        Monitor.Enter(_writerAdmissionLock);
        try
        {
            // A writer that was swapped or removed since the item was created is detached from the
            // item, so it never receives data captured for its predecessor.
            if (!ReferenceEquals(item.RecordingWriter, Volatile.Read(ref _sinkRecorder)))
            {
                item = item with { RecordingWriter = null, RecordingOwner = 0 };
            }

            if (!ReferenceEquals(item.ReplayWriter, Volatile.Read(ref _replayRecorder)))
            {
                item = item with { ReplayWriter = null, ReplayOwner = 0 };
            }

            // For example, recording stopped between creation and admission while replay is still
            // current. The item is queued for replay only. If both writers changed, nothing is
            // queued and false is returned.
            if (item.RecordingWriter == null && item.ReplayWriter == null) return false;
            // Without a timeout, TryAdd on a bounded collection that is full returns false at once
            // instead of blocking.
            return queue.TryAdd(item);
        }
        finally
        {
            Monitor.Exit(_writerAdmissionLock);
        }
    }

    private void DrainRetiredWriter(BlockingCollection<WriteItem>? queue)
    {
        if (queue == null) return;
        var drained = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            // The empty marker item carries a completion source. Because items are admitted in
            // order, waiting on it waits behind every item queued before it.
            queue.Add(new WriteItem(
                Array.Empty<byte>(),
                0,
                false,
                false,
                0,
                0,
                0,
                0)
            { WriterDrainCompletion = drained });
        }
        catch (InvalidOperationException)
        {
            // Add throws InvalidOperationException once the queue no longer accepts items. The
            // writer thread is then joined instead of waiting on the marker.
            _writerThread?.Join();
            return;
        }

        // This blocks the calling thread synchronously until the marker's completion is set.
        drained.Task.GetAwaiter().GetResult();
    }

    private async Task<NativeAudioTransitionLease> AcquireNativeAudioTransitionAsync()
    {
        await _nativeAudioTransitionGate.WaitAsync().ConfigureAwait(false);
        // The lease owns one slot of the transition gate. Releasing it, directly or after a worker
        // finishes, lets the next audio start or stop proceed.
        return new NativeAudioTransitionLease(_nativeAudioTransitionGate);
    }

    /// <summary>
    /// True while a generation-stamped graph stop is still owned by its retained
    /// worker. This deliberately remains true after a caller's deadline, so a
    /// new capture session cannot slip behind an abandoned native stop.
    /// </summary>
    public bool IsNativeStopInProgress =>
        _nativeStopTransitions.IsStopInProgress ||
        _nativeStopCoordinator.IsStopInProgress;

    /// <summary>The newest generation-stamped native stop request.</summary>
    public long NativeStopGeneration =>
        _nativeStopCoordinator.CurrentGeneration;

    /// <summary>
    /// True while a native start, including its startup audio bootstrap, may
    /// still publish to the graph or recorder.
    /// </summary>
    public bool IsNativeStartInProgress =>
        _nativeStartFence.IsStartInFlight ||
        HasNativeStartOperationInFlight;

    private bool HasNativeStartOperationInFlight
    {
        get
        {
            lock (_nativeStartOperationGate)
            {
                // Tasks are removed only by their completion continuation, so a task that has just
                // finished can still be counted for a moment.
                return _nativeStartOperations.Count > 0;
            }
        }
    }

    private void TrackNativeStartOperation(Task operationTask)
    {
        ArgumentNullException.ThrowIfNull(operationTask);
        lock (_nativeStartOperationGate)
        {
            // Registration happens before the continuation is attached. A task that is already
            // complete is still added and then removed by the continuation.
            _nativeStartOperations.Add(operationTask);
        }

        operationTask.ContinueWith(completed =>
        {
            if (completed.IsFaulted)
            {
                // Reading Exception marks a faulted worker's exception as observed. Its failure is
                // left to whoever awaits the task.
                _ = completed.Exception;
            }

            lock (_nativeStartOperationGate)
            {
                // ExecuteSynchronously on the default scheduler removes the entry on the
                // completing thread, without a separate scheduling hop.
                _nativeStartOperations.Remove(operationTask);
            }
        }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    private Task<int> StartNativeAudioBoundedAsync(string audioId, string operationName)
    {
        return StartNativeAudioBoundedWithGateAsync(audioId, operationName);
    }

    private async Task<int> StartNativeAudioBoundedWithGateAsync(
        string audioId,
        string operationName)
    {
        // The gate keeps native audio start and stop from overlapping; each waits for the previous
        // transition's lease.
        var transition = await AcquireNativeAudioTransitionAsync().ConfigureAwait(false);
        try
        {
            return await StartNativeAudioBoundedCoreAsync(
                audioId,
                operationName,
                transition).ConfigureAwait(false);
        }
        finally
        {
            // Always releases the gate on the normal path. On the deadline path the core has
            // already handed release to the worker.
            transition?.Dispose();
        }
    }

    private async Task<int> StartNativeAudioBoundedCoreAsync(
        string audioId,
        string operationName,
        NativeAudioTransitionLease transition)
    {
        ArgumentNullException.ThrowIfNull(transition);
        // Set by the RunAsync callback once a worker task exists. It stays null if the failure
        // happens before any worker is created.
        Task? nativeOperation = null;
        try
        {
            // The start runs cc_start_audio with the endpoint id under NativeAudioStartDeadline.
            // The worker is both remembered here and tracked as an in-flight start operation.
            return await NativeCaptureStartDeadline.RunAsync(
                () => CaptureCore.cc_start_audio(audioId, 1),
                NativeAudioStartDeadline,
                operationName,
                operation =>
                {
                    nativeOperation = operation;
                    TrackNativeStartOperation(operation);
                }).ConfigureAwait(false);
        }
        catch (NativeRestartRequiredException)
        {
            // A startup worker may return after its caller's deadline, so keep
            // the transition exclusive until that exact worker has quiesced.
            if (nativeOperation != null)
            {
                transition.ReleaseWhenCompleted(nativeOperation);
            }
            else
            {
                // No worker was created, so nothing native can still be running and the gate is
                // freed at once.
                transition.Release();
            }
            throw;
        }
    }

    private async Task StopNativeAudioBoundedAsync(string operationName)
    {
        var transition = await AcquireNativeAudioTransitionAsync().ConfigureAwait(false);
        try
        {
            await StopNativeAudioBoundedCoreAsync(operationName, transition)
                .ConfigureAwait(false);
        }
        finally
        {
            transition?.Dispose();
        }
    }

    public async Task<bool> TryStopNativeAudioForManagedFallbackAsync(
        TimeSpan deadline)
    {
        // A zero or negative deadline is replaced with 1500 ms. For example, passing TimeSpan.Zero
        // waits up to 1.5 s.
        if (deadline <= TimeSpan.Zero) deadline = TimeSpan.FromMilliseconds(1500);
        // When native capture-card audio is not active there is nothing to stop, and success is
        // reported without taking the gate.
        if (!_isNativeCaptureCardAudioActive) return true;
        var transition = await AcquireNativeAudioTransitionAsync().ConfigureAwait(false);
        NativeStopLease lease;
        try
        {
            // The coordinator runs the stop on its own worker and stamps it with a generation,
            // which appears in the log line.
            lease = _nativeStopCoordinator.Request(() =>
            {
                Logger.Log("NativeCore",
                    $"[NativeAudioStop] generation={_nativeStopCoordinator.CurrentGeneration} " +
                    "native-enter reason=managed_audio_fallback");
                SelvoNor.Interop.CaptureCore.cc_stop_audio();
            });
            var completed = await Task.WhenAny(
                lease.Completion, Task.Delay(deadline)).ConfigureAwait(false);
            // On timeout the native stop is still running. The active flag is cleared only when
            // that worker finishes, the gate stays held until then, and false tells the caller
            // that native audio may still be live.
            if (completed != lease.Completion)
            {
                Logger.Log("NativeCore",
                    "[NativeAudioStop] managed-audio fallback deadline reached; retaining audio transition gate until worker completion");
                lease.Completion.ContinueWith(
                    _ => _isNativeCaptureCardAudioActive = false,
                    CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
                transition.ReleaseWhenCompleted(lease.Completion);
                return false;
            }
            // Awaiting rethrows a faulted stop, but the finally still marks native audio inactive
            // first.
            try { await lease.Completion.ConfigureAwait(false); }
            finally { _isNativeCaptureCardAudioActive = false; }
            return true;
        }
        finally { transition?.Dispose(); }
    }

    private async Task StopNativeAudioBoundedCoreAsync(
        string operationName,
        NativeAudioTransitionLease transition)
    {
        ArgumentNullException.ThrowIfNull(transition);
        // The same coordinator generation stamp is logged with the caller's operation name as the
        // stop reason.
        var lease = _nativeStopCoordinator.Request(() =>
        {
            Logger.Log("NativeCore",
                $"[NativeAudioStop] generation={_nativeStopCoordinator.CurrentGeneration} " +
                $"native-enter reason={operationName}");
            CaptureCore.cc_stop_audio();
        });
        // Stops are bounded by the same NativeAudioStartDeadline used for starts.
        var completed = await Task.WhenAny(
            lease.Completion,
            Task.Delay(NativeAudioStartDeadline)).ConfigureAwait(false);
        if (completed != lease.Completion)
        {
            Logger.Log("NativeCore",
                "[NativeAudioStop] did not quiesce before deadline reason=" +
                operationName + "; retaining audio transition gate until worker completion");
            transition.ReleaseWhenCompleted(lease.Completion);
            // After handing the gate to the still-running worker, the timeout surfaces as
            // NativeRestartRequiredException carrying the operation name and deadline.
            throw new NativeRestartRequiredException(
                operationName,
                NativeAudioStartDeadline);
        }
        // Awaiting the already-finished completion rethrows any failure from the native stop.
        await lease.Completion.ConfigureAwait(false);
    }

    private Task[] SnapshotNativeStartOperations()
    {
        lock (_nativeStartOperationGate)
        {
            // Only unfinished tasks are copied, inside the lock, so WhenAll can run outside the
            // lock on a fixed array.
            return _nativeStartOperations.Where(task => !task.IsCompleted).ToArray();
        }
    }

    private async Task<bool> WaitForNativeStartOperationsAsync(
        TimeSpan timeout,
        string reason)
    {
        var operations = SnapshotNativeStartOperations();
        // With no workers in flight, the stop may proceed at once.
        if (operations.Length == 0) return true;

        Logger.Log("NativeCore",
            $"[NativeStart] waiting for {operations.Length} worker(s) to quiesce " +
            $"before native stop reason={reason} deadline={timeout.TotalSeconds:F1}s");
        var all = Task.WhenAll(operations);
        var completed = await Task.WhenAny(all, Task.Delay(timeout)).ConfigureAwait(false);
        if (completed != all)
        {
            Logger.Log("NativeCore",
                $"[NativeStart] worker(s) did not quiesce before native stop " +
                $"reason={reason}");
            // On timeout the workers are left running and false tells the caller they have not
            // quiesced.
            return false;
        }

        try
        {
            // A faulted worker still counts as quiesced. Its error is logged and true is returned,
            // so teardown continues.
            await all.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.Error("NativeCore", ex,
                $"[NativeStart] worker completed with error before native stop " +
                $"reason={reason}; continuing teardown");
        }
        return true;
    }

    /// <summary>
    /// Tracks a generation-scoped unrecoverable audio condition. It is cleared
    /// only when a fresh session is started.
    /// </summary>
    public long AudioRebootRequiredGeneration
    {
        get { return Volatile.Read(ref _audioRebootRequiredGeneration); }
    }

    public long AudioSessionGeneration
    {
        get { return Volatile.Read(ref _audioSessionGeneration); }
    }

    private long CurrentAudioSessionGeneration
    {
        get { return Volatile.Read(ref _audioSessionGeneration); }
    }

    private bool IsAudioRecoveryCurrent(
        int recoveryGeneration,
        long audioSessionGeneration,
        CaptureDevice? device)
    {
        // Recovery is stale if the service is disposed or capture has stopped. It is also stale if
        // the watchdog generation or the audio session generation changed since it started; both
        // are bumped by ClearAudioRebootRequiredForNewSession.
        if (IsDisposed ||
            recoveryGeneration != Volatile.Read(ref _audioWatchdogGeneration) ||
            audioSessionGeneration != CurrentAudioSessionGeneration ||
            !IsCapturing)
        {
            return false;
        }

        var activeDevice = _currentDevice;
        // The device must be the active object, or share a non-blank DevicePath compared
        // case-insensitively. For example, a reopened device whose path differs only in letter
        // case matches. A different object with a blank path does not.
        return device != null && activeDevice != null &&
            (ReferenceEquals(device, activeDevice) ||
             (!string.IsNullOrWhiteSpace(device.DevicePath) &&
              string.Equals(device.DevicePath, activeDevice.DevicePath,
                  StringComparison.OrdinalIgnoreCase)));
    }

    private void RequestManagedAudioFallbackOnce(string reason,
        RecoveryLease lease)
    {
        // The recovery budget allows one fallback claim per budget and lease. Later requests are
        // only logged.
        if (!_nativeAudioRecoveryBudget.TryClaimFallback(lease))
        {
            Logger.Log("NativeCore",
                $"managed audio fallback already requested; reason='{reason}'");
            return;
        }
        Logger.Log("NativeCore",
            $"requesting managed audio fallback; reason='{reason}'");
        // Handler exceptions are logged and not propagated, so a failing subscriber cannot break
        // the recovery path.
        try { NativeAudioSilenceDetected?.Invoke(this, EventArgs.Empty); }
        catch (Exception ex)
        {
            Logger.Error("NativeCore", ex,
                "NativeAudioSilenceDetected handler failed (non-fatal)");
        }
    }

    public bool AudioRebootRequired
    {
        get { return Volatile.Read(ref _audioRebootRequired) != 0; }
    }

    public event EventHandler? AudioRebootRequiredDetected;

    private static bool IsAudioRebootRequired(Exception ex)
    {
        // Classification depends only on the exception's HResult.
        return CaptureFailureClassifier.IsAudioRebootRequired(ex.HResult);
    }

    private void MarkAudioRebootRequired(
        string stage,
        Exception ex,
        long? expectedAudioSessionGeneration = null)
    {
        var generation = CurrentAudioSessionGeneration;
        // A signal stamped with an older audio session is ignored. For example, expected 4 while
        // the active generation is 5 is logged and dropped.
        if (expectedAudioSessionGeneration is { } producerGeneration &&
            producerGeneration != generation)
        {
            Logger.Log("Capture",
                $"Ignoring stale MF audio reboot signal stage='{stage}' " +
                $"generation={producerGeneration}, active={generation}");
            return;
        }

        // Interlocked.Exchange lets only the first signal set the marker, log and raise the event.
        // Later signals return until the marker is cleared.
        if (Interlocked.Exchange(ref _audioRebootRequired, 1) != 0)
            return;
        // Records which audio session the condition belongs to. It stays set until
        // ClearAudioRebootRequiredForNewSession writes 0.
        Volatile.Write(ref _audioRebootRequiredGeneration, generation);

        Logger.Error("Capture", ex,
            $"MF audio requires Windows restart at {stage} (HRESULT=0x{ex.HResult:X8})");

        try
        {
            AudioRebootRequiredDetected?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception handlerEx)
        {
            Logger.Error("Capture", handlerEx,
                "AudioRebootRequiredDetected handler failed");
        }
    }

    public void ClearAudioRebootRequiredForNewSession()
    {
        // Bumping the watchdog generation makes any running audio recovery fail
        // IsAudioRecoveryCurrent.
        Interlocked.Increment(ref _audioWatchdogGeneration);
        // Bumping the shared audio session counter also makes any current MF audio session, and
        // any stale reboot signal, fail its generation checks.
        var generation = Interlocked.Increment(ref _audioSessionGeneration);
        _nativeAudioRecoveryBudget.Reset();
        Interlocked.Exchange(ref _audioRebootRequired, 0);
        Volatile.Write(ref _audioRebootRequiredGeneration, 0);
        Logger.Log("Capture",
            $"Cleared audio reboot-required marker for explicit new session generation={generation}");
    }

    public int RequestedWidth { get { return _requestedWidth; } }
    public int RequestedHeight { get { return _requestedHeight; } }
    public double RequestedFps { get { return _requestedFps; } }
    public string RequestedSubtype { get { return _requestedSubtype; } }
    public string RequestedOutputSubtype { get { return _requestedOutputSubtype; } }
    public string RequestedFpsRatio { get { return _requestedFpsRatio; } }
    public string NegotiatedOutputSubtype { get { return _negotiatedOutputSubtype; } }
    public string ActiveBackendName { get { return _activeBackend.ToString(); } }
    public string NativeVideoBackendName { get { return _nativeVideoBackend; } }
    public string CurrentNativeAudioEndpointId => _currentNativeAudioEndpointId;

    /// <summary>
    /// One coherent, no-lock read of the requested/configured format and actual
    /// delivered frame. A loop rechecks the evidence object and the source
    /// generations around the independent reads; the result is all zero when
    /// the owner is stale or the state keeps changing.
    /// </summary>
    public CaptureFormatEvidenceSnapshot ReadCaptureFormatEvidence()
    {
        // At most three attempts are made. If the state keeps changing through all of them, the
        // all-zero snapshot at the end is returned.
        for (var attempt = 0; attempt < 3; attempt++)
        {
            var beforeEvidence = Volatile.Read(ref _captureFormatEvidence);
            var beforeCaptureGeneration = _captureSessionGate.Current.Generation;
            var beforePhoneGeneration = Interlocked.Read(ref _phoneSourceTransitionGeneration);

            // The delivered frame and measured fps are read between the two sets of generation
            // reads, so they are only used when nothing changed around them.
            var actual = CurrentDeliveredFrameEvidence;
            var fps = MeasuredFps;

            // If the evidence object or either source generation changed during the reads, the
            // values may belong to different sessions, so the attempt is retried.
            if (!ReferenceEquals(beforeEvidence, Volatile.Read(ref _captureFormatEvidence)) ||
                beforeCaptureGeneration != _captureSessionGate.Current.Generation ||
                beforePhoneGeneration != Interlocked.Read(ref _phoneSourceTransitionGeneration))
                continue;

            // Evidence is valid only for a positive owner generation matching the live generation
            // of its own owner kind. An unknown owner kind is never current.
            var ownerCurrent = beforeEvidence.OwnerKind switch
            {
                CaptureFormatEvidenceOwnerKind.CaptureSession => beforeEvidence.OwnerGeneration > 0 &&
                    beforeEvidence.OwnerGeneration == beforeCaptureGeneration,
                CaptureFormatEvidenceOwnerKind.PhoneSource => beforeEvidence.OwnerGeneration > 0 &&
                    beforeEvidence.OwnerGeneration == beforePhoneGeneration,
                _ => false
            };
            if (!ownerCurrent)
                return CaptureFormatEvidencePolicy.Create(0, 0, 0, null, null, 0, 0, 0, null, null, 0, 0, 0, null, null);

            // The delivered width, height and fps are zero when no current frame exists. The
            // delivered subtypes are always null here.
            return CaptureFormatEvidencePolicy.Create(
                beforeEvidence.Requested.Width ?? 0,
                beforeEvidence.Requested.Height ?? 0,
                beforeEvidence.Requested.Fps ?? 0,
                beforeEvidence.Requested.InputSubtype,
                beforeEvidence.Requested.OutputSubtype,
                beforeEvidence.Negotiated.Width ?? 0,
                beforeEvidence.Negotiated.Height ?? 0,
                beforeEvidence.Negotiated.Fps ?? 0,
                beforeEvidence.Negotiated.InputSubtype,
                beforeEvidence.Negotiated.OutputSubtype,
                actual.HasCurrentFrame ? actual.Width : 0,
                actual.HasCurrentFrame ? actual.Height : 0,
                actual.HasCurrentFrame ? fps : 0,
                null,
                null);
        }
        return CaptureFormatEvidencePolicy.Create(0, 0, 0, null, null, 0, 0, 0, null, null, 0, 0, 0, null, null);
    }

    private void ResetCaptureFormatEvidence() =>
        Volatile.Write(
            ref _captureFormatEvidence,
            CaptureFormatEvidencePolicy.EmptyState);

    private void BeginCaptureFormatEvidence(
        long captureSessionGeneration,
        int width,
        int height,
        double fps,
        string? inputSubtype,
        string? outputSubtype) =>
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

    private void BeginPhoneSourceFormatEvidence(
        long phoneSourceGeneration,
        int width,
        int height,
        double fps) =>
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

    private void RecordRequestedFormat(
        long captureSessionGeneration,
        int width,
        int height,
        double fps,
        string? inputSubtype,
        string? outputSubtype) =>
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

    private void RecordNegotiatedFormat(
        long captureSessionGeneration,
        int width,
        int height,
        double fps,
        string? inputSubtype,
        string? outputSubtype) =>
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

    private void ClearNegotiatedFormat(long captureSessionGeneration) =>
        UpdateCaptureFormatEvidence(
            captureSessionGeneration,
            state => CaptureFormatEvidencePolicy.ClearNegotiated(
                state,
                CaptureFormatEvidenceOwnerKind.CaptureSession,
                captureSessionGeneration));
}

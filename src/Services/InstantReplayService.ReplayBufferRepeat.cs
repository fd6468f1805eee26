/*
 * Keeps a rolling replay buffer of recent capture as temporary MP4 segments and, when asked, joins
 * the kept segments into one clip trimmed to the chosen duration. One of three backends is picked
 * at start: a native core segment writer, a SinkWriter owner handed out by CaptureService, or a
 * MediaCapture low-lag recording. Each backend has its own start, timed rotation, save and stop
 * path. Every entry point enters the lifecycle gate, stores that operation's epoch in an
 * async-local, drains any pending finalization tasks, then runs its core work inside the operation
 * fence with a timeout that invalidates the lifecycle. CheckOperation is called after nearly every
 * await so that superseded work stops before it touches shared state. Stop requests are coalesced
 * through the stop-flight gate, disposal runs through a single dispose task, and running-state
 * changes are raised through StateChanged under one lock.
 */
using Windows.Media.Transcoding;
using Windows.Media.Capture;
using Windows.Media.Editing;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Sentry;

namespace SelvoNor.Services;

public sealed class InstantReplayService : IDisposable, IAsyncDisposable
{
    private readonly CaptureService _captureService;
    /// <summary>
    /// Recording used only by the MediaCapture backend. If one is still set when StartAsync runs,
    /// the previous cleanup never reached its FinishAsync, so the start is refused.
    /// </summary>
    private LowLagMediaRecording? _lowLagRecording;
    /// <summary>
    /// Set only after the recording's StartAsync returns, so a failure between Prepare and Start
    /// never leads to StopAsync being called on a recording that was not started.
    /// </summary>
    private bool _lowLagStarted;
    /// <summary>
    /// Set once StopAsync has succeeded, so a retried stop, save or rotation goes straight to
    /// FinishAsync instead of stopping twice.
    /// </summary>
    private bool _lowLagStopped;
    private StorageFile? _currentTempFile;
    /// <summary>
    /// Drives segment rotation. It is created on each successful start, every 60 seconds for the
    /// native core and every 120 seconds for the other backends, and it is stopped and disposed by
    /// StopCoreAsync.
    /// </summary>
    private System.Timers.Timer? _rotationTimer;
    /// <summary>
    /// Written only with Volatile.Write, inside _statePublishGate, by the two publish helpers.
    /// </summary>
    private bool _isRunning;
    /// <summary>
    /// Backend choice fixed by StartCoreAsync. SinkWriter is only chosen when the native core is
    /// inactive, so both flags are never true together. Both false means the MediaCapture backend.
    /// </summary>
    private bool _usesNativeCore;
    private bool _usesSinkWriter;
    /// <summary>
    /// Capture generation recorded when this run started. CheckOperation and the SinkWriter stop
    /// path treat any change as a different source.
    /// </summary>
    private long _sourceGeneration;
    /// <summary>
    /// Token supplied by StartAsync. It is cleared only after a stop finishes without error, so a
    /// failed stop still has it for later checks.
    /// </summary>
    private CapturePublicationToken? _capturePublication;
    private ulong _nativeOwnerId;
    private ulong _sinkWriterOwnerId;
    /// <summary>
    /// Owner whose finalization delegate this service has already taken. It lets CheckOperation
    /// accept the capture service reporting owner 0 after the take, and it lets a second finalize
    /// return the path already produced.
    /// </summary>
    private ulong _sinkFinalizationOwnerId;
    private string? _currentSinkWriterSegPath;
    /// <summary>
    /// Outstanding native stop. After a timeout it stays set, so the next operation drains it
    /// instead of issuing another stop.
    /// </summary>
    private Task<int>? _nativeFinalizationTask;
    /// <summary>
    /// Outstanding SinkWriter finalization. Its string result becomes _currentSinkWriterSegPath
    /// when it is drained.
    /// </summary>
    private Task<string?>? _sinkFinalizationTask;
    private readonly SelvoNor.CoreLogic.ReplayLifecycleGate _lifecycle = new();
    /// <summary>
    /// Because this is async-local, each async flow carries its own epoch. A timer rotation and a
    /// save running side by side do not overwrite each other's value.
    /// </summary>
    private readonly AsyncLocal<long> _operationEpochContext = new();
    private readonly SelvoNor.CoreLogic.ReplayOperationFence _operationFence = new();
    private readonly SelvoNor.CoreLogic.ReplayStopFlightGate _stopFlights = new();
    /// <summary>
    /// Serializes each _isRunning write with the StateChanged raise that follows it, so observers
    /// receive running/stopped changes in the same order the flag changed.
    /// </summary>
    private readonly object _statePublishGate = new();
    private Task? _disposeTask;
    private readonly object _disposeGate = new();
    /// <summary>
    /// Kept as an int so Volatile.Read and Volatile.Write can be used. 1 means disposal has begun.
    /// </summary>
    private int _disposeStarted;
    private DateTime _segmentStartTime;
    private AudioService? _audioService;
    private string? _currentNativeSegPath;
    /// <summary>
    /// Finished segments, oldest first. Rotation and save trim the list to two entries, so a save
    /// stitches at most those two plus the live segment.
    /// </summary>
    private readonly List<string> _completedSegments = new();
    /// <summary>
    /// MinValue, so the first save always passes the three-second cooldown.
    /// </summary>
    private DateTime _lastSaveTime = DateTime.MinValue;
    /// <summary>
    /// Index passed to ResolutionLimiter. Volatile because timer callbacks read it through
    /// ComputeNativeCoreReplayBitrate and CreateReplayProfile.
    /// </summary>
    private volatile int _resolutionLimit = 1;
    /// <summary>
    /// One deadline shared by gate entry, draining, every fenced run and each finalization wait.
    /// </summary>
    private static readonly TimeSpan FinalizationTimeout = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Reads and writes go through the async-local, so the value seen by CheckOperation belongs to
    /// the flow that entered the gate.
    /// </summary>
    private long _operationEpoch
    {
        get => _operationEpochContext.Value;
        set => _operationEpochContext.Value = value;
    }

    public InstantReplayService(CaptureService captureService)
    {
        _captureService = captureService;
    }

    /// <summary>
    /// A command stays valid only while its stop-flight generation is current and disposal has not
    /// started.
    /// </summary>
    private bool IsRunCommandCurrent(long generation) =>
        _stopFlights.IsCurrent(generation) && Volatile.Read(ref _disposeStarted) == 0;

    /// <summary>
    /// Sets running and raises StateChanged only after passing three checks: the callback must run
    /// through the publication token, the command generation must still be current under the
    /// stop-flight gate, and disposal must not have begun. capturePublished stays false if any
    /// check fails. Callers then throw OperationCanceledException, which StartAsync swallows.
    /// </summary>
    private bool TryPublishRunningState(long generation)
    {
        var publication = Volatile.Read(ref _capturePublication);
        if (publication is null) return false;
        var capturePublished = false;
        publication.TryPublish(() =>
        {
            lock (_statePublishGate)
            {
                if (!_stopFlights.TryRunIfCurrent(generation, () =>
                {
                    if (Volatile.Read(ref _disposeStarted) != 0) return false;
                    Volatile.Write(ref _isRunning, true);
                    return true;
                })) return;
                PublishStateSafelyCore(running: true);
                capturePublished = true;
            }
        });
        return capturePublished;
    }

    /// <summary>
    /// Always raises a stopped event, even when the service is already stopped. Stop, failed starts
    /// and timeouts all call it without checking the prior state.
    /// </summary>
    private void PublishStoppedStateSafely()
    {
        lock (_statePublishGate)
        {
            Volatile.Write(ref _isRunning, false);
            PublishStateSafelyCore(running: false);
        }
    }

    /// <summary>
    /// An exception thrown by a handler is logged and swallowed, so a faulty observer cannot abort
    /// a start, stop or timeout path.
    /// </summary>
    private void PublishStateSafelyCore(bool running)
    {
        try { StateChanged?.Invoke(this, new ReplayStateChangedEventArgs(running)); }
        catch (Exception ex) { Helpers.Logger.Error("Replay", ex, $"Replay running={running} observer failed"); }
    }

    /// <summary>
    /// Passed as the timeout callback to every fenced run and called by the finalize helpers after
    /// a timed-out wait. It invalidates the lifecycle gate, stops rotation and publishes the
    /// stopped state.
    /// </summary>
    private void InvalidateTimedOutOperation()
    {
        _lifecycle.Invalidate();
        _rotationTimer?.Stop();
        PublishStoppedStateSafely();
    }

    /// <summary>
    /// Combines three conditions with the ambient epoch and passes them to ThrowIfStale. sameSource
    /// requires the capture generation to be unchanged and the publication still current.
    /// publishedMode requires the backend flags to still match the capture service; the SinkWriter
    /// flag is only compared when the native core is off. An owner id of 0 means nothing has been
    /// admitted yet. SaveReplayAsync treats an OperationCanceledException from this method as a
    /// silent null result.
    /// </summary>
    private void CheckOperation()
    {
        var owner = _usesSinkWriter
            ? _captureService.GetDirectShowReplayOwnerId() : 0UL;
        var finalizationOwner = _sinkFinalizationOwnerId;
        var sameSource = _sourceGeneration == _captureService.DiagnosticCaptureGeneration &&
                         (Volatile.Read(ref _capturePublication)?.IsCurrent ?? false);
        var publishedMode = _usesNativeCore == _captureService.IsNativeCoreActive &&
                            (_usesNativeCore || _usesSinkWriter == _captureService.SupportsSinkWriterRecording);
        var ownerMatches = !_usesNativeCore ||
                           _nativeOwnerId == 0 || _nativeOwnerId == Interop.CaptureCore.cc_get_replay_owner_id();
        // Example for the SinkWriter case: after TakeDirectShowReplayFinalization the capture
        // service may report owner 0. That still matches when _sinkFinalizationOwnerId equals
        // _sinkWriterOwnerId.
        ownerMatches = ownerMatches &&
            (!_usesSinkWriter || _sinkWriterOwnerId == 0 || owner == _sinkWriterOwnerId ||
             (owner == 0 && finalizationOwner == _sinkWriterOwnerId));
        _lifecycle.ThrowIfStale(
            _operationEpoch, sameSource, publishedMode, ownerMatches);
    }

    private void AdmitNativeSegment(string path, ulong owner)
    {
        // The owner and path are recorded before the check so that CheckOperation's owner
        // comparison and any later finalization refer to the segment that was just started.
        _nativeOwnerId = owner;
        _currentNativeSegPath = path;
        try { CheckOperation(); }
        catch
        {
            PublishStoppedStateSafely();
            // The stale segment's stop is queued, not awaited, and kept in
            // _nativeFinalizationTask. The next operation's DrainFinalizationAsync waits for it
            // before doing anything else.
            _nativeFinalizationTask = Task.Run(() =>
                Interop.CaptureCore.cc_replay_stop_checked(owner));
            throw;
        }
    }

    /// <summary>
    /// Refuses to call the native start when there is no publication, it is no longer current, or
    /// it has no presentation generation. In that case it returns a fixed failure code and owner
    /// stays 0.
    /// </summary>
    private int StartNativeReplaySegment(
        string path, uint bitrate, (int Sr, int Ch, int Bits) audioFormat, out ulong owner)
    {
        owner = 0;
        var publication = Volatile.Read(ref _capturePublication);
        if (publication is null || !publication.IsCurrent ||
            publication.NativePresentationGeneration == 0)
            return unchecked((int)0x80004004);
        return Interop.CaptureCore.cc_replay_start_for_presentation_checked(
            path, bitrate, audioFormat.Sr, audioFormat.Ch, audioFormat.Bits,
            publication.NativePresentationGeneration, out owner);
    }

    // Admit an uncommitted SinkWriter owner under the same lifecycle gate.
    // An older Start does not act on the epoch changed by a replacement.
    private bool StartSinkWriterSegment()
    {
        // Checked before anything is started, so a stale operation never creates a SinkWriter
        // owner.
        CheckOperation();
        // Sends a zero-length audio chunk that carries only the active PCM format, before the
        // writer starts.
        if (_audioService?.ActivePcmFormat is { } activeAudio)
            _captureService.FeedExternalAudio(
                Array.Empty<byte>(), 0,
                activeAudio.SampleRate, activeAudio.Channels,
                activeAudio.BitsPerSample, 0,
                _audioService.ActivePcmIsIeeeFloat);
        var started = _captureService.StartDirectShowReplayBuffer(
            System.IO.Path.GetTempPath(), out var owner);
        if (started)
        {
            // A new owner replaces the old one. The finalization owner and path from the previous
            // segment are reset so that CheckOperation and FinalizeSinkWriterOwnedAsync do not mix
            // up two owners.
            _sinkWriterOwnerId = owner;
            _sinkFinalizationOwnerId = 0;
            _currentSinkWriterSegPath = null;
            try { CheckOperation(); }
            catch
            {
                PublishStoppedStateSafely();
                // The owner just started has become stale. Its finalization is taken and run in
                // the background, and _sinkFinalizationOwnerId is recorded so the owner-0 branch
                // of CheckOperation still matches, then the exception is rethrown.
                var finalization = _captureService.TakeDirectShowReplayFinalization(owner);
                if (finalization is not null)
                {
                    _sinkFinalizationOwnerId = owner;
                    _sinkFinalizationTask = Task.Run(finalization);
                }
                throw;
            }
        }
        return started;
    }

    /// <summary>
    /// Returns false when the fence or a pending finalization misses the deadline. It throws
    /// IOException when a finalization failed, and in that case the task stays in its field, so
    /// every later drain fails the same way. Only completed tasks are cleared.
    /// </summary>
    private async Task<bool> DrainFinalizationAsync()
    {
        if (!await _operationFence.DrainAsync(FinalizationTimeout).ConfigureAwait(true))
            return false;
        if (_nativeFinalizationTask is not null)
        {
            var finalization = await SelvoNor.CoreLogic.MediaFinalization
                .WaitAsync(_nativeFinalizationTask, FinalizationTimeout).ConfigureAwait(true);
            if (finalization.Status == SelvoNor.CoreLogic.MediaFinalizationStatus.TimedOut)
                return false;
            if (finalization.Status == SelvoNor.CoreLogic.MediaFinalizationStatus.Failed)
                throw new IOException(
                    "Replay native finalization failed; owner and material were retained.",
                    finalization.Error);
            _nativeFinalizationTask = null;
        }
        if (_sinkFinalizationTask is not null)
        {
            var finalization = await SelvoNor.CoreLogic.MediaFinalization
                .WaitAsync(_sinkFinalizationTask, FinalizationTimeout).ConfigureAwait(true);
            if (finalization.Status == SelvoNor.CoreLogic.MediaFinalizationStatus.TimedOut)
                return false;
            if (finalization.Status == SelvoNor.CoreLogic.MediaFinalizationStatus.Failed)
                throw new IOException(
                    "Replay SinkWriter finalization failed; owner and material were retained.",
                    finalization.Error);
            // The task has already completed at this point, so this await only takes out the path
            // the SinkWriter finalization produced.
            _currentSinkWriterSegPath = await _sinkFinalizationTask.ConfigureAwait(true);
            _sinkFinalizationTask = null;
        }
        return true;
    }

    /// <summary>
    /// Returns the native stop result code. The owner is copied into a local before Task.Run, so
    /// later writes to _nativeOwnerId cannot change which owner is stopped. ??= reuses a stop
    /// already queued by AdmitNativeSegment instead of issuing a second one. Any result other than
    /// completion leaves the task in its field for the next drain and throws IOException.
    /// </summary>
    private async Task<int> FinalizeNativeOwnedAsync()
    {
        var owner = _nativeOwnerId;
        _nativeFinalizationTask ??= Task.Run(() => Interop.CaptureCore.cc_replay_stop_checked(owner));
        var finalization = await SelvoNor.CoreLogic.MediaFinalization
            .WaitAsync(_nativeFinalizationTask, FinalizationTimeout).ConfigureAwait(true);
        if (finalization.Status != SelvoNor.CoreLogic.MediaFinalizationStatus.Completed)
        {
            if (finalization.Status == SelvoNor.CoreLogic.MediaFinalizationStatus.TimedOut)
                InvalidateTimedOutOperation();
            throw new IOException($"Replay Finalize {finalization.Status}; material retained",
                finalization.Error);
        }
        var value = await _nativeFinalizationTask.ConfigureAwait(true);
        _nativeFinalizationTask = null;
        return value;
    }

    /// <summary>
    /// Checks the operation on both sides of the await, so a save or rotation that was superseded
    /// while finalizing stops before it touches segment state. A nonzero native result becomes an
    /// IOException.
    /// </summary>
    private async Task FinalizeNativeSegmentAsync()
    {
        CheckOperation();
        var hr = await FinalizeNativeOwnedAsync().ConfigureAwait(true);
        CheckOperation();
        if (hr != 0) throw new IOException($"Replay Finalize failed: 0x{hr:X8}");
    }

    /// <summary>
    /// Takes this owner's finalization delegate and waits for it. A null delegate is accepted only
    /// when this service took it earlier, in which case the path already produced is returned.
    /// Otherwise another party took it and IOException is thrown. On a timeout or failure the task
    /// stays pending for the next drain.
    /// </summary>
    private async Task<string?> FinalizeSinkWriterOwnedAsync()
    {
        var owner = _sinkWriterOwnerId;
        var finalization = _captureService.TakeDirectShowReplayFinalization(owner);
        if (finalization is null)
        {
            if (_sinkFinalizationOwnerId == owner) return _currentSinkWriterSegPath;
            throw new IOException(
                $"Replay SinkWriter owner {owner} disappeared before this service acquired finalization.");
        }
        _sinkFinalizationOwnerId = owner;
        _sinkFinalizationTask = Task.Run(finalization);
        var result = await SelvoNor.CoreLogic.MediaFinalization
            .WaitAsync(_sinkFinalizationTask, FinalizationTimeout).ConfigureAwait(true);
        if (result.Status != SelvoNor.CoreLogic.MediaFinalizationStatus.Completed)
        {
            if (result.Status == SelvoNor.CoreLogic.MediaFinalizationStatus.TimedOut)
                InvalidateTimedOutOperation();
            throw new IOException($"Replay Finalize {result.Status}; material retained",
                result.Error);
        }
        _currentSinkWriterSegPath = await _sinkFinalizationTask;
        _sinkFinalizationTask = null;
        return _currentSinkWriterSegPath;
    }
    public ReplayDuration Duration { get; set; }
    public bool IsEnabled { get; set; }

    public int ResolutionLimit { get => _resolutionLimit; set => _resolutionLimit = value; }

    /// <summary>
    /// Picks a fixed bitrate from the limited width. For example, 2560 or wider gives 12 Mbps, 1920
    /// to 2559 gives 8 Mbps, and anything narrower, such as 1280, gives 4 Mbps.
    /// </summary>
    private uint ComputeNativeCoreReplayBitrate()
    {
        var (width, _) = Helpers.ResolutionLimiter.Apply(
            _captureService.CurrentWidth, _captureService.CurrentHeight, ResolutionLimit);
        if (width >= 2560) return 12_000_000u;
        if (width >= 1920) return 8_000_000u;
        return 4_000_000u;
    }

    /// <summary>
    /// Tries the format source in order: the active AudioService PCM format, then the native core's
    /// format (only when that backend is in use and every field is positive), then the
    /// MediaFoundation format when its rate is positive. (0, 0, 0) means no audio, which the start
    /// log reports as audio=N.
    /// </summary>
    private (int Sr, int Ch, int Bits) ResolveAudioFormat()
    {
        if (_audioService?.ActivePcmFormat is { } activeAudio)
            return activeAudio;
        if (_usesNativeCore &&
            Interop.CaptureCore.cc_get_audio_format(out var sampleRate, out var channels, out var bits) == 0 &&
            sampleRate > 0 && channels > 0 && bits > 0)
            return (sampleRate, channels, bits);
        var (mfRate, mfChannels, mfBits) = _captureService.MFAudioFormat;
        if (mfRate > 0) return (mfRate, mfChannels, mfBits);
        return (0, 0, 0);
    }

    public bool IsRunning => Volatile.Read(ref _isRunning);

    /// <summary>
    /// True while any fenced operation, native or SinkWriter finalization, or stop remains
    /// unresolved.
    /// </summary>
    public bool HasPendingMediaFinalization =>
        _operationFence.HasPending ||
        Volatile.Read(ref _nativeFinalizationTask) is not null ||
        Volatile.Read(ref _sinkFinalizationTask) is not null ||
        _stopFlights.HasUnresolvedStop;

    public bool IsPausedForRecording { get; private set; }
    public long BufferSizeBytes { get; private set; }

    public event EventHandler<string>? ReplaySaved;
    public event EventHandler<ReplayStateChangedEventArgs>? StateChanged;

    public AudioService? AudioService
    {
        get => _audioService;
        set => _audioService = value;
    }

    public bool StartFailed { get; private set; }
    public string? StartFailReason { get; private set; }

    /// <summary>
    /// Starts a fresh native segment after a save. Failures are logged and swallowed; only
    /// cancellation from CheckOperation propagates. It does nothing when the service is stopped or
    /// paused.
    /// </summary>
    private void StartRestartNativeCoreSegment()
    {
        CheckOperation();
        if (!_isRunning || IsPausedForRecording) return;
        try
        {
            // A new Guid per segment keeps temp names unique across rotations and runs.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"pririlia-replay-{Guid.NewGuid():N}.mp4");
            var bitrate = ComputeNativeCoreReplayBitrate();
            var audioFormat = ResolveAudioFormat();
            var hr = StartNativeReplaySegment(path, bitrate, audioFormat, out var owner);
            if (hr == 0)
            {
                AdmitNativeSegment(path, owner);
                _segmentStartTime = DateTime.UtcNow;
            }
            else
            {
                Helpers.Logger.Log("Replay", $"StartRestartNativeCoreSegment hr=0x{hr:X8}");
            }
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            Helpers.Logger.Log("Replay", "StartRestartNativeCoreSegment error: " + ex.Message);
        }
    }

    /// <summary>
    /// Timer handler for the native core. It runs from an async void lambda, so every failure path
    /// returns or is logged here instead of escaping. The cheap epoch check comes first, so a timer
    /// from an older run never queues on the gate.
    /// </summary>
    private async Task RotateNativeCoreBufferAsync(long expectedEpoch)
    {
        if (!_lifecycle.IsCurrent(expectedEpoch)) return;
        using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
        if (operation is null) return;
        // Gives CheckOperation in this flow the epoch of the operation this handler now holds.
        _operationEpoch = operation.Epoch;
        try { if (!await DrainFinalizationAsync()) return; }
        catch (IOException ex) { Helpers.Logger.Error("Replay", ex, "Replay rotation retained its pending owner"); return; }
        // Checked again after draining, because a stop or new start may have replaced the run or
        // the lifecycle while this handler waited.
        if (!_lifecycle.IsCurrent(expectedEpoch) || !_lifecycle.IsCurrent(_operationEpoch) ||
            !_isRunning || IsPausedForRecording) return;
        try
        {
            CheckOperation();
            await _operationFence.RunAsync(() => RotateNativeCoreBufferCoreAsync(),
                FinalizationTimeout, InvalidateTimedOutOperation);
        }
        catch (OperationCanceledException) { }
        catch (IOException ex)
        {
            Helpers.Logger.Error("Replay", ex, "Replay rotation retained its pending owner");
        }
    }

    /// <summary>
    /// Finalizes the live segment, moves its path into the completed list, trims that list to two,
    /// then starts and admits a new segment.
    /// </summary>
    private async Task RotateNativeCoreBufferCoreAsync()
    {
        if (!_isRunning || IsPausedForRecording) return;
        try
        {
            var oldPath = _currentNativeSegPath;
            await FinalizeNativeSegmentAsync();
            CheckOperation();
            // A finalized segment that never produced a file is not kept.
            if (!string.IsNullOrEmpty(oldPath) && File.Exists(oldPath))
            {
                lock (_completedSegments)
                {
                    _completedSegments.Add(oldPath);
                    // Example: the list [A, B] gains C, which makes three, so A is deleted and [B,
                    // C] remains.
                    while (_completedSegments.Count > 2)
                    {
                        var oldest = _completedSegments[0];
                        _completedSegments.RemoveAt(0);
                        try { File.Delete(oldest); } catch { }
                    }
                }
            }
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"pririlia-replay-{Guid.NewGuid():N}.mp4");
            var bitrate = ComputeNativeCoreReplayBitrate();
            var audioFormat = ResolveAudioFormat();
            var hr = StartNativeReplaySegment(path, bitrate, audioFormat, out var owner);
            if (hr == 0)
            {
                AdmitNativeSegment(path, owner);
                _segmentStartTime = DateTime.UtcNow;
                Helpers.Logger.Log("Replay", "NativeCore replay rotated → " + path);
            }
            else
            {
                Helpers.Logger.Log("Replay", $"NativeCore replay rotation failed: 0x{hr:X8}");
            }
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            Helpers.Logger.Error("Replay", ex, "RotateNativeCoreBufferAsync failed");
        }
    }

    /// <summary>
    /// Waits out any earlier stop, enters the lifecycle gate, drains pending finalization, and then
    /// starts the core only if the command, publication, capture generation and backend mode are
    /// all unchanged. Failures are recorded in StartFailed/StartFailReason instead of being thrown.
    /// </summary>
    public async Task StartAsync(CapturePublicationToken publication)
    {
        ArgumentNullException.ThrowIfNull(publication);
        if (!publication.IsCurrent) return;
        if (Volatile.Read(ref _disposeStarted) != 0)
            throw new ObjectDisposedException(nameof(InstantReplayService));
        // Each start takes a command generation. priorStop is an unfinished stop that has to
        // complete before this start can proceed.
        var (commandGeneration, priorStop) = _stopFlights.CaptureStart();
        if (priorStop is not null)
        {
            await priorStop.ConfigureAwait(false);
            // If the stop-flight gate will not let this generation resume after the earlier stop,
            // the start is abandoned without error.
            if (!_stopFlights.TryResumeAfterSuccessfulStop(commandGeneration, priorStop)) return;
            if (Volatile.Read(ref _disposeStarted) != 0)
                throw new ObjectDisposedException(nameof(InstantReplayService));
        }
        if (!IsRunCommandCurrent(commandGeneration) || !publication.IsCurrent) return;
        // Snapshots the capture state before the gate wait. The check after draining compares
        // against it, so a source or mode change in the meantime cancels this start.
        var requestedGeneration = _captureService.DiagnosticCaptureGeneration;
        var requestedNative = _captureService.IsNativeCoreActive;
        var requestedSinkWriter = _captureService.SupportsSinkWriterRecording;
        using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
        if (operation is null) return;
        if (!IsRunCommandCurrent(commandGeneration) || !publication.IsCurrent) return;
        _operationEpoch = operation.Epoch;
        if (!await DrainFinalizationAsync()) return;
        if (!IsRunCommandCurrent(commandGeneration) || !_lifecycle.IsCurrent(_operationEpoch) ||
            !publication.IsCurrent) return;
        if (IsRunning || !IsEnabled ||
            requestedGeneration != _captureService.DiagnosticCaptureGeneration ||
            requestedNative != _captureService.IsNativeCoreActive ||
            requestedSinkWriter != _captureService.SupportsSinkWriterRecording) return;
        // The previous MediaCapture recording was never finished. Starting now would replace it,
        // so the start is refused.
        if (_lowLagRecording is not null)
        {
            StartFailed = true;
            StartFailReason = "Replay cleanup is incomplete; retained material requires recovery";
            return;
        }
        // Resets per-run ownership so CheckOperation compares against this run's source and has no
        // owners yet. The list is cleared without deleting the files it held.
        _sourceGeneration = requestedGeneration;
        Volatile.Write(ref _capturePublication, publication);
        _completedSegments.Clear();
        _currentNativeSegPath = null;
        _currentTempFile = null;
        _currentSinkWriterSegPath = null;
        _nativeOwnerId = 0;
        _sinkWriterOwnerId = 0;
        _sinkFinalizationOwnerId = 0;
        try
        {
            await _operationFence.RunAsync(() => StartCoreAsync(commandGeneration),
                FinalizationTimeout, InvalidateTimedOutOperation);
        }
        catch (OperationCanceledException) { }
        catch (IOException ex)
        {
            StartFailed = true;
            StartFailReason = ex.Message;
            Helpers.Logger.Error("Replay", ex, "Replay Start retained its pending owner");
        }
    }

    /// <summary>
    /// Picks the backend in priority order: native core, then SinkWriter, then MediaCapture. It
    /// starts the first segment, publishes running, and arms the rotation timer. A start superseded
    /// by a newer command surfaces as OperationCanceledException.
    /// </summary>
    private async Task StartCoreAsync(long commandGeneration)
    {
        if (IsRunning || !IsEnabled || !IsRunCommandCurrent(commandGeneration)) return;
        StartFailed = false;
        StartFailReason = null;
        IsPausedForRecording = false;
        _usesNativeCore = _captureService.IsNativeCoreActive;
        _usesSinkWriter = !_usesNativeCore && _captureService.SupportsSinkWriterRecording;
        var backend = _usesNativeCore ? "NativeCore (C++)"
            : _usesSinkWriter ? "MFSourceReader→SinkWriter" : "MediaCapture";
        Helpers.Logger.Log("Replay", $"StartAsync: backend={backend}, enabled={IsEnabled}");

        if (_usesNativeCore)
        {
            try
            {
                var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"pririlia-replay-{Guid.NewGuid():N}.mp4");
                var bitrate = ComputeNativeCoreReplayBitrate();
                var audioFormat = ResolveAudioFormat();
                var hr = StartNativeReplaySegment(path, bitrate, audioFormat, out var owner);
                if (hr != 0)
                {
                    Helpers.Logger.Log("Replay", $"NativeCore cc_replay_start failed: 0x{hr:X8}");
                    StartFailed = true;
                    StartFailReason = $"NativeCore replay buffer failed: 0x{hr:X8}";
                    PublishStoppedStateSafely();
                    return;
                }
                AdmitNativeSegment(path, owner);
                _completedSegments.Clear();
                // The start time is refreshed with every new segment, for each backend.
                _segmentStartTime = DateTime.UtcNow;
                if (!TryPublishRunningState(commandGeneration))
                    throw new OperationCanceledException("A newer replay command superseded this start.");
                _rotationTimer = new System.Timers.Timer(60000);
                // The timer captures this run's epoch, so its callbacks stop acting once the
                // lifecycle moves to another epoch.
                var rotationEpoch = _operationEpoch;
                _rotationTimer.Elapsed += async (_, _) => await RotateNativeCoreBufferAsync(rotationEpoch);
                _rotationTimer.Start();
                Helpers.Logger.Log("Replay",
                    $"✓ Replay buffer started (NativeCore): {path} @ {bitrate / 1e6:F1}Mbps audio={(audioFormat.Sr > 0 ? "Y" : "N")}");
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "NativeCore replay buffer start failed");
                StartFailed = true;
                StartFailReason = "NativeCore replay error: " + ex.Message;
                PublishStoppedStateSafely();
            }
            return;
        }

        if (_usesSinkWriter)
        {
            if (!StartSinkWriterSegment())
            {
                Helpers.Logger.Log("Replay", "SinkWriter replay buffer failed to start");
                StartFailed = true;
                StartFailReason = "Replay buffer failed to start — SinkWriter error";
                PublishStoppedStateSafely();
                return;
            }
            _segmentStartTime = DateTime.UtcNow;
            if (!TryPublishRunningState(commandGeneration))
                throw new OperationCanceledException("A newer replay command superseded this start.");
            _rotationTimer = new System.Timers.Timer(120000);
            var rotationEpoch = _operationEpoch;
            _rotationTimer.Elapsed += async (_, _) => await RotateDirectShowBufferAsync(rotationEpoch);
            _rotationTimer.Start();
            Helpers.Logger.Log("Replay", "✓ Replay buffer started (SinkWriter)");
            return;
        }

        // MediaCapture fallback. A null capture means recording is not supported, so the start
        // fails without throwing.
        var mediaCapture = await _captureService.GetOrCreateMediaCaptureForRecordingAsync();
        CheckOperation();
        if (mediaCapture is null)
        {
            Helpers.Logger.Log("Replay", "Cannot start — no MediaCapture available for recording");
            StartFailed = true;
            StartFailReason = "Replay buffer failed to start — device does not support recording";
            PublishStoppedStateSafely();
            return;
        }
        try
        {
            var tempFolder = await StorageFolder.GetFolderFromPathAsync(System.IO.Path.GetTempPath());
            CheckOperation();
            _currentTempFile = await tempFolder.CreateFileAsync(
                $"pririlia-replay-{Guid.NewGuid():N}.mp4", CreationCollisionOption.GenerateUniqueName);
            CheckOperation();
            var profile = CreateReplayProfile();
            // Flags are reset before Prepare, so a failure partway through leaves them describing
            // this recording rather than an earlier one.
            _lowLagStarted = false;
            _lowLagStopped = false;
            _lowLagRecording = await mediaCapture.PrepareLowLagRecordToStorageFileAsync(profile, _currentTempFile);
            CheckOperation();
            await _lowLagRecording.StartAsync();
            _lowLagStarted = true;
            CheckOperation();
            _segmentStartTime = DateTime.UtcNow;
            if (!TryPublishRunningState(commandGeneration))
                throw new OperationCanceledException("A newer replay command superseded this start.");
            _rotationTimer = new System.Timers.Timer(120000);
            var rotationEpoch = _operationEpoch;
            _rotationTimer.Elapsed += async (_, _) => await RotateBufferAsync(rotationEpoch);
            _rotationTimer.Start();
            Helpers.Logger.Log("Replay",
                $"✓ Replay buffer started: {profile.Video.Width}x{profile.Video.Height} @ {profile.Video.Bitrate / 1e6:F1} Mbps → {_currentTempFile.Path}");
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            Helpers.Logger.Error("Replay", ex, "Failed to start replay buffer");
            try { SentrySdk.CaptureException(ex); } catch { }
            PublishStoppedStateSafely();
        }
    }

    public Task StopAsync() => GetOrStartStopTask();

    /// <summary>
    /// RequestStop coalesces concurrent stops. Only the request that starts cleanup invalidates the
    /// lifecycle, which makes in-flight operations fail their next check. The stopped state is
    /// published at once, before cleanup ends. When a completion source is returned, this call runs
    /// the cleanup that resolves it, and every caller awaits the same StopTask.
    /// </summary>
    private Task GetOrStartStopTask()
    {
        var request = _stopFlights.RequestStop();
        if (request.StartsCleanup)
            _lifecycle.Invalidate();
        PublishStoppedStateSafely();
        if (request.Completion is not null)
            _ = CompleteStopAsync(request.Completion);
        return request.StopTask;
    }

    /// <summary>
    /// Turns the cleanup outcome into the shared stop task's result, cancellation or fault.
    /// </summary>
    private async Task CompleteStopAsync(TaskCompletionSource completion)
    {
        try
        {
            await StopLifecycleAsync().ConfigureAwait(false);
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
    /// Unlike the other entry points, failing to enter the gate or to drain is an error here. The
    /// stop task faults with TimeoutException, and owners and files stay in place. The publication
    /// is cleared only after StopCoreAsync succeeds.
    /// </summary>
    private async Task StopLifecycleAsync()
    {
        using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
        if (operation is null)
            throw new TimeoutException(
                "Replay lifecycle owner did not release before the shutdown deadline; owner and material were retained.");
        _operationEpoch = operation.Epoch;
        if (!await DrainFinalizationAsync())
            throw new TimeoutException(
                "Replay finalization did not drain before the shutdown deadline; owner and material were retained.");
        try
        {
            await _operationFence.RunAsync(() => StopCoreAsync(), FinalizationTimeout, InvalidateTimedOutOperation);
            Volatile.Write(ref _capturePublication, null);
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("Replay", ex, "Replay stop retained recovery material");
            throw;
        }
    }

    private async Task StopCoreAsync()
    {
        // The timer is torn down first so no new rotation can queue behind this stop.
        _rotationTimer?.Stop();
        _rotationTimer?.Dispose();
        _rotationTimer = null;

        if (_usesNativeCore)
        {
            try
            {
                var hr = await FinalizeNativeOwnedAsync();
                // Passing true for source, mode and owner means only the operation epoch is
                // checked after finalization.
                _lifecycle.ThrowIfStale(_operationEpoch, true, true, true);
                if (hr != 0)
                    throw new IOException($"Replay Finalize failed: 0x{hr:X8}; material retained");
                // Segment files are deleted only after a successful finalize. Any failure is
                // rethrown with the files left on disk.
                if (!string.IsNullOrEmpty(_currentNativeSegPath) && File.Exists(_currentNativeSegPath))
                {
                    try { File.Delete(_currentNativeSegPath); } catch { }
                }
                _currentNativeSegPath = null;
                lock (_completedSegments)
                {
                    foreach (var segment in _completedSegments)
                    {
                        try { File.Delete(segment); } catch { }
                    }
                    _completedSegments.Clear();
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "NativeCore replay stop retained recovery material");
                throw;
            }
            Helpers.Logger.Log("Replay", "Replay buffer stopped (NativeCore)");
            return;
        }

        if (_usesSinkWriter)
        {
            // SinkWriter finalization is attempted only while the capture generation and
            // SinkWriter support are unchanged. Otherwise the stop faults and keeps the owner.
            if (_sourceGeneration != _captureService.DiagnosticCaptureGeneration ||
                !_captureService.SupportsSinkWriterRecording)
                throw new IOException(
                    "Replay source changed before SinkWriter finalization; owner and material were retained.");
            var finalizedPath = await FinalizeSinkWriterOwnedAsync();
            _lifecycle.ThrowIfStale(_operationEpoch, true, true, true);
            if (finalizedPath is null)
                throw new IOException(
                    "Replay SinkWriter finalization did not return its owned file; material was retained.");
            // The finalized live file is deleted first; CleanupTempFiles then removes the
            // completed segments.
            try { File.Delete(finalizedPath); } catch { }
            CleanupTempFiles();
            Helpers.Logger.Log("Replay", "Replay buffer stopped (SinkWriter)");
            return;
        }

        try
        {
            if (_lowLagRecording is not null)
            {
                // Stop is skipped when the recording never started or was already stopped, but
                // FinishAsync always runs before the field is cleared.
                if (_lowLagStarted && !_lowLagStopped)
                {
                    await _lowLagRecording.StopAsync();
                    _lowLagStopped = true;
                    _lifecycle.ThrowIfStale(_operationEpoch, true, true, true);
                }
                await _lowLagRecording.FinishAsync();
                _lifecycle.ThrowIfStale(_operationEpoch, true, true, true);
                _lowLagRecording = null;
            }
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            Helpers.Logger.Error("Replay", ex, "Error stopping replay buffer");
            try { SentrySdk.CaptureException(ex); } catch { }
            throw;
        }
        CleanupTempFiles();
        Helpers.Logger.Log("Replay", "Replay buffer stopped");
    }

    /// <summary>
    /// Only the flag and the timer change; the current segment keeps recording. Rotation and
    /// segment restarts are skipped while the flag is set.
    /// </summary>
    public void PauseForRecording()
    {
        if (!_isRunning) return;
        IsPausedForRecording = true;
        _rotationTimer?.Stop();
    }

    /// <summary>
    /// Restarting the System.Timers.Timer begins a full interval, so the next rotation happens one
    /// period after resuming.
    /// </summary>
    public void ResumeAfterRecording()
    {
        if (!_isRunning) return;
        IsPausedForRecording = false;
        _rotationTimer?.Start();
    }

    /// <summary>
    /// Polls every 50 ms until two reads in a row give the same length above 4096 bytes. For
    /// example, reads of 0, 8000, 12000 and 12000 return true on the fourth. Past the deadline it
    /// only requires the file to exist and be larger than 4096 bytes. Callers ignore the result.
    /// </summary>
    private static async Task<bool> WaitForStableMediaFileAsync(string? path, int timeoutMs = 1500)
    {
        if (string.IsNullOrWhiteSpace(path)) return false;
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        long previousLength = -1;
        while (DateTime.UtcNow < deadline)
        {
            try
            {
                if (File.Exists(path))
                {
                    var length = new FileInfo(path).Length;
                    if (length > 4096 && length == previousLength) return true;
                    previousLength = length;
                }
            }
            catch { }
            await Task.Delay(50).ConfigureAwait(true);
        }
        return File.Exists(path) && new FileInfo(path).Length > 4096;
    }

    /// <summary>
    /// Fast trimming is used only when both dimensions are below 3840x2160. For example, 2560x1440
    /// is Fast, while 3840x2160 or 3840x1080 is Precise.
    /// </summary>
    private MediaTrimmingPreference ReplayTrimmingPreference =>
        _captureService.CurrentWidth < 3840 && _captureService.CurrentHeight < 2160
            ? MediaTrimmingPreference.Fast
            : MediaTrimmingPreference.Precise;

    /// <summary>
    /// Returns null for every outcome that is not a saved file: the gate is unavailable, the drain
    /// timed out, the operation was stale, the buffer is not running, the cooldown applies, or the
    /// save failed. Only a successful save refreshes _lastSaveTime.
    /// </summary>
    public async Task<string?> SaveReplayAsync(string outputDirectory)
    {
        using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
        if (operation is null) return null;
        _operationEpoch = operation.Epoch;
        if (!await DrainFinalizationAsync()) return null;
        if (!_lifecycle.IsCurrent(_operationEpoch)) return null;
        try { CheckOperation(); }
        catch (OperationCanceledException) { return null; }
        if (!_isRunning)
        {
            Helpers.Logger.Log("Replay", "SaveReplayAsync: not running, returning null");
            StartFailed = true;
            StartFailReason = _usesNativeCore
                ? Helpers.L10n.L("windows/replay/enable_buffer_first")
                : "Replay buffer is not running";
            return null;
        }
        // Example: a save 2.5 seconds after the last successful one is skipped; a save at 3.0
        // seconds proceeds.
        if ((DateTime.UtcNow - _lastSaveTime).TotalSeconds < 3)
        {
            Helpers.Logger.Log("Replay", "SaveReplayAsync: cooldown active (3s), skip");
            return null;
        }
        try
        {
            return await _operationFence.RunAsync<string?>(() => SaveReplayInternalAsync(outputDirectory),
                FinalizationTimeout, InvalidateTimedOutOperation);
        }
        catch (OperationCanceledException) { return null; }
        catch (IOException ex)
        {
            Helpers.Logger.Error("Replay", ex, "Replay Save retained its pending owner");
            return null;
        }
    }

    /// <summary>
    /// Finalizes the live segment, stitches the completed segments plus the live file, trims the
    /// result to the last N seconds, renders it, keeps the live file as a completed segment, and
    /// starts a new one. Any unmatched Duration falls back to 30 seconds.
    /// </summary>
    private async Task<string?> SaveReplayInternalAsync(string outputDirectory)
    {
        StartFailed = false;
        StartFailReason = null;
        var seconds = Duration switch
        {
            ReplayDuration.Seconds15 => 15,
            ReplayDuration.Seconds30 => 30,
            ReplayDuration.Seconds60 => 60,
            _ => 30
        };

        // Missing or unreadable segments are skipped. Total is the sum of each clip's original
        // duration, before any trimming.
        async Task<(MediaComposition Composition, TimeSpan Total)> ComposeAsync(List<string> segments)
        {
            var composition = new MediaComposition();
            var total = TimeSpan.Zero;
            foreach (var segmentPath in segments)
            {
                if (!File.Exists(segmentPath)) continue;
                try
                {
                    var file = await StorageFile.GetFileFromPathAsync(segmentPath);
                    CheckOperation();
                    var clip = await MediaClip.CreateFromFileAsync(file);
                    CheckOperation();
                    composition.Clips.Add(clip);
                    total += clip.OriginalDuration;
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    Helpers.Logger.Log("Replay", "Skip bad segment " + System.IO.Path.GetFileName(segmentPath) + ": " + ex.Message);
                }
            }
            return (composition, total);
        }

        // Drops or trims clips from the front until only keepSeconds remain. Example: clips of 60,
        // 60 and 25 seconds total 145, and keeping 30 gives an excess of 115. The first clip is
        // removed, leaving 55; the second clip then has 55 seconds trimmed from its start, so 5 +
        // 25 = 30 seconds remain.
        static void TrimToLast(MediaComposition composition, TimeSpan total, int keepSeconds)
        {
            var excess = total - TimeSpan.FromSeconds(keepSeconds);
            if (excess <= TimeSpan.Zero) return;
            var remaining = excess;
            while (remaining > TimeSpan.Zero && composition.Clips.Count > 0)
            {
                var first = composition.Clips[0];
                var available = first.OriginalDuration - first.TrimTimeFromStart;
                if (remaining >= available)
                {
                    composition.Clips.RemoveAt(0);
                    remaining -= available;
                }
                else
                {
                    first.TrimTimeFromStart += remaining;
                    remaining = TimeSpan.Zero;
                }
            }
        }

        // Same two-segment cap as rotation. Older files beyond the cap are deleted as they fall
        // off the front.
        void KeepCompletedSegment(string path)
        {
            lock (_completedSegments)
            {
                _completedSegments.Add(path);
                while (_completedSegments.Count > 2)
                {
                    var oldest = _completedSegments[0];
                    _completedSegments.RemoveAt(0);
                    try { File.Delete(oldest); } catch { }
                }
            }
        }

        if (_usesNativeCore)
        {
            // Shows whether the live segment was already stopped, so the error path knows it must
            // restart recording. It is cleared just before the normal restart so a later failure
            // does not restart a second time.
            var liveSegmentFinalized = false;
            try
            {
                await FinalizeNativeSegmentAsync();
                liveSegmentFinalized = true;
                CheckOperation();
                await WaitForStableMediaFileAsync(_currentNativeSegPath, 1500).ConfigureAwait(true);
                CheckOperation();
                var segments = new List<string>();
                lock (_completedSegments)
                    segments.AddRange(_completedSegments);
                if (!string.IsNullOrEmpty(_currentNativeSegPath) && File.Exists(_currentNativeSegPath))
                    segments.Add(_currentNativeSegPath);
                // No file exists yet, so recording restarts and the save returns nothing.
                if (segments.Count == 0)
                {
                    Helpers.Logger.Log("Replay", "NativeCore save: no segments yet (just started?)");
                    StartRestartNativeCoreSegment();
                    return null;
                }
                Helpers.Logger.Log("Replay", $"NativeCore save: stitching {segments.Count} segments, trim to last {seconds}s");
                var (composition, total) = await ComposeAsync(segments);
                // Under one second of usable media: the live file moves into the completed list so
                // the next save includes it, and recording restarts.
                if (total.TotalSeconds < 1 || composition.Clips.Count == 0)
                {
                    StartFailed = true;
                    StartFailReason = Helpers.L10n.L("windows/replay/buffer_preparing", new object[] { total.TotalSeconds });
                    Helpers.Logger.Log("Replay", $"NativeCore save: total duration only {total.TotalSeconds:F1}s — buffer still filling, skip");
                    if (!string.IsNullOrEmpty(_currentNativeSegPath) && File.Exists(_currentNativeSegPath))
                    {
                        lock (_completedSegments)
                            _completedSegments.Add(_currentNativeSegPath);
                        _currentNativeSegPath = null;
                    }
                    StartRestartNativeCoreSegment();
                    return null;
                }
                TrimToLast(composition, total, seconds);
                Directory.CreateDirectory(outputDirectory);
                // The file name uses local time and the kept length. RenderReplayAtomicallyAsync
                // resolves any name collision.
                var fileName = $"Replay-{DateTime.Now:yyyyMMdd-HHmmss}-{seconds}s.mp4";
                var folder = await StorageFolder.GetFolderFromPathAsync(outputDirectory);
                CheckOperation();
                var saved = await RenderReplayAtomicallyAsync(composition, folder, fileName);
                CheckOperation();
                Helpers.Logger.Log("Replay", $"✓ Replay saved (NativeCore): {saved.Path} ({total.TotalSeconds:F0}s → {seconds}s)");
                // The rendered live file becomes a completed segment, so the next save still
                // covers this stretch.
                if (!string.IsNullOrEmpty(_currentNativeSegPath) && File.Exists(_currentNativeSegPath))
                {
                    KeepCompletedSegment(_currentNativeSegPath);
                    _currentNativeSegPath = null;
                }
                liveSegmentFinalized = false;
                StartRestartNativeCoreSegment();
                CheckOperation();
                _lastSaveTime = DateTime.UtcNow;
                ReplaySaved?.Invoke(this, saved.Path);
                return saved.Path;
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "NativeCore save failed");
                StartFailed = true;
                StartFailReason = "Replay save failed: " + ex.Message;
                if (liveSegmentFinalized)
                {
                    if (!string.IsNullOrEmpty(_currentNativeSegPath) && File.Exists(_currentNativeSegPath))
                    {
                        KeepCompletedSegment(_currentNativeSegPath);
                        _currentNativeSegPath = null;
                    }
                    StartRestartNativeCoreSegment();
                }
                return null;
            }
        }

        // Same flow for the SinkWriter backend. The live segment's path comes back from its
        // finalization instead of from a stored field.
        if (_usesSinkWriter)
        {
            try
            {
                CheckOperation();
                var finalizedPath = await FinalizeSinkWriterOwnedAsync();
                CheckOperation();
                if (finalizedPath is null)
                    throw new IOException("Replay Finalize failed; material retained");
                await WaitForStableMediaFileAsync(finalizedPath, 1500).ConfigureAwait(true);
                CheckOperation();
                var segments = new List<string>(_completedSegments);
                if (File.Exists(finalizedPath))
                    segments.Add(finalizedPath);
                if (segments.Count == 0)
                {
                    Helpers.Logger.Log("Replay", "No replay segments available");
                    RestartSinkWriterSegment();
                    return null;
                }
                Helpers.Logger.Log("Replay", $"Saving replay (SinkWriter): last {seconds}s from {segments.Count} segments");
                var (composition, total) = await ComposeAsync(segments);
                if (total.TotalSeconds < 1 || composition.Clips.Count == 0)
                {
                    StartFailed = true;
                    StartFailReason = Helpers.L10n.L("windows/replay/buffer_preparing", new object[] { total.TotalSeconds });
                    Helpers.Logger.Log("Replay", $"Buffer insufficient ({total.TotalSeconds:F2}s < 1.0s), keep segments and retry");
                    // Kept so the next save can combine it with later material.
                    if (!string.IsNullOrEmpty(finalizedPath) && File.Exists(finalizedPath))
                    {
                        lock (_completedSegments)
                            _completedSegments.Add(finalizedPath);
                    }
                    RestartSinkWriterSegment();
                    return null;
                }
                TrimToLast(composition, total, seconds);
                Directory.CreateDirectory(outputDirectory);
                var fileName = $"Replay-{DateTime.Now:yyyyMMdd-HHmmss}-{seconds}s.mp4";
                var folder = await StorageFolder.GetFolderFromPathAsync(outputDirectory);
                CheckOperation();
                var saved = await RenderReplayAtomicallyAsync(composition, folder, fileName);
                CheckOperation();
                Helpers.Logger.Log("Replay", $"✓ Replay saved (SinkWriter): {saved.Path} ({total.TotalSeconds:F0}s total → {seconds}s)");
                if (!string.IsNullOrEmpty(finalizedPath) && File.Exists(finalizedPath))
                    KeepCompletedSegment(finalizedPath);
                RestartSinkWriterSegment();
                CheckOperation();
                _lastSaveTime = DateTime.UtcNow;
                ReplaySaved?.Invoke(this, saved.Path);
                return saved.Path;
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "Failed to save replay (SinkWriter)");
                try { SentrySdk.CaptureException(ex); } catch { }
                return null;
            }
        }

        // MediaCapture flow. The recording is stopped and finished before its file is read, then a
        // new recording is started with RestartBufferAsync.
        try
        {
            if (_lowLagRecording is not null)
            {
                if (_lowLagStarted && !_lowLagStopped)
                {
                    await _lowLagRecording.StopAsync();
                    _lowLagStopped = true;
                }
                CheckOperation();
                await _lowLagRecording.FinishAsync();
                CheckOperation();
                _lowLagRecording = null;
            }
            await WaitForStableMediaFileAsync(_currentTempFile?.Path, 1500).ConfigureAwait(true);
            CheckOperation();
            var segments = new List<string>(_completedSegments);
            if (_currentTempFile is not null && File.Exists(_currentTempFile.Path))
                segments.Add(_currentTempFile.Path);
            // Recording is restarted even when nothing was saved, since the old recording was
            // already finished above.
            if (segments.Count == 0)
            {
                Helpers.Logger.Log("Replay", "No replay segments available (MediaCapture)");
                await RestartBufferAsync();
                CheckOperation();
                return null;
            }
            Helpers.Logger.Log("Replay", $"Saving replay: last {seconds}s from {segments.Count} segments");
            var (composition, total) = await ComposeAsync(segments);
            if (total.TotalSeconds < 1 || composition.Clips.Count == 0)
            {
                StartFailed = true;
                StartFailReason = Helpers.L10n.L("windows/replay/buffer_preparing", new object[] { total.TotalSeconds });
                Helpers.Logger.Log("Replay", $"Buffer insufficient ({total.TotalSeconds:F2}s < 1.0s), keep segments and retry");
                if (_currentTempFile is not null && File.Exists(_currentTempFile.Path))
                {
                    lock (_completedSegments)
                        _completedSegments.Add(_currentTempFile.Path);
                    _currentTempFile = null;
                }
                await RestartBufferAsync();
                CheckOperation();
                return null;
            }
            TrimToLast(composition, total, seconds);
            Directory.CreateDirectory(outputDirectory);
            var fileName = $"Replay-{DateTime.Now:yyyyMMdd-HHmmss}-{seconds}s.mp4";
            var folder = await StorageFolder.GetFolderFromPathAsync(outputDirectory);
            CheckOperation();
            var saved = await RenderReplayAtomicallyAsync(composition, folder, fileName);
            CheckOperation();
            Helpers.Logger.Log("Replay", $"✓ Replay saved: {saved.Path} ({total.TotalSeconds:F0}s total → {seconds}s)");
            if (_currentTempFile is not null && File.Exists(_currentTempFile.Path))
            {
                KeepCompletedSegment(_currentTempFile.Path);
                _currentTempFile = null;
            }
            await RestartBufferAsync();
            CheckOperation();
            _lastSaveTime = DateTime.UtcNow;
            ReplaySaved?.Invoke(this, saved.Path);
            return saved.Path;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            Helpers.Logger.Error("Replay", ex, "Failed to save replay");
            try { SentrySdk.CaptureException(ex); } catch { }
            return null;
        }
    }

    /// <summary>
    /// Renders into a uniquely named pending file, created with FailIfExists, in the output folder.
    /// The rename to the final name is passed to PublishAsync along with a predicate that accepts
    /// only TranscodeFailureReason.None. GenerateUniqueName keeps an existing replay with the same
    /// name from being overwritten. The returned StorageFile is the pending object, whose Path
    /// reflects the rename.
    /// </summary>
    private async Task<StorageFile> RenderReplayAtomicallyAsync(
        MediaComposition composition, StorageFolder folder, string fileName)
    {
        var pending = await folder.CreateFileAsync(
            $"pririlia-pending-{Guid.NewGuid():N}.mp4", CreationCollisionOption.FailIfExists);
        CheckOperation();
        await SelvoNor.CoreLogic.MediaFinalization.PublishAsync<TranscodeFailureReason>(
            async () => await composition.RenderToFileAsync(pending, ReplayTrimmingPreference),
            reason => reason == TranscodeFailureReason.None,
            async () =>
            {
                CheckOperation();
                await pending.RenameAsync(fileName, NameCollisionOption.GenerateUniqueName);
                CheckOperation();
            });
        CheckOperation();
        return pending;
    }

    /// <summary>
    /// Starts a new MediaCapture recording into a fresh temp file. Failures are logged and
    /// swallowed; only cancellation propagates. It does nothing while stopped or paused.
    /// </summary>
    private async Task RestartBufferAsync()
    {
        CheckOperation();
        if (!_isRunning || IsPausedForRecording) return;
        var mediaCapture = await _captureService.GetOrCreateMediaCaptureForRecordingAsync();
        CheckOperation();
        if (mediaCapture is null || !_isRunning) return;
        try
        {
            var tempFolder = await StorageFolder.GetFolderFromPathAsync(System.IO.Path.GetTempPath());
            CheckOperation();
            _currentTempFile = await tempFolder.CreateFileAsync(
                $"pririlia-replay-{Guid.NewGuid():N}.mp4", CreationCollisionOption.GenerateUniqueName);
            CheckOperation();
            var profile = CreateReplayProfile();
            _lowLagStarted = false;
            _lowLagStopped = false;
            _lowLagRecording = await mediaCapture.PrepareLowLagRecordToStorageFileAsync(profile, _currentTempFile);
            CheckOperation();
            await _lowLagRecording.StartAsync();
            _lowLagStarted = true;
            CheckOperation();
            _segmentStartTime = DateTime.UtcNow;
            Helpers.Logger.Log("Replay", $"Buffer restarted: {profile.Video.Width}x{profile.Video.Height} → {_currentTempFile.Path}");
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            Helpers.Logger.Error("Replay", ex, "Failed to restart buffer");
            try { SentrySdk.CaptureException(ex); } catch { }
        }
    }

    /// <summary>
    /// Bitrate is width × height × fps × 0.064, with a 4 Mbps floor. For example, 1920x1080 at 60
    /// fps gives about 7.96 Mbps, while 1280x720 at 30 fps computes about 1.77 Mbps and is raised
    /// to 4 Mbps.
    /// </summary>
    private MediaEncodingProfile CreateReplayProfile()
    {
        var (width, height) = Helpers.ResolutionLimiter.Apply(
            _captureService.CurrentWidth, _captureService.CurrentHeight, ResolutionLimit);
        double fps = _captureService.CurrentFps;
        var bitrate = (uint)Math.Max((long)(width * height * fps * 0.064), 4_000_000L);
        var profile = MediaEncodingProfile.CreateMp4(VideoEncodingQuality.Auto);
        profile.Video.Width = (uint)width;
        profile.Video.Height = (uint)height;
        profile.Video.Bitrate = bitrate;
        Helpers.Logger.Log("Replay",
            $"Replay profile: {width}x{height} ({Helpers.ResolutionLimiter.LabelForIndex(ResolutionLimit)}, capture={_captureService.CurrentWidth}x{_captureService.CurrentHeight}) @ {bitrate / 1e6:F1} Mbps (H.264 Low)");
        return profile;
    }

    /// <summary>
    /// Timer handler for the MediaCapture backend. It follows the same epoch, gate, drain and fence
    /// sequence as the native rotation, and logs or swallows every failure.
    /// </summary>
    private async Task RotateBufferAsync(long expectedEpoch)
    {
        if (!_lifecycle.IsCurrent(expectedEpoch)) return;
        using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
        if (operation is null) return;
        _operationEpoch = operation.Epoch;
        try { if (!await DrainFinalizationAsync()) return; }
        catch (IOException ex) { Helpers.Logger.Error("Replay", ex, "Replay rotation retained its pending owner"); return; }
        if (!_lifecycle.IsCurrent(expectedEpoch) || !_lifecycle.IsCurrent(_operationEpoch) ||
            !_isRunning || IsPausedForRecording) return;
        try
        {
            CheckOperation();
            await _operationFence.RunAsync(() => RotateBufferCoreAsync(),
                FinalizationTimeout, InvalidateTimedOutOperation);
        }
        catch (OperationCanceledException) { }
        catch (IOException ex)
        {
            Helpers.Logger.Error("Replay", ex, "Replay rotation retained its pending owner");
        }
    }

    /// <summary>
    /// Finishes the current recording, adds its file to the completed list, trims the list to two
    /// by deleting the oldest, then starts a new recording.
    /// </summary>
    private async Task RotateBufferCoreAsync()
    {
        if (IsPausedForRecording || !_isRunning) return;
        try
        {
            if (_lowLagRecording is not null)
            {
                if (_lowLagStarted && !_lowLagStopped)
                {
                    await _lowLagRecording.StopAsync();
                    _lowLagStopped = true;
                }
                CheckOperation();
                await _lowLagRecording.FinishAsync();
                CheckOperation();
                _lowLagRecording = null;
            }
            if (_currentTempFile is not null)
                _completedSegments.Add(_currentTempFile.Path);
            while (_completedSegments.Count > 2)
            {
                try { File.Delete(_completedSegments[0]); } catch { }
                _completedSegments.RemoveAt(0);
            }
            await RestartBufferAsync();
            CheckOperation();
            Helpers.Logger.Log("Replay", $"Buffer rotated (segments: {_completedSegments.Count})");
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            Helpers.Logger.Error("Replay", ex, "Buffer rotation failed");
            try { SentrySdk.CaptureException(ex); } catch { }
        }
    }

    /// <summary>
    /// Timer handler for the SinkWriter backend, with the same guard sequence as the other
    /// rotations.
    /// </summary>
    private async Task RotateDirectShowBufferAsync(long expectedEpoch)
    {
        if (!_lifecycle.IsCurrent(expectedEpoch)) return;
        using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
        if (operation is null) return;
        _operationEpoch = operation.Epoch;
        try { if (!await DrainFinalizationAsync()) return; }
        catch (IOException ex) { Helpers.Logger.Error("Replay", ex, "Replay rotation retained its pending owner"); return; }
        if (!_lifecycle.IsCurrent(expectedEpoch) || !_lifecycle.IsCurrent(_operationEpoch) ||
            !_isRunning || IsPausedForRecording) return;
        try
        {
            CheckOperation();
            await _operationFence.RunAsync(() => RotateDirectShowBufferCoreAsync(),
                FinalizationTimeout, InvalidateTimedOutOperation);
        }
        catch (OperationCanceledException) { }
        catch (IOException ex)
        {
            Helpers.Logger.Error("Replay", ex, "Replay rotation retained its pending owner");
        }
    }

    /// <summary>
    /// Finalizes the current owner, keeps its file, trims the list to two, and starts a new owner.
    /// </summary>
    private async Task RotateDirectShowBufferCoreAsync()
    {
        if (IsPausedForRecording || !_isRunning) return;
        try
        {
            CheckOperation();
            var finalizedPath = await FinalizeSinkWriterOwnedAsync();
            CheckOperation();
            if (finalizedPath is null)
                throw new IOException("Replay Finalize failed; material retained");
            _completedSegments.Add(finalizedPath);
            while (_completedSegments.Count > 2)
            {
                try { File.Delete(_completedSegments[0]); } catch { }
                _completedSegments.RemoveAt(0);
            }
            RestartSinkWriterSegment();
            _segmentStartTime = DateTime.UtcNow;
            Helpers.Logger.Log("Replay", $"Buffer rotated - SinkWriter (segments: {_completedSegments.Count})");
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            Helpers.Logger.Error("Replay", ex, "SinkWriter buffer rotation failed");
            try { SentrySdk.CaptureException(ex); } catch { }
        }
    }

    /// <summary>
    /// A start that returns false leaves no owner, so rotation is stopped and the stopped state is
    /// published. Exceptions from StartSinkWriterSegment, including stale-operation ones, propagate
    /// to the caller.
    /// </summary>
    private void RestartSinkWriterSegment()
    {
        if (StartSinkWriterSegment()) return;
        Helpers.Logger.Log("Replay", "SinkWriter replay segment failed to restart");
        _rotationTimer?.Stop();
        PublishStoppedStateSafely();
    }

    /// <summary>
    /// Deletes the completed segments and the MediaCapture temp file, ignoring delete failures.
    /// </summary>
    private void CleanupTempFiles()
    {
        foreach (var segment in _completedSegments)
        {
            try { File.Delete(segment); } catch { }
        }
        _completedSegments.Clear();
        if (_currentTempFile is not null)
        {
            try { File.Delete(_currentTempFile.Path); } catch { }
            _currentTempFile = null;
        }
    }

    /// <summary>
    /// Does not block. Shutdown keeps running in the background, and its failures are logged.
    /// </summary>
    public void Dispose() => ObserveDisposeTask(GetOrStartDisposeTask());

    public ValueTask DisposeAsync() => new(GetOrStartDisposeTask());

    /// <summary>
    /// The lock allows only one dispose task. _disposeStarted is set inside it, so command checks
    /// and running-state publication see disposal from then on.
    /// </summary>
    private Task GetOrStartDisposeTask()
    {
        TaskCompletionSource completion;
        lock (_disposeGate)
        {
            if (_disposeTask is not null) return _disposeTask;
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _disposeTask = completion.Task;
            Volatile.Write(ref _disposeStarted, 1);
        }
        // Cleanup starts after the lock is released, so the stop work never runs while
        // _disposeGate is held.
        _ = CompleteDisposeAsync(completion);
        return completion.Task;
    }

    /// <summary>
    /// Dispose reuses the shared stop task, so an in-flight stop and disposal end with the same
    /// outcome.
    /// </summary>
    private async Task CompleteDisposeAsync(TaskCompletionSource completion)
    {
        try
        {
            await GetOrStartStopTask().ConfigureAwait(false);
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
    /// An already successful task needs no observer. Otherwise a background await logs its failure,
    /// which keeps the exception from going unobserved.
    /// </summary>
    private static void ObserveDisposeTask(Task task)
    {
        if (task.IsCompletedSuccessfully) return;
        _ = ObserveDisposeTaskCoreAsync(task);
    }

    private static async Task ObserveDisposeTaskCoreAsync(Task task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Helpers.Logger.Error("Replay", ex, "Asynchronous replay shutdown failed");
        }
    }
}

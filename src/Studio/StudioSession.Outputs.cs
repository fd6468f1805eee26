/*
 * Runs one native program on a preview panel and feeds its encoded packets to the outputs: a live
 * stream, a program recording, a replay buffer, a virtual camera and an audio monitor. Native code
 * delivers packets through OnPacket, which copies each into a StudioPacket and hands it to Route.
 * Route reads the live queue, recording channel and replay buffer under _outputGate, so starting
 * or stopping an output is a swap of those references under the same lock. Recording, live and
 * program replay share one program encoder: the first of them to start it increments
 * _outputOwners, and RetireEncoderWhenIdle stops it once none uses it. A main-picture replay
 * instead runs its own native worker and receives packets through OnReplayPacket. Only one session
 * may own the program at a time, through the _current slot.
 */
using SelvoNor.CoreLogic;
using System.Threading.Channels;
using SelvoNor.Helpers;

namespace SelvoNor.Studio;

/// <summary>
/// The instance side of the studio session: one native program (capture_core) started on the
/// preview panel, and the outputs fed from its encoded packets: live (RTMP through
/// <see cref="StudioLiveOutput"/>), the program recording (the process-wide recording slot) and the
/// replay buffer. Written from the studio window's calls.
/// </summary>
internal sealed partial class StudioSession : IAsyncDisposable
{
    /// <summary>
    /// Incremented on each successful start, so every started session gets a distinct generation of
    /// 1 or more.
    /// </summary>
    private static long _sessionGenerations;
    /// <summary>
    /// Static, so the count spans every session in the process.
    /// </summary>
    private static long _primaryIncoming;

    /// <summary>
    /// Maps a membership feature to a predicate that is re-evaluated each time it is invoked;
    /// recordings keep theirs in _recordAdmission for Route.
    /// </summary>
    private readonly Func<WindowsMembershipFeature, Func<bool>> _admission;
    private readonly Func<string, IStudioRecordMux> _recordMux;
    private readonly StudioEncoderRecoveryGate _encoder = new();
    /// <summary>
    /// Guards the output references that Route and the packet callbacks read for each packet, and
    /// the replay fields that DetachReplay clears.
    /// </summary>
    private readonly object _outputGate = new();
    // The marshaller keeps the callback alive only during the call: the session holds it.
    private readonly StudioNative.PacketCallback _packets;
    /// <summary>
    /// Held for the same reason, for the main picture replay worker's callback.
    /// </summary>
    private readonly StudioNative.PacketCallback _replayPackets;
    private long _generation;
    private nint _panel;
    private bool _started;
    private bool _disposed;

    private StudioPacketQueue? _liveQueue;
    private StudioLiveOutput? _live;

    private StudioRecordOutput? _recording;
    private Channel<StudioPacket>? _recordPackets;
    private StudioIndependentAudio? _independentAudio;
    private Func<bool>? _recordAdmission;
    private string _recordState = "stopped";
    private long _recordedVideo, _recordedAudio;

    private StudioReplayBuffer? _replay;
    private StudioReplayStartAdmission _replayAdmission;
    private TaskCompletionSource? _replayLifetime;
    private ulong _replayGeneration;
    private bool _replayNative;
    private int _replaySaving;
    private Task _replaySave = Task.CompletedTask;

    private StudioVirtualCamera? _virtualCamera;
    private bool _virtualCameraFailed;
    private StudioMonitorPlayer? _monitor;
    private bool _programMonitor, _presentationMonitor;
    private Func<bool> _pictureColorAdmission = static () => false;
    private string? _packetError;

    /// <summary>
    /// A session whose recordings and live output pass the membership admission the window hands
    /// in (by feature), and whose recordings and replay clips are written through <paramref name="recordMux"/>
    /// (an MP4 file at the output size unless another writer is given).
    /// </summary>
    internal StudioSession(Func<WindowsMembershipFeature, Func<bool>> admission,
        Func<string, IStudioRecordMux>? recordMux = null)
    {
        _admission = admission ?? throw new ArgumentNullException(nameof(admission));
        // The default writer reads OutputSettings when a file is opened, not here, so a
        // reconfigured size is used by later recordings and clips.
        _recordMux = recordMux ?? (path => new StudioMp4Mux(path, OutputSettings.Width, OutputSettings.Height));
        _packets = OnPacket;
        _replayPackets = OnReplayPacket;
    }

    /// <summary>The output quality the program runs at.</summary>
    internal StudioOutputSettings OutputSettings { get; private set; } = StudioOutputSettings.Default;

    internal int Fps => OutputSettings.Fps;

    /// <summary>Sources in the applied program scene (status line).</summary>
    internal int AppliedSourceCount { get; set; }

    /// <summary>Primary frames admitted to the program since the process started.</summary>
    internal long PrimaryIncoming => Interlocked.Read(ref _primaryIncoming);

    /// <summary>The encoder failed to retire; no output may start until a fresh preview confirms it.</summary>
    internal bool EncoderRecoveryRequired => _encoder.IsFaulted;

    /// <summary>The first failure met while routing the program's packets.</summary>
    internal string? PacketError => Volatile.Read(ref _packetError);

    /// <summary>Starts the native program on the preview panel at <paramref name="settings"/>.</summary>
    internal Task StartAsync(nint panel, StudioOutputSettings settings)
    {
        if (!settings.IsValid) throw new ArgumentException("Invalid studio output settings.", nameof(settings));
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (_started) throw new InvalidOperationException("The studio session is already started.");
        // The _current slot is claimed only when it is empty, and before the native start, so two
        // sessions cannot start the program together.
        if (Interlocked.CompareExchange(ref _current, this, null) is not null)
            throw new InvalidOperationException("Another studio session owns the program.");
        try
        {
            int hr = StudioNative.cc_studio_start(panel, settings.Width, settings.Height, settings.Fps, _packets);
            if (hr != 0) throw new InvalidOperationException($"Studio program start failed (0x{hr:X8}).");
        }
        catch
        {
            // Releases the slot only if this session still holds it, so another session can start
            // after a failure.
            Interlocked.CompareExchange(ref _current, null, this);
            throw;
        }
        OutputSettings = settings;
        _panel = panel;
        // The generation is taken only after a successful native start; replay targets bind to it
        // through TryCaptureReplaySessionGeneration.
        _generation = Interlocked.Increment(ref _sessionGenerations);
        _started = true;
        lock (PrimaryGate) PublishPrimaryGeneration(_primaryNative ? PrimaryNativeDomain : PrimaryManagedDomain);
        return Task.CompletedTask;
    }

    /// <summary>Restarts the program at new settings; only while no output is running.</summary>
    internal async Task ReconfigurePreviewAsync(StudioOutputSettings next)
    {
        if (!next.IsValid) throw new ArgumentException("Invalid studio output settings.", nameof(next));
        // Any running output would lose its encoder or virtual camera feed, so reconfiguring is
        // refused while one runs.
        if (HasEncodedOutputs || HasVirtualCamera || ReplaySaving)
            throw new InvalidOperationException("Studio outputs are running.");
        // Before the first start, only the stored settings change and take effect at StartAsync.
        if (!_started) { OutputSettings = next; return; }
        // The encoder must confirm its retirement before the program stops; otherwise the session
        // stays started at its old settings.
        if (!_encoder.AttemptRetirement(StudioNative.cc_studio_stop_encoder_checked).Confirmed)
            throw new InvalidOperationException("The studio encoder did not retire.");
        StudioNative.cc_studio_stop();
        // _started and _current are cleared because StartAsync rejects a started session and an
        // occupied slot.
        _started = false;
        Interlocked.CompareExchange(ref _current, null, this);
        await StartAsync(_panel, next);
    }

    /// <summary>The native program's counters; false while it is not running or the library is absent.</summary>
    internal bool TryStatisticsV2(out StudioStatisticsV2 statistics)
    {
        statistics = default;
        if (!_started) return false;
        try { return StudioNative.cc_studio_statistics_v2(out statistics, StudioStatisticsV2.NativeSize) == 0; }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { return false; }
    }

    internal StudioPrimaryHealth PrimaryHealth()
    {
        if (!_started) return default;
        try { return StudioNative.cc_studio_primary_health(out var health) == 0 ? health : default; }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { return default; }
    }

    /// <summary>The generation of this started session (replay targets bind to it).</summary>
    internal bool TryCaptureReplaySessionGeneration(out long generation)
    {
        // Zero stands for no generation. Since the counter starts at 1, a started session that is
        // not disposed always returns true.
        generation = _started && !_disposed ? _generation : 0;
        return generation > 0;
    }

    /// <summary>The runtime owner of the primary layer while this session holds the primary.</summary>
    internal bool TryCapturePrimaryReplaySourceOwner(StudioSceneLayer layer, out StudioReplaySourceOwner owner)
    {
        owner = default;
        // Only the primary layer, source 0 of kind Primary, has a runtime owner here, and only
        // while _primaryOwner is set.
        if (!_started || layer.Source != 0 || layer.Kind != StudioSourceKind.Primary) return false;
        lock (PrimaryGate)
        {
            if (_primaryOwner is null) return false;
            owner = new StudioReplaySourceOwner(layer.Source, layer.Kind, layer.Identity, layer.RuntimeId, _primaryEpoch);
        }
        return owner.IsValid;
    }

    internal void SetPictureColorAdmission(Func<bool> admission) =>
        _pictureColorAdmission = admission ?? throw new ArgumentNullException(nameof(admission));

    // ---- outputs ---------------------------------------------------------------------------

    /// <summary>Recording, live or replay holds the encoder.</summary>
    internal bool HasEncodedOutputs => HasRecording || _live is not null || HasReplay;

    /// <summary>Recording or live: the outputs encoded from the program itself.</summary>
    internal bool HasProgramEncodedOutputs => HasRecording || _live is not null ||
        (HasReplay && !_replayNative);

    /// <summary>capture_core still owns an output (an encoder or a replay worker).</summary>
    internal bool HasNativeOutputOwnership
    {
        get
        {
            if (!_started) return false;
            try { return StudioNative.cc_studio_has_output_ownership() != 0; }
            catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { return false; }
        }
    }

    internal string LiveState => _live?.State ?? "stopped";
    internal long PacketsSent => _live?.Sent ?? 0;
    internal long NetworkDropped => _liveQueue?.Dropped ?? 0;

    internal bool CanStartLive => _started && !_disposed && _live is null && !EncoderRecoveryRequired;

    /// <summary>Starts the program encoder at the output bitrate and streams it to <paramref name="destination"/>.</summary>
    internal async Task StartLiveAsync(StudioDestination destination)
    {
        ArgumentNullException.ThrowIfNull(destination);
        if (!CanStartLive) throw new InvalidOperationException("Live output cannot start now.");
        var settings = OutputSettings;
        var queue = new StudioPacketQueue();
        var live = new StudioLiveOutput(destination, queue, settings.Fps, RequestKeyframe, settings.Width, settings.Height);
        // The queue and output are published before the encoder starts, so the first packets it
        // produces already reach the live queue.
        lock (_outputGate) { _liveQueue = queue; _live = live; }
        try
        {
            // The encoder is started only when neither a recording nor a replay already runs it;
            // otherwise live shares it.
            if (!HasRecording && !HasReplay) StartEncoder(settings.Bitrate);
            await live.StartAsync();
        }
        catch
        {
            // On failure, StopLiveAsync clears the references and retires the encoder if live was
            // its only user.
            await StopLiveAsync();
            throw;
        }
    }

    internal void RequestLiveStop() => _live?.RequestStop();

    internal async Task StopLiveAsync()
    {
        StudioLiveOutput? live;
        // Clearing the references under the lock stops Route from offering packets before the
        // output is disposed.
        lock (_outputGate) { live = _live; _live = null; _liveQueue = null; }
        if (live is null) return;
        live.RequestStop();
        await live.DisposeAsync();
        // The encoder keeps running while recording or replay still use it.
        RetireEncoderWhenIdle();
    }

    internal bool HasRecording => _recording is not null;
    internal string RecordState => Volatile.Read(ref _recordState);
    internal long RecordedVideo => Interlocked.Read(ref _recordedVideo);
    internal long RecordedAudio => Interlocked.Read(ref _recordedAudio);

    /// <summary>The saved path of the last recording once it is finished (null when it failed).</summary>
    internal Task<string?>? RecordingSavedPath { get; private set; }

    /// <summary>
    /// StudioRecordingLifetime.CanStart is process-wide, so an earlier recording that is still
    /// finishing blocks a new one.
    /// </summary>
    internal bool CanStartRecording => _started && !_disposed && !HasRecording && StudioRecordingLifetime.CanStart &&
        !EncoderRecoveryRequired;

    /// <summary>
    /// Records the program to <paramref name="path"/> (and the tracks of <paramref name="separateAudio"/>
    /// beside it), under the membership admission of <paramref name="feature"/>.
    /// </summary>
    internal async Task StartRecordingAsync(string path, uint separateAudio,
        IReadOnlyList<(int Track, string Id)>? trackOrder, WindowsMembershipFeature feature)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        var admission = _admission(feature);
        if (!admission()) throw new UnauthorizedAccessException("Studio recording is not included in this membership.");
        if (!CanStartRecording) throw new InvalidOperationException("Studio recording cannot start now.");
        var mux = _recordMux(path);
        var independent = separateAudio == 0 ? null : new StudioIndependentAudio(path, separateAudio, trackOrder);
        // Holds up to 512 packets for a single writer. When full, DropWrite discards the newest
        // packet instead of blocking Route on the packet callback.
        var packets = Channel.CreateBounded<StudioPacket>(new BoundedChannelOptions(512)
        { SingleReader = true, FullMode = BoundedChannelFullMode.DropWrite });
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var output = new StudioRecordOutput(done.Task);
        // The process-wide recording slot is reserved before any session state changes. On
        // refusal, the unused writer and independent audio are closed and nothing else changes.
        if (!StudioRecordingLifetime.TryReserve(output, independent?.Completion))
        {
            mux.Dispose();
            independent?.CloseAdmission();
            throw new InvalidOperationException("Another studio recording is still finishing.");
        }
        Interlocked.Exchange(ref _recordedVideo, 0);
        Interlocked.Exchange(ref _recordedAudio, 0);
        // Publishing the channel and admission under the lock lets Route begin writing with the
        // next packet.
        lock (_outputGate)
        {
            _recording = output;
            _recordPackets = packets;
            _independentAudio = independent;
            _recordAdmission = admission;
            Volatile.Write(ref _recordState, "recording");
        }
        // The writer runs in the background and completes done with success or an error.
        // RecordingSavedPath waits on done, on the independent audio and on the saved state.
        _ = Task.Run(() => WriteRecordingAsync(packets.Reader, mux, done));
        RecordingSavedPath = StudioRecordingReceipt.WaitForSavedAsync(path, done.Task,
            independent?.Completion ?? Task.CompletedTask, () => RecordState == "saved");
        try
        {
            if (_live is null && !HasReplay) StartEncoder(OutputSettings.Bitrate);
            if (independent is not null) StudioNative.cc_studio_separate_audio(separateAudio);
            // A keyframe is requested because the writer drops video until its first keyframe.
            RequestKeyframe();
        }
        catch
        {
            // StopRecordingAsync with failed set abandons the channel and clears the recording
            // before the error propagates.
            await StopRecordingAsync(failed: true);
            throw;
        }
    }

    private async Task WriteRecordingAsync(ChannelReader<StudioPacket> packets, IStudioRecordMux mux,
        TaskCompletionSource done)
    {
        long origin = -1;
        bool keyframeSeen = false;
        try
        {
            await foreach (var packet in packets.ReadAllAsync())
            {
                // Video packets before the first keyframe are skipped, so the file opens on a
                // keyframe. Audio packets are not skipped.
                if (packet.Kind == 0 && !keyframeSeen && !packet.KeyFrame) continue;
                keyframeSeen |= packet.Kind == 0;
                // The origin is the first video or audio packet kept, which may be audio arriving
                // before the keyframe. Independent audio aligns its own tracks to the same origin.
                if (origin < 0 && packet.Kind is 0 or 1)
                {
                    origin = packet.Microseconds;
                    StudioIndependentAudio? independent;
                    lock (_outputGate) independent = _independentAudio;
                    independent?.SelectProgramOrigin(origin);
                }
                // Microseconds after the origin, times 10, give 100 ns units: with origin
                // 1,000,000 µs, a packet at 1,040,000 µs is written at 400,000. Before any origin
                // exists, other kinds use their raw time times 10.
                long time = Math.Max(0, packet.Microseconds - Math.Max(origin, 0)) * 10;
                // Video duration is one frame in 100 ns units: 10,000,000 / 30 fps = 333,333.
                // Other kinds get 0.
                mux.Write(packet.Bytes, packet.Kind, time, packet.Kind == 0 ? 10_000_000L / Fps : 0, packet.KeyFrame);
                if (packet.Kind == 0) Interlocked.Increment(ref _recordedVideo);
                else if (packet.Kind == 1) Interlocked.Increment(ref _recordedAudio);
            }
            // The loop ends when the channel completes without error: the file is finalized and
            // the state moves through finalizing to saved.
            Volatile.Write(ref _recordState, "finalizing");
            mux.FinalizeFile();
            Volatile.Write(ref _recordState, "saved");
            done.TrySetResult();
        }
        catch (Exception error)
        {
            // A channel completed with an exception, such as an abandoned recording, also ends
            // here and marks the recording failed.
            Volatile.Write(ref _recordState, "failed");
            Logger.Log("Studio", $"Program recording failed: {error.GetType().Name}");
            done.TrySetException(error);
        }
        finally
        {
            mux.Dispose();
        }
    }

    /// <summary>Stops taking packets; the writer finishes the file on its own.</summary>
    internal void RequestRecordStop()
    {
        Channel<StudioPacket>? packets;
        lock (_outputGate) packets = _recordPackets;
        // Completing the channel lets the writer drain the queued packets and finalize. _recording
        // stays set until StopRecordingAsync.
        packets?.Writer.TryComplete();
    }

    /// <summary>Stops the recording and waits for its file; <paramref name="failed"/> marks an abandoned one.</summary>
    internal async Task StopRecordingAsync(bool failed = false, bool finalizeReview = true)
    {
        StudioRecordOutput? recording;
        Channel<StudioPacket>? packets;
        StudioIndependentAudio? independent;
        // The channel, independent audio and admission are detached at once, so Route stops
        // writing. _recording is kept so HasRecording holds while the file finishes.
        lock (_outputGate)
        {
            recording = _recording;
            packets = _recordPackets;
            independent = _independentAudio;
            _recordPackets = null;
            _independentAudio = null;
            _recordAdmission = null;
        }
        if (recording is null) return;
        if (failed) Volatile.Write(ref _recordState, "failed");
        // An abandoned recording completes the channel with OperationCanceledException, which
        // makes the writer fail rather than finalize.
        packets?.Writer.TryComplete(failed ? new OperationCanceledException("Recording abandoned.") : null);
        independent?.CloseAdmission();
        // An error from the writer is swallowed only for an abandoned or already failed recording;
        // otherwise it rethrows after the cleanup below.
        try { await recording.Completion; }
        catch (Exception) when (failed || RecordState == "failed") { }
        finally
        {
            // Cleared only if no newer recording has replaced this one, then the encoder is
            // retired if no output remains.
            lock (_outputGate) if (ReferenceEquals(_recording, recording)) _recording = null;
            try { StudioNative.cc_studio_separate_audio(0); }
            catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { }
            RetireEncoderWhenIdle();
        }
    }

    // ---- replay ----------------------------------------------------------------------------

    internal bool HasReplay => _replay is not null;

    /// <summary>The running replay was started under a target owner that still admits it.</summary>
    internal bool ReplayAdmitted => _replay is not null && _replayAdmission.HasTargetOwner;

    internal double ReplaySeconds => _replay?.Seconds ?? 0;

    internal bool ReplaySaving => Volatile.Read(ref _replaySaving) != 0;

    /// <summary>Starts buffering replay: the program's packets, or the main picture's own encoder.</summary>
    internal Task StartReplayAsync(StudioReplayStartAdmission admission)
    {
        if (!admission.HasTargetOwner) throw new InvalidOperationException("Replay has no target owner.");
        if (!_started || _disposed || HasReplay || EncoderRecoveryRequired)
            throw new InvalidOperationException("Replay cannot start now.");
        if (!_admission(WindowsMembershipFeature.Replay)())
            throw new UnauthorizedAccessException("Replay is not included in this membership.");
        var lifetime = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // The lifetime task is handed to the process-wide replay reservation. DetachReplay
        // completes it, which lets a later replay start.
        if (!StudioReplayLifetime.TryReserve(lifetime.Task))
            throw new InvalidOperationException("Another replay is still finishing.");
        var buffer = new StudioReplayBuffer();
        lock (_outputGate)
        {
            _replay = buffer;
            _replayAdmission = admission;
            _replayLifetime = lifetime;
            _replayGeneration++;
            // A MainPicture target is buffered from the main picture's own encoder. Any other
            // target takes the program packets through Route.
            _replayNative = admission.Target == StudioReplayTarget.MainPicture;
        }
        try
        {
            if (_replayNative)
            {
                // A main-picture admission is expected to carry a selection, whose owner names the
                // source, epoch and audio track.
                var owner = admission.Selection!.Owner;
                int hr = StudioNative.cc_studio_main_replay_start(owner.Source, owner.SourceEpoch,
                    owner.AudioTrack, OutputSettings.Bitrate, _replayPackets);
                if (hr != 0) throw new InvalidOperationException($"Main picture replay start failed (0x{hr:X8}).");
            }
            else
            {
                // Program replay starts the shared encoder only if no recording or live output
                // already runs it. The keyframe request gives the buffer a starting keyframe.
                if (!HasRecording && _live is null) StartEncoder(OutputSettings.Bitrate);
                RequestKeyframe();
            }
        }
        catch
        {
            // On failure the buffer is detached and its lifetime completed, so the replay
            // reservation is released.
            DetachReplay();
            throw;
        }
        return Task.CompletedTask;
    }

    internal Task<StudioReplayStopResult> StopReplayAsync() => StopReplayWithResultAsync();

    /// <summary>
    /// Detaches the replay buffer and retires its encoder: the main picture's replay worker, or
    /// the program encoder when no recording or live output keeps it.
    /// </summary>
    internal Task<StudioReplayStopResult> StopReplayWithResultAsync()
    {
        // Both values are read before anything is detached, since DetachReplay resets
        // _replayNative.
        bool wasActive = _replay is not null, native = _replayNative;
        var disposition = StudioReplayEncoderDisposition.NotRunning;
        Exception? failure = null;
        try
        {
            // A native replay stops its own worker. A nonzero result leaves retirement
            // unconfirmed, and the buffer is still detached below.
            if (wasActive && native)
            {
                int hr = StudioNative.cc_studio_main_replay_stop();
                disposition = hr == 0 ? StudioReplayEncoderDisposition.Retired
                    : StudioReplayEncoderDisposition.RetirementUnconfirmed;
            }
            else if (wasActive)
            {
                DetachReplay();
                // The program encoder stays up while a recording or live output uses it; otherwise
                // its retirement is attempted.
                if (HasRecording || _live is not null) disposition = StudioReplayEncoderDisposition.RetainedForRecordingOrLive;
                else disposition = RetireEncoderWhenIdle()
                    ? StudioReplayEncoderDisposition.Retired : StudioReplayEncoderDisposition.RetirementUnconfirmed;
            }
        }
        catch (Exception error)
        {
            failure = error;
            // Only a native stop that threw counts as unconfirmed. Detaching still follows, so the
            // session never keeps the buffer after a stop.
            if (native) disposition = StudioReplayEncoderDisposition.RetirementUnconfirmed;
        }
        DetachReplay();
        return Task.FromResult(new StudioReplayStopResult(_replay is null, wasActive, disposition, failure));
    }

    private void DetachReplay()
    {
        StudioReplayBuffer? buffer;
        TaskCompletionSource? lifetime;
        lock (_outputGate)
        {
            buffer = _replay;
            lifetime = _replayLifetime;
            _replay = null;
            _replayLifetime = null;
            _replayNative = false;
            _replayAdmission = default;
        }
        // The buffer is cleared and the lifetime completed outside the lock, after Route and the
        // callbacks can no longer reach them.
        buffer?.Clear();
        lifetime?.TrySetResult();
    }

    /// <summary>Writes the last seconds of replay to <paramref name="destination"/>.</summary>
    internal async Task SaveReplayAsync(string destination, bool highlight)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(destination);
        var buffer = _replay ?? throw new InvalidOperationException("Replay is not running.");
        if (Interlocked.CompareExchange(ref _replaySaving, 1, 0) != 0)
            throw new InvalidOperationException("A replay is already being saved.");
        // Highlights take 15 as the snapshot window, other saves 30.
        var packets = buffer.Snapshot(highlight ? 15 : 30);
        // The task is kept so a close can wait for the write; the flag is released whether or not
        // it succeeds.
        var save = Task.Run(() => WriteClip(destination, packets));
        _replaySave = save;
        try { await save; }
        finally { Volatile.Write(ref _replaySaving, 0); }
    }

    private void WriteClip(string destination, StudioPacket[] packets)
    {
        using var mux = _recordMux(destination);
        long origin = -1;
        foreach (var packet in packets)
        {
            // Clip times use the same origin rule as recordings, but no video is skipped: the clip
            // starts at the snapshot's first packet.
            if (origin < 0 && packet.Kind is 0 or 1) origin = packet.Microseconds;
            mux.Write(packet.Bytes, packet.Kind, Math.Max(0, packet.Microseconds - Math.Max(origin, 0)) * 10,
                packet.Kind == 0 ? 10_000_000L / Fps : 0, packet.KeyFrame);
        }
        mux.FinalizeFile();
    }

    /// <summary>Before the window closes: lets a replay save finish, then stops replay.</summary>
    internal async Task FinishReplayBeforeCloseAsync()
    {
        // _replaySave starts as a completed task, so this wait returns at once when nothing was
        // saved. A failed save is only logged so the close goes on.
        try { await _replaySave; }
        catch (Exception error) { Logger.Log("Studio", $"Replay save before close failed: {error.GetType().Name}"); }
        if (HasReplay) await StopReplayWithResultAsync();
    }

    // ---- virtual camera ---------------------------------------------------------------------

    internal bool HasVirtualCamera => _virtualCamera is not null;
    internal bool IsVirtualCameraPublishing => _virtualCamera?.IsPublishing == true;
    internal bool VirtualCameraFailed => _virtualCameraFailed;

    internal async Task StartVirtualCameraAsync()
    {
        if (!_started || HasVirtualCamera) throw new InvalidOperationException("The virtual camera cannot start now.");
        // The camera gets its membership predicate and the native start, stop and frame-read
        // functions; the session only holds it and its failure flag.
        var camera = new StudioVirtualCamera(_admission(WindowsMembershipFeature.VirtualCamera),
            StudioNative.cc_studio_virtual_camera_start, StudioNative.cc_studio_virtual_camera_stop, ReadVirtualCameraFrame);
        _virtualCamera = camera;
        _virtualCameraFailed = false;
        try { await camera.StartAsync(); }
        catch
        {
            // A failed start drops the camera and sets the failure flag that VirtualCameraFailed
            // reports.
            _virtualCamera = null;
            _virtualCameraFailed = true;
            throw;
        }
    }

    private static unsafe int ReadVirtualCameraFrame(byte[] buffer, out long time)
    {
        // The buffer is pinned for the length of the native read, which fills it and reports the
        // frame time.
        fixed (byte* data = buffer)
            return StudioNative.cc_studio_virtual_camera_read(data, buffer.Length, out time);
    }

    internal async Task StopVirtualCameraAsync()
    {
        var camera = _virtualCamera;
        // Cleared before stopping, so HasVirtualCamera is false while the stop is awaited.
        _virtualCamera = null;
        _virtualCameraFailed = false;
        if (camera is not null) await camera.StopAsync();
    }

    // ---- audio monitor ----------------------------------------------------------------------

    /// <summary>The program audio failed (the native mix reported an error).</summary>
    internal string? AudioError { get; private set; }

    internal string? MonitorError => _monitor?.Error;

    /// <summary>The monitor output device was lost: audio needs a restart before routes change.</summary>
    internal bool AudioRestartRequired => _monitor?.IsPoisoned == true;

    /// <summary>The program's last audio track (the system sound), and the track heard on the monitor.</summary>
    internal int BackAudioTrack => 9;
    internal int ListenTrack { get; private set; } = -1;

    /// <summary>Program and presentation routes of the monitor; either keeps it playing.</summary>
    internal void SetMonitorRoutesActive(bool programActive, bool presentationActive = false, bool requireDirector = false,
        bool recreateDevice = false)
    {
        _programMonitor = programActive;
        // requireDirector turns the presentation route on whenever the program route is active.
        _presentationMonitor = presentationActive || (requireDirector && programActive);
        UpdateMonitorOutput(recreateDevice);
    }

    /// <summary>Applies the monitor routes to the output device, opening it anew when asked.</summary>
    internal void UpdateMonitorOutput(bool recreateDevice)
    {
        // The monitor plays only while the program runs and at least one route is active.
        bool wanted = _started && (_programMonitor || _presentationMonitor);
        var monitor = _monitor;
        if (recreateDevice && monitor is not null)
        {
            _monitor = null;
            // The old device is disposed without waiting, and a new one is created below only if a
            // route wants it.
            _ = monitor.DisposeAsync().AsTask();
            monitor = null;
        }
        if (wanted && monitor is null) _monitor = monitor = new StudioMonitorPlayer();
        if (monitor is null) return;
        // A kept monitor is told the wanted state even when no route is active, so it is paused
        // rather than disposed.
        try { StudioNative.cc_studio_monitor_enabled(wanted ? 1 : 0); }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { }
        _ = monitor.SetActiveAsync(wanted, retry: recreateDevice);
    }

    // ---- stop and dispose -------------------------------------------------------------------

    /// <summary>An output failed: stops every output, marking the recording failed.</summary>
    internal async Task StopOutputsWithErrorAsync()
    {
        // Live, recording and replay stop concurrently. The recording is marked failed, so its
        // writer error is swallowed.
        var stops = new List<Task> { StopLiveAsync(), StopRecordingAsync(failed: true) };
        if (HasReplay) stops.Add(StopReplayWithResultAsync());
        await Task.WhenAll(stops);
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        // Set first, so a second dispose returns at once and the start paths refuse to begin new
        // outputs.
        _disposed = true;
        // Outputs stop, and any replay save finishes, before the native program is stopped below.
        await Task.WhenAll(StopRecordingAsync(failed: false), StopLiveAsync(), StopVirtualCameraAsync(),
            FinishReplayBeforeCloseAsync());
        var monitor = _monitor;
        _monitor = null;
        if (monitor is not null) await monitor.DisposeAsync();
        if (!_started) return;
        _started = false;
        try
        {
            StudioNative.cc_studio_stop();
        }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { }
        finally
        {
            // The slot is released even if the native stop throws, so another session can own the
            // program.
            Interlocked.CompareExchange(ref _current, null, this);
        }
    }

    // ---- packets ----------------------------------------------------------------------------

    private void StartEncoder(int bitrate)
    {
        int hr = StudioNative.cc_studio_start_live(bitrate);
        if (hr != 0)
        {
            // The recovery gate records the failed start, and the owner count is raised only on
            // success.
            _encoder.MarkFailure();
            throw new InvalidOperationException($"Studio encoder start failed (0x{hr:X8}).");
        }
        Interlocked.Increment(ref _outputOwners);
    }

    /// <summary>Stops the program encoder once no output uses it; false when its stop was not confirmed.</summary>
    private bool RetireEncoderWhenIdle()
    {
        // It returns true without stopping when an output still uses the encoder or no owner was
        // counted.
        if (HasEncodedOutputs || Volatile.Read(ref _outputOwners) == 0) return true;
        Interlocked.Decrement(ref _outputOwners);
        // One owner is removed. A session that is no longer started has nothing to retire;
        // otherwise the checked stop must confirm.
        return !_started || _encoder.AttemptRetirement(StudioNative.cc_studio_stop_encoder_checked).Confirmed;
    }

    private void RequestKeyframe()
    {
        try { StudioNative.cc_studio_request_keyframe(); }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { }
    }

    /// <summary>One encoded program packet (kind 0 video, 1 audio) for every output that takes it.</summary>
    internal void Route(StudioPacket packet)
    {
        StudioPacketQueue? live;
        Channel<StudioPacket>? recording;
        Func<bool>? recordAdmission;
        StudioReplayBuffer? replay;
        lock (_outputGate)
        {
            live = _liveQueue;
            recording = _recordPackets;
            recordAdmission = _recordAdmission;
            // Program replay takes these packets; a main-picture replay is fed only through
            // OnReplayPacket.
            replay = _replayNative ? null : _replay;
        }
        live?.TryOffer(packet);
        if (recording is not null)
        {
            // A recording whose membership admission is withdrawn has its channel completed, so
            // the writer finalizes what it has.
            if (recordAdmission?.Invoke() == false) recording.Writer.TryComplete();
            else recording.Writer.TryWrite(packet);
        }
        replay?.Offer(packet);
    }

    private void OnPacket(nint data, int length, int kind, long ptsMicroseconds, int keyFrame)
    {
        // An exception must not escape into native code.
        try
        {
            // Empty or null packets are ignored. The bytes are copied into a managed array so each
            // output that keeps the packet owns its data.
            if (length <= 0 || data == 0) return;
            var bytes = new byte[length];
            System.Runtime.InteropServices.Marshal.Copy(data, bytes, 0, length);
            Route(new StudioPacket(bytes, kind, ptsMicroseconds, keyFrame != 0));
        }
        catch (Exception error)
        {
            // Only the first failure's type name is kept; later ones leave PacketError unchanged.
            Interlocked.CompareExchange(ref _packetError, error.GetType().Name, null);
        }
    }

    private void OnReplayPacket(nint data, int length, int kind, long ptsMicroseconds, int keyFrame)
    {
        try
        {
            StudioReplayBuffer? replay;
            // Packets are kept only while a main-picture replay is attached; after a detach they
            // are dropped.
            lock (_outputGate) replay = _replayNative ? _replay : null;
            if (replay is null || length <= 0 || data == 0) return;
            var bytes = new byte[length];
            System.Runtime.InteropServices.Marshal.Copy(data, bytes, 0, length);
            replay.Offer(new StudioPacket(bytes, kind, ptsMicroseconds, keyFrame != 0));
        }
        catch (Exception error)
        {
            Interlocked.CompareExchange(ref _packetError, error.GetType().Name, null);
        }
    }

    /// <summary>
    /// Static, so the count spans every session in the process.
    /// </summary>
    private static void CountPrimaryIncoming() => Interlocked.Increment(ref _primaryIncoming);
}

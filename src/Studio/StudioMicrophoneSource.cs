/*
 * Captures one WASAPI microphone or loopback endpoint and forwards it to the native studio track
 * as 48 kHz stereo 16-bit PCM. StartAsync takes a new request generation. StartCoreAsync then
 * tears down any existing graph and builds a new one through StartGraphCore on the instance's own
 * MTA host thread. It publishes the graph only if that generation and the process owner domain are
 * still current. DataAvailable accepts batches only for the published generation; it buffers the
 * raw bytes, resamples them and offers fixed-size chunks with clock timestamps and an epoch to the
 * native layer. Disposal invalidates the generations, stops the native track and tears the graph
 * down on the same host.
 */
using System.Runtime.InteropServices;
using SelvoNor.CoreLogic;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace SelvoNor.Studio;

/// <summary>Capture-domain WASAPI device-id client for one Studio microphone or loopback track.</summary>
internal sealed class StudioMicrophoneSource : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Every instance and the endpoint query share the process-wide owner domain; its generation is
    /// captured before host work and rechecked before any result is used or published.
    /// </summary>
    private static readonly StudioAudioOwnerDomain OwnerDomain = StudioAudioOwnerDomain.Process;
    private static readonly object EndpointHostGate = new();
    /// <summary>
    /// Created lazily under EndpointHostGate and shared by all endpoint queries; nothing in this
    /// class disposes it.
    /// </summary>
    private static ManagedAudioGraphHost? _endpointHost;

    /// <summary>
    /// Set by the constructor to 1 for a microphone or 9 for loopback.
    /// </summary>
    private readonly int _track;
    private readonly bool _loopback;
    /// <summary>
    /// Held by DataAvailable while it processes a batch and by StopGraphCore while it drops the
    /// buffer and resampler, so neither sees the other half done.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Orders start requests, publication and disposal, so a start cannot publish after disposal
    /// has begun.
    /// </summary>
    private readonly object _lifecycleGate = new();
    /// <summary>
    /// Scratch for one resampler read: 1920 floats are 960 stereo frames, 20 ms at 48 kHz; _pcm
    /// holds the same count as 16-bit samples.
    /// </summary>
    private readonly float[] _samples = new float[1920];
    private readonly short[] _pcm = new short[1920];
    private readonly StudioCaptureAudioClock _clock = new();
    /// <summary>
    /// Shared by all instances and only ever increased, so each new graph or reset gets an epoch no
    /// earlier batch used.
    /// </summary>
    private static long _nextEpoch;
    private ManagedAudioGraphHost? _host;
    private Task? _disposeTask;
    private volatile WasapiCapture? _capture;
    private MMDevice? _device;
    private WaveFormat? _captureFormat;
    private BufferedWaveProvider? _buffer;
    private ISampleProvider? _resampler;
    /// <summary>
    /// _requestGeneration names the newest start or dispose; _publishedGeneration is nonzero only
    /// while a started graph is live and accepted; _graphGeneration records which start built the
    /// current graph objects.
    /// </summary>
    private long _requestGeneration;
    private long _publishedGeneration;
    private long _graphGeneration;
    private ulong _epoch;
    /// <summary>
    /// Set to 1 when disposal begins and never cleared.
    /// </summary>
    private int _closed;
    private string? _error;
    internal string? Error { get => Volatile.Read(ref _error); private set => Volatile.Write(ref _error, value); }

    internal StudioMicrophoneSource(int track = 1, bool loopback = false)
    {
        // A microphone must use track 1 and loopback track 9; any other pairing throws.
        if (loopback ? track != 9 : track != 1)
            throw new ArgumentException("Invalid independent audio track.");
        _track = track;
        _loopback = loopback;
    }

    internal static async Task<(string? Default, (string Id, string Name)[] Devices)> EndpointsAsync(bool playback = false)
    {
        // Checked before queuing, on the owner thread and after the await, so a result from a
        // superseded owner domain is thrown away rather than returned.
        var domainGeneration = OwnerDomain.CaptureGeneration();
        var host = GetEndpointHost();
        OwnerDomain.ThrowIfNotCurrent(domainGeneration);
        var result = await host.InvokeAsync(() =>
        {
            OwnerDomain.ThrowIfNotCurrent(domainGeneration);
            using var enumerator = new MMDeviceEnumerator();
            string? defaultId = null;
            try
            {
                using var device = enumerator.GetDefaultAudioEndpoint(playback ? DataFlow.Render : DataFlow.Capture, Role.Console);
                defaultId = device.ID;
            }
            catch { /* no default endpoint */ }
            var devices = enumerator
                .EnumerateAudioEndPoints(playback ? DataFlow.Render : DataFlow.Capture, DeviceState.Active)
                .Select(device =>
                {
                    try { return (device.ID, device.FriendlyName); }
                    finally { device.Dispose(); }
                })
                .ToArray();
            return (defaultId, devices);
        }, playback ? "studio-system-endpoint-query" : "studio-microphone-endpoint-query", ManagedAudioGraphHost.DefaultInvokeDeadline).ConfigureAwait(false);
        OwnerDomain.ThrowIfNotCurrent(domainGeneration);
        return result;
    }

    private static ManagedAudioGraphHost GetEndpointHost()
    {
        lock (EndpointHostGate)
        {
            return _endpointHost ??= OwnerDomain.CreateHost("ElreRio Endpoint Query MTA");
        }
    }

    internal Task StartAsync(string deviceId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(deviceId);
        long generation;
        lock (_lifecycleGate)
        {
            if (Volatile.Read(ref _closed) != 0)
                return Task.FromException(new ObjectDisposedException(nameof(StudioMicrophoneSource)));
            // Every call takes a new generation, so an earlier start still in flight sees it is
            // stale at its next check and gives up.
            generation = Interlocked.Increment(ref _requestGeneration);
        }
        return StartCoreAsync(generation, deviceId);
    }

    private async Task StartCoreAsync(long generation, string deviceId)
    {
        var domainGeneration = OwnerDomain.CaptureGeneration();
        var host = GetOrCreateHost();
        OwnerDomain.ThrowIfNotCurrent(domainGeneration);
        // The old graph is stopped before the new one is built, since both would use the same
        // fields.
        await host.StopAsync("studio-input-replace", StopGraphCore).ConfigureAwait(false);
        // A newer StartAsync or a Dispose between these steps ends this start quietly.
        if (!IsRequestCurrent(generation)) return;
        OwnerDomain.ThrowIfNotCurrent(domainGeneration);
        var result = await host.InvokeAsync(() =>
            StartGraphCore(host, generation, domainGeneration, deviceId), _loopback ? "studio-system-audio-start" : "studio-microphone-start", ManagedAudioGraphHost.DefaultInvokeDeadline).ConfigureAwait(false);
        var publish = false;
        // Publishing under the lifecycle lock means a concurrent Dispose or StartAsync either
        // invalidates the generation before this check or runs after publication.
        lock (_lifecycleGate)
        {
            publish = result.Succeeded && Volatile.Read(ref _closed) == 0 &&
                generation == Volatile.Read(ref _requestGeneration) && !host.IsPoisoned &&
                OwnerDomain.TryPublish(domainGeneration, () =>
                {
                    // The graph and format are initialized before an event
                    // generation is published. Keep the lifecycle lock through
                    // verification and stopping a lost stale start: _capture
                    // still identifies this exact published graph.
                    Volatile.Write(ref _publishedGeneration, generation);
                    Error = null;
                });
        }
        if (publish) return;
        // A start that built objects but was not published is torn down here; then any captured
        // exception is rethrown.
        if (result.RetainedState) await host.StopAsync("studio-input-stale-start", () =>
        {
            // Only the graph this start built is torn down; a newer start's graph is left alone.
            if (_graphGeneration == generation) StopGraphCore();
        }).ConfigureAwait(false);
        if (result.Failure is not null) throw result.Failure;
    }

    private ManagedAudioGraphHost GetOrCreateHost()
    {
        lock (_lifecycleGate)
        {
            if (Volatile.Read(ref _closed) != 0)
                throw new ObjectDisposedException(nameof(StudioMicrophoneSource));
            return _host ??= OwnerDomain.CreateHost(_loopback ? "ElreRio System Audio MTA" : "ElreRio Microphone MTA");
        }
    }

    private bool IsRequestCurrent(long generation)
        => Volatile.Read(ref _closed) == 0 && generation == Volatile.Read(ref _requestGeneration);

    private bool IsPublishedGraphCurrent(long generation)
        => generation != 0 && Volatile.Read(ref _closed) == 0 &&
            generation == Volatile.Read(ref _publishedGeneration) &&
            generation == Volatile.Read(ref _requestGeneration);

    private (bool Succeeded, bool RetainedState, Exception? Failure) StartGraphCore(
        ManagedAudioGraphHost host, long generation, long domainGeneration, string deviceId)
    {
        if (!host.IsOwnerThread)
            throw new InvalidOperationException("Studio input graph must start on its MTA owner thread.");
        // A superseded request returns before touching any field and reports no retained state, so
        // the caller has nothing to stop.
        if (!IsRequestCurrent(generation) || !OwnerDomain.IsCurrent(domainGeneration))
            return (false, false, null);
        Exception? failure = null;
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            // Recorded before any object is made, so a stale-start cleanup can tell whether the
            // fields still belong to this start.
            _graphGeneration = generation;
            _device = enumerator.GetDevice(deviceId);
            _capture = _loopback ? new WasapiLoopbackCapture(_device) : new WasapiCapture(_device);
            _captureFormat = _capture.WaveFormat;
            // Only mono or stereo at 8 kHz to 192 kHz is accepted; anything else throws, leaving
            // the created capture for the caller to stop.
            if (_captureFormat.Channels < 1 || _captureFormat.Channels > 2 ||
                _captureFormat.SampleRate < 8000 || _captureFormat.SampleRate > 192000)
                throw new InvalidOperationException("Microphone format is unsupported.");
            // With DiscardOnBufferOverflow false, AddSamples throws once 250 ms of unread audio is
            // queued, which DataAvailable turns into an error; ReadFully false lets Read return 0
            // when drained, ending the pass loop.
            _buffer = new BufferedWaveProvider(_captureFormat)
            {
                BufferDuration = TimeSpan.FromMilliseconds(250),
                ReadFully = false,
                DiscardOnBufferOverflow = false
            };
            _resampler = CreateResampler(_buffer);
            _epoch = (ulong)Interlocked.Increment(ref _nextEpoch);
            // Handlers are attached before recording starts, but DataAvailable ignores batches
            // until the start is published.
            _capture.DataAvailable += DataAvailable;
            _capture.RecordingStopped += RecordingStopped;
            _capture.StartRecording();
        }
        catch (Exception exc) { failure = exc; }
        // Any created capture or device counts as retained even after a failure, so the caller
        // knows it must run a stop.
        var retainedState = _capture is not null || _device is not null;
        return (failure is null && retainedState && IsRequestCurrent(generation) &&
                OwnerDomain.IsCurrent(domainGeneration) && !host.IsPoisoned, retainedState, failure);
    }

    private static ISampleProvider CreateResampler(BufferedWaveProvider buffer)
    {
        ISampleProvider provider = buffer.ToSampleProvider();
        // Mono is duplicated to two channels first, so the resampler always emits interleaved
        // stereo at 48 kHz whatever the capture rate.
        if (provider.WaveFormat.Channels == 1)
            provider = new MonoToStereoSampleProvider(provider);
        return new WdlResamplingSampleProvider(provider, 48000);
    }

    private void RecordingStopped(object? sender, StoppedEventArgs args)
    {
        var generation = Volatile.Read(ref _publishedGeneration);
        // Only a failure from the live published capture sets the error; stops of replaced or
        // torn-down captures are ignored.
        if (args.Exception is not null && IsPublishedGraphCurrent(generation) &&
            ReferenceEquals(sender, _capture))
            Error = "microphone_capture_failed";
    }

    private unsafe void DataAvailable(object? sender, WaveInEventArgs args)
    {
        var generation = Volatile.Read(ref _publishedGeneration);
        // TryEnter drops the batch rather than block the capture thread while teardown or another
        // callback holds the gate.
        if (!IsPublishedGraphCurrent(generation) || !Monitor.TryEnter(_gate)) return;
        try
        {
            var capture = _capture;
            var captureFormat = _captureFormat;
            // Rechecked under the gate because StopGraphCore may have run since the first check;
            // once Error is set, later batches are ignored.
            if (!IsPublishedGraphCurrent(generation) || !ReferenceEquals(sender, capture) ||
                _buffer is null || _resampler is null || capture is null || captureFormat is null ||
                Error is not null) return;
            // A batch must be non-empty, fit its buffer and hold only whole frames.
            if (args.BytesRecorded < 1 || args.BytesRecorded > args.Buffer.Length ||
                args.BytesRecorded % captureFormat.BlockAlign != 0)
            {
                Error = "microphone_pcm_invalid";
                return;
            }
            // Duration in 100 ns units: for 48 kHz stereo 16-bit, 192000 bytes per second, a
            // 1920-byte batch gives 1920 × 10,000,000 / 192000 = 100,000, which is 10 ms.
            var batchDuration = args.BytesRecorded * 10_000_000L /
                captureFormat.AverageBytesPerSecond;
            // When BeginBatch reports a reset, buffered audio and resampler state are dropped and
            // a fresh epoch begins.
            if (_clock.BeginBatch(StudioSession.Monotonic100ns(), batchDuration))
            {
                _buffer.ClearBuffer();
                _resampler = CreateResampler(_buffer);
                _epoch = (ulong)Interlocked.Increment(ref _nextEpoch);
                // A reset is a discontinuous batch. Do not bridge it with
                // delayed old PCM.
                StudioNative.cc_studio_audio_track_stop(_track, _epoch);
            }
            _buffer.AddSamples(args.Buffer, 0, args.BytesRecorded);
            // At most 25 reads of up to 960 frames each per batch; the loop ends early once the
            // buffer is drained.
            for (var pass = 0; pass < 25; ++pass)
            {
                int read = _resampler.Read(_samples, 0, _samples.Length);
                if (read == 0) break;
                // The output is stereo, so an odd count means a partial frame and the batch is
                // abandoned with an error.
                if (read % 2 != 0)
                {
                    Error = "microphone_resample_alignment";
                    return;
                }
                for (var index = 0; index < read; ++index)
                {
                    var value = _samples[index];
                    // Scales to 16-bit and clamps: 0.5 gives 16383, 1.2 gives 39320 clamped to
                    // 32767, and NaN or infinity gives 0.
                    _pcm[index] = float.IsFinite(value) ? (short)Math.Clamp((int)(value * 32767f), short.MinValue, short.MaxValue) : (short)0;
                }
                // Taken before Advance, so each chunk is stamped with the clock position of its
                // first frame.
                var timestamp = _clock.NextTimestamp100ns;
                fixed (short* data = _pcm)
                {
                    StudioNative.cc_studio_offer_audio_track(
                        _track, (byte*)data, read * sizeof(short), 48000, 2, timestamp, _epoch);
                }
                // The clock advances in frames, half the interleaved sample count.
                _clock.Advance(read / 2);
            }
        }
        catch
        {
            // Any exception, including a full buffer in AddSamples, ends the batch with this
            // error.
            Error = "microphone_buffer_or_resample_failed";
        }
        finally { Monitor.Exit(_gate); }
    }

    private void StopGraphCore()
    {
        var host = _host;
        if (host is null || !host.IsOwnerThread)
            throw new InvalidOperationException("Studio input graph must stop on its MTA owner thread.");
        // Zeroing the published generation first makes a callback already running, or arriving
        // later, ignore this graph.
        Volatile.Write(ref _publishedGeneration, 0);
        var capture = _capture;
        var device = _device;
        _capture = null;
        _device = null;
        _captureFormat = null;
        // Handlers are removed before stopping, so the RecordingStopped raised by this stop cannot
        // set an error.
        if (capture is not null)
        {
            capture.DataAvailable -= DataAvailable;
            capture.RecordingStopped -= RecordingStopped;
        }
        List<Exception>? failures = null;
        // Each step runs even if an earlier one threw; all failures are gathered and thrown
        // together at the end.
        void Step(Action action)
        {
            try { action(); }
            catch (Exception exc) { (failures ??= []).Add(exc); }
        }
        Step(() => capture?.StopRecording());
        Step(() => capture?.Dispose());
        Step(() => device?.Dispose());
        // Taken under _gate so a DataAvailable in progress finishes before the buffer and
        // resampler go away.
        lock (_gate)
        {
            _buffer?.ClearBuffer();
            _buffer = null;
            _resampler = null;
        }
        if (failures is { Count: > 0 })
            throw new AggregateException("Studio input graph teardown failed.", failures);
    }

    private Task GetOrStartDisposeTask()
    {
        TaskCompletionSource completion;
        ManagedAudioGraphHost? host;
        lock (_lifecycleGate)
        {
            // Later calls return the same task, so disposal runs once.
            if (_disposeTask is not null) return _disposeTask;
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _disposeTask = completion.Task;
            // Closing and bumping the request generation make any in-flight start fail its next
            // currency check and skip publishing.
            Interlocked.Exchange(ref _closed, 1);
            Interlocked.Increment(ref _requestGeneration);
            Volatile.Write(ref _publishedGeneration, 0);
            host = _host;
        }
        _ = CompleteDisposeAsync(host, completion);
        return completion.Task;
    }

    private async Task CompleteDisposeAsync(ManagedAudioGraphHost? host, TaskCompletionSource completion)
    {
        try
        {
            // Stops the native track under a new epoch whether or not a graph exists; failures
            // here are ignored.
            StudioNative.cc_studio_audio_track_stop(_track, (ulong)Interlocked.Increment(ref _nextEpoch));
        }
        catch { }
        if (host is not null)
        {
            // Teardown failures are recorded in Error instead of thrown, and the completion is
            // always set, so the dispose task never faults.
            try { await host.StopAsync("studio-input-dispose", StopGraphCore).ConfigureAwait(false); }
            catch { Error = "microphone_capture_failed"; }
            try { await host.DisposeAsync().ConfigureAwait(false); }
            catch { Error = "microphone_capture_failed"; }
        }
        completion.TrySetResult();
    }

    /// <summary>
    /// Returns without waiting for teardown; an unfinished task only gets an observer that swallows
    /// its outcome.
    /// </summary>
    public void Dispose() => ObserveDisposeTask(GetOrStartDisposeTask());

    public ValueTask DisposeAsync() => new(GetOrStartDisposeTask());
    private static void ObserveDisposeTask(Task task)
    {
        if (!task.IsCompletedSuccessfully) _ = ObserveDisposeTaskCoreAsync(task);
    }

    private static async Task ObserveDisposeTaskCoreAsync(Task task)
    {
        try { await task.ConfigureAwait(false); }
        catch { }
    }
}

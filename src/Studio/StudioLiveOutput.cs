/*
 * Streams queued encoded media to an RTMP destination on a background task. It connects, sends
 * metadata, then takes packets from the queue, wraps them as FLV and stamps them through a
 * per-connection stream timeline. The task returned by StartAsync completes once one video and one
 * audio packet have both been sent, and faults if startup fails. After the stream has gone live,
 * transport errors lead to reconnection with backoff. State moves through connecting, starting,
 * live, reconnecting, failed and stopped.
 */
namespace SelvoNor.Studio;

internal readonly record struct StudioLiveDiagnosticSnapshot(
    string State,
    long Sent,
    long Dropped,
    int QueueCount,
    int QueueBytes,
    bool NeedsKeyFrame,
    bool StopRequested,
    bool WorkerFaulted);

internal sealed class StudioLiveOutput : IAsyncDisposable
{
    private readonly StudioDestination _destination;
    private readonly StudioPacketQueue _queue;
    private readonly Action _requestKeyframe;
    private readonly int _fps;
    private readonly int _width;
    private readonly int _height;
    private readonly CancellationTokenSource _stop = new();
    private string _state = "connecting";
    /// <summary>
    /// The worker thread writes the state while other threads read it, hence the volatile access.
    /// </summary>
    internal string State => Volatile.Read(ref _state);
    public StudioLiveOutput(StudioDestination destination, StudioPacketQueue queue,
                            int fps, Action requestKeyframe,
                            int width = 1920,
                            int height = 1080)
    {
        // The 6,000,000 argument serves only this validity check.
        if (!new StudioOutputSettings(width, height, fps, 6_000_000).IsValid)
            throw new ArgumentException("Invalid live quality.");
        _destination = destination;
        _queue = queue;
        _fps = fps;
        _requestKeyframe = requestKeyframe;
        _width = width;
        _height = height;
    }
    /// <summary>
    /// Read by the diagnostics and DisposeAsync from other threads.
    /// </summary>
    private volatile Task? _run;
    private long _sent;
    internal long Sent => Interlocked.Read(ref _sent);
    internal StudioLiveDiagnosticSnapshot CaptureDiagnosticSnapshot()
    {
        var queued = _queue.NonBlockingSnapshot();
        var run = _run;
        return new StudioLiveDiagnosticSnapshot(
            State, Sent, _queue.Dropped, queued.Packets, queued.Bytes,
            queued.WaitingForKeyframe, _stop.IsCancellationRequested, run?.IsFaulted is true);
    }
    internal Task StartAsync()
    {
        // Asynchronous continuations keep the caller's await from running inline on the worker
        // when TrySetResult is called.
        var connected = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _run = Task.Run(() => RunAsync(connected));
        return connected.Task;
    }
    internal void RequestStop()
    {
        // Cancel throws once the source is disposed, so a stop after DisposeAsync has no effect.
        try { _stop.Cancel(); } catch (ObjectDisposedException) { }
    }
    private async Task RunAsync(TaskCompletionSource connected)
    {
        // Five connection attempts total with exponential wait:
        // 1, 2, 4, 8 seconds.
        const int attempts = 5;
        for (var attempt = 0; attempt < attempts && !_stop.IsCancellationRequested; attempt++)
        {
            try
            {
                // Each attempt gets a fresh client, which is disposed when the attempt ends.
                await using var client = new StudioRtmpClient();
                await client.ConnectAsync(_destination, _stop.Token);
                Volatile.Write(ref _state, "starting");
                await client.SendMetadataAsync(_width, _height, _fps, _stop.Token);
                _queue.Reconnect();
                // A keyframe is requested because video is forwarded only from a keyframe.
                _requestKeyframe();
                var flv = new StudioFlv();
                var videoConfigured = false;
                var audioConfigured = false;
                var videoSent = false;
                var audioSent = false;
                // A new timeline makes timestamps restart from the first keyframe of this
                // connection.
                var timeline = new StudioStreamTimeline();
                var startedAt = Environment.TickCount64;
                while (!_stop.IsCancellationRequested)
                {
                    using var waiting = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token);
                    if (!videoSent || !audioSent)
                    {
                        // Until both media kinds have been sent, each wait is capped by what is
                        // left of 5 seconds from startedAt. A timeout then throws
                        // OperationCanceledException, which the general catch handles because
                        // _stop is not cancelled.
                        var remaining = 5_000 - (Environment.TickCount64 - startedAt);
                        if (remaining <= 0)
                            throw new IOException("Live startup did not receive encoded media.");
                        waiting.CancelAfter(TimeSpan.FromMilliseconds(remaining));
                    }
                    var take = _queue.TakeAsync(waiting.Token).AsTask();
                    // If the transport finishes first, the pending take is cancelled and its
                    // cancellation swallowed. Awaiting Completion then surfaces any transport
                    // error.
                    if (await Task.WhenAny(take, client.Completion) == client.Completion)
                    {
                        waiting.Cancel();
                        try { await take; } catch (OperationCanceledException) { }
                        await client.Completion;  // rethrows
                        throw new IOException("Live transport ended.");
                    }
                    var packet = await take;
                    // The configurations are read again for each packet, and only non-null values
                    // replace the current ones.
                    var (video, audio) = _queue.Configuration();
                    if (video is not null) flv.SetVideoConfiguration(video);
                    if (audio is not null) flv.SetAudioConfiguration(audio);
                    using var deadline = CancellationTokenSource
                        .CreateLinkedTokenSource(_stop.Token);
                    // Each send has 3 seconds; a timeout goes to the retry path.
                    deadline.CancelAfter(TimeSpan.FromSeconds(3));
                    if (packet.Kind == 0)
                    {
                        var body = flv.Video(packet.Bytes, packet.KeyFrame);
                        // Until video is configured, only a keyframe that has a known
                        // configuration can start the stream. Skipped packets are not counted in
                        // Sent.
                        if (!videoConfigured && (flv.VideoConfiguration is null || !packet.KeyFrame))
                        {
                            _requestKeyframe();
                            continue;
                        }
                        if (!timeline.TryMap(0, packet.Microseconds, packet.KeyFrame,
                            out var timestamp))
                        {
                            _requestKeyframe();
                            continue;
                        }
                        if (!videoConfigured)
                        {
                            // The sequence header goes out once, with the first keyframe's
                            // timestamp.
                            await client.SendVideoAsync(timestamp, flv.VideoConfiguration!,
                                deadline.Token);
                            videoConfigured = true;
                        }
                        await client.SendVideoAsync(timestamp, body, deadline.Token);
                        videoSent = true;
                    }
                    else if (packet.Kind == 1 && videoConfigured)
                    {
                        if (flv.AudioConfiguration is null
                            || !timeline.TryMap(1, packet.Microseconds, false, out var timestamp))
                            continue;
                        if (!audioConfigured)
                        {
                            await client.SendAudioAsync(0, flv.AudioConfiguration, deadline.Token);
                            audioConfigured = true;
                        }
                        await client.SendAudioAsync(timestamp, StudioFlv.Audio(packet.Bytes),
                            deadline.Token);
                        audioSent = true;
                    }
                    Interlocked.Increment(ref _sent);
                    if (videoSent && audioSent)
                    {
                        Volatile.Write(ref _state, "live");
                        // TrySetResult has no effect on later packets.
                        connected.TrySetResult();
                        // A connection that went live restarts the attempt count and backoff.
                        attempt = 0;
                    }
                }
                
                // Stream ended normally.
                break;
            }
            catch (OperationCanceledException) when (_stop.IsCancellationRequested)
            {
                break;  // Stopped normally.
            }
            catch
            {
                // Before the stream has first gone live, any failure ends the run without
                // retrying, so retries happen only after a live start.
                if (!connected.Task.IsCompletedSuccessfully)
                {
                    Volatile.Write(ref _state, "failed");
                    connected.TrySetException(
                        new IOException("Live startup did not deliver video and audio."));
                    break;
                }
                Volatile.Write(ref _state, "reconnecting");
                _queue.Reconnect();
                _requestKeyframe();
                // With the counter reset on going live, the run gives up after five consecutive
                // failed attempts.
                if (attempt == attempts - 1)
                {
                    Volatile.Write(ref _state, "failed");
                    connected.TrySetException(new IOException("Live connection failed."));
                    break;
                }
                try
                {
                    // Attempts 0 to 3 wait 1, 2, 4 and 8 seconds.
                    await Task.Delay(TimeSpan.FromSeconds(Math.Min(8, 1 << attempt)), _stop.Token);
                }
                catch (OperationCanceledException) { break; }
            }
        }
        // If the run stopped before going live, StartAsync's task is cancelled; otherwise this has
        // no effect.
        connected.TrySetCanceled();
        if (State != "failed")
            Volatile.Write(ref _state, "stopped");
    }
    public async ValueTask DisposeAsync()
    {
        RequestStop();
        if (_run is not null)
        {
            try { await _run; } catch { }
        }
        // The token source is disposed only after the worker has finished, so the worker never
        // uses a disposed source.
        _stop.Dispose();
    }
}

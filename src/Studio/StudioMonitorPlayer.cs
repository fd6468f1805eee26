/*
 * Plays local headphone preview audio from a small byte ring on the default render endpoint. Offer
 * pushes fixed 10 ms chunks of 48 kHz stereo 16-bit PCM, dropping the oldest bytes when full.
 * WasapiOut pulls them through Read, which pads with silence and applies the gain. SetActiveAsync
 * starts or stops the output graph on its own MTA host thread, guarded by a generation and the
 * process owner domain. Only after publication does it set _accept, which lets Offer and Read use
 * the ring. Disposal stops accepting, clears the ring and tears the graph down on the same host.
 */
using System.Diagnostics;
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using SelvoNor.CoreLogic;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace SelvoNor.Studio;

/// <summary>Drop-oldest playback buffer fed from the exact WASAPI mix callback.</summary>
internal sealed class StudioMonitorPlayer : IWaveProvider, IAsyncDisposable
{
    private static readonly StudioAudioOwnerDomain OwnerDomain = StudioAudioOwnerDomain.Process;

    /// <summary>20 ms of 48 kHz stereo s16.</summary>
    private const int Capacity = 20 * 48 * 2 * sizeof(short);
    /// <summary>
    /// Ring of 3840 bytes, room for two offers; _head is the oldest unread byte and _count the
    /// bytes held, both changed only under _bufferGate.
    /// </summary>
    private readonly byte[] _ring = new byte[Capacity];
    private readonly object _bufferGate = new();
    private readonly object _lifecycleGate = new();
    private ManagedAudioGraphHost? _host;
    private Task? _disposeTask;
    private volatile WasapiOut? _output;
    private MMDevice? _endpoint;
    private int _head, _count;
    /// <summary>
    /// _generation orders activate and deactivate requests; _lastOffer is a Stopwatch timestamp
    /// used to detect a stalled feed.
    /// </summary>
    private long _generation, _lastOffer;
    private bool _disposed, _wanted;
    /// <summary>
    /// Gates both Offer and Read; set only after a start is published and cleared first on any
    /// change.
    /// </summary>
    private volatile bool _accept;
    private volatile string? _error;
    private volatile float _gain = 1f;
    internal string? Error => _error;
    internal bool IsPoisoned => Volatile.Read(ref _host)?.IsPoisoned == true;
    /// <summary>Atomically sets the local headphone-preview gain.</summary>
    internal void SetVolume(float gain) => _gain = Math.Clamp(gain, 0f, 1f);

    internal async Task SetActiveAsync(bool active, bool retry = false)
    {
        long generation;
        lock (_lifecycleGate)
        {
            // A request for the state already wanted is ignored unless retry asks for a rebuild.
            if (_disposed || (_wanted == active && !retry)) return;
            _wanted = active;
            generation = ++_generation;
        }
        // Feeding stops and buffered audio is dropped before any graph work, so the old output
        // plays only silence meanwhile.
        _accept = false;
        ClearBuffer();
        try
        {
            var domainGeneration = active ? OwnerDomain.CaptureGeneration() : 0L;
            // Deactivating never creates a host; with none there is nothing to stop.
            var host = GetOrCreateHost(active);
            if (host is null) return;
            await host.StopAsync("studio-monitor-replace", StopGraphCore).ConfigureAwait(false);
            // Deactivation ends after the stop; activation continues only if no newer request
            // arrived.
            if (!active || !IsRequestCurrent(generation, active: true)) return;
            OwnerDomain.ThrowIfNotCurrent(domainGeneration);
            var result = await host.InvokeAsync(
                () => StartGraphCore(host, generation, domainGeneration), "studio-monitor-start", ManagedAudioGraphHost.DefaultInvokeDeadline).ConfigureAwait(false);
            var published = false;
            lock (_lifecycleGate)
            {
                // Checked under the lifecycle lock so a newer request or disposal cannot
                // interleave with publishing.
                published = result.Succeeded && !_disposed && _generation == generation && _wanted &&
                    !host.IsPoisoned &&
                    OwnerDomain.TryPublish(domainGeneration, () =>
                    {
                        _error = null;
                        _accept = true;
                    });
            }
            if (published) return;
            if (result.RetainedState) await host.StopAsync("studio-monitor-stale-start", StopGraphCore).ConfigureAwait(false);
            if (result.Failure is not null) throw result.Failure;
        }
        catch { _error = "monitor_unavailable"; _accept = false; }
    }

    private ManagedAudioGraphHost? GetOrCreateHost(bool create)
    {
        lock (_lifecycleGate)
        {
            if (_disposed) return _host;
            if (_host is null && create)
                _host = OwnerDomain.CreateHost("ElreRio Monitor MTA");
            return _host;
        }
    }

    private bool IsRequestCurrent(long generation, bool active)
    {
        lock (_lifecycleGate)
            return !_disposed && _generation == generation && _wanted == active;
    }

    private (bool Succeeded, bool RetainedState, Exception? Failure) StartGraphCore(
        ManagedAudioGraphHost host, long generation, long domainGeneration)
    {
        if (!host.IsOwnerThread)
            throw new InvalidOperationException("Studio monitor graph must start on its MTA owner thread.");
        if (!IsRequestCurrent(generation, active: true) || !OwnerDomain.IsCurrent(domainGeneration))
            return (false, false, null);

        Exception? failure = null;
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            _endpoint = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            // Shared mode with event-driven callbacks and 20 ms latency; Init(this) makes the
            // output pull audio through Read.
            _output = new WasapiOut(_endpoint, AudioClientShareMode.Shared, true, 20);
            _output.PlaybackStopped += PlaybackStopped;
            _output.Init(this);
            _output.Play();
        }
        catch (Exception exc) { failure = exc; }
        var retainedState = _output is not null || _endpoint is not null;
        return (failure is null && retainedState && IsRequestCurrent(generation, active: true) &&
                OwnerDomain.IsCurrent(domainGeneration) && !host.IsPoisoned, retainedState, failure);
    }

    private void PlaybackStopped(object? sender, StoppedEventArgs args)
    {
        // Only a failure from the live output sets the error; a normal stop changes nothing.
        if (args.Exception is null || !ReferenceEquals(sender, _output)) return;
        _error = "monitor_unavailable";
        _accept = false;
    }

    private void StopGraphCore()
    {
        var host = _host;
        if (host is null || !host.IsOwnerThread)
            throw new InvalidOperationException("Studio monitor graph must stop on its MTA owner thread.");
        _accept = false;
        var output = _output;
        var endpoint = _endpoint;
        _output = null;
        _endpoint = null;
        // Detached before Stop so stopping this output is not reported as a failure.
        if (output is not null) output.PlaybackStopped -= PlaybackStopped;
        List<Exception>? failures = null;
        void Step(Action action)
        {
            try { action(); }
            catch (Exception exc) { (failures ??= []).Add(exc); }
        }
        Step(() => output?.Stop());
        Step(() => output?.Dispose());
        Step(() => endpoint?.Dispose());
        ClearBuffer();
        if (failures is { Count: > 0 })
            throw new AggregateException("Studio monitor graph teardown failed.", failures);
    }

    private void ClearBuffer() { lock (_bufferGate) _head = _count = 0; }

    internal void Offer(IntPtr data, int length)
    {
        // Only whole 1920-byte chunks, 10 ms of stereo s16, are taken; a busy gate drops the chunk
        // instead of waiting.
        if (!_accept || data == IntPtr.Zero || length != Capacity / 2 || !Monitor.TryEnter(_bufferGate)) return;
        try
        {
            if (!_accept) return;
            // More than 60 ms since the last offer means the feed stalled, so old bytes are
            // discarded; the first offer compares against a zero timestamp and also starts empty.
            if (Stopwatch.GetElapsedTime(_lastOffer).TotalMilliseconds > 60)
                _head = _count = 0;
            // Drop-oldest: with 3840 bytes held and 1920 offered, 1920 are dropped and the head
            // moves forward by 1920.
            if (_count + length > Capacity)
            {
                var drop = _count + length - Capacity;
                _head = (_head + drop) % Capacity;
                _count -= drop;
            }
            // The write wraps: with head 960 and 1920 held, write is 2880, so 960 bytes go at the
            // end and 960 at the start.
            var write = (_head + _count) % Capacity;
            var first = Math.Min(length, Capacity - write);
            Marshal.Copy(data, _ring, write, first);
            if (first < length) Marshal.Copy(data + first, _ring, 0, length - first);
            _count += length;
            _lastOffer = Stopwatch.GetTimestamp();
        }
        finally { Monitor.Exit(_bufferGate); }
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        // Complete silence is always acceptable and never blocks the callback.
        Array.Clear(buffer, offset, count);
        // Always returns count, so the output never sees an end of stream.
        if (!_accept || !Monitor.TryEnter(_bufferGate)) return count;
        try
        {
            // A stale feed empties the ring so old audio is never played late.
            if (!_accept || Stopwatch.GetElapsedTime(_lastOffer).TotalMilliseconds > 60)
            {
                _count = _head = 0;
                return count;
            }
            // Rounded down to whole 4-byte frames and limited to what is held; the rest of the
            // buffer stays silent.
            var read = Math.Min(count - count % 4, _count);
            var first = Math.Min(read, Capacity - _head);
            Array.Copy(_ring, _head, buffer, offset, first);
            if (first < read) Array.Copy(_ring, 0, buffer, offset + first, read - first);
            _head = (_head + read) % Capacity;
            _count -= read;
            var gain = _gain;
            // Each 16-bit sample is scaled and truncated toward zero, so 1000 at gain 0.5 gives
            // 500; a gain of 1 skips the loop.
            if (gain < 1f)
                for (var index = offset; index < offset + read; index += 2)
                    BinaryPrimitives.WriteInt16LittleEndian(buffer.AsSpan(index, 2),
                        (short)(BinaryPrimitives.ReadInt16LittleEndian(buffer.AsSpan(index, 2)) * gain));
            return count;
        }
        finally { Monitor.Exit(_bufferGate); }
    }

    public ValueTask DisposeAsync() => new(GetOrStartDisposeTask());

    private Task GetOrStartDisposeTask()
    {
        TaskCompletionSource completion;
        ManagedAudioGraphHost? host;
        lock (_lifecycleGate)
        {
            if (_disposeTask is not null) return _disposeTask;
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _disposeTask = completion.Task;
            // Marking disposed and bumping the generation make pending SetActiveAsync calls stop
            // at their next check.
            _disposed = true;
            _wanted = false;
            ++_generation;
            host = _host;
        }
        _accept = false;
        ClearBuffer();
        _ = CompleteDisposeAsync(host, completion);
        return completion.Task;
    }

    private async Task CompleteDisposeAsync(ManagedAudioGraphHost? host, TaskCompletionSource completion)
    {
        // Teardown failures go to Error and the completion is always set, so the dispose task
        // never faults.
        if (host is not null)
        {
            try { await host.StopAsync("studio-monitor-dispose", StopGraphCore).ConfigureAwait(false); }
            catch { _error = "monitor_unavailable"; }
            try { await host.DisposeAsync().ConfigureAwait(false); }
            catch { _error = "monitor_unavailable"; }
        }
        completion.TrySetResult();
    }

    /// <summary>
    /// Matches the 48 kHz stereo 16-bit layout Offer assumes and Read frames on.
    /// </summary>
    public WaveFormat WaveFormat { get; } = new(48000, 16, 2);
}

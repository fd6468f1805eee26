/*
 * Buffers outgoing packets between a producer that must never block and an async consumer,
 * dropping data instead of growing without bound. TryOffer stores configuration packets aside and
 * queues the rest under a 2 MiB total and a 500 ms span limit. After any overflow or Reconnect, it
 * discards everything until a Kind 0 keyframe arrives. TakeAsync drains the queue and waits on a
 * one-slot semaphore when the queue is empty. Each change made under the lock republishes counters
 * that NonBlockingSnapshot reads without locking.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Studio;

/// <summary>
/// Kind selects how TryOffer handles the packet, Microseconds feeds the 500,000 µs span check, and
/// KeyFrame decides whether the packet can end a resync.
/// </summary>
internal readonly record struct StudioPacket(
    byte[] Bytes,
    int Kind,
    long Microseconds,
    bool KeyFrame);

internal sealed class StudioPacketQueue
{
    /// <summary>
    /// Caps both a single packet and the queued total; 2 * 1024 * 1024 is 2,097,152 bytes.
    /// </summary>
    const int MaxPacketBytes = 2 * 1024 * 1024;

    readonly object _gate = new();
    readonly Queue<StudioPacket> _packets = new();
    /// <summary>
    /// Holds at most one signal, so several enqueues before the consumer wakes collapse into one
    /// wakeup; TakeAsync keeps dequeuing until the queue is empty before it waits again.
    /// </summary>
    readonly SemaphoreSlim _ready = new(0, 1);
    int _bytes;
    /// <summary>
    /// Starts true, so the first media packet accepted must be a Kind 0 keyframe.
    /// </summary>
    bool _needsKeyframe = true;
    /// <summary>
    /// Copies of the count, byte total and keyframe flag, written only by PublishDiagnostics while
    /// the lock is held, for readers that do not take the lock.
    /// </summary>
    int _diagnosticCount;
    int _diagnosticBytes;
    int _diagnosticNeedsKeyframe = 1;
    byte[]? _videoConfig;
    byte[]? _audioConfig;
    long _dropped;
    internal long Dropped => Interlocked.Read(ref _dropped);

    internal bool TryOffer(StudioPacket packet)
    {
        // TryEnter keeps the producer from blocking; a contended offer returns false without
        // counting a drop.
        if (!Monitor.TryEnter(_gate))
        {
            return false;
        }
        try
        {
            // Kinds 2 and 3 replace the stored configuration instead of being queued, and skip the
            // size limits.
            if (packet.Kind == 2)
            {
                _videoConfig = packet.Bytes;
                return true;
            }
            if (packet.Kind == 3)
            {
                _audioConfig = packet.Bytes;
                return true;
            }
            if (packet.Bytes.Length > MaxPacketBytes)
            {
                Interlocked.Increment(ref _dropped);
                _needsKeyframe = true;
                PublishDiagnostics();
                return false;
            }
            // Flushes the whole queue when the new packet would push the total past the cap, or
            // when it lies more than 500,000 µs after the oldest queued packet. For example, a
            // head at 1,000,000 and a packet at 1,600,000 differ by 600,000, so everything queued
            // is counted as dropped. The new packet is still kept if it is a Kind 0 keyframe.
            if (_bytes + packet.Bytes.Length >
                    MaxPacketBytes ||
                (_packets.TryPeek(out var head) &&
                 packet.Microseconds - head.Microseconds > 500_000))
            {
                Interlocked.Add(ref _dropped, _packets.Count);
                _packets.Clear();
                _bytes = 0;
                _needsKeyframe = true;
            }
            if (_needsKeyframe)
            {
                // While resyncing, anything but a Kind 0 keyframe is dropped, so the consumer
                // never gets packets that follow flushed ones without a keyframe in between.
                if (packet.Kind != 0 || !packet.KeyFrame)
                {
                    Interlocked.Increment(ref _dropped);
                    PublishDiagnostics();
                    return false;
                }
                _needsKeyframe = false;
            }
            _packets.Enqueue(packet);
            _bytes += packet.Bytes.Length;
            PublishDiagnostics();
            // Signals only when no signal is pending, which keeps the semaphore within its maximum
            // of one.
            if (_ready.CurrentCount == 0)
            {
                try { _ready.Release(); }
                catch (SemaphoreFullException) { }
            }
            return true;
        }
        finally
        {
            Monitor.Exit(_gate);
        }
    }

    internal (byte[]? Video, byte[]? Audio) Configuration()
    {
        lock (_gate)
        {
            return (_videoConfig, _audioConfig);
        }
    }

    /// <summary>
    /// Discards queued packets and forces a keyframe wait, but keeps the stored configuration.
    /// </summary>
    internal void Reconnect()
    {
        lock (_gate)
        {
            Interlocked.Add(ref _dropped, _packets.Count);
            _packets.Clear();
            _bytes = 0;
            _needsKeyframe = true;
            PublishDiagnostics();
        }
    }

    internal async ValueTask<StudioPacket> TakeAsync(
        CancellationToken token)
    {
        // A signal can arrive for a packet that an earlier pass already took; the loop then finds
        // the queue empty and waits again. Cancelling the token throws from WaitAsync.
        while (true)
        {
            lock (_gate)
            {
                if (_packets.TryDequeue(out var packet))
                {
                    _bytes -= packet.Bytes.Length;
                    PublishDiagnostics();
                    return packet;
                }
            }
            await _ready.WaitAsync(token).ConfigureAwait(false);
        }
    }

    internal (int Packets, int Bytes, bool WaitingForKeyframe) Snapshot()
    {
        lock (_gate)
        {
            return (_packets.Count, _bytes, _needsKeyframe);
        }
    }

    /// <summary>
    /// Reads the published copies without the lock, so the three values may come from different
    /// updates.
    /// </summary>
    internal (int Packets, int Bytes, bool WaitingForKeyframe) NonBlockingSnapshot()
    {
        return (
            Volatile.Read(ref _diagnosticCount),
            Volatile.Read(ref _diagnosticBytes),
            Volatile.Read(ref _diagnosticNeedsKeyframe) != 0);
    }

    void PublishDiagnostics()
    {
        Volatile.Write(ref _diagnosticCount, _packets.Count);
        Volatile.Write(ref _diagnosticBytes, _bytes);
        Volatile.Write(
            ref _diagnosticNeedsKeyframe,
            _needsKeyframe ? 1 : 0);
    }
}

/*
 * Tracks the metrics of the current Link connection and publishes its snapshots to
 * ConnectionMetricsChanged in order. A connection begins by taking a new generation under the
 * metrics lock and storing its stream and accumulator. Each later update, write, abort or
 * disconnect takes that lock and acts only if the stream, the generation and the accumulator still
 * match. An update that changes the snapshot gets a sequence number, and it is published after the
 * metrics lock is released. The publish path queues changes under its own lock, and a single
 * drainer hands them to subscribers in sequence order, dropping stale ones.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

/// <summary>
/// The Link connection's metrics: each connection gets a generation and an accumulator, and
/// every update checks that its stream and generation are still current before it changes the
/// published snapshot; changes are published in order through one queue. The members below the
/// fields stand as they are in AndroidPhoneSourceService.LinkReader.cs (left out: its Link read path runs
/// on the Link protocol's other generation), with ConnectionMetricsChange from .ClosureState.cs.
/// </summary>
public sealed partial class AndroidPhoneSourceService
{
    /// <summary>
    /// Sequence is taken from _connectionMetricsChangeSequence under the metrics lock, so a higher
    /// number always means a later snapshot.
    /// </summary>
    private readonly record struct ConnectionMetricsChange(long Sequence, PririliaLinkConnectionSnapshot Snapshot);

    /// <summary>
    /// Guards the generation, stream, accumulator, last sequence and current snapshot. Subscribers
    /// are never called while it is held.
    /// </summary>
    private readonly object _connectionMetricsLock = new();
    /// <summary>
    /// Guards the pending queue, the published sequence and the draining flag, apart from the
    /// metrics lock so delivery never blocks metric updates.
    /// </summary>
    private readonly object _connectionMetricsPublishLock = new();
    /// <summary>
    /// Serializes writes to the Link stream so packets from concurrent callers go out whole and one
    /// after another.
    /// </summary>
    private readonly SemaphoreSlim _pririliaLinkWriteLock = new(1, 1);
    private readonly Queue<ConnectionMetricsChange> _pendingConnectionMetricsChanges = new();
    /// <summary>
    /// Raised by every begin and every invalidation, so a caller's generation matches only until
    /// the next of either.
    /// </summary>
    private long _pririliaLinkConnectionGeneration;
    private Stream? _pririliaLinkStream;
    private PririliaLinkConnectionAccumulator? _pririliaLinkConnectionMetrics;
    private uint? _lastSequence;
    private long _connectionMetricsChangeSequence;
    /// <summary>
    /// Highest sequence handed to subscribers; any change at or below it is discarded.
    /// </summary>
    private long _publishedConnectionMetricsChangeSequence;
    /// <summary>
    /// True while one thread is draining; other publishers only enqueue.
    /// </summary>
    private bool _publishingConnectionMetricsChanges;

    /// <summary>
    /// Returns 0 when refused. The counter is pre-incremented, so a registered connection gets 1 or
    /// more and 0 never matches a live connection.
    /// </summary>
    long BeginPririliaLinkConnection(Stream stream, string peerEndpoint, CancellationTokenSource session, PririliaLinkProtocolVersion protocolVersion, PririliaLinkSecurityMode securityMode)
    {
        long generation;
        PririliaLinkConnectionAccumulator accumulator;
        PririliaLinkConnectionSnapshot snapshot;
        ConnectionMetricsChange? change;
        lock (_connectionMetricsLock)
        {
            // A connection whose session was replaced or cancelled is not registered and publishes
            // nothing.
            if (!ReferenceEquals(_sessionCts, session) || session.IsCancellationRequested)
            {
                return 0;
            }
            // For example, the first connection gets 1; if an invalidation then runs the counter
            // is 2, and the next begin gets 3.
            generation = ++_pririliaLinkConnectionGeneration;
            accumulator = new PririliaLinkConnectionAccumulator(
                generation,
                peerEndpoint,
                protocolVersion,
                securityMode);
            snapshot = accumulator.InitialSnapshot;
            _pririliaLinkStream = stream;
            _pririliaLinkConnectionMetrics = accumulator;
            _lastSequence = null;
            change = ReplaceConnectionMetricsLocked(snapshot);
        }
        // Published outside the lock so subscriber code never runs while the metrics lock is held.
        PublishConnectionMetrics(change);
        return generation;
    }

    void PublishPririliaLinkServerHello(
        Stream stream,
        long generation,
        PririliaLinkServerHello hello)
    {
        ConnectionMetricsChange? change = null;
        lock (_connectionMetricsLock)
        {
            if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
            {
                return;
            }
            // The null-forgiving access relies on the currency check, which requires a non-null
            // accumulator.
            var snapshot = _pririliaLinkConnectionMetrics!.Connect(hello, MonotonicSeconds());
            change = ReplaceConnectionMetricsLocked(snapshot);
        }
        PublishConnectionMetrics(change);
    }

    void PublishPririliaLinkDecodedFrame(Stream stream, long generation)
    {
        ConnectionMetricsChange? change = null;
        lock (_connectionMetricsLock)
        {
            if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
            {
                return;
            }
            var snapshot = _pririliaLinkConnectionMetrics!.MarkDecodedFrame(MonotonicSeconds());
            change = ReplaceConnectionMetricsLocked(snapshot);
        }
        PublishConnectionMetrics(change);
    }

    void PublishPririliaLinkAudioConfiguration(
        Stream stream,
        long generation,
        PririliaLinkAudioConfiguration configuration,
        int payloadLength)
    {
        ConnectionMetricsChange? change = null;
        lock (_connectionMetricsLock)
        {
            if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
            {
                return;
            }
            // One timestamp is used for the packet and the snapshot, so rates are computed against
            // the same instant.
            var monotonicSeconds = MonotonicSeconds();
            _pririliaLinkConnectionMetrics!.SetAudioConfiguration(configuration);
            _pririliaLinkConnectionMetrics.RecordMediaPacket(payloadLength, false, monotonicSeconds);
            var snapshot = _pririliaLinkConnectionMetrics.Current(monotonicSeconds);
            change = ReplaceConnectionMetricsLocked(snapshot);
        }
        PublishConnectionMetrics(change);
    }

    /// <summary>
    /// Only accumulates, without publishing; the counts show up in the next snapshot another update
    /// publishes.
    /// </summary>
    void RecordPririliaLinkMediaPacket(Stream stream, long generation, int payloadLength, bool videoFrame)
    {
        lock (_connectionMetricsLock)
        {
            if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
            {
                return;
            }
            _pririliaLinkConnectionMetrics!.RecordMediaPacket(
                payloadLength,
                videoFrame,
                MonotonicSeconds());
        }
    }

    void ReceivePririliaLinkPong(Stream stream, long generation)
    {
        lock (_connectionMetricsLock)
        {
            if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
            {
                return;
            }
            _pririliaLinkConnectionMetrics!.ReceivePong(MonotonicSeconds());
        }
    }

    void RecordPririliaLinkValidatedActivity(Stream stream, long generation)
    {
        lock (_connectionMetricsLock)
        {
            if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
            {
                return;
            }
            _pririliaLinkConnectionMetrics!.RecordValidatedActivity(MonotonicSeconds());
        }
    }

    /// <summary>
    /// Returns false without calling createPacket when the connection is no longer current. The
    /// check runs after the write lock is taken, so a write queued behind another is checked
    /// against the connection current at its turn.
    /// </summary>
    async Task<bool> WritePririliaLinkPacketAsync(
        Stream stream,
        long generation,
        Func<byte[]> createPacket,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(createPacket);
        await _pririliaLinkWriteLock.WaitAsync(cancellationToken);
        try
        {
            lock (_connectionMetricsLock)
            {
                if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
                {
                    return false;
                }
            }
            var packet = createPacket();
            await stream.WriteAsync(packet, cancellationToken);
            return true;
        }
        finally
        {
            _pririliaLinkWriteLock.Release();
        }
    }

    // Only tears down this session's connection. Once that session has been superseded
    // or cancelled, any Abort refers to a connection that session no longer owns and
    // must not be able to close the replacement transport.
    void AbortPririliaLinkConnection(Stream stream, long generation)
    {
        lock (_connectionMetricsLock)
        {
            if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
            {
                return;
            }
        }
        try
        {
            // Only closes the stream; the accumulator and published metrics stay until a
            // disconnect or invalidation. Errors from Dispose are swallowed.
            stream.Dispose();
        }
        catch
        {
        }
    }

    void DisconnectPririliaLinkConnection(Stream stream, long generation)
    {
        ConnectionMetricsChange? change = null;
        lock (_connectionMetricsLock)
        {
            if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
            {
                return;
            }
            // The Disconnected snapshot is built before stream and accumulator are cleared;
            // clearing them makes every later call with this stream and generation fail the check,
            // although the generation is unchanged.
            var snapshot = _pririliaLinkConnectionMetrics!.Disconnected(MonotonicSeconds());
            _pririliaLinkStream = null;
            _pririliaLinkConnectionMetrics = null;
            change = ReplaceConnectionMetricsLocked(snapshot);
        }
        PublishConnectionMetrics(change);
    }

    // Invalidates whichever PRIRILIA Link connection is current regardless of its
    // generation, so a transport that outlived its owner cannot keep reporting itself
    // as the current connection.
    void InvalidatePririliaLinkConnection(bool dispatchOffStack = false)
    {
        ConnectionMetricsChange? change = null;
        lock (_connectionMetricsLock)
        {
            // Raising the generation makes every generation handed out earlier stale, even for a
            // stream that is still open.
            _pririliaLinkConnectionGeneration++;
            if (_pririliaLinkConnectionMetrics is not null)
            {
                var disconnected = _pririliaLinkConnectionMetrics.Disconnected(MonotonicSeconds());
                change = ReplaceConnectionMetricsLocked(disconnected);
            }
            else
            {
                // No accumulator, but the previously published metrics must still be cleared.
                var snapshot = _currentConnectionMetrics with
                {
                    Connected = false,
                    ReceiveBytesPerSecond = null,
                    IngressFps = null,
                    DecodedFps = null,
                    VideoFrameAgeSeconds = null,
                    RoundTripMilliseconds = null,
                    EndToEndLatencyMilliseconds = null,
                    PacketLossPercent = null
                };
                // The with-expression keeps every other field of the last published snapshot and
                // nulls only the live rates and latencies.
                change = ReplaceConnectionMetricsLocked(snapshot);
            }
            _pririliaLinkStream = null;
            _pririliaLinkConnectionMetrics = null;
        }
        // With dispatchOffStack, the drain runs on the thread pool instead of the caller's stack;
        // order still holds because only one drainer runs at a time.
        PublishConnectionMetrics(change, dispatchOffStack);
    }

    void ClearPririliaLinkConnectionMetrics()
    {
        ConnectionMetricsChange? change = null;
        lock (_connectionMetricsLock)
        {
            // If the current snapshot already equals a default one, no change is produced and
            // nothing is published.
            var snapshot = new PririliaLinkConnectionSnapshot();
            change = ReplaceConnectionMetricsLocked(snapshot);
        }
        PublishConnectionMetrics(change);
    }

    bool IsCurrentPririliaLinkConnectionLocked(Stream stream, long generation)
    {
        // All three must hold. Disconnect and invalidate clear stream and accumulator, so a
        // matching generation alone is not enough.
        return Volatile.Read(ref _pririliaLinkConnectionGeneration) == generation
            && ReferenceEquals(_pririliaLinkStream, stream)
            && _pririliaLinkConnectionMetrics is not null;
    }

    /// <summary>
    /// Cancellation is checked before and after the currency test, so a cancelled caller gets
    /// OperationCanceledException rather than the IOException.
    /// </summary>
    void RequireCurrentPririliaLinkConnection(
        Stream stream,
        long generation,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (_connectionMetricsLock)
        {
            if (IsCurrentPririliaLinkConnectionLocked(stream, generation))
            {
                return;
            }
        }
        cancellationToken.ThrowIfCancellationRequested();
        throw new IOException("PRIRILIA Link connection was superseded before packet dispatch.");
    }

    ConnectionMetricsChange? ReplaceConnectionMetricsLocked(
        PririliaLinkConnectionSnapshot snapshot)
    {
        // PririliaLinkConnectionSnapshot supports with-expressions, so == compares values; an
        // unchanged snapshot consumes no sequence number.
        if (_currentConnectionMetrics == snapshot)
        {
            return null;
        }
        _currentConnectionMetrics = snapshot;
        // For example, if the last change was 4, this one is 5.
        return new ConnectionMetricsChange(++_connectionMetricsChangeSequence, snapshot);
    }

    void PublishConnectionMetrics(
        ConnectionMetricsChange? change,
        bool dispatchOffStack = false)
    {
        if (change is not { } value)
        {
            return;
        }
        lock (_connectionMetricsPublishLock)
        {
            // Changes are numbered under the metrics lock but published after it, so they can
            // arrive out of order. If thread A holds 5 and thread B's 6 is published first, A's 5
            // is dropped here.
            if (value.Sequence <= _publishedConnectionMetricsChangeSequence)
            {
                return;
            }
            _pendingConnectionMetricsChanges.Enqueue(value);
            // Another thread is draining and will pick this entry up.
            if (_publishingConnectionMetricsChanges)
            {
                return;
            }
            _publishingConnectionMetricsChanges = true;
        }

        if (dispatchOffStack)
        {
            _ = Task.Run(DrainConnectionMetricsPublications);
        }
        else
        {
            DrainConnectionMetricsPublications();
        }
    }

    void DrainConnectionMetricsPublications()
    {
        while (true)
        {
            ConnectionMetricsChange next;
            lock (_connectionMetricsPublishLock)
            {
                // Drops entries that were queued behind a newer change already delivered, e.g. a 5
                // queued after a 6.
                while (_pendingConnectionMetricsChanges.Count > 0
                    && _pendingConnectionMetricsChanges.Peek().Sequence
                        <= _publishedConnectionMetricsChangeSequence)
                {
                    _pendingConnectionMetricsChanges.Dequeue();
                }
                if (_pendingConnectionMetricsChanges.Count == 0)
                {
                    // The flag is cleared under the same lock as the emptiness check, so a
                    // publisher enqueuing afterwards sees false and starts its own drain; no entry
                    // is left waiting.
                    _publishingConnectionMetricsChanges = false;
                    return;
                }
                next = _pendingConnectionMetricsChanges.Dequeue();
                _publishedConnectionMetricsChangeSequence = next.Sequence;
            }

            var subscribers = ConnectionMetricsChanged;
            if (subscribers is null)
            {
                // With no subscribers the change still counts as published, because the sequence
                // was already advanced.
                continue;
            }
            // Each handler is called separately, so one that throws is logged and the rest still
            // receive the snapshot.
            foreach (var subscriber in subscribers.GetInvocationList())
            {
                try
                {
                    ((EventHandler<PririliaLinkConnectionSnapshot>)subscriber)(
                        this,
                        next.Snapshot);
                }
                catch (Exception exception)
                {
                    Logger.Error("AndroidPhoneSource", exception, "Pririlia Link metrics subscriber failed");
                }
            }
        }
    }

    /// <summary>
    /// A ping must be empty and have no flags.
    /// </summary>
    static bool IsValidPririliaLinkPingPacket(PririliaLinkPacket packet)
        => packet.Payload.Length == 0
           && packet.Flags == PririliaLinkPacketFlags.None;

    /// <summary>
    /// A round-trip pong must also carry a zero presentation timestamp.
    /// </summary>
    static bool IsValidPririliaLinkRoundTripPong(PririliaLinkPacket packet)
        => packet.Payload.Length == 0
           && packet.Flags == PririliaLinkPacketFlags.None
           && packet.PresentationTimestampUs == 0;

    static string FormatPririliaLinkEndpoint(EndPoint? endpoint, string fallback)
    {
        if (endpoint is not IPEndPoint ip)
        {
            return endpoint?.ToString() ?? fallback;
        }
        var address = ip.Address.IsIPv4MappedToIPv6 ? ip.Address.MapToIPv4() : ip.Address;
        return address.AddressFamily == AddressFamily.InterNetworkV6
            ? $"[{address}]:{ip.Port}"
            : $"{address}:{ip.Port}";
    }

    /// <summary>
    /// Stopwatch ticks converted to seconds; wall-clock changes do not affect it, so differences
    /// between calls are elapsed time.
    /// </summary>
    static double MonotonicSeconds()
        => Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;

    /// <summary>
    /// Uses the longest side, so orientation does not matter: 1080×1920 and 1920×1080 both give
    /// 1920, which is "1080p", and 720×1280 gives "720p".
    /// </summary>
    static string PririliaLinkVideoBucket(int width, int height)
    {
        var longestSurface = Math.Max(width, height);
        return longestSurface switch
        {
            <= 720 => "sd",
            <= 1280 => "720p",
            <= 1920 => "1080p",
            <= 2560 => "1440p",
            <= 3840 => "2160p",
            _ => "other"
        };
    }

    /// <summary>
    /// The first matching arm wins, and subclasses map with their base type: EndOfStreamException
    /// is an IOException and gives "network", and TaskCanceledException gives "cancelled".
    /// </summary>
    static string PririliaLinkErrorCode(Exception error)
        => error switch
        {
            System.Security.Authentication.AuthenticationException => "pairing",
            InvalidDataException => "protocol",
            UnauthorizedAccessException => "permission",
            SocketException or TimeoutException or IOException => "network",
            OperationCanceledException => "cancelled",
            _ => "unknown"
        };
}

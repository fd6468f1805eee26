/*
 * Groups latency samples by operation and owner kind into fixed-bucket histograms over time
 * windows, and passes each finished window's summary to a publisher callback. Record sends each
 * sample to one of nine slots. A sample is rejected when another producer holds that slot, or when
 * its fence is older than the slot's latest fence. FlushDue runs from a one-second timer or from
 * callers. It closes windows that are old enough and have activity, or that saw a timed-out or
 * poisoned sample, installs fresh windows and queues the old ones. Queued windows are summarised
 * and published only after no writer is still inside them; exceptions thrown by the publisher are
 * swallowed.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace SelvoNor.CoreLogic;

/// <summary>
/// The percentiles are bucket upper bounds, not exact sample values. They are null when Count is
/// zero, which happens when a window held only rejections.
/// </summary>
public sealed record LifecycleLatencySummary(
    LifecycleLatencyOperation Operation,
    LifecycleLatencyFence FirstFence,
    LifecycleLatencyFence LastFence,
    string WindowReason,
    long Count,
    long? P50Milliseconds,
    long? P95Milliseconds,
    long? P99Milliseconds,
    long MaximumMilliseconds,
    long TimeoutCount,
    long PoisonCount,
    long FailureCount,
    long CancelledCount,
    long StaleRejectedCount,
    long ContendedRejectedCount,
    long WindowMilliseconds);

public sealed class LifecycleLatencyDistribution : IDisposable
{
    /// <summary>
    /// Ten minutes, the same as the last bucket bound, so clamped samples land in the final bucket.
    /// </summary>
    private const long MaximumTrackedMilliseconds = 10L * 60L * 1000L;
    /// <summary>
    /// A sample goes into the first bucket whose bound is at least the sample, so 3 ms falls in the
    /// bucket bounded by 4. Percentile precision therefore gets coarser as latency grows.
    /// </summary>
    private static readonly long[] BucketUpperBoundsMilliseconds =
    [
        0, 1, 2, 4, 8, 16, 32, 64, 125, 250, 500, 1000, 2000, 3000, 5000, 8000, 15000, 30000,
        60000, 120000, 300000, 600000
    ];

    private readonly Action<LifecycleLatencySummary> _publisher;
    private readonly Func<long> _timestampProvider;
    private readonly long _timestampFrequency;
    private readonly long _windowTicks;
    private readonly SeriesSlot[] _slots;
    /// <summary>
    /// Holds windows that have been swapped out but not yet published; a writer may still be inside
    /// one of them.
    /// </summary>
    private readonly ConcurrentQueue<WindowState> _retired = new();
    private readonly Timer? _flushTimer;
    private int _disposed;

    public LifecycleLatencyDistribution(
        Action<LifecycleLatencySummary> publisher,
        TimeSpan? window = null,
        Func<long>? timestampProvider = null,
        long timestampFrequency = 0,
        bool enableTimer = true)
    {
        _publisher = publisher ?? throw new ArgumentNullException(nameof(publisher));
        _timestampProvider = timestampProvider ?? Stopwatch.GetTimestamp;
        _timestampFrequency = timestampFrequency > 0 ? timestampFrequency : Stopwatch.Frequency;
        var configuredWindow = window ?? TimeSpan.FromSeconds(30);
        if (configuredWindow <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(window));
        // Converts the window length to timestamp ticks, rounded up and never below 1. For
        // example, 30 s at a frequency of 10,000,000 gives 300,000,000 ticks.
        _windowTicks = Math.Max(1, (long)Math.Ceiling(configuredWindow.TotalSeconds * _timestampFrequency));
        // Nine slots, one for each pair of operation and owner kind, addressed by Index.
        _slots = new SeriesSlot[3 * 3];
        for (var index = 0; index < _slots.Length; index++) _slots[index] = new SeriesSlot();
        if (enableTimer)
        {
            // The instance is passed as the timer state so the static lambda captures nothing. The
            // first flush runs after one second and then once every second.
            _flushTimer = new Timer(
                static state => ((LifecycleLatencyDistribution)state!).FlushSafely(),
                this,
                TimeSpan.FromSeconds(1),
                TimeSpan.FromSeconds(1));
        }
    }

    public bool Record(
        LifecycleLatencyOperation operation,
        LifecycleLatencyFence fence,
        TimeSpan elapsed,
        LifecycleLatencyFlags flags = LifecycleLatencyFlags.None)
    {
        // Out-of-range enum values, negative generations and a disposed instance all return false
        // without touching any counter.
        if (Volatile.Read(ref _disposed) != 0 ||
            (int)operation < 0 || (int)operation >= 3 ||
            (int)fence.OwnerKind < 0 || (int)fence.OwnerKind >= 3 ||
            fence.SessionGeneration < 0 || fence.OperationGeneration < 0)
        {
            return false;
        }

        // Rounds up to whole milliseconds, so 0.2 ms counts as 1 ms. Zero or negative time becomes
        // 0, and anything over ten minutes is clamped.
        var clampedMilliseconds = elapsed <= TimeSpan.Zero
            ? 0
            : (long)global::System.Math.Ceiling(elapsed.TotalMilliseconds);
        clampedMilliseconds = global::System.Math.Clamp(clampedMilliseconds, 0, MaximumTrackedMilliseconds);
        var now = _timestampProvider();
        var slot = _slots[Index(operation, fence.OwnerKind)];
        // Only one producer may work in a slot at a time. A concurrent caller does not wait: it
        // counts a contention rejection on the current window, if one exists, and returns false.
        // This gate is also what keeps LatestFence written by a single thread.
        if (Interlocked.CompareExchange(ref slot.ProducerActive, 1, 0) != 0)
        {
            Volatile.Read(ref slot.Current)?.RecordContentionRejection();
            return false;
        }
        try
        {
            while (Volatile.Read(ref _disposed) == 0)
            {
                var window = Volatile.Read(ref slot.Current);
                if (window is null)
                {
                    var created = new WindowState(operation, fence.OwnerKind, now);
                    // The loop repeats only when this swap against null loses to another thread.
                    if (Interlocked.CompareExchange(ref slot.Current, created, null) is not null) continue;
                    window = created;
                }

                // An older fence is counted as stale and dropped; an equal fence is accepted.
                if (slot.LatestFence is { } currentFence && CompareFence(fence, currentFence) < 0)
                {
                    window.RecordStaleRejection();
                    return false;
                }

                // LatestFence is stored on the slot, not the window, so fence ordering carries
                // across window replacements.
                slot.LatestFence = fence;
                // This can still return false if a flush closed the window after it was read here;
                // the sample is then dropped.
                return window.TryRecord(clampedMilliseconds, flags, fence);
            }
            return false;
        }
        finally
        {
            Volatile.Write(ref slot.ProducerActive, 0);
        }
    }

    public void FlushDue()
    {
        if (Volatile.Read(ref _disposed) != 0) return;
        var now = _timestampProvider();
        for (var index = 0; index < _slots.Length; index++)
        {
            var slot = _slots[index];
            var window = Volatile.Read(ref slot.Current);
            if (window is null || !window.ShouldFlush(now, _windowTicks)) continue;
            // A window closed because of a timed-out or poisoned sample is labelled differently
            // from one closed because its time was up.
            var reason = window.HasExceptionalTerminal ? "exception_terminal" : "interval";
            // Closing makes later TryRecord calls back out. Only one flusher can win the close.
            if (!window.TryClose(reason)) continue;

            var replacement = new WindowState(window.Operation, window.OwnerKind, now);
            // The old window is queued only if this thread's swap replaced it.
            if (ReferenceEquals(
                Interlocked.CompareExchange(ref slot.Current, replacement, window),
                window))
            {
                _retired.Enqueue(window);
            }
        }
        DrainRetired(now);
    }

    private void FlushSafely()
    {
        try { FlushDue(); }
        catch { }
    }

    private void DrainRetired(long now)
    {
        // Scans at most twice the slot count per call. Windows that still have active writers go
        // back on the queue for a later flush.
        var maximumScans = _slots.Length * 2;
        for (var scan = 0; scan < maximumScans && _retired.TryDequeue(out var window); scan++)
        {
            if (window.ActiveWriters != 0)
            {
                _retired.Enqueue(window);
                continue;
            }
            var summary = window.Snapshot(now, _timestampFrequency, BucketUpperBoundsMilliseconds);
            // A window with no samples and no rejections publishes nothing.
            if (summary.Count is not 0 || summary.StaleRejectedCount is not 0 || summary.ContendedRejectedCount is not 0)
            {
                try { _publisher(summary); }
                catch { }
            }
        }
    }

    private static int CompareFence(LifecycleLatencyFence candidate, LifecycleLatencyFence current)
    {
        var generation = candidate.SessionGeneration.CompareTo(current.SessionGeneration);
        // Session generation decides first; the operation generation breaks ties.
        return generation is not 0 ? generation : candidate.OperationGeneration.CompareTo(current.OperationGeneration);
    }

    /// <summary>
    /// For example, operation 2 with owner kind 1 maps to slot 7.
    /// </summary>
    private static int Index(LifecycleLatencyOperation operation, LifecycleLatencyOwnerKind ownerKind) =>
        (int)operation * 3 + (int)ownerKind;

    public void Dispose()
    {
        // Safe to call more than once. Afterwards Record returns false and FlushDue returns at
        // once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        _flushTimer?.Dispose();
    }

    private sealed class SeriesSlot
    {
        public WindowState? Current;
        public LifecycleLatencyFence? LatestFence;
        public int ProducerActive;
    }

    private sealed class WindowState
    {
        private readonly long[] _buckets = new long[BucketUpperBoundsMilliseconds.Length];
        private long _count;
        private long _timeouts;
        private long _poisons;
        private long _failures;
        private long _cancelled;
        private long _staleRejected;
        private long _contendedRejected;
        private long _maximumMilliseconds;
        /// <summary>
        /// Counts TryRecord calls that are in progress; DrainRetired waits until this reaches zero
        /// before it takes a snapshot.
        /// </summary>
        private int _activeWriters;
        private int _closing;
        private int _exceptionalTerminal;
        private string _retireReason = "interval";
        private LifecycleLatencyFence? _firstFence;
        private LifecycleLatencyFence? _lastFence;

        public WindowState(LifecycleLatencyOperation operation, LifecycleLatencyOwnerKind ownerKind, long startedAt)
        {
            Operation = operation;
            OwnerKind = ownerKind;
            StartedAt = startedAt;
        }

        public LifecycleLatencyOperation Operation { get; }
        public LifecycleLatencyOwnerKind OwnerKind { get; }
        public long StartedAt { get; }
        public int ActiveWriters => Volatile.Read(ref _activeWriters);
        public bool HasExceptionalTerminal => Volatile.Read(ref _exceptionalTerminal) is not 0;

        public bool TryRecord(long elapsedMilliseconds, LifecycleLatencyFlags flags, LifecycleLatencyFence fence)
        {
            // The count goes up before the closing flag is checked. So either this writer sees the
            // window is closing and backs out, or the drain sees it as active and waits.
            Interlocked.Increment(ref _activeWriters);
            if (Volatile.Read(ref _closing) is not 0)
            {
                Interlocked.Decrement(ref _activeWriters);
                return false;
            }
            _firstFence ??= fence;
            _lastFence = fence;
            var bucket = 0;
            // A linear scan over the bounds: 3 ms passes the bounds 0, 1 and 2 and stops at index
            // 3, whose bound is 4.
            while (bucket < BucketUpperBoundsMilliseconds.Length - 1 &&
                elapsedMilliseconds > BucketUpperBoundsMilliseconds[bucket])
            {
                bucket++;
            }
            Interlocked.Increment(ref _buckets[bucket]);
            Interlocked.Increment(ref _count);
            if ((flags & LifecycleLatencyFlags.TimedOut) != 0) Interlocked.Increment(ref _timeouts);
            if ((flags & LifecycleLatencyFlags.Poisoned) != 0) Interlocked.Increment(ref _poisons);
            if ((flags & LifecycleLatencyFlags.Failed) != 0) Interlocked.Increment(ref _failures);
            if ((flags & LifecycleLatencyFlags.Cancelled) != 0) Interlocked.Increment(ref _cancelled);
            // Marks the window so ShouldFlush returns true on the next flush, however young the
            // window is.
            if ((flags & (LifecycleLatencyFlags.TimedOut | LifecycleLatencyFlags.Poisoned)) != 0)
                Volatile.Write(ref _exceptionalTerminal, 1);
            UpdateMaximum(elapsedMilliseconds);
            Interlocked.Decrement(ref _activeWriters);
            return true;
        }

        public void RecordStaleRejection() => Interlocked.Increment(ref _staleRejected);
        public void RecordContentionRejection() => Interlocked.Increment(ref _contendedRejected);

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so an exceptional sample is enough on its own.
        /// Otherwise the window needs both age and activity, and a clock that reads earlier than
        /// StartedAt never triggers a flush.
        /// </summary>
        public bool ShouldFlush(long now, long windowTicks) =>
            HasExceptionalTerminal ||
            now >= StartedAt &&
            now - StartedAt >= windowTicks &&
            (Volatile.Read(ref _count) != 0 ||
             Volatile.Read(ref _staleRejected) != 0 ||
             Volatile.Read(ref _contendedRejected) != 0);

        public bool TryClose(string reason)
        {
            if (Interlocked.CompareExchange(ref _closing, 1, 0) != 0) return false;
            _retireReason = reason;
            return true;
        }

        public LifecycleLatencySummary Snapshot(long now, long timestampFrequency, long[] bucketUpperBounds)
        {
            var count = Volatile.Read(ref _count);
            // Used when only rejections were recorded, so no fence was ever stored.
            var first = _firstFence ?? new LifecycleLatencyFence(0, 0, OwnerKind);
            var last = _lastFence ?? first;
            var elapsed = now >= StartedAt ? now - StartedAt : 0;
            // For example, 45,000,000 elapsed ticks at a frequency of 10,000,000 give 4500 ms.
            var windowMilliseconds = (long)global::System.Math.Ceiling(elapsed * 1000.0 / timestampFrequency);
            return new LifecycleLatencySummary(
                Operation,
                first,
                last,
                _retireReason,
                count,
                Percentile(count, 50, bucketUpperBounds),
                Percentile(count, 95, bucketUpperBounds),
                Percentile(count, 99, bucketUpperBounds),
                Volatile.Read(ref _maximumMilliseconds),
                Volatile.Read(ref _timeouts),
                Volatile.Read(ref _poisons),
                Volatile.Read(ref _failures),
                Volatile.Read(ref _cancelled),
                Volatile.Read(ref _staleRejected),
                Volatile.Read(ref _contendedRejected),
                global::System.Math.Max(0, windowMilliseconds));
        }

        private long? Percentile(long count, int percentile, long[] upperBounds)
        {
            if (count <= 0) return null;
            // The rank is the ceiling of count times the percentile over 100, at least 1. With 10
            // samples, p50 needs 5 and p95 needs all 10.
            var threshold = Math.Max(1, (count * percentile + 99) / 100);
            long cumulative = 0;
            for (var index = 0; index < _buckets.Length; index++)
            {
                cumulative += Volatile.Read(ref _buckets[index]);
                if (cumulative >= threshold) return upperBounds[index];
            }
            // Reached only if the bucket reads add up to less than the rank.
            return upperBounds[^1];
        }

        private void UpdateMaximum(long candidate)
        {
            var observed = Volatile.Read(ref _maximumMilliseconds);
            // Raises the maximum with a compare-exchange loop, so it never moves down under
            // concurrent writers.
            while (candidate > observed)
            {
                var previous = Interlocked.CompareExchange(ref _maximumMilliseconds, candidate, observed);
                if (previous == observed) return;
                observed = previous;
            }
        }
    }
}

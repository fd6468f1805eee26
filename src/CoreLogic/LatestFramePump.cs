/*
 * Keeps at most one pending value and runs a single consumer through the caller's schedule
 * callback, so a fast producer only gets its newest value processed. Enqueue swaps each value into
 * one slot and disposes whatever it displaces. It schedules Drain only when it wins the consumer
 * flag. Drain keeps taking the slot and, under the generation gate, processes a value only if its
 * generation is still current. BeginGeneration advances the generation and drops the pending
 * value; Dispose uses it to invalidate every generation. Counters describe each outcome and are
 * read by Snapshot.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Each field is read separately without a lock, so the fields need not agree with each other;
/// Pending is 0 or 1.
/// </summary>
public readonly record struct LatestFramePumpSnapshot(
    long Generation,
    long Arrived,
    long Processed,
    long Replaced,
    long Stale,
    long Faulted,
    int ActiveConsumers,
    int Pending,
    int MaxConcurrency,
    int MaxPending);

public sealed class LatestFramePump<T> : System.IDisposable where T : class
{
    private readonly System.Action<System.Action> _schedule;
    private readonly System.Action<T, long> _process;
    /// <summary>
    /// It receives replaced, stale and failed values; a value that process handles without throwing
    /// is never passed here.
    /// </summary>
    private readonly System.Action<T> _dispose;
    /// <summary>
    /// Drain holds this lock while processing, so BeginGeneration and Enqueue wait until process
    /// returns.
    /// </summary>
    private readonly object _generationGate = new();
    private Entry? _pending;
    private long _generation;
    private long _arrived;
    private long _processed;
    private long _replaced;
    private long _stale;
    private long _faulted;
    /// <summary>
    /// This flag is 1 while a Drain is scheduled or running; it is cleared only in Drain or when
    /// scheduling throws.
    /// </summary>
    private int _consumerActive;
    private int _activeConsumers;
    private int _maxConcurrency;
    private int _maxPending;
    private int _disposed;

    public LatestFramePump(
        System.Action<System.Action> schedule,
        System.Action<T, long> process,
        System.Action<T> dispose)
    {
        _schedule = schedule ?? throw new System.ArgumentNullException(nameof(schedule));
        _process = process ?? throw new System.ArgumentNullException(nameof(process));
        _dispose = dispose ?? throw new System.ArgumentNullException(nameof(dispose));
    }

    public long CurrentGeneration =>
        System.Threading.Interlocked.Read(ref _generation);

    public bool IsCurrent(long generation) =>
        System.Threading.Volatile.Read(ref _disposed) == 0
        && generation == System.Threading.Interlocked.Read(ref _generation);

    public long BeginGeneration()
    {
        Entry? discarded;
        long generation;
        lock (_generationGate)
        {
            generation = System.Threading.Interlocked.Increment(ref _generation);
            // The slot is cleared inside the lock together with the increment, so no Enqueue can
            // store an old-generation value afterwards.
            discarded = System.Threading.Interlocked.Exchange(ref _pending, null);
        }

        if (discarded is not null)
        {
            System.Threading.Interlocked.Increment(ref _stale);
            DisposeValue(discarded.Value);
        }

        return generation;
    }

    public void Enqueue(T value, long generation)
    {
        if (value is null) throw new System.ArgumentNullException(nameof(value));
        System.Threading.Interlocked.Increment(ref _arrived);

        Entry? discarded;
        lock (_generationGate)
        {
            // Example: BeginGeneration returned 3 and a later call moved the generation to 4;
            // Enqueue(v, 3) then disposes v and counts it as stale.
            if (!IsCurrent(generation))
            {
                System.Threading.Interlocked.Increment(ref _stale);
                DisposeValue(value);
                return;
            }

            discarded = System.Threading.Interlocked.Exchange(
                ref _pending,
                new Entry(value, generation));
        }
        UpdateMaximum(ref _maxPending, 1);
        if (discarded is not null)
        {
            System.Threading.Interlocked.Increment(ref _replaced);
            DisposeValue(discarded.Value);
        }

        // Only the caller that flips the flag from 0 to 1 schedules Drain; the others rely on the
        // running Drain taking the slot.
        if (System.Threading.Interlocked.CompareExchange(ref _consumerActive, 1, 0) != 0)
            return;

        try
        {
            _schedule(Drain);
        }
        catch
        {
            // If scheduling fails, the flag is released and whatever value is in the slot is
            // disposed. The call is counted as faulted and the exception is rethrown.
            System.Threading.Interlocked.Exchange(ref _consumerActive, 0);
            var orphan = System.Threading.Interlocked.Exchange(ref _pending, null);
            if (orphan is not null) DisposeValue(orphan.Value);
            System.Threading.Interlocked.Increment(ref _faulted);
            throw;
        }
    }

    public LatestFramePumpSnapshot Snapshot() => new(
        CurrentGeneration,
        System.Threading.Interlocked.Read(ref _arrived),
        System.Threading.Interlocked.Read(ref _processed),
        System.Threading.Interlocked.Read(ref _replaced),
        System.Threading.Interlocked.Read(ref _stale),
        System.Threading.Interlocked.Read(ref _faulted),
        System.Threading.Volatile.Read(ref _activeConsumers),
        System.Threading.Volatile.Read(ref _pending) is null ? 0 : 1,
        System.Threading.Volatile.Read(ref _maxConcurrency),
        System.Threading.Volatile.Read(ref _maxPending));

    private void Drain()
    {
        var active = System.Threading.Interlocked.Increment(ref _activeConsumers);
        UpdateMaximum(ref _maxConcurrency, active);
        try
        {
            while (true)
            {
                // The slot is taken outside the lock, so BeginGeneration may run before the lock
                // is acquired, which makes this item stale.
                var item = System.Threading.Interlocked.Exchange(ref _pending, null);
                if (item is not null)
                {
                    lock (_generationGate)
                    {
                        if (!IsCurrent(item.Generation))
                        {
                            System.Threading.Interlocked.Increment(ref _stale);
                            DisposeValue(item.Value);
                            continue;
                        }
                        try
                        {
                            _process(item.Value, item.Generation);
                            System.Threading.Interlocked.Increment(ref _processed);
                        }
                        catch
                        {
                            System.Threading.Interlocked.Increment(ref _faulted);
                            // A throwing process counts as faulted, and the value is disposed
                            // before the loop moves on.
                            DisposeValue(item.Value);
                        }
                    }
                    continue;
                }

                // This is the only release point that may clear the consumer flag.
                System.Threading.Interlocked.Exchange(ref _consumerActive, 0);
                // The recheck covers a producer that stored a value while the flag was still 1 and
                // so did not schedule. If this Drain regains the flag it keeps looping; if another
                // producer took it first, that producer scheduled a new Drain.
                if (System.Threading.Volatile.Read(ref _pending) is null
                    || System.Threading.Interlocked.CompareExchange(
                        ref _consumerActive,
                        1,
                        0) != 0)
                {
                    break;
                }
            }
        }
        finally
        {
            System.Threading.Interlocked.Decrement(ref _activeConsumers);
        }
    }

    private void DisposeValue(T value)
    {
        try { _dispose(value); }
        catch { }
    }

    /// <summary>
    /// Raises target to value with compare-exchange. For example, with a target of 1 and a value of
    /// 2 the first exchange succeeds; if another thread meanwhile stored 3, observed is 3 and the
    /// loop ends.
    /// </summary>
    private static void UpdateMaximum(ref int target, int value)
    {
        var snapshot = System.Threading.Volatile.Read(ref target);
        while (value > snapshot)
        {
            var observed = System.Threading.Interlocked.CompareExchange(
                ref target,
                value,
                snapshot);
            if (observed == snapshot) return;
            snapshot = observed;
        }
    }

    public void Dispose()
    {
        // Setting the flag first makes IsCurrent false for every generation, so any later Enqueue
        // disposes its value at once.
        if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0) return;
        BeginGeneration();
    }

    /// <summary>
    /// Pairs a value with its generation so both swap atomically as one reference.
    /// </summary>
    private sealed class Entry
    {
        public Entry(T value, long generation)
        {
            Value = value;
            Generation = generation;
        }
        public T Value { get; }
        public long Generation { get; }
    }
}

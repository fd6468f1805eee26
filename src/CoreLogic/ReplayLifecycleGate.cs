/*
 * Coordinates replay work with two guards. ReplayLifecycleGate admits one lease holder at a time
 * and keeps an epoch counter. A lease remembers the epoch seen when it was requested, and
 * Invalidate bumps the counter so that ThrowIfStale cancels work begun under an older epoch.
 * ReplayOperationFence runs one operation at a time. It keeps that operation registered as pending
 * after a timeout or a non-cancellation failure, so further RunAsync calls throw until DrainAsync
 * sees the task end.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Serialises replay source replacement and invalidates in-flight replay continuations
/// by advancing the lifecycle epoch.
/// </summary>
public sealed class ReplayLifecycleGate
{
    /// <summary>
    /// A single-slot semaphore allows one lease at a time.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Starts at 1 and only increases.
    /// </summary>
    private long _epoch = 1;

    public void Invalidate() => Interlocked.Increment(ref _epoch);

    public bool IsCurrent(long epoch) => epoch == Volatile.Read(ref _epoch);

    /// <summary>
    /// Any of the three flags being false also counts as stale, so callers can fold the source,
    /// backend and owner checks into one throw.
    /// </summary>
    public void ThrowIfStale(long epoch, bool sourceCurrent = true, bool backendCurrent = true, bool ownerCurrent = true)
    {
        if (!IsCurrent(epoch) || !sourceCurrent || !backendCurrent || !ownerCurrent)
        {
            throw new OperationCanceledException("Replay lifecycle, source or backend ownership changed");
        }
    }

    public async Task<Lease> EnterAsync()
    {
        // The epoch is read before waiting, so an Invalidate while this call is queued leaves the
        // returned lease already stale.
        var epoch = Volatile.Read(ref _epoch);
        await _gate.WaitAsync().ConfigureAwait(false);
        return new Lease(this, epoch);
    }

    public async Task<Lease?> TryEnterAsync(TimeSpan timeout)
    {
        var epoch = Volatile.Read(ref _epoch);
        // On timeout no slot is held and null is returned, so there is nothing to dispose.
        if (!await _gate.WaitAsync(timeout).ConfigureAwait(false)) return null;
        return new Lease(this, epoch);
    }

    public sealed class Lease : IDisposable
    {
        private ReplayLifecycleGate? _owner;
        public long Epoch { get; }

        internal Lease(ReplayLifecycleGate owner, long epoch)
        {
            _owner = owner;
            Epoch = epoch;
        }

        /// <summary>
        /// Exchange clears the owner first, so only the first Dispose releases the semaphore; later
        /// calls do nothing.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _owner, null)?._gate.Release();
    }
}

/// <summary>
/// Keeps one pending operation which owns native source material until it reports completion.
/// </summary>
public sealed class ReplayOperationFence
{
    private readonly object _gate = new();
    /// <summary>
    /// Holds the one operation that still owns the material; null when none does.
    /// </summary>
    private Task? _pending;

    /// <summary>True while material-owning native cleanup still owns the replay backend.</summary>
    public bool HasPending => Volatile.Read(ref _pending) is not null;

    private void ClearOwned(Task owner)
    {
        lock (_gate)
        {
            // Only clear the exact owner token: never erase a newer replacement.
            if (ReferenceEquals(_pending, owner)) Volatile.Write(ref _pending, null);
        }
    }

    public async Task<T> RunAsync<T>(Func<Task<T>> operation, TimeSpan timeout, Action? onTimeout = null)
    {
        Task<T> task;
        lock (_gate)
        {
            if (_pending is not null)
                throw new InvalidOperationException("Replay operation still owns its material");
            // The operation starts while the lock is held, so its synchronous part runs before
            // another caller can check _pending.
            task = operation();
            Volatile.Write(ref _pending, task);
        }
        var outcome = await MediaFinalization.WaitAsync(task, timeout);
        // After a timeout the task stays pending, so later RunAsync calls throw until DrainAsync
        // sees it finish.
        if (outcome.Status == MediaFinalizationStatus.TimedOut) { onTimeout?.Invoke(); throw new IOException("Replay operation timed out; owner and material retained"); }
        if (outcome.Status == MediaFinalizationStatus.Failed)
        {
            // A cancellation releases the owner and is rethrown as is.
            if (outcome.Error is OperationCanceledException cancellation)
            {
                ClearOwned(task);
                throw cancellation;
            }
            // Any other failure also keeps the task pending.
            throw new IOException("Replay operation failed; material retained", outcome.Error);
        }
        // Success clears ownership before the result is read.
        ClearOwned(task);
        return await task;
    }
    public async Task RunAsync(Func<Task> operation, TimeSpan timeout, Action? onTimeout = null)
        => await RunAsync(async () => { await operation(); return true; }, timeout, onTimeout);

    public async Task<bool> DrainAsync(TimeSpan timeout)
    {
        // Drains whatever task is pending at this moment. It returns true when nothing is pending,
        // and false on timeout while ownership is kept.
        var pending = Volatile.Read(ref _pending);
        if (pending is null) return true;
        var outcome = await MediaFinalization.WaitAsync(pending, timeout);
        if (outcome.Status == MediaFinalizationStatus.TimedOut) return false;
        if (outcome.Status == MediaFinalizationStatus.Failed)
        {
            // A cancelled operation counts as drained.
            if (outcome.Error is OperationCanceledException) { ClearOwned(pending); return true; }
            throw new IOException("Replay operation failed while draining; owner and material retained", outcome.Error);
        }
        ClearOwned(pending);
        return true;
    }
}

/*
 * Provides two independent coordination helpers for replay work. ReplayLifecycleGate pairs a
 * one-slot semaphore with an epoch counter: a lease records the epoch read before waiting, and
 * Invalidate bumps the counter so holders of older leases fail ThrowIfStale. ReplayOperationFence
 * admits one operation at a time and releases ownership only on success or cancellation. A timeout
 * or any other failure leaves the task registered, so later RunAsync calls throw until DrainAsync
 * sees that task finish or cancel.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

public sealed class ReplayLifecycleGate
{
    private readonly SemaphoreSlim _gate = new(1, 1);
    private long _epoch = 1;

    public void Invalidate() => Interlocked.Increment(ref _epoch);

    public bool IsCurrent(long epoch) => epoch == Volatile.Read(ref _epoch);

    public void ThrowIfStale(long epoch, bool sourceCurrent = true, bool backendCurrent = true, bool ownerCurrent = true)
    {
        if (!IsCurrent(epoch) || !sourceCurrent || !backendCurrent || !ownerCurrent)
            throw new OperationCanceledException("Replay lifecycle, source or backend ownership changed");
    }

    public async Task<Lease> EnterAsync()
    {
        // The epoch is read before waiting, so an Invalidate that happens while this caller is
        // queued makes its lease stale at once.
        var epoch = Volatile.Read(ref _epoch);
        await _gate.WaitAsync().ConfigureAwait(false);
        return new Lease(this, epoch);
    }

    public async Task<Lease?> TryEnterAsync(TimeSpan timeout)
    {
        var epoch = Volatile.Read(ref _epoch);
        // On timeout the method returns null and the slot is not taken.
        if (!await _gate.WaitAsync(timeout).ConfigureAwait(false)) return null;
        return new Lease(this, epoch);
    }

    public sealed class Lease : IDisposable
    {
        private ReplayLifecycleGate? _owner;
        public long Epoch { get; }
        internal Lease(ReplayLifecycleGate owner, long epoch) { _owner = owner; Epoch = epoch; }
        /// <summary>
        /// Exchange makes Dispose idempotent: only the first call releases the semaphore.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _owner, null)?._gate.Release();
    }
}

/// <summary>Serializes replay mutations. Timeout and failure retain the owner.</summary>
public sealed class ReplayOperationFence
{
    private readonly object _gate = new();
    private Task? _pending;

    public bool HasPending => Volatile.Read(ref _pending) is not null;

    private void ClearOwned(Task owner)
    {
        lock (_gate)
        {
            // ReferenceEquals stops a late clear from removing a different operation that was
            // registered afterwards.
            if (ReferenceEquals(_pending, owner)) Volatile.Write(ref _pending, null);
        }
    }

    public async Task<T> RunAsync<T>(Func<Task<T>> operation, TimeSpan timeout, Action? onTimeout = null)
    {
        Task<T> task;
        lock (_gate)
        {
            if (_pending is not null) throw new InvalidOperationException("Replay operation still owns its material");
            // The synchronous part of operation() runs inside the lock, so the check and the claim
            // on _pending are atomic.
            task = operation();
            Volatile.Write(ref _pending, task);
        }
        var wait = await MediaFinalization.WaitAsync(task, timeout);
        if (wait.Status == MediaFinalizationStatus.TimedOut)
        {
            // onTimeout runs, but _pending still holds the task, so later RunAsync calls throw
            // InvalidOperationException.
            onTimeout?.Invoke();
            throw new System.IO.IOException("Replay operation timed out; owner and material retained");
        }
        if (wait.Status == MediaFinalizationStatus.Failed)
        {
            // Mutators never yet entered their critical section make
            // cancellation observable before emitting anything; releasing the
            // owner lets a still-valid current job run.  A genuine failure keeps
            // the original owner/material barrier.
            if (wait.Error is OperationCanceledException canceled)
            {
                ClearOwned(task);
                throw canceled;
            }
            throw new System.IO.IOException("Replay operation failed; material retained", wait.Error);
        }
        ClearOwned(task);
        return await task;
    }

    public async Task RunAsync(Func<Task> operation, TimeSpan timeout, Action? onTimeout = null)
        => await RunAsync(async () => { await operation(); return true; }, timeout, onTimeout);

    /// <summary>Waits for only the operation that owned the gate when a guarded window closes.</summary>
    public async Task<bool> DrainAsync(TimeSpan timeout)
    {
        // The pending task is read without the lock; an operation registered after this read is
        // not waited on.
        var task = Volatile.Read(ref _pending);
        if (task is null) return true;
        var wait = await MediaFinalization.WaitAsync(task, timeout);
        // A timeout returns false and keeps ownership in place.
        if (wait.Status == MediaFinalizationStatus.TimedOut) return false;
        if (wait.Status == MediaFinalizationStatus.Failed)
        {
            if (wait.Error is OperationCanceledException)
            {
                ClearOwned(task);
                return true;
            }
            throw new System.IO.IOException("Replay operation failed while draining; owner and material retained", wait.Error);
        }
        ClearOwned(task);
        return true;
    }
}

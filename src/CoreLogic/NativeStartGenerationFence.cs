using System.Diagnostics;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Identifies one native start attempt. A lease may be captured before a click
/// invalidates earlier work, but it can publish only while its generation is current.
/// </summary>
public readonly record struct NativeStartLease(long Generation)
{
    /// <summary>
    /// Ties a lease to the fence that issued it, so WaitForIdleExceptAsync can reject a lease from
    /// another fence whose generation number happens to match.
    /// </summary>
    internal object FenceIdentity { get; init; } = null!;
}

public readonly record struct NativeStartInvalidation(
    long Generation,
    bool HadInFlightStart,
    bool Invalidated);

/// <summary>
/// Serializes native start publication with cancellation requests from the UI.
/// It deliberately has no WinRT or HWND dependency.
/// </summary>
public sealed class NativeStartGenerationFence
{
    private readonly object _gate = new();
    private readonly HashSet<long> _inFlight = new();
    private long _generation;

    public NativeStartLease Begin()
    {
        lock (_gate)
        {
            // Begin also advances the generation, so any older lease stops being current as soon
            // as a newer start begins.
            var lease = new NativeStartLease(++_generation) { FenceIdentity = _gate };
            // Stays in the set until Complete is called, even after a later Invalidate, so idle
            // waits still cover a start whose generation is stale.
            _inFlight.Add(lease.Generation);
            return lease;
        }
    }

    public bool IsCurrent(NativeStartLease lease)
    {
        lock (_gate)
            return lease.Generation == _generation;
    }

    /// <summary>
    /// Publishes while holding the same lock used by invalidation, making
    /// "generation is current" and "publication side effect" atomic.
    /// </summary>
    public bool TryPublish(NativeStartLease lease, Action publish)
    {
        ArgumentNullException.ThrowIfNull(publish);
        lock (_gate)
        {
            // Checked under the same lock as Invalidate; once an invalidation returns, no older
            // lease can run its publish side effect.
            if (lease.Generation != _generation)
                return false;
            // Runs while the lock is held, so publish must not call back into this fence from
            // another thread and wait on it, or both sides block.
            publish();
            return true;
        }
    }

    public void Complete(NativeStartLease lease)
    {
        lock (_gate)
        {
            // A second Complete for the same generation throws instead of being ignored, because
            // it would mean two owners think they finished one start.
            if (!_inFlight.Remove(lease.Generation))
                throw new InvalidOperationException(
                    $"Native start generation {lease.Generation} completed more than once.");
        }
    }

    public NativeStartInvalidation Invalidate()
    {
        lock (_gate)
        {
            var hadInFlight = _inFlight.Count > 0;
            // Always advances, even with nothing in flight, so a lease captured earlier but not
            // yet begun is still cut off.
            return new NativeStartInvalidation(++_generation, hadInFlight, Invalidated: true);
        }
    }

    /// <summary>
    /// Lets an individual close/navigation cancel its own Prepare operation
    /// without disturbing an unrelated window that may currently be starting.
    /// </summary>
    public NativeStartInvalidation InvalidateIfInFlight()
    {
        lock (_gate)
        {
            // Leaves the generation untouched when idle, so a close with nothing to cancel cannot
            // invalidate a start that begins right after.
            if (_inFlight.Count == 0)
                return new NativeStartInvalidation(_generation, HadInFlightStart: false, Invalidated: false);

            return new NativeStartInvalidation(++_generation, HadInFlightStart: true, Invalidated: true);
        }
    }

    public bool IsStartInFlight
    {
        get
        {
            lock (_gate)
                return _inFlight.Count > 0;
        }
    }

    /// <summary>
    /// True only after the tracked start finishes its own active→retired swap (or publishes) — not just because capture is running.
    /// A finally sync must not run during that handoff.
    /// </summary>
    public async Task<bool> WaitForIdleAsync(TimeSpan timeout)
    {
        if (timeout < TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(timeout));
        // Deadline in Stopwatch ticks; for example, a 2 s timeout at 10,000,000 ticks per second
        // adds 20,000,000 ticks.
        var deadline = Stopwatch.GetTimestamp() + (long)(timeout.TotalSeconds * Stopwatch.Frequency);
        while (IsStartInFlight)
        {
            if (Stopwatch.GetTimestamp() >= deadline)
                return false;
            // Polls every 25 ms, so the real wait can run up to about one poll interval past the
            // timeout.
            await Task.Delay(25).ConfigureAwait(false);
        }
        return true;
    }

    /// <summary>
    /// Retirement can run inside the owner's own finishing fast path while
    /// ordinary close teardown rejoins the active lease. Finish its V8 and
    /// native DisposeAsync while excluding only that caller-owned generation.
    /// </summary>
    public async Task<bool> WaitForIdleExceptAsync(NativeStartLease owner, TimeSpan timeout)
    {
        if (timeout < TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(timeout));

        var deadline = Stopwatch.GetTimestamp() + (long)(timeout.TotalSeconds * Stopwatch.Frequency);
        while (true)
        {
            lock (_gate)
            {
                // False when the owner came from another fence or already completed, since there
                // is then nothing of its own to exclude.
                if (owner.FenceIdentity != _gate || !_inFlight.Contains(owner.Generation))
                    return false;
                // One remaining entry is the owner's own generation, which the check above proved
                // is present.
                if (_inFlight.Count == 1)
                    return true;
            }
            if (Stopwatch.GetTimestamp() >= deadline)
                return false;
            await Task.Delay(25).ConfigureAwait(false);
        }
    }
}

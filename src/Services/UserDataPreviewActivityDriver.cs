/*
 * Turns timed eligibility samples into activity records for the current replica context and
 * persists them through the supplied callback, one write at a time. State sits behind one lock,
 * while the callback runs outside it. A generation counter, bumped on Cancel or a context change,
 * keeps a stale write from touching newer state. FinishAsync adds a final ineligible sample and
 * awaits the outstanding write.
 */
using System;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

public sealed class UserDataPreviewActivityDriver
{
    /// <summary>
    /// One write with the context and generation it was started under, and the completion that
    /// FinishAsync awaits.
    /// </summary>
    private sealed record PendingWrite(
        UserDataReplicaContext Owner,
        UserDataActivity Activity,
        long Generation,
        TaskCompletionSource Completion);

    private readonly object _gate = new();
    private readonly UserDataActivityObserver _observer = new();
    private readonly Func<UserDataReplicaContext, UserDataActivity, Task> _persist;
    private UserDataReplicaContext? _context;
    private UserDataActivity? _pending;
    private double? _lastSample;
    private bool? _lastEligibility;
    private long _generation;
    /// <summary>
    /// The write in flight; while it is set, no second write starts.
    /// </summary>
    private PendingWrite? _write;

    public UserDataPreviewActivityDriver(
        Func<UserDataReplicaContext, UserDataActivity, Task> persist)
    {
        _persist = persist;
    }

    public UserDataActivity? PendingActivity
    {
        get { lock (_gate) { return _pending; } }
    }

    public void Cancel()
    {
        lock (_gate) { CancelLocked(); }
    }

    void CancelLocked()
    {
        _generation++;
        _context = null;
        _lastSample = null;
        _lastEligibility = null;
        _observer.Cancel();
        _pending = null;
        _write = null;
    }

    public void Observe(
        UserDataReplicaContext? next,
        bool eligible,
        DateTimeOffset wall,
        double monotonicSeconds)
    {
        PendingWrite? write;
        lock (_gate)
        {
            if (!ObserveLocked(next, eligible, wall, monotonicSeconds))
            {
                return;
            }
            write = StartPendingWriteLocked();
        }
        if (write is not null)
        {
            _ = PersistAsync(write);
        }
    }

    bool ObserveLocked(
        UserDataReplicaContext? next,
        bool eligible,
        DateTimeOffset wall,
        double monotonicSeconds)
    {
        // Switching context, even to null, discards the old context's samples, pending activity
        // and write.
        if (_context != next)
        {
            CancelLocked();
            _context = next;
        }
        if (_context is null)
        {
            return false;
        }
        if (!double.IsFinite(monotonicSeconds))
        {
            _observer.Cancel();
            return false;
        }
        // Samples that go backwards are dropped, and so are repeats of the same eligibility within
        // half a second; e.g. after an eligible sample at 10.0, an eligible one at 10.3 is ignored
        // but an ineligible one at 10.3 is taken.
        if (_lastSample is { } previous &&
            (monotonicSeconds < previous ||
             _lastEligibility == eligible &&
             monotonicSeconds - previous < 0.5))
        {
            return false;
        }
        _lastSample = monotonicSeconds;
        _lastEligibility = eligible;
        // While an activity still awaits persistence, the observer is cancelled instead of fed, so
        // no second activity builds up.
        if (_pending is null)
        {
            _pending = _observer.Observe(
                _context.Binding,
                _context.Epoch,
                eligible,
                wall,
                monotonicSeconds,
                "windows");
        }
        else
        {
            _observer.Cancel();
        }
        return true;
    }

    PendingWrite? StartPendingWriteLocked()
    {
        if (_context is null || _pending is null || _write is not null)
        {
            return null;
        }
        return _write = new PendingWrite(
            _context, _pending, _generation, new TaskCompletionSource(
                TaskCreationOptions.RunContinuationsAsynchronously));
    }

    public async Task<bool> FinishAsync(
        UserDataReplicaContext? next,
        DateTimeOffset wall,
        double monotonicSeconds)
    {
        PendingWrite? start;
        Task? drain;
        long generation;
        lock (_gate)
        {
            if (_context is null)
            {
                // With no context, finishing succeeds only if nothing is pending or being written.
                return _pending is null && _write is null;
            }
            if (_context != next)
            {
                return false;
            }
            generation = _generation;
            // The final sample is marked ineligible; it may be throttled, and an existing pending
            // activity is still written below.
            ObserveLocked(next, false, wall, monotonicSeconds);
            start = StartPendingWriteLocked();
            drain = _write?.Completion.Task;
        }
        if (start is not null)
        {
            _ = PersistAsync(start);
        }
        if (drain is not null)
        {
            await drain.ConfigureAwait(false);
        }
        lock (_gate)
        {
            // Fails if a cancel or context switch happened meanwhile, or if the write failed and
            // left the activity pending.
            return _generation == generation && _context == next && _pending is null;
        }
    }

    async Task PersistAsync(PendingWrite write)
    {
        try
        {
            lock (_gate)
            {
                if (_generation != write.Generation || _context != write.Owner)
                {
                    return;
                }
            }
            await _persist(write.Owner, write.Activity).ConfigureAwait(false);
            lock (_gate)
            {
                if (_generation == write.Generation &&
                    _context == write.Owner &&
                    _pending == write.Activity)
                {
                    _pending = null;
                }
            }
        }
        catch (Exception)
        {
            lock (_gate)
            {
                if (_generation == write.Generation && _context == write.Owner)
                {
                    // After a failure the activity stays pending, so the next accepted Observe
                    // starts another write of it.
                    _observer.Cancel();
                }
            }
        }
        finally
        {
            lock (_gate)
            {
                // CancelLocked may already have cleared or replaced _write, so only this write's
                // own slot is released.
                if (ReferenceEquals(_write, write))
                {
                    _write = null;
                }
            }
            write.Completion.TrySetResult();
        }
    }
}

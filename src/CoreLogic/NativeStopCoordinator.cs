namespace SelvoNor.CoreLogic;

public readonly record struct NativeStopLease(long Generation, Task Completion, bool StartedNew);

/// <summary>
/// A native stop generation is a record, not an object. Contexts that learn it
/// from a shared coordinator must capture it; asking "current" later can attach
/// them to unrelated, newer teardown.
/// </summary>
public sealed class NativeStopCoordinator
{
    private readonly object _gate = new();
    private Task _current = Task.CompletedTask;
    private long _generation;

    /// <summary>
    /// Returns the caller's exact generation. A lease for a completed stop
    /// remains immutable even if later teardown starts a new generation.
    /// </summary>
    public NativeStopLease Request(Action stopOperation)
    {
        ArgumentNullException.ThrowIfNull(stopOperation);
        lock (_gate)
        {
            // A request made while a stop is running joins that stop, and its lease reports the
            // running generation with StartedNew false.
            if (!_current.IsCompleted)
                return new NativeStopLease(_generation, _current, StartedNew: false);

            var generation = ++_generation;
            // The stop runs on the thread pool, so the lock is never held while stopOperation
            // itself executes.
            _current = Task.Run(stopOperation);
            return new NativeStopLease(generation, _current, StartedNew: true);
        }
    }

    public Task Current
    {
        get
        {
            lock (_gate)
                return _current;
        }
    }

    public long CurrentGeneration
    {
        get
        {
            lock (_gate)
                return _generation;
        }
    }

    public bool IsStopInProgress
    {
        get
        {
            lock (_gate)
                return !_current.IsCompleted;
        }
    }

    public async Task<bool> WaitForIdleAsync(TimeSpan timeout)
    {
        if (timeout < TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(timeout));

        // Snapshot once; a stop started after this line is not awaited.
        var pending = Current;
        // Task.Delay is not cancelled when the stop wins, so its timer runs until it expires.
        if (!pending.IsCompleted &&
            await Task.WhenAny(pending, Task.Delay(timeout)).ConfigureAwait(false) != pending)
            return false;

        try
        {
            // Only reached once pending is complete, so this just surfaces its fault or
            // cancellation.
            await pending.ConfigureAwait(false);
            return true;
        }
        catch
        {
            // A teardown failure is still a completed stop. The caller's retry policy decides
            // whether native entry remains safe; the coordinator's only question is ownership.
            return false;
        }
    }
}

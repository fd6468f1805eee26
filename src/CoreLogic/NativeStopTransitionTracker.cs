using System.Diagnostics;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Tracks independently requested native-engine stops without sharing one
/// completion object between callers. Ad-hoc start transitions can join all
/// active stops; a specific close after pre-start teardown can wait for only
/// its own operation.
/// </summary>
public sealed class NativeStopTransitionTracker
{
    private readonly object _gate = new();
    private readonly HashSet<Task> _operations = new();

    public Task TrackAsync(Func<Task> operation)
    {
        ArgumentNullException.ThrowIfNull(operation);
        // Continuations run asynchronously, so waiters do not resume inside the tracker lock taken
        // when completing.
        var completion = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);

        // Registered before the operation starts, so Current and IsStopInProgress see it straight
        // away.
        lock (_gate)
            _operations.Add(completion.Task);

        _ = RunAsync(operation, completion);
        return completion.Task;
    }

    private async Task RunAsync(
        Func<Task> operation,
        TaskCompletionSource<bool> completion)
    {
        try
        {
            await operation().ConfigureAwait(false);
            // Removal and completion share the lock, so a waiter that sees completion and then
            // rechecks the set already finds the entry gone.
            lock (_gate)
            {
                _operations.Remove(completion.Task);
                completion.TrySetResult(true);
            }
        }
        catch (OperationCanceledException)
        {
            // Failed or cancelled operations stay registered, so IsStopInProgress stays true and
            // WaitForIdleAsync keeps returning false after them.
            completion.TrySetCanceled();
        }
        catch (Exception ex)
        {
            completion.TrySetException(ex);
        }
    }

    /// <summary>
    /// True only when every registered stop has completed. The registry is
    /// consumed only after all those operations succeed.
    /// </summary>
    public Task Current
    {
        get
        {
            lock (_gate)
                return Task.WhenAll(_operations);
        }
    }

    public bool IsStopInProgress
    {
        get
        {
            lock (_gate)
                return _operations.Count > 0;
        }
    }

    /// <summary>
    /// The configured deadline spans all snapshotted operations. A stop
    /// registered by another window extends the wait, preserving the
    /// conservative all-stops transition semantics.
    /// </summary>
    public async Task<bool> WaitForIdleAsync(TimeSpan timeout)
    {
        if (timeout < TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(timeout));

        var started = Stopwatch.GetTimestamp();
        while (true)
        {
            var pending = Current;
            if (!pending.IsCompleted)
            {
                // The remaining time is recomputed each loop, so new stops share the original
                // budget instead of restarting it.
                var remaining = timeout - Stopwatch.GetElapsedTime(started);
                if (remaining < TimeSpan.Zero)
                    remaining = TimeSpan.Zero;
                if (await Task.WhenAny(pending, Task.Delay(remaining)).ConfigureAwait(false) != pending)
                    return false;
            }

            try
            {
                await pending.ConfigureAwait(false);
            }
            catch
            {
                return false;
            }

            lock (_gate)
            {
                // Loops again when another stop was registered while waiting on the previous
                // snapshot.
                if (_operations.Count == 0)
                    return true;
            }
        }
    }
}

namespace SelvoNor.CoreLogic;

/// <summary>
/// Shares one timed DirectShow enumeration among all waiters for the same identity. The
/// detached work remains tracked until it is observed and unconditionally removed; no
/// fire-and-forget exception can escape.
/// </summary>
internal sealed class DirectShowHydrationSingleFlight
{
    private readonly object _sync = new();
    private readonly Dictionary<string, Task<string?>> _inFlight =
        new(StringComparer.OrdinalIgnoreCase);

    internal int InFlightCount
    {
        get
        {
            lock (_sync) return _inFlight.Count;
        }
    }

    internal async Task<string?> RunAsync(
        string identityKey,
        Func<string?> enumerate,
        TimeSpan timeout,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(identityKey);
        ArgumentNullException.ThrowIfNull(enumerate);
        if (timeout <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(timeout));

        Task<string?> sharedTask;
        lock (_sync)
        {
            if (!_inFlight.TryGetValue(identityKey, out sharedTask!))
            {
                // The token is None on purpose so one caller's cancellation cannot stop the run
                // the others share.
                sharedTask = Task.Run(enumerate, CancellationToken.None);
                _inFlight.Add(identityKey, sharedTask);
                // The observer is started inside the lock, right after the add, so every entry
                // that is added gets one that removes it.
                _ = ObserveAndRemoveAsync(identityKey, sharedTask);
            }
        }

        try
        {
            // Timeout and cancellation end only this caller's wait; the shared task keeps running
            // and stays in the map.
            return await sharedTask.WaitAsync(timeout, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // A caller timeout/cancellation never cancels the shared, non-interruptible COM
            // enumerator. The detached observer removes the entry after natural completion.
            if (sharedTask.IsCompleted)
                RemoveIfCurrent(identityKey, sharedTask);
        }
    }

    private async Task ObserveAndRemoveAsync(string identityKey, Task<string?> sharedTask)
    {
        try
        {
            await sharedTask.ConfigureAwait(false);
        }
        catch
        {
            // Each waiter observes the original outcome via its retained task. Ignoring it
            // here also prevents an UnobservedTaskException for a caller that timed out.
        }
        finally
        {
            RemoveIfCurrent(identityKey, sharedTask);
        }
    }

    private void RemoveIfCurrent(string identityKey, Task<string?> sharedTask)
    {
        lock (_sync)
        {
            // The reference check keeps a late remover from deleting a newer task stored under the
            // same key.
            if (_inFlight.TryGetValue(identityKey, out var current) && ReferenceEquals(current, sharedTask))
                _inFlight.Remove(identityKey);
        }
    }
}

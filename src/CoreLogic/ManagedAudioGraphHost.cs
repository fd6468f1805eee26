/*
 * Runs every submitted delegate on one dedicated background thread, set to MTA on Windows, so code
 * touching the audio graph runs on a single owner thread. Callers queue work through InvokeAsync
 * and await a task that the owner thread completes. The deadline overload and StopAsync race that
 * work against the delay function and poison the host if the delay wins. Poisoning is a one-way
 * latch that closes the queue, fails pending items and makes later calls fail at once.
 * DisposeAsync closes the queue and waits for the thread to drain unless the host is, or becomes,
 * poisoned.
 */
using System.Collections.Concurrent;

namespace SelvoNor.CoreLogic;

public sealed class ManagedAudioGraphHost : IAsyncDisposable
{
    public static readonly TimeSpan DefaultStopDeadline = TimeSpan.FromSeconds(3);
    public static readonly TimeSpan DefaultInvokeDeadline = TimeSpan.FromSeconds(3);
    private readonly BlockingCollection<IWorkItem> _queue = new();
    /// <summary>
    /// Run's finally completes this once the owner thread leaves its loop.
    /// RunContinuationsAsynchronously keeps awaiting code from resuming on the completing thread.
    /// </summary>
    private readonly TaskCompletionSource _completion = new(
        TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// This lets DisposeAsync stop waiting as soon as the host is poisoned, even while the owner
    /// thread is stuck inside a work item.
    /// </summary>
    private readonly TaskCompletionSource _poisonedCompletion = new(
        TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly Thread _thread;
    private readonly Action<string>? _onPoison;
    private readonly Func<TimeSpan, Task> _delay;
    private readonly object _stopGate = new();
    /// <summary>
    /// This holds the current stop attempt. StopAsync returns it while it is unfinished, so
    /// concurrent stops share one attempt.
    /// </summary>
    private Task _stopFlight = Task.CompletedTask;
    /// <summary>
    /// This is zero before the thread starts and after it exits, so IsOwnerThread is false then.
    /// </summary>
    private int _ownerThreadId;
    private int _poisoned;
    private int _disposeStarted;
    private string? _poisonReason;

    public ManagedAudioGraphHost(
        string threadName = "Pririlia Managed Audio MTA",
        Action<string>? onPoison = null,
        Func<TimeSpan, Task>? delay = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(threadName);
        _onPoison = onPoison;
        // Deadlines are measured with this function, which is Task.Delay unless one is supplied.
        _delay = delay ?? Task.Delay;
        _thread = new Thread(Run)
        {
            IsBackground = true,
            Name = threadName,
        };
        if (OperatingSystem.IsWindows())
        {
            _thread.SetApartmentState(ApartmentState.MTA);
        }
        _thread.Start();
    }

    public bool IsOwnerThread => Environment.CurrentManagedThreadId ==
        Volatile.Read(ref _ownerThreadId);
    public bool IsPoisoned => Volatile.Read(ref _poisoned) != 0;
    public string? PoisonReason => Volatile.Read(ref _poisonReason);

    public Task InvokeAsync(Action action, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(action);
        return InvokeAsync(() => { action(); return true; }, cancellationToken);
    }

    public Task<T> InvokeAsync<T>(Func<T> action, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(action);
        if (cancellationToken.IsCancellationRequested)
        {
            return Task.FromCanceled<T>(cancellationToken);
        }
        // This fails at once without queueing when the host is poisoned or disposing. The poisoned
        // case is checked first, so callers see the poison reason.
        var unavailable = CreateUnavailableException();
        if (unavailable is not null)
        {
            return Task.FromException<T>(unavailable);
        }
        var work = new WorkItem<T>(action, cancellationToken);
        try
        {
            // The false return and the caught exception cover the queue closing between the check
            // above and the add. The item then fails instead of never completing.
            if (!_queue.TryAdd(work))
            {
                work.Fail(CreateUnavailableException() ?? new ObjectDisposedException(
                    nameof(ManagedAudioGraphHost)));
            }
        }
        catch (InvalidOperationException)
        {
            work.Fail(CreateUnavailableException() ?? new ObjectDisposedException(
                nameof(ManagedAudioGraphHost)));
        }
        return work.Completion;
    }

    public Task<T> InvokeAsync<T>(
        Func<T> action, string reason, TimeSpan deadline)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(reason);
        if (deadline <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(deadline));
        }
        return InvokeWithDeadlineAsync(action, reason, deadline);
    }

    public Task StopAsync(string reason, Action stopAndDispose)
    {
        return StopAsync(reason, stopAndDispose, DefaultStopDeadline);
    }

    public Task StopAsync(
        string reason, Action stopAndDispose, TimeSpan deadline)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(reason);
        ArgumentNullException.ThrowIfNull(stopAndDispose);
        if (deadline <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(deadline));
        }
        lock (_stopGate)
        {
            // A second caller during an active stop gets the same task, and its own stopAndDispose
            // is never run. After that task completes, a new call starts a fresh attempt.
            if (!_stopFlight.IsCompleted)
            {
                return _stopFlight;
            }
            _stopFlight = StopCoreAsync(reason, stopAndDispose, deadline);
            return _stopFlight;
        }
    }

    public bool Poison(string reason)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(reason);
        // Only the first call wins. Later calls return false and leave the first reason in place.
        if (Interlocked.CompareExchange(ref _poisoned, 1, 0) != 0)
        {
            return false;
        }
        Volatile.Write(ref _poisonReason, reason);
        _poisonedCompletion.TrySetResult();
        // The queue is closed before it is drained, so no new item can arrive after the drain. The
        // owner thread also fails any item it dequeues once poisoned.
        _queue.CompleteAdding();
        var exception = new ManagedAudioGraphPoisonedException(reason);
        while (_queue.TryTake(out var pending))
        {
            pending.Fail(exception);
        }
        try
        {
            _onPoison?.Invoke(reason);
        }
        catch
        {
            // The poison latch is already closed; a failing callback must not reopen it.
        }
        return true;
    }

    public async ValueTask DisposeAsync()
    {
        // Only the first DisposeAsync call closes and later disposes the queue. Later calls only
        // wait.
        var ownsDispose = Interlocked.Exchange(ref _disposeStarted, 1) == 0;
        if (ownsDispose)
        {
            _queue.CompleteAdding();
        }
        // When poisoned, this returns without waiting for the owner thread, which may still be
        // running, and the queue is not disposed.
        if (IsPoisoned)
        {
            return;
        }
        await Task.WhenAny(_completion.Task, _poisonedCompletion.Task)
            .ConfigureAwait(false);
        if (IsPoisoned)
        {
            return;
        }
        // Reaching this line unpoisoned means the owner thread has finished, so this returns at
        // once. Only then is the queue disposed.
        await _completion.Task.ConfigureAwait(false);
        if (ownsDispose)
        {
            _queue.Dispose();
        }
    }

    private async Task StopCoreAsync(string reason, Action stopAndDispose, TimeSpan deadline)
    {
        // stopAndDispose runs on the owner thread. If it throws, the host is poisoned and the
        // caller gets the poisoned exception with the original as inner.
        var stop = InvokeAsync(() =>
        {
            try { stopAndDispose(); }
            catch (Exception error)
            {
                var message = "managed audio stop failed (" + reason + "): " + error.Message;
                Poison(message);
                throw new ManagedAudioGraphPoisonedException(message, error);
            }
        });
        // Example: with a 3-second deadline and the stop still running, the host is poisoned with
        // "exceeded 3s". The caller gets the poisoned exception while the stop keeps running on
        // the owner thread.
        var completed = await Task.WhenAny(stop, _delay(deadline)).ConfigureAwait(false);
        if (!ReferenceEquals(completed, stop))
        {
            var message = $"managed audio stop exceeded {deadline.TotalSeconds:F0}s ({reason})";
            Poison(message);
            // This observes the abandoned task so a later failure is not left unobserved.
            _ = ObserveLateWorkAsync(stop);
            throw new ManagedAudioGraphPoisonedException(message);
        }
        try
        {
            await stop.ConfigureAwait(false);
        }
        catch (Exception error) when (error is not ManagedAudioGraphPoisonedException)
        {
            var message = "managed audio stop failed (" + reason + "): " + error.Message;
            Poison(message);
            throw new ManagedAudioGraphPoisonedException(message, error);
        }
    }

    private async Task<T> InvokeWithDeadlineAsync<T>(
        Func<T> action, string reason, TimeSpan deadline)
    {
        // No token is passed, so a timeout does not stop the action, and the action keeps the
        // owner thread busy.
        var work = InvokeAsync(action);
        var completed = await Task.WhenAny(work, _delay(deadline)).ConfigureAwait(false);
        if (!ReferenceEquals(completed, work))
        {
            var message = $"managed audio operation exceeded {deadline.TotalSeconds:F0}s ({reason})";
            Poison(message);
            _ = ObserveLateWorkAsync(work);
            throw new ManagedAudioGraphPoisonedException(message);
        }
        return await work.ConfigureAwait(false);
    }

    private static async Task ObserveLateWorkAsync(Task work)
    {
        try { await work.ConfigureAwait(false); }
        catch { }
    }

    private Exception? CreateUnavailableException()
    {
        if (IsPoisoned)
        {
            return new ManagedAudioGraphPoisonedException(
                PoisonReason ?? "managed audio graph host is poisoned");
        }
        if (Volatile.Read(ref _disposeStarted) != 0 || _queue.IsAddingCompleted)
        {
            return new ObjectDisposedException(nameof(ManagedAudioGraphHost));
        }
        return null;
    }

    private void Run()
    {
        // This is written from the owner thread itself, so IsOwnerThread is true only inside
        // queued work.
        Volatile.Write(ref _ownerThreadId, Environment.CurrentManagedThreadId);
        try
        {
            // The consuming enumeration blocks until an item arrives. It ends once adding is
            // completed and the queue is empty.
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                // Items dequeued after Poison fail instead of running.
                if (IsPoisoned)
                {
                    work.Fail(new ManagedAudioGraphPoisonedException(
                        PoisonReason ?? "managed audio graph host is poisoned"));
                    continue;
                }
                work.Execute();
            }
        }
        catch (Exception error)
        {
            Poison("managed audio owner thread failed: " + error.Message);
        }
        finally
        {
            Volatile.Write(ref _ownerThreadId, 0);
            _completion.TrySetResult();
        }
    }

    private sealed class WorkItem<T> : IWorkItem
    {
        private readonly Func<T> _action;
        private readonly CancellationToken _cancellationToken;
        private readonly TaskCompletionSource<T> _completion = new(
            TaskCreationOptions.RunContinuationsAsynchronously);
        public WorkItem(Func<T> action, CancellationToken cancellationToken)
        {
            _action = action;
            _cancellationToken = cancellationToken;
        }
        public Task<T> Completion => _completion.Task;
        public void Execute()
        {
            // An item already failed by Poison is skipped.
            if (_completion.Task.IsCompleted)
            {
                return;
            }
            // Cancellation is checked only when the owner thread reaches the item. A token
            // cancelled while the item waits in the queue completes the task only at that point.
            if (_cancellationToken.IsCancellationRequested)
            {
                _completion.TrySetCanceled(_cancellationToken);
                return;
            }
            try
            {
                _completion.TrySetResult(_action());
            }
            catch (OperationCanceledException) when (_cancellationToken.IsCancellationRequested)
            {
                _completion.TrySetCanceled(_cancellationToken);
            }
            catch (Exception error)
            {
                _completion.TrySetException(error);
            }
        }
        /// <summary>
        /// TrySetException makes failing an already completed item do nothing.
        /// </summary>
        public void Fail(Exception error) => _completion.TrySetException(error);
    }

    private interface IWorkItem
    {
        void Execute();
        void Fail(Exception error);
    }
}

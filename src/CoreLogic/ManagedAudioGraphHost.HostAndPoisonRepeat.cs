using System.Collections.Concurrent;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Owns one COM-capable worker thread for the NAudio managed graph.
///
/// WasapiCapture, WasapiOut, VolumeSampleProvider, EqualizerSampleProvider, and
/// BufferedWaveProvider assume that construction, property writes, notifications,
/// and Stop/Dispose do not race. Running the whole graph on one owner thread turns
/// that invisible external contract into an explicit in-process invariant.
/// </summary>
public sealed class ManagedAudioGraphHost : IAsyncDisposable
{
    public static readonly TimeSpan DefaultStopDeadline = TimeSpan.FromSeconds(3);
    public static readonly TimeSpan DefaultInvokeDeadline = TimeSpan.FromSeconds(3);

    private readonly BlockingCollection<IWorkItem> _queue = new();
    private readonly Thread _thread;
    /// <summary>
    /// RunContinuationsAsynchronously keeps awaiting code off the owner thread, which must stay
    /// free for the next queued item.
    /// </summary>
    private readonly TaskCompletionSource _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly TaskCompletionSource _poisonedCompletion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly object _stopGate = new();
    private readonly Action<string>? _onPoison;
    private readonly Func<TimeSpan, Task> _delay;
    private Task _stopFlight = Task.CompletedTask;
    private int _ownerThreadId;
    private int _poisoned;
    private int _disposeStarted;
    private string? _poisonReason;

    /// <param name="delay">
    /// Negative-control seam for deterministic deadline tests. Production
    /// uses <see cref="Task.Delay(TimeSpan)"/>; the same Task.WhenAny
    /// mechanism protects read/start as well as stop.
    /// </param>
    public ManagedAudioGraphHost(
        string threadName = "Pririlia Managed Audio MTA",
        Action<string>? onPoison = null,
        Func<TimeSpan, Task>? delay = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(threadName);
        _onPoison = onPoison;
        _delay = delay ?? Task.Delay;
        _thread = new Thread(Run)
        {
            IsBackground = true,
            Name = threadName,
        };
        if (OperatingSystem.IsWindows())
            _thread.SetApartmentState(ApartmentState.MTA);
        _thread.Start();
    }

    /// <summary>
    /// Before Run starts or after it exits the id is 0, so this is false on every thread.
    /// </summary>
    public bool IsOwnerThread => Environment.CurrentManagedThreadId == Volatile.Read(ref _ownerThreadId);
    public bool IsPoisoned => Volatile.Read(ref _poisoned) != 0;
    public string? PoisonReason => Volatile.Read(ref _poisonReason);

    public Task InvokeAsync(Action action, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(action);
        return InvokeAsync(() =>
        {
            action();
            return true;
        }, cancellationToken);
    }

    public Task<T> InvokeAsync<T>(Func<T> action, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(action);
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled<T>(cancellationToken);
        if (CreateUnavailableException() is { } unavailable)
            return Task.FromException<T>(unavailable);

        var item = new WorkItem<T>(action, cancellationToken);
        try
        {
            // TryAdd can lose a race with CompleteAdding from Poison or DisposeAsync, which may
            // return false or throw; both cases fail the item instead of leaving its task pending
            // forever.
            if (!_queue.TryAdd(item))
                item.Fail(CreateUnavailableException() ?? new ObjectDisposedException(nameof(ManagedAudioGraphHost)));
        }
        catch (InvalidOperationException)
        {
            item.Fail(CreateUnavailableException() ?? new ObjectDisposedException(nameof(ManagedAudioGraphHost)));
        }
        return item.Completion;
    }

    /// <summary>
    /// Deadline-bounded owner invocation for public audio I/O. It uses the
    /// same Task.WhenAny/observer shape as stop. The work item has no
    /// cancellation token because CAS/read/decode may have reached a native
    /// boundary; when the deadline wins, the graph is poisoned and the late
    /// owner-thread completion is observed passively.
    /// </summary>
    public Task<T> InvokeAsync<T>(
        Func<T> action,
        string reason,
        TimeSpan deadline)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(reason);
        if (deadline <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(deadline));
        return InvokeWithDeadlineAsync(action, reason, deadline);
    }

    public Task StopAsync(string reason, Action stopAndDispose) =>
        StopAsync(reason, stopAndDispose, DefaultStopDeadline);

    public Task StopAsync(string reason, Action stopAndDispose, TimeSpan deadline)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(reason);
        ArgumentNullException.ThrowIfNull(stopAndDispose);
        if (deadline <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(deadline));

        lock (_stopGate)
        {
            // Concurrent stops share the one in-flight attempt, so stopAndDispose runs at most
            // once at a time; once it completes, a later call starts a new attempt.
            if (!_stopFlight.IsCompleted)
                return _stopFlight;
            _stopFlight = StopCoreAsync(reason, stopAndDispose, deadline);
            return _stopFlight;
        }
    }

    public bool Poison(string reason)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(reason);
        // Only the first caller poisons; later calls return false and keep the first reason.
        if (Interlocked.CompareExchange(ref _poisoned, 1, 0) != 0)
            return false;

        Volatile.Write(ref _poisonReason, reason);
        _poisonedCompletion.TrySetResult();
        // Completing adding before draining means no new item can slip in after the drain; every
        // pending item fails with the same poison reason.
        _queue.CompleteAdding();
        var failure = new ManagedAudioGraphPoisonedException(reason);
        while (_queue.TryTake(out var pending))
            pending.Fail(failure);

        try { _onPoison?.Invoke(reason); }
        catch
        {
            // Poison is the last safe action already taken; observer order must
            // not decide whether the primary deadline failure is surfaced.
        }
        return true;
    }

    public async ValueTask DisposeAsync()
    {
        var ownsDispose = Interlocked.Exchange(ref _disposeStarted, 1) == 0;
        if (ownsDispose)
            _queue.CompleteAdding();

        // A hung native/MTA call must not turn DisposeAsync into an app-level
        // hang. The abandoned owner will be unreachable afterward; callers
        // still do not treat the primary stop as successful.
        if (IsPoisoned)
            return;
        // Waits for either the owner thread to finish or a poison from another path, so a hung
        // item that later gets poisoned releases dispose.
        await Task.WhenAny(_completion.Task, _poisonedCompletion.Task).ConfigureAwait(false);
        if (IsPoisoned)
            return;

        // Reached only when not poisoned, so the owner thread has drained and exited and the queue
        // can be disposed without racing the consumer.
        await _completion.Task.ConfigureAwait(false);
        if (ownsDispose)
            _queue.Dispose();
    }

    private async Task StopCoreAsync(string reason, Action stopAndDispose, TimeSpan deadline)
    {
        var stop = InvokeAsync(() =>
        {
            try { stopAndDispose(); }
            catch (Exception ex)
            {
                var message = $"managed audio stop failed ({reason}): {ex.Message}";
                Poison(message);
                // Throwing the poisoned type lets the outer catch filter skip re-poisoning and
                // re-wrapping.
                throw new ManagedAudioGraphPoisonedException(message, ex);
            }
        });

        // If the delay finishes first the stop work is still queued or running on the owner
        // thread; the host is poisoned rather than waiting, so callers never block past the
        // deadline.
        if (await Task.WhenAny(stop, _delay(deadline)).ConfigureAwait(false) != stop)
        {
            var message = $"managed audio stop exceeded {deadline.TotalSeconds:F0}s ({reason})";
            Poison(message);
            // The stale task is still awaited so a late native exception is observed and never
            // surfaces as an unobserved task exception.
            _ = ObserveLateWorkAsync(stop);
            throw new ManagedAudioGraphPoisonedException(message);
        }

        try { await stop.ConfigureAwait(false); }
        catch (Exception ex) when (ex is not ManagedAudioGraphPoisonedException)
        {
            var message = $"managed audio stop failed ({reason}): {ex.Message}";
            Poison(message);
            throw new ManagedAudioGraphPoisonedException(message, ex);
        }
    }

    /// <summary>
    /// Bound read/start owner-thread work without allowing a late success to
    /// reconstruct that work. After the deadline wins, poison wins too; a
    /// poisoned waveIn/waveOut can never advertise itself as running. Dispose is
    /// separately bounded/observed by the caller because Stop may require the
    /// stale owner to close native handles.
    /// </summary>
    private async Task<T> InvokeWithDeadlineAsync<T>(
        Func<T> action,
        string reason,
        TimeSpan deadline)
    {
        var work = InvokeAsync(action);
        // Same deadline shape as stop: when the delay wins, the work is abandoned and the graph
        // poisoned, so a late success cannot bring it back.
        if (await Task.WhenAny(work, _delay(deadline)).ConfigureAwait(false) != work)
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
        catch
        {
            // Already poisoned; the primary user-visible failure is the
            // deadline, not the stale operation's eventual native exception.
        }
    }

    private Exception? CreateUnavailableException()
    {
        if (IsPoisoned)
            return new ManagedAudioGraphPoisonedException(PoisonReason ?? "managed audio graph host is poisoned");
        if (Volatile.Read(ref _disposeStarted) != 0 || _queue.IsAddingCompleted)
            return new ObjectDisposedException(nameof(ManagedAudioGraphHost));
        return null;
    }

    private void Run()
    {
        // Published before the loop so IsOwnerThread is true for every queued action; reset to 0
        // on exit so no thread matches afterward.
        Volatile.Write(ref _ownerThreadId, Environment.CurrentManagedThreadId);
        try
        {
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                // Items already taken by the consumer enumerable after poison still fail instead
                // of running on a graph that is no longer trusted.
                if (IsPoisoned)
                {
                    item.Fail(new ManagedAudioGraphPoisonedException(PoisonReason ?? "managed audio graph host is poisoned"));
                    continue;
                }
                item.Execute();
            }
        }
        catch (Exception ex)
        {
            Poison($"managed audio owner thread failed: {ex.Message}");
        }
        finally
        {
            Volatile.Write(ref _ownerThreadId, 0);
            _completion.TrySetResult();
        }
    }

    private interface IWorkItem
    {
        void Execute();
        void Fail(Exception error);
    }

    private sealed class WorkItem<T> : IWorkItem
    {
        private readonly Func<T> _action;
        private readonly CancellationToken _cancellationToken;
        private readonly TaskCompletionSource<T> _completion;

        public WorkItem(Func<T> action, CancellationToken cancellationToken)
        {
            _action = action;
            _cancellationToken = cancellationToken;
            _completion = new TaskCompletionSource<T>(
                TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public Task<T> Completion => _completion.Task;

        public void Execute()
        {
            // An item failed by Poison before the owner reached it is not run.
            if (_completion.Task.IsCompleted)
                return;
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
            catch (Exception ex)
            {
                _completion.TrySetException(ex);
            }
        }

        public void Fail(Exception error) => _completion.TrySetException(error);
    }
}

public sealed class ManagedAudioGraphPoisonedException : NativeRestartRequiredException
{
    public ManagedAudioGraphPoisonedException(string reason)
        : base(reason)
    {
    }

    public ManagedAudioGraphPoisonedException(string reason, Exception innerException)
        : base(reason, innerException)
    {
    }
}

/*
 * Coordinates replay stop requests through a generation counter and one stop task shared by
 * concurrent stoppers, with all state read and written under one lock. RequestStop bumps the
 * generation. It reuses a stop that is still running or has succeeded; otherwise it creates a
 * TaskCompletionSource that the caller must complete, as flagged by StartsCleanup.
 * TryResumeAfterSuccessfulStop succeeds only if the generation is unchanged, and clears the stop
 * only when it is that same task and it succeeded.
 */
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

internal readonly record struct ReplayStopFlightRequest(
    long Generation,
    Task StopTask,
    TaskCompletionSource? Completion)
{
    internal bool StartsCleanup => Completion is not null;
}

internal sealed class ReplayStopFlightGate
{
    private readonly object _gate = new();
    private Task? _stopTask;
    private long _generation;

    internal (long Generation, Task? PriorStop) CaptureStart()
    {
        lock (_gate)
        {
            return (_generation, _stopTask);
        }
    }

    internal bool IsCurrent(long generation)
    {
        lock (_gate)
        {
            return generation == _generation;
        }
    }

    internal bool TryRunIfCurrent(long generation, System.Func<bool> action)
    {
        lock (_gate)
        {
            // action runs under the lock and only when the generation matches, so no RequestStop
            // can slip in while it runs.
            return generation == _generation && action();
        }
    }

    internal bool TryResumeAfterSuccessfulStop(long generation, Task priorStop)
    {
        lock (_gate)
        {
            if (generation != _generation)
            {
                return false;
            }
            // Waiters must never clear a newer Stop that arrived while actual
            // play was quiescing, and a faulted/canceled controller task remains
            // a restart barrier until a newer teardown is requested.
            if (ReferenceEquals(_stopTask, priorStop)
                && priorStop.IsCompletedSuccessfully)
            {
                _stopTask = null;
            }
            return true;
        }
    }

    internal ReplayStopFlightRequest RequestStop()
    {
        lock (_gate)
        {
            var generation = ++_generation;
            // A second RequestStop while the first is still running gets the next generation, the
            // same task and a null Completion, so only the first caller completes it; a faulted or
            // canceled stop is replaced.
            if (_stopTask is { IsCompleted: false } or { IsCompletedSuccessfully: true })
            {
                return new ReplayStopFlightRequest(generation, _stopTask, null);
            }
            var completion = new TaskCompletionSource(
                TaskCreationOptions.RunContinuationsAsynchronously);
            _stopTask = completion.Task;
            return new ReplayStopFlightRequest(generation, completion.Task, completion);
        }
    }

    internal bool HasUnresolvedStop
    {
        get
        {
            lock (_gate)
            {
                // True while a stop is running, faulted or canceled; false when there is no stop
                // or it succeeded.
                return _stopTask is { IsCompletedSuccessfully: false };
            }
        }
    }
}

/*
 * Uses a generation counter and one shared stop task, both guarded by a single lock, to order
 * replay stops and restarts. Each RequestStop advances the generation and either shares an
 * unfinished or succeeded stop or issues a fresh completion for its caller to finish.
 * TryResumeAfterSuccessfulStop fails if a newer stop has arrived since the generation was
 * captured.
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

    internal (long Generation, Task? StopTask) CaptureStart()
    {
        lock (_gate) return (_generation, _stopTask);
    }

    internal bool IsCurrent(long generation)
    {
        lock (_gate) return generation == _generation;
    }

    internal bool TryRunIfCurrent(long generation, Func<bool> action)
    {
        lock (_gate)
        {
            if (generation != _generation) return false;
            // The action runs while the lock is held, so a RequestStop cannot advance the
            // generation between the check and the action.
            return action();
        }
    }

    internal bool TryResumeAfterSuccessfulStop(long generation, Task priorStop)
    {
        lock (_gate)
        {
            // A return of true with the stop kept means the generation still matches but the
            // awaited stop either failed or was replaced by the same-generation task.
            if (generation != _generation) return false;

            // Only release the stop this caller awaited, and only once it succeeded.
            if (ReferenceEquals(_stopTask, priorStop) && priorStop.IsCompletedSuccessfully)
                _stopTask = null;
            return true;
        }
    }

    internal ReplayStopFlightRequest RequestStop()
    {
        lock (_gate)
        {
            var generation = ++_generation;
            // With no stop, or one that faulted or was canceled, a new completion is issued and
            // Completion is non-null only for this caller.
            if (_stopTask is not null && (!_stopTask.IsCompleted || _stopTask.IsCompletedSuccessfully))
                return new ReplayStopFlightRequest(generation, _stopTask, null);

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
                var stopTask = _stopTask;
                // A faulted or canceled stop still counts as unresolved until a later RequestStop
                // replaces it.
                return stopTask is not null && !stopTask.IsCompletedSuccessfully;
            }
        }
    }
}

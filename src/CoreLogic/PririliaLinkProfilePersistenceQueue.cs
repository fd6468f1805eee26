using System;
using System.Linq;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Snapshot of a drain: AcceptedWrites is the count admitted before acceptance closed, while the
/// completed and failed counts are read when the result is built.
/// </summary>
internal readonly record struct PririliaLinkProfilePersistenceDrainResult(
    PririliaLinkProfilePersistenceDrainOutcome Outcome,
    long AcceptedWrites,
    long CompletedWrites,
    long FailedWrites)
{
    /// <summary>
    /// Only a clean drain counts; TimedOut and Failed both report false even if some writes landed.
    /// </summary>
    internal bool DidPersistAll => Outcome == PririliaLinkProfilePersistenceDrainOutcome.Succeeded;
}

internal readonly record struct PririliaLinkCredentialLoadFence(
    long LoadGeneration,
    long RouteRevision,
    long CredentialRevision);

internal static class PririliaLinkCredentialLoadApplyPolicy
{
    /// <summary>
    /// A load result may be applied only while nothing has moved since it started; generation 0 is
    /// never issued, so a default fence is always rejected.
    /// </summary>
    internal static bool CanApply(
        PririliaLinkCredentialLoadFence expected,
        bool isClosed,
        long currentLoadGeneration,
        long currentRouteRevision,
        long currentCredentialRevision) => !isClosed &&
        expected.LoadGeneration > 0 &&
        expected.LoadGeneration == currentLoadGeneration &&
        expected.RouteRevision == currentRouteRevision &&
        expected.CredentialRevision == currentCredentialRevision;
}

// Protected profile commits are enqueued atomically with their accepted/closed
// lifecycle decision. Their durable operations therefore enter this queue in
// lifecycle order. DrainAsync closes future acceptance and returns only after
// the already-admitted tail has completed (or the bounded timeout expires).
internal sealed class PririliaLinkProfilePersistenceQueue
{
    private readonly object _gate = new();
    private bool _accepting = true;
    private long _lastAcceptedGeneration;
    private long _acceptedWrites;
    private long _completedWrites;
    private long _failedWrites;
    private Task _tail = Task.CompletedTask;

    internal Func<Task>? ExecutionBarrierForTesting { get; set; }

    /// <summary>
    /// Generations must strictly increase: a duplicate or older generation, or any call after
    /// DrainAsync, yields a completed false task without running persist.
    /// </summary>
    internal Task<bool> Enqueue(long commitGeneration, Func<bool> persist)
    {
        ArgumentNullException.ThrowIfNull(persist);
        lock (_gate)
        {
            if (!_accepting || commitGeneration <= _lastAcceptedGeneration)
                return Task.FromResult(false);
            _lastAcceptedGeneration = commitGeneration;
            _acceptedWrites++;
            var completion = new TaskCompletionSource<bool>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            // Each write chains onto the previous tail, so persist calls run one at a time in
            // generation order.
            _tail = RunAfterAsync(_tail, persist, completion);
            return completion.Task;
        }
    }

    // Lifecycle decisions use _gate as the ordering boundary. We do not hold
    // it across the wait so new profile commits observe the closed boundary
    // without participating in a blocking UI-thread deadlock.
    internal async Task<PririliaLinkProfilePersistenceDrainResult> DrainAsync(TimeSpan timeout)
    {
        // A zero or negative timeout is rejected rather than treated as an immediate check.
        if (timeout <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(timeout));

        Task tailAtBoundary;
        long acceptedAtBoundary;
        lock (_gate)
        {
            // Closing acceptance and capturing the tail under one lock fixes exactly which writes
            // this drain waits for.
            _accepting = false;
            tailAtBoundary = _tail;
            acceptedAtBoundary = _acceptedWrites;
        }

        try
        {
            // WaitAsync abandons only the wait; the tail keeps running and may still complete
            // writes after a timeout.
            await tailAtBoundary.WaitAsync(timeout).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            lock (_gate)
            {
                return new PririliaLinkProfilePersistenceDrainResult(
                    PririliaLinkProfilePersistenceDrainOutcome.TimedOut,
                    acceptedAtBoundary,
                    _completedWrites,
                    _failedWrites);
            }
        }
        catch
        {
            lock (_gate)
            {
                return new PririliaLinkProfilePersistenceDrainResult(
                    PririliaLinkProfilePersistenceDrainOutcome.Failed,
                    acceptedAtBoundary,
                    _completedWrites,
                    Math.Max(1, _failedWrites));
            }
        }

        lock (_gate)
        {
            // With writes 5 accepted, 5 completed and 0 failed the drain succeeds; 5 completed
            // with 1 failed reports Failed.
            var completed = _completedWrites == acceptedAtBoundary && _failedWrites == 0;
            return new PririliaLinkProfilePersistenceDrainResult(
                completed
                    ? PririliaLinkProfilePersistenceDrainOutcome.Succeeded
                    : PririliaLinkProfilePersistenceDrainOutcome.Failed,
                acceptedAtBoundary,
                _completedWrites,
                _failedWrites);
        }
    }

    private async Task RunAfterAsync(
        Task predecessor,
        Func<bool> persist,
        TaskCompletionSource<bool> completion)
    {
        try
        {
            // Observe every prior status without allowing its failure to jump
            // ahead of or disturb the caller's independent completion.
            await predecessor.ConfigureAwait(false);
        }
        catch
        {
            // The predecessor's caller owns its outcome.  Drain bookkeeping has
            // already counted that outcome before this task started.
        }

        var succeeded = false;
        try
        {
            var barrier = ExecutionBarrierForTesting;
            if (barrier is not null)
                await barrier().ConfigureAwait(false);
            // Task.Run keeps a synchronous persist off the calling thread; an exception is counted
            // as a failed write.
            succeeded = await Task.Run(persist).ConfigureAwait(false);
        }
        catch
        {
            succeeded = false;
        }

        lock (_gate)
        {
            _completedWrites++;
            if (!succeeded)
                _failedWrites++;
        }
        // The counters are updated before the caller's task completes, so a drain that wakes on
        // this tail sees the write counted.
        completion.TrySetResult(succeeded);
    }
}

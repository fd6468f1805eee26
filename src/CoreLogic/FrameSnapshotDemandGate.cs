/*
 * Coordinates a single pending frame-snapshot demand between callers who wait for it and a worker
 * who fulfils it. Request either joins the demand for the same capture session, adding a waiter,
 * or replaces it and fails the old task. The worker calls TryClaim, then Complete on success or
 * Retry on failure, and Release withdraws one waiter. All state sits in _pending, is changed only
 * under _sync, and its tasks are completed after the lock is left. Every path that drops a demand
 * completes its task, with true only from Complete.
 */
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

internal readonly record struct FrameSnapshotRequest(
    long RequestId,
    CaptureSessionSnapshot CaptureSession,
    Task<bool> Completion);

internal sealed class FrameSnapshotDemandGate
{
    // Bounds how often one request may be claimed before it is failed.
    private const int MaxClaimAttempts = 3;

    private readonly object _sync = new();
    private long _nextRequestId;
    private PendingDemand? _pending;

    internal FrameSnapshotRequest Request(CaptureSessionSnapshot captureSession)
    {
        // A session with generation 0 or below never creates demand. The caller gets an already
        // failed task and request id 0, which no pending demand can match because ids start at 1.
        if (captureSession.Generation <= 0) {
            return new FrameSnapshotRequest(
                RequestId: 0,
                captureSession,
                Task.FromResult(false));
        }

        // A request for another capture session supersedes the pending one;
        // its waiters are failed outside the lock.
        TaskCompletionSource<bool>? oldCompletion = null;
        FrameSnapshotRequest request;
        lock (_sync)
        {
            PendingDemand? current = _pending;
            // Joining shares the existing id and task, and the demand is then dropped by Release
            // only after every waiter has released it.
            if (current is not null && current.CaptureSession == captureSession) {
                current.WaiterCount++;
                return new FrameSnapshotRequest(
                    current.RequestId,
                    current.CaptureSession,
                    current.Completion.Task);
            }
            oldCompletion = _pending?.Completion;

            var completion = new TaskCompletionSource<bool>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            // Ids are pre-incremented, so a request from a replaced demand no longer matches the
            // new one in Release, Retry or Complete.
            _pending = new PendingDemand(
                ++_nextRequestId,
                captureSession,
                completion);
            request = new FrameSnapshotRequest(
                _pending.RequestId,
                _pending.CaptureSession,
                completion.Task);
        }

        oldCompletion?.TrySetResult(false);
        return request;
    }

    internal void Release(FrameSnapshotRequest request)
    {
        // Only the final waiter may discard demand. Publish its failure outside
        // the lock because continuations must not run under `_sync`.
        TaskCompletionSource<bool>? completion = null;
        lock (_sync)
        {
            PendingDemand? pending = _pending;
            // A Release for a demand that was replaced, completed or invalidated is ignored, so a
            // late caller cannot drop a newer demand.
            if (pending is null || pending.RequestId != request.RequestId ||
                pending.CaptureSession != request.CaptureSession)
            {
                return;
            }

            pending.WaiterCount--;
            // Example: two joined callers give WaiterCount 2. The first Release leaves 1, and the
            // second drops the demand and fails its task even if it is claimed, after which the
            // worker's Complete or Retry returns false.
            if (pending.WaiterCount <= 0) {
                completion = pending.Completion;
                _pending = null;
            }
        }
        completion?.TrySetResult(false);
    }

    internal bool TryClaim(
        CaptureSessionSnapshot captureSession,
        out FrameSnapshotClaim claim)
    {
        lock (_sync)
        {
            PendingDemand? pending = _pending;
            // Only one claim can be held at a time, and a claimed demand is not handed out again
            // until Retry clears Claimed.
            if (pending is null || pending.Claimed ||
                pending.CaptureSession != captureSession)
            {
                claim = default;
                return false;
            }

            pending.Claimed = true;
            // Attempts count claims, so with MaxClaimAttempts at 3, the Retry after the third
            // claim fails the request.
            pending.ClaimAttempts++;
            claim = new FrameSnapshotClaim(
                pending.RequestId,
                pending.CaptureSession);
            return true;
        }
    }

    internal bool Retry(FrameSnapshotClaim claim)
    {
        // A retry applies only to the current claim and never reopens a
        // completed request.
        TaskCompletionSource<bool>? completion = null;
        lock (_sync)
        {
            if (!MatchesClaim(_pending, claim)) {
                return false;
            }

            // Once the claim attempts are used up the request is failed;
            // otherwise it becomes claimable again.
            if (_pending!.ClaimAttempts >= MaxClaimAttempts) {
                completion = _pending.Completion;
                _pending = null;
            } else {
                _pending.Claimed = false;
            }
        }

        completion?.TrySetResult(false);
        // Returns true when the demand is open for another claim, and false when it was failed or
        // the claim no longer matched.
        return completion is null;
    }

    internal bool Complete(FrameSnapshotClaim claim)
    {
        TaskCompletionSource<bool> completion;
        lock (_sync)
        {
            if (!MatchesClaim(_pending, claim)) {
                return false;
            }

            completion = _pending!.Completion;
            _pending = null;
        }
        completion.TrySetResult(true);
        return true;
    }

    /// <summary>
    /// Drops the pending demand whether claimed or not and fails all its waiters. With nothing
    /// pending, it does nothing.
    /// </summary>
    internal void Invalidate()
    {
        TaskCompletionSource<bool>? completion;
        lock (_sync)
        {
            completion = _pending?.Completion;
            _pending = null;
        }
        completion?.TrySetResult(false);
    }

    private static bool MatchesClaim(PendingDemand? pending, FrameSnapshotClaim claim)
    {
        return pending is not null && pending.Claimed &&
            pending.RequestId == claim.RequestId &&
            pending.CaptureSession == claim.CaptureSession;
    }

    /// <summary>
    /// The creating caller counts as the first waiter, and the mutable members of this class are
    /// changed only while _sync is held.
    /// </summary>
    private sealed class PendingDemand
    {
        public PendingDemand(
            long requestId,
            CaptureSessionSnapshot captureSession,
            TaskCompletionSource<bool> completion)
        {
            RequestId = requestId;
            CaptureSession = captureSession;
            Completion = completion;
            WaiterCount = 1;
        }

        internal long RequestId { get; }
        internal CaptureSessionSnapshot CaptureSession { get; }
        internal TaskCompletionSource<bool> Completion { get; }
        internal bool Claimed { get; set; }
        internal int ClaimAttempts { get; set; }
        internal int WaiterCount { get; set; }
    }
}

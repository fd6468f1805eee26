/*
 * Drives the stateful gates around native capture through exact sequences. The audio recovery gate
 * goes through accept, busy, backoff, retry limit and re-arm using a fixed clock, and the
 * start-failure check is given literal HRESULTs. The start fence drops a result once a stop
 * invalidates it, and the stop coordinator folds a second request into a stop already running.
 */
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Capture;

// Recovery gating and the ordering of native start and stop that CaptureService relies on.
public sealed class CaptureRecoveryAndLifecycleTests
{
    /// <summary>
    /// A fixed instant; each later time comes from the gate's own NextAllowedAt, so the backoff is
    /// checked without the wall clock.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

    [Fact]
    public void AudioRecovery_IsSingleFlightBackedOffAndBoundedPerSession()
    {
        var gate = new AudioRecoveryGate();
        // Opens session 7 for device "card"; the leases below are tied to that pair.
        gate.BeginSession(7, "card");

        var first = gate.TryBegin(7, "card", Now);
        Assert.True(first.IsAccepted);
        // A second begin before the first completes is refused as busy, even at the same instant.
        Assert.Equal("single_flight_busy", gate.TryBegin(7, "card", Now).Reason);
        // A lease of another session or device is never current.
        Assert.False(gate.IsCurrent(8, "card", first.OperationId));
        Assert.False(gate.IsCurrent(7, "other", first.OperationId));

        gate.Complete(7, "card", first.OperationId);
        // After completion, one second later is still inside the backoff.
        Assert.Equal("exponential_backoff", gate.TryBegin(7, "card", Now.AddSeconds(1)).Reason);

        // Retrying exactly at NextAllowedAt is accepted. Three accepted attempts are allowed, and
        // the fourth is refused with the per-session limit.
        var second = gate.TryBegin(7, "card", first.NextAllowedAt);
        Assert.True(second.IsAccepted);
        gate.Complete(7, "card", second.OperationId);
        var third = gate.TryBegin(7, "card", second.NextAllowedAt);
        Assert.True(third.IsAccepted);
        gate.Complete(7, "card", third.OperationId);
        Assert.Equal("silent_session_retry_limit", gate.TryBegin(7, "card", third.NextAllowedAt).Reason);

        // Audio energy proves the session alive again and re-arms recovery.
        gate.ObserveEnergy(7, "card");
        // After energy is observed, the same instant that just hit the limit is accepted.
        Assert.True(gate.TryBegin(7, "card", third.NextAllowedAt).IsAccepted);
    }

    [Fact]
    public void NativeStartRetry_OnlyForTransientHresults()
    {
        // Two codes count as transient. A different failure code and zero (success) do not, so
        // only those failures are retried.
        Assert.True(NativeCaptureRecoveryPolicy.IsTransientStartFailure(unchecked((int)0x80070057)));
        Assert.True(NativeCaptureRecoveryPolicy.IsTransientStartFailure(unchecked((int)0xC00D3704)));
        Assert.False(NativeCaptureRecoveryPolicy.IsTransientStartFailure(unchecked((int)0x80070005)));
        Assert.False(NativeCaptureRecoveryPolicy.IsTransientStartFailure(0));
    }

    [Fact]
    public void NativeStart_SupersededByStopPublishesNothing()
    {
        var fence = new NativeStartGenerationFence();
        var lease = fence.Begin();
        Assert.True(fence.IsStartInFlight);

        var published = false;
        // TryPublish runs the callback and returns true only while the lease has not been
        // invalidated.
        Assert.True(fence.TryPublish(lease, () => published = true));
        Assert.True(published);

        // A stop invalidates the running start: its late result must not be published.
        var invalidation = fence.Invalidate();
        Assert.True(invalidation.HadInFlightStart);
        published = false;
        Assert.False(fence.TryPublish(lease, () => published = true));
        Assert.False(published);

        // Complete still clears the in-flight flag for a lease that was invalidated.
        fence.Complete(lease);
        Assert.False(fence.IsStartInFlight);
    }

    [Fact]
    public async Task NativeStop_ARequestDuringAStopJoinsIt()
    {
        var coordinator = new NativeStopCoordinator();
        // Holds the first stop action blocked, so the second request arrives while that stop is
        // still running.
        using var release = new ManualResetEventSlim();
        var stops = 0;

        var first = coordinator.Request(() => { Interlocked.Increment(ref stops); release.Wait(); });
        // This action is never run: the joined request shares the first one's generation and
        // completion, so the stop count stays at 1.
        var joined = coordinator.Request(() => Interlocked.Increment(ref stops));

        Assert.True(first.StartedNew);
        Assert.False(joined.StartedNew);
        Assert.Equal(first.Generation, joined.Generation);
        Assert.Same(first.Completion, joined.Completion);
        Assert.True(coordinator.IsStopInProgress);

        release.Set();
        await joined.Completion;
        Assert.Equal(1, stops);

        // Once idle, the next stop is a new one.
        var next = coordinator.Request(() => Interlocked.Increment(ref stops));
        await next.Completion;
        Assert.True(next.StartedNew);
        // A new stop after idle moves the generation up by exactly one.
        Assert.Equal(first.Generation + 1, next.Generation);
        Assert.Equal(2, stops);
    }
}

namespace SelvoNor.CoreLogic;

public static class NativeStartAdmissionPolicy
{
    /// <summary>
    /// Native work entered before JS only has to finish native teardown. JS, cursor, audio and
    /// the readiness sound may still be stopping; a managed start should therefore wait for the
    /// smaller completion handle it returned instead of any process-wide idle barrier.
    /// </summary>
    public static Task WaitForPreStartTeardownAsync(
        Task teardownCompletion,
        bool nativeTeardownRequested)
    {
        ArgumentNullException.ThrowIfNull(teardownCompletion);
        // When native teardown was requested, the caller does not wait on the broader teardown
        // task at all.
        return nativeTeardownRequested ? Task.CompletedTask : teardownCompletion;
    }

    /// <summary>
    /// Even a completed native stop is not admission. Startup interleaves
    /// bounded, cancellation-observing phases and this method is deliberately
    /// placed at the final frame-source commit boundary before that switch.
    /// </summary>
    public static async Task<NativeStartPath> SelectAsync(
        NativeStopCoordinator stopCoordinator,
        bool nativeEligible,
        TimeSpan nativeStopDeadline)
    {
        ArgumentNullException.ThrowIfNull(stopCoordinator);

        // An ineligible source never waits on the stop coordinator.
        if (!nativeEligible)
            return NativeStartPath.SoftwareFallback;

        // A stop that misses the deadline or ends in a fault both fall back to software.
        return await stopCoordinator.WaitForIdleAsync(nativeStopDeadline).ConfigureAwait(false)
            ? NativeStartPath.NativeCore
            : NativeStartPath.SoftwareFallback;
    }
}

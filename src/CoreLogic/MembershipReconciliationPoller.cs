using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Waits for the delivery side of an already-started purchase without starting concurrent
/// entitlement refreshes. The caller owns login identity and delivery mechanisms; this type
/// owns only the polling order and cancellation checks.
/// </summary>
public static class MembershipReconciliationPoller
{
    public static async Task<MembershipReconciliationResult> RunAsync(
        Func<bool> isCurrentLogin,
        IReadOnlyList<Func<Task>> refreshSteps,
        Func<bool> hasPro,
        CancellationToken cancellationToken = default,
        Func<TimeSpan, CancellationToken, Task>? delayAsync = null)
    {
        ArgumentNullException.ThrowIfNull(isCurrentLogin);
        ArgumentNullException.ThrowIfNull(refreshSteps);
        ArgumentNullException.ThrowIfNull(hasPro);
        // Delay is injectable so tests can drive the schedule without real time.
        delayAsync ??= Task.Delay;

        // Checked after every await because either cancellation or a login switch makes further
        // refreshes apply to the wrong account.
        bool Active() => !cancellationToken.IsCancellationRequested && isCurrentLogin();

        try
        {
            // The immediate cycle verifies a login handoff or desktop return before any polling
            // delay. The fixed one-second first polling interval therefore remains unchanged.
            int[] delaysSeconds = [0, 1, 2, 4, 8];
            // Worst case is 0+1+2+4+8 = 15 seconds of delay, plus the refresh time of five cycles,
            // before returning Pending.
            foreach (int delaySeconds in delaysSeconds)
            {
                if (!Active())
                {
                    return MembershipReconciliationResult.Interrupted;
                }
                if (delaySeconds > 0)
                {
                    await delayAsync(TimeSpan.FromSeconds(delaySeconds), cancellationToken);
                }
                if (!Active())
                {
                    return MembershipReconciliationResult.Interrupted;
                }

                // Refreshes run one after another, never concurrently, and the loop stops as soon
                // as the login changes mid-cycle.
                foreach (Func<Task> refresh in refreshSteps)
                {
                    await refresh();
                    if (!Active())
                    {
                        return MembershipReconciliationResult.Interrupted;
                    }
                }
                // Verified is decided only after all refresh steps of a cycle complete.
                if (hasPro())
                {
                    return MembershipReconciliationResult.Verified;
                }
            }
            return MembershipReconciliationResult.Pending;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return MembershipReconciliationResult.Interrupted;
        }
    }
}

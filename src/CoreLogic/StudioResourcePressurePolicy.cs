/*
 * Narrows a global resource pressure signal to the replay owner and runs a lock-free state machine
 * that authorizes and hands off a pressure-triggered replay stop. A caller arms it with
 * RequestStop, polls TryBeginStop with the current replay flags until it claims the stop, then
 * reports CompleteStop or FailStop; a failure leaves the gate active and flags a restart.
 */
namespace SelvoNor.CoreLogic;

/// <summary>Scopes the module-global pressure signal to the replay owner.</summary>
internal static class StudioResourcePressurePolicy
{
    /// <summary>
    /// Tuple patterns are tried in order, so the two false checks win over any signal; a pause
    /// signal while highlights are inactive falls through to None.
    /// </summary>
    internal static StudioResourcePressureAction Resolve(
        StudioResourcePressureAction signal,
        bool directorMode,
        bool replayOwnedOrStarting,
        bool automaticHighlightsActive) => (
        directorMode,
        replayOwnedOrStarting,
        signal,
        automaticHighlightsActive) switch
        {
            (false, _, _, _) => StudioResourcePressureAction.None,
            (_, false, _, _) => StudioResourcePressureAction.None,
            (_, _, StudioResourcePressureAction.PauseAutomaticHighlights, true) =>
                StudioResourcePressureAction.PauseAutomaticHighlights,
            (_, _, StudioResourcePressureAction.StopReplayAfterCurrentSave, _) =>
                StudioResourcePressureAction.StopReplayAfterCurrentSave,
            _ => StudioResourcePressureAction.None,
        };
}

/// <summary>Atomic host side of pressure-stop authorization and shutdown handoff.</summary>
internal sealed class StudioReplayPressureGate
{
    private const int Idle = 0;
    private const int Pending = 1;
    private const int Stopping = 2;
    private const int CleanupFailed = 3;
    private int _state;

    internal bool IsActive => Volatile.Read(in _state) != Idle;

    /// <summary>Only successful global resource cleanup clears a terminal unknown state.</summary>
    internal bool RequiresRestart => Volatile.Read(in _state) == CleanupFailed;

    /// <summary>
    /// Only the Idle-to-Pending move succeeds; a second request while any stop is underway returns
    /// false.
    /// </summary>
    internal bool RequestStop() =>
        Interlocked.CompareExchange(ref _state, Pending, Idle) == Idle;

    internal bool TryBeginStop(
        bool replayActive,
        bool replayStarting,
        bool saveInFlight,
        bool otherReplayOperationInFlight)
    {
        // No replay running or starting means there is nothing to stop, so a Pending request drops
        // back to Idle; Stopping and CleanupFailed are left as they are.
        if (!replayActive && !replayStarting)
        {
            Interlocked.CompareExchange(ref _state, Idle, Pending);
            return false;
        }
        if (!replayActive || saveInFlight || otherReplayOperationInFlight)
        {
            return false;
        }
        // Only one caller can see Pending here, so only one caller claims the stop.
        return Interlocked.CompareExchange(ref _state, Stopping, Pending) == Pending;
    }

    internal void CompleteStop() => Interlocked.Exchange(ref _state, Idle);

    /// <summary>Keeps pressure authorization alive until an unknown shutdown compensates.</summary>
    internal void FailStop() => Interlocked.Exchange(ref _state, CleanupFailed);
}

/*
 * Maps a module-wide resource pressure signal to an action only for the replay owner in director
 * mode, and tracks a pressure-driven replay stop as a small state machine updated with interlocked
 * operations. RequestStop arms the gate, TryBeginStop claims the stop once replay can be stopped,
 * and CompleteStop or FailStop ends it.
 */
namespace SelvoNor.CoreLogic;

internal static class StudioResourcePressurePolicy
{
    /// <summary>
    /// Outside director mode, or with no replay owned or starting, every signal yields None; a
    /// pause passes through only while automatic highlights run.
    /// </summary>
    internal static StudioResourcePressureAction Resolve(
        StudioResourcePressureAction signal,
        bool directorMode,
        bool replayOwnedOrStarting,
        bool automaticHighlightsActive) =>
        !directorMode || !replayOwnedOrStarting ? StudioResourcePressureAction.None :
            signal switch
            {
                StudioResourcePressureAction.PauseAutomaticHighlights when automaticHighlightsActive =>
                    StudioResourcePressureAction.PauseAutomaticHighlights,
                StudioResourcePressureAction.StopReplayAfterCurrentSave =>
                    StudioResourcePressureAction.StopReplayAfterCurrentSave,
                _ => StudioResourcePressureAction.None,
            };
}

internal sealed class StudioReplayPressureGate
{
    private const int Idle = 0, Pending = 1, Stopping = 2, CleanupFailed = 3;
    private int _state;
    internal bool IsActive => Volatile.Read(ref _state) != Idle;
    internal bool RequiresRestart => Volatile.Read(ref _state) == CleanupFailed;

    internal bool RequestStop() => Interlocked.CompareExchange(ref _state, Pending, Idle) == Idle;

    internal bool TryBeginStop(
        bool replayActive,
        bool replayStarting,
        bool saveInFlight,
        bool otherReplayOperationInFlight)
    {
        if (!replayActive && !replayStarting)
        {
            Interlocked.CompareExchange(ref _state, Idle, Pending);
            return false;
        }
        // A still-starting replay, an in-flight save or another replay operation defers the stop
        // but keeps Pending, so a later call can retry.
        if (!replayActive || saveInFlight || otherReplayOperationInFlight) return false;
        return Interlocked.CompareExchange(ref _state, Stopping, Pending) == Pending;
    }

    internal void CompleteStop() => Interlocked.Exchange(ref _state, Idle);
    internal void FailStop() => Interlocked.Exchange(ref _state, CleanupFailed);
}

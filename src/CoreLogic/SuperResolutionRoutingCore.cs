/*
 * Per-source super-resolution output state, and whether frame generation is active, off, not
 * needed or paused.
 */
namespace SelvoNor.CoreLogic;

public enum SourceOutputState
{
    NoSignal,
    Passthrough,
    HoldOriginal,
    YieldToStyle,
    BudgetPaused,
    Starting,
    Running
}

public enum SourceOutputFrameGen
{
    Off,
    Active,
    NotNeeded,
    PausedForCompare
}

/*
 * Output slots whose lifetimes are tracked, and the terminal state each slot can reach.
 */
namespace SelvoNor.CoreLogic;

internal enum StudioOutputLifetimeSlot
{
    Recording,
    Live,
    Replay,
    VirtualCamera
}

internal enum StudioOutputTerminalState
{
    Stopped,
    Saved,
    Faulted
}

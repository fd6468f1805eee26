/*
 * Health states reported for a studio output, from idle through flowing to faulted.
 */
namespace SelvoNor.CoreLogic;

public enum StudioOutputHealthState
{
    Idle,
    Unverified,
    Warming,
    Flowing,
    Degraded,
    Stalled,
    Hidden,
    Unavailable,
    Faulted
}

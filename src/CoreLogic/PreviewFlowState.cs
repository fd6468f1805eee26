/*
 * States of preview frame flow: idle, warming up, flowing, stalled or occluded.
 */
namespace SelvoNor.CoreLogic;

public enum PreviewFlowState
{
    Idle,
    WarmingUp,
    Flowing,
    Stalled,
    Occluded
}

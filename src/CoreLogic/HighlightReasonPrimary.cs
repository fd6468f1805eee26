/*
 * Twelve primary highlight reasons numbered from zero; a default value reads as Manual.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightReasonPrimary
{
    Manual,
    TextEvidence,
    AudioVisualSync,
    AudioSpike,
    MotionSpike,
    SustainedAction,
    BossDefeat,
    ClutchComeback,
    MultiKill,
    VictoryBanner,
    CrowdHype,
    EpicScenery
}

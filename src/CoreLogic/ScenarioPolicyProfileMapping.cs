/*
 * Carries one immutable bundle of integer mode selections, float strengths and a millisecond frame
 * budget.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// As a positional record, two instances are equal only when all thirteen values match.
/// </summary>
public sealed record ScenarioPolicyProfileMapping(
    int Preset,
    int ResolutionMode,
    int DualPassMode,
    int HdrInputMode,
    int AaPlacement,
    int FrameGenMode,
    float CleanDenoise,
    float CleanDeband,
    float DetailSharpness,
    float DetailAntiRinging,
    float HudTextProtection,
    float SkinProtection,
    double FrameBudgetMs)
{
}

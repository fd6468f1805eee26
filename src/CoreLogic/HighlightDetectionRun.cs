/*
 * Four detection run choices numbered from zero; a default value is None.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightDetectionRun
{
    None,
    Stop,
    ShadowOnly,
    Full
}

/*
 * Two clip kinds; Auto is zero, so a default value is Auto.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightClipKind
{
    Auto,
    Manual
}

/*
 * Five live save routes numbered from zero; a default value is None.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightLiveSaveRoute
{
    None,
    SaveNow,
    SaveAndRegister,
    DeferToPostSession,
    DeferToRolling
}

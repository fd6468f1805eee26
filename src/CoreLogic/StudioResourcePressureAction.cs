/*
 * Actions the studio takes under resource pressure, such as pausing automatic highlights.
 */
namespace SelvoNor.CoreLogic;

internal enum StudioResourcePressureAction
{
    None,
    PauseAutomaticHighlights,
    StopReplayAfterCurrentSave
}

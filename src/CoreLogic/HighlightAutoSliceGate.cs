/*
 * Four auto-slice gate outcomes numbered from zero; a default value is WaitSource.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightAutoSliceGate
{
    WaitSource,
    StillWaiting,
    Slice,
    Skip
}

/*
 * Exposes the candidate index as SelectedIndex or DeferredIndex depending on Kind; for any other
 * kind, both are null.
 */
namespace SelvoNor.CoreLogic;

public readonly record struct CaptureCardPromptSelection(
    CaptureCardPromptSelectionKind Kind,
    int? CandidateIndex,
    int PhysicalCardCount)
{
    public int? SelectedIndex => Kind == CaptureCardPromptSelectionKind.Selected ? CandidateIndex : null;
    public int? DeferredIndex => Kind == CaptureCardPromptSelectionKind.Usb2OnlyDeferred ? CandidateIndex : null;
}

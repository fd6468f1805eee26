namespace SelvoNor.CoreLogic;

/// <summary>
/// The selection a capture start publishes for: an explicit user selection or an automatic
/// pick, each tied to the selection generation current when it was made.
/// </summary>
public readonly record struct CaptureSelectionPublicationIntent(bool IsExplicit, long SelectionGeneration)
{
    public static CaptureSelectionPublicationIntent Explicit(long generation) => new(true, generation);

    public static CaptureSelectionPublicationIntent Automatic(long generation) => new(false, generation);
}

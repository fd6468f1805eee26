/*
 * Reports whether an inbox clip is ready, has no source, or has lost its source.
 */
namespace SelvoNor.CoreLogic
{
    public enum HighlightV21InboxClipStatus
    {
        Ready,
        NoSource,
        SourceMissing
    }
}

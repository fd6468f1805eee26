/*
 * Whether the studio preview shows draft content, applied content, or is unknown.
 */
namespace SelvoNor.CoreLogic;

public enum StudioPreviewContent
{
    Unknown,
    Draft,
    Applied
}

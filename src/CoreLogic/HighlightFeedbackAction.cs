/*
 * Six feedback actions numbered from zero; a default value reads as Kept.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightFeedbackAction
{
    Kept,
    Deleted,
    SessionIgnored,
    ReelExported,
    GifExported,
    PresetChanged
}

/*
 * Six feedback categories numbered from zero; Victory is the default, Other last.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightFeedbackCategory
{
    Victory,
    Combat,
    Achievement,
    Clutch,
    Manual,
    Other
}

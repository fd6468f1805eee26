/*
 * Two feedback aspects; Landscape16x9 is zero and so the default value.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightFeedbackAspect
{
    Landscape16x9,
    Portrait9x16
}

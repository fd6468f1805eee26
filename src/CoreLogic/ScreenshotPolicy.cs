/*
 * Route a screenshot follows: raw, enhanced or processed.
 */
namespace SelvoNor.CoreLogic;

public enum ScreenshotRoute
{
    Raw,
    Enhanced,
    Processed
}

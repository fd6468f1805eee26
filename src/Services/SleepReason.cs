/*
 * Enumerates sleep reasons: none, no frame arriving, or a black frame.
 */
namespace SelvoNor.Services;

public enum SleepReason
{
    None,
    NoFrame,
    BlackFrame
}

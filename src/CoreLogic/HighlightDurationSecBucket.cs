/*
 * Six duration buckets in ascending order, Lt10 first and Gt60 last.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightDurationSecBucket
{
    Lt10,
    S10To20,
    S20To35,
    S35To45,
    S45To60,
    Gt60
}

namespace SelvoNor.CoreLogic;

/// <summary>
/// Score buckets, named after their bounds: B0_25_0_35 holds scores from 0.25 up to 0.35.
/// </summary>
public enum HighlightScoreBucket
{
    B0_0_0_25,
    B0_25_0_35,
    B0_35_0_50,
    B0_50_0_75,
    B0_75_1_00
}

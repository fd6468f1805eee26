/*
 * Holds counts of feedback events and derives three ratios from them, each null when its
 * denominator is zero or negative.
 */
namespace SelvoNor.CoreLogic;

public sealed record HighlightFeedbackRetentionSummary(
    int TotalEvents,
    int KeptCount,
    int DeletedCount,
    int AutoKeptCount,
    int AutoDeletedCount,
    int SessionIgnoredCount,
    int ReelExportedCount,
    int GifExportedCount,
    int PresetChangedCount)
{
    public double? ClipRetentionRate
    {
        get
        {
            var denominator = KeptCount + DeletedCount;
            // Example: 3 kept and 1 deleted gives 0.75; the double cast prevents integer division
            // yielding 0.
            return denominator <= 0 ? null : (double)KeptCount / denominator;
        }
    }

    public double? AutoClipRetentionRate
    {
        get
        {
            var denominator = AutoKeptCount + AutoDeletedCount;
            return denominator <= 0 ? null : (double)AutoKeptCount / denominator;
        }
    }

    public double? DeletionRate
    {
        get
        {
            var denominator = KeptCount + DeletedCount;
            // Same denominator as ClipRetentionRate, so the two non-null rates sum to 1.
            return denominator <= 0 ? null : (double)DeletedCount / denominator;
        }
    }
}

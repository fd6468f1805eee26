namespace SelvoNor.CoreLogic;

/// <summary>
/// Retention limits for unkept library items: a maximum age in days and a byte budget.
/// </summary>
public sealed record HighlightLibraryPolicy(string Version, double UnkeptMaxAgeDays, long UnkeptBudgetBytes)
{
    /// <summary>
    /// 10,737,418,240 bytes is 10 GiB.
    /// </summary>
    public static HighlightLibraryPolicy Default { get; } = new("hl-library-1", 30.0, 10_737_418_240L);

    /// <summary>
    /// The age must be finite and between 1 and 3650 days, and the budget must be at least
    /// 268,435,456 bytes (256 MiB).
    /// </summary>
    public bool IsWithinSafeBounds =>
        double.IsFinite(UnkeptMaxAgeDays)
        && UnkeptMaxAgeDays is >= 1.0 and <= 3650.0
        && UnkeptBudgetBytes >= 268_435_456L;
}

public sealed record HighlightLibraryItem(string Id, long Bytes, double AgeDays, bool Kept);

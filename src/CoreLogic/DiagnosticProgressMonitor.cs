/*
 * Tracks one counter across calls to Observe and labels each reading as progress, no_progress or
 * unknown. A delta is computed only when the reading comes from the same generation as the
 * baseline, the count did not go down, and 1 to 15 seconds have passed. Readings less than a
 * second apart reuse the last sample instead of replacing the baseline. DescribeAudio combines
 * such a state with an audio level into a coarser label.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// One progress sample: the counter delta over the measured window and its classification.
/// </summary>
public readonly record struct DiagnosticProgress(
    long? Delta,
    long? WindowMs,
    string State,
    long? SampleAgeMs = null);

/// <summary>
/// Samples a monotonically increasing counter and reports whether it advanced.
/// </summary>
public sealed class DiagnosticProgressMonitor
{
    private const long MinimumWindowMs = 1000;
    private const long MaximumWindowMs = 15000;

    /// <summary>
    /// Baseline from the last reading that was not reused; now must come from the same millisecond
    /// clock as earlier calls.
    /// </summary>
    private long? _count;
    private long _generation;
    private long _at;
    private DiagnosticProgress _lastSample = new(null, null, "unknown");

    public DiagnosticProgress Observe(long generation, long? count, long now)
    {
        long elapsed = now - _at;
        bool comparable = _count.HasValue && count.HasValue && generation == _generation && count.Value >= _count.Value;
        // Too soon to judge, so the baseline is kept and short gaps build up into a full window.
        // SampleAgeMs then reports the time since the baseline, for example 400 ms.
        if (comparable && elapsed >= 0 && elapsed < MinimumWindowMs)
        {
            return _lastSample with { SampleAgeMs = _lastSample.Delta.HasValue ? elapsed : null };
        }

        // For example, a count of 100 at 0 ms and 130 at 2000 ms gives delta 30, WindowMs 2000 and
        // progress. A gap over 15 s, a generation change, a counter drop or a missing count yields
        // unknown but still moves the baseline to this reading.
        bool windowed = comparable && elapsed >= MinimumWindowMs && elapsed <= MaximumWindowMs;
        long? delta = windowed ? count - _count : null;
        _generation = generation;
        _count = count;
        _at = now;
        string state = delta.HasValue
            ? (delta.Value > 0 ? "progress" : "no_progress")
            : "unknown";
        _lastSample = new DiagnosticProgress(
            delta,
            windowed ? elapsed : null,
            state,
            windowed ? 0 : null);
        return _lastSample;
    }

    public static string DescribeAudio(string? progress, double? level)
    {
        return progress switch
        {
            "no_progress" => "no_callbacks_in_window",
            "progress" when !level.HasValue || !double.IsFinite(level.Value) => "callbacks_level_unknown",
            "progress" when level.Value <= 0.001 => "callbacks_with_zero_or_low_level",
            "progress" => "callbacks_with_signal",
            _ => "unknown"
        };
    }
}

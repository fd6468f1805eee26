/*
 * Keeps restarts from looping. Evaluate counts the distinct recent restart timestamps and
 * suppresses once maxRestarts of them fall inside the window. Record prunes the same way, appends
 * now and returns a sorted list, which the caller persists and passes back.
 */
namespace SelvoNor.CoreLogic;

public static class RestartLoopBudget
{
    public static readonly TimeSpan DefaultWindow = TimeSpan.FromMinutes(10);
    public const int DefaultMaxRestarts = 3;

    /// <summary>
    /// Each timestamp represents a delayed restart that was actually scheduled.
    /// Duplicate timestamps are counted once.
    /// </summary>
    public static RestartAdmission Evaluate(
        IReadOnlyList<long> previousRestartUnixSeconds,
        long nowUnixSeconds,
        int maxRestarts = DefaultMaxRestarts,
        TimeSpan? window = null)
    {
        // A limit of zero or below is rejected with an exception instead of being evaluated.
        if (maxRestarts <= 0) throw new ArgumentOutOfRangeException(nameof(maxRestarts));
        var recent = Recent(previousRestartUnixSeconds, nowUnixSeconds, window);
        // Example with the defaults: restarts at now-100 and now-200 give a count of two, so
        // Allow; a third restart inside 600 seconds gives SuppressLoop.
        return recent.Count >= maxRestarts
            ? RestartAdmission.SuppressLoop
            : RestartAdmission.Allow;
    }

    public static IReadOnlyList<long> Record(
        IReadOnlyList<long> previousRestartUnixSeconds,
        long nowUnixSeconds,
        TimeSpan? window = null)
    {
        var recent = Recent(previousRestartUnixSeconds, nowUnixSeconds, window);
        recent.Add(nowUnixSeconds);
        recent.Sort();
        return recent;
    }

    private static List<long> Recent(IReadOnlyList<long>? previous, long nowUnixSeconds, TimeSpan? window)
    {
        var effectiveWindow = (long)Math.Max(0, (window ?? DefaultWindow).TotalSeconds);
        var result = new List<long>();
        if (previous is null) return result;

        foreach (var value in previous)
        {
            // Zero, negative and future timestamps are ignored.
            if (value <= 0 || value > nowUnixSeconds) continue;
            var age = nowUnixSeconds - value;
            // An age equal to the window already counts as expired.
            if (age >= effectiveWindow || result.Contains(value)) continue;
            result.Add(value);
        }
        result.Sort();
        return result;
    }
}

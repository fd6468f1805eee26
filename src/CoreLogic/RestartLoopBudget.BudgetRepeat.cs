/*
 * Limits restarts. Recent keeps the distinct positive timestamps that are no later than now and
 * younger than the window. Evaluate allows a restart while fewer than maxRestarts of those remain,
 * and Record returns that pruned list plus now, sorted, for the caller to store and pass back next
 * time.
 */
namespace SelvoNor.CoreLogic;

public static class RestartLoopBudget
{
    public const int DefaultMaxRestarts = 3;
    public static readonly TimeSpan DefaultWindow = TimeSpan.FromMinutes(10);

    public static RestartAdmission Evaluate(
        IReadOnlyList<long> previousRestartUnixSeconds,
        long nowUnixSeconds,
        int maxRestarts = DefaultMaxRestarts,
        TimeSpan? window = null) =>
        maxRestarts <= 0
            ? throw new ArgumentOutOfRangeException(nameof(maxRestarts))
            : Recent(previousRestartUnixSeconds, nowUnixSeconds, window).Count < maxRestarts
                ? RestartAdmission.Allow
                : RestartAdmission.SuppressLoop;

    public static IReadOnlyList<long> Record(
        IReadOnlyList<long> previousRestartUnixSeconds,
        long nowUnixSeconds,
        TimeSpan? window = null)
    {
        var retained = Recent(previousRestartUnixSeconds, nowUnixSeconds, window);
        // Future-dated or duplicate values never consume or permanently occupy the bounded ledger.
        retained.Add(nowUnixSeconds);
        retained.Sort();
        return retained;
    }

    private static List<long> Recent(
        IReadOnlyList<long>? previous,
        long nowUnixSeconds,
        TimeSpan? window)
    {
        // A negative window clamps to zero, which makes every timestamp expired, so Evaluate then
        // always allows.
        var span = (long)Math.Max(0d, (window ?? DefaultWindow).TotalSeconds);
        var retained = new List<long>();
        if (previous is null) return retained;
        foreach (var value in previous)
        {
            // Example with the default 600 seconds and now at 1000: 400 is dropped because its age
            // is exactly 600, while 401 is kept.
            if (value <= 0 || value > nowUnixSeconds || nowUnixSeconds - value >= span || retained.Contains(value)) continue;
            retained.Add(value);
        }
        retained.Sort();
        return retained;
    }
}

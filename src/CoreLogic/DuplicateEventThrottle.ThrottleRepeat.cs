/*
 * Records the last time each fingerprint was let through and answers whether a new occurrence may
 * be reported. One lock covers the check and the update, so concurrent callers cannot both pass. A
 * refused repeat leaves its stamp unchanged, so the window counts from the last report, not the
 * last attempt.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Thread-safe fingerprint throttle for recurring runtime diagnostics.
/// </summary>
public sealed class DuplicateEventThrottle
{
    private readonly TimeSpan _minimumInterval;
    private readonly object _gate = new();
    private readonly Dictionary<string, DateTimeOffset> _lastReported =
        new(StringComparer.Ordinal);

    public DuplicateEventThrottle(TimeSpan minimumInterval)
    {
        if (minimumInterval <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(minimumInterval));
        _minimumInterval = minimumInterval;
    }

    public bool ShouldReport(string fingerprint, DateTimeOffset now)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fingerprint);

        lock (_gate)
        {
            // If now is earlier than the stored stamp, the now >= lastReported test fails, so the
            // event is reported and the stamp resets.
            if (_lastReported.TryGetValue(fingerprint, out var lastReported)
                && now >= lastReported
                && now - lastReported < _minimumInterval)
            {
                return false;
            }

            _lastReported[fingerprint] = now;
            if (_lastReported.Count > 64)
            {
                var staleBefore = now - _minimumInterval;
                foreach (var stale in _lastReported
                    .Where(pair => pair.Value < staleBefore)
                    .Select(pair => pair.Key)
                    .ToArray())
                {
                    _lastReported.Remove(stale);
                }
            }

            return true;
        }
    }
}

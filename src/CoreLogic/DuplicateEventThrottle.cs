/*
 * Lets each ordinal-compared fingerprint through at most once per minimum interval, keeping the
 * last reported time in a lock-guarded dictionary. The caller passes in the clock value, so the
 * result depends only on the timestamps given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Suppresses repeats of the same event fingerprint within a minimum interval.
/// </summary>
public sealed class DuplicateEventThrottle
{
    private const int PruneThreshold = 64;

    private readonly TimeSpan _minimumInterval;
    private readonly object _gate = new();
    private readonly Dictionary<string, DateTimeOffset> _lastReported = new(StringComparer.Ordinal);

    public DuplicateEventThrottle(TimeSpan minimumInterval)
    {
        if (minimumInterval <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(minimumInterval));
        }

        _minimumInterval = minimumInterval;
    }

    public bool ShouldReport(string fingerprint, DateTimeOffset now)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fingerprint);
        lock (_gate)
        {
            if (_lastReported.TryGetValue(fingerprint, out DateTimeOffset last) && now >= last && now - last < _minimumInterval)
            {
                return false;
            }

            _lastReported[fingerprint] = now;
            // Pruning starts only above 64 keys and drops stamps older than one interval. With a
            // 10s interval at now=100s, stamps before 90s go and the rest stay, so the map can
            // still hold more than 64.
            if (_lastReported.Count > PruneThreshold)
            {
                DateTimeOffset staleBefore = now - _minimumInterval;
                // ToArray copies the keys first, because removing from a Dictionary while
                // enumerating it throws.
                foreach (string staleKey in _lastReported
                    .Where(pair => pair.Value < staleBefore)
                    .Select(pair => pair.Key)
                    .ToArray())
                {
                    _lastReported.Remove(staleKey);
                }
            }

            return true;
        }
    }
}

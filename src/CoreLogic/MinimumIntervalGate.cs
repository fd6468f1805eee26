using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Thread-safe pacing gate for expensive or rate-limited work.
/// The caller injects time, so UI microsecond timestamps, server milliseconds,
/// and simulated clocks all use the same policy without producing invalid spans.
/// </summary>
public sealed class MinimumIntervalGate
{
    private readonly object _sync = new object();
    /// <summary>
    /// MinValue marks "never admitted", so the first call always succeeds.
    /// </summary>
    private DateTimeOffset _lastAdmission = DateTimeOffset.MinValue;

    public MinimumIntervalGate(TimeSpan minimumInterval)
    {
        if (minimumInterval <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(minimumInterval));
        }
        MinimumInterval = minimumInterval;
    }

    public TimeSpan MinimumInterval { get; }

    /// <summary>
    /// Admits the caller only when at least <see cref="MinimumInterval"/> has elapsed.
    /// Equality is admitted deliberately, matching "10 seconds" support copy.
    /// </summary>
    public bool TryAcquire(DateTimeOffset now)
    {
        lock (_sync)
        {
            // A clock that goes backwards (now earlier than the last admission) is admitted and
            // resets the baseline instead of blocking until the old time returns.
            if (_lastAdmission != DateTimeOffset.MinValue &&
                now >= _lastAdmission &&
                now - _lastAdmission < MinimumInterval)
            {
                return false;
            }
            _lastAdmission = now;
            return true;
        }
    }

    public void Reset()
    {
        lock (_sync)
        {
            _lastAdmission = DateTimeOffset.MinValue;
        }
    }
}

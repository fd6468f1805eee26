/*
 * Gates audio recovery attempts for one capture session, identified by a generation number and an
 * exact device key. BeginSession resets the gate. TryBegin grants at most one in-flight lease, and
 * at most three per session, each followed by a doubling backoff. Complete or CancelInFlight frees
 * the slot, and ObserveEnergy clears the attempt count and backoff. One lock guards all state.
 */
using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Reason is "accepted" or a rejection tag; rejected leases carry OperationId 0.
/// </summary>
public readonly record struct AudioRecoveryLease(
    bool IsAccepted,
    string Reason,
    int Attempt,
    long OperationId,
    DateTimeOffset NextAllowedAt);

public sealed class AudioRecoveryGate
{
    public const int MaxAttemptsPerSilentSession = 3;

    private readonly object _gate = new();
    private static readonly TimeSpan BaseBackoff = TimeSpan.FromSeconds(30);

    private long _generation;
    private string? _deviceKey;
    private int _attempts;
    private DateTimeOffset _nextAllowedAt = DateTimeOffset.MinValue;
    /// <summary>
    /// Not reset by BeginSession, so ids keep rising across sessions and a lease from an earlier
    /// session can never equal a later in-flight id; 0 means none in flight.
    /// </summary>
    private long _nextOperationId;
    private long _inFlightOperationId;

    public void BeginSession(long generation, string exactDeviceKey)
    {
        lock (_gate)
        {
            _generation = generation;
            _deviceKey = exactDeviceKey;
            _attempts = 0;
            _inFlightOperationId = 0;
            _nextAllowedAt = DateTimeOffset.MinValue;
        }
    }

    public AudioRecoveryLease TryBegin(
        long generation,
        string exactDeviceKey,
        DateTimeOffset now)
    {
        lock (_gate)
        {
            // Check order fixes which reason is reported: stale session, then busy, then retry
            // limit, then backoff.
            if (!MatchesExactSession(generation, exactDeviceKey))
                return Rejected("stale_or_unresolved_session", now);
            if (_inFlightOperationId != 0)
                return Rejected("single_flight_busy", now);
            if (_attempts >= MaxAttemptsPerSilentSession)
                return Rejected("silent_session_retry_limit", now);
            // A backoff rejection reports when the next attempt may start instead of the current
            // time.
            if (now < _nextAllowedAt)
                return Rejected("exponential_backoff", _nextAllowedAt);

            _attempts++;
            var operationId = ++_nextOperationId;
            _inFlightOperationId = operationId;
            // Backoff is measured from acceptance and doubles per attempt: attempts 1, 2 and 3 set
            // 30, 60 and 120 seconds.
            _nextAllowedAt = now + TimeSpan.FromTicks(
                BaseBackoff.Ticks * (1L << (_attempts - 1)));
            return new AudioRecoveryLease(
                true,
                "accepted",
                _attempts,
                operationId,
                _nextAllowedAt);
        }
    }

    public bool IsCurrent(long generation, string exactDeviceKey, long operationId)
    {
        lock (_gate)
        {
            // Zero never counts as current, so ids from rejected leases always fail.
            return MatchesExactSession(generation, exactDeviceKey) &&
                   operationId != 0 &&
                   operationId == _inFlightOperationId;
        }
    }

    public void Complete(long generation, string exactDeviceKey, long operationId)
    {
        lock (_gate)
        {
            // A late Complete from a superseded operation does not clear a newer in-flight id.
            if (MatchesExactSession(generation, exactDeviceKey) &&
                operationId == _inFlightOperationId)
            {
                _inFlightOperationId = 0;
            }
        }
    }

    public void ObserveEnergy(long generation, string exactDeviceKey)
    {
        lock (_gate)
        {
            if (!MatchesExactSession(generation, exactDeviceKey))
                return;

            // Resets retry budget and backoff but leaves any in-flight operation alone.
            _attempts = 0;
            _nextAllowedAt = DateTimeOffset.MinValue;
        }
    }

    public void CancelInFlight(long generation, string exactDeviceKey)
    {
        lock (_gate)
        {
            // Compares generation and key directly, without the blank-key check.
            if (generation == _generation &&
                string.Equals(exactDeviceKey, _deviceKey, StringComparison.Ordinal))
            {
                _inFlightOperationId = 0;
            }
        }
    }

    private bool MatchesExactSession(long generation, string exactDeviceKey)
    {
        // A blank key never matches, even against a session begun with that same key, so such a
        // session gets no leases.
        return generation == _generation &&
               !string.IsNullOrWhiteSpace(exactDeviceKey) &&
               string.Equals(exactDeviceKey, _deviceKey, StringComparison.Ordinal);
    }

    private AudioRecoveryLease Rejected(string reason, DateTimeOffset nextAllowedAt)
    {
        return new AudioRecoveryLease(false, reason, _attempts, 0, nextAllowedAt);
    }
}

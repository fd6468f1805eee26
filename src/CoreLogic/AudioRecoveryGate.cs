/*
 * Limits audio recovery for a capture session keyed by generation and exact device key. Only one
 * recovery may run at a time, up to three attempts per session, spaced by a 30-second backoff that
 * doubles after each accepted attempt. Callers take a lease with TryBegin, check IsCurrent while
 * working, and release with Complete; CancelInFlight drops the slot, and ObserveEnergy restores
 * the attempt budget. Every member takes the same lock.
 */
using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// OperationId is nonzero only on accepted leases, and NextAllowedAt tells when another attempt may
/// be tried.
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
    private static readonly TimeSpan BaseBackoff = TimeSpan.FromSeconds(30);
    private readonly object _gate = new();

    private long _generation;
    private string? _deviceKey;
    private int _attempts;
    /// <summary>
    /// Survives BeginSession, so operation ids stay unique across sessions; 0 is reserved for "no
    /// operation".
    /// </summary>
    private long _nextOperationId;
    private long _inFlightOperationId;
    private DateTimeOffset _nextAllowedAt = DateTimeOffset.MinValue;

    public void BeginSession(long generation, string? exactDeviceKey)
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
        string? exactDeviceKey,
        DateTimeOffset now)
    {
        lock (_gate)
        {
            // Rejections are checked in a fixed order: session mismatch, busy, retry limit,
            // backoff.
            if (!MatchesExactSession(generation, exactDeviceKey))
            {
                return Rejected("stale_or_unresolved_session", now);
            }

            if (_inFlightOperationId != 0)
            {
                return Rejected("single_flight_busy", now);
            }

            if (_attempts >= MaxAttemptsPerSilentSession)
            {
                return Rejected("silent_session_retry_limit", now);
            }

            // Unlike the other rejections, this one returns the backoff deadline so the caller
            // knows when to retry.
            if (now < _nextAllowedAt)
            {
                return Rejected("exponential_backoff", _nextAllowedAt);
            }

            _attempts++;
            var operationId = ++_nextOperationId;
            _inFlightOperationId = operationId;
            // Shifting by attempts-1 doubles the delay: 30 s after the first accepted attempt, 60
            // s after the second, 120 s after the third.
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

    public bool IsCurrent(long generation, string? exactDeviceKey, long operationId)
    {
        lock (_gate)
        {
            // A zero id never matches, so a rejected lease is never current.
            return MatchesExactSession(generation, exactDeviceKey)
                && operationId != 0
                && operationId == _inFlightOperationId;
        }
    }

    public void Complete(long generation, string? exactDeviceKey, long operationId)
    {
        lock (_gate)
        {
            // Only the matching operation releases the slot; a stale id leaves the current one
            // running.
            if (MatchesExactSession(generation, exactDeviceKey)
                && operationId == _inFlightOperationId)
            {
                _inFlightOperationId = 0;
            }
        }
    }

    public void ObserveEnergy(long generation, string? exactDeviceKey)
    {
        lock (_gate)
        {
            if (!MatchesExactSession(generation, exactDeviceKey))
            {
                return;
            }

            // In-flight state is kept, so a running recovery still has to complete or be
            // cancelled.
            _attempts = 0;
            _nextAllowedAt = DateTimeOffset.MinValue;
        }
    }

    public void CancelInFlight(long generation, string? exactDeviceKey)
    {
        lock (_gate)
        {
            // Matches without rejecting blank keys; a null key equals a stored null key here.
            if (generation == _generation
                && string.Equals(exactDeviceKey, _deviceKey, StringComparison.Ordinal))
            {
                _inFlightOperationId = 0;
            }
        }
    }

    private bool MatchesExactSession(long generation, string? exactDeviceKey)
    {
        // Null or whitespace keys fail, so a session begun without a key can never grant a lease.
        return generation == _generation
            && !string.IsNullOrWhiteSpace(exactDeviceKey)
            && string.Equals(exactDeviceKey, _deviceKey, StringComparison.Ordinal);
    }

    private AudioRecoveryLease Rejected(string reason, DateTimeOffset nextAllowedAt)
    {
        // The current attempt count is reported even on rejection, alongside operation id 0.
        return new AudioRecoveryLease(
            false,
            reason,
            _attempts,
            0,
            nextAllowedAt);
    }
}

using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Tracks automatic recovery attempts within one lifecycle context.
/// Each startup, card binding, or capture activation should use a fresh instance.
/// </summary>
public sealed class CaptureAutoRecoveryCycle
{
    private readonly object _gate = new();
    /// <summary>
    /// Identities match case-insensitively, so "ABC" and "abc" count as one failed device.
    /// </summary>
    private readonly HashSet<string> _failedIdentities = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Failures only build up until Reset; a device recorded once stays blocked for the rest of
    /// this cycle.
    /// </summary>
    public void RecordFailure(string identity)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(identity);
        lock (_gate) _failedIdentities.Add(identity);
    }

    public bool CanAttempt(string identity)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(identity);
        lock (_gate) return !_failedIdentities.Contains(identity);
    }

    public void Reset()
    {
        lock (_gate) _failedIdentities.Clear();
    }
}

/*
 * Remembers, under one lock, which identities failed during the current recovery cycle so that
 * they are not attempted again until Reset clears the set.
 */
using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Tracks every identity that failed during the current automatic recovery cycle,
/// compared case-insensitively.
/// </summary>
public sealed class CaptureAutoRecoveryCycle
{
    private readonly object _gate = new();
    private readonly HashSet<string> _failedIdentities =
        new(StringComparer.OrdinalIgnoreCase);

    public void RecordFailure(string identity)
    {
        // A null, empty or whitespace identity throws ArgumentException; recording a duplicate
        // changes nothing.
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

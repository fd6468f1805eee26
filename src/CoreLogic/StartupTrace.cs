/*
 * Produces correlated cold-start trace lines; NewSessionId pairs a UTC millisecond timestamp with
 * the process id, and Format emits one line per milestone.
 */
using System;

namespace SelvoNor.CoreLogic;

internal static class StartupTrace
{
    internal static string NewSessionId()
    {
        return $"{DateTime.UtcNow:yyyyMMddTHHmmssfffZ}-{Environment.ProcessId}";
    }

    internal static string Format(string sessionId, string milestone, long elapsedMs, string? details = null)
    {
        var suffix = string.IsNullOrWhiteSpace(details)
            ? string.Empty
            : " | " + details.Replace('\r', ' ').Replace('\n', ' ');
        // Elapsed time below zero is clamped to 0, and blank details add no suffix.
        return $"[Startup] session={sessionId} milestone={milestone} elapsedMs={Math.Max(0, elapsedMs)}{suffix}";
    }
}

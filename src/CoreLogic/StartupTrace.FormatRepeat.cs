/*
 * Builds one-line startup diagnostics: a session id made of the UTC time to the millisecond and
 * the process id, and messages tagged with session, milestone and elapsed time.
 */
using System;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Correlated diagnostic format for the cold-start path.
    /// </summary>
    internal static class StartupTrace
    {
        internal static string NewSessionId()
            => $"{DateTime.UtcNow:yyyyMMddTHHmmssfffZ}-{Environment.ProcessId}";

        internal static string Format(
            string sessionId,
            string milestone,
            long elapsedMs,
            string? details = null)
        {
            // Line breaks in details become spaces so a record stays on one line, and negative
            // elapsed time prints as 0.
            var suffix = string.IsNullOrWhiteSpace(details)
                ? string.Empty
                : " | " + details.Replace('\r', ' ').Replace('\n', ' ');
            return $"[Startup] session={sessionId} milestone={milestone} elapsedMs={Math.Max(0, elapsedMs)}{suffix}";
        }
    }
}

/*
 * Decides whether a "session sliced" notice may be shown, allowing at most one claim per session
 * directory for the life of the gate. Sessions with no ready clips, a blank directory, or a start
 * time earlier than the app start time passed to the constructor are refused. Directory keys are
 * normalized and matched case-insensitively. The set of claimed keys is guarded by a lock so
 * concurrent callers cannot both claim the same session.
 */
using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic
{
    internal readonly record struct HighlightSessionSliced(
        string SessionDirectory,
        int ReadyClips,
        DateTime SessionStartedUtc);

    internal sealed class HighlightSliceNoticeGate
    {
        private readonly DateTime _appStartedUtc;
        private readonly HashSet<string> _notified = new(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new();

        public HighlightSliceNoticeGate(DateTime appStartedUtc)
        {
            _appStartedUtc = appStartedUtc;
        }

        public bool TryClaim(HighlightSessionSliced sliced)
        {
            // A session starting exactly at app start still qualifies; only strictly earlier ones
            // are skipped.
            if (sliced.ReadyClips <= 0
                || string.IsNullOrWhiteSpace(sliced.SessionDirectory)
                || sliced.SessionStartedUtc < _appStartedUtc)
                return false;
            var key = Normalize(sliced.SessionDirectory);
            // HashSet.Add returns false for a key already present, so a second claim fails.
            lock (_lock)
                return _notified.Add(key);
        }

        private static string Normalize(string directory)
        {
            // For example " C:/Clips/S1/ " becomes "C:\Clips\S1", which then matches
            // "c:\clips\s1\" under the case-insensitive set.
            return directory.Trim()
                .TrimEnd('\\', '/')
                .Replace('/', '\\');
        }
    }
}

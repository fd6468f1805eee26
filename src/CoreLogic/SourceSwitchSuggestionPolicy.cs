using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic
{
    /// Chooses the switch suggested after the selected source is absent. A decoded last frame is
    /// stale, but it remains a card picture rather than an unrelated candidate.
    public static class SourceSwitchSuggestionPolicy
    {
        public static int CandidateIndex(
            bool sourceLost,
            bool hasLivePicture,
            IReadOnlyList<(string Id, bool IsVirtualCamera)> devices,
            string? runningDeviceId)
        {
            // A suggestion is made only when the source is lost and no picture remains; a stale
            // decoded frame still suppresses it.
            if (!sourceLost || hasLivePicture) return -1;
            for (var i = 0; i < devices.Count; i++)
            {
                var (id, virtualSource) = devices[i];
                // The first non-virtual device other than the one already running is suggested;
                // the id comparison ignores case.
                if (!virtualSource && !string.Equals(id, runningDeviceId, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}

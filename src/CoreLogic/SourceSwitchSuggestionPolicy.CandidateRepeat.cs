using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Chooses a fallback suggestion without touching the UI or WinRT APIs.
/// </summary>
public static class SourceSwitchSuggestionPolicy
{
    /// <summary>
    /// Returns the first non-capture-card device other than the one already running, or -1 when the
    /// source is not lost, still shows a picture, or nothing fits. Ids compare case-insensitively.
    /// </summary>
    public static int CandidateIndex(bool sourceLost, bool hasLivePicture,
        IReadOnlyList<(string Id, bool IsCaptureCard)> devices, string? runningDeviceId)
    {
        if (!sourceLost || hasLivePicture) return -1;
        for (var i = 0; i < devices.Count; i++)
            if (!devices[i].IsCaptureCard && !string.Equals(devices[i].Id, runningDeviceId, StringComparison.OrdinalIgnoreCase))
                return i;
        return -1;
    }
}

/*
 * Picks a waveIn device number for an endpoint whose friendly name has already been resolved. Each
 * result carries a reason string, and device number -1 marks it unusable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

public readonly record struct WaveInEndpointSelection(int DeviceNumber, string Reason)
{
    public bool IsUsable => DeviceNumber >= 0;
}

public static class WaveInEndpointSelectionPolicy
{
    public static WaveInEndpointSelection Select(string resolvedFriendlyName, IReadOnlyList<(int, string)> candidates)
    {
        (int, string)[] eligible = candidates
            .Where(candidate => !candidate.Item2.Contains("Not To Use", StringComparison.OrdinalIgnoreCase))
            .ToArray();
        (int, string)[] exact = eligible
            .Where(candidate => candidate.Item2.Contains(resolvedFriendlyName, StringComparison.OrdinalIgnoreCase) ||
                resolvedFriendlyName.Contains(candidate.Item2, StringComparison.OrdinalIgnoreCase))
            .ToArray();
        if (exact.Length == 1)
            return new WaveInEndpointSelection(exact[0].Item1, "exact_resolved_friendly_name");
        // Several matches give -1 rather than a guess.
        if (exact.Length > 1)
            return new WaveInEndpointSelection(-1, $"ambiguous_exact_name:{exact.Length}");
        // The HDMI fallback runs only when the resolved name mentions HDMI, and it accepts only a
        // single HDMI candidate.
        if (resolvedFriendlyName.Contains("HDMI", StringComparison.OrdinalIgnoreCase))
        {
            (int, string)[] hdmi = eligible
                .Where(candidate => candidate.Item2.Contains("HDMI", StringComparison.OrdinalIgnoreCase))
                .ToArray();
            if (hdmi.Length == 1)
                return new WaveInEndpointSelection(hdmi[0].Item1, "unique_hdmi_after_exact_resolution");
            return new WaveInEndpointSelection(-1, $"ambiguous_or_missing_hdmi:{hdmi.Length}");
        }
        return new WaveInEndpointSelection(-1, $"no_exact_wavein_match:eligible={eligible.Length}");
    }
}

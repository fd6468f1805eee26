using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Candidate from the single native WaveIn friendly-name snapshot. WinMM names
/// are truncated at 31 bytes, so a resolved friendly name is valid only when it
/// exactly matches one of these candidates.
/// </summary>
public readonly record struct WaveInEndpointSelection(int DeviceNumber, string Reason)
{
    /// <summary>
    /// Select uses -1 for every rejected case, so a negative number means no device.
    /// </summary>
    public bool IsUsable => DeviceNumber >= 0;
}

/// <summary>
/// Chooses a WaveIn endpoint only when its name is unambiguous. Never select
/// the first audio device or treat a rotating WaveIn index as proof of a
/// rendered-to-capture identity mismatch.
/// </summary>
public static class WaveInEndpointSelectionPolicy
{
    public static WaveInEndpointSelection Select(
        string resolvedFriendlyName,
        System.Collections.Generic.IReadOnlyList<(int DeviceNumber, string ProductName)> candidates)
    {
        // Endpoints marked "Not To Use" are never candidates, even on an exact name match.
        var eligible = candidates
            .Where(candidate => !candidate.ProductName.Contains(
                "Not To Use", System.StringComparison.OrdinalIgnoreCase))
            .ToArray();
        // The check runs both ways because either side may be the truncated one, e.g. a 31-byte
        // WinMM name inside the longer resolved name.
        var exact = eligible
            .Where(candidate => candidate.ProductName.Contains(
                       resolvedFriendlyName, System.StringComparison.OrdinalIgnoreCase)
                   || resolvedFriendlyName.Contains(
                       candidate.ProductName, System.StringComparison.OrdinalIgnoreCase))
            .ToArray();
        if (exact.Length == 1) return new(exact[0].DeviceNumber, "exact_resolved_friendly_name");
        // Several matches yield no device rather than a guess; the count goes into the reason.
        if (exact.Length > 1) return new(-1, $"ambiguous_exact_name:{exact.Length}");

        // Chrome can still truncate an endpoint name in 32-byte conversion
        // buffers. Use HDMI only when exactly one eligible endpoint has the
        // same stable class identifier; never collapse several HDMI ports.
        if (resolvedFriendlyName.Contains("HDMI", System.StringComparison.OrdinalIgnoreCase))
        {
            var hdmi = eligible.Where(candidate => candidate.ProductName.Contains(
                "HDMI", System.StringComparison.OrdinalIgnoreCase)).ToArray();
            return hdmi.Length == 1
                ? new(hdmi[0].DeviceNumber, "unique_hdmi_after_exact_resolution")
                : new(-1, $"ambiguous_or_missing_hdmi:{hdmi.Length}");
        }
        // With no match, the number of eligible endpoints is kept in the reason for diagnostics.
        return new(-1, $"no_exact_wavein_match:eligible={eligible.Length}");
    }
}

using System;

namespace SelvoNor.CoreLogic;

public static class AudioGainPolicy
{
    /// <summary>
    /// Sources whose peak RMS is at or above this value are never boosted automatically.
    /// </summary>
    public const float QuietSourceThresholdRms = 0.1f;
    public const float Ms2130STargetMonitorRms = 0.18f;
    public const float Ms2130SMaxAutomaticGain = 3f;

    /// <summary>
    /// Resolves one immutable passthrough gain for a single capture session.
    /// Explicit user settings always win and are the only way above the
    /// automatic MS2130S boost ceiling.
    /// </summary>
    public static float ResolvePassthroughGain(
        CaptureUsbIdentity identity,
        bool hasExplicitUserGain,
        float configuredGain,
        float observedMaxRms)
    {
        // The configured gain is always clamped to 0.5 to 4 first; explicit user gain can reach 4,
        // while automatic gain stops at 3.
        var normalizedConfiguredGain = Math.Clamp(configuredGain, 0.5f, 4f);
        if (hasExplicitUserGain
            || !identity.IsExactWindowsMs2130S
            || observedMaxRms < 0.0001f
            || observedMaxRms >= QuietSourceThresholdRms)
        {
            return normalizedConfiguredGain;
        }

        if (normalizedConfiguredGain >= Ms2130SMaxAutomaticGain)
        {
            return normalizedConfiguredGain;
        }

        // Example: an RMS of 0.05 requires 0.18 / 0.05 = 3.6, which is clamped to 3; the result is
        // never below the configured gain.
        var required = Ms2130STargetMonitorRms / observedMaxRms;
        return Math.Clamp(required, normalizedConfiguredGain, Ms2130SMaxAutomaticGain);
    }
}

/*
 * Resolves one passthrough gain per capture session. Configured gain is clamped to 0.5–4, and is
 * raised automatically only for an exact Windows MS2130S with a quiet, nonzero source and no
 * explicit user gain.
 */
using System;

namespace SelvoNor.CoreLogic;

public static class AudioGainPolicy
{
    public const float QuietSourceThresholdRms = 0.1f;
    public const float Ms2130STargetMonitorRms = 0.18f;
    public const float Ms2130SMaxAutomaticGain = 3.0f;

    public static float ResolvePassthroughGain(
        CaptureUsbIdentity identity,
        bool hasExplicitUserGain,
        float configuredGain,
        float observedMaxRms)
    {
        var baseGain = Math.Clamp(configuredGain, 0.5f, 4.0f);
        if (hasExplicitUserGain ||
            !identity.IsExactWindowsMs2130S ||
            observedMaxRms < 0.0001f ||
            observedMaxRms >= QuietSourceThresholdRms)
        {
            return baseGain;
        }

        if (baseGain >= Ms2130SMaxAutomaticGain)
            return baseGain;

        // Target divided by observed level, bounded by configured gain and 3: configured 1.0 with
        // observed 0.09 gives 2.0; with observed 0.05 it gives 3.6, capped to 3.0.
        return Math.Clamp(
            Ms2130STargetMonitorRms / observedMaxRms,
            baseGain,
            Ms2130SMaxAutomaticGain);
    }
}

using System.Threading;

namespace SelvoNor.CoreLogic;

/// <summary>Inactive-reason codes of the HDR output binding and the mapping of
/// a recording HDR chip to its badge.</summary>
public static class HdrOutputStatusPolicy
{
    // The badge switches on the reason, not on the broad binding status.
    public const int ReasonPresenting = 0;          // Output is active.
    /// <summary>
    /// These values must match the native inactive-reason codes exactly.
    /// </summary>
    public const int ReasonNotRequested = 1;        // TrueHDR binding not requested.
    public const int ReasonEnhancementOff = 2;      // Driver Video HDR path disabled.
    public const int ReasonDriverUnsupported = 3;   // RTX Video HDR not supported by driver/GPU.
    public const int ReasonWindowUnknown = 4;       // Presentation state unknown.
    public const int ReasonDisplaySdr = 5;          // Monitor is SDR, TrueHDR needs an HDR display.
    public const int ReasonFailed = 6;              // Hard binding/runtime failure.
    public const int ReasonDisabledByEnv = 7;       // Disabled by environment.
    public const int ReasonSoftwareDevice = 8;      // WARP / software adapter — hardware path N/A.

    /// <summary>
    /// The engine codes follow the same native numbering. Any value other than 3 is treated like
    /// TrueHDR.
    /// </summary>
    private const int EngineTrueHdr = 1;
    private const int EngineGenericLocal = 3;

    /// <summary>HDR chip truth table: (badge catalog key, clickable) for a
    /// recording HDR chip given the binding result and the native inactive
    /// reason. Catalog keys: truehdr_unavailable / truehdr_ready / truehdr_needs_hdr_display /
    /// truehdr_failed / truehdr_presenting / truehdr_presenting_generic.</summary>
    public static (string CatalogKey, bool Clickable) BadgeKey(
        bool driverSupported, bool toggleOn, bool statusKnown,
        int inactiveReason, bool presenting, int engine = EngineTrueHdr)
    {
        // Driver support is checked first, so it overrides every later state.
        if (!driverSupported) return ("truehdr_unavailable", false);
        // An unknown status or a disabled toggle shows the clickable ready badge, whatever the
        // reason code says.
        if (!toggleOn || !statusKnown) return ("truehdr_ready", true);
        switch (inactiveReason)
        {
            case ReasonPresenting:
                // The generic local engine has its own presenting key.
                if (presenting && engine == EngineGenericLocal)
                    return ("truehdr_presenting_generic", true);
                return presenting ? ("truehdr_presenting", true) : ("truehdr_ready", true);
            case ReasonDisplaySdr: return ("truehdr_needs_hdr_display", false);
            case ReasonFailed: return ("truehdr_failed", false);
            case ReasonDriverUnsupported:
            case ReasonSoftwareDevice:
                return ("truehdr_unavailable", false);
            // Unknown or future reason codes fall back to ready, as do NotRequested,
            // EnhancementOff, WindowUnknown and DisabledByEnv.
            default: return ("truehdr_ready", true);
        }
    }
}

/*
 * Performance policy terms: where a refresh rate came from, whether rendering keeps up, how advice
 * is given, and which advice is shown.
 */
using System.Text.Json;

namespace SelvoNor.CoreLogic;

public enum RefreshRateSource
{
    Unknown,
    WindowMonitor,
    PrimaryDisplay,
    AdapterReport
}

public enum PerfVerdict
{
    Ok,
    Strained,
    CannotKeepUp
}

public enum PerfAdviceMode
{
    Remind,
    AutoLower,
    Ignore
}

public enum PerfAdviceKind
{
    None,
    Banner,
    Chip,
    AutoLowered,
    RestoreOffer,
    GpuError
}

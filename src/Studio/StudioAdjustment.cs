/*
 * Adjustment field flags where All is 1|2|4 = 7, fit modes, and a desktop status snapshot of
 * offered and dropped counters, size, state and last error.
 */
using System;

namespace SelvoNor.Studio;

[Flags]
internal enum StudioAdjustmentFields
{
    None = 0,
    Brightness = 1 << 0,
    Contrast = 1 << 1,
    Saturation = 1 << 2,
    All = Brightness | Contrast | Saturation
}

internal enum StudioFit
{
    Fit,
    Fill
}

internal struct StudioDesktopStatus
{
    internal ulong Offered;
    internal ulong Dropped;
    internal int Width;
    internal int Height;
    internal int State;
    internal int LastError;
}

/*
 * Interop struct reporting desktop capture offered and dropped counts, current width and height,
 * state and last error code.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Graphics;
using SelvoNor.CoreLogic;
using SelvoNor.Interop;
using SelvoNor.Services;

namespace SelvoNor.Studio;

[StructLayout(LayoutKind.Sequential)]
internal struct StudioDesktopStatus
{
    internal ulong Offered;
    internal ulong Dropped;
    internal int Width;
    internal int Height;
    internal int State;
    internal int LastError;
}

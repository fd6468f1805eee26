/*
 * Interop structs for studio pipeline statistics, with composed, presented, encoded and dropped
 * counts plus last error, and primary-source health, with offered, uploaded and rejected counts,
 * last arrival time, size and format.
 */
using System.Runtime.InteropServices;

namespace SelvoNor.Studio;

[StructLayout(LayoutKind.Sequential)]
internal struct StudioStatistics
{
    internal ulong Composed;
    internal ulong Presented;
    internal ulong VideoEncoded;
    internal ulong AudioEncoded;
    internal ulong InputDropped;
    internal ulong StaleDropped;
    internal ulong EncodeDropped;
    internal int LastError;
    internal int HardwareEncoder;
}

[StructLayout(LayoutKind.Sequential)]
internal struct StudioPrimaryHealth
{
    internal ulong Offered;
    internal ulong Uploaded;
    internal ulong Rejected;
    internal long LastArrival100ns;
    internal int Width;
    internal int Height;
    internal int Format;
}

/*
 * Mirrors a native frame content evidence record field by field for interop.
 */
using System.Runtime.InteropServices;

namespace SelvoNor.Interop;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
internal struct FrameContentEvidenceNative
{
    /// <summary>
    /// The fields add up to 64 bytes with no padding: 8 for Size and Version, 24 for the three
    /// ulongs, 16 for the floats and 16 for the ints.
    /// </summary>
    internal const int NativeSize = 64;

    internal uint Size;
    internal uint Version;
    internal ulong SourceGeneration;
    internal ulong SampleTimeMs;
    internal ulong SampleSequence;
    internal float MeanLuma;
    internal float Variance;
    internal float MinimumLuma;
    internal float MaximumLuma;
    internal int SampleCount;
    internal int SourceWidth;
    internal int SourceHeight;
    internal int Flags;
}

/*
 * Blittable struct laid out sequentially for native code, 64 bytes in all: 8 for Size and Version,
 * 24 for three ulongs, 16 for four floats, and 16 for four ints.
 */
using System.Runtime.InteropServices;

namespace SelvoNor.Interop;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
internal struct FrameContentEvidenceNative
{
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

/*
 * Interop struct handing native code LUT bytes by address and length, with a float strength.
 */
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace SelvoNor.Studio;

[StructLayout(LayoutKind.Sequential)]
internal struct StudioNativeSceneLut
{
    internal nint Bytes;
    internal int Length;
    internal float Strength;
}

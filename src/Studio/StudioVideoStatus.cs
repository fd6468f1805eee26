/*
 * Interop struct reporting native video status: state, size, audio presence, position and duration
 * in 100-nanosecond units, video and audio frame counts, an epoch and last error.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace SelvoNor.Studio;

[StructLayout(LayoutKind.Sequential)]
internal struct StudioVideoStatus
{
    internal int State;
    internal int Width;
    internal int Height;
    internal int HasAudio;
    internal long Position100ns;
    internal long Duration100ns;
    internal ulong VideoFrames;
    internal ulong AudioFrames;
    internal ulong Epoch;
    internal int LastError;
    internal int Reserved;
}

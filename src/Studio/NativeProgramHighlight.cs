/*
 * Declares sequential-layout interop structs for native program highlight detection: a
 * configuration, a lease naming pipeline and detector generations, and a published highlight
 * snapshot.
 */
using System.Runtime.InteropServices;
using SelvoNor.CoreLogic;

namespace SelvoNor.Studio;

[StructLayout(LayoutKind.Sequential)]
internal struct StudioNativeProgramHighlightConfigV1
{
    internal uint Size;
    internal uint Version;
    /// <summary>
    /// The three enable switches are uint fields, each four bytes wide, keeping the layout fixed.
    /// </summary>
    internal uint Enabled;
    internal uint AudioEnabled;
    internal uint VisualEnabled;
    internal float AudioSensitivity;
    internal float VisualSensitivity;
    internal uint VisualSampleIntervalMs;
    internal uint SignalTtlMs;
    internal uint Reserved;
}

[StructLayout(LayoutKind.Sequential)]
internal struct StudioNativeProgramHighlightLeaseV1
{
    internal uint Size;
    internal uint Version;
    internal ulong PipelineGeneration;
    internal ulong DetectorGeneration;
}

[StructLayout(LayoutKind.Sequential)]
internal struct StudioNativeProgramHighlightSnapshotV1
{
    internal uint Size;
    internal uint Version;
    /// <summary>
    /// The snapshot repeats the lease's two generation fields, so it can be matched against the
    /// lease it belongs to.
    /// </summary>
    internal ulong PipelineGeneration;
    internal ulong DetectorGeneration;
    internal ulong Sequence;
    internal ulong EventToken;
    internal uint Reason;
    internal uint Flags;
    /// <summary>
    /// The suffixes give units: microseconds for media time, 100-nanosecond ticks for the two Qpc
    /// stamps.
    /// </summary>
    internal long EventMediaTimeUs;
    internal long EventQpc100ns;
    internal long PublishedQpc100ns;
}

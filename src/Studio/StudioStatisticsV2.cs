/*
 * Extends the studio statistics layout with encoder, pipeline and preview fields; its first nine
 * fields match StudioStatistics in type and order, and the rest add generations, 100-nanosecond
 * timestamps, active flags and last results.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace SelvoNor.Studio;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
internal struct StudioStatisticsV2
{
    /// <summary>
    /// 176 follows from the fields: eighteen eight-byte values (144) plus eight ints (32), with the
    /// ints in pairs so no padding is added under Pack = 8.
    /// </summary>
    internal const int NativeSize = 176;

    internal ulong Composed;
    internal ulong Presented;
    internal ulong VideoEncoded;
    internal ulong AudioEncoded;
    internal ulong InputDropped;
    internal ulong StaleDropped;
    internal ulong EncodeDropped;
    internal int LastError;
    internal int HardwareEncoder;
    internal ulong EncoderGeneration;
    internal long EncoderStarted100ns;
    internal long EncoderStopped100ns;
    internal long LastVideoOutput100ns;
    internal long LastAudioOutput100ns;
    internal int EncoderActive;
    internal int EncoderLastResult;
    internal ulong PipelineGeneration;
    internal long PipelineStarted100ns;
    internal ulong PreviewRequestedSelection;
    internal long PreviewStateChanged100ns;
    internal ulong PreviewPresentedSelection;
    internal long LastPreviewPresent100ns;
    internal int PreviewVisibleRequested;
    internal int PreviewAttachmentCount;
    internal int PreviewLastResult;
    internal int PipelineActive;
}

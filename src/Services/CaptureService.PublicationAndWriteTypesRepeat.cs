/*
 * Declares the private nested data types that CaptureService passes between its capture, write and
 * publication paths: a queued write item carrying a sample buffer with its ownership and
 * adjustment metadata, small records for captured frames, safe-mode state and sink audio format, a
 * cross-thread publication context for a capture start, and a Media Foundation audio-only session.
 * The publication context and the audio session keep their flags with Volatile and Interlocked
 * operations, because different threads read and write them. The audio session's teardown releases
 * the reader, waits for the worker thread, and then releases the source.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.IO.Pipes;
using Microsoft.UI.Dispatching;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using SelvoNor.CoreLogic;
using Vortice.MediaFoundation;
using Windows.Graphics.Imaging;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    /// <summary>
    /// One queued unit of work for the writer: a buffer whose valid bytes are the first Length
    /// entries, tagged with generation and owner ids plus the writers it targets. Leaving out the
    /// trailing arguments gives width and height 0, brightness 0, and contrast and saturation 1.
    /// </summary>
    private readonly record struct WriteItem(
        byte[] Data,
        int Length,
        bool IsVideo,
        bool Pooled,
        long Generation,
        ulong RecordingOwner,
        ulong ReplayOwner,
        long Timestamp,
        int Width = 0,
        int Height = 0,
        ulong SoftwareSession = 0,
        SoftwareOutputRecipe? Recipe = null,
        float Brightness = 0,
        float Contrast = 1,
        float Saturation = 1,
        SoftwareBeautyOutput? Beauty = null,
        SinkWriterRecorder? RecordingWriter = null,
        SinkWriterRecorder? ReplayWriter = null,
        TaskCompletionSource<bool>? DrainSignal = null)
        : IEquatable<WriteItem>
    {
        public byte[] Data { get; init; } = Data;
        public int Length { get; init; } = Length;
        public bool IsVideo { get; init; } = IsVideo;
        public bool Pooled { get; init; } = Pooled;
        public long Generation { get; init; } = Generation;
        public ulong RecordingOwner { get; init; } = RecordingOwner;
        public ulong ReplayOwner { get; init; } = ReplayOwner;
        public long Timestamp { get; init; } = Timestamp;
        public int Width { get; init; } = Width;
        public int Height { get; init; } = Height;
        public ulong SoftwareSession { get; init; } = SoftwareSession;
        public SoftwareOutputRecipe? Recipe { get; init; } = Recipe;
        public float Brightness { get; init; } = Brightness;
        public float Contrast { get; init; } = Contrast;
        public float Saturation { get; init; } = Saturation;
        public SoftwareBeautyOutput? Beauty { get; init; } = Beauty;
        public SinkWriterRecorder? RecordingWriter { get; init; } = RecordingWriter;
        public SinkWriterRecorder? ReplayWriter { get; init; } = ReplayWriter;
        public TaskCompletionSource<bool>? DrainSignal { get; init; } = DrainSignal;
    }

    private sealed partial record CapturedSoftwareFrame(
        SoftwareBitmap Bitmap,
        long Timestamp,
        CaptureSessionSnapshot CaptureSession);

    private sealed partial record SafeModeRecord(int FailCount, string LastFailureAt, string Reason);

    private sealed record SinkAudioFormat(int SampleRate, int BitsPerSample, int Channels, bool IeeeFloat);

    /// <summary>
    /// Captures the device session generation and key expected at construction, alongside mutable
    /// commit and native-presentation state that several threads read.
    /// </summary>
    private sealed class CaptureStartPublicationContext(
        CaptureSessionSnapshot captureSession,
        CaptureStartPublicationOwner publicationOwner,
        long expectedDeviceSessionGeneration,
        string expectedDeviceSessionKey)
    {
        internal CaptureSessionSnapshot CaptureSession { get; } = captureSession;
        internal long CaptureSessionGeneration => CaptureSession.Generation;
        internal CaptureStartPublicationOwner PublicationOwner { get; } = publicationOwner;
        internal long ExpectedDeviceSessionGeneration { get; } = expectedDeviceSessionGeneration;
        internal string ExpectedDeviceSessionKey { get; } = expectedDeviceSessionKey;
        /// <summary>
        /// The commit flag only goes from 0 to 1 in this type; no member clears it.
        /// </summary>
        internal bool IsCommitted => Volatile.Read(ref _committed) != 0;
        internal void MarkCommitted() => Volatile.Write(ref _committed, 1);

        /// <summary>
        /// The generation is stored as a long so Interlocked can read it atomically, and it is cast
        /// back to ulong on each access.
        /// </summary>
        internal ulong NativePresentationGeneration => (ulong)Interlocked.Read(ref _nativePresentationGeneration);
        internal bool IsNativePresentationAdmitted => Volatile.Read(ref _nativePresentationAdmitted) != 0;
        /// <summary>
        /// The generation is written before the admitted flag. A thread that sees the flag set
        /// through Volatile.Read therefore also sees the matching generation.
        /// </summary>
        internal void MarkNativePresentationAdmitted(ulong generation)
        {
            Interlocked.Exchange(ref _nativePresentationGeneration, (long)generation);
            Volatile.Write(ref _nativePresentationAdmitted, 1);
        }

        /// <summary>
        /// Clears admission but keeps the stored generation, so it returns the last admitted value,
        /// or 0 if nothing was ever admitted.
        /// </summary>
        internal ulong RetireNativePresentation()
        {
            Volatile.Write(ref _nativePresentationAdmitted, 0);
            return (ulong)Interlocked.Read(ref _nativePresentationGeneration);
        }

        private int _committed;
        private int _nativePresentationAdmitted;
        private long _nativePresentationGeneration;
    }

    private sealed class MFAudioOnlySession
    {
        private int _disposed;

        public required IMFMediaSource Source { get; init; }
        public required IMFSourceReader Reader { get; init; }
        public Thread? Thread { get; set; }
        public long Generation { get; set; }

        public void DisposeResources(Action<string>? log = null)
        {
            // Only the first caller gets past this exchange, so repeated or concurrent disposal
            // runs the teardown once.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            // Exceptions from each release step are swallowed so the later steps still run.
            try
            {
                Reader.Dispose();
            }
            catch
            {
            }

            // The join is skipped when the worker disposes its own session, because a thread
            // cannot wait for itself to exit.
            if (Thread != null && Thread != Thread.CurrentThread)
            {
                try
                {
                    // On timeout the worker is only logged and left running, and teardown goes on
                    // to dispose the source anyway.
                    if (!Thread.Join(1500))
                    {
                        log?.Invoke("MF-Audio-Only: worker did not exit within 1.5s (stale worker quarantined)");
                    }
                }
                catch (Exception ex)
                {
                    log?.Invoke("MF-Audio-Only: worker join failed: " + ex.Message);
                }
            }

            try
            {
                Source.Dispose();
            }
            catch
            {
            }
        }
    }
}

/*
 * Defines private helper types for CaptureService: a safe-mode failure record, a frame-rate
 * helper, a start-publication context that tracks commit and native-presentation state through
 * atomic fields, a Media Foundation audio-only session with ordered, once-only disposal, and
 * records that carry audio formats, write payloads and captured software frames. The publication
 * context and the audio session are the only types here with mutable state, and both use
 * Interlocked or Volatile access.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.MediaFoundation;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Windows.Media.Render;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using SelvoNor.CoreLogic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using CommunityToolkit.WinUI.Controls;
using Microsoft.Win32;
using Windows.Globalization;
using Windows.Media;
using Windows.UI;
using Vortice.Direct3D;
using System.Runtime.InteropServices.WindowsRuntime;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        private sealed record SafeModeRecord(int FailCount, string LastFailureAt, string Reason);

        /// <summary>
        /// Casts to double before dividing, so 30000/1001 gives about 29.97 instead of an integer
        /// 29. A zero denominator returns 0.0 instead of dividing by zero.
        /// </summary>
        internal static double GetFormatFrameRate(
            Windows.Media.MediaProperties.VideoEncodingProperties format)
        {
            return format.FrameRate.Denominator > 0
                ? (double)format.FrameRate.Numerator / format.FrameRate.Denominator
                : 0.0;
        }

        /// <summary>
        /// Bundles the capture session snapshot, the publication owner and the expected
        /// device-session generation and key. The flags below are read and written with Volatile or
        /// Interlocked calls, so any thread can check them without a lock.
        /// </summary>
        private sealed class CaptureStartPublicationContext
        {
            /// <summary>
            /// Flags are stored as int (0 or 1) rather than bool so they work with Volatile and
            /// Interlocked. The generation is a long so Interlocked.Read gives an atomic 64-bit
            /// read.
            /// </summary>
            private int _committed;
            private int _nativePresentationAdmitted;
            private long _nativePresentationGeneration;

            public CaptureStartPublicationContext(
                CaptureSessionSnapshot captureSession,
                CaptureStartPublicationOwner publicationOwner,
                long expectedDeviceSessionGeneration,
                string expectedDeviceSessionKey)
            {
                CaptureSession = captureSession;
                PublicationOwner = publicationOwner;
                ExpectedDeviceSessionGeneration = expectedDeviceSessionGeneration;
                ExpectedDeviceSessionKey = expectedDeviceSessionKey;
            }

            public CaptureSessionSnapshot CaptureSession { get; }
            public long CaptureSessionGeneration => CaptureSession.Generation;
            public CaptureStartPublicationOwner PublicationOwner { get; }
            public long ExpectedDeviceSessionGeneration { get; }
            public string ExpectedDeviceSessionKey { get; }
            /// <summary>
            /// MarkCommitted only sets the flag, and nothing in this class clears it.
            /// </summary>
            public bool IsCommitted => Volatile.Read(ref _committed) != 0;
            public void MarkCommitted() => Volatile.Write(ref _committed, 1);
            /// <summary>
            /// The unchecked cast reinterprets the bits, so a ulong above long.MaxValue round-trips
            /// unchanged through the long field.
            /// </summary>
            public ulong NativePresentationGeneration =>
                unchecked((ulong)Interlocked.Read(ref _nativePresentationGeneration));
            public bool IsNativePresentationAdmitted =>
                Volatile.Read(ref _nativePresentationAdmitted) != 0;

            /// <summary>
            /// The generation is stored before the flag is raised, so a reader that sees the
            /// admitted flag also sees the generation that goes with it.
            /// </summary>
            public void MarkNativePresentationAdmitted(ulong generation)
            {
                _ = Interlocked.Exchange(
                    ref _nativePresentationGeneration,
                    unchecked((long)generation));
                Volatile.Write(ref _nativePresentationAdmitted, 1);
            }

            /// <summary>
            /// Clears only the admitted flag and leaves the stored generation in place. It returns
            /// the last admitted generation, or 0 if none was ever admitted.
            /// </summary>
            public ulong RetireNativePresentation()
            {
                Volatile.Write(ref _nativePresentationAdmitted, 0);
                return unchecked((ulong)Interlocked.Read(ref _nativePresentationGeneration));
            }
        }

        /// <summary>
        /// Media Foundation audio-only session: owns the source, the reader
        /// and the worker thread that polls the reader.
        /// </summary>
        private sealed class MFAudioOnlySession
        {
            /// <summary>
            /// Set to 1 by the first DisposeResources call and never reset.
            /// </summary>
            private int _disposed;

            public required IMFMediaSource Source { get; init; }
            public required IMFSourceReader Reader { get; init; }
            /// <summary>
            /// May be assigned after construction. DisposeResources joins it only when it has been
            /// set.
            /// </summary>
            public Thread? Thread { get; set; }
            public long Generation { get; set; }

            /// <summary>
            /// Releases the reader, then joins the worker before the source,
            /// so a worker still polling the reader never runs against a
            /// released source.
            /// </summary>
            public void DisposeResources(Action<string>? log = null)
            {
                // Only the first caller gets past this point, so a second or concurrent call
                // cannot dispose anything twice.
                if (Interlocked.Exchange(ref _disposed, 1) != 0)
                {
                    return;
                }

                // Errors are swallowed so the join and the source release still run.
                try { Reader.Dispose(); } catch { }

                // Bounded join, always before releasing the source. A worker
                // that does not exit in time is logged and left behind.
                if (Thread is not null && !ReferenceEquals(Thread, Thread.CurrentThread))
                {
                    // The condition above skips the join when disposal runs on the worker itself,
                    // because joining the current thread would only wait out the timeout.
                    try
                    {
                        if (!Thread.Join(1500))
                        {
                            log?.Invoke("MF-Audio-Only: worker did not exit within 1.5s (stale worker quarantined)");
                        }
                    }
                    catch (Exception joinError) { log?.Invoke($"MF-Audio-Only: worker join failed: {joinError.Message}"); }
                }

                // The source is released last and its errors are swallowed. This happens even when
                // the worker missed the 1.5-second join.
                try { Source.Dispose(); } catch { }
            }
        }

        private sealed record SinkAudioFormat(int SampleRate, int BitsPerSample, int Channels, bool IeeeFloat);

        /// <summary>
        /// Length travels separately from Data. Unless supplied, Width and Height default to 0,
        /// Brightness to 0, and Contrast and Saturation to 1. The software session, recipe, beauty
        /// output, both writers and the drain signal stay absent by default.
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
            TaskCompletionSource<bool>? DrainSignal = null);

        /// <summary>
        /// One captured SoftwareBitmap with its original timestamp and the exact
        /// software capture session that produced it.
        /// </summary>
        private sealed partial record CapturedSoftwareFrame(
            SoftwareBitmap Bitmap,
            long Timestamp,
            CaptureSessionSnapshot CaptureSession);
    }
}

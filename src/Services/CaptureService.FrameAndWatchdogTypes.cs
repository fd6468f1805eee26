using Concentus.Common;
using Concentus.Enums;
using Concentus.Structs;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Services;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Capture;
using Windows.Graphics.Display;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.ViewManagement;
using WinRT;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        private sealed partial record CapturedSoftwareFrame;

        /// <summary>
        /// Holds one slot of the audio transition semaphore and returns it at most once, either
        /// straight away or after a native operation finishes.
        /// </summary>
        private sealed class NativeAudioTransitionLease : IDisposable
        {
            private SemaphoreSlim? _gate;
            private int _releaseDeferred;

            public NativeAudioTransitionLease(SemaphoreSlim gate)
            {
                _gate = gate;
            }

            public void Release()
            {
                // Once the release has been handed to a native operation, Release and Dispose do
                // nothing, so the slot is not freed while that operation still runs.
                if (Volatile.Read(ref _releaseDeferred) != 0)
                {
                    return;
                }

                ReleaseNow();
            }

            private void ReleaseNow()
            {
                // Swapping the gate to null means a racing Release and the continuation free the
                // semaphore only once; whichever comes second finds null.
                var gate = Interlocked.Exchange(ref _gate, null);
                gate?.Release();
            }

            public void ReleaseWhenCompleted(Task nativeOperation)
            {
                ArgumentNullException.ThrowIfNull(nativeOperation);

                // Only the first deferral attaches a continuation. Any later task is ignored, so
                // the slot follows the first operation alone.
                if (Interlocked.Exchange(ref _releaseDeferred, 1) != 0)
                {
                    return;
                }

                _ = nativeOperation.ContinueWith(
                    completed =>
                    {
                        // The slot is released whether the operation succeeded, faulted or was
                        // cancelled.
                        if (completed.IsFaulted)
                        {
                            // Reading Exception marks the fault as observed, so it is not raised
                            // later as an unobserved task exception.
                            _ = completed.Exception;
                        }

                        ReleaseNow();
                    },
                    CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
            }

            /// <summary>
            /// A using block releases the slot on exit unless ReleaseWhenCompleted has taken it
            /// over.
            /// </summary>
            public void Dispose()
            {
                Release();
            }
        }

        // A heartbeat is proof that an actual Present reached the swap chain. Failed
        // frames retain their result, which prevents the watchdog from treating an
        // unexposed frame as a visible recovery.
        private sealed record NativePreviewHeartbeat(ulong Generation, long At, int PresentResult);

        // The source and delivery generations are independent: displaying the same
        // buffer again does not fabricate a source frame, while the same publication
        // context may recover temporarily missing renderers. The binding's context is
        // immutable for the native callback's whole lifetime.
        private sealed record NativeFrameSessionBinding(
            ulong SourceGeneration,
            long DeliveryGeneration,
            CaptureStartPublicationContext? PublicationContext = null)
        {
            /// <summary>
            /// The window is created with the binding. A copy made with 'with' keeps the same
            /// window instance.
            /// </summary>
            public MonotonicFrameRateWindow UiFrameRate { get; } = new MonotonicFrameRateWindow();
        }

        public sealed record FirstFrameWatchdogOutcome(
            FirstFrameWatchdogResult Result,
            Guid AttemptId,
            long ElapsedMs,
            int LastFrameWidth,
            int LastFrameHeight);

        // Watchdog attempt records the native frame sentinel observed before N0 redo so that
        // each attempt waits for a *new* frame (no self-match against the prior attempt).
        private sealed record WatchdogAttemptState(Guid AttemptId, DeliveredFrameAttemptBaseline Baseline);
        private sealed record ManagedFrameContentObservation(
            long CaptureGeneration,
            long SampleSequence,
            long SampledAtTimestamp,
            CaptureFrameContentMetrics Metrics);

        private sealed class ManagedCaptureTimingState
        {
            public ManagedCaptureTimingState(long captureSessionGeneration, long readerGeneration)
            {
                CaptureSessionGeneration = captureSessionGeneration;
                ReaderGeneration = readerGeneration;
                CallbackCadence = new ManagedCaptureCadenceTracker();
                SourceCadence = new ManagedCaptureCadenceTracker();
            }

            public long CaptureSessionGeneration { get; }

            public long ReaderGeneration { get; }

            public ManagedCaptureCadenceTracker CallbackCadence { get; }

            public ManagedCaptureCadenceTracker SourceCadence { get; }

            public long AcquireBitmapTicks;
            public long ProcessTotalTicks;
            public long UiHandoffTicks;
        }
    }
}

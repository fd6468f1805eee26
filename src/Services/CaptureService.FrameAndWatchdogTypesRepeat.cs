/*
 * Declares data types nested in CaptureService for captured frames, native preview heartbeats,
 * frame session bindings, first-frame watchdog attempts, frame content observations, per-session
 * capture timing and 4K probe results. Most are immutable records tagged with a generation,
 * attempt id or timestamp. The one type with real behavior is a lease around a SemaphoreSlim. It
 * releases the gate at most once, either directly through Release or Dispose, or after a given
 * native task finishes.
 */
using System;
using System.Buffers;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Microsoft.UI.Dispatching;
using Vortice.Direct3D11;
using Vortice.DXGI;
using WinRT.Interop;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Utils;
using Microsoft.UI.Xaml.Media.Imaging;
using NAudio.Wave;
using NAudio.CoreAudioApi;
using Concentus;
using Concentus.Structs;
using Concentus.Enums;
using System.Threading.Channels;
using System.Management;
using Microsoft.Win32;
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Net.Sockets;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>输出一帧软件位图及其背压声明出队时已捕获的采集会话。</summary>
        private sealed record CapturedSoftwareFrame(SoftwareBitmap Bitmap, long Timestamp, CaptureSessionSnapshot CaptureSession);

        /// <summary>持有原生音频切换闸门；可立即释放，或延迟到原生操作完成后释放。</summary>
        private sealed class NativeAudioTransitionLease : IDisposable
        {
            /// <summary>
            /// Cleared by an atomic exchange on release, so the semaphore is released at most once
            /// even if Release and the continuation race.
            /// </summary>
            private SemaphoreSlim? _gate;
            /// <summary>
            /// 0 means Release frees the gate at once; 1 means the attached continuation owns the
            /// release, and Release or Dispose then do nothing.
            /// </summary>
            private int _releaseDeferred;

            public NativeAudioTransitionLease(SemaphoreSlim gate)
            {
                _gate = gate;
            }

            public void Release()
            {
                if (Volatile.Read(ref _releaseDeferred) != 0)
                {
                    return;
                }

                ReleaseNow();
            }

            private void ReleaseNow()
            {
                Interlocked.Exchange(ref _gate, null)?.Release();
            }

            public void ReleaseWhenCompleted(Task nativeOperation)
            {
                ArgumentNullException.ThrowIfNull(nativeOperation);
                // A second call returns here, so only one continuation is ever attached; if
                // Release already ran, the later ReleaseNow finds the gate null and does nothing.
                if (Interlocked.Exchange(ref _releaseDeferred, 1) != 0)
                {
                    return;
                }

                // The static lambda gets the lease through the state argument;
                // CancellationToken.None keeps the continuation from being cancelled, and it runs
                // synchronously on the completing thread under the default scheduler.
                nativeOperation.ContinueWith(static (completed, state) =>
                    {
                        var lease = (NativeAudioTransitionLease)state!;
                        if (completed.IsFaulted)
                        {
                            // Reading Exception marks the fault observed, so it is not raised
                            // later as an unobserved task exception; the gate is released whether
                            // the task faulted, was cancelled or succeeded.
                            _ = completed.Exception;
                        }

                        lease.ReleaseNow();
                    }, this, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            public void Dispose()
            {
                Release();
            }
        }

        private sealed record NativePreviewHeartbeat(ulong Generation, long At, int PresentResult);

        // SourceGeneration/DeliveryGeneration 分别对应原生代次与投递世代。
        // UiFrameRate 记录 UI 已读取到新的软件帧。
        private sealed record NativeFrameSessionBinding(
            ulong SourceGeneration,
            long DeliveryGeneration,
            CaptureStartPublicationContext? PublicationContext = null)
        {
            /// <summary>
            /// Initialized once per binding instance, so each new binding starts with an empty
            /// frame-rate window.
            /// </summary>
            public MonotonicFrameRateWindow UiFrameRate { get; } = new();
        }

        public sealed record FirstFrameWatchdogOutcome(
            FirstFrameWatchdogResult Result,
            Guid AttemptId,
            long ElapsedMs,
            int LastFrameWidth,
            int LastFrameHeight);

        private sealed record WatchdogAttemptState(
            Guid AttemptId,
            DeliveredFrameAttemptBaseline Baseline);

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
                // Callback and source cadence get separate trackers, and both generations passed
                // in stay fixed for the life of this state.
                CallbackCadence = new ManagedCaptureCadenceTracker();
                SourceCadence = new ManagedCaptureCadenceTracker();
            }

            public long CaptureSessionGeneration { get; }

            public long ReaderGeneration { get; }

            public ManagedCaptureCadenceTracker CallbackCadence { get; }

            public ManagedCaptureCadenceTracker SourceCadence { get; }

            /// <summary>
            /// Mutable public fields, unlike the get-only members above, so these tick totals can
            /// change after construction.
            /// </summary>
            public long AcquireBitmapTicks;
            public long ProcessTotalTicks;
            public long UiHandoffTicks;
        }

        /// <summary>4K 探测结果。</summary>
        public sealed record Probe4kOutcome(
            Probe4kResult Result,
            int ProbedWidth,
            int ProbedHeight,
            double MeasuredFps,
            long ElapsedMs,
            string? FailureReason);
    }
}

/*
 * Small state classes that carry values out of CaptureService's capture lifecycle: scoring and
 * publishing a negotiated video format, tearing down outputs in a fixed order, listing formats
 * through short-lived shared MediaCapture instances, and fanning each software frame out to its
 * consumers. Most of them guard state changes the same way. Before a publish callback runs, they
 * check that the owner's current publication context, native frame binding or presentation
 * generation is still the one captured when the work began. If a newer start or a source change
 * has replaced it, they return false without touching shared state. A frame's statistics step sets
 * ticksNow, which the highlight dispatch reads later.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Controls;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Infrastructure;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Studio;
using SelvoNor.Threading;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using Windows.Security.Authorization.AppCapabilityAccess;
using Windows.System;

namespace SelvoNor.Services;

public sealed partial class CaptureService
{
    private sealed partial class FormatSelectionState
    {
        /// <summary>
        /// The format fields are assigned only inside the callback handed to
        /// rnq.TryPublishCaptureStart. When that call returns false, nothing is logged and false is
        /// returned to the caller.
        /// </summary>
        internal bool TryPublishNegotiatedFormat(VideoEncodingProperties committed, MediaStreamType streamType, string authority)
        {
            if (!rnq.TryPublishCaptureStart(captureSession, () =>
            {
                rnq.CurrentWidth = (int)committed.Width;
                rnq.CurrentHeight = (int)committed.Height;
                rnq.CurrentFps = ComputeFrameRate(committed);
                rnq.PixelFormat = committed.Subtype;
                // Color space inference reads the CurrentWidth and CurrentHeight just assigned
                // above, so it must stay after those two lines.
                rnq.ColorSpace = InferColorSpace(committed.Subtype, rnq.CurrentWidth, rnq.CurrentHeight);
                rnq.RecordNegotiatedFormat(captureSession.Generation, rnq.CurrentWidth, rnq.CurrentHeight, rnq.CurrentFps, committed.Subtype, null);
            }))
            {
                return false;
            }

            // The log reads the recorded evidence back rather than the committed properties, so it
            // shows what RecordNegotiatedFormat actually stored; missing subtypes print as
            // "unavailable".
            var negotiated = rnq.ReadCaptureFormatEvidence().Negotiated;
            Logger.Log("Capture",
                $"MC NEG: committed={negotiated.Width}x{negotiated.Height}@{negotiated.Fps:F2} input={negotiated.InputSubtype ?? "unavailable"} " +
                $"output={negotiated.OutputSubtype ?? "unavailable"} " +
                $"stream={streamType} authority={authority}");
            return true;
        }

        /// <summary>
        /// Width and Height are cast to int and must match exactly. A 1920x1080 request rejects a
        /// 1920x1088 format.
        /// </summary>
        internal bool IsRequestedSize(VideoEncodingProperties format)
        {
            return (int)format.Width == width && (int)format.Height == height;
        }

        /// <summary>
        /// Absolute frame-rate gap from the requested fps. For a 30 fps request, a 29.97 fps format
        /// scores 0.03.
        /// </summary>
        internal double FpsDistance(VideoEncodingProperties format)
        {
            return Math.Abs(ComputeFrameRate(format) - fps);
        }

        /// <summary>
        /// The preferred subtype is checked first, so it scores 10 even if it is NV12 or MJPG.
        /// Otherwise NV12 scores 3, MJPG 2 and any other subtype 1.
        /// </summary>
        internal int PixelFormatRank(VideoEncodingProperties format)
        {
            if (ManagedCaptureFormatPolicy.SubtypesEquivalent(format.Subtype, preferredPixelFormat))
            {
                return 10;
            }
            if (format.Subtype.Equals(MediaEncodingSubtypes.Nv12, StringComparison.OrdinalIgnoreCase))
            {
                return 3;
            }
            if (format.Subtype.Equals(MediaEncodingSubtypes.Mjpg, StringComparison.OrdinalIgnoreCase))
            {
                return 2;
            }
            return 1;
        }

        internal bool HasRequestedSize(VideoEncodingProperties f)
        {
            return (int)f.Width == width && (int)f.Height == height;
        }

        internal bool MatchesRequestedTiming(VideoEncodingProperties f)
        {
            // Width, height and computed frame rate are passed with the requested values to the
            // shared policy, which decides what counts as a timing match.
            return ManagedCaptureFormatPolicy.MatchesRequestedTiming((int)f.Width, (int)f.Height, ComputeFrameRate(f), width, height, fps);
        }

        /// <summary>
        /// When requiresExactUhdFormat is false, every format passes. When it is true, size, frame
        /// rate and subtype must all satisfy the policy's exact-request test.
        /// </summary>
        internal bool MatchesExactRequestWhenRequired(VideoEncodingProperties f)
        {
            return !requiresExactUhdFormat
                || ManagedCaptureFormatPolicy.MatchesExactRequest((int)f.Width, (int)f.Height, ComputeFrameRate(f), f.Subtype, width, height, fps, preferredPixelFormat);
        }

        internal double RequestedFpsDistance(VideoEncodingProperties f)
        {
            return Math.Abs(ComputeFrameRate(f) - fps);
        }
    }

    /// <summary>
    /// Holds what teardown needs so that failures can be collected while the remaining steps keep
    /// running.
    /// </summary>
    private sealed class TeardownState
    {
        public CaptureService owner;
        public List<Exception> teardownFailures;
        public Func<string> recordingFinalization;
        public Func<string> replayFinalization;
        public TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs> frameArrivedHandler;
        public MediaFrameReader frameReader;

        /// <summary>
        /// Each failure is logged, then wrapped with the operation name as message and the original
        /// as inner exception. The list is created on first use, so null means no failure was
        /// recorded.
        /// </summary>
        internal void RecordTeardownFailure(Exception error, string operation)
        {
            Logger.Error("Capture", error, operation);
            (teardownFailures ??= new List<Exception>()).Add(new InvalidOperationException(operation, error));
        }

        /// <summary>
        /// The nested finally blocks run replay finalization even if recording finalization throws,
        /// and stop the writer thread last in every case. An exception still propagates after these
        /// steps finish. The strings returned by the finalizers are discarded.
        /// </summary>
        internal void FinalizeOutputs()
        {
            try
            {
                recordingFinalization?.Invoke();
            }
            finally
            {
                try
                {
                    replayFinalization?.Invoke();
                }
                finally
                {
                    owner.StopWriterThread();
                }
            }
        }

        internal void DetachFrameHandler()
        {
            // A null handler means none was attached, and frameReader is only dereferenced when a
            // handler exists.
            if (frameArrivedHandler != null)
            {
                frameReader.FrameArrived -= frameArrivedHandler;
            }
        }
    }

    /// <summary>
    /// Lists formats for one device id through a temporary MediaCapture opened shared read-only
    /// with CPU memory, so another active session can keep exclusive control.
    /// </summary>
    private sealed class ExactDeviceFormatQuery
    {
        public string deviceId;

        internal async Task<List<MediaFormat>> EnumerateAsync()
        {
            // The restart guard runs before any MediaCapture is created, so a blocked restart
            // throws without opening the device.
            ApplicationRestartCoordinator.ThrowIfRestartBlocked("managed MediaCapture exact-device format enumeration");
            MediaCapture capture = null;
            try
            {
                capture = new MediaCapture();
                await capture.InitializeAsync(new MediaCaptureInitializationSettings
                {
                    VideoDeviceId = deviceId,
                    StreamingCaptureMode = StreamingCaptureMode.Video,
                    SharingMode = MediaCaptureSharingMode.SharedReadOnly,
                    MemoryPreference = MediaCaptureMemoryPreference.Cpu
                });
                return ExtractMCFormats(capture);
            }
            finally
            {
                // Runs even when InitializeAsync throws. capture stays null if the constructor
                // itself failed.
                DisposeTemporaryMediaCaptureOrPoison(capture, "exact-device format enumeration");
            }
        }
    }

    private sealed class SourceGroupFormatQuery
    {
        public string deviceName;

        internal async Task<List<MediaFormat>> EnumerateAsync()
        {
            ApplicationRestartCoordinator.ThrowIfRestartBlocked("managed MediaCapture SourceGroup format enumeration");
            var groups = await MediaFrameSourceGroup.FindAllAsync();
            // Matching is a case-insensitive substring test in both directions, so a device named
            // "Cam" matches a group named "USB Cam" and the reverse.
            var matches = groups
                .Where(g => g.DisplayName.Contains(deviceName, StringComparison.OrdinalIgnoreCase)
                    || deviceName.Contains(g.DisplayName, StringComparison.OrdinalIgnoreCase))
                .ToList();
            // Zero matches or several matches both return an empty list rather than opening an
            // ambiguous group.
            if (matches.Count != 1)
            {
                Logger.Log("Capture", $"MC format SourceGroup fallback refused: device='{deviceName}' " + $"matchCount={matches.Count}");
                return new List<MediaFormat>();
            }

            MediaCapture capture = null;
            try
            {
                capture = new MediaCapture();
                await capture.InitializeAsync(new MediaCaptureInitializationSettings
                {
                    SourceGroup = matches[0],
                    SharingMode = MediaCaptureSharingMode.SharedReadOnly,
                    StreamingCaptureMode = StreamingCaptureMode.Video,
                    MemoryPreference = MediaCaptureMemoryPreference.Cpu
                });
                return ExtractMCFormats(capture);
            }
            finally
            {
                DisposeTemporaryMediaCaptureOrPoison(capture, "SourceGroup format enumeration");
            }
        }
    }

    private sealed class CaptureStartPublication
    {
        public CaptureService owner;
        public CaptureStartPublicationContext publicationContext;
        public Action publish;

        internal bool TryPublish()
        {
            // A volatile reference comparison against the owner's current context. If a newer
            // start has replaced it, publish is skipped.
            if (!ReferenceEquals(Volatile.Read(ref owner._captureStartPublicationContext), publicationContext))
            {
                return false;
            }
            publish();
            return true;
        }
    }

    private sealed class CaptureStartPublicationResult
    {
        public bool exactContextPublished;
        public CaptureStartPublication publication;

        internal void Publish()
        {
            // Records whether publish ran so the caller can inspect the result after the callback
            // returns.
            exactContextPublished = publication.TryPublish();
        }
    }

    /// <summary>
    /// Per-frame bundle shared by the dispatch classes below. RecordFrameStatistics writes
    /// ticksNow, which HighlightFrameDispatch reads, so statistics must be recorded before the
    /// frame-arrived event is raised.
    /// </summary>
    private sealed class SoftwareFrameDelivery
    {
        public CaptureService owner;
        public SoftwareBitmap displayBitmap;
        public CaptureSessionSnapshot captureSession;
        public CaptureStartPublicationContext publicationContext;
        public long sourceTimestamp;
        public bool hasFrameContentSample;
        public CaptureFrameContentMetrics frameContentMetrics;
        public long frameContentSampledAt;
        public long ticksNow;
        public Action<SoftwareBitmap, CaptureSessionSnapshot, long> ocrFrameOffered;
        public HighlightFrameDemandSnapshot highlightDemand;
        public EventHandler<FrameArrivedEventArgs> frameArrived;
        public EventHandler<CaptureFrameReadyEventArgs> frameReady;

        internal void MarkFirstFrameSize()
        {
            owner._hasReceivedFrame = true;
            owner.CurrentWidth = displayBitmap.PixelWidth;
            owner.CurrentHeight = displayBitmap.PixelHeight;
        }

        /// <summary>
        /// Consumers receive this as their admission callback. It publishes an empty action, so it
        /// only tests that the service is live, capturing and still on this session and context.
        /// </summary>
        internal bool TryAdmitFrame()
        {
            if (!owner.IsDisposed && owner.IsCapturing)
            {
                return owner.TryPublishCaptureFrame(captureSession, publicationContext, () => { });
            }
            return false;
        }

        internal void OfferToMonitorOverlay()
        {
            MonitorAnalysisOverlay.OfferSoftware(displayBitmap, TryAdmitFrame);
        }

        internal void OfferToStudio()
        {
            StudioSession.OfferPrimary(owner, displayBitmap, captureSession.Generation, TryAdmitFrame);
        }

        internal void OfferToPortraitBeauty()
        {
            PortraitBeautyService.Instance.OfferSoftware(displayBitmap, owner.SoftwareStyleSession, TryAdmitFrame);
        }

        internal void OfferToRecording()
        {
            owner.OfferSoftwareRecordingFrame(displayBitmap, owner.SoftwareStyleSession, sourceTimestamp, captureSession);
        }

        internal void OfferToExternalOutput()
        {
            ExternalOutputWindow.OfferSoftware(displayBitmap, TryAdmitFrame);
        }

        /// <summary>
        /// Updates frame and rate counters on the owner from the delivered bitmap.
        /// </summary>
        internal void RecordFrameStatistics()
        {
            owner._hasReceivedFrame = true;
            owner.MaybeReportCaptureFirstFrame(displayBitmap.PixelWidth, displayBitmap.PixelHeight);
            owner.MarkVideoFrameArrived();
            owner.CurrentWidth = displayBitmap.PixelWidth;
            owner.CurrentHeight = displayBitmap.PixelHeight;
            // This timestamp feeds the delivery window and delivered-frame record. The fps and
            // latency math below uses a separate UtcNow read.
            long deliveredAt = DateTime.UtcNow.Ticks;
            owner._frameDeliveryWindow.Observe(deliveredAt);
            owner.RecordDeliveredFrame(owner.CurrentWidth, owner.CurrentHeight, deliveredAt);
            if (hasFrameContentSample)
            {
                owner.PublishManagedFrameContentEvidence(captureSession, frameContentMetrics, frameContentSampledAt);
            }
            owner._frameCount = owner._frameCount + 1;
            owner._totalFrameCount = owner._totalFrameCount + 1L;
            DateTime now = DateTime.UtcNow;
            double elapsedSeconds = (now - owner._fpsTimer).TotalSeconds;
            // Measured fps is the number of frames counted since _fpsTimer once at least a second
            // has passed. For example, 31 frames over 1.03 s gives about 30.1, after which the
            // counter and timer reset.
            if (elapsedSeconds >= 1.0)
            {
                owner.MeasuredFps = owner._frameCount / elapsedSeconds;
                owner._frameCount = 0;
                owner._fpsTimer = now;
            }
            ticksNow = now.Ticks;
            // Latency is the gap between consecutive deliveries. Ticks are 100 ns, so 333,333
            // ticks becomes 33.3 ms. It is skipped on the first frame, while _lastTimestamp is
            // still 0.
            if (owner._lastTimestamp > 0L)
            {
                owner.LatencyMs = (ticksNow - owner._lastTimestamp) / 10000.0;
            }
            owner._lastTimestamp = ticksNow;
        }

        internal void OfferToOcr()
        {
            try
            {
                ocrFrameOffered(displayBitmap, captureSession, highlightDemand.DetectionRunGeneration);
            }
            catch (Exception ex)
            {
                // Failures are counted atomically and only the 1st and every 120th are logged, so
                // a persistent fault cannot flood the log at frame rate.
                long failureCount = Interlocked.Increment(ref owner._highlightOcrOfferFailureCount);
                if (failureCount == 1L || failureCount % 120L == 0L)
                {
                    Logger.Error("Highlight", ex, $"OCR borrowed-frame offer failed count={failureCount}");
                }
            }
        }

        internal bool TryPublish(Action publish)
        {
            return owner.TryPublishCaptureFrame(captureSession, publicationContext, publish);
        }
    }

    /// <summary>
    /// Moves the pending bitmap into the owner's latest-bitmap slot and hands back the bitmap it
    /// replaces in retiredCache.
    /// </summary>
    private sealed class LatestBitmapSwap
    {
        public SoftwareBitmap retiredCache;
        public SoftwareBitmap pendingCache;
        public bool cachePublished;
        public SoftwareFrameDelivery delivery;

        internal void TryPublishLatestBitmap()
        {
            // TryEnter keeps the frame path from blocking. If the lock is busy the swap is
            // skipped, pendingCache is kept and cachePublished stays false.
            if (!Monitor.TryEnter(delivery.owner._frameLock))
            {
                return;
            }
            try
            {
                retiredCache = delivery.owner._latestBitmap;
                delivery.owner._latestBitmap = pendingCache;
                delivery.owner._latestBitmapSession = delivery.captureSession;
                // Clearing pendingCache marks that the owner now references the bitmap, leaving
                // only retiredCache for the caller to deal with.
                pendingCache = null;
                cachePublished = true;
            }
            finally
            {
                Monitor.Exit(delivery.owner._frameLock);
            }
        }
    }

    private sealed class HighlightFrameDispatch
    {
        public byte[] highlightFrame;
        public int frameW;
        public int frameH;
        public SoftwareFrameDelivery delivery;

        internal void RaiseFrameArrived()
        {
            try
            {
                // Sends the raw byte frame with a null bitmap. Any exception from subscribers is
                // swallowed so that frame delivery continues.
                delivery.frameArrived(delivery.owner, new FrameArrivedEventArgs(highlightFrame, frameW, frameH, delivery.ticksNow, (SoftwareBitmap)null, delivery.captureSession, delivery.highlightDemand.DetectionRunGeneration));
            }
            catch
            {
            }
        }
    }

    private sealed class FrameReadyDispatch
    {
        public CaptureFrameReadyEventArgs frame;
        public SoftwareFrameDelivery delivery;

        internal void RaiseFrameReady()
        {
            // Unlike RaiseFrameArrived, there is no catch here, so a subscriber's exception
            // reaches the caller.
            delivery.frameReady(delivery.owner, frame);
        }
    }

    private sealed class PhoneSourcePublication
    {
        public CaptureService owner;
        public CaptureStartPublicationContext publicationContext;
        public NativeFrameSessionBinding phoneBinding;

        internal bool TryPublish(Action publish)
        {
            // The checks and publish run under the phone-source transition lock, so a backend
            // switch cannot happen between the check and the publish.
            lock (owner._phoneSourceTransitionLock)
            {
                // All four conditions must hold: the same binding instance, the phone backend, an
                // active capture, and a native generation the core reports as current (zero means
                // stale).
                if (!ReferenceEquals(Volatile.Read(ref owner._nativeFrameSessionBinding), phoneBinding)
                    || owner._activeBackend != CaptureBackend.PhoneSource
                    || !owner.IsCapturing
                    || CaptureCore.cc_is_presentation_generation_current(phoneBinding.SourceGeneration) == 0)
                {
                    return false;
                }
                publish();
                return true;
            }
        }
    }

    private sealed class NativeGenerationPublication
    {
        public ulong nativeGeneration;
        public PhoneSourcePublication phonePublication;

        internal bool TryPublish(Action publish)
        {
            // A generation of 0 skips the native checks and goes straight to the ordinary frame
            // publication.
            if (nativeGeneration != 0ul)
            {
                NativeFrameSessionBinding binding = Volatile.Read(ref phonePublication.owner._nativeFrameSessionBinding);
                // The binding must carry this exact generation and publication context, and the
                // context must have native presentation admitted.
                if (!phonePublication.publicationContext.IsNativePresentationAdmitted
                    || binding == null
                    || binding.SourceGeneration != nativeGeneration
                    || !ReferenceEquals(binding.PublicationContext, phonePublication.publicationContext))
                {
                    return false;
                }
                try
                {
                    if (CaptureCore.cc_is_presentation_generation_current(nativeGeneration) == 0)
                    {
                        return false;
                    }
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                    return false;
                }
            }
            return phonePublication.owner.TryPublishCaptureFrame(phonePublication.publicationContext.CaptureSession, phonePublication.publicationContext, publish);
        }
    }

    private sealed class PhoneSourceStartRequest
    {
        public CaptureService owner;
        public int width;
        public int height;
        public double fps;

        internal void ApplyPendingResize()
        {
            // A resize is queued only when both pending dimensions are positive; a zero in either
            // means no resize is pending.
            if (owner._pendingResizeW > 0 && owner._pendingResizeH > 0)
            {
                owner.QueueNativeResize(owner._pendingResizeW, owner._pendingResizeH, owner._pendingScaleX, owner._pendingScaleY);
            }
        }
    }

    private sealed class PhoneSourceStartCall
    {
        public long requestId;
        public PhoneSourceStartRequest request;

        internal int StartNativePhoneSource()
        {
            // Returns the native start call's int status unchanged, with requestId passed through
            // to the core.
            return CaptureCore.cc_start_phone_source_ex(request.width, request.height, request.fps, requestId);
        }
    }

    /// <summary>
    /// Flags recording how far a phone-source start progressed, so the caller can tell which steps
    /// ran.
    /// </summary>
    private sealed class PhoneSourceStartProgress
    {
        public bool phoneNativeWorkStarted;
        public bool lifecyclePublished;
        public long lifecycleGeneration;
        public PhoneSourceStartCall startCall;

        internal void MarkNativeWorkStarted()
        {
            phoneNativeWorkStarted = true;
        }

        internal void PublishCoreInitialized()
        {
            // Stores whether the owner accepted the core-initialized publication for
            // lifecycleGeneration.
            lifecyclePublished = startCall.request.owner.TryPublishNativeCoreInitialized(lifecycleGeneration);
        }
    }

    /// <summary>
    /// Returns false only when webcam access is denied by the user or the system, after opening the
    /// camera privacy settings page. Every other status returns true.
    /// </summary>
    private static async Task<bool> CheckCameraAccessAsync()
    {
        try
        {
            AppCapabilityAccessStatus status = AppCapability.Create("webcam").CheckAccess();
            Logger.Log("Capture", $"Camera access status: {status}");
            if (status == AppCapabilityAccessStatus.DeniedBySystem || status == AppCapabilityAccessStatus.DeniedByUser)
            {
                Logger.Log("Capture", "Camera access DENIED — opening privacy settings");
                await Launcher.LaunchUriAsync(new Uri("ms-settings:privacy-webcam"));
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.Log("Capture", "Privacy check failed (proceeding): " + ex.Message);
            return true;
        }
    }
}

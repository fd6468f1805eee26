/*
 * Holds the state and helper methods that capture start, teardown and per-frame delivery pass
 * around as objects. Format negotiation scores and filters candidate VideoEncodingProperties
 * against the requested width, height, fps and pixel format, then commits the chosen one through
 * ocj. Format queries open a temporary MediaCapture in shared read-only mode, and teardown
 * finalizes the writers and collects failures in a fixed order. Most publication paths compare the
 * current start-publication context or native session binding by reference before running a
 * publish action. A frame-delivery path fans one bitmap out to its consumers, records frame
 * statistics and swaps the cached latest bitmap under `_frameLock`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Studio;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    private sealed partial class auh
    {
        internal bool TryCommitNegotiatedFormat(VideoEncodingProperties committed, MediaStreamType streamType, string authority)
        {
            // The format fields are written inside the callback handed to TryPublishCaptureStart
            // for captureSession; when that call returns false the method returns false without
            // logging.
            if (!ocj.TryPublishCaptureStart(captureSession, delegate
            {
                ocj.CurrentWidth = (int)committed.Width;
                ocj.CurrentHeight = (int)committed.Height;
                ocj.CurrentFps = dkv(committed);
                ocj.PixelFormat = committed.Subtype;
                // Runs after CurrentWidth and CurrentHeight are assigned, so the colour space is
                // inferred from the newly committed size and not the previous one.
                ocj.ColorSpace = InferColorSpace(committed.Subtype, ocj.CurrentWidth, ocj.CurrentHeight);
                ocj.RecordNegotiatedFormat(captureSession.Generation, ocj.CurrentWidth, ocj.CurrentHeight, ocj.CurrentFps, committed.Subtype, null);
            }))
            {
                return false;
            }
            // The log line reads the recorded evidence back rather than `committed`, so it shows
            // what was actually stored, with null subtypes printed as "unavailable".
            CaptureFormatEvidenceValue negotiated = ocj.ReadCaptureFormatEvidence().Negotiated;
            string tag = "Capture";
            Logger.Log(tag, $"MC NEG: committed={negotiated.Width}x{negotiated.Height}@{negotiated.Fps:F2} input={negotiated.InputSubtype ?? "unavailable"} " + $"output={negotiated.OutputSubtype ?? "unavailable"} " + $"stream={streamType} authority={authority}");
            return true;
        }
        internal bool MatchesNativeResolution(VideoEncodingProperties format)
        {
            return (int)format.Width == width && (int)format.Height == height;
        }
        internal double NativeFpsDistance(VideoEncodingProperties format)
        {
            // Absolute difference, so a format above or below the target counts the same; for
            // example dkv giving 29.97 against fps 30 yields 0.03.
            return Math.Abs(dkv(format) - fps);
        }
        internal int ScoreNativeSubtype(VideoEncodingProperties format)
        {
            // An equivalent of preferredPixelFormat outranks the fixed order: with MJPG preferred,
            // an MJPG format scores 10 while NV12 stays at 3 and any other subtype gets 1.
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
        internal bool MatchesManagedResolution(VideoEncodingProperties f)
        {
            return (int)f.Width == width && (int)f.Height == height;
        }
        internal bool MatchesManagedTiming(VideoEncodingProperties f)
        {
            return ManagedCaptureFormatPolicy.MatchesRequestedTiming((int)f.Width, (int)f.Height, dkv(f), width, height, fps);
        }
        internal bool MatchesExactUhdRequest(VideoEncodingProperties f)
        {
            // Passes every format when requiresExactUhdFormat is false; only an exact request
            // applies the full size, timing and subtype match.
            return !requiresExactUhdFormat || ManagedCaptureFormatPolicy.MatchesExactRequest((int)f.Width, (int)f.Height, dkv(f), f.Subtype, width, height, fps, preferredPixelFormat);
        }
        internal double ManagedFpsDistance(VideoEncodingProperties f)
        {
            return Math.Abs(dkv(f) - fps);
        }
    }

    /// <summary>
    /// Carries the state shared by the teardown steps: the failures collected so far, the two
    /// writer finalizers and the frame handler to detach.
    /// </summary>
    private sealed class CaptureTeardownScope
    {
        public CaptureService owner;

        public List<Exception> teardownFailures;

        public Func<string> recordingFinalization;

        public Func<string> replayFinalization;

        public TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs> frameArrivedHandler;

        public MediaFrameReader frameReader;
        internal void RecordTeardownFailure(Exception error, string operation)
        {
            // The list is created on the first failure, so a null teardownFailures means nothing
            // failed; each entry wraps the error with the operation text as its message.
            Logger.Error("Capture", error, operation);
            (teardownFailures ?? (teardownFailures = new List<Exception>())).Add(new InvalidOperationException(operation, error));
        }
        internal void FinalizeWriters()
        {
            // The nested finally blocks make replay finalization run even if recording
            // finalization throws, and StopWriterThread run even if either throws; if several
            // throw, the last exception replaces the earlier ones.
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
        internal void DetachFrameArrivedHandler()
        {
            // Only the handler is checked, so frameReader must be set whenever frameArrivedHandler
            // is.
            if (frameArrivedHandler != null)
            {
                frameReader.FrameArrived -= frameArrivedHandler;
            }
        }
    }

    private sealed class ExactDeviceFormatQuery
    {
        public string deviceId;
        internal async Task<List<MediaFormat>> EnumerateAsync()
        {
            // Checked before any MediaCapture exists, so a blocked restart throws without touching
            // the device.
            ApplicationRestartCoordinator.ThrowIfRestartBlocked("managed MediaCapture exact-device format enumeration");
            MediaCapture mediaCapture = null;
            try
            {
                mediaCapture = new MediaCapture();
                // SharedReadOnly lets the query read formats without taking exclusive control of
                // the device.
                await mediaCapture.InitializeAsync(new MediaCaptureInitializationSettings
                {
                    VideoDeviceId = deviceId,
                    StreamingCaptureMode = StreamingCaptureMode.Video,
                    SharingMode = MediaCaptureSharingMode.SharedReadOnly,
                    MemoryPreference = MediaCaptureMemoryPreference.Cpu
                });
                return ExtractMCFormats(mediaCapture);
            }
            finally
            {
                // Runs even when construction or InitializeAsync throws, in which case
                // mediaCapture may still be null.
                DisposeTemporaryMediaCaptureOrPoison(mediaCapture, "exact-device format enumeration");
            }
        }
    }

    private sealed class SourceGroupFormatQuery
    {
        public string deviceName;
        internal async Task<List<MediaFormat>> EnumerateAsync()
        {
            ApplicationRestartCoordinator.ThrowIfRestartBlocked("managed MediaCapture SourceGroup format enumeration");
            IReadOnlyList<MediaFrameSourceGroup> groups = await MediaFrameSourceGroup.FindAllAsync();
            // Matches by substring in either direction, ignoring case: "USB Camera" matches a
            // group named "USB Camera (2)" and one named "Camera". An empty deviceName matches
            // every group, so it passes the next check only when exactly one group exists.
            List<MediaFrameSourceGroup> matches = groups.Where(g => g.DisplayName.Contains(deviceName, StringComparison.OrdinalIgnoreCase) || deviceName.Contains(g.DisplayName, StringComparison.OrdinalIgnoreCase)).ToList();
            // Zero or several matches return an empty list instead of choosing among groups.
            if (matches.Count != 1)
            {
                Logger.Log("Capture", $"MC format SourceGroup fallback refused: device='{deviceName}' " + $"matchCount={matches.Count}");
                return new List<MediaFormat>();
            }
            MediaCapture mediaCapture = null;
            try
            {
                mediaCapture = new MediaCapture();
                await mediaCapture.InitializeAsync(new MediaCaptureInitializationSettings
                {
                    SourceGroup = matches[0],
                    SharingMode = MediaCaptureSharingMode.SharedReadOnly,
                    StreamingCaptureMode = StreamingCaptureMode.Video,
                    MemoryPreference = MediaCaptureMemoryPreference.Cpu
                });
                return ExtractMCFormats(mediaCapture);
            }
            finally
            {
                DisposeTemporaryMediaCaptureOrPoison(mediaCapture, "SourceGroup format enumeration");
            }
        }
    }

    private sealed class StartPublicationScope
    {
        public CaptureService owner;

        public CaptureStartPublicationContext publicationContext;

        public Action publish;

        internal bool TryPublish()
        {
            // Compared by reference with the owner's current context, so once a newer start
            // replaces it, this scope's publish is skipped and false is returned.
            if (!ReferenceEquals(Volatile.Read(in owner._captureStartPublicationContext), publicationContext))
            {
                return false;
            }
            publish();
            return true;
        }
    }

    private sealed class ExactContextPublicationScope
    {
        public bool exactContextPublished;

        public StartPublicationScope publication;
        internal void Publish()
        {
            // Stores the outcome so the caller can later tell whether the exact context was
            // published.
            exactContextPublished = publication.TryPublish();
        }
    }

    /// <summary>
    /// Bundles one managed frame's bitmap, session and publication context with the handlers
    /// captured for it, so each consumer step works on the same frame.
    /// </summary>
    private sealed class ManagedFrameScope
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
        internal void MarkFrameReceived()
        {
            owner._hasReceivedFrame = true;
            owner.CurrentWidth = displayBitmap.PixelWidth;
            owner.CurrentHeight = displayBitmap.PixelHeight;
        }
        internal bool IsFrameStillCurrent()
        {
            if (!owner.IsDisposed && owner.IsCapturing)
            {
                // The empty delegate turns TryPublishCaptureFrame into a pure currency check; the
                // method is handed to the overlay, studio, beauty and external-output consumers so
                // they can recheck later.
                return owner.TryPublishCaptureFrame(captureSession, publicationContext, delegate { });
            }
            return false;
        }
        internal void OfferToMonitorOverlay()
        {
            MonitorAnalysisOverlay.OfferSoftware(displayBitmap, IsFrameStillCurrent);
        }
        internal void OfferToStudio()
        {
            StudioSession.OfferPrimary(owner, displayBitmap, captureSession.Generation, IsFrameStillCurrent);
        }
        internal void OfferToPortraitBeauty()
        {
            PortraitBeautyService.Instance.OfferSoftware(displayBitmap, owner.SoftwareStyleSession, IsFrameStillCurrent);
        }
        internal void OfferToRecording()
        {
            owner.OfferSoftwareRecordingFrame(displayBitmap, owner.SoftwareStyleSession, sourceTimestamp, captureSession);
        }
        internal void OfferToExternalOutput()
        {
            ExternalOutputWindow.OfferSoftware(displayBitmap, IsFrameStillCurrent);
        }
        internal void RecordFrameStatistics()
        {
            owner._hasReceivedFrame = true;
            owner.MaybeReportCaptureFirstFrame(displayBitmap.PixelWidth, displayBitmap.PixelHeight);
            owner.MarkVideoFrameArrived();
            owner.CurrentWidth = displayBitmap.PixelWidth;
            owner.CurrentHeight = displayBitmap.PixelHeight;
            long utcNow = DateTime.UtcNow.Ticks;
            owner._frameDeliveryWindow.Observe(utcNow);
            owner.RecordDeliveredFrame(owner.CurrentWidth, owner.CurrentHeight, utcNow);
            if (hasFrameContentSample)
            {
                owner.PublishManagedFrameContentEvidence(captureSession, frameContentMetrics, frameContentSampledAt);
            }
            owner._frameCount++;
            owner._totalFrameCount++;
            DateTime utcNow2 = DateTime.UtcNow;
            // MeasuredFps is refreshed once at least a second has passed: 31 frames over 1.03 s
            // gives about 30.1, after which the count and timer restart.
            double num = (utcNow2 - owner._fpsTimer).TotalSeconds;
            if (num >= 1.0)
            {
                owner.MeasuredFps = (double)owner._frameCount / num;
                owner._frameCount = 0;
                owner._fpsTimer = utcNow2;
            }
            // ticksNow is assigned only here, and RaiseFrameArrived sends it as the frame time, so
            // this method must run before that event is raised.
            ticksNow = utcNow2.Ticks;
            // Skipped while _lastTimestamp is 0, so the first frame sets no latency; ticks are 100
            // ns, so a gap of 333,333 ticks gives 33.3 ms.
            if (owner._lastTimestamp > 0)
            {
                owner.LatencyMs = (double)(ticksNow - owner._lastTimestamp) / 10000.0;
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
                // The atomic counter is never reset here, so errors are logged on failures 1, 120,
                // 240 and so on while the rest are swallowed.
                long num = Interlocked.Increment(ref owner._highlightOcrOfferFailureCount);
                if (num == 1 || num % 120 == 0)
                {
                    Logger.Error("Highlight", ex, $"OCR borrowed-frame offer failed count={num}");
                }
            }
        }
        internal bool TryPublishFrame(Action publish)
        {
            return owner.TryPublishCaptureFrame(captureSession, publicationContext, publish);
        }
    }

    private sealed class FrameCacheSwapScope
    {
        public SoftwareBitmap retiredCache;

        public SoftwareBitmap pendingCache;

        public bool cachePublished;

        public ManagedFrameScope frame;
        internal void TryPublishCache()
        {
            // Does not wait for the lock; if it is busy, cachePublished stays false and
            // pendingCache is still held by this scope.
            if (!Monitor.TryEnter(frame.owner._frameLock))
            {
                return;
            }
            try
            {
                // The owner's previous bitmap moves to retiredCache, and pendingCache is cleared
                // once the owner holds it.
                retiredCache = frame.owner._latestBitmap;
                frame.owner._latestBitmap = pendingCache;
                frame.owner._latestBitmapSession = frame.captureSession;
                pendingCache = null;
                cachePublished = true;
            }
            finally
            {
                Monitor.Exit(frame.owner._frameLock);
            }
        }
    }

    private sealed class HighlightFrameScope
    {
        public byte[] highlightFrame;

        public int frameW;

        public int frameH;

        public ManagedFrameScope frame;
        internal void RaiseFrameArrived()
        {
            try
            {
                // Any exception from subscribers, including a null handler, is discarded so frame
                // delivery carries on.
                frame.frameArrived(frame.owner, new FrameArrivedEventArgs(highlightFrame, frameW, frameH, frame.ticksNow, null, frame.captureSession, frame.highlightDemand.DetectionRunGeneration));
            }
            catch
            {
            }
        }
    }

    private sealed class FrameReadyScope
    {
        public CaptureFrameReadyEventArgs frame;

        public ManagedFrameScope frameScope;
        internal void RaiseFrameReady()
        {
            // Unlike RaiseFrameArrived, exceptions from frameReady subscribers propagate to the
            // caller.
            frameScope.frameReady(frameScope.owner, frame);
        }
    }

    private sealed class PhoneFramePublicationScope
    {
        public CaptureService owner;

        public CaptureStartPublicationContext publicationContext;

        public NativeFrameSessionBinding phoneBinding;
        internal bool TryPublishPhoneFrame(Action publish)
        {
            // publish runs while the lock is held, so code that takes the same lock cannot change
            // the binding, backend or capture state between the check and the publish.
            lock (owner._phoneSourceTransitionLock)
            {
                // All four must hold: the same binding object, the PhoneSource backend, an active
                // capture and a current native presentation generation (a nonzero result).
                if (!ReferenceEquals(Volatile.Read(in owner._nativeFrameSessionBinding), phoneBinding) || owner._activeBackend != CaptureBackend.PhoneSource || !owner.IsCapturing || CaptureCore.cc_is_presentation_generation_current(phoneBinding.SourceGeneration) == 0)
                {
                    return false;
                }
                publish();
                return true;
            }
        }
    }

    private sealed class NativeFramePublicationScope
    {
        public ulong nativeGeneration;

        public PhoneFramePublicationScope phoneScope;
        internal bool TryPublishNativeFrame(Action publish)
        {
            // A zero generation skips the native checks and relies only on TryPublishCaptureFrame.
            if (nativeGeneration != 0)
            {
                NativeFrameSessionBinding nativeFrameSessionBinding = Volatile.Read(in phoneScope.owner._nativeFrameSessionBinding);
                // Requires native presentation to be admitted and the current binding to carry
                // both this generation and this exact publication context.
                if (!phoneScope.publicationContext.IsNativePresentationAdmitted || (!(nativeFrameSessionBinding?.SourceGeneration == nativeGeneration) || !ReferenceEquals(nativeFrameSessionBinding.PublicationContext, phoneScope.publicationContext)))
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
                catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
                {
                    return false;
                }
            }
            return phoneScope.owner.TryPublishCaptureFrame(phoneScope.publicationContext.CaptureSession, phoneScope.publicationContext, publish);
        }
    }

    private sealed class PhoneSourceStartScope
    {
        public CaptureService owner;

        public int width;

        public int height;

        public double fps;
        internal void ApplyPendingResize()
        {
            // Applied only when both pending dimensions are positive; a zero or negative width or
            // height leaves the resize unqueued.
            if (owner._pendingResizeW > 0 && owner._pendingResizeH > 0)
            {
                owner.QueueNativeResize(owner._pendingResizeW, owner._pendingResizeH, owner._pendingScaleX, owner._pendingScaleY);
            }
        }
    }

    private sealed class PhoneSourceRequestScope
    {
        public long requestId;

        public PhoneSourceStartScope start;
        internal int StartNativePhoneSource()
        {
            // Forwards the start size, fps and requestId and returns the native call's integer
            // result unchanged.
            return CaptureCore.cc_start_phone_source_ex(start.width, start.height, start.fps, requestId);
        }
    }

    private sealed class PhoneSourceLifecycleScope
    {
        public bool phoneNativeWorkStarted;

        public bool lifecyclePublished;

        public long lifecycleGeneration;

        public PhoneSourceRequestScope request;
        internal void MarkNativeWorkStarted()
        {
            phoneNativeWorkStarted = true;
        }
        internal void PublishLifecycle()
        {
            // Records whether the native core initialization was published for
            // lifecycleGeneration.
            lifecyclePublished = request.start.owner.TryPublishNativeCoreInitialized(lifecycleGeneration);
        }
    }
}

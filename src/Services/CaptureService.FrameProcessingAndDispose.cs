/*
 * Enumerates camera formats through short-lived MediaCapture instances, commits a capture start,
 * and runs each delivered frame through conversion, consumer hand-off, optional color style or
 * brightness/contrast/saturation filtering, snapshot caching and FrameReady publication, then
 * tears everything down in Dispose. Every frame-side step is gated by TryPublishCaptureStart or
 * TryPublishCaptureFrame against the frame's CaptureSessionSnapshot and publication context, so a
 * frame from a retired session stops at the next gate. The first admitted frame after an
 * uncommitted start calls FinalizeStartCore and is dropped; later frames flow to consumers.
 * ProcessFrame owns the bitmap and disposes it on every early exit; on the FrameReady path
 * ownership moves to the event args. Dispose invalidates sessions and generations first, then
 * stops native, Media Foundation and managed MediaCapture resources in a fixed order.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using SelvoNor.Interop;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.CoreLogic;
using SelvoNor.Controls;
using SelvoNor.Studio;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    /// <summary>
    /// Tries the exact WinRT device id when one exists and returns that result even when it is
    /// empty or failed; the SourceGroup name-matching path runs only when the device has no WinRT
    /// id. Ordinary failures are logged and yield an empty list, while
    /// NativeRestartRequiredException requests a restart and propagates.
    /// </summary>
    private static async Task<List<MediaFormat>> EnumerateFormatsViaMCAsync(CaptureDevice device)
    {
        // This method is solely for device format enumeration
        // (video resolutions, frame rates, pixel formats).
        // It does not capture video frames.
        ApplicationRestartCoordinator.ThrowIfRestartBlocked(
            "managed MediaCapture format enumeration");

        // Stays empty unless an enumeration succeeds, so every failure path below returns an empty
        // list rather than null.
        var formats = new List<MediaFormat>();
        var deviceId = device.WinRTDeviceId;

        if (!string.IsNullOrWhiteSpace(deviceId))
        {
            try
            {
                // The MediaCapture is created, initialized and disposed entirely inside the
                // owner-domain callback, so its whole lifetime runs under that operation label.
                formats = await ManagedMediaCaptureOwnerDomain.Process
                    .RunTemporaryOwnerOperationAsync(
                        "exact-device format enumeration",
                        async () =>
                        {
                            var mc = new MediaCapture();
                            // An empty AudioDeviceId together with Video-only streaming keeps
                            // audio devices out of the probe; ExclusiveControl is requested so the
                            // controller exposes its stream properties.
                            var init = new MediaCaptureInitializationSettings
                            {
                                VideoDeviceId = deviceId,
                                AudioDeviceId = "",
                                StreamingCaptureMode = StreamingCaptureMode.Video,
                                SharingMode = MediaCaptureSharingMode.ExclusiveControl,
                            };

                            List<MediaFormat> exactFormats;
                            // The finally block disposes the instance even when InitializeAsync
                            // throws; a failed disposal replaces the original exception with the
                            // quarantine exception from DisposeTemporaryMediaCaptureOrPoison.
                            try
                            {
                                await mc.InitializeAsync(init);
                                exactFormats = ExtractMCFormats(mc);
                            }
                            finally
                            {
                                DisposeTemporaryMediaCaptureOrPoison(
                                    mc,
                                    "exact-device format enumeration");
                            }
                            return exactFormats;
                        });

                if (formats.Count > 0)
                    return formats;
            }
            catch (NativeRestartRequiredException)
            {
                ApplicationRestartCoordinator.Request(
                    "managed-media-capture-enumeration-unquiesced");
                throw;
            }
            catch (Exception ex)
            {
                Logger.Log("Capture", $"MC exact-device format enumeration failed: {ex.Message}");
            }

            // Returns the empty list without trying the SourceGroup path, so a device with a WinRT
            // id never falls back to name matching.
            return formats;
        }

        try
        {
            // Copied into a local so the lambda below captures a plain string rather than the
            // device.
            var resolvedDeviceName = device.Name;
            formats = await ManagedMediaCaptureOwnerDomain.Process
                .RunTemporaryOwnerOperationAsync(
                    "SourceGroup format enumeration",
                    async () =>
                    {
                        var sourceGroups = await MediaFrameSourceGroup.FindAllAsync();
                        // Exact case-insensitive display-name match comes first; only when it
                        // finds nothing does the looser substring match run.
                        var group = sourceGroups.FirstOrDefault(
                            g => string.Equals(
                                g.DisplayName,
                                resolvedDeviceName,
                                StringComparison.OrdinalIgnoreCase));
                        // Substring matching works in both directions, so a device named "USB
                        // Capture" matches a group named "USB Capture HDMI", and the reverse also
                        // matches; the first such group in enumeration order wins.
                        group ??= sourceGroups.FirstOrDefault(
                            g => g.DisplayName.Contains(
                                     resolvedDeviceName,
                                     StringComparison.OrdinalIgnoreCase) ||
                                 resolvedDeviceName.Contains(
                                     g.DisplayName,
                                     StringComparison.OrdinalIgnoreCase));
                        // With no matching group no MediaCapture is created and the caller gets an
                        // empty list.
                        if (group is null)
                            return new List<MediaFormat>();

                        var mc = new MediaCapture();
                        var init = new MediaCaptureInitializationSettings
                        {
                            SourceGroup = group,
                            StreamingCaptureMode = StreamingCaptureMode.Video,
                            SharingMode = MediaCaptureSharingMode.ExclusiveControl,
                        };
                        List<MediaFormat> sourceGroupFormats;
                        try
                        {
                            await mc.InitializeAsync(init);
                            sourceGroupFormats = ExtractMCFormats(mc);
                        }
                        finally
                        {
                            DisposeTemporaryMediaCaptureOrPoison(
                                mc,
                                "SourceGroup format enumeration");
                        }
                        return sourceGroupFormats;
                    });
        }
        catch (NativeRestartRequiredException)
        {
            ApplicationRestartCoordinator.Request(
                "managed-media-capture-enumeration-unquiesced");
            throw;
        }
        catch (Exception ex)
        {
            Logger.Log("Capture", $"MC format enumeration failed: {ex.Message}");
        }
        return formats;
    }

    /// <summary>
    /// Disposes a temporary MediaCapture; when Dispose throws, the owner domain is poisoned, the
    /// failure is logged, a restart is requested and the quarantine exception is thrown to the
    /// caller in place of returning.
    /// </summary>
    private static void DisposeTemporaryMediaCaptureOrPoison(
        MediaCapture? mediaCapture,
        string operation)
    {
        if (mediaCapture is null)
            return;

        try
        {
            mediaCapture.Dispose();
        }
        catch (Exception exception)
        {
            var quarantine = ManagedMediaCaptureOwnerDomain.Process
                .PoisonOwnerDisposalFailure(operation, exception);
            Logger.Error(
                "Capture",
                exception,
                quarantine.Message);
            ApplicationRestartCoordinator.Request(
                "managed-media-capture-enumeration-dispose-failed");
            throw quarantine;
        }
    }

    /// <summary>
    /// Reads VideoRecord stream properties and falls back to VideoPreview only when the record list
    /// is empty, producing one MediaFormat per VideoEncodingProperties entry.
    /// </summary>
    private static List<MediaFormat> ExtractMCFormats(MediaCapture capture)
    {
        var formats = new List<MediaFormat>();
        var props = capture.VideoDeviceController
            .GetAvailableMediaStreamProperties(MediaStreamType.VideoRecord)
            .OfType<VideoEncodingProperties>().ToList();
        if (props.Count == 0)
            props = capture.VideoDeviceController
                .GetAvailableMediaStreamProperties(MediaStreamType.VideoPreview)
                .OfType<VideoEncodingProperties>().ToList();

        foreach (var p in props)
        {
            // Frame rate is a rational number, e.g. 30000/1001 gives about 29.97; a zero
            // denominator yields 0 instead of dividing by zero. Min and max are set equal because
            // each entry carries a single rate.
            var fps = p.FrameRate.Denominator > 0
                ? (double)p.FrameRate.Numerator / p.FrameRate.Denominator : 0;
            formats.Add(new MediaFormat
            {
                Width = (int)p.Width, Height = (int)p.Height,
                MinFrameRate = fps, MaxFrameRate = fps,
                PixelFormat = p.Subtype
            });
        }
        return formats;
    }

    /// <summary>
    /// Commits the start for the given session by running FinalizeStartCore through
    /// TryPublishCaptureStart; a missing publication context or a rejected publication both surface
    /// as OperationCanceledException whose message carries the generation, e.g. generation 7 gives
    /// "capture_session_generation_7_finalize_rejected".
    /// </summary>
    private void FinalizeStart(
        CaptureSessionSnapshot captureSession,
        int width,
        int height,
        double fps,
        string backend)
    {
        var publicationContext = CaptureStartContext(captureSession)
            ?? throw new OperationCanceledException(
                $"capture_session_generation_{captureSession.Generation}_finalize_context_missing");
        if (TryPublishCaptureStart(
            captureSession,
            publicationContext,
            () => FinalizeStartCore(width, height, fps, backend, publicationContext)))
        {
            return;
        }

        throw new OperationCanceledException(
            $"capture_session_generation_{captureSession.Generation}_finalize_rejected");
    }

    private void FinalizeStartCore(
        int width,
        int height,
        double fps,
        string backend,
        CaptureStartPublicationContext publicationContext)
    {
        // Only zero values are filled, so dimensions or rate already set for the session are kept
        // and the arguments act as defaults.
        if (CurrentWidth == 0) CurrentWidth = width;
        if (CurrentHeight == 0) CurrentHeight = height;
        if (CurrentFps == 0) CurrentFps = fps;
        // Marked before IsCapturing is set; ProcessFrame checks IsCommitted to decide whether a
        // frame still has to finalize the start.
        publicationContext.MarkCommitted();
        IsCapturing = true;
        BeginDeliveredFrameSession();
        // Counters and the fps timer restart so measurements of this session do not include frames
        // from a previous one.
        _frameCount = 0;
        _totalFrameCount = 0;
        _fpsTimer = DateTime.UtcNow;
        _lastTimestamp = 0;
        // Seeding the last-logged values makes ProcessFrame log a resolution line only when a
        // frame's size differs from the committed size.
        _lastLoggedWidth = CurrentWidth;
        _lastLoggedHeight = CurrentHeight;
        _lastLoggedFps = CurrentFps;
        // Single authoritative resolution log per capture session
        var formatSnapshot = ReadCaptureFormatEvidence();
        Logger.Log("Resolution",
            $"{formatSnapshot.ToLogString()} | " +
            $"operational={CurrentWidth}x{CurrentHeight}@{CurrentFps:F2}");
        // The backend change is published before the running state so listeners that react to the
        // state already see the active backend.
        PublishBackendChanged(_activeBackend, publicationContext);

        PublishStateChanged(true, publicationContext);
        Logger.Log("Capture",
            $"✓ Capture started via {backend}: {formatSnapshot.ToLogString()} | " +
            $"operational={CurrentWidth}x{CurrentHeight}@{CurrentFps:F2} " +
            $"pipeline={PixelFormat}");
        DiagnosticHelper.LogCaptureSessionHeader(
            _currentDevice?.Name ?? "Unknown", _currentDevice?.DevicePath,
            CurrentWidth, CurrentHeight, CurrentFps,
            PixelFormat, backend, _d3dGpuPipelineActive);
    }

    /// <summary>
    /// Pre-allocate conversion buffers at capture start to eliminate first-frame allocation spike.
    /// Buffers are reused across all frames for the entire session.
    /// </summary>
    private void PreAllocateConversionBuffers(int width, int height, string pixelFormat)
    {
        // Failure here is logged and swallowed; the conversion paths then run with whatever
        // buffers exist.
        try
        {
            // Pre-allocate for the maximum expected conversion path:
            // NV12→BGRA or YUY2→BGRA produces width*height*4 bytes
            var pixelCount = width * height * 4;
            var pf = pixelFormat.ToUpperInvariant();

            // The flip buffer is allocated for every format; only one of the NV12 and YUY2 buffers
            // is allocated per call, and the other keeps whatever it held before.
            _flipBuffer = new byte[pixelCount];

            if (pf == "NV12")
                _nv12Buffer = new byte[pixelCount]; // Max NV12 input size
            else if (pf == "YUY2" || pf == "YUYV")
                _yuy2Buffer = new byte[pixelCount];

            Logger.Log("Capture", $"Pre-allocated conversion buffers: " +
                $"{pixelCount / 1024}KB ({pf}), " +
                $"flip={_flipBuffer?.Length / 1024}KB, " +
                $"nv12={_nv12Buffer?.Length / 1024}KB, " +
                $"yuy2={_yuy2Buffer?.Length / 1024}KB");
        }
        catch (Exception ex)
        {
            Logger.Log("Capture", $"Buffer pre-allocation failed (non-fatal): {ex.Message}");
        }
    }

    /// <summary>
    /// Detect the likely color space of NV12/YUY2 content by checking resolution and format.
    /// </summary>
    private static string InferColorSpace(string pixelFormat, int width, int height)
    {
        // Checks run in order: RGB/BGRA names, then exact YUV names, then P010/P016 by substring,
        // and anything else reports "SDR".
        var pf = pixelFormat.ToUpperInvariant();
        // RGB formats
        if (pf.Contains("RGB") || pf.Contains("BGRA"))
            return "sRGB";

        // YUV formats from capture cards
        if (pf == "NV12" || pf == "YUY2" || pf == "YUYV" || pf == "UYVY" || pf == "I420" || pf == "IYUV")
        {
            // HD content is typically BT.709, SD is BT.601
            if (width < 1280 && height < 720)
                return "BT.601";
            return "BT.709";
        }

        // 10/16-bit HDR formats
        if (pf.Contains("P010") || pf.Contains("P016"))
            return "BT.2020 (HDR)";

        return "SDR";
    }

    // Video Filter
    public double FilterBrightness { get; set; }
    /// <summary>
    /// Used only by ApplyFilterSafe, resized whenever the frame byte length changes, and dropped in
    /// Dispose.
    /// </summary>
    private byte[]? _filterPixelBuffer; // reusable buffer — eliminates per-frame GC pressure
    /// <summary>
    /// Builds a 256-entry table mapping each 8-bit channel value through contrast around the 0.5
    /// midpoint plus an additive brightness; saturation is not part of the table and is applied per
    /// pixel afterwards.
    /// </summary>
    private void RebuildLUT()
    {
        // Skips the rebuild when brightness and contrast are within 0.001 of the values the
        // current table was built from.
        if (Math.Abs(FilterBrightness - _lastB) < 0.001 && Math.Abs(FilterContrast - _lastC) < 0.001 && _brightnessLUT != null)
            return;
        _lastB = FilterBrightness;
        _lastC = FilterContrast;
        _brightnessLUT = new byte[256];
        for (int i = 0; i < 256; i++)
        {
            double v = i / 255.0;
            // With contrast 2 and brightness 0, entry 0 computes -0.5 and entry 255 computes 1.5,
            // both clamped, so inputs up to 63 map to 0; the byte cast truncates rather than
            // rounds.
            v = (v - 0.5) * FilterContrast + 0.5 + FilterBrightness;
            _brightnessLUT[i] = (byte)Math.Clamp(v * 255, 0, 255);
        }
    }

    /// <summary>
    /// Brightness counts as active past 0.001 from zero, contrast and saturation past 0.01 from
    /// 1.0.
    /// </summary>
    private bool IsFilterActive =>
        Math.Abs(FilterBrightness) > 0.001 || Math.Abs(FilterContrast - 1.0) > 0.01 || Math.Abs(FilterSaturation - 1.0) > 0.01;

    /// <summary>
    /// Called once per captured frame and owns sourceBitmap: every exit path either disposes the
    /// bitmap it holds or hands it to FrameReady.
    /// </summary>
    private void ProcessFrame(
        SoftwareBitmap sourceBitmap,
        long sourceTimestamp = 0,
        CaptureSessionSnapshot captureSession = default,
        long mediaCaptureReaderGeneration = 0)
    {
        // The empty action makes the start call only an admission check; a missing context or
        // rejected session drops the frame before any work is done.
        var publicationContext = CaptureStartContext(captureSession);
        if (publicationContext is null ||
            !TryPublishCaptureStart(captureSession, publicationContext, () => { }))
        {
            sourceBitmap.Dispose();
            return;
        }

        int srcW = sourceBitmap.PixelWidth, srcH = sourceBitmap.PixelHeight;
        // A size change updates the operational dimensions and logs once per change, not once per
        // frame.
        if (srcW != _lastLoggedWidth || srcH != _lastLoggedHeight)
        {
            _lastLoggedWidth = srcW;
            _lastLoggedHeight = srcH;
            CurrentWidth = srcW; CurrentHeight = srcH;
            Logger.Log("Resolution", $"actual={srcW}x{srcH} | fps={CurrentFps:F0}");
        }
        // First MF frame diagnostic
        if (!_hasLoggedFirstMFFrame)
        {
            _hasLoggedFirstMFFrame = true;
            Logger.Log("Capture", $"🎬 First MF video frame: format={sourceBitmap.BitmapPixelFormat} " +
                $"alpha={sourceBitmap.BitmapAlphaMode} dims={srcW}x{srcH}");
        }

        SoftwareBitmap displayBitmap;
        bool needsDispose = false;
        try
        {
            // Conversion produces a new bitmap, so the source is disposed right after; when no
            // conversion is needed displayBitmap is the same object and must not be disposed
            // there.
            if (sourceBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
                sourceBitmap.BitmapAlphaMode != BitmapAlphaMode.Premultiplied)
            {
                displayBitmap = SoftwareBitmap.Convert(sourceBitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
                needsDispose = true;
            }
            else { displayBitmap = sourceBitmap; }
        }
        catch (Exception ex)
        {
            Logger.Log("Capture", $"Frame conversion failed ({sourceBitmap.BitmapPixelFormat}→Bgra8): {ex.Message}");
            // Disposal errors are swallowed so the conversion failure stays the only thing
            // reported.
            try { sourceBitmap.Dispose(); } catch { }
            return;
        }
        if (needsDispose) sourceBitmap.Dispose();

        // An uncommitted start is finalized from this frame using the requested size, rate and
        // backend, and the frame itself is dropped, so delivery begins with the next frame.
        if (!publicationContext.IsCommitted)
        {
            TryPublishCaptureStart(
                captureSession,
                publicationContext,
                () => FinalizeStartCore(
                    _requestedWidth,
                    _requestedHeight,
                    _requestedFps,
                    _activeBackend.ToString(),
                    publicationContext));
            displayBitmap.Dispose();
            return;
        }

        // Admission is checked again because finalization or another thread may have retired the
        // session since the first check.
        if (!TryPublishCaptureFrame(
            captureSession,
            publicationContext,
            () => { }))
        {
            displayBitmap.Dispose();
            return;
        }

        // Sampled before the color style and filter run, so the metrics describe the unfiltered
        // frame.
        var hasFrameContentSample = TryCaptureManagedFrameContentSample(
            displayBitmap,
            out var frameContentMetrics,
            out var frameContentSampledAt);

        bool wantOverlay = MonitorAnalysisOverlay.SoftwareSamplingEnabled;
        var wantExternal = ExternalOutputWindow.NeedsSoftwareFrames;
        // Each consumer gets the frame with a gate that asks whether it is still admitted: not
        // disposed, still capturing, and session and context still current.
        bool TryAdmitFrame() => !IsDisposed && IsCapturing &&
            TryPublishCaptureFrame(captureSession, publicationContext, () => { });
        // The overlay, studio and portrait-beauty consumers receive the bitmap before style and
        // filter are applied in place; the external output further down receives it after.
        if (wantOverlay)
        {
            TryPublishCaptureFrame(captureSession, publicationContext,
                () => MonitorAnalysisOverlay.OfferSoftware(displayBitmap, TryAdmitFrame));
        }
        
        if (StudioSession.IsActive)
        {
            TryPublishCaptureFrame(captureSession, publicationContext,
                () => StudioSession.OfferPrimary(this, displayBitmap, captureSession.Generation, TryAdmitFrame));
        }

        if (PortraitBeautyService.Instance.SoftwareSamplingEnabled)
        {
            TryPublishCaptureFrame(
                captureSession,
                publicationContext,
                () => PortraitBeautyService.Instance.OfferSoftware(displayBitmap, SoftwareStyleSession, TryAdmitFrame));
        }

        // Read once so the zero check and the style call see the same session value; an applied
        // software style takes the place of the LUT filter for this frame.
        var styleSession = SoftwareStyleSession;
        bool softwareStyleApplied = styleSession != 0 &&
            ApplySoftwareColorStyle(displayBitmap, styleSession);

        // A filter failure is logged with throttling and does not drop the frame; it continues to
        // the remaining consumers.
        if (IsFilterActive && !softwareStyleApplied)
        {
            try
            {
                RebuildLUT();
                ApplyFilterInPlace(displayBitmap);
                if (_totalFrameCount % 600 == 1)
                    Logger.Log("Filter", $"✓ Filter active: B={FilterBrightness:F2} C={FilterContrast:F2} S={FilterSaturation:F2}");
            }
            catch (Exception filterEx)
            {
                if (_totalFrameCount % 300 == 0)
                    Logger.Log("Filter", $"Filter apply failed: {filterEx.Message} (B={FilterBrightness:F2} C={FilterContrast:F2} S={FilterSaturation:F2})");
            }
        }

        if (wantExternal)
        {
            TryPublishCaptureFrame(captureSession, publicationContext, () =>
            {
                try
                {
                    ExternalOutputWindow.OfferSoftware(displayBitmap, TryAdmitFrame);
                }
                catch (Exception ex)
                {
                    Logger.Log("Capture", $"External output frame publication failed: {ex.Message}");
                }
            });
        }

        var ticksNow = 0L;
        // If publication is rejected here, the frame is disposed and nothing after this
        // point runs for it.
        if (!TryPublishCaptureFrame(captureSession, publicationContext, () =>
            {
                ticksNow = DateTime.UtcNow.Ticks;
                // Exponential average weighted 95/5 toward the old value, seeded by the first
                // frame; it runs only inside the admitted publication.
                _avgFrameTimeTicks = _avgFrameTimeTicks == 0 ? ticksNow
                    : (_avgFrameTimeTicks * 95 + ticksNow * 5) / 100;
                _frameCount++;
                if (hasFrameContentSample)
                    PublishManagedFrameContentEvidence(captureSession, frameContentMetrics, frameContentSampledAt);
            }))
        {
            displayBitmap.Dispose();
            return;
        }
        // When a snapshot is wanted, a copy of the frame replaces the cached bitmap under
        // _frameLock; the gate is completed on success and retried when the copy fails or
        // publication is rejected.
        if (_frameSnapshotDemandGate.TryClaim(
            captureSession,
            out var frameSnapshotSubmission))
        {
            SoftwareBitmap? pendingCache = null;
            SoftwareBitmap? retiredCache = null;
            var cachePublished = false;
            try
            {
                pendingCache = SoftwareBitmap.Copy(displayBitmap);
                TryPublishCaptureFrame(
                    captureSession,
                    publicationContext,
                    () =>
                    {
                        // Taking the copy out of pendingCache before publishing keeps the finally
                        // block from disposing the bitmap that is now cached.
                        var owner = pendingCache;
                        pendingCache = null;
                        lock (_frameLock)
                        {
                            retiredCache = _latestBitmap;
                            _latestBitmap = owner;
                            _latestBitmapSession = captureSession;
                        }
                        cachePublished = true;
                    });
            }
            catch (Exception)
            {
            }
            finally
            {
                pendingCache?.Dispose();
                // The replaced cache bitmap is disposed outside the lock, after the swap.
                retiredCache?.Dispose();
                if (cachePublished)
                    _frameSnapshotDemandGate.Complete(frameSnapshotSubmission);
                else
                    _frameSnapshotDemandGate.Retry(frameSnapshotSubmission);
            }
        }

        // Delegates and the demand are read once into locals so the null checks and the
        // invocations use the same values.
        var frameArrived = FrameArrived;
        var ocrFrameOffered = HighlightOcrFrameOffered;
        var highlightDemand = System.Threading.Volatile.Read(in _highlightFrameDemand);
        // Runs only on every 30th value of the total frame counter and only while some highlight
        // consumer is subscribed.
        if (highlightDemand.IsActive && (frameArrived is not null || ocrFrameOffered is not null) &&
            _totalFrameCount % 30 == 0)
        {
            try
            {
                var highlightFrame = Array.Empty<byte>();
                int frameW = 0, frameH = 0;
                var hasHighlightFrame = highlightDemand.NeedVisualSample &&
                    TryCopyHighlightVisualSample(displayBitmap, captureSession, out highlightFrame, out frameW, out frameH);
                // Demand currency is rechecked before each publication so a detection run that has
                // been superseded receives nothing.
                if (highlightDemand.NeedOcrBitmap && ocrFrameOffered is not null &&
                    IsCurrentHighlightFrameDemand(highlightDemand))
                    TryPublishCaptureFrame(captureSession, publicationContext, () => ocrFrameOffered(displayBitmap, captureSession, highlightDemand.DetectionRunGeneration));
                if (hasHighlightFrame && frameArrived is not null &&
                    IsCurrentHighlightFrameDemand(highlightDemand))
                    TryPublishCaptureFrame(captureSession, publicationContext, () =>
                        frameArrived(this, new FrameArrivedEventArgs(highlightFrame, frameW, frameH,
                            sourceTimestamp, null, captureSession, highlightDemand.DetectionRunGeneration)));
            }
            catch { }
        }

        {
            var _now = Stopwatch.GetTimestamp();
            if (_perfLastFrameTicks > 0 && _totalFrameCount % 1800 == 0)
            {
                // Converts Stopwatch ticks to milliseconds; the expected interval uses at least 1
                // fps, so a CurrentFps of 0 expects 1000ms instead of dividing by zero.
                var dt = (_now - _perfLastFrameTicks) * 1000.0 / Stopwatch.Frequency;
                Logger.Log("Perf", $"frame#{_totalFrameCount} interval={dt:F1}ms " +
                    $"(expect {1000.0 / Math.Max(1, CurrentFps):F1}ms) fps={MeasuredFps:F1}");
            }
            _perfLastFrameTicks = _now;
        }

        // Long-video health: gen0/gen2 counts, heap size, drops every ~2min (3600 frames @30fps)
        if (_totalFrameCount % 3600 == 0)
        {
            int gc0 = GC.CollectionCount(0), gc2 = GC.CollectionCount(2);
            // Passing false reads the heap size without forcing a collection.
            double heapMB = GC.GetTotalMemory(false) / (1024.0 * 1024.0);
            Logger.Log("Perf", $"fps={MeasuredFps:F1} latency={LatencyMs:F1}ms " +
                $"drops={_droppedFrameCount} backend={_activeBackend} gpu={_d3dGpuPipelineActive} " +
                $"gc0={gc0} gc2={gc2} heap={heapMB:F0}MB");
        }

        var frameReady = FrameReady;
        // With no FrameReady subscriber nothing takes ownership, so the frame is disposed here.
        if (frameReady == null) { displayBitmap.Dispose(); return; }
        var dispatchStarted = Stopwatch.GetTimestamp();
        bool framePublished;
        try
        {
            // The disposer handed to the event args runs only through TryPublishCaptureFrame for
            // this frame's session and context.
            var frame = new CaptureFrameReadyEventArgs(
                displayBitmap,
                disposeBitmap => TryPublishCaptureFrame(captureSession, publicationContext, () => disposeBitmap()));
            framePublished = TryPublishCaptureFrame(captureSession, publicationContext, () => frameReady(null, frame));
        }
        finally
        {
            // Recorded in finally so the hand-off duration is logged even when the handler throws,
            // and only for frames from a MediaCapture reader generation.
            if (mediaCaptureReaderGeneration > 0)
            {
                RecordMediaCaptureUiHandoffDuration(
                    mediaCaptureReaderGeneration,
                    dispatchStarted,
                    Stopwatch.GetTimestamp());
            }
        }
        // A rejected publication leaves ownership here; an accepted one passes it to the event
        // args.
        if (!framePublished)
            displayBitmap.Dispose();
    }

    /// <summary>
    /// Sample a 3x3 grid of interior pixels, copying the first three channel
    /// bytes of each into the destination.
    /// </summary>
    private static unsafe void SampleColorStylePixels(
        byte* data,
        int start,
        int stride,
        int width,
        int height,
        Span<byte> destination)
    {
        // Writes 27 bytes: nine grid points times three channels.
        var index = 0;
        for (var yFraction = 1; yFraction <= 3; ++yFraction)
        {
            for (var xFraction = 1; xFraction <= 3; ++xFraction)
            {
                // Points sit at quarter fractions, e.g. height 1080 gives rows 270, 540 and 810
                // and width 1920 gives columns 480, 960 and 1440. A zero width or height makes
                // Math.Clamp throw because its maximum is below its minimum.
                var sourceRow = Math.Clamp(
                    height * yFraction / 4, 0, height - 1);
                var sourceColumn = Math.Clamp(
                    width * xFraction / 4, 0, width - 1);
                // Assumes 4 bytes per pixel, with start as the byte offset of the first row.
                var pixel = data + start + sourceRow * stride + sourceColumn * 4;
                destination[index++] = pixel[0];
                destination[index++] = pixel[1];
                destination[index++] = pixel[2];
            }
        }
    }

    /// <summary>OS-level camera consent probe.</summary>
    private static async Task<bool> CheckCameraAccessAsync()
    {
        // Success of a SharedReadOnly, video-only initialization on the default device counts as
        // granted; any ordinary exception counts as denied or busy and returns false.
        try
        {
            var result = await ManagedMediaCaptureOwnerDomain.Process
                .RunTemporaryOwnerOperationAsync(
                    "camera access permission probe",
                    async () =>
                    {
                        // Disposed by using rather than DisposeTemporaryMediaCaptureOrPoison, so a
                        // disposal failure here becomes an ordinary false result.
                        using var probe = new MediaCapture();
                        await probe.InitializeAsync(new MediaCaptureInitializationSettings
                        {
                            StreamingCaptureMode = StreamingCaptureMode.Video,
                            SharingMode = MediaCaptureSharingMode.SharedReadOnly
                        });
                        return true;
                    });
            Logger.Log("Permissions", "Camera access: GRANTED");
            return result;
        }
        catch (NativeRestartRequiredException)
        {
            ApplicationRestartCoordinator.Request(
                "managed-media-capture-permission-probe-unquiesced");
            throw;
        }
        catch (Exception ex)
        {
            Logger.Log("Permissions", $"Camera access DENIED/BUSY: {ex.Message}");
            return false;
        }
    }

    public void Dispose()
    {
        // The exchange lets only the first caller run the teardown; later calls return at once.
        if (Interlocked.Exchange(ref _disposeStarted, 1) != 0)
            return;
        _phoneAIControlService?.Dispose();
        _nativeSwapChainReady.TrySetCanceled();
        ReportConnectFailureIfPendingAsync(
            "capture_service_disposed",
            null);
        lock (_nativeLifecycleLock)
        {
            // Revoke first so a callback exact-share/foreground queue that has
            // not started UI work cannot address the panel after Dispose begins.
            Interlocked.Increment(ref _lifecycleGeneration);
            _swapChainPanelPtr = 0;
        }
        Interlocked.Increment(ref _audioWatchdogGeneration); // stop shared-audio watchdog loop
        // Sessions, contexts, the latest bitmap cache and fences are invalidated before any
        // resource is released, so frames still in flight fail their next publication gate.
        InvalidateDeliveredFrameSession();
        RetireCurrentCaptureStartPublicationContext("dispose");
        _captureSessionGate.Invalidate();
        InvalidateLatestBitmapCache();
        StudioSession.BindManagedPrimary(this, 0);
        InvalidateMFVideoSession();
        _nativeStartFence.Invalidate();
        _mfStopRequested = true; // stop monitor/read/process after the current start result settles
        InvalidateMFAudioSession();
        HasMFAudioStream = false;
        // Cancellation is signalled before the token source is disposed so loops waiting on it
        // observe the cancel.
        _captureCts?.Cancel();
        _captureCts?.Dispose();
        DrainAndReleaseNativeCallbacks();
        StopWriterThread();
        // Dispose the Media Foundation reader before releasing the source
        // so read loops cannot retain a freed IMFMediaSource.
        lock (_mfLifecycleLock)
        {
            try { _mfReader?.Dispose(); } catch { }
            _mfReader = null;
        }
        // Joins are bounded at 2s and 1s; teardown continues even if the threads have not exited.
        _mfReadThread?.Join(2000);
        _mfAudioThread?.Join(1000);
        // Audio-only resources are cleaned after the reader is gone and its threads have been
        // given time to stop, but before the source is released.
        CleanupMFAudioOnlyResources(null);
        lock (_mfLifecycleLock)
        {
            try { _mfSource?.Dispose(); } catch { }
            _mfSource = null;
        }
        CleanupD3D11();
        // Stays false if stopping throws, which keeps the frame pump alive because MediaCapture
        // may still be delivering into it.
        var managedCaptureQuiesced = false;
        try
        {
            // Blocks on the asynchronous stop so the pump is disposed only after it completes.
            StopMediaCaptureAsync(false)
                .GetAwaiter()
                .GetResult();
            managedCaptureQuiesced = true;
        }
        catch (Exception exception)
        {
            Logger.Error(
                "Capture",
                exception,
                "Dispose: managed MediaCapture teardown did not quiesce; retaining owner resources");
        }
        // dispose only after MediaCapture accepts its Stop/close races
        if (managedCaptureQuiesced)
            _mediaCaptureFramePump.Dispose();
        // Reusable buffers are released last, after every frame producer has been stopped.
        _filterPixelBuffer = null;
        _frameArrivedBuffer = null;
    }

    /// <summary>
    /// Stop native sources without waiting, wait up to 3 s for the stop
    /// transitions, then shut down the native core and clear its callbacks.
    /// </summary>
    private void DrainAndReleaseNativeCallbacks()
    {
        // Without an initialized native core there is nothing to stop or clear.
        if (!_nativeCoreInitialized)
            return;

        try
        {
            // Close native admission without synchronous teardown. Disposal
            // cannot afford to block on in-flight native library calls.
            RequestNativeStopWithoutWaiting(
                _currentDevice,
                "capture_service_dispose");
            // Blocks up to 3s for the stop transitions; on timeout the core is left initialized
            // with callbacks in place.
            var stopped = WaitForNativeStopTransitionsAsync(
                TimeSpan.FromSeconds(3)).GetAwaiter().GetResult();
            if (!stopped)
            {
                // Do not call cc_shutdown or clear callbacks while a bridge
                // operation could still be using either: fail closed and keep
                // the callback delegates rooted.
                Logger.Log("Capture",
                    "Dispose: native stop did not quiesce in 3s; retaining rooted callbacks");
                return;
            }

            // Shutdown runs on the thread pool so a hang costs this thread at most 3s; a timeout
            // leaves the shutdown task running and the callbacks rooted, so disposal can take up
            // to about 6s.
            if (!Task.Run(() =>
                {
                    CaptureCore.cc_shutdown();
                }).Wait(TimeSpan.FromSeconds(3)))
            {
                Logger.Log("Capture",
                    "Dispose: cc_shutdown did not return in 3s; retaining rooted callbacks");
                return;
            }

            // Callbacks are cleared only after shutdown returns, and the initialized flag drops
            // only after both succeed.
            CaptureCore.cc_clear_callbacks();
            _nativeCoreInitialized = false;
            Logger.Log("Capture",
                "Dispose: native admission closed and callbacks cleared");
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex,
                "Dispose: bounded native shutdown failed; retaining rooted callbacks");
        }
    }

    // ═══ VIDEO FILTER (Brightness/Contrast/Saturation via LUT) ═══
    /// <summary>Zero-allocation filter using unsafe pointer access on BitmapBuffer memory.
    /// Falls back to managed copy if IMemoryBufferByteAccess is unavailable.</summary>
    private void ApplyFilterInPlace(SoftwareBitmap bitmap)
    {
        // The table is built by RebuildLUT before this is called; without it the bitmap is left
        // unchanged.
        if (_brightnessLUT == null) return;
        if (TryApplyFilterUnsafe(bitmap)) return;
        // Fallback: managed path (still zero-alloc, uses reusable buffer)
        ApplyFilterSafe(bitmap);
    }

    /// <summary>Managed filter path — zero-alloc via reusable _filterPixelBuffer.</summary>
    private void ApplyFilterSafe(SoftwareBitmap bitmap)
    {
        // Assumes packed 4-byte pixels with no row padding, which matches the Bgra8 bitmaps
        // ProcessFrame passes in.
        int w = bitmap.PixelWidth, h = bitmap.PixelHeight;
        int len = w * h * 4;

        // Reuse buffer — only reallocate when resolution changes
        if (_filterPixelBuffer == null || _filterPixelBuffer.Length != len)
            _filterPixelBuffer = new byte[len];

        var buf = _filterPixelBuffer;
        bitmap.CopyToBuffer(buf.AsBuffer());

        // Apply LUT + saturation in-place on the reusable buffer
        var lut = _brightnessLUT!;
        double sat = FilterSaturation;
        bool needsSat = Math.Abs(sat - 1.0) > 0.01;

        // The LUT maps each color channel first, then saturation moves it away from or toward
        // BT.601 luma. For r=200, g=100, b=50 gray is 124; saturation 0 gives 124 for all three,
        // saturation 2 gives r=255, g=76, b=0 after clamping.
        for (int i = 0, end = len & ~3; i < end; i += 4)
        {
            byte b = lut[buf[i]], g = lut[buf[i + 1]], r = lut[buf[i + 2]];

            if (needsSat)
            {
                int gray = (r * 299 + g * 587 + b * 114) / 1000;
                r = (byte)Math.Clamp(gray + (int)((r - gray) * sat), 0, 255);
                g = (byte)Math.Clamp(gray + (int)((g - gray) * sat), 0, 255);
                b = (byte)Math.Clamp(gray + (int)((b - gray) * sat), 0, 255);
            }
            buf[i] = b; buf[i + 1] = g; buf[i + 2] = r;
            // buf[i+3] = alpha unchanged
        }

        // The filtered bytes are written back, so the bitmap is changed in place for every
        // consumer that reads it afterwards.
        bitmap.CopyFromBuffer(buf.AsBuffer());
        if (_totalFrameCount % 600 == 1)
            Logger.Log("Filter", "Using safe managed path (CopyToBuffer/CopyFromBuffer)");
    }

    /// <summary>
    /// Same LUT and saturation math as ApplyFilterSafe, but applied directly at a raw pointer;
    /// capacity is rounded down to whole pixels, so a capacity of 10 processes 8 bytes and leaves
    /// the last 2 untouched.
    /// </summary>
    private unsafe void ApplyLutToBuffer(byte* dataPtr, uint capacity)
    {
        var lut = _brightnessLUT!;
        double sat = FilterSaturation;
        bool needsSat = Math.Abs(sat - 1.0) > 0.01;
        uint len = capacity & ~3u;

        for (uint i = 0; i < len; i += 4)
        {
            byte b = lut[dataPtr[i]], g = lut[dataPtr[i + 1]], r = lut[dataPtr[i + 2]];

            if (needsSat)
            {
                int gray = (r * 299 + g * 587 + b * 114) / 1000;
                r = (byte)Math.Clamp(gray + (int)((r - gray) * sat), 0, 255);
                g = (byte)Math.Clamp(gray + (int)((g - gray) * sat), 0, 255);
                b = (byte)Math.Clamp(gray + (int)((b - gray) * sat), 0, 255);
            }

            dataPtr[i] = b;
            dataPtr[i + 1] = g;
            dataPtr[i + 2] = r;
        }
    }

    void RecordDiagnosticBackendFailure(string backend, long? generation, Exception error)
    {
        // Stores the exception type name and HResult but not its message; HResult -1 is written as
        // 0xFFFFFFFF. A null generation is labelled as having an unknown owner.
        var entry = new JsonObject
        {
            ["at"] = DateTimeOffset.UtcNow.ToString("O"),
            ["capture_generation"] = generation,
            ["generation_scope"] = generation.HasValue
                ? "capture_session"
                : "unknown_attempt_owner",
            ["backend"] = backend,
            ["error_type"] = error.GetType().Name,
            ["hresult"] = $"0x{error.HResult:X8}",
        };
        lock (_diagnosticFailureLock)
        {
            _diagnosticBackendFailures.Enqueue(entry);
            // Keeps only the 8 most recent entries: the 9th enqueue drops the oldest.
            while (_diagnosticBackendFailures.Count > 8)
                _diagnosticBackendFailures.Dequeue();
        }
    }

    /// <summary>Recent fallback failures with identity only, never native text.</summary>
    public JsonArray GetDiagnosticBackendFailures()
    {
        lock (_diagnosticFailureLock)
        {
            // Entries are deep-cloned under the lock so callers get a snapshot they can change
            // without touching the queued entries.
            return new JsonArray([.. _diagnosticBackendFailures.Select(
                item => (JsonNode?)item.DeepClone())]);
        }
    }

    /// <summary>
    /// Interlocked.Read gives an atomic 64-bit read even where long reads are not atomic.
    /// </summary>
    public long DeliveredFrameSequence =>
        Interlocked.Read(ref _deliveredFrameSequence);

    public long CaptureSessionGeneration => _captureSessionGate.Current.Generation;
}

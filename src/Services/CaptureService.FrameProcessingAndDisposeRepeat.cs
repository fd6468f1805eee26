/*
 * Turns captured frames into display frames and hands them to consumers, lists camera formats
 * through short-lived MediaCapture instances, and tears the service down. Each frame given to
 * ProcessFrame is checked against its capture session's start context and converted to
 * premultiplied Bgra8. It is then offered to analysis, studio, beauty and guide consumers, styled
 * or filtered, cached on demand and dispatched through FrameReady. Every step that reaches outside
 * goes through TryPublishCaptureStart or TryPublishCaptureFrame, and a rejected publication drops
 * the frame. FinalizeStart must commit the context before frames flow; until then ProcessFrame
 * discards them. Dispose invalidates generations and gates before stopping native, Media
 * Foundation and MediaCapture resources, and it keeps native callbacks rooted whenever shutdown is
 * not confirmed in time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Windows.Media.Capture;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Windows.ApplicationModel.Core;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using WinRT;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Studio;
using Microsoft.Win32.SafeHandles;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.MediaFoundation;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    // ══════════════════════════════════════════════════════════════
    // MediaCapture 格式列舉
    // ══════════════════════════════════════════════════════════════

    /// <summary>
    /// 以 MediaCapture（WinRT）列舉視訊格式。
    /// FindAllAsync 回傳的 DeviceInformation.Id 與 MediaFrameSourceGroup.Id 屬於
    /// 不同的 ID 格式，因此改用 SourceGroup 名稱做精確匹配。
    /// </summary>
    static async Task<List<MediaFormat>> EnumerateFormatsViaMCAsync(CaptureDevice device)
    {
        // This runs first, before any MediaCapture is created or any owner operation starts.
        SelvoNor.CoreLogic.ApplicationRestartCoordinator.ThrowIfRestartBlocked("managed MediaCapture format enumeration");
        var formats = new List<MediaFormat>();
        var deviceId = device.WinRTDeviceId;
        // With a WinRT device id, only the exact-id path runs. Whether it finds formats, finds
        // none or fails, the method returns there, and the name-matching path below is never
        // tried.
        if (!string.IsNullOrWhiteSpace(deviceId))
        {
            try
            {
                // The MediaCapture is created, initialized and disposed entirely inside the
                // owner-domain operation. formats takes its result only when the operation
                // completes; otherwise formats stays the empty list created above.
                formats = await SelvoNor.CoreLogic.ManagedMediaCaptureOwnerDomain.Process
                    .RunTemporaryOwnerOperationAsync("exact-device format enumeration", async () =>
                    {
                        var capture = new Windows.Media.Capture.MediaCapture();
                        try
                        {
                            // Video-only SharedReadOnly initialization is enough to read the
                            // controller's stream properties; no stream is started here.
                            await capture.InitializeAsync(new MediaCaptureInitializationSettings
                            {
                                VideoDeviceId = deviceId,
                                StreamingCaptureMode = StreamingCaptureMode.Video,
                                SharingMode = MediaCaptureSharingMode.SharedReadOnly
                            });
                            return ExtractMCFormats(capture);
                        }
                        finally
                        {
                            // The MediaCapture is disposed even when initialization or extraction
                            // throws. A failed Dispose becomes a restart request instead of an
                            // ordinary error.
                            DisposeTemporaryMediaCaptureOrPoison(capture, "exact-device format enumeration");
                        }
                    });
                if (formats.Count > 0)
                    return formats;
            }
            catch (SelvoNor.CoreLogic.NativeRestartRequiredException)
            {
                SelvoNor.CoreLogic.ApplicationRestartCoordinator.Request("managed-media-capture-enumeration-unquiesced");
                throw;
            }
            catch (Exception ex)
            {
                SelvoNor.Helpers.Logger.Log("Capture",
                    $"MC exact-device format enumeration failed: {ex.Message}");
            }
            return formats;
        }
        try
        {
            var deviceName = device.Name;
            formats = await SelvoNor.CoreLogic.ManagedMediaCaptureOwnerDomain.Process
                .RunTemporaryOwnerOperationAsync("SourceGroup format enumeration", async () =>
                {
                    // Without an id, the source group is matched by a DisplayName exactly equal to
                    // the device name. The first such group is used, and no match yields an empty
                    // list.
                    var groups = await MediaFrameSourceGroup.FindAllAsync();
                    var group = groups.FirstOrDefault(g => g.DisplayName == deviceName);
                    if (group == null)
                    {
                        SelvoNor.Helpers.Logger.Log("Capture",
                            $"MC enumeration: SourceGroup '{deviceName}' not found");
                        return new List<SelvoNor.Models.MediaFormat>();
                    }
                    var capture = new Windows.Media.Capture.MediaCapture();
                    try
                    {
                        await capture.InitializeAsync(new MediaCaptureInitializationSettings
                        {
                            SourceGroup = group,
                            StreamingCaptureMode = StreamingCaptureMode.Video,
                            SharingMode = MediaCaptureSharingMode.SharedReadOnly
                        });
                        return ExtractMCFormats(capture);
                    }
                    finally
                    {
                        DisposeTemporaryMediaCaptureOrPoison(capture, "SourceGroup format enumeration");
                    }
                });
        }
        catch (SelvoNor.CoreLogic.NativeRestartRequiredException)
        {
            SelvoNor.CoreLogic.ApplicationRestartCoordinator.Request("managed-media-capture-enumeration-unquiesced");
            throw;
        }
        catch (Exception ex)
        {
            SelvoNor.Helpers.Logger.Log("Capture", $"MC format enumeration failed: {ex.Message}");
        }
        return formats;
    }

    /// <summary>
    /// Dispose failures occur after the temporary MediaCapture recorded a tear-down
    /// attempt. Native ownership was already quiesced when this helper runs; retain
    /// or poison the managed wrapper instead of letting a failed Dispose escape.
    /// </summary>
    static void DisposeTemporaryMediaCaptureOrPoison(
        MediaCapture mediaCapture,
        string operation)
    {
        // A null capture is a no-op.
        if (mediaCapture is null)
            return;
        try
        {
            mediaCapture.Dispose();
        }
        catch (Exception ex)
        {
            var restart = SelvoNor.CoreLogic.ManagedMediaCaptureOwnerDomain.Process
                .PoisonOwnerDisposalFailure(operation, ex);
            SelvoNor.Helpers.Logger.Error("Capture", ex, restart.Message);
            SelvoNor.CoreLogic.ApplicationRestartCoordinator.Request("managed-media-capture-enumeration-dispose-failed");
            throw restart;
        }
    }

    /// <summary>
    /// Reads the VideoRecord stream properties, falling back to VideoPreview only when record
    /// yields none, and maps each VideoEncodingProperties to one MediaFormat. Each entry has a
    /// single rate, so MinFrameRate equals MaxFrameRate: 30000/1001 gives about 29.97, and a zero
    /// denominator gives 0 instead of dividing. Entries with the same size are not merged.
    /// </summary>
    static List<MediaFormat> ExtractMCFormats(MediaCapture capture)
    {
        var formats = new List<MediaFormat>();
        var streamProps = capture.VideoDeviceController
            .GetAvailableMediaStreamProperties(MediaStreamType.VideoRecord)
            .OfType<VideoEncodingProperties>()
            .ToList();
        if (streamProps.Count == 0)
        {
            streamProps = capture.VideoDeviceController
                .GetAvailableMediaStreamProperties(MediaStreamType.VideoPreview)
                .OfType<VideoEncodingProperties>()
                .ToList();
        }
        foreach (var props in streamProps)
        {
            var fps = props.FrameRate.Denominator > 0
                ? (double)props.FrameRate.Numerator / props.FrameRate.Denominator
                : 0;
            formats.Add(new MediaFormat
            {
                Width = (int)props.Width,
                Height = (int)props.Height,
                MinFrameRate = fps,
                MaxFrameRate = fps,
                PixelFormat = props.Subtype
            });
        }
        return formats;
    }

    // ── Post-start finalization ─────────────────────────────────────

    void FinalizeStart(
        CaptureSessionSnapshot captureSession,
        int width,
        int height,
        double fps,
        string backend)
    {
        // A missing start context and a rejected publication both end in an
        // OperationCanceledException carrying the session generation. FinalizeStartCore therefore
        // runs only inside an accepted start publication.
        var publicationContext = CaptureStartContext(captureSession)
            ?? throw new OperationCanceledException(
                $"capture_session_generation_{captureSession.Generation}_finalize_context_missing");
        if (!TryPublishCaptureStart(captureSession, publicationContext, () =>
            FinalizeStartCore(width, height, fps, backend, publicationContext)))
            throw new OperationCanceledException(
                $"capture_session_generation_{captureSession.Generation}_finalize_rejected");
    }

    void FinalizeStartCore(
        int width, int height, double fps, string backend,
        CaptureStartPublicationContext publicationContext)
    {
        // Only dimensions still at zero are taken from the arguments. A value set earlier is kept;
        // for example, a CurrentWidth of 1280 stays even when width is 1920.
        if (CurrentWidth == 0) CurrentWidth = width;
        if (CurrentHeight == 0) CurrentHeight = height;
        if (CurrentFps == 0) CurrentFps = fps;

        // The context is committed before IsCapturing and the counters change. ProcessFrame drops
        // frames while IsCommitted is false.
        publicationContext.MarkCommitted();
        IsCapturing = true;
        BeginDeliveredFrameSession();
        // The frame counters and the FPS timer restart for the new session.
        _frameCount = 0;
        _totalFrameCount = 0;
        _fpsTimer = DateTime.UtcNow;
        _lastTimestamp = 0;
        // The last-logged values start at the operational size, so the first frame logs a
        // resolution change only if its dimensions really differ.
        _lastLoggedWidth = CurrentWidth;
        _lastLoggedHeight = CurrentHeight;
        _lastLoggedFps = CurrentFps;

        var evidence = ReadCaptureFormatEvidence();
        Logger.Log("Resolution",
            $"{evidence.ToLogString()} | " +
            $"operational={CurrentWidth}x{CurrentHeight}@{CurrentFps:F2}");
        // Backend and state events are raised through the committed context: the backend first,
        // then the capturing state.
        PublishBackendChanged(_activeBackend, publicationContext);
        PublishStateChanged(true, publicationContext);
        Logger.Log("Capture", $"✓ Capture started via {backend}: " +
                      $"{evidence.ToLogString()} | " +
                      $"operational={CurrentWidth}x{CurrentHeight}@{CurrentFps:F2} " +
                      $"pipeline={PixelFormat}");

        DiagnosticHelper.LogCaptureSessionHeader(
            _currentDevice?.Name ?? "Unknown",
            _currentDevice?.DevicePath,
            CurrentWidth, CurrentHeight, CurrentFps, PixelFormat, backend,
            _d3dGpuPipelineActive);
    }

    // ── 格式轉換緩衝區預配置 ────────────────────────────────────────

    /// <summary>
    /// 在開始採集時預配置所有已知尺寸的轉換緩衝區。
    /// 避免在 ProcessFrame 中處理第一幀時執行同步配置，影響啟動流暢度。
    /// </summary>
    void PreAllocateConversionBuffers(int width, int height, string pixelFormat)
    {
        try
        {
            // At four bytes per pixel, 1920x1080 gives 8,294,400 bytes, logged as 8100KB. Only the
            // flip buffer and the conversion buffer matching the format are replaced; a buffer for
            // another format keeps what it held.
            int size = width * height * 4;
            var fmt = pixelFormat.ToUpperInvariant();

            // 所有格式都需要 flip 緩衝區
            _flipBuffer = new byte[size];

            // 按格式預配置對應的轉換緩衝區
            if (fmt == "NV12")
                _nv12Buffer = new byte[size];
            else if (fmt == "YUY2" || fmt == "YUYV")
                _yuy2Buffer = new byte[size];

            Logger.Log("Capture", $"Pre-allocated conversion buffers: {size / 1024}KB ({fmt}), " +
                        $"flip={_flipBuffer?.Length / 1024}KB, " +
                        $"nv12={_nv12Buffer?.Length / 1024}KB, " +
                        $"yuy2={_yuy2Buffer?.Length / 1024}KB");

        }
        catch (Exception ex)
        {
            // 緩衝區配置失敗不影響正常採集（懶配置後備路徑）
            Logger.Log("Capture", $"Buffer pre-allocation failed (non-fatal): {ex.Message}");
        }
    }

    /// <summary>
    /// 根據像素格式和解析度推斷色彩空間。
    /// ITU-R BT.709 是 HD 內容的行業標準，BT.2020 是 HDR。
    /// </summary>
    static string InferColorSpace(string pixelFormat, int width, int height)
    {
        // The checks run in order. Any name containing RGB or BGRA is sRGB before the YUV list is
        // reached, and an unrecognised name falls through to "SDR".
        var fmt = pixelFormat.ToUpperInvariant();

        if (fmt.Contains("RGB") || fmt.Contains("BGRA"))
            return "sRGB";

        // YUV 格式 → BT.601 for SD, BT.709 for HD+
        if (fmt == "NV12" || fmt == "YUY2" || fmt == "YUYV" || fmt == "UYVY" || fmt == "I420" || fmt == "IYUV")
        {
            // BT.601 needs both sides below HD. 640x480 gives BT.601, while 1280x720 and 1024x768
            // both give BT.709, because one side reaches its threshold.
            return width < 1280 && height < 720 ? "BT.601" : "BT.709";
        }

        // HDR 格式
        if (fmt.Contains("P010") || fmt.Contains("P016"))
            return "BT.2020 (HDR)";

        return "SDR";
    }

    // ── 畫面調校參數（由 MainPage 即時更新）─────────────────────

    /// <summary>亮度偏移 -100~+100，映射至 -1.0~+1.0</summary>
    public double FilterBrightness { get; set; } = 0.0;

    // ── 亮度 LUT 快取 ────────────────────────────────────────────
    // 亮度或對比度改變時才重算 256 項，相同參數直接查表。

    void RebuildLUT()
    {
        // The table is rebuilt only when brightness or contrast moved by at least 0.001 since the
        // last build, or when no table exists yet. Saturation is not part of the table.
        if (Math.Abs(FilterBrightness - _lastB) < 0.001 &&
            Math.Abs(FilterContrast - _lastC) < 0.001 &&
            _brightnessLUT != null) return;

        _lastB = FilterBrightness;
        _lastC = FilterContrast;
        _brightnessLUT = new byte[256];
        for (int i = 0; i < 256; i++)
        {
            double v = i / 255.0;
            // Contrast scales around mid-grey and brightness is then added, on a 0..1 scale. With
            // brightness 0.1 and contrast 1.2, input 128 gives (0.502-0.5)*1.2+0.5+0.1 ≈ 0.6024;
            // times 255 that is about 153.6, stored as 153 because the byte cast truncates after
            // clamping.
            v = (v - 0.5) * FilterContrast + 0.5 + FilterBrightness;
            _brightnessLUT[i] = (byte)Math.Clamp(v * 255.0, 0.0, 255.0);
        }
    }

    /// <summary>
    /// Filtering turns on when any one value is off neutral: brightness away from 0 by more than
    /// 0.001, or contrast or saturation away from 1 by more than 0.01.
    /// </summary>
    bool IsFilterActive =>
        Math.Abs(FilterBrightness) > 0.001 ||
        Math.Abs(FilterContrast - 1.0) > 0.01 ||
        Math.Abs(FilterSaturation - 1.0) > 0.01;

    /// <summary>
    /// Early returns dispose the source bitmap or the converted copy; after a successful FrameReady
    /// dispatch the method leaves displayBitmap undisposed. Consumers fed before the style and
    /// filter step see unfiltered pixels, while the external output window and FrameReady get the
    /// filtered result.
    /// </summary>
    void ProcessFrame(
        SoftwareBitmap sourceBitmap,
        long sourceTimestamp = 0,
        CaptureSessionSnapshot captureSession = default,
        long mediaCaptureReaderGeneration = 0)
    {
        // With no context, or a rejected start publication, the frame is disposed before its size
        // is even read.
        var publicationContext = CaptureStartContext(captureSession);
        if (publicationContext is null ||
            !TryPublishCaptureStart(captureSession, publicationContext, static () => { }))
        {
            sourceBitmap.Dispose();
            return;
        }
        int w = sourceBitmap.PixelWidth;
        int h = sourceBitmap.PixelHeight;

        // 動態偵測解析度變化（MFVideoProcessor 可能在運作中改變輸出尺寸）
        if (w != _lastLoggedWidth || h != _lastLoggedHeight)
        {
            _lastLoggedWidth = w;
            _lastLoggedHeight = h;
            CurrentWidth = w;
            CurrentHeight = h;
            Logger.Log("Resolution", $"actual={w}x{h} | fps={CurrentFps:F0}");
        }

        // 首幀診斷：記錄幀格式資訊（調試保留）
        if (!_hasLoggedFirstMFFrame)
        {
            _hasLoggedFirstMFFrame = true;
            Logger.Log("Capture", $"🎬 First MF video frame: format={sourceBitmap.BitmapPixelFormat} " +
                                   $"alpha={sourceBitmap.BitmapAlphaMode} dims={w}x{h}");
        }

        // MFDXGI_RESOURCE 的結果通常已是 BGRA（由 MFVideoProcessor GPU 完成），
        // 但部分驅動/格式可能回傳其他格式或 alpha 模式，統一轉換至 Bgra8 Premultiplied 確保 Win2D 相容。
        bool convertedFromCaller = false;
        SoftwareBitmap displayBitmap;
        try
        {
            // Conversion runs when either the pixel format is not Bgra8 or the alpha mode is not
            // Premultiplied. A frame already in both is used as it is, without a copy.
            if (sourceBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
                sourceBitmap.BitmapAlphaMode != BitmapAlphaMode.Premultiplied)
            {
                displayBitmap = SoftwareBitmap.Convert(
                    sourceBitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
                convertedFromCaller = true;
            }
            else
            {
                displayBitmap = sourceBitmap;
            }
        }
        catch (Exception ex)
        {
            Logger.Log("Capture", $"Frame conversion failed ({sourceBitmap.BitmapPixelFormat}→Bgra8): {ex.Message}");
            try { sourceBitmap.Dispose(); } catch { }
            return;
        }

        // 轉換後原始 Bitmap 已不再使用，立即釋放（SoftwareBitmap 有非託管資源）
        if (convertedFromCaller)
        {
            sourceBitmap.Dispose();
        }
        // Before FinalizeStart commits the context, frames stop here. Each one retries publishing
        // the pending backend change through the start context and is then disposed.
        if (!publicationContext.IsCommitted)
        {
            TryPublishCaptureStart(captureSession, publicationContext, PublishPendingBackendChanged);
            displayBitmap.Dispose();
            return;
        }
        if (!TryPublishCaptureFrame(captureSession, publicationContext, static () => { }))
        {
            displayBitmap.Dispose();
            return;
        }
        // Content metrics are sampled before any consumer or filter touches the bitmap, and the
        // same metrics go to the analysis overlay below.
        bool hasFrameContentSample = TryCaptureManagedFrameContentSample(
            displayBitmap,
            out var frameContentMetrics,
            out var frameContentSampledAt);

        // 串流高亮：只在該串流的畫面分析 / 外接輸出頁面實際需要軟體畫面時分配給它。
        bool needsAnalysisFrames = Controls.MonitorAnalysisOverlay.SoftwareSamplingEnabled;
        // Both flags are read once per frame, so a change made while a frame is in flight applies
        // from the next frame.
        bool needsSoftwareFrames = Controls.ExternalOutputWindow.NeedsSoftwareFrames;
        if (needsAnalysisFrames)
        {
            TryPublishCaptureFrame(captureSession, publicationContext, ()
                => Controls.MonitorAnalysisOverlay.SubmitFrame(displayBitmap, frameContentMetrics, frameContentSampledAt));
        }

        // Studio session: offer the frame to the active studio session.
        if (Studio.StudioSession.IsActive)
        {
            TryPublishCaptureFrame(captureSession, publicationContext,
                () => Studio.StudioSession.SubmitFrame(displayBitmap));
        }

        // Portrait beauty processing receives frames only while it samples.
        if (PortraitBeautyService.Instance.SoftwareSamplingEnabled)
        {
            TryPublishCaptureFrame(captureSession, publicationContext,
                () => PortraitBeautyService.Instance.SubmitFrame(displayBitmap));
        }

        // Private guided-capture analyzer.
        TryPublishCaptureFrame(captureSession, publicationContext,
            () => CaptureQualityGuideService.OfferFrame(displayBitmap, _totalFrameCount, sourceTimestamp));

        // A non-zero style session that applies successfully replaces the brightness, contrast and
        // saturation filter for this frame. An absent or failed style lets the filter run.
        var styleGeneration = SoftwareStyleSession;
        bool styleApplied = styleGeneration != 0 &&
            ApplySoftwareColorStyle(displayBitmap, styleGeneration);
        if (IsFilterActive && !styleApplied)
        {
            try
            {
                RebuildLUT();
                ApplyFilterInPlace(displayBitmap);
                // Success logs appear on frames 1, 601, 1201 and so on; failure logs appear on
                // multiples of 300. A filter exception never stops the frame.
                if (_totalFrameCount % 600 == 1)
                    Logger.Log("Filter", $"✓ Filter active: B={FilterBrightness:F2} C={FilterContrast:F2} S={FilterSaturation:F2}");
            }
            catch (Exception filterEx)
            {
                if (_totalFrameCount % 300 == 0)
                    Logger.Log("Filter", $"Filter apply failed: {filterEx.Message} (B={FilterBrightness:F2} C={FilterContrast:F2} S={FilterSaturation:F2})");
            }
        }

        // ── 投放視窗：CPU 快照 ───────────────────

        if (needsSoftwareFrames)
        {
            TryPublishCaptureFrame(captureSession, publicationContext,
                () => ExternalOutputWindow.SubmitFrame(displayBitmap));
        }

        // ticksNow is set inside the publication callback, so it stays 0 unless the timing record
        // runs. A rejected publication drops the frame before the cache could store that 0.
        var ticksNow = 0L;
        if (!TryPublishCaptureFrame(captureSession, publicationContext,
                () => ticksNow = RecordFrameTimingAndLatency(sourceTimestamp, Stopwatch.GetTimestamp())))
        {
            displayBitmap.Dispose();
            return;
        }

        // Publish only the newest bounded snapshot. A publication race retries
        // on the next frame instead of consuming the only request.
        if (_frameSnapshotDemandGate.TryClaim(captureSession, out var cacheDemand))
        {
            SoftwareBitmap? pendingCache = null;
            SoftwareBitmap? retiredCache = null;
            bool cachePublished = false;
            try
            {
                // The cache holds its own copy, separate from displayBitmap, which is later handed
                // to FrameReady or disposed.
                pendingCache = SoftwareBitmap.Copy(displayBitmap);
                TryPublishCaptureFrame(captureSession, publicationContext, () =>
                {
                    // The same copy goes into both _latestFrameBitmap and _latestFrameCache. The
                    // previous _latestFrameCache is retired, and pendingCache is cleared so the
                    // finally block does not dispose the copy just published.
                    Interlocked.Exchange(ref _latestFrameBitmap, pendingCache);
                    Interlocked.Exchange(ref _latestFrameTimestamp, ticksNow);
                    retiredCache = _latestFrameCache;
                    _latestFrameCache = pendingCache;
                    pendingCache = null;
                    cachePublished = true;
                });
            }
            catch (Exception)
            {
                // A failed cache refresh is deliberately not observed as a stream
                // loss; the demand is retried while the previous cache is kept.
            }
            finally
            {
                // This disposes either the unpublished copy or the retired earlier cache, never
                // the newly published one.
                pendingCache?.Dispose();
                retiredCache?.Dispose();
                if (cachePublished)
                    _frameSnapshotDemandGate.Complete(cacheDemand);
                else
                    _frameSnapshotDemandGate.Retry(cacheDemand);
            }
        }

        // ── 分析路徑（與 UI update 完全無關）──────────────────────
        var frameArrived = FrameArrived;
        var ocrFrameOffered = HighlightOcrFrameOffered;
        // The demand is read once with Volatile.Read and checked again with
        // IsCurrentHighlightFrameDemand before each delivery. A demand withdrawn during the copy
        // therefore receives nothing.
        var highlightDemand = Volatile.Read(ref _highlightFrameDemand);
        if (highlightDemand.IsActive)
        {
            if (frameArrived is not null || ocrFrameOffered is not null)
            {
                // Sampling runs on every 30th frame, about once a second at 30 fps.
                if (_totalFrameCount % 30 == 0)
                {
                    try
                    {
                        byte[] highlightFrame = [];
                        int frameW = 0;
                        int frameH = 0;
                        bool hasVisualFrame = highlightDemand.NeedVisualSample &&
                            TryCopyHighlightVisualSample(
                                displayBitmap,
                                captureSession,
                                out highlightFrame,
                                out frameW,
                                out frameH);
                        if (highlightDemand.NeedOcrBitmap && ocrFrameOffered is not null &&
                            IsCurrentHighlightFrameDemand(highlightDemand))
                        {
                            TryPublishCaptureFrame(captureSession, publicationContext,
                                () => ocrFrameOffered(spatial: true));
                        }
                        if (hasVisualFrame && frameArrived is not null &&
                            IsCurrentHighlightFrameDemand(highlightDemand))
                        {
                            // An empty highlight buffer is passed as null, together with whatever
                            // size the copy reported.
                            TryPublishCaptureFrame(captureSession, publicationContext,
                                () => frameArrived((null, highlightFrame.Length > 0 ? highlightFrame : null, frameW, frameH)));
                        }
                    }
                    catch { }
                }
            }
        }

        // 效能診斷（每 1800 幀 ≈ 60s@30fps 或 20s@90fps，開發用）
        long nowTicks = Stopwatch.GetTimestamp();
        if (_perfLastFrameTicks > 0 && _totalFrameCount % 1800 == 0)
        {
            // This is the gap between the previous frame and this one, not an average. At 30 fps
            // the expected value printed is 33.3ms, and Math.Max keeps a zero CurrentFps from
            // dividing by zero.
            double msSinceLast = (nowTicks - _perfLastFrameTicks) * 1000.0 / Stopwatch.Frequency;
            Logger.Log("Perf", $"frame#{_totalFrameCount} interval={msSinceLast:F1}ms " +
                               $"(expect {1000.0/Math.Max(1,CurrentFps):F1}ms) fps={MeasuredFps:F1}");
        }
        // Updated on every frame, so the sampled interval always spans exactly one frame.
        _perfLastFrameTicks = nowTicks;

        // ── 每 3600 幀記錄效能摘要 ────────────────────────────────
        if (_totalFrameCount % 3600 == 0)
        {
            int gc0 = GC.CollectionCount(0);
            int gc2 = GC.CollectionCount(2);
            // GetTotalMemory(false) reads the heap size without forcing a collection.
            double heapMB = GC.GetTotalMemory(false) / (1024.0 * 1024.0);
            Logger.Log("Perf", $"fps={MeasuredFps:F1} latency={LatencyMs:F1}ms " +
                               $"drops={_droppedFrameCount} backend={_activeBackend} gpu={_d3dGpuPipelineActive} " +
                               $"gc0={gc0} gc2={gc2} heap={heapMB:F0}MB");
        }

        // 直接派發，不做批次合併（手動取樣需完整畫質）
        var frameReady = FrameReady;
        // With no subscriber, nothing else holds the frame, so it is disposed here.
        if (frameReady == null)
        {
            displayBitmap.Dispose();
        }
        else
        {
            var enqueueTicks = Stopwatch.GetTimestamp();
            try
            {
                // The event args carry a callback that runs capture-resource work through
                // TryPublishCaptureFrame, so a handler acting later still passes the session
                // check.
                var frame = new CaptureFrameReadyEventArgs(
                    displayBitmap,
                    captureResources => TryPublishCaptureFrame(
                        captureSession,
                        publicationContext,
                        captureResources.Invoke));
                // A rejected dispatch disposes the bitmap here; an accepted one leaves it
                // undisposed by this method.
                if (!TryPublishCaptureFrame(captureSession, publicationContext,
                        () => frameReady(frame)))
                    displayBitmap.Dispose();
            }
            finally
            {
                // Hand-off time is recorded only for MediaCapture reader frames (generation above
                // 0). Being in finally, it is recorded even when dispatch throws.
                if (mediaCaptureReaderGeneration > 0)
                    RecordMediaCaptureUiHandoffDuration(
                        mediaCaptureReaderGeneration, enqueueTicks, Stopwatch.GetTimestamp());
            }
        }
    }

    /// <summary>
    /// Samples a 3x3 grid at the quarter points of width and height, copying the first three bytes
    /// of each 4-byte pixel, so destination needs at least 27 bytes. For width 1920 the columns are
    /// 480, 960 and 1440. Clamp keeps an image one pixel wide or high at index 0, start is the byte
    /// offset of the first row, and stride is the row pitch.
    /// </summary>
    static unsafe void SampleColorStylePixels(
        byte* data,
        int start,
        int stride,
        int width,
        int height,
        Span<byte> destination)
    {
        int filled = 0;
        for (int yStep = 1; yStep <= 3; yStep++)
        {
            for (int xStep = 1; xStep <= 3; xStep++)
            {
                int y = Math.Clamp(height * yStep / 4, 0, height - 1);
                int x = Math.Clamp(width * xStep / 4, 0, width - 1);
                var source = data + start + y * stride + x * 4;
                destination[filled++] = source[0];
                destination[filled++] = source[1];
                destination[filled++] = source[2];
            }
        }
    }

}

public sealed partial class CaptureService
{
    static async System.Threading.Tasks.Task<bool> CheckCameraAccessAsync()
    {
        var (hasAccess, _) = await CameraPrivacyAccessService.GetAccessAsync();
        // Only an explicit true counts as access; the second value is ignored.
        return hasAccess == true;
    }

    public void Dispose()
    {
        // Only the first call goes on; later or concurrent calls return at once.
        if (Interlocked.Exchange(ref _disposeStarted, 1) != 0)
            return;

        _phoneAIControlService?.Dispose();
        _nativeSwapChainReady.TrySetCanceled();
        ReportConnectFailureIfPendingAsync("capture_service_disposed", null);

        bool reclaimFenceReleased;
        lock (_nativeLifecycleLock)
        {
            // Revoke native SwapChainPanel borrowing before quiescing and before
            // releasing managed panel/window ownership. The generation changes
            // first so queued stale attach tasks cannot revive the backend.
            Interlocked.Increment(ref _lifecycleGeneration);
            _swapChainPanelPtr = 0;
        }

        // Audio, session, start-context, gate, cache, studio and MF generations are all
        // invalidated before any thread, reader, source or device is released.
        Interlocked.Increment(ref _audioWatchdogGeneration);
        InvalidateDeliveredFrameSession();
        RetireCurrentCaptureStartPublicationContext("dispose");
        _captureSessionGate.Invalidate();
        InvalidateLatestBitmapCache();
        StudioSession.BindManagedPrimary(this, expectedGeneration: 0);
        InvalidateMFVideoSession();
        _nativeStartFence.Invalidate();
        _mfStopRequested = true;
        InvalidateMFAudioSession();
        HasMFAudioStream = false;
        // The token source is cancelled before it is disposed.
        _captureCts?.Cancel();
        _captureCts?.Dispose();

        // Native callbacks are drained before the writer thread stops and before the Media
        // Foundation reader and source are released.
        DrainAndReleaseNativeCallbacks();
        StopWriterThread();

        lock (_mfLifecycleLock)
        {
            // The reader is disposed under the MF lifecycle lock before the read thread is joined,
            // and its Dispose exceptions are ignored.
            try { _mfReader?.Dispose(); } catch { }
            _mfReader = null;
        }

        // The joins are bounded at 2 s and 1 s and their results are not checked, so Dispose
        // continues even if a thread is still running.
        _mfReadThread?.Join(TimeSpan.FromSeconds(2));
        _mfAudioThread?.Join(TimeSpan.FromSeconds(1));
        CleanupMFAudioOnlyResources(null);

        lock (_mfLifecycleLock)
        {
            // The media source is released after both threads were joined or timed out and after
            // the audio-only cleanup.
            try { _mfSource?.Dispose(); } catch { }
            _mfSource = null;
        }

        CleanupD3D11();

        reclaimFenceReleased = false;
        try
        {
            // Blocks on the async stop. Only a stop that completes sets reclaimFenceReleased, and
            // the frame pump is disposed only then; a failed stop keeps the pump along with the
            // owner resources.
            StopMediaCaptureAsync(waitForExclusiveReclaim: false).GetAwaiter().GetResult();
            reclaimFenceReleased = true;
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex, "Dispose: managed MediaCapture teardown did not quiesce; retaining owner resources");
        }
        if (reclaimFenceReleased)
            _mediaCaptureFramePump.Dispose();

        // ApplyFilterSafe allocates _filterPixelBuffer again if it is ever called after this.
        _filterPixelBuffer = null;
        _frameArrivedBuffer = null;
    }

    /// <summary>
    /// Closes native-stop admission and waits a strictly bounded time for the
    /// controller's quiescent result, then calls cc_shutdown and releases
    /// callbacks only after that acknowledgement. A native stall deliberately
    /// keeps callback memory rooted.
    /// </summary>
    void DrainAndReleaseNativeCallbacks()
    {
        // There is nothing to shut down when the native core was never initialized or its
        // callbacks were already cleared.
        if (!_nativeCoreInitialized) return;
        try
        {
            RequestNativeStopWithoutWaiting(_currentDevice, "capture_service_dispose");
            // Blocking waits are used because Dispose is synchronous. Each stage has its own 3 s
            // limit, so after the stop request this takes at most about 6 s.
            if (!WaitForNativeStopTransitionsAsync(TimeSpan.FromSeconds(3)).GetAwaiter().GetResult())
            {
                Logger.Log("Capture", "Dispose: native stop did not quiesce in 3s; retaining rooted callbacks");
                return;
            }

            // A private thread lets Dispose use Wait without issuing a blocking
            // P/Invoke on a UI thread. Clear rooted callbacks only after it returns.
            var shutdown = Task.Run(() => CaptureCore.cc_shutdown());
            if (!shutdown.Wait(TimeSpan.FromSeconds(3)))
            {
                Logger.Log("Capture", "Dispose: cc_shutdown did not return in 3s; retaining rooted callbacks");
                return;
            }

            // Callbacks are cleared and the initialized flag is reset only after cc_shutdown
            // returned within the limit. Any earlier exit leaves _nativeCoreInitialized true.
            CaptureCore.cc_clear_callbacks();
            _nativeCoreInitialized = false;
            Logger.Log("Capture", "Dispose: native admission closed and callbacks cleared");
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex, "Dispose: bounded native shutdown failed; retaining rooted callbacks");
        }
    }

    // ── Filter 實作 ────────────────────────────────────────────
    // 先嘗試 unsafe GetPlaneBuffer（零 alloc），失敗改走 CopyToBuffer 路徑。

    void ApplyFilterInPlace(SoftwareBitmap bitmap)
    {
        // Without a built LUT, the bitmap is left unchanged.
        if (_brightnessLUT == null) return;

        // The unsafe path is tried first; the copy-based path runs only when it reports failure.
        if (TryApplyFilterUnsafe(bitmap))
            return;

        // 後備：CopyToBuffer 路徑
        ApplyFilterSafe(bitmap);
    }

    /// <summary>
    /// 使用 CopyToBuffer/CopyFromBuffer 的安全路徑（在 unsafe 不可用時）。
    /// </summary>
    void ApplyFilterSafe(SoftwareBitmap bitmap)
    {
        // This assumes 4 bytes per pixel with no row padding, so the buffer is w*h*4; for example,
        // 1280x720 gives 3,686,400 bytes.
        int w = bitmap.PixelWidth, h = bitmap.PixelHeight;
        int totalByteCount = w * h * 4;

        // The managed buffer is reused across frames while the size stays the same, and it is
        // replaced when the frame size changes.
        if (_filterPixelBuffer == null || _filterPixelBuffer.Length != totalByteCount)
            _filterPixelBuffer = new byte[totalByteCount];

        var pixels = _filterPixelBuffer;
        bitmap.CopyToBuffer(pixels.AsBuffer());

        // Each channel goes through the LUT first; saturation then blends the adjusted values
        // toward their BT.601 grey. For r=200, g=100, b=50 at saturation 1.5:
        // gray=124200/1000=124, r=124+114=238, g=124-36=88, b=124-111=13.
        var lut = _brightnessLUT!;
        var sat = FilterSaturation;
        bool satActive = Math.Abs(sat - 1.0) > 0.01;

        // BGRA = 4 bytes/pixel，亮度 LUT（無飽和度）或完整（含飽和度）
        int byteCount = totalByteCount & ~3; // 安全 mask
        for (int i = 0; i < byteCount; i += 4)
        {
            byte b = lut[pixels[i]];
            byte g = lut[pixels[i + 1]];
            byte r = lut[pixels[i + 2]];

            if (satActive)
            {
                // 飽和度：BT.601 luma 混合
                int gray = (r * 299 + g * 587 + b * 114) / 1000;
                r = (byte)Math.Clamp(gray + (int)((r - gray) * sat), 0, 255);
                g = (byte)Math.Clamp(gray + (int)((g - gray) * sat), 0, 255);
                b = (byte)Math.Clamp(gray + (int)((b - gray) * sat), 0, 255);
            }

            pixels[i]     = b;
            pixels[i + 1] = g;
            pixels[i + 2] = r;
            // alpha（i + 3）不動
        }

        // The modified pixels are written back into the same bitmap, so the filter works in place.
        bitmap.CopyFromBuffer(pixels.AsBuffer());
        if (_totalFrameCount % 600 == 1)
            Logger.Log("Filter", "Using safe managed path (CopyToBuffer/CopyFromBuffer)");
    }

    /// <summary>
    /// 將 BGRA pixel 資料應用 LUT 查表（原地修改 unsafe buffer）。
    /// 每 4 bytes 為一個 BGRA pixel，capacity 會向下對齊至 4 的倍數。
    /// </summary>
    unsafe void ApplyLutToBuffer(byte* dataPtr, uint capacity)
    {
        // Uses the same LUT and saturation math as ApplyFilterSafe, but on caller-provided memory;
        // dataPtr must cover capacity bytes.
        var lut = _brightnessLUT!;
        var sat = FilterSaturation;
        bool satActive = Math.Abs(sat - 1.0) > 0.01;

        // Clearing the low two bits drops a trailing partial pixel: a capacity of 10 processes
        // bytes 0 to 7, which is two pixels.
        uint byteCount = capacity & 0xFFFFFFFCu; // 確保 4 bytes 對齊（安全 mask）

        for (uint i = 0; i < byteCount; i += 4)
        {
            byte b = lut[dataPtr[i]];
            byte g = lut[dataPtr[i + 1]];
            byte r = lut[dataPtr[i + 2]];

            if (satActive)
            {
                int gray = (r * 299 + g * 587 + b * 114) / 1000;
                r = (byte)Math.Clamp(gray + (int)((r - gray) * sat), 0, 255);
                g = (byte)Math.Clamp(gray + (int)((g - gray) * sat), 0, 255);
                b = (byte)Math.Clamp(gray + (int)((b - gray) * sat), 0, 255);
            }

            dataPtr[i]     = b;
            dataPtr[i + 1] = g;
            dataPtr[i + 2] = r;
            // alpha（i + 3）不動
        }
    }

    /// <summary>
    /// Records one entry with a UTC round-trip timestamp, the backend, the exception type name and
    /// the HRESULT as 8 hex digits; for example, -2147024891 becomes 0x80070005. A null generation
    /// is stored as null, with the scope "unknown_attempt_owner".
    /// </summary>
    void RecordDiagnosticBackendFailure(string backend, long? generation, Exception error)
    {
        var failure = new JsonObject
        {
            ["at"] = DateTimeOffset.UtcNow.ToString("O"),
            ["capture_generation"] = generation,
            ["generation_scope"] = generation.HasValue ? "capture_session" : "unknown_attempt_owner",
            ["backend"] = backend,
            ["error_type"] = error.GetType().Name,
            ["hresult"] = $"0x{error.HResult:X8}"
        };
        lock (_diagnosticFailureLock)
        {
            _diagnosticBackendFailures.Enqueue(failure);
            // Only the newest 8 failures are kept; older entries are dropped from the front.
            while (_diagnosticBackendFailures.Count > 8)
                _ = _diagnosticBackendFailures.Dequeue();
        }
    }

    public JsonArray GetDiagnosticBackendFailures()
    {
        // Returns deep clones taken under the lock, so callers can neither change the stored
        // entries nor see them change.
        lock (_diagnosticFailureLock)
            return new JsonArray(_diagnosticBackendFailures.Select(item => (JsonNode)item.DeepClone()).ToArray());
    }

    /// <summary>
    /// Interlocked.Read gives a whole 64-bit read even in a 32-bit process.
    /// </summary>
    public long DeliveredFrameSequence => Interlocked.Read(in _deliveredFrameSequence);
    /// <summary>
    /// Reads the generation of the gate's current snapshot.
    /// </summary>
    public long CaptureSessionGeneration => _captureSessionGate.Current.Generation;
}

/*
 * Configures a Media Foundation source reader's video output and turns each sample it yields into
 * a BGRA SoftwareBitmap, optionally also queuing the raw bytes for recording. ConfigureMFOutput
 * runs first under _mfLifecycleLock: it picks a native mode, asks for RGB32 output or falls back
 * to the native type, then reads back the active size, frame rate, pixel format and stride into
 * shared fields. ReadTestFrame and MFReadingLoop then pull samples and hand each to
 * ProcessMFSample, which uses those fields to choose a converter. ProcessRGB32Buffer and
 * ConvertYUY2ToBgra both write into the shared _flipBuffer; in the shown code they run only under
 * _previewLock.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.Web.WebView2.Core;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Sentry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.IO;
using System.Threading;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Vortice.Direct3D11;
using Vortice.Direct3D;
using Vortice.DXGI;
using Vortice.MediaFoundation;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    // ══════════════════════════════════════════════════════════
    // MF output configuration (SetCurrentMediaType)
    // After SetCurrentMediaType, re-read actual values
    // ══════════════════════════════════════════════════════════
    private bool ConfigureMFOutput(
        int requestedWidth,
        int requestedHeight,
        double requestedFps,
        bool setFormat = false,
        string preferredPixelFormat = null,
        bool forcePreferredNativeMode = false)
    {
        // Holding _mfLifecycleLock keeps the reader's media type and the fields read back from it
        // from being changed by other holders of the same lock partway through configuration.
        lock (_mfLifecycleLock)
        {
            return ConfigureMFOutputCore(
                requestedWidth,
                requestedHeight,
                requestedFps,
                setFormat,
                preferredPixelFormat,
                forcePreferredNativeMode);
        }
    }

    /// <summary>
    /// Returns false when the reader is missing, when any step throws, or, in forced mode, when the
    /// device cannot be put into exactly the requested mode. Otherwise it returns true, even if the
    /// device keeps its default type.
    /// </summary>
    private bool ConfigureMFOutputCore(
        int requestedWidth,
        int requestedHeight,
        double requestedFps,
        bool setFormat = false,
        string preferredPixelFormat = null,
        bool forcePreferredNativeMode = false)
    {
        // With no reader there is nothing to query, so the caller gets a plain failure rather than
        // an exception.
        if (_mfReader is null) return false;

        try
        {
            // Step 1: Log all native types to find best match
            Logger.Log("Capture", $"MF: Enumerating native media types:");
            // Each candidate keeps its native type index, so the chosen mode can be fetched again
            // later with GetNativeMediaType.
            var candidates = new List<(int index, int w, int h, double fps, string pf)>();

            // Stream index -4 = MF_SOURCE_READER_FIRST_VIDEO_STREAM
            int typeIdx = 0;
            // Media Foundation reports no count of native types, so indexes are probed upward
            // until the reader throws, which ends the list.
            while (true)
            {
                try
                {
                    using var nativeType = _mfReader.GetNativeMediaType((SourceReaderIndex)(-4), typeIdx);
                    var (w, h) = GetMFFrameSize(nativeType);
                    var fps = GetMFFrameRate(nativeType);
                    string subtype = GetMFSubtype(nativeType);
                    Logger.Log("Capture", $"  [{typeIdx}] {w}x{h} @ {fps:F1}fps ({subtype})");
                    // Types with no frame size are logged but never become candidates. So every
                    // real candidate has w > 0, and comparing against the all-default tuple safely
                    // means "nothing chosen".
                    if (w > 0 && h > 0)
                        candidates.Add((typeIdx, w, h, fps, subtype));
                    typeIdx++;
                }
                catch (SharpGen.Runtime.SharpGenException) { break; }
                catch (COMException) { break; }
            }

            // Pick the best matching native type
            // Priority: match W,H + format + FPS > match W,H + highest fps > largest resolution with highest fps
            var best = candidates.Where(c => c.w == requestedWidth && c.h == requestedHeight)
                .OrderByDescending(c => PixelFormatsEquivalent(c.pf, preferredPixelFormat))
                .ThenByDescending(c => Math.Abs(c.fps - requestedFps) < 1.0 ? 1000 : 0)  // exact FPS match = highest
                .ThenByDescending(c => c.fps)  // else highest FPS at matching resolution
                .FirstOrDefault();

            // For example, with 1280x720 requested but only 640x480@30 and 1920x1080@30 offered,
            // the 1920x1080 type wins on area (2,073,600 against 307,200). On equal areas the
            // higher frame rate wins.
            if (best == default)  // resolution not found, fallback to largest resolution
                best = candidates.OrderByDescending(c => c.w * c.h).ThenByDescending(c => c.fps).FirstOrDefault();

            // Forced mode accepts only an exact size, a frame rate within 1.0 of the request and
            // an equivalent pixel format. With 60 requested, 59.94 passes but 30 fails.
            if (forcePreferredNativeMode
                && (best == default || best.w != requestedWidth || best.h != requestedHeight
                    || Math.Abs(best.fps - requestedFps) >= 1.0
                    || !PixelFormatsEquivalent(best.pf, preferredPixelFormat)))
            {
                Logger.Log(
                    "Capture",
                    $"MF: required exact native mode is unavailable: " +
                    $"requested={preferredPixelFormat} {requestedWidth}x{requestedHeight}@{requestedFps:F1}, " +
                    $"best={(best == default ? "none" : $"{best.pf} {best.w}x{best.h}@{best.fps:F1}")}");
                return false;
            }

            // When setFormat is false, or no candidate exists, the reader's media type is left
            // untouched, and only the read-back below runs.
            if (setFormat && best != default)
            {
                Logger.Log("Capture", $"MF: Selected native [{best.index}]: {best.w}x{best.h} @ {best.fps:F1}fps ({best.pf})");

                // In forced mode the device itself is switched to the chosen native index through
                // IMFSourceReaderEx before the output type is set. Any failure here rejects the
                // backend.
                if (forcePreferredNativeMode
                    && !string.IsNullOrWhiteSpace(preferredPixelFormat)
                    && PixelFormatsEquivalent(best.pf, preferredPixelFormat))
                {
                    try
                    {
                        using var exactType = _mfReader.GetNativeMediaType((SourceReaderIndex)(-4), best.index);
                        using var readerEx = _mfReader.QueryInterface<IMFSourceReaderEx>();
                        readerEx.SetNativeMediaType(
                            -4,
                            exactType,
                            out var nativeFlags);
                        Logger.Log(
                            "Capture",
                            $"MF: Set exact device-native mode {best.w}x{best.h}@{best.fps:F1} " +
                            $"({best.pf}), flags=0x{nativeFlags:X}");
                    }
                    catch (Exception exactEx)
                    {
                        Logger.Log(
                            "Capture",
                            $"MF: exact device-native mode failed; rejecting this backend: {exactEx.Message}");
                        return false;
                    }
                }

                // Request RGB32 output so the MF built-in decoder converts the native format.
                bool converted = false;
                try
                {
                    using var nativeInfo = _mfReader.GetNativeMediaType((SourceReaderIndex)(-4), best.index);
                    // The output type gets only the major type and the RGB32 subtype. The frame
                    // attributes are copied from the chosen native type one by one, and each
                    // missing attribute is skipped on its own.
                    using var outType = MediaFactory.MFCreateMediaType();
                    outType.Set(MF_MT_MAJOR_TYPE, MFMediaType_Video);
                    outType.Set(MF_MT_SUBTYPE, MFVideoFormat_RGB32);

                    // Copy native frame size, frame rate, interlace mode and aspect ratio as-is.
                    try { outType.Set(MediaTypeAttributeKeys.FrameSize, nativeInfo.GetUInt64(MediaTypeAttributeKeys.FrameSize)); } catch { /* optional metadata */ }
                    try { outType.Set(MediaTypeAttributeKeys.FrameRate, nativeInfo.GetUInt64(MediaTypeAttributeKeys.FrameRate)); } catch { /* optional metadata */ }
                    try { outType.Set(MediaTypeAttributeKeys.InterlaceMode, nativeInfo.GetUInt32(MediaTypeAttributeKeys.InterlaceMode)); } catch { /* optional metadata */ }
                    try { outType.Set(MediaTypeAttributeKeys.PixelAspectRatio, nativeInfo.GetUInt64(MediaTypeAttributeKeys.PixelAspectRatio)); } catch { /* optional metadata */ }

                    _mfReader.SetCurrentMediaType((SourceReaderIndex)(-4), outType);
                    converted = true;
                    Logger.Log("Capture", $"MF: ✓ GPU format conversion active ({best.pf} → RGB32)");
                }
                catch (Exception rgbEx)
                {
                    Logger.Log("Capture", $"MF: RGB32 output request failed (CPU fallback): {rgbEx.Message}");
                }

                // Forced mode rejects the backend rather than accept the native format. Otherwise
                // the chosen native type itself becomes the output, and if even that fails the
                // reader keeps whatever type it had.
                if (!converted)
                {
                    if (forcePreferredNativeMode)
                    {
                        Logger.Log(
                            "Capture",
                            "MF: exact MJPG input has no RGB32 decoder output; rejecting this backend");
                        return false;
                    }

                    // Fallback: use native type with CPU conversion
                    try
                    {
                        using var nativeType = _mfReader.GetNativeMediaType((SourceReaderIndex)(-4), best.index);
                        _mfReader.SetCurrentMediaType((SourceReaderIndex)(-4), nativeType);
                        Logger.Log("Capture", "MF: Fallback to native type (CPU conversion)");
                    }
                    catch (Exception nativeEx)
                    {
                        Logger.Log("Capture", $"MF: Native type fallback also failed: {nativeEx.Message}");
                    }
                }

                // Reading the current native type (index -1) confirms that the device really
                // entered the requested mode. The same 1.0 frame-rate tolerance and format
                // equivalence apply as in the selection.
                if (forcePreferredNativeMode)
                {
                    try
                    {
                        // Type index -1 = MF_SOURCE_READER_CURRENT_TYPE_INDEX
                        using var actualType = _mfReader.GetNativeMediaType(
                            (SourceReaderIndex)(-4),
                            -1);
                        var (actualWidth, actualHeight) = GetMFFrameSize(actualType);
                        var actualFps = GetMFFrameRate(actualType);
                        var actualPixelFormat = GetMFSubtype(actualType);
                        if (!PixelFormatsEquivalent(actualPixelFormat, preferredPixelFormat)
                            || actualWidth != requestedWidth
                            || actualHeight != requestedHeight
                            || Math.Abs(actualFps - requestedFps) >= 1.0)
                        {
                            Logger.Log(
                                "Capture",
                                $"MF: exact native readback mismatch: " +
                                $"requested={preferredPixelFormat} {requestedWidth}x{requestedHeight}@{requestedFps:F1}, " +
                                $"actual={actualPixelFormat} {actualWidth}x{actualHeight}@{actualFps:F1}");
                            return false;
                        }

                        Logger.Log(
                            "Capture",
                            $"MF: ✓ exact native readback {actualPixelFormat} " +
                            $"{actualWidth}x{actualHeight}@{actualFps:F1}");
                    }
                    catch (Exception verifyEx)
                    {
                        Logger.Log("Capture", $"MF: exact native readback failed; rejecting this backend: {verifyEx.Message}");
                        return false;
                    }
                }
            }
            else if (best != default)
            {
                // This branch is reached only when setFormat is false and a candidate exists. The
                // device's default output is kept and then read back below.
                Logger.Log("Capture", $"MF: Using device default (skipping SetCurrentMediaType for safety)");
            }

            // Read back actual output format
            _mfStride = 0;
            // _mfStride is reset to 0 first, so any failure in this read-back leaves "stride
            // unknown", which ProcessRGB32Buffer resolves from the buffer size.
            try
            {
                using var current = _mfReader.GetCurrentMediaType((SourceReaderIndex)(-4));
                var (w, h) = GetMFFrameSize(current);
                var fps = GetMFFrameRate(current);
                string pf = GetMFSubtype(current);
                // Only positive values overwrite the current size and rate, so a type lacking an
                // attribute keeps the previous value. PixelFormat and ColorSpace are always
                // replaced.
                if (w > 0) CurrentWidth = w;
                if (h > 0) CurrentHeight = h;
                if (fps > 0) CurrentFps = fps;
                PixelFormat = pf;
                ColorSpace = InferColorSpace(pf, CurrentWidth, CurrentHeight);

                // CRITICAL FIX: Read actual stride from output media type
                // GPU MJPEG decoder may produce stride != width*bpp
                try
                {
                    uint strideValue = current.GetUInt32(MF_MT_DEFAULT_STRIDE);
                    // The 32-bit value is reinterpreted as a signed int, and a negative stride
                    // means bottom-up rows. For example, 0xFFFFE200 gives -7680, a 1920-wide BGRA
                    // frame stored bottom-up.
                    _mfStride = unchecked((int)strideValue); // 32-bit value = stride
                }
                catch { _mfStride = 0; }

                Logger.Log("Capture", $"MF: Active output: {CurrentWidth}x{CurrentHeight} @ {CurrentFps:F1}fps ({PixelFormat}), stride={_mfStride}");
            }
            catch (Exception ex)
            {
                Logger.Log("Capture", $"MF: GetCurrentMediaType failed: {ex.Message}");
                // Without a readable current type, forced mode cannot prove its exact mode and
                // fails.
                if (forcePreferredNativeMode)
                {
                    return false;
                }

                // Outside forced mode the chosen candidate's values stand in as the active format.
                // With no candidate, PixelFormat is "Native" and the sizes keep their earlier
                // values.
                PixelFormat = "Native";
                if (best != default)
                {
                    CurrentWidth = best.w;
                    CurrentHeight = best.h;
                    CurrentFps = best.fps;
                    PixelFormat = best.pf;
                }
            }

            // Success here means only that the reader was configured or left as it was; whether
            // frames arrive is checked by ReadTestFrame.
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex, "MF output configuration");
            return false;
        }
    }

    /// <summary>
    /// Accepts both four-character spellings, ignoring case.
    /// </summary>
    private static bool IsMjpegSubtype(string subtype)
    {
        return string.Equals(subtype, "MJPG", StringComparison.OrdinalIgnoreCase)
            || string.Equals(subtype, "MJPEG", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Ordinal case-insensitive equality, or both sides being an MJPEG spelling, so "mjpg" matches
    /// "MJPEG". Two nulls compare equal, but null never equals a non-null subtype.
    /// </summary>
    private static bool PixelFormatsEquivalent(string left, string right)
    {
        return string.Equals(left, right, StringComparison.OrdinalIgnoreCase)
            || (IsMjpegSubtype(left) && IsMjpegSubtype(right));
    }

    // ══════════════════════════════════════════════════════════
    // MF Test frame read (triggers TopologyReady / MediaTypeChanged)
    // Handle StreamTick and retry for hardware MFT warmup
    // ══════════════════════════════════════════════════════════
    private bool ReadTestFrame(CaptureSessionSnapshot captureSession)
    {
        // Requires a reader that ConfigureMFOutput has already set up; without one the probe fails
        // at once.
        if (_mfReader is null) return false;

        try
        {
            // Hardware MFTs (MJPEG/VP9) may need TopologyReady before producing frames.
            // Try up to 3 times.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                // StreamTick and null results each use up one of the three attempts, so three
                // ticks in a row end in failure even without an error.
                var sample = _mfReader.ReadSample((SourceReaderIndex)(-4), SourceReaderControlFlag.None,
                    out var streamIndex, out var flags, out var timestamp);

                // EndOfStream is fatal — device disconnected or driver error
                if ((flags & SourceReaderFlag.EndOfStream) != 0)
                {
                    Logger.Log("Capture", $"MF: Test read got EndOfStream");
                    return false;
                }

                // Check for Error flag
                if ((flags & SourceReaderFlag.Error) != 0)
                {
                    Logger.Log("Capture", $"MF: Test read got Error flag");
                    return false;
                }

                // StreamTick is informational — no sample data, but may trigger TopologyReady
                if ((flags & SourceReaderFlag.StreamTick) != 0)
                {
                    Logger.Log("Capture", $"MF: Test read got StreamTick (attempt {attempt + 1}), retrying...");
                    continue;
                }

                if (sample is null)
                {
                    Logger.Log("Capture", $"MF: Test read got null sample (attempt {attempt + 1}), retrying...");
                    continue;
                }

                // Process the test sample
                ProcessMFSample(sample, captureSession);
                // The sample is disposed here because ProcessMFSample takes no ownership of it.
                sample.Dispose();

                // Success is judged by _hasReceivedFrame rather than by the read itself. A sample
                // whose conversion gives no bitmap moves on to the next attempt.
                if (_hasReceivedFrame)
                {
                    Logger.Log("Capture", $"MF: ★ Test frame OK on attempt {attempt + 1}");
                    return true;
                }
            }

            // Reached when all three attempts gave a tick, a null sample or no usable frame.
            Logger.Log("Capture", "MF: Test frame failed after 3 attempts");
            return false;
        }
        catch (Exception ex)
        {
            // HRESULTs that the classifier treats as recoverable are logged quietly so the caller
            // can try another backend. Everything else is logged as an error and also reported.
            if (CaptureFailureClassifier.IsRecoverableMfProbeFailure(ex.HResult))
            {
                Logger.Log(
                    "Capture",
                    $"MF: Hardware MFT could not start (0x{ex.HResult:X8}); " +
                    "falling back");
            }
            else
            {
                Logger.Error("Capture", ex, "MF test frame");

                // Reporting is wrapped so that a failure in the error reporter cannot escape this
                // catch block.
                try { SentrySdk.CaptureException(ex); } catch { /* best-effort: error reporting */ }
            }
            return false;
        }
    }

    // ══════════════════════════════════════════════════════════
    // MF Continuous read loop on dedicated thread
    // ══════════════════════════════════════════════════════════
    private void MFReadingLoop(
        IMFSourceReader reader,
        long sessionGeneration,
        CaptureSessionSnapshot captureSession)
    {
        // The loop runs on its own thread, tied to one reader and one session generation. It ends
        // once the service has moved to another session or reader, on EndOfStream, on
        // ObjectDisposedException or after too many consecutive errors.
        Logger.Log(
            "Capture",
            $"MF: Reading loop started generation={sessionGeneration} " +
            $"identity='{captureSession.DeviceIdentity}'");
        // consecutiveErrors counts both error flags and thrown exceptions. The loop stops on the
        // 31st in a row and raises DeviceError for the current session.
        int consecutiveErrors = 0;
        int frameCount = 0;
        bool deviceError = false;

        // ReadSample blocks, so the session check is repeated both here and right after each read.
        while (IsCurrentMFVideoSession(sessionGeneration, reader))
        {
            try
            {
                var sample = reader.ReadSample((SourceReaderIndex)(-4), SourceReaderControlFlag.None,
                    out var streamIndex, out var flags, out var timestamp);
                // A sample that arrives after the session has changed is disposed without
                // processing, so stale frames never reach the current preview or recording.
                if (!IsCurrentMFVideoSession(sessionGeneration, reader))
                {
                    sample?.Dispose();
                    break;
                }

                if ((flags & SourceReaderFlag.EndOfStream) != 0)
                {
                    Logger.Log("Capture", "MF: EndOfStream — device disconnected?");
                    // Device unplug → graceful cleanup + UI notification
                    deviceError = true;
                    break;
                }

                // Error flags are counted rather than ended on at once. With the 10 ms pause, 31
                // flags in a row give up after about 310 ms plus the read times.
                if ((flags & SourceReaderFlag.Error) != 0)
                {
                    consecutiveErrors++;
                    Logger.Log("Capture", $"MF: Error flag (consecutive: {consecutiveErrors})");
                    if (consecutiveErrors > 30)
                    {
                        Logger.Log("Capture", "MF: Too many consecutive errors — stopping");
                        // Device unplug → graceful cleanup + UI notification
                        deviceError = true;
                        break;
                    }
                    Thread.Sleep(10);
                    continue;
                }

                // StreamTick: informational event, no sample data.
                if ((flags & SourceReaderFlag.StreamTick) != 0) continue;
                if (sample is null) continue;

                // Only a delivered sample resets the error count; ticks and null samples leave it
                // unchanged.
                consecutiveErrors = 0;
                frameCount++;
                ProcessMFSample(sample, captureSession);
                sample.Dispose();

                // [Perf] Track MF frame interval
                long perfNow = Stopwatch.GetTimestamp();
                // The interval logged is the time between this frame and the one just before it,
                // not an average. For example, at 60 fps frame 1800 should log about 16.7 ms.
                if (_perfLastFrameTicks > 0)
                {
                    if (frameCount % 1800 == 0) // ~30 s at 60 fps
                    {
                        double intervalMs = (perfNow - _perfLastFrameTicks) * 1000.0 / Stopwatch.Frequency;
                        Logger.Log("Perf", $"MF: frame#{frameCount} interval={intervalMs:F1}ms " +
                            $"(expect {(1000.0 / CurrentFps):F1}ms) fps={MeasuredFps:F1}");
                    }
                }
                _perfLastFrameTicks = perfNow;
            }
            catch (ObjectDisposedException)
            {
                // Disposal of the reader by another thread ends the loop quietly, without counting
                // as a device error.
                break;
            }
            catch (Exception ex)
            {
                // Exceptions that come after the session has changed are taken as part of the
                // teardown and end the loop without a device error.
                if (!IsCurrentMFVideoSession(sessionGeneration, reader))
                {
                    break;
                }

                consecutiveErrors++;
                Logger.Log("Capture", $"MF: ReadSample error #{consecutiveErrors}: {ex.Message}");
                if (consecutiveErrors > 30)
                {
                    Logger.Log("Capture", "MF: Too many errors — stopping loop");
                    deviceError = true;
                    break;
                }
                // The pause after an exception is longer than the 10 ms after an error flag.
                // Reaching 31 exceptions in a row takes at least 1.5 s.
                Thread.Sleep(50);
            }
        }

        // DeviceError is raised only for the session that is still current, so a loop replaced by
        // a newer session stays silent.
        bool isCurrentSession = IsCurrentMFVideoSession(sessionGeneration, reader);
        Logger.Log(
            "Capture",
            $"MF: Reading loop ended generation={sessionGeneration} " +
            $"totalFrames={frameCount} current={isCurrentSession} " +
            $"deviceError={deviceError}");
        // For example, EndOfStream after 500 frames while _recordingMediaCapture is set returns
        // here without an event. The same exit after only 5 frames still raises DeviceError.
        if (deviceError && isCurrentSession)
        {
            // If recordingMC is still alive and we had frames, it's likely a transient
            // SourceReader hiccup during MC coexistence — suppress to avoid false DeviceError.
            if (_recordingMediaCapture != null && frameCount > 10)
            {
                Logger.Log("Capture", "MF: Loop exited but recordingMC exists — likely transient. Suppressing DeviceError.");
                return;
            }
            Logger.Log("Capture", "MF: Device error detected — notifying ViewModel");
            DeviceError?.Invoke(this, new CaptureDeviceErrorEventArgs(
                sessionGeneration,
                captureSession.DeviceIdentity));
        }
    }

    /// <summary>
    /// Runs the sample through the recording queue (when one is active) and then through a
    /// pixel-format converter into ProcessFrame. All errors are caught and logged, unless a stop
    /// has been requested.
    /// </summary>
    private void ProcessMFSample(
        IMFSample sample,
        CaptureSessionSnapshot captureSession)
    {
        // _previewLock serializes this processing, including use of the shared _flipBuffer and
        // _yuy2Buffer, with every other holder of the lock.
        lock (_previewLock)
        {
            try
            {
                // ConvertToContiguousBuffer is critical for MJPEG/AV1 formats
                // where the decoded buffer may be non-contiguous.
                using var buffer = sample.ConvertToContiguousBuffer();
                
                { // Scoped lock block
                    // dataPtr is valid only between Lock and the Unlock in the finally block, so
                    // every read of it stays inside this try.
                    buffer.Lock(out var dataPtr, out int maxLength, out int currentLength);
                    try
                {
                    int w = CurrentWidth;
                    int h = CurrentHeight;
                    // Size comes from the fields ConfigureMFOutput read back, not from the sample,
                    // so a frame with no known size is dropped.
                    if (w <= 0 || h <= 0)
                    {
                        Logger.Log("Capture", "MF: Invalid dimensions, skipping frame");
                        return;
                    }

                    // ═══════════════════════════════════════════════════
                    // Recording path: tightly packed full frames go to the WriteQueue
                    // ═══════════════════════════════════════════════════
                    int bytesPerPixel = PixelFormat == "YUY2" ? 2 : PixelFormat == "NV12" ? 1 : 4;
                    // bytesPerPixel is 1 for NV12, covering only its luma plane. A stride of 0
                    // (unknown) counts as tight, while a negative, bottom-up stride never does, so
                    // such frames are not queued for recording.
                    bool strideIsTight = _mfStride == 0 || (_mfStride > 0 && _mfStride == w * bytesPerPixel);
                    // For example, a 1920x1080 frame needs 3,110,400 bytes as NV12, 4,147,200 as
                    // YUY2 and 8,294,400 in any other format.
                    int expectedFrameBytes = PixelFormat == "YUY2" ? w * h * 2 : PixelFormat == "NV12" ? w * h * 3 / 2 : w * h * 4;
                    bool hasFullFrame = currentLength >= expectedFrameBytes;
                    var writeQueue = _writeQueue;
                    // Raw bytes are queued only while the queue still accepts items, a recorder
                    // exists, and the buffer holds a complete, tightly packed frame.
                    if (writeQueue is { IsAddingCompleted: false }
                        && currentLength > 0
                        && strideIsTight
                        && hasFullFrame
                        && (_sinkRecorder is not null || _replayRecorder is not null))
                    {
                        // Copy to pool first (the MF buffer is released after Unlock)
                        var poolBuf = System.Buffers.ArrayPool<byte>.Shared.Rent(currentLength);
                        // The rented array may be longer than requested, so the valid length,
                        // currentLength, goes with it into the write item.
                        Marshal.Copy(dataPtr, poolBuf, 0, currentLength);
                        try
                        {
                            // Ownership of the rented array passes to the queue only when the
                            // enqueue succeeds. On a refusal or an InvalidOperationException it
                            // goes straight back to the pool.
                            if (!TryEnqueueWriteItem(
                                writeQueue,
                                CreateWriteItem(poolBuf, currentLength, true, true)))
                            {
                                System.Buffers.ArrayPool<byte>.Shared.Return(poolBuf, false);
                            }
                        }
                        catch (InvalidOperationException)
                        {
                            System.Buffers.ArrayPool<byte>.Shared.Return(poolBuf, false);
                        }
                    }

                    // Subtype names are matched exactly and with case. Any other name, including
                    // "Native", goes to the size-based detection below.
                    SoftwareBitmap converted = null;

                    // MF source reader may be configured for RGB32 — buffer is BGRA, send directly
                    if (PixelFormat == "RGB32")
                    {
                        converted = ProcessRGB32Buffer(dataPtr, currentLength, w, h);
                    }
                    else if (PixelFormat == "YUY2" || PixelFormat == "YUYV")
                    {
                        converted = ConvertYUY2ToBgra(dataPtr, currentLength, w, h);
                    }
                    else if (PixelFormat == "NV12")
                    {
                        converted = ConvertNV12ToBgraFast(dataPtr, currentLength, w, h);
                    }
                    else
                    {
                        // Auto-detect: check buffer size to determine actual format
                        // RGB32=w*h*4, YUY2=w*h*2, NV12=w*h*3/2
                        int expectedRgb32 = w * h * 4;
                        int expectedYuy2 = w * h * 2;
                        int expectedNv12 = w * h * 3 / 2;

                        // For example, at 1280x720 the thresholds are 3,686,400 (RGB32), 1,843,200
                        // (YUY2) and 1,382,400 (NV12). A 1,843,200-byte buffer decodes as YUY2,
                        // and anything under 1,382,400 gives no bitmap.
                        if (currentLength >= expectedRgb32)
                        {
                            converted = ProcessRGB32Buffer(dataPtr, currentLength, w, h);
                        }
                        else if (currentLength >= expectedYuy2 && currentLength < expectedRgb32)
                        {
                            converted = ConvertYUY2ToBgra(dataPtr, currentLength, w, h);
                        }
                        else if (currentLength >= expectedNv12)
                        {
                            converted = ConvertNV12ToBgraFast(dataPtr, currentLength, w, h);
                        }

                        // Messages gated on !_hasReceivedFrame appear only until the first frame
                        // has been received, so they do not repeat for every frame.
                        if (converted is not null && !_hasReceivedFrame)
                        {
                            Logger.Log("Capture", $"MF: Auto-detected format from buffer size {currentLength} ({w}x{h})");
                        }
                    }

                    // When no converter produced a bitmap, the frame is dropped without reaching
                    // ProcessFrame.
                    if (converted is not null)
                    {
                        if (!_hasReceivedFrame)
                        {
                            Logger.Log("Capture", $"MF: First frame: format={PixelFormat}, " +
                                $"bufLen={currentLength}, expected RGB32={w * h * 4}");
                        }
                        ProcessFrame(converted, 0, captureSession);
                    }
                }
                finally
                {
                    // Unlock runs even on the early return for bad dimensions, since that return
                    // happens inside this try.
                    buffer.Unlock();
                }
            }  // End of scoped lock block
            }
            catch (Exception ex)
            {
                // Errors raised while a stop is requested are expected during teardown, so they
                // are not logged.
                if (!_mfStopRequested)
                    Logger.Log("Capture", $"MF: ProcessMFSample error: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Process RGB32 buffer — RGB32 is actually BGRA in MF (memory layout B,G,R,X).
    /// GPU MF MJPEG decoders may output bottom-up with padded stride.
    /// Must respect stride and flip vertically if needed.
    /// </summary>
    private SoftwareBitmap ProcessRGB32Buffer(IntPtr dataPtr, int bufferLength, int w, int h)
    {
        const int bpp = 4; // bytes per pixel
        int dstStride = w * bpp; // Destination stride (top-down BGRA)
        int tightlyPackedSize = dstStride * h;

        // Determine source stride: prefer _mfStride from output media type
        // If absent, infer from buffer size
        int srcStride;
        bool bottomUp;

        // The stride comes from the read-back _mfStride when known, with its sign giving the row
        // order. Otherwise it comes from the buffer size: an exact fit means tight, top-down rows.
        if (_mfStride != 0)
        {
            bottomUp = _mfStride < 0;
            srcStride = Math.Abs(_mfStride);
        }
        else if (bufferLength == tightlyPackedSize)
        {
            srcStride = dstStride;
            bottomUp = false;
        }
        else if (bufferLength >= tightlyPackedSize)
        {
            // Infer stride from buffer size: GPU may add alignment padding
            srcStride = bufferLength / h;
            // For example, a 1920x1080 buffer of 8,570,880 bytes gives srcStride 7936, and only
            // the first 7680 bytes of each row are copied.
            bottomUp = false; // Assume top-down unless _mfStride says otherwise
        }
        else
        {
            if (!_hasReceivedFrame)
            {
                Logger.Log("Capture", $"MF: Buffer too small for RGB32: {bufferLength} < {tightlyPackedSize} ({w}x{h}x4)");
            }
            return null;
        }

        // Validate buffer has enough data for stride * height
        int requiredBytes = srcStride * h;
        // A known _mfStride may call for more bytes than the buffer holds. Such a frame gives null
        // instead of a read past the buffer's end.
        if (bufferLength < requiredBytes)
        {
            if (!_hasReceivedFrame)
            {
                Logger.Log("Capture", $"MF: Buffer {bufferLength} < srcStride*h ({srcStride}*{h}={requiredBytes})");
            }
            return null;
        }

        if (!_hasReceivedFrame)
        {
            Logger.Log("Capture", $"MF: Frame stride: src={srcStride}, dst={dstStride}, bottomUp={bottomUp}, buf={bufferLength}");
        }

        // Allocate destination buffer (must be contiguous for CopyFromBuffer)
        if (_flipBuffer is null || _flipBuffer.Length != tightlyPackedSize)
            _flipBuffer = new byte[tightlyPackedSize];

        // Fast path: tightly packed top-down frame is copied in one go.
        if (srcStride == dstStride && !bottomUp)
        {
            // _flipBuffer is reallocated only when the frame size changes, so steady streaming
            // reuses one array.
            Marshal.Copy(dataPtr, _flipBuffer, 0, tightlyPackedSize);
        }
        else
        {
            // Row-by-row copy handles stride differences and vertical flip
            for (int srcRow = 0; srcRow < h; srcRow++)
            {
                // For bottom-up data, output row r is read from source row h-1-r. At h=1080,
                // output row 0 starts at 1079*srcStride.
                int dstRow = bottomUp ? (h - 1 - srcRow) : srcRow;
                int srcOffset = dstRow * srcStride;
                int dstOffset = srcRow * dstStride;

                // Copy only the actual pixel data (dstStride bytes per row)
                Marshal.Copy(IntPtr.Add(dataPtr, srcOffset), _flipBuffer, dstOffset, dstStride);
            }
        }

        // CopyFromBuffer copies the pixels into the bitmap, so reusing _flipBuffer on the next
        // frame does not alter bitmaps already returned.
        var bitmap = new SoftwareBitmap(BitmapPixelFormat.Bgra8, w, h, BitmapAlphaMode.Premultiplied);
        var ibuffer = System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.AsBuffer(_flipBuffer);
        bitmap.CopyFromBuffer(ibuffer);
        return bitmap;
    }

    /// <summary>
    /// Convert YUY2 packed buffer to BGRA (ITU-R BT.601 integer math).
    /// Each 4-byte group (Y0 U Y1 V) yields two pixels sharing the same U/V pair.
    /// </summary>
    private SoftwareBitmap ConvertYUY2ToBgra(IntPtr srcPtr, int bufferLength, int w, int h)
    {
        // The source is read as tightly packed rows of w*2 bytes and no stride is applied. A short
        // buffer gives null.
        int yuy2Size = w * h * 2;
        if (bufferLength < yuy2Size) return null;

        try
        {
            // Output BGRA buffer
            int bgraSize = w * h * 4;
            // _flipBuffer is sized exactly to the output, while _yuy2Buffer only grows, so a
            // smaller frame reuses the larger array.
            if (_flipBuffer is null || _flipBuffer.Length != bgraSize)
                _flipBuffer = new byte[bgraSize];

            // Reuse instance buffer across frames
            if (_yuy2Buffer is null || _yuy2Buffer.Length < yuy2Size)
                _yuy2Buffer = new byte[yuy2Size];
            
            // CRITICAL: ConvertToContiguousBuffer pointer lifetime is within the Lock scope
            // Copy first to the managed array, then process
            Marshal.Copy(srcPtr, _yuy2Buffer, 0, yuy2Size);

            // YUY2 conversion (ITU-R BT.601)
            // Each loop iteration: 4 bytes YUY2 → p1,p2 pixels (8 BGRA bytes).
            int srcIdx = 0;
            int dstIdx = 0;
            // The bound makes sure four source bytes remain for each iteration. Each group fills 8
            // output bytes, so w*h/2 groups fill all w*h*4 bytes.
            while (srcIdx < yuy2Size - 3)
            {
                // Byte 0 of each group (u0) and byte 2 (v0) serve as the two pixels' luma, while
                // bytes 1 and 3, offset by 128, are the shared chroma u and v.
                byte u0 = _yuy2Buffer[srcIdx];
                int u = _yuy2Buffer[srcIdx + 1] - 128;
                byte v0 = _yuy2Buffer[srcIdx + 2];
                int v = _yuy2Buffer[srcIdx + 3] - 128;

                // p1 = Y0 + UV (BT.601)
                int r1 = u0 + ((v * 359) >> 8);
                // The fixed-point factors are 359/256≈1.402, 88/256≈0.344, 183/256≈0.715 and
                // 454/256≈1.773. For example, luma 128, u=0 and v=72 give r=228, g=77 and b=128.
                int g1 = u0 - (((u * 88) + (v * 183)) >> 8);
                int b1 = u0 + ((u * 454) >> 8);

                // Clamping keeps out-of-range sums within a byte, and alpha is always set to 255.
                _flipBuffer[dstIdx] = (byte)Math.Clamp(b1, 0, 255);
                _flipBuffer[dstIdx + 1] = (byte)Math.Clamp(g1, 0, 255);
                _flipBuffer[dstIdx + 2] = (byte)Math.Clamp(r1, 0, 255);
                _flipBuffer[dstIdx + 3] = 255;

                // p2 = Y1 + same UV
                int r2 = v0 + ((v * 359) >> 8);
                int g2 = v0 - (((u * 88) + (v * 183)) >> 8);
                int b2 = v0 + ((u * 454) >> 8);

                _flipBuffer[dstIdx + 4] = (byte)Math.Clamp(b2, 0, 255);
                _flipBuffer[dstIdx + 5] = (byte)Math.Clamp(g2, 0, 255);
                _flipBuffer[dstIdx + 6] = (byte)Math.Clamp(r2, 0, 255);
                _flipBuffer[dstIdx + 7] = 255;

                // Right shifts of negative products round toward negative infinity, so a result
                // can come out one lower than with true division.
                srcIdx += 4;  // YUY2 4 bytes consumed
                dstIdx += 8;  // BGRA 8 bytes produced (2 pixels)
            }

            var bitmap = new SoftwareBitmap(BitmapPixelFormat.Bgra8, w, h, BitmapAlphaMode.Premultiplied);
            var ibuf = System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.AsBuffer(_flipBuffer);
            bitmap.CopyFromBuffer(ibuf);
            return bitmap;
        }
        catch (Exception ex)
        {
            // Conversion failures are logged only before the first frame, and the frame is then
            // dropped through a null result.
            if (!_hasReceivedFrame)
            {
                Logger.Log("Capture", $"YUY2→BGRA failed: {ex.Message}");
            }
            return null;
        }
    }
}

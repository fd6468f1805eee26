/*
 * Sets up a Media Foundation source reader on its first video stream, checks it with a test read,
 * and then runs a loop that turns each sample into a BGRA SoftwareBitmap. Configuration runs under
 * _mfLifecycleLock. It picks a native device mode, asks the reader for RGB32 output or falls back
 * to the native subtype, and reads the result back into CurrentWidth, CurrentHeight, CurrentFps,
 * PixelFormat, ColorSpace and _mfStride. Both ReadTestFrame and MFReadingLoop pass samples to
 * ProcessMFSample. Under _previewLock, that method may copy raw bytes to the recording write
 * queue, then picks a converter by PixelFormat and hands the bitmap to ProcessFrame. Configuration
 * must come before any read, because the per-sample code depends on the fields it writes, and the
 * converters share the _flipBuffer scratch array.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using Windows.Graphics.Imaging;
using SelvoNor.CoreLogic;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// Holds _mfLifecycleLock for the whole configuration, so it cannot interleave with other
        /// code that takes the same lock, and returns the core method's result unchanged.
        /// </summary>
        private bool ConfigureMFOutput(
            int requestedWidth,
            int requestedHeight,
            double requestedFps,
            bool setFormat = false,
            string? preferredPixelFormat = null,
            bool forcePreferredNativeMode = false)
        {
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
        /// Returns false when there is no reader, when a forced exact mode cannot be found, set or
        /// confirmed, or when an exception reaches the outer catch. Otherwise it returns true,
        /// including when setFormat is false and only the readback runs.
        /// </summary>
        private bool ConfigureMFOutputCore(
            int requestedWidth,
            int requestedHeight,
            double requestedFps,
            bool setFormat = false,
            string? preferredPixelFormat = null,
            bool forcePreferredNativeMode = false)
        {
            // With no reader there is nothing to enumerate, so the caller gets false without any
            // logging.
            if (_mfReader == null) return false;
            try
            {
                // Enumerate ALL native types first
                Helpers.Logger.Log("Capture", "MF: Enumerating native media types:");
                // Each entry keeps the native index so the chosen mode can be fetched again later.
                // Modes whose frame size reads as zero or negative are logged but not kept.
                var allTypes = new List<(int index, int w, int h, double fps, string subtype)>();
                {
                    int idx = 0;
                    // The index advances only after a successful fetch. The loop ends at the first
                    // SharpGen or COM exception, which is how running past the last native type
                    // shows up. Any other exception type goes to the outer catch and the method
                    // returns false.
                    while (true)
                    {
                        try
                        {
                            using var nt = _mfReader.GetNativeMediaType(
                                Vortice.MediaFoundation.SourceReaderIndex.FirstVideoStream, idx);
                            var (nw, nh) = GetMFFrameSize(nt);
                            var fps = GetMFFrameRate(nt);
                            var sub = GetMFSubtype(nt);
                            Helpers.Logger.Log("Capture", $"  [{idx}] {nw}x{nh} @ {fps:F1}fps ({sub})");
                            // Because only positive sizes are added, no real entry can equal the
                            // all-zero default tuple, and the comparisons with default below rely
                            // on that.
                            if (nw > 0 && nh > 0) allTypes.Add((idx, nw, nh, fps, sub));
                            idx++;
                        }
                        catch (SharpGen.Runtime.SharpGenException) { break; }
                        catch (System.Runtime.InteropServices.COMException) { break; }
                    }
                }

                // Find best match: exact resolution (preferred format, fps) > highest resolution
                var exactNativeCandidate = allTypes
                    .Where(t => t.w == requestedWidth && t.h == requestedHeight)
                    .OrderByDescending(t => PixelFormatsEquivalent(t.subtype, preferredPixelFormat))
                    .ThenByDescending(t => Math.Abs(t.fps - requestedFps) < 1.0 ? 1000 : 0)
                    .ThenByDescending(t => t.fps)
                    .FirstOrDefault();
                // Ranks exact-size matches first by subtype match, then by fps within 1.0 of the
                // request (weight 1000), then by higher fps. Example: a 1920x1080@60 MJPG request
                // against 1920x1080 YUY2@5, MJPG@30 and MJPG@60 picks MJPG@60. With no exact-size
                // entry, the largest area wins and ties go to higher fps. If allTypes is empty,
                // best stays default.
                var best = exactNativeCandidate != default
                    ? exactNativeCandidate
                    : allTypes
                    .OrderByDescending(t => t.w * t.h)
                    .ThenByDescending(t => t.fps)
                    .FirstOrDefault();

                // Forced mode requires the ranked winner to match subtype, size and fps within
                // 1.0. If it does not, the method returns before the reader is touched, so the
                // reader keeps its previous media type.
                if (forcePreferredNativeMode
                    && (best == default
                        || best.w != requestedWidth
                        || best.h != requestedHeight
                        || Math.Abs(best.fps - requestedFps) >= 1.0
                        || !PixelFormatsEquivalent(best.subtype, preferredPixelFormat)))
                {
                    string availableText = best == default
                        ? "none"
                        : $"{best.subtype} {best.w}x{best.h}@{best.fps:F1}";
                    Helpers.Logger.Log("Capture",
                        $"MF: required exact native mode is unavailable: " +
                        $"requested={preferredPixelFormat} {requestedWidth}x{requestedHeight}@{requestedFps:F1}, " +
                        $"best={availableText}");
                    return false;
                }

                // When setFormat is false, the reader's media type is never changed, and the
                // current type is only read back below.
                if (setFormat && best != default)
                {
                    Helpers.Logger.Log("Capture", $"MF: Selected native [{best.index}]: " +
                        $"{best.w}x{best.h} @ {best.fps:F1}fps ({best.subtype})");

                    // Request RGB32 output from the Source Reader for the selected native mode.
                    bool appliedRgb32 = false;
                    // Forced mode first pins the device to the chosen native mode through
                    // IMFSourceReaderEx, which is the interface that exposes SetNativeMediaType.
                    // Any failure here rejects the backend instead of letting the reader pick
                    // another mode.
                    if (forcePreferredNativeMode
                        && !string.IsNullOrWhiteSpace(preferredPixelFormat)
                        && PixelFormatsEquivalent(best.subtype, preferredPixelFormat))
                    {
                        // Explicit profiles must keep the selected device mode.
                        try
                        {
                            // The native type is fetched again by its stored index, because the
                            // instances from enumeration were disposed as the loop went on.
                            using var nativeType = _mfReader.GetNativeMediaType(
                                Vortice.MediaFoundation.SourceReaderIndex.FirstVideoStream, best.index);
                            using var readerEx = ((SharpGen.Runtime.ComObject)_mfReader)
                                .QueryInterface<Vortice.MediaFoundation.IMFSourceReaderEx>();
                            // The flags returned by SetNativeMediaType are only logged, in hex,
                            // and do not affect the outcome.
                            readerEx.SetNativeMediaType(
                                (int)Vortice.MediaFoundation.SourceReaderIndex.FirstVideoStream,
                                nativeType,
                                out int nativeFlags);
                            Helpers.Logger.Log("Capture",
                                $"MF: Set exact device-native mode {best.w}x{best.h}@{best.fps:F1} " +
                                $"({best.subtype}), flags=0x{nativeFlags:X}");

                        }
                        catch (Exception exactNativeEx)
                        {
                            Helpers.Logger.Log("Capture",
                                $"MF: exact device-native mode failed; rejecting this backend: " +
                                exactNativeEx.Message);
                            return false;
                        }
                    }
                    try
                    {
                        // This branch runs in both forced and unforced modes. In forced mode the
                        // native mode has already been pinned above.
                        using var nativeType = _mfReader.GetNativeMediaType(
                            Vortice.MediaFoundation.SourceReaderIndex.FirstVideoStream, best.index);

                        // Create output type: RGB32
                        using var outputType = Vortice.MediaFoundation.MediaFactory.MFCreateMediaType();
                        // The output type is built from scratch with only major type and subtype,
                        // then up to four attributes are copied from the native type. Each copy
                        // swallows its own failure, so an attribute the native type lacks is
                        // simply left unset.
                        outputType.Set(MF_MT_MAJOR_TYPE, MFMediaType_Video);
                        outputType.Set(MF_MT_SUBTYPE, MFVideoFormat_RGB32);

                        // Copy frame size, rate, interlace mode and aspect ratio from the native type
                        try { outputType.Set(Vortice.MediaFoundation.MediaTypeAttributeKeys.FrameSize,
                            nativeType.GetUInt64(Vortice.MediaFoundation.MediaTypeAttributeKeys.FrameSize)); } catch { }
                        try { outputType.Set(Vortice.MediaFoundation.MediaTypeAttributeKeys.FrameRate,
                            nativeType.GetUInt64(Vortice.MediaFoundation.MediaTypeAttributeKeys.FrameRate)); } catch { }
                        try { outputType.Set(Vortice.MediaFoundation.MediaTypeAttributeKeys.InterlaceMode,
                            nativeType.GetUInt32(Vortice.MediaFoundation.MediaTypeAttributeKeys.InterlaceMode)); } catch { }
                        try { outputType.Set(Vortice.MediaFoundation.MediaTypeAttributeKeys.PixelAspectRatio,
                            nativeType.GetUInt64(Vortice.MediaFoundation.MediaTypeAttributeKeys.PixelAspectRatio)); } catch { }

                        // If the reader cannot produce RGB32 from this native type, this throws
                        // and appliedRgb32 stays false.
                        _mfReader.SetCurrentMediaType(
                            Vortice.MediaFoundation.SourceReaderIndex.FirstVideoStream, outputType);
                        appliedRgb32 = true;
                        Helpers.Logger.Log("Capture", $"MF: ✓ GPU format conversion active ({best.subtype} → RGB32)");
                    }
                    catch (Exception ex)
                    {
                        Helpers.Logger.Log("Capture", $"MF: RGB32 output request failed (CPU fallback): {ex.Message}");
                    }

                    if (!appliedRgb32)
                    {
                        // In forced mode a missing RGB32 output is final, and the native-subtype
                        // fallback below is not tried.
                        if (forcePreferredNativeMode)
                        {
                            Helpers.Logger.Log("Capture",
                                "MF: exact MJPG input has no RGB32 decoder output; rejecting this backend");
                            return false;
                        }

                        // If RGB32 output failed, try native type via Source Reader fallback
                        try
                        {
                            // Without RGB32, the reader is set to emit the native subtype
                            // unchanged, so ProcessMFSample converts on the CPU. If this also
                            // fails, the failure is only logged, and the readback below records
                            // whatever type the reader kept.
                            using var nativeType = _mfReader.GetNativeMediaType(
                                Vortice.MediaFoundation.SourceReaderIndex.FirstVideoStream, best.index);
                            _mfReader.SetCurrentMediaType(
                                Vortice.MediaFoundation.SourceReaderIndex.FirstVideoStream, nativeType);
                            Helpers.Logger.Log("Capture", $"MF: Fallback to native type (CPU conversion)");
                        }
                        catch (Exception fex)
                        {
                            Helpers.Logger.Log("Capture", $"MF: Native type fallback also failed: {fex.Message}");
                        }
                    }

                    if (forcePreferredNativeMode)
                    {
                        // A explicit selected mode is mandatory. If Source
                        // Reader silently keeps another native mode, reject
                        // this backend so the runtime ladder can try another.
                        try
                        {
                            // Index -1 asks for the device's current native type rather than a
                            // listed one. This checks what the device actually runs, not the
                            // decoder's RGB32 output.
                            using var actualType = _mfReader.GetNativeMediaType(
                                Vortice.MediaFoundation.SourceReaderIndex.FirstVideoStream,
                                -1);
                            var (actualW, actualH) = GetMFFrameSize(actualType);
                            double actualFps = GetMFFrameRate(actualType);
                            string actualFormat = GetMFSubtype(actualType);
                            // Uses the same tolerance as selection: subtype must be equivalent,
                            // size exact, and fps within 1.0. For example, 59.94 passes for a 60
                            // request, but 30 does not.
                            if (!PixelFormatsEquivalent(actualFormat, preferredPixelFormat)
                                || actualW != requestedWidth
                                || actualH != requestedHeight
                                || Math.Abs(actualFps - requestedFps) >= 1.0)
                            {
                                Helpers.Logger.Log("Capture",
                                    $"MF: exact native readback mismatch: " +
                                    $"requested={preferredPixelFormat} {requestedWidth}x{requestedHeight}@{requestedFps:F1}, " +
                                    $"actual={actualFormat} {actualW}x{actualH}@{actualFps:F1}");
                                return false;
                            }
                            Helpers.Logger.Log("Capture",
                                $"MF: ✓ exact native readback {actualFormat} {actualW}x{actualH}@{actualFps:F1}");
                        }
                        catch (Exception readbackEx)
                        {
                            Helpers.Logger.Log("Capture",
                                $"MF: exact native readback failed; rejecting this backend: " +
                                readbackEx.Message);
                            return false;
                        }
                    }
                }
                else if (best != default)
                {
                    // Here a mode was found but setFormat is false, so the reader keeps its
                    // current type and only the readback runs.
                    Helpers.Logger.Log("Capture", $"MF: Using device default (skipping SetCurrentMediaType for safety)");
                }

                // Resetting first means a missing stride attribute leaves 0, never a value from an
                // earlier configuration. ProcessRGB32Buffer reads 0 as "derive stride from buffer
                // length".
                _mfStride = 0;
                try
                {
                    using var actualType = _mfReader.GetCurrentMediaType(
                        Vortice.MediaFoundation.SourceReaderIndex.FirstVideoStream);
                    var (aw, ah) = GetMFFrameSize(actualType);
                    double af = GetMFFrameRate(actualType);
                    string actualSub = GetMFSubtype(actualType);

                    // Only positive readback values overwrite the current properties. A zero size
                    // or rate keeps the previous values, and those values also feed
                    // InferColorSpace.
                    if (aw > 0) CurrentWidth = aw;
                    if (ah > 0) CurrentHeight = ah;
                    if (af > 0) CurrentFps = af;
                    // PixelFormat is the reader's output subtype, which is RGB32 after a
                    // successful conversion request, and ProcessMFSample chooses its converter
                    // from this string.
                    PixelFormat = actualSub;
                    ColorSpace = InferColorSpace(actualSub, CurrentWidth, CurrentHeight);

                    // Read stride attribute (needed for YUY2/NV12 and for RGB32 flip)
                    try
                    {
                        uint stride = actualType.GetUInt32(MF_MT_DEFAULT_STRIDE);
                        // MF_MT_DEFAULT_STRIDE is a signed 32-bit value stored as UINT32.
                        // Casting to int keeps the sign, so 0xFFFFF100 becomes -3840: a
                        // bottom-up RGB32 image 960 pixels wide.
                        _mfStride = unchecked((int)stride);
                    }
                    catch { _mfStride = 0; }

                    Helpers.Logger.Log("Capture", $"MF: Active output: {CurrentWidth}x{CurrentHeight} @ {CurrentFps:F1}fps ({PixelFormat}), stride={_mfStride}");
                }
                catch (Exception ex)
                {
                    Helpers.Logger.Log("Capture", $"MF: GetCurrentMediaType failed: {ex.Message}");
                    // In forced mode an unreadable current type means the exact mode was never
                    // confirmed, so the backend is rejected.
                    if (forcePreferredNativeMode)
                    {
                        // Requested mode was never confirmed and the actual mode is unreadable.
                        return false;
                    }
                    // Without a readable current type, the selected native mode is assumed to be
                    // active. If none was selected, PixelFormat stays "Native" and ProcessMFSample
                    // guesses the format from buffer size.
                    PixelFormat = "Native";
                    if (best != default)
                    {
                        CurrentWidth = best.w;
                        CurrentHeight = best.h;
                        CurrentFps = best.fps;
                        PixelFormat = best.subtype;
                    }
                }

                // Success here means configuration ran to the end, not that RGB32 or any chosen
                // mode is active.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception not caught by an inner handler, such as one from the first fetch
                // during enumeration, is logged as an error and turned into false.
                Helpers.Logger.Error("Capture", ex, "MF output configuration");
                return false;
            }
        }

        /// <summary>
        /// Treats the MJPG and MJPEG spellings as the same Motion JPEG subtype, ignoring case.
        /// </summary>
        private static bool IsMjpegSubtype(string? subtype) =>
            string.Equals(subtype, "MJPG", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(subtype, "MJPEG", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Equal ignoring case, or both spellings of MJPEG. Examples: "nv12" equals "NV12", and
        /// "MJPG" equals "mjpeg". Two nulls also compare equal, because string.Equals returns true
        /// for them.
        /// </summary>
        private static bool PixelFormatsEquivalent(string? left, string? right) =>
            string.Equals(left, right, StringComparison.OrdinalIgnoreCase) ||
            (IsMjpegSubtype(left) && IsMjpegSubtype(right));

        /// <summary>
        /// Makes up to three synchronous reads on the configured reader. It succeeds as soon as
        /// processing a sample leaves _hasReceivedFrame set. EndOfStream or the Error flag fails at
        /// once. A StreamTick, a null sample, or a processed sample that produced no frame each use
        /// up one of the three attempts.
        /// </summary>
        private bool ReadTestFrame(CaptureSessionSnapshot captureSession)
        {
            if (_mfReader == null) return false;
            try
            {
                // Try up to 3 times — device may need a moment after start
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    // This shares _mfReader with the rest of the class, so it is expected to run
                    // before the reading loop starts on the same reader.
                    var sample = _mfReader.ReadSample(
                        Vortice.MediaFoundation.SourceReaderIndex.FirstVideoStream,
                        Vortice.MediaFoundation.SourceReaderControlFlag.None,
                        out int streamIndex, out var flags, out long timestamp);

                    if ((flags & Vortice.MediaFoundation.SourceReaderFlag.EndOfStream) != 0)
                    {
                        Helpers.Logger.Log("Capture", "MF: Test read got EndOfStream");
                        return false;
                    }
                    if ((flags & Vortice.MediaFoundation.SourceReaderFlag.Error) != 0)
                    {
                        Helpers.Logger.Log("Capture", "MF: Test read got Error flag");
                        return false;
                    }
                    // StreamTick is not fatal; retry.
                    if ((flags & Vortice.MediaFoundation.SourceReaderFlag.StreamTick) != 0)
                    {
                        Helpers.Logger.Log("Capture", $"MF: Test read got StreamTick (attempt {attempt + 1}), retrying...");
                        continue;
                    }
                    if (sample == null)
                    {
                        Helpers.Logger.Log("Capture", $"MF: Test read got null sample (attempt {attempt + 1}), retrying...");
                        continue;
                    }

                    // The sample goes through the same path as live frames, so a sample that the
                    // converters cannot handle counts as a failed attempt.
                    ProcessMFSample(sample, captureSession);
                    sample.Dispose();
                    if (_hasReceivedFrame)
                    {
                        Helpers.Logger.Log("Capture", $"MF: ★ Test frame OK on attempt {attempt + 1}");
                        return true;
                    }
                }
                // Reaching this point means three attempts produced no frame without hitting an
                // end-of-stream or error flag.
                Helpers.Logger.Log("Capture", "MF: Test frame failed after 3 attempts");
                return false;
            }
            catch (Exception ex)
            {
                // HRESULTs that the classifier marks as recoverable probe failures are logged
                // plainly so the caller can fall back. Any other failure is logged as an error and
                // reported to Sentry, and a Sentry failure is swallowed.
                if (CaptureFailureClassifier.IsRecoverableMfProbeFailure(ex.HResult))
                {
                    Helpers.Logger.Log("Capture", $"MF: Hardware MFT could not start (0x{ex.HResult:X8}); falling back");
                }
                else
                {
                    Helpers.Logger.Error("Capture", ex, "MF test frame");
                    try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                }
                return false;
            }
        }

        /// <summary>
        /// Uses the reader and generation passed in, not the current fields, and keeps going only
        /// while IsCurrentMFVideoSession confirms that pair. A newer session or a swapped reader
        /// ends this loop quietly. Only a device error seen while still current is raised through
        /// DeviceError.
        /// </summary>
        private void MFReadingLoop(
            Vortice.MediaFoundation.IMFSourceReader reader,
            long sessionGeneration,
            CaptureSessionSnapshot captureSession)
        {
            Helpers.Logger.Log("Capture", $"MF: Reading loop started generation={sessionGeneration} " +
                $"identity='{captureSession.DeviceIdentity}'");
            // consecutiveErrors is shared by error flags and thrown exceptions, and only a real
            // sample resets it. So 20 error flags followed by 11 exceptions also stop the loop.
            int consecutiveErrors = 0;
            int totalFrames = 0;
            bool deviceError = false;
            while (IsCurrentMFVideoSession(sessionGeneration, reader))
            {
                try
                {
                    // Each pass makes one synchronous read, so a stop request is noticed only
                    // after the read returns.
                    var sample = reader.ReadSample(
                        Vortice.MediaFoundation.SourceReaderIndex.FirstVideoStream,
                        Vortice.MediaFoundation.SourceReaderControlFlag.None,
                        out int streamIdx, out var flags, out long ts);

                    // Explicit Stop/teardown is authoritative. Dispose any
                    // sample eagerly before leaving the loop.
                    if (!IsCurrentMFVideoSession(sessionGeneration, reader))
                    {
                        // The session is checked again after the read because teardown may have
                        // happened while the read was waiting, and a sample from a stale session
                        // must not be processed.
                        sample?.Dispose();
                        break;
                    }

                    // EndOfStream check
                    if ((flags & Vortice.MediaFoundation.SourceReaderFlag.EndOfStream) != 0)
                    {
                        // End of stream is treated as a device failure at once, with no retry.
                        Helpers.Logger.Log("Capture", "MF: EndOfStream — device disconnected?");
                        deviceError = true;
                        break;
                    }

                    // Error flag — could be transient at the very start
                    if ((flags & Vortice.MediaFoundation.SourceReaderFlag.Error) != 0)
                    {
                        consecutiveErrors++;
                        Helpers.Logger.Log("Capture", $"MF: Error flag (consecutive: {consecutiveErrors})");
                        // The loop stops on the 31st consecutive error, since the test is greater
                        // than 30. At 10 ms apart, that is roughly a third of a second of error
                        // flags.
                        if (consecutiveErrors > 30)
                        {
                            Helpers.Logger.Log("Capture", "MF: Too many consecutive errors — stopping");
                            deviceError = true;
                            break;
                        }
                        Thread.Sleep(10);
                        continue;
                    }

                    // Keep reading through non-frame notifications without sleeping.
                    if (((flags & Vortice.MediaFoundation.SourceReaderFlag.StreamTick) != 0) || sample == null)
                    {
                        continue;
                    }

                    // We got a real sample — reset error counter
                    consecutiveErrors = 0;
                    // totalFrames counts only samples that reached processing, and the later
                    // transient-error rule uses it.
                    totalFrames++;

                    // Process the sample
                    ProcessMFSample(sample, captureSession);
                    sample.Dispose();

                    // Diagnostic: log frame interval every ~30s at 60fps
                    long now = Stopwatch.GetTimestamp();
                    // Logs every 1800 frames, about 30 s at 60 fps. The logged interval is only
                    // the gap between the last two frames, not an average. Example: a tick
                    // difference of 166,667 at a 10 MHz Stopwatch.Frequency logs 16.7 ms.
                    if (_perfLastFrameTicks > 0 && totalFrames % 1800 == 0)
                    {
                        double intervalMs = (now - _perfLastFrameTicks) * 1000.0 / Stopwatch.Frequency;
                        Helpers.Logger.Log("Perf", $"MF: frame#{totalFrames} interval={intervalMs:F1}ms " +
                            $"(expect {1000.0/CurrentFps:F1}ms) fps={MeasuredFps:F1}");
                    }
                    // _perfLastFrameTicks is a field, not a local, so its value carries over
                    // between calls.
                    _perfLastFrameTicks = now;
                }
                catch (ObjectDisposedException)
                {
                    // The reader was disposed during teardown; stop the loop.
                    break;
                }
                catch (Exception ex)
                {
                    // An exception after the session stopped being current is part of teardown, so
                    // the loop exits without counting it or flagging a device error.
                    if (!IsCurrentMFVideoSession(sessionGeneration, reader))
                    {
                        break;
                    }

                    consecutiveErrors++;
                    Helpers.Logger.Log("Capture", $"MF: ReadSample error #{consecutiveErrors}: {ex.Message}");
                    if (consecutiveErrors > 30)
                    {
                        Helpers.Logger.Log("Capture", "MF: Too many errors — stopping loop");
                        deviceError = true;
                        break;
                    }
                    // Thrown read errors back off for 50 ms, longer than the 10 ms used after an
                    // error flag.
                    Thread.Sleep(50);
                }
            }
            // Computed once after the loop so the log and the notification decision agree.
            bool current = IsCurrentMFVideoSession(sessionGeneration, reader);
            Helpers.Logger.Log("Capture", $"MF: Reading loop ended generation={sessionGeneration} " +
                $"totalFrames={totalFrames} current={current} " +
                $"deviceError={deviceError}");

            // Notify UI only for a device error in the current session.
            if (deviceError && current)
            {
                // A recording session that already delivered frames makes the error likely transient.
                if (_recordingMediaCapture != null && totalFrames > 10)
                {
                    // Past 10 delivered frames with a recording MediaCapture present, the error is
                    // dropped without raising DeviceError.
                    Helpers.Logger.Log("Capture",
                        "MF: Loop exited but recordingMC exists — likely transient. Suppressing DeviceError.");
                    return;
                }
                Helpers.Logger.Log("Capture", "MF: Device error detected — notifying ViewModel");
                // The event carries the generation and device identity of the session that failed.
                DeviceError?.Invoke(this, new CaptureDeviceErrorEventArgs(
                    sessionGeneration,
                    captureSession.DeviceIdentity));
            }
        }

        /// <summary>
        /// Holds _previewLock for the whole sample, including the optional raw copy and the
        /// conversion. Any exception is caught here and logged only when no stop has been
        /// requested, so the caller never sees it.
        /// </summary>
        private void ProcessMFSample(Vortice.MediaFoundation.IMFSample sample, CaptureSessionSnapshot captureSession)
        {
            lock (_previewLock)
            {
                try
                {
                    // The contiguous buffer stays locked until the finally below, so dataPtr is
                    // valid only inside this try.
                    using var buffer = sample.ConvertToContiguousBuffer();
                    buffer.Lock(out nint dataPtr, out int maxLength, out int currentLength);
                    try
                    {
                        // Dimensions come from the last configuration. If they are zero or
                        // negative, every frame is skipped until configuration succeeds.
                        int w = CurrentWidth;
                        int h = CurrentHeight;
                        if (w <= 0 || h <= 0)
                        {
                            Helpers.Logger.Log("Capture", "MF: Invalid dimensions, skipping frame");
                            return;
                        }

                        // Recording borrows raw samples from the same reading loop when the
                        // stride and buffer length match the active format.
                        var rawQueue = _writeQueue;
                        // Raw recording accepts an unknown stride (0) or a positive stride equal
                        // to the packed row width: 2 bytes per pixel for YUY2, 1 for NV12 luma
                        // rows, and 4 otherwise. A 1920-wide YUY2 frame therefore needs stride
                        // 3840. A negative, bottom-up stride never qualifies.
                        bool strideOk = _mfStride == 0 ||
                            (_mfStride > 0 && _mfStride == w * (PixelFormat == "YUY2" ? 2 : PixelFormat == "NV12" ? 1 : 4));
                        // Example at 1920x1080: NV12 needs 3,110,400 bytes, YUY2 needs 4,147,200,
                        // and any other format is assumed to need 8,294,400.
                        int expectedBytes = PixelFormat == "YUY2" ? w * h * 2
                            : PixelFormat == "NV12" ? w * h * 3 / 2
                            : w * h * 4;
                        bool lengthFitsBuffer = currentLength >= expectedBytes;
                        // The raw copy happens only while the queue is open, the sample is
                        // non-empty, stride and length fit, and at least one recorder exists.
                        if (rawQueue is { IsAddingCompleted: false } &&
                            currentLength > 0 &&
                            strideOk &&
                            lengthFitsBuffer &&
                            (_sinkRecorder != null || _replayRecorder != null))
                        {
                            // Pooled arrays can be larger than requested, so the real length goes
                            // to CreateWriteItem. If the enqueue is refused, or the queue
                            // completes between the check and the add and throws
                            // InvalidOperationException, the array goes back to the pool here.
                            byte[] rawBuffer = ArrayPool<byte>.Shared.Rent(currentLength);
                            Marshal.Copy(dataPtr, rawBuffer, 0, currentLength);
                            try
                            {
                                if (!TryEnqueueWriteItem(rawQueue, CreateWriteItem(
                                        rawBuffer, currentLength, true, true)))
                                    ArrayPool<byte>.Shared.Return(rawBuffer);
                            }
                            catch (InvalidOperationException)
                            {
                                ArrayPool<byte>.Shared.Return(rawBuffer);
                            }
                        }

                        SoftwareBitmap? bmp = null;

                        // Format names are compared exactly and are case-sensitive, so only these
                        // spellings reach a named converter.
                        if (PixelFormat == "RGB32")
                        {
                            bmp = ProcessRGB32Buffer(dataPtr, currentLength, w, h);
                        }
                        else if (PixelFormat == "YUY2" || PixelFormat == "YUYV")
                        {
                            bmp = ConvertYUY2ToBgra(dataPtr, currentLength, w, h);
                        }
                        else if (PixelFormat == "NV12")
                        {
                            bmp = ConvertNV12ToBgraFast(dataPtr, currentLength, w, h);
                        }
                        else
                        {
                            // PixelFormat was empty/wrong — auto-detect by buffer size
                            int rgb32Size = w * h * 4;
                            int yuy2Size = w * h * 2;
                            int nv12Size = w * h * 3 / 2;

                            // Sizes are tried from largest to smallest. Example at 640x480:
                            // 1,228,800 bytes or more is RGB32, 614,400 up to that is YUY2,
                            // 460,800 up to 614,400 is NV12, and anything smaller gives no bitmap.
                            if (currentLength >= rgb32Size)
                                bmp = ProcessRGB32Buffer(dataPtr, currentLength, w, h);
                            else if (currentLength >= yuy2Size && currentLength < rgb32Size)
                                bmp = ConvertYUY2ToBgra(dataPtr, currentLength, w, h);
                            else if (currentLength >= nv12Size)
                                bmp = ConvertNV12ToBgraFast(dataPtr, currentLength, w, h);

                            // _hasReceivedFrame limits this and the other first-frame logs to the
                            // time before a frame has arrived.
                            if (bmp is not null && !_hasReceivedFrame)
                            {
                                Helpers.Logger.Log("Capture", $"MF: Auto-detected format from buffer size {currentLength} ({w}x{h})");
                            }
                        }

                        if (bmp is not null)
                        {
                            if (!_hasReceivedFrame)
                            {
                                Helpers.Logger.Log("Capture", $"MF: First frame: format={PixelFormat}, " +
                                    $"bufLen={currentLength}, expected RGB32={w * h * 4}");
                            }
                            ProcessFrame(bmp, 0, captureSession);
                        }
                    }
                    finally
                    {
                        // Unlocking in finally also covers the early return for invalid
                        // dimensions.
                        buffer.Unlock();
                    }
                }
                catch (Exception ex)
                {
                    // Errors while stopping are expected — only log while running.
                    if (!_mfStopRequested)
                    {
                        Helpers.Logger.Log("Capture", $"MF: ProcessMFSample error: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Produces a tightly packed, top-down BGRA copy of the sample in _flipBuffer, then wraps
        /// it in a SoftwareBitmap. Returns null when the buffer is too short for the stride in use.
        /// </summary>
        private SoftwareBitmap? ProcessRGB32Buffer(nint dataPtr, int bufferLength, int w, int h)
        {
            // RGB32 = 4 bytes per pixel (BGRA). Use actual stride from MF.
            int bpp = 4;
            int dstStride = w * bpp;           // Our expected bytes per row
            int dstSize = dstStride * h;       // Total output bytes needed

            // Determine actual source stride
            int srcStride;
            bool isBottomUp;
            // A known stride decides both direction and row pitch. For example, -3840 means rows
            // are read 3840 bytes apart, starting from the last one.
            if (_mfStride != 0)
            {
                isBottomUp = _mfStride < 0;
                srcStride = Math.Abs(_mfStride);
            }
            else if (bufferLength == dstSize)
            {
                // No stride info, no padding: assume width×4 and top-down
                srcStride = dstStride;
                isBottomUp = false;
            }
            else if (bufferLength >= dstSize)
            {
                // Buffer has padding — compute stride from total buffer
                srcStride = bufferLength / h;
                isBottomUp = false;
            }
            else
            {
                if (!_hasReceivedFrame)
                {
                    Helpers.Logger.Log("Capture", $"MF: Buffer too small for RGB32: {bufferLength} < {dstSize} ({w}x{h}x4)");
                }
                return null;
            }

            // Validate buffer is large enough for the stride
            int requiredSrcLen = srcStride * h;
            // A stride from MF can exceed width×4, so the buffer must hold srcStride×h bytes
            // before any row is read.
            if (bufferLength < requiredSrcLen)
            {
                if (!_hasReceivedFrame)
                {
                    Helpers.Logger.Log("Capture", $"MF: Buffer {bufferLength} < srcStride*h ({srcStride}*{h}={requiredSrcLen})");
                }
                return null;
            }

            if (!_hasReceivedFrame)
            {
                Helpers.Logger.Log("Capture", $"MF: Frame stride: src={srcStride}, dst={dstStride}, bottomUp={isBottomUp}, buf={bufferLength}");
            }

            // Allocate/reuse flip buffer at output size
            if (_flipBuffer == null || _flipBuffer.Length != dstSize)
                _flipBuffer = new byte[dstSize];

            // Copy and flip rows at the correct source stride
            if (srcStride == dstStride && !isBottomUp)
            {
                // Fast path: contiguous, top-down — just copy
                Marshal.Copy(dataPtr, _flipBuffer, 0, dstSize);
            }
            else
            {
                // Row-by-row copy with stride handling + optional vertical flip
                for (int row = 0; row < h; row++)
                {
                    // For bottom-up images, output row 0 is taken from source row h-1, and only
                    // dstStride bytes of each row are copied, which drops the padding. Offsets
                    // always count from dataPtr, so the check above covers the last row read.
                    int srcRow = isBottomUp ? (h - 1 - row) : row;
                    int srcOffset = srcRow * srcStride;
                    int dstOffset = row * dstStride;
                    Marshal.Copy(IntPtr.Add(dataPtr, srcOffset), _flipBuffer, dstOffset, dstStride);
                }
            }

            // Create SoftwareBitmap — single copy (flipBuffer is reusable across frames,
            // but CopyFromBuffer makes an internal copy, so this is safe).
            var bmp = new SoftwareBitmap(
                BitmapPixelFormat.Bgra8,
                w, h,
                BitmapAlphaMode.Premultiplied);
            // Source alpha bytes are copied as they are, and the bitmap is marked Premultiplied.
            bmp.CopyFromBuffer(_flipBuffer.AsBuffer());
            return bmp;
        }

        /// <summary>
        /// Reads the frame as tightly packed rows of w×2 bytes and does not consult _mfStride.
        /// Returns null when the buffer is short or the conversion throws.
        /// </summary>
        private SoftwareBitmap? ConvertYUY2ToBgra(nint srcPtr, int bufferLength, int w, int h)
        {
            // YUY2 = 2 bytes per pixel pair: [Y0, U, Y1, V]
            int inputSize = w * h * 2;
            if (bufferLength < inputSize)
            {
                return null;
            }

            try
            {
                int outSize = w * h * 4; // BGRA8
                if (_flipBuffer == null || _flipBuffer.Length != outSize)
                    _flipBuffer = new byte[outSize];
                // _yuy2Buffer only grows, while _flipBuffer is reallocated whenever the output
                // size changes, and it is shared with the RGB32 path.
                if (_yuy2Buffer == null || _yuy2Buffer.Length < inputSize)
                    _yuy2Buffer = new byte[inputSize];

                // Single block copy into pre-allocated buffer
                Marshal.Copy(srcPtr, _yuy2Buffer, 0, inputSize);

                // Integer loop over contiguous arrays: four source bytes
                // produce eight output bytes (two BGRA pixels).
                int si = 0;
                int di = 0;

                // The bound guarantees four readable bytes per step. When w×h is odd, the final
                // two source bytes are left unconverted.
                while (si < inputSize - 3)
                {
                    // YUY2 packs 2 pixels per 4 bytes
                    byte y0 = _yuy2Buffer[si + 0];
                    int cb = _yuy2Buffer[si + 1] - 128;
                    byte y1 = _yuy2Buffer[si + 2];
                    int cr = _yuy2Buffer[si + 3] - 128;

                    // Fixed-point factors scaled by 256, about 1.402, 0.344, 0.714 and 1.772, with
                    // luma used without a 16 offset. Example: Y=100, U=128, V=178 gives rc=70,
                    // gc=35 and bc=0, so the pixel is B=100, G=65, R=170.
                    int rc = (cr * 359) >> 8;
                    int gc = (cb * 88 + cr * 183) >> 8;
                    int bc = (cb * 454) >> 8;

                    // Pixel 1
                    _flipBuffer[di] = (byte)Math.Clamp(y0 + bc, 0, 255);
                    _flipBuffer[di + 1] = (byte)Math.Clamp(y0 - gc, 0, 255);
                    _flipBuffer[di + 2] = (byte)Math.Clamp(y0 + rc, 0, 255);
                    // Output bytes are written in B, G, R, A order to match Bgra8, with alpha
                    // always 255.
                    _flipBuffer[di + 3] = 255;

                    // Pixel 2
                    _flipBuffer[di + 4] = (byte)Math.Clamp(y1 + bc, 0, 255);
                    _flipBuffer[di + 5] = (byte)Math.Clamp(y1 - gc, 0, 255);
                    _flipBuffer[di + 6] = (byte)Math.Clamp(y1 + rc, 0, 255);
                    _flipBuffer[di + 7] = 255;

                    // Four source bytes become two output pixels, so di moves twice as fast as si.
                    si += 4;
                    di += 8;
                }

                var bmp = new SoftwareBitmap(BitmapPixelFormat.Bgra8, w, h, BitmapAlphaMode.Premultiplied);
                bmp.CopyFromBuffer(_flipBuffer.AsBuffer());
                return bmp;
            }
            catch (Exception ex)
            {
                // As in the RGB32 path, failures are logged only before the first frame arrives,
                // so a repeating error does not flood the log.
                if (!_hasReceivedFrame)
                    Helpers.Logger.Log("Capture", "YUY2→BGRA failed: " + ex.Message);
                return null;
            }
        }

    }
}

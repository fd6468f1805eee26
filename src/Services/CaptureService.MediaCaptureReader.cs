/*
 * Opens a frame reader on the MediaCapture held in _mediaCapture, starts it, waits for the first
 * frame and then publishes the capture as started. FinalizeMCAsync sets the requested format and
 * picks a colour or video-record source. Under _mediaFrameReaderLifecycleGate it creates, binds
 * and starts readers, moving between output modes as MediaFrameReaderRecoveryPolicy chooses. The
 * session snapshot is rechecked after each await. A failed start or a thrown exception leads to
 * StopMediaCaptureAsync(true), and _hasReceivedFrame is the flag shared between the reader start
 * and the first-frame wait.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        #region MediaCapture frame reader
        /// <summary>
        /// Bgra8 asks the reader to convert to that subtype, while Native passes no subtype. The
        /// reader is then checked against the capture session before being returned, and any other
        /// enum value throws.
        /// </summary>
        private async Task<MediaFrameReader> CreateMCFrameReaderAsync(
            MediaCapture mediaCapture,
            MediaFrameSource videoSource,
            ManagedFrameReaderOutputMode outputMode,
            CaptureSessionSnapshot captureSession)
        {
            MediaFrameReader reader;
            switch (outputMode)
            {
                case ManagedFrameReaderOutputMode.Bgra8:
                    reader = await mediaCapture.CreateFrameReaderAsync(videoSource, MediaEncodingSubtypes.Bgra8);
                    break;
                case ManagedFrameReaderOutputMode.Native:
                    reader = await mediaCapture.CreateFrameReaderAsync(videoSource);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(outputMode), outputMode, null);
            }

            // The reader is wrapped with a disposal callback before the session check, so it
            // leaves this method only through Transfer once EnsureCaptureSessionCurrent has
            // passed.
            using (var pendingReader = new PendingCaptureResource<MediaFrameReader>(reader, r =>
            {
                // Errors from Dispose are swallowed so cleanup cannot replace the exception that
                // triggered it.
                try { r.Dispose(); } catch { }
            }))
            {
                // The check tag embeds the mode, so a Bgra8 reader is checked as
                // "media_capture_bgra8_reader".
                EnsureCaptureSessionCurrent(captureSession, $"media_capture_{outputMode.ToString().ToLowerInvariant()}_reader");
                Logger.Log("Capture", $"MC: FrameReader created with {outputMode} output");
                return pendingReader.Transfer();
            }
        }

        private async Task<bool> FinalizeMCAsync(
            int w,
            int h,
            double fps,
            string preferredPixelFormat,
            CaptureSessionSnapshot captureSession)
        {
            // Returns false when no MediaCapture is present, and true only after the first frame
            // arrives and the start is published.
            EnsureCaptureSessionCurrent(captureSession, "media_capture_finalize_entry");
            // A local copy keeps the rest of the method on one instance even if the field is
            // replaced meanwhile.
            var mediaCapture = _mediaCapture;
            if (mediaCapture == null)
                return false;

            try
            {
                // This is set only on StartAsync success and is read after the gate is released to
                // decide whether to stop capture.
                bool readerStarted = false;
                // The gate is held across format setup, reader creation, start and output retries,
                // but is released before the first-frame wait.
                await _mediaFrameReaderLifecycleGate.WaitAsync();
                try
                {
                    if (!await SetMCPreferredFormatAsync(w, h, fps, preferredPixelFormat, captureSession))
                    {
                        Logger.Log("Capture", $"MC: refusing fallback because exact requested format was not established " +
                            $"({w}x{h}@{fps:F2} pixel={preferredPixelFormat ?? "(auto)"})");
                        return false;
                    }
                    EnsureCaptureSessionCurrent(captureSession, "media_capture_format");

                    // A Color source is preferred, with any VideoRecord stream used as the second
                    // choice.
                    var videoSource = mediaCapture.FrameSources.Values.FirstOrDefault(s => s.Info.SourceKind == MediaFrameSourceKind.Color)
                        ?? mediaCapture.FrameSources.Values.FirstOrDefault(s => s.Info.MediaStreamType == MediaStreamType.VideoRecord);
                    if (videoSource == null)
                    {
                        Logger.Log("Capture", "MC: No video frame source found");
                        // The field is cleared only if it still holds this instance, so a capture
                        // stored there by someone else is left alone.
                        Interlocked.CompareExchange(ref _mediaCapture, null, mediaCapture);
                        mediaCapture.Dispose();
                        return false;
                    }

                    // Bgra8 is tried first, and the policy decides whether a failed creation or
                    // start moves to another mode.
                    var outputMode = ManagedFrameReaderOutputMode.Bgra8;
                    while (true)
                    {
                        MediaFrameReader createdReader;
                        try
                        {
                            createdReader = await CreateMCFrameReaderAsync(mediaCapture, videoSource, outputMode, captureSession);
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is rethrown unchanged so it is never classified as a
                            // creation failure or retried.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            EnsureCaptureSessionCurrent(captureSession, $"media_capture_{outputMode.ToString().ToLowerInvariant()}_reader_create_failed");
                            // The creation exception is classified, and the policy returns the
                            // next output mode or null when no retry applies.
                            var retryOutput = MediaFrameReaderRecoveryPolicy.SelectRetryOutput(
                                outputMode, MediaFrameReaderRecoveryPolicy.ClassifyCreationFailure(ex));
                            if (!retryOutput.HasValue)
                            {
                                Logger.Log("Capture", $"MC: {outputMode} FrameReader create failed with no retry: {ex.Message}");
                                // The exception is thrown inside the gate, and the finally and the
                                // outer catch then stop capture.
                                throw new ManagedUhdStartException(
                                    "managed_uhd_backend_exception",
                                    false,
                                    $"The {outputMode} MediaFrameReader could not be created.",
                                    ex);
                            }
                            Logger.Log("Capture", $"MC: {outputMode} FrameReader create failed ({ex.Message}); " +
                                $"retrying {retryOutput.Value} output in the same capture session");
                            outputMode = retryOutput.Value;
                            continue;
                        }

                        using (var pendingReader = new PendingCaptureResource<MediaFrameReader>(createdReader, r =>
                        {
                            try { r.Dispose(); } catch { }
                        }))
                        {
                            var frameReader = pendingReader.Resource;
                            var handler = CreateMCFrameArrivedHandler(frameReader, captureSession);
                            // Attaching the handler happens through TryBind with this session and
                            // reader, and a rejected bind cancels the start.
                            if (!_mediaFramePublicationGate.TryBind(captureSession, frameReader,
                                    () => AttachMCFrameReader(frameReader, handler, captureSession)))
                            {
                                throw new OperationCanceledException(
                                    $"capture_session_generation_{captureSession.Generation}_media_capture_reader_bind_rejected");
                            }
                            // After a successful bind, ownership of the reader passes on, so the
                            // wrapper no longer owns it.
                            pendingReader.Transfer();
                            // The flag is cleared before StartAsync so the first-frame wait below
                            // reacts only to frames after this start.
                            _hasReceivedFrame = false;

                            var startStatus = await frameReader.StartAsync();
                            EnsureCaptureSessionCurrent(captureSession, "media_capture_reader_start");
                            if (startStatus == MediaFrameReaderStartStatus.Success)
                            {
                                readerStarted = true;
                                break;
                            }

                            // Only OutputFormatNotSupported is told apart, and every other
                            // non-success status counts as Other.
                            var startFailure = startStatus == MediaFrameReaderStartStatus.OutputFormatNotSupported
                                ? ManagedFrameReaderStartFailure.OutputFormatNotSupported
                                : ManagedFrameReaderStartFailure.Other;
                            var retryOutput = MediaFrameReaderRecoveryPolicy.SelectRetryOutput(outputMode, startFailure);
                            if (retryOutput.HasValue)
                            {
                                Logger.Log("Capture", $"MC: {outputMode} FrameReader start failed: {startStatus}; " +
                                    $"retrying {retryOutput.Value} output in the same capture session");
                                // The reader must be released and unbound before another mode is
                                // tried, and a false result is treated as lost ownership and
                                // cancels.
                                if (!await ReleaseMCFrameReaderAsync(frameReader, handler, $"start-{startStatus}"))
                                {
                                    throw new OperationCanceledException(
                                        $"capture_session_generation_{captureSession.Generation}_media_capture_reader_release_lost_ownership");
                                }
                                EnsureCaptureSessionCurrent(captureSession, "media_capture_reader_released_for_output_retry");
                                outputMode = retryOutput.Value;
                                continue;
                            }

                            Logger.Log("Capture", $"MC: {outputMode} FrameReader start failed: {startStatus}");
                            if (startStatus == MediaFrameReaderStartStatus.OutputFormatNotSupported)
                            {
                                // This path is reached only when the policy offers no retry for an
                                // unsupported output.
                                throw new ManagedUhdStartException(
                                    "reader_output_not_supported",
                                    false,
                                    $"The {outputMode} MediaFrameReader output is not supported by this driver.");
                            }
                            // For other failed statuses, leaving the loop with readerStarted false
                            // stops capture and returns false.
                            break;
                        }
                    }
                }
                finally
                {
                    _mediaFrameReaderLifecycleGate.Release();
                }

                if (!readerStarted)
                {
                    await StopMediaCaptureAsync(true);
                    return false;
                }

                // Each poll waits 100 ms, so a count of 30 gives up after about 3000 ms, which is
                // the figure logged below.
                int pollCount = MediaFrameReaderRecoveryPolicy.FirstFramePollCount(w, h);
                // The loop ends early as soon as _hasReceivedFrame becomes true, and the session
                // is rechecked after every delay.
                for (int i = 0; i < pollCount && !_hasReceivedFrame; i++)
                {
                    await Task.Delay(100);
                    EnsureCaptureSessionCurrent(captureSession, "media_capture_first_frame_wait");
                }

                if (!_hasReceivedFrame)
                {
                    Logger.Log("Capture", $"MC: No frames received in {pollCount * 100}ms");
                    await StopMediaCaptureAsync(true);
                    return false;
                }

                // CurrentWidth and CurrentHeight are compared with the request once a frame has
                // arrived.
                if (CurrentWidth != w || CurrentHeight != h)
                {
                    Logger.Log("Capture", $"MC: delivered {CurrentWidth}x{CurrentHeight} (requested {w}x{h})");
                    // Only requests above 1920x1080 on both axes are rejected on mismatch. For
                    // example, 3840x2160 delivered as 1920x1080 fails, while a mismatched
                    // 1920x1080 request is only logged and continues.
                    if (w > 1920 && h > 1080)
                    {
                        Logger.Log("Capture", "MC: UHD request rejected because actual frame size is not exact; disposing the bounded recovery session and letting 4K flow roll back cleanly");
                        try
                        {
                            await StopMediaCaptureAsync(true);
                            EnsureCaptureSessionCurrent(captureSession, "media_capture_uhd_cleanup");
                        }
                        catch (NativeRestartRequiredException)
                        {
                            // A native restart request propagates, and other cleanup errors are
                            // logged while the method still returns false.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("Capture", "MC: UHD mismatch cleanup warning: " + ex.Message);
                        }
                        _hasReceivedFrame = false;
                        return false;
                    }
                }

                // The owner-domain check runs before publication, and TryPublishCaptureStart runs
                // CommitMediaCaptureStart for this session, with a rejection turned into
                // cancellation.
                _mediaCaptureOwnerDomain.ThrowIfPoisoned();
                if (!TryPublishCaptureStart(captureSession, () => CommitMediaCaptureStart(captureSession)))
                {
                    throw new OperationCanceledException(
                        $"capture_session_generation_{captureSession.Generation}_media_capture_publish_rejected");
                }
                return true;
            }
            catch (Exception)
            {
                // Every exception, including those rethrown above, stops capture before it
                // propagates to the caller.
                await StopMediaCaptureAsync(true);
                throw;
            }
        }
        #endregion
    }
}

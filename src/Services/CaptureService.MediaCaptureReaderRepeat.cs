/*
 * Starts a MediaCapture frame-reader pipeline for one capture session. It sets the requested
 * format, picks a video frame source, creates and starts a MediaFrameReader with output-mode
 * fallback, waits for the first frame, checks the delivered size and publishes the start. Readers
 * are wrapped in PendingCaptureResource so a reader is disposed unless Transfer runs before the
 * wrapper's finally. Format setup and reader creation/start run under
 * _mediaFrameReaderLifecycleGate, and the gate is released before the first-frame wait. After most
 * awaits, EnsureCaptureSessionCurrent is checked against the session snapshot, and any exception
 * stops MediaCapture before it is rethrown.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// Builds a reader for one output mode: Bgra8 passes the Bgra8 subtype, Native lets the
        /// driver choose, and any other value throws ArgumentOutOfRangeException before a reader
        /// exists. The finally always disposes the wrapper, but Transfer is called first only when
        /// the session check passes, so a reader created after Stop ends here.
        /// </summary>
        private async Task<MediaFrameReader> CreateMCFrameReaderAsync(
            MediaCapture mediaCapture,
            MediaFrameSource videoSource,
            ManagedFrameReaderOutputMode outputMode,
            CaptureSessionSnapshot captureSession)
        {
            var resource = new PendingCaptureResource<MediaFrameReader>(
                outputMode switch
                {
                    ManagedFrameReaderOutputMode.Bgra8 => await mediaCapture.CreateFrameReaderAsync(
                        videoSource,
                        Windows.Media.MediaProperties.MediaEncodingSubtypes.Bgra8),
                    ManagedFrameReaderOutputMode.Native => await mediaCapture.CreateFrameReaderAsync(videoSource),
                    _ => throw new ArgumentOutOfRangeException(nameof(outputMode), outputMode, null),
                },
                reader =>
                {
                    // Disposal errors are swallowed so a failing Dispose cannot replace the
                    // exception raised by the session check.
                    try { reader.Dispose(); }
                    catch { }
                });
            try
            {
                // CreateFrameReaderAsync is a true cancellation boundary.
                // If Stop ended before it returned, the reader is disposed
                // here and MediaCapture is never retained as an owner.
                EnsureCaptureSessionCurrent(
                    captureSession,
                    $"media_capture_{outputMode.ToString().ToLowerInvariant()}_reader");
                Logger.Log("Capture", $"MC: FrameReader created with {outputMode} output");
                return resource.Transfer();
            }
            finally
            {
                resource.Dispose();
            }
        }

        /// <summary>
        /// Returns true only when a reader has started, delivered a first frame, passed the UHD
        /// size check and been published. It returns false for a missing MediaCapture, an
        /// unestablished format, no video source, an unstarted reader, no first frame, or a UHD
        /// size mismatch.
        /// </summary>
        private async Task<bool> FinalizeMCAsync(
            int w,
            int h,
            double fps,
            string? preferredPixelFormat,
            CaptureSessionSnapshot captureSession)
        {
            EnsureCaptureSessionCurrent(captureSession, "media_capture_finalize_entry");
            // The field is read once so the CompareExchange below clears it only if it still holds
            // this same instance.
            var mediaCapture = _mediaCapture;
            if (mediaCapture is null)
                return false;

            try
            {
                // Set only after StartAsync reports Success. It is read after the gate is released
                // to choose between stopping and waiting for frames.
                var ownsReaderLifecycle = false;
                // Acquired outside the inner try, so the finally releases the gate only when it
                // was actually taken.
                await _mediaFrameReaderLifecycleGate.WaitAsync();
                try
                {
                    // Request the resolution/format before creating the frame reader.
                    if (!await SetMCPreferredFormatAsync(w, h, fps, preferredPixelFormat, captureSession))
                    {
                        Logger.Log("Capture", $"MC: refusing fallback because exact requested format was not established " +
                                              $"({w}x{h}@{fps:F2} pixel={preferredPixelFormat ?? "(auto)"})");
                        // This return leaves the method directly, so unlike the reader-start
                        // failure path it does not reach StopMediaCaptureAsync.
                        return false;
                    }

                    EnsureCaptureSessionCurrent(captureSession, "media_capture_format");
                    // A Color source is preferred, and a VideoRecord stream is used only when no
                    // Color source exists.
                    var videoSource = mediaCapture.FrameSources.Values.FirstOrDefault(
                                          s => s.Info.SourceKind == MediaFrameSourceKind.Color) ??
                                      mediaCapture.FrameSources.Values.FirstOrDefault(
                                          s => s.Info.MediaStreamType == Windows.Media.Capture.MediaStreamType.VideoRecord);
                    if (videoSource is null)
                    {
                        Logger.Log("Capture", "MC: No video frame source found");
                        // The field is cleared only if it still refers to this instance, so a
                        // MediaCapture stored later is left in place.
                        Interlocked.CompareExchange(ref _mediaCapture, null, mediaCapture);
                        mediaCapture.Dispose();
                        return false;
                    }

                    // A Bgra8 reader is attempted first; the recovery policy
                    // chooses any other output to retry with.
                    var outputMode = ManagedFrameReaderOutputMode.Bgra8;
                    // Leaves by break on a successful start or a non-retryable non-format failure,
                    // by continue when the policy picks another output, or by throwing.
                    while (true)
                    {
                        MediaFrameReader frameReader;
                        try
                        {
                            frameReader = await CreateMCFrameReaderAsync(mediaCapture, videoSource, outputMode, captureSession);
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation propagates unchanged and is never classified as a
                            // driver rejection.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Creating a BGRA MediaFrameReader can throw directly
                            // rather than returning a failed start status.
                            // Treat both forms as the driver rejecting the selected
                            // output and fall back in the same MC session.
                            EnsureCaptureSessionCurrent(
                                captureSession,
                                $"media_capture_{outputMode.ToString().ToLowerInvariant()}_reader_create_failed");
                            // A null retry output ends the loop with ManagedUhdStartException
                            // carrying the original error and retryRequestedOutput false.
                            var failure = MediaFrameReaderRecoveryPolicy.ClassifyCreationFailure(ex);
                            var creationRetry = MediaFrameReaderRecoveryPolicy.SelectRetryOutput(
                                outputMode,
                                failure);
                            if (creationRetry is null)
                            {
                                Logger.Log("Capture", $"MC: {outputMode} FrameReader create failed with no retry: {ex.Message}");
                                throw new ManagedUhdStartException(
                                    "managed_uhd_backend_exception",
                                    retryRequestedOutput: false,
                                    $"The {outputMode} MediaFrameReader could not be created.",
                                    ex);
                            }

                            Logger.Log("Capture", $"MC: {outputMode} FrameReader create failed ({ex.Message}); " +
                                                   $"retrying {creationRetry.Value} output in the same capture session");
                            outputMode = creationRetry.Value;
                            continue;
                        }

                        // Until Transfer runs, a rejected bind throws and the finally disposes
                        // this reader.
                        var resource = new PendingCaptureResource<MediaFrameReader>(
                            frameReader,
                            reader =>
                            {
                                try { reader.Dispose(); }
                                catch { }
                            });
                        try
                        {
                            frameReader = resource.Resource;
                            TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs> handler =
                                CreateMCFrameArrivedHandler(frameReader, captureSession);
                            // The FrameArrived subscription runs only through the publication
                            // gate. A false result means the session refused this reader, which is
                            // turned into cancellation.
                            if (!_mediaFramePublicationGate.TryBind(
                                    captureSession,
                                    frameReader,
                                    () => frameReader.FrameArrived += handler))
                            {
                                throw new OperationCanceledException(
                                    $"capture_session_generation_{captureSession.Generation}_media_capture_reader_bind_rejected");
                            }

                            // From here on, start-failure paths either release the reader through
                            // ReleaseMCFrameReaderAsync or end in StopMediaCaptureAsync.
                            resource.Transfer();

                            // Cleared before StartAsync because the first-frame wait below reads
                            // this flag.
                            _hasReceivedFrame = false;
                            var startResult = await frameReader.StartAsync();
                            EnsureCaptureSessionCurrent(
                                captureSession,
                                "media_capture_reader_start");

                            if (startResult == MediaFrameReaderStartStatus.Success)
                            {
                                ownsReaderLifecycle = true;
                                break;
                            }

                            // OutputFormatNotSupported maps to FormatNotSupported, and every other
                            // non-success status maps to Other.
                            var startFailure = startResult == MediaFrameReaderStartStatus.OutputFormatNotSupported
                                ? ManagedFrameReaderStartFailure.FormatNotSupported
                                : ManagedFrameReaderStartFailure.Other;
                            var retryOutput = MediaFrameReaderRecoveryPolicy.SelectRetryOutput(
                                outputMode,
                                startFailure);
                            if (retryOutput is not null)
                            {
                                Logger.Log("Capture", $"MC: {outputMode} FrameReader start failed: {startResult}; " +
                                                       $"retrying {retryOutput.Value} output in the same capture session");
                                // A false result means ownership of the reader was lost during
                                // release, which is treated as cancellation instead of retrying.
                                if (!await ReleaseMCFrameReaderAsync(frameReader, handler, $"start-{startResult}"))
                                {
                                    throw new OperationCanceledException(
                                        $"capture_session_generation_{captureSession.Generation}_media_capture_reader_release_lost_ownership");
                                }

                                EnsureCaptureSessionCurrent(
                                    captureSession,
                                    "media_capture_reader_released_for_output_retry");
                                outputMode = retryOutput.Value;
                                continue;
                            }

                            Logger.Log("Capture", $"MC: {outputMode} FrameReader start failed: {startResult}");
                            // Without a retry, an unsupported format throws. Other statuses break
                            // with ownsReaderLifecycle false, which leads to StopMediaCaptureAsync
                            // and a false result.
                            if (startResult == MediaFrameReaderStartStatus.OutputFormatNotSupported)
                                throw new ManagedUhdStartException(
                                    "reader_output_not_supported",
                                    retryRequestedOutput: false,
                                    $"The {outputMode} MediaFrameReader output is not supported by this driver.");
                            break;
                        }
                        finally
                        {
                            resource.Dispose();
                        }
                    }

                    // Release the temporary frame source reference before waiting for frames.
                    videoSource = null!;
                }
                finally
                {
                    // Released before the first-frame wait, so polling never holds the lifecycle
                    // gate.
                    _mediaFrameReaderLifecycleGate.Release();
                }

                if (!ownsReaderLifecycle)
                {
                    await StopMediaCaptureAsync(true);
                    return false;
                }

                // Wait for first frame
                var pollCount = MediaFrameReaderRecoveryPolicy.FirstFramePollCount(w, h);
                for (var i = 0; i < pollCount && !_hasReceivedFrame; i++)
                {
                    await Task.Delay(100);
                    EnsureCaptureSessionCurrent(
                        captureSession,
                        "media_capture_first_frame_wait");
                }

                if (!_hasReceivedFrame)
                {
                    Logger.Log("Capture", $"MC: No frames received in {pollCount * 100}ms");
                    await StopMediaCaptureAsync(true);
                    return false;
                }

                // A size mismatch is always logged, but it is rejected only when both dimensions
                // exceed 1920x1080. A 3840x2160 request delivered at 1920x1080 is rolled back,
                // while a 1280x720 request delivered at 640x480 continues.
                if (CurrentWidth != w || CurrentHeight != h)
                {
                    Logger.Log("Capture", $"MC: delivered {CurrentWidth}x{CurrentHeight} (requested {w}x{h})");

                    // A UHD request whose delivered size is not exact is rolled
                    // back here, stopping this MediaCapture session.
                    if (w > 1920 && h > 1080)
                    {
                        Logger.Log("Capture",
                            "MC: UHD request rejected because actual frame size is not exact; " +
                            "disposing the bounded recovery session and letting 4K flow roll back cleanly");
                        try
                        {
                            await StopMediaCaptureAsync(true);
                            EnsureCaptureSessionCurrent(
                                captureSession,
                                "media_capture_uhd_cleanup");
                        }
                        catch (NativeRestartRequiredException)
                        {
                            // NativeRestartRequiredException escapes the cleanup and reaches the
                            // outer catch. Other cleanup errors are only logged, and the method
                            // still returns false.
                            throw;
                        }
                        catch (Exception cleanupError)
                        {
                            Logger.Log(
                                "Capture",
                                "MC: UHD mismatch cleanup warning: " + cleanupError.Message);
                        }
                        // Cleared so a later start does not see a frame from this rolled-back
                        // session.
                        _hasReceivedFrame = false;
                        return false;
                    }
                }

                // Checked just before publication so a poisoned owner domain throws, and the outer
                // catch stops capture.
                _mediaCaptureOwnerDomain.ThrowIfPoisoned();
                // Publication sets _videoFrameEvent only if the session accepts the start. A
                // rejection becomes cancellation and goes through the outer stop.
                if (!TryPublishCaptureStart(
                        captureSession,
                        () => _videoFrameEvent.Set()))
                {
                    throw new OperationCanceledException(
                        $"capture_session_generation_{captureSession.Generation}_media_capture_publish_rejected");
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including those raised while the gate was held, stops
                // MediaCapture. ExceptionDispatchInfo then rethrows the exception with its
                // original stack trace.
                await StopMediaCaptureAsync(true);
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
                return false; // unreachable
            }
        }
    }
}

/*
 * Handles the WinRT MediaCapture side of the capture service: it obtains a MediaCapture for
 * recording, tears down a frame reader, and applies an exact capture format. Getting a recording
 * capture first reuses the main capture instance or a cached recording instance, and only then
 * creates one, trying sharing modes before falling back to a matching source group. Releasing a
 * reader swaps `_frameReader` atomically, so only the caller that still owns the reader stops and
 * disposes it. Applying a format commits only an exact size, pixel-format and rate match and
 * accepts it only when the device's readback agrees.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using Sentry;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.DirectX;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.ApplicationModel.Resources;
using Windows.System;
using WinRT;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Interop;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    /// <summary>
    /// Returns null when a NativeCore backend is active, when the device has no WinRT id, or when
    /// every attempt fails. Otherwise it returns a shared or cached instance, or a newly
    /// initialized one that is stored in `_recordingMediaCapture`.
    /// </summary>
    private async Task<MediaCapture?> GetOrCreateMediaCaptureForRecordingAsync()
    {
        if (_activeBackend is CaptureBackend.NativeCore or CaptureBackend.NativeCoreDual)
        {
            Logger.Log("Capture", "GetOrCreateMediaCaptureForRecordingAsync: SKIPPED — NativeCore active (C# recording path disabled)");
            return null;
        }

        // When the main backend is already MediaCapture, recording shares that instance instead of
        // opening the device a second time.
        if (_activeBackend == CaptureBackend.MediaCapture && _mediaCapture != null)
        {
            return _mediaCapture;
        }

        // A recording instance from an earlier call is reused as is, with no health check.
        if (_recordingMediaCapture != null)
        {
            return _recordingMediaCapture;
        }

        if (_currentDevice?.WinRTDeviceId == null)
        {
            Logger.Log("Capture", "Cannot create recording MediaCapture — no WinRT device ID");
            return null;
        }

        // With MFSourceReader active the device is already held by that reader, so only
        // SharedReadOnly is tried. Otherwise ExclusiveControl is tried first and SharedReadOnly is
        // the fallback.
        MediaCaptureSharingMode[] sharingModes = _activeBackend == CaptureBackend.MFSourceReader
            ? new[] { MediaCaptureSharingMode.SharedReadOnly }
            : new[] { MediaCaptureSharingMode.ExclusiveControl, MediaCaptureSharingMode.SharedReadOnly };

        foreach (MediaCaptureSharingMode attempt in sharingModes)
        {
            try
            {
                Logger.Log("Capture", $"Creating recording MediaCapture ({attempt})...");
                // The field is assigned before InitializeAsync, so the catch below can dispose a
                // half-initialized instance through it.
                _recordingMediaCapture = new MediaCapture();
                await _recordingMediaCapture.InitializeAsync(new MediaCaptureInitializationSettings
                {
                    VideoDeviceId = _currentDevice.WinRTDeviceId,
                    SharingMode = attempt,
                    StreamingCaptureMode = StreamingCaptureMode.AudioAndVideo,
                    MemoryPreference = MediaCaptureMemoryPreference.Auto
                });
                Logger.Log("Capture", $"✓ Recording MediaCapture created ({attempt})");
                return _recordingMediaCapture;
            }
            catch (Exception ex)
            {
                Logger.Log("Capture", $"Recording MediaCapture ({attempt}) failed: {ex.Message}");
                // Sentry reporting is wrapped so that a reporting failure cannot escape the loop
                // and skip the remaining sharing modes.
                try
                {
                    SentrySdk.CaptureException(ex);
                }
                catch
                {
                }

                // Disposing and nulling the field means the next attempt starts fresh and the
                // cache check above never returns a failed instance.
                _recordingMediaCapture?.Dispose();
                _recordingMediaCapture = null;
            }
        }

        // Last fallback: the first frame source group whose display name contains the device name,
        // ignoring case. If no group matches, control falls through to the final null return.
        try
        {
            IReadOnlyList<MediaFrameSourceGroup> groups = await MediaFrameSourceGroup.FindAllAsync();
            MediaFrameSourceGroup? mediaFrameSourceGroup = groups.FirstOrDefault((MediaFrameSourceGroup g) => g.DisplayName.Contains(_currentDevice.Name, StringComparison.OrdinalIgnoreCase));
            if (mediaFrameSourceGroup != null)
            {
                // Only one sharing mode is tried here, chosen by the same backend rule as above,
                // with no retry.
                MediaCaptureSharingMode attempt = (_activeBackend == CaptureBackend.MFSourceReader) ? MediaCaptureSharingMode.SharedReadOnly : MediaCaptureSharingMode.ExclusiveControl;
                Logger.Log("Capture", $"Trying recording MC with SourceGroup: {mediaFrameSourceGroup.DisplayName} ({attempt})");
                _recordingMediaCapture = new MediaCapture();
                await _recordingMediaCapture.InitializeAsync(new MediaCaptureInitializationSettings
                {
                    SourceGroup = mediaFrameSourceGroup,
                    SharingMode = attempt,
                    StreamingCaptureMode = StreamingCaptureMode.AudioAndVideo,
                    MemoryPreference = MediaCaptureMemoryPreference.Auto
                });
                Logger.Log("Capture", "✓ Recording MediaCapture created (SourceGroup)");
                return _recordingMediaCapture;
            }
        }
        catch (Exception ex3)
        {
            Logger.Error("Capture", ex3, "Failed to create recording MediaCapture (SourceGroup)");
            try
            {
                SentrySdk.CaptureException(ex3);
            }
            catch
            {
            }

            _recordingMediaCapture?.Dispose();
            _recordingMediaCapture = null;
        }

        Logger.Log("Capture", "All recording MediaCapture attempts failed");
        return null;
    }

    /// <summary>
    /// Returns true only when this call still owned `frameReader` and therefore performed the
    /// detach, stop and dispose. Returns false when another path had already taken the reader.
    /// </summary>
    private async Task<bool> ReleaseMCCaptureResourcesAsync(MediaFrameReader frameReader, TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs> handler, string reason)
    {
        // `_frameReader` is set to null only if it still holds this reader. When another caller
        // has already swapped it, nothing is touched, so two releasers cannot stop or dispose the
        // same reader twice.
        if (Interlocked.CompareExchange(ref _frameReader, null, frameReader) != frameReader)
        {
            Logger.Log("Capture", "MC reader release skipped during " + reason + ": ownership already transferred");
            return false;
        }

        // The handler field is cleared only if it still refers to this handler, so a newer handler
        // stored by a later start is kept.
        Interlocked.CompareExchange(ref _mediaFrameArrivedHandler, null, handler);
        try
        {
            // The FrameArrived unsubscription runs through the publication gate by way of the
            // local DetachHandler.
            _mediaFramePublicationGate.Unbind(frameReader, DetachHandler);
        }
        catch (Exception ex)
        {
            Logger.Log("Capture", "MC reader detach warning during " + reason + ": " + ex.Message);
        }

        // Detach, stop and dispose each sit in their own try block, so a failure in one is logged
        // and the later steps still run.
        try
        {
            await frameReader.StopAsync();
        }
        catch (Exception ex2)
        {
            Logger.Log("Capture", "MC reader stop warning during " + reason + ": " + ex2.Message);
        }

        try
        {
            frameReader.Dispose();
        }
        catch (Exception ex3)
        {
            Logger.Log("Capture", "MC reader dispose warning during " + reason + ": " + ex3.Message);
        }

        return true;

        // Captures `frameReader` and `handler` from the enclosing call, so the gate removes
        // exactly the subscription being released.
        void DetachHandler()
        {
            frameReader.FrameArrived -= handler;
        }
    }

    /// <summary>
    /// Returns true only when an exactly matching format was committed and its readback was
    /// applied. Returns false otherwise. OperationCanceledException propagates, and exact UHD
    /// requests throw when setting the format fails.
    /// </summary>
    private async Task<bool> TryApplyMediaCaptureFormatAsync(int width, int height, double fps, string? preferredPixelFormat, CaptureSessionSnapshot captureSession)
    {
        // The session generation's negotiated format is cleared first, so a failed attempt leaves
        // no stale format behind.
        ClearNegotiatedFormat(captureSession.Generation);
        // Exact UHD means both dimensions exceed 1080p and a pixel format was named. For example,
        // 3840x2160 with "NV12" gives true, while 2560x1080 gives false because its height is not
        // above 1080.
        bool requiresExactUhdFormat = width > 1920 && height > 1080 && !string.IsNullOrWhiteSpace(preferredPixelFormat);
        if (_mediaCapture?.VideoDeviceController == null)
        {
            if (requiresExactUhdFormat)
            {
                Logger.Log("Capture", "MC: exact UHD format unavailable — no video device controller");
            }
            else
            {
                Logger.Log("Capture", "MC: requested format unavailable — no video device controller");
            }

            return false;
        }

        try
        {
            VideoDeviceController controller = _mediaCapture.VideoDeviceController;
            List<VideoEncodingProperties> list = controller.GetAvailableMediaStreamProperties(MediaStreamType.VideoRecord).OfType<VideoEncodingProperties>().ToList();
            MediaStreamType usedStreamType = MediaStreamType.VideoRecord;
            // When the record stream lists no formats, the preview stream is used instead.
            // `usedStreamType` keeps the set and the readback on that same stream.
            if (list.Count == 0)
            {
                list = controller.GetAvailableMediaStreamProperties(MediaStreamType.VideoPreview).OfType<VideoEncodingProperties>().ToList();
                usedStreamType = MediaStreamType.VideoPreview;
            }

            // Diagnostic only: for requests above 1080p it logs up to four formats at or below
            // 1920x1080 whose subtype differs from the preferred one. It does not affect which
            // format is chosen.
            if (width > 1920 || height > 1080)
            {
                IEnumerable<string> values = (from format in list
                                              where format.Width <= 1920 && format.Height <= 1080 && (preferredPixelFormat == null || !string.Equals(format.Subtype, preferredPixelFormat, StringComparison.OrdinalIgnoreCase))
                                              orderby RoundToNearestFactor(format.FrameRate.Numerator, format.FrameRate.Denominator, 0.01), format.Subtype
                                              select format).Take(4)
                                             .Select(format => $"{format.Subtype}@{GetFPS(format):F2}");
                Logger.Log("Capture", $"MC CAP: {width}x{height} candidates=[" + string.Join(", ", values) + "]");
            }

            // Candidates must match width and height exactly, carry a pixel format the session
            // accepts that equals the preferred one when given, and have a rounded frame rate
            // equal to `fps`. Among those, the rate closest to `fps` wins, then NV12 over other
            // subtypes.
            VideoEncodingProperties? videoEncodingProperties = (from format in list
                                                                where format.Width == width && format.Height == height
                                                                where captureSession.AcceptsPixelFormat(format.Subtype) && (preferredPixelFormat == null || string.Equals(format.Subtype, preferredPixelFormat, StringComparison.OrdinalIgnoreCase))
                                                                where RoundToNearestFactor(format.FrameRate.Numerator, format.FrameRate.Denominator, 0.01) == fps
                                                                orderby Math.Abs(GetFPS(format) - fps), (string.Equals(format.Subtype, "NV12", StringComparison.OrdinalIgnoreCase) ? 1 : 0) descending
                                                                select format).FirstOrDefault();
            // There is no fallback to a nearby size, rate or subtype; any mismatch rejects the
            // start.
            if (videoEncodingProperties == null)
            {
                Logger.Log("Capture", $"MC: requested CAP is unavailable; no format fallback admitted " + $"({width}x{height}@{fps:F2} pixel={preferredPixelFormat ?? "(auto)"})");
                return false;
            }

            Logger.Log("Capture", $"MC: committing {videoEncodingProperties.Width}x{videoEncodingProperties.Height} " + $"@ {GetFPS(videoEncodingProperties):F2}fps ({videoEncodingProperties.Subtype}), " + $"requested {width}x{height}@{fps:F2}");
            await controller.SetMediaStreamPropertiesAsync(usedStreamType, videoEncodingProperties);
            // The session is checked after the await and before the readback is applied to it.
            EnsureCaptureSessionCurrent(captureSession, "media_capture_committed_format");
            VideoEncodingProperties? videoEncodingProperties2 = controller.GetMediaStreamProperties(usedStreamType) as VideoEncodingProperties;
            // The device's readback, not the chosen candidate, is what gets applied, and only when
            // it still matches the request.
            if (videoEncodingProperties2 == null || !PropertiesMatchRequest(videoEncodingProperties2, width, height, fps, preferredPixelFormat))
            {
                Logger.Log("Capture", "MC: committed format did not match the requested timing; start rejected readback=" + ((videoEncodingProperties2 == null) ? "unavailable" : $"{videoEncodingProperties2.Width}x{videoEncodingProperties2.Height}@{GetFPS(videoEncodingProperties2):F2} {videoEncodingProperties2.Subtype}"));
                return false;
            }

            return ApplyNegotiatedFormat(captureSession, videoEncodingProperties2, usedStreamType, "backend_readback");
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Logger.Log("Capture", "MC format setting failed: " + ex.Message);
            // Even if setting the format threw, the device may already be in a matching format.
            // The record stream is read first, then the preview stream, and a match is accepted.
            try
            {
                VideoDeviceController? videoDeviceController = _mediaCapture?.VideoDeviceController;
                if (videoDeviceController != null)
                {
                    MediaStreamType streamType = MediaStreamType.VideoRecord;
                    VideoEncodingProperties? videoEncodingProperties2 = videoDeviceController.GetMediaStreamProperties(streamType) as VideoEncodingProperties;
                    if (videoEncodingProperties2 == null)
                    {
                        streamType = MediaStreamType.VideoPreview;
                        videoEncodingProperties2 = videoDeviceController.GetMediaStreamProperties(streamType) as VideoEncodingProperties;
                    }

                    if (videoEncodingProperties2 != null && PropertiesMatchRequest(videoEncodingProperties2, width, height, fps, preferredPixelFormat))
                    {
                        Logger.Log("Capture", "MC: set failed but backend readback already matches the request; continuing without claiming the requested candidate");
                        return ApplyNegotiatedFormat(captureSession, videoEncodingProperties2, streamType, "backend_readback_after_set_failure");
                    }

                    Logger.Log("Capture", "MC: set failure readback does not match the requested timing; readback=" + ((videoEncodingProperties2 == null) ? "unavailable" : $"{videoEncodingProperties2.Width}x{videoEncodingProperties2.Height}@{GetFPS(videoEncodingProperties2):F2} {videoEncodingProperties2.Subtype}") + "; retrying the next bounded sharing mode");
                }
            }
            catch (Exception ex2)
            {
                Logger.Log("Capture", "MC: format failure readback unavailable: " + ex2.Message);
            }

            // Exact UHD requests turn the failure into a ManagedUhdStartException that wraps the
            // original exception and reports the backend as not started; other requests just
            // return false.
            if (requiresExactUhdFormat)
            {
                throw new ManagedUhdStartException("managed_uhd_backend_exception", backendStarted: false, "The exact managed UHD format could not be applied.", ex);
            }

            return false;
        }
    }
}

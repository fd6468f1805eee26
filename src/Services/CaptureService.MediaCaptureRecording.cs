/*
 * Supplies a MediaCapture for recording, tears down the MediaCapture frame reader, and negotiates
 * the MediaCapture stream format for the capture service. GetOrCreateMediaCaptureForRecordingAsync
 * returns null under the NativeCore backend. Otherwise it reuses the live preview MediaCapture or
 * a cached recording instance, or tries initialization by WinRT device ID and then by a frame
 * source group matched on device name. ReleaseMCFrameReaderAsync atomically takes the shared
 * _frameReader field, so only the caller that wins the swap detaches, stops and disposes the
 * reader. SetMCPreferredFormatAsync clears the session's negotiated format and commits only an
 * exact size, rate and (for UHD) pixel-format match. It stores the read-back rate and subtype in
 * shared fields only when the readback still matches.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;


namespace SelvoNor.Services
{
    /// <summary>
    /// Manages webcam capture using MediaCapture API with MediaFrameReader
    /// </summary>
    public sealed partial class CaptureService
    {
        /// <summary>
        /// The created recording instance is kept in _recordingMediaCapture, so later calls return
        /// the same object instead of opening the device again.
        /// </summary>
        public async Task<MediaCapture?> GetOrCreateMediaCaptureForRecordingAsync()
        {
            // Null here tells the caller the C# recording path is unavailable, not that
            // initialization failed.
            if (_activeBackend is CaptureBackend.NativeCore)
            {
                Logger.Log("Capture", "GetOrCreateMediaCaptureForRecordingAsync: SKIPPED — NativeCore active (C# recording path disabled)");
                return null;
            }

            // When preview already runs on MediaCapture, that same instance is handed out rather
            // than a second one being initialized.
            if (_activeBackend == CaptureBackend.MediaCapture && _mediaCapture is not null)
                return _mediaCapture;

            if (_recordingMediaCapture is not null)
                return _recordingMediaCapture;

            // Without a WinRT ID the method returns at once, so the source-group fallback below is
            // never tried in this case.
            if (_currentDevice?.WinRTDeviceId is null)
            {
                Logger.Log("Capture", "Cannot create recording MediaCapture — no WinRT device ID");
                return null;
            }

            // Under MFSourceReader only SharedReadOnly is attempted; otherwise ExclusiveControl is
            // tried first, and SharedReadOnly only if it throws.
            var sharingModes = _activeBackend == CaptureBackend.MFSourceReader
                ? new[] { MediaCaptureSharingMode.SharedReadOnly }
                : new[] { MediaCaptureSharingMode.ExclusiveControl, MediaCaptureSharingMode.SharedReadOnly };

            foreach (var sharingMode in sharingModes)
            {
                try
                {
                    Logger.Log("Capture", $"Creating recording MediaCapture ({sharingMode})...");
                    // The field is assigned before InitializeAsync so the catch block can dispose
                    // a partly initialized instance.
                    _recordingMediaCapture = new MediaCapture();
                    await _recordingMediaCapture.InitializeAsync(new MediaCaptureInitializationSettings
                    {
                        VideoDeviceId = _currentDevice.WinRTDeviceId,
                        SharingMode = sharingMode,
                        StreamingCaptureMode = StreamingCaptureMode.AudioAndVideo,
                        MemoryPreference = MediaCaptureMemoryPreference.Auto
                    });
                    Logger.Log("Capture", $"✓ Recording MediaCapture created ({sharingMode})");
                    return _recordingMediaCapture;
                }
                catch (Exception ex)
                {
                    Logger.Log("Capture", $"Recording MediaCapture ({sharingMode}) failed: {ex.Message}");
                    // Reporting is wrapped so a telemetry failure cannot stop the loop from moving
                    // on to the next sharing mode.
                    try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                    _recordingMediaCapture?.Dispose();
                    // Resetting to null keeps the cached-instance check above from returning a
                    // failed object on a later call.
                    _recordingMediaCapture = null;
                }
            }

            try
            {
                var groups = await MediaFrameSourceGroup.FindAllAsync();
                // Matches by case-insensitive substring of the device name in the group display
                // name; the first enumerated group that contains it wins. If none matches, control
                // falls through to the final failure log.
                var sourceGroup = groups.FirstOrDefault(g => g.DisplayName.Contains(_currentDevice.Name, StringComparison.OrdinalIgnoreCase));
                if (sourceGroup is not null)
                {
                    // Same sharing rule as above, but only one mode is tried on this path.
                    var sharingMode = _activeBackend == CaptureBackend.MFSourceReader
                        ? MediaCaptureSharingMode.SharedReadOnly
                        : MediaCaptureSharingMode.ExclusiveControl;
                    Logger.Log("Capture", $"Trying recording MC with SourceGroup: {sourceGroup.DisplayName} ({sharingMode})");
                    _recordingMediaCapture = new MediaCapture();
                    await _recordingMediaCapture.InitializeAsync(new MediaCaptureInitializationSettings
                    {
                        SourceGroup = sourceGroup,
                        SharingMode = sharingMode,
                        StreamingCaptureMode = StreamingCaptureMode.AudioAndVideo,
                        MemoryPreference = MediaCaptureMemoryPreference.Auto
                    });
                    Logger.Log("Capture", "✓ Recording MediaCapture created (SourceGroup)");
                    return _recordingMediaCapture;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Capture", ex, "Failed to create recording MediaCapture (SourceGroup)");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                _recordingMediaCapture?.Dispose();
                _recordingMediaCapture = null;
            }

            Logger.Log("Capture", "All recording MediaCapture attempts failed");
            return null;
        }

        /// <summary>
        /// Returns true only when this call took ownership of the reader and ran the teardown;
        /// false means another caller already did.
        /// </summary>
        private async Task<bool> ReleaseMCFrameReaderAsync(
            MediaFrameReader frameReader,
            TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs> handler,
            string reason)
        {
            // CompareExchange clears _frameReader only if it still holds this reader. Otherwise
            // the reader was already swapped out, and stopping or disposing it again is skipped.
            if (!ReferenceEquals(Interlocked.CompareExchange(ref _frameReader, null, frameReader), frameReader))
            {
                Logger.Log("Capture", "MC reader release skipped during " + reason + ": ownership already transferred");
                return false;
            }

            // The handler field is cleared only if it still holds this handler, so a handler
            // stored by a newer reader survives.
            Interlocked.CompareExchange(ref _mediaFrameArrivedHandler, null, handler);
            try
            {
                // The publication gate runs the unsubscribe through the supplied lambda while
                // unbinding this reader.
                _mediaFramePublicationGate.Unbind(frameReader, () => frameReader.FrameArrived -= handler);
            }
            catch (Exception detachEx)
            {
                Logger.Log("Capture", "MC reader detach warning during " + reason + ": " + detachEx.Message);
            }

            // Detach, stop and dispose are each guarded separately, so a failure in one step still
            // lets the later steps run.
            try
            {
                await frameReader.StopAsync();
            }
            catch (Exception stopEx)
            {
                Logger.Log("Capture", "MC reader stop warning during " + reason + ": " + stopEx.Message);
            }

            try
            {
                frameReader.Dispose();
            }
            catch (Exception disposeEx)
            {
                Logger.Log("Capture", "MC reader dispose warning during " + reason + ": " + disposeEx.Message);
            }

            return true;
        }

        /// <summary>
        /// Returns true only when a matching format is committed and confirmed by readback. An
        /// exact-UHD request that throws during setting raises ManagedUhdStartException instead of
        /// returning false.
        /// </summary>
        private async Task<bool> SetMCPreferredFormatAsync(
            int width,
            int height,
            double fps,
            string? preferredPixelFormat,
            CaptureSessionSnapshot captureSession)
        {
            // Cleared first so that any false return leaves no stale negotiated values from an
            // earlier attempt.
            ClearNegotiatedFormat(captureSession.Generation);
            // Example: 3840x2160 with "NV12" gives true. 2560x1080 gives false because the height
            // is not above 1080, and a blank pixel format also gives false.
            var requiresExactUhdFormat = width > 1920 && height > 1080 && !string.IsNullOrWhiteSpace(preferredPixelFormat);
            if (_mediaCapture?.VideoDeviceController is null)
            {
                if (requiresExactUhdFormat)
                    Logger.Log("Capture", "MC: exact UHD format unavailable — no video device controller");
                else
                    Logger.Log("Capture", "MC: requested format unavailable — no video device controller");
                return false;
            }

            bool MatchesSize(VideoEncodingProperties format) =>
                format.Width == width && format.Height == height;

            double FrameRateDistance(VideoEncodingProperties format) =>
                Math.Abs(GetFormatFrameRate(format) - fps);

            // Tolerance is under 0.5 fps. A request for 30 accepts 29.97 (distance 0.03) but
            // rejects 25 or 29.4.
            bool MatchesFrameRate(VideoEncodingProperties format) =>
                FrameRateDistance(format) < 0.5;

            bool IsPreferredPixelFormat(VideoEncodingProperties format) =>
                !string.IsNullOrWhiteSpace(preferredPixelFormat) &&
                string.Equals(format.Subtype, preferredPixelFormat, StringComparison.OrdinalIgnoreCase);

            // Outside the exact-UHD case every subtype passes, and the preferred pixel format only
            // affects ordering.
            bool MatchesPixelFormat(VideoEncodingProperties format) =>
                !requiresExactUhdFormat || IsPreferredPixelFormat(format);

            bool MatchesRequest(VideoEncodingProperties format) =>
                MatchesSize(format) && MatchesFrameRate(format) && MatchesPixelFormat(format);

            // Stores the read-back rate and subtype in the shared negotiated fields and always
            // returns true, so callers can return its result directly.
            bool RecordNegotiatedFormat(VideoEncodingProperties format, MediaStreamType streamType, string source)
            {
                _negotiatedCaptureFrameRate = GetFormatFrameRate(format);
                _negotiatedCapturePixelFormat = format.Subtype;
                return true;
            }

            try
            {
                var controller = _mediaCapture.VideoDeviceController;
                // The VideoRecord list is used when it has entries; otherwise the VideoPreview
                // list is used. The chosen stream type is carried through to the commit and
                // readback.
                var available = controller.GetAvailableMediaStreamProperties(MediaStreamType.VideoRecord)
                    .OfType<VideoEncodingProperties>()
                    .ToList();
                var streamType = MediaStreamType.VideoRecord;
                if (available.Count == 0)
                {
                    available = controller.GetAvailableMediaStreamProperties(MediaStreamType.VideoPreview)
                        .OfType<VideoEncodingProperties>()
                        .ToList();
                    streamType = MediaStreamType.VideoPreview;
                }

                // Diagnostic only: logs the candidates at the requested size, nearest rate first,
                // capped by FrameContentSampleWidth. It does not influence selection.
                if (width > 1920 || height > 1080)
                {
                    var candidates = available
                        .Where(MatchesSize)
                        .OrderBy(FrameRateDistance)
                        .ThenBy(format => format.Subtype)
                        .Take(FrameContentSampleWidth)
                        .Select(format => $"{format.Subtype}@{GetFormatFrameRate(format):F2}");
                    Logger.Log("Capture", $"MC CAP: {width}x{height} candidates=[" + string.Join(", ", candidates) + "]");
                }

                // Example: a request for 1920x1080@30 preferring MJPG, with NV12@30 and MJPG@30
                // available. Both have distance 0, so the tie-break puts MJPG first.
                var selected = available
                    .Where(MatchesSize)
                    .Where(MatchesFrameRate)
                    .Where(MatchesPixelFormat)
                    .OrderBy(FrameRateDistance)
                    .ThenByDescending(format => IsPreferredPixelFormat(format) ? 1 : 0)
                    .FirstOrDefault();
                // No different size or rate is substituted; a missing exact match fails the start.
                if (selected is null)
                {
                    Logger.Log("Capture", $"MC: requested CAP is unavailable; no format fallback admitted " +
                        $"({width}x{height}@{fps:F2} pixel={preferredPixelFormat ?? "(auto)"})");
                    return false;
                }

                Logger.Log("Capture", $"MC: committing {selected.Width}x{selected.Height} " +
                    $"@ {GetFormatFrameRate(selected):F2}fps ({selected.Subtype}), " +
                    $"requested {width}x{height}@{fps:F2}");
                await controller.SetMediaStreamPropertiesAsync(streamType, selected);
                // Checked right after the awaited commit, before readback is trusted, since the
                // session may have moved on during the await.
                EnsureCaptureSessionCurrent(captureSession, "media_capture_committed_format");

                var readback = controller.GetMediaStreamProperties(streamType) as VideoEncodingProperties;
                // A successful set is not enough; the device's reported properties must themselves
                // pass the full match.
                if (readback is null || !MatchesRequest(readback))
                {
                    var readbackText = readback is not null
                        ? $"{readback.Width}x{readback.Height}@{GetFormatFrameRate(readback):F2} {readback.Subtype}"
                        : "unavailable";
                    Logger.Log("Capture", "MC: committed format did not match the requested timing; start rejected readback=" + readbackText);
                    return false;
                }

                return RecordNegotiatedFormat(readback, streamType, "backend_readback");
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown untouched so it is not logged or treated as a format
                // failure.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Log("Capture", "MC format setting failed: " + ex.Message);
                try
                {
                    // Even after a failed set, the current format is read back from VideoRecord,
                    // then VideoPreview. If it already matches, the start proceeds.
                    var controller = _mediaCapture?.VideoDeviceController;
                    if (controller is not null)
                    {
                        var streamType = MediaStreamType.VideoRecord;
                        var readback = controller.GetMediaStreamProperties(streamType) as VideoEncodingProperties;
                        if (readback is null)
                        {
                            streamType = MediaStreamType.VideoPreview;
                            readback = controller.GetMediaStreamProperties(streamType) as VideoEncodingProperties;
                        }

                        if (readback is not null && MatchesRequest(readback))
                        {
                            Logger.Log("Capture", "MC: set failed but backend readback already matches the request; continuing without claiming the requested candidate");
                            return RecordNegotiatedFormat(readback, streamType, "backend_readback_after_set_failure");
                        }

                        var readbackText = readback is not null
                            ? $"{readback.Width}x{readback.Height}@{GetFormatFrameRate(readback):F2} {readback.Subtype}"
                            : "unavailable";
                        Logger.Log("Capture", "MC: set failure readback does not match the requested timing; readback=" + readbackText + "; retrying the next bounded sharing mode");
                    }
                }
                catch (Exception readbackEx)
                {
                    Logger.Log("Capture", "MC: format failure readback unavailable: " + readbackEx.Message);
                }

                // Only an exact-UHD request escalates to an exception carrying the original error;
                // other requests report failure by returning false.
                if (requiresExactUhdFormat)
                    throw new ManagedUhdStartException("managed_uhd_backend_exception", false, "The exact managed UHD format could not be applied.", ex);

                return false;
            }
        }
    }
}

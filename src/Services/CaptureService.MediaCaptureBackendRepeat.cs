/*
 * Opens capture devices through the WinRT MediaCapture fallback and moves their frames into the
 * shared frame pump; it also builds an audio identity string for a device and enumerates and
 * releases Media Foundation formats and resources. A start runs TryMediaCaptureAsync, then the
 * device-id attempt or the source-group attempt; each creates and publishes a MediaCapture owner,
 * initializes it and calls FinalizeMCAsync, which picks a stream format, opens a frame reader and
 * starts it. Frames reach OnMCFrameArrived, pass the session, reader and pump-generation checks,
 * and are queued as CapturedSoftwareFrame for ProcessMediaCaptureFrame. Publication of the owner
 * and reader is checked against the capture-session generation, so a preempted start releases what
 * it created instead of installing it. Reader creation and StopMediaCaptureCoreAsync take the same
 * lifecycle gate, so a teardown never runs in the middle of opening a reader.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using Windows.Security.Cryptography;
using Concentus;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.CoreLogic;
using Vortice.MediaFoundation;
using Vortice.Direct3D11;
using Vortice.DXGI;
using NAudio.CoreAudioApi;
using WindowsCameraDevice = Windows.Devices.Enumeration.DeviceInformation;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        private static async Task<string> BuildNativeAudioIdentityAsync(CaptureDevice device)
        {
            // The container id stays null when the USB lookup fails or finds nothing; the identity
            // is still built and that segment is then empty.
            string containerId = null;
            try
            {
                var usbDevice = await UsbDeviceInfoService
                    .GetDeviceDetailsAsync(device.DevicePath ?? device.Id, device.WinRTDeviceId)
                    .ConfigureAwait(false);
                containerId = usbDevice?.ContainerId;
            }
            catch (Exception ex)
            {
                // A lookup failure is logged and swallowed, so a device without USB metadata still
                // gets an identity from its path and name.
                Logger.Log("NativeCore", "audio identity metadata unavailable: " + ex.Message);
            }
            // A DevicePath that is only whitespace counts as missing; the WinRT id is used next,
            // then Id.
            var path = !string.IsNullOrWhiteSpace(device.DevicePath)
                ? device.DevicePath
                : (device.WinRTDeviceId ?? device.Id);
            // Only whether a path exists and whether it contains a VID_ segment are logged, not
            // the path itself.
            Logger.Log("NativeCore",
                $"audio identity: pathPresent={!string.IsNullOrWhiteSpace(path)} " +
                $"vidPidPath={path?.Contains("VID_", StringComparison.OrdinalIgnoreCase) == true} " +
                $"container={containerId ?? "(none)"} name='{device.Name}'");
            // The identity joins three '|'-separated fields, path, container id and name; for
            // example "P||Cam" when no container id was found.
            return $"{path}|{containerId}|{device.Name}";
        }

        /// <summary>
        /// Release MF reader and D3D11 resources.
        /// </summary>
        private void CleanupMFResources()
        {
            // Both sessions are invalidated before anything is disposed, then the audio flag is
            // cleared.
            InvalidateMFVideoSession();
            InvalidateMFAudioSession();
            HasMFAudioStream = false;
            lock (_mfLifecycleLock)
            {
                // Release MF reader/source
                try { _mfReader?.Dispose(); } catch { }
                // Dispose failures are swallowed so the source is still released and both fields
                // are still nulled after the reader throws.
                try { _mfSource?.Dispose(); } catch { }
                // Nulling the fields under the lock lets a second cleanup call find nothing to
                // dispose.
                _mfReader = null;
                _mfSource = null;
            }

            // Release D3D11 resources
            CleanupD3D11();
            // D3D11 and audio-only resources are released outside the lifecycle lock, after the
            // reader and source are gone.
            CleanupMFAudioOnlyResources();
        }

        /// <summary>
        /// Returns (0, 0) when the attribute is missing or unreadable; TryEnumMFFormats drops such
        /// entries.
        /// </summary>
        private static (int Width, int Height) GetMFFrameSize(IMFMediaType type)
        {
            try
            {
                var frameSize = type.GetUInt64(MediaTypeAttributeKeys.FrameSize);
                // FrameSize packs width in the high 32 bits and height in the low 32; 1920x1080 is
                // stored as (1920 << 32) | 1080.
                int w = (int)(frameSize >> 32);
                int h = (int)(frameSize & 0xFFFFFFFF);
                return (w, h);
            }
            catch { return (0, 0); }
        }

        private static double GetMFFrameRate(IMFMediaType type)
        {
            try
            {
                var frameRate = type.GetUInt64(MediaTypeAttributeKeys.FrameRate);
                // FrameRate packs numerator high and denominator low, so 30000/1001 gives about
                // 29.97 frames per second.
                int numerator = (int)(frameRate >> 32);
                int denominator = (int)(frameRate & 0xFFFFFFFF);
                // A zero denominator yields 0 instead of dividing by zero; a read failure also
                // yields 0.
                return denominator > 0 ? (double)numerator / denominator : 0;
            }
            catch { return 0; }
        }

        private static string GetMFSubtype(IMFMediaType type)
        {
            try
            {
                var guid = type.GetGUID(MediaTypeAttributeKeys.Subtype);
                // Known subtypes map to short names that the rest of the code can compare as
                // strings.
                if (guid == VideoFormatGuids.NV12) return "NV12";
                if (guid == VideoFormatGuids.YUY2) return "YUY2";
                if (guid == MFVideoFormat_RGB32) return "RGB32";
                if (guid == MFVideoFormat_RGB24) return "RGB24";
                if (guid == VideoFormatGuids.Uyvy) return "UYVY";
                if (guid == VideoFormatGuids.Mjpg) return "MJPG";
                // An unknown GUID is reported by the first 8 characters of its string form, its
                // first hex group; a read failure gives "?".
                return guid.ToString().Substring(0, 8);
            }
            catch { return "?"; }
        }

        /// <summary>
        /// Enumerate native formats via Media Foundation for a capture device.
        /// </summary>
        private static List<MediaFormat> TryEnumMFFormats(CaptureDevice device)
        {
            var result = new List<MediaFormat>();

            // A negative index means the device has no Media Foundation source, so the list comes
            // back empty without touching MF.
            if (device.MFActivateIndex < 0) return result; // no MF device mapped

            try
            {
                using var col = MediaFactory.MFEnumVideoDeviceSources();
                var sources = col.ToList();

                // The index is positional in the current enumeration; an index past the end also
                // returns an empty list.
                if (device.MFActivateIndex >= sources.Count) return result;

                // The source and the reader exist only to read native types and are disposed when
                // the method returns.
                using var source = sources[device.MFActivateIndex].ActivateObject<IMFMediaSource>();
                using var reader = MediaFactory.MFCreateSourceReaderFromMediaSource(source, null);
                // Native type indexes are probed from 0 upward until GetNativeMediaType throws.
                int typeIdx = 0;
                while (true)
                {
                    try
                    {
                        using var mt = reader.GetNativeMediaType(SourceReaderIndex.FirstVideoStream, typeIdx);
                        var size = GetMFFrameSize(mt);
                        var fps = GetMFFrameRate(mt);
                        var subtype = GetMFSubtype(mt);
                        // Types without a readable size are skipped, but the index still advances
                        // so enumeration goes on.
                        if (size.Width > 0 && size.Height > 0)
                        {
                            // Each native type carries a single rate, so minimum and maximum frame
                            // rate are the same value.
                            result.Add(new MediaFormat
                            {
                                Width = size.Width,
                                Height = size.Height,
                                MinFrameRate = fps,
                                MaxFrameRate = fps,
                                PixelFormat = subtype,
                            });
                        }
                        // The exception that ends the loop is the normal end of the native type
                        // list, so it is not logged.
                        typeIdx++;
                    }
                    catch { break; } // No more native types
                }

                Logger.Log("Capture", $"MF: Enumerated {result.Count} formats for {device.Name}");
            }
            catch (Exception ex)
            {
                // A failure is logged and whatever was collected so far is returned, so callers
                // always get a list.
                Logger.Log("Capture", "MF format enumeration failed: " + ex.Message);
            }

            return result;
        }

        // ═══════════════════════════════════════════════════════════════
        // Strategy 2: MediaCapture (WinRT, fallback)
        private async Task<bool> TryMediaCaptureAsync(CaptureDevice device, int width, int height, double fps,
            string preferredPixelFormat, CaptureSessionSnapshot captureSession)
        {
            // The in-flight counter is raised for the whole start and lowered in finally, so an
            // exception or a cancellation cannot leave it raised.
            Interlocked.Increment(ref _managedMediaCaptureStartInFlight);
            try
            {
                return await TryMediaCaptureCoreAsync(device, width, height, fps,
                    preferredPixelFormat, captureSession);
            }
            finally
            {
                Interlocked.Decrement(ref _managedMediaCaptureStartInFlight);
            }
        }

        private async Task<bool> TryMediaCaptureCoreAsync(CaptureDevice device, int width, int height, double fps,
            string preferredPixelFormat, CaptureSessionSnapshot captureSession)
        {
            // A poisoned owner domain stops the attempt before any new MediaCapture owner is
            // created.
            _mediaCaptureOwnerDomain.ThrowIfPoisoned();
            EnsureCaptureSessionCurrent(captureSession, "media_capture_entry");
            Logger.Log("Capture", "── Strategy 2: MediaCapture (fallback) ──");

            // Try DeviceId first, then SourceGroup
            if (!string.IsNullOrWhiteSpace(device.WinRTDeviceId))
            {
                // The device-id attempt runs only when a WinRT id exists; if it fails, the session
                // is checked again before the source-group attempt.
                if (await TryMCWithDeviceIdAsync(device.WinRTDeviceId, width, height, fps,
                    preferredPixelFormat, captureSession)) return true;
                EnsureCaptureSessionCurrent(captureSession, "media_capture_device_id");
            }

            if (await TryMCWithSourceGroupAsync(device, width, height, fps,
                preferredPixelFormat, captureSession)) return true;
            // After both attempts fail, this check lets a preemption surface as cancellation
            // instead of a plain false.
            EnsureCaptureSessionCurrent(captureSession, "media_capture_source_group");
            return false;
        }

        private async Task<bool> TryMCWithSourceGroupAsync(CaptureDevice device, int w, int h, double fps,
            string preferredPixelFormat, CaptureSessionSnapshot captureSession)
        {
            try
            {
                EnsureCaptureSessionCurrent(captureSession, "source_group_begin");
                var sourceGroups = await MediaFrameSourceGroup.FindAllAsync();
                foreach (var sg in sourceGroups)
                {
                    // The match is a name heuristic: the first group whose display name mentions
                    // USB or camera, or appears in the device id, is accepted. A new owner is
                    // initialized on that group and published before FinalizeMCAsync runs.
                    var isUsb = sg.DisplayName.Contains("Usb", StringComparison.OrdinalIgnoreCase) ||
                               sg.DisplayName.Contains("Camera", StringComparison.OrdinalIgnoreCase) ||
                               device.WinRTDeviceId?.Contains(sg.DisplayName, StringComparison.OrdinalIgnoreCase) == true;
                    if (!isUsb) continue;

                    EnsureCaptureSessionCurrent(captureSession, "source_group_match");
                    // Any earlier owner is taken atomically and disposed before a new one is
                    // created, so two owners are not left alive for the device.
                    var failedOwner = Interlocked.Exchange(ref _mediaCapture, null);
                    if (failedOwner is not null)
                    {
                        await failedOwner.DisposeOwnerAsync().ConfigureAwait(false);
                    }
                    var mc = CreatePrimaryMediaCaptureOwner();
                    // Video only, CPU memory and shared read-only mode: the owner can read frames
                    // but not change device settings that other apps hold.
                    await mc.InitializeAsync(new MediaCaptureInitializationSettings
                    {
                        SourceGroup = sg,
                        StreamingCaptureMode = StreamingCaptureMode.Video,
                        MemoryPreference = MediaCaptureMemoryPreference.Cpu,
                        MediaCategory = MediaCategory.Other,
                        SharingMode = MediaCaptureSharingMode.SharedReadOnly,
                        AudioProcessing = AudioProcessing.Default
                    });
                    EnsureCaptureSessionCurrent(captureSession, "source_group_initialized");
                    // Publication is keyed to the session generation; a rejected owner is disposed
                    // and the session check then surfaces the preemption.
                    if (!_mediaCaptureOwnerDomain.TryPublish(captureSession.Generation, () => { _mediaCapture = mc; }))
                    {
                        await mc.DisposeOwnerAsync().ConfigureAwait(false);
                        EnsureCaptureSessionCurrent(captureSession, "source_group_owner_register");
                    }
                    // Only the first matching group is tried; its finalize result is returned as
                    // is, with no retry on later groups.
                    return await FinalizeMCAsync(w, h, fps, preferredPixelFormat, captureSession);
                }
                EnsureCaptureSessionCurrent(captureSession, "source_group_complete");
            }
            catch (SelvoNor.CaptureSessionCancelledException cancelled)
            {
                // A preemption here ends the attempt with false instead of propagating, like any
                // other failure on this path.
                Logger.Log("Capture", "SourceGroup MC preempted: " + cancelled.ErrorMessage);
            }
            catch (Exception ex)
            {
                Logger.Log("Capture", "SourceGroup MC failed: " + ex.Message);
            }
            return false;
        }

        private async Task<bool> TryMCWithDeviceIdAsync(string deviceId, int w, int h, double fps,
            string preferredPixelFormat, CaptureSessionSnapshot captureSession)
        {
            // The flag marks whether FinalizeMCAsync has begun, which changes which exceptions the
            // filter below catches.
            bool finalizing = false;
            try
            {
                EnsureCaptureSessionCurrent(captureSession, "device_id_begin");
                // The owner is already published as the current MediaCapture before
                // InitializeAsync runs.
                var mc = CreatePrimaryMediaCaptureOwner();
                await mc.InitializeAsync(new MediaCaptureInitializationSettings
                {
                    VideoDeviceId = deviceId,
                    StreamingCaptureMode = StreamingCaptureMode.Video,
                    MemoryPreference = MediaCaptureMemoryPreference.Cpu,
                    MediaCategory = MediaCategory.Other,
                    SharingMode = MediaCaptureSharingMode.SharedReadOnly,
                    AudioProcessing = AudioProcessing.Default
                });

                EnsureCaptureSessionCurrent(captureSession, "device_id_initialized");
                // After initialization the owner is published again against the session
                // generation; if that fails it is disposed and the check reports the preemption.
                if (!_mediaCaptureOwnerDomain.TryPublish(captureSession.Generation, () => { _mediaCapture = mc; }))
                {
                    await mc.DisposeOwnerAsync().ConfigureAwait(false);
                    EnsureCaptureSessionCurrent(captureSession, "device_id_owner_register");
                }
                finalizing = true;
                // From here on only cancellations are caught; a fail-fast error or a
                // NativeRestartRequiredException from finalize reaches the caller.
                return await FinalizeMCAsync(w, h, fps, preferredPixelFormat, captureSession);
            }
            catch (Exception ex) when (!finalizing || ex is SelvoNor.CaptureSessionCancelledException)
            {
                Logger.Log("Capture", "DeviceId MC failed: " + ex.Message);
            }
            return false;
        }

        private async Task<bool> FinalizeMCAsync(int w, int h, double fps, string preferredPixelFormat,
            CaptureSessionSnapshot captureSession)
        {
            // The owner is read from the field, not passed in, so a teardown that nulled it ends
            // the attempt as a cancellation.
            EnsureCaptureSessionCurrent(captureSession, "finalize_entry");
            var mc = _mediaCapture;
            if (mc == null)
            {
                throw new SelvoNor.CaptureSessionCancelledException("MediaCapture session is not current");
            }

            MediaFrameReader preferredFrameReader = null;
            bool preferredPixelFormatAccepted = false;
            try
            {
                // A true result means the device's best-scoring preview stream already has the
                // preferred subtype and was applied.
                preferredPixelFormatAccepted = await SetMCPreferredFormatAsync(
                    w, h, fps, preferredPixelFormat, captureSession).ConfigureAwait(false);
                EnsureCaptureSessionCurrent(captureSession, "preferred_format_returned");
                if (preferredPixelFormatAccepted)
                {
                    // A matched format gets a reader that keeps or only converts the native
                    // format; First throws if the owner has no color source.
                    preferredFrameReader = await CreateMCFrameReaderAsync(
                        mc,
                        mc.FrameSources.Values
                            .First(source => source.Info.SourceKind == MediaFrameSourceKind.Color),
                        ManagedFrameReaderOutputMode.PreserveOrConvertOnly,
                        captureSession).ConfigureAwait(false);
                    EnsureCaptureSessionCurrent(captureSession, "preferred_reader_returned");
                    await StartAndPublishMCFrameReaderAsync(
                        mc, preferredFrameReader, captureSession, w, h).ConfigureAwait(false);
                    // Returns only after the reader has started and been published.
                    return true;
                }

                // Otherwise the reader converts color frames to NV12.
                var videoSrc = mc.FrameSources.Values
                    .First(source => source.Info.SourceKind == MediaFrameSourceKind.Color);
                var reader = await CreateMCFrameReaderAsync(
                    mc,
                    videoSrc,
                    ManagedFrameReaderOutputMode.Nv12ColorConverted,
                    captureSession).ConfigureAwait(false);
                EnsureCaptureSessionCurrent(captureSession, "fallback_reader_returned");

                await StartAndPublishMCFrameReaderAsync(
                    mc, reader, captureSession, w, h).ConfigureAwait(false);
                return true;
            }
            catch (NativeRestartRequiredException)
            {
                // A restart-required error passes through without the generic handling below.
                throw;
            }
            catch (SelvoNor.CaptureSessionCancelledException cancelled)
            {
                Logger.Log("Capture", "MC finalize preempted: " + cancelled.ErrorMessage);
                // Preemption is logged and rethrown so the caller can tell it apart from a format
                // failure.
                throw;
            }
            catch (Exception ex)
            {
                // Once the preferred format was applied, a failure is rethrown instead of falling
                // back, so the caller sees it.
                if (preferredPixelFormatAccepted)
                {
                    Logger.Error("Capture", ex,
                        "Accepted preferred MediaCapture reader failed; continuing fail-fast");
                    throw;
                }
                // Release a reader the failed attempt left behind.
                var prior = System.Threading.Interlocked.Exchange(ref _frameReader, null);
                if (prior is not null)
                {
                    await ReleaseMCFrameReaderAsync(
                        prior, _mediaFrameArrivedHandler, "preferred format fallback").ConfigureAwait(false);
                    // The handler is cleared only after its reader is released, so no reader is
                    // left without its handler.
                    _mediaFrameArrivedHandler = null;
                }
                Logger.Log("Capture", "MC finalize failed: " + ex.Message);
            }
            return false;
        }

        private async Task<MediaFrameReader> CreateMCFrameReaderAsync(
            MediaCapture mediaCapture,
            MediaFrameSource videoSource,
            ManagedFrameReaderOutputMode outputMode,
            CaptureSessionSnapshot captureSession)
        {
            EnsureCaptureSessionCurrent(captureSession, "reader_create_begin");
            // The gate serializes reader creation with StopMediaCaptureCoreAsync, which takes the
            // same gate, so a teardown cannot run between creating and binding a reader.
            await _mediaFrameReaderLifecycleGate.WaitAsync().ConfigureAwait(false);
            try
            {
                EnsureCaptureSessionCurrent(captureSession, "reader_create_gated");
                var reader = await mediaCapture.CreateFrameReaderAsync(videoSource);
                // The unstarted reader is bound to its owner only while the session generation is
                // current; otherwise it is released unopened and the check reports the preemption.
                if (!_mediaCaptureOwnerDomain.TryPublish(
                    captureSession.Generation,
                    () => BindUnstartedMediaFrameReader(mediaCapture, reader)))
                {
                    await ReleaseUnstartedMediaFrameReaderAsync(
                        mediaCapture,
                        reader,
                        cancellationObserved: false).ConfigureAwait(false);
                    EnsureCaptureSessionCurrent(captureSession, "reader_owner_publication");
                }

                try
                {
                    var result = await reader.OpenAsync(outputMode);
                    EnsureCaptureSessionCurrent(captureSession, "reader_opened");
                    // Any status other than Success becomes an exception, which the catch below
                    // turns into a release of the reader.
                    if (result.Status != MediaFrameReaderStartStatus.Success)
                    {
                        throw new InvalidOperationException(
                            $"MediaFrameReader.OpenAsync failed: {result.Status}");
                    }

                    EnsureCaptureSessionCurrent(captureSession, "reader_open_completed");
                    return reader;
                }
                catch (Exception ex)
                {
                    // The reader is released on every failure, and the flag says whether the
                    // failure was a session cancellation.
                    await ReleaseUnstartedMediaFrameReaderAsync(
                        mediaCapture,
                        reader,
                        ex is SelvoNor.CaptureSessionCancelledException);
                    throw;
                }
            }
            finally
            {
                // The gate is released on every path, including failures and cancellations.
                _mediaFrameReaderLifecycleGate.Release();
            }
        }

        private TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs> CreateMCFrameArrivedHandler(
            MediaFrameReader frameReader,
            CaptureSessionSnapshot captureSession)
        {
            // A new pump generation begins when the handler is created; the closure keeps it with
            // the reader and session so each callback can tell whether it is stale.
            long pumpGeneration = BeginMediaCaptureFrameGeneration(captureSession.Generation);
            return (sender, args) =>
                OnMCFrameArrived(sender, args, frameReader, captureSession, pumpGeneration);
        }

        private bool TryPublishMediaCaptureStartFrame(
            MediaFrameReader expectedReader,
            CaptureSessionSnapshot captureSession,
            Action publish)
        {
            // With no start context for this session, nothing is published and the frame is
            // refused.
            var publication = CaptureStartContext(captureSession);
            if (publication is null)
            {
                return false;
            }

            bool readerPublished = false;
            // Success needs both steps: the start publication must run the callback and the reader
            // gate must accept it; readerPublished starts false, so a callback that never runs
            // also refuses.
            return TryPublishCaptureStart(captureSession, publication, () =>
            {
                readerPublished = _mediaFramePublicationGate.TryPublish(expectedReader, captureSession, publish);
            }) && readerPublished;
        }

        private void OnMCFrameArrived(
            MediaFrameReader sender,
            MediaFrameArrivedEventArgs args,
            MediaFrameReader expectedReader,
            CaptureSessionSnapshot captureSession,
            long generation)
        {
            // The first check publishes nothing; it drops frames from other readers and from
            // sessions that are no longer current before any work is done.
            if (sender != expectedReader ||
                !TryPublishMediaCaptureStartFrame(expectedReader, captureSession, () => { }))
            {
                return;
            }

            try
            {
                // UI-thread-protection line (captures hand-off): bail the MC
                // callback before it even acquires, decodes or dispatches once
                // the capture has stopped.
                if (!_mediaCaptureFramePump.IsCurrent(generation)) return;
                // The callback entry time is recorded before the frame is acquired, so acquire
                // time is measured from here.
                var acquireFrameStartedTicks = Stopwatch.GetTimestamp();
                RecordMediaCaptureCallbackEntry(generation, acquireFrameStartedTicks);

                using var frame = sender.TryAcquireLatestFrame();
                if (frame?.VideoMediaFrame == null) return;

                var sourceTimestamp = frame.SystemRelativeTime;
                // The source timestamp is recorded only when the frame carries one.
                if (sourceTimestamp is { } observedSourceTimestamp)
                {
                    RecordMediaCaptureSourceTimestamp(generation, observedSourceTimestamp.Ticks);
                }
                // SystemRelativeTime counts 100 ns ticks and is scaled to Stopwatch ticks; with a
                // 1 MHz Stopwatch, 5,000,000 ticks (0.5 s) become 500,000. Overflow throws and is
                // logged below; a frame without a timestamp gets the current time.
                long frameTimestamp = sourceTimestamp is { } actual
                    ? checked((long)Math.Round(actual.Ticks * (Stopwatch.Frequency / 10_000_000d)))
                    : Stopwatch.GetTimestamp();

                var bitmap = frame.VideoMediaFrame.SoftwareBitmap;
                if (bitmap != null)
                {
                    RecordMediaCaptureAcquireBitmapDuration(generation, acquireFrameStartedTicks,
                        Stopwatch.GetTimestamp());
                    // Only bitmaps whose generation is still current may continue
                    // past this line; a late frame is disposed here.
                    try
                    {
                        // The second publication records the arrival and first-frame state only if
                        // the frame is still current; a refused frame returns and its bitmap is
                        // disposed in finally.
                        if (!TryPublishMediaCaptureStartFrame(expectedReader, captureSession, () =>
                        {
                            RecordMediaCaptureArrival(generation,
                                $"{bitmap.BitmapPixelFormat}/{bitmap.BitmapAlphaMode}");
                            if (!_hasReceivedFrame)
                            {
                                Logger.Log("Capture", $"MC: ★ First frame: {bitmap.PixelWidth}x{bitmap.PixelHeight} " +
                                    $"({bitmap.BitmapPixelFormat}/{bitmap.BitmapAlphaMode}) " +
                                    $"pumpGeneration={generation}");
                                CurrentWidth = bitmap.PixelWidth;
                                CurrentHeight = bitmap.PixelHeight;
                                // Size is taken from the first frame, but the pixel format and
                                // color space are set only when no format is known yet.
                                if (string.IsNullOrEmpty(PixelFormat))
                                {
                                    PixelFormat = bitmap.BitmapPixelFormat.ToString();
                                    ColorSpace = InferColorSpace(PixelFormat, CurrentWidth, CurrentHeight);
                                }
                            }
                            _hasReceivedFrame = true;
                        }))
                        {
                            return;
                        }
                        // Ownership of the bitmap passes to the queued frame; nulling the local
                        // stops the finally block from disposing a bitmap that is now queued.
                        var capturedFrame = new CapturedSoftwareFrame(bitmap, frameTimestamp, captureSession);
                        bitmap = null;
                        _mediaCaptureFramePump.Enqueue(capturedFrame, generation);
                        return;
                    }
                    finally
                    {
                        bitmap?.Dispose();
                    }
                }

                // The surface path runs only for frames without a SoftwareBitmap.
                var surface = frame.VideoMediaFrame.Direct3DSurface;
                try
                {
                    if (surface != null)
                    {
                        if (!TryPublishMediaCaptureStartFrame(expectedReader, captureSession, () =>
                        {
                            RecordMediaCaptureArrival(generation, "Direct3DSurface");
                            if (!_hasReceivedFrame)
                            {
                                Logger.Log("Capture", $"MC: ★ First frame via D3D surface " +
                                    $"pumpGeneration={generation}");
                            }
                            _hasReceivedFrame = true;
                        }))
                        {
                            return;
                        }
                        // The copy from the GPU surface is awaited synchronously on the callback
                        // thread before the frame is queued.
                        var bmp = SoftwareBitmap.CreateCopyFromSurfaceAsync(surface, BitmapAlphaMode.Premultiplied)
                            .AsTask().GetAwaiter().GetResult();
                        RecordMediaCaptureAcquireBitmapDuration(generation, acquireFrameStartedTicks,
                            Stopwatch.GetTimestamp());
                        _mediaCaptureFramePump.Enqueue(
                            new CapturedSoftwareFrame(bmp, frameTimestamp, captureSession), generation);
                        return;
                    }
                }
                finally
                {
                    // The surface is disposed on every path, whether or not a copy was made and
                    // queued.
                    surface?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged only while capture is running, so errors raised while stopping
                // are not logged.
                if (!_mfStopRequested)
                {
                    Logger.Log("Capture", "MC frame error: " + ex.Message);
                }
            }
        }

        // ═══════════════════════════════════════════════════════════════
        // MediaCapture FrameArrived wrapper → unified ProcessFrame
        // ═══════════════════════════════════════════════════════════════
        private void AttachMediaCaptureFrameReader(MediaFrameReader reader)
        {
            // The handler is tied to the session that is current when it is attached, not to the
            // one that started the reader.
            var captureSession = _captureSessionGate.Current;
            long pumpGeneration = BeginMediaCaptureFrameGeneration(captureSession.Generation);
            // The handler is kept in a field so Detach can remove this same delegate.
            _mediaCaptureFrameArrivedHandler = (sender, args) =>
            {
                OnMCFrameArrived(sender, args, reader, captureSession, pumpGeneration);
            };
            reader.FrameArrived += _mediaCaptureFrameArrivedHandler;
            Logger.Log("Capture",
                $"MC pump: attached generation={pumpGeneration} " +
                "mode=single_slot_latest_wins");
        }

        private void DetachMediaCaptureFrameReader(MediaFrameReader reader)
        {
            // Taking the handler atomically means a second detach finds null and does not
            // unsubscribe again.
            var handler = Interlocked.Exchange(ref _mediaCaptureFrameArrivedHandler, null);
            if (handler != null) reader.FrameArrived -= handler;

            // Moving to a new pump generation after unsubscribing makes callbacks still in flight
            // carry an older generation than the pump's current one.
            long publicationBarrierGeneration = BeginMediaCaptureFrameGeneration();
            Logger.Log("Capture",
                $"MC pump: detached; fenced through generation={publicationBarrierGeneration}");
        }

        /// <summary>
        /// Starts a newly installed generation and clears predecessor counters
        /// and aggregates.
        /// </summary>
        private long BeginMediaCaptureFrameGeneration(long captureSessionGeneration = 0L)
        {
            // The arrival and log tick fields are reset to zero, so the first arrival of the new
            // generation records no gap and logs at once.
            long generation = _mediaCaptureFramePump.BeginGeneration();
            Interlocked.Exchange(ref _mediaCaptureLastAcquiredArrivalTicks, 0);
            Interlocked.Exchange(ref _mediaCaptureLastAcquiredArrivalGapTicks, 0);
            Interlocked.Exchange(ref _mediaCaptureLastPumpLogTicks, 0);
            Interlocked.Exchange(ref _mediaCaptureInputFormat, "unavailable");
            // Passing 0 as the session generation happens when no session is given, as on detach
            // or stop.
            ResetManagedCaptureTimingEvidence(captureSessionGeneration, generation);
            return generation;
        }

        private void ProcessMediaCaptureFrame(CapturedSoftwareFrame frame, long generation)
        {
            var callbackStartedTicks = Stopwatch.GetTimestamp();
            try
            {
                // The frame is handed to the shared frame path with the pump generation it was
                // queued under.
                ProcessFrame(frame.Bitmap, frame.Timestamp, frame.CaptureSession, generation);
            }
            finally
            {
                // The process time is recorded even when ProcessFrame throws.
                RecordMediaCaptureProcessDuration(generation, callbackStartedTicks,
                    Stopwatch.GetTimestamp());
            }
        }

        private void RecordMediaCaptureArrival(long generation, string inputFormat)
        {
            var nowTicks = Stopwatch.GetTimestamp();
            // The previous arrival time is swapped out atomically; zero means no earlier arrival
            // in this generation, so no gap is stored.
            var previousTicks = Interlocked.Exchange(ref _mediaCaptureLastAcquiredArrivalTicks, nowTicks);
            if (previousTicks > 0)
            {
                Interlocked.Exchange(
                    ref _mediaCaptureLastAcquiredArrivalGapTicks,
                    nowTicks - previousTicks);
            }
            Interlocked.Exchange(ref _mediaCaptureInputFormat, inputFormat);

            // A replace/drop storm may produce thousands of arrivals per second. A heartbeat proves
            // that publication continues and snapshots state at most once every logging period.
            var lastPumpLogTicks = Interlocked.Read(ref _mediaCaptureLastPumpLogTicks);
            // Logs at most once per five seconds: a last log at T skips an arrival at T+2 s, and
            // one at T+6 s goes on to the compare-exchange.
            if (lastPumpLogTicks != 0 &&
                nowTicks - lastPumpLogTicks < Stopwatch.Frequency * 5)
            {
                return;
            }
            // Of several threads that pass the time check together, only the one whose
            // compare-exchange wins writes the heartbeat.
            if (Interlocked.CompareExchange(
                    ref _mediaCaptureLastPumpLogTicks, nowTicks, lastPumpLogTicks) != lastPumpLogTicks)
            {
                return;
            }

            var pumpSnapshot = _mediaCaptureFramePump.Snapshot();
            var timingEvidence = ReadManagedCaptureTimingEvidenceForReader(generation);
            var arrivalGapTicks = Interlocked.Read(
                ref _mediaCaptureLastAcquiredArrivalGapTicks);
            // The gap is converted from Stopwatch ticks to milliseconds; 0 means no gap has been
            // seen yet.
            var arrivalGapMilliseconds = arrivalGapTicks > 0
                ? arrivalGapTicks * 1000.0 / Stopwatch.Frequency
                : 0;
            string Milliseconds(double? value) => value.HasValue
                ? $"{value.Value:F2}ms"
                : "unavailable";
            string FramesPerSecond(double? value) => value.HasValue
                ? $"{value.Value:F2}"
                : "unavailable";
            // A missing callback interval prints as 0.00ms, while the other timing fields print
            // "unavailable".
            double callbackIntervalMilliseconds = timingEvidence.CallbackIntervalMilliseconds ?? 0;
            Logger.Log("Capture",
                $"MC pump: generation={generation} " +
                $"input={_mediaCaptureInputFormat} arrival={arrivalGapMilliseconds:F2}ms " +
                $"callback={callbackIntervalMilliseconds:F2}ms " +
                $"callbackFps={FramesPerSecond(timingEvidence.CallbackFramesPerSecond)} " +
                $"source={Milliseconds(timingEvidence.SourceFrameIntervalMilliseconds)} " +
                $"sourceFps={FramesPerSecond(timingEvidence.SourceFramesPerSecond)} " +
                $"acquireBitmap={Milliseconds(timingEvidence.AcquireBitmapMilliseconds)} " +
                $"processTotal={Milliseconds(timingEvidence.ProcessTotalMilliseconds)} " +
                $"uiHandoff={Milliseconds(timingEvidence.UiHandoffMilliseconds)} " +
                $"active={pumpSnapshot.ActiveConsumers} pending={pumpSnapshot.Pending} " +
                $"processed={pumpSnapshot.Processed} replaced={pumpSnapshot.Replaced} " +
                $"stale={pumpSnapshot.Stale} faults={pumpSnapshot.Faulted} " +
                $"maxConcurrency={pumpSnapshot.MaxConcurrency} " +
                $"maxPending={pumpSnapshot.MaxPending}");
        }

        // MediaCapture (WinRT) preferred format selection for the requested
        // target format.
        private async Task<bool> SetMCPreferredFormatAsync(int width, int height, double fps,
            string preferredPixelFormat, CaptureSessionSnapshot captureSession)
        {
            try
            {
                EnsureCaptureSessionCurrent(captureSession, "set_format_begin");
                // The owner is read from the field; null means teardown or preemption took it,
                // which is reported as cancellation.
                var mc = _mediaCapture;
                if (mc == null)
                {
                    throw new SelvoNor.CaptureSessionCancelledException(
                        "MediaCapture session is not current");
                }
                var streams = mc.VideoDeviceController.GetAvailableMediaStreamProperties(
                    MediaStreamType.VideoPreview);
                VideoEncodingProperties best = null;
                double bestScore = -1;
                // Scoring: 1e7 minus 1000 per pixel of width gap, 1 per pixel of height gap and
                // 10,000 per fps of rate gap. For a 1920x1080@60 request, 1920x1080@30 scores
                // 9,700,000 and 1280x720@60 scores 9,359,640, so the full-size stream wins.
                foreach (var s in streams.OfType<VideoEncodingProperties>())
                {
                    int sW = (int)s.Width, sH = (int)s.Height;
                    // The denominator is floored at 1, so a zero-denominator rate cannot divide by
                    // zero.
                    double fpsGap = Math.Abs(s.FrameRate.Numerator / (double)Math.Max(s.FrameRate.Denominator, 1) - fps);
                    double score = 1e7 - Math.Abs(sW - width) * 1e3 - Math.Abs(sH - height) - fpsGap * 1e4;
                    // A strict comparison keeps the first of tied streams; a stream scoring -1 or
                    // lower is never chosen.
                    if (score > bestScore) { bestScore = score; best = s; }
                }
                // Only the best-scoring stream is checked against the preferred subtype,
                // case-insensitively; a lower-scoring stream with that subtype is not considered,
                // and a null preference never matches.
                if (best != null &&
                    best.Subtype.Equals(preferredPixelFormat, StringComparison.OrdinalIgnoreCase))
                {
                    // The stream is applied to preview, the stream the frame reader then delivers.
                    await System.WindowsRuntimeSystemExtensions.AsTask(
                        mc.VideoDeviceController.SetMediaStreamPropertiesAsync(
                            MediaStreamType.VideoPreview, best));
                    EnsureCaptureSessionCurrent(captureSession, "set_format_applied");
                    Logger.Log("Capture",
                        $"MC preferred target matched: {best.Width}x{best.Height} {best.Subtype}");
                    return true;
                }
                EnsureCaptureSessionCurrent(captureSession, "set_format_unavailable");
                Logger.Log("Capture",
                    $"MC preferred target not indicated: {preferredPixelFormat}; using convert-only reader");
            }
            catch (SelvoNor.CaptureSessionCancelledException)
            {
                // A cancellation is rethrown; any other failure counts as a rejected format and
                // returns false.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Log("Capture", $"MC preferred target rejected {preferredPixelFormat}: {ex.Message}");
            }
            return false;
        }

        private MediaCapture CreatePrimaryMediaCaptureOwner()
        {
            // Creation is refused while a process restart is pending.
            ApplicationRestartCoordinator.ThrowIfRestartBlocked("managed MediaCapture owner creation");
            // The generation is taken before the object is constructed, so a session change during
            // construction makes publication fail.
            long generation = _mediaCaptureOwnerDomain.CaptureGeneration();
            var mediaCapture = new MediaCapture();
            // The new owner becomes the current MediaCapture as soon as it is published, before it
            // is initialized.
            if (_mediaCaptureOwnerDomain.TryPublish(generation, () => { _mediaCapture = mediaCapture; }))
            {
                return mediaCapture;
            }

            try { mediaCapture.Dispose(); }
            catch (Exception ex)
            {
                // A rejected owner that cannot be disposed poisons the domain and requests a
                // restart, since replacement owners are then blocked.
                var poison = _mediaCaptureOwnerDomain.PoisonOwnerDisposalFailure(
                    "rejected primary owner publication", ex);
                Logger.Error("Capture", ex,
                    "Rejected MediaCapture owner could not be disposed; replacement is blocked");
                ApplicationRestartCoordinator.Request("managed-media-capture-rejected-owner-dispose-failed");
                throw poison;
            }

            // If the domain was poisoned elsewhere, that error is raised instead of the generic
            // supersession error.
            _mediaCaptureOwnerDomain.ThrowIfPoisoned();
            throw new InvalidOperationException("managed MediaCapture owner publication was superseded");
        }

        private async Task StopMediaCaptureAsync(bool requestProcessRestartOnFailure = true)
        {
            try
            {
                // The owner domain runs the core teardown; a NativeRestartRequiredException from
                // it means the stop did not finish.
                await _mediaCaptureOwnerDomain.StopAsync(
                    "primary WinRT MediaCapture stop",
                    StopMediaCaptureCoreAsync).ConfigureAwait(false);
            }
            catch (NativeRestartRequiredException poison)
            {
                Logger.Error("Capture", poison,
                    requestProcessRestartOnFailure
                        ? "MC teardown did not quiesce; poisoning owner and requesting process restart"
                        : "MC teardown did not quiesce during shutdown; poisoning owner without relaunch");
                // A restart is requested only when the caller asks for it; during shutdown the
                // error is still logged and rethrown.
                if (requestProcessRestartOnFailure)
                {
                    ApplicationRestartCoordinator.Request("managed-media-capture-stop-unquiesced");
                }
                throw;
            }
        }

        private async Task StopMediaCaptureCoreAsync()
        {
            // Holding the reader lifecycle gate keeps a new reader from being created and opened
            // during teardown.
            await _mediaFrameReaderLifecycleGate.WaitAsync().ConfigureAwait(false);
            try
            {
                List<Exception> teardownFailures = null;
                // Failures are collected so every later teardown step still runs; the collection
                // is thrown once at the end.
                void RecordStop(Exception ex, string operation)
                {
                    (teardownFailures ??= new List<Exception>()).Add(ex);
                }

                // The session handle is taken and zeroed atomically so the native style session is
                // ended once; only missing-library errors are caught here.
                var styleSession = System.Threading.Interlocked.Exchange(ref _softwareStyleSession, 0L);
                if (styleSession != 0)
                {
                    try
                    {
                        CaptureCore.cc_software_style_end((ulong)styleSession);
                    }
                    catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
                    {
                        Logger.Error("ColorStyle", ex, "WinRT color processor cleanup unavailable");
                    }
                }
                // Pending DirectShow finalizations are taken before the MediaCapture objects are
                // released.
                var directShowRecordingFinalization = TakeDirectShowRecordingFinalization(
                    GetDirectShowRecordingOwnerId());
                var directShowReplayFinalization = TakeDirectShowReplayFinalization(
                    GetDirectShowReplayOwnerId());
                // Draining runs on the thread pool and only for a finalization whose session still
                // owns the recorder or replay.
                await Task.Run(() =>
                {
                    if (directShowRecordingFinalization is not null &&
                        GetDirectShowRecordingOwnerId() == directShowRecordingFinalization.SessionId)
                    {
                        _captureRecorder.FinalizeAndDraindirectShowRecorder(directShowRecordingFinalization);
                    }
                    if (directShowReplayFinalization is not null &&
                        GetDirectShowReplayOwnerId() == directShowReplayFinalization.SessionId)
                    {
                        _captureRecorder.FinalizeAndDraindirectShowReplay(
                            directShowReplayFinalization, legacyGraph: _dsGraph is not null);
                    }
                }).ConfigureAwait(false);
                // Reader, handler and owner are swapped to null before any await, so other code no
                // longer sees them while teardown runs.
                var frameReader = System.Threading.Interlocked.Exchange(ref _frameReader, null);
                var frameArrivedHandler = Interlocked.Exchange(ref _mediaFrameArrivedHandler, null);
                var mediaCapture = Interlocked.Exchange(ref _mediaCapture, null);
                bool previewStarted = _previewStarted;
                _previewStarted = false;

                if (frameReader is not null)
                {
                    // A new pump generation begins before unbinding, so callbacks still in flight
                    // hold an older generation.
                    BeginMediaCaptureFrameGeneration();
                    _mediaFramePublicationGate.Unbind(frameReader, () => _hasReceivedFrame = false);
                    // The reader is stopped and disposed before the MediaCapture that created it.
                    try { await frameReader.StopAsync().AsTask().ConfigureAwait(false); }
                    catch (Exception ex) { RecordStop(ex, "MC reader stop"); }
                    try { frameReader.Dispose(); }
                    catch (Exception ex) { RecordStop(ex, "MC reader dispose"); }
                }
                if (mediaCapture is not null)
                {
                    // Preview is stopped only if it was started; the flag was cleared above.
                    if (previewStarted)
                    {
                        try { await mediaCapture.StopPreviewAsync().AsTask().ConfigureAwait(false); }
                        catch (Exception ex) { RecordStop(ex, "MC preview stop"); }
                    }
                    try { mediaCapture.Dispose(); }
                    catch (Exception ex) { RecordStop(ex, "MC dispose"); }
                }
                // After every step has run, the collected failures are thrown together as one
                // AggregateException.
                if (teardownFailures is not null && teardownFailures.Count > 0)
                {
                    throw new AggregateException(
                        "One or more managed MediaCapture teardown operations failed",
                        teardownFailures);
                }
            }
            finally
            {
                _mediaFrameReaderLifecycleGate.Release();
            }
        }
    }
}

/*
 * Provides the Media Foundation and WinRT MediaCapture capture paths for the capture service. It
 * builds an audio identity key, tears down MF resources and enumerates MF native video formats. It
 * starts MediaCapture as a fallback, first by WinRT device id and then by source group.
 * Frame-arrived callbacks pass each frame through start-publication gates and hand software
 * bitmaps to _mediaCaptureFramePump, which is fenced by generation numbers. Attaching, detaching
 * and stopping a reader each begin a new generation, so callbacks still running from an older
 * reader are dropped. Stopping runs under the owner domain and _mediaFrameReaderLifecycleGate, and
 * collects every teardown failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using Windows.Foundation;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using Windows.Graphics.Imaging;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.DirectX;
using Windows.Devices.Enumeration;
using Vortice.Direct3D11;
using Vortice.MediaFoundation;
using Vortice.DXGI;
using System.IO.Pipes;
using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// Builds the key "identity|containerId|name". The identity is DevicePath when it is not
        /// blank, otherwise WinRTDeviceId, otherwise Id. The container id is best effort. For
        /// example, a null DevicePath, a WinRTDeviceId of "X", a failed lookup and the name "Mic"
        /// give "X||Mic".
        /// </summary>
        private static async Task<string> BuildNativeAudioIdentityAsync(CaptureDevice device)
        {
            string containerId = null;
            try
            {
                var details = await UsbDeviceInfoService.GetDeviceDetailsAsync(
                    device.DevicePath ?? device.Id,
                    device.WinRTDeviceId).ConfigureAwait(false);
                containerId = details?.ContainerId;
            }
            catch (Exception ex)
            {
                // A failed lookup only leaves containerId null. The identity is still returned,
                // with an empty middle segment.
                Logger.Log("NativeCore", "audio identity metadata unavailable: " + ex.Message);
            }

            string identity = string.IsNullOrWhiteSpace(device.DevicePath)
                ? device.WinRTDeviceId ?? device.Id
                : device.DevicePath;

            // Only the presence of the identity and whether it contains "VID_" are logged, not the
            // identity text itself.
            Logger.Log("NativeCore",
                $"audio identity: pathPresent={!string.IsNullOrWhiteSpace(identity)} " +
                $"vidPidPath={identity?.Contains("VID_", StringComparison.OrdinalIgnoreCase) ?? false} " +
                $"container={containerId ?? "(none)"} name='{device.Name}'");

            return $"{identity}|{containerId}|{device.Name}";
        }

        // ═══════════════════════════════════════════════════════════════
        // Strategy 1: Media Foundation
        // ═══════════════════════════════════════════════════════════════

        /// <summary>
        /// Release the Media Foundation reader and source, then the D3D11
        /// and audio-only resources.
        /// </summary>
        private void CleanupMFResources()
        {
            // The sessions are invalidated and the audio flag is cleared before the reader and
            // source are disposed. The D3D11 and audio-only resources are released only after
            // that.
            InvalidateMFVideoSession();
            InvalidateMFAudioSession();
            HasMFAudioStream = false;
            lock (_mfLifecycleLock)
            {
                // Disposal errors are swallowed so that the fields are still nulled and the rest
                // of the cleanup still runs. The nulling happens inside _mfLifecycleLock, so code
                // that holds the lock sees either live objects or null.
                try { _mfReader?.Dispose(); } catch { }
                try { _mfSource?.Dispose(); } catch { }
                _mfReader = null;
                _mfSource = null;
            }
            CleanupD3D11();
            CleanupMFAudioOnlyResources(null);
        }

        // ═══════════════════════════════════════════════════════════════
        // Format enumeration helpers (MF-based)
        // ═══════════════════════════════════════════════════════════════

        private static (int w, int h) GetMFFrameSize(IMFMediaType type)
        {
            try
            {
                // FrameSize packs the width into the high 32 bits and the height into the low 32
                // bits. For 1920x1080 the packed value is 0x0000078000000438, giving w=1920 and
                // h=1080. A missing attribute throws and yields (0,0), which TryEnumMFFormats
                // skips.
                var packed = type.GetUInt64(MediaTypeAttributeKeys.FrameSize);
                int w = (int)(packed >> 32);
                int h = (int)(packed & 0xFFFFFFFF);
                return (w, h);
            }
            catch { return (0, 0); }
        }

        /// <summary>Extract frame rate as fps from the media type attributes.</summary>
        private static double GetMFFrameRate(IMFMediaType type)
        {
            try
            {
                // FrameRate packs the numerator into the high half and the denominator into the
                // low half. For example, 30000/1001 gives about 29.97. A zero denominator or a
                // missing attribute gives 0.
                var packed = type.GetUInt64(MediaTypeAttributeKeys.FrameRate);
                int numerator = (int)(packed >> 32);
                int denominator = (int)(packed & 0xFFFFFFFF);
                return denominator > 0 ? (double)numerator / denominator : 0;
            }
            catch { return 0; }
        }

        /// <summary>Get a human-readable pixel format name from the subtype GUID.</summary>
        private static string GetMFSubtype(IMFMediaType type)
        {
            try
            {
                var subtype = type.GetGUID(MediaTypeAttributeKeys.Subtype);
                if (subtype == VideoFormatGuids.NV12) return "NV12";
                if (subtype == VideoFormatGuids.YUY2) return "YUY2";
                if (subtype == MFVideoFormat_RGB32) return "RGB32";
                if (subtype == MFVideoFormat_RGB24) return "RGB24";
                if (subtype == VideoFormatGuids.Uyvy) return "UYVY";
                if (subtype == VideoFormatGuids.Mjpg) return "MJPG";
                // An unrecognised subtype is labelled with the first 8 hex digits of the GUID's
                // default string form.
                return subtype.ToString().Substring(0, 8);
            }
            catch { return "?"; }
        }

        /// <summary>
        /// Enumerate the native Media Foundation formats exposed by this device.
        /// </summary>
        private static List<MediaFormat> TryEnumMFFormats(CaptureDevice device)
        {
            var formats = new List<MediaFormat>();
            // A negative MFActivateIndex means the device has no MF activation, so the method
            // returns an empty list without touching Media Foundation.
            if (device.MFActivateIndex < 0) return formats;

            // Find the IMFActivate for this device
            try
            {
                using var activates = MediaFactory.MFEnumVideoDeviceSources();
                var list = activates.ToList();
                // The stored index is applied to a freshly enumerated list. An index at or past
                // the end returns an empty list.
                if (device.MFActivateIndex >= list.Count) return formats;

                var source = list[device.MFActivateIndex].ActivateObject<IMFMediaSource>();
                try
                {
                    using var reader = MediaFactory.MFCreateSourceReaderFromMediaSource(source, null);

                    // The loop has no upper bound. Any exception from GetNativeMediaType or the
                    // helpers ends it, and the formats collected so far are kept.
                    for (int i = 0; ; i++)
                    {
                        try
                        {
                            using var nativeType = reader.GetNativeMediaType(
                                SourceReaderIndex.FirstVideoStream, i);

                            var (w, h) = GetMFFrameSize(nativeType);
                            double fps = GetMFFrameRate(nativeType);
                            string pf = GetMFSubtype(nativeType);

                            // Types without a usable frame size (0x0) are skipped rather than
                            // added.
                            if (w > 0 && h > 0)
                            {
                                // A native MF type carries a single rate, so MinFrameRate and
                                // MaxFrameRate are both set to it.
                                formats.Add(new MediaFormat
                                {
                                    Width = w,
                                    Height = h,
                                    MinFrameRate = fps,
                                    MaxFrameRate = fps,
                                    PixelFormat = pf
                                });
                            }
                        }
                        catch
                        {
                            break; // index out of range = done enumerating
                        }
                    }
                    Logger.Log("Capture", $"MF: Enumerated {formats.Count} formats for {device.Name}");
                }
                finally
                {
                    // The activated source is disposed even if reader creation or enumeration
                    // throws. Outer failures are logged, and the partial or empty list is still
                    // returned.
                    source?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Capture", "MF format enumeration failed: " + ex.Message);
            }

            return formats;
        }

        // ═══════════════════════════════════════════════════════════════
        // Strategy 2: MediaCapture (WinRT)
        // ═══════════════════════════════════════════════════════════════

        private async Task<bool> TryMediaCaptureAsync(
            CaptureDevice device, int width, int height,
            double fps, string? preferredPixelFormat,
            CaptureSessionSnapshot captureSession)
        {
            // Counts MediaCapture start attempts that are in progress. The decrement sits in
            // finally, so the count drops back even when the start throws.
            Interlocked.Increment(ref _managedMediaCaptureStartInFlight);
            try
            {
                return await TryMediaCaptureCoreAsync(
                    device, width, height, fps, preferredPixelFormat, captureSession);
            }
            finally
            {
                Interlocked.Decrement(ref _managedMediaCaptureStartInFlight);
            }
        }

        private async Task<bool> TryMediaCaptureCoreAsync(
            CaptureDevice device, int width, int height,
            double fps, string? preferredPixelFormat,
            CaptureSessionSnapshot captureSession)
        {
            // A poisoned owner domain blocks any start. The capture session is checked again after
            // each failed attempt, labelled by stage, before the next strategy is tried.
            _mediaCaptureOwnerDomain.ThrowIfPoisoned();
            EnsureCaptureSessionCurrent(captureSession, "media_capture_entry");
            Logger.Log("Capture", "── Strategy 2: MediaCapture (fallback) ──");

            // The device-id attempt runs only when a WinRT id exists. The source-group attempt
            // runs whenever that attempt is skipped or fails.
            if (!string.IsNullOrWhiteSpace(device.WinRTDeviceId))
            {
                if (await TryMCWithDeviceIdAsync(
                    device.WinRTDeviceId, width, height, fps, preferredPixelFormat, captureSession))
                    return true;
                EnsureCaptureSessionCurrent(captureSession, "media_capture_device_id");
            }

            if (await TryMCWithSourceGroupAsync(device, width, height, fps, preferredPixelFormat, captureSession))
                return true;
            EnsureCaptureSessionCurrent(captureSession, "media_capture_source_group");

            return false;
        }

        private TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs> CreateMCFrameArrivedHandler(
            MediaFrameReader frameReader,
            CaptureSessionSnapshot captureSession)
        {
            // Calling this begins a new pump generation. The closure captures the reader, the
            // session and that generation, so callbacks carry the generation they were registered
            // under.
            var readerGeneration = BeginMediaCaptureFrameGeneration(captureSession.Generation);
            return (sender, args) => OnMCFrameArrived(
                sender,
                args,
                frameReader,
                captureSession,
                readerGeneration);
        }

        private bool TryPublishMediaCaptureStartFrame(
            MediaFrameReader expectedReader,
            CaptureSessionSnapshot captureSession,
            Action publish)
        {
            // With no start context for this session, nothing is published and the method returns
            // false.
            var publicationContext = CaptureStartContext(captureSession);
            if (publicationContext == null)
            {
                return false;
            }

            var readerPublished = false;
            // The method succeeds only if the outer start publication completes and the gate also
            // accepts expectedReader. readerPublished stays false if the callback never runs.
            var publicationCompleted = TryPublishCaptureStart(
                captureSession,
                publicationContext,
                () =>
                {
                    readerPublished = _mediaFramePublicationGate.TryPublish(
                        expectedReader,
                        captureSession,
                        publish);
                });
            return publicationCompleted && readerPublished;
        }

        private void OnMCFrameArrived(MediaFrameReader sender, MediaFrameArrivedEventArgs args,
            MediaFrameReader expectedReader, CaptureSessionSnapshot captureSession, long generation)
        {
            // A first pass with a no-op publish drops callbacks from a different reader, or for a
            // session or reader that can no longer publish. This happens before any frame is
            // acquired.
            if (!ReferenceEquals(sender, expectedReader) || !TryPublishMediaCaptureStartFrame(
                    expectedReader,
                    captureSession,
                    static () => { }))
            {
                return;
            }

            try
            {
                // Detach, re-attach and stop all advance the pump generation, so late callbacks
                // from a replaced reader return here.
                if (!_mediaCaptureFramePump.IsCurrent(generation))
                    return;

                var callbackStartedTicks = Stopwatch.GetTimestamp();
                RecordMediaCaptureCallbackEntry(generation, callbackStartedTicks);
                using var frameRef = sender.TryAcquireLatestFrame();
                if (frameRef?.VideoMediaFrame == null)
                    return;

                Nullable<TimeSpan> frameTimestamp = frameRef.SystemRelativeTime;
                if (frameTimestamp.HasValue)
                {
                    RecordMediaCaptureSourceTimestamp(
                        generation,
                        frameTimestamp.GetValueOrDefault().Ticks);
                }
                // Converts SystemRelativeTime from 100 ns ticks to Stopwatch ticks by multiplying
                // by Frequency/10^7. For example, with Frequency 3,000,000, 1,000,000 ticks (0.1
                // s) become 300,000. Overflow throws and is logged by the catch below. Without a
                // source time, the current Stopwatch time is used instead.
                var timestamp = frameTimestamp.HasValue
                    ? checked((long)Math.Round(
                        frameTimestamp.GetValueOrDefault().Ticks *
                        (Stopwatch.Frequency / (double)TimeSpan.TicksPerSecond)))
                    : Stopwatch.GetTimestamp();

                // -- Path 0: SoftwareBitmap --
                var bitmap = frameRef.VideoMediaFrame.SoftwareBitmap;
                // The SoftwareBitmap path is preferred. The Direct3D surface is used only when the
                // frame carries no bitmap.
                if (bitmap != null)
                {
                    RecordMediaCaptureAcquireBitmapDuration(
                        generation,
                        callbackStartedTicks,
                        Stopwatch.GetTimestamp());
                    try
                    {
                        // First-frame bookkeeping runs inside the publication gate. Width and
                        // height are taken only from the first frame, and PixelFormat and
                        // ColorSpace are filled only if PixelFormat is still empty.
                        if (!TryPublishMediaCaptureStartFrame(
                            expectedReader,
                            captureSession,
                            () =>
                            {
                                RecordMediaCaptureArrival(
                                    generation,
                                    $"{bitmap.BitmapPixelFormat}/{bitmap.BitmapAlphaMode}");
                                if (!_hasReceivedFrame)
                                {
                                    Logger.Log("Capture", $"MC: ★ First frame: {bitmap.PixelWidth}x{bitmap.PixelHeight} " +
                                        $"({bitmap.BitmapPixelFormat}/{bitmap.BitmapAlphaMode}) " +
                                        $"pumpGeneration={generation}");
                                    CurrentWidth = bitmap.PixelWidth;
                                    CurrentHeight = bitmap.PixelHeight;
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

                        var frame = new CapturedSoftwareFrame(bitmap, timestamp, captureSession);
                        // Nulling the local hands ownership of the bitmap to the frame. The
                        // finally block therefore disposes it only when it was not handed off, for
                        // example when publication was rejected or the constructor threw.
                        bitmap = null;
                        _mediaCaptureFramePump.Enqueue(frame, generation);
                    }
                    finally
                    {
                        bitmap?.Dispose();
                    }
                    // Returning here keeps a frame that had a bitmap from also going down the
                    // surface path.
                    return;
                }

                // -- Path 1: Direct3DSurface → CopyFromSurface → process --
                var surface = frameRef.VideoMediaFrame.Direct3DSurface;
                try
                {
                    if (surface != null)
                    {
                        if (!TryPublishMediaCaptureStartFrame(
                            expectedReader,
                            captureSession,
                            () =>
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

                        // Copy the GPU surface into a SoftwareBitmap for processing.
                        var copiedBitmap = SoftwareBitmap.CreateCopyFromSurfaceAsync(
                            surface, BitmapAlphaMode.Premultiplied).AsTask().GetAwaiter().GetResult();
                        RecordMediaCaptureAcquireBitmapDuration(
                            generation,
                            callbackStartedTicks,
                            Stopwatch.GetTimestamp());
                        _mediaCaptureFramePump.Enqueue(
                            new CapturedSoftwareFrame(copiedBitmap, timestamp, captureSession),
                            generation);
                    }
                }
                finally
                {
                    surface?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Errors raised while a stop is requested are not logged. Exceptions never escape
                // the event handler.
                if (!_mfStopRequested)
                    Logger.Log("Capture", "MC frame error: " + ex.Message);
            }
        }

        private void AttachMediaCaptureFrameReader(MediaFrameReader reader)
        {
            var captureSession = _captureSessionGate.Current;
            var readerGeneration = BeginMediaCaptureFrameGeneration(captureSession.Generation);

            // The handler is kept in a field because DetachMediaCaptureFrameReader must
            // unsubscribe this exact delegate instance. The session comes from
            // _captureSessionGate.Current at attach time.
            _mediaCaptureFrameArrivedHandler = (sender, args) => OnMCFrameArrived(
                sender,
                args,
                reader,
                captureSession,
                readerGeneration);
            reader.FrameArrived += _mediaCaptureFrameArrivedHandler;

            Logger.Log("Capture",
                $"MC pump: attached generation={readerGeneration} mode=single_slot_latest_wins");
        }

        private void DetachMediaCaptureFrameReader(MediaFrameReader reader)
        {
            var handler = _mediaCaptureFrameArrivedHandler;
            // The field is cleared before unsubscribing, so a second detach finds null and skips
            // the removal.
            _mediaCaptureFrameArrivedHandler = null;
            if (handler != null)
                reader.FrameArrived -= handler;
            // Beginning a generation with session generation 0 fences callbacks that are already
            // in flight for the detached reader.
            var fenceGeneration = BeginMediaCaptureFrameGeneration();
            Logger.Log("Capture", $"MC pump: detached; fenced through generation={fenceGeneration}");
        }

        private long BeginMediaCaptureFrameGeneration(long captureSessionGeneration = 0)
        {
            // A new generation resets the arrival, gap and log-time fields and the input format.
            // The first arrival afterwards therefore computes no gap across readers and logs at
            // once, because the last log time is 0.
            var generation = _mediaCaptureFramePump.BeginGeneration();
            Interlocked.Exchange(ref _mediaCaptureLastAcquiredArrivalTicks, 0);
            Interlocked.Exchange(ref _mediaCaptureLastAcquiredArrivalGapTicks, 0);
            Interlocked.Exchange(ref _mediaCaptureLastPumpLogTicks, 0);
            Interlocked.Exchange(ref _mediaCaptureInputFormat, "unavailable");
            ResetManagedCaptureTimingEvidence(captureSessionGeneration, generation);
            return generation;
        }

        private void ProcessMediaCaptureFrame(CapturedSoftwareFrame frame, long generation)
        {
            var processStartedTicks = Stopwatch.GetTimestamp();
            try
            {
                ProcessFrame(frame.Bitmap, frame.Timestamp, frame.CaptureSession, generation);
            }
            finally
            {
                // Processing time is recorded in finally, so it is captured even when ProcessFrame
                // throws.
                RecordMediaCaptureProcessDuration(
                    generation,
                    processStartedTicks,
                    Stopwatch.GetTimestamp());
            }
        }

        private void RecordMediaCaptureArrival(long generation, string inputFormat)
        {
            static string Milliseconds(double? value) =>
                value.HasValue ? $"{value.Value:F2}ms" : "unavailable";
            static string FramesPerSecond(double? value) =>
                value.HasValue ? $"{value.Value:F2}" : "unavailable";

            var arrivalTicks = Stopwatch.GetTimestamp();
            var previousArrivalTicks = Interlocked.Exchange(
                ref _mediaCaptureLastAcquiredArrivalTicks,
                arrivalTicks);
            // A gap is stored only when there was a previous arrival in this generation. At 30 fps
            // the gap is about Frequency/30 ticks.
            if (previousArrivalTicks > 0)
                Interlocked.Exchange(
                    ref _mediaCaptureLastAcquiredArrivalGapTicks,
                    arrivalTicks - previousArrivalTicks);
            Interlocked.Exchange(ref _mediaCaptureInputFormat, inputFormat);

            // Emit one bounded health line at most every five seconds.
            var lastPumpLogTicks = Interlocked.Read(in _mediaCaptureLastPumpLogTicks);
            // Throttles the log to once every 5 seconds. For example, with Frequency 10^7, a last
            // log at 100,000,000 and an arrival at 140,000,000, the difference of 4×10^7 is under
            // 5×10^7, so nothing is logged.
            if (lastPumpLogTicks != 0 && arrivalTicks - lastPumpLogTicks < Stopwatch.Frequency * 5)
                return;
            // When concurrent arrivals pass the time check, the CompareExchange lets only the one
            // that still sees the old value write the log. The others return.
            if (Interlocked.CompareExchange(
                    ref _mediaCaptureLastPumpLogTicks,
                    arrivalTicks,
                    lastPumpLogTicks) != lastPumpLogTicks)
                return;

            var snap = _mediaCaptureFramePump.Snapshot();
            var evidence = ReadManagedCaptureTimingEvidenceForReader(generation);
            var gapTicks = Interlocked.Read(in _mediaCaptureLastAcquiredArrivalGapTicks);
            // Converts the gap to milliseconds. For example, 333,333 ticks at a Frequency of 10^7
            // is 33.33 ms; no gap gives 0.
            var arrivalGapMs = gapTicks > 0
                ? (gapTicks * 1000.0) / Stopwatch.Frequency
                : 0;
            // A missing callback interval prints as 0.00ms. The other values print "unavailable"
            // when they are absent.
            var callbackMs = evidence.CallbackIntervalMilliseconds.GetValueOrDefault();
            Logger.Log("Capture",
                $"MC pump: generation={generation} " +
                $"input={_mediaCaptureInputFormat} arrival={arrivalGapMs:F2}ms " +
                $"callback={callbackMs:F2}ms " +
                $"callbackFps={FramesPerSecond(evidence.CallbackFramesPerSecond)} " +
                $"source={Milliseconds(evidence.SourceFrameIntervalMilliseconds)} " +
                $"sourceFps={FramesPerSecond(evidence.SourceFramesPerSecond)} " +
                $"acquireBitmap={Milliseconds(evidence.AcquireBitmapMilliseconds)} " +
                $"processTotal={Milliseconds(evidence.ProcessTotalMilliseconds)} " +
                $"uiHandoff={Milliseconds(evidence.UiHandoffMilliseconds)} " +
                $"active={snap.ActiveConsumers} pending={snap.Pending} " +
                $"processed={snap.Processed} replaced={snap.Replaced} " +
                $"stale={snap.Stale} faults={snap.Faulted} " +
                $"maxConcurrency={snap.MaxConcurrency} " +
                $"maxPending={snap.MaxPending}");
        }

        /// <summary>
        /// Create a MediaCapture owner and publish it as the primary owner.
        /// A rejected owner is disposed; if that fails, the owner domain is
        /// poisoned and an application restart is requested.
        /// </summary>
        private MediaCapture CreatePrimaryMediaCaptureOwner()
        {
            SelvoNor.CoreLogic.ApplicationRestartCoordinator.ThrowIfRestartBlocked(
                "managed MediaCapture owner creation");

            // The generation is captured before construction. If another publication advances the
            // domain meanwhile, TryPublish rejects this owner and _mediaCapture is left unchanged.
            var ownerGeneration = _mediaCaptureOwnerDomain.CaptureGeneration();
            var owner = new MediaCapture();
            if (_mediaCaptureOwnerDomain.TryPublish(ownerGeneration, () => _mediaCapture = owner))
                return owner;

            try
            {
                owner.Dispose();
            }
            catch (Exception ex)
            {
                var failure = _mediaCaptureOwnerDomain.PoisonOwnerDisposalFailure(
                    "rejected primary owner publication",
                    ex);
                Logger.Error("Capture", ex,
                    "Rejected MediaCapture owner could not be disposed; replacement is blocked");
                SelvoNor.CoreLogic.ApplicationRestartCoordinator.Request(
                    "managed-media-capture-rejected-owner-dispose-failed");
                throw failure;
            }

            // After a successful disposal of the rejected owner, a domain poisoned elsewhere
            // reports its own failure first. Otherwise the caller gets a superseded error.
            _mediaCaptureOwnerDomain.ThrowIfPoisoned();
            throw new InvalidOperationException(
                "managed MediaCapture owner publication was superseded");
        }

        private async Task StopMediaCaptureAsync(bool requestProcessRestartOnFailure = true)
        {
            try
            {
                // The core teardown runs through the owner domain. A
                // NativeRestartRequiredException is rethrown in both cases, but a restart is
                // requested only when the flag is true. Other exceptions pass through unchanged.
                await _mediaCaptureOwnerDomain.StopAsync(
                    "primary WinRT MediaCapture stop",
                    StopMediaCaptureCoreAsync).ConfigureAwait(false);
            }
            catch (NativeRestartRequiredException ex)
            {
                Logger.Error("Capture", ex, requestProcessRestartOnFailure
                    ? "MC teardown did not quiesce; poisoning owner and requesting process restart"
                    : "MC teardown did not quiesce during shutdown; poisoning owner without relaunch");
                if (requestProcessRestartOnFailure)
                {
                    SelvoNor.CoreLogic.ApplicationRestartCoordinator.Request(
                        "managed-media-capture-stop-unquiesced");
                }
                throw;
            }
        }

        private async Task StopMediaCaptureCoreAsync()
        {
            // Serialises teardown with other frame-reader lifecycle work. The gate is released in
            // finally even if teardown throws.
            await _mediaFrameReaderLifecycleGate.WaitAsync().ConfigureAwait(false);
            try
            {
                List<Exception>? teardownFailures = null;
                // Each failure is logged and collected, so later steps still run. All of them are
                // reported together at the end.
                void RecordTeardownFailure(Exception ex, string operation)
                {
                    teardownFailures ??= new List<Exception>();
                    teardownFailures.Add(ex);
                    Logger.Error("Capture", ex, operation);
                }

                // Detach Software-Style before releasing capture owners.
                var styleSession = System.Threading.Interlocked.Exchange(ref _softwareStyleSession, 0);
                if (styleSession != 0)
                {
                    try { CaptureCore.cc_software_style_end((ulong)styleSession); }
                    catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
                    { Logger.Error("ColorStyle", ex, "WinRT color processor cleanup unavailable"); }
                }

                // Detach the DirectShow recording and replay owners.
                var directShowRecordingFinalization = TakeDirectShowRecordingFinalization(
                    GetDirectShowRecordingOwnerId());
                var directShowReplayFinalization = TakeDirectShowReplayFinalization(
                    GetDirectShowReplayOwnerId());

                // Finalize them on a worker thread.
                await Task.Run(
                    () => FinalizeDirectShowTransferOwners(
                        directShowRecordingFinalization,
                        directShowReplayFinalization)).ConfigureAwait(false);

                // Swap shared fields out immediately.
                var frameReader = System.Threading.Interlocked.Exchange(ref _frameReader, null);
                var frameArrivedHandler = System.Threading.Interlocked.Exchange(
                    ref _mediaFrameArrivedHandler,
                    null);
                var mediaCapture = System.Threading.Interlocked.Exchange(
                    ref _mediaCapture,
                    null);
                // The preview flag is read and cleared together, so StopPreviewAsync is called
                // only if preview had been started.
                var previewStarted = _previewStarted;
                _previewStarted = false;

                if (frameReader != null)
                {
                    // The fence generation is begun first, so callbacks still arriving from this
                    // reader are dropped. Then the reader is unbound from the publication gate,
                    // stopped and disposed, all before MediaCapture is disposed.
                    BeginMediaCaptureFrameGeneration(0);
                    _mediaFramePublicationGate.Unbind(frameReader, () => { });
                    try { await frameReader.StopAsync().AsTask().ConfigureAwait(false); }
                    catch (Exception ex) { RecordTeardownFailure(ex, "MC reader stop"); }
                    try { frameReader.Dispose(); }
                    catch (Exception ex) { RecordTeardownFailure(ex, "MC reader dispose"); }
                }
                if (mediaCapture != null)
                {
                    if (previewStarted)
                    {
                        try { await mediaCapture.StopPreviewAsync().AsTask().ConfigureAwait(false); }
                        catch (Exception ex) { RecordTeardownFailure(ex, "MC preview stop"); }
                    }
                    try { mediaCapture.Dispose(); }
                    catch (Exception ex) { RecordTeardownFailure(ex, "MC dispose"); }
                }

                // Report every collected teardown failure.
                if (teardownFailures != null && teardownFailures.Count > 0)
                {
                    // Thrown only after every step has been attempted. It carries all the
                    // collected exceptions in the order they occurred.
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

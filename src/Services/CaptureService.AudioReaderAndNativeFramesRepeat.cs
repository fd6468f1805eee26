/*
 * Holds several parts of the capture service: an NV12-to-BGRA converter that fills a reusable
 * buffer and wraps it in a SoftwareBitmap, a registry check for virtual-machine firmware, a Media
 * Foundation audio read loop, teardown of the audio-only session, and the handlers for frames and
 * heartbeats raised by native code. The audio loop and its teardown share a generation counter, so
 * a loop whose generation is no longer current stops and discards samples. Native frame and
 * heartbeat callbacks are checked against the current NativeFrameSessionBinding and native
 * generation, then run through a publication gate (capture-session context or phone-source lock)
 * before any shared state changes.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Windows.Graphics.Imaging;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using Vortice.MediaFoundation;

namespace SelvoNor.Services
{
    /// <summary>
    /// Video capture service using Media Foundation IMFSourceReader.
    /// Works with virtual HDMI devices (Elgato Virtual Camera, MacroSilicon CAM2USB-HDR VIDEO).
    /// Both audio and video are managed by the same source reader instance.
    /// </summary>
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// Returns null if the buffer is too short or conversion throws. The Y plane is w*h bytes
        /// and the interleaved UV plane is half that, so 1920x1080 needs 3,110,400 bytes. Rows are
        /// read at a stride equal to w.
        /// </summary>
        private SoftwareBitmap? ConvertNV12ToBgraFast(IntPtr srcPtr, int bufferLength, int w, int h)
        {
            int nv12Size = w * h * 3 / 2;
            if (bufferLength < nv12Size) return null;

            try
            {
                // Copy NV12 data to managed buffer
                if (_nv12Buffer == null || _nv12Buffer.Length < nv12Size)
                    _nv12Buffer = new byte[nv12Size];
                // The NV12 buffer only grows, so a smaller frame reuses the larger array and
                // copies just nv12Size bytes.
                Marshal.Copy(srcPtr, _nv12Buffer, 0, nv12Size);

                // Reuse BGRA buffer
                int bgraSize = w * h * 4;
                // This buffer is kept at exactly w*h*4 because the whole array is copied into the
                // bitmap, so a size change forces a new array.
                if (_flipBuffer == null || _flipBuffer.Length != bgraSize)
                    _flipBuffer = new byte[bgraSize];

                int yPlaneSize = w * h;
                var src = _nv12Buffer;
                var dst = _flipBuffer;

                // Parallel conversion: process rows across CPU cores, write directly to BGRA buffer
                Parallel.For(0, h, row =>
                {
                    // Each row writes only its own slice of dst, so rows can run in parallel
                    // without locking.
                    int yRowStart = row * w;                    // Y plane row
                    // One UV row serves two Y rows: rows 4 and 5 both read UV row 2 at yPlaneSize
                    // + 2*w.
                    int uvRow = yPlaneSize + (row / 2) * w;     // UV plane row
                    int dstRowStart = row * w * 4;              // BGRA row start

                    // Columns step by two because each U,V pair is shared by two neighbouring
                    // pixels.
                    for (int col = 0; col < w; col += 2)
                    {
                        // Shared UV for both pixels
                        int u = src[uvRow + col] - 128;
                        // Centering U and V at 128 makes neutral chroma zero, so U=V=128 gives
                        // B=G=R=Y.
                        int v = src[uvRow + col + 1] - 128;

                        // BT.601 coefficients
                        int rAdj = (v * 359) >> 8;
                        int gAdj = (u * 88 + v * 183) >> 8;
                        int bAdj = (u * 454) >> 8;

                        // Pixel 1
                        int y0 = src[yRowStart + col];
                        // Write BGRA directly (B=index+0, G=+1, R=+2, A=+3) into destination buffer
                        int dstIdx = dstRowStart + col * 4; // Interleaved BGRA
                        // Clamping keeps overshoot in byte range: y0=240 with bAdj=40 stores 255,
                        // not a wrapped 24.
                        dst[dstIdx]     = (byte)Math.Clamp(y0 + bAdj, 0, 255);
                        dst[dstIdx + 1] = (byte)Math.Clamp(y0 - gAdj, 0, 255);
                        dst[dstIdx + 2] = (byte)Math.Clamp(y0 + rAdj, 0, 255);
                        // Alpha is always 255, so the premultiplied bitmap's colour values equal
                        // the straight ones.
                        dst[dstIdx + 3] = 255;

                        // Pixel 2
                        if (col + 1 < w)
                        {
                            int y1 = src[yRowStart + col + 1];
                            int dstIdx1 = dstIdx + 4; // Next pixel BGRA start
                            dst[dstIdx1]     = (byte)Math.Clamp(y1 + bAdj, 0, 255);
                            dst[dstIdx1 + 1] = (byte)Math.Clamp(y1 - gAdj, 0, 255);
                            dst[dstIdx1 + 2] = (byte)Math.Clamp(y1 + rAdj, 0, 255);
                            dst[dstIdx1 + 3] = 255;
                        }
                    }
                });

                var bitmap = new SoftwareBitmap(
                    Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
                    w, h, Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied);
                bitmap.CopyFromBuffer(_flipBuffer.AsBuffer());
                return bitmap;
            }
            catch (Exception ex)
            {
                // Failures are logged only while no frame has yet been received; later ones just
                // return null.
                if (!_hasReceivedFrame) Logger.Log("Capture", $"NV12→BGRA failed: {ex.Message}");
                return null;
            }
        }

        private static bool IsRunningInVM()
        {
            try
            {
                // Both values are read from this firmware key and matched case-insensitively as
                // substrings against the listed vendor strings.
                const string biosKey = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";

                // A missing value yields the default "", and a non-string value becomes "" through
                // the cast, so neither throws.
                var manufacturer = Registry.GetValue(biosKey, "SystemManufacturer", "") as string ?? "";
                if (manufacturer.Contains("Parallels", StringComparison.OrdinalIgnoreCase) ||
                    manufacturer.Contains("innotek", StringComparison.OrdinalIgnoreCase) ||
                    manufacturer.Contains("VMware", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                var product = Registry.GetValue(biosKey, "SystemProductName", "") as string ?? "";
                if (product.Contains("Parallels", StringComparison.OrdinalIgnoreCase) ||
                    product.Contains("VirtualBox", StringComparison.OrdinalIgnoreCase) ||
                    product.Contains("VMware", StringComparison.OrdinalIgnoreCase) ||
                    product.Contains("Virtual Machine", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            }
            catch
            {
                // Any registry failure is treated as not running in a virtual machine.
                return false;
            }
        }

        // ── MFT-only audio reading loop (no D3D11 — pure audio extraction) ──
        private void MFAudioReadingLoop(IMFSourceReader reader, long sessionGeneration)
        {
            // Runs until the generation stops being current, end of stream, more than 30
            // consecutive failures, reader disposal or an error that needs an audio reboot.
            Logger.Log("Capture", $"MF: Audio reading loop started generation={sessionGeneration}");
            int errorCount = 0;
            while (IsMFAudioSessionCurrent(sessionGeneration))
            {
                try
                {
                    // ReadSample blocks, so the session may be replaced while waiting. The check
                    // after it drops a sample from a stale session.
                    var sample = reader.ReadSample(
                        SourceReaderIndex.FirstAudioStream, 0, out _, out var flags, out _);
                    if (!IsMFAudioSessionCurrent(sessionGeneration))
                    {
                        sample?.Dispose();
                        break;
                    }

                    if ((flags & SourceReaderFlag.Endofstream) != 0)
                    {
                        Logger.Log("Capture", "MF: Audio EndOfStream");
                        break;
                    }

                    // An error flag counts toward the same limit as thrown errors. Short 10 ms
                    // pauses allow about 31 retries before the loop ends.
                    if ((flags & SourceReaderFlag.Error) != 0)
                    {
                        errorCount++;
                        if (errorCount > 30) break;
                        Thread.Sleep(10);
                        continue;
                    }

                    // A null sample neither counts as an error nor resets the counter.
                    if (sample == null) continue;

                    errorCount = 0;

                    try
                    {
                        using var mediaBuffer = sample.ConvertToContiguousBuffer();
                        // The buffer stays locked until the finally block unlocks it, which also
                        // runs when a copy or event handler throws.
                        mediaBuffer.Lock(out var bufPtr, out _, out var currentLength);
                        try
                        {
                            if (currentLength > 0)
                            {
                                // Each event gets its own array of exactly currentLength bytes, so
                                // consumers can keep it after the media buffer is unlocked.
                                ReportAudioReadyIfNeeded();
                                // Copy raw audio data for MFT-only mode
                                var pcmData = new byte[currentLength];
                                Marshal.Copy(bufPtr, pcmData, 0, currentLength);

                                // Also write to recorder if active
                                var capturedQueue = _writeQueue;
                                // The queue field is read once into a local so a concurrent swap
                                // cannot change it between the check and the enqueue.
                                if (capturedQueue != null && !capturedQueue.IsAddingCompleted)
                                {
                                    if (_sinkRecorder != null || _replayRecorder != null)
                                    {
                                        // The recorder gets a separate pooled copy. A rented array
                                        // may be longer than currentLength, so the length travels
                                        // with the item.
                                        var pcmCopy = ArrayPool<byte>.Shared.Rent(currentLength);
                                        System.Buffer.BlockCopy(pcmData, 0, pcmCopy, 0, currentLength);
                                        try
                                        {
                                            var audioItem = CreateWriteItem(pcmCopy, currentLength, false, true);
                                            // If the enqueue is refused, the rented array goes
                                            // back to the pool here. Otherwise the queued item
                                            // holds it.
                                            if (!TryEnqueueWriteItem(capturedQueue, audioItem))
                                                ArrayPool<byte>.Shared.Return(pcmCopy);
                                        }
                                        catch (InvalidOperationException)
                                        {
                                            // Adding can throw when the queue is completed after
                                            // the IsAddingCompleted check. The rented array is
                                            // returned then too.
                                            ArrayPool<byte>.Shared.Return(pcmCopy);
                                        }
                                    }
                                }

                                // Fire audio event for MFT-only consumers
                                if (IsMFAudioSessionCurrent(sessionGeneration))
                                {
                                    MFAudioDataAvailable?.Invoke(
                                        this,
                                        new MFAudioDataEventArgs(pcmData, currentLength, sessionGeneration));
                                }
                            }
                        }
                        finally
                        {
                            mediaBuffer.Unlock();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Buffer errors are logged and the sample is still disposed below. Only a
                        // reboot-class error on the current session flags a reboot.
                        if (IsAudioRebootRequired(ex) && IsMFAudioSessionCurrent(sessionGeneration))
                        {
                            MarkAudioRebootRequired("audio sample buffer", ex, sessionGeneration);
                        }
                        Logger.Log("Capture", $"MF: Audio buffer error: {ex.Message}");
                    }

                    // Reached after both success and a caught buffer error, so each sample handled
                    // here is disposed.
                    sample.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // The reader was disposed under the loop, so reading cannot continue.
                    break;
                }
                catch (Exception ex)
                {
                    if (!IsMFAudioSessionCurrent(sessionGeneration)) break;
                    // A reboot-class read error is flagged once and ends the loop instead of being
                    // retried.
                    if (IsAudioRebootRequired(ex))
                    {
                        MarkAudioRebootRequired("audio sample read", ex, sessionGeneration);
                        break;
                    }
                    errorCount++;
                    if (errorCount > 30) break;
                    // Thrown read errors wait 50 ms, longer than the 10 ms for flagged errors.
                    Thread.Sleep(50);
                }
            }
            Logger.Log("Capture", $"MF: Audio reading loop ended generation={sessionGeneration}");
        }

        private void CleanupMFAudioOnlyResources(MFAudioOnlySession? owner = null)
        {
            MFAudioOnlySession? session;
            lock (_mfLifecycleLock)
            {
                // A caller naming a session that is no longer current disposes only that session
                // and leaves the current one and all counters untouched.
                if (owner != null && !ReferenceEquals(_mfAudioOnlySession, owner))
                {
                    session = owner;
                }
                else
                {
                    // Clearing the field, setting the stop flag and publishing a new generation
                    // happen together under the lock, so loops started with an older generation
                    // see themselves as stale.
                    session = _mfAudioOnlySession;
                    _mfAudioOnlySession = null;
                    _mfAudioStopRequested = true;
                    long epoch = Interlocked.Increment(ref _audioSessionGeneration);
                    Volatile.Write(ref _mfAudioSessionGeneration, epoch);
                    Interlocked.Increment(ref _mfAudioOnlyOperationToken);
                }
            }
            // Disposal runs outside the lock. With no owner and no current session, only the
            // counters and stop flag change.
            session?.DisposeResources(message => Logger.Log("Capture", message));
        }

        public bool IsNativePreviewOccluded
        {
            get
            {
                var heartbeat = Volatile.Read(ref _nativePreviewHeartbeat);
                var binding = Volatile.Read(ref _nativeFrameSessionBinding);
                // Reports occlusion only for a heartbeat from the current source generation that
                // carries this specific present result.
                if (!IsCapturing || binding is null || heartbeat is null ||
                    heartbeat.Generation != binding.SourceGeneration ||
                    heartbeat.PresentResult != 0x087A_0001)
                {
                    return false;
                }
                long age = Environment.TickCount64 - heartbeat.At;
                // The heartbeat must be under 2 seconds old: recorded at T, it counts at T+1500
                // but not at T+2500. A negative age (clock skew) returns false.
                return age >= 0 && age < 2_000;
            }
        }

        /// <summary>
        /// Interlocked.Read keeps the 64-bit read atomic on 32-bit processes.
        /// </summary>
        public long PreviewFrameHeartbeatSequence => Interlocked.Read(ref _nativeFrameHeartbeatSequence);

        // NativeCallbacks delegates are consumed from the native dispatcher.
        private void OnNativeFrameHeartbeatFromNative(
            ulong sourceGeneration, int width, int height, long timestamp, int presentResult)
        {
            // Heartbeats for a missing or replaced binding, or while not capturing, are ignored.
            var binding = Volatile.Read(ref _nativeFrameSessionBinding);
            if (binding is null || binding.SourceGeneration != sourceGeneration || !IsCapturing) return;
            try
            {
                // Native code has the final word on whether the generation is still presented. A
                // missing native library or entry point makes the heartbeat a no-op instead of an
                // exception in the callback.
                if (CaptureCore.cc_is_presentation_generation_current(sourceGeneration) == 0)
                    return;
            }
            catch (DllNotFoundException)
            {
                return;
            }
            catch (EntryPointNotFoundException)
            {
                return;
            }
            var context = binding.PublicationContext;
            if (context is not null)
            {
                // The heartbeat record and sequence change only inside the publish callback, so a
                // refused publication leaves both untouched.
                TryPublishCaptureFrame(context.CaptureSession, context, () =>
                {
                    Volatile.Write(ref _nativePreviewHeartbeat, new NativePreviewHeartbeat(
                        this, sourceGeneration, Environment.TickCount64, presentResult));
                    Interlocked.Increment(ref _nativeFrameHeartbeatSequence);
                });
                return;
            }
            TryPublishPhoneFrame(binding, () =>
            {
                Volatile.Write(ref _nativePreviewHeartbeat, new NativePreviewHeartbeat(
                    this, sourceGeneration, Environment.TickCount64, presentResult));
                Interlocked.Increment(ref _nativeFrameHeartbeatSequence);
            });
        }

        private bool TryPublishPhoneFrame(
            NativeFrameSessionBinding binding, Action publish)
        {
            ArgumentNullException.ThrowIfNull(publish);
            // All checks and publish() run under the phone transition lock, so a transition made
            // under the same lock cannot interleave with a publication.
            lock (_phoneSourceTransitionLock)
            {
                var current = DeliveredFrameSessionEpochPublication.Read(ref _deliveredFrameSessionEpoch);
                // Refuses when the binding was replaced, belongs to a capture session, has
                // generation 0, or no longer matches the delivered epoch. It also refuses when the
                // backend is not PhoneSource, capture stopped, or native code calls the generation
                // stale.
                if (!ReferenceEquals(Volatile.Read(ref _nativeFrameSessionBinding), binding) ||
                    binding.PublicationContext is not null ||
                    binding.SourceGeneration == 0 ||
                    current?.Generation != binding.DeliveryGeneration ||
                    _activeBackend != CaptureBackend.PhoneSource || !IsCapturing ||
                    CaptureCore.cc_is_presentation_generation_current(binding.SourceGeneration) == 0)
                {
                    return false;
                }
                publish();
                return true;
            }
        }

        private void OnNativeFrameArrivedFromNative(ulong sourceGeneration, int width, int height, long timestamp)
        {
            var binding = Volatile.Read(ref _nativeFrameSessionBinding);
            // Frame arrivals from any binding other than the current one are dropped before
            // routing.
            if (binding is null || binding.SourceGeneration != sourceGeneration) return;
            var context = binding.PublicationContext;
            if (context is null)
            {
                TryPublishPhoneFrame(binding, () => OnNativeFrameArrived(binding, width, height, timestamp));
                return;
            }
            TryPublishCaptureFrame(
                context.CaptureSession, context,
                () => OnNativeFrameArrived(binding, width, height, timestamp));
        }

        private void OnNativeFrameArrived(NativeFrameSessionBinding binding, int width, int height, long timestamp)
        {
            // Frames are ignored once disposal starts or when RecordDeliveredFrame rejects the
            // delivery.
            if (Volatile.Read(ref _disposeStarted) != 0 ||
                !RecordDeliveredFrame(
                    binding.DeliveryGeneration, width, height, timestamp)) return;
            _hasReceivedFrame = true;
            _frameDeliveryWindow.Observe(timestamp);
            MarkVideoFrameArrived();
            // The counter rises before the dimension check, so rejected frames also count toward
            // the logging cadence.
            _nativeFrameCount++;
            int expectedWidth = Volatile.Read(ref _expectedNativeFrameWidth);
            int expectedHeight = Volatile.Read(ref _expectedNativeFrameHeight);
            bool allowPadding = Volatile.Read(ref _allowNativeCodecPadding) != 0;
            if (!NativeFrameDimensionPolicy.MatchesExpected(
                expectedWidth, expectedHeight, width, height, allowPadding, allowPadding))
            {
                // A rejected frame still counts as video arriving, but returns before first-frame
                // reporting and size updates.
                MarkVideoFrameArrived();
                // A rejected size is logged only when it differs from the last rejected pair, so a
                // steady wrong size logs once.
                if (width != Volatile.Read(ref _lastRejectedNativeFrameWidth) ||
                    height != Volatile.Read(ref _lastRejectedNativeFrameHeight))
                {
                    Volatile.Write(ref _lastRejectedNativeFrameWidth, width);
                    Volatile.Write(ref _lastRejectedNativeFrameHeight, height);
                    Logger.Log("Capture",
                        $"★ NativeFrame gated during format transition: got={width}x{height} " +
                        $"expected={expectedWidth}x{expectedHeight}; preview remains hidden");
                }
                return;
            }
            // If the policy accepts 1920x1088 against an expected 1920x1080, the padded size
            // becomes the expected one, so later frames of that size match exactly.
            if (allowPadding &&
                (width != expectedWidth || height != expectedHeight))
            {
                Volatile.Write(ref _expectedNativeFrameWidth, width);
                Volatile.Write(ref _expectedNativeFrameHeight, height);
                Logger.Log("Capture",
                    $"Pririlia Link codec geometry accepted: {expectedWidth}x{expectedHeight} -> {width}x{height}");
            }
            _hasReceivedFrame = true;
            MaybeReportCaptureFirstFrame(width, height);
            MarkVideoFrameArrived();
            // The flag is cleared before the handlers run, so the first-frame events fire at most
            // once even if a handler throws.
            if (_firstNativeFrameArmed)
            {
                _firstNativeFrameArmed = false;
                try
                {
                    var context = binding.PublicationContext;
                    // The presentation callback goes through the same gate as frames, so a late
                    // presentation on a replaced binding is refused.
                    var startArgs = context is null
                        ? new CapturePresentationEventArgs<bool>(true,
                            publish => TryPublishPhoneFrame(binding, publish))
                        : new CapturePresentationEventArgs<bool>(true,
                            publish => TryPublishCaptureFrame(
                                context.CaptureSession, context, publish));
                    FirstNativeFramePresentationRequested?.Invoke(
                        this, startArgs);
                    // FirstNativeFrameArrived is raised only on the phone path, where the binding
                    // has no capture-session context.
                    if (binding.PublicationContext == null)
                    {
                        FirstNativeFrameArrived?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Capture", ex,
                        "FirstNativeFrameArrived handler threw");
                }
            }
            // Logs frames 1, 60 and every multiple of 1800.
            if (_nativeFrameCount == 1 || _nativeFrameCount == 60 ||
                _nativeFrameCount == 1800 || _nativeFrameCount % 1800 == 0)
            {
                Logger.Log("Capture", $"★ NativeFrame #{_nativeFrameCount}: {width}x{height} ts={timestamp} fps={MeasuredFps:F1}");
            }
            if (width > 0 && height > 0)
            {
                // Only positive sizes that differ from the current ones update the dimensions and
                // raise SourceAspectChanged.
                if (width != CurrentWidth || height != CurrentHeight)
                {
                    CurrentWidth = width;
                    CurrentHeight = height;
                    SourceAspectChanged?.Invoke(this, (width, height));
                }
            }
            // GetElapsedTime(0) turns the current Stopwatch timestamp into a TimeSpan, whose Ticks
            // are 100-nanosecond units.
            MeasuredFps = binding.UiFrameRate.Observe(
                Stopwatch.GetElapsedTime(0).Ticks);
        }
    }
}

/*
 * Moves camera frames from the capture side to the recording and replay sink writers, and starts
 * the Media Foundation source reader that produces those frames. Producers fill pooled buffers and
 * add them to a ten-slot blocking queue. A single writer thread takes them off the queue and can
 * pass video through a software processor whose outputs come back later by timestamp. It then
 * writes each frame to whichever writer tracks the item's generation and owner ids still match.
 * Helper methods turn raw buffers of several pixel formats into BGRA bitmaps, release the D3D11
 * device and its native GPU-budget registration, and select and activate the MF device. MF startup
 * runs its steps in order: activate, create the reader, configure the format, read a test frame,
 * probe for audio, then publish the reading threads while the capture session is still current.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.UI.Dispatching;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.MediaFoundation;
using Windows.Devices.Enumeration;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Storage.Streams;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;

namespace SelvoNor.Services;

// Manual backend dispatch intentionally keeps one stop/restart component explicit.
#pragma warning disable CA1502

public sealed partial class CaptureService : IDisposable
{
    private void StartWriterThread()
    {
        // Calling this again while a thread exists keeps the existing thread and queue, so the
        // queue is only created alongside a new thread.
        if (_writerThread != null) return;

        // Bounded queue so the capture callback never allocates or writes
        // to disk inline. Producer blocking is acceptable: it back-pressures the
        // native/MF producer rather than ballooning managed memory.
        _writeQueue = new BlockingCollection<WriteItem>(boundedCapacity: 10);
        // The loop is bound to this local reference, so it keeps draining the queue it was started
        // with even after StopWriterThread clears _writeQueue.
        var localQueue = _writeQueue;

        // A background thread does not keep the process alive if shutdown never reaches
        // StopWriterThread.
        _writerThread = new Thread(() => WriterLoop(localQueue))
        {
            IsBackground = true,
            Name         = "SinkWriterQueue",
            Priority     = ThreadPriority.AboveNormal
        };
        _writerThread.Start();
        Logger.Log("Capture", "SinkWriter queue thread started");
    }

    /// <summary>
    /// Logs only when a thread is actually started; an existing writer thread is left untouched.
    /// </summary>
    private void EnsureWriterThreadForSinkWriter()
    {
        if (_writerThread is not null) return;
        StartWriterThread();
        Logger.Log("Capture", $"EnsureWriterThreadForSinkWriter: started for backend={_activeBackend}");
    }

    private void StopWriterThread()
    {
        // With no thread there is nothing to drain, and any queue reference is left as it is.
        if (_writerThread is null) return;
        // SS 2.1.7: CompleteAdding + join WITHOUT the pre-join sleep that stacked
        // on top of MF source shutdown. Encoder/GPU rings are drained by their
        // owners after the producer is quiet; a timeout retains the bounded queue.
        _writeQueue?.CompleteAdding();
        // Writer may flush several frames + finalize, which can take 1-2s under
        // CPU load, so the join allows 3000ms.
        var drained = _writerThread.Join(TimeSpan.FromMilliseconds(3000));
        // The throw happens before the fields are cleared, so after a timeout _writerThread stays
        // set and StartWriterThread returns early instead of creating a second queue; the already
        // completed queue rejects further adds. The block below runs only after a successful join.
        if (!drained) throw new TimeoutException(
            "Encoder worker is still draining; retain queue and forbid replacement");
        {
            _writerThread = null;
            _writeQueue?.Dispose();
            _writeQueue = null;
            Logger.Log("Capture", "SinkWriter queue thread stopped");
        }
    }

    /// <summary>
    /// Runs until the queue is completed and empty. pending maps an input frame's timestamp to a
    /// copy of its metadata, because the software processor can return a frame's output on a later
    /// call, identified only by its output timestamp.
    /// </summary>
    private void WriterLoop(BlockingCollection<WriteItem> queue)
    {
        // The processor is created and used only on this thread and is disposed when the loop
        // exits.
        var software = new SoftwareRecordingProcessor();
        var pending = new Dictionary<long, WriteItem>();
        try
        {
            foreach (var item in queue.GetConsumingEnumerable())
            {
                try
                {
                    // A drain item carries no frame; outputs still held by the processor are
                    // written before the signal completes, so the waiter knows that every earlier
                    // frame has been handled.
                    if (item.DrainSignal is not null)
                    {
                        DrainGpu();
                        item.DrainSignal.TrySetResult(true);
                        continue;
                    }

                    // `?.OutputFailed != false` is true for a missing writer or a failed one, so a
                    // frame is skipped only when neither track can accept it; a missing recorder
                    // with a healthy replay writer still gets the frame written.
                    if (item.RecordingWriter?.OutputFailed != false && item.ReplayWriter?.OutputFailed != false)
                        continue;
                    var data = item.Data;
                    var length = item.Length;
                    var recorded = item;
                    // True when any adjustment departs from identity: a recipe with bytes and
                    // positive strength, a beauty snapshot, nonzero brightness, or contrast or
                    // saturation other than 1. Because && binds tighter than ||, the strength test
                    // applies only to the recipe term.
                    bool softwarePolicy = item.Recipe?.Bytes is not null && item.Recipe.Strength > 0f ||
                        item.Beauty is not null || item.Brightness != 0f ||
                        item.Contrast != 1f || item.Saturation != 1f;
                    // The session is active but no adjustment is set, or no recipe is committed.
                    // Outputs still in flight are flushed first, then the processor is reset, and
                    // this frame falls through to be written unprocessed.
                    if (item.IsVideo && item.SoftwareSession != 0UL && (!softwarePolicy || item.Recipe is null))
                    {
                        DrainGpu();
                        // Disposing resets the processor, so the next processed frame starts it
                        // again from scratch; entries left in pending have no output coming and
                        // are dropped.
                        software.Dispose();
                        pending.Clear();
                    }
                    else if (item.IsVideo && item.SoftwareSession != 0UL && item.Recipe is not null)
                    {
                        // When the processor reports that this session, size or recipe needs a
                        // reset, outputs produced under the old settings are written first so they
                        // are not lost.
                        if (software.RequiresReset(
                                item.SoftwareSession,
                                item.Width,
                                item.Height,
                                item.Recipe))
                        {
                            DrainGpu();
                        }
                        // On success data is replaced by a processed buffer, which may belong to
                        // an earlier frame; outTs names that frame. lifecycle reports that the
                        // processor restarted, so metadata kept from before the restart is
                        // discarded.
                        var ok = software.Process(
                            data,
                            length,
                            item.Width,
                            item.Height,
                            item.Timestamp,
                            item.SoftwareSession,
                            item.Recipe,
                            item.Brightness,
                            item.Contrast,
                            item.Saturation,
                            item.Beauty,
                            out data,
                            out var outTs,
                            out var lifecycle);
                        if (lifecycle) pending.Clear();
                        // The stored copy has an empty Data and drops Recipe and Beauty, because
                        // the rented input buffer goes back to the pool in the finally block
                        // below. A repeated timestamp overwrites the earlier entry.
                        pending[item.Timestamp] = item with
                        {
                            Data = Array.Empty<byte>(),
                            Recipe = null,
                            Beauty = null,
                        };
                        // Caps the map at eight entries by evicting the smallest timestamp; if
                        // that frame's output arrives later, Remove finds nothing and the output
                        // is not written.
                        if (pending.Count > 8)
                            pending.Remove(pending.Keys.Min());
                        // Nothing is written this pass when processing failed or the output
                        // timestamp has no matching entry; on a match, recorded becomes the
                        // metadata of the frame whose output arrived.
                        if (!ok || !pending.Remove(outTs, out recorded!))
                            continue;
                        // Processed output is 4 bytes per pixel of the matched frame, so 1920x1080
                        // gives 8,294,400. checked turns an overflow into an exception, which the
                        // per-frame catch handles.
                        length = checked(recorded.Width * recorded.Height * 4);
                    }
                    // Frames that skip processing reach this point with their original buffer and
                    // length.
                    Write(recorded, data, length);
                }
                catch (Exception frameException)
                {
                    // A failing frame marks the writers it owns as failed, then does the same for
                    // every pending frame, and resets the processor so that no output is matched
                    // to stale metadata.
                    MarkFailed(item);
                    foreach (var pendingItem in pending.Values) MarkFailed(pendingItem);
                    pending.Clear();
                    software.Dispose();
                    item.DrainSignal?.TrySetException(frameException);
                    Logger.Error("Capture", frameException,
                        "Processed recording frame failed; original owner material retained");
                }
                finally
                {
                    // Rented buffers go back to the pool when this iteration ends, whether the
                    // frame was written, skipped or failed.
                    if (item.Pooled)
                        ArrayPool<byte>.Shared.Return(item.Data, false);
                }
            }
            // Once the queue is completed, remaining processor outputs are flushed; a drain
            // timeout here lands in the outer catch, which marks the pending frames' writers
            // failed.
            DrainGpu();
        }
        catch (Exception ex)
        {
            foreach (var item in pending.Values) MarkFailed(item);
            Logger.Error("Capture", ex, "WriterLoop error; original material retained");
        }
        finally
        {
            ((IDisposable)software).Dispose();
        }

        // A writer is flagged only when SoftwareOutputFramePolicy.Owns accepts the item's
        // generation and owner id against that writer's current values.
        void MarkFailed(WriteItem item)
        {
            var recorder = item.RecordingWriter;
            if (recorder is not null &&
                SoftwareOutputFramePolicy.Owns(
                    item.Generation, recorder.SourceGeneration,
                    item.RecordingOwner, recorder.OwnerId))
            {
                recorder.MarkOutputFailure();
            }
            var replay = item.ReplayWriter;
            if (replay is not null &&
                SoftwareOutputFramePolicy.Owns(
                    item.Generation, replay.SourceGeneration,
                    item.ReplayOwner, replay.OwnerId))
            {
                replay.MarkOutputFailure();
            }
        }
        // The same buffer goes to both tracks, and each track is gated separately by its own
        // ownership check.
        void Write(WriteItem item, byte[] data, int length)
        {
            void WriteTrack(SinkWriterRecorder? track, ulong owner)
            {
                if (track is null || !SoftwareOutputFramePolicy.Owns(
                        item.Generation, track.SourceGeneration, owner, track.OwnerId))
                    return;
                track.WriteVideoFrame(data, length, item.Timestamp);
            }
            WriteTrack(item.RecordingWriter, item.RecordingOwner);
            WriteTrack(item.ReplayWriter, item.ReplayOwner);
        }
        // Each pass reads at most one output and writes it if its timestamp is pending. The loop
        // stops once the processor reports nothing waiting, dropping any leftover pending entries,
        // and throws if that takes 250 ms or longer, sleeping 1 ms between polls.
        void DrainGpu()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                if (software.ReadPending(out var processed, out var outTs, out var waiting))
                {
                    if (pending.Remove(outTs, out var recorded))
                        Write(recorded, processed, checked(recorded.Width * recorded.Height * 4));
                }
                if (waiting == 0)
                {
                    pending.Clear();
                    break;
                }
                if (clock.ElapsedMilliseconds >= 250)
                    throw new TimeoutException("GPU output drain did not complete; original material retained");
                Thread.Sleep(1);
            }
        }
    }

    /// <summary>
    /// Copies a processed-capture bitmap into a rented buffer and queues it with the current
    /// adjustments. It returns without work for a stale capture session, a zero session, a missing
    /// or completed queue, or when neither a sink recorder nor a replay recorder is set.
    /// </summary>
    private void OfferSoftwareRecordingFrame(
        SoftwareBitmap bitmap,
        ulong session,
        long timestamp,
        CaptureSessionSnapshot captureSession)
    {
        var q = _writeQueue;
        if (!_captureSessionGate.IsCurrent(captureSession) || session == 0 || q is null ||
            q.IsAddingCompleted ||
            (Volatile.Read(ref _sinkRecorder) is null &&
             Volatile.Read(ref _replayRecorder) is null))
            return;
        // Four bytes per BGRA pixel; checked throws on overflow before any buffer is rented.
        var size = checked(bitmap.PixelWidth * bitmap.PixelHeight * 4);
        // Rent can return a larger array, so size travels with the item and bounds every later
        // read.
        var data = ArrayPool<byte>.Shared.Rent(size);
        var queued = false;
        try
        {
            // The frame takes a snapshot of the committed recipe, the filter values and the beauty
            // snapshot at offer time, so later setting changes don't affect it. A timestamp of
            // zero or below is replaced with the current Stopwatch tick count.
            var item = CreateWriteItem(data, size, true, true) with
            {
                Width = bitmap.PixelWidth,
                Height = bitmap.PixelHeight,
                SoftwareSession = session,
                Timestamp = timestamp > 0 ? timestamp : System.Diagnostics.Stopwatch.GetTimestamp(),
                Recipe = Volatile.Read(ref _committedSoftwareOutput),
                Brightness = (float)FilterBrightness,
                Contrast = (float)FilterContrast,
                Saturation = (float)FilterSaturation,
                Beauty = PortraitBeautyService.Instance.GetOutputSnapshot(
                    session,
                    DiagnosticCaptureGeneration),
            };
            // The pixels are copied before publishing, so the item is complete by the time the
            // writer thread can see it.
            bitmap.CopyToBuffer(data.AsBuffer(0, size));
            // queued is set only by the enqueue callback and only from its result, so any path
            // that does not enqueue leaves the buffer with this method.
            _captureSessionGate.TryPublish(
                captureSession,
                () => queued = TryEnqueueWriteItem(q, item));
        }
        catch (InvalidOperationException) { }
        finally
        {
            // Once queued, the buffer belongs to the writer thread, which returns pooled data;
            // otherwise it is returned here. This includes the case where an
            // InvalidOperationException was swallowed and the frame dropped.
            if (!queued)
                ArrayPool<byte>.Shared.Return(data, false);
        }
    }

    /// <summary>
    /// Create SoftwareBitmap from raw data based on pixel format.
    /// Handles: RGB24, RGB32, YUY2, NV12, MJPG/JPEG; anything else is auto-detected.
    /// </summary>
    private SoftwareBitmap? CreateBitmapFromRawData(byte[] data, int width, int height, string pixelFormat)
    {
        // Non-positive dimensions or an empty buffer produce null before anything is pinned.
        if (width <= 0 || height <= 0 || data.Length == 0)
            return null;

        // Pin the data buffer so we can pass pointer to conversion functions
        var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
        try
        {
            // Pinning keeps this address valid while the pointer-based converters read it; the
            // handle is freed in finally even if a converter throws.
            var dataPtr = handle.AddrOfPinnedObject();

            // Format names are compared in upper case, so "nv12" and "NV12" match. RGB24 and MJPG
            // work on the managed array, while the other formats take the pinned pointer.
            SoftwareBitmap? bitmap = pixelFormat.ToUpperInvariant() switch
            {
                "RGB32" => ProcessRGB32Buffer(dataPtr, data.Length, width, height),
                "YUY2" or "YUYV" => ConvertYUY2ToBgra(dataPtr, data.Length, width, height),
                "NV12" => ConvertNV12ToBgraFast(dataPtr, data.Length, width, height),
                "RGB24" => ConvertRGB24ToBgra(data, width, height),
                "MJPG" or "JPEG" => DecodeMjpgToBgra(data, width, height),
                _ => TryAutoDetectFormat(dataPtr, data.Length, width, height)
            };

            return bitmap;
        }
        finally
        {
            handle.Free();
        }
    }

    /// <summary>Convert RGB24 (LSB bottom-up BGR) to BGRA32 Bottom-Up.</summary>
    private SoftwareBitmap? ConvertRGB24ToBgra(byte[] data, int width, int height)
    {
        // No RGB24 path runs when the buffer is short; bytes beyond width*height*3 are ignored.
        var expectedLen = width * height * 3;
        if (data.Length < expectedLen) return null;

        // _flipBuffer is reused across calls and only grows, which avoids a new allocation for
        // each frame of the same size.
        var targetLen = width * height * 4;

        // Ensure buffer
        if (_flipBuffer == null || _flipBuffer.Length < targetLen)
            _flipBuffer = new byte[targetLen];

        // Convert RGB24 → BGRA32 (no vertical flip needed for bottom-up)
        var srcOffset = 0;
        var dstOffset = 0;
        // Each 3-byte pixel is copied in the same byte order with alpha set to 255; a 2x1 frame
        // reads 6 bytes and writes 8.
        while (srcOffset < expectedLen)
        {
            _flipBuffer[dstOffset] = data[srcOffset];       // B = B
            _flipBuffer[dstOffset + 1] = data[srcOffset + 1]; // G = G
            _flipBuffer[dstOffset + 2] = data[srcOffset + 2]; // R = R
            _flipBuffer[dstOffset + 3] = 255;                 // A = 255

            srcOffset += 3;
            dstOffset += 4;
        }

        // Build Bottom-Up SoftwareBitmap (matching DS pipeline)
        var bitmap = new SoftwareBitmap(BitmapPixelFormat.Bgra8, width, height, BitmapAlphaMode.Premultiplied);
        // The bitmap receives the whole reuse buffer, and rows stay in source order with no flip.
        bitmap.CopyFromBuffer(_flipBuffer.AsBuffer());
        return bitmap;
    }

    /// <summary>Decode MJPG (motion JPEG) using WinRT BitmapDecoder.</summary>
    private SoftwareBitmap? DecodeMjpgToBgra(byte[] jpegData, int width, int height)
    {
        try
        {
            // The width and height arguments are not used; the bitmap takes the dimensions stored
            // in the JPEG itself. The WinRT async calls are blocked on synchronously.
            using var stream = new InMemoryRandomAccessStream();
            stream.WriteAsync(jpegData.AsBuffer()).AsTask().GetAwaiter().GetResult();
            stream.Seek(0);

            // Any decode error, such as a truncated frame, is logged and turned into null.
            var decoder = BitmapDecoder.CreateAsync(BitmapDecoder.JpegDecoderId, stream).AsTask().GetAwaiter().GetResult();

            // Get software bitmap directly (no need to copy)
            var bitmap = decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied)
                .AsTask().GetAwaiter().GetResult();

            return bitmap;
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex, "MJPG decode failed");
            return null;
        }
    }

    /// <summary>Try to auto-detect pixel format based on buffer length.</summary>
    private SoftwareBitmap? TryAutoDetectFormat(IntPtr dataPtr, int length, int width, int height)
    {
        // For 640x480 the thresholds are rgb32 1,228,800, yuy2 614,400 and nv12 460,800. They are
        // tested from the largest down: a buffer of at least rgb32Size is treated as RGB32, one in
        // [yuy2, rgb32) as YUY2, and one in [nv12, yuy2) as NV12.
        var rgb32Size = width * height * 4;
        var yuy2Size = width * height * 2;
        var nv12Size = width * height * 3 / 2;
        var rgb24Size = width * height * 3;

        // RGB32: exactly 4 bytes per pixel (most common for recorded files)
        if (length >= rgb32Size) return ProcessRGB32Buffer(dataPtr, length, width, height);

        // YUY2: exactly 2 bytes per pixel
        if (length >= yuy2Size && length < rgb32Size) return ConvertYUY2ToBgra(dataPtr, length, width, height);

        // NV12: 1.5 bytes per pixel
        if (length >= nv12Size) return ConvertNV12ToBgraFast(dataPtr, length, width, height);

        // Rate-limit diagnostic (called 30/s@1080p → otherwise ~60KB/s debug.log)
        var now = DateTime.UtcNow;
        // Logs at most one warning every five seconds however often detection fails.
        if ((now - _lastFormatWarnTime).TotalSeconds >= 5)
        {
            _lastFormatWarnTime = now;
            Logger.Log("Capture", $"DS: Cannot detect format — buffer {length} bytes, expected rgb32={rgb32Size}/yuy2={yuy2Size}/nv12={nv12Size}");
        }
        return null;
    }
    /// <summary>
    /// Clearing the flag first means a later MF start takes the non-D3D reader path. The budget
    /// registration and the manager reference are released before the context and the device.
    /// </summary>
    private void CleanupD3D11()
    {
        _d3dGpuPipelineActive = false;
        ReleaseManagedGpuBudgetDevice();
        if (_dxgiManagerPtr != IntPtr.Zero)
        {
            // Drops this object's COM reference to the DXGI device manager and zeroes the pointer
            // so that a second cleanup does not release it again.
            Marshal.Release(_dxgiManagerPtr);
            _dxgiManagerPtr = IntPtr.Zero;
        }
        try { _d3dContext?.Dispose(); } catch { }
        try { _d3dDevice?.Dispose(); } catch { }
        _d3dContext = null;
        _d3dDevice = null;
    }

    /// <summary>
    /// Requires a created _d3dDevice. The device is counted as uncovered before registration is
    /// tried and stays counted if registration fails or the native export is missing; only a
    /// successful registration removes it from the count.
    /// </summary>
    private void RegisterManagedGpuBudgetDevice()
    {
        lock (_gpuBudgetRegistrationGate)
        {
            ReleaseManagedGpuBudgetDevice();
            // Exchange returns the previous flag, so Add runs only on a 0-to-1 change and every
            // Remove elsewhere runs only on a 1-to-0 change, keeping the native counter balanced.
            if (Interlocked.Exchange(ref _gpuBudgetRegistrationUncovered, 1) == 0)
                SelvoNor.Interop.CaptureCore.AddUncoveredManagedGpuDevice();
            try
            {
                var hr = SelvoNor.Interop.CaptureCore.cc_gpu_budget_register_device(
                    _d3dDevice!.NativePointer,
                    out _gpuBudgetRegistration);
                // Success needs both a non-negative HRESULT and a nonzero handle; anything else is
                // logged and the handle is reset to zero below.
                if (hr >= 0 && _gpuBudgetRegistration != IntPtr.Zero)
                {
                    if (Interlocked.Exchange(ref _gpuBudgetRegistrationUncovered, 0) != 0)
                        SelvoNor.Interop.CaptureCore.RemoveUncoveredManagedGpuDevice();
                    return;
                }
                Logger.Log("Capture", $"D3D11: GPU budget registration unavailable (0x{hr:X8})");
            }
            catch (Exception diagnosticException) when (
                diagnosticException is DllNotFoundException or
                EntryPointNotFoundException or BadImageFormatException)
            {
                Logger.Error("Capture", diagnosticException,
                    "D3D11: GPU budget registration ABI unavailable");
            }
            _gpuBudgetRegistration = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Can run while RegisterManagedGpuBudgetDevice already holds the same gate. The handle is
    /// swapped to zero before release, so each registration is released at most once, and the
    /// uncovered count is removed only if it was added.
    /// </summary>
    private void ReleaseManagedGpuBudgetDevice()
    {
        lock (_gpuBudgetRegistrationGate)
        {
            var registration = Interlocked.Exchange(ref _gpuBudgetRegistration, IntPtr.Zero);
            if (registration != IntPtr.Zero)
            {
                try
                {
                    SelvoNor.Interop.CaptureCore.cc_gpu_budget_release_device(registration);
                }
                catch (Exception diagnosticException)
                {
                    Logger.Error("Capture", diagnosticException,
                        "D3D11: GPU budget registration release failed");
                }
            }
            if (Interlocked.Exchange(ref _gpuBudgetRegistrationUncovered, 0) != 0)
                SelvoNor.Interop.CaptureCore.RemoveUncoveredManagedGpuDevice();
        }
    }

    /// <summary>
    /// MF Source Reader startup: activates the device, creates the reader,
    /// configures the exact output format, probes a first frame and then
    /// starts the video (and, if present, audio) reading threads.
    /// </summary>
    private async Task<bool> TryMFSourceReaderAsync(
        CaptureDevice device,
        int width,
        int height,
        double fps,
        CaptureSessionSnapshot captureSession,
        string? preferredPixelFormat = null,
        bool forcePreferredNativeMode = false)
    {
        // The session is checked again after each await, so a capture session that changed during
        // activation, configuration or the first read stops this start.
        EnsureCaptureSessionCurrent(captureSession, "mf_entry");
        Logger.Log("Capture", "── Strategy 1: MF Source Reader ──");

        try
        {
            // Per-start flags are reset before any work; a concurrent stop can set
            // _mfStopRequested again, and the locked checks below look for that.
            _mfStopRequested = false;
            _hasReceivedFrame = false;
            _firstFrameTelemetrySent = false;

            bool activated = await Task.Run(() => ActivateMFDevice(device));
            EnsureCaptureSessionCurrent(captureSession, "mf_device_activation");
            if (!activated)
            {
                Logger.Log("Capture", "MF: Device activation failed");
                return false;
            }

            bool isVM = IsRunningInVM();
            Logger.Log("Capture", $"MF: VM detected: {isVM}");

            // UNIFIED MF PIPELINE:
            // Real hardware (not VM): Create source reader with D3D11 Device Manager
            //   - GPU-accelerated video decode via DXGI
            //   - ExternalDeviceManager makes Source Reader reuse our D3D11 device
            // VM / D3D11 unavailable: Base MF pipeline without Device Manager
            if (!isVM && _d3dGpuPipelineActive)
            {
                Logger.Log("Capture", "MF: Creating source reader with D3D11 GPU pipeline...");
                // The D3D manager pointer is set as an IUnknown attribute so that the reader
                // shares this service's D3D11 device, together with advanced video processing and
                // hardware transforms.
                using (var attrs = MediaFactory.MFCreateAttributes(3))
                {
                    SetAttributeUnknown(attrs.NativePointer, MF_SOURCE_READER_D3D_MANAGER, _dxgiManagerPtr);
                    attrs.Set(MF_SOURCE_READER_ENABLE_ADVANCED_VIDEO_PROCESSING, 1u);
                    attrs.Set(MF_READWRITE_ENABLE_HARDWARE_TRANSFORMS, 1u);
                    _mfReader = MediaFactory.MFCreateSourceReaderFromMediaSource(_mfSource, attrs);
                    Logger.Log("Capture", "MF: ✓ Source reader created with D3D11 GPU pipeline");
                }
            }
            else
            {
                // Real hardware without an active D3D11 pipeline still gets video processing and
                // hardware transforms; only a VM gets a reader with no attributes.
                bool useHardwareVideoProcessing = !isVM;
                if (useHardwareVideoProcessing)
                {
                    // Real hardware: Enable video processing + HW transforms (no D3D11)
                    Logger.Log("Capture", "MF: Creating source reader with video processing + HW transforms (no D3D11)...");
                    using (var attrs = MediaFactory.MFCreateAttributes(2))
                    {
                        attrs.Set(MF_SOURCE_READER_ENABLE_VIDEO_PROCESSING, 1u);
                        attrs.Set(MF_READWRITE_ENABLE_HARDWARE_TRANSFORMS, 1u);
                        _mfReader = MediaFactory.MFCreateSourceReaderFromMediaSource(_mfSource, attrs);
                    }
                }
                else
                {
                    // VM: create the reader without any attributes
                    Logger.Log("Capture", "MF: Creating source reader (VM safe mode, no attributes)...");
                    _mfReader = MediaFactory.MFCreateSourceReaderFromMediaSource(_mfSource, null);
                }
            }

            Logger.Log("Capture", "MF: Source reader created");

            // Strict native-mode startup is refused in a VM only after the reader exists, so the
            // reader is cleaned up before returning false.
            if (forcePreferredNativeMode && isVM)
            {
                Logger.Log("Capture",
                    "MF: strict native-mode startup is unavailable in VM safe mode; rejecting backend");
                CleanupMFResources();
                return false;
            }

            // Configure exact output format
            bool configured = await Task.Run(
                () => ConfigureMFOutput(width, height, fps, !isVM, preferredPixelFormat, forcePreferredNativeMode));
            // !isVM is passed as the hardware flag, matching how the reader was created above.
            EnsureCaptureSessionCurrent(captureSession, "mf_format_configuration");

            if (!configured)
            {
                Logger.Log("Capture", "MF: exact startup format configuration failed; rejecting this backend");
                CleanupMFResources();
                return false;
            }

            // A stop during configuration can set the flag or clear the reader; checking both
            // under the lifecycle lock keeps this start from going on with a reader that is being
            // torn down.
            lock (_mfLifecycleLock)
            {
                if (_mfStopRequested || _mfReader is null)
                {
                    Logger.Log("Capture", "MF: reader invalidated during configuration — aborting this start cleanly");
                    CleanupMFResources();
                    return false;
                }
            }

            // Read test frame WITH TIMEOUT: a device that never delivers a sample
            // would otherwise stall the whole backend fallback chain.
            Logger.Log("Capture", "MF: Reading test frame...");
            bool testReadOk;
            try
            {
                // WaitAsync abandons the wait but not the read, which keeps running. The timeout
                // path therefore runs no cleanup and escalates to a restart-required exception
                // that the catch blocks below rethrow untouched.
                testReadOk = await Task.Run(() => ReadTestFrame(captureSession))
                    .WaitAsync(TimeSpan.FromSeconds(3));
                EnsureCaptureSessionCurrent(captureSession, "mf_first_frame");
            }
            catch (TimeoutException)
            {
                // ReadSample() is not cancellable managed work. The session may
                // still own this device; invalidate MF audio and forbid every
                // platform/software restart in this process.
                Logger.Log("Capture", "MF: Test frame TIMED OUT (3s) — device not delivering frames");
                _mfStopRequested = true;
                InvalidateMFAudioSession();
                throw new NativeRestartRequiredException(
                    "managed MF first-frame probe timed out; process restart required");
            }

            if (!testReadOk)
            {
                Logger.Log("Capture", "MF: Test frame failed — cleaning up");
                CleanupMFResources();
                return false;
            }

            // Check for audio stream
            HasMFAudioStream = false;
            // Audio state is cleared before probing, so a device without audio does not keep the
            // format from a previous start.
            MFAudioFormat = default;
            Interlocked.Exchange(ref _mfAudioFormatInitialized, 0);

            lock (_mfLifecycleLock)
            {
                if (_mfStopRequested || _mfReader is null)
                {
                    Logger.Log("Capture", "MF: reader invalidated before audio probe — aborting this start cleanly");
                    CleanupMFResources();
                    return false;
                }

                try
                {
                    // GetNativeMediaType throws when there is no audio stream, and the catch below
                    // treats that as no MF audio. A missing bits-per-sample value falls back to
                    // FrameContentSampleWidth.
                    using var audioType = _mfReader.GetNativeMediaType(SourceReaderIndex.FirstAudioStream, 0);
                    int ch = (int)audioType.GetUInt32(MF_MT_AUDIO_NUM_CHANNELS);
                    int rate = (int)audioType.GetUInt32(MF_MT_AUDIO_SAMPLES_PER_SECOND);
                    int bits;
                    try { bits = (int)audioType.GetUInt32(MF_MT_AUDIO_BITS_PER_SAMPLE); }
                    catch { bits = FrameContentSampleWidth; }

                    HasMFAudioStream = true;
                    MFAudioFormat = (rate, bits, ch);
                    Logger.Log("Capture", $"MF: ★ Audio stream found! {rate}Hz, {bits}bit, {ch}ch");
                }
                catch
                {
                    Logger.Log("Capture", "MF: No audio stream on this device (will use WASAPI fallback)");
                }
            }

            Logger.Log("Capture", $"MF: ★ Test frame OK! Starting read loop ({CurrentWidth}x{CurrentHeight})");

            // Start continuous reading loop
            IMFSourceReader? videoReader;
            lock (_mfLifecycleLock)
            {
                // The reader is read under the lock because a concurrent stop can clear _mfReader.
                videoReader = _mfReader;
            }
            if (videoReader is null)
            {
                Logger.Log("Capture", "MF: video reader disappeared before read thread start");
                CleanupMFResources();
                return false;
            }

            // The callback runs only if the capture session is still current; a rejection cleans
            // up and becomes a cancellation tied to this session's generation.
            if (!TryPublishCaptureStart(
                    captureSession,
                    () =>
                    {
                        _mfStopRequested = false;
                        // Each reading thread gets a session generation from Begin...Session,
                        // tying it to this start.
                        var videoSessionGeneration = BeginMFVideoSession();
                        _mfReadThread = new Thread(() => MFReadingLoop(videoReader, videoSessionGeneration, captureSession))
                        {
                            Name = "MF-ReadSample",
                            IsBackground = true,
                            Priority = ThreadPriority.AboveNormal
                        };
                        _mfReadThread.Start();

                        // Start audio reading thread (if stream was detected)
                        if (HasMFAudioStream)
                        {
                            IMFSourceReader? audioReader;
                            lock (_mfLifecycleLock)
                            {
                                audioReader = _mfReader;
                            }
                            if (audioReader is null)
                            {
                                Logger.Log("Capture", "MF: audio reader disappeared before audio thread start");
                                HasMFAudioStream = false;
                            }
                            else
                            {
                                var audioSessionGeneration = BeginMFAudioSession();
                                _mfAudioThread = new Thread(() => MFAudioReadingLoop(audioReader, audioSessionGeneration))
                                {
                                    Name = "MF-AudioRead",
                                    IsBackground = true
                                };
                                _mfAudioThread.Start();
                                Logger.Log("Capture", $"MF: Audio reading thread started generation={audioSessionGeneration}");
                            }
                        }

                        // The backend and start time are set only after the threads have started,
                        // inside the published callback.
                        _activeBackend = CaptureBackend.MFSourceReader;
                        CaptureStartedAt = DateTime.UtcNow;

                        // Check if format matches what was requested
                        if (CurrentWidth != width || CurrentHeight != height)
                        {
                            Logger.Log("Capture", "MF: Note: device default " +
                                $"{CurrentWidth}x{CurrentHeight} differs from requested {width}x{height}. " +
                                "Will try MediaCapture fallback for resolution matching if needed.");
                        }
                    }))
            {
                CleanupMFResources();
                throw new OperationCanceledException(
                    $"capture_session_generation_{captureSession.Generation}_mf_publish_rejected");
            }

            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation, including a rejected publish, releases MF resources and still reaches
            // the caller.
            CleanupMFResources();
            throw;
        }
        catch (NativeRestartRequiredException)
        {
            // Passes through with no cleanup, leaving the reader to the read that may still be
            // running.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure is logged, recorded for diagnostics and reported to Sentry, and
            // false lets the caller move on to another backend.
            Logger.Error("Capture", ex, "MF Source Reader init failed");
            RecordDiagnosticBackendFailure("MFSourceReader", null, ex);
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            CleanupMFResources();
            return false;
        }
    }

    /// <summary>
    /// Chooses a source in three passes: the stored index if its name matches, then the first
    /// source whose name matches, then the stored index alone. Names match when either contains the
    /// other, ignoring case, so "HD Webcam" matches "HD Webcam C270"; a source with no friendly
    /// name matches any device because every string contains the empty string.
    /// </summary>
    private bool ActivateMFDevice(CaptureDevice device)
    {
        try
        {
            // The enumerated activates are disposed when this method returns, after the chosen
            // source has been activated.
            using var sources = MediaFactory.MFEnumVideoDeviceSources();
            var sourceList = sources.ToList();
            Logger.Log("Capture", $"MF: Found {sourceList.Count} video sources");

            // Match by activate index or friendly name
            IMFActivate? activate = null;
            if (device.MFActivateIndex >= 0 && device.MFActivateIndex < sourceList.Count)
            {
                var candidate = sourceList[device.MFActivateIndex];
                var candidateName = candidate.FriendlyName ?? "";
                if (candidateName.Contains(device.Name, StringComparison.OrdinalIgnoreCase) ||
                    device.Name.Contains(candidateName, StringComparison.OrdinalIgnoreCase))
                {
                    activate = candidate;
                    Logger.Log("Capture", $"MF: Matched by index {device.MFActivateIndex}: {candidateName}");
                }
            }

            if (activate == null)
            {
                foreach (var a in sourceList)
                {
                    var name = a.FriendlyName ?? "";
                    if (name.Contains(device.Name, StringComparison.OrdinalIgnoreCase) ||
                        device.Name.Contains(name, StringComparison.OrdinalIgnoreCase))
                    {
                        activate = a;
                        Logger.Log("Capture", $"MF: Matched by name: {name}");
                        break;
                    }
                }
            }
            if (activate == null)
            {
                // Use index directly even if name doesn't match (trust device panel)
                if (device.MFActivateIndex >= 0 && device.MFActivateIndex < sourceList.Count)
                {
                    activate = sourceList[device.MFActivateIndex];
                    Logger.Log("Capture", "MF: Using index " + device.MFActivateIndex + " (name mismatch OK)");
                }
            }

            if (activate == null)
            {
                Logger.Log("Capture", "MF: No matching device found");
                return false;
            }

            Logger.Log("Capture", "MF: Activating media source...");
            // The activated source is stored in _mfSource, and TryMFSourceReaderAsync builds its
            // reader from that field.
            _mfSource = activate.ActivateObject<IMFMediaSource>();
            Logger.Log("Capture", "MF: Media source activated");
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex, "MF device activation");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            return false;
        }
    }
}

/*
 * Moves captured frames from the capture threads to the recording and replay sink writers through
 * one bounded queue and one consumer thread, and starts a Media Foundation source reader for a
 * camera. Video frames with filters go through a SoftwareRecordingProcessor. It can hand back an
 * earlier frame than the one just submitted, so per-frame metadata is kept by timestamp until the
 * matching output arrives. The capture side must start the writer thread before
 * OfferSoftwareRecordingFrame can enqueue anything, because a missing or closed queue makes that
 * method drop the frame. Other helpers turn raw device buffers into BGRA bitmaps, release D3D11
 * objects, and track the device's GPU budget registration under a lock.
 */
using Microsoft.UI.Dispatching;
using Sentry;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Vortice.MediaFoundation;
using Vortice.Direct3D11;
using Vortice.DXGI;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using System.ComponentModel.Design;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;
using Windows.Media.MediaProperties;
using Windows.Devices.Enumeration;
using Windows.System;
using Concentus.Structs;
using NAudio.Wasapi;
using NAudio.Wave;
using System.Runtime.CompilerServices;
using SelvoNor.CoreLogic;
using JThread = System.Threading.Thread;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    /// <summary>
    /// Creates a queue that holds at most 10 items and one background consumer thread. Nothing
    /// happens if a thread already exists, so repeated calls never start a second consumer.
    /// </summary>
    private void StartWriterThread()
    {
        if (_writerThread != null) return;
        _writeQueue = new BlockingCollection<WriteItem>(10);
        // The lambda captures this local rather than the field, so the loop keeps reading the
        // collection it started with even after StopWriterThread clears _writeQueue.
        var queue = _writeQueue;
        _writerThread = new JThread(() => WriterLoop(queue))
        {
            Name = "SinkWriterQueue",
            IsBackground = true,
            Priority = ThreadPriority.AboveNormal
        };
        _writerThread.Start();
        Logger.Log("Capture", "SinkWriter queue thread started");
    }

    private void EnsureWriterThreadForSinkWriter()
    {
        // This null check is the same one StartWriterThread makes, so the log line below is
        // written only when a thread is actually created.
        if (_writerThread != null) return;
        StartWriterThread();
        Logger.Log("Capture", $"EnsureWriterThreadForSinkWriter: started for backend={_activeBackend}");
    }

    private void StopWriterThread()
    {
        if (_writerThread == null) return;
        // CompleteAdding lets GetConsumingEnumerable end once the queued items are consumed, so
        // WriterLoop runs its final DrainGpu and returns.
        _writeQueue?.CompleteAdding();
        // If the thread is still running after 3000 ms, this throws before any field is cleared.
        // _writerThread and _writeQueue stay set, and a later StartWriterThread returns early
        // instead of adding a second consumer.
        if (!_writerThread.Join(3000))
            throw new TimeoutException("Encoder worker is still draining; retain queue and forbid replacement");
        _writerThread = null;
        // The queue is disposed only after Join succeeds, so it is never disposed while the
        // consumer still enumerates it.
        _writeQueue?.Dispose();
        _writeQueue = null;
        Logger.Log("Capture", "SinkWriter queue thread stopped");
    }

    /// <summary>
    /// Consumes items in queue order. Unfiltered items are written directly. Filtered video frames
    /// are submitted to the processor, and whatever output it returns is written under the metadata
    /// stored for that output's timestamp. Failures inside one item are caught per item, so the
    /// loop keeps consuming.
    /// </summary>
    private void WriterLoop(BlockingCollection<WriteItem> queue)
    {
        // Marks a writer failed only when SoftwareOutputFramePolicy.Owns returns true for the
        // item's Generation and owner, checked against that writer's SourceGeneration and OwnerId.
        // Recording and replay are checked separately.
        void MarkFailed(WriteItem item)
        {
            var recorder = item.RecordingWriter;
            if (recorder != null && SoftwareOutputFramePolicy.Owns(
                    item.Generation, recorder.SourceGeneration, item.RecordingOwner, recorder.OwnerId))
                recorder.MarkOutputFailure();
            var replay = item.ReplayWriter;
            if (replay != null && SoftwareOutputFramePolicy.Owns(
                    item.Generation, replay.SourceGeneration, item.ReplayOwner, replay.OwnerId))
                replay.MarkOutputFailure();
        }
        // Sends the same buffer to both writers, and the null-conditional calls skip a missing
        // one. The length is passed separately because pooled or processor buffers can be longer
        // than the frame.
        void Write(WriteItem item, byte[] data, int length)
        {
            WriteToSinkWriter(item.RecordingWriter, item.RecordingOwner, () => item.RecordingWriter?.WriteVideoFrame(data, item.Timestamp, item.Duration, length));
            WriteToSinkWriter(item.ReplayWriter, item.ReplayOwner, () => item.ReplayWriter?.WriteVideoFrame(data, item.Timestamp, item.Duration, length));
        }
        var processor = new SoftwareRecordingProcessor();
        // Maps a submitted frame's timestamp to its metadata while the processor holds its pixels.
        // Two in-flight frames with the same timestamp share one slot, and the later one
        // overwrites the earlier.
        var pending = new Dictionary<long, WriteItem>();
        // Polls the processor every 1 ms until it reports nothing remaining. Each completed output
        // whose timestamp is still in pending gets written, and outputs without an entry are
        // dropped. If output is still outstanding after 250 ms, it throws TimeoutException, which
        // the enclosing catch handles.
        void DrainGpu()
        {
            var sw = Stopwatch.StartNew();
            int remaining;
            do
            {
                byte[] completedData;
                long completedTimestamp;
                if (processor.ReadPending(out completedData, out completedTimestamp, out remaining)
                    && pending.Remove(completedTimestamp, out var completed))
                    Write(completed, completedData, checked(completed.Width * completed.Height * 4));
                // With nothing left in the processor, no remaining pending entry can be matched
                // any more, so all of them are discarded.
                if (remaining == 0) { pending.Clear(); return; }
                if (sw.ElapsedMilliseconds >= 250) throw new TimeoutException("GPU output drain did not complete; original material retained");
                Thread.Sleep(1);
            } while (remaining > 0);
        }
        try
        {
            foreach (var item in queue.GetConsumingEnumerable())
            {
                try
                {
                    // A drain request carries no frame. Its signal is completed with true after
                    // all processor output is written, or it receives the exception through the
                    // catch below if draining fails.
                    if (item.DrainSignal != null)
                    {
                        DrainGpu();
                        item.DrainSignal.TrySetResult(true);
                        continue;
                    }
                    // The frame is skipped when neither writer can take output (absent or
                    // OutputFailed), and the finally block still returns its pooled buffer.
                    if ((item.RecordingWriter == null || item.RecordingWriter.OutputFailed) &&
                        (item.ReplayWriter == null || item.ReplayWriter.OutputFailed))
                        continue;
                    var data = item.Data;
                    var length = item.Length;
                    WriteItem completed = item;
                    // Because && binds tighter than ||, a recipe counts only with bytes and
                    // positive strength. Any beauty snapshot, or brightness other than 0, contrast
                    // other than 1 or saturation other than 1, also makes the filter active.
                    bool filterActive = item.Recipe?.Bytes != null && item.Recipe.Strength > 0f ||
                        item.Beauty != null || item.Brightness != 0f || item.Contrast != 1f ||
                        item.Saturation != 1f;
                    // Also taken when a filter is active but no recipe is committed. For example,
                    // brightness 0.2 with Recipe null is written unprocessed here.
                    if (item.IsVideo && item.SoftwareSession != 0 && (!filterActive || item.Recipe is null))
                    {
                        // Frames already inside the processor are written before this unfiltered
                        // frame, so output stays in timestamp order. The processor is then
                        // released until a filter with a committed recipe is active again.
                        DrainGpu();
                        // Disposing the processor after the drain means no processor resources are
                        // held while frames pass through unfiltered.
                        processor.Dispose();
                        pending.Clear();
                    }
                    else if (item.IsVideo && item.SoftwareSession != 0 && item.Recipe is not null)
                    {
                        // When the processor reports that the session, size or recipe needs a
                        // reset, frames produced under the old settings are written first.
                        if (processor.RequiresReset(item.SoftwareSession, item.Width, item.Height, item.Recipe)) DrainGpu();
                        bool reset;
                        // Submits this frame and may get back an earlier one. data is replaced by
                        // the processor output, and completedTimestamp names the frame it belongs
                        // to.
                        var processed = processor.Process(
                            data, length, item.Width, item.Height, item.Timestamp,
                            item.SoftwareSession, item.Recipe, item.Brightness, item.Contrast,
                            item.Saturation, item.Beauty, out data, out var completedTimestamp, out reset);
                        // After a reset, entries for frames submitted before it are cleared before
                        // this frame's entry is added.
                        if (reset) pending.Clear();
                        // The stored copy drops Data, Recipe and Beauty. pending then keeps no
                        // reference to the pooled array, which finally returns while the processor
                        // still works on the frame.
                        pending[item.Timestamp] = item with { Data = Array.Empty<byte>(), Recipe = null, Beauty = null };
                        // Bound pending metadata to the GPU pipeline capacity.
                        if (pending.Count > 8)
                            pending.Remove(pending.Keys.Min());
                        // Nothing is written this turn when there is no output yet or its
                        // timestamp was evicted or cleared. Output is written under the completed
                        // item's metadata, not the current item's.
                        if (!processed || !pending.Remove(completedTimestamp, out completed))
                            continue;
                        // The length comes from the completed frame's own size. For example,
                        // 1280x720x4 gives 3,686,400, which matters when the size changed between
                        // submission and output.
                        length = checked(completed.Width * completed.Height * 4);
                    }
                    Write(completed, data, length);
                }
                catch (Exception ex)
                {
                    // A failure marks writers failed for this item and for every frame still held
                    // in pending. The processor and pending are then reset, and the loop goes on
                    // with the next item.
                    MarkFailed(item);
                    foreach (var retained in pending.Values) MarkFailed(retained);
                    pending.Clear();
                    processor.Dispose();
                    item.DrainSignal?.TrySetException(ex);
                    Logger.Error("Capture", ex, "Processed recording frame failed; original owner material retained");
                }
                finally
                {
                    // Pooled arrays are returned once handling of this item ends, whether it was
                    // written, skipped, queued in the processor or failed.
                    if (item.Pooled) ArrayPool<byte>.Shared.Return(item.Data, clearArray: false);
                }
            }
            // Runs after CompleteAdding ends the enumeration, so the last processed frames are
            // written before the thread exits. A timeout here falls to the outer catch.
            DrainGpu();
        }
        catch (Exception ex)
        {
            // Frames still in the processor when the loop dies mark their writers failed, because
            // they will never be written.
            foreach (var retained in pending.Values) MarkFailed(retained);
            Logger.Error("Capture", ex, "WriterLoop error; original material retained");
        }
        finally
        {
            processor?.Dispose();
        }
    }

    /// <summary>
    /// Copies a software bitmap into a pooled array together with a snapshot of the current filter
    /// settings, and enqueues it for WriterLoop. It returns without work when the capture session
    /// is stale, the session id is 0, the queue is missing or closed, or no recorder or replay
    /// writer is set.
    /// </summary>
    private void OfferSoftwareRecordingFrame(
        SoftwareBitmap bitmap,
        ulong session,
        long timestamp,
        CaptureSessionSnapshot captureSession)
    {
        var queue = _writeQueue;
        if (!_captureSessionGate.IsCurrent(captureSession) ||
            session == 0 || queue == null || queue.IsAddingCompleted ||
            (Volatile.Read(ref _sinkRecorder) == null && Volatile.Read(ref _replayRecorder) == null))
            return;
        // Assumes 4 bytes per pixel, matching the BGRA output. An overflow throws before anything
        // is rented.
        var bytes = checked(bitmap.PixelWidth * bitmap.PixelHeight * 4);
        // Rent can return a larger array, so bytes travels with the item as its length.
        var data = ArrayPool<byte>.Shared.Rent(bytes);
        var queued = false;
        try
        {
            var item = CreateWriteItem(data, bytes);
            item.Width = bitmap.PixelWidth;
            item.Height = bitmap.PixelHeight;
            item.SoftwareSession = session;
            // A timestamp of 0 or below is replaced with the current Stopwatch tick count.
            item.Timestamp = timestamp > 0 ? timestamp : Stopwatch.GetTimestamp();
            // Recipe and color values are read now, so the frame carries the settings in force at
            // capture time even if they change before the writer thread runs.
            item.Recipe = Volatile.Read(ref _committedSoftwareOutput);
            item.Brightness = (float)FilterBrightness;
            item.Contrast = (float)FilterContrast;
            item.Saturation = (float)FilterSaturation;
            item.Beauty = PortraitBeautyService.Instance.GetOutputSnapshot(
                session, DiagnosticCaptureGeneration);
            // Copy from the owner frame before the controller can reclaim it.
            bitmap.CopyToBuffer(data.AsBuffer(0, bytes));
            // The item is enqueued only if the gate runs this callback. Otherwise queued stays
            // false and the finally block returns the array.
            _captureSessionGate.TryPublish(captureSession, () =>
            {
                queued = TryEnqueueWriteItem(queue, item);
            });
        }
        catch (InvalidOperationException) { return; }
        finally
        {
            // A closed queue cannot own the rented array.
            if (!queued)
                ArrayPool<byte>.Shared.Return(data, clearArray: false);
        }
    }

    /// <summary>
    /// Pins the array so the pointer-based converters can read it. The pin is freed on return, so
    /// no converter may keep dataPtr. The format match is case-insensitive, unknown names fall
    /// through to size-based detection, and non-positive sizes or an empty buffer give null.
    /// </summary>
    private SoftwareBitmap? CreateBitmapFromRawData(byte[] data, int width, int height, string pixelFormat)
    {
        if (width <= 0 || height <= 0 || data.Length == 0) return null;
        var pinnedData = GCHandle.Alloc(data, GCHandleType.Pinned);
        try
        {
            IntPtr dataPtr = pinnedData.AddrOfPinnedObject();
            // RGB24 and MJPG converters receive the managed array, while the others read through
            // the pinned pointer.
            SoftwareBitmap? result = pixelFormat.ToUpperInvariant() switch
            {
                "RGB32" => ProcessRGB32Buffer(dataPtr, data.Length, width, height),
                "YUY2" or "YUYV" => ConvertYUY2ToBgra(dataPtr, data.Length, width, height),
                "NV12" => ConvertNV12ToBgraFast(dataPtr, data.Length, width, height),
                "RGB24" => ConvertRGB24ToBgra(data, width, height),
                "MJPG" or "JPEG" => DecodeMjpgToBgra(data, width, height),
                _ => TryAutoDetectFormat(dataPtr, data.Length, width, height)
            };
            return result;
        }
        finally { pinnedData.Free(); }
    }

    /// <summary>
    /// Needs at least width*height*3 input bytes. For 640x480 that is 921,600 bytes in and
    /// 1,228,800 out. Each three-byte pixel is copied in its existing order, with 255 added as the
    /// fourth byte.
    /// </summary>
    private SoftwareBitmap? ConvertRGB24ToBgra(byte[] data, int width, int height)
    {
        int inputSize = width * height * 3;
        if (data.Length < inputSize) return null;
        int outputSize = width * height * 4;
        // _flipBuffer is shared across calls and only ever grows, so a smaller frame reuses a
        // larger buffer.
        if (_flipBuffer == null || _flipBuffer.Length < outputSize) _flipBuffer = new byte[outputSize];
        int rgbIdx = 0, bgraIdx = 0;
        while (rgbIdx < inputSize)
        {
            _flipBuffer[bgraIdx]     = data[rgbIdx];
            _flipBuffer[bgraIdx + 1] = data[rgbIdx + 1]; // G
            _flipBuffer[bgraIdx + 2] = data[rgbIdx + 2];
            _flipBuffer[bgraIdx + 3] = 255;              // A
            rgbIdx += 3; bgraIdx += 4;
        }
        var bitmap = new SoftwareBitmap(BitmapPixelFormat.Bgra8, width, height, BitmapAlphaMode.Premultiplied);
        bitmap.CopyFromBuffer(_flipBuffer.AsBuffer());
        return bitmap;
    }

    /// <summary>
    /// Blocks on each WinRT async call in turn. Any decode error is logged and gives null rather
    /// than an exception.
    /// </summary>
    private SoftwareBitmap? DecodeMjpgToBgra(byte[] jpegData, int width, int height)
    {
        try
        {
            using var stream = new InMemoryRandomAccessStream();
            stream.WriteAsync(jpegData.AsBuffer()).AsTask().GetAwaiter().GetResult();
            // Writing leaves the stream position at its end, so it is moved back to 0 before the
            // decoder reads.
            stream.Seek(0);
            var decoder = BitmapDecoder.CreateAsync(BitmapDecoder.JpegDecoderId, stream).AsTask().GetAwaiter().GetResult();
            var frame = decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied).AsTask().GetAwaiter().GetResult();
            return frame;
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex, "MJPG decode failed");
            return null;
        }
    }

    /// <summary>
    /// Picks a format by buffer size alone. At 640x480 the thresholds are 1,228,800 for RGB32,
    /// 614,400 for YUY2 and 460,800 for NV12. A 700,000-byte buffer becomes YUY2, a 500,000-byte
    /// buffer NV12, and anything under 460,800 returns null.
    /// </summary>
    private SoftwareBitmap? TryAutoDetectFormat(IntPtr dataPtr, int length, int width, int height)
    {
        int rgb32Size = width * height * 4;
        int yuy2Size = width * height * 2;
        int nv12Size = width * height * 3 / 2;
        if (length >= rgb32Size) return ProcessRGB32Buffer(dataPtr, length, width, height);
        if (length >= yuy2Size && length < rgb32Size) return ConvertYUY2ToBgra(dataPtr, length, width, height);
        if (length >= nv12Size) return ConvertNV12ToBgraFast(dataPtr, length, width, height);
        var now = DateTime.UtcNow;
        // Limits the warning to once per 5 seconds, because this path can run for every frame.
        if ((now - _lastFormatWarnTime).TotalSeconds >= 5)
        {
            _lastFormatWarnTime = now;
            Logger.Log("Capture", $"DS: Cannot detect format — buffer {length} bytes, expected rgb32={rgb32Size}/yuy2={yuy2Size}/nv12={nv12Size}");
        }
        return null;
    }

    /// <summary>
    /// Marks the GPU pipeline inactive and drops the budget registration before the device is
    /// disposed. It then releases the DXGI manager's COM reference and disposes the context before
    /// the device, ignoring disposal errors.
    /// </summary>
    private void CleanupD3D11()
    {
        _d3dGpuPipelineActive = false;
        ReleaseManagedGpuBudgetDevice();
        if (_dxgiManagerPtr != IntPtr.Zero) { Marshal.Release(_dxgiManagerPtr); _dxgiManagerPtr = IntPtr.Zero; }
        try { _d3dContext?.Dispose(); } catch { }
        try { _d3dDevice?.Dispose(); } catch { }
        _d3dContext = null; _d3dDevice = null;
    }

    /// <summary>
    /// Requires _d3dDevice to be set. Any earlier registration is released first, and the device is
    /// counted as uncovered before the native call. Only a successful registration with a non-zero
    /// handle removes it from that count.
    /// </summary>
    private void RegisterManagedGpuBudgetDevice()
    {
        lock (_gpuBudgetRegistrationGate)
        {
            ReleaseManagedGpuBudgetDevice();
            // The 0/1 flag swapped with Interlocked.Exchange pairs each Add with exactly one
            // Remove. However often these methods run, the uncovered count moves by at most one
            // for this device.
            if (Interlocked.Exchange(ref _gpuBudgetRegistrationUncovered, 1) == 0)
                CaptureCore.AddUncoveredManagedGpuDevice();
            try
            {
                var hr = CaptureCore.cc_gpu_budget_register_device(_d3dDevice!.NativePointer, out _gpuBudgetRegistration);
                if (hr >= 0 && _gpuBudgetRegistration != IntPtr.Zero)
                {
                    if (Interlocked.Exchange(ref _gpuBudgetRegistrationUncovered, 0) != 0)
                        CaptureCore.RemoveUncoveredManagedGpuDevice();
                    return;
                }
                Logger.Log("Capture", $"D3D11: GPU budget registration unavailable (0x{unchecked((uint)hr):X8})");
            }
            catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
            {
                // Only a missing library, missing entry point or wrong image format is caught
                // here, and the device stays counted as uncovered. Other exceptions leave this
                // method.
                Logger.Error("Capture", ex, "D3D11: GPU budget registration ABI unavailable");
            }
            // Reached only after a failed registration, so a handle written by the failed call is
            // never later passed to the native release.
            _gpuBudgetRegistration = IntPtr.Zero;
        }
    }

    private void ReleaseManagedGpuBudgetDevice()
    {
        lock (_gpuBudgetRegistrationGate)
        {
            // Swapping in zero first means a second call finds no handle and releases nothing.
            var registration = Interlocked.Exchange(ref _gpuBudgetRegistration, IntPtr.Zero);
            if (registration != IntPtr.Zero)
            {
                try { CaptureCore.cc_gpu_budget_release_device(registration); }
                catch (Exception ex) { Logger.Error("Capture", ex, "D3D11: GPU budget registration release failed"); }
            }
            if (Interlocked.Exchange(ref _gpuBudgetRegistrationUncovered, 0) != 0)
                CaptureCore.RemoveUncoveredManagedGpuDevice();
        }
    }

    /// <summary>
    /// Starts the MF backend in stages: activate the device, create a reader, configure the format,
    /// read a test frame within 3 s, probe for audio, then start the read threads through the
    /// session gate. The session is checked after each await. It returns false when this backend
    /// cannot be used, rethrows cancellation when a newer session takes over, and throws
    /// NativeRestartRequiredException when the first frame hangs.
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
        EnsureCaptureSessionCurrent(captureSession, "mf_entry");
        Logger.Log("Capture", "── Strategy 1: MF Source Reader ──");

        try
        {
            _mfStopRequested = false;
            _hasReceivedFrame = false;
            _firstFrameTelemetrySent = false;

            // Run ALL MF init on a background thread to avoid COM apartment conflicts with WebView2/WinUI
            bool initOk = await Task.Run(() => ActivateMFDevice(device));
            EnsureCaptureSessionCurrent(captureSession, "mf_device_activation");
            if (!initOk)
            {
                Logger.Log("Capture", "MF: Device activation failed");
                return false;
            }

            bool isVM = IsRunningInVM();
            Logger.Log("Capture", $"MF: VM detected: {isVM}");

            // On real hardware with an active D3D11 pipeline, the reader gets the DXGI manager
            // plus advanced processing. Real hardware without D3D11 gets plain video processing,
            // and VMs get no attributes.
            if (!isVM && _d3dGpuPipelineActive)
            {
                // Real hardware with D3D11 — use GPU pipeline
                Logger.Log("Capture", "MF: Creating source reader with D3D11 GPU pipeline...");
                using var attrs = MediaFactory.MFCreateAttributes(3);
                SetAttributeUnknown(attrs.NativePointer, MF_SOURCE_READER_D3D_MANAGER, _dxgiManagerPtr);
                attrs.Set(MF_SOURCE_READER_ENABLE_ADVANCED_VIDEO_PROCESSING, 1u);
                attrs.Set(MF_READWRITE_ENABLE_HARDWARE_TRANSFORMS, 1u);
                _mfReader = MediaFactory.MFCreateSourceReaderFromMediaSource(_mfSource!, attrs);
                Logger.Log("Capture", "MF: ✓ Source reader created with D3D11 GPU pipeline");
            }
            else if (!isVM)
            {
                // No D3D11 device — still enable video processor for resolution matching
                Logger.Log("Capture", "MF: Creating source reader with video processing + HW transforms (no D3D11)...");
                using var attrs = MediaFactory.MFCreateAttributes(2);
                attrs.Set(MF_SOURCE_READER_ENABLE_VIDEO_PROCESSING, 1u);
                attrs.Set(MF_READWRITE_ENABLE_HARDWARE_TRANSFORMS, 1u);
                _mfReader = MediaFactory.MFCreateSourceReaderFromMediaSource(_mfSource!, attrs);
            }
            else
            {
                // VM — MF video processing broken in VirtualBox VMs, use safest params
                Logger.Log("Capture", "MF: Creating source reader (VM safe mode, no attributes)...");
                _mfReader = MediaFactory.MFCreateSourceReaderFromMediaSource(_mfSource!, null);
            }
            Logger.Log("Capture", "MF: Source reader created");

            // Strict native-mode starts need format matching, and the VM reader has none, so the
            // backend is rejected before configuration.
            if (forcePreferredNativeMode && isVM)
            {
                Logger.Log("Capture", "MF: strict native-mode startup is unavailable in VM safe mode; rejecting backend");
                CleanupMFResources();
                return false;
            }

            // Configure output format on background thread too
            var configOk = await Task.Run(() => ConfigureMFOutput(
                width,
                height,
                fps,
                !isVM,
                preferredPixelFormat,
                forcePreferredNativeMode));
            EnsureCaptureSessionCurrent(captureSession, "mf_format_configuration");
            if (!configOk)
            {
                Logger.Log("Capture", "MF: exact startup format configuration failed; rejecting this backend");
                CleanupMFResources();
                return false;
            }
            lock (_mfLifecycleLock)
            {
                // Configuration ran on the thread pool, so a stop request or cleanup may have
                // happened meanwhile. Checking under the lifecycle lock keeps this start from
                // using a reader that was already cleared.
                if (_mfStopRequested || _mfReader == null)
                {
                    Logger.Log("Capture", "MF: reader invalidated during configuration — aborting this start cleanly");
                    CleanupMFResources();
                    return false;
                }
            }

            // Test read a frame on background thread (3s timeout)
            Logger.Log("Capture", "MF: Reading test frame...");
            bool testFrameReceived;
            try
            {
                // WaitAsync only stops waiting after 3 s. ReadTestFrame keeps running on its
                // thread, which is why the timeout path does no cleanup.
                testFrameReceived = await Task.Run(() => ReadTestFrame(captureSession)).WaitAsync(TimeSpan.FromSeconds(3));
                EnsureCaptureSessionCurrent(captureSession, "mf_first_frame");
            }
            catch (TimeoutException)
            {
                Logger.Log("Capture", "MF: Test frame TIMED OUT (3s) — device not delivering frames");
                _mfStopRequested = true;
                InvalidateMFAudioSession();
                // The MF session is left closed; the caller must restart the
                // process rather than recreate MF behind a still-live read thread.
                throw new NativeRestartRequiredException("managed MF first-frame probe timed out; process restart required");
            }

            if (!testFrameReceived)
            {
                Logger.Log("Capture", "MF: Test frame failed — cleaning up");
                CleanupMFResources();
                return false;
            }

            // Check if audio stream exists
            HasMFAudioStream = false;
            // Audio state is reset before the probe so a previous device's format is not carried
            // into this session.
            MFAudioFormat = default;
            Interlocked.Exchange(ref _mfAudioFormatInitialized, 0);
            lock (_mfLifecycleLock)
            {
                if (_mfStopRequested || _mfReader == null)
                {
                    Logger.Log("Capture", "MF: reader invalidated before audio probe — aborting this start cleanly");
                    CleanupMFResources();
                    return false;
                }
                try
                {
                    // A device without audio shows up as an exception from GetNativeMediaType, and
                    // the catch below treats any exception as no audio. A missing bit-depth
                    // attribute falls back to FrameContentSampleWidth.
                    using var audioType = _mfReader.GetNativeMediaType(
                        (SourceReaderIndex)MF_SOURCE_READER_FIRST_AUDIO_STREAM, 0);
                    int channels = (int)audioType.GetUInt32(MF_MT_AUDIO_NUM_CHANNELS);
                    int sampleRate = (int)audioType.GetUInt32(MF_MT_AUDIO_SAMPLES_PER_SECOND);
                    int bits;
                    try { bits = (int)audioType.GetUInt32(MF_MT_AUDIO_BITS_PER_SAMPLE); }
                    catch { bits = FrameContentSampleWidth; }
                    HasMFAudioStream = true;
                    MFAudioFormat = (sampleRate, bits, channels);
                    Logger.Log("Capture", $"MF: ★ Audio stream found! {sampleRate}Hz, {bits}bit, {channels}ch");
                }
                catch
                {
                    Logger.Log("Capture", "MF: No audio stream on this device (will use WASAPI fallback)");
                }
            }

            Logger.Log("Capture", $"MF: ★ Test frame OK! Starting read loop ({CurrentWidth}x{CurrentHeight})");

            IMFSourceReader mfVideoReader;
            lock (_mfLifecycleLock)
            {
                // The reader is copied under the lock so the threads keep their own reference even
                // if _mfReader is cleared later.
                mfVideoReader = _mfReader;
            }
            if (mfVideoReader == null)
            {
                Logger.Log("Capture", "MF: video reader disappeared before read thread start");
                CleanupMFResources();
                return false;
            }

            // Thread creation and backend state happen only inside the publish callback. If the
            // gate rejects it, resources are cleaned and a cancellation naming the session
            // generation is thrown.
            if (!TryPublishCaptureStart(captureSession, () =>
            {
                _mfStopRequested = false;
                // The generation returned here is handed to the read loop so it can be tied to
                // this video session.
                var videoSessionGeneration = BeginMFVideoSession();
                _mfReadThread = new JThread(() => MFReadingLoop(mfVideoReader!, videoSessionGeneration, captureSession))
                {
                    Name = "MF-ReadSample",
                    IsBackground = true,
                    Priority = ThreadPriority.AboveNormal
                };
                _mfReadThread.Start();

                if (HasMFAudioStream)
                {
                    IMFSourceReader mfAudioReader;
                    lock (_mfLifecycleLock) { mfAudioReader = _mfReader; }
                    if (mfAudioReader == null)
                    {
                        Logger.Log("Capture", "MF: audio reader disappeared before audio thread start");
                        HasMFAudioStream = false;
                    }
                    else
                    {
                        var audioSessionGeneration = BeginMFAudioSession();
                        _mfAudioThread = new JThread(() => MFAudioReadingLoop(mfAudioReader, audioSessionGeneration))
                        {
                            Name = "MF-AudioRead",
                            IsBackground = true
                        };
                        _mfAudioThread.Start();

                        Logger.Log("Capture", $"MF: Audio reading thread started generation={audioSessionGeneration}");
                    }
                }

                // Set only after the read threads have started, so the active backend is recorded
                // only for a start that succeeded.
                _activeBackend = CaptureBackend.MFSourceReader;
                CaptureStartedAt = DateTime.UtcNow;

                // Log resolution info
                if (CurrentWidth != width || CurrentHeight != height)
                {
                    Logger.Log("Capture", $"MF: Note: device default {CurrentWidth}x{CurrentHeight} differs from requested {width}x{height}. " +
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
            // Generation handoff is ordinary; preserve it instead of
            // reporting a superseded start as a backend failure.
            CleanupMFResources();
            throw;
        }
        catch (NativeRestartRequiredException)
        {
            // Propagate without cleanup so the caller restarts the process
            // before any MF/D3D reinitialization.
            throw;
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex, "MF Source Reader init failed");
            RecordDiagnosticBackendFailure("MFSourceReader", null, ex);
            try { SentrySdk.CaptureException(ex); } catch { }
            CleanupMFResources();
            return false;
        }
    }

    /// <summary>
    /// Tries three ways in order. First, the saved index is used if its friendly name and the
    /// device name contain one another, ignoring case. Next comes the first source whose name
    /// matches that way, and last the saved index with no name check. A null or empty friendly name
    /// becomes "", which every device name contains, so such a source matches by name.
    /// </summary>
    private bool ActivateMFDevice(CaptureDevice device)
    {
        try
        {
            using var activates = MediaFactory.MFEnumVideoDeviceSources();
            var arr = activates.ToList();
            Logger.Log("Capture", $"MF: Found {arr.Count} video sources");

            IMFActivate? match = null;
            // Try by saved activate index first (most reliable)
            if (device.MFActivateIndex >= 0 && device.MFActivateIndex < arr.Count)
            {
                var byIndex = arr[device.MFActivateIndex];
                var fn = byIndex.FriendlyName ?? "";
                if (fn.Contains(device.Name, StringComparison.OrdinalIgnoreCase) ||
                    device.Name.Contains(fn, StringComparison.OrdinalIgnoreCase))
                {
                    match = byIndex;
                    Logger.Log("Capture", $"MF: Matched by index {device.MFActivateIndex}: {fn}");
                }
            }
            // Then by name
            if (match == null)
            {
                foreach (var a in arr)
                {
                    var n = a.FriendlyName ?? "";
                    if (n.Contains(device.Name, StringComparison.OrdinalIgnoreCase) ||
                        device.Name.Contains(n, StringComparison.OrdinalIgnoreCase))
                    { match = a; Logger.Log("Capture", "MF: Matched by name: " + n); break; }
                }
            }
            if (match == null && device.MFActivateIndex >= 0 && device.MFActivateIndex < arr.Count)
            { match = arr[device.MFActivateIndex]; Logger.Log("Capture", $"MF: Using index {device.MFActivateIndex} (name mismatch OK)"); }
            if (match == null)
            {
                Logger.Log("Capture", "MF: No matching device found");
                return false;
            }

            Logger.Log("Capture", $"MF: Activating media source...");
            // The activated source is kept in _mfSource, from which TryMFSourceReaderAsync creates
            // its reader.
            _mfSource = match.ActivateObject<IMFMediaSource>();
            Logger.Log("Capture", $"MF: Media source activated");
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex, "MF device activation");
            try { SentrySdk.CaptureException(ex); } catch { }
            return false;
        }
    }
}

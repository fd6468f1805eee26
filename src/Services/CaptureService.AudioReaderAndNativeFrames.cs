/*
 * Turns NV12 video buffers into BGRA bitmaps, runs an audio-only Media Foundation source reader on
 * its own thread, and filters frame and heartbeat callbacks from native code before they change
 * preview state. The audio path uses a shared generation counter. Start and stop both advance it
 * under _mfLifecycleLock, and the read loop re-checks its own generation after every blocking
 * read, so it stops delivering as soon as it is stale. Native callbacks are first matched against
 * the current NativeFrameSessionBinding by source generation. They are then published either
 * through the capture-session context or through TryPublishPhoneFrame, which re-validates
 * everything under _phoneSourceTransitionLock.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Vortice.MediaFoundation;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using Windows.Graphics.Imaging;

namespace SelvoNor.Services;

/// <summary>
/// Single canonical capture service for ElreRio.
/// New architecture: one backend per session (no more double-capture).
///   1. PhoneSource (C# owned) — AppleProtocol/AndroidAoa/UsbGeneric/WebcamBridgeBackend
///   2. UsbNative (Native C owned) — C# creates & owns IMFMediaSource
///   3. NdiSource (C# owned) — NdiCaptureBackend
///   4. Mf (C# owned) — MF Source Reader FALLBACK for UVC devices
/// MF is used ONLY as fallback when no native PC driver handles the device.
/// </summary>
public sealed partial class CaptureService : IDisposable
{
    /// <summary>
    /// NV12 → BGRA 快速转换 (byte[] 直接操作, 无 BitmapContext overhead)
    /// NV12: Y plane (w×h bytes) + UV plane (w×h/2 bytes, interleaved U0V0U1V1...)
    /// BT.601 YCbCr→RGB conversion.
    /// </summary>
    private SoftwareBitmap? ConvertNV12ToBgraFast(nint srcPtr, int bufferLength, int w, int h)
    {
        // NV12 uses 1.5 bytes per pixel, so 1920x1080 needs 3,110,400 bytes. A shorter buffer
        // returns null before any memory is read.
        var nv12Size = w * h * 3 / 2;
        if (bufferLength < nv12Size) return null;

        try
        {
            // 复用 NV12 读入缓冲 (10-12 MB at 4K)
            if (_nv12Buffer is null || _nv12Buffer.Length < nv12Size)
                _nv12Buffer = new byte[nv12Size];

            // 一次性拷贝整个 NV12 数据到托管内存
            Marshal.Copy(srcPtr, _nv12Buffer, 0, nv12Size);

            // The BGRA output buffer is reallocated whenever the size differs. The NV12 buffer
            // above only ever grows.
            var bgraSize = w * h * 4;
            if (_flipBuffer is null || _flipBuffer.Length != bgraSize)
                _flipBuffer = new byte[bgraSize];

            var yPlaneSize = w * h;
            var src = _nv12Buffer;
            var dst = _flipBuffer;
            // BT.601 full-range YCbCr → RGB, 行并行优化
            Parallel.For(0, h, row =>
            {
                var yRow = row * w;
                // Each interleaved chroma row serves two luma rows. Rows 4 and 5 at width 1920
                // both read chroma starting at 1920*1080 + 2*1920.
                var uvRow = yPlaneSize + (row / 2) * w;
                var dstRow = row * w * 4;
                // Columns advance in pairs because one U/V pair covers two horizontally adjacent
                // pixels.
                for (int col = 0; col < w; col += 2)
                {
                    // U is at the even byte and V at the odd byte. Subtracting 128 centres both
                    // around zero, giving a range of -128..127.
                    var u = src[uvRow + col]     - 128;
                    var v = src[uvRow + col + 1] - 128;
                    // The coefficients are fixed point scaled by 256: 359/256≈1.402, 88/256≈0.344,
                    // 183/256≈0.714, 454/256≈1.773. For example, v=100 gives rAdd = 35900>>8 =
                    // 140. Right-shifting a negative product rounds toward negative infinity.
                    var rAdd = (v * 359)          >> 8;
                    var gSub = (u * 88  + v * 183) >> 8;
                    var bAdd = (u * 454)          >> 8;

                    // pixel 0 (用于 (col) 和潜在 (col+1))
                    var y0 = src[yRow + col];
                    // Bytes are written in B, G, R, A order to match BitmapPixelFormat.Bgra8.
                    // Clamping keeps results such as 250+140 at 255.
                    var d0 = dstRow + col * 4;
                    dst[d0]     = (byte)Math.Clamp(y0 + bAdd, 0, 255);
                    dst[d0 + 1] = (byte)Math.Clamp(y0 - gSub, 0, 255);
                    dst[d0 + 2] = (byte)Math.Clamp(y0 + rAdd, 0, 255);
                    dst[d0 + 3] = 255;

                    // This guards the odd-width case, where the last column has no right-hand
                    // partner pixel.
                    if (col + 1 < w)
                    {
                        var y1 = src[yRow + col + 1];
                        var d1 = d0 + 4;
                        dst[d1]     = (byte)Math.Clamp(y1 + bAdd, 0, 255);
                        dst[d1 + 1] = (byte)Math.Clamp(y1 - gSub, 0, 255);
                        dst[d1 + 2] = (byte)Math.Clamp(y1 + rAdd, 0, 255);
                        dst[d1 + 3] = 255;
                    }
                }
            });

            // Alpha is always 255, so premultiplied and straight alpha give identical pixels.
            var sb = new SoftwareBitmap(BitmapPixelFormat.Bgra8, w, h, BitmapAlphaMode.Premultiplied);
            sb.CopyFromBuffer(_flipBuffer.AsBuffer());
            return sb;
        }
        catch (Exception ex)
        {
            // Conversion failures are logged only until the first frame has been received, which
            // keeps a persistent failure from logging on every frame.
            if (!_hasReceivedFrame)
                Logger.Log("Capture", $"NV12→BGRA failed: {ex.Message}");
            return null;
        }
    }

    // ── MF Source Reader for UVC devices ───────────────────

    private async Task StopMFSourceReaderAsync()
    {
        // Stopping only raises the stop flag and advances the generation. The reader and thread
        // are not touched here. A loop blocked in ReadSample notices it is stale after that call
        // returns.
        lock (_mfLifecycleLock)
        {
            _mfAudioStopRequested = true;
            _mfAudioSessionGeneration = Interlocked.Increment(ref _audioSessionGeneration);
        }

        // Yielding makes the method always complete asynchronously, even though the work above is
        // synchronous.
        await Task.Yield();
    }

    /// <summary>
    /// 检测当前是否运行在虚拟机环境中 (Parallels/VMware/VirtualBox/Hyper-V)
    /// </summary>
    private static bool IsRunningInVM()
    {
        try
        {
            // 检查BIOS厂商和系统型号
            const string biosKey = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";
            // A missing value falls back to the empty-string default, and a null or non-string
            // result becomes empty. Either way, Contains simply returns false.
            var manufacturer = Registry.GetValue(biosKey, "SystemManufacturer", "") as string ?? "";
            // Manufacturer strings are checked first. Product names are checked only when no
            // manufacturer matched. Matching is case-insensitive substring search.
            if (manufacturer.Contains("Parallels", StringComparison.OrdinalIgnoreCase) ||
                manufacturer.Contains("innotek", StringComparison.OrdinalIgnoreCase) ||
                manufacturer.Contains("VMware", StringComparison.OrdinalIgnoreCase))
                return true; // 可能是虚拟机

            // 进一步检查 SystemProductName
            var product = Registry.GetValue(biosKey, "SystemProductName", "") as string ?? "";
            return product.Contains("Parallels", StringComparison.OrdinalIgnoreCase) ||
                   product.Contains("VirtualBox", StringComparison.OrdinalIgnoreCase) ||
                   product.Contains("VMware", StringComparison.OrdinalIgnoreCase) ||
                   product.Contains("Virtual Machine", StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    /// <summary>
    /// MF audio reading loop — continuously reads audio samples from MF Source Reader.
    /// </summary>
    private void MFAudioReadingLoop(IMFSourceReader reader, long sessionGeneration)
    {
        Logger.Log("Capture", $"MF: Audio reading loop started generation={sessionGeneration}");
        int consecutiveErrors = 0;

        // The loop runs only while this loop's generation is still the current MF audio
        // generation.
        while (IsMFAudioSessionCurrent(sessionGeneration))
        {
            try
            {
                var sample = reader.ReadSample(
                    SourceReaderIndex.FirstAudioStream,
                    SourceReaderControlFlag.None,
                    out _, out var flags, out long _);
                // Stop may have been requested while ReadSample was blocked. A sample read for a
                // stale session is disposed and the loop exits without delivering it.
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

                // Error flags are retried every 10 ms. The loop gives up on the 31st consecutive
                // error, which is roughly 300 ms of waiting.
                if ((flags & SourceReaderFlag.Error) != 0)
                {
                    consecutiveErrors++;
                    if (consecutiveErrors > 30) break;
                    Thread.Sleep(10);
                    continue;
                }

                // A null sample without an error flag is skipped. It does not reset the
                // consecutive-error count.
                if (sample == null) continue;
                consecutiveErrors = 0;

                try
                {
                    using var contiguousBuffer = sample.ConvertToContiguousBuffer();
                    // The pointer from Lock is valid only until the Unlock in the finally block
                    // below, so all copying happens inside that window.
                    contiguousBuffer.Lock(out var srcPtr, out _, out var bufferLength);
                    try
                    {
                        if (bufferLength > 0)
                        {
                            ReportAudioReadyIfNeeded();
                            // Copy raw PCM
                            var pcmBytes = new byte[bufferLength];
                            Marshal.Copy(srcPtr, pcmBytes, 0, bufferLength);

                            var q = _writeQueue;
                            // The queue field is read once into q. Audio is queued for writing
                            // only while that queue accepts items and at least one recorder
                            // exists.
                            if (q is { IsAddingCompleted: false } && (_sinkRecorder != null || _replayRecorder != null))
                            {
                                // The recorder gets a separate pooled copy. Ownership passes to
                                // the queue only when the enqueue succeeds. Otherwise the array
                                // goes back to the pool here, including when the queue completes
                                // concurrently and throws.
                                var pooledAudio = System.Buffers.ArrayPool<byte>.Shared.Rent(bufferLength);
                                Buffer.BlockCopy(pcmBytes, 0, pooledAudio, 0, bufferLength);
                                try
                                {
                                    if (!TryEnqueueWriteItem(q, CreateWriteItem(pooledAudio, bufferLength, isVideo: false, pooled: true)))
                                        System.Buffers.ArrayPool<byte>.Shared.Return(pooledAudio);
                                }
                                catch (InvalidOperationException)
                                {
                                    System.Buffers.ArrayPool<byte>.Shared.Return(pooledAudio);
                                }
                            }

                            // The generation is checked again just before raising the event, so a
                            // session stopped mid-sample does not publish its audio.
                            if (IsMFAudioSessionCurrent(sessionGeneration))
                                MFAudioDataAvailable?.Invoke(this, new MFAudioDataEventArgs(pcmBytes, bufferLength, sessionGeneration));
                        }
                    }
                    finally
                    {
                        contiguousBuffer.Unlock();
                    }
                }
                catch (Exception ex)
                {
                    // Errors that require an audio reboot are flagged only for the current
                    // session. A stale session's failure cannot trigger a reboot.
                    if (IsAudioRebootRequired(ex) && IsMFAudioSessionCurrent(sessionGeneration))
                        MarkAudioRebootRequired("audio sample buffer", ex, sessionGeneration);
                    Logger.Log("Capture", "MF: Audio buffer error: " + ex.Message);
                }
                finally
                {
                    // The sample is non-null here, and disposing it in finally releases it even
                    // when buffer handling throws.
                    sample.Dispose();
                }
            }
            catch (ObjectDisposedException) { break; }
            catch (Exception ex)
            {
                // Once the session is stale, any read exception simply ends the loop.
                if (!IsMFAudioSessionCurrent(sessionGeneration))
                    break;

                if (IsAudioRebootRequired(ex))
                {
                    MarkAudioRebootRequired("audio sample read", ex, sessionGeneration);
                    break;
                }

                // Ordinary read exceptions share the 30-error budget but back off 50 ms between
                // attempts.
                consecutiveErrors++;
                if (consecutiveErrors > 30) break;
                Thread.Sleep(50);
            }
        }
        Logger.Log("Capture", $"MF: Audio reading loop ended generation={sessionGeneration}");
    }

    /// <summary>
    /// Starts the audio-only MF Source Reader path used by AttachAppFull and
    /// explicit audio-only sessions.
    /// </summary>
    public async Task<bool> TryStartMFAudioOnlyAsync(CaptureDevice device)
    {
        if (device == null || string.IsNullOrWhiteSpace(device.DevicePath))
        {
            Logger.Log("Capture", "MF audio-only start skipted: invalid device");
            return false;
        }

        try
        {
            long sessionGeneration;
            // Clearing the stop flag and taking a new generation happen under the same lock as
            // stop and cleanup. This prevents a concurrent stop from interleaving and leaving a
            // half-started generation.
            lock (_mfLifecycleLock)
            {
                _mfAudioStopRequested = false;
                sessionGeneration = Interlocked.Increment(ref _audioSessionGeneration);
                Volatile.Write(ref _mfAudioSessionGeneration, sessionGeneration);
            }

            // A null source or reader returns false before any session object or thread exists.
            var (source, reader) = ActivateAudioOnlySource(device, sessionGeneration);
            if (source is null || reader is null)
            {
                Logger.Log("Capture", $"MF audio-only: failed to create source reader for {device.Name}");
                return false;
            }

            var session = new MFAudioOnlySession
            {
                Source = source,
                Reader = reader,
                Generation = sessionGeneration,
            };
            // The lambda captures this reader and generation, so a later session cannot redirect
            // this thread.
            var readThread = new Thread(() => MFAudioReadingLoop(reader, sessionGeneration))
            {
                IsBackground = true,
                Name = $"PririliaCaptureMF-Audio-{sessionGeneration}",
                Priority = ThreadPriority.Normal
            };
            session.Thread = readThread;
            // The session is stored before the thread starts, so a cleanup that races with startup
            // can already find and dispose it.
            lock (_mfLifecycleLock)
            {
                _mfAudioOnlySession = session;
            }
            readThread.Start();

            // The short wait lets an immediately failing read loop finish first. If by then the
            // session was replaced or its generation went stale, only this session's resources are
            // released and false is returned.
            await Task.Delay(50);
            lock (_mfLifecycleLock)
            {
                if (!ReferenceEquals(_mfAudioOnlySession, session) || !IsMFAudioSessionCurrent(sessionGeneration))
                {
                    CleanupMFAudioOnlyResources(session);
                    Logger.Log("Capture", $"MF audio-only: read loop ended before activation generation={sessionGeneration}");
                    return false;
                }
            }
            Logger.Log("Capture", $"MF audio-only: attached audio-only (generation={sessionGeneration})");
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex, "MF audio-only start failed");
            // Without an owner, cleanup releases whatever session is currently stored and
            // invalidates the generation.
            CleanupMFAudioOnlyResources();
            return false;
        }
    }

    private void CleanupMFAudioOnlyResources(MFAudioOnlySession? owner = null)
    {
        MFAudioOnlySession? resources;
        lock (_mfLifecycleLock)
        {
            // If the given owner is no longer the current session, only the owner is disposed. The
            // current session and the shared flags stay untouched.
            if (owner is not null && !ReferenceEquals(_mfAudioOnlySession, owner))
            {
                resources = owner;
            }
            else
            {
                resources = _mfAudioOnlySession;
                _mfAudioOnlySession = null;
                _mfAudioStopRequested = true;
                // Advancing the generation makes any running loop see itself as stale.
                // Incrementing the operation token invalidates in-flight operations tied to the
                // old token.
                var stale = Interlocked.Increment(ref _audioSessionGeneration);
                Volatile.Write(ref _mfAudioSessionGeneration, stale);
                Interlocked.Increment(ref _mfAudioOnlyOperationToken);
            }
        }
        // Disposal runs outside the lock, so slow Media Foundation teardown never blocks start or
        // stop callers.
        resources?.DisposeResources(message => Logger.Log("Capture", message));
    }

    public bool IsNativePreviewOccluded
    {
        get
        {
            var heartbeat = Volatile.Read(ref _nativePreviewHeartbeat);
            var binding = Volatile.Read(ref _nativeFrameSessionBinding);
            // Occlusion is reported only while capturing, and only when the latest heartbeat
            // belongs to the bound source generation.
            if (!IsCapturing || binding is null || heartbeat is null ||
                heartbeat.Generation != binding.SourceGeneration ||
                heartbeat.PresentResult != 0x087A0001) // DXGI_STATUS_OCCLUDED
                return false;

            // The heartbeat counts only when it is under 2000 ms old. A heartbeat stamped 2500 ms
            // ago means the preview is no longer considered occluded.
            var tickAge = Environment.TickCount64 - heartbeat.At;
            return tickAge >= 0 && tickAge < 2000;
        }
    }

    public long PreviewFrameHeartbeatSequence => Interlocked.Read(ref _nativeFrameHeartbeatSequence);

    private void OnNativeFrameHeartbeatFromNative(
        ulong sourceGeneration,
        int width,
        int height,
        long timestamp,
        int presentResult)
    {
        // Heartbeats for another source generation, or arriving after capture stopped, are
        // ignored. The native library then confirms that the generation is still presenting. A
        // missing library or entry point silently drops the heartbeat.
        var binding = Volatile.Read(ref _nativeFrameSessionBinding);
        if (binding is null || binding.SourceGeneration != sourceGeneration || !IsCapturing)
            return;
        try
        {
            if (CaptureCore.cc_is_presentation_generation_current(sourceGeneration) == 0)
                return;
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            return;
        }

        // Capture-session bindings publish through their own context. Bindings without a context
        // take the phone-source path.
        var context = binding.PublicationContext;
        if (context is not null)
        {
            TryPublishCaptureFrame(
                context.CaptureSession,
                context,
                publish: PublishHeartbeat);
            return;
        }

        TryPublishPhoneFrame(
            binding,
            publish: PublishHeartbeat);

        // This runs only if the chosen publish path accepts the frame. It records the heartbeat
        // time and present result, then bumps the sequence exposed through
        // PreviewFrameHeartbeatSequence.
        void PublishHeartbeat()
        {
            Volatile.Write(
                ref _nativePreviewHeartbeat,
                new NativePreviewHeartbeat(
                    sourceGeneration,
                    Environment.TickCount64,
                    presentResult));
            Interlocked.Increment(ref _nativeFrameHeartbeatSequence);
        }
    }

    private bool TryPublishPhoneFrame(NativeFrameSessionBinding binding, Action publish)
    {
        ArgumentNullException.ThrowIfNull(publish);
        // Every condition is evaluated inside the transition lock, and publish runs while the lock
        // is still held. A phone-source transition therefore cannot swap the binding between the
        // check and the publish.
        lock (_phoneSourceTransitionLock)
        {
            var epoch = DeliveredFrameSessionEpochPublication.Read(ref _deliveredFrameSessionEpoch);
            // Each of these rejects the frame: a replaced binding, a context-bound binding,
            // generation 0, a delivery epoch from another generation, a non-phone backend, stopped
            // capture, or a stale native presentation generation.
            if (!ReferenceEquals(Volatile.Read(ref _nativeFrameSessionBinding), binding) ||
                binding.PublicationContext is not null ||
                binding.SourceGeneration == 0 ||
                epoch?.Generation != binding.DeliveryGeneration ||
                _activeBackend != CaptureBackend.PhoneSource ||
                !IsCapturing ||
                CaptureCore.cc_is_presentation_generation_current(binding.SourceGeneration) == 0)
                return false;
            publish();
            return true;
        }
    }

    private void OnNativeFrameArrivedFromNative(
        ulong sourceGeneration,
        int width,
        int height,
        long timestamp)
    {
        // A frame from any source generation other than the bound one is dropped before any
        // publish path is tried.
        var binding = Volatile.Read(ref _nativeFrameSessionBinding);
        if (binding is null || binding.SourceGeneration != sourceGeneration)
            return;
        var context = binding.PublicationContext;
        if (context is null)
        {
            TryPublishPhoneFrame(binding, () => OnNativeFrameArrived(
                binding, width, height, timestamp));
            return;
        }
        TryPublishCaptureFrame(
            context.CaptureSession,
            context,
            publish: () => OnNativeFrameArrived(binding, width, height, timestamp));
    }

    private void OnNativeFrameArrived(
        NativeFrameSessionBinding binding, int width, int height, long timestamp)
    {
        // Frames are dropped once disposal has begun, or when RecordDeliveredFrame does not accept
        // them.
        if (Volatile.Read(ref _disposeStarted) != 0 ||
            !RecordDeliveredFrame(
                binding.DeliveryGeneration, width, height, timestamp))
            return;
        _hasReceivedFrame = true;
        _frameDeliveryWindow.Observe(timestamp);
        MarkVideoFrameArrived();

        // ★ per-session 计数 (dedicated C# dispatcher 线程)
        _nativeFrameCount++;

        // 背压清空转发的合成帧 (比如 4K 转发分辨率) 会与锁定源分辨率 1080p 混入;
        // 两次分辨率本地发布 (present) 之间切换时将 SoftwareBitmap 交换到共享画布
        // 会触发 WinRT InvalidOperationException (0x8000000B).
        // 仅同时接受源分辨率帧; 在分辨率过渡窗口内掉落预览.
        var expectedWidth = Volatile.Read(ref _expectedNativeFrameWidth);
        var expectedHeight = Volatile.Read(ref _expectedNativeFrameHeight);
        var allowCodecPadding = Volatile.Read(ref _allowNativeCodecPadding) != 0;
        // The padding flag is passed for both parameters, so codec padding is tolerated on width
        // and height together or on neither.
        if (!NativeFrameDimensionPolicy.MatchesExpected(
                expectedWidth,
                expectedHeight,
                width,
                height,
                allowCodecPadding,
                allowCodecPadding))
        {
            // A rejected frame still counts as an arrival, but its preview is not shown.
            MarkVideoFrameArrived();
            // The log fires only when the rejected size changes. A run of 3840x2160 frames against
            // an expected 1920x1080 logs once.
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
        // An accepted padded frame becomes the new expected geometry. For example, expected
        // 1920x1080 and got 1920x1088 makes 1920x1088 the reference for later frames.
        if (allowCodecPadding && (width != expectedWidth || height != expectedHeight))
        {
            Volatile.Write(ref _expectedNativeFrameWidth, width);
            Volatile.Write(ref _expectedNativeFrameHeight, height);
            Logger.Log("Capture", $"Pririlia Link codec geometry accepted: {expectedWidth}x{expectedHeight} -> {width}x{height}");
        }

        _hasReceivedFrame = true;
        MaybeReportCaptureFirstFrame(width, height);
        MarkVideoFrameArrived();

        // ★ 首帧呈现：申请供业务层通过 XamlRoot 负责的生命周期检查路由到 UI 线程, 挂载预览画布。
        // 必须在每个后端均调用 — WriteableBitmap 挂载对于每个后端
        // 都是唯一的外部展示路径.
        if (_firstNativeFrameArmed)
        {
            // The flag is cleared before the handlers run, so a throwing handler does not cause a
            // second first-frame request.
            _firstNativeFrameArmed = false;
            try
            {
                var publicationContext = binding.PublicationContext;
                // The event carries a publish callback bound to this binding. Subscribers are
                // therefore re-validated through the same phone or capture-session gate when they
                // later publish.
                var presentationArgs = publicationContext is null
                    ? new CapturePresentationEventArgs<bool>(
                        true,
                        publish => TryPublishPhoneFrame(binding, publish))
                    : new CapturePresentationEventArgs<bool>(
                        true,
                        publish => TryPublishCaptureFrame(
                            publicationContext.CaptureSession,
                            publicationContext,
                            publish));
                FirstNativeFramePresentationRequested?.Invoke(this, presentationArgs);
                // FirstNativeFrameArrived is raised only for phone-source bindings that have no
                // publication context.
                if (binding.PublicationContext is null)
                    FirstNativeFrameArrived?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Capture", ex, "FirstNativeFrameArrived handler threw");
            }
        }

        // ★ 首帧, 第 60 帧, 第 1800 帧各发布一次状态, 其余每 1800 帧
        if (_nativeFrameCount == 1L || _nativeFrameCount == 60L ||
            _nativeFrameCount == 1800L || _nativeFrameCount % 1800 == 0)
        {
            // The status line is logged on frames 1 and 60 and on every multiple of 1800: 1800,
            // 3600, 5400 and so on.
            Logger.Log("Capture",
                $"★ NativeFrame #{_nativeFrameCount}: {width}x{height} ts={timestamp} fps={MeasuredFps:F1}");
        }

        // 首帧或帧维度有变化时通知新的源比例
        if (width > 0 && height > 0)
        {
            // The size update and SourceAspectChanged fire only for positive dimensions that
            // differ from the current ones. Repeated frames of the same size raise nothing.
            if (width != CurrentWidth || height != CurrentHeight)
            {
                CurrentWidth = width;
                CurrentHeight = height;
                SourceAspectChanged?.Invoke(this, (width, height));
            }
        }

        // backend 自身计数 FPS 不再适用
        MeasuredFps = binding.UiFrameRate.Observe(
            Stopwatch.GetElapsedTime(0).Ticks);
    }

}

/*
 * Recovers the capture pipeline after faults and manages the SinkWriter recorders for foreground
 * recording and the replay buffer. ForceHardReconnectAsync stops capture, waits for native stop
 * transitions to settle, shuts the native core down under a deadline and reopens the device,
 * rechecking the device session after each wait. ForceNativeCoreReset does a synchronous teardown,
 * re-registers the native callbacks, re-runs cc_init when a panel is attached and then publishes a
 * stopped state. Snapshot requests go through a demand gate, wait for a produced frame and copy it
 * under _frameLock. Recorders are built outside _recorderLock and admitted under it only if the
 * slot is still free, no finalization is pending and the capture generation is unchanged. Stopping
 * detaches a recorder by owner id and returns a delegate that blocks on a background drain and
 * stop.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using Windows.UI;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using Microsoft.UI.Xaml.Controls;
using WinRT;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary> Async hard reconnect triggered by capture watchdog. </summary>
        public async Task ForceHardReconnectAsync(long expectedSessionGeneration = 0, string? expectedDeviceKey = null, CaptureDevice? deviceOverride = null)
        {
            // A disposed service returns at once, without stopping capture and without logging.
            if (IsDisposed) return;

            // Capture the device session observed by the caller. Do NOT replace this
            // with the current active device: if the operator selects a new source
            // while the hard reconnect is waiting, the old attempt must cancel at its
            // next checkpoint rather than quietly operating on the new session.
            if (expectedSessionGeneration == 0)
            {
                // A zero generation means "the session current now", so both generation and key
                // are snapshotted here. A caller that passes a non-zero generation but no key is
                // compared against a null key.
                expectedSessionGeneration = Interlocked.Read(ref _deviceSessionGeneration);
                expectedDeviceKey = Volatile.Read(ref _deviceSessionKey);
            }

            // Evaluated again after every await below, because device selection or disposal can
            // change either value while this method is suspended.
            bool IsSessionCurrent()
                => !IsDisposed
                   && Interlocked.Read(ref _deviceSessionGeneration) == expectedSessionGeneration
                   && Volatile.Read(ref _deviceSessionKey) == expectedDeviceKey;

            if (!IsSessionCurrent())
            {
                Logger.Log("Capture", "ForceHardReconnect discarded before start: stale device session");
                return;
            }

            // Use the device supplied by the caller, otherwise the current device.
            var device = deviceOverride ?? _currentDevice;
            // Without a device nothing has been stopped yet, so returning here leaves capture as
            // it was.
            if (device == null) { Logger.Log("Capture", "ForceHardReconnect: No current device"); return; }
            // The requested size and rate are read before StopAsync, so the reopen uses the values
            // in effect when the reconnect began.
            int w = _requestedWidth, h = _requestedHeight;
            double fps = _requestedFps;
            Logger.Log("Capture", $"═══ FORCE HARD RECONNECT: {device.Name} ═══");

            // 1. Stop any in-progress capture.
            try { await StopAsync(); } catch (Exception ex) { Logger.Error("Capture", ex, "ForceHardReconnect: StopAsync"); }
            if (!IsSessionCurrent()) { Logger.Log("Capture", "ForceHardReconnect discarded after StopAsync: stale device session"); return; }

            // 2. Fail closed: wait for the native stop transitions to quiesce before cc_shutdown.
            bool nativeIdleForShutdown = await WaitForNativeStopTransitionsAsync(TimeSpan.FromSeconds(8)).ConfigureAwait(true);
            if (IsDisposed) return;
            // This path throws instead of returning, so the caller gets
            // NativeRestartRequiredException and cc_shutdown is never reached while native stop is
            // still in progress.
            if (!nativeIdleForShutdown)
            {
                Logger.Log("Capture", "ForceHardReconnect: native stop did not quiesce within 8s; managed fallback and cc_shutdown suppressed");
                throw new CoreLogic.NativeRestartRequiredException("native stop did not quiesce during hard reconnect");
            }

            // 3. Shut down the native core with a bounded deadline.
            if (_nativeCoreInitialized && nativeIdleForShutdown)
            {
                // The condition depends only on _nativeCoreInitialized here, because the not-idle
                // case has already thrown.
                try
                {
                    Logger.Log("Capture", "ForceHardReconnect: calling bounded cc_shutdown()");
                    await CoreLogic.NativeCaptureStartDeadline.RunAsync(
                        () => CaptureCore.cc_shutdown(),
                        TimeSpan.FromSeconds(8),
                        "cc_shutdown").ConfigureAwait(true);
                }
                catch (DllNotFoundException) { /* no-op */ }
                catch (CoreLogic.NativeRestartRequiredException)
                {
                    // The deadline helper's own exception is passed on unchanged, so it is not
                    // wrapped a second time.
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Error("Capture", ex, "ForceHardReconnect: cc_shutdown");
                    // Any other failure becomes a restart-required exception. Because the throw
                    // comes first, _nativeCoreInitialized stays true.
                    throw new CoreLogic.NativeRestartRequiredException(
                        "native shutdown failed during hard reconnect");
                }
                // Reached only after a successful shutdown or a missing DLL.
                _nativeCoreInitialized = false;
            }

            // 4. Give the OS a brief moment to release handles and let the
            //    camera driver settle before we reopen.
            await Task.Delay(500);
            if (!IsSessionCurrent()) { Logger.Log("Capture", "ForceHardReconnect discarded after release delay: stale device session"); return; }

            // ForceNativeCoreReset sets this flag when native setup fails, so it is cleared here
            // to keep that mark from carrying into this reopen.
            _nativeCoreUnavailable = false;

            // 5. Re-open the device at the original resolution/fps.
            _lastReconnectTime = DateTime.UtcNow;
            // _lastReconnectTime is stamped before the reopen starts. The argument derived from
            // nativeIdleForShutdown is always false here, since the not-idle case threw above.
            await StartAsyncInternal(device, w, h, fps, !nativeIdleForShutdown, false, null, false, null, 0L, null);
            // When the session changed during the reopen, the started capture is not reversed
            // here; only the log line differs.
            if (!IsSessionCurrent())
            {
                Logger.Log("Capture", "ForceHardReconnect completed for stale session; result ignored");
                return;
            }
            Logger.Log("Capture", $"ForceHardReconnect returned (capturing={IsCapturing}, activeBackend={_activeBackend})");
        }

        /// <summary>
        /// Timeout circuit-breaker hard reset.
        /// Stops native capture, shuts the native core down, re-applies the error, state, audio-level
        /// and frame callbacks, and re-runs cc_init when a SwapChainPanel is attached.
        /// Afterwards the service is published as stopped.
        /// </summary>
        public void ForceNativeCoreReset()
        {
            if (IsDisposed)
            {
                return;
            }

            // Snapshot of the lifecycle generation. TryPublishNativeCoreInitialized compares
            // against it later, so a reset overtaken by another lifecycle change does not mark its
            // core as live.
            long resetGeneration = Volatile.Read(ref _lifecycleGeneration);
            Logger.Log("Capture", "★ ForceNativeCoreReset: hard reset invoked (timeout breaker)");
            // These invalidations run before any native call, so state tied to the old session is
            // retired even if the native calls below throw and are swallowed.
            InvalidateDeliveredFrameSession();
            ResetCaptureFormatEvidence();

            // 1. Stop any active native capture.
            RetireCurrentCaptureStartPublicationContext("force-reset");
            _captureSessionGate.Invalidate();
            // Clears the cached bitmap and invalidates the snapshot demand gate, so pending
            // GetLatestBitmapAsync callers see the old session as stale.
            InvalidateLatestBitmapCache();
            Studio.StudioSession.BindManagedPrimary(this, 0);
            InvalidateMFVideoSession();
            // Cancellation errors, such as on an already disposed source, are ignored because the
            // reset must continue.
            try { _captureCts?.Cancel(); } catch { }
            if (_nativeCoreInitialized)
            {
                // Stop calls go to the native core only while it is marked initialised. Each call
                // is swallowed on its own, so a failing video stop does not skip the audio stop.
                try { CaptureCore.cc_stop_capture(); } catch { }
                try { CaptureCore.cc_stop_audio(); } catch { }
            }

            // 2. Tear down the native core completely. After this, cc_init must be called again.
            if (_nativeCoreInitialized)
            {
                try
                {
                    // Unlike ForceHardReconnectAsync, this shutdown runs synchronously with no
                    // deadline.
                    CaptureCore.cc_shutdown();
                    Logger.Log("Capture", "ForceNativeCoreReset: cc_shutdown() returned");
                }
                catch (DllNotFoundException) { _nativeCoreUnavailable = true; }
                catch (Exception ex) { Logger.Error("Capture", ex, "ForceNativeCoreReset: cc_shutdown"); }
                _nativeCoreInitialized = false;
            }

            // 3. Re-initialise the native core with the same SwapChainPanel and re-apply
            //    the error callback, frame callback and scale mode.
            if (_swapChainPanelPtr != IntPtr.Zero)
            {
                // Disposal is rechecked between steps. Any return taken here skips the
                // stopped-state publication at the end of the method.
                if (IsDisposed)
                {
                    return;
                }

                try
                {
                    // Each delegate is created once and kept in a field, so later resets reuse the
                    // same instance. It is passed to RootNativeCallback before the native core
                    // receives it.
                    if (_nativeErrorCallbackDelegate == null)
                    {
                        // Once disposal has started, native error reports are dropped instead of
                        // logged.
                        _nativeErrorCallbackDelegate = (code, message) =>
                        {
                            if (Volatile.Read(ref _disposeStarted) != 0)
                            {
                                return;
                            }

                            Logger.Log("NativeCore", $"[error#0x{code:X8}] {message}");
                        };
                    }
                    if (_nativeAudioLevelCallbackDelegate == null)
                    {
                        _nativeAudioLevelCallbackDelegate = ObserveNativeAudioLevel;
                    }
                    RootNativeCallback(_nativeErrorCallbackDelegate);
                    RootNativeCallback(_nativeAudioLevelCallbackDelegate);
                    if (IsDisposed)
                    {
                        return;
                    }
                    // Failures registering the error or audio callbacks are ignored. The state
                    // callback registration below is not wrapped, so its failure goes to the outer
                    // catch.
                    try { CaptureCore.cc_set_error_callback(_nativeErrorCallbackDelegate); } catch { }
                    try { CaptureCore.cc_set_audio_level_callback(_nativeAudioLevelCallbackDelegate); } catch { }

                    if (_nativeStateCallbackDelegate == null)
                    {
                        _nativeStateCallbackDelegate = (code, message) =>
                        {
                            Logger.Log("NativeCore", $"[state#{code}] {message}");
                        };
                    }
                    RootNativeCallback(_nativeStateCallbackDelegate);
                    if (IsDisposed)
                    {
                        return;
                    }
                    CaptureCore.cc_set_state_callback(_nativeStateCallbackDelegate);

                    // Invoke cc_init on the UI thread and block the calling thread until
                    // it has completed, so the fresh instance is live before continuing.
                    int initResult;
                    try
                    {
                        // Blocks this thread until the UI-thread dispatch of cc_init completes, so
                        // everything after it sees the finished result.
                        initResult = InvokeCcInitOnUiThreadAsync(null, null)
                            .GetAwaiter()
                            .GetResult();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("NativeCore", ex, "ForceNativeCoreReset: cc_init dispatch threw");
                        // A dispatch exception becomes an E_FAIL result, so it takes the same
                        // non-zero branch as a native failure.
                        initResult = unchecked((int)0x80004005); // E_FAIL
                    }
                    // If disposal began during init, the fresh instance is shut down again instead
                    // of being left running.
                    if (IsDisposed)
                    {
                        try { CaptureCore.cc_shutdown(); } catch { }
                        return;
                    }

                    // A non-zero result leaves _nativeCoreInitialized false and
                    // _nativeCoreUnavailable untouched.
                    if (initResult != 0)
                    {
                        Logger.Log("Capture", $"★ ForceNativeCoreReset: cc_init failed 0x{initResult:X8} — next StartAsync will retry NativeCore (no persistent disable)");
                        // Do not flip _nativeCoreUnavailable; let the next StartAsync retry.
                    }
                    else
                    {
                        // Re-wire frame callback (cc_init doesn't retain it)
                        if (_nativeFrameCallbackDelegate == null)
                        {
                            // The native callback supplies size, timestamp and source generation
                            // in that order; the handler takes the generation first, so the lambda
                            // reorders the arguments.
                            _nativeFrameCallbackDelegate = (w, h, timestamp, sourceGeneration) =>
                                OnNativeFrameArrivedFromNative(sourceGeneration, w, h, timestamp);
                        }
                        if (_nativeFrameHeartbeatCallbackDelegate == null)
                        {
                            _nativeFrameHeartbeatCallbackDelegate = (w, h, timestamp, sourceGeneration, presentResult) =>
                                OnNativeFrameHeartbeatFromNative(sourceGeneration, w, h, timestamp, presentResult);
                        }
                        RootNativeCallback(_nativeFrameCallbackDelegate);
                        RootNativeCallback(_nativeFrameHeartbeatCallbackDelegate);
                        if (IsDisposed)
                        {
                            try { CaptureCore.cc_shutdown(); } catch { }
                            return;
                        }
                        CaptureCore.cc_set_frame_callback(_nativeFrameCallbackDelegate);
                        CaptureCore.cc_set_frame_heartbeat_callback(_nativeFrameHeartbeatCallbackDelegate);
                        if (IsDisposed)
                        {
                            try { CaptureCore.cc_shutdown(); } catch { }
                            return;
                        }

                        // If the lifecycle generation moved on during the reset, the new core is
                        // not published and is shut down instead.
                        if (!TryPublishNativeCoreInitialized(resetGeneration))
                        {
                            try { CaptureCore.cc_shutdown(); } catch { }
                            return;
                        }

                        // Restore last resize/scale state if the user had dragged the window
                        if (_pendingResizeW > 0 && _pendingResizeH > 0)
                        {
                            try { CaptureCore.cc_resize_swapchain(_pendingResizeW, _pendingResizeH, _pendingScaleX, _pendingScaleY); } catch { }
                        }
                        try { CaptureCore.cc_set_scale_mode(InitialScaleMode); } catch { }

                        Logger.Log("Capture", "✓ ForceNativeCoreReset: capture_core.dll reinitialised");
                    }
                }
                catch (DllNotFoundException) { _nativeCoreUnavailable = true; }
                catch (Exception ex) { Logger.Error("Capture", ex, "ForceNativeCoreReset: cc_init"); _nativeCoreUnavailable = true; }
            }
            else
            {
                Logger.Log("Capture", "ForceNativeCoreReset: no SwapChainPanel attached — skipping cc_init (will retry on next StartAsync)");
                // Leave _nativeCoreInitialized false so the next StartAsync goes through the NativeCore path
                // with its own SwapChainPanel handoff.
            }

            // 4. Publish a stopped state so public observers cannot retain `IsCapturing=true`
            //    for a core generation that has just been discarded.
            var previousBackend = _activeBackend;
            _activeBackend = CaptureBackend.None;
            IsCapturing = false;
            MeasuredFps = 0;
            LatencyMs = 0;
            _hasReceivedFrame = false;
            _firstFrameTelemetrySent = false;
            _hasLoggedFirstMFFrame = false;
            _perfLastFrameTicks = 0;
            _droppedFrameCount = 0;
            CaptureStartedAt = DateTime.MinValue;
            // Clearing the device means a later ForceHardReconnectAsync needs a deviceOverride, or
            // it returns at its no-device check.
            _currentDevice = null;
            // The backend-changed event fires only when a backend was actually active.
            if (previousBackend != CaptureBackend.None)
            {
                PublishBackendChanged(CaptureBackend.None, null);
            }
            // Ensure MediaCapture is disposed so the watchdog / UI doesn't see a stale instance.
            try { _recordingMediaCapture?.Dispose(); } catch { }
            _recordingMediaCapture = null;
            PublishStateChanged(false, null);

            Logger.Log("Capture", "ForceNativeCoreReset: complete");
        }

        /// <summary>
        /// The public overload binds to the session current at call time.
        /// </summary>
        public Task<SoftwareBitmap?> GetLatestBitmapAsync(CancellationToken cancellationToken = default)
        {
            var session = _captureSessionGate.Current;
            return GetLatestBitmapAsync(session, cancellationToken);
        }

        private async Task<SoftwareBitmap?> GetLatestBitmapAsync(
            CoreLogic.CaptureSessionSnapshot expectedSession,
            CancellationToken cancellationToken)
        {
            // Returns null when no session exists (generation zero or less), while the native core
            // is active, or when the session is already stale.
            if (expectedSession.Generation <= 0 ||
                IsNativeCoreActive ||
                !_captureSessionGate.IsCurrent(expectedSession))
            {
                return null;
            }

            // Registers demand for a snapshot tied to this session. Its completion reports whether
            // a frame was produced.
            CoreLogic.FrameSnapshotRequest request =
                _frameSnapshotDemandGate.Request(expectedSession);

            bool produced;
            try
            {
                // A timeout or cancellation returns null instead of throwing. The finally releases
                // the request on every path, including success.
                produced = await request.Completion
                    .WaitAsync(FrameSnapshotRequestTimeout, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                return null;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            finally
            {
                _frameSnapshotDemandGate.Release(request);
            }

            if (!produced || !_captureSessionGate.IsCurrent(expectedSession))
            {
                return null;
            }

            SoftwareBitmap? snapshot;
            lock (_frameLock)
            {
                // The cached bitmap must belong to the same session, so a frame from a newer
                // session is never returned to this caller.
                if (_latestBitmap == null || _latestBitmapSession != expectedSession)
                {
                    return null;
                }
                // The copy is made under the lock, so the caller owns a bitmap that
                // InvalidateLatestBitmapCache cannot dispose.
                snapshot = SoftwareBitmap.Copy(_latestBitmap);
            }

            // Rechecked after the copy; a stale copy is disposed here because the caller will
            // never receive it.
            if (!_captureSessionGate.IsCurrent(expectedSession))
            {
                snapshot.Dispose();
                return null;
            }

            return snapshot;
        }

        internal async Task<CoreLogic.HighlightThumbnailSnapshot?> TryCaptureHighlightThumbnailAsync(
            CoreLogic.CaptureSessionSnapshot expectedSession,
            CancellationToken cancellationToken = default)
        {
            SoftwareBitmap? bitmap =
                await GetLatestBitmapAsync(expectedSession, cancellationToken)
                    .ConfigureAwait(false);
            if (bitmap is null)
            {
                return null;
            }

            byte[]? pixels = null;
            int width;
            int height;
            int byteCount;
            try
            {
                // Only premultiplied BGRA8 is accepted. Other formats return null, and the bitmap
                // is still disposed in the finally.
                if (bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
                    bitmap.BitmapAlphaMode != BitmapAlphaMode.Premultiplied)
                {
                    return null;
                }

                width = bitmap.PixelWidth;
                height = bitmap.PixelHeight;
                // Four bytes per pixel, for example 1920×1080×4 = 8,294,400. checked turns an
                // overflow into an exception, which the catch below turns into a null result.
                byteCount = checked(width * height * 4);
                // The pool may return a larger array, so only the first byteCount bytes are used,
                // both for the copy and for the span.
                pixels = ArrayPool<byte>.Shared.Rent(byteCount);
                bitmap.CopyToBuffer(pixels.AsBuffer(0, byteCount));

                CoreLogic.HighlightThumbnailSnapshot? thumbnail =
                    CoreLogic.HighlightThumbnailPolicy.TryCreate(
                        pixels.AsSpan(0, byteCount),
                        width,
                        height);
                // The session is checked again after the thumbnail is built, so a result for a
                // session that ended meanwhile is dropped.
                return _captureSessionGate.IsCurrent(expectedSession) ? thumbnail : null;
            }
            catch (Exception ex)
            {
                // Only the exception type name is logged.
                Logger.Log("Highlight", "Thumbnail snapshot unavailable: " + ex.GetType().Name);
                return null;
            }
            finally
            {
                // Runs on every path, including the early returns, so the copy is always disposed
                // and the rented buffer always returned.
                bitmap.Dispose();
                if (pixels is not null)
                {
                    ArrayPool<byte>.Shared.Return(pixels);
                }
            }
        }

        private void InvalidateLatestBitmapCache()
        {
            // The demand gate is invalidated before the cache is cleared.
            _frameSnapshotDemandGate.Invalidate();
            SoftwareBitmap? replaced;
            lock (_frameLock)
            {
                // The bitmap is swapped out under the lock and disposed outside it, which keeps
                // the lock short.
                replaced = _latestBitmap;
                _latestBitmap = null;
                _latestBitmapSession = default;
            }
            replaced?.Dispose();
        }

        /// <summary>
        /// Convenience overload that discards the owner id.
        /// </summary>
        public bool StartDirectShowRecording(string outputPath, uint videoBitrate)
            => StartDirectShowRecording(outputPath, videoBitrate, out _);

        public bool StartDirectShowRecording(
            string outputPath,
            uint videoBitrate,
            out ulong ownerId,
            VideoCodec codec = VideoCodec.H264,
            int outputWidth = 0,
            int outputHeight = 0)
        {
            // ownerId stays 0 on every failure path. The Take methods reject 0, so a failed start
            // cannot be used to stop another owner.
            ownerId = 0;
            Logger.Log("Capture", $"StartDirectShowRecording: backend={_activeBackend}, path={outputPath}, bitrate={videoBitrate}, video={CurrentWidth}x{CurrentHeight}@{CurrentFps}fps ({PixelFormat}), audio={MFAudioFormat.Item1}Hz/{MFAudioFormat.Item2}bit/{MFAudioFormat.Item3}ch");
            if (!SupportsSinkWriterRecording)
            {
                Logger.Log("Capture", $"StartDirectShowRecording: SKIPPED — backend {_activeBackend} does not support SinkWriter");
                return false;
            }

            // Captured before the slow SinkWriter start and compared again at admission, so a
            // recorder built for an older capture generation is refused.
            long directShowGeneration = DiagnosticCaptureGeneration;
            if (_writeQueue?.IsAddingCompleted == true)
            {
                return false;
            }
            EnsureWriterThreadForSinkWriter();

            // Only a fast pre-check. Start runs outside the lock, so the same conditions are
            // checked again at admission.
            lock (_recorderLock)
            {
                if (_sinkRecorder != null || _managedRecordingFinalizationPending != 0)
                {
                    Logger.Log("Capture", "StartDirectShowRecording: SKIPPED — _sinkRecorder already exists");
                    return false;
                }
            }
            var newRecorder = new SinkWriterRecorder();
            // ★ Pass audio format and codec to SinkWriter.
            var audioFormat = ReadSinkAudioFormat();
            // For MediaCapture, a caller-supplied output dimension replaces the
            // current capture dimension.
            int configuredOutputWidth =
                _activeBackend == CaptureBackend.MediaCapture && outputWidth > 0
                    ? outputWidth
                    : CurrentWidth;
            int configuredOutputHeight =
                _activeBackend == CaptureBackend.MediaCapture && outputHeight > 0
                    ? outputHeight
                    : CurrentHeight;
            // MediaCapture frames are described to the writer as RGB32; other backends pass their
            // own PixelFormat.
            if (!newRecorder.Start(
                    outputPath,
                    configuredOutputWidth,
                    configuredOutputHeight,
                    CurrentFps,
                    _activeBackend == CaptureBackend.MediaCapture ? "RGB32" : PixelFormat,
                    videoBitrate,
                    audioFormat.SampleRate,
                    audioFormat.BitsPerSample,
                    audioFormat.Channels,
                    codec,
                    audioFormat.IeeeFloat))
            {
                Logger.Log("Capture", "StartDirectShowRecording: SinkWriter.Start() returned false");
                newRecorder.Dispose();
                return false;
            }
            newRecorder.SourceGeneration = directShowGeneration;

            // Atomic admission for the already-running foreground DirectShow
            // recorder. A direct session may have published an owner while
            // SinkWriter.Start was in progress; never overwrite that owner.
            bool installedDirectShowRecorder;
            lock (_recorderLock)
            {
                // Admission requires an empty slot, no finalization in progress and an unchanged
                // capture generation, all checked together under one lock.
                if (_sinkRecorder == null &&
                    _managedRecordingFinalizationPending == 0 &&
                    DiagnosticCaptureGeneration == directShowGeneration)
                {
                    _sinkRecorder = newRecorder;
                    ownerId = newRecorder.OwnerId;
                    _sinkRecordingPath = outputPath;
                    installedDirectShowRecorder = true;
                }
                else
                {
                    // A rejected candidate raises the pending counter. This blocks new starts
                    // until the background cleanup below lowers it in its finally.
                    _managedRecordingFinalizationPending++;
                    installedDirectShowRecorder = false;
                }
            }
            if (!installedDirectShowRecorder)
            {
                // The candidate is stopped and disposed off the calling thread. Its output is not
                // deleted, and its Stop result is discarded.
                _ = Task.Run(() =>
                {
                    try
                    {
                        _ = newRecorder.Stop();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Capture", ex,
                            "Rejected recording finalization failed; material retained");
                    }
                    finally
                    {
                        try { newRecorder.Dispose(); }
                        catch (Exception ex) { Logger.Error("Capture", ex,
                            "Rejected recording disposal failed; material retained"); }
                        finally
                        {
                            lock (_recorderLock) { _managedRecordingFinalizationPending--; }
                        }
                    }
                });
                Logger.Log("Capture",
                    "StartDirectShowRecording: admission changed; candidate cleanup pending, material retained");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The owner id is looked up and then taken. If the recorder changed in between, Take
        /// returns null and so does this call; otherwise the call blocks until finalization ends.
        /// </summary>
        public string? StopDirectShowRecording()
            => TakeDirectShowRecordingFinalization(GetDirectShowRecordingOwnerId())?.Invoke();

        internal ulong GetDirectShowRecordingOwnerId()
        {
            lock (_recorderLock)
            {
                return _sinkRecorder?.OwnerId ?? 0;
            }
        }

        /// <summary>
        /// Locks are taken in the order _writerAdmissionLock, then _recorderLock. The recorder is
        /// detached and the pending counter raised under both, so no new start is admitted while it
        /// finalizes.
        /// </summary>
        internal Func<string?>? TakeDirectShowRecordingFinalization(ulong ownerId)
        {
            SinkWriterRecorder old;
            lock (_writerAdmissionLock)
            {
                lock (_recorderLock)
                {
                    if (ownerId == 0 ||
                        _sinkRecorder == null ||
                        _sinkRecorder.OwnerId != ownerId)
                    {
                        return null;
                    }
                    old = _sinkRecorder;
                    _managedRecordingFinalizationPending++;
                    _sinkRecorder = null;
                    _sinkRecordingPath = null;
                }
            }

            // The queue reference is captured now; the background task drains it before calling
            // Stop on the detached recorder.
            var localQueue = _writeQueue;
            Task<string?> finalization = Task.Run(() =>
            {
                try
                {
                    DrainRetiredWriter(localQueue);
                    return old.Stop();
                }
                finally
                {
                    try { old.Dispose(); }
                    finally
                    {
                        lock (_recorderLock) { _managedRecordingFinalizationPending--; }
                    }
                }
            });
            // Finalization runs even if the delegate is never called. Calling it blocks, and an
            // exception from the drain or from Stop surfaces through GetResult.
            return () => finalization.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Read without _recorderLock.
        /// </summary>
        public bool IsSinkWriterRecording => _sinkRecorder?.IsRecording == true;

        public void FeedExternalAudio(
            byte[] data,
            int length,
            int sampleRate,
            int bitsPerSample,
            int channels,
            long captureTimestamp = 0,
            bool isIeeeFloat = false)
        {
            // ★ Adopt rate and stream layout from external source when CaptureService
            // doesn't have one yet (e.g., external USB camera MMDevice preview).
            if (sampleRate > 0)
            {
                // The format is adopted only once: the first call with a positive sample rate wins
                // while the flag is 0, and later formats are ignored. This runs even when no data
                // follows.
                lock (_sinkAudioFormatLock)
                {
                    if (_mfAudioFormatInitialized == 0)
                    {
                        Volatile.Write(ref _sinkAudioFormat,
                            new SinkAudioFormat(sampleRate, bitsPerSample, channels, isIeeeFloat));
                        Interlocked.Exchange(ref _mfAudioFormatInitialized, 1);
                        Logger.Log("Capture",
                            $"FeedExternalAudio: Audio format adopted from external source — {sampleRate}Hz/{bitsPerSample}bit/{channels}ch float={isIeeeFloat}");
                    }
                }
            }

            if (length <= 0) return;

            var localWriteQueue = _writeQueue;
            if (localWriteQueue == null || localWriteQueue.IsAddingCompleted)
            {
                return;
            }

            // With no recorder of either kind, audio is dropped before anything is copied. The
            // fields are read without the lock.
            if (_sinkRecorder == null && _replayRecorder == null)
                return;

            // The caller's data is copied into a pooled buffer. On a successful enqueue the queue
            // takes ownership; otherwise the buffer is returned here.
            var buf = ArrayPool<byte>.Shared.Rent(length);
            Buffer.BlockCopy(data, 0, buf, 0, length);
            // A missing capture timestamp falls back to the current Stopwatch tick count.
            long timestamp = captureTimestamp > 0 ? captureTimestamp : Stopwatch.GetTimestamp();
            try
            {
                if (!TryEnqueueWriteItem(
                        localWriteQueue,
                        CreateWriteItem(buf, length, isVideo: false, isExternal: true)
                            with { Timestamp = timestamp }))
                {
                    ArrayPool<byte>.Shared.Return(buf);
                }
            }
            catch (InvalidOperationException)
            {
                ArrayPool<byte>.Shared.Return(buf);
                return;
            }
        }

        public void PauseDirectShowRecording()
        {
            // Pause and Resume act under the recorder lock and do nothing when no recorder exists.
            lock (_recorderLock)
            {
                if (_sinkRecorder == null) return;
                _sinkRecorder.Pause();
            }
        }

        public void ResumeDirectShowRecording()
        {
            lock (_recorderLock)
            {
                if (_sinkRecorder == null) return;
                _sinkRecorder.Resume();
            }
        }

        public bool StartDirectShowReplayBuffer(string tempDir)
            => StartDirectShowReplayBuffer(tempDir, out _);

        public bool StartDirectShowReplayBuffer(string tempDir, out ulong ownerId)
        {
            ownerId = 0;
            Logger.Log("Capture", $"StartDirectShowReplayBuffer: backend={_activeBackend}");
            if (!SupportsSinkWriterRecording)
            {
                Logger.Log("Capture", $"StartDirectShowReplayBuffer: SKIPPED — backend {_activeBackend} does not support SinkWriter");
                return false;
            }

            long directShowGeneration = DiagnosticCaptureGeneration;
            if (_writeQueue?.IsAddingCompleted == true)
            {
                return false;
            }
            EnsureWriterThreadForSinkWriter();

            lock (_recorderLock)
            {
                // Replay uses its own slot and pending counter, so a replay buffer can run next to
                // a foreground recording.
                if (_replayRecorder != null || _managedReplayFinalizationPending != 0)
                {
                    Logger.Log("Capture", "StartDirectShowReplayBuffer: SKIPPED — _replayRecorder already exists");
                    return false;
                }
            }
            var newRecorder = new SinkWriterRecorder();
            // A fresh GUID in N format gives each replay segment its own file in tempDir.
            string replayOutputPath = System.IO.Path.Combine(tempDir,
                $"pririlia-replay-{Guid.NewGuid():N}.mp4");
            // The bitrate has a floor of 2,000,000: if the Low-level calculation returns, say,
            // 1,500,000, then 2,000,000 is used.
            uint replayBitrate = (uint)Math.Max(
                BitrateCalculator.Calculate(
                    CurrentWidth,
                    CurrentHeight,
                    CurrentFps,
                    VideoCodec.H264,
                    BitrateLevel.Low),
                2_000_000L);
            var audioFormat = ReadSinkAudioFormat();
            // Replay always records H264 at the current capture size; unlike foreground recording,
            // there is no output-size override.
            if (!newRecorder.Start(
                    replayOutputPath,
                    CurrentWidth,
                    CurrentHeight,
                    CurrentFps,
                    _activeBackend == CaptureBackend.MediaCapture ? "RGB32" : PixelFormat,
                    replayBitrate,
                    audioFormat.SampleRate,
                    audioFormat.BitsPerSample,
                    audioFormat.Channels,
                    VideoCodec.H264,
                    audioFormat.IeeeFloat))
            {
                newRecorder.Dispose();
                return false;
            }
            newRecorder.SourceGeneration = directShowGeneration;

            // Atomic owner admission; an owner published while Start was running
            // retains precedence.
            bool installedDirectShowReplayRecorder;
            lock (_recorderLock)
            {
                // Same three-part admission as foreground recording, applied to the replay slot.
                if (_replayRecorder == null &&
                    _managedReplayFinalizationPending == 0 &&
                    DiagnosticCaptureGeneration == directShowGeneration)
                {
                    _replayRecorder = newRecorder;
                    ownerId = newRecorder.OwnerId;
                    _replayTempPath = replayOutputPath;
                    installedDirectShowReplayRecorder = true;
                }
                else
                {
                    _managedReplayFinalizationPending++;
                    installedDirectShowReplayRecorder = false;
                }
            }
            if (!installedDirectShowReplayRecorder)
            {
                // A rejected replay candidate is finalized in the background, and its temp file is
                // left in place.
                _ = Task.Run(() =>
                {
                    try
                    {
                        _ = newRecorder.Stop();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Capture", ex,
                            "Rejected recording finalization failed; material retained");
                    }
                    finally
                    {
                        try { newRecorder.Dispose(); }
                        catch (Exception ex) { Logger.Error("Capture", ex,
                            "Rejected recording disposal failed; material retained"); }
                        finally
                        {
                            lock (_recorderLock) { _managedReplayFinalizationPending--; }
                        }
                    }
                });
                Logger.Log("Capture",
                    "StartDirectShowReplayBuffer: admission changed; candidate cleanup pending, material retained");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Blocks until the detached replay recorder has been drained, stopped and disposed, and
        /// returns Stop's result. Returns null when no replay owner is current.
        /// </summary>
        public string? StopDirectShowReplayBuffer()
            => TakeDirectShowReplayFinalization(GetDirectShowReplayOwnerId())?.Invoke();

        internal ulong GetDirectShowReplayOwnerId()
        {
            lock (_recorderLock)
            {
                return _replayRecorder?.OwnerId ?? 0;
            }
        }

        internal Func<string?>? TakeDirectShowReplayFinalization(ulong ownerId)
        {
            SinkWriterRecorder old;
            lock (_writerAdmissionLock)
            {
                lock (_recorderLock)
                {
                    // Owner id 0, an empty slot or a different owner all return null without
                    // changing anything.
                    if (ownerId == 0 ||
                        _replayRecorder == null ||
                        _replayRecorder.OwnerId != ownerId)
                    {
                        return null;
                    }
                    old = _replayRecorder;
                    _managedReplayFinalizationPending++;
                    _replayRecorder = null;
                    _replayTempPath = null;
                }
            }

            var localQueue = _writeQueue;
            Task<string?> finalization = Task.Run(() =>
            {
                try
                {
                    DrainRetiredWriter(localQueue);
                    return old.Stop();
                }
                finally
                {
                    try { old.Dispose(); }
                    finally
                    {
                        lock (_recorderLock) { _managedReplayFinalizationPending--; }
                    }
                }
            });
            // Same contract as the recording delegate: finalization always runs, and invoking the
            // delegate blocks until it ends.
            return () => finalization.GetAwaiter().GetResult();
        }

        public bool RestartDirectShowReplayAfterSave(string tempDir)
        {
            // The stop blocks until its finally has lowered the pending counter, so the start that
            // follows is not refused for a pending finalization. If the stop throws, no start
            // happens.
            StopDirectShowReplayBuffer();
            return StartDirectShowReplayBuffer(tempDir);
        }

        public static async Task<List<MediaFormat>> EnumerateFormatsAsync(CaptureDevice device)
        {
            // Merge results from MF enumeration AND MC enumeration.
            // Some devices expose formats via MF but not MC, and vice versa,
            // so both passes always run and their results are merged.
            List<MediaFormat> mfFormats = TryEnumMFFormats(device);
            List<MediaFormat> mcFormats = await EnumerateFormatsViaMCAsync(device);

            // The merge removes duplicates by resolution, frame rate and subtype, as the log line
            // records.
            var merged = CoreLogic.MediaFormatCapabilityMerger.Merge(mfFormats, mcFormats);
            Logger.Log("Capture", $"Format merge: MF={mfFormats.Count}, MC={mcFormats.Count}, " +
                              $"unique={merged.Count} (key=resolution/fps/subtype)");
            return merged;
        }
    }
}

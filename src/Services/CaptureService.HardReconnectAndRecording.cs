/*
 * Coordinates the capture device's recovery paths, the managed frame snapshot readers, and the
 * SinkWriter-based recording and replay buffer. ForceHardReconnectAsync stops capture, waits for
 * the native side to go idle, shuts down the native core and then restarts capture, dropping out
 * whenever the device session it started for is no longer current. ForceNativeCoreReset is the
 * synchronous breaker: it invalidates session-bound state, stops and re-initialises the native
 * core, and clears backend state. Recording and replay each pair a start method with an
 * owner-id-based finalization handoff, and a per-kind pending counter keeps a new recorder from
 * being admitted while an old one is still finalizing.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using Microsoft.UI.Xaml.Controls;
using Windows.Graphics.DirectX;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;

namespace SelvoNor.Services;

/// <summary>
/// Preview/capture coordinator.
/// </summary>
public sealed partial class CaptureService : IDisposable
{
    /// <summary>
    /// Restarts capture on the same or an overridden device with the size and rate last requested.
    /// After each await it checks the expected session again and returns quietly if another session
    /// replaced it. It throws NativeRestartRequiredException when the native side cannot be stopped
    /// or shut down within its deadline, so callers must be ready for that exception as well as for
    /// a silent return.
    /// </summary>
    public async Task ForceHardReconnectAsync(long expectedSessionGeneration = 0,
        string? expectedDeviceKey = null,
        CaptureDevice? deviceOverride = null)
    {
        if (IsDisposed) return;

        // A zero generation means "whatever session is current now", and then any
        // expectedDeviceKey passed in is replaced by the current key as well.
        if (expectedSessionGeneration == 0)
        {
            expectedSessionGeneration = Interlocked.Read(ref _deviceSessionGeneration);
            expectedDeviceKey = Volatile.Read(ref _deviceSessionKey);
        }

        if (!IsDeviceSessionCurrent(expectedSessionGeneration, expectedDeviceKey))
        {
            Logger.Log("Capture", "ForceHardReconnect discarded before start: stale device session");
            return;
        }

        var device = deviceOverride ?? _currentDevice;
        if (device == null)
        {
            Logger.Log("Capture", "ForceHardReconnect: No current device");
            return;
        }

        // These values are read before StopAsync so that step 4 restarts with the settings that
        // were in effect when the reconnect began.
        int w = _requestedWidth, h = _requestedHeight;
        double fps = _requestedFps;

        Logger.Log("Capture", $"═══ FORCE HARD RECONNECT: {device.Name} ═══");

        // 1. Full stop.
        try
        {
            // A failing stop is only logged; the reconnect still goes on to the native quiesce
            // wait.
            await StopAsync();
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex, "ForceHardReconnect: StopAsync");
        }

        // StopAsync can yield long enough for a device switch to start a newer session, and the
        // shutdown below must not run against that session.
        if (!IsDeviceSessionCurrent(expectedSessionGeneration, expectedDeviceKey))
        {
            Logger.Log("Capture", "ForceHardReconnect discarded after StopAsync: stale device session");
            return;
        }

        // ConfigureAwait(true) resumes on the captured context, and the steps below run there.
        var nativeIdleForShutdown = await WaitForNativeStopTransitionsAsync(TimeSpan.FromSeconds(8)).ConfigureAwait(true);
        if (IsDisposed) return;
        // If native stop transitions are still running after 8 seconds, calling cc_shutdown could
        // race them, so the reconnect is abandoned and a process-level restart is requested
        // instead.
        if (!nativeIdleForShutdown)
        {
            Logger.Log("Capture", "ForceHardReconnect: native stop did not quiesce within 8s; managed fallback and cc_shutdown suppressed");
            throw new SelvoNor.CoreLogic.NativeRestartRequiredException("native stop did not quiesce during hard reconnect");
        }

        // 2. Full native core release (where the GPU is actually freed).
        // Gated on _nativeCoreInitialized so cc_shutdown runs between retry attempts.
        if (_nativeCoreInitialized && nativeIdleForShutdown)
        {
            try
            {
                Logger.Log("Capture", "ForceHardReconnect: calling bounded cc_shutdown()");
                // The shutdown is bounded by the same 8 second deadline helper. A missing DLL is
                // tolerated and still clears the initialized flag below, while any other failure
                // is turned into NativeRestartRequiredException.
                await SelvoNor.CoreLogic.NativeCaptureStartDeadline.RunAsync(
                    () => { CaptureCore.cc_shutdown(); return true; },
                    TimeSpan.FromSeconds(8),
                    "cc_shutdown").ConfigureAwait(true);
            }
            catch (DllNotFoundException) { }
            catch (SelvoNor.CoreLogic.NativeRestartRequiredException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error("Capture", ex, "ForceHardReconnect: cc_shutdown");
                throw new SelvoNor.CoreLogic.NativeRestartRequiredException("native shutdown failed during hard reconnect");
            }
            // This is reached only after cc_shutdown returned or the DLL was absent, so the next
            // start runs a full native init.
            _nativeCoreInitialized = false;
        }

        // 3. Give Windows time to release driver handles
        await Task.Delay(500);

        // The 500 ms delay is another point at which a newer session can take over.
        if (!IsDeviceSessionCurrent(expectedSessionGeneration, expectedDeviceKey))
        {
            Logger.Log("Capture", "ForceHardReconnect discarded after release delay: stale device session");
            return;
        }

        // Reset the shutdown guard and throttle timestamp before re-init.
        _nativeCoreUnavailable = false;
        // The throttle timestamp is set before the restart so that reconnect throttling also
        // counts this attempt.
        _lastReconnectTime = DateTime.UtcNow;

        // 4. Re-run the full start cascade.
        await StartAsyncInternal(
            device,
            w,
            h,
            fps,
            skipNativeCore: !nativeIdleForShutdown);
        // For a stale session, only the final log line is skipped here; nothing started by
        // StartAsyncInternal is undone.
        if (!IsDeviceSessionCurrent(expectedSessionGeneration, expectedDeviceKey))
        {
            Logger.Log("Capture", "ForceHardReconnect completed for stale session; result ignored");
            return;
        }
        Logger.Log("Capture",
            $"ForceHardReconnect returned (capturing={IsCapturing}, activeBackend={_activeBackend})");
    }

    /// <summary>
    /// Runs synchronously as the timeout breaker. It closes every session-bound cache and gate
    /// first, so no reader can pair old frames with a new start. It then cancels the start flow,
    /// stops and shuts down the native core, re-initialises it if a SwapChainPanel is attached, and
    /// finally resets backend, meters and the recording MediaCapture. The lifecycle generation is
    /// read on entry so that a re-init which outlives a newer lifecycle is not published.
    /// </summary>
    public void ForceNativeCoreReset()
    {
        if (IsDisposed) return;
        var lifecycleGeneration = Volatile.Read(ref _lifecycleGeneration);

        Logger.Log("Capture", "★ ForceNativeCoreReset: hard reset invoked (timeout breaker)");
        // These invalidations come before _captureCts is cancelled, so a start flow that wakes up
        // from cancellation already finds its session closed.
        InvalidateDeliveredFrameSession();
        ResetCaptureFormatEvidence();
        RetireCurrentCaptureStartPublicationContext("force-reset");
        _captureSessionGate.Invalidate();
        InvalidateLatestBitmapCache();
        Studio.StudioSession.BindManagedPrimary(this, 0);
        InvalidateMFVideoSession();

        // Cancel current Start flow first — any helper deadline wait unblocks.
        try { _captureCts?.Cancel(); } catch { }

        // Try native stop; failures are ignored since the native side is expected to be stuck.
        if (_nativeCoreInitialized)
        {
            // Stop capture and stop audio are wrapped separately, so one that throws does not
            // block the other.
            try { CaptureCore.cc_stop_capture(); }
            catch { }
            try { CaptureCore.cc_stop_audio(); }
            catch { }
        }

        // Shutdown the entire native core so the next Init starts fresh.
        if (_nativeCoreInitialized)
        {
            try
            {
                CaptureCore.cc_shutdown();
                Logger.Log("Capture", "ForceNativeCoreReset: cc_shutdown() returned");
            }
            catch (DllNotFoundException)
            {
                // A missing DLL marks the native core unavailable, and the initialized flag is
                // still cleared afterwards.
                _nativeCoreUnavailable = true;
            }
            catch (Exception ex)
            {
                Logger.Error(
                    "Capture", ex, "ForceNativeCoreReset: cc_shutdown");
            }
            _nativeCoreInitialized = false;
        }

        // Re-init native core + re-attach callbacks + swapchain panel.
        if (_swapChainPanelPtr != 0)
        {
            // Without a swap chain panel pointer there is nothing for cc_init to present into, so
            // re-init is left to the next StartAsync.
            if (IsDisposed) return;
            try
            {
                // ??= keeps one delegate instance across resets, so the callback handed to native
                // code stays the same object that RootNativeCallback was given.
                _nativeErrorCallbackDelegate ??= (int code, string message) =>
                {
                    // Once disposal has begun, native error messages are ignored instead of
                    // logged.
                    if (Volatile.Read(ref _disposeStarted) != 0) return;
                    Logger.Log("NativeCore", $"[error#0x{code:X8}] {message}");
                };
                _nativeAudioLevelCallbackDelegate ??= ObserveNativeAudioLevel;
                RootNativeCallback(_nativeErrorCallbackDelegate);
                RootNativeCallback(_nativeAudioLevelCallbackDelegate);
                if (IsDisposed) return;
                // Failures here are swallowed. The state callback registration below is not
                // wrapped, so its failure goes to the outer catch and marks the core unavailable.
                try { CaptureCore.cc_set_error_callback(_nativeErrorCallbackDelegate); }
                catch { }
                try { CaptureCore.cc_set_audio_level_callback(_nativeAudioLevelCallbackDelegate); }
                catch { }
                _nativeStateCallbackDelegate ??= (int code, string message) =>
                {
                    // Forward to NativeCore log channel.
                    Logger.Log(
                        "NativeCore", $"[state#{code}] {message}");
                };
                RootNativeCallback(_nativeStateCallbackDelegate);
                if (IsDisposed) return;
                CaptureCore.cc_set_state_callback(_nativeStateCallbackDelegate);

                int reinit;
                try
                {
                    // This blocks the calling thread until the UI-thread cc_init dispatch
                    // completes. A throw is mapped to a failure code so that it takes the same
                    // path as a failing init.
                    reinit = InvokeCcInitOnUiThreadAsync().GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    Logger.Error("NativeCore", ex, "ForceNativeCoreReset: cc_init dispatch threw");
                    // 0x80004005 is the generic E_FAIL HRESULT, and any nonzero value counts as
                    // failure below.
                    reinit = unchecked((int)0x80004005);
                }

                // If teardown began while cc_init ran, the newly initialised core is shut down
                // again and not published.
                if (IsDisposed)
                {
                    // A concurrent teardown started while we re-initialised; shut down again.
                    try { CaptureCore.cc_shutdown(); } catch { }
                    return;
                }

                // A failed init only logs, leaving _nativeCoreInitialized false and
                // _nativeCoreUnavailable unchanged. A thrown exception, by contrast, marks the
                // core unavailable in the catches below.
                if (reinit != 0)
                {
                    // No persistent disable: leaving _nativeCoreInitialized = false lets the
                    // next StartAsync retry the native core.
                    Logger.Log(
                        "Capture",
                        $"★ ForceNativeCoreReset: cc_init failed 0x{reinit:X8} — " +
                        "next StartAsync will retry NativeCore (no persistent disable)");
                }
                else
                {
                    // Re-attach frame callback too
                    _nativeFrameCallbackDelegate ??= (int w, int h, long timestamp, ulong sourceGeneration) =>
                    {
                        // Native code passes the source generation last; the handler takes it
                        // first.
                        OnNativeFrameArrivedFromNative(sourceGeneration, w, h, timestamp);
                    };
                    // Attach the heartbeat callback beside the frame callback.
                    _nativeFrameHeartbeatCallbackDelegate ??= (int w, int h, long timestamp,
                        ulong sourceGeneration, int presentResult) =>
                        OnNativeFrameHeartbeatFromNative(sourceGeneration, w, h, timestamp, presentResult);
                    RootNativeCallback(_nativeFrameCallbackDelegate);
                    RootNativeCallback(_nativeFrameHeartbeatCallbackDelegate);
                    // The disposal check is repeated after every registration step, because
                    // Dispose can begin on another thread at any of them.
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
                    // The core is published as initialized only under the lifecycle generation
                    // read on entry. If that is refused, the core is shut down again.
                    if (!TryPublishNativeCoreInitialized(lifecycleGeneration))
                    {
                        try { CaptureCore.cc_shutdown(); } catch { }
                        return;
                    }

                    // Re-apply pending resize in case it was set before reinit
                    if (_pendingResizeW > 0 && _pendingResizeH > 0)
                    {
                        try { CaptureCore.cc_resize_swapchain(_pendingResizeW, _pendingResizeH, _pendingScaleX, _pendingScaleY); }
                        catch { }
                    }
                    try
                    {
                        CaptureCore.cc_set_scale_mode(InitialScaleMode);
                    }
                    catch { }
                    Logger.Log("Capture", $"✓ ForceNativeCoreReset: capture_core.dll reinitialised");
                }
            }
            catch (DllNotFoundException) { _nativeCoreUnavailable = true; }
            catch (Exception ex)
            {
                // Any other exception during re-init marks the native core unavailable.
                Logger.Error("Capture", ex, "ForceNativeCoreReset: cc_init");
                _nativeCoreUnavailable = true;
            }
        }
        else
        {
            Logger.Log("Capture",
                "ForceNativeCoreReset: no SwapChainPanel attached — skipping cc_init (will retry on next StartAsync)");
        }

        // Clear active backend so next StartAsync starts from scratch
        var prevBackend = _activeBackend;
        // The previous backend is kept so BackendChanged is raised only when a backend was
        // actually active.
        _activeBackend = CaptureBackend.None;
        IsCapturing = false;
        MeasuredFps = 0;
        LatencyMs = 0;

        // Reset first-frame gates and meters so the next start does not inherit stale values.
        _hasReceivedFrame = false;
        _firstFrameTelemetrySent = false;
        _hasLoggedFirstMFFrame = false;
        _perfLastFrameTicks = 0;
        _droppedFrameCount = 0;
        CaptureStartedAt = DateTime.MinValue;
        // With no current device, a later ForceHardReconnectAsync logs "No current device" and
        // returns unless the caller supplies a device override.
        _currentDevice = null;
        if (prevBackend != CaptureBackend.None) PublishBackendChanged(CaptureBackend.None, null);

        // Tear down the recording-only MediaCapture too
        try { _recordingMediaCapture?.Dispose(); } catch { }
        // The field is cleared even if Dispose threw, so no later path reuses that instance.
        _recordingMediaCapture = null;

        // State-changed(false) is published unconditionally, even when nothing was capturing.
        PublishStateChanged(false);
        Logger.Log("Capture", "ForceNativeCoreReset: complete");
    }

    /// <summary>
    /// Get the latest captured frame as a SoftwareBitmap copy.
    /// Caller is responsible for disposing the returned bitmap.
    /// </summary>
    public Task<SoftwareBitmap?> GetLatestBitmapAsync(CancellationToken cancellationToken = default)
    {
        // Binds the request to the session current at call time, so a frame from a later session
        // is never returned for it.
        var session = _captureSessionGate.Current;
        return GetLatestBitmapAsync(session, cancellationToken);
    }

    /// <summary>
    /// Observes the exact producer session rather than freshness.
    /// </summary>
    private async Task<SoftwareBitmap?> GetLatestBitmapAsync(
        CoreLogic.CaptureSessionSnapshot expectedSession,
        CancellationToken cancellationToken)
    {
        // Returns null when there is no session yet, when the native core is active, or when the
        // session has already been replaced.
        if (expectedSession.Generation <= 0) return null;
        if (IsNativeCoreActive || !_captureSessionGate.IsCurrent(expectedSession)) return null;

        // The demand gate asks the frame producer for a snapshot of this session. The request is
        // always released in finally, whether it completed, timed out or was cancelled.
        var request = _frameSnapshotDemandGate.Request(expectedSession);
        bool completed;
        try
        {
            completed = await request.Completion
                .WaitAsync(FrameSnapshotRequestTimeout, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            // A timeout and a cancellation both come back as null and are not thrown to the
            // caller.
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

        if (!completed || !_captureSessionGate.IsCurrent(expectedSession)) return null;

        // Session-bound cache; dimensions may differ from the session's declared size —
        // the caller wants native resolution.
        SoftwareBitmap copy;
        lock (_frameLock)
        {
            // The cached bitmap must have been stored for exactly this session. The copy is made
            // under _frameLock so that InvalidateLatestBitmapCache cannot dispose the source
            // mid-copy.
            if (_latestBitmap == null || _latestBitmapSession != expectedSession) return null;
            copy = SoftwareBitmap.Copy(_latestBitmap);
        }

        // The session can close during the copy. In that case the copy is disposed here, because
        // the caller never receives it.
        if (_captureSessionGate.IsCurrent(expectedSession)) return copy;
        copy.Dispose();
        return null;
    }

    /// <summary>
    /// Builds a highlight thumbnail from the latest managed frame of the given session. It accepts
    /// only premultiplied BGRA8 pixels, copies them into a pooled buffer, and hands just the used
    /// span to HighlightThumbnailPolicy.TryCreate.
    /// </summary>
    internal async Task<CoreLogic.HighlightThumbnailSnapshot?> TryCaptureHighlightThumbnailAsync(
        CoreLogic.CaptureSessionSnapshot expectedSession,
        CancellationToken cancellationToken = default)
    {
        using var bitmap = await GetLatestBitmapAsync(expectedSession, cancellationToken)
            .ConfigureAwait(false);
        if (bitmap is null) return null;

        byte[]? rented = null;
        try
        {
            if (bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
                bitmap.BitmapAlphaMode != BitmapAlphaMode.Premultiplied)
                return null;

            var width = bitmap.PixelWidth;
            var height = bitmap.PixelHeight;
            // Four bytes per BGRA pixel, for example 1920 × 1080 × 4 = 8,294,400. checked turns
            // overflow into an exception, which the catch below logs before returning null.
            var requiredLength = checked(width * height * 4);
            // A rented array may be longer than requested, so both the buffer view and the span
            // are cut to requiredLength.
            rented = ArrayPool<byte>.Shared.Rent(requiredLength);
            bitmap.CopyToBuffer(rented.AsBuffer(0, requiredLength));
            var snapshot = CoreLogic.HighlightThumbnailPolicy.TryCreate(
                rented.AsSpan(0, requiredLength), width, height);
            // The snapshot is dropped if the session closed while the pixels were copied or
            // processed.
            return _captureSessionGate.IsCurrent(expectedSession) ? snapshot : null;
        }
        catch (Exception ex)
        {
            Logger.Log("Highlight", "Thumbnail snapshot unavailable: " + ex.GetType().Name);
            return null;
        }
        finally
        {
            // The pooled array goes back on every path, including the early return for a wrong
            // pixel format.
            if (rented is not null) ArrayPool<byte>.Shared.Return(rented);
        }
    }

    /// <summary>
    /// Drop any cached latest bitmap held by the service so later readers don't get
    /// pixels that belong to an already-closed session.
    /// </summary>
    private void InvalidateLatestBitmapCache()
    {
        // The demand gate is invalidated first. The bitmap is then swapped out under the lock and
        // disposed outside it, to keep _frameLock short.
        _frameSnapshotDemandGate.Invalidate();
        SoftwareBitmap? stale;
        lock (_frameLock)
        {
            stale = _latestBitmap;
            _latestBitmap = null;
            _latestBitmapSession = default;
        }
        stale?.Dispose();
    }

    // These retained compatibility names are DirectShow-era, but they
    // delegate to the SinkWriterRecorder.

    /// <summary>
    /// Start SinkWriter recording.
    /// Reuses the existing write queue.
    ///
    /// `codec` selects the video encoder; H264 by default.
    /// </summary>
    public bool StartDirectShowRecording(
        string outputPath,
        uint videoBitrate) =>
        StartDirectShowRecording(outputPath, videoBitrate, out _);

    /// <summary>
    /// Admits a user recording in two phases. First it checks under _recorderLock that no recorder
    /// or finalization is pending. Then it starts the SinkWriter without the lock, and checks again
    /// under the lock that nothing changed, including the capture generation. The ownerId is
    /// nonzero only on success, and it is what TakeDirectShowRecordingFinalization later requires.
    /// </summary>
    public bool StartDirectShowRecording(
        string outputPath,
        uint videoBitrate,
        out ulong ownerId,
        VideoCodec codec = VideoCodec.H264,
        int outputWidth = 0,
        int outputHeight = 0)
    {
        ownerId = 0;
        Logger.Log("Capture",
            $"StartDirectShowRecording: backend={_activeBackend}, path={outputPath}, bitrate={videoBitrate}, " +
            $"video={CurrentWidth}x{CurrentHeight}@{CurrentFps}fps ({PixelFormat}), " +
            $"audio={MFAudioFormat.SampleRate}Hz/{MFAudioFormat.BitsPerSample}bit/{MFAudioFormat.Channels}ch");

        // Returns false without starting anything when the active backend cannot feed a
        // SinkWriter.
        if (!SupportsSinkWriterRecording)
        {
            Logger.Log("Capture", $"StartDirectShowRecording: SKIPPED — backend {_activeBackend} does not support SinkWriter");
            return false;
        }
        var sessionGeneration = DiagnosticCaptureGeneration;

        // Record into the same write queue as replay.
        if (_writeQueue?.IsAddingCompleted == true) return false;

        // The writer thread is ensured before admission, because the recorder is fed from the
        // shared write queue.
        EnsureWriterThreadForSinkWriter();

        lock (_recorderLock) { if (_sinkRecorder != null || _managedRecordingFinalizationPending != 0) {
                Logger.Log("Capture", "StartDirectShowRecording: SKIPPED — _sinkRecorder already exists");
                return false; } }

        var newRecorder = new SinkWriterRecorder();
        var sinkFmt = ReadSinkAudioFormat();
        bool startOk;
        bool postAttachAccepted;

        // Caller output dimensions apply only on the MediaCapture backend, and that backend always
        // records RGB32. Other backends use the current capture size and pixel format.
        startOk = newRecorder.Start(outputPath,
            (_activeBackend == CaptureBackend.MediaCapture && outputWidth > 0)
                ? outputWidth : CurrentWidth,
            (_activeBackend == CaptureBackend.MediaCapture && outputHeight > 0)
                ? outputHeight : CurrentHeight,
            CurrentFps,
            _activeBackend == CaptureBackend.MediaCapture ? "RGB32" : PixelFormat, videoBitrate,
            sinkFmt.SampleRate, sinkFmt.BitsPerSample, sinkFmt.Channels,
            codec, sinkFmt.IeeeFloat);
        if (!startOk)
        {
            Logger.Log("Capture", "StartDirectShowRecording: SinkWriter.Start() returned false");
            newRecorder.Dispose();
            return false;
        }
        // The generation tag records which capture session this recorder belongs to.
        newRecorder.SourceGeneration = sessionGeneration;
        postAttachAccepted = false;
        lock (_recorderLock)
        {
            // The generation must still match the one read before Start. If a restart happened
            // meanwhile, the candidate is rejected rather than bound to frames from another
            // session.
            if (_sinkRecorder == null &&
                _managedRecordingFinalizationPending == 0 &&
                DiagnosticCaptureGeneration == sessionGeneration)
            {
                _sinkRecorder = newRecorder;
                ownerId = newRecorder.OwnerId;
                _sinkRecordingPath = outputPath;
                postAttachAccepted = true;
            }
            else
            {
                // A rejected candidate still counts as pending until its background Stop and
                // Dispose finish. This keeps further starts out until its file is closed.
                _managedRecordingFinalizationPending++;
            }
        }

        if (!postAttachAccepted)
        {
            _ = Task.Run(() =>
            {
                try { newRecorder.Stop(); }
                catch (Exception cleanupException) { Logger.Error("Capture", cleanupException, "Rejected recording finalization failed; material retained"); }
                finally
                {
                    try { newRecorder.Dispose(); }
                    catch (Exception cleanupException) { Logger.Error("Capture", cleanupException, "Rejected recording disposal failed; material retained"); }
                    finally { lock (_recorderLock) _managedRecordingFinalizationPending--; }
                }
            });
            Logger.Log("Capture", "StartDirectShowRecording: admission changed; candidate cleanup pending, material retained");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stop SinkWriter recording and wait for its finalization.
    /// </summary>
    public string? StopDirectShowRecording()
    {
        // With no active recorder the owner id is 0, the take returns null, and so does this
        // method. Otherwise it blocks until finalization ends and returns what Stop returned.
        return TakeDirectShowRecordingFinalization(GetDirectShowRecordingOwnerId())?.Invoke();
    }

    internal ulong GetDirectShowRecordingOwnerId()
    {
        lock (_recorderLock)
            return _sinkRecorder?.OwnerId ?? 0;
    }

    /// <summary>
    /// Detaches the recorder only for a matching, nonzero owner. A caller holding an old id cannot
    /// stop a newer recording. The lock order is _writerAdmissionLock then _recorderLock, and the
    /// replay path takes them in the same order.
    /// </summary>
    internal Func<string?>? TakeDirectShowRecordingFinalization(ulong ownerId)
    {
        SinkWriterRecorder old;
        lock (_writerAdmissionLock)
        lock (_recorderLock)
        {
            if (ownerId == 0 || _sinkRecorder == null || _sinkRecorder.OwnerId != ownerId)
                return null;
            old = _sinkRecorder;
            // Pending is raised before the field is cleared, so there is no moment where a new
            // start sees neither a recorder nor a finalization.
            _managedRecordingFinalizationPending++;
            _sinkRecorder = null;
            _sinkRecordingPath = null;
        }
        var queue = _writeQueue;
        var finalization = Task.Run(() =>
        {
            try
            {
                // Queued items already addressed to the writer are drained before Stop closes the
                // file.
                DrainRetiredWriter(queue);
                return old.Stop();
            }
            finally
            {
                try { old.Dispose(); }
                finally { lock (_recorderLock) _managedRecordingFinalizationPending--; }
            }
        });
        // Finalization starts at once in the background. The returned delegate only waits for it
        // and rethrows any failure from Stop to whoever invokes it.
        return () => finalization.GetAwaiter().GetResult();
    }

    public bool IsSinkWriterRecording
    {
        get
        {
            // This is read without _recorderLock, so it reflects a single read of the field.
            return _sinkRecorder?.IsRecording ?? false;
        }
    }

    /// <summary>
    /// Feed audio from an external decoded source into the write queue.
    /// Audio is dropped when no recorder is active.
    /// </summary>
    public void FeedExternalAudio(byte[] data, int length, int sampleRate,
                                   int bitsPerSample, int channels, long captureTimestamp = 0,
                                   bool isIeeeFloat = false)
    {
        // Adopt the audio format from the first external feed if not yet adopted.
        if (sampleRate > 0)
        {
            // The format is adopted only once per initialization flag, and only from a call with a
            // positive sample rate. Bits and channels are raised to at least 16 and 2, so 44100
            // Hz/8 bit/1 ch is stored as 44100/16/2. Adoption happens even when no recorder is
            // running.
            lock (_sinkAudioFormatLock)
            {
                if (_mfAudioFormatInitialized == 0)
                {
                    Volatile.Write(ref _sinkAudioFormat, new SinkAudioFormat(sampleRate, Math.Max(bitsPerSample, 16), Math.Max(channels, 2), isIeeeFloat));
                    Interlocked.Exchange(ref _mfAudioFormatInitialized, 1);
                    Logger.Log("Capture", $"FeedExternalAudio: Audio format adopted from external source — {sampleRate}Hz/{bitsPerSample}bit/{channels}ch float={isIeeeFloat}");
                }
            }
        }
        // Samples are dropped when empty, when there is no queue or the queue is completed, or
        // when neither a recording nor a replay recorder exists.
        if (length <= 0) return;
        var q = _writeQueue;
        if (q == null || q.IsAddingCompleted) return;
        if (_sinkRecorder == null && _replayRecorder == null) return;

        // The caller's array is copied into a pooled buffer, so the caller may reuse it as soon as
        // this returns.
        var rented = ArrayPool<byte>.Shared.Rent(length);
        Buffer.BlockCopy(data, 0, rented, 0, length);
        try
        {
            // A missing capture timestamp is replaced with the current Stopwatch ticks. When the
            // item is not accepted, the pooled buffer goes straight back to the pool.
            if (!TryEnqueueWriteItem(q, CreateWriteItem(rented, length, isVideo: false, pooled: true) with
            {
                Timestamp = captureTimestamp > 0 ? captureTimestamp : Stopwatch.GetTimestamp()
            }))
                ArrayPool<byte>.Shared.Return(rented);
        }
        catch (InvalidOperationException)
        {
            // Adding can still fail if the queue is completed between the check above and the add.
            // The buffer is returned in that case too.
            ArrayPool<byte>.Shared.Return(rented);
        }
    }

    public void PauseDirectShowRecording()
    {
        // Holding the lock keeps the recorder from being taken for finalization while it is
        // paused.
        lock (_recorderLock)
        {
            var recorder = _sinkRecorder;
            if (recorder == null) return;
            recorder.Pause();
        }
    }

    public void ResumeDirectShowRecording()
    {
        lock (_recorderLock)
        {
            var recorder = _sinkRecorder;
            if (recorder == null) return;
            recorder.Resume();
        }
    }

    /// <summary>
    /// Start the always-on replay buffer via SinkWriter. Writes to a temp
    /// file (no _recorderLock held while the sink writer starts).
    /// </summary>
    public bool StartDirectShowReplayBuffer(string tempDir) =>
        StartDirectShowReplayBuffer(tempDir, out _);

    /// <summary>
    /// Works like StartDirectShowRecording but for the replay buffer. It uses its own recorder
    /// field and pending counter, a temporary file, H264 at the current capture size, and no
    /// output-size override.
    /// </summary>
    public bool StartDirectShowReplayBuffer(string tempDir, out ulong ownerId)
    {
        ownerId = 0;
        Logger.Log("Capture", $"StartDirectShowReplayBuffer: backend={_activeBackend}");

        if (!SupportsSinkWriterRecording)
        {
            Logger.Log("Capture", $"StartDirectShowReplayBuffer: SKIPPED — backend {_activeBackend} does not support SinkWriter");
            return false;
        }
        var sessionGeneration = DiagnosticCaptureGeneration;

        if (_writeQueue?.IsAddingCompleted == true) return false;

        EnsureWriterThreadForSinkWriter();

        lock (_recorderLock) { if (_replayRecorder != null || _managedReplayFinalizationPending != 0) {
                Logger.Log("Capture", "StartDirectShowReplayBuffer: SKIPPED — _replayRecorder already exists");
                return false; } }

        var newRecorder = new SinkWriterRecorder();
        // The GUID in "N" format gives each buffer its own file name, so a restart never opens a
        // file still being finalized.
        var tempPath = System.IO.Path.Combine(tempDir, $"pririlia-replay-{Guid.NewGuid():N}.mp4");
        // The low-level bitrate for the current size and rate is used, but never less than
        // 2,000,000 bits per second.
        var bitrate = (uint)Math.Max(
            BitrateCalculator.Calculate(CurrentWidth, CurrentHeight, CurrentFps, VideoCodec.H264, BitrateLevel.Low),
            2_000_000);
        var replayFmt = ReadSinkAudioFormat();
        bool startOk;
        bool postAttachAccepted;

        startOk = newRecorder.Start(tempPath, CurrentWidth, CurrentHeight, CurrentFps,
            _activeBackend == CaptureBackend.MediaCapture ? "RGB32" : PixelFormat, bitrate,
            replayFmt.SampleRate, replayFmt.BitsPerSample, replayFmt.Channels,
            VideoCodec.H264, replayFmt.IeeeFloat);
        if (!startOk)
        {
            newRecorder.Dispose();
            return false;
        }
        newRecorder.SourceGeneration = sessionGeneration;
        postAttachAccepted = false;
        lock (_recorderLock)
        {
            // As with recording, the candidate is kept only if no replay recorder or finalization
            // appeared and the capture generation is unchanged.
            if (_replayRecorder == null &&
                _managedReplayFinalizationPending == 0 &&
                DiagnosticCaptureGeneration == sessionGeneration)
            {
                _replayRecorder = newRecorder;
                ownerId = newRecorder.OwnerId;
                _replayTempPath = tempPath;
                postAttachAccepted = true;
            }
            else
            {
                _managedReplayFinalizationPending++;
            }
        }

        if (!postAttachAccepted)
        {
            _ = Task.Run(() =>
            {
                try { newRecorder.Stop(); }
                catch (Exception cleanupException) { Logger.Error("Capture", cleanupException, "Rejected recording finalization failed; material retained"); }
                finally
                {
                    try { newRecorder.Dispose(); }
                    catch (Exception cleanupException) { Logger.Error("Capture", cleanupException, "Rejected recording disposal failed; material retained"); }
                    finally { lock (_recorderLock) _managedReplayFinalizationPending--; }
                }
            });
            Logger.Log("Capture", "StartDirectShowReplayBuffer: admission changed; candidate cleanup pending, material retained");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stop the always-on replay buffer SinkWriter. The temp file is left on disk
    /// for the caller to move.
    /// </summary>
    public string? StopDirectShowReplayBuffer()
    {
        // Returns null when no replay buffer is active. Otherwise it blocks until finalization
        // finishes and returns what Stop returned.
        var finalize = TakeDirectShowReplayFinalization(GetDirectShowReplayOwnerId());
        return finalize?.Invoke();
    }

    internal ulong GetDirectShowReplayOwnerId()
    {
        lock (_recorderLock) return _replayRecorder?.OwnerId ?? 0;
    }

    /// <summary>
    /// Follows the same owner-checked handoff as the recording path, using the replay fields and
    /// the replay pending counter.
    /// </summary>
    internal Func<string?>? TakeDirectShowReplayFinalization(ulong ownerId)
    {
        SinkWriterRecorder old;
        lock (_writerAdmissionLock)
        lock (_recorderLock)
        {
            if (ownerId == 0 || _replayRecorder == null || _replayRecorder.OwnerId != ownerId)
                return null;
            old = _replayRecorder;
            _managedReplayFinalizationPending++;
            _replayRecorder = null;
            _replayTempPath = null;
        }
        var queue = _writeQueue;
        var finalization = Task.Run(() =>
        {
            try
            {
                DrainRetiredWriter(queue);
                return old.Stop();
            }
            finally
            {
                try { old.Dispose(); }
                finally { lock (_recorderLock) _managedReplayFinalizationPending--; }
            }
        });
        return () => finalization.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Restart the replay buffer after saving a clip: stops the current buffer and
    /// starts a new one in a fresh temp file.
    /// </summary>
    public bool RestartDirectShowReplayAfterSave(string tempDir)
    {
        // The stop blocks until the old buffer is finalized, and the new buffer starts even if
        // there was nothing to stop.
        StopDirectShowReplayBuffer();
        return StartDirectShowReplayBuffer(tempDir);
    }

    /// <summary>
    /// Enumerate formats for a device by merging Media Foundation and
    /// MediaCapture enumeration results.
    /// </summary>
    public static async Task<List<MediaFormat>> EnumerateFormatsAsync(CaptureDevice device)
    {
        // 1) Media Foundation device source enumeration.
        var mfFormats = TryEnumMFFormats(device);

        // 2) MediaCapture enumeration.
        var mcFormats = await EnumerateFormatsViaMCAsync(device);

        // 3) Merge by resolution/fps/subtype.
        var mergedFormats = CoreLogic.MediaFormatCapabilityMerger.Merge(mfFormats, mcFormats);
        Logger.Log("Capture",
            $"Format merge: MF={mfFormats.Count}, MC={mcFormats.Count}, " +
            $"unique={mergedFormats.Count} (key=resolution/fps/subtype)");
        return mergedFormats;
    }
}

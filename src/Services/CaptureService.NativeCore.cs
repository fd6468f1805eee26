/*
 * Starts capture for one device through the native library and, for capture cards, native audio
 * passthrough. The first call also sets up the library: it waits for the panel pointer, registers
 * the callbacks and runs cc_init with retries. Each call then takes a lease from
 * _nativeStartFence, resets the frame-validation fields and resolves the requested formats. It
 * calls cc_start_capture_ex2 with retries and starts audio, then publishes preview state on the UI
 * thread only while the lease and session are still current. Superseded work ends as
 * OperationCanceledException messages tagged with a generation, which the catch blocks sort. Other
 * non-strict failures stop the native graph and rerun StartAsyncInternal with the same publication
 * context.
 */
using Microsoft.UI.Xaml;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.UI.Dispatching;
using Windows.Graphics;
using Windows.Graphics.Effects;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using SelvoNor.Interop;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Controls;
using SelvoNor.Services;
using Windows.UI;
using WinRT;
using static SelvoNor.Interop.CaptureCore;

namespace SelvoNor.Services
{
    /// <summary>
    /// Native capture path: drives capture_core.dll through P/Invoke. The device
    /// graph, the D3D11 swap chain bound to the SwapChainPanel and the capture-card
    /// audio passthrough live in C++. This part initializes the library once for the
    /// panel, starts the device with bounded retries and falls back to the managed
    /// pipeline when the native start cannot complete.
    /// </summary>
    public sealed partial class CaptureService
    {
        /// <summary>StartNativeCore: ensures the native C++ library is initialized before capture.</summary>
        private async Task StartNativeCoreAsync(
            CaptureDevice device, int width, int height, double fps,
            bool isExplicitFourKValidation,
            string requestedPixelFormat,
            CoreLogic.CaptureSessionSnapshot captureSession)
        {
            // A disposed service returns quietly before any session check, so no exception reaches
            // the caller.
            if (IsDisposed) return;
            // The session is checked before any native work, so a start whose selection has
            // already moved on never touches the library.
            EnsureCaptureSessionCurrent(captureSession, "native_entry");
            // Every managed fallback below reuses this context's owner, session generation and
            // key, so a fallback publishes as the same start. A missing context becomes a
            // cancellation rather than a null dereference later.
            var publicationContext = CaptureStartContext(captureSession)
                ?? throw new OperationCanceledException(
                    $"capture_session_generation_{captureSession.Generation}_native_context_missing");
            // The empty action means only the publication claim is taken here. The preview flags
            // are set later, in the lambda passed to TryPublishNativeStartOnUiThreadAsync.
            if (!TryPublishCaptureStart(captureSession, publicationContext, () => { }))
                throw new OperationCanceledException(
                    $"capture_session_generation_{captureSession.Generation}_selection_superseded");
            // Captured before the first await, so any reboot-required mark made during audio start
            // belongs to the audio session that was current when this start began.
            long audioSessionGeneration = Interlocked.Read(ref _audioSessionGeneration);
            // Runs before any lease is taken or any native call is made, so a pending restart
            // blocks the start with nothing to clean up.
            CoreLogic.ApplicationRestartCoordinator.ThrowIfRestartBlocked(
                "native capture start");
            // Stays null until the fence lease is taken. Failures during library initialization
            // therefore reach the catch blocks with a null snapshot.
            NativeStartLease? nativeStartLease = null;
            // Compared after the panel wait and passed to TryPublishNativeCoreInitialized, so a
            // lifecycle change during the awaits voids this start's initialization.
            var capturedLifecycleGeneration =
                global::System.Threading.Volatile.Read(ref _lifecycleGeneration);
            // The panel pointer and the init flag are logged together, which shows whether this
            // call will take the one-time initialization branch.
            Logger.Log("NativeCore",
                $"★ StartNativeCoreAsync entry: device='{device.Name}' " +
                $"{width}x{height}@{fps:F0}fps swapPanel=0x{_swapChainPanelPtr:X} " +
                $"inited={_nativeCoreInitialized}");
            // Everything from here to the end runs inside this try, so every exit path reaches the
            // finally that disposes _restartMarking.
            try
            {
            // Wait for SwapChainPanel to be available if not yet attached.
            if (!_nativeCoreInitialized)
            {
                // Checked again because the log call above may be the last point before a long
                // wait on the panel.
                if (IsDisposed) return;
                // A zero pointer means the panel has not been attached yet. cc_init needs the
                // pointer, so the code waits on _nativeSwapChainReady for at most
                // NativeSwapChainAttachmentDeadline.
                if (_swapChainPanelPtr == 0)
                {
                    // Logs that the start is now waiting on the panel, so a stalled start can be
                    // told apart from one blocked in native code.
                    Logger.Log("Capture", "★ NativeCore: awaiting SwapChainPanel attachment before capture start");
                    // Only a cancellation seen after disposal is swallowed. A cancellation without
                    // disposal propagates to the general OperationCanceledException handler.
                    try
                    {
                        // Waits on the readiness task with a deadline, so a panel that never
                        // attaches ends in a timeout rather than an endless hang.
                        await _nativeSwapChainReady.Task.WaitAsync(NativeSwapChainAttachmentDeadline);
                    }
                    catch (TaskCanceledException) when (IsDisposed)
                    {
                        // Disposal during the wait ends the start silently and leaves the library
                        // uninitialized.
                        return;
                    }
                    catch (TimeoutException ex)
                    {
                        // The timeout is logged with its exception before it is turned into a
                        // cancellation.
                        Logger.Error(
                            "Capture",
                            ex,
                            "NativeCore SwapChainPanel attachment timed out; rejecting this start without opening a managed graph");
                        // The message starts with "native_start_generation_", so this timeout
                        // lands in the stale-completion handler below. That handler requests a
                        // native stop and does not fall back to the managed graph.
                        throw new OperationCanceledException(
                            $"native_start_generation_{captureSession.Generation}_panel_timeout",
                            ex);
                    }
                    // The panel wait can be long, so disposal is checked again before anything
                    // else.
                    if (IsDisposed) return;
                    // A lifecycle generation that differs from the one captured at entry means the
                    // service was torn down and restarted during the wait. This start no longer
                    // owns the panel.
                    if (global::System.Threading.Volatile.Read(ref _lifecycleGeneration)
                        != capturedLifecycleGeneration)
                        throw new OperationCanceledException(
                            $"native panel wait superseded lifecycle={capturedLifecycleGeneration}");
                    // The selected session can also change during the panel wait, so it is checked
                    // again here.
                    EnsureCaptureSessionCurrent(captureSession, "native_panel_attached");
                    // Guards against a readiness signal that arrives while the pointer is still
                    // zero, since cc_init cannot bind a zero panel.
                    if (_swapChainPanelPtr == 0)
                        throw new OperationCanceledException(
                            "native panel readiness signaled without a panel pointer");
                    // Logs the pointer that cc_init will bind to.
                    Logger.Log(
                        "Capture",
                        "★ NativeCore: SwapChainPanel attached; continuing native start " +
                        $"ptr=0x{_swapChainPanelPtr:X}");
                }

                // Cached delegates — stored as fields so GC doesn't collect them while
                // native code still holds the function pointer.
                if (_nativeErrorCallbackDelegate == null)
                    _nativeErrorCallbackDelegate = OnNativeError;
                // Same lazy creation as the error delegate, so repeated init attempts reuse one
                // instance per callback.
                if (_nativeAudioLevelCallbackDelegate == null)
                    _nativeAudioLevelCallbackDelegate = ObserveNativeAudioLevel;
                // Each delegate goes to RootNativeCallback before its pointer is handed to native
                // code.
                RootNativeCallback(_nativeErrorCallbackDelegate);
                // The audio level delegate is rooted the same way before it is registered.
                RootNativeCallback(_nativeAudioLevelCallbackDelegate);
                // Disposal is checked after rooting and before the first P/Invoke.
                if (IsDisposed) return;

                // Set callbacks BEFORE cc_init so errors during init are caught.
                Logger.Log("NativeCore", "→ P/Invoke cc_set_error_callback");
                // Failures registering the error and audio-level callbacks are only logged, so
                // initialization goes on without them.
                try { cc_set_error_callback(_nativeErrorCallbackDelegate); } catch (Exception ex) { Logger.Error("NativeCore", ex, "cc_set_error_callback (non-fatal, continuing)"); }
                // Logged even when the call above failed, because the failure was caught and
                // initialization continued.
                Logger.Log("NativeCore", "← cc_set_error_callback OK");
                // Audio levels reach ObserveNativeAudioLevel through this callback.
                Logger.Log("NativeCore", "→ P/Invoke cc_set_audio_level_callback");
                // As with the error callback, a failure here is logged and initialization
                // continues.
                try { cc_set_audio_level_callback(_nativeAudioLevelCallbackDelegate); } catch (Exception ex) { Logger.Error("NativeCore", ex, "cc_set_audio_level_callback (non-fatal, continuing)"); }
                // Logged even if the registration above failed, since that failure was caught.
                Logger.Log("NativeCore", "← cc_set_audio_level_callback OK");

                // The state callback only forwards the native code and message to the log.
                if (_nativeStateCallbackDelegate == null)
                    _nativeStateCallbackDelegate = (code, message) => Logger.Log("NativeCore", $"[state#{code}] {message}");
                // Rooted like the other callbacks before its pointer is handed to native code.
                RootNativeCallback(_nativeStateCallbackDelegate);
                // Disposal is checked once more before the next unguarded P/Invoke.
                if (IsDisposed) return;
                // Logs the state-callback registration.
                Logger.Log("NativeCore", "→ P/Invoke cc_set_state_callback");
                // Unlike the two registrations above, this call is not wrapped. A failure here
                // leaves the branch and reaches the outer catch blocks, for example the
                // DllNotFoundException handler when the library cannot be loaded.
                cc_set_state_callback(_nativeStateCallbackDelegate);
                // Reached only if the unguarded registration above did not throw.
                Logger.Log("NativeCore", "← cc_set_state_callback OK");

                // ★ cc_init is retried up to 3 times with an 800 ms backoff when it fails
                // with a transient device error (DXGI device removed/reset, invalid call,
                // E_UNEXPECTED or a wrong-thread RPC failure). Any other failure goes
                // straight to the one-shot managed fallback below.
                const int maxInitAttempts = 3;
                // Holds the last cc_init result. After the loop, a nonzero value means every
                // permitted attempt failed.
                int initHr = 0;
                // Worked timing: two transient failures and then success cost two 800 ms waits,
                // 1.6 s in all. A non-transient HRESULT on attempt 1 exits at once with no wait.
                for (int initAttempt = 1; initAttempt <= maxInitAttempts; initAttempt++)
                {
                    // Disposal is checked before each attempt.
                    if (IsDisposed) return;
                    // Logs the panel pointer and attempt number for each cc_init try.
                    Logger.Log("NativeCore", $"→ P/Invoke cc_init(panelPtr=0x{_swapChainPanelPtr:X}) on UI thread [attempt {initAttempt}/{maxInitAttempts}]");
                    // cc_init is marshalled to the UI thread, which owns the SwapChainPanel.
                    initHr = await InvokeCcInitOnUiThreadAsync();
                    // If the session moved on or the service was disposed while cc_init ran, the
                    // new native session is shut down at once. EnsureCaptureSessionCurrent then
                    // handles the superseded case.
                    if (!_captureSessionGate.IsCurrent(captureSession) || IsDisposed)
                    {
                        try { cc_shutdown(); } catch { }
                        EnsureCaptureSessionCurrent(captureSession, "native_init");
                    }
                    // Each attempt's HRESULT is logged, so a transient failure followed by success
                    // can be seen in the log.
                    Logger.Log("NativeCore", $"← cc_init hr=0x{initHr:X8} [attempt {initAttempt}/{maxInitAttempts}]");

                    // Success leaves the loop with initHr at zero, so the fallback branch below is
                    // skipped.
                    if (initHr == 0) break; // success

                    // The five HRESULTs already labelled inline are the only ones treated as
                    // transient. Any other code counts as final.
                    bool isTransient = (initHr == unchecked((int)0x887A0005))   // DXGI device removed
                                    || (initHr == unchecked((int)0x887A0007))   // DXGI device reset
                                    || (initHr == unchecked((int)0x887A0001))   // DXGI invalid call
                                    || (initHr == unchecked((int)0x8000FFFF))   // E_UNEXPECTED
                                    || (initHr == unchecked((int)0x8001010E));  // RPC_E_WRONG_THREAD

                    // A non-transient code, or a transient one on the third attempt, ends the loop
                    // with initHr still nonzero.
                    if (!isTransient || initAttempt == maxInitAttempts) break;

                    // The backoff is fixed, not growing, so every retry waits the same 800 ms.
                    int backoffMs = 800;
                    // Logs the transient code before the wait.
                    Logger.Log("Capture", $"cc_init transient 0x{initHr:X8} — waiting {backoffMs}ms before retry {initAttempt + 1}");
                    // Waits before the next cc_init attempt.
                    await Task.Delay(backoffMs);
                    // The session can be superseded during the backoff, so it is checked before
                    // the next attempt.
                    EnsureCaptureSessionCurrent(captureSession, "native_init_retry_delay");
                }

                // _nativeCoreInitialized is still false here, so a later call will try native
                // initialization again.
                if (initHr != 0)
                {
                    // All retries exhausted. Last-ditch fallback: try the C# capture path once.
                    Logger.Log("Capture", $"★ cc_init exhausted {maxInitAttempts} attempts (final hr=0x{initHr:X8}) → one-shot C# fallback");
                    // A superseded session must not start a managed graph either, so it is checked
                    // before the fallback.
                    EnsureCaptureSessionCurrent(captureSession, "native_init_fallback");
                    // Hands the same publication owner and session generation and key to the
                    // managed start, so the fallback publishes under this start's claim.
                    await StartAsyncInternal(
                        device, width, height, fps, true, false,
                        _requestedSubtype, true,
                        publicationContext.PublicationOwner,
                        publicationContext.ExpectedDeviceSessionGeneration,
                        publicationContext.ExpectedDeviceSessionKey);
                    // Returns after the fallback, so none of the native start below runs.
                    return;
                }

                // Frame callbacks must be registered before cc_start_capture.
                if (_nativeFrameCallbackDelegate == null)
                    _nativeFrameCallbackDelegate = OnNativeFrame;
                // Same lazy creation for the heartbeat delegate.
                if (_nativeFrameHeartbeatCallbackDelegate == null)
                    _nativeFrameHeartbeatCallbackDelegate = OnNativeFrameHeartbeat;
                // Both frame delegates are rooted before their pointers are handed over.
                RootNativeCallback(_nativeFrameCallbackDelegate);
                // The heartbeat delegate is rooted alongside the frame delegate.
                RootNativeCallback(_nativeFrameHeartbeatCallbackDelegate);

                // Disposal is checked before the frame callbacks are registered.
                if (IsDisposed) return;
                // Logs the frame and heartbeat registration, which shares the log lines around it.
                Logger.Log("NativeCore", "→ P/Invoke cc_set_frame_callback");
                // OnNativeFrame receives the frames that the validation fields reset below check.
                cc_set_frame_callback(_nativeFrameCallbackDelegate);
                // The heartbeat callback is registered alongside the frame callback.
                cc_set_frame_heartbeat_callback(_nativeFrameHeartbeatCallbackDelegate);
                // Logged after both frame registrations.
                Logger.Log("NativeCore", "← cc_set_frame_callback OK");
                // Publication is tied to the lifecycle generation captured at entry. If it was
                // rejected, the freshly initialized library is shut down and the call returns
                // without error or fallback.
                if (!TryPublishNativeCoreInitialized(capturedLifecycleGeneration))
                {
                    // Shuts down the session initialized above, so it is not left running without
                    // an owner.
                    try { cc_shutdown(); } catch { }
                    // Returns without error or fallback.
                    return;
                }
                // Reached only when cc_init succeeded and initialization was published.
                Logger.Log("Capture", "✓ capture_core.dll initialized (D3D11 + SwapChainPanel bound + frame callback registered)");

                // Flush any resize that arrived BEFORE cc_init set up the swap chain.
                // OnPanelSizeChanged may have fired before cc_init, stashing the resize
                // in _pendingResize* — without this flush the swap chain stays at its
                // 1920x1080 default.
                if (_pendingResizeW > 0 && _pendingResizeH > 0)
                {
                    // Both pending dimensions must be positive. A stashed 0 width or height skips
                    // the flush and goes to the warning branch.
                    Logger.Log("NativeCore", $"→ P/Invoke cc_resize_swapchain({_pendingResizeW}x{_pendingResizeH} @{_pendingScaleX:F2}x{_pendingScaleY:F2})");
                    // The resize HRESULT is only logged. A failed flush does not stop the start.
                    int resizeHr = cc_resize_swapchain(_pendingResizeW, _pendingResizeH, _pendingScaleX, _pendingScaleY);
                    // Logs the flushed size, scale and HRESULT.
                    Logger.Log("Capture", $"Flush pending resize: {_pendingResizeW}x{_pendingResizeH} @{_pendingScaleX:F2}x{_pendingScaleY:F2} hr=0x{resizeHr:X8}");
                } else {
                    // Warns when no pending resize is available to flush.
                    Logger.Log("Capture", "★ WARNING: no pending resize at cc_init — SwapChain stuck at default 1920x1080 until SizeChanged fires");
                }

                // Always push the initial scale mode and color pipeline to the fresh
                // native session after cc_init.
                try { cc_set_scale_mode(InitialScaleMode); }
                catch (DllNotFoundException) { }
                // Reads the color settings into the native pipeline just initialized, so this runs
                // once for each new native session.
                ConfigureColorPipelineFromSettings();
                // Reapplies the current video enhancement to the active epoch.
                Helpers.PreviewVideoEnhancement.ReapplyCurrentForActiveEpoch();
            }

            // Reached on every call, whether or not initialization ran above.
            if (IsDisposed) return;

            // Takes a new fence generation. _nativeStartFence.IsCurrent and the publication step
            // check this lease, so an overlapping newer start makes this one stale.
            nativeStartLease = _nativeStartFence.Begin();
            // Logs the lease generation next to the device, for matching later stale-completion
            // logs.
            Logger.Log("NativeCore",
                $"[NativeStart] generation={nativeStartLease.Value.Generation} begin " +
                $"device='{device.Name}'");
            // Prepares a fresh delivered-frame session. The catch blocks call
            // InvalidateDeliveredFrameSession when the start does not publish.
            var nativeDeliveryGeneration = PrepareDeliveredFrameSession();
            // Frame validation state is reset before the new start can deliver frames. Dimensions
            // are expected to be exactly the requested width and height, codec padding is off, and
            // the last rejected size is cleared.
            global::System.Threading.Volatile.Write(ref _nativeFrameSessionBinding, null);
            // The expected width and height are the requested ones.
            global::System.Threading.Volatile.Write(ref _expectedNativeFrameWidth, width);
            // The expected height is set alongside the width.
            global::System.Threading.Volatile.Write(ref _expectedNativeFrameHeight, height);
            // Codec padding is not allowed for the new start.
            global::System.Threading.Volatile.Write(ref _allowNativeCodecPadding, 0);
            // The last rejected width and height are cleared.
            global::System.Threading.Volatile.Write(ref _lastRejectedNativeFrameWidth, 0);
            // Cleared along with the rejected width.
            global::System.Threading.Volatile.Write(ref _lastRejectedNativeFrameHeight, 0);

            // Ensure callback delegate root (may have been GC'd during dispose window)
            RootNativeCallback(_nativeFrameCallbackDelegate);
            // When initialization was skipped, the heartbeat delegate may still be null, so it is
            // created lazily here as well.
            if (_nativeFrameHeartbeatCallbackDelegate == null)
                _nativeFrameHeartbeatCallbackDelegate = OnNativeFrameHeartbeat;
            // Rooted before it is registered again below.
            RootNativeCallback(_nativeFrameHeartbeatCallbackDelegate);

            // Re-assert the frame callback on every call — harmless if already set
            cc_set_frame_callback(_nativeFrameCallbackDelegate);
            // The heartbeat callback is registered again alongside the frame callback.
            cc_set_frame_heartbeat_callback(_nativeFrameHeartbeatCallbackDelegate);

            // Resolve the requested formats. "Strict" means an explicit input subtype,
            // output subtype or frame-rate ratio was requested (argument or the
            // PRIRILIA_CAPTURE_OUTPUT_SUBTYPE_AB / PRIRILIA_CAPTURE_FPS_AB variables); a strict
            // start fails hard instead of silently falling back to the managed path.
            var requestedSubtype = CoreLogic.NativeCaptureRequestPolicy.NormalizeSubtype(requestedPixelFormat);
            // The identity is resolved from the device path, the WinRT id and the plain id, and
            // feeds the output-subtype and frame-rate policies.
            var requestIdentity = CoreLogic.CaptureDeviceIdentityPolicy.Resolve(
                device.DevicePath, device.WinRTDeviceId, device.Id);
            // The output subtype comes from the identity policy and the environment override.
            var requestedOutputSubtype = CoreLogic.NativeCaptureRequestPolicy.ResolveOutputSubtype(
                requestIdentity, Environment.GetEnvironmentVariable("PRIRILIA_CAPTURE_OUTPUT_SUBTYPE_AB"));
            // A ratio whose first item is 0 or less means no explicit rate. That prints as "AUTO"
            // below, and anything else prints as numerator/denominator.
            var requestedFpsRatio = CoreLogic.NativeCaptureRequestPolicy.ResolveFrameRateRatio(
                requestIdentity, Environment.GetEnvironmentVariable("PRIRILIA_CAPTURE_FPS_AB"));
            // Kept in a field, because the start call below reads _requestedOutputSubtype rather
            // than this local.
            _requestedOutputSubtype = requestedOutputSubtype;
            // Example: a ratio of (60000, 1001) is stored as "60000/1001", and (0, 1) is stored as
            // "AUTO".
            _requestedFpsRatio = requestedFpsRatio.Item1 <= 0
                ? "AUTO"
                : $"{requestedFpsRatio.Item1}/{requestedFpsRatio.Item2}";
            // The request is recorded under this session's generation before any start attempt.
            RecordRequestedFormat(captureSession.Generation, width, height, fps, requestedSubtype, requestedOutputSubtype);
            // Any one non-AUTO item makes the start strict. For example, an explicit input subtype
            // with output and ratio left on AUTO still disables the managed fallback.
            bool strictNativeAb = requestedSubtype != "AUTO"
                               || requestedOutputSubtype != "AUTO"
                               || requestedFpsRatio.Item1 > 0;
            // Holds the last cc_start_capture_ex2 result after the loop.
            int hr = 0;

            // ★ cc_start_capture retry — transient start failures (see
            // NativeCaptureRecoveryPolicy) get up to three attempts with an 800 ms
            // backoff, matching the cc_init retry pattern above.
            const int maxStartAttempts = 3;
            // Declared outside the loop so the loop variable can be read after it ends.
            int startAttempt = 1;
            // Worked timing: each attempt is bounded at 8 s, so three timed-out attempts plus two
            // 800 ms backoffs take at most 25.6 s.
            for (; startAttempt <= maxStartAttempts; startAttempt++)
            {
                // Disposal is checked before each start attempt.
                if (IsDisposed) return;

                // The device is checked before every attempt, so a device that left between
                // retries is not started again.
                EnsureDeviceStillPresentForStart(device, $"attempt_{startAttempt}");

                // Pass BOTH DevicePath (stable, preferred) AND the WinRT device id
                // (fallback only).
                var devicePath = device.DevicePath;
                // The WinRT id is read alongside the device path.
                var winRtDeviceId = device.WinRTDeviceId;

                // Resolved again on each attempt from the same three device fields.
                var _nativeStartIdentity = CaptureDeviceIdentityPolicy.Resolve(
                    devicePath, winRtDeviceId, device.Id);
                // Chooses DirectShow or Media Foundation from the identity, the capture-card flag,
                // path availability, output subtype, strictness and 4K validation.
                bool preferDirectShowNativeCapture =
                    CoreLogic.NativeCaptureRequestPolicy.PreferDirectShow(
                        _nativeStartIdentity,
                        device.IsCaptureCard,
                        !string.IsNullOrWhiteSpace(devicePath),
                        requestedOutputSubtype,
                        strictNativeAb,
                        isExplicitFourKValidation);
                // The chosen backend name is kept in _nativeVideoBackend.
                _nativeVideoBackend = preferDirectShowNativeCapture ? "DirectShow" : "MediaFoundation";

                // Logs every argument of the start call and the attempt number.
                Logger.Log("NativeCore", $"→ P/Invoke cc_start_capture_ex2(name='{device.Name}', path='{devicePath}', wrtId='{winRtDeviceId}', " +
                                        $"REQ={width}x{height}@{fps:F3} ratio={_requestedFpsRatio} " +
                                        $"inputSubtype={requestedSubtype} outputSubtype={requestedOutputSubtype}, " +
                                        $"ds={(preferDirectShowNativeCapture ? 1 : 0)}, explicit4k={isExplicitFourKValidation}) " +
                                        $"[attempt {startAttempt}/{maxStartAttempts}]");
                // The native start runs under an 8-second deadline through
                // NativeCaptureStartDeadline.RunAsync. TrackNativeStartOperation is passed in as
                // well.
                hr = await CoreLogic.NativeCaptureStartDeadline
                    .RunAsync(
                        () => CaptureCore.cc_start_capture_ex2(
                            device.Name,
                            devicePath,
                            winRtDeviceId,
                            width,
                            height,
                            fps,
                            requestedFpsRatio.Item1,
                            requestedFpsRatio.Item2,
                            _requestedSubtype,
                            _requestedOutputSubtype,
                            preferDirectShowNativeCapture ? 1 : 0),
                        TimeSpan.FromSeconds(8),
                        "native capture start",
                        TrackNativeStartOperation);
                // Logs each attempt's HRESULT.
                Logger.Log("NativeCore", $"← cc_start_capture_ex2 hr=0x{hr:X8} [attempt {startAttempt}/{maxStartAttempts}]");
                // Checked after every attempt, even a successful one. A newer start leaves this
                // result unused and sends it to the stale-completion handler.
                if (!_nativeStartFence.IsCurrent(nativeStartLease.Value))
                    throw new OperationCanceledException(
                        $"native_start_generation_{nativeStartLease.Value.Generation}_superseded");

                // Success, non-transient failure or last attempt — break out of the retry loop.
                if (hr == 0
                    || !NativeCaptureRecoveryPolicy.IsTransientStartFailure(hr)
                    || startAttempt == maxStartAttempts) break;
                // Logs the transient code before the fixed 800 ms wait.
                Logger.Log("Capture", $"cc_start_capture transient 0x{hr:X8} — waiting 800ms before retry {startAttempt + 1}");
                // Waits before the next start attempt.
                await Task.Delay(800);
                // The frame callbacks are recreated before each retry.
                RecreateFrameCallbacksForStartAttempt();
            }

            // A nonzero hr here is either a non-transient failure or a transient one that lasted
            // all three attempts.
            if (hr != 0)
            {
                // A cancelled or aborted start is not a device failure — don't pile a
                // fallback C# path on top of it.
                if (hr == unchecked((int)0x800704C7) ||
                    hr == unchecked((int)0x80004004))
                {
                    // The message does not match the generation or device-absent filters, so this
                    // reaches the general OperationCanceledException handler, which logs and
                    // rethrows with no fallback.
                    throw new global::System.OperationCanceledException(
                        "Native capture start was cancelled before publication.");
                }

                // When AllowsManagedFallback rejects a strict request, the "LAB A/B" prefix sends
                // this to the handler that stops capture and rethrows.
                if (!NativeCaptureRecoveryPolicy.AllowsManagedFallback(strictNativeAb))
                    throw new InvalidOperationException(
                        "LAB A/B native media-type transaction failed " +
                        $"without fallback: hr=0x{hr:X8}, " +
                        $"ratio={_requestedFpsRatio}, " +
                        $"input={requestedSubtype}, " +
                        $"output={requestedOutputSubtype}");

                // Logs the final HRESULT before cleanup.
                Logger.Log("Capture", $"cc_start_capture exhausted {maxStartAttempts} attempts (final hr=0x{hr:X8}) — cleaning native graph before any fallback");
                // The lease is snapshotted so cleanup and the currency check refer to this start
                // even if the fence moves on.
                var failedLeaseSnapshot = nativeStartLease;
                // Stops the failed native graph before anything else.
                await StopNativeAfterFailedStartAsync(device, "native_start_hresult", failedLeaseSnapshot);
                // The frame callbacks are recreated after the stop.
                RecreateFrameCallbacksForStartAttempt();
                // _restartMarking is disposed before the stop is awaited.
                _restartMarking?.Dispose();
                // The native stop must settle before StartAsyncInternal opens a managed graph on
                // the same device.
                await EnsureNativeStopSettledBeforeManagedStartAsync(device);
                // The lease, session and lifecycle are checked again after the awaits, so a start
                // superseded during cleanup does not open a managed graph.
                EnsureFailedNativeStartCurrent(failedLeaseSnapshot, captureSession, device, capturedLifecycleGeneration,
                    "native_hresult_stop_settled");
                // The managed fallback reuses the same publication context.
                await StartAsyncInternal(
                    device, width, height, fps, true, false,
                    _requestedSubtype, true,
                    publicationContext.PublicationOwner,
                    publicationContext.ExpectedDeviceSessionGeneration,
                    publicationContext.ExpectedDeviceSessionKey);
                // Returns after the fallback, skipping audio and publication.
                return;
            }

            // Re-assert the managed frame callback after every successful native start,
            // before publication or first-frame waiters run.
            cc_set_frame_callback(_nativeFrameCallbackDelegate);
            // The heartbeat callback is registered again next to the frame callback.
            cc_set_frame_heartbeat_callback(_nativeFrameHeartbeatCallbackDelegate);

            // ── Native audio (Capture-card audio through C++ cc_start_audio) ────────
            // Capture-card audio runs inside capture_core.dll on the exact UAC endpoint
            // resolved for the device.
            bool nativeAudioNeedsManagedFallback = false;
            // nativeAudioStarted and nativeAudioId are set only on a zero cc_start_audio result,
            // and together they gate the silence watchdog.
            bool nativeAudioStarted = false;
            // Null unless native audio started.
            string? nativeAudioId = null;

            // Devices that are not capture cards skip native audio entirely. Neither fallback nor
            // watchdog applies to them.
            if (device.IsCaptureCard)
            {
                // Resolved again for audio, from the same three device fields as the video
                // identity.
                var _nativeAudioIdentity = CoreLogic.CaptureDeviceIdentityPolicy.Resolve(
                    device.DevicePath, device.WinRTDeviceId, device.Id);

                // Give the video-only capture session a head start before attaching audio.
                var attachDelayMs =
                    CoreLogic.NativeCaptureRequestPolicy.AudioAttachDelayMs(
                        _nativeAudioIdentity);
                // A delay of 0 or less skips the hold.
                if (attachDelayMs > 0)
                {
                    // The log records whether a first frame had arrived before the hold.
                    Logger.Log("NativeCore",
                        $"[CaptureAudio] video-first hold identity={_nativeAudioIdentity.VidPid} " +
                        $"delayMs={attachDelayMs} firstFrame={HasReceivedFrame}");
                    // Waits for the identity's attach delay before audio starts.
                    await Task.Delay(attachDelayMs);
                    // Logs whether a first frame arrived during the hold.
                    Logger.Log("NativeCore",
                        $"[CaptureAudio] video-first hold complete identity={_nativeAudioIdentity.VidPid} " +
                        $"firstFrame={HasReceivedFrame}");
                }

                // The resolved endpoint is stored before the usability check, so an unusable
                // selection still leaves its endpoint id, possibly null, in the field.
                var audioSelection = AudioEndpointResolver.Resolve(device);
                // Stores the selected endpoint id.
                _currentNativeAudioEndpointId = audioSelection.EndpointId;
                // Records whether this identity requires exact UAC proof.
                _currentNativeAudioRequiresProof = CoreLogic.CaptureDeviceIdentityPolicy.Resolve(
                    device.DevicePath,
                    device.WinRTDeviceId,
                    device.Id).RequiresExactWindowsUacProof;
                // A null endpoint id becomes an empty string for the native call and the log.
                var uacEndpointId = audioSelection.EndpointId ?? string.Empty;
                // Logs the selection reason, the friendly name and the id, with placeholders for
                // missing values.
                Logger.Log("NativeCore",
                    $"[CaptureAudio] UAC selection reason={audioSelection.Reason} " +
                    $"endpoint='{audioSelection.FriendlyName ?? "unresolved"}' " +
                    $"id='{audioSelection.EndpointId ?? "none"}'");
                // The catches below keep video running when audio start fails. Only a
                // NativeRestartRequiredException escapes this block.
                try
                {
                    // Holds the audio start HRESULT. This local is separate from the video init
                    // result above.
                    int initHr;
                    // An unusable selection never calls cc_start_audio. A fixed nonzero HRESULT
                    // sends it down the same failure path as a native error.
                    if (!audioSelection.IsUsable)
                    {
                        // Any nonzero value here takes the failure branch below.
                        initHr = unchecked((int)0x80070490);
                        // Logs that the audio start was skipped.
                        Logger.Log("Capture",
                            "[CaptureAudio] exact UAC endpoint unresolved; audio start skipped");
                    }
                    else
                    {
                        // Logs the endpoint id passed to the native audio start.
                        Logger.Log("NativeCore", $"→ P/Invoke cc_start_audio(id='{uacEndpointId}', isCaptureCard=1)");
                        // The exact UAC endpoint id is passed with the capture-card flag set.
                        initHr = cc_start_audio(uacEndpointId, isCaptureCard: 1);
                        // Logs the audio start HRESULT.
                        Logger.Log("NativeCore", $"← cc_start_audio hr=0x{initHr:X8}");
                    }
                    // The event records the HRESULT for both the skipped and the attempted case.
                    TestHarnessExporter.Instance.RecordEvent("attach_audio", new Dictionary<string, object?>
                    {
                        ["has_device"] = true, // capture card by definition here
                        ["auto_passthrough"] = true,
                        ["hr"] = initHr,
                    });
                    // Only the audio path is marked for fallback here. The fallback request is
                    // sent only after video publication succeeds.
                    if (initHr != 0)
                    {
                        // Native audio failed but video is healthy — DO NOT rollback the video
                        // pipeline; request the managed audio fallback once video is published.
                        Logger.Log("Capture", $"★ cc_start_audio failed (hr=0x{initHr:X8}) — native audio unavailable (video still active)");
                        // A reboot-required HRESULT is wrapped in a COMException, so it is marked
                        // under the audio session generation captured at entry.
                        if (CoreLogic.CaptureFailureClassifier.IsAudioRebootRequired(initHr))
                            MarkAudioRebootRequired(
                                "native audio start",
                                new COMException("Native audio start requires a Windows restart", initHr),
                                audioSessionGeneration);
                        // Requests the managed audio fallback once video is published.
                        nativeAudioNeedsManagedFallback = true;
                    }
                    else
                    {
                        // These three fields are set only on a zero HRESULT.
                        _isNativeCaptureCardAudioActive = true;
                        // Together with nativeAudioId, this gates the silence watchdog.
                        nativeAudioStarted = true;
                        // The endpoint id that the watchdog will watch.
                        nativeAudioId = uacEndpointId;
                        // Binds native audio to the current device session.
                        BindNativeAudioToCurrentDeviceSession();

                        // Apply persisted audio settings right after start so the user's
                        // saved gain/volume/mute state is honored from frame one.
                        float initialGain = (float)AppSettings.Instance.Get<double>("PassthroughGain", 1.8);
                        // Gain is clamped to 0.5 to 4.0. A stored 5.0 becomes 4.0, and the default
                        // 1.8 passes through unchanged.
                        if (initialGain < 0.5f) initialGain = 0.5f;
                        // The upper bound of the gain clamp.
                        if (initialGain > 4.0f) initialGain = 4.0f;
                        // Volume is clamped to 0 to 100 and sent as a fraction. A stored 150
                        // becomes 100, which is 1.0f.
                        int initialVolPercent = Math.Clamp(AppSettings.Instance.Get<int>("PassthroughVolumePercent", 100), 0, 100);
                        // Audio starts muted when either the mute setting is on or passthrough is
                        // disabled.
                        bool initialMuted = AppSettings.Instance.Get<bool>("IsAudioMuted", false)
                                         || !AppSettings.Instance.Get<bool>("IsAudioPassthroughEnabled", true);
                        // A failure applying these settings is logged and does not undo the
                        // started audio.
                        try
                        {
                            // Applies the clamped gain.
                            cc_set_audio_gain(initialGain);
                            // Applies the volume as a fraction.
                            cc_set_audio_volume(initialVolPercent / 100.0f);
                            // Applies the mute state.
                            cc_set_muted(initialMuted ? 1 : 0);
                            // Logs the default render device and process session at start.
                            AudioEndpointResolver.LogDefaultRenderAndProcessSession("start");
                            // Logs the applied gain, volume and mute state.
                            Logger.Log("NativeCore", $"→ audio state applied: gain={initialGain:F2}x volume={initialVolPercent}% muted={initialMuted}");
                        }
                        catch (Exception ex) { Logger.Error("NativeCore", ex, "cc_set_audio_gain/volume/mute failed (non-fatal)"); }
                    }
                }
                catch (DllNotFoundException) { Logger.Log("Capture", "★ cc_start_audio: capture_core.dll not found (video still active)"); }
                catch (CoreLogic.NativeRestartRequiredException)
                {
                    // Rethrown past the general catch below, so it reaches the outer
                    // NativeRestartRequiredException handler.
                    throw;
                }
                catch (Exception ex)
                {
                    // An exception classed as reboot-required is marked under the entry-time audio
                    // session generation before the fallback is requested.
                    if (IsAudioRebootRequired(ex))
                        MarkAudioRebootRequired("native audio start", ex, audioSessionGeneration);
                    // Logged as non-fatal, because video stays active.
                    Logger.Error("NativeCore", ex, "cc_start_audio threw (non-fatal — video still active)");
                    // Requests the managed audio fallback once video is published.
                    nativeAudioNeedsManagedFallback = true;
                }
            }

            // Set preview state — but ONLY if native start actually succeeded and the
            // start is still the current one.
            var nativeSourceGeneration = cc_get_monitor_generation();
            // Non-null by this point, because the lease is taken before any path that reaches
            // here.
            var startLease = nativeStartLease.Value;
            // The lambda runs only if TryPublishNativeStartOnUiThreadAsync accepts the lease and
            // session. The preview flags and counters are then written on the UI thread.
            bool publishedNativeStart = await TryPublishNativeStartOnUiThreadAsync(
                startLease,
                captureSession,
                () =>
                {
                    // Records which capture session the delivered frames belong to.
                    Interlocked.Exchange(ref _deliveredCaptureSessionGeneration,
                        captureSession.Generation);
                    // Preview is marked confirmed only for devices with a WinRT id.
                    var hasWinRtAlias = !string.IsNullOrWhiteSpace(device.WinRTDeviceId);
                    // Writes 1 when the device has a WinRT id and 0 otherwise.
                    global::System.Threading.Volatile.Write(
                        ref _nativePreviewConfirmed,
                        hasWinRtAlias ? 1 : 0);
                    // Null names and paths become empty strings. The id falls back to the WinRT
                    // id, then to an empty string, and no first-frame time is written yet.
                    AtomicStateWriter.WriteNativePreviewState(
                        device.Name ?? string.Empty,
                        device.DevicePath ?? string.Empty,
                        device.Id ?? device.WinRTDeviceId ?? string.Empty,
                        startedAtUtc: DateTime.UtcNow,
                        firstFrameAtUtc: null);
                    // The stream and preview flags are set together.
                    IsStreamAlive = true;
                    // Marks the preview as running.
                    IsPreviewing = true;
                    // The starting flag is cleared once the preview is running.
                    _startingPreview = false;
                    // The frame timing and count restart for the new stream.
                    _lastFrameInvokeTicks = 0;
                    // Resets the frame count.
                    _frameCount = 0;
                });
            // Disposed whether or not publication succeeded.
            _restartMarking?.Dispose();
            // A rejected publication leaves native capture running without an owner. The thrown
            // message reaches the stale-completion handler, which requests a native stop.
            if (!publishedNativeStart)
            {
                // Invalidates the delivered-frame session before the throw.
                InvalidateDeliveredFrameSession();
                // The generation prefix routes this to the stale-completion handler.
                throw new OperationCanceledException(
                    $"native_start_generation_{startLease.Generation}_publish_rejected");
            }
            // Raised only after video publication, so a handler that switches audio to the managed
            // path finds the native video already live.
            if (nativeAudioNeedsManagedFallback)
            {
                Logger.Log("NativeCore", "★ native audio unavailable after video start — requesting managed audio fallback");
                // Exceptions from handlers are logged, so a faulty subscriber cannot fail a
                // started video.
                try { NativeAudioSilenceDetected?.Invoke(this, EventArgs.Empty); }
                catch (Exception ex) { Logger.Error("NativeCore", ex, "native audio unavailable fallback notification failed (video remains active)"); }
            }
            // The watchdog starts only when native audio started and has an endpoint id.
            if (nativeAudioStarted && nativeAudioId != null)
            {
                // Starts the silence watchdog on the endpoint that native audio opened.
                ScheduleAudioSilenceWatchdog(nativeAudioId);
            }
            }
            catch (CoreLogic.NativeRestartRequiredException ex)
            {
                // No fallback is attempted. The restart requirement goes to the caller after the
                // delivered-frame session is invalidated.
                _restartMarking?.Dispose();
                // Invalidates the delivered-frame session before rethrowing.
                InvalidateDeliveredFrameSession();
                // Logs the failed transition with the device name.
                Logger.Error("NativeCore",
                    ex, $"[NativeStart] bounded transition failed device='{device.Name}'");
                // The restart requirement goes to the caller unchanged.
                throw;
            }
            catch (OperationCanceledException ex)
                when (ex.Message.Contains("_device_absent", StringComparison.Ordinal))
            {
                // An absent device ends the attempt without a native stop request or fallback.
                _restartMarking?.Dispose();
                // Invalidates the delivered-frame session before rethrowing.
                InvalidateDeliveredFrameSession();
                // Logs the abandoned attempt.
                Logger.Log("NativeCore",
                    $"[NativeStart] device absent — attempt abandoned device='{device.Name}'");
                // The caller receives the original exception.
                throw;
            }
            catch (OperationCanceledException ex)
                when (ex.Message.StartsWith("native_start_generation_", StringComparison.Ordinal))
            {
                // Handles the lease-superseded, publication-rejected and panel-timeout messages.
                // The stop request does not wait, so a newer start is not held up.
                _restartMarking?.Dispose();
                // Invalidates the delivered-frame session before the stop request.
                InvalidateDeliveredFrameSession();
                // Logs the suppressed completion with its reason.
                Logger.Log("NativeCore",
                    $"[NativeStart] stale completion suppressed device='{device.Name}' " +
                    $"reason='{ex.Message}'");
                // Requests a native stop without waiting for it.
                RequestNativeStopWithoutWaiting(device, "stale_native_start_completion");
                // The caller still receives the original exception.
                throw;
            }
            catch (DllNotFoundException nx)
            {
                // A missing library is recorded as a backend failure, and _nativeCoreUnavailable
                // is set before the managed start.
                RecordDiagnosticBackendFailure("NativeCore.dll_load", null, nx);
                // Disposed before the session check and the managed start.
                _restartMarking?.Dispose();
                // A superseded session must not fall back to a managed graph.
                EnsureCaptureSessionCurrent(captureSession, "native_dll_fallback");
                // Logs the load failure and the switch to the managed path.
                Logger.Log("Capture", $"capture_core.dll not found: {nx.Message} → NativeCore unavailable, fallback to C# pipeline");
                // Marks the native library as unavailable.
                _nativeCoreUnavailable = true;
                // Starts the managed path with the same publication context.
                await StartAsyncInternal(
                    device, width, height, fps, true, false,
                    _requestedSubtype, true,
                    publicationContext.PublicationOwner,
                    publicationContext.ExpectedDeviceSessionGeneration,
                    publicationContext.ExpectedDeviceSessionKey);
                // Returns after the fallback.
                return;
            }
            catch (InvalidOperationException lx) when (lx.Message.StartsWith("LAB A/B", StringComparison.Ordinal))
            {
                // The strict failure is logged as an error.
                Logger.Error("NativeCore", lx, "Strict native A/B failed; fallback intentionally disabled");
                // Stops the native graph before rethrowing. Errors from the stop itself are
                // ignored.
                try { cc_stop_capture(); } catch { }
                // The strict failure reaches the caller without fallback.
                throw;
            }
            catch (TimeoutException tx)
            {
                // A timeout reaching this point is logged and rethrown, with no fallback.
                Logger.Error("NativeCore", tx, "Native start deadline exceeded; fallback disabled for this attempt");
                // The caller receives the timeout unchanged.
                throw;
            }
            catch (OperationCanceledException cx)
            {
                // Catches cancellations that the filters above did not match, including the
                // cancelled-start throw and session-check failures, and rethrows them.
                Logger.Error("NativeCore", cx, "Native start cancelled; fallback disabled for this attempt");
                // The caller receives the cancellation unchanged.
                throw;
            }
            catch (Exception ex)
            {
                // A fault that arrives after the session moved on or disposal happened is turned
                // into a cancellation. The new exception skips the sibling catch blocks and goes
                // straight to the caller.
                if (!_captureSessionGate.IsCurrent(captureSession) || IsDisposed)
                {
                    // Disposed before the stale fault is handed back.
                    _restartMarking?.Dispose();
                    // Invalidates the delivered-frame session for the stale fault.
                    InvalidateDeliveredFrameSession();
                    // Logs the suppressed fault with its generation and reason.
                    Logger.Log("NativeCore",
                        $"[NativeStart] stale fault suppressed device='{device.Name}' " +
                        $"generation={captureSession.Generation} reason='{ex.Message}'");
                    // Requests a native stop without waiting.
                    RequestNativeStopWithoutWaiting(device, "stale_native_start_fault");
                    // The original fault is kept as the inner exception.
                    throw new OperationCanceledException(
                        $"capture_session_generation_{captureSession.Generation}_fault_rejected",
                        ex);
                }
                // Any other fault on a current session is recorded before cleanup and the managed
                // fallback.
                RecordDiagnosticBackendFailure("NativeCore.start", null, ex);
                // If we crashed mid-start, the native graph may still be running. Stop it
                // before StartAsyncInternal installs the managed graph.
                Logger.Error("Capture", ex, "NativeCore start failed — cleaning native graph before one-shot C# fallback");
                // May be null when the fault came from the initialization branch before the lease
                // was taken.
                var failedLeaseSnapshot = nativeStartLease;
                // Stops the native graph left by the failed start.
                await StopNativeAfterFailedStartAsync(device, "native_start_exception", failedLeaseSnapshot);
                // Checked after the stop and again after it settles, so a newer start that appears
                // during either await prevents the managed graph.
                EnsureFailedNativeStartCurrent(
                    failedLeaseSnapshot,
                    captureSession,
                    device,
                    capturedLifecycleGeneration,
                    "native_exception_cleanup");
                // Disposed before waiting for the stop to settle.
                _restartMarking?.Dispose();
                // Waits for the native stop to settle before the managed start.
                await EnsureNativeStopSettledBeforeManagedStartAsync(device);
                // The second check, after the stop has settled.
                EnsureFailedNativeStartCurrent(
                    failedLeaseSnapshot,
                    captureSession,
                    device,
                    capturedLifecycleGeneration,
                    "native_exception_stop_settled");
                // The managed fallback uses the same publication context.
                await StartAsyncInternal(
                    device, width, height, fps, true, false,
                    _requestedSubtype, true,
                    publicationContext.PublicationOwner,
                    publicationContext.ExpectedDeviceSessionGeneration,
                    publicationContext.ExpectedDeviceSessionKey);
                // Returns after the fallback.
                return;
            }
            finally
            {
                // Runs on every exit, including returns and rethrows, after the disposals already
                // made along those paths.
                _restartMarking?.Dispose();
            }
        }
    }
}

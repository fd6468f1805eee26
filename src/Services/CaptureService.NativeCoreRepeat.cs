/*
 * Starts video capture through the native capture core and, when that path cannot be used, falls
 * back once to the managed pipeline through StartAsyncInternal. The method checks that its capture
 * session is still current, waits for a SwapChainPanel, registers callbacks and initializes the
 * core once, then takes a native start lease, retries the start call, optionally starts
 * capture-card audio, and publishes the running state on the UI thread. Generations for session,
 * lifecycle, start fence and frame delivery are checked after each await, so a request that a
 * newer one has replaced throws OperationCanceledException rather than publishing. Failure paths
 * stop the native graph and wait for it to settle before any managed start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Linq;
using System.Numerics;
using System.Security.Principal;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI.Controls;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Interop;
using SelvoNor.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Microsoft.Win32;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// Returns quietly when the service is disposed. Throws OperationCanceledException when
        /// superseded. Every managed fallback passes the owner, device session generation and key
        /// from publicationContext, so the managed start publishes under the same claim this native
        /// start made.
        /// </summary>
        private async Task StartNativeCoreAsync(
            CaptureDevice device, int width, int height, double fps,
            bool isExplicitFourKValidation,
            string requestedPixelFormat,
            CaptureSessionSnapshot captureSession)
        {
            if (this.IsDisposed) return;
            // The session is checked and the start is claimed before any native call. A false
            // result from TryPublishCaptureStart means another selection has already replaced this
            // one; the callback passed to it does nothing.
            this.EnsureCaptureSessionCurrent(captureSession, "native_entry");
            var publicationContext = this.CaptureStartContext(captureSession) ?? throw new OperationCanceledException(
                $"capture_session_generation_{captureSession.Generation}_native_context_missing");
            if (!this.TryPublishCaptureStart(captureSession, publicationContext, () => { }))
            {
                throw new OperationCanceledException(
                    $"capture_session_generation_{captureSession.Generation}_selection_superseded");
            }
            // The audio session generation is read before any awaits, so a reboot-required mark
            // made later is tied to the audio session that existed when this start began.
            long audioSessionGeneration = Interlocked.Read(ref this._audioSessionGeneration);
            ApplicationRestartCoordinator.ThrowIfRestartBlocked("native capture start");
            // This snapshot is compared after the panel wait and passed to
            // TryPublishNativeCoreInitialized and EnsureFailedNativeStartCurrent, so a lifecycle
            // change during the start is detected.
            long lifecycleGeneration = Volatile.Read(ref this._lifecycleGeneration);
            NativeStartLease? nativeStartLease = null;

            // The lease is set to null after disposal, so the several catch blocks and the finally
            // block can all call this and the lease is still disposed at most once.
            void ReleaseNativeStartLease()
            {
                nativeStartLease?.Dispose();
                nativeStartLease = null;
            }

            Logger.Log("NativeCore",
                $"★ StartNativeCoreAsync entry: device='{device.Name}' {width}x{height}@{fps:F0}fps " +
                $"swapPanel=0x{this._swapChainPanelPtr:X} inited={this._nativeCoreInitialized}");
            try
            {
                // This block runs only while the core is not yet initialized. Later starts skip
                // straight to the per-start section that takes a lease.
                if (!this._nativeCoreInitialized)
                {
                    if (this.IsDisposed) return;
                    // A zero pointer means no panel is attached yet. The wait is bounded by
                    // NativeSwapChainAttachmentDeadline.
                    if (this._swapChainPanelPtr == 0)
                    {
                        Logger.Log("Capture", "★ NativeCore: awaiting SwapChainPanel attachment before capture start");
                        try
                        {
                            await this._nativeSwapChainReady.Task.WaitAsync(
                                CaptureService.NativeSwapChainAttachmentDeadline);
                        }
                        catch (TaskCanceledException) when (this.IsDisposed)
                        {
                            return;
                        }
                        catch (TimeoutException exception)
                        {
                            // The message starts with native_start_generation_, so the outer
                            // stale-completion handler catches it. That handler invalidates the
                            // frame session and requests a native stop without waiting, and no
                            // managed graph is opened.
                            Logger.Error("Capture", exception, "NativeCore SwapChainPanel attachment timed out; rejecting this start without opening a managed graph");
                            throw new OperationCanceledException(
                                $"native_start_generation_{captureSession.Generation}_panel_timeout",
                                exception);
                        }
                        if (this.IsDisposed) return;
                        // The lifecycle moved on during the wait. This message does not match the
                        // stale prefix, so the generic cancellation handler logs it and rethrows
                        // without fallback.
                        if (Volatile.Read(ref this._lifecycleGeneration) != lifecycleGeneration)
                        {
                            throw new OperationCanceledException($"native panel wait superseded lifecycle={lifecycleGeneration}");
                        }
                        this.EnsureCaptureSessionCurrent(captureSession, "native_panel_attached");
                        // The readiness task can complete without a pointer being set, so the
                        // pointer is checked again.
                        if (this._swapChainPanelPtr == 0)
                        {
                            throw new OperationCanceledException("native panel readiness signaled without a panel pointer");
                        }
                        Logger.Log("Capture",
                            $"★ NativeCore: SwapChainPanel attached; continuing native start " +
                            $"ptr=0x{this._swapChainPanelPtr:X}");
                    }

                    // The delegates are kept in fields and set with ??=, so every registration
                    // gives native code the same instance. Each one is rooted before it is
                    // registered.
                    this._nativeErrorCallbackDelegate ??= this.OnNativeError;
                    this._nativeAudioLevelCallbackDelegate ??= this.ObserveNativeAudioLevel;
                    this.RootNativeCallback(this._nativeErrorCallbackDelegate);
                    this.RootNativeCallback(this._nativeAudioLevelCallbackDelegate);
                    if (this.IsDisposed) return;
                    Logger.Log("NativeCore", "→ P/Invoke cc_set_error_callback");
                    // Failures to register the error or audio-level callback are logged and
                    // skipped. The state callback registration below is not wrapped, so an
                    // exception from it reaches the generic handler and its managed fallback.
                    try { CaptureCore.cc_set_error_callback(this._nativeErrorCallbackDelegate); }
                    catch (Exception ex) { Logger.Error("NativeCore", ex, "cc_set_error_callback (non-fatal, continuing)"); }
                    Logger.Log("NativeCore", "← cc_set_error_callback OK");

                    Logger.Log("NativeCore", "→ P/Invoke cc_set_audio_level_callback");
                    try { CaptureCore.cc_set_audio_level_callback(this._nativeAudioLevelCallbackDelegate); }
                    catch (Exception ex) { Logger.Error("NativeCore", ex, "cc_set_audio_level_callback (non-fatal, continuing)"); }
                    Logger.Log("NativeCore", "← cc_set_audio_level_callback OK");

                    this._nativeStateCallbackDelegate ??= (code, message) =>
                        Logger.Log("NativeCore", $"[state#{code}] {message}");
                    this.RootNativeCallback(this._nativeStateCallbackDelegate);
                    if (this.IsDisposed) return;
                    Logger.Log("NativeCore", "→ P/Invoke cc_set_state_callback");
                    CaptureCore.cc_set_state_callback(this._nativeStateCallbackDelegate);
                    Logger.Log("NativeCore", "← cc_set_state_callback OK");

                    int initHr = 0;
                    // Up to three init attempts. There is an 800 ms wait only after one of the
                    // five codes listed below. For example, a listed code on attempt 1 and 0 on
                    // attempt 2 ends the loop with initHr 0 after one wait. Any unlisted code ends
                    // it at once.
                    for (int initAttempt = 1; initAttempt <= 3; initAttempt++)
                    {
                        if (this.IsDisposed) return;
                        Logger.Log("NativeCore",
                            $"→ P/Invoke cc_init(panelPtr=0x{this._swapChainPanelPtr:X}) on UI thread " +
                            $"[attempt {initAttempt}/3]");
                        // cc_init is awaited on the UI thread, so the session or disposal state
                        // may have changed by the time it returns.
                        initHr = await this.InvokeCcInitOnUiThreadAsync();
                        // A core initialized for a superseded session or a disposed service is
                        // shut down before the session check is given the chance to reject the
                        // start.
                        if (!this._captureSessionGate.IsCurrent(captureSession) || this.IsDisposed)
                        {
                            try { CaptureCore.cc_shutdown(); }
                            catch { }
                            this.EnsureCaptureSessionCurrent(captureSession, "native_init");
                        }
                        Logger.Log("NativeCore",
                            $"← cc_init hr=0x{initHr:X8} [attempt {initAttempt}/3]");
                        if (initHr == 0)
                        {
                            break;
                        }
                        // Only these five HRESULTs are retried. Every other non-zero result is
                        // final for the init loop.
                        bool retryableInitHr =
                            initHr == unchecked((int)0x887A0005) ||
                            initHr == unchecked((int)0x887A0007) ||
                            initHr == unchecked((int)0x887A0001) ||
                            initHr == unchecked((int)0x8000FFFF) ||
                            initHr == unchecked((int)0x8001010E);
                        if (!retryableInitHr || initAttempt >= 3)
                        {
                            break;
                        }

                        Logger.Log("Capture",
                            $"cc_init transient 0x{initHr:X8} — waiting 800ms before retry {initAttempt + 1}");
                        await Task.Delay(800).ConfigureAwait(true);
                        this.EnsureCaptureSessionCurrent(captureSession, "native_init_retry_delay");
                    }
                    // No start lease exists yet on this path, so the method goes straight to the
                    // one-shot managed start and returns.
                    if (initHr != 0)
                    {
                        Logger.Log("Capture",
                            $"★ cc_init exhausted 3 attempts (final hr=0x{initHr:X8}) → one-shot C# fallback");
                        this.EnsureCaptureSessionCurrent(captureSession, "native_init_fallback");
                        await this.StartAsyncInternal(device, width, height, fps,
                            true,
                            false,
                            this._requestedSubtype,
                            true,
                            publicationContext.PublicationOwner,
                            publicationContext.ExpectedDeviceSessionGeneration,
                            publicationContext.ExpectedDeviceSessionKey);
                        return;
                    }

                    // Frame and heartbeat callbacks are registered only after init succeeds.
                    this._nativeFrameCallbackDelegate ??= this.OnNativeFrame;
                    this._nativeFrameHeartbeatCallbackDelegate ??= this.OnNativeFrameHeartbeat;
                    this.RootNativeCallback(this._nativeFrameCallbackDelegate);
                    this.RootNativeCallback(this._nativeFrameHeartbeatCallbackDelegate);
                    if (this.IsDisposed) return;
                    Logger.Log("NativeCore", "→ P/Invoke cc_set_frame_callback");
                    CaptureCore.cc_set_frame_callback(this._nativeFrameCallbackDelegate);
                    CaptureCore.cc_set_frame_heartbeat_callback(this._nativeFrameHeartbeatCallbackDelegate);
                    Logger.Log("NativeCore", "← cc_set_frame_callback OK");
                    // A false result means the lifecycle generation changed. The core just
                    // initialized is shut down, and the method returns without starting capture.
                    if (!this.TryPublishNativeCoreInitialized(lifecycleGeneration))
                    {
                        try { CaptureCore.cc_shutdown(); }
                        catch { }
                        return;
                    }
                    Logger.Log("Capture", "✓ capture_core.dll initialized (D3D11 + SwapChainPanel bound + frame callback registered)");

                    // Resize values recorded before init are applied now. Both dimensions must be
                    // positive; otherwise the swap chain keeps its default size until a later size
                    // change.
                    if (this._pendingResizeW > 0 && this._pendingResizeH > 0)
                    {
                        Logger.Log("NativeCore",
                            $"→ P/Invoke cc_resize_swapchain({this._pendingResizeW}x{this._pendingResizeH} @{this._pendingScaleX:F2}x{this._pendingScaleY:F2})");
                        int rHrC = CaptureCore.cc_resize_swapchain(this._pendingResizeW, this._pendingResizeH,
                            this._pendingScaleX, this._pendingScaleY);
                        Logger.Log("Capture",
                            $"Flush pending resize: {this._pendingResizeW}x{this._pendingResizeH} @{this._pendingScaleX:F2}x{this._pendingScaleY:F2} hr=0x{rHrC:X8}");
                    }
                    else
                    {
                        Logger.Log("Capture",
                            "★ WARNING: no pending resize at cc_init — SwapChain stuck at default 1920x1080 until SizeChanged fires");
                    }

                    // Only a missing DLL is ignored here. Any other exception reaches the generic
                    // handler.
                    try { CaptureCore.cc_set_scale_mode(CaptureService.InitialScaleMode); }
                    catch (DllNotFoundException) { }

                    // Color settings and preview enhancement are applied again to the core that
                    // was just initialized.
                    this.ConfigureColorPipelineFromSettings();
                    PreviewVideoEnhancement.ReapplyCurrentForActiveEpoch();
                }

                if (this.IsDisposed) return;
                // Each start takes a new lease from the fence. A later Begin makes this lease
                // stale, and IsCurrent checks after each start call detect that.
                nativeStartLease = this._nativeStartFence.Begin();
                Logger.Log(
                    "NativeCore",
                    $"[NativeStart] generation={nativeStartLease.Value.Generation} begin device='{device.Name}'");
                // Frames are prepared under a new delivery generation. The binding is cleared so
                // frames that arrive before publication match no session. The expected size
                // becomes the requested size, and padding allowance and the last rejected size are
                // reset.
                uint nativeDeliveryGeneration = this.PrepareDeliveredFrameSession();
                Volatile.Write(ref this._nativeFrameSessionBinding, null);
                Volatile.Write(ref this._expectedNativeFrameWidth, width);
                Volatile.Write(ref this._expectedNativeFrameHeight, height);
                Volatile.Write(ref this._allowNativeCodecPadding, 0);
                Volatile.Write(ref this._lastRejectedNativeFrameWidth, 0);
                Volatile.Write(ref this._lastRejectedNativeFrameHeight, 0);
                // cc_start_capture の前に frame callback を既に登録して race 解消
                this.RootNativeCallback(this._nativeFrameCallbackDelegate);
                this._nativeFrameHeartbeatCallbackDelegate ??= this.OnNativeFrameHeartbeat;
                this.RootNativeCallback(this._nativeFrameHeartbeatCallbackDelegate);
                CaptureCore.cc_set_frame_callback(this._nativeFrameCallbackDelegate);
                CaptureCore.cc_set_frame_heartbeat_callback(this._nativeFrameHeartbeatCallbackDelegate);
                // The two environment variables can override the output subtype and frame-rate
                // ratio for the resolved device identity.
                string requestedSubtype = NativeCaptureRequestPolicy.NormalizeSubtype(requestedPixelFormat);
                var captureIdentity = CaptureDeviceIdentityPolicy.Resolve(
                    device.DevicePath,
                    device.WinRTDeviceId,
                    device.Id);
                string requestedOutputSubtype = NativeCaptureRequestPolicy.ResolveOutputSubtype(
                    captureIdentity,
                    Environment.GetEnvironmentVariable("PRIRILIA_CAPTURE_OUTPUT_SUBTYPE_AB"));
                (int fpsNum, int fpsDen) requestedFpsRatio = NativeCaptureRequestPolicy.ResolveFrameRateRatio(
                    captureIdentity,
                    Environment.GetEnvironmentVariable("PRIRILIA_CAPTURE_FPS_AB"));
                this._requestedOutputSubtype = requestedOutputSubtype;
                // A numerator of zero or below is recorded as AUTO. Otherwise the ratio is
                // formatted as num/den, so (60000, 1001) is stored as 60000/1001.
                this._requestedFpsRatio = requestedFpsRatio.fpsNum <= 0
                    ? "AUTO"
                    : $"{requestedFpsRatio.fpsNum}/{requestedFpsRatio.fpsDen}";
                this.RecordRequestedFormat(
                    captureSession.Generation, width, height, fps,
                    requestedSubtype, requestedOutputSubtype);
                // The request counts as strict when any of the three values is not AUTO. This
                // affects the backend choice and, after failure, whether a managed fallback is
                // allowed.
                bool strictNativeAb =
                    requestedSubtype != "AUTO" ||
                    requestedOutputSubtype != "AUTO" ||
                    requestedFpsRatio.fpsNum > 0;
                int hr = 0;
                // Each attempt checks again that the device is present, resolves its identity, and
                // chooses DirectShow or MediaFoundation before calling the native start.
                for (int attempt = 1; attempt <= 3; attempt++)
                {
                    if (this.IsDisposed) return;
                    EnsureDeviceStillPresentForStart(device, $"attempt_{attempt}");
                    // 物理デバイスの DevicePath / WinRtDeviceId を native Core に橋渡し
                    string devicePath = device.DevicePath;
                    string winRtDeviceId = device.WinRTDeviceId;
                    var startIdentity = CaptureDeviceIdentityPolicy.Resolve(
                        devicePath,
                        winRtDeviceId,
                        device.Id);
                    bool preferDirectShow = NativeCaptureRequestPolicy.PreferDirectShow(
                        startIdentity,
                        device.IsCaptureCard,
                        !string.IsNullOrWhiteSpace(devicePath),
                        requestedOutputSubtype,
                        strictNativeAb,
                        isExplicitFourKValidation);
                    _nativeVideoBackend = preferDirectShow ? "DirectShow" : "MediaFoundation";
                    Logger.Log("NativeCore",
                        $"→ P/Invoke cc_start_capture_ex2(name='{device.Name}', path='{devicePath}', " +
                        $"wrtId='{winRtDeviceId}', REQ={width}x{height}@{fps:F3} " +
                        $"ratio={_requestedFpsRatio} " +
                        $"inputSubtype={requestedSubtype} outputSubtype={requestedOutputSubtype}, " +
                        $"ds={(preferDirectShow ? 1 : 0)}, explicit4k={isExplicitFourKValidation}) " +
                        $"[attempt {attempt}/3]");
                    // Each attempt runs under an 8-second deadline. A TimeoutException from it
                    // reaches the TimeoutException handler, which rethrows without fallback.
                    hr = await NativeCaptureStartDeadline.RunAsync(
                        () => CaptureCore.cc_start_capture_ex2(
                            device.Name, devicePath, winRtDeviceId, width, height, fps,
                            requestedFpsRatio.fpsNum, requestedFpsRatio.fpsDen,
                            requestedSubtype, requestedOutputSubtype,
                            preferDirectShow ? 1 : 0,
                            isExplicitFourKValidation ? 1 : 0),
                        TimeSpan.FromSeconds(8),
                        "native capture start",
                        this.TrackNativeStartOperation);
                    Logger.Log("NativeCore", $"← cc_start_capture_ex2 hr=0x{hr:X8} [attempt {attempt}/3]");

                    // This runs after every attempt. If a newer start has begun, this completion
                    // throws with the stale prefix, and its handler requests a native stop without
                    // waiting.
                    if (!this._nativeStartFence.IsCurrent(nativeStartLease.Value))
                    {
                        throw new OperationCanceledException($"native_start_generation_{nativeStartLease.Value.Generation}_superseded");
                    }
                    // success=0 or 非 transient → break (成功 or 回復不能)
                    if (hr == 0
                        || !NativeCaptureRecoveryPolicy.IsTransientStartFailure(hr)
                        || attempt >= 3)
                    {
                        break;
                    }
                    Logger.Log("Capture",
                        $"cc_start_capture transient 0x{hr:X8} — waiting 800ms before retry {attempt + 1}");
                    await Task.Delay(800).ConfigureAwait(true);
                    this.DetachFrameCallbackOnUi();
                }

                if (hr != 0)
                {
                    // 再試行 3 回枯渇時のみ一次 fallback
                    if (hr == unchecked((int)0x800704C7) || hr == unchecked((int)0x80004004))
                    {
                        throw new OperationCanceledException(
                            "Native capture start was cancelled before publication.");
                    }
                    // The message starts with LAB A/B so the matching handler can stop native
                    // capture and rethrow without fallback.
                    if (!NativeCaptureRecoveryPolicy.AllowsManagedFallback(strictNativeAb))
                    {
                        throw new InvalidOperationException(
                            "LAB A/B native media-type transaction failed " +
                            $"without fallback: hr=0x{hr:X8}, " +
                            $"ratio={_requestedFpsRatio}, " +
                            $"input={requestedSubtype}, " +
                            $"output={requestedOutputSubtype}");
                    }
                    Logger.Log("Capture",
                        $"cc_start_capture exhausted 3 attempts (final hr=0x{hr:X8}) — cleaning native graph before any fallback");
                    // The lease is saved before release so the stop and both currency checks still
                    // refer to this failed start. The order is: stop the graph, detach the
                    // callback, release the lease, wait for the stop to settle, confirm the start
                    // is still current, then start the managed pipeline.
                    var failedLeaseSnapshot = nativeStartLease;
                    await this.StopNativeAfterFailedStartAsync(device, "native_start_hresult", failedLeaseSnapshot);
                    this.DetachFrameCallbackOnUi();
                    ReleaseNativeStartLease();
                    await this.EnsureNativeStopSettledBeforeManagedStartAsync(device);
                    this.EnsureFailedNativeStartCurrent(
                        failedLeaseSnapshot, captureSession, device, lifecycleGeneration, "native_hresult_stop_settled");
                    await this.StartAsyncInternal(device, width, height, fps,
                        true,
                        false,
                        this._requestedSubtype,
                        true,
                        publicationContext.PublicationOwner,
                        publicationContext.ExpectedDeviceSessionGeneration,
                        publicationContext.ExpectedDeviceSessionKey);
                    return;
                }

                // cc_start_capture 成功時に C# 側で再度 callback attach (冗長だが安全)
                CaptureCore.cc_set_frame_callback(this._nativeFrameCallbackDelegate);
                CaptureCore.cc_set_frame_heartbeat_callback(this._nativeFrameHeartbeatCallbackDelegate);

                // These flags carry the audio outcome past publication. A fallback request or
                // silence watchdog is only acted on after video has been published.
                bool nativeAudioNeedsManagedFallback = false;
                bool nativeAudioStarted = false;
                string nativeAudioId = null;
                // Native audio is attempted only for capture cards. Other devices publish video
                // with no native audio step.
                if (device.IsCaptureCard)
                {
                    var legendIdentity = CaptureDeviceIdentityPolicy.Resolve(
                        device.DevicePath, device.WinRTDeviceId, device.Id);
                    // A positive delay holds audio until video has had time to start. The log
                    // records whether a frame has arrived before and after the delay.
                    int audioAttachDelayMs = NativeCaptureRequestPolicy.AudioAttachDelayMs(legendIdentity);
                    if (audioAttachDelayMs > 0)
                    {
                        Logger.Log("NativeCore",
                            $"[CaptureAudio] video-first hold identity={legendIdentity.VidPid} " +
                            $"delayMs={audioAttachDelayMs} firstFrame={this.HasReceivedFrame}");
                        await Task.Delay(audioAttachDelayMs).ConfigureAwait(true);
                        Logger.Log("NativeCore",
                            $"[CaptureAudio] video-first hold complete identity={legendIdentity.VidPid} " +
                            $"firstFrame={this.HasReceivedFrame}");
                    }
                    // The endpoint id and the exact-proof requirement are stored on the service
                    // before the start is tried.
                    var audioSelection = AudioEndpointResolver.Resolve(device);
                    this._currentNativeAudioEndpointId = audioSelection.EndpointId;
                    this._currentNativeAudioRequiresProof = CaptureDeviceIdentityPolicy
                        .Resolve(device.DevicePath, device.WinRTDeviceId, device.Id)
                        .RequiresExactWindowsUacProof;
                    string selectedAudioId = audioSelection.EndpointId ?? string.Empty;
                    Logger.Log("NativeCore",
                        $"[CaptureAudio] UAC selection reason={audioSelection.Reason} " +
                        $"endpoint='{audioSelection.FriendlyName ?? "unresolved"}' " +
                        $"id='{audioSelection.EndpointId ?? "none"}'");
                    int audioHr;
                    try
                    {
                        // An unusable selection gets a synthetic failure code without any native
                        // call. It then follows the same path as a native failure: a test-harness
                        // event, a reboot check and the fallback flag.
                        if (!audioSelection.IsUsable)
                        {
                            audioHr = unchecked((int)0x80070490);
                            Logger.Log("Capture", "[CaptureAudio] exact UAC endpoint unresolved; audio start skipped");
                        }
                        else
                        {
                            Logger.Log("NativeCore", $"→ P/Invoke cc_start_audio(id='{selectedAudioId}', isCaptureCard=1)");
                            audioHr = CaptureCore.cc_start_audio(selectedAudioId, 1);
                            Logger.Log("NativeCore", $"← cc_start_audio hr=0x{audioHr:X8}");
                        }
                        TestHarnessExporter.Instance.RecordEvent("attach_audio", new Dictionary<string, object>
                        {
                            ["has_device"] = true,
                            ["auto_passthrough"] = true,
                            ["hr"] = audioHr
                        });
                        if (audioHr != 0)
                        {
                            Logger.Log("Capture",
                                $"★ cc_start_audio failed (hr=0x{audioHr:X8}) — native audio unavailable (video still active)");
                            // A reboot-required mark is tied to the audio generation captured at
                            // entry.
                            if (CaptureFailureClassifier.IsAudioRebootRequired(audioHr))
                            {
                                this.MarkAudioRebootRequired(
                                    "native audio start",
                                    new COMException("Native audio start requires a Windows restart", audioHr),
                                    audioSessionGeneration);
                            }
                            nativeAudioNeedsManagedFallback = true;
                        }
                        else
                        {
                            // Native audio is bound to the current device session only after a
                            // zero result.
                            this._isNativeCaptureCardAudioActive = true;
                            nativeAudioStarted = true;
                            nativeAudioId = selectedAudioId;
                            this.BindNativeAudioToCurrentDeviceSession();
                            // Gain defaults to 1.8 and is clamped to 0.5–4.0, so 5.0 becomes 4.0
                            // and 0.2 becomes 0.5. Volume is clamped to 0–100 and divided by 100,
                            // so 75 becomes 0.75. Output is muted if muting is on or passthrough
                            // is off.
                            float passthroughGain = (float)AppSettings.Instance.Get<double>("PassthroughGain", 1.8);
                            if (passthroughGain < 0.5f) passthroughGain = 0.5f;
                            if (passthroughGain > 4.0f) passthroughGain = 4.0f;
                            int passthroughVolume = Math.Clamp(
                                AppSettings.Instance.Get<int>("PassthroughVolumePercent", 100), 0, 100);
                            bool passthroughMuted =
                                AppSettings.Instance.Get<bool>("IsAudioMuted", false) ||
                                !AppSettings.Instance.Get<bool>("IsAudioPassthroughEnabled", true);
                            try
                            {
                                CaptureCore.cc_set_audio_gain(passthroughGain);
                                CaptureCore.cc_set_audio_volume(passthroughVolume / 100f);
                                CaptureCore.cc_set_muted(passthroughMuted ? 1 : 0);
                                this.ApplyExtendedAudioSettings();
                                AudioEndpointResolver.LogDefaultRenderAndProcessSession("start");
                                Logger.Log("NativeCore",
                                    $"→ audio state applied: gain={passthroughGain:F2}x volume={passthroughVolume}% muted={passthroughMuted}");
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("NativeCore", ex, "cc_set_audio_gain/volume/mute failed (non-fatal)");
                            }
                        }
                    }
                    catch (DllNotFoundException)
                    {
                        Logger.Log("Capture", "★ cc_start_audio: capture_core.dll not found (video still active)");
                    }
                    catch (NativeRestartRequiredException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other exception may mark a required reboot, and it requests the
                        // managed audio fallback.
                        if (this.IsAudioRebootRequired(ex))
                        {
                            this.MarkAudioRebootRequired("native audio start", ex, audioSessionGeneration);
                        }
                        Logger.Error("NativeCore", ex, "cc_start_audio threw (non-fatal — video still active)");
                        nativeAudioNeedsManagedFallback = true;
                    }
                }

                // The monitor generation is read after video and audio have started. It becomes
                // part of the frame-session binding.
                int nativeSourceGeneration =
                    SelvoNor.Interop.CaptureCore.cc_get_monitor_generation();
                NativeStartLease startLease = nativeStartLease.Value;
                // The callback is where the running state is written. It sets the delivery and
                // source generations, the binding, the native flag, Running recovery state, a
                // fresh heartbeat timestamp and Running start state.
                bool publishedNativeStart = await this.TryPublishNativeStartOnUiThreadAsync(
                    startLease,
                    captureSession,
                    () =>
                    {
                        this._nativeDeliveryGeneration = nativeDeliveryGeneration;
                        this._nativeSourceGeneration = nativeSourceGeneration;
                        this._nativeFrameSessionBinding = new NativeFrameSessionBinding(
                            startLease.Generation,
                            nativeSourceGeneration,
                            nativeDeliveryGeneration);
                        Volatile.Write(ref this._isNativeCore, 1);
                        Interlocked.Exchange(
                            ref this._nativeRecoveryState,
                            (int)NativeRecoveryState.Running);
                        this._lastNativeFrameHeartbeatTicks = Stopwatch.GetTimestamp();
                        this._nativeStartInProgress = false;
                        this._nativeStartState = CaptureStartState.Running;
                        Logger.Log(
                            "NativeCore",
                            $"[NativeStart] generation={startLease.Generation} " +
                            $"delivery={nativeDeliveryGeneration} " +
                            $"source={nativeSourceGeneration} publish_captured");
                    }).ConfigureAwait(true);
                // The lease is released whether or not publication was accepted. A rejected
                // publication invalidates delivered frames and throws with the stale prefix, so
                // the stale handler requests a native stop.
                ReleaseNativeStartLease();
                if (!publishedNativeStart)
                {
                    this.InvalidateDeliveredFrameSession();
                    throw new OperationCanceledException(
                        $"native_start_generation_{startLease.Generation}_publish_rejected");
                }

                // cc_start_audio 失敗時は managed fallback を起動して音声を回復させる。
                if (nativeAudioNeedsManagedFallback)
                {
                    Logger.Log("NativeCore", "★ native audio unavailable after video start — requesting managed audio fallback");
                    // The event is raised only after publication, so the managed audio path starts
                    // with native video already running. An exception from a handler is logged and
                    // video stays active.
                    try { this.NativeAudioSilenceDetected?.Invoke(this, EventArgs.Empty); }
                    catch (Exception ex)
                    {
                        Logger.Error("NativeCore", ex, "native audio unavailable fallback notification failed (video remains active)");
                    }
                }
                // The watchdog is scheduled only when native audio actually started with a known
                // endpoint id.
                if (nativeAudioStarted && nativeAudioId is not null)
                {
                    this.ScheduleAudioSilenceWatchdog(nativeAudioId);
                }
            }
            catch (NativeRestartRequiredException ex)
            {
                // Restart-required failures release the lease and invalidate frames, then rethrow
                // with no stop and no fallback.
                ReleaseNativeStartLease();
                this.InvalidateDeliveredFrameSession();
                Logger.Error("NativeCore", ex, $"[NativeStart] bounded transition failed device='{device.Name}'");
                throw;
            }
            catch (OperationCanceledException ex)
                when (ex.Message.Contains("_device_absent", StringComparison.Ordinal))
            {
                // Device-absent cancellations are logged and rethrown. No stop is requested here.
                ReleaseNativeStartLease();
                this.InvalidateDeliveredFrameSession();
                Logger.Log("NativeCore", $"[NativeStart] device absent — attempt abandoned device='{device.Name}'");
                throw;
            }
            catch (OperationCanceledException ex) when (
                ex.Message.StartsWith("native_start_generation_", StringComparison.Ordinal))
            {
                // This handles a stale completion from any source: superseded fence, panel timeout
                // or rejected publication. It asks for a native stop without waiting, then
                // rethrows.
                ReleaseNativeStartLease();
                this.InvalidateDeliveredFrameSession();
                Logger.Log("NativeCore",
                    $"[NativeStart] stale completion suppressed device='{device.Name}' reason='{ex.Message}'");
                this.RequestNativeStopWithoutWaiting(device, "stale_native_start_completion");
                throw;
            }
            catch (DllNotFoundException ex)
            {
                // The native library could not be loaded. No native stop is attempted; the core is
                // marked unavailable and the managed pipeline starts after a session check.
                this.RecordDiagnosticBackendFailure("NativeCore.dll_load", null, ex);
                ReleaseNativeStartLease();
                this.EnsureCaptureSessionCurrent(captureSession, "native_dll_fallback");
                Logger.Log("Capture", $"capture_core.dll not found: {ex.Message} → NativeCore unavailable, fallback to C# pipeline");
                _nativeCoreUnavailable = true;
                await this.StartAsyncInternal(device, width, height, fps,
                    true,
                    false,
                    this._requestedSubtype,
                    true,
                    publicationContext.PublicationOwner,
                    publicationContext.ExpectedDeviceSessionGeneration,
                    publicationContext.ExpectedDeviceSessionKey);
            }
            catch (InvalidOperationException ex)
                when (ex.Message.StartsWith("LAB A/B", StringComparison.Ordinal))
            {
                Logger.Error(
                    "NativeCore",
                    ex,
                    "Strict native A/B failed; fallback intentionally disabled");
                // Strict failures stop native capture, ignoring any stop error, and propagate with
                // no managed fallback.
                try { CaptureCore.cc_stop_capture(); }
                catch { }
                throw;
            }
            catch (TimeoutException ex)
            {
                // Timeouts and the remaining cancellations are logged and rethrown. Neither stops
                // the native graph nor falls back.
                Logger.Error("NativeCore", ex,
                    "Native start deadline exceeded; fallback disabled for this attempt");
                throw;
            }
            catch (OperationCanceledException ex)
            {
                Logger.Error("NativeCore", ex,
                    "Native start cancelled; fallback disabled for this attempt");
                throw;
            }
            catch (Exception ex)
            {
                // A fault from a superseded or disposed start is turned into a cancellation after
                // a native stop is requested without waiting, so it never opens a managed graph.
                if (!this._captureSessionGate.IsCurrent(captureSession) || this.IsDisposed)
                {
                    ReleaseNativeStartLease();
                    this.InvalidateDeliveredFrameSession();
                    Logger.Log("NativeCore",
                        $"[NativeStart] stale fault suppressed device='{device.Name}' " +
                        $"generation={captureSession.Generation} reason='{ex.Message}'");
                    this.RequestNativeStopWithoutWaiting(device, "stale_native_start_fault");
                    throw new OperationCanceledException(
                        $"capture_session_generation_{captureSession.Generation}_fault_rejected", ex);
                }
                this.RecordDiagnosticBackendFailure("NativeCore.start", null, ex);
                Logger.Error("Capture", ex, "NativeCore start failed — cleaning native graph before one-shot C# fallback");
                // The lease is saved before cleanup. Currency is checked after the native stop and
                // again after the stop settles, and the managed pipeline starts only if both
                // checks pass.
                var failedLeaseSnapshot = nativeStartLease;
                await this.StopNativeAfterFailedStartAsync(device, "native_start_exception", failedLeaseSnapshot);
                this.EnsureFailedNativeStartCurrent(
                    failedLeaseSnapshot, captureSession, device, lifecycleGeneration, "native_exception_cleanup");
                ReleaseNativeStartLease();
                await this.EnsureNativeStopSettledBeforeManagedStartAsync(device);
                this.EnsureFailedNativeStartCurrent(
                    failedLeaseSnapshot, captureSession, device, lifecycleGeneration, "native_exception_stop_settled");

                await this.StartAsyncInternal(device, width, height, fps,
                    true,
                    false,
                    this._requestedSubtype,
                    true,
                    publicationContext.PublicationOwner,
                    publicationContext.ExpectedDeviceSessionGeneration,
                    publicationContext.ExpectedDeviceSessionKey);
            }
            finally
            {
                // The local function sets the lease to null, so this final release is a no-op on
                // paths that already released it.
                ReleaseNativeStartLease();
            }
        }
    }
}

/*
 * Starts, stops and reconnects the capture pipeline for a device. A start waits on a shared
 * transition gate and checks that its device-session generation is still current. It then stops
 * any previous backend, admits a new capture session and tries backends in a fixed order, stopping
 * at the first that succeeds: the native core, then MF Source Reader (with or without D3D11), then
 * MediaCapture. A stop invalidates the session and the native-start fence, reports telemetry,
 * stops audio and the active backend, then clears the published state. A reconnect reuses the
 * width, height and fps stored by the last admitted start and runs the start path again, checking
 * the same session generation and key before and after.
 */
using System;
using System.Collections.Concurrent;
using System.Buffers;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using Windows.Graphics.Imaging;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Studio;

namespace SelvoNor.Services
{
    /// <summary>
    /// Production capture service.
    /// 
    /// Architecture:
    ///   1. NativeCore (C++ DLL) — default
    ///   2. MF Source Reader + D3D11 — fallback
    ///   3. MediaCapture — last resort
    /// </summary>
    public sealed partial class CaptureService : IDisposable
    {
        // ═══ START ═══
        private async Task StartAsyncInternal(
            CaptureDevice device, int width, int height, double fps,
            bool skipNativeCore,
            bool isExplicitFourKValidation = false,
            string? requestedPixelFormat = null,
            bool captureStartGateHeld = false,
            CaptureStartPublicationOwner? publicationOwner = null,
            long expectedDeviceSessionGeneration = 0,
            string? expectedDeviceSessionKey = null)
        {
            // Checked before taking the gate so a disposed service does not wait. It is checked
            // again after each await that can outlast disposal.
            if (IsDisposed)
            {
                return;
            }

            // True only when this call acquired the gate itself, so the finally block releases
            // only a gate it owns. Callers that pass captureStartGateHeld=true keep ownership and
            // release it themselves.
            var releaseCaptureStartGate = false;
            // Stays default until admission succeeds. The catch block passes it on as is, so a
            // failure before admission looks up a context for a default session.
            var captureSession = default(CaptureSessionSnapshot);
            if (!captureStartGateHeld)
            {
                // ConfigureAwait(true) resumes on the captured synchronization context. The start
                // path reads and writes service state from that context after each await.
                await _captureStartTransitionGate.WaitAsync().ConfigureAwait(true);
                releaseCaptureStartGate = true;
            }

            try
            {
            // Unowned starts snapshot the current generation and key under the publication lock.
            // These values are only carried into the publication context installed after
            // admission.
            if (publicationOwner is null)
            {
                lock (_deviceSessionPublicationSync)
                {
                    expectedDeviceSessionGeneration = _deviceSessionGeneration;
                    expectedDeviceSessionKey = _deviceSessionKey;
                }
            }

            // The no-op callback makes this a pure currency check. If another selection has taken
            // the owner's generation or key, the start stops here before touching the previous
            // backend.
            if (publicationOwner is not null &&
                !TryPublishOwnedDeviceSession(
                    publicationOwner,
                    expectedDeviceSessionGeneration,
                    expectedDeviceSessionKey,
                    () => { }))
            {
                throw new OperationCanceledException(
                    "capture selection was superseded before service admission");
            }

            // Disposal can happen while waiting on the gate.
            if (IsDisposed)
            {
                return;
            }

            SelvoNor.CoreLogic.ApplicationRestartCoordinator
                .ThrowIfRestartBlocked("capture start");
            ArgumentNullException.ThrowIfNull(device, nameof(device));
            // The string names the phase for the presence check; it is repeated nowhere else in
            // this method.
            EnsureDeviceStillPresentForStart(device, "admission");

            var fpsBeforeClamp = fps;
            // Values outside the safe band for this resolution are pulled in. Only a changed value
            // is logged, so an unclamped request leaves no clamp entry.
            fps = FpsClamp.ClampFpsToSafeBand(width, height, fps);
            if (fps != fpsBeforeClamp)
            {
                Logger.Log("Capture",
                    $"★ FPS clamped {fpsBeforeClamp:F0} → {fps:F0} at CaptureService entry (1080p safe band)");
            }

            Logger.Log("Capture", $"★ StartAsync entry: device={device.Name}, {width}x{height}@{fps}fps, useNative={_useNativeCore}, ncUnavailable={_nativeCoreUnavailable}, skipNC={skipNativeCore}, activeBackend={_activeBackend}, panelPtr=0x{_swapChainPanelPtr:X}");
            TestHarnessExporter.Instance.RecordEvent("configure", new() { ["width"] = width, ["height"] = height, ["fps"] = fps, ["skip_native_core"] = skipNativeCore });

            // Vendor and product IDs from this identity feed every routing policy below, so the
            // three device identifiers decide backend selection before any backend is touched.
            var requestIdentity = CaptureDeviceIdentityPolicy.Resolve(
                device.DevicePath, device.WinRTDeviceId, device.Id);

            string? preferredPixelFormat = requestedPixelFormat;
            // When true, the final MediaCapture fallback is refused further down. A different mode
            // would otherwise be negotiated silently.
            bool forcePreferredNativeMode = CaptureStartupPolicy.RequiresManagedMjpegStartup(
                requestIdentity.VendorId,
                requestIdentity.ProductId,
                width, height, fps,
                preferredPixelFormat);

            // An environment variable can force a backend for A/B runs. Only the value
            // "MEDIACAPTURE" is compared here.
            var forcedBackend = NativeCaptureRequestPolicy.ResolveBackend(
                requestIdentity,
                Environment.GetEnvironmentVariable("PRIRILIA_CAPTURE_BACKEND_AB"));
            // The managed camera pipeline applies only when the policy accepts the device and the
            // enhancement-path setting is off (its default is false). Turning that setting on
            // sends the camera back through the capture-card branches.
            var managedCameraPipeline =
                NativeCaptureRequestPolicy.UseManagedCameraPipeline(
                    requestIdentity,
                    device.IsCaptureCard,
                    device.IsBuiltInBySystem,
                    device.Name) &&
                !AppSettings.Instance.Get(CameraEnhancementPathSettingKey, false);
            // Either source of forceMediaCapture blocks the native path below. Inside the
            // capture-card branch, only the environment override can make it true, because
            // managedCameraPipeline is false there.
            bool forceMediaCapture = forcedBackend == "MEDIACAPTURE" || managedCameraPipeline;

            // Windows can expose the same hardware image through WinRT/MF even
            // when the DirectShow path is absent. Such a row is not eligible for
            // the native path; use the managed bounded backend for this attempt.
            if (device.IsCaptureCard &&
                string.IsNullOrWhiteSpace(device.DevicePath))
            {
                // Only affects this call; the next start evaluates the native path afresh.
                skipNativeCore = true;
                Logger.Log("Capture",
                    $"WinRT/MF-only capture card '{device.Name}' has no DirectShow path; " +
                    "using the managed bounded backend for this attempt");
            }

            // Fully stop previous capture before starting a new one. Even when
            // IsCapturing == false, a native graph or stop worker may remain
            // active; treat that occupied state as a real start gate and require
            // quiescence before building a new backend.
            if (IsCapturing || _activeBackend != CaptureBackend.None || IsNativeStartInProgress)
            {
                // StopAsyncInternal(false) does not wait for native teardown to finish. The
                // native-stop wait further down covers the part that may still be running.
                await StopAsyncInternal(false).ConfigureAwait(true);
            }

            // The stop awaited above can run long enough for disposal to intervene.
            if (IsDisposed)
            {
                return;
            }

            // Checked a second time because stopping the previous graph can take long enough for a
            // newer selection to win.
            if (publicationOwner is not null &&
                !TryPublishOwnedDeviceSession(
                    publicationOwner,
                    expectedDeviceSessionGeneration,
                    expectedDeviceSessionKey,
                    () => { }))
            {
                throw new OperationCanceledException(
                    "capture selection was superseded during previous graph stop");
            }

            _telemetryDeviceClass = TelemetryWireContract.DeviceClass(
                device.IsCaptureCard, device.IsVirtualCamera);
            // Only capture cards open a connect attempt for telemetry. Other devices clear any
            // pending attempt, so no connect failure is later reported for them.
            if (device.IsCaptureCard)
            {
                BeginConnectAttempt();
            }
            else
            {
                ClearConnectAttemptForNonCaptureDevice();
            }

            // Each new start/switch creates a generation boundary. If a native start
            // worker is still blocked in an OS bring-up call after the stop deadline,
            // retire its success before the replacement backend publishes frames/audio.
            var nativeGenerationInvalidation = _nativeStartFence.InvalidateIfInFlight();
            // Invalidated only when a native start is in flight. The stop request uses the
            // previous _currentDevice, because CurrentDevice is not replaced until admission.
            if (nativeGenerationInvalidation.Invalidated)
            {
                Logger.Log(
                    "NativeCore",
                    $"[NativeStart] superseding in-flight generation before device='{device.Name}'");
                // Not awaited; the later wait for the native stop to settle is what orders it
                // before a new native or managed start.
                RequestNativeStopWithoutWaiting(
                    _currentDevice,
                    "superseded_by_new_start");
            }

            // Set only inside the local function. An owned publication can return without running
            // the callback, so both the result and this flag are required.
            var admitted = false;
            // Publishes the device and requested mode, then begins a new session generation and
            // installs it. Later steps compare against this session to detect supersession.
            void TryAdmitDeviceSession()
            {
                CurrentDevice = device;
                _requestedWidth = width;
                _requestedHeight = height;
                _requestedFps = fps;
                captureSession = _captureSessionGate.Begin(GetCaptureSessionIdentity(device));
                InstallCaptureSession(captureSession);
                admitted = true;
            }

            bool admissionPublished;
            if (publicationOwner is null)
            {
                TryAdmitDeviceSession();
                admissionPublished = true;
            }
            else
            {
                admissionPublished = TryPublishOwnedDeviceSession(
                    publicationOwner,
                    expectedDeviceSessionGeneration,
                    expectedDeviceSessionKey,
                    TryAdmitDeviceSession);
            }
            // Either failure means a newer selection owns the device session; it is surfaced as
            // cancellation rather than an error.
            if (!admissionPublished || !admitted)
            {
                throw new OperationCanceledException(
                    "capture selection was superseded before start admission");
            }

            // Records the session with the owner and expected generation/key, so a failure or stop
            // can retire exactly this start's publication.
            InstallCaptureStartPublicationContext(
                new CaptureStartPublicationContext(
                    captureSession,
                    publicationOwner,
                    expectedDeviceSessionGeneration,
                    expectedDeviceSessionKey));
            Logger.Log(
                "Capture",
                $"Capture session admitted generation={captureSession.Generation} " +
                $"identity='{captureSession.DeviceIdentity}'");

            // Native path: CaptureCore renders directly to SwapChainPanel
            if (_useNativeCore && !_nativeCoreUnavailable && !skipNativeCore && !forceMediaCapture)
            {
                // A prior stop that timed out or was superseded may still be
                // inside native capture/audio teardown. Wait for that bounded
                // native stop to settle before granting the fresh native start
                // ownership; otherwise use the managed backend for this attempt.
                if (!await AwaitNativeStopBeforeStartAsync(device).ConfigureAwait(true))
                {
                    // The wait above may have crossed disposal; in that case nothing further is
                    // started.
                    if (IsDisposed)
                    {
                        return;
                    }

                    // Flipping this makes the next condition fail, so this attempt falls through
                    // to the managed backends.
                    skipNativeCore = true;
                }
            }

            // Evaluated again because the previous block may have set skipNativeCore.
            if (_useNativeCore && !_nativeCoreUnavailable && !skipNativeCore && !forceMediaCapture)
            {
                // The subtype can come from the explicit pixel format or from a second environment
                // override.
                var nativeRequestedSubtype = NativeCaptureRequestPolicy.ResolveSubtype(
                    requestIdentity,
                    requestedPixelFormat,
                    Environment.GetEnvironmentVariable("PRIRILIA_CAPTURE_SUBTYPE_AB"));
                // The backend flag is set only through session publication. A rejection means the
                // session was superseded between admission and now.
                if (!TryPublishCaptureStart(
                    captureSession,
                    () => { _useNativeCore = true; }))
                {
                    throw new OperationCanceledException(
                        $"capture_session_generation_{captureSession.Generation}_native_request_publish_rejected");
                }
                // The native start owns the rest of bring-up for this session, so the managed code
                // below is not reached.
                await StartNativeCoreAsync(
                    device, width, height, fps,
                    isExplicitFourKValidation,
                    nativeRequestedSubtype,
                    captureSession);
                return;
            }

            // A managed start must not overlap a native stop still in progress; after the wait,
            // the session is rechecked before anything is bound.
            await EnsureNativeStopSettledBeforeManagedStartAsync(device)
                .ConfigureAwait(true);
            EnsureCaptureSessionCurrent(
                captureSession,
                "managed_native_stop_settled");

            // Records that the native core is not in use for this session, and only while the
            // session is still current.
            if (!TryPublishCaptureStart(captureSession, () => _useNativeCore = false))
            {
                throw new OperationCanceledException(
                    $"capture_session_generation_{captureSession.Generation}_managed_bind_rejected");
            }

            // The log reason follows the same order as the checks that routed here: the skip flag
            // first, then the camera policy, then native unavailability.
            if (skipNativeCore)
            {
                Logger.Log("Capture", "⚠ NativeCore skipped for this attempt — running C# MF recovery path (transient HDMI switch / SwapChainPanel race). Next StartAsync retries NativeCore.");
            }
            else if (managedCameraPipeline)
            {
                Logger.Log("Capture", "Regular camera routed to WinRT MediaCapture; native capture remains reserved for capture cards so a legacy webcam stop cannot block hot-plug.");
            }
            else if (_nativeCoreUnavailable)
            {
                Logger.Log("Capture", "⚠ NativeCore unavailable (DLL load / cc_init persistent failure) — running C# MF fallback. See NativeCoreHealth startup dialog for diagnosis.");
            }
            else
            {
                Logger.Log("Capture", "⚠ UseNativeCore=false — running legacy C# MF pipeline (dev override).");
            }

            // Reset state for new capture session
            _captureCts = new CancellationTokenSource();
            // Per-session flags for first-frame handling and the MF stop request. Leaving them
            // from a previous session would suppress first-frame logging and telemetry.
            _hasReceivedFrame = false;
            _firstFrameTelemetrySent = false;
            _hasLoggedFirstMFFrame = false;
            _mfStopRequested = false;
            _mfStride = 0;

            // ★ GC optimization for capture device stability
            if (System.Runtime.GCSettings.LatencyMode != System.Runtime.GCLatencyMode.SustainedLowLatency)
            {
                // This setting is process-wide, and nothing in this file restores it on stop.
                System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.SustainedLowLatency;
                Logger.Log("Capture", "GC: Set SustainedLowLatency mode for capture");
            }

            // Requested values are published again under the session so that a superseded start
            // cannot overwrite a newer start's mode.
            if (!TryPublishCaptureStart(
                captureSession,
                () => { _requestedWidth = width; _requestedHeight = height; _requestedFps = fps; }))
            {
                throw new OperationCanceledException(
                    $"capture_session_generation_{captureSession.Generation}_request_publish_rejected");
            }

            // Startup diagnostics only; these lines do not change state.
            Logger.Log("Capture", $"═══ Starting capture: {device.Name} ═══");
            Logger.Log("Capture", $"  MFActivateIndex: {device.MFActivateIndex}");
            Logger.Log("Capture", $"  WinRTDeviceId: {device.WinRTDeviceId ?? "(none)"}");
            Logger.Log("Capture", $"  DevicePath: {device.DevicePath ?? "(none)"}");
            Logger.Log("Capture", $"  EnumSource: {device.EnumerationSource}");
            Logger.Log("Capture", $"  IsCaptureCard: {device.IsCaptureCard}");
            Logger.Log("Capture", $"  Requested: {width}x{height} @ {fps}fps");

            // ═══ D3D11 GPU pipeline setup ═══
            // Initialize D3D11 + NV12→BGRA compute shader before MF backend start.
            // If successful, GPU converts NV12 on texture → zero CPU work per frame.
            if (!IsRunningInVM())
            {
                // Cleanup comes first so the result reflects only this session. Inside a VM,
                // neither cleanup nor initialization runs here.
                CleanupD3D11();  // clean state for fresh capture session
                bool d3dOk = InitD3D11ForMF();
                Logger.Log("Capture", $"D3D11 GPU pipeline: {(d3dOk ? "ACTIVE" : "unavailable (CPU fallback)")}");
            }

            // Check camera access
            bool accessGranted = await CheckCameraAccessAsync();
            // The access check is awaited, so the session is confirmed before its result is acted
            // on.
            EnsureCaptureSessionCurrent(captureSession, "camera_access");
            if (!accessGranted)
            {
                // The pending connect attempt is reported before the throw, so telemetry records
                // the cause.
                await ReportConnectFailureIfPendingAsync("camera_access_denied");
                throw new UnauthorizedAccessException(
                    "Camera access denied. Enable 'Allow desktop apps to access your camera' " +
                    "in Settings > Privacy & Security > Camera.");
            }

            // ═══ Managed UHD/4K recovery ═══
            // When NativeCore is skipped for a UHD request, bypass the synchronous
            // MF Source Reader and try MediaCapture directly to keep the switch bounded.
            if (skipNativeCore && width > 1920 && height > 1080)
            {
                // Both dimensions must exceed 1080p. For example, 3840x2160 enters this block, but
                // 2560x1080 does not, because its height is not greater than 1080.
                Logger.Log("Capture", "★ UHD recovery: bypassing synchronous managed MF Source Reader; trying MediaCapture directly to keep the switch bounded");
                var mediaOk = await TryMediaCaptureAsync(
                    device,
                    width,
                    height,
                    fps,
                    preferredPixelFormat,
                    captureSession);
                // Verified before finalizing, so a superseded session cannot publish a
                // MediaCapture backend.
                EnsureCaptureSessionCurrent(captureSession, "uhd_media_capture_start");
                if (mediaOk)
                {
                    // This call finalizes with the requested dimensions; most MF and explicit-4K
                    // paths pass the Current values instead.
                    FinalizeStart(
                        captureSession,
                        width, height, fps,
                        "MediaCapture-UHD-recovery");
                    return;
                }

                // No MF fallback follows a failed UHD recovery; the caller gets an exception to
                // roll back on.
                Logger.Log("Capture", "MediaCapture UHD recovery did not deliver a frame; refusing to enter the blocking MF fallback and letting the caller perform a clean rollback");
                await ReportConnectFailureIfPendingAsync("media_capture_no_frame");
                throw new InvalidOperationException(
                    "UHD MediaCapture recovery did not deliver a frame within the bounded startup window.");
            }

            // Capture cards and other devices outside the camera policy use this branch. Regular
            // cameras routed to MediaCapture take the else branch.
            if (!managedCameraPipeline)
            {
            if (forceMediaCapture)
            {
                // Fallback is disabled here, so either MediaCapture succeeds or the start fails.
                Logger.Log("Capture", "LAB A/B: exact 3188:1000 forcing MediaCapture backend");
                if (await TryMediaCaptureAsync(device, width, height, fps, preferredPixelFormat, captureSession))
                {
                    // CurrentWidth, CurrentHeight and CurrentFps carry the mode the backend
                    // actually negotiated, which can differ from the request.
                    FinalizeStart(captureSession, CurrentWidth, CurrentHeight, CurrentFps, "MediaCapture-LabAB");
                    return;
                }
                // No other backend is tried after this failure.
                throw new InvalidOperationException(
                    "LAB A/B MediaCapture backend failed for exact 3188:1000; fallback is disabled so backend evidence remains unambiguous.");
            }

            // ═══ Explicit 4K capture-card candidates ═══
            // A 4K-only preset tries the managed MediaCapture ExclusiveControl
            // pipeline first, then falls through to the MF recovery path.
            if (isExplicitFourKValidation)
            {
                // Only for explicit 4K validation. A failure here still continues to the MF
                // attempts below.
                Logger.Log("Capture", "── Explicit 4K: trying MediaCapture ExclusiveControl before MF ──");
                if (await TryMediaCaptureAsync(device, width, height, fps, preferredPixelFormat, captureSession))
                {
                    FinalizeStart(captureSession, CurrentWidth, CurrentHeight, CurrentFps, "MediaCapture-Explicit4K");
                    return;
                }

                Logger.Log("Capture", "Explicit 4K MediaCapture failed; trying MF recovery path...");
                // Fixed 300 ms pause between backend attempts. No session check follows this
                // particular delay.
                await Task.Delay(300);
            }

            // ═══ Managed MF recovery and primary fallback ═══
            // GPU pipeline and CPU-fallback MF reader are the same C# MF backend;
            // the only difference is whether D3D11 is alive (set above by
            // InitD3D11ForMF()).
            if (_d3dGpuPipelineActive)
            {
            // Entered only when D3D11 initialization succeeded; the flag stays unchanged by the
            // attempt.
            Logger.Log("Capture", "── Capture card: trying MF + D3D11 GPU pipeline (zero-flicker) ──");
                // forcePreferredNativeMode is passed so the reader can hold to the exact requested
                // native mode.
                bool mfOk = await TryMFSourceReaderAsync(
                    device,
                    width,
                    height,
                    fps,
                    captureSession,
                    preferredPixelFormat,
                    forcePreferredNativeMode);
                // The session is checked before finalizing, so a late success on a superseded
                // session is not published.
                EnsureCaptureSessionCurrent(captureSession, "mf_gpu_start");
                if (mfOk)
                {
                    FinalizeStart(captureSession, CurrentWidth, CurrentHeight, CurrentFps, "MFSourceReader+D3D11");
                    return;
                }
                // After a failed GPU attempt, the CPU block below is skipped because the flag is
                // still true. Control then goes straight to the strict-mode check and
                // MediaCapture.
                Logger.Log("Capture", "MF + D3D11 failed, trying DirectShow fallback...");
                await Task.Delay(300);
                EnsureCaptureSessionCurrent(captureSession, "mf_gpu_fallback_delay");
            }

            // Try MF Source Reader (CPU fallback — same code path minus the GPU pipe)
            if (!_d3dGpuPipelineActive)
            {
                // Runs only when the GPU pipeline is inactive, so each start makes at most one MF
                // Source Reader attempt.
                Logger.Log("Capture", "DirectShow failed, trying MF Source Reader (CPU fallback)...");
                await Task.Delay(300);
                EnsureCaptureSessionCurrent(captureSession, "mf_cpu_fallback_delay");
                bool mfOk = await TryMFSourceReaderAsync(
                    device,
                    width,
                    height,
                    fps,
                    captureSession,
                    preferredPixelFormat,
                    forcePreferredNativeMode);
                // The reader attempt is awaited, so currency is confirmed before FinalizeStart
                // publishes.
                EnsureCaptureSessionCurrent(captureSession, "mf_cpu_start");
                if (mfOk)
                {
                    FinalizeStart(captureSession, CurrentWidth, CurrentHeight, CurrentFps, "MFSourceReader");
                    return;
                }
            }

            // When a strict native mode is required, do not silently fall back to
            // MediaCapture, which would derive a different mode than the one requested.
            if (forcePreferredNativeMode)
            {
                // This is the strict-mode case set up near entry; MediaCapture is skipped so no
                // different mode gets locked.
                Logger.Log("Capture",
                    "Strict native-mode startup failed; refusing the unverified MediaCapture fallback for this device/mode");
                throw new InvalidOperationException(
                    "The required native capture mode could not be locked. " +
                    "Reconnect the capture card and try again.");
            }

            // Capture cards: MediaCapture as last resort after all primary backends.
            Logger.Log("Capture", "All primary backends failed, trying MediaCapture fallback...");
            // The same 300 ms spacing, followed by a session check before the last attempt.
            await Task.Delay(300);
            EnsureCaptureSessionCurrent(captureSession, "media_capture_fallback_delay");
            var result = await TryMediaCaptureAsync(
                device,
                width,
                height,
                fps,
                preferredPixelFormat,
                captureSession);
            EnsureCaptureSessionCurrent(captureSession, "media_capture_fallback_start");
            if (result)
            {
                // Last-resort success finalizes with the requested width, height and fps rather
                // than the negotiated values.
                FinalizeStart(captureSession, width, height, fps, "MediaCapture");
                return;
            }
            }
            else
            {
                // Regular cameras: MediaCapture as the primary method.
                Logger.Log("Capture", "── Regular camera: trying MediaCapture first ──");
                // Regular cameras try MediaCapture once; there is no retry loop.
                var cameraOk = await TryMediaCaptureAsync(
                    device,
                    width,
                    height,
                    fps,
                    preferredPixelFormat,
                    captureSession);
                // Confirms the session after the await, before success or failure is acted on.
                EnsureCaptureSessionCurrent(captureSession, "camera_media_capture_start");
                if (cameraOk)
                {
                    FinalizeStart(captureSession, width, height, fps, "MediaCapture");
                    return;
                }

                // When the policy refuses legacy MF, the connect failure is reported and a
                // camera-specific error is thrown.
                if (!NativeCaptureRequestPolicy.AllowLegacyMfSourceReader(
                        managedCameraPipeline))
                {
                    Logger.Log("Capture",
                        "Regular camera MediaCapture failed; legacy MF fallback refused to preserve capture-card hot-plug reliability.");
                    await ReportConnectFailureIfPendingAsync("media_capture_camera_failed");
                    throw new InvalidOperationException(
                        "The camera could not start through Windows MediaCapture. Close other camera apps or review Camera privacy settings, then retry.");
                }
            }

            // Reached when the capture card's last MediaCapture attempt returns false, or when the
            // camera policy lets control fall through.
            await ReportConnectFailureIfPendingAsync("all_backends_failed");
            throw new InvalidOperationException(
                "All capture methods failed. Please check:\n" +
                "1. Settings > Privacy & Security > Camera > Allow desktop apps to access camera\n" +
                "2. Close other apps that may be using the device (e.g. OBS)\n" +
                "3. Try unplugging and re-plugging the capture card");
            }
            catch
            {
                // Any exception, including supersession cancellation, retires this start's
                // publication context when one is found, then is rethrown unchanged.
                var publicationContext = CaptureStartContext(captureSession);
                if (publicationContext is not null)
                {
                    RetireCaptureStartPublicationContext(publicationContext, "start-failed");
                }
                throw;
            }
            finally
            {
                // The finally block runs on return, throw and cancellation, so the gate is never
                // left held by this call.
                if (releaseCaptureStartGate)
                {
                    _captureStartTransitionGate.Release();
                }
            }
        }

        /// <summary>
        /// The public stop does not wait for native teardown; it may continue in the background
        /// after this task completes.
        /// </summary>
        public Task StopAsync() => StopAsyncInternal(false);

        /// <summary>
        /// A non-null phoneSourceOwnerToPreserve must match the current phone-transition
        /// generation, otherwise the stop is cancelled. A null value increments the generation,
        /// which supersedes any phone source start in progress.
        /// </summary>
        private async Task StopAsyncInternal(bool waitForNativeCompletion, long? phoneSourceOwnerToPreserve = null)
        {
            lock (_phoneSourceTransitionLock)
            {
                if (phoneSourceOwnerToPreserve is { } expectedPhoneSourceGeneration)
                {
                    if (expectedPhoneSourceGeneration !=
                        System.Threading.Interlocked.Read(ref _phoneSourceTransitionGeneration))
                    {
                        throw new OperationCanceledException(
                            "Phone source start was superseded before previous-source teardown.");
                    }
                }
                else
                {
                    System.Threading.Interlocked.Increment(ref _phoneSourceTransitionGeneration);
                }

                // Phone presentation is retired under the same lock as the generation change, so
                // no phone frame is presented after stop admission.
                if (_activeBackend == CaptureBackend.PhoneSource)
                {
                    RetirePhoneNativePresentationLocked("capture-stop-admission");
                }

            }

            // Retiring the publication context and invalidating the session gate makes any
            // in-flight start fail its next currency check.
            RetireCurrentCaptureStartPublicationContext("stop");
            _captureSessionGate.Invalidate();
            InvalidateLatestBitmapCache();

            // Clear only when this capture service owns StudioSession. During a
            // phone handoff the phone source already published a stronger owner;
            // the phone-owner guard above rejects every StopAsync caller except
            // the verified transition that preserved that owner.
            StudioSession.BindManagedPrimary(this, 0);
            // Frames delivered after this point belong to no session.
            InvalidateDeliveredFrameSession();

            // A connect attempt still pending at stop is reported as stopped.
            await ReportConnectFailureIfPendingAsync("connect_stopped");

            // ★ If streaming was active, send session_ended before stop
            bool shouldReportSessionEnded;
            // The flag and elapsed time are read under the telemetry lock. This way session_ended
            // is sent at most once, and only after a frame arrived for a tracked attempt.
            int sessionElapsedMs;
            lock (_connectTelemetryLock)
            {
                shouldReportSessionEnded = _connectAttemptId != null && _hasReceivedFrame && !_sessionEndedTelemetrySent;
                if (shouldReportSessionEnded) _sessionEndedTelemetrySent = true;
                // For example, an attempt started 2.4 s ago gives 2400. An attempt that never
                // started (default timestamp) gives 0.
                sessionElapsedMs = _connectAttemptStartedUtc == default
                    ? 0
                    : (int)(DateTime.UtcNow - _connectAttemptStartedUtc).TotalMilliseconds;
            }
            // Sent without awaiting, so stopping does not wait on telemetry. Math.Max keeps a
            // negative interval from a clock change at zero.
            if (shouldReportSessionEnded)
                _ = TelemetryService.ReportSessionEndedAsync(Math.Max(0, sessionElapsedMs));

            // The fence generation is bumped unconditionally; its result tells whether a native
            // start was in flight at that moment.
            var nativeStartInvalidation = _nativeStartFence.Invalidate();
            bool nativeStartInFlight = nativeStartInvalidation.HadInFlightStart;
            bool nativeStartOperationInFlight = HasNativeStartOperationInFlight;
            bool mediaCaptureStartInFlight =
                System.Threading.Volatile.Read(in _managedMediaCaptureStartInFlight) != 0;
            bool hasLiveMediaCapture =
                System.Threading.Volatile.Read(ref _mediaCapture) is not null;
            // With nothing running or starting, only a possibly live MediaCapture is stopped. The
            // invalidations above have already fenced late callbacks.
            if (ManagedMediaCaptureStopAdmission.CanReturnEarly(
                    IsCapturing,
                    _activeBackend != CaptureBackend.None,
                    nativeStartInFlight,
                    nativeStartOperationInFlight,
                    mediaCaptureStartInFlight,
                    hasLiveMediaCapture))
            {
                // The generation above still invalidates subscriber publication
                // and fences native callbacks, but this path has no HDMI graph,
                // timer, audio session, or backend loop to revoke.
                await StopMediaCaptureAsync(requestProcessRestartOnFailure: true);
                return;
            }

            // Reached only when some backend, start or MediaCapture may still be live.
            Logger.Log("Capture", $"Stopping capture (backend={_activeBackend})...");

            // Wait for an in-flight native start to settle before cleanup; a
            // native start cancelled mid-start may leave partial state.
            if (nativeStartOperationInFlight)
            {
                // A native start that does not quiesce within the deadline escalates to a required
                // native restart rather than tearing down under it.
                if (!await WaitForNativeStartOperationsAsync(
                        NativeStartQuiesceDeadline,
                        "capture_service_stop").ConfigureAwait(false))
                {
                    throw new SelvoNor.CoreLogic.NativeRestartRequiredException(
                        "native start worker did not quiesce during capture stop");
                }
            }

            // The fence must also become idle; the same deadline and escalation apply.
            if ((nativeStartInFlight || nativeStartOperationInFlight) &&
                !await _nativeStartFence.WaitForIdleAsync(NativeStartQuiesceDeadline).ConfigureAwait(false))
            {
                throw new SelvoNor.CoreLogic.NativeRestartRequiredException(
                    "native start transition did not quiesce during capture stop");
            }

            // Managed loops observing this token stop; the source itself is not disposed here.
            _captureCts?.Cancel();

            // Captured before state is reset, because the teardown switch and the BackendChanged
            // decision both depend on it.
            var prevBackend = _activeBackend;
            // Native teardown is started after state publication and observed
            // as a background operation unless the caller waits for it.
            System.Threading.Tasks.Task? nativeStop = null;

            // Stop independently owned UAC audio for any non-native video backend.
            // Native-video backends own their audio lifecycle inside the native stop.
            if (prevBackend != CaptureBackend.NativeCore && _isNativeCaptureCardAudioActive)
            {
                // A failed audio stop is logged and swallowed so the video teardown still runs.
                try
                {
                    CaptureCore.cc_stop_audio();
                    Logger.Log("NativeCore", "Non-native video stop: independent native UAC audio stopped");
                }
                catch (Exception audioStopEx)
                {
                    Logger.Error("NativeCore", audioStopEx, "Independent native UAC audio stop failed");
                }
            }
            // Cleared for every backend; for the native core, audio stops as part of its own
            // native stop.
            _isNativeCaptureCardAudioActive = false;

            // Clear the bound endpoint on every stop so a subsequent native start
            // picks up whichever audio endpoint is present at that moment.
            _currentNativeAudioEndpointId = null;
            // Pending audio recovery for the current audio session and device key is cancelled.
            // The watchdog generation bump lets pending watchdog work see that its generation is
            // stale.
            _currentNativeAudioRequiresProof = false;
            _audioRecoveryGate.CancelInFlight(
                System.Threading.Interlocked.Read(ref _currentNativeAudioSessionGeneration),
                System.Threading.Volatile.Read(ref _currentNativeAudioDeviceKey));
            // Incremented even when no audio was active, so any watchdog work from before this
            // stop is always stale.
            System.Threading.Interlocked.Increment(ref _audioWatchdogGeneration);

            // Await the managed MediaCapture source before clearing backend state.
            await StopMediaCaptureAsync(requestProcessRestartOnFailure: true);

            // Backend teardown.
            switch (prevBackend)
            {
                // The native stop is started but not awaited here; it is awaited only after state
                // has been published.
                case CaptureBackend.NativeCore:
                    nativeStop = StopNativeCoreForDeviceAsync(
                        _currentDevice,
                        "capture_service_stop");
                    break;
                case CaptureBackend.PhoneSource:
                    // MediaCapture has no case here because StopMediaCaptureAsync above already
                    // covered it.
                    await PhoneSourceService.StopAsync();
                    break;
                case CaptureBackend.MFSourceReader:
                    await StopMFSourceReaderAsync();
                    break;
            }

            // Invalidating an in-flight start is quiescence when no backend
            // became active. Its fenced interop call can still be blocked; never
            // construct or replace the graph while exactly one coalesced stop is
            // in progress for the canonical device identity.
            if (nativeStop is null && (nativeStartInFlight || nativeStartOperationInFlight))
            {
                Logger.Log(
                    "NativeCore",
                    $"[NativeStart] stop invalidated in-flight generation={nativeStartInvalidation.Generation} " +
                    $"before backend publication; requesting coalesced native stop");
                // A start invalidated before a backend became active can still sit in a fenced
                // native call. A coalesced stop is requested for the same device so a later start
                // waits for it.
                nativeStop = StopNativeCoreForDeviceAsync(
                    _currentDevice,
                    "capture_service_stop_start_in_flight");
            }

            // The backend is cleared before notifications so subscribers see consistent state.
            _activeBackend = CaptureBackend.None;
            IsCapturing = false;
            MeasuredFps = 0;
            LatencyMs = 0;
            _perfLastFrameTicks = 0;
            _droppedFrameCount = 0;
            CaptureStartedAt = DateTime.MinValue;
            // Publish BackendChanged(None) whenever a backend was active so
            // subscribers can roll back wiring bound to the stopped backend.
            if (prevBackend != CaptureBackend.None)
                PublishBackendChanged(CaptureBackend.None, null);

            // Clean up recording MediaCapture
            _recordingMediaCapture?.Dispose();
            // The recording MediaCapture is disposed and dropped on every stop, whatever backend
            // was active.
            _recordingMediaCapture = null;

            // Published after the backend fields were reset, and before any wait on native
            // teardown.
            PublishStateChanged(false, null);

            // Without waiting, a fault observer is attached so a failing background stop does not
            // go unobserved. The policy call receives whether the caller chose not to wait.
            if (nativeStop is { })
            {
                if (!waitForNativeCompletion)
                    ObserveBackgroundFault(nativeStop);
                await NativeStartAdmissionPolicy.WaitForPreStartTeardownAsync(
                    nativeStop,
                    !waitForNativeCompletion).ConfigureAwait(false);
            }
            // The message distinguishes a finished stop from one whose native teardown is still
            // running.
            Logger.Log("Capture", nativeStop != null && !waitForNativeCompletion
                ? "Capture state stopped; native teardown continues in background"
                : "Capture stopped");
        }

        /// <summary>Reconnect to same device (used by reconnect timer).</summary>
        public Task ReconnectAsync(
            long expectedSessionGeneration = 0,
            string? expectedDeviceKey = null,
            bool bypassCooldown = false)
            => ReconnectAsyncInternal(
                expectedSessionGeneration,
                expectedDeviceKey,
                bypassCooldown,
                null);

        /// <summary>
        /// The owned variant requires a key and an owner, so the start and the post-start checks
        /// run against that owner.
        /// </summary>
        internal Task ReconnectOwnedAsync(
            long expectedSessionGeneration,
            string expectedDeviceKey,
            bool bypassCooldown,
            CaptureStartPublicationOwner publicationOwner)
            => ReconnectAsyncInternal(
                expectedSessionGeneration,
                expectedDeviceKey,
                bypassCooldown,
                publicationOwner);

        /// <summary>
        /// A zero generation means no expectation was given, so the current generation and key are
        /// adopted. The reconnect then only guards against changes made during its own run.
        /// </summary>
        private async Task ReconnectAsyncInternal(
            long expectedSessionGeneration,
            string? expectedDeviceKey,
            bool bypassCooldown,
            CaptureStartPublicationOwner? publicationOwner)
        {
            if (expectedSessionGeneration == 0)
            {
                expectedSessionGeneration = System.Threading.Interlocked.Read(ref _deviceSessionGeneration);
                expectedDeviceKey = System.Threading.Volatile.Read(ref _deviceSessionKey);
            }
            // An owned reconnect fails fast with cancellation if the owner's selection is no
            // longer current.
            if (publicationOwner is not null &&
                !TryPublishOwnedDeviceSession(
                    publicationOwner,
                    expectedSessionGeneration,
                    expectedDeviceKey,
                    () => { }))
            {
                throw new OperationCanceledException(
                    "owned reconnect was superseded before admission");
            }
            // A stale session is dropped quietly rather than restarting a device that was
            // replaced.
            if (!IsCurrentDeviceSession(expectedSessionGeneration, expectedDeviceKey))
            {
                Logger.Log("Capture", "Reconnect discarded before start: stale device session");
                return;
            }

            // Read once so the rest of the reconnect uses a single device even if the field
            // changes.
            var device = _currentDevice;
            if (device == null)
            {
                Logger.Log("Capture", "Reconnect: No current device");
                return;
            }

            // Cooldown check
            var elapsed = (DateTime.UtcNow - _lastReconnectTime).TotalSeconds;
            // A 10-second cooldown applies unless bypassed. For example, a call 4.2 s after the
            // previous reconnect is suppressed, while one 12 s after proceeds.
            if (!bypassCooldown && elapsed < 10)
            {
                Logger.Log("Capture", $"Reconnect suppressed: only {elapsed:F1}s since last");
                return;
            }
            // The timestamp is set before starting, so a failed start still counts toward the
            // cooldown.
            _lastReconnectTime = DateTime.UtcNow;

            Logger.Log("Capture", $"═══ Reconnecting: {device.Name} ═══");

            // Restart with same settings (stored in _requestedWidth/Height/Fps)
            var w = _requestedWidth;
            var h = _requestedHeight;
            var fps = _requestedFps;
            // These are the values stored at the last admission, so fps is already clamped.
            if (publicationOwner is null)
            {
                // Unowned reconnects go through the public start entry.
                await StartAsync(device, w, h, fps);
            }
            else
            {
                // Owned reconnects call the internal start directly so the owner and expected
                // generation/key take part in admission.
                await StartAsyncInternal(
                    device,
                    w,
                    h,
                    fps,
                    skipNativeCore: false,
                    isExplicitFourKValidation: false,
                    requestedPixelFormat: null,
                    captureStartGateHeld: false,
                    publicationOwner: publicationOwner,
                    expectedDeviceSessionGeneration: expectedSessionGeneration,
                    expectedDeviceSessionKey: expectedDeviceKey);
                // Checked again after the start, because the start can finish after a newer
                // selection took over.
                if (!TryPublishOwnedDeviceSession(
                    publicationOwner,
                    expectedSessionGeneration,
                    expectedDeviceKey,
                    () => { }))
                {
                    throw new OperationCanceledException(
                        "owned reconnect was superseded after start");
                }
            }

            // A start that completed for a stale session is only logged here; it is not stopped.
            if (!IsCurrentDeviceSession(expectedSessionGeneration, expectedDeviceKey))
            {
                Logger.Log("Capture", "Reconnect completed for stale session; result ignored");
            }
        }


    }
}

/*
 * Starts, stops and reconnects capture for one device at a time. A start waits on
 * _captureStartTransitionGate unless the caller already holds it, and checks that the device
 * session (generation, key) is still current. It then stops any previous capture and admits a new
 * capture-session generation. After that it either hands off to NativeCore or walks a managed
 * MediaCapture / MF Source Reader fallback chain. A stop invalidates the session and any in-flight
 * native start, waits for native start work to settle, tears down the active backend, and
 * publishes the idle state. A reconnect repeats a start with the last admitted width, height and
 * fps, after staleness and cooldown checks.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Studio;

namespace SelvoNor.Services;

/// <summary>
/// Captures from USB capture device using selected backend.
/// Primary: NativeCore.
/// Fallback: MediaCapture or MF Source Reader.
/// </summary>
public sealed partial class CaptureService : IDisposable
{
    /// <summary>
    /// Many awaits are followed by a disposal, ownership or session-currency check, because another
    /// start or stop can supersede this attempt while it is suspended. When captureStartGateHeld is
    /// true, the caller already owns _captureStartTransitionGate, so this method neither waits on
    /// it nor releases it.
    /// </summary>
    private async Task StartAsyncInternal(
        CaptureDevice device,
        int width,
        int height,
        double fps,
        bool skipNativeCore,
        bool isExplicitFourKValidation = false,
        string requestedPixelFormat = null,
        bool captureStartGateHeld = false,
        CaptureStartPublicationOwner publicationOwner = null,
        long expectedDeviceSessionGeneration = 0,
        string expectedDeviceSessionKey = null)
    {
        // A start on a disposed service does nothing and does not throw.
        if (IsDisposed)
        {
            return;
        }

        // Records whether this call took the gate, so the finally block releases only a gate
        // acquired here.
        var releaseCaptureStartGate = false;
        // Stays default until CommitAdmission runs, so a failure before admission hands the
        // default snapshot to the catch block.
        var captureSession = default(CaptureSessionSnapshot);
        if (!captureStartGateHeld)
        {
            await _captureStartTransitionGate.WaitAsync().ConfigureAwait(true);
            releaseCaptureStartGate = true;
        }
        try
        {
            var admitted = false;
            if (publicationOwner == null)
            {
                // A direct StartAsync call remains a self-owned causal root. Once
                // admitted, every UI/native completion must still present this same
                // (generation,key) pair while this start operation is unwinding.
                lock (_deviceSessionPublicationSync)
                {
                    expectedDeviceSessionGeneration = _deviceSessionGeneration;
                    expectedDeviceSessionKey = _deviceSessionKey;
                }
            }
            // For an owned start, the owner must still present the expected (generation, key). The
            // no-op callback makes this a pure check that commits nothing.
            if (publicationOwner != null &&
                !TryPublishOwnedDeviceSession(
                    publicationOwner,
                    expectedDeviceSessionGeneration,
                    expectedDeviceSessionKey,
                    static () => { }))
            {
                throw new OperationCanceledException(
                    "capture selection was superseded before service admission");
            }
            // This is the first disposal check after waiting on the gate; disposal may have
            // happened while this call was queued.
            if (IsDisposed)
            {
                return;
            }
            // These guards throw before admission, so the catch block only sees the default
            // session snapshot.
            ApplicationRestartCoordinator.ThrowIfRestartBlocked("capture start");
            ArgumentNullException.ThrowIfNull(device, nameof(device));
            EnsureDeviceStillPresentForStart(device, "admission");
        var originalRequestedFps = fps;
        // The clamped value, not the caller's, is logged, recorded, and stored in _requestedFps
        // during admission, so a later reconnect reuses the clamped rate.
        fps = FpsClamp.ClampFpsToSafeBand(width, height, fps);
        if (fps != originalRequestedFps)
        {
            Logger.Log("Capture",
                $"★ FPS clamped {originalRequestedFps:F0} → {fps:F0} at CaptureService entry (1080p safe band)");
        }

        Logger.Log("Capture", $"★ StartAsync entry: device={device.Name}, {width}x{height}@{fps}fps, useNative={_useNativeCore}, ncUnavailable={_nativeCoreUnavailable}, skipNC={skipNativeCore}, activeBackend={_activeBackend}, panelPtr=0x{_swapChainPanelPtr:X}");
        TestHarnessExporter.Instance.RecordEvent("configure", new Dictionary<string, object>
        {
            ["width"] = width,
            ["height"] = height,
            ["fps"] = fps,
            ["skip_native_core"] = skipNativeCore
        });

        // The resolved identity is passed to backend A/B selection, camera-pipeline routing and
        // native subtype resolution below.
        var requestIdentity = CaptureDeviceIdentityPolicy.Resolve(device.DevicePath, device.WinRTDeviceId, device.Id);
        var mediaCaptureSubtype = requestedPixelFormat;

        // Uses the first non-null of DevicePath, WinRTDeviceId and Id. Its vendor and product IDs
        // feed the strict startup policy.
        var deviceProfile = DeviceProfile.From(
            device.DevicePath ?? device.WinRTDeviceId ?? device.Id,
            device.Name);
        // When true, the MF attempts ask for the preferred native mode, and the final MediaCapture
        // fallback is refused further down.
        var forcePreferredNativeMode =
            CaptureStartupPolicy.RequiresManagedMjpegStartup(
                deviceProfile.VendorId,
                deviceProfile.ProductId,
                width,
                height,
                fps,
                mediaCaptureSubtype);

        // An environment variable can override the backend for a given identity. A result of
        // "MEDIACAPTURE" sets forceMediaCapture.
        var ab = NativeCaptureRequestPolicy.ResolveBackend(
            requestIdentity,
            Environment.GetEnvironmentVariable("PRIRILIA_CAPTURE_BACKEND_AB"));
        var managedCameraPipeline = NativeCaptureRequestPolicy.UseManagedCameraPipeline(
            requestIdentity,
            device.IsCaptureCard,
            device.IsBuiltInBySystem,
            device.Name);
        // Either condition keeps this attempt off the native path. Within the managed chain,
        // managedCameraPipeline takes the camera branch, and otherwise the forced MediaCapture
        // branch is used.
        var forceMediaCapture = ab == "MEDIACAPTURE" || managedCameraPipeline;

        // A capture card with no DirectShow path cannot use the native path. The override is local
        // to this attempt only.
        if (device.IsCaptureCard &&
            string.IsNullOrWhiteSpace(device.DevicePath))
        {
            skipNativeCore = true;
            Logger.Log(
                "Capture",
                "WinRT/MF-only capture card '" + device.Name +
                "' has no DirectShow path; using the managed bounded backend for this attempt");
        }

        // If already capturing, stop first
        if (IsCapturing || _activeBackend != CaptureBackend.None ||
            IsNativeStartInProgress)
        {
            // The stop runs before admission because StopAsyncInternal invalidates
            // _captureSessionGate. Stopping after admission would invalidate the new session.
            await StopAsyncInternal(false);
        }
        if (IsDisposed)
        {
            return;
        }
        // The stop awaited, so the owner may have moved on; ownership is checked again before
        // anything is admitted.
        if (publicationOwner != null &&
            !TryPublishOwnedDeviceSession(
                publicationOwner,
                expectedDeviceSessionGeneration,
                expectedDeviceSessionKey,
                static () => { }))
        {
            throw new OperationCanceledException(
                "capture selection was superseded during previous graph stop");
        }

        BeginConnectAttempt();

        // Only invalidates when a native start is running. The non-waiting stop then targets the
        // previous _currentDevice, which CommitAdmission has not yet replaced.
        var nativeStartInvalidation = _nativeStartFence.InvalidateIfInFlight();
        if (nativeStartInvalidation.Invalidated)
        {
            Logger.Log("NativeCore",
                $"[NativeStart] superseding in-flight generation before device='{device.Name}'");
            RequestNativeStopWithoutWaiting(_currentDevice, "superseded_by_new_start");
        }

        // A local function, so that for owned starts it runs inside TryPublishOwnedDeviceSession
        // and is committed only if ownership holds. Example: with
        // _captureSessionGenerationSequence at 7, the new snapshot gets generation 8, and both the
        // audio recovery gate and the session gate are keyed to 8.
        void CommitAdmission()
        {
            _currentDevice = device;
            admitted = true;
            _requestedWidth = width;
            _requestedHeight = height;
            _requestedFps = fps;
            _currentNativeAudioSessionGeneration = 0;
            _currentNativeAudioDeviceKey = null;
            _currentNativeAudioEndpointId = null;
            _currentNativeAudioRequiresProof = false;
            CaptureSessionSequence++;
            captureSession = new CaptureSessionSnapshot(
                ++_captureSessionGenerationSequence,
                device);
            _audioRecoveryGate.BeginSession(
                captureSession.Generation,
                captureSession.DeviceIdentity);
            _captureSessionGate.Admit(
                captureSession.Generation,
                captureSession.DeviceIdentity);
        }
        // A direct start commits unconditionally. For an owned start, a false return, or a true
        // return in which the callback never ran (admitted still false), both count as superseded.
        if (publicationOwner == null)
        {
            CommitAdmission();
        }
        else if (!TryPublishOwnedDeviceSession(
                     publicationOwner,
                     expectedDeviceSessionGeneration,
                     expectedDeviceSessionKey,
                     CommitAdmission) ||
                 !admitted)
        {
            throw new OperationCanceledException(
                "capture selection was superseded before start admission");
        }
        // Installed only after admission, so later completions can be matched to this session and
        // owner. The catch block retires it if the start fails.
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

        // If the previous native stop is not confirmed, the native path is abandoned for this
        // attempt and the managed chain is used instead. Disposal during the wait ends the start
        // quietly.
        if (_useNativeCore && !_nativeCoreUnavailable && !skipNativeCore && !forceMediaCapture)
        {
            if (!await AwaitNativeStopBeforeStartAsync(device))
            {
                if (IsDisposed)
                {
                    return;
                }
                skipNativeCore = true;
            }
        }

        // The same four conditions are evaluated again because skipNativeCore may have just become
        // true.
        if (_useNativeCore && !_nativeCoreUnavailable && !skipNativeCore && !forceMediaCapture)
        {
            // ── NATIVE MODE ──
            var nativeRequestedSubtype = NativeCaptureRequestPolicy.ResolveSubtype(
                requestIdentity,
                mediaCaptureSubtype,
                Environment.GetEnvironmentVariable("PRIRILIA_CAPTURE_SUBTYPE_AB"));
            // Publishing stamps _currentNativeAudioSessionGeneration with this session's
            // generation. A rejected publish means a newer session took over.
            if (!TryPublishCaptureStart(
                    captureSession,
                    () => _currentNativeAudioSessionGeneration = captureSession.Generation))
            {
                throw new OperationCanceledException(
                    $"capture_session_generation_{captureSession.Generation}_native_request_publish_rejected");
            }
            // The native start owns the rest of this attempt; none of the managed code below runs.
            await StartNativeCoreAsync(device, width, height, fps, isExplicitFourKValidation, nativeRequestedSubtype, captureSession);
            return;
        }

        // Wait for any pending native stop to settle before a managed backend
        // binds the device.
        await EnsureNativeStopSettledBeforeManagedStartAsync(device).ConfigureAwait(true);
        // Rechecks the session after the await, because a newer start or stop may have taken over
        // while the native stop settled.
        EnsureCaptureSessionCurrent(captureSession, "managed_native_stop_settled");
        if (!TryPublishCaptureStart(captureSession, () => _currentNativeAudioSessionGeneration = captureSession.Generation))
        {
            throw new OperationCanceledException(
                $"capture_session_generation_{captureSession.Generation}_managed_bind_rejected");
        }

        // ── C# path: MF / MediaCapture ──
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

        // A fresh token source for this attempt; StopAsyncInternal cancels it. The flags below are
        // reset so first-frame telemetry and logging fire once per attempt.
        _captureCts = new CancellationTokenSource();
        _hasReceivedFrame = false;
        _firstFrameTelemetrySent = false;
        _hasLoggedFirstMFFrame = false;
        _mfStopRequested = false;
        _mfStride = 0;
        // The GC latency mode is process-wide and is only written when it differs.
        // StopAsyncInternal does not change it back.
        if (GCSettings.LatencyMode != GCLatencyMode.SustainedLowLatency)
        {
            GCSettings.LatencyMode = GCLatencyMode.SustainedLowLatency;
            Logger.Log("Capture", "GC: Set SustainedLowLatency mode for capture");
        }
        // Publishing again means a rejected session aborts before any backend touches the device.
        if (!TryPublishCaptureStart(
                captureSession,
                () => _currentNativeAudioSessionGeneration = captureSession.Generation))
        {
            throw new OperationCanceledException(
                $"capture_session_generation_{captureSession.Generation}_request_publish_rejected");
        }

        // DETAILED DEVICE LOGGING
        Logger.Log("Capture", "═══ Starting capture: " + device.Name + " ═══");
        Logger.Log("Capture", $"  MFActivateIndex: {device.MFActivateIndex}");
        Logger.Log("Capture", "  WinRTDeviceId: " + (device.WinRTDeviceId ?? "(none)"));
        Logger.Log("Capture", "  DevicePath: " + (device.DevicePath ?? "(none)"));
        Logger.Log("Capture", $"  EnumSource: {device.EnumerationSource}");
        Logger.Log("Capture", $"  IsCaptureCard: {device.IsCaptureCard}");
        Logger.Log("Capture", $"  Requested: {width}x{height} @ {fps}fps");

        // Initialize D3D11 for zero-flicker GPU capture pipeline
        if (!IsRunningInVM())
        {
            // Skipped inside a VM. A D3D11 failure is only logged, and the managed chain continues
            // either way.
            CleanupD3D11();
            var d3dOk = InitD3D11ForMF();
            Logger.Log("Capture", "D3D11 GPU pipeline: " + (d3dOk ? "ACTIVE" : "unavailable (CPU fallback)"));
        }

        // Check camera consent permission first
        var hasAccess = await CheckCameraAccessAsync();
        EnsureCaptureSessionCurrent(captureSession, "camera_access");
        // The pending connect failure is reported before throwing, so telemetry records the denial
        // as the reason.
        if (!hasAccess)
        {
            await ReportConnectFailureIfPendingAsync("camera_access_denied");
            throw new UnauthorizedAccessException(
                "Camera access denied. Enable 'Allow desktop apps to access your camera' in Settings > Privacy & Security > Camera.");
        }

        // UHD recovery: skip the blocking MF Source Reader and try
        // MediaCapture directly, keeping the switch bounded.
        if (skipNativeCore && width > 1920 && height > 1080)
        {
            Logger.Log("Capture", "★ UHD recovery: bypassing synchronous managed MF Source Reader; trying MediaCapture directly to keep the switch bounded");
            if (await TryMediaCaptureAsync(device, width, height, fps, mediaCaptureSubtype, captureSession))
            {
                EnsureCaptureSessionCurrent(captureSession, "uhd_media_capture_start");
                // Unlike the capture-card branches, this finalizes with the requested width,
                // height and fps rather than CurrentWidth, CurrentHeight and CurrentFps.
                FinalizeStart(captureSession, width, height, fps, "MediaCapture-UHD-recovery");
                return;
            }

            Logger.Log(
                "Capture",
                "MediaCapture UHD recovery did not deliver a frame; refusing to enter the blocking MF fallback and letting the caller perform a clean rollback");
            await ReportConnectFailureIfPendingAsync("media_capture_no_frame");
            throw new InvalidOperationException(
                "UHD MediaCapture recovery did not deliver a frame within the bounded startup window.");
        }

        if (!managedCameraPipeline)
        {
            // ── CAPTURE CARD FALLBACK CHAIN: MediaCapture → MF+D3D11 → MF CPU → fail ──

            // Force MediaCapture for the lab A/B identity; no fallback.
            if (forceMediaCapture)
            {
                Logger.Log("Capture", "LAB A/B: exact 3188:1000 forcing MediaCapture backend");
                if (await TryMediaCaptureAsync(device, width, height, fps, mediaCaptureSubtype, captureSession))
                {
                    FinalizeStart(captureSession, CurrentWidth, CurrentHeight, CurrentFps, "MediaCapture-LabAB");
                    return;
                }
                throw new InvalidOperationException(
                    "LAB A/B MediaCapture backend failed for exact 3188:1000; fallback is disabled so backend evidence remains unambiguous.");
            }

            // Explicit 4K tries MediaCapture first, then falls through to the
            // MF paths below.
            if (isExplicitFourKValidation)
            {
                Logger.Log("Capture", "── Explicit 4K: trying MediaCapture ExclusiveControl before MF ──");
                if (await TryMediaCaptureAsync(device, width, height, fps, mediaCaptureSubtype, captureSession))
                {
                    FinalizeStart(captureSession, CurrentWidth, CurrentHeight, CurrentFps, "MediaCapture-Explicit4K");
                    return;
                }

                Logger.Log("Capture", "Explicit 4K MediaCapture failed; trying MF recovery path...");
                await Task.Delay(300);
            }

            // The GPU and CPU MF attempts test the same flag in opposite ways, so at most one MF
            // attempt runs. After a GPU MF failure, control goes straight to the strict check and
            // the MediaCapture fallback.
            if (_d3dGpuPipelineActive)
            {
                Logger.Log("Capture", "── Capture card: trying MF + D3D11 GPU pipeline (zero-flicker) ──");
                var mfOk = await TryMFSourceReaderAsync(device, width, height, fps, captureSession, mediaCaptureSubtype, forcePreferredNativeMode);
                EnsureCaptureSessionCurrent(captureSession, "mf_gpu_start");
                if (mfOk)
                {
                    FinalizeStart(captureSession, CurrentWidth, CurrentHeight, CurrentFps, "MFSourceReader+D3D11");
                    return;
                }
                Logger.Log("Capture", "MF + D3D11 failed, trying DirectShow fallback...");
                await Task.Delay(300);
                EnsureCaptureSessionCurrent(captureSession, "mf_gpu_fallback_delay");
            }

            if (!_d3dGpuPipelineActive)
            {
                Logger.Log("Capture", "DirectShow failed, trying MF Source Reader (CPU fallback)...");
                await Task.Delay(300);
                EnsureCaptureSessionCurrent(captureSession, "mf_cpu_fallback_delay");
                var mfOk = await TryMFSourceReaderAsync(device, width, height, fps, captureSession, mediaCaptureSubtype, forcePreferredNativeMode);
                EnsureCaptureSessionCurrent(captureSession, "mf_cpu_start");
                if (mfOk)
                {
                    FinalizeStart(captureSession, CurrentWidth, CurrentHeight, CurrentFps, "MFSourceReader");
                    return;
                }
            }

            // Strict native-mode startup refuses the MediaCapture fallback for this device and
            // mode, and throws instead.
            if (forcePreferredNativeMode)
            {
                Logger.Log("Capture", "Strict native-mode startup failed; refusing the unverified MediaCapture fallback for this device/mode");
                throw new InvalidOperationException(
                    "The required native capture mode could not be locked. Reconnect the capture card and try again.");
            }

            Logger.Log("Capture", "All primary backends failed, trying MediaCapture fallback...");
            await Task.Delay(300);
            EnsureCaptureSessionCurrent(captureSession, "media_capture_fallback_delay");
            // This is the last capture-card attempt. A false result falls through to the common
            // failure at the end.
            var mediaOk = await TryMediaCaptureAsync(device, width, height, fps, mediaCaptureSubtype, captureSession);
            EnsureCaptureSessionCurrent(captureSession, "media_capture_fallback_start");
            if (mediaOk)
            {
                FinalizeStart(captureSession, width, height, fps, "MediaCapture");
                return;
            }
        }
        else
        {
            // ── REGULAR CAMERA PATH: MediaCapture first ──
            Logger.Log("Capture", "── Regular camera: trying MediaCapture first ──");
            // A camera tries MediaCapture first. When the policy allows the legacy fallback,
            // control still reaches the common failure below; no Source Reader is opened for
            // cameras in this method.
            var mediaOk = await TryMediaCaptureAsync(device, width, height, fps, mediaCaptureSubtype, captureSession);
            EnsureCaptureSessionCurrent(captureSession, "camera_media_capture_start");
            if (mediaOk)
            {
                FinalizeStart(captureSession, width, height, fps, "MediaCapture");
                return;
            }

            // Fail explicitly instead of opening a replacement Source Reader
            // when the legacy MF fallback is not allowed.
            if (!NativeCaptureRequestPolicy.AllowLegacyMfSourceReader(managedCameraPipeline))
            {
                Logger.Log(
                    "Capture",
                    "Regular camera MediaCapture failed; legacy MF fallback refused to preserve capture-card hot-plug reliability.");
                await ReportConnectFailureIfPendingAsync("media_capture_camera_failed");
                throw new InvalidOperationException(
                    "The camera could not start through Windows MediaCapture. Close other camera apps or review Camera privacy settings, then retry.");
            }
        }

        // All backends failed
        await ReportConnectFailureIfPendingAsync("all_backends_failed");
        // This point is reached only when every attempted backend returned false.
        throw new InvalidOperationException("All capture methods failed. Please check:\n1. Settings > Privacy & Security > Camera > Allow desktop apps to access camera\n2. Close other apps that may be using the device (e.g. OBS)\n3. Try unplugging and re-plugging the capture card");
        }
        catch
        {
            // Retires the publication context for this attempt's snapshot, if one exists, then
            // rethrows. A failure before admission passes the default snapshot.
            var captureSessionFailed = CaptureStartContext(captureSession);
            if (captureSessionFailed != null)
            {
                RetireCaptureStartPublicationContext(captureSessionFailed, "start-failed");
            }
            throw;
        }
        finally
        {
            // Releases the gate only if this call acquired it.
            if (releaseCaptureStartGate)
            {
                _captureStartTransitionGate.Release();
            }
        }
    }

    /// <summary>
    /// A public stop does not wait for native teardown, and passes no phone-source ticket, so it
    /// advances the phone-source generation.
    /// </summary>
    public Task StopAsync() => StopAsyncInternal(false);

    /// <summary>
    /// Tears down in a fixed order: session invalidation, telemetry, native-start quiescence,
    /// backend stop, state reset, then optional native wait. With waitForNativeCompletion false,
    /// the native stop keeps running after state is published. phoneSourceOwnerToPreserve is a
    /// generation ticket held by a phone-source start.
    /// </summary>
    private async Task StopAsyncInternal(
        bool waitForNativeCompletion,
        long? phoneSourceOwnerToPreserve = null)
    {
        lock (_phoneSourceTransitionLock)
        {
            // A ticket must match the current generation, or the stop throws. Example: ticket 5
            // against generation 6 means a newer phone-source transition exists.
            if (phoneSourceOwnerToPreserve is { } ownerTicket)
            {
                if (ownerTicket != _phoneSourceTransitionGeneration)
                {
                    throw new OperationCanceledException(
                        "Phone source start was superseded before previous-source teardown.");
                }
            }
            else
            {
                // A stop without a ticket advances the generation, so tickets held by pending
                // phone-source starts no longer match.
                _phoneSourceTransitionGeneration++;
            }
            if (_activeBackend == CaptureBackend.PhoneSource)
            {
                RetirePhoneNativePresentationLocked("capture-stop-admission");
            }
        }

        // The session is invalidated first, so completions from an in-flight start no longer match
        // any current session.
        RetireCurrentCaptureStartPublicationContext("stop");
        _captureSessionGate.Invalidate();
        InvalidateLatestBitmapCache();
        StudioSession.BindManagedPrimary(this, 0);
        InvalidateDeliveredFrameSession();

        await ReportConnectFailureIfPendingAsync("connect_stopped");

        var shouldReportSessionEnd = false;
        var durationMs = 0;
        // Session-end telemetry is sent at most once per attempt, and only after a frame arrived.
        // The duration is 0 when no start time was recorded, and Math.Max turns a negative value
        // into 0.
        lock (_connectTelemetryLock)
        {
            if (_connectAttemptId != null && _hasReceivedFrame && !_sessionEndedTelemetrySent)
            {
                _sessionEndedTelemetrySent = true;
                shouldReportSessionEnd = true;
                durationMs = _connectAttemptStartedUtc == default
                    ? 0
                    : (int)(DateTime.UtcNow - _connectAttemptStartedUtc).TotalMilliseconds;
            }
        }

        if (shouldReportSessionEnd)
        {
            // Not awaited; stop does not wait for telemetry.
            _ = TelemetryService.ReportSessionEndedAsync(Math.Max(0, durationMs));
        }

        // Invalidate any in-flight native start before deciding whether
        // there is anything to tear down.
        var nativeStartInvalidation = _nativeStartFence.Invalidate();
        var nativeStartInFlight = nativeStartInvalidation.HadInFlightStart;
        var nativeStartOperationInFlight = HasNativeStartOperationInFlight;
        var managedMediaCaptureStarting =
            Volatile.Read(ref _managedMediaCaptureStartInFlight) != 0;
        var managedMediaCaptureObject =
            Volatile.Read(ref _mediaCapture) != null;
        // When the policy finds nothing active, only MediaCapture is stopped quietly, and the rest
        // of teardown is skipped.
        if (ManagedMediaCaptureStopAdmission.CanReturnEarly(
                IsCapturing,
                _activeBackend != CaptureBackend.None,
                nativeStartInFlight,
                nativeStartOperationInFlight,
                managedMediaCaptureStarting,
                managedMediaCaptureObject))
        {
            await StopMediaCaptureAsync(quiet: true);
            return;
        }

        Logger.Log("Capture", $"Stopping capture (backend={_activeBackend})...");

        // Waits up to NativeStartQuiesceDeadline. If native start work is still running, the stop
        // throws before touching any backend.
        var nativeStartOperationStillInFlight = nativeStartOperationInFlight;
        if (nativeStartOperationStillInFlight)
        {
            nativeStartOperationStillInFlight =
                !await WaitForNativeStartOperationsAsync(
                    NativeStartQuiesceDeadline,
                    "capture_service_stop")
                    .ConfigureAwait(false);
        }
        if (nativeStartOperationStillInFlight)
        {
            throw new NativeRestartRequiredException(
                "native start worker did not quiesce during capture stop");
        }

        // Then waits for the fence to go idle within the same deadline. Failing that also throws
        // before any backend teardown.
        var nativeStartStillInFlight = nativeStartInFlight || nativeStartOperationInFlight;
        if (nativeStartStillInFlight)
        {
            nativeStartStillInFlight = !await _nativeStartFence
                .WaitForIdleAsync(NativeStartQuiesceDeadline)
                .ConfigureAwait(false);
        }
        if (nativeStartStillInFlight)
        {
            throw new NativeRestartRequiredException(
                "native start transition did not quiesce during capture stop");
        }

        _captureCts?.Cancel();

        // Stop the actual backend that was active, NOT both backends
        var prevBackend = _activeBackend;
        Task nativeStop = null;
        // Native UAC audio can run under a non-native video backend. It is stopped directly here,
        // because no native stop follows for that backend. A failure is logged and does not abort
        // the stop.
        if (prevBackend != CaptureBackend.NativeCore && _isNativeCaptureCardAudioActive)
        {
            try
            {
                CaptureCore.cc_stop_audio();
                Logger.Log("NativeCore",
                    $"Non-native video stop: independent native UAC audio stopped");
            }
            catch (Exception audioCleanupEx)
            {
                Logger.Error("NativeCore", audioCleanupEx,
                    "Independent native UAC audio stop failed");
            }
        }
        // Audio state is cleared whatever the backend. In-flight audio recovery for the current
        // generation and key is cancelled, and the watchdog generation is advanced.
        _isNativeCaptureCardAudioActive = false;
        _currentNativeAudioEndpointId = null;
        _currentNativeAudioRequiresProof = false;
        _audioRecoveryGate.CancelInFlight(
            Interlocked.Read(ref _currentNativeAudioSessionGeneration),
            Volatile.Read(ref _currentNativeAudioDeviceKey));
        Interlocked.Increment(ref _audioWatchdogGeneration);
        // Runs before the switch for every backend, which also covers a MediaCapture backend that
        // has no case of its own.
        await StopMediaCaptureAsync(quiet: true);
        switch (prevBackend)
        {
            case CaptureBackend.NativeCore:
                // The native stop task is held rather than awaited, so the idle state can be
                // published first.
                nativeStop = StopNativeCoreForDeviceAsync(_currentDevice, "capture_service_stop");
                break;
            case CaptureBackend.PhoneSource:
                await PhoneSourceService.StopAsync();
                break;
            case CaptureBackend.MFSourceReader:
                await StopMFSourceReaderAsync();
                break;
        }

        // A native start that was in flight but never published a backend still gets a native
        // stop.
        if (nativeStop == null && (nativeStartInFlight || nativeStartOperationInFlight))
        {
            Logger.Log("NativeCore",
                $"[NativeStart] stop invalidated in-flight generation={nativeStartInvalidation.Generation} " +
                $"before backend publication; requesting coalesced native stop");
            nativeStop = StopNativeCoreForDeviceAsync(_currentDevice, "capture_service_stop_start_in_flight");
        }

        // The backend-changed event fires only when a backend had actually been active.
        _activeBackend = CaptureBackend.None;
        IsCapturing = false;
        MeasuredFps = 0;
        LatencyMs = 0;
        _perfLastFrameTicks = 0;
        _droppedFrameCount = 0;
        CaptureStartedAt = DateTime.MinValue;
        if (prevBackend != CaptureBackend.None)
            PublishBackendChanged(CaptureBackend.None);

        // Dispose recording MC
        _recordingMediaCapture?.Dispose();
        _recordingMediaCapture = null;

        PublishStateChanged(false);

        // Unless the caller asked to wait, native teardown continues in the
        // background once the state has been published.
        if (nativeStop != null)
        {
            // When not waiting, background faults are observed. The teardown helper receives the
            // inverted flag.
            if (!waitForNativeCompletion)
            {
                ObserveBackgroundFault(nativeStop);
            }
            await SelvoNor.CoreLogic.NativeStartAdmissionPolicy
                .WaitForPreStartTeardownAsync(
                    nativeStop,
                    !waitForNativeCompletion)
                .ConfigureAwait(false);
        }

        Logger.Log("Capture",
            nativeStop != null && !waitForNativeCompletion
                ? "Capture state stopped; native teardown continues in background"
                : "Capture stopped");
    }

    /// <summary>
    /// Reconnect to the current device.
    /// </summary>
    public async Task ReconnectAsync(
        long expectedSessionGeneration = 0,
        string expectedDeviceKey = null,
        bool bypassCooldown = false) =>
        await ReconnectAsyncInternal(
            expectedSessionGeneration,
            expectedDeviceKey,
            bypassCooldown,
            publicationOwner: null);

    /// <summary>
    /// Carries an explicit owner and session, so the nested start is checked against that owner
    /// rather than against whatever session is current.
    /// </summary>
    internal Task ReconnectOwnedAsync(
        long expectedSessionGeneration,
        string expectedDeviceKey,
        bool bypassCooldown,
        CaptureStartPublicationOwner publicationOwner) =>
        ReconnectAsyncInternal(
            expectedSessionGeneration,
            expectedDeviceKey,
            bypassCooldown,
            publicationOwner);

    private async Task ReconnectAsyncInternal(
        long expectedSessionGeneration,
        string expectedDeviceKey,
        bool bypassCooldown,
        CaptureStartPublicationOwner publicationOwner)
    {
        // A generation of 0 means "use the current session": generation and key are read from the
        // live fields.
        var session = expectedSessionGeneration == 0
            ? (gen: Interlocked.Read(ref _deviceSessionGeneration),
               key: Volatile.Read(ref _deviceSessionKey))
            : (gen: expectedSessionGeneration, key: expectedDeviceKey);
        if (publicationOwner != null &&
            !TryPublishOwnedDeviceSession(
                publicationOwner,
                session.gen,
                session.key,
                static () => { }))
        {
            throw new OperationCanceledException(
                "owned reconnect was superseded before admission");
        }
        // A stale session ends the reconnect quietly, without starting anything.
        if (!DeviceSessionStillCurrent(session.gen, session.key))
        {
            Logger.Log("Capture", "Reconnect discarded before start: stale device session");
            return;
        }
        var device = _currentDevice;
        if (device == null)
        {
            Logger.Log("Capture", "Reconnect: No current device");
            return;
        }

        // Prevent rapid reconnect spam
        var elapsed = (DateTime.UtcNow - _lastReconnectTime).TotalSeconds;
        // Example: a reconnect 4.2 s after the previous one is suppressed unless bypassCooldown is
        // set. The timestamp is updated before starting, so a failed start still counts toward the
        // cooldown.
        if (!bypassCooldown && elapsed < 10)
        {
            Logger.Log("Capture", $"Reconnect suppressed: only {elapsed:F1}s since last");
            return;
        }
        _lastReconnectTime = DateTime.UtcNow;

        Logger.Log("Capture", "═══ Reconnecting: " + device.Name + " ═══");

        // Reuses the values stored at the last admission, including the fps that was clamped
        // there.
        var width = _requestedWidth;
        var height = _requestedHeight;
        var fps = _requestedFps;
        if (publicationOwner == null)
        {
            await StartAsync(device, width, height, fps);
        }
        else
        {
            // Positionally: native is not skipped, there is no explicit 4K validation, no
            // requested pixel format, and the gate is not held, so the nested start waits on the
            // gate itself.
            await StartAsyncInternal(
                device,
                width,
                height,
                fps,
                false,
                false,
                null,
                false,
                publicationOwner,
                session.gen,
                session.key);
            // Ownership is checked again after the start, because it may have been lost during the
            // start's awaits.
            if (!TryPublishOwnedDeviceSession(
                    publicationOwner,
                    session.gen,
                    session.key,
                    static () => { }))
            {
                throw new OperationCanceledException(
                    "owned reconnect was superseded after start");
            }
        }
        // A session that went stale during the start is only logged; the capture that was started
        // is left running.
        if (!DeviceSessionStillCurrent(session.gen, session.key))
        {
            Logger.Log("Capture", "Reconnect completed for stale session; result ignored");
        }
    }
}

/*
 * Holds the main view model's shutdown teardown and several helpers for it. These cover UI-thread
 * publication of USB device details, expiry of a planned startup request, Studio preset LUT
 * preview and permission checks, and reverting a Studio camera selection that was rejected. Most
 * entry points first read `_disposeStarted` or an ownership token and drop work that is stale or
 * arrives during disposal. `RunShutdownCleanupAsync` detaches handlers and cancels token sources
 * one by one, then awaits the service disposals in a fixed order, collecting failures instead of
 * throwing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Services;

namespace SelvoNor.ViewModels;

/// <summary>
/// Main Window MVVM ViewModel。
/// </summary>
public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    private static async Task<bool> OpenFolderInsideWindowsPackageAsync(string? directory)
    {
        var folder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(directory);
        return await Windows.System.Launcher.LaunchFolderAsync(folder);
    }

    /// <summary>
    /// Returns false without launching unless the URI is absolute and its scheme is http or https
    /// (case-insensitive); the launch runs only after every earlier check passes.
    /// </summary>
    private static async Task<bool> OpenExactHttpsLinkInsideWindowsPackageAsync(Uri? uri)
    {
        return uri is not null
            && uri.IsAbsoluteUri
            && (string.Equals(uri.Scheme, "http", StringComparison.OrdinalIgnoreCase)
                || string.Equals(uri.Scheme, "https", StringComparison.OrdinalIgnoreCase))
            && await Windows.System.Launcher.LaunchUriAsync(uri);
    }

    private void ShowDisconnectedToastDedup(string deviceName)
    {
        // With no dispatcher queue nothing is shown, and the result of `TryEnqueue` is not
        // checked.
        _dispatcherQueue?.TryEnqueue(() =>
        {
            // Runs later on the UI thread, so any exception is logged there; it does not reach the
            // caller.
            try { ShowToast(L10n.L("toast/device_disconnected", deviceName)); }
            catch (Exception ex) { Logger.Error("VM", ex, "ShowDisconnectedToastDedup UI publish"); }
        });
    }

    /// <summary>在 UI 线程发布 USB 设备详情：过期查询被忽略，否则更新展示并上报设备连接。</summary>
    private void PublishUsbDetailsOnUi(CaptureDevice device, CaptureSessionSnapshot session, long selectionIntent, UsbDeviceDetails? usbDetails)
    {
        try
        {
            // Drops the result when disposal has begun or when the device, session generation or
            // selection intent no longer matches the current query, so a slow lookup cannot
            // overwrite a newer selection.
            if (Volatile.Read(ref _disposeStarted) != 0 || !IsCurrentUsbDetailsQueryTarget(device, session, selectionIntent))
            {
                Logger.Log("VM", $"Ignoring stale USB details for '{device.Name}' " + $"session={session.Generation} intent={selectionIntent}");
                PnpTrace.Event("VM", "usb-details.stale", $"name='{device.Name}' session={session.Generation} intent={selectionIntent}");
                return;
            }
            // A null result is still assigned, which clears details shown for an earlier device.
            UsbDeviceDetails = usbDetails;
            ApplySelectedDevicePresentationState(device, usbDetails);
            var profileToast = DeviceProfileLogger.LogProfile(usbDetails, device.Name, CurrentResolution, PixelFormat);
            if (profileToast != null)
                ShowToast(profileToast);
            // When `usbDetails` is null, vendor, product and chip family are all sent as null.
            var vendorId = usbDetails?.VendorId;
            var productId = usbDetails?.ProductId;
            var chipFamily = usbDetails != null
                ? DeviceProfileLogger.IdentifyChipFamily(usbDetails.VendorId, usbDetails.ProductId)
                : null;
            // Values are read into locals before the telemetry call, which starts a task that is
            // never awaited.
            var deviceName = device.Name;
            var resolution = CurrentResolution;
            var pixelFormat = PixelFormat;
            var captureSnapshot = DiagnoseUploader.BuildTelemetryCaptureSnapshot(CaptureService, device);
            // The task is discarded, so a fault after it starts is not caught by the surrounding
            // catch.
            _ = TelemetryService.ReportDeviceConnectedAsync(vendorId, productId, chipFamily, null, deviceName, resolution, null, pixelFormat, null, captureSnapshot);
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "QueryUsbDetailsAsync UI publication");
        }
    }

    /// <summary>关闭时解除所有事件订阅并释放服务；每一步独立捕获异常，返回失败列表。</summary>
    private async Task<List<Exception>?> RunShutdownCleanupAsync(CreationReservation recordingOwner)
    {
        // Created only on the first failure; a null return means every step succeeded.
        List<Exception>? failures = null;
        Task? userDataDispose = null;

        // Wraps each step in its own try, so one throwing unsubscription or stop does not skip the
        // steps after it.
        void TryCleanup(Action action, string component)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "Shutdown cleanup failed: " + component);
                (failures ??= new List<Exception>()).Add(ex);
            }
        }

        // The async counterpart to `TryCleanup`: it records a failure the same way and reports
        // success as a bool.
        async Task<bool> TryCleanupAsync(Func<Task> action, string component)
        {
            try
            {
                await action();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "Shutdown cleanup failed: " + component);
                (failures ??= new List<Exception>()).Add(ex);
                return false;
            }
        }

        // Detaches all event handlers before any service is disposed below.
        TryCleanup(() => _motionSettings.AnimationsEnabledChanged -= OnAnimationsEnabledChanged, "motion settings");
        TryCleanup(() => AccountProfile.PropertyChanged -= OnUserDataProfileChanged, "account profile");
        TryCleanup(() => _userDataCoordinator.StateChanged -= OnUserDataStateChanged, "user data state");
        TryCleanup(() => _entitlementStore.PropertyChanged -= OnEntitlementStoreChanged, "entitlement store");
        TryCleanup(() => _deviceWatcher.DevicesChanged -= OnDevicesChanged, "device watcher");
        TryCleanup(() => _captureService.StateChanged -= OnCaptureStateChanged, "capture state");
        TryCleanup(() => _captureService.FrameReady -= OnCaptureFrameReady, "capture frame ready");
        TryCleanup(() => _captureService.FrameArrived -= OnCaptureFrameArrivedForHighlight, "capture frame highlight");
        TryCleanup(() => _captureService.DeviceError -= OnCaptureDeviceError, "capture device error");
        TryCleanup(() => _captureService.NativeAudioSilenceDetected -= OnNativeAudioSilenceDetected, "native audio silence");
        TryCleanup(() => _captureService.AudioRebootRequiredDetected -= OnAudioRebootRequiredDetected, "audio reboot required");
        TryCleanup(() => _captureService.NativeAudioSourceSilenceDetected -= OnNativeAudioSourceSilenceDetected, "native audio source silence");
        TryCleanup(() => _captureService.MFAudioDataAvailable -= OnMFAudioData, "MF audio data");
        TryCleanup(() => _captureService.PhoneSourceService.StatusChanged -= OnPhoneSourceStatusChanged, "phone source status");
        TryCleanup(() => _recordingService.StateChanged -= OnRecordingStateChanged, "recording state");
        TryCleanup(() => _instantReplay.StateChanged -= OnReplayStateChanged, "replay state");
        TryCleanup(() => _audioService.AudioLevelChanged -= OnAudioLevelChanged, "audio level");
        TryCleanup(() => _audioService.ManagedAudioStalled -= OnManagedAudioStalled, "managed audio stalled");
        TryCleanup(() => _audioService.RenderWarningDetected -= OnRenderWarningDetected, "render warning");
        TryCleanup(() => _audioService.AudioAllZeroDetected -= OnAudioAllZeroDetected, "audio all zero");
        TryCleanup(() => _audioService.AudioCaptured -= OnAudioCaptured, "audio captured");
        TryCleanup(() => _highlightDetection.HighlightDetected -= OnHighlightDetected, "highlight detection");
        TryCleanup(() => _gameTimer.PropertyChanged -= OnGameTimerPropertyChanged, "game timer");
        TryCleanup(() => _accessTokenProvider.AccessTokenChanged -= OnAccessTokenChanged, "access token");
        TryCleanup(() => _signalSleep.SleepStateChanged -= OnSleepStateChanged, "signal sleep");
        TryCleanup(() => _systemMonitor.SmartDegradeTriggered -= OnSmartDegrade, "smart degrade");
        TryCleanup(() => _systemMonitor.FrameStalled -= OnFrameWatchdogStalled, "frame watchdog");
        TryCleanup(() => _statusTimer.Tick -= OnStatusTick, "status timer");
        TryCleanup(() =>
        {
            var sender = WindowsDesktopSenderService.Instance;
            // Clears the shared sender's provider only when it is still this instance's, leaving a
            // provider set by someone else in place.
            if (ReferenceEquals(sender.LinkAccessProvider, _desktopLinkAccessProvider))
                sender.LinkAccessProvider = null;
        }, "desktop link access");
        TryCleanup(() => _fullscreenNudgeTimer?.Stop(), "fullscreen nudge timer");
        TryCleanup(() => _toastDismissTimer?.Stop(), "toast dismiss timer");
        TryCleanup(() => CancelStableCaptureCardPrompt("dispose"), "stable capture card prompt");
        TryCleanup(() => CancelPlannedStartupExpiryFallback("dispose"), "planned startup expiry");
        TryCleanup(() =>
        {
            // Cancels, disposes and then nulls the source, so later code sees null instead of a
            // disposed source.
            _hlExtendCts?.Cancel();
            _hlExtendCts?.Dispose();
            _hlExtendCts = null;
        }, "highlight extend");
        TryCleanup(() =>
        {
            _profileRequestCts?.Cancel();
            _profileRequestCts?.Dispose();
            _profileRequestCts = null;
        }, "profile request");
        // Starts the user-data disposal without awaiting it, so it runs alongside the service
        // disposals below. If the call throws synchronously, `userDataDispose` stays null and the
        // failure is recorded.
        TryCleanup(() => userDataDispose = _userDataCoordinator.DisposeForShutdownAsync(), "user data");

        // Each service is awaited in turn, in this order. The recording reservation is released
        // after recording and replay are disposed, and audio is disposed last.
        await TryCleanupAsync(() => _recordingService.DisposeAsync().AsTask(), "recording service");
        await TryCleanupAsync(() => _instantReplay.DisposeAsync().AsTask(), "instant replay");
        await TryCleanupAsync(() => ReleaseSingleRecordingReservationForShutdownAsync(recordingOwner), "recording reservation");
        await TryCleanupAsync(() => _audioService.DisposeAsync().AsTask(), "audio service");

        // Needs its own try because a fault in the deferred task only surfaces when it is awaited
        // here.
        if (userDataDispose is not null)
        {
            try
            {
                await userDataDispose;
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "Shutdown cleanup failed: user data");
                (failures ??= new List<Exception>()).Add(ex);
            }
        }

        return failures;
    }

    /// <summary>在后台线程解析 .cube LUT 数据。</summary>
    private static Task<CanonicalLutPayload> ParseLutCubeAsync((byte[] Buffer, int Length) source)
    {
        // Parses only the first `Length` bytes of the buffer, on the thread pool.
        return Task.Run(() => LutCubeParser.Parse(source.Buffer.AsSpan(0, source.Length)));
    }

    private static bool IsStudioPresetLook(LutBuiltinLook look, StudioPreset value)
    {
        return look.Id == value.LookId;
    }

    /// <summary>预设所需的调色、构图辅助与曝光监视权限是否都已解锁。</summary>
    private bool CanApplyStudioPresetFeatures(bool standard, GuideTransfer guides, GuideAnalysisSetup analysis)
    {
        // Adjustment access comes from `standard` or the membership feature. Guides must then be
        // Off or composition unlocked. Analysis must use the default scope with neither zebra nor
        // peaking, or exposure monitoring must be unlocked. Example: not standard, Adjustment
        // granted, guides Off, zebra on, exposure locked gives false.
        if (standard || CanUseMembershipFeature(WindowsMembershipFeature.Adjustment))
        {
            // Compares encoded forms, so any configuration that encodes like `Off` counts as off.
            if (guides.Config.Encode() == GuideConfiguration.Off.Encode() || IsCompositionUnlocked)
                return analysis.Scope == default && !analysis.Zebra && !analysis.Peaking || IsExposureMonitorUnlocked;
        }
        return false;
    }

    private LutNativeApplyResult ApplyStudioPresetLutPreview(CanonicalLutPayload? payload, StudioPreset value, ulong softwareSession)
    {
        // A null payload clears the preview; otherwise the preset strength is narrowed to float
        // and applied under the given session.
        return payload == null
            ? _lutPreviewController.Clear(softwareSession)
            : _lutPreviewController.Apply(payload.Bytes, (float)value.Strength, 0f, softwareSession);
    }

    private LutNativeApplyResult RevertStudioPresetLutPreview(bool oldEnabled, CanonicalLutPayload? oldDraft, float oldStrength, ulong softwareSession)
    {
        // Restores the previous LUT only when it was enabled and a draft exists; any other case
        // clears the preview.
        return oldEnabled && oldDraft != null
            ? _lutPreviewController.Apply(oldDraft.Bytes, oldStrength, 0f, softwareSession)
            : _lutPreviewController.Clear(softwareSession);
    }

    private bool IsHardwareClaimConsentCurrent(WindowsHardwareClaimConsent consent)
    {
        // Consent counts only while not disposing, for the same login epoch and for the current
        // account region.
        return Volatile.Read(ref _disposeStarted) == 0
            && _accessTokenProvider.IsCurrentLoginEpoch(consent.Login)
            && AccountEndpoint.Region == consent.Region;
    }

    private static bool IsReceiptGrant(WindowsMembershipGrant source, HardwareClaimReceipt receipt)
    {
        return source.GrantId == receipt.GrantId;
    }

    /// <summary>精确启动请求过期：无新请求时回退到采集卡或常规启动相机选择。</summary>
    private void OnPlannedStartupExpiryElapsed(CancellationTokenSource owner, PlannedCaptureLaunchRequest request)
    {
        // Set inside the try but acted on in the finally, after this timer's owner has been
        // released.
        PlannedCaptureLaunchRequest? rescheduleRequest = null;
        try
        {
            // Ignores a timer that was cancelled or replaced by a newer source, or that fires
            // during disposal; the finally still releases the owner.
            if (owner.IsCancellationRequested
                || Volatile.Read(ref _disposeStarted) != 0
                || !ReferenceEquals(_plannedStartupExpiryCts, owner))
                return;
            // Nothing to fall back from when a launch is active, a device is already selected or a
            // switch is in progress.
            if (_activePlannedCaptureLaunch != null || SelectedVideoDevice != null || _isDeviceSwitching)
                return;

            // A still-pending request re-arms the expiry timer instead of falling back.
            var requested = _plannedCaptureLaunchStore.PeekRequested();
            if (requested != null)
            {
                _plannedStartupRequest = requested;
                rescheduleRequest = requested;
                return;
            }

            _plannedStartupRequest = null;
            // Prefers the first capture card in list order. With none,
            // `StartupCameraSelection.Choose` picks a camera.
            var fallback = VideoDevices.FirstOrDefault(d => d.IsCaptureCard)
                ?? StartupCameraSelection.Choose(VideoDevices);
            if (fallback == null)
            {
                Logger.Log("PlannedLaunch", "expired exact startup request=" + request.RequestId + "; no fallback device visible");
                return;
            }

            if (fallback.IsCaptureCard)
            {
                _lastCaptureCardName = fallback.Name;
                // A null device path is stored as an empty string.
                _lastCaptureCardDevicePath = fallback.DevicePath ?? string.Empty;
            }
            Logger.Log("PlannedLaunch", $"expired exact startup request={request.RequestId}; " + $"restoring normal selection '{fallback.Name}'");
            SetAutomaticallySelectedVideoDevice(fallback);
        }
        finally
        {
            ReleasePlannedStartupExpiryOwner(owner);
            // Skips rescheduling if disposal started while this ran.
            if (rescheduleRequest != null && Volatile.Read(ref _disposeStarted) == 0)
                SchedulePlannedStartupExpiryFallback(rescheduleRequest);
        }
    }

    /// <summary>Studio 拒绝所选相机：还原为当前/上一个非辅助相机，不触发启动。</summary>
    private void RevertRejectedStudioCameraSelection(CaptureDevice rejected)
    {
        // Uses the current capture device, else the previous Studio device, but discards it if it
        // carries an auxiliary identity, leaving null.
        var fallback = _captureService.CurrentDevice ?? _studioPreviousVideoDevice;
        if (fallback != null && Studio.StudioCameraOwnership.HasAuxiliary(StudioCameraIdentities(fallback)))
            fallback = null;

        // Changes the selection only if the rejected device is still selected.
        if (ReferenceEquals(SelectedVideoDevice, rejected))
        {
            bool previousSuppress = _suppressDeviceSelectionStart;
            // Suppresses the start that a selection change would trigger; the previous flag value
            // is restored in the finally, so an outer suppression survives.
            _suppressDeviceSelectionStart = true;
            try
            {
                SelectedVideoDevice = fallback;
            }
            finally
            {
                _suppressDeviceSelectionStart = previousSuppress;
            }
        }

        // The toast appears only for user-driven selection, not during automatic selection.
        if (_automaticVideoSelectionDepth == 0)
            ShowToast(Studio.StudioText.Key("s_6c51b6bb33"));
    }
}

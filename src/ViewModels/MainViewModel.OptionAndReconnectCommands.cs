/*
 * Holds the view model's option and recovery commands: dialog launchers, folder and page openers
 * that show a toast on failure, recording-mode switching, and encoder, replay and highlight
 * setters that write to Settings, raise dependent property changes and call SaveSettings. The
 * manual reconnect flows from ForceReconnect through ForceReconnectForRecovery into
 * ForceReconnectCore. The outer step filters out phone-source ownership, the audio-restart flag
 * and a missing or disconnected device, sending the last case to a throttled RescanDevicesAsync.
 * It then holds _captureTransitionGate while the core stops and restarts capture and escalates to
 * a hard reconnect if frames stall. The core snapshots the device, session generation and device
 * key at entry and rechecks them with ContinueCurrentDeviceOperation after each await, abandoning
 * recovery once the session has moved on.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Windows.Storage.Pickers;
using Windows.Graphics;
using Windows.Media.Capture.Frames;
using Windows.Media;
using Windows.System;
using SelvoNor.Views;
using IOPath = System.IO.Path;

namespace SelvoNor.ViewModels;

/// <summary>
/// Main view model managing all app state: capture, recording, highlights, and UI.
/// </summary>
public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable {
    /// <summary>
    /// Shows the troubleshooting dialog; [RelayCommand] exposes it to bindings as a generated
    /// ShowTroubleshootCommand.
    /// </summary>
    [RelayCommand]
    private async Task ShowTroubleshootAsync() {
        // The null-conditional chain yields null when there is no main window, and a ContentDialog
        // cannot be shown without a XamlRoot, so the command returns without any message.
        var xamlRoot = App.MainWindow?.Content.XamlRoot;
        if (xamlRoot == null) return;
        var dialog = new SelvoNor.Views.TroubleshootDialog {
            XamlRoot = xamlRoot,
        };
        await Helpers.DialogHelper.ShowAsync(dialog);
    }

    /// <summary>
    /// Same null-XamlRoot guard as the troubleshooting command, but the dialog is handed this view
    /// model so it can read highlight state directly.
    /// </summary>
    [RelayCommand]
    private async Task ShowHighlightDetailAsync() {
        var xamlRoot = App.MainWindow?.Content.XamlRoot;
        if (xamlRoot == null) return;
        var dialog = new SelvoNor.Views.HighlightDetailDialog(this) {
            XamlRoot = xamlRoot,
        };
        await Helpers.DialogHelper.ShowAsync(dialog);
    }

    [RelayCommand]
    private void OpenToastFile() {
        // A null or empty path does nothing, with no toast.
        if (string.IsNullOrEmpty(ToastFilePath)) return;
        // GetDirectoryName returns null for a root path, which skips the launch. explorer's
        // /select switch opens the parent folder with the file highlighted, and the quotes keep
        // paths with spaces intact.
        try {
            // Select the recording in its folder
            if (IOPath.GetDirectoryName(ToastFilePath) != null)
                System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{ToastFilePath}\"");
        } catch (Exception ex) {
            // Only the exception's type name is logged, so neither the path nor the message
            // reaches the log.
            Helpers.Logger.Log("VM", $"Open media location failed: {ex.GetType().Name}");
            ShowToast(L10n.L("toast/cannot_open_dir"));
        }
    }

    [RelayCommand]
    private async Task OpenOutputFolderAsync() {
        // A missing output directory is reported instead of created, unlike the GIF maker, which
        // creates its directories before opening.
        var dir = Settings.OutputDirectory;
        if (!Directory.Exists(dir)) {
            ShowToast(L10n.L("error/output_dir_missing"));
            return;
        }
        // ExternalLaunchOutcome.RunAsync wraps the launcher call, and its Succeeded and
        // FailureKind alone decide whether a failure is logged and toasted.
        var outcome = await CoreLogic.ExternalLaunchOutcome.RunAsync(async () =>
            await Launcher.LaunchFolderPathAsync(dir));
        if (!outcome.Succeeded) {
            Helpers.Logger.Log("VM", $"Open recording folder failed: {outcome.FailureKind}");
            ShowToast(L10n.L("toast/cannot_open_dir"));
        }
    }

    /// <summary>
    /// Public, and it returns the outcome as a bool so the updater code that calls it can react.
    /// Failures are logged under the InAppUpdater tag rather than VM.
    /// </summary>
    public async Task<bool> TryOpenUpdatePageAsync(Uri uri) {
        var outcome = await CoreLogic.ExternalLaunchOutcome.RunAsync(async () =>
            await Launcher.LaunchUriAsync(uri));
        if (!outcome.Succeeded) {
            Helpers.Logger.Log("InAppUpdater", $"Update page could not open: {outcome.FailureKind}");
            ShowToast(L10n.L("update/open_page_failed"));
        }
        return outcome.Succeeded;
    }

    /// <summary>
    /// Director mode is checked first, then the Pro gate, and only then the XamlRoot, so a locked
    /// user gets the Pro prompt even when no window is available.
    /// </summary>
    [RelayCommand]
    private async Task ShowGifMakerAsync() {
        if (IsDirectorMode) {
            ShowToast(L10n.L("windows/director/single_view_only"));
            return;
        }
        // GIF creation is a paid feature. The RequirePro gate runs before
        // any dialog is opened.
        if (!RequirePro("pro/gif_locked")) return;
        var xamlRoot = App.MainWindow?.Content.XamlRoot;
        if (xamlRoot == null) { Logger.Log("VM", "ShowGifMaker: XamlRoot is null"); return; }
        try {
            // CreateDirectory does nothing when the folder already exists, so both folders are
            // guaranteed before the dialog lists or writes files.
            Directory.CreateDirectory(Settings.OutputDirectory);
            Directory.CreateDirectory(Settings.GifDirectory);
            // The membership admission is captured once, when the dialog opens. The lambda is not
            // run here; it is the reservation callback the dialog calls later, at creation time.
            var dialog = new GifMakerDialog(
                Settings.OutputDirectory,
                Settings.GifDirectory,
                Settings.ReplayDirectory,
                OrganizeMediaByDate,
                CaptureMembershipAdmission(CoreLogic.WindowsMembershipFeature.Gif),
                async () => {
                    // When GIF creation needs the commercial allowance, an active recording or a
                    // studio session that owns output blocks the reservation with a
                    // CreationReservationException carrying "CREATION_LIMIT_REACHED", thrown to
                    // whichever code in the dialog invokes the callback.
                    if (RequiresCommercialCreationAllowance(CoreLogic.WindowsMembershipFeature.Gif)) {
                        if (IsRecording || Studio.StudioSession.HasOutputOwnership)
                            throw new Entitlement.CreationReservationException("CREATION_LIMIT_REACHED");
                    }
                    // Otherwise a Workstation-kind creation is reserved for the GIF feature and
                    // its result is returned to the dialog.
                    return await ReserveCreationAsync(
                        CoreLogic.WindowsMembershipFeature.Gif,
                        Entitlement.CreationReservationKind.Workstation);
                }) { XamlRoot = xamlRoot };
            await DialogHelper.ShowAsync(dialog);
        } catch (Exception ex) {
            // Any failure while creating folders or building or showing the dialog is logged and
            // sent to Sentry. Sentry's own errors are swallowed so the user still gets the toast
            // with the exception message.
            Logger.Error("VM", ex, "ShowGifMaker failed");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            ShowToast(L10n.L("error/gif_open_failed", ex.Message));
        }
    }

    /// <summary>
    /// Maps a combobox index to a mode: 0 is FullRecording and any other value, such as 1 or 5, is
    /// SilentReplay. The director-mode and studio-output-ownership checks run before any mode
    /// logic.
    /// </summary>
    [RelayCommand]
    private async Task UpdateRecordingModeAsync(int index) {
        if (IsDirectorMode) {
            ShowToast(L10n.L("windows/director/single_view_only"));
            return;
        }
        if (Studio.StudioSession.HasOutputOwnership) {
            ShowToast(Studio.StudioText.Busy);
            return;
        }
        var newMode = index == 0
            ? RecordingMode.FullRecording
            : RecordingMode.SilentReplay;
        // Choosing the current mode returns before the Pro gate, the confirmation and the save.
        // Only a switch into SilentReplay is Pro-gated; switching back to FullRecording is always
        // allowed.
        if (newMode == RecordingMode) return;
        // Pro gate
        if (newMode == RecordingMode.SilentReplay && !RequirePro("pro/mode_locked")) return;
        // Confirm if recording
        if (IsRecording && !SkipModeSwitchConfirm) {
            // Confirmation is asked only while recording and when SkipModeSwitchConfirm is off.
            // With no XamlRoot, no dialog can be shown and the switch goes ahead unconfirmed.
            var xamlRoot = App.MainWindow?.Content.XamlRoot;
            if (xamlRoot != null) {
                var dlg = new ContentDialog {
                    Title = L10n.L("mode_switch/title"),
                    Content = L10n.L("mode_switch/confirm_stop_recording"),
                    PrimaryButtonText = L10n.L("mode_switch/switch"),
                    SecondaryButtonText = L10n.L("common/cancel"),
                    DefaultButton = ContentDialogButton.Secondary,
                    XamlRoot = xamlRoot,
                };
                var result = await DialogHelper.ShowAsync(dlg);
                // Cancel, closing the dialog or any result other than Primary leaves the mode and
                // the recording untouched.
                if (result != ContentDialogResult.Primary) return;
            }
        }
        // Stop any existing recording or replay before switching
        if (IsRecording) await StopRecordingAsync();
        // Instant replay is stopped on every switch, in either direction. RecordingMode is
        // assigned only after both the recording and the replay have stopped.
        await _instantReplay.StopAsync();
        RecordingMode = newMode;
        // If switching to SilentReplay and capture is running, auto-start instant replay
        if (newMode == RecordingMode.SilentReplay && IsCapturing) {
            // Replay is auto-started only when capture is already running; otherwise the mode is
            // saved and nothing starts. The int cast of the mode is what gets persisted under
            // "RecordingMode".
            IsInstantReplayEnabled = true;
            await StartInstantReplayWithLutTransitionAsync();
        }
        // Note: do not auto-start FullRecording on switch — user explicitly presses Record
        AppSettings.Instance.Set("RecordingMode", (int)RecordingMode);
    }

    /// <summary>
    /// Director mode is checked here and again inside UpdateRecordingModeAsync.
    /// </summary>
    [RelayCommand]
    private async Task SwitchRecordingMode() {
        if (IsDirectorMode) {
            ShowToast(L10n.L("windows/director/single_view_only"));
            return;
        }
        // Kept for any remaining menu items
        var newIndex = RecordingMode == RecordingMode.FullRecording ? 1 : 0;
        // FullRecording toggles to index 1 and any other mode to 0. The Pro gate, the confirmation
        // and the stop/restart steps all come from UpdateRecordingModeAsync.
        await UpdateRecordingModeAsync(newIndex);
    }

    /// <summary>
    /// In director mode a studio text is shown instead and no capture state is touched.
    /// </summary>
    [RelayCommand]
    private async Task ForceReconnect() {
        if (IsDirectorMode) {
            ShowToast(Studio.StudioText.Key("s_9bf3d15daf"));
            return;
        }
        // The manual Reconnect button is a recovery control.
        await ForceReconnectForRecovery();
    }

    /// <summary>
    /// Runs the checks in a fixed order: phone-source ownership, then the audio-restart flag, then
    /// a missing or disconnected device. Only after those does it take the transition gate for the
    /// real reconnect.
    /// </summary>
    private async Task ForceReconnectForRecovery() {

        // A running or active phone source, or phone audio ownership, ends recovery here. That
        // helper has already reset the signal-sleep state and logged the skip.
        if (TrySkipPhysicalReconnectForPhoneSourceOwner("ForceReconnect")) return;

        // After Windows hard-stops an audio driver chain, the audio endpoint cannot
        // be re-enumerated until Windows restarts; do not disturb the dead device.
        if (_captureService.AudioRebootRequired) {
            // This returns without resetting the signal-sleep indicator and without a toast.
            Logger.Log("VM", "ForceReconnect skipped — Windows audio requires a system restart");
            return;
        }

        // With no selected device (or the disconnect overlay showing), delegate to
        // RescanDevicesAsync so the rescan path can pick up a replugged device.
        if (SelectedVideoDevice == null || IsDeviceDisconnected) {
            // The reason string feeds the log, the PnpTrace event and the rescan throttle message,
            // so the two cases stay apart in diagnostics.
            var reason = SelectedVideoDevice == null ? "no-selected-device" : "disconnect-overlay-visible";
            // Signal-sleep state is reset before the throttle check, so it is cleared even when
            // the rescan itself is suppressed.
            _signalSleep.ForceReconnect();
            Logger.Log("VM", $"ForceReconnect: {reason} → delegating to RescanDevicesAsync (post-unplug recovery path)");
            Helpers.PnpTrace.Event("VM", "ForceReconnect.delegate-rescan", $"reason={reason}");
            if (!TryAdmitAutomaticRescan(reason)) return;
            await RescanDevicesAsync();
            return;
        }

        // Serialize the stop/setup/start body on _captureTransitionGate so the
        // recovery path cannot interleave with other capture transitions.
        await _captureTransitionGate.WaitAsync();
        // Set inside the gate but acted on after Release, so RescanDevicesAsync never runs while
        // this method still holds _captureTransitionGate.
        bool rescanAfterGate = false;
        try
        {
            // After gate acquisition, recheck state — if anything cleared underneath
            // us, release the gate first and then delegate to RescanDevicesAsync.
            if (SelectedVideoDevice == null || IsDeviceDisconnected)
            {
                rescanAfterGate = true;
            }
            else
            {
                // Runs only while the gate is held; ForceReconnectCore relies on its caller
                // holding the gate.
                await ForceReconnectCore();
            }
        }
        finally
        {
            // Released in finally, so an exception from ForceReconnectCore cannot leave the gate
            // held and block later capture transitions.
            _captureTransitionGate.Release();
        }
        if (rescanAfterGate)
        {
            _signalSleep.ForceReconnect();
            // Also admitted through the same single-flight gate.
            if (!TryAdmitAutomaticRescan("post-gate-no-selection")) return;
            // Reached only when the selection cleared or the disconnect overlay appeared while
            // this call waited for the gate.
            await RescanDevicesAsync();
        }
    }

    /// <summary>
    /// Admits one device-arrival-driven pipeline rebuild per settling window.
    /// Forced recovery of an already-running device after the settling delay
    /// remains possible; only overlapping arrival paths are collapsed.
    /// </summary>
    private bool TryAdmitAutomaticRescan(string reason) {
        // _automaticRescanGate decides from the current UTC time. A refusal is only logged and
        // traced, and the caller skips RescanDevicesAsync.
        if (_automaticRescanGate.TryAcquire(DateTimeOffset.UtcNow)) return true;

        const string logTag = "VM";
        Logger.Log(
            logTag,
            $"Automatic rescan suppressed ({reason}); one attempt is already settling " +
            $"within {_automaticRescanGate.MinimumInterval.TotalMilliseconds:0}ms");
        Helpers.PnpTrace.Event("VM", "rescan.throttled", $"reason={reason}");
        return false;
    }

    /// <summary>Internal: ForceReconnect body. Caller holds _captureTransitionGate.</summary>
    private async Task ForceReconnectCore()
    {
        // These checks repeat the outer ones because conditions may change while a caller waits on
        // the gate.
        if (TrySkipPhysicalReconnectForPhoneSourceOwner("ForceReconnectCore")) return;

        // Every entry path must respect the restart gate.
        if (_captureService.AudioRebootRequired) {
            Logger.Log("VM", "ForceReconnectCore skipped — Windows audio requires a system restart");
            return;
        }

        // After the gate wait, the device may have been cleared by an intervening
        // unplug. Bail rather than restart the capture against a dead handle.
        if (SelectedVideoDevice == null || IsDeviceDisconnected)
        {
            Logger.Log("VM", "ForceReconnectCore skipped — selection disappeared or disconnect overlay is active");
            Helpers.PnpTrace.Event("VM", "ForceReconnectCore.no-selection", "selection-cleared-or-disconnected-while-waiting-for-gate");
            return;
        }

        // A failed studio camera reservation ends recovery silently. Once it succeeds, the outer
        // finally disposes the owner on every later exit, including the restart, rescan and
        // early-return paths.
        if (!TryReserveStudioRawCamera(SelectedVideoDevice, out IDisposable? studioCameraOwner)) return;
        try
        {
        Helpers.PnpTrace.Event("VM", "ForceReconnect.enter",
            $"selected='{SelectedVideoDevice?.Name ?? "(null)"}' " +
            $"isCapturing={_captureService.IsCapturing} " +
            $"overlay={IsDeviceDisconnected} switching4k={IsSwitchingTo4k}");
        // A native/4K transition in flight is recovered by restarting the process.
        var inTransition = IsSwitchingTo4k || _captureService.IsNativeStartInProgress;
        if (inTransition)
        {
            Logger.Log("VM",
                $"ForceReconnect: native/4K transition in flight → process restart");
            Helpers.PnpTrace.Event("VM", "ForceReconnect.restart",
                $"switching4k={IsSwitchingTo4k} nativeStart={_captureService.IsNativeStartInProgress}");
            RequestNativeProcessRestart(
                "force-reconnect-during-native-transition",
                SelectedVideoDevice?.Name);
            return;
        }

        // The signal-sleep reset and the reconnecting toast come before any capture work, so the
        // user sees feedback even if a later checkpoint abandons the attempt.
        _signalSleep.ForceReconnect();
        ShowToast(L10n.L("toast/reconnecting"));
        try
        {
            if (SelectedVideoDevice == null) {
                // Selection cleared: let the rescan path re-discover and re-select the device.
                Logger.Log("VM", "ForceReconnect: no video device selected → delegating to RescanDevicesAsync (post-unplug recovery path)");
                Helpers.PnpTrace.Event("VM", "ForceReconnect.delegate-rescan", "reason=no-selected-device");
                await RescanDevicesAsync();
                return;
            }

            // Device, generation and key are snapshotted once. Each ContinueCurrentDeviceOperation
            // call compares the live session against them under a stage label and returns false
            // when the session has changed.
            var reconnectDevice = SelectedVideoDevice;
            var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
            var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
            if (!ContinueCurrentDeviceOperation(reconnectDevice, sessionGeneration, sessionDeviceKey, "force-reconnect-entry"))
                return;

            // Resolve the device identity so capture cards can be restarted on a
            // safe baseline format.
            var reconnectIdentity = CoreLogic.CaptureDeviceIdentityPolicy.Resolve(
                reconnectDevice.DevicePath,
                reconnectDevice.WinRTDeviceId,
                reconnectDevice.Id);
            // The safe baseline applies only to capture cards that report at least one format.
            // ToArray snapshots the list before capture stops, so the later choice uses the
            // formats as they were at entry.
            var enforceGenericUvcSafeBaseline = reconnectDevice.IsCaptureCard
                && reconnectDevice.SupportedFormats.Count > 0;
            var reconnectFormats = reconnectDevice.SupportedFormats.ToArray();
            // Stage-1: stop and restart capture without recreating the device.
            Helpers.PnpTrace.Event("VM", "ForceReconnect.stage1-stop-start-begin",
                $"name='{SelectedVideoDevice?.Name ?? "(null)"}'");
            // Stage 1 stops capture and then waits 500 ms before restarting, the same delay the
            // baseline log line reports as delayMs=500.
            await StopCaptureAsync();
            if (!ContinueCurrentDeviceOperation(reconnectDevice, sessionGeneration, sessionDeviceKey, "force-reconnect-after-stop"))
                return;
            await Task.Delay(500);
            if (!ContinueCurrentDeviceOperation(reconnectDevice, sessionGeneration, sessionDeviceKey, "force-reconnect-after-release-delay"))
                return;
            if (enforceGenericUvcSafeBaseline)
            {
                var safeBaseline = CoreLogic.GenericUvcBaselinePolicy.SelectForDevice(
                    reconnectFormats,
                    reconnectIdentity);
                // When the policy finds no baseline, the current format and frame rate are kept
                // for the restart.
                if (safeBaseline != null)
                {
                    // The flag is true only while the three properties are assigned, and finally
                    // resets it even if a setter throws.
                    _suppressFormatRestart = true;
                    try
                    {
                        SelectedFormat = safeBaseline;
                        SelectedFps = safeBaseline.MaxFrameRate;
                        // The display string rounds with F0, so a MaxFrameRate of 59.94 shows as
                        // "60 fps" while SelectedFps keeps 59.94.
                        SelectedFpsOption = $"{safeBaseline.MaxFrameRate:F0} fps";
                    }
                    finally
                    {
                        _suppressFormatRestart = false;
                    }
                    Logger.Log(
                        "VM",
                        "GENERIC UVC safe reinit identity=" +
                        $"{reconnectIdentity.VidPid}: released=1 delayMs=500 samePath='" +
                        $"{reconnectDevice.DevicePath ?? reconnectDevice.WinRTDeviceId ?? reconnectDevice.Id}' " +
                        $"baseline={safeBaseline.Width}x{safeBaseline.Height}@" +
                        $"{safeBaseline.MaxFrameRate:F2} subtype={safeBaseline.PixelFormat}; " +
                        "start order=video_then_audio");
                }
            }

            // Capture restarts on the snapshotted device object, not on whatever
            // SelectedVideoDevice holds by now.
            await StartCaptureWithDeviceAsync(reconnectDevice);
            if (!ContinueCurrentDeviceOperation(reconnectDevice, sessionGeneration, sessionDeviceKey, "force-reconnect-after-start"))
                return;
            Helpers.PnpTrace.Event("VM", "ForceReconnect.stage1-done",
                $"isCapturing={_captureService.IsCapturing}");

            // Stage-2: if frames do not flow after stage-1, escalate to a hard
            // reconnect that recreates the device.
            if (_captureService.IsCapturing && SelectedVideoDevice != null)
            {
                // Stage 2 runs only when capture is running and a device is still selected. The
                // check waits up to 2 seconds for at least 5 frame advances; otherwise the success
                // toast follows directly.
                var framesFlowing = await DidVideoFramesFlowAsync(
                    TimeSpan.FromSeconds(2), minAdvances: 5);
                if (!ContinueCurrentDeviceOperation(reconnectDevice, sessionGeneration, sessionDeviceKey, "force-reconnect-after-frame-check"))
                    return;
                if (!framesFlowing)
                {
                    Logger.Log("VM",
                        "★ ForceReconnect stage-2 escalation: stop+start returned but frames stalled → ForceHardReconnectAsync");
                    Helpers.PnpTrace.Event("VM", "ForceReconnect.stage2-escalate",
                        "reason=no-frames-after-stage1");
                    try
                    {
                        // The toast call has its own try so a failing toast cannot prevent the
                        // hard reset below.
                        ShowToast(L10n.L("toast/hard_reset_triggered"));
                    }
                    catch (Exception toastEx)
                    {
                        Logger.Error("VM", toastEx, "ShowToast hard_reset_triggered");
                    }
                    try
                    {
                        // The audio pipeline is torn down before the hard reconnect, which
                        // receives the snapshotted generation and key.
                        await TeardownAudioPipelineAsync();
                        await _captureService.ForceHardReconnectAsync(
                            sessionGeneration,
                            sessionDeviceKey);
                        if (!ContinueCurrentDeviceOperation(reconnectDevice, sessionGeneration, sessionDeviceKey, "force-reconnect-after-hard-reset"))
                            return;
                        // Video went through a full restart, so the audio pipeline
                        // is set up again as well.
                        if (_captureService.IsCapturing && SelectedVideoDevice != null)
                        {
                            // Audio is rebuilt only if video is capturing again; an audio failure
                            // is logged and recovery still counts as successful.
                            try
                            {
                                await SetupCaptureCardAudioPipelineAsync(
                                    reconnectDevice,
                                    "ForceReconnectStage2",
                                    forceManagedAudio: false);
                            }
                            catch (Exception audioEx)
                            {
                                Logger.Error("VM", audioEx, "SetupCaptureCardAudioPipeline after hard reset");
                                // Don't rethrow — video recovered, audio
                                // failure shouldn't downgrade recovery to
                                // failure.
                            }
                        }
                        Helpers.PnpTrace.Event("VM", "ForceReconnect.stage2-done",
                            $"isCapturing={_captureService.IsCapturing}");
                    }
                    catch (CoreLogic.NativeRestartRequiredException ex)
                    {
                        // A native-restart demand during the hard reset requests a process restart
                        // and returns, so the reconnected toast is skipped.
                        Logger.Error("VM", ex, "ForceReconnect stage-2 requires process restart");
                        Helpers.PnpTrace.Event("VM", "ForceReconnect.stage2-restart",
                            $"operation='{ex.Operation}'");
                        RequestNativeProcessRestart(
                            "force-reconnect-hard-reset-native-transition",
                            SelectedVideoDevice?.Name);
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Other hard-reset failures are logged and sent to Sentry, then control
                        // falls through and the reconnected toast is still shown.
                        Logger.Error("VM", ex, "ForceReconnect stage-2 hard reset");
                        Helpers.PnpTrace.Event("VM", "ForceReconnect.stage2-failed",
                            $"ex={ex.GetType().Name}");
                        try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                    }
                }
                else
                {
                    Logger.Log("VM", "ForceReconnect: stage-1 recovered (frames flowing steadily)");
                    Helpers.PnpTrace.Event("VM", "ForceReconnect.stage1-verified", "frames-flowing");
                }
            }
            ShowToast(L10n.L("toast/signal_reconnected"));
        }
        catch (CoreLogic.NativeRestartRequiredException ex)
        {
            // Any stage-1 step that needs a native restart ends here with a restart request and no
            // failure toast.
            Logger.Error("VM", ex, "ForceReconnect requires process restart");
            Helpers.PnpTrace.Event("VM", "ForceReconnect.restart",
                $"operation='{ex.Operation}'");
            RequestNativeProcessRestart(
                "force-reconnect-native-transition",
                SelectedVideoDevice?.Name);
        }
        catch (Exception ex)
        {
            // Every other failure is logged, reported to Sentry (ignoring Sentry's own errors) and
            // shown to the user with the exception message.
            Logger.Error("VM", ex, "ForceReconnect failed");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            ShowToast(L10n.L("toast/reconnect_failed", ex.Message));
        }
        }
        finally
        {
            // Dispose releases the studio camera reservation taken at entry.
            studioCameraOwner?.Dispose();
        }
    }

    /// <summary>
    /// Returns true when any one of the three phone-source signals is set: the phone source service
    /// running, the capture service's phone source active, or the audio service owning phone audio.
    /// Only when all three are off does the physical reconnect continue.
    /// </summary>
    private bool TrySkipPhysicalReconnectForPhoneSourceOwner(string caller, bool clearSleepIndicator = true) {
        if (!_captureService.PhoneSourceService.IsRunning
            && !_captureService.IsPhoneSourceActive
            && !_audioService.IsPhoneSourceOwner)
            return false;

        // The phone source owns the session; clear the signal-lost indicator
        // instead of treating it as a physical card loss.
        if (clearSleepIndicator)
            _signalSleep.ForceReconnect();

        // The status is read once so the log and the trace report the same state and transport.
        var status = PhoneSourceStatus;
        Logger.Log(
            "VM",
            $"{caller}: physical reconnect skipped — PhoneSource owns the session " +
            $"state={status.State} transport={status.Transport}");
        Helpers.PnpTrace.Event(
            "VM",
            "ForceReconnect.phone-source-owner",
            $"caller={caller} state={status.State} transport={status.Transport}");
        return true;
    }

    [RelayCommand]
    private void UpdateCodec(int index) {
        // Index 1 is HEVC and 2 is AV1; every other value, including 0 and negatives, falls back
        // to H264.
        Settings.Codec = index switch {
            1 => VideoCodec.HEVC,
            2 => VideoCodec.AV1,
            _ => VideoCodec.H264,
        };
        // The bitrate display depends on the codec, so it is refreshed before saving.
        OnPropertyChanged(nameof(BitrateDisplay));
        SaveSettings();
    }

    [RelayCommand]
    private void UpdateRateControl(int index) {
        // Out-of-range indexes are clamped before the cast: 5 becomes 2 and -1 becomes 0.
        Settings.RateControl = (VideoRateControl)Math.Clamp(index, 0, 2);
        SaveSettings();
    }

    [RelayCommand]
    private void UpdateMaxRecordingFps(double maxFps) {
        // Any value at or below 0.5 is stored as 0, so 0.4 becomes 0 while 30 stays 30.
        Settings.MaxFps = maxFps > 0.5d ? maxFps : 0d;
        OnPropertyChanged(nameof(BitrateDisplay));
        SaveSettings();
    }

    [RelayCommand]
    private void UpdateAudioBitrate(int kbps) {
        // Only 128, 192, 256 and 320 are kept; any other value, such as 160, is stored as 192.
        Settings.AudioBitrateKbps = kbps is 128 or 192 or 256 or 320 ? kbps : 192;
        SaveSettings();
    }

    [RelayCommand]
    private void UpdateScreenshotFormat(int index) {
        // Index 1 is PNG; every other index is JPEG.
        Settings.ScreenshotFormat = index == 1 ? ScreenshotFileFormat.PNG : ScreenshotFileFormat.JPEG;
        SaveSettings();
    }

    [RelayCommand]
    private void UpdateBitrate(int index) {
        // The index is cast without a range check, unlike the rate-control setter, which clamps.
        Settings.Bitrate = (BitrateLevel)index;
        OnPropertyChanged(nameof(BitrateDisplay));
        SaveSettings();
    }

    [RelayCommand]
    private void UpdateContainer(int index) {
        // Index 0 is MP4; every other index is MOV.
        Settings.Container = index == 0 ? ContainerFormat.MP4 : ContainerFormat.MOV;
        SaveSettings();
    }

    /// <summary>
    /// Bound index for the Recording-tab Resolution combobox.
    /// 0=Original / 1=≤1080p / 2=≤720p, mirrors Settings.ResolutionLimit.
    /// </summary>
    public int RecordingResolutionIndex => Settings.ResolutionLimit;

    /// <summary>
    /// Display string for the Recording-tab Resolution combobox.
    /// </summary>
    public string RecordingResolutionDisplay
        => ResolutionLimiter.LabelForIndex(Settings.ResolutionLimit);

    /// <summary>
    /// Recording-tab Resolution combobox handler.
    /// Indexes match Settings.ResolutionLimit: 0=Original, 1=≤1080p, 2=≤720p.
    /// </summary>
    [RelayCommand]
    private void UpdateRecordingResolution(int index) {
        // Indexes outside 0–2 and an unchanged limit both return before any notification or save.
        if (index < 0 || index > 2) return;
        if (Settings.ResolutionLimit == index) return;
        Settings.ResolutionLimit = index;
        // Keep the instant replay service in step with the recording setting.
        _instantReplay.ResolutionLimit = index;
        // Four bound values derive from the limit, so each one is refreshed before saving.
        OnPropertyChanged(nameof(RecordingResolutionIndex));
        OnPropertyChanged(nameof(RecordingResolutionDisplay));
        OnPropertyChanged(nameof(BitrateDisplay));
        OnPropertyChanged(nameof(EstimatedFileSize));
        Logger.Log("VM",
            $"Recording resolution limit changed → {ResolutionLimiter.LabelForIndex(index)}");
        SaveSettings();
    }


    [RelayCommand]
    private void UpdateHighlightSensitivity(int index) {
        // The index is cast without a range check. Unlike NotifySensitivityChanged, this does not
        // push the highlight configuration to the studio window.
        _highlightDetection.Sensitivity = (HighlightSensitivity)index;
        SaveSettings();
    }

    /// <summary>
    /// Called from UI event handlers that modify highlight settings directly.
    /// </summary>
    public void NotifySensitivityChanged() {
        // The studio window's program highlight configuration is refreshed before the settings are
        // saved.
        Studio.StudioWindow.UpdateProgramHighlightConfiguration(this);
        SaveSettings();
    }

    /// <summary>
    /// Durations outside the three known values display as "30", matching the fallback index of 1
    /// below.
    /// </summary>
    public string ReplayDurationDisplay => _instantReplay.Duration switch {
        ReplayDuration.Seconds15 => "15",
        ReplayDuration.Seconds30 => "30",
        ReplayDuration.Seconds60 => "60",
        _ => "30",
    };

    public int ReplayDurationIndex => _instantReplay.Duration switch {
        ReplayDuration.Seconds15 => 0,
        ReplayDuration.Seconds30 => 1,
        ReplayDuration.Seconds60 => 2,
        _ => 1,
    };

    [RelayCommand]
    private void UpdateReplayDuration(int index) {
        // Index 0 is 15 s and 2 is 60 s; 1 and any other value give 30 s. Both dependent
        // properties are raised afterwards.
        _instantReplay.Duration = index switch {
            0 => ReplayDuration.Seconds15,
            2 => ReplayDuration.Seconds60,
            _ => ReplayDuration.Seconds30,
        };
        OnPropertyChanged(nameof(ReplayDurationIndex));
        OnPropertyChanged(nameof(ReplayDurationDisplay));
        SaveSettings();
    }

    /// <summary>
    /// Maps indexes 0–3 to 30, 60, 120 and 300 seconds; any other index, such as 7, gives 60. There
    /// is no explicit save here.
    /// </summary>
    [RelayCommand]
    private void UpdateCooldown(int index) {
        // HlCooldownSeconds setter already calls SaveSettings.
        HlCooldownSeconds = index switch {
            0 => 30,
            1 => 60,
            2 => 120,
            3 => 300,  // index 3 = 5 min
            _ => 60,
        };
    }
}

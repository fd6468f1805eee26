/*
 * Implements the main view model's user commands: opening the GIF maker, switching between full
 * recording and silent replay, manual capture reconnect, recording and replay settings, exit
 * confirmation, and pairing a video device with an audio device. The reconnect path runs
 * ForceReconnect → ForceReconnectForRecovery → ForceReconnectCore. The same guards (PhoneSource
 * owner, audio restart required, lost selection) are checked again at each level, because state
 * can change while waiting on _captureTransitionGate. The settings commands write to Settings or a
 * service, raise PropertyChanged for the display properties derived from that value, and most then
 * call SaveSettings.
 */
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel
    {
        /// <summary>
        /// Returns early in director mode, without Pro, or when the main window has no XamlRoot.
        /// Otherwise it builds the dialog from the output, GIF and replay directories, the
        /// date-organizing flag, a membership admission captured when the dialog opens, and a
        /// reservation callback. Any exception from creating or showing the dialog is logged, sent
        /// to Sentry and shown as a toast.
        /// </summary>
        [RelayCommand]
        private async Task ShowGifMakerAsync()
        {
            if (IsDirectorMode)
            {
                ShowToast(L10n.L("windows/director/single_view_only"));
                return;
            }
            // When RequirePro reports false for the "pro/gif_locked" key, no directory is created
            // and no dialog is shown.
            if (!RequirePro("pro/gif_locked")) return;

            // A ContentDialog needs a XamlRoot. Without a main window or content there is nothing
            // to attach it to, so the command only logs.
            var xamlRoot = App.MainWindow?.Content.XamlRoot;
            if (xamlRoot == null)
            {
                Logger.Log("VM", "ShowGifMaker: XamlRoot is null");
                return;
            }

            try
            {
                // Lazy-create GIF dir only when user explicitly opens the editor
                Directory.CreateDirectory(Settings.OutputDirectory);
                // Directory.CreateDirectory does nothing when the folder already exists, so
                // reopening the editor is harmless.
                Directory.CreateDirectory(Settings.GifDirectory);
                var dialog = new Views.GifMakerDialog(
                    Settings.OutputDirectory,
                    Settings.GifDirectory,
                    Settings.ReplayDirectory,
                    OrganizeMediaByDate,
                    CaptureMembershipAdmission(WindowsMembershipFeature.Gif),
                    async () =>
                    {
                        // The callback runs whenever the dialog invokes it, so recording and
                        // studio ownership are read at that moment, not when the dialog opened. If
                        // commercial allowance applies and either is active, it throws the
                        // limit-reached reservation exception instead of reserving.
                        if (
                            RequiresCommercialCreationAllowance(WindowsMembershipFeature.Gif)
                            && (IsRecording || StudioSession.HasOutputOwnership)
                        )
                        {
                            throw new CreationReservationException("CREATION_LIMIT_REACHED");
                        }
                        return await ReserveCreationAsync(WindowsMembershipFeature.Gif);
                    });
                // Set before showing, since DialogHelper.ShowAsync needs the dialog attached to
                // the window's tree.
                dialog.XamlRoot = xamlRoot;
                await DialogHelper.ShowAsync(dialog);
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "ShowGifMaker failed");
                // Reporting is wrapped in its own empty catch so a Sentry failure cannot stop the
                // toast below.
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                ShowToast(L10n.L("error/gif_open_failed", ex.Message));
            }
        }

        /// <summary>
        /// Index 0 selects FullRecording and any other index selects SilentReplay. The switch is
        /// refused in director mode and while the studio session owns output. Choosing the current
        /// mode does nothing. Example: index 1 from FullRecording without Pro stops at RequirePro
        /// and the mode stays the same.
        /// </summary>
        [RelayCommand]
        private async Task UpdateRecordingModeAsync(int index)
        {
            if (IsDirectorMode)
            {
                ShowToast(L10n.L("windows/director/single_view_only"));
                return;
            }
            if (StudioSession.HasOutputOwnership)
            {
                ShowToast(StudioText.Busy);
                return;
            }
            var newMode = index == 0 ? RecordingMode.FullRecording : RecordingMode.SilentReplay;
            if (newMode == RecordingMode) return;
            if (newMode == RecordingMode.SilentReplay && !RequirePro("pro/mode_locked"))
                return;

            // If currently recording, confirm stop
            if (IsRecording && !SkipModeSwitchConfirm)
            {
                var xamlRoot = App.MainWindow?.Content.XamlRoot;
                if (xamlRoot != null)
                {
                    var dialog = new ContentDialog
                    {
                        Title = L10n.L("mode_switch/title"),
                        Content = L10n.L("mode_switch/confirm_stop_recording"),
                        PrimaryButtonText = L10n.L("mode_switch/switch"),
                        SecondaryButtonText = L10n.L("common/cancel"),
                        DefaultButton = ContentDialogButton.Secondary,
                        XamlRoot = xamlRoot,
                    };

                    // Any result other than Primary, including closing the dialog, leaves both
                    // mode and recording unchanged. Secondary is the default button, so Enter
                    // cancels.
                    if (await DialogHelper.ShowAsync(dialog) != ContentDialogResult.Primary)
                        return;
                }
            }

            // The recording is stopped before replay is stopped and the mode is changed, so it
            // ends under the mode it was started in.
            if (IsRecording)
                await StopRecordingAsync();

            // Instant replay is stopped on every switch, even into SilentReplay. It is restarted
            // just below only when capture is running.
            await _instantReplay.StopAsync();

            RecordingMode = newMode;

            // Entering SilentReplay while not capturing only sets the mode. Replay is not started
            // here in that case.
            if (newMode == RecordingMode.SilentReplay && IsCapturing)
            {
                IsInstantReplayEnabled = true;
                await StartInstantReplayWithLutTransitionAsync();
            }

            // The enum is persisted as its int value under "RecordingMode".
            AppSettings.Instance.Set("RecordingMode", (int)RecordingMode);
        }

        /// <summary>
        /// Works out the index of the other mode (FullRecording → 1, SilentReplay → 0) and
        /// delegates, so every guard and the stop confirmation in UpdateRecordingModeAsync still
        /// apply.
        /// </summary>
        [RelayCommand]
        private async Task SwitchRecordingMode()
        {
            if (IsDirectorMode)
            {
                ShowToast(L10n.L("windows/director/single_view_only"));
                return;
            }
            var newIndex = RecordingMode == RecordingMode.FullRecording ? 1 : 0;
            await UpdateRecordingModeAsync(newIndex);
        }

        [RelayCommand]
        private async Task ForceReconnect()
        {
            if (IsDirectorMode)
            {
                ShowToast(StudioText.Key("s_9bf3d15daf"));
                return;
            }
            await ForceReconnectForRecovery();
        }

        /// <summary>
        /// Guards run first, from cheapest to broadest. The no-selection and disconnected cases go
        /// straight to a throttled rescan without the gate. Otherwise the gate is taken, the
        /// selection is checked again, and ForceReconnectCore runs. A rescan needed because the
        /// selection vanished while waiting is deferred until after the gate is released.
        /// </summary>
        private async Task ForceReconnectForRecovery()
        {
            // Capture-card Android PhoneSource owns its native lifecycle.
            // A UVC/audio reconnect would reopen the same physical endpoints
            // and make the sleep/replug race visible through PnP callbacks.
            if (TrySkipPhysicalReconnectForPhoneSourceOwner("ForceReconnect"))
            {
                return;
            }

            if (_captureService.AudioRebootRequired)
            {
                // After source.stop's CoCreateInstance(MMDeviceEnumerator) AppHanged mid-call,
                // capture restarts cannot safely open any audio endpoint. Skip them to prevent
                // gen 7+ task-stacking that eventually falsely trips Suspend.
                Logger.Log("VM", "ForceReconnect skipped — Windows audio requires a system restart");
                return;
            }

            // Post-disconnect path: selection was cleared but the camera came back.
            // Without this branch the manual reconnect button silently no-ops and
            // the user is stuck on the disconnect overlay.
            if (SelectedVideoDevice == null || IsDeviceDisconnected)
            {
                // The reason is used only in the log, the trace and the throttle message.
                var reason = SelectedVideoDevice == null ? "no-selected-device" : "disconnect-overlay-visible";
                // Keep any sleep countdown surface correct, but
                // skip the shared post-sleep double scan. It stacks a second
                // full preview/audio recovery onto an explicit reconnect.
                _signalSleep.ForceReconnect();
                Logger.Log("VM", $"ForceReconnect: {reason} → delegating to RescanDevicesAsync (post-unplug recovery path)");
                PnpTrace.Event("VM", "ForceReconnect.delegate-rescan", $"reason={reason}");
                // If another automatic rescan was admitted within the gate's minimum interval,
                // this returns without scanning, after the sleep state was already reset above.
                if (!TryAdmitAutomaticRescan(reason)) return;
                await RescanDevicesAsync();
                return;
            }

            // Only one capture transition runs at a time. Waiting here can outlast a device
            // change, which is why the selection is tested again inside.
            await _captureTransitionGate.WaitAsync();
            bool rescanAfterGate = false;
            try
            {
                if (SelectedVideoDevice == null || IsDeviceDisconnected)
                {
                    // Selection disappeared (or disconnect detected) while
                    // we were waiting for the gate. Skip stage 1 (stop/start)
                    // on a torn-down session and rescan once the gate is released.
                    rescanAfterGate = true;
                }
                else
                {
                    await ForceReconnectCore();
                }
            }
            finally
            {
                // Released in finally, so an exception from ForceReconnectCore cannot leave the
                // gate held. In that case the exception propagates after release and the deferred
                // rescan is skipped.
                _captureTransitionGate.Release();
            }
            if (rescanAfterGate)
            {
                _signalSleep.ForceReconnect();
                if (!TryAdmitAutomaticRescan("post-gate-no-selection")) return;
                await RescanDevicesAsync();
            }
        }
        /// <summary>
        /// Asks _automaticRescanGate with the current UTC time whether a rescan may start. True
        /// lets the caller scan. False logs the gate's MinimumInterval in whole milliseconds and a
        /// throttled trace event for the given reason.
        /// </summary>
        private bool TryAdmitAutomaticRescan(string reason)
        {
            var now = DateTimeOffset.UtcNow;
            if (_automaticRescanGate.TryAcquire(now)) return true;
            const string tag = "VM";
            Logger.Log(tag, $"Automatic rescan suppressed ({reason}); one attempt is already settling " +
                $"within {_automaticRescanGate.MinimumInterval.TotalMilliseconds:0}ms");
            PnpTrace.Event("VM", "rescan.throttled", $"reason={reason}");
            return false;
        }
        /// <summary>
        /// Runs while holding _captureTransitionGate. After repeating the outer guards, it reserves
        /// the studio raw camera and either requests a process restart (native or 4K transition) or
        /// recovers in two stages. Stage 1 stops, waits 500 ms, optionally applies a safe baseline
        /// format, and starts. Stage 2 checks frame flow and escalates to a hard reconnect with the
        /// audio pipeline rebuilt.
        /// </summary>
        private async Task ForceReconnectCore()
        {
            if (TrySkipPhysicalReconnectForPhoneSourceOwner("ForceReconnectCore"))
            {
                return;
            }
            if (_captureService.AudioRebootRequired)
            {
                Logger.Log("VM", "ForceReconnectCore skipped — Windows audio requires a system restart");
                return;
            }
            if (SelectedVideoDevice == null || IsDeviceDisconnected)
            {
                Logger.Log("VM", "ForceReconnectCore skipped — selection disappeared or disconnect overlay is active");
                PnpTrace.Event("VM", "ForceReconnectCore.no-selection",
                    "selection-cleared-or-disconnected-while-waiting-for-gate");
                return;
            }
            // Studio mode now keeps one backend-owned raw camera connection.
            // Manual reconnect must reuse it rather than opening a second full
            // video/audio pipeline merely to check for signal return.
            if (!TryReserveStudioRawCamera(SelectedVideoDevice, out var studioCameraOwner))
            {
                return;
            }
            using var borrowedStudioRawCamera = studioCameraOwner;
            PnpTrace.Event("VM", "ForceReconnect.enter",
                $"selected='{(SelectedVideoDevice?.Name ?? "(null)")}' isCapturing={_captureService.IsCapturing} " +
                $"overlay={IsDeviceDisconnected} switching4k={IsSwitchingTo4k}");

            // Native 4K start/restart 중에는 아래 복구로 진행하지 않고
            // 프로세스 재시작을 요청한다.
            if (IsSwitchingTo4k || _captureService.IsNativeStartInProgress)
            {
                Logger.Log("VM", "ForceReconnect: native/4K transition in flight → process restart");
                PnpTrace.Event("VM", "ForceReconnect.restart",
                    $"switching4k={IsSwitchingTo4k} nativeStart={_captureService.IsNativeStartInProgress}");
                RequestNativeProcessRestart(
                    "force-reconnect-during-native-transition", SelectedVideoDevice?.Name);
                return;
            }

            // SignalGuard should normally remain armed across a physical
            // unplug. A person pressing the explicit Reconnect command is
            // different: this is a user-approved retry, so clear protection,
            // flush any pending sleep, and share the same cold path used by
            // device selection instead of maintaining a second recovery stack.
            _signalSleep.ForceReconnect();
            // Shown before the stop/start so the user sees activity during the 500 ms delay and
            // the frame check.
            ShowToast(L10n.L("toast/reconnecting"));

            try
            {
                if (SelectedVideoDevice == null)
                {
                    Logger.Log("VM", "ForceReconnect: no video device selected → delegating to RescanDevicesAsync (post-unplug recovery path)");
                    PnpTrace.Event("VM", "ForceReconnect.delegate-rescan", "reason=no-selected-device");
                    await RescanDevicesAsync();
                    return;
                }

                // The device, session generation and device key are captured once. After each
                // await, ContinueCurrentDeviceOperation compares them with the current session,
                // and a mismatch ends the reconnect without the success toast.
                var reconnectDevice = SelectedVideoDevice!;
                var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
                var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
                if (!ContinueCurrentDeviceOperation(
                    reconnectDevice,
                    sessionGeneration,
                    sessionDeviceKey,
                    "force-reconnect-entry"))
                {
                    return;
                }
                // The identity comes from DevicePath, WinRTDeviceId and Id. It feeds the baseline
                // format choice and the VID/PID printed in the log.
                var reconnectIdentity = CaptureDeviceIdentityPolicy.Resolve(
                    reconnectDevice.DevicePath,
                    reconnectDevice.WinRTDeviceId,
                    reconnectDevice.Id);
                // The safe baseline applies only to capture cards that report at least one format.
                // The formats are copied to an array before StopCaptureAsync, so the choice uses
                // the list as it was before the stop.
                var enforceGenericUvcSafeBaseline = reconnectDevice.IsCaptureCard
                    && reconnectDevice.SupportedFormats.Count > 0;
                var reconnectFormats = reconnectDevice.SupportedFormats.ToArray();

                // Stage 1 — soft: stop + short release delay + start
                PnpTrace.Event("VM", "ForceReconnect.stage1-stop-start-begin", $"name='{SelectedVideoDevice?.Name ?? "(null)"}'");
                await StopCaptureAsync();
                if (!ContinueCurrentDeviceOperation(
                    reconnectDevice,
                    sessionGeneration,
                    sessionDeviceKey,
                    "force-reconnect-after-stop"))
                {
                    return;
                }
                // Release delay between stop and start, reported as delayMs=500 in the baseline
                // log line.
                await Task.Delay(500);
                if (!ContinueCurrentDeviceOperation(
                    reconnectDevice,
                    sessionGeneration,
                    sessionDeviceKey,
                    "force-reconnect-after-release-delay"))
                {
                    return;
                }
                if (enforceGenericUvcSafeBaseline)
                {
                    var safeFormat = GenericUvcBaselinePolicy.SelectForDevice(
                        reconnectFormats,
                        reconnectIdentity);
                    if (safeFormat != null)
                    {
                        // The flag is raised only around the three assignments and cleared in
                        // finally, so it cannot stay set if a setter throws. The actual start
                        // happens in StartCaptureWithDeviceAsync below.
                        _suppressFormatRestart = true;
                        try
                        {
                            SelectedFormat = safeFormat;
                            SelectedFps = safeFormat.MaxFrameRate;
                            // F0 rounds the rate for the option text, so a MaxFrameRate of 59.94
                            // becomes "60 fps" while SelectedFps keeps 59.94.
                            SelectedFpsOption = $"{safeFormat.MaxFrameRate:F0} fps";
                        }
                        finally
                        {
                            _suppressFormatRestart = false;
                        }
                        Logger.Log("VM",
                            $"GENERIC UVC safe reinit identity={reconnectIdentity.VidPid}: " +
                            $"released=1 delayMs=500 samePath='{reconnectDevice.DevicePath ?? reconnectDevice.WinRTDeviceId ?? reconnectDevice.Id}' " +
                            $"baseline={safeFormat.Width}x{safeFormat.Height}@{safeFormat.MaxFrameRate:F2} " +
                            $"subtype={safeFormat.PixelFormat}; start order=video_then_audio");
                    }
                }
                // Restarts with the captured device, not whatever is selected now, passing null
                // for the two optional arguments.
                await StartCaptureWithDeviceAsync(reconnectDevice, null, null);
                if (!ContinueCurrentDeviceOperation(
                    reconnectDevice,
                    sessionGeneration,
                    sessionDeviceKey,
                    "force-reconnect-after-start"))
                {
                    return;
                }
                PnpTrace.Event("VM", "ForceReconnect.stage1-done", $"isCapturing={_captureService.IsCapturing}");

                // Stage 2 — if frames are not flowing shortly after stage 1,
                // escalate to a hard reset of the capture pipeline.
                if (_captureService.IsCapturing && SelectedVideoDevice != null)
                {
                    // Frames are judged to flow when at least 5 arrive within the 2-second window.
                    // A false result triggers the hard reset.
                    var framesOk = await DidVideoFramesFlowAsync(
                        TimeSpan.FromSeconds(2), minFrames: 5);
                    if (!ContinueCurrentDeviceOperation(
                        reconnectDevice,
                        sessionGeneration,
                        sessionDeviceKey,
                        "force-reconnect-after-frame-check"))
                    {
                        return;
                    }
                    if (!framesOk)
                    {
                        Logger.Log("VM", "★ ForceReconnect stage-2 escalation: stop+start returned but frames stalled → ForceHardReconnectAsync");
                        PnpTrace.Event("VM", "ForceReconnect.stage2-escalate", "reason=no-frames-after-stage1");
                        // The toast is wrapped in a try so a failure to show it cannot stop the
                        // escalation.
                        try { ShowToast(L10n.L("toast/hard_reset_triggered")); } catch (Exception tex) { Logger.Error("VM", tex, "ShowToast hard_reset_triggered"); }
                        try
                        {
                            // Audio is torn down before the hard reconnect. It is rebuilt
                            // afterwards only if capture came back and a device is selected.
                            await TeardownAudioPipelineAsync();
                            // The captured generation and key are passed through, and no
                            // replacement device is given, so the same device is reset.
                            await _captureService.ForceHardReconnectAsync(
                                sessionGeneration,
                                sessionDeviceKey,
                                replacementDevice: null);
                            if (!ContinueCurrentDeviceOperation(
                                reconnectDevice,
                                sessionGeneration,
                                sessionDeviceKey,
                                "force-reconnect-after-hard-reset"))
                            {
                                return;
                            }
                            if (_captureService.IsCapturing && SelectedVideoDevice != null)
                            {
                                try
                                {
                                    // Audio setup errors are only logged, so the stage-2 trace
                                    // event and the success toast still follow.
                                    await SetupCaptureCardAudioPipelineAsync(
                                        reconnectDevice,
                                        "ForceReconnectStage2",
                                        showError: false);
                                }
                                catch (Exception ex) { Logger.Error("VM", ex, "SetupCaptureCardAudioPipeline after hard reset"); }
                            }
                            PnpTrace.Event("VM", "ForceReconnect.stage2-done", $"isCapturing={_captureService.IsCapturing}");
                        }
                        catch (NativeRestartRequiredException ex)
                        {
                            // A hard reset that needs a native restart ends the method after
                            // requesting one, so no success toast is shown.
                            Logger.Error("VM", ex, "ForceReconnect stage-2 requires process restart");
                            PnpTrace.Event("VM", "ForceReconnect.stage2-restart", $"operation='{ex.Operation}'");
                            RequestNativeProcessRestart(
                                "force-reconnect-hard-reset-native-transition",
                                SelectedVideoDevice?.Name);
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Any other hard-reset failure is logged and reported, then execution
                            // falls through to the success toast.
                            Logger.Error("VM", ex, "ForceReconnect stage-2 hard reset");
                            PnpTrace.Event("VM", "ForceReconnect.stage2-failed", $"ex={ex.GetType().Name}");
                            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                        }
                    }
                    else
                    {
                        Logger.Log("VM", "ForceReconnect: stage-1 recovered (frames flowing steadily)");
                        PnpTrace.Event("VM", "ForceReconnect.stage1-verified", "frames-flowing");
                    }
                }

                // Reached after stage 1 is verified, after any stage-2 attempt that did not end in
                // a restart, or when no frame check ran.
                ShowToast(L10n.L("toast/signal_reconnected"));
            }
            catch (NativeRestartRequiredException ex)
            {
                // Catches restart requests thrown by stage 1, for example from StopCaptureAsync or
                // StartCaptureWithDeviceAsync.
                Logger.Error("VM", ex, "ForceReconnect requires process restart");
                PnpTrace.Event("VM", "ForceReconnect.restart", $"operation='{ex.Operation}'");
                RequestNativeProcessRestart(
                    "force-reconnect-native-transition",
                    SelectedVideoDevice?.Name);
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "ForceReconnect failed");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                ShowToast(L10n.L("toast/reconnect_failed", ex.Message));
            }
        }

        /// <summary>
        /// Returns true when any of three owners is active: the PhoneSource service running, an
        /// active capture-side PhoneSource, or audio marked as PhoneSource owner. By default it
        /// also clears the sleep indicator, then logs the PhoneSource state and transport. False
        /// means a physical reconnect may proceed.
        /// </summary>
        private bool TrySkipPhysicalReconnectForPhoneSourceOwner(
            string caller,
            bool clearSleepIndicator = true)
        {
            if (!_captureService.PhoneSourceService.IsRunning &&
                !_captureService.IsPhoneSourceActive &&
                !_audioService.IsPhoneSourceOwner)
            {
                return false;
            }

            if (clearSleepIndicator)
            {
                // PhoneSource has its own retry/native lifecycle,
                // so only the sleep indicator is cleared here.
                _signalSleep.ForceReconnect();
            }

            var phoneSource = PhoneSourceStatus;
            Logger.Log("VM",
                $"{caller}: physical reconnect skipped — PhoneSource owns the session " +
                $"state={phoneSource.State} transport={phoneSource.Transport}");
            PnpTrace.Event("VM", "ForceReconnect.phone-source-owner",
                $"caller={caller} state={phoneSource.State} transport={phoneSource.Transport}");
            return true;
        }

        [RelayCommand]
        private void UpdateCodec(int index)
        {
            // Index 0 is H264 and any other index is HEVC. BitrateDisplay is raised so views
            // re-read it after the codec change.
            Settings.Codec = index == 0 ? VideoCodec.H264 : VideoCodec.HEVC;
            OnPropertyChanged(nameof(BitrateDisplay));
            SaveSettings();
        }

        [RelayCommand]
        private void UpdateBitrate(int index)
        {
            // The index is cast straight to BitrateLevel with no range check, so it must match the
            // enum's numeric values.
            Settings.Bitrate = (BitrateLevel)index;
            OnPropertyChanged(nameof(BitrateDisplay));
            SaveSettings();
        }

        [RelayCommand]
        private void UpdateContainer(int index)
        {
            // Index 0 is MKV and any other index is MP4. No display property is raised here.
            Settings.Container = index == 0 ? ContainerFormat.MKV : ContainerFormat.MP4;
            SaveSettings();
        }

        /// <summary>
        /// Both read-through properties raise no change events themselves, so
        /// UpdateRecordingResolution raises them by name.
        /// </summary>
        public int RecordingResolutionIndex => Settings.ResolutionLimit;

        public string RecordingResolutionDisplay =>
            ResolutionLimiter.LabelForIndex(Settings.ResolutionLimit);

        [RelayCommand]
        private void UpdateRecordingResolution(int index)
        {
            // Only indices 0 to 2 are accepted, so index 3 or -1 is ignored. Reselecting the
            // current limit returns before any notification or save.
            if (index < 0 || index > 2) return;
            if (Settings.ResolutionLimit == index) return;
            Settings.ResolutionLimit = index;
            // Instant replay gets the same limit so replay clips follow the recording resolution.
            _instantReplay.ResolutionLimit = index;
            OnPropertyChanged(nameof(RecordingResolutionIndex));
            OnPropertyChanged(nameof(RecordingResolutionDisplay));
            // BitrateDisplay and EstimatedFileSize are raised here as well as the two resolution
            // properties.
            OnPropertyChanged(nameof(BitrateDisplay));
            OnPropertyChanged(nameof(EstimatedFileSize));
            Logger.Log("VM",
                $"Recording resolution limit changed → {ResolutionLimiter.LabelForIndex(index)}");
            SaveSettings();
        }

        [RelayCommand]
        private void UpdateHighlightSensitivity(int index)
        {
            // Cast straight to HighlightSensitivity with no range check before saving.
            _highlightDetection.Sensitivity = (HighlightSensitivity)index;
            SaveSettings();
        }

        /// <summary>
        /// Pushes this view model's highlight settings to the studio window, then saves. It is
        /// public, so callers outside the commands can trigger it after changing sensitivity.
        /// </summary>
        public void NotifySensitivityChanged()
        {
            StudioWindow.UpdateProgramHighlightConfiguration(this);
            SaveSettings();
        }

        /// <summary>
        /// An unknown duration shows "30" and index 1, matching the Seconds30 fallback in
        /// UpdateReplayDuration.
        /// </summary>
        public string ReplayDurationDisplay => _instantReplay.Duration switch
        {
            ReplayDuration.Seconds15 => "15",
            ReplayDuration.Seconds30 => "30",
            ReplayDuration.Seconds60 => "60",
            _ => "30"
        };

        public int ReplayDurationIndex => _instantReplay.Duration switch
        {
            ReplayDuration.Seconds15 => 0,
            ReplayDuration.Seconds30 => 1,
            ReplayDuration.Seconds60 => 2,
            _ => 1
        };

        [RelayCommand]
        private void UpdateReplayDuration(int index)
        {
            // Any index outside 0 to 2 falls back to 30 seconds. For example, index 5 gives
            // Seconds30, shown as "30" at index 1.
            _instantReplay.Duration = index switch
            {
                0 => ReplayDuration.Seconds15,
                1 => ReplayDuration.Seconds30,
                2 => ReplayDuration.Seconds60,
                _ => ReplayDuration.Seconds30
            };
            OnPropertyChanged(nameof(ReplayDurationIndex));
            OnPropertyChanged(nameof(ReplayDurationDisplay));
            SaveSettings();
        }

        [RelayCommand]
        private void UpdateCooldown(int index)
        {
            // Cooldown seconds by index are 30, 60, 120 and 300. For example, index 3 gives 300 s,
            // and any other index gives 60. This command does not call SaveSettings.
            HlCooldownSeconds = index switch
            {
                0 => 30,
                1 => 60,
                2 => 120,
                3 => 300,
                _ => 60
            };
        }

        /// <summary>
        /// Returns true when exit may go ahead. It returns true without asking when nothing is
        /// recording, and when there is no XamlRoot, in which case the recording is not stopped
        /// here. Primary stops the recording and allows exit; any other result keeps the app open.
        /// </summary>
        public async Task<bool> ConfirmExitAsync()
        {
            if (!IsRecording) return true;

            var xamlRoot = App.MainWindow?.Content.XamlRoot;
            if (xamlRoot == null) return true;

            var dialog = new ContentDialog
            {
                Title = L10n.L("dialog/exit_title"),
                Content = L10n.L("dialog/exit_message"),
                PrimaryButtonText = L10n.L("menu/stop_and_quit"),
                SecondaryButtonText = L10n.L("common/cancel"),
                DefaultButton = ContentDialogButton.Secondary,
                XamlRoot = xamlRoot
            };

            if (await DialogHelper.ShowAsync(dialog) == ContentDialogResult.Primary)
            {
                await StopRecordingAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries in order: a unique VID/PID match, then the audio name containing the video name,
        /// then the video name containing the audio name, then each word of the video name longer
        /// than 3 characters. Name stages skip entries containing "Not To Use". Null input or an
        /// empty audio list returns null.
        /// </summary>
        private CaptureDevice? FindMatchingAudioDevice(CaptureDevice videoDevice)
        {
            if (videoDevice == null || AudioDevices.Count == 0) return null;

            var videoDeviceName = videoDevice.Name;
            // WinRTDeviceId is preferred over DevicePath, for video here and for each audio device
            // below.
            var videoDevicePath = videoDevice.WinRTDeviceId ?? videoDevice.DevicePath;

            // Prefer an exact capture-card VID/PID match over a broad name
            // substring.
            var videoVidPid = UsbDeviceInfoService.ExtractVidPid(videoDevicePath);
            // VID/PID matching runs only when both parts were extracted. Zero matches fall through
            // to name matching.
            if (videoVidPid.Item1 != null && videoVidPid.Item2 != null)
            {
                var vidPidMatches = AudioDevices
                    .Where(audio =>
                    {
                        var audioVidPid = UsbDeviceInfoService.ExtractVidPid(audio.WinRTDeviceId ?? audio.DevicePath);
                        return string.Equals(videoVidPid.Item1, audioVidPid.Item1, StringComparison.OrdinalIgnoreCase)
                            && string.Equals(videoVidPid.Item2, audioVidPid.Item2, StringComparison.OrdinalIgnoreCase);
                    })
                    .ToList();

                if (vidPidMatches.Count == 1)
                {
                    Logger.Log("VM", $"Matched capture-card audio by unique VID/PID: {vidPidMatches[0].Name}");
                    return vidPidMatches[0];
                }
                // Several devices with the same VID/PID return null at once, with no name
                // fallback, so a wrong endpoint is not guessed.
                if (vidPidMatches.Count > 1)
                {
                    Logger.Log("VM", $"Capture-card audio VID/PID match is ambiguous ({vidPidMatches.Count}); " +
                        "waiting for endpoint/container disambiguation");
                    return null;
                }
            }

            // Lower-casing only affects the keyword split. Every comparison below is already
            // case-insensitive.
            var lowerName = videoDeviceName.ToLowerInvariant();

            // Audio name contains the video name
            var match = AudioDevices.FirstOrDefault(a =>
                !a.Name.Contains("Not To Use", StringComparison.OrdinalIgnoreCase)
                && a.Name.Contains(videoDeviceName, StringComparison.OrdinalIgnoreCase));
            if (match != null) return match;

            // Video name contains the audio name
            match = AudioDevices.FirstOrDefault(a =>
                !a.Name.Contains("Not To Use", StringComparison.OrdinalIgnoreCase)
                && videoDeviceName.Contains(a.Name, StringComparison.OrdinalIgnoreCase));
            if (match != null) return match;

            // Fall back to any longer keyword of the video name
            foreach (var keyword in lowerName.Split(new[] { ' ', '-', '_', '(', ')' }).Where(w => w.Length > 3))
            {
                match = AudioDevices.FirstOrDefault(a =>
                    !a.Name.Contains("Not To Use", StringComparison.OrdinalIgnoreCase)
                    && a.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase));
                if (match != null) return match;
            }

            return null;
        }
    }
}

/*
 * Handles the main view's capture commands: taking a screenshot, game mode, mute, manual device
 * rescan, filter selection, highlight detection and the instant-replay toggle. Most commands check
 * director mode and the Pro entitlement first, then change view-model state and pass it on to the
 * capture, audio, replay or native services. The rescan command is the complex one. It coalesces
 * repeated clicks, refreshes enumeration and waits for a stable DirectShow capture card. It then
 * waits out any concurrent switch or recovery, and ends by prompting a device switch, rebuilding
 * the session, stopping an orphaned native stream or requesting a native process restart. The
 * replay toggle serializes through a transition gate and uses an intent counter so that only the
 * latest click decides the final state.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Dispatching;
using SelvoNor.CoreLogic;
using Microsoft.Win32;
using SelvoNor.Interop;
using SelvoNor.Entitlement;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Helpers;
using SelvoNor.Views;
using Microsoft.UI.Xaml;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Studio;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel
    {
        /// <summary>
        /// In director mode the command shows a toast and does nothing. When nothing is capturing
        /// it returns silently with no telemetry. Otherwise it saves one frame into the configured
        /// screenshot folder (date-organized if enabled) and reports the outcome to telemetry.
        /// </summary>
        [RelayCommand]
        private async Task TakeScreenshotAsync()
        {
            if (IsDirectorMode)
            {
                ShowToast(L10n.L("windows/director/screenshot_unavailable"));
                return;
            }
            if (!IsCapturing) return;
            // The telemetry task is not awaited, so a slow report never delays the capture.
            SelvoNor.Services.TelemetryService.ReportFeatureActionAsync("screenshot", "triggered");
            var deviceName = SelectedVideoDevice?.Name ?? "Capture";
            var outputDirectory = MediaFolderStorage.OutputDirectory(
                Settings.ScreenshotDirectory,
                OrganizeMediaByDate);

            string? filePath;
            // The gate is held only around the capture call, so it cannot overlap another holder
            // of the LUT output transition gate. Watermarking runs after the gate is released.
            using (await _lutOutputTransitionGate.EnterAsync())
            {
                filePath = await _screenshotService.TakeScreenshotAsync(
                    outputDirectory, deviceName, Settings.ScreenshotFormat, Settings.FilePrefix);
            }

            // A null path from the screenshot service counts as a failure. It is reported to
            // telemetry only, with no toast to the user.
            if (filePath != null)
            {
                // The watermark service returns the path to use afterwards, so the toast and its
                // click target refer to the watermarked result, not necessarily the raw capture.
                if (!IsWatermarkRemovalUnlocked)
                    filePath = await _watermarkService.ApplyImageWatermarkAsync(filePath);

                ShowToast(L10n.L("toast/screenshot_saved") + ": " + Path.GetFileName(filePath), filePath);
                SelvoNor.Services.TelemetryService.ReportFeatureActionAsync("screenshot", "completed", result: "success");
            }
            else
            {
                SelvoNor.Services.TelemetryService.ReportFeatureActionAsync("screenshot", "failed", result: "error");
            }
        }

        /// <summary>
        /// Fullscreen and the game clock are switched together, so IsGameTimerRunning always
        /// matches whether _gameTimer was last started or stopped.
        /// </summary>
        [RelayCommand]
        private void ToggleGameMode()
        {
            // L3: Cancel any pending nudge on any state change — otherwise the
            // nudge would reappear ~1.5s after the user already left fullscreen.
            _fullscreenNudgeTimer?.Stop();
            ShowFullscreenNudge = false;

            // If App.MainWindow is null, the fullscreen change is skipped but the flag and timer
            // still toggle.
            IsGameMode = !IsGameMode;
            if (IsGameMode)
            {
                // Enter fullscreen immediately
                App.MainWindow?.EnterFullScreen();
                // Start clock on entering Game mode
                _gameTimer.Start();
                IsGameTimerRunning = true;
            }
            else
            {
                App.MainWindow?.ExitFullScreen();
                // Stop clock on leaving Game mode
                _gameTimer.Stop();
                IsGameTimerRunning = false;
            }
        }

        [RelayCommand]
        private void ToggleMute()
        {
            // The audio service owns the mute state. IsAudioMuted is read back from it rather than
            // negated locally, so the view model shows whatever the service actually ended up
            // with.
            _audioService.ToggleMute();
            IsAudioMuted = _audioService.IsMuted;
            StudioWindow.UpdateLocalMonitor(this);

            // Mirror the AudioService mute state to the native core.
            try
            {
                // Native core failure is only logged. The UI and audio service keep the new mute
                // state even if the core did not receive it.
                Interop.CaptureCore.cc_set_muted(IsAudioMuted ? 1 : 0);
                Logger.Log("VM", $"cc_set_muted({(IsAudioMuted ? 1 : 0)}) [UI mute={IsAudioMuted}]");
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "cc_set_muted failed");
            }
        }

        /// <summary>
        /// The rescan resolves in stages: coalesce duplicate clicks, defer to native or 4K
        /// transitions, refresh enumeration, and match the pre-refresh selection to a validated
        /// card. It then waits for concurrent recovery and finally switches, prompts, restarts or
        /// stops a stream with no selection. It never auto-starts capture from an unvalidated
        /// selection. Each path ends either with a return or with the exit trace.
        /// </summary>
        [RelayCommand]
        private async Task RescanDevicesAsync()
        {
            // Re-entrant rescan coalescer. If a manual rescan is already in-flight
            // (or a PnP burst from a transient enumerator hiccup just kicked one
            // off), a second user click / overlay RefreshCommand must not stack
            // RefreshDevicesAsync calls: they each spin up a fresh DirectShow
            // graph probe and TCS-await for up to 2.5s, which is exactly the
            // "double-active device win wars" pattern that wedges the native
            // pipeline. Swallow the second click; the first one already refreshes
            // IsCaptureCardAvailable via HandleDevicesChanged.
            if (Interlocked.Exchange(ref _manualRefreshInProgress, 1) == 1)
            {
                // Interlocked.Exchange sets the flag to 1 and returns the old value. An old value
                // of 1 means another rescan owns the flag. This return happens before the try
                // block, so the finally block does not clear the owner's flag.
                Logger.Log("VM", "RescanDevicesAsync: refresh already in progress → coalescing click");
                return;
            }
            // The lease's generation becomes the selection intent passed to the validated switch
            // below. The using declaration keeps the lease alive until the method exits, after the
            // finally block.
            using var selectionLease = _captureSelectionIntentGate.BeginExplicitSelection();
            var refreshIntent = selectionLease.Generation;
            try
            {
                // Every exit below, including the early returns, goes through the finally block
                // that turns this spinner off.
                IsRefreshingDevices = true;

                // A user pressing Refresh intends to "re-sync the UI with the
                // current PnP/native state", but with smart auto-rescan gone, a rescan
                // while a native process-restart or 4K bitness transition is in flight
                // would add a fresh DirectShow query onto HandleDevicesChanged against
                // a zombie native instance — exactly the conflict the process-restart
                // transaction is supposed to rule out. If either transition is active,
                // defer the refresh decision to the transition owner instead of darkening
                // the state beneath it.
                if (IsSwitchingTo4k || _captureService.IsNativeStartInProgress)
                {
                    Logger.Log("VM", "RescanDevicesAsync: native/4K transition in flight → process restart");
                    const string module = "VM";
                    const string step = "RescanDevicesAsync.restart";
                    // The restart replaces the refresh entirely. Nothing is enumerated while a
                    // native start or 4K switch is running.
                    PnpTrace.Event(module, step, $"switching4k={IsSwitchingTo4k} nativeStart={_captureService.IsNativeStartInProgress}");
                    RequestNativeProcessRestart("manual-rescan-during-native-transition");
                    return;
                }

                Logger.Log("VM", "Manual rescan triggered from disconnect overlay (full recovery)");
                {
                    const string module = "VM";
                    const string step = "RescanDevicesAsync.enter";
                    PnpTrace.Event(module, step, $"selected='{SelectedVideoDevice?.Name ?? "(null)"}' isCapturing={_captureService.IsCapturing}");
                }
                // Cancelling any pending disconnect debounce stops it from acting on the old
                // device list while this rescan replaces it.
                _disconnectDebounceCts?.Cancel();   // Avoid debounce raced with manual rescan
                // The selection and the watcher's refresh generation are captured before the
                // refresh, so WaitForRescanCaptureCardAsync can match against what was selected
                // and wait for enumeration newer than this point.
                var selectedBeforeRefresh = SelectedVideoDevice;
                var refreshGeneration = _deviceWatcher.RefreshGeneration;

                await _deviceWatcher.RefreshDevicesAsync();
                DismissToast();

                // The device-card status is owned persistently by
                // DeviceConnectionOverlay (visible only while
                // IsDeviceDisconnected is true and we are not actively
                // streaming). Firing a transient "device restored" toast
                // here would race with the overlay's own progress UI and
                // occasionally surface a toast simultaneously with a
                // subsequent switch-device dialog. Watch traces still show this
                // branch for diagnostics, but the user-facing portable-USB
                // rescan path stays silent.
                Logger.Log("VM", "RescanDevicesAsync: transient toast suppressed; disconnected overlay owns status");

                // No first-enumeration auto-start on manual rescan. Only device-change
                // events from DeviceWatcherService may trigger renders.
                var refreshedCard = await WaitForRescanCaptureCardAsync(
                    selectedBeforeRefresh, refreshGeneration);
                // This only selects the trace reason logged at the hydration-failed check further
                // down.
                var refreshCardHydrationFailed = false;
                // Only capture cards must pass the DirectShow stability wait. If the wait returns
                // null, refreshedCard becomes null and later stages treat the card as unmatched.
                if (refreshedCard is { IsCaptureCard: true })
                {
                    refreshedCard = await WaitForStableDirectShowCaptureCardAsync(
                        refreshedCard,
                        "manual-rescan",
                        requireDirectShow: true);
                    if (refreshedCard == null)
                    {
                        refreshCardHydrationFailed = true;
                        PnpTrace.Event("VM", "RescanDevicesAsync.directshow-not-ready", "required=true");
                        Logger.Log("VM", "RescanDevices matched a card but DirectShow identity did not settle; leaving the disconnect overlay visible");
                    }
                }

                // When a switch or recovery is running, this polls every 500 ms for at most 15000
                // ms, about 30 checks. A native start seen during the wait forces an immediate
                // restart. Recovery still busy after 15 s also restarts. If recovery finished and
                // left capture running, connected and unstalled, the rescan stops here. Otherwise
                // it continues with the card matched before the wait.
                if (_isDeviceSwitching || _recoveryInProgress ||
                    Volatile.Read(in _recoveryReassignInProgress) != 0)
                {
                    for (var waitedMs = 0;
                         (_isDeviceSwitching || _recoveryInProgress ||
                          Volatile.Read(in _recoveryReassignInProgress) != 0) && waitedMs < 15000;
                         waitedMs += 500)
                    {
                        if (_captureService.IsNativeStartInProgress)
                        {
                            RequestNativeProcessRestart("manual-rescan-native-start-remained-in-flight");
                            return;
                        }

                        await Task.Delay(500);
                    }

                    if (_isDeviceSwitching || _recoveryInProgress ||
                        Volatile.Read(in _recoveryReassignInProgress) != 0)
                    {
                        Logger.Log("VM", "RescanDevices normal recovery exceeded 15s → process restart");
                        RequestNativeProcessRestart("manual-rescan-recovery-timeout");
                        return;
                    }

                    PnpTrace.Event("VM", "RescanDevicesAsync.L2-deferred",
                        "normal recovery completed");
                    // L2 entry blocked by concurrent recovery, but the
                    // recovery it deferred may invalidate SelectedVideoDevice between
                    // the block and our exit. Exit the Manual path here;
                    // DeviceWatcherService's event-driven flow will drive the next
                    // state transition when native recovery completes.
                    if (_captureService.IsCapturing && IsDeviceDisconnected == false &&
                        !HasExplicitCaptureStall)
                    {
                        PnpTrace.Event("VM", "RescanDevicesAsync.completed-by-device-watcher",
                            "selected='" + (SelectedVideoDevice?.Name ?? "(null)") + "'");
                        return;
                    }
                }

                // A previously selected capture card that did not revalidate never reaches a
                // start. The three outcomes are: prompt for one stable replacement card, restart
                // if a native graph or stall remains, or keep the overlay and wait for the next
                // device event.
                if (refreshedCard == null)
                {
                    if (selectedBeforeRefresh is { IsCaptureCard: true })
                    {
                        PnpTrace.Event("VM", "RescanDevicesAsync.stale-selection-blocked",
                            $"selected='{selectedBeforeRefresh.Name}'");
                        var replacement = FindUniqueUnmatchedCaptureCard(selectedBeforeRefresh);
                        if (replacement != null)
                        {
                            var stableReplacement = await WaitForStableDirectShowCaptureCardAsync(
                                replacement,
                                "manual-rescan-replacement-card",
                                requireDirectShow: true);
                            // The prompt is shown only when no device dialog is open and no switch
                            // is running, so two switch confirmations never stack.
                            if (stableReplacement != null
                                && !_isShowingDeviceDialog
                                && !_isDeviceSwitching)
                            {
                                Logger.Log("VM",
                                    $"Rescan found one different stable capture card '{stableReplacement.Name}'; routing through explicit switch confirmation");
                                PnpTrace.Event("VM", "RescanDevicesAsync.replacement-prompt",
                                    $"name='{stableReplacement.Name}' reason='identity-different'");
                                await ShowDeviceSwitchDialogAsync(stableReplacement);
                                return;
                            }

                            Logger.Log("VM",
                                "Rescan found a replacement card but it was not stable or a switch dialog is already active; keeping the disconnect overlay");
                            return;
                        }

                        // Graph residue or an explicit stall means native state may still hold the
                        // stale card. Only a process restart clears that, and it carries the
                        // selected name.
                        if (HasCaptureGraphResidue || HasExplicitCaptureStall)
                        {
                            Logger.Log("VM",
                                "RescanDevices found stale selected capture card while a native graph/transition remains; requesting process restart");
                            const string module = "VM";
                            const string step = "RescanDevicesAsync.unvalidated-restart";
                            PnpTrace.Event(module, step,
                                $"reason=stale-selection graphResidue={HasCaptureGraphResidue} " +
                                $"stall={HasExplicitCaptureStall} selected='{selectedBeforeRefresh.Name}'");
                            RequestNativeProcessRestart(
                                "manual-rescan-no-validated-device",
                                selectedBeforeRefresh.Name);
                            return;
                        }

                        Logger.Log("VM", "RescanDevices enumeration did not publish the selected capture card; keeping the disconnect overlay and waiting for the next device event");
                        return;
                    }
                }

                // This reads the selection again after the refresh, which may have changed it. It
                // is not the snapshot taken before the refresh.
                var device = SelectedVideoDevice;
                CaptureDevice? reboundCardForRescan = null;
                // A validated capture card from the refresh takes precedence over the current
                // selection and is remembered for the switch below.
                if (refreshedCard is { IsCaptureCard: true })
                {
                    reboundCardForRescan = refreshedCard;
                    device = refreshedCard;
                    Logger.Log("VM", "RescanDevices rebound live capture-card enumeration: '" + refreshedCard.Name + "'");
                    PnpTrace.Event("VM", "RescanDevicesAsync.rebind-delayed-enumeration",
                        $"name='{refreshedCard.Name}'");
                }
                else if (device == null && refreshedCard == null)
                {
                    PnpTrace.Event("VM", "RescanDevicesAsync.no-identity-match", "selected-before-refresh=null");
                    var unique = FindUniqueUnmatchedCaptureCard(selectedBeforeRefresh);
                    if (unique != null && !_isShowingDeviceDialog && !_isDeviceSwitching)
                    {
                        var stable = await WaitForStableDirectShowCaptureCardAsync(
                            unique,
                            "manual-rescan-unremembered-card",
                            requireDirectShow: true);
                        if (stable != null)
                        {
                            Logger.Log("VM",
                                $"Rescan found one stable unremembered capture card '{stable.Name}'; routing through explicit switch confirmation");
                            PnpTrace.Event("VM", "RescanDevicesAsync.replacement-prompt",
                                $"name='{stable.Name}' reason='unremembered-unique'");
                            await ShowDeviceSwitchDialogAsync(stable);
                        }
                    }
                    else
                    {
                        Logger.Log("VM", "Rescan found devices but no remembered identity match; leaving selection unchanged and waiting for explicit device confirmation");
                    }
                }
                // The block above returns on every path for a pre-refresh capture-card selection,
                // so this case only arises when the refresh itself made a capture card the
                // selection without validating it.
                if (device is { IsCaptureCard: true } && refreshedCard == null)
                {
                    const string module = "VM";
                    const string step = "RescanDevicesAsync.hydration-failed-start-blocked";
                    PnpTrace.Event(module, step,
                        $"reason={(refreshCardHydrationFailed ? "directshow-hydration-failed" : "no-validated-match")} " +
                        $"selected='{device.Name}'");

                    // A selected device is not enough authority by itself. Once
                    // a native graph/transition remains, restart the process
                    // instead of feeding a potentially stale selection into the
                    // native seat probe.
                    if (HasCaptureGraphResidue || HasExplicitCaptureStall)
                    {
                        Logger.Log("VM", "RescanDevices blocked native start while a stale capture graph remains; requesting process restart");
                        const string unvalidatedModule = "VM";
                        const string unvalidatedStep = "RescanDevicesAsync.unvalidated-restart";
                        PnpTrace.Event(unvalidatedModule, unvalidatedStep,
                            $"reason=hydration-failed graphResidue={HasCaptureGraphResidue} " +
                            $"stall={HasExplicitCaptureStall} selected='{device.Name}'");
                        RequestNativeProcessRestart(
                            "manual-rescan-hydration-failed",
                            device.Name);
                        return;
                    }

                    Logger.Log("VM", "RescanDevices blocked native start because no validated post-refresh capture-card instance is available");
                    return;
                }

                // The validated switch prefers the rebound refreshed card and carries this
                // rescan's intent generation. A failed validation never falls back to a start and
                // always requests a process restart.
                if (device is { IsCaptureCard: true })
                {
                    Logger.Log("VM", $"RescanDevices full recovery: '{device.Name}' → exact-session rebuild");
                    PnpTrace.Event("VM", "RescanDevicesAsync.L2-escalate",
                        "reason=device-present-but-not-capturing");
                    if (!await SwitchToValidatedNewPhysicalDeviceAsync(
                        reboundCardForRescan ?? device,
                        "manual-rescan",
                        selectionIntent: refreshIntent))
                    {
                        // CRITICAL FIX: Do NOT use SelectedVideoDevice as fallback.
                        // Recovery may have invalidated the previous value.
                        // A stale video_index causes RuntimeException in StartCapture.
                        const string module = "VM";
                        const string step = "RescanDevicesAsync.validation-failed";
                        PnpTrace.Event(module, step,
                            $"name='{device.Name}' intent={refreshIntent}");
                        RequestNativeProcessRestart(
                            "manual-rescan-validation-failed",
                            device.Name);
                        return;
                    }
                }
                else if (device == null &&
                         _captureService.IsCapturing &&
                         !string.IsNullOrEmpty(_captureService.CurrentDeviceName))
                {
                    // Zombie native detection. When physical unplug
                    // triggers WM_DEVICECHANGE → DeviceWatcher fires DevicesChanged →
                    // SelectVideoDevice tries to pick a camera-only device → returns null
                    // (no capture card found) but the native pipeline keeps streaming the
                    // last device to the preview. State machine shows "unplug" but preview
                    // still displays frames → user's exact complaint ("显示拔了但画面还在").
                    // Force a clean StopCapture so the UI matches the native state.
                    var zombieDev = _captureService.CurrentDeviceName;
                    // Teardown runs in order: highlight work, signal sleep, recording, replay,
                    // audio, then capture with a 3000 ms limit. An exception skips the remaining
                    // steps and is only logged and reported.
                    Logger.Log("VM", $"★ RescanDevices L2 escalation: zombied native state (streaming='{zombieDev}' but SelectedVideoDevice=null, VideoDevices.Count={VideoDevices.Count}) → force StopCapture");
                    const string module = "VM";
                    const string step = "RescanDevicesAsync.L2-escalate";
                    PnpTrace.Event(module, step,
                        $"reason=zombied-native-state streaming='{zombieDev}' videoCount={VideoDevices.Count}");
                    try
                    {
                        StopHighlightDetectionWork();
                        _signalSleep.Stop();
                        if (IsRecording)
                        {
                            await _recordingService.StopAsync();
                            IsRecording = false;
                        }
                        await _instantReplay.StopAsync();
                        await _audioService.StopAsync("manual-rescan-zombie");
                        await StopCaptureWithTimeoutAsync(3000);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("VM", ex, "RescanDevicesAsync zombie cleanup");
                        try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                    }
                    {
                        // This trace records whether capture actually stopped, since the cleanup
                        // above may have been cut short.
                        const string module2 = "VM";
                        const string step2 = "RescanDevicesAsync.zombie-cleanup-done";
                        PnpTrace.Event(module2, step2, $"isCapturing={_captureService.IsCapturing} current='{_captureService.CurrentDeviceName ?? "(none)"}'");
                    }
                    // Do not auto-start another native graph during the 300ms PnP burst window;
                    // DeviceWatcher/explicit Retry drives a fresh start when the device really appears.

                }
                {
                    // Only paths that fall through every stage reach this exit trace. Early
                    // returns skip it.
                    const string module = "VM";
                    const string step = "RescanDevicesAsync.exit";
                    PnpTrace.Event(module, step, $"selected='{SelectedVideoDevice?.Name ?? "(null)"}' isCapturing={_captureService.IsCapturing}");
                }
            }
            catch (NativeRestartRequiredException nativeError)
            {
                // A NativeRestartRequiredException from any awaited step turns into a restart. All
                // other exceptions are logged and reported with no recovery action.
                Logger.Error("VM", nativeError, "RescanDevicesAsync requires process restart");
                RequestNativeProcessRestart("manual-rescan-native-transition");
                return;
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "RescanDevicesAsync");
                PnpTrace.Event("VM", "RescanDevicesAsync.failed", "ex=" + ex.GetType().Name);
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            }
            finally
            {
                // Spinner off + re-entrancy guard released regardless of whether
                // the refresh actually completed, timed out, or threw. Without
                // the Interlocked.Exchange here, any early return from within
                // the try body would leave the next user-initiated refresh
                // permanently coalesced away.
                IsRefreshingDevices = false;
                Interlocked.Exchange(ref _manualRefreshInProgress, 0);
            }
        }

        // ── Filter ──

        [RelayCommand]
        private void SelectFilter(int index)
        {
            // Director mode accepts only the first preset. Any other index is refused with a
            // toast.
            if (IsDirectorMode && index != 0)
            {
                ShowToast(StudioText.Key("s_410679cd32"));
                return;
            }
            // Out-of-range indexes are ignored silently. Index 0 is free, and every higher index
            // requires RequirePro to succeed.
            if (index >= 0 && index < FilterPreset.Presets.Length)
            {
                // Pro filters gate behind IsPro.
                if (index > 0 && !RequirePro("pro/filter_locked"))
                    return;

                // The index and preset are stored and change-notified first, and only then pushed
                // to the capture service.
                ActiveFilterIndex = index;
                ActiveFilter = FilterPreset.Presets[index];
                OnPropertyChanged(nameof(ActiveFilter));
                ApplyFilterToCaptureService();
            }
        }

        [RelayCommand]
        private void ToggleHighlight()
        {
            // Director mode rejects the toggle outright.
            if (IsDirectorMode)
            {
                ShowToast(L10n.L("windows/director/single_view_only"));
                return;
            }
            try
            {
                // The first attempt to enable, before the guide is completed, opens the guide at
                // step 0 and leaves detection off. Completing the guide is what allows a later
                // enable.
                if (!IsHighlightDetectionEnabled
                    && !AppSettings.Instance.Get<bool>("HighlightGuideCompleted"))
                {
                    HighlightGuideStep = 0;
                    ShowHighlightGuide = true;
                    return;
                }
                // The Pro check applies only when enabling. Turning detection off is always
                // allowed.
                if (!IsHighlightDetectionEnabled && !RequirePro("pro/highlight_locked"))
                    return;
                IsHighlightDetectionEnabled = !IsHighlightDetectionEnabled;
            }
            catch (Exception ex)
            {
                SelvoNor.Helpers.Logger.Error("VM", ex, "ToggleHighlight failed");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            }
        }

        // ToggleReplayAsync is a simple buffer-level toggle (rolling ring buffer).
        [RelayCommand]
        private async Task ToggleReplayAsync()
        {
            // The intent counter is bumped before any check, even for rejected clicks, so each
            // later click makes earlier in-flight toggles stale. Example: click A gets 1 and click
            // B gets 2 while A waits for the gate. When A enters, it sees 2, not 1, and returns
            // without touching the state B set.
            var intent = Interlocked.Increment(ref _singleViewReplayUserIntent);
            if (IsDirectorMode || StudioSession.HasOutputOwnership)
            {
                ShowToast(StudioText.Busy);
                return;
            }
            // The target state comes from the flag at click time. Enabling needs Pro, an open
            // capture output and a current capture publication. These checks return early before
            // the gate, which is why no release is needed on those paths.
            var requestedEnabled = !IsInstantReplayEnabled;
            if (requestedEnabled && !RequirePro("pro/replay_locked"))
                return;
            if (requestedEnabled)
            {
                if (_isDeviceSwitching ||
                    Volatile.Read(in _captureOutputAdmissionClosed) != 0 ||
                    _captureService.CaptureCurrentPublication() is null)
                    return;
            }
            // The flag is set before waiting so the UI responds at once. Later steps roll it back
            // if the toggle cannot be applied.
            IsInstantReplayEnabled = requestedEnabled;
            await _singleViewReplayTransition.WaitAsync();
            try
            {
                // A newer click owns the flag, so this stale toggle leaves it exactly as that
                // click set it.
                if (intent != Volatile.Read(in _singleViewReplayUserIntent)) return;
                // Director mode or studio ownership may have started while waiting for the gate.
                // The flag is then reset to the replay service's real running state.
                if (IsDirectorMode || StudioSession.HasOutputOwnership)
                {
                    IsInstantReplayEnabled = _instantReplay.IsRunning;
                    ShowToast(StudioText.Busy);
                    return;
                }
                if (requestedEnabled)
                {
                    // Capture availability is checked again inside the gate because a device
                    // switch or closed output may have begun while waiting.
                    if (_isDeviceSwitching ||
                        Volatile.Read(in _captureOutputAdmissionClosed) != 0 ||
                        _captureService.CaptureCurrentPublication() is null)
                    {
                        IsInstantReplayEnabled = false;
                        return;
                    }
                }

                // Enabling while not capturing starts nothing. The flag stays on and is saved. A
                // start-failed state or a buffer that is not running both roll the flag back and
                // toast the reason.
                if (requestedEnabled && IsCapturing)
                {
                    await StartInstantReplayWithLutTransitionAsync();
                    if (intent != Volatile.Read(in _singleViewReplayUserIntent)) return;
                    if (_instantReplay.StartFailed)
                    {
                        IsInstantReplayEnabled = false;
                        ShowToast(_instantReplay.StartFailReason ?? L10n.L("error/replay_buffer_start_failed"));
                    }
                    else if (!_instantReplay.IsRunning)
                    {
                        IsInstantReplayEnabled = false;
                        ShowToast(L10n.L("error/replay_buffer_start_failed"));
                    }
                }
                else if (!requestedEnabled)
                {
                    await _instantReplay.StopAsync();
                }
                // Settings are saved only for the latest click, so a stale toggle never persists a
                // state the user has since replaced.
                if (intent == Volatile.Read(in _singleViewReplayUserIntent))
                    SaveSettings();
            }
            catch (Exception ex)
            {
                // On failure, only the latest intent resyncs the flag to whether replay is
                // actually running.
                if (intent == Volatile.Read(in _singleViewReplayUserIntent))
                {
                    IsInstantReplayEnabled = _instantReplay.IsRunning;
                    ShowToast(L10n.L("toast/smart_degrade_replay_failed"));
                }
                SelvoNor.Helpers.Logger.Error("VM", ex, "ToggleReplay failed");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            }
            finally
            {
                // This releases the gate acquired by WaitAsync on every path after it, including
                // the early returns inside the try block.
                _singleViewReplayTransition.Release();
            }
        }


    }
}

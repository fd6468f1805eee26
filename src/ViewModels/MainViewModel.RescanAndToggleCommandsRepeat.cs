using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Sentry;
using SelvoNor.CaptureOwnership;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Licensing;
using SelvoNor.Models;
using SelvoNor.Native;
using SelvoNor.Native.Services;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.Updates;
using SelvoNor.Views;

namespace SelvoNor.ViewModels;

/// <summary>
/// 主界面 ViewModel
/// </summary>
public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Manual rescan from the disconnect overlay. Concurrent clicks are coalesced. The device list
    /// is refreshed, and the method waits for a stable capture card. It then rebuilds the session
    /// against it, offers one replacement card through a dialog, or restarts the process when
    /// native state cannot be recovered in place.
    /// </summary>
    [RelayCommand]
    private async Task RescanDevicesAsync()
    {
        // Coalesce repeated clicks: while one rescan runs, later clicks
        // return at once instead of stacking a second recovery.
        if (System.Threading.Interlocked.Exchange(
            ref _manualRefreshInProgress, 1) != 0)
        {
            Logger.Log("VM", "RescanDevicesAsync: refresh already in progress → coalescing click");
            return;
        }
        // The lease is taken only after the coalescing check, so a dropped click never claims a
        // selection generation. Its Generation is later handed to the validated switch as the
        // intent. The lease stays held until the method returns, and is released after the finally
        // block has reset the in-progress flag.
        using var selectionLease = _captureSelectionIntentGate.BeginExplicitSelection();
        var refreshIntent = selectionLease.Generation;
        try
        {
            IsRefreshingDevices = true;
            if (IsSwitchingTo4k || _captureService.IsNativeStartInProgress)
            {
                Logger.Log("VM", "RescanDevicesAsync: native/4K transition in flight → process restart");
                PnpTrace.Event("VM", "RescanDevicesAsync.restart",
                    $"switching4k={IsSwitchingTo4k} nativeStart={_captureService.IsNativeStartInProgress}");
                RequestNativeProcessRestart("manual-rescan-during-native-transition", null);
                return;
            }
            Logger.Log("VM", "Manual rescan triggered from disconnect overlay (full recovery)");
            PnpTrace.Event("VM", "RescanDevicesAsync.enter",
                $"selected='{SelectedVideoDevice?.Name ?? "(null)"}' isCapturing={_captureService.IsCapturing}");

            // Cancel any in-flight disconnect debounce. The user has
            // now acknowledged the disconnect by clicking rescan;
            // the overlay should be reconciled by recovery's own
            // PublishSuccessfulCapture / PublishRecoveryFailure flow,
            // not by a separate debounce timer that might re-show
            // the overlay if recovery takes a while.
            _disconnectDebounceCts?.Cancel();

            var selectedBeforeRefresh = SelectedVideoDevice;
            var refreshGeneration = _deviceWatcher.RefreshGeneration;
            // Wait for a complete enumeration baseline before accepting
            // any plug event. Otherwise a card connected while this
            // first WinRT snapshot populates can look like "old card
            // missing + new card absent from stale snapshot" forever.
            await _deviceWatcher.RefreshDevicesAsync();

            // DismissToast here closes the "retrying..." dialog before
            // the device-found branch reopens it. Without this, a user
            // rapidly double-clicking rescan stacked up two dialogs
            // (one per click) even though the second click's SwitchTo
            // no-op'd at _isDeviceSwitching. Manual rescan is the
            // user's explicit "please catch up" signal; any transient
            // retry dialog currently on screen is by definition stale.
            DismissToast();
            Logger.Log("VM", "RescanDevicesAsync: transient toast suppressed; disconnected overlay owns status");

            var refreshedCard = await WaitForRescanCaptureCardAsync(
                selectedBeforeRefresh,
                refreshGeneration);
            // This records that a card matched but its DirectShow identity never settled. The
            // refreshedCard alone cannot show that once it has been nulled.
            var refreshCardHydrationFailed = false;
            // Only capture cards go through DirectShow stabilization. A non-capture-card match is
            // kept as returned and does not rebind the device below.
            if (refreshedCard != null && refreshedCard.IsCaptureCard)
            {
                refreshedCard = await WaitForStableDirectShowCaptureCardAsync(
                    refreshedCard, "manual-rescan", required: true);
                if (refreshedCard == null)
                {
                    refreshCardHydrationFailed = true;
                    PnpTrace.Event("VM", "RescanDevicesAsync.directshow-not-ready", "required=true");
                    Logger.Log("VM", "RescanDevices matched a card but DirectShow identity did not settle; leaving the disconnect overlay visible");
                }
            }

            // Another switch or recovery owns the device. We wait it out rather than starting a
            // competing one; the device-found branches below assume nothing else is mid-switch.
            if (_isDeviceSwitching || _recoveryInProgress
                || System.Threading.Volatile.Read(in _recoveryReassignInProgress) != 0)
            {
                // This polls every 500 ms for at most 15 s, so at most 30 waits. A native start
                // that appears during the wait cannot be waited out here, so it goes straight to a
                // process restart.
                for (var waitedMs = 0;
                     (_isDeviceSwitching || _recoveryInProgress
                      || System.Threading.Volatile.Read(in _recoveryReassignInProgress) != 0)
                     && waitedMs < 15_000;
                     waitedMs += 500)
                {
                    if (_captureService.IsNativeStartInProgress)
                    {
                        RequestNativeProcessRestart("manual-rescan-native-start-remained-in-flight", null);
                        return;
                    }
                    // Waiting it out lets that in-flight switch finish and
                    // improves the odds the device-found path below commits
                    // a full recovery with the fresh name.
                    await Task.Delay(500);
                }

                if (_isDeviceSwitching || _recoveryInProgress
                    || System.Threading.Volatile.Read(in _recoveryReassignInProgress) != 0)
                {
                    Logger.Log("VM", "RescanDevices normal recovery exceeded 15s → process restart");
                    RequestNativeProcessRestart("manual-rescan-recovery-timeout", null);
                    return;
                }
                PnpTrace.Event(
                    "VM",
                    "RescanDevicesAsync.L2-deferred",
                    "normal recovery completed");
                // The concurrent recovery has already restored a healthy stream, so running the
                // rebuild below would only tear it down again.
                if (_captureService.IsCapturing
                    && !IsDeviceDisconnected
                    && !HasExplicitCaptureStall)
                {
                    PnpTrace.Event(
                        "VM",
                        "RescanDevicesAsync.completed-by-device-watcher",
                        "selected='" + (SelectedVideoDevice?.Name ?? "(null)") + "'");
                    return;
                }
            }

            // The previously selected capture card did not reappear as a validated instance.
            // Starting on that stale identity is blocked, and only a single same-family
            // replacement, a restart or a later device event can move things on.
            if (refreshedCard == null && selectedBeforeRefresh?.IsCaptureCard is true)
            {
                PnpTrace.Event(
                    "VM",
                    "RescanDevicesAsync.stale-selection-blocked",
                    "selected='" + selectedBeforeRefresh.Name + "'");

                var uniqueSameFamilyCard = FindUniqueUnmatchedCaptureCard(selectedBeforeRefresh);
                if (uniqueSameFamilyCard != null)
                {
                    // ADMISSION GATE on the refresh path — a transient arrival can be both
                    // unmatched AND momentarily not a full capture-card shape, so never let
                    // a raw arrival drive a restart from here.
                    var hydrating = await WaitForStableDirectShowCaptureCardAsync(
                        uniqueSameFamilyCard,
                        "manual-rescan-replacement-card",
                        required: true);
                    if (hydrating != null && !_isShowingDeviceDialog && !_isDeviceSwitching)
                    {
                        Logger.Log("VM",
                            $"Rescan found one different stable capture card '{hydrating.Name}'; routing through explicit switch confirmation");
                        PnpTrace.Event(
                            "VM",
                            "RescanDevicesAsync.replacement-prompt",
                            $"name='{hydrating.Name}' reason='identity-different'");
                        await ShowDeviceSwitchDialogAsync(hydrating);
                        return;
                    }

                    Logger.Log("VM", "Rescan found a replacement card but it was not stable or a switch dialog is already active; keeping the disconnect overlay");
                    return;
                }

                // No replacement was found. A restart is requested only when native graph
                // leftovers or a stall remain. Without either, the overlay stays up and nothing is
                // torn down.
                if (HasCaptureGraphResidue || HasExplicitCaptureStall)
                {
                    Logger.Log("VM",
                        "RescanDevices found stale selected capture card while a native graph/transition remains; requesting process restart");
                    PnpTrace.Event(
                        "VM",
                        "RescanDevicesAsync.unvalidated-restart",
                        $"reason=stale-selection graphResidue={HasCaptureGraphResidue} " +
                        $"stall={HasExplicitCaptureStall} selected='{selectedBeforeRefresh.Name}'");
                    RequestNativeProcessRestart(
                        "manual-rescan-no-validated-device", selectedBeforeRefresh.Name);
                    return;
                }

                Logger.Log("VM",
                    "RescanDevices enumeration did not publish the selected capture card; keeping the disconnect overlay and waiting for the next device event");
                return;
            }

            // This falls back to the live selection, which may have changed during the awaits
            // above. It is used only when no validated capture card came back from the refresh.
            var device = SelectedVideoDevice;
            CaptureDevice? reboundCardForRescan = null;
            if (refreshedCard is not null && refreshedCard.IsCaptureCard)
            {
                reboundCardForRescan = refreshedCard;
                device = refreshedCard;
                Logger.Log("VM",
                    $"RescanDevices rebound live capture-card enumeration: '{refreshedCard.Name}'");
                PnpTrace.Event(
                    "VM",
                    "RescanDevicesAsync.rebind-delayed-enumeration",
                    $"name='{refreshedCard.Name}'");
            }

            // Neither a selection nor a match exists. At most one unmatched card may be offered,
            // and only through the confirmation dialog, never by switching directly.
            if (device == null && refreshedCard == null)
            {
                PnpTrace.Event(
                    "VM",
                    "RescanDevicesAsync.no-identity-match",
                    "selected-before-refresh=null");

                var uniqueLateCard = FindUniqueUnmatchedCaptureCard(selectedBeforeRefresh);
                if (uniqueLateCard != null
                    && !_isShowingDeviceDialog
                    && !_isDeviceSwitching)
                {
                    // ADMISSION GATE: a transient arrival can be both unmatched AND momentarily
                    // matching the capture-card shape. Recovering from that raw signal rebuilt
                    // the native graph and produced a second, invalid visible surface.
                    var hydratedCard = await WaitForStableDirectShowCaptureCardAsync(
                        uniqueLateCard,
                        "manual-rescan-unremembered-card",
                        required: true);
                    if (hydratedCard is not null)
                    {
                        Logger.Log("VM",
                            $"Rescan found one stable unremembered capture card '{hydratedCard.Name}'; routing through explicit switch confirmation");
                        PnpTrace.Event(
                            "VM",
                            "RescanDevicesAsync.replacement-prompt",
                            $"name='{hydratedCard.Name}' reason='unremembered-unique'");
                        await ShowDeviceSwitchDialogAsync(hydratedCard);
                    }
                }
                else
                {
                    Logger.Log("VM", "Rescan found devices but no remembered identity match; leaving selection unchanged and waiting for explicit device confirmation");
                }
            }

            // Reaching here means the selection is a capture card but no validated post-refresh
            // instance exists. That happens when DirectShow hydration nulled refreshedCard, or
            // when enumeration returned nothing matching. The flag from above tells these two
            // cases apart in the trace.
            if (device != null && device.IsCaptureCard && refreshedCard == null)
            {
                PnpTrace.Event(
                    "VM",
                    "RescanDevicesAsync.hydration-failed-start-blocked",
                    $"reason={(refreshCardHydrationFailed ? "directshow-hydration-failed" : "no-validated-match")} " +
                    $"selected='{device.Name}'");
                if (HasCaptureGraphResidue || HasExplicitCaptureStall)
                {
                    Logger.Log("VM",
                        "RescanDevices blocked native start while a stale capture graph remains; requesting process restart");
                    PnpTrace.Event(
                        "VM",
                        "RescanDevicesAsync.unvalidated-restart",
                        $"reason=hydration-failed graphResidue={HasCaptureGraphResidue} " +
                        $"stall={HasExplicitCaptureStall} selected='{device.Name}'");
                    RequestNativeProcessRestart(
                        "manual-rescan-hydration-failed", device.Name);
                    return;
                }

                Logger.Log("VM",
                    "RescanDevices blocked native start because no validated post-refresh capture-card instance is available");
                return;
            }
            else if (device != null && device.IsCaptureCard)
            {
                Logger.Log("VM", $"RescanDevices full recovery: '{device.Name}' → exact-session rebuild");
                PnpTrace.Event("VM", "RescanDevicesAsync.L2-escalate",
                    "reason=device-present-but-not-capturing");
                // L2 forced full rebuild — recovery cold-starts
                // filter graph + audio + RenderLoop against the
                // device Windows just re-enumerated. This is the
                // path that actually fixes the camera-down-and-back-
                // up scenario; the lighter Start/StopCaptureAsync
                // RenderLoop-restart-only path can't recover a
                // zombied FrameGrabber because the underlying
                // device handle is dead.
                if (!await SwitchToValidatedNewPhysicalDeviceAsync(
                    reboundCardForRescan ?? device,
                    "manual-rescan",
                    refreshIntent))
                {
                    PnpTrace.Event(
                        "VM",
                        "RescanDevicesAsync.validation-failed",
                        $"name='{device.Name}' intent={refreshIntent}");
                    // Identity validation is in doubt, so a process restart rebuilds
                    // the native graph against whatever device Windows now reports.
                    RequestNativeProcessRestart(
                        "manual-rescan-validation-failed", device.Name);
                    return;
                }
            }
            else if (device == null
                     && _captureService.IsCapturing
                     && !string.IsNullOrEmpty(_captureService.CurrentDeviceName))
            {
                // SelectedVideoDevice got reset (e.g. by an earlier
                // refresh that found filter creation failing) but the
                // native side still thinks it's streaming. Without a
                // matching device there's no OnDeviceChanged in
                // flight to fix it; direct escalation is the only way
                // the user's click does something visible.
                var zombieName = _captureService.CurrentDeviceName;
                Logger.Log("VM",
                    $"★ RescanDevices L2 escalation: zombied native state (streaming='{zombieName}' but SelectedVideoDevice=null, VideoDevices.Count={VideoDevices.Count}) → force StopCapture");
                PnpTrace.Event(
                    "VM",
                    "RescanDevicesAsync.L2-escalate",
                    $"reason=zombied-native-state streaming='{zombieName}' " +
                    $"videoCount={VideoDevices.Count}");
                // The teardown order is highlight work, then signal sleep, recording, replay,
                // audio, and capture last with a 3000 ms limit. The consumers stop before the
                // graph they read from. A failure is logged and swallowed so the trace below still
                // reports the resulting native state.
                try
                {
                    StopHighlightDetectionWork();
                    // Keep the guard up while the zombied capture tears down.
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
                    try { SentrySdk.CaptureException(ex); } catch { }
                }
                PnpTrace.Event(
                    "VM",
                    "RescanDevicesAsync.zombie-cleanup-done",
                    $"isCapturing={_captureService.IsCapturing} " +
                    $"current='{_captureService.CurrentDeviceName ?? "(none)"}'");
            }

            PnpTrace.Event(
                "VM",
                "RescanDevicesAsync.exit",
                $"selected='{SelectedVideoDevice?.Name ?? "(null)"}' " +
                $"isCapturing={_captureService.IsCapturing}");
        }
        catch (NativeRestartRequiredException ex)
        {
            Logger.Error("VM", ex, "RescanDevicesAsync requires process restart");
            RequestNativeProcessRestart("manual-rescan-native-transition", null);
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "RescanDevicesAsync");
            PnpTrace.Event("VM", "RescanDevicesAsync.failed",
                "ex=" + ex.GetType().Name);
            try { SentrySdk.CaptureException(ex); } catch { }
        }
        finally
        {
            // This runs on every exit, including the early returns and restart requests, so the
            // next click is accepted again.
            IsRefreshingDevices = false;
            Interlocked.Exchange(ref _manualRefreshInProgress, 0);
        }
    }

    [RelayCommand]
    private void SelectFilter(int index)
    {
        // Director mode allows only index 0.
        if (IsDirectorMode && index != 0)
        {
            ShowToast(StudioText.Key("s_410679cd32"));
            return;
        }
        // An out-of-range index is ignored without feedback. Any index above 0 requires Pro.
        if (index >= 0 && index < FilterPreset.Presets.Length)
        {
            if (index > 0 && !RequirePro("pro/filter_locked")) return;
            ActiveFilterIndex = index;
            ActiveFilter = FilterPreset.Presets[index];
            OnPropertyChanged(nameof(ActiveFilter));
            // Apply to capture service
            ApplyFilterToCaptureService();
        }
    }

    /// <summary>
    /// Apply the active filter to capture service and render pipeline
    /// </summary>
    public void ApplyFilterToCaptureService()
    {
        // While studio calibration is being synchronized, nothing is applied, so neither the
        // studio nor the capture service receives these values.
        if (_synchronizingStudioCalibration) return;
        // In director mode, values go only to the studio. If the studio is busy, the capture
        // service keeps its previous values.
        if (IsDirectorMode)
        {
            if (!StudioWindow.TrySetPrimaryAdjustments(this,
                new StudioPrimaryAdjustments(
                    (float)ActiveFilter.Brightness,
                    (float)ActiveFilter.Contrast,
                    (float)ActiveFilter.Saturation)))
                ShowToast(StudioText.Busy);
            return;
        }
        _captureService.FilterBrightness = ActiveFilter.Brightness;
        _captureService.FilterContrast = ActiveFilter.Contrast;
        _captureService.FilterSaturation = ActiveFilter.Saturation;
        // Both the managed properties and the native core receive the same three values, each
        // narrowed to float for the native call.
        if (_captureService.UseNativeCore)
        {
            try
            {
                Interop.CaptureCore.cc_set_bcs(
                    (float)ActiveFilter.Brightness,
                    (float)ActiveFilter.Contrast,
                    (float)ActiveFilter.Saturation);
            }
            catch (DllNotFoundException)
            {
                // Native bridge not loaded; _captureService.* updates above
                // are still used by any legacy consumers.
            }
        }
    }

    /// <summary>Set mirror mode (local display only, no redistribution)</summary>
    public void SetMirror(bool mirrored)
    {
        if (IsDirectorMode)
        {
            // A busy studio leaves mirroring unchanged. The notification below is raised anyway so
            // a bound toggle re-reads the actual value.
            if (!StudioWindow.TrySetPrimaryMirror(this, mirrored))
                ShowToast(StudioText.Busy);
            OnPropertyChanged(nameof(IsMirrored));
            return;
        }
        // Outside director mode, only the capture service's flag changes.
        _captureService.IsMirrored = mirrored;
        OnPropertyChanged(nameof(IsMirrored));
    }

    /// <summary>
    /// Manually mark a highlight point
    /// </summary>
    [RelayCommand]
    private void MarkHighlight()
    {
        if (IsDirectorMode)
        {
            // In director mode the save is started without awaiting it, and the Pro check below
            // does not apply.
            _ = StudioWindow.SaveProgramClipFromMainAsync(this, true);
            return;
        }
        if (!RequirePro("pro/highlight_locked")) return;
        TelemetryService.ReportFeatureActionAsync("highlight", "triggered");
        _highlightDetection.MarkHighlight("Manual mark");
        ShowToast(L10n.L("toast/highlight_marked"));
    }

    /// <summary>
    /// Save the last N seconds of replay
    /// </summary>
    [RelayCommand]
    private async Task SaveReplayAsync()
    {
        if (IsDirectorMode)
        {
            await StudioWindow.SaveProgramClipFromMainAsync(this, false);
            return;
        }
        if (!RequirePro("pro/replay_locked")) return;
        // Admission is taken before the optional delay. The same authority is then used for the
        // reserved creation below.
        var reservationAuthority = CaptureMembershipAdmission(WindowsMembershipFeature.Replay);

        TelemetryService.ReportFeatureActionAsync("replay", "triggered");
        // A positive value delays the save by that many seconds, counting down once per second.
        // For example, 3 shows 3, 2, 1 over about 3 s. Storing the source in _hlExtendCts lets it
        // be cancelled from elsewhere, which aborts without saving.
        var extendDelay = HlExtendSeconds;
        if (extendDelay > 0)
        {
            var cts = new CancellationTokenSource();
            _hlExtendCts = cts;
            Logger.Log("Replay", $"Manual save: post-capture delay {extendDelay}s");
            try
            {
                for (var i = extendDelay; i > 0; i--)
                {
                    cts.Token.ThrowIfCancellationRequested();
                    HlExtendCountdown = i;
                    ShowToast(string.Format(L10n.L("status/highlight_extending"), i));
                    await Task.Delay(1000, cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Log("Replay", "Manual save: post-capture delay cancelled");
                HlExtendCountdown = 0;
                _hlExtendCts = null;
                cts.Dispose();
                return;
            }
            finally
            {
                HlExtendCountdown = 0;
                _hlExtendCts = null;
                cts.Dispose();
            }
        }

        ShowToast(L10n.L("toast/replay_saving"));
        string? path;
        try
        {
            // The reservation occupies the focus engine's replay lane until the file-specific
            // work validates the complete output BEFORE the owning job activates it. Highlight
            // maintenance, watermark lists, and success analytics all wait for that owner-bound
            // completion instead of briefly raising the engine's new-highlight ceiling first.
            path = await ExecuteReservedCreationAsync<string?>(
                WindowsMembershipFeature.Replay,
                reservationAuthority,
                () => _instantReplay.SaveReplayAsync(MediaFolderStorage.OutputDirectory(
                    Settings.ReplayDirectory, OrganizeMediaByDate)));
        }
        catch (SelvoNor.Entitlement.CreationReservationException ex)
        {
            ShowCreationAdmissionFailure(ex);
            return;
        }
        catch (OperationCanceledException)
        {
            return;
        }
        if (path != null)
        {
            // The watermark step may return a different path, and the toast, highlight label and
            // file link all use that returned path.
            if (!IsWatermarkRemovalUnlocked)
                path = await _watermarkService.ApplyWatermarkAsync(path);

            if (IsHighlightDetectionEnabled)
            {
                _highlightDetection.MarkHighlight("Manual replay save: " + System.IO.Path.GetFileName(path));
                HighlightCount = _highlightDetection.HighlightCount;
                OnPropertyChanged(nameof(HlHourlySaveCount));
            }

            ShowToast(L10n.L("toast/replay_saved_short") + " — " + System.IO.Path.GetFileName(path), path);
            // Telemetry is reported in milliseconds. Any duration other than 30 or 60 seconds is
            // reported as 15, so Seconds60 sends 60000.
            var replaySeconds = _instantReplay.Duration switch
            {
                ReplayDuration.Seconds30 => 30,
                ReplayDuration.Seconds60 => 60,
                _ => 15
            };
            TelemetryService.ReportFeatureActionAsync("replay", "completed", replaySeconds * 1000, "success");
        }
        else
        {
            TelemetryService.ReportFeatureActionAsync("replay", "failed", null, "error");
            // Surface the real reason instead of a generic "too little footage" (which is
            // misleading when the buffer failed to start or was cleared by a format switch).
            var reason = _instantReplay.StartFailed && !string.IsNullOrEmpty(_instantReplay.StartFailReason)
                ? _instantReplay.StartFailReason
                : L10n.L("toast/replay_save_failed_insufficient");
            ShowToast(reason);
        }
    }

    /// <summary>Toggle highlight detection with first-time guide</summary>
    [RelayCommand]
    private void ToggleHighlight()
    {
        if (IsDirectorMode)
        {
            ShowToast(L10n.L("windows/director/single_view_only"));
            return;
        }
        try
        {
            // First-time users: show guide instead of enabling immediately
            if (!IsHighlightDetectionEnabled &&
                !AppSettings.Instance.Get("HighlightGuideCompleted", false))
            {
                HighlightGuideStep = 0;
                ShowHighlightGuide = true;
                return;
            }

            // Pro is checked only when turning detection on. Turning it off is always allowed.
            if (!IsHighlightDetectionEnabled && !RequirePro("pro/highlight_locked")) return;
            IsHighlightDetectionEnabled = !IsHighlightDetectionEnabled;
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "ToggleHighlight failed");
            try { SentrySdk.CaptureException(ex); } catch { }
        }
    }

    /// <summary>Advance the highlight guide by one step</summary>
    [RelayCommand]
    private void AdvanceHighlightGuide()
    {
        // Guide steps run 0 to 2, and further advances stay at 2.
        if (HighlightGuideStep < 2) HighlightGuideStep++;
    }

    /// <summary>Complete guide and enable highlight detection</summary>
    [RelayCommand]
    private void CompleteHighlightGuide()
    {
        AppSettings.Instance.Set("HighlightGuideCompleted", true);
        ShowHighlightGuide = false;
        HighlightGuideStep = 0;
        // The guide-completed setting is written first. Otherwise ToggleHighlight would see the
        // guide as pending and reopen it instead of enabling detection. In director mode this only
        // shows the single-view toast.
        ToggleHighlight();
    }

    /// <summary>Dismiss the guide without enabling highlight detection</summary>
    [RelayCommand]
    private void DismissHighlightGuide()
    {
        AppSettings.Instance.Set("HighlightGuideCompleted", true);
        ShowHighlightGuide = false;
        HighlightGuideStep = 0;
    }

    /// <summary>Toggle instant replay recording</summary>
    [RelayCommand]
    private async Task ToggleReplayAsync()
    {
        // Last click is always the answer: each click takes a new intent generation, and a
        // switch whose intent is no longer the newest stops at its next check instead of
        // overwriting the newer answer.
        var intent = Interlocked.Increment(ref _singleViewReplayUserIntent);
        // The intent counter was already bumped above. A click rejected here therefore still makes
        // any older pending toggle stop at its next check.
        if (IsDirectorMode || StudioSession.HasOutputOwnership)
        {
            ShowToast(StudioText.Busy);
            return;
        }

        var requestedEnabled = !IsInstantReplayEnabled;
        if (requestedEnabled && !RequirePro("pro/replay_locked"))
            return;

        // Turning replay on needs a committed live capture graph that accepts frames.
        // Without a current publication, turning replay on left a dormant job with its
        // File/Start panel open.
        if (requestedEnabled &&
            (_isDeviceSwitching ||
             Volatile.Read(ref _captureOutputAdmissionClosed) != 0 ||
             _captureService.CaptureCurrentPublication() is null))
        {
            return;
        }

        // The property is set before waiting on the transition lock so the toggle reflects the
        // click at once. Every failed or refused path below sets it back.
        IsInstantReplayEnabled = requestedEnabled;
        await _singleViewReplayTransition.WaitAsync();
        try
        {
            // A newer click owns the outcome. This call leaves the property and settings to it.
            if (intent != Volatile.Read(ref _singleViewReplayUserIntent)) return;
            if (IsDirectorMode || StudioSession.HasOutputOwnership)
            {
                // This resyncs the property to what the engine is actually doing, rather than
                // keeping the requested value.
                IsInstantReplayEnabled = _instantReplay.IsRunning;
                ShowToast(StudioText.Busy);
                return;
            }
            // Re-check on the actual tail step: never attach a second data-job to a
            // generation already admitted into its boundary or already being replaced
            // by a new graph.
            if (requestedEnabled &&
                (_isDeviceSwitching ||
                 Volatile.Read(ref _captureOutputAdmissionClosed) != 0 ||
                 _captureService.CaptureCurrentPublication() is null))
            {
                IsInstantReplayEnabled = false;
                return;
            }

            // When replay is requested while not capturing, nothing starts here. The property and
            // the saved setting still record "on".
            if (requestedEnabled && IsCapturing)
            {
                await StartInstantReplayWithLutTransitionAsync();
                if (intent != Volatile.Read(ref _singleViewReplayUserIntent)) return;
                // Session alive == engine running AND start-error latch clear. The result
                // flags are the durable truth: a failure set them, a success clears them.
                if (_instantReplay.StartFailed)
                {
                    IsInstantReplayEnabled = false;
                    ShowToast(_instantReplay.StartFailReason
                        ?? L10n.L("error/replay_buffer_start_failed"));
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
            // Only the newest intent persists settings, so an older completion cannot overwrite a
            // newer choice.
            if (intent == Volatile.Read(ref _singleViewReplayUserIntent)) SaveSettings();
        }
        catch (Exception ex)
        {
            // A stale failure does not touch the property or show a toast, because the newer
            // click's state would be overwritten.
            if (intent == Volatile.Read(ref _singleViewReplayUserIntent))
            {
                IsInstantReplayEnabled = _instantReplay.IsRunning;
                ShowToast(L10n.L("toast/smart_degrade_replay_failed"));
            }
            Logger.Error("VM", ex, "ToggleReplay failed");
            try { SentrySdk.CaptureException(ex); } catch { }
        }
        finally
        {
            _singleViewReplayTransition.Release();
        }
    }

    /// <summary>Toggle manual game timer</summary>
    [RelayCommand]
    private void ToggleGameTimer()
    {
        // The decision follows the timer's own state, not the bound flag, so the flag is resynced
        // on every toggle.
        if (_gameTimer.IsRunning)
        {
            _gameTimer.Stop();
            IsGameTimerRunning = false;
        }
        else
        {
            _gameTimer.Start();
            IsGameTimerRunning = true;
        }
    }

    /// <summary>
    /// The help dialogs all return quietly when no main window or XamlRoot exists yet.
    /// </summary>
    [RelayCommand]
    private async Task ShowAboutAsync()
    {
        var root = App.MainWindow?.Content.XamlRoot;
        if (root is null) return;
        var dialog = new AboutDialog { XamlRoot = root };
        await DialogHelper.ShowAsync(dialog, null);
    }

    [RelayCommand]
    private async Task ShowShortcutsHelpAsync()
    {
        var root = App.MainWindow?.Content.XamlRoot;
        if (root is null) return;
        var dialog = new ShortcutsHelpDialog { XamlRoot = root };
        await DialogHelper.ShowAsync(dialog, null);
    }

    [RelayCommand]
    private async Task ShowTroubleshootAsync()
    {
        var root = App.MainWindow?.Content.XamlRoot;
        if (root is null) return;
        var dialog = new TroubleshootDialog { XamlRoot = root };
        await DialogHelper.ShowAsync(dialog, null);
    }

    [RelayCommand]
    private async Task ShowHighlightDetailAsync()
    {
        var root = App.MainWindow?.Content.XamlRoot;
        if (root is null) return;
        var dialog = new HighlightDetailDialog(this) { XamlRoot = root };
        await DialogHelper.ShowAsync(dialog, null);
    }

    [RelayCommand]
    private void OpenToastFile()
    {
        // With no file attached to the toast, there is nothing to open.
        if (string.IsNullOrEmpty(ToastFilePath)) return;
        try
        {
            var dir = Path.GetDirectoryName(ToastFilePath);
            // Explorer is asked to select the file itself, with the path quoted so spaces stay in
            // one argument.
            if (dir != null)
                Process.Start("explorer.exe", $"/select,\"{ToastFilePath}\"");
        }
        catch (Exception ex)
        {
            // Only the exception type is logged, not its message.
            Logger.Log("VM", "Open media location failed: " + ex.GetType().Name);
            ShowToast(L10n.L("toast/cannot_open_dir"));
        }
    }

    [RelayCommand]
    private async Task OpenOutputFolderAsync()
    {
        var dir = Settings.OutputDirectory;
        // A missing folder gets its own toast instead of a generic launch failure.
        if (!Directory.Exists(dir))
        {
            ShowToast(L10n.L("error/output_dir_missing"));
            return;
        }
        var launch = await ExternalLaunchOutcome.RunAsync(() => ExplorerLauncher.OpenFolderAsync(dir));
        if (!launch.Succeeded)
        {
            Logger.Log("VM", "Open recording folder failed: " + launch.FailureKind);
            ShowToast(L10n.L("toast/cannot_open_dir"));
        }
    }

    public async Task<bool> TryOpenUpdatePageAsync(Uri uri)
    {
        // A failure (no default handler, refused) must not escape; it is reported
        // through a toast and the result instead.
        var launch = await ExternalLaunchOutcome.RunAsync(() => ExplorerLauncher.OpenAsync(uri));
        if (!launch.Succeeded)
        {
            Logger.Log("InAppUpdater", "Update page could not open: " + launch.FailureKind);
            ShowToast(L10n.L("update/open_page_failed"));
        }
        return launch.Succeeded;
    }
}

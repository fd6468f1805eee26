/*
 * Handles a change in the video device list and decides between three paths: the device that is
 * currently streaming has vanished, the selected device has left the list, or devices have
 * arrived. The two removal paths show the disconnected overlay, wait out a 2000 ms debounce that a
 * later event can cancel through `_disconnectDebounceCts`, then either recover the returning card
 * or tear capture down under `_captureTransitionGate`. The arrival path handles a pending planned
 * launch, a delayed startup camera, a remembered card (reconnect, prompt or skip) or an unknown
 * card (prompt). Because every await lets other events interleave, session snapshots and epochs
 * are taken first and checked again after each wait.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Native;
using SelvoNor.Services;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.System;
using Windows.UI.Core;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// An async void event handler, so overlapping invocations can run at once, each paused at its
    /// own await. Exceptions raised outside the inner catch blocks go to the synchronization
    /// context rather than to the caller.
    /// </summary>
    private async void OnDevicesChanged(object? s, EventArgs e)
    {
        // Refreshed first, before any branch can return early, so every path sees the new presence
        // snapshot.
        RefreshCaptureDevicePresenceSnapshot();

        PnpTrace.Event("VM", "OnDevicesChanged.enter",
            $"video={VideoDevices.Count} audio={_deviceWatcher.AudioDevices.Count} " +
            $"selected='{SelectedVideoDevice?.Name ?? "(none)"}' isCapturing={_captureService.IsCapturing} " +
            $"streaming='{_captureService.CurrentDeviceName ?? "(none)"}' overlay={IsDeviceDisconnected}");

        // Raised on every event whatever branch runs, because any add or remove can change the
        // list count.
        OnPropertyChanged(nameof(HasVideoDevices));

        // ★ STREAMING-LOST detection — ensure the app won't hang when the
        // device is unplugged while in use and recovers immediately.
        // Compares the actual streaming device name (not just
        // SelectedVideoDevice, which can drift to a different physical
        // device via auto-reconnect) against the current VideoDevices list.
        var streamingName = _captureService.CurrentDeviceName;
        // All six conditions must hold. A phone source, an overlay already shown or a pending
        // streaming-lost run each block this path. Example: the stream runs on "Cam A", the list
        // now holds only "Cam B", `IsCurrentStreamingDevice` is false for every entry, and the
        // branch is taken even when `SelectedVideoDevice` still names a device that is present.
        if (!string.IsNullOrEmpty(streamingName)
            && _captureService.IsCapturing
            && !IsPhoneSourceActive
            && !IsDeviceDisconnected
            && !_streamingLostInProgress
            && !VideoDevices.Any(IsCurrentStreamingDevice))
        {
            // Set before the first await so that an event arriving during the 2000 ms delay fails
            // the guard above. The outer finally clears it on every exit, early returns included.
            _streamingLostInProgress = true;
            PnpTrace.Event("VM", "streaming.lost",
                $"device='{streamingName}' remaining={VideoDevices.Count} selected='{SelectedVideoDevice?.Name ?? "(null)"}'");
            Logger.Log("VM", $"★ Streaming device lost (Bug A / ComboBox-race-safe): {streamingName}");
            // Taken before any await. Each later `IsCurrentCaptureSession` check compares against
            // it, and a failed check ends this run without touching capture.
            var detachedSession = CaptureActiveSessionSnapshot();
            // The returned epoch is passed to every `RecoverValidatedCardAsync` call on this path,
            // so a recovery is tied to the detach that started it.
            var physicalRecoveryEpoch = BeginManagedAudioSessionInvalidation(
                SelectedVideoDevice, "streaming-lost");
            PnpTrace.Event("VM", "managed-audio.detach-epoch",
                $"epoch={physicalRecoveryEpoch} name='{streamingName}' path=streaming-lost");

            // Setting `IsDeviceDisconnected` also turns off this branch for later events through
            // the guard above, until something clears the overlay.
            DisconnectedDeviceName = streamingName;
            IsDeviceDisconnected = true;
            _lastCaptureCardName = streamingName;
            BumpConnectionGeneration();
            PnpTrace.Event("VM", "disconnect.overlay.shown", $"name='{streamingName}'");
            ShowDisconnectedToastDedup(streamingName, "streaming-lost");

            // Cancelling the previous source wakes any other handler still waiting in its
            // debounce, and that handler then takes its cancel path. The new source is copied into
            // a local so this await keeps its own token even if the field is replaced later.
            _disconnectDebounceCts?.Cancel();
            _disconnectDebounceCts = new CancellationTokenSource();
            var ct = _disconnectDebounceCts;
            PnpTrace.Event("VM", "streaming-lost.debounce-start", "delay=2000ms");

            try
            {
                try
                {
                    // Task.Delay throws TaskCanceledException when another invocation cancels this
                    // token. That is read as the device coming back within the window.
                    await Task.Delay(2000, ct.Token);
                }
                catch (TaskCanceledException)
                {
                    PnpTrace.Event("VM", "streaming-lost.debounce-cancelled",
                        $"name='{streamingName}'");
                    Logger.Log("VM", $"Streaming-lost debounce cancelled (device came back during 2s): {streamingName}");
                    // The session check comes first. If the session moved on while waiting, the
                    // overlay and recovery are left to whatever replaced it.
                    if (!IsCurrentCaptureSession(detachedSession, "streaming-lost.debounce-cancel"))
                    {
                        PnpTrace.Event("VM", "streaming-lost.cleanup-stale",
                            "phase=debounce-cancel");
                        return;
                    }
                    // Prefers a listed device that matches the current stream, then a card found
                    // again by the streaming name. If neither exists, the run returns with the
                    // overlay still shown.
                    var reappeared = VideoDevices.FirstOrDefault(IsCurrentStreamingDevice)
                        ?? FindStreamingReattachedCard(streamingName);
                    if (reappeared is not null)
                    {
                        await RecoverValidatedCardAsync(
                            reappeared,
                            "streaming-lost-debounce-cancel",
                            physicalRecoveryEpoch);
                    }
                    return;
                }
                // Reached only after the full 2000 ms ran without cancellation.
                if (!IsCurrentCaptureSession(detachedSession, "streaming-lost.post-debounce"))
                {
                    PnpTrace.Event("VM", "streaming-lost.cleanup-stale",
                        "phase=post-debounce");
                    return;
                }

                // The device may have come back without cancelling the token, for example when no
                // other event fired during the wait.
                if (VideoDevices.Any(IsCurrentStreamingDevice))
                {
                    PnpTrace.Event("VM", "streaming-lost.came-back",
                        $"name='{streamingName}'");
                    Logger.Log("VM", $"Streaming device reappeared during debounce: {streamingName}");
                    var reappeared = VideoDevices.FirstOrDefault(IsCurrentStreamingDevice)
                        ?? FindStreamingReattachedCard(streamingName);
                    if (reappeared is not null)
                    {
                        await RecoverValidatedCardAsync(
                            reappeared,
                            "streaming-lost-post-debounce",
                            physicalRecoveryEpoch);
                    }
                    return;
                }

                // Confirmed loss: from here on the stream is torn down rather than recovered.
                PnpTrace.Event("VM", "streaming-lost.cleanup-start",
                    $"name='{streamingName}'");
                Logger.Log("VM", $"★ Confirmed streaming device gone: {streamingName} — full teardown (3s timeout)");
                // The gate is taken before the session check, so the check and the teardown run as
                // one step against other holders of the gate.
                await _captureTransitionGate.WaitAsync();
                try
                {
                    if (!IsCurrentCaptureSession(detachedSession, "streaming-lost.cleanup"))
                    {
                        PnpTrace.Event("VM", "streaming-lost.cleanup-stale",
                            "phase=transition-gate");
                        return;
                    }
                    // Teardown order: highlight work, signal sleep, recording, instant replay,
                    // audio, then capture with a 3000 ms limit. The session is checked again after
                    // the recording and replay stops because those awaits yield.
                    StopHighlightDetectionWork();
                    _signalSleep.Stop();
                    if (IsRecording)
                    {
                        await _recordingService.StopAsync();
                        IsRecording = false;
                        if (!IsCurrentCaptureSession(detachedSession, "streaming-lost.cleanup-recording"))
                        {
                            PnpTrace.Event("VM", "streaming-lost.cleanup-stale",
                                "phase=recording-stopped");
                            return;
                        }
                    }
                    await _instantReplay.StopAsync();
                    if (!IsCurrentCaptureSession(detachedSession, "streaming-lost.cleanup-replay"))
                    {
                        PnpTrace.Event("VM", "streaming-lost.cleanup-stale",
                            "phase=replay-stopped");
                        return;
                    }
                    await _audioService.StopAsync("streaming-lost");
                    await StopCaptureWithTimeoutAsync(3000);
                }
                catch (Exception ex)
                {
                    // Failures are logged and reported but not rethrown. The gate is still
                    // released by the finally, and `_streamingLostInProgress` is cleared by the
                    // outer finally.
                    Logger.Error("VM", ex, "Streaming-lost cleanup");
                    try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                }
                finally { _captureTransitionGate.Release(); }
                PnpTrace.Event("VM", "streaming-lost.done", $"name='{streamingName}'");
            }
            finally
            {
                _streamingLostInProgress = false;
            }
            // Returns so that the selection-based handling below does not run for the same event.
            return; // skip the legacy SelectedVideoDevice-based path below
        }

        // Handle device list changes (original SelectedVideoDevice-based logic)
        if (SelectedVideoDevice != null && !VideoDevices.Contains(SelectedVideoDevice))
        {
            // Entered when the selected device is not in the list by `Contains`, which may miss a
            // device that is only a new instance of the same card. The name and the capture-card
            // flag are read now, because `SelectedVideoDevice` can change across the awaits below.
            var deviceName = SelectedVideoDevice.Name;
            var wasCaptureCard = SelectedVideoDevice.IsCaptureCard;
            Logger.Log("VM", $"Device removed from list: {deviceName} (captureCard={wasCaptureCard})");
            PnpTrace.Event("VM", "OnDevicesChanged.disconnect-branch",
                $"name='{deviceName}' captureCard={wasCaptureCard}");

            // Wakes any handler still waiting in a debounce, so it looks for its device again at
            // once.
            _disconnectDebounceCts?.Cancel();

            if (wasCaptureCard)
            {
                // If the active session does not target the device that left, the event belongs to
                // a session that has already moved on, and no overlay is shown.
                var detachedSession = CaptureActiveSessionSnapshot();
                var detachedDevice = SelectedVideoDevice;
                if (detachedDevice is null ||
                    !SessionTargetsDevice(detachedSession, detachedDevice))
                {
                    PnpTrace.Event("VM", "disconnect.overlay-stale",
                        $"name='{deviceName}' generation={detachedSession.Generation}");
                    return;
                }

                // Handles a list that holds the same physical card under a new object. Under the
                // gate it is selected and validated with the session generation minus one, clamped
                // at zero: generation 5 passes 4, generation 0 passes 0.
                var liveReplacement = VideoDevices.FirstOrDefault(
                    device => IsSameCaptureDevice(device, detachedDevice));
                if (liveReplacement is not null)
                {
                    var replacementValidated = false;
                    await _captureTransitionGate.WaitAsync();
                    try
                    {
                        if (SessionTargetsDevice(detachedSession, detachedDevice) &&
                            VideoDevices.Contains(liveReplacement))
                        {
                            SetRecoverySelectedVideoDevice(
                                liveReplacement,
                                "collection-instance-replaced");
                            replacementValidated = await ValidateAndPublishActiveCaptureDeviceAsync(
                                liveReplacement,
                                "collection-instance-replaced",
                                Math.Max(0, detachedSession.Generation - 1L),
                                expectedDiscriminator: null);
                        }
                    }
                    finally
                    {
                        _captureTransitionGate.Release();
                    }
                    // A validated replacement means only the object reference changed, so there is
                    // no disconnect. If validation fails or is skipped, the normal disconnect
                    // handling below runs.
                    if (replacementValidated)
                    {
                        PnpTrace.Event("VM", "disconnect.reference-churn-ignored",
                            $"name='{deviceName}' generation={detachedSession.Generation}");
                        return;
                    }
                }

                // When the overlay is already up, the current recovery epoch is reused and no
                // second invalidation is started for the same loss.
                var physicalRecoveryEpoch = IsDeviceDisconnected
                    ? _captureSessionRecoveryEpochGate.CurrentEpoch
                    : BeginManagedAudioSessionInvalidation(
                        detachedDevice, "device-watcher-detach");

                DisconnectedDeviceName = deviceName;
                IsDeviceDisconnected = true;
                PnpTrace.Event("VM", "OnDevicesChanged.overlay-shown", $"name='{deviceName}'");
                ShowDisconnectedToastDedup(deviceName, "device-removed");

                // The old source was already cancelled above. This new one lets a later event end
                // this debounce.
                _disconnectDebounceCts = new CancellationTokenSource();
                var ct = _disconnectDebounceCts;

                // Save the device for potential reconnection
                var savedDevice = detachedDevice;

                PnpTrace.Event("VM", "OnDevicesChanged.debounce-start", "delay=2000ms");
                try
                {
                    // The same 2000 ms window as the streaming-lost path. Cancellation means
                    // another device event fired within it.
                    await Task.Delay(2000, ct.Token);
                }
                catch (TaskCanceledException)
                {
                    PnpTrace.Event("VM", "OnDevicesChanged.debounce-cancelled", $"name='{deviceName}'");
                    // Device came back — user reconnected during the 2s window
                    Logger.Log("VM", $"Disconnect debounce cancelled (device came back during 2s window): {deviceName}");
                    // A stale session ends the run here, so recovery cannot act on a session that
                    // has been replaced.
                    if (!IsCurrentCaptureSession(detachedSession, "disconnect.debounce-cancel"))
                    {
                        PnpTrace.Event("VM", "disconnect.cleanup-stale",
                            "phase=debounce-cancel");
                        return;
                    }

                    // Re-select and restart capture
                    var reappearedDevice = VideoDevices.FirstOrDefault(d => IsSameCaptureDevice(d, savedDevice));
                    // The match goes through `IsSameCaptureDevice` against the saved device rather
                    // than object identity, because the watcher may have produced a new object for
                    // the same card.
                    if (reappearedDevice is not null)
                    {
                        await RecoverValidatedCardAsync(
                            reappearedDevice,
                            "debounce-cancel",
                            physicalRecoveryEpoch);
                    }
                    else
                    {
                        // Don't clear the overlay optimistically — let the device
                        // watcher refresh handle detection if the OS needs time.
                        Logger.Log("VM", "Debounce cancelled but no matching device in refreshed list — keeping overlay");
                        PnpTrace.Event("VM", "OnDevicesChanged.debounce-cancel-no-match", $"name='{deviceName}'");
                    }
                    // Returns on both outcomes. With no match, the overlay stays until a later
                    // event finds the card.
                    return;
                }

                if (!IsCurrentCaptureSession(detachedSession, "disconnect.post-debounce"))
                {
                    PnpTrace.Event("VM", "disconnect.cleanup-stale",
                        "phase=post-debounce");
                    return;
                }

                // Check if the device came back — compare by DevicePath, not reference
                var reappeared2 = VideoDevices.FirstOrDefault(d => IsSameCaptureDevice(d, savedDevice));
                // A card that returns without cancelling the debounce is recovered with the same
                // epoch as the cancel path.
                if (reappeared2 is not null)
                {
                    Logger.Log("VM", $"Device came back during debounce: {deviceName}");
                    await RecoverValidatedCardAsync(
                        reappeared2,
                        "post-debounce",
                        physicalRecoveryEpoch);
                    return;
                }

                // Device remains gone
                Logger.Log("VM", $"Device confirmed disconnected: {deviceName}");
                // From here the card is treated as gone: the declined record is cleared and
                // capture is torn down.
                PnpTrace.Event("VM", "OnDevicesChanged.confirmed-gone", $"name='{deviceName}'");

                // If the gone device matches a declined device, clear the declined record
                // so future reconnection (via +) is possible
                if (MatchesDeclinedCaptureCard(savedDevice))
                {
                    // Clears both the name and the path, so a later reconnect of this card is no
                    // longer treated as declined.
                    Logger.Log("VM", $"Clearing declined device record: {_declinedDeviceName}");
                    _declinedDeviceName = null;
                    _declinedDevicePath = null;
                }

                // The same teardown sequence as the streaming-lost path, also under the gate, with
                // the same session checks after the recording and replay stops.
                await _captureTransitionGate.WaitAsync();
                try
                {
                if (!IsCurrentCaptureSession(detachedSession, "disconnect.cleanup"))
                {
                    PnpTrace.Event("VM", "disconnect.cleanup-stale", "phase=transition-gate");
                    return;
                }
                StopHighlightDetectionWork();
                _signalSleep.Stop();
                if (IsRecording)
                {
                    await _recordingService.StopAsync();
                    IsRecording = false;
                    if (!IsCurrentCaptureSession(
                        detachedSession, "disconnect.cleanup-recording"))
                    {
                        PnpTrace.Event("VM", "disconnect.cleanup-stale",
                            "phase=recording-stopped");
                        return;
                    }
                }
                await _instantReplay.StopAsync();
                if (!IsCurrentCaptureSession(
                    detachedSession, "disconnect.cleanup-replay"))
                {
                    PnpTrace.Event("VM", "disconnect.cleanup-stale",
                        "phase=replay-stopped");
                    return;
                }
                await _audioService.StopAsync("device-disconnect");
                await StopCaptureWithTimeoutAsync(3000);
                // Inside the gate the selection is cleared and the overlay state is set, so other
                // gate holders see a consistent disconnected state.
                SetAutomaticallySelectedVideoDevice(null);
                DisconnectedDeviceName = deviceName;
                IsDeviceDisconnected = true;
                IsPririliaDevice = false;
                }
                catch (Exception ex)
                {
                    Logger.Error("VM", ex, "Device disconnect cleanup");
                    try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                }
                finally
                {
                    _captureTransitionGate.Release();
                }
                // Runs after the gate is released, even when the teardown threw. A stale-session
                // return inside the try skips it, because the finally releases the gate and the
                // method then returns. Bumping the generation here marks the end of the detached
                // session.
                SelectedVideoDevice = null;
                DisconnectedDeviceName = deviceName;
                IsDeviceDisconnected = true;
                BumpConnectionGeneration();
            }
            else
            {
                // For a device that is not a capture card there is no debounce or overlay. The
                // selection moves to the first capture card, else to
                // `StartupCameraSelection.Choose`, and stays null if both give none.
                SetAutomaticallySelectedVideoDevice(null);
                var fallback = VideoDevices.FirstOrDefault(d => d.IsCaptureCard)
                    ?? StartupCameraSelection.Choose(VideoDevices);
                if (fallback is not null)
                {
                    SetAutomaticallySelectedVideoDevice(fallback);
                }
            }
        }
        else
        {
            // With no active planned launch, the request is peeked from the store and cached in
            // `_plannedStartupRequest`. While a launch is active, the cached request is used
            // instead.
            var pendingPlannedArrival = _activePlannedCaptureLaunch is null
                ? _plannedCaptureLaunchStore.PeekRequested()
                : _plannedStartupRequest;
            if (_activePlannedCaptureLaunch is null)
            {
                _plannedStartupRequest = pendingPlannedArrival;
            }

            // Applies only to a planned request whose VidPid equals `Ms2130sVidPid` ignoring case
            // and that carries a non-blank device path. Any other request falls through to the
            // checks below.
            if (pendingPlannedArrival is not null &&
                string.Equals(pendingPlannedArrival.VidPid, Ms2130sVidPid, StringComparison.OrdinalIgnoreCase))
            {
                var requestedDevice = pendingPlannedArrival.DeviceIdentity;
                if (!string.IsNullOrWhiteSpace(requestedDevice.DevicePath))
                {
                    // An exact match needs both `IsExactMs2130s` and the same device path,
                    // compared ignoring case.
                    var exactDevice = VideoDevices.FirstOrDefault(device =>
                        IsExactMs2130s(device) &&
                        string.Equals(
                            device.DevicePath,
                            pendingPlannedArrival.DeviceIdentity.DevicePath,
                            StringComparison.OrdinalIgnoreCase));
                    var selectedExact = SelectedVideoDevice?.DevicePath is string selectedPath &&
                        string.Equals(selectedPath,
                            pendingPlannedArrival.DeviceIdentity.DevicePath,
                            StringComparison.OrdinalIgnoreCase);
                    // With no exact device and no selection, the expiry fallback is scheduled.
                    // With an exact device and no selection, that device is selected. In every
                    // other case the method logs and returns, so while such a request is pending,
                    // remembered-card and prompt handling never run.
                    if (exactDevice is null && SelectedVideoDevice is null)
                        SchedulePlannedStartupExpiryFallback(pendingPlannedArrival);
                    if (exactDevice is not null && SelectedVideoDevice is null)
                    {
                        Logger.Log("PlannedLaunch",
                            $"delayed exact startup device arrived path='{exactDevice.DevicePath}'");
                        SetAutomaticallySelectedVideoDevice(exactDevice);
                        return;
                    }

                    Logger.Log("PlannedLaunch",
                        $"exact startup device still pending path='{pendingPlannedArrival.DeviceIdentity.DevicePath}' " +
                        $"found={exactDevice is not null} selectedExact={selectedExact}");
                    return;
                }
            }

            // A delayed startup camera selection takes priority over card reconnects and prompts.
            if (TrySelectDelayedStartupCamera())
                return;

            // Not a disconnect — check for new capture card connection
            var rememberedCard = VideoDevices.FirstOrDefault(d =>
                d.IsCaptureCard &&
                !IsSameCaptureDevice(d, SelectedVideoDevice) &&
                MatchesRememberedCaptureCard(d));

            // `rememberedCard` is the first capture card that differs from the selection and
            // matches the remembered card. What follows handles four cases: already streaming it,
            // no selection, declined, or reconnect/prompt.
            if (rememberedCard is not null)
            {
                // Skips the card when capture is running on it with no overlay and a selection
                // present.
                if (_captureService.IsCapturing &&
                    !IsDeviceDisconnected &&
                    SelectedVideoDevice is not null &&
                    !string.IsNullOrEmpty(_captureService.CurrentDeviceName) &&
                    IsCurrentStreamingDevice(rememberedCard))
                {
                    PnpTrace.Event("VM", "connect.skip",
                        $"reason='already-running-and-selected' name='{rememberedCard.Name}'");
                }
                else if (SelectedVideoDevice is null)
                {
                    // With nothing selected, the card is recovered. The coordinator generation and
                    // device key are recorded before the stability wait so that a session change
                    // during it can be detected.
                    PnpTrace.Event("VM", "recovery.reassign",
                        $"name='{rememberedCard.Name}' wasCapturing={_captureService.IsCapturing} " +
                        $"currentDevice='{_captureService.CurrentDeviceName ?? "(none)"}' overlay={IsDeviceDisconnected}");
                    Logger.Log("VM", $"★ Recovery reassign (stable-instance gate): {rememberedCard.Name}");
                    var physicalRecoveryEpoch = _deviceSessionCoordinator.CurrentGeneration;
                    var queueKey = _deviceSessionCoordinator.CurrentDeviceKey;

                    // Recovery still needs a stable hardware identity before
                    // the card is promoted into a capture startup.
                    var stableCard = await WaitForStableDirectShowCaptureCardAsync(
                        rememberedCard,
                        "recovery-reassign",
                        autoCapture: true);
                    // A null result means the hardware identity did not settle. The next device
                    // event can try again.
                    if (stableCard is null)
                    {
                        PnpTrace.Event("VM", "recovery.reassign.deferred",
                            $"name='{rememberedCard.Name}' reason='hardware-identity-not-stable'");
                        Logger.Log("VM", $"Recovery deferred for '{rememberedCard.Name}': hardware identity not stable");
                        return;
                    }

                    // After the wait, the run continues only if the device session is unchanged,
                    // the selection is still null and no switch is running.
                    if (!ContinueCurrentDeviceSession(
                            physicalRecoveryEpoch,
                            queueKey,
                            "recovery-reassign-stabilized") ||
                        SelectedVideoDevice is not null ||
                        _isDeviceSwitching)
                        return;

                    // The compare-exchange from 0 to 1 lets one invocation own the reassign.
                    // Others skip, and the finally resets the flag to 0 whether recovery succeeds
                    // or throws.
                    if (Interlocked.CompareExchange(ref _recoveryReassignInProgress, 1, 0) != 0)
                    {
                        PnpTrace.Event("VM", "recovery.reassign.concurrent-skip",
                            $"name='{stableCard.Name}' reason='stable-owner-active'");
                        return;
                    }
                    try
                    {
                        // Cancels a pending debounce so that a handler still waiting on this card
                        // does not act on it as well. The success toast appears only when recovery
                        // returns true.
                        _disconnectDebounceCts?.Cancel();
                        if (await RecoverValidatedCardAsync(
                                stableCard,
                                "recovery-reassign",
                                _captureSessionRecoveryEpochGate.CurrentEpoch,
                                false,
                                true))
                        {
                            ShowAutoRecoveredToastDedup("recovery-reassign");
                        }
                    }
                    finally
                    {
                        Volatile.Write(ref _recoveryReassignInProgress, 0);
                    }
                }
                else if (MatchesDeclinedCaptureCard(rememberedCard))
                {
                    // Declined cards are only logged. The declined record is cleared when that
                    // card is confirmed gone in the removal path above.
                    Logger.Log("VM", $"Skipping auto-reconnect to declined device: {rememberedCard.Name}");
                }
                else
                {
                    // Guard: don't start a reconnect if a switch is already in progress.
                    // This prevents the duplicate-trigger cascade where OnDevicesChanged
                    // and the post-stable poll both try to restart the same device.
                    if (_isDeviceSwitching && SelectedVideoDevice is not null &&
                        IsSameCaptureDevice(SelectedVideoDevice, rememberedCard))
                    {
                        // Avoids a second restart when a switch to this same card is already in
                        // progress.
                        return;
                    }
                    // User is on built-in camera (NOT recovering from disconnect)
                    // AND hasn't dismissed the prompt this session → prompt instead
                    // of auto-switching. User explicitly chose built-in, so
                    // don't silently hijack them.
                    if (SelectedVideoDevice is not null &&
                        SelectedVideoDevice.IsBuiltInCamera &&
                        !SelectedVideoDevice.IsCaptureCard &&
                        !IsDeviceDisconnected &&
                        !_switchPromptDismissedThisSession)
                    {
                        // The prompt is shown only when all five conditions hold: a selection
                        // exists, it is a built-in camera, it is not a capture card, there is no
                        // overlay, and the prompt was not dismissed this session.
                        Logger.Log("VM", $"Built-in → card prompt required (Fix F): {rememberedCard.Name}");
                        PnpTrace.Event("VM", "OnDevicesChanged.prompt-gate",
                            $"name='{rememberedCard.Name}' currentBuiltIn=true overlay=false session-dismissed=false");
                        // Show the picker to the user — they explicitly chose built-in
                        // earlier (or App default), so don't silently switch.
                        ScheduleStableCaptureCardPrompt(rememberedCard);
                    }
                    else
                    {
                        // Auto-reconnect: user reconnected a known card — don't make them click +.
                        // Reconnect even while capturing.
                        Logger.Log("VM", $"Auto-reconnecting to known card: {rememberedCard.Name}");
                        // The reason string is chosen in order: overlay shown gives
                        // "recovery-from-overlay", otherwise a prompt dismissed this session gives
                        // "session-dismissed", otherwise "not-builtin".
                        PnpTrace.Event("VM", "OnDevicesChanged.auto-reconnect-start",
                            $"name='{rememberedCard.Name}' reason=" + (IsDeviceDisconnected ? "recovery-from-overlay" : _switchPromptDismissedThisSession ? "session-dismissed" : "not-builtin"));
                        // The selection, generation, device key and recovery epoch are all
                        // captured before the 1500 ms delay. Recovery later uses this epoch, not a
                        // newer one.
                        var selectionBeforeReconnect = SelectedVideoDevice;
                        var physicalRecoveryEpoch = _deviceSessionCoordinator.CurrentGeneration;
                        var queueKey = _deviceSessionCoordinator.CurrentDeviceKey;
                        var recoveryValidationEpoch = _captureSessionRecoveryEpochGate.CurrentEpoch;

                        await Task.Delay(1500); // Let device finish enumerating

                        if (!ContinueCurrentDeviceSession(
                                physicalRecoveryEpoch,
                                queueKey,
                                "auto-reconnect-delay"))
                            return;

                        // Counts as changed when the selection went from null to a device, or from
                        // one device to a different one. A selection cleared to null is not
                        // counted. Example: "Cam A" before and "Cam B" after gives true, "Cam A"
                        // before and null after gives false.
                        var selectionChangedDuringReconnect =
                            (selectionBeforeReconnect is null && SelectedVideoDevice is not null) ||
                            (selectionBeforeReconnect is not null &&
                             SelectedVideoDevice is not null &&
                             !IsSameCaptureDevice(selectionBeforeReconnect, SelectedVideoDevice));
                        if (_isDeviceSwitching || selectionChangedDuringReconnect)
                        {
                            PnpTrace.Event("VM", "OnDevicesChanged.auto-reconnect-stale",
                                $"name='{rememberedCard.Name}' switching={_isDeviceSwitching} " +
                                $"selectionChanged={selectionChangedDuringReconnect}");
                            return;
                        }

                        // Refresh from the device watcher snapshot once more before starting.
                        var current = VideoDevices.FirstOrDefault(device =>
                            IsSameCaptureDevice(device, rememberedCard));
                        // The card is looked up again in the current list and waited on for
                        // stability. It becomes null if it vanished or never stabilized.
                        if (current is not null)
                        {
                            current = await WaitForStableDirectShowCaptureCardAsync(
                                current,
                                "auto-reconnect",
                                autoCapture: true);
                        }

                        // Computed again because the stability wait is a second await, during
                        // which the selection may have changed.
                        selectionChangedDuringReconnect =
                            (selectionBeforeReconnect is null && SelectedVideoDevice is not null) ||
                            (selectionBeforeReconnect is not null &&
                             SelectedVideoDevice is not null &&
                             !IsSameCaptureDevice(selectionBeforeReconnect, SelectedVideoDevice));
                        if (!ContinueCurrentDeviceSession(
                                physicalRecoveryEpoch,
                                queueKey,
                                "auto-reconnect-stabilized") ||
                            _isDeviceSwitching ||
                            selectionChangedDuringReconnect)
                            return;

                        if (current is not null)
                        {
                            // The success toast appears only when recovery returns true.
                            if (await RecoverValidatedCardAsync(
                                current,
                                "auto-reconnect",
                                recoveryValidationEpoch))
                                ShowAutoRecoveredToastDedup("auto-reconnect");
                        }
                        else
                            PnpTrace.Event("VM", "OnDevicesChanged.auto-reconnect-gone", $"name='{rememberedCard.Name}' (vanished during 1.5s wait)");
                    }
                }
            }
            else
            {
                // No remembered card matched, so the capture cards are passed to the prompt
                // selector. Its chosen index is used, else its deferred index. If both are null,
                // there is no prompt.
                var newCards = VideoDevices.Where(d => d.IsCaptureCard).ToList();
                var promptSelection = SelectCaptureCardPromptCandidate(newCards);
                var promptIndex = promptSelection.SelectedIndex ?? promptSelection.DeferredIndex;
                if (promptIndex is null)
                {
                    // Ambiguous, Usb2OnlyDeferred and every other kind each map to their own
                    // reason. Any pending prompt is cancelled with that reason.
                    var reason = promptSelection.Kind switch
                    {
                        CaptureCardPromptSelectionKind.Ambiguous =>
                            "ambiguous-physical-cards",
                        CaptureCardPromptSelectionKind.Usb2OnlyDeferred =>
                            "ms2130-usb2-only",
                        _ => "no-unmatched-card"
                    };
                    CancelStableCaptureCardPrompt(reason);
                    PnpTrace.Event("VM", "OnDevicesChanged.prompt-skipped",
                        $"reason='{reason}' physicalCards={promptSelection.PhysicalCardCount}");
                }
                else
                {
                var newCard = newCards[promptIndex.Value];
                // A dialog, a switch or a manual refresh in progress is only traced here. The
                // prompt is still scheduled on the next line in every case.
                if (_isShowingDeviceDialog || _isDeviceSwitching || Volatile.Read(ref _manualRefreshInProgress) != 0)
                {
                    PnpTrace.Event("VM", "OnDevicesChanged.prompt-deferred",
                        $"name='{newCard.Name}' dialog={_isShowingDeviceDialog} " +
                        $"switching={_isDeviceSwitching} manualRefresh={Volatile.Read(ref _manualRefreshInProgress) != 0}");
                }
                ScheduleStableCaptureCardPrompt(newCard);
                }
            }
        }
    }
}

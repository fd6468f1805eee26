using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.UI.Dispatching;
using Windows.Graphics.Capture;
using Windows.Media.Audio;
using Windows.Media.Render;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using WinRT.Interop;
using Microsoft.UI.Xaml;
using Windows.Media;
using Windows.Storage.Streams;
using System.Drawing;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Net.Http;
using Windows.Graphics.Imaging;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using WindowsAudioSessionState = Windows.Media.Audio.AudioGraphSettings;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using SelvoNor.Interop;
using NAudio.Wave;
using Microsoft.Win32.SafeHandles;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics.Display;
using Windows.Devices.Display;
using SelvoNor.CoreLogic;
using UiColor = Windows.UI.Color;
using DXGI = Vortice.DXGI;
using D3D = Vortice.Direct3D;
using D3D11 = Vortice.Direct3D11;
using MF = Vortice.MediaFoundation;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Runs as an async void event handler, so exceptions escaping the awaited steps outside the
    /// try/catch blocks are not returned to any caller. Every branch ends in a return, so one
    /// invocation handles at most one of: streaming lost, selected device removed, planned launch
    /// pending, delayed startup camera, remembered card reconnect, or unmatched-card prompt.
    /// </summary>
    private async void OnDevicesChanged(object? s, EventArgs e)
    {
        // Snapshot capture-device presence before any branch below acts on it.
        RefreshCaptureDevicePresenceSnapshot();

        // State diagnostics.
        PnpTrace.Event("VM", "OnDevicesChanged.enter",
            $"video={VideoDevices.Count} audio={_deviceWatcher.AudioDevices.Count} " +
            $"selected='{SelectedVideoDevice?.Name ?? "(none)"}' isCapturing={_captureService.IsCapturing} " +
            $"streaming='{_captureService.CurrentDeviceName ?? "(none)"}' overlay={IsDeviceDisconnected}");

        // Raised on every device change, before any branch can return, so bindings on
        // HasVideoDevices refresh even when a later branch exits early.
        OnPropertyChanged(nameof(HasVideoDevices));

        // Streaming-lost detection is independent of SelectedVideoDevice: the device of the
        // actually-running session (_captureService.CurrentDeviceName) is compared against the
        // live VideoDevices collection, so a transitional ComboBox state cannot mask a real
        // disconnect. Skipped while a phone source is active, while the disconnect overlay is
        // already shown, or while another streaming-lost pass is running.
        var streamingName = _captureService.CurrentDeviceName;
        if (!string.IsNullOrEmpty(streamingName)
            && _captureService.IsCapturing
            && !IsPhoneSourceActive
            && !IsDeviceDisconnected
            && !_streamingLostInProgress
            && !VideoDevices.Any(IsCurrentStreamingDevice))
        {
            // Set before the first await so a second device-change event arriving during the
            // debounce or teardown fails the guard above and does not start a parallel
            // streaming-lost pass. The outer finally clears it on every exit path.
            _streamingLostInProgress = true;
            PnpTrace.Event("VM", "streaming.lost",
                $"device='{streamingName}' remaining={VideoDevices.Count} " +
                $"selected='{SelectedVideoDevice?.Name ?? "(null)"}'");
            Logger.Log("VM", $"★ Streaming device lost (Bug A / ComboBox-race-safe): {streamingName}");

            // The session snapshot is taken before any await. Each later IsCurrentCaptureSession
            // check compares against it, so this pass abandons its work once another path has
            // replaced the session.
            var detachedSession = CaptureActiveSessionSnapshot();
            // ★ Invalidate the managed-audio session now — the old capture is gone. Any stale
            // recovery task holding the old epoch will see a mismatch and abort.
            var physicalRecoveryEpoch = BeginManagedAudioSessionInvalidation(
                SelectedVideoDevice,
                "streaming-lost");
            PnpTrace.Event("VM", "managed-audio.detach-epoch",
                $"epoch={physicalRecoveryEpoch} name='{streamingName}' path=streaming-lost");

            // The overlay name and flag are set before the debounce. That makes
            // IsDeviceDisconnected true for any re-entrant event, which also blocks this branch
            // from running again.
            DisconnectedDeviceName = streamingName;
            IsDeviceDisconnected = true;
            _lastCaptureCardName = streamingName;
            // Bumps the connection generation right away so work keyed to the previous generation
            // can tell the connection has changed.
            BumpConnectionGeneration();
            PnpTrace.Event("VM", "disconnect.overlay.shown", $"name='{streamingName}'");

            // ★ One toast per disconnect.
            ShowDisconnectedToastDedup(streamingName, "streaming-lost");

            // ★ 2s debounce absorbs brief USB disconnect/reconnect cycles so a transient
            // drop does not kill the running session.
            _disconnectDebounceCts?.Cancel();
            // Each pass gets a fresh token source. A later device-change event cancels it through
            // the Cancel call above or in the removal branch, which sends this pass into the
            // debounce-cancelled path.
            _disconnectDebounceCts = new System.Threading.CancellationTokenSource();
            // A local copy is kept because the field may be replaced by a later pass while this
            // one is awaiting.
            var disconnectCts = _disconnectDebounceCts;
            PnpTrace.Event("VM", "streaming-lost.debounce-start", "delay=2000ms");
            try
            {
                try
                {
                    // If the token is cancelled, the delay throws TaskCanceledException and
                    // control goes to the recovery path below. If it completes normally, the
                    // device is treated as possibly gone and rechecked.
                    await Task.Delay(2000, disconnectCts.Token);
                }
                catch (TaskCanceledException)
                {
                    PnpTrace.Event("VM", "streaming-lost.debounce-cancelled",
                        $"name='{streamingName}'");
                    Logger.Log("VM", $"Streaming-lost debounce cancelled (device came back during 2s): {streamingName}");
                    // Cancellation alone does not prove this pass still owns the session. A newer
                    // session means recovery belongs to whoever created it.
                    if (!IsCurrentCaptureSession(detachedSession, "streaming-lost.debounce-cancel"))
                    {
                        PnpTrace.Event("VM", "streaming-lost.cleanup-stale", "phase=debounce-cancel");
                        return;
                    }

                    // ★ Handoff: same card may come back as a different instance after a brief disconnect.
                    var reBack = VideoDevices.FirstOrDefault(IsCurrentStreamingDevice)
                        ?? FindStreamingReattachedCard(streamingName);
                    // When neither the original instance nor a reattached card is found, the
                    // overlay stays up and the teardown is skipped, because the cancel path
                    // returns without cleanup.
                    if (reBack != null)
                        await RecoverValidatedCardAsync(
                            reBack,
                            "streaming-lost-debounce-cancel",
                            physicalRecoveryEpoch);
                    // The epoch from BeginManagedAudioSessionInvalidation is passed to recovery so
                    // that a recovery started under an older epoch can detect the mismatch.
                    return;
                }
                if (!IsCurrentCaptureSession(detachedSession, "streaming-lost.post-debounce"))
                {
                    PnpTrace.Event("VM", "streaming-lost.cleanup-stale", "phase=post-debounce");
                    return;
                }

                // Recheck: did the streaming device come back during the debounce window?
                if (VideoDevices.Any(IsCurrentStreamingDevice))
                {
                    PnpTrace.Event("VM", "streaming-lost.came-back", $"name='{streamingName}'");
                    Logger.Log("VM", $"Streaming device reappeared during debounce: {streamingName}");
                    // The Any check above guarantees the first lookup finds a device. The fallback
                    // only matters if the collection changes between the two calls.
                    var back = VideoDevices.FirstOrDefault(IsCurrentStreamingDevice)
                        ?? FindStreamingReattachedCard(streamingName);
                    if (back != null)
                        await RecoverValidatedCardAsync(
                            back,
                            "streaming-lost-post-debounce",
                            physicalRecoveryEpoch);
                    return;
                }

                PnpTrace.Event("VM", "streaming-lost.cleanup-start", $"name='{streamingName}'");
                Logger.Log("VM", $"★ Confirmed streaming device gone: {streamingName} — full teardown (3s timeout)");
                // Teardown is serialized with other capture transitions. The session is checked
                // again after acquiring the gate, because the wait can be long enough for another
                // path to take over.
                await _captureTransitionGate.WaitAsync();
                try
                {
                    if (!IsCurrentCaptureSession(detachedSession, "streaming-lost.cleanup"))
                    {
                        PnpTrace.Event("VM", "streaming-lost.cleanup-stale", "phase=transition-gate");
                        return;
                    }
                    // Stop order is highlights, signal sleep, recording, replay, audio, then
                    // capture. Session checks run between the awaited stops so a takeover
                    // mid-teardown halts further stopping.
                    StopHighlightDetectionWork();
                    _signalSleep.Stop();
                    if (IsRecording)
                    {
                        await _recordingService.StopAsync();
                        // IsRecording is cleared only after StopAsync returns. If StopAsync
                        // throws, the flag stays true and the catch below logs the error.
                        IsRecording = false;
                        if (!IsCurrentCaptureSession(detachedSession, "streaming-lost.cleanup-recording"))
                        {
                            PnpTrace.Event("VM", "streaming-lost.cleanup-stale", "phase=recording-stopped");
                            return;
                        }
                    }
                    await _instantReplay.StopAsync();
                    if (!IsCurrentCaptureSession(detachedSession, "streaming-lost.cleanup-replay"))
                    {
                        PnpTrace.Event("VM", "streaming-lost.cleanup-stale", "phase=replay-stopped");
                        return;
                    }
                    // ★ Ordering: audio first (cuts independent COM resource), then capture.
                    await _audioService.StopAsync("streaming-lost");
                    // Capture stop is bounded at 3000 ms so a hung device driver cannot hold
                    // _captureTransitionGate indefinitely.
                    await StopCaptureWithTimeoutAsync(3000);
                }
                catch (Exception ex)
                {
                    Logger.Error("VM", ex, "Streaming-lost cleanup");
                    try
                    {
                        // Reporting is wrapped so a Sentry failure cannot escape into the async
                        // void handler.
                        Sentry.SentrySdk.CaptureException(ex);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    // The gate is released in finally, including on the early stale returns, so
                    // later transitions are never blocked.
                    _captureTransitionGate.Release();
                }

                PnpTrace.Event("VM", "streaming-lost.done", $"name='{streamingName}'");
            }
            finally
            {
                // ★ ALWAYS release the streaming-lost guard (all exit paths).
                _streamingLostInProgress = false;
            }
            // The streaming-lost branch never falls through to the selection-removal logic, even
            // when the selected device was also removed.
            return;
        }

        // This branch catches every removal of SelectedVideoDevice, regardless of whether the
        // capture session name agrees; the session-identity guards below filter out stale cases.
        if (SelectedVideoDevice != null && !VideoDevices.Contains(SelectedVideoDevice))
        {
            var deviceName = SelectedVideoDevice.Name;
            // The name and kind are copied before any await, because SelectedVideoDevice can
            // change or become null while this branch is suspended.
            var isCapCard = SelectedVideoDevice.IsCaptureCard;

            Logger.Log("VM", $"Device removed from list: {deviceName} (captureCard={isCapCard})");
            PnpTrace.Event("VM", "OnDevicesChanged.disconnect-branch",
                $"name='{deviceName}' captureCard={isCapCard}");

            // Cancels any pending debounce from an earlier pass, which routes that pass into its
            // cancel-and-recover path.
            _disconnectDebounceCts?.Cancel();

            if (isCapCard)
            {
                var detachedSession = CaptureActiveSessionSnapshot();
                // Identity guard must match the exact model/path/index slot.
                // A stale combo-selection name match is not a valid detach session.
                var detachedDevice = SelectedVideoDevice;
                // Only a session that targets exactly this device counts as a detach. Otherwise
                // the branch returns without showing the overlay.
                if (detachedDevice == null || !SessionTargetsDevice(detachedSession, detachedDevice))
                {
                    PnpTrace.Event("VM", "disconnect.overlay-stale",
                        $"name='{deviceName}' generation={detachedSession.Generation}");
                    return;
                }

                // Two objects for the same physical device are not a detach. Preserve the
                // active session and revalidate only the live instance.
                var liveReplacement = VideoDevices.FirstOrDefault(device =>
                    IsSameCaptureDevice(device, detachedDevice));
                // A different object for the same physical device means the collection rebuilt its
                // entries. The handler tries to adopt that object as the live device instead of
                // tearing down the session.
                if (liveReplacement != null)
                {
                    var replacementValidated = false;
                    await _captureTransitionGate.WaitAsync();
                    try
                    {
                        // Both conditions are rechecked inside the gate, because the await on
                        // WaitAsync can let the session or collection change.
                        if (SessionTargetsDevice(detachedSession, detachedDevice)
                            && VideoDevices.Contains(liveReplacement))
                        {
                            SetRecoverySelectedVideoDevice(
                                liveReplacement, "collection-instance-replaced");
                            // The generation passed is one less than the snapshot's and clamped at
                            // zero. For example, generation 5 passes 4, and generation 0 passes 0
                            // rather than -1.
                            replacementValidated = await ValidateAndPublishActiveCaptureDeviceAsync(
                                liveReplacement,
                                "collection-instance-replaced",
                                Math.Max(0L, detachedSession.Generation - 1L));
                        }
                    }
                    finally
                    {
                        _captureTransitionGate.Release();
                    }

                    // If validation fails, execution falls through to the detach handling below
                    // even though a replacement object exists.
                    if (replacementValidated)
                    {
                        PnpTrace.Event("VM",
                            "disconnect.reference-churn-ignored",
                            $"name='{deviceName}' generation={detachedSession.Generation}");
                        return;
                    }
                }

                // ★ Advance the managed-audio epoch immediately for a true detach,
                // before the 2s debounce. If the overlay is already shown, keep the
                // current epoch.
                var physicalRecoveryEpoch = IsDeviceDisconnected
                    ? _captureSessionRecoveryEpochGate.CurrentEpoch
                    : BeginManagedAudioSessionInvalidation(
                        detachedDevice,
                        "device-watcher-detach");
                DisconnectedDeviceName = deviceName;
                IsDeviceDisconnected = true;
                PnpTrace.Event("VM", "OnDevicesChanged.overlay-shown", $"name='{deviceName}'");

                // ★ Show the disconnect toast BEFORE the 2s debounce so the user sees it
                // right away; the debounce-cancel path handles reconnects.
                ShowDisconnectedToastDedup(deviceName, "device-removed");

                // This token source is not disposed here and replaces the previous field value,
                // which was cancelled above.
                _disconnectDebounceCts = new CancellationTokenSource();
                var cts = _disconnectDebounceCts;
                // A separate reference is kept for matching after the delay, because
                // SelectedVideoDevice may be changed by other paths in the meantime.
                var savedDevice = detachedDevice;

                PnpTrace.Event("VM", "OnDevicesChanged.debounce-start", "delay=2000ms");
                try
                {
                    await Task.Delay(2000, cts.Token);
                }
                catch (TaskCanceledException)
                {
                    PnpTrace.Event("VM", "OnDevicesChanged.debounce-cancelled",
                        $"name='{deviceName}'");
                    Logger.Log("VM", $"Disconnect debounce cancelled (device came back during 2s window): {deviceName}");
                    if (!IsCurrentCaptureSession(detachedSession, "disconnect.debounce-cancel"))
                    {
                        PnpTrace.Event("VM", "disconnect.cleanup-stale", "phase=debounce-cancel");
                        return;
                    }

                    // ★ Device came back during the window: recover the same device without
                    // a full teardown. A confirmed unplug still performs full cleanup.
                    var reBack = VideoDevices.FirstOrDefault(d =>
                        IsSameCaptureDevice(d, savedDevice));
                    if (reBack != null)
                    {
                        await RecoverValidatedCardAsync(
                            reBack, "debounce-cancel", physicalRecoveryEpoch);
                    }
                    else
                    {
                        // The overlay and flags stay as they were. Only a later device-change
                        // event can recover or tear down from this state.
                        Logger.Log("VM", "Debounce cancelled but no matching device in refreshed list — keeping overlay");
                        PnpTrace.Event("VM", "OnDevicesChanged.debounce-cancel-no-match",
                            $"name='{deviceName}'");
                    }
                    return;
                }
                if (!IsCurrentCaptureSession(detachedSession, "disconnect.post-debounce"))
                {
                    PnpTrace.Event("VM", "disconnect.cleanup-stale", "phase=post-debounce");
                    return;
                }

                // Debounce elapsed — check once more whether the device is back
                var stillBack = VideoDevices.FirstOrDefault(d =>
                    IsSameCaptureDevice(d, savedDevice));
                if (stillBack != null)
                {
                    Logger.Log("VM", $"Device came back during debounce: {deviceName}");
                    await RecoverValidatedCardAsync(
                        stillBack, "post-debounce", physicalRecoveryEpoch);
                    return;
                }

                Logger.Log("VM", $"Device confirmed disconnected: {deviceName}");
                PnpTrace.Event("VM", "OnDevicesChanged.confirmed-gone", $"name='{deviceName}'");

                // Clear the user-declined record so that when the declined card comes back
                // later (unplug + replug), the app can auto-reconnect it.
                if (MatchesDeclinedCaptureCard(savedDevice))
                {
                    Logger.Log("VM", $"Clearing declined device record: {_declinedDeviceName}");
                    _declinedDeviceName = null;
                    _declinedDevicePath = null;
                }

                // Stop synchronously and show the overlay.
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
                        if (!IsCurrentCaptureSession(detachedSession, "disconnect.cleanup-recording"))
                        {
                            PnpTrace.Event("VM", "disconnect.cleanup-stale", "phase=recording-stopped");
                            return;
                        }
                    }
                    await _instantReplay.StopAsync();
                    if (!IsCurrentCaptureSession(detachedSession, "disconnect.cleanup-replay"))
                    {
                        PnpTrace.Event("VM", "disconnect.cleanup-stale", "phase=replay-stopped");
                        return;
                    }

                    // ★ Stop audio first so it releases the capture device BEFORE
                    // capture is stopped.
                    await _audioService.StopAsync("device-disconnect");

                    await StopCaptureWithTimeoutAsync(3000);

                    // A confirmed physical detach clears the automatic active target.
                    SetAutomaticallySelectedVideoDevice(null);

                    // The overlay state is set again inside the gate, after the stops, in case a
                    // stop path changed it.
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

                // These assignments run even after a caught cleanup exception, so the UI always
                // ends in the disconnected state for a confirmed detach. A stale return inside the
                // try skips them.
                SelectedVideoDevice = null;
                DisconnectedDeviceName = deviceName;
                IsDeviceDisconnected = true;
                // The second generation bump marks the confirmed teardown as separate from the
                // earlier overlay stage.
                BumpConnectionGeneration();
            }
            else
            {
                // A non-capture device is dropped without a debounce or teardown, and the handler
                // falls back to a capture card first, then the startup camera choice. If there is
                // no fallback, the automatic selection stays null.
                SetAutomaticallySelectedVideoDevice(null);
                // Non-capture device: prefer a capture card, else the startup camera choice
                var fallback = VideoDevices.FirstOrDefault(d => d.IsCaptureCard)
                    ?? StartupCameraSelection.Choose(VideoDevices);
                if (fallback != null)
                    SetAutomaticallySelectedVideoDevice(fallback);
            }
            return;
        }

        // While a planned launch is active, the cached request is used. Otherwise the store is
        // peeked and the cache refreshed, which can set it to null when nothing is requested.
        var plannedPending = _activePlannedCaptureLaunch is not null
            ? _plannedStartupRequest
            : _plannedCaptureLaunchStore.PeekRequested();
        if (_activePlannedCaptureLaunch is null)
            _plannedStartupRequest = plannedPending;
        // Only a planned launch with a matching VidPid and a non-blank device path takes this
        // branch. It always returns, so the reconnect and prompt logic below are suppressed while
        // such a launch is pending.
        if (plannedPending is not null &&
            string.Equals(plannedPending.VidPid, Ms2130sVidPid, StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrWhiteSpace(plannedPending.DeviceIdentity.DevicePath))
        {
            var exact = VideoDevices.FirstOrDefault(device =>
                IsExactMs2130s(device) &&
                string.Equals(device.DevicePath, plannedPending.DeviceIdentity.DevicePath, StringComparison.OrdinalIgnoreCase));
            var exactSelected = SelectedVideoDevice is not null &&
                string.Equals(SelectedVideoDevice.DevicePath, plannedPending.DeviceIdentity.DevicePath, StringComparison.OrdinalIgnoreCase);
            // The expiry fallback is scheduled only while nothing is selected and the exact device
            // is still absent.
            if (exact is null && SelectedVideoDevice is null)
                SchedulePlannedStartupExpiryFallback(plannedPending);
            // Only a device with the exact path is auto-selected, and only into an empty
            // selection. An existing selection is never replaced here.
            if (exact is not null && SelectedVideoDevice is null)
            {
                Logger.Log("PlannedLaunch", $"delayed exact startup device arrived path='{exact.DevicePath}'");
                SetAutomaticallySelectedVideoDevice(exact);
                return;
            }
            Logger.Log("PlannedLaunch", $"exact startup device still pending path='{plannedPending.DeviceIdentity.DevicePath}' " +
                $"found={exact is not null} selectedExact={exactSelected}");
            return;
        }

        // A delayed startup camera takes precedence over remembered-card reconnects and prompts.
        if (TrySelectDelayedStartupCamera())
            return;

        // ★ Always-reconnect rule:
        //  1. If capture is already running on the remembered card → no-op.
        //  2. If nothing is selected, recover the remembered card once its hardware
        //     identity is stable.
        //  3. Otherwise, unless the user declined the card, auto-reconnect to it after a
        //     1.5s settle delay (built-in camera selections get a prompt instead).
        //  4. Else (no remembered card matched), prompt for an unmatched capture card.

        var rememberedCard = VideoDevices.FirstOrDefault(d =>
            d.IsCaptureCard && !IsSameCaptureDevice(d, SelectedVideoDevice)
            && MatchesRememberedCaptureCard(d));

        if (rememberedCard != null)
        {
            // Case 1: capture already running AND streaming from this card — truly no-op.
            if (_captureService.IsCapturing
                && !IsDeviceDisconnected
                && SelectedVideoDevice != null
                && !string.IsNullOrEmpty(_captureService.CurrentDeviceName)
                && IsCurrentStreamingDevice(rememberedCard))
            {
                PnpTrace.Event("VM", "connect.skip",
                    $"reason='already-running-and-selected' name='{rememberedCard.Name}'");
                return;
            }

            // Case 2: SelectedVideoDevice is null. SelectedVideoDevice is the single source
            // of truth: if it's null, recovery is the only legitimate path. Reassign the card.
            if (SelectedVideoDevice == null)
            {
                PnpTrace.Event("VM", "recovery.reassign",
                    $"name='{rememberedCard.Name}' wasCapturing={_captureService.IsCapturing} " +
                    $"currentDevice='{_captureService.CurrentDeviceName ?? "(none)"}' " +
                    $"overlay={IsDeviceDisconnected}");
                Logger.Log("VM", $"★ Recovery reassign (stable-instance gate): {rememberedCard.Name}");

                // Capture generation+key, wait for a stable hardware identity, then
                // re-verify the session before recovering.
                var recoveryGeneration = _deviceSessionCoordinator.CurrentGeneration;
                var recoveryKey = _deviceSessionCoordinator.CurrentDeviceKey;

                var stableRecoveryDevice = await WaitForStableDirectShowCaptureCardAsync(
                    rememberedCard,
                    "recovery-reassign",
                    requireDirectShow: true);
                if (stableRecoveryDevice == null)
                {
                    PnpTrace.Event("VM", "recovery.reassign.deferred",
                        $"name='{rememberedCard.Name}' reason='hardware-identity-not-stable'");
                    Logger.Log("VM",
                        $"Recovery deferred for '{rememberedCard.Name}': hardware identity not stable");
                    return;
                }

                // Also aborts if a selection appeared or a switch started during the wait, because
                // recovery only fills an empty selection.
                if (!ContinueCurrentDeviceSession(
                        recoveryGeneration,
                        recoveryKey,
                        "recovery-reassign-stabilized")
                    || SelectedVideoDevice is not null
                    || _isDeviceSwitching)
                {
                    return;
                }

                // Interlocked guard: blocks a second arrival from starting recovery while
                // another recovery is mid-flight.
                if (Interlocked.CompareExchange(ref _recoveryReassignInProgress, 1, 0) != 0)
                {
                    PnpTrace.Event("VM", "recovery.reassign.concurrent-skip",
                        $"name='{stableRecoveryDevice.Name}' reason='stable-owner-active'");
                    return;
                }
                try
                {
                    // A pending disconnect debounce is cancelled so its pass takes the cancel path
                    // instead of tearing down the session being recovered here.
                    _disconnectDebounceCts?.Cancel();
                    var recovered = await RecoverValidatedCardAsync(
                        stableRecoveryDevice,
                        "recovery-reassign",
                        _captureSessionRecoveryEpochGate.CurrentEpoch);
                    if (recovered)
                    {
                        ShowAutoRecoveredToastDedup("recovery-reassign");
                    }
                }
                finally
                {
                    Volatile.Write(ref _recoveryReassignInProgress, 0);
                }
                return;
            }

            // A declined card gets no auto-reconnect, and it also skips the Case 4 prompt, because
            // this branch falls through to Case 4 only when rememberedCard is null.
            if (MatchesDeclinedCaptureCard(rememberedCard))
            {
                Logger.Log("VM", $"Skipping auto-reconnect to declined device: {rememberedCard.Name}");
            }
            else
            {
                // ★ Skip a duplicate switch to the same device already being switched to;
                // a hot-plug burst can fire this handler several times in one batch.
                if (_isDeviceSwitching
                    && SelectedVideoDevice != null
                    && IsSameCaptureDevice(SelectedVideoDevice, rememberedCard))
                {
                    return;
                }

                // Case 3: remembered card is plugged in but SelectedVideoDevice is some other
                // device. A built-in camera selection gets the prompt (unless the overlay is
                // shown or the user already dismissed the prompt this session); otherwise
                // auto-reconnect to the remembered card.
                if (SelectedVideoDevice != null
                    && SelectedVideoDevice.IsBuiltInCamera
                    && !SelectedVideoDevice.IsCaptureCard
                    && !IsDeviceDisconnected
                    && !_switchPromptDismissedThisSession)
                {
                    Logger.Log("VM", $"Built-in → card prompt required (Fix F): {rememberedCard.Name}");
                    PnpTrace.Event("VM", "OnDevicesChanged.prompt-gate",
                        $"name='{rememberedCard.Name}' currentBuiltIn=true overlay=false session-dismissed=false");
                    ScheduleStableCaptureCardPrompt(rememberedCard, 0);
                    return;
                }

                Logger.Log("VM", $"Auto-reconnecting to known card: {rememberedCard.Name}");
                PnpTrace.Event("VM", "OnDevicesChanged.auto-reconnect-start",
                    $"name='{rememberedCard.Name}' reason=" +
                    (IsDeviceDisconnected ? "recovery-from-overlay"
                        : _switchPromptDismissedThisSession ? "session-dismissed"
                        : "not-builtin"));

                // The selection before the settle delay is kept so a user change made during the
                // delay can be detected and respected.
                var liveReplacement = SelectedVideoDevice;
                var recoveryGeneration = _deviceSessionCoordinator.CurrentGeneration;
                var recoveryKey = _deviceSessionCoordinator.CurrentDeviceKey;
                // Capture the recovery epoch BEFORE the 1.5s settle.
                long reconnectUserEpoch = _captureSessionRecoveryEpochGate.CurrentEpoch;

                // Settle delay so chip init finishes and device strings are stable.
                await Task.Delay(1500);
                if (!ContinueCurrentDeviceSession(
                        recoveryGeneration,
                        recoveryKey,
                        "auto-reconnect-delay"))
                {
                    return;
                }

                // Selecting a card while Unplugged can leave SelectedVideoDevice null; a
                // null selection now counts as unchanged.
                var selectionChangedDuringDelay = (liveReplacement is null && SelectedVideoDevice is not null) ||
                    (liveReplacement is not null && SelectedVideoDevice is not null
                     && !IsSameCaptureDevice(liveReplacement, SelectedVideoDevice));
                if (_isDeviceSwitching || selectionChangedDuringDelay)
                {
                    PnpTrace.Event("VM", "OnDevicesChanged.auto-reconnect-stale",
                        $"name='{rememberedCard.Name}' switching={_isDeviceSwitching} " +
                        $"selectionChanged={selectionChangedDuringDelay}");
                    return;
                }

                // Re-lookup rememberedCard in the LIVE VideoDevices list; the entry may have
                // been replaced or dropped during the delay.
                var liveRememberedCard = VideoDevices.FirstOrDefault(device =>
                    IsSameCaptureDevice(device, rememberedCard));
                if (liveRememberedCard is not null)
                {
                    // The stability wait can return null, and then no recovery is attempted.
                    liveRememberedCard = await WaitForStableDirectShowCaptureCardAsync(
                        liveRememberedCard,
                        "auto-reconnect",
                        requireDirectShow: true);
                }
                // The selection is rechecked because the stability wait is another await point
                // where the user could switch devices.
                selectionChangedDuringDelay = (liveReplacement is null && SelectedVideoDevice is not null) ||
                    (liveReplacement is not null && SelectedVideoDevice is not null
                     && !IsSameCaptureDevice(liveReplacement, SelectedVideoDevice));
                if (!ContinueCurrentDeviceSession(
                        recoveryGeneration,
                        recoveryKey,
                        "auto-reconnect-stabilized")
                    || _isDeviceSwitching || selectionChangedDuringDelay)
                {
                    return;
                }

                if (liveRememberedCard != null)
                {
                    var recovered = await RecoverValidatedCardAsync(
                        liveRememberedCard,
                        "auto-reconnect",
                        reconnectUserEpoch);
                    if (recovered)
                    {
                        ShowAutoRecoveredToastDedup("auto-reconnect");
                    }
                }
                else
                {
                    PnpTrace.Event("VM", "OnDevicesChanged.auto-reconnect-gone",
                        $"name='{rememberedCard.Name}' (vanished during 1.5s wait)");
                }
                return;
            }
        }

        // Case 4: No remembered card was reconnected. Prompt for a capture card candidate.
        var unmatchedCards = VideoDevices
            .Where(static device => device.IsCaptureCard)
            .ToList();
        var promptSelection = SelectCaptureCardPromptCandidate(unmatchedCards);
        // A deferred candidate is still prompted for, through the same scheduled prompt. Only when
        // neither index exists, which is shown as -1, is the prompt cancelled.
        int unmatchedIndex = promptSelection.SelectedIndex ?? promptSelection.DeferredIndex ?? -1;
        if (unmatchedIndex >= 0)
        {
            var unmatched = unmatchedCards[unmatchedIndex];
            // This condition only adds a trace. The prompt is scheduled either way, and the
            // scheduled prompt handles the blocking state.
            if (_isShowingDeviceDialog || _isDeviceSwitching || Volatile.Read(ref _manualRefreshInProgress) != 0)
            {
                // Dialog already on screen, a switch in flight, or a manual refresh
                // mid-enumeration — trace it before scheduling
                PnpTrace.Event("VM", "OnDevicesChanged.prompt-deferred",
                    $"name='{unmatched.Name}' dialog={_isShowingDeviceDialog} " +
                    $"switching={_isDeviceSwitching} manualRefresh={Volatile.Read(ref _manualRefreshInProgress) != 0}");
            }
            ScheduleStableCaptureCardPrompt(unmatched, 0);
        }
        else
        {
            string skipReason = promptSelection.Kind switch
            {
                CaptureCardPromptSelectionKind.Ambiguous => "ambiguous-physical-cards",
                CaptureCardPromptSelectionKind.Usb2OnlyDeferred => "ms2130-usb2-only",
                _ => "no-unmatched-card"
            };
            // Cancels any earlier scheduled prompt, so a card that left or became ambiguous no
            // longer gets prompted.
            CancelStableCaptureCardPrompt(skipReason);
            PnpTrace.Event("VM", "OnDevicesChanged.prompt-skipped",
                $"reason='{skipReason}' physicalCards={promptSelection.PhysicalCardCount}");
        }
    }
}

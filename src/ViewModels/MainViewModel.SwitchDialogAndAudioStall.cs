using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using Windows.Storage;
using Microsoft.UI;
using Sentry;
using SelvoNor.Entitlement;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using Windows.Graphics;
using WinRT.Interop;
using static SelvoNor.Helpers.L10n;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Bumped on every schedule. Pending prompt tasks compare their own value to this one to
        /// detect that they have been superseded.
        /// </summary>
        private long _newCaptureCardPromptGeneration;
        // A DBT_DEVICEARRIVAL can be delivered before Windows has fully settled
        // the USB-audio function. Opening a fresh COM/DirectShow enumerator from
        // inside that add event can therefore freeze the WinUI thread. Keep the
        // prompt outside the device-change stack and revalidate the exact hardware
        // instance (including DirectShow path) after a short quiet period.
        private static readonly TimeSpan NewCaptureCardPromptStabilization =
            TimeSpan.FromMilliseconds(1500);

        private void CancelStableCaptureCardPrompt(string reason)
        {
            // Swapping the field to null first means only one caller ever cancels a given source.
            // A source already taken by the exchange is owned here, while the prompt task's
            // finally may dispose it concurrently.
            var candidate = Interlocked.Exchange(ref _newCaptureCardPromptCts, null);
            if (candidate == null)
            {
                return;
            }

            // A concurrent dispose in the prompt task's finally can land before this call, so
            // Cancel can throw ObjectDisposedException.
            try { candidate.Cancel(); }
            catch (ObjectDisposedException) { /* Superseded by a concurrent cancel. */ }
            PnpTrace.Event("VM", "prompt.candidate.cancelled",
                $"reason='{reason}' generation={Volatile.Read(ref _newCaptureCardPromptGeneration)}");
        }


        private static bool IsSameCaptureDevice(CaptureDevice? a, CaptureDevice? b)
        {
            // Two nulls also compare as different.
            if (a == null || b == null)
            {
                return false;
            }

            // A known VID/PID conflict overrides every other signal and forces "different".
            if (CaptureDeviceIdentityPolicy.HasKnownVidPidConflict(
                    a.DevicePath,
                    a.WinRTDeviceId,
                    a.Id,
                    b.DevicePath,
                    b.WinRTDeviceId,
                    b.Id))
            {
                return false;
            }

            var aKey = DeviceSessionStateCoordinator.BuildExactDeviceKey(
                CaptureDeviceIdentityResolver.Resolve(a));
            var bKey = DeviceSessionStateCoordinator.BuildExactDeviceKey(
                CaptureDeviceIdentityResolver.Resolve(b));
            // Exact keys decide only when both sides have one. If either side is missing a key,
            // the name and path policy decides instead.
            if (aKey != null && bKey != null)
                return string.Equals(aKey, bKey, StringComparison.Ordinal);

            return CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                a.Name,
                a.IsCaptureCard,
                a.DevicePath,
                a.WinRTDeviceId,
                a.Id,
                b.Name,
                b.IsCaptureCard,
                b.DevicePath,
                b.WinRTDeviceId,
                b.Id);
        }

        private bool MatchesRememberedCaptureCard(CaptureDevice device)
        {
            // Non-capture devices never match. With neither a name nor a path remembered, nothing
            // matches; the path is stored as "" when unknown.
            if (!device.IsCaptureCard ||
                (string.IsNullOrEmpty(_lastCaptureCardName) &&
                 string.IsNullOrEmpty(_lastCaptureCardDevicePath)))
            {
                return false;
            }

            // The remembered path fills both the device path and the fallback id slots, and the
            // WinRT id is unknown.
            return CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                _lastCaptureCardName,
                firstIsCaptureCard: true,
                _lastCaptureCardDevicePath,
                firstWinRtDeviceId: null,
                _lastCaptureCardDevicePath,
                device.Name,
                device.IsCaptureCard,
                device.DevicePath,
                device.WinRTDeviceId,
                device.Id);
        }

        /// <summary>
        /// Identity comparison that does NOT touch SelectedVideoDevice.IsSelected
        /// or fire PropertyChanged. Use this when you only need "is this THE SAME physical
        /// device as the selected one" (e.g. for badge display).
        /// </summary>
        public bool IsSameSelectedVideoDevice(CaptureDevice device)
        {
            return IsSameCaptureDevice(SelectedVideoDevice, device);
        }

        private static CaptureDeviceIdentity ToCaptureDeviceIdentity(CaptureDevice device)
        {
            return new CaptureDeviceIdentity(
                device.Name,
                device.IsCaptureCard,
                device.DevicePath,
                device.WinRTDeviceId,
                device.Id);
        }

        /// <summary>
        /// Copy the identities of the present devices for later presence checks.
        /// An empty device list is recorded as a known, empty snapshot.
        /// </summary>
        private void RefreshCaptureDevicePresenceSnapshot()
        {
            var presentDevices = VideoDevices;
            if (presentDevices.Count == 0)
            {
                // An empty list is recorded as a known, empty snapshot. This keeps "no devices"
                // apart from "no snapshot taken yet", which is the flag's initial false.
                _presentCaptureDevices = Array.Empty<CaptureDeviceIdentity>();
                _presentCaptureDevicesSnapshotKnown = true;
                return;
            }

            // A new array each time, so later changes to VideoDevices never alter a snapshot
            // already published.
            var snapshot = new CaptureDeviceIdentity[presentDevices.Count];
            for (var i = 0; i < presentDevices.Count; i++)
            {
                snapshot[i] = ToCaptureDeviceIdentity(presentDevices[i]);
            }
            _presentCaptureDevices = snapshot;
            _presentCaptureDevicesSnapshotKnown = true;
        }
        /// <summary>
        /// Presence is judged from the last snapshot, not from the live collection.
        /// </summary>
        private bool IsCaptureDevicePresentForStart(CaptureDevice device)
        {
            return CaptureDevicePresencePolicy.IsPresent(
                ToCaptureDeviceIdentity(device),
                _presentCaptureDevices,
                _presentCaptureDevicesSnapshotKnown);
        }

        /// <summary>
        /// Return the only capture card present, unless it is the card selected before
        /// the refresh or the remembered capture card.
        /// </summary>
        private CaptureDevice? FindUniqueUnmatchedCaptureCard(CaptureDevice? selectedBeforeRefresh)
        {
            var presentCaptureCards = VideoDevices
                .Where(device => device.IsCaptureCard)
                .ToList();
            // With zero cards, or two or more, there is no unique candidate.
            if (presentCaptureCards.Count != 1)
            {
                return null;
            }

            var candidate = presentCaptureCards[0];
            // The previous selection is compared only when it was itself a capture card.
            if (selectedBeforeRefresh?.IsCaptureCard == true &&
                IsSameCaptureDevice(candidate, selectedBeforeRefresh))
            {
                return null;
            }

            if (MatchesRememberedCaptureCard(candidate))
            {
                return null;
            }

            return candidate;
        }

        /// <summary>
        /// Return true when <paramref name="device"/> is the device the capture service
        /// is currently streaming from. Always false while the phone source is active.
        /// </summary>
        private bool IsCurrentStreamingDevice(CaptureDevice device)
        {
            if (IsPhoneSourceActive) return false;
            // A null current device never matches, because IsSameCaptureDevice returns false for
            // null.
            return IsSameCaptureDevice(_captureService.CurrentDevice, device);
        }

        /// <summary>
        /// Return true only for the capture card the user declined in the switch
        /// dialog during this session.
        /// </summary>
        private bool MatchesDeclinedCaptureCard(CaptureDevice device)
        {
            if (string.IsNullOrEmpty(_declinedDeviceName))
            {
                return false;
            }

            return CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                _declinedDeviceName,
                firstIsCaptureCard: true,
                _declinedDevicePath,
                firstWinRtDeviceId: null,
                _declinedDevicePath,
                device.Name,
                device.IsCaptureCard,
                device.DevicePath,
                device.WinRTDeviceId,
                device.Id);
        }

        /// <summary>
        /// Show a confirmation dialog for device switching.
        /// User must confirm before switching; if declined, stays on current device.
        /// </summary>
        private async Task ShowDeviceSwitchDialogAsync(CaptureDevice device)
        {
            // Prevent multiple dialogs from stacking.
            if (_isShowingDeviceDialog)
            {
                Logger.Log("VM", $"Device dialog already showing, skip: {device.Name}");
                return;
            }

            var window = App.MainWindow;
            var xamlRoot = window?.Content.XamlRoot;
            // Without a XamlRoot no dialog can be shown. While disconnected, defer;
            // otherwise switch to the card automatically.
            if (xamlRoot == null)
            {
                // With no XamlRoot and the device disconnected, nothing changes and no state is
                // recorded.
                if (IsDeviceDisconnected)
                {
                    Logger.Log(
                        "VM",
                        $"No XamlRoot while disconnected; deferring switch confirmation for '{device.Name}'");
                    PnpTrace.Event("VM", "prompt.switch.deferred",
                        $"name='{device.Name}' reason='xaml-root-unavailable-disconnected'");
                    return;
                }

                Logger.Log("VM", $"No XamlRoot, auto-switching to capture card: {device.Name}");
                // The auto-switch records the remembered card like a confirmed switch, storing ""
                // when the path is unknown. It does not clear the declined card.
                _lastCaptureCardName = device.Name;
                _lastCaptureCardDevicePath = device.DevicePath ?? "";
                SetAutomaticallySelectedVideoDevice(device);
                return;
            }

            // The three-button prompt (Switch / Cancel / Dismiss this session) is offered
            // only when no capture card is currently selected and the device is connected.
            // Once dismissed for the session, such arrivals are no longer prompted.
            bool selectedIsCaptureCard = SelectedVideoDevice != null && SelectedVideoDevice.IsCaptureCard;
            // A disconnected device always gets the two-button prompt, so it cannot be dismissed
            // for the session.
            bool useThreeButtonPrompt =
                !selectedIsCaptureCard &&
                !IsDeviceDisconnected &&
                !_switchPromptDismissedThisSession;

            // Session dismissal only suppresses prompts while no capture card is selected. With a
            // capture card selected, the two-button prompt still appears.
            if (!selectedIsCaptureCard && _switchPromptDismissedThisSession)
            {
                PnpTrace.Event("VM", "prompt.switch.skipped",
                    $"name='{device.Name}' reason='session-dismissed'");
                Logger.Log("VM",
                    $"Skipping switch prompt (session-dismissed): {device.Name}");
                return;
            }

            _isShowingDeviceDialog = true;
            try
            {
                var dialog = new ContentDialog
                {
                    Title = L10n.L("device/detected_title"),
                    Content = L10n.L("device/detected_message", device.Name),
                    PrimaryButtonText = L10n.L("device/switch"),
                    CloseButtonText = L10n.L("common/cancel"),
                    DefaultButton = ContentDialogButton.Primary,
                    XamlRoot = xamlRoot!,
                };
                if (useThreeButtonPrompt)
                {
                    dialog.SecondaryButtonText = L10n.L("device/dismiss_this_session");
                    PnpTrace.Event("VM", "prompt.switch.shown",
                        $"name='{device.Name}' variant=three-button");
                }
                else
                {
                    PnpTrace.Event("VM", "prompt.switch.shown",
                        $"name='{device.Name}' variant=two-button");
                }

                // A null result is possible and is treated below as a host conflict, not as a
                // decline.
                var result = await DialogHelper.ShowAsync(dialog);
                Logger.Log("VM", $"Dialog result for '{device.Name}': {result?.ToString() ?? "null"} " +
                    $"(threeButton={useThreeButtonPrompt})");

                // The watcher may have re-bound the device while the dialog was open, so
                // re-look-up the device in the current VideoDevices before switching. If it
                // is gone, do not switch to the stale instance.
                if (result == ContentDialogResult.Primary)
                {
                    // The selection generation is taken before the refresh and passed to the
                    // switch. The lease is held until this branch exits, including the
                    // recovery-slot wait.
                    using var selectionLease =
                        _captureSelectionIntentGate.BeginExplicitSelection();
                    var selectionIntent = selectionLease.Generation;
                    await _deviceWatcher.RefreshDevicesAsync();
                    // The refresh may replace instances, so the device is found again by identity
                    // rather than by reference.
                    var liveInstance = VideoDevices.FirstOrDefault(d => IsSameCaptureDevice(d, device));
                    if (liveInstance == null)
                    {
                        Logger.Log("VM",
                            $"User confirmed switch but '{device.Name}' is no longer in current " +
                            "VideoDevices; deferring stale selection");
                        PnpTrace.Event("VM", "prompt.switch.confirmed-but-stale",
                            $"name='{device.Name}' path='{device.DevicePath ?? ""}'");
                        return;
                    }
                    if (!ReferenceEquals(liveInstance, device))
                    {
                        Logger.Log("VM", $"★ Bug F fix — rebinding '{device.Name}' from stale reference to live VideoDevices instance");
                        PnpTrace.Event("VM", "prompt.switch.confirmed-rebound",
                            $"name='{device.Name}' rebound=true");
                    }

                    // A USB bounce can happen after the dialog opens. Confirming a switch
                    // while the device is going away would leave a phantom connected state.
                    liveInstance = await WaitForStableDirectShowCaptureCardAsync(
                        liveInstance,
                        "user-confirmed-selection",
                        requireDirectShow: true);
                    if (liveInstance == null)
                    {
                        Logger.Log("VM", $"User-confirmed switch deferred: '{device.Name}' did not remain stable");
                        PnpTrace.Event("VM", "prompt.switch.deferred",
                            $"name='{device.Name}' reason='hardware-identity-not-stable'");
                        return;
                    }

                    Logger.Log("VM", $"User confirmed switch to: {liveInstance.Name}");
                    PnpTrace.Event("VM", "prompt.switch.confirmed",
                        $"name='{liveInstance.Name}'");

                    // User explicitly confirmed switch — a new session:
                    //   1. Clear the reboot-required latch so the next capture starts clean.
                    //   2. Advance the audio-recovery generation (any pending retry from the
                    //      previous capture attempt becomes stale and self-cancels).
                    //   3. Remember this device and clear the declined card.
                    _captureService.ClearAudioRebootRequiredForNewSession();
                    AdvanceManagedAudioRecoveryGeneration(
                        liveInstance,
                        "user-confirmed-selection",
                        force: true);
                    _lastCaptureCardName = liveInstance.Name;
                    _lastCaptureCardDevicePath = liveInstance.DevicePath ?? "";
                    _declinedDeviceName = null;
                    _declinedDevicePath = null;

                    // PnP recovery may already be reassigning state after a replug. Wait a
                    // bounded time for that owner, then either run under the owner guard or
                    // request a native process restart.
                    int recoveryOwnerWaitMs = 0;
                    bool ownsRecoverySlot = false;
                    while (recoveryOwnerWaitMs < 15000)
                    {
                        if (Interlocked.CompareExchange(ref _recoveryReassignInProgress, 1, 0) == 0)
                        {
                            ownsRecoverySlot = true;
                            break;
                        }
                        await Task.Delay(250);
                        recoveryOwnerWaitMs += 250;
                    }

                    if (!ownsRecoverySlot)
                    {
                        PnpTrace.Event(
                            "VM",
                            "prompt.switch.recovery-owner-timeout",
                            $"name='{liveInstance.Name}' waitedMs={recoveryOwnerWaitMs}");
                        RequestNativeProcessRestart(
                            "user-confirmed-switch-recovery-owner-timeout",
                            liveInstance.Name);
                        return;
                    }

                    try
                    {
                        // Switch at runtime while owning the recovery slot; only if the
                        // validated switch fails is a native process restart requested.
                        if (!await SwitchToValidatedNewPhysicalDeviceAsync(
                            liveInstance,
                            "user-confirmed-selection",
                            selectionIntent))
                        {
                            PnpTrace.Event(
                                "VM",
                                "prompt.switch.recovery-failed",
                                $"name='{liveInstance.Name}'");
                            RequestNativeProcessRestart(
                                "user-confirmed-switch-validation-failed",
                                liveInstance.Name);
                        }
                        return;
                    }
                    finally
                    {
                        // The slot is released on every exit from the switch, including
                        // exceptions.
                        Volatile.Write(ref _recoveryReassignInProgress, 0);
                    }
                }
                else if (useThreeButtonPrompt && result == ContentDialogResult.Secondary)
                {
                    // Session-level dismissal.
                    Logger.Log("VM", $"User chose 'dismiss this session': {device.Name}");
                    PnpTrace.Event("VM", "prompt.switch.dismissed-session",
                        $"name='{device.Name}'");
                    _switchPromptDismissedThisSession = true;
                    return;
                }
                else
                {
                    // null result = dialog host conflict (e.g. WinUI popup/window helper issue); NOT user decline
                    if (result == null)
                    {
                        Logger.Log("VM", $"Device dialog skipped (helper conflict) for: {device.Name} — NOT marking declined");
                        PnpTrace.Event("VM", "prompt.switch.skipped-helper-conflict",
                            $"name='{device.Name}'");
                        return;
                    }

                    // User explicitly declined — remember this specific card.
                    Logger.Log("VM", $"User declined device switch: {device.Name} (result={result})");
                    PnpTrace.Event("VM", "prompt.switch.declined",
                        $"name='{device.Name}' result={result}");
                    // The decline stays in effect until a confirmed switch clears it. The path
                    // falls back to the WinRT id, then "".
                    _declinedDeviceName = device.Name;
                    _declinedDevicePath = device.DevicePath ?? device.WinRTDeviceId ?? "";
                }
            }
            catch (Exception ex)
            {
                // The prompt can fail, e.g. when the XamlRoot is mid-detach and ContentDialog
                // throws. Do NOT auto-switch in that case — the user has not seen the device.
                Logger.Log("VM", $"Device switch dialog error (ignored, NOT auto-switching): {ex.Message}");
                // Reporting is wrapped so a Sentry failure cannot escape the handler.
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                return;
            }
            finally
            {
                // Cleared on every exit so later arrivals are no longer deferred.
                _isShowingDeviceDialog = false;
            }
        }

        private void OnCaptureStateChanged(object? s, CaptureStateChangedEventArgs e)
        {
            IsCapturing = e.IsCapturing;
            if (!e.IsCapturing)
            {
                // FPS is reset only on stop. On start it keeps its old value until a new
                // measurement arrives.
                MeasuredFps = 0.0;
            }
            RefreshSignalHealth();
            ConfigurePortraitBeauty();
            if (!e.IsCapturing)
            {
                ObserveUserDataActivity(false);
            }
            ReconcileHighlightDetectionState();
            NotifyLutStateChanged();

            // On capture start, built-in cameras are mirrored and other sources are not.
            if (e.IsCapturing && !IsPhoneSourceActive && SelectedVideoDevice != null)
            {
                _captureService.IsMirrored = SelectedVideoDevice.IsBuiltInCamera;
                // IsMirrored is computed and has no setter, so the change is raised by hand.
                OnPropertyChanged(nameof(IsMirrored));
            }

            if (e.IsCapturing)
            {
                ReapplyLutAfterCaptureStart();
            }
        }

        /// <summary>
        /// Whether mirror is enabled. Director reads Camera 1 so the host/sidebar/menu are one value.
        /// </summary>
        public bool IsMirrored
        {
            get
            {
                // In Director mode, Camera 1's flag wins when it is non-null, and null falls back
                // to the service value.
                if (!IsDirectorMode) return _captureService.IsMirrored;
                // In Director mode Camera 1's mirror flag wins when it is set.
                return SelvoNor.Studio.StudioWindow.PrimaryMirror(this)
                   ?? _captureService.IsMirrored;
            }
        }


    private static async Task ObserveManagedAudioTaskCoreAsync(Task task, string operation)
    {
        try { await task.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, $"Managed audio operation failed: {operation}");
        }
    }


    private CaptureSessionSnapshot CaptureActiveSessionSnapshot()
        => new(_captureService.CaptureSessionGeneration,
            _captureService.CurrentDeviceIdentity ?? string.Empty);


    private bool IsCurrentCaptureSession(CaptureSessionSnapshot snapshot, string context)
    {
        bool current = CaptureSessionFence.IsCurrent(
            snapshot, _captureService.CaptureSessionGeneration, _captureService.CurrentDeviceIdentity);
        if (!current)
        {
            PnpTrace.Event("VM", context + ".stale",
                $"observed={snapshot.Generation}/'{snapshot.DeviceIdentity}' " +
                $"current={_captureService.CaptureSessionGeneration}/" +
                $"'{_captureService.CurrentDeviceIdentity ?? "(none)"}'");
        }
        return current;
    }


    // Runs the publication on the UI context. The current session and selected device
    // are checked again inside the dispatch; stale disconnect completions must
    // neither hide a newer successful preview nor publish an old device name.
    private async Task PublishDisconnectSurfaceAsync(string? deviceName, string context)
    {
        TaskCompletionSource<bool>? completion = null;
        if (_dispatcherQueue?.HasThreadAccess == true)
        {
            Publish();
            return;
        }

        if (_dispatcherQueue == null)
            return;

        completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!_dispatcherQueue.TryEnqueue(() =>
        {
            Publish();
            completion.TrySetResult(true);
        }))
        {
            return;
        }

        try
        {
            await completion.Task.WaitAsync(TimeSpan.FromSeconds(2));
        }
        catch (TimeoutException)
        {
            Logger.Log("VM", $"Disconnect overlay publication timed out context='{context}'");
        }

        void Publish()
        {
            CaptureDevice? selected = SelectedVideoDevice;
            // The status stays hidden for a stale session, for a phone source, and
            // whenever capture is running or a source is present, so a late disconnect cannot
            // cover a live preview.
            if (!IsCurrentCaptureSession(CaptureActiveSessionSnapshot(), context) ||
                _captureService.IsPhoneSourceActive ||
                _captureService.IsCapturing || _captureService.CurrentDevice is not null)
            {
                return;
            }
            // The page's disconnected overlay shows while IsDeviceDisconnected is set.
            DisconnectedDeviceName = deviceName ?? L("overlay/disconnected");
            IsDeviceDisconnected = true;
        }
    }


    // A fresh capture-session token invalidates managed callbacks already
    // queued behind the old audio pipeline and resets the recovery gates.
    private long BeginManagedAudioSessionInvalidation(CaptureDevice? device, string reason)
    {
        _captureService.InvalidateAudioRecovery($"session-invalidation:{reason}");
        // The claimed invalidation epoch is returned so a later physical reattach with the same
        // epoch is rejected as a duplicate by TryClaim.
        long invalidationEpoch = _captureSessionRecoveryEpochGate.BeginAndClaimInvalidation();
        _nativeAudioReconnectGate.Reset();
        if (device != null)
        {
            // Force a new generation even when the device identity is unchanged.
            AdvanceManagedAudioRecoveryGeneration(device, $"session-invalidation:{reason}", force: true);
            return invalidationEpoch;
        }

        // With no device there is no identity to record, so the gate is reset and the generation
        // bumped directly; queued stall events holding the old generation are then dropped.
        _managedAudioRecoveryGate.Reset();
        long generation = Interlocked.Increment(ref _managedAudioRecoveryGeneration);
        Logger.Log("VM", $"managed audio recovery generation={generation} " +
            $"reason='session-invalidation:{reason}' device='(unbound)'");
        return invalidationEpoch;
    }


    private void AdvanceManagedAudioRecoveryGeneration(
        CaptureDevice device, string reason, bool force = false)
    {
        string identity = GetManagedAudioRecoveryDeviceIdentity(device);
        // Without force, the generation advances only when the device identity differs from the
        // last one, ignoring case, so repeated events for one device keep their retry budget.
        if (!force &&
            string.Equals(identity, _managedAudioRecoveryDeviceIdentity, StringComparison.OrdinalIgnoreCase))
            return;
        _managedAudioRecoveryDeviceIdentity = identity;
        _managedAudioRecoveryGate.Reset();
        _nativeAudioReconnectGate.Reset();
        // Interlocked increment because stall events read this generation from non-UI threads.
        long generation = Interlocked.Increment(ref _managedAudioRecoveryGeneration);
        Logger.Log("VM", $"managed audio recovery generation={generation} reason='{reason}' " +
            $"device='{device.Name}' identity='{identity}'");
    }


    // Reactive WASAPI diagnosis: ephemeral toast naming the silent endpoint.
    private void OnRenderWarningDetected(object? s, RenderWarning warning)
    {
        string reasonKey;
        switch (warning)
        {
            case RenderWarning.NotPresent:
                reasonKey = "toast/audio_render_not_present";
                break;
            case RenderWarning.Muted:
                reasonKey = "toast/audio_render_muted";
                break;
            case RenderWarning.BluetoothOffline:
                reasonKey = "toast/audio_render_bluetooth_offline";
                break;
            case RenderWarning.LowVolume:
                reasonKey = "toast/audio_render_low_volume";
                break;
            default:
                // Warnings without a toast text are ignored.
                return;
        }

        string deviceName = _audioService.RenderDeviceName ?? "(unknown)";
        // Localization or dispatch failures are only logged so a toast problem cannot break the
        // audio warning path.
        try
        {
            string text = L(reasonKey) + " (" + deviceName + ")";
            App.MainWindow?.DispatcherQueue.TryEnqueue(() => ShowToast(text));
            Logger.Log("VM", $"Render warning toast: {warning} — {deviceName}");
        }
        catch (Exception ex)
        {
            Logger.Log("VM", $"Render warning toast dispatch failed: {ex.Message}");
        }
    }


    // Managed WASAPI callbacks can keep FPS alive while the audio feeder stops.
    // Recover through the normal video/audio reconnect path, but bound it so a
    // device that regresses again cannot loop forever and jitter the stream.
    private void OnManagedAudioStalled(object? s, EventArgs e)
    {
        // Snapshot of the recovery, managed-session and capture-audio generations plus device
        // identity; the queued work is dropped if any of them advance before it runs.
        long queuedRecoveryGeneration = Volatile.Read(ref _managedAudioRecoveryGeneration);
        long queuedManagedSessionGeneration = _audioService.ManagedAudioSessionGeneration;
        long queuedCaptureAudioGeneration = _captureService.AudioSessionGeneration;
        string? queuedDeviceIdentity = _captureService.CurrentDeviceIdentity;
        if (_dispatcherQueue == null || !_dispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                long activeRecoveryGeneration = Volatile.Read(ref _managedAudioRecoveryGeneration);
                if (queuedRecoveryGeneration != activeRecoveryGeneration)
                {
                    Logger.Log("VM",
                        $"★ Managed audio recovery skipped — stale queued event generation={queuedRecoveryGeneration}, active={activeRecoveryGeneration}");
                    return;
                }

                if (!IsManagedAudioStallSessionCurrent(
                    queuedRecoveryGeneration, queuedManagedSessionGeneration,
                    queuedCaptureAudioGeneration, queuedDeviceIdentity))
                {
                    Logger.Log("VM",
                        $"★ Managed audio recovery skipped — stale backend/session " +
                        $"managed={queuedManagedSessionGeneration}/{_audioService.ManagedAudioSessionGeneration} " +
                        $"capture={queuedCaptureAudioGeneration}/{_captureService.AudioSessionGeneration} " +
                        $"identity='{queuedDeviceIdentity ?? "(none)"}' " +
                        $"current='{_captureService.CurrentDeviceIdentity ?? "(none)"}' " +
                        $"managedActive={_audioService.IsEnabled}");
                    return;
                }

                if (_captureService.AudioRebootRequired)
                {
                    Logger.Log("VM", "★ Managed audio recovery skipped — Windows audio requires a system restart");
                    return;
                }

                CaptureDevice? device = SelectedVideoDevice;
                if (device == null || !device.IsCaptureCard || !_captureService.IsCapturing ||
                    _isDeviceSwitching || _recoveryInProgress || _streamingLostInProgress)
                {
                    Logger.Log("VM", "★ Managed audio recovery skipped — capture session or device switch changed");
                    return;
                }
                // A full video+audio reconnect would interrupt the recording, so recovery waits
                // until recording ends.
                if (IsRecording)
                {
                    Logger.Log("VM", "★ Managed audio recovery skipped to protect the active recording; refresh after recording ends");
                    return;
                }
                // The gate bounds reconnects per recovery generation: InFlight means another stall
                // handler is already reconnecting, Exhausted means the retry budget for this
                // generation is spent and reconnects stay off until a new generation resets the
                // gate.
                var recoveryStart = _managedAudioRecoveryGate.TryBegin();
                if (recoveryStart.Result == RecoveryStartResult.InFlight)
                    return;
                if (recoveryStart.Result == RecoveryStartResult.Exhausted)
                {
                    Logger.Log("VM",
                        $"★ Managed audio runtime stall persists for generation={Volatile.Read(ref _managedAudioRecoveryGeneration)} after bounded recovery — " +
                        "automatic reconnect suppressed");
                    return;
                }

                try
                {
                    // Checked a second time after the gate claim and a third time after the
                    // transition gate, because each await lets a device switch or session
                    // invalidation slip in.
                    if (!IsManagedAudioStallSessionCurrent(
                        queuedRecoveryGeneration, queuedManagedSessionGeneration,
                        queuedCaptureAudioGeneration, queuedDeviceIdentity))
                    {
                        Logger.Log("VM", "★ Managed audio recovery cancelled — audio owner changed before reconnect");
                        return;
                    }
                    Logger.Log("VM", $"★ Managed audio callbacks stalled for '{device.Name}' — running one full video+audio reconnect");
                    await _captureTransitionGate.WaitAsync();
                    try
                    {
                        if (!IsManagedAudioStallSessionCurrent(
                            queuedRecoveryGeneration, queuedManagedSessionGeneration,
                            queuedCaptureAudioGeneration, queuedDeviceIdentity))
                        {
                            Logger.Log("VM", "★ Managed audio recovery cancelled — audio owner changed while waiting for transition gate");
                            return;
                        }
                        if (SelectedVideoDevice == null || IsDeviceDisconnected)
                        {
                            Logger.Log("VM", "★ Managed audio recovery cancelled — device detached while waiting for transition gate");
                            return;
                        }

                        await ForceReconnectCore();
                    }
                    finally
                    {
                        _captureTransitionGate.Release();
                    }
                }
                finally
                {
                    // Completing the lease in finally keeps the gate from staying InFlight after a
                    // cancelled check, an exception or a failed reconnect.
                    _managedAudioRecoveryGate.Complete(recoveryStart.Lease);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "Managed audio runtime stall recovery");
            }
        }))
        {
            Logger.Log("VM", "★ Managed audio recovery could not enqueue on UI dispatcher");
        }
    }


    // The capture card's audio source stayed silent after recovery: show a
    // troubleshooting hint as a toast.
    private void OnNativeAudioSourceSilenceDetected(object? s, EventArgs e)
    {
        // The capture service's device name is preferred; the selected device name is used when it
        // has none.
        string? deviceName = _captureService.CurrentDeviceName ?? SelectedVideoDevice?.Name;
        Logger.Log("VM", $"Capture-card audio source remained silent after recovery: {deviceName ?? "unknown"}");
        string message = L("troubleshoot/audio_title")!
            + ": " + L("troubleshoot/audio/step1");
        try
        {
            App.MainWindow?.DispatcherQueue.TryEnqueue(() => ShowToast(message));
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "source-silence toast dispatch failed");
        }
    }

    }
}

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
                isCaptureCard: true,
                _lastCaptureCardDevicePath,
                winRtDeviceId: null,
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
                isCaptureCard: true,
                _declinedDevicePath,
                winRtDeviceId: null,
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
                        allowStable: true);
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
    }
}

/*
 * Refreshes and presents the Android phone source dialog's status, USB device list, wireless
 * pairing inputs and desktop-share controls, and routes quick-pair requests. RefreshAsync has two
 * paths: production receivers refresh quick pair, status and discovered devices, while the other
 * path probes the service, refreshes USB devices and then applies the probe. OnQuickPairRequested
 * validates each request on the UI dispatcher and answers with a prepared route tagged by a
 * generation number, or null to reject. Shared flags such as _isClosed, _refreshInFlight and
 * _usbRefreshInFlight are rechecked after awaits so that overlapping refreshes stop early and a
 * closed dialog is not updated.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog
{
    /// <summary>
    /// Turns a sender snapshot into telemetry and control states. _lastDesktopSenderState lets
    /// telemetry fire only on state changes, and the first snapshot only seeds that state without
    /// reporting.
    /// </summary>
    private void ApplyDesktopSenderSnapshot(WindowsDesktopSenderSnapshot snapshot)
    {
        // On the first snapshot, a sender already in Sharing starts the clock now, so a later stop
        // still has a duration.
        if (_lastDesktopSenderState is null)
        {
            _lastDesktopSenderState = snapshot.State;
            if (snapshot.State == WindowsDesktopSenderState.Sharing)
                _desktopShareStartedAtUtc = DateTime.UtcNow;
        }
        else if (_lastDesktopSenderState != snapshot.State)
        {
            if (snapshot.State == WindowsDesktopSenderState.Sharing)
            {
                // ??= keeps a start time set during Preparing, so after Preparing then Sharing the
                // reported duration also counts the preparation.
                _desktopShareStartedAtUtc ??= DateTime.UtcNow;
                _ = TelemetryService.ReportPririliaLinkEventAsync(
                    "share_started", "sender", null, "success", null, receiverCount: snapshot.ReceiverCount);
            }
            else if (snapshot.State == WindowsDesktopSenderState.Failed)
            {
                // A move to Failed from any earlier state reports an error stop and clears the
                // clock.
                var duration = DurationSince(_desktopShareStartedAtUtc);
                _ = TelemetryService.ReportPririliaLinkEventAsync(
                    "share_stopped", "sender", null, "error", "unknown", duration);
                _desktopShareStartedAtUtc = null;
            }
            else if (snapshot.State == WindowsDesktopSenderState.Idle &&
                _lastDesktopSenderState == WindowsDesktopSenderState.Sharing)
            {
                // Idle counts as a successful stop only when coming straight from Sharing; Idle
                // after Preparing or Failed reports nothing.
                var duration = DurationSince(_desktopShareStartedAtUtc);
                _ = TelemetryService.ReportPririliaLinkEventAsync(
                    "share_stopped", "sender", null, "success", null, duration);
                _desktopShareStartedAtUtc = null;
            }
            else if (snapshot.State == WindowsDesktopSenderState.Preparing)
            {
                // Preparing always restarts the clock and overwrites any stale start time.
                _desktopShareStartedAtUtc = DateTime.UtcNow;
            }
            // Updated after the branches so that the comparisons above still see the previous
            // state.
            _lastDesktopSenderState = snapshot.State;
        }

        // Busy covers Preparing and Sharing: the pickers are locked and Start is swapped for Stop
        // until the sender returns to another state.
        var busy = snapshot.State is WindowsDesktopSenderState.Preparing or WindowsDesktopSenderState.Sharing;
        ShareDesktopProgress.IsActive = snapshot.State == WindowsDesktopSenderState.Preparing;
        ShareDesktopDisplayComboBox.IsEnabled = !busy;
        ShareDesktopQualityComboBox.IsEnabled = !busy;
        // Start also needs a selected display.
        ShareDesktopStartButton.IsEnabled = !busy && ShareDesktopDisplayComboBox.SelectedItem is not null;
        ShareDesktopStartButton.Visibility = busy ? Visibility.Collapsed : Visibility.Visible;
        ShareDesktopStopButton.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        // The address and code panel appears only while Sharing over LegacyV1.
        ShareDesktopConnectionPanel.Visibility = snapshot.State == WindowsDesktopSenderState.Sharing &&
            snapshot.ProtocolVersion == PririliaLinkProtocolVersion.LegacyV1
            ? Visibility.Visible : Visibility.Collapsed;
        // A blank address shows a dash; otherwise the fixed port is appended to the address.
        ShareDesktopAddressText.Text = string.IsNullOrWhiteSpace(snapshot.Address)
            ? "—" : $"{snapshot.Address}:39871";
        ShareDesktopCodeText.Text = string.IsNullOrWhiteSpace(snapshot.PairingCode) ? "••••••" : snapshot.PairingCode;
        // Once any receiver has displayed a frame, the displayed count is joined to the receiver
        // count with " · ". For example, 2 receivers with 1 displayed shows both texts.
        ShareDesktopReceiverCountText.Text = snapshot.DisplayedReceiverCount > 0
            ? $"{L10n.L("pririlia_link/desktop_receivers", snapshot.ReceiverCount)} · {L10n.L("pririlia_link/receiver_first_frame_displayed", snapshot.DisplayedReceiverCount, snapshot.ReceiverCount)}"
            : L10n.L("pririlia_link/desktop_receivers", snapshot.ReceiverCount);
        // Local constant that only feeds the hint text below.
        var receiverLimit = 4;
        ShareDesktopLimitText.Text = L10n.L("pririlia_link/desktop_share_active_hint", receiverLimit);
        ShareDesktopLimitText.Visibility = snapshot.State == WindowsDesktopSenderState.Sharing
            ? Visibility.Visible : Visibility.Collapsed;
        ShareDesktopSecurityText.Visibility = snapshot.State == WindowsDesktopSenderState.Sharing
            ? Visibility.Visible : Visibility.Collapsed;
        // Order of precedence: encrypted with at least one receiver gives the end-to-end text,
        // else SecureV2 gives the automatic text, else the legacy notice. The style below depends
        // only on TransportEncrypted, so encryption with zero receivers shows the second or third
        // text in the success style.
        ShareDesktopSecurityText.Text = snapshot.TransportEncrypted && snapshot.ReceiverCount > 0
            ? L10n.L("pririlia_link/end_to_end_encryption_active")
            : snapshot.ProtocolVersion == PririliaLinkProtocolVersion.SecureV2
                ? L10n.L("pririlia_link/security_automatic")
                : L10n.L("pririlia_link/legacy_security_notice");
        ShareDesktopSecurityText.Style = snapshot.TransportEncrypted
            ? (Style)Application.Current.Resources["PririliaLinkSuccessTextStyle"]
            : (Style)Application.Current.Resources["PririliaLinkCautionTextStyle"];
        UpdateDesktopSecureQrCode(snapshot.SecureInvitation);
        ShareDesktopErrorText.Text = snapshot.Error ?? "";

        // The Wi-Fi, USB and capture card areas stay disabled for as long as a desktop share is
        // preparing or running.
        WifiTab.IsEnabled = !busy;
        UsbTab.IsEnabled = !busy;
        CaptureCardPanel.IsEnabled = !busy;
        // Status glyph and text are written only while busy; when the sender is idle or failed,
        // the last status text stays as it was.
        if (busy)
        {
            StatusGlyph.Text = snapshot.State == WindowsDesktopSenderState.Sharing ? "✓" : "…";
            StatusText.Text = snapshot.State == WindowsDesktopSenderState.Sharing
                ? $"{L10n.L("pririlia_link/desktop_share_title")} · {snapshot.Width}×{snapshot.Height}"
                : L10n.L("pririlia_link/desktop_preparing");
        }
        UpdateRolePresentation();
    }

    /// <summary>
    /// Async void event handler; it finishes as soon as RefreshQuickPairAsync completes.
    /// </summary>
    private async void OnQuickPairRefreshClick(object sender, RoutedEventArgs e) => await RefreshQuickPairAsync();

    /// <summary>
    /// Can be called away from the UI thread. All checks run in a DispatcherQueue callback, and the
    /// returned task ends with a prepared route to accept the request or null to reject it.
    /// </summary>
    private Task<PririliaLinkQuickPairPreparedRoute?> OnQuickPairRequested(
        PririliaLinkQuickPairResult result,
        CancellationToken cancellationToken)
    {
        // RunContinuationsAsynchronously stops the awaiting caller from running inline on the UI
        // thread inside TrySetResult.
        var completion = new TaskCompletionSource<PririliaLinkQuickPairPreparedRoute?>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        if (!DispatcherQueue.TryEnqueue(() =>
        {
            PririliaLinkPendingProfile? profile = null;
            var announcedInvitation = result.SecureInvitation;
            // Secure path: the invitation must validate and match the result's host and media
            // port, and no pending profile is built here.
            if (announcedInvitation is not null)
            {
                try { announcedInvitation.Validate(); }
                catch
                {
                    completion.TrySetResult(null);
                    return;
                }
                // Rejects the request when there is no secure identity, when the V2 gate is off or
                // the OS is unsupported, or when the invitation's Host (compared ordinally) or
                // Port differs from the result.
                if (result.SecureIdentity is null ||
                    !PririliaLinkSecurityV2FeatureGate.IsEnabled ||
                    !PririliaLinkSecurityV2FeatureGate.IsOperatingSystemSupported ||
                    !string.Equals(announcedInvitation.Host, result.Host, StringComparison.Ordinal) ||
                    announcedInvitation.Port != result.MediaPort)
                {
                    completion.TrySetResult(null);
                    return;
                }
            }
            else if (!PririliaLinkPendingProfile.TryCreate(
                result.Host, result.MediaPort, result.PairingCode, result.DeviceId,
                result.DeviceName, result.Platform, "qr", out profile) || profile is null)
            {
                // Without an invitation, the request needs a pending profile built from the plain
                // result fields with source "qr"; if TryCreate fails, it is rejected.
                completion.TrySetResult(null);
                return;
            }
            // Cancellation and closing are checked again here because the callback may run some
            // time after the request was queued.
            if (cancellationToken.IsCancellationRequested || _isClosed)
            {
                completion.TrySetResult(null);
                return;
            }
            // A production receiver accepts only when idle, not streaming and confirmed as owner;
            // a null owner callback counts as not being the owner.
            if (IsProductionReceiver)
            {
                if (IsEffectiveBusy || IsPririliaLinkStreaming || _productionOwnerCurrent?.Invoke() != true)
                {
                    completion.TrySetResult(null);
                    return;
                }
            }
            else if (IsWirelessPairInFlight || _service.IsRunning ||
                !AndroidPhoneSourceService.CanSwitchSession(_isRecording() || _captureService.IsPhoneSourceRecordingActive) ||
                _desktopSender.Snapshot.State is
                    WindowsDesktopSenderState.Preparing or WindowsDesktopSenderState.Sharing)
            {
                // Other modes reject the request while a wireless pair is running, the service is
                // running, recording blocks a session switch, or a desktop share is preparing or
                // sharing.
                completion.TrySetResult(null);
                return;
            }
            // Each accepted request gets a new, increasing generation. The route's commit callback
            // passes this same generation to ConsumeProductionQuickPairResultAsync so later steps
            // can tell stale routes apart.
            var destinationGeneration = Interlocked.Increment(ref _nextQuickPairDestinationGeneration);
            completion.TrySetResult(new PririliaLinkQuickPairPreparedRoute(destinationGeneration,
                commitCancellation => ConsumeProductionQuickPairResultAsync(
                    result, destinationGeneration, profile!, commitCancellation), null));
        }))
        {
            // If the callback can't be queued, the request resolves to null so the caller doesn't
            // wait forever.
            completion.TrySetResult(null);
        }
        // WaitAsync lets the caller's token end the wait even if the dispatcher callback never
        // runs; a result set later is ignored.
        return completion.Task.WaitAsync(cancellationToken);
    }

    /// <summary>
    /// Undoes one quick-pair session without touching a newer one. Each step is guarded by an exact
    /// match on the generation or the token source.
    /// </summary>
    private async ValueTask RollbackQuickPairSessionAsync(long destinationGeneration, CancellationTokenSource exactSession)
    {
        // The active generation is cleared only if it still equals this one, so a newer quick pair
        // keeps its value.
        Interlocked.CompareExchange(ref _activeQuickPairDestinationGeneration, 0L, destinationGeneration);
        // The token source may already be disposed; that exception is swallowed so the rollback
        // can go on.
        try { exactSession.Cancel(); }
        catch (ObjectDisposedException) { }
        // The service is stopped only if the shared session token is still this exact instance.
        if (ReferenceEquals(Volatile.Read(ref _sessionTaskCts), exactSession))
            await _service.StopAsync();
    }

    /// <summary>
    /// Logs the failure and stops the refresh timer right away; the UI changes are queued onto the
    /// dispatcher.
    /// </summary>
    private void OnQuickPairFailed(Exception error)
    {
        Logger.Error("PririliaLinkQuickPair", error, "Quick-pair listener failed");
        _quickPairRefreshTimer.Stop();
        DispatcherQueue.TryEnqueue(() =>
        {
            // The QR image is cleared so an old code is no longer shown beside the error.
            QuickPairQRCode.Source = null;
            StopReceiverPresence();
            QuickPairErrorText.Text = L10n.L("pririlia_link/quick_pair_unavailable");
            QuickPairNetworkHintText.Visibility = Visibility.Visible;
        });
    }

    /// <summary>
    /// The production receiver path has no in-flight guard, but its errors are caught and reported.
    /// The other path is skipped while a refresh or wireless pair is already running.
    /// </summary>
    private async Task RefreshAsync()
    {
        if (_isClosed) return;
        if (IsProductionReceiver)
        {
            try
            {
                await RefreshQuickPairAsync();
                // Checked after every await, because the dialog can close while the await is
                // pending.
                if (_isClosed) return;
                ApplyStatus(DestinationStatus);
                RenderDiscoveredDevices(_service.DiscoveredPririliaLinkDevices);
            }
            catch (Exception error)
            {
                ReportUiBoundaryFailure("Director Link refresh", error, true);
            }
            return;
        }
        if (_refreshInFlight || IsWirelessPairInFlight) return;
        _refreshInFlight = true;
        try
        {
            UpdateBusyState();
            // Shows a Connecting "checking" status before the probe starts.
            ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Connecting, null, L10n.L("android_source/status_checking"),
                AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, ControlAvailable: false, null, null));
            var probe = await _service.ProbeAsync();
            if (_isClosed) return;
            // showProbeStatus is false so that a USB failure is logged without overwriting the
            // status; the probe result is applied afterwards.
            await RefreshUsbDevicesAsync(showProbeStatus: false);
            if (_isClosed) return;
            ApplyProbe(probe);
        }
        catch (Exception error)
        {
            ReportUiBoundaryFailure("Link source refresh", error, true);
        }
        finally
        {
            // The flag is cleared even on failure, and busy state is taken again from the
            // service's current status rather than kept from before the refresh.
            _refreshInFlight = false;
            if (!_isClosed)
            {
                try
                {
                    _sessionBusy = IsBusyStatus(_service.CurrentStatus.State);
                    UpdateBusyState();
                }
                catch (Exception error)
                {
                    Logger.Error("AndroidPhoneSource", error, "Link refresh completion presentation failed");
                }
            }
        }
    }

    /// <summary>
    /// Skipped when closed, when a USB refresh is already running, or during a wireless pair unless
    /// allowDuringWirelessPair is set.
    /// </summary>
    private async Task RefreshUsbDevicesAsync(bool showProbeStatus, bool allowDuringWirelessPair = false)
    {
        if (_isClosed || _usbRefreshInFlight || (IsWirelessPairInFlight && !allowDuringWirelessPair))
            return;
        _usbRefreshInFlight = true;
        // Without bundled resources, the cards show ResourcesMissing both during and after the
        // refresh.
        _usbDiscoveryState = _service.HasBundledResources ? UsbDiscoveryState.Refreshing : UsbDiscoveryState.ResourcesMissing;
        UpdateUsbCards();
        try
        {
            UpdateWirelessPairAvailability();
            // The previous serial is saved so the selection can survive refilling the list.
            var selectedSerial = (UsbDeviceComboBox.SelectedItem as UsbDeviceChoice)?.Serial;
            var devices = await _service.GetAdbDevicesAsync(CancellationToken.None);
            if (_isClosed) return;
            _usbCardDevices = devices;
            _usbDiscoveryState = _service.HasBundledResources ? UsbDiscoveryState.Available : UsbDiscoveryState.ResourcesMissing;
            var choices = devices.Select(device =>
            {
                // Falls back to the serial when the model is blank; states other than the three
                // known ones show the enum name.
                var label = string.IsNullOrWhiteSpace(device.Model) ? device.Serial : device.Model;
                var stateText = device.State switch
                {
                    AdbDeviceConnectionState.Ready => L10n.L("android_source/device_authorized"),
                    AdbDeviceConnectionState.Unauthorized => L10n.L("android_source/device_unauthorized"),
                    AdbDeviceConnectionState.Offline => L10n.L("android_source/device_offline"),
                    _ => device.State.ToString()
                };
                return new UsbDeviceChoice(device.Serial, $"{label} · {stateText}", device.State == AdbDeviceConnectionState.Ready);
            }).ToList();
            // SelectReady picks the device to keep, given the earlier serial. The combo selects
            // the matching choice only when it is ready, and otherwise selects nothing.
            var selectedDevice = AdbDeviceListParser.SelectReady(devices, selectedSerial);
            UsbDeviceComboBox.ItemsSource = choices;
            UsbDeviceComboBox.SelectedItem = selectedDevice is null
                ? null
                : choices.FirstOrDefault(choice => choice.Serial == selectedDevice.Serial && choice.IsReady);
            UpdateUsbConnectAvailability();
        }
        catch (Exception error)
        {
            // A failure marks discovery as Failed; status is shown only when the caller asked for
            // it.
            _usbDiscoveryState = UsbDiscoveryState.Failed;
            ReportUiBoundaryFailure("USB source refresh", error, showProbeStatus);
        }
        finally
        {
            // The in-flight flag is always cleared; presentation errors here are logged so they
            // don't escape the finally block.
            _usbRefreshInFlight = false;
            if (!_isClosed)
            {
                UpdateUsbCards();
                try { UpdateWirelessPairAvailability(); }
                catch (Exception error)
                {
                    Logger.Error("AndroidPhoneSource", error, "USB refresh completion presentation failed");
                }
            }
        }
    }

    /// <summary>
    /// Always logs. After close it changes nothing in the UI; otherwise it disables USB connect
    /// and, when asked, shows the message as an Error status. Errors while presenting are logged
    /// rather than thrown.
    /// </summary>
    private void ReportUiBoundaryFailure(string operation, Exception error, bool showStatus)
    {
        Logger.Error("AndroidPhoneSource", error, operation + " failed");
        if (_isClosed) return;
        try
        {
            _selectedUsbDeviceIsReady = false;
            UsbConnectButton.IsEnabled = false;
            if (showStatus)
            {
                ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null, error.Message,
                    AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false, null, null));
            }
        }
        catch (Exception presentationError)
        {
            Logger.Error("AndroidPhoneSource", presentationError, operation + " error presentation failed");
        }
    }

    private void OnUsbDeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateUsbConnectAvailability();
    }

    private void OnWirelessPairInputChanged(object sender, TextChangedEventArgs e)
    {
        // The revision changes on every edit, so pairing work can tell that the inputs moved on.
        Interlocked.Increment(ref _wirelessSettingsRevision);
        UpdateWirelessPairAvailability();
    }

    private void OnWirelessPairCodeChanged(object sender, RoutedEventArgs e)
    {
        Interlocked.Increment(ref _wirelessSettingsRevision);
        // Keeps only ASCII digits, at most six. For example, "12a3-4567" becomes "123456".
        var digits = new string(WirelessPairCodePasswordBox.Password.Where(char.IsAsciiDigit).Take(6).ToArray());
        // Written back only when it differs. Setting Password raises this handler again, and that
        // second pass finds no change and stops.
        if (digits != WirelessPairCodePasswordBox.Password)
            WirelessPairCodePasswordBox.Password = digits;
        UpdateWirelessPairAvailability();
    }

    private void UpdateWirelessPairAvailability()
    {
        // The service decides availability from the in-flight pair flag, a combined busy flag
        // (progress shown or USB refresh running) and the three text inputs.
        WirelessPairButton.IsEnabled = AndroidPhoneSourceService.CanSubmitWirelessAdbPairing(
            Volatile.Read(ref _wirelessPairInFlight) != 0, StatusProgress.IsActive || _usbRefreshInFlight,
            WirelessPairAddressTextBox.Text, WirelessPairCodePasswordBox.Password, WirelessConnectAddressTextBox.Text);
    }

    private void UpdateUsbConnectAvailability()
    {
        // Only a ready choice counts as selected for connecting.
        _selectedUsbDeviceIsReady = UsbDeviceComboBox.SelectedItem is UsbDeviceChoice choice && choice.IsReady;
        UsbConnectButton.Tag = (UsbDeviceComboBox.SelectedItem as UsbDeviceChoice)?.Serial;
        // Connect also stays disabled while the status progress indicator is active.
        UsbConnectButton.IsEnabled = _selectedUsbDeviceIsReady && !StatusProgress.IsActive;
        UpdateWirelessDebugVisibility();
    }

    private void UpdateWirelessDebugVisibility()
    {
        // Hiding the expander also collapses it, so it reappears collapsed.
        var showDebug = AndroidPhoneSourceService.ShouldShowWirelessDebugEntry(_service.CurrentStatus);
        WirelessDebugExpander.Visibility = showDebug ? Visibility.Visible : Visibility.Collapsed;
        if (!showDebug) WirelessDebugExpander.IsExpanded = false;
    }

    private void ApplyProbe(AndroidPhoneSourceProbeResult result)
    {
        // Only Ready gets the check glyph; every other kind shows "!".
        StatusGlyph.Text = result.Kind == AndroidPhoneSourceProbeKind.Ready ? "✓" : "!";
        StatusText.Text = result.Kind switch
        {
            AndroidPhoneSourceProbeKind.ResourcesMissing => L10n.L("android_source/status_companion_missing"),
            AndroidPhoneSourceProbeKind.NoDevice => L10n.L("android_source/status_no_device"),
            AndroidPhoneSourceProbeKind.Unauthorized => L10n.L("android_source/status_unauthorized"),
            AndroidPhoneSourceProbeKind.Offline => L10n.L("android_source/status_offline"),
            AndroidPhoneSourceProbeKind.Ready => L10n.L("android_source/status_ready", result.DeviceLabel ?? "Android"),
            _ => L10n.L("android_source/status_error", result.Detail ?? "unknown")
        };
        ResourcePathText.Visibility = result.Kind == AndroidPhoneSourceProbeKind.ResourcesMissing
            ? Visibility.Visible
            : Visibility.Collapsed;
        UpdateWirelessDebugVisibility();
    }

    /// <summary>
    /// Async void click handler that runs the same refresh as the quick-pair and probe paths above.
    /// </summary>
    private async void OnRefreshClick(object sender, RoutedEventArgs e)
    {
        await RefreshAsync();
    }
}

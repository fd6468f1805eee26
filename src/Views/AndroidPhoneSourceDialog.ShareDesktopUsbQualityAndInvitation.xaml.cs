/*
 * Handles three parts of the Android phone source dialog: starting desktop sharing as a sender,
 * restarting the USB phone session when its quality changes, and drawing the quick-pair QR code.
 * Desktop start holds _sessionSwitchLock throughout. It stops any running phone session and waits
 * for its task, then checks quality and membership gates before starting the sender. A USB quality
 * change hands a start delegate to SwitchSessionAsync, which also switches the studio camera
 * relay. Both QR methods share _quickPairRefreshLock and _quickPairRefreshGeneration, so only the
 * newest render updates the image, the receiver presence and the refresh timer.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Helpers;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using QRCoder;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog
{
    private async void ShareDesktopStartButton_Click(object sender, RoutedEventArgs e)
    {
        // The telemetry task is discarded, so reporting never delays the click.
        _ = TelemetryService.ReportPririliaLinkEventAsync("role_selected", "sender", null, null, null, null, null);
        // Held for the whole start so that another click or session switch cannot interleave with
        // it; the finally below releases it on every path, early returns included.
        await _sessionSwitchLock.WaitAsync();
        try
        {
            try
            {
                // Switching is refused while either the main recorder or the phone-source capture
                // is recording, and the refusal is shown as an Error status.
                if (!AndroidPhoneSourceService.CanSwitchSession(
                        _isRecording() || _captureService.IsPhoneSourceRecordingActive))
                {
                    ApplyStatus(new AndroidPhoneSourceStatus(
                        AndroidPhoneSourceState.Error,
                        null,
                        L10n.L("error/cannot_switch_recording"),
                        AndroidPhoneSourceTransport.None,
                        AndroidPhoneAudioState.Unknown,
                        false,
                        null,
                        null));
                    return;
                }

                if (_service.IsRunning)
                {
                    if (!await ConfirmSessionInterruptionAsync())
                    {
                        return;
                    }
                    // The confirmation dialog awaits the user, and recording may start meanwhile,
                    // so the recording check is repeated before anything is stopped.
                    if (!AndroidPhoneSourceService.CanSwitchSession(
                            _isRecording() || _captureService.IsPhoneSourceRecordingActive))
                    {
                        ApplyStatus(new AndroidPhoneSourceStatus(
                            AndroidPhoneSourceState.Error,
                            null,
                            L10n.L("error/cannot_switch_recording"),
                            AndroidPhoneSourceTransport.None,
                            AndroidPhoneAudioState.Unknown,
                            false,
                            null,
                            null));
                        return;
                    }
                    // The session token is cancelled before StopAsync so the running session loop
                    // can unwind while the service stops.
                    _sessionTaskCts?.Cancel();
                    await _service.StopAsync();
                }

                // The task is read before cancelling and then awaited only for completion; its
                // exceptions are swallowed because a failed old session must not block the new
                // one.
                Task? sessionTask = _sessionTask;
                _sessionTaskCts?.Cancel();
                if (sessionTask != null)
                {
                    try
                    {
                        await sessionTask;
                    }
                    catch
                    {
                    }
                }

                // These throws land in the outer catch, so a missing window or display only logs
                // an error and starts nothing.
                MainWindow mainWindow = App.MainWindow
                    ?? throw new InvalidOperationException("Main window is unavailable.");
                DesktopDisplayOption display = ShareDesktopDisplayComboBox.SelectedItem as DesktopDisplayOption
                    ?? throw new InvalidOperationException("No display is selected.");
                // A missing or unparsable Tag falls back to Clear quality.
                WindowsDesktopSenderQuality quality =
                    ShareDesktopQualityComboBox.SelectedItem is ComboBoxItem item &&
                    Enum.TryParse(item.Tag?.ToString(), out WindowsDesktopSenderQuality parsed)
                        ? parsed
                        : WindowsDesktopSenderQuality.Clear;
                bool qualityUnlocked = mainWindow.ViewModel.IsLinkQualityUnlocked;
                // A Pro-only quality without the unlock puts the combo box back on the Clear item
                // and shows the Pro gate instead of starting.
                if (WindowsDesktopSenderQualityPolicy.RequiresPro(quality) && !qualityUnlocked)
                {
                    ShareDesktopQualityComboBox.SelectedItem = ShareDesktopClearQualityItem;
                    mainWindow.ViewModel.RequirePro("pro/link_ultra_quality/locked", ShowMembershipGateNotice);
                    return;
                }

                // Called before the membership check, so it runs even when that check then stops
                // the start.
                WindowsDesktopSenderService.EnableForUserRequest();
                var vm = mainWindow.ViewModel;
                if (!vm.RequireMembershipFeature(
                        WindowsMembershipFeature.LinkSending,
                        "pririlia_link/account_access_required",
                        ShowMembershipGateNotice))
                {
                    return;
                }

                // The admissions are captured as functions that the sender can re-check later. The
                // quality admission counts only when the chosen quality needs Pro, so a Clear
                // share stays admitted even if the quality entitlement lapses.
                var current = vm.CaptureMembershipAdmission(WindowsMembershipFeature.LinkSending);
                var qualityCurrent = vm.CaptureMembershipAdmission(WindowsMembershipFeature.LinkQuality);
                Func<bool> isAdmitted = () =>
                    current() && (!WindowsDesktopSenderQualityPolicy.RequiresPro(quality) || qualityCurrent());
                // The lambda reads the allowance each time it is called, whereas the argument
                // passed below is the value at start.
                Func<int> receiverLimit = () => vm.CreationAllowance.LinkReceivers;
                Func<Task<CreationReservation>> reserveCreation =
                    () => vm.ReserveCreationAsync(WindowsMembershipFeature.LinkSending);

                // The secure start is used only when the feature gate is on and the OS is
                // supported; both paths get identical arguments.
                if (PririliaLinkSecurityV2FeatureGate.IsEnabled &&
                    PririliaLinkSecurityV2FeatureGate.IsOperatingSystemSupported)
                {
                    await _desktopSender.StartSecureAsync(
                        display.Display.Handle,
                        quality,
                        qualityUnlocked,
                        vm.CreationAllowance.LinkReceivers,
                        isAdmitted,
                        receiverLimit,
                        reserveCreation);
                }
                else
                {
                    await _desktopSender.StartAsync(
                        display.Display.Handle,
                        quality,
                        qualityUnlocked,
                        vm.CreationAllowance.LinkReceivers,
                        isAdmitted,
                        receiverLimit,
                        reserveCreation);
                }
            }
            catch (Exception ex)
            {
                // The handler is async void, so every failure is caught here and only logged; no
                // status is shown to the user.
                Logger.Error("PririliaLinkDesktopSender", ex, "UI start failed");
            }
        }
        finally
        {
            _sessionSwitchLock.Release();
        }
    }

    private async void UsbQualityCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A missing or unparsable Tag yields the enum's default value.
        PhoneSourceUsbQuality quality = UsbQualityComboBox.SelectedItem is ComboBoxItem item &&
                                        Enum.TryParse(item.Tag?.ToString(), out PhoneSourceUsbQuality parsed)
            ? parsed
            : default;
        // Null when no USB device is selected; it is passed on unchanged.
        string? serial = (UsbDeviceComboBox.SelectedItem as UsbDeviceChoice)?.Serial;
        await SwitchSessionAsync(
            async cancellationToken =>
            {
                // A first-frame signal exists only when the relay is enabled. The relay then
                // receives its Task, or null, so it can wait for video before switching.
                TaskCompletionSource<bool>? firstFrame =
                    _studioCameraRelay.IsEnabled ? new TaskCompletionSource<bool>() : null;
                await _service.StartAdbUsbAsync(
                    serial,
                    quality,
                    _studioCameraRelay.VideoTarget,
                    _studioCameraRelay.AudioTarget,
                    cancellationToken,
                    firstFrame);
                try
                {
                    await _studioCameraRelay
                        .SwitchAsync(_service, firstFrame?.Task, cancellationToken)
                        .ConfigureAwait(true);
                }
                catch
                {
                    // If the relay switch fails, the USB session just started is stopped and the
                    // exception is rethrown to SwitchSessionAsync.
                    await _service.StopAsync().ConfigureAwait(true);
                    throw;
                }
            });
    }

    private async Task RefreshQuickPairCodeAsync()
    {
        // A production receiver whose owner check is missing or false gets quick pair stopped, the
        // QR cleared, presence stopped and a message shown.
        if (IsProductionReceiver && _productionOwnerCurrent?.Invoke() != true)
        {
            _quickPair.Stop();
            QuickPairQRCode.Source = null;
            StopReceiverPresence();
            QuickPairErrorText.Text = Studio.StudioText.Key("s_f6ed4aff01");
            return;
        }
        // While streaming, no new code is made; only the connection state is refreshed.
        if (IsPririliaLinkStreaming)
        {
            UpdateQuickPairConnectionState(DestinationStatus);
            return;
        }
        // WaitAsync(0) never blocks: if a refresh or invitation render already holds the lock,
        // this call is dropped, not queued.
        if (_isClosed || !await _quickPairRefreshLock.WaitAsync(0))
        {
            return;
        }

        // Each run takes a new generation. After every await the run compares it and leaves the UI
        // alone if the generation has moved on.
        long generation = ++_quickPairRefreshGeneration;
        QuickPairProgress.IsActive = true;
        QuickPairProgress.Visibility = Visibility.Visible;
        QuickPairRefreshButton.IsEnabled = false;
        try
        {
            QuickPairErrorText.Text = "";
            QuickPairNetworkHintText.Visibility = Visibility.Collapsed;
            (string payload, byte[] png) = await Task.Run(() => _quickPair.Start());
            // The PNG bytes are copied into an in-memory stream. DetachStream keeps the stream
            // open when the writer is disposed, so BitmapImage can read it.
            using var stream = new InMemoryRandomAccessStream();
            using (DataWriter writer = new(stream.GetOutputStreamAt(0)))
            {
                writer.WriteBytes(png);
                await writer.StoreAsync();
                writer.DetachStream();
            }
            if (_isClosed || generation != _quickPairRefreshGeneration)
            {
                return;
            }
            // Rewinds to the start so the decoder reads the whole PNG.
            stream.Seek(0);
            var bitmap = new BitmapImage();
            await bitmap.SetSourceAsync(stream);
            if (_isClosed || generation != _quickPairRefreshGeneration)
            {
                return;
            }
            QuickPairQRCode.Source = bitmap;
            StartReceiverPresence();
            // Stop then Start restarts the refresh interval from this successful render.
            _quickPairRefreshTimer.Stop();
            _quickPairRefreshTimer.Start();
        }
        catch (Exception ex)
        {
            // A failure from a superseded run is ignored, so it cannot clear a newer QR.
            if (_isClosed || generation != _quickPairRefreshGeneration)
            {
                return;
            }
            QuickPairQRCode.Source = null;
            StopReceiverPresence();
            QuickPairErrorText.Text = L10n.L("pririlia_link/quick_pair_unavailable");
            QuickPairNetworkHintText.Visibility = Visibility.Visible;
            _quickPairRefreshTimer.Stop();
            Logger.Error("PririliaLinkQuickPair", ex, "Quick-pair QR unavailable");
        }
        finally
        {
            // Only the current generation restores the progress ring and button. Connection guides
            // update whenever the dialog is open, and the lock is always released.
            if (!_isClosed && generation == _quickPairRefreshGeneration)
            {
                QuickPairProgress.IsActive = false;
                QuickPairProgress.Visibility = Visibility.Collapsed;
                QuickPairRefreshButton.IsEnabled = true;
            }
            if (!_isClosed)
            {
                UpdateConnectionGuides();
            }
            _quickPairRefreshLock.Release();
        }
    }

    /// <summary>
    /// Renders a given invitation into the QR using the same lock, generation and UI steps as
    /// RefreshQuickPairCodeAsync. It returns at once if the invitation is no longer the current
    /// one.
    /// </summary>
    private async void SendQuickPairInvitationAsync(string invitation)
    {
        if (IsProductionReceiver && _productionOwnerCurrent?.Invoke() != true)
        {
            return;
        }
        // Wait(0) is the synchronous non-blocking form; a busy lock drops this render.
        if (_isClosed || invitation != _currentQuickPairInvitation ||
            !_quickPairRefreshLock.Wait(0))
        {
            return;
        }

        long generation = ++_quickPairRefreshGeneration;
        QuickPairProgress.IsActive = true;
        QuickPairProgress.Visibility = Visibility.Visible;
        QuickPairRefreshButton.IsEnabled = false;
        try
        {
            QuickPairErrorText.Text = "";
            QuickPairNetworkHintText.Visibility = Visibility.Collapsed;
            byte[] png = await Task.Run(() => _quickPair.Render(invitation));
            using var stream = new InMemoryRandomAccessStream();
            using (DataWriter writer = new(stream.GetOutputStreamAt(0)))
            {
                writer.WriteBytes(png);
                await writer.StoreAsync();
                writer.DetachStream();
            }
            // The invitation is checked again as well, since a newer invitation may have replaced
            // it while the PNG was rendered.
            if (_isClosed || generation != _quickPairRefreshGeneration ||
                invitation != _currentQuickPairInvitation)
            {
                return;
            }
            stream.Seek(0);
            var bitmap = new BitmapImage();
            await bitmap.SetSourceAsync(stream);
            if (_isClosed || generation != _quickPairRefreshGeneration ||
                invitation != _currentQuickPairInvitation)
            {
                return;
            }
            QuickPairQRCode.Source = bitmap;
            StartReceiverPresence();
            _quickPairRefreshTimer.Stop();
            _quickPairRefreshTimer.Start();
        }
        catch (Exception ex)
        {
            // Unlike the success path, the failure path checks only the generation before clearing
            // the QR and showing the network hint.
            if (_isClosed || generation != _quickPairRefreshGeneration)
            {
                return;
            }
            QuickPairQRCode.Source = null;
            StopReceiverPresence();
            QuickPairErrorText.Text = L10n.L("pririlia_link/quick_pair_unavailable");
            QuickPairNetworkHintText.Visibility = Visibility.Visible;
            _quickPairRefreshTimer.Stop();
            Logger.Error("PririliaLinkQuickPair", ex, "Quick-pair QR unavailable");
        }
        finally
        {
            if (!_isClosed && generation == _quickPairRefreshGeneration)
            {
                QuickPairProgress.IsActive = false;
                QuickPairProgress.Visibility = Visibility.Collapsed;
                QuickPairRefreshButton.IsEnabled = true;
            }
            if (!_isClosed) UpdateConnectionGuides();
            _quickPairRefreshLock.Release();
        }
    }
}

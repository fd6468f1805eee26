/*
 * Starts a desktop-sharing session, starts a USB session and refreshes the quick-pair QR code for
 * the dialog. The desktop start holds `_sessionSwitchLock` for its whole run. It stops any running
 * service once the user confirms, waits for the previous session task, and checks quality and
 * membership gates. It then gives the sender delegates that re-check ownership on each call. The
 * QR refresh runs `_quickPair.Start` on a background thread, and a generation counter drops
 * results that are stale once the awaits finish.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using Windows.Storage.Streams;

namespace SelvoNor.Views
{
    public sealed partial class AndroidPhoneSourceDialog : ContentDialog
    {
        /// <summary>
        /// This is an async void handler, so nothing escapes it. Any failure in the inner try,
        /// including the InvalidOperationExceptions below, is only logged. The finally block
        /// releases the lock even on early returns.
        /// </summary>
        private async void OnShareDesktopStartClicked(object sender, RoutedEventArgs e)
        {
            TelemetryService.ReportPririliaLinkEventAsync("role_selected", "sender");
            // The lock keeps two clicks from interleaving stop and start. ConfigureAwait(true)
            // keeps the continuation on the UI thread, because the combo boxes and tab are read
            // later.
            await _sessionSwitchLock.WaitAsync().ConfigureAwait(true);
            try
            {
                try
                {
                    // Recording counts as active if either the dialog's `_isRecording` callback or
                    // the capture service's phone-source flag reports it.
                    bool recording = _isRecording() || _captureService.IsPhoneSourceRecordingActive;
                    if (!AndroidPhoneSourceService.CanSwitchSession(recording))
                    {
                        ApplyStatus(new AndroidPhoneSourceStatus(
                            AndroidPhoneSourceState.Error,
                            null,
                            L10n.L("error/cannot_switch_recording"),
                            AndroidPhoneSourceTransport.None,
                            AndroidPhoneAudioState.Unknown,
                            false,
                            null));
                        return;
                    }
                    if (_service.IsRunning)
                    {
                        // If the user declines, the method returns and the running session is left
                        // untouched.
                        if (!await ConfirmSessionInterruptionAsync())
                            return;
                        // The recording state is read again because it may have changed while the
                        // confirmation was shown.
                        recording = _isRecording() || _captureService.IsPhoneSourceRecordingActive;
                        if (!AndroidPhoneSourceService.CanSwitchSession(recording))
                        {
                            ApplyStatus(new AndroidPhoneSourceStatus(
                                AndroidPhoneSourceState.Error,
                                null,
                                L10n.L("error/cannot_switch_recording"),
                                AndroidPhoneSourceTransport.None,
                                AndroidPhoneAudioState.Unknown,
                                false,
                                null));
                            return;
                        }
                        // The token is cancelled before StopAsync so the session task observes
                        // cancellation while the service stops.
                        _sessionTaskCts?.Cancel();
                        await _service.StopAsync();
                    }
                    // The task is captured before cancelling and then awaited, so the old session
                    // has wound down before a new one starts. Its fault or cancellation is
                    // swallowed, so it cannot abort this start.
                    Task previousSession = _sessionTask;
                    _sessionTaskCts?.Cancel();
                    if (previousSession != null)
                    {
                        try
                        {
                            await previousSession;
                        }
                        catch
                        {
                        }
                    }

                    var window = App.MainWindow ?? throw new InvalidOperationException("Main window is unavailable.");
                    var selected = ShareDesktopDisplayComboBox.SelectedItem as DesktopDisplayOption
                        ?? throw new InvalidOperationException("No display is selected.");
                    // A missing selection, a missing tag or an unparsable tag all fall back to
                    // Clear.
                    WindowsDesktopSenderQuality sessionQuality =
                        Enum.TryParse((ShareDesktopQualityComboBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(),
                            out WindowsDesktopSenderQuality selectedQuality)
                            ? selectedQuality
                            : WindowsDesktopSenderQuality.Clear;
                    bool canUseUltra = window.ViewModel.IsLinkQualityUnlocked;
                    // A Pro-only quality without the unlock resets the selection to the Clear
                    // item, shows the gate notice and returns. The user must click Start again.
                    if (WindowsDesktopSenderQualityPolicy.RequiresPro(sessionQuality) && !canUseUltra)
                    {
                        ShareDesktopQualityComboBox.SelectedItem = ShareDesktopClearQualityItem;
                        window.ViewModel.RequirePro(
                            "pro/link_ultra_quality/locked",
                            ShowMembershipGateNotice);
                        return;
                    }

                    WindowsDesktopSenderService.EnableForUserRequest();
                    var vm = window.ViewModel;
                    if (!vm.RequireMembershipFeature(
                        WindowsMembershipFeature.LinkSending,
                        "pririlia_link/account_access_required",
                        ShowMembershipGateNotice))
                    {
                        return;
                    }
                    // The admissions are delegates that are invoked later, so they are
                    // re-evaluated each time the sender calls back, not just checked once here.
                    var admission = vm.CaptureMembershipAdmission(
                        WindowsMembershipFeature.LinkSending);
                    var qualityAdmission = vm.CaptureMembershipAdmission(
                        WindowsMembershipFeature.LinkQuality);
                    // `ownerCurrent` is true only while the share tab is visible and the
                    // LinkSending admission holds. The quality admission is consulted only when
                    // the chosen quality requires Pro. For example, with Clear quality
                    // `qualityAdmission` is never called.
                    Func<bool> ownerCurrent = () =>
                        ShareDesktopTab.Visibility == Visibility.Visible
                        && admission()
                        && (!WindowsDesktopSenderQualityPolicy.RequiresPro(sessionQuality) || qualityAdmission());
                    // Reads the receiver allowance at call time. It returns 0 as soon as ownership
                    // lapses, which stops new connections.
                    Func<int> maxConnections = () => ownerCurrent()
                        ? vm.CreationAllowance.LinkReceivers
                        : 0;
                    // Once ownership lapses, this yields a completed task with a null reservation
                    // instead of reserving.
                    Func<Task<CreationReservation?>> reserveCreation = () => ownerCurrent()
                        ? vm.ReserveCreationAsync(WindowsMembershipFeature.LinkSending)
                        : Task.FromResult<CreationReservation?>(null);
                    // The secure start is used only when the feature gate is on and the OS is
                    // supported. Both paths get the same arguments. `LinkReceivers` is passed as a
                    // snapshot taken now, while the delegates re-read it later.
                    if (PririliaLinkSecurityV2FeatureGate.IsEnabled
                        && PririliaLinkSecurityV2FeatureGate.IsOperatingSystemSupported)
                    {
                        await _desktopSender.StartSecureAsync(
                            selected.Display.Handle,
                            sessionQuality,
                            canUseUltra,
                            vm.CreationAllowance.LinkReceivers,
                            ownerCurrent,
                            maxConnections,
                            reserveCreation);
                    }
                    else
                    {
                        await _desktopSender.StartAsync(
                            selected.Display.Handle,
                            sessionQuality,
                            canUseUltra,
                            vm.CreationAllowance.LinkReceivers,
                            ownerCurrent,
                            maxConnections,
                            reserveCreation);
                    }
                }
                catch (Exception ex)
                {
                    // Only logs the failure; no error status is applied to the dialog.
                    Logger.Error("PririliaLinkDesktopSender", ex, "UI start failed");
                }
            }
            finally
            {
                _sessionSwitchLock.Release();
            }
        }

        private async void OnUsbStartClicked(object sender, RoutedEventArgs e)
        {
            // An unparsable or missing tag defaults to Balanced. The serial is null when no device
            // is selected and is passed on as is.
            var quality = Enum.TryParse((UsbQualityComboBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(), out PhoneSourceUsbQuality q)
                ? q : PhoneSourceUsbQuality.Balanced;
            var serial = (UsbDeviceComboBox.SelectedItem as UsbDeviceChoice)?.Serial;
            // `SwitchSessionAsync` gets a factory that takes the cancellation token, so it
            // controls when the USB start runs.
            await SwitchSessionAsync(token => _service.StartUsbAsync(serial, quality, token));
        }

        private async Task RefreshQuickPairAsync(
            bool showProgress = true,
            bool discardActiveSession = false,
            bool regeneratePairingCode = false)
        {
            // A production receiver whose owner check is not true (false or null) stops quick
            // pair, clears the QR and shows a message instead of refreshing.
            if (IsProductionReceiver && _productionOwnerCurrent?.Invoke() != true)
            {
                _quickPair.Stop();
                QuickPairQRCode.Source = null;
                QuickPairErrorText.Text = StudioText.Key("s_f6ed4aff01");
                return;
            }
            // While streaming, only the connection state is updated and no new code is generated.
            if (IsPririliaLinkStreaming)
            {
                UpdateQuickPairConnectionState(DestinationStatus);
                return;
            }
            // WaitAsync(0) returns false at once if another refresh holds the lock, so overlapping
            // refreshes are dropped, not queued.
            if (_isClosed || !await _quickPairRefreshLock.WaitAsync(0))
                return;
            // Each refresh that passes the lock takes a new generation. After each await, the
            // result is discarded if `_isClosed` is set or the field no longer matches this
            // generation.
            long generation = ++_quickPairRefreshGeneration;
            QuickPairProgress.IsActive = true;
            QuickPairProgress.Visibility = Visibility.Visible;
            QuickPairRefreshButton.IsEnabled = false;
            try
            {
                QuickPairErrorText.Text = "";
                QuickPairNetworkHintText.Visibility = Visibility.Collapsed;
                var qr = await Task.Run(() => _quickPair.Start()).ConfigureAwait(true);
                byte[] pngBytes = qr.Png;
                using var stream = new InMemoryRandomAccessStream();
                // DetachStream keeps disposing the writer from closing the in-memory stream that
                // the bitmap reads next.
                using (var writer = new DataWriter(stream.GetOutputStreamAt(0)))
                {
                    writer.WriteBytes(pngBytes);
                    await writer.StoreAsync();
                    writer.DetachStream();
                }
                if (_isClosed || generation != _quickPairRefreshGeneration)
                    return;
                // Rewinds to the start so decoding reads the PNG from its first byte.
                stream.Seek(0);
                var bitmap = new BitmapImage();
                await bitmap.SetSourceAsync(stream);
                if (_isClosed || generation != _quickPairRefreshGeneration)
                    return;
                QuickPairQRCode.Source = bitmap;
                // Stop then Start restarts the timer, so the next automatic refresh is timed from
                // this successful one.
                _quickPairRefreshTimer.Stop();
                _quickPairRefreshTimer.Start();
            }
            catch (Exception ex)
            {
                // Errors from a stale or closed refresh are ignored so they do not overwrite newer
                // UI.
                if (_isClosed || generation != _quickPairRefreshGeneration)
                    return;
                QuickPairQRCode.Source = null;
                QuickPairErrorText.Text = L10n.L("pririlia_link/quick_pair_unavailable");
                QuickPairNetworkHintText.Visibility = Visibility.Visible;
                // After a failure the timer stays stopped, so no automatic retry happens until a
                // refresh is started again.
                _quickPairRefreshTimer.Stop();
                Logger.Error("PririliaLinkQuickPair", ex, "Quick-pair QR unavailable");
            }
            finally
            {
                // Only the current generation restores the progress ring and button. The lock is
                // released in every case so later refreshes can run.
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
}

/*
 * Handles the connection and control actions of the Android phone source dialog. These are
 * wireless ADB pairing, rendering the USB device cards, and starting a USB stream with a single
 * retry on transient failure. It also sends keys, text, clipboard contents, files and APKs to the
 * phone, each gated by the Android control unlock, and connects Pririlia Link either through the
 * production receiver delegate or through a session switch. Persisted settings and pairing
 * credentials are loaded off the UI thread and applied through the dialog dispatcher. They are
 * applied only while `_credentialLoadGeneration`, the route and snapshot revisions and
 * `_wirelessSettingsRevision` still match the values captured when the load began, so a newer load
 * or a user edit wins over older data.
 */
using SelvoNor.Services;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Runtime.InteropServices;
using CommunityToolkit.WinUI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using WinRT.Interop;
using Microsoft.UI.Dispatching;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog
{
    /// <summary>
    /// Pairs over wireless ADB. A second click is dropped rather than queued while the dialog is
    /// busy, a USB refresh runs, another session switch holds `_sessionSwitchLock` or a pair is
    /// already in flight. Both endpoints are saved before pairing, and the USB list is refreshed on
    /// success. The finally block always clears the typed pairing code, resets the in-flight flag,
    /// recomputes `_sessionBusy` from the service state and releases the lock, including on the
    /// early returns inside the try.
    /// </summary>
    private async void OnWirelessPairClick(object sender, RoutedEventArgs e)
    {
        if (IsEffectiveBusy || _usbRefreshInFlight) return;
        // `Wait(0)` returns false at once when the lock is taken, so this never blocks the UI
        // thread.
        if (!_sessionSwitchLock.Wait(0)) return;
        // `Exchange` returns the previous value, so a nonzero result means another pair owns the
        // flag; the lock acquired just above must be released before returning.
        if (Interlocked.Exchange(ref _wirelessPairInFlight, 1) != 0) { _sessionSwitchLock.Release(); return; }
        try
        {
            UpdateBusyState();
            // Invalid input shows the setup steps instead of an error. That covers a pair or
            // connect address that cannot be normalized, or a code that fails
            // `IsValidPairingCode`.
            if (!AndroidPhoneSourceService.TryNormalizeWirelessAdbEndpoint(WirelessPairAddressTextBox.Text, out var pairEndpoint)
                || !AndroidPhoneSourceService.TryNormalizeWirelessAdbEndpoint(WirelessConnectAddressTextBox.Text, out var connectEndpoint)
                || !AndroidPhoneSourceService.IsValidPairingCode(WirelessPairCodePasswordBox.Password))
            { WirelessPairStatusText.Text = L10n.L("android_source/wireless_debug_steps"); return; }
            // `BeginPersistedSettingsLoad` increments this generation, so comparing it after the
            // save detects a reload that started meanwhile.
            long dialogGeneration = Volatile.Read(ref _credentialLoadGeneration);
            // The settings write runs on the thread pool; `ConfigureAwait(true)` brings the
            // continuation back to the UI thread because the following lines touch controls.
            await Task.Run(() => { var settings = AppSettings.Instance; settings.Set("AndroidPhoneSource.WirelessPairAddress", pairEndpoint); settings.Set("AndroidPhoneSource.WirelessConnectAddress", connectEndpoint); }).ConfigureAwait(true);
            // Abandons the pair if the dialog closed or a settings reload began while saving,
            // since that reload may overwrite these address boxes.
            if (_isClosed || dialogGeneration != Volatile.Read(ref _credentialLoadGeneration)) return;
            await _service.PairWirelessAdbAsync(pairEndpoint, WirelessPairCodePasswordBox.Password, connectEndpoint);
            WirelessPairStatusText.Text = L10n.L("android_source/wireless_pair_success");
            // Runs only after a successful pair; a failing pair jumps to the catch and shows the
            // exception message instead.
            await RefreshUsbDevicesAsync(false, true);
        }
        catch (Exception exception) { WirelessPairStatusText.Text = exception.Message; }
        finally { WirelessPairCodePasswordBox.Password = ""; Interlocked.Exchange(ref _wirelessPairInFlight, 0); _sessionBusy = IsBusyStatus(_service.CurrentStatus.State); _sessionSwitchLock.Release(); UpdateBusyState(); }
    }

/// <summary>
/// Follows the same rule as `UpdateUsbCards`: a serial only while the transport is USB and the
/// state is neither Idle nor Error. It prefers the service's active control serial and falls back
/// to the serial the user requested.
/// </summary>
private string? CurrentUsbCardSerial => _service.CurrentStatus.Transport == AndroidPhoneSourceTransport.Usb && _service.CurrentStatus.State is not (AndroidPhoneSourceState.Idle or AndroidPhoneSourceState.Error) ? _service.ActiveControlSerial ?? _requestedUsbCardSerial : null;
    /// <summary>
    /// Pushes the current USB card state to the panel. Example: USB transport in a non-idle,
    /// non-error state with no decoded frame yet gives a non-null active serial, frame false and
    /// the waiting argument true. Cards are disabled in production-receiver mode or while the
    /// dialog is busy.
    /// </summary>
    private void UpdateUsbCards()
    {
        if (_isClosed) return;
        var status = _service.CurrentStatus;
        bool activeUsb = status.Transport == AndroidPhoneSourceTransport.Usb && status.State is not (AndroidPhoneSourceState.Idle or AndroidPhoneSourceState.Error);
        string? activeSerial = activeUsb ? _service.ActiveControlSerial ?? _requestedUsbCardSerial : null;
        bool frame = activeUsb && _service.HasDecodedUsbFrame;
        UsbDevicesPanel.SetState(_usbCardDevices, _usbDiscoveryState, activeSerial, frame, activeUsb && !frame, IsProductionReceiver || IsEffectiveBusy, _usbConnectionFailureSerial);
    }
/// <summary>
/// The serial comes from the clicked element's `Tag`. A missing or non-string tag becomes an empty
/// string and the click does nothing.
/// </summary>
private async void OnUsbConnectClick(object sender, RoutedEventArgs e) { string serial = (sender as FrameworkElement)?.Tag as string ?? ""; if (serial.Length > 0) await ConnectUsbCardAsync(serial); }

    /// <summary>
    /// Clears the previous failure marker and re-renders first, so a retried card no longer shows
    /// as failed. Any exception while the token is not cancelled marks this serial as failed and is
    /// rethrown. A cancellation exception propagates without marking the card.
    /// </summary>
    private async Task StartUsbWithRetryAsync(string serial, PhoneSourceUsbQuality quality, CancellationToken cancellationToken)
    {
        _usbConnectionFailureSerial = null;
        UpdateUsbCards();
        try
        {
            await RunUsbWithRetryAsync(serial, quality, cancellationToken);
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            _usbConnectionFailureSerial = serial;
            if (!_isClosed) UpdateUsbCards();
            throw;
        }
    }
    /// <summary>
    /// Retries exactly once, and only for failures `IsTransientUsbStreamFailure` accepts. Any other
    /// exception, or a second failure, propagates unchanged. During the 350 ms pause the retry flag
    /// marks the dialog busy.
    /// </summary>
    private async Task RunUsbWithRetryAsync(string serial, PhoneSourceUsbQuality quality, CancellationToken cancellationToken)
    {
        try
        {
            await _service.StartUsbAsync(serial, quality, cancellationToken);
        }
        catch (Exception exception) when (AndroidPhoneSourceService.IsTransientUsbStreamFailure(exception))
        {
            Logger.Log("AndroidPhoneSource", "USB stream ended before stabilization; retrying once");
            Interlocked.Exchange(ref _sessionRetryInFlight, 1);
            UpdateBusyState();
            try
            {
                // A cancelled delay throws here and leaves through the finally block with the
                // retry flag still set.
                await Task.Delay(TimeSpan.FromMilliseconds(350), cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                // The launch flag is set before the retry flag is cleared, so some in-flight flag
                // is set at every moment of the handover.
                Interlocked.Exchange(ref _sessionLaunchInFlight, 1);
                Interlocked.Exchange(ref _sessionRetryInFlight, 0);
                UpdateBusyState();
                await _service.StartUsbAsync(serial, quality, cancellationToken);
            }
            finally
            {
                // The retry flag is still 1 only if the delay was cancelled or threw before the
                // handover; busy state is then recomputed from the service. After a handover
                // `Exchange` returns 0 and nothing is done.
                if (Interlocked.Exchange(ref _sessionRetryInFlight, 0) != 0)
                {
                    _sessionBusy = IsBusyStatus(_service.CurrentStatus.State);
                    UpdateBusyState();
                }
            }
        }
    }
    /// <summary>
    /// Empty text does nothing. The box is cleared after every other attempt, even a locked or
    /// failed one, because `RunControlAsync` reports those itself and does not throw.
    /// </summary>
    private async void OnSendTextClick(object sender, RoutedEventArgs e)
    {
        var text = ControlTextBox.Text;
        if (string.IsNullOrEmpty(text)) return;
        await RunControlAsync(() => _service.InjectTextAsync(text));
        ControlTextBox.Text = "";
    }
    /// <summary>
    /// Android key code 4 is BACK.
    /// </summary>
    private async void OnBackClick(object sender, RoutedEventArgs e) => await PressKeyAsync(4);
    /// <summary>
    /// Android key code 3 is HOME.
    /// </summary>
    private async void OnHomeClick(object sender, RoutedEventArgs e) => await PressKeyAsync(3);
    /// <summary>
    /// Android key code 187 is APP_SWITCH, the recent apps key.
    /// </summary>
    private async void OnRecentClick(object sender, RoutedEventArgs e) => await PressKeyAsync(187);
    /// <summary>
    /// Sends the key code twice, first with 0 and then with 1. Both calls sit inside one
    /// `RunControlAsync`, so a failure in the first skips the second and is reported once.
    /// </summary>
    private async Task PressKeyAsync(uint keyCode)
    {
        await RunControlAsync(async () =>
        {
            await _service.SendKeyAsync(0, keyCode);
            await _service.SendKeyAsync(1, keyCode);
        });
    }
    /// <summary>
    /// Pastes clipboard text by injecting it as typed text. Non-text or empty clipboard content
    /// shows the no-text message. The outer catch covers clipboard access errors, while injection
    /// errors are caught inside `RunControlAsync`. When control is locked, neither the pasting nor
    /// the sent message appears.
    /// </summary>
    private async void OnPasteClipboardClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var package = Clipboard.GetContent();
            if (!package.Contains(StandardDataFormats.Text))
            {
                TransferStatusText.Text = L10n.L("android_source/clipboard_no_text");
                return;
            }
            var text = await package.GetTextAsync();
            if (string.IsNullOrEmpty(text))
            {
                TransferStatusText.Text = L10n.L("android_source/clipboard_no_text");
                return;
            }
            await RunControlAsync(async () =>
            {
                TransferStatusText.Text = L10n.L("android_source/clipboard_pasting");
                await _service.InjectTextAsync(text);
                TransferStatusText.Text = L10n.L("android_source/clipboard_paste_sent");
            });
        }
        catch (Exception exception)
        {
            TransferStatusText.Text = exception.Message;
            Logger.Error("AndroidPhoneSource", exception, "Clipboard paste failed");
        }
    }
    /// <summary>
    /// Checks the unlock before showing the picker, so a locked user never picks files only to be
    /// refused. Zero picked files means the picker was cancelled. The status shows the picked
    /// count, then the count returned by `SendFilesAsync`.
    /// </summary>
    private async void OnSendFilesClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (App.MainWindow?.ViewModel.IsCurrentAndroidControlUnlocked != true)
            { TransferStatusText.Text = L10n.L("pro/android_file_transfer/locked"); App.MainWindow?.ViewModel.RequirePro("pro/android_file_transfer/locked", ShowMembershipGateNotice); return; }
            // The `"*"` filter admits every file type.
            var dialog = CreateFilePicker("*");
            var files = await dialog.PickMultipleFilesAsync();
            if (files.Count == 0) return;
            await RunControlAsync(async () =>
            {
                var paths = files.Select(file => file.Path).ToArray();
                TransferStatusText.Text = string.Format(L10n.L("android_source/files_sending"), paths.Length);
                var sent = await _service.SendFilesAsync(paths);
                TransferStatusText.Text = string.Format(L10n.L("android_source/files_sent"), sent);
            });
        }
        catch (Exception exception)
        {
            TransferStatusText.Text = exception.Message;
            Logger.Error("AndroidPhoneSource", exception, "File transfer failed");
        }
    }
    /// <summary>
    /// Same gate-then-pick flow as file sending, for one `.apk` file. A null file means the picker
    /// was cancelled, and the install result string is formatted into the final status.
    /// </summary>
    private async void OnInstallApkClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (App.MainWindow?.ViewModel.IsCurrentAndroidControlUnlocked != true)
            { TransferStatusText.Text = L10n.L("pro/android_apk_install/locked"); App.MainWindow?.ViewModel.RequirePro("pro/android_apk_install/locked", ShowMembershipGateNotice); return; }
            var dialog = CreateFilePicker(".apk");
            var file = await dialog.PickSingleFileAsync();
            if (file is null) return;
            await RunControlAsync(async () =>
            {
                TransferStatusText.Text = L10n.L("android_source/apk_installing");
                var result = await _service.InstallApkAsync(file.Path);
                TransferStatusText.Text = string.Format(L10n.L("android_source/apk_installed"), result);
            });
        }
        catch (Exception exception)
        {
            TransferStatusText.Text = exception.Message;
            Logger.Error("AndroidPhoneSource", exception, "APK install failed");
        }
    }
    /// <summary>
    /// A WinUI desktop app must bind a `FileOpenPicker` to a window handle with
    /// `InitializeWithWindow` before showing it; this uses the main window.
    /// </summary>
    private static FileOpenPicker CreateFilePicker(string extension)
    {
        var picker = new FileOpenPicker { FileTypeFilter = { extension } };
        var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
        InitializeWithWindow.Initialize(picker, hwnd);
        return picker;
    }
    /// <summary>
    /// Shared gate and error sink for every control action here. A locked control shows the notice
    /// and never runs the action. An exception from the action is shown in the transfer status and
    /// logged, never rethrown, so callers continue after it.
    /// </summary>
    private async Task RunControlAsync(Func<Task> action)
    {
        if (App.MainWindow?.ViewModel.IsCurrentAndroidControlUnlocked != true)
        {
            TransferStatusText.Text = L10n.L("pro/android_control/locked");
            App.MainWindow?.ViewModel.RequirePro("pro/android_control/locked", ShowMembershipGateNotice);
            return;
        }
        try
        {
            await action();
        }
        catch (Exception exception)
        {
            TransferStatusText.Text = exception.Message;
            Logger.Error("AndroidPhoneSource", exception, "USB control action failed");
        }
    }
/// <summary>
/// Connects through the production receiver delegate and returns its lease, or null on any failure.
/// Null covers missing delegate, closed or busy dialog, active streaming, prior cancellation, an
/// invalid code, cancellation by this token and a rejected destination. `_sessionBusy` is set for
/// the call and recomputed from `DestinationStatus` afterwards. Presentation errors are only
/// logged, so a granted lease is still returned.
/// </summary>
private async Task<PririliaLinkQuickPairRouteLease?> ConnectProductionSourceAsync(string host, int port, string code, PririliaLinkPendingProfile profile, long destinationGeneration, CancellationToken cancellationToken)
{
    if (_productionReceiver is null || _isClosed || IsEffectiveBusy || IsPririliaLinkStreaming || cancellationToken.IsCancellationRequested) return null;
    if (!AndroidPhoneSourceService.IsValidPairingCode(code))
    {
        StatusText.Text = L10n.L("pririlia_link/invalid_pairing_code");
        PairingCodeTextBox.Focus(FocusState.Programmatic);
        return null;
    }
    _sessionBusy = true;
    UpdateBusyState();
    PririliaLinkQuickPairRouteLease? lease;
    try
    {
        // Only a cancellation from this token returns quietly; any other
        // `OperationCanceledException` falls to the general catch and shows the unavailable
        // message.
        try { lease = await _productionReceiver(host, port, code, profile, destinationGeneration, cancellationToken); }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { return null; }
        catch (Exception exception)
        {
            // Logs only the exception type name, not its message.
            Logger.Log("PririliaLinkQuickPair", "Production destination rejected (" + exception.GetType().Name + ")");
            if (!_isClosed) StatusText.Text = L10n.L("pririlia_link/quick_pair_unavailable");
            return null;
        }
        try
        {
            if (!_isClosed)
            {
                // A granted lease stops the quick-pair refresh timer and shows the destination
                // status; a null lease shows a fixed studio message.
                if (lease is not null) { _quickPairRefreshTimer.Stop(); ApplyStatus(DestinationStatus); }
                else StatusText.Text = StudioText.Key("s_1f8c913f92");
            }
        }
        catch (Exception exception) { Logger.Log("PririliaLinkQuickPair", "Production route presentation isolated (" + exception.GetType().Name + ")"); }
    }
    finally { try { _sessionBusy = IsBusyStatus(DestinationStatus.State); if (!_isClosed) UpdateBusyState(); } catch (Exception exception) { Logger.Log("PririliaLinkQuickPair", "Production busy-state presentation isolated (" + exception.GetType().Name + ")"); } }
    return lease;
}
    /// <summary>
    /// Connects Pririlia Link from the form. Mode is `"discovered"` when a discovered device has
    /// exactly this host and port, else `"manual"`. A remembered endpoint supplies the device id,
    /// name and platform when host (case-insensitive), port and pairing code all match.
    /// Production-receiver mode hands the built profile to `ConnectProductionSourceAsync`;
    /// otherwise it starts a session switch.
    /// </summary>
    private async void OnLinkConnectClick(object sender, RoutedEventArgs e)
    {
        var host = HostTextBox.Text.Trim();
        // The cast drops any fractional part of the `NumberBox` value.
        var port = (int)PortNumberBox.Value;
        var pairingCode = PairingCodeTextBox.Password.Trim();
        if (!AndroidPhoneSourceService.IsValidPairingCode(pairingCode))
        {
            ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null, L10n.L("pririlia_link/invalid_pairing_code"), AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false));
            PairingCodeTextBox.Focus(FocusState.Programmatic);
            return;
        }
        // Discovered devices match the host case-sensitively, while remembered endpoints below
        // match it case-insensitively.
        var device = _service.DiscoveredPririliaLinkDevices.FirstOrDefault(device =>
            device.Host == host && device.Port == port);
        string? mode = device is null ? "manual" : "discovered";
        var remembered = ReadRecentEndpoints().FirstOrDefault(endpoint =>
            string.Equals(endpoint.Host, host, StringComparison.OrdinalIgnoreCase)
            && endpoint.Port == port
            && endpoint.PairingCode == pairingCode);
        string deviceId = PririliaLinkPendingProfile.CanonicalDeviceId(remembered?.DeviceId);
        // With no remembered id, a fresh id is built, e.g. `"manual:"` followed by a hyphenated
        // GUID, so each unmatched manual connect gets a new identity.
        if (deviceId.Length == 0) deviceId = $"manual:{Guid.NewGuid():D}";
        if (!PririliaLinkPendingProfile.TryCreate(host, port, pairingCode, deviceId, remembered?.DeviceName, remembered?.Platform, mode, out var profile) || profile is null)
        {
            ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null, L10n.L("pririlia_link/quick_pair_unavailable"), AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false));
            return;
        }
// Each production connect takes a new destination generation from `Interlocked.Increment`.
if (IsProductionReceiver) { await ConnectProductionSourceAsync(host, port, pairingCode, profile, Interlocked.Increment(ref _nextQuickPairDestinationGeneration), CancellationToken.None); return; }
        StartPririliaLinkAttempt(mode);
        // The telemetry call is fire-and-forget. Platform comes from the discovered device and is
        // null for manual entries.
        _ = TelemetryService.ReportFeatureActionAsync("pririlia_link", "triggered", null, null, "receiver", PririliaLinkProtocol.NormalizePlatform(device?.Platform), mode, null, null, null, null, null);
        await SwitchSessionAsync(async token => await _service.StartPririliaLinkWithProfileAsync(host, port, pairingCode, profile, token, mode));
    }
    /// <summary>
    /// Reconnects a remembered endpoint with mode `"recent"`. Without a stored id it builds a
    /// stable one from host and port, e.g. host h and port 7000 give `"manual:remembered:h:7000"`.
    /// The form boxes are filled with the profile values first, so the form shows what is being
    /// connected.
    /// </summary>
    private async Task ReconnectTrustedLegacyEndpointAsync(AndroidPhonePairingEndpoint endpoint)
    {
        string deviceId = PririliaLinkPendingProfile.CanonicalDeviceId(endpoint.DeviceId);
        if (deviceId.Length == 0) deviceId = $"manual:remembered:{endpoint.Host}:{endpoint.Port}";
        if (!PririliaLinkPendingProfile.TryCreate(endpoint.Host, endpoint.Port, endpoint.PairingCode, deviceId, endpoint.DeviceName, endpoint.Platform, "recent", out var profile) || profile is null)
        {
            ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null, L10n.L("pririlia_link/quick_pair_unavailable"), AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false));
            return;
        }
        HostTextBox.Text = profile.Host;
        PortNumberBox.Value = profile.Port;
        PairingCodeTextBox.Password = profile.PairingCode;
if (IsProductionReceiver) { await ConnectProductionSourceAsync(profile.Host, profile.Port, profile.PairingCode, profile, Interlocked.Increment(ref _nextQuickPairDestinationGeneration), CancellationToken.None); return; }
        StartPririliaLinkAttempt("recent");
        await SwitchSessionAsync(async token => await _service.StartPririliaLinkWithProfileAsync(profile.Host, profile.Port, profile.PairingCode, profile, token, "recent"));
    }
    /// <summary>
    /// Copies the selected remembered endpoint into the form. It increments the route revision that
    /// credential load fences capture. `_selectedRecentCredential` stays null while the boxes are
    /// rewritten and is set only after all three are filled.
    /// </summary>
    private void OnRecentEndpointSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (RecentEndpointsComboBox.SelectedItem is not RecentEndpoint endpoint) return;
        Interlocked.Increment(ref _credentialRouteRevision);
        _selectedRecentCredential = null;
        PortNumberBox.Value = endpoint.Port;
        HostTextBox.Text = endpoint.Host;
        PairingCodeTextBox.Password = endpoint.PairingCode;
        _selectedRecentCredential = endpoint;
    }
    /// <summary>
    /// Rebinds the combo box to the cached endpoints and sets its header and placeholder to the
    /// same localized text.
    /// </summary>
    private void ReloadRecentEndpoints()
    {
        RecentEndpointsComboBox.ItemsSource = ReadRecentEndpoints();
        RecentEndpointsComboBox.Header = L10n.L("pririlia_link/recent_connections");
        RecentEndpointsComboBox.PlaceholderText = L10n.L("pririlia_link/recent_connections");
    }
    /// <summary>
    /// Returns the in-memory list that `ApplyPersistedPairingCredentials` replaces; no storage is
    /// read here.
    /// </summary>
    private IReadOnlyList<RecentEndpoint> ReadRecentEndpoints() => _recentEndpoints;

    /// <summary>
    /// Starts a new load generation, which makes any earlier load's result stale. It captures the
    /// route, snapshot and wireless revisions to compare later, then runs the load without awaiting
    /// it.
    /// </summary>
    private void BeginPersistedSettingsLoad()
    {
        var fence = new PririliaLinkCredentialLoadFence(Interlocked.Increment(ref _credentialLoadGeneration), Volatile.Read(ref _credentialRouteRevision), Volatile.Read(ref _credentialSnapshotRevision));
        long wirelessRevision = Volatile.Read(ref _wirelessSettingsRevision);
        _ = LoadPersistedSettingsAsync(fence, wirelessRevision, _dialogDispatcher);
    }
    /// <summary>
    /// Reads the legacy code, recent endpoints and wireless addresses on the thread pool. The
    /// credential store migrates them, and its callback removes the two legacy keys. A failure logs
    /// only the exception type and applies nothing. The result is dropped if the dialog closed or a
    /// newer load started.
    /// </summary>
    private async Task LoadPersistedSettingsAsync(PririliaLinkCredentialLoadFence fence, long wirelessRevision, DispatcherQueue dispatcher)
    {
        PersistedDialogSettings persisted;
        try
        {
            persisted = await Task.Run(() =>
            {
                var settings = AppSettings.Instance;
                string legacy = settings.Get<string>("AndroidPhoneSource.LastPairingCode", "") ?? "";
                string recents = settings.Get<string>("AndroidPhoneSource.RecentEndpoints", "") ?? "";
                return new PersistedDialogSettings(
                    _pairingCredentialStore.LoadAndMigrate(legacy, recents, () => settings.RemoveAndFlush("AndroidPhoneSource.LastPairingCode", "AndroidPhoneSource.RecentEndpoints")),
                    settings.Get<string>("AndroidPhoneSource.WirelessPairAddress", "") ?? "",
                    settings.Get<string>("AndroidPhoneSource.WirelessConnectAddress", "") ?? "");
            }).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            Logger.Log("AndroidPhoneSource", "JLINK_CREDENTIAL_LOAD_FAILED (" + exception.GetType().Name + ")");
            return;
        }
        if (_isClosed || fence.LoadGeneration != Volatile.Read(ref _credentialLoadGeneration)) return;
        // `ConfigureAwait(false)` leaves this on a pool thread, so applying to controls must be
        // queued on the dialog dispatcher; a refused enqueue is only logged.
        if (!dispatcher.TryEnqueue(() => ApplyPersistedSettings(fence, wirelessRevision, persisted)))
            Logger.Log("AndroidPhoneSource", "JLINK_CREDENTIAL_LOAD_DISPATCH_UNAVAILABLE");
    }
    /// <summary>
    /// Re-checks the generation on the UI thread, because a newer load may begin between enqueue
    /// and execution. Credentials then pass through the apply policy. The wireless addresses are
    /// written only if the wireless revision still equals the one captured when the load began;
    /// otherwise the loaded addresses are dropped.
    /// </summary>
    private void ApplyPersistedSettings(PririliaLinkCredentialLoadFence fence, long wirelessRevision, PersistedDialogSettings persisted)
    {
        if (_isClosed || fence.LoadGeneration != Volatile.Read(ref _credentialLoadGeneration)) return;
        ApplyPersistedPairingCredentials(fence, persisted.PairingCredentials);
        if (wirelessRevision == Volatile.Read(ref _wirelessSettingsRevision))
        {
            WirelessPairAddressTextBox.Text = persisted.WirelessPairAddress;
            WirelessConnectAddressTextBox.Text = persisted.WirelessConnectAddress;
            UpdateWirelessPairAvailability();
        }
    }
    /// <summary>
    /// Ignores an event whose revision is not newer than the one already recorded. The reload fence
    /// pairs the current generation and route revision with the event's revision.
    /// </summary>
    private void OnPairingEndpointRemembered(object? sender, AndroidPhonePairingEndpointRememberedEventArgs args)
    {
        if (_isClosed || !TryAdvanceCredentialSnapshotRevision(args.Revision)) return;
        var fence = new PririliaLinkCredentialLoadFence(Volatile.Read(ref _credentialLoadGeneration), Volatile.Read(ref _credentialRouteRevision), args.Revision);
        _ = ReloadPersistedPairingCredentialsAsync(fence);
    }
    /// <summary>
    /// Lock-free compare-and-swap loop that accepts only a positive revision strictly greater than
    /// the stored one. Example: stored 5, event 7 stores 7 and returns true; event 5 or 0 returns
    /// false. The loop repeats when another thread changes the value between the read and the swap.
    /// </summary>
    private bool TryAdvanceCredentialSnapshotRevision(long revision)
    {
        if (revision <= 0) return false;
        long original;
        do
        {
            original = Volatile.Read(ref _credentialSnapshotRevision);
            if (revision <= original) return false;
        }
        while (Interlocked.CompareExchange(ref _credentialSnapshotRevision, revision, original) != original);
        return true;
    }
    /// <summary>
    /// Loads credentials without migration on the thread pool. It checks the apply policy there and
    /// again on the UI thread, since revisions can change in between.
    /// </summary>
    private async Task ReloadPersistedPairingCredentialsAsync(PririliaLinkCredentialLoadFence fence)
    {
        AndroidPhonePairingCredentials credentials;
        try
        {
            credentials = await Task.Run(() => _pairingCredentialStore.Load()).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            Logger.Log("AndroidPhoneSource", "JLINK_CREDENTIAL_REFRESH_FAILED (" + exception.GetType().Name + ")");
            return;
        }
        // A null result is ignored, as is a fence that the policy rejects against the current
        // generation and revisions.
        if (credentials is null || _isClosed || !PririliaLinkCredentialLoadApplyPolicy.CanApply(fence, _isClosed, Volatile.Read(ref _credentialLoadGeneration), Volatile.Read(ref _credentialRouteRevision), Volatile.Read(ref _credentialSnapshotRevision))) return;
        if (!_dialogDispatcher.TryEnqueue(() => ApplyPersistedPairingCredentials(fence, credentials)))
            Logger.Log("AndroidPhoneSource", "JLINK_CREDENTIAL_REFRESH_DISPATCH_UNAVAILABLE");
    }
    /// <summary>
    /// Replaces the whole cached endpoint list and rebinds the combo box only if the fence still
    /// passes the policy on the UI thread.
    /// </summary>
    private void ApplyPersistedPairingCredentials(PririliaLinkCredentialLoadFence fence, AndroidPhonePairingCredentials credentials)
    {
        if (!PririliaLinkCredentialLoadApplyPolicy.CanApply(fence, _isClosed, Volatile.Read(ref _credentialLoadGeneration), Volatile.Read(ref _credentialRouteRevision), Volatile.Read(ref _credentialSnapshotRevision))) return;
        _recentEndpoints = credentials.RecentEndpoints.Select(ToRecentEndpoint).ToArray();
        ReloadRecentEndpoints();
    }

    /// <summary>
    /// Persists that help was seen on the thread pool; a failure is logged by type name only and
    /// never surfaces.
    /// </summary>
    private static async Task QueueHelpSeenUpdateAsync()
    {
        try
        {
            await Task.Run(() => AppSettings.Instance.Set("AndroidPhoneSource.HelpSeen", true)).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            Logger.Log("AndroidPhoneSource", "JLINK_HELP_STATE_QUEUE_FAILED (" + exception.GetType().Name + ")");
        }
    }

    private static RecentEndpoint ToRecentEndpoint(AndroidPhonePairingEndpoint endpoint) => new(endpoint.Host, endpoint.Port, endpoint.PairingCode, endpoint.DeviceId, endpoint.DeviceName, endpoint.Platform);

    /// <summary>
    /// Discovery events are routed through `DispatchIfOpen` before rendering.
    /// </summary>
    private void OnPririliaLinkDevicesChanged(object? sender, IReadOnlyList<PririliaLinkDiscoveredDevice> devices) => DispatchIfOpen(() => RenderDiscoveredDevices(devices));
    /// <summary>
    /// The nearby receiver list is stored inside the dispatched callback, so the field is written
    /// in the same callback that renders it.
    /// </summary>
    private void OnPririliaLinkNearbyReceiversChanged(object? sender, IReadOnlyList<PririliaLinkNearbyReceiver> receivers) => DispatchIfOpen(() => { _udpNearbyReceivers = receivers; RenderNearbyReceivers(); });
}

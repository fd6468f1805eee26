/*
 * Handles the dialog's connection and settings actions: wireless ADB pairing, USB card connects
 * with one retry on a transient failure, control keys, clipboard and file transfer, and link
 * connects sent either to the production receiver or through a session switch. It also loads the
 * saved pairing credentials and wireless addresses in the background. Busy state is shared through
 * _sessionBusy and interlocked in-flight flags, and finally blocks reset these before
 * UpdateBusyState redraws the UI. Background loads capture generation and revision counters in a
 * fence, and their result is dropped once the dialog closes or a newer load moves the counters.
 * Results from worker threads reach the UI through the dialog's DispatcherQueue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Dispatching;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Windows.Storage.Pickers;
using WinRT.Interop;
using SelvoNor.Studio;
using SelvoNor.CoreLogic;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog
{
    private async void OnWirelessPairClick(object sender, RoutedEventArgs e)
    {
        if (IsEffectiveBusy || _usbRefreshInFlight) return;
        // Wait(0) takes the session lock without blocking, so a click that arrives during another
        // session switch is ignored rather than queued.
        if (!_sessionSwitchLock.Wait(0)) return;
        // Exchange returns the previous value, so a concurrent pair attempt sees 1 and backs out.
        // It must release the lock itself because the finally below is not reached from here.
        if (Interlocked.Exchange(ref _wirelessPairInFlight, 1) != 0) { _sessionSwitchLock.Release(); return; }
        try
        {
            UpdateBusyState();
            // All three inputs must pass. On any failure the status shows the setup steps, and the
            // finally still clears the code and releases the lock.
            if (!AndroidPhoneSourceService.TryNormalizeWirelessAdbEndpoint(WirelessPairAddressTextBox.Text, out var pairAddress)
                || !AndroidPhoneSourceService.TryNormalizeWirelessAdbEndpoint(WirelessConnectAddressTextBox.Text, out var connectAddress)
                || !AndroidPhoneSourceService.IsValidPairingCode(WirelessPairCodePasswordBox.Password))
            {
                WirelessPairStatusText.Text = L10n.L("android_source/wireless_debug_steps");
                return;
            }
            // A persisted-settings load started during the save increments this generation, so the
            // pairing is abandoned after the save instead of racing that load.
            var dialogGeneration = Volatile.Read(ref _credentialLoadGeneration);
            await Task.Run(() =>
            {
                var settings = AppSettings.Instance;
                settings.Set("AndroidPhoneSource.WirelessPairAddress", pairAddress);
                settings.Set("AndroidPhoneSource.WirelessConnectAddress", connectAddress);
            });
            if (_isClosed || dialogGeneration != Volatile.Read(ref _credentialLoadGeneration)) return;
            // The password box is read again after the await. The finally clears it only after
            // pairing returns.
            await _service.PairWirelessAdbAsync(pairAddress, WirelessPairCodePasswordBox.Password, connectAddress);
            WirelessPairStatusText.Text = L10n.L("android_source/wireless_pair_success");
            await RefreshUsbDevicesAsync(false, true);
        }
        catch (Exception ex) { WirelessPairStatusText.Text = ex.Message; }
        finally
        {
            // Runs on every exit path (success, validation failure or exception), so the pairing
            // code is never left in the box.
            WirelessPairCodePasswordBox.Password = "";
            Interlocked.Exchange(ref _wirelessPairInFlight, 0);
            // Recomputed from the service state rather than set to false, because the service may
            // still report a busy state.
            _sessionBusy = IsBusyStatus(_service.CurrentStatus.State);
            _sessionSwitchLock.Release();
            UpdateBusyState();
        }
    }

    /// <summary>
    /// Yields a serial only while the transport is USB and the state is neither default nor Error.
    /// It prefers the service's active serial and falls back to the serial the dialog requested.
    /// </summary>
    private string CurrentUsbCardSerial =>
        _service.CurrentStatus.Transport == AndroidPhoneSourceTransport.Usb
        && _service.CurrentStatus.State is not (default(AndroidPhoneSourceState) or AndroidPhoneSourceState.Error)
            ? (_service.ActiveControlSerial ?? _requestedUsbCardSerial)
            : null;

    private void UpdateUsbCards()
    {
        if (_isClosed) return;
        var status = _service.CurrentStatus;
        var usbActive = status.Transport == AndroidPhoneSourceTransport.Usb
            && status.State is not (default(AndroidPhoneSourceState) or AndroidPhoneSourceState.Error);
        var activeSerial = usbActive
            ? (_service.ActiveControlSerial ?? _requestedUsbCardSerial)
            : null;
        // Stop appears only once a frame has been decoded. Until then an active USB session is
        // passed as in progress (usbActive && !showStop).
        var showStop = usbActive && _service.HasDecodedUsbFrame;
        // Cards are disabled while the production receiver is set or the dialog is busy. The
        // failure serial marks the card whose last connect failed.
        UsbDevicesPanel.SetState(_usbCardDevices, _usbDiscoveryState, activeSerial,
            showStop, usbActive && !showStop, IsProductionReceiver || IsEffectiveBusy,
            _usbConnectionFailureSerial);
    }

    private async Task ConnectUsbCardAsync(string serial)
    {
        // Any earlier failure mark is cleared first, so the card stops showing as failed while the
        // new attempt runs.
        _usbConnectionFailureSerial = null;
        UpdateUsbCards();
        try { await ConnectUsbSerialCoreAsync(serial); }
        catch (Exception) when (_service.CurrentStatus.State is not (
            AndroidPhoneSourceState.Connected or AndroidPhoneSourceState.Arranged or AndroidPhoneSourceState.Fullscreen))
        {
            _usbConnectionFailureSerial = serial;
            if (!_isClosed) UpdateUsbCards();
            throw;
        }
    }

    private async void OnUsbConnectClick(object sender, RoutedEventArgs e)
    {
        // A production receiver refuses USB connects and only raises the rejection notice.
        if (IsProductionReceiver)
        {
            PririliaLinkProductionSourceModeViewModel.NotifyDialogRejection();
            return;
        }
        // With no active serial, the device list is refreshed first so that ActiveControlSerial
        // and _usbCardDevices are current for the checks below.
        if (string.IsNullOrWhiteSpace(_service.ActiveControlSerial)) await RefreshUsbDevicesAsync(false);
        try
        {
            if (!string.IsNullOrWhiteSpace(_service.ActiveControlSerial))
            {
                _requestedUsbCardSerial = _service.ActiveControlSerial;
                // If the active serial is already the selected card, the cards are only redrawn.
                // Otherwise the dialog connects to that serial.
                if (_selectedUsbCardSerial == _requestedUsbCardSerial) UpdateUsbCards();
                else await ConnectUsbCardAsync(_requestedUsbCardSerial);
                return;
            }
            // The list pattern matches exactly one device. With none or several the user must pick
            // a card, and the status asks for a device.
            if (_usbCardDevices is [var only] && !_service.ProductionReceiverActive)
            {
                _requestedUsbCardSerial = only.Serial;
                _selectedUsbCardSerial = only.Serial;
                await ConnectUsbCardAsync(only.Serial);
                return;
            }
            StatusText.Text = L10n.L("android_source/usb_device");
        }
        catch (Exception ex) { StatusText.Text = ex.Message; }
    }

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
            // The exception filter keeps cancellations from marking the card as failed. Any other
            // error marks the card and is rethrown.
            _usbConnectionFailureSerial = serial;
            if (!_isClosed) UpdateUsbCards();
            throw;
        }
    }

    private async Task RunUsbWithRetryAsync(string serial, PhoneSourceUsbQuality quality, CancellationToken cancellationToken)
    {
        try
        {
            // Only exceptions the service classifies as transient get a single retry. Other
            // errors, and a failure of the retry itself, propagate.
            await _service.StartUsbAsync(serial, quality, cancellationToken);
        }
        catch (Exception ex) when (AndroidPhoneSourceService.IsTransientUsbStreamFailure(ex))
        {
            Logger.Log("AndroidPhoneSource", "USB stream ended before stabilization; retrying once");
            // The retry flag lets UpdateBusyState show the retry state during the 350 ms pause.
            Interlocked.Exchange(ref _sessionRetryInFlight, 1);
            UpdateBusyState();
            try
            {
                // Delay throws if the token is cancelled during the pause. The following check
                // covers a cancel that lands just as the delay completes.
                await Task.Delay(TimeSpan.FromMilliseconds(350), cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                // Switch ownership back to launch before UI reads the marker.
                Interlocked.Exchange(ref _sessionLaunchInFlight, 1);
                Interlocked.Exchange(ref _sessionRetryInFlight, 0);
                UpdateBusyState();
                await _service.StartUsbAsync(serial, quality, cancellationToken);
            }
            finally
            {
                // A nonzero result means the handoff to the launch flag never happened because the
                // delay or the cancel check threw, so busy is recomputed from the service. After a
                // handoff, the launch flag is not cleared here.
                if (Interlocked.Exchange(ref _sessionRetryInFlight, 0) != 0)
                {
                    _sessionBusy = IsBusyStatus(_service.CurrentStatus.State);
                    UpdateBusyState();
                }
            }
        }
    }

    private async void OnSendTextClick(object sender, RoutedEventArgs e)
    {
        var text = ControlTextBox.Text;
        // Empty text sends nothing and leaves the box untouched.
        if (string.IsNullOrEmpty(text)) return;
        await RunControlAsync(() => _service.InjectTextAsync(text));
        // Reached even when the control gate is locked or the send failed, because RunControlAsync
        // swallows errors, so the box is cleared after every send attempt.
        ControlTextBox.Text = "";
    }
    private async void OnBackClick(object sender, RoutedEventArgs e) => await PressKeyAsync(4);
    private async void OnHomeClick(object sender, RoutedEventArgs e) => await PressKeyAsync(3);
    private async void OnRecentClick(object sender, RoutedEventArgs e) => await PressKeyAsync(187);
    /// <summary>
    /// Each key is sent as two SendKeyAsync calls, with first argument 0 and then 1. The second
    /// call is made only if the first completes, and both pass the Pro gate in RunControlAsync.
    /// </summary>
    private async Task PressKeyAsync(uint keyCode)
        => await RunControlAsync(async () => { await _service.SendKeyAsync(0, keyCode); await _service.SendKeyAsync(1, keyCode); });

    private async void OnPasteClipboardClick(object sender, RoutedEventArgs e)
    {
        // Errors from the transfer replace the transfer status text instead of escaping the async
        // void handler.
        try { await TransferStatusText.TransferClipboardToAndroidAsync(_service); }
        catch (Exception ex) { TransferStatusText.Text = ex.Message; }
    }

    private async void OnSendFilesClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var picker = CreateFilePicker("*");
            // Tags the picker session so a continuation can tell file sends from APK installs.
            picker.ContinuationData["picker"] = "send-files";
            if (await picker.PickSingleFileAsync() is { } file)
                await TransferStatusText.SendFileToAndroidAsync(_service, file);
        }
        catch (Exception ex) { TransferStatusText.Text = ex.Message; }
    }

    private async void OnInstallApkClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // The filter restricts the picker to .apk files, while the send-files picker uses "*"
            // to allow any type.
            var picker = CreateFilePicker(".apk");
            picker.ContinuationData["picker"] = "install-apk";
            if (await picker.PickSingleFileAsync() is { } file)
                await TransferStatusText.InstallApkOnAndroidAsync(_service, file);
        }
        catch (Exception ex) { TransferStatusText.Text = ex.Message; }
    }

    private static FileOpenPicker CreateFilePicker(string extension)
    {
        var picker = new FileOpenPicker { FileTypeFilter = { extension } };
        // In a desktop WinUI app the picker has to be tied to a window handle before it can be
        // shown.
        var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
        InitializeWithWindow.Initialize(picker, hwnd);
        return picker;
    }

    private async Task RunControlAsync(Func<Task> action)
    {
        // Comparing with != true treats a missing main window as locked, as well as an explicit
        // false.
        if (App.MainWindow?.ViewModel.IsCurrentAndroidControlUnlocked != true)
        {
            TransferStatusText.Text = L10n.L("pro/android_control/locked");
            App.MainWindow?.ViewModel.RequirePro("pro/android_control/locked", ShowMembershipGateNotice);
            return;
        }

        // Failures go to the transfer status and the log and never propagate, so callers can
        // continue after the await.
        try { await action(); }
        catch (Exception ex) { TransferStatusText.Text = ex.Message; Logger.Error("AndroidPhoneSource", ex, "USB control action failed"); }
    }

    private async Task<PririliaLinkQuickPairRouteLease?> ConnectProductionSourceAsync(
        string host, int port, string code, PririliaLinkPendingProfile profile, long destinationGeneration,
        CancellationToken cancellationToken = default)
    {
        // Returns null with no message when there is no receiver, the dialog is closed, busy or
        // streaming, or the token is already cancelled.
        if (_productionReceiver is null || _isClosed || IsEffectiveBusy || IsPririliaLinkStreaming || cancellationToken.IsCancellationRequested) return null;
        if (!AndroidPhoneSourceService.IsValidPairingCode(code))
        {
            StatusText.Text = L10n.L("pririlia_link/invalid_pairing_code");
            PairingCodeTextBox.Focus(FocusState.Programmatic);
            return null;
        }
        // Busy is set before the await so a second connect cannot start in parallel; the cancel and
        // failure paths and the finally reset it from the destination state.
        _sessionBusy = true;
        UpdateBusyState();
        PririliaLinkQuickPairRouteLease? lease;
        try
        {
            lease = await _productionReceiver(
                host, port, code, profile, destinationGeneration, cancellationToken);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Busy is rederived from the destination state rather than cleared, because the
            // destination may still be working.
            _sessionBusy = IsBusyStatus(DestinationStatus.State);
            if (!_isClosed) UpdateBusyState();
            return null;
        }
        catch (Exception ex)
        {
            // Only the exception type name is logged, not its message.
            Logger.Log("PririliaLinkQuickPair",
                "Production destination rejected (" + ex.GetType().Name + ")");
            if (!_isClosed)
            {
                StatusText.Text = L10n.L("pririlia_link/quick_pair_unavailable");
            }
            _sessionBusy = IsBusyStatus(DestinationStatus.State);
            if (!_isClosed) UpdateBusyState();
            return null;
        }
        try
        {
            if (!_isClosed)
            {
                // A lease stops the quick-pair refresh timer and shows the destination status. A
                // null lease shows a fixed text instead.
                if (lease is not null) { _quickPairRefreshTimer.Stop(); ApplyStatus(DestinationStatus); }
                else StatusText.Text = StudioText.Key("s_1f8c913f92");
            }
        }
        catch (Exception ex)
        {
            // UI/status presentation after the coordinator accepted already owns the destination.
            Logger.Log("PririliaLinkQuickPair",
                "Production route presentation isolated (" + ex.GetType().Name + ")");
        }
        finally
        {
            // Wrapped in its own try so that a UI failure while resetting busy cannot stop the
            // lease from being returned.
            try
            {
                _sessionBusy = IsBusyStatus(DestinationStatus.State);
                if (!_isClosed) UpdateBusyState();
            }
            catch (Exception ex)
            {
                Logger.Log("PririliaLinkQuickPair",
                    "Production busy-state presentation isolated (" + ex.GetType().Name + ")");
            }
        }
        return lease;
    }

    private async void OnLinkConnectClick(object sender, RoutedEventArgs e)
    {
        var host = HostTextBox.Text.Trim();
        // The cast truncates any fractional NumberBox value toward zero.
        var port = (int)PortNumberBox.Value;
        var pairingCode = PairingCodeTextBox.Password.Trim();
        if (!AndroidPhoneSourceService.IsValidPairingCode(pairingCode))
        {
            ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null, L10n.L("pririlia_link/invalid_pairing_code"), AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false));
            PairingCodeTextBox.Focus(FocusState.Programmatic);
            return;
        }
        // The discovered match compares host exactly, while the recent-endpoint match below
        // ignores case.
        var discoveredMatch = _service.DiscoveredPririliaLinkDevices
            .FirstOrDefault(device => device.Host == host && device.Port == port);
        var connectionMode = discoveredMatch is null ? "manual" : "discovered";
        // A recent entry matches only when host, port and pairing code are all equal. This is what
        // lets a saved device id be reused.
        var recentMatch = ReadRecentEndpoints()
            .FirstOrDefault(endpoint => string.Equals(endpoint.Host, host, StringComparison.OrdinalIgnoreCase)
                && endpoint.Port == port && endpoint.PairingCode == pairingCode);
        var deviceIdentity = PririliaLinkPendingProfile.CanonicalDeviceId(recentMatch?.DeviceId);
        if (deviceIdentity.Length == 0)
        {
            // Without a usable saved id, each manual connect gets a fresh random identity, so two
            // such connects to the same host never share one.
            deviceIdentity = "manual:" + Guid.NewGuid().ToString("D");
        }
        if (!PririliaLinkPendingProfile.TryCreate(host, port, pairingCode, deviceIdentity,
                recentMatch?.DeviceName, recentMatch?.Platform, connectionMode, out var pendingProfile)
            || pendingProfile is null)
        {
            ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null, L10n.L("pririlia_link/quick_pair_unavailable"), AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false));
            return;
        }
        if (IsProductionReceiver)
        {
            // Increment returns the new value. For example, 4 becomes 5 and 5 is passed as this
            // attempt's destination generation.
            await ConnectProductionSourceAsync(host, port, pairingCode, pendingProfile,
                Interlocked.Increment(ref _nextQuickPairDestinationGeneration));
            return;
        }
        StartPririliaLinkAttempt(connectionMode);
        // Telemetry is discarded rather than awaited, so the report cannot delay or fail the
        // connect.
        _ = TelemetryService.ReportFeatureActionAsync("pririlia_link", "triggered",
            mode: "receiver", platform: PririliaLinkProtocol.NormalizePlatform(discoveredMatch?.Platform),
            connectionMode: connectionMode);
        await SwitchSessionAsync(token => _service.StartPririliaLinkWithProfileAsync(
            host, port, pairingCode, pendingProfile, token, connectionMode));
    }

    private async Task ReconnectTrustedLegacyEndpointAsync(AndroidPhonePairingEndpoint endpoint)
    {
        var deviceIdentity = PririliaLinkPendingProfile.CanonicalDeviceId(endpoint.DeviceId);
        if (deviceIdentity.Length == 0)
        {
            // Unlike the random fallback for manual connects, this identity is stable per
            // endpoint. For example, host h with port 5555 gives manual:remembered:h:5555.
            deviceIdentity = $"manual:remembered:{endpoint.Host}:{endpoint.Port}";
        }
        if (!PririliaLinkPendingProfile.TryCreate(endpoint.Host, endpoint.Port, endpoint.PairingCode,
                deviceIdentity, endpoint.DeviceName, endpoint.Platform, "recent",
                out var pendingProfile)
            || pendingProfile is null)
        {
            ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null, L10n.L("pririlia_link/quick_pair_unavailable"), AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false));
            return;
        }
        // The fields are filled from the normalized profile values, not from the raw endpoint.
        HostTextBox.Text = pendingProfile.Host;
        PortNumberBox.Value = pendingProfile.Port;
        PairingCodeTextBox.Password = pendingProfile.PairingCode;
        if (IsProductionReceiver)
        {
            await ConnectProductionSourceAsync(pendingProfile.Host, pendingProfile.Port,
                pendingProfile.PairingCode, pendingProfile,
                Interlocked.Increment(ref _nextQuickPairDestinationGeneration));
            return;
        }
        StartPririliaLinkAttempt("recent");
        await SwitchSessionAsync(token => _service.StartPririliaLinkWithProfileAsync(
            pendingProfile.Host, pendingProfile.Port, pendingProfile.PairingCode,
            pendingProfile, token, "recent"));
    }

    // ComboBox selection only prefills fields; Connect is the sole connection path.
    private void OnRecentEndpointSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (RecentEndpointsComboBox.SelectedItem is not RecentEndpoint endpoint) return;

        // Bumping the route revision changes the value that fenced credential loads pass to
        // CanApply, so a load started earlier can be rejected instead of overwriting the user's
        // pick.
        Interlocked.Increment(ref _credentialRouteRevision);
        // The selected credential is cleared while the fields are rewritten and recorded only
        // afterwards.
        _selectedRecentCredential = null;
        PortNumberBox.Value = endpoint.Port;
        HostTextBox.Text = endpoint.Host;
        PairingCodeTextBox.Password = endpoint.PairingCode;
        _selectedRecentCredential = endpoint;
    }

    private void ReloadRecentEndpoints()
    {
        // The ItemsSource is replaced with the current array, so the combo box shows the latest
        // snapshot.
        RecentEndpointsComboBox.ItemsSource = ReadRecentEndpoints();
        RecentEndpointsComboBox.Header = L10n.L("pririlia_link/recent_connections");
        RecentEndpointsComboBox.PlaceholderText = L10n.L("pririlia_link/recent_connections");
    }

    private IReadOnlyList<RecentEndpoint> ReadRecentEndpoints() => _recentEndpoints;

    private void BeginPersistedSettingsLoad()
    {
        // Each load takes a new generation plus the current route and snapshot revisions. The
        // increment makes earlier loads and an in-progress wireless pair stale.
        var fence = new PririliaLinkCredentialLoadFence(Interlocked.Increment(ref _credentialLoadGeneration),
            Volatile.Read(ref _credentialRouteRevision), Volatile.Read(ref _credentialSnapshotRevision));
        // The wireless revision is captured separately, so credentials can still apply when only
        // the wireless fields have moved on.
        var wirelessRevision = Volatile.Read(ref _wirelessSettingsRevision);
        _ = LoadPersistedSettingsAsync(fence, wirelessRevision, _dialogDispatcher);
    }

    private async Task LoadPersistedSettingsAsync(PririliaLinkCredentialLoadFence fence,
        long wirelessRevision, DispatcherQueue dispatcher)
    {
        PersistedDialogSettings persisted;
        try
        {
            persisted = await Task.Run(() =>
            {
                var settings = AppSettings.Instance;
                var legacyCode = settings.Get("AndroidPhoneSource.LastPairingCode", "") ?? "";
                var legacyRecent = settings.Get("AndroidPhoneSource.RecentEndpoints", "") ?? "";
                // The legacy keys are handed to LoadAndMigrate together with a callback that
                // removes and flushes them.
                var credentials = _pairingCredentialStore.LoadAndMigrate(legacyCode, legacyRecent,
                    () => settings.RemoveAndFlush("AndroidPhoneSource.LastPairingCode",
                        "AndroidPhoneSource.RecentEndpoints"));
                return new PersistedDialogSettings(
                    credentials,
                    settings.Get("AndroidPhoneSource.WirelessPairAddress", "") ?? "",
                    settings.Get("AndroidPhoneSource.WirelessConnectAddress", "") ?? "");
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Only the exception type is logged, and the dialog keeps whatever its fields hold.
            Logger.Log("AndroidPhoneSource", "JLINK_CREDENTIAL_LOAD_FAILED (" + ex.GetType().Name + ")");
            return;
        }
        // After ConfigureAwait(false) this runs off the UI thread, so only the generation is
        // checked here and the UI work goes to the dispatcher captured at start.
        if (_isClosed || fence.LoadGeneration != Volatile.Read(ref _credentialLoadGeneration)) return;
        // TryEnqueue returns false when the queue can no longer accept work, and the loaded
        // settings are then dropped.
        if (!dispatcher.TryEnqueue(() => ApplyPersistedSettings(fence, wirelessRevision, persisted)))
        {
            Logger.Log("AndroidPhoneSource", "JLINK_CREDENTIAL_LOAD_DISPATCH_UNAVAILABLE");
        }
    }

    private void ApplyPersistedSettings(PririliaLinkCredentialLoadFence fence,
        long wirelessRevision, PersistedDialogSettings persisted)
    {
        // Checked again on the UI thread, because a newer load may have started while this
        // callback waited in the queue.
        if (_isClosed || fence.LoadGeneration != Volatile.Read(ref _credentialLoadGeneration)) return;
        ApplyPersistedPairingCredentials(fence, persisted.PairingCredentials);
        // Credentials are applied first. The wireless addresses are applied only while
        // _wirelessSettingsRevision still equals the value captured when the load began.
        if (wirelessRevision != Volatile.Read(ref _wirelessSettingsRevision)) return;
        WirelessPairAddressTextBox.Text = persisted.WirelessPairAddress;
        WirelessConnectAddressTextBox.Text = persisted.WirelessConnectAddress;
        UpdateWirelessPairAvailability();
    }

    private void OnPairingEndpointRemembered(object? sender,
        AndroidPhonePairingEndpointRememberedEventArgs args)
    {
        // Only a strictly newer positive revision triggers a reload, so duplicate or out-of-order
        // events are ignored.
        if (_isClosed || !TryAdvanceCredentialSnapshotRevision(args.Revision)) return;
        // Reuses the current load generation without incrementing it, so this reload does not
        // invalidate a persisted-settings load that is still running.
        var fence = new PririliaLinkCredentialLoadFence(Volatile.Read(ref _credentialLoadGeneration),
            Volatile.Read(ref _credentialRouteRevision), args.Revision);
        _ = ReloadPersistedPairingCredentialsAsync(fence);
    }

    /// <summary>
    /// A lock-free maximum. With current 7, a revision of 5 or 7 returns false and 9 swaps 7 for 9
    /// and returns true. If another thread stores 8 first, the loop rereads and compares again.
    /// </summary>
    private bool TryAdvanceCredentialSnapshotRevision(long revision)
    {
        if (revision <= 0) return false;
        while (true)
        {
            var current = Volatile.Read(ref _credentialSnapshotRevision);
            if (revision <= current) return false;
            if (Interlocked.CompareExchange(ref _credentialSnapshotRevision, revision, current) == current) return true;
        }
    }

    private async Task ReloadPersistedPairingCredentialsAsync(PririliaLinkCredentialLoadFence fence)
    {
        AndroidPhonePairingCredentials? credentials;
        try
        {
            // Uses a plain Load because migration of the legacy keys is handled by the initial
            // settings load.
            credentials = await Task.Run(() => _pairingCredentialStore.Load()).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.Log("AndroidPhoneSource", "JLINK_CREDENTIAL_REFRESH_FAILED (" + ex.GetType().Name + ")");
            return;
        }
        // This off-thread check avoids a needless dispatch. ApplyPersistedPairingCredentials
        // repeats it on the UI thread with fresh counter values.
        if (credentials is null || _isClosed || !PririliaLinkCredentialLoadApplyPolicy.CanApply(fence, _isClosed,
            Volatile.Read(ref _credentialLoadGeneration), Volatile.Read(ref _credentialRouteRevision),
            Volatile.Read(ref _credentialSnapshotRevision))) return;
        if (!_dialogDispatcher.TryEnqueue(() => ApplyPersistedPairingCredentials(fence, credentials)))
        {
            Logger.Log("AndroidPhoneSource", "JLINK_CREDENTIAL_REFRESH_DISPATCH_UNAVAILABLE");
        }
    }

    private void ApplyPersistedPairingCredentials(PririliaLinkCredentialLoadFence fence,
        AndroidPhonePairingCredentials credentials)
    {
        if (!PririliaLinkCredentialLoadApplyPolicy.CanApply(fence, _isClosed,
                Volatile.Read(ref _credentialLoadGeneration), Volatile.Read(ref _credentialRouteRevision),
                Volatile.Read(ref _credentialSnapshotRevision))) return;
        // ToArray takes a snapshot, so later changes to the store's list do not show through
        // _recentEndpoints.
        _recentEndpoints = credentials.RecentEndpoints.Select(ToRecentEndpoint).ToArray();
        ReloadRecentEndpoints();
    }

    private static async Task QueueHelpSeenUpdateAsync()
    {
        try
        {
            // Called without being awaited, so a failure is only logged and never reaches the
            // dialog.
            await Task.Run(() => AppSettings.Instance.Set("AndroidPhoneSource.HelpSeen", true))
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.Log("AndroidPhoneSource", "JLINK_HELP_STATE_QUEUE_FAILED (" + ex.GetType().Name + ")");
        }
    }

    private static RecentEndpoint ToRecentEndpoint(AndroidPhonePairingEndpoint endpoint) => new(
        endpoint.Host, endpoint.Port, endpoint.PairingCode, endpoint.DeviceId, endpoint.DeviceName,
        endpoint.Platform);

    /// <summary>
    /// The event may be raised on any thread, so rendering is routed through DispatchIfOpen.
    /// </summary>
    private void OnPririliaLinkDevicesChanged(object? sender, IReadOnlyList<PririliaLinkDiscoveredDevice> devices)
        => DispatchIfOpen(() => RenderDiscoveredDevices(devices));

    private void DispatchIfOpen(Action action)
    {
        if (_isClosed) return;
        // On the UI thread the action runs inline, after _isClosed is checked again.
        if (DispatcherQueue.HasThreadAccess) { if (!_isClosed) action(); return; }
        // _isClosed is checked again inside the callback because the dialog can close before the
        // queued work runs. The TryEnqueue result is ignored, so the action is dropped if the
        // queue refuses it.
        DispatcherQueue.TryEnqueue(() => { if (!_isClosed) action(); });
    }
}

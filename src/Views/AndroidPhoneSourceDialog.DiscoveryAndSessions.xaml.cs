/*
 * Shows nearby receivers and discovered devices, keeps the host, port and pairing-code fields
 * consistent with a selected recent credential, and starts, stops and monitors phone source
 * sessions. Events from background sources (nearby receivers, connection metrics, status) are
 * moved onto the UI thread through the dispatcher and dropped once the dialog is closed. Session
 * switches are serialized by a non-blocking semaphore. Each switch may ask for confirmation
 * through an inline panel, then stops the service and waits for the prior session task before
 * launching a new one through RunSessionAsync, which owns and disposes that session's cancellation
 * source. Edits to host, port or pairing code bump a shared revision counter and drop a selected
 * recent credential that no longer matches the fields.
 */
using System.Linq;
using System.Threading;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog
{
    /// <summary>
    /// The Bonjour list is replaced wholesale rather than merged, so receivers missing from the new
    /// list drop out. The assignment and the render run together on the UI thread.
    /// </summary>
    private void OnBonjourNearbyReceiversChanged(object? sender, IReadOnlyList<PririliaLinkNearbyReceiver> receivers)
    {
        DispatchIfOpen(() =>
        {
            _bonjourNearbyReceivers = receivers;
            RenderNearbyReceivers();
        });
    }

    private void StartReceiverPresence()
    {
        // Presence runs only while the Wi-Fi tab is selected. A non-null id means presence is
        // already running, so repeated calls neither restart it nor change its id.
        if (!ReferenceEquals(RoleTabView.SelectedItem, WifiTab) || _presenceDiscoveryId != null)
            return;

        // UDP and Bonjour presence share one discovery id, and RenderNearbyReceivers uses that id
        // to hide this dialog's own announcement.
        var discoveryId = PririliaLinkDiscoveryV3.NewDiscoveryId();
        _presenceDiscoveryId = discoveryId;
        _receiverPresence.Start(discoveryId);
        _bonjourPresence.Start(discoveryId);
    }

    private void StopReceiverPresence()
    {
        // The id is cleared so StartReceiverPresence can start again later.
        _presenceDiscoveryId = null;
        _receiverPresence.Stop();
        _bonjourPresence.Stop();
    }

    private void RenderNearbyReceivers()
    {
        // Merges UDP and Bonjour results, removes entries with this dialog's own id, and keeps the
        // first entry per discovery id. UDP entries come first, so a UDP entry wins. Busy entries
        // are filtered after deduplication, so a busy UDP entry also hides an idle Bonjour entry
        // with the same id. Example: UDP {A idle, B busy} and Bonjour {A, C, own id} yield the
        // names A and C.
        var receiverNames = _udpNearbyReceivers
            .Concat(_bonjourNearbyReceivers)
            .Where(receiver => receiver.DiscoveryId != _presenceDiscoveryId)
            .GroupBy(receiver => receiver.DiscoveryId)
            .Select(group => group.First())
            .Where(receiver => !receiver.Busy)
            .Select(receiver => receiver.Name)
            .ToArray();

        var hasReceivers = receiverNames.Length > 0;
        // The title is localized, but the separator characters are fixed literals. With no
        // receivers the text is emptied and the block is collapsed so it takes no space.
        ShareDesktopNearbyReceiversText.Text = hasReceivers
            ? L10n.L("pririlia_link/nearby_receivers_title") + "：" + string.Join("、", receiverNames)
            : "";
        ShareDesktopNearbyReceiversText.Visibility = hasReceivers ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Runs the action on the UI thread only while the dialog is open. If TryEnqueue fails, the
    /// action is dropped.
    /// </summary>
    private void DispatchIfOpen(Action action)
    {
        if (_isClosed)
            return;

        if (DispatcherQueue.HasThreadAccess)
        {
            if (!_isClosed)
                action();
            return;
        }

        DispatcherQueue.TryEnqueue(() =>
        {
            // Checked again inside the queued lambda because the dialog may close between
            // enqueueing and execution.
            if (!_isClosed)
                action();
        });
    }

    private void RenderDiscoveredDevices(IReadOnlyList<PririliaLinkDiscoveredDevice> devices)
    {
        // Only devices the presentation policy allows for legacy pairing are listed, and the
        // filtered count decides whether the scanning placeholder appears.
        devices = devices.Where(PririliaLinkDiscoveryPresentationPolicy.MayStartLegacyPairing).ToArray();
        // The panel is rebuilt on every call, so old buttons and their Click handlers are
        // discarded with it.
        DiscoveredDevicesPanel.Children.Clear();
        if (devices.Count == 0)
        {
            DiscoveredDevicesPanel.Children.Add(new TextBlock
            {
                Text = L10n.L("android_source/discovery_scanning"),
                Opacity = 0.65,
                TextWrapping = TextWrapping.Wrap
            });
            return;
        }

        foreach (var device in devices)
        {
            // A device counts as the current endpoint only outside production receiver mode, and
            // only when host and port exactly match the service's link endpoint. The host is
            // compared with ordinal, case-sensitive string equality.
            var isCurrentEndpoint = !IsProductionReceiver
                && _service.PririliaLinkHost == device.Host
                && _service.PririliaLinkPort == device.Port;
            // The current endpoint shows "connected" only while streaming. Every other state,
            // including errors, shows "connecting".
            var connectionState = !isCurrentEndpoint
                ? ""
                : _service.CurrentStatus.State == AndroidPhoneSourceState.Streaming
                    ? L10n.L("android_source/discovery_connected")
                    : L10n.L("android_source/discovery_connecting");

            // The device is stored in Tag so the click handler can recover it without any other
            // lookup.
            var deviceButton = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Content = new TextBlock
                {
                    Text = $"{device.Name} · {device.Platform}\n{device.Host}:{device.Port}"
                        + (string.IsNullOrEmpty(connectionState) ? "" : " · " + connectionState),
                    TextWrapping = TextWrapping.Wrap
                },
                Tag = device
            };
            deviceButton.Click += OnDiscoveredDeviceClick;
            DiscoveredDevicesPanel.Children.Add(deviceButton);
        }
    }

    private void OnDiscoveredDeviceClick(object sender, RoutedEventArgs e)
    {
        // Clicks from anything other than a button tagged with a discovered device are ignored.
        if (sender is not Button { Tag: PririliaLinkDiscoveredDevice device })
            return;

        var selection = PririliaLinkDiscoverySelectionPolicy.FromAdvertisedEndpoint(device.Host, device.Port);
        // The recent credential is cleared before the fields are set. The change handlers fired by
        // the assignments below then find no selection to compare, and the combo box stops showing
        // a credential that doesn't match.
        _selectedRecentCredential = null;
        RecentEndpointsComboBox.SelectedItem = null;
        HostTextBox.Text = selection.Host;
        PortNumberBox.Value = selection.Port;
        PairingCodeTextBox.Password = selection.PairingCode;
        DiscoveryHintText.Text = L10n.L("pririlia_link/discovery_pair_now");
        // Focus moves to the pairing code so the user can type the code shown on the phone.
        PairingCodeTextBox.Focus(FocusState.Programmatic);
    }

    private void OnHostTextChanged(object sender, TextChangedEventArgs e)
    {
        // Host, port and pairing-code edits all bump the same revision counter atomically.
        Interlocked.Increment(ref _credentialRouteRevision);
        InvalidateSelectedRecentCredentialIfRouteChanged();

        // Accept "host:port" pasted into the host box and move the port into its own field.
        var hostText = HostTextBox.Text.Trim();
        var separatorIndex = hostText.LastIndexOf(':');
        if (separatorIndex <= 0 || separatorIndex == hostText.Length - 1)
            return;

        if (!int.TryParse(hostText[(separatorIndex + 1)..], out var port) || port < 1 || port > 65535)
            return;

        // Setting Text raises TextChanged again, which bumps the revision once more. The caret is
        // then moved to the end of the shortened host.
        HostTextBox.Text = hostText[..separatorIndex].Trim();
        HostTextBox.SelectionStart = HostTextBox.Text.Length;
        PortNumberBox.Value = port;
    }

    private void OnPortValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        Interlocked.Increment(ref _credentialRouteRevision);
        InvalidateSelectedRecentCredentialIfRouteChanged();
    }

    private void OnPairingCodeChanged(object sender, RoutedEventArgs e)
    {
        Interlocked.Increment(ref _credentialRouteRevision);
        var selected = _selectedRecentCredential;
        // Compared ordinally. A mismatch drops the selected credential but keeps the code the user
        // typed.
        if (selected == null || string.Equals(PairingCodeTextBox.Password, selected.PairingCode, StringComparison.Ordinal))
            return;

        _selectedRecentCredential = null;
        RecentEndpointsComboBox.SelectedItem = null;
    }

    private void InvalidateSelectedRecentCredentialIfRouteChanged()
    {
        var selected = _selectedRecentCredential;
        if (selected == null)
            return;

        // The host is trimmed and compared case-insensitively. The port NumberBox value is cast to
        // int before it is compared.
        var sameRoute = string.Equals(HostTextBox.Text.Trim(), selected.Host, StringComparison.OrdinalIgnoreCase)
            && (int)PortNumberBox.Value == selected.Port;
        if (sameRoute)
            return;

        _selectedRecentCredential = null;
        RecentEndpointsComboBox.SelectedItem = null;
        // A route change also clears the pairing code, because the stored code belongs to the
        // previous route.
        PairingCodeTextBox.Password = "";
    }

    private async void OnStopClick(object sender, RoutedEventArgs e)
    {
        if (IsProductionReceiver)
            return;
        // Wait(0) never blocks. If another switch holds the lock, this click is ignored.
        if (!_sessionSwitchLock.Wait(0))
            return;

        // The in-flight flag feeds UpdateBusyState and is always reset in finally.
        Interlocked.Exchange(ref _sessionSwitchInFlight, 1);
        try
        {
            UpdateBusyState();
            // Stopping is refused while either recording check is true, and an error status is
            // shown instead.
            if (!AndroidPhoneSourceService.CanSwitchSession(_isRecording() || _captureService.IsPhoneSourceRecordingActive))
            {
                ApplyStatus(new AndroidPhoneSourceStatus(
                    AndroidPhoneSourceState.Error,
                    null,
                    L10n.L("error/cannot_switch_recording"),
                    AndroidPhoneSourceTransport.None,
                    AndroidPhoneAudioState.Unknown));
                return;
            }

            // Confirmation is requested only when the service is running. A false result, from
            // Cancel or from another pending confirmation, aborts the stop.
            if (_service.IsRunning && !await ConfirmSessionInterruptionAsync())
                return;

            // The current task is captured before cancelling so that same task is the one awaited
            // below.
            var previousSession = _sessionTask;
            _sessionTaskCts?.Cancel();
            await _service.StopAsync();
            if (previousSession != null)
            {
                try
                {
                    // Awaited without a timeout. Its exceptions are swallowed here because
                    // RunSessionAsync already reports them.
                    await previousSession;
                }
                catch
                {
                    // The previous session reports its own failure.
                }
            }
        }
        catch (NativeRestartRequiredException ex)
        {
            HandleLifecycleRestartRequired(ex);
        }
        finally
        {
            Interlocked.Exchange(ref _sessionSwitchInFlight, 0);
            // Busy is recomputed from the service's current state rather than simply reset to
            // false.
            _sessionBusy = IsBusyStatus(_service.CurrentStatus.State);
            _sessionSwitchLock.Release();
            UpdateBusyState();
        }
    }

    /// <summary>
    /// Returns true only when a new session was launched and admission wasn't cancelled.
    /// Cancellation of admissionCancellation before launch throws OperationCanceledException to the
    /// caller. admittedSession receives the new session's cancellation source on success.
    /// </summary>
    private async Task<bool> SwitchSessionAsync(
        Func<CancellationToken, Task> start,
        CancellationToken admissionCancellation = default,
        Action<CancellationTokenSource>? admittedSession = null)
    {
        if (IsProductionReceiver)
            return false;

        // Thrown before the lock is taken, so there is nothing to release.
        admissionCancellation.ThrowIfCancellationRequested();
        if (IsWirelessPairInFlight)
            return false;
        if (!_sessionSwitchLock.Wait(0))
            return false;

        Interlocked.Exchange(ref _sessionSwitchInFlight, 1);
        try
        {
            UpdateBusyState();
            if (!AndroidPhoneSourceService.CanSwitchSession(_isRecording() || _captureService.IsPhoneSourceRecordingActive))
            {
                ApplyStatus(new AndroidPhoneSourceStatus(
                    AndroidPhoneSourceState.Error,
                    null,
                    L10n.L("error/cannot_switch_recording"),
                    AndroidPhoneSourceTransport.None,
                    AndroidPhoneAudioState.Unknown));
                return false;
            }

            var senderState = _desktopSender.Snapshot.State;
            // An active desktop share also counts as a session to interrupt and requires
            // confirmation.
            var senderActive = senderState is WindowsDesktopSenderState.Preparing or WindowsDesktopSenderState.Sharing;
            if ((_service.IsRunning || senderActive) && !await ConfirmSessionInterruptionAsync())
                return false;

            // Checked again because the dialog may have closed, or recording may have started,
            // while the confirmation panel was waiting.
            if (_isClosed || !AndroidPhoneSourceService.CanSwitchSession(_isRecording() || _captureService.IsPhoneSourceRecordingActive))
                return false;

            admissionCancellation.ThrowIfCancellationRequested();
            var previousSession = _sessionTask;
            _sessionTaskCts?.Cancel();
            // If stopping the desktop sender fails, this returns false after the previous session
            // has already been told to cancel.
            if (senderActive && !await TryStopDesktopSenderAsync("switch phone source"))
                return false;

            await _service.StopAsync();
            if (previousSession != null)
            {
                try
                {
                    // WaitAsync lets the caller's token abandon the wait without cancelling the
                    // previous task itself. Only that token's cancellation is rethrown; other
                    // failures are swallowed.
                    await previousSession.WaitAsync(admissionCancellation);
                }
                catch (OperationCanceledException) when (admissionCancellation.IsCancellationRequested)
                {
                    throw;
                }
                catch
                {
                    // The previous session reports its own failure.
                }
            }

            admissionCancellation.ThrowIfCancellationRequested();
            if (_isClosed)
                return false;

            var sessionCts = new CancellationTokenSource();
            // While the session is launching, the registration forwards admission cancellation to
            // the session's source. ObjectDisposedException is ignored because RunSessionAsync may
            // already have disposed the source.
            var admissionRegistration = admissionCancellation.CanBeCanceled
                ? admissionCancellation.Register(static state =>
                {
                    try
                    {
                        ((CancellationTokenSource)state!).Cancel();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }, sessionCts)
                : default;

            _sessionTaskCts = sessionCts;
            // Cleared in RunSessionAsync's finally block.
            Interlocked.Exchange(ref _sessionLaunchInFlight, 1);
            _sessionTask = RunSessionAsync(() => start(sessionCts.Token), sessionCts);
            // Disposed right after launch, so admission cancellation after this point no longer
            // reaches the session. Disposing a default registration does nothing.
            admissionRegistration.Dispose();

            // A cancellation that arrives during launch cancels the new session and reports false.
            // The launched task stays stored in _sessionTask.
            if (admissionCancellation.IsCancellationRequested)
            {
                try
                {
                    sessionCts.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
                return false;
            }

            admittedSession?.Invoke(sessionCts);
            return true;
        }
        catch (NativeRestartRequiredException ex)
        {
            HandleLifecycleRestartRequired(ex);
            return false;
        }
        finally
        {
            Interlocked.Exchange(ref _sessionSwitchInFlight, 0);
            _sessionBusy = IsBusyStatus(_service.CurrentStatus.State);
            _sessionSwitchLock.Release();
            UpdateBusyState();
        }
    }

    private Task<bool> ConfirmSessionInterruptionAsync()
    {
        // Only one confirmation may be pending at a time. A second request fails immediately.
        // Continuations run asynchronously so the awaiting switch doesn't run inline inside the
        // button click.
        if (_sessionSwitchConfirmation != null)
            return Task.FromResult(false);

        _sessionSwitchConfirmation = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        SessionSwitchConfirmationPanel.Visibility = Visibility.Visible;
        return _sessionSwitchConfirmation.Task;
    }

    private void CompleteSessionSwitchConfirmation(bool confirmed)
    {
        var confirmation = _sessionSwitchConfirmation;
        // The field is cleared before completing, so code resumed by the result can open a new
        // confirmation. Completing with nothing pending is harmless.
        _sessionSwitchConfirmation = null;
        SessionSwitchConfirmationPanel.Visibility = Visibility.Collapsed;
        confirmation?.TrySetResult(confirmed);
    }

    private void OnConfirmSessionSwitchClick(object sender, RoutedEventArgs e) => CompleteSessionSwitchConfirmation(true);

    private void OnCancelSessionSwitchClick(object sender, RoutedEventArgs e) => CompleteSessionSwitchConfirmation(false);

    /// <summary>
    /// Cancellation from this session's own source counts as a normal end. Restart exceptions go to
    /// the lifecycle handler. Any other failure is logged and shown as an error carrying the
    /// exception message.
    /// </summary>
    private async Task RunSessionAsync(Func<Task> start, CancellationTokenSource sessionCts)
    {
        try
        {
            await start();
        }
        catch (OperationCanceledException) when (sessionCts.IsCancellationRequested)
        {
        }
        catch (NativeRestartRequiredException ex)
        {
            HandleLifecycleRestartRequired(ex);
        }
        catch (Exception ex)
        {
            Logger.Error("AndroidPhoneSource", ex, "Phone source session failed");
            if (!_isClosed)
            {
                ApplyStatus(new AndroidPhoneSourceStatus(
                    AndroidPhoneSourceState.Error,
                    null,
                    ex.Message,
                    AndroidPhoneSourceTransport.None,
                    AndroidPhoneAudioState.Unknown));
            }
        }
        finally
        {
            Interlocked.Exchange(ref _sessionRetryInFlight, 0);
            Interlocked.Exchange(ref _sessionLaunchInFlight, 0);
            // Only the session that still owns _sessionTaskCts clears it and resets the quick-pair
            // generation. A stale session finishing after a newer one started leaves the newer
            // state alone.
            if (ReferenceEquals(_sessionTaskCts, sessionCts))
            {
                Interlocked.Exchange(ref _activeQuickPairDestinationGeneration, 0L);
                _sessionTaskCts = null;
            }
            // The source is disposed here, which is why SwitchSessionAsync ignores
            // ObjectDisposedException when cancelling it.
            sessionCts.Dispose();
            _sessionBusy = IsBusyStatus(_service.CurrentStatus.State);
            if (!_isClosed)
                UpdateBusyState();
        }
    }

    private void HandleLifecycleRestartRequired(NativeRestartRequiredException exception)
    {
        // The local function checks _isClosed when it runs, so a queued call after closing does
        // nothing.
        void PublishRestartStatus()
        {
            if (_isClosed)
                return;

            ApplyStatus(new AndroidPhoneSourceStatus(
                AndroidPhoneSourceState.Error,
                null,
                L10n.L("toast/hard_reset_triggered"),
                AndroidPhoneSourceTransport.None,
                AndroidPhoneAudioState.Unknown));
        }

        Logger.Error("AndroidPhoneSource", exception, "Phone source lifecycle requires process restart");
        try
        {
            if (DispatcherQueue.HasThreadAccess)
                PublishRestartStatus();
            else if (!DispatcherQueue.TryEnqueue(PublishRestartStatus))
                Logger.Log("AndroidPhoneSource", "Phone source restart UI dispatch was unavailable");
        }
        catch (Exception ex)
        {
            Logger.Error("AndroidPhoneSource", ex, "Phone source restart UI could not be published");
        }
        finally
        {
            // Runs in finally so the restart is requested even if publishing the status fails. It
            // is skipped while the service is disposing.
            if (!_service.IsDisposing)
                ApplicationRestartCoordinator.Request("android-phone-lifecycle-timeout-ui");
            else
                Logger.Log("AndroidPhoneSource", "Phone source UI restart request suppressed during disposal");
        }
    }

    private void OnConnectionMetricsChanged(object? sender, PririliaLinkConnectionSnapshot snapshot)
    {
        // The event's snapshot argument is unused. CurrentConnectionMetrics is read when the
        // callback runs, so a queued callback applies the latest metrics rather than stale ones.
        void ApplyCurrentSnapshot()
        {
            if (!_isClosed)
                ApplyConnectionMetrics(CurrentConnectionMetrics);
        }

        if (_isClosed)
            return;

        if (DispatcherQueue.HasThreadAccess)
        {
            ApplyCurrentSnapshot();
            return;
        }

        DispatcherQueue.TryEnqueue(ApplyCurrentSnapshot);
    }

    private void ApplyConnectionMetrics(PririliaLinkConnectionSnapshot snapshot)
    {
        DialogPririliaLinkStatistics.UpdateSnapshot(snapshot);
        // Statistics show only while connected and on the Wi-Fi tab.
        var showStatistics = snapshot.Connected && ReferenceEquals(RoleTabView.SelectedItem, WifiTab);
        ConnectionStatisticsExpander.Visibility = showStatistics ? Visibility.Visible : Visibility.Collapsed;
        if (showStatistics)
        {
            // Showing statistics also reveals the status card. This method never hides the card.
            LinkStatusCard.Visibility = Visibility.Visible;
            return;
        }

        // Collapsed whenever hidden, so the expander reappears closed.
        ConnectionStatisticsExpander.IsExpanded = false;
    }

    private void OnStatusChanged(object? sender, AndroidPhoneSourceStatus status)
    {
        // Status events are ignored in production receiver mode.
        if (IsProductionReceiver)
            return;

        DispatchIfOpen(() => ApplyStatus(status));
    }
}

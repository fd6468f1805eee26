/*
 * Turns discovered phone endpoints and the host, port and pairing-code fields into a selectable
 * connection target, and keeps a chosen recent credential only while those fields still match it.
 * Session starts and stops go through a switch lock taken with a zero timeout, so a repeated
 * action is dropped instead of queued. An inline confirmation panel gates interrupting a running
 * phone session or desktop sender. Each admitted session runs in RunSessionAsync under its own
 * cancellation source, which cleans up shared flags when it ends. Status events from the service
 * are marshalled to the UI thread and drive visibility, enablement, busy state and link telemetry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Audio;
using SelvoNor.CoreLogic;
using SelvoNor.Capture;
using SelvoNor.Controls;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Services.Audio;
using SelvoNor.Dispatch;
using SelvoNor.Studio;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
{
    // ──── UI 更新 ────
    private void RenderDiscoveredDevices(IReadOnlyList<PririliaLinkDiscoveredDevice> devices)
    {
        // The filter runs before the empty check, so a list whose devices all fail the pairing
        // policy still shows the scanning placeholder.
        devices = devices.Where(PririliaLinkDiscoveryPresentationPolicy.MayStartLegacyPairing).ToArray();
        DiscoveredDevicesPanel.Children.Clear();
        if (devices.Count == 0)
        {
            // Old buttons were cleared above; the placeholder replaces them, and the early return
            // skips the button loop.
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
            // A suffix is added only outside production-receiver mode and only for the device
            // whose host and port equal the service's link endpoint: Streaming gives the connected
            // text, and any other state gives the connecting text.
            string connectionSuffix = !IsProductionReceiver
                && _service.PririliaLinkHost == device.Host && _service.PririliaLinkPort == device.Port
                ? _service.CurrentStatus.State == AndroidPhoneSourceState.Streaming
                    ? L10n.L("android_source/discovery_connected")
                    : L10n.L("android_source/discovery_connecting")
                : "";
            // The device goes in Tag so the shared click handler can recover it. The label has two
            // lines: name and platform, then host:port plus " · suffix" when a suffix exists.
            var button = new Button
            {
                Tag = device,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Content = new TextBlock
                {
                    Text = $"{device.Name} · {device.Platform}\n{device.Host}:{device.Port}{(string.IsNullOrEmpty(connectionSuffix) ? "" : " · " + connectionSuffix)}",
                    TextWrapping = TextWrapping.Wrap
                }
            };
            button.Click += OnDiscoveredDeviceClick;
            DiscoveredDevicesPanel.Children.Add(button);
        }
    }

    private void OnDiscoveredDeviceClick(object sender, RoutedEventArgs e)
    {
        // Ignores any sender that is not a Button whose Tag is a discovered device.
        if (sender is not Button { Tag: PririliaLinkDiscoveredDevice device }) return;
        // The selection policy turns the advertised endpoint into the host, port and pairing code
        // written below.
        var selection = PririliaLinkDiscoverySelectionPolicy.FromAdvertisedEndpoint(
            device.Host, device.Port);
        // The recent credential is dropped before the fields change, so the host and port change
        // handlers find no selection and don't blank the pairing code set a few lines later.
        _selectedRecentCredential = null;
        RecentEndpointsComboBox.SelectedItem = null;
        HostTextBox.Text = selection.Host;
        PortNumberBox.Value = selection.Port;
        PairingCodeTextBox.Password = selection.PairingCode;
        DiscoveryHintText.Text = L10n.L("pririlia_link/discovery_pair_now");
        // Focus moves to the pairing code box so the user can confirm or enter the code right
        // away.
        PairingCodeTextBox.Focus(FocusState.Programmatic);
    }

    private void OnHostTextChanged(object sender, TextChangedEventArgs e)
    {
        // Every host, port or code edit bumps the route revision, including edits made by code.
        Interlocked.Increment(ref _credentialRouteRevision);
        InvalidateSelectedRecentCredentialIfRouteChanged();
        string value = HostTextBox.Text.Trim();
        // Splits a pasted "host:port". For "studio-pc:9000", the separator is at 9, the port is
        // 9000, the box keeps "studio-pc" and the port box gets 9000. No colon, a leading or
        // trailing colon, a non-number or a port outside 1–65535 leaves the text as typed.
        int separator = value.LastIndexOf(':');
        if (separator <= 0 || separator == value.Length - 1 ||
            !int.TryParse(value[(separator + 1)..], out int port) || port is < 1 or > 65535)
            return;
        // Writing Text raises this handler again. That second pass finds no valid port suffix and
        // returns, and the caret is moved to the end.
        HostTextBox.Text = value[..separator].Trim();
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
        // A code that differs from the selected credential drops the selection but keeps what the
        // user typed, unlike a host or port change.
        if (selected is null || string.Equals(
                PairingCodeTextBox.Password, selected.PairingCode, StringComparison.Ordinal))
            return;
        _selectedRecentCredential = null;
        RecentEndpointsComboBox.SelectedItem = null;
    }

    private void InvalidateSelectedRecentCredentialIfRouteChanged()
    {
        var selected = _selectedRecentCredential;
        // The host is compared trimmed and case-insensitively, and the port box value is truncated
        // to int. On a mismatch the stored code belongs to another endpoint, so the code box is
        // cleared too.
        if (selected is null || (
                string.Equals(HostTextBox.Text.Trim(), selected.Host, StringComparison.OrdinalIgnoreCase) &&
                (int)PortNumberBox.Value == selected.Port)) return;
        _selectedRecentCredential = null;
        RecentEndpointsComboBox.SelectedItem = null;
        PairingCodeTextBox.Password = "";
    }

    // ──── 连接控制 ────
    private async void OnStopClick(object sender, RoutedEventArgs e)
    {
        // The production receiver never stops a session from here.
        if (IsProductionReceiver) return;
        // A zero-timeout wait means a second click during a switch is ignored; the finally block
        // releases the lock only after it was taken.
        if (!_sessionSwitchLock.Wait(0)) return;
        Interlocked.Exchange(ref _sessionSwitchInFlight, 1);
        try
        {
            UpdateBusyState();
            // An active recording blocks the stop. The error is shown as a status, and the finally
            // block still releases the lock.
            if (!AndroidPhoneSourceService.CanSwitchSession(_isRecording() || _captureService.IsPhoneSourceRecordingActive))
            {
                ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null,
                    L10n.L("error/cannot_switch_recording"),
                    AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false));
                return;
            }
            // A running service asks first through the inline panel; a decline leaves the session
            // alone.
            if (_service.IsRunning && !await ConfirmSessionInterruptionAsync()) return;
            // The previous task is captured before cancelling so it can be awaited after the
            // service stops.
            var previousTask = _sessionTask;
            _sessionTaskCts?.Cancel();
            await _service.StopAsync();
            if (previousTask is not null)
            {
                // Awaiting the old task lets it finish before the lock is released. Its faults are
                // swallowed because RunSessionAsync already logged and reported them.
                try { await previousTask; } catch { /* Start reports its own status. */ }
            }
        }
        catch (NativeRestartRequiredException exception)
        {
            HandleLifecycleRestartRequired(exception);
        }
        finally
        {
            Interlocked.Exchange(ref _sessionSwitchInFlight, 0);
            // Busy state is recomputed from the service rather than assumed idle, since the stop
            // may leave a non-stopped state.
            _sessionBusy = IsBusyStatus(_service.CurrentStatus.State);
            _sessionSwitchLock.Release();
            UpdateBusyState();
        }
    }

    /// <summary>
    /// Returns true only when a new session task was launched and the admission token was not
    /// cancelled during launch. A cancelled admission throws OperationCanceledException, while
    /// refusals such as recording, a declined confirmation or a closed dialog return false.
    /// </summary>
    private async Task<bool> SwitchSessionAsync(Func<CancellationToken, Task> start,
        CancellationToken admissionCancellation = default,
        Action<CancellationTokenSource>? admittedSession = null)
    {
        if (IsProductionReceiver) return false;
        admissionCancellation.ThrowIfCancellationRequested();
        // A wireless pairing in progress refuses the switch before the lock is taken.
        if (IsWirelessPairInFlight) return false;
        // TryWait avoids adding a second modal queue for the same user action.
        if (!_sessionSwitchLock.Wait(0)) return false;
        Interlocked.Exchange(ref _sessionSwitchInFlight, 1);
        try
        {
            UpdateBusyState();
            if (!AndroidPhoneSourceService.CanSwitchSession(_isRecording() || _captureService.IsPhoneSourceRecordingActive))
            {
                ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null,
                    L10n.L("error/cannot_switch_recording"),
                    AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false));
                return false;
            }

            // A desktop sender that is Starting or Running also counts as a session that needs
            // confirmation and must be stopped.
            var senderState = _desktopSender.Snapshot.State;
            bool senderActive = senderState is WindowsDesktopSenderState.Starting
                or WindowsDesktopSenderState.Running;
            if ((_service.IsRunning || senderActive) && !await ConfirmSessionInterruptionAsync()) return false;
            // Checked again after the await, because the dialog may have closed or recording may
            // have started while the confirmation was open.
            if (_isClosed || !AndroidPhoneSourceService.CanSwitchSession(_isRecording() || _captureService.IsPhoneSourceRecordingActive))
                return false;
            admissionCancellation.ThrowIfCancellationRequested();

            // Preflight proves no phone session is active or transitioning.
            // Waiting for the previous call lets Stop complete before the user's new mode.
            var previousTask = _sessionTask;
            _sessionTaskCts?.Cancel();
            // If the desktop sender can't be stopped, the switch is abandoned before the phone
            // service is touched.
            if (senderActive && !await TryStopDesktopSenderAsync("switch phone source")) return false;
            await _service.StopAsync();
            if (previousTask is not null)
            {
                // WaitAsync lets admission cancellation stop the waiting without stopping the old
                // task. Only cancellation of that token is rethrown, and other faults of the old
                // task are ignored.
                try { await previousTask.WaitAsync(admissionCancellation); }
                catch (OperationCanceledException) when (admissionCancellation.IsCancellationRequested) { throw; }
                catch { /* Start reports its own status; cancellation was still requested. */ }
            }
            admissionCancellation.ThrowIfCancellationRequested();
            if (_isClosed) return false;

            // Each session gets its own source. While admission is still open, the registration
            // forwards admission cancellation to it. ObjectDisposedException is caught because
            // RunSessionAsync disposes the source when the session ends.
            var sessionCts = new CancellationTokenSource();
            var cancellationRegistration = admissionCancellation.CanBeCanceled
                ? admissionCancellation.Register(static state =>
                {
                    try { ((CancellationTokenSource)state!).Cancel(); }
                    catch (ObjectDisposedException) { }
                }, sessionCts)
                : default;
            // The field is set before RunSessionAsync starts. If start finishes synchronously, the
            // ReferenceEquals check in its finally block still matches and clears the field.
            _sessionTaskCts = sessionCts;
            // This launch flag is cleared by the first non-stopped status in ApplyStatus or by the
            // session's finally block, whichever comes first.
            Interlocked.Exchange(ref _sessionLaunchInFlight, 1);
            _sessionTask = RunSessionAsync(() => start(sessionCts.Token), sessionCts);
            // After this, admission cancellation no longer reaches the session. A cancellation
            // that arrived during launch is handled by cancelling the new session and reporting
            // false.
            cancellationRegistration.Dispose();
            if (admissionCancellation.IsCancellationRequested)
            {
                try { sessionCts.Cancel(); }
                catch (ObjectDisposedException) { }
                return false;
            }
            // The caller gets the session's source only for an admitted session, for example to
            // cancel it later.
            admittedSession?.Invoke(sessionCts);

            return true;
        }
        catch (NativeRestartRequiredException exception)
        {
            HandleLifecycleRestartRequired(exception);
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

    /// <summary>
    /// Only one prompt can be pending; a nested request gets false at once.
    /// RunContinuationsAsynchronously keeps awaiting code from running inside the button handler's
    /// TrySetResult call.
    /// </summary>
    private Task<bool> ConfirmSessionInterruptionAsync()
    {
        // The dialog owns one foreground confirmation. Transition locks make this
        // normally unreachable, but it prevents a nested awaiting prompt deadlock.
        if (_sessionSwitchConfirmation is not null) return Task.FromResult(false);
        _sessionSwitchConfirmation = new(TaskCreationOptions.RunContinuationsAsynchronously);
        SessionSwitchConfirmationPanel.Visibility = Visibility.Visible;
        return _sessionSwitchConfirmation.Task;
    }

    private void CompleteSessionSwitchConfirmation(bool confirmed)
    {
        var confirmation = _sessionSwitchConfirmation;
        // The field is cleared before the result is set, so code that resumes from the result can
        // open a new prompt.
        _sessionSwitchConfirmation = null;
        SessionSwitchConfirmationPanel.Visibility = Visibility.Collapsed;
        confirmation?.TrySetResult(confirmed);
    }

    private void OnConfirmSessionSwitchClick(object sender, RoutedEventArgs e)
        => CompleteSessionSwitchConfirmation(true);

    private void OnCancelSessionSwitchClick(object sender, RoutedEventArgs e)
        => CompleteSessionSwitchConfirmation(false);

    private async Task RunSessionAsync(Func<Task> start, CancellationTokenSource sessionCts)
    {
        // Cancellation through this session's own source is a normal end. Any other
        // OperationCanceledException falls to the general catch and is shown as an error.
        try { await start(); }
        catch (OperationCanceledException) when (sessionCts.IsCancellationRequested) { }
        catch (NativeRestartRequiredException exception) { HandleLifecycleRestartRequired(exception); }
        catch (Exception exception)
        {
            Logger.Error("AndroidPhoneSource", exception, "Phone source session failed");
            if (!_isClosed)
                ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null,
                    exception.Message, AndroidPhoneSourceTransport.None,
                    AndroidPhoneAudioState.Unknown, false));
        }
        finally
        {
            // The retry and launch flags reset however the session ended.
            Interlocked.Exchange(ref _sessionRetryInFlight, 0);
            Interlocked.Exchange(ref _sessionLaunchInFlight, 0);
            // Shared fields are cleared only if no newer session has replaced this one; a newer
            // session keeps its source and quick-pair generation.
            if (ReferenceEquals(_sessionTaskCts, sessionCts))
            {
                Interlocked.Exchange(ref _activeQuickPairDestinationGeneration, 0);
                _sessionTaskCts = null;
            }
            // Disposing here is why every other Cancel call on a session source catches
            // ObjectDisposedException.
            sessionCts.Dispose();
            _sessionBusy = IsBusyStatus(_service.CurrentStatus.State);
            if (!_isClosed) UpdateBusyState();
        }
    }

    private void HandleLifecycleRestartRequired(NativeRestartRequiredException exception)
    {
        // May run off the UI thread. The status goes through the dispatcher, and UI failures are
        // only logged so the restart request in finally still runs.
        Logger.Error("AndroidPhoneSource", exception, "Phone source lifecycle requires process restart");
        try
        {
            void PublishRestartStatus()
            {
                if (!_isClosed)
                    ApplyStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null,
                        L10n.L("toast/hard_reset_triggered"), AndroidPhoneSourceTransport.None,
                        AndroidPhoneAudioState.Unknown, false));
            }
            if (DispatcherQueue.HasThreadAccess) PublishRestartStatus();
            else if (!DispatcherQueue.TryEnqueue(PublishRestartStatus))
                Logger.Log("AndroidPhoneSource", "Phone source restart UI dispatch was unavailable");
        }
        catch (Exception uiException)
        {
            Logger.Error("AndroidPhoneSource", uiException, "Phone source restart UI could not be published");
        }
        finally
        {
            // This request follows the unresolved worker cancellation latch.
            // Process code checks that latch before arming any restart countdown.
            if (!_service.IsDisposing)
                ApplicationRestartCoordinator.Request("android-phone-lifecycle-timeout-ui");
            else
                Logger.Log("AndroidPhoneSource", "Phone source UI restart request suppressed during disposal");
        }
    }

    private void OnConnectionMetricsChanged(object? sender, PririliaLinkConnectionSnapshot snapshot)
    {
        // The event's snapshot is ignored; current metrics are read when the callback runs, so a
        // delayed callback shows the latest values.
        void ApplyCurrentSnapshot()
        {
            if (!_isClosed) ApplyConnectionMetrics(CurrentConnectionMetrics);
        }
        // Closure is checked both before queueing and again inside the queued callback.
        if (_isClosed) return;
        if (DispatcherQueue.HasThreadAccess) ApplyCurrentSnapshot();
        else DispatcherQueue.TryEnqueue(ApplyCurrentSnapshot);
    }

    private void ApplyConnectionMetrics(PririliaLinkConnectionSnapshot snapshot)
    {
        DialogPririliaLinkStatistics.UpdateSnapshot(snapshot);
        bool quickPairSelected = RoleTabView.SelectedItem == WifiTab;
        // Statistics show only while connected with the Wi-Fi tab selected. The status card is
        // shown here but never hidden here.
        bool visible = snapshot.Connected && quickPairSelected;
        ConnectionStatisticsExpander.Visibility = visible
            ? Visibility.Visible
            : Visibility.Collapsed;
        // Keep the current-version card in the normal grid. Overlaying it on
        // the tab content made it sit on top of the edit boxes and action row.
        if (visible) LinkStatusCard.Visibility = Visibility.Visible;
        else
        {
            // Do not keep real-time statistics expanded after disconnection; the
            // next streaming session starts compact for clearer video review.
            ConnectionStatisticsExpander.IsExpanded = false;
        }
    }

    private void OnStatusChanged(object? sender, AndroidPhoneSourceStatus status)
    {
        // The production receiver ignores service status events here.
        if (IsProductionReceiver) return;
        DispatchIfOpen(() => ApplyStatus(status));
    }

    private void ApplyStatus(AndroidPhoneSourceStatus status)
    {
        UpdateQuickPairConnectionState(status);
        // Any of these states means the launched worker has reported, so the launch flag set by
        // SwitchSessionAsync is cleared.
        if (status.State is AndroidPhoneSourceState.Connecting
            or AndroidPhoneSourceState.WaitingForVideo
            or AndroidPhoneSourceState.Streaming
            or AndroidPhoneSourceState.Error)
        {
            // A mode switch may still report the old Stopped state while its
            // worker starts; the next non-stopped status owns this request.
            Interlocked.Exchange(ref _sessionLaunchInFlight, 0);
        }

        // The first status only records a baseline and sends no telemetry. Later transitions count
        // only for link transport or while a link attempt route is recorded.
        if (_lastPririliaLinkState is null)
            _lastPririliaLinkState = status.State;
        else if (_lastPririliaLinkState != status.State &&
                 (status.Transport == AndroidPhoneSourceTransport.PririliaLink ||
                  _pririliaAttemptRoute is not null))
        {
            if (status.State == AndroidPhoneSourceState.Streaming)
            {
                // One measured duration is sent for both pairing_finished and first_frame.
                int? connectMs = DurationSince(_pririliaAttemptStartedAtUtc);
                TelemetryService.ReportPririliaLinkEventAsync(
                    "pairing_finished", "receiver", _pririliaAttemptRoute, "success",
                    durationMilliseconds: connectMs);
                TelemetryService.ReportPririliaLinkEventAsync(
                    "first_frame", "receiver", _pririliaAttemptRoute, "success",
                    durationMilliseconds: connectMs);
                _pririliaWasStreaming = true;
                _pririliaAttemptStartedAtUtc = null;
            }
            else if (status.State == AndroidPhoneSourceState.Error)
            {
                // Classified in order: receiver limit, then any detail containing "pairing code"
                // in any case, then the exact timeout key, else unknown. "Wrong pairing code"
                // gives pairing_mismatch.
                string errorCode = PririliaLinkProtocol.IsReceiverLimitError(status.Detail)
                    ? "receiver_limit_reached"
                    : status.Detail?.Contains("pairing code", StringComparison.OrdinalIgnoreCase) == true
                        ? "pairing_mismatch"
                        : status.Detail == "pririlia_link.connection_timeout"
                            ? "connect_timeout"
                            : "unknown";
                // An error after streaming is reported as a closed transport, not a failed
                // pairing.
                if (_pririliaWasStreaming)
                {
                    TelemetryService.ReportPririliaLinkEventAsync(
                        "receiver_disconnected", "receiver", _pririliaAttemptRoute,
                        "error", "transport_closed");
                }
                else
                {
                    TelemetryService.ReportPririliaLinkEventAsync(
                        "pairing_finished", "receiver", _pririliaAttemptRoute, "error",
                        errorCode, DurationSince(_pririliaAttemptStartedAtUtc));
                }
                ResetPririliaLinkAttempt();
            }
            else if (status.State == AndroidPhoneSourceState.Stopped)
            {
                // Stopped without earlier streaming sends nothing and only resets the attempt.
                if (_pririliaWasStreaming)
                {
                    TelemetryService.ReportPririliaLinkEventAsync(
                        "receiver_disconnected", "receiver", _pririliaAttemptRoute,
                        "cancelled", "user_cancelled");
                }
                ResetPririliaLinkAttempt();
            }
            _lastPririliaLinkState = status.State;
        }

        _sessionBusy = IsBusyStatus(status.State);
        UpdateBusyState();
        UpdateReceiverStatusPresentation(status);
        // Re-rendered so a matching device's connecting or connected suffix follows the new state.
        RenderDiscoveredDevices(_service.DiscoveredPririliaLinkDevices);
        // Stop stays enabled in every state except Stopped, including during a switch.
        StopButton.IsEnabled = status.State != AndroidPhoneSourceState.Stopped; // Keep Stop available while a switch stops the old session.
        StopButton.Visibility = IsProductionReceiver ? Visibility.Collapsed
            : status.State == AndroidPhoneSourceState.Stopped ? Visibility.Collapsed : Visibility.Visible;
        if (!IsProductionReceiver)
        {
            // Over link transport the AI button also needs link control eligibility. The tooltip
            // shows the description when control is available, and the other text otherwise.
            bool aiControlAvailable = status.Transport != AndroidPhoneSourceTransport.PririliaLink ||
                                      _service.PririliaLinkControlEligible;
            PhoneAIButton.IsEnabled = status.State == AndroidPhoneSourceState.Streaming && aiControlAvailable;
            ToolTipService.SetToolTip(PhoneAIButton, aiControlAvailable ?
                L10n.L("phone_ai_control/description") :
                StudioText.Key("s_5dcb6001b5"));
        }

        // USB controls are intentionally limited to a live USB session.
        bool hasUsbControls = !IsProductionReceiver && AndroidPhoneSourceService.ShouldShowUsbControls(status);
        // With no main window, controls count as locked and the badge is empty, so it is hidden.
        bool controlsUnlocked = App.MainWindow?.ViewModel.IsCurrentAndroidControlUnlocked == true;
        UsbControlsPanel.Visibility = hasUsbControls ? Visibility.Visible : Visibility.Collapsed;
        ControlLockedPanel.Visibility = hasUsbControls && !controlsUnlocked
            ? Visibility.Visible : Visibility.Collapsed;
        string badge = App.MainWindow?.ViewModel.CurrentAndroidControlAccessBadge ?? "";
        ControlTierBadgeText.Text = badge;
        ControlTierBadge.Visibility = badge.Length > 0
            ? Visibility.Visible : Visibility.Collapsed;
        // Each USB action needs both a live USB session and unlocked control.
        ControlActionsPanel.Visibility = hasUsbControls && controlsUnlocked
            ? Visibility.Visible : Visibility.Collapsed;
        BackButton.IsEnabled = hasUsbControls && controlsUnlocked;
        HomeButton.IsEnabled = hasUsbControls && controlsUnlocked;
        RecentButton.IsEnabled = hasUsbControls && controlsUnlocked;
        ControlTextBox.IsEnabled = hasUsbControls && controlsUnlocked;
        SendTextButton.IsEnabled = hasUsbControls && controlsUnlocked;
        PasteClipboardButton.IsEnabled = hasUsbControls && controlsUnlocked;
        SendFilesButton.IsEnabled = hasUsbControls && controlsUnlocked;
        InstallApkButton.IsEnabled = hasUsbControls && controlsUnlocked;
        if (!IsProductionReceiver)
        {
            UpdateWirelessDebugVisibility();
            UpdateSourceVerification();
        }
        UpdateRolePresentation();
    }

    /// <summary>Shows a state-derived glyph and localized status text.</summary>
    private void UpdateReceiverStatusPresentation(AndroidPhoneSourceStatus status)
    {
        // Connecting, WaitingForVideo and any other unnamed state share the ellipsis glyph.
        StatusGlyph.Text = status.State switch
        {
            AndroidPhoneSourceState.Streaming => "✓",
            AndroidPhoneSourceState.Error => "!",
            AndroidPhoneSourceState.Stopped => "○",
            _ => "…"
        };
        StatusText.Text = status.State switch
        {
            AndroidPhoneSourceState.Stopped => L10n.L("android_source/status_companion_ready"),
            AndroidPhoneSourceState.Streaming => $"{L10n.L("android_source/status_ready", status.DeviceLabel ?? "Android")} · {(status.Transport == AndroidPhoneSourceTransport.Usb ? L10n.L("android_source/mode_usb") : L10n.L("android_source/mode_link"))} · {FormatAudioState(status.AudioState)}",
            AndroidPhoneSourceState.Error => L10n.L("android_source/status_error", LocalizePririliaLinkDetail(status.Detail)),
            AndroidPhoneSourceState.Connecting => L10n.L("pririlia_link/connecting") + " · " + status.Detail,
            AndroidPhoneSourceState.WaitingForVideo => L10n.L("pririlia_link/receive_waiting"),
            _ => status.Detail ?? status.State.ToString()
        };
    }

    /// <summary>
    /// True only when the destination status is Streaming and its transport is the link.
    /// </summary>
    private bool IsPririliaLinkStreaming =>
        DestinationStatus.State == AndroidPhoneSourceState.Streaming &&
        DestinationStatus.Transport == AndroidPhoneSourceTransport.PririliaLink;
}

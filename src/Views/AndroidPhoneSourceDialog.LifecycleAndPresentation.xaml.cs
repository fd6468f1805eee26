/*
 * Tears the dialog down and keeps its visible state in step with the role tabs, the receiver
 * session status, the desktop sender snapshot and phone-control state. UpdateRolePresentation is
 * the central refresh. It is gated by _presentationReady and calls UpdateConnectionGuides, the
 * receiver status and verification updates, and ApplyConnectionMetrics. Handlers that may be
 * raised off the UI thread hand their work to a dispatcher queue before they touch controls.
 * Actions that end or replace a session ask for confirmation, then run under _sessionSwitchLock.
 * Dispose sets _isClosed, advances generation counters, stops timers, unsubscribes the listed
 * handlers and then decides whether the running session is cancelled.
 */
using CommunityToolkit.WinUI;
using SelvoNor.CoreLogic;
using SelvoNor.Controls;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Graphics.Imaging;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
{
    /// <summary>
    /// Idempotent: a second call finds _isClosed already set and returns at once.
    /// </summary>
    public void Dispose()
    {
        if (_isClosed)
        {
            return;
        }

        // Set first, so queued callbacks that check _isClosed, such as the membership-gate timer
        // and the receiver-limit message, do nothing once teardown has begun.
        _isClosed = true;
        // Session operations carry an owner generation. Advancing it here makes
        // every suspended dialog operation fail its owner check.
        Interlocked.Increment(ref _credentialLoadGeneration);
        _ownerRoot.Changed -= OnOwnerRootChanged;
        // Advancing the quick-pair refresh generation follows the same pattern as the credential
        // generation above, so refresh work that captured the older value no longer matches.
        _quickPairRefreshGeneration++;
        _verificationTimer.Stop();
        _usbRefreshTimer.Stop();
        _quickPairRefreshTimer.Stop();
        _service.StatusChanged -= OnStatusChanged;
        _captureService.PhoneAIControl.Changed -= OnPhoneControlChanged;
        // The metrics handler is removed under the same production-receiver condition as its
        // subscription.
        if (!IsProductionReceiver)
        {
            _service.ConnectionMetricsChanged -= OnConnectionMetricsChanged;
        }
        _service.PririliaLinkDevicesChanged -= OnPririliaLinkDevicesChanged;
        _service.PririliaLinkNearbyReceiversChanged -= OnPririliaLinkNearbyReceiversChanged;
        // The Bonjour handler is detached before the Bonjour source and the presence advertisers
        // are disposed, so no late change reaches this dialog.
        _bonjourReceivers.Changed -= OnBonjourNearbyReceiversChanged;
        _bonjourReceivers.Dispose();
        _receiverPresence.Dispose();
        _bonjourPresence.Dispose();
        _pairingCredentialStore.EndpointRemembered -= OnPairingEndpointRemembered;
        // Clearing the PrepareRequest delegate drops the quick-pair component's callback into this
        // dialog before that component is disposed below.
        _quickPair.PrepareRequest = null;
        _quickPair.Failed -= OnQuickPairFailed;
        _desktopSender.Changed -= OnDesktopSenderChanged;
        _desktopSender.ReceiverLimitReached -= OnDesktopReceiverLimitReached;
        // A QR-pair destination keeps its session across the dialog closing; only a
        // session the dialog does not hand off is cancelled here.
        bool ownsPairedReceiver = Volatile.Read(ref _activeQuickPairDestinationGeneration) > 0;
        // The service decides from two inputs: whether it is running, and whether a QR-pair
        // destination owns the session. Ownership is a generation above zero, read with Volatile
        // because another thread may write it.
        if (AndroidPhoneSourceService.ShouldCancelSessionWhenDialogCloses(
            _service.IsRunning,
            ownsPairedReceiver))
        {
            _sessionTaskCts?.Cancel();
        }
        // Quick pair is disposed only after the cancel decision, which depends on its destination
        // generation.
        _quickPair.Dispose();
        // Any awaiter of a pending session-switch confirmation resumes with a declined answer
        // instead of waiting on a closed dialog. TrySetResult does not throw if the answer was
        // already given.
        _sessionSwitchConfirmation?.TrySetResult(false);
    }

    /// <summary>
    /// A change to the owner XamlRoot, such as a resize, recomputes the dialog size and the width
    /// breakpoints.
    /// </summary>
    private void OnOwnerRootChanged(
        Microsoft.UI.Xaml.XamlRoot sender,
        Microsoft.UI.Xaml.XamlRootChangedEventArgs args) => UpdateDialogPresentationBounds();

    /// <summary>
    /// The phone-control change can arrive on any thread, so the entry refresh is queued onto the
    /// dialog's dispatcher.
    /// </summary>
    private void OnPhoneControlChanged(object? sender, EventArgs args)
    {
        _dialogDispatcher.TryEnqueue(UpdatePhoneControlEntry);
    }

    /// <summary>
    /// The production receiver shows no phone-control entries, so nothing is updated there.
    /// </summary>
    private void UpdatePhoneControlEntry()
    {
        if (IsProductionReceiver)
        {
            return;
        }
        var control = _captureService.PhoneAIControl;
        // Manual counts as selected from the owner alone. AI counts as selected only when it is
        // the owner and also enabled. For example, owner AI with Enabled false leaves both false,
        // and the AI text reads disabled.
        var manual = control.ControlOwner == CoreLogic.PhoneControlOwner.Manual;
        var ai = control.ControlOwner == CoreLogic.PhoneControlOwner.AI && control.Enabled;
        // Both entries use the same pair of glyphs, taking the first one when that entry is the
        // selected owner.
        PhoneManualEntryIcon.Glyph = manual ? "\uE73E" : "\uE711";
        PhoneAIEntryIcon.Glyph = ai ? "\uE73E" : "\uE711";
        // When manual is not selected, the text reflects preparation: ready if the device is
        // prepared, otherwise it prompts to prepare first.
        PhoneManualEntryStatusText.Text = manual
            ? L10n.L("phone_ai_control/manual_selected")
            : control.DevicePrepared
                ? L10n.L("phone_ai_control/manual_ready")
                : L10n.L("phone_ai_control/prepare_first");
        PhoneAIEntryStatusText.Text = ai
            ? L10n.L("phone_ai_control/enabled")
            : control.Enabled
                ? L10n.L("phone_ai_control/ai_ready")
                : L10n.L("phone_ai_control/disabled");
    }

    private void UpdateDialogPresentationBounds()
    {
        // The layout is derived from the owner root's current size and the fixed arguments 760 and
        // 680. Its content width and height cap the scroll viewer and the surface.
        var layout = DesktopDialogLayout.ForViewport(_ownerRoot.Size.Width, _ownerRoot.Size.Height, 760, 680);
        // A NaN width clears any explicit width, so the element sizes to its content within
        // MaxWidth.
        LinkContentScrollViewer.Width = double.NaN;
        LinkContentScrollViewer.MaxHeight = layout.ContentHeight;
        LinkContentScrollViewer.MaxWidth = layout.ContentWidth;
        LinkSurfaceRoot.MaxWidth = layout.ContentWidth;
        LinkSurfaceRoot.Width = double.NaN;
        DialogSizer.Apply(this, layout);
        // Before the first layout pass ActualWidth is 0, so the layout width is used. Afterwards
        // the narrower value wins. For example, a content width of 700 and an actual width of 480
        // give 480: quick pair goes side by side (480 ≥ 440) while the share settings stack (480 <
        // 520).
        UpdateQuickPairLayout((LinkContentScrollViewer.ActualWidth > 0
            ? Math.Min(layout.ContentWidth, LinkContentScrollViewer.ActualWidth)
            : layout.ContentWidth));
        UpdateShareDesktopLayout((LinkContentScrollViewer.ActualWidth > 0
            ? Math.Min(layout.ContentWidth, LinkContentScrollViewer.ActualWidth)
            : layout.ContentWidth));
    }

    private void UpdateShareDesktopLayout(double availableWidth)
    {
        // Narrower than 520, or a non-finite width, stacks the quality combo under the display
        // combo.
        var stacked = !double.IsFinite(availableWidth) || availableWidth < 520;
        // Row 1 is collapsed to zero height when side by side, so it takes no space while empty.
        ShareDesktopSettingsGrid.RowDefinitions[1].Height =
            stacked ? GridLength.Auto : new GridLength(0);
        Grid.SetRow(ShareDesktopQualityComboBox, stacked ? 1 : 0);
        Grid.SetColumn(ShareDesktopQualityComboBox, stacked ? 0 : 1);
        // When stacked, the combo spans both columns of row 1 and gets the full width.
        Grid.SetColumnSpan(ShareDesktopQualityComboBox, stacked ? 2 : 1);
    }

    private void UpdateQuickPairLayout(double availableWidth)
    {
        // Side by side needs a finite width of at least 440. Anything else, including NaN or
        // infinity, stacks the QR column above the copy column.
        var side = double.IsFinite(availableWidth) && availableWidth >= 440;
        QuickPairLayout.ColumnSpacing = side ? 16 : 0;
        QuickPairLayout.RowSpacing = side ? 0 : 12;
        QuickPairLayout.ColumnDefinitions[0].Width = side ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
        // When stacked, column 1 collapses to zero and the copy column moves to row 1 of column 0.
        QuickPairLayout.ColumnDefinitions[1].Width = side ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        Grid.SetRow(QuickPairQrColumn, 0);
        Grid.SetColumn(QuickPairQrColumn, 0);
        Grid.SetRow(QuickPairCopyColumn, side ? 0 : 1);
        Grid.SetColumn(QuickPairCopyColumn, side ? 1 : 0);
        // Stacked mode centres the title, texts and refresh button under the QR code. Side-by-side
        // mode aligns them left next to it.
        QuickPairTitleText.HorizontalAlignment = side ? HorizontalAlignment.Left : HorizontalAlignment.Center;
        QuickPairHintText.TextAlignment = side ? TextAlignment.Left : TextAlignment.Center;
        QuickPairErrorText.TextAlignment = side ? TextAlignment.Left : TextAlignment.Center;
        QuickPairRefreshButton.HorizontalAlignment = side ? HorizontalAlignment.Left : HorizontalAlignment.Center;
    }

    /// <summary>
    /// Reuse the resolved tab headers, button contents and field headers as
    /// UI Automation names so the controls have stable accessible names.
    /// </summary>
    private void ConfigureAutomationNames()
    {
        foreach (var tab in new[] { ShareDesktopTab, WifiTab, UsbTab, QuickPairTab, ManualTab })
        {
            // A missing header gives an empty name rather than null.
            AutomationProperties.SetName(tab, tab.Header?.ToString() ?? "");
        }

        foreach (var button in new[]
        {
            ShareDesktopStartButton,
            ShareDesktopStopButton,
            ShareDesktopHelpButton,
            UsbConnectButton,
            RefreshButton,
            LinkConnectButton,
            QuickPairRefreshButton,
            WirelessPairButton,
            StopButton,
            ConfirmSessionSwitchButton,
            CancelSessionSwitchButton
        })
        {
            AutomationProperties.SetName(
                button,
                button.Content?.ToString() ?? "");
        }

        foreach (var combo in new[]
        {
            ShareDesktopDisplayComboBox,
            ShareDesktopQualityComboBox,
            UsbDeviceComboBox,
            UsbQualityComboBox,
            RecentEndpointsComboBox
        })
        {
            AutomationProperties.SetName(combo, combo.Header?.ToString() ?? "");
        }
        // The three text inputs are named one by one rather than in a loop over a shared array.
        AutomationProperties.SetName(HostTextBox, HostTextBox.Header?.ToString() ?? "");
        AutomationProperties.SetName(PortNumberBox, PortNumberBox.Header?.ToString() ?? "");
        AutomationProperties.SetName(PairingCodeTextBox, PairingCodeTextBox.Header?.ToString() ?? "");
    }

    private void OnRoleTabSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes raised while the dialog is still being set up are ignored.
        if (!_presentationReady)
        {
            return;
        }
        if (IsProductionReceiver && RoleTabView.SelectedItem == UsbTab)
        {
            // From the production receiver, USB setup is handed back to the caller when
            // allowed; otherwise the selection returns to the Wi-Fi tab.
            if (_allowPrimaryUsbSetup)
            {
                // The flag tells the caller to start USB setup after this dialog hides.
                PrimaryUsbSetupRequested = true;
                Hide();
            }
            else
            {
                // Setting SelectedItem raises SelectionChanged again, so the Wi-Fi tab then goes
                // through the normal presentation path below.
                RoleTabView.SelectedItem = WifiTab;
            }
            return;
        }
        UpdateRolePresentation();
        // Telemetry goes out only for user-driven tab changes that reach this point.
        ReportSelectedRole("role_selected");
    }

    private void UpdateRolePresentation()
    {
        if (!_presentationReady)
        {
            return;
        }
        // The guides update before the capture-card early return, so even the preview entry shows
        // current flow phases.
        UpdateConnectionGuides();

        if (_focusedCaptureCard)
        {
            // Compact preview entry: expose only one operation (接入或更换).
            SubtitleText.Text = L10n.L("pririlia_link/role_capture_card_desc");
            // Hide the receiver status and verification cards in the preview entry.
            LinkStatusCard.Visibility = Visibility.Collapsed;
            SourceVerificationCard.Visibility = Visibility.Collapsed;
            return;
        }

        var senderSelected = RoleTabView.SelectedItem == ShareDesktopTab;
        var receiveSelected = RoleTabView.SelectedItem == WifiTab;
        // Receiver presence is advertised only while the Wi-Fi tab is selected and a QR code has
        // been generated. Every other case stops it.
        if (receiveSelected && QuickPairQRCode.Source != null)
        {
            StartReceiverPresence();
        }
        else
        {
            StopReceiverPresence();
        }
        // The production receiver without USB setup uses its own subtitle key. Otherwise the
        // subtitle follows the tab: share, receive, or the USB description for every remaining
        // tab.
        if (IsProductionReceiver && receiveSelected && !_allowPrimaryUsbSetup)
        {
            SubtitleText.Text = Studio.StudioText.Key("s_3625b8221f");
        }
        else
        {
            SubtitleText.Text = L10n.L(senderSelected
                ? "pririlia_link/role_share_desc"
                : receiveSelected ? "pririlia_link/role_receive_desc" : "pririlia_link/role_android_usb_desc");
        }
        if (senderSelected)
        {
            var snapshot = _desktopSender.Snapshot;
            // The status card appears for the sender only while it is preparing or sharing. Idle
            // and failed states hide it.
            var showStatus = snapshot.State is WindowsDesktopSenderState.Preparing
                or WindowsDesktopSenderState.Sharing;
            LinkStatusCard.Visibility = showStatus ? Visibility.Visible : Visibility.Collapsed;
            StatusProgress.IsActive = snapshot.State == WindowsDesktopSenderState.Preparing;
            // Sharing shows a check mark with the shared size. Preparing shows an ellipsis, a
            // spinning progress indicator and the preparing text.
            StatusGlyph.Text = snapshot.State == WindowsDesktopSenderState.Sharing ? "✓" : "…";
            StatusText.Text = snapshot.State == WindowsDesktopSenderState.Sharing
                ? $"{L10n.L("pririlia_link/desktop_share_title")} · {snapshot.Width}×{snapshot.Height}"
                : L10n.L("pririlia_link/desktop_preparing");
            SourceVerificationCard.Visibility = Visibility.Collapsed;
        }
        else
        {
            var status = DestinationStatus;
            // The session counts as busy only when its transport matches the selected tab:
            // PririliaLink for Wi-Fi, Usb for every other non-share tab.
            var receiverBusy = receiveSelected
                ? status.Transport == AndroidPhoneSourceTransport.PririliaLink
                : status.Transport == AndroidPhoneSourceTransport.Usb;
            UpdateReceiverStatusPresentation(status);
            if (IsProductionReceiver)
            {
                SourceVerificationCard.Visibility = Visibility.Collapsed;
            }
            else
            {
                UpdateSourceVerification();
            }
            var productionWifiConnected = receiveSelected && CurrentConnectionMetrics.Connected;
            // The card shows when Wi-Fi metrics report a connection, or when the session matching
            // this tab is not stopped. The exception is the Wi-Fi tab while quick pair is
            // connected. For example, Wi-Fi tab, PririliaLink streaming, quick pair connected and
            // metrics not connected: the card is hidden.
            LinkStatusCard.Visibility = productionWifiConnected || (receiverBusy &&
                status.State != AndroidPhoneSourceState.Stopped &&
                !(receiveSelected && _quickPairConnected))
                    ? Visibility.Visible : Visibility.Collapsed;
            // The spinner runs only for the transport that matches this tab and only while
            // effectively busy.
            StatusProgress.IsActive = receiverBusy && IsEffectiveBusy;
        }
        // The status is read again after the branch above, and the stop button reflects whichever
        // transport is active, whatever tab is shown.
        var statusSnapshot = DestinationStatus;
        StopButton.Visibility = !IsProductionReceiver && statusSnapshot.State != AndroidPhoneSourceState.Stopped
            ? Visibility.Visible : Visibility.Collapsed;
        // The label joins the stop text with the role name: USB for a USB session, the receive
        // role for any other transport.
        StopButton.Content = $"{L10n.L("android_source/stop")} · {L10n.L(
            statusSnapshot.Transport == AndroidPhoneSourceTransport.Usb
                ? "pririlia_link/role_android_usb"
                : "pririlia_link/role_receive")}";
        ApplyConnectionMetrics(CurrentConnectionMetrics);
    }

    private void UpdateConnectionGuides()
    {
        // A share that is running with no receivers yet is in the Action phase. It becomes
        // Connected from the first receiver on, and Failed maps to Interrupted.
        var shareRoute = _desktopSender.Snapshot.State switch
        {
            WindowsDesktopSenderState.Preparing => LinkGuidePhase.Waiting,
            WindowsDesktopSenderState.Sharing => _desktopSender.Snapshot.ReceiverCount > 0
                ? LinkGuidePhase.Connected
                : LinkGuidePhase.Action,
            WindowsDesktopSenderState.Failed => LinkGuidePhase.Interrupted,
            _ => LinkGuidePhase.Prepare
        };
        ShareFlowGuide.SetState(LinkGuideRoute.Share, shareRoute);

        var receiverStatus = DestinationStatus;
        // Only a PririliaLink session drives the receive guide. Otherwise the guide only reflects
        // whether a QR code has been generated.
        var receiveRoute = receiverStatus.Transport == AndroidPhoneSourceTransport.PririliaLink
            ? receiverStatus.State switch
            {
                AndroidPhoneSourceState.Streaming => LinkGuidePhase.Connected,
                AndroidPhoneSourceState.Connecting or AndroidPhoneSourceState.WaitingForVideo => LinkGuidePhase.Waiting,
                AndroidPhoneSourceState.Error => LinkGuidePhase.Interrupted,
                _ => QuickPairQRCode.Source == null ? LinkGuidePhase.Prepare : LinkGuidePhase.Action
            }
            : QuickPairQRCode.Source == null ? LinkGuidePhase.Prepare : LinkGuidePhase.Action;
        ReceiveFlowGuide.SetState(LinkGuideRoute.Receive, receiveRoute);

        // Idle and stopped PririliaLink states, and every other transport, leave the manual guide
        // at Prepare.
        var manualWorking = receiverStatus.Transport == AndroidPhoneSourceTransport.PririliaLink &&
            (receiverStatus.State == AndroidPhoneSourceState.Connecting ||
                receiverStatus.State is AndroidPhoneSourceState.WaitingForVideo
                or AndroidPhoneSourceState.Streaming or AndroidPhoneSourceState.Error);
        // The manual guide mirrors the receive guide only while a PririliaLink session is
        // connecting, waiting, streaming or in error.
        var manualRoute = manualWorking ? receiveRoute : LinkGuidePhase.Prepare;
        ManualFlowGuide.SetState(LinkGuideRoute.Manual, manualRoute);
    }
    private void ReportSelectedRole(string action)
    {
        if (_focusedCaptureCard)
        {
            return; // Preview entries must not enable receiver discovery or reporting.
        }
        // Only the share and Wi-Fi tabs map to a route. Any other tab sends nothing.
        var route = RoleTabView.SelectedItem == ShareDesktopTab ? "sender"
            : RoleTabView.SelectedItem == WifiTab ? "receiver" : null;
        if (route != null)
        {
            // The report is started without awaiting it.
            TelemetryService.ReportPririliaLinkEventAsync(action, route);
        }
    }

    private void LoadDesktopDisplays()
    {
        // The list is rebuilt from scratch on each call, so repeated loads do not duplicate
        // entries.
        ShareDesktopDisplayComboBox.Items.Clear();
        var displays = DesktopDisplayEnumerator.GetDisplays();
        for (var index = 0; index < displays.Count; index++)
        {
            var display = displays[index];
            var name = display.IsPrimary ? L10n.L("pririlia_link/desktop_main_display")
                : $"{L10n.L("pririlia_link/desktop_display")} {index + 1}";
            ShareDesktopDisplayComboBox.Items.Add(new DesktopDisplayOption(
                display,
                $"{name} · {display.Width}×{display.Height}"));
        }
        // With no displays, the combo keeps no selection.
        if (ShareDesktopDisplayComboBox.Items.Count > 0)
        {
            ShareDesktopDisplayComboBox.SelectedIndex = 0;
        }
    }

    private async void OnShareDesktopStopClick(object sender, RoutedEventArgs e)
    {
        // Confirmation comes before the lock is taken. The stop itself then runs under
        // _sessionSwitchLock, so it cannot interleave with another session switch.
        if (!await ConfirmSessionInterruptionAsync())
        {
            return;
        }
        await _sessionSwitchLock.WaitAsync();
        try
        {
            await TryStopDesktopSenderAsync("explicit stop");
        }
        finally
        {
            // The lock is released even if the stop throws.
            _sessionSwitchLock.Release();
        }
    }

    /// <summary>
    /// Failures are logged with the caller's context and reported as false instead of thrown, so
    /// each caller decides whether to continue.
    /// </summary>
    private async Task<bool> TryStopDesktopSenderAsync(string context)
    {
        try
        {
            await _desktopSender.StopAsync();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("PririliaLinkDesktopSender", ex, $"UI stop failed ({context})");
            return false;
        }
    }

    private void OnShareDesktopProClick(object sender, RoutedEventArgs e)
    {
        // Reuse the current admission model instead of creating another Pro surface.
        App.MainWindow?.ViewModel.RequirePro(
            "pro/multi_receiver/locked",
            ShowMembershipGateNotice);
    }

    private void ShowMembershipGateNotice(MembershipGateNotice notice)
    {
        if (_isClosed)
        {
            return;
        }
        // The notice is kept so the InfoBar action can open the plan page for it later.
        _membershipGateNotice = notice;
        MembershipGateInfoBar.Message = notice.Message;
        MembershipGateInfoBarAction.Content = notice.ActionText ?? "";
        // The action button is attached only when the notice names a tier to learn about.
        MembershipGateInfoBar.ActionButton = notice.LearnTier.HasValue
            ? MembershipGateInfoBarAction : null;
        MembershipGateInfoBar.IsOpen = true;
        // Reveal the complete in-dialog prompt without popping another window
        // or navigating the page behind this dialog.
        MembershipGateInfoBar.StartBringIntoView(new BringIntoViewOptions
        {
            AnimationDesired = false
        });
        // One timer is created lazily and reused. Removing the handler before adding it keeps
        // exactly one subscription, and restarting gives each new notice a full 6 seconds.
        _membershipGateTimer ??= new DispatcherTimer();
        _membershipGateTimer.Stop();
        _membershipGateTimer.Interval = TimeSpan.FromSeconds(6);
        _membershipGateTimer.Tick -= OnMembershipGateTimerTick;
        _membershipGateTimer.Tick += OnMembershipGateTimerTick;
        _membershipGateTimer.Start();
    }

    private void OnMembershipGateTimerTick(object? sender, object e)
    {
        // The timer acts once: it stops on its first tick and closes the InfoBar unless the dialog
        // has closed.
        _membershipGateTimer?.Stop();
        if (!_isClosed)
        {
            MembershipGateInfoBar.IsOpen = false;
        }
    }

    private void OnMembershipGateActionClick(object sender, RoutedEventArgs e)
    {
        // The stored notice is cleared and the timer stopped, whatever the outcome. A null tier,
        // including when there is no main window, leaves the dialog open.
        var tier = App.MainWindow?.ViewModel.OpenPlanPageFromGate(_membershipGateNotice);
        _membershipGateNotice = null;
        _membershipGateTimer?.Stop();
        if (tier == null)
        {
            return;
        }
        // Close the dialog before entering the purchase page.
        Hide();
        App.MainWindow?.RequestDesktopNavigation(
            DesktopNavigationDestination.Pro,
            planFocus: tier);
    }

    private void OnDesktopReceiverLimitReached() =>
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!_isClosed)
            {
                ShareDesktopErrorText.Text =
                    L10n.L("pririlia_link/receiver_limit_reached");
            }
        });

    private async void OnCaptureCardMainPreviewClick(object sender, RoutedEventArgs e)
    {
        // While recording is active, the switch is refused and reported as an error status with no
        // transport. Nothing is stopped.
        if (!AndroidPhoneSourceService.CanSwitchSession(
            _isRecording() || _captureService.IsPhoneSourceRecordingActive))
        {
            ApplyStatus(new AndroidPhoneSourceStatus(
                AndroidPhoneSourceState.Error,
                null,
                L10n.L("error/cannot_switch_recording"),
                AndroidPhoneSourceTransport.None,
                AndroidPhoneAudioState.Unknown,
                false));
            return;
        }
        await _sessionSwitchLock.WaitAsync();
        try
        {
            var senderActive = _desktopSender.Snapshot.State is
                WindowsDesktopSenderState.Preparing or WindowsDesktopSenderState.Sharing;
            // Confirmation is asked only when a receiver session or a desktop share would actually
            // be interrupted.
            if ((_service.IsRunning || senderActive) && !await ConfirmSessionInterruptionAsync())
            {
                return;
            }
            // A separate nearby-device pair/service must not survive behind the
            // restored primary capture. Cancel its wait and stop the service.
            var previous = _sessionTask;
            // The session task is cancelled before anything is stopped, so its wait ends instead
            // of racing the stops.
            _sessionTaskCts?.Cancel();
            // If the sender fails to stop, the dialog stays open. The session task has already
            // been cancelled by then.
            if (senderActive
                && !await TryStopDesktopSenderAsync("return to capture card"))
            {
                return;
            }
            await _service.StopAsync();
            if (previous != null)
            {
                // The earlier session task is awaited so it finishes before the dialog hides. Its
                // cancellation or failure is swallowed here.
                try { await previous; }
                catch { /* owned by the dialog's explicit cancellation result */ }
            }
            Hide();
        }
        catch (NativeRestartRequiredException ex)
        {
            HandleLifecycleRestartRequired(ex);
        }
        finally
        {
            _sessionSwitchLock.Release();
        }
    }

    private void OnDesktopSenderChanged(object? sender, WindowsDesktopSenderSnapshot snapshot)
    {
        // Snapshots raised on the UI thread are applied at once. Snapshots from other threads are
        // queued to the dispatcher.
        if (DispatcherQueue.HasThreadAccess)
        {
            ApplyDesktopSenderSnapshot(snapshot);
        }
        else
        {
            DispatcherQueue.TryEnqueue(() => ApplyDesktopSenderSnapshot(snapshot));
        }
    }
}

/*
 * Handles teardown, responsive layout and role-dependent presentation for a dialog that shares the
 * desktop, receives a phone stream over PririliaLink or USB, or returns to the capture card.
 * Dispose detaches the dialog's handlers from the owner root, services and desktop sender, stops
 * its timers and bumps generation counters. Tab selection feeds UpdateRolePresentation, which
 * rebuilds the flow guides, subtitle, status card and stop button from the desktop sender snapshot
 * and DestinationStatus. Actions that end a session ask for confirmation and serialize on
 * _sessionSwitchLock. Callbacks that can arrive off the UI thread are queued onto a dispatcher
 * before touching controls.
 */
using System;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Services.AndroidPhone;
using SelvoNor.Rendering;
using SelvoNor.Studio;
using Windows.System;
using Microsoft.UI.Xaml.Media;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
{
    /// <summary>
    /// Runs its teardown once; the _isClosed guard turns later calls into no-ops, and several
    /// handlers below check the same flag before touching UI.
    /// </summary>
    public void Dispose()
    {
        if (_isClosed)
        {
            return;
        }

        // Set first so that callbacks already queued on the dispatcher, such as the receiver-limit
        // message or the membership timer tick, see the dialog as closed.
        _isClosed = true;
        // Incremented atomically, so any code comparing against the earlier credential-load
        // generation sees a different value.
        Interlocked.Increment(ref _credentialLoadGeneration);
        _ownerRoot.Changed -= OnOwnerRootChanged;
        // The quick-pair refresh generation is bumped the same way, but with a plain increment.
        _quickPairRefreshGeneration++;
        _verificationTimer.Stop();
        _usbRefreshTimer.Stop();
        _quickPairRefreshTimer.Stop();
        _service.StatusChanged -= OnStatusChanged;
        _captureService.PhoneAIControl.Changed -= OnPhoneControlChanged;
        // In production-receiver mode the connection-metrics handler is not detached.
        if (!IsProductionReceiver)
        {
            _service.ConnectionMetricsChanged -= OnConnectionMetricsChanged;
        }

        _service.PririliaLinkDevicesChanged -= OnPririliaLinkDevicesChanged;
        _pairingCredentialStore.EndpointRemembered -= OnPairingEndpointRemembered;
        // PrepareRequest is a delegate property rather than an event, so it is cleared by
        // assigning null instead of with -=.
        _quickPair.PrepareRequest = null;
        _quickPair.Failed -= OnQuickPairFailed;
        _desktopSender.Changed -= OnDesktopSenderChanged;
        _desktopSender.ReceiverLimitReached -= OnDesktopReceiverLimitReached;
        // A positive quick-pair destination generation counts as the desktop sender being active;
        // Volatile.Read returns the latest value even if it was written on another thread.
        var desktopSenderActive = Volatile.Read(ref _activeQuickPairDestinationGeneration) > 0;
        // The service decides from the running state and that flag whether closing the dialog ends
        // the session; when it says no, _sessionTaskCts is left uncancelled and the session
        // outlives the dialog.
        if (AndroidPhoneSourceService.ShouldCancelSessionWhenDialogCloses(_service.IsRunning, desktopSenderActive))
        {
            _sessionTaskCts?.Cancel();
        }

        _quickPair.Dispose();
        // Completes a pending session-switch confirmation with false, so an awaiting caller
        // resumes as if the user cancelled; TrySetResult does nothing if it already completed.
        _sessionSwitchConfirmation?.TrySetResult(false);
    }

    /// <summary>
    /// Any change to the owner's XamlRoot, such as a resize, recomputes the dialog bounds.
    /// </summary>
    private void OnOwnerRootChanged(XamlRoot sender, XamlRootChangedEventArgs args) => UpdateDialogPresentationBounds();

    private void OnPhoneControlChanged(object? sender, EventArgs args)
    {
        // The update is queued on the dialog dispatcher rather than run inline, so the control
        // reads and glyph writes happen on the UI thread.
        _dialogDispatcher.TryEnqueue(UpdatePhoneControlEntry);
    }

    private void UpdatePhoneControlEntry()
    {
        if (IsProductionReceiver) return;
        var control = _captureService.PhoneAIControl;
        // Manual selection depends only on the owner; AI selection also needs Enabled, so an AI
        // owner with Enabled false marks neither entry as selected.
        var manual = control.ControlOwner == PhoneControlOwner.Manual;
        var ai = control.ControlOwner == PhoneControlOwner.AI && control.Enabled;
        PhoneManualEntryIcon.Glyph = manual ? "\uE73E" : "\uE711";
        PhoneAIEntryIcon.Glyph = ai ? "\uE73E" : "\uE711";
        // Manual text: selected when manual owns control; otherwise ready if the device is
        // prepared, else a prompt to prepare first.
        PhoneManualEntryStatusText.Text = manual
            ? L10n.L("phone_ai_control/manual_selected")
            : control.DevicePrepared ? L10n.L("phone_ai_control/manual_ready") : L10n.L("phone_ai_control/prepare_first");
        // AI text: enabled when AI owns control and is enabled; ready when enabled under another
        // owner; otherwise disabled.
        PhoneAIEntryStatusText.Text = ai
            ? L10n.L("phone_ai_control/enabled")
            : control.Enabled ? L10n.L("phone_ai_control/ai_ready") : L10n.L("phone_ai_control/disabled");
    }

    private void UpdateDialogPresentationBounds()
    {
        // The layout comes from the owner root's current size together with the fixed values 760
        // and 680.
        var layout = DesktopDialogLayout.ForViewport(_ownerRoot.Size.Width, _ownerRoot.Size.Height, 760, 680);
        // 设备列表、二维码和多接收端列表都可能变长；内容区自己滚动，输入/确认/诊断操作常驻标签之下。
        LinkContentScrollViewer.Width = double.NaN;
        // Width stays auto (NaN) while width and height are capped at the layout's content area,
        // so the viewer sizes to its content without exceeding it.
        LinkContentScrollViewer.MaxHeight = layout.ContentHeight;
        LinkContentScrollViewer.MaxWidth = layout.ContentWidth;
        LinkSurfaceRoot.MaxWidth = layout.ContentWidth;
        LinkSurfaceRoot.Width = double.NaN;
        DialogSizer.Apply(this, layout);
        // Before the first layout pass ActualWidth is 0, so the full content width is used;
        // afterwards the smaller of the two wins. Example: content 700 and actual 480 give 480,
        // which stacks the share settings (under 520) but keeps quick pair side by side (not under
        // 440).
        UpdateQuickPairLayout(LinkContentScrollViewer.ActualWidth > 0
            ? Math.Min(layout.ContentWidth, LinkContentScrollViewer.ActualWidth) : layout.ContentWidth);
        UpdateShareDesktopLayout(LinkContentScrollViewer.ActualWidth > 0
            ? Math.Min(layout.ContentWidth, LinkContentScrollViewer.ActualWidth) : layout.ContentWidth);
    }

    private void UpdateShareDesktopLayout(double availableWidth)
    {
        // Non-finite widths count as stacked here; when side by side, row 1 is collapsed to zero
        // height.
        var stacked = !double.IsFinite(availableWidth) || availableWidth < 520d;
        ShareDesktopSettingsGrid.RowDefinitions[1].Height = stacked ? GridLength.Auto : new GridLength(0);
        // Stacked: the quality box drops to row 0, column 0 of the second row spanning both
        // columns; otherwise it sits in row 0, column 1 next to the display box.
        Grid.SetRow(ShareDesktopQualityComboBox, stacked ? 1 : 0);
        Grid.SetColumn(ShareDesktopQualityComboBox, stacked ? 0 : 1);
        Grid.SetColumnSpan(ShareDesktopQualityComboBox, stacked ? 2 : 1);
    }

    private void UpdateQuickPairLayout(double availableWidth)
    {
        // Unlike the share layout, a non-finite width is treated as wide and is never stacked;
        // only finite widths under 440 stack.
        var stacked = double.IsFinite(availableWidth) && availableWidth < 440d;
        QuickPairLayout.ColumnSpacing = stacked ? 0 : 16;
        QuickPairLayout.RowSpacing = stacked ? 12 : 0;
        // Stacked: column 0 takes all star width, column 1 shrinks to zero and the copy column
        // moves to row 1; the QR column stays at row 0, column 0 in both modes.
        QuickPairLayout.ColumnDefinitions[0].Width = stacked ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
        QuickPairLayout.ColumnDefinitions[1].Width = stacked ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
        Grid.SetRow(QuickPairQrColumn, 0);
        Grid.SetColumn(QuickPairQrColumn, 0);
        Grid.SetRow(QuickPairCopyColumn, stacked ? 1 : 0);
        Grid.SetColumn(QuickPairCopyColumn, stacked ? 0 : 1);
        // 空间足够时左侧为考试机扫码、右侧为本机复制码；只有右栏窄于 440px 才自然换行。
        QuickPairTitleText.HorizontalAlignment = stacked ? HorizontalAlignment.Center : HorizontalAlignment.Left;
        // When stacked, texts and the refresh button centre under the QR code; otherwise they
        // align left, with the button on the right.
        QuickPairHintText.TextAlignment = stacked ? TextAlignment.Center : TextAlignment.Left;
        QuickPairErrorText.TextAlignment = stacked ? TextAlignment.Center : TextAlignment.Left;
        QuickPairRefreshButton.HorizontalAlignment = stacked ? HorizontalAlignment.Center : HorizontalAlignment.Right;
    }

    /// <summary>
    /// Automation names are copied from the visible header or content text; a null header or
    /// content yields an empty name.
    /// </summary>
    private void ConfigureAutomationNames()
    {
        // “接收/接收 USB”只用标签区分，自动化树也保留同一语义，避免屏幕与名称不一致。
        foreach (var tab in new[] { ShareDesktopTab, WifiTab, UsbTab, QuickPairTab, ManualTab })
        {
            AutomationProperties.SetName(tab, tab.Header?.ToString() ?? "");
        }

        foreach (var button in new[] { ShareDesktopStartButton, ShareDesktopStopButton, ShareDesktopHelpButton, UsbConnectButton, RefreshButton, LinkConnectButton,
            QuickPairRefreshButton, WirelessPairButton, StopButton, ConfirmSessionSwitchButton, CancelSessionSwitchButton })
        {
            AutomationProperties.SetName(button, (button.Content?.ToString()) ?? "");
        }

        foreach (var comboBox in new[] { ShareDesktopDisplayComboBox, ShareDesktopQualityComboBox, UsbDeviceComboBox, UsbQualityComboBox, RecentEndpointsComboBox })
        {
            AutomationProperties.SetName(comboBox, (comboBox.Header?.ToString()) ?? "");
        }

        AutomationProperties.SetName(HostTextBox, (HostTextBox.Header?.ToString()) ?? "");
        AutomationProperties.SetName(PortNumberBox, (PortNumberBox.Header?.ToString()) ?? "");
        AutomationProperties.SetName(PairingCodeTextBox, (PairingCodeTextBox.Header?.ToString()) ?? "");
    }

    private void OnRoleTabSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes are ignored until the presentation is ready.
        if (!_presentationReady)
        {
            return;
        }
        // In production-receiver mode the USB tab never shows as a role: with primary USB setup
        // allowed it raises PrimaryUsbSetupRequested and hides the dialog, otherwise selection is
        // pushed back to Wi-Fi, which re-enters this handler and runs the normal update.
        if (IsProductionReceiver && ReferenceEquals(RoleTabView.SelectedItem, UsbTab))
        {
            if (_allowPrimaryUsbSetup)
            {
                PrimaryUsbSetupRequested = true;
                Hide();
                return;
            }
            RoleTabView.SelectedItem = WifiTab;
            return;
        }
        UpdateRolePresentation();
        ReportSelectedRole("role_selected");
    }

    private void UpdateRolePresentation()
    {
        if (!_presentationReady) return;
        UpdateConnectionGuides();
        // Capture-card focus mode shows its own subtitle, hides both cards and skips the per-tab
        // logic below.
        if (_focusedCaptureCard)
        {
            SubtitleText.Text = L10n.L("pririlia_link/role_capture_card_desc");
            LinkStatusCard.Visibility = Visibility.Collapsed;
            SourceVerificationCard.Visibility = Visibility.Collapsed;
            return;
        }
        var sharing = ReferenceEquals(RoleTabView.SelectedItem, ShareDesktopTab);
        var wireless = ReferenceEquals(RoleTabView.SelectedItem, WifiTab);
        // A production receiver on the Wi-Fi tab without USB setup gets its own subtitle; any tab
        // other than share or Wi-Fi falls through to the USB description.
        if (IsProductionReceiver && wireless && !_allowPrimaryUsbSetup)
        {
            SubtitleText.Text = StudioText.Key("s_3625b8221f");
        }
        else
        {
            SubtitleText.Text = L10n.L(sharing ? "pririlia_link/role_share_desc"
                : wireless ? "pririlia_link/role_receive_desc"
                : "pririlia_link/role_android_usb_desc");
        }
        // The share branch shows the status card only while preparing or sharing; the text then
        // carries the capture size, e.g. "title · 1920×1080".
        if (sharing)
        {
            var snapshot = _desktopSender.Snapshot;
            var diagnostic = snapshot.State == WindowsDesktopSenderState.Preparing || snapshot.State == WindowsDesktopSenderState.Sharing;
            LinkStatusCard.Visibility = diagnostic ? Visibility.Visible : Visibility.Collapsed;
            StatusProgress.IsActive = snapshot.State == WindowsDesktopSenderState.Preparing;
            StatusGlyph.Text = snapshot.State == WindowsDesktopSenderState.Sharing ? "✓" : "…";
            StatusText.Text = snapshot.State == WindowsDesktopSenderState.Sharing
                ? $"{L10n.L("pririlia_link/desktop_share_title")} · {snapshot.Width}×{snapshot.Height}"
                : L10n.L("pririlia_link/desktop_preparing");
            SourceVerificationCard.Visibility = Visibility.Collapsed;
        }
        else
        {
            var status = DestinationStatus;
            UpdateReceiverStatusPresentation(status);
            if (!IsProductionReceiver)
            {
                UpdateSourceVerification();
            }
            else
            {
                SourceVerificationCard.Visibility = Visibility.Collapsed;
            }
            // On the Wi-Fi tab this checks for a PririliaLink session, on other tabs for a USB
            // session, so the card only reflects the transport that matches the tab.
            var usbSelected = wireless
                ? status.Transport == AndroidPhoneSourceTransport.PririliaLink
                : status.Transport == AndroidPhoneSourceTransport.Usb;
            // The card shows when the Wi-Fi tab has connected metrics, or when the tab's transport
            // has a non-stopped session, except on Wi-Fi once quick pair has connected.
            var receiverHasHealthyTransport = wireless && CurrentConnectionMetrics.Connected;
            var usbNeedsStatusGuidance = usbSelected && status.State != AndroidPhoneSourceState.Stopped && !(wireless && _quickPairConnected);
            LinkStatusCard.Visibility = receiverHasHealthyTransport || usbNeedsStatusGuidance ? Visibility.Visible : Visibility.Collapsed;
            // The spinner runs only for a session on the tab's own transport while busy.
            StatusProgress.IsActive = usbSelected && IsEffectiveBusy;
        }

        // Status is re-read for the stop button; it is hidden for production receivers or a
        // stopped session, and its label names the USB or receive role by transport.
        var snapshotForStop = DestinationStatus;
        StopButton.Visibility = IsProductionReceiver || snapshotForStop.State == AndroidPhoneSourceState.Stopped ? Visibility.Collapsed : Visibility.Visible;
        StopButton.Content = $"{L10n.L("android_source/stop")} · {L10n.L(snapshotForStop.Transport == AndroidPhoneSourceTransport.Usb ? "pririlia_link/role_android_usb" : "pririlia_link/role_receive")}";
        // Metrics are applied last, after the visibility decisions above.
        ApplyConnectionMetrics(CurrentConnectionMetrics);
    }

    private void UpdateConnectionGuides()
    {
        var sender = _desktopSender.Snapshot;
        // Sharing with no receivers yet still counts as Waiting; Failed maps to Interrupted and
        // any other state to Prepare.
        ShareFlowGuide.SetState(LinkGuideRoute.Share, sender.State switch
        {
            WindowsDesktopSenderState.Preparing => LinkGuidePhase.Waiting,
            WindowsDesktopSenderState.Sharing => sender.ReceiverCount > 0 ? LinkGuidePhase.Connected : LinkGuidePhase.Waiting,
            WindowsDesktopSenderState.Failed => LinkGuidePhase.Interrupted,
            _ => LinkGuidePhase.Prepare,
        });

        var status = DestinationStatus;
        // Outside an active PririliaLink session, the receive guide just reflects whether a QR
        // code is on screen yet.
        var receiveGuide = status.Transport == AndroidPhoneSourceTransport.PririliaLink
            ? status.State switch
            {
                AndroidPhoneSourceState.Streaming => LinkGuidePhase.Connected,
                AndroidPhoneSourceState.Connecting or AndroidPhoneSourceState.WaitingForVideo => LinkGuidePhase.Waiting,
                AndroidPhoneSourceState.Error => LinkGuidePhase.Interrupted,
                _ => QuickPairQRCode.Source is null ? LinkGuidePhase.Prepare : LinkGuidePhase.Waiting,
            }
            : QuickPairQRCode.Source is null ? LinkGuidePhase.Prepare : LinkGuidePhase.Waiting;
        ReceiveFlowGuide.SetState(LinkGuideRoute.Receive, receiveGuide);

        // The pattern binds tighter than &&, so this reads as PririliaLink transport and a state
        // of Connecting, WaitingForVideo, Streaming or Error.
        var active = status.Transport == AndroidPhoneSourceTransport.PririliaLink
            && status.State is AndroidPhoneSourceState.Connecting or AndroidPhoneSourceState.WaitingForVideo
                or AndroidPhoneSourceState.Streaming or AndroidPhoneSourceState.Error;
        // The manual guide follows the receive guide only while a PririliaLink session is
        // connecting, streaming or in error; otherwise it stays at Prepare.
        ManualFlowGuide.SetState(LinkGuideRoute.Manual, active ? receiveGuide : LinkGuidePhase.Prepare);
    }

    private void ReportSelectedRole(string action)
    {
        // Capture-card focus mode reports nothing.
        if (_focusedCaptureCard) return;
        var role = ReferenceEquals(RoleTabView.SelectedItem, ShareDesktopTab) ? "sender"
            : ReferenceEquals(RoleTabView.SelectedItem, WifiTab) ? "receiver" : null;
        // Only the share and Wi-Fi tabs map to a role; other tabs send no event. The telemetry
        // task is discarded, not awaited.
        if (role is not null) _ = TelemetryService.ReportPririliaLinkEventAsync(action, role);
    }

    private void LoadDesktopDisplays()
    {
        ShareDesktopDisplayComboBox.Items.Clear();
        var displays = DesktopDisplayEnumerator.GetDisplays();
        // The primary display gets the main label; others are numbered by 1-based position, so
        // index 2 shows as 3. With no displays nothing is selected.
        for (var index = 0; index < displays.Count; index++)
        {
            var display = displays[index];
            var label = display.IsPrimary ? L10n.L("pririlia_link/desktop_main_display") : $"{L10n.L("pririlia_link/desktop_display")} {index + 1}";
            ShareDesktopDisplayComboBox.Items.Add(new DesktopDisplayOption(display, $"{label} · {display.Width}×{display.Height}"));
        }
        if (ShareDesktopDisplayComboBox.Items.Count > 0)
        {
            ShareDesktopDisplayComboBox.SelectedIndex = 0;
        }
    }

    private async void OnShareDesktopStopClick(object sender, RoutedEventArgs e)
    {
        // Confirmation is asked before taking the lock, so an open prompt does not hold
        // _sessionSwitchLock.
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
            _sessionSwitchLock.Release();
        }
    }

    /// <summary>
    /// Failures are logged and turned into false instead of thrown, letting callers stop a
    /// multi-step switch part-way.
    /// </summary>
    private async Task<bool> TryStopDesktopSenderAsync(string context)
    {
        try
        {
            await _desktopSender.StopAsync();
            return true;
        }
        catch (Exception exception)
        {
            Logger.Error("PririliaLinkDesktopSender", exception, $"UI stop failed ({context})");
            return false;
        }
    }

    private void OnShareDesktopProClick(object sender, RoutedEventArgs e)
    {
        App.MainWindow?.ViewModel.RequirePro(
            "pro/multi_receiver/locked",
            ShowMembershipGateNotice);
    }

    /// <summary>
    /// Ignored once closed. The timer is created lazily and reused; the handler is removed before
    /// being added so repeated notices never stack subscriptions, and restarting gives six seconds
    /// from the latest notice.
    /// </summary>
    private void ShowMembershipGateNotice(MembershipGateNotice notice)
    {
        if (_isClosed) return;
        _membershipGateNotice = notice;
        MembershipGateInfoBar.Message = notice.Message;
        MembershipGateInfoBarAction.Content = notice.ActionText ?? "";
        // The action button is attached only when the notice names a tier to learn about.
        MembershipGateInfoBar.ActionButton = notice.LearnTier.HasValue ? MembershipGateInfoBarAction : null;
        MembershipGateInfoBar.IsOpen = true;
        MembershipGateInfoBar.StartBringIntoView(new BringIntoViewOptions { AnimationDesired = false });
        _membershipGateTimer ??= new Microsoft.UI.Xaml.DispatcherTimer();
        _membershipGateTimer.Stop();
        _membershipGateTimer.Interval = TimeSpan.FromSeconds(6);
        _membershipGateTimer.Tick -= OnMembershipGateTimerTick;
        _membershipGateTimer.Tick += OnMembershipGateTimerTick;
        _membershipGateTimer.Start();
    }

    private void OnMembershipGateTimerTick(object? sender, object e)
    {
        // Acts as a one-shot: the first tick stops the timer and closes the bar.
        _membershipGateTimer?.Stop();
        if (!_isClosed) MembershipGateInfoBar.IsOpen = false;
    }

    private void OnMembershipGateActionClick(object sender, RoutedEventArgs e)
    {
        // The notice is consumed and the timer stopped regardless; the dialog hides and navigates
        // only when a tier comes back.
        var tier = App.MainWindow?.ViewModel.OpenPlanPageFromGate(_membershipGateNotice);
        _membershipGateNotice = null;
        _membershipGateTimer?.Stop();
        if (!tier.HasValue) return;
        Hide();
        App.MainWindow?.RequestDesktopNavigation(CoreLogic.DesktopNavigationDestination.Pro, null, null, false, tier);
    }

    private void OnDesktopReceiverLimitReached()
    {
        // _isClosed is checked inside the queued callback because the dialog can close between
        // enqueue and execution.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (_isClosed) return;
            ShareDesktopErrorText.Text = L10n.L("pririlia_link/receiver_limit_reached");
        });
    }

    private async void OnCaptureCardMainPreviewClick(object sender, RoutedEventArgs e)
    {
        // During recording the switch is refused with an error status before the lock is taken.
        if (!AndroidPhoneSourceService.CanSwitchSession(_isRecording.Invoke() || _captureService.IsPhoneSourceRecordingActive))
        {
            ApplyStatus(new AndroidPhoneSourceStatus(
                AndroidPhoneSourceState.Error, null, L10n.L("error/cannot_switch_recording"),
                AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false, null));
            return;
        }

        await _sessionSwitchLock.WaitAsync();
        try
        {
            // Confirmation is asked only when a phone session or desktop share is actually active.
            var desktopSenderActive = _desktopSender.Snapshot.State is WindowsDesktopSenderState.Preparing or WindowsDesktopSenderState.Sharing;
            var sessionActive = _service.IsRunning || desktopSenderActive;
            if (sessionActive && !await ConfirmSessionInterruptionAsync())
            {
                return;
            }

            // The previous task is captured before cancelling so it can be awaited after the
            // service stops; its exceptions, including cancellation, are swallowed. A failed
            // sender stop aborts the switch and keeps the dialog open.
            var previousSession = _sessionTask;
            _sessionTaskCts?.Cancel();
            if (desktopSenderActive && !await TryStopDesktopSenderAsync("return to capture card"))
            {
                return;
            }

            await _service.StopAsync();
            if (previousSession is not null)
            {
                try { await previousSession; }
                catch { }
            }

            Hide();
        }
        catch (NativeRestartRequiredException exception)
        {
            // A native restart request raised during the stop sequence is handed to the lifecycle
            // handler; the lock is still released in finally.
            HandleLifecycleRestartRequired(exception);
        }
        finally
        {
            _sessionSwitchLock.Release();
        }
    }

    private void OnDesktopSenderChanged(object? sender, WindowsDesktopSenderSnapshot snapshot)
    {
        // Applied inline on the UI thread, otherwise queued onto it.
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

/*
 * Handles the main page's mode switching, feature-guide entry points, fullscreen (game mode)
 * layout and the single-view phone-control overlay. Mode changes go through the view model and
 * then refresh compiled bindings. A confirmation prompt guards studio mode switches against
 * overlapping dialogs. Pointer and key input on the preview is turned into phone touches or key
 * presses while a USB phone control is active. Otherwise the same input drives fullscreen cursor
 * hiding. Link metrics and the active phone control's Changed event are only subscribed while the
 * page is loaded, gated by _linkMetricsSubscribed. Per-session badge, warning and toast flags are
 * reset whenever the phone session key changes.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Input;
using Concentus;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using Microsoft.UI.Input;
using NAudio.CoreAudioApi;
using NAudio.Wasapi;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;

namespace SelvoNor.Views;

public sealed partial class MainPage
{
    private void OnDirectorProgramToolsClick(object sender, RoutedEventArgs e)
    {
        // Program tools need both director mode and an existing studio workspace; otherwise a
        // toast is shown instead.
        if (!ViewModel.IsDirectorMode || _studioWorkspace is null)
        {
            ViewModel.ShowToast(StudioText.Key("s_df0c55e211"));
            return;
        }

        // The clicked element anchors the tools when it is a FrameworkElement; otherwise the
        // toolbar button is used.
        _studioWorkspace.ShowProgramTools(sender as FrameworkElement ?? ToolbarDirectorProgramToolsButton);
    }

    private async void OnTopLevelFeatureEntryKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        if (e.Key != Windows.System.VirtualKey.F1)
        {
            return;
        }

        // F1 is only mapped for the director tab and the link button; any other sender gets no
        // guide and the key is left unhandled.
        V2GuideFeature? feature =
            ReferenceEquals(sender, DirectorModeTab) ? V2GuideFeature.director :
            ReferenceEquals(sender, ToolbarPririliaLinkButton) ? V2GuideFeature.link :
            null;
        if (feature is null)
        {
            return;
        }

        // Handled is set before the await because the routed event is processed once the handler
        // reaches its first await; setting it later would have no effect.
        e.Handled = true;
        await ShowTopLevelFeatureGuideAsync(feature.Value);
    }

    private async Task ShowTopLevelFeatureGuideAsync(V2GuideFeature feature)
    {
        // The guide is skipped rather than queued when the page is not loaded, has no XamlRoot, or
        // another dialog is already open.
        if (!IsLoaded || XamlRoot is null || DialogHelper.IsDialogOpen)
        {
            return;
        }

        // Progress is marked and saved before the dialog is shown, so the feature counts as opened
        // even if the user dismisses the guide at once.
        var progress = V2FeatureGuideDialog.LoadProgress();
        progress.MarkOpened(feature);
        V2FeatureGuideDialog.SaveProgress(progress);
        await V2FeatureGuideDialog.ShowAsync(XamlRoot, feature);
    }

    private void OnOpenLiveStudioClick(object sender, RoutedEventArgs e)
        => ViewModel.OpenLiveStudio();

    private async void OnSingleViewModeClick(object sender, RoutedEventArgs e)
    {
        // Leaving director mode first returns to the raw preview; in single view the click only
        // refreshes bindings.
        if (ViewModel.IsDirectorMode)
            await ReturnToRawPreviewAsync();
        Bindings.Update();
    }

    private void OnDirectorModeClick(object sender, RoutedEventArgs e)
    {
        // Clicking the already active director tab just re-syncs the tab bindings. Otherwise the
        // director controls are shown and the stored sidebar visibility is reapplied, because the
        // controls change the layout.
        if (ViewModel.IsDirectorMode) { Bindings.Update(); return; }
        ViewModel.ShowDirectorControls(); SetSidebarVisibility(_sidebarVisible);
    }


    internal async Task<bool> ConfirmStudioModeSwitchAsync(bool director)
    {
        // Returns false without showing anything while a prompt or a mode transition is pending,
        // or when no dialog can be hosted. Callers must treat false as "do not switch".
        if (_studioModePromptPending || _studioModeTransitionPending
            || !IsLoaded || XamlRoot is null || DialogHelper.IsDialogOpen)
        {
            return false;
        }

        // The pending flag blocks a second prompt during the await; the finally block clears it
        // even if showing the dialog throws.
        _studioModePromptPending = true;
        try
        {
            var primaryFeature = director ? DirectorModeLabel : SingleViewModeLabel;
            // For director the message names the signal through StudioWindow's display name; for
            // single view it names the current source device.
            var currentSignal = director
                ? StudioWindow.DirectorModeSwitchDisplayName(ViewModel)
                : ViewModel.CurrentSourceDeviceName;
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = L10n.L("workspace/mode_switch/title"),
                Content = new TextBlock
                {
                    Text = L10n.L(director
                        ? "workspace/mode_switch/to_director"
                        : "workspace/mode_switch/to_single", currentSignal),
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 420
                },
                PrimaryButtonText = L10n.L("workspace/mode_switch/confirm", primaryFeature),
                CloseButtonText = L10n.L("common/cancel"),
                DefaultButton = ContentDialogButton.Primary
            };
            // Only the primary button confirms; Close, Escape or any other result returns false.
            return await DialogHelper.ShowAsync(dialog) == ContentDialogResult.Primary;
        }
        finally
        {
            _studioModePromptPending = false;
        }
    }

    private void OnPreviewModeKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Home/Left select single view and End/Right select director, like a two-item tab strip.
        // The click handlers are called directly, and the single-view one is async void, so focus
        // moves before any return to the raw preview finishes.
        if (e.Key is Windows.System.VirtualKey.Home or Windows.System.VirtualKey.Left)
        {
            OnSingleViewModeClick(sender, new RoutedEventArgs());
            SingleViewModeTab.Focus(FocusState.Keyboard); e.Handled = true;
        }
        else if (e.Key is Windows.System.VirtualKey.End or Windows.System.VirtualKey.Right)
        {
            OnDirectorModeClick(sender, new RoutedEventArgs());
            DirectorModeTab.Focus(FocusState.Keyboard); e.Handled = true;
        }
    }


    private async void OnStopStudioLiveClick(object sender, RoutedEventArgs e)
        => await ViewModel.StopStudioLiveAsync();

    private async void OnStopStudioCameraClick(object sender, RoutedEventArgs e)
        => await ViewModel.StopStudioCameraAsync();

    private void OnOpenLutStudioClick(object sender, RoutedEventArgs e)
    {
        // The quick light studio is anchored to the clicked button; other senders are ignored.
        if (sender is Button button)
            HudOverlay.ShowLightStudioQuick(button);
    }

    internal async Task OpenV2GuideFeatureAsync(V2GuideFeature feature)
    {
        // Does nothing when the page cannot host UI; unlike the F1 path it does not check for an
        // open dialog.
        if (!IsLoaded || XamlRoot is null)
        {
            return;
        }

        switch (feature)
        {
            case V2GuideFeature.link:
                await ShowLinkHubAsync();
                break;
            case V2GuideFeature.lightStudio:
                // Light studio is single-view only, so in director mode it is refused with a toast
                // and nothing is marked as seen.
                if (ViewModel.IsDirectorMode)
                {
                    ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
                    break;
                }
                ViewModel.MarkLightStudioSeen();
                V21HubCoordinator.SelectTab(2, false);
                SettingsSidebar.OpenLutStudio();
                break;
            case V2GuideFeature.membership:
                // Both membership cases run the same flow; webPurchase only adds openWebsite so
                // the flow goes to the website.
                await ProMembershipDialog.ShowFlowAsync(
                    XamlRoot,
                    ViewModel);
                break;
            case V2GuideFeature.webPurchase:
                await ProMembershipDialog.ShowFlowAsync(
                    XamlRoot,
                    ViewModel,
                    openWebsite: true);
                break;
            case V2GuideFeature.previewWindows:
            case V2GuideFeature.deviceSetup:
                // These two features share the device/system settings entry and force the sidebar
                // open first so the settings panel is visible.
                EnsureSidebarVisible();
                V21HubCoordinator.SelectTab(2, false);
                SettingsSidebar.OpenDeviceSystem();
                break;
            default:
                // Any feature not handled here is delegated to StudioWindow, then bindings are
                // refreshed because that call may change view-model state.
                StudioWindow.OpenGuideFeature(ViewModel, feature);
                Bindings.Update();
                break;
        }
    }

    private void OnFitFillClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel.IsDirectorMode)
        {
            ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
            return;
        }

        // Toggles between scale modes 0 and 1: 0 becomes 1, and 1 or any other value becomes 0.
        ViewModel.PreviewScaleMode = ViewModel.PreviewScaleMode == 0 ? 1 : 0;
        Bindings.Update();
    }


    private void UpdateGameModeLayout()
    {
        // The HUD and studio presentation are switched before the window itself, so they match the
        // new mode whether or not the presenter change succeeds.
        HudOverlay.SetFullscreenMode(ViewModel.IsGameMode);
        SyncStudioFullscreenPresentation();
        if (ViewModel.IsGameMode)
        {
            // The banner visibility is saved only once on entering, so repeated calls while in
            // game mode do not overwrite the saved value with Collapsed.
            if (_fullscreenBannersVisibility is null)
                _fullscreenBannersVisibility = BannersStack.Visibility;
            BannersStack.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        }
        else if (_fullscreenBannersVisibility is { } bannersVisibility)
        {
            // On exit the saved visibility is restored, except in compact preview mode where
            // banners stay collapsed. The saved value is then cleared for the next entry.
            BannersStack.Visibility = _isCompactPreviewMode
                ? Microsoft.UI.Xaml.Visibility.Collapsed : bannersVisibility;
            _fullscreenBannersVisibility = null;
        }
        try
        {
            if (App.MainWindow is MainWindow mainWindow)
            {
                if (ViewModel.IsGameMode) mainWindow.EnterFullScreen();
                else mainWindow.ExitFullScreen();
            }
        }
        catch (Exception ex) { Logger.Error("MainPage", ex, "Toggle fullscreen presenter failed"); }
        if (ViewModel.IsGameMode)
        {
            // Fullscreen hides the sidebar column and starts the cursor auto-hide; leaving
            // restores the configured width.
            SidebarColumn.Width = new GridLength(0);
            RestartFullscreenCursorHideTimer();
        }
        else
        {
            ApplySidebarWidth();
            // The timer reference is cleared before it is stopped, then the cursor is made visible
            // so it cannot stay hidden outside fullscreen.
            var cursorHideTimer = _cursorHideTimer;
            _cursorHideTimer = null;
            cursorHideTimer?.Stop();
            ShowCursorIfHidden();
        }
    }

    private void OnPreviewPointerMoved(object sender, PointerRoutedEventArgs e)
    {
        // While USB phone control is active in single view and the device is not prepared, moves
        // become touch moves, but only while the pointer is in contact. The early return keeps
        // fullscreen cursor logic out of phone control.
        if (!ViewModel.IsDirectorMode && HasUsbPhoneControl && !ActiveSingleViewPhoneControl.DevicePrepared)
        {
            var point = e.GetCurrentPoint(PreviewStage);
            EnsurePhoneControlCursor(point.IsInContact);
            if (point.IsInContact)
                SendPhonePreviewTouch(2, point);
            return;
        }

        // Outside game mode plain pointer moves need no handling.
        if (!ViewModel.IsGameMode)
            return;
        // Any movement in fullscreen shows the cursor, wakes the HUD and restarts the hide
        // countdown.
        ShowCursorIfHidden();
        HudOverlay.NotifyFullscreenPointerActivity();
        RestartFullscreenCursorHideTimer();
    }

    private void OnPreviewPointerEntered(object sender, PointerRoutedEventArgs e)
    {
        // This flag lets UpdatePhoneSourcePresentation set the hand cursor when control becomes
        // active while the pointer is already over the preview.
        _isPointerOverPreview = true;
        if (!ViewModel.IsDirectorMode && HasManualPhonePreviewControl)
            EnsurePhoneControlCursor();
    }

    private void EnsurePhoneControlCursor(bool pressed = false)
    {
        // Both cursors are created lazily once and then reused, so the reference checks elsewhere
        // can tell them from other cursors. Hand is used while hovering and SizeAll while pressed.
        ShowCursorIfHidden();
        _phoneControlCursor ??= InputSystemCursor.Create(InputSystemCursorShape.Hand);
        _phoneControlPressedCursor ??= InputSystemCursor.Create(InputSystemCursorShape.SizeAll);
        ProtectedCursor = pressed ? _phoneControlPressedCursor : _phoneControlCursor;
    }

    private void OnPreviewPointerExited(object sender, PointerRoutedEventArgs e)
    {
        _isPointerOverPreview = false;
        // Only the phone-control cursors are cleared on exit; any other cursor set on the page is
        // left as is.
        if (ReferenceEquals(ProtectedCursor, _phoneControlCursor)
            || ReferenceEquals(ProtectedCursor, _phoneControlPressedCursor))
            ProtectedCursor = null;
    }

    private void OnPhoneControlChromePointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Marking the press handled stops it from bubbling to ancestor handlers, so a press on the
        // control chrome is not taken as preview input.
        e.Handled = true;
    }

    private async void OnPhoneControlKeyClick(object sender, RoutedEventArgs e)
    {
        // The key code comes from the button's Tag; a missing or non-numeric Tag makes the click a
        // no-op.
        if (HasUsbPhoneControl && sender is Button { Tag: string value } &&
            uint.TryParse(value, out var keyCode))
        {
            // While the AI owns the phone, manual keys are refused with a toast and nothing is
            // sent.
            if (ActiveSingleViewPhoneControl.ControlOwner == PhoneControlOwner.AI)
            {
                ViewModel.ShowToast(L10n.L("phone_ai_control/control_mode_ai"));
                return;
            }

            try
            {
                // The same key code is sent twice in order, first with 0 and then with 1. The
                // second is skipped if the first throws.
                await ViewModel.CaptureService.PhoneSourceService.SendKeyAsync(
                    0,
                    keyCode);
                await ViewModel.CaptureService.PhoneSourceService.SendKeyAsync(
                    1,
                    keyCode);
            }
            catch (Exception ex)
            {
                // Failures are shown as a toast and logged with the key code rather than
                // propagated out of the async void handler.
                ViewModel.ShowToast(L10n.L("android_source/control_failed"));
                Logger.Error("AndroidPhoneSource", ex, $"Floating control key failed keyCode={keyCode}");
            }
        }
    }

    private void OnOpenPhoneSourcePickerClick(object sender, RoutedEventArgs e)
    {
        // The picker is single-view only and needs an element to anchor the flyout.
        if (sender is not FrameworkElement anchor ||
            ViewModel.IsDirectorMode)
            return;

        // A new flyout is built on each open, so the device list reflects the current
        // VideoDevices.
        var flyout = new MenuFlyout();
        // The first entry is a checked, disabled item that only shows the active link source; it
        // cannot be clicked.
        var identity = new ToggleMenuFlyoutItem
        {
            Text = PhoneSourceIdentityText,
            IsChecked = true,
            IsEnabled = false,
            Icon = new FontIcon { Glyph = AndroidPhoneSourceButtonGlyph }
        };
        AutomationProperties.SetAutomationId(identity, "SingleSourceActiveLink");
        AutomationProperties.SetName(identity, PhoneSourceIdentityTooltip);
        flyout.Items.Add(identity);

        // The separator and device entries appear only when at least one video device exists.
        if (ViewModel.VideoDevices.Count > 0)
        {
            flyout.Items.Add(new MenuFlyoutSeparator());
            foreach (var source in ViewModel.VideoDevices)
            {
                var captureSource = source;
                var item = new MenuFlyoutItem
                {
                    Text = captureSource.Name,
                    Icon = new FontIcon
                    {
                        Glyph = captureSource.IsCaptureCard ? "\uE714" : "\uE722"
                    }
                };
                AutomationProperties.SetName(
                    item,
                    L10n.L("android_source/select_device") + ": " + captureSource.Name);
                item.Click += async (_, _) =>
                {
                    // Any single-link program is detached first; if that is declined or fails, the
                    // physical source is not selected.
                    if (!await StudioWindow.DetachSingleLinkProgramAsync(ViewModel))
                        return;

                    // Bindings are refreshed only after a successful selection.
                    if (!await ViewModel.SelectSingleViewPhysicalSourceAsync(captureSource))
                        return;
                    Bindings.Update();
                };
                flyout.Items.Add(item);
            }
        }

        // Stop capture and link management are always offered, even with no video devices.
        flyout.Items.Add(new MenuFlyoutSeparator());
        var stopItem = new MenuFlyoutItem
        {
            Text = L10n.L("source/stop_capture"),
            Icon = new FontIcon { Glyph = "\uE711" }
        };
        AutomationProperties.SetAutomationId(stopItem, "SingleSourceStopCapture");
        stopItem.Click += OnStopSingleSourceClick;
        flyout.Items.Add(stopItem);
        var manageItem = new MenuFlyoutItem
        {
            Text = L10n.L("windows/link_hub/add_manage"),
            Icon = new FontIcon { Glyph = "\uE713" }
        };
        AutomationProperties.SetAutomationId(manageItem, "SingleSourceManageLink");
        manageItem.Click += async (_, _) =>
        {
            await ShowLinkHubAsync();
        };
        flyout.Items.Add(manageItem);
        flyout.ShowAt(anchor);
    }


    private void OnLinkMetricsPageLoaded(object sender, RoutedEventArgs e)
    {
        var phoneSourceService = ViewModel.CaptureService.PhoneSourceService;
        // The flag keeps repeated Loaded events from adding the metrics handler twice.
        if (!_linkMetricsSubscribed)
        {
            phoneSourceService.ConnectionMetricsChanged += OnLinkConnectionMetricsChanged;
            _linkMetricsSubscribed = true;
        }
        UpdatePhoneControlPresentationSubscription();
        // The current snapshot is applied at once so the toolbar is correct before the next change
        // event.
        ApplyLinkConnectionMetrics(phoneSourceService.CurrentConnectionMetrics);
    }

    private void OnLinkMetricsPageUnloaded(object sender, RoutedEventArgs e)
    {
        // Unloading without a prior subscription does nothing; otherwise the handler is removed
        // and the flag cleared before the control subscription is updated, so that subscription is
        // dropped too.
        if (!_linkMetricsSubscribed)
            return;
        ViewModel.CaptureService.PhoneSourceService.ConnectionMetricsChanged -= OnLinkConnectionMetricsChanged;
        _linkMetricsSubscribed = false;
        UpdatePhoneControlPresentationSubscription();
    }

    private void UpdatePhoneControlPresentationSubscription()
    {
        // The control is watched only while the page is subscribed and a single-view phone source
        // exists; otherwise the target is null, which removes any subscription.
        var control = _linkMetricsSubscribed && HasSingleViewPhoneSource
            ? ActiveSingleViewPhoneControl
            : null;
        // Keeps at most one Changed handler: the same control is a no-op, and a different one
        // detaches the old control before attaching the new one.
        if (ReferenceEquals(control, _phoneControlPresentationSubscription))
            return;

        if (_phoneControlPresentationSubscription is not null)
            _phoneControlPresentationSubscription.Changed -= OnPhoneControlPresentationChanged;
        _phoneControlPresentationSubscription = control;
        if (control is not null)
            control.Changed += OnPhoneControlPresentationChanged;
    }

    private void OnPhoneControlPresentationChanged(object? sender, EventArgs args)
    {
        // Changed may be raised off the UI thread, so the update is run inline only with thread
        // access and queued otherwise.
        if (DispatcherQueue.HasThreadAccess)
            UpdatePhoneSourcePresentation();
        else
            DispatcherQueue.TryEnqueue(UpdatePhoneSourcePresentation);
    }

    private void OnLinkConnectionMetricsChanged(object? sender, PririliaLinkConnectionSnapshot snapshot)
    {
        // The passed snapshot is ignored. The queued work re-reads the current metrics and
        // re-checks the flag, so a late callback after unload does nothing and a stale snapshot is
        // never applied.
        void ApplyCurrentSnapshot()
        {
            if (!_linkMetricsSubscribed)
                return;
            ApplyLinkConnectionMetrics(
                ViewModel.CaptureService.PhoneSourceService.CurrentConnectionMetrics);
        }

        if (DispatcherQueue.HasThreadAccess)
            ApplyCurrentSnapshot();
        else
            DispatcherQueue.TryEnqueue(ApplyCurrentSnapshot);
    }

    private void ApplyLinkConnectionMetrics(PririliaLinkConnectionSnapshot snapshot)
    {
        // The snapshot is kept so the statistics flyout can refresh from it when it opens.
        _linkConnectionMetrics = snapshot;
        ToolbarPririliaLinkStatistics.UpdateSnapshot(snapshot);
        // Summary and automation name are read once and each used twice, so text, item status and
        // tooltip stay consistent.
        var summary = LinkStatisticsSummary;
        var automationName = LinkStatisticsAutomationName;
        ToolbarPririliaLinkStatsButton.Visibility = LinkStatisticsButtonVisibility;
        PririliaLinkStatsSummaryText.Text = summary;
        AutomationProperties.SetName(ToolbarPririliaLinkStatsButton, automationName);
        AutomationProperties.SetItemStatus(ToolbarPririliaLinkStatsButton, summary);
        ToolTipService.SetToolTip(ToolbarPririliaLinkStatsButton, automationName);
        // A disconnected snapshot closes an open statistics flyout.
        if (!snapshot.Connected)
            ToolbarPririliaLinkStatsFlyout.Hide();
    }

    private void OnPririliaLinkStatsFlyoutOpening(object? sender, object e)
    {
        // The flyout width is capped at 390 and kept 32 pixels inside the root layout. For example
        // a 300 wide root gives 268 and a 1000 wide root gives 390. A root of 32 or less, such as
        // before layout, falls back to 390.
        var availableWidth = RootLayout.ActualWidth > 32
            ? RootLayout.ActualWidth - 32
            : 390;
        ToolbarPririliaLinkStatistics.Width = Math.Min(390, availableWidth);
        ToolbarPririliaLinkStatistics.UpdateSnapshot(_linkConnectionMetrics);
    }

    private void UpdatePhoneSourcePresentation()
    {
        // The control subscription is re-evaluated first because the active phone source may have
        // changed with this update.
        UpdatePhoneControlPresentationSubscription();
        PreviewPanel.SetPhoneSourceConnectionState(PhoneStatus);

        var controlActive = HasUsbPhoneControl;
        // Cursor handling runs only when control activity actually changes. Activation stops the
        // hide timer and shows the cursor; deactivation in game mode restarts the auto-hide.
        if (_phoneControlWasActive != controlActive)
        {
            _phoneControlWasActive = controlActive;
            if (controlActive)
            {
                _cursorHideTimer?.Stop();
                ShowCursorIfHidden();
                if (_isPointerOverPreview)
                    EnsurePhoneControlCursor();
            }
            else if (ViewModel.IsGameMode)
            {
                RestartFullscreenCursorHideTimer();
            }
        }

        // The session key combines transport and device label; without a session it is null.
        // Ordinal comparison treats two nulls as equal, so flags reset only when a session starts,
        // ends or changes.
        var phoneSessionKey = HasPhoneSession
            ? $"{PhoneStatus.Transport}:{PhoneStatus.DeviceLabel}"
            : null;
        if (!string.Equals(phoneSessionKey, _phonePresentationSessionKey, StringComparison.Ordinal))
        {
            _phonePresentationSessionKey = phoneSessionKey;
            _phoneControlBadgeDismissed = false;
            _phoneControlBadgeMinimized = false;
            _phoneWifiWarningDismissed = false;
            _phoneControlToastShown = false;
            // The old warning timer is stopped before a new session may replace it. Only
            // PririliaLink sessions get the 6 second auto-dismiss of the Wi-Fi warning.
            _phoneWifiWarningTimer?.Stop();
            if (HasPhoneSession && PhoneStatus.Transport == AndroidPhoneSourceTransport.PririliaLink)
            {
                _phoneWifiWarningTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
                _phoneWifiWarningTimer.Tick += (_, _) =>
                {
                    // The tick dismisses the warning and stops its own timer, so it fires once.
                    _phoneWifiWarningDismissed = true;
                    _phoneWifiWarningTimer?.Stop();
                    Bindings.Update();
                };
                _phoneWifiWarningTimer.Start();
            }
        }
        // Bindings are updated after the per-session flags are reset so badges and warnings pick
        // up the new values.
        Bindings.Update();

        if (!controlActive)
        {
            // Clearing the shown flag while inactive means the next activation shows the toast
            // again. The phone cursors are cleared the same way as on pointer exit.
            _phoneControlToastShown = false;
            PhoneControlToast.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            if (ReferenceEquals(ProtectedCursor, _phoneControlCursor)
                || ReferenceEquals(ProtectedCursor, _phoneControlPressedCursor))
                ProtectedCursor = null;
            return;
        }

        // The toast is shown once per activation; further updates while active leave it alone.
        if (_phoneControlToastShown)
            return;
        _phoneControlToastShown = true;
        PhoneControlToast.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        // Any earlier toast timer is stopped before being replaced, so an old tick cannot hide the
        // new toast early. The toast hides itself after 4 seconds.
        _phoneControlToastTimer?.Stop();
        _phoneControlToastTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
        _phoneControlToastTimer.Tick += (_, _) =>
        {
            PhoneControlToast.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            _phoneControlToastTimer?.Stop();
        };
        _phoneControlToastTimer.Start();
    }

    private void OnMinimizePhoneControlBadgeClick(object sender, RoutedEventArgs e)
    {
        // The minimized and dismissed flags last only for the current session;
        // UpdatePhoneSourcePresentation resets them when the session key changes.
        _phoneControlBadgeMinimized = true;
        Bindings.Update();
    }

    private void OnRestorePhoneControlBadgeClick(object sender, RoutedEventArgs e)
    {
        _phoneControlBadgeMinimized = false;
        Bindings.Update();
    }

    private void OnDismissPhoneControlBadgeClick(object sender, RoutedEventArgs e)
    {
        _phoneControlBadgeDismissed = true;
        Bindings.Update();
    }

    private void OnDismissPhoneWifiWarningClick(object sender, RoutedEventArgs e)
    {
        _phoneWifiWarningDismissed = true;
        // Stopping the timer keeps it from firing after a manual dismiss.
        _phoneWifiWarningTimer?.Stop();
        Bindings.Update();
    }

    private void OnDismissPhoneControlToastClick(object sender, RoutedEventArgs e)
    {
        // Hiding the toast does not clear _phoneControlToastShown, so it does not reappear until
        // control goes inactive and active again.
        PhoneControlToast.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        _phoneControlToastTimer?.Stop();
    }

    private void OnPhonePreviewPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Presses are only handled in single view with phone preview control.
        if (ViewModel.IsDirectorMode || !HasPhonePreviewControl)
            return;
        var control = ActiveSingleViewPhoneControl;
        if (control.DevicePrepared)
        {
            // A prepared device accepts gestures only under manual ownership with manual control
            // available; otherwise a toast is shown and the press is consumed.
            if (control.ControlOwner != PhoneControlOwner.Manual
                || !control.ManualControlAvailable)
            {
                ViewModel.ShowToast(L10n.L("phone_ai_control/control_mode_ai"));
                e.Handled = true;
                return;
            }
            // A press that cannot be mapped into the phone area returns without marking it handled
            // and starts no gesture.
            if (!TryNormalizePhonePoint(
                    e.GetCurrentPoint(PreviewStage).Position,
                    out var startPoint))
                return;
            // The start point and UTC time are recorded for the gesture; the pointer is captured
            // so later moves and the release still reach the stage if the pointer leaves it.
            _phoneGestureStart = startPoint;
            _phoneGestureStartedAt = DateTimeOffset.UtcNow;
            PreviewStage.CapturePointer(e.Pointer);
            EnsurePhoneControlCursor(pressed: true);
            e.Handled = true;
            return;
        }
        // With an unprepared device the press is sent at once as a touch with code 0, matching the
        // move handler's per-move touches.
        PreviewStage.CapturePointer(e.Pointer);
        EnsurePhoneControlCursor(pressed: true);
        SendPhonePreviewTouch(
            0,
            e.GetCurrentPoint(PreviewStage));
        e.Handled = true;
    }
}

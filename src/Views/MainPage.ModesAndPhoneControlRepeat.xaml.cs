/*
 * Runs the main page's preview modes, feature guides, fullscreen game layout and Android phone
 * source control. Mode tabs and arrow keys switch between single view and director mode, and F1 on
 * a top-level entry opens that feature's guide. Game mode makes the window fullscreen and hides
 * the cursor on a timer. Pointer input on the preview is sent to the phone as touches. Link
 * metrics and phone control changes can arrive off the UI thread, so they are moved onto the
 * dispatcher before the toolbar, badges and toasts change, and most state changes end with
 * Bindings.Update so x:Bind values refresh.
 */
using SelvoNor.Models;
using SelvoNor.CoreLogic;
using SelvoNor.Controls;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Helpers;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media.Animation;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.UI.Dispatching;
using System.Linq;
using System.Numerics;
using Windows.Security.Cryptography;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    /// <summary>
    /// Only F1 is handled. The sender is matched by reference against three controls. Any other
    /// sender gives null, and the key is left unhandled so it keeps routing.
    /// </summary>
    private async void OnTopLevelFeatureEntryKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.F1) return;
        var feature = sender == DirectorModeTab
            ? V2GuideFeature.director
            : sender == ToolbarPririliaLinkButton
                ? V2GuideFeature.link
                : sender == ToolbarLutStudioButton
                    ? V2GuideFeature.lightStudio
                    : (V2GuideFeature?)null;
        if (feature is null) return;
        e.Handled = true;
        await ShowTopLevelFeatureGuideAsync(feature.Value);
    }

    private async Task ShowTopLevelFeatureGuideAsync(V2GuideFeature feature)
    {
        // Returns quietly if the page is not loaded, has no XamlRoot or a dialog is already open.
        // Progress is saved before the dialog is awaited, so the guide counts as opened even if it
        // is dismissed at once.
        if (!IsLoaded || XamlRoot is null || DialogHelper.IsDialogOpen) return;
        var progress = V2FeatureGuideDialog.LoadProgress();
        progress.MarkOpened(feature);
        V2FeatureGuideDialog.SaveProgress(progress);
        await V2FeatureGuideDialog.ShowAsync(XamlRoot, feature);
    }

    private void OnOpenLiveStudioClick(object sender, RoutedEventArgs e)
    {
        ViewModel.OpenLiveStudio();
    }

    /// <summary>
    /// Only leaves director mode if it is active. Bindings.Update always runs, so the tab selection
    /// catches up even when single view was already showing.
    /// </summary>
    private async void OnSingleViewModeClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel.IsDirectorMode)
            await ReturnToRawPreviewAsync();
        Bindings.Update();
    }

    /// <summary>
    /// Clicking the director tab while already in director mode only refreshes bindings. Otherwise
    /// the director controls are shown and the sidebar gets its current visibility again.
    /// </summary>
    private void OnDirectorModeClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel.IsDirectorMode)
        {
            Bindings.Update();
            return;
        }

        ViewModel.ShowDirectorControls();
        SetSidebarVisibility(_sidebarVisible);
    }

    internal async Task<bool> ConfirmStudioModeSwitchAsync(bool director)
    {
        // Returns false without prompting when a prompt or transition is pending or no dialog can
        // be shown. The pending flag blocks re-entry while the dialog is awaited, and finally
        // clears it even if ShowAsync throws.
        if (_studioModePromptPending || _studioModeTransitionPending || !IsLoaded || XamlRoot is null || DialogHelper.IsDialogOpen)
            return false;

        _studioModePromptPending = true;
        try
        {
            var confirmLabel = director ? DirectorModeLabel : SingleViewModeLabel;
            // Director mode names the session through StudioWindow. Single view uses the current
            // source device name.
            var sessionName = director
                ? Studio.StudioWindow.DirectorModeSwitchDisplayName(ViewModel)
                : ViewModel.CurrentSourceDeviceName;
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = L10n.L("workspace/mode_switch/title"),
                Content = new TextBlock
                {
                    Text = L10n.L(director ? "workspace/mode_switch/to_director" : "workspace/mode_switch/to_single", sessionName),
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 420,
                },
                PrimaryButtonText = L10n.L("workspace/mode_switch/confirm", confirmLabel),
                CloseButtonText = L10n.L("common/cancel"),
                DefaultButton = ContentDialogButton.Primary,
            };

            // True only for the primary button. Cancel, closing the dialog or Escape all give
            // false.
            return await DialogHelper.ShowAsync(dialog) == ContentDialogResult.Primary;
        }
        finally
        {
            _studioModePromptPending = false;
        }
    }

    private void OnPreviewModeKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Home or Left selects single view, and End or Right selects director mode.
        // OnSingleViewModeClick is async void, so focus moves to the tab before a return to raw
        // preview has finished.
        if (e.Key is VirtualKey.Home or VirtualKey.Left)
        {
            OnSingleViewModeClick(sender, new RoutedEventArgs());
            SingleViewModeTab.Focus(FocusState.Programmatic);
            e.Handled = true;
        }
        else if (e.Key is VirtualKey.End or VirtualKey.Right)
        {
            OnDirectorModeClick(sender, new RoutedEventArgs());
            DirectorModeTab.Focus(FocusState.Programmatic);
            e.Handled = true;
        }
    }

    private async void OnStopStudioLiveClick(object sender, RoutedEventArgs e)
    {
        await ViewModel.StopStudioLiveAsync();
    }

    private async void OnStopStudioCameraClick(object sender, RoutedEventArgs e)
    {
        await ViewModel.StopStudioCameraAsync();
    }

    private void OnOpenLutStudioClick(object sender, RoutedEventArgs e)
    {
        // Only a Button sender can anchor the quick light studio panel. Other senders do nothing.
        if (sender is Button anchor)
            HudOverlay.ShowLightStudioQuick(anchor);
    }

    internal async Task OpenV2GuideFeatureAsync(V2GuideFeature feature)
    {
        // Unlike the F1 path, this does not check for an open dialog. It only needs the page
        // loaded with a XamlRoot.
        if (!IsLoaded || XamlRoot is null)
            return;
        switch (feature)
        {
            case V2GuideFeature.link:
                await SettingsSidebar.ShowAndroidPhoneSourceAsync();
                break;
            case V2GuideFeature.lightStudio:
                // Light studio is refused in director mode with a toast, and it is not marked as
                // seen in that case.
                if (ViewModel.IsDirectorMode)
                {
                    ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
                    break;
                }
                ViewModel.MarkLightStudioSeen();
                SettingsSidebar.OpenLutStudio();
                break;
            case V2GuideFeature.membership:
                await ProMembershipDialog.ShowFlowAsync(XamlRoot, ViewModel);
                break;
            case V2GuideFeature.webPurchase:
                await ProMembershipDialog.ShowFlowAsync(XamlRoot, ViewModel, false, null, null, true);
                break;
            // Both features make the sidebar visible first, so the device system section has
            // somewhere to open.
            case V2GuideFeature.previewWindows:
            case V2GuideFeature.deviceSetup:
                EnsureSidebarVisible();
                SettingsSidebar.OpenDeviceSystem();
                break;
            default:
                // Features not listed above go to StudioWindow, and bindings are refreshed
                // afterwards to reflect any mode change it makes.
                Studio.StudioWindow.OpenGuideFeature(ViewModel, feature);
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
        // Flips between 0 and 1. Any value other than 0 becomes 0, so 1 and 2 both give 0, while 0
        // gives 1.
        ViewModel.PreviewScaleMode = ViewModel.PreviewScaleMode == 0 ? 1 : 0;
        Bindings.Update();
    }

    private void UpdateGameModeLayout()
    {
        HudOverlay.SetFullscreenMode(ViewModel.IsGameMode);
        SyncStudioFullscreenPresentation();
        if (ViewModel.IsGameMode)
        {
            // ??= keeps the visibility from before the first entry. A repeated call while in game
            // mode will not overwrite it with Collapsed.
            _fullscreenBannersVisibility ??= BannersStack.Visibility;
            BannersStack.Visibility = Visibility.Collapsed;
        }
        else if (_fullscreenBannersVisibility is { } b)
        {
            // On leaving game mode the saved value is restored, unless compact preview mode keeps
            // the banners hidden. The saved value is then cleared for the next entry.
            BannersStack.Visibility = _isCompactPreviewMode ? Visibility.Collapsed : b;
            _fullscreenBannersVisibility = null;
        }

        // A failure to change the window presenter is only logged, so the sidebar and cursor
        // layout below still get applied.
        try
        {
            var mw = App.MainWindow;
            if (mw is not null)
            {
                if (ViewModel.IsGameMode)
                    mw.EnterFullScreen();
                else
                    mw.ExitFullScreen();
            }
        }
        catch (Exception ex)
        {
            Logger.Error("MainPage", ex, "Toggle fullscreen presenter failed");
        }

        if (ViewModel.IsGameMode)
        {
            // The sidebar column drops to zero width in game mode. Outside it, ApplySidebarWidth
            // restores the width and the hide timer is discarded.
            SidebarColumn.Width = new GridLength(0);
            RestartFullscreenCursorHideTimer();
            return;
        }

        ApplySidebarWidth();
        _cursorHideTimer?.Stop();
        _cursorHideTimer = null;
        ShowCursorIfHidden();
    }

    private void OnPreviewPointerMoved(object sender, PointerRoutedEventArgs e)
    {
        // Single view with USB phone control and an unprepared device: a move sends touch action 2
        // only while the pointer is in contact, and the cursor shows the pressed shape. Returning
        // here skips the fullscreen cursor handling.
        if (!ViewModel.IsDirectorMode && HasUsbPhoneControl && !ActiveSingleViewPhoneControl.DevicePrepared)
        {
            var pointer = e.GetCurrentPoint(PreviewStage);
            EnsurePhoneControlCursor(pressed: pointer.IsInContact);
            if (pointer.IsInContact)
                SendPhonePreviewTouch(2, pointer);
            return;
        }

        // Outside this phone path, moves matter only in game mode. Each move shows the cursor,
        // wakes the HUD and restarts the hide countdown.
        if (!ViewModel.IsGameMode) return;
        ShowCursorIfHidden();
        HudOverlay.NotifyFullscreenPointerActivity();
        RestartFullscreenCursorHideTimer();
    }

    private void OnPreviewPointerEntered(object sender, PointerRoutedEventArgs e)
    {
        // The flag is set before the early return, so UpdatePhoneSourcePresentation can show the
        // phone cursor later if control starts while the pointer is already over the preview.
        _isPointerOverPreview = true;
        if (ViewModel.IsDirectorMode || !HasManualPhonePreviewControl) return;
        EnsurePhoneControlCursor();
    }

    private void EnsurePhoneControlCursor(bool pressed = false)
    {
        ShowCursorIfHidden();
        // Each cursor is created once and reused. The exit handler and
        // UpdatePhoneSourcePresentation find the phone cursors by reference, and that only works
        // because the same instances are kept.
        _phoneControlCursor ??= InputSystemCursor.Create(InputSystemCursorShape.Hand);
        _phoneControlPressedCursor ??= InputSystemCursor.Create(InputSystemCursorShape.SizeAll);
        ProtectedCursor = pressed ? _phoneControlPressedCursor : _phoneControlCursor;
    }

    private void OnPreviewPointerExited(object sender, PointerRoutedEventArgs e)
    {
        _isPointerOverPreview = false;
        // Only the two phone control cursors are cleared, so any other cursor set on the page
        // stays.
        if (ProtectedCursor == _phoneControlCursor || ProtectedCursor == _phoneControlPressedCursor)
            ProtectedCursor = null;
    }

    private void OnPhoneControlChromePointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Floating buttons must not fall through to the underlying preview adapter.
        e.Handled = true;
    }

    private async void OnPhoneControlKeyClick(object sender, RoutedEventArgs e)
    {
        // The button Tag must parse as an unsigned key code. For example, Tag "4" gives keyCode 4,
        // and a missing or non-numeric tag ignores the click.
        if (!HasUsbPhoneControl
            || sender is not Button { Tag: string tag }
            || !uint.TryParse(tag, out var keyCode))
        {
            return;
        }

        // While AI owns control, manual keys are refused with a toast and nothing is sent.
        if (ActiveSingleViewPhoneControl.ControlOwner == PhoneControlOwner.AI)
        {
            ViewModel.ShowToast(L10n.L("phone_ai_control/control_mode_ai"));
            return;
        }

        try
        {
            // Sends action 0 and then action 1 for the same key code. If the first send throws,
            // the second is skipped and the shared catch shows a toast and logs the code.
            await ViewModel.CaptureService.PhoneSourceService.SendKeyAsync(0, keyCode);
            await ViewModel.CaptureService.PhoneSourceService.SendKeyAsync(1, keyCode);
        }
        catch (Exception ex)
        {
            ViewModel.ShowToast(L10n.L("android_source/control_failed"));
            Logger.Error("AndroidPhoneSource", ex, $"Floating control key failed keyCode={keyCode}");
        }
    }

    private void OnOpenPhoneSourcePickerClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement anchor || ViewModel.IsDirectorMode)
            return;

        // The flyout is rebuilt on each open from the current device list. The first item is a
        // checked, disabled entry naming the active link.
        var flyout = new MenuFlyout();
        var linkItem = new ToggleMenuFlyoutItem
        {
            Text = PhoneSourceIdentityText,
            IsChecked = true,
            IsEnabled = false,
            Icon = new FontIcon { Glyph = AndroidPhoneSourceButtonGlyph },
        };
        AutomationProperties.SetAutomationId(linkItem, "SingleSourceActiveLink");
        AutomationProperties.SetName(linkItem, PhoneSourceIdentityTooltip);
        flyout.Items.Add(linkItem);

        // The separator and device items appear only when at least one video device exists. The
        // manage entry is always added at the end.
        if (ViewModel.VideoDevices.Count > 0)
        {
            flyout.Items.Add(new MenuFlyoutSeparator());
            foreach (var device in ViewModel.VideoDevices)
            {
                var target = device;
                var item = new MenuFlyoutItem
                {
                    Text = target.Name,
                    Icon = new FontIcon { Glyph = target.IsCaptureCard ? "\uE714" : "\uE722" },
                };
                AutomationProperties.SetName(item, $"{L10n.L("android_source/select_device")}: {target.Name}");
                // Each click first detaches the single link program. If that or the source
                // selection returns false, the handler stops and bindings are not refreshed.
                item.Click += async (_, _) =>
                {
                    if (!await Studio.StudioWindow.DetachSingleLinkProgramAsync(ViewModel))
                        return;
                    if (!await ViewModel.SelectSingleViewPhysicalSourceAsync(target))
                        return;
                    Bindings.Update();
                };
                flyout.Items.Add(item);
            }
        }

        flyout.Items.Add(new MenuFlyoutSeparator());
        var manage = new MenuFlyoutItem
        {
            Text = L10n.L("windows/link_hub/add_manage"),
            Icon = new FontIcon { Glyph = "\uE713" },
        };
        AutomationProperties.SetAutomationId(manage, "SingleSourceManageLink");
        manage.Click += async (_, _) => await SettingsSidebar.ShowAndroidPhoneSourceAsync();
        flyout.Items.Add(manage);
        flyout.ShowAt(anchor);
    }

    private void OnLinkMetricsPageLoaded(object sender, RoutedEventArgs e)
    {
        var phoneSourceService = ViewModel.CaptureService.PhoneSourceService;
        // The flag stops a repeated Loaded event from attaching a second handler.
        if (!_linkMetricsSubscribed)
        {
            phoneSourceService.ConnectionMetricsChanged += OnLinkConnectionMetricsChanged;
            _linkMetricsSubscribed = true;
        }
        UpdatePhoneControlPresentationSubscription();
        // The current metrics are applied at once rather than waiting for the next change event.
        ApplyLinkConnectionMetrics(phoneSourceService.CurrentConnectionMetrics);
    }

    private void OnLinkMetricsPageUnloaded(object sender, RoutedEventArgs e)
    {
        if (!_linkMetricsSubscribed)
            return;
        ViewModel.CaptureService.PhoneSourceService.ConnectionMetricsChanged -= OnLinkConnectionMetricsChanged;
        _linkMetricsSubscribed = false;
        // With the flag now false, this detaches the phone control subscription as well.
        UpdatePhoneControlPresentationSubscription();
    }

    private void UpdatePhoneControlPresentationSubscription()
    {
        // A control is watched only while metrics are subscribed and single view has a phone
        // source. Otherwise the target is null, which unsubscribes.
        var target = _linkMetricsSubscribed && HasSingleViewPhoneSource ? ActiveSingleViewPhoneControl : null;
        // The same instance is a no-op. This stops the handler from being attached twice to one
        // control.
        if (ReferenceEquals(target, _phoneControlPresentationSubscription))
            return;
        if (_phoneControlPresentationSubscription is not null)
            _phoneControlPresentationSubscription.Changed -= OnPhoneControlPresentationChanged;
        _phoneControlPresentationSubscription = target;
        if (target is not null)
            target.Changed += OnPhoneControlPresentationChanged;
    }

    private void OnPhoneControlPresentationChanged(object? sender, EventArgs args)
    {
        if (DispatcherQueue.HasThreadAccess)
        {
            UpdatePhoneSourcePresentation();
            return;
        }
        // The TryEnqueue result is discarded, so the update is dropped if the queue refuses it.
        _ = DispatcherQueue.TryEnqueue(new DispatcherQueueHandler(UpdatePhoneSourcePresentation));
    }

    private void OnLinkConnectionMetricsChanged(object? sender, PririliaLinkConnectionSnapshot snapshot)
    {
        // The event argument is ignored. The latest metrics are read when this runs, so a queued
        // call applies current state, and it skips if the page unloaded in the meantime.
        void ApplyCurrentSnapshot()
        {
            if (!_linkMetricsSubscribed)
                return;
            ApplyLinkConnectionMetrics(ViewModel.CaptureService.PhoneSourceService.CurrentConnectionMetrics);
        }

        if (DispatcherQueue.HasThreadAccess)
            ApplyCurrentSnapshot();
        else
            _ = DispatcherQueue.TryEnqueue(new DispatcherQueueHandler(ApplyCurrentSnapshot));
    }

    private void ApplyLinkConnectionMetrics(PririliaLinkConnectionSnapshot snapshot)
    {
        // The snapshot is stored so the flyout can show it again when it opens.
        _linkConnectionMetrics = snapshot;
        ToolbarPririliaLinkStatistics.UpdateSnapshot(snapshot);
        var summary = LinkStatisticsSummary;
        var automationName = LinkStatisticsAutomationName;
        ToolbarPririliaLinkStatsButton.Visibility = LinkStatisticsButtonVisibility;
        PririliaLinkStatsSummaryText.Text = summary;
        AutomationProperties.SetName(ToolbarPririliaLinkStatsButton, automationName);
        AutomationProperties.SetItemStatus(ToolbarPririliaLinkStatsButton, summary);
        ToolTipService.SetToolTip(ToolbarPririliaLinkStatsButton, automationName);
        // The stats flyout closes once the link disconnects.
        if (!snapshot.Connected)
            ToolbarPririliaLinkStatsFlyout.Hide();
    }

    private void OnPririliaLinkStatsFlyoutOpening(object? sender, object e)
    {
        // Width is min(390, ActualWidth - 32) when the layout is wider than 32, and 390 otherwise.
        // For example, 300 gives 268, 1000 gives 390 and 20 gives 390.
        var availableWidth = RootLayout.ActualWidth > 32 ? RootLayout.ActualWidth - 32 : 390;
        ToolbarPririliaLinkStatistics.Width = Math.Min(390, availableWidth);
        ToolbarPririliaLinkStatistics.UpdateSnapshot(_linkConnectionMetrics);
    }

    private void UpdatePhoneSourcePresentation()
    {
        UpdatePhoneControlPresentationSubscription();
        PreviewPanel.SetPhoneSourceConnectionState(PhoneStatus);

        var usbActive = HasUsbPhoneControl;
        // Acts only when USB control turns on or off. Turning on stops the hide timer and shows
        // the cursor, and turning off in game mode restarts the countdown.
        if (_phoneControlWasActive != usbActive)
        {
            _phoneControlWasActive = usbActive;
            if (usbActive)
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

        // The session key is transport plus device label, e.g. "PririliaLink:Pixel". Any change,
        // including to no session (null), resets the badge, Wi-Fi warning and toast state, so each
        // new session shows them once.
        var sessionKey = HasPhoneSession ? $"{PhoneStatus.Transport}:{PhoneStatus.DeviceLabel}" : null;
        if (!string.Equals(sessionKey, _phonePresentationSessionKey, StringComparison.Ordinal))
        {
            _phonePresentationSessionKey = sessionKey;
            _phoneControlBadgeDismissed = false;
            _phoneControlBadgeMinimized = false;
            _phoneWifiWarningDismissed = false;
            _phoneControlToastShown = false;
            _phoneWifiWarningTimer?.Stop();
            // Only PririliaLink sessions get the Wi-Fi warning. It dismisses itself after 6
            // seconds, and the old timer was stopped above.
            if (HasPhoneSession && PhoneStatus.Transport == AndroidPhoneSourceTransport.PririliaLink)
            {
                _phoneWifiWarningTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
                _phoneWifiWarningTimer.Tick += (_, _) =>
                {
                    _phoneWifiWarningDismissed = true;
                    _phoneWifiWarningTimer?.Stop();
                    Bindings.Update();
                };
                _phoneWifiWarningTimer.Start();
            }
        }

        // Runs after the session flags are reset, so the badge and warning show the new session
        // state.
        Bindings.Update();

        if (!usbActive)
        {
            // The shown flag is reset while control is inactive, so the toast appears again the
            // next time control starts.
            _phoneControlToastShown = false;
            PhoneControlToast.Visibility = Visibility.Collapsed;
            if (ProtectedCursor == _phoneControlCursor || ProtectedCursor == _phoneControlPressedCursor)
                ProtectedCursor = null;
            return;
        }

        // The toast shows once per activation and hides itself after 4 seconds. Any earlier timer
        // is stopped before a new one is made.
        if (_phoneControlToastShown)
            return;
        _phoneControlToastShown = true;
        PhoneControlToast.Visibility = Visibility.Visible;
        _phoneControlToastTimer?.Stop();
        _phoneControlToastTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
        _phoneControlToastTimer.Tick += (_, _) =>
        {
            PhoneControlToast.Visibility = Visibility.Collapsed;
            _phoneControlToastTimer?.Stop();
        };
        _phoneControlToastTimer.Start();
    }

    private void OnMinimizePhoneControlBadgeClick(object sender, RoutedEventArgs e)
    {
        // Minimized, restored and dismissed states all last until the session key changes.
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
        // The timer is stopped so it does not fire later and run Bindings.Update with no need.
        _phoneWifiWarningTimer?.Stop();
        Bindings.Update();
    }

    private void OnDismissPhoneControlToastClick(object sender, RoutedEventArgs e)
    {
        // _phoneControlToastShown stays true, so the toast will not reappear until control turns
        // off and on again.
        PhoneControlToast.Visibility = Visibility.Collapsed;
        _phoneControlToastTimer?.Stop();
    }

    private void OnPhonePreviewPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        if (ViewModel.IsDirectorMode || !HasPhonePreviewControl)
            return;
        var active = ActiveSingleViewPhoneControl;
        // On a prepared device, presses only start a gesture when control is manual and available.
        // Otherwise a toast is shown and the event is marked handled.
        if (active.DevicePrepared)
        {
            if (active.ControlOwner != PhoneControlOwner.Manual || !active.ManualControlAvailable)
            {
                ViewModel.ShowToast(L10n.L("phone_ai_control/control_mode_ai"));
                e.Handled = true;
                return;
            }
            // A point that cannot be normalized returns unhandled. Otherwise the start point and
            // time are recorded, and pointer capture keeps later events coming even outside the
            // stage.
            if (!TryNormalizePhonePoint(e.GetCurrentPoint(PreviewStage).Position, out var target))
                return;
            _phoneGestureStart = target;
            _phoneGestureStartedAt = DateTimeOffset.UtcNow;
            PreviewStage.CapturePointer(e.Pointer);
            EnsurePhoneControlCursor(pressed: true);
            e.Handled = true;
            return;
        }
        // On an unprepared device the pointer is captured and touch action 0 is sent at once.
        // Later moves send action 2 through OnPreviewPointerMoved.
        PreviewStage.CapturePointer(e.Pointer);
        EnsurePhoneControlCursor(pressed: true);
        SendPhonePreviewTouch(0, e.GetCurrentPoint(PreviewStage));
        e.Handled = true;
    }
}

/*
 * Routes app commands from toolbar buttons and other callers through one dispatcher, which first
 * checks director-mode policy and then either hands director commands to StudioWindow or maps each
 * command to a view-model command, a sidebar or dialog action, or a navigation request on the main
 * window. Navigation requests come back through PresentDesktopNavigationAsync, which opens sidebar
 * sections or dialogs only once the page is loaded. The rest of the file keeps compact preview and
 * the toolbar in step through shared fields: _isCompactPreviewMode, _toolbarLayoutMode and
 * _toolbarContentPolicy. Toolbar fitting measures the panels under each text-visibility policy
 * before it chooses one, and Bindings.Update refreshes x:Bind values after state they read has
 * changed.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using SelvoNor.ViewModels;
using SelvoNor.CoreLogic;
using SelvoNor.Controls;
using SelvoNor.Helpers;
using SelvoNor.Audio;
using SelvoNor.Studio;
using Windows.Storage.Pickers;
using Windows.Graphics;
using Windows.Storage;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    // ==================== 資源與視圖切換 ====================
    public Stretch PreviewStretch
    {
        get
        {
            // PreviewScaleMode 1 gives UniformToFill and 2 gives Fill. Every other value,
            // including 0 or any out-of-range number, falls back to Uniform.
            return ViewModel.PreviewScaleMode switch
            {
                1 => Stretch.UniformToFill,
                2 => Stretch.Fill,
                _ => Stretch.Uniform
            };
        }
    }

    // ==================== 介面命令 ====================
    public async void ExecuteAppCommand(AppCommandId command)
    {
        // An async void method cannot hand exceptions back to its caller, so everything thrown by
        // the awaited task is caught here. A failing command is logged and shown as a toast
        // instead of escaping to the UI dispatcher.
        try
        {
            // V2 buttons, tray menus, tooltips, and future direct-command surfaces share
            // this path so one action handler always applies the same product policy.
            await ExecuteAppCommandAsync(command);
        }
        catch (Exception exception)
        {
            Logger.Error(nameof(MainPage), exception, $"App command failed: {command}");
            // Showing the toast can itself throw. The inner catch logs that second failure so
            // nothing escapes this async void method.
            try
            {
                ViewModel.ShowToast(L10n.L("toast/failed", exception.Message));
            }
            catch (Exception presentationException)
            {
                Logger.Error(nameof(MainPage), presentationException,
                    $"App command error presentation failed: {command}");
            }
        }
    }

    private async Task ExecuteAppCommandAsync(AppCommandId command)
    {
        // The mode check runs before any handling. A command that is not allowed in the current
        // mode shows the single-view-only toast and stops, so neither the director branch nor the
        // switch below runs.
        if (!DirectorCommandPolicy.CanExecute(command, ViewModel.IsDirectorMode))
        {
            ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
            return;
        }
        // Director commands are handled entirely by StudioWindow. The return keeps them from also
        // reaching the switch.
        if (DirectorCommandPolicy.IsDirectorCommand(command))
        {
            await StudioWindow.ExecuteDirectorCommandAsync(ViewModel, command);
            return;
        }
        // A command id not listed in this switch does nothing.
        switch (command)
        {
            case AppCommandId.ToggleRecording:
                ViewModel.ToggleRecordingCommand.Execute(null);
                break;
            case AppCommandId.TogglePreviewFit:
                // The button's click handler is reused with this page as sender and empty event
                // args, so the command and the toolbar button take the same path.
                OnFitFillClick(this, new RoutedEventArgs());
                break;
            case AppCommandId.TakeScreenshot:
                ViewModel.TakeScreenshotCommand.Execute(null);
                break;
            case AppCommandId.ToggleFullscreen:
                // Compact preview is exited first, so game mode is always toggled from the normal
                // window state.
                if (App.MainWindow?.IsCompactPreviewMode == true)
                {
                    App.MainWindow.ExitCompactPreview();
                }
                ViewModel.ToggleGameModeCommand.Execute(null);
                break;
            case AppCommandId.TogglePause:
                ViewModel.TogglePauseCommand.Execute(null);
                break;
            case AppCommandId.ToggleMute:
                ViewModel.ToggleMuteCommand.Execute(null);
                break;
            case AppCommandId.MarkHighlight:
                ViewModel.MarkHighlightCommand.Execute(null);
                break;
            case AppCommandId.SaveReplay:
                ViewModel.SaveReplayCommand.Execute(null);
                break;
            case AppCommandId.ToggleSidebar:
                // The toggle is based on the stored _sidebarVisible flag, not on the current state
                // of SidebarToggle.
                SetSidebarVisibility(!_sidebarVisible);
                break;
            case AppCommandId.ToggleHud:
                HudOverlay.ToggleHud(animateExpand: true);
                break;
            case AppCommandId.OpenAdjustment:
                App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Adjustment);
                break;
            case AppCommandId.RefreshDevices:
                ViewModel.ForceReconnectCommand.Execute(null);
                break;
            case AppCommandId.OpenSettings:
                App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Settings);
                break;
            case AppCommandId.OpenLogs:
                SettingsSidebar.OpenLogDirectory();
                break;
            case AppCommandId.ToggleAlwaysOnTop:
                // In compact preview, "always on top" means the compact pin. Otherwise it flips
                // the view model's IsAlwaysOnTop.
                if (App.MainWindow?.IsCompactPreviewMode == true)
                {
                    App.MainWindow.ToggleCompactPreviewPin();
                }
                else
                {
                    ViewModel.IsAlwaysOnTop = !ViewModel.IsAlwaysOnTop;
                }
                break;
            case AppCommandId.ToggleCompactPreview:
                App.MainWindow?.ToggleCompactPreview();
                break;
            case AppCommandId.OpenOutputFolder:
                ViewModel.OpenOutputFolderCommand.Execute(null);
                break;
            case AppCommandId.CopyDiagnostics:
                SettingsSidebar.CopyDiagnostics();
                break;
            case AppCommandId.SelectDevice:
                // The combo box takes programmatic focus before its drop-down opens, so the opened
                // list belongs to the focused control.
                DeviceComboBox.Focus(FocusState.Programmatic);
                DeviceComboBox.IsDropDownOpen = true;
                break;
            case AppCommandId.OpenAndroidPhoneSource:
                App.MainWindow?.RequestDesktopNavigation(
                    DesktopNavigationDestination.Link);
                break;
            case AppCommandId.ShowTroubleshooting:
                ViewModel.ShowTroubleshootCommand.Execute(null);
                break;
            case AppCommandId.ShowFeedback:
                await SettingsSidebar.ShowFeedbackAsync();
                break;
            case AppCommandId.ShowShortcuts:
                ViewModel.ShowShortcutsHelpCommand.Execute(null);
                break;
            case AppCommandId.CheckUpdates:
                await ViewModel.TriggerInAppUpdateAsync(false);
                break;
            case AppCommandId.ShowAbout:
                ViewModel.ShowAboutCommand.Execute(null);
                break;
            case AppCommandId.ShowAccount:
                App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Account);
                break;
            case AppCommandId.ShowPro:
                App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Pro);
                break;
            case AppCommandId.ShowSingleView:
                OnSingleViewModeClick(this, new RoutedEventArgs());
                break;
            case AppCommandId.ShowDirector:
                OnDirectorModeClick(this, new RoutedEventArgs());
                break;
            case AppCommandId.OpenLightStudio:
                App.MainWindow?.RequestDesktopNavigation(
                    DesktopNavigationDestination.LightStudio);
                break;
            case AppCommandId.ShowV2Guide:
                App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Guide);
                break;
            case AppCommandId.ReviewOnboarding:
                App.MainWindow?.RequestDesktopNavigation(
                    DesktopNavigationDestination.Onboarding);
                break;
            case AppCommandId.OpenComposition:
                App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Composition);
                break;
            case AppCommandId.OpenFeatureSearch:
                await ShowFeatureSearchAsync();
                break;
            case AppCommandId.ToggleSimpleLayout:
                SetSimpleLayout(!IsSimpleLayout);
                break;
            case AppCommandId.OpenBeauty:
                // OpenBeauty goes to the same Adjustment destination as OpenAdjustment.
                App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Adjustment);
                break;
            case AppCommandId.ShowQuickStart:
                // The guide dialog needs a XamlRoot. If the page is not attached, the quick start
                // is skipped without a message.
                var root = this.XamlRoot;
                if (root is not null)
                    await FirstRunGuideDialog.ShowAsync(root, this, FirstRunAudience.Replay, 0);
                break;
            case AppCommandId.Exit:
                App.MainWindow?.Close();
                break;
        }
    }

    /// <summary>
    /// Does the UI side of a navigation request. Only the Pro destination uses featureMessage, the
    /// purchase callback, reconcilePurchaseOnLoad and planFocus.
    /// </summary>
    internal async Task PresentDesktopNavigationAsync(
        DesktopNavigationDestination destination,
        string? featureMessage = null,
        PurchaseCompletionCallback? purchaseCompletionCallback = null,
        bool reconcilePurchaseOnLoad = false,
        WindowsMembershipTier? planFocus = null)
    {
        // A request made before Loaded, or while the page has no XamlRoot, is dropped rather than
        // queued, because the dialogs below need a root to attach to.
        if (!IsLoaded || XamlRoot is null)
        {
            return;
        }
        switch (destination)
        {
            case DesktopNavigationDestination.Settings:
                // The sidebar is made visible before a section inside it is opened.
                EnsureSidebarVisible();
                SettingsSidebar.OpenDeviceSystem();
                break;
            case DesktopNavigationDestination.Adjustment:
                // When the capture picture cannot be edited, the toast shows the view model's
                // PictureControlScope text and the adjustment panel stays closed.
                if (!ViewModel.CanEditCapturePicture)
                {
                    ViewModel.ShowToast(ViewModel.PictureControlScope);
                }
                else
                {
                    EnsureSidebarVisible();
                    SettingsSidebar.OpenAdjustment();
                }
                break;
            case DesktopNavigationDestination.Account:
                await ShowAccountCenterAsync();
                break;
            case DesktopNavigationDestination.Pro:
                await ProMembershipDialog.ShowFlowAsync(
                    XamlRoot,
                    ViewModel,
                    reconcilePurchaseOnLoad: reconcilePurchaseOnLoad,
                    purchaseCompletionCallback: purchaseCompletionCallback,
                    featureMessage: featureMessage,
                    planFocus: planFocus);
                break;
            case DesktopNavigationDestination.Link:
                await SettingsSidebar.ShowAndroidPhoneSourceAsync();
                break;
            case DesktopNavigationDestination.LightStudio:
                // Light Studio is refused in director mode with the same toast that the command
                // policy uses.
                if (ViewModel.IsDirectorMode)
                {
                    ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
                }
                else
                {
                    // The feature is marked as seen before the sidebar opens the LUT studio.
                    ViewModel.MarkLightStudioSeen();
                    EnsureSidebarVisible();
                    SettingsSidebar.OpenLutStudio();
                }
                break;
            case DesktopNavigationDestination.Guide:
                await V2FeatureGuideDialog.ShowAsync(
                    XamlRoot,
                    V2GuideFeature.director);
                break;
            case DesktopNavigationDestination.Onboarding:
                // The onboarding dialog gets its XamlRoot before it is shown, because a dialog
                // without one cannot display.
                var review = new OnboardingDialog(ViewModel)
                {
                    XamlRoot = XamlRoot
                };
                await DialogHelper.ShowAsync(review);
                // The chosen feature's guide opens only when the dialog was completed explicitly
                // and it reports a StartingFeature. Dismissing the dialog leads nowhere further.
                if (review.CompletedExplicitly && review.StartingFeature is { } feature)
                {
                    await OpenV2GuideFeatureAsync(feature);
                }
                break;
            case DesktopNavigationDestination.Composition:
                EnsureSidebarVisible();
                // The sidebar may have just been made visible. UpdateLayout forces a layout pass
                // so MonitoringToolsAnchor has a current position before the tools are placed
                // against it.
                SettingsSidebar.UpdateLayout();
                ShowMonitoringTools(SettingsSidebar.MonitoringToolsAnchor);
                break;
        }
    }

    private void ShowMonitoringTools(FrameworkElement anchor)
    {
        // This check repeats the director-mode guard because this method can be reached by
        // navigation without going through the command policy.
        if (ViewModel.IsDirectorMode)
        {
            ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
            return;
        }
        MonitoringTools.ShowTools(anchor);
    }

    private async Task ShowAccountCenterAsync()
    {
        // Content.XamlRoot is read again after the first dialog, because the page may have been
        // detached while that dialog was awaited.
        var xamlRoot = Content.XamlRoot;
        if (xamlRoot is null)
        {
            return;
        }
        var account = new AccountCenterDialog(xamlRoot, ViewModel);
        await DialogHelper.ShowAsync(account);
        // The Pro flow opens only after the account dialog has closed. WinUI allows one
        // ContentDialog open at a time, so the two dialogs run in sequence.
        if (account.MembershipComparisonRequested && Content.XamlRoot is not null)
        {
            await ProMembershipDialog.ShowFlowAsync(Content.XamlRoot, ViewModel);
        }
    }

    internal async Task HandlePurchaseCompletedAsync(
        PurchaseCompletionCallback? callback = null)
    {
        // The pattern captures a non-null root. If the page is not attached, the method returns
        // silently and shows no dialog.
        if (Content.XamlRoot is not XamlRoot xamlRoot) return;
        // reconcilePurchaseOnLoad is true here, so the Pro flow reconciles the purchase as it
        // loads. The caller's callback is passed through unchanged.
        await ProMembershipDialog.ShowFlowAsync(
            xamlRoot,
            ViewModel,
            reconcilePurchaseOnLoad: true,
            purchaseCompletionCallback: callback);
    }


    private void OnCompactPreviewClick(object sender, RoutedEventArgs e)
    {
        App.MainWindow?.ToggleCompactPreview();
    }

    private void OnCompactRestoreClick(object sender, RoutedEventArgs e)
    {
        App.MainWindow?.ExitCompactPreview();
    }

    private void OnCompactPinClick(object sender, RoutedEventArgs e)
    {
        App.MainWindow?.ToggleCompactPreviewPin();
    }

    /// <summary>
    /// Exposes the named XAML element read-only to callers outside the page.
    /// </summary>
    public FrameworkElement CompactDragRegionAccess => CompactDragRegion;

    public void ApplyCompactPreviewMode(bool enabled, bool pinned)
    {
        // The director compact state is restored only when leaving compact preview, and before
        // _isCompactPreviewMode is cleared.
        if (!enabled)
        {
            RestoreDirectorCompactPreview();
        }
        _isCompactPreviewMode = enabled;
        CompactWindowControls.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        CompactDragRegion.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        // Banners are visible only when the page is neither in compact preview nor in game mode.
        BannersStack.Visibility = enabled || ViewModel.IsGameMode
            ? Visibility.Collapsed
            : Visibility.Visible;
        // This call comes after _isCompactPreviewMode is updated, so the width is applied with the
        // new flag already set.
        ApplySidebarWidth();
        CompactPinButton.IsChecked = pinned;
        AutomationProperties.SetName(PreviewStage, L10n.L("compact_preview/accessibility"));
        Bindings.Update();
        // The toolbar layout is re-applied only on exit. While compact, ApplyToolbarLayout returns
        // at once, so calling it there would do nothing.
        if (!enabled)
        {
            ApplyToolbarLayout(ActualWidth);
        }
    }

    public void SetCompactCaptionInset(double rightInsetLogical)
    {
        // An inset that is non-finite, zero or negative falls back to 96. For example, 96 gives
        // the controls a right margin of 106 and the drag region 180. An inset of 138 gives 148
        // and 222.
        var inset = double.IsFinite(rightInsetLogical) && rightInsetLogical > 0
            ? rightInsetLogical
            : 96;
        CompactWindowControls.Margin = new Thickness(
            0, 6, 10 + inset, 0);
        CompactDragRegion.Margin = new Thickness(
            0,
            0,
            84 + inset,
            0);
    }

    public void UpdateCompactPreviewPin(bool pinned)
    {
        CompactPinButton.IsChecked = pinned;
        Bindings.Update();
    }

    /// <summary>
    /// Picks the toolbar layout mode and the text policy for a logical width. It returns early in
    /// compact preview, which is why ApplyCompactPreviewMode calls it again on exit.
    /// </summary>
    public void ApplyToolbarLayout(double logicalWidth)
    {
        if (_isCompactPreviewMode)
        {
            // Compact preview uses a fixed immersive toolbar. Restoring the window
            // must re-apply the standard layout contract.
            return;
        }

        // Recompute the rail on every real Settings column transition. Resize does
        // not need a second resize handler, and the initial XAML value cannot remain
        // one logical entry larger than the shared policy.
        ApplySidebarWidth(logicalWidth);
        // Bindings.Update runs only when the layout mode actually changes, so plain resizes within
        // one mode do not refresh every binding.
        var layout = WindowPresentationPolicy.GetToolbarLayout(logicalWidth);
        if (_toolbarLayoutMode != layout)
        {
            _toolbarLayoutMode = layout;
            Bindings.Update();
        }

        // The Compact mode gets the wider bounds. The combo box is 130 to 200 in Compact and 104
        // to 150 in other modes, and the phone source button is 150 to 240 versus 104 to 150.
        DeviceComboBox.MinWidth = layout == ToolbarLayoutMode.Compact ? 130 : 104;
        DeviceComboBox.MaxWidth = layout == ToolbarLayoutMode.Compact ? 200 : 150;
        PhoneSourceIdentityButton.MinWidth =
            layout == ToolbarLayoutMode.Compact ? 150 : 104;
        PhoneSourceIdentityButton.MaxWidth =
            layout == ToolbarLayoutMode.Compact ? 240 : 150;
        ToolbarLayoutGrid.Padding = layout == ToolbarLayoutMode.Compact
            ? new Thickness(12, 4, 12, 4)
            : new Thickness(8, 3, 8, 3);
        ToolbarPrimaryPanel.Spacing = ToolbarActionPanel.Spacing = ToolbarWindowPanel.Spacing =
            layout == ToolbarLayoutMode.Compact ? 4 : 2;
        // All three panels are reset to row 0, in columns 0, 1 and 2, each spanning one column.
        // This gives every measurement below the same arrangement.
        Grid.SetRow(ToolbarPrimaryPanel, 0);
        Grid.SetColumn(ToolbarPrimaryPanel, 0);
        Grid.SetColumnSpan(ToolbarPrimaryPanel, 1);
        Grid.SetRow(ToolbarActionPanel, 0);
        Grid.SetColumn(ToolbarActionPanel, 1);
        Grid.SetColumnSpan(ToolbarActionPanel, 1);
        Grid.SetRow(ToolbarWindowPanel, 0);
        Grid.SetColumn(ToolbarWindowPanel, 2);
        Grid.SetColumnSpan(ToolbarWindowPanel, 1);

        // Each measurement applies its own text visibility, from full content down to icons only.
        // When these five calls finish, the toolbar is left in the icon-only state.
        var fullWidth = MeasureToolbarRequiredWidth(WindowPresentationPolicy.FullToolbarContent);
        var noStatusWidth = MeasureToolbarRequiredWidth(
            WindowPresentationPolicy.ToolbarWithoutStatus);
        var noSecondaryWidth = MeasureToolbarRequiredWidth(
            WindowPresentationPolicy.ToolbarWithoutSecondaryText);
        var primaryOnlyWidth = MeasureToolbarRequiredWidth(
            WindowPresentationPolicy.ToolbarWithPrimaryTextOnly);
        var iconOnlyWidth = MeasureToolbarRequiredWidth(
            WindowPresentationPolicy.IconOnlyToolbarContent);
        // Initial Loaded/SizeChanged can arrive before AppWindow has reported a
        // physical size. ActualWidth is already logical, so it serves as the fallback.
        var availableLogicalWidth = double.IsFinite(logicalWidth) && logicalWidth > 0
            ? logicalWidth
            : ActualWidth;
        // The widths are passed from most to least content, along with the previous policy, so the
        // chosen policy can depend on the last choice as well as on the available width.
        _toolbarContentPolicy = WindowPresentationPolicy.SelectToolbarContent(
            availableLogicalWidth,
            fullWidth,
            noStatusWidth,
            noSecondaryWidth,
            primaryOnlyWidth,
            iconOnlyWidth,
            _toolbarContentPolicy,
            24);
        // This step is required because the last measurement left icon-only visibility applied.
        // Without it, the toolbar would stay icon-only whatever policy was chosen.
        ApplyToolbarTextVisibility(_toolbarContentPolicy);
    }

    /// <summary>
    /// Applies a candidate policy, invalidates, and measures the panels with infinite space, so
    /// each DesiredSize is its natural width. The sum adds the grid's horizontal padding. For
    /// example, padding 12 plus 12 and panels of 300, 200 and 150 give 674.
    /// </summary>
    private double MeasureToolbarRequiredWidth(ToolbarContentPolicy content)
    {
        ApplyToolbarTextVisibility(content);
        // Every descendant is invalidated first. A panel whose measure is still valid can return
        // its cached DesiredSize from before the text visibility changed.
        InvalidateToolbarMeasure(ToolbarPrimaryPanel);
        InvalidateToolbarMeasure(ToolbarActionPanel);
        InvalidateToolbarMeasure(ToolbarWindowPanel);
        var measurementSize = new Size(
            double.PositiveInfinity,
            double.PositiveInfinity);
        ToolbarPrimaryPanel.Measure(measurementSize);
        ToolbarActionPanel.Measure(measurementSize);
        ToolbarWindowPanel.Measure(measurementSize);
        return ToolbarLayoutGrid.Padding.Left
            + ToolbarLayoutGrid.Padding.Right
            + ToolbarPrimaryPanel.DesiredSize.Width
            + ToolbarActionPanel.DesiredSize.Width
            + ToolbarWindowPanel.DesiredSize.Width;
    }

    private static void InvalidateToolbarMeasure(DependencyObject root)
    {
        // The walk is depth-first and recursive, so each child is invalidated before its parent.
        for (var index = 0; index < Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(root); index++)
        {
            InvalidateToolbarMeasure(Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, index));
        }
        if (root is UIElement element)
        {
            element.InvalidateMeasure();
        }
    }

    private void ApplyToolbarTextVisibility(ToolbarContentPolicy content)
    {
        // Texts fall into three groups, each switched by one policy flag: primary, secondary and
        // status. The window-action texts are handled further down.
        var primaryText = content.ShowPrimaryActionText ? Visibility.Visible : Visibility.Collapsed;
        var secondaryText = content.ShowSecondaryActionText
            ? Visibility.Visible
            : Visibility.Collapsed;
        var statusText = content.ShowStatusDetails ? Visibility.Visible : Visibility.Collapsed;

        ScreenshotToolbarText.Visibility = primaryText;
        GifToolbarText.Visibility = primaryText;
        LightStudioToolbarText.Visibility = primaryText;
        PririliaLinkToolbarText.Visibility = primaryText;
        PririliaLinkStatsSummaryText.Visibility = primaryText;
        BrandBadgeTextBlock.Visibility = primaryText;
        RecordToolbarText.Visibility = primaryText;
        PauseToolbarText.Visibility = primaryText;
        ReplayToolbarText.Visibility = primaryText;
        ModeSwitchToolbarText.Visibility = secondaryText;
        DirectorProgramToolsToolbarText.Visibility = primaryText;
        HighlightToolbarText.Visibility = secondaryText;
        VolumeToolbarText.Visibility = secondaryText;
        RefreshToolbarText.Visibility = secondaryText;
        ModeStatusToolbarText.Visibility = statusText;
        // The game timer text shows only when status details are allowed and HasGameTimerToolbar
        // is already Visible.
        GameTimerToolbarTextBlock.Visibility = content.ShowStatusDetails
            && HasGameTimerToolbar == Visibility.Visible
            ? Visibility.Visible
            : Visibility.Collapsed;
        // The fit/fill, fullscreen and account texts, and the membership badge, follow their own
        // window-action flag, separate from the other groups.
        var windowText = content.ShowWindowActionText
            ? Visibility.Visible
            : Visibility.Collapsed;
        FitFillToolbarText.Visibility = windowText;
        FullscreenToolbarText.Visibility = windowText;
        ToolbarAccountText.Visibility = windowText;
        ToolbarMembershipBadge.Visibility = windowText;
    }

    private void EnsureSidebarVisible()
    {
        SetSidebarVisibility(true);
    }

    /// <summary>
    /// The flag, the toggle's checked state, the rail width and the bindings are updated together
    /// here, so every caller leaves them consistent.
    /// </summary>
    private void SetSidebarVisibility(bool isVisible)
    {
        _sidebarVisible = isVisible;
        SidebarToggle.IsChecked = isVisible;
        ApplySidebarWidth();
        Bindings.Update();
    }

    private void OnSidebarToggleClick(object sender, RoutedEventArgs e)
    {
        // IsChecked is nullable, and a null value counts as hidden.
        SetSidebarVisibility(SidebarToggle.IsChecked == true);
    }

    private void OnToolbarAppCommandClick(object sender, RoutedEventArgs e)
    {
        // The button's Tag must hold an AppCommandId name. This TryParse overload is
        // case-sensitive and also accepts numeric strings. Any tag that does not parse is ignored.
        if (sender is FrameworkElement element
            && element.Tag is string tag
            && Enum.TryParse(tag, out AppCommandId command))
        {
            ExecuteAppCommand(command);
        }
    }

    private void OnDirectorProgramToolsClick(object sender, RoutedEventArgs e)
    {
        // Program tools need both director mode and an existing studio workspace. Otherwise a
        // toast is shown and nothing opens.
        if (!ViewModel.IsDirectorMode || _studioWorkspace == null)
        {
            ViewModel.ShowToast(StudioText.Key("s_df0c55e211"));
            return;
        }
        // The tools are anchored to the clicked element when the sender is a FrameworkElement, and
        // otherwise to the toolbar's program tools button.
        _studioWorkspace.ShowProgramTools(
            sender as FrameworkElement ?? ToolbarDirectorProgramToolsButton);
    }

}

/*
 * Turns app commands into view-model commands, window actions or navigation requests, and shows
 * each navigation destination as a sidebar tab, a sidebar section or a dialog. The page also
 * switches between the normal shell and the compact preview, and lays out the toolbar. To lay out
 * the toolbar, the page measures it under five text-visibility sets and lets
 * WindowPresentationPolicy choose one. The fields _sidebarVisible, _isCompactPreviewMode,
 * _toolbarLayoutMode and _toolbarContentPolicy hold this state across calls, and Bindings.Update
 * is called after they change so x:Bind expressions pick up the new values. Toolbar layout is
 * skipped while compact preview is on, and it runs again when compact preview ends.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using DispatcherQueueHandler = Microsoft.UI.Dispatching.DispatcherQueueHandler;

namespace SelvoNor.Views
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// The director policy is checked before anything else, so a command refused in the current
        /// mode only shows a toast. Director-only commands are handed to the studio window. The
        /// rest are dispatched by the switch, and any value not listed there does nothing.
        /// </summary>
        private async Task ExecuteAppCommandAsync(AppCommandId command)
        {
            if (!DirectorCommandPolicy.CanExecute(command, ViewModel.IsDirectorMode))
            {
                ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
                return;
            }
            if (DirectorCommandPolicy.IsDirectorCommand(command))
            { await SelvoNor.Studio.StudioWindow.ExecuteDirectorCommandAsync(ViewModel, command); return; }

            switch (command)
            {
                case AppCommandId.ToggleRecording:
                    ViewModel.ToggleRecordingCommand.Execute(null);
                    break;
                case AppCommandId.TogglePreviewFit:
                    OnFitFillClick(this, new RoutedEventArgs());
                    break;
                case AppCommandId.TakeScreenshot:
                    ViewModel.TakeScreenshotCommand.Execute(null);
                    break;
                // Compact preview is exited before game mode is toggled, so the toggle always acts
                // on the normal window layout.
                case AppCommandId.ToggleFullscreen:
                    var fullscreenWindow = App.MainWindow;
                    if (fullscreenWindow?.IsCompactPreviewMode == true)
                    {
                        fullscreenWindow.ExitCompactPreview();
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
                // Flips the current sidebar state and goes through SetSidebarVisibility, so the
                // toggle button, the width and the bindings stay in step.
                case AppCommandId.ToggleSidebar:
                    SetSidebarVisibility(!_sidebarVisible);
                    break;
                case AppCommandId.ToggleHud:
                    HudOverlay.ToggleHud(true);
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
                // In compact preview this command toggles the compact pin instead of the view
                // model's IsAlwaysOnTop, so the same shortcut follows whichever window mode is
                // active.
                case AppCommandId.ToggleAlwaysOnTop:
                    if (App.MainWindow?.IsCompactPreviewMode == true)
                        App.MainWindow.ToggleCompactPreviewPin();
                    else
                        ViewModel.IsAlwaysOnTop = !ViewModel.IsAlwaysOnTop;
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
                // The combo box is focused before its drop-down is opened, so keyboard input goes
                // to the list that has just opened.
                case AppCommandId.SelectDevice:
                    DeviceComboBox.Focus(FocusState.Programmatic);
                    DeviceComboBox.IsDropDownOpen = true;
                    break;
                case AppCommandId.OpenAndroidPhoneSource:
                    App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Link);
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
                    await ViewModel.TriggerInAppUpdateAsync(false, false);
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
                    App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.LightStudio);
                    break;
                case AppCommandId.ShowV2Guide:
                    App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Guide);
                    break;
                case AppCommandId.ReviewOnboarding:
                    App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Onboarding);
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
                // Goes to the same Adjustment destination as OpenAdjustment, so it is subject to
                // the same picture-editing check.
                case AppCommandId.OpenBeauty:
                    App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Adjustment);
                    break;
                case AppCommandId.ShowQuickStart:
                    // The quick-start dialog needs a XamlRoot to attach to, so without one the
                    // command is silently skipped.
                    if (XamlRoot is { } quickStartRoot)
                        await FirstRunGuideDialog.ShowAsync(quickStartRoot, this, FirstRunAudience.Replay, 0);
                    break;
                case AppCommandId.Exit:
                    App.MainWindow?.Close();
                    break;
            }
        }

        /// <summary>
        /// Returns without doing anything if the page is not loaded or has no XamlRoot, because
        /// every branch either changes visual state or opens a dialog. Among the optional
        /// arguments, only the Pro destination passes on featureMessage,
        /// purchaseCompletionCallback, reconcilePurchaseOnLoad and planFocus.
        /// </summary>
        internal async Task PresentDesktopNavigationAsync(
            DesktopNavigationDestination destination,
            string? featureMessage = null,
            PurchaseCompletionCallback? purchaseCompletionCallback = null,
            bool reconcilePurchaseOnLoad = false,
            WindowsMembershipTier? planFocus = null)
        {
            if (!IsLoaded || XamlRoot is null)
                return;

            switch (destination)
            {
                // Selects hub tab 2 before opening the device and system section, so the section
                // is on the tab the user sees.
                case DesktopNavigationDestination.Settings:
                    EnsureSidebarVisible();
                    V21HubCoordinator.SelectTab(2);
                    SettingsSidebar.OpenDeviceSystem();
                    break;
                case DesktopNavigationDestination.Adjustment:
                    // When the capture picture can't be edited, the toast shows the text of
                    // PictureControlScope and the sidebar is left as it was.
                    if (!ViewModel.CanEditCapturePicture)
                    {
                        ViewModel.ShowToast(ViewModel.PictureControlScope);
                        break;
                    }
                    EnsureSidebarVisible();
                    // With the single hub active, adjustments are on hub tab 0. Otherwise the
                    // sidebar opens its own adjustment section.
                    if (IsV21SingleHubActive)
                        V21HubCoordinator.SelectTab(0);
                    else
                        SettingsSidebar.OpenAdjustment();
                    break;
                case DesktopNavigationDestination.Account:
                    await ShowAccountCenterAsync();
                    break;
                case DesktopNavigationDestination.Pro:
                    await ProMembershipDialog.ShowFlowAsync(
                        XamlRoot, ViewModel, reconcilePurchaseOnLoad, purchaseCompletionCallback,
                        featureMessage, false, planFocus);
                    break;
                case DesktopNavigationDestination.Link:
                    await ShowLinkHubAsync();
                    break;
                case DesktopNavigationDestination.LightStudio:
                    // Director mode is checked before MarkLightStudioSeen, so the studio is only
                    // marked as seen when it actually opens.
                    if (ViewModel.IsDirectorMode)
                    {
                        ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
                        break;
                    }
                    ViewModel.MarkLightStudioSeen();
                    EnsureSidebarVisible();
                    V21HubCoordinator.SelectTab(2);
                    SettingsSidebar.OpenLutStudio();
                    break;
                case DesktopNavigationDestination.Guide:
                    await V2FeatureGuideDialog.ShowAsync(XamlRoot, V2GuideFeature.director);
                    break;
                case DesktopNavigationDestination.Onboarding:
                    var review = new OnboardingDialog(ViewModel)
                    { XamlRoot = XamlRoot };
                    await DialogHelper.ShowAsync(review);
                    // A feature guide follows only when the user finished onboarding explicitly
                    // and a starting feature was chosen. Dismissing the dialog ends the flow.
                    if (review.CompletedExplicitly && review.StartingFeature is { } feature)
                        await OpenV2GuideFeatureAsync(feature);
                    break;
                case DesktopNavigationDestination.Composition:
                    EnsureSidebarVisible();
                    V21HubCoordinator.SelectTab(2);
                    // The diagnostics section is revealed and UpdateLayout forces a layout pass,
                    // so MonitoringToolsAnchor has been laid out before the tools are shown
                    // against it.
                    SettingsSidebar.RevealDiagnosticsSection?.Invoke();
                    SettingsSidebar.UpdateLayout();
                    ShowMonitoringTools(SettingsSidebar.MonitoringToolsAnchor);
                    break;
            }
        }

        /// <summary>
        /// Monitoring tools are refused in director mode with the same toast used for other
        /// single-view-only actions.
        /// </summary>
        private void ShowMonitoringTools(FrameworkElement anchor)
        {
            if (ViewModel.IsDirectorMode)
            {
                ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
                return;
            }
            MonitoringTools.ShowTools(anchor);
        }

        private async Task ShowAccountCenterAsync()
        {
            // Uses the XamlRoot of the page content and skips the account dialog when there is
            // none.
            var root = Content.XamlRoot;
            if (root is null)
                return;
            var account = new AccountCenterDialog(root, ViewModel);
            await DialogHelper.ShowAsync(account);
            // XamlRoot is read again after the dialog closes, and the pricing flow opens only if
            // the user asked for a membership comparison and a root is still available.
            if (account.MembershipComparisonRequested && Content.XamlRoot is { } pricingRoot)
                await ProMembershipDialog.ShowFlowAsync(pricingRoot, ViewModel);
        }

        /// <summary>
        /// Reopens the Pro flow with the third argument set to true. In the call inside
        /// PresentDesktopNavigationAsync, that position is reconcilePurchaseOnLoad, so the flow
        /// starts by reconciling the purchase. Nothing happens without a XamlRoot.
        /// </summary>
        internal async Task HandlePurchaseCompletedAsync(PurchaseCompletionCallback? callback = null)
        {
            if (Content.XamlRoot is not { } root)
                return;
            await ProMembershipDialog.ShowFlowAsync(
                root,
                ViewModel,
                true,
                callback);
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
        /// Makes the XAML-named CompactDragRegion element available outside the page.
        /// </summary>
        public FrameworkElement CompactDragRegionAccess => CompactDragRegion;

        /// <summary>
        /// Switches the shell between the normal layout and the compact preview.
        /// </summary>
        public void ApplyCompactPreviewMode(bool enabled, bool pinned)
        {
            // The director compact preview is restored while _isCompactPreviewMode still holds its
            // old value, and only when compact mode is being turned off.
            if (!enabled) RestoreDirectorCompactPreview();
            _isCompactPreviewMode = enabled;
            CompactWindowControls.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            CompactDragRegion.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            // Banners are hidden in compact preview and in game mode. They show only when neither
            // is active.
            BannersStack.Visibility = enabled || ViewModel.IsGameMode
                ? Visibility.Collapsed
                : Visibility.Visible;
            ApplySidebarWidth();
            CompactPinButton.IsChecked = pinned;
            AutomationProperties.SetName(
                PreviewStage,
                L10n.L("compact_preview/accessibility"));
            // Refreshes the x:Bind expressions so they see the new _isCompactPreviewMode and pin
            // state.
            Bindings.Update();

            // ApplyToolbarLayout does nothing while compact mode is on, so on leaving it the
            // toolbar is laid out again for the current ActualWidth.
            if (!enabled)
                ApplyToolbarLayout(ActualWidth);
        }

        public void SetCompactCaptionInset(double rightInsetLogical)
        {
            // The right inset reserves room for the window caption buttons.
            double reserved = double.IsFinite(rightInsetLogical) && rightInsetLogical > 0
                ? rightInsetLogical
                : 96;
            CompactWindowControls.Margin = new Thickness(0, 6, 10 + reserved, 0);
            CompactDragRegion.Margin = new Thickness(0, 0, 84 + reserved, 0);
        }

        public void UpdateCompactPreviewPin(bool pinned)
        {
            CompactPinButton.IsChecked = pinned;
            Bindings.Update();
        }

        public void ApplyToolbarLayout(double logicalWidth)
        {
            // In compact preview the toolbar is hidden. ApplyCompactPreviewMode calls this method
            // again on exit.
            if (_isCompactPreviewMode) return;
            ApplySidebarWidth(logicalWidth);

            var layout = WindowPresentationPolicy.GetToolbarLayout(logicalWidth);
            // Bindings.Update runs only when the layout mode actually changes, which avoids a
            // refresh of every binding on each resize.
            if (_toolbarLayoutMode != layout)
            {
                _toolbarLayoutMode = layout;
                Bindings.Update();
            }

            // Wide layout uses larger minimum and maximum widths for the source pickers. Every
            // other layout mode gets the narrower pair.
            DeviceComboBox.MinWidth = layout == ToolbarLayoutMode.Wide ? 130 : 104;
            DeviceComboBox.MaxWidth = layout == ToolbarLayoutMode.Wide ? 200 : 150;
            PhoneSourceIdentityButton.MinWidth = layout == ToolbarLayoutMode.Wide ? 150 : 104;
            PhoneSourceIdentityButton.MaxWidth = layout == ToolbarLayoutMode.Wide ? 240 : 150;
            ToolbarLayoutGrid.Padding = layout == ToolbarLayoutMode.Wide
                ? new Thickness(12, 4, 12, 4)
                : new Thickness(8, 3, 8, 3);
            ToolbarPrimaryPanel.Spacing = ToolbarActionPanel.Spacing = ToolbarWindowPanel.Spacing = layout == ToolbarLayoutMode.Wide ? 4 : 2;

            // All three panels are reset to row 0, in columns 0, 1 and 2, each spanning one
            // column, before any measuring happens.
            Grid.SetRow(ToolbarPrimaryPanel, 0);
            Grid.SetColumn(ToolbarPrimaryPanel, 0);
            Grid.SetColumnSpan(ToolbarPrimaryPanel, 1);
            Grid.SetRow(ToolbarActionPanel, 0);
            Grid.SetColumn(ToolbarActionPanel, 1);
            Grid.SetColumnSpan(ToolbarActionPanel, 1);
            Grid.SetRow(ToolbarWindowPanel, 0);
            Grid.SetColumn(ToolbarWindowPanel, 2);
            Grid.SetColumnSpan(ToolbarWindowPanel, 1);

            // Each measurement applies its own text visibility to the live toolbar, so all five
            // widths are taken against the same panel positions and padding. The width of NaN,
            // zero or a negative number falls back to ActualWidth.
            var fullWidth = MeasureToolbarRequiredWidth(WindowPresentationPolicy.FullToolbarContent);
            var compactWidth = MeasureToolbarRequiredWidth(WindowPresentationPolicy.ToolbarWithoutStatus);
            var primaryWidth = MeasureToolbarRequiredWidth(WindowPresentationPolicy.ToolbarWithoutSecondaryText);
            var concisePrimaryWidth = MeasureToolbarRequiredWidth(WindowPresentationPolicy.ToolbarWithPrimaryTextOnly);
            var iconWidth = MeasureToolbarRequiredWidth(WindowPresentationPolicy.IconOnlyToolbarContent);
            var availableWidth = double.IsFinite(logicalWidth) && logicalWidth > 0 ? logicalWidth : ActualWidth;
            // The current policy and the value 24 are passed along with the five measured widths.
            // How they are weighed is decided inside SelectToolbarContent.
            _toolbarContentPolicy = WindowPresentationPolicy.SelectToolbarContent(
                availableWidth,
                fullWidth,
                compactWidth,
                primaryWidth,
                concisePrimaryWidth,
                iconWidth,
                _toolbarContentPolicy,
                24);
            // The last measurement left the icon-only visibility applied, so the chosen policy
            // must be applied again here.
            ApplyToolbarTextVisibility(_toolbarContentPolicy);
        }

        /// <summary>
        /// The subtree is invalidated before measuring, so the Measure calls recompute sizes for
        /// the new text visibility instead of returning earlier results. Measuring with infinite
        /// size gives each panel its natural width. The result is the grid's left and right padding
        /// plus the three panel widths. For example, padding of 12 and 12 with panels of 300, 200
        /// and 150 gives 674.
        /// </summary>
        private double MeasureToolbarRequiredWidth(ToolbarContentPolicy content)
        {
            ApplyToolbarTextVisibility(content);
            InvalidateToolbarMeasure(ToolbarPrimaryPanel);
            InvalidateToolbarMeasure(ToolbarActionPanel);
            InvalidateToolbarMeasure(ToolbarWindowPanel);
            var unlimited = new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity);
            ToolbarPrimaryPanel.Measure(unlimited);
            ToolbarActionPanel.Measure(unlimited);
            ToolbarWindowPanel.Measure(unlimited);
            return ToolbarLayoutGrid.Padding.Left + ToolbarLayoutGrid.Padding.Right +
                   ToolbarPrimaryPanel.DesiredSize.Width + ToolbarActionPanel.DesiredSize.Width + ToolbarWindowPanel.DesiredSize.Width;
        }

        /// <summary>
        /// Walks the visual tree depth-first and invalidates each child before its parent, so every
        /// nested text block is measured again.
        /// </summary>
        private static void InvalidateToolbarMeasure(DependencyObject root)
        {
            for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
            {
                InvalidateToolbarMeasure(VisualTreeHelper.GetChild(root, index));
            }

            if (root is UIElement element)
            {
                element.InvalidateMeasure();
            }
        }

        private void ApplyToolbarTextVisibility(ToolbarContentPolicy content)
        {
            // Toolbar labels fall into four groups: primary, secondary, status and window. Each
            // content policy flag shows or collapses one whole group.
            var primary = content.ShowPrimaryActionText ? Visibility.Visible : Visibility.Collapsed;
            var secondary = content.ShowSecondaryActionText ? Visibility.Visible : Visibility.Collapsed;
            var status = content.ShowStatusDetails ? Visibility.Visible : Visibility.Collapsed;

            ScreenshotToolbarText.Visibility = primary;
            ToolbarScreenshotSourceTag.Visibility = primary;
            GifToolbarText.Visibility = primary;
            PririliaLinkToolbarText.Visibility = primary;
            PririliaLinkStatsSummaryText.Visibility = primary;
            ToolbarV21Pill.SetCompactTextVisible(content.ShowPrimaryActionText);
            BrandBadgeTextBlock.Visibility = primary;
            RecordToolbarText.Visibility = primary;
            ToolbarRecordSourceTag.Visibility = primary;
            PauseToolbarText.Visibility = primary;
            ReplayToolbarText.Visibility = primary;
            ModeSwitchToolbarText.Visibility = secondary;
            DirectorProgramToolsToolbarText.Visibility = primary;
            HighlightToolbarText.Visibility = secondary;
            VolumeToolbarText.Visibility = secondary;
            RefreshToolbarText.Visibility = secondary;
            ModeStatusToolbarText.Visibility = status;
            // The game timer text needs both the status flag and a visible game timer. If either
            // is off, it collapses.
            GameTimerToolbarTextBlock.Visibility = content.ShowStatusDetails && HasGameTimerToolbar == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

            var window = content.ShowWindowActionText ? Visibility.Visible : Visibility.Collapsed;
            FitFillToolbarText.Visibility = window;
            FullscreenToolbarText.Visibility = window;
            ToolbarAccountText.Visibility = window;
            ToolbarMembershipBadge.Visibility = window;
        }

        private void EnsureSidebarVisible()
        {
            SetSidebarVisibility(true);
        }

        /// <summary>
        /// Opens the phone source hub only once the sidebar is in a visual tree. If it isn't, the
        /// sidebar is shown on tab 2, layout is forced, and the method waits up to two seconds for
        /// the sidebar to load. If the sidebar is still not attached after that, the request is
        /// logged and dropped.
        /// </summary>
        private async Task ShowLinkHubAsync()
        {

            if (SettingsSidebar.XamlRoot == null)
            {
                EnsureSidebarVisible();
                V21HubCoordinator.SelectTab(2);
                SettingsSidebar.UpdateLayout();
                await WaitForLoadedAsync(SettingsSidebar, TimeSpan.FromSeconds(2));
                if (SettingsSidebar.XamlRoot == null)
                {
                    Logger.Log("PririliaLink", "Link hub host unavailable; entry ignored");
                    return;
                }
            }

            await SettingsSidebar.ShowAndroidPhoneSourceAsync();
        }

        /// <summary>
        /// Returns at once if the element is already loaded and attached. Otherwise it waits for
        /// whichever comes first, Loaded or the timeout. A timeout does not throw, so callers must
        /// check the element again. TrySetResult handles repeated Loaded events without error, and
        /// the finally block always removes the handler.
        /// </summary>
        private static async Task WaitForLoadedAsync(FrameworkElement element, TimeSpan timeout)
        {
            if (element.IsLoaded && element.XamlRoot != null) return;
            var loaded = new TaskCompletionSource();
            RoutedEventHandler handler = (_, _) => loaded.TrySetResult();
            element.Loaded += handler;
            try { await Task.WhenAny(loaded.Task, Task.Delay(timeout)); }
            finally { element.Loaded -= handler; }
        }

        /// <summary>
        /// The field, the toggle button's checked state, the sidebar width and the bindings are
        /// updated together in this order, so all of them agree on the sidebar state.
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
            // By the time Click is raised, the toggle button has already changed IsChecked, so its
            // new state is the wanted visibility. A null IsChecked counts as hidden.
            SetSidebarVisibility(SidebarToggle.IsChecked == true);
        }

        private void OnToolbarAppCommandClick(object sender, RoutedEventArgs e)
        {
            // The button's string Tag is parsed as an AppCommandId value. A missing, non-string or
            // unrecognised tag is ignored.
            if (sender is FrameworkElement { Tag: string command } &&
                Enum.TryParse<AppCommandId>(command, out var commandId))
            {
                ExecuteAppCommand(commandId);
            }
        }

    }
}

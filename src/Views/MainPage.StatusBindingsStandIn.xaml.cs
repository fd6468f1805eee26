/*
 * Copies page-level properties and view-model values directly onto named toolbar, status-bar and
 * sidebar controls in one pass. Page-level values are applied first, view-model values only when a
 * view model exists, and then each child panel and overlay receives the current view model.
 * Controls keep whatever was last written until this runs again.
 */
namespace SelvoNor.Views
{
    public sealed partial class MainPage : Microsoft.UI.Xaml.Controls.Page
    {
        // 狀態列、工具列與側欄的繫結，對應 XAML 中的 x:Bind。
        private void UpdateStatusBindings()
        {
            // The toolbar and capture status bar share one visibility value, so they show and hide
            // together.
            TopToolbar.Visibility = ToolbarVisibility;
            CaptureStatusBar.Visibility = ToolbarVisibility;
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(CaptureStatusBar, CaptureStatusAutomationName);

            // A null text becomes an empty string, so a missing value clears the display.
            ResolutionTextBlock.Text = ResolutionText ?? string.Empty;
            FpsTextBlock.Text = FpsText ?? string.Empty;
            FpsTextBlock.Foreground = FpsColor;
            SystemClockTextBlock.Text = SystemClockText ?? string.Empty;
            HealthGradeDot.Fill = HealthGradeColor;
            HealthGradeTextBlock.Text = HealthGradeText ?? string.Empty;

            SidebarPanel.Visibility = SidebarVisibility;
            // The hub panel and its sidebar share one visibility value.
            V21HubPanel.Visibility = V21HubVisibility;
            V21HubSidebarPanel.Visibility = V21HubVisibility;
            V21PictureTab.Visibility = V21PictureTabVisibility;
            V21HighlightTab.Visibility = V21HighlightTabVisibility;

            var vm = ViewModel;
            if (vm != null)
            {
                // Without a system monitor, the CPU text is left as it was, not cleared.
                if (vm.SystemMonitor != null)
                {
                    CpuTextBlock.Text = vm.SystemMonitor.CpuDisplay ?? string.Empty;
                }

                StudioOutputStatusTextBlock.Text = vm.StudioOutputStatus ?? string.Empty;
                // The tooltip gets the raw status, which may be null, while the text block gets
                // the empty-string form.
                Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(StudioOutputStatusTextBlock, vm.StudioOutputStatus);

                StudioLiveIndicatorPanel.Visibility = vm.ShowStudioLiveIndicator
                    ? Microsoft.UI.Xaml.Visibility.Visible
                    : Microsoft.UI.Xaml.Visibility.Collapsed;
                StudioCameraIndicatorPanel.Visibility = vm.ShowStudioCameraIndicator
                    ? Microsoft.UI.Xaml.Visibility.Visible
                    : Microsoft.UI.Xaml.Visibility.Collapsed;

                StudioCameraIndicatorTextBlock.Text = vm.StudioCameraIndicator ?? string.Empty;
                StopStudioCameraButton.Content = vm.StopStudioCameraLabel;
                StudioLiveIndicatorTextBlock.Text = vm.StudioLiveIndicator ?? string.Empty;
                StopStudioLiveButton.Content = vm.StopStudioLiveLabel;
                StopStudioLiveButton.IsEnabled = vm.CanStopStudioLive;

                // Each tier badge's visibility is computed from its own access-badge value.
                HighlightTierBadge.Visibility = TierBadgeVisibility(vm.HighlightAccessBadge);
                SilentReplayTierBadge.Visibility = TierBadgeVisibility(vm.SilentReplayAccessBadge);
                ReplayTierBadge.Visibility = TierBadgeVisibility(vm.ReplayAccessBadge);
                GifTierBadge.Visibility = TierBadgeVisibility(vm.GifAccessBadge);
            }

            // This runs outside the null check, so a null view model clears these data contexts
            // and overlay view models.
            PictureTabContent.DataContext = vm;
            HighlightTabContent.DataContext = vm;
            CaptureSystemTabContent.DataContext = vm;
            SidebarContent.DataContext = vm;
            HudOverlay.ViewModel = vm;
            V21HubSidebarPanel.DataContext = vm;
            SourceSwitchBanner.ViewModel = vm;
        }
    }
}

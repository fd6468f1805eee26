using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace SelvoNor.Views
{
    public sealed partial class AndroidPhoneSourceDialog : ContentDialog
    {
        private void BindSegments()
        {
            BindSegments(RoleSelectorBar, RoleTabView, FocusedRoleText,
                (ShareRoleSegment, ShareDesktopTab), (WifiRoleSegment, WifiTab), (UsbRoleSegment, UsbTab));
            BindSegments(ReceiveRouteSelectorBar, ReceiveRouteTabView, null,
                (QuickPairSegment, QuickPairTab), (ManualSegment, ManualTab));
            QuickPairErrorText.RegisterPropertyChangedCallback(TextBlock.TextProperty, (_, _) => UpdateQuickPairErrorPresentation());
            UpdateQuickPairErrorPresentation();
        }

        private void BindSegments(SelectorBar bar, TabView tabs, TextBlock? focusedTitle, params (SelectorBarItem Nav, TabViewItem Tab)[] pairs)
        {
            foreach (var pair in pairs)
            {
                // Visibility, enablement and header changes to a tab must update the role
                // presentation, because FocusRole and capture-card mode change these directly.
                pair.Tab.RegisterPropertyChangedCallback(UIElement.VisibilityProperty, (_, _) => UpdateRolePresentation());
                pair.Tab.RegisterPropertyChangedCallback(Control.IsEnabledProperty, (_, _) => UpdateRolePresentation());
                pair.Tab.RegisterPropertyChangedCallback(TabViewItem.HeaderProperty, (_, _) => UpdateRolePresentation());
            }
            tabs.SelectionChanged += (_, _) =>
            {
                var selected = tabs.SelectedItem as TabViewItem;
                foreach (var pair in pairs) pair.Nav.IsSelected = ReferenceEquals(pair.Tab, selected);
                UpdateRolePresentation();
            };
            bar.SelectionChanged += (_, _) =>
            {
                var selected = bar.SelectedItem;
                // A bar item with no matching tab reassigns the current tab, so the selection
                // stays as it was. Setting a new tab raises the tab view's SelectionChanged, which
                // syncs the bar back.
                foreach (var pair in pairs) tabs.SelectedItem = ReferenceEquals(pair.Nav, selected) ? pair.Tab : tabs.SelectedItem;
                UpdateRolePresentation();
            };
            // Sync once at bind time so the initial state matches the current selection.
            UpdateRolePresentation();
        }

        public bool AIControlRequested { get; private set; }
        internal bool PrimaryUsbSetupRequested { get; private set; }
        /// <summary>
        /// Role selection is ignored while a production receiver is attached.
        /// </summary>
        internal void SelectAdbRole()  { if (!IsProductionReceiver) FocusRole(UsbTab); }
        internal void SelectShareRole() { if (!IsProductionReceiver) FocusRole(ShareDesktopTab); }
        internal void SelectReceiveRole()  { if (!IsProductionReceiver) FocusRole(WifiTab); }
        internal void SelectCaptureCardRole()
        {
            if (IsProductionReceiver) return;
            // Set before FocusRole so the phone control button is hidden for capture-card mode.
            _focusedCaptureCard = true;
            FocusRole(WifiTab);
            WifiTab.Header = L10n.L("pririlia_link/role_capture_card");
            // The header changes after focusing, so the accessible name is refreshed to match it.
            AutomationProperties.SetName(WifiTab, WifiTab.Header?.ToString() ?? "");
            if (WifiTab.Content is UIElement receiveContent) receiveContent.Visibility = Visibility.Collapsed;
            CompatibilityGuideExpander.Header = L10n.L("pririlia_link/capture_card_title");
            CompatibilityGuideExpander.IsExpanded = true;
            CaptureCardPanel.Visibility = Visibility.Visible;
            CaptureCardPanel.IsExpanded = true;
            foreach (var element in new UIElement[] { NewFeatureGuideText, StepsText, CompatibilityGuideSubtitleText,
                CompatibilityWirelessTitleText, CompatibilityWirelessText, CompatibilityDesktopTitleText, CompatibilityDesktopText,
                CompatibilityAndroidTitleText, CompatibilityAndroidText, CompatibilityAppleTitleText, CompatibilityAppleText,
                CompatibilityControlTitleText, CompatibilityControlText, CompatibilityMatrixNoteText })
                element.Visibility = Visibility.Collapsed;
            UpdateRolePresentation();
        }
        private void FocusRole(TabViewItem selected)
        {
            // Only the chosen role's tab stays visible; the others collapse.
            foreach (var tab in new[] { ShareDesktopTab, WifiTab, UsbTab }) ((UIElement)tab).Visibility = ReferenceEquals(tab, selected) ? Visibility.Visible : Visibility.Collapsed;
            PhoneAIButton.Visibility = ReferenceEquals(selected, ShareDesktopTab) || _focusedCaptureCard ? Visibility.Collapsed : Visibility.Visible;
            RoleTabView.SelectedItem = selected;
            UpdateRolePresentation();
        }

        /// <summary>
        /// Callers read this flag after the dialog closes to start remote phone control.
        /// </summary>
        private void OnPhoneAI(object sender, RoutedEventArgs e) { AIControlRequested = true; Hide(); }
        private bool IsProductionReceiver => _productionReceiver != null || _productionSecureReceiver != null;
        /// <summary>
        /// With a production receiver but no status callback, report a stopped, transport-less
        /// status.
        /// </summary>
        private AndroidPhoneSourceStatus DestinationStatus => IsProductionReceiver ? _productionStatus?.Invoke() ?? new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Stopped, null, null, AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false, null, null) : _service.CurrentStatus;
        private PririliaLinkConnectionSnapshot CurrentConnectionMetrics => IsProductionReceiver ? _productionMetrics?.Invoke() ?? new PririliaLinkConnectionSnapshot() : _service.CurrentConnectionMetrics;
    }
}

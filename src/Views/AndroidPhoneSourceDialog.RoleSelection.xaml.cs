using System;
using System.Net.NetworkInformation;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using QRCoder;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog
{
    private void BindSegments()
    {
        BindSegments(RoleSelectorBar, RoleTabView, FocusedRoleText,
            (ShareRoleSegment, ShareDesktopTab),
            (WifiRoleSegment, WifiTab), (UsbRoleSegment, UsbTab));
        // The receive-route pair has no focused-title text, so null is passed for it.
        BindSegments(ReceiveRouteSelectorBar, ReceiveRouteTabView, null,
            (QuickPairSegment, QuickPairTab), (ManualSegment, ManualTab));
        // Reserve the error row's vertical space whether or not there is
        // an error: hiding QuickPairErrorText directly would let the
        // receive StackPanel shrink by one row, and the window teardown
        // then shrinks the whole dialog (and the frozen image behind it).
        QuickPairErrorText.RegisterPropertyChangedCallback(
            TextBlock.TextProperty, (_, _) => UpdateQuickPairErrorLayout());
        // This applies the reserved-row state for the current text, since the callback only fires
        // on later changes.
        UpdateQuickPairErrorLayout();
    }

    public bool AIControlRequested { get; private set; }

    internal bool PrimaryUsbSetupRequested { get; private set; }

    // Selects the USB (ADB) card directly; QuickPair stays the default
    // when the dialog opens normally.
    internal void SelectAdbRole()
    {
        // A dialog bound to a production receiver keeps its card layout unchanged, so every role
        // selector does nothing in that case.
        if (!IsProductionReceiver)
            FocusRole(UsbTab);
    }

    // Selects the QR share card.
    internal void SelectShareRole()
    {
        if (!IsProductionReceiver)
            FocusRole(ShareDesktopTab);
    }

    // "Receive existing stream" selects the Wi-Fi tab.
    internal void SelectReceiveRole()
    {
        if (!IsProductionReceiver)
            FocusRole(WifiTab);
    }

    // Relabels the Wi-Fi tab as the capture card, hides its own content and
    // the general compatibility guide, and shows only the capture-card panel.
    internal void SelectCaptureCardRole()
    {
        if (IsProductionReceiver)
            return;
        // Set this before FocusRole, which reads it to decide whether the AI button is shown.
        _focusedCaptureCard = true;
        FocusRole(WifiTab);
        WifiTab.Header = L10n.L("pririlia_link/role_capture_card");
        AutomationProperties.SetName(WifiTab, WifiTab.Header?.ToString() ?? "");
        if (WifiTab.Content is UIElement captureCard)
            captureCard.Visibility = Visibility.Collapsed;
        CompatibilityGuideExpander.Header = L10n.L("pririlia_link/capture_card_title");
        CompatibilityGuideExpander.IsExpanded = true;
        CaptureCardPanel.Visibility = Visibility.Visible;
        CaptureCardPanel.IsExpanded = true;
        // Hides the general guide text so that the expander, now titled as the capture-card guide,
        // shows only the capture-card panel.
        foreach (UIElement element in new UIElement[]
        {
            NewFeatureGuideText, StepsText, CompatibilityGuideSubtitleText,
            CompatibilityWirelessTitleText, CompatibilityWirelessText,
            CompatibilityDesktopTitleText, CompatibilityDesktopText,
            CompatibilityAndroidTitleText, CompatibilityAndroidText,
            CompatibilityAppleTitleText, CompatibilityAppleText,
            CompatibilityControlTitleText, CompatibilityControlText,
            CompatibilityMatrixNoteText})
            element.Visibility = Visibility.Collapsed;
        UpdateRolePresentation();
    }

    // Single entry for selecting a role card, so the AI-button visibility
    // tracks the actually-selected card.
    private void FocusRole(TabViewItem selected)
    {
        // Only the chosen card stays visible, so the role tabs act as a single focused card
        // instead of a strip the user can switch between.
        foreach (TabViewItem tab in new[] { ShareDesktopTab, WifiTab, UsbTab })
            tab.Visibility = ReferenceEquals(tab, selected)
                ? Visibility.Visible : Visibility.Collapsed;
        // The AI button is hidden for the share card and for capture-card mode. Its visibility is
        // decided here because this is the only place that sets the visible card.
        PhoneAIButton.Visibility = ReferenceEquals(selected, ShareDesktopTab)
                                   || _focusedCaptureCard
            ? Visibility.Collapsed : Visibility.Visible;
        RoleTabView.SelectedItem = selected;
        UpdateRolePresentation();
    }

    private void OnPhoneAI(object sender, RoutedEventArgs e)
    {
        // The flag is set before Hide so that the caller can read it once the dialog closes.
        AIControlRequested = true;
        Hide();
    }

    private bool IsProductionReceiver =>
        _productionReceiver != null || _productionSecureReceiver != null;
    /// <summary>
    /// Without a status delegate, a production receiver reports a stopped status with no transport.
    /// </summary>
    private AndroidPhoneSourceStatus DestinationStatus =>
        IsProductionReceiver
            ? _productionStatus?.Invoke() ?? new AndroidPhoneSourceStatus(
                AndroidPhoneSourceState.Stopped, null, null, AndroidPhoneSourceTransport.None,
                AndroidPhoneAudioState.Unknown, false, null)
            : _service.CurrentStatus;
    private PririliaLinkConnectionSnapshot CurrentConnectionMetrics =>
        IsProductionReceiver
            ? _productionMetrics?.Invoke() ?? new PririliaLinkConnectionSnapshot()
            : _service.CurrentConnectionMetrics;
}

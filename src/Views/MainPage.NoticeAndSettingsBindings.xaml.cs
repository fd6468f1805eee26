/*
 * Wires notice banners and settings controls to page data through bindings made in code rather
 * than in markup. Banner visibility and text come from one-way bindings whose source is the page
 * itself, with paths that either name page properties or reach into its ViewModel. The three
 * settings controls get the same kind of one-way binding from the ViewModel. Each of them also
 * registers a property-changed callback that copies user changes back, so data flows both ways.
 * Every binding here goes through the shared BindToPage helper.
 */
using CommunityToolkit.WinUI.Controls;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Storage;
using Windows.System;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using WinRT;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    private void ApplyNoticeBannerBindings(
        Border obsConflictBanner,
        Border fourKUsb3GuidanceBanner,
        Border recommend4kBanner,
        Border hardwareGiftPrompt,
        TextBlock hardwareGiftPromptBodyText,
        TextBlock hardwareGiftPromptDismissText,
        TextBlock hardwareGiftPromptClaimText,
        Button recommend4kDismissButton,
        TextBlock dontShowAgain4kText,
        TextBlock switchTo4kText,
        TextBlock recommend4kTitleText,
        TextBlock recommend4kBodyText,
        Button fourKUsb3GuidanceDismissButton,
        TextBlock fourKUsb3GuidanceBodyText,
        Button obsConflictDismissButton,
        TextBlock preemptObsText,
        TextBlock obsConflictTitleText,
        TextBlock obsConflictMessageText)
    {
        // Each banner's Visibility follows its page property, so a banner is shown or hidden by
        // changing that property, not the element.
        BindToPage(obsConflictBanner, UIElement.VisibilityProperty, "ObsConflictBannerVisibility");
        BindToPage(fourKUsb3GuidanceBanner, UIElement.VisibilityProperty, "FourKUsb3GuidanceVisibility");
        BindToPage(recommend4kBanner, UIElement.VisibilityProperty, "Recommend4kBannerVisibility");
        BindToPage(hardwareGiftPrompt, UIElement.VisibilityProperty, "HardwareGiftPromptVisibility");

        BindToPage(hardwareGiftPromptBodyText, TextBlock.TextProperty, "HardwareGiftPromptBody");
        BindToPage(hardwareGiftPromptDismissText, TextBlock.TextProperty, "HardwareGiftPromptDismissLabel");
        BindToPage(hardwareGiftPromptClaimText, TextBlock.TextProperty, "HardwareGiftPromptClaimLabel");

        // The accessible name and the tooltip read the same property, so screen readers announce
        // the same text that sighted users see on hover.
        BindToPage(recommend4kDismissButton, AutomationProperties.NameProperty, "Recommend4kDismissTooltip");
        BindToPage(recommend4kDismissButton, ToolTipService.ToolTipProperty, "Recommend4kDismissTooltip");
        BindToPage(dontShowAgain4kText, TextBlock.TextProperty, "DontShowAgain4kLabel");
        BindToPage(switchTo4kText, TextBlock.TextProperty, "SwitchTo4kLabel");
        BindToPage(recommend4kTitleText, TextBlock.TextProperty, "Recommend4kTitle");
        BindToPage(recommend4kBodyText, TextBlock.TextProperty, "Recommend4kBody");

        // This banner reuses the 4K recommendation's dismiss text instead of having a property of
        // its own.
        BindToPage(fourKUsb3GuidanceDismissButton, AutomationProperties.NameProperty, "Recommend4kDismissTooltip");
        BindToPage(fourKUsb3GuidanceDismissButton, ToolTipService.ToolTipProperty, "Recommend4kDismissTooltip");
        BindToPage(fourKUsb3GuidanceBodyText, TextBlock.TextProperty, "FourKUsb3GuidanceBody");

        BindToPage(obsConflictDismissButton, AutomationProperties.NameProperty, "DismissTooltip");
        BindToPage(obsConflictDismissButton, ToolTipService.ToolTipProperty, "DismissTooltip");
        BindToPage(preemptObsText, TextBlock.TextProperty, "PreemptObsLabel");
        BindToPage(obsConflictTitleText, TextBlock.TextProperty, "ObsConflictTitle");
        // This text is read from the ViewModel, unlike the other banner texts, which come from
        // page properties.
        BindToPage(obsConflictMessageText, TextBlock.TextProperty, "ViewModel.ObsConflictWarningMessage");
    }

    private void ApplySettingsBindings(ToggleButton alwaysOnTopToggle, Slider passthroughVolumeSlider, ComboBox videoDeviceComboBox)
    {
        BindToPage(alwaysOnTopToggle, ToggleButton.IsCheckedProperty, "ViewModel.IsAlwaysOnTop");
        // The binding is one-way, so this callback carries user toggles back to the ViewModel. It
        // also runs when the binding itself updates the control, which writes the same value back.
        // The null check skips the write while no ViewModel is set.
        alwaysOnTopToggle.RegisterPropertyChangedCallback(ToggleButton.IsCheckedProperty, (_, _) =>
        {
            if (ViewModel != null)
            {
                ViewModel.IsAlwaysOnTop = alwaysOnTopToggle.IsChecked.Value;
            }
        });

        BindToPage(passthroughVolumeSlider, RangeBase.ValueProperty, "ViewModel.PassthroughVolumePercent");
        passthroughVolumeSlider.RegisterPropertyChangedCallback(RangeBase.ValueProperty, (_, _) =>
        {
            if (ViewModel != null)
            {
                // The cast truncates toward zero, so a slider value of 42.7 is stored as 42.
                ViewModel.PassthroughVolumePercent = (int)passthroughVolumeSlider.Value;
            }
        });

        BindToPage(videoDeviceComboBox, Selector.SelectedItemProperty, "ViewModel.SelectedVideoDevice");
        videoDeviceComboBox.RegisterPropertyChangedCallback(Selector.SelectedItemProperty, (_, _) =>
        {
            if (ViewModel != null)
            {
                // Selection changes in the combo box reach the ViewModel only through this
                // write-back, because the binding just feeds the box from the ViewModel.
                ViewModel.SelectedVideoDevice = (CaptureDevice)videoDeviceComboBox.SelectedItem;
            }
        });
    }

    /// <summary>
    /// Binds the target's dependency property to a path evaluated against this page. OneWay means
    /// the control only reflects the source, so any write-back must be added separately, as the
    /// settings callbacks do.
    /// </summary>
    private void BindToPage(FrameworkElement target, DependencyProperty property, string path)
    {
        target.SetBinding(property, new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = BindingMode.OneWay
        });
    }
}

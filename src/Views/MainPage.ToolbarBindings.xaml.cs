/*
 * Wires the main page's toolbar controls to page and view-model properties by building data
 * bindings in code instead of markup. The controls are readonly fields created with the page.
 * InitializeToolbarBindings pairs each control property with a source path and passes it to Bind,
 * which always uses the page itself as the binding source. Paths that start with "ViewModel." go
 * through the page's ViewModel property; the other paths name page properties directly. Commands
 * and the device list are bound OneTime, and every other binding is OneWay, flowing from source to
 * control.
 */
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Windows.System;
using Windows.UI.Core.Preview;
using WinRT.Interop;
using WinRT;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.ViewModels;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    /// <summary>
    /// Each control is built in its field initializer, so it exists before any binding is attached.
    /// Being readonly, the instance a binding targets cannot be swapped out later.
    /// </summary>
    private readonly TextBlock fitFillLabelText = new();
    private readonly TextBlock fourKBadgeText = new();
    private readonly TextBlock highlightStatusText = new();
    private readonly Button pauseButton = new();
    private readonly Button replayButton = new();
    private readonly Button modeSwitchButton = new();
    private readonly Button directorProgramToolsButton = new();
    private readonly Button highlightButton = new();
    private readonly Button volumeButton = new();
    private readonly Button refreshButton = new();
    private readonly TextBlock refreshLabelText = new();
    private readonly FontIcon audioToolbarIcon = new();
    private readonly TextBlock audioToolbarLabelText = new();
    private readonly Slider passthroughVolumeSlider = new();
    private readonly TextBlock volumeFlyoutHintText = new();
    private readonly TextBlock volumeFlyoutTitleText = new();
    private readonly ToggleButton muteToggle = new();
    private readonly TextBlock muteToggleLabelText = new();
    private readonly FontIcon highlightIcon = new();
    private readonly TextBlock highlightToggleLabelText = new();
    private readonly TextBlock highlightAccessBadgeText = new();
    private readonly TextBlock directorProgramToolsLabelText = new();
    private readonly TextBlock modeSwitchLabelText = new();
    private readonly TextBlock silentReplayAccessBadgeText = new();
    private readonly TextBlock replayButtonLabelText = new();
    private readonly TextBlock replayAccessBadgeText = new();
    private readonly FontIcon pauseIcon = new();
    private readonly TextBlock pauseButtonLabelText = new();
    private readonly Ellipse signalDot = new();
    private readonly Button stopSingleSourceButton = new();
    private readonly Button liveStudioEntryButton = new();
    private readonly Border brandBadge = new();
    private readonly SplitButton recordButton = new();
    private readonly SplitButton screenshotButton = new();
    private readonly Button gifButton = new();
    private readonly Button linkButton = new();
    private readonly Button linkStatisticsButton = new();
    private readonly TextBlock linkStatisticsSummaryText = new();
    private readonly FontIcon androidPhoneSourceIcon = new();
    private readonly Border phoneSourceStatusBadge = new();
    private readonly TextBlock phoneSourceStatusBadgeText = new();
    private readonly FontIcon gifButtonIcon = new();
    private readonly TextBlock gifAccessBadgeText = new();
    private readonly TextBlock screenshotLabelText = new();
    private readonly TextBlock toolbarScreenshotSourceTagText = new();
    private readonly FontIcon recordIcon = new();
    private readonly TextBlock recordButtonLabelText = new();
    private readonly TextBlock toolbarRecordSourceTagText = new();
    private readonly ToggleButton singleViewModeToggle = new();
    private readonly ToggleButton directorModeToggle = new();
    private readonly TextBlock directorModeLabelText = new();
    private readonly Border directorNewBadge = new();
    private readonly ComboBox videoDeviceComboBox = new();
    private readonly Button phoneSourceIdentityButton = new();
    private readonly FontIcon phoneSourceIdentityIcon = new();
    private readonly TextBlock phoneSourceIdentityText = new();
    private readonly Border phoneSourceControlHealthBadge = new();

    /// <summary>
    /// Attaches every toolbar binding in one pass. Nothing guards against a second call, which
    /// would only replace each binding with an identical one through SetBinding.
    /// </summary>
    private void InitializeToolbarBindings()
    {
        Bind(fitFillLabelText, TextBlock.TextProperty, "FitFillLabel");
        Bind(fourKBadgeText, TextBlock.TextProperty, "FourKBadgeText");
        Bind(highlightStatusText, TextBlock.TextProperty, "HighlightStatusText");
        // Text and color come from two separate page properties, so the status message and its
        // color can change independently.
        Bind(highlightStatusText, TextBlock.ForegroundProperty, "HighlightStatusColor");

        // Commands are bound OneTime, so the command object is read once when the binding
        // resolves. The accessible name and the visible label share PauseButtonText so a screen
        // reader announces what is shown, while the tooltip has its own source.
        Bind(pauseButton, ButtonBase.CommandProperty, "ViewModel.TogglePauseCommand", BindingMode.OneTime);
        Bind(pauseButton, UIElement.VisibilityProperty, "RecordingButtonVisibility");
        Bind(pauseButton, AutomationProperties.NameProperty, "PauseButtonText");
        Bind(pauseButtonLabelText, TextBlock.TextProperty, "PauseButtonText");
        Bind(pauseButton, ToolTipService.ToolTipProperty, "PauseTooltip");

        // The replay button's visibility is driven by IsSilentReplayMode, whereas the record
        // button further down uses IsFullRecordingMode.
        Bind(replayButton, ButtonBase.CommandProperty, "ViewModel.SaveReplayCommand", BindingMode.OneTime);
        Bind(replayButton, UIElement.VisibilityProperty, "IsSilentReplayMode");
        Bind(replayButton, AutomationProperties.NameProperty, "ReplayButtonText");
        Bind(replayButtonLabelText, TextBlock.TextProperty, "ReplayButtonText");
        Bind(replayButton, ToolTipService.ToolTipProperty, "ReplayTooltip");

        // One ModeSwitchText value feeds the accessible name, the tooltip and the label, so all
        // three stay identical.
        Bind(modeSwitchButton, ButtonBase.CommandProperty, "ViewModel.SwitchRecordingModeCommand", BindingMode.OneTime);
        Bind(modeSwitchButton, AutomationProperties.NameProperty, "ModeSwitchText");
        Bind(modeSwitchButton, ToolTipService.ToolTipProperty, "ModeSwitchText");
        Bind(modeSwitchLabelText, TextBlock.TextProperty, "ModeSwitchText");

        // These director tool bindings are OneWay, so their visibility and labels follow later
        // changes.
        Bind(directorProgramToolsButton, UIElement.VisibilityProperty, "DirectorViewVisibility");
        Bind(directorProgramToolsButton, AutomationProperties.NameProperty, "DirectorProgramToolsLabel");
        Bind(directorProgramToolsLabelText, TextBlock.TextProperty, "DirectorProgramToolsLabel");
        Bind(directorProgramToolsButton, ToolTipService.ToolTipProperty, "DirectorProgramToolsTooltip");

        // The highlight button's name and tooltip share HighlightTooltip, while its icon, icon
        // color and label are bound separately below.
        Bind(highlightButton, ButtonBase.CommandProperty, "ViewModel.ToggleHighlightCommand", BindingMode.OneTime);
        Bind(highlightButton, AutomationProperties.NameProperty, "HighlightTooltip");
        Bind(highlightButton, ToolTipService.ToolTipProperty, "HighlightTooltip");

        // The volume button carries no command binding here, only visibility, name and tooltip.
        Bind(volumeButton, UIElement.VisibilityProperty, "AudioToolbarVisibility");
        Bind(volumeButton, AutomationProperties.NameProperty, "VolumeTooltip");
        Bind(volumeButton, ToolTipService.ToolTipProperty, "VolumeTooltip");

        // The refresh button's tooltip and accessible name share RefreshTooltip, but its visible
        // label comes from RefreshLabel.
        Bind(refreshButton, ButtonBase.CommandProperty, "ViewModel.ForceReconnectCommand", BindingMode.OneTime);
        Bind(refreshButton, AutomationProperties.NameProperty, "RefreshTooltip");
        Bind(refreshButton, ToolTipService.ToolTipProperty, "RefreshTooltip");
        Bind(refreshLabelText, TextBlock.TextProperty, "RefreshLabel");

        Bind(audioToolbarIcon, FontIcon.GlyphProperty, "AudioToolbarIcon");
        Bind(audioToolbarLabelText, TextBlock.TextProperty, "AudioToolbarLabel");
        // OneWay carries PassthroughVolumePercent into the slider only. The slider then keeps
        // Value inside its own Minimum to Maximum range.
        Bind(passthroughVolumeSlider, RangeBase.ValueProperty, "ViewModel.PassthroughVolumePercent");
        Bind(volumeFlyoutHintText, TextBlock.TextProperty, "VolumeFlyoutHint");
        Bind(volumeFlyoutTitleText, TextBlock.TextProperty, "VolumeFlyoutTitle");

        // IsChecked mirrors ViewModel.IsAudioMuted, while the toggle itself runs
        // ToggleMuteCommand.
        Bind(muteToggle, ToggleButton.IsCheckedProperty, "ViewModel.IsAudioMuted");
        Bind(muteToggle, ButtonBase.CommandProperty, "ViewModel.ToggleMuteCommand", BindingMode.OneTime);
        Bind(muteToggle, AutomationProperties.NameProperty, "MuteTooltip");
        Bind(muteToggle, ToolTipService.ToolTipProperty, "MuteTooltip");
        Bind(muteToggleLabelText, TextBlock.TextProperty, "MuteToggleLabel");

        // The glyph and its color come from two page properties, so the icon shape and tint can
        // change separately.
        Bind(highlightIcon, FontIcon.GlyphProperty, "HighlightIcon");
        Bind(highlightIcon, IconElement.ForegroundProperty, "HighlightIconColor");
        Bind(highlightToggleLabelText, TextBlock.TextProperty, "HighlightToggleLabel");

        // These access badge texts are read straight from the view model rather than from page
        // properties.
        Bind(highlightAccessBadgeText, TextBlock.TextProperty, "ViewModel.HighlightAccessBadge");
        Bind(silentReplayAccessBadgeText, TextBlock.TextProperty, "ViewModel.SilentReplayAccessBadge");
        Bind(replayAccessBadgeText, TextBlock.TextProperty, "ViewModel.ReplayAccessBadge");

        Bind(pauseIcon, FontIcon.GlyphProperty, "PauseIcon");
        // The dot conveys state only by its fill color, so its accessible name is tied to the
        // capture signal status text to give screen readers a spoken equivalent.
        Bind(signalDot, Shape.FillProperty, "SignalDotColor");
        Bind(signalDot, AutomationProperties.NameProperty, "ViewModel.CaptureSignalStatusText");

        // A single CanSelectSingleViewDevice value enables or disables the stop button, the device
        // combo box and the phone identity button together.
        Bind(stopSingleSourceButton, Control.IsEnabledProperty, "CanSelectSingleViewDevice");
        Bind(videoDeviceComboBox, Control.IsEnabledProperty, "CanSelectSingleViewDevice");
        Bind(phoneSourceIdentityButton, Control.IsEnabledProperty, "CanSelectSingleViewDevice");
        Bind(stopSingleSourceButton, UIElement.VisibilityProperty, "StopSingleSourceButtonVisibility");
        Bind(stopSingleSourceButton, AutomationProperties.NameProperty, "StopSingleSourceTooltip");
        Bind(stopSingleSourceButton, ToolTipService.ToolTipProperty, "StopSingleSourceTooltip");

        // The studio entry button gets only a tooltip here, taken from the view model.
        Bind(liveStudioEntryButton, ToolTipService.ToolTipProperty, "ViewModel.LiveStudioEntryLabel");
        Bind(brandBadge, UIElement.VisibilityProperty, "BrandBadgeVisibility");

        // On a SplitButton the command fires from the primary part only. Enabled state,
        // visibility, name, label and tooltip each have their own source.
        Bind(recordButton, SplitButton.CommandProperty, "ViewModel.ToggleRecordingCommand", BindingMode.OneTime);
        Bind(recordButton, Control.IsEnabledProperty, "IsRecordButtonEnabled");
        Bind(recordButton, UIElement.VisibilityProperty, "IsFullRecordingMode");
        Bind(recordButton, AutomationProperties.NameProperty, "RecordButtonText");
        Bind(recordButtonLabelText, TextBlock.TextProperty, "RecordButtonText");
        Bind(recordButton, ToolTipService.ToolTipProperty, "RecordTooltip");

        // The screenshot split button's label and source tag are bound further down, through
        // screenshotLabelText and toolbarScreenshotSourceTagText.
        Bind(screenshotButton, SplitButton.CommandProperty, "ViewModel.TakeScreenshotCommand", BindingMode.OneTime);
        Bind(screenshotButton, AutomationProperties.NameProperty, "ScreenshotTooltip");
        Bind(screenshotButton, ToolTipService.ToolTipProperty, "ScreenshotTooltip");

        // The GIF button's icon glyph and access badge are bound further down, through
        // gifButtonIcon and gifAccessBadgeText.
        Bind(gifButton, ButtonBase.CommandProperty, "ViewModel.ShowGifMakerCommand", BindingMode.OneTime);
        Bind(gifButton, UIElement.VisibilityProperty, "ToolbarGifVisibility");
        Bind(gifButton, AutomationProperties.NameProperty, "GifTooltip");
        Bind(gifButton, ToolTipService.ToolTipProperty, "GifTooltip");

        // HelpText gives assistive technology the feature guide name, in addition to the button's
        // visible content.
        Bind(linkButton, UIElement.VisibilityProperty, "ToolbarPririliaLinkVisibility");
        Bind(linkButton, AutomationProperties.HelpTextProperty, "LinkFeatureGuideName");
        // The phone status badge text, its color, its visibility and the link button's ItemStatus
        // are all bound OneWay, so they follow later changes in state.
        Bind(linkButton, AutomationProperties.ItemStatusProperty, "PhoneSourceStatusBadgeText");
        Bind(phoneSourceStatusBadgeText, TextBlock.TextProperty, "PhoneSourceStatusBadgeText");
        Bind(phoneSourceStatusBadgeText, AutomationProperties.NameProperty, "PhoneSourceStatusBadgeText");

        // LinkStatisticsSummary is both the visible summary text and the button's ItemStatus, so
        // the spoken status matches the text on screen.
        Bind(linkStatisticsButton, UIElement.VisibilityProperty, "LinkStatisticsButtonVisibility");
        Bind(linkStatisticsButton, AutomationProperties.NameProperty, "LinkStatisticsAutomationName");
        Bind(linkStatisticsButton, ToolTipService.ToolTipProperty, "LinkStatisticsAutomationName");
        Bind(linkStatisticsButton, AutomationProperties.ItemStatusProperty, "LinkStatisticsSummary");
        Bind(linkStatisticsSummaryText, TextBlock.TextProperty, "LinkStatisticsSummary");

        // One glyph property drives both the phone source icon and the phone identity icon. One
        // brush property colors both the icon and the status badge text.
        Bind(androidPhoneSourceIcon, FontIcon.GlyphProperty, "AndroidPhoneSourceButtonGlyph");
        Bind(phoneSourceIdentityIcon, FontIcon.GlyphProperty, "AndroidPhoneSourceButtonGlyph");
        Bind(androidPhoneSourceIcon, IconElement.ForegroundProperty, "AndroidPhoneSourceButtonBrush");
        Bind(phoneSourceStatusBadgeText, TextBlock.ForegroundProperty, "AndroidPhoneSourceButtonBrush");
        // The badge is shown or hidden as a whole, independently of the text inside it.
        Bind(phoneSourceStatusBadge, UIElement.VisibilityProperty, "PhoneSourceStatusBadgeVisibility");

        Bind(gifButtonIcon, FontIcon.GlyphProperty, "GifButtonIcon");
        Bind(gifAccessBadgeText, TextBlock.TextProperty, "ViewModel.GifAccessBadge");
        Bind(screenshotLabelText, TextBlock.TextProperty, "ScreenshotLabel");
        Bind(toolbarScreenshotSourceTagText, TextBlock.TextProperty, "ToolbarScreenshotSourceTagText");
        Bind(recordIcon, FontIcon.GlyphProperty, "RecordIcon");
        Bind(toolbarRecordSourceTagText, TextBlock.TextProperty, "ToolbarRecordSourceTagText");

        // The toggle's content is the label string itself, which is also used as its accessible
        // name.
        Bind(singleViewModeToggle, ContentControl.ContentProperty, "SingleViewModeLabel");
        Bind(singleViewModeToggle, AutomationProperties.NameProperty, "SingleViewModeLabel");
        Bind(singleViewModeToggle, ToggleButton.IsCheckedProperty, "IsSingleViewMode");

        // The checked state follows ViewModel.IsDirectorMode, and the visible label comes from
        // DirectorModeLabel.
        Bind(directorModeToggle, ToggleButton.IsCheckedProperty, "ViewModel.IsDirectorMode");
        Bind(directorModeToggle, AutomationProperties.NameProperty, "DirectorModeLabel");
        Bind(directorModeLabelText, TextBlock.TextProperty, "DirectorModeLabel");
        Bind(directorModeToggle, AutomationProperties.HelpTextProperty, "DirectorFeatureGuideName");
        // Opacity is bound instead of Visibility, so the badge keeps its layout space even when
        // its opacity is zero.
        Bind(directorNewBadge, UIElement.OpacityProperty, "ViewModel.DirectorNewOpacity");

        // The collection object is read once. Items added to or removed from it still appear if it
        // raises collection-change notifications, because ItemsControl listens for those itself.
        Bind(videoDeviceComboBox, ItemsControl.ItemsSourceProperty, "ViewModel.VideoDevices", BindingMode.OneTime);
        // ItemsSource is bound first, so the device list is already in place when the selected
        // device is applied.
        Bind(videoDeviceComboBox, Selector.SelectedItemProperty, "ViewModel.SelectedVideoDevice");
        Bind(videoDeviceComboBox, AutomationProperties.NameProperty, "DevicePlaceholder");
        Bind(videoDeviceComboBox, ComboBox.PlaceholderTextProperty, "DevicePlaceholder");
        Bind(videoDeviceComboBox, UIElement.VisibilityProperty, "StandardDeviceSelectorVisibility");

        // The phone identity button, its text and its tooltip follow the phone source identity
        // properties, independently of the standard device selector's visibility.
        Bind(phoneSourceIdentityButton, UIElement.VisibilityProperty, "PhoneSourceIdentityVisibility");
        Bind(phoneSourceIdentityButton, AutomationProperties.NameProperty, "PhoneSourceIdentityText");
        Bind(phoneSourceIdentityText, TextBlock.TextProperty, "PhoneSourceIdentityText");
        Bind(phoneSourceIdentityButton, ToolTipService.ToolTipProperty, "PhoneSourceIdentityTooltip");

        // The health badge uses the control-owner text as both its accessible name and its
        // tooltip.
        Bind(phoneSourceControlHealthBadge, UIElement.VisibilityProperty, "PhoneSourceControlHealthVisibility");
        Bind(phoneSourceControlHealthBadge, AutomationProperties.NameProperty, "PhoneSourceControlOwnerText");
        Bind(phoneSourceControlHealthBadge, ToolTipService.ToolTipProperty, "PhoneSourceControlOwnerText");
    }

    /// <summary>
    /// Builds a binding with the page as Source. The mode defaults to OneWay unless a caller passes
    /// OneTime, as the command and device-list bindings do.
    /// </summary>
    private void Bind(DependencyObject target, DependencyProperty property, string path, BindingMode mode = BindingMode.OneWay)
    {
        // Each call creates a fresh Binding, and SetBinding replaces any binding already on that
        // property of that target. A path that does not resolve does not throw; the target simply
        // keeps its default value.
        BindingOperations.SetBinding(target, property, new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = mode
        });
    }
}

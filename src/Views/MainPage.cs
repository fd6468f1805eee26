using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Shapes;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    /// <summary>
    /// Every target here is a named element, so this must run after InitializeComponent has
    /// assigned those fields. A null target makes SetBinding throw. OneWay bindings follow later
    /// changes only when the page or ViewModel raises property-changed for that name. OneTime
    /// bindings read their value once, during this call.
    /// </summary>
    private void InitializeToolbarBindings()
    {
        // One converter instance is shared by all four access badges (highlight, silent replay,
        // replay, GIF). Each conversion calls TierBadgeVisibility again with the current badge
        // text, so the badge's visibility follows its text.
        var tierBadgeVisibility = new TierBadgeVisibilityConverter(badge => TierBadgeVisibility(badge));

        // Button, label and tooltip share ReplayButtonText and ReplayTooltip, so the spoken name
        // and the visible label always match.
        BindOneWay(ReplayButton, AutomationProperties.NameProperty, nameof(ReplayButtonText));
        BindOneWay(ReplayButtonLabelText, TextBlock.TextProperty, nameof(ReplayButtonText));
        BindOneWay(ReplayButton, ToolTipService.ToolTipProperty, nameof(ReplayTooltip));

        // Command bindings are OneTime because each command object is read once. Replacing a
        // command instance on the ViewModel afterwards leaves the button on the old one.
        BindOneTime(ModeSwitchButton, ButtonBase.CommandProperty, "ViewModel.SwitchRecordingModeCommand");
        BindOneWay(ModeSwitchButton, AutomationProperties.NameProperty, nameof(ModeSwitchText));
        BindOneWay(ModeSwitchButton, ToolTipService.ToolTipProperty, nameof(ModeSwitchText));
        BindOneWay(ModeSwitchLabelText, TextBlock.TextProperty, nameof(ModeSwitchText));

        // These four are OneTime, so director visibility and labels are taken once, when this
        // runs. A later change to DirectorViewVisibility or the labels does not reach the button.
        BindOneTime(DirectorProgramToolsButton, UIElement.VisibilityProperty, nameof(DirectorViewVisibility));
        BindOneTime(DirectorProgramToolsButton, AutomationProperties.NameProperty, nameof(DirectorProgramToolsLabel));
        BindOneTime(DirectorProgramToolsLabelText, TextBlock.TextProperty, nameof(DirectorProgramToolsLabel));
        BindOneTime(DirectorProgramToolsButton, ToolTipService.ToolTipProperty, nameof(DirectorProgramToolsTooltip));

        BindOneTime(HighlightButton, ButtonBase.CommandProperty, "ViewModel.ToggleHighlightCommand");
        BindOneWay(HighlightButton, AutomationProperties.NameProperty, nameof(HighlightTooltip));
        BindOneWay(HighlightButton, ToolTipService.ToolTipProperty, nameof(HighlightTooltip));

        BindOneWay(VolumeButton, UIElement.VisibilityProperty, nameof(AudioToolbarVisibility));
        BindOneWay(VolumeButton, AutomationProperties.NameProperty, nameof(VolumeTooltip));
        BindOneWay(VolumeButton, ToolTipService.ToolTipProperty, nameof(VolumeTooltip));

        BindOneTime(RefreshButton, ButtonBase.CommandProperty, "ViewModel.ForceReconnectCommand");
        BindOneWay(RefreshButton, AutomationProperties.NameProperty, nameof(RefreshTooltip));
        BindOneWay(RefreshButton, ToolTipService.ToolTipProperty, nameof(RefreshTooltip));
        BindOneWay(RefreshLabelText, TextBlock.TextProperty, nameof(RefreshLabel));

        BindOneWay(AudioToolbarIconGlyph, FontIcon.GlyphProperty, nameof(AudioToolbarIcon));
        BindOneWay(AudioToolbarLabelText, TextBlock.TextProperty, nameof(AudioToolbarLabel));
        // OneWay means slider moves are not written back to PassthroughVolumePercent through the
        // binding, so the value shown comes from the ViewModel.
        BindOneWay(PassthroughVolumeSlider, RangeBase.ValueProperty, "ViewModel.PassthroughVolumePercent");
        BindOneWay(VolumeFlyoutHintText, TextBlock.TextProperty, nameof(VolumeFlyoutHint));
        BindOneWay(VolumeFlyoutTitleText, TextBlock.TextProperty, nameof(VolumeFlyoutTitle));

        // IsChecked comes from the ViewModel while clicks run ToggleMuteCommand. The checked state
        // shown follows IsAudioMuted, not the click itself.
        BindOneWay(MuteToggleButton, ToggleButton.IsCheckedProperty, "ViewModel.IsAudioMuted");
        BindOneTime(MuteToggleButton, ButtonBase.CommandProperty, "ViewModel.ToggleMuteCommand");
        BindOneWay(MuteToggleButton, AutomationProperties.NameProperty, nameof(MuteTooltip));
        BindOneWay(MuteToggleButton, ToolTipService.ToolTipProperty, nameof(MuteTooltip));
        BindOneWay(MuteToggleLabelText, TextBlock.TextProperty, nameof(MuteToggleLabel));

        BindOneWay(HighlightIconGlyph, FontIcon.GlyphProperty, nameof(HighlightIcon));
        BindOneWay(HighlightIconGlyph, IconElement.ForegroundProperty, nameof(HighlightIconColor));
        BindOneWay(HighlightToggleLabelText, TextBlock.TextProperty, nameof(HighlightToggleLabel));

        BindOneWay(HighlightAccessBadgeText, TextBlock.TextProperty, "ViewModel.HighlightAccessBadge");
        // Each badge panel binds to the same string as its text block, passed through the shared
        // converter.
        BindOneWay(HighlightAccessBadgePanel, UIElement.VisibilityProperty, "ViewModel.HighlightAccessBadge", tierBadgeVisibility);
        BindOneWay(SilentReplayAccessBadgeText, TextBlock.TextProperty, "ViewModel.SilentReplayAccessBadge");
        BindOneWay(SilentReplayAccessBadgePanel, UIElement.VisibilityProperty, "ViewModel.SilentReplayAccessBadge", tierBadgeVisibility);
        BindOneWay(ReplayAccessBadgeText, TextBlock.TextProperty, "ViewModel.ReplayAccessBadge");
        BindOneWay(ReplayAccessBadgePanel, UIElement.VisibilityProperty, "ViewModel.ReplayAccessBadge", tierBadgeVisibility);

        BindOneWay(PauseIconGlyph, FontIcon.GlyphProperty, nameof(PauseIcon));
        BindOneWay(SignalDot, Shape.FillProperty, nameof(SignalDotColor));
        BindOneWay(SignalDot, AutomationProperties.NameProperty, "ViewModel.CaptureSignalStatusText");
        BindOneWay(LiveStudioEntryButton, ToolTipService.ToolTipProperty, "ViewModel.LiveStudioEntryLabel");
        BindOneWay(BrandBadge, UIElement.VisibilityProperty, nameof(BrandBadgeVisibility));

        BindOneTime(RecordButton, ButtonBase.CommandProperty, "ViewModel.ToggleRecordingCommand");
        BindOneWay(RecordButton, UIElement.VisibilityProperty, nameof(IsFullRecordingMode));
        BindOneWay(RecordButton, AutomationProperties.NameProperty, nameof(RecordButtonText));
        BindOneWay(RecordButtonLabelText, TextBlock.TextProperty, nameof(RecordButtonText));
        BindOneWay(RecordButton, ToolTipService.ToolTipProperty, nameof(RecordTooltip));

        BindOneTime(ScreenshotButton, ButtonBase.CommandProperty, "ViewModel.TakeScreenshotCommand");
        BindOneWay(ScreenshotButton, AutomationProperties.NameProperty, nameof(ScreenshotTooltip));
        BindOneWay(ScreenshotButton, ToolTipService.ToolTipProperty, nameof(ScreenshotTooltip));

        BindOneTime(GifButton, ButtonBase.CommandProperty, "ViewModel.ShowGifMakerCommand");
        BindOneWay(GifButton, UIElement.VisibilityProperty, nameof(ToolbarGifVisibility));
        BindOneWay(GifButton, AutomationProperties.NameProperty, nameof(GifTooltip));
        BindOneWay(GifButton, ToolTipService.ToolTipProperty, nameof(GifTooltip));

        BindOneWay(LightStudioButton, AutomationProperties.NameProperty, "ViewModel.LightStudioEntryLabel");
        BindOneWay(LightStudioButton, ToolTipService.ToolTipProperty, "ViewModel.LightStudioEntryLabel");
        BindOneWay(LightStudioButton, AutomationProperties.HelpTextProperty, nameof(LightStudioFeatureGuideName));

        BindOneWay(LinkButton, UIElement.VisibilityProperty, nameof(ToolbarPririliaLinkVisibility));
        BindOneWay(LinkButton, AutomationProperties.HelpTextProperty, nameof(LinkFeatureGuideName));
        // The phone status badge text, foreground and visibility (here and further down) are
        // OneTime as well. They show the state as it was when the toolbar was bound.
        BindOneTime(LinkButton, AutomationProperties.ItemStatusProperty, nameof(PhoneSourceStatusBadgeText));
        BindOneTime(PhoneSourceStatusBadgeLabel, TextBlock.TextProperty, nameof(PhoneSourceStatusBadgeText));
        BindOneTime(PhoneSourceStatusBadgeLabel, AutomationProperties.NameProperty, nameof(PhoneSourceStatusBadgeText));

        BindOneWay(LinkStatisticsButton, UIElement.VisibilityProperty, nameof(LinkStatisticsButtonVisibility));
        BindOneWay(LinkStatisticsButton, AutomationProperties.NameProperty, nameof(LinkStatisticsAutomationName));
        BindOneWay(LinkStatisticsButton, ToolTipService.ToolTipProperty, nameof(LinkStatisticsAutomationName));
        BindOneWay(LinkStatisticsButton, AutomationProperties.ItemStatusProperty, nameof(LinkStatisticsSummary));
        BindOneWay(LinkStatisticsSummaryText, TextBlock.TextProperty, nameof(LinkStatisticsSummary));

        BindOneWay(AndroidPhoneSourceIcon, FontIcon.GlyphProperty, nameof(AndroidPhoneSourceButtonGlyph));
        BindOneWay(PhoneSourceIdentityIcon, FontIcon.GlyphProperty, nameof(AndroidPhoneSourceButtonGlyph));
        BindOneWay(AndroidPhoneSourceIcon, IconElement.ForegroundProperty, nameof(AndroidPhoneSourceButtonBrush));
        // This is the same brush as the Android icon's foreground, but the badge label reads it
        // only once, while the icon on the line above follows changes.
        BindOneTime(PhoneSourceStatusBadgeLabel, TextBlock.ForegroundProperty, nameof(AndroidPhoneSourceButtonBrush));
        BindOneTime(PhoneSourceStatusBadge, UIElement.VisibilityProperty, nameof(PhoneSourceStatusBadgeVisibility));

        BindOneWay(PictureMenuLabelText, TextBlock.TextProperty, nameof(PictureMenuLabel));
        BindOneWay(LightStudioNewDot, UIElement.OpacityProperty, "ViewModel.LightStudioNewOpacity");
        BindOneTime(LightStudioIcon, PathIcon.DataProperty, nameof(LightStudioIconGeometry));
        BindOneWay(PictureColorMenuItem, MenuFlyoutItem.TextProperty, nameof(PictureSectionColorLabel));
        BindOneWay(PictureStyleMenuItem, MenuFlyoutItem.TextProperty, nameof(PictureMenuStyleLabel));
        BindOneWay(PictureAdjustMenuItem, MenuFlyoutItem.TextProperty, nameof(PictureMenuAdjustLabel));
        BindOneWay(PictureFramingMenuItem, MenuFlyoutItem.TextProperty, nameof(PictureSectionFramingLabel));
        BindOneWay(PictureGuidesMenuItem, MenuFlyoutItem.TextProperty, nameof(PictureMenuGuidesLabel));
        BindOneWay(PicturePortraitMenuItem, MenuFlyoutItem.TextProperty, nameof(PictureSectionPortraitLabel));
        BindOneWay(PictureBeautyMenuItem, MenuFlyoutItem.TextProperty, nameof(PictureMenuBeautyLabel));

        BindOneWay(GifButtonIconGlyph, FontIcon.GlyphProperty, nameof(GifButtonIcon));
        BindOneWay(GifAccessBadgeText, TextBlock.TextProperty, "ViewModel.GifAccessBadge");
        BindOneWay(GifAccessBadgePanel, UIElement.VisibilityProperty, "ViewModel.GifAccessBadge", tierBadgeVisibility);
        BindOneWay(ScreenshotLabelText, TextBlock.TextProperty, nameof(ScreenshotLabel));
        BindOneWay(RecordIconGlyph, FontIcon.GlyphProperty, nameof(RecordIcon));

        BindOneWay(SingleViewModeToggle, ContentControl.ContentProperty, nameof(SingleViewModeLabel));
        BindOneWay(SingleViewModeToggle, AutomationProperties.NameProperty, nameof(SingleViewModeLabel));
        BindOneWay(SingleViewModeToggle, ToggleButton.IsCheckedProperty, nameof(IsSingleViewMode));

        BindOneWay(DirectorModeToggle, ToggleButton.IsCheckedProperty, "ViewModel.IsDirectorMode");
        BindOneWay(DirectorModeToggle, AutomationProperties.NameProperty, nameof(DirectorModeLabel));
        BindOneWay(DirectorModeLabelText, TextBlock.TextProperty, nameof(DirectorModeLabel));
        BindOneWay(DirectorModeToggle, AutomationProperties.HelpTextProperty, nameof(DirectorFeatureGuideName));
        BindOneWay(DirectorNewDot, UIElement.OpacityProperty, "ViewModel.DirectorNewOpacity");

        // OneTime captures this collection instance. If the ViewModel later replaces VideoDevices
        // with a new collection, the list keeps the old one. Adds and removes show up only if the
        // collection raises its own change notifications.
        BindOneTime(VideoDeviceComboBox, ItemsControl.ItemsSourceProperty, "ViewModel.VideoDevices");
        // SelectedItem is OneWay, so a pick made in the combo box is not written back to
        // SelectedVideoDevice through this binding.
        BindOneWay(VideoDeviceComboBox, Selector.SelectedItemProperty, "ViewModel.SelectedVideoDevice");
        // The combo box and the phone identity button share CanSelectSingleViewDevice, so both are
        // enabled or disabled together.
        BindOneWay(VideoDeviceComboBox, Control.IsEnabledProperty, nameof(CanSelectSingleViewDevice));
        BindOneWay(PhoneSourceIdentityButton, Control.IsEnabledProperty, nameof(CanSelectSingleViewDevice));
        // The same text serves as the placeholder and as the accessible name, so screen readers
        // announce the placeholder wording.
        BindOneWay(VideoDeviceComboBox, AutomationProperties.NameProperty, nameof(DevicePlaceholder));
        BindOneWay(VideoDeviceComboBox, ComboBox.PlaceholderTextProperty, nameof(DevicePlaceholder));
        BindOneWay(VideoDeviceComboBox, UIElement.VisibilityProperty, nameof(StandardDeviceSelectorVisibility));

        BindOneWay(PhoneSourceIdentityButton, UIElement.VisibilityProperty, nameof(PhoneSourceIdentityVisibility));
        BindOneWay(PhoneSourceIdentityButton, AutomationProperties.NameProperty, nameof(PhoneSourceIdentityText));
        BindOneWay(PhoneSourceIdentityLabel, TextBlock.TextProperty, nameof(PhoneSourceIdentityText));
        BindOneWay(PhoneSourceIdentityButton, ToolTipService.ToolTipProperty, nameof(PhoneSourceIdentityTooltip));

        BindOneWay(PhoneSourceControlHealthIndicator, UIElement.VisibilityProperty, nameof(PhoneSourceControlHealthVisibility));
        BindOneWay(PhoneSourceControlHealthIndicator, AutomationProperties.NameProperty, nameof(PhoneSourceControlOwnerText));
        BindOneWay(PhoneSourceControlHealthIndicator, ToolTipService.ToolTipProperty, nameof(PhoneSourceControlOwnerText));

        BindOneWay(ObsConflictBanner, UIElement.VisibilityProperty, nameof(ObsConflictBannerVisibility));
        BindOneWay(FourKUsb3GuidanceBanner, UIElement.VisibilityProperty, nameof(FourKUsb3GuidanceVisibility));
        BindOneWay(Recommend4kBanner, UIElement.VisibilityProperty, nameof(Recommend4kBannerVisibility));
        BindOneWay(HardwareGiftPrompt, UIElement.VisibilityProperty, nameof(HardwareGiftPromptVisibility));
    }

    /// <summary>
    /// With no converter, the source value is handed to the target property as is.
    /// </summary>
    private void BindOneWay(DependencyObject target, DependencyProperty property, string path, IValueConverter converter = null)
    {
        Bind(target, property, path, BindingMode.OneWay, converter);
    }

    private void BindOneTime(DependencyObject target, DependencyProperty property, string path)
    {
        Bind(target, property, path, BindingMode.OneTime, null);
    }

    private void Bind(DependencyObject target, DependencyProperty property, string path, BindingMode mode, IValueConverter converter)
    {
        // Source is the page itself, so a plain name resolves against a MainPage property and a
        // dotted path such as "ViewModel.IsAudioMuted" walks through the page's ViewModel property
        // first. SetBinding replaces any binding already on that property, so running
        // InitializeToolbarBindings again rebinds rather than stacking bindings.
        BindingOperations.SetBinding(target, property, new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = mode,
            Converter = converter
        });
    }

    private sealed class TierBadgeVisibilityConverter : IValueConverter
    {
        private readonly Func<string, object> _tierBadgeVisibility;

        public TierBadgeVisibilityConverter(Func<string, object> tierBadgeVisibility)
        {
            _tierBadgeVisibility = tierBadgeVisibility;
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A value that is not a string, including null, reaches the delegate as null, so
            // TierBadgeVisibility decides what an absent badge looks like.
            return _tierBadgeVisibility(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Every binding that uses this converter is OneWay, so ConvertBack is not called.
            // UnsetValue tells the binding engine there is nothing to write back.
            return DependencyProperty.UnsetValue;
        }
    }
}

/*
 * Connects the sidebar's named controls to data in code rather than in markup.
 * InitializeSidebarBindings makes one Bind call per control property, and Bind builds a Binding
 * whose source is the panel itself. Paths starting with "ViewModel." go through the panel's
 * ViewModel property, and the other paths read the panel's own properties. Because the panel
 * implements INotifyPropertyChanged, OneWay and TwoWay bindings refresh when it raises
 * PropertyChanged for those names. The named elements used here must already be assigned when
 * InitializeSidebarBindings runs.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.ComponentModel;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// A single static converter instance is shared by every binding that needs it, because it
    /// keeps no per-binding state. Only the warning and recording indicator Visibility bindings
    /// pass it; the other Visibility bindings take their source value as is.
    /// </summary>
    private static readonly IValueConverter BoolToVisibility = new BoolToVisibilityConverter();

    /// <summary>
    /// Each call is independent of the others, apart from the ItemsSource-before-selection order
    /// used for the combo boxes. Calling this method again rebinds each property with a fresh
    /// Binding.
    /// </summary>
    private void InitializeSidebarBindings()
    {
        // Frame rate and preview scaling
        Bind(FramerateCombo, ItemsControl.ItemsSourceProperty, "ViewModel.AvailableFpsOptions", BindingMode.OneWay);
        // ItemsSource is bound on the line above so the items already exist when the selected
        // option arrives. A selected item can only be shown if it is found among the items.
        // FormatCombo uses the same order.
        Bind(FramerateCombo, Selector.SelectedItemProperty, "ViewModel.SelectedFpsOption", BindingMode.TwoWay);
        Bind(ScaleCombo, ComboBox.HeaderProperty, "ScaleHeader", BindingMode.OneWay);
        // The position of the chosen item is the value written back, so the item order in this
        // combo defines the mode numbering. For example, choosing the second item writes 1, so
        // reordering the items changes which mode each one selects.
        Bind(ScaleCombo, Selector.SelectedIndexProperty, "ViewModel.PreviewScaleMode", BindingMode.TwoWay);
        Bind(ScaleFitItem, ContentControl.ContentProperty, "ScaleFit", BindingMode.OneWay);
        Bind(ScaleFillItem, ContentControl.ContentProperty, "ScaleFill", BindingMode.OneWay);
        Bind(ScaleStretchItem, ContentControl.ContentProperty, "ScaleStretch", BindingMode.OneWay);

        // Warnings and commands
        Bind(FrameContentWarningTextBlock, TextBlock.TextProperty, "ViewModel.FrameContentWarningText", BindingMode.OneWay);
        // The automation name copies the visible text so that assistive tools announce the same
        // warning that is shown on screen.
        Bind(FrameContentWarningTextBlock, AutomationProperties.NameProperty, "ViewModel.FrameContentWarningText", BindingMode.OneWay);
        // The converter turns the boolean into a Visibility value, so the warning collapses when
        // IsFrameContentWarningVisible is false.
        Bind(FrameContentWarningTextBlock, UIElement.VisibilityProperty, "ViewModel.IsFrameContentWarningVisible", BindingMode.OneWay, BoolToVisibility);
        // OneTime reads the command once, when the binding is applied. If the view model later
        // exposes a different command object, this button keeps the first one.
        Bind(ShortcutsHelpButton, ButtonBase.CommandProperty, "ViewModel.ShowShortcutsHelpCommand", BindingMode.OneTime);
        Bind(RecordingIndicator, UIElement.VisibilityProperty, "ViewModel.IsRecording", BindingMode.OneWay, BoolToVisibility);

        // Recording status
        Bind(HighlightStatusTextBlock, TextBlock.TextProperty, "HighlightStatusText", BindingMode.OneWay);
        Bind(HighlightStatusTextBlock, TextBlock.ForegroundProperty, "HighlightStatusColor", BindingMode.OneWay);
        Bind(HighlightStatusTextBlock, UIElement.VisibilityProperty, "HasHighlightStatus", BindingMode.OneWay);
        Bind(ReplayStatusTextBlock, TextBlock.TextProperty, "ReplayStatusBadge", BindingMode.OneWay);
        Bind(ReplayStatusTextBlock, UIElement.VisibilityProperty, "HasReplayStatus", BindingMode.OneWay);
        Bind(RecordingStatusTextBlock, TextBlock.TextProperty, "RecordingStatusText", BindingMode.OneWay);

        // System health
        Bind(SysHealthAdviceTextBlock, TextBlock.TextProperty, "SysHealthAdvice", BindingMode.OneWay);
        Bind(SysHealthAdviceTextBlock, UIElement.VisibilityProperty, "SysIsWarning", BindingMode.OneWay);
        // Each metric is split into a label Run and a value Run, bound separately, so the
        // translated label and the live value can update independently. Run has no DataContext,
        // which is why the explicit Source set in Bind is what makes these bindings resolve.
        Bind(TemperatureLabelRun, Run.TextProperty, "TemperatureSidebarLabel", BindingMode.OneWay);
        Bind(TemperatureValueRun, Run.TextProperty, "SysThermalDisplay", BindingMode.OneWay);
        Bind(MemoryLabelRun, Run.TextProperty, "MemorySidebarLabel", BindingMode.OneWay);
        Bind(MemoryValueRun, Run.TextProperty, "SysMemoryDisplay", BindingMode.OneWay);
        Bind(CpuLabelRun, Run.TextProperty, "CpuSidebarLabel", BindingMode.OneWay);
        Bind(CpuValueRun, Run.TextProperty, "SysCpuDisplay", BindingMode.OneWay);
        Bind(ChipLabelRun, Run.TextProperty, "ChipSidebarLabel", BindingMode.OneWay);
        Bind(ChipValueRun, Run.TextProperty, "SysChipName", BindingMode.OneWay);

        // Source information
        Bind(ShortcutsLabelTextBlock, TextBlock.TextProperty, "ShortcutsLabel", BindingMode.OneWay);
        Bind(DeviceLabelTextBlock, TextBlock.TextProperty, "DeviceLabel", BindingMode.OneWay);
        Bind(CurrentSourceDeviceTextBlock, TextBlock.TextProperty, "CurrentSourceDeviceText", BindingMode.OneWay);
        Bind(ResolutionLabelTextBlock, TextBlock.TextProperty, "ResolutionLabel", BindingMode.OneWay);
        Bind(FramerateLabelTextBlock, TextBlock.TextProperty, "FramerateLabel", BindingMode.OneWay);
        Bind(FpsTextBlock, TextBlock.ForegroundProperty, "FpsColor", BindingMode.OneWay);
        Bind(FpsTextBlock, TextBlock.TextProperty, "FpsText", BindingMode.OneWay);
        Bind(LatencyLabelTextBlock, TextBlock.TextProperty, "LatencyLabel", BindingMode.OneWay);
        // The label and the value below share LatencyVisibility, so they hide and show together.
        Bind(LatencyLabelTextBlock, UIElement.VisibilityProperty, "LatencyVisibility", BindingMode.OneWay);
        Bind(LatencyTextBlock, UIElement.VisibilityProperty, "LatencyVisibility", BindingMode.OneWay);
        Bind(LatencyTextBlock, TextBlock.ForegroundProperty, "LatencyColor", BindingMode.OneWay);
        Bind(LatencyTextBlock, TextBlock.TextProperty, "LatencyText", BindingMode.OneWay);
        Bind(AudioDeviceLabelTextBlock, TextBlock.TextProperty, "AudioDeviceLabel", BindingMode.OneWay);
        Bind(AudioStatusTextBlock, TextBlock.TextProperty, "AudioStatusText", BindingMode.OneWay);
        Bind(ModeLabelTextBlock, TextBlock.TextProperty, "ModeSidebarLabel", BindingMode.OneWay);
        Bind(ModeStatusTextBlock, TextBlock.TextProperty, "ModeStatusText", BindingMode.OneWay);
        Bind(ModeStatusTextBlock, TextBlock.ForegroundProperty, "ModeStatusColor", BindingMode.OneWay);
        Bind(HealthLabelTextBlock, TextBlock.TextProperty, "HealthLabel", BindingMode.OneWay);
        Bind(HealthGradeTextBlock, TextBlock.TextProperty, "HealthGradeText", BindingMode.OneWay);
        Bind(HealthGradeTextBlock, TextBlock.ForegroundProperty, "HealthGradeColor", BindingMode.OneWay);
        Bind(ActualResolutionTextBlock, TextBlock.TextProperty, "ActualResolutionText", BindingMode.OneWay);
        Bind(ActualResolutionTextBlock, TextBlock.ForegroundProperty, "ActualResolutionColor", BindingMode.OneWay);
        Bind(ResolutionMismatchTextBlock, TextBlock.TextProperty, "ResolutionMismatchText", BindingMode.OneWay);
        Bind(ResolutionMismatchTextBlock, UIElement.VisibilityProperty, "ResolutionMismatchVisibility", BindingMode.OneWay);
        Bind(FourKVerificationTextBlock, TextBlock.TextProperty, "FourKVerificationText", BindingMode.OneWay);
        Bind(FourKVerificationTextBlock, UIElement.VisibilityProperty, "FourKVerificationVisibility", BindingMode.OneWay);
        Bind(SignalDot, Shape.FillProperty, "SignalDotColor", BindingMode.OneWay);
        // A coloured dot carries no text, so the same status string used by the text block next to
        // it is given to the dot as its automation name.
        Bind(SignalDot, AutomationProperties.NameProperty, "ViewModel.CaptureSignalStatusText", BindingMode.OneWay);
        Bind(SignalStatusTextBlock, TextBlock.TextProperty, "ViewModel.CaptureSignalStatusText", BindingMode.OneWay);

        // General settings
        Bind(ToggleOrganizeByDate, ToggleSwitch.IsOnProperty, "ViewModel.OrganizeMediaByDate", BindingMode.TwoWay);
        Bind(ToggleAutoUpdateCheck, ToggleSwitch.IsOnProperty, "ViewModel.IsAutomaticUpdateCheckEnabled", BindingMode.TwoWay);

        // Highlight detection
        Bind(ToggleHlHourlyLimit, ToggleSwitch.IsOnProperty, "ViewModel.IsHlHourlyLimitEnabled", BindingMode.TwoWay);
        // The slider writes its double Value back on each change, so the source property receives
        // every intermediate position while dragging.
        Bind(VisualSensitivitySlider, RangeBase.ValueProperty, "VisualSensitivityValue", BindingMode.TwoWay);
        Bind(AudioSensitivitySlider, RangeBase.ValueProperty, "AudioSensitivityValue", BindingMode.TwoWay);
        Bind(ToggleHlAutoSave, ToggleSwitch.IsOnProperty, "ViewModel.HlAutoSave", BindingMode.TwoWay);
        Bind(ToggleHlOcr, ToggleSwitch.IsOnProperty, "ViewModel.HlOcrEnabled", BindingMode.TwoWay);
        Bind(ToggleHlAudio, ToggleSwitch.IsOnProperty, "ViewModel.HlAudioEnabled", BindingMode.TwoWay);
        Bind(ToggleHlVisual, ToggleSwitch.IsOnProperty, "ViewModel.HlVisualEnabled", BindingMode.TwoWay);

        // Audio
        Bind(AudioDeviceCombo, Selector.SelectedItemProperty, "ViewModel.SelectedAudioDevice", BindingMode.TwoWay);
        Bind(ToggleAudioMute, ToggleSwitch.IsOnProperty, "ViewModel.IsAudioMuted", BindingMode.TwoWay);

        // Image adjustments
        Bind(ToggleMirror, ToggleSwitch.IsOnProperty, "IsMirrorEnabled", BindingMode.TwoWay);
        Bind(LutStrengthSlider, RangeBase.ValueProperty, "LutStrengthValue", BindingMode.TwoWay);
        Bind(ToggleLut, ToggleSwitch.IsOnProperty, "IsLutEnabled", BindingMode.TwoWay);
        Bind(SaturationSlider, RangeBase.ValueProperty, "SaturationValue", BindingMode.TwoWay);
        Bind(ContrastSlider, RangeBase.ValueProperty, "ContrastValue", BindingMode.TwoWay);
        Bind(BrightnessSlider, RangeBase.ValueProperty, "BrightnessValue", BindingMode.TwoWay);

        // Beauty filter
        Bind(BeautyPresetCombo, Selector.SelectedValueProperty, "ViewModel.SelectedBeautyPresetId", BindingMode.TwoWay);
        Bind(BeautyStrengthSlider, RangeBase.ValueProperty, "ViewModel.BeautyStrength", BindingMode.TwoWay);
        Bind(BeautyLiftSlider, RangeBase.ValueProperty, "ViewModel.BeautyLift", BindingMode.TwoWay);
        Bind(BeautyWarmthSlider, RangeBase.ValueProperty, "ViewModel.BeautyWarmth", BindingMode.TwoWay);
        Bind(BeautyContrastSlider, RangeBase.ValueProperty, "ViewModel.BeautyContrast", BindingMode.TwoWay);
        Bind(BeautyRosinessSlider, RangeBase.ValueProperty, "ViewModel.BeautyRosiness", BindingMode.TwoWay);

        // Recording output
        Bind(ModeCombo, Selector.SelectedIndexProperty, "RecordingModeIndex", BindingMode.TwoWay);
        // The three-segment path resolves ViewModel, then Settings, then FilePrefix, so edits land
        // on the FilePrefix property of the Settings object.
        Bind(FilePrefixBox, TextBox.TextProperty, "ViewModel.Settings.FilePrefix", BindingMode.TwoWay);
        Bind(FormatCombo, ItemsControl.ItemsSourceProperty, "ViewModel.AvailableFormats", BindingMode.OneWay);
        Bind(FormatCombo, Selector.SelectedItemProperty, "ViewModel.SelectedFormat", BindingMode.TwoWay);
    }

    /// <summary>
    /// Setting Source to the panel makes every binding independent of the controls' DataContext.
    /// The path is a string resolved at run time, so a misspelled name fails without an exception
    /// and leaves the control at its default. A null converter means the values pass through
    /// unconverted.
    /// </summary>
    private void Bind(DependencyObject target, DependencyProperty property, string path, BindingMode mode, IValueConverter converter = null)
    {
        var binding = new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = mode,
            Converter = converter
        };
        // SetBinding replaces any binding already set on that property of the target.
        BindingOperations.SetBinding(target, property, binding);
    }
}

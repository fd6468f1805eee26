/*
 * Wires the heads-up overlay's elements to properties on the overlay itself by creating code-side
 * data bindings rather than markup bindings. ConnectHudBindings walks every element field and
 * calls Bind or BindLabeledButton, which attach a Binding whose source is this control, so each
 * path is resolved against the overlay's own properties. Because the class declares
 * INotifyPropertyChanged, one-way bindings can refresh when it reports a change under the matching
 * property name. The element fields must already refer to live elements before ConnectHudBindings
 * runs, since each binding is attached to whatever object the field holds at that moment.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Dispatching;
using SelvoNor.ViewModels;
using SelvoNor.Models;
using SelvoNor.Services;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.Storage;
using System.IO;
using WinRT.Interop;

namespace SelvoNor.Controls;

public sealed partial class HudOverlay : UserControl, INotifyPropertyChanged
{
    // Director tools row
    private Button DirectorToolsButton;
    /// <summary>
    /// Label text is bound together with the button's accessible name and tooltip, so all three
    /// always show the same string.
    /// </summary>
    private TextBlock DirectorToolsLabel;
    private Button DirectorReviewButton;
    private TextBlock DirectorReviewLabel;
    private Button DirectorHighlightButton;
    private TextBlock DirectorHighlightLabel;
    private Button DirectorReplayButton;
    private TextBlock DirectorReplayLabel;

    // Studio tools
    private Button LutStudioButton;
    private TextBlock LutStudioLabel;
    private Button MonitoringToolsButton;
    private TextBlock MonitoringToolsLabel;
    /// <summary>
    /// Only this badge's Opacity is bound, so the source value fades it rather than toggling its
    /// Visibility.
    /// </summary>
    private FrameworkElement LightStudioNewBadge;
    private PathIcon LightStudioIcon;

    // Highlight / clip / mode buttons
    private Button HighlightToggleButton;
    private TextBlock HighlightToggleLabel;
    private Button SaveClipButton;
    private TextBlock SaveClipLabel;
    private FontIcon SaveClipIconElement;
    /// <summary>
    /// Shown or hidden through a Visibility value from SaveClipLockVisibility.
    /// </summary>
    private FrameworkElement SaveClipLockIcon;
    private Button SwitchModeButton;
    private FontIcon SwitchModeIconElement;
    private TextBlock SwitchModeLabel;
    /// <summary>
    /// This icon and the two below share one glyph path and one foreground path, so the button,
    /// status row and compact row stay in step.
    /// </summary>
    private FontIcon HighlightButtonIconElement;
    private FontIcon HighlightStatusIcon;
    private FontIcon CompactHighlightIcon;

    // Transport buttons
    private Button RecordButton;
    private FontIcon RecordIconElement;
    private TextBlock RecordLabel;
    private Button PauseButton;
    private FontIcon PauseIconElement;
    private TextBlock PauseLabel;
    private Button ScreenshotButton;
    private TextBlock ScreenshotLabel;
    private Button MuteButton;
    private FontIcon MuteIconElement;
    private TextBlock MuteLabel;
    /// <summary>
    /// Typed as FrameworkElement because only its accessible name is bound here.
    /// </summary>
    private FrameworkElement AudioMuteButton;
    private FontIcon AudioMuteIcon;
    private FrameworkElement CompactMuteButton;

    // Status lines
    private TextBlock ClockLine;
    /// <summary>
    /// Runs are inline text inside a TextBlock; binding Run.Text lets one text line mix several
    /// separately coloured values.
    /// </summary>
    private Run CompactClockRun;
    private Run HealthGradeRun;
    private Run CompactHealthGradeRun;
    private Run CpuRun;
    private Run MemoryRun;
    private Run ThermalRun;
    /// <summary>
    /// The full and compact panels share the same visibility source, so both layouts appear or hide
    /// together.
    /// </summary>
    private FrameworkElement SessionStatePanel;
    private FrameworkElement CompactSessionStatePanel;
    private TextBlock ModeLine;
    private FrameworkElement HighlightRow;
    private FrameworkElement BadgesPanel;
    private FrameworkElement EnhancementBadge;
    private TextBlock EnhancementBadgeLabel;
    private FrameworkElement VirtualCameraBadge;
    private TextBlock VirtualCameraBadgeLabel;
    private TextBlock HighlightStatusLabel;
    private TextBlock ExtendCountdownLabel;
    /// <summary>
    /// Dots carry state only through their Fill brush.
    /// </summary>
    private Shape SessionStateDot;
    private Shape CompactSessionStateDot;
    private TextBlock SessionStateLabel;
    private TextBlock CompactSessionStateLabel;
    private TextBlock FormatLabel;
    private TextBlock CompactFormatLabel;
    /// <summary>
    /// The meter's Visibility is bound separately from the fill's Width.
    /// </summary>
    private FrameworkElement AudioLevelMeter;
    private FrameworkElement AudioLevelFill;

    // Mode switch / pin
    private FrameworkElement ModeSwitch;
    private Button PinModeButton;
    private FontIcon PinModeIconElement;
    private TextBlock PinModeLabelText;
    private Button ModeSingleButton;
    private TextBlock ModeSingleLabel;
    private Button ModeDirectorButton;
    private TextBlock ModeDirectorLabel;

    // Device signal
    private Shape SignalDot;
    private Shape CompactSignalDot;
    private TextBlock DeviceNameLabel;

    /// <summary>
    /// Builds a binding whose Source is this control, so a path such as
    /// "ViewModel.LightStudioNewOpacity" reads this control's ViewModel property and then that
    /// object's LightStudioNewOpacity. The default mode is OneWay. Every call in ConnectHudBindings
    /// keeps that default except the light studio icon.
    /// </summary>
    private void Bind(DependencyObject target, DependencyProperty property, string path, BindingMode mode = BindingMode.OneWay)
    {
        // SetBinding attaches the binding to the given object. Reassigning the field later to
        // another element leaves the new element unbound.
        BindingOperations.SetBinding(target, property, new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = mode
        });
    }

    /// <summary>
    /// One source string drives three targets: the button's automation name, its tooltip and the
    /// visible label. For example, if DirectorToolsText is "Tools", screen readers, hover and the
    /// label all show "Tools".
    /// </summary>
    private void BindLabeledButton(DependencyObject button, TextBlock label, string path)
    {
        // The accessible name is bound to the same text as the label so spoken and visible text
        // cannot drift apart.
        Bind(button, AutomationProperties.NameProperty, path);
        Bind(button, ToolTipService.ToolTipProperty, path);
        Bind(label, TextBlock.TextProperty, path);
    }

    /// <summary>
    /// Run once after the element fields are assigned. It makes no bindings of its own beyond these
    /// calls, so any element left out here keeps only the values set in markup or elsewhere.
    /// </summary>
    private void ConnectHudBindings()
    {
        BindLabeledButton(DirectorToolsButton, DirectorToolsLabel, "DirectorToolsText");
        BindLabeledButton(DirectorReviewButton, DirectorReviewLabel, "DirectorReviewText");
        BindLabeledButton(DirectorHighlightButton, DirectorHighlightLabel, "DirectorHighlightText");
        BindLabeledButton(DirectorReplayButton, DirectorReplayLabel, "DirectorReplayText");
        BindLabeledButton(LutStudioButton, LutStudioLabel, "LutStudioBtnText");
        BindLabeledButton(MonitoringToolsButton, MonitoringToolsLabel, "MonitoringToolsText");

        // The path goes through ViewModel, unlike the other paths, which read properties declared
        // directly on this control.
        Bind(LightStudioNewBadge, UIElement.OpacityProperty, "ViewModel.LightStudioNewOpacity");
        // OneTime reads the geometry once when the binding is attached. Later change notifications
        // for LightStudioIconGeometry do not update the icon.
        Bind(LightStudioIcon, PathIcon.DataProperty, "LightStudioIconGeometry", BindingMode.OneTime);

        BindLabeledButton(HighlightToggleButton, HighlightToggleLabel, "HighlightToggleBtnText");
        // A local binding on Background overrides any Background set by a style, so the cell
        // colour comes from HighlightCellBackground.
        Bind(HighlightToggleButton, Control.BackgroundProperty, "HighlightCellBackground");

        BindLabeledButton(SaveClipButton, SaveClipLabel, "SaveClipText");
        // Enabled state follows CanSaveClip. A disabled button ignores clicks without further
        // checks here.
        Bind(SaveClipButton, Control.IsEnabledProperty, "CanSaveClip");

        BindLabeledButton(SwitchModeButton, SwitchModeLabel, "SwitchModeText");
        Bind(SwitchModeIconElement, FontIcon.GlyphProperty, "SwitchModeIcon");
        Bind(SwitchModeIconElement, IconElement.ForegroundProperty, "SwitchModeColor");

        Bind(SaveClipIconElement, FontIcon.GlyphProperty, "SaveClipIcon");
        Bind(SaveClipIconElement, IconElement.ForegroundProperty, "SaveClipIconBrush");
        Bind(SaveClipLockIcon, UIElement.VisibilityProperty, "SaveClipLockVisibility");

        // The glyph and foreground for the three highlight icons come from two shared paths, so a
        // change to either updates all three icons at once.
        Bind(HighlightButtonIconElement, FontIcon.GlyphProperty, "HighlightButtonIcon");
        Bind(HighlightStatusIcon, FontIcon.GlyphProperty, "HighlightButtonIcon");
        Bind(CompactHighlightIcon, FontIcon.GlyphProperty, "HighlightButtonIcon");
        Bind(HighlightButtonIconElement, IconElement.ForegroundProperty, "HighlightButtonForeground");
        Bind(HighlightStatusIcon, IconElement.ForegroundProperty, "HighlightButtonForeground");
        Bind(CompactHighlightIcon, IconElement.ForegroundProperty, "HighlightButtonForeground");

        BindLabeledButton(RecordButton, RecordLabel, "RecordButtonText");
        Bind(RecordButton, Control.BackgroundProperty, "RecordCellBackground");

        BindLabeledButton(PauseButton, PauseLabel, "PauseButtonText");
        // Pause is gated by CanPause and also takes its own background, so enabled state and
        // colour are set independently.
        Bind(PauseButton, Control.IsEnabledProperty, "CanPause");
        Bind(PauseButton, Control.BackgroundProperty, "PauseCellBackground");

        BindLabeledButton(ScreenshotButton, ScreenshotLabel, "ScreenshotBtnText");
        Bind(ScreenshotButton, Control.IsEnabledProperty, "CanTakeScreenshot");

        BindLabeledButton(MuteButton, MuteLabel, "MuteButtonText");
        // The audio and compact mute elements get only the accessible name. They share
        // MuteButtonText with the main mute button, so all three are announced the same way.
        Bind(AudioMuteButton, AutomationProperties.NameProperty, "MuteButtonText");
        Bind(CompactMuteButton, AutomationProperties.NameProperty, "MuteButtonText");
        Bind(MuteButton, Control.BackgroundProperty, "MuteCellBackground");

        // MuteIconElement and AudioMuteIcon share both glyph and brush, so the two mute icons
        // always match.
        Bind(MuteIconElement, FontIcon.GlyphProperty, "AudioIcon");
        Bind(AudioMuteIcon, FontIcon.GlyphProperty, "AudioIcon");
        Bind(MuteIconElement, IconElement.ForegroundProperty, "AudioIconBrush");
        Bind(AudioMuteIcon, IconElement.ForegroundProperty, "AudioIconBrush");

        Bind(PauseIconElement, FontIcon.GlyphProperty, "PauseIconGlyph");
        Bind(PauseIconElement, IconElement.ForegroundProperty, "PauseIconBrush");
        Bind(RecordIconElement, FontIcon.GlyphProperty, "RecordIconGlyph");

        // The full clock line and the compact clock Run read the same ClockLineText.
        Bind(ClockLine, TextBlock.TextProperty, "ClockLineText");
        Bind(CompactClockRun, Run.TextProperty, "ClockLineText");

        Bind(HealthGradeRun, Run.TextProperty, "HealthGradeText");
        Bind(CompactHealthGradeRun, Run.TextProperty, "HealthGradeText");
        // Foreground is bound on the Runs, so the grade's colour can differ from the rest of the
        // text in the containing TextBlock.
        Bind(HealthGradeRun, TextElement.ForegroundProperty, "HealthGradeColor");
        Bind(CompactHealthGradeRun, TextElement.ForegroundProperty, "HealthGradeColor");

        // CPU, memory and thermal each pair a text path with its own brush path, giving each
        // reading a separate colour.
        Bind(CpuRun, Run.TextProperty, "CpuText");
        Bind(CpuRun, TextElement.ForegroundProperty, "CpuBrush");
        Bind(MemoryRun, Run.TextProperty, "MemoryText");
        Bind(MemoryRun, TextElement.ForegroundProperty, "MemoryBrush");
        Bind(ThermalRun, Run.TextProperty, "ThermalText");
        Bind(ThermalRun, TextElement.ForegroundProperty, "ThermalBrush");

        Bind(SessionStatePanel, UIElement.VisibilityProperty, "SessionStateVisibility");
        Bind(CompactSessionStatePanel, UIElement.VisibilityProperty, "SessionStateVisibility");

        // ModeLine's text and its visibility come from separate properties, so hiding it does not
        // require clearing the text.
        Bind(ModeLine, TextBlock.TextProperty, "ModeLineText");
        Bind(ModeLine, UIElement.VisibilityProperty, "ModeLineVisibility");

        Bind(HighlightRow, UIElement.VisibilityProperty, "HighlightRowVisibility");
        Bind(BadgesPanel, UIElement.VisibilityProperty, "BadgesVisibility");
        // Each badge has its own visibility, while BadgesPanel above controls the whole group.
        Bind(EnhancementBadge, UIElement.VisibilityProperty, "EnhancementBadgeVisibility");
        Bind(VirtualCameraBadge, UIElement.VisibilityProperty, "VirtualCameraBadgeVisibility");
        Bind(VirtualCameraBadgeLabel, TextBlock.TextProperty, "VirtualCameraBadgeText");
        Bind(EnhancementBadgeLabel, TextBlock.TextProperty, "EnhancementBadgeText");

        Bind(HighlightStatusLabel, TextBlock.TextProperty, "HighlightStatusText");
        Bind(ExtendCountdownLabel, TextBlock.TextProperty, "ExtendCountdownText");
        // The countdown's text and visibility are separate properties, so the label can be hidden
        // while its text stays set.
        Bind(ExtendCountdownLabel, UIElement.VisibilityProperty, "ExtendCountdownVisibility");

        Bind(SessionStateDot, Shape.FillProperty, "SessionStateDotBrush");
        Bind(CompactSessionStateDot, Shape.FillProperty, "SessionStateDotBrush");
        Bind(SessionStateLabel, TextBlock.TextProperty, "SessionStateText");
        Bind(CompactSessionStateLabel, TextBlock.TextProperty, "SessionStateText");
        // Only the full session label is given a Style binding; the compact label receives just
        // text and foreground. The local Foreground binding on the next line outranks any
        // Foreground the bound style sets.
        Bind(SessionStateLabel, FrameworkElement.StyleProperty, "SessionStateTextStyle");
        Bind(SessionStateLabel, TextBlock.ForegroundProperty, "SessionStateTextBrush");
        Bind(CompactSessionStateLabel, TextBlock.ForegroundProperty, "SessionStateTextBrush");

        Bind(FormatLabel, TextBlock.TextProperty, "FormatText");
        Bind(CompactFormatLabel, TextBlock.TextProperty, "FormatText");
        Bind(FormatLabel, UIElement.VisibilityProperty, "FormatVisibility");
        Bind(CompactFormatLabel, UIElement.VisibilityProperty, "FormatVisibility");

        Bind(AudioLevelMeter, UIElement.VisibilityProperty, "AudioLevelVisibility");
        // The value from AudioLevelWidth becomes the fill element's Width directly, so the source
        // must yield a number that Width accepts.
        Bind(AudioLevelFill, FrameworkElement.WidthProperty, "AudioLevelWidth");

        // The mode switch container receives only an accessible name.
        Bind(ModeSwitch, AutomationProperties.NameProperty, "ModeSwitchLabel");
        BindLabeledButton(PinModeButton, PinModeLabelText, "PinModeLabel");
        Bind(PinModeIconElement, FontIcon.GlyphProperty, "PinModeIcon");
        Bind(PinModeIconElement, IconElement.ForegroundProperty, "PinModeColor");

        // Unlike BindLabeledButton, these mode buttons get an automation name and label but no
        // tooltip.
        Bind(ModeSingleButton, AutomationProperties.NameProperty, "ModeSingleText");
        Bind(ModeSingleLabel, TextBlock.TextProperty, "ModeSingleText");
        Bind(ModeSingleButton, Control.BackgroundProperty, "ModeSingleBackground");
        Bind(ModeDirectorButton, AutomationProperties.NameProperty, "ModeDirectorText");
        Bind(ModeDirectorLabel, TextBlock.TextProperty, "ModeDirectorText");
        Bind(ModeDirectorButton, Control.BackgroundProperty, "ModeDirectorBackground");
        // Each mode label also takes its own foreground, so the selected and unselected modes can
        // be coloured differently.
        Bind(ModeDirectorLabel, TextBlock.ForegroundProperty, "ModeDirectorForeground");
        Bind(ModeSingleLabel, TextBlock.ForegroundProperty, "ModeSingleForeground");

        // Both signal dots share one fill and one accessible name, so status is reported by name
        // as well as by colour.
        Bind(SignalDot, Shape.FillProperty, "SignalDotColor");
        Bind(CompactSignalDot, Shape.FillProperty, "SignalDotColor");
        Bind(SignalDot, AutomationProperties.NameProperty, "SignalStatusAutomationName");
        Bind(CompactSignalDot, AutomationProperties.NameProperty, "SignalStatusAutomationName");

        // The device name uses the same three-way pattern as BindLabeledButton, but applies it to
        // a single TextBlock, so its text, accessible name and tooltip match.
        Bind(DeviceNameLabel, TextBlock.TextProperty, "DeviceNameText");
        Bind(DeviceNameLabel, AutomationProperties.NameProperty, "DeviceNameText");
        Bind(DeviceNameLabel, ToolTipService.ToolTipProperty, "DeviceNameText");
    }
}

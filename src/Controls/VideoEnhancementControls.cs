/*
 * Builds and wires the Pro options panel. InitializeProControls sets a caption font size on most
 * combo boxes and gives controls automation IDs. It subscribes each control's change or click
 * event to its own handler. It then places the controls, in a fixed order, into the host panels
 * for anti-aliasing, frame generation, clean, super resolution, HDR, exclusion zones, presets and
 * GPU. TwoColumns and WrapProCard are small layout builders used throughout the wiring.
 */
using System;
using CommunityToolkit.WinUI.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Windows.Graphics;
using Windows.Storage.Pickers;
using Windows.UI;
using Microsoft.UI.Windowing;
using WinRT.Interop;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI.Text;
using Windows.System;
namespace SelvoNor.Controls;

/// <summary>Pro 面板接线（从 VideoEnhancementControls 构造器拆出，降 InitializeComponent 字节风险）。纯方法体。</summary>
public sealed partial class VideoEnhancementControls
{
    /// <summary>
    /// Does all Pro panel wiring in one pass and must run only once per instance: a second call
    /// would attach every handler again, so each handler would run twice per change. A second call
    /// would also try to re-parent controls that already sit in a host.
    /// </summary>
    private void InitializeProControls()
    {
        BuildPipelineOrderStrip();
        // The handler is an anonymous delegate, so it cannot later be detached with -=. Each
        // recording-source choice change is passed straight to QueueRecordingSourceRefresh.
        RecordingSourceSync.ChoiceChanged += delegate{ QueueRecordingSourceRefresh(); };
        // Only the combos in this array get the caption font size, so a new combo must be added
        // here to match. Any combo not listed keeps its default size.
        foreach (var combo in new[] { _aaAlgoCombo, _aaQualityCombo, _aaTemporalCombo, _fgAlgoCombo, _fgMultCombo, _fgOfAlgoCombo, _fgMotionQualityCombo,
            _fgDupCombo, _fgFpsCapCombo, _srWinAlgoCombo, _srTargetTierCombo, _srMotionSourceCombo, _srQualityTierCombo, _srDownscaleTargetCombo,
            _srEngineCombo, _rtxVsrTierCombo, _downscaleBackCombo, _aiDetailCombo, _ezActiveZoneCombo, _ezShapeCombo, _customPresetCombo, _gpuAdapterCombo, _gpuPriorityCombo, _displaySyncCombo })
            combo.FontSize = JDTypography.Caption;
        // ── 抗锯齿 PRO 选项 ──
        AutomationProperties.SetAutomationId(_aaAlgoCombo, "V24AaAlgoCombo");
        // These automation IDs are the strings UI automation looks controls up by, so renaming one
        // breaks any lookup that uses the old ID.
        AutomationProperties.SetAutomationId(_aaQualityCombo, "V24AaQualityCombo");
        AutomationProperties.SetAutomationId(_aaTemporalCombo, "V24AaTemporalCombo");
        // Each anti-aliasing combo writes its own Wave2 setting (algorithm, quality, temporal).
        _aaAlgoCombo.SelectionChanged += OnAaAlgoChanged;
        _aaQualityCombo.SelectionChanged += OnAaQualityChanged;
        _aaTemporalCombo.SelectionChanged += OnAaTemporalChanged;
        // The order of the Add calls sets the order of children in the host: the algorithm combo
        // comes first, then quality and temporal side by side in one row.
        AaPrimaryHost.Children.Add(_aaAlgoCombo);
        AaPrimaryHost.Children.Add(TwoColumns(_aaQualityCombo, _aaTemporalCombo));
        // ── 动作补帧 PRO 选项控件 ──
        AutomationProperties.SetAutomationId(_fgAlgoCombo, "V21ProFgAlgoCombo");
        AutomationProperties.SetAutomationId(_fgMultCombo, "V21ProFgMultCombo");
        AutomationProperties.SetAutomationId(_fgDupCombo, "V21ProFgDupCombo");
        AutomationProperties.SetAutomationId(_fgFpsCapCombo, "V21ProFgFpsCapCombo");
        // Text blocks such as the advice text get automation IDs too, so their content can be read
        // through UI automation.
        AutomationProperties.SetAutomationId(_pauseFgCompareToggle, "V21ProPauseFgCompareToggle");
        AutomationProperties.SetAutomationId(_fgAdviceText, "V21EnhancementFrameGenAdviceText");
        _fgAlgoCombo.SelectionChanged += OnFgAlgoChanged;
        _fgMultCombo.SelectionChanged += OnFgMultiplierChanged;
        // Toggle switches report changes through Toggled, while combo boxes use SelectionChanged.
        // Each control still routes to a handler of its own.
        _fgPerfModeToggle.Toggled += OnFgPerfModeToggled;
        _fgStrictPacingToggle.Toggled += OnFgStrictPacingToggled;
        _fgAutoMultToggle.Toggled += OnFgAutoMultToggled;
        // Cadence repair, scene-cut guard and halo guard each write their own Wave2 flag.
        _fgCadenceRepairToggle.Toggled += OnFgCadenceRepairToggled;
        _fgAutoHudLockToggle.Toggled += OnFgAutoHudLockToggled;
        _fgSceneCutGuardToggle.Toggled += OnFgSceneCutGuardToggled;
        _fgOfAlgoCombo.SelectionChanged += OnFgOfAlgoChanged;
        _fgHaloGuardToggle.Toggled += OnFgHaloGuardToggled;
        _fgMotionQualityCombo.SelectionChanged += OnFgMotionQualityChanged;
        _fgDupEnabledToggle.Toggled += OnFgDupEnabledToggled;
        _fgDupCombo.SelectionChanged += OnFgDupModeChanged;
        _fgLowLatencyToggle.Toggled += OnFgLowLatencyToggled;
        _fgFpsCapCombo.SelectionChanged += OnFgFpsCapChanged;
        AutomationProperties.SetAutomationId(_amdFrcToggle, "V23AmdFrcToggle");
        _amdFrcToggle.Toggled += OnAmdFrcToggled;
        _pauseFgCompareToggle.Toggled += OnPauseFgCompareToggled;
        AutomationProperties.SetAutomationId(_fgUseOfButton, "V21ProFgUseOpticalFlow");
        // The optical-flow button's click goes to OnFgAlgoResetClick, not to a handler of its own
        // name.
        _fgUseOfButton.Click += OnFgAlgoResetClick;
        // The primary frame-generation host gets the most-used controls. Everything from here to
        // the end of this section goes into FrameGenMoreHost instead.
        FrameGenPrimaryHost.Children.Add(_fgUseOfButton);
        FrameGenPrimaryHost.Children.Add(TwoColumns(_fgAlgoCombo, _fgMultCombo));
        FrameGenPrimaryHost.Children.Add(_fgAutoMultToggle);
        FrameGenPrimaryHost.Children.Add(_fgAdviceText);
        FrameGenPrimaryHost.Children.Add(_fgRefreshWarnText);
        FrameGenMoreHost.Children.Add(TwoColumns(_fgPerfModeToggle, _fgStrictPacingToggle));
        FrameGenMoreHost.Children.Add(TwoColumns(_fgCadenceRepairToggle, _fgAutoHudLockToggle));
        FrameGenMoreHost.Children.Add(_fgSceneCutGuardToggle);
        // The optical-flow advanced controls are gathered in one stack and then framed as a single
        // card by WrapProCard, so they appear as one visual group inside FrameGenMoreHost.
        var opticalFlowAdvancedStack = new StackPanel { Spacing = 8 };
        opticalFlowAdvancedStack.Children.Add(_fgOfSubgroupHeader);
        opticalFlowAdvancedStack.Children.Add(_fgMotionQualityCombo);
        opticalFlowAdvancedStack.Children.Add(TwoColumns(_fgHaloGuardToggle, _fgLowLatencyToggle));
        opticalFlowAdvancedStack.Children.Add(TwoColumns(_fgDupEnabledToggle, _fgDupCombo));
        opticalFlowAdvancedStack.Children.Add(_fgDupNoteText);
        FrameGenMoreHost.Children.Add(WrapProCard(opticalFlowAdvancedStack));
        FrameGenMoreHost.Children.Add(_fgFpsCapCombo);
        FrameGenMoreHost.Children.Add(_pauseFgCompareToggle);
        FrameGenMoreHost.Children.Add(_amdFrcToggle);
        FrameGenMoreHost.Children.Add(_fgVcamWarnText);
        // A XAML element can have only one parent, so each control here is added to exactly one
        // host or row. Adding it to a second one would throw.
        AutomationProperties.SetAutomationId(_srEngineCombo, "V21ProSrEngineCombo");
        AutomationProperties.SetAutomationId(_rtxVsrTierCombo, "V21ProRtxVsrTierCombo");
        AutomationProperties.SetAutomationId(_downscaleBackCombo, "V21ProDownscaleBackCombo");
        _srWinAlgoCombo.SelectionChanged += OnSrWinAlgoChanged;
        _srTargetTierCombo.SelectionChanged += OnSrTargetTierChanged;
        _srMotionSourceCombo.SelectionChanged += OnSrMotionSourceChanged;
        _srQualityTierCombo.SelectionChanged += OnSrQualityTierChanged;
        _srDownscaleTargetCombo.SelectionChanged += OnSrDownscaleTargetChanged;
        _srEngineCombo.SelectionChanged += OnSrEngineChanged;
        _rtxVsrTierCombo.SelectionChanged += OnRtxVsrTierChanged;
        // The AI detail combo and its status text go into the clean section's primary host, not
        // into a super-resolution host.
        AutomationProperties.SetAutomationId(_aiDetailCombo, "V23AiDetailCombo");
        _aiDetailCombo.SelectionChanged += OnAiDetailChanged;
        CleanPrimaryHost.Children.Add(_aiDetailCombo);
        CleanPrimaryHost.Children.Add(_aiDetailStatusText);
        _downscaleBackCombo.SelectionChanged += OnDownscaleBackChanged;
        SuperResolutionPrimaryHost.Children.Add(_srEngineCombo);
        SuperResolutionPrimaryHost.Children.Add(_srScaleNoteText);
        SuperResolutionPrimaryHost.Children.Add(_srChainText);
        SuperResolutionMoreHost.Children.Add(_rtxVsrTierCombo);
        SuperResolutionMoreHost.Children.Add(_downscaleBackCombo);
        // This runs after the super-resolution handlers are attached, so any selection it changes
        // on those combos will reach their handlers.
        MigrateHiddenWave2SrFields();
        AutomationProperties.SetAutomationId(_rtxTrueHdrToggle, "V21ProRtxTrueHdrToggle");
        _rtxTrueHdrToggle.Toggled += OnSetXrTrueHdr;
        // Slider ValueChanged fires for each value step while dragging, so these HDR handlers may
        // run many times during one drag.
        _hdrNitsSlider.ValueChanged += OnSetHdrPeakNits;
        _hdrExposureSlider.ValueChanged += OnSetHdrExposure;
        AutomationProperties.SetAutomationId(_hdrInputCombo, "V21ProHdrInputCombo");
        _hdrInputCombo.SelectionChanged += OnSetHdrInput;
        HdrPrimaryHost.Children.Add(_hdrInputCombo);
        HdrPrimaryHost.Children.Add(_rtxTrueHdrToggle); HdrPrimaryHost.Children.Add(_rtxTrueHdrBadge); HdrPrimaryHost.Children.Add(_trueHdrNoteText);
        // Each value label is added just before its slider, so the label sits above the slider it
        // describes.
        HdrMoreHost.Children.Add(_hdrNitsValText); HdrMoreHost.Children.Add(_hdrNitsSlider);
        HdrMoreHost.Children.Add(_hdrExposureValText); HdrMoreHost.Children.Add(_hdrExposureSlider);
        AutomationProperties.SetAutomationId(_ezActiveZoneCombo, "V21ProEzActiveZoneCombo");
        AutomationProperties.SetAutomationId(_ezAddBtn, "V21ProEzAddBtn");
        AutomationProperties.SetAutomationId(_ezRemoveBtn, "V21ProEzRemoveBtn");
        AutomationProperties.SetAutomationId(_ezShapeCombo, "V21ProEzShapeCombo");
        AutomationProperties.SetAutomationId(_ezFeatherSlider, "V21ProEzFeatherSlider");
        _ezActiveZoneCombo.SelectionChanged += OnActiveZoneChanged;
        _ezAddBtn.Click += OnAddZone;
        _ezRemoveBtn.Click += OnRemoveZone;
        _ezShapeCombo.SelectionChanged += OnSetZoneShape;
        _ezFeatherSlider.ValueChanged += OnSetZoneFeather;
        // The add and remove zone buttons share one horizontal row.
        var zoneRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        zoneRow.Children.Add(_ezAddBtn); zoneRow.Children.Add(_ezRemoveBtn);
        // This grid has no row or column definitions, so the label and value text share one cell
        // and overlap. How they are placed depends on their own alignment settings.
        var featherHeader = new Grid();
        featherHeader.Children.Add(_ezFeatherLabel); featherHeader.Children.Add(_ezFeatherValText);
        var featherRow = new StackPanel { Spacing = 2 };
        featherRow.Children.Add(featherHeader); featherRow.Children.Add(_ezFeatherSlider);
        ExclusionMoreHost.Children.Add(_ezActiveZoneCombo); ExclusionMoreHost.Children.Add(zoneRow);
        ExclusionMoreHost.Children.Add(_ezShapeCombo); ExclusionMoreHost.Children.Add(featherRow);
        ExclusionMoreHost.Children.Add(_ezEscHintText); ExclusionMoreHost.Children.Add(_ezNoteText);
        AutomationProperties.SetAutomationId(_customPresetCombo, "V21CustomPresetCombo");
        AutomationProperties.SetAutomationId(_customPresetNameBox, "V21CustomPresetNameBox");
        AutomationProperties.SetAutomationId(_customPresetSaveBtn, "V21CustomPresetSaveBtn");
        AutomationProperties.SetAutomationId(_customPresetDeleteBtn, "V21CustomPresetDeleteBtn");
        // WithStyle applies the named style resource to the name box.
        _customPresetNameBox.WithStyle("JDTextBoxStyle");
        _customPresetCombo.SelectionChanged += OnCustomPresetChanged;
        _customPresetSaveBtn.Click += OnSaveCustomPreset;
        _customPresetDeleteBtn.Click += OnDeleteCustomPreset;
        // The star column takes whatever width is left after the two Auto button columns and the
        // spacing. For example, at 300 wide with buttons of 60 and 70, two 6-unit gaps leave 300 −
        // 60 − 70 − 12 = 158 for the name box.
        var presetRow = new Grid { ColumnSpacing = 6 };
        presetRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        presetRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        presetRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(_customPresetNameBox, 0); Grid.SetColumn(_customPresetSaveBtn, 1); Grid.SetColumn(_customPresetDeleteBtn, 2);
        presetRow.Children.Add(_customPresetNameBox); presetRow.Children.Add(_customPresetSaveBtn); presetRow.Children.Add(_customPresetDeleteBtn);
        // The stack is kept in _legacyPresetStack so it can be reached after setup, and the local
        // alias is used for building it.
        _legacyPresetStack = new StackPanel { Spacing = 6 }; var presetStack = _legacyPresetStack;
        presetStack.Children.Add(_presetHeader);
        presetStack.Children.Add(_customPresetCombo);
        presetStack.Children.Add(presetRow); presetStack.Children.Add(_customPresetStatusText);
        // The preset stack is added to ProToolsHost before the GPU toggle and body, so presets
        // appear above the GPU group.
        ProToolsHost.Children.Add(presetStack);
        AutomationProperties.SetAutomationId(_gpuProToggleBtn, "V21ProGpuExpander");
        // The chevron and header text are combined into one horizontal stack and used as the
        // toggle button's content, so clicking anywhere on the header runs OnGpuProToggle.
        var gpuHeaderContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        gpuHeaderContent.Children.Add(_gpuProChevron); gpuHeaderContent.Children.Add(_gpuProHeaderText);
        _gpuProToggleBtn.Content = gpuHeaderContent;
        // Expanding or collapsing the GPU group is layout state only (see OnGpuProToggle).
        _gpuProToggleBtn.Click += OnGpuProToggle;
        AutomationProperties.SetAutomationId(_gpuAdapterCombo, "V21ProGpuAdapterCombo");
        AutomationProperties.SetAutomationId(_gpuPriorityCombo, "V21ProGpuPriorityCombo");
        AutomationProperties.SetAutomationId(_displaySyncCombo, "V21ProDisplaySyncCombo");
        _gpuAdapterCombo.SelectionChanged += OnGpuAdapterChanged;
        _gpuPriorityCombo.SelectionChanged += OnGpuPriorityChanged;
        _displaySyncCombo.SelectionChanged += OnDisplaySyncChanged;
        var gpuStack = new StackPanel { Spacing = 8 };
        // BuildGpuCapabilityCard is called here and its card is placed first in the GPU stack,
        // above the adapter combo.
        gpuStack.Children.Add(BuildGpuCapabilityCard());
        gpuStack.Children.Add(_gpuAdapterCombo);
        gpuStack.Children.Add(_gpuRestartHintText);
        gpuStack.Children.Add(_gpuPriorityCombo);
        gpuStack.Children.Add(_displaySyncCombo);
        gpuStack.Children.Add(_vrrBadgeText);
        // The whole GPU stack sits inside _gpuProBody, and the body is what follows the toggle
        // button in ProToolsHost.
        _gpuProBody.Children.Add(gpuStack);
        // The toggle button is added immediately before the body it controls, so the body appears
        // directly below its header.
        ProToolsHost.Children.Add(_gpuProToggleBtn);
        ProToolsHost.Children.Add(_gpuProBody);
    }
    /// <summary>
    /// Splits the width into two equal star columns with 8 units between them. At 308 wide, each
    /// side gets (308 − 8) / 2 = 150. Both elements must not already have a parent, and their
    /// Grid.Column attached property is overwritten.
    /// </summary>
    private static Grid TwoColumns(FrameworkElement left, FrameworkElement right)
    {
        var grid = new Grid { ColumnSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(left, 0); Grid.SetColumn(right, 1);
        grid.Children.Add(left); grid.Children.Add(right);
        return grid;
    }
    /// <summary>
    /// Wraps one element in a Border styled with the subtle card style. The Border returned by
    /// WithStyle is the result the caller adds to a host.
    /// </summary>
    private static Border WrapProCard(UIElement child) => new Border { Child = child }.WithStyle("JDSubtleCardStyle");
}

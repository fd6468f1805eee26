/*
 * Holds the state of a user control that builds much of its interface in code. Readonly controls
 * are created once per instance during construction and kept for its lifetime, while nullable
 * fields start empty. Static flags are shared by every instance in the process, so they keep their
 * values when the control is recreated. Instance flags and caches reset to their defaults with
 * each new control.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml.Shapes;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI;
using WinRT.Interop;
using Application = Microsoft.UI.Xaml.Application;
using Color = Windows.UI.Color;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using RoutedEventArgs = Microsoft.UI.Xaml.RoutedEventArgs;
using Thickness = Microsoft.UI.Xaml.Thickness;
using VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl
{
    /// <summary>
    /// An instance field, so it resets to false for every new control, unlike the static expansion
    /// flags below.
    /// </summary>
    private bool _vcamGuideExpanded;

    string? StrengthReasonCache;

    const string GpuKey = "video_enhancement/gpu/";

    /// <summary>
    /// Each caption block looks up its style in its field initializer, so the lookup runs once per
    /// instance, before any constructor body. Application.Current and its resources must therefore
    /// already be in place when the control is constructed.
    /// </summary>
    readonly TextBlock _gpuCapHeaderText = new() { Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"] };
    readonly TextBlock _gpuCapDetectedText = new() { TextWrapping = TextWrapping.Wrap, Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"] };
    readonly TextBlock _gpuCapBackendText = new() { TextWrapping = TextWrapping.Wrap, Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"] };
    readonly TextBlock _gpuCapTierText = new() { TextWrapping = TextWrapping.Wrap, Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"] };
    readonly TextBlock _gpuCapNotesText = new() { TextWrapping = TextWrapping.Wrap, Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"] };
    string? _gpuCapLastRendered;

    /// <summary>
    /// Static, so this value is shared by every instance of the control and outlives any single
    /// one; it starts false once per process.
    /// </summary>
    static bool s_expansionLoaded;

    /// <summary>
    /// The list reference is fixed, but its contents are not; it starts empty.
    /// </summary>
    readonly System.Collections.Generic.List<JDSliderAssist> _sliderAssists = new();
    bool _slidersAttached;

    static bool s_lutExpanded;
    string? _lutCategory;
    bool _outputSyncing;

    /// <summary>
    /// Keyed by stage id, so the dictionary can hold at most one button per stage.
    /// </summary>
    readonly Dictionary<PreviewVideoEnhancementPolicy.Wave2PipelineStageId, Button> _pipelineChipButtons = new();
    bool _isSyncingPro;
    /// <summary>
    /// Neither list is readonly: each starts empty rather than null, and the whole list may be
    /// replaced.
    /// </summary>
    List<V21CustomPresetRecord> _customPresets = new();
    List<GpuAdapterItem> _gpuAdapters = new();

    readonly ComboBox _aaAlgoCombo = new();
    readonly ComboBox _aaQualityCombo = new();
    readonly ComboBox _aaTemporalCombo = new();
    readonly ComboBox _fgAlgoCombo = new();
    readonly ComboBox _fgMultCombo = new();
    readonly TextBlock _fgAdviceText = new();
    readonly TextBlock _fgRefreshWarnText = new();
    readonly TextBlock _fgAlgoNoteText = new();
    readonly ToggleSwitch _fgPerfModeToggle = new();
    readonly ToggleSwitch _fgStrictPacingToggle = new();
    readonly ToggleSwitch _fgAutoMultToggle = new();
    readonly ToggleSwitch _fgCadenceRepairToggle = new();
    readonly ToggleSwitch _fgAutoHudLockToggle = new();
    readonly ToggleSwitch _fgSceneCutGuardToggle = new();
    readonly TextBlock _fgOfSubgroupHeader = new();
    readonly ComboBox _fgOfAlgoCombo = new();
    readonly ToggleSwitch _fgHaloGuardToggle = new();
    readonly ComboBox _fgMotionQualityCombo = new();
    readonly ToggleSwitch _fgDupEnabledToggle = new();
    readonly ComboBox _fgDupCombo = new();
    readonly TextBlock _fgDupNoteText = new();
    readonly ToggleSwitch _fgLowLatencyToggle = new();
    readonly ComboBox _fgFpsCapCombo = new();
    readonly ToggleSwitch _pauseFgCompareToggle = new();
    readonly ToggleSwitch _amdFrcToggle = new();
    readonly TextBlock _fgVcamWarnText = new();
    readonly TextBlock _fgHudNoteText = new();
    readonly HyperlinkButton _fgUseOfButton = new();
    readonly ComboBox _srWinAlgoCombo = new();
    readonly ComboBox _srTargetTierCombo = new();
    readonly ComboBox _srMotionSourceCombo = new();
    readonly ComboBox _srQualityTierCombo = new();
    readonly ComboBox _srDownscaleTargetCombo = new();
    readonly ComboBox _srEngineCombo = new();
    readonly TextBlock _srChainText = new();
    readonly ComboBox _rtxVsrTierCombo = new();
    readonly ComboBox _aiDetailCombo = new();
    readonly TextBlock _aiDetailStatusText = new();
    readonly TextBlock _rtxVsrTierNoteText = new();
    readonly ComboBox _downscaleBackCombo = new();
    readonly TextBlock _downscaleNoteText = new();
    readonly TextBlock _srBackendNoteText = new();
    readonly TextBlock _srScaleNoteText = new();
    readonly ToggleSwitch _rtxTrueHdrToggle = new();
    readonly ComboBox _hdrInputCombo = new();
    readonly TextBlock _rtxTrueHdrBadge = new();
    readonly TextBlock _trueHdrNoteText = new();
    readonly TextBlock _hdrNitsValText = new();
    readonly Slider _hdrNitsSlider = new();
    readonly TextBlock _hdrExposureValText = new();
    readonly Slider _hdrExposureSlider = new();
    readonly ComboBox _ezActiveZoneCombo = new();
    readonly Button _ezAddBtn = new();
    readonly Button _ezRemoveBtn = new();
    readonly ComboBox _ezShapeCombo = new();
    readonly TextBlock _ezFeatherLabel = new();
    readonly TextBlock _ezFeatherValText = new();
    readonly Slider _ezFeatherSlider = new();
    readonly TextBlock _ezEscHintText = new();
    readonly TextBlock _ezNoteText = new();
    int _activeZoneIndex;

    readonly TextBlock _presetHeader = new();
    readonly ComboBox _customPresetCombo = new();
    readonly TextBox _customPresetNameBox = new();
    readonly Button _customPresetSaveBtn = new();
    readonly Button _customPresetDeleteBtn = new();
    readonly TextBlock _customPresetStatusText = new();

    readonly Button _gpuProToggleBtn = new();
    readonly FontIcon _gpuProChevron = new();
    readonly StackPanel _gpuProBody = new();
    bool _gpuProExpanded;
    readonly TextBlock _gpuProHeaderText = new();
    readonly ComboBox _gpuAdapterCombo = new();
    readonly TextBlock _gpuRestartHintText = new();
    readonly ComboBox _gpuPriorityCombo = new();
    readonly ComboBox _displaySyncCombo = new();
    readonly TextBlock _vrrBadgeText = new();
    readonly TextBlock _proTelemetryText = new();
    /// <summary>
    /// Holds DateTime.MinValue until it is first assigned.
    /// </summary>
    DateTime _lastProGpuProbeUtc;
    CaptureCore.GpuHardwareProbeV21 _cachedProGpuProbe;
    /// <summary>
    /// Starts false; it is read alongside the cached probe field, whose default value alone can't
    /// show whether a probe has been stored.
    /// </summary>
    bool _hasCachedProGpuProbe;

    /// <summary>
    /// Public, so code outside the control can read the same key string.
    /// </summary>
    public const string ActiveCustomPresetKey = "enh.active_custom_preset.v1";

    /// <summary>
    /// These preset widgets are nullable and stay null until assigned, so code that reads them has
    /// to handle null.
    /// </summary>
    StackPanel? _legacyPresetStack;
    DropDownButton? _presetPicker;
    TextBlock? _presetPickerText;
    DropDownButton? _splitPicker;
    TextBlock? _splitPickerText;
    StackPanel? _myPresetsList;

    bool _flatLayoutApplied;

    /// <summary>
    /// Like the other static flags, these expansion states are shared across instances and persist
    /// when the control is recreated. The instance flag above resets with each new control.
    /// </summary>
    static bool s_moreEffectsExpanded;
    static bool s_performanceExpanded;
    static bool s_toolsExpanded;
    static bool s_strengthExpanded;
    static bool s_orientationExpanded;
    static bool s_recipesExpanded;

    const string P = "enh_panel/";
    const string ChevronRight = "\uE76C";
    const string ChevronDown = "\uE70D";

    /// <summary>
    /// Keyed by string, so two cards under the same key can't both be held.
    /// </summary>
    readonly Dictionary<string, CardParts> _cards = new();
    /// <summary>
    /// A weak reference records a loaded instance without keeping it from being garbage collected;
    /// TryGetTarget fails once that instance has been collected.
    /// </summary>
    static WeakReference<VideoEnhancementControls>? s_lastLoaded;
    bool _holdingOriginal;
    /// <summary>
    /// A read-only view that stays null until a state map is assigned.
    /// </summary>
    IReadOnlyDictionary<string, EnhancementModuleState>? _moduleStates;
    EnhancementLiveFacts _liveFacts;
    string? _lastLoggedOverlayModulesKey;
    SrScaleOption[]? _srScaleOptions;
    string? _srScaleKey;
}

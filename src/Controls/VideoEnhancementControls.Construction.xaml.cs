/*
 * Builds the enhancement panel's code-created controls, then loads the XAML and wires it up, and
 * ties the panel's event subscriptions to the Loaded and Unloaded lifetime. The constructor
 * assigns every field first. Only then does it run InitializeComponent, card registration,
 * pro-control setup, the hold-compare pointer handlers and the slider assists, all while
 * _isSyncingUi is set. Loaded subscribes to the language, enhancement-state and virtual-camera
 * events, starts the telemetry timer, attaches the LUT view model and pushes state into the UI.
 * Unloaded removes those subscriptions and releases a held original. Enhancement-state
 * notifications may come from any thread, so they are marshalled through the control's
 * DispatcherQueue before the UI is touched.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Windows.Storage.Pickers;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using Windows.UI;
using static SelvoNor.CoreLogic.PreviewVideoEnhancementPolicy;
using Windows.Graphics;
using WinRT.Interop;
using WinUIBrush = global::Microsoft.UI.Xaml.Media.Brush;
using WinUISolidColorBrush = global::Microsoft.UI.Xaml.Media.SolidColorBrush;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl
{
    public VideoEnhancementControls()
    {
        StrengthReasonCache = string.Empty;
        // All of these fields are assigned before InitializeComponent and the other setup calls in
        // the try block run, so any code reached from those calls finds them already set rather
        // than null.
        _gpuCapHeaderText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDCaptionStrongTextStyle");
        _gpuCapDetectedText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
        }, "JDCaptionTextStyle");
        _gpuCapBackendText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
        }, "JDCaptionTextStyle");
        _gpuCapTierText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
        }, "JDCaptionSecondaryTextStyle");
        // The notes line starts collapsed, so it takes no layout space until something makes it
        // visible.
        _gpuCapNotesText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            Visibility = Visibility.Collapsed,
        }, "JDHelperTextStyle");
        _gpuCapLastRendered = string.Empty;
        _sliderAssists = new List<JDSliderAssist>();
        _pipelineChipButtons = new Dictionary<Wave2PipelineStageId, Button>();
        _customPresets = new List<V21CustomPresetRecord>();
        _gpuAdapters = new List<GpuAdapterItem>();
        _aaAlgoCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _aaQualityCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _aaTemporalCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _fgAlgoCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _fgMultCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _fgAdviceText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            Visibility = Visibility.Collapsed,
        }, "JDHelperTextStyle");
        _fgRefreshWarnText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            Visibility = Visibility.Collapsed,
        }, "JDWarningTextStyle");
        _fgAlgoNoteText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDHelperTextStyle");
        // MinWidth = 0 lets the switch shrink below the minimum width set by the default
        // ToggleSwitch style, so it can fit narrow rows.
        _fgPerfModeToggle = new ToggleSwitch { MinWidth = 0 };
        _fgStrictPacingToggle = new ToggleSwitch { MinWidth = 0 };
        _fgAutoMultToggle = new ToggleSwitch { MinWidth = 0 };
        _fgCadenceRepairToggle = new ToggleSwitch { MinWidth = 0 };
        _fgAutoHudLockToggle = new ToggleSwitch { MinWidth = 0 };
        _fgSceneCutGuardToggle = new ToggleSwitch { MinWidth = 0 };
        _fgOfSubgroupHeader = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDCaptionStrongTextStyle");
        _fgOfAlgoCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _fgHaloGuardToggle = new ToggleSwitch { MinWidth = 0 };
        _fgMotionQualityCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _fgDupEnabledToggle = new ToggleSwitch { MinWidth = 0 };
        _fgDupCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _fgDupNoteText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            Visibility = Visibility.Collapsed,
        }, "JDHelperTextStyle");
        _fgLowLatencyToggle = new ToggleSwitch { MinWidth = 0 };
        _fgFpsCapCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _pauseFgCompareToggle = new ToggleSwitch { MinWidth = 0 };
        // The AMD toggle, unlike the other frame-generation toggles, starts collapsed.
        _amdFrcToggle = new ToggleSwitch
        {
            MinWidth = 0,
            Visibility = Visibility.Collapsed,
        };
        _fgVcamWarnText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            Visibility = Visibility.Collapsed,
        }, "JDWarningTextStyle");
        _fgHudNoteText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDHelperTextStyle");
        _fgUseOfButton = JDStyles.WithStyle<HyperlinkButton>(new HyperlinkButton
        {
            Visibility = Visibility.Collapsed,
        }, "JDLinkButtonStyle");
        _srWinAlgoCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _srTargetTierCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _srMotionSourceCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _srQualityTierCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _srDownscaleTargetCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _srEngineCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _srChainText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            Visibility = Visibility.Collapsed,
        }, "JDHelperTextStyle");
        _rtxVsrTierCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _aiDetailCombo = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Visibility = Visibility.Collapsed,
        };
        _aiDetailStatusText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Visibility = Visibility.Collapsed,
        }, "JDHelperTextStyle");
        _rtxVsrTierNoteText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDHelperTextStyle");
        _downscaleBackCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _downscaleNoteText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDHelperTextStyle");
        _srBackendNoteText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDHelperTextStyle");
        _srScaleNoteText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            Visibility = Visibility.Collapsed,
            TextWrapping = TextWrapping.Wrap,
        }, "JDHelperTextStyle");
        _rtxTrueHdrToggle = new ToggleSwitch { MinWidth = 0 };
        _hdrInputCombo = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            FontSize = JDTypography.Caption,
        };
        _rtxTrueHdrBadge = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDHelperTextStyle");
        _trueHdrNoteText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDHelperTextStyle");
        _hdrNitsValText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDFieldLabelTextStyle");
        // With a range of 200 to 4000 in steps of 50, the slider has (4000 - 200) / 50 + 1 = 77
        // reachable positions.
        _hdrNitsSlider = new Slider { Minimum = 200, Maximum = 4000, StepFrequency = 50 };
        _hdrExposureValText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDFieldLabelTextStyle");
        // The exposure range is symmetric around zero: -1.0 to 1.0 in 0.05 steps gives 41
        // positions, with 0 in the middle.
        _hdrExposureSlider = new Slider { Minimum = -1.0, Maximum = 1.0, StepFrequency = 0.05 };
        _ezActiveZoneCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _ezAddBtn = new Button();
        _ezRemoveBtn = new Button();
        _ezShapeCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _ezFeatherLabel = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDFieldLabelTextStyle");
        _ezFeatherValText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
        }, "JDFieldLabelTextStyle");
        // The feather slider runs from 0.002 to 0.05 in 0.002 steps, giving (0.05 - 0.002) / 0.002
        // = 24 steps, or 25 positions. The minimum is one step above zero, so zero feather cannot
        // be chosen here.
        _ezFeatherSlider = new Slider { Minimum = 0.002, Maximum = 0.05, StepFrequency = 0.002 };
        _ezEscHintText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDHelperTextStyle");
        _ezNoteText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDHelperTextStyle");
        _presetHeader = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDCaptionStrongTextStyle");
        _customPresetCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _customPresetNameBox = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _customPresetSaveBtn = new Button();
        _customPresetDeleteBtn = new Button();
        _customPresetStatusText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            Visibility = Visibility.Collapsed,
        }, "JDHelperTextStyle");
        _gpuProToggleBtn = JDStyles.WithStyle<Button>(new Button(), "JDModuleHeaderButtonStyle");
        // The chevron is drawn at 10 pt with the secondary text brush and is centred vertically so
        // it lines up with the header text.
        _gpuProChevron = new FontIcon
        {
            Glyph = "\uE76C",
            FontFamily = Icons.IconFontFamily,
            FontSize = 10,
            Foreground = JDThemeBrushes.TextSecondary,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The pro-settings body starts collapsed. Its children are stacked with 8 px spacing.
        _gpuProBody = new StackPanel
        {
            Spacing = 8,
            Visibility = Visibility.Collapsed,
        };
        _gpuProHeaderText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDCaptionStrongTextStyle");
        _gpuAdapterCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _gpuRestartHintText = JDStyles.WithStyle<TextBlock>(new TextBlock
        {
            Visibility = Visibility.Collapsed,
        }, "JDHelperTextStyle");
        _gpuPriorityCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _displaySyncCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _vrrBadgeText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDHelperTextStyle");
        _proTelemetryText = JDStyles.WithStyle<TextBlock>(new TextBlock(), "JDHelperTextStyle");
        // DateTime.MinValue stands for "never probed". Any elapsed-time comparison against it
        // therefore sees the first probe as long overdue.
        _lastProGpuProbeUtc = DateTime.MinValue;
        // Card and module-state keys use ordinal comparison, so matching is case-sensitive and
        // culture-independent. "frameGen" and "FrameGen" would be two different keys.
        _cards = new Dictionary<string, CardParts>(StringComparer.Ordinal);
        _moduleStates = new Dictionary<string, EnhancementModuleState>(StringComparer.Ordinal);
        _liveFacts = new EnhancementLiveFacts();
        // Before any inspection has run, the overlay snapshot reports Unavailable with an empty
        // list rather than null.
        _overlaySnapshot = new WindowsOverlayModuleInspector.Snapshot(
            WindowsOverlayModuleInspector.InspectionState.Unavailable,
            Array.Empty<string>());
        _lastOverlayInspectionUtc = DateTime.MinValue;
        _srScaleOptions = Array.Empty<SrScaleOption>();
        _srScaleKey = string.Empty;
        // The syncing flag stays set for the whole setup and is cleared in finally. It is
        // therefore false afterwards even if InitializeComponent or a later step throws.
        _isSyncingUi = true;
        try
        {
            // BuildCardMap and the hold-compare wiring use XAML-named elements, which are assigned
            // only by InitializeComponent, so it has to run first.
            InitializeComponent();
            BuildCardMap();
            InitializeProControls();
            // Passing true as handledEventsToo delivers pointer events even after the Button has
            // marked them handled itself. A plain PointerPressed subscription on a Button would
            // miss them.
            HoldCompareButton.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler(OnHoldComparePressed), true);
            // Release, cancel and capture-lost all go to the same release handler, so the hold
            // ends however the pointer leaves the button.
            HoldCompareButton.AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler(OnHoldCompareReleased), true);
            HoldCompareButton.AddHandler(UIElement.PointerCanceledEvent, new PointerEventHandler(OnHoldCompareReleased), true);
            HoldCompareButton.AddHandler(UIElement.PointerCaptureLostEvent, new PointerEventHandler(OnHoldCompareReleased), true);
            AttachSliderAssists();
        }
        finally
        {
            _isSyncingUi = false;
        }

        // Loaded and Unloaded are subscribed once, here. The static and shared events are
        // subscribed on each load instead, so they can be dropped again on unload.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        // Before the control is loaded, a DataContext change is ignored, because OnLoaded attaches
        // the LUT view model itself. After load, the view model is re-attached and the LUT lists
        // are rebuilt for the new context.
        DataContextChanged += (_, _) =>
        {
            if (!IsLoaded)
            {
                return;
            }

            AttachLutViewModel();
            RefreshLutCard(rebuildLists: true);
        };
    }

    /// <summary>
    /// Registers the seven module cards under fixed string keys. Each call passes the same fourteen
    /// named XAML parts in the same order (card, toggle, title, summary, chevron, body, off row,
    /// off text, turn-on button, reason, more button, more chevron, more text, more host), so any
    /// new card must follow that order.
    /// </summary>
    private void BuildCardMap()
    {
        RegisterCard("frameGen", FrameGenCard, FrameGenModuleToggle, FrameGenTitleText, FrameGenSummaryText, FrameGenChevron,
            FrameGenBody, FrameGenOffRow, FrameGenOffText, FrameGenTurnOnButton, FrameGenReasonText,
            FrameGenMoreButton, FrameGenMoreChevron, FrameGenMoreText, FrameGenMoreHost);
        RegisterCard("superResolution", SuperResolutionCard, SuperResolutionModuleToggle, SuperResolutionTitleText,
            SuperResolutionSummaryText, SuperResolutionChevron, SuperResolutionBody, SuperResolutionOffRow,
            SuperResolutionOffText, SuperResolutionTurnOnButton, SuperResolutionReasonText, SuperResolutionMoreButton,
            SuperResolutionMoreChevron, SuperResolutionMoreText, SuperResolutionMoreHost);
        RegisterCard("clean", CleanCard, CleanModuleToggle, CleanTitleText, CleanSummaryText, CleanChevron,
            CleanBody, CleanOffRow, CleanOffText, CleanTurnOnButton, CleanReasonText,
            CleanMoreButton, CleanMoreChevron, CleanMoreText, CleanMoreHost);
        RegisterCard("detail", DetailCard, DetailModuleToggle, DetailTitleText, DetailSummaryText, DetailChevron,
            DetailBody, DetailOffRow, DetailOffText, DetailTurnOnButton, DetailReasonText,
            DetailMoreButton, DetailMoreChevron, DetailMoreText, DetailMoreHost);
        RegisterCard("hdr", HdrCard, HdrModuleToggle, HdrTitleText, HdrSummaryText, HdrChevron,
            HdrBody, HdrOffRow, HdrOffText, HdrTurnOnButton, HdrReasonText,
            HdrMoreButton, HdrMoreChevron, HdrMoreText, HdrMoreHost);
        RegisterCard("picture", PictureCard, PictureModuleToggle, PictureTitleText, PictureSummaryText, PictureChevron,
            PictureBody, PictureOffRow, PictureOffText, PictureTurnOnButton, PictureReasonText,
            PictureMoreButton, PictureMoreChevron, PictureMoreText, PictureMoreHost);
        RegisterCard("exclusion", ExclusionCard, ExclusionModuleToggle, ExclusionTitleText, ExclusionSummaryText, ExclusionChevron,
            ExclusionBody, ExclusionOffRow, ExclusionOffText, ExclusionTurnOnButton, ExclusionReasonText,
            ExclusionMoreButton, ExclusionMoreChevron, ExclusionMoreText, ExclusionMoreHost);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // A weak reference records the most recently loaded instance without keeping it alive
        // after it is released.
        s_lastLoaded = new WeakReference<VideoEnhancementControls>(this);
        EnsureExpansionLoaded();
        // Visibility follows the experimental setting as read at load time. A later change to that
        // setting is not picked up here.
        RootPanel.Visibility = PreviewVideoEnhancement.IsExperimentalEnabled ? Visibility.Visible : Visibility.Collapsed;
        L10n.LanguageChanged += OnLanguageChanged;
        PreviewVideoEnhancement.StateChanged += OnEnhancementStateChanged;
        // Removing before adding leaves at most one subscription of this handler if Loaded fires
        // again without an Unloaded in between.
        SinglePreviewVirtualCameraController.StateChanged -= OnVcamStateChanged;
        SinglePreviewVirtualCameraController.StateChanged += OnVcamStateChanged;
        EnsureTelemetryTimer();
        AttachLutViewModel();
        // Localized text is applied before SyncUiFromState pushes the current enhancement state
        // into the controls.
        ApplyLocalizedStrings();
        SyncUiFromState();
    }

    /// <summary>
    /// Reverses OnLoaded's subscriptions. Handlers left on static events would keep this control
    /// reachable, and would keep them firing into a control that is no longer shown.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        L10n.LanguageChanged -= OnLanguageChanged;
        PreviewVideoEnhancement.StateChanged -= OnEnhancementStateChanged;
        SinglePreviewVirtualCameraController.StateChanged -= OnVcamStateChanged;
        DetachLutViewModel();
        StopTelemetryTimer();
        // If the control unloads while the compare button is still held, the pointer release may
        // never arrive. The hold-original state is cleared here so the preview does not stay
        // showing the original.
        if (_holdingOriginal)
        {
            _holdingOriginal = false;
            PreviewVideoEnhancement.SetHoldOriginal(false);
        }
    }

    /// <summary>
    /// Can be raised on any thread. On the UI thread the UI is synced at once; otherwise the sync
    /// is queued onto the control's dispatcher.
    /// </summary>
    private void OnEnhancementStateChanged()
    {
        if (DispatcherQueue.HasThreadAccess)
        {
            if (IsLoaded)
            {
                SyncUiFromState();
            }
            return;
        }

        // IsLoaded is checked again inside the queued callback, because the control may unload
        // between queuing and running. If TryEnqueue returns false, the result is ignored and that
        // update is dropped.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (IsLoaded)
            {
                SyncUiFromState();
            }
        });
    }
}

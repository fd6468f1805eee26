using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using CommunityToolkit.WinUI.Controls;

namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
    {
        private StackPanel SidebarRoot;
        private Button MonitoringToolsButton;
        private Border StatusOverviewCard;
        private V21CaptureQuickCardsPanel CaptureQuickCards;
        private Expander RecordingModeExpander;
        private Expander AdjustmentExpander;
        private Expander SingleViewAudioExpander;
        private Button ShortcutsRowButton;
        private Expander DeviceSystemExpander;
        private StackPanel GameStatsPanel;
        private TextBlock ManufacturerTextBlock;
        private StackPanel StoragePanel;
        private StackPanel PreferencesPanel;
        private StackPanel UpdateHelpPanel;
        private WrapPanel LegalLinksPanel;
        private ItemsRepeater PresetListRepeater;
        private TextBox PresetNameInput;
        private StackPanel AudioSettingsPanel;
        private Border PortraitBeautySection;
        private StackPanel FourKControlsPanel;
        private ContentControl ClassicAdjustmentHost;
        private VideoEnhancementControls V21VideoEnhancementSection;
        private StackPanel ClassicBrightnessRow;
        private StackPanel ClassicContrastRow;
        private StackPanel ClassicSaturationRow;
        private Border ClassicBcsLockHostElement;
        private Slider SaturationSlider;
        private TextBlock SaturationValueText;
        private Slider ContrastSlider;
        private TextBlock ContrastValueText;
        private Slider BrightnessSlider;
        private TextBlock BrightnessValueText;
        private TextBlock BeautyStrengthLabelText;
        private Slider BeautyStrengthSlider;
        private TextBlock BeautyLiftLabelText;
        private Slider BeautyLiftSlider;
        private TextBlock BeautyWarmthLabelText;
        private Slider BeautyWarmthSlider;
        private TextBlock BeautyContrastLabelText;
        private Slider BeautyContrastSlider;
        private TextBlock BeautyRosinessLabelText;
        private Slider BeautyRosinessSlider;
        private StackPanel RecordingSettingsPanel;
        private ComboBox CodecCombo;
        private TextBlock HwEncoderStatusText;
        private ComboBox ContainerCombo;
        private ComboBox RecordingResolutionCombo;
        private ComboBox MaxFpsCombo;
        private ComboBox RateControlCombo;
        private ComboBox BitrateCombo;
        private ComboBox AudioBitrateCombo;

        /// <summary>
        /// Builds the whole panel tree in code, so the order of each Children.Add call is the
        /// on-screen order. Every field is assigned here, and the field handlers must not run
        /// before this finishes.
        /// </summary>
        private void InitializeComponent()
        {
            SidebarRoot = new StackPanel();

            MonitoringToolsButton = NewButton(OnMonitoringToolsClick);
            StatusOverviewCard = new Border();
            CaptureQuickCards = new V21CaptureQuickCardsPanel();

            // Recording mode, replay, presets and highlight detection
            var recordingModeSelector = new RadioButtons();
            recordingModeSelector.SelectionChanged += OnRecordingModeChanged;

            var replayToggle = new ToggleSwitch();
            replayToggle.Toggled += OnReplayToggled;

            var highlightToggle = new ToggleSwitch();
            highlightToggle.Toggled += OnHighlightToggled;

            PresetListRepeater = new ItemsRepeater();
            PresetNameInput = new TextBox();

            CodecCombo = NewComboBox(OnCodecChanged);
            HwEncoderStatusText = new TextBlock();
            ContainerCombo = NewComboBox(OnContainerChanged);
            RecordingResolutionCombo = NewComboBox(OnRecordingResolutionChanged);
            MaxFpsCombo = NewComboBox(OnMaxFpsChanged);
            RateControlCombo = NewComboBox(OnRateControlChanged);
            BitrateCombo = NewComboBox(OnBitrateChanged);
            AudioBitrateCombo = NewComboBox(OnAudioBitrateChanged);

            RecordingSettingsPanel = new StackPanel();
            RecordingSettingsPanel.Children.Add(CodecCombo);
            RecordingSettingsPanel.Children.Add(HwEncoderStatusText);
            RecordingSettingsPanel.Children.Add(ContainerCombo);
            RecordingSettingsPanel.Children.Add(RecordingResolutionCombo);
            RecordingSettingsPanel.Children.Add(MaxFpsCombo);
            RecordingSettingsPanel.Children.Add(RateControlCombo);
            RecordingSettingsPanel.Children.Add(BitrateCombo);
            RecordingSettingsPanel.Children.Add(AudioBitrateCombo);

            var recordingModeContent = new StackPanel();
            recordingModeContent.Children.Add(recordingModeSelector);
            recordingModeContent.Children.Add(replayToggle);
            recordingModeContent.Children.Add(NewComboBox(OnReplayDurationChanged));
            recordingModeContent.Children.Add(NewComboBox(OnReplayDurationChanged));
            recordingModeContent.Children.Add(PresetListRepeater);
            recordingModeContent.Children.Add(NewButton(OnLoadPresetClick));
            recordingModeContent.Children.Add(NewButton(OnDeletePresetClick));
            recordingModeContent.Children.Add(PresetNameInput);
            recordingModeContent.Children.Add(NewButton(OnSavePresetClick));
            recordingModeContent.Children.Add(highlightToggle);
            recordingModeContent.Children.Add(NewButton(OnShowHighlightDetail));
            recordingModeContent.Children.Add(NewButton(OnShowUserKeywords));
            recordingModeContent.Children.Add(NewButtonRow(OnHourlyLimitButtonClick, 5));
            recordingModeContent.Children.Add(NewButtonRow(OnExtendButtonClick, 5));
            recordingModeContent.Children.Add(NewButtonRow(OnCooldownButtonClick, 4));
            recordingModeContent.Children.Add(NewSlider(OnVisualSensitivityChanged));
            recordingModeContent.Children.Add(NewSlider(OnAudioSensitivityChanged));
            recordingModeContent.Children.Add(NewButtonRow(OnSlicePresetButtonClick, 3));
            recordingModeContent.Children.Add(RecordingSettingsPanel);

            RecordingModeExpander = new Expander { Content = recordingModeContent };

            // Picture adjustment
            FourKControlsPanel = new StackPanel();
            FourKControlsPanel.Children.Add(NewButton(OnSwitch4K30Click));
            FourKControlsPanel.Children.Add(NewButton(OnSwitch4K60Click));
            FourKControlsPanel.Children.Add(NewButton(OnSwitch1080pClick));

            BrightnessSlider = NewSlider(OnBrightnessChanged);
            BrightnessValueText = new TextBlock();
            ClassicBrightnessRow = new StackPanel();
            ClassicBrightnessRow.Children.Add(BrightnessSlider);
            ClassicBrightnessRow.Children.Add(NewButton(OnUpgradeAdjustmentClick));
            ClassicBrightnessRow.Children.Add(BrightnessValueText);

            ContrastSlider = NewSlider(OnContrastChanged);
            ContrastValueText = new TextBlock();
            ClassicContrastRow = new StackPanel();
            ClassicContrastRow.Children.Add(ContrastSlider);
            ClassicContrastRow.Children.Add(NewButton(OnUpgradeAdjustmentClick));
            ClassicContrastRow.Children.Add(ContrastValueText);

            SaturationSlider = NewSlider(OnSaturationChanged);
            SaturationValueText = new TextBlock();
            ClassicSaturationRow = new StackPanel();
            ClassicSaturationRow.Children.Add(SaturationSlider);
            ClassicSaturationRow.Children.Add(NewButton(OnUpgradeAdjustmentClick));
            ClassicSaturationRow.Children.Add(SaturationValueText);

            ClassicBcsLockHostElement = new Border { Child = NewButton(OnUpgradeAdjustmentClick) };

            var classicAdjustmentContent = new StackPanel();
            classicAdjustmentContent.Children.Add(ClassicBrightnessRow);
            classicAdjustmentContent.Children.Add(ClassicContrastRow);
            classicAdjustmentContent.Children.Add(ClassicSaturationRow);
            classicAdjustmentContent.Children.Add(ClassicBcsLockHostElement);
            classicAdjustmentContent.Children.Add(NewButton(OnResetFilter));
            classicAdjustmentContent.Children.Add(NewButtonRow(OnFilterPresetClick, 6));

            ClassicAdjustmentHost = new ContentControl { Content = classicAdjustmentContent };

            var beautyToggle = new ToggleSwitch();
            beautyToggle.Toggled += OnBeautyToggled;

            BeautyStrengthLabelText = new TextBlock();
            BeautyStrengthSlider = new Slider();
            BeautyLiftLabelText = new TextBlock();
            BeautyLiftSlider = new Slider();
            BeautyWarmthLabelText = new TextBlock();
            BeautyWarmthSlider = new Slider();
            BeautyContrastLabelText = new TextBlock();
            BeautyContrastSlider = new Slider();
            BeautyRosinessLabelText = new TextBlock();
            BeautyRosinessSlider = new Slider();

            var beautyContent = new StackPanel();
            beautyContent.Children.Add(beautyToggle);
            beautyContent.Children.Add(BeautyStrengthLabelText);
            beautyContent.Children.Add(BeautyStrengthSlider);
            beautyContent.Children.Add(BeautyLiftLabelText);
            beautyContent.Children.Add(BeautyLiftSlider);
            beautyContent.Children.Add(BeautyWarmthLabelText);
            beautyContent.Children.Add(BeautyWarmthSlider);
            beautyContent.Children.Add(BeautyContrastLabelText);
            beautyContent.Children.Add(BeautyContrastSlider);
            beautyContent.Children.Add(BeautyRosinessLabelText);
            beautyContent.Children.Add(BeautyRosinessSlider);

            PortraitBeautySection = new Border { Child = beautyContent };

            V21VideoEnhancementSection = new VideoEnhancementControls();

            var adjustmentContent = new StackPanel();
            adjustmentContent.Children.Add(PortraitBeautySection);
            adjustmentContent.Children.Add(FourKControlsPanel);
            adjustmentContent.Children.Add(ClassicAdjustmentHost);
            adjustmentContent.Children.Add(NewButton(OnBuiltinLutClick));
            adjustmentContent.Children.Add(NewButton(OnNeutralLutClick));
            adjustmentContent.Children.Add(NewButton(OnOpenStudioPresetsClick));
            adjustmentContent.Children.Add(V21VideoEnhancementSection);
            adjustmentContent.Children.Add(NewButton(OnCancelLutClick));
            adjustmentContent.Children.Add(NewButton(OnApplyLutClick));
            adjustmentContent.Children.Add(NewSlider(OnLutStrengthChanged));
            adjustmentContent.Children.Add(NewComboBox(OnLutStrengthPresetChanged));
            adjustmentContent.Children.Add(NewButton(OpenLutWorkshop_Click));
            adjustmentContent.Children.Add(NewButton(OnBrowseFavoriteLutsClick));
            adjustmentContent.Children.Add(NewButton(OnUserDataRefreshClick));
            adjustmentContent.Children.Add(NewButton(OnUserDataImportClick));
            adjustmentContent.Children.Add(NewButton(OnUserDataReviewClick));
            adjustmentContent.Children.Add(NewButton(OnDirectorPictureToolsClick));

            AdjustmentExpander = new Expander { Content = adjustmentContent };

            // Audio
            AudioSettingsPanel = new StackPanel();
            SingleViewAudioExpander = new Expander { Content = AudioSettingsPanel };

            ShortcutsRowButton = new Button();

            // Device, storage, preferences, help and legal
            ManufacturerTextBlock = new TextBlock();
            GameStatsPanel = new StackPanel();
            GameStatsPanel.Children.Add(ManufacturerTextBlock);

            StoragePanel = new StackPanel();
            StoragePanel.Children.Add(NewButton(OnOpenOutputDir));
            StoragePanel.Children.Add(NewButton(OnOpenScreenshotDir));
            StoragePanel.Children.Add(NewButton(OnOpenReplayDir));
            StoragePanel.Children.Add(NewButton(OnOpenGifDir));
            StoragePanel.Children.Add(NewButton(OnOpenLogDir));
            StoragePanel.Children.Add(NewButton(OnResetCumulativeTime));

            var reduceMotionToggle = new ToggleSwitch();
            reduceMotionToggle.Toggled += OnReduceMotionToggled;

            PreferencesPanel = new StackPanel();
            PreferencesPanel.Children.Add(NewComboBox(OnAppearanceSelectionChanged));
            PreferencesPanel.Children.Add(NewComboBox(OnHudDensitySelectionChanged));
            PreferencesPanel.Children.Add(NewComboBox(OnTimeFormatSelectionChanged));
            PreferencesPanel.Children.Add(reduceMotionToggle);
            PreferencesPanel.Children.Add(NewComboBox(OnLanguageSelectionChanged));
            PreferencesPanel.Children.Add(NewButton(OnClearCompatibilityMemoryClick));

            UpdateHelpPanel = new StackPanel();
            UpdateHelpPanel.Children.Add(NewButton(OnShowTour));
            UpdateHelpPanel.Children.Add(NewButton(OnShowTroubleshoot));

            LegalLinksPanel = new WrapPanel();
            LegalLinksPanel.Children.Add(NewButton(OnPrivacyLinkClicked));
            LegalLinksPanel.Children.Add(NewButton(OnTermsLinkClicked));

            var deviceSystemContent = new StackPanel();
            deviceSystemContent.Children.Add(GameStatsPanel);
            deviceSystemContent.Children.Add(StoragePanel);
            deviceSystemContent.Children.Add(PreferencesPanel);
            deviceSystemContent.Children.Add(UpdateHelpPanel);
            deviceSystemContent.Children.Add(LegalLinksPanel);

            DeviceSystemExpander = new Expander { Content = deviceSystemContent };

            SidebarRoot.Children.Add(MonitoringToolsButton);
            SidebarRoot.Children.Add(StatusOverviewCard);
            SidebarRoot.Children.Add(CaptureQuickCards);
            SidebarRoot.Children.Add(RecordingModeExpander);
            SidebarRoot.Children.Add(AdjustmentExpander);
            SidebarRoot.Children.Add(SingleViewAudioExpander);
            SidebarRoot.Children.Add(ShortcutsRowButton);
            SidebarRoot.Children.Add(DeviceSystemExpander);

            Content = SidebarRoot;
        }

        private static Button NewButton(RoutedEventHandler click)
        {
            var button = new Button();
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Every button in the row raises the same handler, so the handler has to tell them apart
        /// by the sender. For example, a count of 5 gives five buttons that all call the
        /// hourly-limit handler.
        /// </summary>
        private static StackPanel NewButtonRow(RoutedEventHandler click, int count)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            for (int i = 0; i < count; i++)
                row.Children.Add(NewButton(click));
            return row;
        }

        /// <summary>
        /// The handler is attached before the combo gets any items. Filling the items or setting a
        /// selection later will raise it, so the handler must cope with a null or empty selection.
        /// </summary>
        private static ComboBox NewComboBox(SelectionChangedEventHandler changed)
        {
            var combo = new ComboBox();
            combo.SelectionChanged += changed;
            return combo;
        }

        /// <summary>
        /// ValueChanged is wired before any range or value is set. Later changes to Minimum,
        /// Maximum or Value from code will call the handler just as a user drag does.
        /// </summary>
        private static Slider NewSlider(RangeBaseValueChangedEventHandler changed)
        {
            var slider = new Slider();
            slider.ValueChanged += changed;
            return slider;
        }
    }
}

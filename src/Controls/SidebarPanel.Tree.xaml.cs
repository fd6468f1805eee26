using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using CommunityToolkit.WinUI.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;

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

            MonitoringToolsButton = NewButton(OnMonitoringToolsClick, MonitoringToolsText);
            StatusOverviewCard = new Border();
            CaptureQuickCards = new V21CaptureQuickCardsPanel();

            // Recording mode, replay, presets and highlight detection
            var recordingModeSelector = Bound(229, new RadioButtons());
            recordingModeSelector.SelectionChanged += OnRecordingModeChanged;
            // OnRecordingModeChanged: index 0 full recording, 1 silent replay.
            recordingModeSelector.Items.Add(FullRecordingLabel);
            recordingModeSelector.Items.Add(SilentReplayLabel);

            var replayToggle = Bound(252, new ToggleSwitch());
            replayToggle.Toggled += OnReplayToggled;

            var highlightToggle = Bound(117, new ToggleSwitch());
            highlightToggle.Toggled += OnHighlightToggled;

            // Slot 85 hands the repeater the preset names; each becomes a row of PresetRowFactory.
            PresetListRepeater = Bound(85, new ItemsRepeater { ItemTemplate = new PresetRowFactory(this) });
            PresetNameInput = new TextBox();

            CodecCombo = Bound(254, NewComboBox(OnCodecChanged, CodecItems));
            CodecCombo.Header = EncoderHeader;
            HwEncoderStatusText = Bound(255, new TextBlock());
            ContainerCombo = Bound(256, NewComboBox(OnContainerChanged, ContainerItems));
            ContainerCombo.Header = ContainerHeader;
            RecordingResolutionCombo = Bound(233, NewComboBox(OnRecordingResolutionChanged, RecordingResolutionItems));
            MaxFpsCombo = Bound(356, NewComboBox(OnMaxFpsChanged, MaxFpsItems));
            MaxFpsCombo.Header = FpsLimitHeader;
            RateControlCombo = Bound(357, NewComboBox(OnRateControlChanged, RateControlItems));
            RateControlCombo.Header = RateControlHeader;
            BitrateCombo = Bound(358, NewComboBox(OnBitrateChanged, BitrateItems));
            BitrateCombo.Header = BitrateHeader;
            AudioBitrateCombo = Bound(359, NewComboBox(OnAudioBitrateChanged, AudioBitrateItems));
            AudioBitrateCombo.Header = AudioBitrateHeader;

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
            recordingModeContent.Children.Add(Bound(83, NewComboBox(OnReplayDurationChanged, ReplayDurationItems)));
            recordingModeContent.Children.Add(Bound(277, NewComboBox(OnReplayDurationChanged, ReplayDurationItems)));
            recordingModeContent.Children.Add(PresetListRepeater);
            recordingModeContent.Children.Add(Bound(86, new TextBlock()));
            recordingModeContent.Children.Add(PresetNameInput);
            recordingModeContent.Children.Add(NewButton(OnSavePresetClick, SavePresetLabel));
            recordingModeContent.Children.Add(highlightToggle);
            recordingModeContent.Children.Add(NewButton(OnShowHighlightDetail, ViewDetailLabel));
            recordingModeContent.Children.Add(NewButton(OnShowUserKeywords, CustomKeywordsLabel));
            // The auto-save, OCR, audio and visual detection switches and the hourly limit's
            // (ViewModel.HlAutoSave ... HlVisualEnabled and IsHlHourlyLimitEnabled, two-way).
            foreach (var slot in new[] { 113, 114, 115, 116, 81 })
                recordingModeContent.Children.Add(Bound(slot, new ToggleSwitch()));
            recordingModeContent.Children.Add(NewButtonRow(OnHourlyLimitButtonClick, HourlyLimitChips));
            recordingModeContent.Children.Add(NewButtonRow(OnExtendButtonClick, ExtendChips));
            recordingModeContent.Children.Add(NewButtonRow(OnCooldownButtonClick, CooldownChips, 103));
            recordingModeContent.Children.Add(Bound(107, NewSlider(OnVisualSensitivityChanged, VisualSensitivityRange)));
            recordingModeContent.Children.Add(Bound(110, NewSlider(OnAudioSensitivityChanged, AudioSensitivityRange)));
            recordingModeContent.Children.Add(NewButtonRow(OnSlicePresetButtonClick, SlicePresetChips));
            recordingModeContent.Children.Add(RecordingSettingsPanel);

            RecordingModeExpander = new Expander { Header = Bound(227, new TextBlock()), Content = recordingModeContent };

            // Picture adjustment
            FourKControlsPanel = new StackPanel();
            FourKControlsPanel.Children.Add(NewButton(OnSwitch4K30Click, CommandLabel(AppCommandId.Try4K30)));
            FourKControlsPanel.Children.Add(NewButton(OnSwitch4K60Click, CommandLabel(AppCommandId.Try4K60)));
            FourKControlsPanel.Children.Add(NewButton(OnSwitch1080pClick, CommandLabel(AppCommandId.Restore1080)));

            BrightnessSlider = NewSlider(OnBrightnessChanged);
            BrightnessValueText = new TextBlock();
            ClassicBrightnessRow = new StackPanel();
            ClassicBrightnessRow.Children.Add(BrightnessSlider);
            ClassicBrightnessRow.Children.Add(NewButton(OnUpgradeAdjustmentClick, ProAdjustmentLockedHint));
            ClassicBrightnessRow.Children.Add(BrightnessValueText);

            ContrastSlider = NewSlider(OnContrastChanged);
            ContrastValueText = new TextBlock();
            ClassicContrastRow = new StackPanel();
            ClassicContrastRow.Children.Add(ContrastSlider);
            ClassicContrastRow.Children.Add(NewButton(OnUpgradeAdjustmentClick, ProAdjustmentLockedHint));
            ClassicContrastRow.Children.Add(ContrastValueText);

            SaturationSlider = NewSlider(OnSaturationChanged);
            SaturationValueText = new TextBlock();
            ClassicSaturationRow = new StackPanel();
            ClassicSaturationRow.Children.Add(SaturationSlider);
            ClassicSaturationRow.Children.Add(NewButton(OnUpgradeAdjustmentClick, ProAdjustmentLockedHint));
            ClassicSaturationRow.Children.Add(SaturationValueText);

            ClassicBcsLockHostElement = new Border { Child = NewButton(OnUpgradeAdjustmentClick, ProAdjustmentLockedHint) };

            var classicAdjustmentContent = new StackPanel();
            classicAdjustmentContent.Children.Add(ClassicBrightnessRow);
            classicAdjustmentContent.Children.Add(ClassicContrastRow);
            classicAdjustmentContent.Children.Add(ClassicSaturationRow);
            classicAdjustmentContent.Children.Add(ClassicBcsLockHostElement);
            classicAdjustmentContent.Children.Add(NewButton(OnResetFilter, ResetLabel));
            classicAdjustmentContent.Children.Add(NewButtonRow(OnFilterPresetClick, FilterChips, 191));

            ClassicAdjustmentHost = new ContentControl { Content = classicAdjustmentContent };

            var beautyToggle = Bound(208, new ToggleSwitch());
            beautyToggle.Toggled += OnBeautyToggled;

            BeautyStrengthLabelText = new TextBlock();
            // Each slider shows its value through one slot and writes it back through another;
            // warmth and contrast run from -100, as the view model takes them.
            BeautyStrengthSlider = Bound(212, Bound(235, new Slider()));
            BeautyLiftLabelText = new TextBlock();
            BeautyLiftSlider = Bound(214, Bound(237, new Slider()));
            BeautyWarmthLabelText = new TextBlock();
            BeautyWarmthSlider = Bound(216, Bound(239, new Slider { Minimum = -100 }));
            BeautyContrastLabelText = new TextBlock();
            BeautyContrastSlider = Bound(218, Bound(241, new Slider { Minimum = -100 }));
            BeautyRosinessLabelText = new TextBlock();
            BeautyRosinessSlider = Bound(220, Bound(243, new Slider()));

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
            // The built-in look button applies the look its label names (its DisplayNameKey).
            adjustmentContent.Children.Add(NewButton(OnBuiltinLutClick, LutGameClearLabel, "starter.game-clear"));
            adjustmentContent.Children.Add(NewButton(OnNeutralLutClick, LutNeutralLabel));
            adjustmentContent.Children.Add(NewButton(OnOpenStudioPresetsClick, StudioPresetLibraryLabel));
            adjustmentContent.Children.Add(V21VideoEnhancementSection);
            adjustmentContent.Children.Add(NewButton(OnCancelLutClick, LutCancelLabel));
            adjustmentContent.Children.Add(NewButton(OnApplyLutClick, LutApplyLabel));
            adjustmentContent.Children.Add(NewSlider(OnLutStrengthChanged));
            adjustmentContent.Children.Add(NewComboBox(OnLutStrengthPresetChanged, LutStrengthPresetItems));
            adjustmentContent.Children.Add(NewButton(OpenLutWorkshop_Click, LutStudioTitle));
            adjustmentContent.Children.Add(NewButton(OnBrowseFavoriteLutsClick, LutFavoritesLabel));
            adjustmentContent.Children.Add(NewButton(OnUserDataRefreshClick, UserDataRetryLabel));
            adjustmentContent.Children.Add(NewButton(OnUserDataImportClick, UserDataImportLabel));
            adjustmentContent.Children.Add(NewButton(OnUserDataReviewClick, UserDataReviewLabel));
            adjustmentContent.Children.Add(NewButton(OnDirectorPictureToolsClick, DirectorPictureToolsAction));

            AdjustmentExpander = new Expander { Header = Bound(125, new TextBlock()), Content = adjustmentContent };

            // Audio
            AudioSettingsPanel = new StackPanel();
            SingleViewAudioExpander = new Expander { Header = Bound(120, new TextBlock()), Content = AudioSettingsPanel };

            ShortcutsRowButton = new Button();

            // Device, storage, preferences, help and legal
            ManufacturerTextBlock = new TextBlock();
            GameStatsPanel = new StackPanel();
            GameStatsPanel.Children.Add(ManufacturerTextBlock);

            StoragePanel = new StackPanel();
            StoragePanel.Children.Add(NewButton(OnOpenOutputDir, RecordingDirLabel));
            StoragePanel.Children.Add(NewButton(OnOpenScreenshotDir, ScreenshotDirLabel));
            StoragePanel.Children.Add(NewButton(OnOpenReplayDir, ReplayDirLabel));
            StoragePanel.Children.Add(NewButton(OnOpenGifDir));
            StoragePanel.Children.Add(NewButton(OnOpenLogDir, LogDirLabel));
            StoragePanel.Children.Add(NewButton(OnResetCumulativeTime, ResetCumulativeTooltip));
            // The recording file prefix: shown with its header through slot 236, written back through 263.
            StoragePanel.Children.Add(Bound(236, Bound(263, new TextBox())));
            // The switches of the x:Bind slots 51 and 26 (ViewModel.OrganizeMediaByDate and
            // IsAutomaticUpdateCheckEnabled, two-way); no other control sets either.
            StoragePanel.Children.Add(Bound(51, new ToggleSwitch { Header = MediaDateFoldersLabel }));

            var reduceMotionToggle = Bound(38, new ToggleSwitch());
            reduceMotionToggle.Toggled += OnReduceMotionToggled;

            PreferencesPanel = new StackPanel();
            PreferencesPanel.Children.Add(Bound(35, NewComboBox(OnAppearanceSelectionChanged, AppearanceItems)));
            PreferencesPanel.Children.Add(Bound(36, NewComboBox(OnHudDensitySelectionChanged, HudDensityItems)));
            PreferencesPanel.Children.Add(Bound(37, NewComboBox(OnTimeFormatSelectionChanged, TimeFormatItems)));
            PreferencesPanel.Children.Add(reduceMotionToggle);
            var languageCombo = Bound(39, NewComboBox(OnLanguageSelectionChanged, LanguageItems));
            // The panel names no header of its own for the language; onboarding's picker has one.
            languageCombo.Header = L10n.L("onboarding/language_title");
            PreferencesPanel.Children.Add(languageCombo);
            PreferencesPanel.Children.Add(NewButton(OnClearCompatibilityMemoryClick, ClearCompatibilityMemoryLabel));

            UpdateHelpPanel = new StackPanel();
            UpdateHelpPanel.Children.Add(Bound(26, new ToggleSwitch()));
            UpdateHelpPanel.Children.Add(NewButton(OnShowTour, TourLabel));
            UpdateHelpPanel.Children.Add(NewButton(OnShowTroubleshoot, TroubleshootLabel));

            // The links are Buttons, so they take the handlers that open the page themselves
            // (the *LinkClicked ones read a HyperlinkButton's NavigateUri).
            LegalLinksPanel = new WrapPanel();
            LegalLinksPanel.Children.Add(NewButton(OnPrivacyButtonClick, PrivacyLabel));
            LegalLinksPanel.Children.Add(NewButton(OnTermsButtonClick, TermsLabel));

            var deviceSystemContent = new StackPanel();
            deviceSystemContent.Children.Add(GameStatsPanel);
            deviceSystemContent.Children.Add(StoragePanel);
            deviceSystemContent.Children.Add(PreferencesPanel);
            deviceSystemContent.Children.Add(UpdateHelpPanel);
            deviceSystemContent.Children.Add(LegalLinksPanel);

            DeviceSystemExpander = new Expander { Header = Bound(11, new TextBlock()), Content = deviceSystemContent };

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

        private static Button NewButton(RoutedEventHandler click, object label = null, string tag = null)
        {
            var button = new Button { Content = label, Tag = tag };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Every button in the row raises the same handler, so the handler has to tell them apart
        /// by the sender: each chip carries the Tag its handler parses. For example, the five
        /// hourly-limit chips carry "5" to "50". With a first slot, the chips fill the x:Bind
        /// slots from it on (their chip colours).
        /// </summary>
        private StackPanel NewButtonRow(RoutedEventHandler click, (object Label, string Tag)[] chips, int firstSlot = 0)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            for (int i = 0; i < chips.Length; i++)
            {
                var chip = NewButton(click, chips[i].Label, chips[i].Tag);
                row.Children.Add(firstSlot > 0 ? Bound(firstSlot + i, chip) : chip);
            }
            return row;
        }

        /// <summary>
        /// The handler is attached before the combo gets its items. Setting a selection later will
        /// raise it, so the handler must cope with a null or empty selection.
        /// </summary>
        private static ComboBox NewComboBox(SelectionChangedEventHandler changed, object[] items)
        {
            var combo = new ComboBox();
            combo.SelectionChanged += changed;
            foreach (var item in items)
                combo.Items.Add(item as ComboBoxItem ?? new ComboBoxItem { Content = item });
            return combo;
        }

        /// <summary>
        /// ValueChanged is wired before any range or value is set. Later changes to Minimum,
        /// Maximum or Value from code will call the handler just as a user drag does.
        /// </summary>
        private static Slider NewSlider(RangeBaseValueChangedEventHandler changed, (double Min, double Max, double Step)? range = null)
        {
            var slider = new Slider();
            slider.ValueChanged += changed;
            if (range is { } r)
            {
                slider.Minimum = r.Min;
                slider.Maximum = r.Max;
                slider.StepFrequency = r.Step;
            }
            return slider;
        }

        // The highlight sensitivities' ranges and steps, as SidebarPanel.xaml gives them; their
        // handlers store the value as it is.
        internal (double Min, double Max, double Step) VisualSensitivityRange => (0.01, 0.15, 0.01);
        internal (double Min, double Max, double Step) AudioSensitivityRange => (0.001, 0.20, 0.001);

        /// <summary>
        /// A saved preset's row: its own Load button, which shows its name (no key names a load
        /// action), and its Delete button, both with the name as the Tag their handlers read.
        /// </summary>
        private sealed class PresetRowFactory(SidebarPanel panel) : IElementFactory
        {
            public UIElement GetElement(ElementFactoryGetArgs args)
            {
                var name = (string)args.Data;
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                row.Children.Add(NewButton(panel.OnLoadPresetClick, name, name));
                row.Children.Add(NewButton(panel.OnDeletePresetClick, L10n.L("common/delete"), name));
                return row;
            }

            // Rows are not reused: each new preset list (every binding refresh) builds its own, so
            // a recycled row leaves the repeater.
            public void RecycleElement(ElementFactoryRecycleArgs args) => (args.Parent as Panel)?.Children.Remove(args.Element);
        }

        /// <summary>
        /// The elements of the tree that fill a slot of the x:Bind object (SidebarPanel_obj1_Bindings),
        /// by its connection id: only slots whose bindings all belong to that element, or name another
        /// kind of element and leave it alone (the pieces number their slots from different XAML
        /// versions). The constructor hands them to the bindings' Connect, as loading the XAML would.
        /// </summary>
        private readonly List<(int ConnectionId, object Target)> _boundElements = new();

        private T Bound<T>(int connectionId, T element)
        {
            _boundElements.Add((connectionId, element));
            return element;
        }

        private static string CommandLabel(AppCommandId id) => L10n.L(ShortcutCatalog.Get(id).LabelKey);

        private static (object Label, string Tag)[] NumberChips(params int[] values) =>
            values.Select(value => ((object)value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                value.ToString(System.Globalization.CultureInfo.InvariantCulture))).ToArray();

        // The combos' items, in the order their handlers map SelectedIndex (and the index
        // properties map the stored value back): the view model's UpdateCodec, UpdateContainer,
        // UpdateRecordingResolution, UpdateRateControl, UpdateBitrate and UpdateReplayDuration
        // take the index as it is; OnMaxFpsChanged and OnAudioBitrateChanged map it themselves.
        // The frame-rate, rate-control and audio-bitrate labels are SidebarPanel.xaml's items (256
        // kbps, which the handler maps and that list lacks, in their form); the bitrate takes the
        // quality labels, one per BitrateLevel.
        internal object[] CodecItems => ["H.264", "HEVC", "AV1"];
        internal object[] ContainerItems => ["MP4", "MOV"];
        internal object[] RecordingResolutionItems => [RecordingResolutionNative, RecordingResolution1080P, RecordingResolution720P];
        internal object[] MaxFpsItems => [FpsLimitFollowLabel, "COMBO_ITEM_LIMIT_60", "COMBO_ITEM_LIMIT_30"];
        internal object[] RateControlItems => ["COMBO_ITEM_VBR", "COMBO_ITEM_CBR", "COMBO_ITEM_QVBR"];
        internal object[] BitrateItems => [QualityLow, QualityMid, QualityHigh];
        internal object[] AudioBitrateItems => ["COMBO_ITEM_128KBPS", "COMBO_ITEM_192KBPS", "COMBO_ITEM_256KBPS", "COMBO_ITEM_320KBPS"];
        internal object[] ReplayDurationItems => [Seconds15, Seconds30, Seconds60];
        internal object[] AppearanceItems => [AppearanceSystemLabel, AppearanceLightLabel, AppearanceDarkLabel];
        internal object[] HudDensityItems => [HudDensityCompactLabel, HudDensityComfortableLabel];
        internal object[] TimeFormatItems => [TimeFormat12Label, TimeFormat24Label, FollowSystemLanguageLabel];
        internal object[] LanguageItems => UserDataLanguagePreference.Codes
            .Select(code => (object)(code == "system" ? FollowSystemLanguageLabel : UserDataLanguagePreference.NativeName(code))).ToArray();

        // OnLutStrengthPresetChanged reads the item's Tag as the strength in percent; balanced is
        // the built-in looks' strength (0.78), soft and bold half and full strength.
        internal (object Label, string Tag)[] LutStrengthPresets =>
            [(LutStrengthSoftLabel, "50"), (LutStrengthBalancedLabel, "78"), (LutStrengthBoldLabel, "100")];
        private object[] LutStrengthPresetItems =>
            LutStrengthPresets.Select(preset => (object)new ComboBoxItem { Content = preset.Label, Tag = preset.Tag }).ToArray();

        // The chip rows' Tags, as the chip-colour properties name them (HourlyLimitChipBackground5 ...).
        internal (object Label, string Tag)[] HourlyLimitChips => NumberChips(5, 10, 20, 30, 50);
        internal (object Label, string Tag)[] ExtendChips => [(ExtendOffText, "0"), .. NumberChips(3, 5, 8, 10)];
        internal (object Label, string Tag)[] CooldownChips => NumberChips(30, 60, 120, 300);
        internal (object Label, string Tag)[] SlicePresetChips =>
            [(SlicePresetFewLabel, "few"), (SlicePresetBalancedLabel, "balanced"), (SlicePresetManyLabel, "many")];
        internal (object Label, string Tag)[] FilterChips =>
            [(FilterChipLabel0, "0"), (FilterChipLabel1, "1"), (FilterChipLabel2, "2"), (FilterChipLabel3, "3"), (FilterChipLabel4, "4"), (FilterChipLabel5, "5")];
    }
}

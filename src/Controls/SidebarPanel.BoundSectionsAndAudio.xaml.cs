/*
 * Builds the sidebar's highlight, audio, picture-adjustment and LUT controls in code at
 * construction and binds each one, one way or one time, to properties read through the panel
 * itself, many of them paths into ViewModel. On Loaded it subscribes to view model, licensing,
 * settings and input-router events, then runs one round of visibility, license-switch and audio
 * syncing so the panel reflects the current state before any event fires; Unloaded removes those
 * handlers. Change notifications reach the UI in three ways: OnPropertyChanged for panel
 * properties, Bindings.Update for the markup's compiled bindings, and direct Visibility
 * assignments on stored elements. Audio device choice and mute share state through
 * ViewModel.IsAudioMuted and the last device name in App.Settings, and UpdateAudioControlState
 * derives the combo box and toggle from those values.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI;
using SelvoNor.Models;
using SelvoNor.Services;

namespace SelvoNor.Controls
{
    /// <summary>
    /// 사이드바 패널 UserControl
    /// 캡처 설정, 오디오, 출력, 확대, 녹화, 분할, 매크로 등의 UI를 포함합니다.
    /// </summary>
    public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// These four flags are computed on every read, so a bound control only picks up a license
        /// change when OnPropertyChanged is raised for the property's name, as
        /// Licensing_PropertyChanged does.
        /// </summary>
        public bool FeatureHasHighlight => ViewModel.Licensing.FeatureHasHighlight;
        public bool FeatureHasMaintenanceUpdates => ViewModel.Licensing.FeatureHasMaintenanceUpdates;
        public bool FeatureHasAiCaptureOptimization => ViewModel.Licensing.FeatureHasAiCaptureOptimization;
        public bool FeatureHasCustomAspectRatio => ViewModel.Licensing.FeatureHasCustomAspectRatio;
        /// <summary>하이라이트 화면 표시 여부 — 엔진 스캔/감지가 하는 일과 정렬</summary>
        public bool IsHighlightSectionVisible =>
            ViewModel.EngineHighlightFeatureEnabled &&
            ViewModel.Licensing.IsFeatureAvailable(LicenseFeatureManifest.HighlightDetectionFeature);

        public SidebarPanel()
        {
            // InitializeComponent has to run first because BuildBoundSections adds children to
            // HighlightSection, AudioSection, AdjustmentsSection and LutSection, which the markup
            // creates.
            this.InitializeComponent();
            // ApplySectionOrder runs after the sections are filled, so it arranges sections that
            // already hold their content.
            BuildBoundSections();
            ApplySectionOrder();

            // ViewModel 변경 시 DataContext 설정
            this.Loaded += (s, e) =>
            {
                if (ViewModel.Licensing != null)
                {
                    // Removing the handler before adding it keeps one subscription when Loaded
                    // fires again after the control re-enters the visual tree.
                    ViewModel.Licensing.PropertyChanged -= Licensing_PropertyChanged;
                    ViewModel.Licensing.PropertyChanged += Licensing_PropertyChanged;
                }
                ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                ViewModel.PropertyChanged += OnViewModelPropertyChanged;

                // 어댑터 모니터링 시작
                ViewModel.StartAdapterMonitoring();

                // 설정 변경 이벤트 구독
                ViewModel.SettingsRequested -= OnSettingsRequested;
                ViewModel.SettingsRequested += OnSettingsRequested;
                // SettingsSaved reaches this panel on any thread the settings object raises it
                // from, which is why Settings_SettingsSaved posts its work to the dispatcher.
                App.Settings.SettingsSaved -= Settings_SettingsSaved;
                App.Settings.SettingsSaved += Settings_SettingsSaved;

                // Events only report later changes, so this block pushes the current badge, OCR,
                // spike, license-switch, level and status state once on load.
                UpdateHighlightTierBadgeVisibility(InputRouter.Current);
                UpdateOcrLanguageComboVisibility(App.Settings.OcrDetectionEnabled);
                UpdateAudioSpikeControlsVisibility();
                SyncLicenseRequirementSwitches();
                UpdateAudioLevelFromViewModel();
                UpdateAudioStatus();
                InputRouter.Current.ActiveConnectionChanged += InputRouter_ActiveConnectionChanged;
                InputRouter.Current.DevicesChanged += InputRouter_DevicesChanged;
                ViewModel.LosslessDemandChanged -= OnLosslessDemandChanged;
                ViewModel.LosslessDemandChanged += OnLosslessDemandChanged;
                ViewModel.HardwareCapabilitiesChanged -= OnHardwareCapabilitiesChanged;
                ViewModel.HardwareCapabilitiesChanged += OnHardwareCapabilitiesChanged;
                UpdateFourKCapabilityHintVisibility();
            };

            this.Unloaded += (s, e) =>
            {
                // Mirrors the Loaded subscriptions so the view model, settings and input router
                // don't keep this panel alive or keep calling into it once it leaves the tree.
                App.Settings.SettingsSaved -= Settings_SettingsSaved;
                ViewModel.Licensing.PropertyChanged -= Licensing_PropertyChanged;
                ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                ViewModel.SettingsRequested -= OnSettingsRequested;
                InputRouter.Current.ActiveConnectionChanged -= InputRouter_ActiveConnectionChanged;
                InputRouter.Current.DevicesChanged -= InputRouter_DevicesChanged;
                ViewModel.LosslessDemandChanged -= OnLosslessDemandChanged;
                ViewModel.HardwareCapabilitiesChanged -= OnHardwareCapabilitiesChanged;
                // _defaultLutCancelLabelRouted is set back to false here, so the next Loaded
                // starts from its initial value.
                _defaultLutCancelLabelRouted = false;
            };
        }

        // 하이라이트·오디오·조정·LUT 섹션의 바인딩된 컨트롤 구성
        private void BuildBoundSections()
        {
            // Each section receives exactly one generated panel, and this call order decides
            // nothing about screen order, which ApplySectionOrder sets.
            HighlightSection.Children.Add(BuildHighlightSettingsPanel());
            AudioSection.Children.Add(BuildAudioSettingsPanel());
            AdjustmentsSection.Children.Add(BuildAdjustmentSettingsPanel());
            LutSection.Children.Add(BuildLutSettingsPanel());
        }

        /// <summary>
        /// The source is the panel, so a path such as "ViewModel.HlAutoSave" walks through the
        /// panel's ViewModel property; the target updates when the object owning the last step
        /// raises PropertyChanged for that name.
        /// </summary>
        private Binding OneWay(string path) =>
            new Binding { Source = this, Path = new PropertyPath(path), Mode = BindingMode.OneWay };

        /// <summary>
        /// Read once when the binding attaches; a later change to the source value is not
        /// reflected.
        /// </summary>
        private Binding OneTime(string path) =>
            new Binding { Source = this, Path = new PropertyPath(path), Mode = BindingMode.OneTime };

        private TextBlock CreateBoundText(string textPath)
        {
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
            text.SetBinding(TextBlock.TextProperty, OneWay(textPath));
            return text;
        }

        /// <summary>
        /// The caption is fixed text, while background and foreground come from per-value
        /// properties such as HourlyLimitChipBackground5, so the selected chip is shown by its
        /// colours.
        /// </summary>
        private Button CreateChip(object? content, string backgroundPath, string foregroundPath)
        {
            var chip = new Button { Content = content };
            chip.SetBinding(Control.BackgroundProperty, OneWay(backgroundPath));
            chip.SetBinding(Control.ForegroundProperty, OneWay(foregroundPath));
            return chip;
        }

        /// <summary>
        /// Content starts as null and is filled by the binding, which lets the caption follow the
        /// current language through a property like ExtendOffText.
        /// </summary>
        private Button CreateBoundChip(string contentPath, string backgroundPath, string foregroundPath)
        {
            var chip = CreateChip(null, backgroundPath, foregroundPath);
            chip.SetBinding(ContentControl.ContentProperty, OneWay(contentPath));
            return chip;
        }

        /// <summary>
        /// Both bindings are one way, so flipping the switch does not write back to the source; any
        /// persistence has to happen in a Toggled handler, as MuteToggle_Toggled does.
        /// </summary>
        private ToggleSwitch CreateBoundToggle(string headerPath, string isOnPath)
        {
            var toggle = new ToggleSwitch();
            toggle.SetBinding(ToggleSwitch.HeaderProperty, OneWay(headerPath));
            toggle.SetBinding(ToggleSwitch.IsOnProperty, OneWay(isOnPath));
            return toggle;
        }

        /// <summary>
        /// One way as well: dragging changes only the slider, not the bound value.
        /// </summary>
        private Slider CreateBoundSlider(string valuePath)
        {
            var slider = new Slider();
            slider.SetBinding(RangeBase.ValueProperty, OneWay(valuePath));
            return slider;
        }

        /// <summary>
        /// Static because it binds nothing; chips appear left to right in argument order with 4
        /// pixels between them.
        /// </summary>
        private static StackPanel CreateChipRow(params Button[] chips)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            foreach (var chip in chips)
                row.Children.Add(chip);
            return row;
        }

        /// <summary>
        /// Children are added top to bottom in screen order: usage text, hourly-limit chips (5 to
        /// 50), extend chips (off, 3 to 10), cooldown chips (30s to 300s), sensitivities,
        /// auto-slice, detection switches and the tier badge.
        /// </summary>
        private StackPanel BuildHighlightSettingsPanel()
        {
            var panel = new StackPanel { Spacing = 8 };

            // 시간당 한도 칩
            panel.Children.Add(CreateBoundText("HourlyUsedText"));
            panel.Children.Add(CreateChipRow(
                CreateChip("5", "HourlyLimitChipBackground5", "HourlyLimitChipForeground5"),
                CreateChip("10", "HourlyLimitChipBackground10", "HourlyLimitChipForeground10"),
                CreateChip("20", "HourlyLimitChipBackground20", "HourlyLimitChipForeground20"),
                CreateChip("30", "HourlyLimitChipBackground30", "HourlyLimitChipForeground30"),
                CreateChip("50", "HourlyLimitChipBackground50", "HourlyLimitChipForeground50")));

            // 연장 칩
            panel.Children.Add(CreateChipRow(
                CreateBoundChip("ExtendOffText", "ExtendChipBackground0", "ExtendChipForeground0"),
                CreateChip("3", "ExtendChipBackground3", "ExtendChipForeground3"),
                CreateChip("5", "ExtendChipBackground5", "ExtendChipForeground5"),
                CreateChip("8", "ExtendChipBackground8", "ExtendChipForeground8"),
                CreateChip("10", "ExtendChipBackground10", "ExtendChipForeground10")));

            // 쿨다운 칩
            panel.Children.Add(CreateChipRow(
                CreateChip("30s", "CooldownChipBackground30", "CooldownChipForeground30"),
                CreateChip("60s", "CooldownChipBackground60", "CooldownChipForeground60"),
                CreateChip("120s", "CooldownChipBackground120", "CooldownChipForeground120"),
                CreateChip("300s", "CooldownChipBackground300", "CooldownChipForeground300")));

            // 감도
            panel.Children.Add(CreateBoundSlider("VisualSensitivityValue"));
            panel.Children.Add(CreateBoundText("VisualSensLabel"));
            panel.Children.Add(CreateBoundText("VisualSensitivityLabel"));
            panel.Children.Add(CreateBoundSlider("AudioSensitivityValue"));
            panel.Children.Add(CreateBoundText("AudioSensLabel"));
            panel.Children.Add(CreateBoundText("AudioSensitivityLabel"));

            // 자동 분할
            panel.Children.Add(CreateBoundToggle("AutoSliceLabel", "ViewModel.HlAutoSliceEnabled"));
            panel.Children.Add(CreateBoundText("AutoSliceDescLabel"));
            panel.Children.Add(CreateBoundText("SlicePresetLabel"));
            panel.Children.Add(CreateChipRow(
                CreateBoundChip("SlicePresetFewLabel", "SlicePresetChipBackgroundFew", "SlicePresetChipForegroundFew"),
                CreateBoundChip("SlicePresetBalancedLabel", "SlicePresetChipBackgroundBalanced", "SlicePresetChipForegroundBalanced"),
                CreateBoundChip("SlicePresetManyLabel", "SlicePresetChipBackgroundMany", "SlicePresetChipForegroundMany")));

            // 감지 스위치
            panel.Children.Add(CreateBoundToggle("AutoSaveLabel", "ViewModel.HlAutoSave"));
            panel.Children.Add(CreateBoundToggle("OcrDetectionLabel", "ViewModel.HlOcrEnabled"));
            panel.Children.Add(CreateBoundToggle("AudioSpikeLabel", "ViewModel.HlAudioEnabled"));
            panel.Children.Add(CreateBoundToggle("VisualChangeLabel", "ViewModel.HlVisualEnabled"));
            panel.Children.Add(CreateBoundToggle("EnableHighlightLabel", "ViewModel.IsHighlightDetectionEnabled"));

            // 등급 배지
            var highlightBadge = new Border { Child = CreateBoundText("ViewModel.HighlightAccessBadge") };
            highlightBadge.SetBinding(UIElement.VisibilityProperty, OneWay("HighlightTierBadgeVisibility"));
            panel.Children.Add(highlightBadge);

            return panel;
        }

        private StackPanel BuildAudioSettingsPanel()
        {
            var panel = new StackPanel { Spacing = 8 };
            panel.Children.Add(CreateBoundText("AudioSectionHeader"));
            panel.Children.Add(CreateBoundText("InputStatusScope"));

            // AudioDeviceCombo, AudioLevelBar and MuteToggle are assigned only here, so they stay
            // null until BuildBoundSections has run; UpdateAudioControlState guards against that.
            AudioDeviceCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            AudioDeviceCombo.SetBinding(ComboBox.HeaderProperty, OneWay("AudioDeviceHeader"));
            // UpdateAudioControlState later assigns ItemsSource and SelectedItem directly, and in
            // XAML a local assignment replaces a one-way or one-time binding on that property.
            AudioDeviceCombo.SetBinding(ItemsControl.ItemsSourceProperty, OneTime("ViewModel.AudioDevices"));
            AudioDeviceCombo.SetBinding(Selector.SelectedItemProperty, OneWay("ViewModel.SelectedAudioDevice"));
            // Attached after the bindings so that the handler is in place for any selection the
            // combo box receives afterwards.
            AudioDeviceCombo.SelectionChanged += AudioDeviceCombo_SelectionChanged;
            panel.Children.Add(AudioDeviceCombo);

            AudioLevelBar = new ProgressBar { Maximum = 1 };
            // The bar uses a range of 0..1, matching the values the meter code sets.
            AudioLevelBar.SetBinding(RangeBase.ValueProperty, OneWay("AudioLevelPercent"));
            panel.Children.Add(AudioLevelBar);

            // Stored in a field so UpdateAudioControlState can set IsOn with the Toggled handler
            // detached.
            MuteToggle = CreateBoundToggle("MuteToggleLabel", "ViewModel.IsAudioMuted");
            MuteToggle.Toggled += MuteToggle_Toggled;
            panel.Children.Add(MuteToggle);

            return panel;
        }

        private StackPanel BuildAdjustmentSettingsPanel()
        {
            var panel = new StackPanel { Spacing = 8 };
            panel.Children.Add(CreateBoundText("AdjustmentHeader"));

            // 4K 하드웨어 안내
            FourKCapabilityHintText = new TextBlock { TextWrapping = TextWrapping.Wrap };
            FourKCapabilityHintText.SetBinding(UIElement.VisibilityProperty, OneWay("FourKCapabilityHintVisibility"));
            FourKCapabilityHintPanel = new StackPanel();
            FourKCapabilityHintPanel.SetBinding(UIElement.VisibilityProperty, OneWay("FourKCapabilityHintVisibility"));
            FourKCapabilityHintPanel.Children.Add(FourKCapabilityHintText);
            panel.Children.Add(FourKCapabilityHintPanel);

            // 등급 배지
            var discoveryDot = new Ellipse { Width = 8, Height = 8, Fill = new SolidColorBrush(Colors.Orange) };
            discoveryDot.SetBinding(UIElement.VisibilityProperty, OneWay("FourKDiscoveryDotVisibility"));
            discoveryDot.SetBinding(ToolTipService.ToolTipProperty, OneWay("FourKDiscoveryDotTooltip"));
            var badgeContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            badgeContent.Children.Add(discoveryDot);
            badgeContent.Children.Add(CreateBoundText("ViewModel.AdjustmentAccessBadge"));
            // Kept in a field so UpdateAdjustmentVisibility can hide it together with the section.
            AdjustmentTierBadge = new Border { Child = badgeContent };
            AdjustmentTierBadge.SetBinding(UIElement.VisibilityProperty, OneWay("AdjustmentTierBadgeVisibility"));
            panel.Children.Add(AdjustmentTierBadge);

            // 잠금 상태 아이콘
            var unlockedIcon = new FontIcon { Glyph = "\uE785" };
            unlockedIcon.SetBinding(UIElement.VisibilityProperty, OneWay("AdjustmentUnlockedIconVisibility"));
            var lockedIcon = new FontIcon { Glyph = "\uE72E" };
            lockedIcon.SetBinding(UIElement.VisibilityProperty, OneWay("AdjustmentLockedIconVisibility"));
            var pictureIcon = new PathIcon();
            pictureIcon.SetBinding(PathIcon.DataProperty, OneTime("PictureAdjustmentsIconGeometry"));
            var iconRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            iconRow.Children.Add(unlockedIcon);
            iconRow.Children.Add(lockedIcon);
            iconRow.Children.Add(pictureIcon);
            panel.Children.Add(iconRow);

            panel.Children.Add(CreateBoundText("CapturePictureScope"));

            // 미러
            var mirrorToggle = CreateBoundToggle("MirrorLabel", "IsMirrorEnabled");
            var mirrorHost = new ContentControl { Content = mirrorToggle };
            mirrorHost.SetBinding(Control.IsEnabledProperty, OneWay("CanEditCapturePicture"));
            panel.Children.Add(mirrorHost);

            // 4K 컨트롤
            var fourKHost = new ContentControl();
            fourKHost.SetBinding(Control.IsEnabledProperty, OneWay("CanEditCapturePicture"));
            var fourKControls = new StackPanel();
            fourKControls.SetBinding(UIElement.VisibilityProperty, OneWay("FourKControlsVisibility"));
            fourKControls.Children.Add(fourKHost);
            panel.Children.Add(fourKControls);

            return panel;
        }

        /// <summary>
        /// Returns an Expander rather than a StackPanel; the whole LUT area is disabled unless
        /// IsSingleViewMode is true, and its tooltip reads from SingleViewToolScope.
        /// </summary>
        private Expander BuildLutSettingsPanel()
        {
            var content = new StackPanel { Spacing = 8 };

            // 사용자 LUT
            var strengthIcon = new FontIcon { Glyph = "\uE946" };
            strengthIcon.SetBinding(ToolTipService.ToolTipProperty, OneWay("LutStrengthLabel"));
            strengthIcon.SetBinding(AutomationProperties.NameProperty, OneWay("LutStrengthLabel"));
            var neutralButton = new Button();
            neutralButton.SetBinding(ContentControl.ContentProperty, OneWay("LutNeutralLabel"));
            var userData = new StackPanel { Spacing = 4 };
            userData.SetBinding(UIElement.VisibilityProperty, OneWay("UserDataVisibility"));
            userData.Children.Add(CreateBoundText("LutDisplayName"));
            userData.Children.Add(neutralButton);
            userData.Children.Add(strengthIcon);
            content.Children.Add(userData);

            content.Children.Add(CreateBoundText("LutStatus"));
            content.Children.Add(CreateBoundText("LutWorkflowTip"));

            var presetLibraryButton = new Button();
            presetLibraryButton.SetBinding(ContentControl.ContentProperty, OneWay("StudioPresetLibraryLabel"));
            content.Children.Add(presetLibraryButton);

            // 초안 취소/적용
            var cancelButton = new Button();
            cancelButton.SetBinding(ContentControl.ContentProperty, OneWay("LutCancelLabel"));
            cancelButton.SetBinding(Control.IsEnabledProperty, OneWay("CanCancelLutDraft"));
            var applyButton = new Button();
            applyButton.SetBinding(ContentControl.ContentProperty, OneWay("LutApplyLabel"));
            applyButton.SetBinding(Control.IsEnabledProperty, OneWay("CanApplyLutDraft"));
            var draftButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            draftButtons.Children.Add(cancelButton);
            draftButtons.Children.Add(applyButton);
            content.Children.Add(draftButtons);

            // 강도
            content.Children.Add(CreateBoundText("LutStrengthText"));
            content.Children.Add(CreateBoundText("LutStrengthLabel"));
            var strengthSlider = CreateBoundSlider("LutStrengthValue");
            strengthSlider.SetBinding(AutomationProperties.NameProperty, OneWay("LutStrengthLabel"));
            content.Children.Add(strengthSlider);

            var lutExpander = new Expander { Content = content, HorizontalAlignment = HorizontalAlignment.Stretch };
            lutExpander.SetBinding(Control.IsEnabledProperty, OneWay("IsSingleViewMode"));
            lutExpander.SetBinding(ToolTipService.ToolTipProperty, OneWay("SingleViewToolScope"));
            lutExpander.SetBinding(AutomationProperties.NameProperty, OneWay("LutSectionLabel"));
            return lutExpander;
        }


        /// <summary>
        /// When App.MainWindowRef is null the call does nothing.
        /// </summary>
        private void SetAppBackdropMode(AppBackdropMode mode)
        {
            var window = App.MainWindowRef;
            if (window is not null)
            {
                window.ApplyBackdropMode(mode);
            }
        }

        // ViewModel 프로퍼티 변경을 XAML로 전파한다 (리플렉션 대신 컴파일타임 매핑).
        // 알려지지 않은 프로퍼티는 무시한다 — XAML 바인딩이 직접 변경 통지를 구독하므로.
        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Bindings.Update refreshes the markup's compiled bindings, and
                // UpdateAdjustmentVisibility then sets visibility directly on the section, badge
                // and cards.
                case nameof(ViewModel.AdjustmentAccessBadge):
                    Bindings.Update();
                    UpdateAdjustmentVisibility();
                    break;

                // FeatureHasHighlight is raised as well because the badge change can follow a
                // license change that this panel's computed property depends on.
                case nameof(ViewModel.HighlightAccessBadge):
                    OnPropertyChanged(nameof(FeatureHasHighlight));
                    Bindings.Update();
                    UpdateHighlightTierBadgeVisibility(InputRouter.Current);
                    break;
                // IsHighlightSectionVisible depends on this flag, so the section order is rebuilt
                // after the notification.
                case nameof(ViewModel.EngineHighlightFeatureEnabled):
                    OnPropertyChanged(nameof(IsHighlightSectionVisible));
                    ApplySectionOrder();
                    break;

                // These names are raised again on the panel, so consumers listening to the panel
                // see the change under the same name.
                case nameof(ViewModel.YouTubeEffectiveMinutes):
                case nameof(ViewModel.Lang):
                case nameof(ViewModel.OutputResolutionDisplay):
                case nameof(ViewModel.SanitizedAudioError):
                case nameof(ViewModel.IsFourKSchedulingLocked):
                case nameof(ViewModel.FourKAllowedFpsMax):
                    OnPropertyChanged(e.PropertyName);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The visibility is read once from the view model and written to both elements, so the
        /// panel and its text never disagree.
        /// </summary>
        private void UpdateFourKCapabilityHintVisibility()
        {
            var visible = ViewModel.FourKCapabilityHintVisibility;
            FourKCapabilityHintPanel.Visibility = visible;
            FourKCapabilityHintText.Visibility = visible;
        }

        /// <summary>
        /// Lossless demand affects values read by compiled bindings and by the hint, so both are
        /// refreshed.
        /// </summary>
        private void OnLosslessDemandChanged(object? sender, EventArgs e)
        {
            Bindings.Update();
            UpdateFourKCapabilityHintVisibility();
        }

        private void OnHardwareCapabilitiesChanged(object? sender, EventArgs e)
        {
            // Raises the property name on the panel rather than on the view model, so only
            // listeners on this panel are told.
            OnPropertyChanged(nameof(ViewModel.YouTubeEffectiveMinutes));
            UpdateFourKCapabilityHintVisibility();
        }

        private void InputRouter_ActiveConnectionChanged(object? sender, InputDeviceConnection? connection)
        {
            // The router event is not guaranteed to arrive on the UI thread, so the update is
            // posted; the TryEnqueue result is discarded, so a refused post drops the update.
            _ = DispatcherQueue.TryEnqueue(() =>
            {
                UpdateFourKCapabilityHintVisibility();
                Bindings.Update();
            });
        }

        private void InputRouter_DevicesChanged(object? sender, EventArgs e)
        {
            _ = DispatcherQueue.TryEnqueue(() =>
            {
                UpdateFourKCapabilityHintVisibility();
                Bindings.Update();
            });
        }

        private void Settings_SettingsSaved(object? sender, EventArgs e)
        {
            // SyncLicenseRequirementSwitches touches bindings and visibility, so it is posted to
            // the UI thread rather than run on the raiser's thread.
            _ = DispatcherQueue.TryEnqueue(SyncLicenseRequirementSwitches);
        }

        /// <summary>
        /// Derives what the two license-requirement settings must be and writes only the ones that
        /// differ; when the license isn't restricted both targets are false.
        /// </summary>
        private void SyncLicenseRequirementSwitches()
        {
            var settings = App.Settings;
            var isRestricted = ViewModel.Licensing.IsRestricted;
            // Example: restricted license whose type and studio plan enable full-update saving
            // gives fullPolicy true; if the setting is currently false, fullChanged is true and
            // the setting is written.
            var fullPolicy = isRestricted &&
                             LicenseRequirementPolicy.FullUpdates.IsRequirementSaveEnabled(ViewModel.CurrentLicenseType, ViewModel.CurrentStudioPlan);
            var reportPolicy = isRestricted &&
                               LicenseRequirementPolicy.AbnormalReports.IsRequirementSaveEnabled(ViewModel.CurrentLicenseType, ViewModel.CurrentStudioPlan);

            var fullChanged = settings.LicenseRequirementFullUpdatesEnabled != fullPolicy;
            var reportChanged = settings.AbnormalUploadEnabled != reportPolicy;
            // If Save raises SettingsSaved, the re-run posted by Settings_SettingsSaved finds both
            // values equal and returns here, so the cycle stops after one round.
            if (!fullChanged && !reportChanged)
            {
                return;
            }

            if (fullChanged)
            {
                settings.LicenseRequirementFullUpdatesEnabled = fullPolicy;
            }

            if (reportChanged)
            {
                settings.AbnormalUploadEnabled = reportPolicy;
            }

            // One Save covers both possible writes.
            settings.Save();
            // The reporting sync is started without awaiting, so this method returns before it
            // finishes and does not see its errors.
            _ = SupportReportService.SyncReportingPreferenceAsync();

            // Only reached when something changed, so these notifications fire on real changes
            // only.
            OnPropertyChanged(nameof(IsHighlightRegionAndTimeAppealEnabled));
            OnPropertyChanged(nameof(IsAbnormalVideoReportAppealEnabled));
            UpdateAvPollingVisibility();
        }

        private void Licensing_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Every other licensing property is ignored; only a change of State triggers the full
            // refresh below.
            if (e.PropertyName != nameof(LicenseManager.State))
            {
                return;
            }

            // Posted to the UI thread because bindings and visibility are updated;
            // ApplySectionOrder runs after IsHighlightSectionVisible is raised so the order uses
            // the new value.
            _ = DispatcherQueue.TryEnqueue(() =>
            {
                OnPropertyChanged(nameof(FeatureHasHighlight));
                Bindings.Update();
                UpdateHighlightTierBadgeVisibility(InputRouter.Current);
                UpdateFourKCapabilityHintVisibility();
                OnPropertyChanged(nameof(FeatureHasMaintenanceUpdates));
                SyncLicenseRequirementSwitches();
                OnPropertyChanged(nameof(FeatureHasCustomAspectRatio));
                OnPropertyChanged(nameof(IsHighlightSectionVisible));
                ApplySectionOrder();
                OnPropertyChanged(nameof(FeatureHasAiCaptureOptimization));
            });
        }

        /// <summary>녹화/캡처 중 판매모드 블록 카드(라이선스 티어와 무관하게 항상 표시)</summary>
        public Visibility ClosedMediaBlockVisibility =>
            ViewModel.IsCaptureOrRecordingActive ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// 캡처 화면 사진 조정 + 라이브 테스트 카드 표시 여부.
        /// </summary>
        public Visibility AdjustmentVisibility =>
            (ViewModel.CurrentLicenseType == LicenseTypes.Free && ViewModel.CurrentStudioPlan == LicenseTypes.StudioFree)
                ? Visibility.Collapsed
                : Visibility.Visible;

        // 등급/사보기 전환 등으로 AdjustmentVisibility가 바뀔 때 .NET UIElement 트리만 동기 조정
        private void UpdateAdjustmentVisibility()
        {
            // The value is read once and applied to five elements, so they always share one
            // visibility.
            var v = AdjustmentVisibility;
            AdjustmentsSection.Visibility = v;
            AdjustmentTierBadge.Visibility = v;
            SafrCard.Visibility = v;
            PictureAdjustmentsCard.Visibility = v;
            InputAudioDiagnosticsCard.Visibility = v;
        }

        /// <summary>
        /// 사진 조정·라이브 테스트 카드 No-Entry 아이콘.
        /// </summary>
        public string PictureAdjustmentsIconGlyph =>
            ViewModel.IsPaidWorkflowLicenseEffective ? "\uE8D7" : "\uED1A";

        /// <summary>
        /// 조정 기능 차단(60fps/분할/스트림 소스) 시 카드 경고색 — 해제 상태를 노란색으로 경고.
        /// </summary>
        public Brush? FourKCapabilityHintForegroundBrush
        {
            // FourKCapabilityHintText is created in BuildAdjustmentSettingsPanel, so before that
            // the getter yields null.
            get
            {
                // This returns null until the hint text exists.
                if (FourKCapabilityHintText == null)
                    return null;

                // Picks the caution brush while the view model reports an active capability
                // warning, otherwise the secondary text brush, both from application resources.
                return ViewModel.FourKCapabilityWarningActive
                    ? (Brush)Application.Current.Resources["SystemFillColorCautionBrush"]
                    : (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];
            }
        }

        /// <summary>
        /// Only the disabled case has an effect: it removes MirrorSingleViewCheck_Changed from
        /// Checked and Unchecked on three check boxes; passing true leaves the subscriptions as
        /// they are.
        /// </summary>
        private void RouteSingleViewMirroringEvents(bool enabled)
        {
            if (!enabled)
            {
                OptimizeByteFixCheck.Checked -= MirrorSingleViewCheck_Changed;
                OptimizeByteFixCheck.Unchecked -= MirrorSingleViewCheck_Changed;
                OptimizeFreezeCheck.Checked -= MirrorSingleViewCheck_Changed;
                OptimizeFreezeCheck.Unchecked -= MirrorSingleViewCheck_Changed;
                OptimizeDropRecoveryCheck.Checked -= MirrorSingleViewCheck_Changed;
                OptimizeDropRecoveryCheck.Unchecked -= MirrorSingleViewCheck_Changed;
            }
        }

        private void MirrorSingleViewCheck_Changed(object sender, RoutedEventArgs e) { }

        private void RouteMultiViewMirroringEvents(bool enabled)
        {
            // Returns at once when MirrorCheck is null; otherwise, as above, only false detaches
            // the handlers.
            if (MirrorCheck == null) return;

            if (!enabled)
            {
                MirrorCheck.Checked -= MirrorCheck_Changed;
                MirrorCheck.Unchecked -= MirrorCheck_Changed;
            }
        }

        private void MirrorCheck_Changed(object sender, RoutedEventArgs e) { }

        private void OnSettingsRequested(object? sender, EventArgs e)
        {
            // Only the top-left corner is tested against the primary work area; example: Left 2500
            // on a work area 1920 wide moves the window to (100, 100) before it is brought
            // forward.
            if (SettingsPage.Top < 0 || SettingsPage.Left < 0 || SettingsPage.Top >= DisplayArea.Primary.WorkArea.Height || SettingsPage.Left >= DisplayArea.Primary.WorkArea.Width)
                SettingsPage.Move(100, 100);
            SettingsPage.RequestBringIntoView();
            SettingsPage.Activate();
        }

        /// <summary>
        /// VB.NET OnAudioCaptureDeviceChanged - 오디오 장치 변경 처리
        /// </summary>
        private async void AudioDeviceCombo_SelectionChanged(object? sender, SelectionChangedEventArgs? e)
        {
            // Capture selection here — a rapid A→B reselect cancels the in-flight
            // switch (TryCancel) and would otherwise persist B under A's name.
            if (AudioDeviceCombo.SelectedItem is CaptureDevice selected)
            {
                try
                {
                    await App.CaptureController.SwitchAudioAsync(selected.FriendlyName);
                    // The name is saved only after SwitchAudioAsync completes, so a failed or
                    // cancelled switch leaves the last saved device unchanged.
                    App.Settings.LastAudioDeviceName = selected.FriendlyName;
                    App.Settings.Save();
                }
                catch (AdapterException ex) when (ex.ErrorCode == AdapterErrorCode.OperationCancelled)
                {
                    // Superseded by a newer selection; nothing to report.
                }
                catch (Exception ex)
                {
                    ReportAndSpeak(ex, nameof(AudioDeviceCombo_SelectionChanged));
                }
            }
                
            // VB.NET: UpdateAudioControlState
            UpdateAudioControlState();
            
            // IsMuted가 true면 선택 해제
            if (ViewModel.IsAudioMuted)
            {
                // Keeps the combo box empty while muted, matching what UpdateAudioControlState
                // selects for that state.
                AudioDeviceCombo.SelectedItem = null;
            }
        }



        /// <summary>
        /// VB.NET OnMuteChanged - 뮤트 상태 변경 처리
        /// </summary>
        private async void MuteToggle_Toggled(object? sender, RoutedEventArgs? e)
        {
            // The switch is bound one way, so its new state is taken here and written to the view
            // model before the selection changes below: the two-way chain of combo and toggle
            // handlers can run again while this method is still working, and it syncs the switch
            // back from the view model.
            bool isMuted = MuteToggle.IsOn;
            ViewModel.IsAudioMuted = isMuted;
            // True only when the combo box had no selection and the new state is unmuted, for
            // example right after leaving mute, which had cleared the selection.
            bool wasMuted = AudioDeviceCombo?.SelectedItem == null && !isMuted;
            if (AudioDeviceCombo != null)
                AudioDeviceCombo.SelectedItem = isMuted ? null : InputRouter.Current.AudioInputDevices.FirstOrDefault(d =>
                    string.Equals(d.FriendlyName, App.Settings.LastAudioDeviceName, StringComparison.Ordinal));

            // VB.NET: UpdateAudioControlState
            UpdateAudioControlState();

            try
            {
                // Muting always calls MuteAsync; unmuting re-switches audio only when the
                // selection had been empty, auto audio is on and a device is now selected.
                if (isMuted)
                    await App.CaptureController.MuteAsync();
                else if (wasMuted && App.Settings.AutoAudioEnabled && AudioDeviceCombo?.SelectedItem is CaptureDevice selected)
                    await App.CaptureController.SwitchAudioAsync(selected.FriendlyName);
            }
            catch (AdapterException ex) when (ex.ErrorCode == AdapterErrorCode.OperationCancelled)
            {
                // A newer mute/device command superseded this one.
            }
            catch (Exception ex)
            {
                ReportAndSpeak(ex, nameof(MuteToggle_Toggled));
            }
        }

        /// <summary>
        /// VB.NET UpdateAudioControlState - 오디오 컨트롤 활성화 상태 업데이트
        /// </summary>
        private void UpdateAudioControlState()
        {
            // Both controls exist only after BuildAudioSettingsPanel, so earlier calls do nothing.
            if (AudioDeviceCombo == null || MuteToggle == null) return;

            var devices = InputRouter.Current.AudioInputDevices;
            var audioMuted = ViewModel.IsAudioMuted;
            var audioOnAir = ViewModel.IsAudioOnAir;
            // A null LivePerms makes this true, since null is not equal to false; only an explicit
            // false denies the permission.
            var hasMicrophoneCapability = ViewModel.LivePerms?.HasMicrophonePermission != false;
            var hasMicrophone = devices.Count > 0;

            // The combo box is enabled only with two or more devices; with one device it shows
            // that device but can't be changed.
            AudioDeviceCombo.IsEnabled = devices.Count > 1;
            AudioDeviceCombo.ItemsSource = devices;
            // When the last input was the macro connection, devices are matched by id; otherwise
            // they are matched by friendly name.
            var deviceNameById = App.Settings.LastInputDeviceId == InputDeviceConnection.MacroConnectionId;

            // Muted gives no selection; otherwise the matched device, or the first device when
            // nothing matches, or null when the list is empty.
            AudioDeviceCombo.SelectedItem = audioMuted ? null :
                devices.FirstOrDefault(d => deviceNameById
                    ? d.DeviceId == App.Settings.LastAudioDeviceId
                    : d.FriendlyName == App.Settings.LastAudioDeviceName) ?? devices.FirstOrDefault();

            // The toggle is usable only when audio is on air, at least one device exists and
            // permission isn't denied.
            MuteToggle.IsEnabled = audioOnAir && hasMicrophone && hasMicrophoneCapability;

            if (MuteToggle.IsOn != audioMuted)
            {
                // The handler is detached while IsOn is set, so syncing from the view model does
                // not run MuteToggle_Toggled and start a mute or switch.
                MuteToggle.Toggled -= MuteToggle_Toggled;
                MuteToggle.IsOn = audioMuted;
                MuteToggle.Toggled += MuteToggle_Toggled;
            }
            // With no device the meter is forced to zero.
            if (!hasMicrophone)
                UpdateAudioLevelBar(0);

            UpdateAudioStatus();
        }

        /// <summary>
        /// VB.NET VolumeMonitorTimer_Tick - 오디오 볼륨 미터 업데이트
        /// </summary>
        public void UpdateAudioLevel()
        {
            // The meter shows zero when muted, when telemetry is unavailable or when no input
            // device is current; otherwise it shows the current peak.
            if (ViewModel.IsAudioMuted || !ViewModel.IsAudioTelemetryAvailable || InputRouter.Current.CurrentAudioInputDevice == null)
            {
                UpdateAudioLevelBar(0);
                return;
            }

            UpdateAudioLevelBar(ViewModel.CaptureTelemetry.CurrentPeakLevel);
        }

        public void UpdateAudioLevelFromViewModel()
        {
            // Same conditions and result as UpdateAudioLevel, written as one if/else.
            if (ViewModel.IsAudioMuted || !ViewModel.IsAudioTelemetryAvailable || InputRouter.Current.CurrentAudioInputDevice == null)
                UpdateAudioLevelBar(0);
            else
                UpdateAudioLevelBar(ViewModel.CaptureTelemetry.CurrentPeakLevel);
        }



        /// <summary>
        /// VB.NET 값 변경 이벤트들
        /// </summary>
        private async void MarginTopTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is trimmed, then accepted only if it parses as an integer from 0 to GAP_MAX
            // inclusive; any other input is ignored and leaves the setting unchanged.
            var text = MarginTopBox.Text.Trim();
            if (App.ParseIntegerInput(text) is { } gap && gap >= 0 && gap <= GAP_MAX)
            {
                App.Settings.MarginTopAmount = gap;
                var status = ViewModel.SidecarStatus;
                // The sidecar is updated only when a status exists; otherwise only the setting
                // changes.
                if (status != null)
                    await App.SidecarController.UpdateStatus(status);
            }
        }



        private void ToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            // Shared handler for toggle switches; each toggle invalidates BestAudioWrap.
            BestAudioWrap.Invalidate();
        }

        /// <summary>
        /// 음성 표시줄 값을 계산 디스패처에서 UI 스레드로 마샬링한다. 취소된 값은 적용하지 않는다.
        /// </summary>
        private async Task UpdateAudioLevelBarOnUiThreadAsync(double value, CancellationToken cancellationToken)
        {
            // On the UI thread the value is applied at once unless cancellation was already
            // requested, and the method completes synchronously.
            if (DispatcherQueue.HasThreadAccess)
            {
                if (!cancellationToken.IsCancellationRequested)
                    UpdateAudioLevelBar(value);
                return;
            }

            // RunContinuationsAsynchronously keeps the awaiting code from running inline on the UI
            // thread inside TrySetResult.
            var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // The registration is disposed when the method exits, which happens after the await
            // below completes.
            using var changeRegistration = ViewModel.AddCancellationCompletion(cancellationToken, completion);
            // If the dispatcher refuses the work item, the caller gets OperationCanceledException.
            if (!DispatcherQueue.TryEnqueue(() =>
            {
                // Cancellation is checked again on the UI thread, so a value cancelled while
                // queued is never applied and the awaiting caller sees a cancelled task.
                if (cancellationToken.IsCancellationRequested)
                {
                    completion.TrySetCanceled(cancellationToken);
                    return;
                }

                try
                {
                    UpdateAudioLevelBar(value);
                    completion.TrySetResult();
                }
                catch (Exception exception)
                {
                    // A failure while applying the value surfaces at the caller's await rather
                    // than on the UI thread.
                    completion.TrySetException(exception);
                }
            }))
                throw new OperationCanceledException();

            await completion.Task;
        }

        private void UpdateAudioLevelBar(double value)
        {
            AudioLevelBar.Value = value;
            
            Color barColor;
            // The thresholds are strict: 0.85 is red, 0.7 orange, 0.5 yellow, and exactly 0.4 is
            // green.
            if (value > 0.8)
                barColor = Colors.Red;
            else if (value > 0.6)
                barColor = Colors.Orange;
            else if (value > 0.4)
                barColor = Colors.Yellow;
            else
                barColor = Colors.Green;
                
            // A new brush is created on every call.
            AudioLevelBar.Foreground = new SolidColorBrush(barColor);
        }

        /// <summary>
        /// Reports an unexpected failure to the Sentry pipeline with the failing call-site name,
        /// then shows the localized user alert (`ui.err.commandFailed`, {0} = the thrown
        /// exception's `Message` only — never its stack trace).
        /// </summary>
        private async void ReportAndSpeak(Exception error, string operation)
        {
            // Reporting happens before the alert, so the failure is recorded even if showing the
            // alert fails; callers don't wait for either because the method is async void.
            App.ReportBackgroundFailure(error, operation);
            var message = Loc.Get("ui.err.commandFailed", arg0: error.Message);
            await App.DisplayFeedbackAlertAsync(message);
        }

        private void UpdateAdapterStatus(object sender, EventArgs e)
        {
            // The first two tests are case sensitive and the last two are not; example: "LIVE"
            // matches none of them and logs idle, while "live now" fails the first test but still
            // matches nothing else, so it also logs idle.
            bool isAdapterLive = ViewModel.CaptureStatus.Contains("Live") || ViewModel.CaptureStatus.Contains("Capture") || 
                                 ViewModel.CaptureStatus.ToLower().Contains("active") || ViewModel.CaptureStatus.ToLower().Contains("on air");
            
            // VB.NET 원본과 유사하게 상태만 로깅 (실제 UI 업데이트는 MainWindow에서 처리)
            if (isAdapterLive)
            {
                System.Diagnostics.Debug.WriteLine("Simplified Capture: Adapter is live");
            }
            else
            {
                // 대기 상태일 때 처리
                System.Diagnostics.Debug.WriteLine("Simplified Capture: Adapter is idle");
            }
        }

        void MacroScanButton_Click(object sender, RoutedEventArgs e)
        {
            App.ShowMacroRecordingGuide();
        }

        void HighlightInboxButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click creates and activates a new inbox window.
            var window = new Views.HighlightInboxWindow();
            window.Activate();
        }

        /// <summary>
        /// 메시지 다이얼로그 표시 (AlertWithTitle_MsgBox의 WinUI 3 구현)
        /// </summary>
        private async Task ShowMessageDialog(string message, string btnLabel, string title)
        {
            // The arguments are passed by name, so this wrapper's order of message, button label
            // and title does not have to match the service's.
            await DialogService.ShowAlertAsync(
                title: title,
                message: message,
                closeButtonText: btnLabel
            );
        }

    }
}

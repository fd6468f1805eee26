#pragma warning disable 1591

namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : global::Microsoft.UI.Xaml.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged
    {

        private partial class SidebarPanel_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ISidebarPanel_Bindings
        {
            private global::SelvoNor.Controls.SidebarPanel dataRoot;
            private const int NOT_PHASED = (1 << 31);
            private global::Microsoft.UI.Xaml.Controls.Button obj3;
            private global::Microsoft.UI.Xaml.Controls.Expander obj4;
            private global::Microsoft.UI.Xaml.Controls.Expander obj5;
            private global::Microsoft.UI.Xaml.Controls.Border obj6;
            private global::Microsoft.UI.Xaml.Controls.Expander obj7;
            private global::Microsoft.UI.Xaml.Controls.Expander obj8;
            private global::Microsoft.UI.Xaml.Controls.Expander obj9;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj11;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj12;
            private global::Microsoft.UI.Xaml.DependencyObject obj13;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj14;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj15;
            private global::Microsoft.UI.Xaml.DependencyObject obj16;
            private global::Microsoft.UI.Xaml.DependencyObject obj17;
            private global::Microsoft.UI.Xaml.DependencyObject obj35;
            private global::Microsoft.UI.Xaml.DependencyObject obj36;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj121;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj134;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj228;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj264;

            private SidebarPanel_obj1_BindingsTracking bindingsTracking;

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }

            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }

            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                initialized = true;
            }

            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.SidebarPanel>(newDataRoot);
                    return true;
                }
                return false;
            }

            public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                Initialize();
            }

            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                Initialize();
            }

            // Update methods for each path node used in binding steps.
            private void Update_(global::SelvoNor.Controls.SidebarPanel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);

                if ((global::Microsoft.UI.Xaml.Controls.UserControl)obj != (global::Microsoft.UI.Xaml.Controls.UserControl)null)
                {
                    if ((phase & ((1 << 0) | NOT_PHASED | (1 << 30))) != 0)
                    {
                        this.Update_SingleViewVisibility((global::Microsoft.UI.Xaml.Visibility)obj.SingleViewVisibility, phase);
                        this.Update_MonitoringToolsText((global::System.String)obj.MonitoringToolsText, phase);
                        this.Update_DirectorVisibility((global::Microsoft.UI.Xaml.Visibility)obj.DirectorVisibility, phase);
                        this.Update_DeviceSystemHeader((global::System.String)obj.DeviceSystemHeader, phase);
                        this.Update_UpdateBadgeVisibility((global::Microsoft.UI.Xaml.Visibility)obj.UpdateBadgeVisibility, phase);
                        this.Update_HasGameStats((global::Microsoft.UI.Xaml.Visibility)obj.HasGameStats, phase);
                        this.Update_HasManufacturer((global::Microsoft.UI.Xaml.Visibility)obj.HasManufacturer, phase);
                        this.Update_OutputDirHeader((global::System.String)obj.OutputDirHeader, phase);
                        this.Update_OutputRootDisplay((global::System.String)obj.OutputRootDisplay, phase);
                        this.Update_MediaDateFoldersLabel((global::System.String)obj.MediaDateFoldersLabel, phase);
                        this.Update_ViewModel(obj.ViewModel, phase);
                        this.Update_MediaDateFoldersHint((global::System.String)obj.MediaDateFoldersHint, phase);
                        this.Update_AppearanceLabel((global::System.String)obj.AppearanceLabel, phase);
                        this.Update_SelectedAppearanceIndex((global::System.Int32)obj.SelectedAppearanceIndex, phase);
                        this.Update_CanChooseLanguage((global::System.Boolean)obj.CanChooseLanguage, phase);
                        this.Update_HudDensityLabel((global::System.String)obj.HudDensityLabel, phase);
                        this.Update_SelectedHudDensityIndex((global::System.Int32)obj.SelectedHudDensityIndex, phase);
                        this.Update_TimeFormatLabel((global::System.String)obj.TimeFormatLabel, phase);
                        this.Update_SelectedTimeFormatIndex((global::System.Int32)obj.SelectedTimeFormatIndex, phase);
                        this.Update_ReduceMotionLabel((global::System.String)obj.ReduceMotionLabel, phase);
                        this.Update_DisplayedReduceMotion((global::System.Boolean)obj.DisplayedReduceMotion, phase);
                        this.Update_AutomaticUpdateCheckLabel((global::System.String)obj.AutomaticUpdateCheckLabel, phase);
                        this.Update_AboutUpdateTooltip((global::System.String)obj.AboutUpdateTooltip, phase);
                        this.Update_AboutAutomationName((global::System.String)obj.AboutAutomationName, phase);
                        this.Update_ClearCompatibilityMemoryLabel((global::System.String)obj.ClearCompatibilityMemoryLabel, phase);
                        this.Update_PrivacyLabel((global::System.String)obj.PrivacyLabel, phase);
                        this.Update_TermsLabel((global::System.String)obj.TermsLabel, phase);
                        this.Update_HelpCenterLabel((global::System.String)obj.HelpCenterLabel, phase);
                        this.Update_TourLabel((global::System.String)obj.TourLabel, phase);
                        this.Update_UpdateCenterLabel((global::System.String)obj.UpdateCenterLabel, phase);
                        this.Update_UpdateBadgeText((global::System.String)obj.UpdateBadgeText, phase);
                        this.Update_FollowSystemLanguageLabel((global::System.String)obj.FollowSystemLanguageLabel, phase);
                        this.Update_TimeFormat12Label((global::System.String)obj.TimeFormat12Label, phase);
                        this.Update_TimeFormat24Label((global::System.String)obj.TimeFormat24Label, phase);
                        this.Update_HudDensityCompactLabel((global::System.String)obj.HudDensityCompactLabel, phase);
                        this.Update_HudDensityComfortableLabel((global::System.String)obj.HudDensityComfortableLabel, phase);
                        this.Update_AppearanceSystemLabel((global::System.String)obj.AppearanceSystemLabel, phase);
                        this.Update_AppearanceLightLabel((global::System.String)obj.AppearanceLightLabel, phase);
                        this.Update_AppearanceDarkLabel((global::System.String)obj.AppearanceDarkLabel, phase);
                        this.Update_ChangeRootDir(obj.ChangeRootDir, phase);
                        this.Update_RecordingDirLabel((global::System.String)obj.RecordingDirLabel, phase);
                        this.Update_ScreenshotDirLabel((global::System.String)obj.ScreenshotDirLabel, phase);
                        this.Update_ReplayDirLabel((global::System.String)obj.ReplayDirLabel, phase);
                        this.Update_LogDirLabel((global::System.String)obj.LogDirLabel, phase);
                        this.Update_ManufacturerLabel((global::System.String)obj.ManufacturerLabel, phase);
                        this.Update_ManufacturerText((global::System.String)obj.ManufacturerText, phase);
                        this.Update_HasSessionTime((global::Microsoft.UI.Xaml.Visibility)obj.HasSessionTime, phase);
                        this.Update_ResetCumulativeTooltip((global::System.String)obj.ResetCumulativeTooltip, phase);
                        this.Update_CumulativeTimeLabel((global::System.String)obj.CumulativeTimeLabel, phase);
                        this.Update_CumulativeTimeText((global::System.String)obj.CumulativeTimeText, phase);
                        this.Update_SessionTimeLabel((global::System.String)obj.SessionTimeLabel, phase);
                        this.Update_SystemTimeText((global::System.String)obj.SystemTimeText, phase);
                        this.Update_HighlightHeaderIcon(obj.HighlightHeaderIcon, phase);
                        this.Update_HighlightHeaderColor(obj.HighlightHeaderColor, phase);
                        this.Update_HighlightSectionHeader((global::System.String)obj.HighlightSectionHeader, phase);
                        this.Update_BetaLabel((global::System.String)obj.BetaLabel, phase);
                        this.Update_HighlightSubSettingsVisibility((global::Microsoft.UI.Xaml.Visibility)obj.HighlightSubSettingsVisibility, phase);
                        this.Update_CooldownLabel((global::System.String)obj.CooldownLabel, phase);
                        this.Update_ExtendCaptureLabel((global::System.String)obj.ExtendCaptureLabel, phase);
                        this.Update_HourlyLimitLabel((global::System.String)obj.HourlyLimitLabel, phase);
                        this.Update_ReplayDurationHeader((global::System.String)obj.ReplayDurationHeader, phase);
                        this.Update_PresetSectionLabel((global::System.String)obj.PresetSectionLabel, phase);
                        this.Update_PresetList(obj.PresetList, phase);
                        this.Update_HasNoPresets((global::Microsoft.UI.Xaml.Visibility)obj.HasNoPresets, phase);
                        this.Update_NoPresetText((global::System.String)obj.NoPresetText, phase);
                        this.Update_AvCombinedDesc((global::System.String)obj.AvCombinedDesc, phase);
                        this.Update_AvCombinedTitle((global::System.String)obj.AvCombinedTitle, phase);
                        this.Update_PresetNamePlaceholder((global::System.String)obj.PresetNamePlaceholder, phase);
                        this.Update_SavePresetLabel((global::System.String)obj.SavePresetLabel, phase);
                        this.Update_CustomKeywordsLabel((global::System.String)obj.CustomKeywordsLabel, phase);
                        this.Update_ViewDetailLabel((global::System.String)obj.ViewDetailLabel, phase);
                        this.Update_Seconds15((global::System.String)obj.Seconds15, phase);
                        this.Update_Seconds30((global::System.String)obj.Seconds30, phase);
                        this.Update_Seconds60((global::System.String)obj.Seconds60, phase);
                        this.Update_HourlyUsedText((global::System.String)obj.HourlyUsedText, phase);
                        this.Update_HourlyLimitChipBackground5(obj.HourlyLimitChipBackground5, phase);
                        this.Update_HourlyLimitChipForeground5(obj.HourlyLimitChipForeground5, phase);
                        this.Update_HourlyLimitChipBackground10(obj.HourlyLimitChipBackground10, phase);
                        this.Update_HourlyLimitChipForeground10(obj.HourlyLimitChipForeground10, phase);
                        this.Update_HourlyLimitChipBackground20(obj.HourlyLimitChipBackground20, phase);
                        this.Update_HourlyLimitChipForeground20(obj.HourlyLimitChipForeground20, phase);
                        this.Update_HourlyLimitChipBackground30(obj.HourlyLimitChipBackground30, phase);
                        this.Update_HourlyLimitChipForeground30(obj.HourlyLimitChipForeground30, phase);
                        this.Update_HourlyLimitChipBackground50(obj.HourlyLimitChipBackground50, phase);
                        this.Update_HourlyLimitChipForeground50(obj.HourlyLimitChipForeground50, phase);
                        this.Update_ExtendOffText((global::System.String)obj.ExtendOffText, phase);
                        this.Update_ExtendChipBackground0(obj.ExtendChipBackground0, phase);
                        this.Update_ExtendChipForeground0(obj.ExtendChipForeground0, phase);
                        this.Update_ExtendChipBackground3(obj.ExtendChipBackground3, phase);
                        this.Update_ExtendChipForeground3(obj.ExtendChipForeground3, phase);
                        this.Update_ExtendChipBackground5(obj.ExtendChipBackground5, phase);
                        this.Update_ExtendChipForeground5(obj.ExtendChipForeground5, phase);
                        this.Update_ExtendChipBackground8(obj.ExtendChipBackground8, phase);
                        this.Update_ExtendChipForeground8(obj.ExtendChipForeground8, phase);
                        this.Update_ExtendChipBackground10(obj.ExtendChipBackground10, phase);
                        this.Update_ExtendChipForeground10(obj.ExtendChipForeground10, phase);
                        this.Update_CooldownChipBackground30(obj.CooldownChipBackground30, phase);
                        this.Update_CooldownChipForeground30(obj.CooldownChipForeground30, phase);
                        this.Update_CooldownChipBackground60(obj.CooldownChipBackground60, phase);
                        this.Update_CooldownChipForeground60(obj.CooldownChipForeground60, phase);
                        this.Update_CooldownChipBackground120(obj.CooldownChipBackground120, phase);
                        this.Update_CooldownChipForeground120(obj.CooldownChipForeground120, phase);
                        this.Update_CooldownChipBackground300(obj.CooldownChipBackground300, phase);
                        this.Update_CooldownChipForeground300(obj.CooldownChipForeground300, phase);
                        this.Update_VisualSensitivityValue((global::System.Double)obj.VisualSensitivityValue, phase);
                        this.Update_VisualSensLabel((global::System.String)obj.VisualSensLabel, phase);
                        this.Update_VisualSensitivityLabel((global::System.String)obj.VisualSensitivityLabel, phase);
                        this.Update_AudioSensitivityValue((global::System.Double)obj.AudioSensitivityValue, phase);
                        this.Update_AudioSensLabel((global::System.String)obj.AudioSensLabel, phase);
                        this.Update_AudioSensitivityLabel((global::System.String)obj.AudioSensitivityLabel, phase);
                        this.Update_AutoSaveLabel((global::System.String)obj.AutoSaveLabel, phase);
                        this.Update_OcrDetectionLabel((global::System.String)obj.OcrDetectionLabel, phase);
                        this.Update_AudioSpikeLabel((global::System.String)obj.AudioSpikeLabel, phase);
                        this.Update_VisualChangeLabel((global::System.String)obj.VisualChangeLabel, phase);
                        this.Update_EnableHighlightLabel((global::System.String)obj.EnableHighlightLabel, phase);
                        this.Update_HighlightTierBadgeVisibility((global::Microsoft.UI.Xaml.Visibility)obj.HighlightTierBadgeVisibility, phase);
                        this.Update_AudioSectionHeader((global::System.String)obj.AudioSectionHeader, phase);
                        this.Update_InputStatusScope((global::System.String)obj.InputStatusScope, phase);
                        this.Update_AudioDeviceHeader((global::System.String)obj.AudioDeviceHeader, phase);
                        this.Update_AudioLevelPercent((global::System.Int32)obj.AudioLevelPercent, phase);
                        this.Update_MuteToggleLabel((global::System.String)obj.MuteToggleLabel, phase);
                        this.Update_AdjustmentHeader((global::System.String)obj.AdjustmentHeader, phase);
                        this.Update_FourKCapabilityHintVisibility((global::Microsoft.UI.Xaml.Visibility)obj.FourKCapabilityHintVisibility, phase);
                        this.Update_AdjustmentTierBadgeVisibility((global::Microsoft.UI.Xaml.Visibility)obj.AdjustmentTierBadgeVisibility, phase);
                        this.Update_FourKDiscoveryDotVisibility((global::Microsoft.UI.Xaml.Visibility)obj.FourKDiscoveryDotVisibility, phase);
                        this.Update_FourKDiscoveryDotTooltip((global::System.String)obj.FourKDiscoveryDotTooltip, phase);
                        this.Update_AdjustmentUnlockedIconVisibility((global::Microsoft.UI.Xaml.Visibility)obj.AdjustmentUnlockedIconVisibility, phase);
                        this.Update_AdjustmentLockedIconVisibility((global::Microsoft.UI.Xaml.Visibility)obj.AdjustmentLockedIconVisibility, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_PictureAdjustmentsIconGeometry((global::Microsoft.UI.Xaml.Media.Geometry)obj.PictureAdjustmentsIconGeometry, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | (1 << 30))) != 0)
                    {
                        this.Update_CapturePictureScope((global::System.String)obj.CapturePictureScope, phase);
                        this.Update_CanEditCapturePicture((global::System.Boolean)obj.CanEditCapturePicture, phase);
                        this.Update_MirrorLabel((global::System.String)obj.MirrorLabel, phase);
                        this.Update_IsMirrorEnabled((global::System.Boolean)obj.IsMirrorEnabled, phase);
                        this.Update_FourKControlsVisibility((global::Microsoft.UI.Xaml.Visibility)obj.FourKControlsVisibility, phase);
                        this.Update_FilterTierBadgeVisibility((global::Microsoft.UI.Xaml.Visibility)obj.FilterTierBadgeVisibility, phase);
                        this.Update_AdjustmentProBadgeVisibility((global::Microsoft.UI.Xaml.Visibility)obj.AdjustmentProBadgeVisibility, phase);
                        this.Update_IsSingleViewMode((global::System.Boolean)obj.IsSingleViewMode, phase);
                        this.Update_SingleViewToolScope((global::System.String)obj.SingleViewToolScope, phase);
                        this.Update_LutSectionLabel((global::System.String)obj.LutSectionLabel, phase);
                        this.Update_UserDataVisibility((global::Microsoft.UI.Xaml.Visibility)obj.UserDataVisibility, phase);
                        this.Update_LutDisplayName((global::System.String)obj.LutDisplayName, phase);
                        this.Update_LutNeutralLabel((global::System.String)obj.LutNeutralLabel, phase);
                        this.Update_LutStrengthLabel((global::System.String)obj.LutStrengthLabel, phase);
                        this.Update_LutStatus((global::System.String)obj.LutStatus, phase);
                        this.Update_LutWorkflowTip((global::System.String)obj.LutWorkflowTip, phase);
                        this.Update_StudioPresetLibraryLabel((global::System.String)obj.StudioPresetLibraryLabel, phase);
                        this.Update_LutCancelLabel((global::System.String)obj.LutCancelLabel, phase);
                        this.Update_CanCancelLutDraft((global::System.Boolean)obj.CanCancelLutDraft, phase);
                        this.Update_LutApplyLabel((global::System.String)obj.LutApplyLabel, phase);
                        this.Update_CanApplyLutDraft((global::System.Boolean)obj.CanApplyLutDraft, phase);
                        this.Update_LutStrengthText((global::System.String)obj.LutStrengthText, phase);
                        this.Update_LutStrengthValue((global::System.Double)obj.LutStrengthValue, phase);
                        this.Update_LutStrengthBalancedLabel((global::System.String)obj.LutStrengthBalancedLabel, phase);
                        this.Update_LutStrengthSoftLabel((global::System.String)obj.LutStrengthSoftLabel, phase);
                        this.Update_LutStrengthBoldLabel((global::System.String)obj.LutStrengthBoldLabel, phase);
                        this.Update_LutRecommendedCards(obj.LutRecommendedCards, phase);
                        this.Update_LutFavoritesLabel((global::System.String)obj.LutFavoritesLabel, phase);
                        this.Update_LutBuiltinSectionLabel((global::System.String)obj.LutBuiltinSectionLabel, phase);
                        this.Update_LutInfoTitle((global::System.String)obj.LutInfoTitle, phase);
                        this.Update_LutInfoBody((global::System.String)obj.LutInfoBody, phase);
                        this.Update_LutInfoTip((global::System.String)obj.LutInfoTip, phase);
                        this.Update_LutInfoLimit((global::System.String)obj.LutInfoLimit, phase);
                        this.Update_LutCompareLabel((global::System.String)obj.LutCompareLabel, phase);
                        this.Update_IsLutEnabled((global::System.Boolean)obj.IsLutEnabled, phase);
                        this.Update_LutStudioTitle((global::System.String)obj.LutStudioTitle, phase);
                        this.Update_LutStudioSubtitle((global::System.String)obj.LutStudioSubtitle, phase);
                        this.Update_LutOutputScope((global::System.String)obj.LutOutputScope, phase);
                        this.Update_UserDataStatus((global::System.String)obj.UserDataStatus, phase);
                        this.Update_UserDataRetryLabel((global::System.String)obj.UserDataRetryLabel, phase);
                        this.Update_UserDataRetryEnabled((global::System.Boolean)obj.UserDataRetryEnabled, phase);
                        this.Update_UserDataImportLabel((global::System.String)obj.UserDataImportLabel, phase);
                        this.Update_UserDataImportEnabled((global::System.Boolean)obj.UserDataImportEnabled, phase);
                        this.Update_UserDataReviewLabel((global::System.String)obj.UserDataReviewLabel, phase);
                        this.Update_UserDataConflictVisibility((global::Microsoft.UI.Xaml.Visibility)obj.UserDataConflictVisibility, phase);
                        this.Update_ResetLabel((global::System.String)obj.ResetLabel, phase);
                        this.Update_ProAdjustmentLockedHint((global::System.String)obj.ProAdjustmentLockedHint, phase);
                        this.Update_SaturationValue((global::System.Int32)obj.SaturationValue, phase);
                        this.Update_BcsSliderOpacity((global::System.Double)obj.BcsSliderOpacity, phase);
                        this.Update_SaturationLabel((global::System.String)obj.SaturationLabel, phase);
                        this.Update_SaturationDisplayText((global::System.String)obj.SaturationDisplayText, phase);
                        this.Update_ContrastValue((global::System.Int32)obj.ContrastValue, phase);
                        this.Update_ContrastLabel((global::System.String)obj.ContrastLabel, phase);
                        this.Update_ContrastDisplayText((global::System.String)obj.ContrastDisplayText, phase);
                        this.Update_BrightnessValue((global::System.Int32)obj.BrightnessValue, phase);
                        this.Update_BrightnessLabel((global::System.String)obj.BrightnessLabel, phase);
                        this.Update_BrightnessDisplayText((global::System.String)obj.BrightnessDisplayText, phase);
                        this.Update_FilterChipLabel0((global::System.String)obj.FilterChipLabel0, phase);
                        this.Update_FilterChipBackground0(obj.FilterChipBackground0, phase);
                        this.Update_FilterChipForeground0(obj.FilterChipForeground0, phase);
                        this.Update_FilterChipLabel1((global::System.String)obj.FilterChipLabel1, phase);
                        this.Update_FilterChipBackground1(obj.FilterChipBackground1, phase);
                        this.Update_FilterChipForeground1(obj.FilterChipForeground1, phase);
                        this.Update_FilterChipLabel2((global::System.String)obj.FilterChipLabel2, phase);
                        this.Update_FilterChipBackground2(obj.FilterChipBackground2, phase);
                        this.Update_FilterChipForeground2(obj.FilterChipForeground2, phase);
                        this.Update_FilterChipLabel3((global::System.String)obj.FilterChipLabel3, phase);
                        this.Update_FilterChipBackground3(obj.FilterChipBackground3, phase);
                        this.Update_FilterChipForeground3(obj.FilterChipForeground3, phase);
                        this.Update_FilterChipLabel4((global::System.String)obj.FilterChipLabel4, phase);
                        this.Update_FilterChipBackground4(obj.FilterChipBackground4, phase);
                        this.Update_FilterChipForeground4(obj.FilterChipForeground4, phase);
                        this.Update_FilterChipLabel5((global::System.String)obj.FilterChipLabel5, phase);
                        this.Update_FilterChipBackground5(obj.FilterChipBackground5, phase);
                        this.Update_FilterChipForeground5(obj.FilterChipForeground5, phase);
                        this.Update_BasicCorrectionTitle((global::System.String)obj.BasicCorrectionTitle, phase);
                        this.Update_BasicCorrectionSubtitle((global::System.String)obj.BasicCorrectionSubtitle, phase);
                        this.Update_FourKControlsHint((global::System.String)obj.FourKControlsHint, phase);
                        this.Update_FourK30ButtonEnabled((global::System.Boolean)obj.FourK30ButtonEnabled, phase);
                        this.Update_FourK30TooltipText((global::System.String)obj.FourK30TooltipText, phase);
                        this.Update_FourK60ButtonEnabled((global::System.Boolean)obj.FourK60ButtonEnabled, phase);
                        this.Update_FourK60TooltipText((global::System.String)obj.FourK60TooltipText, phase);
                        this.Update_FourK1080ButtonEnabled((global::System.Boolean)obj.FourK1080ButtonEnabled, phase);
                        this.Update_FourKCapabilityDisplayText((global::System.String)obj.FourKCapabilityDisplayText, phase);
                        this.Update_BeautyScope((global::System.String)obj.BeautyScope, phase);
                        this.Update_BeautyTitle((global::System.String)obj.BeautyTitle, phase);
                        this.Update_BeautyStrengthLabel((global::System.String)obj.BeautyStrengthLabel, phase);
                        this.Update_BeautyLiftLabel((global::System.String)obj.BeautyLiftLabel, phase);
                        this.Update_BeautyWarmthLabel((global::System.String)obj.BeautyWarmthLabel, phase);
                        this.Update_BeautyContrastLabel((global::System.String)obj.BeautyContrastLabel, phase);
                        this.Update_BeautyRosinessLabel((global::System.String)obj.BeautyRosinessLabel, phase);
                        this.Update_BeautyTierBadgeVisibility((global::Microsoft.UI.Xaml.Visibility)obj.BeautyTierBadgeVisibility, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_BeautyIconGeometry((global::Microsoft.UI.Xaml.Media.Geometry)obj.BeautyIconGeometry, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | (1 << 30))) != 0)
                    {
                        this.Update_DirectorPictureToolsScope((global::System.String)obj.DirectorPictureToolsScope, phase);
                        this.Update_DirectorPictureToolsAction((global::System.String)obj.DirectorPictureToolsAction, phase);
                        this.Update_RecordingModeHeader((global::System.String)obj.RecordingModeHeader, phase);
                        this.Update_RecordingModeIndex((global::System.Int32)obj.RecordingModeIndex, phase);
                        this.Update_RecordingModeDesc((global::System.String)obj.RecordingModeDesc, phase);
                        this.Update_IsSilentReplayMode(obj.IsSilentReplayMode, phase);
                        this.Update_EncoderHeader((global::System.String)obj.EncoderHeader, phase);
                        this.Update_RecordingResolutionHeader((global::System.String)obj.RecordingResolutionHeader, phase);
                        this.Update_RecordingResolutionDesc((global::System.String)obj.RecordingResolutionDesc, phase);
                        this.Update_BitrateHeader((global::System.String)obj.BitrateHeader, phase);
                        this.Update_FilenamePrefixHeader((global::System.String)obj.FilenamePrefixHeader, phase);
                        this.Update_FilenameFormatDesc((global::System.String)obj.FilenameFormatDesc, phase);
                        this.Update_EstimatedBitrateLabel((global::System.String)obj.EstimatedBitrateLabel, phase);
                        this.Update_QualityLow((global::System.String)obj.QualityLow, phase);
                        this.Update_QualityMid((global::System.String)obj.QualityMid, phase);
                        this.Update_QualityHigh((global::System.String)obj.QualityHigh, phase);
                        this.Update_RecordingResolutionNative((global::System.String)obj.RecordingResolutionNative, phase);
                        this.Update_RecordingResolution1080P((global::System.String)obj.RecordingResolution1080P, phase);
                        this.Update_RecordingResolution720P((global::System.String)obj.RecordingResolution720P, phase);
                        this.Update_ReplayBufferDesc((global::System.String)obj.ReplayBufferDesc, phase);
                        this.Update_SaveReplayLabel((global::System.String)obj.SaveReplayLabel, phase);
                        this.Update_EnableReplayBuffer(obj.EnableReplayBuffer, phase);
                        this.Update_ReplayTierBadgeVisibility((global::Microsoft.UI.Xaml.Visibility)obj.ReplayTierBadgeVisibility, phase);
                        this.Update_FullRecordingLabel((global::System.String)obj.FullRecordingLabel, phase);
                        this.Update_SilentReplayLabel((global::System.String)obj.SilentReplayLabel, phase);
                        this.Update_CaptureSettingsHeader((global::System.String)obj.CaptureSettingsHeader, phase);
                        this.Update_ResolutionHeader((global::System.String)obj.ResolutionHeader, phase);
                        this.Update_FramerateHeader((global::System.String)obj.FramerateHeader, phase);
                        this.Update_ScaleHeader((global::System.String)obj.ScaleHeader, phase);
                        this.Update_ScaleFit((global::System.String)obj.ScaleFit, phase);
                        this.Update_ScaleFill((global::System.String)obj.ScaleFill, phase);
                        this.Update_ScaleStretch((global::System.String)obj.ScaleStretch, phase);
                        this.Update_HighlightStatusText((global::System.String)obj.HighlightStatusText, phase);
                        this.Update_HighlightStatusColor(obj.HighlightStatusColor, phase);
                        this.Update_HasHighlightStatus((global::Microsoft.UI.Xaml.Visibility)obj.HasHighlightStatus, phase);
                        this.Update_ReplayStatusBadge((global::System.String)obj.ReplayStatusBadge, phase);
                        this.Update_HasReplayStatus((global::Microsoft.UI.Xaml.Visibility)obj.HasReplayStatus, phase);
                        this.Update_RecordingStatusText((global::System.String)obj.RecordingStatusText, phase);
                        this.Update_SysHealthAdvice((global::System.String)obj.SysHealthAdvice, phase);
                        this.Update_SysIsWarning(obj.SysIsWarning, phase);
                        this.Update_TemperatureSidebarLabel((global::System.String)obj.TemperatureSidebarLabel, phase);
                        this.Update_SysThermalDisplay((global::System.String)obj.SysThermalDisplay, phase);
                        this.Update_MemorySidebarLabel((global::System.String)obj.MemorySidebarLabel, phase);
                        this.Update_SysMemoryDisplay((global::System.String)obj.SysMemoryDisplay, phase);
                        this.Update_CpuSidebarLabel((global::System.String)obj.CpuSidebarLabel, phase);
                        this.Update_SysCpuDisplay((global::System.String)obj.SysCpuDisplay, phase);
                        this.Update_ChipSidebarLabel((global::System.String)obj.ChipSidebarLabel, phase);
                        this.Update_SysChipName((global::System.String)obj.SysChipName, phase);
                        this.Update_ShortcutsLabel((global::System.String)obj.ShortcutsLabel, phase);
                        this.Update_DeviceLabel((global::System.String)obj.DeviceLabel, phase);
                        this.Update_CurrentSourceDeviceText((global::System.String)obj.CurrentSourceDeviceText, phase);
                        this.Update_ResolutionLabel((global::System.String)obj.ResolutionLabel, phase);
                        this.Update_FramerateLabel((global::System.String)obj.FramerateLabel, phase);
                        this.Update_FpsColor(obj.FpsColor, phase);
                        this.Update_FpsText((global::System.String)obj.FpsText, phase);
                        this.Update_LatencyLabel((global::System.String)obj.LatencyLabel, phase);
                        this.Update_LatencyVisibility((global::Microsoft.UI.Xaml.Visibility)obj.LatencyVisibility, phase);
                        this.Update_LatencyColor(obj.LatencyColor, phase);
                        this.Update_LatencyText((global::System.String)obj.LatencyText, phase);
                        this.Update_AudioDeviceLabel((global::System.String)obj.AudioDeviceLabel, phase);
                        this.Update_AudioStatusText((global::System.String)obj.AudioStatusText, phase);
                        this.Update_ModeSidebarLabel((global::System.String)obj.ModeSidebarLabel, phase);
                        this.Update_ModeStatusText((global::System.String)obj.ModeStatusText, phase);
                        this.Update_ModeStatusColor(obj.ModeStatusColor, phase);
                        this.Update_HealthLabel((global::System.String)obj.HealthLabel, phase);
                        this.Update_HealthGradeText((global::System.String)obj.HealthGradeText, phase);
                        this.Update_HealthGradeColor(obj.HealthGradeColor, phase);
                        this.Update_ActualResolutionText((global::System.String)obj.ActualResolutionText, phase);
                        this.Update_ActualResolutionColor(obj.ActualResolutionColor, phase);
                        this.Update_ResolutionMismatchText((global::System.String)obj.ResolutionMismatchText, phase);
                        this.Update_ResolutionMismatchVisibility((global::Microsoft.UI.Xaml.Visibility)obj.ResolutionMismatchVisibility, phase);
                        this.Update_FourKVerificationText((global::System.String)obj.FourKVerificationText, phase);
                        this.Update_FourKVerificationVisibility((global::Microsoft.UI.Xaml.Visibility)obj.FourKVerificationVisibility, phase);
                        this.Update_SignalDotColor((global::Microsoft.UI.Xaml.Media.Brush)obj.SignalDotColor, phase);
                        this.Update_CodecIndex(obj.CodecIndex, phase);
                        this.Update_HwEncoderStatusDisplay(obj.HwEncoderStatusDisplay, phase);
                        this.Update_ContainerIndex(obj.ContainerIndex, phase);
                        this.Update_MaxFpsIndex(obj.MaxFpsIndex, phase);
                        this.Update_RateControlIndex(obj.RateControlIndex, phase);
                        this.Update_BitrateIndex(obj.BitrateIndex, phase);
                        this.Update_AudioBitrateIndex(obj.AudioBitrateIndex, phase);
                    }
                }
            }
            private void Update_SingleViewVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | (1 << 30))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj3, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj5, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj7, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj8, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj9, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj228, obj);
                }
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj4, obj);
                }
            }
            private void Update_MonitoringToolsText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | (1 << 30))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj3, (object)obj, null);
                }
            }
            private void Update_DirectorVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | (1 << 30))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj6, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj121, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj134, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj264, obj);
                }
            }
            private void Update_DeviceSystemHeader(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | (1 << 30))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj11, (global::System.String)obj, null);
                }
            }
            private void Update_OutputDirHeader(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | (1 << 30))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj15, (global::System.String)obj, null);
                }
            }
            private void Update_OutputRootDisplay(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | (1 << 30))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj16, (global::System.String)obj, null);
                }
            }
            private void Update_MediaDateFoldersLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | (1 << 30))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(this.obj17, (global::System.String)obj, null);
                }
            }
        }
    }
}

#pragma warning restore 1591

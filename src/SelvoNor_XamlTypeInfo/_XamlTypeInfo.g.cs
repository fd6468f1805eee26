#pragma warning disable 1591

namespace SelvoNor.SelvoNor_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
        // SidebarPanel.ResolutionText
        private object get_281_SidebarPanel_ResolutionText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ResolutionText;
        }
        // SidebarPanel.CurrentSourceDeviceText
        private object get_282_SidebarPanel_CurrentSourceDeviceText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CurrentSourceDeviceText;
        }
        // SidebarPanel.StreamResolutionDiagnosticText
        private object get_283_SidebarPanel_StreamResolutionDiagnosticText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).StreamResolutionDiagnosticText;
        }
        // SidebarPanel.FourKVerificationVisibility
        private object get_284_SidebarPanel_FourKVerificationVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKVerificationVisibility;
        }
        // SidebarPanel.FourKVerificationText
        private object get_285_SidebarPanel_FourKVerificationText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKVerificationText;
        }
        // SidebarPanel.StreamFormatDiagnosticText
        private object get_286_SidebarPanel_StreamFormatDiagnosticText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).StreamFormatDiagnosticText;
        }
        // SidebarPanel.ActualResolutionText
        private object get_287_SidebarPanel_ActualResolutionText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ActualResolutionText;
        }
        // SidebarPanel.ActualResolutionColor
        private object get_288_SidebarPanel_ActualResolutionColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ActualResolutionColor;
        }
        // SidebarPanel.MaxCapabilityLabel
        private object get_289_SidebarPanel_MaxCapabilityLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).MaxCapabilityLabel;
        }
        // SidebarPanel.MaxCapabilityVisibility
        private object get_290_SidebarPanel_MaxCapabilityVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).MaxCapabilityVisibility;
        }
        // SidebarPanel.ResolutionMismatchVisibility
        private object get_291_SidebarPanel_ResolutionMismatchVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ResolutionMismatchVisibility;
        }
        // SidebarPanel.ResolutionMismatchText
        private object get_292_SidebarPanel_ResolutionMismatchText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ResolutionMismatchText;
        }
        // SidebarPanel.FpsText
        private object get_293_SidebarPanel_FpsText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FpsText;
        }
        // SidebarPanel.FpsColor
        private object get_294_SidebarPanel_FpsColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FpsColor;
        }
        // SidebarPanel.LatencyText
        private object get_295_SidebarPanel_LatencyText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LatencyText;
        }
        // SidebarPanel.LatencyVisibility
        private object get_296_SidebarPanel_LatencyVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LatencyVisibility;
        }
        // SidebarPanel.FourKControlsHint
        private object get_297_SidebarPanel_FourKControlsHint(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKControlsHint;
        }
        // SidebarPanel.FourKControlsVisibility
        private object get_298_SidebarPanel_FourKControlsVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKControlsVisibility;
        }
        // SidebarPanel.FourKCapabilityDisplayText
        private object get_299_SidebarPanel_FourKCapabilityDisplayText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKCapabilityDisplayText;
        }
        // SidebarPanel.FourK30ButtonEnabled
        private object get_300_SidebarPanel_FourK30ButtonEnabled(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourK30ButtonEnabled;
        }
        // SidebarPanel.FourK60ButtonEnabled
        private object get_301_SidebarPanel_FourK60ButtonEnabled(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourK60ButtonEnabled;
        }
        // SidebarPanel.FourK1080ButtonEnabled
        private object get_302_SidebarPanel_FourK1080ButtonEnabled(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourK1080ButtonEnabled;
        }
        // SidebarPanel.FourK30TooltipText
        private object get_303_SidebarPanel_FourK30TooltipText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourK30TooltipText;
        }
        // SidebarPanel.FourK60TooltipText
        private object get_304_SidebarPanel_FourK60TooltipText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourK60TooltipText;
        }
        // SidebarPanel.FourKCapabilityHintVisibility
        private object get_305_SidebarPanel_FourKCapabilityHintVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKCapabilityHintVisibility;
        }
        // SidebarPanel.FourKDiscoveryDotVisibility
        private object get_306_SidebarPanel_FourKDiscoveryDotVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKDiscoveryDotVisibility;
        }
        // SidebarPanel.FourKDiscoveryDotTooltip
        private object get_307_SidebarPanel_FourKDiscoveryDotTooltip(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKDiscoveryDotTooltip;
        }
        // SidebarPanel.LatencyColor
        private object get_308_SidebarPanel_LatencyColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LatencyColor;
        }
        // SidebarPanel.ColorSpaceText
        private object get_309_SidebarPanel_ColorSpaceText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ColorSpaceText;
        }
        // SidebarPanel.MirrorText
        private object get_310_SidebarPanel_MirrorText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).MirrorText;
        }
        // SidebarPanel.ModeStatusText
        private object get_311_SidebarPanel_ModeStatusText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ModeStatusText;
        }
        // SidebarPanel.ModeStatusColor
        private object get_312_SidebarPanel_ModeStatusColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ModeStatusColor;
        }
        // SidebarPanel.HealthGradeText
        private object get_313_SidebarPanel_HealthGradeText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HealthGradeText;
        }
        // SidebarPanel.SysHealthDisplay
        private object get_314_SidebarPanel_SysHealthDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysHealthDisplay;
        }
        // SidebarPanel.SysChipName
        private object get_315_SidebarPanel_SysChipName(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysChipName;
        }
        // SidebarPanel.SysCpuDisplay
        private object get_316_SidebarPanel_SysCpuDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysCpuDisplay;
        }
        // SidebarPanel.SysMemoryDisplay
        private object get_317_SidebarPanel_SysMemoryDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysMemoryDisplay;
        }
        // SidebarPanel.SysThermalDisplay
        private object get_318_SidebarPanel_SysThermalDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysThermalDisplay;
        }
        // SidebarPanel.SysHealthAdvice
        private object get_319_SidebarPanel_SysHealthAdvice(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysHealthAdvice;
        }
        // SidebarPanel.SysIsWarning
        private object get_320_SidebarPanel_SysIsWarning(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysIsWarning;
        }
        // SidebarPanel.HealthGradeColor
        private object get_321_SidebarPanel_HealthGradeColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HealthGradeColor;
        }
        // SidebarPanel.RecordingStatusText
        private object get_322_SidebarPanel_RecordingStatusText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).RecordingStatusText;
        }
        // SidebarPanel.HighlightStatusText
        private object get_323_SidebarPanel_HighlightStatusText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightStatusText;
        }
        // SidebarPanel.HighlightStatusColor
        private object get_324_SidebarPanel_HighlightStatusColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightStatusColor;
        }
        // SidebarPanel.HasHighlightStatus
        private object get_325_SidebarPanel_HasHighlightStatus(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HasHighlightStatus;
        }
        // SidebarPanel.HighlightButtonIcon
        private object get_326_SidebarPanel_HighlightButtonIcon(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightButtonIcon;
        }
        // SidebarPanel.HighlightButtonBackground
        private object get_327_SidebarPanel_HighlightButtonBackground(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightButtonBackground;
        }
        // SidebarPanel.HighlightHeaderIcon
        private object get_328_SidebarPanel_HighlightHeaderIcon(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightHeaderIcon;
        }
        // SidebarPanel.HighlightHeaderColor
        private object get_329_SidebarPanel_HighlightHeaderColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightHeaderColor;
        }
        // SidebarPanel.ReplayStatusBadge
        private object get_330_SidebarPanel_ReplayStatusBadge(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ReplayStatusBadge;
        }
        // SidebarPanel.HasReplayStatus
        private object get_331_SidebarPanel_HasReplayStatus(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HasReplayStatus;
        }
        // SidebarPanel.RecordIcon
        private object get_332_SidebarPanel_RecordIcon(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).RecordIcon;
        }
        // SidebarPanel.PauseIcon
        private object get_333_SidebarPanel_PauseIcon(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).PauseIcon;
        }
        // SidebarPanel.RecordButtonBackground
        private object get_334_SidebarPanel_RecordButtonBackground(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).RecordButtonBackground;
        }
        // SidebarPanel.IsRecordEnabled
        private object get_335_SidebarPanel_IsRecordEnabled(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).IsRecordEnabled;
        }
        // SidebarPanel.IsScreenshotEnabled
        private object get_336_SidebarPanel_IsScreenshotEnabled(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).IsScreenshotEnabled;
        }
        // SidebarPanel.AudioLevelPercent
        private object get_337_SidebarPanel_AudioLevelPercent(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AudioLevelPercent;
        }
        // SidebarPanel.FilterValuesText
        private object get_338_SidebarPanel_FilterValuesText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterValuesText;
        }
        // SidebarPanel.SystemTimeText
        private object get_339_SidebarPanel_SystemTimeText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SystemTimeText;
        }
        // SidebarPanel.HasGameStats
        private object get_340_SidebarPanel_HasGameStats(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HasGameStats;
        }
        // SidebarPanel.HasSessionTime
        private object get_341_SidebarPanel_HasSessionTime(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HasSessionTime;
        }
        // SidebarPanel.CumulativeTimeText
        private object get_342_SidebarPanel_CumulativeTimeText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CumulativeTimeText;
        }
        // SidebarPanel.RecordingModeIndex
        private object get_343_SidebarPanel_RecordingModeIndex(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).RecordingModeIndex;
        }
        // SidebarPanel.RecordingModeIndex
        private void set_343_SidebarPanel_RecordingModeIndex(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).RecordingModeIndex = (int)Value;
        }
        // SidebarPanel.IsSilentReplayMode
        private object get_344_SidebarPanel_IsSilentReplayMode(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).IsSilentReplayMode;
        }
        // SidebarPanel.OutputRootDisplay
        private object get_345_SidebarPanel_OutputRootDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).OutputRootDisplay;
        }
        // SidebarPanel.OutputDirDisplay
        private object get_346_SidebarPanel_OutputDirDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).OutputDirDisplay;
        }
        // SidebarPanel.ScreenshotDirDisplay
        private object get_347_SidebarPanel_ScreenshotDirDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ScreenshotDirDisplay;
        }
        // SidebarPanel.BrightnessValue
        private object get_348_SidebarPanel_BrightnessValue(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).BrightnessValue;
        }
        // SidebarPanel.BrightnessValue
        private void set_348_SidebarPanel_BrightnessValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).BrightnessValue = (double)Value;
        }
        // SidebarPanel.ContrastValue
        private object get_349_SidebarPanel_ContrastValue(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ContrastValue;
        }
        // SidebarPanel.ContrastValue
        private void set_349_SidebarPanel_ContrastValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).ContrastValue = (double)Value;
        }
        // SidebarPanel.SaturationValue
        private object get_350_SidebarPanel_SaturationValue(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SaturationValue;
        }
        // SidebarPanel.SaturationValue
        private void set_350_SidebarPanel_SaturationValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).SaturationValue = (double)Value;
        }
        // SidebarPanel.BrightnessDisplayText
        private object get_351_SidebarPanel_BrightnessDisplayText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).BrightnessDisplayText;
        }
        // SidebarPanel.ContrastDisplayText
        private object get_352_SidebarPanel_ContrastDisplayText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ContrastDisplayText;
        }
        // SidebarPanel.SaturationDisplayText
        private object get_353_SidebarPanel_SaturationDisplayText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SaturationDisplayText;
        }
        // SidebarPanel.LutSectionLabel
        private object get_354_SidebarPanel_LutSectionLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutSectionLabel;
        }
        // SidebarPanel.LutStudioTitle
        private object get_355_SidebarPanel_LutStudioTitle(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStudioTitle;
        }
        // SidebarPanel.LutStudioSubtitle
        private object get_356_SidebarPanel_LutStudioSubtitle(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStudioSubtitle;
        }
        // SidebarPanel.LutInfoTitle
        private object get_357_SidebarPanel_LutInfoTitle(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoTitle;
        }
        // SidebarPanel.LutInfoBody
        private object get_358_SidebarPanel_LutInfoBody(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoBody;
        }
        // SidebarPanel.LutInfoTip
        private object get_359_SidebarPanel_LutInfoTip(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoTip;
        }
        // SidebarPanel.LutInfoLimit
        private object get_360_SidebarPanel_LutInfoLimit(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoLimit;
        }
        // SidebarPanel.LutOutputScope
        private object get_361_SidebarPanel_LutOutputScope(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutOutputScope;
        }
        // SidebarPanel.LutWorkflowTip
        private object get_362_SidebarPanel_LutWorkflowTip(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutWorkflowTip;
        }
        // SidebarPanel.StudioPresetLibraryLabel
        private object get_363_SidebarPanel_StudioPresetLibraryLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).StudioPresetLibraryLabel;
        }
        // SidebarPanel.LutCategoryAll
        private object get_364_SidebarPanel_LutCategoryAll(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryAll;
        }
        // SidebarPanel.LutCategoryGame
        private object get_365_SidebarPanel_LutCategoryGame(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryGame;
        }
        // SidebarPanel.LutCategoryLive
        private object get_366_SidebarPanel_LutCategoryLive(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryLive;
        }
        // SidebarPanel.LutCategoryEcommerce
        private object get_367_SidebarPanel_LutCategoryEcommerce(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryEcommerce;
        }
        // SidebarPanel.LutCategoryCreative
        private object get_368_SidebarPanel_LutCategoryCreative(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryCreative;
        }
        // SidebarPanel.LutFavoritesLabel
        private object get_369_SidebarPanel_LutFavoritesLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutFavoritesLabel;
        }
        // SidebarPanel.LutGameCards
        private object get_370_SidebarPanel_LutGameCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutGameCards;
        }
        // SidebarPanel.LutLiveCards
        private object get_371_SidebarPanel_LutLiveCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutLiveCards;
        }
        // SidebarPanel.LutEcommerceCards
        private object get_372_SidebarPanel_LutEcommerceCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutEcommerceCards;
        }
        // SidebarPanel.LutCreativeCards
        private object get_373_SidebarPanel_LutCreativeCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCreativeCards;
        }
        // SidebarPanel.LutAllCards
        private object get_374_SidebarPanel_LutAllCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutAllCards;
        }
        // SidebarPanel.LutFavoriteCards
        private object get_375_SidebarPanel_LutFavoriteCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutFavoriteCards;
        }
        // SidebarPanel.LutRecommendedCards
        private object get_376_SidebarPanel_LutRecommendedCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutRecommendedCards;
        }
        // SidebarPanel.LutBuiltinSectionLabel
        private object get_377_SidebarPanel_LutBuiltinSectionLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutBuiltinSectionLabel;
        }
        // SidebarPanel.LutGameClearLabel
        private object get_378_SidebarPanel_LutGameClearLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutGameClearLabel;
        }
        // SidebarPanel.LutLowLightLabel
        private object get_379_SidebarPanel_LutLowLightLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutLowLightLabel;
        }
        // SidebarPanel.LutLiveClearLabel
        private object get_380_SidebarPanel_LutLiveClearLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutLiveClearLabel;
        }
        // SidebarPanel.LutImportLabel
        private object get_381_SidebarPanel_LutImportLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutImportLabel;
        }
        // SidebarPanel.LutNeutralLabel
        private object get_382_SidebarPanel_LutNeutralLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutNeutralLabel;
        }
        // SidebarPanel.LutCompareLabel
        private object get_383_SidebarPanel_LutCompareLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCompareLabel;
        }
        // SidebarPanel.LutApplyLabel
        private object get_384_SidebarPanel_LutApplyLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutApplyLabel;
        }
        // SidebarPanel.LutCancelLabel
        private object get_385_SidebarPanel_LutCancelLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCancelLabel;
        }
        // SidebarPanel.LutStrengthLabel
        private object get_386_SidebarPanel_LutStrengthLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthLabel;
        }
        // SidebarPanel.LutStrengthSoftLabel
        private object get_387_SidebarPanel_LutStrengthSoftLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthSoftLabel;
        }
        // SidebarPanel.LutStrengthBalancedLabel
        private object get_388_SidebarPanel_LutStrengthBalancedLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthBalancedLabel;
        }
        // SidebarPanel.LutStrengthBoldLabel
        private object get_389_SidebarPanel_LutStrengthBoldLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthBoldLabel;
        }
        // SidebarPanel.LutDisplayName
        private object get_390_SidebarPanel_LutDisplayName(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutDisplayName;
        }
        // SidebarPanel.LutStatus
        private object get_391_SidebarPanel_LutStatus(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStatus;
        }
        // SidebarPanel.LutStrengthText
        private object get_392_SidebarPanel_LutStrengthText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthText;
        }
        // SidebarPanel.LutStrengthValue
        private object get_393_SidebarPanel_LutStrengthValue(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthValue;
        }
        // SidebarPanel.LutStrengthValue
        private void set_393_SidebarPanel_LutStrengthValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthValue = (double)Value;
        }
        // SidebarPanel.IsLutEnabled
        private object get_394_SidebarPanel_IsLutEnabled(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).IsLutEnabled;
        }
        // SidebarPanel.IsLutEnabled
        private void set_394_SidebarPanel_IsLutEnabled(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).IsLutEnabled = (bool)Value;
        }
        // SidebarPanel.CanApplyLutDraft
        private object get_395_SidebarPanel_CanApplyLutDraft(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CanApplyLutDraft;
        }
        // SidebarPanel.CanCancelLutDraft
        private object get_396_SidebarPanel_CanCancelLutDraft(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CanCancelLutDraft;
        }
        // SidebarPanel.CanEditLut
        private object get_397_SidebarPanel_CanEditLut(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CanEditLut;
        }
        // SidebarPanel.FilterChipLabel0
        private object get_398_SidebarPanel_FilterChipLabel0(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel0;
        }
        // SidebarPanel.FilterChipLabel1
        private object get_399_SidebarPanel_FilterChipLabel1(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel1;
        }
        // SidebarPanel.FilterChipLabel2
        private object get_400_SidebarPanel_FilterChipLabel2(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel2;
        }
        // SidebarPanel.FilterChipLabel3
        private object get_401_SidebarPanel_FilterChipLabel3(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel3;
        }
        // SidebarPanel.FilterChipLabel4
        private object get_402_SidebarPanel_FilterChipLabel4(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel4;
        }
        // SidebarPanel.FilterChipLabel5
        private object get_403_SidebarPanel_FilterChipLabel5(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel5;
        }
        // SidebarPanel.FilterChipBackground0
        private object get_404_SidebarPanel_FilterChipBackground0(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground0;
        }
        // SidebarPanel.FilterChipBackground1
        private object get_405_SidebarPanel_FilterChipBackground1(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground1;
        }
        // SidebarPanel.FilterChipBackground2
        private object get_406_SidebarPanel_FilterChipBackground2(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground2;
        }
        // SidebarPanel.FilterChipBackground3
        private object get_407_SidebarPanel_FilterChipBackground3(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground3;
        }
        // SidebarPanel.FilterChipBackground4
        private object get_408_SidebarPanel_FilterChipBackground4(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground4;
        }
        // SidebarPanel.FilterChipBackground5
        private object get_409_SidebarPanel_FilterChipBackground5(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground5;
        }
        // SidebarPanel.FilterChipForeground0
        private object get_410_SidebarPanel_FilterChipForeground0(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground0;
        }
        // SidebarPanel.FilterChipForeground1
        private object get_411_SidebarPanel_FilterChipForeground1(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground1;
        }
        // SidebarPanel.FilterChipForeground2
        private object get_412_SidebarPanel_FilterChipForeground2(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground2;
        }
        // SidebarPanel.FilterChipForeground3
        private object get_413_SidebarPanel_FilterChipForeground3(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground3;
        }
        // SidebarPanel.FilterChipForeground4
        private object get_414_SidebarPanel_FilterChipForeground4(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground4;
        }
        // SidebarPanel.FilterChipForeground5
        private object get_415_SidebarPanel_FilterChipForeground5(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground5;
        }
        // SidebarPanel.AudioSensitivityValue
        private object get_416_SidebarPanel_AudioSensitivityValue(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AudioSensitivityValue;
        }
        // SidebarPanel.AudioSensitivityValue
        private void set_416_SidebarPanel_AudioSensitivityValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).AudioSensitivityValue = (double)Value;
        }
        // SidebarPanel.VisualSensitivityValue
        private object get_417_SidebarPanel_VisualSensitivityValue(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).VisualSensitivityValue;
        }
        // SidebarPanel.VisualSensitivityValue
        private void set_417_SidebarPanel_VisualSensitivityValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).VisualSensitivityValue = (double)Value;
        }
        // SidebarPanel.AudioSensitivityLabel
        private object get_418_SidebarPanel_AudioSensitivityLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AudioSensitivityLabel;
        }
        // SidebarPanel.VisualSensitivityLabel
        private object get_419_SidebarPanel_VisualSensitivityLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).VisualSensitivityLabel;
        }
        // SidebarPanel.CooldownChipBackground30
        private object get_420_SidebarPanel_CooldownChipBackground30(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipBackground30;
        }
        // SidebarPanel.CooldownChipBackground60
        private object get_421_SidebarPanel_CooldownChipBackground60(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipBackground60;
        }
        // SidebarPanel.CooldownChipBackground120
        private object get_422_SidebarPanel_CooldownChipBackground120(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipBackground120;
        }
        // SidebarPanel.CooldownChipBackground300
        private object get_423_SidebarPanel_CooldownChipBackground300(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipBackground300;
        }
        // SidebarPanel.CooldownChipForeground30
        private object get_424_SidebarPanel_CooldownChipForeground30(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipForeground30;
        }
        // SidebarPanel.CooldownChipForeground60
        private object get_425_SidebarPanel_CooldownChipForeground60(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipForeground60;
        }
        // SidebarPanel.CooldownChipForeground120
        private object get_426_SidebarPanel_CooldownChipForeground120(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipForeground120;
        }
        // SidebarPanel.CooldownChipForeground300
        private object get_427_SidebarPanel_CooldownChipForeground300(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipForeground300;
        }
        // SidebarPanel.ExtendChipBackground0
        private object get_428_SidebarPanel_ExtendChipBackground0(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipBackground0;
        }
        // SidebarPanel.ExtendChipBackground3
        private object get_429_SidebarPanel_ExtendChipBackground3(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipBackground3;
        }
        // SidebarPanel.ExtendChipBackground5
        private object get_430_SidebarPanel_ExtendChipBackground5(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipBackground5;
        }
        // SidebarPanel.ExtendChipBackground8
        private object get_431_SidebarPanel_ExtendChipBackground8(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipBackground8;
        }
        // SidebarPanel.ExtendChipBackground10
        private object get_432_SidebarPanel_ExtendChipBackground10(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipBackground10;
        }
        // SidebarPanel.ExtendChipForeground0
        private object get_433_SidebarPanel_ExtendChipForeground0(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipForeground0;
        }
        // SidebarPanel.ExtendChipForeground3
        private object get_434_SidebarPanel_ExtendChipForeground3(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipForeground3;
        }
        // SidebarPanel.ExtendChipForeground5
        private object get_435_SidebarPanel_ExtendChipForeground5(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipForeground5;
        }
        // SidebarPanel.ExtendChipForeground8
        private object get_436_SidebarPanel_ExtendChipForeground8(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipForeground8;
        }
        // SidebarPanel.ExtendChipForeground10
        private object get_437_SidebarPanel_ExtendChipForeground10(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipForeground10;
        }
        // SidebarPanel.HourlyLimitChipBackground5
        private object get_438_SidebarPanel_HourlyLimitChipBackground5(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipBackground5;
        }
        // SidebarPanel.HourlyLimitChipBackground10
        private object get_439_SidebarPanel_HourlyLimitChipBackground10(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipBackground10;
        }
        // SidebarPanel.HourlyLimitChipBackground20
        private object get_440_SidebarPanel_HourlyLimitChipBackground20(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipBackground20;
        }
        // SidebarPanel.HourlyLimitChipBackground30
        private object get_441_SidebarPanel_HourlyLimitChipBackground30(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipBackground30;
        }
        // SidebarPanel.HourlyLimitChipBackground50
        private object get_442_SidebarPanel_HourlyLimitChipBackground50(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipBackground50;
        }
        // SidebarPanel.HourlyLimitChipForeground5
        private object get_443_SidebarPanel_HourlyLimitChipForeground5(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipForeground5;
        }
    }
}
#pragma warning restore 1591

/*
 * Gives untyped access to properties of SelvoNor.Controls.SidebarPanel: every method takes the
 * target as a plain object and casts it to SidebarPanel. A getter then returns the named property
 * boxed as object, and a setter unboxes the incoming value and assigns it. The methods share no
 * state and can be called in any order, and each getter reads its property live on every call, so
 * whatever the property getter does runs again each time. Getters are numbered consecutively from
 * 275 to 440, and a setter reuses its getter's number. Only RecordingModeIndex (int) and
 * BrightnessValue, ContrastValue and SaturationValue (double) can be written here; every other
 * property is read-only through these methods.
 */
namespace SelvoNor.SelvoNor_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        /// <summary>
        /// Shared precondition for every getter here: instance must be a SidebarPanel or a type
        /// derived from it, otherwise the cast throws InvalidCastException. A null instance passes
        /// the cast and then throws NullReferenceException at the property read. The result is
        /// typed object, so a value-type property comes back in a new box on each call, while a
        /// reference-type property comes back as whatever reference the property getter returns.
        /// </summary>
        private object get_275_SidebarPanel_AvCombinedDesc(object instance)
        {
            // The global:: prefix makes name lookup start at the root namespace. Without it, a
            // type or namespace named Controls or SelvoNor inside SelvoNor.SelvoNor_XamlTypeInfo
            // could be found first and the cast would name the wrong type.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AvCombinedDesc;
        }
        private object get_276_SidebarPanel_BetaLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).BetaLabel;
        }
        private object get_277_SidebarPanel_PresetSectionLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).PresetSectionLabel;
        }
        private object get_278_SidebarPanel_PresetNamePlaceholder(object instance)
        {
            // Nothing here substitutes a default when PresetNamePlaceholder is null or empty; the
            // caller receives exactly what the property returns, including null.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).PresetNamePlaceholder;
        }
        private object get_279_SidebarPanel_SavePresetLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SavePresetLabel;
        }
        private object get_280_SidebarPanel_NoPresetText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).NoPresetText;
        }
        private object get_281_SidebarPanel_PresetList(object instance)
        {
            // This method makes no copy of PresetList. Whether the returned object is shared with
            // the panel depends only on what the PresetList getter returns, so a caller that
            // mutates the result should not assume it is working on a private copy.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).PresetList;
        }
        private object get_282_SidebarPanel_HasNoPresets(object instance)
        {
            // When HasNoPresets is a value type, each call returns a new box. Comparing two
            // results with == on object therefore compares references and reports false even for
            // equal values; compare them with Equals or after unboxing to the property's own type.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HasNoPresets;
        }
        private object get_283_SidebarPanel_SessionTimeLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SessionTimeLabel;
        }
        private object get_284_SidebarPanel_CumulativeTimeLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CumulativeTimeLabel;
        }
        private object get_285_SidebarPanel_ResetCumulativeTooltip(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ResetCumulativeTooltip;
        }
        private object get_286_SidebarPanel_SystemSidebarLabel(object instance)
        {
            // The accessors from here through get_290 follow the same cast-then-read pattern, one
            // per property. A new readable property gets its own getter with the next unused
            // number rather than sharing one.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SystemSidebarLabel;
        }
        private object get_287_SidebarPanel_ChipSidebarLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ChipSidebarLabel;
        }
        private object get_288_SidebarPanel_CpuSidebarLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CpuSidebarLabel;
        }
        private object get_289_SidebarPanel_MemorySidebarLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).MemorySidebarLabel;
        }
        private object get_290_SidebarPanel_TemperatureSidebarLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).TemperatureSidebarLabel;
        }
        private object get_291_SidebarPanel_ManufacturerLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ManufacturerLabel;
        }
        private object get_292_SidebarPanel_CopyDiagnosticsLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CopyDiagnosticsLabel;
        }
        private object get_293_SidebarPanel_OpenLogDirLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).OpenLogDirLabel;
        }
        private object get_294_SidebarPanel_DiagnosticsLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).DiagnosticsLabel;
        }
        private object get_295_SidebarPanel_LogPanelTitle(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LogPanelTitle;
        }
        private object get_296_SidebarPanel_CopyLogLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CopyLogLabel;
        }
        private object get_297_SidebarPanel_TroubleshootLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).TroubleshootLabel;
        }
        private object get_298_SidebarPanel_AndroidPhoneSourceLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AndroidPhoneSourceLabel;
        }
        private object get_299_SidebarPanel_HubFirmwareLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HubFirmwareLabel;
        }
        private object get_300_SidebarPanel_ShortcutsLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ShortcutsLabel;
        }
        private object get_301_SidebarPanel_AboutLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AboutLabel;
        }
        private object get_302_SidebarPanel_UpdateCenterLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).UpdateCenterLabel;
        }
        private object get_303_SidebarPanel_TourLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).TourLabel;
        }
        private object get_304_SidebarPanel_HelpCenterLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HelpCenterLabel;
        }
        private object get_305_SidebarPanel_UpdateBadgeVisibility(object instance)
        {
            // The result is not converted: whatever type UpdateBadgeVisibility has is what the
            // caller must cast back to. Casting it to any other type, even a related numeric or
            // enum type, throws InvalidCastException when the value is boxed.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).UpdateBadgeVisibility;
        }
        private object get_306_SidebarPanel_UpdateBadgeText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).UpdateBadgeText;
        }
        private object get_307_SidebarPanel_AboutAutomationName(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AboutAutomationName;
        }
        private object get_308_SidebarPanel_AboutUpdateTooltip(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AboutUpdateTooltip;
        }
        private object get_309_SidebarPanel_ReviewOnboardingLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ReviewOnboardingLabel;
        }
        private object get_310_SidebarPanel_AutomaticUpdateCheckLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AutomaticUpdateCheckLabel;
        }
        private object get_311_SidebarPanel_FeedbackLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FeedbackLabel;
        }
        private object get_312_SidebarPanel_ClearCompatibilityMemoryLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ClearCompatibilityMemoryLabel;
        }
        private object get_313_SidebarPanel_PrivacyLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).PrivacyLabel;
        }
        private object get_314_SidebarPanel_TermsLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).TermsLabel;
        }
        private object get_315_SidebarPanel_AppearanceLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AppearanceLabel;
        }
        private object get_316_SidebarPanel_AppearanceSystemLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AppearanceSystemLabel;
        }
        private object get_317_SidebarPanel_AppearanceLightLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AppearanceLightLabel;
        }
        private object get_318_SidebarPanel_AppearanceDarkLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AppearanceDarkLabel;
        }
        private object get_319_SidebarPanel_SelectedAppearanceIndex(object instance)
        {
            // SelectedAppearanceIndex has no setter in this class, unlike RecordingModeIndex
            // further down. A write to it through these accessors has no method to call, so code
            // that needs it writable must add a set_ method with the same number.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SelectedAppearanceIndex;
        }
        private object get_320_SidebarPanel_AdjustmentUnlockedIconVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AdjustmentUnlockedIconVisibility;
        }
        private object get_321_SidebarPanel_AdjustmentLockedIconVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AdjustmentLockedIconVisibility;
        }
        private object get_322_SidebarPanel_ProAdjustmentLockedHint(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ProAdjustmentLockedHint;
        }
        private object get_323_SidebarPanel_AdjustmentProBadgeVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AdjustmentProBadgeVisibility;
        }
        private object get_324_SidebarPanel_ReplayProBadgeVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ReplayProBadgeVisibility;
        }
        private object get_325_SidebarPanel_HighlightProBadgeVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightProBadgeVisibility;
        }
        private object get_326_SidebarPanel_FilterTierBadgeVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterTierBadgeVisibility;
        }
        private object get_327_SidebarPanel_AdjustmentTierBadgeVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AdjustmentTierBadgeVisibility;
        }
        private object get_328_SidebarPanel_ReplayTierBadgeVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ReplayTierBadgeVisibility;
        }
        private object get_329_SidebarPanel_HighlightTierBadgeVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightTierBadgeVisibility;
        }
        private object get_330_SidebarPanel_HighlightSubSettingsVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightSubSettingsVisibility;
        }
        private object get_331_SidebarPanel_BcsSliderOpacity(object instance)
        {
            // If BcsSliderOpacity is a numeric value type, the box keeps its exact type. A caller
            // must unbox it to that same type: a boxed double cannot be unboxed straight to float
            // or int, and doing so throws InvalidCastException.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).BcsSliderOpacity;
        }
        private object get_332_SidebarPanel_ResolutionText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ResolutionText;
        }
        private object get_333_SidebarPanel_CurrentSourceDeviceText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CurrentSourceDeviceText;
        }
        private object get_334_SidebarPanel_StreamResolutionDiagnosticText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).StreamResolutionDiagnosticText;
        }
        private object get_335_SidebarPanel_FourKVerificationVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKVerificationVisibility;
        }
        private object get_336_SidebarPanel_FourKVerificationText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKVerificationText;
        }
        private object get_337_SidebarPanel_StreamFormatDiagnosticText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).StreamFormatDiagnosticText;
        }
        private object get_338_SidebarPanel_ActualResolutionText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ActualResolutionText;
        }
        private object get_339_SidebarPanel_ActualResolutionColor(object instance)
        {
            // Colour values pass through as the property returns them. This method neither builds
            // nor caches a brush or colour, so two calls may yield different objects if the
            // property creates one per read.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ActualResolutionColor;
        }
        private object get_340_SidebarPanel_MaxCapabilityLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).MaxCapabilityLabel;
        }
        private object get_341_SidebarPanel_MaxCapabilityVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).MaxCapabilityVisibility;
        }
        private object get_342_SidebarPanel_ResolutionMismatchVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ResolutionMismatchVisibility;
        }
        private object get_343_SidebarPanel_ResolutionMismatchText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ResolutionMismatchText;
        }
        private object get_344_SidebarPanel_FpsText(object instance)
        {
            // FpsText and FpsColor are separate getters that each read the panel on their own. A
            // caller reading both gets two independent snapshots, so if the panel changes between
            // the two calls, text and colour may not match.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FpsText;
        }
        private object get_345_SidebarPanel_FpsColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FpsColor;
        }
        private object get_346_SidebarPanel_LatencyText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LatencyText;
        }
        private object get_347_SidebarPanel_LatencyVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LatencyVisibility;
        }
        private object get_348_SidebarPanel_FourKControlsHint(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKControlsHint;
        }
        private object get_349_SidebarPanel_FourKControlsVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKControlsVisibility;
        }
        private object get_350_SidebarPanel_FourKCapabilityDisplayText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKCapabilityDisplayText;
        }
        private object get_351_SidebarPanel_FourK30ButtonEnabled(object instance)
        {
            // FourK30ButtonEnabled, FourK60ButtonEnabled and FourK1080ButtonEnabled are only
            // readable here; enabling or disabling them through these accessors has no setter to
            // call.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourK30ButtonEnabled;
        }
        private object get_352_SidebarPanel_FourK60ButtonEnabled(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourK60ButtonEnabled;
        }
        private object get_353_SidebarPanel_FourK1080ButtonEnabled(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourK1080ButtonEnabled;
        }
        private object get_354_SidebarPanel_FourK30TooltipText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourK30TooltipText;
        }
        private object get_355_SidebarPanel_FourK60TooltipText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourK60TooltipText;
        }
        private object get_356_SidebarPanel_FourKCapabilityHintVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKCapabilityHintVisibility;
        }
        private object get_357_SidebarPanel_FourKDiscoveryDotVisibility(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKDiscoveryDotVisibility;
        }
        private object get_358_SidebarPanel_FourKDiscoveryDotTooltip(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FourKDiscoveryDotTooltip;
        }
        private object get_359_SidebarPanel_LatencyColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LatencyColor;
        }
        private object get_360_SidebarPanel_ColorSpaceText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ColorSpaceText;
        }
        private object get_361_SidebarPanel_MirrorText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).MirrorText;
        }
        private object get_362_SidebarPanel_ModeStatusText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ModeStatusText;
        }
        private object get_363_SidebarPanel_ModeStatusColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ModeStatusColor;
        }
        private object get_364_SidebarPanel_HealthGradeText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HealthGradeText;
        }
        private object get_365_SidebarPanel_SysHealthDisplay(object instance)
        {
            // Like every getter here, this reads one property and does no formatting; any text
            // layout of chip, CPU, memory or thermal values comes from the SidebarPanel property
            // itself.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysHealthDisplay;
        }
        private object get_366_SidebarPanel_SysChipName(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysChipName;
        }
        private object get_367_SidebarPanel_SysCpuDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysCpuDisplay;
        }
        private object get_368_SidebarPanel_SysMemoryDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysMemoryDisplay;
        }
        private object get_369_SidebarPanel_SysThermalDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysThermalDisplay;
        }
        private object get_370_SidebarPanel_SysHealthAdvice(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysHealthAdvice;
        }
        private object get_371_SidebarPanel_SysIsWarning(object instance)
        {
            // SysIsWarning is returned unchanged; a caller testing it must unbox to the property's
            // type rather than compare the object against a new box, which is always a different
            // reference.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SysIsWarning;
        }
        private object get_372_SidebarPanel_HealthGradeColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HealthGradeColor;
        }
        private object get_373_SidebarPanel_RecordingStatusText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).RecordingStatusText;
        }
        private object get_374_SidebarPanel_HighlightStatusText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightStatusText;
        }
        private object get_375_SidebarPanel_HighlightStatusColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightStatusColor;
        }
        private object get_376_SidebarPanel_HasHighlightStatus(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HasHighlightStatus;
        }
        private object get_377_SidebarPanel_HighlightButtonIcon(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightButtonIcon;
        }
        private object get_378_SidebarPanel_HighlightButtonBackground(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightButtonBackground;
        }
        private object get_379_SidebarPanel_HighlightHeaderIcon(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightHeaderIcon;
        }
        private object get_380_SidebarPanel_HighlightHeaderColor(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HighlightHeaderColor;
        }
        private object get_381_SidebarPanel_ReplayStatusBadge(object instance)
        {
            // ReplayStatusBadge and HasReplayStatus are read independently, so a caller that
            // checks HasReplayStatus and then reads ReplayStatusBadge makes two calls and may see
            // them out of step if the panel changes between them.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ReplayStatusBadge;
        }
        private object get_382_SidebarPanel_HasReplayStatus(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HasReplayStatus;
        }
        private object get_383_SidebarPanel_RecordIcon(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).RecordIcon;
        }
        private object get_384_SidebarPanel_PauseIcon(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).PauseIcon;
        }
        private object get_385_SidebarPanel_RecordButtonBackground(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).RecordButtonBackground;
        }
        private object get_386_SidebarPanel_IsRecordEnabled(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).IsRecordEnabled;
        }
        private object get_387_SidebarPanel_IsScreenshotEnabled(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).IsScreenshotEnabled;
        }
        private object get_388_SidebarPanel_AudioLevelPercent(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).AudioLevelPercent;
        }
        private object get_389_SidebarPanel_FilterValuesText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).FilterValuesText;
        }
        private object get_390_SidebarPanel_SystemTimeText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SystemTimeText;
        }
        private object get_391_SidebarPanel_HasGameStats(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HasGameStats;
        }
        private object get_392_SidebarPanel_HasSessionTime(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).HasSessionTime;
        }
        private object get_393_SidebarPanel_CumulativeTimeText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).CumulativeTimeText;
        }
        private object get_394_SidebarPanel_RecordingModeIndex(object instance)
        {
            // RecordingModeIndex is the first member here with both a getter and a setter, and
            // both carry the number 394 so the pair can be matched by number.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).RecordingModeIndex;
        }
        /// <summary>
        /// The setter requires Value to be a boxed int exactly: (object)2 works, but (object)2L or
        /// (object)(short)2 throws InvalidCastException, because unboxing does not convert between
        /// numeric types. A null Value throws NullReferenceException. No range check happens here,
        /// so a value like -1 or 99 reaches the property unchanged, and any limit must be enforced
        /// by the property's own setter.
        /// </summary>
        private void set_394_SidebarPanel_RecordingModeIndex(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).RecordingModeIndex = (int)Value;
        }
        private object get_395_SidebarPanel_IsSilentReplayMode(object instance)
        {
            // IsSilentReplayMode has no setter here even though it sits next to
            // RecordingModeIndex. Changing the recording mode through set_394 does not write this
            // member; its value is whatever the property reports on the next read.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).IsSilentReplayMode;
        }
        private object get_396_SidebarPanel_OutputRootDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).OutputRootDisplay;
        }
        private object get_397_SidebarPanel_OutputDirDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).OutputDirDisplay;
        }
        private object get_398_SidebarPanel_ScreenshotDirDisplay(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ScreenshotDirDisplay;
        }
        private object get_399_SidebarPanel_BrightnessValue(object instance)
        {
            // BrightnessValue, ContrastValue and SaturationValue each have a get/set pair with a
            // shared number (399, 400, 401), and their getters return a boxed double.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).BrightnessValue;
        }
        /// <summary>
        /// Value must be a boxed double: (object)0.5 works, while (object)1 (an int) or
        /// (object)0.5f (a float) throws InvalidCastException even though both numbers fit in a
        /// double. Nothing here clamps the value, so 250.0 or -3.0 reaches BrightnessValue as
        /// given, and the property setter alone decides what happens to out-of-range input.
        /// </summary>
        private void set_399_SidebarPanel_BrightnessValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).BrightnessValue = (double)Value;
        }
        private object get_400_SidebarPanel_ContrastValue(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ContrastValue;
        }
        /// <summary>
        /// Same unboxing rule as the brightness setter: only a boxed double is accepted. Each
        /// setter writes exactly one property, so setting contrast leaves brightness and saturation
        /// as they were.
        /// </summary>
        private void set_400_SidebarPanel_ContrastValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).ContrastValue = (double)Value;
        }
        private object get_401_SidebarPanel_SaturationValue(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SaturationValue;
        }
        /// <summary>
        /// Saturation follows the same rules. A caller that sets all three values calls three
        /// setters in sequence, and between the calls the panel holds a mix of old and new values.
        /// </summary>
        private void set_401_SidebarPanel_SaturationValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).SaturationValue = (double)Value;
        }
        private object get_402_SidebarPanel_BrightnessDisplayText(object instance)
        {
            // BrightnessDisplayText has no setter and no link to set_399 in this class. After a
            // write to BrightnessValue, this getter simply returns whatever the display-text
            // property reports on its next read.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).BrightnessDisplayText;
        }
        private object get_403_SidebarPanel_ContrastDisplayText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).ContrastDisplayText;
        }
        private object get_404_SidebarPanel_SaturationDisplayText(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).SaturationDisplayText;
        }
        private object get_405_SidebarPanel_LutSectionLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutSectionLabel;
        }
        private object get_406_SidebarPanel_LutStudioTitle(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStudioTitle;
        }
        private object get_407_SidebarPanel_LutStudioSubtitle(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStudioSubtitle;
        }
        private object get_408_SidebarPanel_LutInfoTitle(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoTitle;
        }
        private object get_409_SidebarPanel_LutInfoBody(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoBody;
        }
        private object get_410_SidebarPanel_LutInfoTip(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoTip;
        }
        private object get_411_SidebarPanel_LutInfoLimit(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoLimit;
        }
        private object get_412_SidebarPanel_LutOutputScope(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutOutputScope;
        }
        private object get_413_SidebarPanel_LutWorkflowTip(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutWorkflowTip;
        }
        private object get_414_SidebarPanel_StudioPresetLibraryLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).StudioPresetLibraryLabel;
        }
        private object get_415_SidebarPanel_LutCategoryAll(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryAll;
        }
        private object get_416_SidebarPanel_LutCategoryGame(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryGame;
        }
        private object get_417_SidebarPanel_LutCategoryLive(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryLive;
        }
        private object get_418_SidebarPanel_LutCategoryEcommerce(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryEcommerce;
        }
        private object get_419_SidebarPanel_LutCategoryCreative(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryCreative;
        }
        private object get_420_SidebarPanel_LutFavoritesLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutFavoritesLabel;
        }
        /// <summary>
        /// The card getters from here through get_427 return the property's collection object as
        /// object. The caller must cast it back to the property's own collection type; casting to
        /// an unrelated interface the object does not implement throws InvalidCastException.
        /// </summary>
        private object get_421_SidebarPanel_LutGameCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutGameCards;
        }
        private object get_422_SidebarPanel_LutLiveCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutLiveCards;
        }
        private object get_423_SidebarPanel_LutEcommerceCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutEcommerceCards;
        }
        private object get_424_SidebarPanel_LutCreativeCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCreativeCards;
        }
        private object get_425_SidebarPanel_LutAllCards(object instance)
        {
            // LutAllCards is read independently of the per-category card properties above it.
            // Nothing in this method combines or filters them; any relation between the full list
            // and the category lists comes from SidebarPanel itself.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutAllCards;
        }
        private object get_426_SidebarPanel_LutFavoriteCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutFavoriteCards;
        }
        /// <summary>
        /// LutRecommendedCards and LutFavoriteCards are separate properties read by separate
        /// getters, so a caller reading both sees each at its own moment of access.
        /// </summary>
        private object get_427_SidebarPanel_LutRecommendedCards(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutRecommendedCards;
        }
        private object get_428_SidebarPanel_LutBuiltinSectionLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutBuiltinSectionLabel;
        }
        private object get_429_SidebarPanel_LutGameClearLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutGameClearLabel;
        }
        private object get_430_SidebarPanel_LutLowLightLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutLowLightLabel;
        }
        private object get_431_SidebarPanel_LutLiveClearLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutLiveClearLabel;
        }
        private object get_432_SidebarPanel_LutImportLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutImportLabel;
        }
        private object get_433_SidebarPanel_LutNeutralLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutNeutralLabel;
        }
        private object get_434_SidebarPanel_LutCompareLabel(object instance)
        {
            // LutCompareLabel, LutApplyLabel and LutCancelLabel return label values only. Invoking
            // the compare, apply or cancel actions they describe is not done by any method here.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCompareLabel;
        }
        private object get_435_SidebarPanel_LutApplyLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutApplyLabel;
        }
        private object get_436_SidebarPanel_LutCancelLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutCancelLabel;
        }
        private object get_437_SidebarPanel_LutStrengthLabel(object instance)
        {
            // The strength labels from get_437 to get_440 are read-only text getters; no strength
            // value can be set through this class.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthLabel;
        }
        private object get_438_SidebarPanel_LutStrengthSoftLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthSoftLabel;
        }
        private object get_439_SidebarPanel_LutStrengthBalancedLabel(object instance)
        {
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthBalancedLabel;
        }
        private object get_440_SidebarPanel_LutStrengthBoldLabel(object instance)
        {
            // get_440 ends the run of consecutive getter numbers that starts at 275, with no gaps
            // in between (166 getters in all). A new accessor appended after this one would take
            // 441.
            return ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthBoldLabel;
        }
    }
}

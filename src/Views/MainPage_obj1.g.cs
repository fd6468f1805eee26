#pragma warning disable CS0105
#pragma warning disable CS0169
#pragma warning disable CS0414
#pragma warning disable CS0618
#pragma warning disable CS0108
#pragma warning disable CS1591
#pragma warning disable CS1998
#pragma warning disable CS8305
#pragma warning disable CS9057

namespace SelvoNor.Views
{
    /// <summary>
    /// MainPage
    /// </summary>
    public sealed partial class MainPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class MainPage_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IMainPage_Bindings
        {
            private void Invoke_M_TierBadgeVisibility_2546698620(global::System.Int32 phase)
            {
                global::System.String _string0;
                if (!TryGet_ViewModel_SilentReplayAccessBadge(out _string0))
                {
                    return;
                }
                global::Microsoft.UI.Xaml.Visibility _visibility0 = dataRoot.TierBadgeVisibility(_string0);
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj145, _visibility0);
                }
            }
            private void Invoke_M_TierBadgeVisibility_2070236803(global::System.Int32 phase)
            {
                global::System.String _string0;
                if (!TryGet_ViewModel_ReplayAccessBadge(out _string0))
                {
                    return;
                }
                global::Microsoft.UI.Xaml.Visibility _visibility0 = dataRoot.TierBadgeVisibility(_string0);
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj148, _visibility0);
                }
            }
            private void Invoke_M_TierBadgeVisibility_573650826(global::System.Int32 phase)
            {
                global::System.String _string0;
                if (!TryGet_ViewModel_GifAccessBadge(out _string0))
                {
                    return;
                }
                global::Microsoft.UI.Xaml.Visibility _visibility0 = dataRoot.TierBadgeVisibility(_string0);
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj168, _visibility0);
                }
            }
            private void CompleteUpdate(global::System.Int32 phase)
            {
                global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate> lclPendingFunctionBindings = PendingFunctionBindings;
                PendingFunctionBindings = new global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate>();
                foreach (InvokeFunctionDelegate d in lclPendingFunctionBindings.Values)
                {
                    d(phase);
                }
            }
            private void Update_(global::SelvoNor.Views.MainPage obj, global::System.Int32 phase)
            {
                if (obj is not null)
                {
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_ToolbarVisibility(obj.ToolbarVisibility, phase);
                        Update_CaptureStatusAutomationName(obj.CaptureStatusAutomationName, phase);
                        Update_ResolutionText(obj.ResolutionText, phase);
                        Update_FpsText(obj.FpsText, phase);
                        Update_FpsColor(obj.FpsColor, phase);
                        Update_ViewModel(obj.ViewModel, phase);
                        Update_SystemClockText(obj.SystemClockText, phase);
                        Update_HealthGradeColor(obj.HealthGradeColor, phase);
                        Update_HealthGradeText(obj.HealthGradeText, phase);
                        Update_SidebarVisibility(obj.SidebarVisibility, phase);
                        Update_V21CaptureSystemTabVisibility(obj.V21CaptureSystemTabVisibility, phase);
                        Update_PreviewStretch(obj.PreviewStretch, phase);
                        Update_PhoneControlBadgeVisibility(obj.PhoneControlBadgeVisibility, phase);
                        Update_PhoneWifiWarningVisibility(obj.PhoneWifiWarningVisibility, phase);
                        Update_PhoneControlVisibility(obj.PhoneControlVisibility, phase);
                        Update_LiveRecordingPillVisibility(obj.LiveRecordingPillVisibility, phase);
                        Update_FinalizingRecordingPillVisibility(obj.FinalizingRecordingPillVisibility, phase);
                        Update_FinalizingRecordingLabel(obj.FinalizingRecordingLabel, phase);
                        Update_HighlightGuideVisibility(obj.HighlightGuideVisibility, phase);
                        Update_GuideSkipLabel(obj.GuideSkipLabel, phase);
                        Update_GuideBody(obj.GuideBody, phase);
                        Update_GuideActionLabel(obj.GuideActionLabel, phase);
                        Update_GuideStepIcon(obj.GuideStepIcon, phase);
                        Update_GuideTitle(obj.GuideTitle, phase);
                        Update_RecordingPauseIndicator(obj.RecordingPauseIndicator, phase);
                        Update_MenuAndroidPhoneSourceLabel(obj.MenuAndroidPhoneSourceLabel, phase);
                        Update_PhoneSourceEntryTooltip(obj.PhoneSourceEntryTooltip, phase);
                        Update_MenuTroubleshootingLabel(obj.MenuTroubleshootingLabel, phase);
                        Update_CompactPreviewPinTooltip(obj.CompactPreviewPinTooltip, phase);
                        Update_CompactPreviewRestoreTooltip(obj.CompactPreviewRestoreTooltip, phase);
                        Update_PhoneControlToastText(obj.PhoneControlToastText, phase);
                        Update_PhoneBackTooltip(obj.PhoneBackTooltip, phase);
                        Update_PhoneHomeTooltip(obj.PhoneHomeTooltip, phase);
                        Update_PhoneRecentTooltip(obj.PhoneRecentTooltip, phase);
                        Update_PhoneVolumeDownTooltip(obj.PhoneVolumeDownTooltip, phase);
                        Update_PhoneVolumeUpTooltip(obj.PhoneVolumeUpTooltip, phase);
                        Update_PhonePowerTooltip(obj.PhonePowerTooltip, phase);
                        Update_PhoneWifiWarningText(obj.PhoneWifiWarningText, phase);
                        Update_DismissPhoneHintTooltip(obj.DismissPhoneHintTooltip, phase);
                        Update_PhoneControlStatusText(obj.PhoneControlStatusText, phase);
                        Update_PhoneControlBadgeDetailsVisibility(obj.PhoneControlBadgeDetailsVisibility, phase);
                        Update_MinimizePhoneHintTooltip(obj.MinimizePhoneHintTooltip, phase);
                        Update_ModeStatusText(obj.ModeStatusText, phase);
                        Update_ModeStatusColor(obj.ModeStatusColor, phase);
                        Update_HasHighlightStatus(obj.HasHighlightStatus, phase);
                        Update_FourKBadgeVisibility(obj.FourKBadgeVisibility, phase);
                        Update_GameTimerToolbarText(obj.GameTimerToolbarText, phase);
                        Update_HasGameTimerToolbar(obj.HasGameTimerToolbar, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_SingleViewVisibility(obj.SingleViewVisibility, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_FitFillTooltip(obj.FitFillTooltip, phase);
                        Update_GameModeTooltip(obj.GameModeTooltip, phase);
                        Update_AlwaysOnTopTooltip(obj.AlwaysOnTopTooltip, phase);
                        Update_SidebarTooltip(obj.SidebarTooltip, phase);
                        Update_CompactPreviewEnterTooltip(obj.CompactPreviewEnterTooltip, phase);
                        Update_MoreMenuLabel(obj.MoreMenuLabel, phase);
                        Update_AccountEntryLabel(obj.AccountEntryLabel, phase);
                        Update_MenuAccountLabel(obj.MenuAccountLabel, phase);
                        Update_AccountAvatarSource(obj.AccountAvatarSource, phase);
                        Update_MenuMuteLabel(obj.MenuMuteLabel, phase);
                        Update_MenuCompactPreviewLabel(obj.MenuCompactPreviewLabel, phase);
                        Update_MenuAlwaysOnTopLabel(obj.MenuAlwaysOnTopLabel, phase);
                        Update_MenuProLabel(obj.MenuProLabel, phase);
                        Update_SwitchToClassicLabel(obj.SwitchToClassicLabel, phase);
                        Update_GameModeLabel(obj.GameModeLabel, phase);
                        Update_FitFillIcon(obj.FitFillIcon, phase);
                        Update_FitFillLabel(obj.FitFillLabel, phase);
                        Update_FourKBadgeText(obj.FourKBadgeText, phase);
                        Update_HighlightStatusText(obj.HighlightStatusText, phase);
                        Update_HighlightStatusColor(obj.HighlightStatusColor, phase);
                        Update_RecordingButtonVisibility(obj.RecordingButtonVisibility, phase);
                        Update_PauseButtonText(obj.PauseButtonText, phase);
                        Update_PauseTooltip(obj.PauseTooltip, phase);
                        Update_IsSilentReplayMode(obj.IsSilentReplayMode, phase);
                        Update_ReplayButtonText(obj.ReplayButtonText, phase);
                        Update_ReplayTooltip(obj.ReplayTooltip, phase);
                        Update_ModeSwitchText(obj.ModeSwitchText, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_DirectorViewVisibility(obj.DirectorViewVisibility, phase);
                        Update_DirectorProgramToolsLabel(obj.DirectorProgramToolsLabel, phase);
                        Update_DirectorProgramToolsTooltip(obj.DirectorProgramToolsTooltip, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_HighlightTooltip(obj.HighlightTooltip, phase);
                        Update_AudioToolbarVisibility(obj.AudioToolbarVisibility, phase);
                        Update_VolumeTooltip(obj.VolumeTooltip, phase);
                        Update_RefreshTooltip(obj.RefreshTooltip, phase);
                        Update_RefreshLabel(obj.RefreshLabel, phase);
                        Update_AudioToolbarIcon(obj.AudioToolbarIcon, phase);
                        Update_AudioToolbarLabel(obj.AudioToolbarLabel, phase);
                        Update_VolumeFlyoutHint(obj.VolumeFlyoutHint, phase);
                        Update_VolumeFlyoutTitle(obj.VolumeFlyoutTitle, phase);
                        Update_MuteTooltip(obj.MuteTooltip, phase);
                        Update_MuteToggleLabel(obj.MuteToggleLabel, phase);
                        Update_HighlightIcon(obj.HighlightIcon, phase);
                        Update_HighlightIconColor(obj.HighlightIconColor, phase);
                        Update_HighlightToggleLabel(obj.HighlightToggleLabel, phase);
                        Update_M_TierBadgeVisibility_1408645500(phase);
                        Update_M_TierBadgeVisibility_2546698620(phase);
                        Update_M_TierBadgeVisibility_2070236803(phase);
                        Update_PauseIcon(obj.PauseIcon, phase);
                        Update_SignalDotColor(obj.SignalDotColor, phase);
                        Update_BrandBadgeVisibility(obj.BrandBadgeVisibility, phase);
                        Update_IsFullRecordingMode(obj.IsFullRecordingMode, phase);
                        Update_RecordButtonText(obj.RecordButtonText, phase);
                        Update_RecordTooltip(obj.RecordTooltip, phase);
                        Update_ScreenshotTooltip(obj.ScreenshotTooltip, phase);
                        Update_ToolbarGifVisibility(obj.ToolbarGifVisibility, phase);
                        Update_GifTooltip(obj.GifTooltip, phase);
                        Update_LightStudioFeatureGuideName(obj.LightStudioFeatureGuideName, phase);
                        Update_ToolbarPririliaLinkVisibility(obj.ToolbarPririliaLinkVisibility, phase);
                        Update_LinkFeatureGuideName(obj.LinkFeatureGuideName, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_PhoneSourceStatusBadgeText(obj.PhoneSourceStatusBadgeText, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_LinkStatisticsButtonVisibility(obj.LinkStatisticsButtonVisibility, phase);
                        Update_LinkStatisticsAutomationName(obj.LinkStatisticsAutomationName, phase);
                        Update_LinkStatisticsSummary(obj.LinkStatisticsSummary, phase);
                        Update_AndroidPhoneSourceButtonGlyph(obj.AndroidPhoneSourceButtonGlyph, phase);
                        Update_AndroidPhoneSourceButtonBrush(obj.AndroidPhoneSourceButtonBrush, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_PhoneSourceStatusBadgeVisibility(obj.PhoneSourceStatusBadgeVisibility, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_PictureMenuLabel(obj.PictureMenuLabel, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_LightStudioIconGeometry(obj.LightStudioIconGeometry, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_PictureSectionColorLabel(obj.PictureSectionColorLabel, phase);
                        Update_PictureMenuStyleLabel(obj.PictureMenuStyleLabel, phase);
                        Update_PictureMenuAdjustLabel(obj.PictureMenuAdjustLabel, phase);
                        Update_PictureSectionFramingLabel(obj.PictureSectionFramingLabel, phase);
                        Update_PictureMenuGuidesLabel(obj.PictureMenuGuidesLabel, phase);
                        Update_PictureSectionPortraitLabel(obj.PictureSectionPortraitLabel, phase);
                        Update_PictureMenuBeautyLabel(obj.PictureMenuBeautyLabel, phase);
                        Update_GifButtonIcon(obj.GifButtonIcon, phase);
                        Update_M_TierBadgeVisibility_573650826(phase);
                        Update_ScreenshotLabel(obj.ScreenshotLabel, phase);
                        Update_RecordIcon(obj.RecordIcon, phase);
                        Update_SingleViewModeLabel(obj.SingleViewModeLabel, phase);
                        Update_IsSingleViewMode(obj.IsSingleViewMode, phase);
                        Update_DirectorModeLabel(obj.DirectorModeLabel, phase);
                        Update_DirectorFeatureGuideName(obj.DirectorFeatureGuideName, phase);
                        Update_CanSelectSingleViewDevice(obj.CanSelectSingleViewDevice, phase);
                        Update_DevicePlaceholder(obj.DevicePlaceholder, phase);
                        Update_StandardDeviceSelectorVisibility(obj.StandardDeviceSelectorVisibility, phase);
                        Update_PhoneSourceIdentityVisibility(obj.PhoneSourceIdentityVisibility, phase);
                        Update_PhoneSourceIdentityText(obj.PhoneSourceIdentityText, phase);
                        Update_PhoneSourceIdentityTooltip(obj.PhoneSourceIdentityTooltip, phase);
                        Update_PhoneSourceControlHealthVisibility(obj.PhoneSourceControlHealthVisibility, phase);
                        Update_PhoneSourceControlOwnerText(obj.PhoneSourceControlOwnerText, phase);
                        Update_ObsConflictBannerVisibility(obj.ObsConflictBannerVisibility, phase);
                        Update_FourKUsb3GuidanceVisibility(obj.FourKUsb3GuidanceVisibility, phase);
                        Update_Recommend4kBannerVisibility(obj.Recommend4kBannerVisibility, phase);
                        Update_HardwareGiftPromptVisibility(obj.HardwareGiftPromptVisibility, phase);
                        Update_HardwareGiftPromptBody(obj.HardwareGiftPromptBody, phase);
                        Update_HardwareGiftPromptDismissLabel(obj.HardwareGiftPromptDismissLabel, phase);
                        Update_HardwareGiftPromptClaimLabel(obj.HardwareGiftPromptClaimLabel, phase);
                        Update_Recommend4kDismissTooltip(obj.Recommend4kDismissTooltip, phase);
                        Update_DontShowAgain4kLabel(obj.DontShowAgain4kLabel, phase);
                        Update_SwitchTo4kLabel(obj.SwitchTo4kLabel, phase);
                        Update_Recommend4kTitle(obj.Recommend4kTitle, phase);
                        Update_Recommend4kBody(obj.Recommend4kBody, phase);
                        Update_FourKUsb3GuidanceBody(obj.FourKUsb3GuidanceBody, phase);
                        Update_DismissTooltip(obj.DismissTooltip, phase);
                        Update_PreemptObsLabel(obj.PreemptObsLabel, phase);
                        Update_ObsConflictTitle(obj.ObsConflictTitle, phase);
                    }
                }
                CompleteUpdate(phase);
            }
            private void Update_ToolbarVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj4, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj5, obj);
                }
            }
            private void Update_CaptureStatusAutomationName(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj5, obj, null);
                }
            }
            private void Update_ResolutionText(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj6, obj, null);
                }
            }
            private void Update_FpsText(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj7, obj, null);
                }
            }
            private void Update_FpsColor(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(obj7, obj, null);
                }
            }
            private void Update_ViewModel(global::SelvoNor.ViewModels.MainViewModel obj, global::System.Int32 phase)
            {
                bindingsTracking.UpdateChildListeners_ViewModel(obj);
                if (obj is not null)
                {
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_ViewModel_SystemMonitor(obj.SystemMonitor, phase);
                        Update_ViewModel_StudioOutputStatus(obj.StudioOutputStatus, phase);
                        Update_ViewModel_ShowStudioLiveIndicator(obj.ShowStudioLiveIndicator, phase);
                        Update_ViewModel_ShowStudioCameraIndicator(obj.ShowStudioCameraIndicator, phase);
                        Update_ViewModel_StudioCameraIndicator(obj.StudioCameraIndicator, phase);
                        Update_ViewModel_StopStudioCameraLabel(obj.StopStudioCameraLabel, phase);
                        Update_ViewModel_StudioLiveIndicator(obj.StudioLiveIndicator, phase);
                        Update_ViewModel_StopStudioLiveLabel(obj.StopStudioLiveLabel, phase);
                        Update_ViewModel_CanStopStudioLive(obj.CanStopStudioLive, phase);
                        Update_ViewModel_IsExposureMonitorUnlocked(obj.IsExposureMonitorUnlocked, phase);
                        Update_ViewModel_IsMirrored(obj.IsMirrored, phase);
                        Update_ViewModel_ActualFrameWidth(obj.ActualFrameWidth, phase);
                        Update_ViewModel_ActualFrameHeight(obj.ActualFrameHeight, phase);
                        Update_ViewModel_IsCapturing(obj.IsCapturing, phase);
                        Update_ViewModel_IsCompositionUnlocked(obj.IsCompositionUnlocked, phase);
                        Update_ViewModel_IsSignalSleeping(obj.IsSignalSleeping, phase);
                        Update_ViewModel_IsCaptureSourceDisconnected(obj.IsCaptureSourceDisconnected, phase);
                        Update_ViewModel_IsGameMode(obj.IsGameMode, phase);
                        Update_ViewModel_IsRecording(obj.IsRecording, phase);
                        Update_ViewModel_ToastMessage(obj.ToastMessage, phase);
                        Update_ViewModel_IsToastVisible(obj.IsToastVisible, phase);
                        Update_ViewModel_ToastFilePath(obj.ToastFilePath, phase);
                        Update_ViewModel_ToastActionText(obj.ToastActionText, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_ViewModel_DismissHighlightGuideCommand(obj.DismissHighlightGuideCommand, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_ViewModel_RecordingDuration(obj.RecordingDuration, phase);
                        Update_ViewModel_RecordingFileSize(obj.RecordingFileSize, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_ViewModel_RescanDevicesCommand(obj.RescanDevicesCommand, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_ViewModel_IsRefreshingDevices(obj.IsRefreshingDevices, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_ViewModel_ShowHighlightDetailCommand(obj.ShowHighlightDetailCommand, phase);
                        Update_ViewModel_ToggleGameModeCommand(obj.ToggleGameModeCommand, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_ViewModel_IsAlwaysOnTop(obj.IsAlwaysOnTop, phase);
                        Update_ViewModel_MembershipStatusDetail(obj.MembershipStatusDetail, phase);
                        Update_ViewModel_BrandBadgeText(obj.BrandBadgeText, phase);
                        Update_ViewModel_ToolbarUpgradeVisibility(obj.ToolbarUpgradeVisibility, phase);
                        Update_ViewModel_ToolbarUpgradeText(obj.ToolbarUpgradeText, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_ViewModel_TogglePauseCommand(obj.TogglePauseCommand, phase);
                        Update_ViewModel_SaveReplayCommand(obj.SaveReplayCommand, phase);
                        Update_ViewModel_SwitchRecordingModeCommand(obj.SwitchRecordingModeCommand, phase);
                        Update_ViewModel_ToggleHighlightCommand(obj.ToggleHighlightCommand, phase);
                        Update_ViewModel_ForceReconnectCommand(obj.ForceReconnectCommand, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_ViewModel_PassthroughVolumePercent(obj.PassthroughVolumePercent, phase);
                        Update_ViewModel_IsAudioMuted(obj.IsAudioMuted, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_ViewModel_ToggleMuteCommand(obj.ToggleMuteCommand, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_ViewModel_HighlightAccessBadge(obj.HighlightAccessBadge, phase);
                        Update_ViewModel_SilentReplayAccessBadge(obj.SilentReplayAccessBadge, phase);
                        Update_ViewModel_ReplayAccessBadge(obj.ReplayAccessBadge, phase);
                        Update_ViewModel_CaptureSignalStatusText(obj.CaptureSignalStatusText, phase);
                        Update_ViewModel_LiveStudioEntryLabel(obj.LiveStudioEntryLabel, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_ViewModel_ToggleRecordingCommand(obj.ToggleRecordingCommand, phase);
                        Update_ViewModel_TakeScreenshotCommand(obj.TakeScreenshotCommand, phase);
                        Update_ViewModel_ShowGifMakerCommand(obj.ShowGifMakerCommand, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_ViewModel_LightStudioEntryLabel(obj.LightStudioEntryLabel, phase);
                        Update_ViewModel_LightStudioNewOpacity(obj.LightStudioNewOpacity, phase);
                        Update_ViewModel_GifAccessBadge(obj.GifAccessBadge, phase);
                        Update_ViewModel_IsDirectorMode(obj.IsDirectorMode, phase);
                        Update_ViewModel_DirectorNewOpacity(obj.DirectorNewOpacity, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        Update_ViewModel_VideoDevices(obj.VideoDevices, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_ViewModel_SelectedVideoDevice(obj.SelectedVideoDevice, phase);
                        Update_ViewModel_ObsConflictWarningMessage(obj.ObsConflictWarningMessage, phase);
                    }
                }
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_DataContext(obj22, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_DataContext(obj26, obj, null);
                    XamlBindingSetters.Set_SelvoNor_Controls_HudOverlay_ViewModel(obj43, obj, null);
                    XamlBindingSetters.Set_SelvoNor_Controls_SourceSwitchSuggestionBanner_ViewModel(obj204, obj, null);
                }
            }
            private void Update_ViewModel_SystemMonitor(global::SelvoNor.Services.SystemMonitorService obj, global::System.Int32 phase)
            {
                bindingsTracking.UpdateChildListeners_ViewModel_SystemMonitor(obj);
                if (obj is not null)
                {
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_ViewModel_SystemMonitor_CpuDisplay(obj.CpuDisplay, phase);
                    }
                }
            }
            private void Update_ViewModel_SystemMonitor_CpuDisplay(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj8, obj, null);
                }
            }
            private void Update_SystemClockText(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj9, obj, null);
                }
            }
            private void Update_HealthGradeColor(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Shapes_Shape_Fill(obj10, obj, null);
                }
            }
            private void Update_HealthGradeText(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj11, obj, null);
                }
            }
            private void Update_ViewModel_StudioOutputStatus(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj12, obj, null);
                }
            }
            private void Update_ViewModel_ShowStudioLiveIndicator(global::System.Boolean obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj13, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_ShowStudioCameraIndicator(global::System.Boolean obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj14, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_StudioCameraIndicator(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj15, obj, null);
                }
            }
            private void Update_ViewModel_StopStudioCameraLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj16, obj, null);
                }
            }
            private void Update_ViewModel_StudioLiveIndicator(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj17, obj, null);
                }
            }
            private void Update_ViewModel_StopStudioLiveLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj18, obj, null);
                }
            }
            private void Update_ViewModel_CanStopStudioLive(global::System.Boolean obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj18, obj);
                }
            }
            private void Update_SidebarVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj21, obj);
                }
            }
        }
    }
}

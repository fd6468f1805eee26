#pragma warning disable 1591

namespace SelvoNor.SelvoNor_XamlTypeInfo
{
    using global::System;
    using global::WinRT.Interop;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Automation;
    using global::Microsoft.UI.Xaml.Automation.Peers;
    using global::Microsoft.UI.Xaml.Controls;
    using global::Microsoft.UI.Xaml.Controls.Primitives;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Documents;
    using global::Microsoft.UI.Xaml.Input;
    using global::Microsoft.UI.Xaml.Interop;
    using global::Microsoft.UI.Xaml.Markup;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Media.Animation;
    using global::Microsoft.UI.Xaml.Navigation;
    using global::Microsoft.UI.Xaml.Resources;


    internal partial class XamlTypeInfoProvider
    {
        private object get_601_MainPage_MenuAccountProLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuAccountProLabel;
        }
        private object get_602_MainPage_MenuProLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuProLabel;
        }
        private object get_603_MainPage_MenuGuideLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuGuideLabel;
        }
        private object get_604_MainPage_MenuOnboardingLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuOnboardingLabel;
        }
        private object get_605_MainPage_MenuLightStudioLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuLightStudioLabel;
        }
        private object get_606_MainPage_MenuCompositionLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuCompositionLabel;
        }
        private object get_607_MainPage_MenuFullscreenLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuFullscreenLabel;
        }
        private object get_608_MainPage_MenuSidebarLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuSidebarLabel;
        }
        private object get_609_MainPage_MenuHudLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuHudLabel;
        }
        private object get_610_MainPage_MenuAlwaysOnTopLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuAlwaysOnTopLabel;
        }
        private object get_611_MainPage_MenuCompactPreviewLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuCompactPreviewLabel;
        }
        private object get_612_MainPage_MenuSelectDeviceLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuSelectDeviceLabel;
        }
        private object get_613_MainPage_MenuMuteLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuMuteLabel;
        }
        private object get_614_MainPage_MenuPreviewFitLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuPreviewFitLabel;
        }
        private object get_615_MainPage_MenuDirectorUndoLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuDirectorUndoLabel;
        }
        private object get_616_MainPage_MenuDirectorRedoLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuDirectorRedoLabel;
        }
        private object get_617_MainPage_MenuDirectorAddSceneLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuDirectorAddSceneLabel;
        }
        private object get_618_MainPage_MenuDirectorRenameSceneLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuDirectorRenameSceneLabel;
        }
        private object get_619_MainPage_MenuDirectorAddSourcesLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuDirectorAddSourcesLabel;
        }
        private object get_620_MainPage_MenuDirectorOutputLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuDirectorOutputLabel;
        }
        private object get_621_MainPage_MenuDirectorPromoteLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuDirectorPromoteLabel;
        }
        private object get_622_MainPage_MenuDirectorInspectLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuDirectorInspectLabel;
        }
        private object get_623_MainPage_CanUseDirectorCommands(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).CanUseDirectorCommands;
        }
        private object get_624_MainPage_CanUndoDirector(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).CanUndoDirector;
        }
        private object get_625_MainPage_CanRedoDirector(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).CanRedoDirector;
        }
        private object get_626_MainPage_MenuAdjustmentLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuAdjustmentLabel;
        }
        private object get_627_MainPage_MenuAndroidPhoneSourceLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuAndroidPhoneSourceLabel;
        }
        private object get_628_MainPage_MenuHelpCenterLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuHelpCenterLabel;
        }
        private object get_629_MainPage_DirectorFeatureGuideName(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).DirectorFeatureGuideName;
        }
        private object get_630_MainPage_LightStudioFeatureGuideName(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).LightStudioFeatureGuideName;
        }
        private object get_631_MainPage_LinkFeatureGuideName(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).LinkFeatureGuideName;
        }
        private object get_632_MainPage_MenuTroubleshootingLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuTroubleshootingLabel;
        }
        private object get_633_MainPage_MenuFeedbackLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuFeedbackLabel;
        }
        private object get_634_MainPage_MenuOpenLogsLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuOpenLogsLabel;
        }
        private object get_635_MainPage_MenuShortcutsLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuShortcutsLabel;
        }
        private object get_636_MainPage_MenuCheckUpdatesLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuCheckUpdatesLabel;
        }
        private object get_637_MainPage_MenuAboutLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuAboutLabel;
        }
        private object get_638_MainPage_IsV21SingleHubActive(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).IsV21SingleHubActive;
        }
        private object get_639_MainPage_V21HubVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).V21HubVisibility;
        }
        private object get_640_MainPage_V21LabMenuVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).V21LabMenuVisibility;
        }
        private object get_641_MainPage_V21PictureTabVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).V21PictureTabVisibility;
        }
        private object get_642_MainPage_V21HighlightTabVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).V21HighlightTabVisibility;
        }
        private object get_643_MainPage_V21CaptureSystemTabVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).V21CaptureSystemTabVisibility;
        }
        private object get_644_MainPage_MenuV21HubTitle(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21HubTitle;
        }
        private object get_645_MainPage_MenuV21ToggleLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21ToggleLabel;
        }
        private object get_646_MainPage_MenuV21CompareLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21CompareLabel;
        }
        private object get_647_MainPage_MenuV21Scenario1Label(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21Scenario1Label;
        }
        private object get_648_MainPage_MenuV21Scenario2Label(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21Scenario2Label;
        }
        private object get_649_MainPage_MenuV21Scenario3Label(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21Scenario3Label;
        }
        private object get_650_MainPage_MenuV21Scenario4Label(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21Scenario4Label;
        }
        private object get_651_MainPage_MenuV21PictureTabLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21PictureTabLabel;
        }
        private object get_652_MainPage_MenuV21HighlightTabLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21HighlightTabLabel;
        }
        private object get_653_MainPage_MenuV21VirtualCameraLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21VirtualCameraLabel;
        }
        private object get_654_MainPage_MenuV21InboxLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21InboxLabel;
        }
        private object get_655_MainPage_MenuV21GuideLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MenuV21GuideLabel;
        }
        private object get_656_MainPage_AccountEntryLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).AccountEntryLabel;
        }
        private object get_657_MainPage_AccountAvatarSource(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).AccountAvatarSource;
        }
        private object get_658_MainPage_RecordShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).RecordShortcutText;
        }
        private object get_659_MainPage_ScreenshotShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ScreenshotShortcutText;
        }
        private object get_660_MainPage_FullscreenShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FullscreenShortcutText;
        }
        private object get_661_MainPage_SidebarShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).SidebarShortcutText;
        }
        private object get_662_MainPage_HudShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).HudShortcutText;
        }
        private object get_663_MainPage_AlwaysOnTopShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).AlwaysOnTopShortcutText;
        }
        private object get_664_MainPage_CompactPreviewShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).CompactPreviewShortcutText;
        }
        private object get_665_MainPage_RefreshShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).RefreshShortcutText;
        }
        private object get_666_MainPage_MuteShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MuteShortcutText;
        }
        private object get_667_MainPage_AdjustmentShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).AdjustmentShortcutText;
        }
        private object get_668_MainPage_MonitoringToolsText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MonitoringToolsText;
        }
        private object get_669_MainPage_SettingsShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).SettingsShortcutText;
        }
        private object get_670_MainPage_LogsShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).LogsShortcutText;
        }
        private object get_671_MainPage_ShortcutsShortcutText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ShortcutsShortcutText;
        }
        private object get_672_MainPage_ObsConflictTitle(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ObsConflictTitle;
        }
        private object get_673_MainPage_PreemptObsLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PreemptObsLabel;
        }
        private object get_674_MainPage_DismissTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).DismissTooltip;
        }
        private object get_675_MainPage_ObsConflictBannerVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ObsConflictBannerVisibility;
        }
        private object get_676_MainPage_FourKUsb3GuidanceVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FourKUsb3GuidanceVisibility;
        }
        private object get_677_MainPage_FourKUsb3GuidanceBody(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FourKUsb3GuidanceBody;
        }
        private object get_678_MainPage_Recommend4kBannerVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).Recommend4kBannerVisibility;
        }
        private object get_679_MainPage_Recommend4kTitle(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).Recommend4kTitle;
        }
        private object get_680_MainPage_Recommend4kBody(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).Recommend4kBody;
        }
        private object get_681_MainPage_SwitchTo4kLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).SwitchTo4kLabel;
        }
        private object get_682_MainPage_DontShowAgain4kLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).DontShowAgain4kLabel;
        }
        private object get_683_MainPage_Recommend4kDismissTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).Recommend4kDismissTooltip;
        }
        private object get_684_MainPage_FitFillTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FitFillTooltip;
        }
        private object get_685_MainPage_FitFillLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FitFillLabel;
        }
        private object get_686_MainPage_FitFillIcon(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FitFillIcon;
        }
        private object get_687_MainPage_ToolbarVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ToolbarVisibility;
        }
        private object get_688_MainPage_SidebarVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).SidebarVisibility;
        }
        private object get_689_MainPage_SignalDotColor(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).SignalDotColor;
        }
        private object get_690_MainPage_CaptureStatusAutomationName(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).CaptureStatusAutomationName;
        }
        private object get_691_MainPage_IsRecordButtonEnabled(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).IsRecordButtonEnabled;
        }
        private object get_692_MainPage_LiveRecordingPillVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).LiveRecordingPillVisibility;
        }
        private object get_693_MainPage_FinalizingRecordingPillVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FinalizingRecordingPillVisibility;
        }
        private object get_694_MainPage_FinalizingRecordingLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FinalizingRecordingLabel;
        }
        private object get_695_MainPage_RecordIcon(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).RecordIcon;
        }
        private object get_696_MainPage_RecordButtonText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).RecordButtonText;
        }
        private object get_697_MainPage_IsSingleViewMode(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).IsSingleViewMode;
        }
        private object get_698_MainPage_SingleViewVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).SingleViewVisibility;
        }
        private object get_699_MainPage_ToolbarPririliaLinkVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ToolbarPririliaLinkVisibility;
        }
        private object get_700_MainPage_AudioToolbarVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).AudioToolbarVisibility;
        }
        private object get_701_MainPage_ToolbarGifVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ToolbarGifVisibility;
        }
        private object get_702_MainPage_DirectorViewVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).DirectorViewVisibility;
        }
        private object get_703_MainPage_SingleViewModeLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).SingleViewModeLabel;
        }
        private object get_704_MainPage_DirectorModeLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).DirectorModeLabel;
        }
        private object get_705_MainPage_DirectorProgramToolsLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).DirectorProgramToolsLabel;
        }
        private object get_706_MainPage_DirectorProgramToolsTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).DirectorProgramToolsTooltip;
        }
        private object get_707_MainPage_PauseIcon(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PauseIcon;
        }
        private object get_708_MainPage_PauseButtonText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PauseButtonText;
        }
        private object get_709_MainPage_RecordingButtonVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).RecordingButtonVisibility;
        }
        private object get_710_MainPage_HighlightIcon(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).HighlightIcon;
        }
        private object get_711_MainPage_HighlightIconColor(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).HighlightIconColor;
        }
        private object get_712_MainPage_HighlightGuideVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).HighlightGuideVisibility;
        }
        private object get_713_MainPage_GuideTitle(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).GuideTitle;
        }
        private object get_714_MainPage_GuideBody(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).GuideBody;
        }
        private object get_715_MainPage_GuideStepIcon(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).GuideStepIcon;
        }
        private object get_716_MainPage_GuideActionLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).GuideActionLabel;
        }
        private object get_717_MainPage_GuideSkipLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).GuideSkipLabel;
        }
        private object get_718_MainPage_RecordingPauseIndicator(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).RecordingPauseIndicator;
        }
        private object get_719_MainPage_MuteIcon(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MuteIcon;
        }
        private object get_720_MainPage_VolumeIcon(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).VolumeIcon;
        }
        private object get_721_MainPage_VolumeLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).VolumeLabel;
        }
        private object get_722_MainPage_AudioToolbarIcon(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).AudioToolbarIcon;
        }
        private object get_723_MainPage_AudioToolbarLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).AudioToolbarLabel;
        }
        private object get_724_MainPage_MuteToggleLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MuteToggleLabel;
        }
        private object get_725_MainPage_VolumeTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).VolumeTooltip;
        }
        private object get_726_MainPage_VolumeFlyoutTitle(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).VolumeFlyoutTitle;
        }
        private object get_727_MainPage_VolumeFlyoutHint(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).VolumeFlyoutHint;
        }
        private object get_728_MainPage_ModeStatusText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ModeStatusText;
        }
        private object get_729_MainPage_ModeStatusColor(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ModeStatusColor;
        }
        private object get_730_MainPage_ModeSwitchText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ModeSwitchText;
        }
        private object get_731_MainPage_IsFullRecordingMode(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).IsFullRecordingMode;
        }
        private object get_732_MainPage_IsSilentReplayMode(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).IsSilentReplayMode;
        }
        private object get_733_MainPage_ReplayButtonText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ReplayButtonText;
        }
        private object get_734_MainPage_HighlightToggleLabel(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).HighlightToggleLabel;
        }
        private object get_735_MainPage_SystemClockText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).SystemClockText;
        }
        private object get_736_MainPage_GameTimerToolbarText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).GameTimerToolbarText;
        }
        private object get_737_MainPage_HasGameTimerToolbar(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).HasGameTimerToolbar;
        }
        private object get_738_MainPage_HighlightStatusText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).HighlightStatusText;
        }
        private object get_739_MainPage_HighlightStatusColor(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).HighlightStatusColor;
        }
        private object get_740_MainPage_HasHighlightStatus(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).HasHighlightStatus;
        }
        private object get_741_MainPage_HealthGradeText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).HealthGradeText;
        }
        private object get_742_MainPage_HealthGradeColor(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).HealthGradeColor;
        }
        private object get_743_MainPage_ResolutionText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).ResolutionText;
        }
        private object get_744_MainPage_FpsText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FpsText;
        }
        private object get_745_MainPage_FourKBadgeVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FourKBadgeVisibility;
        }
        private object get_746_MainPage_FourKBadgeText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FourKBadgeText;
        }
        private object get_747_MainPage_FpsColor(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).FpsColor;
        }
        private object get_748_MainPage_LinkStatisticsButtonVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).LinkStatisticsButtonVisibility;
        }
        private object get_749_MainPage_LinkStatisticsSummary(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).LinkStatisticsSummary;
        }
        private object get_750_MainPage_LinkStatisticsAutomationName(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).LinkStatisticsAutomationName;
        }
        private object get_751_MainPage_StandardDeviceSelectorVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).StandardDeviceSelectorVisibility;
        }
        private object get_752_MainPage_PhoneSourceIdentityVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneSourceIdentityVisibility;
        }
        private object get_753_MainPage_StopSingleSourceButtonVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).StopSingleSourceButtonVisibility;
        }
        private object get_754_MainPage_StopSingleSourceTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).StopSingleSourceTooltip;
        }
        private object get_755_MainPage_CanSelectSingleViewDevice(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).CanSelectSingleViewDevice;
        }
        private object get_756_MainPage_PhoneControlVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneControlVisibility;
        }
        private object get_757_MainPage_PhoneControlBadgeVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneControlBadgeVisibility;
        }
        private object get_758_MainPage_PhoneControlBadgeDetailsVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneControlBadgeDetailsVisibility;
        }
        private object get_759_MainPage_PhoneWifiWarningVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneWifiWarningVisibility;
        }
        private object get_760_MainPage_PhoneSourceTransportText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneSourceTransportText;
        }
        private object get_761_MainPage_PhoneSourceControlOwnerText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneSourceControlOwnerText;
        }
        private object get_762_MainPage_PhoneSourceControlHealthVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneSourceControlHealthVisibility;
        }
        private object get_763_MainPage_PhoneSourceIdentityText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneSourceIdentityText;
        }
        private object get_764_MainPage_PhoneSourceIdentityTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneSourceIdentityTooltip;
        }
        private object get_765_MainPage_PhoneSourceAudioText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneSourceAudioText;
        }
        private object get_766_MainPage_PhoneSourceEntryText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneSourceEntryText;
        }
        private object get_767_MainPage_PhoneSourceStatusBadgeText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneSourceStatusBadgeText;
        }
        private object get_768_MainPage_PhoneSourceStatusBadgeVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneSourceStatusBadgeVisibility;
        }
        private object get_769_MainPage_PhoneSourceEntryTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneSourceEntryTooltip;
        }
        private object get_770_MainPage_AndroidPhoneSourceButtonGlyph(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).AndroidPhoneSourceButtonGlyph;
        }
        private object get_771_MainPage_AndroidPhoneSourceButtonBrush(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).AndroidPhoneSourceButtonBrush;
        }
        private object get_772_MainPage_PhoneControlStatusText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneControlStatusText;
        }
        private object get_773_MainPage_PhoneControlToastText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneControlToastText;
        }
        private object get_774_MainPage_PhoneWifiWarningText(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneWifiWarningText;
        }
        private object get_775_MainPage_MinimizePhoneHintTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).MinimizePhoneHintTooltip;
        }
        private object get_776_MainPage_DismissPhoneHintTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).DismissPhoneHintTooltip;
        }
        private object get_777_MainPage_PhoneBackTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneBackTooltip;
        }
        private object get_778_MainPage_PhoneHomeTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneHomeTooltip;
        }
        private object get_779_MainPage_PhoneRecentTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneRecentTooltip;
        }
        private object get_780_MainPage_PhoneVolumeDownTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).PhoneVolumeDownTooltip;
        }
    }
}

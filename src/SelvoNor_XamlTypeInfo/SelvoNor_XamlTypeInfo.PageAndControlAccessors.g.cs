using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;


namespace SelvoNor.SelvoNor_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        
        private object
        get_616_MainPage_DirectorProgramToolsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).DirectorProgramToolsLabel);
        }

        private object
        get_617_MainPage_DirectorProgramToolsTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).DirectorProgramToolsTooltip);
        }

        private object
        get_618_MainPage_PauseIcon(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PauseIcon);
        }

        private object
        get_619_MainPage_PauseButtonText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PauseButtonText);
        }

        private object
        get_620_MainPage_RecordingButtonVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).RecordingButtonVisibility);
        }

        private object
        get_621_MainPage_HighlightIcon(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HighlightIcon);
        }

        private object
        get_622_MainPage_HighlightIconColor(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HighlightIconColor);
        }

        private object
        get_623_MainPage_HighlightGuideVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HighlightGuideVisibility);
        }

        private object
        get_624_MainPage_GuideTitle(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).GuideTitle);
        }

        private object
        get_625_MainPage_GuideBody(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).GuideBody);
        }

        private object
        get_626_MainPage_GuideStepIcon(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).GuideStepIcon);
        }

        private object
        get_627_MainPage_GuideActionLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).GuideActionLabel);
        }

        private object
        get_628_MainPage_GuideSkipLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).GuideSkipLabel);
        }

        private object
        get_629_MainPage_RecordingPauseIndicator(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).RecordingPauseIndicator);
        }

        private object
        get_630_MainPage_MuteIcon(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MuteIcon);
        }

        private object
        get_631_MainPage_VolumeIcon(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).VolumeIcon);
        }

        private object
        get_632_MainPage_VolumeLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).VolumeLabel);
        }

        private object
        get_633_MainPage_AudioToolbarIcon(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).AudioToolbarIcon);
        }

        private object
        get_634_MainPage_AudioToolbarLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).AudioToolbarLabel);
        }

        private object
        get_635_MainPage_MuteToggleLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MuteToggleLabel);
        }

        private object
        get_636_MainPage_VolumeTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).VolumeTooltip);
        }

        private object
        get_637_MainPage_VolumeFlyoutTitle(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).VolumeFlyoutTitle);
        }

        private object
        get_638_MainPage_VolumeFlyoutHint(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).VolumeFlyoutHint);
        }

        private object
        get_639_MainPage_ModeStatusText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ModeStatusText);
        }

        private object
        get_640_MainPage_ModeStatusColor(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ModeStatusColor);
        }

        private object
        get_641_MainPage_ModeSwitchText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ModeSwitchText);
        }

        private object
        get_642_MainPage_IsFullRecordingMode(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).IsFullRecordingMode);
        }

        private object
        get_643_MainPage_IsSilentReplayMode(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).IsSilentReplayMode);
        }

        private object
        get_644_MainPage_ReplayButtonText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ReplayButtonText);
        }

        private object
        get_645_MainPage_HighlightToggleLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HighlightToggleLabel);
        }

        private object
        get_646_MainPage_SystemClockText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).SystemClockText);
        }

        private object
        get_647_MainPage_GameTimerToolbarText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).GameTimerToolbarText);
        }

        private object
        get_648_MainPage_HasGameTimerToolbar(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HasGameTimerToolbar);
        }

        private object
        get_649_MainPage_HighlightStatusText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HighlightStatusText);
        }

        private object
        get_650_MainPage_HighlightStatusColor(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HighlightStatusColor);
        }

        private object
        get_651_MainPage_HasHighlightStatus(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HasHighlightStatus);
        }

        private object
        get_652_MainPage_HealthGradeText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HealthGradeText);
        }

        private object
        get_653_MainPage_HealthGradeColor(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HealthGradeColor);
        }

        private object
        get_654_MainPage_ResolutionText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ResolutionText);
        }

        private object
        get_655_MainPage_FpsText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).FpsText);
        }

        private object
        get_656_MainPage_FourKBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).FourKBadgeVisibility);
        }

        private object
        get_657_MainPage_FourKBadgeText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).FourKBadgeText);
        }

        private object
        get_658_MainPage_FpsColor(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).FpsColor);
        }

        private object
        get_659_MainPage_LinkStatisticsButtonVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).LinkStatisticsButtonVisibility);
        }

        private object
        get_660_MainPage_LinkStatisticsSummary(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).LinkStatisticsSummary);
        }

        private object
        get_661_MainPage_LinkStatisticsAutomationName(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).LinkStatisticsAutomationName);
        }

        private object
        get_662_MainPage_StandardDeviceSelectorVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).StandardDeviceSelectorVisibility);
        }

        private object
        get_663_MainPage_PhoneSourceIdentityVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneSourceIdentityVisibility);
        }

        private object
        get_664_MainPage_CanSelectSingleViewDevice(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).CanSelectSingleViewDevice);
        }

        private object
        get_665_MainPage_PhoneControlVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneControlVisibility);
        }

        private object
        get_666_MainPage_PhoneControlBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneControlBadgeVisibility);
        }

        private object
        get_667_MainPage_PhoneControlBadgeDetailsVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneControlBadgeDetailsVisibility);
        }

        private object
        get_668_MainPage_PhoneWifiWarningVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneWifiWarningVisibility);
        }

        private object
        get_669_MainPage_PhoneSourceTransportText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneSourceTransportText);
        }

        private object
        get_670_MainPage_PhoneSourceControlOwnerText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneSourceControlOwnerText);
        }

        private object
        get_671_MainPage_PhoneSourceControlHealthVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneSourceControlHealthVisibility);
        }

        private object
        get_672_MainPage_PhoneSourceIdentityText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneSourceIdentityText);
        }

        private object
        get_673_MainPage_PhoneSourceIdentityTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneSourceIdentityTooltip);
        }

        private object
        get_674_MainPage_PhoneSourceAudioText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneSourceAudioText);
        }

        private object
        get_675_MainPage_PhoneSourceEntryText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneSourceEntryText);
        }

        private object
        get_676_MainPage_PhoneSourceStatusBadgeText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneSourceStatusBadgeText);
        }

        private object
        get_677_MainPage_PhoneSourceStatusBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneSourceStatusBadgeVisibility);
        }

        private object
        get_678_MainPage_PhoneSourceEntryTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneSourceEntryTooltip);
        }

        private object
        get_679_MainPage_AndroidPhoneSourceButtonGlyph(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).AndroidPhoneSourceButtonGlyph);
        }

        private object
        get_680_MainPage_AndroidPhoneSourceButtonBrush(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).AndroidPhoneSourceButtonBrush);
        }

        private object
        get_681_MainPage_PhoneControlStatusText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneControlStatusText);
        }

        private object
        get_682_MainPage_PhoneControlToastText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneControlToastText);
        }

        private object
        get_683_MainPage_PhoneWifiWarningText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneWifiWarningText);
        }

        private object
        get_684_MainPage_MinimizePhoneHintTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MinimizePhoneHintTooltip);
        }

        private object
        get_685_MainPage_DismissPhoneHintTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).DismissPhoneHintTooltip);
        }

        private object
        get_686_MainPage_PhoneBackTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneBackTooltip);
        }

        private object
        get_687_MainPage_PhoneHomeTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneHomeTooltip);
        }

        private object
        get_688_MainPage_PhoneRecentTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneRecentTooltip);
        }

        private object
        get_689_MainPage_PhoneVolumeDownTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneVolumeDownTooltip);
        }

        private object
        get_690_MainPage_PhoneVolumeUpTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhoneVolumeUpTooltip);
        }

        private object
        get_691_MainPage_PhonePowerTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PhonePowerTooltip);
        }

        private object
        get_692_MainPage_PreviewStretch(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PreviewStretch);
        }

        private object
        get_693_MainPage_CompactDragRegionAccess(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).CompactDragRegionAccess);
        }

        private object
        get_694_MainPage_BrandBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).BrandBadgeVisibility);
        }

        private object
        get_695_MenuBar_Items(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.MenuBar)instance).Items);
        }

        private object
        get_696_MenuBarItem_Items(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.MenuBarItem)instance).Items);
        }

        private object
        get_697_MenuBarItem_Title(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.MenuBarItem)instance).Title);
        }
        private void
        set_697_MenuBarItem_Title(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.MenuBarItem)instance).Title = (global::System.String)Value;
        }
        private object
        get_698_MicaBackdrop_Kind(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Media.MicaBackdrop)instance).Kind);
        }
        private void
        set_698_MicaBackdrop_Kind(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.MicaBackdrop)instance).Kind = (global::Microsoft.UI.Composition.SystemBackdrops.MicaKind)Value;
        }

        private object
        get_699_MainWindow_HubFirmwareMenuLabel(object instance)
        {
            return (object)(((global::SelvoNor.MainWindow)instance).HubFirmwareMenuLabel);
        }

        private object
        get_700_MainWindow_IsCompactPreviewMode(object instance)
        {
            return (object)(((global::SelvoNor.MainWindow)instance).IsCompactPreviewMode);
        }

        private object
        get_701_MainWindow_IsCompactPreviewPinned(object instance)
        {
            return (object)(((global::SelvoNor.MainWindow)instance).IsCompactPreviewPinned);
        }

        private object
        get_702_MainWindow_ViewModel(object instance)
        {
            return (object)(((global::SelvoNor.MainWindow)instance).ViewModel);
        }

        private object
        get_703_MainWindow_RootPageAccess(object instance)
        {
            return (object)(((global::SelvoNor.MainWindow)instance).RootPageAccess);
        }
        private object
        get_704_ProgressRing_IsActive(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive);
        }
        private void
        set_704_ProgressRing_IsActive(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive = (global::System.Boolean)Value;
        }
        private object
        get_705_ProgressRing_IsIndeterminate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate);
        }
        private void
        set_705_ProgressRing_IsIndeterminate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate = (global::System.Boolean)Value;
        }
        private object
        get_706_ProgressRing_Maximum(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum);
        }
        private void
        set_706_ProgressRing_Maximum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum = (global::System.Double)Value;
        }
        private object
        get_707_ProgressRing_Minimum(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum);
        }
        private void
        set_707_ProgressRing_Minimum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum = (global::System.Double)Value;
        }
        private object
        get_708_ProgressRing_TemplateSettings(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).TemplateSettings);
        }
        private object
        get_709_ProgressRing_Value(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value);
        }
        private void
        set_709_ProgressRing_Value(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value = (global::System.Double)Value;
        }
        private object
        get_710_WebView2_CanGoBack(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.WebView2)instance).CanGoBack);
        }
        private void
        set_710_WebView2_CanGoBack(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).CanGoBack = (global::System.Boolean)Value;
        }
        private object
        get_711_WebView2_CanGoForward(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.WebView2)instance).CanGoForward);
        }
        private void
        set_711_WebView2_CanGoForward(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).CanGoForward = (global::System.Boolean)Value;
        }
        private object
        get_712_WebView2_CoreWebView2(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.WebView2)instance).CoreWebView2);
        }
        private object
        get_713_WebView2_DefaultBackgroundColor(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.WebView2)instance).DefaultBackgroundColor);
        }
        private void
        set_713_WebView2_DefaultBackgroundColor(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).DefaultBackgroundColor = (global::Windows.UI.Color)Value;
        }
        private object
        get_714_WebView2_Source(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.WebView2)instance).Source);
        }
        private void
        set_714_WebView2_Source(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.WebView2)instance).Source = (global::System.Uri)Value;
        }
        private object
        get_715_AccountCenterDialog_AuthenticationRequest(object instance)
        {
            return (object)(((global::SelvoNor.Views.AccountCenterDialog)instance).AuthenticationRequest);
        }

        private object
        get_716_AccountCenterDialog_AuthenticationCompleted(object instance)
        {
            return (object)(((global::SelvoNor.Views.AccountCenterDialog)instance).AuthenticationCompleted);
        }

        private object
        get_717_AccountCenterDialog_MembershipComparisonRequested(object instance)
        {
            return (object)(((global::SelvoNor.Views.AccountCenterDialog)instance).MembershipComparisonRequested);
        }

        private object
        get_718_AccountCenterDialog_MembershipMetadataDetailsName(object instance)
        {
            return (object)(((global::SelvoNor.Views.AccountCenterDialog)instance).MembershipMetadataDetailsName);
        }
        private object
        get_719_InfoBar_Content(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Content);
        }
        private void
        set_719_InfoBar_Content(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Content = (global::System.Object)Value;
        }
        private object
        get_720_InfoBar_IsOpen(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsOpen);
        }
        private void
        set_720_InfoBar_IsOpen(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsOpen = (global::System.Boolean)Value;
        }
        private object
        get_721_InfoBar_IsClosable(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable);
        }
        private void
        set_721_InfoBar_IsClosable(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable = (global::System.Boolean)Value;
        }
        private object
        get_722_InfoBar_Severity(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Severity);
        }
        private void
        set_722_InfoBar_Severity(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Severity = (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)Value;
        }
        private object
        get_723_InfoBar_ActionButton(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton);
        }
        private void
        set_723_InfoBar_ActionButton(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton = (global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)Value;
        }
        private object
        get_724_InfoBar_CloseButtonCommand(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand);
        }
        private void
        set_724_InfoBar_CloseButtonCommand(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object
        get_725_InfoBar_CloseButtonCommandParameter(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter);
        }
        private void
        set_725_InfoBar_CloseButtonCommandParameter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter = (global::System.Object)Value;
        }
        private object
        get_726_InfoBar_CloseButtonStyle(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle);
        }
        private void
        set_726_InfoBar_CloseButtonStyle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private object
        get_727_InfoBar_ContentTemplate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate);
        }
        private void
        set_727_InfoBar_ContentTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object
        get_728_InfoBar_IconSource(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource);
        }
        private void
        set_728_InfoBar_IconSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
        }
        private object
        get_729_InfoBar_IsIconVisible(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible);
        }
        private void
        set_729_InfoBar_IsIconVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible = (global::System.Boolean)Value;
        }
        private object
        get_730_InfoBar_Message(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message);
        }
        private void
        set_730_InfoBar_Message(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message = (global::System.String)Value;
        }
        private object
        get_731_InfoBar_TemplateSettings(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).TemplateSettings);
        }
        private object
        get_732_InfoBar_Title(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title);
        }
        private void
        set_732_InfoBar_Title(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title = (global::System.String)Value;
        }
        private object
        get_733_SelectorBar_Items(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.SelectorBar)instance).Items);
        }
        private object
        get_734_ItemContainer_Child(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).Child);
        }
        private void
        set_734_ItemContainer_Child(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).Child = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object
        get_735_SelectorBarItem_Icon(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.SelectorBarItem)instance).Icon);
        }
        private void
        set_735_SelectorBarItem_Icon(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SelectorBarItem)instance).Icon = (global::Microsoft.UI.Xaml.Controls.IconElement)Value;
        }
        private object
        get_736_SelectorBarItem_Text(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.SelectorBarItem)instance).Text);
        }
        private void
        set_736_SelectorBarItem_Text(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SelectorBarItem)instance).Text = (global::System.String)Value;
        }
        private object
        get_737_ItemContainer_IsSelected(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).IsSelected);
        }
        private void
        set_737_ItemContainer_IsSelected(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).IsSelected = (global::System.Boolean)Value;
        }
        private object
        get_738_SelectorBar_SelectedItem(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.SelectorBar)instance).SelectedItem);
        }
        private void
        set_738_SelectorBar_SelectedItem(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SelectorBar)instance).SelectedItem = (global::Microsoft.UI.Xaml.Controls.SelectorBarItem)Value;
        }

        private object
        get_739_TabView_TabItems(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItems);
        }

        private object
        get_740_TabView_IsAddTabButtonVisible(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).IsAddTabButtonVisible);
        }
        private void
        set_740_TabView_IsAddTabButtonVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).IsAddTabButtonVisible = (global::System.Boolean)Value;
        }
        private object
        get_741_TabView_CanDragTabs(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanDragTabs);
        }
        private void
        set_741_TabView_CanDragTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanDragTabs = (global::System.Boolean)Value;
        }
        private object
        get_742_TabView_CanReorderTabs(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanReorderTabs);
        }
        private void
        set_742_TabView_CanReorderTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanReorderTabs = (global::System.Boolean)Value;
        }
        private object
        get_743_TabView_TabWidthMode(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabWidthMode);
        }
        private void
        set_743_TabView_TabWidthMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabWidthMode = (global::Microsoft.UI.Xaml.Controls.TabViewWidthMode)Value;
        }
        private object
        get_744_TabView_AddTabButtonCommand(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommand);
        }
        private void
        set_744_TabView_AddTabButtonCommand(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object
        get_745_TabView_AddTabButtonCommandParameter(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommandParameter);
        }
        private void
        set_745_TabView_AddTabButtonCommandParameter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommandParameter = (global::System.Object)Value;
        }
        private object
        get_746_TabView_AllowDropTabs(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).AllowDropTabs);
        }
        private void
        set_746_TabView_AllowDropTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AllowDropTabs = (global::System.Boolean)Value;
        }
        private object
        get_747_TabView_CanTearOutTabs(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanTearOutTabs);
        }
        private void
        set_747_TabView_CanTearOutTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanTearOutTabs = (global::System.Boolean)Value;
        }
        private object
        get_748_TabView_CloseButtonOverlayMode(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).CloseButtonOverlayMode);
        }
        private void
        set_748_TabView_CloseButtonOverlayMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CloseButtonOverlayMode = (global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode)Value;
        }
        private object
        get_749_TabView_SelectedIndex(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).SelectedIndex);
        }
        private void
        set_749_TabView_SelectedIndex(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).SelectedIndex = (global::System.Int32)Value;
        }
        private object
        get_750_TabView_SelectedItem(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).SelectedItem);
        }
        private void
        set_750_TabView_SelectedItem(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).SelectedItem = (global::System.Object)Value;
        }
        private object
        get_751_TabView_TabItemTemplate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemTemplate);
        }
        private void
        set_751_TabView_TabItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object
        get_752_TabView_TabItemTemplateSelector(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemTemplateSelector);
        }
    }
}

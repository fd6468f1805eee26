#pragma warning disable 1591

namespace SelvoNor.SelvoNor_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for(int i=0; i < _typeNameTable.Length; i++)
            {
                if(global::System.String.CompareOrdinal(_typeNameTable[i], typeName) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for(int i=0; i < _typeTable.Length; i++)
            {
                if(type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private object Activate_0_XamlControlsResources() { return new global::Microsoft.UI.Xaml.Controls.XamlControlsResources(); }

        private object Activate_4_AcrylicBrush() { return new global::Microsoft.UI.Xaml.Media.AcrylicBrush(); }

        private object Activate_13_BoolToVisibilityConverter() { return new global::BoolToVisibilityConverter(); }

        private object Activate_14_StatusToColorConverter() { return new global::StatusToColorConverter(); }

        private object Activate_15_AudioSyncPanel() { return new global::SelvoNor.Controls.AudioSyncPanel(); }

        private object Activate_17_AudioService() { return new global::SelvoNor.Services.AudioService(); }

        private object Activate_18_CompositionGuides() { return new global::SelvoNor.Controls.CompositionGuides(); }

        private object Activate_22_CountdownOverlay() { return new global::SelvoNor.Controls.CountdownOverlay(); }

        private object Activate_23_HudOverlay() { return new global::SelvoNor.Controls.HudOverlay(); }

        private object Activate_27_MainViewModel() { return new global::SelvoNor.ViewModels.MainViewModel(); }

        private object Activate_31_ProgressRing() { return new global::Microsoft.UI.Xaml.Controls.ProgressRing(); }

        private object Activate_36_Expander() { return new global::Microsoft.UI.Xaml.Controls.Expander(); }

        private object Activate_43_PririliaLinkConnectionGuide() { return new global::SelvoNor.Controls.PririliaLinkConnectionGuide(); }

        private object Activate_44_PririliaLinkUsbDevicesPanel() { return new global::SelvoNor.Controls.PririliaLinkUsbDevicesPanel(); }

        private object Activate_45_SplitButton() { return new global::Microsoft.UI.Xaml.Controls.SplitButton(); }

        private object Activate_48_PerformanceAdviceBanner() { return new global::SelvoNor.Controls.PerformanceAdviceBanner(); }

        private object Activate_49_PreviewPanel() { return new global::SelvoNor.Controls.PreviewPanel(); }

        private object Activate_50_ProColorStudioControl() { return new global::SelvoNor.Controls.ProColorStudioControl(); }

        private object Activate_51_V21CaptureQuickCardsPanel() { return new global::SelvoNor.Controls.V21CaptureQuickCardsPanel(); }

        private object Activate_52_WrapPanel() { return new global::SelvoNor.Controls.WrapPanel(); }

        private object Activate_54_ItemsRepeater() { return new global::Microsoft.UI.Xaml.Controls.ItemsRepeater(); }

        private object Activate_57_ItemCollectionTransitionProvider() { return new global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider(); }

        private object Activate_59_StackLayout() { return new global::Microsoft.UI.Xaml.Controls.StackLayout(); }

        private object Activate_60_VirtualizingLayout() { return new global::Microsoft.UI.Xaml.Controls.VirtualizingLayout(); }

        private object Activate_63_ProgressBar() { return new global::Microsoft.UI.Xaml.Controls.ProgressBar(); }

        private object Activate_66_VideoEnhancementControls() { return new global::SelvoNor.Controls.VideoEnhancementControls(); }

        private object Activate_67_RadioButtons() { return new global::Microsoft.UI.Xaml.Controls.RadioButtons(); }

        private object Activate_69_SidebarPanel() { return new global::SelvoNor.Controls.SidebarPanel(); }

        private object Activate_70_List() { return new global::System.Collections.Generic.List<string>(); }

        private object Activate_72_SleepOverlay() { return new global::SelvoNor.Controls.SleepOverlay(); }

        private object Activate_73_SourceOutputBar() { return new global::SelvoNor.Controls.SourceOutputBar(); }

        private object Activate_74_SourceSwitchSuggestionBanner() { return new global::SelvoNor.Controls.SourceSwitchSuggestionBanner(); }

        private object Activate_75_ToastNotification() { return new global::SelvoNor.Controls.ToastNotification(); }

        private object Activate_77_MainPage() { return new global::SelvoNor.Views.MainPage(); }

        private object Activate_80_MenuBar() { return new global::Microsoft.UI.Xaml.Controls.MenuBar(); }

        private object Activate_82_MenuBarItem() { return new global::Microsoft.UI.Xaml.Controls.MenuBarItem(); }

        private object Activate_85_MicaBackdrop() { return new global::Microsoft.UI.Xaml.Media.MicaBackdrop(); }

        private object Activate_88_MainWindow() { return new global::MainWindow(); }

        private object Activate_90_AboutDialog() { return new global::SelvoNor.Views.AboutDialog(); }

        private object Activate_92_WebView2() { return new global::Microsoft.UI.Xaml.Controls.WebView2(); }

        private object Activate_97_InfoBar() { return new global::Microsoft.UI.Xaml.Controls.InfoBar(); }

        private object Activate_101_InfoBarTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings(); }

        private object Activate_102_SelectorBar() { return new global::Microsoft.UI.Xaml.Controls.SelectorBar(); }

        private object Activate_104_SelectorBarItem() { return new global::Microsoft.UI.Xaml.Controls.SelectorBarItem(); }

        private object Activate_105_ItemContainer() { return new global::Microsoft.UI.Xaml.Controls.ItemContainer(); }

        private object Activate_108_TabView() { return new global::Microsoft.UI.Xaml.Controls.TabView(); }

        private object Activate_111_PririliaLinkConnectionStatistics() { return new global::SelvoNor.Views.PririliaLinkConnectionStatistics(); }

        private object Activate_112_TabViewItem() { return new global::Microsoft.UI.Xaml.Controls.TabViewItem(); }

        private object Activate_114_TabViewItemTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings(); }

        private object Activate_115_NumberBox() { return new global::Microsoft.UI.Xaml.Controls.NumberBox(); }

        private object Activate_123_ForceUpdateDialog() { return new global::SelvoNor.Views.ForceUpdateDialog(); }

        private object Activate_124_MyTicketsPanel() { return new global::SelvoNor.Views.MyTicketsPanel(); }

        private object Activate_125_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Views.TicketRowVm>(); }

        private object Activate_126_Collection() { return new global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.TicketRowVm>(); }

        private object Activate_127_TicketRowVm() { return new global::SelvoNor.Views.TicketRowVm(); }

        private object Activate_130_List() { return new global::System.Collections.Generic.List<global::System.IO.FileInfo>(); }

        private object Activate_140_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Views.HighlightEventDisplay>(); }

        private object Activate_141_Collection() { return new global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.HighlightEventDisplay>(); }

        private object Activate_142_HighlightEventDisplay() { return new global::SelvoNor.Views.HighlightEventDisplay(); }

        private object Activate_147_V21SidebarTabBar() { return new global::SelvoNor.Controls.V21SidebarTabBar(); }

        private object Activate_148_V21HighlightGuideSidebarPanel() { return new global::SelvoNor.Controls.V21HighlightGuideSidebarPanel(); }

        private object Activate_149_V21PictureSidebarPanel() { return new global::SelvoNor.Controls.V21PictureSidebarPanel(); }

        private object Activate_150_MonitorAnalysisOverlay() { return new global::SelvoNor.Controls.MonitorAnalysisOverlay(); }

        private object Activate_152_V21ToolbarPill() { return new global::SelvoNor.Controls.V21ToolbarPill(); }

        private object Activate_153_RadioMenuFlyoutItem() { return new global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem(); }

        private object Activate_161_ShortcutsHelpDialog() { return new global::SelvoNor.Views.ShortcutsHelpDialog(); }

        private object Activate_164_TroubleshootDialog() { return new global::SelvoNor.Views.TroubleshootDialog(); }

        private object Activate_167_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Views.UserKeywordDisplay>(); }

        private object Activate_168_Collection() { return new global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.UserKeywordDisplay>(); }

        private object Activate_169_UserKeywordDisplay() { return new global::SelvoNor.Views.UserKeywordDisplay(); }

        private object Activate_170_TreeViewNode() { return new global::Microsoft.UI.Xaml.Controls.TreeViewNode(); }

        private void StaticInitializer_0_XamlControlsResources() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle); }

        private void StaticInitializer_4_AcrylicBrush() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Media.AcrylicBrush).TypeHandle); }

        private void StaticInitializer_6_Color() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle); }

        private void StaticInitializer_7_ValueType() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle); }

        private void StaticInitializer_9_Nullable() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<double>).TypeHandle); }

        private void StaticInitializer_10_TimeSpan() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.TimeSpan).TypeHandle); }

        private void StaticInitializer_11_Thickness() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle); }

        private void StaticInitializer_12_CornerRadius() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.CornerRadius).TypeHandle); }

        private void StaticInitializer_13_BoolToVisibilityConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::BoolToVisibilityConverter).TypeHandle); }

        private void StaticInitializer_14_StatusToColorConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StatusToColorConverter).TypeHandle); }

        private void StaticInitializer_15_AudioSyncPanel() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.AudioSyncPanel).TypeHandle); }

        private void StaticInitializer_17_AudioService() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Services.AudioService).TypeHandle); }

        private void StaticInitializer_18_CompositionGuides() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.CompositionGuides).TypeHandle); }

        private void StaticInitializer_22_CountdownOverlay() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.CountdownOverlay).TypeHandle); }

        private void StaticInitializer_23_HudOverlay() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.HudOverlay).TypeHandle); }

        private void StaticInitializer_27_MainViewModel() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.ViewModels.MainViewModel).TypeHandle); }

        private void StaticInitializer_28_ObservableObject() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.Mvvm.ComponentModel.ObservableObject).TypeHandle); }

        private void StaticInitializer_31_ProgressRing() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing).TypeHandle); }

        private void StaticInitializer_33_ProgressRingTemplateSettings() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings).TypeHandle); }

        private void StaticInitializer_35_InviteFriendsPanel() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.InviteFriendsPanel).TypeHandle); }

        private void StaticInitializer_36_Expander() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Expander).TypeHandle); }

        private void StaticInitializer_38_ExpandDirection() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ExpandDirection).TypeHandle); }

        private void StaticInitializer_39_Enum() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle); }

        private void StaticInitializer_42_ExpanderTemplateSettings() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings).TypeHandle); }

        private void StaticInitializer_43_PririliaLinkConnectionGuide() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.PririliaLinkConnectionGuide).TypeHandle); }

        private void StaticInitializer_44_PririliaLinkUsbDevicesPanel() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.PririliaLinkUsbDevicesPanel).TypeHandle); }

        private void StaticInitializer_45_SplitButton() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.SplitButton).TypeHandle); }

        private void StaticInitializer_47_ICommand() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Windows.Input.ICommand).TypeHandle); }

        private void StaticInitializer_48_PerformanceAdviceBanner() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.PerformanceAdviceBanner).TypeHandle); }

        private void StaticInitializer_49_PreviewPanel() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.PreviewPanel).TypeHandle); }

        private void StaticInitializer_50_ProColorStudioControl() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.ProColorStudioControl).TypeHandle); }

        private void StaticInitializer_51_V21CaptureQuickCardsPanel() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.V21CaptureQuickCardsPanel).TypeHandle); }

        private void StaticInitializer_52_WrapPanel() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.WrapPanel).TypeHandle); }

        private void StaticInitializer_54_ItemsRepeater() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemsRepeater).TypeHandle); }

        private void StaticInitializer_56_Layout() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Layout).TypeHandle); }

        private void StaticInitializer_57_ItemCollectionTransitionProvider() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider).TypeHandle); }

        private void StaticInitializer_58_ItemsSourceView() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemsSourceView).TypeHandle); }

        private void StaticInitializer_59_StackLayout() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.StackLayout).TypeHandle); }

        private void StaticInitializer_60_VirtualizingLayout() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayout).TypeHandle); }

        private void StaticInitializer_62_IndexBasedLayoutOrientation() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation).TypeHandle); }

        private void StaticInitializer_63_ProgressBar() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar).TypeHandle); }

        private void StaticInitializer_65_ProgressBarTemplateSettings() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings).TypeHandle); }

        private void StaticInitializer_66_VideoEnhancementControls() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.VideoEnhancementControls).TypeHandle); }

        private void StaticInitializer_67_RadioButtons() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.RadioButtons).TypeHandle); }

        private void StaticInitializer_68_IList() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<object>).TypeHandle); }

        private void StaticInitializer_69_SidebarPanel() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.SidebarPanel).TypeHandle); }

        private void StaticInitializer_70_List() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.List<string>).TypeHandle); }

        private void StaticInitializer_71_IReadOnlyList() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IReadOnlyList<global::SelvoNor.Controls.LutCardItem>).TypeHandle); }

        private void StaticInitializer_72_SleepOverlay() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.SleepOverlay).TypeHandle); }

        private void StaticInitializer_73_SourceOutputBar() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.SourceOutputBar).TypeHandle); }

        private void StaticInitializer_74_SourceSwitchSuggestionBanner() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.SourceSwitchSuggestionBanner).TypeHandle); }

        private void StaticInitializer_75_ToastNotification() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.ToastNotification).TypeHandle); }

        private void StaticInitializer_76_Byte() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(byte).TypeHandle); }

        private void StaticInitializer_77_MainPage() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.MainPage).TypeHandle); }

        private void StaticInitializer_80_MenuBar() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.MenuBar).TypeHandle); }

        private void StaticInitializer_81_IList() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuBarItem>).TypeHandle); }

        private void StaticInitializer_82_MenuBarItem() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.MenuBarItem).TypeHandle); }

        private void StaticInitializer_83_IList() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>).TypeHandle); }

        private void StaticInitializer_85_MicaBackdrop() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Media.MicaBackdrop).TypeHandle); }

        private void StaticInitializer_87_MicaKind() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Composition.SystemBackdrops.MicaKind).TypeHandle); }

        private void StaticInitializer_88_MainWindow() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MainWindow).TypeHandle); }

        private void StaticInitializer_90_AboutDialog() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.AboutDialog).TypeHandle); }

        private void StaticInitializer_92_WebView2() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.WebView2).TypeHandle); }

        private void StaticInitializer_93_CoreWebView2() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2).TypeHandle); }

        private void StaticInitializer_94_Uri() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Uri).TypeHandle); }

        private void StaticInitializer_95_AccountCenterDialog() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.AccountCenterDialog).TypeHandle); }

        private void StaticInitializer_96_ProAuthenticationRequest() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.ProAuthenticationRequest).TypeHandle); }

        private void StaticInitializer_97_InfoBar() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBar).TypeHandle); }

        private void StaticInitializer_98_InfoBarSeverity() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity).TypeHandle); }

        private void StaticInitializer_101_InfoBarTemplateSettings() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings).TypeHandle); }

        private void StaticInitializer_102_SelectorBar() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.SelectorBar).TypeHandle); }

        private void StaticInitializer_103_IList() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>).TypeHandle); }

        private void StaticInitializer_104_SelectorBarItem() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.SelectorBarItem).TypeHandle); }

        private void StaticInitializer_105_ItemContainer() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemContainer).TypeHandle); }

        private void StaticInitializer_108_TabView() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabView).TypeHandle); }

        private void StaticInitializer_109_TabViewWidthMode() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewWidthMode).TypeHandle); }

        private void StaticInitializer_110_TabViewCloseButtonOverlayMode() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode).TypeHandle); }

        private void StaticInitializer_111_PririliaLinkConnectionStatistics() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.PririliaLinkConnectionStatistics).TypeHandle); }

        private void StaticInitializer_112_TabViewItem() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewItem).TypeHandle); }

        private void StaticInitializer_114_TabViewItemTemplateSettings() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings).TypeHandle); }

        private void StaticInitializer_115_NumberBox() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBox).TypeHandle); }

        private void StaticInitializer_116_NumberBoxSpinButtonPlacementMode() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode).TypeHandle); }

        private void StaticInitializer_117_INumberFormatter2() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2).TypeHandle); }

        private void StaticInitializer_119_NumberBoxValidationMode() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode).TypeHandle); }

        private void StaticInitializer_120_AndroidPhoneSourceDialog() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.AndroidPhoneSourceDialog).TypeHandle); }

        private void StaticInitializer_121_ClaimDialog() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.ClaimDialog).TypeHandle); }

        private void StaticInitializer_122_DiagnoseConsentDialog() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.DiagnoseConsentDialog).TypeHandle); }

        private void StaticInitializer_123_ForceUpdateDialog() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.ForceUpdateDialog).TypeHandle); }

        private void StaticInitializer_124_MyTicketsPanel() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.MyTicketsPanel).TypeHandle); }

        private void StaticInitializer_125_ObservableCollection() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Views.TicketRowVm>).TypeHandle); }

        private void StaticInitializer_126_Collection() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.TicketRowVm>).TypeHandle); }

        private void StaticInitializer_127_TicketRowVm() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.TicketRowVm).TypeHandle); }
    }
}

#pragma warning restore 1591

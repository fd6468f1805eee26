#pragma warning disable 1591

// The generated pieces the kept tables (SelvoNor_XamlTypeInfo.TypeTable.g.cs, .CreateXamlType.g.cs) name and no
// first-commit piece holds: the activators, static initializers and collection adders of the numbering of
// SelvoNor_XamlTypeInfo.TypeTable.g.cs, the member accessors .PageAndControlAccessors.g.cs lacks, CreateXamlMember,
// and the types the XAML now names that the TypeTable.g.cs table lacks (they follow its 154 entries). Members of the value types
// (Color, Thickness, CornerRadius) are read-only here: a setter would only change an unboxed copy.

namespace SelvoNor.SelvoNor_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void MapAdd_0_XamlControlsResources(object instance, object key, object item)
        {
            var collection = (global::System.Collections.Generic.IDictionary<object, object>)instance;
            var newKey = (object)key;
            var newItem = (object)item;
            collection.Add(newKey, newItem);
        }
        private void StaticInitializer_0_XamlControlsResources() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle);
        private void StaticInitializer_4_AcrylicBrush() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Media.AcrylicBrush).TypeHandle);
        private void StaticInitializer_6_Color() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle);
        private void StaticInitializer_7_ValueType() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);
        private void StaticInitializer_9_Nullable() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<double>).TypeHandle);
        private void StaticInitializer_10_TimeSpan() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.TimeSpan).TypeHandle);
        private void StaticInitializer_11_Thickness() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle);
        private void StaticInitializer_12_CornerRadius() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.CornerRadius).TypeHandle);
        private void StaticInitializer_13_BoolToVisibilityConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.BoolToVisibilityConverter).TypeHandle);
        private void StaticInitializer_14_StatusToColorConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.StatusToColorConverter).TypeHandle);
        private void StaticInitializer_15_CompositionGuides() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.CompositionGuides).TypeHandle);
        private void StaticInitializer_20_CountdownOverlay() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.CountdownOverlay).TypeHandle);
        private void StaticInitializer_21_HudOverlay() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.HudOverlay).TypeHandle);
        private void StaticInitializer_24_MainViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.ViewModels.MainViewModel).TypeHandle);
        private void StaticInitializer_25_ObservableObject() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.Mvvm.ComponentModel.ObservableObject).TypeHandle);
        private void StaticInitializer_27_Expander() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Expander).TypeHandle);
        private void StaticInitializer_29_ExpandDirection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ExpandDirection).TypeHandle);
        private void StaticInitializer_30_Enum() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle);
        private void StaticInitializer_33_ExpanderTemplateSettings() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings).TypeHandle);
        private void StaticInitializer_35_PririliaLinkConnectionGuide() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.PririliaLinkConnectionGuide).TypeHandle);
        private void StaticInitializer_36_PririliaLinkUsbDevicesPanel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.PririliaLinkUsbDevicesPanel).TypeHandle);
        private void StaticInitializer_37_PreviewPanel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.PreviewPanel).TypeHandle);
        private void StaticInitializer_38_ItemsRepeater() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemsRepeater).TypeHandle);
        private void StaticInitializer_40_Layout() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Layout).TypeHandle);
        private void StaticInitializer_42_ItemCollectionTransitionProvider() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider).TypeHandle);
        private void StaticInitializer_43_ItemsSourceView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemsSourceView).TypeHandle);
        private void StaticInitializer_44_StackLayout() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.StackLayout).TypeHandle);
        private void StaticInitializer_45_VirtualizingLayout() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayout).TypeHandle);
        private void StaticInitializer_47_IndexBasedLayoutOrientation() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation).TypeHandle);
        private object Activate_48_ProgressBar() => new global::Microsoft.UI.Xaml.Controls.ProgressBar();
        private void StaticInitializer_48_ProgressBar() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar).TypeHandle);
        private void StaticInitializer_50_ProgressBarTemplateSettings() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings).TypeHandle);
        private object Activate_51_VideoEnhancementControls() => new global::SelvoNor.Controls.VideoEnhancementControls();
        private void StaticInitializer_51_VideoEnhancementControls() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.VideoEnhancementControls).TypeHandle);
        private object Activate_52_RadioButtons() => new global::Microsoft.UI.Xaml.Controls.RadioButtons();
        private void StaticInitializer_52_RadioButtons() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.RadioButtons).TypeHandle);
        private void StaticInitializer_54_IList() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<object>).TypeHandle);
        private void VectorAdd_54_IList(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<object>)instance;
            var newItem = (object)item;
            collection.Add(newItem);
        }
        private object Activate_55_SidebarPanel() => new global::SelvoNor.Controls.SidebarPanel();
        private void StaticInitializer_55_SidebarPanel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.SidebarPanel).TypeHandle);
        private void StaticInitializer_56_List() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.List<string>).TypeHandle);
        private void VectorAdd_56_List(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<string>)instance;
            var newItem = (string)item;
            collection.Add(newItem);
        }
        private void StaticInitializer_57_IReadOnlyList() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IReadOnlyList<global::SelvoNor.Controls.LutCardItem>).TypeHandle);
        private object Activate_58_SleepOverlay() => new global::SelvoNor.Controls.SleepOverlay();
        private void StaticInitializer_58_SleepOverlay() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.SleepOverlay).TypeHandle);
        private object Activate_59_SourceSwitchSuggestionBanner() => new global::SelvoNor.Controls.SourceSwitchSuggestionBanner();
        private void StaticInitializer_59_SourceSwitchSuggestionBanner() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.SourceSwitchSuggestionBanner).TypeHandle);
        private object Activate_60_ToastNotification() => new global::SelvoNor.Controls.ToastNotification();
        private void StaticInitializer_60_ToastNotification() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.ToastNotification).TypeHandle);
        private void StaticInitializer_61_Byte() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(byte).TypeHandle);
        private object Activate_62_MainPage() => new global::SelvoNor.Views.MainPage();
        private void StaticInitializer_62_MainPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.MainPage).TypeHandle);
        private object Activate_65_MenuBar() => new global::Microsoft.UI.Xaml.Controls.MenuBar();
        private void StaticInitializer_65_MenuBar() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.MenuBar).TypeHandle);
        private void StaticInitializer_66_IList() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuBarItem>).TypeHandle);
        private void VectorAdd_66_IList(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.MenuBarItem>)instance;
            var newItem = (global::Microsoft.UI.Xaml.Controls.MenuBarItem)item;
            collection.Add(newItem);
        }
        private object Activate_67_MenuBarItem() => new global::Microsoft.UI.Xaml.Controls.MenuBarItem();
        private void StaticInitializer_67_MenuBarItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.MenuBarItem).TypeHandle);
        private void StaticInitializer_68_IList() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>).TypeHandle);
        private void VectorAdd_68_IList(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>)instance;
            var newItem = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase)item;
            collection.Add(newItem);
        }
        private object Activate_70_MicaBackdrop() => new global::Microsoft.UI.Xaml.Media.MicaBackdrop();
        private void StaticInitializer_70_MicaBackdrop() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Media.MicaBackdrop).TypeHandle);
        private void StaticInitializer_72_MicaKind() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Composition.SystemBackdrops.MicaKind).TypeHandle);
        private object Activate_73_MainWindow() => new global::SelvoNor.MainWindow();
        private void StaticInitializer_73_MainWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.MainWindow).TypeHandle);
        private object Activate_75_AboutDialog() => new global::SelvoNor.Views.AboutDialog();
        private void StaticInitializer_75_AboutDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.AboutDialog).TypeHandle);
        private object Activate_77_ProgressRing() => new global::Microsoft.UI.Xaml.Controls.ProgressRing();
        private void StaticInitializer_77_ProgressRing() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing).TypeHandle);
        private void StaticInitializer_78_ProgressRingTemplateSettings() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings).TypeHandle);
        private object Activate_79_WebView2() => new global::Microsoft.UI.Xaml.Controls.WebView2();
        private void StaticInitializer_79_WebView2() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.WebView2).TypeHandle);
        private void StaticInitializer_80_CoreWebView2() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2).TypeHandle);
        private void StaticInitializer_81_Uri() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Uri).TypeHandle);
        private void StaticInitializer_82_AccountCenterDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.AccountCenterDialog).TypeHandle);
        private void StaticInitializer_83_ProAuthenticationRequest() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.ProAuthenticationRequest).TypeHandle);
        private object Activate_84_InfoBar() => new global::Microsoft.UI.Xaml.Controls.InfoBar();
        private void StaticInitializer_84_InfoBar() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBar).TypeHandle);
        private void StaticInitializer_85_InfoBarSeverity() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity).TypeHandle);
        private void StaticInitializer_87_ICommand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Windows.Input.ICommand).TypeHandle);
        private void StaticInitializer_90_InfoBarTemplateSettings() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings).TypeHandle);
        private object Activate_91_SelectorBar() => new global::Microsoft.UI.Xaml.Controls.SelectorBar();
        private void StaticInitializer_91_SelectorBar() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.SelectorBar).TypeHandle);
        private void StaticInitializer_92_IList() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>).TypeHandle);
        private void VectorAdd_92_IList(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>)instance;
            var newItem = (global::Microsoft.UI.Xaml.Controls.SelectorBarItem)item;
            collection.Add(newItem);
        }
        private object Activate_93_SelectorBarItem() => new global::Microsoft.UI.Xaml.Controls.SelectorBarItem();
        private void StaticInitializer_93_SelectorBarItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.SelectorBarItem).TypeHandle);
        private object Activate_94_ItemContainer() => new global::Microsoft.UI.Xaml.Controls.ItemContainer();
        private void StaticInitializer_94_ItemContainer() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemContainer).TypeHandle);
        private object Activate_97_TabView() => new global::Microsoft.UI.Xaml.Controls.TabView();
        private void StaticInitializer_97_TabView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabView).TypeHandle);
        private void StaticInitializer_98_TabViewWidthMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewWidthMode).TypeHandle);
        private void StaticInitializer_99_TabViewCloseButtonOverlayMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode).TypeHandle);
        private object Activate_100_PririliaLinkConnectionStatistics() => new global::SelvoNor.Views.PririliaLinkConnectionStatistics();
        private void StaticInitializer_100_PririliaLinkConnectionStatistics() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.PririliaLinkConnectionStatistics).TypeHandle);
        private object Activate_101_TabViewItem() => new global::Microsoft.UI.Xaml.Controls.TabViewItem();
        private void StaticInitializer_101_TabViewItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewItem).TypeHandle);
        private void StaticInitializer_103_TabViewItemTemplateSettings() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings).TypeHandle);
        private object Activate_104_NumberBox() => new global::Microsoft.UI.Xaml.Controls.NumberBox();
        private void StaticInitializer_104_NumberBox() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBox).TypeHandle);
        private void StaticInitializer_105_NumberBoxSpinButtonPlacementMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode).TypeHandle);
        private void StaticInitializer_106_INumberFormatter2() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2).TypeHandle);
        private void StaticInitializer_109_NumberBoxValidationMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode).TypeHandle);
        private void StaticInitializer_110_AndroidPhoneSourceDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.AndroidPhoneSourceDialog).TypeHandle);
        private void StaticInitializer_111_ClaimDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.ClaimDialog).TypeHandle);
        private void StaticInitializer_112_DiagnoseConsentDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.DiagnoseConsentDialog).TypeHandle);
        private object Activate_113_ForceUpdateDialog() => new global::SelvoNor.Views.ForceUpdateDialog();
        private void StaticInitializer_113_ForceUpdateDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.ForceUpdateDialog).TypeHandle);
        private object Activate_114_MyTicketsPanel() => new global::SelvoNor.Views.MyTicketsPanel();
        private void StaticInitializer_114_MyTicketsPanel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.MyTicketsPanel).TypeHandle);
        private void StaticInitializer_115_ObservableCollection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Views.TicketRowVm>).TypeHandle);
        private void VectorAdd_115_ObservableCollection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::SelvoNor.Views.TicketRowVm>)instance;
            var newItem = (global::SelvoNor.Views.TicketRowVm)item;
            collection.Add(newItem);
        }
        private object Activate_116_Collection() => new global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.TicketRowVm>();
        private void StaticInitializer_116_Collection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.TicketRowVm>).TypeHandle);
        private void VectorAdd_116_Collection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::SelvoNor.Views.TicketRowVm>)instance;
            var newItem = (global::SelvoNor.Views.TicketRowVm)item;
            collection.Add(newItem);
        }
        private object Activate_117_TicketRowVm() => new global::SelvoNor.Views.TicketRowVm();
        private void StaticInitializer_117_TicketRowVm() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.TicketRowVm).TypeHandle);
        private void StaticInitializer_118_GetHelpDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.GetHelpDialog).TypeHandle);
        private void StaticInitializer_119_GifMakerDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.GifMakerDialog).TypeHandle);
        private void StaticInitializer_120_List() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.List<global::System.IO.FileInfo>).TypeHandle);
        private void VectorAdd_120_List(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::System.IO.FileInfo>)instance;
            var newItem = (global::System.IO.FileInfo)item;
            collection.Add(newItem);
        }
        private void StaticInitializer_121_FileInfo() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.IO.FileInfo).TypeHandle);
        private void StaticInitializer_122_FileSystemInfo() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.IO.FileSystemInfo).TypeHandle);
        private void StaticInitializer_123_MarshalByRefObject() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.MarshalByRefObject).TypeHandle);
        private void StaticInitializer_124_DirectoryInfo() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.IO.DirectoryInfo).TypeHandle);
        private void StaticInitializer_126_FileAttributes() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.IO.FileAttributes).TypeHandle);
        private void StaticInitializer_127_DateTime() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.DateTime).TypeHandle);
        private void StaticInitializer_128_UnixFileMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.IO.UnixFileMode).TypeHandle);
        private void StaticInitializer_129_HighlightDetailDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.HighlightDetailDialog).TypeHandle);
        private void StaticInitializer_130_ObservableCollection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Views.HighlightEventDisplay>).TypeHandle);
        private void VectorAdd_130_ObservableCollection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::SelvoNor.Views.HighlightEventDisplay>)instance;
            var newItem = (global::SelvoNor.Views.HighlightEventDisplay)item;
            collection.Add(newItem);
        }
        private object Activate_131_Collection() => new global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.HighlightEventDisplay>();
        private void StaticInitializer_131_Collection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.HighlightEventDisplay>).TypeHandle);
        private void VectorAdd_131_Collection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::SelvoNor.Views.HighlightEventDisplay>)instance;
            var newItem = (global::SelvoNor.Views.HighlightEventDisplay)item;
            collection.Add(newItem);
        }
        private object Activate_132_HighlightEventDisplay() => new global::SelvoNor.Views.HighlightEventDisplay();
        private void StaticInitializer_132_HighlightEventDisplay() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.HighlightEventDisplay).TypeHandle);
        private void StaticInitializer_134_HubFirmwareWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.HubFirmwareWindow).TypeHandle);
        private object Activate_135_MonitorAnalysisOverlay() => new global::SelvoNor.Controls.MonitorAnalysisOverlay();
        private void StaticInitializer_135_MonitorAnalysisOverlay() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.MonitorAnalysisOverlay).TypeHandle);
        private void StaticInitializer_138_OnboardingDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.OnboardingDialog).TypeHandle);
        private void StaticInitializer_139_Nullable() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::SelvoNor.CoreLogic.V2GuideFeature>).TypeHandle);
        private void StaticInitializer_140_V2GuideFeature() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.CoreLogic.V2GuideFeature).TypeHandle);
        private void StaticInitializer_141_FirstRunAudience() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.CoreLogic.FirstRunAudience).TypeHandle);
        private void StaticInitializer_142_PhoneAIControlDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.PhoneAIControlDialog).TypeHandle);
        private object Activate_143_ShortcutsHelpDialog() => new global::SelvoNor.Views.ShortcutsHelpDialog();
        private void StaticInitializer_143_ShortcutsHelpDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.ShortcutsHelpDialog).TypeHandle);
        private void StaticInitializer_144_IReadOnlyList() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IReadOnlyList<global::SelvoNor.Views.ShortcutHelpRow>).TypeHandle);
        private void StaticInitializer_145_TicketThreadDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.TicketThreadDialog).TypeHandle);
        private object Activate_146_TroubleshootDialog() => new global::SelvoNor.Views.TroubleshootDialog();
        private void StaticInitializer_146_TroubleshootDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.TroubleshootDialog).TypeHandle);
        private void StaticInitializer_147_UpdateProgressDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.UpdateProgressDialog).TypeHandle);
        private void StaticInitializer_148_UserKeywordDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.UserKeywordDialog).TypeHandle);
        private void StaticInitializer_149_ObservableCollection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Views.UserKeywordDisplay>).TypeHandle);
        private void VectorAdd_149_ObservableCollection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::SelvoNor.Views.UserKeywordDisplay>)instance;
            var newItem = (global::SelvoNor.Views.UserKeywordDisplay)item;
            collection.Add(newItem);
        }
        private object Activate_150_Collection() => new global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.UserKeywordDisplay>();
        private void StaticInitializer_150_Collection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.UserKeywordDisplay>).TypeHandle);
        private void VectorAdd_150_Collection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::SelvoNor.Views.UserKeywordDisplay>)instance;
            var newItem = (global::SelvoNor.Views.UserKeywordDisplay)item;
            collection.Add(newItem);
        }
        private object Activate_151_UserKeywordDisplay() => new global::SelvoNor.Views.UserKeywordDisplay();
        private void StaticInitializer_151_UserKeywordDisplay() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.UserKeywordDisplay).TypeHandle);
        private object Activate_152_TreeViewNode() => new global::Microsoft.UI.Xaml.Controls.TreeViewNode();
        private void StaticInitializer_152_TreeViewNode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
        private void StaticInitializer_153_IList() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
        private void VectorAdd_153_IList(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode>)instance;
            var newItem = (global::Microsoft.UI.Xaml.Controls.TreeViewNode)item;
            collection.Add(newItem);
        }

        private object get_0_XamlControlsResources_UseCompactResources(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources);
        }
        private void set_0_XamlControlsResources_UseCompactResources(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources = (bool)Value;
        }
        private object get_1_AcrylicBrush_TintColor(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Media.AcrylicBrush)instance).TintColor);
        }
        private void set_1_AcrylicBrush_TintColor(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.AcrylicBrush)instance).TintColor = (global::Windows.UI.Color)Value;
        }
        private object get_2_AcrylicBrush_TintOpacity(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Media.AcrylicBrush)instance).TintOpacity);
        }
        private void set_2_AcrylicBrush_TintOpacity(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.AcrylicBrush)instance).TintOpacity = (double)Value;
        }
        private object get_3_AcrylicBrush_TintLuminosityOpacity(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Media.AcrylicBrush)instance).TintLuminosityOpacity);
        }
        private void set_3_AcrylicBrush_TintLuminosityOpacity(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.AcrylicBrush)instance).TintLuminosityOpacity = (global::System.Nullable<double>)Value;
        }
        private object get_4_AcrylicBrush_AlwaysUseFallback(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Media.AcrylicBrush)instance).AlwaysUseFallback);
        }
        private void set_4_AcrylicBrush_AlwaysUseFallback(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.AcrylicBrush)instance).AlwaysUseFallback = (bool)Value;
        }
        private object get_5_AcrylicBrush_TintTransitionDuration(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Media.AcrylicBrush)instance).TintTransitionDuration);
        }
        private void set_5_AcrylicBrush_TintTransitionDuration(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.AcrylicBrush)instance).TintTransitionDuration = (global::System.TimeSpan)Value;
        }
        private object get_6_Color_A(object instance)
        {
            return (object)(((global::Windows.UI.Color)instance).A);
        }
        private object get_7_Color_R(object instance)
        {
            return (object)(((global::Windows.UI.Color)instance).R);
        }
        private object get_8_Color_G(object instance)
        {
            return (object)(((global::Windows.UI.Color)instance).G);
        }
        private object get_9_Color_B(object instance)
        {
            return (object)(((global::Windows.UI.Color)instance).B);
        }
        private object get_10_Thickness_Left(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Thickness)instance).Left);
        }
        private object get_11_Thickness_Top(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Thickness)instance).Top);
        }
        private object get_12_Thickness_Right(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Thickness)instance).Right);
        }
        private object get_13_Thickness_Bottom(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Thickness)instance).Bottom);
        }
        private object get_14_CornerRadius_TopLeft(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.CornerRadius)instance).TopLeft);
        }
        private object get_15_CornerRadius_TopRight(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.CornerRadius)instance).TopRight);
        }
        private object get_16_CornerRadius_BottomRight(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomRight);
        }
        private object get_17_CornerRadius_BottomLeft(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomLeft);
        }
        private object get_18_CompositionGuides_ShowMenu(object instance)
        {
            return (object)(((global::SelvoNor.Controls.CompositionGuides)instance).ShowMenu);
        }
        private void set_18_CompositionGuides_ShowMenu(object instance, object Value)
        {
            ((global::SelvoNor.Controls.CompositionGuides)instance).ShowMenu = (bool)Value;
        }
        private object get_19_CompositionGuides_DrawGuides(object instance)
        {
            return (object)(((global::SelvoNor.Controls.CompositionGuides)instance).DrawGuides);
        }
        private void set_19_CompositionGuides_DrawGuides(object instance, object Value)
        {
            ((global::SelvoNor.Controls.CompositionGuides)instance).DrawGuides = (bool)Value;
        }
        private object get_20_CompositionGuides_SourceWidth(object instance)
        {
            return (object)(((global::SelvoNor.Controls.CompositionGuides)instance).SourceWidth);
        }
        private void set_20_CompositionGuides_SourceWidth(object instance, object Value)
        {
            ((global::SelvoNor.Controls.CompositionGuides)instance).SourceWidth = (int)Value;
        }
        private object get_21_CompositionGuides_SourceHeight(object instance)
        {
            return (object)(((global::SelvoNor.Controls.CompositionGuides)instance).SourceHeight);
        }
        private void set_21_CompositionGuides_SourceHeight(object instance, object Value)
        {
            ((global::SelvoNor.Controls.CompositionGuides)instance).SourceHeight = (int)Value;
        }
        private object get_22_CompositionGuides_PreviewStretch(object instance)
        {
            return (object)(((global::SelvoNor.Controls.CompositionGuides)instance).PreviewStretch);
        }
        private void set_22_CompositionGuides_PreviewStretch(object instance, object Value)
        {
            ((global::SelvoNor.Controls.CompositionGuides)instance).PreviewStretch = (global::Microsoft.UI.Xaml.Media.Stretch)Value;
        }
        private object get_23_CompositionGuides_IsActive(object instance)
        {
            return (object)(((global::SelvoNor.Controls.CompositionGuides)instance).IsActive);
        }
        private void set_23_CompositionGuides_IsActive(object instance, object Value)
        {
            ((global::SelvoNor.Controls.CompositionGuides)instance).IsActive = (bool)Value;
        }
        private object get_24_CompositionGuides_IsProUnlocked(object instance)
        {
            return (object)(((global::SelvoNor.Controls.CompositionGuides)instance).IsProUnlocked);
        }
        private void set_24_CompositionGuides_IsProUnlocked(object instance, object Value)
        {
            ((global::SelvoNor.Controls.CompositionGuides)instance).IsProUnlocked = (bool)Value;
        }
        private object get_25_CompositionGuides_LockVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.CompositionGuides)instance).LockVisibility);
        }
        private object get_26_CountdownOverlay_Value(object instance)
        {
            return (object)(((global::SelvoNor.Controls.CountdownOverlay)instance).Value);
        }
        private void set_26_CountdownOverlay_Value(object instance, object Value)
        {
            ((global::SelvoNor.Controls.CountdownOverlay)instance).Value = (int)Value;
        }
        private object get_27_HudOverlay_LightStudioIconGeometry(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).LightStudioIconGeometry);
        }
        private object get_28_HudOverlay_FullscreenLightStudioIconGeometry(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).FullscreenLightStudioIconGeometry);
        }
        private object get_29_HudOverlay_DirectorToolsText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).DirectorToolsText);
        }
        private object get_30_HudOverlay_DirectorReviewText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).DirectorReviewText);
        }
        private object get_31_HudOverlay_DirectorHighlightText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).DirectorHighlightText);
        }
        private object get_32_HudOverlay_DirectorReplayText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).DirectorReplayText);
        }
        private object get_33_HudOverlay_DirectorReviewVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).DirectorReviewVisibility);
        }
        private object get_34_HudOverlay_IsSingleViewMode(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).IsSingleViewMode);
        }
        private object get_35_HudOverlay_SingleViewVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).SingleViewVisibility);
        }
        private object get_36_HudOverlay_CanTakeScreenshot(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).CanTakeScreenshot);
        }
        private object get_37_HudOverlay_SingleViewToolScope(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).SingleViewToolScope);
        }
        private object get_38_HudOverlay_FullHudMonitoringVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).FullHudMonitoringVisibility);
        }
        private object get_39_HudOverlay_ViewModel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).ViewModel);
        }
        private void set_39_HudOverlay_ViewModel(object instance, object Value)
        {
            ((global::SelvoNor.Controls.HudOverlay)instance).ViewModel = (global::SelvoNor.ViewModels.MainViewModel)Value;
        }
        private object get_40_HudOverlay_HudSpacing3(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HudSpacing3);
        }
        private object get_41_HudOverlay_HudSpacing5(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HudSpacing5);
        }
        private object get_42_HudOverlay_HudSpacing6(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HudSpacing6);
        }
        private object get_43_HudOverlay_HudSpacing8(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HudSpacing8);
        }
        private object get_44_HudOverlay_CompactStatsPadding(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).CompactStatsPadding);
        }
        private object get_45_HudOverlay_DeviceNameText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).DeviceNameText);
        }
        private object get_46_HudOverlay_ScreenshotBtnText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).ScreenshotBtnText);
        }
        private object get_47_HudOverlay_HighlightToggleBtnText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HighlightToggleBtnText);
        }
        private object get_48_HudOverlay_RefreshBtnText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).RefreshBtnText);
        }
        private object get_49_HudOverlay_MonitoringToolsText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).MonitoringToolsText);
        }
        private object get_50_HudOverlay_LutStudioBtnText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).LutStudioBtnText);
        }
        private object get_51_HudOverlay_ExitFullscreenBtnText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).ExitFullscreenBtnText);
        }
        private object get_52_HudOverlay_SignalDotColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).SignalDotColor);
        }
        private object get_53_HudOverlay_SignalStatusAutomationName(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).SignalStatusAutomationName);
        }
        private object get_54_HudOverlay_ResolutionFourCC(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).ResolutionFourCC);
        }
        private object get_55_HudOverlay_FourKBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).FourKBadgeVisibility);
        }
        private object get_56_HudOverlay_FourKBadgeText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).FourKBadgeText);
        }
        private object get_57_HudOverlay_FpsDisplay(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).FpsDisplay);
        }
        private object get_58_HudOverlay_FpsColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).FpsColor);
        }
        private object get_59_HudOverlay_LatencyDisplay(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).LatencyDisplay);
        }
        private object get_60_HudOverlay_LatencyVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).LatencyVisibility);
        }
        private object get_61_HudOverlay_LatencyColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).LatencyColor);
        }
        private object get_62_HudOverlay_AudioIcon(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).AudioIcon);
        }
        private object get_63_HudOverlay_ModeStatusText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).ModeStatusText);
        }
        private object get_64_HudOverlay_ModeStatusColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).ModeStatusColor);
        }
        private object get_65_HudOverlay_HighlightStatusText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HighlightStatusText);
        }
        private object get_66_HudOverlay_HighlightStatusColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HighlightStatusColor);
        }
        private object get_67_HudOverlay_ExtendCountdownText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).ExtendCountdownText);
        }
        private object get_68_HudOverlay_ExtendCountdownVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).ExtendCountdownVisibility);
        }
        private object get_69_HudOverlay_HighlightButtonIcon(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HighlightButtonIcon);
        }
        private object get_70_HudOverlay_HighlightButtonForeground(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HighlightButtonForeground);
        }
        private object get_71_HudOverlay_RecordingVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).RecordingVisibility);
        }
        private object get_72_HudOverlay_GameTimerVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).GameTimerVisibility);
        }
        private object get_73_HudOverlay_ReplayButtonVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).ReplayButtonVisibility);
        }
        private object get_74_HudOverlay_HealthGradeText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HealthGradeText);
        }
        private object get_75_HudOverlay_HealthDetailText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HealthDetailText);
        }
        private object get_76_HudOverlay_HealthGradeColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).HealthGradeColor);
        }
        private object get_77_HudOverlay_RecordIconGlyph(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).RecordIconGlyph);
        }
        private object get_78_HudOverlay_RecordButtonText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).RecordButtonText);
        }
        private object get_79_HudOverlay_PauseIconGlyph(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).PauseIconGlyph);
        }
        private object get_80_HudOverlay_PauseButtonText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).PauseButtonText);
        }
        private object get_81_HudOverlay_MuteButtonText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).MuteButtonText);
        }
        private object get_82_HudOverlay_DirectorOutputStatusText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).DirectorOutputStatusText);
        }
        private object get_83_HudOverlay_Row3LeftIcon(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).Row3LeftIcon);
        }
        private object get_84_HudOverlay_Row3LeftText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).Row3LeftText);
        }
        private object get_85_HudOverlay_Row3LeftColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).Row3LeftColor);
        }
        private object get_86_HudOverlay_SwitchModeIcon(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).SwitchModeIcon);
        }
        private object get_87_HudOverlay_SwitchModeText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).SwitchModeText);
        }
        private object get_88_HudOverlay_SwitchModeColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).SwitchModeColor);
        }
        private object get_89_HudOverlay_PinModeIcon(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).PinModeIcon);
        }
        private object get_90_HudOverlay_PinModeLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).PinModeLabel);
        }
        private object get_91_HudOverlay_PinModeColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).PinModeColor);
        }
        private object get_92_HudOverlay_FitFillIcon(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).FitFillIcon);
        }
        private object get_93_HudOverlay_FitFillTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Controls.HudOverlay)instance).FitFillTooltip);
        }
        private object get_94_Expander_ExpandDirection(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection);
        }
        private void set_94_Expander_ExpandDirection(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection = (global::Microsoft.UI.Xaml.Controls.ExpandDirection)Value;
        }
        private object get_95_Expander_Header(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header);
        }
        private void set_95_Expander_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header = (object)Value;
        }
        private object get_96_Expander_HeaderTemplate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate);
        }
        private void set_96_Expander_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_97_Expander_HeaderTemplateSelector(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector);
        }
        private void set_97_Expander_HeaderTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        private object get_98_Expander_IsExpanded(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded);
        }
        private void set_98_Expander_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded = (bool)Value;
        }
        private object get_99_Expander_TemplateSettings(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.Expander)instance).TemplateSettings);
        }
        private object get_100_PririliaLinkConnectionGuide_Compact(object instance)
        {
            return (object)(((global::SelvoNor.Controls.PririliaLinkConnectionGuide)instance).Compact);
        }
        private void set_100_PririliaLinkConnectionGuide_Compact(object instance, object Value)
        {
            ((global::SelvoNor.Controls.PririliaLinkConnectionGuide)instance).Compact = (bool)Value;
        }
        private object get_101_PreviewPanel_Stretch(object instance)
        {
            return (object)(((global::SelvoNor.Controls.PreviewPanel)instance).Stretch);
        }
        private void set_101_PreviewPanel_Stretch(object instance, object Value)
        {
            ((global::SelvoNor.Controls.PreviewPanel)instance).Stretch = (global::Microsoft.UI.Xaml.Media.Stretch)Value;
        }
        private object get_102_ItemsRepeater_ItemTemplate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTemplate);
        }
        private void set_102_ItemsRepeater_ItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTemplate = (object)Value;
        }
        private object get_103_ItemsRepeater_ItemsSource(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSource);
        }
        private void set_103_ItemsRepeater_ItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSource = (object)Value;
        }
        private object get_104_ItemsRepeater_Layout(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Layout);
        }
        private void set_104_ItemsRepeater_Layout(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Layout = (global::Microsoft.UI.Xaml.Controls.Layout)Value;
        }
        private object get_105_ItemsRepeater_Background(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Background);
        }
        private void set_105_ItemsRepeater_Background(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Background = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_106_ItemsRepeater_HorizontalCacheLength(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).HorizontalCacheLength);
        }
        private void set_106_ItemsRepeater_HorizontalCacheLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).HorizontalCacheLength = (double)Value;
        }
        private object get_107_ItemsRepeater_ItemTransitionProvider(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTransitionProvider);
        }
        private void set_107_ItemsRepeater_ItemTransitionProvider(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTransitionProvider = (global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider)Value;
        }
        private object get_108_ItemsRepeater_ItemsSourceView(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSourceView);
        }
        private object get_109_ItemsRepeater_VerticalCacheLength(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).VerticalCacheLength);
        }
        private void set_109_ItemsRepeater_VerticalCacheLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).VerticalCacheLength = (double)Value;
        }
        private object get_110_Layout_IndexBasedLayoutOrientation(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.Layout)instance).IndexBasedLayoutOrientation);
        }
        private object get_111_StackLayout_Spacing(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Spacing);
        }
        private void set_111_StackLayout_Spacing(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Spacing = (double)Value;
        }
        private object get_112_StackLayout_Orientation(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Orientation);
        }
        private void set_112_StackLayout_Orientation(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
        }
        private object get_113_ProgressBar_IsIndeterminate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).IsIndeterminate);
        }
        private void set_113_ProgressBar_IsIndeterminate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).IsIndeterminate = (bool)Value;
        }
        private object get_114_ProgressBar_ShowError(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowError);
        }
        private void set_114_ProgressBar_ShowError(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowError = (bool)Value;
        }
        private object get_115_ProgressBar_ShowPaused(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowPaused);
        }
        private void set_115_ProgressBar_ShowPaused(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowPaused = (bool)Value;
        }
        private object get_116_ProgressBar_TemplateSettings(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).TemplateSettings);
        }
        private object get_117_RadioButtons_Items(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).Items);
        }
        private object get_118_RadioButtons_SelectedIndex(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).SelectedIndex);
        }
        private void set_118_RadioButtons_SelectedIndex(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).SelectedIndex = (int)Value;
        }
        private object get_119_RadioButtons_Header(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).Header);
        }
        private void set_119_RadioButtons_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).Header = (object)Value;
        }
        private object get_120_RadioButtons_HeaderTemplate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).HeaderTemplate);
        }
        private void set_120_RadioButtons_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_121_RadioButtons_ItemTemplate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).ItemTemplate);
        }
        private void set_121_RadioButtons_ItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).ItemTemplate = (object)Value;
        }
        private object get_122_RadioButtons_ItemsSource(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).ItemsSource);
        }
        private void set_122_RadioButtons_ItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).ItemsSource = (object)Value;
        }
        private object get_123_RadioButtons_MaxColumns(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).MaxColumns);
        }
        private void set_123_RadioButtons_MaxColumns(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).MaxColumns = (int)Value;
        }
        private object get_124_RadioButtons_SelectedItem(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).SelectedItem);
        }
        private void set_124_RadioButtons_SelectedItem(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).SelectedItem = (object)Value;
        }
        private object get_125_SidebarPanel_PictureAdjustmentsIconGeometry(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).PictureAdjustmentsIconGeometry);
        }
        private object get_126_SidebarPanel_BeautyIconGeometry(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BeautyIconGeometry);
        }
        private object get_127_SidebarPanel_MonitoringToolsText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).MonitoringToolsText);
        }
        private object get_128_SidebarPanel_MonitoringToolsAnchor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).MonitoringToolsAnchor);
        }
        private object get_129_SidebarPanel_BeautyTitle(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BeautyTitle);
        }
        private object get_130_SidebarPanel_BeautyScope(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BeautyScope);
        }
        private object get_131_SidebarPanel_BeautyStrengthLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BeautyStrengthLabel);
        }
        private object get_132_SidebarPanel_BeautyLiftLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BeautyLiftLabel);
        }
        private object get_133_SidebarPanel_BeautyWarmthLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BeautyWarmthLabel);
        }
        private object get_134_SidebarPanel_BeautyContrastLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BeautyContrastLabel);
        }
        private object get_135_SidebarPanel_BeautyRosinessLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BeautyRosinessLabel);
        }
        private object get_136_SidebarPanel_BeautyProBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BeautyProBadgeVisibility);
        }
        private object get_137_SidebarPanel_BeautyTierBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BeautyTierBadgeVisibility);
        }
        private object get_138_SidebarPanel_ViewModel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ViewModel);
        }
        private void set_138_SidebarPanel_ViewModel(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).ViewModel = (global::SelvoNor.ViewModels.MainViewModel)Value;
        }
        private object get_139_SidebarPanel_IsSingleViewMode(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).IsSingleViewMode);
        }
        private object get_140_SidebarPanel_SingleViewVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SingleViewVisibility);
        }
        private object get_141_SidebarPanel_DirectorVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).DirectorVisibility);
        }
        private object get_142_SidebarPanel_CanEditCapturePicture(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CanEditCapturePicture);
        }
        private object get_143_SidebarPanel_InputStatusScope(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).InputStatusScope);
        }
        private object get_144_SidebarPanel_SingleViewToolScope(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SingleViewToolScope);
        }
        private object get_145_SidebarPanel_CapturePictureScope(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CapturePictureScope);
        }
        private object get_146_SidebarPanel_DirectorPictureToolsScope(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).DirectorPictureToolsScope);
        }
        private object get_147_SidebarPanel_DirectorPictureToolsAction(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).DirectorPictureToolsAction);
        }
        private object get_148_SidebarPanel_SignalDotColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SignalDotColor);
        }
        private object get_149_SidebarPanel_CaptureSettingsHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CaptureSettingsHeader);
        }
        private object get_150_SidebarPanel_RecordingModeHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordingModeHeader);
        }
        private object get_151_SidebarPanel_AdjustmentHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AdjustmentHeader);
        }
        private object get_152_SidebarPanel_AudioSectionHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AudioSectionHeader);
        }
        private object get_153_SidebarPanel_HighlightSectionHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HighlightSectionHeader);
        }
        private object get_154_SidebarPanel_DeviceSystemHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).DeviceSystemHeader);
        }
        private object get_155_SidebarPanel_DeviceLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).DeviceLabel);
        }
        private object get_156_SidebarPanel_ResolutionLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ResolutionLabel);
        }
        private object get_157_SidebarPanel_FramerateLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FramerateLabel);
        }
        private object get_158_SidebarPanel_LatencyLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LatencyLabel);
        }
        private object get_159_SidebarPanel_AudioDeviceLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AudioDeviceLabel);
        }
        private object get_160_SidebarPanel_ModeSidebarLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ModeSidebarLabel);
        }
        private object get_161_SidebarPanel_HealthLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HealthLabel);
        }
        private object get_162_SidebarPanel_AudioStatusText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AudioStatusText);
        }
        private object get_163_SidebarPanel_ResolutionHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ResolutionHeader);
        }
        private object get_164_SidebarPanel_FramerateHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FramerateHeader);
        }
        private object get_165_SidebarPanel_ScaleHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ScaleHeader);
        }
        private object get_166_SidebarPanel_ScaleFit(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ScaleFit);
        }
        private object get_167_SidebarPanel_ScaleFill(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ScaleFill);
        }
        private object get_168_SidebarPanel_ScaleStretch(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ScaleStretch);
        }
        private object get_169_SidebarPanel_MirrorLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).MirrorLabel);
        }
        private object get_170_SidebarPanel_IsMirrorEnabled(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).IsMirrorEnabled);
        }
        private void set_170_SidebarPanel_IsMirrorEnabled(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).IsMirrorEnabled = (bool)Value;
        }
        private object get_171_SidebarPanel_FullRecordingLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FullRecordingLabel);
        }
        private object get_172_SidebarPanel_SilentReplayLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SilentReplayLabel);
        }
        private object get_173_SidebarPanel_RecordingModeDesc(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordingModeDesc);
        }
        private object get_174_SidebarPanel_EnableReplayBuffer(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).EnableReplayBuffer);
        }
        private object get_175_SidebarPanel_ReplayDurationHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ReplayDurationHeader);
        }
        private object get_176_SidebarPanel_Seconds15(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).Seconds15);
        }
        private object get_177_SidebarPanel_Seconds30(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).Seconds30);
        }
        private object get_178_SidebarPanel_Seconds60(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).Seconds60);
        }
        private object get_179_SidebarPanel_ReplayBufferDesc(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ReplayBufferDesc);
        }
        private object get_180_SidebarPanel_SaveReplayLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SaveReplayLabel);
        }
        private object get_181_SidebarPanel_EncoderHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).EncoderHeader);
        }
        private object get_182_SidebarPanel_BitrateHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BitrateHeader);
        }
        private object get_183_SidebarPanel_RecordingResolutionHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordingResolutionHeader);
        }
        private object get_184_SidebarPanel_RecordingResolutionNative(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordingResolutionNative);
        }
        private object get_185_SidebarPanel_RecordingResolution1080P(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordingResolution1080P);
        }
        private object get_186_SidebarPanel_RecordingResolution720P(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordingResolution720P);
        }
        private object get_187_SidebarPanel_RecordingResolutionDesc(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordingResolutionDesc);
        }
        private object get_188_SidebarPanel_QualityLow(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).QualityLow);
        }
        private object get_189_SidebarPanel_QualityMid(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).QualityMid);
        }
        private object get_190_SidebarPanel_QualityHigh(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).QualityHigh);
        }
        private object get_191_SidebarPanel_EstimatedBitrateLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).EstimatedBitrateLabel);
        }
        private object get_192_SidebarPanel_FilenamePrefixHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilenamePrefixHeader);
        }
        private object get_193_SidebarPanel_FilenameFormatDesc(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilenameFormatDesc);
        }
        private object get_194_SidebarPanel_MediaDateFoldersLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).MediaDateFoldersLabel);
        }
        private object get_195_SidebarPanel_MediaDateFoldersHint(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).MediaDateFoldersHint);
        }
        private object get_196_SidebarPanel_OutputDirHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).OutputDirHeader);
        }
        private object get_197_SidebarPanel_RecordingDirLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordingDirLabel);
        }
        private object get_198_SidebarPanel_ScreenshotDirLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ScreenshotDirLabel);
        }
        private object get_199_SidebarPanel_ReplayDirLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ReplayDirLabel);
        }
        private object get_200_SidebarPanel_LogDirLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LogDirLabel);
        }
        private object get_201_SidebarPanel_ChangeRootDir(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ChangeRootDir);
        }
        private object get_202_SidebarPanel_BasicCorrectionTitle(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BasicCorrectionTitle);
        }
        private object get_203_SidebarPanel_BasicCorrectionSubtitle(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BasicCorrectionSubtitle);
        }
        private object get_204_SidebarPanel_BrightnessLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BrightnessLabel);
        }
        private object get_205_SidebarPanel_ContrastLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ContrastLabel);
        }
        private object get_206_SidebarPanel_SaturationLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SaturationLabel);
        }
        private object get_207_SidebarPanel_ResetLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ResetLabel);
        }
        private object get_208_SidebarPanel_AudioDeviceHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AudioDeviceHeader);
        }
        private object get_209_SidebarPanel_EnableAudioLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).EnableAudioLabel);
        }
        private object get_210_SidebarPanel_MuteToggleLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).MuteToggleLabel);
        }
        private object get_211_SidebarPanel_AudioPassthroughLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AudioPassthroughLabel);
        }
        private object get_212_SidebarPanel_PassthroughDesc(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).PassthroughDesc);
        }
        private object get_213_SidebarPanel_EnableHighlightLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).EnableHighlightLabel);
        }
        private object get_214_SidebarPanel_AudioSpikeLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AudioSpikeLabel);
        }
        private object get_215_SidebarPanel_VisualChangeLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).VisualChangeLabel);
        }
        private object get_216_SidebarPanel_AutoSaveLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AutoSaveLabel);
        }
        private object get_217_SidebarPanel_OcrDetectionLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).OcrDetectionLabel);
        }
        private object get_218_SidebarPanel_AudioSensLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AudioSensLabel);
        }
        private object get_219_SidebarPanel_VisualSensLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).VisualSensLabel);
        }
        private object get_220_SidebarPanel_CooldownLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CooldownLabel);
        }
        private object get_221_SidebarPanel_ExtendCaptureLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendCaptureLabel);
        }
        private object get_222_SidebarPanel_ExtendOffText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendOffText);
        }
        private object get_223_SidebarPanel_HourlyLimitLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitLabel);
        }
        private object get_224_SidebarPanel_HourlyUsedText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyUsedText);
        }
        private object get_225_SidebarPanel_ViewDetailLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ViewDetailLabel);
        }
        private object get_226_SidebarPanel_CustomKeywordsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CustomKeywordsLabel);
        }
        private object get_227_SidebarPanel_AvCombinedTitle(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AvCombinedTitle);
        }
        private object get_228_SidebarPanel_AvCombinedDesc(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AvCombinedDesc);
        }
        private object get_229_SidebarPanel_BetaLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BetaLabel);
        }
        private object get_230_SidebarPanel_PresetSectionLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).PresetSectionLabel);
        }
        private object get_231_SidebarPanel_PresetNamePlaceholder(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).PresetNamePlaceholder);
        }
        private object get_232_SidebarPanel_SavePresetLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SavePresetLabel);
        }
        private object get_233_SidebarPanel_NoPresetText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).NoPresetText);
        }
        private object get_234_SidebarPanel_PresetList(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).PresetList);
        }
        private object get_235_SidebarPanel_HasNoPresets(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HasNoPresets);
        }
        private object get_236_SidebarPanel_SessionTimeLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SessionTimeLabel);
        }
        private object get_237_SidebarPanel_CumulativeTimeLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CumulativeTimeLabel);
        }
        private object get_238_SidebarPanel_ResetCumulativeTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ResetCumulativeTooltip);
        }
        private object get_239_SidebarPanel_SystemSidebarLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SystemSidebarLabel);
        }
        private object get_240_SidebarPanel_ChipSidebarLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ChipSidebarLabel);
        }
        private object get_241_SidebarPanel_CpuSidebarLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CpuSidebarLabel);
        }
        private object get_242_SidebarPanel_MemorySidebarLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).MemorySidebarLabel);
        }
        private object get_243_SidebarPanel_TemperatureSidebarLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).TemperatureSidebarLabel);
        }
        private object get_244_SidebarPanel_ManufacturerLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ManufacturerLabel);
        }
        private object get_245_SidebarPanel_CopyDiagnosticsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CopyDiagnosticsLabel);
        }
        private object get_246_SidebarPanel_OpenLogDirLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).OpenLogDirLabel);
        }
        private object get_247_SidebarPanel_DiagnosticsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).DiagnosticsLabel);
        }
        private object get_248_SidebarPanel_LogPanelTitle(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LogPanelTitle);
        }
        private object get_249_SidebarPanel_CopyLogLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CopyLogLabel);
        }
        private object get_250_SidebarPanel_TroubleshootLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).TroubleshootLabel);
        }
        private object get_251_SidebarPanel_AndroidPhoneSourceLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AndroidPhoneSourceLabel);
        }
        private object get_252_SidebarPanel_HubFirmwareLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HubFirmwareLabel);
        }
        private object get_253_SidebarPanel_ShortcutsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ShortcutsLabel);
        }
        private object get_254_SidebarPanel_AboutLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AboutLabel);
        }
        private object get_255_SidebarPanel_UpdateCenterLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).UpdateCenterLabel);
        }
        private object get_256_SidebarPanel_TourLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).TourLabel);
        }
        private object get_257_SidebarPanel_HelpCenterLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HelpCenterLabel);
        }
        private object get_258_SidebarPanel_UpdateBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).UpdateBadgeVisibility);
        }
        private object get_259_SidebarPanel_UpdateBadgeText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).UpdateBadgeText);
        }
        private object get_260_SidebarPanel_AboutAutomationName(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AboutAutomationName);
        }
        private object get_261_SidebarPanel_AboutUpdateTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AboutUpdateTooltip);
        }
        private object get_262_SidebarPanel_ReviewOnboardingLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ReviewOnboardingLabel);
        }
        private object get_263_SidebarPanel_AutomaticUpdateCheckLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AutomaticUpdateCheckLabel);
        }
        private object get_264_SidebarPanel_FeedbackLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FeedbackLabel);
        }
        private object get_265_SidebarPanel_ClearCompatibilityMemoryLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ClearCompatibilityMemoryLabel);
        }
        private object get_266_SidebarPanel_PrivacyLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).PrivacyLabel);
        }
        private object get_267_SidebarPanel_TermsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).TermsLabel);
        }
        private object get_268_SidebarPanel_AppearanceLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AppearanceLabel);
        }
        private object get_269_SidebarPanel_AppearanceSystemLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AppearanceSystemLabel);
        }
        private object get_270_SidebarPanel_AppearanceLightLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AppearanceLightLabel);
        }
        private object get_271_SidebarPanel_AppearanceDarkLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AppearanceDarkLabel);
        }
        private object get_272_SidebarPanel_SelectedAppearanceIndex(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SelectedAppearanceIndex);
        }
        private object get_273_SidebarPanel_AdjustmentUnlockedIconVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AdjustmentUnlockedIconVisibility);
        }
        private object get_274_SidebarPanel_AdjustmentLockedIconVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AdjustmentLockedIconVisibility);
        }
        private object get_275_SidebarPanel_ProAdjustmentLockedHint(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ProAdjustmentLockedHint);
        }
        private object get_276_SidebarPanel_AdjustmentProBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AdjustmentProBadgeVisibility);
        }
        private object get_277_SidebarPanel_ReplayProBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ReplayProBadgeVisibility);
        }
        private object get_278_SidebarPanel_HighlightProBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HighlightProBadgeVisibility);
        }
        private object get_279_SidebarPanel_FilterTierBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterTierBadgeVisibility);
        }
        private object get_280_SidebarPanel_AdjustmentTierBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AdjustmentTierBadgeVisibility);
        }
        private object get_281_SidebarPanel_ReplayTierBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ReplayTierBadgeVisibility);
        }
        private object get_282_SidebarPanel_HighlightTierBadgeVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HighlightTierBadgeVisibility);
        }
        private object get_283_SidebarPanel_HighlightSubSettingsVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HighlightSubSettingsVisibility);
        }
        private object get_284_SidebarPanel_BcsSliderOpacity(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BcsSliderOpacity);
        }
        private object get_285_SidebarPanel_ResolutionText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ResolutionText);
        }
        private object get_286_SidebarPanel_CurrentSourceDeviceText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CurrentSourceDeviceText);
        }
        private object get_287_SidebarPanel_StreamResolutionDiagnosticText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).StreamResolutionDiagnosticText);
        }
        private object get_288_SidebarPanel_FourKVerificationVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourKVerificationVisibility);
        }
        private object get_289_SidebarPanel_FourKVerificationText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourKVerificationText);
        }
        private object get_290_SidebarPanel_StreamFormatDiagnosticText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).StreamFormatDiagnosticText);
        }
        private object get_291_SidebarPanel_ActualResolutionText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ActualResolutionText);
        }
        private object get_292_SidebarPanel_ActualResolutionColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ActualResolutionColor);
        }
        private object get_293_SidebarPanel_MaxCapabilityLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).MaxCapabilityLabel);
        }
        private object get_294_SidebarPanel_MaxCapabilityVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).MaxCapabilityVisibility);
        }
        private object get_295_SidebarPanel_ResolutionMismatchVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ResolutionMismatchVisibility);
        }
        private object get_296_SidebarPanel_ResolutionMismatchText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ResolutionMismatchText);
        }
        private object get_297_SidebarPanel_FpsText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FpsText);
        }
        private object get_298_SidebarPanel_FpsColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FpsColor);
        }
        private object get_299_SidebarPanel_LatencyText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LatencyText);
        }
        private object get_300_SidebarPanel_LatencyVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LatencyVisibility);
        }
        private object get_301_SidebarPanel_FourKControlsHint(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourKControlsHint);
        }
        private object get_302_SidebarPanel_FourKControlsVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourKControlsVisibility);
        }
        private object get_303_SidebarPanel_FourKCapabilityDisplayText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourKCapabilityDisplayText);
        }
        private object get_304_SidebarPanel_FourK30ButtonEnabled(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourK30ButtonEnabled);
        }
        private object get_305_SidebarPanel_FourK60ButtonEnabled(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourK60ButtonEnabled);
        }
        private object get_306_SidebarPanel_FourK1080ButtonEnabled(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourK1080ButtonEnabled);
        }
        private object get_307_SidebarPanel_FourK30TooltipText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourK30TooltipText);
        }
        private object get_308_SidebarPanel_FourK60TooltipText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourK60TooltipText);
        }
        private object get_309_SidebarPanel_FourKCapabilityHintVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourKCapabilityHintVisibility);
        }
        private object get_310_SidebarPanel_FourKDiscoveryDotVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourKDiscoveryDotVisibility);
        }
        private object get_311_SidebarPanel_FourKDiscoveryDotTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FourKDiscoveryDotTooltip);
        }
        private object get_312_SidebarPanel_LatencyColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LatencyColor);
        }
        private object get_313_SidebarPanel_ColorSpaceText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ColorSpaceText);
        }
        private object get_314_SidebarPanel_MirrorText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).MirrorText);
        }
        private object get_315_SidebarPanel_ModeStatusText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ModeStatusText);
        }
        private object get_316_SidebarPanel_ModeStatusColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ModeStatusColor);
        }
        private object get_317_SidebarPanel_HealthGradeText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HealthGradeText);
        }
        private object get_318_SidebarPanel_SysHealthDisplay(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SysHealthDisplay);
        }
        private object get_319_SidebarPanel_SysChipName(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SysChipName);
        }
        private object get_320_SidebarPanel_SysCpuDisplay(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SysCpuDisplay);
        }
        private object get_321_SidebarPanel_SysMemoryDisplay(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SysMemoryDisplay);
        }
        private object get_322_SidebarPanel_SysThermalDisplay(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SysThermalDisplay);
        }
        private object get_323_SidebarPanel_SysHealthAdvice(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SysHealthAdvice);
        }
        private object get_324_SidebarPanel_SysIsWarning(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SysIsWarning);
        }
        private object get_325_SidebarPanel_HealthGradeColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HealthGradeColor);
        }
        private object get_326_SidebarPanel_RecordingStatusText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordingStatusText);
        }
        private object get_327_SidebarPanel_HighlightStatusText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HighlightStatusText);
        }
        private object get_328_SidebarPanel_HighlightStatusColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HighlightStatusColor);
        }
        private object get_329_SidebarPanel_HasHighlightStatus(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HasHighlightStatus);
        }
        private object get_330_SidebarPanel_HighlightButtonIcon(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HighlightButtonIcon);
        }
        private object get_331_SidebarPanel_HighlightButtonBackground(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HighlightButtonBackground);
        }
        private object get_332_SidebarPanel_HighlightHeaderIcon(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HighlightHeaderIcon);
        }
        private object get_333_SidebarPanel_HighlightHeaderColor(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HighlightHeaderColor);
        }
        private object get_334_SidebarPanel_ReplayStatusBadge(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ReplayStatusBadge);
        }
        private object get_335_SidebarPanel_HasReplayStatus(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HasReplayStatus);
        }
        private object get_336_SidebarPanel_RecordIcon(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordIcon);
        }
        private object get_337_SidebarPanel_PauseIcon(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).PauseIcon);
        }
        private object get_338_SidebarPanel_RecordButtonBackground(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordButtonBackground);
        }
        private object get_339_SidebarPanel_IsRecordEnabled(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).IsRecordEnabled);
        }
        private object get_340_SidebarPanel_IsScreenshotEnabled(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).IsScreenshotEnabled);
        }
        private object get_341_SidebarPanel_AudioLevelPercent(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AudioLevelPercent);
        }
        private object get_342_SidebarPanel_FilterValuesText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterValuesText);
        }
        private object get_343_SidebarPanel_SystemTimeText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SystemTimeText);
        }
        private object get_344_SidebarPanel_HasGameStats(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HasGameStats);
        }
        private object get_345_SidebarPanel_HasSessionTime(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HasSessionTime);
        }
        private object get_346_SidebarPanel_CumulativeTimeText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CumulativeTimeText);
        }
        private object get_347_SidebarPanel_RecordingModeIndex(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).RecordingModeIndex);
        }
        private void set_347_SidebarPanel_RecordingModeIndex(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).RecordingModeIndex = (int)Value;
        }
        private object get_348_SidebarPanel_IsSilentReplayMode(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).IsSilentReplayMode);
        }
        private object get_349_SidebarPanel_OutputRootDisplay(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).OutputRootDisplay);
        }
        private object get_350_SidebarPanel_OutputDirDisplay(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).OutputDirDisplay);
        }
        private object get_351_SidebarPanel_ScreenshotDirDisplay(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ScreenshotDirDisplay);
        }
        private object get_352_SidebarPanel_BrightnessValue(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BrightnessValue);
        }
        private void set_352_SidebarPanel_BrightnessValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).BrightnessValue = (double)Value;
        }
        private object get_353_SidebarPanel_ContrastValue(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ContrastValue);
        }
        private void set_353_SidebarPanel_ContrastValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).ContrastValue = (double)Value;
        }
        private object get_354_SidebarPanel_SaturationValue(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SaturationValue);
        }
        private void set_354_SidebarPanel_SaturationValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).SaturationValue = (double)Value;
        }
        private object get_355_SidebarPanel_BrightnessDisplayText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).BrightnessDisplayText);
        }
        private object get_356_SidebarPanel_ContrastDisplayText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ContrastDisplayText);
        }
        private object get_357_SidebarPanel_SaturationDisplayText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SaturationDisplayText);
        }
        private object get_358_SidebarPanel_LutSectionLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutSectionLabel);
        }
        private object get_359_SidebarPanel_LutStudioTitle(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutStudioTitle);
        }
        private object get_360_SidebarPanel_LutStudioSubtitle(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutStudioSubtitle);
        }
        private object get_361_SidebarPanel_LutInfoTitle(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoTitle);
        }
        private object get_362_SidebarPanel_LutInfoBody(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoBody);
        }
        private object get_363_SidebarPanel_LutInfoTip(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoTip);
        }
        private object get_364_SidebarPanel_LutInfoLimit(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutInfoLimit);
        }
        private object get_365_SidebarPanel_LutOutputScope(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutOutputScope);
        }
        private object get_366_SidebarPanel_LutWorkflowTip(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutWorkflowTip);
        }
        private object get_367_SidebarPanel_StudioPresetLibraryLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).StudioPresetLibraryLabel);
        }
        private object get_368_SidebarPanel_LutCategoryAll(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryAll);
        }
        private object get_369_SidebarPanel_LutCategoryGame(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryGame);
        }
        private object get_370_SidebarPanel_LutCategoryLive(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryLive);
        }
        private object get_371_SidebarPanel_LutCategoryEcommerce(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryEcommerce);
        }
        private object get_372_SidebarPanel_LutCategoryCreative(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutCategoryCreative);
        }
        private object get_373_SidebarPanel_LutFavoritesLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutFavoritesLabel);
        }
        private object get_374_SidebarPanel_LutGameCards(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutGameCards);
        }
        private object get_375_SidebarPanel_LutLiveCards(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutLiveCards);
        }
        private object get_376_SidebarPanel_LutEcommerceCards(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutEcommerceCards);
        }
        private object get_377_SidebarPanel_LutCreativeCards(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutCreativeCards);
        }
        private object get_378_SidebarPanel_LutAllCards(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutAllCards);
        }
        private object get_379_SidebarPanel_LutFavoriteCards(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutFavoriteCards);
        }
        private object get_380_SidebarPanel_LutRecommendedCards(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutRecommendedCards);
        }
        private object get_381_SidebarPanel_LutBuiltinSectionLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutBuiltinSectionLabel);
        }
        private object get_382_SidebarPanel_LutGameClearLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutGameClearLabel);
        }
        private object get_383_SidebarPanel_LutLowLightLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutLowLightLabel);
        }
        private object get_384_SidebarPanel_LutLiveClearLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutLiveClearLabel);
        }
        private object get_385_SidebarPanel_LutImportLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutImportLabel);
        }
        private object get_386_SidebarPanel_LutNeutralLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutNeutralLabel);
        }
        private object get_387_SidebarPanel_LutCompareLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutCompareLabel);
        }
        private object get_388_SidebarPanel_LutApplyLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutApplyLabel);
        }
        private object get_389_SidebarPanel_LutCancelLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutCancelLabel);
        }
        private object get_390_SidebarPanel_LutStrengthLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthLabel);
        }
        private object get_391_SidebarPanel_LutStrengthSoftLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthSoftLabel);
        }
        private object get_392_SidebarPanel_LutStrengthBalancedLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthBalancedLabel);
        }
        private object get_393_SidebarPanel_LutStrengthBoldLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthBoldLabel);
        }
        private object get_394_SidebarPanel_LutDisplayName(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutDisplayName);
        }
        private object get_395_SidebarPanel_LutStatus(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutStatus);
        }
        private object get_396_SidebarPanel_LutStrengthText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthText);
        }
        private object get_397_SidebarPanel_LutStrengthValue(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthValue);
        }
        private void set_397_SidebarPanel_LutStrengthValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).LutStrengthValue = (double)Value;
        }
        private object get_398_SidebarPanel_IsLutEnabled(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).IsLutEnabled);
        }
        private void set_398_SidebarPanel_IsLutEnabled(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).IsLutEnabled = (bool)Value;
        }
        private object get_399_SidebarPanel_CanApplyLutDraft(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CanApplyLutDraft);
        }
        private object get_400_SidebarPanel_CanCancelLutDraft(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CanCancelLutDraft);
        }
        private object get_401_SidebarPanel_CanEditLut(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CanEditLut);
        }
        private object get_402_SidebarPanel_FilterChipLabel0(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel0);
        }
        private object get_403_SidebarPanel_FilterChipLabel1(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel1);
        }
        private object get_404_SidebarPanel_FilterChipLabel2(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel2);
        }
        private object get_405_SidebarPanel_FilterChipLabel3(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel3);
        }
        private object get_406_SidebarPanel_FilterChipLabel4(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel4);
        }
        private object get_407_SidebarPanel_FilterChipLabel5(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipLabel5);
        }
        private object get_408_SidebarPanel_FilterChipBackground0(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground0);
        }
        private object get_409_SidebarPanel_FilterChipBackground1(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground1);
        }
        private object get_410_SidebarPanel_FilterChipBackground2(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground2);
        }
        private object get_411_SidebarPanel_FilterChipBackground3(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground3);
        }
        private object get_412_SidebarPanel_FilterChipBackground4(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground4);
        }
        private object get_413_SidebarPanel_FilterChipBackground5(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipBackground5);
        }
        private object get_414_SidebarPanel_FilterChipForeground0(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground0);
        }
        private object get_415_SidebarPanel_FilterChipForeground1(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground1);
        }
        private object get_416_SidebarPanel_FilterChipForeground2(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground2);
        }
        private object get_417_SidebarPanel_FilterChipForeground3(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground3);
        }
        private object get_418_SidebarPanel_FilterChipForeground4(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground4);
        }
        private object get_419_SidebarPanel_FilterChipForeground5(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FilterChipForeground5);
        }
        private object get_420_SidebarPanel_AudioSensitivityValue(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AudioSensitivityValue);
        }
        private void set_420_SidebarPanel_AudioSensitivityValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).AudioSensitivityValue = (double)Value;
        }
        private object get_421_SidebarPanel_VisualSensitivityValue(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).VisualSensitivityValue);
        }
        private void set_421_SidebarPanel_VisualSensitivityValue(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SidebarPanel)instance).VisualSensitivityValue = (double)Value;
        }
        private object get_422_SidebarPanel_AudioSensitivityLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).AudioSensitivityLabel);
        }
        private object get_423_SidebarPanel_VisualSensitivityLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).VisualSensitivityLabel);
        }
        private object get_424_SidebarPanel_CooldownChipBackground30(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipBackground30);
        }
        private object get_425_SidebarPanel_CooldownChipBackground60(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipBackground60);
        }
        private object get_426_SidebarPanel_CooldownChipBackground120(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipBackground120);
        }
        private object get_427_SidebarPanel_CooldownChipBackground300(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipBackground300);
        }
        private object get_428_SidebarPanel_CooldownChipForeground30(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipForeground30);
        }
        private object get_429_SidebarPanel_CooldownChipForeground60(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipForeground60);
        }
        private object get_430_SidebarPanel_CooldownChipForeground120(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipForeground120);
        }
        private object get_431_SidebarPanel_CooldownChipForeground300(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CooldownChipForeground300);
        }
        private object get_432_SidebarPanel_ExtendChipBackground0(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipBackground0);
        }
        private object get_433_SidebarPanel_ExtendChipBackground3(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipBackground3);
        }
        private object get_434_SidebarPanel_ExtendChipBackground5(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipBackground5);
        }
        private object get_435_SidebarPanel_ExtendChipBackground8(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipBackground8);
        }
        private object get_436_SidebarPanel_ExtendChipBackground10(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipBackground10);
        }
        private object get_437_SidebarPanel_ExtendChipForeground0(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipForeground0);
        }
        private object get_438_SidebarPanel_ExtendChipForeground3(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipForeground3);
        }
        private object get_439_SidebarPanel_ExtendChipForeground5(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipForeground5);
        }
        private object get_440_SidebarPanel_ExtendChipForeground8(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipForeground8);
        }
        private object get_441_SidebarPanel_ExtendChipForeground10(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ExtendChipForeground10);
        }
        private object get_442_SidebarPanel_HourlyLimitChipBackground5(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipBackground5);
        }
        private object get_443_SidebarPanel_HourlyLimitChipBackground10(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipBackground10);
        }
        private object get_444_SidebarPanel_HourlyLimitChipBackground20(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipBackground20);
        }
        private object get_445_SidebarPanel_HourlyLimitChipBackground30(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipBackground30);
        }
        private object get_446_SidebarPanel_HourlyLimitChipBackground50(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipBackground50);
        }
        private object get_447_SidebarPanel_HourlyLimitChipForeground5(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipForeground5);
        }
        private object get_448_SidebarPanel_HourlyLimitChipForeground10(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipForeground10);
        }
        private object get_449_SidebarPanel_HourlyLimitChipForeground20(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipForeground20);
        }
        private object get_450_SidebarPanel_HourlyLimitChipForeground30(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipForeground30);
        }
        private object get_451_SidebarPanel_HourlyLimitChipForeground50(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HourlyLimitChipForeground50);
        }
        private object get_452_SidebarPanel_ManufacturerText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ManufacturerText);
        }
        private object get_453_SidebarPanel_HasManufacturer(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HasManufacturer);
        }
        private object get_454_SidebarPanel_SupportedFormatsHeader(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SupportedFormatsHeader);
        }
        private object get_455_SidebarPanel_FormatSummaryText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FormatSummaryText);
        }
        private object get_456_SidebarPanel_UserDataVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).UserDataVisibility);
        }
        private object get_457_SidebarPanel_UserDataConflictVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).UserDataConflictVisibility);
        }
        private object get_458_SidebarPanel_UserDataRetryLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).UserDataRetryLabel);
        }
        private object get_459_SidebarPanel_UserDataImportLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).UserDataImportLabel);
        }
        private object get_460_SidebarPanel_UserDataReviewLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).UserDataReviewLabel);
        }
        private object get_461_SidebarPanel_UserDataRetryEnabled(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).UserDataRetryEnabled);
        }
        private object get_462_SidebarPanel_UserDataImportEnabled(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).UserDataImportEnabled);
        }
        private object get_463_SidebarPanel_UserDataStatus(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).UserDataStatus);
        }
        private object get_464_SidebarPanel_HudDensityLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HudDensityLabel);
        }
        private object get_465_SidebarPanel_HudDensityCompactLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HudDensityCompactLabel);
        }
        private object get_466_SidebarPanel_HudDensityComfortableLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).HudDensityComfortableLabel);
        }
        private object get_467_SidebarPanel_SelectedHudDensityIndex(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SelectedHudDensityIndex);
        }
        private object get_468_SidebarPanel_TimeFormatLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).TimeFormatLabel);
        }
        private object get_469_SidebarPanel_TimeFormat12Label(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).TimeFormat12Label);
        }
        private object get_470_SidebarPanel_TimeFormat24Label(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).TimeFormat24Label);
        }
        private object get_471_SidebarPanel_SelectedTimeFormatIndex(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).SelectedTimeFormatIndex);
        }
        private object get_472_SidebarPanel_ReduceMotionLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).ReduceMotionLabel);
        }
        private object get_473_SidebarPanel_DisplayedReduceMotion(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).DisplayedReduceMotion);
        }
        private object get_474_SidebarPanel_CanChooseLanguage(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).CanChooseLanguage);
        }
        private object get_475_SidebarPanel_FollowSystemLanguageLabel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SidebarPanel)instance).FollowSystemLanguageLabel);
        }
        private object get_476_SourceSwitchSuggestionBanner_ViewModel(object instance)
        {
            return (object)(((global::SelvoNor.Controls.SourceSwitchSuggestionBanner)instance).ViewModel);
        }
        private void set_476_SourceSwitchSuggestionBanner_ViewModel(object instance, object Value)
        {
            ((global::SelvoNor.Controls.SourceSwitchSuggestionBanner)instance).ViewModel = (global::SelvoNor.ViewModels.MainViewModel)Value;
        }
        private object get_477_ToastNotification_Message(object instance)
        {
            return (object)(((global::SelvoNor.Controls.ToastNotification)instance).Message);
        }
        private void set_477_ToastNotification_Message(object instance, object Value)
        {
            ((global::SelvoNor.Controls.ToastNotification)instance).Message = (string)Value;
        }
        private object get_478_ToastNotification_ActionText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.ToastNotification)instance).ActionText);
        }
        private void set_478_ToastNotification_ActionText(object instance, object Value)
        {
            ((global::SelvoNor.Controls.ToastNotification)instance).ActionText = (string)Value;
        }
        private object get_479_ToastNotification_IsOpen(object instance)
        {
            return (object)(((global::SelvoNor.Controls.ToastNotification)instance).IsOpen);
        }
        private void set_479_ToastNotification_IsOpen(object instance, object Value)
        {
            ((global::SelvoNor.Controls.ToastNotification)instance).IsOpen = (bool)Value;
        }
        private object get_480_ToastNotification_FilePath(object instance)
        {
            return (object)(((global::SelvoNor.Controls.ToastNotification)instance).FilePath);
        }
        private void set_480_ToastNotification_FilePath(object instance, object Value)
        {
            ((global::SelvoNor.Controls.ToastNotification)instance).FilePath = (string)Value;
        }
        private object get_481_ToastNotification_OpenActionText(object instance)
        {
            return (object)(((global::SelvoNor.Controls.ToastNotification)instance).OpenActionText);
        }
        private object get_482_MainPage_HardwareGiftPromptVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HardwareGiftPromptVisibility);
        }
        private object get_483_MainPage_HardwareGiftPromptBody(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HardwareGiftPromptBody);
        }
        private object get_484_MainPage_HardwareGiftPromptClaimLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HardwareGiftPromptClaimLabel);
        }
        private object get_485_MainPage_HardwareGiftPromptDismissLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HardwareGiftPromptDismissLabel);
        }
        private object get_486_MainPage_ViewModel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ViewModel);
        }
        private object get_487_MainPage_LightStudioIconGeometry(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).LightStudioIconGeometry);
        }
        private object get_488_MainPage_DevicePlaceholder(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).DevicePlaceholder);
        }
        private object get_489_MainPage_ScreenshotTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ScreenshotTooltip);
        }
        private object get_490_MainPage_ScreenshotLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ScreenshotLabel);
        }
        private object get_491_MainPage_GifTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).GifTooltip);
        }
        private object get_492_MainPage_GifButtonIcon(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).GifButtonIcon);
        }
        private object get_493_MainPage_RecordTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).RecordTooltip);
        }
        private object get_494_MainPage_PauseTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PauseTooltip);
        }
        private object get_495_MainPage_ReplayTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ReplayTooltip);
        }
        private object get_496_MainPage_HighlightTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HighlightTooltip);
        }
        private object get_497_MainPage_MuteTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MuteTooltip);
        }
        private object get_498_MainPage_RefreshTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).RefreshTooltip);
        }
        private object get_499_MainPage_RefreshLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).RefreshLabel);
        }
        private object get_500_MainPage_GameModeTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).GameModeTooltip);
        }
        private object get_501_MainPage_GameModeLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).GameModeLabel);
        }
        private object get_502_MainPage_AlwaysOnTopTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).AlwaysOnTopTooltip);
        }
        private object get_503_MainPage_SidebarTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).SidebarTooltip);
        }
        private object get_504_MainPage_CompactPreviewEnterTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).CompactPreviewEnterTooltip);
        }
        private object get_505_MainPage_CompactPreviewPinTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).CompactPreviewPinTooltip);
        }
        private object get_506_MainPage_CompactPreviewRestoreTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).CompactPreviewRestoreTooltip);
        }
        private object get_507_MainPage_PictureMenuLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PictureMenuLabel);
        }
        private object get_508_MainPage_PictureMenuStyleLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PictureMenuStyleLabel);
        }
        private object get_509_MainPage_PictureMenuGuidesLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PictureMenuGuidesLabel);
        }
        private object get_510_MainPage_PictureMenuAdjustLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PictureMenuAdjustLabel);
        }
        private object get_511_MainPage_PictureMenuBeautyLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PictureMenuBeautyLabel);
        }
        private object get_512_MainPage_PictureSectionColorLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PictureSectionColorLabel);
        }
        private object get_513_MainPage_PictureSectionFramingLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PictureSectionFramingLabel);
        }
        private object get_514_MainPage_PictureSectionPortraitLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PictureSectionPortraitLabel);
        }
        private object get_515_MainPage_MoreMenuLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MoreMenuLabel);
        }
        private object get_516_MainPage_SwitchToClassicLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).SwitchToClassicLabel);
        }
        private object get_517_MainPage_SimpleLayoutMenuLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).SimpleLayoutMenuLabel);
        }
        private object get_518_MainPage_FeatureSearchLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).FeatureSearchLabel);
        }
        private object get_519_MainPage_QuickStartLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).QuickStartLabel);
        }
        private object get_520_MainPage_IsSimpleLayout(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).IsSimpleLayout);
        }
        private object get_521_MainPage_MenuFileLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuFileLabel);
        }
        private object get_522_MainPage_MenuEditLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuEditLabel);
        }
        private object get_523_MainPage_MenuViewLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuViewLabel);
        }
        private object get_524_MainPage_MenuCaptureLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuCaptureLabel);
        }
        private object get_525_MainPage_MenuToolsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuToolsLabel);
        }
        private object get_526_MainPage_MenuHelpLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuHelpLabel);
        }
        private object get_527_MainPage_MenuRecordLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuRecordLabel);
        }
        private object get_528_MainPage_MenuOpenOutputLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuOpenOutputLabel);
        }
        private object get_529_MainPage_MenuExitLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuExitLabel);
        }
        private object get_530_MainPage_MenuCopyDiagnosticsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuCopyDiagnosticsLabel);
        }
        private object get_531_MainPage_MenuSettingsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuSettingsLabel);
        }
        private object get_532_MainPage_MenuAccountLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuAccountLabel);
        }
        private object get_533_MainPage_MenuWorkspaceLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuWorkspaceLabel);
        }
        private object get_534_MainPage_MenuAccountProLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuAccountProLabel);
        }
        private object get_535_MainPage_MenuProLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuProLabel);
        }
        private object get_536_MainPage_MenuGuideLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuGuideLabel);
        }
        private object get_537_MainPage_MenuOnboardingLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuOnboardingLabel);
        }
        private object get_538_MainPage_MenuLightStudioLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuLightStudioLabel);
        }
        private object get_539_MainPage_MenuCompositionLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuCompositionLabel);
        }
        private object get_540_MainPage_MenuFullscreenLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuFullscreenLabel);
        }
        private object get_541_MainPage_MenuSidebarLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuSidebarLabel);
        }
        private object get_542_MainPage_MenuHudLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuHudLabel);
        }
        private object get_543_MainPage_MenuAlwaysOnTopLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuAlwaysOnTopLabel);
        }
        private object get_544_MainPage_MenuCompactPreviewLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuCompactPreviewLabel);
        }
        private object get_545_MainPage_MenuSelectDeviceLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuSelectDeviceLabel);
        }
        private object get_546_MainPage_MenuMuteLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuMuteLabel);
        }
        private object get_547_MainPage_MenuPreviewFitLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuPreviewFitLabel);
        }
        private object get_548_MainPage_MenuDirectorUndoLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuDirectorUndoLabel);
        }
        private object get_549_MainPage_MenuDirectorRedoLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuDirectorRedoLabel);
        }
        private object get_550_MainPage_MenuDirectorAddSceneLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuDirectorAddSceneLabel);
        }
        private object get_551_MainPage_MenuDirectorRenameSceneLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuDirectorRenameSceneLabel);
        }
        private object get_552_MainPage_MenuDirectorAddSourcesLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuDirectorAddSourcesLabel);
        }
        private object get_553_MainPage_MenuDirectorOutputLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuDirectorOutputLabel);
        }
        private object get_554_MainPage_MenuDirectorPromoteLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuDirectorPromoteLabel);
        }
        private object get_555_MainPage_MenuDirectorInspectLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuDirectorInspectLabel);
        }
        private object get_556_MainPage_CanUseDirectorCommands(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).CanUseDirectorCommands);
        }
        private object get_557_MainPage_CanUndoDirector(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).CanUndoDirector);
        }
        private object get_558_MainPage_CanRedoDirector(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).CanRedoDirector);
        }
        private object get_559_MainPage_MenuAdjustmentLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuAdjustmentLabel);
        }
        private object get_560_MainPage_MenuAndroidPhoneSourceLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuAndroidPhoneSourceLabel);
        }
        private object get_561_MainPage_MenuHelpCenterLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuHelpCenterLabel);
        }
        private object get_562_MainPage_DirectorFeatureGuideName(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).DirectorFeatureGuideName);
        }
        private object get_563_MainPage_LightStudioFeatureGuideName(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).LightStudioFeatureGuideName);
        }
        private object get_564_MainPage_LinkFeatureGuideName(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).LinkFeatureGuideName);
        }
        private object get_565_MainPage_MenuTroubleshootingLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuTroubleshootingLabel);
        }
        private object get_566_MainPage_MenuFeedbackLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuFeedbackLabel);
        }
        private object get_567_MainPage_MenuOpenLogsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuOpenLogsLabel);
        }
        private object get_568_MainPage_MenuShortcutsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuShortcutsLabel);
        }
        private object get_569_MainPage_MenuCheckUpdatesLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuCheckUpdatesLabel);
        }
        private object get_570_MainPage_MenuAboutLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MenuAboutLabel);
        }
        private object get_571_MainPage_AccountEntryLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).AccountEntryLabel);
        }
        private object get_572_MainPage_AccountAvatarSource(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).AccountAvatarSource);
        }
        private object get_573_MainPage_RecordShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).RecordShortcutText);
        }
        private object get_574_MainPage_ScreenshotShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ScreenshotShortcutText);
        }
        private object get_575_MainPage_FullscreenShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).FullscreenShortcutText);
        }
        private object get_576_MainPage_SidebarShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).SidebarShortcutText);
        }
        private object get_577_MainPage_HudShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).HudShortcutText);
        }
        private object get_578_MainPage_AlwaysOnTopShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).AlwaysOnTopShortcutText);
        }
        private object get_579_MainPage_CompactPreviewShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).CompactPreviewShortcutText);
        }
        private object get_580_MainPage_RefreshShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).RefreshShortcutText);
        }
        private object get_581_MainPage_MuteShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MuteShortcutText);
        }
        private object get_582_MainPage_AdjustmentShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).AdjustmentShortcutText);
        }
        private object get_583_MainPage_MonitoringToolsText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).MonitoringToolsText);
        }
        private object get_584_MainPage_SettingsShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).SettingsShortcutText);
        }
        private object get_585_MainPage_LogsShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).LogsShortcutText);
        }
        private object get_586_MainPage_ShortcutsShortcutText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ShortcutsShortcutText);
        }
        private object get_587_MainPage_ObsConflictTitle(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ObsConflictTitle);
        }
        private object get_588_MainPage_PreemptObsLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).PreemptObsLabel);
        }
        private object get_589_MainPage_DismissTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).DismissTooltip);
        }
        private object get_590_MainPage_ObsConflictBannerVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ObsConflictBannerVisibility);
        }
        private object get_591_MainPage_FourKUsb3GuidanceVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).FourKUsb3GuidanceVisibility);
        }
        private object get_592_MainPage_FourKUsb3GuidanceBody(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).FourKUsb3GuidanceBody);
        }
        private object get_593_MainPage_Recommend4kBannerVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).Recommend4kBannerVisibility);
        }
        private object get_594_MainPage_Recommend4kTitle(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).Recommend4kTitle);
        }
        private object get_595_MainPage_Recommend4kBody(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).Recommend4kBody);
        }
        private object get_596_MainPage_SwitchTo4kLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).SwitchTo4kLabel);
        }
        private object get_597_MainPage_DontShowAgain4kLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).DontShowAgain4kLabel);
        }
        private object get_598_MainPage_Recommend4kDismissTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).Recommend4kDismissTooltip);
        }
        private object get_599_MainPage_FitFillTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).FitFillTooltip);
        }
        private object get_600_MainPage_FitFillLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).FitFillLabel);
        }
        private object get_601_MainPage_FitFillIcon(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).FitFillIcon);
        }
        private object get_602_MainPage_ToolbarVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ToolbarVisibility);
        }
        private object get_603_MainPage_SidebarVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).SidebarVisibility);
        }
        private object get_604_MainPage_SignalDotColor(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).SignalDotColor);
        }
        private object get_605_MainPage_CaptureStatusAutomationName(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).CaptureStatusAutomationName);
        }
        private object get_606_MainPage_RecordIcon(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).RecordIcon);
        }
        private object get_607_MainPage_RecordButtonText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).RecordButtonText);
        }
        private object get_608_MainPage_IsSingleViewMode(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).IsSingleViewMode);
        }
        private object get_609_MainPage_SingleViewVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).SingleViewVisibility);
        }
        private object get_610_MainPage_ToolbarPririliaLinkVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ToolbarPririliaLinkVisibility);
        }
        private object get_611_MainPage_AudioToolbarVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).AudioToolbarVisibility);
        }
        private object get_612_MainPage_ToolbarGifVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ToolbarGifVisibility);
        }
        private object get_613_MainPage_DirectorViewVisibility(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).DirectorViewVisibility);
        }
        private object get_614_MainPage_SingleViewModeLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).SingleViewModeLabel);
        }
        private object get_615_MainPage_DirectorModeLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).DirectorModeLabel);
        }
        private void set_752_TabView_TabItemTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        private object get_753_TabView_TabItemsSource(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemsSource);
        }
        private void set_753_TabView_TabItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemsSource = (object)Value;
        }
        private object get_754_TabView_TabStripFooter(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripFooter);
        }
        private void set_754_TabView_TabStripFooter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripFooter = (object)Value;
        }
        private object get_755_TabView_TabStripFooterTemplate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripFooterTemplate);
        }
        private void set_755_TabView_TabStripFooterTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripFooterTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_756_TabView_TabStripHeader(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeader);
        }
        private void set_756_TabView_TabStripHeader(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeader = (object)Value;
        }
        private object get_757_TabView_TabStripHeaderTemplate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeaderTemplate);
        }
        private void set_757_TabView_TabStripHeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_758_PririliaLinkConnectionStatistics_ShowTitle(object instance)
        {
            return (object)(((global::SelvoNor.Views.PririliaLinkConnectionStatistics)instance).ShowTitle);
        }
        private void set_758_PririliaLinkConnectionStatistics_ShowTitle(object instance, object Value)
        {
            ((global::SelvoNor.Views.PririliaLinkConnectionStatistics)instance).ShowTitle = (bool)Value;
        }
        private object get_759_TabViewItem_IsClosable(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IsClosable);
        }
        private void set_759_TabViewItem_IsClosable(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IsClosable = (bool)Value;
        }
        private object get_760_TabViewItem_IconSource(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IconSource);
        }
        private void set_760_TabViewItem_IconSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
        }
        private object get_761_TabViewItem_Header(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).Header);
        }
        private void set_761_TabViewItem_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).Header = (object)Value;
        }
        private object get_762_TabViewItem_HeaderTemplate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).HeaderTemplate);
        }
        private void set_762_TabViewItem_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_763_TabViewItem_TabViewTemplateSettings(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).TabViewTemplateSettings);
        }
        private object get_764_NumberBox_Header(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Header);
        }
        private void set_764_NumberBox_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Header = (object)Value;
        }
        private object get_765_NumberBox_Value(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Value);
        }
        private void set_765_NumberBox_Value(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Value = (double)Value;
        }
        private object get_766_NumberBox_Minimum(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Minimum);
        }
        private void set_766_NumberBox_Minimum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Minimum = (double)Value;
        }
        private object get_767_NumberBox_Maximum(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Maximum);
        }
        private void set_767_NumberBox_Maximum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Maximum = (double)Value;
        }
        private object get_768_NumberBox_SpinButtonPlacementMode(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SpinButtonPlacementMode);
        }
        private void set_768_NumberBox_SpinButtonPlacementMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SpinButtonPlacementMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode)Value;
        }
        private object get_769_NumberBox_AcceptsExpression(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).AcceptsExpression);
        }
        private void set_769_NumberBox_AcceptsExpression(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).AcceptsExpression = (bool)Value;
        }
        private object get_770_NumberBox_Description(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Description);
        }
        private void set_770_NumberBox_Description(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Description = (object)Value;
        }
        private object get_771_NumberBox_HeaderTemplate(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).HeaderTemplate);
        }
        private void set_771_NumberBox_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_772_NumberBox_IsWrapEnabled(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).IsWrapEnabled);
        }
        private void set_772_NumberBox_IsWrapEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).IsWrapEnabled = (bool)Value;
        }
        private object get_773_NumberBox_LargeChange(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).LargeChange);
        }
        private void set_773_NumberBox_LargeChange(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).LargeChange = (double)Value;
        }
        private object get_774_NumberBox_NumberFormatter(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).NumberFormatter);
        }
        private void set_774_NumberBox_NumberFormatter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).NumberFormatter = (global::Windows.Globalization.NumberFormatting.INumberFormatter2)Value;
        }
        private object get_775_NumberBox_PlaceholderText(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PlaceholderText);
        }
        private void set_775_NumberBox_PlaceholderText(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PlaceholderText = (string)Value;
        }
        private object get_776_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PreventKeyboardDisplayOnProgrammaticFocus);
        }
        private void set_776_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PreventKeyboardDisplayOnProgrammaticFocus = (bool)Value;
        }
        private object get_777_NumberBox_SelectionFlyout(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionFlyout);
        }
        private void set_777_NumberBox_SelectionFlyout(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionFlyout = (global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase)Value;
        }
        private object get_778_NumberBox_SelectionHighlightColor(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionHighlightColor);
        }
        private void set_778_NumberBox_SelectionHighlightColor(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionHighlightColor = (global::Microsoft.UI.Xaml.Media.SolidColorBrush)Value;
        }
        private object get_779_NumberBox_SmallChange(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SmallChange);
        }
        private void set_779_NumberBox_SmallChange(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SmallChange = (double)Value;
        }
        private object get_780_NumberBox_Text(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Text);
        }
        private void set_780_NumberBox_Text(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Text = (string)Value;
        }
        private object get_781_NumberBox_TextReadingOrder(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).TextReadingOrder);
        }
        private void set_781_NumberBox_TextReadingOrder(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).TextReadingOrder = (global::Microsoft.UI.Xaml.TextReadingOrder)Value;
        }
        private object get_782_NumberBox_ValidationMode(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).ValidationMode);
        }
        private void set_782_NumberBox_ValidationMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).ValidationMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode)Value;
        }
        private object get_783_AndroidPhoneSourceDialog_AIControlRequested(object instance)
        {
            return (object)(((global::SelvoNor.Views.AndroidPhoneSourceDialog)instance).AIControlRequested);
        }
        private object get_784_MyTicketsPanel_Tickets(object instance)
        {
            return (object)(((global::SelvoNor.Views.MyTicketsPanel)instance).Tickets);
        }
        private object get_785_TicketRowVm_TicketId(object instance)
        {
            return (object)(((global::SelvoNor.Views.TicketRowVm)instance).TicketId);
        }
        private void set_785_TicketRowVm_TicketId(object instance, object Value)
        {
            ((global::SelvoNor.Views.TicketRowVm)instance).TicketId = (string)Value;
        }
        private object get_786_TicketRowVm_SubmittedAt(object instance)
        {
            return (object)(((global::SelvoNor.Views.TicketRowVm)instance).SubmittedAt);
        }
        private void set_786_TicketRowVm_SubmittedAt(object instance, object Value)
        {
            ((global::SelvoNor.Views.TicketRowVm)instance).SubmittedAt = (string)Value;
        }
        private object get_787_TicketRowVm_LastMessageAt(object instance)
        {
            return (object)(((global::SelvoNor.Views.TicketRowVm)instance).LastMessageAt);
        }
        private void set_787_TicketRowVm_LastMessageAt(object instance, object Value)
        {
            ((global::SelvoNor.Views.TicketRowVm)instance).LastMessageAt = (string)Value;
        }
        private object get_788_TicketRowVm_UserDescription(object instance)
        {
            return (object)(((global::SelvoNor.Views.TicketRowVm)instance).UserDescription);
        }
        private void set_788_TicketRowVm_UserDescription(object instance, object Value)
        {
            ((global::SelvoNor.Views.TicketRowVm)instance).UserDescription = (string)Value;
        }
        private object get_789_TicketRowVm_Status(object instance)
        {
            return (object)(((global::SelvoNor.Views.TicketRowVm)instance).Status);
        }
        private void set_789_TicketRowVm_Status(object instance, object Value)
        {
            ((global::SelvoNor.Views.TicketRowVm)instance).Status = (string)Value;
        }
        private object get_790_TicketRowVm_HasNewReply(object instance)
        {
            return (object)(((global::SelvoNor.Views.TicketRowVm)instance).HasNewReply);
        }
        private void set_790_TicketRowVm_HasNewReply(object instance, object Value)
        {
            ((global::SelvoNor.Views.TicketRowVm)instance).HasNewReply = (bool)Value;
        }
        private object get_791_TicketRowVm_UnreadCount(object instance)
        {
            return (object)(((global::SelvoNor.Views.TicketRowVm)instance).UnreadCount);
        }
        private void set_791_TicketRowVm_UnreadCount(object instance, object Value)
        {
            ((global::SelvoNor.Views.TicketRowVm)instance).UnreadCount = (int)Value;
        }
        private object get_792_TicketRowVm_StatusLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.TicketRowVm)instance).StatusLabel);
        }
        private object get_793_TicketRowVm_LastUpdateLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.TicketRowVm)instance).LastUpdateLabel);
        }
        private object get_794_GifMakerDialog_RecentFiles(object instance)
        {
            return (object)(((global::SelvoNor.Views.GifMakerDialog)instance).RecentFiles);
        }
        private object get_795_GifMakerDialog_CanGenerate(object instance)
        {
            return (object)(((global::SelvoNor.Views.GifMakerDialog)instance).CanGenerate);
        }
        private object get_796_GifMakerDialog_HasVideo(object instance)
        {
            return (object)(((global::SelvoNor.Views.GifMakerDialog)instance).HasVideo);
        }
        private object get_797_FileInfo_Directory(object instance)
        {
            return (object)(((global::System.IO.FileInfo)instance).Directory);
        }
        private object get_798_FileInfo_DirectoryName(object instance)
        {
            return (object)(((global::System.IO.FileInfo)instance).DirectoryName);
        }
        private object get_799_FileInfo_Exists(object instance)
        {
            return (object)(((global::System.IO.FileInfo)instance).Exists);
        }
        private object get_800_FileInfo_IsReadOnly(object instance)
        {
            return (object)(((global::System.IO.FileInfo)instance).IsReadOnly);
        }
        private void set_800_FileInfo_IsReadOnly(object instance, object Value)
        {
            ((global::System.IO.FileInfo)instance).IsReadOnly = (bool)Value;
        }
        private object get_801_FileInfo_Length(object instance)
        {
            return (object)(((global::System.IO.FileInfo)instance).Length);
        }
        private object get_802_FileInfo_Name(object instance)
        {
            return (object)(((global::System.IO.FileInfo)instance).Name);
        }
        private object get_803_FileSystemInfo_Attributes(object instance)
        {
            return (object)(((global::System.IO.FileSystemInfo)instance).Attributes);
        }
        private void set_803_FileSystemInfo_Attributes(object instance, object Value)
        {
            ((global::System.IO.FileSystemInfo)instance).Attributes = (global::System.IO.FileAttributes)Value;
        }
        private object get_804_FileSystemInfo_CreationTime(object instance)
        {
            return (object)(((global::System.IO.FileSystemInfo)instance).CreationTime);
        }
        private void set_804_FileSystemInfo_CreationTime(object instance, object Value)
        {
            ((global::System.IO.FileSystemInfo)instance).CreationTime = (global::System.DateTime)Value;
        }
        private object get_805_FileSystemInfo_CreationTimeUtc(object instance)
        {
            return (object)(((global::System.IO.FileSystemInfo)instance).CreationTimeUtc);
        }
        private void set_805_FileSystemInfo_CreationTimeUtc(object instance, object Value)
        {
            ((global::System.IO.FileSystemInfo)instance).CreationTimeUtc = (global::System.DateTime)Value;
        }
        private object get_806_FileSystemInfo_Extension(object instance)
        {
            return (object)(((global::System.IO.FileSystemInfo)instance).Extension);
        }
        private object get_807_FileSystemInfo_FullName(object instance)
        {
            return (object)(((global::System.IO.FileSystemInfo)instance).FullName);
        }
        private object get_808_FileSystemInfo_LastAccessTime(object instance)
        {
            return (object)(((global::System.IO.FileSystemInfo)instance).LastAccessTime);
        }
        private void set_808_FileSystemInfo_LastAccessTime(object instance, object Value)
        {
            ((global::System.IO.FileSystemInfo)instance).LastAccessTime = (global::System.DateTime)Value;
        }
        private object get_809_FileSystemInfo_LastAccessTimeUtc(object instance)
        {
            return (object)(((global::System.IO.FileSystemInfo)instance).LastAccessTimeUtc);
        }
        private void set_809_FileSystemInfo_LastAccessTimeUtc(object instance, object Value)
        {
            ((global::System.IO.FileSystemInfo)instance).LastAccessTimeUtc = (global::System.DateTime)Value;
        }
        private object get_810_FileSystemInfo_LastWriteTime(object instance)
        {
            return (object)(((global::System.IO.FileSystemInfo)instance).LastWriteTime);
        }
        private void set_810_FileSystemInfo_LastWriteTime(object instance, object Value)
        {
            ((global::System.IO.FileSystemInfo)instance).LastWriteTime = (global::System.DateTime)Value;
        }
        private object get_811_FileSystemInfo_LastWriteTimeUtc(object instance)
        {
            return (object)(((global::System.IO.FileSystemInfo)instance).LastWriteTimeUtc);
        }
        private void set_811_FileSystemInfo_LastWriteTimeUtc(object instance, object Value)
        {
            ((global::System.IO.FileSystemInfo)instance).LastWriteTimeUtc = (global::System.DateTime)Value;
        }
        private object get_812_FileSystemInfo_LinkTarget(object instance)
        {
            return (object)(((global::System.IO.FileSystemInfo)instance).LinkTarget);
        }
        private object get_813_FileSystemInfo_UnixFileMode(object instance)
        {
            return (object)(((global::System.IO.FileSystemInfo)instance).UnixFileMode);
        }
        private void set_813_FileSystemInfo_UnixFileMode(object instance, object Value)
        {
            ((global::System.IO.FileSystemInfo)instance).UnixFileMode = (global::System.IO.UnixFileMode)Value;
        }
        private object get_814_HighlightDetailDialog_TotalCount(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightDetailDialog)instance).TotalCount);
        }
        private object get_815_HighlightDetailDialog_SavedCount(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightDetailDialog)instance).SavedCount);
        }
        private object get_816_HighlightDetailDialog_HourlyUsage(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightDetailDialog)instance).HourlyUsage);
        }
        private object get_817_HighlightDetailDialog_Events(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightDetailDialog)instance).Events);
        }
        private object get_818_HighlightDetailDialog_DetailTotalLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightDetailDialog)instance).DetailTotalLabel);
        }
        private object get_819_HighlightDetailDialog_DetailSavedLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightDetailDialog)instance).DetailSavedLabel);
        }
        private object get_820_HighlightDetailDialog_DetailThisHourLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightDetailDialog)instance).DetailThisHourLabel);
        }
        private object get_821_HighlightDetailDialog_NoEventsText(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightDetailDialog)instance).NoEventsText);
        }
        private object get_822_HighlightDetailDialog_NoEventsDescText(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightDetailDialog)instance).NoEventsDescText);
        }
        private object get_823_HighlightEventDisplay_Type(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightEventDisplay)instance).Type);
        }
        private void set_823_HighlightEventDisplay_Type(object instance, object Value)
        {
            ((global::SelvoNor.Views.HighlightEventDisplay)instance).Type = (string)Value;
        }
        private object get_824_HighlightEventDisplay_TimeDisplay(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightEventDisplay)instance).TimeDisplay);
        }
        private void set_824_HighlightEventDisplay_TimeDisplay(object instance, object Value)
        {
            ((global::SelvoNor.Views.HighlightEventDisplay)instance).TimeDisplay = (string)Value;
        }
        private object get_825_HighlightEventDisplay_ConfidenceDisplay(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightEventDisplay)instance).ConfidenceDisplay);
        }
        private void set_825_HighlightEventDisplay_ConfidenceDisplay(object instance, object Value)
        {
            ((global::SelvoNor.Views.HighlightEventDisplay)instance).ConfidenceDisplay = (string)Value;
        }
        private object get_826_HighlightEventDisplay_FilePath(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightEventDisplay)instance).FilePath);
        }
        private void set_826_HighlightEventDisplay_FilePath(object instance, object Value)
        {
            ((global::SelvoNor.Views.HighlightEventDisplay)instance).FilePath = (string)Value;
        }
        private object get_827_HighlightEventDisplay_ShowInExplorerTooltip(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightEventDisplay)instance).ShowInExplorerTooltip);
        }
        private void set_827_HighlightEventDisplay_ShowInExplorerTooltip(object instance, object Value)
        {
            ((global::SelvoNor.Views.HighlightEventDisplay)instance).ShowInExplorerTooltip = (string)Value;
        }
        private object get_828_HighlightEventDisplay_Thumbnail(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightEventDisplay)instance).Thumbnail);
        }
        private void set_828_HighlightEventDisplay_Thumbnail(object instance, object Value)
        {
            ((global::SelvoNor.Views.HighlightEventDisplay)instance).Thumbnail = (global::Microsoft.UI.Xaml.Media.ImageSource)Value;
        }
        private object get_829_HighlightEventDisplay_ThumbnailPlaceholderVisible(object instance)
        {
            return (object)(((global::SelvoNor.Views.HighlightEventDisplay)instance).ThumbnailPlaceholderVisible);
        }
        private object get_830_HubFirmwareWindow_PreventAppClose(object instance)
        {
            return (object)(((global::SelvoNor.Views.HubFirmwareWindow)instance).PreventAppClose);
        }
        private object get_831_MonitorAnalysisOverlay_IsProUnlocked(object instance)
        {
            return (object)(((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).IsProUnlocked);
        }
        private void set_831_MonitorAnalysisOverlay_IsProUnlocked(object instance, object Value)
        {
            ((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).IsProUnlocked = (bool)Value;
        }
        private object get_832_MonitorAnalysisOverlay_IsMirrored(object instance)
        {
            return (object)(((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).IsMirrored);
        }
        private void set_832_MonitorAnalysisOverlay_IsMirrored(object instance, object Value)
        {
            ((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).IsMirrored = (bool)Value;
        }
        private object get_833_MonitorAnalysisOverlay_SourceWidth(object instance)
        {
            return (object)(((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).SourceWidth);
        }
        private void set_833_MonitorAnalysisOverlay_SourceWidth(object instance, object Value)
        {
            ((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).SourceWidth = (int)Value;
        }
        private object get_834_MonitorAnalysisOverlay_SourceHeight(object instance)
        {
            return (object)(((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).SourceHeight);
        }
        private void set_834_MonitorAnalysisOverlay_SourceHeight(object instance, object Value)
        {
            ((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).SourceHeight = (int)Value;
        }
        private object get_835_MonitorAnalysisOverlay_PreviewStretch(object instance)
        {
            return (object)(((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).PreviewStretch);
        }
        private void set_835_MonitorAnalysisOverlay_PreviewStretch(object instance, object Value)
        {
            ((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).PreviewStretch = (global::Microsoft.UI.Xaml.Media.Stretch)Value;
        }
        private object get_836_MonitorAnalysisOverlay_IsActive(object instance)
        {
            return (object)(((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).IsActive);
        }
        private void set_836_MonitorAnalysisOverlay_IsActive(object instance, object Value)
        {
            ((global::SelvoNor.Controls.MonitorAnalysisOverlay)instance).IsActive = (bool)Value;
        }
        private object get_837_OnboardingDialog_StartingFeature(object instance)
        {
            return (object)(((global::SelvoNor.Views.OnboardingDialog)instance).StartingFeature);
        }
        private object get_838_OnboardingDialog_CompletedExplicitly(object instance)
        {
            return (object)(((global::SelvoNor.Views.OnboardingDialog)instance).CompletedExplicitly);
        }
        private object get_839_OnboardingDialog_Audience(object instance)
        {
            return (object)(((global::SelvoNor.Views.OnboardingDialog)instance).Audience);
        }
        private void set_839_OnboardingDialog_Audience(object instance, object Value)
        {
            ((global::SelvoNor.Views.OnboardingDialog)instance).Audience = (global::SelvoNor.CoreLogic.FirstRunAudience)Value;
        }
        private object get_840_PhoneAIControlDialog_ConnectionSetupRequested(object instance)
        {
            return (object)(((global::SelvoNor.Views.PhoneAIControlDialog)instance).ConnectionSetupRequested);
        }
        private object get_841_ShortcutsHelpDialog_Items(object instance)
        {
            return (object)(((global::SelvoNor.Views.ShortcutsHelpDialog)instance).Items);
        }
        private object get_842_TroubleshootDialog_SubtitleText(object instance)
        {
            return (object)(((global::SelvoNor.Views.TroubleshootDialog)instance).SubtitleText);
        }
        private object get_843_TroubleshootDialog_SearchPlaceholder(object instance)
        {
            return (object)(((global::SelvoNor.Views.TroubleshootDialog)instance).SearchPlaceholder);
        }
        private object get_844_TroubleshootDialog_SearchEmptyText(object instance)
        {
            return (object)(((global::SelvoNor.Views.TroubleshootDialog)instance).SearchEmptyText);
        }
        private object get_845_TroubleshootDialog_CopyDiagText(object instance)
        {
            return (object)(((global::SelvoNor.Views.TroubleshootDialog)instance).CopyDiagText);
        }
        private object get_846_TroubleshootDialog_NeedHelpText(object instance)
        {
            return (object)(((global::SelvoNor.Views.TroubleshootDialog)instance).NeedHelpText);
        }
        private object get_847_TroubleshootDialog_MoreHelpTitle(object instance)
        {
            return (object)(((global::SelvoNor.Views.TroubleshootDialog)instance).MoreHelpTitle);
        }
        private object get_848_TroubleshootDialog_MoreHelpDetail(object instance)
        {
            return (object)(((global::SelvoNor.Views.TroubleshootDialog)instance).MoreHelpDetail);
        }
        private object get_849_TroubleshootDialog_FaqButtonText(object instance)
        {
            return (object)(((global::SelvoNor.Views.TroubleshootDialog)instance).FaqButtonText);
        }
        private object get_850_TroubleshootDialog_ContactButtonText(object instance)
        {
            return (object)(((global::SelvoNor.Views.TroubleshootDialog)instance).ContactButtonText);
        }
        private object get_851_UserKeywordDialog_UserKeywords(object instance)
        {
            return (object)(((global::SelvoNor.Views.UserKeywordDialog)instance).UserKeywords);
        }
        private object get_852_UserKeywordDisplay_Keyword(object instance)
        {
            return (object)(((global::SelvoNor.Views.UserKeywordDisplay)instance).Keyword);
        }
        private void set_852_UserKeywordDisplay_Keyword(object instance, object Value)
        {
            ((global::SelvoNor.Views.UserKeywordDisplay)instance).Keyword = (string)Value;
        }
        private object get_853_UserKeywordDisplay_EventType(object instance)
        {
            return (object)(((global::SelvoNor.Views.UserKeywordDisplay)instance).EventType);
        }
        private void set_853_UserKeywordDisplay_EventType(object instance, object Value)
        {
            ((global::SelvoNor.Views.UserKeywordDisplay)instance).EventType = (string)Value;
        }
        private object get_854_UserKeywordDisplay_EventLabel(object instance)
        {
            return (object)(((global::SelvoNor.Views.UserKeywordDisplay)instance).EventLabel);
        }
        private void set_854_UserKeywordDisplay_EventLabel(object instance, object Value)
        {
            ((global::SelvoNor.Views.UserKeywordDisplay)instance).EventLabel = (string)Value;
        }
        private object get_855_UserKeywordDisplay_Icon(object instance)
        {
            return (object)(((global::SelvoNor.Views.UserKeywordDisplay)instance).Icon);
        }
        private void set_855_UserKeywordDisplay_Icon(object instance, object Value)
        {
            ((global::SelvoNor.Views.UserKeywordDisplay)instance).Icon = (string)Value;
        }
        private object get_856_TreeViewNode_Children(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Children);
        }
        private object get_857_TreeViewNode_Content(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content);
        }
        private void set_857_TreeViewNode_Content(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content = (object)Value;
        }
        private object get_858_TreeViewNode_Depth(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Depth);
        }
        private object get_859_TreeViewNode_HasChildren(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasChildren);
        }
        private object get_860_TreeViewNode_HasUnrealizedChildren(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren);
        }
        private void set_860_TreeViewNode_HasUnrealizedChildren(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren = (bool)Value;
        }
        private object get_861_TreeViewNode_IsExpanded(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded);
        }
        private void set_861_TreeViewNode_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded = (bool)Value;
        }
        private object get_862_TreeViewNode_Parent(object instance)
        {
            return (object)(((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Parent);
        }

        // MainPage members the newer generation lists and the TypeTable.g.cs table predates, copied as they stand in
        // SelvoNor_XamlTypeInfo.XamlTypeInfo.g.cs (left out as a repeat).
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
        private object get_753_MainPage_StopSingleSourceButtonVisibility(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).StopSingleSourceButtonVisibility;
        }
        private object get_754_MainPage_StopSingleSourceTooltip(object instance) {
            return ((global::SelvoNor.Views.MainPage)instance).StopSingleSourceTooltip;
        }

        // MainPage members its toolbar binds by path (MainPage.ToolbarBindings.xaml.cs) that no generation of the tables lists.
        private object get_863_MainPage_ToolbarRecordSourceTagText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ToolbarRecordSourceTagText);
        }
        private object get_864_MainPage_ToolbarScreenshotSourceTagText(object instance)
        {
            return (object)(((global::SelvoNor.Views.MainPage)instance).ToolbarScreenshotSourceTagText);
        }

        // The toolkit's WrapPanel (the stand-in in stubs/): the member VideoEnhancementControls.xaml sets.
        private object get_865_WrapPanel_Orientation(object instance)
        {
            return (object)(((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).Orientation);
        }
        private void set_865_WrapPanel_Orientation(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
        }

        private global::Microsoft.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember xamlMember = null;
            switch (longMemberName)
            {
            case "Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UseCompactResources", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_0_XamlControlsResources_UseCompactResources;
                xamlMember.Setter = set_0_XamlControlsResources_UseCompactResources;
                break;
            case "Microsoft.UI.Xaml.Media.AcrylicBrush.TintColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TintColor", "Windows.UI.Color");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_1_AcrylicBrush_TintColor;
                xamlMember.Setter = set_1_AcrylicBrush_TintColor;
                break;
            case "Microsoft.UI.Xaml.Media.AcrylicBrush.TintOpacity":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TintOpacity", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_2_AcrylicBrush_TintOpacity;
                xamlMember.Setter = set_2_AcrylicBrush_TintOpacity;
                break;
            case "Microsoft.UI.Xaml.Media.AcrylicBrush.TintLuminosityOpacity":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TintLuminosityOpacity", "System.Nullable`1<Double>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_3_AcrylicBrush_TintLuminosityOpacity;
                xamlMember.Setter = set_3_AcrylicBrush_TintLuminosityOpacity;
                break;
            case "Microsoft.UI.Xaml.Media.AcrylicBrush.AlwaysUseFallback":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AlwaysUseFallback", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_4_AcrylicBrush_AlwaysUseFallback;
                xamlMember.Setter = set_4_AcrylicBrush_AlwaysUseFallback;
                break;
            case "Microsoft.UI.Xaml.Media.AcrylicBrush.TintTransitionDuration":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TintTransitionDuration", "TimeSpan");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_5_AcrylicBrush_TintTransitionDuration;
                xamlMember.Setter = set_5_AcrylicBrush_TintTransitionDuration;
                break;
            case "Windows.UI.Color.A":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "A", "Byte");
                xamlMember.Getter = get_6_Color_A;
                xamlMember.SetIsReadOnly();
                break;
            case "Windows.UI.Color.R":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "R", "Byte");
                xamlMember.Getter = get_7_Color_R;
                xamlMember.SetIsReadOnly();
                break;
            case "Windows.UI.Color.G":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "G", "Byte");
                xamlMember.Getter = get_8_Color_G;
                xamlMember.SetIsReadOnly();
                break;
            case "Windows.UI.Color.B":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "B", "Byte");
                xamlMember.Getter = get_9_Color_B;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Thickness.Left":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Left", "Double");
                xamlMember.Getter = get_10_Thickness_Left;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Thickness.Top":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Top", "Double");
                xamlMember.Getter = get_11_Thickness_Top;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Thickness.Right":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Right", "Double");
                xamlMember.Getter = get_12_Thickness_Right;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Thickness.Bottom":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Bottom", "Double");
                xamlMember.Getter = get_13_Thickness_Bottom;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.CornerRadius.TopLeft":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TopLeft", "Double");
                xamlMember.Getter = get_14_CornerRadius_TopLeft;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.CornerRadius.TopRight":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TopRight", "Double");
                xamlMember.Getter = get_15_CornerRadius_TopRight;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.CornerRadius.BottomRight":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BottomRight", "Double");
                xamlMember.Getter = get_16_CornerRadius_BottomRight;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.CornerRadius.BottomLeft":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BottomLeft", "Double");
                xamlMember.Getter = get_17_CornerRadius_BottomLeft;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.CompositionGuides.ShowMenu":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ShowMenu", "Boolean");
                xamlMember.Getter = get_18_CompositionGuides_ShowMenu;
                xamlMember.Setter = set_18_CompositionGuides_ShowMenu;
                break;
            case "SelvoNor.Controls.CompositionGuides.DrawGuides":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DrawGuides", "Boolean");
                xamlMember.Getter = get_19_CompositionGuides_DrawGuides;
                xamlMember.Setter = set_19_CompositionGuides_DrawGuides;
                break;
            case "SelvoNor.Controls.CompositionGuides.SourceWidth":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SourceWidth", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_20_CompositionGuides_SourceWidth;
                xamlMember.Setter = set_20_CompositionGuides_SourceWidth;
                break;
            case "SelvoNor.Controls.CompositionGuides.SourceHeight":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SourceHeight", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_21_CompositionGuides_SourceHeight;
                xamlMember.Setter = set_21_CompositionGuides_SourceHeight;
                break;
            case "SelvoNor.Controls.CompositionGuides.PreviewStretch":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PreviewStretch", "Microsoft.UI.Xaml.Media.Stretch");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_22_CompositionGuides_PreviewStretch;
                xamlMember.Setter = set_22_CompositionGuides_PreviewStretch;
                break;
            case "SelvoNor.Controls.CompositionGuides.IsActive":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsActive", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_23_CompositionGuides_IsActive;
                xamlMember.Setter = set_23_CompositionGuides_IsActive;
                break;
            case "SelvoNor.Controls.CompositionGuides.IsProUnlocked":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsProUnlocked", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_24_CompositionGuides_IsProUnlocked;
                xamlMember.Setter = set_24_CompositionGuides_IsProUnlocked;
                break;
            case "SelvoNor.Controls.CompositionGuides.LockVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LockVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_25_CompositionGuides_LockVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.CountdownOverlay.Value":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Value", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_26_CountdownOverlay_Value;
                xamlMember.Setter = set_26_CountdownOverlay_Value;
                break;
            case "SelvoNor.Controls.HudOverlay.LightStudioIconGeometry":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LightStudioIconGeometry", "Microsoft.UI.Xaml.Media.Geometry");
                xamlMember.Getter = get_27_HudOverlay_LightStudioIconGeometry;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.FullscreenLightStudioIconGeometry":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FullscreenLightStudioIconGeometry", "Microsoft.UI.Xaml.Media.Geometry");
                xamlMember.Getter = get_28_HudOverlay_FullscreenLightStudioIconGeometry;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.DirectorToolsText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorToolsText", "String");
                xamlMember.Getter = get_29_HudOverlay_DirectorToolsText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.DirectorReviewText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorReviewText", "String");
                xamlMember.Getter = get_30_HudOverlay_DirectorReviewText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.DirectorHighlightText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorHighlightText", "String");
                xamlMember.Getter = get_31_HudOverlay_DirectorHighlightText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.DirectorReplayText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorReplayText", "String");
                xamlMember.Getter = get_32_HudOverlay_DirectorReplayText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.DirectorReviewVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorReviewVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_33_HudOverlay_DirectorReviewVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.IsSingleViewMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsSingleViewMode", "Boolean");
                xamlMember.Getter = get_34_HudOverlay_IsSingleViewMode;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.SingleViewVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SingleViewVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_35_HudOverlay_SingleViewVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.CanTakeScreenshot":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanTakeScreenshot", "Boolean");
                xamlMember.Getter = get_36_HudOverlay_CanTakeScreenshot;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.SingleViewToolScope":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SingleViewToolScope", "String");
                xamlMember.Getter = get_37_HudOverlay_SingleViewToolScope;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.FullHudMonitoringVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FullHudMonitoringVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_38_HudOverlay_FullHudMonitoringVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.ViewModel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ViewModel", "SelvoNor.ViewModels.MainViewModel");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_39_HudOverlay_ViewModel;
                xamlMember.Setter = set_39_HudOverlay_ViewModel;
                break;
            case "SelvoNor.Controls.HudOverlay.HudSpacing3":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HudSpacing3", "Double");
                xamlMember.Getter = get_40_HudOverlay_HudSpacing3;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.HudSpacing5":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HudSpacing5", "Double");
                xamlMember.Getter = get_41_HudOverlay_HudSpacing5;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.HudSpacing6":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HudSpacing6", "Double");
                xamlMember.Getter = get_42_HudOverlay_HudSpacing6;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.HudSpacing8":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HudSpacing8", "Double");
                xamlMember.Getter = get_43_HudOverlay_HudSpacing8;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.CompactStatsPadding":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CompactStatsPadding", "Microsoft.UI.Xaml.Thickness");
                xamlMember.Getter = get_44_HudOverlay_CompactStatsPadding;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.DeviceNameText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DeviceNameText", "String");
                xamlMember.Getter = get_45_HudOverlay_DeviceNameText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.ScreenshotBtnText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ScreenshotBtnText", "String");
                xamlMember.Getter = get_46_HudOverlay_ScreenshotBtnText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.HighlightToggleBtnText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightToggleBtnText", "String");
                xamlMember.Getter = get_47_HudOverlay_HighlightToggleBtnText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.RefreshBtnText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RefreshBtnText", "String");
                xamlMember.Getter = get_48_HudOverlay_RefreshBtnText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.MonitoringToolsText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MonitoringToolsText", "String");
                xamlMember.Getter = get_49_HudOverlay_MonitoringToolsText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.LutStudioBtnText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutStudioBtnText", "String");
                xamlMember.Getter = get_50_HudOverlay_LutStudioBtnText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.ExitFullscreenBtnText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExitFullscreenBtnText", "String");
                xamlMember.Getter = get_51_HudOverlay_ExitFullscreenBtnText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.SignalDotColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SignalDotColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_52_HudOverlay_SignalDotColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.SignalStatusAutomationName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SignalStatusAutomationName", "String");
                xamlMember.Getter = get_53_HudOverlay_SignalStatusAutomationName;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.ResolutionFourCC":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ResolutionFourCC", "String");
                xamlMember.Getter = get_54_HudOverlay_ResolutionFourCC;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.FourKBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_55_HudOverlay_FourKBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.FourKBadgeText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKBadgeText", "String");
                xamlMember.Getter = get_56_HudOverlay_FourKBadgeText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.FpsDisplay":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FpsDisplay", "String");
                xamlMember.Getter = get_57_HudOverlay_FpsDisplay;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.FpsColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FpsColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_58_HudOverlay_FpsColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.LatencyDisplay":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LatencyDisplay", "String");
                xamlMember.Getter = get_59_HudOverlay_LatencyDisplay;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.LatencyVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LatencyVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_60_HudOverlay_LatencyVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.LatencyColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LatencyColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_61_HudOverlay_LatencyColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.AudioIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioIcon", "String");
                xamlMember.Getter = get_62_HudOverlay_AudioIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.ModeStatusText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ModeStatusText", "String");
                xamlMember.Getter = get_63_HudOverlay_ModeStatusText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.ModeStatusColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ModeStatusColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_64_HudOverlay_ModeStatusColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.HighlightStatusText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightStatusText", "String");
                xamlMember.Getter = get_65_HudOverlay_HighlightStatusText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.HighlightStatusColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightStatusColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_66_HudOverlay_HighlightStatusColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.ExtendCountdownText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendCountdownText", "String");
                xamlMember.Getter = get_67_HudOverlay_ExtendCountdownText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.ExtendCountdownVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendCountdownVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_68_HudOverlay_ExtendCountdownVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.HighlightButtonIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightButtonIcon", "String");
                xamlMember.Getter = get_69_HudOverlay_HighlightButtonIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.HighlightButtonForeground":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightButtonForeground", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_70_HudOverlay_HighlightButtonForeground;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.RecordingVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_71_HudOverlay_RecordingVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.GameTimerVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "GameTimerVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_72_HudOverlay_GameTimerVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.ReplayButtonVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ReplayButtonVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_73_HudOverlay_ReplayButtonVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.HealthGradeText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HealthGradeText", "String");
                xamlMember.Getter = get_74_HudOverlay_HealthGradeText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.HealthDetailText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HealthDetailText", "String");
                xamlMember.Getter = get_75_HudOverlay_HealthDetailText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.HealthGradeColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HealthGradeColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_76_HudOverlay_HealthGradeColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.RecordIconGlyph":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordIconGlyph", "String");
                xamlMember.Getter = get_77_HudOverlay_RecordIconGlyph;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.RecordButtonText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordButtonText", "String");
                xamlMember.Getter = get_78_HudOverlay_RecordButtonText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.PauseIconGlyph":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PauseIconGlyph", "String");
                xamlMember.Getter = get_79_HudOverlay_PauseIconGlyph;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.PauseButtonText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PauseButtonText", "String");
                xamlMember.Getter = get_80_HudOverlay_PauseButtonText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.MuteButtonText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MuteButtonText", "String");
                xamlMember.Getter = get_81_HudOverlay_MuteButtonText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.DirectorOutputStatusText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorOutputStatusText", "String");
                xamlMember.Getter = get_82_HudOverlay_DirectorOutputStatusText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.Row3LeftIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Row3LeftIcon", "String");
                xamlMember.Getter = get_83_HudOverlay_Row3LeftIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.Row3LeftText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Row3LeftText", "String");
                xamlMember.Getter = get_84_HudOverlay_Row3LeftText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.Row3LeftColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Row3LeftColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_85_HudOverlay_Row3LeftColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.SwitchModeIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SwitchModeIcon", "String");
                xamlMember.Getter = get_86_HudOverlay_SwitchModeIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.SwitchModeText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SwitchModeText", "String");
                xamlMember.Getter = get_87_HudOverlay_SwitchModeText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.SwitchModeColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SwitchModeColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_88_HudOverlay_SwitchModeColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.PinModeIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PinModeIcon", "String");
                xamlMember.Getter = get_89_HudOverlay_PinModeIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.PinModeLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PinModeLabel", "String");
                xamlMember.Getter = get_90_HudOverlay_PinModeLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.PinModeColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PinModeColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_91_HudOverlay_PinModeColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.FitFillIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FitFillIcon", "String");
                xamlMember.Getter = get_92_HudOverlay_FitFillIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.HudOverlay.FitFillTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FitFillTooltip", "String");
                xamlMember.Getter = get_93_HudOverlay_FitFillTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.ExpandDirection":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExpandDirection", "Microsoft.UI.Xaml.Controls.ExpandDirection");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_94_Expander_ExpandDirection;
                xamlMember.Setter = set_94_Expander_ExpandDirection;
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.Header":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Header", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_95_Expander_Header;
                xamlMember.Setter = set_95_Expander_Header;
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_96_Expander_HeaderTemplate;
                xamlMember.Setter = set_96_Expander_HeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplateSelector":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HeaderTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_97_Expander_HeaderTemplateSelector;
                xamlMember.Setter = set_97_Expander_HeaderTemplateSelector;
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.IsExpanded":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsExpanded", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_98_Expander_IsExpanded;
                xamlMember.Setter = set_98_Expander_IsExpanded;
                break;
            case "Microsoft.UI.Xaml.Controls.Expander.TemplateSettings":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings");
                xamlMember.Getter = get_99_Expander_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.PririliaLinkConnectionGuide.Compact":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Compact", "Boolean");
                xamlMember.Getter = get_100_PririliaLinkConnectionGuide_Compact;
                xamlMember.Setter = set_100_PririliaLinkConnectionGuide_Compact;
                break;
            case "SelvoNor.Controls.PreviewPanel.Stretch":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Stretch", "Microsoft.UI.Xaml.Media.Stretch");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_101_PreviewPanel_Stretch;
                xamlMember.Setter = set_101_PreviewPanel_Stretch;
                break;
            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ItemTemplate", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_102_ItemsRepeater_ItemTemplate;
                xamlMember.Setter = set_102_ItemsRepeater_ItemTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSource":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ItemsSource", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_103_ItemsRepeater_ItemsSource;
                xamlMember.Setter = set_103_ItemsRepeater_ItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Layout":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Layout", "Microsoft.UI.Xaml.Controls.Layout");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_104_ItemsRepeater_Layout;
                xamlMember.Setter = set_104_ItemsRepeater_Layout;
                break;
            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Background":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Background", "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_105_ItemsRepeater_Background;
                xamlMember.Setter = set_105_ItemsRepeater_Background;
                break;
            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.HorizontalCacheLength":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HorizontalCacheLength", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_106_ItemsRepeater_HorizontalCacheLength;
                xamlMember.Setter = set_106_ItemsRepeater_HorizontalCacheLength;
                break;
            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTransitionProvider":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ItemTransitionProvider", "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_107_ItemsRepeater_ItemTransitionProvider;
                xamlMember.Setter = set_107_ItemsRepeater_ItemTransitionProvider;
                break;
            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSourceView":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ItemsSourceView", "Microsoft.UI.Xaml.Controls.ItemsSourceView");
                xamlMember.Getter = get_108_ItemsRepeater_ItemsSourceView;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.ItemsRepeater.VerticalCacheLength":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "VerticalCacheLength", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_109_ItemsRepeater_VerticalCacheLength;
                xamlMember.Setter = set_109_ItemsRepeater_VerticalCacheLength;
                break;
            case "Microsoft.UI.Xaml.Controls.Layout.IndexBasedLayoutOrientation":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IndexBasedLayoutOrientation", "Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation");
                xamlMember.Getter = get_110_Layout_IndexBasedLayoutOrientation;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.StackLayout.Spacing":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Spacing", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_111_StackLayout_Spacing;
                xamlMember.Setter = set_111_StackLayout_Spacing;
                break;
            case "Microsoft.UI.Xaml.Controls.StackLayout.Orientation":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Orientation", "Microsoft.UI.Xaml.Controls.Orientation");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_112_StackLayout_Orientation;
                xamlMember.Setter = set_112_StackLayout_Orientation;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.IsIndeterminate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsIndeterminate", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_113_ProgressBar_IsIndeterminate;
                xamlMember.Setter = set_113_ProgressBar_IsIndeterminate;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowError":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ShowError", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_114_ProgressBar_ShowError;
                xamlMember.Setter = set_114_ProgressBar_ShowError;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowPaused":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ShowPaused", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_115_ProgressBar_ShowPaused;
                xamlMember.Setter = set_115_ProgressBar_ShowPaused;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.TemplateSettings":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings");
                xamlMember.Getter = get_116_ProgressBar_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.Items":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Items", "System.Collections.Generic.IList`1<Object>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_117_RadioButtons_Items;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.SelectedIndex":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SelectedIndex", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_118_RadioButtons_SelectedIndex;
                xamlMember.Setter = set_118_RadioButtons_SelectedIndex;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.Header":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Header", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_119_RadioButtons_Header;
                xamlMember.Setter = set_119_RadioButtons_Header;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.HeaderTemplate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_120_RadioButtons_HeaderTemplate;
                xamlMember.Setter = set_120_RadioButtons_HeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.ItemTemplate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ItemTemplate", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_121_RadioButtons_ItemTemplate;
                xamlMember.Setter = set_121_RadioButtons_ItemTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.ItemsSource":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ItemsSource", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_122_RadioButtons_ItemsSource;
                xamlMember.Setter = set_122_RadioButtons_ItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.MaxColumns":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MaxColumns", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_123_RadioButtons_MaxColumns;
                xamlMember.Setter = set_123_RadioButtons_MaxColumns;
                break;
            case "Microsoft.UI.Xaml.Controls.RadioButtons.SelectedItem":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SelectedItem", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_124_RadioButtons_SelectedItem;
                xamlMember.Setter = set_124_RadioButtons_SelectedItem;
                break;
            case "SelvoNor.Controls.SidebarPanel.PictureAdjustmentsIconGeometry":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PictureAdjustmentsIconGeometry", "Microsoft.UI.Xaml.Media.Geometry");
                xamlMember.Getter = get_125_SidebarPanel_PictureAdjustmentsIconGeometry;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BeautyIconGeometry":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BeautyIconGeometry", "Microsoft.UI.Xaml.Media.Geometry");
                xamlMember.Getter = get_126_SidebarPanel_BeautyIconGeometry;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.MonitoringToolsText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MonitoringToolsText", "String");
                xamlMember.Getter = get_127_SidebarPanel_MonitoringToolsText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.MonitoringToolsAnchor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MonitoringToolsAnchor", "Microsoft.UI.Xaml.FrameworkElement");
                xamlMember.Getter = get_128_SidebarPanel_MonitoringToolsAnchor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BeautyTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BeautyTitle", "String");
                xamlMember.Getter = get_129_SidebarPanel_BeautyTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BeautyScope":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BeautyScope", "String");
                xamlMember.Getter = get_130_SidebarPanel_BeautyScope;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BeautyStrengthLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BeautyStrengthLabel", "String");
                xamlMember.Getter = get_131_SidebarPanel_BeautyStrengthLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BeautyLiftLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BeautyLiftLabel", "String");
                xamlMember.Getter = get_132_SidebarPanel_BeautyLiftLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BeautyWarmthLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BeautyWarmthLabel", "String");
                xamlMember.Getter = get_133_SidebarPanel_BeautyWarmthLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BeautyContrastLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BeautyContrastLabel", "String");
                xamlMember.Getter = get_134_SidebarPanel_BeautyContrastLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BeautyRosinessLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BeautyRosinessLabel", "String");
                xamlMember.Getter = get_135_SidebarPanel_BeautyRosinessLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BeautyProBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BeautyProBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_136_SidebarPanel_BeautyProBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BeautyTierBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BeautyTierBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_137_SidebarPanel_BeautyTierBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ViewModel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ViewModel", "SelvoNor.ViewModels.MainViewModel");
                xamlMember.Getter = get_138_SidebarPanel_ViewModel;
                xamlMember.Setter = set_138_SidebarPanel_ViewModel;
                break;
            case "SelvoNor.Controls.SidebarPanel.IsSingleViewMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsSingleViewMode", "Boolean");
                xamlMember.Getter = get_139_SidebarPanel_IsSingleViewMode;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SingleViewVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SingleViewVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_140_SidebarPanel_SingleViewVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.DirectorVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_141_SidebarPanel_DirectorVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CanEditCapturePicture":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanEditCapturePicture", "Boolean");
                xamlMember.Getter = get_142_SidebarPanel_CanEditCapturePicture;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.InputStatusScope":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "InputStatusScope", "String");
                xamlMember.Getter = get_143_SidebarPanel_InputStatusScope;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SingleViewToolScope":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SingleViewToolScope", "String");
                xamlMember.Getter = get_144_SidebarPanel_SingleViewToolScope;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CapturePictureScope":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CapturePictureScope", "String");
                xamlMember.Getter = get_145_SidebarPanel_CapturePictureScope;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.DirectorPictureToolsScope":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorPictureToolsScope", "String");
                xamlMember.Getter = get_146_SidebarPanel_DirectorPictureToolsScope;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.DirectorPictureToolsAction":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorPictureToolsAction", "String");
                xamlMember.Getter = get_147_SidebarPanel_DirectorPictureToolsAction;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SignalDotColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SignalDotColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_148_SidebarPanel_SignalDotColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CaptureSettingsHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CaptureSettingsHeader", "String");
                xamlMember.Getter = get_149_SidebarPanel_CaptureSettingsHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordingModeHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingModeHeader", "String");
                xamlMember.Getter = get_150_SidebarPanel_RecordingModeHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AdjustmentHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AdjustmentHeader", "String");
                xamlMember.Getter = get_151_SidebarPanel_AdjustmentHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AudioSectionHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioSectionHeader", "String");
                xamlMember.Getter = get_152_SidebarPanel_AudioSectionHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HighlightSectionHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightSectionHeader", "String");
                xamlMember.Getter = get_153_SidebarPanel_HighlightSectionHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.DeviceSystemHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DeviceSystemHeader", "String");
                xamlMember.Getter = get_154_SidebarPanel_DeviceSystemHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.DeviceLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DeviceLabel", "String");
                xamlMember.Getter = get_155_SidebarPanel_DeviceLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ResolutionLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ResolutionLabel", "String");
                xamlMember.Getter = get_156_SidebarPanel_ResolutionLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FramerateLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FramerateLabel", "String");
                xamlMember.Getter = get_157_SidebarPanel_FramerateLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LatencyLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LatencyLabel", "String");
                xamlMember.Getter = get_158_SidebarPanel_LatencyLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AudioDeviceLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioDeviceLabel", "String");
                xamlMember.Getter = get_159_SidebarPanel_AudioDeviceLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ModeSidebarLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ModeSidebarLabel", "String");
                xamlMember.Getter = get_160_SidebarPanel_ModeSidebarLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HealthLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HealthLabel", "String");
                xamlMember.Getter = get_161_SidebarPanel_HealthLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AudioStatusText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioStatusText", "String");
                xamlMember.Getter = get_162_SidebarPanel_AudioStatusText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ResolutionHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ResolutionHeader", "String");
                xamlMember.Getter = get_163_SidebarPanel_ResolutionHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FramerateHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FramerateHeader", "String");
                xamlMember.Getter = get_164_SidebarPanel_FramerateHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ScaleHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ScaleHeader", "String");
                xamlMember.Getter = get_165_SidebarPanel_ScaleHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ScaleFit":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ScaleFit", "String");
                xamlMember.Getter = get_166_SidebarPanel_ScaleFit;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ScaleFill":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ScaleFill", "String");
                xamlMember.Getter = get_167_SidebarPanel_ScaleFill;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ScaleStretch":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ScaleStretch", "String");
                xamlMember.Getter = get_168_SidebarPanel_ScaleStretch;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.MirrorLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MirrorLabel", "String");
                xamlMember.Getter = get_169_SidebarPanel_MirrorLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.IsMirrorEnabled":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsMirrorEnabled", "Boolean");
                xamlMember.Getter = get_170_SidebarPanel_IsMirrorEnabled;
                xamlMember.Setter = set_170_SidebarPanel_IsMirrorEnabled;
                break;
            case "SelvoNor.Controls.SidebarPanel.FullRecordingLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FullRecordingLabel", "String");
                xamlMember.Getter = get_171_SidebarPanel_FullRecordingLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SilentReplayLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SilentReplayLabel", "String");
                xamlMember.Getter = get_172_SidebarPanel_SilentReplayLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordingModeDesc":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingModeDesc", "String");
                xamlMember.Getter = get_173_SidebarPanel_RecordingModeDesc;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.EnableReplayBuffer":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "EnableReplayBuffer", "String");
                xamlMember.Getter = get_174_SidebarPanel_EnableReplayBuffer;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ReplayDurationHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ReplayDurationHeader", "String");
                xamlMember.Getter = get_175_SidebarPanel_ReplayDurationHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.Seconds15":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Seconds15", "String");
                xamlMember.Getter = get_176_SidebarPanel_Seconds15;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.Seconds30":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Seconds30", "String");
                xamlMember.Getter = get_177_SidebarPanel_Seconds30;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.Seconds60":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Seconds60", "String");
                xamlMember.Getter = get_178_SidebarPanel_Seconds60;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ReplayBufferDesc":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ReplayBufferDesc", "String");
                xamlMember.Getter = get_179_SidebarPanel_ReplayBufferDesc;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SaveReplayLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SaveReplayLabel", "String");
                xamlMember.Getter = get_180_SidebarPanel_SaveReplayLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.EncoderHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "EncoderHeader", "String");
                xamlMember.Getter = get_181_SidebarPanel_EncoderHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BitrateHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BitrateHeader", "String");
                xamlMember.Getter = get_182_SidebarPanel_BitrateHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordingResolutionHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingResolutionHeader", "String");
                xamlMember.Getter = get_183_SidebarPanel_RecordingResolutionHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordingResolutionNative":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingResolutionNative", "String");
                xamlMember.Getter = get_184_SidebarPanel_RecordingResolutionNative;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordingResolution1080P":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingResolution1080P", "String");
                xamlMember.Getter = get_185_SidebarPanel_RecordingResolution1080P;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordingResolution720P":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingResolution720P", "String");
                xamlMember.Getter = get_186_SidebarPanel_RecordingResolution720P;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordingResolutionDesc":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingResolutionDesc", "String");
                xamlMember.Getter = get_187_SidebarPanel_RecordingResolutionDesc;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.QualityLow":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "QualityLow", "String");
                xamlMember.Getter = get_188_SidebarPanel_QualityLow;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.QualityMid":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "QualityMid", "String");
                xamlMember.Getter = get_189_SidebarPanel_QualityMid;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.QualityHigh":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "QualityHigh", "String");
                xamlMember.Getter = get_190_SidebarPanel_QualityHigh;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.EstimatedBitrateLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "EstimatedBitrateLabel", "String");
                xamlMember.Getter = get_191_SidebarPanel_EstimatedBitrateLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilenamePrefixHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilenamePrefixHeader", "String");
                xamlMember.Getter = get_192_SidebarPanel_FilenamePrefixHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilenameFormatDesc":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilenameFormatDesc", "String");
                xamlMember.Getter = get_193_SidebarPanel_FilenameFormatDesc;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.MediaDateFoldersLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MediaDateFoldersLabel", "String");
                xamlMember.Getter = get_194_SidebarPanel_MediaDateFoldersLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.MediaDateFoldersHint":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MediaDateFoldersHint", "String");
                xamlMember.Getter = get_195_SidebarPanel_MediaDateFoldersHint;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.OutputDirHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "OutputDirHeader", "String");
                xamlMember.Getter = get_196_SidebarPanel_OutputDirHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordingDirLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingDirLabel", "String");
                xamlMember.Getter = get_197_SidebarPanel_RecordingDirLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ScreenshotDirLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ScreenshotDirLabel", "String");
                xamlMember.Getter = get_198_SidebarPanel_ScreenshotDirLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ReplayDirLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ReplayDirLabel", "String");
                xamlMember.Getter = get_199_SidebarPanel_ReplayDirLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LogDirLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LogDirLabel", "String");
                xamlMember.Getter = get_200_SidebarPanel_LogDirLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ChangeRootDir":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ChangeRootDir", "String");
                xamlMember.Getter = get_201_SidebarPanel_ChangeRootDir;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BasicCorrectionTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BasicCorrectionTitle", "String");
                xamlMember.Getter = get_202_SidebarPanel_BasicCorrectionTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BasicCorrectionSubtitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BasicCorrectionSubtitle", "String");
                xamlMember.Getter = get_203_SidebarPanel_BasicCorrectionSubtitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BrightnessLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BrightnessLabel", "String");
                xamlMember.Getter = get_204_SidebarPanel_BrightnessLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ContrastLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ContrastLabel", "String");
                xamlMember.Getter = get_205_SidebarPanel_ContrastLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SaturationLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SaturationLabel", "String");
                xamlMember.Getter = get_206_SidebarPanel_SaturationLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ResetLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ResetLabel", "String");
                xamlMember.Getter = get_207_SidebarPanel_ResetLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AudioDeviceHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioDeviceHeader", "String");
                xamlMember.Getter = get_208_SidebarPanel_AudioDeviceHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.EnableAudioLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "EnableAudioLabel", "String");
                xamlMember.Getter = get_209_SidebarPanel_EnableAudioLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.MuteToggleLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MuteToggleLabel", "String");
                xamlMember.Getter = get_210_SidebarPanel_MuteToggleLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AudioPassthroughLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioPassthroughLabel", "String");
                xamlMember.Getter = get_211_SidebarPanel_AudioPassthroughLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.PassthroughDesc":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PassthroughDesc", "String");
                xamlMember.Getter = get_212_SidebarPanel_PassthroughDesc;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.EnableHighlightLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "EnableHighlightLabel", "String");
                xamlMember.Getter = get_213_SidebarPanel_EnableHighlightLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AudioSpikeLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioSpikeLabel", "String");
                xamlMember.Getter = get_214_SidebarPanel_AudioSpikeLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.VisualChangeLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "VisualChangeLabel", "String");
                xamlMember.Getter = get_215_SidebarPanel_VisualChangeLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AutoSaveLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AutoSaveLabel", "String");
                xamlMember.Getter = get_216_SidebarPanel_AutoSaveLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.OcrDetectionLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "OcrDetectionLabel", "String");
                xamlMember.Getter = get_217_SidebarPanel_OcrDetectionLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AudioSensLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioSensLabel", "String");
                xamlMember.Getter = get_218_SidebarPanel_AudioSensLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.VisualSensLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "VisualSensLabel", "String");
                xamlMember.Getter = get_219_SidebarPanel_VisualSensLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CooldownLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CooldownLabel", "String");
                xamlMember.Getter = get_220_SidebarPanel_CooldownLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendCaptureLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendCaptureLabel", "String");
                xamlMember.Getter = get_221_SidebarPanel_ExtendCaptureLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendOffText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendOffText", "String");
                xamlMember.Getter = get_222_SidebarPanel_ExtendOffText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyLimitLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyLimitLabel", "String");
                xamlMember.Getter = get_223_SidebarPanel_HourlyLimitLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyUsedText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyUsedText", "String");
                xamlMember.Getter = get_224_SidebarPanel_HourlyUsedText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ViewDetailLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ViewDetailLabel", "String");
                xamlMember.Getter = get_225_SidebarPanel_ViewDetailLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CustomKeywordsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CustomKeywordsLabel", "String");
                xamlMember.Getter = get_226_SidebarPanel_CustomKeywordsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AvCombinedTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AvCombinedTitle", "String");
                xamlMember.Getter = get_227_SidebarPanel_AvCombinedTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AvCombinedDesc":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AvCombinedDesc", "String");
                xamlMember.Getter = get_228_SidebarPanel_AvCombinedDesc;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BetaLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BetaLabel", "String");
                xamlMember.Getter = get_229_SidebarPanel_BetaLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.PresetSectionLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PresetSectionLabel", "String");
                xamlMember.Getter = get_230_SidebarPanel_PresetSectionLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.PresetNamePlaceholder":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PresetNamePlaceholder", "String");
                xamlMember.Getter = get_231_SidebarPanel_PresetNamePlaceholder;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SavePresetLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SavePresetLabel", "String");
                xamlMember.Getter = get_232_SidebarPanel_SavePresetLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.NoPresetText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "NoPresetText", "String");
                xamlMember.Getter = get_233_SidebarPanel_NoPresetText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.PresetList":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PresetList", "System.Collections.Generic.List`1<String>");
                xamlMember.Getter = get_234_SidebarPanel_PresetList;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HasNoPresets":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasNoPresets", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_235_SidebarPanel_HasNoPresets;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SessionTimeLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SessionTimeLabel", "String");
                xamlMember.Getter = get_236_SidebarPanel_SessionTimeLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CumulativeTimeLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CumulativeTimeLabel", "String");
                xamlMember.Getter = get_237_SidebarPanel_CumulativeTimeLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ResetCumulativeTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ResetCumulativeTooltip", "String");
                xamlMember.Getter = get_238_SidebarPanel_ResetCumulativeTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SystemSidebarLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SystemSidebarLabel", "String");
                xamlMember.Getter = get_239_SidebarPanel_SystemSidebarLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ChipSidebarLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ChipSidebarLabel", "String");
                xamlMember.Getter = get_240_SidebarPanel_ChipSidebarLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CpuSidebarLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CpuSidebarLabel", "String");
                xamlMember.Getter = get_241_SidebarPanel_CpuSidebarLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.MemorySidebarLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MemorySidebarLabel", "String");
                xamlMember.Getter = get_242_SidebarPanel_MemorySidebarLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.TemperatureSidebarLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TemperatureSidebarLabel", "String");
                xamlMember.Getter = get_243_SidebarPanel_TemperatureSidebarLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ManufacturerLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ManufacturerLabel", "String");
                xamlMember.Getter = get_244_SidebarPanel_ManufacturerLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CopyDiagnosticsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CopyDiagnosticsLabel", "String");
                xamlMember.Getter = get_245_SidebarPanel_CopyDiagnosticsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.OpenLogDirLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "OpenLogDirLabel", "String");
                xamlMember.Getter = get_246_SidebarPanel_OpenLogDirLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.DiagnosticsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DiagnosticsLabel", "String");
                xamlMember.Getter = get_247_SidebarPanel_DiagnosticsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LogPanelTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LogPanelTitle", "String");
                xamlMember.Getter = get_248_SidebarPanel_LogPanelTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CopyLogLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CopyLogLabel", "String");
                xamlMember.Getter = get_249_SidebarPanel_CopyLogLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.TroubleshootLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TroubleshootLabel", "String");
                xamlMember.Getter = get_250_SidebarPanel_TroubleshootLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AndroidPhoneSourceLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AndroidPhoneSourceLabel", "String");
                xamlMember.Getter = get_251_SidebarPanel_AndroidPhoneSourceLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HubFirmwareLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HubFirmwareLabel", "String");
                xamlMember.Getter = get_252_SidebarPanel_HubFirmwareLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ShortcutsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ShortcutsLabel", "String");
                xamlMember.Getter = get_253_SidebarPanel_ShortcutsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AboutLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AboutLabel", "String");
                xamlMember.Getter = get_254_SidebarPanel_AboutLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.UpdateCenterLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UpdateCenterLabel", "String");
                xamlMember.Getter = get_255_SidebarPanel_UpdateCenterLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.TourLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TourLabel", "String");
                xamlMember.Getter = get_256_SidebarPanel_TourLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HelpCenterLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HelpCenterLabel", "String");
                xamlMember.Getter = get_257_SidebarPanel_HelpCenterLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.UpdateBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UpdateBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_258_SidebarPanel_UpdateBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.UpdateBadgeText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UpdateBadgeText", "String");
                xamlMember.Getter = get_259_SidebarPanel_UpdateBadgeText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AboutAutomationName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AboutAutomationName", "String");
                xamlMember.Getter = get_260_SidebarPanel_AboutAutomationName;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AboutUpdateTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AboutUpdateTooltip", "String");
                xamlMember.Getter = get_261_SidebarPanel_AboutUpdateTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ReviewOnboardingLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ReviewOnboardingLabel", "String");
                xamlMember.Getter = get_262_SidebarPanel_ReviewOnboardingLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AutomaticUpdateCheckLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AutomaticUpdateCheckLabel", "String");
                xamlMember.Getter = get_263_SidebarPanel_AutomaticUpdateCheckLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FeedbackLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FeedbackLabel", "String");
                xamlMember.Getter = get_264_SidebarPanel_FeedbackLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ClearCompatibilityMemoryLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ClearCompatibilityMemoryLabel", "String");
                xamlMember.Getter = get_265_SidebarPanel_ClearCompatibilityMemoryLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.PrivacyLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PrivacyLabel", "String");
                xamlMember.Getter = get_266_SidebarPanel_PrivacyLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.TermsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TermsLabel", "String");
                xamlMember.Getter = get_267_SidebarPanel_TermsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AppearanceLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AppearanceLabel", "String");
                xamlMember.Getter = get_268_SidebarPanel_AppearanceLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AppearanceSystemLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AppearanceSystemLabel", "String");
                xamlMember.Getter = get_269_SidebarPanel_AppearanceSystemLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AppearanceLightLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AppearanceLightLabel", "String");
                xamlMember.Getter = get_270_SidebarPanel_AppearanceLightLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AppearanceDarkLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AppearanceDarkLabel", "String");
                xamlMember.Getter = get_271_SidebarPanel_AppearanceDarkLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SelectedAppearanceIndex":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SelectedAppearanceIndex", "Int32");
                xamlMember.Getter = get_272_SidebarPanel_SelectedAppearanceIndex;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AdjustmentUnlockedIconVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AdjustmentUnlockedIconVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_273_SidebarPanel_AdjustmentUnlockedIconVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AdjustmentLockedIconVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AdjustmentLockedIconVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_274_SidebarPanel_AdjustmentLockedIconVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ProAdjustmentLockedHint":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ProAdjustmentLockedHint", "String");
                xamlMember.Getter = get_275_SidebarPanel_ProAdjustmentLockedHint;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AdjustmentProBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AdjustmentProBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_276_SidebarPanel_AdjustmentProBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ReplayProBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ReplayProBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_277_SidebarPanel_ReplayProBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HighlightProBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightProBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_278_SidebarPanel_HighlightProBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterTierBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterTierBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_279_SidebarPanel_FilterTierBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AdjustmentTierBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AdjustmentTierBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_280_SidebarPanel_AdjustmentTierBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ReplayTierBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ReplayTierBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_281_SidebarPanel_ReplayTierBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HighlightTierBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightTierBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_282_SidebarPanel_HighlightTierBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HighlightSubSettingsVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightSubSettingsVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_283_SidebarPanel_HighlightSubSettingsVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BcsSliderOpacity":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BcsSliderOpacity", "Double");
                xamlMember.Getter = get_284_SidebarPanel_BcsSliderOpacity;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ResolutionText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ResolutionText", "String");
                xamlMember.Getter = get_285_SidebarPanel_ResolutionText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CurrentSourceDeviceText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CurrentSourceDeviceText", "String");
                xamlMember.Getter = get_286_SidebarPanel_CurrentSourceDeviceText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.StreamResolutionDiagnosticText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "StreamResolutionDiagnosticText", "String");
                xamlMember.Getter = get_287_SidebarPanel_StreamResolutionDiagnosticText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourKVerificationVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKVerificationVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_288_SidebarPanel_FourKVerificationVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourKVerificationText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKVerificationText", "String");
                xamlMember.Getter = get_289_SidebarPanel_FourKVerificationText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.StreamFormatDiagnosticText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "StreamFormatDiagnosticText", "String");
                xamlMember.Getter = get_290_SidebarPanel_StreamFormatDiagnosticText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ActualResolutionText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ActualResolutionText", "String");
                xamlMember.Getter = get_291_SidebarPanel_ActualResolutionText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ActualResolutionColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ActualResolutionColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_292_SidebarPanel_ActualResolutionColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.MaxCapabilityLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MaxCapabilityLabel", "String");
                xamlMember.Getter = get_293_SidebarPanel_MaxCapabilityLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.MaxCapabilityVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MaxCapabilityVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_294_SidebarPanel_MaxCapabilityVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ResolutionMismatchVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ResolutionMismatchVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_295_SidebarPanel_ResolutionMismatchVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ResolutionMismatchText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ResolutionMismatchText", "String");
                xamlMember.Getter = get_296_SidebarPanel_ResolutionMismatchText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FpsText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FpsText", "String");
                xamlMember.Getter = get_297_SidebarPanel_FpsText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FpsColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FpsColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_298_SidebarPanel_FpsColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LatencyText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LatencyText", "String");
                xamlMember.Getter = get_299_SidebarPanel_LatencyText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LatencyVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LatencyVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_300_SidebarPanel_LatencyVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourKControlsHint":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKControlsHint", "String");
                xamlMember.Getter = get_301_SidebarPanel_FourKControlsHint;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourKControlsVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKControlsVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_302_SidebarPanel_FourKControlsVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourKCapabilityDisplayText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKCapabilityDisplayText", "String");
                xamlMember.Getter = get_303_SidebarPanel_FourKCapabilityDisplayText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourK30ButtonEnabled":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourK30ButtonEnabled", "Boolean");
                xamlMember.Getter = get_304_SidebarPanel_FourK30ButtonEnabled;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourK60ButtonEnabled":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourK60ButtonEnabled", "Boolean");
                xamlMember.Getter = get_305_SidebarPanel_FourK60ButtonEnabled;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourK1080ButtonEnabled":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourK1080ButtonEnabled", "Boolean");
                xamlMember.Getter = get_306_SidebarPanel_FourK1080ButtonEnabled;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourK30TooltipText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourK30TooltipText", "String");
                xamlMember.Getter = get_307_SidebarPanel_FourK30TooltipText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourK60TooltipText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourK60TooltipText", "String");
                xamlMember.Getter = get_308_SidebarPanel_FourK60TooltipText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourKCapabilityHintVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKCapabilityHintVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_309_SidebarPanel_FourKCapabilityHintVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourKDiscoveryDotVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKDiscoveryDotVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_310_SidebarPanel_FourKDiscoveryDotVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FourKDiscoveryDotTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKDiscoveryDotTooltip", "String");
                xamlMember.Getter = get_311_SidebarPanel_FourKDiscoveryDotTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LatencyColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LatencyColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_312_SidebarPanel_LatencyColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ColorSpaceText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ColorSpaceText", "String");
                xamlMember.Getter = get_313_SidebarPanel_ColorSpaceText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.MirrorText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MirrorText", "String");
                xamlMember.Getter = get_314_SidebarPanel_MirrorText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ModeStatusText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ModeStatusText", "String");
                xamlMember.Getter = get_315_SidebarPanel_ModeStatusText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ModeStatusColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ModeStatusColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_316_SidebarPanel_ModeStatusColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HealthGradeText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HealthGradeText", "String");
                xamlMember.Getter = get_317_SidebarPanel_HealthGradeText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SysHealthDisplay":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SysHealthDisplay", "String");
                xamlMember.Getter = get_318_SidebarPanel_SysHealthDisplay;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SysChipName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SysChipName", "String");
                xamlMember.Getter = get_319_SidebarPanel_SysChipName;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SysCpuDisplay":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SysCpuDisplay", "String");
                xamlMember.Getter = get_320_SidebarPanel_SysCpuDisplay;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SysMemoryDisplay":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SysMemoryDisplay", "String");
                xamlMember.Getter = get_321_SidebarPanel_SysMemoryDisplay;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SysThermalDisplay":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SysThermalDisplay", "String");
                xamlMember.Getter = get_322_SidebarPanel_SysThermalDisplay;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SysHealthAdvice":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SysHealthAdvice", "String");
                xamlMember.Getter = get_323_SidebarPanel_SysHealthAdvice;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SysIsWarning":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SysIsWarning", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_324_SidebarPanel_SysIsWarning;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HealthGradeColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HealthGradeColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_325_SidebarPanel_HealthGradeColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordingStatusText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingStatusText", "String");
                xamlMember.Getter = get_326_SidebarPanel_RecordingStatusText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HighlightStatusText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightStatusText", "String");
                xamlMember.Getter = get_327_SidebarPanel_HighlightStatusText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HighlightStatusColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightStatusColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_328_SidebarPanel_HighlightStatusColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HasHighlightStatus":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasHighlightStatus", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_329_SidebarPanel_HasHighlightStatus;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HighlightButtonIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightButtonIcon", "String");
                xamlMember.Getter = get_330_SidebarPanel_HighlightButtonIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HighlightButtonBackground":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightButtonBackground", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_331_SidebarPanel_HighlightButtonBackground;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HighlightHeaderIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightHeaderIcon", "String");
                xamlMember.Getter = get_332_SidebarPanel_HighlightHeaderIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HighlightHeaderColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightHeaderColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_333_SidebarPanel_HighlightHeaderColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ReplayStatusBadge":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ReplayStatusBadge", "String");
                xamlMember.Getter = get_334_SidebarPanel_ReplayStatusBadge;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HasReplayStatus":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasReplayStatus", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_335_SidebarPanel_HasReplayStatus;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordIcon", "String");
                xamlMember.Getter = get_336_SidebarPanel_RecordIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.PauseIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PauseIcon", "String");
                xamlMember.Getter = get_337_SidebarPanel_PauseIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordButtonBackground":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordButtonBackground", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_338_SidebarPanel_RecordButtonBackground;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.IsRecordEnabled":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsRecordEnabled", "Boolean");
                xamlMember.Getter = get_339_SidebarPanel_IsRecordEnabled;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.IsScreenshotEnabled":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsScreenshotEnabled", "Boolean");
                xamlMember.Getter = get_340_SidebarPanel_IsScreenshotEnabled;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AudioLevelPercent":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioLevelPercent", "Double");
                xamlMember.Getter = get_341_SidebarPanel_AudioLevelPercent;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterValuesText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterValuesText", "String");
                xamlMember.Getter = get_342_SidebarPanel_FilterValuesText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SystemTimeText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SystemTimeText", "String");
                xamlMember.Getter = get_343_SidebarPanel_SystemTimeText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HasGameStats":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasGameStats", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_344_SidebarPanel_HasGameStats;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HasSessionTime":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasSessionTime", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_345_SidebarPanel_HasSessionTime;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CumulativeTimeText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CumulativeTimeText", "String");
                xamlMember.Getter = get_346_SidebarPanel_CumulativeTimeText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.RecordingModeIndex":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingModeIndex", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_347_SidebarPanel_RecordingModeIndex;
                xamlMember.Setter = set_347_SidebarPanel_RecordingModeIndex;
                break;
            case "SelvoNor.Controls.SidebarPanel.IsSilentReplayMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsSilentReplayMode", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_348_SidebarPanel_IsSilentReplayMode;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.OutputRootDisplay":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "OutputRootDisplay", "String");
                xamlMember.Getter = get_349_SidebarPanel_OutputRootDisplay;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.OutputDirDisplay":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "OutputDirDisplay", "String");
                xamlMember.Getter = get_350_SidebarPanel_OutputDirDisplay;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ScreenshotDirDisplay":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ScreenshotDirDisplay", "String");
                xamlMember.Getter = get_351_SidebarPanel_ScreenshotDirDisplay;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.BrightnessValue":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BrightnessValue", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_352_SidebarPanel_BrightnessValue;
                xamlMember.Setter = set_352_SidebarPanel_BrightnessValue;
                break;
            case "SelvoNor.Controls.SidebarPanel.ContrastValue":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ContrastValue", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_353_SidebarPanel_ContrastValue;
                xamlMember.Setter = set_353_SidebarPanel_ContrastValue;
                break;
            case "SelvoNor.Controls.SidebarPanel.SaturationValue":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SaturationValue", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_354_SidebarPanel_SaturationValue;
                xamlMember.Setter = set_354_SidebarPanel_SaturationValue;
                break;
            case "SelvoNor.Controls.SidebarPanel.BrightnessDisplayText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BrightnessDisplayText", "String");
                xamlMember.Getter = get_355_SidebarPanel_BrightnessDisplayText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ContrastDisplayText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ContrastDisplayText", "String");
                xamlMember.Getter = get_356_SidebarPanel_ContrastDisplayText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SaturationDisplayText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SaturationDisplayText", "String");
                xamlMember.Getter = get_357_SidebarPanel_SaturationDisplayText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutSectionLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutSectionLabel", "String");
                xamlMember.Getter = get_358_SidebarPanel_LutSectionLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutStudioTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutStudioTitle", "String");
                xamlMember.Getter = get_359_SidebarPanel_LutStudioTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutStudioSubtitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutStudioSubtitle", "String");
                xamlMember.Getter = get_360_SidebarPanel_LutStudioSubtitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutInfoTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutInfoTitle", "String");
                xamlMember.Getter = get_361_SidebarPanel_LutInfoTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutInfoBody":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutInfoBody", "String");
                xamlMember.Getter = get_362_SidebarPanel_LutInfoBody;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutInfoTip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutInfoTip", "String");
                xamlMember.Getter = get_363_SidebarPanel_LutInfoTip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutInfoLimit":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutInfoLimit", "String");
                xamlMember.Getter = get_364_SidebarPanel_LutInfoLimit;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutOutputScope":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutOutputScope", "String");
                xamlMember.Getter = get_365_SidebarPanel_LutOutputScope;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutWorkflowTip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutWorkflowTip", "String");
                xamlMember.Getter = get_366_SidebarPanel_LutWorkflowTip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.StudioPresetLibraryLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "StudioPresetLibraryLabel", "String");
                xamlMember.Getter = get_367_SidebarPanel_StudioPresetLibraryLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutCategoryAll":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutCategoryAll", "String");
                xamlMember.Getter = get_368_SidebarPanel_LutCategoryAll;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutCategoryGame":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutCategoryGame", "String");
                xamlMember.Getter = get_369_SidebarPanel_LutCategoryGame;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutCategoryLive":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutCategoryLive", "String");
                xamlMember.Getter = get_370_SidebarPanel_LutCategoryLive;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutCategoryEcommerce":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutCategoryEcommerce", "String");
                xamlMember.Getter = get_371_SidebarPanel_LutCategoryEcommerce;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutCategoryCreative":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutCategoryCreative", "String");
                xamlMember.Getter = get_372_SidebarPanel_LutCategoryCreative;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutFavoritesLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutFavoritesLabel", "String");
                xamlMember.Getter = get_373_SidebarPanel_LutFavoritesLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutGameCards":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutGameCards", "System.Collections.Generic.IReadOnlyList`1<SelvoNor.Controls.LutCardItem>");
                xamlMember.Getter = get_374_SidebarPanel_LutGameCards;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutLiveCards":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutLiveCards", "System.Collections.Generic.IReadOnlyList`1<SelvoNor.Controls.LutCardItem>");
                xamlMember.Getter = get_375_SidebarPanel_LutLiveCards;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutEcommerceCards":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutEcommerceCards", "System.Collections.Generic.IReadOnlyList`1<SelvoNor.Controls.LutCardItem>");
                xamlMember.Getter = get_376_SidebarPanel_LutEcommerceCards;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutCreativeCards":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutCreativeCards", "System.Collections.Generic.IReadOnlyList`1<SelvoNor.Controls.LutCardItem>");
                xamlMember.Getter = get_377_SidebarPanel_LutCreativeCards;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutAllCards":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutAllCards", "System.Collections.Generic.IReadOnlyList`1<SelvoNor.Controls.LutCardItem>");
                xamlMember.Getter = get_378_SidebarPanel_LutAllCards;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutFavoriteCards":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutFavoriteCards", "System.Collections.Generic.IReadOnlyList`1<SelvoNor.Controls.LutCardItem>");
                xamlMember.Getter = get_379_SidebarPanel_LutFavoriteCards;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutRecommendedCards":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutRecommendedCards", "System.Collections.Generic.IReadOnlyList`1<SelvoNor.Controls.LutCardItem>");
                xamlMember.Getter = get_380_SidebarPanel_LutRecommendedCards;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutBuiltinSectionLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutBuiltinSectionLabel", "String");
                xamlMember.Getter = get_381_SidebarPanel_LutBuiltinSectionLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutGameClearLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutGameClearLabel", "String");
                xamlMember.Getter = get_382_SidebarPanel_LutGameClearLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutLowLightLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutLowLightLabel", "String");
                xamlMember.Getter = get_383_SidebarPanel_LutLowLightLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutLiveClearLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutLiveClearLabel", "String");
                xamlMember.Getter = get_384_SidebarPanel_LutLiveClearLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutImportLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutImportLabel", "String");
                xamlMember.Getter = get_385_SidebarPanel_LutImportLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutNeutralLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutNeutralLabel", "String");
                xamlMember.Getter = get_386_SidebarPanel_LutNeutralLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutCompareLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutCompareLabel", "String");
                xamlMember.Getter = get_387_SidebarPanel_LutCompareLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutApplyLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutApplyLabel", "String");
                xamlMember.Getter = get_388_SidebarPanel_LutApplyLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutCancelLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutCancelLabel", "String");
                xamlMember.Getter = get_389_SidebarPanel_LutCancelLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutStrengthLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutStrengthLabel", "String");
                xamlMember.Getter = get_390_SidebarPanel_LutStrengthLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutStrengthSoftLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutStrengthSoftLabel", "String");
                xamlMember.Getter = get_391_SidebarPanel_LutStrengthSoftLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutStrengthBalancedLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutStrengthBalancedLabel", "String");
                xamlMember.Getter = get_392_SidebarPanel_LutStrengthBalancedLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutStrengthBoldLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutStrengthBoldLabel", "String");
                xamlMember.Getter = get_393_SidebarPanel_LutStrengthBoldLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutDisplayName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutDisplayName", "String");
                xamlMember.Getter = get_394_SidebarPanel_LutDisplayName;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutStatus":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutStatus", "String");
                xamlMember.Getter = get_395_SidebarPanel_LutStatus;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutStrengthText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutStrengthText", "String");
                xamlMember.Getter = get_396_SidebarPanel_LutStrengthText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.LutStrengthValue":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LutStrengthValue", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_397_SidebarPanel_LutStrengthValue;
                xamlMember.Setter = set_397_SidebarPanel_LutStrengthValue;
                break;
            case "SelvoNor.Controls.SidebarPanel.IsLutEnabled":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsLutEnabled", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_398_SidebarPanel_IsLutEnabled;
                xamlMember.Setter = set_398_SidebarPanel_IsLutEnabled;
                break;
            case "SelvoNor.Controls.SidebarPanel.CanApplyLutDraft":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanApplyLutDraft", "Boolean");
                xamlMember.Getter = get_399_SidebarPanel_CanApplyLutDraft;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CanCancelLutDraft":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanCancelLutDraft", "Boolean");
                xamlMember.Getter = get_400_SidebarPanel_CanCancelLutDraft;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CanEditLut":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanEditLut", "Boolean");
                xamlMember.Getter = get_401_SidebarPanel_CanEditLut;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipLabel0":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipLabel0", "String");
                xamlMember.Getter = get_402_SidebarPanel_FilterChipLabel0;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipLabel1":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipLabel1", "String");
                xamlMember.Getter = get_403_SidebarPanel_FilterChipLabel1;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipLabel2":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipLabel2", "String");
                xamlMember.Getter = get_404_SidebarPanel_FilterChipLabel2;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipLabel3":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipLabel3", "String");
                xamlMember.Getter = get_405_SidebarPanel_FilterChipLabel3;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipLabel4":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipLabel4", "String");
                xamlMember.Getter = get_406_SidebarPanel_FilterChipLabel4;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipLabel5":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipLabel5", "String");
                xamlMember.Getter = get_407_SidebarPanel_FilterChipLabel5;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipBackground0":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipBackground0", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_408_SidebarPanel_FilterChipBackground0;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipBackground1":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipBackground1", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_409_SidebarPanel_FilterChipBackground1;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipBackground2":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipBackground2", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_410_SidebarPanel_FilterChipBackground2;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipBackground3":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipBackground3", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_411_SidebarPanel_FilterChipBackground3;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipBackground4":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipBackground4", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_412_SidebarPanel_FilterChipBackground4;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipBackground5":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipBackground5", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_413_SidebarPanel_FilterChipBackground5;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipForeground0":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipForeground0", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_414_SidebarPanel_FilterChipForeground0;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipForeground1":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipForeground1", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_415_SidebarPanel_FilterChipForeground1;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipForeground2":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipForeground2", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_416_SidebarPanel_FilterChipForeground2;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipForeground3":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipForeground3", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_417_SidebarPanel_FilterChipForeground3;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipForeground4":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipForeground4", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_418_SidebarPanel_FilterChipForeground4;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FilterChipForeground5":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilterChipForeground5", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_419_SidebarPanel_FilterChipForeground5;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.AudioSensitivityValue":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioSensitivityValue", "Double");
                xamlMember.Getter = get_420_SidebarPanel_AudioSensitivityValue;
                xamlMember.Setter = set_420_SidebarPanel_AudioSensitivityValue;
                break;
            case "SelvoNor.Controls.SidebarPanel.VisualSensitivityValue":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "VisualSensitivityValue", "Double");
                xamlMember.Getter = get_421_SidebarPanel_VisualSensitivityValue;
                xamlMember.Setter = set_421_SidebarPanel_VisualSensitivityValue;
                break;
            case "SelvoNor.Controls.SidebarPanel.AudioSensitivityLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioSensitivityLabel", "String");
                xamlMember.Getter = get_422_SidebarPanel_AudioSensitivityLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.VisualSensitivityLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "VisualSensitivityLabel", "String");
                xamlMember.Getter = get_423_SidebarPanel_VisualSensitivityLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CooldownChipBackground30":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CooldownChipBackground30", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_424_SidebarPanel_CooldownChipBackground30;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CooldownChipBackground60":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CooldownChipBackground60", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_425_SidebarPanel_CooldownChipBackground60;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CooldownChipBackground120":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CooldownChipBackground120", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_426_SidebarPanel_CooldownChipBackground120;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CooldownChipBackground300":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CooldownChipBackground300", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_427_SidebarPanel_CooldownChipBackground300;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CooldownChipForeground30":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CooldownChipForeground30", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_428_SidebarPanel_CooldownChipForeground30;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CooldownChipForeground60":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CooldownChipForeground60", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_429_SidebarPanel_CooldownChipForeground60;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CooldownChipForeground120":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CooldownChipForeground120", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_430_SidebarPanel_CooldownChipForeground120;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CooldownChipForeground300":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CooldownChipForeground300", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_431_SidebarPanel_CooldownChipForeground300;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendChipBackground0":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendChipBackground0", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_432_SidebarPanel_ExtendChipBackground0;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendChipBackground3":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendChipBackground3", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_433_SidebarPanel_ExtendChipBackground3;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendChipBackground5":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendChipBackground5", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_434_SidebarPanel_ExtendChipBackground5;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendChipBackground8":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendChipBackground8", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_435_SidebarPanel_ExtendChipBackground8;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendChipBackground10":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendChipBackground10", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_436_SidebarPanel_ExtendChipBackground10;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendChipForeground0":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendChipForeground0", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_437_SidebarPanel_ExtendChipForeground0;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendChipForeground3":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendChipForeground3", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_438_SidebarPanel_ExtendChipForeground3;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendChipForeground5":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendChipForeground5", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_439_SidebarPanel_ExtendChipForeground5;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendChipForeground8":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendChipForeground8", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_440_SidebarPanel_ExtendChipForeground8;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ExtendChipForeground10":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ExtendChipForeground10", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_441_SidebarPanel_ExtendChipForeground10;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyLimitChipBackground5":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyLimitChipBackground5", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_442_SidebarPanel_HourlyLimitChipBackground5;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyLimitChipBackground10":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyLimitChipBackground10", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_443_SidebarPanel_HourlyLimitChipBackground10;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyLimitChipBackground20":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyLimitChipBackground20", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_444_SidebarPanel_HourlyLimitChipBackground20;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyLimitChipBackground30":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyLimitChipBackground30", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_445_SidebarPanel_HourlyLimitChipBackground30;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyLimitChipBackground50":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyLimitChipBackground50", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_446_SidebarPanel_HourlyLimitChipBackground50;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyLimitChipForeground5":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyLimitChipForeground5", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_447_SidebarPanel_HourlyLimitChipForeground5;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyLimitChipForeground10":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyLimitChipForeground10", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_448_SidebarPanel_HourlyLimitChipForeground10;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyLimitChipForeground20":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyLimitChipForeground20", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_449_SidebarPanel_HourlyLimitChipForeground20;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyLimitChipForeground30":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyLimitChipForeground30", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_450_SidebarPanel_HourlyLimitChipForeground30;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HourlyLimitChipForeground50":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyLimitChipForeground50", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_451_SidebarPanel_HourlyLimitChipForeground50;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ManufacturerText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ManufacturerText", "String");
                xamlMember.Getter = get_452_SidebarPanel_ManufacturerText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HasManufacturer":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasManufacturer", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_453_SidebarPanel_HasManufacturer;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SupportedFormatsHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SupportedFormatsHeader", "String");
                xamlMember.Getter = get_454_SidebarPanel_SupportedFormatsHeader;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FormatSummaryText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FormatSummaryText", "String");
                xamlMember.Getter = get_455_SidebarPanel_FormatSummaryText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.UserDataVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UserDataVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_456_SidebarPanel_UserDataVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.UserDataConflictVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UserDataConflictVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_457_SidebarPanel_UserDataConflictVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.UserDataRetryLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UserDataRetryLabel", "String");
                xamlMember.Getter = get_458_SidebarPanel_UserDataRetryLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.UserDataImportLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UserDataImportLabel", "String");
                xamlMember.Getter = get_459_SidebarPanel_UserDataImportLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.UserDataReviewLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UserDataReviewLabel", "String");
                xamlMember.Getter = get_460_SidebarPanel_UserDataReviewLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.UserDataRetryEnabled":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UserDataRetryEnabled", "Boolean");
                xamlMember.Getter = get_461_SidebarPanel_UserDataRetryEnabled;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.UserDataImportEnabled":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UserDataImportEnabled", "Boolean");
                xamlMember.Getter = get_462_SidebarPanel_UserDataImportEnabled;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.UserDataStatus":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UserDataStatus", "String");
                xamlMember.Getter = get_463_SidebarPanel_UserDataStatus;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HudDensityLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HudDensityLabel", "String");
                xamlMember.Getter = get_464_SidebarPanel_HudDensityLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HudDensityCompactLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HudDensityCompactLabel", "String");
                xamlMember.Getter = get_465_SidebarPanel_HudDensityCompactLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.HudDensityComfortableLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HudDensityComfortableLabel", "String");
                xamlMember.Getter = get_466_SidebarPanel_HudDensityComfortableLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SelectedHudDensityIndex":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SelectedHudDensityIndex", "Int32");
                xamlMember.Getter = get_467_SidebarPanel_SelectedHudDensityIndex;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.TimeFormatLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TimeFormatLabel", "String");
                xamlMember.Getter = get_468_SidebarPanel_TimeFormatLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.TimeFormat12Label":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TimeFormat12Label", "String");
                xamlMember.Getter = get_469_SidebarPanel_TimeFormat12Label;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.TimeFormat24Label":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TimeFormat24Label", "String");
                xamlMember.Getter = get_470_SidebarPanel_TimeFormat24Label;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.SelectedTimeFormatIndex":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SelectedTimeFormatIndex", "Int32");
                xamlMember.Getter = get_471_SidebarPanel_SelectedTimeFormatIndex;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.ReduceMotionLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ReduceMotionLabel", "String");
                xamlMember.Getter = get_472_SidebarPanel_ReduceMotionLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.DisplayedReduceMotion":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DisplayedReduceMotion", "Boolean");
                xamlMember.Getter = get_473_SidebarPanel_DisplayedReduceMotion;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.CanChooseLanguage":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanChooseLanguage", "Boolean");
                xamlMember.Getter = get_474_SidebarPanel_CanChooseLanguage;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SidebarPanel.FollowSystemLanguageLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FollowSystemLanguageLabel", "String");
                xamlMember.Getter = get_475_SidebarPanel_FollowSystemLanguageLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.SourceSwitchSuggestionBanner.ViewModel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ViewModel", "SelvoNor.ViewModels.MainViewModel");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_476_SourceSwitchSuggestionBanner_ViewModel;
                xamlMember.Setter = set_476_SourceSwitchSuggestionBanner_ViewModel;
                break;
            case "SelvoNor.Controls.ToastNotification.Message":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Message", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_477_ToastNotification_Message;
                xamlMember.Setter = set_477_ToastNotification_Message;
                break;
            case "SelvoNor.Controls.ToastNotification.ActionText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ActionText", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_478_ToastNotification_ActionText;
                xamlMember.Setter = set_478_ToastNotification_ActionText;
                break;
            case "SelvoNor.Controls.ToastNotification.IsOpen":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsOpen", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_479_ToastNotification_IsOpen;
                xamlMember.Setter = set_479_ToastNotification_IsOpen;
                break;
            case "SelvoNor.Controls.ToastNotification.FilePath":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilePath", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_480_ToastNotification_FilePath;
                xamlMember.Setter = set_480_ToastNotification_FilePath;
                break;
            case "SelvoNor.Controls.ToastNotification.OpenActionText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "OpenActionText", "String");
                xamlMember.Getter = get_481_ToastNotification_OpenActionText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HardwareGiftPromptVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HardwareGiftPromptVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_482_MainPage_HardwareGiftPromptVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HardwareGiftPromptBody":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HardwareGiftPromptBody", "String");
                xamlMember.Getter = get_483_MainPage_HardwareGiftPromptBody;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HardwareGiftPromptClaimLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HardwareGiftPromptClaimLabel", "String");
                xamlMember.Getter = get_484_MainPage_HardwareGiftPromptClaimLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HardwareGiftPromptDismissLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HardwareGiftPromptDismissLabel", "String");
                xamlMember.Getter = get_485_MainPage_HardwareGiftPromptDismissLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ViewModel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ViewModel", "SelvoNor.ViewModels.MainViewModel");
                xamlMember.Getter = get_486_MainPage_ViewModel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.LightStudioIconGeometry":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LightStudioIconGeometry", "Microsoft.UI.Xaml.Media.Geometry");
                xamlMember.Getter = get_487_MainPage_LightStudioIconGeometry;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.DevicePlaceholder":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DevicePlaceholder", "String");
                xamlMember.Getter = get_488_MainPage_DevicePlaceholder;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ScreenshotTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ScreenshotTooltip", "String");
                xamlMember.Getter = get_489_MainPage_ScreenshotTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ScreenshotLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ScreenshotLabel", "String");
                xamlMember.Getter = get_490_MainPage_ScreenshotLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.GifTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "GifTooltip", "String");
                xamlMember.Getter = get_491_MainPage_GifTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.GifButtonIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "GifButtonIcon", "String");
                xamlMember.Getter = get_492_MainPage_GifButtonIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.RecordTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordTooltip", "String");
                xamlMember.Getter = get_493_MainPage_RecordTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PauseTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PauseTooltip", "String");
                xamlMember.Getter = get_494_MainPage_PauseTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ReplayTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ReplayTooltip", "String");
                xamlMember.Getter = get_495_MainPage_ReplayTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HighlightTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightTooltip", "String");
                xamlMember.Getter = get_496_MainPage_HighlightTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MuteTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MuteTooltip", "String");
                xamlMember.Getter = get_497_MainPage_MuteTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.RefreshTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RefreshTooltip", "String");
                xamlMember.Getter = get_498_MainPage_RefreshTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.RefreshLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RefreshLabel", "String");
                xamlMember.Getter = get_499_MainPage_RefreshLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.GameModeTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "GameModeTooltip", "String");
                xamlMember.Getter = get_500_MainPage_GameModeTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.GameModeLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "GameModeLabel", "String");
                xamlMember.Getter = get_501_MainPage_GameModeLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.AlwaysOnTopTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AlwaysOnTopTooltip", "String");
                xamlMember.Getter = get_502_MainPage_AlwaysOnTopTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.SidebarTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SidebarTooltip", "String");
                xamlMember.Getter = get_503_MainPage_SidebarTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.CompactPreviewEnterTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CompactPreviewEnterTooltip", "String");
                xamlMember.Getter = get_504_MainPage_CompactPreviewEnterTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.CompactPreviewPinTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CompactPreviewPinTooltip", "String");
                xamlMember.Getter = get_505_MainPage_CompactPreviewPinTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.CompactPreviewRestoreTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CompactPreviewRestoreTooltip", "String");
                xamlMember.Getter = get_506_MainPage_CompactPreviewRestoreTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PictureMenuLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PictureMenuLabel", "String");
                xamlMember.Getter = get_507_MainPage_PictureMenuLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PictureMenuStyleLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PictureMenuStyleLabel", "String");
                xamlMember.Getter = get_508_MainPage_PictureMenuStyleLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PictureMenuGuidesLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PictureMenuGuidesLabel", "String");
                xamlMember.Getter = get_509_MainPage_PictureMenuGuidesLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PictureMenuAdjustLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PictureMenuAdjustLabel", "String");
                xamlMember.Getter = get_510_MainPage_PictureMenuAdjustLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PictureMenuBeautyLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PictureMenuBeautyLabel", "String");
                xamlMember.Getter = get_511_MainPage_PictureMenuBeautyLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PictureSectionColorLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PictureSectionColorLabel", "String");
                xamlMember.Getter = get_512_MainPage_PictureSectionColorLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PictureSectionFramingLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PictureSectionFramingLabel", "String");
                xamlMember.Getter = get_513_MainPage_PictureSectionFramingLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PictureSectionPortraitLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PictureSectionPortraitLabel", "String");
                xamlMember.Getter = get_514_MainPage_PictureSectionPortraitLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MoreMenuLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MoreMenuLabel", "String");
                xamlMember.Getter = get_515_MainPage_MoreMenuLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.SwitchToClassicLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SwitchToClassicLabel", "String");
                xamlMember.Getter = get_516_MainPage_SwitchToClassicLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.SimpleLayoutMenuLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SimpleLayoutMenuLabel", "String");
                xamlMember.Getter = get_517_MainPage_SimpleLayoutMenuLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FeatureSearchLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FeatureSearchLabel", "String");
                xamlMember.Getter = get_518_MainPage_FeatureSearchLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.QuickStartLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "QuickStartLabel", "String");
                xamlMember.Getter = get_519_MainPage_QuickStartLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.IsSimpleLayout":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsSimpleLayout", "Boolean");
                xamlMember.Getter = get_520_MainPage_IsSimpleLayout;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuFileLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuFileLabel", "String");
                xamlMember.Getter = get_521_MainPage_MenuFileLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuEditLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuEditLabel", "String");
                xamlMember.Getter = get_522_MainPage_MenuEditLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuViewLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuViewLabel", "String");
                xamlMember.Getter = get_523_MainPage_MenuViewLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuCaptureLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuCaptureLabel", "String");
                xamlMember.Getter = get_524_MainPage_MenuCaptureLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuToolsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuToolsLabel", "String");
                xamlMember.Getter = get_525_MainPage_MenuToolsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuHelpLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuHelpLabel", "String");
                xamlMember.Getter = get_526_MainPage_MenuHelpLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuRecordLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuRecordLabel", "String");
                xamlMember.Getter = get_527_MainPage_MenuRecordLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuOpenOutputLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuOpenOutputLabel", "String");
                xamlMember.Getter = get_528_MainPage_MenuOpenOutputLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuExitLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuExitLabel", "String");
                xamlMember.Getter = get_529_MainPage_MenuExitLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuCopyDiagnosticsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuCopyDiagnosticsLabel", "String");
                xamlMember.Getter = get_530_MainPage_MenuCopyDiagnosticsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuSettingsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuSettingsLabel", "String");
                xamlMember.Getter = get_531_MainPage_MenuSettingsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuAccountLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuAccountLabel", "String");
                xamlMember.Getter = get_532_MainPage_MenuAccountLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuWorkspaceLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuWorkspaceLabel", "String");
                xamlMember.Getter = get_533_MainPage_MenuWorkspaceLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuAccountProLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuAccountProLabel", "String");
                xamlMember.Getter = get_534_MainPage_MenuAccountProLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuProLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuProLabel", "String");
                xamlMember.Getter = get_535_MainPage_MenuProLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuGuideLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuGuideLabel", "String");
                xamlMember.Getter = get_536_MainPage_MenuGuideLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuOnboardingLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuOnboardingLabel", "String");
                xamlMember.Getter = get_537_MainPage_MenuOnboardingLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuLightStudioLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuLightStudioLabel", "String");
                xamlMember.Getter = get_538_MainPage_MenuLightStudioLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuCompositionLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuCompositionLabel", "String");
                xamlMember.Getter = get_539_MainPage_MenuCompositionLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuFullscreenLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuFullscreenLabel", "String");
                xamlMember.Getter = get_540_MainPage_MenuFullscreenLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuSidebarLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuSidebarLabel", "String");
                xamlMember.Getter = get_541_MainPage_MenuSidebarLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuHudLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuHudLabel", "String");
                xamlMember.Getter = get_542_MainPage_MenuHudLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuAlwaysOnTopLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuAlwaysOnTopLabel", "String");
                xamlMember.Getter = get_543_MainPage_MenuAlwaysOnTopLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuCompactPreviewLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuCompactPreviewLabel", "String");
                xamlMember.Getter = get_544_MainPage_MenuCompactPreviewLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuSelectDeviceLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuSelectDeviceLabel", "String");
                xamlMember.Getter = get_545_MainPage_MenuSelectDeviceLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuMuteLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuMuteLabel", "String");
                xamlMember.Getter = get_546_MainPage_MenuMuteLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuPreviewFitLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuPreviewFitLabel", "String");
                xamlMember.Getter = get_547_MainPage_MenuPreviewFitLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuDirectorUndoLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuDirectorUndoLabel", "String");
                xamlMember.Getter = get_548_MainPage_MenuDirectorUndoLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuDirectorRedoLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuDirectorRedoLabel", "String");
                xamlMember.Getter = get_549_MainPage_MenuDirectorRedoLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuDirectorAddSceneLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuDirectorAddSceneLabel", "String");
                xamlMember.Getter = get_550_MainPage_MenuDirectorAddSceneLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuDirectorRenameSceneLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuDirectorRenameSceneLabel", "String");
                xamlMember.Getter = get_551_MainPage_MenuDirectorRenameSceneLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuDirectorAddSourcesLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuDirectorAddSourcesLabel", "String");
                xamlMember.Getter = get_552_MainPage_MenuDirectorAddSourcesLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuDirectorOutputLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuDirectorOutputLabel", "String");
                xamlMember.Getter = get_553_MainPage_MenuDirectorOutputLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuDirectorPromoteLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuDirectorPromoteLabel", "String");
                xamlMember.Getter = get_554_MainPage_MenuDirectorPromoteLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuDirectorInspectLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuDirectorInspectLabel", "String");
                xamlMember.Getter = get_555_MainPage_MenuDirectorInspectLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.CanUseDirectorCommands":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanUseDirectorCommands", "Boolean");
                xamlMember.Getter = get_556_MainPage_CanUseDirectorCommands;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.CanUndoDirector":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanUndoDirector", "Boolean");
                xamlMember.Getter = get_557_MainPage_CanUndoDirector;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.CanRedoDirector":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanRedoDirector", "Boolean");
                xamlMember.Getter = get_558_MainPage_CanRedoDirector;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuAdjustmentLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuAdjustmentLabel", "String");
                xamlMember.Getter = get_559_MainPage_MenuAdjustmentLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuAndroidPhoneSourceLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuAndroidPhoneSourceLabel", "String");
                xamlMember.Getter = get_560_MainPage_MenuAndroidPhoneSourceLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuHelpCenterLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuHelpCenterLabel", "String");
                xamlMember.Getter = get_561_MainPage_MenuHelpCenterLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.DirectorFeatureGuideName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorFeatureGuideName", "String");
                xamlMember.Getter = get_562_MainPage_DirectorFeatureGuideName;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.LightStudioFeatureGuideName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LightStudioFeatureGuideName", "String");
                xamlMember.Getter = get_563_MainPage_LightStudioFeatureGuideName;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.LinkFeatureGuideName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LinkFeatureGuideName", "String");
                xamlMember.Getter = get_564_MainPage_LinkFeatureGuideName;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuTroubleshootingLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuTroubleshootingLabel", "String");
                xamlMember.Getter = get_565_MainPage_MenuTroubleshootingLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuFeedbackLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuFeedbackLabel", "String");
                xamlMember.Getter = get_566_MainPage_MenuFeedbackLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuOpenLogsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuOpenLogsLabel", "String");
                xamlMember.Getter = get_567_MainPage_MenuOpenLogsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuShortcutsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuShortcutsLabel", "String");
                xamlMember.Getter = get_568_MainPage_MenuShortcutsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuCheckUpdatesLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuCheckUpdatesLabel", "String");
                xamlMember.Getter = get_569_MainPage_MenuCheckUpdatesLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuAboutLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuAboutLabel", "String");
                xamlMember.Getter = get_570_MainPage_MenuAboutLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.AccountEntryLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AccountEntryLabel", "String");
                xamlMember.Getter = get_571_MainPage_AccountEntryLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.AccountAvatarSource":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AccountAvatarSource", "Microsoft.UI.Xaml.Media.Imaging.BitmapImage");
                xamlMember.Getter = get_572_MainPage_AccountAvatarSource;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.RecordShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordShortcutText", "String");
                xamlMember.Getter = get_573_MainPage_RecordShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ScreenshotShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ScreenshotShortcutText", "String");
                xamlMember.Getter = get_574_MainPage_ScreenshotShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FullscreenShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FullscreenShortcutText", "String");
                xamlMember.Getter = get_575_MainPage_FullscreenShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.SidebarShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SidebarShortcutText", "String");
                xamlMember.Getter = get_576_MainPage_SidebarShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HudShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HudShortcutText", "String");
                xamlMember.Getter = get_577_MainPage_HudShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.AlwaysOnTopShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AlwaysOnTopShortcutText", "String");
                xamlMember.Getter = get_578_MainPage_AlwaysOnTopShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.CompactPreviewShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CompactPreviewShortcutText", "String");
                xamlMember.Getter = get_579_MainPage_CompactPreviewShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.RefreshShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RefreshShortcutText", "String");
                xamlMember.Getter = get_580_MainPage_RefreshShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MuteShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MuteShortcutText", "String");
                xamlMember.Getter = get_581_MainPage_MuteShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.AdjustmentShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AdjustmentShortcutText", "String");
                xamlMember.Getter = get_582_MainPage_AdjustmentShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MonitoringToolsText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MonitoringToolsText", "String");
                xamlMember.Getter = get_583_MainPage_MonitoringToolsText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.SettingsShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SettingsShortcutText", "String");
                xamlMember.Getter = get_584_MainPage_SettingsShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.LogsShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LogsShortcutText", "String");
                xamlMember.Getter = get_585_MainPage_LogsShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ShortcutsShortcutText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ShortcutsShortcutText", "String");
                xamlMember.Getter = get_586_MainPage_ShortcutsShortcutText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ObsConflictTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ObsConflictTitle", "String");
                xamlMember.Getter = get_587_MainPage_ObsConflictTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PreemptObsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PreemptObsLabel", "String");
                xamlMember.Getter = get_588_MainPage_PreemptObsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.DismissTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DismissTooltip", "String");
                xamlMember.Getter = get_589_MainPage_DismissTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ObsConflictBannerVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ObsConflictBannerVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_590_MainPage_ObsConflictBannerVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FourKUsb3GuidanceVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKUsb3GuidanceVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_591_MainPage_FourKUsb3GuidanceVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FourKUsb3GuidanceBody":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKUsb3GuidanceBody", "String");
                xamlMember.Getter = get_592_MainPage_FourKUsb3GuidanceBody;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.Recommend4kBannerVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Recommend4kBannerVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_593_MainPage_Recommend4kBannerVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.Recommend4kTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Recommend4kTitle", "String");
                xamlMember.Getter = get_594_MainPage_Recommend4kTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.Recommend4kBody":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Recommend4kBody", "String");
                xamlMember.Getter = get_595_MainPage_Recommend4kBody;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.SwitchTo4kLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SwitchTo4kLabel", "String");
                xamlMember.Getter = get_596_MainPage_SwitchTo4kLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.DontShowAgain4kLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DontShowAgain4kLabel", "String");
                xamlMember.Getter = get_597_MainPage_DontShowAgain4kLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.Recommend4kDismissTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Recommend4kDismissTooltip", "String");
                xamlMember.Getter = get_598_MainPage_Recommend4kDismissTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FitFillTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FitFillTooltip", "String");
                xamlMember.Getter = get_599_MainPage_FitFillTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FitFillLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FitFillLabel", "String");
                xamlMember.Getter = get_600_MainPage_FitFillLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FitFillIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FitFillIcon", "String");
                xamlMember.Getter = get_601_MainPage_FitFillIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ToolbarVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ToolbarVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_602_MainPage_ToolbarVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.SidebarVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SidebarVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_603_MainPage_SidebarVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.SignalDotColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SignalDotColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_604_MainPage_SignalDotColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.CaptureStatusAutomationName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CaptureStatusAutomationName", "String");
                xamlMember.Getter = get_605_MainPage_CaptureStatusAutomationName;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.RecordIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordIcon", "String");
                xamlMember.Getter = get_606_MainPage_RecordIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.RecordButtonText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordButtonText", "String");
                xamlMember.Getter = get_607_MainPage_RecordButtonText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.IsSingleViewMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsSingleViewMode", "Boolean");
                xamlMember.Getter = get_608_MainPage_IsSingleViewMode;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.SingleViewVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SingleViewVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_609_MainPage_SingleViewVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ToolbarPririliaLinkVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ToolbarPririliaLinkVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_610_MainPage_ToolbarPririliaLinkVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.AudioToolbarVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioToolbarVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_611_MainPage_AudioToolbarVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ToolbarGifVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ToolbarGifVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_612_MainPage_ToolbarGifVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.DirectorViewVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorViewVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_613_MainPage_DirectorViewVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.SingleViewModeLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SingleViewModeLabel", "String");
                xamlMember.Getter = get_614_MainPage_SingleViewModeLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.DirectorModeLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorModeLabel", "String");
                xamlMember.Getter = get_615_MainPage_DirectorModeLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.DirectorProgramToolsLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorProgramToolsLabel", "String");
                xamlMember.Getter = get_616_MainPage_DirectorProgramToolsLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.DirectorProgramToolsTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectorProgramToolsTooltip", "String");
                xamlMember.Getter = get_617_MainPage_DirectorProgramToolsTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PauseIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PauseIcon", "String");
                xamlMember.Getter = get_618_MainPage_PauseIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PauseButtonText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PauseButtonText", "String");
                xamlMember.Getter = get_619_MainPage_PauseButtonText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.RecordingButtonVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingButtonVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_620_MainPage_RecordingButtonVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HighlightIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightIcon", "String");
                xamlMember.Getter = get_621_MainPage_HighlightIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HighlightIconColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightIconColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_622_MainPage_HighlightIconColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HighlightGuideVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightGuideVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_623_MainPage_HighlightGuideVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.GuideTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "GuideTitle", "String");
                xamlMember.Getter = get_624_MainPage_GuideTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.GuideBody":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "GuideBody", "String");
                xamlMember.Getter = get_625_MainPage_GuideBody;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.GuideStepIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "GuideStepIcon", "String");
                xamlMember.Getter = get_626_MainPage_GuideStepIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.GuideActionLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "GuideActionLabel", "String");
                xamlMember.Getter = get_627_MainPage_GuideActionLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.GuideSkipLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "GuideSkipLabel", "String");
                xamlMember.Getter = get_628_MainPage_GuideSkipLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.RecordingPauseIndicator":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecordingPauseIndicator", "String");
                xamlMember.Getter = get_629_MainPage_RecordingPauseIndicator;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MuteIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MuteIcon", "String");
                xamlMember.Getter = get_630_MainPage_MuteIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.VolumeIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "VolumeIcon", "String");
                xamlMember.Getter = get_631_MainPage_VolumeIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.VolumeLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "VolumeLabel", "String");
                xamlMember.Getter = get_632_MainPage_VolumeLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.AudioToolbarIcon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioToolbarIcon", "String");
                xamlMember.Getter = get_633_MainPage_AudioToolbarIcon;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.AudioToolbarLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AudioToolbarLabel", "String");
                xamlMember.Getter = get_634_MainPage_AudioToolbarLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MuteToggleLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MuteToggleLabel", "String");
                xamlMember.Getter = get_635_MainPage_MuteToggleLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.VolumeTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "VolumeTooltip", "String");
                xamlMember.Getter = get_636_MainPage_VolumeTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.VolumeFlyoutTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "VolumeFlyoutTitle", "String");
                xamlMember.Getter = get_637_MainPage_VolumeFlyoutTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.VolumeFlyoutHint":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "VolumeFlyoutHint", "String");
                xamlMember.Getter = get_638_MainPage_VolumeFlyoutHint;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ModeStatusText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ModeStatusText", "String");
                xamlMember.Getter = get_639_MainPage_ModeStatusText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ModeStatusColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ModeStatusColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_640_MainPage_ModeStatusColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ModeSwitchText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ModeSwitchText", "String");
                xamlMember.Getter = get_641_MainPage_ModeSwitchText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.IsFullRecordingMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsFullRecordingMode", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_642_MainPage_IsFullRecordingMode;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.IsSilentReplayMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsSilentReplayMode", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_643_MainPage_IsSilentReplayMode;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ReplayButtonText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ReplayButtonText", "String");
                xamlMember.Getter = get_644_MainPage_ReplayButtonText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HighlightToggleLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightToggleLabel", "String");
                xamlMember.Getter = get_645_MainPage_HighlightToggleLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.SystemClockText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SystemClockText", "String");
                xamlMember.Getter = get_646_MainPage_SystemClockText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.GameTimerToolbarText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "GameTimerToolbarText", "String");
                xamlMember.Getter = get_647_MainPage_GameTimerToolbarText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HasGameTimerToolbar":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasGameTimerToolbar", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_648_MainPage_HasGameTimerToolbar;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HighlightStatusText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightStatusText", "String");
                xamlMember.Getter = get_649_MainPage_HighlightStatusText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HighlightStatusColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HighlightStatusColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_650_MainPage_HighlightStatusColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HasHighlightStatus":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasHighlightStatus", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_651_MainPage_HasHighlightStatus;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HealthGradeText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HealthGradeText", "String");
                xamlMember.Getter = get_652_MainPage_HealthGradeText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.HealthGradeColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HealthGradeColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_653_MainPage_HealthGradeColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ResolutionText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ResolutionText", "String");
                xamlMember.Getter = get_654_MainPage_ResolutionText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FpsText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FpsText", "String");
                xamlMember.Getter = get_655_MainPage_FpsText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FourKBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_656_MainPage_FourKBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FourKBadgeText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FourKBadgeText", "String");
                xamlMember.Getter = get_657_MainPage_FourKBadgeText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FpsColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FpsColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_658_MainPage_FpsColor;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.LinkStatisticsButtonVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LinkStatisticsButtonVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_659_MainPage_LinkStatisticsButtonVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.LinkStatisticsSummary":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LinkStatisticsSummary", "String");
                xamlMember.Getter = get_660_MainPage_LinkStatisticsSummary;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.LinkStatisticsAutomationName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LinkStatisticsAutomationName", "String");
                xamlMember.Getter = get_661_MainPage_LinkStatisticsAutomationName;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.StandardDeviceSelectorVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "StandardDeviceSelectorVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_662_MainPage_StandardDeviceSelectorVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneSourceIdentityVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneSourceIdentityVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_663_MainPage_PhoneSourceIdentityVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.CanSelectSingleViewDevice":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanSelectSingleViewDevice", "Boolean");
                xamlMember.Getter = get_664_MainPage_CanSelectSingleViewDevice;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneControlVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneControlVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_665_MainPage_PhoneControlVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneControlBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneControlBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_666_MainPage_PhoneControlBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneControlBadgeDetailsVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneControlBadgeDetailsVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_667_MainPage_PhoneControlBadgeDetailsVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneWifiWarningVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneWifiWarningVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_668_MainPage_PhoneWifiWarningVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneSourceTransportText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneSourceTransportText", "String");
                xamlMember.Getter = get_669_MainPage_PhoneSourceTransportText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneSourceControlOwnerText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneSourceControlOwnerText", "String");
                xamlMember.Getter = get_670_MainPage_PhoneSourceControlOwnerText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneSourceControlHealthVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneSourceControlHealthVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_671_MainPage_PhoneSourceControlHealthVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneSourceIdentityText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneSourceIdentityText", "String");
                xamlMember.Getter = get_672_MainPage_PhoneSourceIdentityText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneSourceIdentityTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneSourceIdentityTooltip", "String");
                xamlMember.Getter = get_673_MainPage_PhoneSourceIdentityTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneSourceAudioText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneSourceAudioText", "String");
                xamlMember.Getter = get_674_MainPage_PhoneSourceAudioText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneSourceEntryText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneSourceEntryText", "String");
                xamlMember.Getter = get_675_MainPage_PhoneSourceEntryText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneSourceStatusBadgeText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneSourceStatusBadgeText", "String");
                xamlMember.Getter = get_676_MainPage_PhoneSourceStatusBadgeText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneSourceStatusBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneSourceStatusBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_677_MainPage_PhoneSourceStatusBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneSourceEntryTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneSourceEntryTooltip", "String");
                xamlMember.Getter = get_678_MainPage_PhoneSourceEntryTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.AndroidPhoneSourceButtonGlyph":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AndroidPhoneSourceButtonGlyph", "String");
                xamlMember.Getter = get_679_MainPage_AndroidPhoneSourceButtonGlyph;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.AndroidPhoneSourceButtonBrush":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AndroidPhoneSourceButtonBrush", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.Getter = get_680_MainPage_AndroidPhoneSourceButtonBrush;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneControlStatusText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneControlStatusText", "String");
                xamlMember.Getter = get_681_MainPage_PhoneControlStatusText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneControlToastText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneControlToastText", "String");
                xamlMember.Getter = get_682_MainPage_PhoneControlToastText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneWifiWarningText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneWifiWarningText", "String");
                xamlMember.Getter = get_683_MainPage_PhoneWifiWarningText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MinimizePhoneHintTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MinimizePhoneHintTooltip", "String");
                xamlMember.Getter = get_684_MainPage_MinimizePhoneHintTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.DismissPhoneHintTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DismissPhoneHintTooltip", "String");
                xamlMember.Getter = get_685_MainPage_DismissPhoneHintTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneBackTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneBackTooltip", "String");
                xamlMember.Getter = get_686_MainPage_PhoneBackTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneHomeTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneHomeTooltip", "String");
                xamlMember.Getter = get_687_MainPage_PhoneHomeTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneRecentTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneRecentTooltip", "String");
                xamlMember.Getter = get_688_MainPage_PhoneRecentTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneVolumeDownTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneVolumeDownTooltip", "String");
                xamlMember.Getter = get_689_MainPage_PhoneVolumeDownTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhoneVolumeUpTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhoneVolumeUpTooltip", "String");
                xamlMember.Getter = get_690_MainPage_PhoneVolumeUpTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PhonePowerTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PhonePowerTooltip", "String");
                xamlMember.Getter = get_691_MainPage_PhonePowerTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.PreviewStretch":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PreviewStretch", "Microsoft.UI.Xaml.Media.Stretch");
                xamlMember.Getter = get_692_MainPage_PreviewStretch;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.CompactDragRegionAccess":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CompactDragRegionAccess", "Microsoft.UI.Xaml.FrameworkElement");
                xamlMember.Getter = get_693_MainPage_CompactDragRegionAccess;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.BrandBadgeVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "BrandBadgeVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_694_MainPage_BrandBadgeVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.MenuBar.Items":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Items", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuBarItem>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_695_MenuBar_Items;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.MenuBarItem.Items":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Items", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_696_MenuBarItem_Items;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.MenuBarItem.Title":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Title", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_697_MenuBarItem_Title;
                xamlMember.Setter = set_697_MenuBarItem_Title;
                break;
            case "Microsoft.UI.Xaml.Media.MicaBackdrop.Kind":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Kind", "Microsoft.UI.Composition.SystemBackdrops.MicaKind");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_698_MicaBackdrop_Kind;
                xamlMember.Setter = set_698_MicaBackdrop_Kind;
                break;
            case "SelvoNor.MainWindow.HubFirmwareMenuLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HubFirmwareMenuLabel", "String");
                xamlMember.Getter = get_699_MainWindow_HubFirmwareMenuLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.MainWindow.IsCompactPreviewMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsCompactPreviewMode", "Boolean");
                xamlMember.Getter = get_700_MainWindow_IsCompactPreviewMode;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.MainWindow.IsCompactPreviewPinned":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsCompactPreviewPinned", "Boolean");
                xamlMember.Getter = get_701_MainWindow_IsCompactPreviewPinned;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.MainWindow.ViewModel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ViewModel", "SelvoNor.ViewModels.MainViewModel");
                xamlMember.Getter = get_702_MainWindow_ViewModel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.MainWindow.RootPageAccess":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RootPageAccess", "SelvoNor.Views.MainPage");
                xamlMember.Getter = get_703_MainWindow_RootPageAccess;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.IsActive":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsActive", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_704_ProgressRing_IsActive;
                xamlMember.Setter = set_704_ProgressRing_IsActive;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.IsIndeterminate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsIndeterminate", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_705_ProgressRing_IsIndeterminate;
                xamlMember.Setter = set_705_ProgressRing_IsIndeterminate;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Maximum":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Maximum", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_706_ProgressRing_Maximum;
                xamlMember.Setter = set_706_ProgressRing_Maximum;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Minimum":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Minimum", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_707_ProgressRing_Minimum;
                xamlMember.Setter = set_707_ProgressRing_Minimum;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.TemplateSettings":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings");
                xamlMember.Getter = get_708_ProgressRing_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Value":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Value", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_709_ProgressRing_Value;
                xamlMember.Setter = set_709_ProgressRing_Value;
                break;
            case "Microsoft.UI.Xaml.Controls.WebView2.CanGoBack":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanGoBack", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_710_WebView2_CanGoBack;
                xamlMember.Setter = set_710_WebView2_CanGoBack;
                break;
            case "Microsoft.UI.Xaml.Controls.WebView2.CanGoForward":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanGoForward", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_711_WebView2_CanGoForward;
                xamlMember.Setter = set_711_WebView2_CanGoForward;
                break;
            case "Microsoft.UI.Xaml.Controls.WebView2.CoreWebView2":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CoreWebView2", "Microsoft.Web.WebView2.Core.CoreWebView2");
                xamlMember.Getter = get_712_WebView2_CoreWebView2;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.WebView2.DefaultBackgroundColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DefaultBackgroundColor", "Windows.UI.Color");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_713_WebView2_DefaultBackgroundColor;
                xamlMember.Setter = set_713_WebView2_DefaultBackgroundColor;
                break;
            case "Microsoft.UI.Xaml.Controls.WebView2.Source":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Source", "System.Uri");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_714_WebView2_Source;
                xamlMember.Setter = set_714_WebView2_Source;
                break;
            case "SelvoNor.Views.AccountCenterDialog.AuthenticationRequest":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AuthenticationRequest", "SelvoNor.Views.ProAuthenticationRequest");
                xamlMember.Getter = get_715_AccountCenterDialog_AuthenticationRequest;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.AccountCenterDialog.AuthenticationCompleted":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AuthenticationCompleted", "Boolean");
                xamlMember.Getter = get_716_AccountCenterDialog_AuthenticationCompleted;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.AccountCenterDialog.MembershipComparisonRequested":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MembershipComparisonRequested", "Boolean");
                xamlMember.Getter = get_717_AccountCenterDialog_MembershipComparisonRequested;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.AccountCenterDialog.MembershipMetadataDetailsName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MembershipMetadataDetailsName", "String");
                xamlMember.Getter = get_718_AccountCenterDialog_MembershipMetadataDetailsName;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.Content":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Content", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_719_InfoBar_Content;
                xamlMember.Setter = set_719_InfoBar_Content;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.IsOpen":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsOpen", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_720_InfoBar_IsOpen;
                xamlMember.Setter = set_720_InfoBar_IsOpen;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.IsClosable":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsClosable", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_721_InfoBar_IsClosable;
                xamlMember.Setter = set_721_InfoBar_IsClosable;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.Severity":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Severity", "Microsoft.UI.Xaml.Controls.InfoBarSeverity");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_722_InfoBar_Severity;
                xamlMember.Setter = set_722_InfoBar_Severity;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.ActionButton":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ActionButton", "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_723_InfoBar_ActionButton;
                xamlMember.Setter = set_723_InfoBar_ActionButton;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommand":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CloseButtonCommand", "System.Windows.Input.ICommand");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_724_InfoBar_CloseButtonCommand;
                xamlMember.Setter = set_724_InfoBar_CloseButtonCommand;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommandParameter":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CloseButtonCommandParameter", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_725_InfoBar_CloseButtonCommandParameter;
                xamlMember.Setter = set_725_InfoBar_CloseButtonCommandParameter;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonStyle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CloseButtonStyle", "Microsoft.UI.Xaml.Style");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_726_InfoBar_CloseButtonStyle;
                xamlMember.Setter = set_726_InfoBar_CloseButtonStyle;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.ContentTemplate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ContentTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_727_InfoBar_ContentTemplate;
                xamlMember.Setter = set_727_InfoBar_ContentTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.IconSource":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_728_InfoBar_IconSource;
                xamlMember.Setter = set_728_InfoBar_IconSource;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.IsIconVisible":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsIconVisible", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_729_InfoBar_IsIconVisible;
                xamlMember.Setter = set_729_InfoBar_IsIconVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.Message":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Message", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_730_InfoBar_Message;
                xamlMember.Setter = set_730_InfoBar_Message;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.TemplateSettings":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_731_InfoBar_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBar.Title":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Title", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_732_InfoBar_Title;
                xamlMember.Setter = set_732_InfoBar_Title;
                break;
            case "Microsoft.UI.Xaml.Controls.SelectorBar.Items":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Items", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.SelectorBarItem>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_733_SelectorBar_Items;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.SelectorBar.SelectedItem":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SelectedItem", "Microsoft.UI.Xaml.Controls.SelectorBarItem");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_738_SelectorBar_SelectedItem;
                xamlMember.Setter = set_738_SelectorBar_SelectedItem;
                break;
            case "Microsoft.UI.Xaml.Controls.SelectorBarItem.Icon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Icon", "Microsoft.UI.Xaml.Controls.IconElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_735_SelectorBarItem_Icon;
                xamlMember.Setter = set_735_SelectorBarItem_Icon;
                break;
            case "Microsoft.UI.Xaml.Controls.SelectorBarItem.Text":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Text", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_736_SelectorBarItem_Text;
                xamlMember.Setter = set_736_SelectorBarItem_Text;
                break;
            case "Microsoft.UI.Xaml.Controls.ItemContainer.Child":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Child", "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_734_ItemContainer_Child;
                xamlMember.Setter = set_734_ItemContainer_Child;
                break;
            case "Microsoft.UI.Xaml.Controls.ItemContainer.IsSelected":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsSelected", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_737_ItemContainer_IsSelected;
                xamlMember.Setter = set_737_ItemContainer_IsSelected;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItems":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TabItems", "System.Collections.Generic.IList`1<Object>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_739_TabView_TabItems;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.IsAddTabButtonVisible":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsAddTabButtonVisible", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_740_TabView_IsAddTabButtonVisible;
                xamlMember.Setter = set_740_TabView_IsAddTabButtonVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CanDragTabs":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanDragTabs", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_741_TabView_CanDragTabs;
                xamlMember.Setter = set_741_TabView_CanDragTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CanReorderTabs":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanReorderTabs", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_742_TabView_CanReorderTabs;
                xamlMember.Setter = set_742_TabView_CanReorderTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabWidthMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TabWidthMode", "Microsoft.UI.Xaml.Controls.TabViewWidthMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_743_TabView_TabWidthMode;
                xamlMember.Setter = set_743_TabView_TabWidthMode;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.AddTabButtonCommand":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AddTabButtonCommand", "System.Windows.Input.ICommand");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_744_TabView_AddTabButtonCommand;
                xamlMember.Setter = set_744_TabView_AddTabButtonCommand;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.AddTabButtonCommandParameter":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AddTabButtonCommandParameter", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_745_TabView_AddTabButtonCommandParameter;
                xamlMember.Setter = set_745_TabView_AddTabButtonCommandParameter;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.AllowDropTabs":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AllowDropTabs", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_746_TabView_AllowDropTabs;
                xamlMember.Setter = set_746_TabView_AllowDropTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CanTearOutTabs":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanTearOutTabs", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_747_TabView_CanTearOutTabs;
                xamlMember.Setter = set_747_TabView_CanTearOutTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CloseButtonOverlayMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CloseButtonOverlayMode", "Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_748_TabView_CloseButtonOverlayMode;
                xamlMember.Setter = set_748_TabView_CloseButtonOverlayMode;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.SelectedIndex":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SelectedIndex", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_749_TabView_SelectedIndex;
                xamlMember.Setter = set_749_TabView_SelectedIndex;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.SelectedItem":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SelectedItem", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_750_TabView_SelectedItem;
                xamlMember.Setter = set_750_TabView_SelectedItem;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItemTemplate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TabItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_751_TabView_TabItemTemplate;
                xamlMember.Setter = set_751_TabView_TabItemTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItemTemplateSelector":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TabItemTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_752_TabView_TabItemTemplateSelector;
                xamlMember.Setter = set_752_TabView_TabItemTemplateSelector;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItemsSource":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TabItemsSource", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_753_TabView_TabItemsSource;
                xamlMember.Setter = set_753_TabView_TabItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripFooter":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TabStripFooter", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_754_TabView_TabStripFooter;
                xamlMember.Setter = set_754_TabView_TabStripFooter;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripFooterTemplate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TabStripFooterTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_755_TabView_TabStripFooterTemplate;
                xamlMember.Setter = set_755_TabView_TabStripFooterTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripHeader":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TabStripHeader", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_756_TabView_TabStripHeader;
                xamlMember.Setter = set_756_TabView_TabStripHeader;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripHeaderTemplate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TabStripHeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_757_TabView_TabStripHeaderTemplate;
                xamlMember.Setter = set_757_TabView_TabStripHeaderTemplate;
                break;
            case "SelvoNor.Views.PririliaLinkConnectionStatistics.ShowTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ShowTitle", "Boolean");
                xamlMember.Getter = get_758_PririliaLinkConnectionStatistics_ShowTitle;
                xamlMember.Setter = set_758_PririliaLinkConnectionStatistics_ShowTitle;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.IsClosable":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsClosable", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_759_TabViewItem_IsClosable;
                xamlMember.Setter = set_759_TabViewItem_IsClosable;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.IconSource":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_760_TabViewItem_IconSource;
                xamlMember.Setter = set_760_TabViewItem_IconSource;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.Header":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Header", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_761_TabViewItem_Header;
                xamlMember.Setter = set_761_TabViewItem_Header;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.HeaderTemplate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_762_TabViewItem_HeaderTemplate;
                xamlMember.Setter = set_762_TabViewItem_HeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.TabViewTemplateSettings":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TabViewTemplateSettings", "Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_763_TabViewItem_TabViewTemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Header":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Header", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_764_NumberBox_Header;
                xamlMember.Setter = set_764_NumberBox_Header;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Value":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Value", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_765_NumberBox_Value;
                xamlMember.Setter = set_765_NumberBox_Value;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Minimum":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Minimum", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_766_NumberBox_Minimum;
                xamlMember.Setter = set_766_NumberBox_Minimum;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Maximum":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Maximum", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_767_NumberBox_Maximum;
                xamlMember.Setter = set_767_NumberBox_Maximum;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SpinButtonPlacementMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SpinButtonPlacementMode", "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_768_NumberBox_SpinButtonPlacementMode;
                xamlMember.Setter = set_768_NumberBox_SpinButtonPlacementMode;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.AcceptsExpression":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AcceptsExpression", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_769_NumberBox_AcceptsExpression;
                xamlMember.Setter = set_769_NumberBox_AcceptsExpression;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Description":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Description", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_770_NumberBox_Description;
                xamlMember.Setter = set_770_NumberBox_Description;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.HeaderTemplate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_771_NumberBox_HeaderTemplate;
                xamlMember.Setter = set_771_NumberBox_HeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.IsWrapEnabled":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsWrapEnabled", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_772_NumberBox_IsWrapEnabled;
                xamlMember.Setter = set_772_NumberBox_IsWrapEnabled;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.LargeChange":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LargeChange", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_773_NumberBox_LargeChange;
                xamlMember.Setter = set_773_NumberBox_LargeChange;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.NumberFormatter":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "NumberFormatter", "Windows.Globalization.NumberFormatting.INumberFormatter2");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_774_NumberBox_NumberFormatter;
                xamlMember.Setter = set_774_NumberBox_NumberFormatter;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.PlaceholderText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PlaceholderText", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_775_NumberBox_PlaceholderText;
                xamlMember.Setter = set_775_NumberBox_PlaceholderText;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.PreventKeyboardDisplayOnProgrammaticFocus":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PreventKeyboardDisplayOnProgrammaticFocus", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_776_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
                xamlMember.Setter = set_776_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionFlyout":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SelectionFlyout", "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_777_NumberBox_SelectionFlyout;
                xamlMember.Setter = set_777_NumberBox_SelectionFlyout;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionHighlightColor":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SelectionHighlightColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_778_NumberBox_SelectionHighlightColor;
                xamlMember.Setter = set_778_NumberBox_SelectionHighlightColor;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SmallChange":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SmallChange", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_779_NumberBox_SmallChange;
                xamlMember.Setter = set_779_NumberBox_SmallChange;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Text":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Text", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_780_NumberBox_Text;
                xamlMember.Setter = set_780_NumberBox_Text;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.TextReadingOrder":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TextReadingOrder", "Microsoft.UI.Xaml.TextReadingOrder");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_781_NumberBox_TextReadingOrder;
                xamlMember.Setter = set_781_NumberBox_TextReadingOrder;
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.ValidationMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ValidationMode", "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_782_NumberBox_ValidationMode;
                xamlMember.Setter = set_782_NumberBox_ValidationMode;
                break;
            case "SelvoNor.Views.AndroidPhoneSourceDialog.AIControlRequested":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "AIControlRequested", "Boolean");
                xamlMember.Getter = get_783_AndroidPhoneSourceDialog_AIControlRequested;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MyTicketsPanel.Tickets":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Tickets", "System.Collections.ObjectModel.ObservableCollection`1<SelvoNor.Views.TicketRowVm>");
                xamlMember.Getter = get_784_MyTicketsPanel_Tickets;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.TicketRowVm.TicketId":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TicketId", "String");
                xamlMember.Getter = get_785_TicketRowVm_TicketId;
                xamlMember.Setter = set_785_TicketRowVm_TicketId;
                break;
            case "SelvoNor.Views.TicketRowVm.SubmittedAt":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SubmittedAt", "String");
                xamlMember.Getter = get_786_TicketRowVm_SubmittedAt;
                xamlMember.Setter = set_786_TicketRowVm_SubmittedAt;
                break;
            case "SelvoNor.Views.TicketRowVm.LastMessageAt":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LastMessageAt", "String");
                xamlMember.Getter = get_787_TicketRowVm_LastMessageAt;
                xamlMember.Setter = set_787_TicketRowVm_LastMessageAt;
                break;
            case "SelvoNor.Views.TicketRowVm.UserDescription":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UserDescription", "String");
                xamlMember.Getter = get_788_TicketRowVm_UserDescription;
                xamlMember.Setter = set_788_TicketRowVm_UserDescription;
                break;
            case "SelvoNor.Views.TicketRowVm.Status":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Status", "String");
                xamlMember.Getter = get_789_TicketRowVm_Status;
                xamlMember.Setter = set_789_TicketRowVm_Status;
                break;
            case "SelvoNor.Views.TicketRowVm.HasNewReply":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasNewReply", "Boolean");
                xamlMember.Getter = get_790_TicketRowVm_HasNewReply;
                xamlMember.Setter = set_790_TicketRowVm_HasNewReply;
                break;
            case "SelvoNor.Views.TicketRowVm.UnreadCount":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UnreadCount", "Int32");
                xamlMember.Getter = get_791_TicketRowVm_UnreadCount;
                xamlMember.Setter = set_791_TicketRowVm_UnreadCount;
                break;
            case "SelvoNor.Views.TicketRowVm.StatusLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "StatusLabel", "String");
                xamlMember.Getter = get_792_TicketRowVm_StatusLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.TicketRowVm.LastUpdateLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LastUpdateLabel", "String");
                xamlMember.Getter = get_793_TicketRowVm_LastUpdateLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.GifMakerDialog.RecentFiles":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "RecentFiles", "System.Collections.Generic.List`1<System.IO.FileInfo>");
                xamlMember.Getter = get_794_GifMakerDialog_RecentFiles;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.GifMakerDialog.CanGenerate":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CanGenerate", "Boolean");
                xamlMember.Getter = get_795_GifMakerDialog_CanGenerate;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.GifMakerDialog.HasVideo":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasVideo", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_796_GifMakerDialog_HasVideo;
                xamlMember.SetIsReadOnly();
                break;
            case "System.IO.FileInfo.Directory":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Directory", "System.IO.DirectoryInfo");
                xamlMember.Getter = get_797_FileInfo_Directory;
                xamlMember.SetIsReadOnly();
                break;
            case "System.IO.FileInfo.DirectoryName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DirectoryName", "String");
                xamlMember.Getter = get_798_FileInfo_DirectoryName;
                xamlMember.SetIsReadOnly();
                break;
            case "System.IO.FileInfo.Exists":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Exists", "Boolean");
                xamlMember.Getter = get_799_FileInfo_Exists;
                xamlMember.SetIsReadOnly();
                break;
            case "System.IO.FileInfo.IsReadOnly":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsReadOnly", "Boolean");
                xamlMember.Getter = get_800_FileInfo_IsReadOnly;
                xamlMember.Setter = set_800_FileInfo_IsReadOnly;
                break;
            case "System.IO.FileInfo.Length":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Length", "Int64");
                xamlMember.Getter = get_801_FileInfo_Length;
                xamlMember.SetIsReadOnly();
                break;
            case "System.IO.FileInfo.Name":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Name", "String");
                xamlMember.Getter = get_802_FileInfo_Name;
                xamlMember.SetIsReadOnly();
                break;
            case "System.IO.FileSystemInfo.Attributes":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Attributes", "System.IO.FileAttributes");
                xamlMember.Getter = get_803_FileSystemInfo_Attributes;
                xamlMember.Setter = set_803_FileSystemInfo_Attributes;
                break;
            case "System.IO.FileSystemInfo.CreationTime":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CreationTime", "System.DateTime");
                xamlMember.Getter = get_804_FileSystemInfo_CreationTime;
                xamlMember.Setter = set_804_FileSystemInfo_CreationTime;
                break;
            case "System.IO.FileSystemInfo.CreationTimeUtc":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CreationTimeUtc", "System.DateTime");
                xamlMember.Getter = get_805_FileSystemInfo_CreationTimeUtc;
                xamlMember.Setter = set_805_FileSystemInfo_CreationTimeUtc;
                break;
            case "System.IO.FileSystemInfo.Extension":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Extension", "String");
                xamlMember.Getter = get_806_FileSystemInfo_Extension;
                xamlMember.SetIsReadOnly();
                break;
            case "System.IO.FileSystemInfo.FullName":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FullName", "String");
                xamlMember.Getter = get_807_FileSystemInfo_FullName;
                xamlMember.SetIsReadOnly();
                break;
            case "System.IO.FileSystemInfo.LastAccessTime":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LastAccessTime", "System.DateTime");
                xamlMember.Getter = get_808_FileSystemInfo_LastAccessTime;
                xamlMember.Setter = set_808_FileSystemInfo_LastAccessTime;
                break;
            case "System.IO.FileSystemInfo.LastAccessTimeUtc":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LastAccessTimeUtc", "System.DateTime");
                xamlMember.Getter = get_809_FileSystemInfo_LastAccessTimeUtc;
                xamlMember.Setter = set_809_FileSystemInfo_LastAccessTimeUtc;
                break;
            case "System.IO.FileSystemInfo.LastWriteTime":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LastWriteTime", "System.DateTime");
                xamlMember.Getter = get_810_FileSystemInfo_LastWriteTime;
                xamlMember.Setter = set_810_FileSystemInfo_LastWriteTime;
                break;
            case "System.IO.FileSystemInfo.LastWriteTimeUtc":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LastWriteTimeUtc", "System.DateTime");
                xamlMember.Getter = get_811_FileSystemInfo_LastWriteTimeUtc;
                xamlMember.Setter = set_811_FileSystemInfo_LastWriteTimeUtc;
                break;
            case "System.IO.FileSystemInfo.LinkTarget":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LinkTarget", "String");
                xamlMember.Getter = get_812_FileSystemInfo_LinkTarget;
                xamlMember.SetIsReadOnly();
                break;
            case "System.IO.FileSystemInfo.UnixFileMode":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UnixFileMode", "System.IO.UnixFileMode");
                xamlMember.Getter = get_813_FileSystemInfo_UnixFileMode;
                xamlMember.Setter = set_813_FileSystemInfo_UnixFileMode;
                break;
            case "SelvoNor.Views.HighlightDetailDialog.TotalCount":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TotalCount", "String");
                xamlMember.Getter = get_814_HighlightDetailDialog_TotalCount;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.HighlightDetailDialog.SavedCount":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SavedCount", "String");
                xamlMember.Getter = get_815_HighlightDetailDialog_SavedCount;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.HighlightDetailDialog.HourlyUsage":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HourlyUsage", "String");
                xamlMember.Getter = get_816_HighlightDetailDialog_HourlyUsage;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.HighlightDetailDialog.Events":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Events", "System.Collections.ObjectModel.ObservableCollection`1<SelvoNor.Views.HighlightEventDisplay>");
                xamlMember.Getter = get_817_HighlightDetailDialog_Events;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.HighlightDetailDialog.DetailTotalLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DetailTotalLabel", "String");
                xamlMember.Getter = get_818_HighlightDetailDialog_DetailTotalLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.HighlightDetailDialog.DetailSavedLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DetailSavedLabel", "String");
                xamlMember.Getter = get_819_HighlightDetailDialog_DetailSavedLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.HighlightDetailDialog.DetailThisHourLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "DetailThisHourLabel", "String");
                xamlMember.Getter = get_820_HighlightDetailDialog_DetailThisHourLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.HighlightDetailDialog.NoEventsText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "NoEventsText", "String");
                xamlMember.Getter = get_821_HighlightDetailDialog_NoEventsText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.HighlightDetailDialog.NoEventsDescText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "NoEventsDescText", "String");
                xamlMember.Getter = get_822_HighlightDetailDialog_NoEventsDescText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.HighlightEventDisplay.Type":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Type", "String");
                xamlMember.Getter = get_823_HighlightEventDisplay_Type;
                xamlMember.Setter = set_823_HighlightEventDisplay_Type;
                break;
            case "SelvoNor.Views.HighlightEventDisplay.TimeDisplay":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "TimeDisplay", "String");
                xamlMember.Getter = get_824_HighlightEventDisplay_TimeDisplay;
                xamlMember.Setter = set_824_HighlightEventDisplay_TimeDisplay;
                break;
            case "SelvoNor.Views.HighlightEventDisplay.ConfidenceDisplay":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ConfidenceDisplay", "String");
                xamlMember.Getter = get_825_HighlightEventDisplay_ConfidenceDisplay;
                xamlMember.Setter = set_825_HighlightEventDisplay_ConfidenceDisplay;
                break;
            case "SelvoNor.Views.HighlightEventDisplay.FilePath":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FilePath", "String");
                xamlMember.Getter = get_826_HighlightEventDisplay_FilePath;
                xamlMember.Setter = set_826_HighlightEventDisplay_FilePath;
                break;
            case "SelvoNor.Views.HighlightEventDisplay.ShowInExplorerTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ShowInExplorerTooltip", "String");
                xamlMember.Getter = get_827_HighlightEventDisplay_ShowInExplorerTooltip;
                xamlMember.Setter = set_827_HighlightEventDisplay_ShowInExplorerTooltip;
                break;
            case "SelvoNor.Views.HighlightEventDisplay.Thumbnail":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Thumbnail", "Microsoft.UI.Xaml.Media.ImageSource");
                xamlMember.Getter = get_828_HighlightEventDisplay_Thumbnail;
                xamlMember.Setter = set_828_HighlightEventDisplay_Thumbnail;
                break;
            case "SelvoNor.Views.HighlightEventDisplay.ThumbnailPlaceholderVisible":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ThumbnailPlaceholderVisible", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_829_HighlightEventDisplay_ThumbnailPlaceholderVisible;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.HubFirmwareWindow.PreventAppClose":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PreventAppClose", "Boolean");
                xamlMember.Getter = get_830_HubFirmwareWindow_PreventAppClose;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Controls.MonitorAnalysisOverlay.IsProUnlocked":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsProUnlocked", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_831_MonitorAnalysisOverlay_IsProUnlocked;
                xamlMember.Setter = set_831_MonitorAnalysisOverlay_IsProUnlocked;
                break;
            case "SelvoNor.Controls.MonitorAnalysisOverlay.IsMirrored":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsMirrored", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_832_MonitorAnalysisOverlay_IsMirrored;
                xamlMember.Setter = set_832_MonitorAnalysisOverlay_IsMirrored;
                break;
            case "SelvoNor.Controls.MonitorAnalysisOverlay.SourceWidth":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SourceWidth", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_833_MonitorAnalysisOverlay_SourceWidth;
                xamlMember.Setter = set_833_MonitorAnalysisOverlay_SourceWidth;
                break;
            case "SelvoNor.Controls.MonitorAnalysisOverlay.SourceHeight":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SourceHeight", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_834_MonitorAnalysisOverlay_SourceHeight;
                xamlMember.Setter = set_834_MonitorAnalysisOverlay_SourceHeight;
                break;
            case "SelvoNor.Controls.MonitorAnalysisOverlay.PreviewStretch":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "PreviewStretch", "Microsoft.UI.Xaml.Media.Stretch");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_835_MonitorAnalysisOverlay_PreviewStretch;
                xamlMember.Setter = set_835_MonitorAnalysisOverlay_PreviewStretch;
                break;
            case "SelvoNor.Controls.MonitorAnalysisOverlay.IsActive":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsActive", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_836_MonitorAnalysisOverlay_IsActive;
                xamlMember.Setter = set_836_MonitorAnalysisOverlay_IsActive;
                break;
            case "SelvoNor.Views.OnboardingDialog.StartingFeature":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "StartingFeature", "System.Nullable`1<SelvoNor.CoreLogic.V2GuideFeature>");
                xamlMember.Getter = get_837_OnboardingDialog_StartingFeature;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.OnboardingDialog.CompletedExplicitly":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CompletedExplicitly", "Boolean");
                xamlMember.Getter = get_838_OnboardingDialog_CompletedExplicitly;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.OnboardingDialog.Audience":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Audience", "SelvoNor.CoreLogic.FirstRunAudience");
                xamlMember.Getter = get_839_OnboardingDialog_Audience;
                xamlMember.Setter = set_839_OnboardingDialog_Audience;
                break;
            case "SelvoNor.Views.PhoneAIControlDialog.ConnectionSetupRequested":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ConnectionSetupRequested", "Boolean");
                xamlMember.Getter = get_840_PhoneAIControlDialog_ConnectionSetupRequested;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.ShortcutsHelpDialog.Items":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Items", "System.Collections.Generic.IReadOnlyList`1<SelvoNor.Views.ShortcutHelpRow>");
                xamlMember.Getter = get_841_ShortcutsHelpDialog_Items;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.TroubleshootDialog.SubtitleText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SubtitleText", "String");
                xamlMember.Getter = get_842_TroubleshootDialog_SubtitleText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.TroubleshootDialog.SearchPlaceholder":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SearchPlaceholder", "String");
                xamlMember.Getter = get_843_TroubleshootDialog_SearchPlaceholder;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.TroubleshootDialog.SearchEmptyText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "SearchEmptyText", "String");
                xamlMember.Getter = get_844_TroubleshootDialog_SearchEmptyText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.TroubleshootDialog.CopyDiagText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "CopyDiagText", "String");
                xamlMember.Getter = get_845_TroubleshootDialog_CopyDiagText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.TroubleshootDialog.NeedHelpText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "NeedHelpText", "String");
                xamlMember.Getter = get_846_TroubleshootDialog_NeedHelpText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.TroubleshootDialog.MoreHelpTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MoreHelpTitle", "String");
                xamlMember.Getter = get_847_TroubleshootDialog_MoreHelpTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.TroubleshootDialog.MoreHelpDetail":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MoreHelpDetail", "String");
                xamlMember.Getter = get_848_TroubleshootDialog_MoreHelpDetail;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.TroubleshootDialog.FaqButtonText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FaqButtonText", "String");
                xamlMember.Getter = get_849_TroubleshootDialog_FaqButtonText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.TroubleshootDialog.ContactButtonText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ContactButtonText", "String");
                xamlMember.Getter = get_850_TroubleshootDialog_ContactButtonText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.UserKeywordDialog.UserKeywords":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "UserKeywords", "System.Collections.ObjectModel.ObservableCollection`1<SelvoNor.Views.UserKeywordDisplay>");
                xamlMember.Getter = get_851_UserKeywordDialog_UserKeywords;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.UserKeywordDisplay.Keyword":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Keyword", "String");
                xamlMember.Getter = get_852_UserKeywordDisplay_Keyword;
                xamlMember.Setter = set_852_UserKeywordDisplay_Keyword;
                break;
            case "SelvoNor.Views.UserKeywordDisplay.EventType":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "EventType", "String");
                xamlMember.Getter = get_853_UserKeywordDisplay_EventType;
                xamlMember.Setter = set_853_UserKeywordDisplay_EventType;
                break;
            case "SelvoNor.Views.UserKeywordDisplay.EventLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "EventLabel", "String");
                xamlMember.Getter = get_854_UserKeywordDisplay_EventLabel;
                xamlMember.Setter = set_854_UserKeywordDisplay_EventLabel;
                break;
            case "SelvoNor.Views.UserKeywordDisplay.Icon":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Icon", "String");
                xamlMember.Getter = get_855_UserKeywordDisplay_Icon;
                xamlMember.Setter = set_855_UserKeywordDisplay_Icon;
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Children":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Children", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
                xamlMember.Getter = get_856_TreeViewNode_Children;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Content":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Content", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_857_TreeViewNode_Content;
                xamlMember.Setter = set_857_TreeViewNode_Content;
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Depth":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Depth", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_858_TreeViewNode_Depth;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasChildren":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasChildren", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_859_TreeViewNode_HasChildren;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasUnrealizedChildren":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "HasUnrealizedChildren", "Boolean");
                xamlMember.Getter = get_860_TreeViewNode_HasUnrealizedChildren;
                xamlMember.Setter = set_860_TreeViewNode_HasUnrealizedChildren;
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.IsExpanded":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsExpanded", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_861_TreeViewNode_IsExpanded;
                xamlMember.Setter = set_861_TreeViewNode_IsExpanded;
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Parent":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Parent", "Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember.Getter = get_862_TreeViewNode_Parent;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.IsV21SingleHubActive":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsV21SingleHubActive", "Boolean");
                xamlMember.Getter = get_638_MainPage_IsV21SingleHubActive;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.V21HubVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "V21HubVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_639_MainPage_V21HubVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.V21LabMenuVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "V21LabMenuVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_640_MainPage_V21LabMenuVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.V21PictureTabVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "V21PictureTabVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_641_MainPage_V21PictureTabVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.V21HighlightTabVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "V21HighlightTabVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_642_MainPage_V21HighlightTabVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.V21CaptureSystemTabVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "V21CaptureSystemTabVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_643_MainPage_V21CaptureSystemTabVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21HubTitle":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21HubTitle", "String");
                xamlMember.Getter = get_644_MainPage_MenuV21HubTitle;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21ToggleLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21ToggleLabel", "String");
                xamlMember.Getter = get_645_MainPage_MenuV21ToggleLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21CompareLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21CompareLabel", "String");
                xamlMember.Getter = get_646_MainPage_MenuV21CompareLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21Scenario1Label":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21Scenario1Label", "String");
                xamlMember.Getter = get_647_MainPage_MenuV21Scenario1Label;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21Scenario2Label":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21Scenario2Label", "String");
                xamlMember.Getter = get_648_MainPage_MenuV21Scenario2Label;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21Scenario3Label":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21Scenario3Label", "String");
                xamlMember.Getter = get_649_MainPage_MenuV21Scenario3Label;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21Scenario4Label":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21Scenario4Label", "String");
                xamlMember.Getter = get_650_MainPage_MenuV21Scenario4Label;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21PictureTabLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21PictureTabLabel", "String");
                xamlMember.Getter = get_651_MainPage_MenuV21PictureTabLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21HighlightTabLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21HighlightTabLabel", "String");
                xamlMember.Getter = get_652_MainPage_MenuV21HighlightTabLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21VirtualCameraLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21VirtualCameraLabel", "String");
                xamlMember.Getter = get_653_MainPage_MenuV21VirtualCameraLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21InboxLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21InboxLabel", "String");
                xamlMember.Getter = get_654_MainPage_MenuV21InboxLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.MenuV21GuideLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "MenuV21GuideLabel", "String");
                xamlMember.Getter = get_655_MainPage_MenuV21GuideLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.IsRecordButtonEnabled":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "IsRecordButtonEnabled", "Boolean");
                xamlMember.Getter = get_691_MainPage_IsRecordButtonEnabled;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.LiveRecordingPillVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "LiveRecordingPillVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_692_MainPage_LiveRecordingPillVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FinalizingRecordingPillVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FinalizingRecordingPillVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_693_MainPage_FinalizingRecordingPillVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.FinalizingRecordingLabel":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "FinalizingRecordingLabel", "String");
                xamlMember.Getter = get_694_MainPage_FinalizingRecordingLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.StopSingleSourceButtonVisibility":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "StopSingleSourceButtonVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_753_MainPage_StopSingleSourceButtonVisibility;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.StopSingleSourceTooltip":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "StopSingleSourceTooltip", "String");
                xamlMember.Getter = get_754_MainPage_StopSingleSourceTooltip;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ToolbarRecordSourceTagText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ToolbarRecordSourceTagText", "String");
                xamlMember.Getter = get_863_MainPage_ToolbarRecordSourceTagText;
                xamlMember.SetIsReadOnly();
                break;
            case "SelvoNor.Views.MainPage.ToolbarScreenshotSourceTagText":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "ToolbarScreenshotSourceTagText", "String");
                xamlMember.Getter = get_864_MainPage_ToolbarScreenshotSourceTagText;
                xamlMember.SetIsReadOnly();
                break;
            case "CommunityToolkit.WinUI.Controls.WrapPanel.Orientation":
                xamlMember = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMember(this, "Orientation", "Microsoft.UI.Xaml.Controls.Orientation");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_865_WrapPanel_Orientation;
                xamlMember.Setter = set_865_WrapPanel_Orientation;
                break;
            }
            return xamlMember;
        }

        private string[] _addedTypeNameTable = null;
        private global::System.Type[] _addedTypeTable = null;

        private void InitAddedTypeTables()
        {
            global::System.Collections.Generic.List<string> typeNameList = new global::System.Collections.Generic.List<string>();
            global::System.Collections.Generic.List<global::System.Type> typeList = new global::System.Collections.Generic.List<global::System.Type>();
            
            typeNameList.Add("SelvoNor.Controls.PerformanceAdviceBanner");
            typeList.Add(typeof(global::SelvoNor.Controls.PerformanceAdviceBanner));
            
            typeNameList.Add("SelvoNor.Controls.SourceOutputBar");
            typeList.Add(typeof(global::SelvoNor.Controls.SourceOutputBar));
            
            typeNameList.Add("SelvoNor.Controls.V21HighlightGuideSidebarPanel");
            typeList.Add(typeof(global::SelvoNor.Controls.V21HighlightGuideSidebarPanel));
            
            typeNameList.Add("SelvoNor.Controls.V21PictureSidebarPanel");
            typeList.Add(typeof(global::SelvoNor.Controls.V21PictureSidebarPanel));
            
            typeNameList.Add("SelvoNor.Controls.V21SidebarTabBar");
            typeList.Add(typeof(global::SelvoNor.Controls.V21SidebarTabBar));
            
            typeNameList.Add("SelvoNor.Controls.V21ToolbarPill");
            typeList.Add(typeof(global::SelvoNor.Controls.V21ToolbarPill));
            
            typeNameList.Add("SelvoNor.Controls.AudioSyncPanel");
            typeList.Add(typeof(global::SelvoNor.Controls.AudioSyncPanel));
            
            typeNameList.Add("SelvoNor.Controls.InviteFriendsPanel");
            typeList.Add(typeof(global::SelvoNor.Controls.InviteFriendsPanel));
            
            typeNameList.Add("SelvoNor.Controls.ProColorStudioControl");
            typeList.Add(typeof(global::SelvoNor.Controls.ProColorStudioControl));
            
            typeNameList.Add("SelvoNor.Views.HighlightInboxWindow");
            typeList.Add(typeof(global::SelvoNor.Views.HighlightInboxWindow));
            
            typeNameList.Add("CommunityToolkit.WinUI.Controls.WrapPanel");
            typeList.Add(typeof(global::CommunityToolkit.WinUI.Controls.WrapPanel));
            
            _addedTypeNameTable = typeNameList.ToArray();
            _addedTypeTable = typeList.ToArray();
        }

        private int LookupAddedTypeIndexByName(string typeName)
        {
            if (_addedTypeNameTable == null)
            {
                InitAddedTypeTables();
            }
            for (int i=0; i<_addedTypeNameTable.Length; i++)
            {
                if(System.StringComparer.Ordinal.Equals(_addedTypeNameTable[i], typeName))
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupAddedTypeIndexByType(global::System.Type type)
        {
            if (_addedTypeTable == null)
            {
                InitAddedTypeTables();
            }
            for (int i=0; i<_addedTypeTable.Length; i++)
            {
                if(object.ReferenceEquals(_addedTypeTable[i], type))
                {
                    return i;
                }
            }
            return -1;
        }

        private object Activate_154_PerformanceAdviceBanner() => new global::SelvoNor.Controls.PerformanceAdviceBanner();
        private void StaticInitializer_154_PerformanceAdviceBanner() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.PerformanceAdviceBanner).TypeHandle);
        private object Activate_155_SourceOutputBar() => new global::SelvoNor.Controls.SourceOutputBar();
        private void StaticInitializer_155_SourceOutputBar() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.SourceOutputBar).TypeHandle);
        private object Activate_156_V21HighlightGuideSidebarPanel() => new global::SelvoNor.Controls.V21HighlightGuideSidebarPanel();
        private void StaticInitializer_156_V21HighlightGuideSidebarPanel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.V21HighlightGuideSidebarPanel).TypeHandle);
        private object Activate_157_V21PictureSidebarPanel() => new global::SelvoNor.Controls.V21PictureSidebarPanel();
        private void StaticInitializer_157_V21PictureSidebarPanel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.V21PictureSidebarPanel).TypeHandle);
        private object Activate_158_V21SidebarTabBar() => new global::SelvoNor.Controls.V21SidebarTabBar();
        private void StaticInitializer_158_V21SidebarTabBar() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.V21SidebarTabBar).TypeHandle);
        private object Activate_159_V21ToolbarPill() => new global::SelvoNor.Controls.V21ToolbarPill();
        private void StaticInitializer_159_V21ToolbarPill() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.V21ToolbarPill).TypeHandle);
        private object Activate_160_AudioSyncPanel() => new global::SelvoNor.Controls.AudioSyncPanel();
        private void StaticInitializer_160_AudioSyncPanel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.AudioSyncPanel).TypeHandle);
        private void StaticInitializer_161_InviteFriendsPanel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.InviteFriendsPanel).TypeHandle);
        private object Activate_162_ProColorStudioControl() => new global::SelvoNor.Controls.ProColorStudioControl();
        private void StaticInitializer_162_ProColorStudioControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Controls.ProColorStudioControl).TypeHandle);
        private void StaticInitializer_163_HighlightInboxWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SelvoNor.Views.HighlightInboxWindow).TypeHandle);
        private object Activate_164_WrapPanel() => new global::CommunityToolkit.WinUI.Controls.WrapPanel();
        private void StaticInitializer_164_WrapPanel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.WrapPanel).TypeHandle);

        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateAddedXamlType(int addedIndex)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            string typeName = _addedTypeNameTable[addedIndex];
            global::System.Type userType = _addedTypeTable[addedIndex];

            switch (addedIndex)
            {
            case 0:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_154_PerformanceAdviceBanner);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_154_PerformanceAdviceBanner);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 1:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_155_SourceOutputBar);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_155_SourceOutputBar);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 2:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_156_V21HighlightGuideSidebarPanel);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_156_V21HighlightGuideSidebarPanel);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 3:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_157_V21PictureSidebarPanel);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_157_V21PictureSidebarPanel);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 4:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_158_V21SidebarTabBar);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_158_V21SidebarTabBar);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 5:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_159_V21ToolbarPill);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_159_V21ToolbarPill);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 6:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_160_AudioSyncPanel);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_160_AudioSyncPanel);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 7:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_161_InviteFriendsPanel);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 8:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_162_ProColorStudioControl);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_162_ProColorStudioControl);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 9:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_163_HighlightInboxWindow);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 10:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Panel"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_164_WrapPanel);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_164_WrapPanel);
                    type.AddMemberName("Orientation");

                    xamlType = type;
                }
                break;
            }
            return xamlType;
        }
    }
}

#pragma warning restore 1591

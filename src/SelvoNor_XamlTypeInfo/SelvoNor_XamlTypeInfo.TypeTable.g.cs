#pragma warning disable 1591

namespace SelvoNor.SelvoNor_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void InitTypeTables()
        {
            global::System.Collections.Generic.List<string> typeNameList = new global::System.Collections.Generic.List<string>();
            global::System.Collections.Generic.List<global::System.Type> typeList = new global::System.Collections.Generic.List<global::System.Type>();
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.XamlControlsResources");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources));
            
            typeNameList.Add("Microsoft.UI.Xaml.ResourceDictionary");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.ResourceDictionary));
            
            typeNameList.Add("Object");
            typeList.Add(typeof(object));
            
            typeNameList.Add("Boolean");
            typeList.Add(typeof(bool));
            
            typeNameList.Add("Microsoft.UI.Xaml.Media.AcrylicBrush");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Media.AcrylicBrush));
            
            typeNameList.Add("Microsoft.UI.Xaml.Media.XamlCompositionBrushBase");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Media.XamlCompositionBrushBase));
            
            typeNameList.Add("Windows.UI.Color");
            typeList.Add(typeof(global::Windows.UI.Color));
            
            typeNameList.Add("System.ValueType");
            typeList.Add(typeof(global::System.ValueType));
            
            typeNameList.Add("Double");
            typeList.Add(typeof(double));
            
            typeNameList.Add("System.Nullable`1<Double>");
            typeList.Add(typeof(global::System.Nullable<double>));
            
            typeNameList.Add("TimeSpan");
            typeList.Add(typeof(global::System.TimeSpan));
            
            typeNameList.Add("Microsoft.UI.Xaml.Thickness");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Thickness));
            
            typeNameList.Add("Microsoft.UI.Xaml.CornerRadius");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.CornerRadius));
            
            typeNameList.Add("SelvoNor.BoolToVisibilityConverter");
            typeList.Add(typeof(global::SelvoNor.BoolToVisibilityConverter));
            
            typeNameList.Add("SelvoNor.StatusToColorConverter");
            typeList.Add(typeof(global::SelvoNor.StatusToColorConverter));
            
            typeNameList.Add("SelvoNor.Controls.CompositionGuides");
            typeList.Add(typeof(global::SelvoNor.Controls.CompositionGuides));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.UserControl");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.UserControl));
            
            typeNameList.Add("Int32");
            typeList.Add(typeof(int));
            
            typeNameList.Add("Microsoft.UI.Xaml.Media.Stretch");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Media.Stretch));
            
            typeNameList.Add("Microsoft.UI.Xaml.Visibility");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Visibility));
            
            typeNameList.Add("SelvoNor.Controls.CountdownOverlay");
            typeList.Add(typeof(global::SelvoNor.Controls.CountdownOverlay));
            
            typeNameList.Add("SelvoNor.Controls.HudOverlay");
            typeList.Add(typeof(global::SelvoNor.Controls.HudOverlay));
            
            typeNameList.Add("Microsoft.UI.Xaml.Media.Geometry");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Media.Geometry));
            
            typeNameList.Add("String");
            typeList.Add(typeof(string));
            
            typeNameList.Add("SelvoNor.ViewModels.MainViewModel");
            typeList.Add(typeof(global::SelvoNor.ViewModels.MainViewModel));
            
            typeNameList.Add("CommunityToolkit.Mvvm.ComponentModel.ObservableObject");
            typeList.Add(typeof(global::CommunityToolkit.Mvvm.ComponentModel.ObservableObject));
            
            typeNameList.Add("Microsoft.UI.Xaml.Media.SolidColorBrush");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Media.SolidColorBrush));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.Expander");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.Expander));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ContentControl");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ContentControl));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ExpandDirection");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ExpandDirection));
            
            typeNameList.Add("System.Enum");
            typeList.Add(typeof(global::System.Enum));
            
            typeNameList.Add("Microsoft.UI.Xaml.DataTemplate");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.DataTemplate));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.DataTemplateSelector");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.DataTemplateSelector));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings));
            
            typeNameList.Add("Microsoft.UI.Xaml.DependencyObject");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.DependencyObject));
            
            typeNameList.Add("SelvoNor.Controls.PririliaLinkConnectionGuide");
            typeList.Add(typeof(global::SelvoNor.Controls.PririliaLinkConnectionGuide));
            
            typeNameList.Add("SelvoNor.Controls.PririliaLinkUsbDevicesPanel");
            typeList.Add(typeof(global::SelvoNor.Controls.PririliaLinkUsbDevicesPanel));
            
            typeNameList.Add("SelvoNor.Controls.PreviewPanel");
            typeList.Add(typeof(global::SelvoNor.Controls.PreviewPanel));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ItemsRepeater");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ItemsRepeater));
            
            typeNameList.Add("Microsoft.UI.Xaml.FrameworkElement");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.FrameworkElement));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.Layout");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.Layout));
            
            typeNameList.Add("Microsoft.UI.Xaml.Media.Brush");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Media.Brush));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ItemsSourceView");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ItemsSourceView));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.StackLayout");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.StackLayout));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.VirtualizingLayout");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayout));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.Orientation");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.Orientation));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ProgressBar");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.Primitives.RangeBase");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings));
            
            typeNameList.Add("SelvoNor.Controls.VideoEnhancementControls");
            typeList.Add(typeof(global::SelvoNor.Controls.VideoEnhancementControls));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.RadioButtons");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.RadioButtons));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.Control");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.Control));
            
            typeNameList.Add("System.Collections.Generic.IList`1<Object>");
            typeList.Add(typeof(global::System.Collections.Generic.IList<object>));
            
            typeNameList.Add("SelvoNor.Controls.SidebarPanel");
            typeList.Add(typeof(global::SelvoNor.Controls.SidebarPanel));
            
            typeNameList.Add("System.Collections.Generic.List`1<String>");
            typeList.Add(typeof(global::System.Collections.Generic.List<string>));
            
            typeNameList.Add("System.Collections.Generic.IReadOnlyList`1<SelvoNor.Controls.LutCardItem>");
            typeList.Add(typeof(global::System.Collections.Generic.IReadOnlyList<global::SelvoNor.Controls.LutCardItem>));
            
            typeNameList.Add("SelvoNor.Controls.SleepOverlay");
            typeList.Add(typeof(global::SelvoNor.Controls.SleepOverlay));
            
            typeNameList.Add("SelvoNor.Controls.SourceSwitchSuggestionBanner");
            typeList.Add(typeof(global::SelvoNor.Controls.SourceSwitchSuggestionBanner));
            
            typeNameList.Add("SelvoNor.Controls.ToastNotification");
            typeList.Add(typeof(global::SelvoNor.Controls.ToastNotification));
            
            typeNameList.Add("Byte");
            typeList.Add(typeof(byte));
            
            typeNameList.Add("SelvoNor.Views.MainPage");
            typeList.Add(typeof(global::SelvoNor.Views.MainPage));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.Page");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.Page));
            
            typeNameList.Add("Microsoft.UI.Xaml.Media.Imaging.BitmapImage");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.MenuBar");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.MenuBar));
            
            typeNameList.Add("System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuBarItem>");
            typeList.Add(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuBarItem>));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.MenuBarItem");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.MenuBarItem));
            
            typeNameList.Add("System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>");
            typeList.Add(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase));
            
            typeNameList.Add("Microsoft.UI.Xaml.Media.MicaBackdrop");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Media.MicaBackdrop));
            
            typeNameList.Add("Microsoft.UI.Xaml.Media.SystemBackdrop");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Media.SystemBackdrop));
            
            typeNameList.Add("Microsoft.UI.Composition.SystemBackdrops.MicaKind");
            typeList.Add(typeof(global::Microsoft.UI.Composition.SystemBackdrops.MicaKind));
            
            typeNameList.Add("SelvoNor.MainWindow");
            typeList.Add(typeof(global::SelvoNor.MainWindow));
            
            typeNameList.Add("Microsoft.UI.Xaml.Window");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Window));
            
            typeNameList.Add("SelvoNor.Views.AboutDialog");
            typeList.Add(typeof(global::SelvoNor.Views.AboutDialog));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ContentDialog");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ContentDialog));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ProgressRing");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.WebView2");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.WebView2));
            
            typeNameList.Add("Microsoft.Web.WebView2.Core.CoreWebView2");
            typeList.Add(typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2));
            
            typeNameList.Add("System.Uri");
            typeList.Add(typeof(global::System.Uri));
            
            typeNameList.Add("SelvoNor.Views.AccountCenterDialog");
            typeList.Add(typeof(global::SelvoNor.Views.AccountCenterDialog));
            
            typeNameList.Add("SelvoNor.Views.ProAuthenticationRequest");
            typeList.Add(typeof(global::SelvoNor.Views.ProAuthenticationRequest));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.InfoBar");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.InfoBar));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.InfoBarSeverity");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.Primitives.ButtonBase");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase));
            
            typeNameList.Add("System.Windows.Input.ICommand");
            typeList.Add(typeof(global::System.Windows.Input.ICommand));
            
            typeNameList.Add("Microsoft.UI.Xaml.Style");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Style));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.IconSource");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.IconSource));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.SelectorBar");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.SelectorBar));
            
            typeNameList.Add("System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.SelectorBarItem>");
            typeList.Add(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.SelectorBarItem");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.SelectorBarItem));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ItemContainer");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ItemContainer));
            
            typeNameList.Add("Microsoft.UI.Xaml.UIElement");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.UIElement));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.IconElement");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.IconElement));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.TabView");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.TabView));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.TabViewWidthMode");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.TabViewWidthMode));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode));
            
            typeNameList.Add("SelvoNor.Views.PririliaLinkConnectionStatistics");
            typeList.Add(typeof(global::SelvoNor.Views.PririliaLinkConnectionStatistics));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.TabViewItem");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.TabViewItem));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.ListViewItem");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.ListViewItem));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.NumberBox");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.NumberBox));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode));
            
            typeNameList.Add("Windows.Globalization.NumberFormatting.INumberFormatter2");
            typeList.Add(typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase));
            
            typeNameList.Add("Microsoft.UI.Xaml.TextReadingOrder");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.TextReadingOrder));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.NumberBoxValidationMode");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode));
            
            typeNameList.Add("SelvoNor.Views.AndroidPhoneSourceDialog");
            typeList.Add(typeof(global::SelvoNor.Views.AndroidPhoneSourceDialog));
            
            typeNameList.Add("SelvoNor.Views.ClaimDialog");
            typeList.Add(typeof(global::SelvoNor.Views.ClaimDialog));
            
            typeNameList.Add("SelvoNor.Views.DiagnoseConsentDialog");
            typeList.Add(typeof(global::SelvoNor.Views.DiagnoseConsentDialog));
            
            typeNameList.Add("SelvoNor.Views.ForceUpdateDialog");
            typeList.Add(typeof(global::SelvoNor.Views.ForceUpdateDialog));
            
            typeNameList.Add("SelvoNor.Views.MyTicketsPanel");
            typeList.Add(typeof(global::SelvoNor.Views.MyTicketsPanel));
            
            typeNameList.Add("System.Collections.ObjectModel.ObservableCollection`1<SelvoNor.Views.TicketRowVm>");
            typeList.Add(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Views.TicketRowVm>));
            
            typeNameList.Add("System.Collections.ObjectModel.Collection`1<SelvoNor.Views.TicketRowVm>");
            typeList.Add(typeof(global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.TicketRowVm>));
            
            typeNameList.Add("SelvoNor.Views.TicketRowVm");
            typeList.Add(typeof(global::SelvoNor.Views.TicketRowVm));
            
            typeNameList.Add("SelvoNor.Views.GetHelpDialog");
            typeList.Add(typeof(global::SelvoNor.Views.GetHelpDialog));
            
            typeNameList.Add("SelvoNor.Views.GifMakerDialog");
            typeList.Add(typeof(global::SelvoNor.Views.GifMakerDialog));
            
            typeNameList.Add("System.Collections.Generic.List`1<System.IO.FileInfo>");
            typeList.Add(typeof(global::System.Collections.Generic.List<global::System.IO.FileInfo>));
            
            typeNameList.Add("System.IO.FileInfo");
            typeList.Add(typeof(global::System.IO.FileInfo));
            
            typeNameList.Add("System.IO.FileSystemInfo");
            typeList.Add(typeof(global::System.IO.FileSystemInfo));
            
            typeNameList.Add("System.MarshalByRefObject");
            typeList.Add(typeof(global::System.MarshalByRefObject));
            
            typeNameList.Add("System.IO.DirectoryInfo");
            typeList.Add(typeof(global::System.IO.DirectoryInfo));
            
            typeNameList.Add("Int64");
            typeList.Add(typeof(long));
            
            typeNameList.Add("System.IO.FileAttributes");
            typeList.Add(typeof(global::System.IO.FileAttributes));
            
            typeNameList.Add("System.DateTime");
            typeList.Add(typeof(global::System.DateTime));
            
            typeNameList.Add("System.IO.UnixFileMode");
            typeList.Add(typeof(global::System.IO.UnixFileMode));
            
            typeNameList.Add("SelvoNor.Views.HighlightDetailDialog");
            typeList.Add(typeof(global::SelvoNor.Views.HighlightDetailDialog));
            
            typeNameList.Add("System.Collections.ObjectModel.ObservableCollection`1<SelvoNor.Views.HighlightEventDisplay>");
            typeList.Add(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Views.HighlightEventDisplay>));
            
            typeNameList.Add("System.Collections.ObjectModel.Collection`1<SelvoNor.Views.HighlightEventDisplay>");
            typeList.Add(typeof(global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.HighlightEventDisplay>));
            
            typeNameList.Add("SelvoNor.Views.HighlightEventDisplay");
            typeList.Add(typeof(global::SelvoNor.Views.HighlightEventDisplay));
            
            typeNameList.Add("Microsoft.UI.Xaml.Media.ImageSource");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Media.ImageSource));
            
            typeNameList.Add("SelvoNor.Views.HubFirmwareWindow");
            typeList.Add(typeof(global::SelvoNor.Views.HubFirmwareWindow));
            
            typeNameList.Add("SelvoNor.Controls.MonitorAnalysisOverlay");
            typeList.Add(typeof(global::SelvoNor.Controls.MonitorAnalysisOverlay));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.Canvas");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.Canvas));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.Panel");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.Panel));
            
            typeNameList.Add("SelvoNor.Views.OnboardingDialog");
            typeList.Add(typeof(global::SelvoNor.Views.OnboardingDialog));
            
            typeNameList.Add("System.Nullable`1<SelvoNor.CoreLogic.V2GuideFeature>");
            typeList.Add(typeof(global::System.Nullable<global::SelvoNor.CoreLogic.V2GuideFeature>));
            
            typeNameList.Add("SelvoNor.CoreLogic.V2GuideFeature");
            typeList.Add(typeof(global::SelvoNor.CoreLogic.V2GuideFeature));
            
            typeNameList.Add("SelvoNor.CoreLogic.FirstRunAudience");
            typeList.Add(typeof(global::SelvoNor.CoreLogic.FirstRunAudience));
            
            typeNameList.Add("SelvoNor.Views.PhoneAIControlDialog");
            typeList.Add(typeof(global::SelvoNor.Views.PhoneAIControlDialog));
            
            typeNameList.Add("SelvoNor.Views.ShortcutsHelpDialog");
            typeList.Add(typeof(global::SelvoNor.Views.ShortcutsHelpDialog));
            
            typeNameList.Add("System.Collections.Generic.IReadOnlyList`1<SelvoNor.Views.ShortcutHelpRow>");
            typeList.Add(typeof(global::System.Collections.Generic.IReadOnlyList<global::SelvoNor.Views.ShortcutHelpRow>));
            
            typeNameList.Add("SelvoNor.Views.TicketThreadDialog");
            typeList.Add(typeof(global::SelvoNor.Views.TicketThreadDialog));
            
            typeNameList.Add("SelvoNor.Views.TroubleshootDialog");
            typeList.Add(typeof(global::SelvoNor.Views.TroubleshootDialog));
            
            typeNameList.Add("SelvoNor.Views.UpdateProgressDialog");
            typeList.Add(typeof(global::SelvoNor.Views.UpdateProgressDialog));
            
            typeNameList.Add("SelvoNor.Views.UserKeywordDialog");
            typeList.Add(typeof(global::SelvoNor.Views.UserKeywordDialog));
            
            typeNameList.Add("System.Collections.ObjectModel.ObservableCollection`1<SelvoNor.Views.UserKeywordDisplay>");
            typeList.Add(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Views.UserKeywordDisplay>));
            
            typeNameList.Add("System.Collections.ObjectModel.Collection`1<SelvoNor.Views.UserKeywordDisplay>");
            typeList.Add(typeof(global::System.Collections.ObjectModel.Collection<global::SelvoNor.Views.UserKeywordDisplay>));
            
            typeNameList.Add("SelvoNor.Views.UserKeywordDisplay");
            typeList.Add(typeof(global::SelvoNor.Views.UserKeywordDisplay));
            
            typeNameList.Add("Microsoft.UI.Xaml.Controls.TreeViewNode");
            typeList.Add(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode));
            
            typeNameList.Add("System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
            typeList.Add(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>));
            
            _typeNameTable = typeNameList.ToArray();
            _typeTable = typeList.ToArray();
        }
        
        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if(System.StringComparer.Ordinal.Equals(_typeNameTable[i], typeName))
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
            for (int i=0; i<_typeTable.Length; i++)
            {
                if(object.ReferenceEquals(_typeTable[i], type))
                {
                    return i;
                }
            }
            return -1;
        }
        
        // Activate methods
        private object Activate_0_XamlControlsResources() => new global::Microsoft.UI.Xaml.Controls.XamlControlsResources();
        private object Activate_4_AcrylicBrush() => new global::Microsoft.UI.Xaml.Media.AcrylicBrush();
        private object Activate_13_BoolToVisibilityConverter() => new global::SelvoNor.BoolToVisibilityConverter();
        private object Activate_14_StatusToColorConverter() => new global::SelvoNor.StatusToColorConverter();
        private object Activate_15_CompositionGuides() => new global::SelvoNor.Controls.CompositionGuides();
        private object Activate_20_CountdownOverlay() => new global::SelvoNor.Controls.CountdownOverlay();
        private object Activate_21_HudOverlay() => new global::SelvoNor.Controls.HudOverlay();
        private object Activate_24_MainViewModel() => new global::SelvoNor.ViewModels.MainViewModel();
        private object Activate_27_Expander() => new global::Microsoft.UI.Xaml.Controls.Expander();
        private object Activate_35_PririliaLinkConnectionGuide() => new global::SelvoNor.Controls.PririliaLinkConnectionGuide();
        private object Activate_36_PririliaLinkUsbDevicesPanel() => new global::SelvoNor.Controls.PririliaLinkUsbDevicesPanel();
        private object Activate_37_PreviewPanel() => new global::SelvoNor.Controls.PreviewPanel();
        private object Activate_38_ItemsRepeater() => new global::Microsoft.UI.Xaml.Controls.ItemsRepeater();
        private object Activate_42_ItemCollectionTransitionProvider() => new global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider();
        private object Activate_44_StackLayout() => new global::Microsoft.UI.Xaml.Controls.StackLayout();
        private object Activate_45_VirtualizingLayout() => new global::Microsoft.UI.Xaml.Controls.VirtualizingLayout();
    }
}

#pragma warning restore 1591

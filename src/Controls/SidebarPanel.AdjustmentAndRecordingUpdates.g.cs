#pragma warning disable 1591

namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : global::Microsoft.UI.Xaml.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
    private partial class SidebarPanel_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, ISidebarPanel_Bindings
    {
        private void Update_UserDataImportEnabled(global::System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj174, obj);
            }
        }
        private void Update_UserDataReviewLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj175, obj, null);
            }
        }
        private void Update_UserDataConflictVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj175, obj);
            }
        }
        private void Update_ResetLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj176, obj, null);
            }
        }
        private void Update_ProAdjustmentLockedHint(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj178, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj180, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj184, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj188, obj, null);
            }
        }
        private void Update_SaturationValue(global::System.Double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj179, obj);
            }
        }
        private void Update_BcsSliderOpacity(global::System.Double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Opacity(this.obj179, obj);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Opacity(this.obj183, obj);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Opacity(this.obj187, obj);
            }
        }
        private void Update_SaturationLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj181, obj, null);
            }
        }
        private void Update_SaturationDisplayText(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj182, obj, null);
            }
        }
        private void Update_ContrastValue(global::System.Double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj183, obj);
            }
        }
        private void Update_ContrastLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj185, obj, null);
            }
        }
        private void Update_ContrastDisplayText(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj186, obj, null);
            }
        }
        private void Update_BrightnessValue(global::System.Double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj187, obj);
            }
        }
        private void Update_BrightnessLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj189, obj, null);
            }
        }
        private void Update_BrightnessDisplayText(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj190, obj, null);
            }
        }
        private void Update_FilterChipLabel0(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj191, obj, null);
            }
        }
        private void Update_FilterChipBackground0(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj191, obj, null);
            }
        }
        private void Update_FilterChipForeground0(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj191, obj, null);
            }
        }
        private void Update_FilterChipLabel1(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj192, obj, null);
            }
        }
        private void Update_FilterChipBackground1(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj192, obj, null);
            }
        }
        private void Update_FilterChipForeground1(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj192, obj, null);
            }
        }
        private void Update_FilterChipLabel2(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj193, obj, null);
            }
        }
        private void Update_FilterChipBackground2(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj193, obj, null);
            }
        }
        private void Update_FilterChipForeground2(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj193, obj, null);
            }
        }
        private void Update_FilterChipLabel3(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj194, obj, null);
            }
        }
        private void Update_FilterChipBackground3(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj194, obj, null);
            }
        }
        private void Update_FilterChipForeground3(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj194, obj, null);
            }
        }
        private void Update_FilterChipLabel4(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj195, obj, null);
            }
        }
        private void Update_FilterChipBackground4(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj195, obj, null);
            }
        }
        private void Update_FilterChipForeground4(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj195, obj, null);
            }
        }
        private void Update_FilterChipLabel5(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj196, obj, null);
            }
        }
        private void Update_FilterChipBackground5(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj196, obj, null);
            }
        }
        private void Update_FilterChipForeground5(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj196, obj, null);
            }
        }
        private void Update_ViewModel_FilterAccessBadge(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj197, obj, null);
            }
        }
        private void Update_BasicCorrectionTitle(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj198, obj, null);
            }
        }
        private void Update_BasicCorrectionSubtitle(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj199, obj, null);
            }
        }
        private void Update_FourKControlsHint(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj200, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj203, obj, null);
            }
        }
        private void Update_FourK30ButtonEnabled(global::System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj201, obj);
            }
        }
        private void Update_FourK30TooltipText(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj201, obj, null);
            }
        }
        private void Update_FourK60ButtonEnabled(global::System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj202, obj);
            }
        }
        private void Update_FourK60TooltipText(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj202, obj, null);
            }
        }
        private void Update_FourK1080ButtonEnabled(global::System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj203, obj);
            }
        }
        private void Update_FourKCapabilityDisplayText(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj204, obj, null);
            }
        }
        private void Update_BeautyScope(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj205, obj, null);
            }
        }
        private void Update_ViewModel_BeautyStatusText(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj207, obj, null);
            }
        }
        private void Update_BeautyTitle(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(this.obj208, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj210, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj223, obj, null);
            }
        }
        private void Update_ViewModel_IsBeautyEnabled(global::System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj208, obj);
            }
        }
        private void Update_BeautyStrengthLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj209, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj209, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj211, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj212, obj, null);
            }
        }
        private void Update_ViewModel_BeautyPresetOptions(global::System.Collections.Generic.IReadOnlyList<global::SelvoNor.ViewModels.MainViewModel.BeautyPresetOption> obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj210, obj, null);
            }
        }
        private void Update_ViewModel_SelectedBeautyPresetId(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedValue(this.obj210, obj, null);
            }
        }
        private void Update_ViewModel_BeautyStrength(global::System.Double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj212, obj);
            }
        }
        private void Update_BeautyLiftLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj213, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj214, obj, null);
            }
        }
        private void Update_ViewModel_BeautyLift(global::System.Double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj214, obj);
            }
        }
        private void Update_BeautyWarmthLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj215, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj216, obj, null);
            }
        }
        private void Update_ViewModel_BeautyWarmth(global::System.Double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj216, obj);
            }
        }
        private void Update_BeautyContrastLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj217, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj218, obj, null);
            }
        }
        private void Update_ViewModel_BeautyContrast(global::System.Double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj218, obj);
            }
        }
        private void Update_BeautyRosinessLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj219, obj, null);
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj220, obj, null);
            }
        }
        private void Update_ViewModel_BeautyRosiness(global::System.Double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj220, obj);
            }
        }
        private void Update_BeautyTierBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj221, obj);
            }
        }
        private void Update_ViewModel_BeautyAccessBadge(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj222, obj, null);
            }
        }
        private void Update_DirectorPictureToolsScope(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj225, obj, null);
            }
        }
        private void Update_DirectorPictureToolsAction(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj226, obj, null);
            }
        }
        private void Update_RecordingModeHeader(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj227, obj, null);
            }
        }
        private void Update_RecordingModeIndex(global::System.Int32 obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_RadioButtons_SelectedIndex(this.obj229, obj);
            }
        }
        private void Update_RecordingModeDesc(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj230, obj, null);
            }
        }
        private void Update_IsSilentReplayMode(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj231, obj);
            }
        }
        private void Update_EncoderHeader(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj232, obj, null);
            }
        }
        private void Update_RecordingResolutionHeader(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj233, obj, null);
            }
        }
        private void Update_ViewModel_RecordingResolutionIndex(global::System.Int32 obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj233, obj);
            }
        }
        private void Update_RecordingResolutionDesc(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj234, obj, null);
            }
        }
        private void Update_BitrateHeader(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj235, obj, null);
            }
        }
        private void Update_FilenamePrefixHeader(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Header(this.obj236, obj, null);
            }
        }
        private void Update_ViewModel_Settings(global::SelvoNor.Models.RecordingSettings obj, int phase)
        {
            if (null != obj && (phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                this.Update_ViewModel_Settings_FilePrefix(obj.FilePrefix, phase);
            }
        }
        private void Update_ViewModel_Settings_FilePrefix(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj236, obj, null);
            }
        }
        private void Update_FilenameFormatDesc(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj237, obj, null);
            }
        }
        private void Update_EstimatedBitrateLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj238, obj, null);
            }
        }
        private void Update_ViewModel_BitrateDisplay(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj239, obj, null);
            }
        }
        private void Update_QualityLow(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj240, obj, null);
            }
        }
        private void Update_QualityMid(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj241, obj, null);
            }
        }
        private void Update_QualityHigh(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj242, obj, null);
            }
        }
        private void Update_RecordingResolutionNative(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj243, obj, null);
            }
        }
        private void Update_RecordingResolution1080P(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj244, obj, null);
            }
        }
        private void Update_RecordingResolution720P(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj245, obj, null);
            }
        }
        private void Update_ReplayBufferDesc(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj247, obj, null);
            }
        }
        private void Update_SaveReplayLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj248, obj, null);
            }
        }
        private void Update_ViewModel_SaveReplayCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj248, obj, null);
            }
        }
        private void Update_EnableReplayBuffer(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(this.obj252, obj, null);
            }
        }
        private void Update_ViewModel_IsInstantReplayEnabled(global::System.Boolean obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj252, obj);
            }
        }
        private void Update_ReplayTierBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj253, obj);
            }
        }
        private void Update_ViewModel_ReplayAccessBadge(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj254, obj, null);
            }
        }
        private void Update_FullRecordingLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj255, obj, null);
            }
        }
        private void Update_SilentReplayLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj256, obj, null);
            }
        }
        private void Update_CaptureSettingsHeader(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj257, obj, null);
            }
        }
        private void Update_ResolutionHeader(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj258, obj, null);
            }
        }
        private void Update_ViewModel_AvailableFormats(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Models.MediaFormat> obj, int phase)
        {
            this.bindingsTracking.UpdateChildListeners_ViewModel_AvailableFormats(obj);
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj258, obj, null);
            }
        }
        private void Update_ViewModel_SelectedFormat(global::SelvoNor.Models.MediaFormat obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(this.obj258, obj, null);
            }
        }
        private void Update_FramerateHeader(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31)))!=0)
            {
                global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj259, obj, null);
            }
        }
    }
    }
}

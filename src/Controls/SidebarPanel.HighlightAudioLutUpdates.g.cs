#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
#nullable enable

namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : global::Microsoft.UI.Xaml.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class SidebarPanel_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ISidebarPanel_Bindings
        {
            private void Update_HourlyLimitChipForeground50(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(obj97, obj, null);
                }
            }
            private void Update_ExtendOffText(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj98, obj, null);
                }
            }
            private void Update_ExtendChipBackground0(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(obj98, obj, null);
                }
            }
            private void Update_ExtendChipForeground0(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(obj98, obj, null);
                }
            }
            private void Update_ExtendChipBackground3(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(obj99, obj, null);
                }
            }
            private void Update_ExtendChipForeground3(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(obj99, obj, null);
                }
            }
            private void Update_ExtendChipBackground5(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(obj100, obj, null);
                }
            }
            private void Update_ExtendChipForeground5(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(obj100, obj, null);
                }
            }
            private void Update_ExtendChipBackground8(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(obj101, obj, null);
                }
            }
            private void Update_ExtendChipForeground8(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(obj101, obj, null);
                }
            }
            private void Update_ExtendChipBackground10(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(obj102, obj, null);
                }
            }
            private void Update_ExtendChipForeground10(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(obj102, obj, null);
                }
            }
            private void Update_CooldownChipBackground30(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(obj103, obj, null);
                }
            }
            private void Update_CooldownChipForeground30(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(obj103, obj, null);
                }
            }
            private void Update_CooldownChipBackground60(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(obj104, obj, null);
                }
            }
            private void Update_CooldownChipForeground60(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(obj104, obj, null);
                }
            }
            private void Update_CooldownChipBackground120(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(obj105, obj, null);
                }
            }
            private void Update_CooldownChipForeground120(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(obj105, obj, null);
                }
            }
            private void Update_CooldownChipBackground300(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(obj106, obj, null);
                }
            }
            private void Update_CooldownChipForeground300(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(obj106, obj, null);
                }
            }
            private void Update_VisualSensitivityValue(global::System.Double obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj107, obj);
                }
            }
            private void Update_VisualSensLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj108, obj, null);
                }
            }
            private void Update_VisualSensitivityLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj109, obj, null);
                }
            }
            private void Update_AudioSensitivityValue(global::System.Double obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj110, obj);
                }
            }
            private void Update_AudioSensLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj111, obj, null);
                }
            }
            private void Update_AudioSensitivityLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj112, obj, null);
                }
            }
            private void Update_AutoSaveLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(obj113, obj, null);
                }
            }
            private void Update_ViewModel_HlAutoSave(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj113, obj);
                }
            }
            private void Update_OcrDetectionLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(obj114, obj, null);
                }
            }
            private void Update_ViewModel_HlOcrEnabled(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj114, obj);
                }
            }
            private void Update_AudioSpikeLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(obj115, obj, null);
                }
            }
            private void Update_ViewModel_HlAudioEnabled(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj115, obj);
                }
            }
            private void Update_VisualChangeLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(obj116, obj, null);
                }
            }
            private void Update_ViewModel_HlVisualEnabled(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj116, obj);
                }
            }
            private void Update_EnableHighlightLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(obj117, obj, null);
                }
            }
            private void Update_ViewModel_IsHighlightDetectionEnabled(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj117, obj);
                }
            }
            private void Update_HighlightTierBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj118, obj);
                }
            }
            private void Update_ViewModel_HighlightAccessBadge(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj119, obj, null);
                }
            }
            private void Update_AudioSectionHeader(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj120, obj, null);
                }
            }
            private void Update_InputStatusScope(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj121, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj264, obj, null);
                }
            }
            private void Update_AudioDeviceHeader(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(obj122, obj, null);
                }
            }
            private void Update_ViewModel_AudioDevices(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Models.CaptureDevice> obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj122, obj, null);
                }
            }
            private void Update_ViewModel_SelectedAudioDevice(global::SelvoNor.Models.CaptureDevice obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(obj122, obj, null);
                }
            }
            private void Update_AudioLevelPercent(global::System.Double obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj123, obj);
                }
            }
            private void Update_MuteToggleLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(obj124, obj, null);
                }
            }
            private void Update_ViewModel_IsAudioMuted(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj124, obj);
                }
            }
            private void Update_AdjustmentHeader(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj125, obj, null);
                }
            }
            private void Update_FourKCapabilityHintVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj126, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj127, obj);
                }
            }
            private void Update_AdjustmentTierBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj128, obj);
                }
            }
            private void Update_FourKDiscoveryDotVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj129, obj);
                }
            }
            private void Update_FourKDiscoveryDotTooltip(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj129, obj, null);
                }
            }
            private void Update_ViewModel_AdjustmentAccessBadge(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj130, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj177, obj, null);
                }
            }
            private void Update_AdjustmentUnlockedIconVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj131, obj);
                }
            }
            private void Update_AdjustmentLockedIconVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj132, obj);
                }
            }
            private void Update_PictureAdjustmentsIconGeometry(global::Microsoft.UI.Xaml.Media.Geometry obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PathIcon_Data(obj133, obj, null);
                }
            }
            private void Update_CapturePictureScope(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj134, obj, null);
                }
            }
            private void Update_CanEditCapturePicture(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj135, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj206, obj);
                }
            }
            private void Update_MirrorLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(obj136, obj, null);
                }
            }
            private void Update_IsMirrorEnabled(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj136, obj);
                }
            }
            private void Update_FourKControlsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj137, obj);
                }
            }
            private void Update_FilterTierBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj138, obj);
                }
            }
            private void Update_AdjustmentProBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj139, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj180, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj184, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj188, obj);
                }
            }
            private void Update_ViewModel_IsImageAdjustmentUnlocked(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj140, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj179, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj183, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj187, obj);
                }
            }
            private void Update_IsSingleViewMode(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj141, obj);
                }
            }
            private void Update_SingleViewToolScope(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj141, obj, null);
                }
            }
            private void Update_LutSectionLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj141, obj, null);
                }
            }
            private void Update_UserDataVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj142, obj);
                }
            }
            private void Update_LutDisplayName(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj143, obj, null);
                }
            }
            private void Update_LutNeutralLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj144, obj, null);
                }
            }
            private void Update_LutStrengthLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj145, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj145, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj153, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj154, obj, null);
                }
            }
            private void Update_LutStatus(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj146, obj, null);
                }
            }
            private void Update_LutWorkflowTip(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj147, obj, null);
                }
            }
            private void Update_StudioPresetLibraryLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj148, obj, null);
                }
            }
            private void Update_LutCancelLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj150, obj, null);
                }
            }
            private void Update_CanCancelLutDraft(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj150, obj);
                }
            }
            private void Update_LutApplyLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj151, obj, null);
                }
            }
            private void Update_CanApplyLutDraft(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj151, obj);
                }
            }
            private void Update_LutStrengthText(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj152, obj, null);
                }
            }
            private void Update_LutStrengthValue(global::System.Double obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj154, obj);
                }
            }
            private void Update_LutStrengthSoftLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj156, obj, null);
                }
            }
            private void Update_LutStrengthBoldLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj158, obj, null);
                }
            }
            private void Update_LutRecommendedCards(global::System.Collections.Generic.IReadOnlyList<global::SelvoNor.Controls.LutCardItem> obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj159, obj, null);
                }
            }
            private void Update_LutFavoritesLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj162, obj, null);
                }
            }
            private void Update_LutBuiltinSectionLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj163, obj, null);
                }
            }
            private void Update_LutInfoTitle(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj164, obj, null);
                }
            }
            private void Update_LutInfoBody(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj165, obj, null);
                }
            }
            private void Update_LutInfoTip(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj166, obj, null);
                }
            }
            private void Update_LutInfoLimit(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj167, obj, null);
                }
            }
            private void Update_LutCompareLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(obj168, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj168, obj, null);
                }
            }
            private void Update_IsLutEnabled(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj168, obj);
                }
            }
            private void Update_LutStudioTitle(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj169, obj, null);
                }
            }
            private void Update_LutStudioSubtitle(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj170, obj, null);
                }
            }
            private void Update_LutOutputScope(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj171, obj, null);
                }
            }
            private void Update_UserDataStatus(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj172, obj, null);
                }
            }
            private void Update_UserDataRetryLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj173, obj, null);
                }
            }
            private void Update_UserDataRetryEnabled(global::System.Boolean obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj173, obj);
                }
            }
            private void Update_UserDataImportLabel(global::System.String obj, int phase)
            {

                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj174, obj, null);
                }
            }
        }
    }
}

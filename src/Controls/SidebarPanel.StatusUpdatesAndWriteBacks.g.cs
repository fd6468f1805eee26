// Generated part of SidebarPanel: the Update_ steps that the first commit's pieces call but
// none holds, each setting the elements that SidebarPanel.xaml binds to its path; the two-way write-backs
// that the pieces' listeners call, each writing to the path whose Update_ step sets that slot.
#pragma warning disable 1591
namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel
    {
        private partial class SidebarPanel_obj1_Bindings
        {
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj301;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj302;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj303;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj304;
            private global::Microsoft.UI.Xaml.Documents.Run obj305;
            private global::Microsoft.UI.Xaml.Documents.Run obj306;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj307;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj308;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj309;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj310;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj311;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj312;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj313;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj314;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj315;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj316;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj317;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj318;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj319;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj320;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj321;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj322;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj323;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj324;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj325;
            private global::Microsoft.UI.Xaml.Documents.Run obj326;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj327;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj328;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj329;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj330;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj331;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj332;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj333;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj334;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj335;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj336;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj337;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj338;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj339;
            private global::Microsoft.UI.Xaml.Documents.Run obj340;
            private global::Microsoft.UI.Xaml.Documents.Run obj341;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj342;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj343;
            private global::Microsoft.UI.Xaml.Documents.Run obj344;
            private global::Microsoft.UI.Xaml.Documents.Run obj345;
            private global::Microsoft.UI.Xaml.Documents.Run obj346;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj347;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj348;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj349;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj350;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj351;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj352;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj353;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj354;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj355;

            private void Update_ActualResolutionColor(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj301, obj, null);
                }
            }
            private void Update_ActualResolutionText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj302, obj, null);
                }
            }
            private void Update_AudioDeviceLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj303, obj, null);
                }
            }
            private void Update_AudioStatusText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj304, obj, null);
                }
            }
            private void Update_ChipSidebarLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj305, obj, null);
                }
            }
            private void Update_CpuSidebarLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj306, obj, null);
                }
            }
            private void Update_CurrentSourceDeviceText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj307, obj, null);
                }
            }
            private void Update_DeviceLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj308, obj, null);
                }
            }
            private void Update_FourKVerificationText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj309, obj, null);
                }
            }
            private void Update_FourKVerificationVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj310, obj);
                }
            }
            private void Update_FpsColor(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj311, obj, null);
                }
            }
            private void Update_FpsText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj312, obj, null);
                }
            }
            private void Update_FramerateLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj313, obj, null);
                }
            }
            private void Update_HasHighlightStatus(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj314, obj);
                }
            }
            private void Update_HasReplayStatus(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj315, obj);
                }
            }
            private void Update_HealthGradeColor(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj316, obj, null);
                }
            }
            private void Update_HealthGradeText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj317, obj, null);
                }
            }
            private void Update_HealthLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj318, obj, null);
                }
            }
            private void Update_HighlightStatusColor(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj319, obj, null);
                }
            }
            private void Update_HighlightStatusText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj320, obj, null);
                }
            }
            private void Update_LatencyColor(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj321, obj, null);
                }
            }
            private void Update_LatencyLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj322, obj, null);
                }
            }
            private void Update_LatencyText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj323, obj, null);
                }
            }
            private void Update_LatencyVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj324, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj325, obj);
                }
            }
            private void Update_MemorySidebarLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj326, obj, null);
                }
            }
            private void Update_ModeSidebarLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj327, obj, null);
                }
            }
            private void Update_ModeStatusColor(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj328, obj, null);
                }
            }
            private void Update_ModeStatusText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj329, obj, null);
                }
            }
            private void Update_RecordingStatusText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj330, obj, null);
                }
            }
            private void Update_ReplayStatusBadge(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj331, obj, null);
                }
            }
            private void Update_ResolutionLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj332, obj, null);
                }
            }
            private void Update_ResolutionMismatchText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj333, obj, null);
                }
            }
            private void Update_ResolutionMismatchVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj334, obj);
                }
            }
            private void Update_ScaleFill(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj335, obj, null);
                }
            }
            private void Update_ScaleFit(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj336, obj, null);
                }
            }
            private void Update_ScaleHeader(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj337, obj, null);
                }
            }
            private void Update_ScaleStretch(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj338, obj, null);
                }
            }
            private void Update_SignalDotColor(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Shapes_Shape_Fill(this.obj339, obj, null);
                }
            }
            private void Update_SysChipName(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj340, obj, null);
                }
            }
            private void Update_SysCpuDisplay(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj341, obj, null);
                }
            }
            private void Update_SysHealthAdvice(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj342, obj, null);
                }
            }
            private void Update_SysIsWarning(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj343, obj);
                }
            }
            private void Update_SysMemoryDisplay(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj344, obj, null);
                }
            }
            private void Update_SysThermalDisplay(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj345, obj, null);
                }
            }
            private void Update_TemperatureSidebarLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj346, obj, null);
                }
            }
            private void Update_ViewModel_AvailableFpsOptions(global::System.Collections.ObjectModel.ObservableCollection<global::System.String> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj347, obj, null);
                }
            }
            private void Update_ViewModel_CaptureSignalStatusText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj348, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj349, obj, null);
                }
            }
            private void Update_ViewModel_FrameContentWarningText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj350, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj351, obj, null);
                }
            }
            private void Update_ViewModel_IsFrameContentWarningVisible(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj352, obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed);
                }
            }
            private void Update_ViewModel_IsRecording(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj353, obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed);
                }
            }
            private void Update_ViewModel_PreviewScaleMode(global::System.Int32 obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj354, obj);
                }
            }
            private void Update_ViewModel_SelectedFpsOption(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(this.obj355, obj, null);
                }
            }

            private void UpdateTwoWay_17_IsOn()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj17 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch element)
                {
                    if (this.dataRoot.ViewModel != null) this.dataRoot.ViewModel.OrganizeMediaByDate = element.IsOn;
                }
            }
            private void UpdateTwoWay_25_IsOn()
            {
                // No piece binds a path to this slot's IsOn, so there is nothing to write back.
            }
            private void UpdateTwoWay_26_IsOn()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj26 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch element)
                {
                    if (this.dataRoot.ViewModel != null) this.dataRoot.ViewModel.IsAutomaticUpdateCheckEnabled = element.IsOn;
                }
            }
            private void UpdateTwoWay_51_IsOn()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj51 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch element)
                {
                    if (this.dataRoot.ViewModel != null) this.dataRoot.ViewModel.OrganizeMediaByDate = element.IsOn;
                }
            }
            private void UpdateTwoWay_71_IsOn()
            {
                // No piece binds a path to this slot's IsOn, so there is nothing to write back.
            }
            private void UpdateTwoWay_81_IsOn()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj81 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch element)
                {
                    if (this.dataRoot.ViewModel != null) this.dataRoot.ViewModel.IsHlHourlyLimitEnabled = element.IsOn;
                }
            }
            private void UpdateTwoWay_107_Value()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj107 is global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase element)
                {
                    this.dataRoot.VisualSensitivityValue = element.Value;
                }
            }
            private void UpdateTwoWay_110_Value()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj110 is global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase element)
                {
                    this.dataRoot.AudioSensitivityValue = element.Value;
                }
            }
            private void UpdateTwoWay_113_IsOn()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj113 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch element)
                {
                    if (this.dataRoot.ViewModel != null) this.dataRoot.ViewModel.HlAutoSave = element.IsOn;
                }
            }
            private void UpdateTwoWay_114_IsOn()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj114 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch element)
                {
                    if (this.dataRoot.ViewModel != null) this.dataRoot.ViewModel.HlOcrEnabled = element.IsOn;
                }
            }
            private void UpdateTwoWay_115_IsOn()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj115 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch element)
                {
                    if (this.dataRoot.ViewModel != null) this.dataRoot.ViewModel.HlAudioEnabled = element.IsOn;
                }
            }
            private void UpdateTwoWay_116_IsOn()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj116 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch element)
                {
                    if (this.dataRoot.ViewModel != null) this.dataRoot.ViewModel.HlVisualEnabled = element.IsOn;
                }
            }
            private void UpdateTwoWay_117_Value()
            {
                // No piece binds a path to this slot's Value, so there is nothing to write back.
            }
            private void UpdateTwoWay_120_Value()
            {
                // No piece binds a path to this slot's Value, so there is nothing to write back.
            }
            private void UpdateTwoWay_122_SelectedItem()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj122 is global::Microsoft.UI.Xaml.Controls.Primitives.Selector element)
                {
                    if (this.dataRoot.ViewModel != null) this.dataRoot.ViewModel.SelectedAudioDevice = (global::SelvoNor.Models.CaptureDevice)element.SelectedItem;
                }
            }
            private void UpdateTwoWay_123_IsOn()
            {
                // No piece binds a path to this slot's IsOn, so there is nothing to write back.
            }
            private void UpdateTwoWay_124_IsOn()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj124 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch element)
                {
                    if (this.dataRoot.ViewModel != null) this.dataRoot.ViewModel.IsAudioMuted = element.IsOn;
                }
            }
            private void UpdateTwoWay_129_IsOn()
            {
                // No piece binds a path to this slot's IsOn, so there is nothing to write back.
            }
            private void UpdateTwoWay_130_IsOn()
            {
                // No piece binds a path to this slot's IsOn, so there is nothing to write back.
            }
            private void UpdateTwoWay_131_IsOn()
            {
                // No piece binds a path to this slot's IsOn, so there is nothing to write back.
            }
            private void UpdateTwoWay_132_IsOn()
            {
                // No piece binds a path to this slot's IsOn, so there is nothing to write back.
            }
            private void UpdateTwoWay_136_IsOn()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj136 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch element)
                {
                    this.dataRoot.IsMirrorEnabled = element.IsOn;
                }
            }
            private void UpdateTwoWay_139_SelectedItem()
            {
                // No piece binds a path to this slot's SelectedItem, so there is nothing to write back.
            }
            private void UpdateTwoWay_154_Value()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj154 is global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase element)
                {
                    this.dataRoot.LutStrengthValue = element.Value;
                }
            }
            private void UpdateTwoWay_168_IsOn()
            {
                if (this.initialized && this.dataRoot != null && (object)this.obj168 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch element)
                {
                    this.dataRoot.IsLutEnabled = element.IsOn;
                }
            }

            private partial class SidebarPanel_obj1_BindingsTracking
            {
                // The panel raises PropertyChanged for its own properties: every path that starts at
                // the panel is read again.
                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null && sender is global::SelvoNor.Controls.SidebarPanel obj)
                    {
                        bindings.Update_(obj, DATA_CHANGED);
                    }
                }
            }
        }
    }
}

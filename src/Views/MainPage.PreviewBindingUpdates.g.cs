#pragma warning disable 436
namespace SelvoNor.Views
{
    public sealed partial class MainPage
    {
        private partial class MainPage_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IMainPage_Bindings
        {
            private void Update_V21CaptureSystemTabVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj25, obj);
                }
            }
            private void Update_PreviewStretch(global::Microsoft.UI.Xaml.Media.Stretch obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    XamlBindingSetters.Set_SelvoNor_Controls_PreviewPanel_Stretch(this.obj31, obj);
                    XamlBindingSetters.Set_SelvoNor_Controls_MonitorAnalysisOverlay_PreviewStretch(this.obj32, obj);
                    XamlBindingSetters.Set_SelvoNor_Controls_CompositionGuides_PreviewStretch(this.obj33, obj);
                }
            }
            private void Update_ViewModel_IsExposureMonitorUnlocked(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    XamlBindingSetters.Set_SelvoNor_Controls_MonitorAnalysisOverlay_IsProUnlocked(this.obj32, obj);
                }
            }
            private void Update_ViewModel_IsMirrored(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    XamlBindingSetters.Set_SelvoNor_Controls_MonitorAnalysisOverlay_IsMirrored(this.obj32, obj);
                }
            }
            private void Update_ViewModel_ActualFrameWidth(global::System.Int32 obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    XamlBindingSetters.Set_SelvoNor_Controls_MonitorAnalysisOverlay_SourceWidth(this.obj32, obj);
                    XamlBindingSetters.Set_SelvoNor_Controls_CompositionGuides_SourceWidth(this.obj33, obj);
                }
            }
            private void Update_ViewModel_ActualFrameHeight(global::System.Int32 obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    XamlBindingSetters.Set_SelvoNor_Controls_MonitorAnalysisOverlay_SourceHeight(this.obj32, obj);
                    XamlBindingSetters.Set_SelvoNor_Controls_CompositionGuides_SourceHeight(this.obj33, obj);
                }
            }
            private void Update_LiveRecordingPillVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj45, obj);
                }
            }
            private void Update_FinalizingRecordingPillVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj46, obj);
                }
            }
            private void Update_FinalizingRecordingLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj60, obj, null);
                }
            }
            private void Update_ViewModel_ToolbarUpgradeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj103, obj);
                }
            }
            private void Update_ViewModel_ToolbarUpgradeText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj103, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj103, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj110, obj, null);
                }
            }
        }
    }
}

#pragma warning restore 436

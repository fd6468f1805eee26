#pragma warning disable 1591

namespace SelvoNor.Controls
{
    /// <summary>
    /// HudOverlay
    /// </summary>
    public sealed partial class HudOverlay : global::Microsoft.UI.Xaml.Controls.UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::System.ComponentModel.INotifyPropertyChanged
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private partial class HudOverlay_obj1_Bindings :
                global::Microsoft.UI.Xaml.Markup.IComponentConnector,
                IHudOverlay_Bindings
        {
            /// <summary>
            /// Update_HudSpacing6(Double, Int32)
            /// </summary>
            /// <param name="obj">Double</param>
            /// <param name="phase">Int32</param>
            private void Update_HudSpacing6(double obj, int phase)
            {

                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // StackPanel.Spacing (Double) control: obj83
                    HudOverlay.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_StackPanel_Spacing(obj83, obj);
                    // StackPanel.Spacing (Double) control: obj84
                    HudOverlay.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_StackPanel_Spacing(obj84, obj);

                }
            }

            /// <summary>
            /// Update_OverLimitText(String, Int32)
            /// </summary>
            /// <param name="obj">String</param>
            /// <param name="phase">Int32</param>
            private void Update_OverLimitText(string obj, int phase)
            {

                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // TextBlock.Text (String) control: obj85
                    HudOverlay.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj85, obj, null);

                }
            }

            /// <summary>
            /// Update_OverLimitVisibility(Microsoft.UI.Xaml.Visibility, Int32)
            /// </summary>
            /// <param name="obj">Microsoft.UI.Xaml.Visibility</param>
            /// <param name="phase">Int32</param>
            private void Update_OverLimitVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // TextBlock.Visibility (Microsoft.UI.Xaml.Visibility) control: obj85
                    HudOverlay.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj85, obj);

                }
            }

            /// <summary>
            /// Update_HighlightOnVisibility(Microsoft.UI.Xaml.Visibility, Int32)
            /// </summary>
            /// <param name="obj">Microsoft.UI.Xaml.Visibility</param>
            /// <param name="phase">Int32</param>
            private void Update_HighlightOnVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // StackPanel.Visibility (Microsoft.UI.Xaml.Visibility) control: obj86
                    HudOverlay.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj86, obj);

                }
            }

            /// <summary>
            /// Update_HighlightCompactText(String, Int32)
            /// </summary>
            /// <param name="obj">String</param>
            /// <param name="phase">Int32</param>
            private void Update_HighlightCompactText(string obj, int phase)
            {

                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // TextBlock.Text (String) control: obj88
                    HudOverlay.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj88, obj, null);

                }
            }

            /// <summary>
            /// Update_MutedVisibility(Microsoft.UI.Xaml.Visibility, Int32)
            /// </summary>
            /// <param name="obj">Microsoft.UI.Xaml.Visibility</param>
            /// <param name="phase">Int32</param>
            private void Update_MutedVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {

                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // FontIcon.Visibility (Microsoft.UI.Xaml.Visibility) control: obj93
                    HudOverlay.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj93, obj);

                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private partial class HudOverlay_obj1_BindingsTracking
            {
                private global::System.WeakReference<HudOverlay.HudOverlay_obj1_Bindings> weakRefToBindingObj; 

                private long tokenDPC_ViewModel = 0;
                private global::SelvoNor.ViewModels.MainViewModel cache_ViewModel = null;

                public HudOverlay_obj1_BindingsTracking(HudOverlay.HudOverlay_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<HudOverlay.HudOverlay_obj1_Bindings>(obj);
                }

                public HudOverlay.HudOverlay_obj1_Bindings TryGetBindingObject()
                {
                    HudOverlay.HudOverlay_obj1_Bindings bindingObject = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_(null);
                    UpdateChildListeners_ViewModel(null);
                }
            }
        };
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace SelvoNor.Controls
{
    /// <summary>
    /// SidebarPanel
    /// </summary>
    public sealed partial class SidebarPanel : global::Microsoft.UI.Xaml.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class SidebarPanel_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ISidebarPanel_Bindings
        {
            private partial class SidebarPanel_obj1_BindingsTracking
            {

                public void CollectionChanged_ViewModel_AvailableFormats(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (TryGetBindingObject() is global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings)
                    {
                        if (e != null)
                        {
                            if (e.OldItems != null)
                            {
                            }
                            if (e.NewItems != null)
                            {
                            }
                        }
                    }
                }

                public void CollectionChanged_ViewModel_AvailableFpsOptions(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (TryGetBindingObject() is global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings)
                    {
                        if (e != null)
                        {
                            if (e.OldItems != null)
                            {
                            }
                            if (e.NewItems != null)
                            {
                            }
                        }
                    }
                }

                public void RegisterTwoWayListener_26(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_26_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_51(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_51_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_81(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_81_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_117(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_117_Value();
                        }
                    }));
                }

                public void RegisterTwoWayListener_120(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_120_Value();
                        }
                    }));
                }

                public void RegisterTwoWayListener_123(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_123_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_129(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_129_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_130(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_130_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_131(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_131_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_132(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_132_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_139(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedItemProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_139_SelectedItem();
                        }
                    }));
                }

                public void RegisterTwoWayListener_141(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_141_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_154(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_154_IsOn();
                        }
                    }));
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private ISidebarPanel_Bindings Bindings;

        private interface ISidebarPanel_Bindings
        {
            void Initialize();
            void Update();
            void StopTracking();
            void DisconnectUnloadedObject(int connectionId);
        }
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace SelvoNor.Controls
{
    partial class PririliaLinkUsbDevicesPanel : global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DevicesTitle; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DevicesSubtitle; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button RefreshDevicesButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon GuidePhoneIcon; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GuideTitle; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GuideDetail; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ItemsControl DeviceItems; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Controls/PririliaLinkUsbDevicesPanel.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);
        }

        /// <summary>
        /// Connect()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 2: // Controls\PririliaLinkUsbDevicesPanel.xaml line 20
                {
                    this.DevicesTitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 3: // Controls\PririliaLinkUsbDevicesPanel.xaml line 21
                {
                    this.DevicesSubtitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 4: // Controls\PririliaLinkUsbDevicesPanel.xaml line 25
                {
                    this.RefreshDevicesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.RefreshDevicesButton).Click += this.OnRefreshClick;
                }
                break;
            case 5: // Controls\PririliaLinkUsbDevicesPanel.xaml line 40
                {
                    this.GuidePhoneIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 6: // Controls\PririliaLinkUsbDevicesPanel.xaml line 45
                {
                    this.GuideTitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 7: // Controls\PririliaLinkUsbDevicesPanel.xaml line 46
                {
                    this.GuideDetail = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 8: // Controls\PririliaLinkUsbDevicesPanel.xaml line 52
                {
                    this.DeviceItems = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                }
                break;
            case 9: // Controls\PririliaLinkUsbDevicesPanel.xaml line 55
                {
                    global::Microsoft.UI.Xaml.Controls.Button element9 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element9).Click += this.OnDeviceClick;
                }
                break;
            default:
                break;
            }
            this._contentLoaded = true;
        }

        /// <summary>
        /// GetBindingConnector(int connectionId, object target)
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            switch(connectionId)
            {
            case 9: // Controls\PririliaLinkUsbDevicesPanel.xaml line 55
                {
                    global::Microsoft.UI.Xaml.Controls.Button element9 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    PririliaLinkUsbDevicesPanel_obj9_Bindings bindings = new PririliaLinkUsbDevicesPanel_obj9_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element9.DataContext);
                    element9.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element9, bindings);
                }
                break;
            }
            return returnValue;
        }

        // Bindings of the DataTemplate at line 55, one instance per templated item.
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private partial class PririliaLinkUsbDevicesPanel_obj9_Bindings :
            global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
            global::Microsoft.UI.Xaml.Markup.IComponentConnector
        {
            private global::SelvoNor.Controls.UsbDeviceCardPresentation dataRoot;
            private global::Microsoft.UI.Xaml.Controls.Button obj9;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj10;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj11;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj12;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj13;

            public void Connect(int connectionId, global::System.Object target)
            {
                switch(connectionId)
                {
                case 9: // Controls\PririliaLinkUsbDevicesPanel.xaml line 55
                    this.obj9 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 10: // Controls\PririliaLinkUsbDevicesPanel.xaml line 69
                    this.obj10 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 11: // Controls\PririliaLinkUsbDevicesPanel.xaml line 73
                    this.obj11 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 12: // Controls\PririliaLinkUsbDevicesPanel.xaml line 75
                    this.obj12 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 13: // Controls\PririliaLinkUsbDevicesPanel.xaml line 77
                    this.obj13 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                default:
                    break;
                }
            }

            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }

            // IDataTemplateComponent
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (this.SetDataRoot(item))
                    this.Update();
            }

            public void Recycle()
            {
            }

            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (this.SetDataRoot(args.NewValue))
                    this.Update();
            }

            public bool SetDataRoot(object newDataRoot)
            {
                this.dataRoot = newDataRoot as global::SelvoNor.Controls.UsbDeviceCardPresentation;
                return this.dataRoot != null;
            }

            public void Update()
            {
                if (this.dataRoot == null)
                    return;
                if (this.obj9 != null)
                {
                    object value = dataRoot.Serial;
                    this.obj9.Tag = ConvertValue(value, this.obj9.Tag);
                }
                if (this.obj9 != null)
                {
                    object value = dataRoot.Enabled;
                    this.obj9.IsEnabled = ConvertValue(value, this.obj9.IsEnabled);
                }
                if (this.obj9 != null)
                {
                    object value = dataRoot.AccessibilityName;
                    global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj9, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj9)));
                }
                if (this.obj9 != null)
                {
                    object value = dataRoot.AutomationId;
                    global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(this.obj9, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetAutomationId(this.obj9)));
                }
                if (this.obj10 != null)
                {
                    object value = dataRoot.ActionText;
                    this.obj10.Text = ConvertValue(value, this.obj10.Text);
                }
                if (this.obj11 != null)
                {
                    object value = dataRoot.Title;
                    this.obj11.Text = ConvertValue(value, this.obj11.Text);
                }
                if (this.obj12 != null)
                {
                    object value = dataRoot.Serial;
                    this.obj12.Text = ConvertValue(value, this.obj12.Text);
                }
                if (this.obj13 != null)
                {
                    object value = dataRoot.StateText;
                    this.obj13.Text = ConvertValue(value, this.obj13.Text);
                }
            }

            /// <summary>Converts a bound value to the type of the property it sets (bool to Visibility, numbers, text).</summary>
            private static T ConvertValue<T>(object value, T current)
            {
                if (value is T typed)
                    return typed;
                if (value == null)
                    return typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T) == null ? default(T) : current;
                var target = global::System.Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (target == typeof(global::Microsoft.UI.Xaml.Visibility) && value is bool flag)
                    return (T)(object)(flag ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed);
                if (target == typeof(string))
                    return (T)(object)global::System.Convert.ToString(value, global::System.Globalization.CultureInfo.CurrentCulture);
                if (target.IsEnum)
                    return (T)global::System.Enum.ToObject(target, value);
                if (target.IsPrimitive && value is global::System.IConvertible)
                    return (T)global::System.Convert.ChangeType(value, target, global::System.Globalization.CultureInfo.InvariantCulture);
                return (T)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(target, value);
            }
        }
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace SelvoNor.Controls
{
    partial class CompositionGuides : global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Canvas GuideCanvas; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button GuideButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;

        private ICompositionGuides_Bindings Bindings;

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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Controls/CompositionGuides.xaml");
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
            case 2: // Controls\CompositionGuides.xaml line 6
                {
                    this.GuideCanvas = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Canvas>(target);
                }
                break;
            case 3: // Controls\CompositionGuides.xaml line 7
                {
                    this.GuideButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.GuideButton).Click += this.OpenMenu;
                }
                break;
            default:
                break;
            }
            ((object)this.Bindings as global::Microsoft.UI.Xaml.Markup.IComponentConnector)?.Connect(connectionId, target);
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
            case 1: // Controls\CompositionGuides.xaml line 1
                {
                    global::Microsoft.UI.Xaml.Controls.UserControl element1 = (global::Microsoft.UI.Xaml.Controls.UserControl)target;
                    CompositionGuides_obj1_Bindings bindings = new CompositionGuides_obj1_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(this);
                    this.Bindings = bindings;
                    element1.Loading += bindings.Loading;
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element1, bindings);
                }
                break;
            }
            return returnValue;
        }

        private interface ICompositionGuides_Bindings
        {
            void Initialize();
            void Update();
            void StopTracking();
            void DisconnectUnloadedObject(int connectionId);
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private partial class CompositionGuides_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ICompositionGuides_Bindings
        {
            private global::SelvoNor.Controls.CompositionGuides dataRoot;
            private bool initialized = false;
            private global::System.ComponentModel.INotifyPropertyChanged trackedRoot;

            // Fields for each control that has a binding.
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj4;

            public CompositionGuides_obj1_Bindings()
            {
            }

            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                this.Initialize();
            }

            // IDataTemplateComponent
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
            }

            public void Recycle()
            {
            }

            // IComponentConnector
            public void Connect(int connectionId, global::System.Object target)
            {
                switch(connectionId)
                {
                case 4: // Controls\CompositionGuides.xaml line 14
                    this.obj4 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                default:
                    break;
                }
            }

            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }

            // ICompositionGuides_Bindings
            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                    this.StartTracking();
                }
            }

            public void Update()
            {
                if (this.dataRoot == null)
                    return;
                this.Update_0();
                this.initialized = true;
            }

            public void StopTracking()
            {
                if (this.trackedRoot != null)
                {
                    this.trackedRoot.PropertyChanged -= this.PropertyChanged_;
                    this.trackedRoot = null;
                }
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public void SetDataRoot(global::SelvoNor.Controls.CompositionGuides newDataRoot)
            {
                this.dataRoot = newDataRoot;
            }

            private void StartTracking()
            {
                this.StopTracking();
                this.trackedRoot = (object)this.dataRoot as global::System.ComponentModel.INotifyPropertyChanged;
                if (this.trackedRoot != null)
                    this.trackedRoot.PropertyChanged += this.PropertyChanged_;
            }

            private void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (this.dataRoot == null)
                    return;
                string propName = e.PropertyName;
                bool all = string.IsNullOrEmpty(propName);
            }

            // Visibility="{x:Bind LockVisibility, Mode=OneTime}"
            private void Update_0()
            {
                if (this.obj4 == null)
                    return;
                object value = dataRoot.LockVisibility;
                this.obj4.Visibility = ConvertValue(value, this.obj4.Visibility);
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

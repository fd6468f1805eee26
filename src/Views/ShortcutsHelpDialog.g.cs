#pragma warning disable 1591

namespace SelvoNor.Views
{
    partial class ShortcutsHelpDialog : global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private ShortcutsHelpDialog_obj1_Bindings Bindings;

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
            this.Bindings = new ShortcutsHelpDialog_obj1_Bindings(this);

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Views/ShortcutsHelpDialog.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);
            this.Bindings.Update();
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
            case 2:
                {
                    this.Bindings?.Connect2((global::Microsoft.UI.Xaml.Controls.ItemsControl)target);
                }
                break;
            case 3:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                    element.DataContextChanged += (s, args) =>
                    {
                        if (args.NewValue is not global::SelvoNor.Views.ShortcutHelpRow item) return;
                        element.Text = global::System.Convert.ToString(item.Label);
                    };
                }
                break;
            case 4:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                    element.DataContextChanged += (s, args) =>
                    {
                        if (args.NewValue is not global::SelvoNor.Views.ShortcutHelpRow item) return;
                        element.Text = global::System.Convert.ToString(item.Gesture);
                    };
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
            return null;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private sealed class ShortcutsHelpDialog_obj1_Bindings
        {
            private readonly ShortcutsHelpDialog dataRoot;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj2;

            public ShortcutsHelpDialog_obj1_Bindings(ShortcutsHelpDialog dataRoot)
            {
                this.dataRoot = dataRoot;
            }

            public void Connect2(global::Microsoft.UI.Xaml.Controls.ItemsControl target) => this.obj2 = target;

            /// <summary>Sets each bound property from its path.</summary>
            public void Update()
            {
                if (this.obj2 != null) this.obj2.ItemsSource = this.dataRoot.Items;
            }
        }
    }
}

#pragma warning restore 1591

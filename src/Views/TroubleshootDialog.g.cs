#pragma warning disable 1591

namespace SelvoNor.Views
{
    partial class TroubleshootDialog : global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.AutoSuggestBox SearchBox; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel FaqHost; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock EmptyText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private TroubleshootDialog_obj1_Bindings Bindings;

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
            this.Bindings = new TroubleshootDialog_obj1_Bindings(this);

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Views/TroubleshootDialog.xaml");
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
                    this.Bindings?.Connect2((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 3:
                {
                    this.SearchBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AutoSuggestBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.AutoSuggestBox)target).TextChanged += this.OnSearchChanged;
                    this.Bindings?.Connect3((global::Microsoft.UI.Xaml.Controls.AutoSuggestBox)target);
                }
                break;
            case 4:
                {
                    this.FaqHost = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 5:
                {
                    this.EmptyText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    this.Bindings?.Connect5((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 6:
                {
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnCopyDiagnostics;
                }
                break;
            case 7:
                {
                    this.Bindings?.Connect7((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 8:
                {
                    this.Bindings?.Connect8((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 9:
                {
                    this.Bindings?.Connect9((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 10:
                {
                    this.Bindings?.Connect10((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 11:
                {
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnOpenFaq;
                }
                break;
            case 12:
                {
                    this.Bindings?.Connect12((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 13:
                {
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnContactSupport;
                }
                break;
            case 14:
                {
                    this.Bindings?.Connect14((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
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
        private sealed class TroubleshootDialog_obj1_Bindings
        {
            private readonly TroubleshootDialog dataRoot;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj2;
            private global::Microsoft.UI.Xaml.Controls.AutoSuggestBox obj3;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj5;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj7;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj8;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj9;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj10;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj12;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj14;

            public TroubleshootDialog_obj1_Bindings(TroubleshootDialog dataRoot)
            {
                this.dataRoot = dataRoot;
            }

            public void Connect2(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj2 = target;

            public void Connect3(global::Microsoft.UI.Xaml.Controls.AutoSuggestBox target) => this.obj3 = target;

            public void Connect5(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj5 = target;

            public void Connect7(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj7 = target;

            public void Connect8(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj8 = target;

            public void Connect9(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj9 = target;

            public void Connect10(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj10 = target;

            public void Connect12(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj12 = target;

            public void Connect14(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj14 = target;

            /// <summary>Sets each bound property from its path.</summary>
            public void Update()
            {
                if (this.obj2 != null) this.obj2.Text = global::System.Convert.ToString(this.dataRoot.SubtitleText);
                if (this.obj3 != null) this.obj3.PlaceholderText = global::System.Convert.ToString(this.dataRoot.SearchPlaceholder);
                if (this.obj5 != null) this.obj5.Text = global::System.Convert.ToString(this.dataRoot.SearchEmptyText);
                if (this.obj7 != null) this.obj7.Text = global::System.Convert.ToString(this.dataRoot.CopyDiagText);
                if (this.obj8 != null) this.obj8.Text = global::System.Convert.ToString(this.dataRoot.NeedHelpText);
                if (this.obj9 != null) this.obj9.Text = global::System.Convert.ToString(this.dataRoot.MoreHelpTitle);
                if (this.obj10 != null) this.obj10.Text = global::System.Convert.ToString(this.dataRoot.MoreHelpDetail);
                if (this.obj12 != null) this.obj12.Text = global::System.Convert.ToString(this.dataRoot.FaqButtonText);
                if (this.obj14 != null) this.obj14.Text = global::System.Convert.ToString(this.dataRoot.ContactButtonText);
            }
        }
    }
}

#pragma warning restore 1591

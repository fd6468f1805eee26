#pragma warning disable 1591

namespace SelvoNor.Views
{
    partial class UserKeywordDialog : global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock KeywordCountText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ListView KeywordList; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel EmptyState; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox NewKeywordBox; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox EventTypePicker; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private UserKeywordDialog_obj1_Bindings Bindings;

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
            this.Bindings = new UserKeywordDialog_obj1_Bindings(this);

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Views/UserKeywordDialog.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);
            this.PrimaryButtonClick += this.OnSaveClick;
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
                    this.Bindings?.Connect3((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 4:
                {
                    this.Bindings?.Connect4((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 5:
                {
                    this.Bindings?.Connect5((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 6:
                {
                    this.Bindings?.Connect6((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 7:
                {
                    this.KeywordCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 8:
                {
                    this.KeywordList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    this.Bindings?.Connect8((global::Microsoft.UI.Xaml.Controls.ListView)target);
                }
                break;
            case 9:
                {
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnDeleteKeywordClick;
                    var element = (global::Microsoft.UI.Xaml.Controls.Button)target;
                    element.DataContextChanged += (s, args) =>
                    {
                        if (args.NewValue is not object item) return;
                        global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(element, global::SelvoNor.Helpers.L.Get("common.delete"));
                    };
                }
                break;
            case 10:
                {
                    this.EmptyState = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 11:
                {
                    this.Bindings?.Connect11((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 12:
                {
                    this.Bindings?.Connect12((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 13:
                {
                    this.Bindings?.Connect13((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 14:
                {
                    this.NewKeywordBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    this.Bindings?.Connect14((global::Microsoft.UI.Xaml.Controls.TextBox)target);
                }
                break;
            case 15:
                {
                    this.EventTypePicker = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 16:
                {
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnAddKeywordClick;
                }
                break;
            case 17:
                {
                    this.Bindings?.Connect17((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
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
        private sealed class UserKeywordDialog_obj1_Bindings
        {
            private readonly UserKeywordDialog dataRoot;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj2;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj3;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj4;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj5;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj6;
            private global::Microsoft.UI.Xaml.Controls.ListView obj8;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj11;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj12;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj13;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj14;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj17;

            public UserKeywordDialog_obj1_Bindings(UserKeywordDialog dataRoot)
            {
                this.dataRoot = dataRoot;
            }

            public void Connect2(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj2 = target;

            public void Connect3(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj3 = target;

            public void Connect4(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj4 = target;

            public void Connect5(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj5 = target;

            public void Connect6(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj6 = target;

            public void Connect8(global::Microsoft.UI.Xaml.Controls.ListView target) => this.obj8 = target;

            public void Connect11(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj11 = target;

            public void Connect12(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj12 = target;

            public void Connect13(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj13 = target;

            public void Connect14(global::Microsoft.UI.Xaml.Controls.TextBox target) => this.obj14 = target;

            public void Connect17(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj17 = target;

            /// <summary>Sets each bound property from its path.</summary>
            public void Update()
            {
                if (this.obj2 != null) this.obj2.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("keywords.builtin_section_count"));
                if (this.obj3 != null) this.obj3.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("keywords.category_kill"));
                if (this.obj4 != null) this.obj4.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("keywords.category_victory"));
                if (this.obj5 != null) this.obj5.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("keywords.category_death"));
                if (this.obj6 != null) this.obj6.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("keywords.builtin_hint"));
                if (this.obj8 != null) this.obj8.ItemsSource = this.dataRoot.UserKeywords;
                if (this.obj11 != null) this.obj11.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("keywords.empty"));
                if (this.obj12 != null) this.obj12.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("keywords.empty_hint"));
                if (this.obj13 != null) this.obj13.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("keywords.add_section"));
                if (this.obj14 != null) this.obj14.PlaceholderText = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("keywords.placeholder"));
                if (this.obj17 != null) this.obj17.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("keywords.add"));
            }
        }
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace SelvoNor.Views
{
    partial class ClaimDialog : global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel EmailStep; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox EmailBox; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock EmailError; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.HyperlinkButton ManualNextButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SendCodeButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel CodeStep; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CodeSubtitle; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox CodeBox; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CodeError; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ResendStatus; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ResendButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button VerifyButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel SuccessStep; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SuccessDetail; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private ClaimDialog_obj1_Bindings Bindings;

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
            this.Bindings = new ClaimDialog_obj1_Bindings(this);

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Views/ClaimDialog.xaml");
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
                    this.EmailStep = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 3:
                {
                    this.Bindings?.Connect3((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 4:
                {
                    this.EmailBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.TextBox)target).TextChanged += this.OnEmailChanged;
                    this.Bindings?.Connect4((global::Microsoft.UI.Xaml.Controls.TextBox)target);
                }
                break;
            case 5:
                {
                    this.EmailError = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 6:
                {
                    this.ManualNextButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.HyperlinkButton)target).Click += this.OnManualNextClick;
                    this.Bindings?.Connect6((global::Microsoft.UI.Xaml.Controls.HyperlinkButton)target);
                }
                break;
            case 7:
                {
                    this.SendCodeButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnSendCodeClick;
                    this.Bindings?.Connect7((global::Microsoft.UI.Xaml.Controls.Button)target);
                }
                break;
            case 8:
                {
                    this.CodeStep = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 9:
                {
                    this.CodeSubtitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 10:
                {
                    this.CodeBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.TextBox)target).TextChanged += this.OnCodeChanged;
                }
                break;
            case 11:
                {
                    this.CodeError = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 12:
                {
                    this.ResendStatus = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 13:
                {
                    this.ResendButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnResendClick;
                    this.Bindings?.Connect13((global::Microsoft.UI.Xaml.Controls.Button)target);
                }
                break;
            case 14:
                {
                    this.VerifyButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnVerifyClick;
                    this.Bindings?.Connect14((global::Microsoft.UI.Xaml.Controls.Button)target);
                }
                break;
            case 15:
                {
                    this.SuccessStep = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 16:
                {
                    this.Bindings?.Connect16((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 17:
                {
                    this.SuccessDetail = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 18:
                {
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnDismissClick;
                    this.Bindings?.Connect18((global::Microsoft.UI.Xaml.Controls.Button)target);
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
        private sealed class ClaimDialog_obj1_Bindings
        {
            private readonly ClaimDialog dataRoot;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj3;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj4;
            private global::Microsoft.UI.Xaml.Controls.HyperlinkButton obj6;
            private global::Microsoft.UI.Xaml.Controls.Button obj7;
            private global::Microsoft.UI.Xaml.Controls.Button obj13;
            private global::Microsoft.UI.Xaml.Controls.Button obj14;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj16;
            private global::Microsoft.UI.Xaml.Controls.Button obj18;

            public ClaimDialog_obj1_Bindings(ClaimDialog dataRoot)
            {
                this.dataRoot = dataRoot;
            }

            public void Connect3(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj3 = target;

            public void Connect4(global::Microsoft.UI.Xaml.Controls.TextBox target) => this.obj4 = target;

            public void Connect6(global::Microsoft.UI.Xaml.Controls.HyperlinkButton target) => this.obj6 = target;

            public void Connect7(global::Microsoft.UI.Xaml.Controls.Button target) => this.obj7 = target;

            public void Connect13(global::Microsoft.UI.Xaml.Controls.Button target) => this.obj13 = target;

            public void Connect14(global::Microsoft.UI.Xaml.Controls.Button target) => this.obj14 = target;

            public void Connect16(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj16 = target;

            public void Connect18(global::Microsoft.UI.Xaml.Controls.Button target) => this.obj18 = target;

            /// <summary>Sets each bound property from its path.</summary>
            public void Update()
            {
                this.dataRoot.Title = global::SelvoNor.Helpers.L.Get("claim.title");
                if (this.obj3 != null) this.obj3.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("claim.email.subtitle"));
                if (this.obj4 != null) this.obj4.PlaceholderText = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("claim.email.placeholder"));
                if (this.obj6 != null) this.obj6.Content = global::SelvoNor.Helpers.L.Get("claim.email.code_received");
                if (this.obj7 != null) this.obj7.Content = global::SelvoNor.Helpers.L.Get("claim.email.cta");
                if (this.obj13 != null) this.obj13.Content = global::SelvoNor.Helpers.L.Get("claim.code.resend");
                if (this.obj14 != null) this.obj14.Content = global::SelvoNor.Helpers.L.Get("claim.code.cta");
                if (this.obj16 != null) this.obj16.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("claim.success.title"));
                if (this.obj18 != null) this.obj18.Content = global::SelvoNor.Helpers.L.Get("claim.success.dismiss");
            }
        }
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace SelvoNor.Views
{
    partial class MyTicketsPanel : global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CountText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border StaleBanner; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressRing LoadRing; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel EmptyPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button EmptyCta; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ErrorPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ErrorMessage; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ListView TicketList; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private MyTicketsPanel_obj1_Bindings Bindings;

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
            this.Bindings = new MyTicketsPanel_obj1_Bindings(this);

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Views/MyTicketsPanel.xaml");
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
                    this.CountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 3:
                {
                    ((global::Microsoft.UI.Xaml.Controls.HyperlinkButton)target).Click += this.OnRecoverByEmailClick;
                }
                break;
            case 4:
                {
                    this.Bindings?.Connect4((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 5:
                {
                    this.StaleBanner = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 6:
                {
                    this.Bindings?.Connect6((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 7:
                {
                    ((global::Microsoft.UI.Xaml.Controls.HyperlinkButton)target).Click += this.OnRetryClick;
                    this.Bindings?.Connect7((global::Microsoft.UI.Xaml.Controls.HyperlinkButton)target);
                }
                break;
            case 8:
                {
                    this.LoadRing = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 9:
                {
                    this.EmptyPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 10:
                {
                    this.Bindings?.Connect10((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 11:
                {
                    this.Bindings?.Connect11((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 12:
                {
                    this.EmptyCta = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnSendNewClick;
                    this.Bindings?.Connect12((global::Microsoft.UI.Xaml.Controls.Button)target);
                }
                break;
            case 13:
                {
                    this.ErrorPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 14:
                {
                    this.Bindings?.Connect14((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 15:
                {
                    this.ErrorMessage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 16:
                {
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnRetryClick;
                    this.Bindings?.Connect16((global::Microsoft.UI.Xaml.Controls.Button)target);
                }
                break;
            case 17:
                {
                    this.TicketList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    ((global::Microsoft.UI.Xaml.Controls.ListView)target).ItemClick += this.OnTicketClick;
                }
                break;
            case 18:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                    element.DataContextChanged += (s, args) =>
                    {
                        if (args.NewValue is not global::SelvoNor.Views.TicketRowVm item) return;
                        element.Text = global::System.Convert.ToString(item.LastUpdateLabel);
                    };
                }
                break;
            case 19:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                    element.DataContextChanged += (s, args) =>
                    {
                        if (args.NewValue is not global::SelvoNor.Views.TicketRowVm item) return;
                        element.Text = global::System.Convert.ToString(item.UserDescription);
                    };
                }
                break;
            case 20:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                    element.DataContextChanged += (s, args) =>
                    {
                        if (args.NewValue is not global::SelvoNor.Views.TicketRowVm item) return;
                        element.Text = global::System.Convert.ToString(item.StatusLabel);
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
        private sealed class MyTicketsPanel_obj1_Bindings
        {
            private readonly MyTicketsPanel dataRoot;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj4;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj6;
            private global::Microsoft.UI.Xaml.Controls.HyperlinkButton obj7;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj10;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj11;
            private global::Microsoft.UI.Xaml.Controls.Button obj12;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj14;
            private global::Microsoft.UI.Xaml.Controls.Button obj16;

            public MyTicketsPanel_obj1_Bindings(MyTicketsPanel dataRoot)
            {
                this.dataRoot = dataRoot;
            }

            public void Connect4(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj4 = target;

            public void Connect6(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj6 = target;

            public void Connect7(global::Microsoft.UI.Xaml.Controls.HyperlinkButton target) => this.obj7 = target;

            public void Connect10(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj10 = target;

            public void Connect11(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj11 = target;

            public void Connect12(global::Microsoft.UI.Xaml.Controls.Button target) => this.obj12 = target;

            public void Connect14(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj14 = target;

            public void Connect16(global::Microsoft.UI.Xaml.Controls.Button target) => this.obj16 = target;

            /// <summary>Sets each bound property from its path.</summary>
            public void Update()
            {
                if (this.obj4 != null) this.obj4.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("my_tickets.recover_by_email"));
                if (this.obj6 != null) this.obj6.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("my_tickets.stale_banner"));
                if (this.obj7 != null) this.obj7.Content = global::SelvoNor.Helpers.L.Get("my_tickets.retry");
                if (this.obj10 != null) this.obj10.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("my_tickets.empty.title"));
                if (this.obj11 != null) this.obj11.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("my_tickets.empty.subtitle"));
                if (this.obj12 != null) this.obj12.Content = global::SelvoNor.Helpers.L.Get("my_tickets.empty.cta");
                if (this.obj14 != null) this.obj14.Text = global::System.Convert.ToString(global::SelvoNor.Helpers.L.Get("my_tickets.error.title"));
                if (this.obj16 != null) this.obj16.Content = global::SelvoNor.Helpers.L.Get("my_tickets.retry");
            }
        }
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace SelvoNor.Views
{
    partial class HighlightDetailDialog : global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ListView EventList; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel EmptyState; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button InboxEntryButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock InboxEntryText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private HighlightDetailDialog_obj1_Bindings Bindings;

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
            this.Bindings = new HighlightDetailDialog_obj1_Bindings(this);

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Views/HighlightDetailDialog.xaml");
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
                    this.Bindings?.Connect7((global::Microsoft.UI.Xaml.Controls.TextBlock)target);
                }
                break;
            case 8:
                {
                    this.EventList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    ((global::Microsoft.UI.Xaml.Controls.ListView)target).ItemClick += this.OnEventItemClick;
                    this.Bindings?.Connect8((global::Microsoft.UI.Xaml.Controls.ListView)target);
                }
                break;
            case 9:
                {
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnOpenFolderClick;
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
                    this.InboxEntryButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)target).Click += this.OnInboxEntryClick;
                }
                break;
            case 14:
                {
                    this.InboxEntryText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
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
        private sealed class HighlightDetailDialog_obj1_Bindings
        {
            private readonly HighlightDetailDialog dataRoot;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj2;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj3;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj4;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj5;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj6;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj7;
            private global::Microsoft.UI.Xaml.Controls.ListView obj8;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj11;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj12;

            public HighlightDetailDialog_obj1_Bindings(HighlightDetailDialog dataRoot)
            {
                this.dataRoot = dataRoot;
            }

            public void Connect2(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj2 = target;

            public void Connect3(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj3 = target;

            public void Connect4(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj4 = target;

            public void Connect5(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj5 = target;

            public void Connect6(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj6 = target;

            public void Connect7(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj7 = target;

            public void Connect8(global::Microsoft.UI.Xaml.Controls.ListView target) => this.obj8 = target;

            public void Connect11(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj11 = target;

            public void Connect12(global::Microsoft.UI.Xaml.Controls.TextBlock target) => this.obj12 = target;

            /// <summary>Sets each bound property from its path.</summary>
            public void Update()
            {
                if (this.obj2 != null) this.obj2.Text = global::System.Convert.ToString(this.dataRoot.DetailTotalLabel);
                if (this.obj3 != null) this.obj3.Text = global::System.Convert.ToString(this.dataRoot.TotalCount);
                if (this.obj4 != null) this.obj4.Text = global::System.Convert.ToString(this.dataRoot.DetailSavedLabel);
                if (this.obj5 != null) this.obj5.Text = global::System.Convert.ToString(this.dataRoot.SavedCount);
                if (this.obj6 != null) this.obj6.Text = global::System.Convert.ToString(this.dataRoot.DetailThisHourLabel);
                if (this.obj7 != null) this.obj7.Text = global::System.Convert.ToString(this.dataRoot.HourlyUsage);
                if (this.obj8 != null) this.obj8.ItemsSource = this.dataRoot.Events;
                if (this.obj11 != null) this.obj11.Text = global::System.Convert.ToString(this.dataRoot.NoEventsText);
                if (this.obj12 != null) this.obj12.Text = global::System.Convert.ToString(this.dataRoot.NoEventsDescText);
            }
        }
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace SelvoNor.Controls
{
    partial class HudOverlay : global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border FullscreenCommandsRoot; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button FullscreenStyleButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button FullscreenMonitoringButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button FullscreenScreenshotButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button FullscreenDirectorToolsButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button FullscreenDirectorReviewButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button FullscreenDirectorHighlightButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button FullscreenDirectorReplayButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button FullscreenExitButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border EdgeIndicator; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border CalloutCapsule; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border CompactStatsView; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid HudRoot; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon SwitchModeIconGlyph; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SwitchModeBtnLabel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;

        private IHudOverlay_Bindings Bindings;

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

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Controls/HudOverlay.2.xaml");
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
            case 1: // Controls\HudOverlay.2.xaml line 1
                {
                    global::Microsoft.UI.Xaml.Controls.UserControl element1 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.UserControl>(target);
                    ((global::Microsoft.UI.Xaml.Controls.UserControl)element1).ManipulationDelta += this.OnManipulationDelta;
                    ((global::Microsoft.UI.Xaml.Controls.UserControl)element1).ManipulationCompleted += this.OnManipulationCompleted;
                    ((global::Microsoft.UI.Xaml.Controls.UserControl)element1).DoubleTapped += this.OnHudDoubleTapped;
                }
                break;
            case 100: // Controls\HudOverlay.2.xaml line 15
                {
                    this.FullscreenCommandsRoot = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Border)this.FullscreenCommandsRoot).PointerEntered += this.OnFullscreenCommandsPointerEntered;
                    ((global::Microsoft.UI.Xaml.Controls.Border)this.FullscreenCommandsRoot).PointerExited += this.OnFullscreenCommandsPointerExited;
                }
                break;
            case 102: // Controls\HudOverlay.2.xaml line 23
                {
                    this.FullscreenStyleButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.FullscreenStyleButton).Click += this.OnFullscreenStyleClick;
                }
                break;
            case 105: // Controls\HudOverlay.2.xaml line 32
                {
                    this.FullscreenMonitoringButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.FullscreenMonitoringButton).Click += this.OnMonitoringToolsClick;
                }
                break;
            case 107: // Controls\HudOverlay.2.xaml line 38
                {
                    this.FullscreenScreenshotButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.FullscreenScreenshotButton).Click += this.OnScreenshotClick;
                }
                break;
            case 108: // Controls\HudOverlay.2.xaml line 45
                {
                    this.FullscreenDirectorToolsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.FullscreenDirectorToolsButton).Click += this.OnDirectorToolsClick;
                }
                break;
            case 109: // Controls\HudOverlay.2.xaml line 50
                {
                    this.FullscreenDirectorReviewButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.FullscreenDirectorReviewButton).Click += this.OnDirectorReviewClick;
                }
                break;
            case 110: // Controls\HudOverlay.2.xaml line 55
                {
                    this.FullscreenDirectorHighlightButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.FullscreenDirectorHighlightButton).Click += this.OnDirectorHighlightClick;
                }
                break;
            case 111: // Controls\HudOverlay.2.xaml line 61
                {
                    this.FullscreenDirectorReplayButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.FullscreenDirectorReplayButton).Click += this.OnDirectorReplayClick;
                }
                break;
            case 112: // Controls\HudOverlay.2.xaml line 67
                {
                    this.FullscreenExitButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.FullscreenExitButton).Click += this.OnExitGameModeClick;
                }
                break;
            case 113: // Controls\HudOverlay.2.xaml line 76
                {
                    this.EdgeIndicator = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Border)this.EdgeIndicator).PointerPressed += this.OnEdgeIndicatorPressed;
                }
                break;
            case 114: // Controls\HudOverlay.2.xaml line 85
                {
                    this.CalloutCapsule = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Border)this.CalloutCapsule).PointerPressed += this.OnCalloutPressed;
                }
                break;
            case 119: // Controls\HudOverlay.2.xaml line 105
                {
                    this.CompactStatsView = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Border)this.CompactStatsView).ManipulationDelta += this.OnCompactManipulationDelta;
                    ((global::Microsoft.UI.Xaml.Controls.Border)this.CompactStatsView).ManipulationCompleted += this.OnManipulationCompleted;
                    ((global::Microsoft.UI.Xaml.Controls.Border)this.CompactStatsView).PointerPressed += this.OnCompactPressed;
                }
                break;
            case 127: // Controls\HudOverlay.2.xaml line 135
                {
                    this.HudRoot = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 132: // Controls\HudOverlay.2.xaml line 156
                {
                    global::Microsoft.UI.Xaml.Controls.Button element132 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element132).Click += this.OnFitFillClick;
                }
                break;
            case 134: // Controls\HudOverlay.2.xaml line 162
                {
                    global::Microsoft.UI.Xaml.Controls.Button element134 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element134).Click += this.OnPinModeClick;
                }
                break;
            case 158: // Controls\HudOverlay.2.xaml line 245
                {
                    global::Microsoft.UI.Xaml.Controls.Button element158 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element158).Click += this.OnRecordClick;
                }
                break;
            case 161: // Controls\HudOverlay.2.xaml line 253
                {
                    global::Microsoft.UI.Xaml.Controls.Button element161 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element161).Click += this.OnMuteClick;
                }
                break;
            case 164: // Controls\HudOverlay.2.xaml line 261
                {
                    global::Microsoft.UI.Xaml.Controls.Button element164 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element164).Click += this.OnScreenshotClick;
                }
                break;
            case 166: // Controls\HudOverlay.2.xaml line 265
                {
                    global::Microsoft.UI.Xaml.Controls.Button element166 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element166).Click += this.OnDirectorToolsClick;
                }
                break;
            case 168: // Controls\HudOverlay.2.xaml line 274
                {
                    global::Microsoft.UI.Xaml.Controls.Button element168 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element168).Click += this.OnHighlightClick;
                }
                break;
            case 171: // Controls\HudOverlay.2.xaml line 283
                {
                    global::Microsoft.UI.Xaml.Controls.Button element171 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element171).Click += this.OnReplayOrPauseClick;
                }
                break;
            case 174: // Controls\HudOverlay.2.xaml line 292
                {
                    global::Microsoft.UI.Xaml.Controls.Button element174 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element174).Click += this.OnDirectorReviewClick;
                }
                break;
            case 176: // Controls\HudOverlay.2.xaml line 298
                {
                    global::Microsoft.UI.Xaml.Controls.Button element176 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element176).Click += this.OnDirectorHighlightClick;
                }
                break;
            case 178: // Controls\HudOverlay.2.xaml line 307
                {
                    global::Microsoft.UI.Xaml.Controls.Button element178 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element178).Click += this.OnSwitchModeClick;
                }
                break;
            case 179: // Controls\HudOverlay.2.xaml line 311
                {
                    this.SwitchModeIconGlyph = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 180: // Controls\HudOverlay.2.xaml line 313
                {
                    this.SwitchModeBtnLabel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 181: // Controls\HudOverlay.2.xaml line 317
                {
                    global::Microsoft.UI.Xaml.Controls.Button element181 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element181).Click += this.OnRefreshClick;
                }
                break;
            case 183: // Controls\HudOverlay.2.xaml line 321
                {
                    global::Microsoft.UI.Xaml.Controls.Button element183 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element183).Click += this.OnDirectorReplayClick;
                }
                break;
            case 185: // Controls\HudOverlay.2.xaml line 329
                {
                    global::Microsoft.UI.Xaml.Controls.Button element185 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element185).Click += this.OnExitGameModeClick;
                }
                break;
            case 188: // Controls\HudOverlay.2.xaml line 341
                {
                    global::Microsoft.UI.Xaml.Controls.Button element188 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element188).Click += this.OnOpenLutStudioClick;
                }
                break;
            case 192: // Controls\HudOverlay.2.xaml line 354
                {
                    global::Microsoft.UI.Xaml.Controls.Button element192 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)element192).Click += this.OnMonitoringToolsClick;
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
            case 1: // Controls\HudOverlay.2.xaml line 1
                {
                    global::Microsoft.UI.Xaml.Controls.UserControl element1 = (global::Microsoft.UI.Xaml.Controls.UserControl)target;
                    HudOverlay_obj1_Bindings bindings = new HudOverlay_obj1_Bindings();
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

        private partial class HudOverlay_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IHudOverlay_Bindings
        {
            private global::SelvoNor.Controls.HudOverlay dataRoot;
            private bool initialized = false;
            private global::System.ComponentModel.INotifyPropertyChanged trackedRoot;
            private global::System.ComponentModel.INotifyPropertyChanged tracked_ViewModel;
            private long tokenDPC_ViewModel;

            // Fields for each control that has a binding.
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj101;
            private global::Microsoft.UI.Xaml.Controls.Button obj102;
            private global::Microsoft.UI.Xaml.Controls.PathIcon obj103;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj104;
            private global::Microsoft.UI.Xaml.Controls.Button obj105;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj106;
            private global::Microsoft.UI.Xaml.Controls.Button obj107;
            private global::Microsoft.UI.Xaml.Controls.Button obj108;
            private global::Microsoft.UI.Xaml.Controls.Button obj109;
            private global::Microsoft.UI.Xaml.Controls.Button obj110;
            private global::Microsoft.UI.Xaml.Controls.Button obj111;
            private global::Microsoft.UI.Xaml.Controls.Button obj112;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj115;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj116;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj117;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj118;
            private global::Microsoft.UI.Xaml.Controls.Border obj119;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj120;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj121;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj122;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj123;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj124;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj125;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj126;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj128;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj129;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj130;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj131;
            private global::Microsoft.UI.Xaml.Controls.Button obj132;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj133;
            private global::Microsoft.UI.Xaml.Controls.Button obj134;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj135;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj136;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj137;
            private global::Microsoft.UI.Xaml.Controls.Grid obj138;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj139;
            private global::Microsoft.UI.Xaml.Controls.Border obj140;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj141;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj142;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj143;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj144;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj145;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj146;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj147;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj148;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj149;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj150;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj151;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj152;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj153;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj154;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj155;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj156;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj157;
            private global::Microsoft.UI.Xaml.Controls.Button obj158;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj159;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj160;
            private global::Microsoft.UI.Xaml.Controls.Button obj161;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj162;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj163;
            private global::Microsoft.UI.Xaml.Controls.Button obj164;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj165;
            private global::Microsoft.UI.Xaml.Controls.Button obj166;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj167;
            private global::Microsoft.UI.Xaml.Controls.Button obj168;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj169;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj170;
            private global::Microsoft.UI.Xaml.Controls.Button obj171;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj172;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj173;
            private global::Microsoft.UI.Xaml.Controls.Button obj174;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj175;
            private global::Microsoft.UI.Xaml.Controls.Button obj176;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj177;
            private global::Microsoft.UI.Xaml.Controls.Button obj178;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj179;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj180;
            private global::Microsoft.UI.Xaml.Controls.Button obj181;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj182;
            private global::Microsoft.UI.Xaml.Controls.Button obj183;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj184;
            private global::Microsoft.UI.Xaml.Controls.Button obj185;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj186;
            private global::Microsoft.UI.Xaml.Controls.Grid obj187;
            private global::Microsoft.UI.Xaml.Controls.Button obj188;
            private global::Microsoft.UI.Xaml.Controls.PathIcon obj189;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj190;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj191;
            private global::Microsoft.UI.Xaml.Controls.Button obj192;

            public HudOverlay_obj1_Bindings()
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
                case 101: // Controls\HudOverlay.2.xaml line 22
                    this.obj101 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 102: // Controls\HudOverlay.2.xaml line 23
                    this.obj102 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 103: // Controls\HudOverlay.2.xaml line 28
                    this.obj103 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PathIcon>(target);
                    break;
                case 104: // Controls\HudOverlay.2.xaml line 29
                    this.obj104 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 105: // Controls\HudOverlay.2.xaml line 32
                    this.obj105 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 106: // Controls\HudOverlay.2.xaml line 36
                    this.obj106 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 107: // Controls\HudOverlay.2.xaml line 38
                    this.obj107 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 108: // Controls\HudOverlay.2.xaml line 45
                    this.obj108 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 109: // Controls\HudOverlay.2.xaml line 50
                    this.obj109 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 110: // Controls\HudOverlay.2.xaml line 55
                    this.obj110 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 111: // Controls\HudOverlay.2.xaml line 61
                    this.obj111 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 112: // Controls\HudOverlay.2.xaml line 67
                    this.obj112 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 115: // Controls\HudOverlay.2.xaml line 91
                    this.obj115 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 116: // Controls\HudOverlay.2.xaml line 92
                    this.obj116 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                    break;
                case 117: // Controls\HudOverlay.2.xaml line 95
                    this.obj117 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 118: // Controls\HudOverlay.2.xaml line 98
                    this.obj118 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 119: // Controls\HudOverlay.2.xaml line 105
                    this.obj119 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 120: // Controls\HudOverlay.2.xaml line 115
                    this.obj120 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 121: // Controls\HudOverlay.2.xaml line 116
                    this.obj121 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 122: // Controls\HudOverlay.2.xaml line 118
                    this.obj122 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 123: // Controls\HudOverlay.2.xaml line 121
                    this.obj123 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 124: // Controls\HudOverlay.2.xaml line 124
                    this.obj124 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 125: // Controls\HudOverlay.2.xaml line 127
                    this.obj125 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 126: // Controls\HudOverlay.2.xaml line 129
                    this.obj126 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 128: // Controls\HudOverlay.2.xaml line 145
                    this.obj128 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 129: // Controls\HudOverlay.2.xaml line 147
                    this.obj129 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 130: // Controls\HudOverlay.2.xaml line 148
                    this.obj130 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                    break;
                case 131: // Controls\HudOverlay.2.xaml line 151
                    this.obj131 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 132: // Controls\HudOverlay.2.xaml line 156
                    this.obj132 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 133: // Controls\HudOverlay.2.xaml line 160
                    this.obj133 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 134: // Controls\HudOverlay.2.xaml line 162
                    this.obj134 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 135: // Controls\HudOverlay.2.xaml line 165
                    this.obj135 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 136: // Controls\HudOverlay.2.xaml line 167
                    this.obj136 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 137: // Controls\HudOverlay.2.xaml line 172
                    this.obj137 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 138: // Controls\HudOverlay.2.xaml line 177
                    this.obj138 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    break;
                case 139: // Controls\HudOverlay.2.xaml line 184
                    this.obj139 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 140: // Controls\HudOverlay.2.xaml line 189
                    this.obj140 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 141: // Controls\HudOverlay.2.xaml line 192
                    this.obj141 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 142: // Controls\HudOverlay.2.xaml line 196
                    this.obj142 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 143: // Controls\HudOverlay.2.xaml line 199
                    this.obj143 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 144: // Controls\HudOverlay.2.xaml line 205
                    this.obj144 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 145: // Controls\HudOverlay.2.xaml line 207
                    this.obj145 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 146: // Controls\HudOverlay.2.xaml line 209
                    this.obj146 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 147: // Controls\HudOverlay.2.xaml line 212
                    this.obj147 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 148: // Controls\HudOverlay.2.xaml line 215
                    this.obj148 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 149: // Controls\HudOverlay.2.xaml line 217
                    this.obj149 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 150: // Controls\HudOverlay.2.xaml line 222
                    this.obj150 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 151: // Controls\HudOverlay.2.xaml line 223
                    this.obj151 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 152: // Controls\HudOverlay.2.xaml line 224
                    this.obj152 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 153: // Controls\HudOverlay.2.xaml line 227
                    this.obj153 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 154: // Controls\HudOverlay.2.xaml line 230
                    this.obj154 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 155: // Controls\HudOverlay.2.xaml line 235
                    this.obj155 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 156: // Controls\HudOverlay.2.xaml line 236
                    this.obj156 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 157: // Controls\HudOverlay.2.xaml line 239
                    this.obj157 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 158: // Controls\HudOverlay.2.xaml line 245
                    this.obj158 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 159: // Controls\HudOverlay.2.xaml line 249
                    this.obj159 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 160: // Controls\HudOverlay.2.xaml line 250
                    this.obj160 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 161: // Controls\HudOverlay.2.xaml line 253
                    this.obj161 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 162: // Controls\HudOverlay.2.xaml line 257
                    this.obj162 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 163: // Controls\HudOverlay.2.xaml line 258
                    this.obj163 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 164: // Controls\HudOverlay.2.xaml line 261
                    this.obj164 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 165: // Controls\HudOverlay.2.xaml line 263
                    this.obj165 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 166: // Controls\HudOverlay.2.xaml line 265
                    this.obj166 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 167: // Controls\HudOverlay.2.xaml line 269
                    this.obj167 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 168: // Controls\HudOverlay.2.xaml line 274
                    this.obj168 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 169: // Controls\HudOverlay.2.xaml line 278
                    this.obj169 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 170: // Controls\HudOverlay.2.xaml line 280
                    this.obj170 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 171: // Controls\HudOverlay.2.xaml line 283
                    this.obj171 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 172: // Controls\HudOverlay.2.xaml line 287
                    this.obj172 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 173: // Controls\HudOverlay.2.xaml line 289
                    this.obj173 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 174: // Controls\HudOverlay.2.xaml line 292
                    this.obj174 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 175: // Controls\HudOverlay.2.xaml line 296
                    this.obj175 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 176: // Controls\HudOverlay.2.xaml line 298
                    this.obj176 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 177: // Controls\HudOverlay.2.xaml line 302
                    this.obj177 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 178: // Controls\HudOverlay.2.xaml line 307
                    this.obj178 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 179: // Controls\HudOverlay.2.xaml line 311
                    this.obj179 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 180: // Controls\HudOverlay.2.xaml line 313
                    this.obj180 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 181: // Controls\HudOverlay.2.xaml line 317
                    this.obj181 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 182: // Controls\HudOverlay.2.xaml line 319
                    this.obj182 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 183: // Controls\HudOverlay.2.xaml line 321
                    this.obj183 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 184: // Controls\HudOverlay.2.xaml line 325
                    this.obj184 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 185: // Controls\HudOverlay.2.xaml line 329
                    this.obj185 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 186: // Controls\HudOverlay.2.xaml line 332
                    this.obj186 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 187: // Controls\HudOverlay.2.xaml line 335
                    this.obj187 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    break;
                case 188: // Controls\HudOverlay.2.xaml line 341
                    this.obj188 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 189: // Controls\HudOverlay.2.xaml line 346
                    this.obj189 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PathIcon>(target);
                    break;
                case 190: // Controls\HudOverlay.2.xaml line 347
                    this.obj190 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 191: // Controls\HudOverlay.2.xaml line 349
                    this.obj191 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                    break;
                case 192: // Controls\HudOverlay.2.xaml line 354
                    this.obj192 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                default:
                    break;
                }
            }

            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }

            // IHudOverlay_Bindings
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
                this.Update_1();
                this.Update_2();
                this.Update_3();
                this.Update_4();
                this.Update_5();
                this.Update_6();
                this.Update_7();
                this.Update_8();
                this.Update_9();
                this.Update_10();
                this.Update_11();
                this.Update_12();
                this.Update_13();
                this.Update_14();
                this.Update_15();
                this.Update_16();
                this.Update_17();
                this.Update_18();
                this.Update_19();
                this.Update_20();
                this.Update_21();
                this.Update_22();
                this.Update_23();
                this.Update_24();
                this.Update_25();
                this.Update_26();
                this.Update_27();
                this.Update_28();
                this.Update_29();
                this.Update_30();
                this.Update_31();
                this.Update_32();
                this.Update_33();
                this.Update_34();
                this.Update_35();
                this.Update_36();
                this.Update_37();
                this.Update_38();
                this.Update_39();
                this.Update_40();
                this.Update_41();
                this.Update_42();
                this.Update_43();
                this.Update_44();
                this.Update_45();
                this.Update_46();
                this.Update_47();
                this.Update_48();
                this.Update_49();
                this.Update_50();
                this.Update_51();
                this.Update_52();
                this.Update_53();
                this.Update_54();
                this.Update_55();
                this.Update_56();
                this.Update_57();
                this.Update_58();
                this.Update_59();
                this.Update_60();
                this.Update_61();
                this.Update_62();
                this.Update_63();
                this.Update_64();
                this.Update_65();
                this.Update_66();
                this.Update_67();
                this.Update_68();
                this.Update_69();
                this.Update_70();
                this.Update_71();
                this.Update_72();
                this.Update_73();
                this.Update_74();
                this.Update_75();
                this.Update_76();
                this.Update_77();
                this.Update_78();
                this.Update_79();
                this.Update_80();
                this.Update_81();
                this.Update_82();
                this.Update_83();
                this.Update_84();
                this.Update_85();
                this.Update_86();
                this.Update_87();
                this.Update_88();
                this.Update_89();
                this.Update_90();
                this.Update_91();
                this.Update_92();
                this.Update_93();
                this.Update_94();
                this.Update_95();
                this.Update_96();
                this.Update_97();
                this.Update_98();
                this.Update_99();
                this.Update_100();
                this.Update_101();
                this.Update_102();
                this.Update_103();
                this.Update_104();
                this.Update_105();
                this.Update_106();
                this.Update_107();
                this.Update_108();
                this.Update_109();
                this.Update_110();
                this.Update_111();
                this.Update_112();
                this.Update_113();
                this.Update_114();
                this.Update_115();
                this.Update_116();
                this.Update_117();
                this.Update_118();
                this.Update_119();
                this.Update_120();
                this.Update_121();
                this.Update_122();
                this.Update_123();
                this.Update_124();
                this.Update_125();
                this.Update_126();
                this.Update_127();
                this.Update_128();
                this.Update_129();
                this.Update_130();
                this.Update_131();
                this.Update_132();
                this.Update_133();
                this.Update_134();
                this.Update_135();
                this.Update_136();
                this.Update_137();
                this.Update_138();
                this.Update_139();
                this.Update_140();
                this.Update_141();
                this.Update_142();
                this.Update_143();
                this.Update_144();
                this.Update_145();
                this.Update_146();
                this.Update_147();
                this.Update_148();
                this.Update_149();
                this.Update_150();
                this.Update_151();
                this.initialized = true;
            }

            public void StopTracking()
            {
                if (this.trackedRoot != null)
                {
                    this.trackedRoot.PropertyChanged -= this.PropertyChanged_;
                    this.trackedRoot = null;
                }
                this.Track_ViewModel(null);
                if (this.tokenDPC_ViewModel != 0)
                {
                    this.dataRoot.UnregisterPropertyChangedCallback(global::SelvoNor.Controls.HudOverlay.ViewModelProperty, this.tokenDPC_ViewModel);
                    this.tokenDPC_ViewModel = 0;
                }
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public void SetDataRoot(global::SelvoNor.Controls.HudOverlay newDataRoot)
            {
                this.dataRoot = newDataRoot;
            }

            private void StartTracking()
            {
                this.StopTracking();
                this.trackedRoot = (object)this.dataRoot as global::System.ComponentModel.INotifyPropertyChanged;
                if (this.trackedRoot != null)
                    this.trackedRoot.PropertyChanged += this.PropertyChanged_;
                this.Track_ViewModel((object)this.dataRoot.ViewModel as global::System.ComponentModel.INotifyPropertyChanged);
                this.tokenDPC_ViewModel = this.dataRoot.RegisterPropertyChangedCallback(global::SelvoNor.Controls.HudOverlay.ViewModelProperty, this.DependencyPropertyChanged_ViewModel);
            }

            private void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (this.dataRoot == null)
                    return;
                string propName = e.PropertyName;
                bool all = string.IsNullOrEmpty(propName);
                if (all || propName == "ViewModel")
                    this.Track_ViewModel((object)this.dataRoot.ViewModel as global::System.ComponentModel.INotifyPropertyChanged);
                if (all || propName == "AudioIcon")
                {
                    this.Update_85();
                    this.Update_102();
                }
                if (all || propName == "CanTakeScreenshot")
                {
                    this.Update_11();
                }
                if (all || propName == "CompactStatsPadding")
                {
                    this.Update_37();
                }
                if (all || propName == "DeviceNameText")
                {
                    this.Update_53();
                    this.Update_54();
                    this.Update_55();
                }
                if (all || propName == "DirectorHighlightText")
                {
                    this.Update_23();
                    this.Update_24();
                    this.Update_125();
                    this.Update_126();
                    this.Update_127();
                }
                if (all || propName == "DirectorOutputStatusText")
                {
                    this.Update_65();
                }
                if (all || propName == "DirectorReplayText")
                {
                    this.Update_26();
                    this.Update_27();
                    this.Update_136();
                    this.Update_137();
                    this.Update_138();
                }
                if (all || propName == "DirectorReviewText")
                {
                    this.Update_19();
                    this.Update_20();
                    this.Update_21();
                    this.Update_121();
                    this.Update_122();
                    this.Update_123();
                }
                if (all || propName == "DirectorReviewVisibility")
                {
                    this.Update_14();
                    this.Update_18();
                    this.Update_22();
                    this.Update_25();
                    this.Update_66();
                    this.Update_106();
                    this.Update_120();
                    this.Update_124();
                    this.Update_135();
                }
                if (all || propName == "DirectorToolsText")
                {
                    this.Update_15();
                    this.Update_16();
                    this.Update_17();
                    this.Update_107();
                    this.Update_108();
                    this.Update_109();
                }
                if (all || propName == "ExitFullscreenBtnText")
                {
                    this.Update_28();
                    this.Update_29();
                    this.Update_139();
                    this.Update_140();
                    this.Update_141();
                }
                if (all || propName == "ExtendCountdownText")
                {
                    this.Update_47();
                    this.Update_94();
                }
                if (all || propName == "ExtendCountdownVisibility")
                {
                    this.Update_48();
                    this.Update_95();
                }
                if (all || propName == "FitFillIcon")
                {
                    this.Update_59();
                }
                if (all || propName == "FitFillTooltip")
                {
                    this.Update_57();
                    this.Update_58();
                }
                if (all || propName == "FourKBadgeText")
                {
                    this.Update_70();
                }
                if (all || propName == "FourKBadgeVisibility")
                {
                    this.Update_69();
                }
                if (all || propName == "FpsColor")
                {
                    this.Update_34();
                    this.Update_41();
                    this.Update_71();
                }
                if (all || propName == "FpsDisplay")
                {
                    this.Update_33();
                    this.Update_40();
                    this.Update_72();
                }
                if (all || propName == "FullHudMonitoringVisibility")
                {
                    this.Update_149();
                }
                if (all || propName == "GameTimerVisibility")
                {
                    this.Update_82();
                }
                if (all || propName == "HealthDetailText")
                {
                    this.Update_90();
                }
                if (all || propName == "HealthGradeColor")
                {
                    this.Update_36();
                    this.Update_88();
                }
                if (all || propName == "HealthGradeText")
                {
                    this.Update_35();
                    this.Update_89();
                }
                if (all || propName == "HighlightButtonForeground")
                {
                    this.Update_113();
                }
                if (all || propName == "HighlightButtonIcon")
                {
                    this.Update_112();
                }
                if (all || propName == "HighlightStatusColor")
                {
                    this.Update_92();
                }
                if (all || propName == "HighlightStatusText")
                {
                    this.Update_46();
                    this.Update_93();
                }
                if (all || propName == "HighlightToggleBtnText")
                {
                    this.Update_114();
                }
                if (all || propName == "HudSpacing3")
                {
                    this.Update_38();
                    this.Update_67();
                }
                if (all || propName == "HudSpacing5")
                {
                    this.Update_50();
                    this.Update_77();
                    this.Update_81();
                    this.Update_84();
                }
                if (all || propName == "HudSpacing6")
                {
                    this.Update_49();
                    this.Update_76();
                    this.Update_91();
                }
                if (all || propName == "HudSpacing8")
                {
                    this.Update_0();
                    this.Update_30();
                }
                if (all || propName == "IsSingleViewMode")
                {
                    this.Update_143();
                    this.Update_148();
                }
                if (all || propName == "LatencyColor")
                {
                    this.Update_43();
                    this.Update_73();
                }
                if (all || propName == "LatencyDisplay")
                {
                    this.Update_42();
                    this.Update_75();
                }
                if (all || propName == "LatencyVisibility")
                {
                    this.Update_74();
                }
                if (all || propName == "LutStudioBtnText")
                {
                    this.Update_2();
                    this.Update_3();
                    this.Update_5();
                    this.Update_146();
                }
                if (all || propName == "ModeStatusColor")
                {
                    this.Update_45();
                    this.Update_86();
                }
                if (all || propName == "ModeStatusText")
                {
                    this.Update_44();
                    this.Update_87();
                }
                if (all || propName == "MonitoringToolsText")
                {
                    this.Update_7();
                    this.Update_8();
                    this.Update_9();
                    this.Update_150();
                    this.Update_151();
                }
                if (all || propName == "MuteButtonText")
                {
                    this.Update_100();
                    this.Update_101();
                    this.Update_103();
                }
                if (all || propName == "PinModeColor")
                {
                    this.Update_62();
                    this.Update_64();
                }
                if (all || propName == "PinModeIcon")
                {
                    this.Update_61();
                }
                if (all || propName == "PinModeLabel")
                {
                    this.Update_60();
                    this.Update_63();
                }
                if (all || propName == "RecordButtonText")
                {
                    this.Update_96();
                    this.Update_97();
                    this.Update_99();
                }
                if (all || propName == "RecordIconGlyph")
                {
                    this.Update_98();
                }
                if (all || propName == "RecordingVisibility")
                {
                    this.Update_78();
                }
                if (all || propName == "RefreshBtnText")
                {
                    this.Update_134();
                }
                if (all || propName == "ResolutionFourCC")
                {
                    this.Update_39();
                    this.Update_68();
                }
                if (all || propName == "Row3LeftColor")
                {
                    this.Update_118();
                }
                if (all || propName == "Row3LeftIcon")
                {
                    this.Update_117();
                }
                if (all || propName == "Row3LeftText")
                {
                    this.Update_119();
                }
                if (all || propName == "ScreenshotBtnText")
                {
                    this.Update_12();
                    this.Update_13();
                    this.Update_105();
                }
                if (all || propName == "SignalDotColor")
                {
                    this.Update_31();
                    this.Update_51();
                }
                if (all || propName == "SignalStatusAutomationName")
                {
                    this.Update_32();
                    this.Update_52();
                }
                if (all || propName == "SingleViewToolScope")
                {
                    this.Update_111();
                    this.Update_116();
                    this.Update_129();
                    this.Update_144();
                }
                if (all || propName == "SingleViewVisibility")
                {
                    this.Update_1();
                    this.Update_6();
                    this.Update_10();
                    this.Update_56();
                    this.Update_104();
                    this.Update_110();
                    this.Update_115();
                    this.Update_128();
                }
                if (all || propName == "SwitchModeColor")
                {
                    this.Update_131();
                }
                if (all || propName == "SwitchModeIcon")
                {
                    this.Update_130();
                }
                if (all || propName == "SwitchModeText")
                {
                    this.Update_132();
                }
                if (all || propName == "ViewModel")
                {
                    this.Update_79();
                    this.Update_80();
                    this.Update_83();
                    this.Update_147();
                }
            }

            private void Track_ViewModel(global::System.ComponentModel.INotifyPropertyChanged source)
            {
                if (ReferenceEquals(source, this.tracked_ViewModel))
                    return;
                if (this.tracked_ViewModel != null)
                    this.tracked_ViewModel.PropertyChanged -= this.PropertyChanged_ViewModel;
                this.tracked_ViewModel = source;
                if (source != null)
                    source.PropertyChanged += this.PropertyChanged_ViewModel;
            }

            private void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (this.dataRoot == null)
                    return;
                string propName = e.PropertyName;
                bool all = string.IsNullOrEmpty(propName);
                if (all || propName == "GameTimerDisplay")
                {
                    this.Update_83();
                }
                if (all || propName == "LightStudioNewOpacity")
                {
                    this.Update_147();
                }
                if (all || propName == "RecordingDuration")
                {
                    this.Update_79();
                }
                if (all || propName == "RecordingFileSize")
                {
                    this.Update_80();
                }
            }

            private void DependencyPropertyChanged_ViewModel(global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop)
            {
                this.PropertyChanged_(sender, new global::System.ComponentModel.PropertyChangedEventArgs("ViewModel"));
            }

            // Spacing="{x:Bind HudSpacing8, Mode=OneWay}"
            private void Update_0()
            {
                if (this.obj101 == null)
                    return;
                object value = dataRoot.HudSpacing8;
                this.obj101.Spacing = ConvertValue(value, this.obj101.Spacing);
            }

            // Visibility="{x:Bind SingleViewVisibility, Mode=OneWay}"
            private void Update_1()
            {
                if (this.obj102 == null)
                    return;
                object value = dataRoot.SingleViewVisibility;
                this.obj102.Visibility = ConvertValue(value, this.obj102.Visibility);
            }

            // AutomationProperties.Name="{x:Bind LutStudioBtnText, Mode=OneWay}"
            private void Update_2()
            {
                if (this.obj102 == null)
                    return;
                object value = dataRoot.LutStudioBtnText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj102, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj102)));
            }

            // ToolTipService.ToolTip="{x:Bind LutStudioBtnText, Mode=OneWay}"
            private void Update_3()
            {
                if (this.obj102 == null)
                    return;
                object value = dataRoot.LutStudioBtnText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj102, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj102)));
            }

            // Data="{x:Bind FullscreenLightStudioIconGeometry, Mode=OneTime}"
            private void Update_4()
            {
                if (this.obj103 == null)
                    return;
                object value = dataRoot.FullscreenLightStudioIconGeometry;
                this.obj103.Data = ConvertValue(value, this.obj103.Data);
            }

            // Text="{x:Bind LutStudioBtnText, Mode=OneWay}"
            private void Update_5()
            {
                if (this.obj104 == null)
                    return;
                object value = dataRoot.LutStudioBtnText;
                this.obj104.Text = ConvertValue(value, this.obj104.Text);
            }

            // Visibility="{x:Bind SingleViewVisibility, Mode=OneWay}"
            private void Update_6()
            {
                if (this.obj105 == null)
                    return;
                object value = dataRoot.SingleViewVisibility;
                this.obj105.Visibility = ConvertValue(value, this.obj105.Visibility);
            }

            // AutomationProperties.Name="{x:Bind MonitoringToolsText, Mode=OneWay}"
            private void Update_7()
            {
                if (this.obj105 == null)
                    return;
                object value = dataRoot.MonitoringToolsText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj105, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj105)));
            }

            // ToolTipService.ToolTip="{x:Bind MonitoringToolsText, Mode=OneWay}"
            private void Update_8()
            {
                if (this.obj105 == null)
                    return;
                object value = dataRoot.MonitoringToolsText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj105, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj105)));
            }

            // Text="{x:Bind MonitoringToolsText, Mode=OneWay}"
            private void Update_9()
            {
                if (this.obj106 == null)
                    return;
                object value = dataRoot.MonitoringToolsText;
                this.obj106.Text = ConvertValue(value, this.obj106.Text);
            }

            // Visibility="{x:Bind SingleViewVisibility, Mode=OneWay}"
            private void Update_10()
            {
                if (this.obj107 == null)
                    return;
                object value = dataRoot.SingleViewVisibility;
                this.obj107.Visibility = ConvertValue(value, this.obj107.Visibility);
            }

            // IsEnabled="{x:Bind CanTakeScreenshot, Mode=OneWay}"
            private void Update_11()
            {
                if (this.obj107 == null)
                    return;
                object value = dataRoot.CanTakeScreenshot;
                this.obj107.IsEnabled = ConvertValue(value, this.obj107.IsEnabled);
            }

            // AutomationProperties.Name="{x:Bind ScreenshotBtnText, Mode=OneWay}"
            private void Update_12()
            {
                if (this.obj107 == null)
                    return;
                object value = dataRoot.ScreenshotBtnText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj107, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj107)));
            }

            // ToolTipService.ToolTip="{x:Bind ScreenshotBtnText, Mode=OneWay}"
            private void Update_13()
            {
                if (this.obj107 == null)
                    return;
                object value = dataRoot.ScreenshotBtnText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj107, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj107)));
            }

            // Visibility="{x:Bind DirectorReviewVisibility, Mode=OneWay}"
            private void Update_14()
            {
                if (this.obj108 == null)
                    return;
                object value = dataRoot.DirectorReviewVisibility;
                this.obj108.Visibility = ConvertValue(value, this.obj108.Visibility);
            }

            // Content="{x:Bind DirectorToolsText, Mode=OneWay}"
            private void Update_15()
            {
                if (this.obj108 == null)
                    return;
                object value = dataRoot.DirectorToolsText;
                this.obj108.Content = ConvertValue(value, this.obj108.Content);
            }

            // AutomationProperties.Name="{x:Bind DirectorToolsText, Mode=OneWay}"
            private void Update_16()
            {
                if (this.obj108 == null)
                    return;
                object value = dataRoot.DirectorToolsText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj108, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj108)));
            }

            // ToolTipService.ToolTip="{x:Bind DirectorToolsText, Mode=OneWay}"
            private void Update_17()
            {
                if (this.obj108 == null)
                    return;
                object value = dataRoot.DirectorToolsText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj108, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj108)));
            }

            // Visibility="{x:Bind DirectorReviewVisibility, Mode=OneWay}"
            private void Update_18()
            {
                if (this.obj109 == null)
                    return;
                object value = dataRoot.DirectorReviewVisibility;
                this.obj109.Visibility = ConvertValue(value, this.obj109.Visibility);
            }

            // Content="{x:Bind DirectorReviewText, Mode=OneWay}"
            private void Update_19()
            {
                if (this.obj109 == null)
                    return;
                object value = dataRoot.DirectorReviewText;
                this.obj109.Content = ConvertValue(value, this.obj109.Content);
            }

            // AutomationProperties.Name="{x:Bind DirectorReviewText, Mode=OneWay}"
            private void Update_20()
            {
                if (this.obj109 == null)
                    return;
                object value = dataRoot.DirectorReviewText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj109, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj109)));
            }

            // ToolTipService.ToolTip="{x:Bind DirectorReviewText, Mode=OneWay}"
            private void Update_21()
            {
                if (this.obj109 == null)
                    return;
                object value = dataRoot.DirectorReviewText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj109, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj109)));
            }

            // Visibility="{x:Bind DirectorReviewVisibility, Mode=OneWay}"
            private void Update_22()
            {
                if (this.obj110 == null)
                    return;
                object value = dataRoot.DirectorReviewVisibility;
                this.obj110.Visibility = ConvertValue(value, this.obj110.Visibility);
            }

            // AutomationProperties.Name="{x:Bind DirectorHighlightText, Mode=OneWay}"
            private void Update_23()
            {
                if (this.obj110 == null)
                    return;
                object value = dataRoot.DirectorHighlightText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj110, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj110)));
            }

            // ToolTipService.ToolTip="{x:Bind DirectorHighlightText, Mode=OneWay}"
            private void Update_24()
            {
                if (this.obj110 == null)
                    return;
                object value = dataRoot.DirectorHighlightText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj110, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj110)));
            }

            // Visibility="{x:Bind DirectorReviewVisibility, Mode=OneWay}"
            private void Update_25()
            {
                if (this.obj111 == null)
                    return;
                object value = dataRoot.DirectorReviewVisibility;
                this.obj111.Visibility = ConvertValue(value, this.obj111.Visibility);
            }

            // AutomationProperties.Name="{x:Bind DirectorReplayText, Mode=OneWay}"
            private void Update_26()
            {
                if (this.obj111 == null)
                    return;
                object value = dataRoot.DirectorReplayText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj111, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj111)));
            }

            // ToolTipService.ToolTip="{x:Bind DirectorReplayText, Mode=OneWay}"
            private void Update_27()
            {
                if (this.obj111 == null)
                    return;
                object value = dataRoot.DirectorReplayText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj111, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj111)));
            }

            // AutomationProperties.Name="{x:Bind ExitFullscreenBtnText, Mode=OneWay}"
            private void Update_28()
            {
                if (this.obj112 == null)
                    return;
                object value = dataRoot.ExitFullscreenBtnText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj112, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj112)));
            }

            // ToolTipService.ToolTip="{x:Bind ExitFullscreenBtnText, Mode=OneWay}"
            private void Update_29()
            {
                if (this.obj112 == null)
                    return;
                object value = dataRoot.ExitFullscreenBtnText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj112, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj112)));
            }

            // Spacing="{x:Bind HudSpacing8, Mode=OneWay}"
            private void Update_30()
            {
                if (this.obj115 == null)
                    return;
                object value = dataRoot.HudSpacing8;
                this.obj115.Spacing = ConvertValue(value, this.obj115.Spacing);
            }

            // Fill="{x:Bind SignalDotColor, Mode=OneWay}"
            private void Update_31()
            {
                if (this.obj116 == null)
                    return;
                object value = dataRoot.SignalDotColor;
                this.obj116.Fill = ConvertValue(value, this.obj116.Fill);
            }

            // AutomationProperties.Name="{x:Bind SignalStatusAutomationName, Mode=OneWay}"
            private void Update_32()
            {
                if (this.obj116 == null)
                    return;
                object value = dataRoot.SignalStatusAutomationName;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj116, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj116)));
            }

            // Text="{x:Bind FpsDisplay, Mode=OneWay}"
            private void Update_33()
            {
                if (this.obj117 == null)
                    return;
                object value = dataRoot.FpsDisplay;
                this.obj117.Text = ConvertValue(value, this.obj117.Text);
            }

            // Foreground="{x:Bind FpsColor, Mode=OneWay}"
            private void Update_34()
            {
                if (this.obj117 == null)
                    return;
                object value = dataRoot.FpsColor;
                this.obj117.Foreground = ConvertValue(value, this.obj117.Foreground);
            }

            // Text="{x:Bind HealthGradeText, Mode=OneWay}"
            private void Update_35()
            {
                if (this.obj118 == null)
                    return;
                object value = dataRoot.HealthGradeText;
                this.obj118.Text = ConvertValue(value, this.obj118.Text);
            }

            // Foreground="{x:Bind HealthGradeColor, Mode=OneWay}"
            private void Update_36()
            {
                if (this.obj118 == null)
                    return;
                object value = dataRoot.HealthGradeColor;
                this.obj118.Foreground = ConvertValue(value, this.obj118.Foreground);
            }

            // Padding="{x:Bind CompactStatsPadding, Mode=OneWay}"
            private void Update_37()
            {
                if (this.obj119 == null)
                    return;
                object value = dataRoot.CompactStatsPadding;
                this.obj119.Padding = ConvertValue(value, this.obj119.Padding);
            }

            // Spacing="{x:Bind HudSpacing3, Mode=OneWay}"
            private void Update_38()
            {
                if (this.obj120 == null)
                    return;
                object value = dataRoot.HudSpacing3;
                this.obj120.Spacing = ConvertValue(value, this.obj120.Spacing);
            }

            // Text="{x:Bind ResolutionFourCC, Mode=OneWay}"
            private void Update_39()
            {
                if (this.obj121 == null)
                    return;
                object value = dataRoot.ResolutionFourCC;
                this.obj121.Text = ConvertValue(value, this.obj121.Text);
            }

            // Text="{x:Bind FpsDisplay, Mode=OneWay}"
            private void Update_40()
            {
                if (this.obj122 == null)
                    return;
                object value = dataRoot.FpsDisplay;
                this.obj122.Text = ConvertValue(value, this.obj122.Text);
            }

            // Foreground="{x:Bind FpsColor, Mode=OneWay}"
            private void Update_41()
            {
                if (this.obj122 == null)
                    return;
                object value = dataRoot.FpsColor;
                this.obj122.Foreground = ConvertValue(value, this.obj122.Foreground);
            }

            // Text="{x:Bind LatencyDisplay, Mode=OneWay}"
            private void Update_42()
            {
                if (this.obj123 == null)
                    return;
                object value = dataRoot.LatencyDisplay;
                this.obj123.Text = ConvertValue(value, this.obj123.Text);
            }

            // Foreground="{x:Bind LatencyColor, Mode=OneWay}"
            private void Update_43()
            {
                if (this.obj123 == null)
                    return;
                object value = dataRoot.LatencyColor;
                this.obj123.Foreground = ConvertValue(value, this.obj123.Foreground);
            }

            // Text="{x:Bind ModeStatusText, Mode=OneWay}"
            private void Update_44()
            {
                if (this.obj124 == null)
                    return;
                object value = dataRoot.ModeStatusText;
                this.obj124.Text = ConvertValue(value, this.obj124.Text);
            }

            // Foreground="{x:Bind ModeStatusColor, Mode=OneWay}"
            private void Update_45()
            {
                if (this.obj124 == null)
                    return;
                object value = dataRoot.ModeStatusColor;
                this.obj124.Foreground = ConvertValue(value, this.obj124.Foreground);
            }

            // Text="{x:Bind HighlightStatusText, Mode=OneWay}"
            private void Update_46()
            {
                if (this.obj125 == null)
                    return;
                object value = dataRoot.HighlightStatusText;
                this.obj125.Text = ConvertValue(value, this.obj125.Text);
            }

            // Text="{x:Bind ExtendCountdownText, Mode=OneWay}"
            private void Update_47()
            {
                if (this.obj126 == null)
                    return;
                object value = dataRoot.ExtendCountdownText;
                this.obj126.Text = ConvertValue(value, this.obj126.Text);
            }

            // Visibility="{x:Bind ExtendCountdownVisibility, Mode=OneWay}"
            private void Update_48()
            {
                if (this.obj126 == null)
                    return;
                object value = dataRoot.ExtendCountdownVisibility;
                this.obj126.Visibility = ConvertValue(value, this.obj126.Visibility);
            }

            // Spacing="{x:Bind HudSpacing6, Mode=OneWay}"
            private void Update_49()
            {
                if (this.obj128 == null)
                    return;
                object value = dataRoot.HudSpacing6;
                if (value == null)
                    value = "5";
                this.obj128.Spacing = ConvertValue(value, this.obj128.Spacing);
            }

            // Spacing="{x:Bind HudSpacing5, Mode=OneWay}"
            private void Update_50()
            {
                if (this.obj129 == null)
                    return;
                object value = dataRoot.HudSpacing5;
                if (value == null)
                    value = "5";
                this.obj129.Spacing = ConvertValue(value, this.obj129.Spacing);
            }

            // Fill="{x:Bind SignalDotColor, Mode=OneWay}"
            private void Update_51()
            {
                if (this.obj130 == null)
                    return;
                object value = dataRoot.SignalDotColor;
                this.obj130.Fill = ConvertValue(value, this.obj130.Fill);
            }

            // AutomationProperties.Name="{x:Bind SignalStatusAutomationName, Mode=OneWay}"
            private void Update_52()
            {
                if (this.obj130 == null)
                    return;
                object value = dataRoot.SignalStatusAutomationName;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj130, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj130)));
            }

            // Text="{x:Bind DeviceNameText, Mode=OneWay}"
            private void Update_53()
            {
                if (this.obj131 == null)
                    return;
                object value = dataRoot.DeviceNameText;
                this.obj131.Text = ConvertValue(value, this.obj131.Text);
            }

            // AutomationProperties.Name="{x:Bind DeviceNameText, Mode=OneWay}"
            private void Update_54()
            {
                if (this.obj131 == null)
                    return;
                object value = dataRoot.DeviceNameText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj131, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj131)));
            }

            // ToolTipService.ToolTip="{x:Bind DeviceNameText, Mode=OneWay}"
            private void Update_55()
            {
                if (this.obj131 == null)
                    return;
                object value = dataRoot.DeviceNameText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj131, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj131)));
            }

            // Visibility="{x:Bind SingleViewVisibility, Mode=OneWay}"
            private void Update_56()
            {
                if (this.obj132 == null)
                    return;
                object value = dataRoot.SingleViewVisibility;
                this.obj132.Visibility = ConvertValue(value, this.obj132.Visibility);
            }

            // AutomationProperties.Name="{x:Bind FitFillTooltip, Mode=OneWay}"
            private void Update_57()
            {
                if (this.obj132 == null)
                    return;
                object value = dataRoot.FitFillTooltip;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj132, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj132)));
            }

            // ToolTipService.ToolTip="{x:Bind FitFillTooltip, Mode=OneWay}"
            private void Update_58()
            {
                if (this.obj132 == null)
                    return;
                object value = dataRoot.FitFillTooltip;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj132, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj132)));
            }

            // Glyph="{x:Bind FitFillIcon, Mode=OneWay}"
            private void Update_59()
            {
                if (this.obj133 == null)
                    return;
                object value = dataRoot.FitFillIcon;
                this.obj133.Glyph = ConvertValue(value, this.obj133.Glyph);
            }

            // AutomationProperties.Name="{x:Bind PinModeLabel, Mode=OneWay}"
            private void Update_60()
            {
                if (this.obj134 == null)
                    return;
                object value = dataRoot.PinModeLabel;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj134, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj134)));
            }

            // Glyph="{x:Bind PinModeIcon, Mode=OneWay}"
            private void Update_61()
            {
                if (this.obj135 == null)
                    return;
                object value = dataRoot.PinModeIcon;
                this.obj135.Glyph = ConvertValue(value, this.obj135.Glyph);
            }

            // Foreground="{x:Bind PinModeColor, Mode=OneWay}"
            private void Update_62()
            {
                if (this.obj135 == null)
                    return;
                object value = dataRoot.PinModeColor;
                this.obj135.Foreground = ConvertValue(value, this.obj135.Foreground);
            }

            // Text="{x:Bind PinModeLabel, Mode=OneWay}"
            private void Update_63()
            {
                if (this.obj136 == null)
                    return;
                object value = dataRoot.PinModeLabel;
                this.obj136.Text = ConvertValue(value, this.obj136.Text);
            }

            // Foreground="{x:Bind PinModeColor, Mode=OneWay}"
            private void Update_64()
            {
                if (this.obj136 == null)
                    return;
                object value = dataRoot.PinModeColor;
                this.obj136.Foreground = ConvertValue(value, this.obj136.Foreground);
            }

            // Text="{x:Bind DirectorOutputStatusText, Mode=OneWay}"
            private void Update_65()
            {
                if (this.obj137 == null)
                    return;
                object value = dataRoot.DirectorOutputStatusText;
                this.obj137.Text = ConvertValue(value, this.obj137.Text);
            }

            // Visibility="{x:Bind DirectorReviewVisibility, Mode=OneWay}"
            private void Update_66()
            {
                if (this.obj137 == null)
                    return;
                object value = dataRoot.DirectorReviewVisibility;
                this.obj137.Visibility = ConvertValue(value, this.obj137.Visibility);
            }

            // ColumnSpacing="{x:Bind HudSpacing3, Mode=OneWay}"
            private void Update_67()
            {
                if (this.obj138 == null)
                    return;
                object value = dataRoot.HudSpacing3;
                if (value == null)
                    value = "3";
                this.obj138.ColumnSpacing = ConvertValue(value, this.obj138.ColumnSpacing);
            }

            // Text="{x:Bind ResolutionFourCC, Mode=OneWay}"
            private void Update_68()
            {
                if (this.obj139 == null)
                    return;
                object value = dataRoot.ResolutionFourCC;
                this.obj139.Text = ConvertValue(value, this.obj139.Text);
            }

            // Visibility="{x:Bind FourKBadgeVisibility, Mode=OneWay}"
            private void Update_69()
            {
                if (this.obj140 == null)
                    return;
                object value = dataRoot.FourKBadgeVisibility;
                this.obj140.Visibility = ConvertValue(value, this.obj140.Visibility);
            }

            // Text="{x:Bind FourKBadgeText, Mode=OneWay}"
            private void Update_70()
            {
                if (this.obj141 == null)
                    return;
                object value = dataRoot.FourKBadgeText;
                this.obj141.Text = ConvertValue(value, this.obj141.Text);
            }

            // Foreground="{x:Bind FpsColor, Mode=OneWay}"
            private void Update_71()
            {
                if (this.obj142 == null)
                    return;
                object value = dataRoot.FpsColor;
                this.obj142.Foreground = ConvertValue(value, this.obj142.Foreground);
            }

            // Text="{x:Bind FpsDisplay, Mode=OneWay}"
            private void Update_72()
            {
                if (this.obj142 == null)
                    return;
                object value = dataRoot.FpsDisplay;
                this.obj142.Text = ConvertValue(value, this.obj142.Text);
            }

            // Foreground="{x:Bind LatencyColor, Mode=OneWay}"
            private void Update_73()
            {
                if (this.obj143 == null)
                    return;
                object value = dataRoot.LatencyColor;
                this.obj143.Foreground = ConvertValue(value, this.obj143.Foreground);
            }

            // Visibility="{x:Bind LatencyVisibility, Mode=OneWay}"
            private void Update_74()
            {
                if (this.obj143 == null)
                    return;
                object value = dataRoot.LatencyVisibility;
                this.obj143.Visibility = ConvertValue(value, this.obj143.Visibility);
            }

            // Text="{x:Bind LatencyDisplay, Mode=OneWay}"
            private void Update_75()
            {
                if (this.obj143 == null)
                    return;
                object value = dataRoot.LatencyDisplay;
                this.obj143.Text = ConvertValue(value, this.obj143.Text);
            }

            // Spacing="{x:Bind HudSpacing6, Mode=OneWay}"
            private void Update_76()
            {
                if (this.obj144 == null)
                    return;
                object value = dataRoot.HudSpacing6;
                if (value == null)
                    value = "5";
                this.obj144.Spacing = ConvertValue(value, this.obj144.Spacing);
            }

            // Spacing="{x:Bind HudSpacing5, Mode=OneWay}"
            private void Update_77()
            {
                if (this.obj145 == null)
                    return;
                object value = dataRoot.HudSpacing5;
                if (value == null)
                    value = "3";
                this.obj145.Spacing = ConvertValue(value, this.obj145.Spacing);
            }

            // Visibility="{x:Bind RecordingVisibility, Mode=OneWay}"
            private void Update_78()
            {
                if (this.obj145 == null)
                    return;
                object value = dataRoot.RecordingVisibility;
                this.obj145.Visibility = ConvertValue(value, this.obj145.Visibility);
            }

            // Text="{x:Bind ViewModel.RecordingDuration, Mode=OneWay}"
            private void Update_79()
            {
                if (this.obj146 == null)
                    return;
                object value = dataRoot.ViewModel?.RecordingDuration;
                this.obj146.Text = ConvertValue(value, this.obj146.Text);
            }

            // Text="{x:Bind ViewModel.RecordingFileSize, Mode=OneWay}"
            private void Update_80()
            {
                if (this.obj147 == null)
                    return;
                object value = dataRoot.ViewModel?.RecordingFileSize;
                this.obj147.Text = ConvertValue(value, this.obj147.Text);
            }

            // Spacing="{x:Bind HudSpacing5, Mode=OneWay}"
            private void Update_81()
            {
                if (this.obj148 == null)
                    return;
                object value = dataRoot.HudSpacing5;
                if (value == null)
                    value = "3";
                this.obj148.Spacing = ConvertValue(value, this.obj148.Spacing);
            }

            // Visibility="{x:Bind GameTimerVisibility, Mode=OneWay}"
            private void Update_82()
            {
                if (this.obj148 == null)
                    return;
                object value = dataRoot.GameTimerVisibility;
                this.obj148.Visibility = ConvertValue(value, this.obj148.Visibility);
            }

            // Text="{x:Bind ViewModel.GameTimerDisplay, Mode=OneWay}"
            private void Update_83()
            {
                if (this.obj149 == null)
                    return;
                object value = dataRoot.ViewModel?.GameTimerDisplay;
                this.obj149.Text = ConvertValue(value, this.obj149.Text);
            }

            // Spacing="{x:Bind HudSpacing5, Mode=OneWay}"
            private void Update_84()
            {
                if (this.obj150 == null)
                    return;
                object value = dataRoot.HudSpacing5;
                if (value == null)
                    value = "5";
                this.obj150.Spacing = ConvertValue(value, this.obj150.Spacing);
            }

            // Glyph="{x:Bind AudioIcon, Mode=OneWay}"
            private void Update_85()
            {
                if (this.obj151 == null)
                    return;
                object value = dataRoot.AudioIcon;
                this.obj151.Glyph = ConvertValue(value, this.obj151.Glyph);
            }

            // Foreground="{x:Bind ModeStatusColor, Mode=OneWay}"
            private void Update_86()
            {
                if (this.obj152 == null)
                    return;
                object value = dataRoot.ModeStatusColor;
                this.obj152.Foreground = ConvertValue(value, this.obj152.Foreground);
            }

            // Text="{x:Bind ModeStatusText, Mode=OneWay}"
            private void Update_87()
            {
                if (this.obj152 == null)
                    return;
                object value = dataRoot.ModeStatusText;
                this.obj152.Text = ConvertValue(value, this.obj152.Text);
            }

            // Foreground="{x:Bind HealthGradeColor, Mode=OneWay}"
            private void Update_88()
            {
                if (this.obj153 == null)
                    return;
                object value = dataRoot.HealthGradeColor;
                this.obj153.Foreground = ConvertValue(value, this.obj153.Foreground);
            }

            // Text="{x:Bind HealthGradeText, Mode=OneWay}"
            private void Update_89()
            {
                if (this.obj153 == null)
                    return;
                object value = dataRoot.HealthGradeText;
                this.obj153.Text = ConvertValue(value, this.obj153.Text);
            }

            // Text="{x:Bind HealthDetailText, Mode=OneWay}"
            private void Update_90()
            {
                if (this.obj154 == null)
                    return;
                object value = dataRoot.HealthDetailText;
                this.obj154.Text = ConvertValue(value, this.obj154.Text);
            }

            // Spacing="{x:Bind HudSpacing6, Mode=OneWay}"
            private void Update_91()
            {
                if (this.obj155 == null)
                    return;
                object value = dataRoot.HudSpacing6;
                if (value == null)
                    value = "3";
                this.obj155.Spacing = ConvertValue(value, this.obj155.Spacing);
            }

            // Foreground="{x:Bind HighlightStatusColor, Mode=OneWay}"
            private void Update_92()
            {
                if (this.obj156 == null)
                    return;
                object value = dataRoot.HighlightStatusColor;
                this.obj156.Foreground = ConvertValue(value, this.obj156.Foreground);
            }

            // Text="{x:Bind HighlightStatusText, Mode=OneWay}"
            private void Update_93()
            {
                if (this.obj156 == null)
                    return;
                object value = dataRoot.HighlightStatusText;
                this.obj156.Text = ConvertValue(value, this.obj156.Text);
            }

            // Text="{x:Bind ExtendCountdownText, Mode=OneWay}"
            private void Update_94()
            {
                if (this.obj157 == null)
                    return;
                object value = dataRoot.ExtendCountdownText;
                this.obj157.Text = ConvertValue(value, this.obj157.Text);
            }

            // Visibility="{x:Bind ExtendCountdownVisibility, Mode=OneWay}"
            private void Update_95()
            {
                if (this.obj157 == null)
                    return;
                object value = dataRoot.ExtendCountdownVisibility;
                this.obj157.Visibility = ConvertValue(value, this.obj157.Visibility);
            }

            // AutomationProperties.Name="{x:Bind RecordButtonText, Mode=OneWay}"
            private void Update_96()
            {
                if (this.obj158 == null)
                    return;
                object value = dataRoot.RecordButtonText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj158, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj158)));
            }

            // ToolTipService.ToolTip="{x:Bind RecordButtonText, Mode=OneWay}"
            private void Update_97()
            {
                if (this.obj158 == null)
                    return;
                object value = dataRoot.RecordButtonText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj158, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj158)));
            }

            // Glyph="{x:Bind RecordIconGlyph, Mode=OneWay}"
            private void Update_98()
            {
                if (this.obj159 == null)
                    return;
                object value = dataRoot.RecordIconGlyph;
                this.obj159.Glyph = ConvertValue(value, this.obj159.Glyph);
            }

            // Text="{x:Bind RecordButtonText, Mode=OneWay}"
            private void Update_99()
            {
                if (this.obj160 == null)
                    return;
                object value = dataRoot.RecordButtonText;
                this.obj160.Text = ConvertValue(value, this.obj160.Text);
            }

            // AutomationProperties.Name="{x:Bind MuteButtonText, Mode=OneWay}"
            private void Update_100()
            {
                if (this.obj161 == null)
                    return;
                object value = dataRoot.MuteButtonText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj161, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj161)));
            }

            // ToolTipService.ToolTip="{x:Bind MuteButtonText, Mode=OneWay}"
            private void Update_101()
            {
                if (this.obj161 == null)
                    return;
                object value = dataRoot.MuteButtonText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj161, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj161)));
            }

            // Glyph="{x:Bind AudioIcon, Mode=OneWay}"
            private void Update_102()
            {
                if (this.obj162 == null)
                    return;
                object value = dataRoot.AudioIcon;
                this.obj162.Glyph = ConvertValue(value, this.obj162.Glyph);
            }

            // Text="{x:Bind MuteButtonText, Mode=OneWay}"
            private void Update_103()
            {
                if (this.obj163 == null)
                    return;
                object value = dataRoot.MuteButtonText;
                this.obj163.Text = ConvertValue(value, this.obj163.Text);
            }

            // Visibility="{x:Bind SingleViewVisibility, Mode=OneWay}"
            private void Update_104()
            {
                if (this.obj164 == null)
                    return;
                object value = dataRoot.SingleViewVisibility;
                this.obj164.Visibility = ConvertValue(value, this.obj164.Visibility);
            }

            // Text="{x:Bind ScreenshotBtnText, Mode=OneWay}"
            private void Update_105()
            {
                if (this.obj165 == null)
                    return;
                object value = dataRoot.ScreenshotBtnText;
                this.obj165.Text = ConvertValue(value, this.obj165.Text);
            }

            // Visibility="{x:Bind DirectorReviewVisibility, Mode=OneWay}"
            private void Update_106()
            {
                if (this.obj166 == null)
                    return;
                object value = dataRoot.DirectorReviewVisibility;
                this.obj166.Visibility = ConvertValue(value, this.obj166.Visibility);
            }

            // AutomationProperties.Name="{x:Bind DirectorToolsText, Mode=OneWay}"
            private void Update_107()
            {
                if (this.obj166 == null)
                    return;
                object value = dataRoot.DirectorToolsText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj166, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj166)));
            }

            // ToolTipService.ToolTip="{x:Bind DirectorToolsText, Mode=OneWay}"
            private void Update_108()
            {
                if (this.obj166 == null)
                    return;
                object value = dataRoot.DirectorToolsText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj166, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj166)));
            }

            // Text="{x:Bind DirectorToolsText, Mode=OneWay}"
            private void Update_109()
            {
                if (this.obj167 == null)
                    return;
                object value = dataRoot.DirectorToolsText;
                this.obj167.Text = ConvertValue(value, this.obj167.Text);
            }

            // Visibility="{x:Bind SingleViewVisibility, Mode=OneWay}"
            private void Update_110()
            {
                if (this.obj168 == null)
                    return;
                object value = dataRoot.SingleViewVisibility;
                this.obj168.Visibility = ConvertValue(value, this.obj168.Visibility);
            }

            // ToolTipService.ToolTip="{x:Bind SingleViewToolScope, Mode=OneWay}"
            private void Update_111()
            {
                if (this.obj168 == null)
                    return;
                object value = dataRoot.SingleViewToolScope;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj168, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj168)));
            }

            // Glyph="{x:Bind HighlightButtonIcon, Mode=OneWay}"
            private void Update_112()
            {
                if (this.obj169 == null)
                    return;
                object value = dataRoot.HighlightButtonIcon;
                this.obj169.Glyph = ConvertValue(value, this.obj169.Glyph);
            }

            // Foreground="{x:Bind HighlightButtonForeground, Mode=OneWay}"
            private void Update_113()
            {
                if (this.obj169 == null)
                    return;
                object value = dataRoot.HighlightButtonForeground;
                this.obj169.Foreground = ConvertValue(value, this.obj169.Foreground);
            }

            // Text="{x:Bind HighlightToggleBtnText, Mode=OneWay}"
            private void Update_114()
            {
                if (this.obj170 == null)
                    return;
                object value = dataRoot.HighlightToggleBtnText;
                this.obj170.Text = ConvertValue(value, this.obj170.Text);
            }

            // Visibility="{x:Bind SingleViewVisibility, Mode=OneWay}"
            private void Update_115()
            {
                if (this.obj171 == null)
                    return;
                object value = dataRoot.SingleViewVisibility;
                this.obj171.Visibility = ConvertValue(value, this.obj171.Visibility);
            }

            // ToolTipService.ToolTip="{x:Bind SingleViewToolScope, Mode=OneWay}"
            private void Update_116()
            {
                if (this.obj171 == null)
                    return;
                object value = dataRoot.SingleViewToolScope;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj171, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj171)));
            }

            // Glyph="{x:Bind Row3LeftIcon, Mode=OneWay}"
            private void Update_117()
            {
                if (this.obj172 == null)
                    return;
                object value = dataRoot.Row3LeftIcon;
                this.obj172.Glyph = ConvertValue(value, this.obj172.Glyph);
            }

            // Foreground="{x:Bind Row3LeftColor, Mode=OneWay}"
            private void Update_118()
            {
                if (this.obj172 == null)
                    return;
                object value = dataRoot.Row3LeftColor;
                this.obj172.Foreground = ConvertValue(value, this.obj172.Foreground);
            }

            // Text="{x:Bind Row3LeftText, Mode=OneWay}"
            private void Update_119()
            {
                if (this.obj173 == null)
                    return;
                object value = dataRoot.Row3LeftText;
                this.obj173.Text = ConvertValue(value, this.obj173.Text);
            }

            // Visibility="{x:Bind DirectorReviewVisibility, Mode=OneWay}"
            private void Update_120()
            {
                if (this.obj174 == null)
                    return;
                object value = dataRoot.DirectorReviewVisibility;
                this.obj174.Visibility = ConvertValue(value, this.obj174.Visibility);
            }

            // AutomationProperties.Name="{x:Bind DirectorReviewText, Mode=OneWay}"
            private void Update_121()
            {
                if (this.obj174 == null)
                    return;
                object value = dataRoot.DirectorReviewText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj174, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj174)));
            }

            // ToolTipService.ToolTip="{x:Bind DirectorReviewText, Mode=OneWay}"
            private void Update_122()
            {
                if (this.obj174 == null)
                    return;
                object value = dataRoot.DirectorReviewText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj174, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj174)));
            }

            // Text="{x:Bind DirectorReviewText, Mode=OneWay}"
            private void Update_123()
            {
                if (this.obj175 == null)
                    return;
                object value = dataRoot.DirectorReviewText;
                this.obj175.Text = ConvertValue(value, this.obj175.Text);
            }

            // Visibility="{x:Bind DirectorReviewVisibility, Mode=OneWay}"
            private void Update_124()
            {
                if (this.obj176 == null)
                    return;
                object value = dataRoot.DirectorReviewVisibility;
                this.obj176.Visibility = ConvertValue(value, this.obj176.Visibility);
            }

            // AutomationProperties.Name="{x:Bind DirectorHighlightText, Mode=OneWay}"
            private void Update_125()
            {
                if (this.obj176 == null)
                    return;
                object value = dataRoot.DirectorHighlightText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj176, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj176)));
            }

            // ToolTipService.ToolTip="{x:Bind DirectorHighlightText, Mode=OneWay}"
            private void Update_126()
            {
                if (this.obj176 == null)
                    return;
                object value = dataRoot.DirectorHighlightText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj176, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj176)));
            }

            // Text="{x:Bind DirectorHighlightText, Mode=OneWay}"
            private void Update_127()
            {
                if (this.obj177 == null)
                    return;
                object value = dataRoot.DirectorHighlightText;
                this.obj177.Text = ConvertValue(value, this.obj177.Text);
            }

            // Visibility="{x:Bind SingleViewVisibility, Mode=OneWay}"
            private void Update_128()
            {
                if (this.obj178 == null)
                    return;
                object value = dataRoot.SingleViewVisibility;
                this.obj178.Visibility = ConvertValue(value, this.obj178.Visibility);
            }

            // ToolTipService.ToolTip="{x:Bind SingleViewToolScope, Mode=OneWay}"
            private void Update_129()
            {
                if (this.obj178 == null)
                    return;
                object value = dataRoot.SingleViewToolScope;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj178, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj178)));
            }

            // Glyph="{x:Bind SwitchModeIcon, Mode=OneWay}"
            private void Update_130()
            {
                if (this.obj179 == null)
                    return;
                object value = dataRoot.SwitchModeIcon;
                this.obj179.Glyph = ConvertValue(value, this.obj179.Glyph);
            }

            // Foreground="{x:Bind SwitchModeColor, Mode=OneWay}"
            private void Update_131()
            {
                if (this.obj179 == null)
                    return;
                object value = dataRoot.SwitchModeColor;
                this.obj179.Foreground = ConvertValue(value, this.obj179.Foreground);
            }

            // Text="{x:Bind SwitchModeText, Mode=OneWay}"
            private void Update_132()
            {
                if (this.obj180 == null)
                    return;
                object value = dataRoot.SwitchModeText;
                this.obj180.Text = ConvertValue(value, this.obj180.Text);
            }

            // Visibility="{x:Bind SingleViewVisibility, Mode=OneTime}"
            private void Update_133()
            {
                if (this.obj181 == null)
                    return;
                object value = dataRoot.SingleViewVisibility;
                this.obj181.Visibility = ConvertValue(value, this.obj181.Visibility);
            }

            // Text="{x:Bind RefreshBtnText, Mode=OneWay}"
            private void Update_134()
            {
                if (this.obj182 == null)
                    return;
                object value = dataRoot.RefreshBtnText;
                this.obj182.Text = ConvertValue(value, this.obj182.Text);
            }

            // Visibility="{x:Bind DirectorReviewVisibility, Mode=OneWay}"
            private void Update_135()
            {
                if (this.obj183 == null)
                    return;
                object value = dataRoot.DirectorReviewVisibility;
                this.obj183.Visibility = ConvertValue(value, this.obj183.Visibility);
            }

            // AutomationProperties.Name="{x:Bind DirectorReplayText, Mode=OneWay}"
            private void Update_136()
            {
                if (this.obj183 == null)
                    return;
                object value = dataRoot.DirectorReplayText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj183, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj183)));
            }

            // ToolTipService.ToolTip="{x:Bind DirectorReplayText, Mode=OneWay}"
            private void Update_137()
            {
                if (this.obj183 == null)
                    return;
                object value = dataRoot.DirectorReplayText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj183, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj183)));
            }

            // Text="{x:Bind DirectorReplayText, Mode=OneWay}"
            private void Update_138()
            {
                if (this.obj184 == null)
                    return;
                object value = dataRoot.DirectorReplayText;
                this.obj184.Text = ConvertValue(value, this.obj184.Text);
            }

            // AutomationProperties.Name="{x:Bind ExitFullscreenBtnText, Mode=OneWay}"
            private void Update_139()
            {
                if (this.obj185 == null)
                    return;
                object value = dataRoot.ExitFullscreenBtnText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj185, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj185)));
            }

            // ToolTipService.ToolTip="{x:Bind ExitFullscreenBtnText, Mode=OneWay}"
            private void Update_140()
            {
                if (this.obj185 == null)
                    return;
                object value = dataRoot.ExitFullscreenBtnText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj185, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj185)));
            }

            // Text="{x:Bind ExitFullscreenBtnText, Mode=OneWay}"
            private void Update_141()
            {
                if (this.obj186 == null)
                    return;
                object value = dataRoot.ExitFullscreenBtnText;
                this.obj186.Text = ConvertValue(value, this.obj186.Text);
            }

            // Visibility="{x:Bind SingleViewVisibility, Mode=OneTime}"
            private void Update_142()
            {
                if (this.obj187 == null)
                    return;
                object value = dataRoot.SingleViewVisibility;
                this.obj187.Visibility = ConvertValue(value, this.obj187.Visibility);
            }

            // IsEnabled="{x:Bind IsSingleViewMode, Mode=OneWay}"
            private void Update_143()
            {
                if (this.obj188 == null)
                    return;
                object value = dataRoot.IsSingleViewMode;
                this.obj188.IsEnabled = ConvertValue(value, this.obj188.IsEnabled);
            }

            // ToolTipService.ToolTip="{x:Bind SingleViewToolScope, Mode=OneWay}"
            private void Update_144()
            {
                if (this.obj188 == null)
                    return;
                object value = dataRoot.SingleViewToolScope;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj188, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj188)));
            }

            // Data="{x:Bind LightStudioIconGeometry, Mode=OneTime}"
            private void Update_145()
            {
                if (this.obj189 == null)
                    return;
                object value = dataRoot.LightStudioIconGeometry;
                this.obj189.Data = ConvertValue(value, this.obj189.Data);
            }

            // Text="{x:Bind LutStudioBtnText, Mode=OneWay}"
            private void Update_146()
            {
                if (this.obj190 == null)
                    return;
                object value = dataRoot.LutStudioBtnText;
                this.obj190.Text = ConvertValue(value, this.obj190.Text);
            }

            // Opacity="{x:Bind ViewModel.LightStudioNewOpacity, Mode=OneWay}"
            private void Update_147()
            {
                if (this.obj191 == null)
                    return;
                object value = dataRoot.ViewModel?.LightStudioNewOpacity;
                this.obj191.Opacity = ConvertValue(value, this.obj191.Opacity);
            }

            // IsEnabled="{x:Bind IsSingleViewMode, Mode=OneWay}"
            private void Update_148()
            {
                if (this.obj192 == null)
                    return;
                object value = dataRoot.IsSingleViewMode;
                this.obj192.IsEnabled = ConvertValue(value, this.obj192.IsEnabled);
            }

            // Visibility="{x:Bind FullHudMonitoringVisibility, Mode=OneWay}"
            private void Update_149()
            {
                if (this.obj192 == null)
                    return;
                object value = dataRoot.FullHudMonitoringVisibility;
                this.obj192.Visibility = ConvertValue(value, this.obj192.Visibility);
            }

            // AutomationProperties.Name="{x:Bind MonitoringToolsText, Mode=OneWay}"
            private void Update_150()
            {
                if (this.obj192 == null)
                    return;
                object value = dataRoot.MonitoringToolsText;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.obj192, ConvertValue(value, global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(this.obj192)));
            }

            // ToolTipService.ToolTip="{x:Bind MonitoringToolsText, Mode=OneWay}"
            private void Update_151()
            {
                if (this.obj192 == null)
                    return;
                object value = dataRoot.MonitoringToolsText;
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.obj192, ConvertValue(value, global::Microsoft.UI.Xaml.Controls.ToolTipService.GetToolTip(this.obj192)));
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

namespace SelvoNor.Controls
{
    partial class HudOverlay
    {
        // Members the binding pieces in HudOverlay.g.cs and HudOverlay.BindingTracking.xaml.cs call.
        partial class HudOverlay_obj1_Bindings
        {
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);

            private global::Microsoft.UI.Xaml.Controls.StackPanel obj83;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj84;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj85;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj86;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj88;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj93;

            public void Update_ViewModel(global::SelvoNor.ViewModels.MainViewModel obj, int phase)
            {
                this.PropertyChanged_(this.dataRoot, new global::System.ComponentModel.PropertyChangedEventArgs("ViewModel"));
            }

            public void Update_ViewModel_LightStudioNewOpacity(double obj, int phase)
            {
                this.PropertyChanged_ViewModel(this.dataRoot?.ViewModel, new global::System.ComponentModel.PropertyChangedEventArgs("LightStudioNewOpacity"));
            }

            public void CompleteUpdate(int phase)
            {
            }

            partial class HudOverlay_obj1_BindingsTracking
            {
                private global::System.WeakReference<HudOverlay_obj1_Bindings> weakRefToBindingObj;
                private global::SelvoNor.ViewModels.MainViewModel cache_ViewModel = null;
                private long tokenDPC_ViewModel = 0;

                public HudOverlay_obj1_BindingsTracking(HudOverlay_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<HudOverlay_obj1_Bindings>(obj);
                }

                public HudOverlay_obj1_Bindings TryGetBindingObject()
                {
                    HudOverlay_obj1_Bindings bindingObject = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                        }
                    }
                    return bindingObject;
                }

                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    HudOverlay.HudOverlay_obj1_Bindings bindings = this.TryGetBindingObject();
                    if (null != bindings)
                    {
                        bindings.PropertyChanged_(sender, e);
                    }
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private static class XamlBindingSetters
        {
            public static void Set_Microsoft_UI_Xaml_Controls_StackPanel_Spacing(global::Microsoft.UI.Xaml.Controls.StackPanel obj, global::System.Double value)
            {
                obj.Spacing = value;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(global::Microsoft.UI.Xaml.Controls.TextBlock obj, global::System.String value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }

            public static void Set_Microsoft_UI_Xaml_UIElement_Visibility(global::Microsoft.UI.Xaml.UIElement obj, global::Microsoft.UI.Xaml.Visibility value)
            {
                obj.Visibility = value;
            }
        }
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace SelvoNor.Views
{
    /// <summary>
    /// MainPage
    /// </summary>
    public sealed partial class MainPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        private partial class MainPage_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IMainPage_Bindings
        {
            private global::SelvoNor.Views.MainPage dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private global::Microsoft.UI.Xaml.ResourceDictionary localResources = null;
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot = null;
            
            private global::Microsoft.UI.Xaml.Controls.Border obj4;
            private global::Microsoft.UI.Xaml.Controls.Border obj5;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj6;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj7;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj8;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj9;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj10;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj11;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj12;
            private global::Microsoft.UI.Xaml.Controls.Border obj13;
            private global::Microsoft.UI.Xaml.Controls.Border obj14;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj15;
            private global::Microsoft.UI.Xaml.Controls.Button obj16;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj17;
            private global::Microsoft.UI.Xaml.Controls.Button obj18;
            private global::Microsoft.UI.Xaml.Controls.Grid obj21;
            private global::SelvoNor.Controls.V21SidebarTabBar obj22;
            private global::Microsoft.UI.Xaml.Controls.ScrollViewer obj23;
            private global::Microsoft.UI.Xaml.Controls.ScrollViewer obj24;
            private global::Microsoft.UI.Xaml.Controls.ScrollViewer obj25;
            private global::SelvoNor.Controls.SidebarPanel obj26;
            private global::SelvoNor.Controls.V21HighlightGuideSidebarPanel obj27;
            private global::SelvoNor.Controls.V21PictureSidebarPanel obj28;
            private global::SelvoNor.Controls.PreviewPanel obj31;
            private global::SelvoNor.Controls.MonitorAnalysisOverlay obj32;
            private global::SelvoNor.Controls.CompositionGuides obj33;
            private global::SelvoNor.Controls.CompositionGuides obj34;
            private global::Microsoft.UI.Xaml.Controls.Border obj35;
            private global::Microsoft.UI.Xaml.Controls.Border obj36;
            private global::Microsoft.UI.Xaml.Controls.Border obj37;
            private global::SelvoNor.Controls.SleepOverlay obj41;
            private global::Microsoft.UI.Xaml.Controls.Grid obj42;
            private global::SelvoNor.Controls.HudOverlay obj43;
            private global::Microsoft.UI.Xaml.Controls.Border obj45;
            private global::Microsoft.UI.Xaml.Controls.Border obj46;
            private global::Microsoft.UI.Xaml.Controls.Grid obj47;
            private global::SelvoNor.Controls.ToastNotification obj48;
            private global::Microsoft.UI.Xaml.Controls.Button obj49;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj50;
            private global::Microsoft.UI.Xaml.Controls.Button obj51;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj55;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj56;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj57;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj58;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj59;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj60;
            private global::Microsoft.UI.Xaml.Controls.Button obj62;
            private global::Microsoft.UI.Xaml.Controls.Button obj63;
            private global::Microsoft.UI.Xaml.Controls.Button obj64;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj66;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj67;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj68;
            private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj72;
            private global::Microsoft.UI.Xaml.Controls.Button obj73;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj74;
            private global::Microsoft.UI.Xaml.Controls.Button obj76;
            private global::Microsoft.UI.Xaml.Controls.Button obj77;
            private global::Microsoft.UI.Xaml.Controls.Button obj78;
            private global::Microsoft.UI.Xaml.Controls.Button obj79;
            private global::Microsoft.UI.Xaml.Controls.Button obj80;
            private global::Microsoft.UI.Xaml.Controls.Button obj81;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj82;
            private global::Microsoft.UI.Xaml.Controls.Button obj83;
            private global::Microsoft.UI.Xaml.Controls.Button obj84;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj85;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj86;
            private global::Microsoft.UI.Xaml.Controls.Button obj87;
            private global::Microsoft.UI.Xaml.Controls.Button obj88;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj93;
            private global::Microsoft.UI.Xaml.Controls.Button obj94;
            private global::Microsoft.UI.Xaml.Controls.Border obj95;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj96;
            private global::Microsoft.UI.Xaml.Controls.Button obj97;
            private global::Microsoft.UI.Xaml.Controls.Button obj98;
            private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj99;
            private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj100;
            private global::Microsoft.UI.Xaml.Controls.Button obj101;
            private global::Microsoft.UI.Xaml.Controls.Button obj102;
            private global::Microsoft.UI.Xaml.Controls.Button obj103;
            private global::Microsoft.UI.Xaml.Controls.Button obj104;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj105;
            private global::Microsoft.UI.Xaml.Controls.Border obj106;
            private global::Microsoft.UI.Xaml.Media.ImageBrush obj108;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj109;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj110;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj111;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj112;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj114;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj115;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj116;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj117;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj119;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj120;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj121;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj122;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj123;
            private global::Microsoft.UI.Xaml.Controls.Button obj124;
            private global::Microsoft.UI.Xaml.Controls.Button obj125;
            private global::Microsoft.UI.Xaml.Controls.Button obj126;
            private global::Microsoft.UI.Xaml.Controls.Button obj127;
            private global::Microsoft.UI.Xaml.Controls.Button obj128;
            private global::Microsoft.UI.Xaml.Controls.Button obj129;
            private global::Microsoft.UI.Xaml.Controls.Button obj130;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj131;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj132;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj133;
            private global::Microsoft.UI.Xaml.Controls.Slider obj134;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj135;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj136;
            private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj137;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj138;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj139;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj140;
            private global::Microsoft.UI.Xaml.Controls.Border obj141;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj142;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj143;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj144;
            private global::Microsoft.UI.Xaml.Controls.Border obj145;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj146;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj147;
            private global::Microsoft.UI.Xaml.Controls.Border obj148;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj149;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj150;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj151;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj152;
            private global::Microsoft.UI.Xaml.Controls.Button obj153;
            private global::Microsoft.UI.Xaml.Controls.Border obj154;
            private global::Microsoft.UI.Xaml.Controls.Button obj155;
            private global::Microsoft.UI.Xaml.Controls.SplitButton obj156;
            private global::Microsoft.UI.Xaml.Controls.SplitButton obj157;
            private global::Microsoft.UI.Xaml.Controls.Button obj158;
            private global::Microsoft.UI.Xaml.Controls.Button obj159;
            private global::Microsoft.UI.Xaml.Controls.Button obj160;
            private global::SelvoNor.Controls.V21ToolbarPill obj161;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj164;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj165;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj166;
            private global::Microsoft.UI.Xaml.Controls.Border obj167;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj168;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj169;
            private global::Microsoft.UI.Xaml.Controls.Border obj171;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj172;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj173;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj174;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj180;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj181;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj182;
            private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj191;
            private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj192;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj193;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj194;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj195;
            private global::Microsoft.UI.Xaml.Controls.Button obj196;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj197;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj198;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj199;
            private global::Microsoft.UI.Xaml.Controls.Border obj201;
            private global::Microsoft.UI.Xaml.Controls.Border obj202;
            private global::Microsoft.UI.Xaml.Controls.Border obj203;
            private global::SelvoNor.Controls.SourceSwitchSuggestionBanner obj204;
            private global::Microsoft.UI.Xaml.Controls.Border obj205;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj206;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj209;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj210;
            private global::Microsoft.UI.Xaml.Controls.Button obj213;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj214;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj215;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj216;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj217;
            private global::Microsoft.UI.Xaml.Controls.Button obj218;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj219;
            private global::Microsoft.UI.Xaml.Controls.Button obj221;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj222;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj223;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj224;
            private MainPage_obj1_BindingsTracking bindingsTracking;
            private System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate> PendingFunctionBindings = new System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate>();
            
            public MainPage_obj1_Bindings()
            {
                this.bindingsTracking = new MainPage_obj1_BindingsTracking(this);
            }
        }
    }
}

#pragma warning restore 1591

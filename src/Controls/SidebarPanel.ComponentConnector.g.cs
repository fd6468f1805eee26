// Generated part of SidebarPanel that the first commit's SidebarPanel*.g.cs pieces lack:
// the IComponentConnector members of SidebarPanel and of its x:Bind object, in the XAML compiler's form.
#pragma warning disable 1591
namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel
    {
        private bool _contentLoaded;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            switch(connectionId)
            {
                case 1: // Controls\SidebarPanel.xaml line 1
                {
                    global::Microsoft.UI.Xaml.Controls.UserControl element1 = (global::Microsoft.UI.Xaml.Controls.UserControl)target;
                    SidebarPanel_obj1_Bindings bindings = new SidebarPanel_obj1_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(this);
                    this.Bindings = bindings;
                    element1.Loading += bindings.Loading;
                }
                break;
            }
            return returnValue;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        // The panel's tree is built in code (InitializeComponent), so an x:Bind slot that no element
        // was connected to stays null, and the pieces of this generated part number their slots
        // from different XAML versions (one slot holds a Slider in one piece, a TextBlock in
        // another): each setter takes the slot as it is and leaves alone what is not its element.
        internal static class XamlBindingSetters
        {
            public static void Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(global::Microsoft.UI.Xaml.DependencyObject obj, global::System.String value, string targetNullValue)
            {
                if (obj == null)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(obj, value ?? global::System.String.Empty);
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Object value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.ComboBox obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Object), targetNullValue);
                }
                obj.Header = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ComboBox_PlaceholderText(global::Microsoft.UI.Xaml.DependencyObject element, global::System.String value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.ComboBox obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.PlaceholderText = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Object value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.ContentControl obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Object), targetNullValue);
                }
                obj.Content = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Control_Background(global::Microsoft.UI.Xaml.DependencyObject element, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.Control obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.Brush) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
                }
                obj.Background = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Control_Foreground(global::Microsoft.UI.Xaml.DependencyObject element, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.Control obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.Brush) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
                }
                obj.Foreground = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Boolean value)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.Control obj)
                {
                    return;
                }
                obj.IsEnabled = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(global::Microsoft.UI.Xaml.DependencyObject element, global::System.String value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.FontIcon obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Glyph = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(global::Microsoft.UI.Xaml.DependencyObject element, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.IconElement obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.Brush) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
                }
                obj.Foreground = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Object value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.ItemsControl obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Object), targetNullValue);
                }
                obj.ItemsSource = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ItemsRepeater_ItemsSource(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Object value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.ItemsRepeater obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Object), targetNullValue);
                }
                obj.ItemsSource = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_PathIcon_Data(global::Microsoft.UI.Xaml.DependencyObject element, global::Microsoft.UI.Xaml.Media.Geometry value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.PathIcon obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.Geometry) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Geometry), targetNullValue);
                }
                obj.Data = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Windows.Input.ICommand value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Windows.Input.ICommand) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Windows.Input.ICommand), targetNullValue);
                }
                obj.Command = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Double value)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj)
                {
                    return;
                }
                obj.Value = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Int32 value)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj)
                {
                    return;
                }
                obj.SelectedIndex = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Object value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Object), targetNullValue);
                }
                obj.SelectedItem = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedValue(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Object value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Object), targetNullValue);
                }
                obj.SelectedValue = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_RadioButtons_SelectedIndex(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Int32 value)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.RadioButtons obj)
                {
                    return;
                }
                obj.SelectedIndex = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(global::Microsoft.UI.Xaml.DependencyObject element, global::System.String value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.TextBlock obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(global::Microsoft.UI.Xaml.DependencyObject element, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.TextBlock obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.Brush) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
                }
                obj.Foreground = value;
            }
            public static void Set_Microsoft_UI_Xaml_Shapes_Shape_Fill(global::Microsoft.UI.Xaml.DependencyObject element, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Shapes.Shape obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.Brush) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
                }
                obj.Fill = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBox_Header(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Object value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.TextBox obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Object), targetNullValue);
                }
                obj.Header = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBox_PlaceholderText(global::Microsoft.UI.Xaml.DependencyObject element, global::System.String value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.TextBox obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.PlaceholderText = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBox_Text(global::Microsoft.UI.Xaml.DependencyObject element, global::System.String value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.TextBox obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Object value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Object), targetNullValue);
                }
                obj.Header = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Boolean value)
            {
                if (element is not global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj)
                {
                    return;
                }
                obj.IsOn = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(global::Microsoft.UI.Xaml.DependencyObject obj, global::System.Object value, string targetNullValue)
            {
                if (obj == null)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Object), targetNullValue);
                }
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(obj, value);
            }
            public static void Set_Microsoft_UI_Xaml_Documents_Run_Text(global::Microsoft.UI.Xaml.DependencyObject element, global::System.String value, string targetNullValue)
            {
                if (element is not global::Microsoft.UI.Xaml.Documents.Run obj)
                {
                    return;
                }
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_UIElement_Opacity(global::Microsoft.UI.Xaml.DependencyObject element, global::System.Double value)
            {
                if (element is not global::Microsoft.UI.Xaml.UIElement obj)
                {
                    return;
                }
                obj.Opacity = value;
            }
            public static void Set_Microsoft_UI_Xaml_UIElement_Visibility(global::Microsoft.UI.Xaml.DependencyObject element, global::Microsoft.UI.Xaml.Visibility value)
            {
                if (element is not global::Microsoft.UI.Xaml.UIElement obj)
                {
                    return;
                }
                obj.Visibility = value;
            }
        }
        private partial class SidebarPanel_obj1_Bindings
        {
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj18;
            private global::Microsoft.UI.Xaml.Controls.HyperlinkButton obj23;
            private global::Microsoft.UI.Xaml.Controls.HyperlinkButton obj24;
            private global::Microsoft.UI.Xaml.DependencyObject obj25;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj26;
            private global::Microsoft.UI.Xaml.Controls.Button obj27;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj30;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj31;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj32;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj33;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj34;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj37;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj38;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj39;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj40;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj41;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj42;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj43;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj44;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj45;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj46;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj47;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj48;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj51;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj52;
            private global::Microsoft.UI.Xaml.Controls.Button obj53;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj54;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj55;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj57;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj59;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj62;
            private global::Microsoft.UI.Xaml.Documents.Run obj64;
            private global::Microsoft.UI.Xaml.Documents.Run obj65;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj66;
            private global::Microsoft.UI.Xaml.Controls.Button obj67;
            private global::Microsoft.UI.Xaml.Documents.Run obj68;
            private global::Microsoft.UI.Xaml.Documents.Run obj69;
            private global::Microsoft.UI.Xaml.Documents.Run obj70;
            private global::Microsoft.UI.Xaml.DependencyObject obj71;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj72;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj73;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj74;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj75;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj76;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj77;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj78;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj79;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj80;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj81;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj82;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj83;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj84;
            private global::Microsoft.UI.Xaml.Controls.ItemsRepeater obj85;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj86;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj87;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj88;
            private global::Microsoft.UI.Xaml.DependencyObject obj92;
            private global::Microsoft.UI.Xaml.Controls.Control obj93;
            private global::Microsoft.UI.Xaml.Controls.Control obj94;
            private global::Microsoft.UI.Xaml.Controls.Control obj95;
            private global::Microsoft.UI.Xaml.DependencyObject obj96;
            private global::Microsoft.UI.Xaml.DependencyObject obj97;
            private global::Microsoft.UI.Xaml.DependencyObject obj98;
            private global::Microsoft.UI.Xaml.Controls.Control obj99;
            private global::Microsoft.UI.Xaml.Controls.Control obj100;
            private global::Microsoft.UI.Xaml.Controls.Control obj101;
            private global::Microsoft.UI.Xaml.Controls.Control obj102;
            private global::Microsoft.UI.Xaml.Controls.Control obj103;
            private global::Microsoft.UI.Xaml.Controls.Control obj104;
            private global::Microsoft.UI.Xaml.Controls.Control obj105;
            private global::Microsoft.UI.Xaml.Controls.Control obj106;
            private global::Microsoft.UI.Xaml.Controls.Slider obj107;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj108;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj109;
            private global::Microsoft.UI.Xaml.Controls.Slider obj110;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj111;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj112;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj113;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj114;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj115;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj116;
            private global::Microsoft.UI.Xaml.DependencyObject obj117;
            private global::Microsoft.UI.Xaml.UIElement obj118;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj119;
            private global::Microsoft.UI.Xaml.DependencyObject obj120;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj122;
            private global::Microsoft.UI.Xaml.DependencyObject obj123;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj124;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj125;
            private global::Microsoft.UI.Xaml.UIElement obj126;
            private global::Microsoft.UI.Xaml.UIElement obj127;
            private global::Microsoft.UI.Xaml.UIElement obj128;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj129;
            private global::Microsoft.UI.Xaml.DependencyObject obj130;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj131;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj132;
            private global::Microsoft.UI.Xaml.Controls.PathIcon obj133;
            private global::Microsoft.UI.Xaml.Controls.Control obj135;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj136;
            private global::Microsoft.UI.Xaml.UIElement obj137;
            private global::Microsoft.UI.Xaml.UIElement obj138;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj139;
            private global::Microsoft.UI.Xaml.Controls.Control obj140;
            private global::Microsoft.UI.Xaml.UIElement obj142;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj143;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj144;
            private global::Microsoft.UI.Xaml.DependencyObject obj145;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj146;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj147;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj148;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj150;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj151;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj152;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj153;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj156;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj158;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj159;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj162;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj163;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj164;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj165;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj166;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj167;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj168;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj169;
            private global::Microsoft.UI.Xaml.DependencyObject obj171;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj172;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj173;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj174;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj175;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj176;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj177;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj178;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj179;
            private global::Microsoft.UI.Xaml.UIElement obj180;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj181;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj182;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj183;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj185;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj186;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj187;
            private global::Microsoft.UI.Xaml.UIElement obj188;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj189;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj190;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj191;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj192;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj193;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj194;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj195;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj196;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj197;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj198;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj199;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj200;
            private global::Microsoft.UI.Xaml.Controls.Control obj201;
            private global::Microsoft.UI.Xaml.Controls.Control obj203;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj204;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj205;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj207;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj208;
            private global::Microsoft.UI.Xaml.DependencyObject obj209;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj211;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj212;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj213;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj214;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj215;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj216;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj217;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj218;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj219;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj220;
            private global::Microsoft.UI.Xaml.UIElement obj221;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj222;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj223;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj225;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj226;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj227;
            private global::Microsoft.UI.Xaml.Controls.RadioButtons obj229;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj230;
            private global::Microsoft.UI.Xaml.UIElement obj231;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj232;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj234;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj236;
            private global::Microsoft.UI.Xaml.Documents.Run obj238;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj240;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj242;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj244;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj245;
            private global::Microsoft.UI.Xaml.DependencyObject obj247;
            private global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase obj248;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj252;
            private global::Microsoft.UI.Xaml.UIElement obj253;
            private global::Microsoft.UI.Xaml.DependencyObject obj254;
            private global::Microsoft.UI.Xaml.DependencyObject obj255;
            private global::Microsoft.UI.Xaml.DependencyObject obj256;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj257;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj258;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj259;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj277;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj280;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj281;
            private global::Microsoft.UI.Xaml.Controls.ComboBoxItem obj282;

            private const int DATA_CHANGED = (1 << 30);

            public SidebarPanel_obj1_Bindings()
            {
                this.bindingsTracking = new SidebarPanel_obj1_BindingsTracking(this);
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void Connect(int connectionId, global::System.Object target)
            {
                switch(connectionId)
                {
                    case 3:
                        this.obj3 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 4:
                        this.obj4 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 5:
                        this.obj5 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 6:
                        this.obj6 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        break;
                    case 7:
                        this.obj7 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 8:
                        this.obj8 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 9:
                        this.obj9 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 11:
                        this.obj11 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 12:
                        this.obj12 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                        break;
                    case 13:
                        this.obj13 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 14:
                        this.obj14 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 15:
                        this.obj15 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 16:
                        this.obj16 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 17:
                        this.obj17 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        if (this.obj17 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch listened17) this.bindingsTracking.RegisterTwoWayListener_17(listened17);
                        break;
                    case 18:
                        this.obj18 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 23:
                        this.obj23 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                        break;
                    case 24:
                        this.obj24 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                        break;
                    case 25:
                        this.obj25 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        if (this.obj25 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch listened25) this.bindingsTracking.RegisterTwoWayListener_25(listened25);
                        break;
                    case 26:
                        this.obj26 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_26(this.obj26);
                        break;
                    case 27:
                        this.obj27 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 30:
                        this.obj30 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 31:
                        this.obj31 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 32:
                        this.obj32 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 33:
                        this.obj33 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 34:
                        this.obj34 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 35:
                        this.obj35 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 36:
                        this.obj36 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 37:
                        this.obj37 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 38:
                        this.obj38 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        break;
                    case 39:
                        this.obj39 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 40:
                        this.obj40 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 41:
                        this.obj41 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 42:
                        this.obj42 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 43:
                        this.obj43 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 44:
                        this.obj44 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 45:
                        this.obj45 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 46:
                        this.obj46 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 47:
                        this.obj47 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 48:
                        this.obj48 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 51:
                        this.obj51 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_51(this.obj51);
                        break;
                    case 52:
                        this.obj52 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 53:
                        this.obj53 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 54:
                        this.obj54 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 55:
                        this.obj55 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 57:
                        this.obj57 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 59:
                        this.obj59 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 62:
                        this.obj62 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 64:
                        this.obj64 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 65:
                        this.obj65 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 66:
                        this.obj66 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 67:
                        this.obj67 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 68:
                        this.obj68 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 69:
                        this.obj69 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 70:
                        this.obj70 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 71:
                        this.obj71 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        if (this.obj71 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch listened71) this.bindingsTracking.RegisterTwoWayListener_71(listened71);
                        break;
                    case 72:
                        this.obj72 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 73:
                        this.obj73 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 74:
                        this.obj74 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        break;
                    case 75:
                        this.obj75 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 76:
                        this.obj76 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 77:
                        this.obj77 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 78:
                        this.obj78 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 79:
                        this.obj79 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 80:
                        this.obj80 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 81:
                        this.obj81 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_81(this.obj81);
                        break;
                    case 82:
                        this.obj82 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 83:
                        this.obj83 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 84:
                        this.obj84 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 85:
                        this.obj85 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsRepeater>(target);
                        break;
                    case 86:
                        this.obj86 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 87:
                        this.obj87 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 88:
                        this.obj88 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 92:
                        this.obj92 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 93:
                        this.obj93 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 94:
                        this.obj94 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 95:
                        this.obj95 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 96:
                        this.obj96 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 97:
                        this.obj97 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 98:
                        this.obj98 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 99:
                        this.obj99 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 100:
                        this.obj100 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 101:
                        this.obj101 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 102:
                        this.obj102 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 103:
                        this.obj103 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 104:
                        this.obj104 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 105:
                        this.obj105 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 106:
                        this.obj106 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 107:
                        this.obj107 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        this.bindingsTracking.RegisterTwoWayListener_107(this.obj107);
                        break;
                    case 108:
                        this.obj108 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 109:
                        this.obj109 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 110:
                        this.obj110 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        this.bindingsTracking.RegisterTwoWayListener_110(this.obj110);
                        break;
                    case 111:
                        this.obj111 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 112:
                        this.obj112 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 113:
                        this.obj113 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_113(this.obj113);
                        break;
                    case 114:
                        this.obj114 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_114(this.obj114);
                        break;
                    case 115:
                        this.obj115 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_115(this.obj115);
                        break;
                    case 116:
                        this.obj116 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_116(this.obj116);
                        break;
                    case 117:
                        this.obj117 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        if (this.obj117 is global::Microsoft.UI.Xaml.Controls.Slider listened117) this.bindingsTracking.RegisterTwoWayListener_117(listened117);
                        break;
                    case 118:
                        this.obj118 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 119:
                        this.obj119 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 120:
                        this.obj120 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        if (this.obj120 is global::Microsoft.UI.Xaml.Controls.Slider listened120) this.bindingsTracking.RegisterTwoWayListener_120(listened120);
                        break;
                    case 121:
                        this.obj121 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 122:
                        this.obj122 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        this.bindingsTracking.RegisterTwoWayListener_122(this.obj122);
                        break;
                    case 123:
                        this.obj123 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        if (this.obj123 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch listened123) this.bindingsTracking.RegisterTwoWayListener_123(listened123);
                        break;
                    case 124:
                        this.obj124 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_124(this.obj124);
                        break;
                    case 125:
                        this.obj125 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 126:
                        this.obj126 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 127:
                        this.obj127 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 128:
                        this.obj128 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 129:
                        this.obj129 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_129(this.obj129);
                        break;
                    case 130:
                        this.obj130 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        if (this.obj130 is global::Microsoft.UI.Xaml.Controls.ToggleSwitch listened130) this.bindingsTracking.RegisterTwoWayListener_130(listened130);
                        break;
                    case 131:
                        this.obj131 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_131(this.obj131);
                        break;
                    case 132:
                        this.obj132 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_132(this.obj132);
                        break;
                    case 133:
                        this.obj133 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PathIcon>(target);
                        break;
                    case 134:
                        this.obj134 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 135:
                        this.obj135 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 136:
                        this.obj136 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_136(this.obj136);
                        break;
                    case 137:
                        this.obj137 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 138:
                        this.obj138 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 139:
                        this.obj139 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        this.bindingsTracking.RegisterTwoWayListener_139(this.obj139);
                        break;
                    case 140:
                        this.obj140 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 141:
                        this.obj141 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_141(this.obj141);
                        break;
                    case 142:
                        this.obj142 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 143:
                        this.obj143 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 144:
                        this.obj144 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 145:
                        this.obj145 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 146:
                        this.obj146 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 147:
                        this.obj147 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 148:
                        this.obj148 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 150:
                        this.obj150 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 151:
                        this.obj151 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 152:
                        this.obj152 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 153:
                        this.obj153 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 154:
                        this.obj154 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_154(this.obj154);
                        break;
                    case 156:
                        this.obj156 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 158:
                        this.obj158 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 159:
                        this.obj159 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                        break;
                    case 162:
                        this.obj162 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 163:
                        this.obj163 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 164:
                        this.obj164 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 165:
                        this.obj165 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 166:
                        this.obj166 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 167:
                        this.obj167 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 168:
                        this.obj168 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_168(this.obj168);
                        break;
                    case 169:
                        this.obj169 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 170:
                        this.obj170 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        break;
                    case 171:
                        this.obj171 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 172:
                        this.obj172 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 173:
                        this.obj173 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 174:
                        this.obj174 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 175:
                        this.obj175 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 176:
                        this.obj176 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 177:
                        this.obj177 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 178:
                        this.obj178 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 179:
                        this.obj179 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 180:
                        this.obj180 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 181:
                        this.obj181 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 182:
                        this.obj182 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 183:
                        this.obj183 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 184:
                        this.obj184 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        break;
                    case 185:
                        this.obj185 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 186:
                        this.obj186 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 187:
                        this.obj187 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 188:
                        this.obj188 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 189:
                        this.obj189 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 190:
                        this.obj190 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 191:
                        this.obj191 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 192:
                        this.obj192 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 193:
                        this.obj193 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 194:
                        this.obj194 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 195:
                        this.obj195 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 196:
                        this.obj196 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 197:
                        this.obj197 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 198:
                        this.obj198 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 199:
                        this.obj199 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 200:
                        this.obj200 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 201:
                        this.obj201 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 202:
                        this.obj202 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        break;
                    case 203:
                        this.obj203 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 204:
                        this.obj204 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 205:
                        this.obj205 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 206:
                        this.obj206 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        break;
                    case 207:
                        this.obj207 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 208:
                        this.obj208 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        break;
                    case 209:
                        this.obj209 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 210:
                        this.obj210 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        break;
                    case 211:
                        this.obj211 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 212:
                        this.obj212 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 213:
                        this.obj213 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 214:
                        this.obj214 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 215:
                        this.obj215 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 216:
                        this.obj216 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 217:
                        this.obj217 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 218:
                        this.obj218 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 219:
                        this.obj219 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 220:
                        this.obj220 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 221:
                        this.obj221 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 222:
                        this.obj222 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 223:
                        this.obj223 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 225:
                        this.obj225 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 226:
                        this.obj226 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 227:
                        this.obj227 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 228:
                        this.obj228 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 229:
                        this.obj229 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.RadioButtons>(target);
                        break;
                    case 230:
                        this.obj230 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 231:
                        this.obj231 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 232:
                        this.obj232 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 233:
                        this.obj233 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 234:
                        this.obj234 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 235:
                        this.obj235 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        this.bindingsTracking.RegisterTwoWayListener_235(this.obj235);
                        break;
                    case 236:
                        this.obj236 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                        break;
                    case 237:
                        this.obj237 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        this.bindingsTracking.RegisterTwoWayListener_237(this.obj237);
                        break;
                    case 238:
                        this.obj238 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 239:
                        this.obj239 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        this.bindingsTracking.RegisterTwoWayListener_239(this.obj239);
                        break;
                    case 240:
                        this.obj240 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 241:
                        this.obj241 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        this.bindingsTracking.RegisterTwoWayListener_241(this.obj241);
                        break;
                    case 242:
                        this.obj242 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 243:
                        this.obj243 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        this.bindingsTracking.RegisterTwoWayListener_243(this.obj243);
                        break;
                    case 244:
                        this.obj244 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 245:
                        this.obj245 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 247:
                        this.obj247 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 248:
                        this.obj248 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase>(target);
                        break;
                    case 252:
                        this.obj252 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        break;
                    case 253:
                        this.obj253 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 254:
                        this.obj254 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 255:
                        this.obj255 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 256:
                        this.obj256 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.DependencyObject>(target);
                        break;
                    case 257:
                        this.obj257 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 258:
                        this.obj258 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 259:
                        this.obj259 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 263:
                        this.obj263 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                        this.bindingsTracking.RegisterTwoWayListener_263(this.obj263);
                        break;
                    case 264:
                        this.obj264 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 274:
                        this.obj274 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.RadioButtons>(target);
                        break;
                    case 277:
                        this.obj277 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 280:
                        this.obj280 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 281:
                        this.obj281 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 282:
                        this.obj282 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                        break;
                    case 289:
                        this.obj289 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 290:
                        this.obj290 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 291:
                        this.obj291 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 301:
                        this.obj301 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 302:
                        this.obj302 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 303:
                        this.obj303 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 304:
                        this.obj304 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 305:
                        this.obj305 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 306:
                        this.obj306 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 307:
                        this.obj307 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 308:
                        this.obj308 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 309:
                        this.obj309 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 310:
                        this.obj310 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 311:
                        this.obj311 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 312:
                        this.obj312 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 313:
                        this.obj313 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 314:
                        this.obj314 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 315:
                        this.obj315 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 316:
                        this.obj316 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 317:
                        this.obj317 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 318:
                        this.obj318 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 319:
                        this.obj319 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 320:
                        this.obj320 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 321:
                        this.obj321 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 322:
                        this.obj322 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 323:
                        this.obj323 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 324:
                        this.obj324 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 325:
                        this.obj325 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 326:
                        this.obj326 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 327:
                        this.obj327 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 328:
                        this.obj328 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 329:
                        this.obj329 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 330:
                        this.obj330 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 331:
                        this.obj331 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 332:
                        this.obj332 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 333:
                        this.obj333 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 334:
                        this.obj334 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 335:
                        this.obj335 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 336:
                        this.obj336 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 337:
                        this.obj337 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 338:
                        this.obj338 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 339:
                        this.obj339 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                        break;
                    case 340:
                        this.obj340 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 341:
                        this.obj341 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 342:
                        this.obj342 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 343:
                        this.obj343 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 344:
                        this.obj344 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 345:
                        this.obj345 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 346:
                        this.obj346 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    case 347:
                        this.obj347 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 348:
                        this.obj348 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                        break;
                    case 349:
                        this.obj349 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 350:
                        this.obj350 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 351:
                        this.obj351 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 352:
                        this.obj352 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 353:
                        this.obj353 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 354:
                        this.obj354 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 355:
                        this.obj355 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 356:
                        this.obj356 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 357:
                        this.obj357 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 358:
                        this.obj358 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    case 359:
                        this.obj359 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}

#pragma warning disable 1591

namespace SelvoNor.Views
{
    public sealed partial class MainPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class MainPage_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            global::SelvoNor.Views.MainPage.IMainPage_Bindings
        {
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                case 4: // Views/MainPage.xaml line 42
                    obj4 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 5: // Views/MainPage.xaml line 75
                    obj5 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 6: // Views/MainPage.xaml line 80
                    obj6 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 7: // Views/MainPage.xaml line 88
                    obj7 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 8: // Views/MainPage.xaml line 101
                    obj8 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 9: // Views/MainPage.xaml line 113
                    obj9 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 10: // Views/MainPage.xaml line 117
                    obj10 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                    break;
                case 11: // Views/MainPage.xaml line 122
                    obj11 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 12: // Views/MainPage.xaml line 130
                    obj12 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 13: // Views/MainPage.xaml line 137
                    obj13 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 14: // Views/MainPage.xaml line 138
                    obj14 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 15: // Views/MainPage.xaml line 138
                    obj15 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 16: // Views/MainPage.xaml line 159
                    obj16 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 17: // Views/MainPage.xaml line 161
                    obj17 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 18: // Views/MainPage.xaml line 171
                    obj18 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 21: // Views/MainPage.xaml line 217
                    obj21 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    break;
                case 22: // Views/MainPage.xaml line 219
                    obj22 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.V21SidebarTabBar>(target);
                    break;
                case 23: // Views/MainPage.xaml line 235
                    obj23 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ScrollViewer>(target);
                    break;
                case 24: // Views/MainPage.xaml line 240
                    obj24 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ScrollViewer>(target);
                    break;
                case 25: // Views/MainPage.xaml line 311
                    obj25 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ScrollViewer>(target);
                    break;
                case 26: // Views/MainPage.xaml line 236
                    obj26 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.SidebarPanel>(target);
                    break;
                case 27: // Views/MainPage.xaml line 241
                    obj27 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.V21HighlightGuideSidebarPanel>(target);
                    break;
                case 28: // Views/MainPage.xaml line 312
                    obj28 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.V21PictureSidebarPanel>(target);
                    break;
                case 31: // Views/MainPage.xaml line 425
                    obj31 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.PreviewPanel>(target);
                    break;
                case 32: // Views/MainPage.xaml line 537
                    obj32 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.MonitorAnalysisOverlay>(target);
                    break;
                case 33: // Views/MainPage.xaml line 549
                    obj33 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.CompositionGuides>(target);
                    break;
                case 34: // Views/MainPage.xaml line 550
                    obj34 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.CompositionGuides>(target);
                    break;
                case 35: // Views/MainPage.xaml line 628
                    obj35 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 36: // Views/MainPage.xaml line 645
                    obj36 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 37: // Views/MainPage.xaml line 652
                    obj37 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 41: // Views/MainPage.xaml line 703
                    obj41 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.SleepOverlay>(target);
                    break;
                case 42: // Views/MainPage.xaml line 712
                    obj42 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    break;
                case 43: // Views/MainPage.xaml line 717
                    obj43 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.HudOverlay>(target);
                    break;
                case 45: // Views/MainPage.xaml line 810
                    obj45 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 46: // Views/MainPage.xaml line 821
                    obj46 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 47: // Views/MainPage.xaml line 852
                    obj47 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    break;
                case 48: // Views/MainPage.xaml line 861
                    obj48 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.ToastNotification>(target);
                    break;
                case 49: // Views/MainPage.xaml line 836
                    obj49 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 50: // Views/MainPage.xaml line 836
                    obj50 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 51: // Views/MainPage.xaml line 821
                    obj51 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 55: // Views/MainPage.xaml line 835
                    obj55 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 56: // Views/MainPage.xaml line 838
                    obj56 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 57: // Views/MainPage.xaml line 843
                    obj57 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 58: // Views/MainPage.xaml line 850
                    obj58 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 59: // Views/MainPage.xaml line 857
                    obj59 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 60: // Views/MainPage.xaml line 861
                    obj60 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 62: // Views/MainPage.xaml line 901
                    obj62 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 63: // Views/MainPage.xaml line 918
                    obj63 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 64: // Views/MainPage.xaml line 929
                    obj64 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 66: // Views/MainPage.xaml line 898
                    obj66 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 67: // Views/MainPage.xaml line 915
                    obj67 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 68: // Views/MainPage.xaml line 920
                    obj68 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                    break;
                case 72: // Views/MainPage.xaml line 955
                    obj72 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                    break;
                case 73: // Views/MainPage.xaml line 964
                    obj73 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 74: // Views/MainPage.xaml line 972
                    obj74 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 76: // Views/MainPage.xaml line 1006
                    obj76 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 77: // Views/MainPage.xaml line 1026
                    obj77 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 78: // Views/MainPage.xaml line 1042
                    obj78 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 79: // Views/MainPage.xaml line 1058
                    obj79 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 80: // Views/MainPage.xaml line 1073
                    obj80 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 81: // Views/MainPage.xaml line 1094
                    obj81 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 82: // Views/MainPage.xaml line 1102
                    obj82 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 83: // Views/MainPage.xaml line 1157
                    obj83 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 84: // Views/MainPage.xaml line 1182
                    obj84 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 85: // Views/MainPage.xaml line 1196
                    obj85 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 86: // Views/MainPage.xaml line 1201
                    obj86 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 87: // Views/MainPage.xaml line 1218
                    obj87 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 88: // Views/MainPage.xaml line 1223
                    obj88 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 93: // Views/MainPage.xaml line 1262
                    obj93 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 94: // Views/MainPage.xaml line 1268
                    obj94 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 95: // Views/MainPage.xaml line 1296
                    obj95 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 96: // Views/MainPage.xaml line 1302
                    obj96 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 97: // Views/MainPage.xaml line 1307
                    obj97 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 98: // Views/MainPage.xaml line 1315
                    obj98 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 99: // Views/MainPage.xaml line 1332
                    obj99 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                    bindingsTracking.RegisterTwoWayListener_99(obj99);
                    break;
                case 100: // Views/MainPage.xaml line 1338
                    obj100 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                    break;
                case 101: // Views/MainPage.xaml line 1345
                    obj101 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 102: // Views/MainPage.xaml line 1352
                    obj102 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 103: // Views/MainPage.xaml line 1372
                    obj103 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 104: // Views/MainPage.xaml line 1380
                    obj104 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 105: // Views/MainPage.xaml line 1386
                    obj105 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 106: // Views/MainPage.xaml line 874
                    obj106 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 108: // Views/MainPage.xaml line 881
                    obj108 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Media.ImageBrush>(target);
                    break;
                case 109: // Views/MainPage.xaml line 896
                    obj109 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 110: // Views/MainPage.xaml line 888
                    obj110 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 111: // Views/MainPage.xaml line 889
                    obj111 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 112: // Views/MainPage.xaml line 904
                    obj112 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    break;
                case 114: // Views/MainPage.xaml line 921
                    obj114 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    break;
                case 115: // Views/MainPage.xaml line 925
                    obj115 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    break;
                case 116: // Views/MainPage.xaml line 933
                    obj116 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    break;
                case 117: // Views/MainPage.xaml line 942
                    obj117 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    break;
                case 119: // Views/MainPage.xaml line 871
                    obj119 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 120: // Views/MainPage.xaml line 865
                    obj120 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 121: // Views/MainPage.xaml line 869
                    obj121 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 122: // Views/MainPage.xaml line 878
                    obj122 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 123: // Views/MainPage.xaml line 885
                    obj123 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 124: // Views/MainPage.xaml line 1448
                    obj124 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 125: // Views/MainPage.xaml line 1454
                    obj125 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 126: // Views/MainPage.xaml line 1462
                    obj126 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 127: // Views/MainPage.xaml line 1468
                    obj127 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 128: // Views/MainPage.xaml line 1476
                    obj128 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 129: // Views/MainPage.xaml line 1482
                    obj129 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 130: // Views/MainPage.xaml line 1488
                    obj130 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 131: // Views/MainPage.xaml line 1444
                    obj131 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 132: // Views/MainPage.xaml line 1408
                    obj132 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 133: // Views/MainPage.xaml line 1410
                    obj133 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 134: // Views/MainPage.xaml line 1420
                    obj134 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    bindingsTracking.RegisterTwoWayListener_134(obj134);
                    break;
                case 135: // Views/MainPage.xaml line 1433
                    obj135 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 136: // Views/MainPage.xaml line 1428
                    obj136 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 137: // Views/MainPage.xaml line 1439
                    obj137 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                    break;
                case 138: // Views/MainPage.xaml line 1552
                    obj138 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 139: // Views/MainPage.xaml line 1546
                    obj139 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 140: // Views/MainPage.xaml line 1550
                    obj140 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 141: // Views/MainPage.xaml line 1551
                    obj141 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 142: // Views/MainPage.xaml line 1556
                    obj142 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 143: // Views/MainPage.xaml line 1587
                    obj143 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 144: // Views/MainPage.xaml line 1636
                    obj144 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 145: // Views/MainPage.xaml line 1678
                    obj145 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 146: // Views/MainPage.xaml line 1674
                    obj146 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 147: // Views/MainPage.xaml line 1675
                    obj147 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 148: // Views/MainPage.xaml line 1681
                    obj148 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 149: // Views/MainPage.xaml line 1688
                    obj149 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 150: // Views/MainPage.xaml line 1668
                    obj150 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 151: // Views/MainPage.xaml line 1673
                    obj151 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 152: // Views/MainPage.xaml line 1582
                    obj152 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                    break;
                case 153: // Views/MainPage.xaml line 1613
                    obj153 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 154: // Views/MainPage.xaml line 1623
                    obj154 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 155: // Views/MainPage.xaml line 1633
                    obj155 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 156: // Views/MainPage.xaml line 1650
                    obj156 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SplitButton>(target);
                    break;
                case 157: // Views/MainPage.xaml line 1657
                    obj157 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SplitButton>(target);
                    break;
                case 158: // Views/MainPage.xaml line 1665
                    obj158 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 159: // Views/MainPage.xaml line 1706
                    obj159 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 160: // Views/MainPage.xaml line 1718
                    obj160 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 161: // Views/MainPage.xaml line 1730
                    obj161 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.V21ToolbarPill>(target);
                    break;
                case 164: // Views/MainPage.xaml line 1738
                    obj164 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 165: // Views/MainPage.xaml line 1744
                    obj165 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 166: // Views/MainPage.xaml line 1745
                    obj166 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 167: // Views/MainPage.xaml line 1763
                    obj167 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 168: // Views/MainPage.xaml line 1767
                    obj168 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 169: // Views/MainPage.xaml line 1760
                    obj169 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 171: // Views/MainPage.xaml line 1796
                    obj171 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 172: // Views/MainPage.xaml line 1814
                    obj172 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 173: // Views/MainPage.xaml line 1808
                    obj173 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 174: // Views/MainPage.xaml line 1803
                    obj174 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 180: // Views/MainPage.xaml line 1848
                    obj180 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 181: // Views/MainPage.xaml line 1856
                    obj181 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 182: // Views/MainPage.xaml line 1861
                    obj182 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 191: // Views/MainPage.xaml line 2151
                    obj191 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                    break;
                case 192: // Views/MainPage.xaml line 2154
                    obj192 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                    break;
                case 193: // Views/MainPage.xaml line 2157
                    obj193 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 194: // Views/MainPage.xaml line 2167
                    obj194 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                    break;
                case 195: // Views/MainPage.xaml line 2188
                    obj195 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    bindingsTracking.RegisterTwoWayListener_195(obj195);
                    break;
                case 196: // Views/MainPage.xaml line 1887
                    obj196 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 197: // Views/MainPage.xaml line 1889
                    obj197 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 198: // Views/MainPage.xaml line 1951
                    obj198 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 199: // Views/MainPage.xaml line 1893
                    obj199 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 201: // Views/MainPage.xaml line 1884
                    obj201 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 202: // Views/MainPage.xaml line 1905
                    obj202 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 203: // Views/MainPage.xaml line 1935
                    obj203 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 204: // Views/MainPage.xaml line 1941
                    obj204 = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.SourceSwitchSuggestionBanner>(target);
                    break;
                case 205: // Views/MainPage.xaml line 1867
                    obj205 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 206: // Views/MainPage.xaml line 1928
                    obj206 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 209: // Views/MainPage.xaml line 1849
                    obj209 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 210: // Views/MainPage.xaml line 1857
                    obj210 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 213: // Views/MainPage.xaml line 1995
                    obj213 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 214: // Views/MainPage.xaml line 1996
                    obj214 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 215: // Views/MainPage.xaml line 1997
                    obj215 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 216: // Views/MainPage.xaml line 1998
                    obj216 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 217: // Views/MainPage.xaml line 1999
                    obj217 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 218: // Views/MainPage.xaml line 2001
                    obj218 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 219: // Views/MainPage.xaml line 2002
                    obj219 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 221: // Views/MainPage.xaml line 2019
                    obj221 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 222: // Views/MainPage.xaml line 2020
                    obj222 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 223: // Views/MainPage.xaml line 2021
                    obj223 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 224: // Views/MainPage.xaml line 2022
                    obj224 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 225: // Views/MainPage.xaml (Picture menu)
                    obj225 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.DropDownButton>(target);
                    break;
                case 226: // Views/MainPage.xaml (Picture menu)
                    obj226 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PathIcon>(target);
                    break;
                case 227: // Views/MainPage.xaml (Picture menu)
                    obj227 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 228: // Views/MainPage.xaml (Picture menu)
                    obj228 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                    break;
                case 229: // Views/MainPage.xaml (Picture menu)
                    obj229 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem>(target);
                    break;
                case 230: // Views/MainPage.xaml (Picture menu)
                    obj230 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    break;
                case 231: // Views/MainPage.xaml (Picture menu)
                    obj231 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    break;
                case 232: // Views/MainPage.xaml (Picture menu)
                    obj232 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem>(target);
                    break;
                case 233: // Views/MainPage.xaml (Picture menu)
                    obj233 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    break;
                case 234: // Views/MainPage.xaml (Picture menu)
                    obj234 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem>(target);
                    break;
                case 235: // Views/MainPage.xaml (Picture menu)
                    obj235 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    break;
                default:
                    break;
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }
            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                initialized = true;
            }
            public void StopTracking()
            {
                bindingsTracking.ReleaseAllListeners();
                initialized = false;
            }
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
            public bool SetDataRoot(object newDataRoot)
            {
                bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::SelvoNor.Views.MainPage>(newDataRoot);
                    return true;
                }
                return false;
            }
            public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                Initialize();
            }
            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                Initialize();
            }
            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources == null) {
                    global::Microsoft.UI.Xaml.FrameworkElement root;
                    this.converterLookupRoot.TryGetTarget(out root);
                    this.localResources = root.Resources;
                    this.converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(localResources.ContainsKey(key) ? localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }
            private bool TryGet_ViewModel_HighlightAccessBadge(out string val)
            {
                global::SelvoNor.ViewModels.MainViewModel obj;
                if (this.TryGet_ViewModel(out obj)  &&
                    obj != null)
                {
                    val = obj.HighlightAccessBadge;
                    return true;
                }
                val = default(string);
                return false;
            }
            private bool TryGet_ViewModel(out global::SelvoNor.ViewModels.MainViewModel val)
            {
                global::SelvoNor.Views.MainPage obj;
                if (this.TryGet_(out obj) &&
                    obj != null)
                {
                    val = obj.ViewModel;
                    return true;
                }
                val = default(global::SelvoNor.ViewModels.MainViewModel);
                return false;
            }
            private bool TryGet_(out global::SelvoNor.Views.MainPage val)
            {
                val = dataRoot;
                return true;
            }
            private bool TryGet_ViewModel_SilentReplayAccessBadge(out string val)
            {
                global::SelvoNor.ViewModels.MainViewModel obj;
                if (this.TryGet_ViewModel(out obj)  &&
                    obj != null)
                {
                    val = obj.SilentReplayAccessBadge;
                    return true;
                }
                val = default(string);
                return false;
            }
            private bool TryGet_ViewModel_ReplayAccessBadge(out string val)
            {
                global::SelvoNor.ViewModels.MainViewModel obj;
                if (this.TryGet_ViewModel(out obj)  &&
                    obj != null)
                {
                    val = obj.ReplayAccessBadge;
                    return true;
                }
                val = default(string);
                return false;
            }
            private bool TryGet_ViewModel_GifAccessBadge(out string val)
            {
                global::SelvoNor.ViewModels.MainViewModel obj;
                if (this.TryGet_ViewModel(out obj)  &&
                    obj != null)
                {
                    val = obj.GifAccessBadge;
                    return true;
                }
                val = default(string);
                return false;
            }
        };
    }
}



#pragma warning restore 1591

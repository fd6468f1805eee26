#pragma warning disable 1591

namespace SelvoNor
{
    /// <summary>
    /// MainWindow: the part that the XAML compiler would generate from MainWindow.xaml.
    /// </summary>
    partial class MainWindow : global::Microsoft.UI.Xaml.Window, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private global::Microsoft.UI.Xaml.Controls.RowDefinition TitleBarRow;
        private global::Microsoft.UI.Xaml.Controls.Grid TitleBarSurface;
        private global::Microsoft.UI.Xaml.Controls.StackPanel TitleBrandPanel;
        private global::Microsoft.UI.Xaml.Controls.TextBlock TitleBrandText;
        private global::Microsoft.UI.Xaml.Controls.MenuBar TitleMenuBar;
        private global::Microsoft.UI.Xaml.Controls.Grid TitleBarDragRegion;
        private global::SelvoNor.Views.MainPage RootPage;
        private bool _contentLoaded;
        private MainWindow_obj1_Bindings? bindings;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
        public void InitializeComponent()
        {
            if (_contentLoaded) return;
            _contentLoaded = true;
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///MainWindow.xaml"), global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);
            bindings?.Initialize();
        }

        public void Connect(int connectionId, object target)
        {
            bindings ??= new MainWindow_obj1_Bindings(this);
            switch (connectionId)
            {
                case 1:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.RowDefinition)target;
                    this.TitleBarRow = element;
                    break;
                }
                case 2:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.Grid)target;
                    this.TitleBarSurface = element;
                    break;
                }
                case 3:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.StackPanel)target;
                    this.TitleBrandPanel = element;
                    break;
                }
                case 4:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                    this.TitleBrandText = element;
                    break;
                }
                case 5:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuBar)target;
                    this.TitleMenuBar = element;
                    break;
                }
                case 6:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuBarItem)target;
                    bindings.Track6(element);
                    break;
                }
                case 7:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track7(element);
                    break;
                }
                case 8:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track8(element);
                    break;
                }
                case 9:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track9(element);
                    break;
                }
                case 10:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track10(element);
                    break;
                }
                case 11:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuBarItem)target;
                    bindings.Track11(element);
                    break;
                }
                case 12:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track12(element);
                    break;
                }
                case 13:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track13(element);
                    break;
                }
                case 14:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track14(element);
                    break;
                }
                case 15:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuBarItem)target;
                    bindings.Track15(element);
                    break;
                }
                case 16:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track16(element);
                    break;
                }
                case 17:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track17(element);
                    break;
                }
                case 18:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track18(element);
                    break;
                }
                case 19:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.ToggleMenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track19(element);
                    break;
                }
                case 20:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track20(element);
                    break;
                }
                case 21:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track21(element);
                    break;
                }
                case 22:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.ToggleMenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track22(element);
                    break;
                }
                case 23:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuBarItem)target;
                    bindings.Track23(element);
                    break;
                }
                case 24:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track24(element);
                    break;
                }
                case 25:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track25(element);
                    break;
                }
                case 26:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track26(element);
                    break;
                }
                case 27:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuBarItem)target;
                    bindings.Track27(element);
                    break;
                }
                case 28:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track28(element);
                    break;
                }
                case 29:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track29(element);
                    break;
                }
                case 30:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem)target;
                    bindings.Track30(element);
                    break;
                }
                case 31:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track31(element);
                    break;
                }
                case 32:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track32(element);
                    break;
                }
                case 33:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track33(element);
                    break;
                }
                case 34:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track34(element);
                    break;
                }
                case 35:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track35(element);
                    break;
                }
                case 36:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track36(element);
                    break;
                }
                case 37:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track37(element);
                    break;
                }
                case 38:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track38(element);
                    break;
                }
                case 39:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track39(element);
                    break;
                }
                case 40:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track40(element);
                    break;
                }
                case 41:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuBarItem)target;
                    bindings.Track41(element);
                    break;
                }
                case 42:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track42(element);
                    break;
                }
                case 43:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track43(element);
                    break;
                }
                case 44:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuBarItem)target;
                    bindings.Track44(element);
                    break;
                }
                case 45:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnHubFirmwareClick;
                    bindings.Track45(element);
                    break;
                }
                case 46:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track46(element);
                    break;
                }
                case 47:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track47(element);
                    break;
                }
                case 48:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuBarItem)target;
                    bindings.Track48(element);
                    break;
                }
                case 49:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnV21MenuCommandClick;
                    bindings.Track49(element);
                    break;
                }
                case 50:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnV21MenuCommandClick;
                    bindings.Track50(element);
                    break;
                }
                case 51:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnV21MenuCommandClick;
                    bindings.Track51(element);
                    break;
                }
                case 52:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnV21MenuCommandClick;
                    bindings.Track52(element);
                    break;
                }
                case 53:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnV21MenuCommandClick;
                    bindings.Track53(element);
                    break;
                }
                case 54:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnV21MenuCommandClick;
                    bindings.Track54(element);
                    break;
                }
                case 55:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnV21MenuCommandClick;
                    bindings.Track55(element);
                    break;
                }
                case 56:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnV21MenuCommandClick;
                    bindings.Track56(element);
                    break;
                }
                case 57:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnV21MenuCommandClick;
                    bindings.Track57(element);
                    break;
                }
                case 58:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnV21MenuCommandClick;
                    bindings.Track58(element);
                    break;
                }
                case 59:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuBarItem)target;
                    bindings.Track59(element);
                    break;
                }
                case 60:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track60(element);
                    break;
                }
                case 61:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track61(element);
                    break;
                }
                case 62:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track62(element);
                    break;
                }
                case 63:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track63(element);
                    break;
                }
                case 64:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track64(element);
                    break;
                }
                case 65:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track65(element);
                    break;
                }
                case 66:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track66(element);
                    break;
                }
                case 67:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target;
                    element.Click += this.OnTitleBarCommandClick;
                    bindings.Track67(element);
                    break;
                }
                case 68:
                {
                    var element = (global::Microsoft.UI.Xaml.Controls.Grid)target;
                    this.TitleBarDragRegion = element;
                    break;
                }
                case 69:
                {
                    var element = (global::SelvoNor.Views.MainPage)target;
                    this.RootPage = element;
                    break;
                }
            }
        }

        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target) => null!;

        private IMainWindow_Bindings Bindings => bindings ??= new MainWindow_obj1_Bindings(this);

        private interface IMainWindow_Bindings
        {
            void Initialize();
            void Update();
            void StopTracking();
        }

        /// <summary>Sets each x:Bind target from its path; OneWay paths again when their source raises PropertyChanged.</summary>
        private sealed class MainWindow_obj1_Bindings : IMainWindow_Bindings
        {
            private readonly MainWindow dataRoot;
            private readonly global::System.Collections.Generic.List<global::System.Action> all = new();
            private readonly global::System.Collections.Generic.Dictionary<string, global::System.Action> oneWay = new();
            private global::System.ComponentModel.INotifyPropertyChanged? tracked;

            public MainWindow_obj1_Bindings(MainWindow dataRoot) => this.dataRoot = dataRoot;

            public void Track6(global::Microsoft.UI.Xaml.Controls.MenuBarItem element)
            {
                Add(() => element.Title = dataRoot.RootPage.MenuFileLabel, null);
            }

            public void Track7(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuRecordLabel, null);
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.RecordShortcutText, null);
            }

            public void Track8(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.ScreenshotLabel, null);
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.ScreenshotShortcutText, null);
                Add(() => element.IsEnabled = dataRoot.RootPage.IsSingleViewMode, null);
            }

            public void Track9(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuOpenOutputLabel, null);
            }

            public void Track10(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuExitLabel, null);
            }

            public void Track11(global::Microsoft.UI.Xaml.Controls.MenuBarItem element)
            {
                Add(() => element.Title = dataRoot.RootPage.MenuEditLabel, null);
            }

            public void Track12(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuDirectorUndoLabel, null);
                Add(() => element.IsEnabled = dataRoot.RootPage.CanUndoDirector, null);
            }

            public void Track13(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuDirectorRedoLabel, null);
                Add(() => element.IsEnabled = dataRoot.RootPage.CanRedoDirector, null);
            }

            public void Track14(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuSettingsLabel, null);
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.SettingsShortcutText, null);
            }

            public void Track15(global::Microsoft.UI.Xaml.Controls.MenuBarItem element)
            {
                Add(() => element.Title = dataRoot.RootPage.MenuViewLabel, null);
            }

            public void Track16(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuPreviewFitLabel, null);
            }

            public void Track17(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuFullscreenLabel, null);
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.FullscreenShortcutText, null);
            }

            public void Track18(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuCompactPreviewLabel, null);
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.CompactPreviewShortcutText, null);
            }

            public void Track19(global::Microsoft.UI.Xaml.Controls.ToggleMenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuAlwaysOnTopLabel, null);
                Add(() => element.IsChecked = dataRoot.RootPage.ViewModel.IsAlwaysOnTop, "IsAlwaysOnTop");
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.AlwaysOnTopShortcutText, null);
            }

            public void Track20(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuSidebarLabel, null);
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.SidebarShortcutText, null);
            }

            public void Track21(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuHudLabel, null);
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.HudShortcutText, null);
            }

            public void Track22(global::Microsoft.UI.Xaml.Controls.ToggleMenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.SimpleLayoutMenuLabel, null);
                Add(() => element.IsChecked = dataRoot.RootPage.IsSimpleLayout, null);
            }

            public void Track23(global::Microsoft.UI.Xaml.Controls.MenuBarItem element)
            {
                Add(() => element.Title = dataRoot.RootPage.MenuCaptureLabel, null);
            }

            public void Track24(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuSelectDeviceLabel, null);
            }

            public void Track25(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.RefreshLabel, null);
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.RefreshShortcutText, null);
            }

            public void Track26(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuMuteLabel, null);
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.MuteShortcutText, null);
            }

            public void Track27(global::Microsoft.UI.Xaml.Controls.MenuBarItem element)
            {
                Add(() => element.Title = dataRoot.RootPage.MenuWorkspaceLabel, null);
            }

            public void Track28(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.SingleViewModeLabel, null);
            }

            public void Track29(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.DirectorModeLabel, null);
            }

            public void Track30(global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.DirectorModeLabel, null);
                Add(() => element.IsEnabled = dataRoot.RootPage.CanUseDirectorCommands, null);
            }

            public void Track31(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuDirectorAddSceneLabel, null);
            }

            public void Track32(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuDirectorRenameSceneLabel, null);
            }

            public void Track33(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuDirectorAddSourcesLabel, null);
            }

            public void Track34(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuDirectorPromoteLabel, null);
            }

            public void Track35(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuDirectorInspectLabel, null);
            }

            public void Track36(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuDirectorOutputLabel, null);
            }

            public void Track37(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuLightStudioLabel, null);
                Add(() => element.IsEnabled = dataRoot.RootPage.IsSingleViewMode, null);
            }

            public void Track38(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuCompositionLabel, null);
                Add(() => element.IsEnabled = dataRoot.RootPage.IsSingleViewMode, null);
            }

            public void Track39(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuAdjustmentLabel, null);
                Add(() => element.IsEnabled = dataRoot.RootPage.ViewModel.CanEditCapturePicture, "CanEditCapturePicture");
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.AdjustmentShortcutText, null);
            }

            public void Track40(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuAndroidPhoneSourceLabel, null);
            }

            public void Track41(global::Microsoft.UI.Xaml.Controls.MenuBarItem element)
            {
                Add(() => element.Title = dataRoot.RootPage.MenuAccountProLabel, null);
            }

            public void Track42(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuAccountLabel, null);
            }

            public void Track43(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuProLabel, null);
            }

            public void Track44(global::Microsoft.UI.Xaml.Controls.MenuBarItem element)
            {
                Add(() => element.Title = dataRoot.RootPage.MenuToolsLabel, null);
            }

            public void Track45(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.HubFirmwareMenuLabel, null);
            }

            public void Track46(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuOpenLogsLabel, null);
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.LogsShortcutText, null);
            }

            public void Track47(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuCopyDiagnosticsLabel, null);
            }

            public void Track48(global::Microsoft.UI.Xaml.Controls.MenuBarItem element)
            {
                Add(() => element.Title = dataRoot.RootPage.MenuV21HubTitle, null);
                Add(() => element.Visibility = dataRoot.RootPage.V21LabMenuVisibility, null);
            }

            public void Track49(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuV21ToggleLabel, null);
            }

            public void Track50(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuV21CompareLabel, null);
            }

            public void Track51(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuV21Scenario1Label, null);
            }

            public void Track52(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuV21Scenario2Label, null);
            }

            public void Track53(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuV21Scenario3Label, null);
            }

            public void Track54(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuV21Scenario4Label, null);
            }

            public void Track55(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuV21PictureTabLabel, null);
            }

            public void Track56(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuV21HighlightTabLabel, null);
            }

            public void Track57(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuV21VirtualCameraLabel, null);
            }

            public void Track58(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuV21InboxLabel, null);
            }

            public void Track59(global::Microsoft.UI.Xaml.Controls.MenuBarItem element)
            {
                Add(() => element.Title = dataRoot.RootPage.MenuHelpLabel, null);
            }

            public void Track60(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.FeatureSearchLabel, null);
            }

            public void Track61(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.QuickStartLabel, null);
            }

            public void Track62(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuGuideLabel, null);
            }

            public void Track63(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuShortcutsLabel, null);
                Add(() => element.KeyboardAcceleratorTextOverride = dataRoot.RootPage.ShortcutsShortcutText, null);
            }

            public void Track64(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuHelpCenterLabel, null);
            }

            public void Track65(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuFeedbackLabel, null);
            }

            public void Track66(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuCheckUpdatesLabel, null);
            }

            public void Track67(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element)
            {
                Add(() => element.Text = dataRoot.RootPage.MenuAboutLabel, null);
            }

            private void Add(global::System.Action set, string? oneWayProperty)
            {
                all.Add(set);
                if (oneWayProperty is not null)
                    oneWay[oneWayProperty] = oneWay.TryGetValue(oneWayProperty, out var earlier) ? earlier + set : set;
            }

            public void Initialize() => Update();

            public void Update()
            {
                foreach (var set in all) set();
                var source = dataRoot.RootPage?.ViewModel as global::System.ComponentModel.INotifyPropertyChanged;
                if (!ReferenceEquals(source, tracked))
                {
                    StopTracking();
                    tracked = source;
                    if (tracked is not null) tracked.PropertyChanged += OnSourcePropertyChanged;
                }
            }

            public void StopTracking()
            {
                if (tracked is not null) tracked.PropertyChanged -= OnSourcePropertyChanged;
                tracked = null;
            }

            private void OnSourcePropertyChanged(object? sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName is { } name && oneWay.TryGetValue(name, out var set)) set();
                else if (string.IsNullOrEmpty(e.PropertyName)) foreach (var each in oneWay.Values) each();
            }
        }
    }
}

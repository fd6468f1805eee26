using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using WinRT.Interop;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, System.ComponentModel.INotifyPropertyChanged
{
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    #region SourcePollingInterop
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern IntPtr GetForegroundWindow();

    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    static extern int GetWindowText(IntPtr hWnd, System.Text.StringBuilder lpString, int nMaxCount);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern uint GetDpiForWindow(IntPtr hWnd);
    #endregion

    public static readonly DependencyProperty OptimizeMouseClicksProperty =
        DependencyProperty.Register(
            nameof(OptimizeMouseClicks),
            typeof(bool),
            typeof(SidebarPanel),
            new PropertyMetadata(true));

    public bool OptimizeMouseClicks
    {
        get => (bool)GetValue(OptimizeMouseClicksProperty);
        set => SetValue(OptimizeMouseClicksProperty, value);
    }

    public static readonly DependencyProperty IsAudioMutedProperty =
        DependencyProperty.Register(
            nameof(IsAudioMuted),
            typeof(bool),
            typeof(SidebarPanel),
            new PropertyMetadata(false));

    public bool IsAudioMuted
    {
        get => (bool)GetValue(IsAudioMutedProperty);
        set => SetValue(IsAudioMutedProperty, value);
    }

    public bool IsMirrorEnabled
    {
        get => _viewModel?.IsMirrored ?? false;
        set
        {
            if (_viewModel != null && _viewModel.IsMirrored != value)
            {
                _viewModel.SetMirror(value);
            }
        }
    }

    public static readonly DependencyProperty IsLutEnabledProperty =
        DependencyProperty.Register(
            nameof(IsLutEnabled),
            typeof(bool),
            typeof(SidebarPanel),
            new PropertyMetadata(false));

    public bool IsLutEnabled
    {
        get => (bool)GetValue(IsLutEnabledProperty);
        set => SetValue(IsLutEnabledProperty, value);
    }

    public static readonly DependencyProperty IsProPackProperty =
        DependencyProperty.Register(
            nameof(IsProPack),
            typeof(bool),
            typeof(SidebarPanel),
            new PropertyMetadata(false));

    public bool IsProPack
    {
        get => (bool)GetValue(IsProPackProperty);
        set => SetValue(IsProPackProperty, value);
    }

    public static readonly DependencyProperty CustomLutPathProperty =
        DependencyProperty.Register(
            nameof(CustomLutPath),
            typeof(string),
            typeof(SidebarPanel),
            new PropertyMetadata(""));

    public string CustomLutPath
    {
        get => (string)GetValue(CustomLutPathProperty);
        set => SetValue(CustomLutPathProperty, value);
    }

    public static readonly DependencyProperty LutStrengthValueProperty =
        DependencyProperty.Register(
            nameof(LutStrengthValue),
            typeof(double),
            typeof(SidebarPanel),
            new PropertyMetadata(100.0));

    public static readonly DependencyProperty BrightnessValueProperty =
        DependencyProperty.Register(
            nameof(BrightnessValue),
            typeof(double),
            typeof(SidebarPanel),
            new PropertyMetadata(1.0));

    public static readonly DependencyProperty ContrastValueProperty =
        DependencyProperty.Register(
            nameof(ContrastValue),
            typeof(double),
            typeof(SidebarPanel),
            new PropertyMetadata(1.0));

    public double ContrastValue
    {
        get => (double)GetValue(ContrastValueProperty);
        set => SetValue(ContrastValueProperty, value);
    }

    public static readonly DependencyProperty SaturationValueProperty =
        DependencyProperty.Register(
            nameof(SaturationValue),
            typeof(double),
            typeof(SidebarPanel),
            new PropertyMetadata(1.0));

    public double SaturationValue
    {
        get => (double)GetValue(SaturationValueProperty);
        set => SetValue(SaturationValueProperty, value);
    }

    public static readonly DependencyProperty RecordingModeIndexProperty =
        DependencyProperty.Register(
            nameof(RecordingModeIndex),
            typeof(int),
            typeof(SidebarPanel),
            new PropertyMetadata(0));

    public static readonly DependencyProperty IsVerticalModeVisibleProperty =
        DependencyProperty.Register(
            nameof(IsVerticalModeVisible),
            typeof(bool),
            typeof(SidebarPanel),
            new PropertyMetadata(false));

    public bool IsVerticalModeVisible
    {
        get => (bool)GetValue(IsVerticalModeVisibleProperty);
        set => SetValue(IsVerticalModeVisibleProperty, value);
    }

    private MainViewModel? _viewModel;

    // XAML Binding proxies
    public MainViewModel? ViewModel { get => _viewModel; set => _viewModel = value; }
    public ObservableCollection<MediaFormat> AvailableFormats => _viewModel?.AvailableFormats ?? new();
    public ObservableCollection<string> AvailableFpsOptions => _viewModel?.AvailableFpsOptions ?? new();

    public void InitializeViewModel(MainViewModel vm)
    {
        _viewModel = vm;
        this.DataContext = _viewModel;
        InitProOverlays();
        // Pushed as every refresh is (SafeUpdateBindings), so the selections the bindings set are
        // not taken by the handlers as the user's choices.
        SafeUpdateBindings();
    }

    private partial class SidebarPanel_obj1_Bindings : IComponentConnector, ISidebarPanel_Bindings
    {
        private bool initialized = false;
        private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj141;
        private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj154;
        private global::Microsoft.UI.Xaml.Controls.Slider obj170;
        private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj184;
        private global::Microsoft.UI.Xaml.Controls.Slider obj202;
        private global::Microsoft.UI.Xaml.Controls.Slider obj206;
        private global::Microsoft.UI.Xaml.Controls.Slider obj210;
        private global::Microsoft.UI.Xaml.Controls.ComboBox obj233;
        private global::Microsoft.UI.Xaml.Controls.Slider obj235;
        private global::Microsoft.UI.Xaml.Controls.Slider obj237;
        private global::Microsoft.UI.Xaml.Controls.Slider obj239;
        private global::Microsoft.UI.Xaml.Controls.Slider obj241;
        private global::Microsoft.UI.Xaml.Controls.Slider obj243;
        private global::Microsoft.UI.Xaml.Controls.TextBox obj263;
        private global::Microsoft.UI.Xaml.Controls.RadioButtons obj274;
        private global::Microsoft.UI.Xaml.Controls.ComboBox obj289;
        private global::Microsoft.UI.Xaml.Controls.ComboBox obj290;
        private global::Microsoft.UI.Xaml.Controls.ComboBox obj291;

        private void UpdateTwoWay_141_IsOn() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                if (dataRoot.ViewModel != null) dataRoot.ViewModel.IsAudioMuted = obj141.IsOn;
            }
        }
        private void UpdateTwoWay_154_IsOn() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                dataRoot.IsMirrorEnabled = obj154.IsOn;
            }
        }
        private void UpdateTwoWay_170_Value() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                dataRoot.LutStrengthValue = obj170.Value;
            }
        }
        private void UpdateTwoWay_184_IsOn() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                dataRoot.IsLutEnabled = obj184.IsOn;
            }
        }
        private void UpdateTwoWay_202_Value() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                dataRoot.SaturationValue = obj202.Value;
            }
        }
        private void UpdateTwoWay_206_Value() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                dataRoot.ContrastValue = obj206.Value;
            }
        }
        private void UpdateTwoWay_210_Value() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                dataRoot.BrightnessValue = obj210.Value;
            }
        }
        private void UpdateTwoWay_233_SelectedValue() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                if (dataRoot.ViewModel != null) dataRoot.ViewModel.SelectedBeautyPresetId = (string)obj233.SelectedValue;
            }
        }
        private void UpdateTwoWay_235_Value() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                if (dataRoot.ViewModel != null) dataRoot.ViewModel.BeautyStrength = obj235.Value;
            }
        }
        private void UpdateTwoWay_237_Value() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                if (dataRoot.ViewModel != null) dataRoot.ViewModel.BeautyLift = obj237.Value;
            }
        }
        private void UpdateTwoWay_239_Value() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                if (dataRoot.ViewModel != null) dataRoot.ViewModel.BeautyWarmth = obj239.Value;
            }
        }
        private void UpdateTwoWay_241_Value() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                if (dataRoot.ViewModel != null) dataRoot.ViewModel.BeautyContrast = obj241.Value;
            }
        }
        private void UpdateTwoWay_243_Value() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                if (dataRoot.ViewModel != null) dataRoot.ViewModel.BeautyRosiness = obj243.Value;
            }
        }
        private void UpdateTwoWay_263_Text() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                if (dataRoot.ViewModel != null && dataRoot.ViewModel.Settings != null) dataRoot.ViewModel.Settings.FilePrefix = obj263.Text;
            }
        }
        private void UpdateTwoWay_274_SelectedIndex() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                dataRoot.RecordingModeIndex = obj274.SelectedIndex;
            }
        }
        private void UpdateTwoWay_289_SelectedItem() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                if (dataRoot.ViewModel != null) dataRoot.ViewModel.SelectedFormat = (global::SelvoNor.Models.MediaFormat)obj289.SelectedItem;
            }
        }
        private void UpdateTwoWay_290_SelectedItem() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                if (dataRoot.ViewModel != null) dataRoot.ViewModel.SelectedFpsOption = (string)obj290.SelectedItem;
            }
        }
        private void UpdateTwoWay_291_SelectedIndex() 
        {
            if (this.initialized && this.dataRoot != null)
            {
                if (dataRoot.ViewModel != null) dataRoot.ViewModel.PreviewScaleMode = obj291.SelectedIndex;
            }
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
        [DebuggerNonUserCode]
        private partial class SidebarPanel_obj1_BindingsTracking
        {
            private global::System.WeakReference<SidebarPanel_obj1_Bindings> weakRefToBindingObj; 
            private global::SelvoNor.ViewModels.MainViewModel cache_ViewModel;
            private global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Models.MediaFormat> cache_ViewModel_AvailableFormats;
            private global::System.Collections.ObjectModel.ObservableCollection<string> cache_ViewModel_AvailableFpsOptions;
            public SidebarPanel_obj1_BindingsTracking(SidebarPanel_obj1_Bindings obj)
            {
                weakRefToBindingObj = new global::System.WeakReference<SidebarPanel_obj1_Bindings>(obj);
            }

            public SidebarPanel_obj1_Bindings TryGetBindingObject()
            {
                SidebarPanel_obj1_Bindings bindingObject = null;
                if (weakRefToBindingObj != null)
                {
                    weakRefToBindingObj.TryGetTarget(out bindingObject);
                    if (bindingObject == null)
                    {
                        weakRefToBindingObj = null;
                        ReleaseAllListeners();
                    }
                }
                return bindingObject;
            }
            public void ReleaseAllListeners()
            {
                UpdateChildListeners_(null);
                UpdateChildListeners_ViewModel(null);
                UpdateChildListeners_ViewModel_AvailableFormats(null);
                UpdateChildListeners_ViewModel_AvailableFpsOptions(null);
            }

            // The beauty sliders' and the file prefix's two-way listeners, which Connect registers for
            // the writers above: a slider writes back each value it takes, the prefix box its text
            // when it loses focus (TextBox.Text's default trigger).
            public void RegisterTwoWayListener_235(global::Microsoft.UI.Xaml.Controls.Slider sourceObject) =>
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, (_, _) => TryGetBindingObject()?.UpdateTwoWay_235_Value());
            public void RegisterTwoWayListener_237(global::Microsoft.UI.Xaml.Controls.Slider sourceObject) =>
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, (_, _) => TryGetBindingObject()?.UpdateTwoWay_237_Value());
            public void RegisterTwoWayListener_239(global::Microsoft.UI.Xaml.Controls.Slider sourceObject) =>
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, (_, _) => TryGetBindingObject()?.UpdateTwoWay_239_Value());
            public void RegisterTwoWayListener_241(global::Microsoft.UI.Xaml.Controls.Slider sourceObject) =>
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, (_, _) => TryGetBindingObject()?.UpdateTwoWay_241_Value());
            public void RegisterTwoWayListener_243(global::Microsoft.UI.Xaml.Controls.Slider sourceObject) =>
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, (_, _) => TryGetBindingObject()?.UpdateTwoWay_243_Value());
            public void RegisterTwoWayListener_263(global::Microsoft.UI.Xaml.Controls.TextBox sourceObject) =>
                sourceObject.LostFocus += (_, _) => TryGetBindingObject()?.UpdateTwoWay_263_Text();
        }
    }
}

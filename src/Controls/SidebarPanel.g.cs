#pragma warning disable 1591

namespace SelvoNor.Controls
{
    /// <summary>
    /// SidebarPanel
    /// </summary>
    public sealed partial class SidebarPanel : global::Microsoft.UI.Xaml.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class SidebarPanel_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ISidebarPanel_Bindings
        {
            private partial class SidebarPanel_obj1_BindingsTracking
            {
                global::SelvoNor.ViewModels.MainViewModel cache_ViewModel = null;
                global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Models.MediaFormat> cache_ViewModel_AvailableFormats = null;
                global::System.Collections.ObjectModel.ObservableCollection<string> cache_ViewModel_AvailableFpsOptions = null;


                public void UpdateChildListeners_(global::SelvoNor.Controls.SidebarPanel obj)
                {
                    global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                    if(bindings != null)
                    {
                        if (bindings.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= PropertyChanged_;
                        }
                        if (obj != null)
                        {
                            bindings.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }
                public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        global::SelvoNor.ViewModels.MainViewModel data = sender as global::SelvoNor.ViewModels.MainViewModel;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if(data != null)
                            {
                                bindings.Update_ViewModel_IsAutomaticUpdateCheckEnabled(data.IsAutomaticUpdateCheckEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedLanguageIndex(data.SelectedLanguageIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_OrganizeMediaByDate(data.OrganizeMediaByDate, DATA_CHANGED);
                                bindings.Update_ViewModel_GameTimerDisplay(data.GameTimerDisplay, DATA_CHANGED);
                                bindings.Update_ViewModel_IsHlHourlyLimitEnabled(data.IsHlHourlyLimitEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_ReplayDurationIndex(data.ReplayDurationIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_HighlightCount(data.HighlightCount, DATA_CHANGED);
                                bindings.Update_ViewModel_HlAutoSliceEnabled(data.HlAutoSliceEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_HlAutoSave(data.HlAutoSave, DATA_CHANGED);
                                bindings.Update_ViewModel_HlOcrEnabled(data.HlOcrEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_HlAudioEnabled(data.HlAudioEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_HlVisualEnabled(data.HlVisualEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_IsHighlightDetectionEnabled(data.IsHighlightDetectionEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_HighlightAccessBadge(data.HighlightAccessBadge, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedAudioDevice(data.SelectedAudioDevice, DATA_CHANGED);
                                bindings.Update_ViewModel_IsAudioMuted(data.IsAudioMuted, DATA_CHANGED);
                                bindings.Update_ViewModel_AdjustmentAccessBadge(data.AdjustmentAccessBadge, DATA_CHANGED);
                                bindings.Update_ViewModel_IsImageAdjustmentUnlocked(data.IsImageAdjustmentUnlocked, DATA_CHANGED);
                                bindings.Update_ViewModel_FilterAccessBadge(data.FilterAccessBadge, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyStatusText(data.BeautyStatusText, DATA_CHANGED);
                                bindings.Update_ViewModel_IsBeautyEnabled(data.IsBeautyEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyPresetOptions(data.BeautyPresetOptions, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedBeautyPresetId(data.SelectedBeautyPresetId, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyStrength(data.BeautyStrength, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyLift(data.BeautyLift, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyWarmth(data.BeautyWarmth, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyContrast(data.BeautyContrast, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyRosiness(data.BeautyRosiness, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyAccessBadge(data.BeautyAccessBadge, DATA_CHANGED);
                                bindings.Update_ViewModel_RecordingResolutionIndex(data.RecordingResolutionIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_Settings(data.Settings, DATA_CHANGED);
                                bindings.Update_ViewModel_BitrateDisplay(data.BitrateDisplay, DATA_CHANGED);
                                bindings.Update_ViewModel_IsInstantReplayEnabled(data.IsInstantReplayEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_ReplayAccessBadge(data.ReplayAccessBadge, DATA_CHANGED);
                                bindings.Update_ViewModel_AvailableFormats(data.AvailableFormats, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedFormat(data.SelectedFormat, DATA_CHANGED);
                                bindings.Update_ViewModel_AvailableFpsOptions(data.AvailableFpsOptions, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedFpsOption(data.SelectedFpsOption, DATA_CHANGED);
                                bindings.Update_ViewModel_PreviewScaleMode(data.PreviewScaleMode, DATA_CHANGED);
                                bindings.Update_ViewModel_FrameContentWarningText(data.FrameContentWarningText, DATA_CHANGED);
                                bindings.Update_ViewModel_IsFrameContentWarningVisible(data.IsFrameContentWarningVisible, DATA_CHANGED);
                                bindings.Update_ViewModel_IsRecording(data.IsRecording, DATA_CHANGED);
                                bindings.Update_ViewModel_CaptureSignalStatusText(data.CaptureSignalStatusText, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propName)
                            {
                                case "IsAutomaticUpdateCheckEnabled":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_IsAutomaticUpdateCheckEnabled(data.IsAutomaticUpdateCheckEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedLanguageIndex":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_SelectedLanguageIndex(data.SelectedLanguageIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "OrganizeMediaByDate":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_OrganizeMediaByDate(data.OrganizeMediaByDate, DATA_CHANGED);
                                    }
                                    break;
                                case "GameTimerDisplay":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_GameTimerDisplay(data.GameTimerDisplay, DATA_CHANGED);
                                    }
                                    break;
                                case "IsHlHourlyLimitEnabled":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_IsHlHourlyLimitEnabled(data.IsHlHourlyLimitEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "ReplayDurationIndex":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_ReplayDurationIndex(data.ReplayDurationIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "HighlightCount":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_HighlightCount(data.HighlightCount, DATA_CHANGED);
                                    }
                                    break;
                                case "HlAutoSliceEnabled":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_HlAutoSliceEnabled(data.HlAutoSliceEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "HlAutoSave":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_HlAutoSave(data.HlAutoSave, DATA_CHANGED);
                                    }
                                    break;
                                case "HlOcrEnabled":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_HlOcrEnabled(data.HlOcrEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "HlAudioEnabled":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_HlAudioEnabled(data.HlAudioEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "HlVisualEnabled":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_HlVisualEnabled(data.HlVisualEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "IsHighlightDetectionEnabled":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_IsHighlightDetectionEnabled(data.IsHighlightDetectionEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "HighlightAccessBadge":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_HighlightAccessBadge(data.HighlightAccessBadge, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedAudioDevice":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_SelectedAudioDevice(data.SelectedAudioDevice, DATA_CHANGED);
                                    }
                                    break;
                                case "IsAudioMuted":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_IsAudioMuted(data.IsAudioMuted, DATA_CHANGED);
                                    }
                                    break;
                                case "AdjustmentAccessBadge":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_AdjustmentAccessBadge(data.AdjustmentAccessBadge, DATA_CHANGED);
                                    }
                                    break;
                                case "IsImageAdjustmentUnlocked":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_IsImageAdjustmentUnlocked(data.IsImageAdjustmentUnlocked, DATA_CHANGED);
                                    }
                                    break;
                                case "FilterAccessBadge":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_FilterAccessBadge(data.FilterAccessBadge, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyStatusText":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_BeautyStatusText(data.BeautyStatusText, DATA_CHANGED);
                                    }
                                    break;
                                case "IsBeautyEnabled":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_IsBeautyEnabled(data.IsBeautyEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyPresetOptions":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_BeautyPresetOptions(data.BeautyPresetOptions, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedBeautyPresetId":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_SelectedBeautyPresetId(data.SelectedBeautyPresetId, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyStrength":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_BeautyStrength(data.BeautyStrength, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyLift":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_BeautyLift(data.BeautyLift, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyWarmth":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_BeautyWarmth(data.BeautyWarmth, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyContrast":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_BeautyContrast(data.BeautyContrast, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyRosiness":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_BeautyRosiness(data.BeautyRosiness, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyAccessBadge":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_BeautyAccessBadge(data.BeautyAccessBadge, DATA_CHANGED);
                                    }
                                    break;
                                case "RecordingResolutionIndex":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_RecordingResolutionIndex(data.RecordingResolutionIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "Settings":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_Settings(data.Settings, DATA_CHANGED);
                                    }
                                    break;
                                case "BitrateDisplay":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_BitrateDisplay(data.BitrateDisplay, DATA_CHANGED);
                                    }
                                    break;
                                case "IsInstantReplayEnabled":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_IsInstantReplayEnabled(data.IsInstantReplayEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "ReplayAccessBadge":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_ReplayAccessBadge(data.ReplayAccessBadge, DATA_CHANGED);
                                    }
                                    break;
                                case "AvailableFormats":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_AvailableFormats(data.AvailableFormats, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedFormat":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_SelectedFormat(data.SelectedFormat, DATA_CHANGED);
                                    }
                                    break;
                                case "AvailableFpsOptions":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_AvailableFpsOptions(data.AvailableFpsOptions, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedFpsOption":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_SelectedFpsOption(data.SelectedFpsOption, DATA_CHANGED);
                                    }
                                    break;
                                case "PreviewScaleMode":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_PreviewScaleMode(data.PreviewScaleMode, DATA_CHANGED);
                                    }
                                    break;
                                case "FrameContentWarningText":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_FrameContentWarningText(data.FrameContentWarningText, DATA_CHANGED);
                                    }
                                    break;
                                case "IsFrameContentWarningVisible":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_IsFrameContentWarningVisible(data.IsFrameContentWarningVisible, DATA_CHANGED);
                                    }
                                    break;
                                case "IsRecording":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_IsRecording(data.IsRecording, DATA_CHANGED);
                                    }
                                    break;
                                case "CaptureSignalStatusText":
                                    if(data != null)
                                    {
                                        bindings.Update_ViewModel_CaptureSignalStatusText(data.CaptureSignalStatusText, DATA_CHANGED);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                public void UpdateChildListeners_ViewModel(global::SelvoNor.ViewModels.MainViewModel obj)
                {
                    if (obj != cache_ViewModel)
                    {
                        if (cache_ViewModel != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel).PropertyChanged -= PropertyChanged_ViewModel;
                            cache_ViewModel = null;
                        }
                        if (obj != null)
                        {
                            cache_ViewModel = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel;
                        }
                    }
                }
                public void PropertyChanged_ViewModel_AvailableFormats(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        if (string.IsNullOrEmpty(propName))
                        {
                        }
                        else
                        {
                            switch (propName)
                            {
                                default:
                                break;
                            }
                        }
                    }
                }

                public void CollectionChanged_ViewModel_AvailableFormats(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (TryGetBindingObject() is global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings)
                    {
                        if (e != null)
                        {
                            if (e.OldItems != null)
                            {
                            }
                            if (e.NewItems != null)
                            {
                            }
                        }
                    }
                }

                public void UpdateChildListeners_ViewModel_AvailableFormats(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Models.MediaFormat> obj)
                {
                    if (obj != cache_ViewModel_AvailableFormats)
                    {
                        if (cache_ViewModel_AvailableFormats != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_AvailableFormats).PropertyChanged -= PropertyChanged_ViewModel_AvailableFormats;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)cache_ViewModel_AvailableFormats).CollectionChanged -= CollectionChanged_ViewModel_AvailableFormats;
                            cache_ViewModel_AvailableFormats = null;
                        }
                        if (obj != null)
                        {
                            cache_ViewModel_AvailableFormats = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel_AvailableFormats;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)obj).CollectionChanged += CollectionChanged_ViewModel_AvailableFormats;
                        }
                    }
                }

                public void PropertyChanged_ViewModel_AvailableFpsOptions(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        if (string.IsNullOrEmpty(propName))
                        {
                        }
                        else
                        {
                            switch (propName)
                            {
                                default:
                                break;
                            }
                        }
                    }
                }

                public void CollectionChanged_ViewModel_AvailableFpsOptions(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (TryGetBindingObject() is global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings)
                    {
                        if (e != null)
                        {
                            if (e.OldItems != null)
                            {
                            }
                            if (e.NewItems != null)
                            {
                            }
                        }
                    }
                }

                public void UpdateChildListeners_ViewModel_AvailableFpsOptions(global::System.Collections.ObjectModel.ObservableCollection<string> obj)
                {
                    if (obj != cache_ViewModel_AvailableFpsOptions)
                    {
                        if (cache_ViewModel_AvailableFpsOptions != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_AvailableFpsOptions).PropertyChanged -= PropertyChanged_ViewModel_AvailableFpsOptions;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)cache_ViewModel_AvailableFpsOptions).CollectionChanged -= CollectionChanged_ViewModel_AvailableFpsOptions;
                            cache_ViewModel_AvailableFpsOptions = null;
                        }
                        if (obj != null)
                        {
                            cache_ViewModel_AvailableFpsOptions = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel_AvailableFpsOptions;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)obj).CollectionChanged += CollectionChanged_ViewModel_AvailableFpsOptions;
                        }
                    }
                }

                public void RegisterTwoWayListener_26(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_26_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_51(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_51_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_81(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_81_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_117(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_117_Value();
                        }
                    }));
                }

                public void RegisterTwoWayListener_120(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_120_Value();
                        }
                    }));
                }

                public void RegisterTwoWayListener_123(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_123_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_129(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_129_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_130(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_130_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_131(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_131_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_132(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_132_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_139(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedItemProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_139_SelectedItem();
                        }
                    }));
                }

                public void RegisterTwoWayListener_141(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_141_IsOn();
                        }
                    }));
                }

                public void RegisterTwoWayListener_154(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, new global::Microsoft.UI.Xaml.DependencyPropertyChangedCallback((sender, prop) =>
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                                bindings.UpdateTwoWay_154_IsOn();
                        }
                    }));
                }
            }
        }
    }
}

#pragma warning restore 1591

using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Markup;
using Microsoft.Web.WebView2.Core;
using Microsoft.Windows.System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using WinRT.Interop;
using Windows.Media.Capture;
using Windows.Media.Core;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI;
using Windows.Storage.Streams;
using Windows.System;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Media;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using VirtualKey = Windows.System.VirtualKey;
using VirtualKeyModifiers = Windows.System.VirtualKeyModifiers;
using DirectXRgbPixelFormat = global::Windows.Graphics.DirectX.DirectXPixelFormat;
using WinVisibility = Microsoft.UI.Xaml.Visibility;

namespace SelvoNor.Views;

public sealed partial class MainPage
{
    private partial class MainPage_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, IMainPage_Bindings
    {
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
        [System.Diagnostics.DebuggerNonUserCode]
        private class MainPage_obj1_BindingsTracking
        {
            private global::System.WeakReference<MainPage_obj1_Bindings> weakRefToBindingObj; 

            public MainPage_obj1_BindingsTracking(MainPage_obj1_Bindings obj)
            {
                weakRefToBindingObj = new global::System.WeakReference<MainPage_obj1_Bindings>(obj);
            }

            public MainPage_obj1_Bindings TryGetBindingObject()
            {
                MainPage_obj1_Bindings bindingObj = null;
                if (weakRefToBindingObj != null)
                {
                    weakRefToBindingObj.TryGetTarget(out bindingObj);
                    if (bindingObj == null)
                    {
                        weakRefToBindingObj = null;
                        ReleaseAllListeners();
                    }
                }
                return bindingObj;
            }

            public void ReleaseAllListeners()
            {
                UpdateChildListeners_ViewModel(null);
                UpdateChildListeners_ViewModel_SystemMonitor(null);
            }

            public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                MainPage_obj1_Bindings bindingObj = TryGetBindingObject();
                if (bindingObj != null)
                {
                    string propName = e.PropertyName;
                    if (string.IsNullOrEmpty(propName))
                    { 
                        {
                            global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                            if (null != element)
                            {
                                bindingObj.Update_ViewModel_SystemMonitor(element.SystemMonitor, DATA_CHANGED);
                                bindingObj.Update_ViewModel_StudioOutputStatus(element.StudioOutputStatus, DATA_CHANGED);
                                bindingObj.Update_ViewModel_ShowStudioLiveIndicator(element.ShowStudioLiveIndicator, DATA_CHANGED);
                                bindingObj.Update_ViewModel_ShowStudioCameraIndicator(element.ShowStudioCameraIndicator, DATA_CHANGED);
                                bindingObj.Update_ViewModel_StudioCameraIndicator(element.StudioCameraIndicator, DATA_CHANGED);
                                bindingObj.Update_ViewModel_StopStudioCameraLabel(element.StopStudioCameraLabel, DATA_CHANGED);
                                bindingObj.Update_ViewModel_StudioLiveIndicator(element.StudioLiveIndicator, DATA_CHANGED);
                                bindingObj.Update_ViewModel_StopStudioLiveLabel(element.StopStudioLiveLabel, DATA_CHANGED);
                                bindingObj.Update_ViewModel_CanStopStudioLive(element.CanStopStudioLive, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsExposureMonitorUnlocked(element.IsExposureMonitorUnlocked, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsMirrored(element.IsMirrored, DATA_CHANGED);
                                bindingObj.Update_ViewModel_ActualFrameWidth(element.ActualFrameWidth, DATA_CHANGED);
                                bindingObj.Update_ViewModel_ActualFrameHeight(element.ActualFrameHeight, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsCapturing(element.IsCapturing, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsCompositionUnlocked(element.IsCompositionUnlocked, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsSignalSleeping(element.IsSignalSleeping, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsCaptureSourceDisconnected(element.IsCaptureSourceDisconnected, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsGameMode(element.IsGameMode, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsRecording(element.IsRecording, DATA_CHANGED);
                                bindingObj.Update_ViewModel_ToastMessage(element.ToastMessage, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsToastVisible(element.IsToastVisible, DATA_CHANGED);
                                bindingObj.Update_ViewModel_ToastFilePath(element.ToastFilePath, DATA_CHANGED);
                                bindingObj.Update_ViewModel_ToastActionText(element.ToastActionText, DATA_CHANGED);
                                bindingObj.Update_ViewModel_RecordingDuration(element.RecordingDuration, DATA_CHANGED);
                                bindingObj.Update_ViewModel_RecordingFileSize(element.RecordingFileSize, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsRefreshingDevices(element.IsRefreshingDevices, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsAlwaysOnTop(element.IsAlwaysOnTop, DATA_CHANGED);
                                bindingObj.Update_ViewModel_MembershipStatusDetail(element.MembershipStatusDetail, DATA_CHANGED);
                                bindingObj.Update_ViewModel_BrandBadgeText(element.BrandBadgeText, DATA_CHANGED);
                                bindingObj.Update_ViewModel_ToolbarUpgradeVisibility(element.ToolbarUpgradeVisibility, DATA_CHANGED);
                                bindingObj.Update_ViewModel_ToolbarUpgradeText(element.ToolbarUpgradeText, DATA_CHANGED);
                                bindingObj.Update_ViewModel_PassthroughVolumePercent(element.PassthroughVolumePercent, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsAudioMuted(element.IsAudioMuted, DATA_CHANGED);
                                bindingObj.Update_ViewModel_HighlightAccessBadge(element.HighlightAccessBadge, DATA_CHANGED);
                                bindingObj.Update_ViewModel_SilentReplayAccessBadge(element.SilentReplayAccessBadge, DATA_CHANGED);
                                bindingObj.Update_ViewModel_ReplayAccessBadge(element.ReplayAccessBadge, DATA_CHANGED);
                                bindingObj.Update_ViewModel_CaptureSignalStatusText(element.CaptureSignalStatusText, DATA_CHANGED);
                                bindingObj.Update_ViewModel_LiveStudioEntryLabel(element.LiveStudioEntryLabel, DATA_CHANGED);
                                bindingObj.Update_ViewModel_LightStudioEntryLabel(element.LightStudioEntryLabel, DATA_CHANGED);
                                bindingObj.Update_ViewModel_LightStudioNewOpacity(element.LightStudioNewOpacity, DATA_CHANGED);
                                bindingObj.Update_ViewModel_GifAccessBadge(element.GifAccessBadge, DATA_CHANGED);
                                bindingObj.Update_ViewModel_IsDirectorMode(element.IsDirectorMode, DATA_CHANGED);
                                bindingObj.Update_ViewModel_DirectorNewOpacity(element.DirectorNewOpacity, DATA_CHANGED);
                                bindingObj.Update_ViewModel_SelectedVideoDevice(element.SelectedVideoDevice, DATA_CHANGED);
                                bindingObj.Update_ViewModel_ObsConflictWarningMessage(element.ObsConflictWarningMessage, DATA_CHANGED);
                            }
                        }
                    }
                    else
                    {
                        switch (propName)
                        {
                            case "SystemMonitor":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_SystemMonitor(element.SystemMonitor, DATA_CHANGED);
                                }
                            }
                            break;
                            case "StudioOutputStatus":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_StudioOutputStatus(element.StudioOutputStatus, DATA_CHANGED);
                                }
                            }
                            break;
                            case "ShowStudioLiveIndicator":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_ShowStudioLiveIndicator(element.ShowStudioLiveIndicator, DATA_CHANGED);
                                }
                            }
                            break;
                            case "ShowStudioCameraIndicator":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_ShowStudioCameraIndicator(element.ShowStudioCameraIndicator, DATA_CHANGED);
                                }
                            }
                            break;
                            case "StudioCameraIndicator":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_StudioCameraIndicator(element.StudioCameraIndicator, DATA_CHANGED);
                                }
                            }
                            break;
                            case "StopStudioCameraLabel":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_StopStudioCameraLabel(element.StopStudioCameraLabel, DATA_CHANGED);
                                }
                            }
                            break;
                            case "StudioLiveIndicator":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_StudioLiveIndicator(element.StudioLiveIndicator, DATA_CHANGED);
                                }
                            }
                            break;
                            case "StopStudioLiveLabel":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_StopStudioLiveLabel(element.StopStudioLiveLabel, DATA_CHANGED);
                                }
                            }
                            break;
                            case "CanStopStudioLive":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_CanStopStudioLive(element.CanStopStudioLive, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsExposureMonitorUnlocked":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsExposureMonitorUnlocked(element.IsExposureMonitorUnlocked, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsMirrored":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsMirrored(element.IsMirrored, DATA_CHANGED);
                                }
                            }
                            break;
                            case "ActualFrameWidth":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_ActualFrameWidth(element.ActualFrameWidth, DATA_CHANGED);
                                }
                            }
                            break;
                            case "ActualFrameHeight":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_ActualFrameHeight(element.ActualFrameHeight, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsCapturing":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsCapturing(element.IsCapturing, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsCompositionUnlocked":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsCompositionUnlocked(element.IsCompositionUnlocked, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsSignalSleeping":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsSignalSleeping(element.IsSignalSleeping, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsCaptureSourceDisconnected":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsCaptureSourceDisconnected(element.IsCaptureSourceDisconnected, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsGameMode":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsGameMode(element.IsGameMode, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsRecording":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsRecording(element.IsRecording, DATA_CHANGED);
                                }
                            }
                            break;
                            case "ToastMessage":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_ToastMessage(element.ToastMessage, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsToastVisible":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsToastVisible(element.IsToastVisible, DATA_CHANGED);
                                }
                            }
                            break;
                            case "ToastFilePath":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_ToastFilePath(element.ToastFilePath, DATA_CHANGED);
                                }
                            }
                            break;
                            case "ToastActionText":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_ToastActionText(element.ToastActionText, DATA_CHANGED);
                                }
                            }
                            break;
                            case "RecordingDuration":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_RecordingDuration(element.RecordingDuration, DATA_CHANGED);
                                }
                            }
                            break;
                            case "RecordingFileSize":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_RecordingFileSize(element.RecordingFileSize, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsRefreshingDevices":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsRefreshingDevices(element.IsRefreshingDevices, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsAlwaysOnTop":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsAlwaysOnTop(element.IsAlwaysOnTop, DATA_CHANGED);
                                }
                            }
                            break;
                            case "MembershipStatusDetail":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_MembershipStatusDetail(element.MembershipStatusDetail, DATA_CHANGED);
                                }
                            }
                            break;
                            case "BrandBadgeText":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_BrandBadgeText(element.BrandBadgeText, DATA_CHANGED);
                                }
                            }
                            break;
                            case "ToolbarUpgradeVisibility":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_ToolbarUpgradeVisibility(element.ToolbarUpgradeVisibility, DATA_CHANGED);
                                }
                            }
                            break;
                            case "ToolbarUpgradeText":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_ToolbarUpgradeText(element.ToolbarUpgradeText, DATA_CHANGED);
                                }
                            }
                            break;
                            case "PassthroughVolumePercent":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_PassthroughVolumePercent(element.PassthroughVolumePercent, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsAudioMuted":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsAudioMuted(element.IsAudioMuted, DATA_CHANGED);
                                }
                            }
                            break;
                            case "HighlightAccessBadge":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_HighlightAccessBadge(element.HighlightAccessBadge, DATA_CHANGED);
                                }
                            }
                            break;
                            case "SilentReplayAccessBadge":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_SilentReplayAccessBadge(element.SilentReplayAccessBadge, DATA_CHANGED);
                                }
                            }
                            break;
                            case "ReplayAccessBadge":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_ReplayAccessBadge(element.ReplayAccessBadge, DATA_CHANGED);
                                }
                            }
                            break;
                            case "CaptureSignalStatusText":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_CaptureSignalStatusText(element.CaptureSignalStatusText, DATA_CHANGED);
                                }
                            }
                            break;
                            case "LiveStudioEntryLabel":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_LiveStudioEntryLabel(element.LiveStudioEntryLabel, DATA_CHANGED);
                                }
                            }
                            break;
                            case "LightStudioEntryLabel":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_LightStudioEntryLabel(element.LightStudioEntryLabel, DATA_CHANGED);
                                }
                            }
                            break;
                            case "LightStudioNewOpacity":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_LightStudioNewOpacity(element.LightStudioNewOpacity, DATA_CHANGED);
                                }
                            }
                            break;
                            case "GifAccessBadge":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_GifAccessBadge(element.GifAccessBadge, DATA_CHANGED);
                                }
                            }
                            break;
                            case "IsDirectorMode":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_IsDirectorMode(element.IsDirectorMode, DATA_CHANGED);
                                }
                            }
                            break;
                            case "DirectorNewOpacity":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_DirectorNewOpacity(element.DirectorNewOpacity, DATA_CHANGED);
                                }
                            }
                            break;
                            case "SelectedVideoDevice":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_SelectedVideoDevice(element.SelectedVideoDevice, DATA_CHANGED);
                                }
                            }
                            break;
                            case "ObsConflictWarningMessage":
                            {
                                global::SelvoNor.ViewModels.MainViewModel element = sender as global::SelvoNor.ViewModels.MainViewModel;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_ObsConflictWarningMessage(element.ObsConflictWarningMessage, DATA_CHANGED);
                                }
                            }
                            break;

                            default:
                            break;
                        }
                    }
                    bindingObj.CompleteUpdate(DATA_CHANGED);
                }
            }

            private global::SelvoNor.ViewModels.MainViewModel cache_ViewModel = null; 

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

            public void PropertyChanged_ViewModel_SystemMonitor(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                MainPage_obj1_Bindings bindingObj = TryGetBindingObject();
                if (bindingObj != null)
                {
                    string propName = e.PropertyName;
                    if (string.IsNullOrEmpty(propName))
                    { 
                        {
                            global::SelvoNor.Services.SystemMonitorService element = sender as global::SelvoNor.Services.SystemMonitorService;
                            if (null != element)
                            {
                                bindingObj.Update_ViewModel_SystemMonitor_CpuDisplay(element.CpuDisplay, DATA_CHANGED);
                            }
                        }
                    }
                    else
                    {
                        switch (propName)
                        {
                            case "CpuDisplay":
                            {
                                global::SelvoNor.Services.SystemMonitorService element = sender as global::SelvoNor.Services.SystemMonitorService;
                                if (null != element)
                                {
                                    bindingObj.Update_ViewModel_SystemMonitor_CpuDisplay(element.CpuDisplay, DATA_CHANGED);
                                }
                            }
                            break;

                            default:
                            break;
                        }
                    }
                    bindingObj.CompleteUpdate(DATA_CHANGED);
                }
            }

            private global::SelvoNor.Services.SystemMonitorService cache_ViewModel_SystemMonitor = null; 

            public void UpdateChildListeners_ViewModel_SystemMonitor(global::SelvoNor.Services.SystemMonitorService obj)
            {
                if (obj != cache_ViewModel_SystemMonitor)
                {
                    if (cache_ViewModel_SystemMonitor != null)
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_SystemMonitor).PropertyChanged -= PropertyChanged_ViewModel_SystemMonitor;
                        cache_ViewModel_SystemMonitor = null;
                    }
                    if (obj != null)
                    {
                        cache_ViewModel_SystemMonitor = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel_SystemMonitor;
                    }
                }
            }

            public void RegisterTwoWayListener_99(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (sender, prop) =>
                {
                    MainPage_obj1_Bindings bindingObj = TryGetBindingObject();
                    if (bindingObj != null)
                    {
                        bindingObj.UpdateTwoWay_99_IsChecked();
                    }
                });
            }

            public void RegisterTwoWayListener_134(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, (sender, prop) =>
                {
                    MainPage_obj1_Bindings bindingObj = TryGetBindingObject();
                    if (bindingObj != null)
                    {
                        bindingObj.UpdateTwoWay_134_Value();
                    }
                });
            }

            public void RegisterTwoWayListener_195(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedItemProperty, (sender, prop) =>
                {
                    MainPage_obj1_Bindings bindingObj = TryGetBindingObject();
                    if (bindingObj != null)
                    {
                        bindingObj.UpdateTwoWay_195_SelectedItem();
                    }
                });
            }
        }

        private void Update_HardwareGiftPromptBody(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj206, obj, null);
            }
        }

        private void Update_HardwareGiftPromptDismissLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj209, obj, null);
            }
        }

        private void Update_HardwareGiftPromptClaimLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj210, obj, null);
            }
        }

        private void Update_Recommend4kDismissTooltip(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj213, obj, null);
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj213, obj, null);
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj218, obj, null);
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj218, obj, null);
            }
        }

        private void Update_DontShowAgain4kLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj214, obj, null);
            }
        }

        private void Update_SwitchTo4kLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj215, obj, null);
            }
        }

        private void Update_Recommend4kTitle(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj216, obj, null);
            }
        }

        private void Update_Recommend4kBody(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj217, obj, null);
            }
        }

        private void Update_FourKUsb3GuidanceBody(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj219, obj, null);
            }
        }

        private void Update_DismissTooltip(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj221, obj, null);
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj221, obj, null);
            }
        }

        private void Update_PreemptObsLabel(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj222, obj, null);
            }
        }

        private void Update_ObsConflictTitle(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj223, obj, null);
            }
        }

        private void Update_ViewModel_ObsConflictWarningMessage(global::System.String obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                global::SelvoNor.Views.MainPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj224, obj, null);
            }
        }

        private void UpdateTwoWay_99_IsChecked()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.IsAlwaysOnTop = (bool)this.obj99.IsChecked;
            }
        }
        private void UpdateTwoWay_134_Value()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.PassthroughVolumePercent = (int)this.obj134.Value;
            }
        }
        private void UpdateTwoWay_195_SelectedItem()
        {
            if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null)
            {
                this.dataRoot.ViewModel.SelectedVideoDevice = (SelvoNor.Models.CaptureDevice) this.obj195.SelectedItem;
            }
        }

        private delegate void InvokeFunctionDelegate(int phase);
    }
}

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Sentry;
using SelvoNor.CaptureOwnership;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Licensing;
using SelvoNor.Models;
using SelvoNor.Native;
using SelvoNor.Native.Services;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.Updates;
using SelvoNor.Views;

namespace SelvoNor.ViewModels;

/// <summary>
/// 主界面 ViewModel
/// </summary>
public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{

    /// <summary>
    /// Apply the active filter to capture service and render pipeline
    /// </summary>
    public void ApplyFilterToCaptureService()
    {
        // While studio calibration is being synchronized, nothing is applied, so neither the
        // studio nor the capture service receives these values.
        if (_synchronizingStudioCalibration) return;
        // In director mode, values go only to the studio. If the studio is busy, the capture
        // service keeps its previous values.
        if (IsDirectorMode)
        {
            if (!StudioWindow.TrySetPrimaryAdjustments(this,
                new StudioPrimaryAdjustments(
                    (float)ActiveFilter.Brightness,
                    (float)ActiveFilter.Contrast,
                    (float)ActiveFilter.Saturation)))
                ShowToast(StudioText.Busy);
            return;
        }
        _captureService.FilterBrightness = ActiveFilter.Brightness;
        _captureService.FilterContrast = ActiveFilter.Contrast;
        _captureService.FilterSaturation = ActiveFilter.Saturation;
        // Both the managed properties and the native core receive the same three values, each
        // narrowed to float for the native call.
        if (_captureService.UseNativeCore)
        {
            try
            {
                Interop.CaptureCore.cc_set_bcs(
                    (float)ActiveFilter.Brightness,
                    (float)ActiveFilter.Contrast,
                    (float)ActiveFilter.Saturation);
            }
            catch (DllNotFoundException)
            {
                // Native bridge not loaded; _captureService.* updates above
                // are still used by any legacy consumers.
            }
        }
    }

    /// <summary>Set mirror mode (local display only, no redistribution)</summary>
    public void SetMirror(bool mirrored)
    {
        if (IsDirectorMode)
        {
            // A busy studio leaves mirroring unchanged. The notification below is raised anyway so
            // a bound toggle re-reads the actual value.
            if (!StudioWindow.TrySetPrimaryMirror(this, mirrored))
                ShowToast(StudioText.Busy);
            OnPropertyChanged(nameof(IsMirrored));
            return;
        }
        // Outside director mode, only the capture service's flag changes.
        _captureService.IsMirrored = mirrored;
        OnPropertyChanged(nameof(IsMirrored));
    }

    /// <summary>Advance the highlight guide by one step</summary>
    [RelayCommand]
    private void AdvanceHighlightGuide()
    {
        // Guide steps run 0 to 2, and further advances stay at 2.
        if (HighlightGuideStep < 2) HighlightGuideStep++;
    }

    /// <summary>Complete guide and enable highlight detection</summary>
    [RelayCommand]
    private void CompleteHighlightGuide()
    {
        AppSettings.Instance.Set("HighlightGuideCompleted", true);
        ShowHighlightGuide = false;
        HighlightGuideStep = 0;
        // The guide-completed setting is written first. Otherwise ToggleHighlight would see the
        // guide as pending and reopen it instead of enabling detection. In director mode this only
        // shows the single-view toast.
        ToggleHighlight();
    }

    /// <summary>Dismiss the guide without enabling highlight detection</summary>
    [RelayCommand]
    private void DismissHighlightGuide()
    {
        AppSettings.Instance.Set("HighlightGuideCompleted", true);
        ShowHighlightGuide = false;
        HighlightGuideStep = 0;
    }

    /// <summary>Toggle manual game timer</summary>
    [RelayCommand]
    private void ToggleGameTimer()
    {
        // The decision follows the timer's own state, not the bound flag, so the flag is resynced
        // on every toggle.
        if (_gameTimer.IsRunning)
        {
            _gameTimer.Stop();
            IsGameTimerRunning = false;
        }
        else
        {
            _gameTimer.Start();
            IsGameTimerRunning = true;
        }
    }

    /// <summary>
    /// The help dialogs all return quietly when no main window or XamlRoot exists yet.
    /// </summary>
    [RelayCommand]
    private async Task ShowAboutAsync()
    {
        var root = App.MainWindow?.Content.XamlRoot;
        if (root is null) return;
        var dialog = new AboutDialog { XamlRoot = root };
        await DialogHelper.ShowAsync(dialog, null);
    }
}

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
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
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

    /// <summary>
    /// Manually mark a highlight point
    /// </summary>
    [RelayCommand]
    private void MarkHighlight()
    {
        if (IsDirectorMode)
        {
            // In director mode the save is started without awaiting it, and the Pro check below
            // does not apply.
            _ = StudioWindow.SaveProgramClipFromMainAsync(this, true);
            return;
        }
        if (!RequirePro("pro/highlight_locked")) return;
        TelemetryService.ReportFeatureActionAsync("highlight", "triggered");
        _highlightDetection.MarkHighlight("Manual mark");
        ShowToast(L10n.L("toast/highlight_marked"));
    }

    /// <summary>
    /// Save the last N seconds of replay
    /// </summary>
    [RelayCommand]
    private async Task SaveReplayAsync()
    {
        if (IsDirectorMode)
        {
            await StudioWindow.SaveProgramClipFromMainAsync(this, false);
            return;
        }
        if (!RequirePro("pro/replay_locked")) return;
        // Admission is taken before the optional delay. The same authority is then used for the
        // reserved creation below.
        var reservationAuthority = CaptureMembershipAdmission(WindowsMembershipFeature.Replay);

        TelemetryService.ReportFeatureActionAsync("replay", "triggered");
        // A positive value delays the save by that many seconds, counting down once per second.
        // For example, 3 shows 3, 2, 1 over about 3 s. Storing the source in _hlExtendCts lets it
        // be cancelled from elsewhere, which aborts without saving.
        var extendDelay = HlExtendSeconds;
        if (extendDelay > 0)
        {
            var cts = new CancellationTokenSource();
            _hlExtendCts = cts;
            Logger.Log("Replay", $"Manual save: post-capture delay {extendDelay}s");
            try
            {
                for (var i = extendDelay; i > 0; i--)
                {
                    cts.Token.ThrowIfCancellationRequested();
                    HlExtendCountdown = i;
                    ShowToast(string.Format(L10n.L("status/highlight_extending"), i));
                    await Task.Delay(1000, cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Log("Replay", "Manual save: post-capture delay cancelled");
                HlExtendCountdown = 0;
                _hlExtendCts = null;
                cts.Dispose();
                return;
            }
            finally
            {
                HlExtendCountdown = 0;
                _hlExtendCts = null;
                cts.Dispose();
            }
        }

        ShowToast(L10n.L("toast/replay_saving"));
        string? path;
        try
        {
            // The reservation occupies the focus engine's replay lane until the file-specific
            // work validates the complete output BEFORE the owning job activates it. Highlight
            // maintenance, watermark lists, and success analytics all wait for that owner-bound
            // completion instead of briefly raising the engine's new-highlight ceiling first.
            path = await ExecuteReservedCreationAsync<string?>(
                WindowsMembershipFeature.Replay,
                reservationAuthority,
                () => _instantReplay.SaveReplayAsync(MediaFolderStorage.OutputDirectory(
                    Settings.ReplayDirectory, OrganizeMediaByDate)));
        }
        catch (SelvoNor.Entitlement.CreationReservationException ex)
        {
            ShowCreationAdmissionFailure(ex);
            return;
        }
        catch (OperationCanceledException)
        {
            return;
        }
        if (path != null)
        {
            // The watermark step may return a different path, and the toast, highlight label and
            // file link all use that returned path.
            if (!IsWatermarkRemovalUnlocked)
                path = await _watermarkService.ApplyWatermarkAsync(path);

            if (IsHighlightDetectionEnabled)
            {
                _highlightDetection.MarkHighlight("Manual replay save: " + System.IO.Path.GetFileName(path));
                HighlightCount = _highlightDetection.HighlightCount;
                OnPropertyChanged(nameof(HlHourlySaveCount));
            }

            ShowToast(L10n.L("toast/replay_saved_short") + " — " + System.IO.Path.GetFileName(path), path);
            // Telemetry is reported in milliseconds. Any duration other than 30 or 60 seconds is
            // reported as 15, so Seconds60 sends 60000.
            var replaySeconds = _instantReplay.Duration switch
            {
                ReplayDuration.Seconds30 => 30,
                ReplayDuration.Seconds60 => 60,
                _ => 15
            };
            TelemetryService.ReportFeatureActionAsync("replay", "completed", replaySeconds * 1000, "success");
        }
        else
        {
            TelemetryService.ReportFeatureActionAsync("replay", "failed", null, "error");
            // Surface the real reason instead of a generic "too little footage" (which is
            // misleading when the buffer failed to start or was cleared by a format switch).
            var reason = _instantReplay.StartFailed && !string.IsNullOrEmpty(_instantReplay.StartFailReason)
                ? _instantReplay.StartFailReason
                : L10n.L("toast/replay_save_failed_insufficient");
            ShowToast(reason);
        }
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

    [RelayCommand]
    private async Task ShowShortcutsHelpAsync()
    {
        var root = App.MainWindow?.Content.XamlRoot;
        if (root is null) return;
        var dialog = new ShortcutsHelpDialog { XamlRoot = root };
        await DialogHelper.ShowAsync(dialog, null);
    }
}

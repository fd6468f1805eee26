using System;
using System.Text.Json;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Concurrent;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml;
using Microsoft.UI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.Helpers;
using SelvoNor.Models;
using Microsoft.UI.Xaml.Input;
using Windows.System;
using Windows.System.Display;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        [ObservableProperty] private bool _audioLimiterEnabled;
        [ObservableProperty] private int _audioChannelModeIndex;
        [ObservableProperty] private int _audioNoiseGateDb;
        [ObservableProperty] private int _audioRecordDelayMs;
        [ObservableProperty] private SelvoNor.Models.CaptureDevice? _sourceSwitchSuggestion;
        [ObservableProperty] private string _fourKFallbackReason = string.Empty;
        [ObservableProperty] private string _fourKVerificationSummary = string.Empty;
        [ObservableProperty] private int _verifiedFourKFpsTier = 30;

#pragma warning disable CS0618 // Sequence ordering for monotonic sequence assignment
#pragma warning restore CS0618

        partial void OnSelectedFormatChanged(MediaFormat? value)
        {
            if (value == null || SelectedVideoDevice == null) return;

            // M1 Fix: 录制中禁止切换格式
            if (IsRecording)
            {
                ShowToast(L10n.L("error/cannot_switch_format_recording"));
                return;
            }

            // Update filtered FPS options based on selected resolution
            var uniqueFps = SelectedVideoDevice.SupportedFormats
                .Where(f => f.Width == value.Width && f.Height == value.Height)
                .Select(f => f.DisplayFrameRate)
                .Distinct()
                .OrderByDescending(f => {
                    // Options are ordered by their numeric rate, highest first. For a range such
                    // as "30-60 fps" the upper bound 60 is used, and anything unparsable sorts as
                    // 0 at the end.
                    string s = f.Replace("fps", "").Trim();
                    if (s.Contains('-'))
                    {
                        var parts = s.Split('-');
                        return parts.Length == 2 && double.TryParse(parts[1].Trim(), out double res) ? res : 0;
                    }
                    return double.TryParse(s, out double r) ? r : 0;
                }).ToList();

            AvailableFpsOptions = new ObservableCollection<string>(uniqueFps);
            // The highest rate becomes the selection. That fires OnSelectedFpsOptionChanged, which
            // may itself restart capture before the restart below.
            if (uniqueFps.Count > 0) SelectedFpsOption = uniqueFps[0];

            RefreshAvailablePixelFormats(value, SelectedFpsOption);

            // 静默重启预览以应用新分辨率（串行化防重入）
            if (IsCapturing && !_suppressFormatRestart)
            {
                Logger.Log("VM", $"Format changed to {value.DisplayResolution}, restarting capture...");
                RestartCaptureWithFormatAsync(value);
            }
        }

        partial void OnIsDeviceDisconnectedChanged(bool value)
        {
            OnPropertyChanged(nameof(IsCaptureSourceDisconnected));
        }

        partial void OnSelectedFpsOptionChanged(string? value)
        {
            if (string.IsNullOrEmpty(value)) return;

            string clean = value.Replace("fps", "").Trim();
            double target = 0;

            // For a range such as "24-60" the upper bound is the target. A malformed range leaves
            // the target at 0, and nothing changes.
            if (clean.Contains('-'))
            {
                var parts = clean.Split('-');
                if (parts.Length == 2 && double.TryParse(parts[1].Trim(), out double fps))
                    target = fps;
            }
            else
            {
                if (double.TryParse(clean, out double fps)) target = fps;
            }

            // Differences of 0.5 fps or less count as the same rate, so no restart happens. For
            // example, moving from 59.94 to "60 fps" only updates the stored value.
            if (target > 0 && Math.Abs(target - SelectedFps) > 0.5)
            {
                SelectedFps = target;
                RefreshAvailablePixelFormats(SelectedFormat, value);
                if (IsCapturing && SelectedFormat != null && !_suppressFormatRestart)
                {
                    Logger.Log("VM", $"FPS changed to {target}, restarting capture...");
                    RestartCaptureWithFormatAsync(SelectedFormat);
                }
            }
            else if (target > 0)
            {
                SelectedFps = target;
                RefreshAvailablePixelFormats(SelectedFormat, value);
            }
        }

        partial void OnIsCapturingChanged(bool value)
        {
            if (value)
            {
                // A new capture start clears the lost-source flag before the suggestion is
                // recomputed.
                _sourceSwitchLost = false;
            }
            RefreshSourceSwitchSuggestion();
        }

        partial void OnIsRecordingChanged(bool value)
        {
            _captureService.NotifyPhoneSourceRecordingStateChanged();
            ReconcileHighlightDetectionState();
            if (HighlightDetectionService.ShadowV21Enabled)
            {
                // Shadow detection binds to a recording only when the target path is known and the
                // feature is unlocked. A state change during finalizing is ignored so stop is not
                // reported twice.
                if (value && !IsFinalizingRecording && IsV21HighlightUnlocked)
                {
                    string? recordingPath = _recordingService.TargetFilePath;
                    if (recordingPath is not null)
                    {
                        HighlightDetectionService.Shadow.NoteRecordingStarted(recordingPath);
                        _hlShadowRecordingBound = true;
                    }
                }
                else if (!value && !IsFinalizingRecording)
                {
                    HighlightDetectionService.Shadow.NoteRecordingStopped(null);
                }
            }
            if (!value) _hlShadowRecordingBound = false;
            // The slicer stays busy until finalizing ends, not just until recording stops.
            // OnIsFinalizingRecordingChanged applies the same OR.
            HighlightAutoSlicer.Shared.SetCaptureBusy(value || IsFinalizingRecording);
        }

        partial void OnIsFinalizingRecordingChanged(bool value)
        {
            HighlightAutoSlicer.Shared.SetCaptureBusy(value || IsRecording);
            ReconcileHighlightDetectionState();
            OnPropertyChanged(nameof(EstimatedFileSize));
        }

        partial void OnIsAudioEnabledChanged(bool value)
        {
            if (IsPhoneSourceActive)
            {
                // This is fire-and-forget. The continuation only logs faults, so the settings save
                // below does not wait for the phone toggle to finish.
                _captureService.SetPhoneSourceAudioEnabledAsync(value, CancellationToken.None)
                    .ContinueWith(task =>
                    {
                        if (task.Exception != null)
                        {
                            Logger.Error("VM", task.Exception.GetBaseException(),
                                "Phone Source audio toggle failed");
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
                Logger.Log("VM", $"Phone Source audio toggle={value}; standard microphone route remains isolated");
                SaveSettings();
                return;
            }
            ObserveManagedAudioTask(ApplyManagedAudioEnabledAsync(value, SelectedAudioDevice, SelectedVideoDevice),
                "audio-enabled-change");
            SaveSettings();
        }

        partial void OnIsAudioPassthroughEnabledChanged(bool value)
        {
            _audioService.SetPassthroughEnabled(value);
            SelvoNor.Studio.StudioWindow.UpdateLocalMonitor(this);
            // Mirror onto the native audio callback. Passthrough off must force
            // muted=1 in the native layer (defense-in-depth), and when turned
            // back on we must re-apply the current mute state so the UI flag
            // ("Muted") matches what the engine actually renders.
            try
            {
                // Native mute is forced on whenever passthrough is off, and otherwise follows
                // IsAudioMuted. So turning passthrough back on re-applies the user's mute instead
                // of unmuting.
                bool nativeMuted = !value || IsAudioMuted;
                Interop.CaptureCore.cc_set_muted(nativeMuted ? 1 : 0);
            }
            catch (Exception ex)
            {
                Helpers.Logger.Error("VM", ex, "cc_set_muted (passthrough toggle) failed");
            }
            SaveSettings();
        }

        /// <summary>
        /// Linear volume mapping.
        /// UI slider [0-100%] → cc_set_audio_volume [0.0-1.0] directly.
        /// No parabolic amplification — 50% is now truly quieter than 100%,
        /// the listener can reliably use the slider to lower monitoring
        /// loudness without hitting silence at low values.
        /// </summary>
        partial void OnPassthroughVolumePercentChanged(int value)
        {
            int clamped = Math.Clamp(value, 0, 100);
            if (clamped != value)
            {
                PassthroughVolumePercent = clamped;
                return;
            }
            float nativeVolume = clamped / 100f;
            _audioService.SetPassthroughVolume(nativeVolume);
            SelvoNor.Studio.StudioWindow.UpdateLocalMonitor(this);

            try
            {
                Interop.CaptureCore.cc_set_audio_volume(nativeVolume);
                // Logging is limited to multiples of 10 so slider drags do not flood the log.
                if (clamped % 10 == 0)
                    Logger.Log("VM", $"cc_set_audio_volume({nativeVolume:F2}) [UI slider={clamped}%]");
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "cc_set_audio_volume failed");
            }
            SyncMonitorBoostFromLegacyVolume(clamped);
            SaveSettings();
        }
    }
}

/*
 * Reacts to changes in the view model's generated observable properties for the video device,
 * format, frame rate and audio, and declares more observable fields. A video device change passes
 * through several gates before a switch is queued: re-entry suppression, the studio auxiliary
 * camera check, studio output ownership, the explicit-selection gate and a same-device check. A
 * format change rebuilds the frame-rate list and picks its highest entry, which runs the
 * frame-rate handler; either handler restarts capture while capturing unless
 * `_suppressFormatRestart` is set. The audio handlers push values to the audio service and the
 * native layer, then save settings.
 */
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
        /// <summary>
        /// The generated property starts at 30 until something assigns it.
        /// </summary>
        [ObservableProperty] private int _verifiedFourKFpsTier = 30;

        /// <summary>
        /// Runs after `SelectedVideoDevice` takes a new value, so every early return leaves the new
        /// value in the property unless it is reverted below.
        /// </summary>
        partial void OnSelectedVideoDeviceChanged(CaptureDevice? value)
        {
            // This flag is raised around the revert assignment further down, so that assignment
            // re-enters here and leaves at once instead of running the whole flow again.
            if (_suppressDeviceSelectionStart)
            {
                return;
            }

            if (value != null && RejectStudioAuxiliaryCameraSelection(value))
            {
                return;
            }

            PnpTrace.Event("VM", "OnSelectedVideoDeviceChanged",
                $"new='{value?.Name ?? "(null)"}' isCapturing={_captureService.IsCapturing} " +
                $"current='{_captureService.CurrentDeviceName ?? "(none)"}' overlay={IsDeviceDisconnected}");

            // Clearing the selection cancels any switch in flight through both the operation
            // object and its token source before the session is torn down; `Volatile.Read` makes
            // sure the current operation reference is read fresh.
            if (value == null)
            {
                Volatile.Read(ref _currentDeviceSwitchOperation)?.InvalidateAndCancel();
                _deviceSwitchCts?.Cancel();
                DisconnectDeviceSession();
                return;
            }

            // A nonzero depth means the change comes from an automatic selection scope; only depth
            // 0 counts as a user choice.
            bool isUserSelection = _automaticVideoSelectionDepth == 0;
            // While the studio owns output outside director mode, a user pick is undone by
            // restoring the active capture device, or the remembered studio device if none is
            // active. The suppression flag's earlier value is put back in the finally block even
            // if the setter throws.
            if (isUserSelection && !IsDirectorMode &&
                SelvoNor.Studio.StudioSession.HasOutputOwnership)
            {
                CaptureDevice? restoredDevice = _captureService.CurrentDevice ??
                    _studioPreviousVideoDevice;
                bool wasSuppressed = _suppressDeviceSelectionStart;
                _suppressDeviceSelectionStart = true;
                try
                {
                    SelectedVideoDevice = restoredDevice;
                }
                finally
                {
                    _suppressDeviceSelectionStart = wasSuppressed;
                }
                ShowToast(SelvoNor.Studio.StudioText.Key("s_a6f360264d"));
                return;
            }

            if (isUserSelection)
            {
                // A user choice ends any pending startup selection and restarts the auto-recovery
                // cycle count.
                _startupVideoSelectionPending = false;
                _captureAutoRecoveryCycle.Reset();
            }
            // An automatic change that arrives while an explicit selection is in progress is
            // dropped, so the explicit choice wins.
            if (!isUserSelection && _captureSelectionIntentGate.IsExplicitSelectionInProgress)
            {
                PnpTrace.Event("VM", "capture-selection.superseded",
                    "name='" + value.Name + "' reason=explicit-selection-active");
                return;
            }
            if (isUserSelection && _captureService.AudioRebootRequired)
            {
                Logger.Log("VM", "User-selected '" + value.Name +
                    "' after audio reboot marker; starting a fresh audio session");
                _captureService.ClearAudioRebootRequiredForNewSession();
            }

            // This runs before the same-device check below, so the recovery generation advances
            // even when the selection is then skipped.
            AdvanceManagedAudioRecoveryGeneration(value, "video-selection", false);

            // Skip if this device is already the active capture device AND the overlay
            // is not stuck in a reconnect state. A device that physically disconnected
            // mid-session leaves CurrentDeviceName populated but the overlay visible —
            // clicking it again must force a full restart, otherwise the user sees the
            // "Device disconnected — auto detecting" banner forever even after re-plugging.
            if (_captureService.IsCapturing && IsSameCaptureDevice(_captureService.CurrentDevice, value))
            {
                // The skip needs all three: capture running on the same device, the session
                // coordinator's key equal (ordinal) to this device's preference key, and no
                // disconnect overlay. If any one fails, the full switch below runs.
                string? currentKey = _deviceSessionCoordinator.CurrentDeviceKey;
                if (currentKey != null &&
                    string.Equals(currentKey, GetDeviceFourKPreferenceKey(value), StringComparison.Ordinal) &&
                    !IsDeviceDisconnected)
                {
                    Logger.Log("VM", $"Same device '{value.Name}' already capturing (current={_captureService.CurrentDeviceName}), skip");
                    return;
                }
            }
            if (IsDeviceDisconnected)
            {
                Logger.Log("VM", $"Overlay active: forcing full reconnect for '{value.Name}' (video + audio pipelines)");
            }

            // If the user re-selects the same capture card we declined, re-enable auto-recovery
            // for it (their manual choice overrides the earlier decline). Match by device
            // path first, fallback to name so re-enumeration with a new PNP serial still works.
            if (MatchesDeclinedCaptureCard(value))
            {
                Logger.Log("VM", $"Clearing declined flag — user manually re-selected '{value.Name}'");
                PnpTrace.Event("VM", "declined.cleared-by-manual-select", "name='" + value.Name + "'");
                _declinedDeviceName = null;
                _declinedDevicePath = null;
            }

            // Remember this as the user's current capture card so future reconnects can recover to it.
            if (value.IsCaptureCard)
            {
                // An absent device path is stored as an empty string.
                _lastCaptureCardName = value.Name;
                _lastCaptureCardDevicePath = value.DevicePath ?? "";
            }

#pragma warning disable CS0618 // Sequence ordering for monotonic sequence assignment
            // The new generation is handed to the companion evaluation, which is called without
            // awaiting.
            int gen = BumpConnectionGeneration();
#pragma warning restore CS0618
            EvaluateCompanionAsync(value, gen);
            Logger.Log("VM", $"OnSelectedVideoDeviceChanged fired: {value.Name} (connectionGeneration={gen})");

            // Recording blocks only the queued switch; the declined-flag, last-card and generation
            // updates above have already run.
            if (IsRecording)
            {
                ShowToast(L10n.L("error/cannot_switch_recording"));
                return;
            }

            // The user-or-automatic flag goes along with the queued operation.
            QueueDeviceSwitchOperation(value, isUserSelection);
        }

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
                    string s = f.Replace("fps", "").Trim();
                    if (s.Contains('-'))
                    {
                        var parts = s.Split('-');
                        return parts.Length == 2 && double.TryParse(parts[1].Trim(), out double res) ? res : 0;
                    }
                    return double.TryParse(s, out double r) ? r : 0;
                }).ToList();

            // Picking the first entry runs `OnSelectedFpsOptionChanged` before the pixel-format
            // refresh below. With an empty list, the previous FPS option is kept.
            AvailableFpsOptions = new ObservableCollection<string>(uniqueFps);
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
            // `IsCaptureSourceDisconnected` depends on the overlay flag, so its binding is
            // refreshed here.
            OnPropertyChanged(nameof(IsCaptureSourceDisconnected));
        }

        partial void OnSelectedFpsOptionChanged(string? value)
        {
            if (string.IsNullOrEmpty(value)) return;

            // Parsed the same way as the sort key above: "59.94 fps" gives 59.94 and "24-60fps"
            // gives 60; unparsable text leaves 0, and the handler then does nothing.
            string clean = value.Replace("fps", "").Trim();
            double target = 0;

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

            // Differences of 0.5 fps or less update the value without a restart. For example,
            // moving from 30 to 29.97 (a difference of 0.03) only refreshes `SelectedFps` and the
            // pixel formats.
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
                // Starting capture clears the lost-source flag; the suggestion is refreshed on
                // both start and stop.
                _sourceSwitchLost = false;
            }
            RefreshSourceSwitchSuggestion();
        }

        partial void OnIsFinalizingRecordingChanged(bool value)
        {
            // The slicer counts capture as busy while a recording is finalizing or still running.
            HighlightAutoSlicer.Shared.SetCaptureBusy(value || IsRecording);
            ReconcileHighlightDetectionState();
            OnPropertyChanged(nameof(EstimatedFileSize));
        }

        partial void OnIsAudioEnabledChanged(bool value)
        {
            if (IsPhoneSourceActive)
            {
                // For a phone source the toggle is started and not awaited; the continuation runs
                // only on failure and logs the base exception. Settings are saved before the
                // toggle finishes.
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
            // Otherwise the managed audio path gets the current audio and video devices, and its
            // task is observed under the "audio-enabled-change" tag.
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
                // Off forces mute; on follows `IsAudioMuted`. For example, `value` true with
                // `IsAudioMuted` false sends 0.
                bool nativeMuted = !value || IsAudioMuted;
                Interop.CaptureCore.cc_set_muted(nativeMuted ? 1 : 0);
            }
            catch (Exception ex)
            {
                // A native failure is only logged, and settings are still saved.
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
            // An out-of-range value is written back clamped, which re-enters this handler with the
            // clamped value, so the work runs once. For example, 150 becomes 100 and the outer
            // call returns.
            int clamped = Math.Clamp(value, 0, 100);
            if (clamped != value)
            {
                PassthroughVolumePercent = clamped;
                return;
            }
            // Linear: 75% becomes 0.75.
            float nativeVolume = clamped / 100f;
            _audioService.SetPassthroughVolume(nativeVolume);
            SelvoNor.Studio.StudioWindow.UpdateLocalMonitor(this);

            try
            {
                Interop.CaptureCore.cc_set_audio_volume(nativeVolume);
                // Only multiples of 10 are logged, so dragging the slider doesn't flood the log.
                if (clamped % 10 == 0)
                    Logger.Log("VM", $"cc_set_audio_volume({nativeVolume:F2}) [UI slider={clamped}%]");
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "cc_set_audio_volume failed");
            }
            // The monitor boost is synced from the clamped percentage before settings are saved.
            SyncMonitorBoostFromLegacyVolume(clamped);
            SaveSettings();
        }

        [ObservableProperty]
        private bool _hlAutoSliceEnabled;


        /// <summary>
        /// A change to the latest version also raises a change for `UpdateBadgeVersion`.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
        private string _latestVersion = string.Empty;


        [ObservableProperty]
        private string _updateUrl = string.Empty;


        [ObservableProperty]
        private string _updateArtifactUrl = string.Empty;


        [ObservableProperty]
        private string _updateMessage = string.Empty;


        [ObservableProperty]
        private string _updateReleaseNotes = string.Empty;


        [ObservableProperty]
        private string _updateSha256 = string.Empty;


        [ObservableProperty]
        private string _obsConflictWarningMessage = string.Empty;


        /// <summary>
        /// The collection starts empty and is replaced when the pixel formats are refreshed.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<string> _availablePixelFormats = [];


        /// <summary>
        /// The monitor boost starts at 200 percent until settings or the volume sync change it.
        /// </summary>
        [ObservableProperty]
        private int _monitorBoostPercent = 200;


        [ObservableProperty]
        private int _audioMonitorDelayMs;


        [ObservableProperty]
        private ObservableCollection<AudioRenderDeviceItem> _audioRenderDevices = [];


        [ObservableProperty]
        private AudioRenderDeviceItem? _selectedAudioRenderDevice;

    }
}

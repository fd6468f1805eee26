/*
 * Handles app exit while recording, matching an audio input to the chosen video device, a USB
 * details lookup whose result is dropped if it goes stale, the toast lifecycle, saving settings,
 * and the colour look (LUT) state shown to the UI. Async work records the
 * `_captureSelectionIntentGate` generation and a session snapshot before awaiting, then checks
 * them again on the UI thread, so a result for a device that was deselected in the meantime never
 * reaches the view. The toast members share `_toastDismissTimer`, `_toastInteractionActive` and
 * `_toastAction`: showing a toast resets the action and restarts the one-shot timer, and an action
 * must be attached after the show step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Lut;
using SelvoNor.Studio;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using SelvoNor.Entitlement;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Returns true when the app may close. When nothing is recording it returns at once. When
        /// recording, the dialog defaults to Cancel, and exit is allowed only after the primary
        /// choice has finished stopping the recording.
        /// </summary>
        public async Task<bool> ConfirmExitAsync()
        {
            if (!IsRecording)
            {
                return true;
            }
            // A ContentDialog needs a XamlRoot to be shown, so without window content the exit
            // goes ahead without a prompt.
            XamlRoot? root = App.MainWindow?.Content.XamlRoot;
            if (root == null)
            {
                return true;
            }
            ContentDialog dialog = new ContentDialog
            {
                Title = L10n.L("dialog/exit_title"),
                Content = L10n.L("dialog/exit_message"),
                PrimaryButtonText = L10n.L("menu/stop_and_quit"),
                SecondaryButtonText = L10n.L("common/cancel"),
                DefaultButton = ContentDialogButton.Secondary,
                XamlRoot = root
            };
            ContentDialogResult? result = await DialogHelper.ShowAsync(dialog, null);
            // A null result becomes the enum default, which is not Primary, so a dialog that was
            // not shown counts as Cancel.
            if (result.GetValueOrDefault() == ContentDialogResult.Primary)
            {
                await StopRecordingAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks an audio input for a video device. It returns null when the video device is null
        /// or the audio list is empty. A VID/PID taken from the WinRT id, or else from the device
        /// path, is tried first. Exactly one match wins. More than one returns null, and name
        /// matching is not tried in that case. No match falls through to name matching, which
        /// always skips names containing "Not To Use".
        /// </summary>
        private CaptureDevice? FindMatchingAudioDevice(CaptureDevice videoDevice)
        {
            if (videoDevice == null || AudioDevices.Count == 0)
            {
                return null;
            }
            string videoDeviceName = videoDevice.Name;
            string deviceIdentity = videoDevice.WinRTDeviceId ?? videoDevice.DevicePath;
            (string Vid, string Pid) videoVidPid = UsbDeviceInfoService.ExtractVidPid(deviceIdentity);
            if (videoVidPid.Vid != null && videoVidPid.Pid != null)
            {
                List<CaptureDevice> source = AudioDevices.Where((CaptureDevice audio) => { (string Vid, string Pid) audioVidPid = UsbDeviceInfoService.ExtractVidPid(audio.WinRTDeviceId ?? audio.DevicePath); return string.Equals(videoVidPid.Vid, audioVidPid.Vid, StringComparison.OrdinalIgnoreCase) && string.Equals(videoVidPid.Pid, audioVidPid.Pid, StringComparison.OrdinalIgnoreCase); }).ToList();
                if (source.Count == 1)
                {
                    Logger.Log("VM", "Matched capture-card audio by unique VID/PID: " + source[0].Name);
                    return source[0];
                }
                if (source.Count > 1)
                {
                    Logger.Log("VM", $"Capture-card audio VID/PID match is ambiguous ({source.Count}); " + "waiting for endpoint/container disambiguation");
                    return null;
                }
            }
            // Keyword step example: "Cam Link 4K" lowercases and splits into cam, link and 4k, and
            // only "link" is longer than three characters. Each keyword is tried in order, and the
            // first audio name containing it is returned.
            string lowerName = videoDeviceName.ToLowerInvariant();
            // First pass: the audio name contains the whole video name. Second pass: the video
            // name contains the whole audio name.
            CaptureDevice? match = AudioDevices.FirstOrDefault((CaptureDevice a) => !a.Name.Contains("Not To Use", StringComparison.OrdinalIgnoreCase) && a.Name.Contains(videoDeviceName, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match;
            }
            match = AudioDevices.FirstOrDefault((CaptureDevice a) => !a.Name.Contains("Not To Use", StringComparison.OrdinalIgnoreCase) && videoDeviceName.Contains(a.Name, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match;
            }
            foreach (string kw in from w in lowerName.Split(new char[5] { ' ', '-', '_', '(', ')' }) where w.Length > 3 select w)
            {
                match = AudioDevices.FirstOrDefault((CaptureDevice a) => !a.Name.Contains("Not To Use", StringComparison.OrdinalIgnoreCase) && a.Name.Contains(kw, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        /// <summary>
        /// Decides whether an audio sync begun for videoDevice is still current. It fails if the
        /// selection generation has moved on, or if the selected device differs (by reference and
        /// by IsSameCaptureDevice) or has a different IsCaptureCard flag. Only capture cards also
        /// require the session snapshot to target the device; webcams skip that check.
        /// </summary>
        private bool IsCurrentAudioSyncTarget(CaptureDevice videoDevice, CaptureSessionSnapshot session, long selectionIntent)
        {
            if (selectionIntent != _captureSelectionIntentGate.CurrentGeneration)
            {
                return false;
            }
            CaptureDevice? selectedVideoDevice = SelectedVideoDevice;
            if (selectedVideoDevice == null || selectedVideoDevice.IsCaptureCard != videoDevice.IsCaptureCard)
            {
                return false;
            }
            if (selectedVideoDevice != videoDevice && !IsSameCaptureDevice(selectedVideoDevice, videoDevice))
            {
                return false;
            }
            if (videoDevice.IsCaptureCard)
            {
                return SessionTargetsDevice(session, videoDevice);
            }
            return true;
        }

        /// <summary>
        /// Same staleness test as the audio sync check, but the session snapshot must always target
        /// the device, whatever kind it is.
        /// </summary>
        private bool IsCurrentUsbDetailsQueryTarget(CaptureDevice device, CaptureSessionSnapshot session, long selectionIntent)
        {
            if (selectionIntent != _captureSelectionIntentGate.CurrentGeneration)
            {
                return false;
            }
            CaptureDevice? selectedVideoDevice = SelectedVideoDevice;
            if (selectedVideoDevice == null || (selectedVideoDevice != device && !IsSameCaptureDevice(selectedVideoDevice, device)))
            {
                return false;
            }
            return SessionTargetsDevice(session, device);
        }

        /// <summary>
        /// The session and generation are captured before the await, so PublishUi can tell whether
        /// the selection changed while the query ran. Exceptions are logged and not rethrown.
        /// </summary>
        private async Task QueryUsbDetailsAsync()
        {
            CaptureDevice? device = SelectedVideoDevice;
            if (device == null)
            {
                return;
            }
            CaptureSessionSnapshot session = CaptureActiveSessionSnapshot();
            long selectionIntent = _captureSelectionIntentGate.CurrentGeneration;
            try
            {
                UsbDeviceDetails? result = await UsbDeviceInfoService.GetDeviceDetailsAsync(device.Id, device.WinRTDeviceId);
                UsbDeviceDetails? usbDetails = result;
                // When _dispatcherQueue is null, the first test is false and `null != true` holds,
                // so the result is logged as skipped rather than written from a background thread.
                if (_dispatcherQueue?.HasThreadAccess ?? false)
                {
                    PublishUi();
                }
                else if (_dispatcherQueue?.TryEnqueue(PublishUi) != true)
                {
                    Logger.Log("VM", "USB details publication skipped — dispatcher unavailable for '" + device.Name + "'");
                }
                // The check runs again on the UI thread at publish time, so a late result for an
                // old device is discarded.
                void PublishUi()
                {
                    if (IsCurrentUsbDetailsQueryTarget(device, session, selectionIntent))
                    {
                        UsbDeviceDetails = usbDetails;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("VM", exception, "QueryUsbDetailsAsync");
            }
        }

        /// <summary>
        /// While the user interacts with the toast, the dismiss timer is held stopped. On release
        /// it restarts only if the toast is still visible.
        /// </summary>
        public void SetToastInteraction(bool active)
        {
            _toastInteractionActive = active;
            _toastDismissTimer?.Stop();
            if (!active && IsToastVisible)
            {
                _toastDismissTimer?.Start();
            }
        }

        /// <summary>
        /// Attaches the action only if the show step actually put this message on screen. This
        /// comes after showing because ShowToastCore resets _toastAction and ToastActionText.
        /// </summary>
        public void ShowActionToast(string message, string? actionText, Action<ElementTheme>? action)
        {
            ShowToastSafe(message, null, null);
            if (!IsToastVisible || ToastMessage != message)
            {
                return;
            }
            _toastAction = action;
            ToastActionText = actionText;
            if (_toastDismissTimer != null)
            {
                _toastDismissTimer.Stop();
                // Action toasts always get 6 seconds, replacing the interval set when the toast
                // was shown. The timer stays stopped while the user is interacting.
                _toastDismissTimer.Interval = TimeSpan.FromSeconds(6.0);
                if (!_toastInteractionActive)
                {
                    _toastDismissTimer.Start();
                }
            }
        }

        /// <summary>
        /// The action is cleared before dismissing and invoking, so a repeat tap finds null and
        /// returns false. A thrown action is logged, and true is still returned.
        /// </summary>
        public bool TakeToastAction(ElementTheme theme)
        {
            Action<ElementTheme>? toastAction = _toastAction;
            if (toastAction == null)
            {
                return false;
            }
            _toastAction = null;
            DismissToast();
            try
            {
                toastAction(theme);
            }
            catch (Exception exception)
            {
                Logger.Error("VM", exception, "Toast action");
            }
            return true;
        }

        private void OnHighlightSessionSliced(HighlightSessionSliced sliced)
        {
            // The gate lets each sliced notice through once; repeats return here without logging
            // or a toast.
            if (!_sliceNoticeGate.TryClaim(sliced))
            {
                return;
            }
            Logger.Log("HighlightSlicer", $"Session ready notice: {Path.GetFileName(sliced.SessionDirectory)} clips={sliced.ReadyClips}");
            // The toast is raised through the dispatcher queue. With no queue, or if enqueueing
            // fails, no toast appears.
            _dispatcherQueue?.TryEnqueue(delegate
            {
                ShowActionToast(L10n.L("highlight/inbox/session_ready_toast", sliced.ReadyClips), L10n.L("toast/open_action"), delegate (ElementTheme theme)
                {
                    TryOpenV21HighlightInbox(theme);
                });
            });
        }

        /// <summary>
        /// Hides at once on the UI thread and enqueues from other threads, logging if the queue
        /// refuses. With no dispatcher at all it hides inline. Clearing _toastGateNotice and
        /// _toastAction means a later action tap finds nothing.
        /// </summary>
        public void DismissToast()
        {
            void HideToastCore()
            {
                _toastDismissTimer?.Stop();
                IsToastVisible = false;
                ToastFilePath = null;
                ToastActionText = null;
                _toastGateNotice = null;
                _toastAction = null;
            }

            try
            {
                DispatcherQueue? dispatcherQueue = _dispatcherQueue;
                if (dispatcherQueue?.HasThreadAccess == true)
                {
                    HideToastCore();
                }
                else if (dispatcherQueue != null && !dispatcherQueue.TryEnqueue(HideToastCore))
                {
                    Logger.Log("VM", "DismissToast UI dispatch unavailable");
                }
                else if (dispatcherQueue == null)
                {
                    HideToastCore();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "DismissToast");
            }
        }
        /// <summary>
        /// A gate notice is kept only when it has a LearnTier value, and its ActionText becomes the
        /// button text. Example: a plain message gets 3 seconds, while a message with a file path
        /// or a kept gate gets 6.
        /// </summary>
        private void ShowToastCore(string message, string? filePath = null, MembershipGateNotice? gate = null)
        {
            _toastGateNotice = ((gate?.LearnTier.HasValue == true) ? gate : null);
            _toastAction = null;
            ToastMessage = message;
            ToastFilePath = filePath;
            ToastActionText = _toastGateNotice?.ActionText;
            IsToastVisible = true;
            // The timer is created once, so the Tick handler is attached only once. Each tick
            // hides the toast unless the user is interacting, then stops, making the timer
            // one-shot.
            if (_toastDismissTimer == null)
            {
                _toastDismissTimer = new DispatcherTimer();
                _toastDismissTimer.Tick += delegate
                {
                    if (!_toastInteractionActive)
                    {
                        IsToastVisible = false;
                    }
                    _toastDismissTimer?.Stop();
                };
            }
            _toastDismissTimer.Stop();
            _toastDismissTimer.Interval = TimeSpan.FromSeconds(_toastGateNotice != null ? 6 : ((filePath != null) ? 6 : 3));
            if (!_toastInteractionActive)
            {
                _toastDismissTimer.Start();
            }
        }

        /// <summary>
        /// The timestamp moves only when a toast is actually shown, so repeated calls inside the
        /// dedupe window do not stretch the window.
        /// </summary>
        private void ShowAutoRecoveredToastDedup(string source)
        {
            DateTime utcNow = DateTime.UtcNow;
            if (utcNow - _lastAutoRecoveredToastUtc < AutoRecoveredToastDedupe)
            {
                int elapsedMs = (int)(utcNow - _lastAutoRecoveredToastUtc).TotalMilliseconds;
                Logger.Log("VM", $"Auto-recovered toast deduped ({elapsedMs}ms since last; source='{source}')");
                return;
            }
            _lastAutoRecoveredToastUtc = utcNow;
            ShowToast(L10n.L("toast/auto_recovered"));
        }

        private void SaveSettings()
        {
            // The audio setters save on change; during LoadSettings that would write the defaults of
            // the settings not yet loaded over the stored ones.
            if (_isLoading) return;
            AppSettings instance = AppSettings.Instance;
            // Enums are stored as their integer values, so reordering enum members would change
            // what values already saved on disk mean.
            instance.Set("Codec", (int)Settings.Codec);
            instance.Set("Bitrate", (int)Settings.Bitrate);
            instance.Set("Container", (int)Settings.Container);
            instance.Set("RateControl", (int)Settings.RateControl);
            instance.Set("MaxRecordingFps", Settings.MaxFps);
            instance.Set("AudioBitrateKbps", Settings.AudioBitrateKbps);
            instance.Set("ScreenshotFormat", (int)Settings.ScreenshotFormat);
            instance.Set("RecordingResolutionLimit", Settings.ResolutionLimit);
            instance.Set("RootDirectory", Settings.RootDirectory);
            instance.Set("OutputDirectory", Settings.OutputDirectory);
            instance.Set("ScreenshotDirectory", Settings.ScreenshotDirectory);
            instance.Set("ReplayDirectory", Settings.ReplayDirectory);
            instance.Set("GifDirectory", Settings.GifDirectory);
            instance.Set("LogDirectory", Settings.LogDirectory);
            instance.Set("FilePrefix", Settings.FilePrefix);
            instance.Set("RecordingMode", (int)RecordingMode);
            instance.Set("IsAudioEnabled", IsAudioEnabled);
            instance.Set("IsAudioMuted", IsAudioMuted);
            instance.Set("IsAudioPassthroughEnabled", IsAudioPassthroughEnabled);
            instance.Set("PassthroughVolumePercent", PassthroughVolumePercent);
            instance.Set("v21_pro_audio_monitor_delay_ms", AudioMonitorDelayMs);
            instance.Set("IsHighlightDetectionEnabled", IsHighlightDetectionEnabled);
            instance.Set("HighlightSensitivity", (int)_highlightDetection.Sensitivity);
            instance.Set("HlAudioSensitivity", _highlightDetection.AudioSensitivity);
            instance.Set("HlVisualSensitivity", _highlightDetection.VisualSensitivity);
            instance.Set("HlAudioEnabled", HlAudioEnabled);
            instance.Set("HlVisualEnabled", HlVisualEnabled);
            instance.Set("HlAutoSave", HlAutoSave);
            instance.Set("HlAutoSliceEnabled", HlAutoSliceEnabled);
            instance.Set("HlOcrEnabled", HlOcrEnabled);
            instance.Set("HlCooldownSeconds", HlCooldownSeconds);
            instance.Set("HlExtendSeconds", HlExtendSeconds);
            instance.Set("HlHourlyLimitEnabled", IsHlHourlyLimitEnabled);
            instance.Set("HlHourlyLimitCount", HlHourlyLimitCount);
            instance.Set("ReplayDuration", (int)_instantReplay.Duration);
            instance.Set("PreviewScaleMode", PreviewScaleMode);
            instance.Set("IsAlwaysOnTop", IsAlwaysOnTop);
            instance.Set("HudPinMode", HudPinMode);
            instance.Set("SkipModeSwitchConfirm", SkipModeSwitchConfirm);
        }


        internal void DismissHardwareGiftPrompt()
        {
            IsHardwareGiftPromptVisible = false;
        }


        /// <summary>
        /// Both the native capture core and FXAA support are required.
        /// </summary>
        public bool IsNativeSpatialPreviewAvailable =>
            _captureService.IsNativeCoreActive &&
            Helpers.PreviewFXAA.Supported;


        public string LutStatus
        {
            get
            {
                // A null or empty status falls back to the localized neutral text.
                if (!string.IsNullOrEmpty(_lutStatus))
                    return _lutStatus;
                return L10n.L("lut/status_neutral");
            }
        }


        /// <summary>
        /// Shows the look's display name only when a draft exists and the LUT is on; otherwise it
        /// shows the generic entry title.
        /// </summary>
        public string LightStudioEntryLabel =>
            HasLutDraft && IsLutEnabled
                ? LutDisplayName
                : L10n.L("lut/entry_title");


        public bool IsLutDraftDirty => _lutDraftDirty;


        /// <summary>
        /// Editing is blocked in director mode, while any LUT operation counter is nonzero, and
        /// while mutation is locked. Volatile.Read gives a current view of a counter that other
        /// threads may change.
        /// </summary>
        public bool CanEditLut => !IsDirectorMode &&
            Volatile.Read(ref _lutOperationInFlight) == 0 &&
            !IsLutMutationLocked;


        public bool CanCancelLutDraft => _lutDraftDirty && CanEditLut;

        public bool IsLutEnabled => _isLutEnabled;


        /// <summary>
        /// Builds a snapshot of the current single-view picture: primary adjustments, smoothing,
        /// mirroring, the beauty recipe only when it is enabled, and the committed look. The look
        /// is included only when the LUT is on and the committed recipe passes LutRecipeAllowed.
        /// </summary>
        internal StudioSingleViewAppearance
            CaptureSingleViewAppearance()
        {
            StudioPictureLook committedLook = null;
            byte[] capturedLut = null;
            bool omittedLookCapture = false;
            if (_isLutEnabled)
            {
                var committed = _lutCommitted;
                if (committed != null
                    && LutRecipeAllowed(committed, _lutCommittedBuiltinId))
                {
                    string lookId = _lutCommittedBuiltinId;
                    // For a null id or one that is not a built-in look, the LUT bytes are copied
                    // into a separate array. The id is replaced by the one StudioLookStore.Address
                    // returns for them, given whether an id existed and whether it is a monitor
                    // colour check look.
                    if (lookId == null ||
                        !LutContractGenerated.BuiltinLooks.Any(look => look.Id == lookId))
                    {
                        capturedLut = committed.Bytes.ToArray();
                        lookId = StudioLookStore.Address(capturedLut,
                            lookId != null, MonitorColorChecks.Looks
                                .Any(item => item.Id == lookId));
                    }
                    committedLook = new StudioPictureLook(lookId,
                            _lutCommittedStrength)
                    {
                        DisplayName = new string((committed.Title ?? "")
                            .Where(c => !char.IsControl(c))
                            .Take(128).ToArray())
                    };
                    // A look that CanUseDirectorLook rejects is dropped along with its bytes.
                    // omittedLookCapture records that a look was left out, so an empty look is not
                    // mistaken for the neutral state.
                    if (!CanUseDirectorLook(lookId))
                    {
                        committedLook = null;
                        capturedLut = null;
                        omittedLookCapture = true;
                    }
                }
            }
            return new StudioSingleViewAppearance(
                new StudioPrimaryAdjustments(
                    (float)ActiveFilter.Brightness,
                    (float)ActiveFilter.Contrast,
                    (float)ActiveFilter.Saturation),
                committedLook, ActiveBeautyRecipe.Smoothing,
                IsMirrored, capturedLut,
                omittedLookCapture,
                ActiveBeautyRecipe.Enabled ? ActiveBeautyRecipe : null);
        }

        /// <summary>
        /// Opacity for the "new" badge: fully shown while the feature is unseen, hidden afterwards.
        /// </summary>
        public double LightStudioNewOpacity => IsLightStudioNew ? 1 : 0;


        /// <summary>
        /// Does nothing once the feature has been seen. Otherwise it stores the seen flag and
        /// raises change notifications for both bound properties so the badge re-reads them.
        /// </summary>
        public void MarkLightStudioSeen()
        {
            if (!IsLightStudioNew)
                return;
            AppSettings.Instance.Set("LightStudioFeatureSeenV2", true);
            OnPropertyChanged(nameof(IsLightStudioNew));
            OnPropertyChanged(nameof(LightStudioNewOpacity));
        }

        private bool RequiresNeutralLutPreview => false;


        /// <summary>
        /// A successful clear, or a renderer that is unavailable, leaves the preview neutral, so
        /// the LUT is marked off. Any other failure is published instead. State listeners are
        /// notified in every case.
        /// </summary>
        private void PauseLutPreviewUnderGate()
        {
            var r = ClearColorRecipe();
            if (r.IsSuccess ||
                r.Status == LutNativeApplyStatus.RendererUnavailable)
            {
                _isLutEnabled = false;
                _lutStatus = L10n.L("lut/status_neutral");
            }
            else
            {
                PublishLutResult(r, false);
            }
            NotifyLutStateChanged();
        }


        /// <summary>
        /// Passes when the LUT is off or the current draft is allowed. Otherwise it returns what
        /// ReportLutAccessDenied reports for the selected built-in id.
        /// </summary>
        private bool PrepareLutPreviewForRawOutputUnderGate()
        {
            if (!_isLutEnabled || LutRecipeAllowed(
                    _lutDraft, _lutSelectedBuiltinId))
                return true;
            return ReportLutAccessDenied(_lutSelectedBuiltinId, null);
        }


        /// <summary>
        /// Monitor colour check looks depend on IsExposureMonitorUnlocked, and every other id
        /// depends on CanUseBuiltinLook. On denial the optional presenter is passed to
        /// ReportLutAccessDenied.
        /// </summary>
        public bool RequireBuiltinLook(string id,
            Action<MembershipGateNotice> present = null)
        {
            if ((MonitorColorChecks.Looks.Any(
                    look => look.Id == id)
                    ? IsExposureMonitorUnlocked
                    : CanUseBuiltinLook(id)))
                return true;
            return ReportLutAccessDenied(id, present);
        }

        /// <summary>
        /// True while output is being produced or finalized: recording, pending recording or replay
        /// finalization, studio output ownership, or a studio lifetime that cannot start.
        /// </summary>
        private bool HasFrozenLutOutput =>
            _recordingService.IsRecording ||
            _recordingService.HasPendingMediaFinalization ||
            _instantReplay.HasPendingMediaFinalization ||
            StudioSession.HasOutputOwnership ||
            !StudioRecordingLifetime.CanStart;
    }
}

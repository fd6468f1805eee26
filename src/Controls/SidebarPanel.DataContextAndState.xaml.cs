/*
 * Connects the sidebar control to its view model and keeps its compiled bindings current. When the
 * data context changes, the code unhooks the handler from the previous view model, stops any
 * pending sidebar refresh, hooks a new handler on the current one, and rebinds once. The handler
 * sorts property names into groups. Recording-state changes rebind at once on the UI thread.
 * Settings and status changes schedule a full refresh and raise change notices for computed
 * display properties. User-data and live-readout changes schedule a lighter refresh and refresh
 * the user-data dialog. The remaining members are computed text, brushes and lists that the
 * bindings read each time Bindings.Update runs.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using SelvoNor.Services;
using QRCoder;
using CommunityToolkit.Mvvm.Input;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    private SystemMonitorService? _observedSystemMonitor;
    /// <summary>
    /// Kept as a field because unsubscribing needs the same delegate instance that was added; a
    /// newly built lambda would not match and the old subscription would stay.
    /// </summary>
    private PropertyChangedEventHandler? _vmHandler;
    /// <summary>
    /// The view model the handler is attached to, compared by reference in OnDataContextChanged so
    /// a repeated event for the same object changes nothing.
    /// </summary>
    private MainViewModel? _prevVm;
    /// <summary>
    /// Reentrancy guard for SafeUpdateBindings: a call made while an update is already running
    /// returns at once instead of starting a nested Bindings.Update.
    /// </summary>
    private bool _isUpdatingBindings = false;
    private string? _selectedLutId;
    private string? _lastAppliedLutId;
    private Action? _refreshWorkshopControls;
    private Image? _lutDialogOriginalImage;
    private Image? _lutDialogFilteredImage;
    private RectangleGeometry? _lutDialogClip;
    private TextBlock? _lutDialogName;
    private GridView? _lutDialogGrid;
    private TextBlock? _lutDialogHint;
    private HashSet<string>? _lastUserDataFavorites;
    private ContentDialog? _userDataDialog;
    private int _androidPhoneSourceDialogInFlight = 0;
    private string? _workshopPinnedId;
    private DispatcherTimer? _sidebarRefreshTimer;
    private ContentDialog? _activeLutDialog;
    private HyperlinkButton? _lutDialogProLink;
    private DispatcherTimer? _workshopGateTimer;
    private const string PrivacyUrl = "https://capture.example/privacy";
    private const string TermsUrl = "https://capture.example/terms";
    /// <summary>
    /// Read through the view model at each evaluation; with no view model it reports 0.
    /// </summary>
    public double AudioLevelPercent => ViewModel?.SystemMonitor.AudioLevelPercent ?? 0;

    public event Action<FrameworkElement>? OpenMonitoringToolsRequested;
    /// <summary>
    /// Forwards to ShowDirectorControls; the null-conditional call makes it a no-op when no view
    /// model is set.
    /// </summary>
    private void OnDirectorPictureToolsClick(object? sender, RoutedEventArgs e)
    {
        ViewModel?.ShowDirectorControls();
    }

    /// <summary>
    /// Snapshot of the view model's UserDataState for bindings to read. It falls back to a new
    /// default object so bindings never see null. It is replaced in SafeUpdateBindings and when
    /// UserDataState or PresetCount changes.
    /// </summary>
    private UserDataUiState _languageState = new();

    /// <summary>
    /// Takes a fresh _languageState snapshot before Bindings.Update so the bindings read current
    /// values. The finally block clears the guard even if the update throws; otherwise every later
    /// call would be skipped.
    /// </summary>
    private void SafeUpdateBindings()
    {
        if (_isUpdatingBindings) return;
        _isUpdatingBindings = true;
        try
        {
            _languageState = ViewModel?.UserDataState ?? new UserDataUiState();
            Bindings.Update();
        }
        finally { _isUpdatingBindings = false; }
    }

    private void OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        // Same object as before: nothing to do, and running on would attach the handler a second
        // time.
        if (ReferenceEquals(_prevVm, ViewModel)) return;
        // The user-data dialog is closed before switching so it does not stay open over data from
        // the previous view model.
        _userDataDialog?.Hide();
        // Detaching from the old view model stops it from calling into this control after the
        // switch.
        if (_prevVm != null && _vmHandler != null) _prevVm.PropertyChanged -= _vmHandler;
        // Stopping the timer and clearing the pending flag keeps a refresh queued for the old view
        // model from running after the switch.
        _sidebarRefreshTimer?.Stop();
        _sidebarFullRefreshPending = false;
        // Recorded even when the new value is null, so the next change is compared against it.
        _prevVm = ViewModel;
        ObserveSystemMonitor();
        if (ViewModel != null)
        {
            var observedVm = ViewModel;
            // Property names are matched as strings, some through nameof and some as literals. A
            // literal that no longer matches a raised name falls to the default case and quietly
            // stops triggering refreshes.
            _vmHandler = (object? _, PropertyChangedEventArgs e) =>
            {
                switch (e.PropertyName)
                {
                    // These names bypass the scheduled refresh and rebind at once. When raised off
                    // the UI thread the update is queued on this control's DispatcherQueue,
                    // because Bindings.Update has to run on the UI thread.
                    case "IsRecordingState":
                    case "RecordingStabilityWarning":
                    case "RecordingStabilityWarningReason":
                    case nameof(MainViewModel.IsRecordingPaused):
                    {
                        if (DispatcherQueue.HasThreadAccess)
                            SafeUpdateBindings();
                        else
                            DispatcherQueue.TryEnqueue(SafeUpdateBindings);
                        break;
                    }
                    // Settings and status names request a full refresh and also notify the
                    // computed properties that depend on them. For example, AudioStatusText reads
                    // IsAudioEnabled, IsAudioMuted, SelectedAudioDevice and PhoneSourceStatus,
                    // which are all in this list.
                    case "StatusHeadline":
                    case nameof(MainViewModel.SignalHealthState):
                    case "AndroidReplicaProgressMessage":
                    case "AndroidReplicaProgressPercent":
                    case "SelectedDevice":
                    case "SelectedResolution":
                    case "SelectedFramerate":
                    case "SelectedChannelMixMode":
                    case nameof(MainViewModel.IsAudioEnabled):
                    case nameof(MainViewModel.IsAudioMuted):
                    case nameof(MainViewModel.SelectedAudioDevice):
                    case nameof(MainViewModel.PhoneSourceStatus):
                    case "IsPassthroughEnabled":
                    case "PassthroughDelayMs":
                    case "DelayDescMessage":
                    case "IsHighlightEnabled":
                    case "IsHighlightSoftWarningMode":
                    case "IsAudioDetectEnabled":
                    case "IsVisualDetectEnabled":
                    case "IsAutoSaveRunning":
                    case "AutoSaveRemainingSeconds":
                    case "AudioThr":
                    case "VisualThr":
                    case "IsOcrDetectEnabled":
                    case "CustomDetectKeywords":
                    case "IsAudioVideoCombinedHighlight":
                    case "CooldownSeconds":
                    case "ExtensionSeconds":
                    case "IsMotionBlurReduceEnabled":
                    case "SelectedLutCurveId":
                    case "SelectedLutStrength":
                    case "IsHdrCorrectionEnabled":
                    case "IsCustomResolutionPending":
                    case "IsCustomFpsPending":
                    case "IsCustomVideoPending":
                    case "AreOutputSettingsPendingRestart":
                    case "IsFilePredictStarted":
                    case "SelectedScaleMode":
                    case nameof(MainViewModel.IsMirrored):
                    case "IsRecordingModeLocked":
                    case "SelectedRecordingMode":
                    case "IsReplayBufferEnabled":
                    case "ReplayBufferMinutes":
                    case "SelectedQualityTier":
                    case "FilenamePrefix":
                    case "UseMediaDateFolders":
                    case "RecordingDir":
                    case "ScreenshotDir":
                    case "ReplayDir":
                    case "LogDir":
                    case "IsManualBitrateCapped":
                    case "MaxBitrateKbps":
                    case nameof(MainViewModel.BitrateDisplay):
                    case "Brightness":
                    case "Contrast":
                    case "Saturation":
                    case "SelectedRecordingResolution":
                    case "HardwareIdOffered":
                    case "IsSharingMonitorWithSetup":
                    case "SelectedEncoder":
                    case "SlowCapModeNotice":
                    case nameof(MainViewModel.PictureControlScope):
                    case "HlHourlyLimit":
                    case nameof(MainViewModel.HlHourlySaveCount):
                    case "SidebarSessionLabel":
                    case "SidebarCumulativeLabel":
                    case "SidebarSystemLabel":
                    case "SidebarChipLabel":
                        ScheduleSidebarRefresh(fullBindings: true);
                        NotifyDisplayProperties(
                            nameof(AudioStatusText),
                            nameof(IsMirrorEnabled),
                            nameof(SignalDotColor),
                            "LutStrengthVisibility");
                        break;
                    // The snapshot is taken before the refresh and the dialog update so both see
                    // the new user data.
                    case nameof(MainViewModel.UserDataState):
                    case "PresetCount":
                        _languageState = ViewModel?.UserDataState ?? new UserDataUiState();
                        ScheduleSidebarRefresh(fullBindings: false);
                        RefreshUserDataDialog();
                        break;
                    // Frequently changing readouts request only a partial refresh, plus a refresh
                    // of the user-data dialog.
                    case "AudioLevelPercent":
                    case "TimeDisplay":
                    case "VisualDiffPercent":
                    case "AudioScore":
                    case "VisualScore":
                    case nameof(MainViewModel.StatusText):
                    case "CaptureHealthSummary":
                    case "HealthDisplay":
                        ScheduleSidebarRefresh(fullBindings: false);
                        RefreshUserDataDialog();
                        break;
                    // Any other property name is ignored.
                    default: break;
                }
            };
            ViewModel.PropertyChanged += _vmHandler;
        }
        // Runs both after attaching and when the new context is null, so bindings are re-evaluated
        // against the current view model or the null fallbacks.
        SafeUpdateBindings();
    }

    /// <summary>
    /// With no view model the dot shows the Waiting state's brush.
    /// </summary>
    public SolidColorBrush SignalDotColor =>
        CaptureSignalHealthPresentation.Brush(ViewModel?.SignalHealthState ?? CaptureSignalHealthState.Waiting);

    /// <summary>
    /// The header key depends on IsSingleViewMode, choosing between the single-view and director
    /// layouts; the recording-mode and mute labels below switch the same way.
    /// </summary>
    public string CaptureSettingsHeader =>
        L10n.L(IsSingleViewMode ? "settings/capture_section" : "windows/director/capture_input");

    public string RecordingModeHeader =>
        L10n.L(IsSingleViewMode ? "settings/recording_mode" : "windows/director/output");


    public string AdjustmentHeader => L10n.L("adjustment/title");
    public string AudioSectionHeader => L10n.L("settings/audio");
    public string HighlightSectionHeader => L10n.L("sidebar/highlight_section");
    public string DeviceSystemHeader => L10n.L("sidebar/device_system");
    public string DeviceLabel => L10n.L("settings/device");
    public string ResolutionLabel => L10n.L("settings/resolution");
    public string FramerateLabel => L10n.L("settings/frame_rate");
    public string LatencyLabel => L10n.L("sidebar/latency");
    public string AudioDeviceLabel => L10n.L("sidebar/audio_section");
    public string ModeSidebarLabel => L10n.L("sidebar/mode");
    public string HealthLabel => L10n.L("windows/system/status");
    /// <summary>
    /// Precedence: audio disabled or no view model gives the off label; an active phone source
    /// reports its audio state; otherwise a shortened device name is shown, with a mute suffix when
    /// muted.
    /// </summary>
    public string AudioStatusText
    {
        get
        {
            var vm = ViewModel;
            if (vm?.IsAudioEnabled != true) return L10n.L("audio/off");
            if (vm.IsPhoneSourceActive)
            {
                // Any audio state outside the three handled values shows a dash.
                return vm.PhoneSourceStatus.AudioState switch
                {
                    AndroidPhoneAudioState.Receiving => L10n.L("android_source/audio_receiving"),
                    AndroidPhoneAudioState.Waiting => L10n.L("android_source/audio_waiting"),
                    AndroidPhoneAudioState.Unavailable => L10n.L("android_source/audio_unavailable"),
                    _ => "—",
                };
            }
            var name = vm.SelectedAudioDevice?.Name;
            // A device with no name, or no selected device, shows a dash.
            if (string.IsNullOrEmpty(name)) return "—";
            // A name with both parentheses is cut to the text between the first '(' and the first
            // ')', then leading digits, hyphens and spaces are trimmed. For example, "Microphone
            // (2- USB Audio)" becomes "USB Audio", and with mute on " (" plus the mute label plus
            // ")" is appended.
            if (name.Contains("(") && name.Contains(")"))
            {
                int start = name.IndexOf('(') + 1;
                int end = name.IndexOf(')');
                // Guards against a ')' that comes before the first '(': in "A) B (C", start is 6
                // and end is 1, so the full name is kept.
                if (end > start)
                    name = name.Substring(start, end - start).TrimStart("0123456789- ".ToCharArray());
            }
            var mutedSuffix = vm.IsAudioMuted ? " (" + L10n.L("toolbar/mute") + ")" : "";
            return $"{name}{mutedSuffix}";
        }
    }
    public string ResolutionHeader => L10n.L("settings/resolution");
    public string FramerateHeader => L10n.L("settings/frame_rate");
    public string ScaleHeader => L10n.L("sidebar/scale");
    public string ScaleFit => L10n.L("sidebar/scale_fit");
    public string ScaleFill => L10n.L("sidebar/scale_fill");
    public string ScaleStretch => L10n.L("sidebar/scale_stretch");
    public string MirrorLabel => L10n.L("sidebar/mirror");
    public string FullRecordingLabel => L10n.L("sidebar/full_recording");
    public string SilentReplayLabel => L10n.L("sidebar/silent_replay");
    public string RecordingModeDesc => L10n.L("sidebar/recording_mode_desc");
    public string EnableReplayBuffer => L10n.L("sidebar/enable_replay_buffer");
    public string ReplayDurationHeader => L10n.L("sidebar/replay_duration");
    public string Seconds15 => L10n.L("sidebar/seconds_15");
    public string Seconds30 => L10n.L("sidebar/seconds_30");
    public string Seconds60 => L10n.L("sidebar/seconds_60");
    public string ReplayBufferDesc => L10n.L("sidebar/replay_buffer_desc");
    public string SaveReplayLabel => L10n.L("sidebar/save_replay");
    public string EncoderHeader => L10n.L("sidebar/encoder_header");
    public string BitrateHeader => L10n.L("sidebar/bitrate_header");
    public string RecordingResolutionHeader => L10n.L("sidebar/recording_resolution_header");
    public string RecordingResolutionNative => L10n.L("sidebar/recording_resolution_native");
    public string RecordingResolution1080P => L10n.L("sidebar/recording_resolution_1080p");
    public string RecordingResolution720P => L10n.L("sidebar/recording_resolution_720p");
    public string RecordingResolutionDesc => L10n.L("sidebar/recording_resolution_desc");
    public string QualityLow => L10n.L("sidebar/quality_low");
    public string QualityMid => L10n.L("sidebar/quality_mid");
    public string QualityHigh => L10n.L("sidebar/quality_high");
    public string EstimatedBitrateLabel => L10n.L("sidebar/estimated_bitrate");
    public string FilenamePrefixHeader => L10n.L("sidebar/filename_prefix_header");
    public string FilenameFormatDesc => L10n.L("sidebar/filename_format_desc");
    public string MediaDateFoldersLabel => L10n.L("media_folders/enabled");
    public string MediaDateFoldersHint => L10n.L("media_folders/hint");
    public string OutputDirHeader => L10n.L("sidebar/output_dir_header");
    public string RecordingDirLabel => L10n.L("sidebar/recording_dir_label");
    public string ScreenshotDirLabel => L10n.L("sidebar/screenshot_dir_label");
    public string ReplayDirLabel => L10n.L("sidebar/replay_dir_label");
    public string LogDirLabel => L10n.L("sidebar/log_dir_label");
    public string ChangeRootDir => L10n.L("sidebar/change_root_dir");
    public string BrightnessLabel             => L10n.L("adjustment/brightness");
    public string ContrastLabel               => L10n.L("adjustment/contrast");
    public string SaturationLabel             => L10n.L("adjustment/saturation");
    public string ResetLabel                  => L10n.L("adjustment/reset");

    public string AudioDeviceHeader => L10n.L("sidebar/audio_device");
    public string EnableAudioLabel => L10n.L("sidebar/enable_audio");
    public string MuteToggleLabel => L10n.L(IsSingleViewMode ? "audio/mute" : "windows/director/monitor_mute");
    public string AudioPassthroughLabel => L10n.L("");
    public string PassthroughDesc => L10n.L("");
    public string EnableHighlightLabel => L10n.L("sidebar/enable_highlight");
    public string AudioSpikeLabel => L10n.L("sidebar/audio_spike");
    public string VisualChangeLabel => L10n.L("sidebar/visual_change");
    public string AutoSaveLabel => L10n.L("sidebar/auto_save");
    public string OcrDetectionLabel => L10n.L("sidebar/ocr_detection");
    public string AudioSensLabel => L10n.L("settings/audio_sensitivity");
    public string VisualSensLabel => L10n.L("settings/visual_sensitivity");
    public string CooldownLabel => L10n.L("settings/cooldown_label");
    public string ExtendCaptureLabel => L10n.L("settings/extend_capture");
    public string ExtendOffText => L10n.L("settings/extend_off");
    public string HourlyLimitLabel => L10n.L("sidebar/hourly_limit");
    /// <summary>
    /// The save count is passed as a format argument to the localized string, using 0 when no view
    /// model is set.
    /// </summary>
    public string HourlyUsedText => L10n.L("sidebar/hourly_used", ViewModel?.HlHourlySaveCount ?? 0);
    public string ViewDetailLabel => L10n.L("sidebar/view_detail");
    public string CustomKeywordsLabel => L10n.L("settings/custom_keywords");
    public string AvCombinedTitle => L10n.L("settings/av_combined");
    public string AvCombinedDesc => L10n.L("settings/av_combined_desc");
    public string BetaLabel => L10n.L("common/beta");
    public string PresetSectionLabel => L10n.L("sidebar/preset_section");
    public string PresetNamePlaceholder => L10n.L("sidebar/preset_name_placeholder");
    public string SavePresetLabel => L10n.L("sidebar/save_preset");
    public string NoPresetText => L10n.L("sidebar/no_presets");
    /// <summary>
    /// Builds a new list of preset names on every read, so each binding update gets a fresh object;
    /// with no view model the list is empty.
    /// </summary>
    public System.Collections.Generic.List<string> PresetList =>
        ViewModel?.HighlightDetection.SavedPresets.Select(p => p.Name).ToList() ?? new System.Collections.Generic.List<string>();
    /// <summary>
    /// Visible only when the preset count is zero, which includes the case with no view model.
    /// </summary>
    public Visibility HasNoPresets => (ViewModel?.HighlightDetection.SavedPresets.Count ?? 0) == 0 ? Visibility.Visible : Visibility.Collapsed;
    public string SessionTimeLabel => L10n.L("sidebar/session_label");
    public string CumulativeTimeLabel => L10n.L("sidebar/cumulative_label");
    public string ResetCumulativeTooltip => L10n.L("sidebar/reset_cumulative_tooltip");
    public string SystemSidebarLabel => L10n.L("sidebar/system_label");
    public string ChipSidebarLabel => L10n.L("sidebar/chip_label");
// ── Workshop: LUT color grading ─────────────────────────────
    private string _lutDialogSceneId = "openworld";
    private string _lutDialogCategory = "all";
    /// <summary>
    /// Groups of LUT cards keyed by string, created empty with the control.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<LutCardItem>> _lutCardGroups = new();
    /// <summary>
    /// Size of the LUT before-and-after comparison area. These are instance fields rather than
    /// constants, so the values can change at runtime.
    /// </summary>
    private double LutComparisonWidth = 560;
    private double LutComparisonHeight = 220;
}

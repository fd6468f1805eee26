using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Windows.System;
using Microsoft.UI.Dispatching;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Interop;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    private UserDataUiState _languageState = new();
    private string _lutDialogSceneId = "openworld";
    private string _lutDialogCategory = "all";
    private readonly Dictionary<string, IReadOnlyList<LutCardItem>> _lutCardGroups = new();
    private double LutComparisonWidth = 560;
    private double LutComparisonHeight = 220;
    private readonly HashSet<Expander> _bringIntoViewExpanders = new();

    public SidebarPanel()
    {
        try { InitializeComponent(); }
        catch (Exception ex) { Program.AppendStartupFailure("SidebarPanel", ex); throw; }
        DataContextChanged += OnDataContextChanged;
        Loaded += (_, _) =>
        {
            ObserveSystemMonitor();
            SafeUpdateBindings();
            AttachExpanderBringIntoView(this);
            JDTypography.RelaxParagraphs(this);
        };
        Unloaded += (_, _) =>
        {
            ObserveSystemMonitor();
            _sidebarRefreshTimer?.Stop();
            _sidebarFullRefreshPending = false;
        };
        L10n.LanguageChanged += () =>
        {
            if (DispatcherQueue.HasThreadAccess)
                RefreshLanguage();
            else
                DispatcherQueue.TryEnqueue(RefreshLanguage);
        };
    }

    private void SafeUpdateBindings()
    {
        if (_isUpdatingBindings) return;
        _isUpdatingBindings = true;
        try
        {
            _languageState = ViewModel?.UserDataState ?? new UserDataUiState();
            Bindings.Update();
        }
        finally
        {
            _isUpdatingBindings = false;
        }
    }

    private void OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        if (ReferenceEquals(_prevVm, ViewModel)) return;
        _userDataDialog?.Hide();
        if (_prevVm != null && _vmHandler != null) _prevVm.PropertyChanged -= _vmHandler;
        _sidebarRefreshTimer?.Stop();
        _sidebarFullRefreshPending = false;
        _prevVm = ViewModel;
        ObserveSystemMonitor();
        if (ViewModel != null)
        {
            var observedVm = ViewModel;
            _vmHandler = (_, e) => QueueSidebarRefresh(e.PropertyName);
            ViewModel.PropertyChanged += _vmHandler;
        }
        SafeUpdateBindings();
    }

    #region Data Bindings
    public SolidColorBrush SignalDotColor =>
        CaptureSignalHealthPresentation.Brush(ViewModel?.SignalHealthState ?? CaptureSignalHealthState.Waiting);

    public string CaptureSettingsHeader => L10n.L(IsSingleViewMode ? "settings/capture_section" : "windows/director/capture_input");
    public string RecordingModeHeader => L10n.L(IsSingleViewMode ? "settings/recording_mode" : "windows/director/output");
    public string AdjustmentHeader => L10n.L("adjustment/title");
    public string AudioSectionHeader => L10n.L("settings/audio");
    public string HighlightSectionHeader => L10n.L("sidebar/highlight_section");
    public string DeviceSystemHeader => L10n.L("sidebar/device_system");

    // Labels
    public string DeviceLabel => L10n.L("settings/device");
    public string ResolutionLabel => L10n.L("settings/resolution");
    public string FramerateLabel => L10n.L("settings/frame_rate");
    public string LatencyLabel => L10n.L("sidebar/latency");
    public string AudioDeviceLabel => L10n.L("sidebar/audio_section");
    public string ModeSidebarLabel => L10n.L("sidebar/mode");
    public string HealthLabel => L10n.L("windows/system/status");
    public string AudioStatusText
    {
        get
        {
            var vm = ViewModel;
            if (vm?.IsAudioEnabled != true) return L10n.L("audio/off");
            if (vm.IsPhoneSourceActive)
            {
                return vm.PhoneSourceStatus.AudioState switch
                {
                    AndroidPhoneAudioState.Receiving => L10n.L("android_source/audio_receiving"),
                    AndroidPhoneAudioState.Waiting => L10n.L("android_source/audio_waiting"),
                    AndroidPhoneAudioState.Unavailable => L10n.L("android_source/audio_unavailable"),
                    _ => "—"
                };
            }
            var name = vm.SelectedAudioDevice?.Name;
            if (string.IsNullOrEmpty(name)) return "—";
            if (name.Contains("(") && name.Contains(")"))
            {
                var s = name.IndexOf('(') + 1;
                var e = name.IndexOf(')');
                if (e > s) name = name[s..e].TrimStart("0123456789- ".ToCharArray());
            }
            var muteSuffix = vm.IsAudioMuted ? " (" + L10n.L("toolbar/mute") + ")" : "";
            return name + muteSuffix;
        }
    }
    public string ResolutionHeader => L10n.L("settings/resolution");
    public string FramerateHeader => L10n.L("settings/frame_rate");
    public string ScaleHeader => L10n.L("sidebar/scale");
    public string ScaleFit => L10n.L("sidebar/scale_fit");
    public string ScaleFill => L10n.L("sidebar/scale_fill");
    public string ScaleStretch => L10n.L("sidebar/scale_stretch");
    public string MirrorLabel => L10n.L("sidebar/mirror");
    public bool IsMirrorEnabled
    {
        get => ViewModel?.IsMirrored ?? false;
        set { if (ViewModel != null) { ViewModel.SetMirror(value); Bindings.Update(); } }
    }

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

    private static void EnsureHwEncodersProbed()
    {
        if (s_probedHwEncoders >= 0) return;
        try
        {
            var vendorBuf = new System.Text.StringBuilder(128);
            if (CaptureCore.cc_probe_video_encoders(out var hevc, out var av1, vendorBuf, vendorBuf.Capacity) == 0)
            {
                s_probedHwEncoders = (hevc != 0 ? 1 : 0) | (av1 != 0 ? 2 : 0);
                s_probedGpuVendor = vendorBuf.ToString().Trim();
                return;
            }
        }
        catch { }
        s_probedHwEncoders = 0;
    }

    public int CodecIndex => ViewModel is { } vm ? (int)vm.Settings.Codec : 0;
    public int ContainerIndex => ViewModel is { } vm ? (int)vm.Settings.Container : 0;
    public int RateControlIndex => ViewModel is { } vm ? (int)vm.Settings.RateControl : 0;
    public int BitrateIndex => ViewModel is { } vm ? (int)vm.Settings.Bitrate : 1;
    public int MaxFpsIndex => ViewModel?.Settings.MaxFps switch
    {
        >= 59 and <= 61 => 1,
        >= 29 and <= 31 => 2,
        _ => 0
    };
    public int AudioBitrateIndex => (ViewModel?.Settings.AudioBitrateKbps ?? 192) switch
    {
        128 => 0,
        256 => 2,
        320 => 3,
        _ => 1
    };

    public string HwEncoderStatusDisplay
    {
        get
        {
            EnsureHwEncodersProbed();
            var codecs = new List<string>(3) { "H.264" };
            if ((s_probedHwEncoders & 1) != 0) codecs.Add("HEVC");
            if ((s_probedHwEncoders & 2) != 0) codecs.Add("AV1");
            var vendor = string.IsNullOrEmpty(s_probedGpuVendor) ? string.Empty : " · " + s_probedGpuVendor;
            return L10n.L("recording/hw_encoder") + ": " + string.Join(" / ", codecs) + vendor;
        }
    }
    public string ContainerHeader => L10n.L("recording/container");
    public string FpsLimitHeader => L10n.L("recording/fps_limit");
    public string FpsLimitFollowLabel => L10n.L("win/recording/fps_follow_source");
    public string RateControlHeader => L10n.L("recording/rate_control");
    public string AudioBitrateHeader => L10n.L("recording/audio_bitrate");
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

    internal (Slider Slider, FrameworkElement Row, double ResetValue)[] ClassicBcsRows =>
        [(BrightnessSlider, ClassicBrightnessRow, 0), (ContrastSlider, ClassicContrastRow, 1), (SaturationSlider, ClassicSaturationRow, 1)];
    internal FrameworkElement ClassicBcsLockHost => ClassicBcsLockHostElement;

    public string BasicCorrectionTitle => L10n.L("win/adjust/filter_title");
    public string BasicCorrectionSubtitle => L10n.L("win/adjust/filter_subtitle");
    public string BrightnessLabel => L10n.L("adjustment/brightness");
    public string ContrastLabel => L10n.L("adjustment/contrast");
    public string SaturationLabel => L10n.L("adjustment/saturation");
    public string ResetLabel => L10n.L("adjustment/reset");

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
    public List<string> PresetList => ViewModel?.HighlightDetection.SavedPresets.Select(p => p.Name).ToList() ?? new();
    public Visibility HasNoPresets => (ViewModel?.HighlightDetection.SavedPresets.Count ?? 0) == 0 ? Visibility.Visible : Visibility.Collapsed;

    public string SessionTimeLabel => L10n.L("sidebar/session_label");
    public string CumulativeTimeLabel => L10n.L("sidebar/cumulative_label");
    public string ResetCumulativeTooltip => L10n.L("sidebar/reset_cumulative_tooltip");

    public string SystemSidebarLabel => L10n.L("sidebar/system_label");
    public string ChipSidebarLabel => L10n.L("sidebar/chip_label");
    public string CpuSidebarLabel => L10n.L("sidebar/cpu_label");
    public string MemorySidebarLabel => L10n.L("sidebar/memory_label");
    public string TemperatureSidebarLabel => L10n.L("sidebar/temperature_label");
    public string ManufacturerLabel => L10n.L("sidebar/manufacturer_label");
    public string CopyDiagnosticsLabel => L10n.L("sidebar/copy_diagnostics");
    public string OpenLogDirLabel => L10n.L("sidebar/open_log_dir");
    public string DiagnosticsLabel => L10n.L("sidebar/diagnostics");
    public string LogPanelTitle => L10n.L("sidebar/log_panel_title");
    public string CopyLogLabel => L10n.L("sidebar/copy_log");
    public string TroubleshootLabel => L10n.L("sidebar/troubleshoot_link");
    public string AndroidPhoneSourceLabel => L10n.L("android_source/title");
    public string HubFirmwareLabel => L10n.L("hub_firmware/title");
    public string ShortcutsLabel => L10n.L("sidebar/shortcuts");
    public string AboutLabel => L10n.L("sidebar/about_link");
    public string UpdateCenterLabel => L10n.L("settings/update_center");
    public string TourLabel => L10n.L("firstrun/menu");
    public string HelpCenterLabel => L10n.L("help/center");
    public Visibility UpdateBadgeVisibility => (ViewModel?.HasUpdateBadge ?? false) ? Visibility.Visible : Visibility.Collapsed;
    public string UpdateBadgeText => (ViewModel?.HasUpdateBadge ?? false) ? L10n.L("update/available", ViewModel.UpdateBadgeVersion) : "";
    public string AboutAutomationName => (ViewModel?.HasUpdateBadge ?? false) ? AboutLabel + ": " + UpdateBadgeText : AboutLabel;
    public string AboutUpdateTooltip => (ViewModel?.HasUpdateBadge ?? false) ? UpdateBadgeText : AboutLabel;
    public string ReviewOnboardingLabel => L10n.L("settings/review_onboarding");
    public string AutomaticUpdateCheckLabel => L10n.L("settings/auto_check_updates");
    public string FeedbackLabel => L10n.L("diagnose/entry/label");
    public string ClearCompatibilityMemoryLabel => L10n.L("sidebar/clear_compatibility_memory");
    public string PrivacyLabel => L10n.L("sidebar/privacy_link");
    public string TermsLabel => L10n.L("sidebar/terms_link");
    public string AppearanceLabel => L10n.L("settings/appearance");
    public string AppearanceSystemLabel => L10n.L("appearance/system");
    public string AppearanceLightLabel => L10n.L("appearance/light");
    public string AppearanceDarkLabel => L10n.L("appearance/dark");
    public int SelectedAppearanceIndex => (ViewModel?.EffectiveUserDataAppearance ?? AppSettings.Instance.Get("PreferredAppearance", "system")) switch
    {
        "light" => 1,
        "dark" => 2,
        _ => 0
    };

    public Visibility AdjustmentUnlockedIconVisibility =>
        ViewModel?.IsImageAdjustmentUnlocked == true ? Visibility.Visible : Visibility.Collapsed;

    public Visibility AdjustmentLockedIconVisibility =>
        ViewModel?.IsImageAdjustmentUnlocked == true ? Visibility.Collapsed : Visibility.Visible;

    public string ProAdjustmentLockedHint => L10n.L("pro/adjustment_locked");
    #endregion
}

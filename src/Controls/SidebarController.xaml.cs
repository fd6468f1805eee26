using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices.WindowsRuntime;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Each label is looked up on every read, so a language change appears once the binding is
    /// refreshed.
    /// </summary>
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
    public Visibility UpdateBadgeVisibility
        => ViewModel?.HasUpdateBadge == true ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Empty when there is no badge. AboutAutomationName and AboutUpdateTooltip depend on this
    /// text.
    /// </summary>
    public string UpdateBadgeText
        => ViewModel?.HasUpdateBadge == true
            ? L10n.L("update/available", ViewModel.UpdateBadgeVersion)
            : "";

    /// <summary>
    /// Screen readers hear the update notice after the About label only while a badge exists.
    /// </summary>
    public string AboutAutomationName
        => ViewModel?.HasUpdateBadge == true
            ? AboutLabel + ": " + UpdateBadgeText
            : AboutLabel;

    public string AboutUpdateTooltip
        => ViewModel?.HasUpdateBadge == true
            ? UpdateBadgeText
            : AboutLabel;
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

    /// <summary>
    /// Maps the appearance choice to a selector index: 0 = system, 1 = light, 2 = dark. The view
    /// model's value wins over the stored "PreferredAppearance" setting, which defaults to
    /// "system". Any unrecognised string also lands on 0, so the selector always has a valid item.
    /// </summary>
    public int SelectedAppearanceIndex
    {
        get
        {
            string appearance = ViewModel?.EffectiveUserDataAppearance
                ?? AppSettings.Instance.Get("PreferredAppearance", "system");
            return appearance switch
            {
                "light" => 1,
                "dark" => 2,
                _ => 0
            };
        }
    }

    public Visibility AdjustmentUnlockedIconVisibility =>
        ViewModel?.IsImageAdjustmentUnlocked == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// A missing view model counts as locked, so the locked icon and the Pro badge show by default.
    /// </summary>
    public Visibility AdjustmentLockedIconVisibility =>
        ViewModel?.IsImageAdjustmentUnlocked == true ? Visibility.Collapsed : Visibility.Visible;

    public string ProAdjustmentLockedHint => L10n.L("pro/adjustment_locked");

    public Visibility AdjustmentProBadgeVisibility =>
        ViewModel?.IsImageAdjustmentUnlocked == true ? Visibility.Collapsed : Visibility.Visible;

    public Visibility ReplayProBadgeVisibility =>
        ViewModel?.IsReplayUnlocked == true ? Visibility.Collapsed : Visibility.Visible;

    public Visibility HighlightProBadgeVisibility =>
        ViewModel?.IsHighlightUnlocked == true ? Visibility.Collapsed : Visibility.Visible;

    public Visibility FilterTierBadgeVisibility =>
        string.IsNullOrEmpty(ViewModel?.FilterAccessBadge) ? Visibility.Collapsed : Visibility.Visible;

    public Visibility AdjustmentTierBadgeVisibility =>
        string.IsNullOrEmpty(ViewModel?.AdjustmentAccessBadge) ? Visibility.Collapsed : Visibility.Visible;

    public Visibility ReplayTierBadgeVisibility =>
        string.IsNullOrEmpty(ViewModel?.ReplayAccessBadge) ? Visibility.Collapsed : Visibility.Visible;

    public Visibility HighlightTierBadgeVisibility =>
        string.IsNullOrEmpty(ViewModel?.HighlightAccessBadge) ? Visibility.Collapsed : Visibility.Visible;

    public Visibility HighlightSubSettingsVisibility =>
        ViewModel?.IsHighlightDetectionEnabled == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Locked sliders are dimmed to 40% opacity, and a missing view model also dims them.
    /// </summary>
    public double BcsSliderOpacity =>
        ViewModel?.IsImageAdjustmentUnlocked == true ? 1.0 : 0.4;

    public string ResolutionText => ViewModel?.SelectedFormat?.DisplayResolution ?? "—";
    public string CurrentSourceDeviceText => ViewModel?.CurrentSourceDeviceName ?? "—";
    public string StreamResolutionDiagnosticText =>
        ViewModel?.StreamResolutionDiagnosticText ?? "REQ —  →  NEG —  →  ACT —";

    public Visibility FourKVerificationVisibility =>
        ViewModel?.IsFourKVerified == true ? Visibility.Visible : Visibility.Collapsed;
    public string FourKVerificationText =>
        ViewModel?.IsFourKVerified == true
            ? L10n.L("res4k/status/upgraded") + " · " + ViewModel.FourKVerificationSummary
            : string.Empty;
    /// <summary>
    /// Each part shows a dash when its value is null or whitespace. For example, "PIX — | 4K
    /// fallback —".
    /// </summary>
    public string StreamFormatDiagnosticText =>
        "PIX " + (string.IsNullOrWhiteSpace(ViewModel?.PixelFormat) ? "—" : ViewModel.PixelFormat) +
        "  |  4K fallback " + (string.IsNullOrWhiteSpace(ViewModel?.FourKFallbackReason) ? "—" : ViewModel.FourKFallbackReason);
    public string ActualResolutionText => ViewModel?.ActualResolutionText ?? "—";

    /// <summary>
    /// A new brush is created on each read, so bindings get a fresh instance each time the property
    /// is re-queried.
    /// </summary>
    public SolidColorBrush ActualResolutionColor =>
        ViewModel?.IsResolutionMismatch == true
            ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 149, 0))
            : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 52, 199, 89));

    public string MaxCapabilityLabel
    {
        get
        {
            var max = ViewModel?.MaxCapabilityText;
            return string.IsNullOrEmpty(max) ? "" : $"/ {L10n.L("sidebar/max_capability")} {max}";
        }
    }

    /// <summary>
    /// Shown only when there is a capability text and a positive actual frame width. A null view
    /// model or null width makes the lifted comparison false, so the label stays collapsed until
    /// frames have arrived.
    /// </summary>
    public Visibility MaxCapabilityVisibility =>
        string.IsNullOrEmpty(ViewModel?.MaxCapabilityText) || !(ViewModel?.ActualFrameWidth > 0)
            ? Visibility.Collapsed : Visibility.Visible;

    public Visibility ResolutionMismatchVisibility =>
        ViewModel?.IsResolutionMismatch == true ? Visibility.Visible : Visibility.Collapsed;

    public string ResolutionMismatchText => L10n.L("sidebar/resolution_mismatch_hint");

    /// <summary>
    /// When MeasuredFps is null or not positive, the lifted comparison is false and a dash is
    /// shown. F1 keeps one decimal, so 29.97 reads "30.0 FPS".
    /// </summary>
    public string FpsText => ViewModel?.MeasuredFps > 0 ? $"{ViewModel.MeasuredFps:F1} FPS" : "—";

    public SolidColorBrush FpsColor
    {
        get
        {
            var fps = ViewModel?.MeasuredFps ?? 0;
            // Thresholds are checked from highest to lowest: 25 or more is green, 15 to under 25
            // is yellow, above 0 is red, and 0 or no view model is grey. For example, 24.9 shows
            // yellow.
            return fps >= 25 ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 52, 199, 89))
                 : fps >= 15 ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 204, 0))
                 : fps > 0 ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 59, 48))
                 : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));
        }
    }

    public string LatencyText => ViewModel?.LatencyMs > 0 ? $"{ViewModel.LatencyMs:F0} ms" : string.Empty;
    public Visibility LatencyVisibility =>
        ViewModel?.LatencyMs > 0 ? Visibility.Visible : Visibility.Collapsed;

    public string FourKControlsHint => L10n.L("capture/education_evidence");

    public Visibility FourKControlsVisibility =>
        ViewModel?.IsFourKControlsVisible == true ? Visibility.Visible : Visibility.Collapsed;

    public string FourKCapabilityDisplayText => ViewModel?.FourKCapabilityText ?? string.Empty;

    public bool FourK30ButtonEnabled => ViewModel?.IsFourK30Available == true;

    public bool FourK60ButtonEnabled => ViewModel?.IsFourK60Available == true;

    public bool FourK1080ButtonEnabled => ViewModel?.IsFourK1080Available == true;

    /// <summary>
    /// Falls back to the general 4K hint when the view model gives no tooltip for the mode.
    /// </summary>
    public string FourK30TooltipText => ViewModel?.FourK30Tooltip ?? FourKControlsHint;

    public string FourK60TooltipText => ViewModel?.FourK60Tooltip ?? FourKControlsHint;

    /// <summary>
    /// The hint needs all three conditions: the 4K controls are visible, at least one 4K mode is
    /// available, and 4K is not yet verified. Once verification succeeds, the hint and the
    /// discovery dot below both disappear.
    /// </summary>
    public Visibility FourKCapabilityHintVisibility =>
        ViewModel?.IsFourKControlsVisible == true
        && (ViewModel.IsFourK30Available || ViewModel.IsFourK60Available)
        && ViewModel.IsFourKVerified == false
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Kept identical to the capability hint so the dot and the hint always appear together.
    /// </summary>
    public Visibility FourKDiscoveryDotVisibility => FourKCapabilityHintVisibility;

    public string FourKDiscoveryDotTooltip => ViewModel?.FourKCapabilityText ?? FourKControlsHint;

    public SolidColorBrush LatencyColor
    {
        get
        {
            var ms = ViewModel?.LatencyMs ?? 0;
            // Latency of 0 or below, or no view model, is grey. Anything under 50 ms is green, and
            // 50 ms or more is yellow. LatencyText and LatencyVisibility use the same "> 0" test,
            // so a grey value is never shown.
            return ms > 0
                ? ms < 50 ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 52, 199, 89))
                          : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 204, 0))
                : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));
        }
    }

    public string ColorSpaceText =>
        !string.IsNullOrEmpty(ViewModel?.ColorSpace) ? ViewModel.ColorSpace : "—";

    public string MirrorText =>
        ViewModel?.IsMirrored == true ? L10n.L("sidebar/mirror_builtin") : L10n.L("sidebar/mirror_original");

    public string ModeStatusText
    {
        get
        {
            if (ViewModel == null)
                return "—";
            // Studio program recording is checked before the recording mode, so it reports full
            // recording as active whatever mode is selected.
            if (ViewModel.IsStudioProgramRecording)
                return L10n.L("mode/full_recording_active");
            return ViewModel.RecordingMode switch
            {
                RecordingMode.FullRecording => ViewModel.IsRecording
                    ? L10n.L("mode/full_recording_active")
                    : L10n.L("mode/full_recording_idle"),
                RecordingMode.SilentReplay => ViewModel.IsInstantReplayRunning
                    ? L10n.L("mode/silent_replay_active")
                    : L10n.L("mode/silent_replay_idle"),
                _ => "—"
            };
        }
    }

    /// <summary>
    /// Recording is checked before replay, so while both run the colour is red, not the replay
    /// colour.
    /// </summary>
    public SolidColorBrush ModeStatusColor =>
        ViewModel?.IsRecording == true || ViewModel?.IsStudioProgramRecording == true
            ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 59, 48))
        : ViewModel?.IsInstantReplayRunning == true
            ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 199, 199))
        : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));

    public string HealthGradeText => ViewModel?.SystemMonitor.HealthDisplay ?? "—";
    public string SysHealthDisplay => ViewModel?.SystemMonitor.HealthDisplay ?? "—";
    public string SysChipName => ViewModel?.SystemMonitor.ChipName ?? "—";
    public string SysCpuDisplay => ViewModel?.SystemMonitor.CpuDisplay ?? "—";
    public string SysMemoryDisplay => ViewModel?.SystemMonitor.MemoryDisplay ?? "—";
    public string SysThermalDisplay => ViewModel?.SystemMonitor.ThermalDisplay ?? "—";
    public string SysHealthAdvice => ViewModel?.SystemMonitor.HealthAdvice ?? "";
    public Visibility SysIsWarning => ViewModel?.SystemMonitor.IsWarning == true ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// With no view model, default(HealthGrade) is used. It lands in whichever arm matches that
    /// default value; if none matches, it falls to grey.
    /// </summary>
    public SolidColorBrush HealthGradeColor => (ViewModel?.SystemMonitor.HealthGrade ?? default) switch
    {
        HealthGrade.Excellent => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 52, 199, 89)),
        HealthGrade.Good => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 122, 255)),
        HealthGrade.Fair => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 149, 0)),
        HealthGrade.Poor => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 59, 48)),
        _ => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147)),
    };

    /// <summary>
    /// Both texts format the same duration. Only the key changes between paused and running, and a
    /// missing duration shows as zeros.
    /// </summary>
    public string RecordingStatusText
        => ViewModel?.IsRecordingPaused == true
            ? L10n.L("status/recording_paused", ViewModel?.RecordingDuration ?? "00:00:00")
            : L10n.L("status/recording_duration", ViewModel?.RecordingDuration ?? "00:00:00");

    public string HighlightStatusText
    {
        get
        {
            if (ViewModel == null) return "";
            if (!ViewModel.IsHighlightDetectionEnabled)
                return L10n.L("highlight/status_off");
            // While recording or replay runs, the count is included only once at least one
            // highlight exists. With a count of 0, the simpler detecting text is used.
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
            {
                return ViewModel.HighlightCount > 0
                    ? L10n.L("highlight/status_detecting_saved_only", ViewModel.HighlightCount)
                    : L10n.L("highlight/status_detecting_simple");
            }
            // When enabled but idle, the standby text depends on the mode. Any mode other than
            // full recording gets the replay wording.
            return ViewModel.RecordingMode == RecordingMode.FullRecording
                ? L10n.L("highlight/status_standby_recording")
                : L10n.L("highlight/status_standby_replay");
        }
    }

    public SolidColorBrush HighlightStatusColor
    {
        get
        {
            // Same three states as the highlight text: off, actively detecting, and armed.
            if (ViewModel == null || !ViewModel.IsHighlightDetectionEnabled) return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning) return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 200, 140, 0));
            return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 180, 140, 60));
        }
    }

    public Visibility HasHighlightStatus => ViewModel?.IsHighlightDetectionEnabled == true ? Visibility.Visible : Visibility.Collapsed;

    public string HighlightButtonIcon
    {
        get
        {
            if (ViewModel == null || !ViewModel.IsHighlightDetectionEnabled)
                return "\uE734"; // Star outline — off
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                return "\uE735"; // Filled star — actively detecting
            return "\uE7C6";     // Armed, waiting for action
        }
    }

    public SolidColorBrush HighlightButtonBackground
    {
        get
        {
            if (ViewModel == null || !ViewModel.IsHighlightDetectionEnabled)
                return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147)); // Gray
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 204, 0));   // Amber/Gold
            return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 214, 102));     // Softer gold
        }
    }

    /// <summary>
    /// Uses the same state rules as the highlight button icon, so the header and the button always
    /// agree.
    /// </summary>
    public string HighlightHeaderIcon
    {
        get
        {
            if (ViewModel?.IsHighlightDetectionEnabled != true)
                return "\uE734";
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                return "\uE735";
            return "\uE7C6";
        }
    }

    /// <summary>
    /// Uses the same colours as the highlight button background for each state.
    /// </summary>
    public SolidColorBrush HighlightHeaderColor
    {
        get
        {
            if (ViewModel?.IsHighlightDetectionEnabled != true)
                return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 204, 0));
            return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 214, 102));
        }
    }

    public string ReplayStatusBadge
    {
        get
        {
            // The badge is empty unless silent replay mode is selected and replay is actually
            // running.
            if (ViewModel == null) return "";
            if (ViewModel.RecordingMode != RecordingMode.SilentReplay) return "";
            if (!ViewModel.IsInstantReplayRunning) return "";
            // An unlisted duration value is shown as 30 seconds and does not throw.
            int seconds = ViewModel.InstantReplay.Duration switch
            {
                ReplayDuration.Seconds15 => 15,
                ReplayDuration.Seconds30 => 30,
                ReplayDuration.Seconds60 => 60,
                _ => 30,
            };
            return L10n.L("status/replay_ready", seconds);
        }
    }
    /// <summary>
    /// Reads ReplayStatusBadge again, so visibility always follows the badge text rules above.
    /// </summary>
    public Visibility HasReplayStatus => string.IsNullOrEmpty(ReplayStatusBadge) ? Visibility.Collapsed : Visibility.Visible;

    public string RecordIcon => ViewModel?.IsRecording == true ? "\uE71A" : "\uE7C8";
    public string PauseIcon => ViewModel?.IsRecordingPaused == true ? "\uE768" : "\uE769";
    public SolidColorBrush RecordButtonBackground => ViewModel?.IsRecording == true
        ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 200, 30, 30))
        : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 59, 48));

    public bool IsRecordEnabled => ViewModel?.IsCapturing == true;
    public bool IsScreenshotEnabled => ViewModel?.IsCapturing == true;
    /// <summary>
    /// Scales the level by 100 for the meter, so 0.42 becomes 42. A missing view model gives 0.
    /// </summary>
    public double AudioLevelPercent => (ViewModel?.AudioLevel ?? 0f) * 100f;

    public string FilterValuesText
    {
        get
        {
            var f = ViewModel?.ActiveFilter;
            if (f == null) return "";
            // Brightness carries an explicit sign: 0.1 reads "+0.10", -0.25 reads "-0.25", and 0
            // uses the positive section, giving "+0.00". Contrast and saturation show two decimals
            // without a sign.
            return $"{L10n.L("adjustment/brightness")}: {f.Brightness:+0.00;-0.00}  {L10n.L("adjustment/contrast")}: {f.Contrast:F2}  {L10n.L("adjustment/saturation")}: {f.Saturation:F2}";
        }
    }

    /// <summary>
    /// The view model's clock formatting is preferred. Without it, the invariant culture keeps the
    /// fallback pattern stable, for example "03/07 14:05".
    /// </summary>
    public string SystemTimeText =>
        ViewModel?.UserDataClock(System.DateTimeOffset.Now, dateFirst: true)
            ?? DateTime.Now.ToString("MM/dd HH:mm", CultureInfo.InvariantCulture);
}

/*
 * Read-only display properties for the sidebar's status readouts, 4K controls, system health,
 * recording state and LUT section, each computed on every read from ViewModel and its
 * SystemMonitor, GameTimer and CaptureService members. When ViewModel or a value is null, most
 * fall back to "—", an empty string or Collapsed, so bindings still resolve before a view model is
 * attached. Localized text comes from L10n.L keys, optionally with a format argument. The
 * properties keep no state, so a binding only sees a new value after PropertyChanged is raised
 * with that property's name. One click handler opens the studio preset dialog for the current view
 * model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Pro badges show unless the feature is unlocked; a null ViewModel counts as locked, so these
    /// badges are visible before a view model exists.
    /// </summary>
    public Visibility AdjustmentProBadgeVisibility => ViewModel?.IsImageAdjustmentUnlocked == true ? Visibility.Collapsed : Visibility.Visible;
    public Visibility ReplayProBadgeVisibility => ViewModel?.IsReplayUnlocked == true ? Visibility.Collapsed : Visibility.Visible;
    public Visibility HighlightProBadgeVisibility => ViewModel?.IsHighlightUnlocked == true ? Visibility.Collapsed : Visibility.Visible;
    /// <summary>
    /// Tier badges collapse when the badge string is null or empty, which also covers a null
    /// ViewModel.
    /// </summary>
    public Visibility FilterTierBadgeVisibility => string.IsNullOrEmpty(ViewModel?.FilterAccessBadge) ? Visibility.Collapsed : Visibility.Visible;
    public Visibility AdjustmentTierBadgeVisibility => string.IsNullOrEmpty(ViewModel?.AdjustmentAccessBadge) ? Visibility.Collapsed : Visibility.Visible;
    public Visibility ReplayTierBadgeVisibility => string.IsNullOrEmpty(ViewModel?.ReplayAccessBadge) ? Visibility.Collapsed : Visibility.Visible;
    public Visibility HighlightTierBadgeVisibility => string.IsNullOrEmpty(ViewModel?.HighlightAccessBadge) ? Visibility.Collapsed : Visibility.Visible;
    /// <summary>
    /// Unlike the pro badges, this defaults to hidden when ViewModel is null.
    /// </summary>
    public Visibility HighlightSubSettingsVisibility => ViewModel?.IsHighlightDetectionEnabled == true ? Visibility.Visible : Visibility.Collapsed;

    public string ResolutionText => ViewModel?.SelectedFormat?.DisplayResolution ?? "—";
    public string CurrentSourceDeviceText => ViewModel?.CurrentSourceDeviceName ?? "—";
    public string StreamResolutionDiagnosticText => ViewModel?.StreamResolutionDiagnosticText ?? "REQ —  →  NEG —  →  ACT —";
    public Visibility FourKVerificationVisibility => ViewModel?.IsFourKVerified == true ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Joins the localized label and the verification summary with a middle dot; it is empty
    /// whenever FourKVerificationVisibility is Collapsed, because both test IsFourKVerified.
    /// </summary>
    public string FourKVerificationText => ViewModel?.IsFourKVerified == true ? $"{SelvoNor.Helpers.L10n.L("res4k/status/upgraded")} · {ViewModel.FourKVerificationSummary}" : string.Empty;
    public string StreamFormatDiagnosticText
    {
        get
        {
            // Whitespace-only values also become "—". The null-forgiving access is reached only
            // when the whitespace test failed, which needs a non-null ViewModel. With nothing set
            // the result is "PIX —  |  4K fallback —".
            var pixelFormat = string.IsNullOrWhiteSpace(ViewModel?.PixelFormat) ? "—" : ViewModel!.PixelFormat;
            var fallbackReason = string.IsNullOrWhiteSpace(ViewModel?.FourKFallbackReason) ? "—" : ViewModel!.FourKFallbackReason;
            return $"PIX {pixelFormat}  |  4K fallback {fallbackReason}";
        }
    }

    // Actual capture resolution (display stream) — green = match, amber = mismatch
    public string ActualResolutionText => ViewModel?.ActualResolutionText ?? "—";
    /// <summary>
    /// Collapsed when the capability text is null or empty, or the frame width is zero or negative;
    /// a null ViewModel is already caught by the string test.
    /// </summary>
    public Visibility MaxCapabilityVisibility => (string.IsNullOrEmpty(ViewModel?.MaxCapabilityText) || ViewModel?.ActualFrameWidth <= 0)
        ? Visibility.Collapsed : Visibility.Visible;
    public Visibility ResolutionMismatchVisibility => ViewModel?.IsResolutionMismatch == true
        ? Visibility.Visible : Visibility.Collapsed;
    public string ResolutionMismatchText => SelvoNor.Helpers.L10n.L("sidebar/resolution_mismatch_hint");

    /// <summary>
    /// The lifted comparison is false for a null ViewModel, so that case, zero and negatives all
    /// show "—"; 59.94 shows as "59.9 FPS".
    /// </summary>
    public string FpsText => ViewModel?.MeasuredFps > 0 ? $"{ViewModel.MeasuredFps:F1} FPS" : "—";

    /// <summary>
    /// F0 rounds to whole milliseconds, so 16.6 shows as "17 ms". Text and visibility share the
    /// same test, so the label is empty exactly when it is hidden.
    /// </summary>
    public string LatencyText => ViewModel?.LatencyMs > 0 ? $"{ViewModel.LatencyMs:F0} ms" : string.Empty;
    public Visibility LatencyVisibility => ViewModel?.LatencyMs > 0 ? Visibility.Visible : Visibility.Collapsed;
    public string FourKControlsHint => SelvoNor.Helpers.L10n.L("capture/education_evidence");
    public Visibility FourKControlsVisibility => ViewModel?.IsFourKControlsVisible == true ? Visibility.Visible : Visibility.Collapsed;
    public string FourKCapabilityDisplayText => ViewModel?.FourKCapabilityText ?? string.Empty;

    public bool FourK30ButtonEnabled => ViewModel?.IsFourK30Available == true;
    public bool FourK60ButtonEnabled => ViewModel?.IsFourK60Available == true;
    public bool FourK1080ButtonEnabled => ViewModel?.IsFourK1080Available == true;

    /// <summary>
    /// When the view model gives no tooltip, the localized evidence hint is used instead.
    /// </summary>
    public string FourK30TooltipText => ViewModel?.FourK30Tooltip ?? FourKControlsHint;
    public string FourK60TooltipText => ViewModel?.FourK60Tooltip ?? FourKControlsHint;

    /// <summary>
    /// The hint needs visible 4K controls, at least one of the 30 or 60 modes available and no
    /// verification yet; the 1080 mode does not count. Members after the first test are only read
    /// when ViewModel is non-null.
    /// </summary>
    public Visibility FourKCapabilityHintVisibility => ViewModel?.IsFourKControlsVisible == true &&
        (ViewModel.IsFourK30Available || ViewModel.IsFourK60Available) &&
        ViewModel.IsFourKVerified == false
            ? Visibility.Visible
            : Visibility.Collapsed;

    public Visibility FourKDiscoveryDotVisibility => FourKCapabilityHintVisibility;
    public string FourKDiscoveryDotTooltip => ViewModel?.FourKCapabilityText ?? FourKControlsHint;
    /// <summary>
    /// An empty color space is treated like a missing one.
    /// </summary>
    public string ColorSpaceText => !string.IsNullOrEmpty(ViewModel?.ColorSpace) ? ViewModel.ColorSpace : "—";
    public string MirrorText => ViewModel?.IsMirrored == true ? SelvoNor.Helpers.L10n.L("sidebar/mirror_builtin") : SelvoNor.Helpers.L10n.L("sidebar/mirror_original");

    public string ModeStatusText
    {
        get
        {
            if (ViewModel == null) return "—";
            // Studio program recording wins over the mode switch, so it reads as active full
            // recording whatever RecordingMode says.
            if (ViewModel.IsStudioProgramRecording)
                return SelvoNor.Helpers.L10n.L("mode/full_recording_active");
            // Full recording depends only on IsRecording and silent replay only on
            // IsInstantReplayRunning; any other RecordingMode value shows "—".
            return (ViewModel.RecordingMode, ViewModel.IsRecording, ViewModel.IsInstantReplayRunning) switch
            {
                (RecordingMode.FullRecording, true, _) => SelvoNor.Helpers.L10n.L("mode/full_recording_active"),
                (RecordingMode.FullRecording, false, _) => SelvoNor.Helpers.L10n.L("mode/full_recording_idle"),
                (RecordingMode.SilentReplay, _, true) => SelvoNor.Helpers.L10n.L("mode/silent_replay_active"),
                (RecordingMode.SilentReplay, _, false) => SelvoNor.Helpers.L10n.L("mode/silent_replay_idle"),
                _ => "—"
            };
        }
    }

    // System health
    public string HealthGradeText => ViewModel?.SystemMonitor.HealthDisplay ?? "—";
    /// <summary>
    /// Reads the same source as HealthGradeText.
    /// </summary>
    public string SysHealthDisplay => ViewModel?.SystemMonitor.HealthDisplay ?? "—";
    public string SysChipName => ViewModel?.SystemMonitor.ChipName ?? "—";
    public string SysCpuDisplay => ViewModel?.SystemMonitor.CpuDisplay ?? "—";
    public string SysMemoryDisplay => ViewModel?.SystemMonitor.MemoryDisplay ?? "—";
    public string SysThermalDisplay => ViewModel?.SystemMonitor.ThermalDisplay ?? "—";
    /// <summary>
    /// Falls back to an empty string rather than "—" so no advice line appears.
    /// </summary>
    public string SysHealthAdvice => ViewModel?.SystemMonitor.HealthAdvice ?? "";
    public Visibility SysIsWarning => ViewModel?.SystemMonitor.IsWarning == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Both branches pass the duration as the format argument, defaulting to "00:00:00" when it is
    /// null.
    /// </summary>
    public string RecordingStatusText => ViewModel?.IsRecordingPaused == true
        ? SelvoNor.Helpers.L10n.L("status/recording_paused", ViewModel?.RecordingDuration ?? "00:00:00")
        : SelvoNor.Helpers.L10n.L("status/recording_duration", ViewModel?.RecordingDuration ?? "00:00:00");

    public Visibility HasHighlightStatus => ViewModel?.IsHighlightDetectionEnabled == true
        ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Follows ReplayStatusBadge: collapsed when that text is null or empty.
    /// </summary>
    public Visibility HasReplayStatus => string.IsNullOrEmpty(ReplayStatusBadge) ? Visibility.Collapsed : Visibility.Visible;

    public string RecordIcon => ViewModel?.IsRecording == true ? "\uE71A" : "\uE7C8";
    public string PauseIcon => ViewModel?.IsRecordingPaused == true ? "\uE768" : "\uE769";
    // Disabled state means the whole recording surface is unavailable.
    public bool IsRecordEnabled => ViewModel?.IsCapturing == true;
    /// <summary>
    /// Uses the same capture condition as recording.
    /// </summary>
    public bool IsScreenshotEnabled => ViewModel?.IsCapturing == true;
    public string FilterValuesText
    {
        get
        {
            var f = ViewModel?.ActiveFilter;
            // Without an active filter the values line is empty.
            if (f == null) return "";
            // Brightness always carries a sign: 0.25 gives "+0.25", -0.1 gives "-0.10" and zero
            // takes the first section, "+0.00". Contrast and saturation use two decimals.
            return $"{SelvoNor.Helpers.L10n.L("adjustment/brightness")}: {f.Brightness:+0.00;-0.00}  {SelvoNor.Helpers.L10n.L("adjustment/contrast")}: {f.Contrast:F2}  {SelvoNor.Helpers.L10n.L("adjustment/saturation")}: {f.Saturation:F2}";
        }
    }
    /// <summary>
    /// Without a ViewModel this falls back to local time in the invariant "MM/dd HH:mm" pattern:
    /// month and day, then a 24-hour clock.
    /// </summary>
    public string SystemTimeText => ViewModel?.UserDataClock(DateTimeOffset.Now, includeDate: true) ?? DateTime.Now.ToString("MM/dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    public string CumulativeTimeText
    {
        get
        {
            // Total time is the stored cumulative play time plus the running session; either is
            // zero when ViewModel is null.
            var cumulative = ViewModel?.GameTimer.CumulativePlayTime ?? TimeSpan.Zero;
            var current = ViewModel?.GameTimer.SessionDuration ?? TimeSpan.Zero;
            var total = cumulative + current;
            // Hours are counted from TotalHours, so days fold into the hour count. For example,
            // 1.01:03:07 shows as "25:03:07". Below one hour it shows as
            // "mm:ss", for example "07:45".
            return total.TotalHours >= 1
                ? $"{(long)total.TotalHours}:{total.Minutes:D2}:{total.Seconds:D2}"
                : total.ToString(@"mm\:ss");
        }
    }

    /// <summary>
    /// Each label looks its key up on every read, so a re-read picks up the current language.
    /// </summary>
    public string LutSectionLabel => SelvoNor.Helpers.L10n.L("lut/title");
    public string LutStudioTitle => SelvoNor.Helpers.L10n.L("lut/studio_title");
    public string LutStudioSubtitle => SelvoNor.Helpers.L10n.L("lut/studio_subtitle");
    public string LutInfoTitle => SelvoNor.Helpers.L10n.L("lut/info_title");
    public string LutInfoBody => SelvoNor.Helpers.L10n.L("lut/info_body");
    public string LutInfoTip => SelvoNor.Helpers.L10n.L("lut/info_tip");
    public string LutInfoLimit => SelvoNor.Helpers.L10n.L("lut/info_limit");
    /// <summary>
    /// The general output-scope text is chosen when the native core is active or processed software
    /// output is supported; otherwise, including with a null ViewModel, the Windows variant is
    /// used.
    /// </summary>
    public string LutOutputScope => SelvoNor.Helpers.L10n.L((ViewModel?.CaptureService.IsNativeCoreActive == true || ViewModel?.CaptureService.SupportsProcessedSoftwareOutput == true)
        ? "lut/output_scope"
        : "lut/output_scope_windows");
    public string LutWorkflowTip => SelvoNor.Helpers.L10n.L("lut/workflow_tip");

    public string StudioPresetLibraryLabel => SelvoNor.Helpers.L10n.L("preset/library");

    private async void OnOpenStudioPresetsClick(object sender, RoutedEventArgs e)
    {
        // ViewModel is read once, so the null check and the dialog call use the same instance.
        var vm = ViewModel;
        if (vm == null) return;
        await StudioPresetDialog.ShowAsync(XamlRoot, vm);
    }

    /// <summary>
    /// Category labels for the LUT filter, resolved fresh on each read like the other LUT labels.
    /// </summary>
    public string LutCategoryAll => SelvoNor.Helpers.L10n.L("lut/category_all");
    public string LutCategoryGame => SelvoNor.Helpers.L10n.L("lut/category_game");
    public string LutCategoryLive => SelvoNor.Helpers.L10n.L("lut/category_live");
    public string LutCategoryEcommerce => SelvoNor.Helpers.L10n.L("lut/category_ecommerce");
    public string LutCategoryCreative => SelvoNor.Helpers.L10n.L("lut/category_creative");
    public string LutFavoritesLabel => SelvoNor.Helpers.L10n.L("lut/category_favorites");
}

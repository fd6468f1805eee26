/*
 * Computes the HUD overlay's read-only display values: session state label and colours, the mode
 * or director status line, highlight and badge visibility, clock and game timer, system health
 * stats with over-limit warnings, control cell backgrounds and the save-clip button state. Most
 * values read `_preview` first when it is set, then fall back to `ViewModel` or to static
 * controllers and fixed defaults. Every property is recomputed on each read rather than cached.
 * `SetupAutoHide` creates the four-second hide timer and ties its countdown to pointer hover over
 * `HudRoot`.
 */
using System;
using System.Globalization;
using System.Linq;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Studio;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Controls;

public sealed partial class HudOverlay : UserControl
{
    /// <summary>
    /// Directors see only the record label. Others see the label followed by the duration, taken
    /// from the preview first and then the view model; if both are null the label ends with a
    /// space. Replay passes `ReplaySeconds` into the localized format, and any other state gives an
    /// empty string.
    /// </summary>
    public string SessionStateText => CurrentSessionState switch
    {
        SessionState.Recording => IsDirector
            ? L10n.L("hud/rec")
            : $"{L10n.L("hud/rec")} {_preview?.RecDuration ?? ViewModel?.RecordingDuration}",
        SessionState.Finalizing => L10n.L("v21_hub/recording/finalizing_badge"),
        SessionState.Replay => L10n.L("hud/replay_seconds", ReplaySeconds),
        _ => ""
    };

    public SolidColorBrush SessionStateDotBrush => CurrentSessionState switch
    {
        SessionState.Recording => JDThemeBrushes.OnVideo.Record,
        SessionState.Finalizing => JDThemeBrushes.OnVideo.Warning,
        SessionState.Replay => JDThemeBrushes.OnVideo.Replay,
        _ => JDThemeBrushes.OnVideo.TextSecondary
    };

    /// <summary>
    /// A paused recording switches the text to the warning colour, so pause is visible without a
    /// separate indicator.
    /// </summary>
    public SolidColorBrush SessionStateTextBrush => CurrentSessionState switch
    {
        SessionState.Recording => IsPausedNow ? JDThemeBrushes.OnVideo.Warning : JDThemeBrushes.OnVideo.TextPrimary,
        SessionState.Finalizing => JDThemeBrushes.OnVideo.Warning,
        _ => JDThemeBrushes.OnVideo.TextPrimary
    };

    /// <summary>
    /// Recording uses the emphasis style and every other state the status style, so both keys must
    /// exist in the application resources for the cast to succeed.
    /// </summary>
    public Style SessionStateTextStyle =>
        (Style)Application.Current.Resources[CurrentSessionState == SessionState.Recording ? "HudEmphasisTextStyle" : "HudStatusTextStyle"];

    public string ModeLineText
    {
        get
        {
            // In director mode the director output summary replaces the recording-mode text.
            if (IsDirector) return DirectorOutputStatusText;
            return CurrentRecordingMode switch
            {
                RecordingMode.FullRecording => IsActiveRecording ? L10n.L("mode/full_recording_active") : L10n.L("mode/full_recording_idle"),
                RecordingMode.SilentReplay => IsReplayRunningNow ? L10n.L("mode/silent_replay_active") : L10n.L("mode/silent_replay_idle"),
                _ => ""
            };
        }
    }

    /// <summary>
    /// The line collapses whenever the text is blank, for example for a mode other than the two
    /// handled, or for a director with no view model.
    /// </summary>
    public Visibility ModeLineVisibility =>
        string.IsNullOrWhiteSpace(ModeLineText) ? Visibility.Collapsed : Visibility.Visible;

    public string DirectorOutputStatusText
    {
        get
        {
            if (!IsDirector || ViewModel is null) return "";
            // Each blank indicator falls back to its own localized default.
            var liveStatus = string.IsNullOrWhiteSpace(ViewModel.StudioLiveIndicator) ? StudioText.Key("s_acb4a48af5") : ViewModel.StudioLiveIndicator;
            var cameraStatus = string.IsNullOrWhiteSpace(ViewModel.StudioCameraIndicator) ? StudioText.Key("s_67e8f5f108") : ViewModel.StudioCameraIndicator;
            var programStatus = string.IsNullOrWhiteSpace(ViewModel.StudioOutputStatus) ? StudioText.Key("s_5d2e8ce27a") : ViewModel.StudioOutputStatus;
            // Parts are joined in the order program, live, camera, and any part that is still
            // blank is dropped so no empty separators appear.
            return string.Join(" · ", new[] { programStatus, liveStatus, cameraStatus }.Where(value =>
                !string.IsNullOrWhiteSpace(value)));
        }
    }

    /// <summary>
    /// The count appears only when highlighting is on, detection is running and at least one
    /// highlight exists. For example, 3 gives "3" in invariant digits; otherwise the generic label
    /// is shown.
    /// </summary>
    public string HighlightCompactText => IsHighlightOn && IsHighlightDetecting && CurrentHighlightCount > 0
        ? CurrentHighlightCount.ToString(CultureInfo.InvariantCulture)
        : L10n.L("hud/hl");

    public Visibility HighlightRowVisibility =>
        string.IsNullOrWhiteSpace(HighlightStatusText) ? Visibility.Collapsed : Visibility.Visible;

    public Visibility HighlightOnVisibility =>
        IsDirector || !IsHighlightOn ? Visibility.Collapsed : Visibility.Visible;

    public string ExtendCountdownText
    {
        get
        {
            // With a preview present the countdown is forced to 0, and a missing view model also
            // gives 0. Either way the text is empty; for example, 5 is formatted into the
            // extending message.
            var remaining = _preview is null ? ViewModel?.HlExtendCountdown ?? 0 : 0;
            return remaining > 0 ? string.Format(L10n.L("status/highlight_extending"), remaining) : "";
        }
    }

    /// <summary>
    /// `??` binds looser than `!=`, so a preview value wins, and otherwise the enhancement config's
    /// `Enabled` flag counts as on when it is non-zero.
    /// </summary>
    private bool EnhancementOn => _preview?.Enhancement ?? PreviewVideoEnhancement.CurrentConfig.Enabled != 0;
    private bool VirtualCameraOn => _preview?.VirtualCamera ?? SinglePreviewVirtualCameraController.IsActive;

    public string EnhancementBadgeText => L10n.L("hud/badge/enhancement");
    public string VirtualCameraBadgeText => L10n.L("hud/badge/virtual_camera");

    public Visibility EnhancementBadgeVisibility =>
        IsDirector || !EnhancementOn ? Visibility.Collapsed : Visibility.Visible;

    public Visibility VirtualCameraBadgeVisibility =>
        IsDirector || !VirtualCameraOn ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// The badge group shows when at least one badge is on, so a single active badge still keeps
    /// the container visible.
    /// </summary>
    public Visibility BadgesVisibility =>
        IsDirector || (!EnhancementOn && !VirtualCameraOn) ? Visibility.Collapsed : Visibility.Visible;

    public string ClockLineText
    {
        get
        {
            // Without a view model the clock falls back to local `HH:mm`. The game timer comes
            // from the preview, or from the view model only while its timer is running.
            var clock = ViewModel?.UserDataClock(DateTimeOffset.Now, includeDate: false) ?? DateTime.Now.ToString("HH:mm");
            var timer = _preview is not null
                ? _preview.GameTimer
                : (ViewModel?.IsGameTimerRunning == true ? ViewModel.GameTimerDisplay : "");
            // For example, "21:40" with timer "05:12" yields "21:40 · 05:12"; a blank timer leaves
            // the clock alone.
            return string.IsNullOrWhiteSpace(timer) ? clock : $"{clock} · {timer}";
        }
    }

    /// <summary>
    /// The sources are tried in order: preview, then the view model's system monitor, then defaults
    /// of 0, Normal and Excellent. With neither source present, the stats read as healthy.
    /// </summary>
    private double CpuPercent => _preview?.Cpu ?? ViewModel?.SystemMonitor.CpuUsage ?? 0;
    private double MemoryPercent => _preview?.Memory ?? ViewModel?.SystemMonitor.MemoryUsage ?? 0;
    private ThermalState Thermal => _preview?.Thermal ?? ViewModel?.SystemMonitor.ThermalState ?? ThermalState.Normal;
    private HealthGrade Health => _preview?.Health ?? ViewModel?.SystemMonitor.HealthGrade ?? HealthGrade.Excellent;

    /// <summary>
    /// Limits are strict: 80 CPU or 85 memory is not over, anything above is.
    /// </summary>
    private bool CpuOver => CpuPercent > 80;
    private bool MemoryOver => MemoryPercent > 85;
    /// <summary>
    /// This relies on enum order, so Serious and any value ordered after it count as over.
    /// </summary>
    private bool ThermalOver => Thermal >= ThermalState.Serious;

    /// <summary>
    /// The dash shows only when neither source exists, which keeps the default Excellent from being
    /// presented as real data.
    /// </summary>
    public string HealthGradeText => _preview is not null || ViewModel is not null
        ? Health switch
        {
            HealthGrade.Excellent => L10n.L("hud/health/excellent"),
            HealthGrade.Good => L10n.L("health/good"),
            HealthGrade.Fair => L10n.L("hud/health/fair"),
            HealthGrade.Poor => L10n.L("hud/health/poor"),
            _ => L10n.L("thermal/unknown")
        }
        : "—";

    public string CpuText => $"{L10n.L("hud/stat/cpu")} {CpuPercent:F0}%";
    public SolidColorBrush CpuBrush => CpuOver ? JDThemeBrushes.OnVideo.Warning : JDThemeBrushes.OnVideo.TextSecondary;

    public string MemoryText => $"{L10n.L("hud/stat/memory")} {MemoryPercent:F0}%";
    public SolidColorBrush MemoryBrush => MemoryOver ? JDThemeBrushes.OnVideo.Warning : JDThemeBrushes.OnVideo.TextSecondary;

    public string ThermalText => Thermal switch
    {
        ThermalState.Normal => L10n.L("thermal/normal"),
        ThermalState.Fair => L10n.L("thermal/fair"),
        ThermalState.Serious => L10n.L("thermal/serious"),
        ThermalState.Critical => L10n.L("hud/thermal/critical"),
        _ => L10n.L("thermal/unknown")
    };
    public SolidColorBrush ThermalBrush => ThermalOver ? JDThemeBrushes.OnVideo.Warning : JDThemeBrushes.OnVideo.TextSecondary;

    public string OverLimitText
    {
        get
        {
            // Only stats over their limits are kept, reusing their display text. For example, CPU
            // 92 with Serious thermal gives the CPU text and the serious thermal text joined by "
            // · ".
            var parts = new[]
            {
                CpuOver ? CpuText : null,
                MemoryOver ? MemoryText : null,
                ThermalOver ? ThermalText : null
            }.Where(part => part is not null);
            return string.Join(" · ", parts);
        }
    }

    public Visibility OverLimitVisibility =>
        string.IsNullOrEmpty(OverLimitText) ? Visibility.Collapsed : Visibility.Visible;
    public string ExitFullscreenBtnText => L10n.L("v23_overlay/exit_fullscreen_apply");
    public SolidColorBrush RecordCellBackground =>
        IsActiveRecording ? JDThemeBrushes.OnVideo.RecordSubtle : JDThemeBrushes.OnVideo.CellIdle;

    /// <summary>
    /// Pause is offered only in single view, while recording and not finalizing.
    /// </summary>
    public bool CanPause => IsSingleViewMode && IsRecordingNow && !IsFinalizingNow;
    public SolidColorBrush PauseIconBrush =>
        IsPausedNow ? JDThemeBrushes.OnVideo.Warning : JDThemeBrushes.OnVideo.TextPrimary;
    public SolidColorBrush PauseCellBackground =>
        CanPause && IsPausedNow ? JDThemeBrushes.OnVideo.WarningSubtle : JDThemeBrushes.OnVideo.CellIdle;
    public SolidColorBrush MuteCellBackground =>
        IsMutedNow ? JDThemeBrushes.OnVideo.RecordSubtle : JDThemeBrushes.OnVideo.CellIdle;
    public SolidColorBrush HighlightCellBackground =>
        IsSingleViewMode && IsHighlightOn ? JDThemeBrushes.OnVideo.HighlightSubtle : JDThemeBrushes.OnVideo.CellIdle;

    /// <summary>
    /// The clip saves replay when replay is running, or when idle in silent-replay mode; otherwise
    /// it marks a highlight. Text, icon, brush and lock all follow this choice.
    /// </summary>
    private bool SaveClipSavesReplay => IsReplayRunningNow || (!IsRecordingNow && CurrentRecordingMode == RecordingMode.SilentReplay);
    /// <summary>
    /// Idle silent-replay mode shows the replay label, but the button stays disabled until replay
    /// runs.
    /// </summary>
    public bool CanSaveClip => IsSingleViewMode
        && (IsReplayRunningNow || (IsRecordingNow && !IsFinalizingNow));
    public string SaveClipText => SaveClipSavesReplay
        ? L10n.L("hud/save_seconds", ReplaySeconds)
        : L10n.L("shortcuts/mark_highlight");
    public string SaveClipIcon => SaveClipSavesReplay ? "\uE892" : "\uE735";
    /// <summary>
    /// The lock shows only with a view model, in single view, when membership denies the feature
    /// matching the current save-clip action.
    /// </summary>
    public Visibility SaveClipLockVisibility =>
        ViewModel == null || !IsSingleViewMode || ViewModel.CanUseMembershipFeature(SaveClipSavesReplay
            ? WindowsMembershipFeature.Replay
            : WindowsMembershipFeature.Highlight)
            ? Visibility.Collapsed
            : Visibility.Visible;
    public SolidColorBrush SaveClipIconBrush => SaveClipSavesReplay
        ? JDThemeBrushes.OnVideo.Replay
        : JDThemeBrushes.OnVideo.Highlight;

    /// <summary>
    /// Call this once per control, since each call creates a new timer and adds another pair of
    /// pointer handlers.
    /// </summary>
    private void SetupAutoHide()
    {
        _hideTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
        _hideTimer.Tick += OnHideTimerTick;

        // Entering the HUD stops the countdown so it stays visible under the pointer; leaving
        // restarts it through `ScheduleAutoHide`.
        HudRoot.PointerEntered += (_, __) => { _hudHover = true; _hideTimer?.Stop(); };
        HudRoot.PointerExited += (_, __) => { _hudHover = false; ScheduleAutoHide(); };
    }
}

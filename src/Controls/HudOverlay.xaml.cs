/*
 * Drives a floating overlay control that mirrors recording, director, signal, audio and format
 * state as bindable properties. Most getters read a pushed PreviewState first and fall back to the
 * MainViewModel. Subscriptions to the view model and its system monitor are attached on Loaded and
 * detached on Unloaded, and are swapped when the ViewModel property changes. View-model changes
 * either raise a targeted PropertyChanged, refresh bindings at once, or are coalesced by a 100 ms
 * throttle timer. A once-per-second clock timer raises ClockLineText only when its text actually
 * differs from the last value.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using SelvoNor.Models;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.UI;

namespace SelvoNor.Controls;

public sealed partial class HudOverlay : UserControl, INotifyPropertyChanged
{
    private SystemMonitorService? _observedSystemMonitor;
    private DispatcherTimer? _hideTimer;
    private DispatcherTimer? _clockTimer;
    private bool _isUpdatingBindings;
    
    // 全屏模式状态
    private bool _isFullscreenMode;
    private bool _hudHover;           // HUD 区域被悬停
    private bool _fullscreenMenuOpen; // 五按钮菜单已展开（竖着弹）
    private bool _fullscreenKeyboardMode;

    // Bindings 更新节流：高频属性变化合并到 100ms 后统一刷新
    private DispatcherTimer? _bindingsThrottleTimer;
    private bool _bindingsUpdatePending;

    // 当导航到某页时，工具条会把预览页实况推到这里；为空时镜像 MainViewModel
    private PreviewState? _preview;
    private const double MagnetThreshold = 40;
    private const double EdgePadding = 8;
    private Storyboard? _lockedLutStoryboard;
    private TranslateTransform? _lockedLutTransform;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Keeps at most one monitor subscription: the target is the view model's SystemMonitor only
    /// while loaded, otherwise null, so calling this once IsLoaded is false detaches the handler.
    /// Returning early when the target is unchanged prevents a duplicate += on repeated calls.
    /// </summary>
    private void ObserveSystemMonitor()
    {
        var monitor = IsLoaded ? ViewModel?.SystemMonitor : null;
        if (ReferenceEquals(_observedSystemMonitor, monitor))
            return;

        if (_observedSystemMonitor is not null)
            _observedSystemMonitor.PropertyChanged -= OnSystemMonitorChanged;

        _observedSystemMonitor = monitor;
        if (monitor is not null)
            monitor.PropertyChanged += OnSystemMonitorChanged;
    }

    private void OnSystemMonitorChanged(object? sender, PropertyChangedEventArgs args)
    {
        // Only the health display feeds the HUD; every other monitor property is ignored here.
        if (args.PropertyName != nameof(SystemMonitorService.HealthDisplay))
            return;

        // The monitor may raise from a worker thread, so the notification is marshalled onto the
        // control's dispatcher before touching bindings.
        if (DispatcherQueue.HasThreadAccess)
        {
            NotifyDisplayProperties(nameof(HealthGradeText), nameof(HealthGradeColor));
        }
        else
        {
            DispatcherQueue.TryEnqueue(() => NotifyDisplayProperties(nameof(HealthGradeText), nameof(HealthGradeColor)));
        }
    }

    // 导光工作台入口：HUD 是无焦点浮层，避免让 Page 事件穿过另一个窗口。
    public event Action? OpenLutStudioRequested;
    // 监视与工具：由 HUD 直接弹出弹层。
    public event Action<FrameworkElement>? OpenMonitoringToolsRequested;

    // 灯光编辑（Fluent 图标）
    public Geometry LightStudioIconGeometry => Icons.GetFluentGeometry(FluentMediaIcon.PictureLook);

    public string ModeSingleText => L10n.L("hud/mode/single");
    public string ModeDirectorText => L10n.L("hud/mode/director");
    public string ModeSwitchLabel => L10n.L("hud/mode/switch");

    /// <summary>
    /// The four mode brushes form a pair of segmented-button states: whichever of single or
    /// director is active gets the subtle brand background and primary text, the other stays
    /// transparent with secondary text.
    /// </summary>
    public Brush ModeSingleBackground =>
        IsDirector ? JDThemeBrushes.OnVideo.Transparent : JDThemeBrushes.OnVideo.BrandSubtle;

    public Brush ModeDirectorBackground =>
        IsDirector ? JDThemeBrushes.OnVideo.BrandSubtle : JDThemeBrushes.OnVideo.Transparent;

    public Brush ModeSingleForeground =>
        IsDirector ? JDThemeBrushes.OnVideo.TextSecondary : JDThemeBrushes.OnVideo.TextPrimary;

    public Brush ModeDirectorForeground =>
        IsDirector ? JDThemeBrushes.OnVideo.TextPrimary : JDThemeBrushes.OnVideo.TextSecondary;

    /// <summary>
    /// Both mode buttons call the same OpenLiveStudio, and each acts only when the current mode
    /// differs from the one clicked, so clicking the already active segment does nothing.
    /// </summary>
    private void OnModeSingleClick(object sender, RoutedEventArgs e)
    {
        var vm = ViewModel;
        if (vm?.IsDirectorMode == true)
            vm.OpenLiveStudio();
    }

    private void OnModeDirectorClick(object sender, RoutedEventArgs e)
    {
        var vm = ViewModel;
        // Comparing to false also requires a non-null view model, since a null view model yields
        // null rather than false.
        if (vm?.IsDirectorMode == false)
            vm.OpenLiveStudio();
    }

    // HUD 导播侧工具（统一为工具概念，无副标题）
    public string DirectorToolsText => StudioText.Key("s_72656c99aa");
    /// <summary>
    /// Switches between two text keys depending on whether the studio program is being watched.
    /// </summary>
    public string DirectorReviewText => ViewModel?.IsWatchingStudioProgram == true
        ? StudioText.Key("s_414add2f69")
        : StudioText.Key("s_53bd37c71f");
    public string DirectorHighlightText => StudioText.Key("s_83640e83ce");
    public string DirectorReplayText => StudioText.Key("s_0d5a2fa6f3");

    public Visibility SingleViewVisibility =>
        IsSingleViewMode ? Visibility.Visible : Visibility.Collapsed;

    public string SingleViewToolScope => L10n.L("windows/director/single_view_only");

    private void OnDirectorToolsClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ShowDirectorControls();
    }

    private void OnDirectorHighlightClick(object sender, RoutedEventArgs e)
    {
        var vm = ViewModel;
        if (vm == null) return;
        vm.MarkHighlightCommand.Execute(null);
    }

    private void OnDirectorReplayClick(object sender, RoutedEventArgs e)
    {
        // 始终经门面确认弹层（单画布 / 导播预检）——不论 InstantReplay 开关。
        var vm = ViewModel;
        if (vm == null) return;
        vm.SaveReplayCommand.Execute(null);
    }

    // ===== 屏幕时钟显示 =====
    private string _lastClockLine = "";

    // ===== 变换对象 =====
    private readonly TranslateTransform _translateTransform = new();
    private readonly TranslateTransform _compactTranslate = new();
    private bool _isHudVisible = true;

    /// <summary>
    /// Raises one PropertyChanged per name, letting callers refresh a few dependent properties
    /// without a full bindings update.
    /// </summary>
    private void NotifyDisplayProperties(params string[] names)
    {
        foreach (var name in names)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public HudOverlay()
    {
        InitializeComponent();

        // 定义位置变换（拖拽时使用）
        HudRoot.RenderTransform = _translateTransform;

        // 紧凑条位置变换（折叠/全屏模式使用）
        CompactStatsView.RenderTransform = _compactTranslate;

        // Sets up the auto-hide timer before any Loaded handling runs.
        SetupAutoHide();

        Loaded += (_, _) =>
        {
            if (ViewModel != null)
            {
                // Removing before adding keeps exactly one subscription even if the ViewModel
                // callback already attached the handler.
                ViewModel.PropertyChanged -= OnVmChanged;
                ViewModel.PropertyChanged += OnVmChanged;
            }

            ObserveSystemMonitor();
            StartClock();
            SafeUpdateBindings();
        };
        Unloaded += (_, _) =>
        {
            if (ViewModel != null)
                ViewModel.PropertyChanged -= OnVmChanged;
            ObserveSystemMonitor();
            // Stopping the throttle and clearing the pending flag means a later Loaded starts with
            // no stale queued refresh.
            _bindingsThrottleTimer?.Stop();
            _bindingsUpdatePending = false;
            _clockTimer?.Stop();
        };
        L10n.LanguageChanged += () =>
        {
            // Language changes can be raised off the UI thread, so the refresh is run directly
            // only when already on the dispatcher thread.
            if (DispatcherQueue.HasThreadAccess) { SafeUpdateBindings(); return; }
            DispatcherQueue.TryEnqueue(() => SafeUpdateBindings());
        };
    }

    /// <summary>
    /// Detaches from the old view model and attaches to the new one only when loaded, leaving the
    /// Loaded handler to subscribe otherwise; locked LUT motion is stopped so animation from the
    /// previous model does not continue.
    /// </summary>
    private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HudOverlay hud)
        {
            hud.StopLockedLutMotion();
            if (e.OldValue is MainViewModel oldVm)
                oldVm.PropertyChanged -= hud.OnVmChanged;
            if (hud.IsLoaded && e.NewValue is MainViewModel newVm)
                newVm.PropertyChanged += hud.OnVmChanged;
            hud.ObserveSystemMonitor();
            hud.SafeUpdateBindings();
        }
    }

    /// <summary>
    /// Coalesces bursts of changes: the first call arms a 100 ms timer and later calls return early
    /// until it ticks. For example, changes at 0, 30 and 70 ms produce one refresh about 100 ms
    /// after the first, because the timer is restarted only on the first call.
    /// </summary>
    private void ScheduleBindingsUpdate()
    {
        if (_bindingsUpdatePending) return;
        _bindingsUpdatePending = true;
        if (_bindingsThrottleTimer == null)
        {
            _bindingsThrottleTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _bindingsThrottleTimer.Tick += (_, _) =>
            {
                // The tick stops the timer and clears the flag before refreshing, so a change
                // raised during the refresh schedules a fresh cycle.
                _bindingsThrottleTimer.Stop();
                _bindingsUpdatePending = false;
                SafeUpdateBindings();
            };
        }
        _bindingsThrottleTimer.Stop();
        _bindingsThrottleTimer.Start();
    }

    private void OnVmChanged(object? s, PropertyChangedEventArgs e)
    {
        if (!DispatcherQueue.HasThreadAccess)
        {
            // The re-check after the hop drops events from a view model that was replaced while
            // the call was queued.
            DispatcherQueue.TryEnqueue(() => { if (s == ViewModel) OnVmChanged(s, e); });
            return;
        }
        if (!IsLoaded || s != ViewModel) return;
        switch (e.PropertyName)
        {
            // High-frequency values raise only the one or two properties they affect instead of
            // refreshing all bindings.
            case nameof(MainViewModel.AudioLevel):
                NotifyDisplayProperties(nameof(AudioLevelWidth));
                break;
            case nameof(MainViewModel.RecordingDuration):
                // 录制计时已解耦：状态文案绑定录制专属属性
                NotifyDisplayProperties(nameof(SessionStateText));
                break;
            case nameof(MainViewModel.GameTimerDisplay):
                NotifyDisplayProperties(nameof(ClockLineText));
                break;
            case nameof(MainViewModel.RecordingFileSize):
                // HUD 不绑定录像文件大小；字节增长每秒都会发，不应走 Bindings 节流。
                break;
            case nameof(MainViewModel.StreamResolutionDiagnosticText):
            case nameof(MainViewModel.MeasuredFps):
            case nameof(MainViewModel.LatencyMs):
                // 单一画布的 MeasuredFps/LatencyMs 仅用于诊断，每秒可能到达；不走 Bindings 节流。
                break;
            case nameof(MainViewModel.HlExtendCountdown):
                NotifyDisplayProperties(nameof(ExtendCountdownText), nameof(ExtendCountdownVisibility));
                break;
            case nameof(MainViewModel.HighlightCount):
                NotifyDisplayProperties(nameof(HighlightStatusText), nameof(HighlightCompactText));
                break;
            default:
                // Stops the LUT motion when reduce-motion turns on, or when no view model is
                // present, since a missing value counts as true.
                if (e.PropertyName == nameof(MainViewModel.EffectiveReduceMotion) && (ViewModel?.EffectiveReduceMotion ?? true))
                    StopLockedLutMotion();
                // 主页面切页/拓扑/连接/录制/钉住变化只影响少数可见性与图标。
                switch (e.PropertyName)
                {
                    // These state flips change visible icons and layout, so they refresh bindings
                    // immediately rather than waiting for the throttle.
                    case nameof(MainViewModel.IsRecording):
                    case nameof(MainViewModel.IsFinalizingRecording):
                    case nameof(MainViewModel.IsDirectorMode):
                    case nameof(MainViewModel.IsWatchingStudioProgram):
                    case nameof(MainViewModel.IsStudioProgramRecording):
                    case nameof(MainViewModel.IsRecordingPaused):
                    case nameof(MainViewModel.IsAudioMuted):
                    case nameof(MainViewModel.RecordingMode):
                    case nameof(MainViewModel.IsInstantReplayEnabled):
                    case nameof(MainViewModel.IsInstantReplayRunning):
                    case nameof(MainViewModel.VerifiedFourKFpsTier):
                    case nameof(MainViewModel.HasFailed4k60AndRecovered30):
                    case nameof(MainViewModel.PreviewScaleMode):
                        SafeUpdateBindings();
                        break;
                    default:
                        // Any other property name, including ones the HUD may not use, goes
                        // through the throttled refresh.
                        ScheduleBindingsUpdate();
                        break;
                }
                if (e.PropertyName == nameof(MainViewModel.HudPinMode))
                {
                    UpdateHudVisibilityForPinMode();
                }
                break;
        }
    }

    /// <summary>
    /// The timer is created once and reused, so repeated Loaded events restart it without adding a
    /// second Tick handler.
    /// </summary>
    private void StartClock()
    {
        if (_clockTimer == null)
        {
            _clockTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _clockTimer.Tick += (_, _) =>
            {
                var line = ClockLineText;
                // Skipping identical text avoids raising PropertyChanged every second when the
                // displayed line has not changed.
                if (line == _lastClockLine) return;
                _lastClockLine = line;
                NotifyDisplayProperties(nameof(ClockLineText));
            };
        }
        _clockTimer.Start();
    }

    /// <summary>
    /// Each of these reads the pushed preview first, then the view model, and defaults to false or
    /// zero when both are null.
    /// </summary>
    private bool IsDirector => _preview?.Director ?? ViewModel?.IsDirectorMode ?? false;
    private bool IsCapturingNow => _preview?.Capturing ?? ViewModel?.IsCapturing ?? false;
    private bool IsRecordingNow => _preview?.Recording ?? ViewModel?.IsRecording ?? false;
    private bool IsFinalizingNow => _preview?.Finalizing ?? ViewModel?.IsFinalizingRecording ?? false;
    private bool IsPausedNow => _preview?.Paused ?? ViewModel?.IsRecordingPaused ?? false;
    private bool IsMutedNow => _preview?.Muted ?? ViewModel?.IsAudioMuted ?? false;
    private bool IsReplayRunningNow => _preview?.ReplayRunning ?? ViewModel?.IsInstantReplayRunning ?? false;

    /// <summary>
    /// Program recording is never taken from a preview: any non-null preview makes this false.
    /// </summary>
    private bool IsProgramRecordingNow =>
        _preview is null && (ViewModel?.IsStudioProgramRecording ?? false);
    private RecordingMode? CurrentRecordingMode => _preview?.Mode ?? ViewModel?.RecordingMode;
    private bool IsHighlightOn => _preview?.HighlightOn ?? ViewModel?.IsHighlightDetectionEnabled ?? false;
    private int CurrentHighlightCount => _preview?.HighlightCount ?? ViewModel?.HighlightCount ?? 0;

    /// <summary>
    /// In director mode only program recording counts; otherwise recording counts only while not
    /// finalizing, so a finished take that is still being written is not shown as active.
    /// </summary>
    private bool IsActiveRecording =>
        IsDirector ? IsProgramRecordingNow : IsRecordingNow && !IsFinalizingNow;
    private bool IsHighlightDetecting => IsRecordingNow || IsReplayRunningNow;

    private bool HudDensityCompact => ViewModel?.UserDataHudDensity == "compact";
    /// <summary>
    /// Each spacing passes its base value and the compact flag to the density helper; compact is
    /// chosen only when the stored density string is exactly "compact".
    /// </summary>
    public double HudSpacing4 => UserDataHudDensityPreference.Spacing(4, HudDensityCompact);
    public double HudSpacing6 => UserDataHudDensityPreference.Spacing(6, HudDensityCompact);
    public double HudSpacing8 => UserDataHudDensityPreference.Spacing(8, HudDensityCompact);
    public Thickness CompactStatsPadding => new(
        UserDataHudDensityPreference.Spacing(10, HudDensityCompact),
        UserDataHudDensityPreference.Spacing(6, HudDensityCompact),
        UserDataHudDensityPreference.Spacing(10, HudDensityCompact),
        UserDataHudDensityPreference.Spacing(6, HudDensityCompact));

    /// <summary>
    /// Opacity helper for bindings: unavailable items are drawn at 40 percent.
    /// </summary>
    public double Dim(bool available) => available ? 1.0 : 0.4;

    /// <summary>
    /// Director mode shows the program picture status instead of a device name, or an empty string
    /// with no view model.
    /// </summary>
    public string DeviceNameText => IsDirector
        ? (ViewModel is not null ? ViewModel.StudioProgramPictureStatus : "")
        : ViewModel?.SelectedVideoDevice?.Name ?? L10n.L("settings/no_device");

    /// <summary>
    /// In director mode the numeric program health level is mapped to a signal state, with 1, 2 and
    /// 3 meaning healthy, degraded fps and stalled; any other level, such as 0, falls back to
    /// Waiting.
    /// </summary>
    public SolidColorBrush SignalDotColor => (ViewModel?.IsDirectorMode ?? false) && ViewModel != null
        ? Helpers.CaptureSignalHealthPresentation.Brush(ViewModel.StudioProgramHealthLevel switch
        {
            1 => CoreLogic.CaptureSignalHealthState.Healthy,
            2 => CoreLogic.CaptureSignalHealthState.DegradedFps,
            3 => CoreLogic.CaptureSignalHealthState.Stalled,
            _ => CoreLogic.CaptureSignalHealthState.Waiting
        })
        : Helpers.CaptureSignalHealthPresentation.Brush(ViewModel?.SignalHealthState ?? CoreLogic.CaptureSignalHealthState.Waiting);

    public string SignalStatusAutomationName =>
        (ViewModel?.IsDirectorMode ?? false) && ViewModel != null
            ? ViewModel.StudioProgramHealthStatus
            : ViewModel?.CaptureSignalStatusText ?? L10n.L("status/waiting_device");

    /// <summary>
    /// Pin modes 0 to 3 map to their own labels, and any out-of-range value is shown as auto.
    /// </summary>
    public string PinModeLabel => (ViewModel?.HudPinMode ?? 0) switch
    {
        0 => L10n.L("hud/pin_auto"),
        1 => L10n.L("hud/pin_params"),
        2 => L10n.L("hud/pin_full"),
        3 => L10n.L("hud/pin_hidden"),
        _ => L10n.L("hud/pin_auto")
    };

    /// <summary>
    /// Only pin mode 2 gets the brand colour; every other mode uses primary text.
    /// </summary>
    public SolidColorBrush PinModeColor => (ViewModel?.HudPinMode ?? 0) switch
    {
        2 => JDThemeBrushes.OnVideo.Brand,
        _ => JDThemeBrushes.OnVideo.TextPrimary
    };

    public string FormatText
    {
        get
        {
            if (_preview is not null)
                return _preview.Format;
            if (ViewModel is null) return "";
            int? w, h;
            double? fps;
            // In director mode the program resolution text is reused with x replaced by ×, so
            // "1920x1080" at 60 fps becomes "1920×1080 · 60", and 0 fps shows only "1920×1080".
            if (IsDirector)
            {
                var res = ViewModel.StudioProgramResolutionText;
                if (string.IsNullOrWhiteSpace(res) || res == "—")
                    return "";
                var resDisplay = res.Replace('x', '×');
                // 真实帧率为 0 时只显示分辨率
                if (ViewModel.StudioProgramFps <= 0)
                    return resDisplay;
                return $"{resDisplay} · {ViewModel.StudioProgramFps}";
            }
            // 真实帧尺寸优先，未就绪时用所选格式的尺寸兜底。
            if (ViewModel.ActualFrameWidth > 0 && ViewModel.ActualFrameHeight > 0)
            {
                w = ViewModel.ActualFrameWidth;
                h = ViewModel.ActualFrameHeight;
            }
            else
            {
                w = ViewModel.SelectedFormat?.Width;
                h = ViewModel.SelectedFormat?.Height;
            }
            // A missing or non-positive dimension hides the format entirely rather than showing a
            // partial size.
            if (w is null or <= 0 || h is null or <= 0) return "";
            fps = ViewModel.SelectedFormat?.MaxFrameRate;
            if (fps is null or <= 0)
                return $"{w}×{h}";
            // The frame rate comes from the selected format even when the size came from real
            // frames, and is rounded for display, so 59.94 shows as 60.
            return $"{w}×{h} · {Math.Round(fps.Value):0}";
        }
    }

    public Visibility FormatVisibility => !string.IsNullOrEmpty(FormatText) ? Visibility.Visible : Visibility.Collapsed;

    public SolidColorBrush AudioIconBrush => IsMutedNow
        ? JDThemeBrushes.OnVideo.Record
        : JDThemeBrushes.OnVideo.TextSecondary;

    public Visibility MutedVisibility => IsMutedNow ? Visibility.Visible : Visibility.Collapsed;
    public Visibility AudioLevelVisibility => IsMutedNow ? Visibility.Collapsed : Visibility.Visible;

    public double AudioLevelWidth
    {
        get
        {
            // The level is clamped to 0..1 and scaled to a 36-pixel meter, so 0.5 gives 18 and an
            // overshoot such as 1.7 is capped at 36.
            var level = Math.Clamp(_preview?.AudioLevel ?? ViewModel?.AudioLevel ?? 0f, 0f, 1f);
            return level * 36f;
        }
    }

    // ===== 录制/回放中心状态 =====
    private SessionState CurrentSessionState
    {
        get
        {
            // Director mode reports only Recording or None from program recording; finalizing and
            // replay are not shown there.
            if (IsDirector)
            {
                // 导播 HUD 展示 Program 录制状态。
                return IsProgramRecordingNow ? SessionState.Recording : SessionState.None;
            }

            // Outside director mode the order sets priority: finalizing beats recording, which
            // beats a running replay buffer.
            if (IsFinalizingNow) return SessionState.Finalizing;
            if (IsRecordingNow) return SessionState.Recording;
            if (IsReplayRunningNow) return SessionState.Replay;
            return SessionState.None;
        }
    }

    /// <summary>
    /// A pushed preview value wins; otherwise the replay duration enum maps to 15, 30 or 60
    /// seconds, and any other value, or no view model, gives 15.
    /// </summary>
    private int ReplaySeconds => _preview?.ReplaySeconds
        ?? ViewModel?.InstantReplay.Duration switch
        {
            Services.ReplayDuration.Seconds15 => 15,
            Services.ReplayDuration.Seconds30 => 30,
            Services.ReplayDuration.Seconds60 => 60,
            _ => 15
        };
    /// <summary>
    /// The session badge is collapsed whenever the computed state is None.
    /// </summary>
    public Visibility SessionStateVisibility =>
        CurrentSessionState != SessionState.None ? Visibility.Visible : Visibility.Collapsed;

}

/*
 * Turns the bound MainViewModel's state into read-only HUD values such as resolution, FPS,
 * latency, recording mode, highlight status and button glyphs, and runs the HUD's show and
 * auto-hide logic. None of the computed properties raise PropertyChanged on their own, so
 * SafeUpdateBindings calls Bindings.Update to refresh every x:Bind value at once. HudRoot,
 * CalloutCapsule, CompactStatsView and EdgeIndicator switch visibility through ShowFullHud,
 * OnHideTimerTick and UpdateHudVisibilityForPinMode, based on HudPinMode 0–3. In fullscreen the
 * FullscreenCommandsRoot strip shares the same _hideTimer, and it stays up while it is hovered,
 * has a menu open or holds keyboard focus.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

using Windows.UI;

using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using SelvoNor.Services;
using System.ComponentModel;

namespace SelvoNor.Controls;

public sealed partial class HudOverlay : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Changes to the bound view model are routed to OnViewModelChanged through this metadata
    /// callback.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(MainViewModel), typeof(HudOverlay),
            new PropertyMetadata(null, OnViewModelChanged));

    public MainViewModel? ViewModel
    {
        get => (MainViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    public Geometry FullscreenLightStudioIconGeometry => Icons.GetFluentGeometry(FluentMediaIcon.PictureLook);
    private void OnMonitoringToolsClick(object sender, RoutedEventArgs e)
    {
        // Only a FrameworkElement sender raises the event, and it is passed along to subscribers;
        // other senders raise nothing.
        if (sender is FrameworkElement element) OpenMonitoringToolsRequested?.Invoke(element);
    }
    public Visibility DirectorReviewVisibility => ViewModel?.IsDirectorMode == true ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// With no view model this is true, but CanTakeScreenshot is still false because capturing must
    /// also be true.
    /// </summary>
    public bool IsSingleViewMode => ViewModel?.IsDirectorMode != true;
    public bool CanTakeScreenshot => IsSingleViewMode && ViewModel?.IsCapturing == true;
    /// <summary>
    /// Reads _isFullscreenMode, which does not notify, so SetFullscreenMode refreshes bindings
    /// after changing it.
    /// </summary>
    public Visibility FullHudMonitoringVisibility => _isFullscreenMode ? Visibility.Collapsed : Visibility.Visible;
    private async void OnDirectorReviewClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel is not null)
            await ViewModel.ToggleDirectorReviewAsync();
    }
    /// <summary>
    /// Set while the pointer is over the fullscreen command strip; the tick handler and
    /// ScheduleAutoHide both refuse to hide while it is true.
    /// </summary>
    private bool _fullscreenHover;

    // Re-entrancy guard: Bindings.Update() directly mutates displayed properties without firing PropertyChanged,
    // so the binding system usually won't re-write. This is a safety net for reentrant OnVmChanged.
    private void SafeUpdateBindings()
    {
        if (_isUpdatingBindings) return;
        _isUpdatingBindings = true;
        try { Bindings.Update(); }
        catch (Exception ex) { SelvoNor.Helpers.Logger.Log("HUD", $"Bindings.Update error: {ex.Message}"); }
        finally { _isUpdatingBindings = false; }
    }
    public double HudSpacing3 => UserDataHudDensityPreference.Spacing(3, HudDensityCompact);
    public double HudSpacing5 => UserDataHudDensityPreference.Spacing(5, HudDensityCompact);
    public string ScreenshotBtnText => L10n.L("hud/screenshot");
    public string HighlightToggleBtnText => L10n.L("hud/highlight_toggle");
    public string RefreshBtnText => L10n.L("hud/refresh");
    public string MonitoringToolsText => L10n.L("guides/title");
    /// <summary>
    /// Falls back to the localized entry title when the view model or its label is null.
    /// </summary>
    public string LutStudioBtnText => ViewModel?.LightStudioEntryLabel ?? L10n.L("lut/entry_title");

    public string ResolutionFourCC
    {
        get
        {
            // In director mode the program resolution is returned as is, with no pixel format
            // appended.
            if (ViewModel?.IsDirectorMode == true) return ViewModel.StudioProgramResolutionText;
            // The measured frame size wins only when both dimensions are positive; width 1920 with
            // height 0 falls back to the selected format's resolution text.
            var resolution = (ViewModel?.ActualFrameWidth > 0 && ViewModel?.ActualFrameHeight > 0) ? ViewModel.ActualResolutionText : ViewModel?.SelectedFormat?.DisplayResolution;
            var pixel = ViewModel?.PixelFormat;
            // A missing resolution shows a dash even if a pixel format is known; otherwise the two
            // are joined by one space, or the resolution is shown alone when the pixel format is
            // empty.
            if (string.IsNullOrEmpty(resolution)) return "—";
            return string.IsNullOrEmpty(pixel) ? resolution : $"{resolution} {pixel}";
        }
    }
    /// <summary>
    /// The badge shows only outside director mode and only once 4K is verified.
    /// </summary>
    public Visibility FourKBadgeVisibility => ViewModel?.IsDirectorMode != true && ViewModel?.IsFourKVerified == true ? Visibility.Visible : Visibility.Collapsed;
    public string FourKBadgeText
    {
        get
        {
            if (ViewModel?.IsFourKVerified != true) return string.Empty;
            // A recovered 4K60 failure overrides the tier, so a tier of 60 with that flag set
            // shows "4K30", and without it shows "4K60".
            return ViewModel.HasFailed4k60AndRecovered30 ? "4K30" : $"4K{ViewModel.VerifiedFourKFpsTier}";
        }
    }

    public string FpsDisplay
    {
        get
        {
            if (ViewModel?.IsDirectorMode == true)
                return ViewModel.StudioProgramFps > 0 ? $"{ViewModel.StudioProgramFps} FPS" : "— FPS";
            // F0 rounds the measured value, so 29.97 shows "30 FPS"; zero, negative or no view
            // model shows the dash.
            return (ViewModel?.MeasuredFps ?? 0) > 0
            ? $"{ViewModel!.MeasuredFps:F0} FPS"
            : "— FPS";
        }
    }

    public SolidColorBrush FpsColor
    {
        get
        {
            // Director mode always uses one fixed brush, whatever the FPS.
            if (ViewModel?.IsDirectorMode == true) return new(Color.FromArgb(255, 255, 255, 255));
            var f = ViewModel?.MeasuredFps ?? 0;
            // The bands run top-down: 25 and above, 15 up to 25, above 0 up to 15, then a neutral
            // brush for 0 or no data. For example, 20 FPS takes the second band.
            if (f >= 25) return new(Color.FromArgb(255, 52, 199, 89));
            if (f >= 15) return new(Color.FromArgb(255, 255, 204, 0));
            if (f > 0) return new(Color.FromArgb(255, 255, 59, 48));
            return new(Color.FromArgb(255, 142, 142, 147));
        }
    }

    /// <summary>
    /// Latency is rounded to whole milliseconds, so 12.4 shows "12ms"; zero or less gives an empty
    /// string.
    /// </summary>
    public string LatencyDisplay => (ViewModel?.LatencyMs ?? 0) > 0
        ? $"{ViewModel!.LatencyMs:F0}ms"
        : string.Empty;

    /// <summary>
    /// Hidden in director mode even when latency is known.
    /// </summary>
    public Visibility LatencyVisibility => ViewModel?.IsDirectorMode == true || (ViewModel?.LatencyMs ?? 0) <= 0
        ? Visibility.Collapsed
        : Visibility.Visible;

    public SolidColorBrush LatencyColor
    {
        get
        {
            var l = ViewModel?.LatencyMs ?? 0;
            if (l <= 0) return new(Color.FromArgb(255, 142, 142, 147));
            // The boundary is strict, so 49.9 ms takes the first brush and exactly 50 ms takes the
            // second.
            return l < 50 ? new(Color.FromArgb(255, 52, 199, 89)) : new(Color.FromArgb(255, 255, 204, 0));
        }
    }

    public string AudioIcon => (ViewModel?.IsAudioMuted ?? false) ? "\uE74F" : "\uE767";

    public string ModeStatusText
    {
        get
        {
            // A blank studio status falls back to a fixed studio string.
            if (ViewModel?.IsDirectorMode ?? false)
                return string.IsNullOrWhiteSpace(ViewModel.StudioOutputStatus) ? StudioText.Key("s_5d2e8ce27a") : ViewModel.StudioOutputStatus;
            // Arms are tried in order. Full recording with IsRecording true is active, and false
            // or null is idle. Silent replay is active only when the replay buffer is running. A
            // null view model yields a tuple of nulls and the dash.
            return (ViewModel?.RecordingMode, ViewModel?.IsRecording, ViewModel?.IsInstantReplayRunning) switch
            {
                (RecordingMode.FullRecording, true, _) => L10n.L("mode/full_recording_active"),
                (RecordingMode.FullRecording, _, _) => L10n.L("mode/full_recording_idle"),
                (RecordingMode.SilentReplay, _, true) => L10n.L("mode/silent_replay_active"),
                (RecordingMode.SilentReplay, _, _) => L10n.L("mode/silent_replay_idle"),
                _ => "—"
            };
        }
    }

    public SolidColorBrush ModeStatusColor
    {
        get
        {
            // Recording, including studio program recording, outranks a running replay buffer. The
            // neutral brush covers every other case.
            if ((ViewModel?.IsRecording ?? false) || ViewModel?.IsStudioProgramRecording == true)
                return new(Color.FromArgb(255, 255, 59, 48));
            if (ViewModel?.IsInstantReplayRunning ?? false) return new(Color.FromArgb(255, 0, 199, 199));
            return new(Color.FromArgb(255, 142, 142, 147));
        }
    }

    public string HighlightStatusText
    {
        get
        {
            // Director mode returns the program replay status directly and skips the off,
            // detecting and standby logic.
            if (ViewModel?.IsDirectorMode == true) return ViewModel.StudioProgramReplayStatus;
            if (!(ViewModel?.IsHighlightDetectionEnabled ?? false))
                return L10n.L("highlight/status_off");
            // Detecting means recording or a running replay buffer. A positive count is put into
            // the localized template, so 3 highlights fill it with 3.
            if ((ViewModel?.IsRecording ?? false) || (ViewModel?.IsInstantReplayRunning ?? false))
            {
                return ViewModel!.HighlightCount <= 0
                    ? L10n.L("highlight/status_detecting_simple")
                    : string.Format(L10n.L("highlight/status_detecting_saved_only"), ViewModel.HighlightCount);
            }
            return L10n.L("highlight/standby_label");
        }
    }

    public SolidColorBrush HighlightStatusColor
    {
        get
        {
            // In director mode the brush is fixed whether or not detection is enabled.
            if (ViewModel?.IsDirectorMode == true) return new(Color.FromArgb(255, 0, 199, 199));
            if (!(ViewModel?.IsHighlightDetectionEnabled ?? false)) return new(Color.FromArgb(255, 142, 142, 147));
            return ((ViewModel?.IsRecording ?? false) || (ViewModel?.IsInstantReplayRunning ?? false))
                ? new(Color.FromArgb(255, 255, 204, 0))
                : new(Color.FromArgb(255, 255, 214, 102));
        }
    }

    /// <summary>
    /// The countdown is hidden in director mode and whenever its value is zero or less.
    /// </summary>
    public Visibility ExtendCountdownVisibility
        => ViewModel?.IsDirectorMode == true || (ViewModel?.HlExtendCountdown ?? 0) <= 0 ? Visibility.Collapsed : Visibility.Visible;

    public string HighlightButtonIcon
    {
        get
        {
            // Uses the same three states as the status text: off, detecting while recording or
            // replaying, and standby otherwise.
            if (!(ViewModel?.IsHighlightDetectionEnabled ?? false)) return "\uE734";
            return ((ViewModel?.IsRecording ?? false) || (ViewModel?.IsInstantReplayRunning ?? false))
                ? "\uE735" : "\uE7C6";
        }
    }

    public SolidColorBrush HighlightButtonForeground
    {
        get
        {
            if (!(ViewModel?.IsHighlightDetectionEnabled ?? false)) return new(Color.FromArgb(255, 142, 142, 147));
            return ((ViewModel?.IsRecording ?? false) || (ViewModel?.IsInstantReplayRunning ?? false))
                ? new(Color.FromArgb(255, 255, 204, 0))
                : new(Color.FromArgb(255, 255, 214, 102));
        }
    }

    /// <summary>
    /// The recording indicator is hidden in director mode even while IsRecording is true.
    /// </summary>
    public Visibility RecordingVisibility => ViewModel?.IsDirectorMode != true && (ViewModel?.IsRecording ?? false)
        ? Visibility.Visible : Visibility.Collapsed;
    public Visibility GameTimerVisibility => (ViewModel?.IsGameTimerRunning ?? false)
        ? Visibility.Visible : Visibility.Collapsed;

    public Visibility ReplayButtonVisibility => ViewModel?.RecordingMode == RecordingMode.SilentReplay ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Empty when there is no view model or no system monitor.
    /// </summary>
    public string HealthDetailText => ViewModel?.SystemMonitor is { } monitor ? $"{monitor.ThermalDisplay} · MEM {monitor.MemoryDisplay}" : "";
    /// <summary>
    /// A null view model makes the switch input null, which falls to the neutral default arm.
    /// </summary>
    public SolidColorBrush HealthGradeColor => ViewModel?.SystemMonitor.HealthGrade switch
    {
        HealthGrade.Excellent => new(Color.FromArgb(255, 52, 199, 89)),
        HealthGrade.Good => new(Color.FromArgb(255, 0, 122, 255)),
        HealthGrade.Fair => new(Color.FromArgb(255, 255, 149, 0)),
        HealthGrade.Poor => new(Color.FromArgb(255, 255, 59, 48)),
        _ => new(Color.FromArgb(255, 142, 142, 147)),
    };

    public string RecordIconGlyph => (ViewModel?.IsRecording ?? false) || (ViewModel?.IsStudioProgramRecording ?? false) ? "\uE71A" : "\uE7C8";
    /// <summary>
    /// Checked in order: studio program recording, director mode while idle, single-view recording
    /// (stop label), and otherwise the full-recording label.
    /// </summary>
    public string RecordButtonText => ViewModel?.IsStudioProgramRecording == true ? StudioText.Key("s_3637c2c9cc") : ViewModel?.IsDirectorMode == true ? StudioText.Key("s_c77a065075") : (ViewModel?.IsRecording ?? false) ? L10n.L("toolbar/stop") : L10n.L("toolbar/full_recording");

    public string PauseIconGlyph => (ViewModel?.IsRecordingPaused ?? false) ? "\uE768" : "\uE769";
    public string PauseButtonText => (ViewModel?.IsRecordingPaused ?? false) ? L10n.L("toolbar/resume") : L10n.L("toolbar/pause");
    /// <summary>
    /// Director mode uses studio strings; single-view mode uses the toolbar mute and unmute labels.
    /// </summary>
    public string MuteButtonText => ViewModel?.IsDirectorMode == true ? (ViewModel.IsAudioMuted ? StudioText.Key("s_880fb1826c") : StudioText.Key("s_25bed60a97")) : (ViewModel?.IsAudioMuted ?? false) ? L10n.L("toolbar/unmute") : L10n.L("toolbar/mute");

    public string Row3LeftIcon => ViewModel?.RecordingMode == RecordingMode.SilentReplay ? "\uE892" : (ViewModel?.IsRecordingPaused ?? false) ? "\uE768" : "\uE769";
    /// <summary>
    /// In silent replay the save label carries the buffer length in seconds, and unknown durations
    /// count as 15. Otherwise the label is resume only while recording and paused; in every other
    /// case it reads pause.
    /// </summary>
    public string Row3LeftText => ViewModel?.RecordingMode == RecordingMode.SilentReplay
               ? string.Format(L10n.L("toolbar/replay_save"), ViewModel.InstantReplay.Duration switch { ReplayDuration.Seconds15 => 15, ReplayDuration.Seconds30 => 30, ReplayDuration.Seconds60 => 60, _ => 15 })
               : (ViewModel?.IsRecording ?? false) ? ((ViewModel?.IsRecordingPaused ?? false) ? L10n.L("toolbar/resume") : L10n.L("toolbar/pause")) : L10n.L("toolbar/pause");
    public SolidColorBrush Row3LeftColor => ViewModel?.RecordingMode == RecordingMode.SilentReplay ? new(Color.FromArgb(255, 0, 199, 199)) : new(Color.FromArgb(255, 48, 165, 255));
    public string SwitchModeIcon => ViewModel?.RecordingMode == RecordingMode.FullRecording ? "\uE892" : "\uE7C8";
    public string SwitchModeText => ViewModel?.RecordingMode == RecordingMode.FullRecording ? L10n.L("toolbar/switch_to_replay") : L10n.L("toolbar/switch_to_recording");
    public SolidColorBrush SwitchModeColor => ViewModel?.RecordingMode == RecordingMode.FullRecording ? new(Color.FromArgb(255, 0, 199, 199)) : new(Color.FromArgb(255, 255, 59, 48));

    /// <summary>
    /// Values outside 0–3 use the same glyph as Auto.
    /// </summary>
    public string PinModeIcon => (ViewModel?.HudPinMode ?? 0) switch
    {
        0 => "\uE77A",  // Auto
        1 => "\uE718",  // Params only
        2 => "\uE840",  // Full screen
        3 => "\uED1A",  // Hidden
        _ => "\uE77A"
    };

    /// <summary>
    /// OnFitFillClick cycles these three scale modes, and any other value shows the fit glyph.
    /// </summary>
    public string FitFillIcon => (ViewModel?.PreviewScaleMode ?? 0) switch
    {
        0 => "\uE73F",
        1 => "\uE9A6",
        2 => "\uE740",
        _ => "\uE73F"
    };

    public string FitFillTooltip => (ViewModel?.PreviewScaleMode ?? 0) switch
    {
        0 => L10n.L("sidebar/scale_fit"),
        1 => L10n.L("sidebar/scale_fill"),
        2 => L10n.L("sidebar/scale_stretch"),
        _ => L10n.L("sidebar/scale_fit")
    };

    /// <summary>
    /// Hides the HUD according to the pin mode. It runs on timer ticks, and ToggleHud,
    /// ScheduleAutoHide and DismissFullscreenCommands also call it directly to hide at once.
    /// </summary>
    private void OnHideTimerTick(object? s, object? e)
    {
        // Stopped first so each schedule fires only once; any restart below is explicit.
        _hideTimer?.Stop();
        if (_isFullscreenMode)
        {
            // While the strip is in use, the handler restarts the 4-second timer and returns, so
            // the check repeats until interaction ends.
            if (FullscreenCommandsRoot.Visibility == Visibility.Visible &&
                (_hudHover || _fullscreenHover || _fullscreenMenuOpen || HasFullscreenKeyboardFocus()))
            {
                RestartFullscreenCommandTimer();
                return;
            }
            // Once the strip is collapsed, control falls through to the same pin-mode hiding used
            // outside fullscreen.
            FullscreenCommandsRoot.Visibility = Visibility.Collapsed;
        }
        // Mode 2 and any unknown value leave every element as it is.
        switch (ViewModel?.HudPinMode ?? 0)
        {
            case 0: // Auto: hide entire HUD
                HudRoot.Visibility = Visibility.Collapsed;
                CompactStatsView.Visibility = Visibility.Collapsed;
                EdgeIndicator.Visibility = Visibility.Collapsed;
                // The capsule is what remains to bring the HUD back, since pressing it calls
                // ShowFullHud.
                CalloutCapsule.Visibility = Visibility.Visible;
                _isHudVisible = false;
                break;
            case 1: // Params only: hide only resolution/FPS, show compact stats bar
                HudRoot.Visibility = Visibility.Collapsed;
                CalloutCapsule.Visibility = Visibility.Collapsed;
                EdgeIndicator.Visibility = Visibility.Collapsed;
                CompactStatsView.Visibility = Visibility.Visible;
                _isHudVisible = false;
                break;
            case 3: // Hidden: show only edge indicator arrow
                HudRoot.Visibility = Visibility.Collapsed;
                CompactStatsView.Visibility = Visibility.Collapsed;
                CalloutCapsule.Visibility = Visibility.Collapsed;
                EdgeIndicator.Visibility = Visibility.Visible;
                _isHudVisible = false;
                break;
            // Mode 2 Full screen: never auto-hides, ignore
        }
    }

    private void ScheduleAutoHide()
    {
        // No timer is started while the pointer is over the HUD or the strip, or while a
        // fullscreen menu is open.
        if (_hudHover || _fullscreenHover || _fullscreenMenuOpen) return;
        var mode = ViewModel?.HudPinMode ?? 0;
        if (mode == 2) return;
        if (mode == 3)
        {
            // Hidden mode has no delay; the hide runs at once.
            OnHideTimerTick(null, null);
            return;
        }
        _hideTimer?.Stop();
        // Mode 1 waits 2 seconds and Auto waits 4. The timer must already exist here, because it
        // is dereferenced without a null check.
        _hideTimer!.Interval = mode == 1 ? TimeSpan.FromSeconds(2) : TimeSpan.FromSeconds(4);
        _hideTimer.Start();
    }

    private void ShowFullHud()
    {
        // Stopping the timer means a pending hide cannot undo this show; callers that want
        // auto-hide schedule it again afterwards.
        _hideTimer?.Stop();
        if (_isFullscreenMode) FullscreenCommandsRoot.Visibility = Visibility.Visible;
        HudRoot.Visibility = Visibility.Visible;
        // Restores partial opacity, so a value set elsewhere does not linger.
        HudRoot.Opacity = 0.9;
        CalloutCapsule.Visibility = Visibility.Collapsed;
        CompactStatsView.Visibility = Visibility.Collapsed;
        EdgeIndicator.Visibility = Visibility.Collapsed;
        _isHudVisible = true;
    }

    /// <summary>
    /// Reapplies the pin mode from scratch, and SetFullscreenMode uses it after switching.
    /// </summary>
    private void UpdateHudVisibilityForPinMode()
    {
        var mode = ViewModel?.HudPinMode ?? 0;
        switch (mode)
        {
            case 0: // Auto: auto-fade after 4s
                ShowFullHud();
                ScheduleAutoHide();
                break;
            case 1: // Params only: auto-fade after 2s, resolution/FPS hidden
                ShowFullHud();
                ScheduleAutoHide();
                break;
            // Only the timer is stopped, so nothing already scheduled can hide the always-visible
            // HUD.
            case 2: // Full screen: always visible, no auto-hide
                _hideTimer?.Stop();
                ShowFullHud();
                break;
            case 3: // Hidden: fully hidden, only edge indicator
                _hideTimer?.Stop();
                // Sets the same state as the mode 3 hide path, so this mode looks the same whether
                // entered directly or through a tick.
                HudRoot.Visibility = Visibility.Collapsed;
                CompactStatsView.Visibility = Visibility.Collapsed;
                CalloutCapsule.Visibility = Visibility.Collapsed;
                EdgeIndicator.Visibility = Visibility.Visible;
                _isHudVisible = false;
                break;
        }
    }

    public void ToggleHud(bool fromKeyboard = false)
    {
        if (_isFullscreenMode)
        {
            // In fullscreen, a toggle first closes an open command strip and returns without
            // showing the HUD.
            if (DismissFullscreenCommands())
            {
                return;
            }
            ShowFullHud();
            FullscreenCommandsRoot.Visibility = Visibility.Visible;
            _fullscreenKeyboardMode = fromKeyboard;
            if (fromKeyboard)
            {
                // Keyboard entry focuses the first command for the current mode. If that button is
                // not visible, is disabled or refuses focus, focus goes to the exit button.
                var firstCommand = ViewModel?.IsDirectorMode == true ? FullscreenDirectorToolsButton : FullscreenStyleButton;
                if (firstCommand.Visibility != Visibility.Visible
                    || !firstCommand.IsEnabled
                    || !firstCommand.Focus(FocusState.Keyboard))
                {
                    FullscreenExitButton.Focus(FocusState.Keyboard);
                }
            }
            // Always 4 seconds, even in pin mode 2, where the tick only collapses the strip.
            RestartFullscreenCommandTimer();
            return;
        }
        if (_isHudVisible)
        {
            // Hides at once instead of waiting for the timer.
            OnHideTimerTick(null, null);
        }
        else
        {
            ShowFullHud();
            ScheduleAutoHide();
        }
    }

    public bool DismissFullscreenCommands()
    {
        // Returns false when there is nothing to dismiss, so ToggleHud goes on to show the HUD.
        if (!_isFullscreenMode || FullscreenCommandsRoot.Visibility != Visibility.Visible) return false;
        FullscreenCommandsRoot.Visibility = Visibility.Collapsed;
        // Also runs the pin-mode hiding at once, not only the strip collapse.
        OnHideTimerTick(null, null);
        return true;
    }

    private void RestartFullscreenCommandTimer()
    {
        // Uses a fixed 4 seconds whatever the pin mode, and does nothing when the timer has not
        // been created.
        _hideTimer?.Stop();
        if (_hideTimer is not null)
        {
            _hideTimer.Interval = TimeSpan.FromSeconds(4);
            _hideTimer.Start();
        }
    }

    private void OnFullscreenCommandsPointerEntered(object sender, PointerRoutedEventArgs e)
    {
        _fullscreenHover = true;
        _hideTimer?.Stop();
    }

    private void OnFullscreenCommandsPointerExited(object sender, PointerRoutedEventArgs e)
    {
        _fullscreenHover = false;
        // While a fullscreen menu is open, the timer stays stopped after the pointer leaves.
        if (!_fullscreenMenuOpen) RestartFullscreenCommandTimer();
    }

    private void OnFullscreenStyleClick(object sender, RoutedEventArgs e)
    {
        // The strip is dismissed before subscribers open the studio, so it does not stay over it.
        DismissFullscreenCommands();
        OpenLutStudioRequested?.Invoke();
    }

    private void OnCalloutPressed(object s, PointerRoutedEventArgs e)
    {
        ShowFullHud();
        // Marking the press handled stops it from routing on to ancestor elements.
        e.Handled = true;
    }
    private void OnCompactPressed(object s, PointerRoutedEventArgs e)
    {
        ShowFullHud();
        e.Handled = true;
    }

    public void SetFullscreenMode(bool fullscreen)
    {
        // Repeat calls with the same value do nothing. A real switch clears the hover, menu and
        // keyboard flags so fullscreen state does not leak across modes.
        if (_isFullscreenMode == fullscreen) return;
        _isFullscreenMode = fullscreen;
        _fullscreenHover = _fullscreenMenuOpen = _fullscreenKeyboardMode = false;
        _hideTimer?.Stop();
        // Once fullscreen starts, only show the minimal exit control. Full recording
        // details stay hidden until the user requests the HUD again.
        FullscreenCommandsRoot.Visibility = fullscreen ? Visibility.Visible : Visibility.Collapsed;
        // The pin mode is reapplied, then bindings are refreshed because
        // FullHudMonitoringVisibility and similar values depend on _isFullscreenMode without
        // notifying.
        UpdateHudVisibilityForPinMode();
        SafeUpdateBindings();
    }

    /// <summary>
    /// Before layout has run, ActualWidth and ActualHeight are 0, so fixed fallback sizes are used.
    /// </summary>
    private double HudWidth => HudRoot.ActualWidth > 0 ? HudRoot.ActualWidth : 250;
    private double HudHeight => HudRoot.ActualHeight > 0 ? HudRoot.ActualHeight : 340;

    private void OnHudDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // A double tap clears the translation, returning the HUD to its layout position.
        _translateTransform.X = 0;
        _translateTransform.Y = 0;
        e.Handled = true;
    }

    private void OnFitFillClick(object s, RoutedEventArgs e)
    {
        if (ViewModel is null) return;
        if (ViewModel.IsDirectorMode)
        {
            // Director mode shows a toast and leaves the scale mode unchanged.
            ViewModel.ShowToast(SingleViewToolScope);
            return;
        }
        // Cycles 0→1→2→0, then refreshes bindings so the icon and tooltip follow.
        ViewModel.PreviewScaleMode = (ViewModel.PreviewScaleMode + 1) % 3;
        SafeUpdateBindings();
    }
    private void OnReplayOrPauseClick(object s, RoutedEventArgs e)
    {
        if (ViewModel?.IsDirectorMode == true)
        {
            ViewModel.ShowToast(SingleViewToolScope);
            return;
        }
        // The same button saves the replay in silent replay mode and toggles pause otherwise.
        if (ViewModel?.RecordingMode == RecordingMode.SilentReplay) ViewModel.SaveReplayCommand.Execute(null);
        else ViewModel?.TogglePauseCommand.Execute(null);
    }

    private void OnOpenLutStudioClick(object s, RoutedEventArgs e)
    {
        if (s is Button btn) ShowLightStudioQuick(btn);
    }

    public void ShowLightStudioQuick(Button anchor)
    {
        // Nothing happens without a view model or in director mode; the entry is marked seen
        // before subscribers are notified.
        if (ViewModel is null || ViewModel.IsDirectorMode) return;
        ViewModel.MarkLightStudioSeen();
        OpenLutStudioRequested?.Invoke();
    }
    private void StopLockedLutMotion()
    {
        // Stops the storyboard, puts the transform's X offset back to 0 and drops both references,
        // so a second call does nothing further.
        _lockedLutStoryboard?.Stop();
        _lockedLutStoryboard = null;
        if (_lockedLutTransform is not null) _lockedLutTransform.X = 0;
        _lockedLutTransform = null;
    }
}

/*
 * Handles the HUD overlay's interaction: it drags the full HUD and the compact pill within the
 * control, snaps the HUD to edges on release, cycles pin mode, and forwards button clicks to
 * view-model commands. Fullscreen auto-hide depends on _fullscreenMenuOpen, _isFullscreenMode,
 * _isHudVisible and _hideTimer, which several handlers stop or restart. In director mode, pause,
 * save clip and refresh show a toast instead of running their command.
 */
using System;
using System.ComponentModel;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using SelvoNor.Models;

namespace SelvoNor.Controls;

public sealed partial class HudOverlay : UserControl, INotifyPropertyChanged
{
    private static readonly string[] SystemDisplayProperties =
    {
        "HealthGradeText", "HealthGradeColor", "CpuText", "CpuBrush", "MemoryText",
        "MemoryBrush", "ThermalText", "ThermalBrush", "OverLimitText", "OverLimitVisibility"
    };

    internal sealed partial record PreviewState(
        bool Director = false,
        bool Capturing = true,
        bool Recording = false,
        bool Finalizing = false,
        bool Paused = false,
        bool Muted = false,
        bool ReplayRunning = false,
        RecordingMode Mode = RecordingMode.FullRecording,
        bool HighlightOn = false,
        int HighlightCount = 0,
        bool Enhancement = false,
        bool VirtualCamera = false,
        string Format = "1920×1080 · 60",
        string RecDuration = "00:12:34",
        string GameTimer = "",
        float AudioLevel = 0.55f,
        double Cpu = 34,
        double Memory = 52,
        ThermalState Thermal = ThermalState.Normal,
        HealthGrade Health = HealthGrade.Excellent,
        int ReplaySeconds = 30);

    /// <summary>
    /// Walks up the visual parents and returns false at the first UIElement that is not Visible. An
    /// element that is Visible itself but sits inside a collapsed panel therefore reports false.
    /// </summary>
    private static bool IsVisibleInTree(FrameworkElement element)
    {
        DependencyObject cursor = element;
        while (cursor is UIElement current)
        {
            if (current.Visibility != Microsoft.UI.Xaml.Visibility.Visible)
                return false;
            cursor = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(cursor);
        }

        return true;
    }

    /// <summary>
    /// An open menu stops auto-hide so the HUD stays up. Closing restarts the timer only if the HUD
    /// is fullscreen and still visible.
    /// </summary>
    public void SetFullscreenMenuOpen(bool open)
    {
        _fullscreenMenuOpen = open;
        if (open)
            _hideTimer?.Stop();
        else if (_isFullscreenMode && _isHudVisible)
            RestartFullscreenCommandTimer();
    }

    /// <summary>
    /// Returns true only in keyboard mode when the focused element is HudRoot or one of its
    /// descendants. If nothing has focus, the cast yields null and the result is false.
    /// </summary>
    private bool HasFullscreenKeyboardFocus()
    {
        if (!_fullscreenKeyboardMode || XamlRoot == null)
            return false;

        DependencyObject cursor = FocusManager.GetFocusedElement(XamlRoot) as DependencyObject;
        while (cursor != null)
        {
            if (ReferenceEquals(cursor, HudRoot))
                return true;
            cursor = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(cursor);
        }

        return false;
    }

    /// <summary>
    /// Resets pin mode to 0 before showing the HUD. Marking the event handled keeps the press from
    /// reaching elements underneath.
    /// </summary>
    private void OnEdgeIndicatorPressed(object s, PointerRoutedEventArgs e)
    {
        if (ViewModel != null) ViewModel.HudPinMode = 0;
        ShowFullHud(); e.Handled = true;
    }

    public void NotifyFullscreenPointerActivity()
    {
        // Ignored while a menu is open, so ScheduleAutoHide cannot override the hold set by
        // SetFullscreenMenuOpen.
        if (!_isFullscreenMode || _fullscreenMenuOpen)
            return;
        ShowFullHud();
        ScheduleAutoHide();
    }

    private void OnManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
    {
        _translateTransform.X += e.Delta.Translation.X;
        _translateTransform.Y += e.Delta.Translation.Y;
        // Clamps after every delta so the HUD never leaves the bounds mid-drag, and stops the hide
        // timer so it cannot vanish while being dragged.
        ClampToBounds();
        e.Handled = true;
        _hideTimer?.Stop();
    }

    private void OnCompactManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
    {
        _compactTranslate.X += e.Delta.Translation.X;
        _compactTranslate.Y += e.Delta.Translation.Y;
        // Falls back to 1280×720 before layout gives a real size.
        double w = ActualWidth > 0 ? ActualWidth : 1280;
        double h = ActualHeight > 0 ? ActualHeight : 720;
        // X stays in [-(w-200), 0] and Y in [0, h-60]; with w=1280 the pill moves at most 1080
        // left of its origin.
        _compactTranslate.X = Math.Max(-(w - 200), Math.Min(0, _compactTranslate.X));
        _compactTranslate.Y = Math.Max(0, Math.Min(h - 60, _compactTranslate.Y));
        e.Handled = true;
    }

    private void OnManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
    {
        double w = ActualWidth > 0 ? ActualWidth : 1280;
        double h = ActualHeight > 0 ? ActualHeight : 720;
        double maxLeft = w - HudWidth - EdgePadding;
        double maxBottom = h - HudHeight - EdgePadding;

        // Within MagnetThreshold of the origin on either axis, the HUD snaps back to 0.
        if (Math.Abs(_translateTransform.X) < MagnetThreshold)
            _translateTransform.X = 0;
        // Near the far-left clamp limit (-maxLeft), the HUD snaps to -maxLeft + EdgePadding, which
        // is one padding closer to the origin than the limit.
        if (_translateTransform.X < -(maxLeft - MagnetThreshold))
            _translateTransform.X = -maxLeft + EdgePadding;
        if (Math.Abs(_translateTransform.Y) < MagnetThreshold)
            _translateTransform.Y = 0;
        // Near the bottom limit, the HUD snaps to maxBottom - EdgePadding, one padding above it.
        if (_translateTransform.Y > maxBottom - MagnetThreshold)
            _translateTransform.Y = maxBottom - EdgePadding;
        e.Handled = true;
    }

    private void ClampToBounds()
    {
        double w = ActualWidth > 0 ? ActualWidth : 1280;
        double h = ActualHeight > 0 ? ActualHeight : 720;
        double hudW = HudWidth;
        double hudH = HudHeight;
        double minLeft = -(w - hudW - EdgePadding);
        double maxBottom = h - hudH - EdgePadding;
        // X runs from minLeft to 0 and Y from 0 to maxBottom, so the HUD moves only left and down
        // from its origin while keeping EdgePadding clear of the far edges.
        _translateTransform.X = Math.Max(minLeft, Math.Min(0, _translateTransform.X));
        _translateTransform.Y = Math.Max(0, Math.Min(maxBottom, _translateTransform.Y));
    }

    private void OnPinModeClick(object s, RoutedEventArgs e)
    {
        if (ViewModel == null) return;
        // Cycles 0, 1, 2, 3 and back to 0.
        ViewModel.HudPinMode = (ViewModel.HudPinMode + 1) % 4;
    }

    private void OnScreenshotClick(object s, RoutedEventArgs e) { ViewModel?.TakeScreenshotCommand.Execute(null); }
    private void OnRecordClick(object s, RoutedEventArgs e) { ViewModel?.ToggleRecordingCommand.Execute(null); }
    private void OnMuteClick(object s, RoutedEventArgs e) { ViewModel?.ToggleMuteCommand.Execute(null); }
    private void OnHighlightClick(object s, RoutedEventArgs e) { ViewModel?.ToggleHighlightCommand.Execute(null); }
    private void OnPauseClick(object s, RoutedEventArgs e)
    {
        if (ViewModel?.IsDirectorMode ?? false)
        {
            ViewModel.ShowToast(SingleViewToolScope, null);
            return;
        }
        ViewModel?.TogglePauseCommand.Execute(null);
    }
    private void OnSaveClipClick(object s, RoutedEventArgs e)
    {
        if (ViewModel?.IsDirectorMode ?? false)
        {
            ViewModel.ShowToast(SingleViewToolScope, null);
            return;
        }
        // Saves the replay buffer when one is running, otherwise marks a highlight while
        // recording; if neither is active, the click does nothing.
        if (ViewModel?.IsInstantReplayRunning ?? false)
            ViewModel.SaveReplayCommand.Execute(null);
        else if (ViewModel?.IsRecording ?? false)
            ViewModel.MarkHighlightCommand.Execute(null);
    }
    private void OnSwitchModeClick(object s, RoutedEventArgs e) { ViewModel?.SwitchRecordingModeCommand.Execute(null); }
    private void OnRefreshClick(object s, RoutedEventArgs e)
    {
        if (ViewModel?.IsDirectorMode ?? false)
        {
            ViewModel.ShowToast(SingleViewToolScope, null);
            return;
        }
        ViewModel?.ForceReconnectCommand.Execute(null);
    }

    private void NudgeLockedLut(Button anchor)
    {
        // Stops any earlier shake first so repeated clicks don't stack animations.
        StopLockedLutMotion();
        // Returns when reduce motion is on, and also when ViewModel is null, since null != false.
        if (ViewModel?.EffectiveReduceMotion != false)
            return;

        // Reuses an existing TranslateTransform or installs a new one so the animation has a
        // target.
        var transform = anchor.RenderTransform as TranslateTransform ?? new TranslateTransform();
        anchor.RenderTransform = transform;
        // A 320 ms horizontal shake through -6, 6 and -4 px that ends at rest at 0.
        var shake = new DoubleAnimationUsingKeyFrames
        {
            Duration = TimeSpan.FromMilliseconds(320),
            KeyFrames =
            {
                new LinearDoubleKeyFrame { KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(60)), Value = -6 },
                new LinearDoubleKeyFrame { KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(140)), Value = 6 },
                new LinearDoubleKeyFrame { KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(220)), Value = -4 },
                new LinearDoubleKeyFrame { KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(320)), Value = 0 }
            }
        };
        Storyboard.SetTarget(shake, transform);
        Storyboard.SetTargetProperty(shake, "X");
        var board = new Storyboard();
        board.Children.Add(shake);
        // Kept so StopLockedLutMotion can halt this shake later.
        _lockedLutTransform = transform;
        _lockedLutStoryboard = board;
        board.Begin();
    }

    private void OnExitGameModeClick(object s, RoutedEventArgs e) { ViewModel?.ToggleGameModeCommand.Execute(null); }
}

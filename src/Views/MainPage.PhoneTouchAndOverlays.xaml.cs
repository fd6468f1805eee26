/*
 * Turns pointer input on the preview into control of a connected phone, and also drives several
 * page overlays: the fullscreen cursor auto-hide, the countdown, the badge, the disconnected
 * panel, the guide dots, the fullscreen nudge animation and the optional update dialog. Touch
 * takes one of two paths. When the active phone control reports DevicePrepared, a press-to-release
 * pair becomes one gesture in normalized coordinates, timed from _phoneGestureStartedAt. Otherwise
 * each event is sent at once as a raw touch in video pixels. Cursor hiding shares _cursorHidden
 * and _cursorHideCalls, so each hide must be undone by exactly one restore.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using SelvoNor.CoreLogic;
using SelvoNor.Controls;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using WinUIEllipse = Microsoft.UI.Xaml.Shapes.Ellipse;
using Windows.Foundation;
using Windows.Graphics;

namespace SelvoNor.Views;

public sealed partial class MainPage : Microsoft.UI.Xaml.Controls.Page
{
    private void OnPhonePreviewPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // In director mode, or with no phone control, the event is left unhandled so other
        // handlers still get it.
        if (ViewModel.IsDirectorMode || !HasPhonePreviewControl)
            return;

        if (ActiveSingleViewPhoneControl.DevicePrepared)
        {
            // The start point is read and cleared before anything else, so a second release with
            // no new start sends no gesture.
            Point? gestureStart = _phoneGestureStart;
            _phoneGestureStart = null;
            PreviewStage.ReleasePointerCapture(e.Pointer);
            if (_isPointerOverPreview)
                EnsurePhoneControlCursor(false);
            if (gestureStart.HasValue
                && TryNormalizePhonePoint(
                    e.GetCurrentPoint(PreviewStage).Position,
                    out Point gestureEnd))
            {
                Point start = gestureStart.Value;
                // Duration runs from the stored start time to now; SendManagedPhoneGesture passes
                // it on in seconds.
                TimeSpan duration = DateTimeOffset.UtcNow - _phoneGestureStartedAt;
                SendManagedPhoneGesture(start, gestureEnd, duration);
            }
            e.Handled = true;
            return;
        }

        // Action 1 is what both release and cancel send; SendPhonePreviewTouch gives it zero
        // pressure.
        SendPhonePreviewTouch(
            1,
            e.GetCurrentPoint(PreviewStage));
        PreviewStage.ReleasePointerCapture(e.Pointer);
        if (_isPointerOverPreview)
            EnsurePhoneControlCursor(false);
        e.Handled = true;
    }

    private void OnPhonePreviewPointerCanceled(object sender, PointerRoutedEventArgs e)
    {
        if (ViewModel.IsDirectorMode || !HasPhonePreviewControl)
            return;

        if (ActiveSingleViewPhoneControl.DevicePrepared)
        {
            // A canceled pointer drops the pending gesture start without sending anything.
            _phoneGestureStart = null;
            PreviewStage.ReleasePointerCapture(e.Pointer);
            if (_isPointerOverPreview)
                EnsurePhoneControlCursor(false);
            e.Handled = true;
            return;
        }

        SendPhonePreviewTouch(
            1,
            e.GetCurrentPoint(PreviewStage));
        PreviewStage.ReleasePointerCapture(e.Pointer);
        if (_isPointerOverPreview)
            EnsurePhoneControlCursor(false);
        e.Handled = true;
    }

    /// <summary>
    /// Sends one raw touch to the phone source. Preview coordinates are mapped through the current
    /// scale mode and mirroring into video pixels. It returns quietly when the video or stage size
    /// is unknown or the point falls outside the mapped video.
    /// </summary>
    private async void SendPhonePreviewTouch(
        byte action,
        Microsoft.UI.Input.PointerPoint point)
    {
        var capture = ViewModel.CaptureService;
        int videoWidth = capture.CurrentWidth;
        int videoHeight = capture.CurrentHeight;
        if (videoWidth <= 0 || videoHeight <= 0
            || PreviewStage.ActualWidth <= 0
            || PreviewStage.ActualHeight <= 0)
            return;

        if (!PreviewCoordinateMapper.TryMapNormalized(
                ViewModel.PreviewScaleMode,
                PreviewStage.ActualWidth,
                PreviewStage.ActualHeight,
                videoWidth,
                videoHeight,
                point.Position.X,
                point.Position.Y,
                ViewModel.IsMirrored,
                out double normalizedX,
                out double normalizedY))
            return;

        uint devicePointerId = point.PointerId;
        // Clamping keeps the edge inside the frame: normalizedX 1.0 with width 1080 gives 1080,
        // which is clamped to 1079.
        uint videoX = (uint)Math.Clamp(normalizedX * videoWidth, 0, videoWidth - 1);
        uint videoY = (uint)Math.Clamp(normalizedY * videoHeight, 0, videoHeight - 1);
        // Pressure has a floor of 0.5 for any action other than 1: a reading of 0.3 becomes 0.5 ×
        // 65535 = 32767, and 1.0 gives 65535.
        ushort pressure = (ushort)Math.Clamp(
            (int)((action == 1
                ? 0f
                : Math.Max(point.Properties.Pressure, 0.5f)) * 65535f),
            0,
            ushort.MaxValue);
        try
        {
            // The frame size is capped at ushort range, so a width of 70000 is sent as 65535.
            await capture.PhoneSourceService.SendTouchAsync(
                action,
                devicePointerId,
                videoX,
                videoY,
                (ushort)Math.Min(videoWidth, ushort.MaxValue),
                (ushort)Math.Min(videoHeight, ushort.MaxValue),
                pressure);
        }
        catch (Exception ex)
        {
            // Being async void, this method must catch failures itself, or they would escape to
            // the UI thread.
            Logger.Error(
                "AndroidPhoneSource",
                ex,
                "Preview touch injection failed");
        }
    }

    /// <summary>
    /// Maps a stage point to normalized coordinates. The single-link program presentation's
    /// transform is preferred when there is one. Otherwise it uses the phone source's video size,
    /// taking the capture size for any dimension that is zero or negative, together with the
    /// preview scale mode and mirroring.
    /// </summary>
    private bool TryNormalizePhonePoint(Point point, out Point normalized)
    {
        normalized = default;
        if (StudioWindow.TryGetSingleLinkProgramPresentation(
                ViewModel,
                out SingleLinkProgramPresentation presentation))
        {
            if (!SingleLinkProgramCoordinateMapper.TryMapNormalized(
                    presentation.Transform,
                    PreviewStage.ActualWidth,
                    PreviewStage.ActualHeight,
                    point.X,
                    point.Y,
                    out double ckX,
                    out double ckY))
                return false;
            normalized = new Point(ckX, ckY);
            return true;
        }

        SelvoNor.Services.AndroidPhoneSourceService source = ActiveSingleViewPhoneSource;
        var videoSize = source.VideoSize;
        int videoWidth = videoSize.Item1 > 0
            ? videoSize.Item1
            : ViewModel.CaptureService.CurrentWidth;
        int videoHeight = videoSize.Item2 > 0
            ? videoSize.Item2
            : ViewModel.CaptureService.CurrentHeight;
        if (videoWidth <= 0 || videoHeight <= 0
            || PreviewStage.ActualWidth <= 0
            || PreviewStage.ActualHeight <= 0
            || !PreviewCoordinateMapper.TryMapNormalized(
                ViewModel.PreviewScaleMode,
                PreviewStage.ActualWidth,
                PreviewStage.ActualHeight,
                videoWidth,
                videoHeight,
                point.X,
                point.Y,
                ViewModel.IsMirrored,
                out double normalizedX,
                out double normalizedY))
            return false;
        normalized = new Point(normalizedX, normalizedY);
        return true;
    }

    /// <summary>
    /// Runs a managed gesture on the active phone control from normalized start and end points.
    /// Errors become toasts and are never rethrown.
    /// </summary>
    private async void SendManagedPhoneGesture(
        Point start,
        Point end,
        TimeSpan duration)
    {
        try
        {
            await ActiveSingleViewPhoneControl.ManualGestureAsync(
                start.X,
                start.Y,
                end.X,
                end.Y,
                duration.TotalSeconds);
        }
        catch (UnauthorizedAccessException ex)
        {
            // The exception message is used as a localization key with dots turned into slashes,
            // so "a.b" looks up "a/b".
            ViewModel.ShowToast(L10n.L(ex.Message.Replace('.', '/')));
        }
        catch (Exception ex)
        {
            ViewModel.ShowToast(L10n.L("android_source/control_failed"));
            // Only the exception's type name is logged, wrapped in a new
            // InvalidOperationException, so the original message and stack are not written.
            Logger.Error(
                "PhoneControl",
                new InvalidOperationException(ex.GetType().Name),
                "Preview gesture failed");
        }
    }

    /// <summary>
    /// In game mode this returns false without asking the HUD overlay.
    /// </summary>
    public bool DismissFullscreenCommands()
        => !ViewModel.IsGameMode && HudOverlay.DismissFullscreenCommands();

    private void OnPreviewTapped(object sender, TappedRoutedEventArgs e)
    {
        if (!ViewModel.IsGameMode)
            return;
        HudOverlay.ToggleHud(false);
    }

    private void HideCursor()
    {
        // The guard keeps hides from stacking, because ShowCursorIfHidden restores only the count
        // saved from a single Hide call.
        if (_cursorHidden)
            return;
        _cursorHideCalls = CursorDisplayCounter.Hide(ShowCursor);
        _cursorHidden = true;
    }

    private void RestartFullscreenCursorHideTimer()
    {
        // Auto-hide runs only in game mode and never while USB phone control is active.
        if (!ViewModel.IsGameMode || HasUsbPhoneControl)
            return;
        if (_cursorHideTimer == null)
        {
            // The timer is created once and reused. Its Tick stops it, so each restart hides the
            // cursor at most once, three seconds after the last restart.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            _cursorHideTimer = timer;
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                // Game mode and USB control are checked again on Tick, since either may have
                // changed during the three-second wait.
                if (_cursorHideTimer != timer || !ViewModel.IsGameMode || HasUsbPhoneControl)
                    return;
                HideCursor();
            };
        }
        // Stopping before starting resets the three-second interval, so each call pushes the hide
        // further back.
        _cursorHideTimer.Stop();
        _cursorHideTimer.Start();
    }

    private void ShowCursorIfHidden()
    {
        if (!_cursorHidden)
            return;
        // The saved call count is passed back so the restore balances the earlier hide.
        CursorDisplayCounter.Restore(ShowCursor, _cursorHideCalls);
        _cursorHideCalls = 0;
        _cursorHidden = false;
    }

    // ================================================================
    // Countdown overlay
    // ================================================================

    public async Task ShowCountdownAsync()
    {
        CountdownOverlay.Visibility = Visibility.Visible;
        CountdownOverlay.Opacity = 1;

        // Shows 3, 2, 1. Each number is held at full opacity for 700 ms, then at half opacity for
        // 300 ms, so the whole countdown takes about three seconds before the overlay collapses.
        for (int i = 3; i >= 1; i--)
        {
            CountdownText.Text = i.ToString();
            CountdownOverlay.Opacity = 1;
            await Task.Delay(700);
            // Fade between numbers
            CountdownOverlay.Opacity = 0.5;
            await Task.Delay(300);
        }

        CountdownOverlay.Visibility = Visibility.Collapsed;
    }

    // ================================================================
    // BrandBadge
    // ================================================================

    public Visibility BrandBadgeVisibility =>
        !IsSimpleLayout && ViewModel.HasVerifiedPririliaDevice
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Sets the badge text whenever the text block exists. Icon and text colours follow the
    /// verified state only when the icon exists too, and both get the same brush.
    /// </summary>
    private void UpdateBrandBadge()
    {
        if (BrandBadgeTextBlock == null) return;
        BrandBadgeTextBlock.Text = L10n.L("brand/verified");
        if (BrandBadgeIcon != null)
        {
            bool verified = ViewModel.HasVerifiedPririliaDevice;
            BrandBadgeIcon.Glyph = verified ? "\uE73E" : "\uE72E";
            var brush = new SolidColorBrush(verified
                ? Windows.UI.Color.FromArgb(255, 76, 175, 80)
                : Windows.UI.Color.FromArgb(255, 255, 152, 0));
            BrandBadgeIcon.Foreground = brush;
            BrandBadgeTextBlock.Foreground = brush;
        }
    }

    private void OnBrandBadgeClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Navigation to the Pro destination happens only while the page content is attached to a
        // XamlRoot.
        if (Content.XamlRoot is not null)
            App.MainWindow?.RequestDesktopNavigation(
                DesktopNavigationDestination.Pro);
    }

    private void OnProPlansClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (Content.XamlRoot is null) return;
        App.MainWindow?.RequestDesktopNavigation(
            DesktopNavigationDestination.Pro);
    }

    /// <summary>
    /// A null or empty badge string hides the tier badge.
    /// </summary>
    public Visibility TierBadgeVisibility(string badge) =>
        string.IsNullOrEmpty(badge) ? Visibility.Collapsed : Visibility.Visible;

    private void OnMembershipGateTipAction()
    {
        // A toast shown with its own action (ShowActionToast) runs that action; a gate notice opens the plans.
        if (ViewModel.TakeToastAction(ActualTheme)) return;
        // A returned target tier is passed on, so the plans page can open on that tier. With no
        // tier, nothing happens.
        if (ViewModel.TakeMembershipGateTipAction() is { } targetTier)
        {
            App.MainWindow?.RequestDesktopNavigation(
                DesktopNavigationDestination.Pro, null, null, false, targetTier);
        }
    }

    // ================================================================
    // Device disconnected overlay
    // ================================================================

    private void UpdateDisconnectedOverlay()
    {
        // The preview panel is told about both states, but the texts are written only when
        // showing, and any toast is dismissed then so it does not cover the overlay.
        bool show = ViewModel.IsDeviceDisconnected;
        PreviewPanel?.SetDisconnectedState(show);
        if (show)
            ViewModel.DismissToast();
        if (show)
        {
            DisconnectedTitle.Text = L10n.L("device/disconnected");
            DisconnectedMessage.Text = L10n.L("windows/capture/disconnected_hint");
            DisconnectedHint.Text = L10n.L("status/waiting_device");
            if (RescanButtonText != null)
                RescanButtonText.Text = L10n.L("device/rescan");
        }
    }

    // ================================================================
    // Cursor guide dots
    // ================================================================

    private void UpdateGuideDots()
    {
        if (GuideDot0 == null)
            return;

        // The active dot uses the app's ScreenshotBrush resource. A step outside 0–2 leaves all
        // three dots inactive.
        var active = (Brush)Application.Current.Resources["ScreenshotBrush"];
        var inactive = new SolidColorBrush(
            Windows.UI.Color.FromArgb(80, 128, 128, 128));

        int step = ViewModel.HighlightGuideStep;
        GuideDot0.Fill = step == 0 ? active : inactive;
        GuideDot1.Fill = step == 1 ? active : inactive;
        GuideDot2.Fill = step == 2 ? active : inactive;
    }

    private void OnGuideActionClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Steps 0 and 1 advance the guide; step 2 or higher completes it.
        if (ViewModel.HighlightGuideStep < 2)
            ViewModel.AdvanceHighlightGuideCommand.Execute(null);
        else
            ViewModel.CompleteHighlightGuideCommand.Execute(null);
    }

    // ================================================================
    // Fullscreen nudge animation
    // ================================================================

    private void AnimateFullscreenNudge(bool show)
    {
        // Any running nudge is stopped and the scale reset to 1 first, so a new call never starts
        // from a half-scaled state.
        _fullscreenNudgeStoryboard?.Stop();
        _fullscreenNudgeStoryboard = null;

        if (FullscreenNudgeScale == null)
            return;

        FullscreenNudgeScale.ScaleX = 1;
        FullscreenNudgeScale.ScaleY = 1;

        // With reduced motion, the reset scale is the final state and no animation runs.
        if (ViewModel.EffectiveReduceMotion)
            return;

        var storyboard = new Storyboard();

        // Showing scales to 1.15 over 400 ms, auto-reverses and repeats 5 times, which is 5 × 800
        // ms = 4 s of pulsing. Hiding animates to 1.0 once over 200 ms.
        var animX = new DoubleAnimation
        {
            To = show ? 1.15 : 1.0,
            Duration = new Duration(TimeSpan.FromMilliseconds(show ? 400 : 200)),
            AutoReverse = show,
            RepeatBehavior = show ? new RepeatBehavior(5) : new RepeatBehavior(1),
            EasingFunction = new SineEase(),
        };
        Storyboard.SetTarget(animX, FullscreenNudgeScale);
        Storyboard.SetTargetProperty(animX, "ScaleX");
        storyboard.Children.Add(animX);

        var animY = new DoubleAnimation
        {
            To = show ? 1.15 : 1.0,
            Duration = new Duration(TimeSpan.FromMilliseconds(show ? 400 : 200)),
            AutoReverse = show,
            RepeatBehavior = show ? new RepeatBehavior(5) : new RepeatBehavior(1),
            EasingFunction = new SineEase(),
        };
        Storyboard.SetTarget(animY, FullscreenNudgeScale);
        Storyboard.SetTargetProperty(animY, "ScaleY");
        storyboard.Children.Add(animY);

        // The storyboard is kept so the next call can stop it.
        _fullscreenNudgeStoryboard = storyboard;
        storyboard.Begin();
    }

    private async Task ShowOptionalUpdateDialogAsync(string version, string url)
    {
        try
        {
            var xamlRoot = Content?.XamlRoot;

            // With no XamlRoot the dialog cannot be shown, so the call is logged and skipped.
            if (xamlRoot == null)
            {
                Logger.Log("MainPage", "ShowOptionalUpdate: XamlRoot null, skipping");
                return;
            }

            // Release notes are added under their own heading only when they are not blank.
            var result = await DialogHelper.ShowAsync(new ContentDialog
            {
                Title = string.Format(L10n.L("update/available"), version),
                Content = string.IsNullOrWhiteSpace(ViewModel.UpdateReleaseNotes)
                    ? L10n.L("update/dialog_message")
                    : $"{L10n.L("update/dialog_message")}\n\n{L10n.L("update/release_notes")}\n{ViewModel.UpdateReleaseNotes}",
                PrimaryButtonText = L10n.L("update/dialog_confirm"),
                CloseButtonText = L10n.L("update/dialog_later"),
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = xamlRoot,
            });
            if (result == ContentDialogResult.Primary)
            {
                // In preview mode the URL is opened only if it parses as absolute; otherwise null
                // is passed. Outside preview mode an in-app update is triggered, but not forced or
                // auto-started.
                if (ViewModel.IsUpdatePreviewMode)
                    await ViewModel.TryOpenUpdatePageAsync(
                        Uri.TryCreate(url, UriKind.Absolute, out var previewUrl) ? previewUrl : null);
                else
                    await ViewModel.TriggerInAppUpdateAsync(force: false, autoStart: false);
            }
        }
        catch (Exception ex)
        {
            // Any failure in showing the dialog or acting on it is logged and not rethrown.
            Logger.Error("MainPage", ex, "ShowOptionalUpdateDialogAsync");
        }
    }
}

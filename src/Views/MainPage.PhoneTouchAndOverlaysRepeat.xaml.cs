/*
 * Forwards pointer input on the preview stage to a connected phone and drives the page's overlays.
 * When the phone control reports DevicePrepared, a press-to-release stroke is sent as one gesture
 * between two normalized points. Otherwise each release or cancel is sent as a raw touch in the
 * capture's pixel space. In game mode the cursor hides after three idle seconds. The rest
 * refreshes overlays from view-model state: a countdown, a brand badge, a disconnected overlay,
 * highlight-guide dots, a fullscreen nudge animation and an optional update dialog. The gesture
 * start point and the cursor-hide flag and count are shared across these handlers.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Controls;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Services.DeviceMonitors;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Content;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.System;
using Windows.UI.Core;

namespace SelvoNor.Views
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Ends a phone stroke. Director mode or no phone preview control lets the event pass
        /// unhandled. Otherwise pointer capture is released and the cursor reset before sending, so
        /// the stage is not left holding the pointer if sending fails.
        /// </summary>
        private void OnPhonePreviewPointerReleased(object sender, PointerRoutedEventArgs e)
        {
            if (ViewModel.IsDirectorMode || !HasPhonePreviewControl) return;
            if (ActiveSingleViewPhoneControl.DevicePrepared)
            {
                // The stored start is read and cleared in one step, so a later release with no new
                // start point sends no gesture.
                var started = _phoneGestureStart; _phoneGestureStart = null;
                PreviewStage.ReleasePointerCapture(e.Pointer);
                if (_isPointerOverPreview) EnsurePhoneControlCursor(false);
                // A gesture is sent only when a start was recorded and the release point maps into
                // the picture. The duration runs from the recorded start time to now.
                if (started is Point a &&
                    TryNormalizePhonePoint(e.GetCurrentPoint(PreviewStage).Position, out var b))
                    SendManagedPhoneGesture(a, b, DateTimeOffset.UtcNow - _phoneGestureStartedAt);
                e.Handled = true; return;
            }
            // In raw mode action 1 is sent with zero pressure. The pointer position still goes
            // through the same mapping and clamping.
            SendPhonePreviewTouch(1, e.GetCurrentPoint(PreviewStage));
            PreviewStage.ReleasePointerCapture(e.Pointer);
            if (_isPointerOverPreview) EnsurePhoneControlCursor(false);
            e.Handled = true;
        }

        /// <summary>
        /// A cancel sends no gesture, because it just drops the pending start. In raw mode it still
        /// sends action 1, so the device is not left with a touch held down.
        /// </summary>
        private void OnPhonePreviewPointerCanceled(object sender, PointerRoutedEventArgs e)
        {
            if (ViewModel.IsDirectorMode || !HasPhonePreviewControl) return;
            if (ActiveSingleViewPhoneControl.DevicePrepared)
            {
                _phoneGestureStart = null;
                PreviewStage.ReleasePointerCapture(e.Pointer);
                if (_isPointerOverPreview) EnsurePhoneControlCursor(false);
                e.Handled = true; return;
            }
            SendPhonePreviewTouch(1, e.GetCurrentPoint(PreviewStage));
            PreviewStage.ReleasePointerCapture(e.Pointer);
            if (_isPointerOverPreview) EnsurePhoneControlCursor(false);
            e.Handled = true;
        }

        /// <summary>
        /// Maps a stage point to capture pixels and sends it with a pressure value. The method is
        /// async void and fire-and-forget: send errors are logged here and never reach the pointer
        /// handler.
        /// </summary>
        private async void SendPhonePreviewTouch(byte action, PointerPoint point)
        {
            var capture = ViewModel.CaptureService;
            int width = capture.CurrentWidth, height = capture.CurrentHeight;
            // A zero-sized capture or stage gives no usable mapping, so the touch is dropped.
            if (width <= 0 || height <= 0 ||
                PreviewStage.ActualWidth <= 0 || PreviewStage.ActualHeight <= 0)
                return;
            // The mapper returns 0–1 coordinates that account for scale mode and mirroring. A
            // false result, for example a point in letterbox bars, drops the touch.
            if (!PreviewCoordinateMapper.TryMapNormalized(
                    ViewModel.PreviewScaleMode,
                    PreviewStage.ActualWidth, PreviewStage.ActualHeight,
                    width, height,
                    point.Position.X, point.Position.Y,
                    ViewModel.IsMirrored,
                    out var nx, out var ny))
                return;
            // The value is clamped to the last pixel, so nx = 1.0 on a 1080-wide source gives 1079
            // rather than 1080. nx = 0.5 gives 540.
            uint x = (uint)Math.Clamp(nx * width, 0, width - 1);
            uint y = (uint)Math.Clamp(ny * height, 0, height - 1);
            // Action 1 always sends 0. Other actions send at least half pressure: a reported 0.3
            // becomes 0.5 × 65535 = 32767, and 1.0 gives 65535.
            ushort pressure = (ushort)Math.Clamp(
                (int)((action == 1 ? 0f : Math.Max(point.Properties.Pressure, 0.5f)) * 65535f),
                0, 65535);
            try
            {
                // Width and height are capped at 65535 to fit the ushort fields.
                await capture.PhoneSourceService.SendTouchAsync(
                    action, point.PointerId, x, y,
                    (ushort)Math.Min(width, 65535), (ushort)Math.Min(height, 65535),
                    pressure);
            }
            catch (Exception ex)
            {
                Logger.Error("AndroidPhoneSource", ex, "Preview touch injection failed");
            }
        }

        /// <summary>
        /// Produces 0–1 coordinates for gesture mode and returns false when the point cannot be
        /// mapped.
        /// </summary>
        private bool TryNormalizePhonePoint(Point point, out Point normalized)
        {
            normalized = default;
            // When a single-link program presentation is active, its transform takes priority over
            // the scale-mode mapping below.
            if (StudioWindow.TryGetSingleLinkProgramPresentation(
                    ViewModel, out var presentation))
            {
                if (!SingleLinkProgramCoordinateMapper.TryMapNormalized(
                        presentation.Transform,
                        PreviewStage.ActualWidth, PreviewStage.ActualHeight,
                        point.X, point.Y,
                        out var programX, out var programY))
                    return false;
                normalized = new Point(programX, programY);
                return true;
            }
            // The phone source's own video size is preferred. Either dimension falls back to the
            // capture size when it is not positive.
            var (sourceW, sourceH) = ActiveSingleViewPhoneSource.VideoSize;
            int width = sourceW > 0 ? sourceW : ViewModel.CaptureService.CurrentWidth;
            int height = sourceH > 0 ? sourceH : ViewModel.CaptureService.CurrentHeight;
            if (width <= 0 || height <= 0 ||
                PreviewStage.ActualWidth <= 0 || PreviewStage.ActualHeight <= 0)
                return false;
            if (!PreviewCoordinateMapper.TryMapNormalized(
                    ViewModel.PreviewScaleMode,
                    PreviewStage.ActualWidth, PreviewStage.ActualHeight,
                    width, height,
                    point.X, point.Y,
                    ViewModel.IsMirrored,
                    out var normalizedX, out var normalizedY))
                return false;
            normalized = new Point(normalizedX, normalizedY);
            return true;
        }

        /// <summary>
        /// Runs the gesture as fire-and-forget. An UnauthorizedAccessException's message, with dots
        /// turned into slashes, is used as a localization key for the toast. Any other failure
        /// shows a generic toast and logs only the exception type name.
        /// </summary>
        private async void SendManagedPhoneGesture(Point start, Point end, TimeSpan duration)
        {
            try { await ActiveSingleViewPhoneControl.ManualGestureAsync(start.X, start.Y, end.X, end.Y, duration.TotalSeconds); }
            catch (UnauthorizedAccessException ex) { ViewModel.ShowToast(L10n.L(ex.Message.Replace('.', '/'))); }
            catch (Exception ex) { ViewModel.ShowToast(L10n.L("android_source/control_failed")); Logger.Error("PhoneControl", new InvalidOperationException(ex.GetType().Name), "Preview gesture failed"); }
        }

        /// <summary>
        /// A tap toggles the HUD only in game mode.
        /// </summary>
        private void OnPreviewTapped(object sender, TappedRoutedEventArgs e)
        {
            if (!ViewModel.IsGameMode) return;
            HudOverlay.ToggleHud(false);
        }

        /// <summary>
        /// Guarded by _cursorHidden, so repeated calls hide the cursor once. The value returned by
        /// Hide is kept for Restore.
        /// </summary>
        private void HideCursor()
        {
            if (!_cursorHidden)
            {
                _cursorHideCalls = CursorDisplayCounter.Hide(ShowCursor);
                _cursorHidden = true;
            }
        }

        /// <summary>
        /// Restarts a three-second idle countdown before hiding the cursor. It does nothing outside
        /// game mode or while USB phone control is active.
        /// </summary>
        private void RestartFullscreenCursorHideTimer()
        {
            if (!ViewModel.IsGameMode || HasUsbPhoneControl) return;
            if (_cursorHideTimer == null)
            {
                // The timer is created lazily once and then reused. Stop followed by Start below
                // resets the countdown on every call.
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                _cursorHideTimer = timer;
                timer.Tick += (_, _) =>
                {
                    // A tick first stops the timer so it fires once per restart. It then checks
                    // that this timer is still the current one and that the mode conditions still
                    // hold, since they may have changed during the wait.
                    timer.Stop();
                    if (_cursorHideTimer != timer ||
                        !ViewModel.IsGameMode || HasUsbPhoneControl) return;
                    HideCursor();
                };
            }
            _cursorHideTimer.Stop();
            _cursorHideTimer.Start();
        }

        /// <summary>
        /// Hands the count saved by HideCursor back to Restore, then resets the count and flag so
        /// the next hide starts fresh.
        /// </summary>
        private void ShowCursorIfHidden()
        {
            if (_cursorHidden)
            {
                CursorDisplayCounter.Restore(ShowCursor, _cursorHideCalls);
                _cursorHideCalls = 0;
                _cursorHidden = false;
            }
        }

        public async Task ShowCountdownAsync()
        {
            CountdownOverlay.Visibility = Visibility.Visible;
            CountdownOverlay.Opacity = 1;
            // Shows 3, 2 and 1, each at full opacity for 700 ms and then at half opacity for 300
            // ms, so the countdown lasts about three seconds before collapsing.
            for (int i = 3; i >= 1; i--)
            {
                CountdownText.Text = i.ToString();
                CountdownOverlay.Opacity = 1;
                await Task.Delay(700);
                CountdownOverlay.Opacity = 0.5;
                await Task.Delay(300);
            }
            CountdownOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The badge is hidden in the simple layout or when the view model reports no verified
        /// device.
        /// </summary>
        public Visibility BrandBadgeVisibility
        {
            get
            {
                if (IsSimpleLayout || !ViewModel.HasVerifiedPririliaDevice)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Refreshes the badge text, glyph and one shared foreground brush. Verified and unverified
        /// states each get their own glyph and color.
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

        /// <summary>
        /// Navigation is requested only while the page content has a XamlRoot, meaning it is
        /// attached to a window.
        /// </summary>
        private void OnBrandBadgeClick(object sender, RoutedEventArgs e)
        {
            if (this.Content.XamlRoot != null)
            {
                App.MainWindow?.RequestDesktopNavigation(
                    DesktopNavigationDestination.Pro);
            }
        }

        private void OnProPlansClick(object sender, RoutedEventArgs e)
        {
            if (this.Content.XamlRoot == null) return;
            App.MainWindow?.RequestDesktopNavigation(
                DesktopNavigationDestination.Pro);
        }

        public Visibility TierBadgeVisibility(string badge)
            => string.IsNullOrEmpty(badge) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Navigates to the Pro page only when TakeMembershipGateTipAction returns a non-null
        /// value. That value is passed as the last navigation argument.
        /// </summary>
        private void OnMembershipGateTipAction()
        {
            if (ViewModel.TakeMembershipGateTipAction() is { } missing)
                App.MainWindow?.RequestDesktopNavigation(
                    DesktopNavigationDestination.Pro, null, null, false, missing);
        }

        /// <summary>
        /// The panel's disconnected state is always synced. The toast is dismissed and the
        /// localized texts are filled in only when disconnected, and a connected state leaves the
        /// texts as they were.
        /// </summary>
        private void UpdateDisconnectedOverlay()
        {
            var disconnected = ViewModel.IsDeviceDisconnected;
            PreviewPanel?.SetDisconnectedState(disconnected);
            if (disconnected)
                ViewModel.DismissToast();
            if (disconnected)
            {
                DisconnectedTitle.Text = L10n.L("device/disconnected");
                DisconnectedMessage.Text = L10n.L("windows/capture/disconnected_hint");
                DisconnectedHint.Text = L10n.L("status/waiting_device");
                if (RescanButtonText != null)
                    RescanButtonText.Text = L10n.L("device/rescan");
            }
        }

        /// <summary>
        /// Exactly one of the three dots gets the highlight brush for steps 0–2. Any other step
        /// value leaves all three dimmed.
        /// </summary>
        private void UpdateGuideDots()
        {
            if (GuideDot0 == null) return;
            var h = (Brush)Application.Current.Resources["ScreenshotBrush"];
            var u = new SolidColorBrush(Windows.UI.Color.FromArgb(80, 128, 128, 128));
            int s = ViewModel.HighlightGuideStep;
            GuideDot0.Fill = s == 0 ? h : u;
            GuideDot1.Fill = s == 1 ? h : u;
            GuideDot2.Fill = s == 2 ? h : u;
        }

        /// <summary>
        /// Steps 0 and 1 advance the guide, and step 2 or later completes it.
        /// </summary>
        private void OnGuideActionClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel.HighlightGuideStep < 2)
                ViewModel.AdvanceHighlightGuideCommand.Execute(null);
            else
                ViewModel.CompleteHighlightGuideCommand.Execute(null);
        }

        /// <summary>
        /// Any running nudge is stopped and the scale reset first, so reduced motion leaves the
        /// control at rest at 1.0.
        /// </summary>
        private void AnimateFullscreenNudge(bool show)
        {
            _fullscreenNudgeStoryboard?.Stop();
            _fullscreenNudgeStoryboard = null;
            if (FullscreenNudgeScale == null) return;
            FullscreenNudgeScale.ScaleX = FullscreenNudgeScale.ScaleY = 1.0;
            if (ViewModel.EffectiveReduceMotion) return;
            var sb = new Storyboard();
            // Showing pulses to 1.15 over 400 ms and back, repeated 5 times, for about 4 seconds.
            // Hiding animates to 1.0 over 200 ms once. The X and Y animations are identical so the
            // scale stays uniform.
            var x = new DoubleAnimation { To = show ? 1.15 : 1.0, Duration = new Duration(TimeSpan.FromMilliseconds(show ? 400 : 200)), AutoReverse = show, RepeatBehavior = show ? new RepeatBehavior(5) : new RepeatBehavior(1), EasingFunction = new SineEase() };
            Storyboard.SetTarget(x, FullscreenNudgeScale); Storyboard.SetTargetProperty(x, "ScaleX"); sb.Children.Add(x);
            var y = new DoubleAnimation { To = show ? 1.15 : 1.0, Duration = new Duration(TimeSpan.FromMilliseconds(show ? 400 : 200)), AutoReverse = show, RepeatBehavior = show ? new RepeatBehavior(5) : new RepeatBehavior(1), EasingFunction = new SineEase() };
            Storyboard.SetTarget(y, FullscreenNudgeScale); Storyboard.SetTargetProperty(y, "ScaleY"); sb.Children.Add(y);
            _fullscreenNudgeStoryboard = sb;
            sb.Begin();
        }

        /// <summary>
        /// Every failure, including in the update calls, is logged and swallowed so the caller
        /// never sees an exception.
        /// </summary>
        private async Task ShowOptionalUpdateDialogAsync(string version, string url)
        {
            try
            {
                var root = this.Content?.XamlRoot;
                // Without a XamlRoot the dialog cannot be shown, so the prompt is skipped and only
                // logged.
                if (root == null)
                {
                    Logger.Log("MainPage", "ShowOptionalUpdate: XamlRoot null, skipping");
                    return;
                }

                var dlg = new ContentDialog
                {
                    Title = string.Format(L10n.L("update/available"), version),
                    Content = UpdatePromptView.Build(
                        version,
                        AppVersion.Current,
                        L10n.L("update/dialog_message"),
                        ViewModel.UpdateReleaseNotes,
                        compressed: false),
                    PrimaryButtonText = L10n.L("update/dialog_confirm"),
                    CloseButtonText = L10n.L("update/dialog_later"),
                    DefaultButton = ContentDialogButton.Primary,
                    XamlRoot = root
                };
                dlg.Opened += (_, _) =>
                {
                    // Fire-and-forget telemetry ping when the dialog actually surfaces.
                    TelemetryService.ReportUpdatePromptShown(version);
                };
                // Only the primary button acts. Closing or dismissing the dialog does nothing
                // further.
                var shown = await DialogHelper.ShowAsync(dlg);
                if (shown == ContentDialogResult.Primary)
                {
                    // Preview mode opens the update page instead of updating. A URL that does not
                    // parse as absolute is passed as null.
                    if (ViewModel.IsUpdatePreviewMode)
                    {
                        await ViewModel.TryOpenUpdatePageAsync(
                            Uri.TryCreate(url, UriKind.Absolute, out var updateUri)
                                ? updateUri
                                : null);
                        return;
                    }

                    // Other modes start the in-app update as non-mandatory.
                    await ViewModel.TriggerInAppUpdateAsync(mandatory: false);
                }
            }
            catch (Exception ex) { Logger.Error("MainPage", ex, "ShowOptionalUpdateDialogAsync"); }
        }
    }
}

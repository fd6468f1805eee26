/*
 * Computed, read-only properties that the page's XAML bindings read to draw the status bar:
 * highlight-detection state, clock, game timer, camera health, resolution, FPS and 4K badges, and
 * the Android phone-source entry, identity, control and warning elements. Each getter recomputes
 * from ViewModel and a few page fields on every read, so shown values change only when bindings
 * are re-evaluated, for example through Bindings.Update() after a source is stopped. Phone-source
 * properties first decide which source is in view: a single-link program presentation from the
 * studio window takes precedence over the page's own capture-service phone source.
 * ExecuteAppCommand runs an app command without awaiting it, and logs and toasts any failure.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Windows.System;
using Windows.UI.Core;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace SelvoNor.Views
{
    public sealed partial class MainPage : Page
    {
        /// <summary>高亮检测状态动态文本</summary>
        public string HighlightToggleLabel
        {
            // Order matters: the disabled check comes first, so a recording with detection turned
            // off still reads as off. Recording or instant replay means active; anything else is
            // standby.
            get
            {
                if (!ViewModel.IsHighlightDetectionEnabled)
                    return L10n.L("highlight/off_label");
                if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                    return L10n.L("highlight/on_label");
                return L10n.L("highlight/standby_label");
            }
        }

        /// <summary>
        /// Passes the current local time with false as the second argument; formatting is left
        /// entirely to UserDataClock.
        /// </summary>
        public string SystemClockText => ViewModel.UserDataClock(DateTimeOffset.Now, false);

        /// <summary>比赛计时器工具栏文本</summary>
        public string GameTimerToolbarText
        {
            get
            {
                // A zero or negative session duration means no timer, so the text is empty. This
                // is the same test as HasGameTimerToolbar, so text and visibility stay in step.
                if (ViewModel.GameTimer.SessionDuration.TotalSeconds <= 0) return "";
                return $"⏱ {ViewModel.GameTimerDisplay}";
            }
        }

        /// <summary>比赛计时器工具栏可见性</summary>
        public Visibility HasGameTimerToolbar =>
            ViewModel.GameTimer.SessionDuration.TotalSeconds > 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>单路模式高亮检测状态文本</summary>
        public string HighlightStatusText
        {
            get
            {
                // Empty while detection is off, matching HasHighlightStatus, which collapses the
                // element in that case.
                if (!ViewModel.IsHighlightDetectionEnabled) return "";
                if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                {
                    // Example: with 3 saved highlights, 3 is formatted into the saved-only string;
                    // a count of zero or below uses the simple detecting text.
                    if (ViewModel.HighlightCount <= 0)
                        return L10n.L("highlight/status_detecting_simple");
                    return string.Format(L10n.L("highlight/status_detecting_saved_only"), ViewModel.HighlightCount);
                }
                return L10n.L("highlight/standby_label");
            }
        }

        /// <summary>单路模式高亮检测状态颜色</summary>
        public Microsoft.UI.Xaml.Media.SolidColorBrush HighlightStatusColor
        {
            get
            {
                // Picks one of three fixed opaque brushes, tested in the same order as
                // HighlightToggleLabel. A new brush is allocated on every read.
                if (!ViewModel.IsHighlightDetectionEnabled)
                    return new(Microsoft.UI.ColorHelper.FromArgb(255, 0x8E, 0x8E, 0x93));
                if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                    return new(Microsoft.UI.ColorHelper.FromArgb(255, 0xC8, 0x8C, 0x00));
                return new(Microsoft.UI.ColorHelper.FromArgb(255, 0xB4, 0x8C, 0x3C));
            }
        }

        /// <summary>单路模式可见性（仅单路视图 + 高亮开启时显示）</summary>
        public Visibility HasHighlightStatus =>
            IsSingleViewMode && ViewModel.IsHighlightDetectionEnabled ? Visibility.Visible : Visibility.Collapsed;

        // ── Camera Health badge (single-view StatusBar) ──

        /// <summary>健康等级文本（无数据时显示 "—"）</summary>
        public string HealthGradeText => ViewModel.SystemMonitor.HealthDisplay ?? "—";

        /// <summary>健康等级颜色</summary>
        public Microsoft.UI.Xaml.Media.SolidColorBrush HealthGradeColor =>
            ViewModel.SystemMonitor.HealthGrade switch
            {
                HealthGrade.Excellent => new(Microsoft.UI.ColorHelper.FromArgb(255, 0x34, 0xC7, 0x59)),
                HealthGrade.Good      => new(Microsoft.UI.ColorHelper.FromArgb(255, 0x00, 0x7A, 0xFF)),
                HealthGrade.Fair      => new(Microsoft.UI.ColorHelper.FromArgb(255, 0xFF, 0x95, 0x00)),
                HealthGrade.Poor      => new(Microsoft.UI.ColorHelper.FromArgb(255, 0xFF, 0x3B, 0x30)),
                _                     => new(Microsoft.UI.ColorHelper.FromArgb(255, 0x8E, 0x8E, 0x93)),
            };

        // ── Camera info badge (single-view StatusBar) ──

        /// <summary>实际采集分辨率文本；预览启动前回退到当前配置</summary>
        public string ResolutionText
        {
            get
            {
                // Both measured dimensions must be positive before the measured text is used.
                // Otherwise it falls back to the selected format's resolution, and to a dash when
                // no format is selected.
                if (ViewModel.ActualFrameWidth > 0 && ViewModel.ActualFrameHeight > 0)
                    return ViewModel.ActualResolutionText;
                return ViewModel.SelectedFormat?.DisplayResolution ?? "—";
            }
        }

        /// <summary>实测 FPS 文本</summary>
        public string FpsText
        {
            get
            {
                // Zero or negative FPS shows a dash. Otherwise one decimal is shown, e.g. 29.97
                // renders as "30.0 FPS".
                if (ViewModel.MeasuredFps <= 0) return "— FPS";
                return $"{ViewModel.MeasuredFps:F1} FPS";
            }
        }

        public Visibility FourKBadgeVisibility => ViewModel.IsFourKVerified
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        /// Appends the verified FPS tier to "4K", e.g. a tier of 60 yields "4K60". The plain "4K"
        /// branch applies only while FourKBadgeVisibility keeps the badge collapsed.
        /// </summary>
        public string FourKBadgeText => ViewModel.IsFourKVerified
            ? $"4K{ViewModel.VerifiedFourKFpsTier}"
            : "4K";

        /// <summary>FPS 颜色：≥25 绿 / 15-25 黄 / 低于 15 红 / 0 灰</summary>
        public Microsoft.UI.Xaml.Media.SolidColorBrush FpsColor
        {
            get
            {
                // Thresholds are tested from the top down, so exactly 25 lands in the first band
                // and exactly 15 in the second. For example, 14.9 gets the third brush, and 0 or a
                // negative value gets the last.
                double fps = ViewModel.MeasuredFps;
                if (fps >= 25) return new(Microsoft.UI.ColorHelper.FromArgb(255, 0x34, 0xC7, 0x59));
                if (fps >= 15) return new(Microsoft.UI.ColorHelper.FromArgb(255, 0xFF, 0xCC, 0x00));
                if (fps > 0) return new(Microsoft.UI.ColorHelper.FromArgb(255, 0xFF, 0x3B, 0x30));
                return new(Microsoft.UI.ColorHelper.FromArgb(255, 0x8E, 0x8E, 0x93));
            }
        }

        /// <summary>
        /// Status of the page's own capture-service phone source. It is used whenever no studio
        /// single-link presentation applies.
        /// </summary>
        private AndroidPhoneSourceStatus PhoneStatus => ViewModel.PhoneSourceStatus;

        /// <summary>Pririlia Link 单机视图统计条只在 Link 被使用时作为紧凑入口出现。</summary>
        public Visibility LinkStatisticsButtonVisibility =>
            IsSingleViewMode && _linkConnectionMetrics.Connected ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Formatting is delegated. When the result is blank, LinkStatisticsAutomationName falls
        /// back to the title alone.
        /// </summary>
        public string LinkStatisticsSummary =>
            PririliaLinkConnectionStatistics.FormatCompactSummary(_linkConnectionMetrics);
        public string LinkStatisticsAutomationName =>
            string.IsNullOrWhiteSpace(LinkStatisticsSummary)
                ? L10n.L("link/stats/title")
                : $"{L10n.L("link/stats/title")}: {LinkStatisticsSummary}";

        /// <summary>
        /// A session needs both a transport other than None and a state other than Idle; either one
        /// alone does not count.
        /// </summary>
        private bool HasPhoneSession =>
            PhoneStatus.Transport != AndroidPhoneSourceTransport.None &&
            PhoneStatus.State != AndroidPhoneSourceState.Idle;

        /// <summary>
        /// True when the studio window supplies a single-link program presentation for this view
        /// model. The SingleView* and ActiveSingleView* properties repeat the same lookup, so each
        /// one chooses its source by the same test.
        /// </summary>
        private bool HasAuxiliarySingleLink =>
            Studio.StudioWindow.TryGetSingleLinkProgramPresentation(ViewModel, out _);

        /// <summary>
        /// A phone source is in view if it comes from either the studio link or a local phone
        /// session.
        /// </summary>
        private bool HasSingleViewPhoneSource => HasAuxiliarySingleLink || HasPhoneSession;

        /// <summary>
        /// The link's status takes priority over the local phone status whenever a presentation
        /// exists.
        /// </summary>
        private AndroidPhoneSourceStatus SingleViewPhoneStatus =>
            Studio.StudioWindow.TryGetSingleLinkProgramPresentation(ViewModel, out var link)
                ? link.Status
                : PhoneStatus;

        /// <summary>
        /// Falls back to the local device label, and then to "Android" when no label is set.
        /// </summary>
        private string SingleViewPhoneDisplayName =>
            Studio.StudioWindow.TryGetSingleLinkProgramPresentation(ViewModel, out var link)
                ? link.DisplayName
                : PhoneStatus.DeviceLabel ?? "Android";

        /// <summary>
        /// The source service for whichever side is in view, so control checks query the same side
        /// as the status.
        /// </summary>
        private AndroidPhoneSourceService ActiveSingleViewPhoneSource =>
            Studio.StudioWindow.TryGetSingleLinkProgramPresentation(ViewModel, out var link)
                ? link.PhoneSource
                : ViewModel.CaptureService.PhoneSourceService;

        /// <summary>
        /// The control service paired with the chosen source, read by the managed-control and owner
        /// properties.
        /// </summary>
        private PhoneAIControlService ActiveSingleViewPhoneControl =>
            Studio.StudioWindow.TryGetSingleLinkProgramPresentation(ViewModel, out var link)
                ? link.PhoneControl
                : ViewModel.CaptureService.PhoneAIControl;

        /// <summary>
        /// Strictest case: only the local phone (no studio link), streaming over USB, with control
        /// reported available and IsCurrentAndroidControlUnlocked set. A Link transport never
        /// qualifies.
        /// </summary>
        private bool HasUsbPhoneControl =>
            !HasAuxiliarySingleLink &&
            HasPhoneSession &&
            PhoneStatus.State == AndroidPhoneSourceState.Streaming &&
            PhoneStatus.Transport == AndroidPhoneSourceTransport.Usb &&
            PhoneStatus.ControlAvailable &&
            ViewModel.IsCurrentAndroidControlUnlocked;

        /// <summary>
        /// Managed control works for either source kind. It requires streaming, a prepared device,
        /// and some control owner other than None.
        /// </summary>
        private bool HasManagedPhonePreviewControl =>
            HasSingleViewPhoneSource &&
            SingleViewPhoneStatus.State == AndroidPhoneSourceState.Streaming &&
            ActiveSingleViewPhoneControl.DevicePrepared &&
            ActiveSingleViewPhoneControl.ControlOwner != PhoneControlOwner.None;

        /// <summary>
        /// True if either the direct USB path or managed control applies.
        /// </summary>
        private bool HasPhonePreviewControl => HasUsbPhoneControl || HasManagedPhonePreviewControl;

        /// <summary>
        /// Manual control means either the direct USB path, or managed control owned by Manual with
        /// manual control reported available.
        /// </summary>
        private bool HasManualPhonePreviewControl =>
            HasUsbPhoneControl ||
            (HasManagedPhonePreviewControl &&
             ActiveSingleViewPhoneControl.ControlOwner == PhoneControlOwner.Manual &&
             ActiveSingleViewPhoneControl.ManualControlAvailable);

        /// <summary>
        /// Complements PhoneSourceIdentityVisibility: outside director mode exactly one of the two
        /// is visible, and in director mode both are collapsed.
        /// </summary>
        public Visibility StandardDeviceSelectorVisibility =>
            ViewModel.IsDirectorMode || HasSingleViewPhoneSource
                ? Visibility.Collapsed
                : Visibility.Visible;

        public Visibility PhoneSourceIdentityVisibility =>
            ViewModel.IsDirectorMode || !HasSingleViewPhoneSource
                ? Visibility.Collapsed
                : Visibility.Visible;

        /// <summary>
        /// Outside director mode, the stop button shows when a camera device is selected or a phone
        /// source is in view.
        /// </summary>
        public Visibility StopSingleSourceButtonVisibility =>
            ViewModel.IsDirectorMode || (ViewModel.SelectedVideoDevice == null && !HasSingleViewPhoneSource)
                ? Visibility.Collapsed
                : Visibility.Visible;

        public string StopSingleSourceTooltip => L10n.L("source/stop_capture");

        /// <summary>
        /// Device selection is disabled while the studio session holds output ownership.
        /// </summary>
        public bool CanSelectSingleViewDevice => !Studio.StudioSession.HasOutputOwnership;

        private async void OnStopSingleSourceClick(object sender, RoutedEventArgs e)
        {
            // The preview is reset only when the view model reports a successful stop; on false,
            // nothing on the page changes. Bindings.Update comes last so the computed properties
            // are re-read after the preview state has been cleared.
            if (await ViewModel.StopSingleSourceAndReturnToIdleAsync())
            {
                PreviewPanel.HideNativeSurface();
                UpdateDisconnectedOverlay();
                PreviewPanel.SetDisconnectedState(false);
                Bindings.Update();
            }
        }

        public Visibility PhoneControlVisibility =>
            HasUsbPhoneControl ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Requires USB control and no dismissal. Minimizing only hides the details through
        /// PhoneControlBadgeDetailsVisibility; it does not hide the badge.
        /// </summary>
        public Visibility PhoneControlBadgeVisibility =>
            HasUsbPhoneControl && !_phoneControlBadgeDismissed ? Visibility.Visible : Visibility.Collapsed;

        public Visibility PhoneControlBadgeDetailsVisibility =>
            _phoneControlBadgeMinimized ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Shown only for a Link transport, and only until the warning is dismissed.
        /// </summary>
        public Visibility PhoneWifiWarningVisibility =>
            HasSingleViewPhoneSource &&
            SingleViewPhoneStatus.Transport == AndroidPhoneSourceTransport.PririliaLink &&
            !_phoneWifiWarningDismissed
                ? Visibility.Visible
                : Visibility.Collapsed;

        public string PhoneSourceTransportText =>
            SingleViewPhoneStatus.Transport switch
            {
                AndroidPhoneSourceTransport.Usb => L10n.L("android_source/mode_usb"),
                AndroidPhoneSourceTransport.PririliaLink => L10n.L("android_source/mode_link"),
                _ => "—"
            };

        /// <summary>
        /// Empty when no phone source is in view or no owner is set. PhoneSourceIdentityText then
        /// leaves out its third segment.
        /// </summary>
        public string PhoneSourceControlOwnerText =>
            !HasSingleViewPhoneSource
                ? string.Empty
                : ActiveSingleViewPhoneControl.ControlOwner switch
                {
                    PhoneControlOwner.Manual => L10n.L("phone_ai_control/manual_mode"),
                    PhoneControlOwner.AI => L10n.L("phone_ai_control/ai_mode"),
                    _ => string.Empty,
                };

        /// <summary>
        /// Visible when a phone source is in view and either manual or AI control is reported
        /// available.
        /// </summary>
        public Visibility PhoneSourceControlHealthVisibility =>
            HasSingleViewPhoneSource &&
            (ActiveSingleViewPhoneControl.ManualControlAvailable ||
             ActiveSingleViewPhoneControl.AIControlAvailable)
                ? Visibility.Visible
                : Visibility.Collapsed;

        public string PhoneSourceIdentityText
        {
            get
            {
                // Example: with display name "Android" and an empty owner text, the result is
                // "Android · " followed by the transport text, with no trailing separator.
                var robotState = PhoneSourceControlOwnerText;
                var baseText = $"{SingleViewPhoneDisplayName} · {PhoneSourceTransportText}";
                return string.IsNullOrWhiteSpace(robotState) ? baseText : $"{baseText} · {robotState}";
            }
        }

        /// <summary>
        /// Adds the audio state after the identity, for example "name · transport · owner · audio".
        /// </summary>
        public string PhoneSourceIdentityTooltip => $"{PhoneSourceIdentityText} · {PhoneSourceAudioText}";

        public string PhoneSourceAudioText =>
            SingleViewPhoneStatus.AudioState switch
            {
                AndroidPhoneAudioState.Receiving => L10n.L("android_source/audio_receiving"),
                AndroidPhoneAudioState.Unavailable => L10n.L("android_source/audio_unavailable"),
                AndroidPhoneAudioState.Waiting => L10n.L("android_source/audio_waiting"),
                _ => L10n.L("android_source/audio_unknown")
            };

        /// <summary>
        /// The policy maps the chosen status and director mode to an entry state. Each entry
        /// property resolves it again on every read.
        /// </summary>
        private PhoneSourceEntryState LinkEntryState =>
            PhoneSourceEntryPolicy.Resolve(SingleViewPhoneStatus, ViewModel.IsDirectorMode);

        /// <summary>
        /// States not listed here, including Idle, fall back to the generic entry text.
        /// </summary>
        public string PhoneSourceEntryText =>
            LinkEntryState switch
            {
                PhoneSourceEntryState.AddSource => L10n.L("windows/link/add_source"),
                PhoneSourceEntryState.Connected => L10n.L("windows/link/connected"),
                PhoneSourceEntryState.Connecting => L10n.L("windows/link/connecting"),
                PhoneSourceEntryState.WaitingForVideo => L10n.L("windows/link/waiting_video"),
                PhoneSourceEntryState.Error => L10n.L("windows/link/error"),
                _ => L10n.L("android_source/entry"),
            };

        public string PhoneSourceStatusBadgeText =>
            LinkEntryState switch
            {
                PhoneSourceEntryState.Connected => L10n.L("windows/link_hub/state/active"),
                PhoneSourceEntryState.Connecting => L10n.L("windows/link_hub/state/connecting"),
                PhoneSourceEntryState.WaitingForVideo => L10n.L("pririlia_link/receive_waiting"),
                PhoneSourceEntryState.Error => L10n.L("sidebar/error"),
                _ => string.Empty,
            };

        /// <summary>
        /// No badge appears for Idle (no phone) or AddSource. The badge text for those states falls
        /// back to empty.
        /// </summary>
        public Visibility PhoneSourceStatusBadgeVisibility =>
            LinkEntryState is PhoneSourceEntryState.Idle or PhoneSourceEntryState.AddSource
                ? Visibility.Collapsed
                : Visibility.Visible;

        /// <summary>
        /// Director mode shows only the hint. With a phone source, the entry text is followed on a
        /// new line by the identity tooltip.
        /// </summary>
        public string PhoneSourceEntryTooltip =>
            ViewModel.IsDirectorMode
                ? L10n.L("windows/link/director_hint")
                : HasSingleViewPhoneSource
                    ? $"{PhoneSourceEntryText}\n{PhoneSourceIdentityTooltip}"
                    : PhoneSourceEntryText;

        /// <summary>
        /// Icon glyph chosen per transport, with a default when there is no transport.
        /// </summary>
        public string AndroidPhoneSourceButtonGlyph =>
            SingleViewPhoneStatus.Transport switch
            {
                AndroidPhoneSourceTransport.Usb => "\uE88E",
                AndroidPhoneSourceTransport.PririliaLink => "\uE701",
                _ => "\uE8EA"
            };

        /// <summary>
        /// Connecting and WaitingForVideo share one brush; Idle, AddSource and any other state take
        /// the default brush.
        /// </summary>
        public Microsoft.UI.Xaml.Media.SolidColorBrush AndroidPhoneSourceButtonBrush =>
            LinkEntryState switch
            {
                PhoneSourceEntryState.Connected => new(Windows.UI.Color.FromArgb(255, 0x18, 0x73, 0x41)),
                PhoneSourceEntryState.Error => new(Windows.UI.Color.FromArgb(255, 0xAA, 0x2D, 0x2D)),
                PhoneSourceEntryState.Connecting or PhoneSourceEntryState.WaitingForVideo =>
                    new(Windows.UI.Color.FromArgb(255, 0x80, 0x57, 0x00)),
                _ => new(Windows.UI.Color.FromArgb(255, 0xA0, 0x43, 0x00))
            };

        /// <summary>
        /// These strings are fetched from L10n on every read, so they follow the current language
        /// when bindings refresh.
        /// </summary>
        public string PhoneControlStatusText => L10n.L("android_source/control_active");
        /// <summary>
        /// The device label is formatted into the toast, with "Android" used when there is no
        /// label.
        /// </summary>
        public string PhoneControlToastText =>
            L10n.L("android_source/control_toast", PhoneStatus.DeviceLabel ?? "Android");
        /// <summary>
        /// Two localized sentences joined by a single space.
        /// </summary>
        public string PhoneWifiWarningText =>
            $"{L10n.L("android_source/wifi_latency_warning")} {L10n.L("android_source/wifi_control_unavailable")}";
        public string MinimizePhoneHintTooltip => L10n.L("android_source/hint_minimize");
        public string DismissPhoneHintTooltip => L10n.L("android_source/hint_dismiss");
        public string PhoneBackTooltip => L10n.L("android_source/control_back");
        public string PhoneHomeTooltip => L10n.L("android_source/control_home");
        public string PhoneRecentTooltip => L10n.L("android_source/control_recent");
        public string PhoneVolumeDownTooltip => L10n.L("android_source/control_volume_down");
        public string PhoneVolumeUpTooltip => L10n.L("android_source/control_volume_up");
        public string PhonePowerTooltip => L10n.L("android_source/control_power");

        // ── 预览显示模式 ──
        // PreviewScaleMode: 0=Auto(黑边保持比例), 1=Fullscreen(铺满并裁剪), 2=拉伸铺满
        public Stretch PreviewStretch => ViewModel.PreviewScaleMode switch
        {
            0 => Stretch.Uniform,        // 自动：完整显示 + 黑边
            1 => Stretch.UniformToFill,  // 满屏：铺满 + 裁剪
            2 => Stretch.Fill,           // 拉伸：铺满，不保持比例
            _ => Stretch.Uniform
        };

        /// <summary>
        /// Declared async void so callers can fire a command without awaiting it. The catch stops
        /// command failures from escaping this method.
        /// </summary>
        public async void ExecuteAppCommand(AppCommandId command)
        {
            try
            {
                await ExecuteAppCommandAsync(command);
            }
            catch (Exception ex)
            {
                // The failure is logged before the toast is attempted, so it is recorded even if
                // the toast cannot be shown.
                Logger.Error(nameof(MainPage), ex, $"App command failed: {command}");
                // Showing the toast can itself throw; that error is logged separately so the error
                // path never rethrows.
                try
                {
                    ViewModel.ShowToast(L10n.L("toast/failed", ex.Message), null);
                }
                catch (Exception toastException)
                {
                    Logger.Error(nameof(MainPage), toastException, $"App command error presentation failed: {command}");
                }
            }
        }
    }
}

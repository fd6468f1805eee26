/*
 * Supplies the MainPage toolbar and status bar with computed text, brushes and Visibility values,
 * each derived from ViewModel state and localized through L10n. Nothing is cached: every read
 * recomputes its result, and every brush getter builds a new SolidColorBrush. The phone-source
 * part first checks StudioWindow for a single-link program presentation and, when there is none,
 * falls back to the capture service's own phone source and status. PhoneSourceEntryPolicy then
 * turns the chosen status into one entry state, which drives the entry text, badge text, badge
 * visibility and button brush together. Dismissal and minimize flags and the link metrics are read
 * here but never changed.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;
using Windows.Graphics;
using Windows.System;
using WinRT.Interop;
using SelvoNor.ViewModels;
using SelvoNor.Helpers;

namespace SelvoNor.Views;

/// <summary>
/// 主页面
/// </summary>
public sealed partial class MainPage : Page
{
    /// <summary>
    /// Only guide steps 0 to 2 have titles; any other step value yields an empty string, so the
    /// title area shows nothing rather than a missing-key text.
    /// </summary>
    public string GuideTitle => ViewModel.HighlightGuideStep switch
    {
        0 => L10n.L("highlight_guide/step1_title"),
        1 => L10n.L("highlight_guide/step2_title"),
        2 => L10n.L("highlight_guide/step3_title"),
        _ => "",
    };
    /// <summary>
    /// Uses the same three-step mapping as GuideTitle, so titles and bodies always come from the
    /// same step and stay paired.
    /// </summary>
    public string GuideBody => ViewModel.HighlightGuideStep switch
    {
        0 => L10n.L("highlight_guide/step1_body"),
        1 => L10n.L("highlight_guide/step2_body"),
        2 => L10n.L("highlight_guide/step3_body"),
        _ => "",
    };
    /// <summary>
    /// Any step outside 0 to 2 falls back to the step-0 glyph, so the icon is never empty, unlike
    /// the title and body.
    /// </summary>
    public string GuideStepIcon => ViewModel.HighlightGuideStep switch
    {
        0 => "\uE735",
        1 => "\uE713",  // Settings
        2 => "\uE74E",  // Save
        _ => "\uE735",
    };
    /// <summary>
    /// The button reads "done" at step 2 and at any higher step value, and "next" at steps 0 and 1;
    /// for example, step 1 gives the next label.
    /// </summary>
    public string GuideActionLabel => ViewModel.HighlightGuideStep >= 2
        ? L10n.L("highlight_guide/done") : L10n.L("highlight_guide/next");
    public string GuideSkipLabel => L10n.L("highlight_guide/skip");

    // ───── Toolbar state（把 XAML 原生 binding 能力发挥到极致）─────

    public string RecordingPauseIndicator => ViewModel.IsRecordingPaused
        ? "❚❚ " + L10n.L("toast/paused")
        : "";

    /// <summary>
    /// The muted glyph here is the same one VolumeIcon returns at 0 percent, so a muted state and a
    /// zero volume look the same.
    /// </summary>
    public string MuteIcon => ViewModel.IsAudioMuted ? "\uE74F" : "\uE767";

    public string VolumeIcon
    {
        get
        {
            // Buckets the passthrough percent: 0 or less, then 1 to 32, then 33 to 65, then 66 and
            // above. For example, 50 fails the first two tests, passes percent < 66 and gets the
            // third glyph; 100 gets the last one.
            int percent = ViewModel.PassthroughVolumePercent;
            if (percent <= 0) return "\uE74F";
            if (percent < 33) return "\uE993";
            if (percent < 66) return "\uE994";
            return "\uE995";
        }
    }

    /// <summary>
    /// Shows the raw view-model integer with a percent sign, for example 45 becomes "45%"; no
    /// clamping happens here.
    /// </summary>
    public string VolumeLabel => $"{ViewModel.PassthroughVolumePercent}%";

    /// <summary>
    /// 单窗口工具栏的音频入口只保留一个完整按钮：静音时显示静音图标与文字，
    /// 否则显示当前音量。
    /// </summary>
    public string AudioToolbarIcon => ViewModel.IsAudioMuted ? "\uE74F" : VolumeIcon;
    public string AudioToolbarLabel => ViewModel.IsAudioMuted
        ? L10n.L("toolbar/mute")
        : VolumeLabel;
    public string MuteToggleLabel => L10n.L("toolbar/mute");
    /// <summary>
    /// In director mode the tooltip and the flyout hint both resolve the same monitor_scope key, so
    /// they show identical text there.
    /// </summary>
    public string VolumeTooltip => L10n.L(ViewModel.IsDirectorMode
        ? "windows/director/monitor_scope" : "toolbar/volume_tooltip");
    public string VolumeFlyoutTitle => L10n.L(ViewModel.IsDirectorMode
        ? "windows/director/monitor_volume" : "toolbar/volume_title");
    public string VolumeFlyoutHint => L10n.L(ViewModel.IsDirectorMode
        ? "windows/director/monitor_scope" : "toolbar/volume_hint");

    /// <summary>
    /// A linked studio program recording takes priority and always reports the active
    /// full-recording text, whatever RecordingMode is set.
    /// </summary>
    public string ModeStatusText
    {
        get
        {
            if (ViewModel.IsStudioProgramRecording) return L10n.L("mode/full_recording_active");
            // Each known mode picks an active or idle string from its own running flag; any other
            // mode value shows a dash.
            return ViewModel.RecordingMode switch
            {
                RecordingMode.FullRecording =>
                    ViewModel.IsRecording ? L10n.L("mode/full_recording_active") : L10n.L("mode/full_recording_idle"),
                RecordingMode.SilentReplay =>
                    ViewModel.IsInstantReplayRunning ? L10n.L("mode/silent_replay_active") : L10n.L("mode/silent_replay_idle"),
                _ => "—",
            };
        }
    }

    public Microsoft.UI.Xaml.Media.SolidColorBrush ModeStatusColor
    {
        get
        {
            // Recording is checked before instant replay, so when both are true the recording
            // color wins.
            bool recordingOrLinked = ViewModel.IsRecording || ViewModel.IsStudioProgramRecording;
            if (recordingOrLinked) return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 59, 48)); // red
            if (ViewModel.IsInstantReplayRunning) return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 199, 199)); // teal
            return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147)); // gray
        }
    }

    /// <summary>
    /// Any mode other than FullRecording, not only SilentReplay, offers the switch back to
    /// recording.
    /// </summary>
    public string ModeSwitchText => ViewModel.RecordingMode == RecordingMode.FullRecording
        ? L10n.L("toolbar/switch_to_replay")
        : L10n.L("toolbar/switch_to_recording");

    /// <summary>
    /// 全屏录制模式下隐藏工具栏「瞬间回放保存时长」按钮（静默回放时才显示）。
    /// </summary>
    public Visibility IsFullRecordingMode =>
        !ViewModel.IsDirectorMode &&
        !ViewModel.IsStudioProgramRecording &&
        ViewModel.RecordingMode != RecordingMode.FullRecording ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Visible only when neither director mode nor a studio program recording is active and the
    /// mode is SilentReplay; any of those conditions failing collapses it.
    /// </summary>
    public Visibility IsSilentReplayMode =>
        !ViewModel.IsDirectorMode &&
        !ViewModel.IsStudioProgramRecording &&
        ViewModel.RecordingMode == RecordingMode.SilentReplay ? Visibility.Visible : Visibility.Collapsed;

    public string ReplayButtonText
    {
        get
        {
            // An unrecognized duration falls back to 30 seconds, the same as Seconds30, so the
            // label always has a number. For example, Seconds60 inserts 60 into the localized
            // replay_save template.
            int seconds = ViewModel.InstantReplay.Duration switch
            {
                ReplayDuration.Seconds15 => 15,
                ReplayDuration.Seconds30 => 30,
                ReplayDuration.Seconds60 => 60,
                _ => 30,
            };
            return string.Format(L10n.L("toolbar/replay_save"), seconds);
        }
    }

    public string HighlightToggleLabel
    {
        get
        {
            // Three states: off when detection is disabled, on while recording or instant replay
            // runs, otherwise standby.
            if (!ViewModel.IsHighlightDetectionEnabled) return L10n.L("highlight/off_label");
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning) return L10n.L("highlight/on_label");
            return L10n.L("highlight/standby_label");
        }
    }

    /// <summary>
    /// The view model formats the current local time; the text reflects the moment this getter is
    /// read.
    /// </summary>
    public string SystemClockText => ViewModel.UserDataClock(DateTimeOffset.Now);

    /// <summary>
    /// A session duration of zero or less gives an empty string, and HasGameTimerToolbar collapses
    /// the item under the same condition.
    /// </summary>
    public string GameTimerToolbarText =>
        ViewModel.GameTimer.SessionDuration.TotalSeconds > 0
            ? "⏱ " + ViewModel.GameTimerDisplay
            : "";

    public Visibility HasGameTimerToolbar =>
        ViewModel.GameTimer.SessionDuration.TotalSeconds > 0 ? Visibility.Visible : Visibility.Collapsed;

    public string HighlightStatusText
    {
        get
        {
            // Disabled detection gives an empty string rather than the off label, unlike
            // HighlightToggleLabel.
            if (!ViewModel.IsHighlightDetectionEnabled) return "";
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
            {
                // A positive count goes into the saved-only template, for example 3 highlights
                // gives that text with 3; a count of zero shows the simple detecting text.
                return ViewModel.HighlightCount > 0
                    ? string.Format(L10n.L("highlight/status_detecting_saved_only"), ViewModel.HighlightCount)
                    : L10n.L("highlight/status_detecting_simple");
            }
            return L10n.L("highlight/standby_label");
        }
    }

    public Microsoft.UI.Xaml.Media.SolidColorBrush HighlightStatusColor
    {
        get
        {
            // Uses the same three states as HighlightStatusText: disabled, active while recording
            // or replay runs, and standby.
            if (!ViewModel.IsHighlightDetectionEnabled) return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 200, 140, 0));
            return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 180, 140, 60));
        }
    }

    /// <summary>
    /// Requires single-view mode as well as enabled detection; detection alone does not show the
    /// status.
    /// </summary>
    public Visibility HasHighlightStatus =>
        IsSingleViewMode && ViewModel.IsHighlightDetectionEnabled ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// A null health display shows a dash.
    /// </summary>
    public string HealthGradeText => ViewModel.SystemMonitor.HealthDisplay ?? "—";

    /// <summary>
    /// Any grade outside the four named ones gets the fallback brush.
    /// </summary>
    public Microsoft.UI.Xaml.Media.SolidColorBrush HealthGradeColor => ViewModel.SystemMonitor.HealthGrade switch
    {
        Services.HealthGrade.Excellent => new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 52, 199, 89)),
        Services.HealthGrade.Good => new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 122, 255)),
        Services.HealthGrade.Fair => new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 149, 0)),
        Services.HealthGrade.Poor => new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 59, 48)),
        _ => new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147)),
    };

    /// <summary>
    /// Measured dimensions are used only when both width and height are positive. Otherwise the
    /// selected format's resolution is shown, and a dash when there is no format or it has no
    /// display resolution.
    /// </summary>
    public string ResolutionText =>
        (ViewModel.ActualFrameWidth > 0 && ViewModel.ActualFrameHeight > 0)
            ? ViewModel.ActualResolutionText
            : ViewModel.SelectedFormat?.DisplayResolution ?? "—";

    /// <summary>
    /// Formats with one decimal place, for example 29.97 becomes "30.0 FPS"; zero or negative shows
    /// a dash placeholder.
    /// </summary>
    public string FpsText => ViewModel.MeasuredFps > 0 ? $"{ViewModel.MeasuredFps:F1} FPS" : "— FPS";

    // 4K 徽章：只有实测验证通过才显示
    public Visibility FourKBadgeVisibility => ViewModel.IsFourKVerified ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// When verified, the fps tier is appended directly after "4K"; otherwise plain "4K" is
    /// returned, although the badge is collapsed in that case.
    /// </summary>
    public string FourKBadgeText => ViewModel.IsFourKVerified ? $"4K{ViewModel.VerifiedFourKFpsTier}" : "4K";
    public Microsoft.UI.Xaml.Media.SolidColorBrush FpsColor
    {
        get
        {
            // Thresholds: 25 and above, 15 up to 25, above 0 up to 15, and 0 or less counted as
            // stopped. For example, 20 fps fails the first test and takes the second brush.
            double fps = ViewModel.MeasuredFps;
            if (fps >= 25) return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 52, 199, 89));  // 绿
            if (fps >= 15) return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 204, 0));   // 黄
            if (fps > 0) return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 59, 48));    // 红
            return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));               // 灰：停止
        }
    }

    /// <summary>
    /// The capture service's own phone status, used by the USB-only checks even when a single-link
    /// presentation exists.
    /// </summary>
    private AndroidPhoneSourceStatus PhoneStatus => ViewModel.PhoneSourceStatus;

    /// <summary>
    /// Shown only in single-view mode while the link metrics report a connection.
    /// </summary>
    public Visibility LinkStatisticsButtonVisibility =>
        IsSingleViewMode && _linkConnectionMetrics.Connected
            ? Visibility.Visible : Visibility.Collapsed;

    public string LinkStatisticsSummary =>
        PririliaLinkConnectionStatistics.FormatCompactSummary(_linkConnectionMetrics);

    /// <summary>
    /// An empty or blank summary leaves just the localized title; otherwise the summary follows
    /// after a colon.
    /// </summary>
    public string LinkStatisticsAutomationName => string.IsNullOrWhiteSpace(LinkStatisticsSummary)
        ? L10n.L("link/stats/title")
        : L10n.L("link/stats/title") + ": " + LinkStatisticsSummary;

    /// <summary>
    /// Both conditions are needed: a transport other than None and a state other than Idle.
    /// </summary>
    private bool HasPhoneSession =>
        PhoneStatus.Transport != AndroidPhoneSourceTransport.None
        && PhoneStatus.State != AndroidPhoneSourceState.Idle;

    /// <summary>
    /// The presentation itself is discarded; only whether StudioWindow can supply one matters here.
    /// </summary>
    private bool HasAuxiliarySingleLink =>
        StudioWindow.TryGetSingleLinkProgramPresentation(ViewModel, out _);

    private bool HasSingleViewPhoneSource => HasAuxiliarySingleLink || HasPhoneSession;

    /// <summary>
    /// This and the next three properties each repeat the StudioWindow lookup and prefer its
    /// presentation, falling back to the local phone status, display label, source service or
    /// control service.
    /// </summary>
    private AndroidPhoneSourceStatus SingleViewPhoneStatus =>
        StudioWindow.TryGetSingleLinkProgramPresentation(ViewModel, out var presentation)
            ? presentation.Status
            : PhoneStatus;

    /// <summary>
    /// With no presentation and no device label, the name defaults to "Android".
    /// </summary>
    private string SingleViewPhoneDisplayName =>
        StudioWindow.TryGetSingleLinkProgramPresentation(ViewModel, out var presentation)
            ? presentation.DisplayName
            : PhoneStatus.DeviceLabel ?? "Android";

    private AndroidPhoneSourceService ActiveSingleViewPhoneSource =>
        StudioWindow.TryGetSingleLinkProgramPresentation(ViewModel, out var presentation)
            ? presentation.PhoneSource
            : ViewModel.CaptureService.PhoneSourceService;

    private PhoneAIControlService ActiveSingleViewPhoneControl =>
        StudioWindow.TryGetSingleLinkProgramPresentation(ViewModel, out var presentation)
            ? presentation.PhoneControl
            : ViewModel.CaptureService.PhoneAIControl;

    /// <summary>
    /// USB control needs every condition: no auxiliary single link, an active local session that is
    /// streaming over USB with control available, and the current Android control unlocked. An
    /// auxiliary link therefore always disables it.
    /// </summary>
    private bool HasUsbPhoneControl =>
        !HasAuxiliarySingleLink
        && HasPhoneSession
        && PhoneStatus.State == AndroidPhoneSourceState.Streaming
        && PhoneStatus.Transport == AndroidPhoneSourceTransport.Usb
        && PhoneStatus.ControlAvailable
        && ViewModel.IsCurrentAndroidControlUnlocked;

    /// <summary>
    /// Managed control uses the single-view source, which may be the auxiliary link, and needs
    /// streaming, a prepared device and an owner other than None.
    /// </summary>
    private bool HasManagedPhonePreviewControl =>
        HasSingleViewPhoneSource
        && SingleViewPhoneStatus.State == AndroidPhoneSourceState.Streaming
        && ActiveSingleViewPhoneControl.DevicePrepared
        && ActiveSingleViewPhoneControl.ControlOwner != PhoneControlOwner.None;

    private bool HasPhonePreviewControl => HasUsbPhoneControl || HasManagedPhonePreviewControl;

    /// <summary>
    /// USB control always counts as manual; managed control counts only when the owner is Manual
    /// and manual control is available.
    /// </summary>
    private bool HasManualPhonePreviewControl =>
        HasUsbPhoneControl
        || (HasManagedPhonePreviewControl
            && ActiveSingleViewPhoneControl.ControlOwner == PhoneControlOwner.Manual
            && ActiveSingleViewPhoneControl.ManualControlAvailable);

    /// <summary>
    /// Outside director mode, exactly one of the standard device selector and the phone identity is
    /// shown; in director mode both are collapsed.
    /// </summary>
    public Visibility StandardDeviceSelectorVisibility
        => ViewModel.IsDirectorMode || HasSingleViewPhoneSource
            ? Visibility.Collapsed : Visibility.Visible;

    public Visibility PhoneSourceIdentityVisibility =>
        ViewModel.IsDirectorMode || !HasSingleViewPhoneSource
            ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Device selection is disabled while the studio session holds output ownership.
    /// </summary>
    public bool CanSelectSingleViewDevice =>
        !StudioSession.HasOutputOwnership;

    /// <summary>
    /// Tied to USB control only; managed control over a link does not show these buttons.
    /// </summary>
    public Visibility PhoneControlVisibility =>
        !HasUsbPhoneControl
            ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Dismissal hides the whole badge, while minimizing, handled by the next property, collapses
    /// only its details.
    /// </summary>
    public Visibility PhoneControlBadgeVisibility =>
        HasUsbPhoneControl && !_phoneControlBadgeDismissed
            ? Visibility.Visible : Visibility.Collapsed;

    public Visibility PhoneControlBadgeDetailsVisibility =>
        _phoneControlBadgeMinimized ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// The latency warning applies only to the PririliaLink transport and stays hidden once
    /// dismissed.
    /// </summary>
    public Visibility PhoneWifiWarningVisibility =>
        HasSingleViewPhoneSource
        && SingleViewPhoneStatus.Transport == AndroidPhoneSourceTransport.PririliaLink
        && !_phoneWifiWarningDismissed
            ? Visibility.Visible : Visibility.Collapsed;

    public string PhoneSourceTransportText => SingleViewPhoneStatus.Transport switch
    {
        AndroidPhoneSourceTransport.Usb => L10n.L("android_source/mode_usb"),
        AndroidPhoneSourceTransport.PririliaLink => L10n.L("android_source/mode_link"),
        _ => "—"
    };

    /// <summary>
    /// Empty when there is no single-view phone source or when the owner is neither Manual nor AI.
    /// </summary>
    public string PhoneSourceControlOwnerText => !HasSingleViewPhoneSource ? "" :
        ActiveSingleViewPhoneControl.ControlOwner switch
    {
        PhoneControlOwner.Manual => L10n.L("phone_ai_control/manual_mode"),
        PhoneControlOwner.AI => L10n.L("phone_ai_control/ai_mode"),
        _ => ""
    };

    /// <summary>
    /// Visible while at least one control channel is producible.
    /// </summary>
    public Visibility PhoneSourceControlHealthVisibility =>
        HasSingleViewPhoneSource
        && (ActiveSingleViewPhoneControl.ManualControlAvailable || ActiveSingleViewPhoneControl.AIControlAvailable)
            ? Visibility.Visible : Visibility.Collapsed;

    public string PhoneSourceIdentityText
    {
        get
        {
            // Parts are joined with " · "; the owner part is dropped when empty. For example, with
            // no device label and no presentation over USB in manual mode, the text is "Android",
            // the USB mode text and the manual mode text.
            var owner = PhoneSourceControlOwnerText;
            var prefix = SingleViewPhoneDisplayName + " · " + PhoneSourceTransportText;
            return string.IsNullOrWhiteSpace(owner) ? prefix : prefix + " · " + owner;
        }
    }

    /// <summary>
    /// Resolved from the single-view status and director mode; the entry text, badge text, badge
    /// visibility and button brush all switch on this one state.
    /// </summary>
    private SelvoNor.CoreLogic.PhoneSourceEntryState LinkEntryState =>
        SelvoNor.CoreLogic.PhoneSourceEntryPolicy.Resolve(
            SingleViewPhoneStatus, ViewModel.IsDirectorMode);

    public string PhoneSourceEntryText
    {
        get
        {
            // The default branch covers None and any other state, giving the generic entry label.
            switch (LinkEntryState)
            {
                case SelvoNor.CoreLogic.PhoneSourceEntryState.AddSource:
                    return L10n.L("windows/link/add_source");
                case SelvoNor.CoreLogic.PhoneSourceEntryState.Connected:
                    return L10n.L("windows/link/connected");
                case SelvoNor.CoreLogic.PhoneSourceEntryState.Connecting:
                    return L10n.L("windows/link/connecting");
                case SelvoNor.CoreLogic.PhoneSourceEntryState.WaitingForVideo:
                    return L10n.L("windows/link/waiting_video");
                case SelvoNor.CoreLogic.PhoneSourceEntryState.Error:
                    return L10n.L("windows/link/error");
                default:
                    return L10n.L("android_source/entry");
            }
        }
    }

    public string PhoneSourceStatusBadgeText
    {
        get
        {
            // AddSource and None fall to the empty default, and PhoneSourceStatusBadgeVisibility
            // collapses the badge for exactly those two states.
            switch (LinkEntryState)
            {
                case SelvoNor.CoreLogic.PhoneSourceEntryState.Connected:
                    return L10n.L("windows/link_hub/state/active");
                case SelvoNor.CoreLogic.PhoneSourceEntryState.Connecting:
                    return L10n.L("windows/link_hub/state/connecting");
                case SelvoNor.CoreLogic.PhoneSourceEntryState.WaitingForVideo:
                    return L10n.L("pririlia_link/receive_waiting");
                case SelvoNor.CoreLogic.PhoneSourceEntryState.Error:
                    return L10n.L("sidebar/error");
                default:
                    return string.Empty;
            }
        }
    }

    public Visibility PhoneSourceStatusBadgeVisibility =>
        LinkEntryState is
            SelvoNor.CoreLogic.PhoneSourceEntryState.None or
            SelvoNor.CoreLogic.PhoneSourceEntryState.AddSource
            ? Visibility.Collapsed
            : Visibility.Visible;

    /// <summary>
    /// Director mode always shows its hint. Without a phone source only the entry text is shown;
    /// otherwise the identity tooltip follows on a new line.
    /// </summary>
    public string PhoneSourceEntryTooltip => ViewModel.IsDirectorMode
        ? L10n.L("windows/link/director_hint")
        : !HasSingleViewPhoneSource
            ? PhoneSourceEntryText
            : PhoneSourceEntryText + "\n" + PhoneSourceIdentityTooltip;

    /// <summary>
    /// Any transport other than USB or PririliaLink uses the fallback glyph.
    /// </summary>
    public string AndroidPhoneSourceButtonGlyph => SingleViewPhoneStatus.Transport switch
    {
        AndroidPhoneSourceTransport.Usb => "\uE88E",
        AndroidPhoneSourceTransport.PririliaLink => "\uE701",
        _ => "\uE8EA"
    };

    /// <summary>
    /// Appends the audio state to the identity text with the same " · " separator.
    /// </summary>
    public string PhoneSourceIdentityTooltip =>
        PhoneSourceIdentityText + " · " + PhoneSourceAudioText;

    /// <summary>
    /// Any audio state other than the three named ones shows the unknown text.
    /// </summary>
    public string PhoneSourceAudioText => SingleViewPhoneStatus.AudioState switch
    {
        AndroidPhoneAudioState.Receiving   => L10n.L("android_source/audio_receiving"),
        AndroidPhoneAudioState.Unavailable => L10n.L("android_source/audio_unavailable"),
        AndroidPhoneAudioState.Waiting     => L10n.L("android_source/audio_waiting"),
        _ => L10n.L("android_source/audio_unknown")
    };

    /// <summary>
    /// Connecting and WaitingForVideo share one color; None, AddSource and any other state take the
    /// default color.
    /// </summary>
    public Microsoft.UI.Xaml.Media.SolidColorBrush AndroidPhoneSourceButtonBrush =>
        new Microsoft.UI.Xaml.Media.SolidColorBrush(
            LinkEntryState switch
            {
                SelvoNor.CoreLogic.PhoneSourceEntryState.Connected =>
                    Windows.UI.Color.FromArgb(0xFF, 0x18, 0x73, 0x41),
                SelvoNor.CoreLogic.PhoneSourceEntryState.Error =>
                    Windows.UI.Color.FromArgb(0xFF, 0xAA, 0x2D, 0x2D),
                SelvoNor.CoreLogic.PhoneSourceEntryState.Connecting or
                SelvoNor.CoreLogic.PhoneSourceEntryState.WaitingForVideo =>
                    Windows.UI.Color.FromArgb(0xFF, 0x80, 0x57, 0x00),
                _ => Windows.UI.Color.FromArgb(0xFF, 0xA0, 0x43, 0x00)
            });

    public string PhoneControlStatusText => L10n.L("android_source/control_active");

    /// <summary>
    /// Uses the local phone status label, not the single-view display name, defaulting to
    /// "Android".
    /// </summary>
    public string PhoneControlToastText =>
        L10n.L("android_source/control_toast", PhoneStatus.DeviceLabel ?? "Android");

    /// <summary>
    /// Joins the latency warning and the control-unavailable note with a single space.
    /// </summary>
    public string PhoneWifiWarningText =>
        L10n.L("android_source/wifi_latency_warning") + " " + L10n.L("android_source/wifi_control_unavailable");

    /// <summary>
    /// These labels are fixed localized strings that do not depend on ViewModel state.
    /// </summary>
    public string MinimizePhoneHintTooltip => L10n.L("android_source/hint_minimize");
    public string DismissPhoneHintTooltip => L10n.L("android_source/hint_dismiss");
    public string PhoneBackTooltip => L10n.L("android_source/control_back");
    public string PhoneHomeTooltip => L10n.L("android_source/control_home");
    public string PhoneRecentTooltip => L10n.L("android_source/control_recent");
    public string PhoneVolumeDownTooltip => L10n.L("android_source/control_volume_down");
    public string PhoneVolumeUpTooltip => L10n.L("android_source/control_volume_up");
    public string PhonePowerTooltip => L10n.L("android_source/control_power");
}

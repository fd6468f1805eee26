/*
 * Turns each Android phone source status into dialog state: telemetry for paired-link attempts,
 * busy flags, status glyph and text, and which control panels are shown or enabled. ApplyStatus is
 * the central path and calls the presentation helpers below it. Outside the production receiver it
 * also calls UpdateSourceVerification; inside it, UpdateSourceVerification calls ApplyStatus with
 * DestinationStatus instead, so the two never recurse. The _pririlia fields carry one link attempt
 * across status updates until ResetPririliaLinkAttempt clears them. Integer in-flight flags are
 * combined with plain booleans in IsEffectiveBusy.
 */
using CommunityToolkit.WinUI.Controls;
using System.Runtime.InteropServices;
using SelvoNor;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using QRCoder;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Display;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
{

    /// <summary>
    /// Applies one status snapshot to every status-dependent part of the dialog and reports link
    /// telemetry when the state changes.
    /// </summary>
    private void ApplyStatus(AndroidPhoneSourceStatus status)
    {
        UpdateQuickPairConnectionState(status);
        // Once the session reaches any post-launch state, the launch is no longer pending.
        // Clearing the flag atomically drops it from IsEffectiveBusy.
        if (status.State is AndroidPhoneSourceState.Connecting or AndroidPhoneSourceState.Bootstrapping
            or AndroidPhoneSourceState.WaitingForVideo or AndroidPhoneSourceState.Streaming)
            Interlocked.Exchange(ref _sessionLaunchInFlight, 0);
        if (status.State == AndroidPhoneSourceState.Streaming)
            FirstFrameActivationSignal.Notify();
        // The first status only records a baseline. After that, telemetry fires only on a real
        // state change, and only for the link transport or while an attempt route is recorded.
        if (_lastPririliaLinkState is null)
            _lastPririliaLinkState = status.State;
        else if (_lastPririliaLinkState != status.State &&
                 (status.Transport == AndroidPhoneSourceTransport.PririliaLink ||
                  _pririliaAttemptRoute is not null))
        {
            if (status.State == AndroidPhoneSourceState.Streaming)
            {
                // Both success events share one duration. For example, an attempt started 1500 ms
                // ago reports 1500 for each; with no recorded start the duration is null.
                var durationMs = DurationSince(_pririliaAttemptStartedAtUtc);
                _ = TelemetryService.ReportPririliaLinkEventAsync(
                    "pairing_finished", "receiver", _pririliaAttemptRoute,
                    "success", durationMs: durationMs);
                _ = TelemetryService.ReportPririliaLinkEventAsync(
                    "first_frame", "receiver", _pririliaAttemptRoute,
                    "success", durationMs: durationMs);
                // Marking streaming makes a later Error or Stopped report a disconnect instead of
                // a pairing result. Clearing the start time stops later durations from measuring
                // from this attempt.
                _pririliaWasStreaming = true;
                _pririliaAttemptStartedAtUtc = null;
            }
            else if (status.State == AndroidPhoneSourceState.Error)
            {
                // The checks run in order: receiver limit first, then any detail mentioning a
                // pairing code, then the exact timeout key. Anything else is "unknown", and a
                // limit error that also mentions a pairing code counts as a limit error.
                var errorCategory = PririliaLinkProtocol.IsReceiverLimitError(status.Detail)
                    ? "receiver_limit_reached"
                    : status.Detail?.Contains("pairing code", StringComparison.OrdinalIgnoreCase) == true
                        ? "pairing_mismatch"
                        : status.Detail == "pririlia_link.connection_timeout"
                            ? "connect_timeout"
                            : "unknown";
                // After streaming, any error is reported as a closed transport, and the computed
                // category is not used.
                if (_pririliaWasStreaming)
                {
                    _ = TelemetryService.ReportPririliaLinkEventAsync(
                        "receiver_disconnected", "receiver", _pririliaAttemptRoute,
                        "error", "transport_closed");
                }
                else
                {
                    _ = TelemetryService.ReportPririliaLinkEventAsync(
                        "pairing_finished", "receiver", _pririliaAttemptRoute,
                        "error", errorCategory, DurationSince(_pririliaAttemptStartedAtUtc));
                }
                // Clears the route, start time and streaming flag, so the next attempt's telemetry
                // starts fresh.
                ResetPririliaLinkAttempt();
            }
            else if (status.State == AndroidPhoneSourceState.Stopped)
            {
                // Only a session that had reached streaming counts as a receiver
                // disconnection.
                if (_pririliaWasStreaming)
                {
                    _ = TelemetryService.ReportPririliaLinkEventAsync(
                        "receiver_disconnected", "receiver", _pririliaAttemptRoute,
                        "cancelled", errorCode: "user_cancelled");
                }
                ResetPririliaLinkAttempt();
            }
            // The last state is only updated inside this branch. A change on a non-link transport
            // with no route therefore leaves the previous value in place.
            _lastPririliaLinkState = status.State;
        }
        // Only Connecting, Bootstrapping and WaitingForVideo count as busy; Streaming, Error and
        // Stopped clear the flag.
        _sessionBusy = IsBusyStatus(status.State);
        UpdateBusyState();
        UpdateReceiverStatusPresentation(status);
        RenderDiscoveredDevices(_service.DiscoveredPririliaLinkDevices);
        StopButton.IsEnabled = status.State != AndroidPhoneSourceState.Stopped;
        // Stop can be enabled yet hidden, because the production receiver never shows it.
        StopButton.Visibility = !IsProductionReceiver && status.State != AndroidPhoneSourceState.Stopped
            ? Visibility.Visible
            : Visibility.Collapsed;

        if (!IsProductionReceiver)
        {
        // Phone AI is always allowed over non-link transports. Over the link it needs the
        // service's control eligibility; without it the tooltip shows the alternate text and the
        // button stays off.
        var canUsePhoneAI = status.Transport != AndroidPhoneSourceTransport.PririliaLink ||
            _service.PririliaLinkControlEligible;
        PhoneAIButton.IsEnabled = status.State == AndroidPhoneSourceState.Streaming && canUsePhoneAI;
        ToolTipService.SetToolTip(
            PhoneAIButton,
            canUsePhoneAI ? L10n.L("phone_ai_control/description") : StudioText.Key("s_5dcb6001b5"));
        }

        // The unlock state comes from the main window's view model. A missing window or view model
        // counts as locked.
        var usbControlsVisible = !IsProductionReceiver &&
                                 AndroidPhoneSourceService.ShouldShowUsbControls(status);
        var record = App.MainWindow?.ViewModel;
        var unlocked = record?.IsCurrentAndroidControlUnlocked == true;
        UsbControlsPanel.Visibility = usbControlsVisible ? Visibility.Visible : Visibility.Collapsed;
        // While USB controls are visible, exactly one of the locked panel and the actions panel is
        // shown, depending on unlock.
        ControlLockedPanel.Visibility = usbControlsVisible && !unlocked
            ? Visibility.Visible : Visibility.Collapsed;
        var badge = record?.CurrentAndroidControlAccessBadge ?? "";
        ControlTierBadgeText.Text = badge;
        // A null badge becomes an empty string, which hides the badge.
        ControlTierBadge.Visibility = badge.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        ControlActionsPanel.Visibility = usbControlsVisible && unlocked
            ? Visibility.Visible : Visibility.Collapsed;
        BackButton.IsEnabled = HomeButton.IsEnabled = RecentButton.IsEnabled =
            usbControlsVisible && unlocked;
        ControlTextBox.IsEnabled = SendTextButton.IsEnabled = PasteClipboardButton.IsEnabled =
            usbControlsVisible && unlocked;
        SendFilesButton.IsEnabled = InstallApkButton.IsEnabled = usbControlsVisible && unlocked;

        // The production receiver skips verification here, because there UpdateSourceVerification
        // would call back into ApplyStatus.
        if (!IsProductionReceiver)
        {
            UpdateWirelessDebugVisibility();
            UpdateSourceVerification();
        }
        UpdateRolePresentation();
    }

    /// <summary>
    /// Maps the state to a glyph and a localized line. Streaming shows the device label (defaulting
    /// to "Android"), the transport mode and the audio state.
    /// </summary>
    private void UpdateReceiverStatusPresentation(AndroidPhoneSourceStatus status)
    {
        StatusGlyph.Text = status.State switch
        {
            AndroidPhoneSourceState.Streaming => "✓",
            AndroidPhoneSourceState.Error => "!",
            AndroidPhoneSourceState.Stopped => "○",
            _ => "…"
        };
        StatusText.Text = status.State switch
        {
            AndroidPhoneSourceState.Stopped => L10n.L("android_source/status_companion_ready"),
            AndroidPhoneSourceState.Streaming => $"{L10n.L("android_source/status_ready", status.DeviceLabel ?? "Android")} · {(status.Transport == AndroidPhoneSourceTransport.Usb ? L10n.L("android_source/mode_usb") : L10n.L("android_source/mode_link"))} · {FormatAudioState(status.AudioState)}",
            AndroidPhoneSourceState.Error => L10n.L("android_source/status_error",
                LocalizePririliaLinkDetail(status.Detail, status.NetworkDiagnosis)),
            AndroidPhoneSourceState.Connecting => L10n.L("pririlia_link/connecting") + " · " + status.Detail,
            AndroidPhoneSourceState.WaitingForVideo => L10n.L("pririlia_link/receive_waiting"),
            _ => status.Detail ?? status.State.ToString()
        };
    }

    private bool IsPririliaLinkStreaming =>
        DestinationStatus.State == AndroidPhoneSourceState.Streaming &&
        DestinationStatus.Transport == AndroidPhoneSourceTransport.PririliaLink;

    private void ResetPririliaLinkAttempt()
    {
        _pririliaAttemptStartedAtUtc = null;
        _pririliaAttemptRoute = null;
        _pririliaWasStreaming = false;
    }

    /// <summary>
    /// Whole milliseconds since the start, truncated and clamped at zero if the clock moves
    /// backward. A null start gives null.
    /// </summary>
    private static int? DurationSince(DateTime? startedAtUtc) =>
        startedAtUtc is { } startedAt
            ? Math.Max(0, (int)(DateTime.UtcNow - startedAt).TotalMilliseconds)
            : null;

    /// <summary>
    /// The timeout key prefers a message chosen by the network diagnosis and uses the generic
    /// timeout text when no resource key is found. Empty or null details read as unknown, and
    /// unmatched details are shown raw.
    /// </summary>
    private static string LocalizePririliaLinkDetail(string? detail, string? networkDiagnosis = null) =>
        detail switch
        {
            "pririlia_link.connection_timeout" =>
                PririliaLinkNetworkDiagnosisPresentation.ResourceKey(networkDiagnosis) is { } resourceKey
                    ? L10n.L(resourceKey)
                    : L10n.L("pririlia_link/connection_timeout"),
            "pririlia_link.sender_video_timeout" => L10n.L("pririlia_link/sender_video_timeout"),
            "" or null => L10n.L("common/unknown"),
            _ when PririliaLinkProtocol.IsReceiverLimitError(detail) =>
                L10n.L("pririlia_link/receiver_limit_reached"),
            _ when detail?.Contains("pairing code", StringComparison.OrdinalIgnoreCase) == true =>
                L10n.L("pririlia_link/pairing_code_mismatch"),
            _ => detail
        };

    private static string FormatAudioState(AndroidPhoneAudioState state) => state switch
    {
        AndroidPhoneAudioState.Receiving => L10n.L("android_source/audio_receiving"),
        AndroidPhoneAudioState.Unavailable => L10n.L("android_source/audio_unavailable"),
        AndroidPhoneAudioState.Waiting => L10n.L("android_source/audio_waiting"),
        _ => L10n.L("android_source/audio_unknown")
    };

    /// <summary>
    /// USB cards refresh on every call, before the production early return.
    /// </summary>
    private void UpdateSourceVerification()
    {
        UpdateUsbCards();

        // In production the dialog hosts the one-way receiver and shows its
        // actual connection state instead.
        if (IsProductionReceiver)
        {
            if (!_isClosed) ApplyStatus(DestinationStatus);
            return;
        }

        var status = _service.CurrentStatus;
        // Verification only applies while streaming or waiting for video.
        var active = status.State is AndroidPhoneSourceState.Streaming or AndroidPhoneSourceState.WaitingForVideo;
        var selectedRoute = RoleTabView.SelectedItem;
        // The card shows only when the live transport matches the selected tab: the Wi-Fi tab
        // expects the link and the USB tab expects USB. Any other tab hides it.
        var isCurrentRouteStatus = selectedRoute == WifiTab
            ? status.Transport == AndroidPhoneSourceTransport.PririliaLink
            : selectedRoute == UsbTab && status.Transport == AndroidPhoneSourceTransport.Usb;
        SourceVerificationCard.Visibility = active && isCurrentRouteStatus
            ? Visibility.Visible
            : Visibility.Collapsed;
        // When inactive, the method returns before writing the texts, so the hidden card keeps its
        // previous values.
        if (!active)
        {
            return;
        }

        var transport = status.Transport == AndroidPhoneSourceTransport.Usb
            ? L10n.L("android_source/mode_usb")
            : L10n.L("android_source/mode_link");
        VerificationDeviceText.Text = $"{status.DeviceLabel ?? "Android"} · {transport}";
        // The video line is built from the capture service's live measurements, with the frame
        // rate at one decimal, e.g. "1920×1080 · 29.9 FPS · H.264".
        VerificationVideoText.Text = $"{_captureService.CurrentWidth}×{_captureService.CurrentHeight} · {_captureService.MeasuredFps:F1} FPS · H.264";
        VerificationAudioText.Text = FormatAudioState(status.AudioState);
        // The USB card mirrors the verification audio text so the two always agree.
        UsbAudioStatusText.Text = VerificationAudioText.Text;
        VerificationLinkText.Text = transport;
    }

    /// <summary>
    /// Each in-flight flag is an int where nonzero means pending, read with Volatile.Read so the
    /// latest written value is seen.
    /// </summary>
    private bool IsWirelessPairInFlight =>
        Volatile.Read(ref _wirelessPairInFlight) != 0;
    private bool IsSessionSwitchInFlight =>
        Volatile.Read(ref _sessionSwitchInFlight) != 0;
    private bool IsSessionLaunchInFlight =>
        Volatile.Read(ref _sessionLaunchInFlight) != 0;
    private bool IsSessionRetryInFlight =>
        Volatile.Read(ref _sessionRetryInFlight) != 0;
    /// <summary>
    /// The dialog is busy while any of the seven conditions holds: the UI refresh flags, the
    /// status-derived flag or any in-flight operation.
    /// </summary>
    private bool IsEffectiveBusy =>
        _usbCardLaunchInFlight ||
        _refreshInFlight ||
        _sessionBusy ||
        IsSessionLaunchInFlight ||
        IsSessionRetryInFlight ||
        IsSessionSwitchInFlight ||
        IsWirelessPairInFlight;

    /// <summary>
    /// Matches the states that ApplyStatus stores in _sessionBusy.
    /// </summary>
    private static bool IsBusyStatus(AndroidPhoneSourceState state) =>
        state is AndroidPhoneSourceState.Connecting
            or AndroidPhoneSourceState.Bootstrapping
            or AndroidPhoneSourceState.WaitingForVideo;
}

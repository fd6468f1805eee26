/*
 * Keeps the Android phone source dialog's quick-pair panel and connect buttons in step with the
 * current connection status, and records when a link pairing attempt begins. When a link session
 * starts streaming, the quick-pair view swaps its QR code and refresh controls for a connected
 * summary. When the status leaves streaming, the pairing view comes back. The _quickPairConnected
 * flag makes the once-per-connection steps run only on the first streaming update. Link failure
 * detail strings are turned into localized text, and the busy state decides which buttons can be
 * pressed.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
{
    private void UpdateQuickPairConnectionState(AndroidPhoneSourceStatus status)
    {
        // A wireless session counts as live while it is connecting, waiting for video or streaming
        // over the link transport; USB or idle states leave both tabs usable.
        var wirelessHasLiveSession = status.Transport == AndroidPhoneSourceTransport.PririliaLink &&
            status.State is AndroidPhoneSourceState.Connecting or AndroidPhoneSourceState.WaitingForVideo
                or AndroidPhoneSourceState.Streaming;
        // During a live session, only the selected tab stays enabled, which stops a switch of
        // receive route mid-session.
        QuickPairTab.IsEnabled = !wirelessHasLiveSession ||
            ReceiveRouteTabView.SelectedItem == QuickPairTab;
        ManualTab.IsEnabled = !wirelessHasLiveSession ||
            ReceiveRouteTabView.SelectedItem == ManualTab;

        if (status.State == AndroidPhoneSourceState.Streaming &&
            status.Transport == AndroidPhoneSourceTransport.PririliaLink)
        {
            // The generation bump and timer stop run once per transition into streaming, not on
            // every streaming status update.
            if (!_quickPairConnected)
            {
                _quickPairConnected = true;
                _quickPairRefreshGeneration++;
                _quickPairRefreshTimer.Stop();
            }

            QuickPairProgress.IsActive = false;
            QuickPairProgress.Visibility = Visibility.Collapsed;
            QuickPairTitleText.Visibility = Visibility.Collapsed;
            QuickPairHintText.Visibility = Visibility.Collapsed;
            QuickPairNetworkHintText.Visibility = Visibility.Collapsed;
            QuickPairQRCode.Source = null;
            QuickPairQRCode.Visibility = Visibility.Collapsed;
            QuickPairQrPanel.Visibility = Visibility.Collapsed;
            QuickPairRefreshButton.IsEnabled = false;
            QuickPairRefreshButton.Visibility = Visibility.Collapsed;
            QuickPairErrorText.Text = "";
            QuickPairErrorText.Visibility = Visibility.Collapsed;
            QuickPairConnectedPanel.Visibility = Visibility.Visible;
            QuickPairConnectedDeviceText.Text = status.DeviceLabel ?? L10n.L("settings/device");
            // Only Tls13Pinned gets the encryption text and success style; any other mode gets the
            // legacy notice and secondary style.
            QuickPairConnectedSecurityText.Text = CurrentConnectionMetrics.SecurityMode ==
                CoreLogic.PririliaLinkSecurityMode.Tls13Pinned
                ? L10n.L("pririlia_link/end_to_end_encryption_active")
                : L10n.L("pririlia_link/legacy_security_notice");
            QuickPairConnectedSecurityText.Style = CurrentConnectionMetrics.SecurityMode ==
                CoreLogic.PririliaLinkSecurityMode.Tls13Pinned
                ? (Style)Application.Current.Resources["PririliaLinkSuccessTextStyle"]
                : (Style)Application.Current.Resources["PririliaLinkSecondaryTextStyle"];
            // A production receiver shows a fixed string and skips the capture metrics.
            if (IsProductionReceiver)
            {
                QuickPairConnectedVideoText.Text = StudioText.Key("s_35f3f6cab0");
                return;
            }

            var width = _captureService.CurrentWidth;
            var height = _captureService.CurrentHeight;
            // Measured FPS is preferred when positive. For example, 1920×1080 with measured 0 and
            // current 30 gives "1920×1080 · 30.0 FPS"; zero size and zero FPS give "—".
            var fps = _captureService.MeasuredFps > 0
                ? _captureService.MeasuredFps
                : _captureService.CurrentFps;
            QuickPairConnectedVideoText.Text = width > 0 && height > 0
                ? $"{width}×{height} · {(fps > 0 ? $"{fps:F1} FPS" : "— FPS")}"
                : fps > 0 ? $"{fps:F1} FPS" : "—";
            return;
        }

        // Any non-streaming status clears the flag, so the next streaming update repeats the
        // once-only steps.
        _quickPairConnected = false;
        QuickPairConnectedPanel.Visibility = Visibility.Collapsed;
        QuickPairTitleText.Visibility = Visibility.Visible;
        QuickPairHintText.Visibility = Visibility.Visible;
        // The streaming branch empties the error text, so after a disconnect the network hint
        // stays hidden until a new error is written.
        QuickPairNetworkHintText.Visibility = string.IsNullOrWhiteSpace(QuickPairErrorText.Text)
            ? Visibility.Collapsed
            : Visibility.Visible;
        QuickPairQRCode.Visibility = Visibility.Visible;
        QuickPairQrPanel.Visibility = Visibility.Visible;
        QuickPairRefreshButton.Visibility = Visibility.Visible;
        QuickPairRefreshButton.IsEnabled = true;
        QuickPairErrorText.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// The telemetry task is discarded rather than awaited, so the attempt starts without waiting
    /// for the report.
    /// </summary>
    private void StartPririliaLinkAttempt(string route)
    {
        _pririliaAttemptRoute = route;
        _pririliaAttemptStartedAtUtc = DateTime.UtcNow;
        _pririliaWasStreaming = false;
        _ = TelemetryService.ReportPririliaLinkEventAsync(
            "pairing_started", "receiver", route);
    }

    private static string LocalizePririliaLinkDetail(string detail)
    {
        // Cases are checked in order: exact keys first, then empty or null to "unknown" (so the
        // limit check never sees null), then receiver limit, then a case-insensitive "pairing
        // code" match. For example, "Wrong Pairing Code" maps to the mismatch text, and unmatched
        // details pass through unchanged.
        return detail switch
        {
            "pririlia_link.connection_timeout" => L10n.L("pririlia_link/connection_timeout"),
            "pririlia_link.sender_video_timeout" => L10n.L("pririlia_link/sender_video_timeout"),
            "" or null => L10n.L("common/unknown"),
            _ when CoreLogic.PririliaLinkProtocol.IsReceiverLimitError(detail) =>
                L10n.L("pririlia_link/receiver_limit_reached"),
            _ when detail?.Contains("pairing code", StringComparison.OrdinalIgnoreCase) == true =>
                L10n.L("pririlia_link/pairing_code_mismatch"),
            _ => detail,
        };
    }

    private void UpdateBusyState()
    {
        var busy = IsEffectiveBusy;
        // Uses the same three live states as the tab logic, but reads the destination status.
        var incomingLinkBusy = DestinationStatus.Transport == AndroidPhoneSourceTransport.PririliaLink &&
            DestinationStatus.State is AndroidPhoneSourceState.Connecting
                or AndroidPhoneSourceState.WaitingForVideo or AndroidPhoneSourceState.Streaming;
        StatusProgress.IsActive = busy;
        RefreshButton.IsEnabled = !busy;
        // USB connect also needs bundled resources and a ready selected device.
        UsbConnectButton.IsEnabled = !busy && _service.HasBundledResources &&
            _selectedUsbDeviceIsReady;
        // Link connect stays blocked while an incoming link session is live, even when the dialog
        // is not busy.
        LinkConnectButton.IsEnabled = !busy && !incomingLinkBusy;
        if (!IsProductionReceiver)
            UpdateWirelessPairAvailability();
        UpdateUsbCards();
    }
}

/*
 * Drives the dialog's desktop-sharing controls, its QR quick-pair listener and its Android/USB
 * refresh. ApplyDesktopSenderSnapshot turns each sender snapshot into share start/stop events on
 * state changes, then sets the sharing controls and locks the other tabs. For quick pairing,
 * RefreshQuickPairAsync installs a listener session and shows its QR code. A phone's request goes
 * through OnQuickPairRequested, which checks it on the UI thread without changing anything and
 * returns a prepared route. The route's commit delegate, CommitQuickPairRouteAsync, connects the
 * service and returns a lease, and RollbackQuickPairSessionAsync undoes a failed attempt keyed by
 * its destination generation. Refresh paths use in-flight flags and recheck _isClosed after each
 * await so a closed dialog's controls are not touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using QRCoder;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace SelvoNor.Views
{
    public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
    {
        /// <summary>
        /// Compares the snapshot state with the last state seen, so share_started and share_stopped
        /// are reported once per transition rather than per snapshot, then recomputes the
        /// desktop-sharing controls and tab enablement from the snapshot.
        /// </summary>
        private void ApplyDesktopSenderSnapshot(WindowsDesktopSenderSnapshot snapshot)
        {
            // The first snapshot only records the state and reports nothing, so a dialog opened
            // mid-share emits no share_started; the start time is still set so a later stop
            // carries a duration.
            if (_lastDesktopSenderState is null)
            {
                _lastDesktopSenderState = snapshot.State;
                if (snapshot.State == WindowsDesktopSenderState.Sharing)
                    _desktopShareStartedAtUtc = DateTime.UtcNow;
            }
            else if (_lastDesktopSenderState != snapshot.State)
            {
                // On entering Sharing, ??= keeps a start time already set when Preparing was seen,
                // so the reported duration includes preparation.
                if (snapshot.State == WindowsDesktopSenderState.Sharing)
                {
                    _desktopShareStartedAtUtc ??= DateTime.UtcNow;
                    _ = TelemetryService.ReportPririliaLinkEventAsync(
                        "share_started",
                        "sender",
                        null,
                        "success",
                        null,
                        null,
                        snapshot.ReceiverCount);
                }
                else if (snapshot.State == WindowsDesktopSenderState.Failed)
                {
                    // Failed is reported as an error stop whatever the previous state was, with a
                    // duration taken from the recorded start time.
                    int? duration = DurationSince(_desktopShareStartedAtUtc);
                    _ = TelemetryService.ReportPririliaLinkEventAsync(
                        "share_stopped",
                        "sender",
                        null,
                        "error",
                        "unknown",
                        duration);
                    // Clearing the start time lets the next Preparing or Sharing transition record
                    // a fresh one.
                    _desktopShareStartedAtUtc = null;
                }
                else if (snapshot.State == WindowsDesktopSenderState.Idle
                         && _lastDesktopSenderState == WindowsDesktopSenderState.Sharing)
                {
                    // Only a Sharing-to-Idle step counts as a successful stop; a Preparing-to-Idle
                    // step matches no branch and reports nothing.
                    int? duration = DurationSince(_desktopShareStartedAtUtc);
                    _ = TelemetryService.ReportPririliaLinkEventAsync(
                        "share_stopped",
                        "sender",
                        null,
                        "success",
                        null,
                        duration);
                    _desktopShareStartedAtUtc = null;
                }
                else if (snapshot.State == WindowsDesktopSenderState.Preparing)
                {
                    // Preparing restarts the clock with a plain assignment, unlike the ??= used
                    // when Sharing begins.
                    _desktopShareStartedAtUtc = DateTime.UtcNow;
                }
                // Updated only inside the changed-state branch; a snapshot repeating the same
                // state skips all reporting and goes straight to the UI refresh below.
                _lastDesktopSenderState = snapshot.State;
            }

            // busy covers Preparing and Sharing; it locks display and quality selection, swaps
            // Start for Stop, and disables the Wi-Fi, USB and capture-card inputs further down.
            bool busy = snapshot.State is WindowsDesktopSenderState.Preparing or WindowsDesktopSenderState.Sharing;
            ShareDesktopProgress.IsActive = snapshot.State == WindowsDesktopSenderState.Preparing;
            ShareDesktopDisplayComboBox.IsEnabled = !busy;
            ShareDesktopQualityComboBox.IsEnabled = !busy;
            // Start also needs a display to be selected, even when idle.
            ShareDesktopStartButton.IsEnabled = !busy && ShareDesktopDisplayComboBox.SelectedItem is not null;
            ShareDesktopStartButton.Visibility = busy ? Visibility.Collapsed : Visibility.Visible;
            ShareDesktopStopButton.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            // The address and pairing-code panel appears only for a LegacyV1 share; other protocol
            // versions use the secure invitation QR set by UpdateDesktopSecureQr.
            ShareDesktopConnectionPanel.Visibility = snapshot.State == WindowsDesktopSenderState.Sharing &&
                                                     snapshot.ProtocolVersion == PririliaLinkProtocolVersion.LegacyV1
                ? Visibility.Visible
                : Visibility.Collapsed;
            // The port shown after the address is the fixed literal 39871, not a snapshot value; a
            // blank address shows a dash instead.
            ShareDesktopAddressText.Text = string.IsNullOrWhiteSpace(snapshot.Address)
                ? "—"
                : $"{snapshot.Address}:{39871}";
            // A blank pairing code shows six bullet placeholders.
            ShareDesktopCodeText.Text = string.IsNullOrWhiteSpace(snapshot.PairingCode)
                ? "••••••"
                : snapshot.PairingCode;
            ShareDesktopReceiverCountText.Text = L10n.L("pririlia_link/desktop_receivers", snapshot.ReceiverCount);
            // The limit only fills the hint text; nothing here compares it with ReceiverCount.
            const int desktopConnectionLimit = 4;
            ShareDesktopLimitText.Text = L10n.L("pririlia_link/desktop_share_active_hint", desktopConnectionLimit);
            ShareDesktopLimitText.Visibility = snapshot.State == WindowsDesktopSenderState.Sharing ? Visibility.Visible : Visibility.Collapsed;
            ShareDesktopSecurityText.Visibility = snapshot.State == WindowsDesktopSenderState.Sharing ? Visibility.Visible : Visibility.Collapsed;
            // Checked in order: encrypted with at least one receiver gives the end-to-end text,
            // else SecureV2 gives the automatic-security text, else the legacy notice. For
            // example, TransportEncrypted true with zero receivers on SecureV2 shows the automatic
            // text, while the style below still picks the success style because it tests
            // TransportEncrypted alone.
            ShareDesktopSecurityText.Text = snapshot.TransportEncrypted && snapshot.ReceiverCount > 0
                ? L10n.L("pririlia_link/end_to_end_encryption_active")
                : snapshot.ProtocolVersion == PririliaLinkProtocolVersion.SecureV2
                    ? L10n.L("pririlia_link/security_automatic")
                    : L10n.L("pririlia_link/legacy_security_notice");
            ShareDesktopSecurityText.Style = snapshot.TransportEncrypted
                ? (Style)Application.Current.Resources["PririliaLinkSuccessTextStyle"]
                : (Style)Application.Current.Resources["PririliaLinkCautionTextStyle"];
            // Called on every snapshot; the method returns at once when the invitation string is
            // unchanged, so the QR is rebuilt only when it differs.
            UpdateDesktopSecureQr(snapshot.SecureInvitation);
            ShareDesktopErrorText.Text = snapshot.Error ?? "";
            WifiTab.IsEnabled = !busy;
            UsbTab.IsEnabled = !busy;
            CaptureCardPanel.IsEnabled = !busy;
            // When not busy, the status glyph and text are left as other code last set them.
            if (busy)
            {
                // Sharing shows the title with the resolution, e.g. Width 1920 and Height 1080
                // give "title · 1920×1080"; Preparing shows an ellipsis glyph and the preparing
                // text.
                StatusGlyph.Text = snapshot.State == WindowsDesktopSenderState.Sharing ? "✓" : "…";
                StatusText.Text = snapshot.State == WindowsDesktopSenderState.Sharing
                    ? $"{L10n.L("pririlia_link/desktop_share_title")} · {snapshot.Width}×{snapshot.Height}"
                    : L10n.L("pririlia_link/desktop_preparing");
            }
            UpdateRolePresentation();
        }

        /// <summary>
        /// Caches the last invitation by ordinal comparison so repeated snapshots do not regenerate
        /// the SVG; null or whitespace hides the image. The cache is written before rendering, so a
        /// render that failed is not retried for the same invitation.
        /// </summary>
        private async void UpdateDesktopSecureQr(string? invitation)
        {
            if (string.Equals(_desktopSecureQrInvitation, invitation, StringComparison.Ordinal)) return;
            _desktopSecureQrInvitation = invitation;
            if (string.IsNullOrWhiteSpace(invitation))
            {
                ShareDesktopSecureQrImage.Visibility = Visibility.Collapsed;
                return;
            }
            try
            {
                // The generator builds an SVG data URI that SvgImageSource loads; an exception
                // from either step lands in the catch.
                ShareDesktopSecureQrImage.Source = new SvgImageSource(
                    new Uri(PririliaDirectorSecureQrGenerator.CreateSvgDataUri(invitation)));
                ShareDesktopSecureQrImage.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // The fingerprint and compatibility link remain available even if the
                // optional QR presenter cannot be initialized.
                Logger.Error("DirectorLink", ex, "Director Link secure QR rendering failed");
                // Clearing the source keeps a previous invitation's QR from staying on screen
                // after a failed render.
                ShareDesktopSecureQrImage.Source = null;
                ShareDesktopSecureQrImage.Visibility = Visibility.Collapsed;
            }
        }

        private async void OnQuickPairRefreshClick(object sender, RoutedEventArgs e)
        {
            await RefreshQuickPairAsync();
        }
        /// <summary>
        /// Replaces the quick-pair session with a newly started one and shows its QR, endpoint and
        /// countdown; if starting fails, the old session has already been told to cancel and the QR
        /// is cleared.
        /// </summary>
        private async Task RefreshQuickPairAsync()
        {
            PririliaDirectorQuickPairSession? previous = _quickPairSession;
            // Cancellation of the old session is not awaited, and _quickPairSession keeps pointing
            // at it until the new session is assigned below.
            if (previous is not null) _ = previous.CancelAsync();
            PririliaDirectorQuickPairSession session;
            try
            {
                session = await PririliaDirectorQuickPairSession.StartAsync();
            }
            catch (Exception ex)
            {
                Logger.Error("PririliaLinkQuickPair", ex, "Quick-pair listener failed");
                QuickPairQRCode.Source = null;
                QuickPairErrorText.Text = L10n.L("pririlia_link/quick_pair_unavailable");
                QuickPairNetworkHintText.Visibility = Visibility.Visible;
                return;
            }
            // The dialog can close while StartAsync is pending; the new session is then disposed
            // instead of stored, so no listener is left behind.
            if (_isClosed)
            {
                await session.DisposeAsync();
                return;
            }
            // Captures whether traffic is running when the session is installed: production
            // receivers count their busy or streaming state, other roles count a running service
            // or an in-flight wireless pair.
            bool trafficRunning = IsProductionReceiver
                ? IsEffectiveBusy || IsPririliaLinkStreaming
                : _service.IsRunning || IsWirelessPairInFlight;
            _quickPairSession = session;
            _quickPairTrafficRunning = trafficRunning;
            // The refresh timer is stopped here and this method does not restart it.
            _quickPairRefreshTimer.Stop();
            QuickPairQRCode.Source = session.QuickPairCode.GetImage();
            QuickPairEndpointText.Text = $"{session.Invitation.Host}:{session.Invitation.Port}";
            QuickPairCountdownText.Text = RenderQuickPairCountdown(session.RemainingSeconds);
            QuickPairErrorText.Text = "";
            // The network hint is shown only when the session endpoint is not on a private
            // network.
            QuickPairNetworkHintText.Visibility = session.IsPrivateNetworkEndpoint ? Visibility.Collapsed : Visibility.Visible;
            QuickPairRefreshButton.IsEnabled = true;
            RetainPririliaLinkPresentation();
        }
        /// <summary>
        /// Runs when a phone asks to pair. On the UI thread it validates the request and checks
        /// that no session, recording or share is active, changing nothing, then returns a prepared
        /// route with a new destination generation and a commit delegate, or null to decline.
        /// </summary>
        private Task<PririliaLinkQuickPairPreparedRoute?> OnQuickPairRequested(
            PririliaLinkQuickPairResult result,
            CancellationToken cancellationToken)
        {
            // RunContinuationsAsynchronously keeps the caller's continuation from running inline
            // inside the dispatcher callback when the result is set.
            var completion = new TaskCompletionSource<PririliaLinkQuickPairPreparedRoute?>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            if (!DispatcherQueue.TryEnqueue(() =>
            {
                PririliaLinkPendingProfile? profile = null;
                PririliaLinkSecureInvitation? secureInvitation = result.SecureInvitation;
                // On the secure path profile stays null; the commit path reads only the invitation
                // and identity there.
                if (secureInvitation is not null)
                {
                    // CoreLogic owns the wire-format invariants;
                    // this is only the UI route preflight.
                    try { secureInvitation.Validate(); }
                    catch
                    {
                        completion.TrySetResult(null);
                        return;
                    }

                    // Never silently downgrade an authenticated invitation to the
                    // compatibility V1 route. Missing identity material or a disabled
                    // dependency fails closed before touching current playback/device state.
                    if (result.SecureIdentity is null
                        || !PririliaLinkSecurityV2FeatureGate.IsEnabled
                        || !PririliaLinkSecurityV2FeatureGate.IsOperatingSystemSupported
                        || !string.Equals(secureInvitation.Host, result.Host, StringComparison.Ordinal)
                        || secureInvitation.Port != result.MediaPort)
                    {
                        completion.TrySetResult(null);
                        return;
                    }
                }
                else if (!PririliaLinkPendingProfile.TryCreate(
                             result.Host,
                             result.MediaPort,
                             result.PairingCode,
                             result.DeviceId,
                             result.DeviceName,
                             result.Platform,
                             "qr",
                             out profile) || profile is null)
                {
                    // Legacy path: if TryCreate rejects the host, port, code or device fields, the
                    // request is declined; otherwise profile supplies host, port and pairing code
                    // to the commit.
                    completion.TrySetResult(null);
                    return;
                }

                // Checked after validation on the UI thread, so a request cancelled, or a dialog
                // closed, while the item was queued is declined.
                if (cancellationToken.IsCancellationRequested || _isClosed)
                {
                    completion.TrySetResult(null);
                    return;
                }

                // Preflight only. No service/session/profile mutation occurs here.
                if (IsProductionReceiver)
                {
                    // A production receiver also needs the owner callback to return exactly true;
                    // a null callback and a false result both decline.
                    if (IsEffectiveBusy || IsPririliaLinkStreaming || _productionOwnerCurrent?.Invoke() != true)
                    {
                        completion.TrySetResult(null);
                        return;
                    }
                }
                else
                {
                    // Other roles decline while a wireless pair or the service is running, when
                    // the service says the session cannot switch during recording, or while the
                    // desktop sender is preparing or sharing.
                    bool busy = IsWirelessPairInFlight
                        || _service.IsRunning
                        || !AndroidPhoneSourceService.CanSwitchSession(
                            _isRecording() || _captureService.IsPhoneSourceRecordingActive)
                        || _desktopSender.Snapshot.State is WindowsDesktopSenderState.Preparing
                            or WindowsDesktopSenderState.Sharing;
                    if (busy)
                    {
                        completion.TrySetResult(null);
                        return;
                    }
                }

                // Interlocked.Increment gives each accepted request its own rising generation,
                // e.g. 0 becomes 1 on the first accept; rollback later clears the active
                // generation only if it still matches this value.
                long destinationGeneration =
                    Interlocked.Increment(ref _nextQuickPairDestinationGeneration);
                // The commit delegate captures result, profile and generation; nothing connects
                // until the caller invokes it.
                completion.TrySetResult(new PririliaLinkQuickPairPreparedRoute(
                    destinationGeneration,
                    commitCancellation => CommitQuickPairRouteAsync(
                        result,
                        profile,
                        destinationGeneration,
                        commitCancellation),
                    null));
            }))
            {
                // If the dispatcher queue refuses the work item, the request is declined at once.
                completion.TrySetResult(null);
            }
            // WaitAsync lets the returned task end on cancellation even if the dispatcher item
            // never runs; later TrySetResult calls on the abandoned source do not throw.
            return completion.Task.WaitAsync(cancellationToken);
        }
        /// <summary>
        /// Invoked through the prepared route: on the UI thread it connects the service by the
        /// secure or legacy route, installs a new session CancellationTokenSource and returns a
        /// lease with the generation, listener port, session token and a rollback callback. A
        /// decline or failure rolls back and yields null.
        /// </summary>
        private Task<PririliaLinkQuickPairRouteLease?> CommitQuickPairRouteAsync(
            PririliaLinkQuickPairResult result,
            PririliaLinkPendingProfile profile,
            long destinationGeneration,
            CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<PririliaLinkQuickPairRouteLease?>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            // The local async function starts on the dispatcher and its task is discarded, so its
            // outcome travels only through completion; unlike the preflight, this returned task is
            // not tied to the token.
            if (!DispatcherQueue.TryEnqueue(() => _ = CommitQuickPairRouteOnDispatcherAsync()))
            {
                completion.TrySetResult(null);
            }
            return completion.Task;

            async Task CommitQuickPairRouteOnDispatcherAsync()
            {
                // prepared marks that a lease is being built; an exception after it is set skips
                // the rollback in the catch.
                bool prepared = false;
                try
                {
                    if (cancellationToken.IsCancellationRequested || _isClosed)
                    {
                        completion.TrySetResult(null);
                        return;
                    }

                    // Streaming is reset and this generation marked active before any await, so a
                    // rollback passing the same generation can clear it.
                    IsPririliaLinkStreaming = false;
                    _activeQuickPairDestinationGeneration = destinationGeneration;
                    AndroidPhoneSourceConnectResult connect;
                    int listenerPort;
                    if (result.SecureInvitation is not null)
                    {
                        // Blocked and LocalPairingRequired decline without connecting; other
                        // decisions go on to the secure connect.
                        DirectorSecurityDecision decision =
                            await EvaluateSecurityDecisionAsync(result.SecureInvitation);
                        if (decision is DirectorSecurityDecision.Blocked or DirectorSecurityDecision.LocalPairingRequired)
                        {
                            await RollbackQuickPairSessionAsync(destinationGeneration, exactSession: null);
                            completion.TrySetResult(null);
                            return;
                        }
                        // The null-forgiving operators rest on the preflight, which declined any
                        // secure request lacking an identity.
                        connect = await _service.ConnectSecurePririliaLinkAsync(
                            result.SecureInvitation!,
                            result.SecureIdentity!);
                        // The secure route listens on the result's control port, the legacy route
                        // on the profile's transfer port.
                        listenerPort = result.ControlPort;
                    }
                    else
                    {
                        connect = await _service.ConnectPririliaLinkAsync(
                            profile.Host,
                            profile.TransferPort,
                            profile.PairingCode,
                            result.DeviceId,
                            result.DeviceName);
                        listenerPort = profile.TransferPort;
                    }
                    // An Error state rolls back with no session source, so only the active
                    // generation is cleared and the service is not stopped, then the error status
                    // is shown.
                    if (connect.Status.State == AndroidPhoneSourceState.Error)
                    {
                        await RollbackQuickPairSessionAsync(destinationGeneration, exactSession: null);
                        ApplyStatus(connect.Status);
                        completion.TrySetResult(null);
                        return;
                    }

                    // The new source replaces _sessionTaskCts; the lease's token and rollback are
                    // bound to this exact instance.
                    CancellationTokenSource sessionCts = new CancellationTokenSource();
                    _sessionTaskCts = sessionCts;
                    // Ports outside 1 to 65535 are rejected; e.g. a ControlPort of 0 rolls back
                    // with this source, which cancels it and stops the service because it is still
                    // the current source.
                    if (listenerPort <= 0 || listenerPort > 65535 || sessionCts.Token.IsCancellationRequested)
                    {
                        await RollbackQuickPairSessionAsync(destinationGeneration, sessionCts);
                        completion.TrySetResult(null);
                        return;
                    }
                    prepared = true;
                    // The lease's rollback goes through RollbackPreparedQuickPairRouteAsync with
                    // the same generation and source.
                    PririliaLinkQuickPairRouteLease lease = new PririliaLinkQuickPairRouteLease(
                        destinationGeneration,
                        listenerPort,
                        sessionCts.Token,
                        cancellation => RollbackPreparedQuickPairRouteAsync(
                            destinationGeneration,
                            sessionCts,
                            cancellation));
                    completion.TrySetResult(lease);
                }
                catch (Exception ex)
                {
                    Logger.Error("PririliaLinkQuickPair", ex, "PririliaLink connect failed");
                    // The exception message is shown as an error status.
                    ApplyStatus(new AndroidPhoneSourceStatus(
                        AndroidPhoneSourceState.Error,
                        null,
                        ex.Message,
                        AndroidPhoneSourceTransport.None,
                        AndroidPhoneAudioState.Unknown,
                        false,
                        null));
                    // Before a lease exists, only the generation is cleared and the service is
                    // left running.
                    if (!prepared) await RollbackQuickPairSessionAsync(destinationGeneration, exactSession: null);
                    completion.TrySetResult(null);
                }
            }
        }

        /// <summary>
        /// Clears the active generation only if it still equals the given one, so a newer request's
        /// generation survives. Cancels the given source, ignoring disposal, and stops the service
        /// only while that source is still _sessionTaskCts; with a null source only the generation
        /// is cleared.
        /// </summary>
        private async ValueTask RollbackQuickPairSessionAsync(long destinationGeneration, CancellationTokenSource exactSession)
        {
            Interlocked.CompareExchange(ref _activeQuickPairDestinationGeneration, 0, destinationGeneration);
            try { exactSession?.Cancel(); }
            catch (ObjectDisposedException) { }
            if (exactSession is not null && ReferenceEquals(Volatile.Read(in _sessionTaskCts), exactSession))
            {
                await _service.StopAsync();
            }
        }

        /// <summary>
        /// The log and timer stop happen on the calling thread, while the control updates are
        /// queued through the dispatcher.
        /// </summary>
        private void OnQuickPairFailed(Exception error)
        {
            Logger.Error("PririliaLinkQuickPair", error, "Quick-pair listener failed");
            _quickPairRefreshTimer.Stop();
            _ = DispatcherQueue.TryEnqueue(() =>
            {
                QuickPairQRCode.Source = null;
                QuickPairErrorText.Text = L10n.L("pririlia_link/quick_pair_unavailable");
                QuickPairNetworkHintText.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Production receivers restart quick pairing, then show destination status and discovered
        /// devices, with no in-flight guard. Other roles run a guarded probe: Connecting is shown
        /// first, then the USB list is refreshed and the probe result applied, and busy state is
        /// recomputed in finally.
        /// </summary>
        private async Task RefreshAsync()
        {
            if (_isClosed) return;
            if (IsProductionReceiver)
            {
                try
                {
                    await RefreshQuickPairAsync();
                    if (_isClosed) return;
                    ApplyStatus(DestinationStatus);
                    RenderDiscoveredDevices(_service.DiscoveredPririliaLinkDevices);
                }
                catch (Exception ex)
                {
                    ReportUiBoundaryFailure(
                        "Director Link refresh", ex, showStatus: true);
                }
                return;
            }
            // A refresh or wireless pair already running makes this call a no-op rather than
            // queueing another.
            if (_refreshInFlight || IsWirelessPairInFlight) return;
            _refreshInFlight = true;
            try
            {
                UpdateBusyState();
                ApplyStatus(new AndroidPhoneSourceStatus(
                    AndroidPhoneSourceState.Connecting,
                    null,
                    L10n.L("android_source/status_checking"),
                    AndroidPhoneSourceTransport.None,
                    AndroidPhoneAudioState.Unknown,
                    false,
                    null));
                AndroidPhoneSourceProbeResult result = await _service.ProbeAsync();
                // Every await is followed by an _isClosed check so a closed dialog's controls are
                // not updated; finally still clears the flag.
                if (_isClosed) return;
                // showProbeStatus is false so a USB failure does not overwrite the probe status
                // with its own error.
                await RefreshUsbDevicesAsync(showProbeStatus: false);
                if (_isClosed) return;
                ApplyProbe(result);
            }
            catch (Exception ex)
            {
                ReportUiBoundaryFailure("Link source refresh", ex, showStatus: true);
            }
            finally
            {
                _refreshInFlight = false;
                if (!_isClosed)
                {
                    try
                    {
                        // Busy state comes from the service's current status, not from the probe
                        // result.
                        _sessionBusy = IsBusyStatus(_service.CurrentStatus.State);
                        UpdateBusyState();
                    }
                    catch (Exception refreshUiEx)
                    {
                        Logger.Error(
                            "AndroidPhoneSource",
                            refreshUiEx,
                            "Link refresh completion presentation failed");
                    }
                }
            }
        }

        /// <summary>
        /// Fills the USB combo box from ADB, keeping an earlier ready selection where possible. The
        /// card state goes Scanning then Scan, or ResourcesMissing without bundled resources, or
        /// Failed on error; allowDuringWirelessPair lets a wireless pairing flow refresh despite
        /// its own in-flight flag.
        /// </summary>
        private async Task RefreshUsbDevicesAsync(bool showProbeStatus, bool allowDuringWirelessPair = false)
        {
            if (_isClosed || _usbRefreshInFlight || (IsWirelessPairInFlight && !allowDuringWirelessPair)) return;
            _usbRefreshInFlight = true;
            _usbDiscoveryState = _service.HasBundledResources
                ? UsbDiscoveryState.Scanning
                : UsbDiscoveryState.ResourcesMissing;
            UpdateUsbCards();
            try
            {
                UpdateWirelessPairAvailability();
                // Read before the await so the user's selection can be restored after ItemsSource
                // is replaced.
                string? selectedSerial = (UsbDeviceComboBox.SelectedItem as UsbDeviceChoice)?.Serial;
                IReadOnlyList<AdbDeviceInfo> devices = await _service.GetAdbDevicesAsync();
                if (_isClosed) return;
                _usbCardDevices = devices;
                _usbDiscoveryState = _service.HasBundledResources
                    ? UsbDiscoveryState.Scan
                    : UsbDiscoveryState.ResourcesMissing;
                var choices = devices.Select(device =>
                {
                    // The label falls back to the serial when the model is blank, e.g. serial
                    // "ABC123" with no model in Unauthorized state becomes "ABC123 · " plus the
                    // unauthorized text; unknown states show the enum name.
                    string label = string.IsNullOrWhiteSpace(device.Model) ? device.Serial : device.Model!;
                    string stateText = device.State switch
                    {
                        AdbDeviceConnectionState.Ready => L10n.L("android_source/device_authorized"),
                        AdbDeviceConnectionState.Unauthorized => L10n.L("android_source/device_unauthorized"),
                        AdbDeviceConnectionState.Offline => L10n.L("android_source/device_offline"),
                        _ => device.State.ToString()
                    };
                    return new UsbDeviceChoice(
                        device.Serial,
                        label + " · " + stateText,
                        device.State == AdbDeviceConnectionState.Ready);
                }).ToList();
                // SelectReady chooses from the list and the earlier serial; the combo box then
                // selects only the matching choice that is ready, otherwise nothing.
                AdbDeviceInfo? selectedDevice = AdbDeviceListParser.SelectReady(
                    devices,
                    selectedSerial);
                UsbDeviceComboBox.ItemsSource = choices;
                UsbDeviceComboBox.SelectedItem = selectedDevice is null
                    ? null
                    : choices.FirstOrDefault(choice => choice.Serial == selectedDevice.Serial && choice.IsReady);
                UpdateUsbConnectAvailability();
            }
            catch (Exception ex)
            {
                // Failure marks the cards Failed and shows a status only when showProbeStatus is
                // set; finally redraws the cards.
                _usbDiscoveryState = UsbDiscoveryState.Failed;
                ReportUiBoundaryFailure(
                    "USB source refresh", ex, showProbeStatus);
            }
            finally
            {
                _usbRefreshInFlight = false;
                if (!_isClosed) UpdateUsbCards();
                if (!_isClosed)
                {
                    try { UpdateWirelessPairAvailability(); }
                    catch (Exception refreshUiEx)
                    {
                        Logger.Error(
                            "AndroidPhoneSource",
                            refreshUiEx,
                            "USB refresh completion presentation failed");
                    }
                }
            }
        }

        /// <summary>
        /// Logs even after close, then disables USB connect and optionally shows the error as
        /// status; a failure while presenting is logged rather than escaping into the caller's
        /// catch block.
        /// </summary>
        private void ReportUiBoundaryFailure(string operation, Exception error, bool showStatus)
        {
            Logger.Error("AndroidPhoneSource", error, operation + " failed");
            if (_isClosed) return;
            try
            {
                _selectedUsbDeviceIsReady = false;
                UsbConnectButton.IsEnabled = false;
                if (showStatus)
                {
                    ApplyStatus(new AndroidPhoneSourceStatus(
                        AndroidPhoneSourceState.Error,
                        null,
                        error.Message,
                        AndroidPhoneSourceTransport.None,
                        AndroidPhoneAudioState.Unknown,
                        false,
                        null));
                }
            }
            catch (Exception presentationEx)
            {
                Logger.Error(
                    "AndroidPhoneSource",
                    presentationEx,
                    operation + " error presentation failed");
            }
        }

        private void OnUsbDeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateUsbConnectAvailability();
        }

        private void OnWirelessPairInputChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit bumps the revision counter atomically before availability is recomputed.
            Interlocked.Increment(ref _wirelessSettingsRevision);
            UpdateWirelessPairAvailability();
        }
        private void OnWirelessPairCodeChanged(object sender, RoutedEventArgs e)
        {
            Interlocked.Increment(ref _wirelessSettingsRevision);
            // Keeps at most six ASCII digits, e.g. "12a3-456789" becomes "123456". If writing the
            // password back raises this handler again, the value is already sanitized and is left
            // as is.
            string sanitized = new string(WirelessPairCodePasswordBox.Password
                .Where(char.IsAsciiDigit).Take(6).ToArray());
            if (sanitized != WirelessPairCodePasswordBox.Password)
                WirelessPairCodePasswordBox.Password = sanitized;
            UpdateWirelessPairAvailability();
        }

        private void UpdateWirelessPairAvailability()
        {
            // Submission is barred while a pair is in flight, while status progress or a USB
            // refresh is active; the address and code checks are left to the service.
            WirelessPairButton.IsEnabled = AndroidPhoneSourceService.CanSubmitWirelessAdbPairing(
                Volatile.Read(in _wirelessPairInFlight) != 0,
                StatusProgress.IsActive || _usbRefreshInFlight,
                WirelessPairAddressTextBox.Text,
                WirelessPairCodePasswordBox.Password,
                WirelessConnectAddressTextBox.Text);
        }

        private void UpdateUsbConnectAvailability()
        {
            _selectedUsbDeviceIsReady = UsbDeviceComboBox.SelectedItem is UsbDeviceChoice choice &&
                                         choice.IsReady;
            // Connect needs a ready device and no active status progress.
            UsbConnectButton.IsEnabled = _selectedUsbDeviceIsReady && !StatusProgress.IsActive;
            UpdateWirelessDebugVisibility();
        }

        private void UpdateWirelessDebugVisibility()
        {
            bool visible = AndroidPhoneSourceService.ShouldShowWirelessDebugEntry(_service.CurrentStatus);
            WirelessDebugExpander.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            // Collapsing also closes the expander so it does not reappear already open.
            if (!visible) WirelessDebugExpander.IsExpanded = false;
        }

        private void ApplyProbe(AndroidPhoneSourceProbeResult result)
        {
            // Only Ready gets a check glyph, every other kind shows "!"; unlisted kinds fall to
            // the error text with Detail or "unknown".
            StatusGlyph.Text = result.Kind == AndroidPhoneSourceProbeKind.Ready ? "✓" : "!";
            StatusText.Text = result.Kind switch
            {
                AndroidPhoneSourceProbeKind.ResourcesMissing => L10n.L("android_source/status_companion_missing"),
                AndroidPhoneSourceProbeKind.NoDevice => L10n.L("android_source/status_no_device"),
                AndroidPhoneSourceProbeKind.Unauthorized => L10n.L("android_source/status_unauthorized"),
                AndroidPhoneSourceProbeKind.Offline => L10n.L("android_source/status_offline"),
                AndroidPhoneSourceProbeKind.Ready => L10n.L("android_source/status_ready", result.DeviceLabel ?? "Android"),
                _ => L10n.L("android_source/status_error", result.Detail ?? "unknown")
            };
            // The resource path text is visible only when resources are missing.
            ResourcePathText.Visibility = result.Kind != AndroidPhoneSourceProbeKind.ResourcesMissing ? Visibility.Collapsed : Visibility.Visible;
            UpdateWirelessDebugVisibility();
        }

        private async void OnRefreshClick(object sender, RoutedEventArgs e) => await RefreshAsync();
    }
}

/*
 * Collapses the quick-pair error text when it is empty and commits a quick-pair result either to a
 * production receiver or to the dialog's own session. The commit step fills the host, port and
 * pairing-code fields, then resolves a TaskCompletionSource with a route lease or with null. A
 * lease records its destination generation in a shared field that is read through Volatile, and it
 * holds only while that generation and the session token source are unchanged. Small records carry
 * USB device choices, persisted settings, display options and recent endpoints, and one class
 * renders an invitation string as a QR PNG.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using QRCoder;
using System;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog
{
    private void UpdateQuickPairFeedback()
    {
        // A height of 0 hides the error text when it is empty or whitespace; NaN restores
        // automatic sizing once there is text to show.
        QuickPairErrorText.Height = string.IsNullOrWhiteSpace(QuickPairErrorText.Text) ? 0 : double.NaN;
    }

    private (string Invitation, byte[] QrPng) CreateQuickPairInvitation()
    {
        return _quickPair.Start();
    }

    private sealed record UsbDeviceChoice(string Serial, string Label, bool IsReady);

    private sealed record PersistedDialogSettings(
        AndroidPhonePairingCredentials PairingCredentials,
        string WirelessPairAddress,
        string WirelessConnectAddress);

    private sealed record DesktopDisplayOption(DesktopDisplayChoice Display, string Label)
    {
        /// <summary>
        /// Controls that display items through ToString show the label instead of the record's
        /// generated text.
        /// </summary>
        public override string ToString() => Label;
    }

    private sealed record RecentEndpoint(
        string Host,
        int Port,
        string? PairingCode,
        string? DeviceId,
        string? DeviceName,
        string? Platform)
    {
        public string Label => string.IsNullOrWhiteSpace(DeviceName)
            ? $"{Host}:{Port}"
            : $"{DeviceName} · {Host}:{Port}";
    }

    private sealed class PendingQuickPairInvitation
    {
        public string? invitation;

        /// <summary>
        /// The invitation must be set before this call because of the null-forgiving operator; the
        /// QR uses error correction level M at 8 pixels per module.
        /// </summary>
        public byte[] CreateQrPng()
        {
            using var generator = new QRCodeGenerator();
            using var data = generator.CreateQrCode(invitation!, QRCodeGenerator.ECCLevel.M);
            return new PngByteQRCode(data).GetGraphic(8);
        }
    }

    /// <summary>
    /// Because the method is async void, every exit path resolves the completion, including both
    /// catch blocks, or the caller awaiting it would never finish. TrySetResult allows a later,
    /// repeated resolution without throwing.
    /// </summary>
    private async void CommitCompatibilityQuickPairResultAsync(
        CancellationToken cancellationToken,
        TaskCompletionSource<SelvoNor.CoreLogic.PririliaLinkQuickPairRouteLease?> completion,
        SelvoNor.Services.PririliaLinkQuickPairResult result,
        long destinationGeneration,
        SelvoNor.CoreLogic.PririliaLinkPendingProfile? profile)
    {
        // A cancelled token or a closed dialog resolves null before any control is touched.
        if (cancellationToken.IsCancellationRequested || _isClosed)
        {
            completion.TrySetResult(null);
            return;
        }

        try
        {
            // Clearing the selected recent credential makes the fields describe this quick-pair
            // result rather than a saved entry.
            _selectedRecentCredential = null;
            HostTextBox.Text = result.Host;
            PortNumberBox.Value = result.MediaPort;
            PairingCodeTextBox.Password = result.PairingCode;

            // The delegate is only built here and runs later inside SwitchSessionAsync. A secure
            // invitation selects the secure route tagged "secure_qr"; otherwise the profile route
            // tagged "qr" is used.
            var startRouteAsync = (CancellationToken token) =>
                result.SecureInvitation is null
                    ? _service.StartPririliaLinkWithProfileAsync(
                        result.Host,
                        result.MediaPort,
                        result.PairingCode,
                        profile,
                        token,
                        "qr")
                    : _service.StartSecurePririliaLinkAsync(
                        result.SecureInvitation,
                        result.SecureIdentity!,
                        token,
                        "secure_qr");

            if (IsProductionReceiver)
            {
                // A missing ownership callback counts the same as a false answer, so the result is
                // dropped.
                if (_productionOwnerCurrent?.Invoke() != true)
                {
                    completion.TrySetResult(null);
                    return;
                }

                PririliaLinkQuickPairRouteLease? productionRoute;
                // A missing secure receiver yields a null route, and a plain result with no
                // profile also yields null.
                if (result.SecureInvitation is not null)
                {
                    productionRoute = _productionSecureReceiver is null
                        ? null
                        : await _productionSecureReceiver(
                            result.SecureInvitation,
                            result.SecureIdentity!,
                            destinationGeneration,
                            cancellationToken);
                }
                else if (profile is not null)
                {
                    productionRoute = await ConnectProductionSourceAsync(
                        result.Host,
                        result.MediaPort,
                        result.PairingCode!,
                        profile,
                        destinationGeneration,
                        cancellationToken);
                }
                else
                {
                    productionRoute = null;
                }
                if (productionRoute is null)
                {
                    completion.TrySetResult(null);
                    return;
                }

                // The generation is published before the completion resolves, so later lease
                // checks already see it.
                Interlocked.Exchange(ref _activeQuickPairDestinationGeneration, destinationGeneration);
                completion.TrySetResult(productionRoute);
                // The completion is already set, so a timer failure is only logged and never
                // turned into a failed commit.
                try { _quickPairRefreshTimer.Stop(); }
                catch (Exception ex) { Logger.Log("PririliaLinkQuickPair", $"Production route presentation isolated ({ex.GetType().Name})"); }
                return;
            }

            StartPririliaLinkAttempt(result.SecureInvitation is null ? "qr" : "secure_qr");
            CancellationTokenSource? admittedSession = null;
            // The commit fails if the switch reports false or never passes back the admitted
            // session.
            if (!await SwitchSessionAsync(startRouteAsync, cancellationToken, session => admittedSession = session)
                || admittedSession is null)
            {
                completion.TrySetResult(null);
                return;
            }
            Interlocked.Exchange(ref _activeQuickPairDestinationGeneration, destinationGeneration);
            var exactSession = admittedSession;
            // The lease stays valid only while its generation is current, the session token source
            // is still this same object and that source is not cancelled. Rollback is tied to this
            // exact session.
            completion.TrySetResult(new PririliaLinkQuickPairRouteLease(
                destinationGeneration,
                () => Volatile.Read(ref _activeQuickPairDestinationGeneration) == destinationGeneration &&
                    ReferenceEquals(Volatile.Read(ref _sessionTaskCts), exactSession) &&
                    !exactSession.IsCancellationRequested,
                () => RollbackQuickPairSessionAsync(destinationGeneration, exactSession)));
            try { _quickPairRefreshTimer.Stop(); }
            catch (Exception ex) { Logger.Log("PririliaLinkQuickPair", $"Primary route presentation isolated ({ex.GetType().Name})"); }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Only cancellation from this token ends silently; a cancellation from another source
            // falls to the general handler below and is logged.
            completion.TrySetResult(null);
        }
        catch (Exception ex)
        {
            Logger.Error("PririliaLinkQuickPair", ex, "Quick-pair commit failed");
            completion.TrySetResult(null);
        }
    }
}

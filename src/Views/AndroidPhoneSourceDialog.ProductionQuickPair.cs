/*
 * Commits a quick-pair result by copying its host, port and pairing code into the dialog's fields,
 * then connecting through one of two paths. Outside production-receiver mode, the dialog starts
 * its own session and wraps it in a route lease. In production-receiver mode, the lease comes from
 * a secure receiver delegate or from ConnectProductionSourceAsync. Both paths record the
 * destination generation in _activeQuickPairDestinationGeneration and stop the refresh timer.
 * Every failure, closed-dialog or cancellation case returns null.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using SelvoNor.Helpers;
using SelvoNor.Services;
using QRCoder;
using Windows.ApplicationModel.DataTransfer;
using SelvoNor.CoreLogic;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
{
    /// <summary>
    /// A height of 0 collapses the error text when it is empty or whitespace, and NaN lets it size
    /// to its content.
    /// </summary>
    private void UpdateQuickPairErrorLayout() => QuickPairErrorText.Height = string.IsNullOrWhiteSpace(QuickPairErrorText.Text) ? 0 : double.NaN;
    private (string Invitation, byte[] QrPng) BuildInvitationAndQr()
    {
        return _quickPair.Start();
    }

    internal async Task<PririliaLinkQuickPairRouteLease?> ConsumeProductionQuickPairResultAsync(
        PririliaLinkQuickPairResult result,
        long destinationGeneration,
        PririliaLinkPendingProfile? profile,
        CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested || _isClosed) return null;
        try
        {
            // Drops any selected recent credential before the fields are overwritten with the
            // quick-pair values.
            _selectedRecentCredential = null;
            HostTextBox.Text = result.Host;
            PortNumberBox.Value = result.MediaPort;
            PairingCodeTextBox.Password = result.PairingCode;
            if (!IsProductionReceiver)
            {
                // The same label, "qr" or "secure_qr", is passed to the service call chosen below,
                // depending on whether a secure invitation is present.
                StartPririliaLinkAttempt(result.SecureInvitation is null ? "qr" : "secure_qr");
                CancellationTokenSource? admittedSession = null;
                var switched = await SwitchSessionAsync(
                    c => result.SecureInvitation is null
                        ? _service.StartPririliaLinkWithProfileAsync(
                            result.Host,
                            result.MediaPort,
                            result.PairingCode,
                            profile!,
                            c,
                            "qr")
                        : _service.StartSecurePririliaLinkAsync(
                            result.SecureInvitation,
                            result.SecureIdentity,
                            c,
                            "secure_qr"),
                    cancellationToken,
                    session => admittedSession = session);
                // Both checks are needed, because the lease must be tied to the exact session
                // token source that the switch admitted.
                if (!switched || admittedSession is null) return null;

                // The generation is published before the lease is built, so the lease's validity
                // check passes right after construction.
                Interlocked.Exchange(ref _activeQuickPairDestinationGeneration, destinationGeneration);
                var exactSession = admittedSession;
                // The check holds only while three things are true: this generation is still
                // current, this session is still _sessionTaskCts, and that session is not
                // cancelled. For example, if a later commit records generation 8, a lease for
                // generation 7 reports false.
                var sessionLease = new PririliaLinkQuickPairRouteLease(
                    destinationGeneration,
                    () => Volatile.Read(ref _activeQuickPairDestinationGeneration) == destinationGeneration
                        && ReferenceEquals(Volatile.Read(ref _sessionTaskCts), exactSession)
                        && !exactSession.IsCancellationRequested,
                    () => RollbackQuickPairSessionAsync(destinationGeneration, exactSession));
                try
                {
                    // A failure here is only logged, so the session lease is still returned.
                    _quickPairRefreshTimer.Stop();
                }
                catch (Exception ex)
                {
                    Logger.Log("PririliaLinkQuickPair", "Primary route presentation isolated (" + ex.GetType().Name + ")");
                }
                return sessionLease;
            }

            // The production path proceeds only when the owner delegate exists and returns true.
            if (_productionOwnerCurrent?.Invoke() != true) return null;
            // With a secure invitation, a missing receiver delegate yields null. Without one, a
            // missing profile yields null.
            var lease = result.SecureInvitation is not null
                ? _productionSecureReceiver is null
                    ? null
                    : await _productionSecureReceiver(
                        result.SecureInvitation,
                        result.SecureIdentity,
                        destinationGeneration,
                        cancellationToken)
                : profile is null
                    ? null
                    : await ConnectProductionSourceAsync(
                        result.Host,
                        result.MediaPort,
                        result.PairingCode,
                        profile,
                        destinationGeneration,
                        cancellationToken);
            if (lease is null) return null;

            // Unlike the primary path, the generation is recorded only after a lease has been
            // obtained.
            Interlocked.Exchange(ref _activeQuickPairDestinationGeneration, destinationGeneration);
            try
            {
                _quickPairRefreshTimer.Stop();
            }
            catch (Exception ex)
            {
                Logger.Log("PririliaLinkQuickPair", "Production route presentation isolated (" + ex.GetType().Name + ")");
            }
            return lease;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Only cancellation caused by the caller's token is silent. Any other
            // OperationCanceledException falls through to the logged catch below.
            return null;
        }
        catch (Exception ex)
        {
            Logger.Error("PririliaLinkQuickPair", ex, "Quick-pair commit failed");
            return null;
        }
    }
}

/*
 * Runs one receiver session that dials a phone sender over TCP on a validated private IPv4 route,
 * optionally wraps the socket in an authenticated secure transport built from a Protocol 2
 * invitation, and reads video until the sender ends or the session is cancelled. An ingress
 * reservation is taken before the session starts and committed before any connection is made.
 * BeginSessionAsync then hands this call a cancellation source and a completion source that it
 * owns. Each loop pass opens a fresh client and stream, registers them under a lease, and reads.
 * Failures the reconnect budget accepts lead to a backoff and another pass. Shared fields
 * (_client, _sessionCts, _sessionCompletion) are touched only when they still refer to this call's
 * objects, so a newer session is never torn down by an older one.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SelvoNor.Services;

public sealed partial class AndroidPhoneSourceService : IAsyncDisposable
{
    /// <summary>
    /// Returns normally when the session ends by cancellation or a normal sender close. It rethrows
    /// a failure only when the Error state could still be published for this session; a failure
    /// arriving after the session was superseded is swallowed.
    /// </summary>
    public async Task StartPririliaLinkAsync(
        string host,
        int port,
        CancellationToken cancellationToken,
        PririliaLinkQuickPairResolvedIdentity? secureIdentity = null,
        PririliaLinkPendingProfile? profile = null,
        PririliaLinkSecureInvitation? secureInvitation = null,
        string? connectionMode = null,
        string pairingCode = PririliaLinkProtocol.StandardPairingCode,
        Action? admissionCommitted = null)
    {
        RequireLinkAccess();
        // Both arguments come from whether an invitation was supplied, so the protocol version
        // depends on that alone.
        var protocolVersion = PririliaLinkSecurityNegotiationPolicy.Select(
            secureInvitation is not null,
            secureInvitation is null);
        // The latch passed to every connection: an invitation demands an encrypted transport,
        // otherwise the legacy plaintext handshake is used.
        var secureModeLatch = secureInvitation is null
            ? PririliaLinkSecurityMode.Legacy
            : PririliaLinkSecurityMode.EncryptedRequired;
        if (!IPAddress.TryParse(host?.Trim(), out var endpoint) ||
            !(PririliaLinkNetworkPolicy.IsUsablePrivateIPv4(endpoint) ||
              (AllowPririliaLinkLoopbackForTesting && IPAddress.IsLoopback(endpoint))) ||
            port is < 1 or > 65535 ||
            (secureInvitation is null && !IsValidPairingCode(pairingCode)))
        {
            throw new ArgumentException(
                "PRIRILIA Link requires a private or link-local IPv4 address, port, and valid protocol credential.");
        }
        // Replaces the caller's text with the canonical form of the parsed address, so the
        // profile, labels and reconnect status all use one spelling.
        host = endpoint.ToString();
        if (secureInvitation is not null)
        {
            secureInvitation.Validate(allowLoopback: AllowPririliaLinkLoopbackForTesting);
            // Compares parsed addresses rather than strings, so an invitation can only be used
            // against the exact address and port being dialled.
            if (!IPAddress.TryParse(secureInvitation.Host, out var inviteEndpoint) ||
                !inviteEndpoint.Equals(endpoint) ||
                secureInvitation.Port != port)
            {
                throw new ArgumentException(
                    "The Protocol 2 invitation does not match the admitted media route.",
                    nameof(secureInvitation));
            }
            // A secure invitation and a stored profile are mutually exclusive; the check runs
            // after the route match so route errors are reported first.
            if (profile is not null)
            {
                throw new ArgumentException(
                    "One-time Protocol 2 invitations cannot be persisted as legacy device profiles.",
                    nameof(profile));
            }
            // The identity used for control eligibility and the ingress key is derived from the
            // invitation's URI form, together with any identity the caller supplied.
            secureIdentity = PririliaLinkQuickPairSecureBootstrap.NormalizeResolvedIdentity(
                secureInvitation.ToUriString(AllowPririliaLinkLoopbackForTesting),
                secureIdentity);
        }
        else if (secureIdentity is not null)
        {
            // Rejects an identity without an invitation, so the legacy path always starts with a
            // null secure identity.
            throw new ArgumentException(
                "An authenticated secure identity requires a Protocol 2 invitation.",
                nameof(secureIdentity));
        }

        if (profile is not null)
        {
            // A profile must describe the same address, port and pairing code as this call;
            // otherwise it could be committed for a different device route.
            if (!IPAddress.TryParse(profile.Host, out var profileHost) ||
                !profileHost.Equals(endpoint) ||
                profile.Port != port ||
                profile.PairingCode != pairingCode)
            {
                throw new ArgumentException(
                    "The immutable Link profile does not match the admitted media route.",
                    nameof(profile));
            }
            // Stores the canonical host in the profile so its address text matches the value built
            // at the top of the method.
            profile = profile with { Host = host };
        }
        // Collapses the mode to one of three values; "secure_qr" survives only with an invitation,
        // and null or unknown text becomes "manual".
        connectionMode = connectionMode switch
        {
            "discovered" => "discovered",
            "secure_qr" when secureInvitation is not null => "secure_qr",
            _ => "manual",
        };
        // Checked before any telemetry or reservation, so a poisoned service reports nothing and
        // holds no ingress slot.
        ThrowIfLifecyclePoisoned();
        // Start time used for the duration of a "failed" report.
        var telemetryStartedAt = DateTime.UtcNow;
        DateTime? telemetryStreamingAt = null;
        bool telemetryCompleted = false;
        Exception? telemetryError = null;
        // Telemetry names the peer only from the secure identity, while eligibility below may also
        // fall back to the profile's stored platform.
        var telemetryPeerPlatform =
            secureIdentity?.Platform ?? "unknown";
        var telemetryVideoBucket = "unknown";
        var initialPeerPlatform =
            secureIdentity?.Platform ?? profile?.Platform ?? "unknown";
        // Computed once from the pre-connection values and reused when each server hello rebuilds
        // the profile's control surface.
        var initialControlEligibility = ResolvePririliaLinkControlEligibility(
            protocolVersion,
            secureIdentity,
            initialPeerPlatform);
        // Not awaited, so reporting cannot delay or fail the session start.
        TelemetryService.ReportFeatureActionAsync(
            "pririlia_link",
            "started",
            null,
            null,
            "receiver",
            telemetryPeerPlatform,
            connectionMode);
        // Taken before the try blocks so the outermost finally always releases or retains it. The
        // limit falls back to 1 when no provider is set, and the whole reservation is null when no
        // registry is set.
        var ingressReservation = LinkIngressRegistry?.Reserve(
            _linkIngressOwner,
            secureIdentity?.DeviceId ?? profile?.DeviceId,
            host,
            port,
            LinkIngressLimitProvider?.Invoke() ?? 1);

        try
        {
            // These two objects belong to this call; later code compares them by reference with
            // the shared fields to tell whether this call is still the current session.
            var (ownedCts, ownedCompletion) = await BeginSessionAsync(cancellationToken);
            // The registration retires the profile owner as soon as the session is cancelled; the
            // inner finally retires it again when the session ends.
            var profileOwner = _pririliaLinkProfileCommitPolicy.Begin(profile);
            var registration = ownedCts.Token.Register(() =>
                _pririliaLinkProfileCommitPolicy.Retire(profileOwner));
            try
            {
                // Legacy sessions get five reconnects. Secure sessions get none: with a budget of
                // zero, any failure the budget accepts still hits the exhaustion check after the
                // first attempt, so the invitation is dialled once.
                var reconnectAttempts = secureInvitation is null ? 5 : 0;
                var reconnectBudget = new PririliaLinkReconnectBudget(
                    reconnectAttempts);
                // Becomes true on the first streaming frame and stays true across attempts; it
                // turns later timeouts into IOExceptions instead of connection-timeout errors.
                var hasEstablishedStream = false;

                try
                {
                    if (SessionStartPublicationBarrierForTesting is { } startBarrier)
                        await startBarrier();
                    // The limit is read again at commit time, and the commit happens before the
                    // caller is told admission succeeded.
                    ingressReservation?.CommitOrThrow(LinkIngressLimitProvider?.Invoke() ?? 1);
                    admissionCommitted?.Invoke();
                    // Passes a delegate that clears the local profile; if this call is no longer
                    // the current session, it returns before dialling.
                    if (!await TryRunForCurrentSessionAsync(
                            ownedCts,
                            () => profile = null))
                    {
                        return;
                    }

                    while (!ownedCts.IsCancellationRequested)
                    {
                        // Per-attempt state is reset on every pass so the finally below disposes
                        // only this attempt's objects; a lease of 0 means nothing was registered.
                        var attemptReceivedServerHello = false;
                        TcpClient? attemptClient = null;
                        Stream? attemptStream = null;
                        long attemptLease = 0;
                        try
                        {
                            var streamingLogged = false;
                            attemptClient = new TcpClient { NoDelay = true };
                            // Published so other members can reach the live client; the finally
                            // clears it only if it still holds this attempt's client.
                            _client = attemptClient;
                            // A linked source with an eight-second limit bounds the connect, the
                            // secure handshake and the client hello, and its token is also handed
                            // to the read.
                            using (var connectionTimeout = CancellationTokenSource.CreateLinkedTokenSource(ownedCts.Token))
                            {
                                connectionTimeout.CancelAfter(TimeSpan.FromSeconds(8));
                                try
                                {
                                    await attemptClient.ConnectAsync(
                                        host,
                                        port,
                                        connectionTimeout.Token);
                                }
                                catch (OperationCanceledException canceled) when (
                                    !ownedCts.IsCancellationRequested)
                                {
                                    // The catch separates a connect timeout from session
                                    // cancellation. After a stream has existed, the timeout
                                    // becomes an IOException for the retry path; otherwise it
                                    // surfaces as a connection-timeout error.
                                    if (hasEstablishedStream)
                                        throw new IOException(
                                            "Pririlia Link reconnect timed out.",
                                            canceled);
                                    if (attemptReceivedServerHello)
                                        throw new TimeoutException(
                                            PririliaLinkSenderVideoTimeoutDetail);
                                    throw new TimeoutException(
                                        PririliaLinkConnectionTimeoutDetail);
                                }
                                catch (SocketException) when (!hasEstablishedStream)
                                {
                                    // Before any stream has been established, a refused or
                                    // unreachable socket is reported as the same connection
                                    // timeout. After that point, socket errors propagate to the
                                    // retry logic.
                                    throw new TimeoutException(
                                        PririliaLinkConnectionTimeoutDetail);
                                }
                                var stream = attemptClient.GetStream();
                                Stream connectionStream = stream;
                                if (secureInvitation is not null)
                                {
                                    // The secure transport replaces the raw network stream for all
                                    // later I/O and is authenticated against the invitation within
                                    // the same eight-second window.
                                    connectionStream =
                                        await PririliaLinkSecureTransport.AuthenticateClientAsync(
                                            stream,
                                            secureInvitation,
                                            "windows",
                                            connectionTimeout.Token,
                                            AllowPririliaLinkLoopbackForTesting);
                                }
                                attemptStream = connectionStream;
                                var remote = attemptClient.Client.RemoteEndPoint;
                                // Prefers the socket's actual remote endpoint for the label and
                                // falls back to the dialled "host:port".
                                var endpointLabel = FormatPririliaLinkEndpoint(
                                    remote,
                                    $"{host}:{port}");
                                try
                                {
                                    if (secureInvitation is null)
                                    {
                                        // Only the legacy path sends the pairing-code hello; on
                                        // the secure path, authentication has already happened in
                                        // the transport.
                                        await connectionStream.WriteAsync(
                                            PririliaLinkProtocol.CreateClientHello(pairingCode, "Windows"),
                                            connectionTimeout.Token);
                                    }
                                }
                                catch (OperationCanceledException canceled) when (
                                    !ownedCts.IsCancellationRequested)
                                {
                                    if (hasEstablishedStream)
                                        throw new IOException("Pririlia Link reconnect timed out.", canceled);
                                    throw new TimeoutException(
                                        PririliaLinkConnectionTimeoutDetail);
                                }
                                // A testing hook that can pause between the handshake and
                                // connection registration.
                                if (PririliaLinkRegistrationBarrierForTesting is { } registrationBarrier)
                                    await registrationBarrier(ownedCts.Token);
                                // Registers the stream under a lease tied to this session. A zero
                                // lease means registration was refused and is thrown as a
                                // cancellation carrying the session token.
                                attemptLease = BeginPririliaLinkConnection(
                                    connectionStream,
                                    endpointLabel,
                                    ownedCts,
                                    protocolVersion,
                                    secureModeLatch);
                                if (attemptLease == 0)
                                    throw new OperationCanceledException(ownedCts.Token);
                                PririliaLinkReadResult result;
                                try
                                {
                                    // The three callbacks fire on server hello, on first streaming
                                    // video, and once streaming is judged stable; the last resets
                                    // the reconnect budget.
                                    result = await ReadPririliaLinkAsync(
                                        connectionStream,
                                        attemptLease,
                                        ownedCts,
                                        connectionTimeout.Token,
                                        protocolVersion,
                                        secureIdentity,
                                        serverHello =>
                                        {
                                            // Records the hello for timeout classification, then
                                            // rebuilds the profile. Non-blank PlatformInfo values
                                            // win over the sender's, and the device id joins both
                                            // parts, so "abc" and product "p1" give "abc/p1".
                                            attemptReceivedServerHello = true;
                                            if (profile is not null)
                                            {
                                                var current = PlatformInfo;
                                                // Capability-register values take precedence, with
                                                // the older top-level hello fields as fallback, and
                                                // the precomputed eligibility limits the resulting
                                                // control surface.
                                                var surface = PririliaLinkControlSurfacePolicy
                                                    .ResolveForEligibility(
                                                        control: serverHello.CapabilityRegister.Control ??
                                                            serverHello.Control,
                                                        selectionDisplay: serverHello.CapabilityRegister.Selection ??
                                                            serverHello.SelectionDisplay,
                                                        eligibility: initialControlEligibility);
                                                profile = profile with
                                                {
                                                    Platform = !string.IsNullOrWhiteSpace(current.Platform)
                                                        ? current.Platform
                                                        : serverHello.Platform,
                                                    DeviceName = !string.IsNullOrWhiteSpace(current.DeviceName)
                                                        ? current.DeviceName
                                                        : serverHello.DeviceName ?? PririliaLinkProtocol.DefaultDeviceName,
                                                    DeviceId = !string.IsNullOrWhiteSpace(current.DeviceId)
                                                        ? current.DeviceId + "/" + serverHello.ProductId
                                                        : serverHello.ProductId,
                                                    Control = serverHello.CapabilityRegister.Control ?? serverHello.Control,
                                                    ControlVersion = serverHello.ControlVersion,
                                                    CapabilityFlags = serverHello.CapabilityFlags,
                                                    SelectionDisplay = surface.Selection,
                                                    RearHardwareControlAvailable =
                                                        serverHello.RearHardwareControlAvailable,
                                                    ControlCommandAuthority =
                                                        surface.ControlCommandAuthority,
                                                    Dependencies = serverHello.Dependencies,
                                                    LinkPolicy = serverHello.Dependencies.FirstOrDefault(
                                                        dependency => dependency.Name == "link_policy")?.Version,
                                                };
                                            }
                                        },
                                        () =>
                                        {
                                            // Logs once per attempt, but marks the stream as
                                            // established for every later attempt as well.
                                            if (streamingLogged) return;
                                            streamingLogged = true;
                                            hasEstablishedStream = true;
                                            Logger.Log(
                                                "AndroidPhoneSource",
                                                secureInvitation is null
                                                    ? "Pririlia Link streaming video"
                                                    : "Pririlia Protocol 2 secure streaming video");
                                        },
                                        () => reconnectBudget.ResetAfterStableStreaming());
                                }
                                catch (OperationCanceledException canceled) when (
                                    !ownedCts.IsCancellationRequested)
                                {
                                    // Same timeout mapping as for the connect, applied while
                                    // reading. A hello without video becomes the sender-video
                                    // timeout.
                                    if (hasEstablishedStream)
                                        throw new IOException("Pririlia Link reconnect timed out.", canceled);
                                    if (attemptReceivedServerHello)
                                        throw new TimeoutException(
                                            PririliaLinkSenderVideoTimeoutDetail);
                                    throw new TimeoutException(
                                        PririliaLinkConnectionTimeoutDetail);
                                }
                                // An abnormal end becomes an EndOfStreamException so it goes
                                // through the budget; if stable streaming had been reached, the
                                // budget is reset first so a long-lived session gets its full
                                // retry count again.
                                if (!result.EndedNormally)
                                {
                                    if (result.ReachedStableStreaming)
                                        reconnectBudget.ResetAfterStableStreaming();
                                    throw new EndOfStreamException(
                                        "Pririlia Link sender closed the stream.");
                                }
                            }
                            // Leaving the loop after a normal end lets the finally blocks tear the
                            // session down without reporting an error.
                            break;
                        }
                        catch (InvalidDataException)
                        {
                            // Malformed protocol data is never retried; it reaches the outer
                            // handler and is published as an error.
                            throw;
                        }
                        catch (OperationCanceledException) when (ownedCts.IsCancellationRequested)
                        {
                            // Any failure that happens after the session was cancelled just leaves
                            // the loop quietly.
                            break;
                        }
                        catch (ObjectDisposedException) when (ownedCts.IsCancellationRequested)
                        {
                            break;
                        }
                        catch (IOException) when (ownedCts.IsCancellationRequested)
                        {
                            break;
                        }
                        catch (SocketException) when (ownedCts.IsCancellationRequested)
                        {
                            break;
                        }
                        catch (Exception) when (ownedCts.IsCancellationRequested)
                        {
                            break;
                        }
                        catch (Exception ex) when (reconnectBudget.CanRetry(ex))
                        {
                            // The attempt is only logged here; control falls through to the
                            // cleanup, exhaustion check and backoff below. Exceptions the budget
                            // rejects propagate to the outer handler.
                            Logger.Error(
                                "AndroidPhoneSource",
                                ex,
                                "Pririlia Link transport interrupted; reconnecting");
                        }
                        finally
                        {
                            // Unregisters the lease before disposing the stream. Disposal errors
                            // are ignored so cleanup cannot hide the original exception.
                            if (attemptStream is not null && attemptLease != 0)
                                DisconnectPririliaLinkConnection(attemptStream, attemptLease);
                            try { attemptStream?.Dispose(); } catch { }
                            try { attemptClient?.Dispose(); } catch { }
                            if (ReferenceEquals(_client, attemptClient))
                                _client = null;
                        }

                        if (ownedCts.IsCancellationRequested)
                            break;
                        // With five attempts, the sixth failure throws here; with zero, the first
                        // accepted failure does.
                        if (reconnectBudget.CompletedAttempts >= reconnectAttempts)
                        {
                            throw new IOException(
                                $"Pririlia Link reconnect exhausted after {reconnectAttempts} attempts.");
                        }
                        // Hands off video ownership and clears the frame source so no stale frame
                        // from the dead connection stays visible during backoff.
                        await TransitionPririliaLinkVideoOwnerAsync(
                            ownedCts,
                            "PRIRILIA Link reconnect owner transition",
                            clearFrameSource: true);
                        int[] backoffSeconds = [1, 2, 4, 8, 12];
                        // The budget chooses the wait from this table based on its recorded
                        // failures.
                        int reconnectDelay = reconnectBudget.RecordFailure(backoffSeconds);
                        PublishForSession(
                            ownedCts,
                            AndroidPhoneSourceState.Connecting,
                            null,
                            $"{host}:{port} · reconnecting");
                        // Cancellation during the wait throws and is swallowed by the outer
                        // cancellation handlers.
                        await Task.Delay(TimeSpan.FromSeconds(reconnectDelay), ownedCts.Token);
                    }
                }
                catch (OperationCanceledException) when (ownedCts.IsCancellationRequested)
                {
                }
                catch (ObjectDisposedException) when (ownedCts.IsCancellationRequested)
                {
                }
                catch (IOException) when (ownedCts.IsCancellationRequested)
                {
                }
                catch (Exception) when (ownedCts.IsCancellationRequested)
                {
                }
                catch (Exception ex)
                {
                    // Publishing succeeds only for the current session. Only then is the failure
                    // reported and rethrown; the duration is clamped so 0.4 ms reports as 1.
                    if (PublishForSession(ownedCts, AndroidPhoneSourceState.Error, null, ex.Message))
                    {
                        telemetryError = ex;
                        TelemetryService.ReportFeatureActionAsync(
                            "pririlia_link",
                            "failed",
                            (int)Math.Clamp((DateTime.UtcNow - telemetryStartedAt).TotalMilliseconds, 1, int.MaxValue),
                            "error",
                            "receiver",
                            telemetryPeerPlatform,
                            connectionMode,
                            telemetryVideoBucket,
                            errorCode: PririliaLinkErrorCode(ex));
                        throw;
                    }
                }
                finally
                {
                    try
                    {
                        // A successful toggle-off with the streaming duration is reported only
                        // when no error was recorded, the session is marked completed and a
                        // streaming start time exists.
                        if (telemetryError is null &&
                            telemetryCompleted &&
                            telemetryStreamingAt is not null)
                        {
                            TelemetryService.ReportFeatureActionAsync(
                                "pririlia_link",
                                "toggled_off",
                                (int)Math.Clamp(
                                    (DateTime.UtcNow - telemetryStreamingAt.Value).TotalMilliseconds,
                                    1,
                                    int.MaxValue),
                                "success",
                                "receiver",
                                telemetryPeerPlatform,
                                connectionMode,
                                telemetryVideoBucket,
                                audioEnabled: IsAudioEnabled);
                        }
                        // Teardown runs under a lifecycle deadline and only if no newer session
                        // has replaced this one's cancellation source.
                        if (ReferenceEquals(_sessionCts, ownedCts))
                            await RunWithLifecycleDeadlineAsync(StopCoreAsync, "PRIRILIA Link session teardown");
                    }
                    finally
                    {
                        // Runs even if teardown throws. Completing the owned completion source
                        // releases anything waiting for this session to end, and the shared field
                        // is cleared only if it still points at it.
                        _pririliaLinkProfileCommitPolicy.Retire(profileOwner);
                        ownedCts.Dispose();
                        ownedCompletion.TrySetResult();
                        if (ReferenceEquals(_sessionCompletion, ownedCompletion))
                            _sessionCompletion = null;
                    }
                }
            }
            finally
            {
                // Removes the cancel-time retirement callback once the session has fully ended.
                registration.Dispose();
            }
        }
        finally
        {
            // A poisoned lifecycle keeps the ingress slot reserved until the process exits instead
            // of freeing it; otherwise disposing the reservation releases the slot for the next
            // session.
            if (IsLifecyclePoisoned)
            {
                ingressReservation?.RetainUntilProcessExit();
                Logger.Log(
                    "AndroidPhoneSource",
                    "Retaining PRIRILIA Link ingress reservation until restart after lifecycle poison");
            }
            else
            {
                ingressReservation?.Dispose();
            }
        }
    }

}

using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SelvoNor.CoreLogic;
using QRCoder;

namespace SelvoNor.Services;

internal sealed class PririliaLinkQuickPairReceiver : IDisposable
{
    /// <summary>
    /// Supplies the time both for the expiry written into the URI and for the per-request expiry
    /// checks.
    /// </summary>
    private readonly Func<DateTimeOffset> _clock;
    /// <summary>
    /// Guards _lifetime, _listener and _generation. Every OwnerCurrent check in the loop is made
    /// while holding it.
    /// </summary>
    private readonly object _stateLock = new();
    private CancellationTokenSource? _lifetime;
    private TcpListener? _listener;
    /// <summary>
    /// Incremented by Start, Stop and a failing loop. A loop keeps the value it was started with
    /// and stops acting once the two differ.
    /// </summary>
    private long _generation;

    public PririliaLinkQuickPairReceiver(Func<DateTimeOffset>? clock = null)
    {
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Called at most once per loop, only before any request has been accepted. It returns a route
    /// that is then committed or rolled back; a null result leaves the request unaccepted.
    /// </summary>
    public Func<PririliaLinkQuickPairResult, CancellationToken, Task<PririliaLinkQuickPairPreparedRoute>>? PrepareRequest { get; set; }
    /// <summary>
    /// A null delegate counts as no current owner: Start throws and the loop accepts nothing.
    /// </summary>
    public Func<bool>? OwnerCurrent { get; set; }
    /// <summary>
    /// Raised only for unexpected exceptions from the loop of the current generation, after its
    /// listener and lifetime are torn down.
    /// </summary>
    public event Action<Exception>? Failed;

    public (string Value, byte[] Png) Start()
    {
        lock (_stateLock)
        {
            if (OwnerCurrent?.Invoke() != true) throw new InvalidOperationException("No current pairing destination owner.");
            // Stops any earlier listener before the generation increment, so the earlier loop's
            // generation becomes stale and it stops acting.
            StopLocked();
            var generation = ++_generation;
            var host = LocalIPv4Address() ?? throw new InvalidOperationException("No private local IPv4 address is available.");
            var token = PririliaLinkQuickPairWire.CreateToken();
            // The expiry is two minutes ahead in Unix seconds, e.g. a clock at 1,000,000 gives
            // e=1000120. The lifetime source below also cancels the whole loop after two minutes.
            var expires = _clock().AddMinutes(2).ToUnixTimeSeconds();
            _lifetime = new CancellationTokenSource(TimeSpan.FromMinutes(2));
            // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint. The
            // backlog is limited to 4 pending connections.
            _listener = new TcpListener(IPAddress.Any, 0);
            _listener.Start(4);
            var port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            var secureFeature = PririliaLinkSecurityV2FeatureGate.IsEnabled &&
                PririliaLinkSecurityV2FeatureGate.IsOperatingSystemSupported;
            // Advertises secure version 2 only when the feature gate is on and the OS supports it.
            // The loop checks the same two conditions again for each version 2 request.
            var secureProofs = secureFeature ? "&s=2" : "";
            var value = $"pririlia://pair?v=1&h={host}&p={port}&n={token}&e={expires}{secureProofs}";
            using var generator = new QRCodeGenerator();
            using var qr = generator.CreateQrCode(value, QRCodeGenerator.ECCLevel.M);
            var png = new PngByteQRCode(qr).GetGraphic(8);
            // Not awaited: the loop runs in the background and handles its own exceptions,
            // reporting them through Failed.
            AcceptAsync(_listener, _lifetime, generation, token, expires);
            return (value, png);
        }
    }

    public void Stop()
    {
        lock (_stateLock)
        {
            // Incrementing without a new Start leaves every running loop stale, so pending work
            // returns instead of accepting.
            _generation++;
            StopLocked();
        }
    }

    /// <summary>
    /// The caller must hold _stateLock. Cancelling the lifetime ends a pending
    /// AcceptTcpClientAsync, and stopping the listener closes the socket.
    /// </summary>
    private void StopLocked()
    {
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        _listener?.Stop();
        _listener = null;
    }

    public void Dispose() => Stop();

    private async Task AcceptAsync(
        TcpListener listener,
        CancellationTokenSource lifetime,
        long generation,
        string token,
        long expires)
    {
        var cancellationToken = lifetime.Token;
        // Created per loop. Once it has accepted one identity, later requests in this loop skip
        // PrepareRequest and are only accepted if TryReplay agrees.
        var admission = new PririliaLinkQuickPairAdmission();
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                using var client = await listener.AcceptTcpClientAsync(cancellationToken);
                // Peers outside usable private IPv4 are dropped without any reply.
                if (client.Client.RemoteEndPoint is not IPEndPoint peer ||
                    !PririliaLinkNetworkPolicy.IsUsablePrivateIPv4(peer.Address))
                    continue;
                // A three-second budget per connection covers reading, preparing, committing and
                // writing the acknowledgement.
                using var deadline = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                deadline.CancelAfter(TimeSpan.FromSeconds(3));
                // Sized one byte past the 2048-byte limit. An over-long request fills to 2049
                // bytes, ends the read loop, and is rejected by the length check below.
                var buffer = new byte[2049];
                var stream = client.GetStream();
                var count = 0;
                // If this connection's deadline fires or an IO error occurs, only this client is
                // skipped. Cancellation of the whole lifetime propagates and ends the loop.
                try
                {
                    while (count <= 2048)
                    {
                        var read = await stream.ReadAsync(buffer.AsMemory(count, buffer.Length - count), deadline.Token);
                        if (read == 0) break;
                        count += read;
                        // The newline only ends reading when it is the last byte of a read. If
                        // more bytes follow it in the same chunk, reading continues and the final
                        // check rejects the request.
                        if (buffer[count - 1] == (byte)'\n') break;
                    }
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested) { continue; }
                catch (IOException) { continue; }
                // A valid request has at least one JSON byte plus the newline, e.g. "{}\n" gives
                // count 3.
                if (count < 2 || count > 2048 || buffer[count - 1] != (byte)'\n') continue;
                try
                {
                    // Parses without the trailing newline.
                    using var document = JsonDocument.Parse(buffer.AsMemory(0, count - 1));
                    var root = document.RootElement;
                    // Expiry is checked first, so late requests get no reply. The version must be
                    // a JSON number that fits an int.
                    if (_clock().ToUnixTimeSeconds() > expires || root.ValueKind != JsonValueKind.Object ||
                        !root.TryGetProperty("version", out var version) ||
                        version.ValueKind != JsonValueKind.Number ||
                        !version.TryGetInt32(out var wireVersion)) continue;
                    // The host comes from the socket's peer address, never from the request body.
                    var host = peer.Address.ToString();
                    var pairingCode = "";
                    var mediaPort = 0;
                    var credentialIdentifier = "";
                    var deviceId = "";
                    string? deviceName = null;
                    string? platform = null;
                    string? secureInvitationText = null;
                    PririliaLinkSecureInvitation? secureInvitation = null;
                    PririliaLinkQuickPairResolvedIdentity? authenticatedIdentity = null;
                    if (wireVersion == 1)
                    {
                        pairingCode = root.TryGetProperty("pairingCode", out var codeElement) &&
                                      codeElement.ValueKind == JsonValueKind.String ? codeElement.GetString() ?? "" : "";
                        mediaPort = root.TryGetProperty("mediaPort", out var portElement) &&
                                    portElement.ValueKind == JsonValueKind.Number && portElement.TryGetInt32(out var parsedPort)
                            ? parsedPort : 0;
                        // The token must match exactly, the port must be 1 to 65535, and the code
                        // must be exactly six ASCII digits, e.g. "042917".
                        if (!root.TryGetProperty("token", out var tokenElement) ||
                            tokenElement.ValueKind != JsonValueKind.String ||
                            tokenElement.GetString() != token ||
                            mediaPort is < 1 or > 65535 ||
                            pairingCode.Length != 6 ||
                            !pairingCode.All(char.IsAsciiDigit))
                        {
                            continue;
                        }
                        // In version 1 the pairing code doubles as the credential identifier.
                        credentialIdentifier = pairingCode;
                        deviceId = root.TryGetProperty("deviceID", out var deviceIDElement) &&
                                   deviceIDElement.ValueKind == JsonValueKind.String
                            ? deviceIDElement.GetString()?.Trim() ?? ""
                            : "";
                        deviceName = ReadBoundedText(root, "deviceName", 160);
                        platform = ReadBoundedText(root, "platform", 32);
                        // deviceID is trimmed and must be 1 to 128 characters with no control
                        // characters. Optional fields may be absent, but one that is present and
                        // invalid rejects the request.
                        if (deviceId.Length is > 128 or 0 ||
                            deviceId.Any(char.IsControl) ||
                            HasInvalidOptionalText(root, "deviceName", deviceName) ||
                            HasInvalidOptionalText(root, "platform", platform))
                        {
                            continue;
                        }
                    }
                    else if (wireVersion == 2)
                    {
                        // Version 2 requires the gate again, rejects any request that still
                        // carries a plain token, and needs a tokenID matching the one derived from
                        // this session's token.
                        if (!PririliaLinkSecurityV2FeatureGate.IsEnabled ||
                            !PririliaLinkSecurityV2FeatureGate.IsOperatingSystemSupported ||
                            root.TryGetProperty("token", out _) ||
                            ReadBoundedText(root, "tokenID", 32) != PririliaLinkQuickPairSecureBootstrap.TokenIdentifier(token))
                        {
                            continue;
                        }
                        secureInvitationText = ReadBoundedText(
                            root,
                            "secureInvitationEnvelope",
                            1400);
                        // A missing or invalid envelope leaves opaqueInvitation null, which
                        // TryParse then rejects.
                        var opaqueInvitation = secureInvitationText is null
                            ? null
                            : PririliaLinkQuickPairSecureBootstrap.Open(secureInvitationText, token);
                        // The invitation's own host must equal the peer's address string exactly.
                        if (!PririliaLinkSecureInvitation.TryParse(opaqueInvitation, out secureInvitation) ||
                            !string.Equals(secureInvitation!.Host, host, StringComparison.Ordinal))
                        {
                            continue;
                        }
                        mediaPort = secureInvitation.Port;
                        // The credential identifier is the lowercase hex SHA-256 of the opened
                        // invitation text.
                        credentialIdentifier = CredentialIdentifier(opaqueInvitation!);
                        // Device ID, name and platform come from the resolved identity, not from
                        // plain request fields.
                        authenticatedIdentity = PririliaLinkQuickPairSecureBootstrap.ResolveIdentity(
                            ReadBoundedText(root, "authenticatedIdentityEnvelope", 1400),
                            token,
                            opaqueInvitation!);
                        deviceId = authenticatedIdentity.DeviceId;
                        deviceName = authenticatedIdentity.DeviceName;
                        platform = authenticatedIdentity.Platform;
                    }
                    else
                    {
                        continue;
                    }

                    // A stale generation ends the whole loop, not just this request.
                    lock (_stateLock)
                    {
                        if (generation != _generation) return;
                    }
                    var identity = new PririliaLinkQuickPairRequestIdentity(
                        generation,
                        token,
                        host,
                        mediaPort,
                        credentialIdentifier,
                        deviceId);
                    bool ownerCurrent;
                    lock (_stateLock)
                        ownerCurrent = generation == _generation && (OwnerCurrent?.Invoke() ?? false);
                    bool accepted = false;
                    // After a first acceptance, no new route is prepared. Accepting again requires
                    // a current generation, a current owner, an unexpired session and TryReplay.
                    if (admission.HasAccepted)
                    {
                        lock (_stateLock)
                            accepted = generation == _generation && OwnerCurrent?.Invoke() == true &&
                                       _clock().ToUnixTimeSeconds() <= expires && admission.TryReplay(identity);
                    }
                    else if (ownerCurrent && PrepareRequest is { } prepareRequest)
                    {
                        // Receives the connection deadline, so a slow preparation is cancelled and
                        // this client skipped.
                        var preparedRoute = await prepareRequest(
                            new PririliaLinkQuickPairResult(
                                host,
                                mediaPort,
                                pairingCode,
                                deviceId,
                                deviceName,
                                platform,
                                secureInvitation,
                                authenticatedIdentity),
                            deadline.Token);
                        if (preparedRoute is not null)
                        {
                            // Rechecked after the await because Stop, a new Start or an owner
                            // change may have happened during preparation.
                            lock (_stateLock)
                                ownerCurrent = generation == _generation && OwnerCurrent?.Invoke() == true &&
                                    _clock().ToUnixTimeSeconds() <= expires;
                            if (ownerCurrent)
                            {
                                // Acceptance also needs a lease that retains the destination and
                                // an admission that takes it. A lease that is not accepted is
                                // rolled back.
                                var routeLease = await preparedRoute.CommitAsync(deadline.Token);
                                lock (_stateLock)
                                    accepted = generation == _generation && OwnerCurrent?.Invoke() == true &&
                                               _clock().ToUnixTimeSeconds() <= expires &&
                                               routeLease is not null && routeLease.RetainsDestination &&
                                               admission.Accept(identity, routeLease);
                                if (!accepted && routeLease is not null)
                                    await routeLease.RollbackAsync();
                            }
                            else
                            {
                                // The session went stale between preparing and committing, so the
                                // prepared route is undone.
                                await preparedRoute.RollbackAsync();
                            }
                        }
                    }
                    // Every request that passed validation gets an acknowledgement, accepted or
                    // not, flagged with whether it used the secure invitation.
                    var ack = PririliaLinkQuickPairWire.Acknowledge(token, accepted, secureInvitation is not null);
                    try
                    {
                        // A failed or timed-out write is ignored; the client is already past
                        // admission.
                        await stream.WriteAsync(ack, deadline.Token);
                    }
                    catch (IOException) { }
                    catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested) { }
                    // Drops the reference to the parsed invitation before the next request.
                    secureInvitation = null;
                }
                catch (JsonException) { continue; }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested) { continue; }
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { }
        catch (ObjectDisposedException) { }
        catch (Exception exception)
        {
            // Only the current generation tears down shared state. The increment makes a later
            // Stop or Start treat this loop as finished, and a stale loop returns silently.
            var notify = false;
            lock (_stateLock)
            {
                if (generation != _generation) return;
                _generation++;
                listener.Stop();
                lifetime.Cancel();
                // The reference checks keep fields that already point to a newer listener or
                // lifetime intact.
                if (ReferenceEquals(_listener, listener)) _listener = null;
                if (ReferenceEquals(_lifetime, lifetime)) _lifetime = null;
                notify = true;
            }
            // Disposal and the Failed event run outside _stateLock, so handlers do not run while
            // holding the lock.
            lifetime.Dispose();
            if (notify) Failed?.Invoke(exception);
        }
    }

    /// <summary>
    /// Returns null when the property is absent, is not a string, is empty after trimming, exceeds
    /// the limit or contains control characters, e.g. "  Pixel  " yields "Pixel".
    /// </summary>
    private static string? ReadBoundedText(JsonElement root, string propertyName, int maximumLength)
    {
        if (!root.TryGetProperty(propertyName, out var element)) return null;
        if (element.ValueKind != JsonValueKind.String) return null;
        var value = element.GetString()?.Trim();
        return string.IsNullOrEmpty(value) || value.Length > maximumLength || value.Any(char.IsControl)
            ? null : value;
    }

    /// <summary>
    /// Separates an absent optional field (valid) from one that is present but failed
    /// ReadBoundedText (invalid).
    /// </summary>
    private static bool HasInvalidOptionalText(JsonElement root, string propertyName, string? value) =>
        root.TryGetProperty(propertyName, out _) && value is null;

    /// <summary>
    /// Both the encoded text and the digest are zeroed once the hex string has been built.
    /// </summary>
    private static string CredentialIdentifier(string canonicalInvitation)
    {
        var bytes = Encoding.UTF8.GetBytes(canonicalInvitation);
        try
        {
            var digest = SHA256.HashData(bytes);
            try { return Convert.ToHexString(digest).ToLowerInvariant(); }
            finally { CryptographicOperations.ZeroMemory(digest); }
        }
        finally { CryptographicOperations.ZeroMemory(bytes); }
    }

    private static string? LocalIPv4Address() =>
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(adapter =>
                adapter.OperationalStatus == OperationalStatus.Up &&
                adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .ToArray()
            .SelectMany(adapter =>
            {
                var properties = adapter.GetIPProperties();
                var hasIPv4Gateway = properties.GatewayAddresses.Any(gateway =>
                    gateway.Address.AddressFamily == AddressFamily.InterNetwork &&
                    !gateway.Address.Equals(IPAddress.Any));
                return properties.UnicastAddresses.Select(item => new
                {
                    item.Address,
                    HasIPv4Gateway = hasIPv4Gateway
                });
            })
            .Where(candidate => candidate.Address.AddressFamily == AddressFamily.InterNetwork &&
                                PririliaLinkNetworkPolicy.IsUsablePrivateIPv4(candidate.Address))
            .OrderByDescending(candidate => candidate.HasIPv4Gateway)
            .ThenBy(candidate =>
            {
                var bytes = candidate.Address.GetAddressBytes();
                return bytes is { Length: 4 } && bytes[0] == 169 && bytes[1] == 254;
            })
            .Select(candidate => candidate.Address)
            .FirstOrDefault()?
            .ToString();
}

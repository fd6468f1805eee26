/*
 * Runs a two-stage handshake that binds a TLS 1.3 session to one pairing. TLS comes first, then
 * the two sides trade proofs of the pairing secret inside it as length-prefixed JSON frames. The
 * server sends a random challenge and nonce, reads the client's proof and lets the one-time secret
 * decide whether to accept it, recording malformed attempts along the way. The client pins the
 * server certificate by its SPKI SHA-256 hash instead of by chain trust, then sends its own proof
 * and checks the proof the server sends back. Both sides dispose the SslStream on any failure and
 * zero their secret-bearing buffers once used.
 */
using System.Buffers.Binary;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelvoNor.CoreLogic;

/// <summary>Authenticates a Link Protocol 2 TLS session and binds it to one pairing.</summary>
internal static class PririliaLinkSecureTransport
{
    /// <summary>
    /// Caps the JSON payload of every handshake frame. The cap is checked both when writing and, on
    /// read, before the payload buffer is allocated, so a peer's length prefix cannot force a large
    /// allocation.
    /// </summary>
    private const int MaximumHandshakeFrameBytes = 4096;

    /// <summary>
    /// On success the caller owns the returned SslStream and receives the peer's platform and its
    /// client-chosen session id. On any exception the stream is disposed here, and the inner
    /// transport is left open in both cases.
    /// </summary>
    internal static async Task<(SslStream Stream, PririliaLinkAuthenticatedPeer Peer)> AuthenticateServerAsync(
        Stream transport,
        PririliaLinkEphemeralServerIdentity identity,
        PririliaLinkOneTimeSecret secret,
        Func<DateTimeOffset> clock,
        CancellationToken cancellationToken)
    {
        // leaveInnerStreamOpen means that disposing this SslStream after a failure does not close
        // the transport, which stays with the caller.
        var stream = new SslStream(transport, leaveInnerStreamOpen: true);
        try
        {
            // No client certificate is requested because the client proves itself later through
            // the proof frame, not at the TLS layer.
            await stream.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
            {
                ServerCertificate = identity.Certificate,
                ClientCertificateRequired = false,
                EnabledSslProtocols = SslProtocols.Tls13,
                CertificateRevocationCheckMode = X509RevocationMode.NoCheck
            }, cancellationToken).ConfigureAwait(false);
            // Checks the negotiated version again after the handshake instead of relying on
            // EnabledSslProtocols alone.
            if (stream.SslProtocol != SslProtocols.Tls13)
            {
                throw new AuthenticationException("Pririlia Link Protocol 2 requires TLS 1.3.");
            }

            // A fresh challenge and nonce are drawn for each connection, and both feed the proof
            // inputs, so a proof captured in one session does not match another.
            byte[] challenge = RandomNumberGenerator.GetBytes(32);
            byte[] serverNonce = RandomNumberGenerator.GetBytes(32);
            await WriteFrameAsync(stream, new ServerChallengeFrame(
                "server_challenge",
                PririliaLinkSecurityV2.EncodeHex(challenge),
                PririliaLinkSecurityV2.EncodeHex(serverNonce)), cancellationToken).ConfigureAwait(false);
            ClientProofFrame request;
            try
            {
                // ReadFrameAsync rejects any frame whose field set differs from these five names.
                // Any read, parse or shape failure counts as a malformed attempt against the
                // secret before the exception is rethrown.
                request = await ReadFrameAsync<ClientProofFrame>(
                    stream,
                    ["type", "sessionId", "clientNonce", "platform", "clientProof"],
                    cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                secret.RecordMalformedAttempt();
                throw;
            }
            if (request.Type != "client_proof")
            {
                secret.RecordMalformedAttempt();
                throw new InvalidDataException("Unexpected Protocol 2 client handshake frame.");
            }
            // The platform must arrive already normalized: if NormalizePlatform returns anything
            // other than the exact string that was sent, the attempt is rejected. This way both
            // sides feed identical platform text into the proof.
            string platform = PririliaLinkProtocol.NormalizePlatform(request.Platform);
            if (platform == "unknown" || !string.Equals(platform, request.Platform, StringComparison.Ordinal))
            {
                secret.RecordMalformedAttempt();
                throw new InvalidDataException("Protocol 2 platform identifier is invalid.");
            }
            PririliaLinkSecurityV2Inputs inputs;
            byte[] suppliedProof;
            try
            {
                // The session id (16 bytes) and client nonce (32 bytes) come from the client,
                // while the nonce, challenge and certificate pin come from this server. That binds
                // the proof to this TLS certificate and this exchange.
                inputs = new PririliaLinkSecurityV2Inputs(
                    PririliaLinkSecurityV2.DecodeFixedHex(request.SessionId, 16),
                    PririliaLinkSecurityV2.DecodeFixedHex(request.ClientNonce, 32),
                    serverNonce,
                    challenge,
                    identity.SpkiSha256,
                    platform);
                suppliedProof = PririliaLinkSecurityV2.DecodeFixedHex(request.ClientProof, 32);
            }
            catch
            {
                secret.RecordMalformedAttempt();
                throw;
            }
            // The finally below zeroes the decoded client proof whether authentication succeeds,
            // fails or throws.
            try
            {
                // The secret makes the accept or reject decision, using the injected clock's time,
                // and produces the server proof only when it accepts.
                if (!secret.TryAuthenticate(inputs, suppliedProof, clock(), out byte[] serverProof))
                {
                    // Collapse local pairing-state details into one authentication failure.
                    throw new AuthenticationException("Pririlia Link Protocol 2 authentication failed.");
                }
                // The server proof is zeroed after sending, even if the write throws.
                try
                {
                    await WriteFrameAsync(stream, new ServerProofFrame("server_proof", PririliaLinkSecurityV2.EncodeHex(serverProof)), cancellationToken)
                        .ConfigureAwait(false);
                }
                finally
                {
                    CryptographicOperations.ZeroMemory(serverProof);
                }
                return (stream, new PririliaLinkAuthenticatedPeer(platform, inputs.SessionId));
            }
            finally
            {
                CryptographicOperations.ZeroMemory(suppliedProof);
            }
        }
        catch
        {
            // Any failure after the stream exists (TLS, framing or authentication) disposes it, so
            // a caller never receives a half-authenticated stream.
            stream.Dispose();
            throw;
        }
    }

    /// <summary>
    /// The client counterpart of the server handshake. allowLoopbackForTesting is used only by
    /// invitation validation, and on success the caller owns the returned stream.
    /// </summary>
    internal static async Task<SslStream> AuthenticateClientAsync(
        Stream transport,
        PririliaLinkSecureInvitation invitation,
        string platform,
        CancellationToken cancellationToken,
        bool allowLoopbackForTesting = false)
    {
        invitation.Validate(allowLoopbackForTesting: allowLoopbackForTesting);
        // The client sends the normalized form, which is what the server's exact-match platform
        // check expects. Only a result of "unknown" is refused here.
        platform = PririliaLinkProtocol.NormalizePlatform(platform);
        if (platform == "unknown")
        {
            throw new ArgumentException("Unsupported Link platform.", nameof(platform));
        }
        // Decoded up front because both the certificate callback and the proof inputs use it. The
        // outer finally zeroes it.
        byte[] expectedPin = PririliaLinkSecurityV2.DecodeFixedHex(invitation.ServerSpkiSha256Hex, 32);
        byte[]? pairingSecret = null;
        byte[]? clientProof = null;
        byte[]? expectedServerProof = null;
        byte[]? suppliedServerProof = null;
        // Set by the validation callback and checked again after TLS completes, so the handshake
        // is accepted only if the callback actually ran and matched.
        var pinMatched = false;
        var stream = new SslStream(
            transport,
            leaveInnerStreamOpen: true,
            (_, certificate, _, _) =>
            {
                // The callback discards the chain and policy-error arguments, so trust rests only
                // on the validity window and the SPKI pin.
                if (certificate is null)
                {
                    return false;
                }
                X509Certificate2? original = certificate as X509Certificate2;
                // When the runtime supplies a plain X509Certificate, a temporary X509Certificate2
                // is built and disposed in the finally. A certificate already of the typed form is
                // left undisposed.
                X509Certificate2 typed = original ?? new X509Certificate2(certificate);
                try
                {
                    if (DateTimeOffset.UtcNow < typed.NotBefore.ToUniversalTime()
                        || DateTimeOffset.UtcNow > typed.NotAfter.ToUniversalTime())
                    {
                        return false;
                    }
                    byte[] actualPin = PririliaLinkSecurityV2.ComputeSpkiSha256(typed);
                    try
                    {
                        // FixedTimeEquals takes the same time wherever the bytes differ, and it
                        // returns false when the lengths differ.
                        pinMatched = CryptographicOperations.FixedTimeEquals(expectedPin, actualPin);
                        return pinMatched;
                    }
                    finally
                    {
                        CryptographicOperations.ZeroMemory(actualPin);
                    }
                }
                finally
                {
                    if (original is null)
                    {
                        typed.Dispose();
                    }
                }
            });
        try
        {
            // The target host is a fixed name; server identity rests on the pin checked in the
            // callback.
            await stream.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
            {
                TargetHost = "pririlia-link-session",
                EnabledSslProtocols = SslProtocols.Tls13,
                CertificateRevocationCheckMode = X509RevocationMode.NoCheck
            }, cancellationToken).ConfigureAwait(false);
            if (!pinMatched || stream.SslProtocol != SslProtocols.Tls13)
            {
                throw new AuthenticationException("Pririlia Link TLS pin or version validation failed.");
            }
            var serverHello = await ReadFrameAsync<ServerChallengeFrame>(
                stream,
                ["type", "serverChallenge", "serverNonce"],
                cancellationToken).ConfigureAwait(false);
            if (serverHello.Type != "server_challenge")
            {
                throw new InvalidDataException("Unexpected Protocol 2 server handshake frame.");
            }
            // The pairing secret is decoded only after the pin, the TLS version and the server
            // hello have passed.
            pairingSecret = PririliaLinkSecurityV2.DecodeFixedHex(invitation.PairingSecretHex, 16);
            // The client chooses a random 16-byte session id and 32-byte nonce and supplies the
            // pinned hash as the server SPKI. The server uses its own SpkiSha256 in that slot, so
            // the proofs agree only when the TLS peer really is the pinned server.
            var inputs = new PririliaLinkSecurityV2Inputs(
                RandomNumberGenerator.GetBytes(16),
                RandomNumberGenerator.GetBytes(32),
                PririliaLinkSecurityV2.DecodeFixedHex(serverHello.ServerNonce, 32),
                PririliaLinkSecurityV2.DecodeFixedHex(serverHello.ServerChallenge, 32),
                expectedPin,
                platform);
            clientProof = PririliaLinkSecurityV2.CreateClientProof(pairingSecret, inputs);
            await WriteFrameAsync(stream, new ClientProofFrame(
                "client_proof",
                PririliaLinkSecurityV2.EncodeHex(inputs.SessionId),
                PririliaLinkSecurityV2.EncodeHex(inputs.ClientNonce),
                platform,
                PririliaLinkSecurityV2.EncodeHex(clientProof)), cancellationToken).ConfigureAwait(false);
            var serverHandshakeResult = await ReadFrameAsync<ServerProofFrame>(
                stream,
                ["type", "serverProof"],
                cancellationToken).ConfigureAwait(false);
            if (serverHandshakeResult.Type != "server_proof")
            {
                throw new InvalidDataException("Unexpected Protocol 2 server proof frame.");
            }
            // The expected server proof is recomputed locally from the same secret and inputs,
            // then compared with the decoded value by VerifyProof.
            expectedServerProof = PririliaLinkSecurityV2.CreateServerProof(pairingSecret, inputs);
            suppliedServerProof = PririliaLinkSecurityV2.DecodeFixedHex(serverHandshakeResult.ServerProof, 32);
            if (!PririliaLinkSecurityV2.VerifyProof(expectedServerProof, suppliedServerProof))
            {
                throw new AuthenticationException("Pririlia Link Protocol 2 server proof failed.");
            }
            return stream;
        }
        catch
        {
            stream.Dispose();
            throw;
        }
        finally
        {
            // Runs on both success and failure. Each nullable buffer is zeroed only if the code
            // reached the point that creates it.
            CryptographicOperations.ZeroMemory(expectedPin);
            if (pairingSecret is not null) CryptographicOperations.ZeroMemory(pairingSecret);
            if (clientProof is not null) CryptographicOperations.ZeroMemory(clientProof);
            if (expectedServerProof is not null) CryptographicOperations.ZeroMemory(expectedServerProof);
            if (suppliedServerProof is not null) CryptographicOperations.ZeroMemory(suppliedServerProof);
        }
    }

    /// <summary>
    /// Writes a 4-byte big-endian length followed by the UTF-8 JSON. For example, a 120-byte
    /// payload gets the prefix 00 00 00 78.
    /// </summary>
    private static async Task WriteFrameAsync<T>(Stream stream, T frame, CancellationToken cancellationToken)
    {
        byte[] payload = JsonSerializer.SerializeToUtf8Bytes(frame);
        try
        {
            // Applies the same bounds as the reader, so an out-of-range frame fails before any
            // bytes are written.
            if (payload.Length is < 1 or > MaximumHandshakeFrameBytes)
            {
                throw new InvalidDataException("Protocol 2 handshake frame is outside the safety limit.");
            }
            byte[] prefix = new byte[sizeof(uint)];
            BinaryPrimitives.WriteUInt32BigEndian(prefix, (uint)payload.Length);
            await stream.WriteAsync(prefix, cancellationToken).ConfigureAwait(false);
            await stream.WriteAsync(payload, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // The payload can hold proof hex, so it is zeroed once it has been written or
            // rejected.
            CryptographicOperations.ZeroMemory(payload);
        }
    }

    private static async Task<T> ReadFrameAsync<T>(
        Stream stream,
        string[] expectedProperties,
        CancellationToken cancellationToken)
    {
        // Reads the length prefix, bounds it, then reads exactly that many payload bytes.
        // ReadExactlyAsync throws if the stream ends early.
        byte[] prefix = new byte[sizeof(uint)];
        await stream.ReadExactlyAsync(prefix, cancellationToken).ConfigureAwait(false);
        uint length = BinaryPrimitives.ReadUInt32BigEndian(prefix);
        // For example, prefix 00 00 10 01 (4097) is rejected before any payload buffer is
        // allocated.
        if (length is < 1 or > MaximumHandshakeFrameBytes)
        {
            throw new InvalidDataException("Protocol 2 handshake frame is outside the safety limit.");
        }
        byte[] payload = new byte[(int)length];
        await stream.ReadExactlyAsync(payload, cancellationToken).ConfigureAwait(false);
        try
        {
            using JsonDocument document = JsonDocument.Parse(payload);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                throw new InvalidDataException("Protocol 2 handshake frame must be an object.");
            }
            // Rejecting repeated names keeps the set comparison below from hiding a duplicated
            // field.
            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (JsonProperty property in document.RootElement.EnumerateObject())
            {
                if (!names.Add(property.Name))
                {
                    throw new InvalidDataException("Protocol 2 handshake frame contains duplicate fields.");
                }
            }
            // SetEquals demands exactly the expected names, with none missing and none extra, in
            // any order.
            if (!names.SetEquals(expectedProperties))
            {
                throw new InvalidDataException("Protocol 2 handshake frame fields are invalid.");
            }
            // The payload is parsed twice: once as a JsonDocument to check its shape, then into
            // the typed record.
            T deserialized = JsonSerializer.Deserialize<T>(payload)
                ?? throw new InvalidDataException("Protocol 2 handshake frame is empty.");
            return deserialized;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(payload);
        }
    }

    /// <summary>
    /// The JSON property names match the expected-field lists passed to ReadFrameAsync, and the
    /// write path uses these same records.
    /// </summary>
    private sealed record ServerChallengeFrame(
        [property: JsonPropertyName("type")] string Type,
        [property: JsonPropertyName("serverChallenge")] string ServerChallenge,
        [property: JsonPropertyName("serverNonce")] string ServerNonce);

    private sealed record ClientProofFrame(
        [property: JsonPropertyName("type")] string Type,
        [property: JsonPropertyName("sessionId")] string SessionId,
        [property: JsonPropertyName("clientNonce")] string ClientNonce,
        [property: JsonPropertyName("platform")] string Platform,
        [property: JsonPropertyName("clientProof")] string ClientProof);

    private sealed record ServerProofFrame(
        [property: JsonPropertyName("type")] string Type,
        [property: JsonPropertyName("serverProof")] string ServerProof);
}

/*
 * Implements the cryptographic core of Protocol 2 pairing. `PririliaLinkSecurityV2` packs the
 * session id, both nonces, the server challenge, the server key pin and the platform name into a
 * fixed-layout transcript. It then derives an HKDF-SHA256 key from the 16-byte pairing secret and
 * produces client and server HMAC proofs over the transcript hash. `PririliaLinkOneTimeSecret`
 * holds one pairing secret with an expiry and a failure counter. It checks a client proof once per
 * session id and, on success, returns the server proof and destroys the secret so it cannot be
 * used again.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Every byte array must have its fixed length, and `Platform` must be non-empty, free of control
/// characters and at most 65535 UTF-8 bytes. `ValidateInputs` enforces these rules before any
/// transcript or key is built.
/// </summary>
public readonly record struct PririliaLinkSecurityV2Inputs(
    byte[] SessionId,
    byte[] ClientNonce,
    byte[] ServerNonce,
    byte[] ServerChallenge,
    byte[] ServerSpkiSha256,
    string Platform);

public static class PririliaLinkSecurityV2
{
    public const int PairingSecretLength = 16;
    public const int SessionIdLength = 16;
    public const int NonceLength = 32;
    public const int ChallengeLength = 32;
    public const int HashLength = 32;
    public const int MaximumFailedAttempts = 5;
    /// <summary>
    /// How long a freshly created pairing secret stays usable if nobody completes pairing with it.
    /// </summary>
    public static readonly TimeSpan UnusedSecretTtl = TimeSpan.FromSeconds(120);

    private static ReadOnlySpan<byte> AuthInfoPrefix => "PRIRILIA-LINK-V2-AUTH\0"u8;
    private static ReadOnlySpan<byte> ClientProofPrefix => "client\0"u8;
    private static ReadOnlySpan<byte> ServerProofPrefix => "server\0"u8;

    /// <summary>
    /// Layout: 4-byte tag, 16-byte session id, client nonce, server nonce, challenge and key pin
    /// (32 bytes each), a big-endian 2-byte platform length, then the platform bytes. A 3-byte
    /// platform gives 4+16+128+2+3 = 153 bytes.
    /// </summary>
    public static byte[] CreateTranscript(PririliaLinkSecurityV2Inputs inputs)
    {
        ValidateInputs(inputs);
        var platform = Encoding.UTF8.GetBytes(inputs.Platform);
        var transcript = new byte[4 + 16 + 32 + 32 + 32 + 32 + 2 + platform.Length];
        var offset = 0;
        "JDL2"u8.CopyTo(transcript.AsSpan(offset));
        offset += 4;
        inputs.SessionId.CopyTo(transcript, offset);
        offset += SessionIdLength;
        inputs.ClientNonce.CopyTo(transcript, offset);
        offset += NonceLength;
        inputs.ServerNonce.CopyTo(transcript, offset);
        offset += NonceLength;
        inputs.ServerChallenge.CopyTo(transcript, offset);
        offset += ChallengeLength;
        inputs.ServerSpkiSha256.CopyTo(transcript, offset);
        offset += HashLength;
        // `ValidateInputs` has already capped the length at `ushort.MaxValue`, so the checked cast
        // cannot throw here.
        BinaryPrimitives.WriteUInt16BigEndian(transcript.AsSpan(offset, 2), checked((ushort)platform.Length));
        offset += 2;
        platform.CopyTo(transcript, offset);
        return transcript;
    }

    public static byte[] CreateTranscriptHash(PririliaLinkSecurityV2Inputs inputs)
    {
        return SHA256.HashData(CreateTranscript(inputs));
    }

    /// <summary>
    /// Uses the pairing secret as input key material and the server challenge as salt. The info
    /// block is the ASCII prefix followed by the session id and both nonces, so every handshake
    /// yields a different 32-byte key.
    /// </summary>
    public static byte[] DeriveAuthenticationKey(ReadOnlySpan<byte> pairingSecret, PririliaLinkSecurityV2Inputs inputs)
    {
        if (pairingSecret.Length != PairingSecretLength)
        {
            throw new ArgumentException("Pairing secret must contain 16 bytes.", nameof(pairingSecret));
        }

        ValidateInputs(inputs);
        var info = new byte[AuthInfoPrefix.Length + SessionIdLength + NonceLength + NonceLength];
        var offset = 0;
        AuthInfoPrefix.CopyTo(info);
        offset += AuthInfoPrefix.Length;
        inputs.SessionId.CopyTo(info, offset);
        offset += SessionIdLength;
        inputs.ClientNonce.CopyTo(info, offset);
        offset += NonceLength;
        inputs.ServerNonce.CopyTo(info, offset);
        return HkdfSha256(pairingSecret, inputs.ServerChallenge, info, HashLength);
    }

    /// <summary>
    /// Client and server proofs differ only in their prefix, so a proof made for one side never
    /// matches the value expected from the other.
    /// </summary>
    public static byte[] CreateClientProof(ReadOnlySpan<byte> pairingSecret, PririliaLinkSecurityV2Inputs inputs)
    {
        return CreateProof(pairingSecret, inputs, ClientProofPrefix);
    }

    public static byte[] CreateServerProof(ReadOnlySpan<byte> pairingSecret, PririliaLinkSecurityV2Inputs inputs)
    {
        return CreateProof(pairingSecret, inputs, ServerProofPrefix);
    }

    /// <summary>
    /// Fails on any length other than 32 before comparing, and the comparison takes the same time
    /// wherever the first differing byte lies.
    /// </summary>
    public static bool VerifyProof(ReadOnlySpan<byte> expected, ReadOnlySpan<byte> supplied)
    {
        return expected.Length == HashLength &&
               supplied.Length == HashLength &&
               CryptographicOperations.FixedTimeEquals(expected, supplied);
    }

    /// <summary>
    /// Sequence numbers must start at exactly 1 and then strictly increase. After 4, a 4 is
    /// rejected and a 9 is accepted, so gaps are allowed.
    /// </summary>
    public static bool TryAcceptSequence(uint? previous, uint candidate)
    {
        return previous.HasValue ? candidate > previous.Value : candidate == 1;
    }

    /// <summary>
    /// Only lowercase hex of exactly twice `byteLength` characters passes. "0a" decodes for one
    /// byte, while "0A", "a" and null all throw `InvalidDataException`.
    /// </summary>
    public static byte[] DecodeFixedHex(string value, int byteLength)
    {
        if (value is null || value.Length != byteLength * 2 || value.Any(character =>
                (character < '0' || character > '9') &&
                (character < 'a' || character > 'f')))
        {
            throw new InvalidDataException($"Expected {byteLength} bytes of lowercase hexadecimal data.");
        }

        return Convert.FromHexString(value);
    }

    public static string EncodeHex(ReadOnlySpan<byte> value) => Convert.ToHexString(value).ToLowerInvariant();

    /// <summary>
    /// The pin is the SHA-256 of the DER SubjectPublicKeyInfo, so it covers only the public key and
    /// ignores other certificate fields. Certificates without an ECDSA key are rejected.
    /// </summary>
    public static byte[] ComputeSpkiSha256(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
    {
        using var key = certificate.GetECDsaPublicKey() ??
                        throw new CryptographicException("Pririlia Link Protocol 2 requires an ECDSA certificate.");
        return SHA256.HashData(key.ExportSubjectPublicKeyInfo());
    }

    private static byte[] CreateProof(
        ReadOnlySpan<byte> pairingSecret,
        PririliaLinkSecurityV2Inputs inputs,
        ReadOnlySpan<byte> prefix)
    {
        // The derived key is wiped in `finally` whether or not hashing succeeds. Only the 32-byte
        // HMAC tag leaves this method.
        var authenticationKey = DeriveAuthenticationKey(pairingSecret, inputs);
        try
        {
            var transcriptHash = CreateTranscriptHash(inputs);
            var message = new byte[prefix.Length + transcriptHash.Length];
            prefix.CopyTo(message);
            transcriptHash.CopyTo(message, prefix.Length);
            return HMACSHA256.HashData(authenticationKey, message);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(authenticationKey);
        }
    }

    /// <summary>
    /// HKDF extract-then-expand. PRK = HMAC(salt, IKM), then T(i) = HMAC(PRK, T(i-1) || info || i)
    /// with T(0) empty, concatenated until `outputLength` bytes are produced. The only caller asks
    /// for 32 bytes, so one block is produced with counter 1.
    /// </summary>
    private static byte[] HkdfSha256(
        ReadOnlySpan<byte> inputKeyMaterial,
        ReadOnlySpan<byte> salt,
        ReadOnlySpan<byte> info,
        int outputLength)
    {
        var pseudorandomKey = HMACSHA256.HashData(salt, inputKeyMaterial);
        try
        {
            var output = new byte[outputLength];
            var generated = 0;
            var previous = Array.Empty<byte>();
            byte counter = 1;
            while (generated < outputLength)
            {
                var message = new byte[previous.Length + info.Length + 1];
                previous.CopyTo(message, 0);
                info.CopyTo(message.AsSpan(previous.Length));
                message[^1] = counter;
                var next = HMACSHA256.HashData(pseudorandomKey, message);
                // Each intermediate block is wiped once the next one replaces it. The last block
                // is wiped after the loop.
                CryptographicOperations.ZeroMemory(previous);
                previous = next;
                var count = Math.Min(next.Length, outputLength - generated);
                next.AsSpan(0, count).CopyTo(output.AsSpan(generated));
                generated += count;
                counter++;
            }

            CryptographicOperations.ZeroMemory(previous);
            return output;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(pseudorandomKey);
        }
    }

    private static void ValidateInputs(PririliaLinkSecurityV2Inputs inputs)
    {
        RequireLength(inputs.SessionId, SessionIdLength, nameof(inputs.SessionId));
        RequireLength(inputs.ClientNonce, NonceLength, nameof(inputs.ClientNonce));
        RequireLength(inputs.ServerNonce, NonceLength, nameof(inputs.ServerNonce));
        RequireLength(inputs.ServerChallenge, ChallengeLength, nameof(inputs.ServerChallenge));
        RequireLength(inputs.ServerSpkiSha256, HashLength, nameof(inputs.ServerSpkiSha256));
        // A null platform is treated as empty, which then fails the minimum of one byte.
        var platform = inputs.Platform ?? "";
        var platformByteCount = Encoding.UTF8.GetByteCount(platform);
        if (platformByteCount is < 1 or > ushort.MaxValue ||
            platform.Any(char.IsControl))
        {
            throw new ArgumentException("Platform identifier is invalid.", nameof(inputs.Platform));
        }
    }

    private static void RequireLength(byte[] value, int expected, string name)
    {
        if (value is null || value.Length != expected)
        {
            throw new ArgumentException($"{name} must contain {expected} bytes.", name);
        }
    }
}

/// <summary>
/// Single-use pairing secret shared by concurrent handshakes through its own lock. Once it
/// succeeds, expires or reaches `MaximumFailedAttempts`, it rejects every further attempt.
/// </summary>
internal sealed class PririliaLinkOneTimeSecret : IDisposable
{
    private readonly object _gate = new();
    /// <summary>
    /// Session ids that have already been tried, stored as lowercase hex. A session id therefore
    /// gets only one proof check per secret.
    /// </summary>
    private readonly HashSet<string> _attemptedSessionIds = new(StringComparer.Ordinal);
    private byte[]? _secret;
    private int _failedAttempts;

    internal PririliaLinkOneTimeSecret(ReadOnlySpan<byte> secret, DateTimeOffset expiresAtUtc)
    {
        if (secret.Length != PririliaLinkSecurityV2.PairingSecretLength)
        {
            throw new ArgumentException("Pairing secret must contain 16 bytes.", nameof(secret));
        }

        _secret = secret.ToArray();
        ExpiresAtUtc = expiresAtUtc;
    }

    internal DateTimeOffset ExpiresAtUtc { get; }

    internal int FailedAttempts
    {
        get
        {
            lock (_gate) return _failedAttempts;
        }
    }

    internal bool IsAvailable(DateTimeOffset nowUtc)
    {
        lock (_gate)
        {
            return _secret is not null &&
                   nowUtc < ExpiresAtUtc &&
                   _failedAttempts < PririliaLinkSecurityV2.MaximumFailedAttempts;
        }
    }

    /// <summary>
    /// Any rejection leaves `serverProof` empty. An expired, consumed or locked secret returns
    /// false without adding to the failure count.
    /// </summary>
    internal bool TryAuthenticate(
        PririliaLinkSecurityV2Inputs inputs,
        ReadOnlySpan<byte> suppliedClientProof,
        DateTimeOffset nowUtc,
        out byte[] serverProof)
    {
        lock (_gate)
        {
            serverProof = Array.Empty<byte>();
            if (_secret is null ||
                nowUtc >= ExpiresAtUtc ||
                _failedAttempts >= PririliaLinkSecurityV2.MaximumFailedAttempts)
            {
                return false;
            }

            var sessionId = PririliaLinkSecurityV2.EncodeHex(inputs.SessionId);
            // A repeated session id counts as a failure and is rejected before any proof is
            // computed.
            if (!_attemptedSessionIds.Add(sessionId))
            {
                _failedAttempts++;
                return false;
            }

            var expectedClientProof = PririliaLinkSecurityV2.CreateClientProof(_secret, inputs);
            try
            {
                if (!PririliaLinkSecurityV2.VerifyProof(expectedClientProof, suppliedClientProof))
                {
                    _failedAttempts++;
                    return false;
                }

                serverProof = PririliaLinkSecurityV2.CreateServerProof(_secret, inputs);
                // Wiping and clearing the secret on success makes it single-use. `IsAvailable`
                // then returns false, and later calls to `TryAuthenticate` fail.
                CryptographicOperations.ZeroMemory(_secret);
                _secret = null;
                return true;
            }
            finally
            {
                CryptographicOperations.ZeroMemory(expectedClientProof);
            }
        }
    }

    /// <summary>
    /// Records attempts whose proof could not even be checked. It does not count once the secret is
    /// consumed or disposed, and never raises the count past the maximum.
    /// </summary>
    internal void RecordMalformedAttempt()
    {
        lock (_gate)
        {
            if (_secret is not null && _failedAttempts < PririliaLinkSecurityV2.MaximumFailedAttempts)
            {
                _failedAttempts++;
            }
        }
    }

    /// <summary>
    /// Can be called more than once. After disposal the secret behaves like a consumed one.
    /// </summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_secret is not null)
            {
                CryptographicOperations.ZeroMemory(_secret);
            }

            _secret = null;
        }
    }
}

/*
 * Builds the Quick Pair wire messages and the secure bootstrap crypto around a random 64-character
 * lowercase hex token. Acknowledge writes one JSON line. Version 1 of that line carries the raw
 * token; version 2 carries only an identifier hashed from it. Seal/Open encrypt the invitation,
 * and SealAuthenticatedIdentity/OpenAuthenticatedIdentity encrypt the device identity. Both pairs
 * use AES-GCM with keys derived from the token by HMAC-SHA256 extract and expand steps under
 * separate info strings, so a key for one envelope type cannot open the other. ResolveIdentity and
 * NormalizeResolvedIdentity fall back to an anonymous identity, derived from the invitation hash,
 * when authentication does not hold. Keys and temporary buffers are zeroed in finally blocks.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

internal static class PririliaLinkQuickPairWire
{
    /// <summary>
    /// 64 hex characters encode 32 random bytes.
    /// </summary>
    public static string CreateToken() =>
        RandomNumberGenerator.GetHexString(64, lowercase: true);

    public static byte[] Acknowledge(
        string token,
        bool accepted,
        bool secureBootstrap = false)
    {
        // Version 2 sends only the token identifier, so the token itself stays off the wire. A
        // token that cannot be decoded throws instead of sending a missing identifier. Retryable
        // is false in both shapes.
        object acknowledgement = secureBootstrap
            ? new
            {
                Version = 2,
                AcceptedState = accepted ? "accepted" : "busy",
                TokenIdentifier = PririliaLinkQuickPairSecureBootstrap.TokenIdentifier(token) ??
                    throw new InvalidOperationException("Quick Pair token is invalid."),
                Retryable = false
            }
            : new
            {
                Version = 1,
                AcceptedState = accepted ? "accepted" : "busy",
                Token = token,
                Retryable = false
            };
        // The trailing newline frames the acknowledgement as a single line.
        return Encoding.UTF8.GetBytes(JsonSerializer.Serialize(acknowledgement) + "\n");
    }
}

internal static class PririliaLinkQuickPairSecureBootstrap
{
    /// <summary>
    /// These salt, info and associated-data constants must match on both ends. Changing any of them
    /// changes the derived keys or the authenticated context, and existing envelopes stop opening.
    /// </summary>
    private static readonly byte[] Salt = Encoding.UTF8.GetBytes("PRIRILIA Link Quick Pair bootstrap");
    private static readonly byte[] Info = Encoding.UTF8.GetBytes("jdl2-invitation-envelope-v1");
    private static readonly byte[] AuthenticatedContext = Encoding.UTF8.GetBytes("PRIRILIA-LINK-QUICK-PAIR-JDL2-V1");
    private static readonly byte[] IdentityInfo = Encoding.UTF8.GetBytes("jdl2-authenticated-identity-envelope-v1");
    private static readonly byte[] IdentityAuthenticatedContext = Encoding.UTF8.GetBytes("PRIRILIA-LINK-QUICK-PAIR-IDENTITY-V1");
    /// <summary>
    /// Throws on invalid bytes instead of substituting them. The Open methods catch
    /// DecoderFallbackException and return null for malformed UTF-8.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 = new(false, true);

    /// <summary>
    /// Returns the first 16 bytes of SHA-256 over the decoded token as 32 lowercase hex characters,
    /// or null when the token does not decode.
    /// </summary>
    internal static string? TokenIdentifier(string token)
    {
        var tokenBytes = DecodeToken(token);
        if (tokenBytes is null) return null;
        try
        {
            var digest = SHA256.HashData(tokenBytes);
            try
            {
                return Convert.ToHexString(digest.AsSpan(..16)).ToLowerInvariant();
            }
            finally
            {
                CryptographicOperations.ZeroMemory(digest);
            }
        }
        finally
        {
            CryptographicOperations.ZeroMemory(tokenBytes);
        }
    }

    internal static string? Seal(string invitation, string token)
    {
        // An empty invitation returns null before any key is derived, which keeps every sealed
        // envelope longer than the 28 bytes Open requires.
        if (string.IsNullOrEmpty(invitation)) return null;
        var key = DeriveKey(token, Info);
        if (key is null) return null;
        var plaintext = StrictUtf8.GetBytes(invitation);
        // A fresh random nonce is needed on every call, because every envelope sealed under one
        // token shares the same key.
        var nonce = RandomNumberGenerator.GetBytes(12);
        var ciphertext = new byte[plaintext.Length];
        var tag = new byte[16];
        try
        {
            using var aes = new AesGcm(key, 16);
            aes.Encrypt(nonce, plaintext, ciphertext, tag, AuthenticatedContext);
            // The envelope is a 12-byte nonce, then the ciphertext, then a 16-byte tag, all
            // Base64-encoded. For example, a 100-byte invitation gives 128 bytes, which become 172
            // Base64 characters.
            var envelope = new byte[nonce.Length + ciphertext.Length + tag.Length];
            nonce.CopyTo(envelope, 0);
            ciphertext.CopyTo(envelope, nonce.Length);
            tag.CopyTo(envelope, nonce.Length + ciphertext.Length);
            try
            {
                return Convert.ToBase64String(envelope);
            }
            finally
            {
                CryptographicOperations.ZeroMemory(envelope);
            }
        }
        catch (CryptographicException)
        {
            return null;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
            CryptographicOperations.ZeroMemory(plaintext);
            CryptographicOperations.ZeroMemory(nonce);
            CryptographicOperations.ZeroMemory(ciphertext);
            CryptographicOperations.ZeroMemory(tag);
        }
    }

    internal static string? Open(string envelope, string token)
    {
        var key = DeriveKey(token, Info);
        if (key is null) return null;
        byte[]? combined = null;
        byte[]? plaintext = null;
        try
        {
            combined = Convert.FromBase64String(envelope);
            // More than 28 bytes guarantees at least one ciphertext byte after the nonce and tag.
            // The 1024-byte cap bounds the allocation, allowing at most 996 bytes of plaintext.
            if (combined.Length <= 28 || combined.Length > 1024) return null;
            var ciphertextLength = combined.Length - 12 - 16;
            plaintext = new byte[ciphertextLength];
            using var aes = new AesGcm(key, 16);
            // The tag is checked against the same associated data used in Seal. Any tampering, a
            // wrong token or the identity context makes Decrypt throw, which returns null.
            aes.Decrypt(
                combined.AsSpan(0, 12),
                combined.AsSpan(12, ciphertextLength),
                combined.AsSpan(12 + ciphertextLength, 16),
                plaintext,
                AuthenticatedContext);
            return StrictUtf8.GetString(plaintext);
        }
        catch (Exception exception) when (
            exception is FormatException or CryptographicException or DecoderFallbackException)
        {
            return null;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
            if (combined is not null) CryptographicOperations.ZeroMemory(combined);
            if (plaintext is not null) CryptographicOperations.ZeroMemory(plaintext);
        }
    }

    internal static string? SealAuthenticatedIdentity(
        PririliaLinkQuickPairAuthenticatedIdentity identity,
        string token)
    {
        // The identity is trimmed and validated before sealing. The JSON names deviceID,
        // deviceName and platform must match what OpenAuthenticatedIdentity reads.
        var validIdentity = ValidateIdentity(identity);
        if (validIdentity is null) return null;

        var key = DeriveKey(token, IdentityInfo);
        if (key is null) return null;
        var identityJson = JsonSerializer.SerializeToUtf8Bytes(new
        {
            deviceID = validIdentity.DeviceId,
            deviceName = validIdentity.DeviceName,
            platform = validIdentity.Platform
        });
        // This uses the same envelope layout as Seal, but with the identity key and the identity
        // associated data.
        var nonce = RandomNumberGenerator.GetBytes(12);
        var ciphertext = new byte[identityJson.Length];
        var tag = new byte[16];
        try
        {
            using var aes = new AesGcm(key, 16);
            aes.Encrypt(nonce, identityJson, ciphertext, tag, IdentityAuthenticatedContext);
            var envelope = new byte[nonce.Length + ciphertext.Length + tag.Length];
            nonce.CopyTo(envelope, 0);
            ciphertext.CopyTo(envelope, nonce.Length);
            tag.CopyTo(envelope, nonce.Length + ciphertext.Length);
            try
            {
                return Convert.ToBase64String(envelope);
            }
            finally
            {
                CryptographicOperations.ZeroMemory(envelope);
            }
        }
        catch (CryptographicException)
        {
            return null;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
            CryptographicOperations.ZeroMemory(identityJson);
            CryptographicOperations.ZeroMemory(nonce);
            CryptographicOperations.ZeroMemory(ciphertext);
            CryptographicOperations.ZeroMemory(tag);
        }
    }

    internal static PririliaLinkQuickPairAuthenticatedIdentity? OpenAuthenticatedIdentity(
        string envelope,
        string token)
    {
        var key = DeriveKey(token, IdentityInfo);
        if (key is null) return null;
        byte[]? combined = null;
        byte[]? plaintext = null;
        try
        {
            combined = Convert.FromBase64String(envelope);
            if (combined.Length <= 28 || combined.Length > 1024) return null;
            var ciphertextLength = combined.Length - 12 - 16;
            plaintext = new byte[ciphertextLength];
            using var aes = new AesGcm(key, 16);
            aes.Decrypt(
                combined.AsSpan(0, 12),
                combined.AsSpan(12, ciphertextLength),
                combined.AsSpan(12 + ciphertextLength, 16),
                plaintext,
                IdentityAuthenticatedContext);
            // Properties that are missing or not strings read as "", which ValidateIdentity then
            // rejects, so a partial identity yields null.
            using var document = JsonDocument.Parse(StrictUtf8.GetString(plaintext));
            var root = document.RootElement;
            string Read(string name) =>
                root.TryGetProperty(name, out var item) && item.ValueKind == JsonValueKind.String
                    ? item.GetString() ?? ""
                    : "";
            // This object check must come before any Read call, because TryGetProperty on a
            // non-object root throws an exception the catch below does not handle.
            if (root.ValueKind != JsonValueKind.Object) return null;
            return ValidateIdentity(new PririliaLinkQuickPairAuthenticatedIdentity(
                Read("deviceID"),
                Read("deviceName"),
                Read("platform")));
        }
        catch (Exception exception) when (
            exception is FormatException or CryptographicException or DecoderFallbackException or JsonException)
        {
            return null;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
            if (combined is not null) CryptographicOperations.ZeroMemory(combined);
            if (plaintext is not null) CryptographicOperations.ZeroMemory(plaintext);
        }
    }

    internal static PririliaLinkQuickPairResolvedIdentity ResolveIdentity(
        string envelope,
        string token,
        string canonicalInvitation)
    {
        // A blank envelope skips decryption. Any null from OpenAuthenticatedIdentity, such as from
        // a wrong token or bad fields, yields the anonymous identity instead of an error.
        var authenticated = string.IsNullOrWhiteSpace(envelope)
            ? null
            : OpenAuthenticatedIdentity(envelope, token);
        return authenticated is null
            ? AnonymousIdentity(canonicalInvitation)
            : new PririliaLinkQuickPairResolvedIdentity(
                authenticated.DeviceId,
                authenticated.DeviceName,
                authenticated.Platform,
                authenticated);
    }

    internal static PririliaLinkQuickPairResolvedIdentity NormalizeResolvedIdentity(
        string canonicalInvitation,
        PririliaLinkQuickPairResolvedIdentity? identity)
    {
        // Revalidates the attached authenticated identity and requires the displayed fields to
        // equal it exactly. A resolved identity with edited or untrimmed visible fields therefore
        // falls back to anonymous.
        var authenticated = identity?.AuthenticatedIdentity is { } candidate
            ? ValidateIdentity(candidate)
            : null;
        if (authenticated is null ||
            !string.Equals(identity!.DeviceId, authenticated.DeviceId, StringComparison.Ordinal) ||
            !string.Equals(identity.DeviceName, authenticated.DeviceName, StringComparison.Ordinal) ||
            !string.Equals(identity.Platform, authenticated.Platform, StringComparison.Ordinal))
        {
            return AnonymousIdentity(canonicalInvitation);
        }
        return new PririliaLinkQuickPairResolvedIdentity(
            authenticated.DeviceId,
            authenticated.DeviceName,
            authenticated.Platform,
            authenticated);
    }

    /// <summary>
    /// Returns "jdl2:" plus 32 hex characters from the first 16 bytes of SHA-256 over the
    /// invitation text. The same canonical invitation always maps to the same ID.
    /// </summary>
    internal static string AnonymousDeviceId(string canonicalInvitation)
    {
        var data = StrictUtf8.GetBytes(canonicalInvitation);
        try
        {
            var hash = SHA256.HashData(data);
            try
            {
                return "jdl2:" + Convert.ToHexString(hash.AsSpan(..16)).ToLowerInvariant();
            }
            finally
            {
                CryptographicOperations.ZeroMemory(hash);
            }
        }
        finally
        {
            CryptographicOperations.ZeroMemory(data);
        }
    }

    /// <summary>
    /// An anonymous identity has a fixed name and platform, and no authenticated identity attached.
    /// </summary>
    private static PririliaLinkQuickPairResolvedIdentity AnonymousIdentity(string canonicalInvitation) =>
        new(
            AnonymousDeviceId(canonicalInvitation),
            "PRIRILIA Link",
            "unknown",
            null);

    private static PririliaLinkQuickPairAuthenticatedIdentity? ValidateIdentity(
        PririliaLinkQuickPairAuthenticatedIdentity identity)
    {
        // A value passes only if it is non-empty, has no control characters and fits its UTF-8
        // byte limit. For example, 16 two-byte characters make 32 bytes and pass the platform
        // limit; 17 would not.
        bool Valid(string value, int maximumUtf8Bytes) =>
            value.Length is > 0 &&
            value.All(character => !char.IsControl(character)) &&
            StrictUtf8.GetByteCount(value) <= maximumUtf8Bytes;

        // Null fields become "" and surrounding whitespace is removed, so a value that is only
        // spaces fails.
        var deviceId = identity.DeviceId?.Trim() ?? "";
        var deviceName = identity.DeviceName?.Trim() ?? "";
        var platform = identity.Platform?.Trim() ?? "";
        if (!Valid(deviceId, 128) || !Valid(deviceName, 160) || !Valid(platform, 32))
        {
            return null;
        }
        return new PririliaLinkQuickPairAuthenticatedIdentity(deviceId, deviceName, platform);
    }

    /// <summary>
    /// HKDF-SHA256 with one output block. Extract runs HMAC over the token keyed by the fixed salt;
    /// expand runs HMAC over purposeInfo plus counter byte 1, keyed by that result. The output is a
    /// 32-byte AES-256 key, and it differs for each info string.
    /// </summary>
    private static byte[]? DeriveKey(string token, byte[] purposeInfo)
    {
        var tokenBytes = DecodeToken(token);
        if (tokenBytes is null) return null;
        byte[]? prk = null;
        byte[]? expandInfo = null;
        try
        {
            using (var extract = new HMACSHA256(Salt))
                prk = extract.ComputeHash(tokenBytes);
            expandInfo = new byte[purposeInfo.Length + 1];
            purposeInfo.CopyTo(expandInfo, 0);
            // Counter byte 1 selects the first and only expand block, since 32 bytes is all
            // AES-256 needs.
            expandInfo[^1] = 1;
            using var expand = new HMACSHA256(prk);
            return expand.ComputeHash(expandInfo);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(tokenBytes);
            if (prk is not null) CryptographicOperations.ZeroMemory(prk);
            if (expandInfo is not null) CryptographicOperations.ZeroMemory(expandInfo);
        }
    }

    private static byte[]? DecodeToken(string token)
    {
        // Returns null when PririliaLinkQuickPairToken.IsValid rejects the token or hex decoding
        // fails. Every caller treats null as "no usable key".
        if (!PririliaLinkQuickPairToken.IsValid(token)) return null;
        try
        {
            return Convert.FromHexString(token);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}

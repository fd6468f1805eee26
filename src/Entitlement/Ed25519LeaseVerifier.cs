/*
 * Checks Ed25519 signatures against pinned public keys chosen by key id. LoadFromJson, or
 * LoadDefault reading signing-keys.json from the app's base directory, collects kid/public_key
 * pairs and passes them to the constructor. The constructor base64url-decodes each key and throws
 * if any entry is empty, undecodable or not 32 bytes. VerifyBytes then selects the key by kid and
 * reports unknown kids, wrong signature lengths and failed checks as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace SelvoNor.Entitlement;

/// <summary>
/// Ed25519 verifier that checks a signature over the given bytes using pinned per-kid public keys.
/// </summary>
public sealed class Ed25519LeaseVerifier : ILeaseVerifier
{
    /// <summary>
    /// Built with an ordinal comparer, so kid lookup is exact and case-sensitive.
    /// </summary>
    private readonly IReadOnlyDictionary<string, byte[]> _publicKeysByKid;

    public Ed25519LeaseVerifier(IReadOnlyDictionary<string, string> publicKeysBase64UrlByKid)
    {
        if (publicKeysBase64UrlByKid == null || publicKeysBase64UrlByKid.Count == 0)
            throw new ArgumentException("at least one pinned kid is required", nameof(publicKeysBase64UrlByKid));

        var parsed = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        foreach (var kv in publicKeysBase64UrlByKid)
        {
            if (string.IsNullOrEmpty(kv.Key) || string.IsNullOrEmpty(kv.Value))
                throw new ArgumentException($"kid or public_key empty for kid '{kv.Key}'");
            byte[] raw;
            try { raw = SignedLeaseVerifier.DecodeBase64Url(kv.Value); }
            catch (FormatException)
            { throw new ArgumentException($"invalid base64url public key for kid '{kv.Key}'", nameof(publicKeysBase64UrlByKid)); }
            // Ed25519 public keys are exactly 32 bytes; checking here means
            // Ed25519PublicKeyParameters never receives a wrong-size key.
            if (raw.Length != 32)
                throw new ArgumentException($"public key for kid '{kv.Key}' must be 32 bytes, got {raw.Length}");
            parsed[kv.Key] = raw;
        }
        _publicKeysByKid = parsed;
    }

    /// <summary>
    /// Sorted ordinally so callers get a stable order that does not depend on dictionary
    /// enumeration.
    /// </summary>
    public string[] PinnedKids =>
        _publicKeysByKid.Keys.OrderBy(k => k, StringComparer.Ordinal).ToArray();

    public bool VerifyBytes(byte[] data, byte[] signature, string kid)
    {
        if (data == null || signature == null) return false;
        // A null kid is looked up as the empty string, which the constructor never admits, so it
        // yields false.
        if (!_publicKeysByKid.TryGetValue(kid ?? "", out var rawKey)) return false;
        // Ed25519 signatures are 64 bytes; any other length is rejected before BouncyCastle is
        // called.
        if (signature.Length != 64) return false;
        try
        {
            // A new signer per call, so no signer state is shared between calls.
            var verifier = new Ed25519Signer();
            verifier.Init(false, new Ed25519PublicKeyParameters(rawKey, 0));
            verifier.BlockUpdate(data, 0, data.Length);
            return verifier.VerifySignature(signature);
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException)
        {
            return false;
        }
    }

    /// <summary>
    /// Loads pinned public keys from a JSON file shaped like:
    /// { "kids": [ { "kid": "key-2026-06", "public_key": "base64url..." }, ... ] }
    /// </summary>
    public static Ed25519LeaseVerifier LoadFromJson(string json)
    {
        var file = JsonSerializer.Deserialize<SigningKeysFile>(json);
        if (file?.Kids == null || file.Kids.Count == 0)
            throw new InvalidDataException("signing-keys.json contains no kids");
        var dict = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var entry in file.Kids)
        {
            if (string.IsNullOrEmpty(entry.Kid) || string.IsNullOrEmpty(entry.PublicKey))
                throw new InvalidDataException("signing-keys.json entry must have kid + public_key");
            // A later entry with the same kid replaces an earlier one.
            dict[entry.Kid] = entry.PublicKey;
        }
        return new Ed25519LeaseVerifier(dict);
    }

    /// <summary>
    /// The production verifier loaded from signing-keys.json shipped alongside the app.
    /// </summary>
    public static Ed25519LeaseVerifier LoadDefault() =>
        LoadFromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "signing-keys.json")));

    private sealed class SigningKeysFile
    {
        [JsonPropertyName("kids")]
        public List<SigningKeyEntry> Kids { get; set; } = new();
    }

    private sealed class SigningKeyEntry
    {
        [JsonPropertyName("kid")]
        public string Kid { get; set; } = "";
        [JsonPropertyName("public_key")]
        public string PublicKey { get; set; } = "";
    }
}

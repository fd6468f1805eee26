/*
 * Models a signed membership lease and checks its detached signature. VerifySignedLease checks, in
 * order, the schema version, the capability list, the membership and client-binding presence per
 * version, and kid pinning. It then decodes the signature and rebuilds canonical bytes.
 * CanonicalBytes writes a fixed field order independent of declaration order, prefixes v2 and v3
 * with a versioned NUL-terminated tag, and adds membership for v2/v3 and client_binding for v3.
 * The injected ILeaseVerifier supplies the pinned kids and performs the byte-level signature
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelvoNor.Entitlement;

/// <summary>
/// Properties default to empty strings, so a capability missing a key is signed as "" rather than
/// omitted.
/// </summary>
public sealed class LeaseCapability
{
    [JsonPropertyName("key")] public string Key { get; set; } = "";

    [JsonPropertyName("status")] public string Status { get; set; } = "";

    [JsonPropertyName("source")] public string Source { get; set; } = "";

    [JsonPropertyName("source_id")] public string SourceId { get; set; } = "";

    [JsonPropertyName("valid_until")] public string ValidUntil { get; set; } = "";

    [JsonPropertyName("grant_id")] public string GrantId { get; set; } = "";
}

public sealed class SignedLease
{
    /// <summary>
    /// Defaults to 1, so a lease without schema_version is verified as v1 with no prefix and no
    /// membership.
    /// </summary>
    [JsonPropertyName("schema_version")] public int SchemaVersion { get; set; } = 1;

    [JsonPropertyName("account_id")] public string AccountId { get; set; } = "";

    [JsonPropertyName("region")] public string Region { get; set; } = "global";

    [JsonPropertyName("issued_at")] public string IssuedAt { get; set; } = "";

    [JsonPropertyName("expires_at")] public string ExpiresAt { get; set; } = "";

    [JsonPropertyName("lease_until")] public string LeaseUntil { get; set; } = "";

    [JsonPropertyName("capabilities")] public List<LeaseCapability> Capabilities { get; set; } = new();

    [JsonPropertyName("revision")] public int Revision { get; set; }

    [JsonPropertyName("membership")] public CommercialMembershipV2? Membership { get; set; }

    [JsonPropertyName("client_binding")] public LeaseClientBinding? ClientBinding { get; set; }

    [JsonPropertyName("kid")] public string Kid { get; set; } = "";

    // Build the canonical bytes in the exact server key order so the signed bytes
    // round-trip: serialised UTF-8, no BOM, NO indentation, no trailing newline.
    public byte[] CanonicalBytes()
    {
        using var ms = new MemoryStream();
        // The NUL-terminated tag separates v2 and v3 signing domains; identical JSON under
        // different versions yields different signed bytes, and v1 gets no tag.
        if (SchemaVersion == 2)
        {
            ms.Write(Encoding.UTF8.GetBytes("PRIRILIA-MEMBERSHIP-LEASE-V2\0"));
        }
        else if (SchemaVersion == 3)
        {
            ms.Write(Encoding.UTF8.GetBytes("PRIRILIA-MEMBERSHIP-LEASE-V3\0"));
        }
        // SkipValidation is false, so writing out of object/array order throws instead of emitting
        // malformed JSON.
        using var w = new Utf8JsonWriter(ms, new JsonWriterOptions
        {
            Indented = false,
            SkipValidation = false,
            // UnsafeRelaxedJsonEscaping so '<','>','&' are emitted RAW (like Node's
            // JSON.stringify) rather than as \u003c/\u003e/\u0026 — otherwise any such
            // future field value would alter the signed bytes and kill verification.
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        });
        w.WriteStartObject();
        w.WriteNumber("schema_version", SchemaVersion);
        w.WriteString("account_id", AccountId);
        w.WriteString("region", Region);
        // Revision is written after region, not in declaration order; reordering any write changes
        // the signed bytes and breaks verification.
        w.WriteNumber("revision", Revision);
        w.WriteString("issued_at", IssuedAt);
        w.WriteString("expires_at", ExpiresAt);
        w.WriteString("lease_until", LeaseUntil);
        w.WriteStartArray("capabilities");
        foreach (var cap in Capabilities)
        {
            w.WriteStartObject();
            w.WriteString("key", cap.Key);
            w.WriteString("status", cap.Status);
            w.WriteString("source", cap.Source);
            w.WriteString("source_id", cap.SourceId);
            w.WriteString("valid_until", cap.ValidUntil);
            w.WriteString("grant_id", cap.GrantId);
            w.WriteEndObject();
        }
        w.WriteEndArray();
        // v2/v3 把 membership 纳入签名范围；v1 不含该字段。
        switch (SchemaVersion)
        {
            case 2:
            case 3:
                w.WritePropertyName("membership");
                // The non-null assertion relies on VerifySignedLease having rejected a missing or
                // invalid membership first; calling this directly on such a lease throws.
                Membership!.WriteCanonical(w);
                break;
        }
        if (SchemaVersion == 3)
        {
            w.WritePropertyName("client_binding");
            ClientBinding!.WriteCanonical(w);
        }
        // Kid is signed too, so the pinned kid cannot be swapped without invalidating the
        // signature.
        w.WriteString("kid", Kid);
        w.WriteEndObject();
        // The writer buffers; without this flush the bytes returned would hold only the prefix.
        w.Flush();
        return ms.ToArray();
    }
}

/// <summary>
/// Reason is only "valid" or "InvalidSnapshot"; Detail names which check failed.
/// </summary>
public sealed record LeaseVerifyResult(bool Ok, string Reason, string? Detail)
{
    public static LeaseVerifyResult Valid() => new(true, "valid", null);

    public static LeaseVerifyResult Invalid(string detail) => new(false, "InvalidSnapshot", detail);
}

public static class SignedLeaseVerifier
{
    // Decode a Base64url (or standard) string, restoring the padding.
    public static byte[] DecodeBase64Url(string input)
    {
        var s = input.Replace('-', '+').Replace('_', '/');
        // Rounds the length up to a multiple of four: "abc" gives pad 1 ("abc="), while length 5
        // gives pad 3, which Convert rejects with FormatException.
        var pad = (int)(Math.Ceiling(s.Length / 4.0) * 4) - s.Length;
        if (pad > 0) s = s + new string('=', pad);
        return Convert.FromBase64String(s);
    }

    /// <summary>
    /// Cheap structural checks and kid pinning run before any signature decoding or byte
    /// construction, so unpinned kids never reach the verifier.
    /// </summary>
    public static LeaseVerifyResult VerifySignedLease(SignedLease lease, string signatureB64Url,
        ILeaseVerifier verifier)
    {
        if (lease.SchemaVersion is not (1 or 2 or 3))
        {
            return LeaseVerifyResult.Invalid("schema_version");
        }
        if (lease.Capabilities is null || lease.Capabilities.Any(capability => capability is null))
        {
            return LeaseVerifyResult.Invalid("invalid lease structure");
        }
        // JSON null deserialises to null, so these guards catch `"membership": null`
        // and `"client_binding": null` (not just an absent key) before the ! unwrap.
        if ((lease.SchemaVersion is 2 or 3 && lease.Membership?.IsValid != true)
            || (lease.SchemaVersion == 3 && lease.ClientBinding?.IsValid != true))
        {
            return LeaseVerifyResult.Invalid("invalid lease structure");
        }
        // Pin BEFORE signature interpretation (verifier pins Lease signing kids).
        if (verifier.PinnedKids is null || !verifier.PinnedKids.Contains(lease.Kid))
        {
            // A null PinnedKids set rejects every lease rather than skipping the pin.
            return LeaseVerifyResult.Invalid("kid not pinned");
        }
        byte[] sig;
        try
        {
            sig = DecodeBase64Url(signatureB64Url);
        }
        catch (FormatException)
        {
            // Only FormatException is caught here; other exceptions from decoding propagate to the
            // caller.
            return LeaseVerifyResult.Invalid("bad signature encoding");
        }
        var bytes = lease.CanonicalBytes();
        if (!verifier.VerifyBytes(bytes, sig, lease.Kid))
        {
            return LeaseVerifyResult.Invalid("signature mismatch");
        }
        return LeaseVerifyResult.Valid();
    }
}

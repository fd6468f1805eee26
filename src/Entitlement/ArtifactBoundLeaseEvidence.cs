/*
 * Describes an artifact-bound lease. The evidence class keeps a release descriptor's decoded
 * fields with its base64url form, signature, key id and hash, turns them into a request query
 * string, and checks a LeaseClientBinding against them field by field. LeaseClientBinding is the
 * JSON form of the same fields, and its IsValid enforces fixed literals and strict formats before
 * any comparison. Static helpers validate hex digests, key ids, timestamps, exact JSON property
 * sets and strict base64url, and the endpoint policy decides from the base URL alone whether this
 * evidence applies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace SelvoNor.Entitlement;

internal static class ArtifactBoundLeaseEndpointPolicy
{
    /// <summary>
    /// True only for an absolute https URL on the default port (443) with no user info, query or
    /// fragment, whose host matches ignoring case and whose path, after trailing slashes are
    /// trimmed, matches exactly. A trailing slash passes, but http, an explicit port such as 8443,
    /// or any ?query gives false. An unparseable or relative string gives false instead of
    /// throwing.
    /// </summary>
    internal static bool RequiresForEndpoint(string baseUrl)
    {
        if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out var uri))
        {
            return false;
        }

        return uri.Scheme == Uri.UriSchemeHttps
            && uri.IsDefaultPort
            && string.IsNullOrEmpty(uri.UserInfo)
            && string.IsNullOrEmpty(uri.Query)
            && string.IsNullOrEmpty(uri.Fragment)
            && string.Equals(uri.Host, "staging-store.example", StringComparison.OrdinalIgnoreCase)
            && string.Equals(uri.AbsolutePath.TrimEnd('/'), "/wp-json/pririlia/v1", StringComparison.Ordinal);
    }
}

/// <summary>
/// JSON shape of a client binding. Deserialized values are only checked when IsValid or Matches is
/// called.
/// </summary>
public sealed class LeaseClientBinding
{
    [JsonPropertyName("contract")] public string Contract { get; set; } = "";
    [JsonPropertyName("client_id")] public string ClientId { get; set; } = "";
    [JsonPropertyName("platform")] public string Platform { get; set; } = "";
    [JsonPropertyName("channel")] public string Channel { get; set; } = "";
    [JsonPropertyName("version")] public string Version { get; set; } = "";
    [JsonPropertyName("build")] public int Build { get; set; }
    [JsonPropertyName("source_commit")] public string SourceCommit { get; set; } = "";
    [JsonPropertyName("artifact_sha256")] public string ArtifactSha256 { get; set; } = "";
    [JsonPropertyName("clients_revision")] public int ClientsRevision { get; set; }
    [JsonPropertyName("clients_sha256")] public string ClientsSha256 { get; set; } = "";
    [JsonPropertyName("descriptor_kid")] public string DescriptorKid { get; set; } = "";
    [JsonPropertyName("descriptor_sha256")] public string DescriptorSha256 { get; set; } = "";

    /// <summary>
    /// Captures every JSON property not mapped above, which lets IsValid reject a binding that
    /// carries any extra field.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? ExtensionData { get; set; }

    /// <summary>
    /// Build and ClientsRevision must lie in 1..2147483646, commit hashes are 40 lowercase hex
    /// characters and SHA-256 digests 64. Uppercase hex fails, so comparisons elsewhere can stay
    /// ordinal.
    /// </summary>
    [JsonIgnore]
    public bool IsValid => Contract == ArtifactBoundLeaseEvidence.Contract
        && ClientId == ArtifactBoundLeaseEvidence.WindowsClientId
        && Platform == "windows"
        && Channel == "direct"
        && MembershipClientContext.ValidVersion(Version)
        && Build is > 0 and <= int.MaxValue - 1
        && ArtifactBoundLeaseEvidence.LowerHex(SourceCommit, 40)
        && ArtifactBoundLeaseEvidence.LowerHex(ArtifactSha256, 64)
        && ClientsRevision is > 0 and <= int.MaxValue - 1
        && ArtifactBoundLeaseEvidence.LowerHex(ClientsSha256, 64)
        && ArtifactBoundLeaseEvidence.ValidKid(DescriptorKid)
        && ArtifactBoundLeaseEvidence.LowerHex(DescriptorSha256, 64)
        && (ExtensionData == null || ExtensionData.Count == 0);

    /// <summary>
    /// Writes the twelve mapped fields in a fixed order and leaves out extension data. The caller
    /// owns the writer and flushes it.
    /// </summary>
    public void WriteCanonical(Utf8JsonWriter writer)
    {
        writer.WriteStartObject();
        writer.WriteString("contract", Contract);
        writer.WriteString("client_id", ClientId);
        writer.WriteString("platform", Platform);
        writer.WriteString("channel", Channel);
        writer.WriteString("version", Version);
        writer.WriteNumber("build", Build);
        writer.WriteString("source_commit", SourceCommit);
        writer.WriteString("artifact_sha256", ArtifactSha256);
        writer.WriteNumber("clients_revision", ClientsRevision);
        writer.WriteString("clients_sha256", ClientsSha256);
        writer.WriteString("descriptor_kid", DescriptorKid);
        writer.WriteString("descriptor_sha256", DescriptorSha256);
        writer.WriteEndObject();
    }
}

public sealed partial class ArtifactBoundLeaseEvidence
{
    public const string Contract = "artifact-bound-lease-v1";
    public const string WindowsClientId = "capture-windows-v1";
    public const string SidecarFileName = "membership-release-descriptor.json";

    /// <summary>
    /// These are the same three names used as the last three keys of PublicQuery.
    /// </summary>
    private static readonly string[] OuterFields =
    [
        "release_descriptor",
        "release_descriptor_signature",
        "release_descriptor_kid"
    ];

    /// <summary>
    /// Lists the same fourteen names, in the same order, that CanonicalBytes writes.
    /// </summary>
    private static readonly string[] DescriptorFields =
    [
        "schema_version",
        "contract",
        "client_id",
        "platform",
        "channel",
        "version",
        "build",
        "source_commit",
        "artifact_sha256",
        "clients_revision",
        "clients_sha256",
        "issued_at",
        "expires_at",
        "kid"
    ];

    private sealed record ReleaseDescriptor(
        string ClientId,
        string Platform,
        string Channel,
        string Version,
        int Build,
        string SourceCommit,
        string ArtifactSha256,
        int ClientsRevision,
        string ClientsSha256,
        string IssuedAt,
        string ExpiresAt,
        string Kid)
    {
        /// <summary>
        /// The signed form is a fixed ASCII prefix ending in a NUL byte, followed by compact JSON
        /// with keys in a fixed order. Any change to the order, the escaping or the prefix changes
        /// the bytes.
        /// </summary>
        public byte[] CanonicalBytes()
        {
            using var stream = new MemoryStream();
            stream.Write(Encoding.UTF8.GetBytes("PRIRILIA-RELEASE-DESCRIPTOR-V1\0"));
            using var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            writer.WriteStartObject();
            writer.WriteNumber("schema_version", 1);
            // The record has no Contract member, so this is the class constant, and every
            // descriptor serializes the same contract value.
            writer.WriteString("contract", Contract);
            writer.WriteString("client_id", ClientId);
            writer.WriteString("platform", Platform);
            writer.WriteString("channel", Channel);
            writer.WriteString("version", Version);
            writer.WriteNumber("build", Build);
            writer.WriteString("source_commit", SourceCommit);
            writer.WriteString("artifact_sha256", ArtifactSha256);
            writer.WriteNumber("clients_revision", ClientsRevision);
            writer.WriteString("clients_sha256", ClientsSha256);
            writer.WriteString("issued_at", IssuedAt);
            writer.WriteString("expires_at", ExpiresAt);
            writer.WriteString("kid", Kid);
            writer.WriteEndObject();
            // The writer buffers its output, so without Flush the stream would be missing the
            // JSON.
            writer.Flush();
            return stream.ToArray();
        }
    }

    private const int MaxSidecarBytes = 8_192;
    /// <summary>
    /// 4,096 base64url characters decode to at most 4,096 / 4 × 3 = 3,072 bytes, which matches
    /// MaxDescriptorBytes.
    /// </summary>
    private const int MaxEncodedDescriptorLength = 4_096;
    private const int MaxDescriptorBytes = 3_072;

    /// <summary>
    /// The constructor is private, so instances are only built inside this class, for example by
    /// TryLoad.
    /// </summary>
    private ArtifactBoundLeaseEvidence(
        ReleaseDescriptor descriptor,
        string encodedDescriptor,
        string descriptorSignature,
        string descriptorKid,
        string descriptorSha256)
    {
        Descriptor = descriptor;
        EncodedDescriptor = encodedDescriptor;
        DescriptorSignature = descriptorSignature;
        DescriptorKid = descriptorKid;
        DescriptorSha256 = descriptorSha256;
    }

    private ReleaseDescriptor Descriptor { get; }

    public string EncodedDescriptor { get; }

    public string DescriptorSignature { get; }

    public string DescriptorKid { get; }

    public string DescriptorSha256 { get; }

    /// <summary>
    /// Joins fourteen key=value pairs with '&amp;'. Strings pass through Uri.EscapeDataString, and
    /// the integers are formatted with the invariant culture so no group separators appear. The
    /// platform is always the literal "windows", not Descriptor.Platform.
    /// </summary>
    public string PublicQuery =>
        string.Join("&", [
            "schema_version=3",
            "membership_contract=" + Uri.EscapeDataString("link-ingress-v1"),
            "lease_contract=" + Uri.EscapeDataString(Contract),
            "platform=" + Uri.EscapeDataString("windows"),
            "client_channel=" + Uri.EscapeDataString(Descriptor.Channel),
            "client_version=" + Uri.EscapeDataString(Descriptor.Version),
            "client_build=" + Descriptor.Build.ToString(CultureInfo.InvariantCulture),
            "source_commit=" + Uri.EscapeDataString(Descriptor.SourceCommit),
            "artifact_sha256=" + Uri.EscapeDataString(Descriptor.ArtifactSha256),
            "clients_revision=" + Descriptor.ClientsRevision.ToString(CultureInfo.InvariantCulture),
            "clients_sha256=" + Uri.EscapeDataString(Descriptor.ClientsSha256),
            "release_descriptor=" + Uri.EscapeDataString(EncodedDescriptor),
            "release_descriptor_signature=" + Uri.EscapeDataString(DescriptorSignature),
            "release_descriptor_kid=" + Uri.EscapeDataString(DescriptorKid)
        ]);

    public bool Matches(LeaseClientBinding? binding)
    {
        // A null binding makes binding?.IsValid null, which is not true, so the method returns
        // false. After IsValid passes, every field must equal the descriptor's by ordinal string
        // or integer equality.
        return binding?.IsValid == true
            && binding.Contract == Contract
            && binding.ClientId == Descriptor.ClientId
            && binding.Platform == Descriptor.Platform
            && binding.Channel == Descriptor.Channel
            && binding.Version == Descriptor.Version
            && binding.Build == Descriptor.Build
            && binding.SourceCommit == Descriptor.SourceCommit
            && binding.ArtifactSha256 == Descriptor.ArtifactSha256
            && binding.ClientsRevision == Descriptor.ClientsRevision
            && binding.ClientsSha256 == Descriptor.ClientsSha256
            && binding.DescriptorKid == DescriptorKid
            && binding.DescriptorSha256 == DescriptorSha256;
    }

    public static bool RequiresForEndpoint(string baseUrl)
    {
        return ArtifactBoundLeaseEndpointPolicy.RequiresForEndpoint(baseUrl);
    }

    /// <summary>
    /// Returns null unless both the configured client context and the source commit are available.
    /// </summary>
    public static ArtifactBoundLeaseEvidence? TryLoadDefault()
    {
        if (MembershipClientContext.Configured() is not { } context ||
            MembershipClientContext.ConfiguredSourceCommit() is not { } sourceCommit)
        {
            return null;
        }

        // The sidecar is read from the application base directory. TryLoad's error output is
        // discarded, so every failure gives the same null.
        var sidecarPath = Path.Combine(AppContext.BaseDirectory, SidecarFileName);
        return TryLoad(sidecarPath, context, sourceCommit, DateTimeOffset.UtcNow, out var evidence, out _)
            ? evidence
            : null;
    }

    internal static bool LowerHex(string? value, int length)
    {
        // Requires an exact length, and only 0-9 and a-f are accepted.
        return value is not null && value.Length == length && value.All(character =>
            character is >= '0' and <= '9' or >= 'a' and <= 'f');
    }

    internal static bool ValidKid(string? value)
    {
        // \A and \z anchor the whole string, so a trailing newline fails, which $ would allow.
        // Allowed: 1 to 64 letters, digits, '.', '_' or '-'.
        return value is not null && Regex.IsMatch(
            value,
            @"\A[A-Za-z0-9._-]{1,64}\z",
            RegexOptions.CultureInvariant);
    }

    private static bool TryTimestamp(string? value, out DateTimeOffset timestamp)
    {
        // Accepts only second precision with a literal Z: no fractional seconds and no numeric
        // offset. The result is in UTC.
        return DateTimeOffset.TryParseExact(
            value,
            "yyyy-MM-dd'T'HH:mm:ss'Z'",
            CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
            out timestamp);
    }

    /// <summary>
    /// True only when the element is an object that has each expected name exactly once and no
    /// other names. Property order is not checked.
    /// </summary>
    private static bool HasExactProperties(JsonElement element, IEnumerable<string> expected)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        var expectedSet = new HashSet<string>(expected, StringComparer.Ordinal);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var property in element.EnumerateObject())
        {
            // The seen set catches duplicate keys, which a parsed JsonElement can still contain.
            if (!expectedSet.Contains(property.Name) || !seen.Add(property.Name))
            {
                return false;
            }
        }
        // Catches names that are missing. An empty object against an empty expected list returns
        // true.
        return seen.SetEquals(expectedSet);
    }

    private static bool TryString(JsonElement root, string name, out string value)
    {
        value = "";
        if (root.TryGetProperty(name, out var property) &&
            property.ValueKind == JsonValueKind.String)
        {
            value = property.GetString() ?? "";
            // An empty JSON string counts as a failure, just like a missing or non-string
            // property.
            return value.Length > 0;
        }
        return false;
    }

    private static bool TryInt(JsonElement root, string name, out int value)
    {
        value = 0;
        // TryGetInt32 fails for fractions such as 1.5 and for values outside Int32, and value is
        // then 0.
        return root.TryGetProperty(name, out var property) &&
            property.ValueKind == JsonValueKind.Number &&
            property.TryGetInt32(out value);
    }

    /// <summary>
    /// Rejects '=' padding, '+', '/' and the empty string, so only unpadded base64url gets through.
    /// </summary>
    private static bool Base64UrlCharacters(string value)
    {
        return value.Length > 0 && value.All(character =>
            char.IsAsciiLetterOrDigit(character) ||
            character is '-' or '_');
    }

    private static bool TryDecodeBase64Url(string value, int maxBytes, out byte[] bytes)
    {
        bytes = [];
        if (!Base64UrlCharacters(value))
        {
            return false;
        }
        try
        {
            var padded = value.Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four: a length of 6 gets two '=' and a length of 8 gets none.
            // A length of 4n+1 gets three, which FromBase64String rejects with a FormatException.
            padded = padded.PadRight(padded.Length + ((4 - padded.Length % 4) % 4), '=');
            bytes = Convert.FromBase64String(padded);
            // Re-encoding and comparing rejects non-canonical input. For example, "AB" decodes to
            // one zero byte, which re-encodes as "AA", so it fails. It also enforces the size cap.
            return bytes.Length <= maxBytes && Convert.ToBase64String(bytes).TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_') == value;
        }
        catch (FormatException)
        {
            return false;
        }
    }
}

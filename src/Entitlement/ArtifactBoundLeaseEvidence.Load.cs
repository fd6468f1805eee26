/*
 * Turns a signed release descriptor sidecar into evidence for this build, or rejects it at the
 * first failed check with a short reason code. The file is read whole and parsed as an outer JSON
 * object holding a base64url descriptor, its signature and a key id. The decoded descriptor is
 * parsed again, and every field is checked against fixed values, the build's context and the time
 * window. Only then is the signature verified over canonical bytes rebuilt from the checked
 * fields, and the SHA-256 of those bytes is kept with the evidence.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;

namespace SelvoNor.Entitlement;

public sealed partial class ArtifactBoundLeaseEvidence
{
    /// <summary>
    /// Reads the release descriptor sidecar, checks its shape, that it describes this build
    /// (context and source commit) and is inside its issued/expires window at <paramref name="now"/>,
    /// and verifies its signature against the pinned signing keys. Any failure returns false with a
    /// short reason and no evidence.
    /// </summary>
    internal static bool TryLoad(
        string sidecarPath,
        MembershipClientContext context,
        string sourceCommit,
        DateTimeOffset now,
        out ArtifactBoundLeaseEvidence? evidence,
        out string reason)
    {
        // Set first so that every early return and the catch below leave evidence null.
        evidence = null;
        try
        {
            var file = new FileInfo(sidecarPath);
            if (!file.Exists) { reason = "missing"; return false; }
            // Size is checked from file metadata before the whole file is read into memory.
            if (file.Length > MaxSidecarBytes) { reason = "too_large"; return false; }
            using var outer = JsonDocument.Parse(File.ReadAllBytes(sidecarPath));
            var root = outer.RootElement;
            // HasExactProperties rejects missing fields and extra fields alike, so an outer object
            // with any additional key fails as sidecar_shape.
            if (!HasExactProperties(root, OuterFields) ||
                !TryString(root, "release_descriptor", out var encoded) ||
                !TryString(root, "release_descriptor_signature", out var signature) ||
                !TryString(root, "release_descriptor_kid", out var kid))
            {
                reason = "sidecar_shape"; return false;
            }
            // The encoded descriptor length is bounded before decoding, and the signature is
            // decoded with a 64-byte limit.
            if (encoded.Length > MaxEncodedDescriptorLength || !ValidKid(kid) ||
                !TryDecodeBase64Url(encoded, MaxDescriptorBytes, out var descriptorBytes) ||
                !TryDecodeBase64Url(signature, 64, out var signatureBytes))
            {
                reason = "sidecar_encoding"; return false;
            }

            using var inner = JsonDocument.Parse(descriptorBytes);
            var d = inner.RootElement;
            // schema_version and contract are only compared with fixed values and are not carried
            // into the descriptor. The inner kid must equal the outer one, so the sidecar cannot
            // name one key outside and another inside.
            if (!HasExactProperties(d, DescriptorFields) ||
                !TryInt(d, "schema_version", out var schemaVersion) || schemaVersion != 1 ||
                !TryString(d, "contract", out var contract) || contract != Contract ||
                !TryString(d, "client_id", out var clientId) || clientId != WindowsClientId ||
                !TryString(d, "platform", out var platform) || platform != "windows" ||
                !TryString(d, "channel", out var channel) ||
                !TryString(d, "version", out var version) ||
                !TryInt(d, "build", out var build) ||
                !TryString(d, "source_commit", out var commit) ||
                !TryString(d, "artifact_sha256", out var artifactSha256) || !LowerHex(artifactSha256, 64) ||
                !TryInt(d, "clients_revision", out var clientsRevision) || clientsRevision <= 0 ||
                !TryString(d, "clients_sha256", out var clientsSha256) || !LowerHex(clientsSha256, 64) ||
                !TryString(d, "issued_at", out var issuedAt) || !TryTimestamp(issuedAt, out var issued) ||
                !TryString(d, "expires_at", out var expiresAt) || !TryTimestamp(expiresAt, out var expires) ||
                !TryString(d, "kid", out var descriptorKid) || descriptorKid != kid)
            {
                reason = "descriptor_shape"; return false;
            }
            if (channel != context.Channel || version != context.Version || build != context.Build ||
                commit != sourceCommit)
            {
                reason = "descriptor_mismatch"; return false;
            }
            // The window includes issued_at and excludes expires_at. With expires at 12:00, a now
            // of exactly 12:00 is already descriptor_expired.
            if (now < issued || now >= expires)
            {
                reason = "descriptor_expired"; return false;
            }

            var descriptor = new ReleaseDescriptor(
                clientId, platform, channel, version, build, commit, artifactSha256,
                clientsRevision, clientsSha256, issuedAt, expiresAt, kid);
            // The signature is checked against bytes that CanonicalBytes builds from the parsed
            // fields, not against the raw decoded descriptor bytes.
            var signed = descriptor.CanonicalBytes();
            if (!Ed25519LeaseVerifier.LoadDefault().VerifyBytes(signed, signatureBytes, kid))
            {
                reason = "descriptor_signature"; return false;
            }

            // Lowercase hex SHA-256 over the same canonical bytes that were just verified.
            var sha256 = Convert.ToHexString(SHA256.HashData(signed)).ToLowerInvariant();
            evidence = new ArtifactBoundLeaseEvidence(descriptor, encoded, signature, kid, sha256);
            reason = "";
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or
                                       InvalidDataException or ArgumentException)
        {
            // Only the listed exception types map to unreadable; any other exception propagates to
            // the caller.
            reason = "unreadable";
            return false;
        }
    }
}

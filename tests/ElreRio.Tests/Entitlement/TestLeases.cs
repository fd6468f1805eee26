/*
 * Builds test leases and signs them with an Ed25519 key pair generated per instance. Its verifier
 * knows only that instance's public key under the test kid.
 */
using System.Text.Json;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using SelvoNor.Entitlement;

namespace ElreRio.Tests.Entitlement;

/// <summary>
/// Signs leases with a throwaway Ed25519 key made for each test run. Only the verifier built here
/// trusts it; the product's pinned keys (signing-keys.json) never do.
/// </summary>
internal sealed class TestLeases
{
    public const string Kid = "test-throwaway";
    public const string AccountId = "0f8fad5b-d9cb-469f-a165-70867728950e";

    private readonly Ed25519PrivateKeyParameters _private;

    public TestLeases()
    {
        var generator = new Ed25519KeyPairGenerator();
        generator.Init(new Ed25519KeyGenerationParameters(new SecureRandom()));
        var pair = generator.GenerateKeyPair();
        _private = (Ed25519PrivateKeyParameters)pair.Private;
        var publicKey = ((Ed25519PublicKeyParameters)pair.Public).GetEncoded();
        // The verifier maps the single kid to this instance's base64url public key, so another
        // instance's signatures fail against it.
        Verifier = new Ed25519LeaseVerifier(new Dictionary<string, string> { [Kid] = Base64Url(publicKey) });
    }

    public Ed25519LeaseVerifier Verifier { get; }

    /// <summary>
    /// ExpiresAt and LeaseUntil are offsets from issuedAt; with no capabilities passed, the lease
    /// grants nothing.
    /// </summary>
    public static SignedLease Lease(DateTimeOffset issuedAt, TimeSpan expiresIn, TimeSpan leaseFor, int revision = 1,
        params LeaseCapability[] capabilities) => new()
    {
        SchemaVersion = 1,
        AccountId = AccountId,
        Region = "global",
        Revision = revision,
        IssuedAt = Stamp(issuedAt),
        ExpiresAt = Stamp(issuedAt + expiresIn),
        LeaseUntil = Stamp(issuedAt + leaseFor),
        Capabilities = capabilities.ToList(),
        Kid = Kid
    };

    public (string Json, string Signature) Sign(SignedLease lease)
    {
        var signer = new Ed25519Signer();
        signer.Init(true, _private);
        // The signature covers the lease's canonical bytes, not the serialized JSON returned
        // beside it, so both come from the same lease state.
        var bytes = lease.CanonicalBytes();
        signer.BlockUpdate(bytes, 0, bytes.Length);
        return (JsonSerializer.Serialize(lease), Base64Url(signer.GenerateSignature()));
    }

    /// <summary>
    /// UTC at whole seconds with a Z suffix; fractions of a second are dropped.
    /// </summary>
    public static string Stamp(DateTimeOffset value) => value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");

    /// <summary>
    /// Unpadded base64url: trailing '=' trimmed, '+' and '/' replaced by '-' and '_'.
    /// </summary>
    public static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// A new directory per call keeps one validation's watermarks from another unless a test reuses
    /// the store.
    /// </summary>
    public static FileWatermarkStore TempWatermarks() =>
        new(Path.Combine(Path.GetTempPath(), "elrerio-tests", Guid.NewGuid().ToString("N"), "watermark.json"));
}

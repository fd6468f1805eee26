/*
 * Gives each test its own Ed25519 key pair (made with BouncyCastle), served-URL map and storage
 * root. Publish builds a manifest, a payload that pins the manifest's SHA-256 and size, and a
 * signed envelope. The catalog's get hook serves only what Publish and Serve put in the map. The
 * tests check that UpdateAsync keeps free assets, persists them so a new instance can freeze them,
 * refuses pro assets, and rejects a bad signature or a lower revision.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using SelvoNor.Lut;

namespace ElreRio.Tests.Color;

// The online LUT gallery of the LUT workshop ("check for updates", then a downloaded look is
// frozen and handed to MainViewModel.SelectRemoteLutAsync): a catalog signed with a throwaway
// Ed25519 key, served from memory by the catalog's own download hook. Only the catalog built
// here pins that key.
public sealed class OnlineLutGalleryTests
{
    /// <summary>
    /// The same id names the trusted key given to the catalog and is written into the envelope, so
    /// the verifier picks this key.
    /// </summary>
    private const string KeyId = "test-throwaway";
    /// <summary>
    /// Prefix for the manifest and blob URLs; Serve joins it with the same object-key paths that
    /// Asset declares.
    /// </summary>
    private const string Origin = "https://dl.lutvendor.example";
    /// <summary>
    /// A fixed clock passed in as now and placed inside the validity window that Publish writes, so
    /// the expiry checks pass.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 12, 14, 4, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh key, map and root.
    /// </summary>
    private readonly Ed25519PrivateKeyParameters _private;
    private readonly string _publicKey;
    private readonly Dictionary<string, byte[]> _served = new(StringComparer.Ordinal);
    private readonly string _root = Path.Combine(Path.GetTempPath(), $"elrerio-lut-{Guid.NewGuid():N}");

    public OnlineLutGalleryTests()
    {
        var generator = new Ed25519KeyPairGenerator();
        generator.Init(new Ed25519KeyGenerationParameters(new SecureRandom()));
        var pair = generator.GenerateKeyPair();
        _private = (Ed25519PrivateKeyParameters)pair.Private;
        _publicKey = Convert.ToBase64String(((Ed25519PublicKeyParameters)pair.Public).GetEncoded());
    }

    /// <summary>
    /// Any URL not in the map throws HttpRequestException, so a request for a blob that was never
    /// served fails the update; the size limit is ignored.
    /// </summary>
    private OnlineLutCatalog Catalog() => new(_root, new Dictionary<string, string> { [KeyId] = _publicKey },
        now: () => Now, get: (url, max) => _served.TryGetValue(url, out var bytes)
            ? Task.FromResult(bytes)
            : throw new HttpRequestException("not served: " + url));

    /// <summary>
    /// Lowercase hex, in the same form as the sha256 fields and the object-key paths.
    /// </summary>
    private static string Sha(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

    /// <summary>
    /// A 36-byte header plus 16³ entries of 12 bytes (three floats), giving 36 + 49152 = 49188
    /// bytes. It holds an 8-byte magic, the value 1 at offset 8, the dimension 16 at offset 10 and
    /// 1.0f per channel at offsets 24, 28 and 32; the table stays zero.
    /// </summary>
    private static byte[] Canonical16()
    {
        var bytes = new byte[36 + 16 * 16 * 16 * 12];
        "JDLUT1\0\0"u8.CopyTo(bytes);
        BinaryPrimitives.WriteUInt16LittleEndian(bytes.AsSpan(8), 1);
        BinaryPrimitives.WriteUInt16LittleEndian(bytes.AsSpan(10), 16);
        for (var channel = 0; channel < 3; channel++)
            BinaryPrimitives.WriteSingleLittleEndian(bytes.AsSpan(24 + channel * 4), 1f);
        return bytes;
    }

    /// <summary>
    /// The same text for all four locales, so any language lookup gives it back.
    /// </summary>
    private static Dictionary<string, string> Localized(string text) =>
        new[] { "en", "zh", "zh-Hant", "ja" }.ToDictionary(l => l, _ => text);

    /// <summary>
    /// Each object key embeds the hash of its blob, matching the URL Serve builds. The source blob
    /// is described but never served.
    /// </summary>
    private object Asset(string id, string tier, byte[] canonical, byte[] preview, byte[] source) => new Dictionary<string, object>
    {
        ["assetId"] = id, ["revision"] = 1, ["category"] = "game", ["accessTier"] = tier, ["dimension"] = 16,
        ["localizedTitle"] = Localized("Night " + id), ["localizedGoal"] = Localized("Darker games"),
        ["inputColorSpace"] = "rec709-srgb-display-referred-sdr", ["defaultStrength"] = 0.7,
        ["minimumClientVersions"] = new[] { "android", "windows", "macos", "ipados" }.ToDictionary(p => p, _ => "1.0.0"),
        ["source"] = new { sha256 = Sha(source), byteSize = source.Length, immutableObjectKey = $"lut/source/{Sha(source)}/asset.cube" },
        ["canonical"] = new { sha256 = Sha(canonical), byteSize = canonical.Length,
            immutableObjectKey = $"lut/canonical/{Sha(canonical)}/asset.jdlut", format = "JDLUT1" },
        ["previews"] = new[] { new { sha256 = Sha(preview), byteSize = preview.Length,
            immutableObjectKey = $"lut/preview/{Sha(preview)}/asset.jpg", sceneId = "streamer" } },
        ["sourceOwner"] = "Test studio", ["license"] = "CC0",
        ["redistributionApproval"] = new { submittedBy = "a", reviewedBy = "b", reviewedAt = "2026-12-13T00:00:00Z", sourceSha256 = Sha(source) },
    };

    /// <summary>
    /// The manifest is hashed into the payload, and the signature covers a fixed prefix plus the
    /// payload, so changing either one breaks verification.
    /// </summary>
    private void Publish(long revision, object[] assets, bool badSignature = false)
    {
        var manifest = JsonSerializer.SerializeToUtf8Bytes(new
        {
            schemaVersion = 2, catalogId = "pririlia.lut.online.v2", channel = "preview", catalogRevision = revision,
            assets, revokedAssetRevisions = Array.Empty<object>(),
        });
        var manifestUrl = $"{Origin}/lut/catalog/{revision}/manifest.json";
        var payload = JsonSerializer.SerializeToUtf8Bytes(new
        {
            catalogId = "pririlia.lut.online.v2", channel = "preview", catalogRevision = revision,
            publishedAt = "2026-12-14T00:00:00Z", validUntil = "2026-12-20T00:00:00Z",
            manifestUrl, manifestSha256 = Sha(manifest), manifestByteSize = manifest.Length,
        });
        var signer = new Ed25519Signer();
        signer.Init(true, _private);
        // The prefix, including its trailing NUL, goes before the payload; the verifier must
        // prepend the same bytes.
        var signed = Encoding.UTF8.GetBytes("PRIRILIA-LUT-CATALOG-V2\0").Concat(payload).ToArray();
        signer.BlockUpdate(signed, 0, signed.Length);
        var signature = signer.GenerateSignature();
        // Flipping one bit makes only the signature invalid, while everything else stays well
        // formed.
        if (badSignature) signature[0] ^= 1;
        // The envelope always lives at CurrentUrl; the manifest sits at a URL that depends on the
        // revision.
        _served[OnlineLutCatalog.CurrentUrl] = JsonSerializer.SerializeToUtf8Bytes(new
        {
            schemaVersion = 2, keyId = KeyId, payloadBase64 = Convert.ToBase64String(payload),
            signatureBase64 = Convert.ToBase64String(signature),
        });
        _served[manifestUrl] = manifest;
    }

    private void Serve(byte[] blob, string kind, string extension) =>
        _served[$"{Origin}/lut/{kind}/{Sha(blob)}/asset.{extension}"] = blob;

    [Fact]
    public async Task Update_DownloadsTheFreeLooksAndFreezesTheirCanonicalBytes()
    {
        var canonical = Canonical16();
        var preview = new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 };
        var proCanonical = Canonical16();
        // Changing one byte gives the pro asset a different hash; its canonical blob is never
        // served.
        proCanonical[40] = 1;
        Publish(3, new[]
        {
            Asset("night-free", "free", canonical, preview, "cube a"u8.ToArray()),
            Asset("night-pro", "pro", proCanonical, new byte[] { 1, 2, 3 }, "cube b"u8.ToArray()),
        });
        Serve(canonical, "canonical", "jdlut");
        Serve(preview, "preview", "jpg");

        // Only the free asset is downloaded. Fetching the unserved pro blob would have thrown.
        var downloaded = await Catalog().UpdateAsync();

        // A new catalog instance (the next workshop) reads the verified store from disk.
        var catalog = Catalog();
        Assert.Equal(new[] { "night-free" }, downloaded.Select(a => a.AssetId));
        Assert.Equal(new[] { "night-free" }, catalog.CachedAssets().Select(a => a.AssetId));
        var recipe = catalog.Freeze("night-free");
        Assert.Equal(canonical, recipe.CanonicalBytes);
        Assert.Equal(0.7, recipe.Asset.DefaultStrength);
        Assert.Equal("Night night-free", recipe.Asset.Title("ja"));
        Assert.Equal(preview, catalog.Preview("night-free"));
        // Freezing the pro asset is refused with this message.
        Assert.Equal("lut_catalog_pro_ticket_required",
            Assert.Throws<InvalidDataException>(() => catalog.Freeze("night-pro")).Message);
    }

    [Fact]
    public async Task Update_RefusesAForgedOrRolledBackCatalogAndKeepsTheStoredOne()
    {
        // A forged revision 5 is refused and nothing is cached, so a freeze then fails as expired
        // or unavailable.
        Publish(5, Array.Empty<object>(), badSignature: true);
        Assert.Equal("lut_catalog_signature",
            (await Assert.ThrowsAsync<InvalidDataException>(() => Catalog().UpdateAsync())).Message);
        Assert.Empty(Catalog().CachedAssets());
        Assert.Equal("lut_catalog_expired/unavailable",
            Assert.Throws<InvalidDataException>(() => Catalog().Freeze("night-free")).Message);

        // A valid revision 5 is stored, then revision 4 is refused as a rollback.
        Publish(5, Array.Empty<object>());
        await Catalog().UpdateAsync();
        Publish(4, Array.Empty<object>());
        Assert.Equal("lut_catalog_rollback",
            (await Assert.ThrowsAsync<InvalidDataException>(() => Catalog().UpdateAsync())).Message);
    }
}

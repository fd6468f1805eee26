/*
 * Records that describe an online LUT catalog: a payload points to a manifest by URL, hash and
 * size, and each asset carries localized text and two hashed stored objects.
 */
namespace SelvoNor.Lut;

internal sealed record OnlineLutObject(string Sha256, int ByteSize, string ImmutableObjectKey);

internal sealed record OnlineLutAsset(
    string AssetId,
    long Revision,
    string Category,
    string AccessTier,
    int Dimension,
    IReadOnlyDictionary<string, string> Titles,
    IReadOnlyDictionary<string, string> Goals,
    double DefaultStrength,
    IReadOnlyDictionary<string, string> MinimumVersions,
    OnlineLutObject Canonical,
    OnlineLutObject Preview)
{
    /// <summary>
    /// A missing or null entry for the locale falls back to "en"; if "en" is also absent, the
    /// indexer throws KeyNotFoundException.
    /// </summary>
    internal string Title(string locale) => Titles.GetValueOrDefault(locale) ?? Titles["en"];
    internal string Goal(string locale) => Goals.GetValueOrDefault(locale) ?? Goals["en"];
}

internal sealed record OnlineLutPayload(
    long Revision,
    string Channel,
    DateTimeOffset PublishedAt,
    DateTimeOffset ValidUntil,
    string ManifestUrl,
    string ManifestSha256,
    int ManifestByteSize);

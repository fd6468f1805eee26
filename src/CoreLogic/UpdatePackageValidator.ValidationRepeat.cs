/*
 * Checks update package metadata and download results without side effects, and picks display text
 * from a JSON property that holds either one plain string or an object keyed by language.
 */
using System.Text.Json;

namespace SelvoNor.CoreLogic;

/// <summary>Pure validation of update package metadata.</summary>
public static class UpdatePackageValidator
{
    /// <summary>
    /// True only for an absolute URL with the https scheme, a 64-character hex digest and a size
    /// above zero; a null or relative URL fails at the parse step.
    /// </summary>
    public static bool IsComplete(string? url, string? sha256, long size)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var parsed)
            && parsed.Scheme == Uri.UriSchemeHttps
            && IsSha256(sha256)
            && size > 0;
    }

    /// <summary>
    /// Uri.IsHexDigit accepts upper and lower case, so both digest spellings pass.
    /// </summary>
    public static bool IsSha256(string? value) =>
        value is { Length: 64 } && value.All(Uri.IsHexDigit);

    /// <summary>
    /// A missing content length is not held against the download, but a reported one must agree; an
    /// expected size of zero or less always fails.
    /// </summary>
    public static bool MatchesExpectedSize(long expectedSize, long? contentLength, long downloadedSize) =>
        expectedSize > 0 && downloadedSize == expectedSize && (!contentLength.HasValue || contentLength.Value == expectedSize);

    public static bool AllowsGenericArtifact(string? artifactArchitecture) =>
        string.Equals(artifactArchitecture, "any", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True when the update was forced and either no minimum is given or the current version has
    /// reached it.
    /// </summary>
    public static bool MustKeepForcedUpdateBlocked(bool wasForced, Version current, Version? minimum) =>
        wasForced && (minimum is null || current >= minimum);

    public static string GetLocalizedText(JsonElement root, string propertyName, string language)
    {
        if (!root.TryGetProperty(propertyName, out var source))
        {
            return "";
        }
        if (source.ValueKind == JsonValueKind.String)
        {
            return source.GetString() ?? "";
        }
        if (source.ValueKind != JsonValueKind.Object)
        {
            return "";
        }
        if (TryGetLocalizedValue(source, language, out var localized))
        {
            return localized;
        }
        // Falls back from a region tag to its base language, so "pt-BR" tries "pt-BR", then "pt",
        // then "en"; a tag starting with '-' skips the middle step.
        var separator = language.IndexOf('-', StringComparison.Ordinal);
        if (separator > 0 && TryGetLocalizedValue(source, language[..separator], out localized))
        {
            return localized;
        }
        return TryGetLocalizedValue(source, "en", out localized) ? localized : "";
    }

    /// <summary>
    /// A locale counts as found only if its text is not blank, so whitespace entries fall through
    /// to the next fallback; array entries that are not strings are dropped and the rest are joined
    /// with the platform newline.
    /// </summary>
    private static bool TryGetLocalizedValue(JsonElement localizedValues, string locale, out string text)
    {
        text = "";
        if (string.IsNullOrWhiteSpace(locale) || !localizedValues.TryGetProperty(locale, out var source))
        {
            return false;
        }
        if (source.ValueKind == JsonValueKind.String)
        {
            text = source.GetString() ?? "";
            return !string.IsNullOrWhiteSpace(text);
        }
        if (source.ValueKind != JsonValueKind.Array)
        {
            return false;
        }
        var lines = new List<string>();
        foreach (var value in source.EnumerateArray())
        {
            if (value.ValueKind == JsonValueKind.String && value.GetString() is { } line)
            {
                lines.Add(line);
            }
        }
        text = string.Join(Environment.NewLine, lines);
        return !string.IsNullOrWhiteSpace(text);
    }
}

/*
 * Validates update package metadata and downloads, and extracts localized release-note text from a
 * JSON manifest element. GetLocalizedText resolves a language through exact, primary-language and
 * English fallbacks via TryGetLocalizedValue. That helper accepts a single string or an array of
 * strings and runs the lines through SanitizeReleaseNoteLines to strip JSON-looking debris.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SelvoNor.CoreLogic;

public static class UpdatePackageValidator
{
    /// <summary>
    /// Requires an absolute https URL, a well-formed SHA-256 hex string and a positive size.
    /// </summary>
    public static bool IsComplete(string url, string sha256, long size) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
        uri.Scheme == Uri.UriSchemeHttps &&
        IsSha256(sha256) &&
        size > 0;

    /// <summary>
    /// Exactly 64 hex digits in either case; null fails the length test.
    /// </summary>
    public static bool IsSha256(string? value) =>
        value?.Length == 64 && value.All(Uri.IsHexDigit);

    /// <summary>
    /// The header length is optional but must agree when present: when 1000 bytes are expected, a
    /// 1000-byte download with no header passes and one with a header of 999 fails.
    /// </summary>
    public static bool MatchesExpectedSize(
        long expectedSize,
        long? contentLength,
        long downloadedSize) =>
        expectedSize > 0 && downloadedSize == expectedSize &&
        (!contentLength.HasValue || contentLength.Value == expectedSize);

    public static bool AllowsGenericArtifact(string artifactArchitecture) =>
        string.Equals(artifactArchitecture, "any", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True when the update was forced and either no minimum is known or the current version is at
    /// least the minimum.
    /// </summary>
    public static bool MustKeepForcedUpdateBlocked(
        bool wasForced,
        Version current,
        Version? minimum) =>
        wasForced && (minimum is null || current >= minimum);

    public static string GetLocalizedText(
        JsonElement root,
        string propertyName,
        string language)
    {
        if (!root.TryGetProperty(propertyName, out var values))
            return "";

        // A plain string property is returned as is for every language, without sanitizing.
        if (values.ValueKind == JsonValueKind.String)
            return values.GetString() ?? "";
        if (values.ValueKind != JsonValueKind.Object)
            return "";

        if (TryGetLocalizedValue(values, language, out var exact))
            return exact;

        // For "pt-BR" the lookup tries "pt-BR", then "pt", then "en"; a leading hyphen skips the
        // primary-language step.
        var primaryLanguageSeparator = language.IndexOf('-');
        if (primaryLanguageSeparator > 0 &&
            TryGetLocalizedValue(
                values,
                language[..primaryLanguageSeparator],
                out var primaryLanguage))
        {
            return primaryLanguage;
        }

        return TryGetLocalizedValue(values, "en", out var english) ? english : "";
    }

    private static bool TryGetLocalizedValue(
        JsonElement localizedValues,
        string locale,
        out string text)
    {
        text = "";
        if (string.IsNullOrWhiteSpace(locale) ||
            !localizedValues.TryGetProperty(locale, out var localized))
        {
            return false;
        }

        if (localized.ValueKind == JsonValueKind.String)
        {
            var rawValue = localized.GetString() ?? "";
            var normalized = SanitizeReleaseNoteLines(
                rawValue.Split(["\r\n", "\n"], StringSplitOptions.None));
            // If sanitizing drops every line, the raw string is kept, so a lone "{" still counts
            // as text.
            text = normalized.Count > 0
                ? string.Join(Environment.NewLine, normalized)
                : rawValue;
            return !string.IsNullOrWhiteSpace(text);
        }
        if (localized.ValueKind != JsonValueKind.Array)
            return false;

        // Non-string elements are skipped, and unlike the string case there is no raw fallback
        // when sanitizing leaves nothing.
        var rawLines = new List<string>();
        foreach (var value in localized.EnumerateArray())
        {
            if (value.ValueKind == JsonValueKind.String &&
                value.GetString() is { } line)
            {
                rawLines.Add(line);
            }
        }

        var releaseNotes = SanitizeReleaseNoteLines(rawLines);
        text = string.Join(Environment.NewLine, releaseNotes);
        return !string.IsNullOrWhiteSpace(text);
    }

    public static IReadOnlyList<string> SanitizeReleaseNoteLines(
        IEnumerable<string> rawLines)
    {
        var normalized = new List<string>();
        foreach (var rawLine in rawLines)
        {
            if (string.IsNullOrWhiteSpace(rawLine))
                continue;

            var line = rawLine.Trim();
            if (line is "{" or "}" or "[" or "]" or "}," or "],")
                continue;
            // Drops key lines that open an object or array, such as "en": [ or notes: {.
            if (Regex.IsMatch(
                line,
                @"^""?[a-zA-Z0-9_-]+""?\s*:\s*[\{\[]"))
                continue;

            if (line.EndsWith(",", StringComparison.Ordinal))
                line = line[..^1].Trim();
            // A line reading "Fixed audio drift", loses its trailing comma, then its surrounding
            // quotes, and any escaped quotes inside are unescaped.
            if (line.Length >= 2 &&
                line.StartsWith("\"", StringComparison.Ordinal) &&
                line.EndsWith("\"", StringComparison.Ordinal))
            {
                line = line[1..^1]
                    .Replace("\\\"", "\"")
                    .Trim();
            }

            if (!string.IsNullOrWhiteSpace(line))
                normalized.Add(line);
        }

        return normalized;
    }
}

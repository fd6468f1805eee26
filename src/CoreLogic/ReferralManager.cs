using System.Text.Json;
using System.Text.RegularExpressions;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Decoded capture-site referral summary response.
///
/// The invited count is derived here from the positive per-status rows in
/// <c>counts</c>, skipping the <c>void</c> row.
/// </summary>
public sealed record CaptureReferralSummary(
    bool CampaignEnabled,
    string? Code,
    string? LinkPath,
    int EarnedMonths,
    int CapMonths,
    bool AtCap,
    int Invited)
{
    public static CaptureReferralSummary? Decode(JsonElement root)
    {
        // The whole summary is null unless "ok" is literally true. A missing flag or a truthy
        // non-boolean does not count.
        if (root.ValueKind != JsonValueKind.Object
            || !root.TryGetProperty("ok", out var ok)
            || ok.ValueKind != JsonValueKind.True)
        {
            return null;
        }
        var enabled = root.TryGetProperty("campaign", out var campaign)
            && campaign.ValueKind == JsonValueKind.Object
            && campaign.TryGetProperty("enabled", out var on)
            && on.ValueKind == JsonValueKind.True;

        var invited = 0;
        if (root.TryGetProperty("counts", out var counts)
            && counts.ValueKind == JsonValueKind.Object)
        {
            foreach (var row in counts.EnumerateObject())
            {
                // The void row is left out of the invited total. Non-numeric, non-integer and
                // non-positive rows are skipped, so a bad row cannot lower the sum.
                if (row.Name == "void") continue;
                if (row.Value.ValueKind != JsonValueKind.Number) continue;
                // Note that this sum is not checked for overflow across many large rows.
                if (row.Value.TryGetInt32(out var v) && v > 0) invited += v;
            }
        }
        return new CaptureReferralSummary(
            enabled,
            Str(root, "code"),
            Str(root, "link_path"),
            Int(root, "earned_months"),
            Int(root, "cap_months"),
            root.TryGetProperty("at_cap", out var cap)
                && cap.ValueKind == JsonValueKind.True,
            invited);
    }

    private static string? Str(JsonElement root, string name) =>
        root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() : null;

    private static int Int(JsonElement root, string name) =>
        root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number
            && v.TryGetInt32(out var n) ? Math.Max(0, n) : 0;
}

public static class CaptureReferralLinks
{
    /// <summary>
    /// The \A and \z anchors match the whole string, so unlike $ they refuse a trailing newline.
    /// Characters are restricted to upper-case letters, digits and hyphen, 8 to 20 long, so a code
    /// can never add a path, query or host part to the URL.
    /// </summary>
    private static readonly Regex CodePattern =
        new(@"\A[A-Z0-9-]{8,20}\z", RegexOptions.CultureInvariant);

    public static bool IsValidCode(string? code) =>
        code is not null && CodePattern.IsMatch(code);

    /// <summary>
    /// The shareable invitation URL, rebuilt on the capture site. Only the
    /// shape the backend hands out is followed — a code that would change the
    /// meaning of the URL yields null, so the surface hides the action
    /// instead of building something unexpected.
    /// </summary>
    public static string? ShareLink(
        string captureHost, string webLocale, string? linkPath, string? code)
    {
        // Any locale outside the supported list falls back to "en", so the locale cannot inject
        // path text either.
        var locale = webLocale is "en" or "zh" or "zh-Hant" or "ja" ? webLocale : "en";
        // The server's /r/ short form is kept as-is, without a locale segment.
        if (linkPath is not null
            && linkPath.StartsWith("/r/", StringComparison.Ordinal)
            && IsValidCode(linkPath[3..]))
        {
            return $"https://{captureHost}/r/{linkPath[3..]}";
        }
        if (linkPath is not null
            && linkPath.StartsWith("/invite/", StringComparison.Ordinal)
            && IsValidCode(linkPath[8..]))
        {
            return $"https://{captureHost}/{locale}/invite/{linkPath[8..]}";
        }
        // If the server gave no usable path, the code itself is used to build the locale invite
        // URL. Null means there is nothing safe to share.
        return IsValidCode(code)
            ? $"https://{captureHost}/{locale}/invite/{code}"
            : null;
    }
}

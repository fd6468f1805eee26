/*
 * Holds two pure helpers: the sign-up gift day count, and a parser that turns free-form release
 * notes into title and body items. Parse normalises line breaks and trims each line. It removes
 * one leading bullet or number marker, drops blank and header lines, and then tries to split a
 * short title at the first full-width colon or at a colon followed by a space.
 */
using SelvoNor.Entitlement;

namespace SelvoNor.CoreLogic;

/// <summary>
/// The sign-up entry's gift intent is live. Unlike the sign-in hint, it never
/// snapshots the public registration row; only signed-out users with an enabled,
/// bounded local intent benefit.
/// </summary>
public static class RegistrationGiftPromoPolicy
{
    /// <summary>
    /// Days pass through only for a signed-out user with the intent enabled and a count from 1 to
    /// 3660; zero, negatives, 3661 or any signed-in caller give null.
    /// </summary>
    public static int? SignUpGiftDays(bool signedIn, bool enabled, int days)
        => !signedIn && enabled && days is > 0 and <= 3660 ? days : null;
}

public sealed record ReleaseNoteItem(string Title, string Body);

public static class ReleaseNotesParser
{
    public const int MaxTitleLength = 32;
    /// <summary>
    /// Headers match whole lines without regard to case, after bullet stripping, so "- What's New"
    /// is skipped but "What's new: faster sync" becomes a titled item.
    /// </summary>
    private static readonly string[] HeaderLines =
        ["本次更新", "更新内容", "新功能", "本次更新内容", "what's new", "whats new",
         "release notes", "本次更新：", "更新内容：", "what's new:", "release notes:"];

    public static IReadOnlyList<ReleaseNoteItem> Parse(string? notes)
    {
        var result = new List<ReleaseNoteItem>();
        if (string.IsNullOrWhiteSpace(notes)) return result;

        // "\r\n" is replaced first so it counts as one break rather than two; a lone '\r' then
        // becomes '\n'.
        foreach (var raw in notes.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            var line = StripBullet(raw.Trim());
            if (line.Length == 0 || IsHeader(line)) continue;
            var (title, body) = SplitTitle(line);
            if (body.Length == 0 && title is not null)
                result.Add(new ReleaseNoteItem(title, string.Empty));
            else
                result.Add(new ReleaseNoteItem(title!, body));
        }
        return result;
    }

    private static bool IsHeader(string line)
    {
        foreach (var header in HeaderLines)
        {
            if (string.Equals(line, header, StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    private static string StripBullet(string line)
    {
        if (line.Length == 0) return line;
        // One leading bullet character is removed together with the whitespace after it.
        if ("•·-*‣▪–".IndexOf(line[0]) >= 0) return line[1..].TrimStart();

        var index = 0;
        // Numbered markers accepted are "3." "3、" "3)" without a parenthesis, and "(3)" or "（3）"
        // with one; "(12) Fix crash" becomes "Fix crash", while "(12. Fix" or "12 Fix" stay
        // unchanged.
        var openParen = line[0] is '(' or '（';
        if (openParen) index++;
        var digitsStart = index;
        while (index < line.Length && char.IsDigit(line[index])) index++;
        // At least one digit is needed, and the marker cannot be the last character.
        if (index > digitsStart && index < line.Length)
        {
            var marker = line[index];
            if ((!openParen && marker is '.' or '、' or ')') || (openParen && marker is ')' or '）'))
                return line[(index + 1)..].TrimStart();
        }
        return line;
    }

    private static (string? Title, string Body) SplitTitle(string line)
    {
        var full = line.IndexOf('：');
        var sepLen = 1;
        var half = line.IndexOf(": ", StringComparison.Ordinal);
        // Whichever separator occurs first wins; ": " is two characters, so sepLen skips its space
        // as well. A colon with no space after it is not a separator.
        if (half >= 0 && (full < 0 || half < full))
        {
            full = half;
            sepLen = 2;
        }
        // A separator at index 0, or after more than 32 characters, means no title; "Sync: faster
        // uploads" gives ("Sync", "faster uploads").
        if (full <= 0 || full > MaxTitleLength) return (null, line);
        // A candidate title containing "http", in any case, leaves the whole line as the body.
        if (line[..full].Contains("http", StringComparison.OrdinalIgnoreCase)) return (null, line);
        return (line[..full].Trim(), line[(full + sepLen)..].Trim());
    }
}

/*
 * Names per-day media folders in invariant yyyy-MM-dd form and recognizes those names.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SelvoNor.CoreLogic;

public static class MediaDatePolicy
{
    public const string PreferenceKey = "media.organizeByDate.v1";

    public static string FolderName(DateTimeOffset localDate) => localDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// The regex enforces the digit layout; the exact parse then rejects impossible values such as
    /// month 13.
    /// </summary>
    public static bool IsDateFolder(string name) =>
        Regex.IsMatch(name, "^[0-9]{4}-[0-9]{2}-[0-9]{2}$") &&
        DateTime.TryParseExact(name, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
}

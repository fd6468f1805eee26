namespace SelvoNor.CoreLogic;

// The set of languages the launch binary still translates.
internal static class LaunchLanguages
{
    /// <summary>
    /// Membership uses exact, case-sensitive matching, so "EN" or "zh-hans" is not open.
    /// </summary>
    internal static readonly string[] Codes = ["zh-Hans", "en", "ja", "zh-Hant"];

    internal static bool IsOpen(string? code) =>
        code is not null && System.Array.IndexOf(Codes, code) >= 0;
}

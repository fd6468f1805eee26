/*
 * Turns a saved language preference and a system culture name into a language code the app can
 * display. A saved value is kept when it is "system" or one of thirteen supported codes. Rendering
 * narrows the result to the LaunchLanguages set and falls back to "en". The "system" preference is
 * resolved by normalizing the culture name through CultureLanguage and checking the result against
 * LaunchLanguages.
 */
namespace SelvoNor.CoreLogic;

internal static class LanguageResolver
{
    internal static bool IsAccountValue(string language) =>
        language == "system" || IsSupported(language);

    /// <summary>
    /// A saved code outside LaunchLanguages, such as "ko", is still kept here; only rendering
    /// replaces it.
    /// </summary>
    internal static string StartupPreference(string saved, string detected) =>
        IsAccountValue(saved) ? saved : detected;

    internal static string StartupResourceOverride(
        string preference,
        string? systemCulture = null)
    {
        if (preference != "system")
            return Rendered(preference, systemCulture);
        var systemLanguage = CultureLanguage(
            systemCulture ?? System.Globalization.CultureInfo.CurrentUICulture.Name);
        // With no explicit culture the current UI culture is used. An open system language yields
        // an empty string instead of a code; otherwise the result is "en". For example, "fr-FR"
        // gives "fr", which is not open, so the result is "en".
        return LaunchLanguages.IsOpen(systemLanguage) ? "" : "en";
    }

    internal static string Rendered(string preference, string systemCulture) =>
        preference == "system" ? ResolveAccount("system", systemCulture)
        : LaunchLanguages.IsOpen(preference) ? preference
        : "en";

    internal static string ResolveAccount(string language, string systemCulture)
    {
        if (language != "system")
            return language;

        var rendered = CultureLanguage(systemCulture);
        return LaunchLanguages.IsOpen(rendered) ? rendered : "en";
    }

    /// <summary>
    /// Examples: "zh_TW" becomes "zh-TW" and maps to "zh-Hant"; "zh-CN" maps to "zh-Hans"; "pt-PT"
    /// maps to "pt-BR"; "de-AT" maps to "de". A null name yields an empty string.
    /// </summary>
    private static string CultureLanguage(string systemCulture)
    {
        // BCP-47 cultures may be hyphenated or underscore-joined (zh_TW).
        var culture = (systemCulture ?? "").Replace('_', '-');
        bool traditional = culture.StartsWith("zh-Hant", System.StringComparison.OrdinalIgnoreCase)
            || culture.ToLowerInvariant() is "zh-tw" or "zh-hk" or "zh-mo";
        if (traditional) return "zh-Hant";
        if (culture.StartsWith("zh", System.StringComparison.OrdinalIgnoreCase)) return "zh-Hans";
        if (culture.StartsWith("pt", System.StringComparison.OrdinalIgnoreCase)) return "pt-BR";
        return culture.Split('-')[0].ToLowerInvariant();
    }

    // Any explicit open override wins; otherwise the persisted language, and
    // finally a culture heuristic.
    internal static string Resolve(string? primaryOverride, string? persistedLanguage, string? cultureName)
    {
        // This is checked before the overrides, so a persisted "system" ignores any open primary
        // override.
        if (persistedLanguage == "system")
            return ResolveAccount("system", cultureName);

        if (LaunchLanguages.IsOpen(primaryOverride)) return primaryOverride!;
        if (LaunchLanguages.IsOpen(persistedLanguage)) return persistedLanguage!;

        // This heuristic yields only zh-Hant, zh-Hans, ja or en, and it does not turn underscores
        // into hyphens.
        var culture = cultureName ?? string.Empty;
        if (culture.StartsWith("zh-Hant", System.StringComparison.OrdinalIgnoreCase)
            || culture.Equals("zh-TW", System.StringComparison.OrdinalIgnoreCase)
            || culture.Equals("zh-HK", System.StringComparison.OrdinalIgnoreCase))
            return "zh-Hant";
        if (culture.StartsWith("zh", System.StringComparison.OrdinalIgnoreCase))
            return "zh-Hans";
        if (culture.StartsWith("ja", System.StringComparison.OrdinalIgnoreCase))
            return "ja";
        return "en";
    }

    private static bool IsSupported(string language) =>
        language is "zh-Hans" or "zh-Hant" or "en" or "ja" or "ko" or
            "es" or "fr" or "ar" or "de" or "th" or "id" or "it" or "pt-BR";
}

using System.Globalization;

namespace SelvoNor.Helpers;

/// <summary>Locale-aware public URLs: policy, FAQ, download and
/// activation pages follow the app language, with a separate site for
/// Simplified Chinese.</summary>
public static class LocalizedUrls
{
    public const string CaptureCard = "https://store.vendor.example/en/store/product-category?tag=capture-card";

    /// <summary>
    /// Privacy and terms carry no locale segment; only the site root changes.
    /// </summary>
    public static string Privacy => SiteRoot + "/privacy";
    public static string Terms => SiteRoot + "/terms";
    public static string Faq => SiteRoot + "/" + WebLocale + "/faq";
    public static string Download => SiteRoot + "/" + WebLocale + "/download";
    /// <summary>
    /// path is appended as given, so it must start with "/".
    /// </summary>
    public static string CapturePage(string path) => SiteRoot + "/" + WebLocale + path;

    /// <summary>The capture site's hardware-key activation page.</summary>
    public static string HardwareGiftClaim => SiteRoot + "/" + WebLocale + "/activate";

    /// <summary>Auth region: "cn" for a Simplified Chinese UI culture,
    /// otherwise "global".</summary>
    public static string AuthRegion => IsSimplifiedChinese ? "cn" : "global";

    /// <summary>Store root: the China site for Simplified Chinese, the
    /// global store otherwise.</summary>
    private static string StoreRoot => IsSimplifiedChinese ? "https://www.vendor-cn.example" : "https://store.vendor.example";

    /// <summary>English, Simplified Chinese, Traditional Chinese (Taiwan),
    /// or Japanese; unsupported app languages fall back to English pages.</summary>
    private static string WebLocale
    {
        get
        {
            // Uses the app language, like SiteRoot, so the two agree.
            var language = L10n.GetCurrentLanguage().Replace('_', '-').ToLowerInvariant();
            // zh-TW and zh-HK count as Traditional even without a script tag.
            var isTraditionalChinese = language.StartsWith("zh-hant")
                || language is "zh-tw" or "zh-hk";
            // Checked first because every Traditional tag also starts with "zh".
            if (isTraditionalChinese) return "zh-Hant";
            if (language.StartsWith("zh")) return "zh";
            if (language.StartsWith("ja")) return "ja";
            return "en";
        }
    }

    /// <summary>Capture site root: the China site when the current app
    /// language is Simplified Chinese, the global site otherwise.</summary>
    private static string SiteRoot
    {
        get
        {
            // This property and WebLocale follow the app language from L10n; the others use the UI
            // culture.
            var language = L10n.GetCurrentLanguage().Replace('_', '-').ToLowerInvariant();
            // Plain "zh" or "zh-sg" are not matched, so they use the global site.
            return language.StartsWith("zh-hans") || language == "zh-cn"
                ? "https://capture.vendor-cn.example"
                : "https://capture.vendor.example";
        }
    }

    private static bool IsSimplifiedChinese
    {
        get
        {
            var language = CultureInfo.CurrentUICulture.Name.Replace('_', '-').ToLowerInvariant();
            return language.StartsWith("zh-hans") || language == "zh-cn";
        }
    }
}

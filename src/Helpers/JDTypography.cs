using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
namespace SelvoNor.Helpers;

/// <summary>TextBlock and cached Style accessors over the shared resource
/// keys, for sites where a markup style cannot bind.</summary>
public static class JDTypography
{
    public const string MicroStyle = "JDMicroTextStyle";
    public const string CaptionStyle = "JDCaptionTextStyle";
    public const string CaptionStrongStyle = "JDCaptionStrongTextStyle";
    public const string Secondary = "JDCaptionSecondaryTextStyle";
    public const string Tertiary = "JDCaptionTertiaryTextStyle";
    public const string BodyStyle = "JDBodyTextStyle";
    public const string BodyStrongStyle = "JDBodyStrongTextStyle";
    public const string TitleStyle = "JDTitleTextStyle";
    public const string LargeStyle = "JDLargeTextStyle";
    public const string DisplayStyle = "JDDisplayTextStyle";

    /// <summary>
    /// Each read looks the resource up again; the number is the fallback when the key is missing or
    /// not a double.
    /// </summary>
    public static double Micro => Size("JDWinFontMicro", 10);
    public static double Caption => Size("JDWinFontCap", 12);
    public static double Body => Size("JDWinFontBody", 14);
    public static double Title => Size("JDWinFontTitle", 16);
    public static double Large => Size("JDWinFontLg", 20);
    public static double Display => Size("JDWinFontXl", 28);

    /// <summary>Token style lookup for sites where the binding is not
    /// reachable from markup.</summary>
    public static Style Style(string key)
    {
        // Lookup failures, including no running Application, are swallowed so callers just get
        // null.
        try
        {
            object v;
            // A key that exists but holds something other than a Style also yields null.
            if ((Application.Current?.Resources.TryGetValue(key, out v) ?? false) && v is Style s)
            {
                return s;
            }
        }
        catch
        {
        }
        return null;
    }

    /// <summary>Applies the shared text style with the given key, if found.</summary>
    public static TextBlock Apply(this TextBlock text, string styleKey)
    {
        // A missing key leaves the TextBlock's current style unchanged instead of clearing it.
        var style = Style(styleKey);
        if (style != null)
        {
            text.Style = style;
        }
        return text;
    }

    /// <summary>Lifts multi-line prose onto a full line box so descenders,
    /// diacritics, and CJK ascenders stop clipping between stacked rows.
    /// Walks the tree rather than patching each paragraph by hand, and
    /// resets Consolas runs to the default font family.</summary>
    public static void RelaxParagraphs(DependencyObject root)
    {
        if (root == null)
        {
            return;
        }
        if (root is TextBlock tb)
        {
            // Only wrapping text without an explicit line height is changed; a LineHeight already
            // set is left as is.
            if (tb.TextWrapping != TextWrapping.NoWrap && tb.LineHeight <= 0)
            {
                // 1.45 times the font size, rounded; e.g. 14 gives 20.3, rounded to 20.
                tb.LineHeight = System.Math.Round(tb.FontSize * 1.45);
                // BlockLineHeight makes every line use exactly LineHeight, so tall glyphs do not
                // change row spacing.
                tb.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            }
            if (tb.FontFamily?.Source?.Contains("Consolas", System.StringComparison.OrdinalIgnoreCase) == true)
            {
                // Clearing restores the inherited or styled font rather than naming a replacement
                // family.
                tb.ClearValue(TextBlock.FontFamilyProperty);
            }
            // A TextBlock has no children to walk, so recursion ends here.
            return;
        }
        if (root is Panel p)
        {
            foreach (var child in p.Children)
            {
                RelaxParagraphs(child);
            }
            return;
        }
        if (root is Border b)
        {
            RelaxParagraphs(b.Child);
            return;
        }
        if (root is ScrollViewer sv)
        {
            RelaxParagraphs(sv.Content as DependencyObject);
            return;
        }
        // Checked before ContentControl because Expander is one; the general arm would skip the
        // header.
        if (root is Expander ex)
        {
            RelaxParagraphs(ex.Header as DependencyObject);
            RelaxParagraphs(ex.Content as DependencyObject);
            return;
        }
        // ScrollViewer is matched earlier for the same reason.
        if (root is ContentControl cc)
        {
            RelaxParagraphs(cc.Content as DependencyObject);
            return;
        }
        // Reached only when no earlier arm matched; other element types are not descended into.
        if (root is UserControl uc)
        {
            RelaxParagraphs(uc.Content);
        }
    }

    private static double Size(string key, double fallback)
    {
        try
        {
            if ((Application.Current?.Resources.TryGetValue(key, out var v) ?? false) && v is double d)
            {
                return d;
            }
        }
        catch
        {
        }
        return fallback;
    }
}

using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Helpers;

/// <summary>
/// Icon factory for elements built in code: Segoe Fluent Icons glyphs, and the media icons of
/// FluentMediaIcon as vector shapes on a 20x20 grid. The shapes are plain stand-ins drawn for this
/// build, not the product's artwork.
/// </summary>
public static class Icons
{
    private static FontFamily? _iconFontFamily;

    /// <summary>The system icon font.</summary>
    public static FontFamily IconFontFamily => _iconFontFamily ??= new FontFamily("Segoe Fluent Icons");

    /// <summary>A glyph of the icon font at the given size.</summary>
    public static FontIcon CreateSegoe(string glyph, double size)
        => new() { Glyph = glyph, FontFamily = IconFontFamily, FontSize = size };

    /// <summary>A media icon at the given size.</summary>
    public static PathIcon CreateFluent(FluentMediaIcon icon, double size)
        => new() { Data = GetFluentGeometry(icon), Width = size, Height = size };

    /// <summary>
    /// A new geometry each call: one geometry object can back only one element.
    /// </summary>
    public static Geometry GetFluentGeometry(FluentMediaIcon icon)
        => (Geometry)XamlBindingHelper.ConvertValue(typeof(Geometry), PathData(icon));

    private static string PathData(FluentMediaIcon icon) => icon switch
    {
        FluentMediaIcon.StretchToCanvas => "M1,3 H19 V17 H1 Z M3,5 V15 H17 V5 Z M5,7 H15 V13 H5 Z",
        FluentMediaIcon.FitCanvas => "M1,3 H19 V17 H1 Z M3,5 V15 H17 V5 Z M7,8 H13 V12 H7 Z",
        FluentMediaIcon.FlipHorizontal => "M9,3 V17 H2 Z M11,3 L18,17 H11 Z",
        FluentMediaIcon.FlipVertical => "M3,9 H17 L17,2 Z M3,11 H17 L17,18 Z",
        FluentMediaIcon.RotateClockwise => "M10,3 A7,7 0 1 1 3,10 H5 A5,5 0 1 0 10,5 V8 L14,4 L10,0 Z",
        FluentMediaIcon.Crop => "M5,1 H7 V13 H19 V15 H5 Z M1,5 H15 V17 H13 V7 H1 Z",
        FluentMediaIcon.PictureAdjustments => "M2,5 H18 V6 H2 Z M2,10 H18 V11 H2 Z M2,15 H18 V16 H2 Z M5,3.5 H7 V7.5 H5 Z M12,8.5 H14 V12.5 H12 Z M8,13.5 H10 V17.5 H8 Z",
        FluentMediaIcon.PictureLook => "M10,2 A8,8 0 1 1 9.99,2 Z M10,5 A5,5 0 1 0 10.01,5 Z",
        FluentMediaIcon.Beauty => "M10,1 L12,8 L19,10 L12,12 L10,19 L8,12 L1,10 L8,8 Z",
        _ => "M2,4 H18 V16 H2 Z M4,6 V14 H16 V6 Z",
    };
}

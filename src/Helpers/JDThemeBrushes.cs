/*
 * Supplies shared, app-wide SolidColorBrush instances with light and dark palettes. Brushes built
 * through New are registered in Themed, and ApplyTheme recolors those same instances in place, so
 * anything already holding a brush picks up the new theme without being re-bound. Accent and
 * OnAccent are recolored separately. Record, RecordActive and the OnVideo set keep fixed colors.
 * Fg and Bg map a Tone to a foreground brush or a subtle background brush.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
namespace SelvoNor.Helpers;
public static class JDThemeBrushes
{
    /// <summary>
    /// Static initializers run in textual order, so this list and _dark must stay above the
    /// properties that call New; otherwise New would add to a null list.
    /// </summary>
    private static readonly List<(SolidColorBrush Brush, uint Light, uint Dark)> Themed = new();
    private static bool _dark = true;

    private static SolidColorBrush New(uint light, uint dark)
    {
        // The starting color follows _dark, which begins true, so every themed brush starts dark
        // until ApplyTheme(false) runs.
        var b = new SolidColorBrush(Rgb(_dark ? dark : light));
        // Registering the brush is what lets ApplyTheme recolor it later; a brush built with plain
        // new is never recolored.
        Themed.Add((b, light, dark));
        return b;
    }

    public static SolidColorBrush TextPrimary { get; } = New(0x1A1C1E, 0xF2F4F7);
    public static SolidColorBrush TextSecondary { get; } = New(0x52565A, 0xC4C7CC);
    public static SolidColorBrush Neutral { get; } = New(0x6B7075, 0x9AA1AD);
    public static SolidColorBrush Success { get; } = New(0x157A3D, 0x69D69A);
    public static SolidColorBrush Warning { get; } = New(0x9A4A00, 0xFFBE73);
    public static SolidColorBrush Danger { get; } = New(0xB42318, 0xFF8A80);
    public static SolidColorBrush Info { get; } = New(0x005FB8, 0x60CDFF);
    public static SolidColorBrush SuccessSubtle { get; } = New(0xE7F5EC, 0x20372B);
    public static SolidColorBrush WarningSubtle { get; } = New(0xFFF1DC, 0x3D2E1D);
    public static SolidColorBrush DangerSubtle { get; } = New(0xFFE9E7, 0x3D2424);
    public static SolidColorBrush InfoSubtle { get; } = New(0xE5F1FB, 0x1E2A36);
    public static SolidColorBrush AccentSubtle { get; } = New(0xFFEEE2, 0x3A2A20);
    public static SolidColorBrush SurfaceCard { get; } = New(0xFFFFFF, 0x202124);
    public static SolidColorBrush Divider { get; } = New(0xE3E5E8, 0x34373C);
    public static SolidColorBrush SurfaceSubtle { get; } = New(0xEDEFF1, 0x2B2D30);
    public static SolidColorBrush Stroke { get; } = New(0xDADDE1, 0x3A3D42);
    /// <summary>
    /// Not built through New, so ApplyTheme leaves this brush and RecordActive unchanged.
    /// </summary>
    public static SolidColorBrush Record { get; } = new(Color.FromArgb(0xFF, 0xFF, 0x3B, 0x30));
    public static SolidColorBrush RecordActive { get; } = new(Color.FromArgb(0xFF, 0xC8, 0x1E, 0x1E));

    public enum Tone { Success, Warning, Danger, Info, Neutral, Accent }

    /// <summary>
    /// Tone.Neutral and any undefined value fall to TextSecondary, not the Neutral brush.
    /// </summary>
    public static SolidColorBrush Fg(Tone tone) => tone switch
    {
        Tone.Success => Success, Tone.Warning => Warning,
        Tone.Danger => Danger, Tone.Info => Info, Tone.Accent => Accent, _ => TextSecondary
    };

    /// <summary>
    /// Tone.Neutral falls to Divider.
    /// </summary>
    public static SolidColorBrush Bg(Tone tone) => tone switch
    {
        Tone.Success => SuccessSubtle, Tone.Warning => WarningSubtle,
        Tone.Danger => DangerSubtle, Tone.Info => InfoSubtle, Tone.Accent => AccentSubtle, _ => Divider
    };

    public static SolidColorBrush Accent { get; } = new(StudioAppearance.AccentColor(true));
    public static SolidColorBrush OnAccent { get; } = new(Color.FromArgb(0xFF, 0x00, 0x00, 0x00));

    /// <summary>Recolors every themed brush in place for the given theme.</summary>
    public static void ApplyTheme(bool dark)
    {
        // Stored so brushes created by New after this call start in the same theme.
        _dark = dark;
        foreach (var (b, l, d) in Themed) b.Color = Rgb(dark ? d : l);
        Accent.Color = StudioAppearance.AccentColor(dark);
        // Black text on the dark-theme accent, white on the light-theme accent.
        OnAccent.Color = dark ? Color.FromArgb(0xFF, 0, 0, 0) : Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);
    }

    /// <summary>
    /// Alpha is always opaque, and each byte cast keeps the low eight bits of the shift, for
    /// example 0x157A3D gives R 0x15, G 0x7A, B 0x3D.
    /// </summary>
    private static Color Rgb(uint rgb) => Color.FromArgb(0xFF, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);

    /// <summary>Always dark over live video, in every theme.</summary>
    public static class OnVideo
    {
        /// <summary>
        /// Returns the same instance as the outer Record, so both names share one color.
        /// </summary>
        public static SolidColorBrush Record => JDThemeBrushes.Record;
        public static SolidColorBrush TextPrimary { get; } = new(Color.FromArgb(0xEB, 0xFF, 0xFF, 0xFF));
        public static SolidColorBrush TextSecondary { get; } = new(Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF));
        /// <summary>
        /// Fixed to the dark-palette warning value and never registered, so it stays the same in
        /// light theme.
        /// </summary>
        public static SolidColorBrush Warning { get; } = new(JDThemeBrushes.Rgb(0xFFBE73));
        public static SolidColorBrush Brand { get; } = new(Color.FromArgb(0xFF, 0xFF, 0x6B, 0x00));
        public static SolidColorBrush Highlight { get; } = new(Color.FromArgb(0xFF, 0xFF, 0xCC, 0x00));
        public static SolidColorBrush Replay { get; } = new(Color.FromArgb(0xFF, 0x00, 0xBC, 0xD4));
        public static SolidColorBrush RecordSubtle { get; } = new(Color.FromArgb(0x2E, 0xFF, 0x3B, 0x30));
        public static SolidColorBrush WarningSubtle { get; } = new(Color.FromArgb(0x2E, 0xFF, 0xBE, 0x73));
        public static SolidColorBrush HighlightSubtle { get; } = new(Color.FromArgb(0x2E, 0xFF, 0xCC, 0x00));
        public static SolidColorBrush ReplaySubtle { get; } = new(Color.FromArgb(0x2E, 0x00, 0xBC, 0xD4));
        public static SolidColorBrush CellIdle { get; } = new(Color.FromArgb(0x19, 0xFF, 0xFF, 0xFF));
        public static SolidColorBrush BrandSubtle { get; } = new(Color.FromArgb(0x2E, 0xFF, 0x6B, 0x00));
        public static SolidColorBrush Transparent { get; } = new(Color.FromArgb(0x00, 0x00, 0x00, 0x00));
    }
}

/*
 * Stores the user's accent colour and surface skin as indices in AppSettings and maps an
 * out-of-range stored value to 0. Select and Reset raise Changed. Apply reads the element's theme
 * and the stored indices. It recolours the app's accent and on-accent brush resources on the root,
 * then gives the toolbar and sidebar a skin surface. In high contrast mode it instead removes
 * those overrides and uses the platform layer brush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI;
using Windows.UI.ViewManagement;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SelvoNor.Helpers;

internal static class StudioAppearance
{
    internal const string AccentKey = "studio.appearance.accent.v1";
    internal const string SkinKey = "studio.appearance.skin.v1";
    /// <summary>
    /// An index into AccentNames also picks the entry at that index in DarkColors and LightColors,
    /// so the three arrays must stay the same length.
    /// </summary>
    internal static readonly string[] AccentNames = ["orange", "blue", "purple", "green", "pink", "teal"];
    internal static readonly string[] SkinNames = ["classic", "leather", "frosted"];
    internal static event Action? Changed;

    internal static int Accent => Valid(AppSettings.Instance.Get(AccentKey, 0), AccentNames.Length);
    internal static int Skin => Valid(AppSettings.Instance.Get(SkinKey, 0), SkinNames.Length);
    /// <summary>
    /// Example: a stored accent of 9 or -1 reads as 0, orange.
    /// </summary>
    private static int Valid(int value, int count) => value < 0 || value >= count ? 0 : value;

    internal static void Select(string key, int value)
    {
        // Unknown keys are ignored without raising Changed. An out-of-range value is stored as 0,
        // so Select(SkinKey, 5) persists classic.
        if (key != AccentKey && key != SkinKey) return;
        AppSettings.Instance.Set(key, Valid(value, key == AccentKey ? AccentNames.Length : SkinNames.Length));
        Changed?.Invoke();
    }

    internal static void Reset()
    {
        // 恢复默认要清掉已持久化的选择
        AppSettings.Instance.Remove(AccentKey);
        AppSettings.Instance.Remove(SkinKey);
        Changed?.Invoke();
    }

    /// <summary>
    /// Each entry is a 0xRRGGBB value that Rgb splits into bytes with full alpha.
    /// </summary>
    private static readonly uint[] DarkColors = [0xFF922E, 0x70B7FF, 0xC4A0FF, 0x63D68A, 0xFF8BB8, 0x51CFD1];
    private static readonly uint[] LightColors = [0x8F3700, 0x004F91, 0x603594, 0x0D602E, 0x90204B, 0x005B60];

    internal static Color AccentColor(bool dark) => Rgb((dark ? DarkColors : LightColors)[Accent]);
    /// <summary>
    /// The byte casts keep only the low 8 bits after each shift, so higher bits are dropped.
    /// </summary>
    private static Color Rgb(uint rgb) => Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);

    // WinUI binds second-level buttons, toolbar chips and cards to the platform accent brushes.
    // Replacing those app-scope brushes keeps every level in the same colour family without changing any layout.
    private static readonly string[] AccentResourceKeys =
    [
        "AccentFillColorDefaultBrush", "AccentFillColorSecondaryBrush", "AccentFillColorTertiaryBrush",
        "AccentTextFillColorPrimaryBrush", "AccentTextFillColorSecondaryBrush",
        "AccentButtonBackground", "AccentButtonBackgroundPointerOver", "AccentButtonBackgroundPressed",
        "ToggleButtonBackgroundChecked", "ToggleButtonBackgroundCheckedPointerOver", "ToggleButtonBackgroundCheckedPressed",
        "ToggleSwitchFillOn", "ToggleSwitchFillOnPointerOver", "ToggleSwitchFillOnPressed",
        "ToggleSwitchStrokeOn", "ToggleSwitchStrokeOnPointerOver", "ToggleSwitchStrokeOnPressed",
        "SliderThumbBackground", "SliderThumbBackgroundPointerOver", "SliderThumbBackgroundPressed",
        "SliderTrackValueFill", "SliderTrackValueFillPointerOver", "SliderTrackValueFillPressed",
        "RadioButtonOuterEllipseCheckedStroke", "RadioButtonOuterEllipseCheckedStrokePointerOver", "RadioButtonOuterEllipseCheckedStrokePressed",
        "RadioButtonOuterEllipseCheckedFill", "RadioButtonOuterEllipseCheckedFillPointerOver", "RadioButtonOuterEllipseCheckedFillPressed"];

    private static readonly string[] OnAccentResourceKeys =
    [
        "AccentButtonForeground", "AccentButtonForegroundPointerOver", "AccentButtonForegroundPressed",
        "ToggleButtonForegroundChecked", "ToggleButtonForegroundCheckedPointerOver", "ToggleButtonForegroundCheckedPressed",
        "ToggleSwitchKnobFillOn", "ToggleSwitchKnobFillOnPointerOver", "ToggleSwitchKnobFillOnPressed",
        "RadioButtonCheckGlyphFill", "RadioButtonCheckGlyphFillPointerOver", "RadioButtonCheckGlyphFillPressed"];

    internal static void Apply(FrameworkElement root, Border toolbar, Grid sidebar)
    {
        var dark = root.ActualTheme == ElementTheme.Dark;

        // A new brush is built on each call, so the toolbar and sidebar never share one instance.
        // Skin 2 gives a translucent acrylic tint, skin 1 the leather SVG for the current theme,
        // and anything else a solid tint.
        Brush Surface()
        {
            var tint = Rgb((uint)(dark ? 0x171717 : 0xF5F5F5));
            if (Skin == 2) return new AcrylicBrush { TintColor = tint, TintOpacity = 0.72, FallbackColor = tint };
            if (Skin == 1) return new ImageBrush { ImageSource = new SvgImageSource(new Uri("ms-appx:///Assets/Skins/leather-" + (dark ? "dark" : "light") + ".svg")), Stretch = Stretch.UniformToFill };
            return new SolidColorBrush(tint);
        }

        // In high contrast the accent overrides are removed from root.Resources, so the platform's
        // high-contrast resources apply again.
        if (new AccessibilitySettings().HighContrast)
        {
            foreach (var key in AccentResourceKeys.Concat(OnAccentResourceKeys)) root.Resources.Remove(key);
            toolbar.ClearValue(Border.BackgroundProperty);
            sidebar.ClearValue(Panel.BackgroundProperty);
            toolbar.Background = (Brush)Application.Current.Resources["LayerFillColorDefaultBrush"];
            sidebar.Background = (Brush)Application.Current.Resources["LayerFillColorDefaultBrush"];
            return;
        }

        var accent = AccentColor(dark);
        foreach (var key in AccentResourceKeys)
        {
            // A SolidColorBrush already in the dictionary is recoloured in place, so elements
            // holding that instance update; otherwise a new brush is stored under the key.
            if (root.Resources.TryGetValue(key, out var old) && old is SolidColorBrush brush) brush.Color = accent;
            else root.Resources[key] = new SolidColorBrush(accent);
        }

        // Text and glyphs drawn on the accent are black in the dark theme and white in the light
        // theme.
        var on = dark ? Rgb(0x000000) : Rgb(0xFFFFFF);
        for (var i = 0; i < OnAccentResourceKeys.Length; i++)
        {
            var key = OnAccentResourceKeys[i];
            // The keys come in rest, PointerOver, Pressed triples, so i % 3 gives 1.0, 0.9 and
            // 0.8; for example, index 4 (ToggleButtonForegroundCheckedPointerOver) gets 0.9.
            var opacity = i % 3 == 0 ? 1.0 : i % 3 == 1 ? 0.9 : 0.8;
            if (root.Resources.TryGetValue(key, out var old) && old is SolidColorBrush brush)
            {
                brush.Color = on; brush.Opacity = opacity;
            }
            else root.Resources[key] = new SolidColorBrush(on) { Opacity = opacity };
        }
        toolbar.Background = Surface();
        sidebar.Background = Surface();
    }
}

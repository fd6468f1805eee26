/*
 * Defines colour adjustment presets as brightness, contrast and saturation values; DisplayName
 * maps known names to L10n strings and returns any other name unchanged.
 */
using SelvoNor.Helpers;

namespace SelvoNor.Models;

/// <summary>Color/adjustment filter presets.</summary>
public sealed class FilterPreset
{
    public required string Name { get; init; }
    /// <summary>Display name pulled from L10n.</summary>
    public string DisplayName => Name switch
    {
        "standard" => L10n.L("filter/standard"),
        "vivid" => L10n.L("filter/vivid"),
        "sharp" => L10n.L("filter/sharp"),
        "eye_care" => L10n.L("filter/eye_care"),
        "high_contrast" => L10n.L("filter/high_contrast"),
        "color_blind_assist" => L10n.L("filter/color_blind_assist"),
        "custom" => L10n.L("filter/custom"),
        _ => Name,
    };
    public double Brightness { get; init; }
    public double Contrast { get; init; }
    public double Saturation { get; init; }

    /// <summary>
    /// standard holds brightness 0 and contrast and saturation 1.0, and the other entries vary from
    /// it; vivid, for example, sets saturation to 1.3, 30% above standard.
    /// </summary>
    public static readonly FilterPreset[] Presets =
    [
        new() { Name = "standard", Brightness = 0.0, Contrast = 1.0, Saturation = 1.0 },
        new() { Name = "vivid", Brightness = 0.02, Contrast = 1.1, Saturation = 1.3 },
        new() { Name = "sharp", Brightness = 0.01, Contrast = 1.15, Saturation = 1.05 },
        new() { Name = "eye_care", Brightness = -0.05, Contrast = 0.95, Saturation = 0.85 },
        new() { Name = "high_contrast", Brightness = 0.03, Contrast = 1.3, Saturation = 1.1 },
        new() { Name = "color_blind_assist", Brightness = 0.01, Contrast = 1.2, Saturation = 1.4 },
    ];
}

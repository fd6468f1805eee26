/*
 * Holds a fixed table of capture presets, each with a name, an icon glyph and a preferred
 * resolution and frame rate; DisplayName localizes only the two names that are L10n keys.
 */
using SelvoNor.Helpers;

namespace SelvoNor.Models;

/// <summary>Pre-configured capture settings for popular video devices.</summary>
public sealed class ConsolePreset
{
    public required string Name { get; init; }
    public required string Icon { get; init; }
    public int PreferredWidth { get; init; }
    public int PreferredHeight { get; init; }
    public double PreferredFps { get; init; }
    /// <summary>Display name pulled from L10n.</summary>
    public string DisplayName => Name switch
    {
        "retro_handheld" => L10n.L("console_preset/retro_handheld"),
        "pc_capture" => L10n.L("console_preset/pc_capture"),
        _ => Name,
    };

    /// <summary>
    /// Static readonly fixes the array reference, but its elements can still be replaced by index.
    /// </summary>
    public static readonly ConsolePreset[] Presets =
    [
        new() { Name = "Nintendo Switch", Icon = "\uE7FC", PreferredWidth = 1920, PreferredHeight = 1080, PreferredFps = 60 },
        new() { Name = "PlayStation", Icon = "\uE7FC", PreferredWidth = 1920, PreferredHeight = 1080, PreferredFps = 60 },
        new() { Name = "Xbox", Icon = "\uE7FC", PreferredWidth = 1920, PreferredHeight = 1080, PreferredFps = 60 },
        new() { Name = "retro_handheld", Icon = "\uE8B0", PreferredWidth = 1280, PreferredHeight = 720, PreferredFps = 60 },
        new() { Name = "pc_capture", Icon = "\uE950", PreferredWidth = 1920, PreferredHeight = 1080, PreferredFps = 60 }
    ];
}

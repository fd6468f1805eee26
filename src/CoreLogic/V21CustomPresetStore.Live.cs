using SelvoNor.Helpers;

namespace SelvoNor.CoreLogic;

/// <summary>
/// The preset menu's actions on the live enhancement state: save it under a new name, save it
/// over the active preset, or put the active preset's saved settings back.
/// </summary>
public static partial class V21CustomPresetStore
{
    /// <summary>Saves the current settings as a preset named <paramref name="name"/>.</summary>
    public static bool Add(string name, string? path = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }
        return SaveOrUpdate(PreviewVideoEnhancement.ExportCustomPreset(name), path);
    }

    /// <summary>
    /// Saves the current settings over the existing preset <paramref name="name"/>, keeping its
    /// place in the list. False when no such preset is stored or the write fails.
    /// </summary>
    public static bool Overwrite(string name, string? path = null)
    {
        if (Find(name, path) is null)
        {
            return false;
        }
        return SaveOrUpdate(PreviewVideoEnhancement.ExportCustomPreset(name), path);
    }

    /// <summary>
    /// Applies the stored settings of <paramref name="name"/> again. False when no such preset is
    /// stored or the enhancement refuses it.
    /// </summary>
    public static bool Revert(string name, string? path = null) =>
        PreviewVideoEnhancement.ApplyCustomPreset(Find(name, path));
}

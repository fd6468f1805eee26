/*
 * Uses a stored recipe when it is valid, otherwise turns a 0-100 legacy strength into smoothing,
 * and matches a recipe to a preset by id and equal values.
 */
namespace SelvoNor.CoreLogic;

public static class PortraitBeautySettingsMigration
{
    public const double DefaultLegacyStrength = 35;
    public static PortraitBeautyRecipeV2 LoadRecipe(bool hasV2Recipe, PortraitBeautyRecipeV2? storedV2Recipe, double legacyStrength)
    {
        if (hasV2Recipe && storedV2Recipe?.IsValid == true) return storedV2Recipe;
        double safe = double.IsFinite(legacyStrength) ? Math.Clamp(legacyStrength, 0, 100) : DefaultLegacyStrength;
        // Example: 35 gives .21 and 100 gives .6, the smoothing limit.
        return new PortraitBeautyRecipeV2 { Smoothing = (float)(safe * .006) };
    }
    public static string? ResolvePresetId(PortraitBeautyRecipeV2 recipe, string? storedPresetId)
    {
        var selected = PortraitBeautyPresetsV2.Find(storedPresetId);
        // Record equality compares every value, so an edited recipe loses its preset id.
        return selected?.Recipe == recipe ? selected.Id : null;
    }
    public static bool IsPresetSelectionCurrent(PortraitBeautyRecipeV2 recipe, string? selectedPresetId, PortraitBeautyPresetV2 preset) =>
        string.Equals(selectedPresetId, preset.Id, StringComparison.Ordinal) && recipe == preset.Recipe;
}

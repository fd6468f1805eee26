/*
 * Range-checked records hold a primary grade (brightness, contrast, saturation), a look reference
 * and a single-view appearance bundle. StudioPictureColorPolicy tests every layer of a scene
 * against which grading, looks and beauty are permitted. ApplyTo checks the bundle and copies it
 * onto the primary camera layer, returning a new layer.
 */
using System;
using System.Linq;
using SelvoNor.CoreLogic;

namespace SelvoNor.Studio;

/// <summary>Immutable rendered-picture grading parameters.</summary>
internal sealed record StudioPrimaryAdjustments(float Brightness = 0, float Contrast = 1, float Saturation = 1)
{
    /// <summary>
    /// Accepted ranges are brightness -0.5 to 0.5, contrast 0.5 to 2 and saturation 0 to 2, and NaN
    /// or infinity fails. The defaults (0, 1, 1) pass.
    /// </summary>
    public bool IsValid => float.IsFinite(Brightness) && Brightness is >= -0.5f and <= 0.5f &&
        float.IsFinite(Contrast) && Contrast is >= 0.5f and <= 2 && float.IsFinite(Saturation) && Saturation is >= 0 and <= 2;
}

/// <summary>Validated look reference, with zero strength meaning no look.</summary>
internal sealed record StudioPictureLook(string Id, float Strength = 1)
{
    public string? DisplayName { get; init; }

    /// <summary>
    /// Id must be non-blank, at most 128 characters, and use only ASCII letters, digits, '-', '.'
    /// and '_'. A display name is optional, but if present it is limited to 128 characters with no
    /// control characters.
    /// </summary>
    public bool IsValid => !string.IsNullOrWhiteSpace(Id) && Id.Length <= 128 &&
        Id.All(static character => char.IsAsciiLetterOrDigit(character) || character is '-' or '.' or '_') &&
        float.IsFinite(Strength) && Strength is >= 0 and <= 1 &&
        (DisplayName is null || (DisplayName.Length <= 128 && !DisplayName.Any(char.IsControl)));
}

/// <summary>Color-pipeline policy: grading, looks and beauty only where allowed.</summary>
internal static class StudioPictureColorPolicy
{
    /// <summary>
    /// An invalid scene fails outright, and an empty layer list passes. A grade equal to the
    /// defaults passes without permission because records compare by value. A look with strength 0
    /// is passed without calling lookAllowed.
    /// </summary>
    internal static bool Allows(StudioScene scene, bool adjustmentAllowed, Func<string, bool> lookAllowed,
        bool beautyAllowed = false) => scene.IsValid && scene.Layers.All(layer =>
            (adjustmentAllowed || layer.PrimaryAdjustments is null || layer.PrimaryAdjustments == new StudioPrimaryAdjustments()) &&
            (layer.Look is null || layer.Look.Strength == 0 || lookAllowed(layer.Look.Id)) &&
            (!layer.EffectiveBeautyRecipe.Enabled || beautyAllowed));
}

/// <summary>Complete grade/look/softness bundle stored with the single-view primary picture.</summary>
internal sealed record StudioSingleViewAppearance(StudioPrimaryAdjustments Adjustments, StudioPictureLook? Look,
    float BeautyAmount, bool Mirrored, byte[]? StoredLookBytes = null, bool LookPermissionMissing = false,
    PortraitBeautyRecipeV2? BeautyRecipe = null)
{
    internal StudioSceneLayer ApplyTo(StudioSceneLayer primary)
    {
        if (primary.Source != StudioSceneSource.Camera || primary.Kind != StudioSourceKind.Primary)
            throw new ArgumentException("Single-view appearance belongs to the primary picture.");
        PortraitBeautyRecipeV2? beauty = BeautyRecipe;
        // A supplied recipe must itself be valid, and BeautyAmount is then ignored. Without a
        // recipe, BeautyAmount must be finite and within 0 to 0.6.
        if (beauty is { IsValid: false } || (BeautyRecipe is null && (!float.IsFinite(BeautyAmount) || BeautyAmount is < 0 or > 0.6f)))
            throw new ArgumentException("Invalid single-view beauty recipe.");
        // Without a recipe, one is built from the amount, so an amount of 0.3 becomes Smoothing
        // 0.3.
        PortraitBeautyRecipeV2 normalizedBeauty = beauty ?? new() { Smoothing = BeautyAmount };
        // BeautyAmount is set from the recipe's smoothing, and the recipe is kept only when
        // enabled. MirrorOverrideSet is reset.
        StudioSceneLayer updated = primary with
        {
            PrimaryAdjustments = Adjustments,
            Look = Look,
            BeautyAmount = normalizedBeauty.Smoothing,
            BeautyRecipe = normalizedBeauty.Enabled ? normalizedBeauty : null,
            Mirrored = Mirrored,
            MirrorOverrideSet = false
        };
        // The whole result is validated, and the input layer is untouched because with makes a
        // copy.
        return updated.IsValid ? updated : throw new ArgumentException("Invalid single-view appearance.");
    }
}

using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// The card set's toggles <b>are</b> the switches. This adapter implements that two-way
/// bridge against the shipped v2.0 values:
/// <list type="bullet">
///   <item><c>InferSwitches</c>: a loaded recipe's switches are read from what its values
///   genuinely request;</item>
///   <item><c>ApplySwitches</c>: an off switch <b>neutralises</b> its module(s) at the
///   consumer above the engine seam — the consumer's values for that module are NOT
///   changed — so cards can never disagree with the engine.</item>
/// </list>
/// </summary>
/// <param name="ResolutionMode">Super Resolution input size. <b>Shipped v2.0 scale</b> (0
/// same/native, 1 75%/<c>_Quality</c>, 2 67%/<c>_Quality</c>, 3 50%/<c>_Balanced</c>, 4
/// Native clean pipeline).</param>
/// <param name="OutputResolutionOverride">Super Resolution output preset (0 auto viewport,
/// 1 720p, 2 1080p, 3 1440p, 4 2160p, 5 ultrawide 3440, 6 ultrawide 5120).</param>
/// <param name="DualPassMode">Two-Stage VSR (0 off, 1 DirectSR+VSR, 2 push,
/// 3 RTX SR+VSR, 4 DLSS SR full res+VSR).</param>
/// <param name="AaPlacement">0 post-upscale AA, 1 pre-upscale AA.</param>
/// <param name="HdrInputMode">0 SDR, 1 RTX APP code 1 SDR↔HDR, 2 RTX APP code 2 SDR↔SDR.</param>
/// <param name="RtxTrueHdrEnabled">RTX TrueHDR conversion when no HDR input mode.</param>
/// <param name="CleanDenoise">0–1 Clean → Denoise.</param>
/// <param name="CleanDeband">0–1 Clean → Deband.</param>
/// <param name="CleanFxaa">Clean → FXAA post-AA.</param>
/// <param name="CleanLayerCount">Persisted stack-layer-1 Clean level (0/1/2), see
/// <see cref="StudioCaptureSettings.CleanLayerCount"/>.</param>
/// <param name="HasActiveCleanLayer">Layer 1 is the live Clean level.</param>
/// <param name="DetailSharpness">0–1 Detail.</param>
/// <param name="SecondPassDetailEnabled">Detail's optional second sharpening pass.</param>
/// <param name="FrameGenMode">0 off, otherwise a frame generation mode.</param>
/// <param name="FrameGenMultiplier">Frame generation multiplier, see
/// <see cref="V21WindowsProPolicy.ResolveEffectiveFrameGenMultiplier"/>.</param>
/// <param name="FrameGenAlgorithm">0 auto, 1 frame duplicate, 2 Optical Flow, 3 RIFE,
/// 4 RIFE 10B.</param>
/// <param name="PictureEnabled">Live/Recording Effects master.</param>
/// <param name="PictureAutomatic">Picture uses the signal-analysis adaptive envelope.</param>
/// <param name="PictureAutoAmount">0–1 automatic amount.</param>
/// <param name="PictureStrengthMix">0–1 strength; &gt;1 = compositional emphasis (above the
/// engine seam).</param>
/// <param name="ExclusionZonePreset">Index into <see cref="OverlayExclusionMap.PresetPercents"/>,
/// 0 off.</param>
/// <param name="CustomExclusionW">0–1 custom zone width.</param>
/// <param name="CustomExclusionH">0–1 custom zone height.</param>
/// <param name="ShowExclusionOutline">On-screen dashed outline of the exclusion zone.</param>
/// <param name="DuplicateFrameRemoval">RTX Frame Gen duplicate/near-duplicate removal
/// checkbox (0 off, 1 on, legacy 2 treated as 1), mirrored to
/// <see cref="StudioCaptureSettings.FrameGenDuplicateRemovalMode"/>.</param>
/// <param name="ExtraExclusionCount">Number of <c>ExclusionZoneN</c> strings on the recipe.
/// The count alone switches Exclusion on.</param>
public readonly record struct WindowsEnhancementModuleValues(
    int ResolutionMode,
    int OutputResolutionOverride,
    int DualPassMode,
    int AaPlacement,
    int HdrInputMode,
    bool RtxTrueHdrEnabled,
    float CleanDenoise,
    float CleanDeband,
    bool CleanFxaa,
    int CleanLayerCount,
    bool HasActiveCleanLayer,
    float DetailSharpness,
    bool SecondPassDetailEnabled,
    int FrameGenMode,
    int FrameGenMultiplier,
    int FrameGenAlgorithm,
    bool PictureEnabled,
    bool PictureAutomatic,
    float PictureAutoAmount,
    float PictureStrengthMix,
    int ExclusionZonePreset,
    float CustomExclusionW,
    float CustomExclusionH,
    bool ShowExclusionOutline,
    // RTX Frame Gen duplicate/near-duplicate removal checkbox (0 off, 1 on, legacy 2
    // mirrors the shipped on meaning).
    int DuplicateFrameRemoval = 0,
    // Number of ExclusionZoneN strings on the recipe. InferSwitches counts them
    // (extra strings alone switch Exclusion on).
    int ExtraExclusionCount = 0);

public static class WindowsEnhancementModuleAdapter
{
    /// <summary>v2.0 <c>_Clean_Optimal</c> — the Clean card's "off" side (native capture).</summary>
    public const int ResolutionNativeClean = 4;

    /// <summary>v2.0 <c>_Refresh_Stabilize</c> Super Resolution viewport mode — the seeded
    /// "on" side from native/off.</summary>
    public const int ResolutionAutoViewport = 0;

    /// <summary>
    /// Infers the switches from loaded values (Clean's denoise/deband/layer gate,
    /// Detail's sharpness or second pass, frame-gen multiplier≥2 / mode≠off,
    /// any HDR state = HDR on, a zone preset, a >0.5% custom region or extra zones =
    /// Exclusion reach, Super Resolution off only when both halves say off).
    /// </summary>
    public static EnhancementModuleSwitches InferSwitches(in WindowsEnhancementModuleValues values)
    {
        // The multiplier is resolved against whether a mode is set, so a stored multiplier alone
        // is not trusted. Either a resolved multiplier of 2 or more or any non-zero mode switches
        // Frame Gen on.
        int effectiveMultiplier = V21WindowsProPolicy.ResolveEffectiveFrameGenMultiplier(
            values.FrameGenMultiplier,
            values.FrameGenMode != 0);
        bool frameGen = effectiveMultiplier >= 2 ||
                        values.FrameGenMode != 0;
        // Operator precedence makes this "not native OR (override is neither 0 nor 6)", so native
        // input with override 0 or 6 reads as off. PrepareModule treats override 6 as the off side
        // in the same way, so the two stay consistent.
        bool superResolution = values.ResolutionMode != ResolutionNativeClean ||
                               values.OutputResolutionOverride != 0 &&
                               values.OutputResolutionOverride != 6;
        // The 0.0001 threshold keeps float residue from switching Clean on. A layer count only
        // counts while layer 1 is the live level, so a persisted count with no active layer reads
        // as off.
        bool clean = values.CleanDenoise > 0.0001f ||
                     values.CleanDeband > 0.0001f ||
                     values.CleanLayerCount > 0 && values.HasActiveCleanLayer;
        bool detail = values.DetailSharpness > 0.0001f || values.SecondPassDetailEnabled;
        // Any HDR state engaged (RTX code OR RTX TrueHDR) reaches HDR.
        bool hdr = values.HdrInputMode != 0 ||
                   values.RtxTrueHdrEnabled;
        // Width and height must both exceed 0.005, so a zero-height strip such as 0.4×0 stays off.
        // Extra zone strings switch Exclusion on even when no preset or custom region is set.
        bool exclusion = values.ExclusionZonePreset != 0 ||
                         values.CustomExclusionW > 0.005f && values.CustomExclusionH > 0.005f ||
                         values.ExtraExclusionCount > 0;
        return new EnhancementModuleSwitches(frameGen, superResolution, clean, detail,
            hdr, values.PictureEnabled, exclusion);
    }

    /// <summary>
    /// Neutralises every module whose switch is off, at the consumer above the engine
    /// seam — the consumer's values for those modules are never changed, so flipping a
    /// switch back on restores the user's full configuration.
    /// </summary>
    public static WindowsEnhancementModuleValues ApplySwitches(
        in WindowsEnhancementModuleValues userValues,
        EnhancementModuleSwitches switches)
    {
        // This works on a copy, so the caller's values stay untouched and turning a switch back on
        // restores them.
        WindowsEnhancementModuleValues v = userValues;

        if (!switches.FrameGen)
        {
            // A multiplier of 1 with mode 0 resolves below 2, so InferSwitches reads this result
            // back as off.
            v = v with
            {
                FrameGenMode = 0,
                FrameGenMultiplier = 1,
                DuplicateFrameRemoval = 0
            };
        }

        if (!switches.SuperResolution)
        {
            // Native input with override 0 is exactly the pair InferSwitches reads as off.
            v = v with
            {
                ResolutionMode = ResolutionNativeClean,
                OutputResolutionOverride = 0
            };
        }

        if (!switches.Clean)
        {
            // CleanFxaa and AaPlacement are left as they are. Only the fields InferSwitches reads
            // for Clean are cleared.
            v = v with { CleanDenoise = 0f, CleanDeband = 0f, CleanLayerCount = 0, HasActiveCleanLayer = false };
        }

        if (!switches.Detail)
        {
            v = v with { DetailSharpness = 0f, SecondPassDetailEnabled = false };
        }

        if (!switches.Hdr)
        {
            v = v with
            {
                HdrInputMode = 0,
                RtxTrueHdrEnabled = false
            };
        }

        if (!switches.Picture)
        {
            v = v with { PictureEnabled = false };
        }

        if (!switches.Exclusion)
        {
            // ExtraExclusionCount must be zeroed as well. Otherwise InferSwitches would still
            // report Exclusion on from the count alone.
            v = v with
            {
                ExclusionZonePreset = 0,
                CustomExclusionW = 0f,
                CustomExclusionH = 0f,
                ShowExclusionOutline = false,
                ExtraExclusionCount = 0
            };
        }

        // With every image module off, the strength mix falls back to neutral.
        if (!(switches.SuperResolution || switches.Clean || switches.Detail ||
              switches.Hdr || switches.Picture))
        {
            // Frame Gen and Exclusion do not count here. Only the five image modules decide
            // whether the strength mix falls back to neutral.
            v = v with { PictureStrengthMix = 1f };
        }

        return v;
    }

    /// <summary>
    /// Read-only normalise of a single turned-<b>on</b> module at the card: seeds
    /// starting values when the module's values do not request it yet.
    /// </summary>
    public static WindowsEnhancementModuleValues PrepareModule(
        in WindowsEnhancementModuleValues values,
        string module)
    {
        switch (module)
        {
            case "frameGen":
                // This seeds only when the resolved multiplier is below 2, so an existing 3× setup
                // survives switching the card on again. The mode is derived from the seeded
                // multiplier and the user's algorithm, so the chosen algorithm is kept.
                if (V21WindowsProPolicy.ResolveEffectiveFrameGenMultiplier(
                        values.FrameGenMultiplier,
                        values.FrameGenMode != 0) <
                    2)
                {
                    int multiplier = 2;
                    return values with
                    {
                        FrameGenMultiplier = multiplier,
                        FrameGenMode = V21WindowsProPolicy.ResolveBaseFrameGenMode(
                            multiplier,
                            values.FrameGenAlgorithm)
                    };
                }

                return values;
            case "superResolution":
                // This moves native values with override 0 or 6 to the viewport pair, which
                // InferSwitches reads as on because the mode is no longer native.
                if (values.ResolutionMode == ResolutionNativeClean &&
                    (values.OutputResolutionOverride == 0 ||
                     values.OutputResolutionOverride == 6))
                {
                    return values with
                    {
                        ResolutionMode = ResolutionAutoViewport,
                        OutputResolutionOverride = 0
                    };
                }

                return values;
            case "clean":
                // Defaults are seeded only when nothing Clean-related is set. An active layer,
                // FXAA or a non-default AA placement counts as the user's own choice and is left
                // alone, even though AA does not make InferSwitches report Clean on.
                if (values.CleanDenoise <= 0.0001f && values.CleanDeband <= 0.0001f)
                {
                    bool cleanLayer = values.CleanLayerCount > 0 && values.HasActiveCleanLayer;
                    bool aaSet = values.CleanFxaa ||
                                 values.AaPlacement != 0;
                    if (!cleanLayer && !aaSet)
                    {
                        // For example, 0.15 denoise and 0.25 deband both exceed 0.0001, so the
                        // module reads back as on.
                        return values with
                        {
                            CleanDenoise = 0.15f,
                            CleanDeband = 0.25f,
                            CleanLayerCount = 0
                        };
                    }
                }

                return values;
            case "detail":
                // Either the second pass alone or a sharpness above threshold already counts as
                // on, so 0.35 is only seeded when neither is present.
                if (values.DetailSharpness <= 0.0001f && !values.SecondPassDetailEnabled)
                {
                    return values with
                    {
                        DetailSharpness = 0.35f
                    };
                }

                return values;
            case "hdr":
                if (values.HdrInputMode == 0 &&
                    !values.RtxTrueHdrEnabled)
                {
                    // Either HDR field already means on, so TrueHDR users keep their mode and only
                    // fully-off values get mode 1.
                    return values with { HdrInputMode = 1 };
                }

                return values;
            case "picture":
                // This always returns a copy with the master on. The amount is seeded to 0.5 only
                // for automatic mode with a near-zero amount, and a manual amount is never
                // touched.
                return values with
                {
                    PictureEnabled = true,
                    PictureAutoAmount = values.PictureAutomatic && values.PictureAutoAmount <= 0.0001f
                        ? 0.5f
                        : values.PictureAutoAmount
                };
            case "exclusion":
                // A custom region or extra zones may already make InferSwitches read on here, yet
                // preset 0 still receives 1.
                if (values.ExclusionZonePreset == 0)
                {
                    return values with
                    {
                        // Non-zero only to reach ON.
                        ExclusionZonePreset = 1
                    };
                }

                return values;
            // An unrecognised module name returns the values unchanged.
            default:
                return values;
        }
    }
}

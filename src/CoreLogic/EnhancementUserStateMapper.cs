/*
 * Translates the panel's user enhancement state into the engine's base and pro structs and back
 * again. Gate builds intermediate module values with ToModuleValues, masks them by the user's
 * module switches through the adapter, then fills both structs, mixing masked module values with
 * fields copied straight from the state. FromEngine reverses this: it first re-gates the previous
 * state and keeps it when the emitted structs match; otherwise it infers switches from the struct
 * values and restores each enabled module's fields, falling back to previous values for modules
 * that are off. SetModule and IsModifiedFrom reuse the same path to seed module defaults and to
 * compare a state against a preset after Mask strips fields that presets do not carry.
 */
using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Converts between the user-facing enhancement state and the engine
/// <c>EnhancementEngineBase</c> / <c>EnhancementEnginePro</c> structs.
/// </summary>
/// <remarks>Module switches are applied through
/// <c>WindowsEnhancementModuleAdapter</c>. Reading engine structs back infers
/// the switches from the emitted values.</remarks>
public static class EnhancementUserStateMapper
{
    /// <summary>SR target to the (resolution mode, output override) pair:
    /// follow window is (0, 0), 1080p is (1, 1), 1440p is (1, 0), 4K is (2, 0),
    /// 1.5x is (3, 2) and 2.0x is (3, 0).</summary>
    public static (int ResolutionMode, int OutputResolutionOverride) MapSrTarget(EnhancementSrTarget target) =>
        target switch
        {
            EnhancementSrTarget.Res1080p => (1, 1),
            EnhancementSrTarget.Res1440p => (1, 0),
            EnhancementSrTarget.Res4K => (2, 0),
            EnhancementSrTarget.Scale1_5x => (3, 2),
            EnhancementSrTarget.Scale2x => (3, 0),
            _ => (0, 0),
        };

    /// <summary>Inverse of <see cref="MapSrTarget"/> for panel restore. An
    /// output override of 1 or 2 takes precedence over a resolution mode.</summary>
    public static EnhancementSrTarget InferSrTarget(int resolutionMode, int outputResolutionOverride) =>
        outputResolutionOverride == 1 ? EnhancementSrTarget.Res1080p
            : outputResolutionOverride == 2 ? EnhancementSrTarget.Scale1_5x
            : resolutionMode switch
            {
                1 => EnhancementSrTarget.Res1440p,
                2 => EnhancementSrTarget.Res4K,
                3 => EnhancementSrTarget.Scale2x,
                _ => EnhancementSrTarget.FollowWindow,
            };

    /// <summary>One clean layer is "active" when its weight &gt; 0 and
    /// (denoise &gt; 0 or deband &gt; 0).</summary>
    private static bool CleanLayerActive(float denoise, float deband, float weight) =>
        weight > 0.0001f && (denoise > 0.0001f || deband > 0.0001f);

    /// <summary>User state plus gate context to module values. Switches are
    /// masked later by <see cref="Gate(EnhancementUserState, EnhancementGateContext)"/>.</summary>
    public static WindowsEnhancementModuleValues ToModuleValues(
        EnhancementUserState s,
        EnhancementGateContext ctx)
    {
        // The SR target is split into the pair the engine expects, for example Scale1_5x gives
        // target 3 and output override 2; both go through the module values so the SR switch can
        // mask them together.
        var (target, output) = MapSrTarget(s.SrTarget);
        // Motion clarity is simply the absence of optical flow, and it drives several frame
        // generation fields below.
        var motionClarity = !s.IsOpticalFlow;

        // Layer mode needs a nonzero layer count and at least one layer with weight and some
        // denoise or deband; layer 2 is only considered when three layers are configured.
        var layerMode = s.CleanLayerCount > 0
            && (
                CleanLayerActive(s.CleanDenoise, s.CleanDeband, s.CleanLayer0Weight)
                || CleanLayerActive(s.CleanLayer1Denoise, s.CleanLayer1Deband, s.CleanLayer1Weight)
                || (s.CleanLayerCount >= 3
                    && CleanLayerActive(s.CleanLayer2Denoise, s.CleanLayer2Deband, s.CleanLayer2Weight))
            );

        // Frame generation pauses while comparing only in motion clarity mode.
        var pauseFg = motionClarity
            && (ctx.HoldOriginal || s.CompareMode != (int)EnhancementCompareMode.Off)
            && s.PauseFrameGenDuringCompare
                ? 0
                : 1;

        // FrameGenMode is 0 only when motion clarity, a compare (held or user selected) and
        // pause-during-compare all hold; for example optical flow with HoldOriginal still gives 1.
        // In motion clarity the multiplier is pinned to 2 and duplicate removal is off; otherwise
        // a stored multiplier of 8 clamps to 6 and 1 clamps to 2. HDR input is forced off without
        // an HDR source, an exclusion preset outside 1..4 such as 0 becomes 1, and an extra zone
        // count of 5 clamps to 3.
        return new WindowsEnhancementModuleValues(
            ResolutionMode: target,
            OutputResolutionOverride: output,
            DualPassMode: s.DualPassMode,
            AaPlacement: s.AaPlacement,
            HdrInputMode: ctx.HdrSourceAvailable ? s.HdrInputMode : (int)EnhancementHdrInputMode.Off,
            RtxTrueHdrEnabled: s.RtxTrueHdrEnabled,
            CleanDenoise: s.CleanDenoise,
            CleanDeband: s.CleanDeband,
            CleanFxaa: Math.Max(s.AaPlacement, 0) == (int)EnhancementAaPlacement.PreUpscale || s.AaPlacement == (int)EnhancementAaPlacement.Both,
            CleanLayerCount: s.CleanLayerCount,
            HasActiveCleanLayer: layerMode,
            DetailSharpness: s.DetailSharpness,
            SecondPassDetailEnabled: s.SecondPassDetailEnabled,
            FrameGenMode: pauseFg,
            FrameGenMultiplier: motionClarity ? 2 : Math.Clamp(s.FrameGenMultiplier, 2, 6),
            FrameGenAlgorithm: motionClarity ? 1 : 0,
            PictureEnabled: true,
            PictureAutomatic: s.PictureAutomatic,
            PictureAutoAmount: s.PictureAutoAmount,
            PictureStrengthMix: s.StrengthMix,
            ExclusionZonePreset: s.ExclusionPreset is >= 1 and <= 4
                ? s.ExclusionPreset
                : 1,
            CustomExclusionW: s.HasCustomZone0 ? s.CustomExclusionW : 0f,
            CustomExclusionH: s.HasCustomZone0 ? s.CustomExclusionH : 0f,
            ShowExclusionOutline: s.ShowExclusionOutline,
            DuplicateFrameRemoval: motionClarity ? (int)EnhancementDuplicateFrameRemoval.Off : s.DuplicateFrameRemoval,
            ExtraExclusionCount: Math.Clamp(s.ExtraZoneCount, 0, 3));
    }

    /// <summary>
    /// User state -&gt; engine-struct pair. The module switches are applied
    /// uniformly to the module values before the structs are filled.
    /// </summary>
    public static (EnhancementEngineBase Base, EnhancementEnginePro Pro) Gate(
        EnhancementUserState s, EnhancementGateContext ctx = default)
    {
        // The switches are taken from the user state; with HdrModuleUsable false only this local
        // copy loses HDR, so the stored preference in s is not altered.
        var sw = s.Switches();
        // Disable the HDR module internally while the user preference stays.
        if (!ctx.HdrModuleUsable) sw = sw with { Hdr = false };

        // Module values are built before masking so that every module-owned field passes through
        // the same switch mask.
        var v = ToModuleValues(s, ctx);
        // From here on, fields a module owns are read from m (masked) while fields without a
        // module switch are read from s directly.
        var m = WindowsEnhancementModuleAdapter.ApplySwitches(in v, sw);

        // CompareMode is forced to 1 while the original is held, and RotationQuarterTurns & 3
        // keeps the turn count in 0..3, so 5 becomes 1 and -1 becomes 3. Color encoding depends
        // only on whether the source is HDR, not on the HDR switch. The per-layer clean values are
        // copied from s unmasked, while only the layer count comes through m.
        var b = new EnhancementEngineBase
        {
            Enabled = s.GlobalEnabled ? (int)EnhancementEngineEnabled.On : (int)EnhancementEngineEnabled.Off,
            Preset = s.Preset,
            ResolutionMode = m.ResolutionMode,
            DualPassMode = m.DualPassMode,
            HdrInputMode = m.HdrInputMode,
            AaPlacement = m.AaPlacement,
            CompareMode = ctx.HoldOriginal ? 1 : s.CompareMode,
            RotationQuarterTurns = s.RotationQuarterTurns & 3,
            ColorEncoding = ctx.HdrSourceAvailable ? (int)EnhancementColorEncoding.Hlg : (int)EnhancementColorEncoding.Rec709,
            SplitPosition = s.SplitPosition,
            CleanDenoise = m.CleanDenoise,
            CleanDeband = m.CleanDeband,
            CleanFxaa = m.CleanFxaa ? (int)EnhancementCleanFxaa.Placement : (int)EnhancementCleanFxaa.Off,
            DetailSharpness = m.DetailSharpness,
            DetailAntiRinging = s.DetailAntiRinging,
            HudTextProtection = s.HudTextProtection,
            SkinProtection = s.SkinProtection,
            PictureEnabled = m.PictureEnabled ? (int)EnhancementPictureEnabled.On : (int)EnhancementPictureEnabled.Off,
            PictureAutomatic = s.PictureAutomatic ? (int)EnhancementPictureAutomatic.On : (int)EnhancementPictureAutomatic.Off,
            PictureAutoAmount = s.PictureAutoAmount,
            PictureStrengthMix = m.PictureStrengthMix,
            ShadowLift = s.ShadowLift,
            HighlightProtect = s.HighlightProtect,
            Clarity = s.Clarity,
            Vibrance = s.Vibrance,
            ChromaKeep = s.ChromaKeep,
            HueShift = s.HueShift,
            NeutralBalance = s.NeutralBalance,
            LumaKeep = s.LumaKeep,
            LocalCompression = s.LocalCompression,
            TemporalStability = s.TemporalStability,
            CleanLayerCount = m.CleanLayerCount,
            CleanLayer0Denoise = s.CleanDenoise,
            CleanLayer0Deband = s.CleanDeband,
            CleanLayer0Weight = s.CleanLayer0Weight,
            CleanLayer1Denoise = s.CleanLayer1Denoise,
            CleanLayer1Deband = s.CleanLayer1Deband,
            CleanLayer1Weight = s.CleanLayer1Weight,
            CleanLayer2Denoise = s.CleanLayer2Denoise,
            CleanLayer2Deband = s.CleanLayer2Deband,
            CleanLayer2Weight = s.CleanLayer2Weight,
            SecondPassDetailEnabled = m.SecondPassDetailEnabled ? (int)EnhancementSecondPassDetailEnabled.On : (int)EnhancementSecondPassDetailEnabled.Off,
            SecondPassSharpness = s.SecondPassSharpness,
            SecondPassAntiRinging = s.SecondPassAntiRinging,
            FrameGenMode = m.FrameGenMode,
            ExclusionZonePreset = m.ExclusionZonePreset,
            ShowExclusionOutline = m.ShowExclusionOutline ? (int)EnhancementOutlineVisible.On : (int)EnhancementOutlineVisible.Off,
            // The custom zone position is written only while Exclusion is on.
            CustomExclusionX = sw.Exclusion && s.HasCustomZone0 ? s.CustomExclusionX : 0f,
            CustomExclusionY = sw.Exclusion && s.HasCustomZone0 ? s.CustomExclusionY : 0f,
            CustomExclusionW = m.CustomExclusionW,
            CustomExclusionH = m.CustomExclusionH,
        };

        // The pro struct zeroes AiDetailLevel when Clean is off and clamps it to 0..4 otherwise,
        // and vendor frame generation is emitted only when the FrameGen switch is on; the extra
        // zone geometry is copied as stored and the masked ExtraExclusionCount decides how many
        // zones apply.
        var p = new EnhancementEnginePro
        {
            SrEngineMode = s.SrEngineMode,
            RtxVsrQuality = s.RtxVsrQuality,
            AiDetailLevel = sw.Clean ? Math.Clamp(s.AiDetailLevel, 0, 4) : 0,
            RtxTrueHdrEnabled = m.RtxTrueHdrEnabled ? (int)EnhancementRtxTrueHdrEnabled.On : (int)EnhancementRtxTrueHdrEnabled.Off,
            OutputResolutionOverride = m.OutputResolutionOverride,
            DownscaleBackMode = s.DownscaleBackMode,
            FrameGenMultiplier = m.FrameGenMultiplier,
            FrameGenAlgorithm = m.FrameGenAlgorithm,
            DuplicateFrameRemoval = m.DuplicateFrameRemoval,
            OutputFpsCap = s.OutputFpsCap,
            GpuPriorityLevel = s.GpuPriorityLevel,
            DisplaySyncMode = s.DisplaySyncMode,
            HdrPeakNits = s.HdrPeakNits,
            HdrExposure = s.HdrExposure,
            ExtraExclusionCount = m.ExtraExclusionCount,
            Zone0Shape = s.Zone0Shape,
            Zone0Feather = s.Zone0Feather,
            PauseFgDuringCompare = s.PauseFrameGenDuringCompare ? (int)EnhancementPauseFgDuringCompare.On : (int)EnhancementPauseFgDuringCompare.Off,
            VendorFrameGen = sw.FrameGen && s.AmdFrameGen ? (int)EnhancementVendorFrameGen.On : (int)EnhancementVendorFrameGen.Off,
            ExtraZone1X = s.Extra1X, ExtraZone1Y = s.Extra1Y, ExtraZone1W = s.Extra1W, ExtraZone1H = s.Extra1H,
            ExtraZone2X = s.Extra2X, ExtraZone2Y = s.Extra2Y, ExtraZone2W = s.Extra2W, ExtraZone2H = s.Extra2H,
            ExtraZone3X = s.Extra3X, ExtraZone3Y = s.Extra3Y, ExtraZone3W = s.Extra3W, ExtraZone3H = s.Extra3H,
            ExtraZone1Shape = s.Extra1Shape,
            ExtraZone2Shape = s.Extra2Shape,
            ExtraZone3Shape = s.Extra3Shape,
            ExtraZone1Feather = s.Extra1Feather,
            ExtraZone2Feather = s.Extra2Feather,
            ExtraZone3Feather = s.Extra3Feather,
        };
        // Both structs are returned together because FromEngine and IsModifiedFrom compare them as
        // a pair.
        return (b, p);
    }

    /// <summary>
    /// Engine struct values back to module values, used to infer which
    /// module switches a pair of structs represents.
    /// </summary>
    private static WindowsEnhancementModuleValues EngineValues(
        in EnhancementEngineBase b,
        in EnhancementEnginePro p) => new(
            b.ResolutionMode, p.OutputResolutionOverride,
            b.DualPassMode, b.AaPlacement, b.HdrInputMode, p.RtxTrueHdrEnabled != 0,
            b.CleanDenoise, b.CleanDeband, b.CleanFxaa != 0, b.CleanLayerCount,
            b.CleanLayerCount > 0
                && (CleanLayerActive(b.CleanLayer0Denoise, b.CleanLayer0Deband, b.CleanLayer0Weight)
                    || (b.CleanLayerCount >= 2
                        && CleanLayerActive(b.CleanLayer1Denoise, b.CleanLayer1Deband, b.CleanLayer1Weight))
                    || (b.CleanLayerCount >= 3
                        && CleanLayerActive(b.CleanLayer2Denoise, b.CleanLayer2Deband, b.CleanLayer2Weight))),
            b.DetailSharpness, b.SecondPassDetailEnabled != 0,
            b.FrameGenMode, p.FrameGenMultiplier, p.FrameGenAlgorithm,
            b.PictureEnabled != 0, b.PictureAutomatic != 0, b.PictureAutoAmount, b.PictureStrengthMix,
            b.ExclusionZonePreset, b.CustomExclusionW, b.CustomExclusionH, b.ShowExclusionOutline != 0,
            p.DuplicateFrameRemoval, p.ExtraExclusionCount);

    /// <summary>
    /// The inverse of <see cref="Gate"/>. Reads a pair of structs and produces the
    /// user state, keeping values from <paramref name="previous"/> where the
    /// structs carry none for a module.
    /// </summary>
    public static EnhancementUserState FromEngine(
        in EnhancementEngineBase b, in EnhancementEnginePro p,
        EnhancementUserState previous, EnhancementGateContext ctx = default)
    {
        // A disabled engine carries no usable module values, so everything except the global flag
        // is kept from previous.
        if (b.Enabled == (int)EnhancementEngineEnabled.Off)
        {
            // Only GlobalEnabled changes here; no switch inference or sanitizing is done on this
            // path.
            return previous with { GlobalEnabled = false };
        }

        // The previous state is treated as enabled because the incoming structs are enabled, so
        // the comparison below is like for like.
        var mid = previous with { GlobalEnabled = true };
        // Re-gating with the same context reproduces what the previous state would emit; when both
        // structs match, returning mid avoids the lossy inverse below, which cannot recover values
        // such as a stored multiplier hidden by motion clarity.
        var (emittedBase, _) = Gate(mid, ctx);

        // Structs identical to what the previous state emits keep that state.
        if (emittedBase == b && Gate(mid, ctx).Pro == p)
            return mid;

        // Module values are rebuilt from the struct fields; layer 1 here only counts when the
        // layer count is at least 2.
        var v = EngineValues(in b, in p);

        // Switches are inferred from the emitted values, since the structs hold no explicit
        // per-module flags.
        var sw = WindowsEnhancementModuleAdapter.InferSwitches(in v);

        // The inferred switches are applied first, then fields without a module gate are copied
        // straight from the structs. A preset outside 1..5 keeps the previous one, and while the
        // original is held the emitted CompareMode is the forced 1, so the user's stored mode is
        // kept instead.
        var s = mid.WithSwitches(sw) with
        {
            Preset = b.Preset is >= 1 and <= 5 ? b.Preset : previous.Preset,
            CompareMode = ctx.HoldOriginal ? previous.CompareMode : b.CompareMode,
            SplitPosition = b.SplitPosition,
            RotationQuarterTurns = b.RotationQuarterTurns & 3,
            DualPassMode = b.DualPassMode,
            DetailAntiRinging = b.DetailAntiRinging,
            HudTextProtection = b.HudTextProtection,
            SkinProtection = b.SkinProtection,
            SecondPassSharpness = b.SecondPassSharpness,
            SecondPassAntiRinging = b.SecondPassAntiRinging,
            PictureAutomatic = b.PictureAutomatic != 0,
            PictureAutoAmount = b.PictureAutoAmount,
            ShadowLift = b.ShadowLift,
            HighlightProtect = b.HighlightProtect,
            Clarity = b.Clarity,
            Vibrance = b.Vibrance,
            ChromaKeep = b.ChromaKeep,
            HueShift = b.HueShift,
            NeutralBalance = b.NeutralBalance,
            LumaKeep = b.LumaKeep,
            LocalCompression = b.LocalCompression,
            TemporalStability = b.TemporalStability,
            SrEngineMode = p.SrEngineMode,
            RtxVsrQuality = p.RtxVsrQuality,
            AiDetailLevel = p.AiDetailLevel,
            DownscaleBackMode = p.DownscaleBackMode,
            OutputFpsCap = p.OutputFpsCap,
            PauseFrameGenDuringCompare = p.PauseFgDuringCompare != 0,
            AmdFrameGen = p.VendorFrameGen != 0,
            GpuPriorityLevel = p.GpuPriorityLevel,
            DisplaySyncMode = p.DisplaySyncMode,
            HdrPeakNits = p.HdrPeakNits,
            HdrExposure = p.HdrExposure,
            Zone0Shape = p.Zone0Shape,
            Zone0Feather = p.Zone0Feather,
        };

        // Frame generation fields are restored only when the FrameGen switch was inferred as on;
        // otherwise previous values stay.
        if (sw.FrameGen)
        {
            // Optical flow is restored only with an effective multiplier of 2 or more.
            var fgMultiplierIntent = V21WindowsProPolicy.ResolveEffectiveFrameGenMultiplier(
                p.FrameGenMultiplier,
                b.FrameGenMode != (int)EnhancementFrameGenMode.Off);
            // The stored algorithm becomes QuickFlow only when the struct carries QuickFlow and
            // the effective multiplier intent is 2 or more; any other case reads back as RifeII.
            var fgRuns = p.FrameGenAlgorithm == EnhancementFrameGenAlgorithm.QuickFlow && fgMultiplierIntent >= 2;
            // Multiplier and duplicate removal are taken from the structs only when frame
            // generation runs, clamped to 2..6 and 0..2; otherwise the previous values survive.
            s = s with
            {
                FrameGenAlgorithm = !fgRuns
                    ? EnhancementFrameGenAlgorithm.RifeII
                    : EnhancementFrameGenAlgorithm.QuickFlow,
                FrameGenMultiplier = fgRuns ? Math.Clamp(fgMultiplierIntent, 2, 6) : previous.FrameGenMultiplier,
                DuplicateFrameRemoval = fgRuns ? Math.Clamp(p.DuplicateFrameRemoval, 0, 2) : previous.DuplicateFrameRemoval,
            };
        }

        // InferSrTarget inverts MapSrTarget for all six targets: (1,1) reads back as Res1080p
        // because the override wins, while (1,0) reads back as Res1440p.
        if (sw.SuperResolution)
            s = s with { SrTarget = InferSrTarget(b.ResolutionMode, p.OutputResolutionOverride) };

        // Clean values are restored only when the Clean switch was inferred as on.
        if (sw.Clean)
        {
            // Gate writes the layer 0 denoise and deband from the base clean values, so with
            // layers present those layer 0 fields are the source.
            var layer = b.CleanLayerCount > 0;
            // A layer count of 1 reads back as 0 and 4 or more as 3, so the stored count is always
            // 0, 2 or 3.
            s = s with
            {
                CleanDenoise = layer ? b.CleanLayer0Denoise : b.CleanDenoise,
                CleanDeband = layer ? b.CleanLayer0Deband : b.CleanDeband,
                CleanLayerCount = b.CleanLayerCount >= 2 ? Math.Min(b.CleanLayerCount, 3) : 0,
                CleanLayer0Weight = layer ? b.CleanLayer0Weight : previous.CleanLayer0Weight,
                // >= 2 restores layer 1; otherwise the previous values stay.
                CleanLayer1Denoise = b.CleanLayerCount >= 2 ? b.CleanLayer1Denoise : previous.CleanLayer1Denoise,
                CleanLayer1Deband = b.CleanLayerCount >= 2 ? b.CleanLayer1Deband : previous.CleanLayer1Deband,
                CleanLayer1Weight = b.CleanLayerCount >= 2 ? b.CleanLayer1Weight : previous.CleanLayer1Weight,
                // >= 3 restores layer 2; otherwise the previous values stay.
                CleanLayer2Denoise = b.CleanLayerCount >= 3 ? b.CleanLayer2Denoise : previous.CleanLayer2Denoise,
                CleanLayer2Deband = b.CleanLayerCount >= 3 ? b.CleanLayer2Deband : previous.CleanLayer2Deband,
                CleanLayer2Weight = b.CleanLayerCount >= 3 ? b.CleanLayer2Weight : previous.CleanLayer2Weight,
                // FXAA without a placement reads back as pre-upscale.
                AaPlacement = b.AaPlacement != (int)EnhancementAaPlacement.Off ? b.AaPlacement
                    : b.CleanFxaa != (int)EnhancementCleanFxaa.Off ? (int)EnhancementAaPlacement.PreUpscale
                    : (int)EnhancementAaPlacement.Off,
            };
        }

        // Detail values are read back only when the Detail switch is inferred as on.
        if (sw.Detail)
        {
            // Sharpness is copied as emitted and the second pass flag is true for any value other
            // than Off.
            s = s with
            {
                DetailSharpness = b.DetailSharpness,
                SecondPassDetailEnabled = b.SecondPassDetailEnabled != (int)EnhancementSecondPassDetailEnabled.Off,
            };
        }

        // HDR fields are restored only when the HDR switch was inferred as on.
        if (sw.Hdr)
        {
            // Any HDR input mode other than Off reads back as 1; when it is Off, the previous
            // input mode is kept.
            s = s with
            {
                HdrInputMode = b.HdrInputMode != (int)EnhancementHdrInputMode.Off ? 1 : previous.HdrInputMode,
                RtxTrueHdrEnabled = p.RtxTrueHdrEnabled != (int)EnhancementRtxTrueHdrEnabled.Off,
            };
        }

        // Exclusion fields, including the extra zones, are rebuilt only when the Exclusion switch
        // was inferred as on.
        if (sw.Exclusion)
        {
            // Extra zones 1..3 are valid when W > .005 and H > .005.
            var extras = new List<V21WindowsProPolicy.ExclusionZoneSpec>(3);
            // The count is clamped to 0..3 first, so a count of 5 still checks at most three
            // zones.
            var extraCount = Math.Clamp(p.ExtraExclusionCount, 0, 3);
            // Each extra zone needs both its index within the count and a width and height above
            // 0.005; zones failing this are dropped, not stored as empty.
            if (extraCount >= 1 && p.ExtraZone1W > 0.005f && p.ExtraZone1H > 0.005f)
                extras.Add(new(p.ExtraZone1X, p.ExtraZone1Y, p.ExtraZone1W, p.ExtraZone1H, p.ExtraZone1Shape, p.ExtraZone1Feather));
            // Zone 2 is added independently of zone 1, so an invalid zone 1 does not block a valid
            // zone 2.
            if (extraCount >= 2 && p.ExtraZone2W > 0.005f && p.ExtraZone2H > 0.005f)
                extras.Add(new(p.ExtraZone2X, p.ExtraZone2Y, p.ExtraZone2W, p.ExtraZone2H, p.ExtraZone2Shape, p.ExtraZone2Feather));
            // Zone 3 follows the same count and size test.
            if (extraCount >= 3 && p.ExtraZone3W > 0.005f && p.ExtraZone3H > 0.005f)
                extras.Add(new(p.ExtraZone3X, p.ExtraZone3Y, p.ExtraZone3W, p.ExtraZone3H, p.ExtraZone3Shape, p.ExtraZone3Feather));

            // The custom zone uses the same 0.005 threshold; Gate writes zero width and height
            // when no custom zone exists, which reads back as no zone here.
            var hasZone = b.CustomExclusionW > 0.005f && b.CustomExclusionH > 0.005f;
            // Without a custom zone all four coordinates are reset to zero rather than kept from
            // previous.
            s = s with
            {
                // An out-of-range preset keeps the previous preset.
                ExclusionPreset = b.ExclusionZonePreset is >= 1 and <= 4
                    ? b.ExclusionZonePreset
                    : previous.ExclusionPreset,
                CustomExclusionX = hasZone ? b.CustomExclusionX : 0f,
                CustomExclusionY = hasZone ? b.CustomExclusionY : 0f,
                CustomExclusionW = hasZone ? b.CustomExclusionW : 0f,
                CustomExclusionH = hasZone ? b.CustomExclusionH : 0f,
                ShowExclusionOutline = b.ShowExclusionOutline != (int)EnhancementOutlineVisible.Off,
            };
            // The validated list replaces the extra zones after the other exclusion fields are
            // set.
            s = s.WithExtraZones(extras);
        }

        // Strength mix is read back when any module that uses it is on; with all five off the
        // previous mix stays.
        if (sw.SuperResolution || sw.Clean || sw.Detail || sw.Hdr || sw.Picture)
            s = s with { StrengthMix = b.PictureStrengthMix };

        // The rebuilt state goes through Sanitized before it is returned.
        return s.Sanitized();
    }

    /// <summary>
    /// One module's "enable" action with its recommended defaults, through the
    /// module writer the adapter exposes. Unknown modules only change the switch.
    /// </summary>
    public static EnhancementUserState SetModule(
        EnhancementUserState s, string module, bool on, EnhancementGateContext ctx = default)
    {
        // Turning a module off changes only its switch; the module's stored values are kept for
        // the next time it is enabled.
        if (!on)
        {
            // WithModule carries the module name through to the state unchanged.
            return s.WithModule(module, false);
        }

        // Module defaults are prepared as if an HDR source were available.
        var presentState = s;
        // The source is treated as HDR here so the user's HDR input mode is not forced to Off
        // before the module defaults are prepared.
        var presentCtx = ctx with { HdrSourceAvailable = true };
        // Module values are built from the current state so PrepareModule starts from the user's
        // existing values.
        var v = ToModuleValues(presentState, presentCtx);
        // PrepareModule returns module values with the recommended defaults for the named module.
        var m = WindowsEnhancementModuleAdapter.PrepareModule(in v, module);

        // The switch is set first, and the module-specific defaults are then layered on top of
        // that state.
        var s2 = s.WithModule(module, true);
        // Each known module copies only its own prepared fields. For hdr, the input mode is
        // normalized to 0 or 1 when an HDR source exists; otherwise the other HDR option is turned
        // on instead. Any other string returns the state with only the switch changed.
        return module switch
        {
            "clean" => s2 with
            {
                CleanDenoise = m.CleanDenoise,
                CleanDeband = m.CleanDeband,
                // 0 or 2..3 only.
                CleanLayerCount = m.CleanLayerCount < 2 ? 0 : Math.Min(m.CleanLayerCount, 3),
            },
            "detail" => s2 with { DetailSharpness = m.DetailSharpness },
            "hdr" => ctx.HdrSourceAvailable
                ? s2 with { HdrInputMode = m.HdrInputMode != 0 ? 1 : 0 }
                : s2 with { RtxTrueHdrEnabled = true },
            "picture" => s2 with { PictureAutoAmount = m.PictureAutoAmount },
            "exclusion" => s2 with
            {
                // A valid stored preset is kept; otherwise at least preset 1.
                ExclusionPreset = s.ExclusionPreset is >= 1 and <= 4
                    ? s.ExclusionPreset
                    : Math.Max(1, m.ExclusionZonePreset),
            },
            _ => s2,
        };
    }

    /// <summary>
    /// True when the engine structs gated from <paramref name="current"/> differ
    /// from those gated from <paramref name="presetState"/>, both masked by
    /// <see cref="Mask"/>. The custom preset is never reported as modified.
    /// </summary>
    public static bool IsModifiedFrom(EnhancementUserState current, EnhancementUserState presetState)
    {
        // Preset 5 is the custom preset, so it is never compared.
        if (current.Preset == 5)
            return false;

        // Both states use the same context with an HDR source, so HDR input and color encoding
        // cannot differ only because of the current source.
        var a = Gate(Mask(current), new EnhancementGateContext(HdrSourceAvailable: true));
        // The preset state is masked the same way, so fields a preset does not carry, such as
        // compare mode, split position or zone geometry, never count as changes.
        var b = Gate(Mask(presetState), new EnhancementGateContext(HdrSourceAvailable: true));
        // A difference in either struct reports the state as modified.
        return a.Base != b.Base || a.Pro != b.Pro;
    }

    /// <summary>Keeps only the fields a preset carries on a fresh state, with
    /// the FrameGen, HDR and Exclusion switches turned off.</summary>
    internal static EnhancementUserState Mask(EnhancementUserState x)
    {
        // A fresh state supplies the default for every field not copied below.
        var zeroed = new EnhancementUserState();
        // The switches are copied from x, but FrameGen, HDR and Exclusion are then cleared so
        // their settings never affect preset comparison.
        var sw = x.Switches();
        // Clearing the FrameGen switch lets the switch mask hide the frame generation fields in
        // the comparison.
        sw = sw with { FrameGen = false };
        // Clearing the HDR switch masks HDR input mode and the second HDR option when gated.
        sw = sw with { Hdr = false };
        // Clearing the Exclusion switch masks the zone fields, so different zones alone do not
        // make a state modified.
        sw = sw with { Exclusion = false };
        // GlobalEnabled is forced true so the enabled flag is equal for both states. The copied
        // fields are the ones a preset carries; strength mix and the clean layers are kept because
        // they feed the gated structs.
        return zeroed.WithSwitches(sw) with
        {
            GlobalEnabled = true,
            Preset = x.Preset,
            SrTarget = x.SrTarget,
            SrEngineMode = x.SrEngineMode,
            RtxVsrQuality = x.RtxVsrQuality,
            DualPassMode = x.DualPassMode,
            DownscaleBackMode = x.DownscaleBackMode,
            CleanDenoise = x.CleanDenoise,
            CleanDeband = x.CleanDeband,
            CleanLayerCount = x.CleanLayerCount,
            CleanLayer0Weight = x.CleanLayer0Weight,
            CleanLayer1Denoise = x.CleanLayer1Denoise,
            CleanLayer1Deband = x.CleanLayer1Deband,
            CleanLayer1Weight = x.CleanLayer1Weight,
            CleanLayer2Denoise = x.CleanLayer2Denoise,
            CleanLayer2Deband = x.CleanLayer2Deband,
            CleanLayer2Weight = x.CleanLayer2Weight,
            AaPlacement = x.AaPlacement,
            DetailSharpness = x.DetailSharpness,
            DetailAntiRinging = x.DetailAntiRinging,
            SecondPassDetailEnabled = x.SecondPassDetailEnabled,
            SecondPassSharpness = x.SecondPassSharpness,
            SecondPassAntiRinging = x.SecondPassAntiRinging,
            HudTextProtection = x.HudTextProtection,
            SkinProtection = x.SkinProtection,
            PictureAutomatic = x.PictureAutomatic,
            PictureAutoAmount = x.PictureAutoAmount,
            ShadowLift = x.ShadowLift,
            HighlightProtect = x.HighlightProtect,
            Clarity = x.Clarity,
            Vibrance = x.Vibrance,
            ChromaKeep = x.ChromaKeep,
            HueShift = x.HueShift,
            NeutralBalance = x.NeutralBalance,
            LumaKeep = x.LumaKeep,
            LocalCompression = x.LocalCompression,
            TemporalStability = x.TemporalStability,
            StrengthMix = x.StrengthMix,
        };
    }
}

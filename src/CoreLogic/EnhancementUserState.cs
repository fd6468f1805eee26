/*
 * Holds every setting of the video enhancement suite as one immutable record that is stored as
 * compact JSON under a single key. Callers change it by taking copies through `with`, either
 * directly or via WithSwitches, WithModule and WithExtraZones. Stored text comes back through
 * TryParse, which deserializes and then runs Sanitized. Sanitized forces each mode and number into
 * its range, swaps non-finite floats for their defaults, and repacks the custom and extra
 * exclusion zones through the clamping helpers from the statically imported policy classes.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using static SelvoNor.CoreLogic.PreviewVideoEnhancementPolicy;
using static SelvoNor.CoreLogic.V21WindowsProPolicy;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Persisted user state for the Preview video enhancement suite. Single
/// record, single versioned settings key, with a forward-compatible JSON shape.
/// </summary>
public sealed record EnhancementUserState
{
    /// <summary>Bumped whenever any nested key is added or renamed.</summary>
    public const int CurrentVersion = 1;

    /// <summary>Storage key. Deliberately stable across builds.</summary>
    public const string SettingsKey = "v23_enh_user_state";

    /// <summary>
    /// The same options are used to write and to read. Property names are kept as declared and
    /// matched case-sensitively, so renaming a property silently drops its stored value. A key that
    /// is absent from the JSON keeps the initializer value declared below.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = false };

    /// <summary>
    /// Whatever version is read from storage, Sanitized overwrites it with CurrentVersion.
    /// </summary>
    public int Version { get; init; } = CurrentVersion;

    public bool GlobalEnabled { get; init; } = false;

    /// <summary>One of 1..5.</summary>
    public int Preset { get; init; } = 1;

    /// <summary>
    /// These seven module flags are mapped in the same order by Switches, WithSwitches, IsModuleOn
    /// and WithModule, so adding a module means editing all four.
    /// </summary>
    public bool FrameGen { get; init; } = false;
    public bool SuperResolution { get; init; } = false;
    public bool Clean { get; init; } = false;
    public bool Detail { get; init; } = false;
    public bool Hdr { get; init; } = false;
    public bool Picture { get; init; } = false;
    public bool Exclusion { get; init; } = false;

    /// <summary>
    /// Sanitized collapses any nonzero algorithm to 1, and 0 is what IsOpticalFlow reports as
    /// optical flow. The multiplier is clamped to 2..6 and the fps cap to 0..240.
    /// </summary>
    public int FrameGenAlgorithm { get; init; } = 1;
    public int FrameGenMultiplier { get; init; } = 2;
    public int DuplicateFrameRemoval { get; init; } = 0;
    public int OutputFpsCap { get; init; } = 0;
    public bool PauseFrameGenDuringCompare { get; init; } = true;
    public bool AmdFrameGen { get; init; } = false;

    /// <summary>
    /// JSON can carry an enum integer that has no defined member; Sanitized replaces such a value
    /// with Auto.
    /// </summary>
    public EnhancementSrTarget SrTarget { get; init; } = EnhancementSrTarget.Auto;
    public int SrEngineMode { get; init; } = 0;
    public int RtxVsrQuality { get; init; } = 2;
    public int AiDetailLevel { get; init; } = 0;
    public int DualPassMode { get; init; } = 1;
    public int DownscaleBackMode { get; init; } = 0;

    public float CleanDenoise { get; init; } = 0.15f;
    public float CleanDeband { get; init; } = 0.25f;
    /// <summary>
    /// Sanitized keeps a layer count only when it is 2 or 3. Any other value, including 1 or 4,
    /// becomes 0.
    /// </summary>
    public int CleanLayerCount { get; init; } = 0;
    public float CleanLayer0Weight { get; init; } = 1.0f;
    public float CleanLayer1Denoise { get; init; } = 0.12f;
    public float CleanLayer1Deband { get; init; } = 0.20f;
    public float CleanLayer1Weight { get; init; } = 0.6f;
    public float CleanLayer2Denoise { get; init; } = 0.08f;
    public float CleanLayer2Deband { get; init; } = 0.15f;
    public float CleanLayer2Weight { get; init; } = 0.5f;
    public int AaPlacement { get; init; } = 0;

    public float DetailSharpness { get; init; } = 0.35f;
    public float DetailAntiRinging { get; init; } = 0.75f;
    public bool SecondPassDetailEnabled { get; init; } = false;
    public float SecondPassSharpness { get; init; } = 0.24f;
    public float SecondPassAntiRinging { get; init; } = 0.8f;
    public float HudTextProtection { get; init; } = 0.55f;
    public float SkinProtection { get; init; } = 0.4f;

    /// <summary>
    /// Sanitized turns any nonzero input mode into 1. Peak nits are clamped to 200..4000 and fall
    /// back to 1000 when not finite.
    /// </summary>
    public int HdrInputMode { get; init; } = 1;
    public bool RtxTrueHdrEnabled { get; init; } = false;
    public float HdrPeakNits { get; init; } = 1000f;
    public float HdrExposure { get; init; } = 0f;

    public bool PictureAutomatic { get; init; } = true;
    public float PictureAutoAmount { get; init; } = 0.6f;
    public float ShadowLift { get; init; } = 0f;
    public float HighlightProtect { get; init; } = 0.35f;
    public float Clarity { get; init; } = 0.12f;
    public float Vibrance { get; init; } = 0.08f;
    public float ChromaKeep { get; init; } = 0.5f;
    public float HueShift { get; init; } = 0f;
    public float NeutralBalance { get; init; } = 0.35f;
    public float LumaKeep { get; init; } = 0.25f;
    public float LocalCompression { get; init; } = 0.3f;
    public float TemporalStability { get; init; } = 0.25f;
    public float StrengthMix { get; init; } = 1.0f;

    /// <summary>
    /// The preset is kept within 1..4, and any value outside that range becomes 1. The custom rect
    /// survives Sanitized only when HasCustomZone0 holds and the dragged-rect clamp reports it
    /// active.
    /// </summary>
    public int ExclusionPreset { get; init; } = 1;
    public float CustomExclusionX { get; init; } = 0f;
    public float CustomExclusionY { get; init; } = 0f;
    public float CustomExclusionW { get; init; } = 0f;
    public float CustomExclusionH { get; init; } = 0f;
    public int Zone0Shape { get; init; } = 0;
    public float Zone0Feather { get; init; } = 0.012f;
    public bool ShowExclusionOutline { get; init; } = false;

    /// <summary>Additional (non-Custom-zone0) zones, up to three.</summary>
    public int ExtraZoneCount { get; init; } = 0;
    /// <summary>
    /// Unset extra zones hold zeros with a 0.012 feather, the same padding that WithExtraZones
    /// writes for unused slots.
    /// </summary>
    public float Extra1X { get; init; }
    public float Extra1Y { get; init; }
    public float Extra1W { get; init; }
    public float Extra1H { get; init; }
    public int Extra1Shape { get; init; } = 0;
    public float Extra1Feather { get; init; } = 0.012f;
    public float Extra2X { get; init; }
    public float Extra2Y { get; init; }
    public float Extra2W { get; init; }
    public float Extra2H { get; init; }
    public int Extra2Shape { get; init; } = 0;
    public float Extra2Feather { get; init; } = 0.012f;
    public float Extra3X { get; init; }
    public float Extra3Y { get; init; }
    public float Extra3W { get; init; }
    public float Extra3H { get; init; }
    public int Extra3Shape { get; init; } = 0;
    public float Extra3Feather { get; init; } = 0.012f;

    /// <summary>
    /// Sanitized wraps rotation into 0..3 even for negative input, e.g. -1 gives ((-1 % 4) + 4) % 4
    /// = 3, and 6 gives 2.
    /// </summary>
    public int CompareMode { get; init; } = 0;
    public float SplitPosition { get; init; } = 0.5f;
    public int RotationQuarterTurns { get; init; } = 0;
    public int GpuPriorityLevel { get; init; } = 1;
    public int DisplaySyncMode { get; init; } = 0;

    /// <summary>
    /// Arguments are positional, so their order must match the EnhancementModuleSwitches
    /// constructor.
    /// </summary>
    public EnhancementModuleSwitches Switches() => new(FrameGen, SuperResolution, Clean, Detail, Hdr, Picture, Exclusion);

    public EnhancementUserState WithSwitches(EnhancementModuleSwitches s) => this with
    {
        FrameGen = s.FrameGen,
        SuperResolution = s.SuperResolution,
        Clean = s.Clean,
        Detail = s.Detail,
        Hdr = s.Hdr,
        Picture = s.Picture,
        Exclusion = s.Exclusion,
    };

    /// <summary>
    /// Module keys are matched exactly and case-sensitively; an unknown key reads as off.
    /// </summary>
    public bool IsModuleOn(string module) => module switch
    {
        "frameGen" => FrameGen,
        "superResolution" => SuperResolution,
        "clean" => Clean,
        "detail" => Detail,
        "hdr" => Hdr,
        "picture" => Picture,
        "exclusion" => Exclusion,
        _ => false,
    };

    /// <summary>
    /// An unknown key returns this same instance unchanged rather than throwing.
    /// </summary>
    public EnhancementUserState WithModule(string module, bool on) => module switch
    {
        "frameGen" => this with { FrameGen = on },
        "superResolution" => this with { SuperResolution = on },
        "clean" => this with { Clean = on },
        "detail" => this with { Detail = on },
        "hdr" => this with { Hdr = on },
        "picture" => this with { Picture = on },
        "exclusion" => this with { Exclusion = on },
        _ => this,
    };

    /// <summary>
    /// Ignored so that this derived value is neither written into the JSON nor expected when
    /// reading it back.
    /// </summary>
    [JsonIgnore]
    public bool IsOpticalFlow => FrameGenAlgorithm == 0;

    /// <summary>
    /// Both sides must exceed 0.005, so a 0.004-wide rect counts as no custom zone, and Sanitized
    /// then zeros it.
    /// </summary>
    [JsonIgnore]
    public bool HasCustomZone0 =>
        CustomExclusionW > 0.005f &&
        CustomExclusionH > 0.005f;

    /// <summary>Snapshot of the extra zones (1..3).</summary>
    public IReadOnlyList<ExclusionZoneSpec> ExtraZones()
    {
        var zones = new List<ExclusionZoneSpec>(3);
        // A stored count of 7 yields three zones and a negative count yields none. Fields past the
        // count are ignored, not cleared.
        var count = Math.Clamp(ExtraZoneCount, 0, 3);
        if (count >= 1) zones.Add(new ExclusionZoneSpec(Extra1X, Extra1Y, Extra1W, Extra1H, Extra1Shape, Extra1Feather));
        if (count >= 2) zones.Add(new ExclusionZoneSpec(Extra2X, Extra2Y, Extra2W, Extra2H, Extra2Shape, Extra2Feather));
        if (count >= 3) zones.Add(new ExclusionZoneSpec(Extra3X, Extra3Y, Extra3W, Extra3H, Extra3Shape, Extra3Feather));
        return zones;
    }

    public EnhancementUserState WithExtraZones(IReadOnlyList<ExclusionZoneSpec> zones)
    {
        // Indices past the list's end become an empty zone with a 0.012 feather. Zones beyond the
        // third are dropped, and each kept zone is re-clamped through ClampZone.
        ExclusionZoneSpec At(int i) => i < zones.Count
            ? ClampZone(zones[i].X, zones[i].Y, zones[i].W, zones[i].H, zones[i].Shape, zones[i].Feather)
            : new ExclusionZoneSpec(0, 0, 0, 0, 0, 0.012f);
        var z0 = At(0);
        var z1 = At(1);
        var z2 = At(2);
        // The count tracks the input list, capped at three, e.g. five zones store count 3 with the
        // first three zones.
        var count = Math.Clamp(zones.Count, 0, 3);
        return this with
        {
            ExtraZoneCount = count,
            Extra1X = z0.X, Extra1Y = z0.Y, Extra1W = z0.W, Extra1H = z0.H, Extra1Shape = z0.Shape, Extra1Feather = z0.Feather,
            Extra2X = z1.X, Extra2Y = z1.Y, Extra2W = z1.W, Extra2H = z1.H, Extra2Shape = z1.Shape, Extra2Feather = z1.Feather,
            Extra3X = z2.X, Extra3Y = z2.Y, Extra3W = z2.W, Extra3H = z2.H, Extra3Shape = z2.Shape, Extra3Feather = z2.Feather,
        };
    }

    /// <summary>
    /// The finiteness check comes first because Math.Clamp passes NaN through unchanged, so NaN
    /// would otherwise be persisted.
    /// </summary>
    private static float Unit(float v, float fallback) =>
        float.IsFinite(v) ? Math.Clamp(v, 0f, 1f) : fallback;

    private static float Range(float v, float min, float max, float fallback) =>
        float.IsFinite(v) ? Math.Clamp(v, min, max) : fallback;

    /// <summary>
    /// Normalizes untrusted (file/persisted) input. After this, no mode or
    /// numeric value can leave its allowed range.
    /// </summary>
    public EnhancementUserState Sanitized()
    {
        // The clamped rect is requested only when the zone is large enough. The rect fields below
        // take g's values only when g.Active is set, and are zero otherwise.
        var g = HasCustomZone0
            ? ClampDraggedExclusionRect(CustomExclusionX, CustomExclusionY, CustomExclusionW, CustomExclusionH)
            : default;
        // Out-of-range presets reset to 1, and a zone0 shape other than 1 becomes 0. The copy is
        // then passed through WithExtraZones with the zones read from the original, which have the
        // same values because the with block leaves them alone. This re-clamps each extra zone and
        // caps the count at three.
        return (this with
        {
            Version = CurrentVersion,
            Preset = Preset is >= 1 and <= 5
                ? Preset : 1,
            FrameGenAlgorithm = FrameGenAlgorithm != 0 ? 1 : 0,
            FrameGenMultiplier = Math.Clamp(FrameGenMultiplier, 2, 6),
            DuplicateFrameRemoval = Math.Clamp(DuplicateFrameRemoval, 0, 2),
            OutputFpsCap = Math.Clamp(OutputFpsCap, 0, 240),
            SrTarget = Enum.IsDefined(SrTarget) ? SrTarget : EnhancementSrTarget.Auto,
            SrEngineMode = Math.Clamp(SrEngineMode, 0, 2),
            RtxVsrQuality = Math.Clamp(RtxVsrQuality, 1, 4),
            AiDetailLevel = Math.Clamp(AiDetailLevel, 0, 4),
            DualPassMode = Math.Clamp(DualPassMode, 0, 2),
            DownscaleBackMode = Math.Clamp(DownscaleBackMode, 0, 2),
            CleanDenoise = Unit(CleanDenoise, 0.15f),
            CleanDeband = Unit(CleanDeband, 0.25f),
            CleanLayerCount = CleanLayerCount is >= 2 and <= 3 ? CleanLayerCount : 0,
            CleanLayer0Weight = Unit(CleanLayer0Weight, 1.0f),
            CleanLayer1Denoise = Unit(CleanLayer1Denoise, 0.12f),
            CleanLayer1Deband = Unit(CleanLayer1Deband, 0.2f),
            CleanLayer1Weight = Unit(CleanLayer1Weight, 0.6f),
            CleanLayer2Denoise = Unit(CleanLayer2Denoise, 0.08f),
            CleanLayer2Deband = Unit(CleanLayer2Deband, 0.15f),
            CleanLayer2Weight = Unit(CleanLayer2Weight, 0.5f),
            AaPlacement = Math.Clamp(AaPlacement, 0, 3),
            DetailSharpness = Unit(DetailSharpness, 0.35f),
            DetailAntiRinging = Unit(DetailAntiRinging, 0.75f),
            SecondPassSharpness = Unit(SecondPassSharpness, 0.24f),
            SecondPassAntiRinging = Unit(SecondPassAntiRinging, 0.8f),
            HudTextProtection = Unit(HudTextProtection, 0.55f),
            SkinProtection = Unit(SkinProtection, 0.4f),
            HdrInputMode = HdrInputMode != 0 ? 1 : 0,
            HdrPeakNits = Range(HdrPeakNits, 200f, 4000f, 1000f),
            HdrExposure = Range(HdrExposure, -1f, 1f, 0f),
            PictureAutoAmount = Unit(PictureAutoAmount, 0.6f),
            ShadowLift = Range(ShadowLift, -0.5f, 0.5f, 0f),
            HighlightProtect = Unit(HighlightProtect, 0.35f),
            Clarity = Range(Clarity, -0.5f, 0.5f, 0.12f),
            Vibrance = Range(Vibrance, -0.5f, 0.5f, 0.08f),
            ChromaKeep = Unit(ChromaKeep, 0.5f),
            HueShift = Range(HueShift, -0.25f, 0.25f, 0f),
            NeutralBalance = Unit(NeutralBalance, 0.35f),
            LumaKeep = Unit(LumaKeep, 0.25f),
            LocalCompression = Unit(LocalCompression, 0.3f),
            TemporalStability = Unit(TemporalStability, 0.25f),
            StrengthMix = Range(StrengthMix, 0f, 2f, 1f),
            ExclusionPreset = ExclusionPreset is >= 1 and <= 4
                ? ExclusionPreset : 1,
            CustomExclusionX = g.Active ? g.X : 0f,
            CustomExclusionY = g.Active ? g.Y : 0f,
            CustomExclusionW = g.Active ? g.W : 0f,
            CustomExclusionH = g.Active ? g.H : 0f,
            Zone0Shape = Zone0Shape == 1 ? 1 : 0,
            Zone0Feather = Range(Zone0Feather, 0.002f, 0.05f, 0.012f),
            CompareMode = Math.Clamp(CompareMode, 0, 4),
            SplitPosition = Range(SplitPosition, 0.1f, 0.9f, 0.5f),
            RotationQuarterTurns = ((RotationQuarterTurns % 4) + 4) % 4,
            GpuPriorityLevel = Math.Clamp(GpuPriorityLevel, 0, 2),
            DisplaySyncMode = Math.Clamp(DisplaySyncMode, 0, 1),
        }).WithExtraZones(ExtraZones());
    }

    /// <summary>
    /// Writes the state exactly as it stands without sanitizing it, so Sanitized only takes effect
    /// on the read path.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, JsonOptions);

    public static EnhancementUserState? TryParse(string? json)
    {
        // Null, empty or whitespace text returns null without reaching the parser.
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            // The literal "null" deserializes to null, which `?.` passes on unchanged, and every
            // non-null result is sanitized. Malformed JSON, unsupported shapes and argument errors
            // all return null; any other exception propagates.
            return JsonSerializer.Deserialize<EnhancementUserState>(json, JsonOptions)?.Sanitized();
        }
        catch (JsonException) { return null; }
        catch (NotSupportedException) { return null; }
        catch (ArgumentException) { return null; }
    }
}

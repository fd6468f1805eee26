/*
 * Holds a flat set of enhancement settings as public int and float fields in a mutable record
 * struct, with no logic of its own. Two instances compare equal only when every field matches,
 * because the record struct's equality covers all of them.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Being a struct, each assignment or pass by value copies every field, and a default instance
/// leaves every int and float at zero.
/// </summary>
public record struct EnhancementEngineBase
{
    public int Enabled;
    public int Preset;
    public int ResolutionMode;
    public int DualPassMode;
    public int HdrInputMode;
    public int AaPlacement;
    public int CompareMode;
    public int RotationQuarterTurns;
    public int ColorEncoding;
    public float SplitPosition;
    public float CleanDenoise;
    public float CleanDeband;
    public int CleanFxaa;
    public float DetailSharpness;
    public float DetailAntiRinging;
    public float HudTextProtection;
    public float SkinProtection;
    public int PictureEnabled;
    public int PictureAutomatic;
    public float PictureAutoAmount;
    public float PictureStrengthMix;
    public float ShadowLift;
    public float HighlightProtect;
    public float Clarity;
    public float Vibrance;
    public float ChromaKeep;
    public float HueShift;
    public float NeutralBalance;
    public float LumaKeep;
    public float LocalCompression;
    public float TemporalStability;
    /// <summary>
    /// Nothing here links this count to the three fixed layer field groups below, so any limit must
    /// be kept by the code that reads them.
    /// </summary>
    public int CleanLayerCount;
    public float CleanLayer0Denoise;
    public float CleanLayer0Deband;
    public float CleanLayer0Weight;
    public float CleanLayer1Denoise;
    public float CleanLayer1Deband;
    public float CleanLayer1Weight;
    public float CleanLayer2Denoise;
    public float CleanLayer2Deband;
    public float CleanLayer2Weight;
    public int SecondPassDetailEnabled;
    public float SecondPassSharpness;
    public float SecondPassAntiRinging;
    public int FrameGenMode;
    public int ExclusionZonePreset;
    public int ShowExclusionOutline;
    /// <summary>
    /// No range or ordering is enforced on these four values. The struct stores whatever is
    /// assigned.
    /// </summary>
    public float CustomExclusionX;
    public float CustomExclusionY;
    public float CustomExclusionW;
    public float CustomExclusionH;
}

/*
 * A versioned, immutable set of beauty settings that checks and clamps its values, scales them by
 * one strength, and grades a pixel's tone under a mask, with a fixed list of named presets built
 * from it. Normalize feeds Scale and ApplyTone, so out-of-range values are clamped and non-finite
 * ones zeroed before use.
 */
namespace SelvoNor.CoreLogic;

public sealed record PortraitBeautyRecipeV2
{
    public const int CurrentVersion = 2;
    public int Version { get; init; } = CurrentVersion;
    public float Smoothing { get; init; }
    public float Lift { get; init; }
    public float Warmth { get; init; }
    public float Contrast { get; init; }
    public float Rosiness { get; init; }
    public float SlimFace { get; init; }
    public float Jaw { get; init; }
    public float EyeSize { get; init; }
    /// <summary>
    /// Only checks: the version must match exactly and every value must be finite and in range.
    /// </summary>
    public bool IsValid => Version == CurrentVersion && InRange(Smoothing, 0, .6f) && InRange(Lift, 0, 1)
        && InRange(Warmth, -1, 1) && InRange(Contrast, -1, 1) && InRange(Rosiness, 0, 1)
        && InRange(SlimFace, 0, 1) && InRange(Jaw, 0, 1) && InRange(EyeSize, 0, 1);
    /// <summary>
    /// Only tone settings count, so SlimFace, Jaw or EyeSize alone leave this false.
    /// </summary>
    public bool Enabled => IsValid && (Smoothing > 0 || Lift > 0 || Warmth != 0 || Contrast != 0 || Rosiness > 0);
    /// <summary>
    /// The new record takes the default Version, so normalizing also resets it to CurrentVersion.
    /// </summary>
    public PortraitBeautyRecipeV2 Normalize() => new()
    {
        Smoothing = Clamp(Smoothing, 0, .6f), Lift = Clamp(Lift, 0, 1), Warmth = Clamp(Warmth, -1, 1),
        Contrast = Clamp(Contrast, -1, 1), Rosiness = Clamp(Rosiness, 0, 1),
        SlimFace = Clamp(SlimFace, 0, 1), Jaw = Clamp(Jaw, 0, 1), EyeSize = Clamp(EyeSize, 0, 1)
    };
    public PortraitBeautyRecipeV2 Scale(float value)
    {
        // Example: 0.5 halves every field, so Warmth -0.2 becomes -0.1.
        float v = Clamp(value,0,1); var r = Normalize();
        return r with { Smoothing = r.Smoothing*v, Lift=r.Lift*v, Warmth=r.Warmth*v, Contrast=r.Contrast*v, Rosiness=r.Rosiness*v, SlimFace=r.SlimFace*v, Jaw=r.Jaw*v, EyeSize=r.EyeSize*v };
    }
    public (float R,float G,float B) ApplyTone(float red, float green, float blue, float mask)
    {
        var r = Normalize(); float m = Clamp(mask,0,1);
        // warmSign is 1 for red, 0 for green and -1 for blue, so warmth raises red, lowers blue
        // and leaves green alone.
        return (Grade(red,m,r,1), Grade(green,m,r,0), Grade(blue,m,r,-1));
    }
    /// <summary>
    /// Example: v .5, mask 1, Lift 1 adds .5*.14 = .07; rosiness adds .035 to red and takes .01
    /// from green and blue.
    /// </summary>
    static float Grade(float v,float m,PortraitBeautyRecipeV2 r,float warmSign)=>Math.Clamp(v + (1-v)*r.Lift*m*.14f + r.Warmth*m*.04f*warmSign + (v-.5f)*r.Contrast*m*.18f + r.Rosiness*m*(warmSign>.5f?.035f:-.01f),0,1);
    static bool InRange(float value,float min,float max)=>float.IsFinite(value)&&value>=min&&value<=max;
    /// <summary>
    /// Non-finite input becomes 0 rather than a bound.
    /// </summary>
    static float Clamp(float value,float min,float max)=>float.IsFinite(value)?Math.Clamp(value,min,max):0;
}
public sealed record PortraitBeautyPresetV2(string Id, string ResourceKey, PortraitBeautyRecipeV2 Recipe);
public static class PortraitBeautyPresetsV2
{
    /// <summary>
    /// Smoothing is given on a 0..1 scale and multiplied by .6, so "soft" .80 becomes .48, inside
    /// the .6 limit.
    /// </summary>
    static PortraitBeautyPresetV2 Preset(string id,string resourceKey,float androidSmoothing,float lift,float warmth,float contrast,float rosiness) =>
        new(id,resourceKey,new() { Smoothing=androidSmoothing*.6f, Lift=lift, Warmth=warmth, Contrast=contrast, Rosiness=rosiness });
    public static IReadOnlyList<PortraitBeautyPresetV2> All { get; } =
    [
        Preset("natural","beauty/natural",.35f,.10f,0,0,0), Preset("soft","beauty/soft",.80f,.18f,0,0,0),
        Preset("clear","beauty/clear",.55f,.40f,-.08f,0,0), Preset("warm","beauty/warm",.40f,.10f,.25f,0,0),
        Preset("low-light","beauty/low_light",.65f,.35f,.05f,0,0), Preset("outdoor","beauty/outdoor",.25f,.08f,-.15f,0,0),
        Preset("rosy","beauty/rosy",.40f,.15f,.08f,.10f,.55f), Preset("soft-light","beauty/soft_light",.55f,.25f,0,-.35f,.12f)
    ];
    public static PortraitBeautyPresetV2 Natural => All[0];
    /// <summary>
    /// The match is ordinal and case-sensitive; a null or unknown id yields null.
    /// </summary>
    public static PortraitBeautyPresetV2? Find(string? id) => All.FirstOrDefault(value => string.Equals(value.Id,id,StringComparison.Ordinal));
}

using System;
using System.Linq;
using SelvoNor.CoreLogic;

namespace SelvoNor.Studio;

/// <summary>
/// One source of a retained scene: its slot, input identity, layout, crop, transform and picture
/// effects. Id is the source's runtime identity, shared by every scene that shows the same input.
/// </summary>
internal sealed record StudioSceneLayer
{
    /// <summary>The fixed runtime id of the Primary (slot 0) in every scene.</summary>
    internal static readonly Guid PrimaryId = new("00000000-0000-0000-0000-000000000001");

    public Guid Id { get; init; } = Guid.NewGuid();
    public int Source { get; init; }
    public StudioSourceKind Kind { get; init; }
    public string Identity { get; init; } = "";
    public string Name { get; init; } = "";
    public bool Locked { get; init; }
    public bool Visible { get; init; } = true;
    public bool? IsLayoutPrimary { get; init; }
    public StudioLayout Layout { get; init; } = StudioLayout.Default(0);
    public StudioFit Fit { get; init; }
    public bool Stretched { get; init; }
    public float CropX { get; init; }
    public float CropY { get; init; }
    public float CropWidth { get; init; } = 1;
    public float CropHeight { get; init; } = 1;
    public bool Mirrored { get; init; }
    public bool? MirrorOverrideSet { get; init; }
    public bool VerticallyMirrored { get; init; }
    public int QuarterTurns { get; init; }
    public bool VideoLoops { get; init; } = true;
    public float AudioGain { get; init; } = 1;
    public bool AudioMuted { get; init; }
    public StudioPrimaryAdjustments? PrimaryAdjustments { get; init; }
    public StudioPictureLook? Look { get; init; }
    public float BeautyAmount { get; init; }
    public PortraitBeautyRecipeV2? BeautyRecipe { get; init; }

    internal Guid RuntimeId => Id;

    /// <summary>The shown share of the source picture, for resize gestures.</summary>
    internal StudioPictureDimensions PictureDimensions => new(CropWidth, CropHeight, Stretched);

    /// <summary>The stored recipe, or a smoothing-only recipe built from BeautyAmount.</summary>
    internal PortraitBeautyRecipeV2 EffectiveBeautyRecipe => BeautyRecipe ?? new() { Smoothing = BeautyAmount };

    /// <summary>The picture's beauty recipe is the one of the built-in preset <paramref name="presetId"/>.</summary>
    internal bool MatchesPortraitBeautyPreset(string presetId) =>
        PortraitBeautyPresetsV2.Find(presetId) is { } preset &&
        EffectiveBeautyRecipe.Normalize() == preset.Recipe.Normalize();

    /// <summary>
    /// Transform bits handed to native code: 1 horizontal mirror, 2 vertical mirror, 4 stretch,
    /// quarter turns in bits 3 and 4.
    /// </summary>
    internal int TransformFlags => (Mirrored ? 1 : 0) | (VerticallyMirrored ? 2 : 0) | (Stretched ? 4 : 0) | (QuarterTurns & 3) << 3;

    public bool IsValid =>
        Id != Guid.Empty &&
        Source is >= 0 and < 8 &&
        Enum.IsDefined(Kind) &&
        (Source == 0) == (Kind == StudioSourceKind.Primary) &&
        Identity is not null && Identity.Length <= 1024 && !Identity.Any(char.IsControl) &&
        Name is not null && Name.Length <= 128 && !Name.Any(char.IsControl) &&
        Layout.IsValid &&
        float.IsFinite(CropX) && float.IsFinite(CropY) && float.IsFinite(CropWidth) && float.IsFinite(CropHeight) &&
        CropX >= 0 && CropY >= 0 && CropWidth > 0 && CropHeight > 0 &&
        CropX + CropWidth <= 1.001f && CropY + CropHeight <= 1.001f &&
        QuarterTurns is >= 0 and < 4 &&
        float.IsFinite(AudioGain) && AudioGain is >= 0 and <= 4 &&
        (PrimaryAdjustments is null || PrimaryAdjustments.IsValid) &&
        (Look is null || Look.IsValid) &&
        float.IsFinite(BeautyAmount) && BeautyAmount is >= 0 and <= 0.6f &&
        (BeautyRecipe is null || BeautyRecipe.IsValid);
}

/// <summary>Slot numbers of a scene; slot 0 holds the Primary camera picture.</summary>
internal static class StudioSceneSource
{
    internal const int Camera = 0;
}

/// <summary>The input that currently feeds a source slot.</summary>
internal sealed record StudioSourceRuntime(StudioSourceKind Kind, string Identity, ulong Epoch, Guid SourceId)
{
    /// <summary>This input feeds <paramref name="layer"/>: same kind, identity and source id.</summary>
    internal bool Matches(StudioSceneLayer layer) =>
        layer.Kind == Kind && layer.RuntimeId == SourceId &&
        string.Equals(layer.Identity, Identity, StringComparison.Ordinal);
}

/// <summary>
/// A replay event time pinned to the media generation of the replay buffer; a cleared buffer
/// stales every earlier lease. The default lease (generation 0) is never valid.
/// </summary>
internal readonly record struct StudioReplayMediaLease(ulong Generation, long EventMediaTimeUs)
{
    internal bool IsValid => Generation != 0 && EventMediaTimeUs >= 0;
}

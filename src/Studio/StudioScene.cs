using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace SelvoNor.Studio;
// Retained scene schema: every Studio Source is a validated layer; exactly one primary.
// Studio v5 deliberately retains the proven v4 scene schema.
internal sealed record StudioScene
{
    public int Version { get; init; } = 4;
    public string Name { get; init; } = "Default";
    public StudioSceneLayer[] Layers { get; init; } = [
        new() { Id = StudioSceneLayer.PrimaryId, Source = 0, Kind = StudioSourceKind.Primary, Locked = true, Name = "Primary" }];
    public bool IsValid => Version == 4
        && Name is not null && Layers is not null
        && Name.Length <= 128
        && !Name.Any(char.IsControl)
        && Layers.Length is >= 1 and <= 8
        && Layers.All(layer => layer is not null && layer.IsValid)
        && Layers.Count(layer => layer.Source == 0) == 1
        && Layers.Count(layer => layer.IsLayoutPrimary == true) <= 1
        && Layers.Select(layer => layer.Source).Distinct().Count() == Layers.Length
        && Layers.Select(layer => layer.RuntimeId).Distinct().Count() == Layers.Length;

    // Primary-only adoptions leave every other layer untouched. They inherit
    // the legacy mirror only when the scene has never chosen an explicit
    // override.
    internal StudioScene AdoptWorkspacePrimary(
        string identity,
        string name,
        bool currentIsLink,
        bool currentIsHealthy,
        bool mirrored,
        bool seedEmptyPrimary)
    {
        if (!currentIsHealthy || string.IsNullOrWhiteSpace(identity)) return this;
        // Single throws unless exactly one layer has Source 0; a valid scene always has one.
        var primary = Layers.Single(layer => layer.Source == 0);
        var replacesExisting = string.Equals(
            primary.Identity, identity, StringComparison.Ordinal);
        var sessionContinuation = currentIsLink
            || primary.Identity.StartsWith(
                "pririlia-link-session:", StringComparison.Ordinal);
        var emptySessionAdoption = seedEmptyPrimary
            && string.IsNullOrWhiteSpace(primary.Identity);
        // Adoption proceeds only for the same identity, a Link session, or seeding an empty
        // Primary; anything else keeps the scene as is.
        if (!replacesExisting && !sessionContinuation && !emptySessionAdoption) return this;
        var replacement = primary with { Identity = identity, Name = name };
        // Both null (pre-override records) and false take the incoming mirror value; only an
        // explicit true override keeps the layer's own setting.
        if (primary.MirrorOverrideSet != true)
        {
            replacement = replacement with
            {
                Mirrored = mirrored,
                MirrorOverrideSet = false,
            };
        }
        // Record equality lets an adoption that changes nothing return the same instance instead
        // of a fresh copy.
        if (replacement == primary) return this;
        return this with
        {
            Layers = Layers.Select(layer => layer.Source == 0 ? replacement : layer).ToArray(),
        };
    }

    // Records that predate MirrorOverrideSet carry no override state. When that
    // exact Primary has no override recorded, bind it to the restored global
    // value without marking a new explicit decision.
    internal StudioScene AlignLegacyPrimaryMirror(string identity, bool mirrored)
    {
        if (string.IsNullOrWhiteSpace(identity)) return this;
        var layers = Layers.Select(layer =>
        {
            if (layer.Source != 0 || layer.Kind != StudioSourceKind.Primary) return layer;
            // Any recorded override state, true or false, is left alone; only null marks a legacy
            // record.
            if (layer.MirrorOverrideSet.HasValue) return layer;
            // Unlike adoption, this match ignores case.
            if (!string.Equals(
                layer.Identity, identity, StringComparison.OrdinalIgnoreCase))
            {
                return layer;
            }
            return layer with
            {
                Mirrored = mirrored,
                MirrorOverrideSet = false,
            };
        }).ToArray();
        return this with { Layers = layers };
    }

    /// <summary>
    /// The layers array is duplicated so later edits to the copy's array leave this scene's array
    /// intact, though the layer records themselves are shared.
    /// </summary>
    public StudioScene Copy() => this with { Layers = Layers.ToArray() };
    public static StudioScene Decode(string value)
    {
        // The length bound runs before deserialising, so oversized input is rejected without
        // parsing.
        if (value.Length > 32768)
            throw new ArgumentException("Scene exceeds its bounded schema.");
        var scene = (JsonSerializer.Deserialize<StudioScene>(value) ??
            throw new ArgumentException("Invalid scene.")).Upgrade();
        if (!scene.IsValid) throw new ArgumentException("Invalid scene.");
        return scene.Copy();
    }
    public string Encode()
    {
        if (!IsValid) throw new ArgumentException("Invalid scene.");
        return JsonSerializer.Serialize(this);
    }
    internal StudioScene Upgrade()
    {
        // v5 scene content remains v4; the workspace envelope is v5.
        if (Version is not 1 and not 2 and not 3) return this;
        return this with { Version = 4 };
    }
}

internal static class StudioSingleLinkProgramScene
{
    // Single Link mode is built from the retained Studio v4 scene type. The
    // Primary is kept as a hidden latent layer with its adjustments, look and
    // beauty reset; the Link layer becomes the visible layout primary.
    internal static StudioScene Create(
        StudioSceneLayer primary,
        StudioSceneLayer link)
    {
        ArgumentNullException.ThrowIfNull(primary);
        ArgumentNullException.ThrowIfNull(link);
        // The Primary must sit at Source 0 so the built scene has its single Source-0 layer.
        if (primary.Source != 0 || primary.Kind != StudioSourceKind.Primary ||
            !primary.IsValid)
        {
            throw new ArgumentException(
                "A valid primary descriptor is required.", nameof(primary));
        }
        // A positive Source keeps the Link distinct from the Primary, as IsValid requires unique
        // sources.
        if (link.Source <= 0 || link.Kind != StudioSourceKind.Link ||
            !link.IsValid)
        {
            throw new ArgumentException(
                "A valid auxiliary Link descriptor is required.", nameof(link));
        }
        // Clearing IsLayoutPrimary keeps the layout-primary count at one once the Link claims it.
        var retainedPrimary = primary with
        {
            Visible = false,
            IsLayoutPrimary = null,
            PrimaryAdjustments = new StudioPrimaryAdjustments(0f, 1f, 1f),
            // A latent Primary must not retain a former Link's effects.
            Look = null,
            BeautyAmount = 0f,
            BeautyRecipe = null,
        };
        var program = link with
        {
            Visible = true,
            IsLayoutPrimary = true,
            // Default mode presents the fitted full-source canvas.
            Layout = new StudioLayout(0, 0, 1, 1, 1),
        };
        var scene = new StudioScene
        {
            Name = "Single PRIRILIA Link",
            Layers = [retainedPrimary, program],
        };
        // The combined scene is checked as a whole too, since per-layer checks miss clashes such
        // as a duplicate RuntimeId.
        if (!scene.IsValid)
            throw new ArgumentException("The Single View Link scene is invalid.");
        return scene;
    }
}

internal sealed record StudioSceneEditorCheckpoint(
    StudioScene Draft, StudioScene Applied, StudioScene[] Undo, StudioScene[] Redo);

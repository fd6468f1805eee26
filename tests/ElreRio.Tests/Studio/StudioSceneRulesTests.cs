/*
 * Checks the rules beneath the director's scene commands. StudioLayout rectangles are tested under
 * edge and corner resizes and percent edits, and a scene's primary is tested as it adopts the
 * workspace camera. It also covers building a single-link program scene, resolving the
 * main-picture replay target from the layout primary, and the encoder fault gate. Primary copies
 * the default scene's first layer under a chosen identity; Link builds a link-kind layer in a
 * given slot.
 */
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

/// <summary>Rules the director's scene commands rest on: layout gestures, primary adoption, main-picture replay target.</summary>
public class StudioSceneRulesTests
{
    private static StudioSceneLayer Primary(string identity = "cam-a") => new StudioScene().Layers[0] with { Identity = identity };

    private static StudioSceneLayer Link(int slot) => new()
    {
        Source = slot, Kind = StudioSourceKind.Link, Identity = "pririlia-link-session:1", Name = "Phone",
        Layout = StudioLayout.Default(slot)
    };

    [Fact]
    public void Resize_from_the_left_edge_keeps_the_right_edge_and_stays_in_the_frame()
    {
        var layout = new StudioLayout(0.5f, 0.5f, 0.25f, 0.25f);
        // Dragging the left edge (-1 on x) by -0.8 would put X at 0.5 - 0.8 = -0.3. Resize clamps
        // X to 0 and holds the right edge at 0.5 + 0.25 = 0.75, so the width grows to 0.75.
        var grown = layout.Resize(-0.8f, 0, -1, 0, keepAspect: false);
        Assert.Equal(0f, grown.X, 4);
        Assert.Equal(0.75f, grown.X + grown.Width, 4);
        Assert.True(grown.IsValid);
    }

    [Fact]
    public void Corner_resize_with_aspect_lock_scales_both_sides_alike()
    {
        var layout = new StudioLayout(0.1f, 0.1f, 0.4f, 0.2f);
        // The ratio is 0.4 / 0.2 = 2. Dragging the bottom-right corner by 0.2 in x makes the width
        // 0.6, and the aspect lock sets the height to 0.3 instead of 0.2 + 0.01 = 0.21.
        var grown = layout.Resize(0.2f, 0.01f, 1, 1, keepAspect: true);
        Assert.Equal(2f, grown.Width / grown.Height, 3);
        Assert.Equal(0.6f, grown.Width, 4);
    }

    [Fact]
    public void Percent_edit_clamps_position_to_keep_the_picture_inside()
    {
        var layout = new StudioLayout(0.1f, 0.1f, 0.5f, 0.5f);
        // Field 0 is X: 90 percent would push a 0.5-wide picture past the frame, so X clamps to 1
        // - 0.5 = 0.5. Field 2 is width: 100 percent from X 0.1 clamps to 0.9. Field 4 throws.
        Assert.Equal(0.5f, layout.SetPercent(0, 90).X, 4);
        Assert.Equal(0.9f, layout.SetPercent(2, 100).Width, 4);
        Assert.Throws<ArgumentException>(() => layout.SetPercent(4, 10));
    }

    [Fact]
    public void Primary_adoption_takes_the_incoming_mirror_unless_the_layer_overrides_it()
    {
        var scene = new StudioScene { Layers = [Primary() with { Mirrored = false }] };
        // The layer has no mirror override, so adoption takes the incoming mirrored = true and
        // leaves MirrorOverrideSet false.
        var adopted = scene.AdoptWorkspacePrimary("cam-a", "Camera A", false, true, mirrored: true, seedEmptyPrimary: false);
        Assert.True(adopted.Layers[0].Mirrored);
        Assert.False(adopted.Layers[0].MirrorOverrideSet);

        var overridden = new StudioScene { Layers = [Primary() with { Mirrored = false, MirrorOverrideSet = true }] };
        // With the override set, the layer keeps its own mirror flag but still takes the incoming
        // name.
        var kept = overridden.AdoptWorkspacePrimary("cam-a", "Camera A", false, true, true, false).Layers[0];
        Assert.False(kept.Mirrored);
        Assert.Equal("Camera A", kept.Name);
        // An adoption that changes nothing keeps the very same scene.
        Assert.Same(overridden, overridden.AdoptWorkspacePrimary("cam-a", "Primary", false, true, true, false));
    }

    [Fact]
    public void Primary_adoption_leaves_another_camera_alone_unless_seeding_an_empty_primary()
    {
        var scene = new StudioScene { Layers = [Primary()] };
        // The incoming cam-b differs from the primary's cam-a, so even with seeding on, the same
        // scene instance comes back; the next line shows that a primary with an empty identity is
        // seeded.
        Assert.Same(scene, scene.AdoptWorkspacePrimary("cam-b", "B", false, true, false, seedEmptyPrimary: true));
        var empty = new StudioScene { Layers = [Primary("")] };
        Assert.Equal("cam-b", empty.AdoptWorkspacePrimary("cam-b", "B", false, true, false, seedEmptyPrimary: true).Layers[0].Identity);
        // Matching identity with currentIsHealthy false also returns the scene unchanged.
        Assert.Same(scene, scene.AdoptWorkspacePrimary("cam-a", "A", false, currentIsHealthy: false, false, false));
    }

    [Fact]
    public void Single_link_scene_hides_the_primary_and_puts_the_link_full_frame()
    {
        var primary = Primary() with { Look = new StudioPictureLook("warm"), BeautyAmount = 0.3f };
        // Create hides the primary and drops its look and beauty amount, and it makes the link the
        // layout primary with the full-frame layout checked below.
        var scene = StudioSingleLinkProgramScene.Create(primary, Link(1));

        var hidden = scene.Layers.Single(layer => layer.Source == 0);
        Assert.False(hidden.Visible);
        Assert.Null(hidden.Look);
        Assert.Equal(0f, hidden.BeautyAmount);
        var program = scene.Layers.Single(layer => layer.Source == 1);
        Assert.True(program.IsLayoutPrimary);
        Assert.Equal(new StudioLayout(0, 0, 1, 1, 1), program.Layout);
        // Create refuses a first layer that is a link rather than the primary.
        Assert.Throws<ArgumentException>(() => StudioSingleLinkProgramScene.Create(Link(1), Link(2)));
    }

    [Fact]
    public void Main_picture_replay_follows_the_layout_primary_and_needs_its_live_runtime()
    {
        var link = Link(2) with { IsLayoutPrimary = true };
        var scene = new StudioScene { Layers = [Primary(), link] };
        var generation = new StudioReplayTargetGeneration(1, 1, 1);
        // The owner ties source 2 to the link's identity and RuntimeId. Giving it a fresh
        // RuntimeId, as below, is enough to stop the match.
        var owner = new StudioReplaySourceOwner(2, StudioSourceKind.Link, link.Identity, link.RuntimeId, 7);

        // The visible layout primary, here the link at source 2, becomes the main picture. The
        // owner and output layer come back in selection, and the admission built from it reports a
        // target owner.
        Assert.True(StudioReplayTargetPolicy.TryResolveMainPicture(scene, generation, [owner], out var selection));
        Assert.Equal(2, selection!.Owner.Source);
        Assert.Equal(3, selection.Owner.AudioTrack);
        Assert.Equal(new StudioLayout(0, 0, 1, 1, 1), selection.OutputLayer.Layout);
        Assert.True(new StudioReplayStartAdmission(StudioReplayTarget.MainPicture, selection).HasTargetOwner);

        var stale = owner with { RuntimeId = Guid.NewGuid() };
        Assert.False(StudioReplayTargetPolicy.TryResolveMainPicture(scene, generation, [stale], out _));
        var hidden = scene with { Layers = [scene.Layers[0], link with { Visible = false }] };
        // Hiding the layout primary leaves no main picture to resolve.
        Assert.False(StudioReplayTargetPolicy.TryResolveMainPicture(hidden, generation, [owner], out _));
    }

    [Fact]
    public void Encoder_fault_latches_until_a_fully_confirmed_fresh_preview()
    {
        var gate = new StudioEncoderRecoveryGate();
        // A retirement whose action returns is confirmed and leaves no fault; the next one throws,
        // which makes it unconfirmed and latches IsFaulted.
        Assert.True(gate.AttemptRetirement(() => 0).Confirmed);
        Assert.False(gate.IsFaulted);
        var failed = gate.AttemptRetirement(() => throw new InvalidOperationException());
        Assert.False(failed.Confirmed);
        Assert.True(gate.IsFaulted);
        // A confirmation with outputOwnership still true fails and keeps the fault; the same call
        // with it false clears the fault.
        Assert.False(gate.ConfirmFreshPreview(true, true, true, outputOwnership: true, false));
        Assert.True(gate.IsFaulted);
        Assert.True(gate.ConfirmFreshPreview(true, true, true, false, false));
        Assert.False(gate.IsFaulted);
    }
}

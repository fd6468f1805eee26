/*
 * Exercises the director's draft scene editor and the picture capacity check. A fresh editor's
 * draft already holds the primary at source 0; edits add, move, undo and redo layers, and
 * templates rewrite their layouts. StudioCapacity then decides whether a scene's picture count
 * fits a given allowance. Camera builds a camera layer whose slot, identity, name and default
 * layout all come from one number.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

/// <summary>The director draft: undo/redo of scene edits, the primary's place, templates and the picture quota.</summary>
public class StudioSceneEditorTests
{
    private static StudioSceneLayer Camera(int slot) => new()
    {
        Source = slot, Kind = StudioSourceKind.Camera, Identity = "cam-" + slot, Name = "Cam " + slot,
        Layout = StudioLayout.Default(slot)
    };

    [Fact]
    public void Draft_edits_undo_and_redo_and_a_new_edit_drops_redo()
    {
        // The draft starts with the primary at source 0, so after two Adds the sources read 0, 1,
        // 2.
        var editor = new StudioSceneEditor();
        editor.Add(Camera(1));
        editor.Add(Camera(2));

        editor.Undo();
        Assert.Equal([0, 1], editor.Draft.Layers.Select(layer => layer.Source));
        editor.Redo();
        Assert.Equal([0, 1, 2], editor.Draft.Layers.Select(layer => layer.Source));
        editor.Undo();
        // After the undo the draft is [0, 1]. Moving index 1 back by one gives [1, 0], and because
        // this is a new edit it discards the undone Add, so CanRedo turns false.
        editor.Move(1, -1);

        Assert.False(editor.CanRedo);
        Assert.Equal([1, 0], editor.Draft.Layers.Select(layer => layer.Source));
        Assert.True(editor.HasChanges);
        // CommitApplied takes the current draft as the applied one, so HasChanges is false until
        // the next edit.
        editor.CommitApplied();
        Assert.False(editor.HasChanges);
    }

    [Fact]
    public void The_primary_cannot_be_removed_and_fill_selected_puts_one_layer_full_frame()
    {
        var editor = new StudioSceneEditor();
        editor.Add(Camera(1));

        // Index 0 holds the primary, which Remove refuses with ArgumentException.
        Assert.Throws<ArgumentException>(() => editor.Remove(0));
        editor.Template(StudioTemplate.FillSelected, selectedSource: 1);

        var layer = editor.Draft.Layers.Single(item => item.Source == 1);
        Assert.Equal(new StudioLayout(0, 0, 1, 1), layer.Layout);
        Assert.True(layer.Visible);
        Assert.Equal(StudioLayout.Default(0), editor.Draft.Layers.Single(item => item.Source == 0).Layout);
    }

    [Fact]
    public void Grid_template_lays_three_layers_out_in_rows()
    {
        var editor = new StudioSceneEditor();
        editor.Add(Camera(1));
        editor.Add(Camera(2));

        editor.Template(StudioTemplate.Grid);

        // With three layers, slot 0 takes the top-left quarter and the third layer spans the full
        // width of the bottom half (y 0.5, height 0.5).
        Assert.Equal(new StudioLayout(0, 0, .5f, .5f), editor.Draft.Layers.Single(item => item.Source == 0).Layout);
        Assert.Equal(new StudioLayout(0, .5f, 1, .5f), editor.Draft.Layers.Single(item => item.Source == 2).Layout);
    }

    [Fact]
    public void A_scene_with_more_pictures_than_the_allowance_is_not_admitted()
    {
        var scene = new StudioScene { Layers = [new StudioScene().Layers[0], Camera(1), Camera(2)] };

        // The same three-picture scene is refused by the non-full legacy allowance, admitted by
        // the full one, and refused by the unavailable one.
        Assert.False(StudioCapacity.Admits(scene, WindowsCreationAllowance.Legacy(fullPro: false)));
        Assert.True(StudioCapacity.Admits(scene, WindowsCreationAllowance.Legacy(fullPro: true)));
        Assert.False(StudioCapacity.Admits(scene, WindowsCreationAllowance.UnavailableV2));
    }
}

/*
 * Checks the studio window's rules without WinUI by calling the geometry, scene, phone-scope,
 * preset and audio helpers directly, with Picture building the layers they act on. Two tests reach
 * into StudioWindow itself. One makes an instance without running its constructor, fills its
 * private mixer fields by reflection and then invokes ConfigureListen. The other rewrites four
 * keys of the shared AppSettings.Instance and puts each one back in a finally block, so other
 * tests see the settings unchanged.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

/// <summary>The studio window's rules that run without WinUI: crop and picture geometry, scene selection, phone control scope, mixer state.</summary>
public class StudioWindowRulesTests
{
    /// <summary>
    /// Builds a layer whose Source, Identity and Name all come from slot, with StudioLayout.Default
    /// for that slot. Kind is Image unless a caller asks for another kind, as the tests do with
    /// Link.
    /// </summary>
    private static StudioSceneLayer Picture(int slot, StudioSourceKind kind = StudioSourceKind.Image) => new()
    {
        Source = slot, Kind = kind, Identity = "pic-" + slot, Name = "Pic " + slot, Layout = StudioLayout.Default(slot)
    };

    [Fact]
    public void Crop_edges_move_alone_and_always_leave_one_percent_of_the_source()
    {
        // Moving edge 0 to .3 sets CropX to .3 and shrinks the width to .7, so the opposite edge
        // stays at 1 and the vertical crop is untouched.
        var layer = StudioPictureGeometry.Crop(Picture(1), 0, .3);
        Assert.Equal((.3f, .7f, 0f, 1f), (layer.CropX, layer.CropWidth, layer.CropY, layer.CropHeight));

        // Edge 1 moves alone: CropX stays at .3 while the width drops to the .01 floor instead of
        // reaching zero, so the layer remains valid.
        layer = StudioPictureGeometry.Crop(layer, 1, .9);
        Assert.Equal(.3f, layer.CropX);
        Assert.Equal(.01f, layer.CropWidth, 4);
        Assert.True(layer.IsValid);

        // Edge 3 changes only the vertical span: CropY stays 0 and the height becomes .75.
        layer = StudioPictureGeometry.Crop(layer, 3, .25);
        Assert.Equal((0f, .75f), (layer.CropY, layer.CropHeight));
    }

    [Fact]
    public void Moves_stay_in_the_frame_and_only_unstretched_pictures_keep_their_shape_on_corner_drags()
    {
        // The .4-wide picture is kept inside the frame. X would reach .8 but stops at .6, since .6
        // + .4 = 1, and Y would reach -.4 but stops at 0.
        var start = new StudioLayout(.5f, .5f, .4f, .2f);
        Assert.Equal(new StudioLayout(.6f, 0f, .4f, .2f), StudioPictureGeometry.Move(start, .3f, -.9f).Geometry);

        // The same horizontal drag of .1 on a 1x1 source keeps the .4/.2 ratio of 2 when the
        // picture is unstretched, but leaves the height at .2 when it is stretched.
        var kept = StudioPictureGeometry.Resize(start, new(1, 1, Stretched: false), 1, 1, .1f, 0f);
        var free = StudioPictureGeometry.Resize(start, new(1, 1, Stretched: true), 1, 1, .1f, 0f);
        Assert.True(kept.Ok && free.Ok);
        Assert.Equal(2f, kept.Geometry.Width / kept.Geometry.Height, 3);
        Assert.Equal(.2f, free.Geometry.Height, 4);

        // A source of zero width cannot resize, and a NaN replacement fails with the start layout
        // handed back and a reason given.
        Assert.False(StudioPictureGeometry.Resize(start, new(0, 1, false), 1, 1, .1f, 0f).Ok);
        Assert.False(StudioPictureGeometry.TryReplace(start, 0, float.NaN, out var unchanged, out var reason));
        Assert.Equal(start, unchanged);
        Assert.NotEmpty(reason);
    }

    [Fact]
    public void Selecting_a_scene_drops_undo_and_only_an_unselected_picture_is_rolled_back()
    {
        // Reject clears both the undo and the redo history built up by the two adds.
        var editor = new StudioSceneEditor();
        editor.Add(Picture(1));
        editor.Add(Picture(2, StudioSourceKind.Link));
        editor.Reject();
        Assert.False(editor.CanUndo || editor.CanRedo);

        // The selected source is refused, and so is source 0, the draft's base layer. Only an
        // unselected picture (2 while 1 is selected) is removed, which leaves sources 0 and 1.
        Assert.False(editor.RemoveUnselectedSource(2, selectedSource: 2));
        Assert.False(editor.RemoveUnselectedSource(0, selectedSource: 1));
        Assert.True(editor.RemoveUnselectedSource(2, selectedSource: 1));
        Assert.Equal([0, 1], editor.Draft.Layers.Select(layer => layer.Source));
    }

    [Fact]
    public void Naming_renames_only_the_selected_scene_and_an_empty_name_keeps_it()
    {
        var first = new StudioNamedScene { Name = "One" };
        var second = new StudioNamedScene { Name = "Two" };
        var library = new StudioSceneLibrary { SelectedId = second.Id, Scenes = [first, second] };

        // The name is trimmed and applied only to the selected second scene. A name made only of
        // whitespace returns the very same library instance.
        var renamed = library.WithSelectedName("  Stage\n ");
        Assert.Equal(["One", "Stage"], renamed.Scenes.Select(scene => scene.Name));
        Assert.Same(library, library.WithSelectedName(" \t"));
    }

    [Fact]
    public void Phone_control_scope_needs_a_visible_connected_picture_and_names_its_input_generation()
    {
        // The scene keeps a default scene's first layer (source 0) and adds a link picture in slot
        // 3. Plain Resolve accepts source 0 but not the link, and it returns null when its third
        // flag is false.
        var scene = new StudioScene { Layers = [new StudioScene().Layers[0], Picture(3, StudioSourceKind.Link)] };
        var sceneId = Guid.NewGuid();
        Assert.NotNull(StudioPhoneControlScope.Resolve(scene, sceneId, 0, true, false, true, "link-a"));
        Assert.Null(StudioPhoneControlScope.Resolve(scene, sceneId, 3, true, false, true, "link-a"));
        Assert.Null(StudioPhoneControlScope.Resolve(scene, sceneId, 0, true, false, false, "link-a"));

        var layer = scene.Layers[1];
        var runtime = new StudioSourceRuntime(StudioSourceKind.Link, layer.Identity, 7, layer.RuntimeId);
        // ResolveLink needs the runtime generation to match the one passed: 7 matches, 8 gives
        // null. A hidden layer or a false third flag also gives null.
        var scope = StudioPhoneControlScope.ResolveLink(scene, sceneId, 3, true, false, true, runtime, 7);
        Assert.NotNull(scope);
        Assert.Null(StudioPhoneControlScope.ResolveLink(scene, sceneId, 3, true, false, true, runtime, 8));
        Assert.Null(StudioPhoneControlScope.ResolveLink(scene, sceneId, 3, true, false, false, runtime, 7));
        var hidden = scene with { Layers = [scene.Layers[0], layer with { Visible = false }] };
        Assert.Null(StudioPhoneControlScope.ResolveLink(hidden, sceneId, 3, true, false, true, runtime, 7));
    }

    [Fact]
    public void A_picture_matches_a_beauty_preset_only_with_that_presets_recipe()
    {
        var preset = PortraitBeautyPresetsV2.All[1];
        var layer = Picture(1) with { BeautyRecipe = preset.Recipe };
        Assert.True(layer.MatchesPortraitBeautyPreset(preset.Id));
        Assert.False(layer.MatchesPortraitBeautyPreset(PortraitBeautyPresetsV2.All[0].Id));
        Assert.False(layer.MatchesPortraitBeautyPreset("unknown"));
    }

    [Fact]
    public void Mixer_channels_keep_their_order_and_pending_sound_only_edits_the_applied_scene()
    {
        var microphone = new StudioAudioChannelIdentity(StudioSceneAudioRole.Microphone, Guid.Empty);
        var system = new StudioAudioChannelIdentity(StudioSceneAudioRole.System, Guid.Empty);
        var link = new StudioAudioChannelIdentity(StudioSceneAudioRole.Source, Guid.NewGuid());
        var invalid = new StudioAudioChannelIdentity(StudioSceneAudioRole.Source, Guid.Empty);

        // The saved order [system, link] is kept. The invalid channel (a Source role with an empty
        // Guid) is dropped, and the microphone, which is missing from the saved order, is added at
        // the end.
        var order = StudioAudioChannelOrder.Normalize([system, link], [microphone, link, invalid, system]);
        Assert.Equal([system, link, microphone], order);
        // Moving the link up swaps it with system. Moving the last channel down leaves the order
        // as it was. An unavailable channel moves to the end, with the others keeping their order.
        Assert.Equal([link, system, microphone], StudioAudioChannelOrder.MoveOne(order, link, -1));
        Assert.Equal(order, StudioAudioChannelOrder.MoveOne(order, microphone, 1));
        Assert.Equal([link, microphone, system], StudioAudioChannelOrder.MoveUnavailableToEnd(order, system));

        Guid applied = Guid.NewGuid(), other = Guid.NewGuid();
        // Pending sound can be edited only for the scene that is applied.
        Assert.True(StudioSceneAudioPolicy.CanEditPending(applied, applied, draftOnly: false));
        Assert.False(StudioSceneAudioPolicy.CanEditPending(other, applied, draftOnly: false));
        // The System entry is replaced where it stands, so the roles keep their order and only its
        // gain changes to .5.
        var pending = StudioSceneAudioPolicy.ReplacePreservingOrder(
            [new() { Role = StudioSceneAudioRole.System }, new() { Role = StudioSceneAudioRole.Microphone }],
            new() { Role = StudioSceneAudioRole.System, Gain = .5f });
        Assert.Equal([StudioSceneAudioRole.System, StudioSceneAudioRole.Microphone], pending.Select(value => value.Role));
        Assert.Equal(.5f, pending[0].Gain);
    }

    [Fact]
    public void Monitoring_a_mixer_channel_edits_only_that_channels_listen_and_keeps_its_gain_and_mute()
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        var window = (StudioWindow)RuntimeHelpers.GetUninitializedObject(typeof(StudioWindow));
        void Set(string name, object value) => typeof(StudioWindow).GetField(name, Private)!.SetValue(window, value);
        // Index 0 is the capture track, with gain .5; index 1 has gain 2 and is muted. These
        // values match the pending capture and microphone rows, so a rewrite that read the wrong
        // track would show up here.
        var gains = Enumerable.Repeat(1f, 10).ToArray();
        gains[0] = .5f; gains[1] = 2f;
        var mutes = new bool[10];
        mutes[1] = true;
        Set("_mixerGains", gains);
        Set("_mixerMutes", mutes);
        Set("_mixerListens", new bool?[10]);
        Set("_pendingSceneAudio", new StudioSceneAudio[]
        {
            new() { Role = StudioSceneAudioRole.Capture, Gain = .5f, Listen = true },
            new() { Role = StudioSceneAudioRole.Microphone, Gain = 2f, Muted = true, Listen = true },
            new() { Role = StudioSceneAudioRole.System, Listen = false }
        });

        // The monitor switch of the capture channel (track 0) turned off.
        typeof(StudioWindow).GetMethod("ConfigureListen", Private)!.Invoke(window, [0, null, false]);

        // Only the capture row's Listen turns false. The microphone row keeps its gain of 2, its
        // mute and its Listen, and the System row keeps its default gain of 1.
        var pending = (StudioSceneAudio[])typeof(StudioWindow).GetField("_pendingSceneAudio", Private)!.GetValue(window)!;
        Assert.Equal(
            [(StudioSceneAudioRole.Capture, .5f, false, (bool?)false),
             (StudioSceneAudioRole.Microphone, 2f, true, (bool?)true),
             (StudioSceneAudioRole.System, 1f, false, (bool?)false)],
            pending.Select(audio => (audio.Role, audio.Gain, audio.Muted, audio.Listen)));
        Assert.False(((bool?[])typeof(StudioWindow).GetField("_mixerListens", Private)!.GetValue(window)!)[0]);
    }

    [Fact]
    public void The_window_reads_back_the_saved_output_quality_only_where_it_forms_a_valid_setting()
    {
        var settings = AppSettings.Instance;
        string[] keys = ["Studio.Output.Width", "Studio.Output.Height", "Studio.Output.Fps", "Studio.Output.Bitrate"];
        // Records, for each key, whether it existed and its JSON value, so the finally block can
        // restore it or remove it again.
        var before = keys.Select(key => (key, settings.ContainsKey(key), settings.Get<JsonNode?>(key, null))).ToList();
        try
        {
            foreach (var key in keys) settings.Remove(key);
            Assert.Null(StudioWindow.SavedOutputSettings());

            // What ChangeOutputQualityAsync saves after a change to 720p60 at 8 Mbps.
            settings.Set("Studio.Output.Width", 1280);
            settings.Set("Studio.Output.Height", 720);
            settings.Set("Studio.Output.Fps", 60);
            settings.Set("Studio.Output.Bitrate", 8_000_000);
            Assert.Equal(new StudioOutputSettings(1280, 720, 60, 8_000_000), StudioWindow.SavedOutputSettings());

            // Height 1080 paired with width 1280 makes the saved values unusable, so
            // SavedOutputSettings returns null instead of a partial setting.
            settings.Set("Studio.Output.Height", 1080);
            Assert.Null(StudioWindow.SavedOutputSettings());
        }
        finally
        {
            foreach (var (key, had, value) in before)
            {
                if (had) settings.Set(key, value);
                else settings.Remove(key);
            }
        }
    }
}

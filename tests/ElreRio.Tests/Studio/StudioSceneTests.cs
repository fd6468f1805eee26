/*
 * Checks the scene library: its encoding round trip and version upgrade, the one-primary rule on
 * decode, and new scene names. It also covers slot remapping when a scene is selected, the
 * collection-level undo history with its step limit, and how pending scene audio is kept until its
 * own save completes. Camera builds a camera layer for a slot and identity; Library builds a
 * library of empty named scenes with the first one selected.
 */
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

public class StudioSceneTests
{
    private static StudioSceneLayer Camera(int slot, string identity) => new()
    {
        Source = slot, Kind = StudioSourceKind.Camera, Identity = identity, Name = "Cam " + slot,
        Layout = StudioLayout.Default(slot)
    };

    private static StudioSceneLibrary Library(params string[] names)
    {
        // At least one name is needed, since scenes[0] supplies SelectedId.
        var scenes = names.Select(name => new StudioNamedScene { Name = name }).ToArray();
        return new StudioSceneLibrary { SelectedId = scenes[0].Id, Scenes = scenes };
    }

    [Fact]
    public void Library_round_trips_through_its_encoding()
    {
        // The default scene's layers supply the primary, and the camera joins as a second layer at
        // source 1.
        var scene = new StudioScene { Layers = [.. new StudioScene().Layers, Camera(1, "usb#cam1")] };
        var named = new StudioNamedScene { Name = "Interview", Scene = scene };
        var library = new StudioSceneLibrary { SelectedId = named.Id, Scenes = [named] };

        var decoded = StudioSceneLibrary.Decode(library.Encode());

        Assert.Equal(named.Id, decoded.SelectedId);
        var layer = Assert.Single(decoded.Scenes[0].Scene.Layers, value => value.Source == 1);
        Assert.Equal("usb#cam1", layer.Identity);
        // The decoded layer keeps the RuntimeId, identity and layout it was encoded with.
        Assert.Equal(scene.Layers[1].RuntimeId, layer.RuntimeId);
        Assert.Equal(StudioLayout.Default(1), layer.Layout);
    }

    [Fact]
    public void Decode_rejects_a_scene_without_exactly_one_primary()
    {
        var scene = new StudioScene { Layers = [Camera(1, "a")] };
        var named = new StudioNamedScene { Scene = scene };
        // The library is written directly with JsonSerializer, so Decode alone is tested against a
        // scene whose only layer is a camera.
        string json = System.Text.Json.JsonSerializer.Serialize(
            new StudioSceneLibrary { SelectedId = named.Id, Scenes = [named] });
        Assert.Throws<ArgumentException>(() => StudioSceneLibrary.Decode(json));
    }

    [Fact]
    public void Legacy_library_is_upgraded_to_version_four()
    {
        // A version 2 scene inside a version 3 library; Decode lifts both to version 4.
        var named = new StudioNamedScene { Scene = new StudioScene { Version = 2 } };
        string json = System.Text.Json.JsonSerializer.Serialize(
            new StudioSceneLibrary { Version = 3, SelectedId = named.Id, Scenes = [named] });

        var decoded = StudioSceneLibrary.Decode(json);

        Assert.Equal(4, decoded.Version);
        Assert.Equal(4, decoded.Scenes[0].Scene.Version);
    }

    [Fact]
    public void Next_scene_name_takes_the_first_free_number()
    {
        // Both "Cam" and "Cam 2" are taken, so the first free number is 3.
        var library = Library("Cam", "Cam 2");
        Assert.Equal("Cam 3", library.NextSceneName("Cam"));
    }

    [Fact]
    public void Remap_gives_new_sources_free_slots_and_keeps_applied_ones()
    {
        var onAir = Camera(1, "a");
        var applied = new StudioScene { Layers = [.. new StudioScene().Layers, onAir] };
        // The selected scene holds the on-air layer under slot 3 and a new camera "b" under slot
        // 2. Remap returns the on-air layer, matched by RuntimeId, to its applied slot 1 and
        // leaves "b" on the free slot 2.
        var selected = new StudioScene { Layers = [.. new StudioScene().Layers, onAir with { Source = 3 }, Camera(2, "b")] };

        var remapped = StudioSceneLibrary.Remap(selected, applied, []);

        Assert.Equal(1, remapped.Layers.Single(layer => layer.RuntimeId == onAir.RuntimeId).Source);
        Assert.Equal(2, remapped.Layers.Single(layer => layer.Identity == "b").Source);
    }

    [Fact]
    public void History_undoes_and_redoes_collection_changes()
    {
        var history = new StudioSceneCollectionHistory();
        var before = Library("One");
        var after = before with { Scenes = [.. before.Scenes, new StudioNamedScene { Name = "Two" }] };

        // Record keeps the before library as the undo step, and NextUndo hands it back.
        // CompleteUndo, given the state being left, makes that state the redo step; CompleteRedo
        // reverses this.
        history.Record(before, after);
        Assert.True(history.CanUndo);
        var undone = history.NextUndo!;
        Assert.Single(undone.Scenes);
        history.CompleteUndo(after);

        Assert.False(history.CanUndo);
        Assert.Equal(2, history.NextRedo!.Scenes.Length);
        history.CompleteRedo(undone);
        Assert.True(history.CanUndo);
        Assert.False(history.CanRedo);
    }

    [Fact]
    public void History_skips_edits_inside_a_scene_and_a_new_edit_drops_redo()
    {
        var history = new StudioSceneCollectionHistory();
        var library = Library("One");
        // Only the scene inside the entry changes, not the entry's name or the list, so Record
        // keeps no step.
        var renamedLayer = library with { Scenes = [library.Scenes[0] with { Scene = new StudioScene { Name = "x" } }] };
        history.Record(library, renamedLayer);
        Assert.False(history.CanUndo);

        var renamed = library with { Scenes = [library.Scenes[0] with { Name = "Renamed" }] };
        history.Record(library, renamed);
        history.CompleteUndo(renamed);
        Assert.True(history.CanRedo);
        // Recording a new edit after the undo drops the pending redo.
        history.Record(library, renamed);
        Assert.False(history.CanRedo);
    }

    [Fact]
    public void History_keeps_at_most_32_steps()
    {
        var history = new StudioSceneCollectionHistory();
        var current = Library("Scene");
        // Forty renames are recorded, but only 32 can be undone.
        for (int index = 0; index < 40; index++)
        {
            var next = current with { Scenes = [current.Scenes[0] with { Name = "Scene " + index }] };
            history.Record(current, next);
            current = next;
        }
        int steps = 0;
        while (history.CanUndo) { history.CompleteUndo(current); steps++; }
        Assert.Equal(32, steps);
    }

    [Fact]
    public void Persistence_round_trip_keeps_pending_audio_until_its_own_revision_is_saved()
    {
        var coordinator = new StudioScenePersistenceCoordinator();
        var library = Library("One");
        var sceneId = library.Scenes[0].Id;
        var mic = new StudioSceneAudio { Role = StudioSceneAudioRole.Microphone, Gain = 2 };
        // RememberAudio queues the scene's audio as pending, and SnapshotAudio hands out what is
        // pending so it can be saved.
        coordinator.RememberAudio(sceneId, [mic]);
        var pending = Assert.Single(coordinator.SnapshotAudio());

        // The snapshot's audio (gain 2) is written into the encoded library, which comes back as
        // new text.
        string stored = StudioSceneAudioPersistence.UpdateAppliedAudio(library.Encode(), sceneId, pending.Audio);
        // A newer revision (gain 3) arrives before the first save completes, so completing the
        // older snapshot leaves the newer one pending.
        coordinator.RememberAudio(sceneId, [mic with { Gain = 3 }]);
        coordinator.CompleteAudio(pending);

        Assert.True(coordinator.HasPendingAudio);
        var saved = StudioSceneLibrary.Decode(stored);
        Assert.Equal(2, Assert.Single(saved.Scenes[0].Audio!).Gain);
        Assert.Equal(StudioSceneAudioRole.Microphone, saved.Scenes[0].Audio![0].Role);
        // Completing a snapshot of the newest revision is what finally clears the pending audio.
        coordinator.CompleteAudio(Assert.Single(coordinator.SnapshotAudio()));
        Assert.False(coordinator.HasPendingAudio);
    }

    [Fact]
    public void Persistence_rejects_audio_for_a_scene_that_is_not_saved()
    {
        var library = Library("One");
        // The scene id must belong to a scene in the stored library; a new Guid is refused.
        Assert.Throws<ArgumentException>(() =>
            StudioSceneAudioPersistence.UpdateAppliedAudio(library.Encode(), Guid.NewGuid(), []));
    }
}

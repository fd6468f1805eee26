using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow
{
    /// <summary>
    /// Persists the scene collection as it stands (the library and the selected scene), inside a persistence
    /// run of the caller; a failed flush throws and leaves the stored bytes as they were.
    /// </summary>
    private async Task SaveNamedSceneAuxiliaryAsync()
    {
        if (_closed || _sceneLibrary is null) return;
        var before = _sceneLibrary;
        var library = before.CanonicalizeCameras(_scene.Applied, _runtimes.Select(pair => (pair.Key, pair.Value)));
        var snapshot = new Dictionary<string, string>
        {
            [SceneLibraryKey] = library.Encode(),
            [SceneKey] = library.Scenes.First(entry => entry.Id == library.SelectedId).Scene.Encode()
        };
        if (!await Task.Run(() => AppSettings.Instance.TrySetStringsAndFlush(snapshot)))
            throw new IOException("Scene configuration did not persist.");
        _sceneLibrary = library;
        _sceneSaveIssue = null;
        _sceneSaveConfirmed = true;
        _automaticScenePersistenceAllowed = true;
    }

    /// <summary>
    /// Shows the scene just selected in the Edit draft and, while the studio runs, brings back the inputs of its
    /// visible pictures that have no runtime yet. Its sound preferences wait in _pendingSceneAudio for Apply.
    /// </summary>
    private bool ApplySelectedSceneRuntime(bool reconnectVideo)
    {
        if (_closed || _sceneLibrary is null) return false;
        ShowDraft();
        RefreshDraft(true);
        RefreshSceneButtons();
        if (reconnectVideo)
            foreach (var layer in _scene.Draft.Layers.Where(PreparesImmediately).ToArray())
                _ = RestoreSceneSourceAsync(layer, false);
        return true;
    }
}

internal sealed partial class StudioWindow
{
    /// <summary>
    /// Source row Duplicate: the picture again in the next free slot (its own id, the slot's default place, unlocked),
    /// selected in the Edit draft, and its input started like a restored scene source.
    /// </summary>
    private async Task DuplicateSource(int source)
    {
        if (_busy || _dragging || _closed || !_started || source == 0) return;
        var original = GetLayer(source);
        if (original is null) return;
        if (!CanAddSceneLayer) { ExplainQuota(_scene.Draft.Layers.Length + 1); return; }
        int slot = NextAuxiliarySlot();
        if (slot == 0) { ExplainQuota(_scene.Draft.Layers.Length + 1); return; }
        var copy = original with
        {
            Id = Guid.NewGuid(), Source = slot, Locked = false, IsLayoutPrimary = null,
            Layout = StudioLayout.Default(slot) with { Opacity = original.Layout.Opacity }
        };
        ShowDraft();
        _scene.Add(copy);
        _occupied.Add(slot);
        _selectedSource = slot;
        RefreshDraft(true);
        await RestoreSceneSourceAsync(copy, false);
    }
}

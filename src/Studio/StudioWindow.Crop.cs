using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio;

/// <summary>
/// The crop drawer and canvas gestures of the Edit draft (StudioWindow.7): every change goes through
/// CommitCrop, which opens one undo step per gesture, previews each change and commits when the gesture ends
/// (pointer released, cancelled or lost; a change made without a held pointer ends on the next dispatcher turn).
/// </summary>
internal sealed partial class StudioWindow
{
    private Button? _removeSource, _resetAdjust;
    private Flyout? _cropFlyout;
    private TabViewItem? _cropTab;
    private (int Source, Guid LayerId, Guid? SceneId)? _cropEdit;
    private bool _pointerInside;
    private object? _gestureOwner;
    private bool _gesturePointerDown;

    private static StudioSceneLayer SetCrop(StudioSceneLayer layer, int edge, double inset) =>
        StudioPictureGeometry.Crop(layer, edge, inset);

    private static InputSystemCursorShape ResizeCursor(int horizontal, int vertical) =>
        horizontal == 0 ? InputSystemCursorShape.SizeNorthSouth
        : vertical == 0 ? InputSystemCursorShape.SizeWestEast
        : horizontal == vertical ? InputSystemCursorShape.SizeNorthwestSoutheast
        : InputSystemCursorShape.SizeNortheastSouthwest;

    /// <summary>Previews <paramref name="edit"/> on the layer that <paramref name="sender"/> edits; false when nothing changed.</summary>
    private bool CommitCrop(Func<StudioSceneLayer, StudioSceneLayer> edit, object sender)
    {
        if (_busy || _closed) return false;
        int source;
        if (sender is FrameworkElement { Tag: CanvasHandle handle }) source = handle.Source;
        else if (_cropEdit is { } open)
        {
            // An edit drawer opened on another scene, or on a layer since replaced, edits nothing.
            if (_sceneLibrary is null ? open.SceneId.HasValue : open.SceneId != _sceneLibrary.SelectedId) return false;
            source = open.Source;
            if (GetLayer(source) is { } opened && opened.RuntimeId != open.LayerId) return false;
        }
        else return false;
        var current = GetLayer(source);
        if (current is null || current.Locked) return false;
        ShowDraft();
        var edited = edit(current);
        if (!edited.IsValid || edited == current) return false;
        if (_gestureOwner is null)
        {
            _scene.Edit(_scene.Draft);
            _gestureOwner = sender;
            _dragging = true;
        }
        _scene.Preview(edited);
        PublishGesture();
        UpdateCanvasGesture(source, edited.Layout);
        _autoSyncRequested = true;
        if (!_gesturePointerDown)
            DispatcherQueue.TryEnqueue(() => { if (!_gesturePointerDown) EndGesture(); });
        return true;
    }

    private void BeginCrop(object sender) => _gesturePointerDown = true;

    private void EndCropGesture(object sender) => EndGesture();

    private void CaptureGesture(object sender) => _gesturePointerDown = true;

    private void ReleaseGesture(object sender)
    {
        (sender as UIElement)?.ReleasePointerCaptures();
        EndGesture();
    }

    private void EndGesture()
    {
        _gesturePointerDown = false;
        if (_gestureOwner is null) return;
        _gestureOwner = null;
        _dragging = false;
        if (!_closed) RefreshDraft(true);
    }

    /// <summary>Hands <paramref name="scene"/> to the compositor (as Program when <paramref name="apply"/>) and redraws the handles.</summary>
    private bool ApplyScene(StudioScene scene, bool redraw, bool apply, out long revision)
    {
        revision = 0;
        if (_closed) return false;
        try
        {
            revision = PushScene(scene, apply);
        }
        catch
        {
            _draftStatus.Text = StudioText.Failed;
            return false;
        }
        if (redraw) DrawHandles();
        return true;
    }
}

internal sealed partial class StudioWindow
{
    /// <summary>Picture tool Reset: the selected picture back to its slot's place, uncropped, unmirrored, unturned.</summary>
    private void ResetPictureTransform(Microsoft.UI.Xaml.Controls.Button _) => UpdateLayer(_selectedSource, layer => layer with
    {
        Layout = StudioLayout.Default(layer.Source) with { Opacity = layer.Layout.Opacity },
        Fit = StudioFit.Fit, Stretched = false,
        CropX = 0f, CropY = 0f, CropWidth = 1f, CropHeight = 1f,
        Mirrored = false, MirrorOverrideSet = layer.MirrorOverrideSet is null ? null : true,
        VerticallyMirrored = false, QuarterTurns = 0
    });
}

/// <summary>
/// Device ids of the simulated cameras that development and test builds register; the add-camera choice never
/// offers them as Studio sources.
/// </summary>
internal static class SimulatedCameraDevice
{
    internal const string ProductionCameraId = "SelvoNor.SimulatedCamera.Production";
    internal const string TestCameraId = "SelvoNor.SimulatedCamera.Test";
}

internal sealed partial class StudioWindow
{
    private bool IsSelectableCamera(Windows.Devices.Enumeration.DeviceInformation device) => !IsPrimaryCamera(device);
}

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
    private static string PictureLookName(Lut.LutBuiltinLook look) => L10n.L(look.DisplayNameKey.Replace('.', '/'));

    /// <summary>A picture named in the apply-to list of the picture dialog: its name and its look.</summary>
    private UIElement BuildScope(StudioSceneLayer layer) => new TextBlock
    {
        Text = DisplayLayerName(layer) + " · " + PictureLookName(layer),
        TextTrimming = TextTrimming.CharacterEllipsis
    };
}

/// <summary>Shows a beauty recipe on the picture dialog's five beauty sliders (strength in steps of 0.006, the rest in percent).</summary>
internal static class StudioBeautySliders
{
    internal static void Apply(this PortraitBeautyRecipeV2 recipe, Slider strength, Slider lift, Slider warmth, Slider contrast, Slider rosiness)
    {
        strength.Value = Math.Round(recipe.Smoothing / 0.006);
        lift.Value = Math.Round(recipe.Lift * 100d);
        warmth.Value = Math.Round(recipe.Warmth * 100d);
        contrast.Value = Math.Round(recipe.Contrast * 100d);
        rosiness.Value = Math.Round(recipe.Rosiness * 100d);
    }
}

internal sealed partial class StudioWindow
{
    /// <summary>Remembers a fixed track's gain and mute (and the scene's pending sound) without touching the native mixer.</summary>
    private void RememberTrackMixer(int track, float gain, bool mute)
    {
        if (_syncingMixerControls || track < 0 || track >= _mixerGains.Length) return;
        _mixerGains[track] = gain;
        _mixerMutes[track] = mute;
        var role = track switch
        {
            0 => StudioSceneAudioRole.Microphone,
            1 => StudioSceneAudioRole.System,
            _ => StudioSceneAudioRole.Capture,
        };
        RememberPendingAudio(role, Guid.Empty, gain, mute, false, null);
        ScheduleAudioPersistence();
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

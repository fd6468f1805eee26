using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio;

/// <summary>
/// The crop drawer and canvas gestures of the Edit draft (StudioWindow.EditCanvas): every change goes through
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

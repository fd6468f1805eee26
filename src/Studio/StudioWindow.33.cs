using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio;

// Members the other pieces call and no piece held, written from their callers.
internal sealed partial class StudioWindow : UserControl
{
    /// <summary>The draft layer fed by <paramref name="source"/>.</summary>
    private StudioSceneLayer? GetLayer(int source) =>
        _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == source);

    /// <summary>Moves a draft layer to <paramref name="index"/> (0 is the back); false when nothing moved.</summary>
    private bool MoveLayerTo(int source, int index)
    {
        int current = Array.FindIndex(_scene.Draft.Layers, layer => layer.Source == source);
        if (current < 0 || index < 0 || index >= _scene.Draft.Layers.Length || index == current) return false;
        ShowDraft();
        _scene.Move(source, index - current);
        return true;
    }

    /// <summary>A source's picture is still wanted while the workspace that asked for it is current.</summary>
    private bool CanAcceptSource(int source, long workspaceEpoch) =>
        _started && !_closed && IsDirectorWorkspaceCurrent(workspaceEpoch) && _epochs.ContainsKey(source);

    /// <summary>The runtime started at <paramref name="epoch"/> still owns its slot.</summary>
    private bool IsCurrentSource(int source, ulong epoch) =>
        !_closed && _epochs.GetValueOrDefault(source) == epoch;
}

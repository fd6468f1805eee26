using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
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

    // The director bar (BuildDirectorControls): edit/preview tabs, apply, quick scene, templates, discard,
    // aspect lock, undo/redo and the dock fold.

    private void ShowEditPicture() => ShowDraft();

    private void ShowPreviewPicture() => _ = ViewProgramOnMainAsync();

    private void ApplyDraft() => _ = ApplyDirectorAsync();

    private async void QuickSceneSelected()
    {
        if (_refreshingSceneQuick || _sceneLibrary is null ||
            _sceneQuick.SelectedItem is not StudioNamedScene scene || scene.Id == _sceneLibrary.SelectedId) return;
        if (!await SelectNamedSceneAsync(scene.Id)) RefreshSceneButtons();
    }

    /// <summary>The template list is in <see cref="StudioTemplate"/> order; a choice is applied once and the list cleared.</summary>
    private void ApplySceneTemplate(ComboBox templates)
    {
        int index = templates.SelectedIndex;
        if (index < 0) return;
        templates.SelectedIndex = -1;
        if (!_started || _closed || _busy || _dragging || !Enum.IsDefined((StudioTemplate)index)) return;
        ShowDraft();
        _scene.Template((StudioTemplate)index, _selectedSource);
        RefreshDraft(true);
    }

    private void RefreshDiscardDraft(MenuFlyoutItem discard) =>
        discard.IsEnabled = HasDirectorChanges && _started && !_busy && !_dragging;

    /// <summary>Puts the draft back to the applied scene (an undoable edit).</summary>
    private void DiscardDraft()
    {
        if (!_started || _closed || _busy || _dragging || !HasDirectorChanges) return;
        ShowDraft();
        _scene.Edit(_scene.Applied);
        RefreshDraft(true);
    }

    private void SetAspectLocked(bool locked) => _keepAspect = locked;

    private void UndoDraft()
    {
        if (_busy || _dragging || !_scene.CanUndo) return;
        ShowDraft();
        _scene.Undo();
        RefreshDraft(true);
    }

    private void RedoDraft()
    {
        if (_busy || _dragging || !_scene.CanRedo) return;
        ShowDraft();
        _scene.Redo();
        RefreshDraft(true);
    }

    private static Button DraftToolButton(Panel parent, string glyph, string name, string automationId, Action action)
    {
        var button = new Button
        {
            Content = new FontIcon { Glyph = glyph, FontSize = 16 },
            MinWidth = 30, MinHeight = 30, Padding = new Thickness(4)
        };
        AutomationProperties.SetAutomationId(button, automationId);
        AutomationProperties.SetName(button, name);
        ToolTipService.SetToolTip(button, name);
        button.Click += (_, _) => action();
        parent.Children.Add(button);
        return button;
    }

    /// <summary>Folds the dock away, or brings it back (RevealDock).</summary>
    private void ToggleDockFold()
    {
        if (_fullscreenPresentation is not null) return;
        if (_dock.Visibility != Visibility.Visible)
        {
            RevealDock();
            return;
        }
        _dock.Visibility = Visibility.Collapsed;
        if (_dockSplitter is not null) _dockSplitter.Visibility = Visibility.Collapsed;
    }
}

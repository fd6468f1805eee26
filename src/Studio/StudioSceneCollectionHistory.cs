/*
 * Keeps capped undo and redo stacks of copied scene collections. Record stores the earlier state
 * only when the selection or the ordered scene ids and names differ, and clears redo. A caller
 * reads NextUndo or NextRedo to get a state to apply, then passes the state it replaces to
 * CompleteUndo or CompleteRedo, which moves it to the opposite stack and drops the used entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.Studio;

internal sealed class StudioSceneCollectionHistory
{
    private readonly List<StudioSceneLibrary> _undo = [];
    private readonly List<StudioSceneLibrary> _redo = [];

    internal bool CanUndo => _undo.Count != 0;
    internal bool CanRedo => _redo.Count != 0;
    /// <summary>
    /// Returns a copy each time, so edits to the result do not alter the stored entry.
    /// </summary>
    internal StudioSceneLibrary? NextUndo => CanUndo ? Copy(_undo[^1]) : null;
    internal StudioSceneLibrary? NextRedo => CanRedo ? Copy(_redo[^1]) : null;

    private static StudioSceneLibrary Copy(StudioSceneLibrary library)
    {
        // Both storing and reading go through here, so an invalid collection throws instead of
        // entering or leaving history.
        if (!library.IsValid) throw new ArgumentException("Invalid scene collection.");
        return library with
        {
            Scenes = library.Scenes.Select(entry => entry with
            {
                Scene = entry.Scene.Copy(),
                Audio = entry.Audio?.ToArray()
            }).ToArray()
        };
    }

    private static void Push(List<StudioSceneLibrary> history, StudioSceneLibrary library)
    {
        history.Add(Copy(library));
        // At most 32 states are kept; the 33rd push drops the oldest.
        if (history.Count > 32) history.RemoveAt(0);
    }

    internal void Record(StudioSceneLibrary before, StudioSceneLibrary after)
    {
        if (!before.IsValid || !after.IsValid) throw new ArgumentException("Invalid scene collection.");
        // Changes that keep every id, name and the selection, such as edits inside a scene, are
        // not recorded.
        if (before.SelectedId == after.SelectedId &&
            before.Scenes.Select(entry => (entry.Id, entry.Name)).SequenceEqual(
                after.Scenes.Select(entry => (entry.Id, entry.Name)))) return;

        Push(_undo, before);
        _redo.Clear();
    }

    internal void CompleteUndo(StudioSceneLibrary current)
    {
        if (!CanUndo) return;
        // Saving current before removing keeps it redoable once the undo state is applied.
        Push(_redo, current);
        _undo.RemoveAt(_undo.Count - 1);
    }

    internal void CompleteRedo(StudioSceneLibrary current)
    {
        if (!CanRedo) return;
        Push(_undo, current);
        _redo.RemoveAt(_redo.Count - 1);
    }
}

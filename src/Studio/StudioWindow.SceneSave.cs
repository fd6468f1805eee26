/*
 * Handles scene work in the studio window: dialog handlers for the selected source, a guard around
 * draft edits, saving the selected scene, writing queued scene audio and switching scenes. Saving
 * and audio flushing write through AppSettings on a worker thread and throw IOException when the
 * write fails. Fields such as _sceneLibrary change only after a successful write. Switching scenes
 * remaps the chosen scene onto the applied one and frees unused sources, but only stages it in the
 * draft.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SelvoNor.Studio
{
    internal sealed partial class StudioWindow : UserControl
    {
        async void ShowPictureLook(object sender, RoutedEventArgs e) => await ShowPictureLookDialogAsync(_selectedSource);

        async void ShowPictureAdjustments(object sender, RoutedEventArgs e) => await ShowPictureAdjustmentsAsync(_selectedSource, true);
        /// <summary>
        /// Runs the action only when the selected source has a draft layer and the window is not
        /// closed, busy or dragging. The draft is shown before the action and refreshed after it.
        /// </summary>
        void UnlockedDraftAction(Action<Button> action, object sender)
        {
            var button = (Button)sender;
            // Only the remove and reset buttons are refused on a locked layer; other senders still
            // run on locked layers.
            var unlocked = ReferenceEquals(sender, _removeSource) || ReferenceEquals(sender, _resetAdjust);
            if (_scene.Draft.Layers.FirstOrDefault(value => value.Source == _selectedSource) is not { } before ||
                _closed || _busy || _dragging || unlocked && before.Locked) return;
            ShowDraft();
            action(button);
            RefreshDraft();
        }
        public async Task SaveSceneAsync(string name)
        {
            if (_closed || _sceneLibrary == null) return;
            // Only the selected entry is replaced, with the new name, a copy of the draft and the
            // captured audio; cameras are then canonicalized against the applied scene and
            // runtimes.
            var library = (_sceneLibrary with
            {
                Scenes = _sceneLibrary.Scenes.Select(entry => entry.Id != _sceneLibrary.SelectedId ? entry : entry with { Name = name, Scene = _scene.Draft.Copy(), Audio = CaptureSceneAudio() }).ToArray()
            }).CanonicalizeCameras(_scene.Applied, _runtimes.Select(pair => (pair.Key, pair.Value)));
            // The whole library and the selected scene's encoding are written in one flush.
            var snapshot = new Dictionary<string, string> { [SceneLibraryKey] = library.Encode(), [SceneKey] = library.Scenes.First(entry => entry.Id == library.SelectedId).Scene.Encode() };
            // A failed write throws before history or any field changes, so memory keeps the
            // previous library.
            if (!await Task.Run(() => AppSettings.Instance.TrySetStringsAndFlush(snapshot))) throw new IOException("Scene configuration did not persist.");
            _collectionHistory.Record(_sceneLibrary, library);
            _sceneLibrary = library;
            _sceneSaveIssue = null;
            _sceneSaveConfirmed = true;
            _automaticScenePersistenceAllowed = true;
        }
        internal async Task FlushAppliedSceneAudioAsync(StudioScenePersistenceCoordinator.PendingAudio[] batch)
        {
            foreach (var pending in batch)
            {
                if (_closed) return;
                // Audio for a scene that is no longer in the library is marked complete without
                // being written.
                if (_sceneLibrary?.Scenes.Any(entry => entry.Id == pending.SceneId) != true) _scenePersistence.CompleteAudio(pending);
                else
                {
                    var settings = AppSettings.Instance;
                    // Used only when the library key is absent: an empty stored value is then
                    // replaced by the in-memory library encoding before the audio is applied.
                    var initial = settings.ContainsKey(SceneLibraryKey) ? null : _sceneLibrary.Encode();
                    if (!await Task.Run(() => settings.TryUpdateStringAndFlush(SceneLibraryKey, encoded => StudioSceneAudioPersistence.UpdateAppliedAudio(initial != null && encoded.Length == 0 ? initial : encoded, pending.SceneId, pending.Audio)))) throw new IOException("Sound preferences did not persist.");
                    if (_sceneLibrary is not null) _sceneLibrary = _sceneLibrary with { Scenes = _sceneLibrary.Scenes.Select(entry => entry.Id != pending.SceneId ? entry : entry with { Audio = pending.Audio }).ToArray() };
                    // Marked complete only after a successful write; a throw leaves the rest of
                    // the batch unhandled.
                    _scenePersistence.CompleteAudio(pending);
                }
            }
        }
        async Task<bool> SelectSceneByIdAsync(Guid id, StudioSceneLibrary? restoredCollection = null)
        {
            if (_closed || _sceneLibrary is null) return false;
            // A restored collection is used as given instead of recording the current draft.
            var library = restoredCollection ?? RememberDraftInLibrary();
            if (library.Scenes.FirstOrDefault(item => item.Id == id) is not { } selected) return false;
            if (!_vm.CreationAllowance.AdmitsScene(Array.FindIndex(library.Scenes, item => item.Id == id), id == _sceneLibrary.SelectedId))
            {
                ExplainSceneQuota();
                return false;
            }
            if (!StudioCapacity.Admits(selected.Scene, _vm.CreationAllowance))
            {
                ExplainQuota(selected.Scene.Layers.Length);
                return false;
            }
            library = library.CanonicalizeCameras(_scene.Applied, _runtimes.Select(pair => (pair.Key, pair.Value)));
            // Looked up again because canonicalizing produced a new library.
            selected = library.Scenes.First(item => item.Id == id);
            var next = StudioSceneLibrary.Remap(selected.Scene, _scene.Applied, _runtimes.Select(pair => (pair.Key, pair.Value)), RetainedLinkSlots());
            // Frees occupied slots that are not retained link sessions, not used by the applied
            // scene and not reused with a matching runtime by the next scene. The slots are copied
            // first because the loop removes them from _occupied.
            foreach (var slot in _occupied.Where(slot => !IsRetainedLinkSession(slot)
                && !_scene.Applied.Layers.Any(layer => layer.Source == slot)
                && !next.Layers.Any(layer => layer.Source == slot && _runtimes.TryGetValue(slot, out var runtime) && runtime.Matches(layer))).ToArray())
                {
                    await DisposeSourceAsync(slot);
                    _occupied.Remove(slot);
                    // Closing during the awaited disposal stops the switch.
                    if (_closed) return false;
                }
            // Checked again because remapping can change the layer count.
            if (!StudioCapacity.Admits(next, _vm.CreationAllowance))
            {
                ExplainQuota(next.Layers.Length);
                return false;
            }
            _scene.Edit(next);
            // The draft is only edited here; the applied scene stays the same until the selection
            // is applied.
            _sceneSelectionNeedsApply = true;
            _pendingSceneAudio = selected.Audio?.ToArray();
            _sceneLibrary = library with { SelectedId = id };
            ShowDraft();
            RefreshDraft();
            RefreshSceneButtons();
            // Source 0 is skipped and never marked occupied.
            foreach (var layer in next.Layers.Where(layer => layer.Source != 0)) _occupied.Add(layer.Source);
            return true;
        }
    }
}

/*
 * Adds image and video-file sources into free layer slots, and applies the Director draft scene.
 * Each async path captures a workspace epoch first and checks IsDirectorWorkspaceCurrent again
 * after every await, so it drops or undoes work if the workspace changed meanwhile. _busy blocks
 * overlapping actions and is cleared in finally. _occupied gains a slot only after its source and
 * layer are in place. Applying checks capacity, restores the layer sources and switches the
 * primary, then either commits and disposes unused sources or rolls back to a checkpoint taken
 * beforehand, recording a failure code.
 */
using System.Text.Json;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;
using SelvoNor.Helpers;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Color = Windows.UI.Color;
using PointerPoint = Microsoft.UI.Input.PointerPoint;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow
{
    /// <summary>
    /// Reserves a free slot before showing the picker. The slot is marked occupied and gets a layer
    /// only after the bitmap has loaded and been offered to the session.
    /// </summary>
    private async Task AddImageSourceAsync()
    {
        _addSourceFlyout?.Hide();
        var workspaceEpoch = CaptureDirectorWorkspaceEpoch();
        // An epoch of 0 means no workspace was captured; this early return leaves _busy untouched.
        if (workspaceEpoch == 0 || _busy || !_started || _closed) return;
        var source = 0;
        _busy = true;
        try
        {
            source = await FreeLayerAsync();
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            // FreeLayerAsync returns 0 when every slot is taken.
            if (source == 0)
            {
                ExplainOccupiedSlots();
                return;
            }
            var picker = new FileOpenPicker();
            foreach (var extension in new[] { ".png", ".jpg", ".jpeg", ".bmp" }) picker.FileTypeFilter.Add(extension);
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow!));
            var file = await picker.PickSingleFileAsync();
            if (file is null || !IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            using var bitmap = await LoadImageAsync(file);
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            if (!CanAddSceneLayer)
            {
                // The count passed is the layer count after the addition, e.g. a draft of 4 layers
                // reports 5.
                ExplainQuota(_scene.Draft.Layers.Length + 1);
                return;
            }
            var epoch = NewEpoch(source);
            var snapshot = Array.Empty<byte>();
            // The callback lets OfferBitmap ask whether the window is still started, open and on
            // the same workspace.
            StudioSession.OfferBitmap(source, bitmap, epoch, () => _started && !_closed && IsDirectorWorkspaceCurrent(workspaceEpoch), ref snapshot);
            // If the workspace changed during the offer, the slot's source is invalidated and the
            // slot is not marked occupied.
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch))
            {
                InvalidateSource(source);
                return;
            }
            _occupied.Add(source);
            AddSceneLayer(source, StudioSourceKind.Image, file.Path, file.Name);
            KeepImageSnapshot(source, bitmap);
        }
        catch
        {
            // source is still 0 if the failure came before a slot was obtained, so there is
            // nothing to undo.
            if (source != 0)
            {
                InvalidateSource(source);
                _occupied.Remove(source);
            }
            // The failure text goes only to a still-current workspace, so it never lands on a
            // newer one.
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) _status.Text = StudioText.Failed;
        }
        finally
        {
            _busy = false;
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) UpdateSourceButtons();
        }
    }

    /// <summary>
    /// Unlike the image path, this checks the quota and sets _pickerOpen before the picker opens,
    /// and reserves a slot only after a file is chosen.
    /// </summary>
    private async Task AddVideoFileSourceAsync()
    {
        _addSourceFlyout?.Hide();
        var workspaceEpoch = CaptureDirectorWorkspaceEpoch();
        if (workspaceEpoch == 0 || _busy || _pickerOpen || !_started || _closed) return;
        if (!CanAddSceneLayer)
        {
            ExplainQuota(_scene.Draft.Layers.Length + 1);
            return;
        }
        _busy = true;
        _pickerOpen = true;
        var source = 0;
        StudioVideoFileSource? video = null;
        try
        {
            var picker = new FileOpenPicker { FileTypeFilter = { ".mp4", ".mov" } };
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow!));
            var file = await picker.PickSingleFileAsync();
            if (file is not null && IsDirectorWorkspaceCurrent(workspaceEpoch))
            {
                source = await FreeLayerAsync();
                if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
                if (source == 0)
                {
                    ExplainOccupiedSlots();
                    return;
                }
                var epoch = NewEpoch(source);
                video = new StudioVideoFileSource();
                await video.StartAsync(file.Path, source, epoch);
                // The epoch test fails if the slot's epoch changed after NewEpoch(source) above.
                // If any condition fails, video stays set and is disposed in finally, and the slot
                // is not marked occupied.
                if (IsDirectorWorkspaceCurrent(workspaceEpoch) && CanAddSceneLayer && _epochs.GetValueOrDefault(source) == epoch)
                {
                    _videos[source] = video;
                    // Ownership moves to _videos; clearing the local keeps finally from disposing
                    // a source that is now in use.
                    video = null;
                    _occupied.Add(source);
                    AddSceneLayer(source, StudioSourceKind.VideoFile, file.Path, file.Name);
                }
            }
        }
        catch
        {
            if (source != 0)
            {
                // If video was never stored, finally disposes it as well.
                await DisposeSourceAsync(source);
                _occupied.Remove(source);
            }
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) _draftStatus.Text = T("The Videofile could not be opened.");
        }
        finally
        {
            if (video is not null) await video.DisposeAsync();
            _busy = false;
            _pickerOpen = false;
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) UpdateSourceButtons();
        }
    }

    /// <summary>
    /// Returns true once the draft is committed, even if a later step throws; every rejection goes
    /// through RejectDirectorApply with a failure code. The failure fields are reset first so they
    /// describe only this call.
    /// </summary>
    private async Task<bool> ApplyDirectorAsync()
    {
        _lastDirectorApplyFailureCode = "none";
        _lastDirectorApplyFailureMessage = null;
        _lastDirectorApplyRollbackFailed = false;
        if (!_started || _closed || _busy || _dragging || _pickerOpen || _reservedLinkSlots.Count != 0)
            return RejectDirectorApply("workspace_not_ready", T("Close the current source action before applying the Director draft."));
        // Capacity is checked before any side effect, so this rejection needs no rollback.
        if (!StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
        {
            ExplainQuota(_scene.Draft.Layers.Length);
            return RejectDirectorApply("source_limit", _draftStatus.Text);
        }
        var committed = false;
        var rollbackAttempted = false;
        var rollbackSucceeded = true;
        var primaryChanged = false;
        // The primary descriptor and active runtime sources are captured before anything changes;
        // every rollback restores to this point.
        var checkpoint = StudioApplySideEffectCheckpoint.Capture(
            _vm.CurrentStudioPrimaryDescriptor(),
            ActiveDraftRuntimeSources());
        _busy = true;
        try
        {
            // Source 0 is the primary layer. Single throws unless exactly one exists, and the
            // catch then rolls back.
            var primary = _scene.Draft.Layers.Single(layer => layer.Source == 0);
            // A draft primary with no identity adopts the current primary's identity and name, and
            // the draft is updated with them.
            if (string.IsNullOrWhiteSpace(primary.Identity))
            {
                var current = _vm.CurrentStudioPrimaryDescriptor();
                if (!string.IsNullOrWhiteSpace(current.Identity))
                {
                    primary = primary with { Identity = current.Identity, Name = current.Name };
                    _scene.Update(primary);
                }
            }
            if (!await RestoreLayerSourcesAsync(primary.Identity))
            {
                return RejectDirectorApply("draft_source_unavailable", _draftStatus.Text);
            }
            // Computed before the switch, so a rollback knows whether the primary has to be
            // switched back.
            primaryChanged = checkpoint.PrimaryChanged(primary.Identity);
            if (!string.IsNullOrWhiteSpace(primary.Identity)
                && !await _vm.SelectDirectorScenePrimaryAsync(primary.Identity, primary.Name))
            {
                rollbackAttempted = true;
                rollbackSucceeded = await RollbackDirectorApplySideEffectsAsync(checkpoint, primaryChanged);
                _lastDirectorApplyRollbackFailed = !rollbackSucceeded;
                // The status is replaced only after a successful rollback; otherwise _draftStatus
                // is left as it stands.
                if (rollbackSucceeded) _draftStatus.Text = T("The selected screen could not become the Director primary source.");
                return RejectDirectorApply(
                    rollbackSucceeded ? "primary_switch_rejected" : "rollback_failed",
                    _draftStatus.Text);
            }
            // The window may have closed during the awaits. Code precedence: rollback_failed, then
            // workspace_closed, then source_restore_failed.
            if (!await RestoreKnownDraftInputsAsync() || _closed)
            {
                rollbackAttempted = true;
                rollbackSucceeded = await RollbackDirectorApplySideEffectsAsync(checkpoint, primaryChanged);
                _lastDirectorApplyRollbackFailed = !rollbackSucceeded;
                return RejectDirectorApply(
                    !rollbackSucceeded ? "rollback_failed" : (_closed ? "workspace_closed" : "source_restore_failed"),
                    _draftStatus.Text);
            }
            // Capacity is checked again after the restores, this time with a rollback on failure.
            if (!StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
            {
                rollbackAttempted = true;
                rollbackSucceeded = await RollbackDirectorApplySideEffectsAsync(checkpoint, primaryChanged);
                _lastDirectorApplyRollbackFailed = !rollbackSucceeded;
                if (rollbackSucceeded) ExplainQuota(_scene.Draft.Layers.Length);
                return RejectDirectorApply(rollbackSucceeded ? "source_limit" : "rollback_failed", _draftStatus.Text);
            }
            // committed is set only after push, commit and confirm, so an exception in these three
            // steps still triggers a rollback.
            var replayRevision = PushScene(true);
            _scene.CommitApplied();
            ConfirmAppliedReplayRevision(replayRevision);
            committed = true;
            _sceneSelectionNeedsApply = false;
            ApplySceneAudioPreferences();
            _appliedSceneId = _sceneLibrary?.SelectedId ?? Guid.Empty;
            _appliedSceneName = _sceneLibrary?.Scenes.FirstOrDefault(entry => entry.Id == _sceneLibrary.SelectedId)?.Name ?? T("Scene");
            await SaveDraftAutomaticallyAsync();
            // After a close during the save, the apply still counts as done, but no sources are
            // retired.
            if (_closed) return true;
            // Retires occupied slots that are not reserved for a link, not a retained link
            // session, and not used by an applied layer with a nonzero runtime epoch. For example,
            // an occupied slot 3 with no Source 3 layer in the applied scene is disposed.
            var retired = _occupied.Where(source =>
                !_reservedLinkSlots.Contains(source) &&
                !IsRetainedLinkSession(source) &&
                !_scene.Applied.Layers.Any(layer => layer.Source == source && RuntimeEpoch(layer) != 0)).ToArray();
            foreach (var source in retired)
            {
                await DisposeSourceAsync(source);
                _occupied.Remove(source);
            }
            RefreshDraft();
            return true;
        }
        catch (Exception ex)
        {
            // Rolls back only if no branch above has already tried, so a checkpoint is never
            // restored twice.
            if (!committed && !rollbackAttempted)
            {
                rollbackAttempted = true;
                rollbackSucceeded = await RollbackDirectorApplySideEffectsAsync(checkpoint, primaryChanged);
                _lastDirectorApplyRollbackFailed = !rollbackSucceeded;
            }
            Logger.Log("Studio", $"Director Apply isolated exceptionType={ex.GetType().Name} committed={committed} rollbackRestored={rollbackSucceeded}");
            // After a commit the applied scene stands, so the result is still true and only the
            // status reports the failure.
            if (committed)
            {
                _draftStatus.Text = StudioText.Failed;
                return true;
            }
            if (rollbackSucceeded) _draftStatus.Text = T("The draft could not be applied. The previous Resident sources were kept.");
            return RejectDirectorApply(
                rollbackSucceeded ? "unexpected_exception" : "rollback_failed",
                _draftStatus.Text);
        }
        finally
        {
            // Always runs, so the buttons reflect the cleared _busy on every exit path.
            _busy = false;
            UpdateDraftAction();
            UpdateSourceButtons();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace SelvoNor.Studio;

// Repeats ApplySceneDirectionAsync of StudioWindow.MediaSourcesAndApply.cs (built as ApplyDirectorAsync): left out of the build.
internal sealed partial class StudioWindow
{
    /// <summary>
    /// Applies the draft as the live scene. Each failure before commit rolls the primary camera and
    /// the sources back to the checkpoint. After commit the method returns true even on error,
    /// since the scene is already live.
    /// </summary>
    private async Task<bool> ApplySceneAsync()
    {
        // Diagnostic fields are reset so callers read only this attempt's outcome.
        _lastDirectorApplyFailureCode = "none";
        _lastDirectorApplyFailureMessage = null;
        _lastDirectorApplyRollbackFailed = false;
        if (!_started || _closed || _busy || _dragging || _pickerOpen || _reservedLinkSlots.Count != 0)
            return RejectDirectorApply("workspace_not_ready", StudioText.Text);
        // Capacity is checked before any side effect. The draft is checked again after its inputs
        // are restored.
        if (!StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
        {
            ExplainQuota(_scene.Draft.Layers.Length);
            return RejectDirectorApply("source_limit", _draftStatus.Text);
        }
        bool committed = false;
        bool rollbackStarted = false;
        // Starts true so rejections made before any rollback report their own code rather than
        // rollback_failed.
        bool rollbackRestored = true;
        bool primaryChanged = false;
        StudioApplySideEffectCheckpoint applyCheckpoint = StudioApplySideEffectCheckpoint.Capture(
            _vm.CurrentStudioPrimaryDescriptor(), ActiveDraftRuntimeSources());
        _busy = true;
        try
        {
            var primary = _scene.Draft.Layers.Single(layer => layer.Source == 0);
            // A draft primary without an identity takes the current primary's identity and name.
            if (string.IsNullOrWhiteSpace(primary.Identity))
            {
                var descriptor = _vm.CurrentStudioPrimaryDescriptor();
                if (!string.IsNullOrWhiteSpace(descriptor.Identity))
                {
                    primary = primary with { Identity = descriptor.Identity, Name = descriptor.Name };
                    _scene.Update(primary);
                }
            }
            if (!await PreflightKnownDraftInputsAsync(primary.Identity))
                return RejectDirectorApply("draft_source_unavailable", _draftStatus.Text);
            // Computed before the switch, while the checkpoint still describes the old primary.
            primaryChanged = applyCheckpoint.PrimaryChanged(primary.Identity);
            if (!string.IsNullOrWhiteSpace(primary.Identity) &&
                !await _vm.SelectDirectorScenePrimaryAsync(primary.Identity, primary.Name))
            {
                rollbackStarted = true;
                rollbackRestored = await RollbackDirectorApplySideEffectsAsync(applyCheckpoint, primaryChanged);
                _lastDirectorApplyRollbackFailed = !rollbackRestored;
                if (rollbackRestored) _draftStatus.Text = StudioText.Text;
                return RejectDirectorApply(rollbackRestored ? "primary_switch_rejected" : "rollback_failed", _draftStatus.Text);
            }
            if (!await RestoreKnownDraftInputsAsync() || _closed)
            {
                rollbackStarted = true;
                rollbackRestored = await RollbackDirectorApplySideEffectsAsync(applyCheckpoint, primaryChanged);
                _lastDirectorApplyRollbackFailed = !rollbackRestored;
                return RejectDirectorApply(!rollbackRestored ? "rollback_failed" : _closed ? "workspace_closed" : "source_restore_failed", _draftStatus.Text);
            }
            if (!StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
            {
                rollbackStarted = true;
                rollbackRestored = await RollbackDirectorApplySideEffectsAsync(applyCheckpoint, primaryChanged);
                _lastDirectorApplyRollbackFailed = !rollbackRestored;
                if (rollbackRestored) ExplainQuota(_scene.Draft.Layers.Length);
                return RejectDirectorApply(rollbackRestored ? "source_limit" : "rollback_failed", _draftStatus.Text);
            }
            // committed is set only after push, commit and replay confirmation all return; a throw
            // before that still rolls back.
            long revision = PushScene(true);
            _scene.CommitApplied();
            ConfirmAppliedReplayRevision(revision);
            committed = true;
            _sceneSelectionNeedsApply = false;
            ApplySceneAudioPreferences();
            _appliedSceneId = _sceneLibrary?.SelectedId ?? Guid.Empty;
            _appliedSceneName = _sceneLibrary?.Scenes.FirstOrDefault(entry => entry.Id == _sceneLibrary.SelectedId)?.Name ?? StudioText.Untitled;
            await SaveDraftAutomaticallyAsync();
            if (_closed)
            {
                return true;
            }
            // ToArray takes a snapshot so sources can be removed from _occupied inside the loop.
            // Three kinds of source are kept: reserved link slots, retained link sessions, and
            // sources used by an applied layer with a nonzero runtime epoch.
            foreach (var source in _occupied.Where(source => !_reservedLinkSlots.Contains(source)
                && !IsRetainedLinkSession(source) && !_scene.Applied.Layers.Any(
                    layer => layer.Source == source && RuntimeEpoch(layer) != 0)).ToArray())
            {
                await DisposeSourceAsync(source, false);
                _occupied.Remove(source);
            }
            RefreshDraft(false);
            return true;
        }
        catch (Exception ex)
        {
            // Rollback runs here only for an exception before commit, when no rollback path has
            // started yet.
            if (!committed && !rollbackStarted)
            {
                rollbackStarted = true;
                rollbackRestored = await RollbackDirectorApplySideEffectsAsync(applyCheckpoint, primaryChanged);
                _lastDirectorApplyRollbackFailed = !rollbackRestored;
            }
            Helpers.Logger.Log("Studio", $"Director Apply isolated exceptionType={ex.GetType().Name} committed={committed} rollbackRestored={rollbackRestored}");
            // After commit the scene is live, so the error only marks the status and still reports
            // success.
            if (committed)
            {
                _draftStatus.Text = StudioText.Failed;
                return true;
            }
            if (rollbackRestored) _draftStatus.Text = StudioText.Text;
            return RejectDirectorApply(rollbackRestored ? "unexpected_exception" : "rollback_failed", _draftStatus.Text);
        }
        finally
        {
            _busy = false;
            UpdateDraftAction();
            UpdateSourceButtons();
        }
    }
}

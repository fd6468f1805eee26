using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private async Task AddImageLayerAsync()
    {
        _addSourceFlyout?.Hide();
        long workspaceEpoch = CaptureDirectorWorkspaceEpoch();
        if (workspaceEpoch == 0 || _busy || !_started || _closed) return;
        int source = 0;
        _busy = true;
        try
        {
            source = await FreeLayerAsync();
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            if (source == 0) { ExplainOccupiedSlots(); return; }
            var picker = new FileOpenPicker();
            foreach (var extension in new[] { ".png", ".jpg", ".jpeg", ".bmp" }) picker.FileTypeFilter.Add(extension);
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
            var file = await picker.PickSingleFileAsync();
            if (file is null || !IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            using var bitmap = await LoadImageAsync(file);
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            if (!CanAddSceneLayer) { ExplainQuota(_scene.Draft.Layers.Length + 1); return; }
            ulong epoch = NewEpoch(source);
            var ignored = Array.Empty<byte>();
            StudioSession.OfferBitmap(source, bitmap, epoch, () => CanAcceptSource(source, workspaceEpoch), ref ignored, true);
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) { InvalidateSource(source); return; }
            _occupied.Add(source);
            AddSceneLayer(source, StudioSourceKind.Image, file.Path, file.Name, false);
            KeepImageSnapshot(source, bitmap);
        }
        catch
        {
            if (source != 0)
            {
                InvalidateSource(source);
                _occupied.Remove(source);
            }
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) _status.Text = StudioText.Failed;
        }
        finally
        {
            _busy = false;
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) UpdateSourceButtons();
        }
    }

    private async Task AddVideoLayerAsync()
    {
        _addSourceFlyout?.Hide();
        long workspaceEpoch = CaptureDirectorWorkspaceEpoch();
        if (workspaceEpoch == 0 || _busy || _pickerOpen || !_started || _closed) return;
        if (!CanAddSceneLayer) { ExplainQuota(_scene.Draft.Layers.Length + 1); return; }
        _busy = true;
        _pickerOpen = true;
        int source = 0;
        StudioVideoFileSource? video = null;
        try
        {
            var picker = new FileOpenPicker { FileTypeFilter = { ".mp4", ".mov" } };
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
            var file = await picker.PickSingleFileAsync();
            if (file is null || !IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            source = await FreeLayerAsync();
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            if (source == 0) { ExplainOccupiedSlots(); return; }
            ulong epoch = NewEpoch(source);
            video = new StudioVideoFileSource();
            await video.StartAsync(file.Path, source, epoch);
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch) || !CanAddSceneLayer || !_epochs.GetValueOrDefault(source).Equals(epoch)) return;
            _videos[source] = video;
            video = null;
            _occupied.Add(source);
            AddSceneLayer(source, StudioSourceKind.VideoFile, file.Path, file.Name, false);
        }
        catch
        {
            if (source != 0)
            {
                await DisposeSourceAsync(source, false);
                _occupied.Remove(source);
            }
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) _draftStatus.Text = StudioText.Text;
        }
        finally
        {
            if (video is not null) await video.DisposeAsync();
            _busy = false;
            _pickerOpen = false;
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) UpdateSourceButtons();
        }
    }

    private async Task<bool> ApplySceneAsync()
    {
        _lastDirectorApplyFailureCode = "none";
        _lastDirectorApplyFailureMessage = null;
        _lastDirectorApplyRollbackFailed = false;
        if (!_started || _closed || _busy || _dragging || _pickerOpen || _reservedLinkSlots.Count != 0)
            return RejectDirectorApply("workspace_not_ready", StudioText.Text);
        if (!StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
        {
            ExplainQuota(_scene.Draft.Layers.Length);
            return RejectDirectorApply("source_limit", _draftStatus.Text);
        }
        bool committed = false;
        bool rollbackStarted = false;
        bool rollbackRestored = true;
        bool primaryChanged = false;
        StudioApplySideEffectCheckpoint applyCheckpoint = StudioApplySideEffectCheckpoint.Capture(
            _vm.CurrentStudioPrimaryDescriptor(), ActiveDraftRuntimeSources());
        _busy = true;
        try
        {
            var primary = _scene.Draft.Layers.Single(layer => layer.Source == 0);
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
            if (!committed && !rollbackStarted)
            {
                rollbackStarted = true;
                rollbackRestored = await RollbackDirectorApplySideEffectsAsync(applyCheckpoint, primaryChanged);
                _lastDirectorApplyRollbackFailed = !rollbackRestored;
            }
            Helpers.Logger.Log("Studio", $"Director Apply isolated exceptionType={ex.GetType().Name} committed={committed} rollbackRestored={rollbackRestored}");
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

/*
 * Manages the studio draft scene: it adds layers, pushes the draft or applied scene to the native
 * renderer, and keeps the draft status text and the undo, redo and apply controls current.
 * AddSceneLayer and the other edit paths end in RefreshDraft, which pushes a non-applied preview
 * and then rebuilds the handles, layer rows and buttons. RuntimeEpoch ties each layer to its live
 * runtime entry, and the epochs recorded at apply time let HasDirectorChanges notice restarted
 * sources even when no layer was edited. RollbackDirectorApplySideEffectsAsync undoes sources and
 * primary switches made by a failed apply, and ViewProgramOnMainAsync waits for the native program
 * preview before showing it.
 */
using SelvoNor.Studio;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SelvoNor.Views;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// Returns true only when AdoptWorkspacePrimary hands back a new scene instead of the same
    /// draft instance. In that case the single source 0 layer of that scene is written into the
    /// draft. Single throws if that scene has no source 0 layer or more than one.
    /// </summary>
    private bool AdoptCurrentPrimaryLinkInDraft(bool seedEmptyPrimary = false)
    {
        var current = _vm.CurrentStudioPrimaryDescriptor();
        var draft = _scene.Draft;
        var adopted = draft.AdoptWorkspacePrimary(
            current.Item1, current.Item2,
            _vm.RetainsStudioPrimaryLinkDescriptor(current.Item1),
            _vm.StudioPrimaryOwnerHealthy, _vm.StudioPrimaryMirror, seedEmptyPrimary);
        if (ReferenceEquals(adopted, draft)) return false;
        _scene.Update(adopted.Layers.Single(layer => layer.Source == 0));
        return true;
    }

    private void AddSceneLayer(int source, StudioSourceKind kind, string identity,
        string name, bool mirrorNewCamera = false)
    {
        ShowDraft();
        // Drops control characters and keeps at most 128 characters of the name.
        name = new([.. name.Where(value => !char.IsControl(value)).Take(128)]);
        Guid runtimeId = Guid.NewGuid();
        StudioSceneLayer? sameSourceLayer = null;
        if (kind == StudioSourceKind.Camera)
        {
            // A camera that already has a runtime, or a layer in the applied scene or any library
            // scene, reuses that runtime id and identity (matched ignoring case). The same device
            // then keeps one id across layers and scenes.
            var runtime = _runtimes.Values.FirstOrDefault(value =>
                value.Kind == kind && string.Equals(value.Identity, identity, StringComparison.OrdinalIgnoreCase));
            var retained = _scene.Applied.Layers.FirstOrDefault(layer =>
                layer.Kind == kind && string.Equals(layer.Identity, identity, StringComparison.OrdinalIgnoreCase)) ??
                _sceneLibrary?.Scenes.SelectMany(entry => entry.Scene.Layers).FirstOrDefault(layer =>
                    layer.Kind == kind && string.Equals(layer.Identity, identity, StringComparison.OrdinalIgnoreCase));
            sameSourceLayer = retained;
            runtimeId = runtime?.SourceId ?? sameSourceLayer?.RuntimeId ?? runtimeId;
            identity = runtime?.Identity ?? sameSourceLayer?.Identity ?? identity;
        }
        // True means "inherit from the retained layer". That happens when its override flag is
        // true, or when the flag is null and the layer was mirrored. It is always false with no
        // retained layer, which makes the null-forgiving access below hold.
        bool mirrored = sameSourceLayer?.MirrorOverrideSet == true
            ? true
            : (sameSourceLayer?.MirrorOverrideSet == false
                ? false
                : (sameSourceLayer?.Mirrored ?? false));
        var layer = new StudioSceneLayer
        {
            Id = runtimeId,
            Source = source,
            Kind = kind,
            Identity = identity,
            Name = name,
            Layout = StudioLayout.Default(source),
            Mirrored = mirrored ? sameSourceLayer!.Mirrored : kind == StudioSourceKind.Camera && mirrorNewCamera,
            MirrorOverrideSet = mirrored
        };
        _scene.Add(layer);
        // Registers the runtime for this source slot with its current epoch, or 0 when none is
        // recorded, so RuntimeEpoch can match it to the layer.
        _runtimes[source] = new(kind, identity, _epochs.GetValueOrDefault(source), layer.RuntimeId);
        _selectedSource = source;
        RefreshDraft();
    }

    private long PushScene(bool apply) =>
        PushScene(_scene.Draft, apply);

    private long PushScene(StudioScene scene, bool apply)
    {
        // Nothing is sent before the studio has started, and 0 is returned as the revision.
        if (!_started) return 0;
        // Only an apply opens a replay revision, so preview pushes always return 0.
        long revision = apply ? BeginAppliedReplayRevision() : 0;
        // Booleans become 1/0 for the native layout. Missing picture adjustments fall back to
        // neutral values: brightness 0, contrast 1, saturation 1.
        var native = scene.Layers.Select(layer => new StudioNativeSceneLayer
        {
            Source = layer.Source,
            Visible = layer.Visible ? 1 : 0,
            Fill = layer.Fit == StudioFit.Fill ? 1 : 0,
            Epoch = RuntimeEpoch(layer),
            X = layer.Layout.X,
            Y = layer.Layout.Y,
            Width = layer.Layout.Width,
            Height = layer.Layout.Height,
            Opacity = layer.Layout.Opacity,
            CropX = layer.CropX,
            CropY = layer.CropY,
            CropWidth = layer.CropWidth,
            CropHeight = layer.CropHeight,
            Reserved = layer.TransformFlags,
            Brightness = layer.PrimaryAdjustments?.Brightness ?? 0,
            Contrast = layer.PrimaryAdjustments?.Contrast ?? 1,
            Saturation = layer.PrimaryAdjustments?.Saturation ?? 1
        }).ToArray();
        PushPictureColors(scene, native, apply);
        if (apply)
        {
            // Counts one source when a single-link-only runtime applies its own route scene, and
            // otherwise counts every layer.
            _session.AppliedSourceCount = _singleLinkOnlyRuntime &&
                _singleLinkRoute is { } route && ReferenceEquals(scene, route.Scene)
                ? 1 : native.Length;
            // Snapshot of the epochs at apply time, which HasDirectorChanges compares against the
            // live ones.
            _appliedEpochs.Clear();
            foreach (var layer in scene.Layers) _appliedEpochs[layer.Source] = RuntimeEpoch(layer);
            ApplyVideoLoops(scene);
        }
        return revision;
    }

    /// <summary>
    /// Lists the distinct non-primary sources whose runtime is current, meaning it has a nonzero
    /// epoch.
    /// </summary>
    private int[] ActiveDraftRuntimeSources() =>
        _scene.Draft.Layers.Where(layer => layer.Source != 0 &&
            RuntimeEpoch(layer) != 0).Select(layer => layer.Source).Distinct().ToArray();

    private async Task<bool> RollbackDirectorApplySideEffectsAsync(
        StudioApplySideEffectCheckpoint checkpoint, bool primarySwitchAttempted)
    {
        bool restored = true;
        // Retires only the sources that the checkpoint reports as newly activated. A failure is
        // logged and marks the rollback incomplete, but the remaining sources are still tried.
        foreach (int source in checkpoint.NewlyActivatedSources(ActiveDraftRuntimeSources()))
        {
            try
            {
                await DisposeSourceAsync(source, false);
            }
            catch (Exception cleanup)
            {
                restored = false;
                Logger.Log("Studio", $"Director Apply rollback could not retire source={source} exceptionType={cleanup.GetType().Name}");
            }
        }
        var current = _vm.CurrentStudioPrimaryDescriptor();
        if (primarySwitchAttempted || checkpoint.PrimaryChanged(current.Item1))
        {
            try
            {
                // A blank saved primary identity counts as a failed restore, because there is
                // nothing to switch back to.
                restored &= !string.IsNullOrWhiteSpace(checkpoint.PrimaryIdentity) &&
                    await _vm.SelectDirectorScenePrimaryAsync(checkpoint.PrimaryIdentity!, checkpoint.PrimaryName);
            }
            catch (Exception restore)
            {
                restored = false;
                Logger.Log("Studio", "Director Apply rollback could not restore Raw primary exceptionType=" + restore.GetType().Name);
            }
        }
        if (!restored)
        {
            Logger.Log("Studio",
                $"Director Apply rollback incomplete primarySwitchAttempted={primarySwitchAttempted}");
            _draftStatus.Text = T("s_a98a786412");
        }
        // True only if every retirement and any needed primary restore succeeded.
        return restored;
    }

    private void RefreshDraft(bool requestAutoSync = true)
    {
        UpdatePhoneControlScope();
        this.SynchronizePrimaryControls();
        // Falls back to source 0 when the selected layer is gone from the draft.
        if (!_scene.Draft.Layers.Any(layer => layer.Source == _selectedSource)) _selectedSource = 0;
        try
        {
            // Pushes the draft as a preview without applying. If this throws, the status shows the
            // failure and the UI rebuild below is skipped.
            PushScene(false);
        }
        catch
        {
            _draftStatus.Text = StudioText.Failed;
            return;
        }
        bool changed = HasDirectorChanges;
        // Auto-sync is requested only when the caller allows it and the draft differs from what
        // was applied.
        if (requestAutoSync && changed) _autoSyncRequested = true;
        // With changes and live output, the status shows the applied scene name and the selected
        // library scene name. Otherwise it shows a pending-changes text, or the save issue, or the
        // saved or unsaved text.
        _draftStatus.Text = (changed && HasOutputActivity
            ? T("s_077f9c340f") + _appliedSceneName + " · " +
              T("s_2b1d2a7f52") +
              _sceneLibrary?.Scenes.FirstOrDefault(entry => entry.Id == _sceneLibrary.SelectedId)?.Name
            : (changed ? T("s_1b124c6fc1") :
                _sceneSaveIssue ?? (_sceneSaveConfirmed ? T("s_da7708e820") : T("s_8a93495625"))));
        UpdateDraftAction();
        DrawHandles();
        BuildLayerRows();
        RebuildLinkMixerRows();
        UpdateSourceButtons();
        UpdateQuotaStatus();
    }

    /// <summary>
    /// Returns the runtime epoch only when the source is not 0, a runtime is registered for it, the
    /// runtime matches the layer, and the slot's current epoch equals the runtime's epoch. For
    /// example, current epoch 5 against a runtime recorded at 4 gives 0.
    /// </summary>
    private ulong RuntimeEpoch(StudioSceneLayer layer) =>
        layer.Source != 0 && _runtimes.TryGetValue(layer.Source, out var runtime) &&
            runtime.Matches(layer) && _epochs.GetValueOrDefault(layer.Source) == runtime.Epoch
            ? runtime.Epoch : 0;

    /// <summary>
    /// Also true with no edits when a layer's live epoch differs from its applied snapshot, for
    /// example after a source restart.
    /// </summary>
    private bool HasDirectorChanges =>
        _sceneSelectionNeedsApply || _pendingSceneAudio is not null || _scene.HasChanges ||
        _scene.Draft.Layers.Any(layer => _appliedEpochs.GetValueOrDefault(layer.Source) != RuntimeEpoch(layer));

    private void UpdateDraftAction()
    {
        // The director command state additionally requires the studio to be started and no picker
        // to be open.
        _vm.SetDirectorCommandState(_started && !_busy && !_dragging && !_closed && !_pickerOpen,
            _scene.CanUndo, _scene.CanRedo);
        if (_undoDraft is not null) _undoDraft.IsEnabled = !_busy && !_dragging && !_closed && _scene.CanUndo;
        if (_redoDraft is not null) _redoDraft.IsEnabled = !_busy && !_dragging && !_closed && _scene.CanRedo;
        if (_applyDraft is null) return;
        // Idle means no output activity, no auto-sync requested or queued, and not busy.
        bool idle = !HasOutputActivity && !_autoSyncRequested && !_autoSyncQueued && !_busy;
        string apply = HasOutputActivity
            ? (_sceneSelectionNeedsApply
                ? T("s_7b30a26ec3") +
                  _sceneLibrary?.Scenes.FirstOrDefault(entry => entry.Id == _sceneLibrary.SelectedId)?.Name
                : T("s_971711897f"))
            : T("s_96b4240e58");
        _applyDraft.Content = T("s_06c63813ad");
        ToolTipService.SetToolTip(_applyDraft, apply);
        AutomationProperties.SetName(_applyDraft, apply);
        // The button shows only when there are changes and either output is live or nothing else
        // is pending. The tooltip and automation name share the same text.
        _applyDraft.Visibility = HasDirectorChanges && (HasOutputActivity || idle)
            ? Visibility.Visible : Visibility.Collapsed;
        _applyDraft.IsEnabled = _started && !_busy && !_dragging;
    }

    private async Task ViewProgramOnMainAsync()
    {
        // _programReviewPending blocks overlapping reviews.
        if (!_started || _closed || _busy || _dragging || _programReviewPending) return;
        _programReviewPending = true;
        UpdatePhoneControlScope();
        // A newer review bumps this revision, and an older call that sees the change stops
        // quietly.
        long revision = ++_programReviewRevision;
        try
        {
            var page = FindMainPage(App.MainWindow?.Content) as MainPage;
            if (page is null) throw new InvalidOperationException("Main preview is unavailable.");
            long mainRevision = page.StudioProgramViewRevision;
            ulong request = StudioNative.cc_studio_request_program_preview();
            var deadline = Stopwatch.StartNew();
            // Polls about every 16 ms until the native preview is ready. It leaves without error
            // if the window closes, the studio stops, a newer review starts, or the main page
            // changes or unloads. Waiting past 2 seconds throws.
            while (request != 0 && StudioNative.cc_studio_program_preview_ready(request) != 1)
            {
                if (_closed || !_started || revision != _programReviewRevision ||
                    mainRevision != page.StudioProgramViewRevision || !page.IsLoaded) return;
                if (deadline.Elapsed > TimeSpan.FromSeconds(2))
                    throw new TimeoutException("Applied frame was not presented.");
                await Task.Delay(16);
            }
            if (_closed || !_started || revision != _programReviewRevision ||
                mainRevision != page.StudioProgramViewRevision || !page.IsLoaded) return;
            // A request id of 0 skips the loop, and it is reported here as unavailable.
            if (request == 0 || StudioNative.cc_studio_program_preview_ready(request) != 1)
                throw new InvalidOperationException("Program preview is unavailable.");
            // Switches the view to the program picture and hides the edit canvas.
            _showingCurrent = true;
            _editCanvas.Visibility = Visibility.Collapsed;
            if (_editPictureButton is not null) _editPictureButton.IsChecked = false;
            if (_previewPictureButton is not null) _previewPictureButton.IsChecked = true;
            _vm.IsWatchingStudioProgram = true;
            RefreshPictureBeautySchedule(true);
        }
        catch (Exception exception)
        {
            Logger.Error("Studio", exception, "Program review failed");
            if (!_closed) _draftStatus.Text = T("s_46b4c6056a");
        }
        finally
        {
            // Always clears the pending flag and refreshes the scope and tabs, even when the
            // review returned early or failed.
            _programReviewPending = false;
            UpdatePhoneControlScope();
            RefreshReviewTabs();
        }
    }
}

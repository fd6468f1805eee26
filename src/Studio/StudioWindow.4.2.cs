#pragma warning disable 0109
#nullable disable

namespace SelvoNor.Studio {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading.Tasks;
    using Windows.Foundation;
    using Windows.Foundation.Collections;
    using Windows.Foundation.Metadata;
    using Windows.Graphics.Capture;
    using Windows.Graphics.DirectX;
    using Windows.Graphics.DirectX.Direct3D11;
    using Windows.Graphics.Imaging;
    using Windows.Media;
    using Windows.Storage;
    using Windows.Storage.Pickers;
    using Windows.Storage.Streams;
    using Windows.UI;
    using Microsoft.UI.Composition;
    using Microsoft.UI.Dispatching;
    using Microsoft.UI.Input;
    using Microsoft.UI.Text;
    using Microsoft.UI.Windowing;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Automation;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Documents;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Interop;
    using Microsoft.UI.Xaml.Markup;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Media.Animation;
    using Microsoft.UI.Xaml.Shapes;
    using WinRT;
    using SelvoNor.Helpers;
    using Application = Microsoft.UI.Xaml.Application;
    using Grid = Microsoft.UI.Xaml.Controls.Grid;
    using GridLength = Microsoft.UI.Xaml.GridLength;
    using TimeSpan = System.TimeSpan;
    using Visibility = Microsoft.UI.Xaml.Visibility;
    internal sealed partial class StudioWindow : UserControl {
        void AddSceneLayer(int source, StudioSourceKind kind, string identity, string name, bool mirrorNewCamera = false) {
            ShowDraft();
            name = new string(name.Where(value => !char.IsControl(value)).Take(128).ToArray());
            var liveId = Guid.NewGuid(); /* fresh Picture id */
            StudioSceneLayer library = null;
            if (kind == StudioSourceKind.Camera) {
                var self = _runtimes.Values.FirstOrDefault(value => value.Kind == kind && string.Equals(value.Identity, identity, StringComparison.OrdinalIgnoreCase));
                library = _scene.Applied.Layers.FirstOrDefault(layer => layer.Kind == kind && string.Equals(layer.Identity, identity, StringComparison.OrdinalIgnoreCase)) ?? _sceneLibrary?.Scenes.SelectMany(entry => entry.Scene.Layers).FirstOrDefault(layer => layer.Kind == kind && string.Equals(layer.Identity, identity, StringComparison.OrdinalIgnoreCase));
                liveId = self?.SourceId ?? library?.RuntimeId ?? liveId;
                identity = self?.Identity ?? library?.Identity ?? identity;
            }
            bool mirrored = library?.MirrorOverrideSet is true ? true : library?.MirrorOverrideSet is false ? false : library?.Mirrored == true;
            var layer = new StudioSceneLayer {
                Id = liveId,
                Source = source,
                Kind = kind,
                Identity = identity,
                Name = name,
                Layout = StudioLayout.Default(source),
                Mirrored = mirrored ? library.Mirrored : kind == StudioSourceKind.Camera && mirrorNewCamera,
                MirrorOverrideSet = mirrored
            };
            _scene.Add(layer);
            _runtimes[source] = new StudioSourceRuntime(kind, identity, _epochs.GetValueOrDefault(source), layer.RuntimeId);
            _selectedSource = source;
            RefreshDraft();
        }
        long PushScene(bool apply) => PushScene(_scene.Draft, apply);
        long PushScene(StudioScene scene, bool apply) {
            if (!_started) return 0;
            var revision = apply ? BeginAppliedReplayRevision() : 0L;
            var layers = scene.Layers
                .Select(layer => new StudioNativeSceneLayer { Source = layer.Source, Visible = layer.Visible == false ? 0 : 1, Fill = layer.Fit == StudioFit.Fill ? 1 : 0,
                    Epoch = RuntimeEpoch(layer), X = layer.Layout.X, Y = layer.Layout.Y, Width = layer.Layout.Width, Height = layer.Layout.Height, Opacity = layer.Layout.Opacity,
                    CropX = layer.CropX, CropY = layer.CropY, CropWidth = layer.CropWidth, CropHeight = layer.CropHeight, Reserved = layer.TransformFlags,
                    Brightness = layer.PrimaryAdjustments?.Brightness ?? 0f, Contrast = layer.PrimaryAdjustments?.Contrast ?? 1f, Saturation = layer.PrimaryAdjustments?.Saturation ?? 1f }).ToArray();
            PushPictureColors(scene, layers, apply);
            if (apply) {
                /* A single-link route scene publishes exactly one source. */
                _session.AppliedSourceCount = _singleLinkOnlyRuntime && ReferenceEquals(scene, _singleLinkRoute?.Scene) ? 1 : layers.Length;
                _appliedEpochs.Clear();
                foreach (var layer in scene.Layers) _appliedEpochs[layer.Source] = RuntimeEpoch(layer);
                ApplyVideoLoops(scene);
            }
            return revision;
        }
        bool RejectDirectorApply(string code, string message) {
            _lastDirectorApplyFailureCode = code;
            _lastDirectorApplyFailureMessage = string.IsNullOrWhiteSpace(message) ? StudioText.Failed : message;
            _draftStatus.Text = _lastDirectorApplyFailureMessage;
            return false;
        }
        int[] ActiveDraftRuntimeSources() => _scene.Draft.Layers.Where(layer => layer.Source != 0 && RuntimeEpoch(layer) != 0).Select(layer => layer.Source).Distinct().ToArray();
        async Task<bool> RollbackDirectorApplySideEffectsAsync(StudioApplySideEffectCheckpoint checkpoint, bool primarySwitchAttempted) {
            var restored = true;
            foreach (var source in checkpoint.NewlyActivatedSources(ActiveDraftRuntimeSources())) try {
                await DisposeSourceAsync(source, false);
            } catch (Exception exception) {
                restored = false;
                Logger.Log("Studio", $"Director Apply rollback could not retire source={source} exceptionType={exception.GetType().Name}");
            }
            var currentPrimary = _vm.CurrentStudioPrimaryDescriptor();
            if (primarySwitchAttempted || checkpoint.PrimaryChanged(currentPrimary.identity)) try {
                restored = (!string.IsNullOrWhiteSpace(checkpoint.PrimaryIdentity) && await _vm.SelectDirectorScenePrimaryAsync(checkpoint.PrimaryIdentity, checkpoint.PrimaryName))
                    && restored;
            } catch (Exception exception) {
                restored = false;
                Logger.Log("Studio", "Director Apply rollback could not restore Raw primary exceptionType=" + exception.GetType().Name);
            }
            if (restored) return true;
            Logger.Log("Studio", $"Director Apply rollback incomplete primarySwitchAttempted={primarySwitchAttempted}");
            _draftStatus.Text = T("");
            return false;
        }
        async Task PromoteToMainPictureAndSwitchAsync(int source) {
            if (!_started || _closed || _busy || _dragging || _pickerOpen) return;
            var checkpoint = _scene.CaptureCheckpoint();
            var selectedBefore = _selectedSource;
            var showingCurrentBefore = _showingCurrent;
            if (!_scene.PromoteToMainPicture(source)) return;
            _selectedSource = source;
            ShowDraft();
            RefreshDraft(false);
            if (await ApplyDirectorAsync()) return;
            /* Apply failed: put the editor back where it was. */
            _scene.RestoreCheckpoint(checkpoint);
            _selectedSource = selectedBefore;
            _showingCurrent = showingCurrentBefore;
            if (showingCurrentBefore) {
                _editCanvas.Visibility = Visibility.Collapsed;
                ResumeCurrentView();
                RefreshReviewTabs();
            } else ShowDraft();
            RefreshDraft(false);
            if (_lastDirectorApplyRollbackFailed) _draftStatus.Text = T("");
        }
        void RefreshDraft(bool requestAutoSync = true) {
            UpdatePhoneControlScope();
            this.SynchronizePrimaryControls();
            if (!_scene.Draft.Layers.Any(layer => layer.Source == _selectedSource)) _selectedSource = 0;
            try {
                PushScene(false);
            } catch {
                _draftStatus.Text = StudioText.Failed;
                return;
            }
            var changed = HasDirectorChanges;
            if (requestAutoSync && changed) _autoSyncRequested = true;
            _draftStatus.Text = changed && HasOutputActivity
                ? T("") + _appliedSceneName + " · " + T("") + _sceneLibrary?.Scenes.FirstOrDefault(entry => entry.Id == _sceneLibrary.SelectedId)?.Name
                : !changed ? _sceneSaveIssue ?? (_sceneSaveConfirmed ? T("s_da7708e820") : T("s_8a93495625")) : T("");
            UpdateDraftAction();
            DrawHandles();
            BuildLayerRows();
            RebuildLinkMixerRows();
            UpdateSourceButtons();
            UpdateQuotaStatus();
        }
        ulong RuntimeEpoch(StudioSceneLayer layer) =>
            layer.Source == 0 || !_runtimes.TryGetValue(layer.Source, out var runtime) || !runtime.Matches(layer) || _epochs.GetValueOrDefault(layer.Source) != runtime.Epoch ? 0UL : runtime.Epoch;
        bool HasDirectorChanges => _sceneSelectionNeedsApply || _pendingSceneAudio != null || _scene.HasChanges
            || _scene.Draft.Layers.Any(layer => _appliedEpochs.GetValueOrDefault(layer.Source) != RuntimeEpoch(layer));
        void UpdateDraftAction() {
            _vm.SetDirectorCommandState(_started && !_busy && !_dragging && !_closed && !_pickerOpen, _scene.CanUndo, _scene.CanRedo);
            if (_undoDraft is not null) _undoDraft.IsEnabled = !_busy && !_dragging && !_closed && _scene.CanUndo;
            if (_redoDraft is not null) _redoDraft.IsEnabled = !_busy && !_dragging && !_closed && _scene.CanRedo;
            if (_applyDraft is null) return;
            var idle = !HasOutputActivity && !_autoSyncRequested && !_autoSyncQueued && !_busy;
            var tip = HasOutputActivity
                ? _sceneSelectionNeedsApply ? T("") + _sceneLibrary?.Scenes.FirstOrDefault(entry => entry.Id == _sceneLibrary.SelectedId)?.Name : T("")
                : T("");
            _applyDraft.Content = T("s_06c63813ad");
            ToolTipService.SetToolTip(_applyDraft, tip);
            AutomationProperties.SetName(_applyDraft, tip);
            _applyDraft.Visibility = HasDirectorChanges && (HasOutputActivity || idle) ? Visibility.Visible : Visibility.Collapsed;
            _applyDraft.IsEnabled = _started && !_busy && !_dragging;
        }
        void RefreshReviewTabs() {
            if (_editPictureButton is not null) _editPictureButton.IsChecked = !_showingCurrent;
            if (_previewPictureButton is not null) _previewPictureButton.IsChecked = _showingCurrent;
        }
        void ShowDraft() {
            _programReviewRevision++;
            _showingCurrent = false;
            _editCanvas.Visibility = Visibility.Visible;
            _vm.IsWatchingStudioProgram = false;
            if (_editPictureButton is not null) _editPictureButton.IsChecked = true;
            if (_previewPictureButton is not null) _previewPictureButton.IsChecked = false;
            if (_started) StudioNative.cc_studio_preview_current(0);
            RefreshPictureBeautySchedule(true);
            UpdatePhoneControlScope();
        }
        internal void ResumeCurrentView() {
            if (!_started) return;
            StudioNative.cc_studio_preview_visible(_previewPresented ? 1 : 0);
            if (!_programReviewPending) StudioNative.cc_studio_preview_current(_showingCurrent ? 1 : 0);
            _vm.IsWatchingStudioProgram = _showingCurrent;
            UpdatePhoneControlScope();
        }
        internal void SetPreviewPresented(bool presented) {
            if (_previewPresented == presented) return;
            _previewPresented = presented;
            RefreshPictureBeautySchedule(true);
            UpdatePhoneControlScope();
            _timer.Interval = !presented && !HasOutputActivity ? TimeSpan.FromSeconds(1) : TimeSpan.FromMilliseconds(200);
            if (_started && !_closed) StudioNative.cc_studio_preview_visible(presented ? 1 : 0);
        }
        async Task ViewProgramOnMainAsync() {
            if (!_started || _closed || _busy || _dragging || _programReviewPending) return;
            _programReviewPending = true;
            UpdatePhoneControlScope();
            var revision = ++_programReviewRevision;
            try {
                if (FindMainPage(App.MainWindow?.Content) is not Views.MainPage page) throw new InvalidOperationException("Main preview is unavailable.");
                var mainRevision = page.StudioProgramViewRevision;
                bool Superseded() => _closed || !_started || revision != _programReviewRevision || mainRevision != page.StudioProgramViewRevision || !page.IsLoaded;
                var request = StudioNative.cc_studio_request_program_preview();
                var deadline = System.Diagnostics.Stopwatch.StartNew();
                while (request != 0 && StudioNative.cc_studio_program_preview_ready(request) != 1) {
                    if (Superseded()) return;
                    if (deadline.Elapsed > TimeSpan.FromSeconds(2)) throw new TimeoutException("Applied frame was not presented.");
                    await Task.Delay(16);
                }
                if (Superseded()) return;
                if (request == 0 || StudioNative.cc_studio_program_preview_ready(request) != 1) throw new InvalidOperationException("Program preview is unavailable.");
                _showingCurrent = true;
                _editCanvas.Visibility = Visibility.Collapsed;
                if (_editPictureButton is not null) _editPictureButton.IsChecked = false;
                if (_previewPictureButton is not null) _previewPictureButton.IsChecked = true;
                _vm.IsWatchingStudioProgram = true;
                RefreshPictureBeautySchedule(true);
            } catch (Exception exception) {
                Logger.Error("Studio", exception, "Program review failed");
                if (!_closed) _draftStatus.Text = T("");
            } finally {
                _programReviewPending = false;
                UpdatePhoneControlScope();
                RefreshReviewTabs();
            }
        }
    }
}

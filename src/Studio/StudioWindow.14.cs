using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Windows.Foundation;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl {
    private void BuildSceneControls(StackPanel controls) {
        if (_sceneButtons.ColumnDefinitions.Count == 0) {
            _sceneButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _sceneButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
        var grid = new Grid { ColumnSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var title = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        title.Children.Add(new FontIcon { Glyph = "\uE8B7", FontSize = 17 });
        title.Children.Add(new TextBlock { Text = T("windows/shell/scenes"), FontWeight = FontWeights.SemiBold });
        grid.Children.Add(title);
        var sceneActions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        var createSceneIcon = new FontIcon { Glyph = "\uE710", FontSize = 16 };
        var createScene = new Button {
            Content = createSceneIcon,
            MinWidth = 30,
            MinHeight = 30,
            Padding = new Thickness(4)
        };
        AutomationProperties.SetAutomationId(createScene, "StudioSceneCreate");
        string createSceneName = T("windows/shell/add_scene");
        AutomationProperties.SetName(createScene, createSceneName);
        ToolTipService.SetToolTip(createScene, createSceneName);
        createScene.Click += async (_, _) => await CreateNamedSceneAsync();
        sceneActions.Children.Add(createScene);
        Grid.SetColumn(sceneActions, 1);
        grid.Children.Add(sceneActions);
        controls.Children.Add(grid);
        controls.Children.Add(_sceneButtons);
        _sceneName.Header = T("windows/shell/name1");
        var sceneRow = new StackPanel { Spacing = 6 };
        sceneRow.Children.Add(_sceneName);
        var saveScene = new Button { Content = T("common/save") };
        saveScene.Click += async (_, _) => await SaveNamedSceneAsync();
        sceneRow.Children.Add(saveScene);
        var removeScene = new Button { Content = T("common/delete") };
        _removeScene = removeScene;
        AutomationProperties.SetAutomationId(removeScene, "StudioSceneDelete");
        removeScene.Click += async (_, _) => await RemoveNamedSceneAsync();
        sceneRow.Children.Add(removeScene);
        var duplicateScene = new Button { Content = T("s_43ccf6770b") };
        duplicateScene.Click += async (_, _) => await SaveNamedSceneAsync();
        sceneRow.Children.Add(duplicateScene);
        var manageScenes = new Button {
            Content = new FontIcon { Glyph = "\uE70D", FontSize = 12 },
            MinWidth = 26,
            MinHeight = 30,
            Padding = new Thickness(4),
            Flyout = new Flyout { Content = sceneRow }
        };
        string manageScenesName = T("windows/shell/manage_scenes");
        AutomationProperties.SetAutomationId(manageScenes, "StudioSceneManage");
        AutomationProperties.SetName(manageScenes, manageScenesName);
        ToolTipService.SetToolTip(manageScenes, manageScenesName);
        sceneActions.Children.Add(manageScenes);
        var recoveryActions = new Grid { ColumnSpacing = 6 };
        recoveryActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        recoveryActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _undoCollection = new Button { Content = T("windows/shell/undo"), IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Stretch };
        _redoCollection = new Button { Content = T("windows/shell/redo"), IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Stretch };
        AutomationProperties.SetAutomationId(_undoCollection, "StudioSceneUndo");
        AutomationProperties.SetAutomationId(_redoCollection, "StudioSceneRedo");
        _undoCollection.Click += async (_, _) => await RestoreSceneCollectionAsync(redo: false);
        _redoCollection.Click += async (_, _) => await RestoreSceneCollectionAsync(redo: true);
        recoveryActions.Children.Add(_undoCollection);
        Grid.SetColumn(_redoCollection, 1);
        recoveryActions.Children.Add(_redoCollection);
        sceneRow.Children.Add(recoveryActions);
    }

    private void InitializeSceneLibrary() {
        try {
            var currentPrimary = _vm.CurrentStudioPrimaryDescriptor();
            bool alignLegacyBuiltInMirror = (_vm.StudioPrimaryVideoDevice ?? _vm.SelectedVideoDevice)?.IsBuiltInCamera == true
                && !string.IsNullOrWhiteSpace(currentPrimary.SourceKey);
            StudioScene AlignLegacySceneMirror(StudioScene scene)
                => alignLegacyBuiltInMirror
                    ? scene.AlignLegacyPrimaryMirror(currentPrimary.SourceKey, _initialSingleViewAppearance.Mirrored)
                    : scene;
            StudioSceneLibrary AlignLegacyLibraryMirror(StudioSceneLibrary sceneLibrary)
                => alignLegacyBuiltInMirror
                    ? sceneLibrary.AlignLegacyPrimaryMirror(currentPrimary.SourceKey, _initialSingleViewAppearance.Mirrored)
                    : sceneLibrary;
            string saved = ReadSceneSetting(SceneLibraryKey, "Studio.Director.SceneLibrary.v1");
            if (saved.Length > 0) {
                _sceneLibrary = AlignLegacyLibraryMirror(StudioSceneLibrary.Decode(saved).CanonicalizeCameras(_scene.Applied, Array.Empty<(int, StudioSourceRuntime)>()));
                var active = _sceneLibrary.Scenes.First(item => item.Id == _sceneLibrary.SelectedId);
                _scene.Edit(active.Scene);
                _pendingSceneAudio = active.Audio?.ToArray();
            } else {
                string draft = ReadSceneSetting(SceneKey, "Studio.Director.Scene.v1");
                if (draft.Length > 0) {
                _scene.Edit(AlignLegacySceneMirror(StudioScene.Decode(draft))); } else {
                    byte[]? lookSnapshot = _initialSingleViewAppearance.StoredLookBytes;
                    if (lookSnapshot != null) {
                        var expectedLook = _initialSingleViewAppearance.Look;
                        if (expectedLook != null) {
                            string savedLookId = StudioLookStore.Default.Save(lookSnapshot,
                                expectedLook.Id.StartsWith("online.", StringComparison.Ordinal),
                                expectedLook.Id.StartsWith("monitor.", StringComparison.Ordinal));
                            if (savedLookId != expectedLook.Id)
                                throw new InvalidDataException("Scene look snapshot changed.");
                        }
                    }
                    _scene.Update(_initialSingleViewAppearance.ApplyTo(
                        _scene.Draft.Layers.Single(layer => layer.Source == StudioSourceKind.Camera)));
                    if (_initialSingleViewAppearance.LookPermissionMissing)
                        _vm.ShowToast(T("s_ca2266107c"), null);
                }
                _sceneLibrary = StudioSceneLibrary.FromLegacy(_scene.Draft, T("windows/shell/scene_1")).CanonicalizeCameras(_scene.Applied, Array.Empty<(int, StudioSourceRuntime)>());
            }
        } catch {
            _sceneLibrary = StudioSceneLibrary.FromLegacy(_scene.Draft, T("windows/shell/scene_1"));
            _automaticScenePersistenceAllowed = false;
            _draftStatus.Text = T("windows/shell/scene_ratio_retry");
        }
        RefreshSceneButtons();
        UpdateQuotaStatus();
        UpdateProgramReplay();
    }

    private void RefreshSceneButtons() {
        _sceneButtons.Children.Clear();
        _sceneButtons.RowDefinitions.Clear();
        if (_sceneLibrary == null) return;
        _refreshingSceneQuick = true;
        try {
            _sceneQuick.ItemsSource = _sceneLibrary.Scenes;
            _sceneQuick.SelectedItem = _sceneLibrary.Scenes.First(item => item.Id == _sceneLibrary.SelectedId);
        } finally { _refreshingSceneQuick = false; }
        int index = 0;
        foreach (var item in _sceneLibrary.Scenes) {
            int column = index % 2;
            int row = index / 2;
            if (column == 0) _sceneButtons.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var label = new TextBlock {
                Text = DisplayLinkName(item.Name),
                TextTrimming = TextTrimming.CharacterEllipsis,
                FontSize = 13,
                FontWeight = FontWeights.SemiBold
            };
            var button = new Button {
                Content = label,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                MinWidth = 0,
                MinHeight = 36,
                Padding = new Thickness(7, 6, 7, 6),
                CornerRadius = new CornerRadius(8)
            };
            index++;
            AutomationProperties.SetAutomationId(button, "StudioSceneSelect" + index);
            AutomationProperties.SetItemStatus(button, item.Id == _sceneLibrary.SelectedId ? T("s_bb5ae5787c") : "");
            if (item.Id == _sceneLibrary.SelectedId) button.Style = Application.Current.Resources["AccentButtonStyle"] as Style;
            ToolTipService.SetToolTip(button, FormattableString.Invariant($"{item.Name} · Ctrl+{index}\n{T("s_8dea758840")}"));
            var accelerator = new KeyboardAccelerator {
                Key = (Windows.System.VirtualKey)(0x31 + index - 1),
                Modifiers = Windows.System.VirtualKeyModifiers.Control
            };
            accelerator.Invoked += async (_, args) => {
                args.Handled = true;
                await SelectNamedSceneAsync(item.Id);
            };
            button.KeyboardAccelerators.Add(accelerator);
            button.Click += async (_, _) => await SelectNamedSceneAsync(item.Id);
            Grid.SetColumn(button, column);
            Grid.SetRow(button, row);
            _sceneButtons.Children.Add(button);
        }
        _sceneName.Text = DisplayLinkName(_sceneLibrary.Scenes.First(item => item.Id == _sceneLibrary.SelectedId).Name);
        UpdateCollectionActions();
    }

    private async Task<bool> SelectNamedSceneAsync(
        Guid id,
        StudioSceneLibrary? restoredCollection = null) {
        if (!_started || _closed || _busy || _dragging || _sceneLibrary == null) return false;
        int targetPosition = Array.FindIndex(
            (restoredCollection ?? _sceneLibrary).Scenes,
            item => item.Id == id);
        if (!_vm.CreationAllowance.AdmitsScene(
                targetPosition, id == _sceneLibrary.SelectedId)) {
            ExplainSceneQuota();
            return false;
        }
        _busy = true;
        try {
            return await _scenePersistence.RunAsync(async () => {
                if (_closed || _sceneLibrary == null) return false;
                StudioSceneLibrary collectionBefore = RememberDraftInLibrary();
                var selected = collectionBefore.Scenes.First(item => item.Id == id);
                if (!_vm.Membership.Context.CanCreateScene(selected.Scene) ||
                    selected.Audio.Length > CloudEntitlementContext.CreativeIndices.MaxOutputTracks) {
                    ExplainSceneQuota();
                    return false;
                }
                StudioSceneAudio[]? selectedAudio = _pendingSceneAudio ?? selected.Audio;
                _scene.Edit(selected.Scene);
                _scene.Reject();
                _sceneLibrary = restoredCollection == null || restoredCollection.SelectedId != id
                    ? collectionBefore with { SelectedId = id }
                    : restoredCollection;
                await SaveNamedSceneAuxiliaryAsync();
                _pendingSceneAudio = selectedAudio;
                if (!ApplySelectedSceneRuntime(reconnectVideo: _device != null))
                    return false;
                return true;
            });
        } catch (ArgumentException) {
            _draftStatus.Text = T("windows/membership/ratio_change_fallback");
            return false;
        } catch (Exception error) {
            Logger.Error("Studio", error, "Scene selection failed");
            _draftStatus.Text = T("s_1652130865");
            return false;
        } finally {
            _busy = false;
            UpdateSourceButtons();
        }
    }

    private async Task CreateNamedSceneAsync() {
        if (_busy || _dragging || _closed || _sceneLibrary == null) return;
        if (_sceneLibrary.Scenes.Length >= _vm.CreationAllowance.Scenes) {
            ExplainSceneQuota();
            return;
        }
        if (_sceneLibrary.Scenes.Length >= 8) {
            _draftStatus.Text = T("windows/shell/max_normal_scenes");
            return;
        }
        var library = RememberDraftInLibrary();
        var scene = new StudioNamedScene {
            Name = library.NextSceneName(T("windows/shell/scene_1")),
            Scene = _scene.Draft.Copy(),
            Audio = CaptureSceneAudio()
        };
        _sceneLibrary = library with {
            SelectedId = scene.Id,
            Scenes = library.Scenes.Append(scene).ToArray()
        };
        RefreshSceneButtons();
        await SaveNamedSceneAsync();
        if (_sceneLibrary != null) _collectionHistory.Record(library, _sceneLibrary);
        UpdateCollectionActions();
    }

    private StudioSceneLibrary RememberDraftInLibrary() => _sceneLibrary! with {
        Scenes = _sceneLibrary!.Scenes.Select(entry => entry.Id == _sceneLibrary.SelectedId
            ? entry with {
                Scene = _scene.Draft.Copy(),
                Audio = CaptureSceneAudio()
            }
            : entry).ToArray()
    };

    private async Task SaveNamedSceneAsync() {
        if (_busy || _dragging || _closed || _sceneLibrary == null) return;
        string name = StudioSceneLibrary.CleanName(_sceneName.Text);
        if (name.Length == 0) { _draftStatus.Text = T("s_dfab805d03"); return; }
        _busy = true;
        try {
            await _scenePersistence.RunAsync(async () => {
                _sceneLibrary = RememberDraftInLibrary().WithSelectedName(name);
                await SaveNamedSceneAuxiliaryAsync();
            });
            if (!_closed) { RefreshSceneButtons(); _draftStatus.Text = T("windows/shell/scene_saved"); }
        } catch (Exception error) {
            Logger.Error("Studio", error, "Scene save failed");
            _sceneSaveIssue = T("windows/shell/scene_encode_failed");
            _draftStatus.Text = _sceneSaveIssue;
        } finally {
            _busy = false;
            UpdateSourceButtons();
            UpdateAudioSaveRetry();
        }
    }

    private async Task SaveDraftAutomaticallyAsync() {
        if (!_automaticScenePersistenceAllowed || _sceneLibrary == null || _closed) {
            _sceneSaveIssue = T("s_b41b211160");
            return;
        }
        try {
            await _scenePersistence.RunAsync(async () => {
                if (_closed || _sceneLibrary == null) return;
                StudioSceneLibrary library = RememberDraftInLibrary()
                    .CanonicalizeCameras(_scene.Applied, _runtimes.Select(pair => (pair.Key, pair.Value)));
                var snapshot = new Dictionary<string, string> {
                    [SceneLibraryKey] = library.Encode(),
                    [SceneKey] = _scene.Draft.Encode()
                };
                if (!await Task.Run(() => AppSettings.Instance.TrySetStringsAndFlush(snapshot)))
                    throw new IOException("Automatic scene persistence failed.");
                _sceneLibrary = library;
                _sceneSaveIssue = null;
                _sceneSaveConfirmed = true;
            });
        } catch (Exception error) {
            Logger.Error("Studio", error, "Automatic scene save failed; previous bytes retained");
            _sceneSaveIssue = T("s_c54562ddb6");
            _draftStatus.Text = _sceneSaveIssue;
        }
    }

    private void UpdateCollectionActions() {
        if (_removeScene != null) {
            _removeScene.IsEnabled = !_busy && !_dragging && _sceneLibrary?.Scenes.Length > 1;
            ToolTipService.SetToolTip(_removeScene, T("windows/shell/remove_current_scene"));
        }
        if (_undoCollection != null) _undoCollection.IsEnabled = !_busy && !_dragging && _collectionHistory.CanUndo;
        if (_redoCollection != null) _redoCollection.IsEnabled = !_busy && !_dragging && _collectionHistory.CanRedo;
    }

    private async Task RestoreSceneCollectionAsync(bool redo) {
        if (_busy || _dragging || _closed || _sceneLibrary == null) return;
        var candidate = redo ? _collectionHistory.NextRedo : _collectionHistory.NextUndo;
        if (candidate == null) return;
        candidate = candidate with { ReplayTarget = _sceneLibrary.ReplayTarget };
        StudioSceneLibrary current = RememberDraftInLibrary();
        if (!await SelectNamedSceneAsync(candidate.SelectedId, candidate) || _closed) return;
        if (redo) _collectionHistory.CompleteRedo(current); else _collectionHistory.CompleteUndo(current);
        await SaveNamedSceneAsync();
        UpdateCollectionActions();
    }

    private void UpdateQuotaStatus() {
        _lastVisualLimit = VisualLimit;
        _quotaStatus.Text = _vm.BrandBadgeText + " · " + T("windows/membership/sources_visual_limit") + " "
            + _scene.Draft.Layers.Length + "/" + _lastVisualLimit + " · " + T("s_a24dfd7057");
        if (_sceneLibrary != null)
            _quotaStatus.Text += "\n" + L10n.L("windows/membership/scene_quota",
                new object[] { _sceneLibrary.Scenes.Length, _vm.CreationAllowance.Scenes });
        if (_scene.Draft.Layers.Length > _lastVisualLimit)
            _quotaStatus.Text += "\n" + L10n.L("windows/membership/picture_over_limit");
    }

    private void ExplainSceneQuota() {
        string limit = L10n.L("windows/membership/scene_limit", new object[] { _vm.CreationAllowance.Scenes });
        _draftStatus.Text = limit;
    }

    private void ExplainQuota(int count) {
        _draftStatus.Text = L10n.L("windows/membership/picture_limit", new object[] { VisualLimit, count });
        UpdateQuotaStatus();
        _vm.ShowMembershipQuotaTip("studio_inputs", "studio.input_quota",
            _draftStatus.Text);
    }

    private bool AdmitNewOutput() {
        if (_singleLinkOnlyRuntime) {
            if (SingleLinkProgramOutputIsCurrent()) return true;
            ExplainQuota(1);
            return false;
        }
        try {
            _scene.OutputForStart(_vm.CreationAllowance);
            return true;
        } catch (ArgumentException) {
            ExplainQuota(_scene.Applied.Layers.Length);
            return false;
        }
    }

    internal bool RequestsSingleLinkProgramSurface =>
        !_vm.IsDirectorMode && (_singleLinkPresentationPending || _singleLinkPresentationVisible);

    internal bool IsSingleLinkProgramPresented =>
        !_vm.IsDirectorMode && _singleLinkPresentationVisible && _singleLinkRoute is { } route &&
        IsSingleLinkLeaseCurrent(route, true);
}

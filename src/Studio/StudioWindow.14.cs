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
}

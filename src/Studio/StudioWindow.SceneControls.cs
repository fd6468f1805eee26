/*
 * Builds the studio's scene panel and carries out scene selection, scene saving and the quota
 * messages they can show. The panel's buttons lead to CreateNamedSceneAsync, SaveNamedSceneAsync,
 * OnRemoveCollection and RestoreSceneCollectionAsync. Selecting and saving both set _busy and do
 * their work inside _scenePersistence.RunAsync. In finally, whatever the outcome, both clear _busy
 * and call UpdateSourceButtons. Both assign _sceneLibrary before awaiting
 * SaveNamedSceneAuxiliaryAsync, because that method persists whatever _sceneLibrary holds.
 * Refusals are reported through _draftStatus, and UpdateQuotaStatus rebuilds the _quotaStatus
 * summary.
 */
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
        // The column check stops repeated builds from adding more than two equal columns to
        // _sceneButtons.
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
        // The name box, save, delete, duplicate and undo/redo controls live in sceneRow, which is
        // shown only through the manage button's flyout below.
        var sceneRow = new StackPanel { Spacing = 6 };
        sceneRow.Children.Add(_sceneName);
        var saveScene = new Button { Content = T("common/save") };
        saveScene.Click += async (_, _) => await SaveNamedSceneAsync();
        sceneRow.Children.Add(saveScene);
        var removeScene = new Button { Content = T("common/delete") };
        _removeScene = removeScene;
        AutomationProperties.SetAutomationId(removeScene, "StudioSceneDelete");
        removeScene.Click += async (_, _) => await OnRemoveCollection();
        sceneRow.Children.Add(removeScene);
        var duplicateScene = new Button { Content = T("s_43ccf6770b") };
        duplicateScene.Click += async (_, _) => await CreateNamedSceneAsync();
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

    private async Task<bool> SelectNamedSceneAsync(
        Guid id,
        StudioSceneLibrary? restoredCollection = null) {
        // Refuses while the studio is not started, is closing, is busy, is mid-drag or has no
        // library, and returns false to say nothing changed.
        if (!_started || _closed || _busy || _dragging || _sceneLibrary == null) return false;
        // When a restored collection is given, the position is looked up there, so the quota is
        // judged against the collection being brought back rather than the current one.
        int targetPosition = Array.FindIndex(
            (restoredCollection ?? _sceneLibrary).Scenes,
            item => item.Id == id);
        // The quota check uses the scene's position and whether it is already selected. A refused
        // scene only shows the scene limit.
        if (!_vm.CreationAllowance.AdmitsScene(
                targetPosition, id == _sceneLibrary.SelectedId)) {
            ExplainSceneQuota();
            return false;
        }
        _busy = true;
        try {
            // The work is queued on the persistence coordinator, so the closed and library checks
            // are made again when it actually runs.
            return await _scenePersistence.RunAsync(async () => {
                if (_closed || _sceneLibrary == null) return false;
                // The library with the current draft remembered in it becomes the base that the
                // new selection is written onto.
                StudioSceneLibrary collectionBefore = RememberDraftInLibrary();
                // First throws when the id is missing. That exception lands in the general catch,
                // which logs it and returns false.
                var selected = (restoredCollection ?? collectionBefore).Scenes.First(item => item.Id == id);
                // A scene is also refused when it carries more audio entries than _mixerGains has
                // tracks. For example, 5 audio entries against 4 gains is refused.
                if (!StudioCapacity.Admits(selected.Scene, _vm.CreationAllowance) ||
                    selected.Audio.Length > _mixerGains.Length) {
                    ExplainSceneQuota();
                    return false;
                }
                StudioSceneAudio[]? selectedAudio = selected.Audio;
                _scene.Edit(selected.Scene);
                _scene.Reject();
                // A restored collection that already selects this id is kept as it is. Otherwise
                // the remembered library only gets the new SelectedId.
                _sceneLibrary = restoredCollection == null || restoredCollection.SelectedId != id
                    ? collectionBefore with { SelectedId = id }
                    : restoredCollection;
                // _sceneLibrary is assigned before this call because SaveNamedSceneAuxiliaryAsync
                // persists whatever _sceneLibrary holds and throws if the flush fails.
                await SaveNamedSceneAuxiliaryAsync();
                // The scene's sound preferences wait in _pendingSceneAudio and are not pushed to
                // the mixer here.
                _pendingSceneAudio = selectedAudio;
                if (!ApplySelectedSceneRuntime(reconnectVideo: _started))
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

    private async Task SaveNamedSceneAsync() {
        if (_busy || _dragging || _closed || _sceneLibrary == null) return;
        // The name is cleaned first, and a name that is empty after cleaning is refused before
        // _busy is set.
        string name = StudioSceneLibrary.CleanName(_sceneName.Text);
        if (name.Length == 0) { _draftStatus.Text = T("s_dfab805d03"); return; }
        _busy = true;
        try {
            await _scenePersistence.RunAsync(async () => {
                // The selected scene takes the current draft and the new name, then the whole
                // collection is written through the shared persistence method.
                _sceneLibrary = RememberDraftInLibrary().WithSelectedName(name);
                await SaveNamedSceneAuxiliaryAsync();
            });
            // The button refresh and success message are skipped if the window closed during the
            // save.
            if (!_closed) { RefreshSceneButtons(); _draftStatus.Text = T("windows/shell/scene_saved"); }
        } catch (Exception error) {
            Logger.Error("Studio", error, "Scene save failed");
            // The issue is kept in _sceneSaveIssue as well as shown. A later successful write
            // through SaveNamedSceneAuxiliaryAsync clears it.
            _sceneSaveIssue = T("windows/shell/scene_encode_failed");
            _draftStatus.Text = _sceneSaveIssue;
        } finally {
            _busy = false;
            UpdateSourceButtons();
            UpdateAudioSaveRetry();
        }
    }

    private void UpdateQuotaStatus() {
        // The limit is cached in _lastVisualLimit and shown as used/limit, so 3 layers with a
        // limit of 4 read 3/4. A draft over the limit, such as 5/4, gets an extra warning line.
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
        // The status text is set before the membership tip is shown, so the tip reuses the same
        // message.
        UpdateQuotaStatus();
        _vm.ShowMembershipQuotaTip("studio_inputs", "studio.input_quota",
            _draftStatus.Text);
    }

    /// <summary>
    /// True only outside director mode, while the single-link presentation is visible and its route
    /// still passes the lease check. A null route gives false.
    /// </summary>
    internal bool IsSingleLinkProgramPresented =>
        !_vm.IsDirectorMode && _singleLinkPresentationVisible && _singleLinkRoute is { } route &&
        IsSingleLinkLeaseCurrent(route, true);
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Effects;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Net.WebSockets;
using System.Threading.Channels;
using Brush = Microsoft.UI.Xaml.Media.Brush;
using Button = Microsoft.UI.Xaml.Controls.Button;
using CheckBox = Microsoft.UI.Xaml.Controls.CheckBox;
using Color = Windows.UI.Color;
using ColorHelper = Microsoft.UI.ColorHelper;
using ComboBox = Microsoft.UI.Xaml.Controls.ComboBox;
using FontFamily = Microsoft.UI.Xaml.Media.FontFamily;
using Image = Microsoft.UI.Xaml.Controls.Image;
using Panel = Microsoft.UI.Xaml.Controls.Panel;
using Point = Windows.Foundation.Point;
using Size = Windows.Foundation.Size;
using NumberBox = Microsoft.UI.Xaml.Controls.NumberBox;
using Grid = Microsoft.UI.Xaml.Controls.Grid;
using LinearGradientBrush = Microsoft.UI.Xaml.Media.LinearGradientBrush;
using RadialGradientBrush = Microsoft.UI.Xaml.Media.RadialGradientBrush;
using RowDefinition = Microsoft.UI.Xaml.Controls.RowDefinition;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow
{

    private void RefreshSceneButtons()
    {
        _sceneButtons.Children.Clear();
        _sceneButtons.RowDefinitions.Clear();
        if (_sceneLibrary is null)
        {
            return;
        }
        _refreshingSceneQuick = true;
        try
        {
            _sceneQuick.ItemsSource = _sceneLibrary.Scenes;
            _sceneQuick.SelectedItem = _sceneLibrary.Scenes.First(item => item.Id == _sceneLibrary.SelectedId);
        }
        finally
        {
            _refreshingSceneQuick = false;
        }

        var index = 0;
        foreach (var item in _sceneLibrary.Scenes)
        {
            var current = index;
            if (current % 2 == 0)
            {
                _sceneButtons.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            var button = new Button
            {
                Content = new TextBlock
                {
                    Text = DisplayLinkName(item.Name),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    FontSize = 13,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
                },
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
            if (item.Id == _sceneLibrary.SelectedId)
            {
                button.Style = Microsoft.UI.Xaml.Application.Current.Resources["AccentButtonStyle"] as Style;
            }
            ToolTipService.SetToolTip(button, item.Name + " · Ctrl+" + index + "\n" + T("s_8dea758840"));
            var accelerator = new KeyboardAccelerator
            {
                Key = (Windows.System.VirtualKey)(Windows.System.VirtualKey.Number1 + current),
                Modifiers = Windows.System.VirtualKeyModifiers.Control
            };
            accelerator.Invoked += async (_, e) =>
            {
                e.Handled = true;
                await SelectNamedSceneAsync(item.Id);
            };
            button.KeyboardAccelerators.Add(accelerator);
            button.Click += async (_, _) => await SelectNamedSceneAsync(item.Id);
            Grid.SetColumn(button, current % 2);
            Grid.SetRow(button, current / 2);
            _sceneButtons.Children.Add(button);
        }
        _sceneName.Text = DisplayLinkName(_sceneLibrary.Scenes.First(item => item.Id == _sceneLibrary.SelectedId).Name);
        UpdateCollectionActions();
    }

    private async Task<bool> SelectNamedSceneAsync(Guid id, StudioSceneLibrary? restoredCollection = null)
    {
        if (!_started || _closed || _busy || _dragging || _sceneLibrary is null)
        {
            return false;
        }
        var targetIndex = Array.FindIndex((restoredCollection ?? _sceneLibrary).Scenes, item => item.Id == id);
        if (!_vm.CreationAllowance.AdmitsScene(targetIndex, id == _sceneLibrary.SelectedId))
        {
            ExplainSceneQuota();
            return false;
        }
        _busy = true;
        try
        {
            return await _scenePersistence.RunAsync(async () =>
            {
                var switchingScene = restoredCollection is not null || id != _sceneLibrary.SelectedId;
                var previousPendingAudio = _pendingSceneAudio;
                var previousPendingMirrors = _pendingPictureMirrorSettings is null
                    ? null
                    : new Dictionary<int, StudioPictureMirrorSetting>(_pendingPictureMirrorSettings);
                var current = _sceneLibrary;
                string previousFingerprint = "";
                if (restoredCollection is null)
                {
                current = RememberDraftInLibrary();
                previousFingerprint = _scene.Draft.Encode();
                }
                var target = (restoredCollection ?? current).Scenes.First(item => item.Id == id);
                if (!(await EnterValidPictureFreeDraftAsync()
                        || await ResetPictureFreeDraftIfIdleAsync()))
                {
                    _draftStatus.Text = T("studio.picture.too_many");
                    return false;
                }
                _scene.Edit(target.Scene);
                _pictureDeviceMirrorOverrides.Clear();
                _collectionLibraryForDeviceMirror = null;
                _pictureMirrorKeysConfiguredForDraft.Clear();
                current = current with { SelectedId = id };
                _sceneLibrary = current;
                if (restoredCollection is not null || target.Audio is not null)
                {
                    _pendingSceneAudio = target.Audio?.ToArray();
                    _pendingPictureMirrorSettings = target.PictureMirrors?.ToDictionary(
                        setting => setting.PictureId,
                        setting => setting);
                    if (restoredCollection is not null)
                    {
                        await ConfigureDetectedPicturesAsync();
                    }
                }
                if (restoredCollection is not null || switchingScene)
                {
                    ClearSceneDeviceOwnerDraft();
                }
                RefreshSceneButtons();
                RaiseSceneTransitionChanged();
                if (switchingScene)
                {
                    var useInstantReplayTransition = _vm.IsDirectorMode && !_ableton.State.Link.Enabled;
                    _replayTargetHasRuntimeDelta = _vm.IsDirectorMode;
                    if (restoredCollection is not null)
                    {
                        _replayTargetSceneId = restoredCollection.ReplayTarget.PendingContentId ?? Guid.Empty;
                        _replayTargetCollectionRevision = restoredCollection.ReplayTarget.PendingCollectionRevision;
                    }
                    else
                    {
                        _replayTargetSceneId = id;
                        _replayTargetCollectionRevision = current.ReplayTarget.PendingCollectionRevision;
                    }
                    if (useInstantReplayTransition)
                    {
                        try
                        {
                            await ReplayActualProgramAsync(
                                startLink: false,
                                advanceTimeline: false,
                                refreshThumbnail: true);
                        }
                        catch (Exception ex)
                        {
                            var rollbackSettings = previousPendingMirrors is null
                                ? null
                                : StudioSceneAudio.All.Select(setting =>
                                    previousPendingMirrors.TryGetValue(setting.PictureId, out var mirror)
                                        ? setting with { Mirrored = mirror.Mirrored }
                                        : setting).ToArray();
                            _scene.BeginOutput();
                            StudioNative.cc_studio_scene_discard_output();
                            _scene.CompleteOutput();
                            await _runtimeArtifacts.RunAsync(() =>
                            {
                                PurgeScenePictureRuntimeArtifacts(_scene.Draft);
                                if (_vm.CaptureModeEnabled)
                                {
                                    _ableton.ClearMedia();
                                }
                            });
                            _scene.Edit(_scene.Applied);
                            _pendingSceneAudio = previousPendingAudio;
                            _pendingPictureMirrorSettings = rollbackSettings?.ToDictionary(
                                setting => setting.PictureId,
                                setting => setting);
                            _collectionLibraryForDeviceMirror = _sceneLibrary;
                            await SynchronizePictureDeviceMirrorOverridesFromCollectionAsync();
                            ReconcilePictureMirrorKeysToApplied();
                            if (_sceneLibrary is not null)
                            {
                                _sceneLibrary = _sceneLibrary with { SelectedId = _scene.SelectedId };
                            }
                            ClearSceneDeviceOwnerDraft();
                            RefreshSceneButtons();
                            if (_sceneLibrary is not null)
                            {
                                await ReconcileReplayTargetAfterSceneSaveAsync();
                                SaveReplayTargetQuietly();
                            }
                            _replayTargetHasRuntimeDelta = _scene.IsDirty;
                            _draftStatus.Text = T("director.replay.blocked");
                            RaiseSceneTransitionChanged();
                            UpdateAudioSaveRetry();
                            if (ex is InvalidOperationException or IOException or NotSupportedException)
                            {
                                return false;
                            }
                            throw;
                        }
                    }
                }
                if (restoredCollection is null && _sceneLibrary is not null)
                {
                    var replayTargetChanged = await ReconcileReplayTargetAfterSceneSaveAsync();
                    var snapshot = new Dictionary<string, string>
                    {
                        [SceneLibraryKey] = _sceneLibrary.Encode(),
                        [SceneKey] = _scene.Draft.Encode()
                    };
                    if (!await Task.Run(() => AppSettings.Instance.TrySetStringsAndFlush(snapshot)))
                    {
                        _scene.Edit(current.Scenes.First(item => item.Id == _scene.SelectedId).Scene);
                        _pendingSceneAudio = previousPendingAudio;
                        _pendingPictureMirrorSettings = previousPendingMirrors;
                        _collectionLibraryForDeviceMirror = _sceneLibrary;
                        await SynchronizePictureDeviceMirrorOverridesFromCollectionAsync();
                        RefreshSceneButtons();
                        SaveReplayTargetQuietly();
                        _draftStatus.Text = T("studio.scene.save_failed");
                        RaiseSceneTransitionChanged();
                        UpdateAudioSaveRetry();
                        return false;
                    }
                    _sceneSaveConfirmed = true;
                    if (restoredCollection is null && _sceneLibrary is not null && previousFingerprint.Length > 0
                        && !string.Equals(previousFingerprint, _sceneLibrary.SelectedScene.Scene.Encode(), StringComparison.Ordinal))
                    {
                        _collectionHistory.RecordSave(_sceneLibrary.SelectedScene.Scene);
                    }
                    if (replayTargetChanged)
                    {
                        SaveReplayTargetQuietly();
                    }
                    RaiseSceneTransitionChanged();
                    UpdateAudioSaveRetry();
                }
                return true;
            });
        }
        catch (ArgumentException)
        {
            _draftStatus.Text = T("studio.scene.switch_blocked");
            return false;
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex, "Scene selection failed");
            _draftStatus.Text = T("s_1652130865");
            return false;
        }
        finally
        {
            _busy = false;
            UpdateSourceButtons();
        }
    }

    private async Task CreateNamedSceneAsync()
    {
        if (_busy || _dragging || _closed || _sceneLibrary is null)
        {
            return;
        }
        if (_sceneLibrary.Scenes.Length >= _vm.CreationAllowance.Scenes)
        {
            ExplainSceneQuota();
            return;
        }
        if (_sceneLibrary.Scenes.Length >= 8)
        {
            _draftStatus.Text = T("studio.scene.too_many");
            return;
        }
        var library = RememberDraftInLibrary();
        var scene = new StudioNamedScene
        {
            Name = library.NextSceneName(T("studio.scene.default")),
            Scene = _scene.Draft.Copy(),
            Audio = CaptureSceneAudio()
        };
        _sceneLibrary = library with
        {
            SelectedId = scene.Id,
            Scenes = library.Scenes.Append(scene).ToArray()
        };
        RefreshSceneButtons();
        await SaveNamedSceneAsync();
        if (_sceneLibrary is not null)
        {
            _collectionHistory.Record(library, _sceneLibrary);
        }
        UpdateCollectionActions();
    }

    private StudioSceneLibrary RememberDraftInLibrary()
    {
        return _sceneLibrary! with
        {
            Scenes = _sceneLibrary!.Scenes.Select(entry => entry.Id != _sceneLibrary.SelectedId ? entry : entry with
            {
                Scene = _scene.Draft.Copy(),
                Audio = CaptureSceneAudio()
            }).ToArray()
        };
    }

    private async Task SaveNamedSceneAsync()
    {
        if (_busy || _dragging || _closed || _sceneLibrary is null)
        {
            return;
        }
        var name = StudioSceneLibrary.CleanName(_sceneName.Text);
        if (name.Length == 0)
        {
            _draftStatus.Text = T("s_dfab805d03");
            return;
        }
        _busy = true;
        try
        {
            await _scenePersistence.RunAsync(async () =>
            {
                var previousLibrary = _sceneLibrary;
                if (previousLibrary is null)
                {
                    return;
                }
                var previousPendingAudio = _pendingSceneAudio;
                var previousPendingMirrors = _pendingPictureMirrorSettings is null
                    ? null
                    : new Dictionary<int, StudioPictureMirrorSetting>(_pendingPictureMirrorSettings);
                if (!(await EnterValidPictureFreeDraftAsync()
                        || await ResetPictureFreeDraftIfIdleAsync()))
                {
                    _draftStatus.Text = T("studio.picture.too_many");
                    return;
                }
                var libraryWithDraftMirrors = RememberDraftInLibrary();
                var editingName = !string.Equals(
                    libraryWithDraftMirrors.SelectedScene.Scene.Encode(),
                    _scene.Draft.Encode(),
                    StringComparison.Ordinal);
                _sceneLibrary = libraryWithDraftMirrors with
                {
                    Scenes = libraryWithDraftMirrors.Scenes.Select(item => item.Id == libraryWithDraftMirrors.SelectedId
                        ? item with { Name = name }
                        : item).ToArray()
                };
                RefreshSceneButtons();
                if (editingName)
                {
                    RaiseSceneTransitionChanged();
                }
                await SaveDraftAutomaticallyAsync();
                if (!_sceneSaveConfirmed)
                {
_sceneSaveIssue = T("studio.scene.save_failed");
                    _sceneLibrary = previousLibrary;
                    _pendingSceneAudio = previousPendingAudio;
                    _pendingPictureMirrorSettings = previousPendingMirrors;
                    RefreshSceneButtons();
                    ClearRedundantDeviceMirrorOwners();
                    RaiseSceneTransitionChanged();
                    _draftStatus.Text = T("studio.scene.save_failed");
                }
                else
                {
                    PurgeSupersededScenePictureRuntimeArtifacts(previousLibrary);
                    if (!_closed)
                    {
                        RefreshSceneButtons();
                        ClearRedundantDeviceMirrorOwners();
                        _collectionHistory.RecordSave(_scene.Draft);
                        _draftStatus.Text = T("studio.scene.saved");
                        RaiseSceneTransitionChanged();
                    }
                }
            });
            if (!_closed)
            {
                RefreshSceneButtons();
                _draftStatus.Text = T("studio.scene.saved");
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex, "Scene save failed");
            _sceneSaveIssue = T("studio.scene.save_failed");
            _draftStatus.Text = _sceneSaveIssue;
        }
        finally
        {
            _busy = false;
            UpdateSourceButtons();
            UpdateAudioSaveRetry();
        }
    }

    private async Task SaveDraftAutomaticallyAsync()
    {
        if (!_automaticScenePersistenceAllowed || _sceneLibrary is null || _closed)
        {
            _sceneSaveIssue = T("s_b41b211160");
            return;
        }
        try
        {
            await _scenePersistence.RunAsync(async () =>
            {
                if (_closed || _sceneLibrary is null)
                {
                    return;
                }
                var library = RememberDraftInLibrary().CanonicalizeCameras(
                    _scene.Applied,
                    _runtimes.Select(pair => (pair.Key, pair.Value)));
                var snapshot = new Dictionary<string, string>
                {
                    [SceneLibraryKey] = library.Encode(),
                    [SceneKey] = _scene.Draft.Encode()
                };
                if (!await Task.Run(() => AppSettings.Instance.TrySetStringsAndFlush(snapshot)))
                {
                    throw new IOException("Automatic scene persistence failed.");
                }
                _sceneLibrary = library;
                _sceneSaveIssue = null;
                _sceneSaveConfirmed = true;
            });
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex, "Automatic scene save failed; previous bytes retained");
            _sceneSaveIssue = T("s_c54562ddb6");
            _draftStatus.Text = _sceneSaveIssue;
        }
    }

    private void UpdateCollectionActions()
    {
        if (_removeScene is not null)
        {
            _removeScene.IsEnabled = !_busy && !_dragging && _sceneLibrary?.Scenes.Length > 1;
            ToolTipService.SetToolTip(_removeScene, T("studio.collection.remove"));
        }
        if (_undoCollection is not null)
        {
            _undoCollection.IsEnabled = !_busy && !_dragging && _collectionHistory.CanUndo;
        }
        if (_redoCollection is not null)
        {
            _redoCollection.IsEnabled = !_busy && !_dragging && _collectionHistory.CanRedo;
        }
    }

    private async Task RestoreSceneCollectionAsync(bool redo)
    {
        if (_busy || _dragging || _closed || _sceneLibrary is null)
        {
            return;
        }
        var target = redo ? _collectionHistory.NextRedo : _collectionHistory.NextUndo;
        if (target is null)
        {
            return;
        }
        target = target with { ReplayTarget = _sceneLibrary.ReplayTarget };
        var current = RememberDraftInLibrary();
        if (!await SelectNamedSceneAsync(target.SelectedId, target) || _closed)
        {
            return;
        }
        if (redo)
        {
            _collectionHistory.CompleteRedo(current);
        }
        else
        {
            _collectionHistory.CompleteUndo(current);
        }
        await SaveNamedSceneAsync();
        UpdateCollectionActions();
    }

    private bool AdmitNewOutput()
    {
        if (_singleLinkOnlyRuntime)
        {
            if (SingleLinkProgramOutputIsCurrent())
            {
                return true;
            }
            ExplainQuota(1);
            return false;
        }
        try
        {
            _scene.OutputForStart(_vm.CreationAllowance);
            return true;
        }
        catch (ArgumentException)
        {
            ExplainQuota(_scene.Applied.Layers.Length);
            return false;
        }
    }

    internal bool RequestsSingleLinkProgramSurface => !_vm.IsDirectorMode &&
        (_singleLinkPresentationPending || _singleLinkPresentationVisible);

    internal bool IsSingleLinkProgramPresented => !_vm.IsDirectorMode &&
        _singleLinkPresentationVisible &&
        _singleLinkRoute is { } ownedLease &&
        IsSingleLinkLeaseCurrent(ownedLease, requireVisible: true);

    internal static bool TryGetSingleLinkProgramPresentation(
        MainViewModel vm,
        out SingleLinkProgramPresentation presentation)
    {
        presentation = default;
        if (_current is not { _closed: false } workspace
            || !ReferenceEquals(workspace._vm, vm)
            || !workspace.IsSingleLinkProgramPresented
            || workspace._singleLinkRoute is not { } lease)
        {
            return false;
        }
        var phoneSize = lease.Instance.PhoneSource.VideoSize;
        var settings = workspace._session.OutputSettings;
        var layer = lease.Layer;
        presentation = new SingleLinkProgramPresentation(
            lease.DisplayName,
            lease.Instance.CurrentStatus,
            lease.Instance.PhoneSource,
            lease.Instance.PhoneControl,
            new SingleLinkProgramTransformSnapshot(
                settings.Width,
                settings.Height,
                phoneSize.Width,
                phoneSize.Height,
                layer.Layout.X,
                layer.Layout.Y,
                layer.Layout.Width,
                layer.Layout.Height,
                layer.Fit == StudioFit.Fill,
                layer.Stretched,
                layer.Mirrored,
                layer.VerticallyMirrored,
                layer.QuarterTurns,
                layer.CropX,
                layer.CropY,
                layer.CropWidth,
                layer.CropHeight));
        return true;
    }

    private async Task<bool> ShowLinkDirectorySourceInSingleViewCoreAsync(PririliaLinkDirectorTarget target)
    {
        await _singleLinkRouteGate.WaitAsync();
        try
        {
            if (_closed || !_started || !_singleLinkOnlyRuntime || _vm.IsDirectorMode
                || _workspacePreparationPending
                || _singleLinkTransitionPending || _busy || _audioBusy || _pickerOpen
                || _vm.IsMainSourceReplacementBusy || HasSingleViewOutputOwner())
            {
                return false;
            }
            if (!TryResolveRetainedLinkTarget(target, out var retainedInstance, out var retainedSourceLayer)
                || retainedInstance is null || retainedSourceLayer is null
                || _linkStatus.GetValueOrDefault(target.Source).State
                    != AndroidPhoneSourceState.Streaming)
            {
                return false;
            }
            if (_singleLinkRoute is { } current
                && current.Source == target.Source
                && current.Epoch == target.Epoch
                && ReferenceEquals(current.Instance, retainedInstance)
                && current.InstanceRevision == retainedInstance.RouteRevision
                && _singleLinkPresentationVisible)
            {
                return true;
            }
            if (_singleLinkRoute is not null)
            {
                DetachSingleLinkProgramUnderGate();
            }
            // A detach or external transition may await before releasing the
            // route gate. Re-admit the retained target through the complete
            // validation ladder rather than using the pre-detach instance.
            if (!TryResolveRetainedLinkTarget(target, out retainedInstance, out retainedSourceLayer)
                || retainedInstance is null || retainedSourceLayer is null
                || _linkStatus.GetValueOrDefault(target.Source).State
                    != AndroidPhoneSourceState.Streaming)
            {
                return false;
            }

            var programScene = StudioSingleLinkProgramScene.Create(
                _scene.Applied.Layers.Single(candidate => candidate.Source == 0),
                retainedSourceLayer);
            var layer = programScene.Layers.Single(candidate => candidate.Source == target.Source);
            var generation = Interlocked.Increment(ref _singleLinkRouteGeneration);
            var displayName = _linkDirectoryIdentities.GetValueOrDefault(target.Source).Value;
            if (string.IsNullOrWhiteSpace(displayName)) displayName = retainedSourceLayer.Name;
            if (string.IsNullOrWhiteSpace(displayName)) displayName = "PRIRILIA Link";
            var lease = new SingleLinkProgramLease(
                target.Source,
                target.Epoch,
                retainedInstance,
                retainedInstance.RouteRevision,
                generation,
                layer,
                programScene,
                displayName,
                _showingCurrent);
            _singleLinkRoute = lease;
            _singleLinkPresentationPending = true;
            _singleLinkPresentationVisible = false;
            try
            {
                SetFullscreenPresentation(true);
                NotifySingleLinkProgramPresentationChanged();
                ConfirmAppliedReplayRevision(PushScene(programScene, replaceRetainedSources: true));
                ConfigureSingleLinkProgramAudio(lease);
                if (!await WaitForSingleLinkProgramPresentAsync(lease))
                {
                    throw new InvalidOperationException("Single View Link first presentation did not complete.");
                }
                _singleLinkPresentationPending = false;
                _singleLinkPresentationVisible = true;
                _showingCurrent = true;
                _editCanvas.Visibility = Visibility.Collapsed;
                StudioNative.cc_studio_preview_current(1);
                RefreshPictureBeautySchedule(immediate: true);
                NotifySingleLinkProgramPresentationChanged();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Studio", new InvalidOperationException(ex.GetType().Name),
                    "Single View auxiliary Link presentation failed");
                if (ReferenceEquals(_singleLinkRoute, lease))
                {
                    DetachSingleLinkProgramUnderGate();
                }
                return false;
            }
        }
        finally
        {
            _singleLinkRouteGate.Release();
        }
    }
}

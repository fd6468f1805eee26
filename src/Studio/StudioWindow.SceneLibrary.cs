/*
 * Loads the studio's named-scene collection from stored settings when the window starts and builds
 * the grid of scene buttons with Ctrl+number shortcuts. If no library is stored, it falls back to
 * the single-scene key, and after that to the single-view appearance. Creating a scene, undoing or
 * redoing the collection, and automatic saving all begin with RememberDraftInLibrary. That method
 * writes the live draft and captured audio into the selected entry before the library is replaced.
 * Automatic saves go through _scenePersistence and replace _sceneLibrary only after both settings
 * keys flush. The static members let callers read or detach the single-link program route of the
 * current window, but only when that window belongs to the given view model.
 */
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
    /// <summary>
    /// Tries three sources in order: the stored library, then the single-scene key, then the
    /// single-view appearance applied to the source-0 layer. Any exception in these steps leaves a
    /// one-scene library built from the current draft and turns off automatic saving, so the stored
    /// bytes are not overwritten.
    /// </summary>
    private void InitializeSceneLibrary()
    {
try
{
        var currentPrimary = _vm.CurrentStudioPrimaryDescriptor();
        var primary = _vm.StudioPrimaryVideoDevice ?? _vm.SelectedVideoDevice;
        // Mirror alignment applies only when the primary device is the built-in camera and the
        // current primary identity is not blank; otherwise both local helpers return their input
        // unchanged.
        var alignLegacyBuiltInMirror = primary?.IsBuiltInCamera == true
            && !string.IsNullOrWhiteSpace(currentPrimary.Identity);
        StudioScene AlignLegacySceneMirror(StudioScene scene)
            => !alignLegacyBuiltInMirror
                ? scene
                : scene.AlignLegacyPrimaryMirror(currentPrimary.Identity, _initialSingleViewAppearance.Mirrored);
        StudioSceneLibrary AlignLegacyLibraryMirror(StudioSceneLibrary sceneLibrary)
            => !alignLegacyBuiltInMirror
                ? sceneLibrary
                : sceneLibrary.AlignLegacyPrimaryMirror(
                    currentPrimary.Identity,
                    _initialSingleViewAppearance.Mirrored);
        var libraryJson = ReadSceneSetting(SceneLibraryKey, "Studio.Director.SceneLibrary.v1");
        // An empty string from ReadSceneSetting is treated as "nothing stored" and moves on to the
        // next source.
        if (libraryJson.Length > 0)
        {
            // Cameras are canonicalized against the applied scene with an empty runtime list,
            // because no source runtimes are passed at this stage.
            _sceneLibrary = AlignLegacyLibraryMirror(StudioSceneLibrary.Decode(libraryJson)
                .CanonicalizeCameras(_scene.Applied, Array.Empty<(int PictureId, StudioSourceRuntime Runtime)>()));
            // First throws if SelectedId matches no scene, and that case lands in the fallback in
            // the catch block.
            var selected = _sceneLibrary.Scenes.First(item => item.Id == _sceneLibrary.SelectedId);
            _scene.Edit(selected.Scene);
            // The stored audio is copied and held as pending rather than applied here.
            _pendingSceneAudio = selected.Audio?.ToArray();
        }
        else
        {
            var legacy = ReadSceneSetting(SceneKey, "Studio.Director.Scene.v1");
            if (legacy.Length > 0)
            {
                _scene.Edit(AlignLegacySceneMirror(StudioScene.Decode(legacy)));
            }
            else
            {
                var storedLook = _initialSingleViewAppearance.StoredLookBytes;
                // When the appearance carries stored look bytes, they are saved again and the
                // returned id must equal the look's id. The "online." and "monitor." prefixes of
                // that id set the two flags passed to Save.
                if (storedLook is not null
                    && _initialSingleViewAppearance.Look is { } appearanceLook
                    && StudioLookStore.Default.Save(
                        storedLook,
                        appearanceLook.Id.StartsWith("online.", StringComparison.Ordinal),
                        appearanceLook.Id.StartsWith("monitor.", StringComparison.Ordinal)) != appearanceLook.Id)
                {
                    // A mismatched id aborts initialization through the catch fallback.
                    throw new InvalidDataException("Scene look snapshot changed.");
                }
                // Single throws unless exactly one draft layer has source 0.
                _scene.Update(_initialSingleViewAppearance.ApplyTo(
                    _scene.Draft.Layers.Single(layer => layer.Source == 0)));
                if (_initialSingleViewAppearance.LookPermissionMissing)
                {
                    _vm.ShowToast(T("s_ca2266107c"), null);
                }
            }
            // Both fallback paths end here, so the library is built from whatever draft those
            // steps produced and named with the default scene name.
            _sceneLibrary = StudioSceneLibrary.FromLegacy(_scene.Draft, T("studio.scene.default"))
                .CanonicalizeCameras(_scene.Applied, Array.Empty<(int PictureId, StudioSourceRuntime Runtime)>());
        }
}
catch
{
// This fallback library is built without camera canonicalization.
_sceneLibrary = StudioSceneLibrary.FromLegacy(_scene.Draft, T("studio.scene.default"));
// With this flag false, SaveDraftAutomaticallyAsync returns early and only records a save-issue
// message.
_automaticScenePersistenceAllowed = false;
_draftStatus.Text = T("studio.scene.blocked");
}
// Runs after both the normal path and the fallback, so the buttons and status always reflect the
// final library.
RefreshSceneButtons();
        UpdateQuotaStatus();
        UpdateProgramReplay();
    }

    /// <summary>
    /// Rebuilds the grid from scratch on every call, with two buttons per row. A row definition is
    /// added at each even index: scenes 0 and 1 share row 0, and scene 2 starts row 1 in column 0.
    /// </summary>
    private void RefreshSceneButtons()
    {
        _sceneButtons.Children.Clear();
        _sceneButtons.RowDefinitions.Clear();
        if (_sceneLibrary is null)
        {
            return;
        }
        // The flag stays set while ItemsSource and SelectedItem change so that selection handling
        // can recognize this update. The finally block clears it even if First throws.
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
            // current is a per-iteration copy of the zero-based index, used for the shortcut key
            // and the grid cell.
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
            // index has already been incremented, so automation ids and Ctrl labels are one-based:
            // the first scene gets StudioSceneSelect1 and "Ctrl+1".
            AutomationProperties.SetAutomationId(button, "StudioSceneSelect" + index);
            AutomationProperties.SetItemStatus(button, item.Id == _sceneLibrary.SelectedId ? T("s_bb5ae5787c") : "");
            if (item.Id == _sceneLibrary.SelectedId)
            {
                button.Style = Microsoft.UI.Xaml.Application.Current.Resources["AccentButtonStyle"] as Style;
            }
            ToolTipService.SetToolTip(button, item.Name + " · Ctrl+" + index + "\n" + T("s_8dea758840"));
            var accelerator = new KeyboardAccelerator
            {
                Key = Windows.System.VirtualKey.Number1 + current,
                Modifiers = Windows.System.VirtualKeyModifiers.Control
            };
            accelerator.Invoked += async (_, e) =>
            {
                // Marking the event handled keeps the shortcut from being processed further.
                e.Handled = true;
                // The handler captures item, so each button and shortcut selects its own scene id.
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

    /// <summary>
    /// Does nothing while busy, dragging or closed, or before a library exists. The allowance limit
    /// is checked before the fixed cap of eight, so the quota explanation is shown when both limits
    /// apply.
    /// </summary>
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
        // library is the state before the add, with the draft folded into the selected entry; it
        // becomes the undo point recorded below.
        var library = RememberDraftInLibrary();
        var scene = new StudioNamedScene
        {
            Name = library.NextSceneName(T("studio.scene.default")),
            Scene = _scene.Draft.Copy(),
            Audio = CaptureSceneAudio()
        };
        // The new scene holds a copy of the draft and becomes the selected scene, while the draft
        // being edited stays as it is.
        _sceneLibrary = library with
        {
            SelectedId = scene.Id,
            Scenes = library.Scenes.Append(scene).ToArray()
        };
        RefreshSceneButtons();
        await SaveNamedSceneAsync();
        // The library is read again after the await, and history is recorded only if it is still
        // set.
        if (_sceneLibrary is not null)
        {
            _collectionHistory.Record(library, _sceneLibrary);
        }
        UpdateCollectionActions();
    }

    private StudioSceneLibrary RememberDraftInLibrary()
    {
        // Entries other than the selected one are kept as they are; the selected entry gets a copy
        // of the draft and freshly captured audio. The null-forgiving operators require callers to
        // have checked _sceneLibrary first.
        return _sceneLibrary! with
        {
            Scenes = _sceneLibrary!.Scenes.Select(entry => entry.Id != _sceneLibrary.SelectedId ? entry : entry with
            {
                Scene = _scene.Draft.Copy(),
                Audio = CaptureSceneAudio()
            }).ToArray()
        };
    }

    private async Task SaveDraftAutomaticallyAsync()
    {
        // A refused save records an issue message but leaves the draft status text unchanged.
        if (!_automaticScenePersistenceAllowed || _sceneLibrary is null || _closed)
        {
            _sceneSaveIssue = T("s_b41b211160");
            return;
        }
        try
        {
            await _scenePersistence.RunAsync(async () =>
            {
                // The conditions are checked again inside the queued work, since state can change
                // before it runs.
                if (_closed || _sceneLibrary is null)
                {
                    return;
                }
                // Unlike at start-up, the live runtimes are passed here, keyed by picture id.
                var library = RememberDraftInLibrary().CanonicalizeCameras(
                    _scene.Applied,
                    _runtimes.Select(pair => (pair.Key, pair.Value)));
                // Both keys are written in one batch, so the single-scene key stays in step with
                // the library.
                var snapshot = new Dictionary<string, string>
                {
                    [SceneLibraryKey] = library.Encode(),
                    [SceneKey] = _scene.Draft.Encode()
                };
                // The flush runs on the thread pool. A false result is turned into an exception so
                // the in-memory library is not replaced by unsaved content.
                if (!await Task.Run(() => AppSettings.Instance.TrySetStringsAndFlush(snapshot)))
                {
                    throw new IOException("Automatic scene persistence failed.");
                }
                // _sceneLibrary is replaced only after a successful flush.
                _sceneLibrary = library;
                _sceneSaveIssue = null;
                _sceneSaveConfirmed = true;
            });
        }
        catch (Exception ex)
        {
            // On any failure the message is both stored and shown, and _sceneLibrary keeps its
            // previous value.
            Logger.Error("Studio", ex, "Automatic scene save failed; previous bytes retained");
            _sceneSaveIssue = T("s_c54562ddb6");
            _draftStatus.Text = _sceneSaveIssue;
        }
    }

    private void UpdateCollectionActions()
    {
        if (_removeScene is not null)
        {
            // Remove is enabled only when there is more than one scene; the lifted comparison
            // gives false when the library is null.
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
        // Undo and redo share this path; redo picks the next redo entry, and undo the next undo
        // entry.
        var target = redo ? _collectionHistory.NextRedo : _collectionHistory.NextUndo;
        if (target is null)
        {
            return;
        }
        // The restored library keeps the current replay target instead of the one it held when it
        // was recorded.
        target = target with { ReplayTarget = _sceneLibrary.ReplayTarget };
        // current is captured before the selection changes. It is handed to the history only after
        // the selection succeeds and the window is still open, so a failed selection leaves the
        // history as it was.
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

    /// <summary>
    /// In single-link-only mode, output is admitted only if the program output is current, and
    /// otherwise the quota is explained for one. In the other mode, OutputForStart rejects by
    /// throwing ArgumentException, and its return value is ignored.
    /// </summary>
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

    /// <summary>
    /// True only outside director mode while a single-link presentation is pending or visible.
    /// </summary>
    internal bool RequestsSingleLinkProgramSurface => !_vm.IsDirectorMode &&
        (_singleLinkPresentationPending || _singleLinkPresentationVisible);

    internal static bool TryGetSingleLinkProgramPresentation(
        MainViewModel vm,
        out SingleLinkProgramPresentation presentation)
    {
        presentation = default;
        // Fails unless the current window is open, belongs to vm, is presenting, and has a route.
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
        // The snapshot combines the output size, the phone video size and the layer's layout, fit,
        // stretch, mirroring, quarter turns and crop.
        presentation = new SingleLinkProgramPresentation(
            lease.DisplayName,
            lease.Instance.CurrentStatus,
            lease.Instance.PhoneSource,
            lease.Instance.PhoneControl,
            new SingleLinkProgramTransformSnapshot(
                settings.Width,
                settings.Height,
                phoneSize.Item1,
                phoneSize.Item2,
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

    internal static async Task<bool> DetachSingleLinkProgramAsync(MainViewModel vm)
    {
        // Returns true when no route is attached for this vm. It returns false only when a
        // single-view output owner still exists, and in that case it shows a toast first.
        if (_current is not { _closed: false } workspace || !ReferenceEquals(workspace._vm, vm)
            || workspace._singleLinkRoute is null)
        {
            return true;
        }
        await workspace._singleLinkRouteGate.WaitAsync();
        try
        {
            // The route is checked again after acquiring the gate, because another caller may have
            // detached it while this one waited.
            if (workspace._singleLinkRoute is null)
            {
                return true;
            }
            if (workspace.HasSingleViewOutputOwner())
            {
                vm.ShowToast(T("studio.watch.link.stop_before_detach"), null);
                return false;
            }
            // The detach runs while the gate is held, and the finally block always releases the
            // gate.
            workspace.DetachSingleLinkProgramUnderGate();
            return true;
        }
        finally
        {
            workspace._singleLinkRouteGate.Release();
        }
    }
}

/*
 * Handles the studio window's source work: picking a window to capture, listing cameras, checking
 * that a saved draft's layer sources can still be opened, removing a scene collection, and
 * renaming a layer. Each async path checks _closed again after every await, and most also recheck
 * _busy, _dragging or the selected scene, because the window can change while a picker or dialog
 * is open. The dialog flows set _pickerOpen while the dialog is shown and clear it in a finally
 * block.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using SelvoNor.Helpers;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Devices.Enumeration;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using WinRT.Interop;
namespace SelvoNor.Studio
{
    internal sealed partial class StudioWindow : UserControl
    {
        /// <summary>
        /// Opens the Windows Graphics Capture picker and rejects this
        /// application's own window to avoid capture feedback.
        /// </summary>
        /// <returns>The selected item, or null when the picker is cancelled.</returns>
        private async Task<GraphicsCaptureItem> PickWindowsGraphicsCaptureItemAsync()
        {
            // Throwing here, instead of returning null, lets callers tell an unsupported system
            // apart from a cancelled picker.
            if (!GraphicsCaptureSession.IsSupported()) throw new InvalidOperationException("Windows Graphics Capture is unavailable.");
            GraphicsCapturePicker picker = new();
            // A desktop WinUI app must give the picker an owner window handle before it can be
            // shown.
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
            GraphicsCaptureItem item = await picker.PickSingleItemAsync();
            // If the window closed while the picker was open, any chosen item is dropped and null
            // is returned.
            if (_closed) return null!;
            // The match is on display name against the main window title, so any other window with
            // the same title is rejected as well.
            if (item != null && App.MainWindow != null && item.DisplayName == App.MainWindow.Title) throw new InvalidOperationException("Choose another application to avoid capture feedback.");
            return item!;
        }

        private async Task RefreshCamerasAsync()
        {
            // Any failure while listing devices shows the Failed status instead of throwing to the
            // caller.
            try
            {
                DeviceInformationCollection devices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
                if (_closed) return;
                _ = _cameraPicker.ItemsSource = devices.Where(IsSelectableCamera).ToArray();
                _cameraPicker.SelectedIndex = 0;
            }
            catch { _status.Text = StudioText.Failed; }
        }

        private async Task<bool> RestoreLayerSourcesAsync(string plannedPrimaryIdentity)
        {
            DeviceInformationCollection? devices = null;
            // Only visible layers with a non-camera Source and a zero RuntimeEpoch are checked.
            StudioSceneLayer[] layers = _scene.Draft.Layers
                .Where(layer => layer.Source != StudioSceneSource.Camera && layer.Visible && RuntimeEpoch(layer) == 0ul).ToArray();
            for (int index = 0; index < layers.Length; index++)
            {
                StudioSceneLayer entry = layers[index];
                // Capacity and the closed state are checked again for each layer, and the first
                // failure ends the whole restore.
                if (_closed || !StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance) ||
                    !CanRestoreSceneSource(entry)) return RejectUnrestoredDraftInput();
                // An exception from device lookup or file access is also turned into a rejection.
                try
                {
					switch (entry.Kind)
					{
						case StudioSourceKind.Camera:
						// Devices are listed at most once, at the first camera-kind layer, and the
						// list is reused for later ones.
						devices ??= await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
						DeviceInformation? device = devices.FirstOrDefault(source => source.Id == entry.Identity);
						// A camera is rejected if it is missing, if it is the planned primary
						// (ignoring case), or if it is already open in _cameras.
						if (device == null || string.Equals(device.Id, plannedPrimaryIdentity, StringComparison.OrdinalIgnoreCase) ||
							_cameras.Any(camera => camera.Value.DeviceId == device.Id)) return RejectUnrestoredDraftInput();
						break;
						case StudioSourceKind.Image:
						case StudioSourceKind.VideoFile:
						if (string.IsNullOrWhiteSpace(entry.Identity)) return RejectUnrestoredDraftInput();
						// The file is fetched only to prove the path still resolves; a missing
						// file throws and is rejected.
						_ = await StorageFile.GetFileFromPathAsync(entry.Identity);
						break;
						default: return RejectUnrestoredDraftInput();
					}
                }
                catch { return RejectUnrestoredDraftInput(); }
            }
            // This is reached only when every checked layer passed.
            return true;
        }

        private async Task OnRemoveCollection()
        {
            // At least two scenes are required, so removing one never leaves the library empty.
            if (_busy || _dragging || _pickerOpen || _closed || StudioWindow.IsApplicationClosing || _sceneLibrary == null || _sceneLibrary.Scenes.Length <= 1) return;
            Guid removed = _sceneLibrary.SelectedId;
            ContentDialog dialog = new()
            {
                XamlRoot = XamlRoot, Title = StudioText.RemoveCollection,
                Content = new TextBlock { Text = T("s_9760680531"), TextWrapping = TextWrapping.Wrap },
                PrimaryButtonText = StudioText.Remove, CloseButtonText = StudioText.Cancel, DefaultButton = ContentDialogButton.Close
            };
            _pickerOpen = true;
            try { if (await DialogHelper.ShowAsync(dialog, null) != ContentDialogResult.Primary) return; }
            finally { _pickerOpen = false; }
            // The dialog may have been open for a while, so the same scene must still be selected
            // before it is removed.
            if (_closed || _busy || _dragging || _sceneLibrary == null || _sceneLibrary.SelectedId != removed || _sceneLibrary.Scenes.Length <= 1) return;
            // This snapshot becomes the undo state recorded in history below.
            StudioSceneLibrary libraryBefore = RememberDraftInLibrary();
            Guid removing = _sceneLibrary.SelectedId;
            // The first other scene, in library order, takes the removed scene's place.
            StudioNamedScene replacement = _sceneLibrary.Scenes.First(item => item.Id != removing);
            // The replacement is switched in before removal, so if the switch fails, nothing is
            // removed.
            if (!await SelectNamedSceneAsync(replacement.Id, null) || _sceneLibrary == null || _closed) return;
            _sceneLibrary = _sceneLibrary with { Scenes = _sceneLibrary.Scenes.Where(item => item.Id != removing).ToArray() };
            await SaveNamedSceneAsync();
            // History is recorded only if the library still exists after saving.
            if (_sceneLibrary != null)
                _collectionHistory.Record(libraryBefore, _sceneLibrary);
            UpdateCollectionActions();
        }

        private async Task OnEditLayerName(int source)
        {
            if (_busy || _dragging || _closed)
                return;
            StudioSceneLayer? entry = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == source);
            if (entry == null) return;
            Guid? selected = _sceneLibrary?.SelectedId;
            TextBox box = new TextBox { Text = entry.Name, MaxLength = 128 };
            ContentDialog dialog = new ContentDialog
            {
                XamlRoot = ((FrameworkElement)this).XamlRoot,
                Title = T("s_febc593245"),
                Content = box,
                PrimaryButtonText = T("s_cb0628efb8"),
                CloseButtonText = StudioText.Cancel
            };
            _pickerOpen = true;
            try
            {
                // The rename applies only on the primary button, with the same scene still
                // selected and the edited layer still in the draft.
                if (await DialogHelper.ShowAsync(dialog, null) == ContentDialogResult.Primary && !_closed &&
                    _sceneLibrary?.SelectedId == selected && _scene.Draft.Layers.Any(layer => layer == entry))
                {
                    // Control characters are stripped after trimming, and the result is capped at
                    // 128 characters; for example, " Cam\t1 " becomes "Cam1".
                    string name = new string([.. box.Text.Trim().Where(value => !char.IsControl(value)).Take(128)]);
                    // A name that ends up empty leaves the layer's name unchanged.
                    if (name.Length != 0)
                        EditLayer(source, current => current with { Name = name });
                }
            }
            finally { _pickerOpen = false; }
        }
    }
}

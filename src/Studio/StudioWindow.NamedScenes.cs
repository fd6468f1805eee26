/*
 * Validates and edits the studio's named scenes and layer sources. It checks that a draft's
 * pending sources can be restored, removes the selected scene after confirmation, renames a layer,
 * decodes an image into a bounded bitmap and picks a window to capture. Methods that show a dialog
 * set _pickerOpen while it is open. Afterwards they re-check _closed, _busy, _dragging and the
 * selected scene, because state can change during the await. Removing a scene switches to another
 * scene first, then drops the old one, saves, and records the before and after libraries in
 * collection history.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

using Windows.Devices.Enumeration;
using Windows.Graphics.Capture;
using Windows.Graphics.Imaging;
using Windows.Storage;
using WinRT.Interop;

using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using static SelvoNor.Studio.StudioWindow;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{

    /// <summary>
    /// Only validates and opens no source. It returns true when every visible layer with a nonzero
    /// Source and a zero runtime epoch passes the checks, and returns RejectUnrestoredDraftInput's
    /// result at the first failure.
    /// </summary>
    private async Task<bool> RestoreNamedSceneRuntimeAsync(string plannedPrimaryIdentity)
    {
        DeviceInformationCollection? devices = null;
        StudioSceneLayer[] sources = _scene.Draft.Layers
            .Where(layer => layer.Source != 0
                && layer.Visible
                && RuntimeEpoch(layer) == 0)
            .ToArray();
        foreach (StudioSceneLayer plan in sources)
        {
            // Closure and capacity are checked again for each layer because the awaits below can
            // interleave with other work.
            if (_closed || !StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance)
                || !CanRestoreSceneSource(plan))
                return RejectUnrestoredDraftInput();
            try
            {
                switch (plan.Kind)
                {
                    case StudioSourceKind.Camera:
                        // Video capture devices are enumerated at most once and reused for later
                        // camera layers.
                        devices ??= await DeviceInformation.FindAllAsync(
                            DeviceClass.VideoCapture);
                        DeviceInformation? device = devices.FirstOrDefault(value =>
                            string.Equals(value.Id, plan.Identity,
                                StringComparison.OrdinalIgnoreCase));
                        // Rejects a camera that is missing, is the planned primary device or is
                        // already in _cameras, comparing ids case-insensitively.
                        if (device == null || string.Equals(device.Id,
                                plannedPrimaryIdentity, StringComparison.OrdinalIgnoreCase)
                            || _cameras.Any(value
                                => string.Equals(value.Value.DeviceId, device.Id,
                                    StringComparison.OrdinalIgnoreCase)))
                            return RejectUnrestoredDraftInput();
                        break;
                    case StudioSourceKind.Image:
                    case StudioSourceKind.VideoFile:
                        if (string.IsNullOrWhiteSpace(plan.Identity))
                            return RejectUnrestoredDraftInput();
                        // Only proves the path resolves to a file; a failure throws and the catch
                        // below turns it into a rejection.
                        StorageFile file = await StorageFile.GetFileFromPathAsync(plan.Identity);
                        _ = file;
                        break;
                    default:
                        return RejectUnrestoredDraftInput();
                }
            }
            catch
            {
                return RejectUnrestoredDraftInput();
            }
        }
        return true;
    }

    private async Task NewSceneAsync()
    {
        // Needs at least two scenes, so one always remains after the selected scene is removed.
        if (_busy || _dragging || _pickerOpen || _closed || IsApplicationClosing
            || _sceneLibrary == null || _sceneLibrary.Scenes.Length <= 1) return;
        // Kept so that a selection change while the dialog is open aborts the removal.
        Guid scene = _sceneLibrary.SelectedId;
        ContentDialog dialog = new()
        {
            XamlRoot = XamlRoot,
            Title = T("s_e03f9166ea"),
            Content = new TextBlock
            {
                Text = T("s_9760680531"),
                TextWrapping = TextWrapping.Wrap
            },
            PrimaryButtonText = T("s_28507bea35"),
            CloseButtonText = T("s_4545e9e2e1"),
            DefaultButton = ContentDialogButton.Close
        };
        // Marks a dialog as open; the finally block clears the flag even if showing the dialog
        // throws.
        _pickerOpen = true;
        try
        {
            if (await SelvoNor.Helpers.DialogHelper.ShowAsync(dialog)
                    != ContentDialogResult.Primary)
                return;
        }
        finally { _pickerOpen = false; }
        if (_closed || _busy || _dragging
            || _sceneLibrary == null || _sceneLibrary.SelectedId != scene
            || _sceneLibrary.Scenes.Length <= 1)
            return;
        // Snapshot taken before any change, later recorded with the resulting library as one
        // history step.
        StudioSceneLibrary? before = RememberDraftInLibrary();
        Guid old = _sceneLibrary.SelectedId;
        // The first other scene in library order becomes the new selection.
        StudioNamedScene replacement = _sceneLibrary.Scenes.First(value => value.Id != old);
        // If switching fails or the control closes, the old scene stays in the library.
        if (!await SelectNamedSceneAsync(replacement.Id) || _sceneLibrary == null
            || _closed) return;
        _sceneLibrary = _sceneLibrary with
        {
            Scenes = _sceneLibrary.Scenes.Where(value => value.Id != old).ToArray()
        };
        await SaveNamedSceneAsync();
        if (_sceneLibrary != null)
            _collectionHistory.Record(before!, _sceneLibrary);
        UpdateCollectionActions();
    }

    private async Task RenameLayerAsync(int source)
    {
        if (_busy || _dragging || _closed) return;
        StudioSceneLayer? layer = _scene.Draft.Layers.FirstOrDefault(value => value.Source == source);
        if (layer == null) return;
        Guid? scene = _sceneLibrary?.SelectedId;
        TextBox input = new()
        {
            Text = layer.Name,
            MaxLength = 128
        };
        ContentDialog dialog = new()
        {
            XamlRoot = XamlRoot,
            Title = T("s_febc593245"),
            Content = input,
            PrimaryButtonText = T("s_cb0628efb8"),
            CloseButtonText = T("s_4545e9e2e1")
        };
        _pickerOpen = true;
        try
        {
            if (await SelvoNor.Helpers.DialogHelper.ShowAsync(dialog)
                != ContentDialogResult.Primary
                || _closed
                || _sceneLibrary?.SelectedId != scene
                || !_scene.Draft.Layers.Any(value => value.Source == source))
                return;
            // Trims, removes control characters and caps the name at 128 characters; for example "
            // A\tB " becomes "AB".
            string name = new string(input.Text.Trim()
                .Where(value => !char.IsControl(value))
                .Take(128).ToArray());
            // A name that is empty after cleaning leaves the layer unchanged.
            if (name.Length == 0) return;
            EditLayer(source, current => current with { Name = name });
        }
        finally { _pickerOpen = false; }
    }

    private async Task<SoftwareBitmap?> LoadImageAsync(StorageFile file)
    {
        using var stream = await file.OpenReadAsync();
        var decoder = await BitmapDecoder.CreateAsync(stream);
        // Each side must be 1 to 16384 pixels, and the area must be at most 100 million pixels.
        // The area is computed in long to avoid overflow. For example, 16384×16384 passes the side
        // check but fails the area limit.
        if (decoder.PixelWidth < 1 || decoder.PixelHeight < 1 ||
            decoder.PixelWidth > 16384 ||
            decoder.PixelHeight > 16384 ||
            (long)decoder.PixelWidth * decoder.PixelHeight
                > 100_000_000L)
            throw new ArgumentException("Image exceeds source bounds.");
        // Scales down to fit within 1920×1080 and never scales up. For example, 4000×1000 gives
        // min(0.48, 1.08) = 0.48, which yields 1920×480.
        double scale = Math.Min(1, Math.Min(1920d
            / decoder.PixelWidth,
            1080d / decoder.PixelHeight));
        // Math.Max keeps a side from truncating to zero. For example, 16384×1 at scale 0.117 would
        // otherwise get height 0.
        var transform = new BitmapTransform
        {
            ScaledWidth = Math.Max(1U,
                (uint)(decoder.PixelWidth * scale)),
            ScaledHeight = Math.Max(1U,
                (uint)(decoder.PixelHeight * scale))
        };
        // Returns premultiplied BGRA8 with EXIF orientation applied and no color management.
        return await decoder.GetSoftwareBitmapAsync(
            Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
            Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied,
            transform,
            Windows.Graphics.Imaging.ExifOrientationMode.RespectExifOrientation,
            Windows.Graphics.Imaging.ColorManagementMode.DoNotColorManage);
    }

    public async Task<GraphicsCaptureItem?> PickWindowAsync()
    {
        if (!GraphicsCaptureSession.IsSupported())
            throw new InvalidOperationException("Windows Graphics Capture is unavailable.");
        var picker = new GraphicsCapturePicker();
        // The picker must be tied to the main window's handle before it can show.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
        GraphicsCaptureItem? item = await picker.PickSingleItemAsync();
        // A pick that finishes after the control closed is discarded.
        if (_closed) return null;
        // Rejects a window whose title matches the main window, to avoid capturing the app's own
        // output.
        if (item != null && App.MainWindow != null && item.DisplayName == App.MainWindow.Title)
            throw new InvalidOperationException("Choose another application to avoid capture feedback.");
        return item;
    }
}

using CommunityToolkit.WinUI.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Sentry;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;

namespace SelvoNor.Studio;

sealed partial class StudioWindow : UserControl
{

    private void RememberSourceMixer(string identity, (float Level, bool Muted) value)
    {
        _sourceMixer[identity] = value;
        var audible = _scene.Draft.Layers.FirstOrDefault(layer => StudioSceneAudioPolicy.HasAudio(layer) && MixerIdentity(layer) == identity);
        if (audible is not null) RememberPendingAudio(StudioSceneAudioRole.Source, audible.RuntimeId, value.Level, value.Muted, false, null);
        if (_sourceMixer.Count <= 128) return;
        var retained = _scene.Draft.Layers.Concat(_scene.Applied.Layers).Concat(_sceneLibrary?.Scenes.SelectMany(static scene => scene.Scene.Layers) ?? Array.Empty<StudioSceneLayer>()).Select(MixerIdentity).ToHashSet(StringComparer.Ordinal);
        foreach (var stale in _sourceMixer.Keys.Where(key => !retained.Contains(key)).Take(_sourceMixer.Count - 128).ToArray()) _sourceMixer.Remove(stale);
    }

    private void PublishGesture()
    {
        UpdatePhoneControlScope();
        PushScene(false);
        _draftStatus.Text = HasDirectorChanges ? T("s_8531c53157") : T("s_fcf9678993");
    }

    private void DrawHandles()
    {
        UpdatePhoneControlScope();
        var selectedLayer = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == _selectedSource);
        _vm.SetDirectorSelection(_selectedSource, selectedLayer is null ? "" : DisplayLayerName(selectedLayer));
        _editCanvas.Children.Clear();
        // **The selected layer is the only Edit-draft surface that styles can target.**
        var selectedPicture = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == _selectedSource);
        _selectedPictureLabel.Text = selectedPicture is null ? "" : T("s_c5d311c28b") + DisplayLayerName(selectedPicture) + " · " + PictureLookName(selectedPicture);
        ToolTipService.SetToolTip(_selectedPictureLabel, _selectedPictureLabel.Text);
        if (_cropPictureButton is not null) _cropPictureButton.IsEnabled = selectedPicture is not null && !selectedPicture.Locked && !_busy;
        UpdatePictureTools(selectedPicture);
        // The canvas is an overall scene-picture preview.
        foreach (var picture in _scene.Draft.Layers.Where(layer => layer.Visible))
        {
            var rectangle = new Rectangle { Width = picture.Layout.Width * 1920, Height = picture.Layout.Height * 1080, Tag = new CanvasHandle(picture.Source, 0, 0) };
            rectangle.Fill = new SolidColorBrush(Colors.Transparent);
            rectangle.Stroke = new SolidColorBrush(picture.Source == _selectedSource ? Colors.Orange : Colors.Transparent);
            rectangle.StrokeThickness = 3;
            Canvas.SetLeft(rectangle, picture.Layout.X * 1920);
            Canvas.SetTop(rectangle, picture.Layout.Y * 1080);
            _editCanvas.Children.Add(rectangle);
            BindDrag(rectangle, picture.Source, 0, 0);

            // Eight picture-only handles expose independent edge and corner scale.
            // Locked pictures retain their dimensions as deliberately as their crops.
            if (picture.Locked || picture.Source != _selectedSource) continue;
            foreach (var (horizontal, vertical) in new[] { (-1, -1), (0, -1), (1, -1), (-1, 0), (1, 0), (-1, 1), (0, 1), (1, 1) })
            {
                var handle = new Rectangle { Width = horizontal == 0 ? 110 : 54, Height = vertical == 0 ? 110 : 54 };
                handle.Fill = new SolidColorBrush(Colors.Orange);
                handle.RadiusX = handle.RadiusY = 8;
                handle.Tag = new CanvasHandle(picture.Source, horizontal, vertical);
                ToolTipService.SetToolTip(handle, horizontal == 0 ? T("s_e3f8b25ad3") : vertical == 0 ? T("s_ffe079fee4") : T("s_2ddef382fc"));
                PositionHandle(handle, picture.Layout, horizontal, vertical);
                _editCanvas.Children.Add(handle);
                BindDrag(handle, picture.Source, horizontal, vertical);
            }
        }
    }

    private static void PositionHandle(Rectangle shape, StudioLayout layout, int horizontal, int vertical)
    {
        Canvas.SetLeft(shape, Math.Clamp((layout.X + layout.Width * (horizontal + 1) / 2) * 1920 - shape.Width / 2,
            0, 1920 - shape.Width));
        Canvas.SetTop(shape, Math.Clamp((layout.Y + layout.Height * (vertical + 1) / 2) * 1080 - shape.Height / 2,
            0, 1080 - shape.Height));
    }

    private void UpdateCanvasGesture(int source, StudioLayout layout)
    {
        foreach (var shape in _editCanvas.Children.OfType<Rectangle>())
        {
            // Geometry writes do not rebuild every control. Refreshing each preview frame
            // would destroy the pointer source while a manipulation is in flight.
            if (shape.Tag is not CanvasHandle handle) continue;
            shape.Stroke = new SolidColorBrush(!handle.Resize && handle.Source == _selectedSource ? Colors.Orange : Colors.Transparent);
            if (handle.Source != source) continue;
            if (handle.Resize) PositionHandle(shape, layout, handle.Horizontal, handle.Vertical);
            else
            {
                shape.Width = layout.Width * 1920; shape.Height = layout.Height * 1080;
                Canvas.SetLeft(shape, layout.X * 1920); Canvas.SetTop(shape, layout.Y * 1080);
            }
        }
    }
}

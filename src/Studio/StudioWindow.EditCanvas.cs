/*
 * Builds the Edit-canvas editing tools for the scene draft. One part is a flyout with crop,
 * opacity and picture-geometry controls for one layer. The other is a 1920×1080 canvas with an
 * outline rectangle for each visible layer and eight resize handles on the selected, unlocked
 * picture. Every edit goes through CommitCrop with a lambda that rewrites the current layer.
 * DrawHandles rebuilds the canvas children, while UpdateCanvasGesture only repositions the
 * existing shapes, so pointer capture survives a drag. PublishGesture pushes the scene and
 * refreshes the draft status once a gesture or the flyout ends.
 */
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
    /// <summary>
    /// Opens a two-tab flyout for the layer whose Source matches. The first tab holds four
    /// crop-edge sliders with paired number boxes, plus an opacity slider. The second tab holds
    /// percentage boxes for position and size. It does nothing if the layer is missing or locked,
    /// or if the window is busy, dragging or closed.
    /// </summary>
    void ShowLayerDetails(FrameworkElement anchor, int source)
    {
        var layer = _scene.Draft.Layers.FirstOrDefault(item => item.Source == source);
        if (layer is null || layer.Locked || _busy || _dragging || _closed) return;
        // Captured before the flyout opens and stored in _cropEdit, so the edit stays tied to the
        // scene that was selected when the flyout was shown.
        var editedSceneId = _sceneLibrary?.SelectedId;
        var panel = new StackPanel { Spacing = 6, Width = 330 };
        panel.Children.Add(new TextBlock { Text = T("s_21120796a9"), FontSize = 12, TextWrapping = TextWrapping.Wrap });
        List<Slider> sliders = [];
        List<NumberBox> cropValues = [];
        List<NumberBox> geometryValues = [];
        string[] labels = [T("s_5b174cd2c6"), T("s_ffdfd89472"), T("s_da40cf0abf"), T("s_34701d57c2")];
        // Crop is stored as origin plus size, but it is edited as four edge insets: left, right,
        // top and bottom. For example, CropX .1 and CropWidth .7 give a right inset of .2, which
        // the right slider shows as 20.
        var cropEdges = new[] { layer.CropX, 1f - layer.CropX - layer.CropWidth, layer.CropY, 1f - layer.CropY - layer.CropHeight };
        // These flags are shared by every handler closure in this flyout. While refreshing is
        // true, value handlers skip committing.
        bool gesture = false, pointerDown = false, refreshing = false;
        for (int edge = 0; edge < 4; edge++)
        {
            // The loop variable is copied so that each closure keeps its own edge index, instead
            // of the value edge has after the loop.
            var current = edge;
            // The maximum of 99 keeps each single edge inset below the full picture. The UI works
            // in percent, and handlers divide by 100 to get the stored fraction.
            var value = new Slider { Minimum = 0, Maximum = 99, Value = cropEdges[edge] * 100, Header = labels[edge], StepFrequency = 1 };
            AutomationProperties.SetAutomationId(value, "StudioCropEdge" + current);
            value.ValueChanged += (sender, _) => { if (!refreshing && sender is Slider slider) CommitCrop(currentLayer => SetCrop(currentLayer, current, slider.Value / 100), sender); };
            sliders.Add(value);
            var entry = new NumberBox
            {
                Minimum = 0, Maximum = 99, Value = cropEdges[edge] * 100, SmallChange = .1, LargeChange = 1,
                Width = 90, VerticalAlignment = VerticalAlignment.Bottom, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact
            };
            AutomationProperties.SetAutomationId(entry, "StudioCropValue" + current);
            AutomationProperties.SetName(entry, labels[edge]);
            ToolTipService.SetToolTip(entry, T("s_fe52b4da94"));
            // A NumberBox reports NaN when its text is cleared, so that case is ignored rather
            // than passed to SetCrop.
            entry.ValueChanged += (sender, _) => { if (!refreshing && sender is NumberBox box && !double.IsNaN(box.Value)) CommitCrop(currentLayer => SetCrop(currentLayer, current, box.Value / 100), sender); };
            cropValues.Add(entry);
        }
        var opacity = new Slider { Minimum = 0, Maximum = 100, Value = layer.Layout.Opacity * 100, Header = T("s_5465798f91") };
        opacity.ValueChanged += (sender, _) => { if (!refreshing && sender is Slider slider) CommitCrop(currentLayer => currentLayer with { Layout = currentLayer.Layout with { Opacity = (float)(slider.Value / 100) } }, sender); };
        sliders.Add(opacity);
        foreach (var slider in sliders)
        {
            // The final argument true (handledEventsToo) is needed because Slider handles pointer
            // input itself. Without it, press and release would never reach BeginCrop or
            // EndCropGesture.
            slider.AddHandler(PointerPressedEvent, new PointerEventHandler((sender, _) => { pointerDown = true; gesture = true; BeginCrop(sender); }), true);
            slider.AddHandler(PointerReleasedEvent, new PointerEventHandler((sender, _) => EndCropGesture(sender)), true);
            slider.AddHandler(PointerCaptureLostEvent, new PointerEventHandler((sender, _) => EndCropGesture(sender)), true);
            slider.AddHandler(PointerCanceledEvent, new PointerEventHandler((sender, _) => EndCropGesture(sender)), true);
            // The first four sliders are crop edges and share a two-column row with their number
            // box. The opacity slider comes after them, so it has no partner and is added alone.
            var index = sliders.IndexOf(slider);
            if (index < cropValues.Count)
            {
                var row = new Grid { ColumnSpacing = 8 };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.Children.Add(slider);
                Grid.SetColumn(cropValues[index], 1);
                row.Children.Add(cropValues[index]);
                panel.Children.Add(row);
            }
            else panel.Children.Add(slider);
        }
        var close = new Button { Content = T("s_30c5738deb"), HorizontalAlignment = HorizontalAlignment.Stretch };
        close.Click += (_, _) => _cropFlyout?.Hide();
        var flyout = new Flyout { Content = panel };
        // Closing in any way resets the gesture flags, clears the open-flyout and edit state, ends
        // the gesture and publishes, in that order.
        flyout.Closed += (_, _) => { gesture = pointerDown = false; _cropFlyout = null; _cropEdit = null; EndGesture(); PublishGesture(); };
        panel.Children.Add(close);
        V2FeatureGuideDialog.AttachWorkspaceHelp(panel, V2GuideFeature.cropResize);
        // **The visual crop and numeric picture-in-picture controls share this drawer.**
        var geometryPanel = new StackPanel { Spacing = 8, Width = 330 };
        geometryPanel.Children.Add(new TextBlock { Text = T("s_587f4da2cf"), TextWrapping = TextWrapping.Wrap, FontSize = 12 });
        // **Compose owns visual placement only; picture appearance is deliberately absent here.**
        string[] geometryLabels = [T("s_5b174cd2c6"), T("s_702432dc19"), T("s_68556e8792"), T("s_30c1d56191")];
        // Layout values are fractions of the canvas, shown here as percentages.
        var initialGeometry = new double[] { layer.Layout.X * 100, layer.Layout.Y * 100, layer.Layout.Width * 100, layer.Layout.Height * 100 };
        for (int field = 0; field < geometryLabels.Length; field++)
        {
            var current = field;
            // Position fields (indices 0 and 1) may reach 0, but size fields have a minimum of .01
            // so width and height never collapse to zero.
            var value = new NumberBox
            {
                Header = geometryLabels[field], Minimum = current < 2 ? 0 : .01, Maximum = 100,
                Value = initialGeometry[field], SmallChange = .1, LargeChange = 1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact
            };
            AutomationProperties.SetAutomationId(value, "StudioPictureGeometry" + current);
            AutomationProperties.SetName(value, geometryLabels[field]);
            ToolTipService.SetToolTip(value, T("s_fe52b4da94"));
            value.ValueChanged += (sender, _) =>
            {
                if (refreshing || sender is not NumberBox changed || double.IsNaN(changed.Value)) return;
                // TryReplace swaps one field of the layout. If it rejects the value, the localized
                // reason is shown as a toast and nothing is committed.
                if (!StudioPictureGeometry.TryReplace(layer.Layout, current, (float)(changed.Value / 100), out var geometry, out var reason))
                {
                    _vm.ShowToast(T(reason));
                    return;
                }
                CommitCrop(currentLayer => currentLayer with { Layout = geometry }, changed);
            };
            geometryValues.Add(value);
            geometryPanel.Children.Add(value);
        }
        V2FeatureGuideDialog.AttachWorkspaceHelp(geometryPanel, V2GuideFeature.pictureEditing);
        var tabs = new TabView { IsAddTabButtonVisible = false, CanDragTabs = false, CanReorderTabs = false, Width = 354 };
        tabs.TabItems.Add(new TabViewItem { Header = T("s_a92fe4240a"), IsClosable = false, Content = panel });
        tabs.TabItems.Add(new TabViewItem { Header = T("s_b13607fa15"), IsClosable = false, Content = geometryPanel });
        // Keeps IsSelected on the stored crop tab in step with whichever tab the user picks.
        tabs.SelectionChanged += (sender, _) => { if (_cropTab is not null && sender is TabView view && view.SelectedItem is TabViewItem selected) _cropTab.IsSelected = ReferenceEquals(selected, _cropTab); };
        flyout.Content = tabs;
        // The crop tab is the first item added, so index 0 identifies it.
        _cropTab = (TabViewItem)tabs.TabItems[0];
        _cropFlyout = flyout; _cropEdit = (source, layer.RuntimeId, editedSceneId);
        flyout.ShowAt(anchor);
    }

    /// <summary>
    /// Source 0 is the primary feed. It counts as unavailable if nothing has arrived yet or the
    /// last arrival is more than 8,000,000 × 100 ns (0.8 s) old. The subtraction is unchecked so
    /// that counter wraparound cannot throw. For other sources, the first matching failure state
    /// decides, and the camera check is reached only when no earlier check returned.
    /// </summary>
    private bool SourceUnavailable(StudioSceneLayer layer)
    {
        if (layer.Source == 0)
            return _session!.PrimaryHealth().LastArrival100ns == 0
                || unchecked(StudioSession.Monotonic100ns() - _session.PrimaryHealth().LastArrival100ns) > 8_000_000;
        if (RuntimeEpoch(layer) == 0) return true;
        if (_videos.TryGetValue(layer.Source, out var file) && file.Status().State is StudioVideoFileState.Failed or StudioVideoFileState.EndOfFile) return true;
        if (_desktops.TryGetValue(layer.Source, out var desktop) && desktop.Status().State is StudioDesktopSourceState.Ended or StudioDesktopSourceState.Failed) return true;
        if (_linkStatus.TryGetValue(layer.Source, out var phone) && phone.State is AndroidPhoneSourceState.Offline or AndroidPhoneSourceState.Error) return true;
        return _cameras.TryGetValue(layer.Source, out var camera) && camera.IsMissing;
    }

    /// <summary>
    /// Updates the phone control scope, pushes the scene, then shows one of two status texts
    /// depending on whether director changes are pending.
    /// </summary>
    private void PublishGesture()
    {
        UpdatePhoneControlScope();
        PushScene(false);
        _draftStatus.Text = HasDirectorChanges ? T("s_8531c53157") : T("s_fcf9678993");
    }

    /// <summary>
    /// Clears the canvas and rebuilds every shape from the draft. It also refreshes the selection
    /// label, the crop button and the picture tools for the selected layer.
    /// </summary>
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
        // Cropping is offered only for an existing, unlocked selection while the window is not
        // busy.
        if (_cropPictureButton is not null) _cropPictureButton.IsEnabled = selectedPicture is not null && !selectedPicture.Locked && !_busy;
        UpdatePictureTools(selectedPicture);
        // The canvas is an overall scene-picture preview.
        foreach (var picture in _scene.Draft.Layers.Where(layer => layer.Visible))
        {
            // Normalized layout is scaled to canvas units. For example, X .25 and Width .5 give a
            // left of 480 and a width of 960. The tag's zero offsets mark this shape as the move
            // body.
            var rectangle = new Rectangle { Width = picture.Layout.Width * 1920, Height = picture.Layout.Height * 1080, Tag = new CanvasHandle(picture.Source, 0, 0) };
            rectangle.Fill = new SolidColorBrush(Colors.Transparent);
            // A transparent fill, unlike a null one, still receives pointer input, so the whole
            // body area can be dragged.
            rectangle.Stroke = new SolidColorBrush(picture.Source == _selectedSource ? Colors.Orange : Colors.Transparent);
            rectangle.StrokeThickness = 3;
            Canvas.SetLeft(rectangle, picture.Layout.X * 1920);
            Canvas.SetTop(rectangle, picture.Layout.Y * 1080);
            _editCanvas.Children.Add(rectangle);
            BindDrag(rectangle, picture.Source, 0, 0);

            // Eight picture-only handles expose independent edge and corner scale.
            // Locked pictures retain their dimensions as deliberately as their crops.
            if (picture.Locked || picture.Source != _selectedSource) continue;
            // The eight offsets cover every corner and edge midpoint. The pair (0,0) is left out
            // because that is the body rectangle.
            foreach (var (horizontal, vertical) in new[] { (-1, -1), (0, -1), (1, -1), (-1, 0), (1, 0), (-1, 1), (0, 1), (1, 1) })
            {
                // Edge handles are 110 units long along their edge and 54 across it. Corner
                // handles are 54 square.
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

    /// <summary>
    /// Maps an offset of -1, 0 or 1 to the start, middle or end of the layout span, then centres
    /// the shape there. For example, X .25, Width .5 and horizontal 1 give .75 × 1920 = 1440, minus
    /// half of 54, which is 1413. Clamping keeps the whole handle inside the 1920×1080 canvas.
    /// </summary>
    private static void PositionHandle(Rectangle shape, StudioLayout layout, int horizontal, int vertical)
    {
        Canvas.SetLeft(shape, Math.Clamp((layout.X + layout.Width * (horizontal + 1) / 2) * 1920 - shape.Width / 2,
            0, 1920 - shape.Width));
        Canvas.SetTop(shape, Math.Clamp((layout.Y + layout.Height * (vertical + 1) / 2) * 1080 - shape.Height / 2,
            0, 1080 - shape.Height));
    }

    /// <summary>
    /// Moves the existing shapes of one source to a new layout in place. Every outline stroke is
    /// recomputed so the selection colour stays correct.
    /// </summary>
    private void UpdateCanvasGesture(int source, StudioLayout layout)
    {
        foreach (var shape in _editCanvas.Children.OfType<Rectangle>())
        {
            // Geometry writes do not rebuild every control. Refreshing each preview frame
            // would destroy the pointer source while a manipulation is in flight.
            if (shape.Tag is not CanvasHandle handle) continue;
            // Only non-resize shapes of the selected source get an orange outline. Handles keep
            // their orange fill.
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

    /// <summary>
    /// Each bound control keeps its own closure state: the layout at press time, the press point,
    /// and whether the gesture is active and has committed anything.
    /// </summary>
    private void BindDrag(Rectangle control, int source, int horizontal, int vertical)
    {
        StudioLayout? origin = null;
        Point press = default;
        var active = false; var changed = false;
        var resize = horizontal != 0 || vertical != 0;
        // While a gesture is active, the cursor is left as it is so that hover events cannot
        // override it.
        control.PointerEntered += (sender, _) => { _pointerInside = true; if (!active) ShowEditCursor(resize ? ResizeCursor(horizontal, vertical) : InputSystemCursorShape.SizeAll); };
        control.PointerExited += (_, _) => { _pointerInside = false; if (!active) base.ProtectedCursor = null; };
        control.PointerPressed += (sender, args) =>
        {
            if (_busy || _sceneLibrary is null || _closed) return;
            var layer = GetLayer(source);
            if (layer is null || layer.Locked) return;
            active = true;
            changed = false;
            // Origin and press are fixed here. Each move computes from them, so offsets are
            // cumulative from the press and small steps do not drift.
            origin = layer.Layout;
            press = args.GetCurrentPoint(_editCanvas).Position;
            CaptureGesture(sender);
            ShowEditCursor(resize ? ResizeCursor(horizontal, vertical) : InputSystemCursorShape.Hand);
            // Only resize sets _dragging, which keeps ShowLayerDetails from opening during a
            // resize.
            _dragging = resize; args.Handled = true;
        };
        control.PointerMoved += (sender, args) =>
        {
            if (!active || origin is not { } start) return;
            var point = args.GetCurrentPoint(_editCanvas);
            var current = GetLayer(source);
            if (current is null) return;
            // Pointer deltas are divided by the canvas's actual size to give layout fractions. For
            // example, a 96 px move on a 960 px wide canvas becomes 0.1.
            var result = resize
                ? StudioPictureGeometry.Resize(
                    start,
                    current.PictureDimensions,
                    horizontal,
                    vertical,
                    (float)((point.Position.X - press.X) / _editCanvas.ActualWidth),
                    (float)((point.Position.Y - press.Y) / _editCanvas.ActualHeight))
                : StudioPictureGeometry.Move(start, (float)((point.Position.X - press.X) / _editCanvas.ActualWidth), (float)((point.Position.Y - press.Y) / _editCanvas.ActualHeight));
            // A rejected result shows a toast and commits nothing. The next move tries again from
            // the same origin.
            if (!result.Ok)
            {
                _vm.ShowToast(T(result.Reason));
                return;
            }
            // CommitCrop is placed first so that it always runs. Once any commit returns true,
            // changed stays true.
            changed = CommitCrop(action => action with { Layout = result.Geometry }, sender) || changed;
            args.Handled = true;
        };
        control.PointerReleased += (sender, args) =>
        {
            active = false; _dragging = false; ReleaseGesture(sender);
            ShowEditCursor(_pointerInside ? (resize ? ResizeCursor(horizontal, vertical) : InputSystemCursorShape.SizeAll) : default);
            // If no move committed anything, the draft is applied again on release.
            if (!changed) ApplyScene(_scene.Draft, true, false, out _);
            origin = null; args.Handled = true;
        };
        // A lost capture while a press is still recorded also reapplies the draft. A cancel only
        // resets the state.
        control.PointerCaptureLost += (sender, args) => { active = false; _dragging = false; ReleaseGesture(sender); if (origin is not null) ApplyScene(_scene.Draft, true, false, out _); origin = null; };
        control.PointerCanceled += (sender, _) => { active = false; _dragging = false; ReleaseGesture(sender); origin = null; };
    }
}

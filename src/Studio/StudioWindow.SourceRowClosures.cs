/*
 * Nested helper classes of the studio window each capture one source or layer and expose instance
 * methods that serve as event handlers, predicates and edit functions, so each handler carries its
 * own captured state. SourceRowContext drives a layer row's buttons, flyout menu and drag-and-drop
 * reordering. SourceEditorContext, with CropEdgeBinding, SliderPressTracker and
 * GeometryFieldBinding, turns slider and number box changes into previewed layer edits grouped
 * into one gesture. LayerGesture moves or resizes a layer from canvas pointer input. All of them
 * re-check the window's _busy, _dragging and _closed flags and the draft's layer list before
 * acting, because a UI event can arrive after the scene has changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.System;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// State for one source row: the layer as it was when the row was built, plus the scene
    /// selected at that time, so later clicks can tell whether the row is stale.
    /// </summary>
    private sealed class SourceRowContext
    {
        public StudioSceneLayer layer;
        public Grid row;
        /// <summary>
        /// Null when no scene library existed at build time; IsStillCurrent compares it with the
        /// library's SelectedId.
        /// </summary>
        public Guid? menuSceneId;
        public MenuFlyout actions;
        public ToggleMenuFlyoutItem lockPosition;
        public StudioWindow window;

        internal void OnSelectClicked(object sender, RoutedEventArgs e)
        {
            window.SelectSourceForEditing(layer.Source);
        }

        /// <summary>
        /// Builds a small icon button in the given column of the row's second grid row; the help
        /// text serves as both tooltip and accessible name.
        /// </summary>
        internal Button AddButton(int column, string glyph, string help, Action click = null)
        {
            var button = new Button
            {
                Content = new FontIcon { Glyph = glyph, FontSize = 13 },
                Padding = new Thickness(4),
                MinWidth = 28,
                MinHeight = 28
            };
            ToolTipService.SetToolTip(button, help);
            AutomationProperties.SetName(button, help);
            // The automation id joins the source number and the column, e.g. source 3 in column 2
            // gives "StudioSourceAction3_2".
            AutomationProperties.SetAutomationId(button, "StudioSourceAction" + layer.Source.ToString() + "_" + column.ToString());
            if (click != null)
            {
                // With no click action the button is still added, and the caller can attach
                // handlers to the returned button.
                button.Click += (_, _) => click();
            }

            Grid.SetColumn(button, column);
            Grid.SetRow(button, 1);
            row.Children.Add(button);
            return button;
        }

        internal void ToggleVisibility()
        {
            window.EditLayer(layer.Source, current => current with { Visible = !current.Visible });
        }

        internal async void OnReplaceClicked(object sender, RoutedEventArgs e)
        {
            await window.ReplaceSourceAsync(layer.Source);
        }

        internal void ToggleLock()
        {
            window.EditLayer(layer.Source, current => current with { Locked = !current.Locked });
        }

        internal void Remove()
        {
            window.RemoveAuxiliary(layer.Source);
        }

        /// <summary>
        /// Returns false while the window is closed, busy, dragging or not started, or when the
        /// selected scene or the layer's runtime id no longer matches what the row captured.
        /// </summary>
        internal bool IsStillCurrent()
        {
            if (window._closed || window._busy || window._dragging || !window._started)
            {
                return false;
            }

            StudioSceneLibrary library = window._sceneLibrary;
            // With no library the row counts as current only if it captured no scene id; with a
            // library both ids must be present and equal.
            bool sameScene = library is null
                ? !menuSceneId.HasValue
                : menuSceneId.HasValue && library.SelectedId == menuSceneId.Value;
            // Matching on RuntimeId as well as Source rejects a row whose source number now
            // belongs to a different layer instance.
            return sameScene && window._scene.Draft.Layers.Any(IsSameLayer);
        }

        internal bool IsSameLayer(StudioSceneLayer current)
        {
            return current.Source == layer.Source && current.RuntimeId == layer.RuntimeId;
        }

        internal bool IsSameSource(StudioSceneLayer current)
        {
            return current.Source == layer.Source;
        }

        internal void AddMenuItem(string automationId, string label, Action run, bool enabled = true)
        {
            // Items of a locked layer are built disabled; the click handler re-checks the lock
            // because it can change after the menu is built.
            var item = new MenuFlyoutItem { Text = label, IsEnabled = enabled && !layer.Locked };
            AutomationProperties.SetAutomationId(item, automationId + layer.Source.ToString());
            item.Click += (_, _) =>
            {
                // First cannot throw here: IsStillCurrent has just found a layer with this source,
                // so one exists.
                if (!IsStillCurrent() || window._scene.Draft.Layers.First(HasSameSource).Locked)
                {
                    return;
                }

                // The action runs between ShowDraft and RefreshDraft(true), so each menu action
                // gets the same surrounding calls.
                window.ShowDraft();
                run();
                window.RefreshDraft(true);
            };
            actions.Items.Add(item);
        }

        internal bool HasSameSource(StudioSceneLayer current)
        {
            return current.Source == layer.Source;
        }

        internal async void OnPromoteClicked(object sender, RoutedEventArgs e)
        {
            if (!IsStillCurrent())
            {
                return;
            }

            await window.PromoteToMainPictureAndSwitchAsync(layer.Source);
        }

        internal void BringToFront()
        {
            window._scene.ToEdge(layer.Source, true);
        }

        internal void SendToBack()
        {
            window._scene.ToEdge(layer.Source, false);
        }

        internal void OnLockPositionClicked(object sender, RoutedEventArgs e)
        {
            if (!IsStillCurrent())
            {
                return;
            }

            window.EditLayer(layer.Source, ApplyLockPosition);
        }

        /// <summary>
        /// Takes the new lock state from the toggle item's IsChecked rather than flipping the
        /// stored value.
        /// </summary>
        internal StudioSceneLayer ApplyLockPosition(StudioSceneLayer current)
        {
            return current with { Locked = lockPosition.IsChecked };
        }

        internal void OnRemoveClicked(object sender, RoutedEventArgs e)
        {
            if (IsStillCurrent())
            {
                window.RemoveAuxiliary(layer.Source);
            }
        }

        /// <summary>
        /// Cancels a drag that begins during a busy state or another gesture; otherwise the payload
        /// is the source number as invariant-culture text.
        /// </summary>
        internal void OnDragStarting(UIElement sender, DragStartingEventArgs args)
        {
            if (window._busy || window._dragging)
            {
                args.Cancel = true;
                return;
            }

            args.Data.SetData(window._sourceDragFormat, layer.Source.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reorders by dropping one row onto another; async void because reading the drag data is
        /// awaited.
        /// </summary>
        internal async void OnDrop(object sender, DragEventArgs args)
        {
            if (window._busy || window._dragging || !args.DataView.Contains(window._sourceDragFormat))
            {
                return;
            }

            string text = await args.DataView.GetDataAsync(window._sourceDragFormat) as string;
            // The flags are checked again after the await, since the window state may have changed
            // while the data was read; dropping a row on itself is ignored.
            if (window._busy || window._dragging || !int.TryParse(text, out int source) || source == layer.Source
                || !window._scene.Draft.Layers.Any(item => item.Source == source))
            {
                return;
            }

            // The signed index distance is passed to Move, e.g. dragging the layer at index 3 onto
            // index 1 gives -2.
            int from = Array.FindIndex(window._scene.Draft.Layers, item => item.Source == source);
            int to = Array.FindIndex(window._scene.Draft.Layers, IsDropTarget);
            if (to < 0)
            {
                return;
            }

            window.ShowDraft();
            window._scene.Move(source, to - from);
            window.RefreshDraft(true);
        }

        internal bool IsDropTarget(StudioSceneLayer item)
        {
            return item.Source == layer.Source;
        }
    }

    /// <summary>
    /// Captures a source number and a layer so lookups can match by source alone or by source and
    /// runtime id.
    /// </summary>
    private sealed class SourceLayerMatch
    {
        public int source;
        public StudioSceneLayer layer;

        internal bool IsSource(StudioSceneLayer item)
        {
            return item.Source == source;
        }

        internal bool IsSameLayer(StudioSceneLayer current)
        {
            return current.Source == source && current.RuntimeId == layer.RuntimeId;
        }
    }

    /// <summary>
    /// Captures a new name so WithName can serve as an edit function that copies a layer with that
    /// name.
    /// </summary>
    private sealed class LayerRename
    {
        public string name;

        internal StudioSceneLayer WithName(StudioSceneLayer current)
        {
            return current with { Name = name };
        }
    }

    /// <summary>
    /// State for one source's property editor, shared by its sliders, number boxes and the binding
    /// helpers below.
    /// </summary>
    private sealed class SourceEditorContext
    {
        public int source;
        /// <summary>
        /// Set by SliderPressTracker on a left-button press and cleared by EndGesture; while true,
        /// edits do not close the gesture on their own.
        /// </summary>
        public bool pointerDown;
        /// <summary>
        /// True once the first accepted edit has opened an undoable gesture; further edits only
        /// update the preview.
        /// </summary>
        public bool gesture;
        public StudioWindow window;
        /// <summary>
        /// Set while RefreshCrop or RefreshGeometry writes control values, so the change events
        /// this raises do not feed back into Apply.
        /// </summary>
        public bool refreshing;
        public Guid? editedSceneId;
        public StudioSceneLayer layer;
        public Slider opacity;
        public List<Slider> sliders;
        public List<NumberBox> cropValues;
        public List<NumberBox> geometryValues;
        public PointerEventHandler releasedHandler;
        public PointerEventHandler canceledHandler;
        public PointerEventHandler captureLostHandler;

        internal bool IsSource(StudioSceneLayer item)
        {
            return item.Source == source;
        }

        /// <summary>
        /// Clears the press state, and only when a gesture is open also clears the window's drag
        /// flag and refreshes the draft.
        /// </summary>
        internal void EndGesture()
        {
            pointerDown = false;
            if (!gesture)
            {
                return;
            }

            gesture = false;
            window._dragging = false;
            if (!window._closed)
            {
                window.RefreshDraft(true);
            }
        }

        /// <summary>
        /// Runs one edit against the live draft layer, skipping it when the window is busy or
        /// closed, a refresh is underway, another scene is selected, or the layer is missing,
        /// locked or replaced.
        /// </summary>
        internal void Apply(Func<StudioSceneLayer, StudioSceneLayer> edit)
        {
            if (window._busy || window._closed || refreshing)
            {
                return;
            }

            StudioSceneLibrary library = window._sceneLibrary;
            // Mirrors SourceRowContext.IsStillCurrent: without a library the editor must have no
            // scene id, with one the ids must match.
            bool otherScene = library is null
                ? editedSceneId.HasValue
                : !editedSceneId.HasValue || library.SelectedId != editedSceneId.Value;
            if (otherScene)
            {
                return;
            }

            StudioSceneLayer current = window._scene.Draft.Layers.FirstOrDefault(IsSource);
            if (current == null || current.Locked)
            {
                return;
            }

            // A different runtime id means a new layer now uses this source number, so the edit is
            // dropped.
            if (current.RuntimeId != layer.RuntimeId)
            {
                return;
            }

            window.ShowDraft();
            StudioSceneLayer edited = edit(current);
            // Invalid results and edits that change nothing are discarded before any gesture is
            // opened.
            if (!edited.IsValid || edited == current)
            {
                return;
            }

            // The first change hands the current draft to Edit before any preview, and setting
            // _dragging blocks row actions and drag-and-drop until EndGesture.
            if (!gesture)
            {
                window._scene.Edit(window._scene.Draft);
                gesture = true;
                window._dragging = true;
            }

            window._scene.Preview(edited);
            window.PublishGesture();
            window._autoSyncRequested = true;
            if (!pointerDown)
            {
                // Keyboard or number box edits have no pointer release, so ending the gesture is
                // queued on the dispatcher; edits arriving before it runs join the same gesture.
                window.DispatcherQueue.TryEnqueue(EndGestureIfReleased);
            }
        }

        internal bool MatchesSource(StudioSceneLayer item)
        {
            return item.Source == source;
        }

        internal void EndGestureIfReleased()
        {
            if (!pointerDown)
            {
                EndGesture();
            }
        }

        internal void OnOpacityChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            Apply(WithOpacity);
        }

        internal StudioSceneLayer WithOpacity(StudioSceneLayer current)
        {
            StudioLayout layout = current.Layout;
            // The slider runs from 0 to 100 and the layout stores a fraction, e.g. 75 becomes
            // 0.75.
            layout.Opacity = (float)opacity.Value / 100f;
            return current with { Layout = layout };
        }

        internal void OnSliderPointerReleased(object sender, PointerRoutedEventArgs e)
        {
            EndGesture();
        }

        internal void OnSliderPointerCanceled(object sender, PointerRoutedEventArgs e)
        {
            EndGesture();
        }

        internal void OnSliderPointerCaptureLost(object sender, PointerRoutedEventArgs e)
        {
            EndGesture();
        }

        /// <summary>
        /// Writes the four crop edges to the sliders and number boxes as percentages taken from the
        /// inset on each side.
        /// </summary>
        internal void RefreshCrop()
        {
            if (refreshing || sliders.Count < 4)
            {
                return;
            }

            StudioSceneLayer current = window._scene.Draft.Layers.FirstOrDefault(MatchesSource);
            if (current == null)
            {
                return;
            }

            refreshing = true;
            try
            {
                // Order is left, right, top, bottom; e.g. CropX 0.1 and CropWidth 0.8 give left 10
                // and right 10.
                double[] values =
                {
                    current.CropX * 100f,
                    (1f - current.CropX - current.CropWidth) * 100f,
                    current.CropY * 100f,
                    (1f - current.CropY - current.CropHeight) * 100f
                };
                for (int i = 0; i < values.Length; i++)
                {
                    sliders[i].Value = values[i];
                    cropValues[i].Value = values[i];
                }
            }
            finally
            {
                refreshing = false;
            }
        }

        internal void OnResetCropClicked(object sender, RoutedEventArgs e)
        {
            // Resets the crop to the full frame, then re-reads the draft so the controls show what
            // was actually stored.
            Apply(current => current with { CropX = 0f, CropY = 0f, CropWidth = 1f, CropHeight = 1f });
            RefreshCrop();
        }

        internal void OnEditEnded(object sender, object e)
        {
            EndGesture();
        }

        /// <summary>
        /// Shows the layout position and size as percentages, e.g. Width 0.25 appears as 25.
        /// </summary>
        internal void RefreshGeometry()
        {
            if (refreshing || geometryValues.Count != 4)
            {
                return;
            }

            StudioSceneLayer current = window._scene.Draft.Layers.FirstOrDefault(MatchesSource);
            if (current == null)
            {
                return;
            }

            refreshing = true;
            try
            {
                double[] values =
                {
                    current.Layout.X * 100f,
                    current.Layout.Y * 100f,
                    current.Layout.Width * 100f,
                    current.Layout.Height * 100f
                };
                for (int i = 0; i < values.Length; i++)
                {
                    geometryValues[i].Value = values[i];
                }
            }
            finally
            {
                refreshing = false;
            }
        }

        /// <summary>
        /// Ends any open gesture first so the controls are reloaded from the settled draft.
        /// </summary>
        internal void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EndGesture();
            RefreshCrop();
            RefreshGeometry();
        }
    }

    /// <summary>
    /// Links one crop edge index to its slider and number box, converting their percent values to
    /// fractions for CropEdge.
    /// </summary>
    private sealed class CropEdgeBinding
    {
        public int edge;
        public Slider slider;
        public SourceEditorContext editor;

        internal void OnSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            editor.Apply(WithSliderEdge);
            // Refreshing after the edit shows the stored value even when Apply rejected the
            // change.
            editor.RefreshCrop();
        }

        internal StudioSceneLayer WithSliderEdge(StudioSceneLayer current)
        {
            return current.CropEdge(edge, (float)slider.Value / 100f);
        }

        internal void OnValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (double.IsFinite(args.NewValue))
            {
                // Typed values are clamped to 0–99 before conversion, e.g. 150 becomes 0.99;
                // non-finite input skips the edit but still refreshes.
                editor.Apply(current => current.CropEdge(edge, (float)(Math.Clamp(args.NewValue, 0d, 99d) / 100d)));
            }

            editor.RefreshCrop();
        }
    }

    /// <summary>
    /// Records a left-button press on a slider so Apply leaves the gesture open until the release,
    /// cancel or capture-lost handlers call EndGesture.
    /// </summary>
    private sealed class SliderPressTracker
    {
        public Slider slider;
        public SourceEditorContext editor;

        internal void OnPointerPressed(object sender, PointerRoutedEventArgs args)
        {
            if (args.GetCurrentPoint(slider).Properties.IsLeftButtonPressed)
            {
                editor.pointerDown = true;
            }
        }
    }

    private sealed class GeometryFieldBinding
    {
        public int field;
        public SourceEditorContext editor;

        internal void OnValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (double.IsFinite(args.NewValue))
            {
                // The field index picks which layout value SetPercent updates; the refresh then
                // shows the stored geometry.
                editor.Apply(current => current with { Layout = current.Layout.SetPercent(field, args.NewValue) });
            }

            editor.RefreshGeometry();
        }
    }

    /// <summary>
    /// Captures a layer and two epochs when a source starts, so asynchronous start work can find
    /// out whether its result still applies.
    /// </summary>
    private sealed class SourceStartContext
    {
        public StudioSceneLayer layer;
        public StudioWindow window;
        public long workspaceEpoch;
        public ulong epoch;

        internal bool IsLayer(StudioSceneLayer current)
        {
            return current == layer;
        }

        internal bool IsCurrentLayer(StudioSceneLayer current)
        {
            return current == layer;
        }

        internal bool IsStillCurrent()
        {
            // Current only when the workspace epoch still holds, the captured epoch is non-zero
            // and equals the one recorded for this source, and this exact layer is still in the
            // draft.
            return window.IsDirectorWorkspaceCurrent(workspaceEpoch)
                && epoch != 0ul
                && window._epochs.GetValueOrDefault(layer.Source) == epoch
                && window._scene.Draft.Layers.Any(IsLayer);
        }

        internal bool MatchesLayer(StudioSceneLayer current)
        {
            return current == layer;
        }

        internal bool EqualsLayer(StudioSceneLayer current)
        {
            return current == layer;
        }

        internal bool IsLayerDevice(DeviceInformation item)
        {
            // Device ids are compared without regard to case against the layer's Identity.
            return string.Equals(item.Id, layer.Identity, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Matches camera sources against one enumerated device by case-insensitive id.
    /// </summary>
    private sealed class CameraDeviceMatch
    {
        public DeviceInformation device;

        internal bool IsDevice(StudioCameraSource camera)
        {
            return string.Equals(camera.DeviceId, device.Id, StringComparison.OrdinalIgnoreCase);
        }
    }

    private sealed partial class LayerGesture
    {
        public StudioWindow lpv;
        /// <summary>
        /// Handle direction along each axis; zero on both with resize false means the whole-layer
        /// move handle.
        /// </summary>
        public int horizontal;
        public int vertical;
        public bool resize;
        public bool active;
        public int source;
        /// <summary>
        /// Snapshot of the layer taken at press time; every move is computed from it rather than
        /// from the previous move.
        /// </summary>
        public StudioSceneLayer origin;
        public Point press;
        public Rectangle control;
        public bool changed;

        /// <summary>
        /// Picks the cursor from the handle: one axis gives a straight resize arrow, a move handle
        /// gives SizeAll, and a corner gives a diagonal by sign, e.g. horizontal -1 and vertical -1
        /// give northwest–southeast.
        /// </summary>
        internal void OnPointerEntered(object sender, PointerRoutedEventArgs e)
        {
            lpv.ShowEditCursor(
                horizontal == 0 && vertical != 0 ? InputSystemCursorShape.SizeNorthSouth
                : vertical == 0 && horizontal != 0 ? InputSystemCursorShape.SizeWestEast
                : !resize ? InputSystemCursorShape.SizeAll
                : horizontal == vertical ? InputSystemCursorShape.SizeNorthwestSoutheast
                : InputSystemCursorShape.SizeNortheastSouthwest);
        }

        internal void OnPointerExited(object sender, PointerRoutedEventArgs e)
        {
            // The cursor stays while a drag is active, since the pointer can leave the handle
            // mid-drag.
            if (!active)
            {
                lpv.ProtectedCursor = null;
            }
        }

        internal void OnPointerPressed(object sender, PointerRoutedEventArgs args)
        {
            // Presses are ignored until the window has started, and also while it is busy, while
            // another gesture runs, or while the current view is shown.
            if (!lpv._started || lpv._busy || lpv._dragging || lpv._showingCurrent)
            {
                return;
            }

            lpv._canvasHasFocus = true;
            lpv.Focus(FocusState.Programmatic);
            lpv._selectedSource = source;
            lpv.UpdatePhoneControlScope();
            lpv.RefreshPictureBeautySchedule(false);
            // The source is selected and the window refreshed before the layer lookup, so clicking
            // a locked layer still selects it and redraws handles and rows.
            origin = lpv._scene.Draft.Layers.FirstOrDefault(IsSource);
            if (origin == null)
            {
                return;
            }

            if (origin.Locked)
            {
                lpv.DrawHandles();
                lpv.BuildLayerRows();
                return;
            }

            press = args.GetCurrentPoint(lpv._editCanvas).Position;
            // Dragging only starts if pointer capture succeeds, and _dragging and Handled follow
            // that result.
            active = control.CapturePointer(args.Pointer);
            changed = false;
            lpv._dragging = active;
            args.Handled = active;
            lpv.UpdateCanvasGesture(source, origin.Layout);
        }

        internal bool IsSource(StudioSceneLayer layer)
        {
            return layer.Source == source;
        }

        internal void OnPointerMoved(object sender, PointerRoutedEventArgs args)
        {
            if (!active || origin == null)
            {
                return;
            }

            Point point = args.GetCurrentPoint(lpv._editCanvas).Position;
            // Pixel offsets are divided by 1920 and 1080 to give layout fractions, e.g. moving 192
            // pixels right gives dx 0.1.
            float dx = (float)(point.X - press.X) / 1920f;
            float dy = (float)(point.Y - press.Y) / 1080f;
            // Movements under a total of 0.001 are ignored until the first real change, so a plain
            // click opens no edit.
            if (!changed && Math.Abs(dx) + Math.Abs(dy) < 0.001f)
            {
                return;
            }

            // Edit is called once per drag, before the first preview, matching how
            // SourceEditorContext opens a gesture.
            if (!changed)
            {
                lpv._scene.Edit(lpv._scene.Draft);
                changed = true;
            }

            StudioLayout layout;
            if (!resize)
            {
                layout = origin.Layout;
                // A move keeps the layer inside the frame, e.g. X 0.7 with Width 0.25 and dx 0.1
                // clamps to 0.75.
                layout.X = Math.Clamp(origin.Layout.X + dx, 0f, 1f - origin.Layout.Width);
                layout.Y = Math.Clamp(origin.Layout.Y + dy, 0f, 1f - origin.Layout.Height);
            }
            else
            {
                // Holding Shift inverts the window's _keepAspect setting for this resize.
                layout = origin.Layout.Resize(dx, dy, horizontal, vertical,
                    lpv._keepAspect != args.KeyModifiers.HasFlag(VirtualKeyModifiers.Shift));
            }

            lpv._scene.Preview(origin with { Layout = layout });
            lpv.PublishGesture();
            lpv.UpdateCanvasGesture(source, layout);
            args.Handled = true;
        }
    }
}

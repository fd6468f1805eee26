/*
 * Shows the video preview through two software bitmap surfaces or a native swap-chain panel, and
 * draws interactive overlays over the area where the video actually lands. The overlays are up to
 * four exclusion zones that can be moved and resized with the pointer, and a compare overlay with
 * a draggable split divider or a "viewing original" pill. Every overlay position starts from
 * ResolveVideoContentRect, which fits the native source extent into the outer grid. Zone edits are
 * computed from a snapshot taken at press, mirrored back and written through
 * PreviewVideoEnhancement. Layout and scale changes are debounced for 80 ms before the physical
 * size is raised to the host.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using SelvoNor.CoreLogic;
using static SelvoNor.CoreLogic.V21WindowsProPolicy;
using SelvoNor.Helpers;
using static SelvoNor.Interop.CaptureCore;
using SelvoNor.Services;
using Microsoft.UI;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.UI;


namespace SelvoNor.Controls
{
    public sealed partial class PreviewPanel : UserControl
    {
        /// <summary>
        /// Which part of a zone a pointer drag edits: the whole body, or one corner whose opposite
        /// corner stays fixed. None means no zone drag is running.
        /// </summary>
        private enum ZoneDragMode
        {
            None,
            Move,
            ResizeNW,
            ResizeNE,
            ResizeSW,
            ResizeSE,
        }

        /// <summary>
        /// Drag state shared by the press, move, release, capture-lost and Escape handlers; it is
        /// set only after CapturePointer succeeds.
        /// </summary>
        private ZoneDragMode _zoneDragMode = ZoneDragMode.None;
        /// <summary>
        /// Index of the zone being dragged, fixed at press so that a later change of the active
        /// index does not retarget a running edit.
        /// </summary>
        private int _zoneDragIndex = 0;
        /// <summary>
        /// The zone as it was at press. Each move is computed from this snapshot plus the total
        /// pointer offset, and Escape writes it back to undo the drag.
        /// </summary>
        private ExclusionZoneSpec _zoneDragStartSpec;
        /// <summary>
        /// The box or handle holding pointer capture, kept so release and Escape can let go of it.
        /// </summary>
        private UIElement? _capturedZoneElement;

        /// <summary>
        /// Visuals built in code for one extra zone: a bordered box for rectangles, an ellipse
        /// drawn inside it for elliptical zones, and a text badge.
        /// </summary>
        private sealed class ExtraZoneVisual
        {
            public required Border Root;
            public required Ellipse EllipseVisual;
            public required TextBlock BadgeText;
        }

        /// <summary>
        /// Slots for zones 1 to 3; zone 0 uses V21ExclusionDragBox and V21ExclusionZone0Ellipse
        /// from XAML, so at most four zones can be drawn.
        /// </summary>
        private readonly ExtraZoneVisual?[] _extraZoneVisuals = new ExtraZoneVisual?[3];
        /// <summary>
        /// Corner handles in the order NW, NE, SW, SE; this order must match both the corners array
        /// in InitializeMultiZoneOverlay and the positions computed in
        /// UpdateMultiZoneExclusionOverlay.
        /// </summary>
        private readonly Border?[] _cornerHandles = new Border?[4];

        /// <summary>
        /// Builds the elements for zones 1 to 3 and the four shared corner handles once, adds them
        /// collapsed to V21ExclusionOverlayCanvas, and wires their pointer events to the same drag
        /// handlers zone 0 uses. It needs the named XAML elements, so it runs after
        /// InitializeComponent.
        /// </summary>
        private void InitializeMultiZoneOverlay()
        {
            for (int z = 0; z < 3; z++)
            {
                // Position in the exclusion list: z = 0 is zone 1, and its badge reads Z2, so
                // badges are one-based.
                int zoneIdx = z + 1;
                // Not hit-testable, so presses fall through to the surrounding box that owns the
                // drag handlers.
                var ellipse = new Ellipse
                {
                    Fill = new SolidColorBrush(Color.FromArgb(24, 255, 59, 48)),
                    Stroke = new SolidColorBrush(Color.FromArgb(235, 250, 66, 61)),
                    StrokeThickness = 2.0,
                    IsHitTestVisible = false,
                    Visibility = Visibility.Collapsed,
                };
                var badge = new TextBlock
                {
                    Text = $"Z{zoneIdx + 1}",
                    FontSize = 10,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
                };
                var badgeHost = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(209, 224, 48, 43)),
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(6, 1, 6, 1),
                    Margin = new Thickness(4),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    IsHitTestVisible = false,
                    Child = badge,
                };
                var root = new Grid();
                root.Children.Add(ellipse);
                root.Children.Add(badgeHost);
                // The outer box receives the pointer; for elliptical zones its border and fill are
                // cleared so only the ellipse shows.
                var box = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(24, 255, 59, 48)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(235, 250, 66, 61)),
                    BorderThickness = new Thickness(1.5),
                    CornerRadius = new CornerRadius(4),
                    Visibility = Visibility.Collapsed,
                    Child = root,
                };
                // zoneIdx and box are locals of this iteration, so each handler keeps its own
                // values instead of the loop counter's final value.
                box.PointerPressed += (_, e) => HandleZoneBodyPointerPressed(zoneIdx, box, e);
                box.PointerMoved += (_, e) => HandleOverlayPointerMoved(e);
                box.PointerReleased += (_, e) => HandleOverlayPointerReleased(e);
                box.PointerCaptureLost += (_, e) => HandleOverlayPointerCaptureLost(e);
                V21ExclusionOverlayCanvas.Children.Add(box);
                _extraZoneVisuals[z] = new ExtraZoneVisual
                {
                    Root = box,
                    EllipseVisual = ellipse,
                    BadgeText = badge,
                };
            }
            // Same order as _cornerHandles.
            var corners = new[]
            {
                ZoneDragMode.ResizeNW,
                ZoneDragMode.ResizeNE,
                ZoneDragMode.ResizeSW,
                ZoneDragMode.ResizeSE,
            };
            for (int i = 0; i < 4; i++)
            {
                var mode = corners[i];
                var handle = new Border
                {
                    Width = 10,
                    Height = 10,
                    CornerRadius = new CornerRadius(2),
                    Background = new SolidColorBrush(Microsoft.UI.Colors.White),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(255, 224, 48, 43)),
                    BorderThickness = new Thickness(1.5),
                    Visibility = Visibility.Collapsed,
                };
                // A handle carries only its corner mode; the zone it resizes is read from the
                // active index at press.
                handle.PointerPressed += (_, e) => HandleCornerPointerPressed(mode, handle, e);
                handle.PointerMoved += (_, e) => HandleOverlayPointerMoved(e);
                handle.PointerReleased += (_, e) => HandleOverlayPointerReleased(e);
                handle.PointerCaptureLost += (_, e) => HandleOverlayPointerCaptureLost(e);
                V21ExclusionOverlayCanvas.Children.Add(handle);
                _cornerHandles[i] = handle;
            }
            // Escape cancels a running zone drag.
            KeyDown += OnPreviewPanelKeyDown;
        }

        /// <summary>
        /// Cancels a zone drag. It clears the drag state and drops pointer capture, ignoring
        /// exceptions. It then writes the snapshot taken at press back through SetExclusionZone, so
        /// the zone returns to where it started. Other keys, or Escape with no drag running, are
        /// left unhandled.
        /// </summary>
        private void OnPreviewPanelKeyDown(object? sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
            if (e.Key != Windows.System.VirtualKey.Escape || !_isDraggingExclusion)
            {
                return;
            }
            _isDraggingExclusion = false;
            _zoneDragMode = ZoneDragMode.None;
            try
            {
                // Releases every capture on the element, because the key event carries no pointer
                // to release individually.
                _capturedZoneElement?.ReleasePointerCaptures();
            }
            catch { }
            _capturedZoneElement = null;
            PreviewVideoEnhancement.SetExclusionZone(_zoneDragIndex, _zoneDragStartSpec.X, _zoneDragStartSpec.Y, _zoneDragStartSpec.W, _zoneDragStartSpec.H, _zoneDragStartSpec.Shape, _zoneDragStartSpec.Feather);
            e.Handled = true;
        }

        /// <summary>
        /// The add button is disabled once four zones exist; see UpdateMultiZoneExclusionOverlay.
        /// </summary>
        private void OnExclusionAddZoneClick(object sender, RoutedEventArgs e)
        {
            PreviewVideoEnhancement.AddExclusionZone();
        }

        /// <summary>
        /// Toggles the active zone between shape 1, which the overlay draws as an ellipse, and
        /// shape 0. Any shape value other than 1 becomes 1. Position, size and feather are kept.
        /// Nothing happens when there are no zones.
        /// </summary>
        private void OnExclusionToggleShapeClick(object sender, RoutedEventArgs e)
        {
            var zones = PreviewVideoEnhancement.GetExclusionZones();
            if (zones.Count == 0) return;
            // Clamped because the stored active index can point past the end, for example after a
            // zone was removed.
            int idx = Math.Clamp(PreviewVideoEnhancement.ActiveExclusionZoneIndex, 0, zones.Count - 1);
            var z = zones[idx];
            int nextShape = z.Shape == 1 ? 0 : 1;
            PreviewVideoEnhancement.SetExclusionZone(idx, z.X, z.Y, z.W, z.H, nextShape, z.Feather);
        }
        /// <summary>
        /// Positions every overlay element from the current zone list. The canvas is hidden when
        /// ExclusionOverlayPolicy says not to show it, or when the content rect is 4 px or less on
        /// a side. Zone 0 uses the XAML drag box and zones 1 to 3 use the code-built visuals. The
        /// corner handles follow the active zone only.
        /// </summary>
        private void UpdateMultiZoneExclusionOverlay()
        {
            var cfg = PreviewVideoEnhancement.CurrentConfig;
            var zones = PreviewVideoEnhancement.GetExclusionZones();
            // -1 when enhancement is off or no diagnostics are available.
            int activeMode = cfg.Enabled != 0 && PreviewVideoEnhancement.TryGetDiagnostics(out var diag)
                ? diag.ActiveMode
                : -1;
            // The overlay also depends on the no-signal overlay not being visible.
            bool visible = ExclusionOverlayPolicy.ShouldShowOverlay(
                cfg.Enabled != 0,
                cfg.ShowExclusionOutline != 0,
                zones.Count,
                NoSignalOverlay.Visibility != Visibility.Visible,
                activeMode);
            if (!visible)
            {
                V21ExclusionOverlayCanvas.Visibility = Visibility.Collapsed;
                return;
            }
            var content = ResolveVideoContentRect();
            if (content.Width <= 4 || content.Height <= 4)
            {
                V21ExclusionOverlayCanvas.Visibility = Visibility.Collapsed;
                return;
            }
            int activeIdx = Math.Clamp(PreviewVideoEnhancement.ActiveExclusionZoneIndex, 0, zones.Count - 1);
            // Enabled below four zones, the number of zones this panel can draw.
            V21ExclusionAddBtn.IsEnabled = zones.Count < 4;
            var primary = zones[0];
            var r0 = ZoneViewRect(primary, content);
            double dbx = r0.X, dby = r0.Y, dbw = r0.W, dbh = r0.H;
            V21ExclusionDragBox.Width = dbw;
            V21ExclusionDragBox.Height = dbh;
            Canvas.SetLeft(V21ExclusionDragBox, dbx);
            Canvas.SetTop(V21ExclusionDragBox, dby);
            bool isEllipse = primary.Shape == 1;
            // The active zone gets a 2.5 px outline and the others 1.5 px. Ellipses drop the box
            // border and fill, so only the ellipse stroke shows.
            V21ExclusionDragBox.BorderThickness = new Thickness(isEllipse ? 0 : (activeIdx == 0 ? 2.5 : 1.5));
            V21ExclusionDragBox.Background = isEllipse
                ? new SolidColorBrush(Microsoft.UI.Colors.Transparent)
                : new SolidColorBrush(Color.FromArgb(24, 255, 59, 48));
            V21ExclusionZone0Ellipse.Visibility = isEllipse ? Visibility.Visible : Visibility.Collapsed;
            V21ExclusionZone0Ellipse.StrokeThickness = activeIdx == 0 ? 2.5 : 1.5;
            for (int z = 0; z < 3; z++)
            {
                var v = _extraZoneVisuals[z];
                if (v is null) continue;
                int zoneIdx = z + 1;
                // Slots past the current zone count are collapsed; with two zones, only slot 0
                // (zone 1) is shown.
                if (zoneIdx >= zones.Count)
                {
                    v.Root.Visibility = Visibility.Collapsed;
                    continue;
                }
                var zone = zones[zoneIdx];
                var r = ZoneViewRect(zone, content);
                v.Root.Width = r.W;
                v.Root.Height = r.H;
                Canvas.SetLeft(v.Root, r.X);
                Canvas.SetTop(v.Root, r.Y);
                bool shape = zone.Shape == 1;
                double thickness = (activeIdx == zoneIdx) ? 2.5 : 1.5;
                v.Root.BorderThickness = new Thickness(shape ? 0 : thickness);
                v.Root.Background = shape
                    ? new SolidColorBrush(Microsoft.UI.Colors.Transparent)
                    : new SolidColorBrush(Color.FromArgb(24, 255, 59, 48));
                v.EllipseVisual.Visibility = shape ? Visibility.Visible : Visibility.Collapsed;
                v.EllipseVisual.StrokeThickness = thickness;
                v.Root.Visibility = Visibility.Visible;
            }
            var active = zones[activeIdx];
            var ra = ZoneViewRect(active, content);
            double bx = ra.X, by = ra.Y, bw = ra.W, bh = ra.H;
            // Handles are 10 px square, so subtracting 5 centers each one on its corner. A zone at
            // (100, 50) sized 200 × 80 puts the SE handle at (295, 125).
            var corners = new[]
            {
                (bx - 5, by - 5),
                (bx + bw - 5, by - 5),
                (bx - 5, by + bh - 5),
                (bx + bw - 5, by + bh - 5),
            };
            for (int i = 0; i < 4; i++)
            {
                if (_cornerHandles[i] is { } h)
                {
                    Canvas.SetLeft(h, corners[i].Item1);
                    Canvas.SetTop(h, corners[i].Item2);
                    h.Visibility = Visibility.Visible;
                }
            }
            V21ExclusionOverlayCanvas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Maps a stored normalized zone into canvas pixels through ExclusionOverlayPolicy.ToView.
        /// It passes the mirror flag and the content rect so the box lands over the drawn video.
        /// </summary>
        private (double X, double Y, double W, double H) ZoneViewRect(ExclusionZoneSpec zone, Rect contentRect)
        {
            var view = ExclusionOverlayPolicy.ToView(
                new NormalizedRect(zone.X, zone.Y, zone.W, zone.H),
                _mirrored,
                contentRect.X,
                contentRect.Y,
                contentRect.Width,
                contentRect.Height);
            return (view.X, view.Y, view.W, view.H);
        }

        /// <summary>
        /// Starts a Move drag on a zone body. The zone becomes active even if capture fails, but
        /// the drag starts only once capture succeeds. It records the pointer id, the start point
        /// on the overlay canvas and a snapshot of the zone.
        /// </summary>
        private void HandleZoneBodyPointerPressed(int zoneIndex, UIElement element, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            var zones = PreviewVideoEnhancement.GetExclusionZones();
            if (zoneIndex < 0 || zoneIndex >= zones.Count)
            {
                return;
            }
            PreviewVideoEnhancement.ActiveExclusionZoneIndex = zoneIndex;
            if (!element.CapturePointer(e.Pointer))
            {
                return;
            }
            _isDraggingExclusion = true;
            _zoneDragMode = ZoneDragMode.Move;
            _zoneDragIndex = zoneIndex;
            _capturedZoneElement = element;
            _exclusionDragPointerId = e.Pointer.PointerId;
            _exclusionDragStartCanvasPos = e.GetCurrentPoint(V21ExclusionOverlayCanvas).Position;
            _zoneDragStartSpec = zones[zoneIndex];
            e.Handled = true;
        }

        /// <summary>
        /// Starts a corner resize on the active zone, clamped into range, with the same bookkeeping
        /// as a body press and the handle's corner mode.
        /// </summary>
        private void HandleCornerPointerPressed(ZoneDragMode mode, UIElement handle, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            var zones = PreviewVideoEnhancement.GetExclusionZones();
            if (zones.Count == 0)
            {
                return;
            }
            int activeIdx = Math.Clamp(PreviewVideoEnhancement.ActiveExclusionZoneIndex, 0, zones.Count - 1);
            if (!handle.CapturePointer(e.Pointer))
            {
                return;
            }
            _isDraggingExclusion = true;
            _zoneDragMode = mode;
            _zoneDragIndex = activeIdx;
            _capturedZoneElement = handle;
            _exclusionDragPointerId = e.Pointer.PointerId;
            _exclusionDragStartCanvasPos = e.GetCurrentPoint(V21ExclusionOverlayCanvas).Position;
            _zoneDragStartSpec = zones[activeIdx];
            e.Handled = true;
        }

        /// <summary>
        /// Applies the drag for the capturing pointer only. The pixel offset from the press point
        /// is divided by the content size to get a normalized delta: 80 px over 800 px wide content
        /// gives dx = 0.1.
        /// </summary>
        private void HandleOverlayPointerMoved(Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (!_isDraggingExclusion || e.Pointer.PointerId != _exclusionDragPointerId)
            {
                return;
            }
            var content = ResolveVideoContentRect();
            if (content.Width <= 4 || content.Height <= 4)
            {
                return;
            }
            var pos = e.GetCurrentPoint(V21ExclusionOverlayCanvas).Position;
            float dx = (float)((pos.X - _exclusionDragStartCanvasPos.X) / content.Width);
            float dy = (float)((pos.Y - _exclusionDragStartCanvasPos.Y) / content.Height);
            var start = _zoneDragStartSpec;
            // Edits happen in view space so the zone follows the pointer on a mirrored preview.
            // The start rect is put through Mirror first, and the result goes back through Mirror
            // with the same flag before it is stored.
            var viewStart = ExclusionOverlayPolicy.Mirror(new NormalizedRect(start.X, start.Y, start.W, start.H), _mirrored);
            (float x, float y, float w, float h) = (viewStart.X, viewStart.Y, viewStart.W, viewStart.H);
            switch (_zoneDragMode)
            {
                case ZoneDragMode.Move:
                    // Move keeps the size and clamps the origin into [0, 1 − size]: X = 0.7, W =
                    // 0.2 and dx = 0.2 give X = 0.8. Math.Max covers sizes over 1, where Clamp
                    // would get a max below its min and throw.
                    x = Math.Clamp(viewStart.X + dx, 0f, Math.Max(0f, 1f - viewStart.W));
                    y = Math.Clamp(viewStart.Y + dy, 0f, Math.Max(0f, 1f - viewStart.H));
                    break;
                // NW keeps the right and bottom edges fixed. The dragged corner stops 0.04 short
                // of them, so the zone never gets thinner than 0.04 of the content.
                case ZoneDragMode.ResizeNW:
                {
                    float right = viewStart.X + viewStart.W;
                    float bottom = viewStart.Y + viewStart.H;
                    x = Math.Clamp(viewStart.X + dx, 0f, right - 0.04f);
                    y = Math.Clamp(viewStart.Y + dy, 0f, bottom - 0.04f);
                    w = right - x;
                    h = bottom - y;
                    break;
                }
                // NE keeps the left and bottom edges. Width may grow up to the right content edge,
                // and height stays at least 0.04.
                case ZoneDragMode.ResizeNE:
                {
                    float bottom = viewStart.Y + viewStart.H;
                    w = Math.Clamp(viewStart.W + dx, 0.04f, 1f - viewStart.X);
                    y = Math.Clamp(viewStart.Y + dy, 0f, bottom - 0.04f);
                    h = bottom - y;
                    break;
                }
                // SW keeps the right and top edges.
                case ZoneDragMode.ResizeSW:
                {
                    float right = viewStart.X + viewStart.W;
                    x = Math.Clamp(viewStart.X + dx, 0f, right - 0.04f);
                    w = right - x;
                    h = Math.Clamp(viewStart.H + dy, 0.04f, 1f - viewStart.Y);
                    break;
                }
                // SE keeps the origin: X = 0.5, W = 0.3 and dx = 0.4 give W = clamp(0.7, 0.04,
                // 0.5) = 0.5, stopping at the right edge.
                case ZoneDragMode.ResizeSE:
                    w = Math.Clamp(viewStart.W + dx, 0.04f, 1f - viewStart.X);
                    h = Math.Clamp(viewStart.H + dy, 0.04f, 1f - viewStart.Y);
                    break;
            }
            var physical = ExclusionOverlayPolicy.Mirror(new NormalizedRect(x, y, w, h), _mirrored);
            // Shape and feather come from the snapshot, so a drag changes only position and size.
            PreviewVideoEnhancement.SetExclusionZone(_zoneDragIndex, physical.X, physical.Y, physical.W, physical.H, start.Shape, start.Feather);
            e.Handled = true;
        }

        /// <summary>
        /// Ends the drag for the pointer that started it; the zone keeps its last written position.
        /// </summary>
        private void HandleOverlayPointerReleased(Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (!_isDraggingExclusion || e.Pointer.PointerId != _exclusionDragPointerId)
            {
                return;
            }
            _isDraggingExclusion = false;
            _zoneDragMode = ZoneDragMode.None;
            try
            {
                _capturedZoneElement?.ReleasePointerCapture(e.Pointer);
            }
            catch { }
            _capturedZoneElement = null;
            e.Handled = true;
        }

        /// <summary>
        /// Capture can be lost without a release. The drag state is cleared and the zone stays
        /// where the last move left it, with no restore.
        /// </summary>
        private void HandleOverlayPointerCaptureLost(Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (e.Pointer.PointerId == _exclusionDragPointerId)
            {
                _isDraggingExclusion = false;
                _zoneDragMode = ZoneDragMode.None;
                _capturedZoneElement = null;
            }
        }

        //  Dependency property: Stretch
        //  Lets the caller swap the fit mode without poking inner XAML.
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register(
                nameof(Stretch),
                typeof(Microsoft.UI.Xaml.Media.Stretch),
                typeof(PreviewPanel),
                new PropertyMetadata(Microsoft.UI.Xaml.Media.Stretch.Uniform, OnStretchChanged));

        /// <summary>
        /// Fit mode for both preview images; it also decides how ResolveVideoContentRect places the
        /// overlays.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Stretch Stretch
        {
            get => (Microsoft.UI.Xaml.Media.Stretch)GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }

        /// <summary>
        /// Applies the new fit to both surfaces so they match, then repositions the overlays, since
        /// the content rect depends on it.
        /// </summary>
        private static void OnStretchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PreviewPanel panel)
            {
                panel.PreviewImage.Stretch = (Microsoft.UI.Xaml.Media.Stretch)e.NewValue;
                panel.BackPreviewImage.Stretch = (Microsoft.UI.Xaml.Media.Stretch)e.NewValue;
                panel.UpdateExclusionOverlay();
            }
        }
        //  Two image surfaces provide blank-free A/B frame publication
        //  without blocking the capture thread on UI delivery.
        private bool _displayingFirstSurface = true;
        private readonly SoftwareBitmapSource _bitmapSource;
        private readonly SoftwareBitmapSource _backBitmapSource;
        private bool _hasShownFirstFrame;
        private bool _isDisconnected;
        private bool _suppressNoSignalForInterruptedLink;
        private bool _waitingForFirstNativeFrame;

        //  Exclusion overlay drag state
        private bool _isDraggingExclusion;
        /// <summary>
        /// The pointer that owns the zone drag; events from other pointers are ignored.
        /// </summary>
        private uint _exclusionDragPointerId;
        /// <summary>
        /// The press point, in overlay-canvas coordinates.
        /// </summary>
        private Windows.Foundation.Point _exclusionDragStartCanvasPos;
        /// <summary>
        /// Reset to zero on each flush and on unload.
        /// </summary>
        private int _pendingResizeCount = 0;
        /// <summary>
        /// Set in Loaded and cleared in Unloaded; paired with IsLoaded to skip overlay and resize
        /// work while the panel is off the tree.
        /// </summary>
        private bool _isPanelLoaded = false;
        private DispatcherTimer? _overlayRefreshTimer;
        /// <summary>
        /// Last size raised to the host. Starting at -1 makes the first valid size always differ,
        /// so it is raised.
        /// </summary>
        private (int W, int H, double SX, double SY) _lastReportedResize = (-1, -1, -1, -1);
        /// <summary>
        /// Latest size waiting for the debounce tick; FlushNativeResize consumes and clears it.
        /// </summary>
        private (int W, int H, float SX, float SY)? _pendingResize;
        private readonly Microsoft.UI.Dispatching.DispatcherQueueTimer _resizeDebounceTimer;

        //  Split compare drag state
        private bool _isDraggingSplit;
        private uint _splitDragPointerId;
        /// <summary>
        /// Whether the preview is shown mirrored; used to map zones between stored and view
        /// coordinates.
        /// </summary>
        private bool _mirrored;

        /// <summary>
        /// InitializeComponent must run first, because the overlay setup and the image sources use
        /// named XAML elements.
        /// </summary>
        public PreviewPanel()
        {
            InitializeComponent();
            InitializeMultiZoneOverlay();

            _bitmapSource = new SoftwareBitmapSource();
            _backBitmapSource = new SoftwareBitmapSource();
            PreviewImage.Source = _bitmapSource;
            BackPreviewImage.Source = _backBitmapSource;
            //  Every time the panel's actual layout size or DPI scale
            //  changes, ask the host to recreate the swapchain. Composition
            //  scale updates separately when the window crosses monitors or
            //  changes Windows text scaling.
            NativeSwapChainPanel.SizeChanged += (_, _) =>
            {
                RequestNativeResize();
                UpdateExclusionOverlay();
            };
            NativeSwapChainPanel.CompositionScaleChanged += (_, _) => RequestNativeResize();
            NativeSwapChainPanel.Loaded += (_, _) =>
            {
                RequestNativeResize();
                UpdateExclusionOverlay();
            };
            // The outer grid's size drives the content rect, so the overlays follow it.
            OuterGrid.SizeChanged += (_, _) => UpdateExclusionOverlay();

            // Debounce resize requests over an 80 ms window.
            _resizeDebounceTimer = DispatcherQueue.CreateTimer();
            _resizeDebounceTimer.Interval = TimeSpan.FromMilliseconds(80);
            _resizeDebounceTimer.IsRepeating = false;
            // Each tick hands the latest pending size to FlushNativeResize; the timer does not
            // repeat.
            _resizeDebounceTimer.Tick += (_, _) => FlushNativeResize();

            Loaded += OnPreviewPanelLoaded;
            Unloaded += OnPreviewPanelUnloaded;

            ApplyLocalization();
        }

        /// <summary>
        /// Subscribes to StateChanged, removing the handler first so a repeated Loaded cannot add a
        /// second copy. It then starts the 500 ms refresh timer, which is created once and reused,
        /// and draws the overlays.
        /// </summary>
        private void OnPreviewPanelLoaded(object sender, RoutedEventArgs e)
        {
            _isPanelLoaded = true;
            PreviewVideoEnhancement.StateChanged -= OnEnhancementStateChangedForOverlay;
            PreviewVideoEnhancement.StateChanged += OnEnhancementStateChangedForOverlay;
            _overlayRefreshTimer ??= CreateOverlayRefreshTimer();
            _overlayRefreshTimer.Start();

            UpdateExclusionOverlay();
        }

        /// <summary>
        /// Every 500 ms, redraws while the outline is enabled, or while the canvas is still visible
        /// so it can be hidden. It never redraws during a zone drag.
        /// </summary>
        private DispatcherTimer CreateOverlayRefreshTimer()
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            timer.Tick += (_, _) =>
            {
                var cfg = PreviewVideoEnhancement.CurrentConfig;
                if (cfg.Enabled != 0 && cfg.ShowExclusionOutline != 0 && !_isDraggingExclusion)
                {
                    UpdateExclusionOverlay();
                }
                else if (V21ExclusionOverlayCanvas.Visibility == Visibility.Visible && !_isDraggingExclusion)
                {
                    UpdateExclusionOverlay();
                }
            };
            return timer;
        }

        /// <summary>
        /// Undoes Loaded: removes the handler, stops both timers, discards any pending resize and
        /// clears the zone drag flag.
        /// </summary>
        private void OnPreviewPanelUnloaded(object sender, RoutedEventArgs e)
        {
            _isPanelLoaded = false;
            PreviewVideoEnhancement.StateChanged -= OnEnhancementStateChangedForOverlay;
            _overlayRefreshTimer?.Stop();
            _resizeDebounceTimer.Stop();
            _pendingResize = null;
            Interlocked.Exchange(ref _pendingResizeCount, 0);
            _isDraggingExclusion = false;
        }

        private void OnEnhancementStateChangedForOverlay()
        {
            if (!_isPanelLoaded)
            {
                return;
            }
            // StateChanged may be raised off the UI thread. The overlay
            // repositions UI elements, so it must run on the UI thread.
            if (DispatcherQueue.HasThreadAccess)
            {
                UpdateExclusionOverlay();
            }
            else
            {
                DispatcherQueue.TryEnqueue(UpdateExclusionOverlay);
            }
        }

        /// <summary>
        /// Sets all visible strings, rebuilds the empty state and refreshes the compare overlay.
        /// Any exception inside is swallowed, so the panel keeps whatever it already shows.
        /// </summary>
        public void ApplyLocalization()
        {
            try
            {
                NoSignalTitle.Text = L10n.L("empty/connect_title");
                NoSignalHint.Text = L10n.L("empty/connect_body");
                string dragHint = L10n.L("v21_hub/exclusion/drag_hint");
                V21ExclusionDragHintText.Text = dragHint;
                // The drag box uses the hint as its automation name.
                AutomationProperties.SetName(V21ExclusionDragBox, dragHint);
                V21SplitBadgeAText.Text = L10n.L("enh_panel/win/compare/badge_original");
                V21SplitBadgeBText.Text = L10n.L("enh_panel/win/compare/badge_enhanced");
                V21HoldOriginalText.Text = L10n.L("v21_hub/feedback/viewing_original");
                BuildEmptyState();
                UpdateCompareOverlay();
            }
            catch
            {
            }
        }

        //  Native resize relay: raised with the debounced physical size so
        //  the host can resize the native swap chain.
        public event EventHandler<(int width, int height, float scaleX, float scaleY)>? NativePhysicalSizeChanged;

        //  One-click stream recovery actions relayed from the empty state --
        //  the host window owns the matching flows
        //  (select device / AndroidPhoneSource setup / troubleshooting).
        public event EventHandler<string>? QuickAction;

        public void UpdateSourceAspectRatio(int srcWidth, int srcHeight)
        {
        }

        /// <summary>
        /// Raises a pending size at most once per distinct value. It skips when the panel is not
        /// loaded or nothing is pending. It also skips when a side is zero, negative or above
        /// 16384. Sizes matching the last report with both scales within 0.01 are skipped too:
        /// 1920×1080 at 1.50 followed by 1920×1080 at 1.505 is not raised again.
        /// </summary>
        private void FlushNativeResize()
        {
            if (!_isPanelLoaded && !IsLoaded)
            {
                _pendingResize = null;
                Interlocked.Exchange(ref _pendingResizeCount, 0);
                return;
            }
            // The count is cleared on every flush that gets this far, whether or not a size is
            // raised.
            Interlocked.Exchange(ref _pendingResizeCount, 0);
            if (_pendingResize is not { } resize)
            {
                return;
            }
            _pendingResize = null;
            if (resize.W <= 0 || resize.H <= 0
                || resize.W > 16384 || resize.H > 16384)
            {
                return;
            }
            if (resize.W == _lastReportedResize.W
                && resize.H == _lastReportedResize.H
                && System.Math.Abs(resize.SX - _lastReportedResize.SX) <= 0.01
                && System.Math.Abs(resize.SY - _lastReportedResize.SY) <= 0.01)
            {
                return;
            }
            Logger.Log(
                "Preview",
                $"RequestNativeResize: physical={resize.W}x{resize.H} scale={resize.SX:F2}x{resize.SY:F2} (debounced)");
            _lastReportedResize = (resize.W, resize.H, resize.SX, resize.SY);
            NativePhysicalSizeChanged?.Invoke(this, resize);
            UpdateExclusionOverlay();
        }

        /// <summary>
        /// Returns the pixel rect inside OuterGrid where the video is drawn; all overlays are
        /// placed against it. With a container under 2 px, or no source extent, it falls back to
        /// the whole container. Otherwise ExclusionOverlayPolicy.ContentRect fits the source using
        /// mode 0 for Uniform and None, 1 for UniformToFill and 2 for Fill.
        /// </summary>
        private Rect ResolveVideoContentRect()
        {
            double containerWidth = OuterGrid.ActualWidth;
            double containerHeight = OuterGrid.ActualHeight;
            if (containerWidth <= 1 || containerHeight <= 1)
            {
                return new Rect(0, 0, System.Math.Max(containerWidth, 0), System.Math.Max(containerHeight, 0));
            }

            var (sourceW, sourceH) = VideoEnhancementControls.TryReadNativeSourceExtent();
            if (sourceW <= 0 || sourceH <= 0)
            {
                return new Rect(0, 0, containerWidth, containerHeight);
            }

            // An odd number of quarter turns swaps the source sides, so 1920×1080 rotated once is
            // fitted as 1080×1920.
            if ((PreviewVideoEnhancement.CurrentConfig.RotationQuarterTurns & 1) == 1)
            {
                (sourceW, sourceH) = (sourceH, sourceW);
            }

            int fitMode = Stretch switch
            {
                Microsoft.UI.Xaml.Media.Stretch.Fill => 2,
                Microsoft.UI.Xaml.Media.Stretch.UniformToFill => 1,
                _ => 0,
            };
            var rect = ExclusionOverlayPolicy.ContentRect(containerWidth, containerHeight, sourceW, sourceH, fitMode);
            return new Rect(rect.X, rect.Y, rect.W, rect.H);
        }

        /// <summary>
        /// Refreshes both overlays, and does nothing until the panel has loaded.
        /// </summary>
        private void UpdateExclusionOverlay()
        {
            if (!_isPanelLoaded && !IsLoaded)
            {
                return;
            }
            UpdateMultiZoneExclusionOverlay();
            UpdateCompareOverlay();
        }

        /// <summary>
        /// Shows the compare overlay in one of two forms. The "viewing original" pill appears while
        /// original is held or in Original mode. In either split mode, the split divider appears
        /// with two badges. Holding original hides the split. The whole canvas is hidden when the
        /// content is under 60 px on a side.
        /// </summary>
        private void UpdateCompareOverlay()
        {
            var state = PreviewVideoEnhancement.CurrentUserState;
            bool hold = PreviewVideoEnhancement.HoldOriginalActive;
            var compare = (PreviewVideoEnhancement.CompareKind)state.CompareMode;
            bool splitOverlay = !hold
                && (compare == PreviewVideoEnhancement.CompareKind.SplitVertical
                    || compare == PreviewVideoEnhancement.CompareKind.SplitHorizontal);
            bool showAny = hold || compare == PreviewVideoEnhancement.CompareKind.Original;
            if (!splitOverlay && !showAny)
            {
                V21CompareOverlayCanvas.Visibility = Visibility.Collapsed;
                return;
            }

            var content = ResolveVideoContentRect();
            if (content.Width < 60 || content.Height < 60)
            {
                V21CompareOverlayCanvas.Visibility = Visibility.Collapsed;
                return;
            }

            V21CompareOverlayCanvas.Visibility = Visibility.Visible;

            // Refresh badges for language switches.
            V21SplitBadgeAText.Text = L10n.L("enh_panel/win/compare/badge_original");
            V21SplitBadgeBText.Text = L10n.L("enh_panel/win/compare/badge_enhanced");
            V21HoldOriginalText.Text = L10n.L("v21_hub/feedback/viewing_original");

            if (showAny)
            {
                V21HoldOriginalPill.Visibility = Visibility.Visible;
                // Measured with unlimited space to get its natural width before centering.
                V21HoldOriginalPill.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var sz = V21HoldOriginalPill.DesiredSize;
                // Centered across the content, but never closer than 8 px to its left edge: left
                // 100, width 600 and a 120 px pill give 340.
                Canvas.SetLeft(V21HoldOriginalPill,
                    Math.Max(content.Left + 8, content.Left + (content.Width - sz.Width) * 0.5));
                Canvas.SetTop(V21HoldOriginalPill, content.Top + 14);
            }
            else
            {
                V21HoldOriginalPill.Visibility = Visibility.Collapsed;
            }

            if (!splitOverlay)
            {
                V21SplitDividerLine.Visibility = Visibility.Collapsed;
                V21SplitDividerHandle.Visibility = Visibility.Collapsed;
                V21SplitBadgeA.Visibility = Visibility.Collapsed;
                V21SplitBadgeB.Visibility = Visibility.Collapsed;
                return;
            }

            // Kept within 10%–90% so the divider never reaches a content edge; the drag handler
            // clamps the same way.
            double pos = Math.Clamp((double)state.SplitPosition, 0.10, 0.90);
            V21SplitDividerLine.Visibility = Visibility.Visible;
            V21SplitDividerHandle.Visibility = Visibility.Visible;
            V21SplitBadgeA.Visibility = Visibility.Visible;
            V21SplitBadgeB.Visibility = Visibility.Visible;
            V21SplitBadgeA.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            V21SplitBadgeB.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Width reserved for badge B, at least 68 px.
            double lpillWidth = Math.Max(68, V21SplitBadgeB.DesiredSize.Width);

            if (compare == PreviewVideoEnhancement.CompareKind.SplitVertical)
            {
                // Vertical split: a 2 px line at content.Left + width × pos, shifted 1 px to
                // center it, with the handle placed 11 px left of the line and 11 px above its
                // midpoint.
                double x = content.Left + content.Width * pos;
                V21SplitDividerLine.Width = 2;
                V21SplitDividerLine.Height = content.Height;
                Canvas.SetLeft(V21SplitDividerLine, x - 1);
                Canvas.SetTop(V21SplitDividerLine, content.Top);
                Canvas.SetLeft(V21SplitDividerHandle, x - 11);
                Canvas.SetTop(V21SplitDividerHandle, content.Top + content.Height * 0.5 - 11);
                Canvas.SetLeft(V21SplitBadgeA, content.Left + 12);
                Canvas.SetTop(V21SplitBadgeA, content.Top + 12);
                // Badge B is right-aligned 12 px inside the content, but is never placed less than
                // 8 px right of the divider.
                Canvas.SetLeft(V21SplitBadgeB, Math.Max(x + 8, content.Right - lpillWidth - 12));
                Canvas.SetTop(V21SplitBadgeB, content.Top + 12);
            }
            else
            {
                double y = content.Top + content.Height * pos;
                V21SplitDividerLine.Width = content.Width;
                V21SplitDividerLine.Height = 2;
                Canvas.SetLeft(V21SplitDividerLine, content.Left);
                Canvas.SetTop(V21SplitDividerLine, y - 1);
                Canvas.SetLeft(V21SplitDividerHandle, content.Left + content.Width * 0.5 - 11);
                Canvas.SetTop(V21SplitDividerHandle, y - 11);
                Canvas.SetLeft(V21SplitBadgeA, content.Left + 12);
                Canvas.SetTop(V21SplitBadgeA, content.Top + 12);
                Canvas.SetLeft(V21SplitBadgeB, content.Left + 12);
                // Horizontal split: badge B sits 36 px above the bottom edge, but never less than
                // 8 px below the divider.
                Canvas.SetTop(V21SplitBadgeB, Math.Max(y + 8, content.Bottom - 36));
            }
        }

        /// <summary>
        /// Starts a split drag; the result of CapturePointer is not checked.
        /// </summary>
        private void OnSplitHandlePointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            _isDraggingSplit = true;
            _splitDragPointerId = e.Pointer.PointerId;
            V21SplitDividerHandle.CapturePointer(e.Pointer);
            e.Handled = true;
        }

        /// <summary>
        /// Turns the pointer position into a split fraction along the active axis, clamps it to
        /// 0.10–0.90, stores it and redraws. With the content top at 50 and height 400, a pointer
        /// at Y 250 gives 0.5. Moves are ignored when the content is under 20 px.
        /// </summary>
        private void OnSplitHandlePointerMoved(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (!_isDraggingSplit || e.Pointer.PointerId != _splitDragPointerId)
            {
                return;
            }
            var content = ResolveVideoContentRect();
            if (content.Width < 20 || content.Height < 20)
            {
                return;
            }
            var p = e.GetCurrentPoint(V21CompareOverlayCanvas).Position;
            var compare = (PreviewVideoEnhancement.CompareKind)
                PreviewVideoEnhancement.CurrentUserState.CompareMode;
            float pos = compare == PreviewVideoEnhancement.CompareKind.SplitHorizontal
                ? (float)((p.Y - content.Top) / content.Height)
                : (float)((p.X - content.Left) / content.Width);
            pos = Math.Clamp(pos, 0.10f, 0.90f);
            // The mutation gets a copy of the state with only SplitPosition changed.
            PreviewVideoEnhancement.MutateUserState(s => s with { SplitPosition = pos });
            UpdateCompareOverlay();
            e.Handled = true;
        }

        private void OnSplitHandlePointerReleased(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (!_isDraggingSplit || e.Pointer.PointerId != _splitDragPointerId)
            {
                return;
            }
            _isDraggingSplit = false;
            try
            {
                V21SplitDividerHandle.ReleasePointerCapture(e.Pointer);
            }
            catch
            {
            }
            e.Handled = true;
        }

        private void OnSplitHandlePointerCaptureLost(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (e.Pointer.PointerId == _splitDragPointerId)
            {
                _isDraggingSplit = false;
            }
        }

        /// <summary>
        /// Zone 0's XAML box feeds the same handlers as the code-built boxes, with index 0.
        /// </summary>
        private void OnExclusionBoxPointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            HandleZoneBodyPointerPressed(0, V21ExclusionDragBox, e);
        }

        private void OnExclusionBoxPointerMoved(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            HandleOverlayPointerMoved(e);
        }

        private void OnExclusionBoxPointerReleased(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            HandleOverlayPointerReleased(e);
        }

        private void OnExclusionBoxPointerCaptureLost(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            HandleOverlayPointerCaptureLost(e);
        }

        /// <summary>
        /// Turns ShowExclusionOutline off and reapplies the config; the zones themselves stay.
        /// </summary>
        private void OnExclusionHideOutlineClick(object sender, RoutedEventArgs e)
        {
            var cfg = PreviewVideoEnhancement.CurrentConfig;
            cfg.ShowExclusionOutline = 0;
            PreviewVideoEnhancement.Apply(cfg);
        }

        /// <summary>
        /// Removes the active zone when more than one exists. For the last zone it instead zeroes
        /// the preset, the outline flag and the custom rect, then applies the config.
        /// </summary>
        private void OnExclusionCloseClick(object sender, RoutedEventArgs e)
        {
            var zones = PreviewVideoEnhancement.GetExclusionZones();
            int idx = Math.Clamp(PreviewVideoEnhancement.ActiveExclusionZoneIndex, 0, Math.Max(0, zones.Count - 1));
            if (zones.Count > 1)
            {
                PreviewVideoEnhancement.RemoveExclusionZone(idx);
            }
            else
            {
                var cfg = PreviewVideoEnhancement.CurrentConfig;
                cfg.ExclusionZonePreset = 0;
                cfg.ShowExclusionOutline = 0;
                cfg.CustomExclusionX = 0;
                cfg.CustomExclusionY = 0;
                cfg.CustomExclusionW = 0;
                cfg.CustomExclusionH = 0;
                PreviewVideoEnhancement.Apply(cfg);
            }
        }

        /// <summary>
        /// Flips both the software and native previews horizontally and keeps the flag for zone
        /// mapping. It also passes the flag to PreviewVideoEnhancement and redraws the overlays.
        /// </summary>
        public void SetMirrored(bool mirrored)
        {
            MirrorTransform.ScaleX = mirrored ? -1 : 1;
            NativeMirrorTransform.ScaleX = mirrored ? -1 : 1;
            _mirrored = mirrored;
            PreviewVideoEnhancement.SetDisplayMirrored(mirrored);
            UpdateExclusionOverlay();
        }

        //  Switch the panel from the software bitmap path to the native
        //  DXGI swap chain. Caller is responsible for handing in the
        //  swap-chain panel pointer.
        public void ActivateNativeRender()
        {
            // Hide the software path; the swap-chain panel stays
            // transparent until its first frame is presented.
            SoftwarePreviewRoot.Visibility = Visibility.Collapsed;
            NativeSwapChainPanel.Opacity = 0.0;
            NativeSwapChainPanel.Visibility = Visibility.Visible;
            _waitingForFirstNativeFrame = true;
            _hasShownFirstFrame = false;
            // Force an immediate (non-debounced) resize so the swapchain
            // is created at the CURRENT size before rendering starts.
            RequestNativeResize();
            FlushNativeResize();
            // Retry once the layout has settled, in case the first call
            // ran before the panel reached its final size.
            DispatcherQueue.TryEnqueue(() =>
            {
                RequestNativeResize();
                FlushNativeResize();
            });
        }
    }
}

/*
 * Handles the main page's monitor-analysis controls and the title row. Button handlers flip or
 * step values on the view model, and pointer input on the overlay canvas drives zoom and pan on
 * ViewModel.MonitorCheck. The Loaded handler must run before any canvas pointer handler can fire.
 * A drag runs from a left press with successful capture, through moves that pan only while
 * _monitorDragActive is set, to a release or cancel that clears the flag and drops capture.
 */
using SelvoNor.Controls;
using SelvoNor.Models;
using SelvoNor.ViewModels;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    private void OnTitleRowDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        var window = App.MainWindow;
        if (window is null)
        {
            return;
        }

        // The cast gives null for any presenter that is not overlapped, so maximizing is skipped
        // but the tap is still marked handled.
        var presenter = window.AppWindow.Presenter as Microsoft.UI.Windowing.OverlappedPresenter;
        if (presenter is not null)
        {
            presenter.Maximize();
        }
        e.Handled = true;
    }

    private void OnMonitorAnalysisToggleClick(object sender, RoutedEventArgs e)
    {
        ViewModel.IsMonitorAnalysisVisible = !ViewModel.IsMonitorAnalysisVisible;
    }

    private void OnMonitorRotateLeftClick(object sender, RoutedEventArgs e)
    {
        // Adding 270 instead of subtracting 90 keeps the result non-negative: 0 becomes 270 and 90
        // becomes 0.
        ViewModel.MonitorRotationDegrees = (ViewModel.MonitorRotationDegrees + 270) % 360;
    }

    private void OnMonitorRotateRightClick(object sender, RoutedEventArgs e)
    {
        // This wraps at a full turn, so 270 becomes 0.
        ViewModel.MonitorRotationDegrees = (ViewModel.MonitorRotationDegrees + 90) % 360;
    }

    private void OnMonitorAnalysisOverlayLoaded(object sender, RoutedEventArgs e)
    {
        var canvas = PreviewPanel.MonitorAnalysisCanvas;
        if (canvas is null)
        {
            return;
        }

        // Removing each handler before adding it keeps one subscription per handler when Loaded
        // fires again, so one wheel notch never zooms twice.
        canvas.PointerWheelChanged -= OnMonitorAnalysisCanvasPointerWheelChanged;
        canvas.PointerWheelChanged += OnMonitorAnalysisCanvasPointerWheelChanged;
        canvas.PointerPressed -= OnMonitorAnalysisCanvasPointerPressed;
        canvas.PointerPressed += OnMonitorAnalysisCanvasPointerPressed;
        canvas.PointerMoved -= OnMonitorAnalysisCanvasPointerMoved;
        canvas.PointerMoved += OnMonitorAnalysisCanvasPointerMoved;
        canvas.PointerReleased -= OnMonitorAnalysisCanvasPointerReleased;
        canvas.PointerReleased += OnMonitorAnalysisCanvasPointerReleased;
        canvas.PointerCanceled -= OnMonitorAnalysisCanvasPointerCanceled;
        canvas.PointerCanceled += OnMonitorAnalysisCanvasPointerCanceled;
    }

    private void OnMonitorAnalysisCanvasPointerWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        // Ctrl+滚轮缩放，与 WPF MonitorAnalysisOverlay 行为一致。
        // 普通滚轮保持视频预览的「滚动页面」行为，仅 Ctrl 修饰键拦截。
        var ctrl = (e.KeyModifiers & Windows.System.VirtualKeyModifiers.Control) == Windows.System.VirtualKeyModifiers.Control;
        // Without Ctrl, or while _renderer is null, the event is left unhandled so normal page
        // scrolling still happens.
        if (!ctrl || _renderer is null)
        {
            return;
        }

        var delta = e.GetCurrentPoint(PreviewPanel.MonitorAnalysisCanvas).Properties.MouseWheelDelta;
        if (delta == 0)
        {
            return;
        }

        // Only the sign of the wheel delta matters. From zoom 1.0, two notches up give 1.2 and
        // then 1.44, and the clamp holds the result between 0.25 and 8.0.
        var factor = delta > 0 ? 1.2 : 1.0 / 1.2;
        var newZoom = Math.Clamp(ViewModel.MonitorCheck.ZoomFactor * factor, 0.25, 8.0);
        ViewModel.MonitorCheck.ZoomFactor = newZoom;
        // Marking the event handled stops the Ctrl+wheel from also scrolling the page.
        e.Handled = true;
    }

    private void OnMonitorAnalysisCanvasPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        var pt = e.GetCurrentPoint(PreviewPanel.MonitorAnalysisCanvas);
        // Capture keeps moves and the release arriving after the pointer leaves the canvas. If
        // capture fails or the canvas is null, no drag starts.
        if (pt.Properties.IsLeftButtonPressed && PreviewPanel.MonitorAnalysisCanvas?.CapturePointer(e.Pointer) == true)
        {
            _monitorDragActive = true;
            ViewModel.MonitorCheck.StartPan(pt.Position.X, pt.Position.Y);
        }
    }

    private void OnMonitorAnalysisCanvasPointerMoved(object sender, PointerRoutedEventArgs e)
    {
        // Moves with no captured left press behind them are ignored.
        if (!_monitorDragActive)
        {
            return;
        }

        var pt = e.GetCurrentPoint(PreviewPanel.MonitorAnalysisCanvas);
        ViewModel.MonitorCheck.Pan(pt.Position.X, pt.Position.Y);
    }

    private void OnMonitorAnalysisCanvasPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // The flag is cleared even when no drag began, so a stray release is harmless.
        _monitorDragActive = false;
        PreviewPanel.MonitorAnalysisCanvas?.ReleasePointerCaptures();
    }

    private void OnMonitorAnalysisCanvasPointerCanceled(object sender, PointerRoutedEventArgs e)
    {
        _monitorDragActive = false;
        PreviewPanel.MonitorAnalysisCanvas?.ReleasePointerCaptures();
    }

    private void OnMonitorSplitToggleClick(object sender, RoutedEventArgs e)
    {
        ViewModel.MonitorCheck.IsSplitMode = !ViewModel.MonitorCheck.IsSplitMode;
    }

    /// <summary>
    /// Fit and 100% both reset to zoom 1.0 with no pan offset.
    /// </summary>
    private void OnMonitorZoomFitClick(object sender, RoutedEventArgs e)
    {
        ViewModel.MonitorCheck.ZoomFactor = 1.0;
        ViewModel.MonitorCheck.PanX = 0;
        ViewModel.MonitorCheck.PanY = 0;
    }

    private void OnMonitorZoom100Click(object sender, RoutedEventArgs e)
    {
        ViewModel.MonitorCheck.ZoomFactor = 1.0;
        ViewModel.MonitorCheck.PanX = 0;
        ViewModel.MonitorCheck.PanY = 0;
    }

    private void OnMonitorClearReferenceClick(object sender, RoutedEventArgs e)
    {
        ViewModel.MonitorCheck.ClearReference();
    }

    private void OnMonitorExportSnapshotClick(object sender, RoutedEventArgs e)
    {
        // The export command is run with a null parameter.
        ViewModel.MonitorCheck.ExportSnapshotCommand.Execute(null);
    }
}

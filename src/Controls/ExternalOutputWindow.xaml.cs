/*
 * Mirrors the capture full-screen on one chosen display, with at most one such window open at a
 * time. A 100 ms dispatcher timer drives Tick. Tick closes the window if it has left its target
 * display or that display is gone. Otherwise it does one of two things. In native mode it hands
 * the SwapChainPanel's IUnknown to the native core for the current presentation generation. If
 * not, it shows the latest pending software frame in an Image. Closing unsubscribes, stops the
 * timer, drops pending frames, detaches native output and clears the shared current-window slot.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Windowing;

namespace SelvoNor.Controls;

internal sealed partial class ExternalOutputWindow : Window
{
    /// <summary>
    /// The Closed handler clears this only if it still points at that window, so a late close of a
    /// replaced window leaves the newer one in place.
    /// </summary>
    private static volatile ExternalOutputWindow? _current;
    private readonly MainViewModel _vm;
    private readonly DisplayId _targetDisplay;
    private readonly SwapChainPanel _panel = new();
    /// <summary>
    /// This Image is added after the panel, so it draws on top of it. It is collapsed whenever the
    /// native path is in use.
    /// </summary>
    private readonly Image _software = new() { Stretch = Stretch.Uniform };
    private readonly Grid _root = new() { Background = new SolidColorBrush(Colors.Black) };
    private readonly DispatcherQueueTimer _timer;
    private bool _closed;
    /// <summary>
    /// Prevents PublishSoftware from re-entering while it is building and writing a bitmap.
    /// </summary>
    private bool _writing;
    private bool _attached;
    /// <summary>
    /// The generation the panel is bound to. A value of 0 means no binding, and
    /// DetachNativePresentation skips the native call for it.
    /// </summary>
    private ulong _attachedGeneration;
    /// <summary>
    /// Compared with Environment.TickCount64. Once it is more than 800 ms old, the software image
    /// is cleared.
    /// </summary>
    private long _lastSoftwareTime;
    private uint[]? _pending;
    private int _pendingWidth;
    private int _pendingHeight;
    /// <summary>
    /// All pending-frame fields are guarded by _lock. PublishSoftware checks this callback twice
    /// and drops the frame unless it returns true.
    /// </summary>
    private Func<bool>? _pendingCurrent;
    private readonly object _lock = new();
    /// <summary>
    /// True only while an open window exists and the native core is inactive, meaning the software
    /// path is in use.
    /// </summary>
    public static bool NeedsSoftwareFrames => _current is { } window && !window._closed &&
                                              !window._vm.CaptureService.IsNativeCoreActive;
    public static void CloseOutput() => _current?.Close();
    public static void Open(MainViewModel vm, DisplayArea area)
    {
        // Closing first keeps a single output window; its Closed handler will not null the
        // replacement assigned next.
        CloseOutput();
        _current = new ExternalOutputWindow(vm, area);
    }
    ExternalOutputWindow(MainViewModel vm, DisplayArea area)
    {
        _vm = vm;
        _targetDisplay = area.DisplayId;
        Title = L10n.L("external/clean");
        _root.Children.Add(_panel);
        _root.Children.Add(_software);
        Content = _root;
        _vm.CaptureService.NativePresentationInvalidated += OnNativePresentationInvalidated;
        _timer = DispatcherQueue.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(100);
        _timer.Tick += (_, _) => Tick();
        // A new panel size or scale needs a new native pixel size, so the window is marked
        // unattached and the next tick reattaches.
        _panel.SizeChanged += (_, _) => _attached = false;
        _panel.CompositionScaleChanged += (_, _) => _attached = false;
        Closed += (_, _) =>
        {
            if (App.MainWindow is { } main) main.Closed -= MainClosed;
            _vm.CaptureService.NativePresentationInvalidated -= OnNativePresentationInvalidated;
            _closed = true;
            _timer.Stop();
            lock (_lock) { _pending = null; _pendingCurrent = null; }
            DetachNativePresentation();
            HideNativePresentation();
            if (ReferenceEquals(_current, this)) _current = null;
        };
        // Ties this window's lifetime to the main window. The Closed handler removes the
        // subscription again.
        if (App.MainWindow is { } owner) owner.Closed += MainClosed;
        // Moving onto the target work area before switching presenters makes the full-screen
        // presenter cover that display.
        AppWindow.MoveAndResize(area.WorkArea);
        Activate();
        AppWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
        _timer.Start();
    }
    void MainClosed(object sender, WindowEventArgs e) => Close();
    void Tick()
    {
        if (_closed) return;
        // With DisplayAreaFallback.None this returns null when the window is on no display, and
        // that case also closes the window.
        var currentArea = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.None);
        if (currentArea is null || !currentArea.DisplayId.Equals(_targetDisplay) ||
            !DesktopDisplayEnumerator.GetDisplayAreas().Any(area => area.DisplayId.Equals(_targetDisplay)))
        {
            Close();
            return;
        }
        if (_vm.CaptureService.IsNativeCoreActive)
        {
            var publication = _vm.CaptureService.CaptureCurrentPublication();
            if (publication is null || publication.NativePresentationGeneration == 0)
            {
                HideNativePresentation();
                return;
            }
            if (!publication.TryPublish(() =>
            {
                var generation = publication.NativePresentationGeneration;
                // Reattaches if not yet attached, if the generation changed, or if the native side
                // reports no output for this generation.
                if (!_attached || _attachedGeneration != generation || CaptureCore.cc_has_external_output_for_presentation(generation) == 0) Attach(generation);
                // The panel shows only recent frames. An age of 500 gives opacity 1, and 900 gives
                // opacity 0.
                var fresh = _attached && _attachedGeneration == generation && _vm.IsCapturing && CaptureCore.cc_external_frame_age_for_presentation(generation) < 800;
                _panel.Opacity = fresh ? 1 : 0;
                _software.Visibility = Visibility.Collapsed;
            }))
            {
                HideNativePresentation();
                return;
            }
        }
        else
        {
            DetachNativePresentation();
            _panel.Opacity = 0;
            _software.Visibility = Visibility.Visible;
            // Example: at tick 10,000 with the last frame at 9,100, the gap is 900 > 800, so the
            // image is blanked.
            if (!_vm.IsCapturing || Environment.TickCount64 - _lastSoftwareTime > 800)
            {
                _software.Source = null;
                return;
            }
            PublishSoftware();
        }
    }
    void Attach(ulong generation)
    {
        // DIPs times composition scale gives device pixels, for example 1920 × 1.5 = 2880.
        int width = (int)Math.Round(_root.ActualWidth * _panel.CompositionScaleX);
        int height = (int)Math.Round(_root.ActualHeight * _panel.CompositionScaleY);
        // Before layout the size can be zero. The window then stays unattached and the next tick
        // retries.
        if (width < 1 || height < 1) return;
        // GetIUnknownForObject adds a reference; the finally block's Release balances it even if
        // the native call throws.
        nint panel = Marshal.GetIUnknownForObject(_panel);
        try
        {
            // A native return of 0 means success. On failure the panel stays unattached, so the
            // next tick tries again.
            _attached = CaptureCore.cc_set_external_output_for_presentation(generation, panel, width, height,
                _panel.CompositionScaleX, _panel.CompositionScaleY) == 0;
            if (_attached) _attachedGeneration = generation;
        }
        finally { Marshal.Release(panel); }
    }
    void OnNativePresentationInvalidated(object? sender, EventArgs e)
    {
        if (!_vm.CaptureService.TryPublishCurrentNativePresentation(() => { })) HideNativePresentation();
    }
    void HideNativePresentation()
    {
        _panel.Opacity = 0;
        _attached = false;
        _attachedGeneration = 0;
    }
    void DetachNativePresentation()
    {
        var generation = _attachedGeneration;
        if (generation == 0) return;
        // A null panel and zero size unbind the output. Failures are only logged, so closing and
        // mode switches still reset state.
        try { CaptureCore.cc_set_external_output_for_presentation(generation, 0, 0, 0, 1, 1); }
        catch (Exception ex) { Logger.Log("External", ex.Message); }
        _attached = false;
        _attachedGeneration = 0;
    }
    void PublishSoftware()
    {
        if (_writing) return;
        uint[]? pixels; int width, height; Func<bool>? current;
        // Taking the frame and nulling it under the lock shows each frame at most once.
        lock (_lock) { pixels = _pending; width = _pendingWidth; height = _pendingHeight; current = _pendingCurrent; _pending = null; }
        // A null check callback counts as not current.
        if (pixels is null || current?.Invoke() != true) return;
        _writing = true;
        try
        {
            var target = new WriteableBitmap(width, height);
            // Four bytes per uint pixel, so 1920×1080 needs 8,294,400 bytes. BlockCopy keeps the
            // in-memory byte order, so pixels must already match the bitmap's layout.
            var bytes = new byte[pixels.Length * 4];
            Buffer.BlockCopy(pixels, 0, bytes, 0, bytes.Length);
            using (var stream = target.PixelBuffer.AsStream()) stream.Write(bytes);
            target.Invalidate();
            // Checked again because the window may have closed, or the frame stopped being
            // current, while the bitmap was written.
            if (!_closed && current!.Invoke()) _software.Source = target;
        }
        finally { _writing = false; }
    }
}

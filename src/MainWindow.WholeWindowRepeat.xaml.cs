/*
 * Main window code-behind: it sizes the window for the current DPI and work area, keeps a minimum
 * size, draws custom title-bar caption colors, registers keyboard accelerators and handles startup
 * guides, navigation, compact preview, fullscreen and closing. Presentation changes (compact
 * preview, fullscreen) set _isWindowPresentationTransitioning while they run, and compact preview
 * saves the normal bounds so it can restore them in proportion on a possibly different monitor.
 * Desktop navigation requests and the V2 feature guide are deferred through
 * SchedulePresentationCheck, which runs on the dispatcher and presents them only when no dialog,
 * transition, close decision or unfinished startup experience is in the way. Closing is
 * intercepted: OnClosing cancels the first request, and FinishPendingCloseAsync confirms, finishes
 * studio and user-data work, disposes the view model and only then closes for real. An optional UI
 * health probe samples dispatcher latency from a thread-pool timer.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Windowing;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.UI;
using Windows.UI.ViewManagement;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Models;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using SelvoNor.Studio;

namespace SelvoNor;

public sealed partial class MainWindow : Window
{
    // ═════════════════════════════════════════════════════════════
    // Native Win32 interop for DPI
    // ═════════════════════════════════════════════════════════════
    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(nint hwnd);

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int nIndex);

    /// <summary>
    /// The probe timer runs on a thread-pool thread, so the probe fields below are shared with the
    /// UI thread and are read and written through Interlocked and Volatile.
    /// </summary>
    private System.Threading.Timer? _uiHealthTimer;
    /// <summary>
    /// 1 while a dispatcher pulse has been enqueued and has not yet finished running; 0 otherwise.
    /// </summary>
    private int _uiHealthPulsePending;
    /// <summary>
    /// 1 while a timer callback is running, so a tick that overlaps a slow previous tick exits at
    /// once.
    /// </summary>
    private int _uiHealthWorkerActive;
    /// <summary>
    /// Set to 1 by the Closed handler; both the timer callback and the dispatcher pulse check it
    /// before doing any work.
    /// </summary>
    private int _uiHealthClosed;
    /// <summary>
    /// Stopwatch timestamp of the most recent pulse enqueue, used to report how long a pulse has
    /// been stuck in the queue.
    /// </summary>
    private long _uiHealthPulseStarted;
    /// <summary>
    /// Incremented on the UI thread by the pointer handler and read into each snapshot.
    /// </summary>
    private long _uiPointerPresses;
    /// <summary>
    /// Written on the UI thread by the pulse and logged from the thread pool by the next tick, so
    /// each sample is logged about one period after it is taken.
    /// </summary>
    private string? _uiHealthSnapshot;

    public void ExecuteAppCommand(AppCommandId command)
        => RootPage.ExecuteAppCommand(command);

    /// <summary>
    /// Each tick logs the previous sample, then either reports a pulse that is still waiting or
    /// enqueues a new pulse that measures how long the dispatcher took to run it.
    /// </summary>
    private void StartUiHealthProbe()
    {
        // handledEventsToo is true, so presses that a control has already handled are still
        // counted.
        RootPage.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler((_, _) => _uiPointerPresses++), true);
        // The first tick fires 5 seconds after start and then every 5 seconds.
        _uiHealthTimer = new System.Threading.Timer(_ =>
        {
            // The CompareExchange claims the worker slot; if another tick holds it, this tick does
            // nothing.
            if (Volatile.Read(ref _uiHealthClosed) != 0 || Interlocked.CompareExchange(ref _uiHealthWorkerActive, 1, 0) != 0) return;
            try
            {
                // Exchange takes the sample and clears it in one step, so each sample is logged
                // only once.
                var previous = Interlocked.Exchange(ref _uiHealthSnapshot, null);
                if (previous != null) Logger.Log("UiHealth", previous);
                if (Volatile.Read(ref _uiHealthClosed) != 0) return;
                // A pulse that is still pending is not replaced. For example, a pulse enqueued at
                // t=5 s that has not run by the tick at t=10 s gives pendingMs about 5000, which
                // is logged as dispatcher lag.
                if (Interlocked.CompareExchange(ref _uiHealthPulsePending, 1, 0) != 0)
                {
                    var pendingMs = Stopwatch.GetElapsedTime(Interlocked.Read(ref _uiHealthPulseStarted)).TotalMilliseconds;
                    if (pendingMs >= 5000) Logger.Log("UiHealth", $"dispatcher_pending_ms={pendingMs:F0}");
                    return;
                }
                // The timestamp is captured in a local so the lambda measures its own enqueue
                // time, even if the shared field changes.
                var started = Stopwatch.GetTimestamp();
                Interlocked.Exchange(ref _uiHealthPulseStarted, started);
                // If the dispatcher refuses the item, the pending flag is cleared at once so the
                // next tick can try again.
                if (!DispatcherQueue.TryEnqueue(() =>
                    {
                        try
                        {
                            // The close check is repeated on the UI thread, because the window may
                            // have closed while the pulse waited in the queue.
                            if (Volatile.Read(ref _uiHealthClosed) != 0) return;
                            var latencyMs = Stopwatch.GetElapsedTime(started).TotalMilliseconds;
                            // Only the newest snapshot is kept; a failure while building it stores
                            // the exception type name instead.
                            Interlocked.Exchange(ref _uiHealthSnapshot,
                                              $"""
                                              sampled_at={DateTimeOffset.UtcNow:O} process_id={Environment.ProcessId} app_session_id={ViewModel.DiagnosticAppSessionId} capture_generation={ViewModel.CaptureService.DiagnosticCaptureGeneration} full_source_sha={SelvoNor.ViewModels.MainViewModel.DiagnosticSourceCommit} dispatcher_lag_ms={latencyMs:F0} rootEnabled={RootPage.IsEnabled} closePending={_isCloseDecisionPending} closing={_isClosing} dialogOpen={DialogHelper.IsDialogOpen} windowVisible={AppWindow.IsVisible} capture={ViewModel.IsCapturing} recording={ViewModel.IsRecording} pointerPresses={_uiPointerPresses}
                                              """);
                        }
                        catch (Exception ex) { Interlocked.Exchange(ref _uiHealthSnapshot, "snapshot_failed=" + ex.GetType().Name); }
                        finally { Volatile.Write(ref _uiHealthPulsePending, 0); }
                    }))
                    Volatile.Write(ref _uiHealthPulsePending, 0);
            }
            catch (Exception ex)
            {
                // Clearing the pending flag here stops an exception from leaving the probe
                // reporting a pending pulse forever.
                Volatile.Write(ref _uiHealthPulsePending, 0);
                Interlocked.Exchange(ref _uiHealthSnapshot, "probe_failed=" + ex.GetType().Name);
            }
            finally { Volatile.Write(ref _uiHealthWorkerActive, 0); }
        }, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
    }

    /// <summary>
    /// Exposes the firmware window's menu label for binding.
    /// </summary>
    public string HubFirmwareMenuLabel => HubFirmwareWindow.MenuLabel;

    private void OnHubFirmwareClick(object sender, RoutedEventArgs args)
        => ShowHubFirmware();

    /// <summary>
    /// Keeps a single firmware window: it creates one only when none is open, and otherwise brings
    /// the existing one forward.
    /// </summary>
    public void ShowHubFirmware()
    {
        if (_hubFirmwareWindow is null)
        {
            _hubFirmwareWindow = new HubFirmwareWindow(RootPage.RequestedTheme);
            // Clearing the field when the window closes makes the next call create a fresh window
            // instead of activating a closed one.
            _hubFirmwareWindow.Closed += (_, _) => _hubFirmwareWindow = null;
        }
        _hubFirmwareWindow.Activate();
    }

    // ═════════════════════════════════════════════════════════════
    // Compact Preview state
    // ═════════════════════════════════════════════════════════════
    /// <summary>User explicitly chose compact preview.</summary>
    public bool IsCompactPreviewMode => _isCompactPreviewMode;

    /// <summary>Pinned state — independent from Studio toolbar IsAlwaysOnTop.</summary>
    public bool IsCompactPreviewPinned { get; private set; }

    /// <summary>View model of the root page; throws if the root page hasn't initialized.</summary>
    public MainViewModel ViewModel => RootPage?.ViewModel
        ?? throw new InvalidOperationException("RootPage not initialized");

    /// <summary>
    /// Re-evaluates this window's compiled x:Bind bindings.
    /// </summary>
    public void RefreshBindings() => Bindings.Update();

    /// <summary>
    /// The Pro destination is only queued here, with purchase reconciliation requested. The
    /// returned task completes at once, before that surface is shown, and the callback travels with
    /// the queued request.
    /// </summary>
    internal Task HandlePurchaseCompletedAsync(PurchaseCompletionCallback? callback = null)
    {
        RequestDesktopNavigation(
            DesktopNavigationDestination.Pro,
            purchaseCompletionCallback: callback,
            reconcilePurchaseOnLoad: true);
        return Task.CompletedTask;
    }

    /// <summary>Serializes surface requests so startup, purchases and commands never compete.</summary>
    private readonly DesktopNavigationQueue _desktopNavigation = new();
    /// <summary>
    /// DPI scale at the moment the normal bounds were saved; it converts the saved physical size
    /// back to logical units when the window is restored.
    /// </summary>
    private double _normalWindowDpiScale = 1;
    /// <summary>Current display DPI scale derived from GetDpiForWindow.</summary>
    private double _dpiScale = 1.0;
    /// <summary>
    /// The shared sender service; its receiver limit follows the view model's CreationAllowance.
    /// </summary>
    private readonly WindowsDesktopSenderService _desktopSender =
        WindowsDesktopSenderService.Instance;

    public MainPage RootPageAccess => RootPage;

    /// <summary>
    /// Order matters: the initial sizing runs before AppWindow.Changed is subscribed, and the
    /// closing and loaded handlers are attached last.
    /// </summary>
    public MainWindow()
    {
        // A failure in InitializeComponent is recorded as a startup failure and then rethrown.
        try { InitializeComponent(); }
        catch (Exception ex) { Program.AppendStartupFailure(nameof(MainWindow), ex); throw; }
        Title = "ElreRio";
        // Content is drawn under the system title bar, and TitleBarDragRegion becomes the
        // draggable area.
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(TitleBarDragRegion);
        // The caption button colors are set as fixed values, so they are recomputed on load and
        // whenever the theme changes.
        TitleBarSurface.Loaded += (_, _) => ApplyTitleBarButtonAppearance();
        TitleBarSurface.ActualThemeChanged += (_, _) => ApplyTitleBarButtonAppearance();

        // Enable OverlappedPresenter for resize / minimize / maximize
        if (AppWindow.Presenter is OverlappedPresenter overlapped)
        {
            overlapped.IsResizable = true;
            overlapped.IsMinimizable = true;
            overlapped.IsMaximizable = true;
        }

        // DPI-aware initial size
        uint dpi = GetDpiForWindow(WinRT.Interop.WindowNative.GetWindowHandle(this));
        // 96 DPI is 100% scaling, so 144 DPI gives 1.5. A DPI of 0 falls back to 1.0.
        double scale = dpi > 0 ? dpi / 96.0 : 1.0;
        _dpiScale = scale;

        // Query current display work area for sizing
        var display = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary);
        // The work area is in physical pixels.
        var work = display.WorkArea;

        // The returned size is used as physical pixels below: it is passed straight to
        // MoveAndResizeWithinWorkArea and divided by scale for the toolbar.
        var (logicalWidth, logicalHeight) = WindowPresentationPolicy.GetInitialSize(
            work.Width, work.Height, scale);
        int resizeWidth = logicalWidth;
        int resizeHeight = logicalHeight;
        MoveAndResizeWithinWorkArea(resizeWidth, resizeHeight, work);
        // This handler is subscribed after the initial sizing, so the sizing itself does not go
        // through minimum-size enforcement.
        AppWindow.Changed += OnAppWindowChanged;
        // The toolbar layout takes logical width. For example, 1920 physical pixels at scale 1.5
        // is 1280.
        RootPage.ApplyToolbarLayout(resizeWidth / scale);

        // Register accelerators from the same catalog used by command buttons and settings.
        RegisterKeyboardAccelerators();

        RootPage.ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        // Sets the initial receiver limit; OnViewModelPropertyChanged updates it when
        // CreationAllowance or HasProMembership changes.
        _desktopSender.UpdateMaximumReceivers(ViewModel.CreationAllowance.LinkReceivers);
        L10n.LanguageChanged += Bindings.Update;

        Activated += OnWindowActivated;
        DialogHelper.PresentationAvailable += SchedulePresentationCheck;
        // The probe starts only when this exact argument is present, compared ordinally.
        if (Program.StartupArguments.Contains("--qa-ui-health", StringComparer.Ordinal))
            StartUiHealthProbe();

        // The closed flag is written before the timer is disposed, so a tick that is already
        // running sees it and skips its work.
        Closed += (_, _) =>
        {
            Volatile.Write(ref _uiHealthClosed, 1);
            _uiHealthTimer?.Dispose();
            _uiHealthTimer = null;
            // Closing the navigation queue stops later requests from being accepted.
            _desktopNavigation.Close();
            RootPage.ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            L10n.LanguageChanged -= Bindings.Update;
            Activated -= OnWindowActivated;
            DialogHelper.PresentationAvailable -= SchedulePresentationCheck;
            AppWindow.Changed -= OnAppWindowChanged;
            AppWindow.Closing -= OnClosing;
            RootPage.Loaded -= OnRootPageLoaded;
        };
        // Every close request goes through OnClosing, which defers the real close until shutdown
        // work has finished.
        AppWindow.Closing += OnClosing;
        RootPage.Loaded += OnRootPageLoaded;
    }

    /// <summary>
    /// The event may be raised off the UI thread, so the reaction is run directly when the UI
    /// thread already has access and enqueued otherwise.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        void ReactWhenRootIsAlive()
        {
            // Property changes that arrive after the final close has started are ignored.
            if (_isClosing) return;
            // Any property change gives a deferred V2 guide another chance to appear;
            // _v2GuideCheckQueued keeps at most one such check queued.
            if (_v2GuidePending && !_v2GuideShowing && !_v2GuideCheckQueued)
                _v2GuideCheckQueued = DispatcherQueue.TryEnqueue(async () =>
                {
                    _v2GuideCheckQueued = false;
                    await TryPresentV2GuideAsync();
                });
            // These properties drive x:Bind bindings in this window that need a manual refresh.
            if (e.PropertyName is nameof(MainViewModel.IsAlwaysOnTop)
                or nameof(MainViewModel.PhoneSourceStatus)
                or nameof(MainViewModel.IsDirectorMode)
                or nameof(MainViewModel.PreviewScaleMode)
                or nameof(MainViewModel.CanEditCapturePicture)
                or nameof(MainViewModel.DirectorCommandsReady)
                or nameof(MainViewModel.DirectorCanUndo)
                or nameof(MainViewModel.DirectorCanRedo))
                Bindings.Update();
            if (e.PropertyName is nameof(MainViewModel.CreationAllowance) or nameof(MainViewModel.HasProMembership))
                _desktopSender.UpdateMaximumReceivers(ViewModel.CreationAllowance.LinkReceivers);
            // A user-data change may carry a different appearance preference, which is applied to
            // the whole app.
            if (e.PropertyName == nameof(MainViewModel.UserDataState))
                App.ApplyPreferredAppearance(ViewModel.EffectiveUserDataAppearance);
        }

        if (DispatcherQueue.HasThreadAccess)
            ReactWhenRootIsAlive();
        else DispatcherQueue.TryEnqueue(ReactWhenRootIsAlive);
    }

    /// <summary>
    /// Caption buttons get opaque foregrounds and see-through overlays: white on dark and
    /// near-black on light. The muted, hover and pressed colors differ only in alpha.
    /// </summary>
    private void ApplyTitleBarButtonAppearance()
    {
        bool dark = TitleBarSurface.ActualTheme == ElementTheme.Dark;
        var foreground = dark
            ? Windows.UI.Color.FromArgb(255, 255, 255, 255)
            : Windows.UI.Color.FromArgb(255, 24, 24, 27);
        var muted = dark
            ? Windows.UI.Color.FromArgb(190, 255, 255, 255)
            : Windows.UI.Color.FromArgb(170, 24, 24, 27);
        var hover = dark
            ? Windows.UI.Color.FromArgb(42, 255, 255, 255)
            : Windows.UI.Color.FromArgb(22, 0, 0, 0);
        var pressed = dark
            ? Windows.UI.Color.FromArgb(70, 255, 255, 255)
            : Windows.UI.Color.FromArgb(38, 0, 0, 0);
        // A fully transparent background lets the custom title bar surface show behind the caption
        // buttons.
        var background = Windows.UI.Color.FromArgb(0, 0, 0, 0);
        var titleBar = AppWindow.TitleBar;
        titleBar.ButtonForegroundColor = foreground;
        titleBar.ButtonBackgroundColor = background;
        titleBar.ButtonInactiveForegroundColor = muted;
        titleBar.ButtonInactiveBackgroundColor = background;
        titleBar.ButtonHoverForegroundColor = foreground;
        titleBar.ButtonHoverBackgroundColor = hover;
        titleBar.ButtonPressedForegroundColor = foreground;
        titleBar.ButtonPressedBackgroundColor = pressed;
    }

    /// <summary>
    /// Any activation state other than Deactivated counts as active for the web store and user-data
    /// tracking.
    /// </summary>
    private void OnWindowActivated(object sender, WindowActivatedEventArgs args)
    {
        ViewModel.NotifyProWebStoreWindowActive(args.WindowActivationState != WindowActivationState.Deactivated);
        ViewModel.SetUserDataWindowActive(args.WindowActivationState != WindowActivationState.Deactivated);
        if (args.WindowActivationState == WindowActivationState.Deactivated)
        {
            // Deactivation only ends the foreground telemetry session and skips the refresh steps
            // below.
            TelemetryService.EndForegroundSessionAsync();
            return;
        }
        // On activation the studio is marked visible, deferred presentations are rechecked, user
        // data is refreshed and purchase recovery starts without being awaited.
        RootPage.SetStudioWindowVisible(true);
        SchedulePresentationCheck();
        TelemetryService.BeginForegroundSession();
        ViewModel.RefreshUserData();
        _ = RecoverPurchaseOnForegroundAsync();
        }

/// <summary>
/// Reconciles a web store return first, then a pending purchase only when a purchase flight exists.
/// Because it runs on every activation, a failure is logged by type name only and the work is tried
/// again on the next activation.
/// </summary>
private async Task RecoverPurchaseOnForegroundAsync()
{
    try
    {
        // Returns quietly when the root page or its view model is not available.
        var viewModel = RootPage?.ViewModel;
        if (viewModel is null) return;
        await viewModel.ReconcileWebStoreReturnAsync();
        if (viewModel.CurrentPurchaseFlight is not null)
            await viewModel.ReconcilePendingPurchaseAsync();
    }
    catch (Exception ex)
    {
        Logger.Log("Account", "Foreground purchase recovery deferred: " + ex.GetType().Name);
    }
}

/// <summary>
/// Tracks minimize for studio visibility, refreshes DPI after a move or resize, and after a resize
/// grows the window back to the minimum size for the current mode.
/// </summary>
private void OnAppWindowChanged(AppWindow sender, AppWindowChangedEventArgs args)
    {
        // Only a minimized overlapped presenter counts as hidden; any other presenter, fullscreen
        // included, counts as visible.
        bool visible = sender.Presenter is not OverlappedPresenter { State: OverlappedPresenterState.Minimized };
        RootPage.SetStudioWindowVisible(visible);
        if (visible) SchedulePresentationCheck();
        if (!visible) return;
        // A move can carry the window to a monitor with a different DPI, so the scale is refreshed
        // before the minimum size is computed.
        if (args.DidPositionChange || args.DidSizeChange) RefreshDpiScale();
        if (!args.DidSizeChange) return;

        var size = sender.Size;
        // Compact preview uses 384x216 logical, capped to the work area, so at scale 1.5 that is
        // 576x324 physical. Normal mode replaces these values with the policy minimum below.
        int minWidth = (_isCompactPreviewMode ? 384 : 1024);
        int minHeight = _isCompactPreviewMode ? 216 : (ViewModel.IsDirectorMode ? 760 : 640);
        int minWidthPhysical = (int)Math.Round(minWidth * _dpiScale);
        int minHeightPhysical = (int)Math.Round(minHeight * _dpiScale);
        var work = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        if (_isCompactPreviewMode)
        {
            minWidthPhysical = Math.Min(minWidthPhysical, work.Width);
            minHeightPhysical = Math.Min(minHeightPhysical, work.Height);
        }
        else
        {
            var (policyMinWidth, policyMinHeight) = WindowPresentationPolicy.GetMinimumSize(
                work.Width, work.Height, _dpiScale, ViewModel.IsDirectorMode);
            minWidthPhysical = policyMinWidth;
            minHeightPhysical = policyMinHeight;
        }
        bool resized = false;
        // The window is only ever grown to the minimum, never shrunk.
        if (size.Width < minWidthPhysical)
        {
            size.Width = minWidthPhysical;
            resized = true;
        }
        if (size.Height < minHeightPhysical)
        {
            size.Height = minHeightPhysical;
            resized = true;
        }
        // When the window is grown, the resize goes through MoveAndResizeWithinWorkArea and the
        // toolbar layout is not updated in this call.
        if (resized)
            MoveAndResizeWithinWorkArea(size.Width, size.Height, work);
        else
        {
            // Update toolbar layout only if size actually changed (skip display-only updates)
            double logicalWidth = size.Width / _dpiScale;
            // For example, 1536 physical pixels at scale 1.5 gives a toolbar width of 1024.
            RootPage.ApplyToolbarLayout(logicalWidth);
        }
    }

    // ═════════════════════════════════════════════════════════════
    // Compact Preview
    // ═════════════════════════════════════════════════════════════

    public void ToggleCompactPreview()
    {
        if (_isCompactPreviewMode) ExitCompactPreview();
        else EnterCompactPreview();
    }

    /// <summary>
    /// Grows the window to the director-mode minimum. This happens only in a restored overlapped
    /// window that is not in compact preview, game mode or a transition.
    /// </summary>
    internal void EnsureDirectorWorkspaceSize()
    {
        if (_isCompactPreviewMode || _isWindowPresentationTransitioning ||
            ViewModel.IsGameMode ||
            AppWindow.Presenter is not OverlappedPresenter { State: OverlappedPresenterState.Restored }) return;
        RefreshDpiScale();
        var work = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        var size = AppWindow.Size;
        // Passes true for director mode whatever the current mode, because this method is for the
        // director workspace.
        var minimum = WindowPresentationPolicy.GetMinimumSize(work.Width, work.Height, _dpiScale, true);
        // Max keeps any dimension that is already larger than the minimum.
        int width = Math.Max(size.Width, minimum.Width);
        int height = Math.Max(size.Height, minimum.Height);
        MoveAndResizeWithinWorkArea(width, height, work);
    }

    /// <summary>
    /// Shifts and clips the requested bounds to fit the work area, and calls MoveAndResize only
    /// when the result differs from the current position or size.
    /// </summary>
    private void MoveAndResizeWithinWorkArea(int width, int height, Windows.Graphics.RectInt32 work)
    {
        var position = AppWindow.Position;
        var bounds = WindowPresentationPolicy.FitWithinWorkArea(
            new WindowBounds(position.X, position.Y, width, height),
            new WindowBounds(work.X, work.Y, work.Width, work.Height));
        if (position.X != bounds.X || position.Y != bounds.Y ||
            AppWindow.Size.Width != bounds.Width || AppWindow.Size.Height != bounds.Height)
            AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(
                bounds.X, bounds.Y, bounds.Width, bounds.Height));
    }

    /// <summary>Enter borderless compact preview at the bottom-right of the work area.</summary>
    public async void EnterCompactPreview()
    {
        // Re-entry is refused while in compact preview or during any presentation transition.
        if (_isCompactPreviewMode || _isWindowPresentationTransitioning) return;
        // Outside director mode, compact preview is blocked while recording, while the studio owns
        // output, or when a recording cannot start.
        if (!ViewModel.IsDirectorMode &&
            (ViewModel.IsRecording ||
             StudioSession.HasOutputOwnership ||
             !StudioRecordingLifetime.CanStart))
        {
            ViewModel.ShowToast(L10n.L("compact_preview/recording_guard"));
            return;
        }
        if (ViewModel.IsGameMode || AppWindow.Presenter is FullScreenPresenter)
        {
            ViewModel.ShowToast(L10n.L(Loc.GameModeGuard));
            return;
        }
        // The flag is set before the first await, so concurrent toggles and deferred navigation
        // wait until the finally block clears it.
        _isWindowPresentationTransitioning = true;
        try
        {
            // If director preparation declines, nothing has changed yet, and the finally block
            // still clears the flag.
            if (ViewModel.IsDirectorMode &&
                !await RootPage.PrepareDirectorCompactPreviewAsync())
                return;
            // DPI is refreshed before the bounds are saved, so _normalWindowDpiScale matches the
            // saved physical size.
            RefreshDpiScale();
            // Save normal bounds
            _normalWindowPosition = AppWindow.Position;
            _normalWindowSize = AppWindow.Size;
            _normalWindowDpiScale = _dpiScale;
            // The work area is saved so restore can keep the window's relative position, even on
            // another monitor.
            _normalDisplayWorkArea = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
            _normalAlwaysOnTop = AppWindow.Presenter is OverlappedPresenter o && o.IsAlwaysOnTop;
            // The pin state comes from settings and defaults to pinned.
            IsCompactPreviewPinned = AppSettings.Instance.Get("compactPreviewAlwaysOnTop", true);

            // Configure borderless compact presenter
            if (AppWindow.Presenter is not OverlappedPresenter op)
            {
                AppWindow.SetPresenter(AppWindowPresenterKind.Default);
                op = (OverlappedPresenter)AppWindow.Presenter;
            }
            op.IsResizable = true; // keep OS resize handles accessible
            op.IsMinimizable = true;
            op.IsMaximizable = false;
            op.IsAlwaysOnTop = IsCompactPreviewPinned;
            // From here the mode flag is set, so a failure from this point is undone by
            // RollBackCompactPreviewEntry.
            _isCompactPreviewMode = true;
            TitleBarSurface.Visibility = Visibility.Collapsed;
            // The title bar row is collapsed and dragging moves to the page's compact drag region.
            TitleBarRow.Height = new GridLength(0);
            ExtendsContentIntoTitleBar = true;
            RootPage.ApplyCompactPreviewMode(true, IsCompactPreviewPinned);
            SetTitleBar(RootPage.CompactDragRegionAccess);
            // RightInset is physical, so it is divided by the scale to get the logical caption
            // inset, with a divisor of at least 1.
            RootPage.SetCompactCaptionInset(AppWindow.TitleBar.RightInset / Math.Max(1.0, _dpiScale));

            var work = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
            // The target is placed in logical units and then converted. At scale 1.25, a
            // 1920-pixel work width is 1536 logical, and the logical result is multiplied by 1.25
            // again.
            var target = WindowPresentationPolicy.CompactAtBottomRight(ToLogical(work));
            AppWindow.MoveAndResize(ToPhysical(target));
            ViewModel.ShowToast(L10n.L("compact_preview/entered"));
            Logger.Log("CompactPreview", $"Entered bounds={target.X},{target.Y},{target.Width}x{target.Height} pinned={IsCompactPreviewPinned}");
        }
        catch (Exception ex)
        {
            Logger.Error("CompactPreview", ex, "EnterCompactPreview failed");
            RollBackCompactPreviewEntry();
        }
        finally
        {
            _isWindowPresentationTransitioning = false;
            // Rechecking after the transition lets a navigation or guide that was deferred during
            // it proceed.
            SchedulePresentationCheck();
        }
    }

    public void ExitCompactPreview()
    {
        // Does nothing outside compact preview or while another transition is running.
        if (!_isCompactPreviewMode || _isWindowPresentationTransitioning) return;
        _isWindowPresentationTransitioning = true;
        try
        {
            if (AppWindow.Presenter is not OverlappedPresenter op)
            {
                AppWindow.SetPresenter(AppWindowPresenterKind.Default);
                op = (OverlappedPresenter)AppWindow.Presenter;
            }
            op.IsResizable = true;
            op.IsMinimizable = true;
            op.IsMaximizable = true;
            // Restores whatever always-on-top state the window had before compact preview.
            op.IsAlwaysOnTop = _normalAlwaysOnTop;

            var display = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary);
            RefreshDpiScale();
            // The restore bounds are built after RefreshDpiScale, so the current monitor's scale
            // is used.
            var restore = BuildRestorePhysicalBounds(display.WorkArea);
            _isCompactPreviewMode = false;
            RootPage.ApplyCompactPreviewMode(false, false);
            SetTitleBar(TitleBarDragRegion);
            TitleBarSurface.Visibility = Visibility.Visible;
            // 32 is the normal title bar row height.
            TitleBarRow.Height = new GridLength(32);
            AppWindow.MoveAndResize(restore);
            ViewModel.ShowToast(L10n.L("compact_preview/restored"));
            Logger.Log("CompactPreview", $"Restored physicalBounds={restore.X},{restore.Y},{restore.Width}x{restore.Height}");
        }
        catch (Exception ex)
        {
            Logger.Error("CompactPreview", ex, "ExitCompactPreview failed");
            // A failure during exit falls back to a step-by-step restore of normal presentation.
            ForceNormalPresentationAfterExitFailure();
        }
        finally
        {
            _isWindowPresentationTransitioning = false;
            SchedulePresentationCheck();
        }
    }

    /// <summary>
    /// Pinning only applies in compact preview with an overlapped presenter. The new state is saved
    /// to settings so the next compact preview starts with it.
    /// </summary>
    public void ToggleCompactPreviewPin()
    {
        if (!_isCompactPreviewMode || AppWindow.Presenter is not OverlappedPresenter op) return;
        IsCompactPreviewPinned = !IsCompactPreviewPinned;
        op.IsAlwaysOnTop = IsCompactPreviewPinned;
        AppSettings.Instance.Set("compactPreviewAlwaysOnTop", IsCompactPreviewPinned);
        RootPage.UpdateCompactPreviewPin(IsCompactPreviewPinned);
        Logger.Log("CompactPreview", $"Pin changed pinned={IsCompactPreviewPinned}");
    }

    /// <summary>
    /// Undoes a failed compact preview entry. Errors are logged rather than thrown, because the
    /// caller's finally must still run.
    /// </summary>
    private void RollBackCompactPreviewEntry()
    {
        try
        {
            if (AppWindow.Presenter is not OverlappedPresenter op)
            {
                AppWindow.SetPresenter(AppWindowPresenterKind.Default);
                op = (OverlappedPresenter)AppWindow.Presenter;
            }
            op.IsResizable = true;
            op.IsMinimizable = true;
            op.IsMaximizable = true;
            op.IsAlwaysOnTop = _normalAlwaysOnTop;
            _isCompactPreviewMode = false;
            RootPage.ApplyCompactPreviewMode(false, false);
            SetTitleBar(TitleBarDragRegion);
            TitleBarSurface.Visibility = Visibility.Visible;
            TitleBarRow.Height = new GridLength(32);
            // A zero saved size means no normal bounds were ever recorded, so the window is not
            // moved.
            if (_normalWindowSize.Width > 0 && _normalWindowSize.Height > 0)
                AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(
                    _normalWindowPosition.X, _normalWindowPosition.Y, _normalWindowSize.Width, _normalWindowSize.Height));
        }
        catch (Exception ex)
        {
            Logger.Error("CompactPreview", ex, "Entry rollback failed");
        }
    }

    private void ForceNormalPresentationAfterExitFailure()
    {
        // Best-effort restoration: any throwing step is logged and skipped so
        // the caller can still clear the transition guard in its `finally`.
        // An exception escaping this `catch` would permanently strand the
        // window in the transition state.
        try
        {
            if (AppWindow.Presenter is not OverlappedPresenter)
                AppWindow.SetPresenter(AppWindowPresenterKind.Default);
            if (AppWindow.Presenter is OverlappedPresenter op)
            {
                op.IsResizable = true;
                op.IsMinimizable = true;
                op.IsMaximizable = true;
                op.IsAlwaysOnTop = _normalAlwaysOnTop;
            }
        }
        catch (Exception ex) { Logger.Error("CompactPreview", ex, "Exit recovery presenter"); }

        // The mode flag is cleared outside any try, so it is reset even if every other step fails.
        _isCompactPreviewMode = false;
        try { RootPage.ApplyCompactPreviewMode(false, false); }
        catch (Exception ex) { Logger.Error("CompactPreview", ex, "Exit recovery page"); }

        try
        {
            SetTitleBar(TitleBarDragRegion);
            TitleBarSurface.Visibility = Visibility.Visible;
            TitleBarRow.Height = new GridLength(32);
        }
        catch (Exception ex) { Logger.Error("CompactPreview", ex, "Exit recovery title bar"); }

        try
        {
            RefreshDpiScale();
            var display = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary);
            AppWindow.MoveAndResize(BuildRestorePhysicalBounds(display.WorkArea));
        }
        catch (Exception ex) { Logger.Error("CompactPreview", ex, "Exit recovery frame"); }
    }

    /// <summary>
    /// Uses the window's current DPI with a floor of 1.0, so 120 DPI gives 1.25 and anything at or
    /// below 96 gives 1.0.
    /// </summary>
    private void RefreshDpiScale()
    {
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
        _dpiScale = Math.Max(1.0, GetDpiForWindow(hwnd) / 96.0);
    }

    /// <summary>
    /// Converts the saved physical size to logical units with the saved scale and back with the
    /// current scale, then clamps it between the minimum (capped to the work area) and the work
    /// area. The position keeps the same share of the free room. Example: window width 1280 at
    /// x=320 in a 1920-wide area leaves 640 of room, a fraction of 0.5; a 1600-wide window in a
    /// 2560-wide area then gets x=480.
    /// </summary>
    private Windows.Graphics.RectInt32 BuildRestorePhysicalBounds(Windows.Graphics.RectInt32 targetWorkArea)
    {
        double logicalWidth = _normalWindowSize.Width / _normalWindowDpiScale;
        double logicalHeight = _normalWindowSize.Height / _normalWindowDpiScale;
        var minimum = WindowPresentationPolicy.GetMinimumSize(
            targetWorkArea.Width, targetWorkArea.Height, _dpiScale, ViewModel.IsDirectorMode);
        int width = (int)Math.Round(Math.Clamp(
            logicalWidth * _dpiScale,
            Math.Min(minimum.Width, targetWorkArea.Width),
            targetWorkArea.Width));
        int height = (int)Math.Round(Math.Clamp(
            logicalHeight * _dpiScale,
            Math.Min(minimum.Height, targetWorkArea.Height),
            targetWorkArea.Height));
        // A floor of 1 avoids dividing by zero when the window filled the work area; the clamp
        // below then keeps the fraction between 0 and 1.
        int sourceXRoom = Math.Max(1, _normalDisplayWorkArea.Width - _normalWindowSize.Width);
        int sourceYRoom = Math.Max(1, _normalDisplayWorkArea.Height - _normalWindowSize.Height);
        double xFraction = Math.Clamp((_normalWindowPosition.X - _normalDisplayWorkArea.X) / (double)sourceXRoom, 0, 1);
        double yFraction = Math.Clamp((_normalWindowPosition.Y - _normalDisplayWorkArea.Y) / (double)sourceYRoom, 0, 1);
        int x = targetWorkArea.X + (int)Math.Round(xFraction * Math.Max(0, targetWorkArea.Width - width));
        int y = targetWorkArea.Y + (int)Math.Round(yFraction * Math.Max(0, targetWorkArea.Height - height));
        return new Windows.Graphics.RectInt32(x, y, width, height);
    }

    /// <summary>
    /// Each component is rounded separately, so converting to logical and back can be off by a
    /// pixel.
    /// </summary>
    private WindowBounds ToLogical(Windows.Graphics.RectInt32 value)
        => new(
            (int)Math.Round(value.X / _dpiScale),
            (int)Math.Round(value.Y / _dpiScale),
            (int)Math.Round(value.Width / _dpiScale),
            (int)Math.Round(value.Height / _dpiScale));

    private Windows.Graphics.RectInt32 ToPhysical(WindowBounds value)
        => new(
            (int)Math.Round(value.X * _dpiScale),
            (int)Math.Round(value.Y * _dpiScale),
            (int)Math.Round(value.Width * _dpiScale),
            (int)Math.Round(value.Height * _dpiScale));

    /// <summary>
    /// Runs only once: the handler unsubscribes itself first and then shows the startup experience
    /// chosen by policy.
    /// </summary>
    private async void OnRootPageLoaded(object sender, RoutedEventArgs e)
    {
        RootPage.Loaded -= OnRootPageLoaded;
        // Set only on a path that finished; if an exception escapes, _initialExperienceComplete
        // stays false.
        bool initialExperienceSettled = false;
        try
        {
            // The dialogs need a loaded page with a XamlRoot, and are skipped when closing has
            // begun.
            if (_isClosing || !RootPage.IsLoaded || RootPage.XamlRoot == null) return;
            var onboardingRequired = OnboardingDialog.ShouldShow();
            var v2Progress = new V2GuideProgress(AppSettings.Instance.Get("Windows.V2FeatureGuide.Progress", ""));
            // The feature guide counts as seen only when both the V2 overview and the first-run
            // guide have been seen.
            var startup = StartupExperiencePolicy.Select(onboardingRequired,
                v2Progress.OverviewSeen && FirstRunGuideDialog.Seen);
            Logger.Log("StartupUX", $"Selected {startup} onboardingRequired={onboardingRequired} featureGuideSeen={v2Progress.OverviewSeen}");
            switch (startup)
            {
                case StartupExperience.FullOnboarding:
                    var audience = FirstRunGuideFlow.AudienceAfterConsent(
                        AppSettings.Instance.Get("OnboardingCompleted", false));
                    var dlg = new OnboardingDialog(RootPage.ViewModel) { XamlRoot = RootPage.XamlRoot, Audience = audience };
                    await DialogHelper.ShowAsync(dlg);
                    // The follow-up guide opens only if onboarding was completed explicitly and
                    // the window is not closing.
                    if (dlg.CompletedExplicitly && !_isClosing)
                    {
                        var guideRoot = RootPage.XamlRoot;
                        if (guideRoot != null)
                            await FirstRunGuideDialog.ShowAsync(
                                guideRoot, RootPage, audience, 1);
                    }
                    initialExperienceSettled = true;
                    break;
                case StartupExperience.FeatureGuide:
                    // The pending flag lets later checks show the guide if it is blocked now.
                    _v2GuidePending = true;
                    await TryPresentV2GuideAsync();
                    initialExperienceSettled = true;
                    break;
                default:
                    initialExperienceSettled = true;
                    break;
            }
        }
        catch (Exception ex)
        {
            Logger.Error("MainWindow", ex, "Onboarding failed");
            // Logs up to eight stack frames as Type.Method, joined with " > ".
            Logger.Log("Guide", "Failure frames: " + string.Join(" > ",
                new StackTrace(ex, false).GetFrames().Take(8)
                    .Select(frame => frame.GetMethod()).Where(method => method != null)
                    .Select(method => method!.DeclaringType?.FullName + "." + method.Name)));
        }
        finally
        {
            if (!_isClosing && initialExperienceSettled) _initialExperienceComplete = true;
            if (!_isClosing) SchedulePresentationCheck();
        }
    }

    /// <summary>
    /// _v2GuidePending means the guide still needs showing, _v2GuideShowing means it is open now,
    /// and _v2GuideCheckQueued means a retry is already on the dispatcher.
    /// </summary>
    private bool _v2GuidePending, _v2GuideShowing, _v2GuideCheckQueued;

    /// <summary>
    /// Shows the V2 guide only when nothing else holds the UI; it waits for any running or queued
    /// navigation.
    /// </summary>
    private async Task TryPresentV2GuideAsync()
    {
        if (!_v2GuidePending || _v2GuideShowing || _navigationRunning ||
            _isClosing || _isCloseDecisionPending || _isCompactPreviewMode ||
            _isWindowPresentationTransitioning || _desktopNavigation.HasPending) return;
        if (!RootPage.IsLoaded || RootPage.XamlRoot is null) return;
        var progress = new V2GuideProgress(AppSettings.Instance.Get("Windows.V2FeatureGuide.Progress", ""));
        // Once both guides are marked seen, the pending state is cleared for good.
        if (progress.OverviewSeen && FirstRunGuideDialog.Seen)
        {
            _v2GuidePending = false;
            return;
        }
        // These blockers are temporary, so the guide stays pending and is tried again on the next
        // check.
        if (OnboardingDialog.ShouldShow() || DialogHelper.IsDialogOpen ||
            RootPage.ViewModel.IsMainSourceReplacementBusy || RootPage.ViewModel.IsGameMode) return;
        _v2GuideShowing = true;
        try
        {
            await FirstRunGuideDialog.ShowAsync(RootPage.XamlRoot, RootPage, FirstRunAudience.Upgrade, 0);
            // If the guide closes without being marked seen, it stays pending and is offered again
            // later.
            _v2GuidePending = !FirstRunGuideDialog.Seen;
        }
        catch (Exception ex) { Logger.Error("MainWindow", ex, "Feature guide failed"); }
        finally { _v2GuideShowing = false; }
    }

    /// <summary>
    /// Adds a destination to the queue and schedules a presentation check. The extra arguments are
    /// kept only for the Pro destination, and a later request overwrites the ones stored earlier.
    /// </summary>
    internal void RequestDesktopNavigation(
        DesktopNavigationDestination destination,
        string? featureMessage = null,
        PurchaseCompletionCallback? purchaseCompletionCallback = null,
        bool reconcilePurchaseOnLoad = false,
        WindowsMembershipTier? planFocus = null)
    {
        // Returns early when the window is closing or when the queue does not accept the request.
        if (_isClosing || !_desktopNavigation.Request(destination)) return;
        Logger.Log("Navigation", $"Queued destination={destination} initialExperienceComplete={_initialExperienceComplete}");
        _navigationProFeatureMessage = destination == DesktopNavigationDestination.Pro ? featureMessage : null;
        _navigationPlanFocus = destination == DesktopNavigationDestination.Pro ? planFocus : null;
        _navigationPurchaseCallback = destination == DesktopNavigationDestination.Pro ? purchaseCompletionCallback : null;
        _navigationReconcilePurchase = destination == DesktopNavigationDestination.Pro && reconcilePurchaseOnLoad;
        SchedulePresentationCheck();
    }

    /// <summary>
    /// _navigationCheckQueued limits the dispatcher to one queued check; _navigationRunning blocks
    /// re-entry while a destination is being presented.
    /// </summary>
    private bool _navigationCheckQueued, _navigationRunning;
    private string? _navigationProFeatureMessage;
    private WindowsMembershipTier? _navigationPlanFocus;
    private PurchaseCompletionCallback? _navigationPurchaseCallback;
    private bool _navigationReconcilePurchase;

    /// <summary>
    /// Each queued check presents navigation first and the guide second, so queued navigation takes
    /// priority over the guide.
    /// </summary>
    private void SchedulePresentationCheck()
    {
        if (_isClosing || _navigationCheckQueued) return;
        _navigationCheckQueued = DispatcherQueue.TryEnqueue(async () =>
        {
            _navigationCheckQueued = false;
            await PresentPendingDesktopNavigationAsync();
            await TryPresentV2GuideAsync();
        });
    }

    /// <summary>
    /// Presents at most one queued destination, and only on the app's main window once it is
    /// loaded, idle and past the startup experience.
    /// </summary>
    private async Task PresentPendingDesktopNavigationAsync()
    {
        if (_navigationRunning || _isClosing || _isCloseDecisionPending || !ReferenceEquals(App.MainWindow, this)) return;
        if (!RootPage.IsLoaded || RootPage.XamlRoot is null) return;
        if (_isWindowPresentationTransitioning || DialogHelper.IsDialogOpen || !_desktopNavigation.HasPending) return;
        if (!StartupExperiencePolicy.CanPresentQueuedNavigation(_initialExperienceComplete)) return;

        _navigationRunning = true;
        bool presented = false;
        try
        {
            // Game mode is switched off first; if it stays on, the method stops and the request
            // stays queued.
            if (ViewModel.IsGameMode) ViewModel.ToggleGameModeCommand.Execute(null);
            if (ViewModel.IsGameMode) return;
            if (AppWindow.Presenter is FullScreenPresenter) ExitFullScreen();
            if (_isCompactPreviewMode) ExitCompactPreview();
            // ExitFullScreen keeps the transition flag set until its deferred callback runs, so
            // this returns, and that callback schedules the next check.
            if (_isWindowPresentationTransitioning || _isCompactPreviewMode) return;
            var destination = _desktopNavigation.Take(
                initialExperienceComplete: true,
                closing: false,
                closePending: false,
                gameMode: false,
                dialogOpen: DialogHelper.IsDialogOpen);
            // A null result means nothing was taken, so presented stays false and no new check is
            // scheduled.
            if (destination is null) return;
            presented = true;
            // The stored arguments are copied and cleared before the await, so a request made
            // during presentation does not reuse them.
            var featureMessage = _navigationProFeatureMessage;
            var purchaseCallback = _navigationPurchaseCallback;
            var reconcilePurchase = _navigationReconcilePurchase;
            var planFocus = _navigationPlanFocus;
            _navigationPlanFocus = null;
            _navigationProFeatureMessage = null;
            _navigationPurchaseCallback = null;
            _navigationReconcilePurchase = false;
            Activate();
            await RootPage.PresentDesktopNavigationAsync(
                destination.Value, featureMessage, purchaseCallback, reconcilePurchase, planFocus);
        }
        catch (Exception ex) { Logger.Error("Navigation", ex, "Desktop navigation failed"); }
        finally
        {
            _navigationRunning = false;
            // After a presentation, any destination still queued gets another check.
            if (presented && _desktopNavigation.HasPending) SchedulePresentationCheck();
        }
    }

    // ═════════════════════════════════════════════════════════════
    // Closing — dispose VM first so UI timers stop before teardown
    // ═════════════════════════════════════════════════════════════
    private void OnClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        // Once _isClosing is set, the close goes through; every earlier request is cancelled.
        if (_isClosing) return;
        args.Cancel = true;
        // A second close request while a decision is pending is only cancelled.
        if (_isCloseDecisionPending) return;
        _isCloseDecisionPending = true;
        // If the close work cannot be queued, the pending state is reset and the window stays
        // open.
        if (!DispatcherQueue.TryEnqueue(async () => await FinishPendingCloseAsync()))
        {
            _isCloseDecisionPending = false;
            Logger.Log("MainWindow", "Close decision could not enqueue; window retained");
        }
    }

    /// <summary>
    /// Firmware work that prevents closing is checked again after each await, because it can change
    /// while other steps run. Each early return leaves the window open.
    /// </summary>
    private async Task FinishPendingCloseAsync()
    {
        bool shutdownUiLocked = false;
        try
        {
            if (_hubFirmwareWindow?.PreventAppClose == true)
            {
                _hubFirmwareWindow.ShowCloseGuard();
                return;
            }
            _hubFirmwareWindow?.Close();
            var viewModel = RootPage.ViewModel;
            // The user-data finish intent is captured before the recording confirmation, which can
            // take time.
            var finishIntent = viewModel.CaptureUserDataActivityFinish();
            if (viewModel.IsRecording && !await viewModel.ConfirmExitAsync()) return;
            // Input is locked before studio shutdown; the finally block unlocks it if the close is
            // abandoned.
            RootPage.IsEnabled = false;
            shutdownUiLocked = true;
            if (!await StudioWindow.FinishBeforeApplicationCloseAsync()) return;
            if (_hubFirmwareWindow?.PreventAppClose == true)
            {
                _hubFirmwareWindow.ShowCloseGuard();
                return;
            }
            _hubFirmwareWindow?.Close();
            await viewModel.FinishUserDataActivityAsync(finishIntent);
            if (_hubFirmwareWindow?.PreventAppClose == true)
            {
                _hubFirmwareWindow.ShowCloseGuard();
                return;
            }
            _hubFirmwareWindow?.Close();
            // The view model is disposed before Close so timers and capture stop before teardown.
            await viewModel.DisposeAsync(); // stop timers, release capture
            // Setting _isClosing before Close lets the resulting OnClosing pass the close through.
            _isClosing = true;
            Close();
        }
        catch (Exception ex)
        {
            Logger.Error("MainWindow", ex, "OnClosing failed");
            // After a failure the close still goes ahead unless the studio refuses, and a disposal
            // error is only logged.
            if (!await StudioWindow.FinishBeforeApplicationCloseAsync()) return;
            try { await RootPage.ViewModel.DisposeAsync(); }
            catch (Exception disposalEx)
            { Logger.Error("MainWindow", disposalEx, "Application cleanup failed during close fallback"); }
            _isClosing = true;
            Close();
        }
        finally
        {
            // When the close was abandoned, input is restored, the studio close attempt ends and
            // deferred presentations are rechecked.
            _isCloseDecisionPending = false;
            if (!_isClosing)
            {
                if (shutdownUiLocked) RootPage.IsEnabled = true;
                StudioWindow.EndApplicationCloseAttempt();
                SchedulePresentationCheck();
            }
        }
    }

    // ═════════════════════════════════════════════════════════════
    // Keyboard Accelerators
    // Register desktop shortcuts from the shared command catalog.
    // ═════════════════════════════════════════════════════════════
    private void RegisterKeyboardAccelerators()
    {
        // Catalog entries whose key cannot be resolved get no accelerator and are skipped.
        foreach (var descriptor in ShortcutCatalog.All)
        {
            if (TryResolveKey(descriptor.Shortcut.Key, out var key))
                AddAccelerator(key, ResolveModifiers(descriptor.Shortcut.Modifiers),
                    () => RootPage.ExecuteAppCommand(descriptor.Id));
        }

        AddAccelerator(Windows.System.VirtualKey.F11, Windows.System.VirtualKeyModifiers.None,
            () => RootPage.ExecuteAppCommand(AppCommandId.ToggleFullscreen));
        // Escape first dismisses the fullscreen command surface; only if nothing was dismissed
        // does it leave game mode.
        AddAccelerator(Windows.System.VirtualKey.Escape, Windows.System.VirtualKeyModifiers.None, () =>
        {
            if (RootPage.DismissFullscreenCommands()) return;
            if (RootPage.ViewModel.IsGameMode) RootPage.ViewModel.ToggleGameModeCommand.Execute(null);
        });
    }

    /// <summary>
    /// "," is not a VirtualKey name, so it is mapped by hand; other keys are parsed by enum name
    /// ignoring case, so "f5" gives F5.
    /// </summary>
    private static bool TryResolveKey(string value, out Windows.System.VirtualKey key)
    {
        if (value == ",") { key = Windows.System.VirtualKey.OemComma; return true; }
        return Enum.TryParse(value, true, out key);
    }

    /// <summary>
    /// Alt maps to the Menu modifier; other flags in ShortcutModifiers are not mapped.
    /// </summary>
    private static Windows.System.VirtualKeyModifiers ResolveModifiers(ShortcutModifiers value)
    {
        var result = Windows.System.VirtualKeyModifiers.None;
        if (value.HasFlag(ShortcutModifiers.Control))
            result |= Windows.System.VirtualKeyModifiers.Control;
        if (value.HasFlag(ShortcutModifiers.Shift))
            result |= Windows.System.VirtualKeyModifiers.Shift;
        if (value.HasFlag(ShortcutModifiers.Alt))
            result |= Windows.System.VirtualKeyModifiers.Menu;
        return result;
    }


    /// <summary>
    /// A title bar button's string Tag names the command; the parse is case-sensitive, and a tag
    /// that does not parse does nothing.
    /// </summary>
    private void OnTitleBarCommandClick(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: string tag } &&
            Enum.TryParse<AppCommandId>(tag, out var command))
            RootPage.ExecuteAppCommand(command);
    }

    /// <summary>
    /// Accelerators are attached to the window content, and marking them handled stops the key
    /// press from going further.
    /// </summary>
    private void AddAccelerator(
        Windows.System.VirtualKey key,
        Windows.System.VirtualKeyModifiers modifiers,
        Action action)
    {
        var accelerator = new Microsoft.UI.Xaml.Input.KeyboardAccelerator { Key = key };
        if (modifiers != Windows.System.VirtualKeyModifiers.None)
            accelerator.Modifiers = modifiers;
        accelerator.Invoked += (s, e) => { action(); e.Handled = true; };
        Content.KeyboardAccelerators.Add(accelerator);
    }

    /// <summary>
    /// Set only just before the real Close; once true, OnClosing lets the close through and most
    /// handlers stop.
    /// </summary>
    private bool _isClosing;
    /// <summary>
    /// True from OnClosing until FinishPendingCloseAsync ends; it blocks navigation and the guide
    /// meanwhile.
    /// </summary>
    private bool _isCloseDecisionPending;
    /// <summary>
    /// True while compact preview or fullscreen is being entered or left; presentation checks wait
    /// for it to clear.
    /// </summary>
    private bool _isWindowPresentationTransitioning;
    private bool _isCompactPreviewMode;

    /// <summary>True once the startup onboarding or feature guide has settled.</summary>
    private bool _initialExperienceComplete;

    // Normal-mode bounds (only used when in compact preview)
    private Windows.Graphics.PointInt32 _normalWindowPosition;
    /// <summary>
    /// Saved physical size; zero until compact preview has saved bounds at least once.
    /// </summary>
    private Windows.Graphics.SizeInt32 _normalWindowSize;
    /// <summary>
    /// Work area of the monitor the normal bounds were saved on, used to compute the relative
    /// position on restore.
    /// </summary>
    private Windows.Graphics.RectInt32 _normalDisplayWorkArea;
    private bool _normalAlwaysOnTop;

    /// <summary>
    /// The single firmware window, or null when none is open.
    /// </summary>
    private HubFirmwareWindow? _hubFirmwareWindow;

    // ═════════════════════════════════════════════════════════════
    // Fullscreen — uses FullScreenPresenter (no OverlappedPresenter)
    // ═════════════════════════════════════════════════════════════
    public void EnterFullScreen()
    {
        // The title bar row is hidden and content extension turned off before the fullscreen
        // presenter is set; the flag is cleared synchronously in finally.
        if (AppWindow.Presenter is FullScreenPresenter) return;
        _isWindowPresentationTransitioning = true;
        try
        {
            TitleBarRow.Height = new GridLength(0);
            TitleBarSurface.Visibility = Visibility.Collapsed;
            ExtendsContentIntoTitleBar = false;
            AppWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
        }
        finally
        {
            _isWindowPresentationTransitioning = false;
            SchedulePresentationCheck();
        }
    }

    public void ExitFullScreen()
    {
        // Does nothing unless the window is fullscreen. The transition flag stays set until the
        // deferred callback restores the title bar.
        if (AppWindow.Presenter is not FullScreenPresenter) return;
        _isWindowPresentationTransitioning = true;
        try
        {
            AppWindow.SetPresenter(AppWindowPresenterKind.Default);
            // DWM needs one window-message turn to recalibrate the visible
            // bounds before an extended title bar draws its caption buttons.
            if (!DispatcherQueue.TryEnqueue(() =>
                {
                    try
                    {
                        if (_isClosing) return;
                        ExtendsContentIntoTitleBar = true;
                        SetTitleBar(TitleBarDragRegion);
                        TitleBarSurface.Visibility = Visibility.Visible;
                        TitleBarRow.Height = new GridLength(32);
                    }
                    finally
                    {
                        _isWindowPresentationTransitioning = false;
                        SchedulePresentationCheck();
                    }
                }))
            { _isWindowPresentationTransitioning = false; }
        }
        catch
        {
            // On a synchronous failure the flag is cleared and a check is scheduled before the
            // exception is rethrown.
            _isWindowPresentationTransitioning = false;
            SchedulePresentationCheck();
            throw;
        }
    }
}

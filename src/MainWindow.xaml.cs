/*
 * Hosts the main application window: it sizes and positions the window against the display work
 * area and DPI, switches between normal, compact preview and full-screen presentations, and holds
 * back queued desktop navigation and the feature guide until nothing else is on screen.
 * SchedulePresentationCheck posts one dispatcher item that runs
 * PresentPendingDesktopNavigationAsync and then TryPresentV2GuideAsync. Presentation changes,
 * activation, dialog availability and a failed close all end by calling it again. Unless the final
 * close is under way, each close request is cancelled and handed to FinishPendingCloseAsync, which
 * sets _isClosing just before the real Close. An optional probe samples UI-thread responsiveness
 * from a timer thread.
 */
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Foundation;
using Windows.Graphics;
using Windows.UI;
using Windows.Storage.Pickers;
using Windows.System;
using Microsoft.UI.Xaml.Input;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Entitlement;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;

namespace SelvoNor;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Used by TryResolveKey for a shortcut whose key text is ",". A comma cannot be an enum member
    /// name, so Enum.TryParse cannot produce this key.
    /// </summary>
    private const VirtualKey CommaKey = (VirtualKey)188;

    /// <summary>
    /// Queue of pending navigation destinations. The Pro-only extras for the latest accepted
    /// request live in the _navigation* fields below and are consumed together with the
    /// destination.
    /// </summary>
    private readonly DesktopNavigationQueue _desktopNavigation = new();
    private Timer? _uiHealthTimer;
    /// <summary>
    /// 1 while a dispatcher pulse posted by the probe has not yet run. The timer thread sets it
    /// with CompareExchange, and the UI-thread callback clears it.
    /// </summary>
    private int _uiHealthPulsePending;
    /// <summary>
    /// Stops timer callbacks from overlapping: a tick that finds this at 1 returns at once.
    /// </summary>
    private int _uiHealthWorkerActive;
    /// <summary>
    /// Set to 1 by the Closed handler. Both the timer thread and the posted pulse check it, so no
    /// sampling touches the window after close.
    /// </summary>
    private int _uiHealthClosed;
    /// <summary>
    /// Stopwatch timestamp of the outstanding pulse, used to measure how long it has waited in the
    /// dispatcher queue.
    /// </summary>
    private long _uiHealthPulseStarted;
    /// <summary>
    /// Incremented on the UI thread for every pointer press on the page and read only inside the
    /// UI-thread snapshot.
    /// </summary>
    private long _uiPointerPresses;
    /// <summary>
    /// Latest UI-thread snapshot, handed to the timer thread through Interlocked.Exchange so that
    /// each snapshot is logged at most once.
    /// </summary>
    private string? _uiHealthSnapshot;
    /// <summary>
    /// Set just before the final Close call. Once it is true, OnClosing lets the close through and
    /// most presentation work stops.
    /// </summary>
    private bool _isClosing;
    /// <summary>
    /// True while a cancelled close is being decided by FinishPendingCloseAsync. It absorbs
    /// duplicate close requests and blocks queued navigation and the feature guide.
    /// </summary>
    private bool _isCloseDecisionPending;
    /// <summary>
    /// DPI scale at the moment compact preview was entered. BuildRestorePhysicalBounds uses it to
    /// turn the saved pixel size back into DIPs even if the window has since moved to a monitor
    /// with another scale.
    /// </summary>
    private double _normalWindowDpiScale = 1;
    private bool _isCompactPreviewMode;
    /// <summary>
    /// True during a presenter or compact-mode switch. Navigation, the feature guide, director
    /// resizing and further compact requests wait while it is set.
    /// </summary>
    private bool _isWindowPresentationTransitioning;
    private double _dpiScale = 1;
    private readonly WindowsDesktopSenderService _desktopSender = WindowsDesktopSenderService.Instance;
    /// <summary>
    /// _v2GuidePending means the feature guide still has to be shown. _v2GuideShowing prevents
    /// re-entry while its dialog is open, and _v2GuideCheckQueued keeps property changes from
    /// posting more than one retry.
    /// </summary>
    private bool _v2GuidePending;
    private bool _v2GuideShowing;
    private bool _v2GuideCheckQueued;
    /// <summary>
    /// Set once the startup experience has settled.
    /// StartupExperiencePolicy.CanPresentQueuedNavigation uses it to decide whether queued
    /// navigation may be shown yet.
    /// </summary>
    private bool _initialExperienceComplete;
    /// <summary>
    /// Prevents more than one presentation check from being posted at a time.
    /// </summary>
    private bool _navigationCheckQueued;
    /// <summary>
    /// True while a navigation is being presented. It also blocks the feature guide and a second
    /// navigation.
    /// </summary>
    private bool _navigationRunning;
    /// <summary>
    /// Extras that apply only to the Pro destination. RequestDesktopNavigation nulls them for other
    /// destinations, and PresentPendingDesktopNavigationAsync resets them after reading.
    /// </summary>
    private string? _navigationProFeatureMessage;
    private WindowsMembershipTier? _navigationPlanFocus;
    private PurchaseCompletionCallback? _navigationPurchaseCallback;
    private bool _navigationReconcilePurchase;
    /// <summary>
    /// Normal-mode geometry saved when compact preview is entered. Exit and rollback use it to
    /// restore the window's size and relative position.
    /// </summary>
    private PointInt32 _normalWindowPosition;
    private SizeInt32 _normalWindowSize;
    private RectInt32 _normalDisplayWorkArea;
    private bool _normalAlwaysOnTop;
    /// <summary>
    /// At most one firmware window at a time. Its Closed handler resets this to null, so the next
    /// ShowHubFirmware creates a new window.
    /// </summary>
    private HubFirmwareWindow? _hubFirmwareWindow;

    public void ExecuteAppCommand(AppCommandId command) => RootPage.ExecuteAppCommand(command);

    /// <summary>
    /// Every 5 seconds, after an initial 5-second delay, a thread-pool timer posts one cheap item
    /// to the UI dispatcher. That item records its own queue lag together with a state snapshot,
    /// and the next tick logs the snapshot off the UI thread. If a pulse is still pending at a
    /// tick, no new pulse is posted, and a stall is logged once the wait reaches 5000 ms.
    /// </summary>
    private void StartUiHealthProbe()
    {
        // handledEventsToo makes presses that controls have already handled count as well, so the
        // counter reflects raw input reaching the page.
        RootPage.AddHandler(
            UIElement.PointerPressedEvent,
            new PointerEventHandler((_, _) => _uiPointerPresses++),
            handledEventsToo: true);
        _uiHealthTimer = new Timer(_ =>
        {
            // Returns if the window has closed or another tick is still running. Without this
            // check, a slow Logger call could let ticks overlap.
            if (Volatile.Read(ref _uiHealthClosed) != 0 ||
                Interlocked.CompareExchange(ref _uiHealthWorkerActive, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // Takes and clears the snapshot in one step, so the UI thread can store a new one
                // without the old one being logged twice.
                var snapshot = Interlocked.Exchange(ref _uiHealthSnapshot, null);
                if (snapshot is not null) Logger.Log("UiHealth", snapshot);
                // Closing may have happened while logging, so the flag is checked again before
                // posting a new pulse.
                if (Volatile.Read(ref _uiHealthClosed) != 0) return;

                // Only one pulse is outstanding at a time. If the previous one has not run yet,
                // the dispatcher is backed up, so the tick measures the wait instead of queueing
                // more work.
                if (Interlocked.CompareExchange(ref _uiHealthPulsePending, 1, 0) != 0)
                {
                    var stalledMilliseconds = Stopwatch.GetElapsedTime(
                        Interlocked.Read(ref _uiHealthPulseStarted)).TotalMilliseconds;
                    // Example: a pulse posted 7200 ms ago and still pending logs
                    // dispatcher_pending_ms=7200 on this tick, and again on later ticks until it
                    // runs. A wait under 5000 ms logs nothing.
                    if (stalledMilliseconds >= 5000)
                    {
                        Logger.Log("UiHealth", $"dispatcher_pending_ms={stalledMilliseconds:F0}");
                    }
                    return;
                }

                // The timestamp is captured in the closure, so the callback computes its lag from
                // its own post time.
                var started = Stopwatch.GetTimestamp();
                Interlocked.Exchange(ref _uiHealthPulseStarted, started);
                if (!DispatcherQueue.TryEnqueue(() =>
                {
                    try
                    {
                        // This runs on the UI thread, so RootPage, AppWindow and view model state
                        // are read from the thread that owns them.
                        if (Volatile.Read(ref _uiHealthClosed) != 0) return;
                        var dispatcherLag = Stopwatch.GetElapsedTime(started).TotalMilliseconds;
                        Interlocked.Exchange(ref _uiHealthSnapshot,
                            $"sampled_at={DateTimeOffset.UtcNow:O} " +
                            $"process_id={Environment.ProcessId} " +
                            $"app_session_id={ViewModel.DiagnosticAppSessionId} " +
                            $"capture_generation={ViewModel.CaptureService.DiagnosticCaptureGeneration} " +
                            $"full_source_sha={MainViewModel.DiagnosticSourceCommit} dispatcher_lag_ms={dispatcherLag:F0} " +
                            $"rootEnabled={RootPage.IsEnabled} closePending={_isCloseDecisionPending} " +
                            $"closing={_isClosing} dialogOpen={DialogHelper.IsDialogOpen} " +
                            $"windowVisible={AppWindow.IsVisible} capture={ViewModel.IsCapturing} " +
                            $"recording={ViewModel.IsRecording} pointerPresses={_uiPointerPresses}");
                    }
                    catch (Exception ex)
                    {
                        // A failed snapshot leaves a marker for the next tick to log, and the
                        // finally still clears the pending flag, so the probe keeps running.
                        Interlocked.Exchange(ref _uiHealthSnapshot, "snapshot_failed=" + ex.GetType().Name);
                    }
                    finally { Volatile.Write(ref _uiHealthPulsePending, 0); }
                }))
                {
                    // TryEnqueue returned false, so no callback will run to clear the flag. It is
                    // cleared here so the next tick can try again.
                    Volatile.Write(ref _uiHealthPulsePending, 0);
                }
            }
            catch (Exception ex)
            {
                // Any unexpected failure resets the pending flag and leaves a marker naming the
                // exception type for the next tick to log.
                Volatile.Write(ref _uiHealthPulsePending, 0);
                Interlocked.Exchange(ref _uiHealthSnapshot, "probe_failed=" + ex.GetType().Name);
            }
            finally { Volatile.Write(ref _uiHealthWorkerActive, 0); }
        }, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
    }

    public string HubFirmwareMenuLabel => HubFirmwareWindow.MenuLabel;

    private void OnHubFirmwareClick(object sender, RoutedEventArgs args) => ShowHubFirmware();

    /// <summary>
    /// Reuses the firmware window if one is open, otherwise creates one with the page's current
    /// requested theme. In both cases Activate brings it to the front.
    /// </summary>
    public void ShowHubFirmware()
    {
        if (_hubFirmwareWindow is null)
        {
            _hubFirmwareWindow = new HubFirmwareWindow(RootPage.RequestedTheme);
            _hubFirmwareWindow.Closed += (_, _) => _hubFirmwareWindow = null;
        }
        _hubFirmwareWindow.Activate();
    }

    /// <summary>
    /// Throws until RootPage exists. The constructor first reads it after InitializeComponent,
    /// where it is expected to be set.
    /// </summary>
    public MainViewModel ViewModel =>
        RootPage?.ViewModel ?? throw new InvalidOperationException("RootPage not initialized");
    public bool IsCompactPreviewMode => _isCompactPreviewMode;
    /// <summary>
    /// Pin state used only in compact mode. EnterCompactPreview loads it from the
    /// compactPreviewAlwaysOnTop setting, and ToggleCompactPreviewPin flips it.
    /// </summary>
    public bool IsCompactPreviewPinned { get; private set; }

    public MainPage RootPageAccess => RootPage;

    public void RefreshBindings() => Bindings.Update();

    /// <summary>
    /// Queues the Pro destination with purchase reconciliation on load. It only queues, so the
    /// returned task is already complete before the Pro view appears.
    /// </summary>
    internal Task HandlePurchaseCompletedAsync(
        PurchaseCompletionCallback? callback = null)
    {
        RequestDesktopNavigation(
            DesktopNavigationDestination.Pro,
            purchaseCompletionCallback: callback,
            reconcilePurchaseOnLoad: true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the window's DPI, which this class divides by 96 to get its scale.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(nint hwnd);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int nIndex);

    /// <summary>
    /// Last measured brand width including margins. It is kept while the panel is collapsed, so
    /// FitTitleBarMenu can decide whether the panel would fit again.
    /// </summary>
    private double _titleBrandWidth;

    /// <summary>
    /// Steps run in order: InitializeComponent must succeed before RootPage, ViewModel or title bar
    /// elements are touched, and the initial size is applied before OnAppWindowChanged is attached.
    /// </summary>
    public MainWindow()
    {
        // A failure here is recorded as a startup failure and rethrown, so a half-built window is
        // never used.
        try { InitializeComponent(); }
        catch (Exception ex)
        {
            Program.AppendStartupFailure(nameof(MainWindow), ex);
            throw;
        }
        // ??= keeps any sizing hook that is already installed.
        DialogHelper.BeforeShow ??= DialogSizer.FitContentToViewport;
        Title = "ElreRio";
        WindowIconHelper.Apply(this);
        // Content is drawn under the system title bar and TitleBarDragRegion becomes the drag
        // area, so the caption button colours are set manually in ApplyTitleBarButtonAppearance.
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(TitleBarDragRegion);
        TitleBarSurface.Loaded += (_, _) => ApplyTitleBarButtonAppearance();
        TitleBarSurface.ActualThemeChanged += (_, _) => ApplyTitleBarButtonAppearance();
        // The menu is refitted on resize and on language change, because translated labels change
        // its natural width.
        TitleBarSurface.SizeChanged += (_, _) => FitTitleBarMenu();
        L10n.LanguageChanged += FitTitleBarMenu;

        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.IsResizable = true;
            presenter.IsMinimizable = true;
            presenter.IsMaximizable = true;
            // The view model loaded the saved pin before App.MainWindow was set, so it is applied here.
            presenter.IsAlwaysOnTop = ViewModel.IsAlwaysOnTop;
        }

        // A DPI of zero is treated as scale 1. Otherwise the scale is DPI / 96, so 144 DPI gives
        // 1.5.
        var dpi = GetDpiForWindow(WindowNative.GetWindowHandle(this));
        var scale = dpi == 0 ? 1d : dpi / 96d;
        PreviewVideoEnhancement.SetPreviewWindow(WindowNative.GetWindowHandle(this));
        _dpiScale = scale;
        var workArea = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        // The policy returns the initial size in physical pixels, and MoveAndResizeWithinWorkArea
        // keeps that size and the position on the display.
        var (minWidth, minHeight) = WindowPresentationPolicy.GetInitialSize(
            workArea.Width,
            workArea.Height,
            scale);
        MoveAndResizeWithinWorkArea(minWidth, minHeight, workArea);
        AppWindow.Changed += OnAppWindowChanged;
        // Toolbar layout works in DIPs, hence the division: 1536 px at scale 1.5 is 1024 DIPs.
        RootPage.ApplyToolbarLayout(minWidth / scale);

        // Keyboard accelerators
        RegisterKeyboardAccelerators();

        // Observe window-local state
        RootPage.ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        // Applies the current receiver limit now; later changes arrive through
        // OnViewModelPropertyChanged.
        _desktopSender.UpdateMaximumReceivers(ViewModel.CreationAllowance.LinkReceivers);

        L10n.LanguageChanged += Bindings.Update;
        Activated += OnWindowActivated;
        DialogHelper.PresentationAvailable += SchedulePresentationCheck;
        // The probe starts only when the exact, case-sensitive argument is present.
        if (System.Linq.Enumerable.Contains(Program.StartupArguments, "--qa-ui-health", StringComparer.Ordinal))
        {
            StartUiHealthProbe();
        }

        // Raises the probe's closed flag first so in-flight timer work stops, then detaches the
        // handlers attached in this constructor from static, view-model and window events, so a
        // closed window is no longer called back.
        Closed += (_, _) =>
        {
            Volatile.Write(ref _uiHealthClosed, 1);
            PreviewVideoEnhancement.SetPreviewWindow(0);
            _uiHealthTimer?.Dispose();
            _uiHealthTimer = null;
            _desktopNavigation.Close();
            RootPage.ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            L10n.LanguageChanged -= Bindings.Update;
            L10n.LanguageChanged -= FitTitleBarMenu;
            Activated -= OnWindowActivated;
            DialogHelper.PresentationAvailable -= SchedulePresentationCheck;
            AppWindow.Changed -= OnAppWindowChanged;
            AppWindow.Closing -= OnClosing;
            RootPage.Loaded -= OnRootPageLoaded;
        };

        // Closing and Loaded are attached last, after all the state they rely on has been set up.
        AppWindow.Closing += OnClosing;
        RootPage.Loaded += OnRootPageLoaded;
    }

    /// <summary>
    /// May be raised on any thread; Apply always runs on the UI thread. Any property change also
    /// gives a pending feature guide another chance, because the guide waits on view model state
    /// such as game mode or source replacement.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        void Apply()
        {
            if (_isClosing) return;
            // Posts at most one guide retry, and only when the guide is pending and not already
            // showing.
            if (_v2GuidePending && !_v2GuideShowing && !_v2GuideCheckQueued)
            {
                _v2GuideCheckQueued = DispatcherQueue.TryEnqueue(async () =>
                {
                    _v2GuideCheckQueued = false;
                    await TryPresentV2GuideAsync();
                });
            }
            // Only changes to these properties trigger a full Bindings.Update.
            if (e.PropertyName is nameof(MainViewModel.IsAlwaysOnTop) or nameof(MainViewModel.PhoneSourceStatus) or nameof(MainViewModel.IsDirectorMode) or nameof(MainViewModel.PreviewScaleMode) or nameof(MainViewModel.CanEditCapturePicture) or nameof(MainViewModel.DirectorCommandsReady) or nameof(MainViewModel.DirectorCanUndo) or nameof(MainViewModel.DirectorCanRedo))
            {
                Bindings.Update();
            }
            if (e.PropertyName is nameof(MainViewModel.CreationAllowance) or nameof(MainViewModel.HasProMembership))
            {
                // A membership change can alter the allowance, so either property re-reads the
                // link receiver limit.
                _desktopSender.UpdateMaximumReceivers(ViewModel.CreationAllowance.LinkReceivers);
            }
            if (e.PropertyName == nameof(MainViewModel.UserDataState))
            {
                // User data can carry an appearance preference, which is applied app-wide.
                App.ApplyPreferredAppearance(
                    ViewModel.EffectiveUserDataAppearance);
            }
        }

        // On the UI thread the work is done at once; otherwise it is posted. If posting fails,
        // this change is not applied.
        if (DispatcherQueue.HasThreadAccess)
        {
            Apply();
            return;
        }
        DispatcherQueue.TryEnqueue(Apply);
    }

    /// <summary>
    /// Sets caption button colours for the current theme. The dark theme gets white glyphs with
    /// translucent white hover and press fills, and any other theme gets near-black glyphs with
    /// translucent black fills. Backgrounds stay transparent so the custom title bar surface shows
    /// through.
    /// </summary>
    private void ApplyTitleBarButtonAppearance()
    {
        var light = TitleBarSurface.ActualTheme == ElementTheme.Dark;
        var foreground = light ? Color.FromArgb(255, 255, 255, 255) : Color.FromArgb(255, 24, 24, 27);
        var inactiveForeground = light ? Color.FromArgb(190, 255, 255, 255) : Color.FromArgb(170, 24, 24, 27);
        var hoverBackground = light ? Color.FromArgb(42, 255, 255, 255) : Color.FromArgb(22, 0, 0, 0);
        var pressedBackground = light ? Color.FromArgb(70, 255, 255, 255) : Color.FromArgb(38, 0, 0, 0);
        var transparent = Color.FromArgb(0, 0, 0, 0);
        var titleBar = AppWindow.TitleBar;
        titleBar.ButtonForegroundColor = foreground;
        titleBar.ButtonBackgroundColor = transparent;
        titleBar.ButtonInactiveForegroundColor = inactiveForeground;
        titleBar.ButtonInactiveBackgroundColor = transparent;
        titleBar.ButtonHoverForegroundColor = foreground;
        titleBar.ButtonHoverBackgroundColor = hoverBackground;
        titleBar.ButtonPressedForegroundColor = foreground;
        titleBar.ButtonPressedBackgroundColor = pressedBackground;
    }

    /// <summary>
    /// Any state other than Deactivated counts as active. Deactivation only ends the telemetry
    /// session. Activation marks the studio visible, retries queued presentations, starts a
    /// session, refreshes user data, and starts purchase recovery without awaiting it.
    /// </summary>
    private void OnWindowActivated(object sender, WindowActivatedEventArgs args)
    {
        ViewModel.NotifyProWebStoreWindowActive(
            args.WindowActivationState != WindowActivationState.Deactivated);
        ViewModel.SetUserDataWindowActive(
            args.WindowActivationState != WindowActivationState.Deactivated);
        if (args.WindowActivationState == WindowActivationState.Deactivated)
        {
            _ = TelemetryService.EndForegroundSessionAsync();
        }
        else
        {
            RootPage.SetStudioWindowVisible(true);
            SchedulePresentationCheck();
            TelemetryService.BeginForegroundSession();
            ViewModel.RefreshUserData();
            _ = RecoverPurchaseOnForegroundAsync();
        }

    }

    /// <summary>
    /// Runs fire-and-forget on each activation, so every failure is caught and logged by exception
    /// type only. The pending purchase is reconciled only when a purchase flight is still open
    /// after the web store return has been handled.
    /// </summary>
    private async Task RecoverPurchaseOnForegroundAsync()
    {
        try
        {
            var viewModel = RootPage?.ViewModel;
            if (viewModel is not null)
            {
                await viewModel.ReconcileWebStoreReturnAsync();
                if (viewModel.CurrentPurchaseFlight is not null)
                {
                    await viewModel.ReconcilePendingPurchaseAsync(default);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log("Account", "Foreground purchase recovery deferred: " + ex.GetType().Name);
        }
    }

    /// <summary>
    /// Gives the menu bar the width left after the caption buttons and a 40-DIP margin, and hides
    /// the brand panel when menu and brand do not both fit. Example: width 1000, inset 138 and
    /// brand 180 give available 822 and menuAvailable 642. A menu wanting 700 collapses the brand
    /// and gets MaxWidth 822; a menu wanting 600 keeps the brand and gets 642.
    /// </summary>
    private void FitTitleBarMenu()
    {
        var width = TitleBarSurface.ActualWidth;
        // Before the first layout pass the width is zero or not finite, and nothing is changed.
        if (!double.IsFinite(width) || width <= 0) return;

        double rightInset = 0;
        // RightInset is in physical pixels, so it is converted to DIPs. A failure or a
        // non-positive result falls back to 138.
        try { rightInset = AppWindow.TitleBar.RightInset / Math.Max(1, _dpiScale); }
        catch { }
        if (!double.IsFinite(rightInset) || rightInset <= 0) rightInset = 138;

        // The brand width is refreshed only while the panel is visible and measured; otherwise the
        // last known width is reused.
        if (TitleBrandPanel.Visibility == Microsoft.UI.Xaml.Visibility.Visible &&
            TitleBrandPanel.ActualWidth > 0)
        {
            _titleBrandWidth = TitleBrandPanel.ActualWidth
                + TitleBrandPanel.Margin.Left + TitleBrandPanel.Margin.Right;
        }

        // The cap is lifted before measuring so DesiredSize reports the menu's full natural width,
        // not the previous limit.
        TitleMenuBar.MaxWidth = double.PositiveInfinity;
        TitleMenuBar.Measure(new Windows.Foundation.Size(
            double.PositiveInfinity,
            double.PositiveInfinity));
        var desired = TitleMenuBar.DesiredSize.Width;
        var available = width - rightInset - 40;
        var menuAvailable = available
            - _titleBrandWidth;
        var brandVisible = menuAvailable >= desired;

        TitleBrandPanel.Visibility = brandVisible
            ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        // Max(0, …) keeps MaxWidth valid when the title bar is narrower than the inset plus
        // margin.
        TitleMenuBar.MaxWidth = Math.Max(
            0,
            available - (brandVisible ? _titleBrandWidth : 0));
    }

    /// <summary>
    /// Runs for every AppWindow change. When minimised it hides the studio and stops. Otherwise it
    /// refreshes DPI on a move or resize, and on a resize enforces a minimum size: 384x216 DIPs
    /// capped to the work area in compact mode, or the policy minimum for the normal or director
    /// layout.
    /// </summary>
    private void OnAppWindowChanged(
        AppWindow sender,
        AppWindowChangedEventArgs args)
    {
        var presenter = sender.Presenter as OverlappedPresenter;
        // A presenter that is not overlapped, such as full screen, counts as visible.
        var visible = presenter?.State != OverlappedPresenterState.Minimized;
        RootPage.SetStudioWindowVisible(visible);
        if (visible) SchedulePresentationCheck();
        if (!visible) return;
        if (args.DidPositionChange || args.DidSizeChange)
        {
            RefreshDpiScale();
        }
        if (!args.DidSizeChange) return;
        var size = sender.Size;
        var logicalWidth = _isCompactPreviewMode
            ? 384
            : 1024;
        var logicalHeight = _isCompactPreviewMode
            ? 216
            : (ViewModel.IsDirectorMode
                ? 760
                : 640);
        var minWidth = (int)Math.Round(logicalWidth * _dpiScale);
        var minHeight = (int)Math.Round(logicalHeight * _dpiScale);
        var workArea = DisplayArea.GetFromWindowId(
            AppWindow.Id,
            DisplayAreaFallback.Primary).WorkArea;
        if (_isCompactPreviewMode)
        {
            // Example: at scale 1.5, compact mode needs 576x324 px; on a smaller work area the
            // minimum is capped to the work area size.
            minWidth = Math.Min(minWidth, workArea.Width);
            minHeight = Math.Min(minHeight, workArea.Height);
        }
        else
        {
            var (normalMinWidth, normalMinHeight) = WindowPresentationPolicy
                .GetMinimumSize(workArea.Width, workArea.Height, _dpiScale, ViewModel.IsDirectorMode);
            minWidth = normalMinWidth;
            minHeight = normalMinHeight;
        }
        var changed = false;
        if (size.Width < minWidth)
        {
            size.Width = minWidth;
            changed = true;
        }
        if (size.Height < minHeight)
        {
            size.Height = minHeight;
            changed = true;
        }
        // A window that is too small is grown through MoveAndResizeWithinWorkArea. That resize
        // comes back through this handler, and the toolbar layout is applied on that pass.
        if (changed)
        {
            MoveAndResizeWithinWorkArea(size.Width, size.Height, workArea);
        }
        else
        {
            // Toolbar layout is in DIPs, so the pixel width is divided by the scale.
            var toolbarWidth = size.Width / _dpiScale;
            RootPage.ApplyToolbarLayout(toolbarWidth);
        }
    }

    public void ToggleCompactPreview()
    {
        if (_isCompactPreviewMode) ExitCompactPreview();
        else EnterCompactPreview();
    }

    /// <summary>
    /// Grows a restored, normal-mode window to at least the director minimum and never shrinks it.
    /// It does nothing in compact or game mode, during a transition, or when the window is not in
    /// the Restored state.
    /// </summary>
    internal void EnsureDirectorWorkspaceSize()
    {
        if (_isCompactPreviewMode || _isWindowPresentationTransitioning ||
            ViewModel.IsGameMode ||
            AppWindow.Presenter is not OverlappedPresenter presenter ||
            presenter.State != OverlappedPresenterState.Restored) return;

        RefreshDpiScale();
        var workArea = DisplayArea.GetFromWindowId(
            AppWindow.Id,
            DisplayAreaFallback.Primary).WorkArea;
        var currentSize = AppWindow.Size;
        var (minWidth, minHeight) = WindowPresentationPolicy.GetMinimumSize(
            workArea.Width, workArea.Height, _dpiScale, true);
        var width = Math.Max(currentSize.Width, minWidth);
        var height = Math.Max(currentSize.Height, minHeight);
        MoveAndResizeWithinWorkArea(width, height, workArea);
    }

    /// <summary>
    /// Lets the policy fit the requested size and current position into the work area, and calls
    /// MoveAndResize only when the result differs, which avoids a redundant Changed event.
    /// </summary>
    private void MoveAndResizeWithinWorkArea(
        int width,
        int height,
        RectInt32 work)
    {
        var position = AppWindow.Position;
        var bounds = WindowPresentationPolicy.FitWithinWorkArea(
            new WindowBounds(position.X, position.Y, width, height),
            new WindowBounds(work.X, work.Y, work.Width, work.Height));
        if (position.X != bounds.X
            || position.Y != bounds.Y
            || AppWindow.Size.Width != bounds.Width
            || AppWindow.Size.Height != bounds.Height)
        {
            AppWindow.MoveAndResize(new RectInt32(
                bounds.X,
                bounds.Y,
                bounds.Width,
                bounds.Height));
        }
    }

    /// <summary>
    /// async void, so every exception is caught inside. Entry is refused during a transition, while
    /// a non-director recording or studio output is active, and in game or full-screen mode. It
    /// saves the normal geometry and pin state, switches the title bar to the page's compact drag
    /// region, and moves the window to the bottom-right of the work area. Any failure rolls back to
    /// normal.
    /// </summary>
    public async void EnterCompactPreview()
    {
        if (_isCompactPreviewMode || _isWindowPresentationTransitioning)
        {
            return;
        }
        // Outside director mode, compact preview is blocked with a toast while recording, while
        // studio output is owned, or while a recording cannot start.
        if (!ViewModel.IsDirectorMode && (ViewModel.IsRecording ||
            StudioSession.HasOutputOwnership ||
            !StudioRecordingLifetime.CanStart))
        {
            ViewModel.ShowToast(L10n.L("compact_preview/recording_guard"));
            return;
        }
        if (ViewModel.IsGameMode || AppWindow.Presenter is FullScreenPresenter)
        {
            ViewModel.ShowToast(L10n.L(""));
            return;
        }

        // Set before the first await, so a second call or a navigation check during
        // PrepareDirectorCompactPreviewAsync is refused.
        _isWindowPresentationTransitioning = true;
        try
        {
            if (ViewModel.IsDirectorMode &&
                !await RootPage.PrepareDirectorCompactPreviewAsync())
            {
                // A declined director preparation returns before any geometry is saved, and the
                // finally still clears the transition flag.
                return;
            }
            // DPI is refreshed before saving, so _normalWindowDpiScale matches the saved pixel
            // size.
            RefreshDpiScale();
            _normalWindowPosition = AppWindow.Position;
            _normalWindowSize = AppWindow.Size;
            _normalWindowDpiScale = _dpiScale;
            _normalDisplayWorkArea = DisplayArea.GetFromWindowId(
                AppWindow.Id,
                DisplayAreaFallback.Primary).WorkArea;
            _normalAlwaysOnTop = (AppWindow.Presenter as OverlappedPresenter)?.IsAlwaysOnTop == true;
            // Defaults to pinned when the setting has never been stored.
            IsCompactPreviewPinned = AppSettings.Instance.Get("compactPreviewAlwaysOnTop", true);

            // A presenter that is not overlapped is replaced by the default presenter, which is an
            // OverlappedPresenter.
            if (AppWindow.Presenter is not OverlappedPresenter presenter)
            {
                AppWindow.SetPresenter(AppWindowPresenterKind.Default);
                presenter = (OverlappedPresenter)AppWindow.Presenter;
            }
            presenter.IsResizable = true;
            presenter.IsMinimizable = true;
            // Maximising is turned off while in compact mode.
            presenter.IsMaximizable = false;
            presenter.IsAlwaysOnTop = IsCompactPreviewPinned;

            // The flag is set before the layout switch and resize, so the resulting Changed event
            // applies the compact minimum instead of the normal one.
            _isCompactPreviewMode = true;
            TitleBarSurface.Visibility = Visibility.Collapsed;
            TitleBarRow.Height = new GridLength(0);
            ExtendsContentIntoTitleBar = true;
            RootPage.ApplyCompactPreviewMode(true, IsCompactPreviewPinned);
            SetTitleBar(RootPage.CompactDragRegionAccess);
            // The caption inset is passed in DIPs so the compact drag region leaves room for the
            // caption buttons.
            RootPage.SetCompactCaptionInset(AppWindow.TitleBar.RightInset / Math.Max(1, _dpiScale));

            var workArea = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
            // The policy works in logical units, so the work area is converted with the current
            // scale and the result is converted back to pixels.
            var compactBounds = WindowPresentationPolicy.CompactAtBottomRight(ToLogical(workArea));
            AppWindow.MoveAndResize(ToPhysical(compactBounds));
            ViewModel.ShowToast(L10n.L("compact_preview/entered"));
            Logger.Log("CompactPreview", $"Entered bounds={compactBounds.X},{compactBounds.Y},{compactBounds.Width}x{compactBounds.Height} pinned={IsCompactPreviewPinned}");
        }
        catch (Exception ex)
        {
            Logger.Error("CompactPreview", ex, "EnterCompactPreview failed");
            RollBackCompactPreviewEntry();
        }
        finally
        {
            _isWindowPresentationTransitioning = false;
            // Navigation and the guide were blocked during the transition, so presentations are
            // rescheduled whether entry succeeded or not.
            SchedulePresentationCheck();
        }
    }

    /// <summary>
    /// Restores presenter capabilities and the saved always-on-top state, builds bounds for the
    /// display the window is on now, and brings back the normal title bar. If any step throws,
    /// ForceNormalPresentationAfterExitFailure restores each piece separately.
    /// </summary>
    public void ExitCompactPreview()
    {
        if (!_isCompactPreviewMode || _isWindowPresentationTransitioning)
        {
            return;
        }

        _isWindowPresentationTransitioning = true;
        try
        {
            if (AppWindow.Presenter is not OverlappedPresenter presenter)
            {
                AppWindow.SetPresenter(AppWindowPresenterKind.Default);
                presenter = (OverlappedPresenter)AppWindow.Presenter;
            }
            presenter.IsResizable = true;
            presenter.IsMinimizable = true;
            presenter.IsMaximizable = true;
            presenter.IsAlwaysOnTop = _normalAlwaysOnTop;

            var targetDisplay = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary);
            RefreshDpiScale();
            // Built from the current display and a fresh DPI, so a window moved to another monitor
            // while in compact mode is restored on that monitor.
            var restoreBounds = BuildRestorePhysicalBounds(targetDisplay.WorkArea);

            // Cleared before MoveAndResize, so the resulting Changed event enforces the normal
            // minimums, not the compact ones.
            _isCompactPreviewMode = false;
            RootPage.ApplyCompactPreviewMode(false, false);
            SetTitleBar(TitleBarDragRegion);
            TitleBarSurface.Visibility = Visibility.Visible;
            // 32 is the normal title bar row height, restored together with the drag region.
            TitleBarRow.Height = new GridLength(32);
            AppWindow.MoveAndResize(restoreBounds);
            ViewModel.ShowToast(L10n.L("compact_preview/restored"));
            Logger.Log("CompactPreview", $"Restored physicalBounds={restoreBounds.X},{restoreBounds.Y},{restoreBounds.Width}x{restoreBounds.Height}");
        }
        catch (Exception ex)
        {
            Logger.Error("CompactPreview", ex, "ExitCompactPreview failed");
            ForceNormalPresentationAfterExitFailure();
        }
        finally
        {
            _isWindowPresentationTransitioning = false;
            SchedulePresentationCheck();
        }
    }

    /// <summary>
    /// Works only in compact mode with an overlapped presenter. The new pin is applied to the
    /// window, stored for the next entry, and shown on the page.
    /// </summary>
    public void ToggleCompactPreviewPin()
    {
        if (!_isCompactPreviewMode || AppWindow.Presenter is not OverlappedPresenter presenter) return;
        IsCompactPreviewPinned = !IsCompactPreviewPinned;
        presenter.IsAlwaysOnTop = IsCompactPreviewPinned;
        AppSettings.Instance.Set("compactPreviewAlwaysOnTop", IsCompactPreviewPinned);
        RootPage.UpdateCompactPreviewPin(IsCompactPreviewPinned);
        Logger.Log("CompactPreview", $"Pin changed pinned={IsCompactPreviewPinned}");
    }

    /// <summary>
    /// Undoes a partly applied entry and returns the presenter, page and title bar to normal. Its
    /// own failures are only logged.
    /// </summary>
    private void RollBackCompactPreviewEntry()
    {
        try
        {
            if (AppWindow.Presenter is not OverlappedPresenter presenter)
            {
                AppWindow.SetPresenter(AppWindowPresenterKind.Default);
                presenter = (OverlappedPresenter)AppWindow.Presenter;
            }
            presenter.IsResizable = true;
            presenter.IsMinimizable = true;
            presenter.IsMaximizable = true;
            presenter.IsAlwaysOnTop = _normalAlwaysOnTop;
            _isCompactPreviewMode = false;
            RootPage.ApplyCompactPreviewMode(false, false);
            SetTitleBar(TitleBarDragRegion);
            TitleBarSurface.Visibility = Visibility.Visible;
            TitleBarRow.Height = new GridLength(32);
            // The saved bounds are reused only if a normal size has been captured at some point.
            // Otherwise the window stays where it is.
            if (_normalWindowSize.Width > 0 && _normalWindowSize.Height > 0)
            {
                AppWindow.MoveAndResize(new RectInt32(
                    _normalWindowPosition.X,
                    _normalWindowPosition.Y,
                    _normalWindowSize.Width,
                    _normalWindowSize.Height));
            }
        }
        catch (Exception ex)
        {
            Logger.Error("CompactPreview", ex, "Entry rollback failed");
        }
    }

    /// <summary>
    /// Each part (presenter, page, title bar, frame) runs in its own try, so one failure does not
    /// stop the others. _isCompactPreviewMode is cleared in any case.
    /// </summary>
    private void ForceNormalPresentationAfterExitFailure()
    {
        try
        {
            if (AppWindow.Presenter is not OverlappedPresenter)
            {
                AppWindow.SetPresenter(AppWindowPresenterKind.Default);
            }
            if (AppWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.IsResizable = true;
                presenter.IsMinimizable = true;
                presenter.IsMaximizable = true;
                presenter.IsAlwaysOnTop = _normalAlwaysOnTop;
            }
        }
        catch (Exception ex)
        {
            Logger.Error("CompactPreview", ex, "Exit recovery presenter");
        }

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

    private void RefreshDpiScale()
    {
        var hwnd = WindowNative.GetWindowHandle(this);
        // The result is at least 1, so a zero DPI or any DPI under 96 gives scale 1.
        _dpiScale = Math.Max(1, GetDpiForWindow(hwnd) / 96.0);
    }

    /// <summary>
    /// Converts the saved size to DIPs with the old scale and back to pixels with the current one.
    /// It then clamps the size between the policy minimum (itself capped to the work area) and the
    /// work area, and keeps the window's relative position within the free space. Example: 1200 px
    /// saved at scale 1 becomes 1600 px at 1.333. At x=100 on a 1920-wide area, xRatio is
    /// 100/720≈0.139; on a 2560-wide target that gives about 0.139*960≈133.
    /// </summary>
    private RectInt32 BuildRestorePhysicalBounds(RectInt32 targetWorkArea)
    {
        var normalWidthDip = _normalWindowSize.Width / _normalWindowDpiScale;
        var normalHeightDip = _normalWindowSize.Height / _normalWindowDpiScale;
        var (minWidth, minHeight) = WindowPresentationPolicy
            .GetMinimumSize(targetWorkArea.Width, targetWorkArea.Height, _dpiScale, ViewModel.IsDirectorMode);
        var width = (int)Math.Round(Math.Clamp(
            normalWidthDip * _dpiScale,
            Math.Min(minWidth, targetWorkArea.Width),
            targetWorkArea.Width));
        var height = (int)Math.Round(Math.Clamp(
            normalHeightDip * _dpiScale,
            Math.Min(minHeight, targetWorkArea.Height),
            targetWorkArea.Height));
        // Max(1, …) avoids dividing by zero when the window filled the work area; the ratio is
        // then clamped to the 0..1 range.
        var sourceWidthDifference = Math.Max(1, _normalDisplayWorkArea.Width - _normalWindowSize.Width);
        var sourceHeightDifference = Math.Max(1, _normalDisplayWorkArea.Height - _normalWindowSize.Height);
        var xRatio = Math.Clamp(
            (_normalWindowPosition.X - _normalDisplayWorkArea.X) / (double)sourceWidthDifference,
            0,
            1);
        var yRatio = Math.Clamp(
            (_normalWindowPosition.Y - _normalDisplayWorkArea.Y) / (double)sourceHeightDifference,
            0,
            1);
        var x = targetWorkArea.X + (int)Math.Round(
            xRatio * Math.Max(0, targetWorkArea.Width - width));
        var y = targetWorkArea.Y + (int)Math.Round(
            yRatio * Math.Max(0, targetWorkArea.Height - height));
        return new RectInt32(x, y, width, height);
    }

    /// <summary>
    /// Divides each component by the current scale and rounds. ToPhysical below does the reverse,
    /// so a round trip can be off by a pixel.
    /// </summary>
    private WindowBounds ToLogical(RectInt32 value)
        => new(
            (int)Math.Round(value.X / _dpiScale),
            (int)Math.Round(value.Y / _dpiScale),
            (int)Math.Round(value.Width / _dpiScale),
            (int)Math.Round(value.Height / _dpiScale));

    private RectInt32 ToPhysical(WindowBounds value)
        => new(
            (int)Math.Round(value.X * _dpiScale),
            (int)Math.Round(value.Y * _dpiScale),
            (int)Math.Round(value.Width * _dpiScale),
            (int)Math.Round(value.Height * _dpiScale));

    /// <summary>
    /// Runs once, because it detaches itself first. It picks the startup experience: onboarding
    /// followed by the first-run guide, the feature guide, or nothing. The initial experience is
    /// marked complete only if that choice ran to the end without throwing and the window is not
    /// closing. A presentation check follows unless the window is closing.
    /// </summary>
    private async void OnRootPageLoaded(object sender, RoutedEventArgs e)
    {
        RootPage.Loaded -= OnRootPageLoaded;
        var initialExperienceSettled = false;
        try
        {
            // The window may be closing or the page may have lost its XamlRoot by the time Loaded
            // is raised.
            if (_isClosing || !RootPage.IsLoaded || RootPage.XamlRoot is null)
            {
                return;
            }

            var onboardingRequired =
                OnboardingDialog.ShouldShow();
            var progress = new V2GuideProgress(
                AppSettings.Instance.Get<string>("Windows.V2FeatureGuide.Progress", ""));
            // The guide counts as seen only when both the overview progress and the first-run
            // guide flag say so.
            var startup = StartupExperiencePolicy.Select(
                onboardingRequired,
                progress.OverviewSeen && FirstRunGuideDialog.Seen);
            Logger.Log(
                "StartupUX",
                $"Selected {startup} onboardingRequired={onboardingRequired} featureGuideSeen={progress.OverviewSeen}");

            switch (startup)
            {
                case StartupExperience.FullOnboarding:
                    {
                        var audience = FirstRunGuideFlow.AudienceAfterConsent(
                            AppSettings.Instance.Get("OnboardingCompleted", false));
                        var dialog = new OnboardingDialog(RootPage.ViewModel)
                        { XamlRoot = RootPage.XamlRoot, Audience = audience };
                        await DialogHelper.ShowAsync(dialog);
                        // The first-run guide follows only when onboarding was completed
                        // explicitly, the window is not closing, and the page still has a
                        // XamlRoot.
                        if (dialog.CompletedExplicitly && !_isClosing)
                        {
                            var xamlRoot = RootPage.XamlRoot;
                            if (xamlRoot is not null)
                            {
                                await FirstRunGuideDialog.ShowAsync(
                                    xamlRoot,
                                    RootPage,
                                    audience);
                            }
                        }
                        initialExperienceSettled = true;
                        break;
                    }
                case StartupExperience.FeatureGuide:
                    // Marks the guide pending. If it cannot show now, later property changes and
                    // presentation checks retry it.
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
            // Logs up to eight method names from the exception's stack, joined by " > ", without
            // file or line details.
            Logger.Log(
                "Guide",
                "Failure frames: " + string.Join(
                    " > ",
                    new StackTrace(ex, false)
                        .GetFrames()
                        .Take(8)
                        .Select(frame => frame.GetMethod())
                        .Where(method => method is not null)
                        .Select(method => method!.DeclaringType?.FullName + "." + method.Name)));
        }
        finally
        {
            if (!_isClosing && initialExperienceSettled)
            {
                _initialExperienceComplete = true;
            }
            if (!_isClosing)
            {
                SchedulePresentationCheck();
            }
        }
    }

    /// <summary>
    /// Shows the upgrade-audience guide only when nothing else owns the screen: no navigation
    /// running or queued, no close decision, compact mode, transition, open dialog, pending
    /// onboarding, source replacement or game mode. It clears the pending flag once both seen
    /// markers are set. After the guide is shown, the flag stays set if the guide was not marked
    /// seen.
    /// </summary>
    private async Task TryPresentV2GuideAsync()
    {
        if (!_v2GuidePending || _v2GuideShowing ||
            _navigationRunning || _isClosing || _isCloseDecisionPending ||
            _isCompactPreviewMode || _isWindowPresentationTransitioning ||
            _desktopNavigation.HasPending ||
            !RootPage.IsLoaded || RootPage.XamlRoot is null)
        {
            return;
        }

        var progress = new V2GuideProgress(
            AppSettings.Instance.Get<string>("Windows.V2FeatureGuide.Progress", ""));
        if (progress.OverviewSeen && FirstRunGuideDialog.Seen)
        {
            _v2GuidePending = false;
            return;
        }
        if (OnboardingDialog.ShouldShow() || DialogHelper.IsDialogOpen ||
            RootPage.ViewModel.IsMainSourceReplacementBusy ||
            RootPage.ViewModel.IsGameMode)
        {
            return;
        }

        _v2GuideShowing = true;
        try
        {
            await FirstRunGuideDialog.ShowAsync(
                RootPage.XamlRoot,
                RootPage,
                FirstRunAudience.Upgrade);
            _v2GuidePending = !FirstRunGuideDialog.Seen;
        }
        catch (Exception ex)
        {
            Logger.Error("MainWindow", ex, "Feature guide failed");
        }
        finally
        {
            _v2GuideShowing = false;
        }
    }

    /// <summary>
    /// Passes the destination to the queue. The extras are stored only when the queue accepts the
    /// request, and only for the Pro destination, so the latest accepted request replaces earlier
    /// extras.
    /// </summary>
    internal void RequestDesktopNavigation(
        DesktopNavigationDestination destination,
        string? featureMessage = null,
        PurchaseCompletionCallback? purchaseCompletionCallback = null,
        bool reconcilePurchaseOnLoad = false,
        WindowsMembershipTier? planFocus = null)
    {
        if (_isClosing) return;
        if (_desktopNavigation.Request(destination))
        {
            Logger.Log(
                "Navigation",
                $"Queued destination={destination} " +
                $"initialExperienceComplete={_initialExperienceComplete}");
            _navigationProFeatureMessage = destination == DesktopNavigationDestination.Pro
                ? featureMessage : null;
            _navigationPlanFocus = destination == DesktopNavigationDestination.Pro
                ? planFocus : null;
            _navigationPurchaseCallback = destination == DesktopNavigationDestination.Pro
                ? purchaseCompletionCallback : null;
            _navigationReconcilePurchase = destination == DesktopNavigationDestination.Pro &&
                reconcilePurchaseOnLoad;
            SchedulePresentationCheck();
        }
    }

    /// <summary>
    /// Posts at most one check at a time. If TryEnqueue fails the flag stays false, so the next
    /// call can try again. Navigation runs first and the guide second, so the guide sees whether
    /// navigation is still pending after navigation has had its turn.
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
    /// Does nothing unless this is the app's main window, the page is loaded, nothing is presenting
    /// or closing, a destination is pending and the startup policy allows it. Before taking a
    /// destination it leaves game mode, full screen and compact preview, and returns if any of them
    /// is still active.
    /// </summary>
    private async Task PresentPendingDesktopNavigationAsync()
    {
        if (_navigationRunning || _isClosing || _isCloseDecisionPending ||
            App.MainWindow != this ||
            !RootPage.IsLoaded || RootPage.XamlRoot is null ||
            _isWindowPresentationTransitioning ||
            DialogHelper.IsDialogOpen || !_desktopNavigation.HasPending ||
            !StartupExperiencePolicy.CanPresentQueuedNavigation(_initialExperienceComplete))
        {
            return;
        }

        _navigationRunning = true;
        var presented = false;
        try
        {
            if (ViewModel.IsGameMode)
            {
                ViewModel.ToggleGameModeCommand.Execute(null);
            }
            // If toggling did not leave game mode, the destination stays queued for a later check.
            if (ViewModel.IsGameMode)
            {
                return;
            }
            if (AppWindow.Presenter is FullScreenPresenter)
            {
                // ExitFullScreen leaves _isWindowPresentationTransitioning set until its posted
                // callback runs, so the check below returns. That callback schedules the next
                // presentation check.
                ExitFullScreen();
            }
            if (_isCompactPreviewMode)
            {
                ExitCompactPreview();
            }
            if (_isWindowPresentationTransitioning || _isCompactPreviewMode)
            {
                return;
            }
            // The flags describe the state just established, and modal is read live from
            // DialogHelper.
            var destination = _desktopNavigation.Take(
                ownerReady: true,
                transitioning: false,
                fullscreen: false,
                compact: false,
                modal: DialogHelper.IsDialogOpen);
            if (destination is null)
            {
                return;
            }
            // presented is set only after a destination has been taken, so only then does a
            // further pending destination trigger another check.
            presented = true;
            var featureMessage = _navigationProFeatureMessage;
            var callback = _navigationPurchaseCallback;
            var reconcile = _navigationReconcilePurchase;
            var planFocus = _navigationPlanFocus;
            // The extras are cleared before the await, so a request made during the presentation
            // stores its own.
            _navigationPlanFocus = null;
            _navigationProFeatureMessage = null;
            _navigationPurchaseCallback = null;
            _navigationReconcilePurchase = false;
            Activate();
            await RootPage.PresentDesktopNavigationAsync(
                destination.Value,
                featureMessage,
                callback,
                reconcile,
                planFocus);
        }
        catch (Exception ex)
        {
            Logger.Error("Navigation", ex, "Desktop navigation failed");
            Logger.Log(
                "Navigation",
                $"Failure type={ex.GetType().Name} hresult=0x{ex.HResult:X8} frames=" +
                string.Join(
                    " > ",
                    new StackTrace(ex, false)
                        .GetFrames()
                        .Take(8)
                        .Select(frame => frame.GetMethod())
                        .Where(method => method is not null)
                        .Select(method => method!.DeclaringType?.FullName + "." + method.Name)));
        }
        finally
        {
            _navigationRunning = false;
            if (presented && _desktopNavigation.HasPending)
            {
                SchedulePresentationCheck();
            }
        }
    }

    /// <summary>
    /// Unless the final Close is under way, every close request is cancelled and decided
    /// asynchronously. A second request while one is pending is simply cancelled again.
    /// </summary>
    private void OnClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (_isClosing) return;
        args.Cancel = true;
        if (_isCloseDecisionPending) return;
        _isCloseDecisionPending = true;
        if (!DispatcherQueue.TryEnqueue(async () =>
        {
            await FinishPendingCloseAsync();
        }))
        {
            // If nothing could be posted, the flag is reset so a later close request can start the
            // process again.
            _isCloseDecisionPending = false;
            Logger.Log("MainWindow", "Close decision could not enqueue; window retained");
        }
    }

    /// <summary>
    /// Proceeds in steps, and any step can keep the window open. The firmware window may veto the
    /// close, a recording asks for confirmation, and the studio must finish. The page is disabled
    /// once the user has agreed, and the view model is disposed before _isClosing is set and Close
    /// runs. If the window stays open, the finally re-enables the page, ends the studio close
    /// attempt and reschedules presentations.
    /// </summary>
    private async Task FinishPendingCloseAsync()
    {
        var shutdownUiLocked = false;
        try
        {
            if (_hubFirmwareWindow?.PreventAppClose == true)
            {
                _hubFirmwareWindow.ShowCloseGuard();
                return;
            }
            _hubFirmwareWindow?.Close();
            var viewModel = RootPage.ViewModel;
            // Captured before the confirmation prompt and the studio shutdown, then passed to
            // FinishUserDataActivityAsync after them.
            var finishIntent = viewModel.CaptureUserDataActivityFinish();
            if (viewModel.IsRecording && !await viewModel.ConfirmExitAsync()) return;
            // From here on the page is disabled; shutdownUiLocked tells the finally to re-enable
            // it if the close does not complete.
            RootPage.IsEnabled = false;
            shutdownUiLocked = true;
            if (!await StudioWindow.FinishBeforeApplicationCloseAsync())
            {
                return;
            }
            // Checked again after each await, because the firmware window's state can change while
            // the studio or user data finishes.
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
            HighlightInboxWindow.CloseShared();
            V21GuideWindow.CloseShared();
            await viewModel.DisposeAsync();
            // _isClosing must be true before Close, so OnClosing lets this close through instead
            // of cancelling it.
            _isClosing = true;
            Close();
        }
        catch (Exception ex)
        {
            // After an unexpected error the window still closes, but only if the studio agrees. A
            // cleanup failure is logged and does not stop the close.
            Logger.Error("MainWindow", ex, "OnClosing failed");
            if (!await StudioWindow.FinishBeforeApplicationCloseAsync())
            {
                return;
            }
            try
            {
                await RootPage.ViewModel.DisposeAsync();
            }
            catch (Exception disposeEx)
            {
                Logger.Error("MainWindow", disposeEx, "Application cleanup failed during close fallback");
            }
            _isClosing = true;
            Close();
        }
        finally
        {
            _isCloseDecisionPending = false;
            if (!_isClosing)
            {
                if (shutdownUiLocked) RootPage.IsEnabled = true;
                StudioWindow.EndApplicationCloseAttempt();
                SchedulePresentationCheck();
            }
        }
    }

    private void RegisterKeyboardAccelerators()
    {
        // Hidden placement suppresses the accelerator tooltips on content elements.
        Content.KeyboardAcceleratorPlacementMode = Microsoft.UI.Xaml.Input.KeyboardAcceleratorPlacementMode.Hidden;

        // Catalogue shortcuts whose key text cannot be resolved are skipped without a log entry.
        foreach (var descriptor in ShortcutCatalog.All)
        {
            if (!TryResolveKey(descriptor.Shortcut.Key, out var key)) continue;
            // descriptor is the foreach variable, so each lambda captures its own descriptor.
            AddAccelerator(key, ResolveModifiers(descriptor.Shortcut.Modifiers), () => RootPage.ExecuteAppCommand(descriptor.Id));
        }

        AddAccelerator(VirtualKey.F11, VirtualKeyModifiers.None, () => RootPage.ExecuteAppCommand(AppCommandId.ToggleFullscreen));
        // Escape only leaves game mode. Outside game mode it does nothing, yet AddAccelerator
        // still marks the key as handled.
        AddAccelerator(VirtualKey.Escape, VirtualKeyModifiers.None, () =>
        {
            if (RootPage.ViewModel.IsGameMode)
            {
                RootPage.ViewModel.ToggleGameModeCommand.Execute(null);
            }
        });
        AddAccelerator(
            VirtualKey.H,
            VirtualKeyModifiers.Control | VirtualKeyModifiers.Menu,
            () =>
            {
                // Ctrl+Alt+H acts only while the shadow highlight flag is on; otherwise the key is
                // swallowed.
                if (HighlightDetectionService.ShadowV21Enabled) RootPage.ViewModel.TryOpenV21HighlightInbox(RootPage.ActualTheme);
            });
        const VirtualKeyModifiers v21Modifiers =
            VirtualKeyModifiers.Control | VirtualKeyModifiers.Menu;
        AddAccelerator(VirtualKey.E, v21Modifiers, () => RootPage.ExecuteV21MenuAction("ToggleMaster"));
        AddAccelerator(VirtualKey.C, v21Modifiers, () => RootPage.ExecuteV21MenuAction("ToggleCompare"));
        AddAccelerator(VirtualKey.Number1, v21Modifiers, () => RootPage.ExecuteV21MenuAction("Scenario0"));
        AddAccelerator(VirtualKey.Number2, v21Modifiers, () => RootPage.ExecuteV21MenuAction("Scenario1"));
        AddAccelerator(VirtualKey.Number3, v21Modifiers, () => RootPage.ExecuteV21MenuAction("Scenario2"));
        AddAccelerator(VirtualKey.Number4, v21Modifiers, () => RootPage.ExecuteV21MenuAction("Scenario3"));
    }

    private void OnV21MenuCommandClick(object sender, RoutedEventArgs e)
    {
        // Only elements whose Tag is a string are handled; the Tag is mapped to a menu action.
        if (sender is FrameworkElement { Tag: string action })
        {
            RootPage.ExecuteV21MenuAction(TitleBarMenuCommands.V21Action(action));
        }
    }

    private static bool TryResolveKey(string value, out VirtualKey key)
    {
        if (value == ",")
        {
            key = CommaKey;
            return true;
        }
        return Enum.TryParse(value, ignoreCase: true, out key);
    }

    /// <summary>
    /// Only Control, Shift and Alt are translated; Alt maps to VirtualKeyModifiers.Menu.
    /// </summary>
    private static VirtualKeyModifiers ResolveModifiers(ShortcutModifiers value)
    {
        var result = VirtualKeyModifiers.None;
        if (value.HasFlag(ShortcutModifiers.Control)) result |= VirtualKeyModifiers.Control;
        if (value.HasFlag(ShortcutModifiers.Shift)) result |= VirtualKeyModifiers.Shift;
        if (value.HasFlag(ShortcutModifiers.Alt)) result |= VirtualKeyModifiers.Menu;
        return result;
    }

    private void OnTitleBarCommandClick(object sender, RoutedEventArgs e)
    {
        // Tags that TitleBarMenuCommands cannot resolve are ignored.
        if (sender is not FrameworkElement { Tag: string tag }) return;
        if (TitleBarMenuCommands.TryResolve(tag, out var command))
        {
            RootPage.ExecuteAppCommand(command);
        }
    }

    private void AddAccelerator(VirtualKey key, VirtualKeyModifiers modifiers, Action action)
    {
        var accelerator = new Microsoft.UI.Xaml.Input.KeyboardAccelerator { Key = key };
        // Modifiers are left unset for None. Every invocation is marked handled, so the key is not
        // processed further.
        if (modifiers != VirtualKeyModifiers.None) accelerator.Modifiers = modifiers;
        accelerator.Invoked += (s, e) => { action(); e.Handled = true; };
        Content.KeyboardAccelerators.Add(accelerator);
    }

    /// <summary>
    /// Collapses the title bar and stops extending content into it before switching presenter. The
    /// transition flag is held only for this synchronous switch.
    /// </summary>
    public void EnterFullScreen()
    {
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

    /// <summary>
    /// Switches back to the default presenter at once and restores the custom title bar in a posted
    /// dispatcher callback. The transition flag stays set until that callback runs. If posting
    /// fails the flag is cleared here, and no presentation check is scheduled on that path.
    /// </summary>
    public void ExitFullScreen()
    {
        if (AppWindow.Presenter is not FullScreenPresenter) return;

        _isWindowPresentationTransitioning = true;
        try
        {
            AppWindow.SetPresenter(AppWindowPresenterKind.Default);
            if (!DispatcherQueue.TryEnqueue(() =>
            {
                try
                {
                    // A window closing before the callback runs keeps its current title bar state,
                    // but the finally still clears the flag.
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
            {
                _isWindowPresentationTransitioning = false;
            }
        }
        catch
        {
            // On an exception the flag is cleared and a check scheduled before the exception is
            // rethrown to the caller.
            _isWindowPresentationTransitioning = false;
            SchedulePresentationCheck();
            throw;
        }
    }
}

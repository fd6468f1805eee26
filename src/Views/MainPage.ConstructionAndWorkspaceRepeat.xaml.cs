/*
 * Decides how the studio workspace, sidebar and fullscreen presentation are shown, runs a
 * step-by-step first-run tour built from teaching tips, and wires the page's constructor
 * subscriptions to the view model, the capture service and child controls. RefreshStudioMode is
 * the hub: mode changes and studio window visibility feed into it, and it then resyncs fullscreen,
 * sidebar width and the phone control subscription, refreshes bindings and queues a toolbar
 * layout. Captured frames arrive in OnFrameReady, which keeps only the newest pending frame under
 * a lock shared with a single drain loop that hands frames to the preview panel and disposes every
 * bitmap. Localized toolbar and menu strings are exposed as properties, and Bindings.Update pushes
 * their new values to the bound controls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System.Linq;
using Microsoft.Windows.ApplicationModel.Resources;
using CommunityToolkit.Mvvm.ComponentModel;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using SelvoNor.Views.Controls;
using Streams = Windows.Storage.Streams;
using Windows.UI.Core;
using Gfx = Windows.Graphics;
using Gio = Windows.Graphics.Imaging;
using Windows.UI.ViewManagement;
using Monitor = SelvoNor.Helpers.Monitor;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    private bool _studioWindowVisible = true;
    /// <summary>
    /// Empty collection swapped onto the settings sidebar when reduce motion is on, so the sidebar
    /// changes without animation.
    /// </summary>
    private readonly TransitionCollection _noSidebarMotionTransitions = new();
    private bool _sidebarVisible = true;
    private ToolbarContentPolicy _toolbarContentPolicy = WindowPresentationPolicy.FullToolbarContent;
    private SelvoNor.CoreLogic.PririliaLinkConnectionSnapshot _linkConnectionMetrics = new();

    /// <summary>
    /// The workspace is laid out when director mode is on or a single-link program surface is
    /// requested. It becomes opaque and hit-testable only when director mode is on or the program
    /// is actually presented. Example: not director, requested true, presented false gives Visible,
    /// Opacity 0 and no hit testing. The preview is presented only when the workspace is shown and
    /// the studio window is visible too.
    /// </summary>
    void RefreshStudioMode()
    {
        var showProgram = _studioWorkspace?.RequestsSingleLinkProgramSurface == true;
        var showWorkspace = ViewModel.IsDirectorMode || showProgram;
        if (_studioWorkspace is not null)
        {
            _studioWorkspace.Visibility = showWorkspace ? Visibility.Visible : Visibility.Collapsed;
            _studioWorkspace.Opacity = ViewModel.IsDirectorMode
                || _studioWorkspace.IsSingleLinkProgramPresented ? 1 : 0;
            _studioWorkspace.IsHitTestVisible = ViewModel.IsDirectorMode
                || _studioWorkspace.IsSingleLinkProgramPresented;
            _studioWorkspace.SetPreviewPresented(showWorkspace && _studioWindowVisible);
        }

        SyncStudioFullscreenPresentation();
        ApplySidebarWidth();
        UpdatePhoneControlPresentationSubscription();
        // Refreshes bound values such as the tooltips below, which switch text on IsDirectorMode.
        Bindings.Update();
        // Queued rather than called directly, so the toolbar layout runs later on the dispatcher,
        // after this method's visibility and width changes.
        DispatcherQueue.TryEnqueue(() => ApplyToolbarLayout(ActualWidth));
    }

    /// <summary>
    /// Bumps the program view revision counter, then reruns the full mode refresh so the workspace
    /// picks up the new program state.
    /// </summary>
    internal void RefreshSingleLinkProgramPresentation()
    {
        _studioProgramViewRevision++;
        RefreshStudioMode();
    }

    /// <summary>
    /// Compact preview mode leaves the fullscreen state untouched. A requested program surface
    /// forces fullscreen. Otherwise fullscreen is on only when director mode and game mode are both
    /// on.
    /// </summary>
    private void SyncStudioFullscreenPresentation()
    {
        if (_isCompactPreviewMode) return;
        if (_studioWorkspace?.RequestsSingleLinkProgramSurface == true)
        {
            _studioWorkspace.SetFullscreenPresentation(true);
            return;
        }
        _studioWorkspace?.SetFullscreenPresentation(
            ViewModel.IsDirectorMode && ViewModel.IsGameMode);
    }

    /// <summary>
    /// Returns true outside director mode because there is nothing to prepare. Returns false in
    /// director mode when no workspace exists, and otherwise returns the workspace's own result
    /// from switching to compact presentation.
    /// </summary>
    internal async Task<bool> PrepareDirectorCompactPreviewAsync()
    {
        if (!ViewModel.IsDirectorMode) return true;
        if (_studioWorkspace is null) return false;
        return await _studioWorkspace.SetCompactPresentationAsync(compact: true);
    }

    internal void RestoreDirectorCompactPreview()
    {
        _studioWorkspace?.RestoreCompactPresentation();
    }

    /// <summary>
    /// Width is zero when the sidebar is hidden, in compact preview or in game mode. Otherwise the
    /// policy computes it from the passed width, or ActualWidth when none is given, and the
    /// director mode flag.
    /// </summary>
    private void ApplySidebarWidth(double? logicalWidth = null)
    {
        SidebarColumn.Width = _sidebarVisible && !_isCompactPreviewMode && !ViewModel.IsGameMode
            ? new GridLength(WindowPresentationPolicy.GetSidebarWidth(
                logicalWidth ?? ActualWidth, ViewModel.IsDirectorMode))
            : new GridLength(0);
    }

    /// <summary>
    /// The early return skips a redundant refresh. After the window becomes visible, the current
    /// view resumes only when the workspace is in use, either through director mode or a presented
    /// program.
    /// </summary>
    internal void SetStudioWindowVisible(bool visible)
    {
        if (_studioWindowVisible == visible) return;
        _studioWindowVisible = visible;
        RefreshStudioMode();
        if (visible && (ViewModel.IsDirectorMode
            || _studioWorkspace?.IsSingleLinkProgramPresented == true))
            _studioWorkspace?.ResumeCurrentView();
    }

    /// <summary>
    /// Counts an element as shown only when it is Visible and laid out with non-zero size, so
    /// collapsed or not-yet-measured elements fail.
    /// </summary>
    private static bool IsShown(FrameworkElement element)
    {
        return element.Visibility == Visibility.Visible
            && element.ActualWidth > 0
            && element.ActualHeight > 0;
    }

    /// <summary>
    /// Breadth-first walk of the visual tree that returns the first shown element with the
    /// automation id, or null. Hidden matches are skipped and the walk goes on, so a shown
    /// duplicate deeper in the tree can still be found.
    /// </summary>
    private static FrameworkElement FindByAutomationId(DependencyObject root, string id)
    {
        var queue = new Queue<DependencyObject>();
        queue.Enqueue(root);
        while (queue.Count > 0)
        {
            var node = queue.Dequeue();
            if (node is FrameworkElement fe && AutomationProperties.GetAutomationId(fe) == id
                && IsShown(fe))
                return fe;
            var n = VisualTreeHelper.GetChildrenCount(node);
            for (var i = 0; i < n; i++) queue.Enqueue(VisualTreeHelper.GetChild(node, i));
        }
        return null;
    }

    /// <summary>
    /// The device combo box is checked through its field instead of a tree search, and yields null
    /// when it is not shown.
    /// </summary>
    private FrameworkElement ResolveTourTarget(string automationId)
    {
        if (automationId == "TourDeviceComboBox")
            return IsShown(DeviceComboBox) ? DeviceComboBox : null;
        return FindByAutomationId(this, automationId);
    }

    /// <summary>
    /// The running flag blocks a second concurrent tour, and a page without XamlRoot cannot host
    /// tips. Each stop targets the first candidate that resolves to a shown element, and the
    /// finally block removes the tip and clears the flag even when a step throws.
    /// </summary>
    public async Task StartTourAsync()
    {
        if (_tourRunning) return;
        if (XamlRoot is null) return;
        _tourRunning = true;
        try
        {
            for (var i = 0; i < TourStops.Length; i++)
            {
                var (stop, candidates) = TourStops[i];
                var target = candidates
                    .Select(ResolveTourTarget)
                    .FirstOrDefault(element => element is not null);
                var body = L10n.L($"tour/{stop}/body");
                // When no candidate is shown, every stop except "more" falls back to the More
                // button and appends the "in more" hint to its body. If the More button is missing
                // too, the target stays null.
                if (target is null && stop != "more")
                {
                    var more = FindByAutomationId(this, "ToolbarMoreButton");
                    if (more is not null)
                    {
                        target = more;
                        body += " " + L10n.L("tour/in_more");
                    }
                }
                var isLast = i == TourStops.Length - 1;
                // Titles read like "3 / 7 · title", counting stops from 1.
                var shown = await ShowTourStopAsync(
                    target,
                    $"{i + 1} / {TourStops.Length} · {L10n.L($"tour/{stop}/title")}",
                    body,
                    isLast);
                // A skip or close on any stop ends the whole tour.
                if (!shown) break;
            }
        }
        finally
        {
            RemoveTourTip();
            _tourRunning = false;
        }
    }

    private TeachingTip CreateTourTip()
    {
        // Light dismiss is off, so the tip closes only through its buttons or through code.
        var tip = new TeachingTip
        {
            IsLightDismissEnabled = false,
            PreferredPlacement = TeachingTipPlacementMode.Bottom,
            PlacementMargin = new Thickness(6),
        };
        AutomationProperties.SetAutomationId(tip, "FirstRunTour");
        // The tip is added to RootLayout so it is part of the page's visual tree, and it stays
        // there until RemoveTourTip runs.
        RootLayout.Children.Add(tip);
        return tip;
    }

    /// <summary>
    /// No-op when no tip exists. Closes the tip before detaching it and clears the field so the
    /// next stop creates a fresh one.
    /// </summary>
    private void RemoveTourTip()
    {
        if (_tourTip is null) return;
        _tourTip.IsOpen = false;
        RootLayout.Children.Remove(_tourTip);
        _tourTip = null;
    }

    /// <summary>
    /// Resolves true when the action button is pressed, and false when the close button is pressed
    /// or the tip closes any other way. TrySetResult lets the first outcome win, so a Closed event
    /// after an action is ignored.
    /// </summary>
    private async Task<bool> ShowTourStopAsync(FrameworkElement target, string title, string body, bool last)
    {
        RemoveTourTip();
        // Yields once so the previous tip's removal is processed before the new tip is created,
        // and UpdateLayout gives the target current bounds for placement.
        await Task.Yield();
        target?.UpdateLayout();
        var tip = _tourTip = CreateTourTip();
        var done = new TaskCompletionSource<bool>();
        void OnAction(TeachingTip sender, object args) => done.TrySetResult(true);
        void OnClose(TeachingTip sender, object args) => done.TrySetResult(false);
        void OnClosed(TeachingTip sender, TeachingTipClosedEventArgs args) => done.TrySetResult(false);
        tip.ActionButtonClick += OnAction;
        tip.CloseButtonClick += OnClose;
        tip.Closed += OnClosed;
        try
        {
            tip.Target = target;
            tip.Title = title;
            tip.Subtitle = body;
            tip.ActionButtonContent = L10n.L(last ? "tour/done" : "tour/next");
            // The last stop has no close button, so only the Done action remains.
            tip.CloseButtonContent = last ? null : L10n.L("tour/skip");
            tip.IsOpen = true;
            return await done.Task;
        }
        finally
        {
            // Handlers are removed before the tip is closed, so this method's own close cannot
            // feed back into the already completed result.
            tip.ActionButtonClick -= OnAction;
            tip.CloseButtonClick -= OnClose;
            tip.Closed -= OnClosed;
            tip.IsOpen = false;
        }
    }

    public MainViewModel ViewModel { get; }

    /// <summary>
    /// Chooses between the empty collection and the transitions captured from XAML in the
    /// constructor.
    /// </summary>
    private void ApplySidebarMotion()
    {
        SettingsSidebar.Transitions = ViewModel.EffectiveReduceMotion
            ? _noSidebarMotionTransitions
            : _sidebarMotionTransitions;
    }

    public Microsoft.UI.Xaml.Media.Geometry LightStudioIconGeometry =>
        Helpers.Icons.GetFluentGeometry(Helpers.FluentMediaIcon.PictureLook);
    private readonly object _pendingBitmapLock = new();

    /// <summary>
    /// Failures while creating the view model or initializing the XAML are recorded as startup
    /// failures and rethrown, so the page never exists half built.
    /// </summary>
    public MainPage()
    {
        try
        {
            ViewModel = new MainViewModel();
        }
        catch (Exception vmEx)
        {
            Program.AppendStartupFailure("MainViewModel", vmEx);
            throw;
        }
        try
        {
            InitializeComponent();
        }
        catch (Exception ex)
        {
            Program.AppendStartupFailure("MainPage", ex);
            throw;
        }
        // Must run before ApplySidebarMotion, which may replace the collection. In the reverse
        // order the XAML transitions would be lost.
        _sidebarMotionTransitions = SettingsSidebar.Transitions;
        ApplySidebarMotion();
        DataContext = ViewModel;
        Toast.InteractionChanged += ViewModel.SetToastInteraction;
        Toast.ActionInvoked += OnMembershipGateTipAction;
        InitializeStudioProgramReview();

        Loaded += OnLinkMetricsPageLoaded;
        Unloaded += OnLinkMetricsPageUnloaded;
        // Profile changes may arrive off the UI thread, so the refresh is marshaled when needed.
        ViewModel.AccountProfile.PropertyChanged += (_, _) =>
        {
            if (DispatcherQueue.HasThreadAccess) RefreshGalleryState();
            else DispatcherQueue.TryEnqueue(RefreshGalleryState);
        };

        // The two flags live in locals captured by both handlers and are passed by ref, so
        // subscription state carries from Loaded to Unloaded. Passing null on unload is the signal
        // to release.
        var accessibility = new AccessibilitySettings();
        bool contrastSubscribed = false;
        bool appearanceSubscribed = false;
        Loaded += (_, _) => ApplyAccessibility(
            accessibility,
            ref contrastSubscribed,
            ref appearanceSubscribed);
        Unloaded += (_, _) => ApplyAccessibility(
            null,
            ref contrastSubscribed,
            ref appearanceSubscribed);
        // Recompute the derived token/style objects on theme changes.
        ActualThemeChanged += (_, _) => RefreshDerivedThemeResources();

        // The LUT studio opens only in single view. Director mode shows a toast instead.
        HudOverlay.OpenLutStudioRequested += () =>
        {
            if (ViewModel.IsDirectorMode)
            {
                ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
            }
            else
            {
                SettingsSidebar.OpenLutStudio();
            }
        };
        SettingsSidebar.OpenMonitoringToolsRequested +=
            anchor => ShowMonitoringTools(anchor);
        HudOverlay.OpenMonitoringToolsRequested +=
            anchor => ShowMonitoringTools(anchor);
        MonitoringTools.ToolsVisibilityChanged +=
            HudOverlay.SetFullscreenMenuOpen;

        PreviewPanel.SetDisconnectedState(ViewModel.IsDeviceDisconnected);

        // On a language change, bindings, preview localization and the disconnected overlay are
        // refreshed on the UI thread, either immediately or through the dispatcher.
        L10n.LanguageChanged += () =>
        {
            if (DispatcherQueue.HasThreadAccess)
            {
                Bindings.Update();
                PreviewPanel?.ApplyLocalization();
                UpdateDisconnectedOverlay();
                PreviewPanel?.SetDisconnectedState(ViewModel.IsDeviceDisconnected);
            }
            else
            {
                DispatcherQueue.TryEnqueue(() =>
                {
                    Bindings.Update();
                    PreviewPanel?.ApplyLocalization();
                    UpdateDisconnectedOverlay();
                    PreviewPanel?.SetDisconnectedState(ViewModel.IsDeviceDisconnected);
                });
            }
        };
        bool periodicStatusSubscribed = false;
        // The flag keeps repeated Loaded events from subscribing twice, and Unloaded only
        // unsubscribes what was subscribed.
        Loaded += (_, _) =>
        {
            if (periodicStatusSubscribed) return;
            ViewModel.RefreshAccountEntitlementInBackground();
            RefreshGalleryState();
            ViewModel.PeriodicStatusChanged += OnPeriodicStatusChanged;
            UpdateAccountProfilePanel();
            periodicStatusSubscribed = true;
        };
        Unloaded += (_, _) =>
        {
            if (!periodicStatusSubscribed) return;
            ViewModel.PeriodicStatusChanged -= OnPeriodicStatusChanged;
            periodicStatusSubscribed = false;
        };
        System.ComponentModel.PropertyChangedEventHandler viewModelPropertyChanged = null;
        viewModelPropertyChanged = (_, args) =>
        {
            // A brightness or disconnect change repaints the preview, and a disconnect change also
            // updates its disconnected state.
            if (args.PropertyName == nameof(MainViewModel.BrightnessPercent)
                || args.PropertyName == nameof(MainViewModel.IsDeviceDisconnected))
                PreviewPanel.Invalidate();
            if (args.PropertyName == nameof(MainViewModel.IsDeviceDisconnected))
                PreviewPanel.SetDisconnectedState(ViewModel.IsDeviceDisconnected);
        };
        ViewModel.PropertyChanged += viewModelPropertyChanged;

        ViewModel.FrameReady += OnFrameReady;
        SleepOverlay.ReconnectRequested += (_, _) => ViewModel.ForceReconnectCommand.Execute(null);

        // Command strings that do not parse as an AppCommandId are ignored.
        PreviewPanel.QuickAction += (_, command) =>
        {
            if (Enum.TryParse<AppCommandId>(command, out var id))
                ExecuteAppCommand(id);
        };

        // Defer native attach until XAML has actually laid out the SwapChainPanel.
        PreviewPanel.Loaded += (_, _) =>
        {
            try
            {
                // Native attach failures are logged and the page keeps running on the managed
                // pipeline.
                if (ViewModel.CaptureService.UseNativeCore)
                {
                    var panelPtr = PreviewPanel.GetNativeSwapChainPanelPtr();
                    ViewModel.CaptureService.AttachNativeSwapChain(panelPtr);
                    PreviewPanel.ActivateNativeRender();
                    Logger.Log("MainPage", $"★ NativeCore enabled — SwapChainPanel attached (ptr=0x{panelPtr:X})");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MainPage", ex, "Failed to attach native swap chain — will run on C# pipeline");
            }

            // The failure dialog appears only when a health probe has run, reported unhealthy, and
            // native core is still selected. The dialog task is not awaited.
            if (!NativeCoreHealth.IsHealthy
                && NativeCoreHealth.HasProbed
                && ViewModel.CaptureService.UseNativeCore)
            {
                _ = ShowNativeCoreFailureDialogAsync();
            }
        };
        PreviewPanel.NativePhysicalSizeChanged += (_, size) =>
        {
            try
            {
                // Resizes are forwarded only while native core is in use.
                if (!ViewModel.CaptureService.UseNativeCore)
                    return;
                ViewModel.CaptureService.QueueNativeResize(size.Width, size.Height, size.ScaleX, size.ScaleY);
            }
            catch (Exception ex) { Logger.Error("MainPage", ex, "NativePhysicalSizeChanged handler failed"); }
        };
        ViewModel.CaptureService.ActiveBackendChanged += (_, backend) =>
        {
            try
            {
                // The phone publication is taken on the event's thread before the UI work is
                // queued. Other backends get null here.
                var phonePublication = backend == SelvoNor.Services.CaptureService.CaptureBackend.PhoneSource
                    ? ViewModel.CaptureService.CaptureCurrentPublication()
                    : null;
                DispatcherQueue.TryEnqueue(() =>
                {
                    PreviewPanel.HideCameraChrome();
                    PreviewPanel.ShowObsHint(backend == SelvoNor.Services.CaptureService.CaptureBackend.ObsWindow,
                        L10n.L("obs/preview_hint"));
                    // Non-phone backends clear the phone preview and continue. A phone backend
                    // continues only when its publication presents. Otherwise the handler returns
                    // before binding the control panel and enabling bilateral resize.
                    if (backend != SelvoNor.Services.CaptureService.CaptureBackend.PhoneSource)
                        PreviewPanel.ClearPhonePreview();
                    else if (phonePublication?.Present() != true) return;
                    BindPhoneControlPanel();
                    PreviewPanel.EnableBilateralResize();
                });
            }
            catch (Exception ex) { Logger.Error("MainPage", ex, "ActiveBackendChanged handler failed"); }
        };
        ViewModel.CaptureService.ActiveBackendPresentationRequested += (_, presentation) =>
        {
            try
            {
                // On the UI thread, the backend's presentation is applied through
                // presentation.TryPublish rather than directly.
                DispatcherQueue.TryEnqueue(() => presentation.TryPublish(() =>
                    ApplyNativePresentationForBackend(presentation.Value)));
            }
            catch (Exception ex) { Logger.Error("MainPage", ex, "ActiveBackend presentation handler failed"); }
        };
        ViewModel.CaptureService.NativePresentationInvalidated += (_, _) =>
        {
            try
            {
                DispatcherQueue.TryEnqueue(() =>
                {
                    // When the current native presentation cannot be published, the native surface
                    // is hidden. The empty callback leaves nothing else to apply.
                    if (!ViewModel.CaptureService.TryPublishCurrentNativePresentation(() => { }))
                    {
                        PreviewPanel.HideNativeSurface();
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error("MainPage", ex, "Native presentation invalidation handler failed");
            }
        };
        ViewModel.CaptureService.FirstNativeFramePresentationRequested += (_, presentation) =>
        {
            try
            {
                DispatcherQueue.TryEnqueue(() => presentation.TryPublish(PreviewPanel.OnFirstNativeFrame));
            }
            catch (Exception ex) { Logger.Error("MainPage", ex, "FirstNativeFrame presentation handler failed"); }
        };
        ViewModel.CaptureService.SourceAspectChanged += (_, size) =>
        {
            try
            {
                DispatcherQueue.TryEnqueue(() => PreviewPanel.UpdateSourceAspectRatio(size.Width, size.Height));
            }
            catch (Exception ex) { Logger.Error("MainPage", ex, "SourceAspectChanged handler failed"); }
        };
    }

    private void OnFrameReady(object sender, CaptureFrameReadyEventArgs frame)
    {
        // Set inside the publish callback and read after it returns, so only the call that claims
        // the drain starts one.
        bool shouldStartDrain = false;
        // If publishing fails, this handler disposes the bitmap itself and queues nothing.
        if (!frame.TryPublish(() =>
        {
            lock (_pendingBitmapLock)
            {
                // An older pending frame that was never drawn is replaced, and its bitmap is
                // disposed here.
                _pendingFrame?.Bitmap.Dispose();
                _pendingFrame = frame;

                // Before the first frame is published, a drain starts only if none is running, and
                // the draw phase does not advance.
                if (!PreviewPanel.HasPublishedFrame)
                {
                    shouldStartDrain = !_frameUpdateInProgress;
                    _frameUpdateInProgress = true;
                    return;
                }

                // With a drain already running, the frame just waits in the pending slot for that
                // loop. Otherwise a drain is claimed and the phase cycles through 0 to 3, for
                // example 3 becomes 4 and is reset to 0.
                if (!_frameUpdateInProgress)
                {
                    shouldStartDrain = true;
                    _frameUpdateInProgress = true;
                    _frameDrawPhase++;
                    if (_frameDrawPhase > 3)
                    {
                        _frameDrawPhase = 0;
                    }
                }
            }
        }))
        {
            frame.Bitmap.Dispose();
            return;
        }

        if (!shouldStartDrain) return;

        // If the dispatcher rejects the drain, the flag is cleared and the pending frame dropped,
        // so a later frame can start a new drain.
        if (!DispatcherQueue.TryEnqueue(() => _ = DrainPendingFrameAsync()))
        {
            lock (_pendingBitmapLock)
            {
                _frameUpdateInProgress = false;
                _pendingFrame?.Bitmap.Dispose();
                _pendingFrame = null;
            }
        }
    }

    /// <summary>
    /// Draws pending frames on the UI thread until none is left, always taking the newest one.
    /// </summary>
    private async Task DrainPendingFrameAsync()
    {
        // The pending frame is taken and cleared under the lock. When the slot is empty, the
        // in-progress flag is cleared in the same lock, so a frame arriving just after starts a
        // fresh drain rather than being stranded.
        while (true)
        {
            CaptureFrameReadyEventArgs frame;
            lock (_pendingBitmapLock)
            {
                frame = _pendingFrame;
                _pendingFrame = null;
                if (frame is null)
                {
                    _frameUpdateInProgress = false;
                    return;
                }
            }
            try
            {
                // Failures while drawing are swallowed so the loop keeps draining. Each frame's
                // bitmap is disposed afterwards whether it was drawn or not.
                await PreviewPanel.UpdateFrameAsync(frame.Bitmap, frame.TryPublish);
            }
            catch (ObjectDisposedException) { }
            catch (Exception) { }
            finally { frame.Bitmap.Dispose(); }
        }
    }

    public string DevicePlaceholder => L10n.L("toolbar/select_device");
    public string ScreenshotTooltip => L10n.L(ViewModel.IsDirectorMode
        ? "windows/director/screenshot_unavailable"
        : "toolbar/screenshot_tooltip");
    public string ScreenshotLabel => L10n.L("toolbar/screenshot");
    public string GifTooltip => L10n.L(ViewModel.IsDirectorMode
        ? "windows/director/single_view_only"
        : "toolbar/gif_tooltip");
    /// <summary>
    /// One of two glyphs chosen by IsGifExportUnlocked. A null view model gives the second.
    /// </summary>
    public string GifButtonIcon => ViewModel?.IsGifExportUnlocked == true ? "\uE8B2" : "\uE72E";
    /// <summary>
    /// The standard record tooltip shows outside director mode or while recording. Director mode
    /// when idle uses a studio text key instead.
    /// </summary>
    public string RecordTooltip => !ViewModel.IsDirectorMode || ViewModel.IsRecording
        ? L10n.L("toolbar/record_tooltip")
        : StudioText.Key("s_fbbe4e8c52");
    public string PauseTooltip => L10n.L(ViewModel.IsDirectorMode
        ? "windows/director/single_view_only"
        : "toolbar/pause_tooltip");
    public string ReplayTooltip => L10n.L(ViewModel.IsDirectorMode
        ? "windows/director/single_view_only"
        : "toolbar/replay_tooltip");
    public string HighlightTooltip => L10n.L(ViewModel.IsDirectorMode
        ? "windows/director/single_view_only"
        : "toolbar/highlight_tooltip");
    public string MuteTooltip => L10n.L(ViewModel.IsDirectorMode
        ? "windows/director/monitor_scope"
        : "toolbar/mute_tooltip");
    public string RefreshTooltip => L10n.L("toolbar/refresh_tooltip");
    public string RefreshLabel => L10n.L("toolbar/refresh");
    public string GameModeTooltip => L10n.L("toolbar/game_mode_tooltip");
    /// <summary>
    /// The F11 hint is appended only in the full toolbar layout.
    /// </summary>
    public string GameModeLabel => _toolbarLayoutMode != ToolbarLayoutMode.Full
        ? L10n.L("toolbar/game_mode")
        : L10n.L("toolbar/game_mode") + " F11";
    public string AlwaysOnTopTooltip => L10n.L("toolbar/always_on_top");
    public string SidebarTooltip => L10n.L("toolbar/sidebar");
    public string CompactPreviewEnterTooltip => L10n.L("compact_preview/enter")
        + " · " + ShortcutText(AppCommandId.ToggleCompactPreview);
    public string CompactPreviewPinTooltip => App.MainWindow?.IsCompactPreviewPinned == true
        ? L10n.L("compact_preview/unpin")
        : L10n.L("compact_preview/pin");
    public string CompactPreviewRestoreTooltip => L10n.L("compact_preview/restore");
    public string PictureMenuLabel => L10n.L("picture/menu/title");
    public string PictureMenuStyleLabel => L10n.L("picture/menu/style");
    public string PictureMenuGuidesLabel => L10n.L("picture/menu/guides");
    public string PictureMenuAdjustLabel => L10n.L("picture/menu/adjust");
    public string PictureMenuBeautyLabel => L10n.L("picture/menu/beauty");
    public string PictureSectionColorLabel => L10n.L("picture/menu/section_color");
    public string PictureSectionFramingLabel => L10n.L("picture/menu/section_framing");
    public string PictureSectionPortraitLabel => L10n.L("picture/menu/section_portrait");
    public string MoreMenuLabel => L10n.L("main/layout/more");
    public string SwitchToClassicLabel => L10n.L("main/layout/switch_to_classic");
    public string SimpleLayoutMenuLabel => L10n.L("main/layout/simple");
    public string FeatureSearchLabel => L10n.L("palette/title");
    public string QuickStartLabel => L10n.L("firstrun/menu");
    /// <summary>
    /// Read from settings on every access, defaulting to false when nothing is stored.
    /// </summary>
    public bool IsSimpleLayout => AppSettings.Instance.Get<bool>(SimpleLayoutSettingKey, false);

    /// <summary>
    /// Persists the choice, logs it and applies the layout right away.
    /// </summary>
    public void SetSimpleLayout(bool simple)
    {
        AppSettings.Instance.Set(SimpleLayoutSettingKey, simple);
        Logger.Log("Layout", "simple_layout=" + simple);
        ApplyMainLayout();
    }

    /// <summary>
    /// Simple layout hides the always-on-top toggle and the compact preview entry, and shows the
    /// More button that holds the hidden items.
    /// </summary>
    private void ApplyMainLayout()
    {
        bool simple = IsSimpleLayout;
        ToolbarAlwaysOnTopToggle.Visibility =
        CompactPreviewEntryButton.Visibility =
            simple ? Visibility.Collapsed : Visibility.Visible;

        ToolbarMoreButton.Visibility = simple ? Visibility.Visible : Visibility.Collapsed;
        Bindings.Update();
    }

    /// <summary>
    /// The More menu's GIF entry runs the same command as the toolbar's GIF maker.
    /// </summary>
    private void OnMoreGifClick(object sender, RoutedEventArgs e)
    {
        ViewModel.ShowGifMakerCommand.Execute(null);
    }

}

/*
 * Builds the main page, wires it to the view model, the capture service and the helper services,
 * and switches the stage between the single view and the retained Director/Link workspace. The
 * constructor creates the view model, loads the XAML and registers handlers. Many handlers are
 * added on Loaded and removed on Unloaded, with guard flags so repeated load cycles never
 * subscribe twice. Capture-service events can arrive on other threads, so their UI work is queued
 * on the dispatcher. RefreshStudioMode derives the workspace's visibility, opacity, hit testing,
 * fullscreen state and the sidebar width from IsDirectorMode and the workspace's single-link
 * flags. The first-run tour shows one TeachingTip per stop, in order, and stops when the user
 * skips or dismisses one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Linq;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using Windows.UI.ViewManagement;
using Windows.Graphics.DirectX;
using Windows.Foundation;

namespace SelvoNor.Views
{
    public sealed partial class MainPage : Page
    {
        // The retained Link workspace is inserted into the already-mounted stage once; it starts
        // collapsed and RefreshStudioMode decides whether it is shown.
        internal bool AttachRetainedLinkWorkspace(StudioWindow workspace)
        {
            // This throws instead of marshalling to the UI thread, because the method changes the
            // children of PreviewStage and the page's workspace field.
            if (!DispatcherQueue.HasThreadAccess)
                throw new InvalidOperationException(
                    "Link workspace attachment belongs on the UI thread.");
            // The first call adopts the workspace and adds it to the stage. A later call with the
            // same instance skips the Add, so the stage never gets a second copy.
            if (_studioWorkspace is null)
            {
                _studioWorkspace = workspace;
                PreviewStage.Children.Add(workspace);
            }
            // An instance other than the one already retained is refused with false. The stage and
            // the retained workspace are left unchanged.
            if (!ReferenceEquals(_studioWorkspace, workspace))
                return false;

            // The workspace is collapsed first. RefreshStudioMode then makes it visible again only
            // if Director mode is on or the workspace requests the single-link program surface.
            workspace.Visibility = Visibility.Collapsed;
            RefreshStudioMode();
            return true;
        }

        // Leaves Director for the single view. A blocked or failed restore keeps the Director
        // workspace visible; a handed-over virtual camera is restarted for the single feed on
        // success and restored otherwise.
        internal async Task<bool> ReturnToRawPreviewAsync()
        {
            // Being in the single view already counts as success, and nothing else runs.
            if (!ViewModel.IsDirectorMode) return true;
            // A second call during a switch is refused. The flag is set after confirmation and
            // cleared in the finally block on every exit.
            if (_studioModeTransitionPending) return false;
            // If the user declines, the method returns false before the pending flag is set or the
            // camera is touched.
            if (!await ConfirmStudioModeSwitchAsync(director: false)) return false;
            _studioModeTransitionPending = true;
            // Only a Handover result from the route policy stops the camera here. The finally
            // block then either restarts the camera for the single feed or restores it.
            bool cameraHandover =
                VirtualCameraRoutePolicy.OnLeaveDirector(StudioWindow.IsDirectorCameraOn,
                        StudioWindow.CameraIsOnlyOutputOwner(ViewModel))
                    == VirtualCameraModeSwitchAction.Handover;
            bool switched = false;
            try
            {
                // The camera is stopped before the block checks run. A blocked switch therefore
                // also reaches the finally block with cameraHandover true, and the camera is
                // restored.
                if (cameraHandover)
                    await StudioWindow.StopCameraFromMainAsync(ViewModel);
                // A view-level block is checked first, then a Link-runtime block. In both cases
                // the block kind chooses which toast to show, and Director stays visible.
                var block = StudioWindow.GetSingleViewTransitionBlock(ViewModel);
                if (block is not StudioWindow.SingleViewTransitionBlock.None)
                {
                    ViewModel.ShowToast(
                        block == StudioWindow.SingleViewTransitionBlock.ProgramAutoHighlight
                            ? StudioText.Key("s_4b03c97a54")
                            : StudioText.Key("s_59b2ee64ae"));
                    KeepDirectorWorkspaceVisible();
                    return false;
                }
                var linkBlock = StudioWindow.GetSingleLinkRuntimeTransitionBlock(ViewModel);
                if (linkBlock is not StudioWindow.SingleLinkRuntimeTransitionBlock.None)
                {
                    ViewModel.ShowToast(
                        linkBlock == StudioWindow.SingleLinkRuntimeTransitionBlock.OutputOwner
                            ? StudioText.Key("s_5a5a8c15d8")
                            : StudioText.Key("s_bea6696b19"));
                    KeepDirectorWorkspaceVisible();
                    return false;
                }

                // With a retained workspace, the restore delegate is passed to the demotion so it
                // runs as part of that step. Without a workspace, the restore runs directly.
                // Either false result leaves Director showing.
                bool restored = _studioWorkspace is not null
                    ? await _studioWorkspace.DemoteToSingleLinkRuntimeAsync(
                        ViewModel.RestoreSingleViewPrimaryAsync)
                    : await ViewModel.RestoreSingleViewPrimaryAsync();
                if (!restored)
                {
                    ViewModel.ShowToast(StudioText.Key("s_d27b53fc72"));
                    KeepDirectorWorkspaceVisible();
                    return false;
                }
                // The program view revision is increased whenever the Program visual changes.
                // RefreshSingleLinkProgramPresentation increases it in the same way.
                _studioProgramViewRevision++;
                ViewModel.IsDirectorMode = false;
                ViewModel.IsWatchingStudioProgram = false;
                if (_studioWorkspace is not null)
                    _studioWorkspace.Visibility = Visibility.Collapsed;
                // The sidebar state saved when compact Director began is restored once and then
                // cleared. A null value means nothing was saved, and the sidebar is left as it is.
                if (_sidebarBeforeCompactDirector is { } wasVisible)
                {
                    _sidebarBeforeCompactDirector = null;
                    SetSidebarVisibility(wasVisible);
                }
                RefreshStudioMode();
                ViewModel.ShowToast(L10n.L("toast/mode_switched", SingleViewModeLabel));
                // switched becomes true only here. A blocked path, a failed restore or an
                // exception leaves it false, so the finally block restores the camera.
                switched = true;
                return true;
            }
            finally
            {
                _studioModeTransitionPending = false;
                if (cameraHandover)
                {
                    // After a successful switch the single feed is started. In every other case
                    // the camera is restored to its Director state.
                    if (switched) SinglePreviewVirtualCameraController.StartSingleFeedAsync();
                    else StudioWindow.RestoreCameraAfterFailedSwitchAsync(ViewModel);
                }
            }
        }

        /// <summary>
        /// Every failure path of ReturnToRawPreviewAsync calls this. It sets Director mode back on,
        /// shows and resumes the workspace, and lets RefreshStudioMode recompute the rest of the
        /// presentation.
        /// </summary>
        private void KeepDirectorWorkspaceVisible()
        {
            ViewModel.IsDirectorMode = true;
            if (_studioWorkspace is not null)
            {
                _studioWorkspace.Visibility = Visibility.Visible;
                _studioWorkspace.ResumeCurrentView();
            }
            RefreshStudioMode();
        }

        /// <summary>
        /// Visibility follows "Director or single-link requested", but opacity and hit testing need
        /// Director or a program that is actually presented. Example: with Director off, the
        /// surface requested and the program not presented, the workspace is in layout but has
        /// opacity 0 and takes no input.
        /// </summary>
        private void RefreshStudioMode()
        {
            // SingleLink shows the Link runtime on this same full-stage surface outside Director.
            var linkProgram = _studioWorkspace?.RequestsSingleLinkProgramSurface == true;
            var studio = ViewModel.IsDirectorMode || linkProgram;
            if (_studioWorkspace is not null)
            {
                _studioWorkspace.Visibility = studio ? Visibility.Visible : Visibility.Collapsed;
                _studioWorkspace.Opacity = ViewModel.IsDirectorMode || _studioWorkspace.IsSingleLinkProgramPresented ? 1 : 0;
                _studioWorkspace.IsHitTestVisible = ViewModel.IsDirectorMode || _studioWorkspace.IsSingleLinkProgramPresented;
                // The workspace preview counts as presented only while the studio surface is up
                // and the studio window is visible.
                _studioWorkspace.SetPreviewPresented(studio && _studioWindowVisible);
            }
            SyncStudioFullscreenPresentation();
            ApplySidebarWidth();
            UpdatePhoneControlPresentationSubscription();
            // x:Bind values that depend on the mode are refreshed here, after the mode fields are
            // final.
            Bindings.Update();
            // The toolbar layout is queued, so it runs after the current work and reads
            // ActualWidth at that time.
            DispatcherQueue.TryEnqueue(() => ApplyToolbarLayout(ActualWidth));
        }

        // A staged single-link→Director promotion swaps the Program visual without a Director
        // transition, so the program view revision is bumped before refreshing.
        internal void RefreshSingleLinkProgramPresentation()
        {
            _studioProgramViewRevision++;
            RefreshStudioMode();
        }

        /// <summary>
        /// In compact preview mode the fullscreen state is left as it is. The single-link surface
        /// is always fullscreen. Otherwise the workspace is fullscreen only in Director together
        /// with game mode.
        /// </summary>
        private void SyncStudioFullscreenPresentation()
        {
            if (_isCompactPreviewMode) return;
            if (_studioWorkspace?.RequestsSingleLinkProgramSurface == true)
            {
                _studioWorkspace.SetFullscreenPresentation(true);
                return;
            }
            _studioWorkspace?.SetFullscreenPresentation(ViewModel.IsDirectorMode && ViewModel.IsGameMode);
        }

        /// <summary>
        /// Outside Director there is nothing to prepare, so the result is true. In Director without
        /// a workspace the result is false. Otherwise the workspace's own result is returned.
        /// </summary>
        internal async Task<bool> PrepareDirectorCompactPreviewAsync()
        {
            if (!ViewModel.IsDirectorMode) return true;
            if (_studioWorkspace is null) return false;
            return await _studioWorkspace.SetCompactPresentationAsync(true);
        }

        internal void RestoreDirectorCompactPreview()
        {
            // This is the counterpart of PrepareDirectorCompactPreviewAsync. It does nothing when
            // no workspace is attached.
            _studioWorkspace?.RestoreCompactPresentation();
        }

        private void ApplySidebarWidth(double? logicalWidth = null)
        {
            // The width is zero when the sidebar is hidden, in compact preview or in game mode.
            // Otherwise the policy computes it from the given width (or ActualWidth if none is
            // given) and the Director flag.
            SidebarColumn.Width = _sidebarVisible && !_isCompactPreviewMode && !ViewModel.IsGameMode
                ? new GridLength(WindowPresentationPolicy.GetSidebarWidth(
                    logicalWidth ?? ActualWidth, ViewModel.IsDirectorMode))
                : new GridLength(0);
        }

        internal void SetStudioWindowVisible(bool visible)
        {
            // Setting the same value again is ignored, which avoids an extra refresh and an extra
            // resume.
            if (_studioWindowVisible == visible) return;
            _studioWindowVisible = visible;
            RefreshStudioMode();
            // On becoming visible, the current view resumes only if Director is on or a
            // single-link program is presented.
            if (visible && (ViewModel.IsDirectorMode || _studioWorkspace?.IsSingleLinkProgramPresented == true))
                _studioWorkspace?.ResumeCurrentView();
        }

        public MainPage()
        {
            // Refresh the toolbar source tags when the recording source choice changes.
            RecordingSourceSync.ChoiceChanged += () => DispatcherQueue?.TryEnqueue(() =>
            {
                if (ToolbarRecordSourceTag != null) ToolbarRecordSourceTag.Text = ToolbarRecordSourceTagText;
                if (ToolbarScreenshotSourceTag != null) ToolbarScreenshotSourceTag.Text = ToolbarScreenshotSourceTagText;
            });
            // A failure while creating the view model or loading the XAML is recorded under the
            // step's name and then rethrown, so construction still fails.
            try { ViewModel = new MainViewModel(); }
            catch (Exception ex)
            {
                Program.AppendStartupFailure("MainViewModel", ex);
                throw;
            }

            try { InitializeComponent(); }
            catch (Exception ex)
            {
                Program.AppendStartupFailure("MainPage", ex);
                throw;
            }
            // The XAML-defined transitions are saved before ApplySidebarMotion can replace them
            // with the empty collection, so they can be put back later.
            _sidebarMotionTransitions = SettingsSidebar.Transitions;
            ApplySidebarMotion();
            DataContext = ViewModel;
            Toast.InteractionChanged += ViewModel.SetToastInteraction;
            Toast.ActionInvoked += OnMembershipGateTipAction;
            InitializeStudioProgramReview();
            // The link metrics handlers follow the page's load cycle.
            Loaded += OnLinkMetricsPageLoaded;
            Unloaded += OnLinkMetricsPageUnloaded;
            // Profile changes may arrive off the UI thread.
            ViewModel.AccountProfile.PropertyChanged += (_, __) =>
            {
                if (DispatcherQueue.HasThreadAccess) Bind();
                else DispatcherQueue.TryEnqueue(Bind);
            };
            // One AccessibilitySettings object is kept by the closures, so the object that was
            // subscribed to is the same one that is unsubscribed.
            var accessibility = new AccessibilitySettings();
            // These flags make the Loaded and Unloaded pair idempotent. Each handler is added at
            // most once per load and removed only if it was added.
            bool contrastSubscribed = false;
            bool appearanceSubscribed = false;
            Loaded += (_, __) =>
            {
                try
                {
                    if (!contrastSubscribed)
                    {
                        accessibility.HighContrastChanged += OnAccessibilityChanged;
                        contrastSubscribed = true;
                    }
                    if (!appearanceSubscribed)
                    {
                        ActualThemeChanged += OnStudioActualThemeChanged;
                        appearanceSubscribed = true;
                    }
                }
                catch (Exception ex) { Logger.Error("MainPage", ex, "Accessibility registration failed"); }
                // Appearance and the backend render are applied on every load, even if
                // registration threw.
                ApplyStudioAppearance();
                ApplyBackendRender(ViewModel.CaptureService.ActiveBackend);
            };
            Unloaded += (_, __) =>
            {
                try
                {
                    if (contrastSubscribed)
                    {
                        accessibility.HighContrastChanged -= OnAccessibilityChanged;
                        contrastSubscribed = false;
                    }
                    if (appearanceSubscribed)
                    {
                        ActualThemeChanged -= OnStudioActualThemeChanged;
                        appearanceSubscribed = false;
                    }
                }
                catch (Exception ex) { Logger.Error("MainPage", ex, "Accessibility unregistration failed"); }
            };
            // This theme handler is added once in the constructor and is never removed on
            // Unloaded, unlike the guarded one above.
            ActualThemeChanged += (_, __) => ApplyStudioAppearance();
            SourceOutputOverlay.ViewModel = ViewModel;
            PerfAdviceBanner.ViewModel = ViewModel;
            // The LUT studio is offered only in the single view. In Director, only a toast is
            // shown. Otherwise the handler selects hub tab index 2 and then opens the studio.
            HudOverlay.OpenLutStudioRequested += () =>
            {
                if (ViewModel.IsDirectorMode)
                {
                    ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
                    return;
                }
                V21HubCoordinator.SelectTab(2, false);
                SettingsSidebar.OpenLutStudio();
            };
            // This uses the same Director gate. Before opening the same LUT studio, it also marks
            // the light studio as seen.
            V21PictureSidebar.OpenLightStudioRequested += () =>
            {
                if (ViewModel.IsDirectorMode)
                {
                    ViewModel.ShowToast(L10n.L("windows/director/single_view_only"));
                    return;
                }
                ViewModel.MarkLightStudioSeen();
                V21HubCoordinator.SelectTab(2, false);
                SettingsSidebar.OpenLutStudio();
            };
            // These are named local functions, so the exact delegates added on Loaded can be
            // removed on Unloaded. SidebarIaLayout.Apply runs again on every load.
            void RefreshV21ProductIa(object? v21Sender, RoutedEventArgs v21RoutedEventArgs)
            {
                V21HubCoordinator.TabSelectionChanged += OnValueChangedUpdateBindings;
                V21HubCoordinator.SidebarEnsureOpenRequested += EnsureSidebarVisibleOnUi;
                PreviewVideoEnhancement.StateChanged += BindOnUi;
                SidebarIaLayout.Apply(V21PictureSidebar, SettingsSidebar, V21HighlightSidebar);
            }
            Loaded += RefreshV21ProductIa;
            void DetachV21HubCoordination(object? v21Sender, RoutedEventArgs v21RoutedEventArgs)
            {
                V21HubCoordinator.TabSelectionChanged -= OnValueChangedUpdateBindings;
                V21HubCoordinator.SidebarEnsureOpenRequested -= EnsureSidebarVisibleOnUi;
                PreviewVideoEnhancement.StateChanged -= BindOnUi;
            }
            Unloaded += DetachV21HubCoordination;
            // Settings and the fullscreen HUD both open the monitoring tools at their own anchor.
            SettingsSidebar.OpenMonitoringToolsRequested += anchor => ShowMonitoringTools(anchor);
            HudOverlay.OpenMonitoringToolsRequested += anchor => ShowMonitoringTools(anchor);
            // The HUD is told when the monitoring tools open or close, so its fullscreen menu
            // state matches.
            MonitoringTools.ToolsVisibilityChanged += HudOverlay.SetFullscreenMenuOpen;
            // The initial disconnected state is set here, before any change event arrives.
            PreviewPanel.SetDisconnectedState(ViewModel.IsDeviceDisconnected);

            // Language changes may be raised off the UI thread.
            L10n.LanguageChanged += () =>
            {
                // The same four refresh steps run directly on the UI thread, or are queued from
                // any other thread.
                if (DispatcherQueue.HasThreadAccess)
                {
                    Bindings.Update();
                    PreviewPanel?.ApplyLocalization();
                    UpdateDisconnectedOverlay();
                    PreviewPanel?.SetDisconnectedState(ViewModel.IsDeviceDisconnected);
                    return;
                }

                DispatcherQueue.TryEnqueue(() =>
                {
                    Bindings.Update();
                    PreviewPanel?.ApplyLocalization();
                    UpdateDisconnectedOverlay();
                    PreviewPanel?.SetDisconnectedState(ViewModel.IsDeviceDisconnected);
                });
            };

            // SubscribePeriodicStatus is called with null sender and args, and the flag keeps it
            // to one subscription per load.
            bool periodicStatusSubscribed = false;
            Loaded += (_, __) =>
            {
                if (periodicStatusSubscribed) return;
                SubscribePeriodicStatus(null, null);
                periodicStatusSubscribed = true;
            };
            Unloaded += (_, __) =>
            {
                if (!periodicStatusSubscribed) return;
                UnsubscribePeriodicStatus(null, null);
                periodicStatusSubscribed = false;
            };

            // View-model changes go to OnViewModelPropertyChanged, which re-raises off-thread
            // changes on the dispatcher through _viewModelPropertyChanged.
            _viewModelPropertyChanged = OnViewModelPropertyChanged;
            // The delegate is kept in a field, so the same instance can be removed from
            // PropertyChanged later.
            ViewModel.PropertyChanged += _viewModelPropertyChanged;
            ViewModel.FrameReady += OnFrameReady;
            // Reconnect uses the same command as the toolbar's retry button.
            SleepOverlay.ReconnectRequested += (_, __) => ViewModel.ForceReconnectCommand.Execute(null);
            PreviewPanel.QuickAction += (_, command) =>
            {
                // The command string is parsed as an AppCommandId. A name that does not parse is
                // ignored.
                if (Enum.TryParse<AppCommandId>(command, out var id)) ExecuteAppCommand(id);
            };
            PreviewPanel.Loaded += (_, __) =>
            {
                try
                {
                    // Attach the SwapChainPanel to the native core once it is laid out; otherwise
                    // the C# pipeline keeps rendering the preview.
                    if (ViewModel.CaptureService.UseNativeCore)
                    {
                        // The panel pointer goes to the capture service, and native rendering is
                        // activated on the panel. The pointer is logged in hex.
                        var panel = PreviewPanel.GetNativeSwapChainPanelPtr();
                        ViewModel.CaptureService.AttachNativeSwapChain(panel);
                        PreviewPanel.ActivateNativeRender();
                        Logger.Log("MainPage", $"★ NativeCore enabled — SwapChainPanel attached (ptr=0x{panel:X})");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("MainPage", ex, "Failed to attach native swap chain — will run on C# pipeline");
                }
                // The first probe may have failed before this page loaded; report it here.
                if (!NativeCoreHealth.IsHealthy && NativeCoreHealth.HasProbed && ViewModel.CaptureService.UseNativeCore)
                    ShowNativeCoreFailureDialogAsync();
            };
            // The panel's physical size or scale may change after attach (window resize, monitor
            // with another DPI); the native swap chain is resized to match.
            PreviewPanel.NativePhysicalSizeChanged += (_, size) =>
            {
                try
                {
                    // Resizes are forwarded only while the native core is in use. The physical
                    // size and both scale factors go to the capture service's resize queue.
                    if (!ViewModel.CaptureService.UseNativeCore) return;
                    ViewModel.CaptureService.QueueNativeResize(size.width, size.height, size.scaleX, size.scaleY);
                }
                catch (Exception ex)
                {
                    Logger.Error("MainPage", ex, "NativePhysicalSizeChanged handler failed");
                }
            };
            ViewModel.CaptureService.ActiveBackendChanged += (_, backend) =>
            {
                try
                {
                    // The phone publication is captured on the raising thread, before queuing, so
                    // the UI receives the publication from the moment of the change. For other
                    // backends it is null.
                    var phonePublication = backend == CaptureService.CaptureBackend.PhoneSource
                        ? ViewModel.CaptureService.CaptureCurrentPublication() : null;
                    // The try block covers only capturing and queuing. The queued work runs later,
                    // outside this handler.
                    DispatcherQueue.TryEnqueue(() =>
                        PublishCurrentPresentation(backend, phonePublication));
                }
                catch (Exception ex)
                {
                    Logger.Error("MainPage", ex, "ActiveBackendChanged handler failed");
                }
            };
            ViewModel.CaptureService.ActiveBackendPresentationRequested += (_, presentation) =>
            {
                try
                {
                    DispatcherQueue.TryEnqueue(() =>
                    {
                        // ApplyBackendRender runs only through presentation.TryPublish, on the UI
                        // thread.
                        presentation.TryPublish(() => ApplyBackendRender(presentation.Value));
                    });
                }
                catch (Exception ex)
                {
                    Logger.Error("MainPage", ex, "ActiveBackend presentation handler failed");
                }
            };
            ViewModel.CaptureService.NativePresentationInvalidated += (_, _) =>
            {
                try
                {
                    DispatcherQueue.TryEnqueue(() =>
                    {
                        // The current native presentation is republished with an empty action. If
                        // that does not succeed, the native surface is hidden.
                        if (!ViewModel.CaptureService.TryPublishCurrentNativePresentation(
                                () => { }))
                            PreviewPanel.HideNativeSurface();
                    });
                }
                catch (Exception ex)
                {
                    Logger.Error("MainPage", ex,
                        "Native presentation invalidation handler failed");
                }
            };
            // UI side of the first-native-frame handover: the SwapChainPanel is shown only once
            // its first frame is available, avoiding a black period after attach.
            ViewModel.CaptureService.FirstNativeFramePresentationRequested += (_, presentation) =>
            {
                try
                {
                    // The first-frame publication calls PreviewPanel.OnFirstNativeFrame through
                    // TryPublish, on the UI thread.
                    DispatcherQueue.TryEnqueue(() =>
                        presentation.TryPublish(
                            PreviewPanel.OnFirstNativeFrame));
                }
                catch (Exception ex)
                {
                    Logger.Error("MainPage", ex, "FirstNativeFrame presentation handler failed");
                }
            };
            // The preview follows the source's aspect ratio once the resolution is known.
            ViewModel.CaptureService.SourceAspectChanged += (_, size) =>
            {
                try
                {
                    // The source width and height go to the panel unchanged, and the panel derives
                    // its aspect ratio from them.
                    DispatcherQueue.TryEnqueue(() =>
                        PreviewPanel.UpdateSourceAspectRatio(size.W, size.H));
                }
                catch (Exception ex)
                {
                    Logger.Error("MainPage", ex, "SourceAspectChanged handler failed");
                }
            };
        }

        /// <summary>
        /// An element counts as shown only if its own Visibility is Visible and it has a laid-out,
        /// non-zero size. Collapsed or not-yet-measured elements are excluded.
        /// </summary>
        private static bool IsShown(FrameworkElement element) =>
            element.Visibility == Visibility.Visible && element.ActualWidth > 0 && element.ActualHeight > 0;

        /// <summary>
        /// This is a breadth-first search of the visual tree, so the shown match closest to the
        /// root wins. Hidden matches are skipped, but their children are still searched. It returns
        /// null if nothing matches.
        /// </summary>
        private static FrameworkElement? FindByAutomationId(DependencyObject root, string id)
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (current is FrameworkElement element
                    && AutomationProperties.GetAutomationId(element) == id
                    && IsShown(element))
                    return element;
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                    queue.Enqueue(VisualTreeHelper.GetChild(current, i));
            }
            return null;
        }

        private FrameworkElement? ResolveTourTarget(string automationId)
        {
            // Every id except the device combo box is searched in the page's visual tree. The
            // combo box is taken directly from its field and used only if it is shown.
            if (automationId != "TourDeviceComboBox")
                return FindByAutomationId(this, automationId);
            return IsShown(DeviceComboBox) ? DeviceComboBox : null;
        }

        /// <summary>
        /// FirstRun presentation layer. This is only a temporary guide for UI elements
        /// that are actually available in current page.
        /// </summary>
        public async Task StartTourAsync()
        {
            // A second call while the tour runs, or a call before the page has a XamlRoot, returns
            // at once.
            if (_tourRunning || XamlRoot == null) return;
            _tourRunning = true;
            try
            {
                for (int i = 0; i < TourStops.Length; i++)
                {
                    var (id, ids) = TourStops[i];
                    // Each stop lists candidate automation ids, and the first one that resolves to
                    // a shown element is used.
                    var target = ids.Select(ResolveTourTarget).FirstOrDefault(element => element != null);
                    var body = L10n.L($"tour/{id}/body");
                    // If no candidate is shown, every stop except "more" points at the overflow
                    // button and adds the "in more" hint. If that button is missing too, the tip
                    // opens with no target.
                    if (target == null && id != "more"
                        && FindByAutomationId(this, "ToolbarMoreButton") is { } overflowAnchor)
                    {
                        target = overflowAnchor;
                        body = $"{body} {L10n.L("tour/in_more")}";
                    }
                    // For example, the first of five stops gets "1 / 5 · " followed by its
                    // localized title.
                    var progressTitle =
                        $"{i + 1} / {TourStops.Length} · {L10n.L($"tour/{id}/title")}";
                    bool last = i == TourStops.Length - 1;
                    if (!await ShowTourStopAsync(target, progressTitle, body, last))
                        break; // Skip or dismiss ends the tour.
                }
            }
            finally
            {
                // The tip is removed and the guard cleared however the loop ends, including on
                // exceptions.
                RemoveTourTip();
                _tourRunning = false;
            }
        }

        private TeachingTip CreateTourTip()
        {
            // Light dismiss is off, so only the buttons, or closing the tip in code, end a stop.
            var tip = new TeachingTip
            {
                IsLightDismissEnabled = false,
                PreferredPlacement = TeachingTipPlacementMode.Bottom,
                PlacementMargin = new Thickness(6),
            };
            AutomationProperties.SetAutomationId(tip, "FirstRunTour");
            // The tip is added to RootLayout so it is part of the visual tree. RemoveTourTip takes
            // it out again.
            RootLayout.Children.Add(tip);
            return tip;
        }

        private void RemoveTourTip()
        {
            // With no tip this does nothing. Clearing the field makes repeated calls harmless.
            if (_tourTip is null) return;
            _tourTip.IsOpen = false;
            RootLayout.Children.Remove(_tourTip);
            _tourTip = null;
        }

        private async Task<bool> ShowTourStopAsync(
            FrameworkElement? target, string title, string body, bool last)
        {
            // Any earlier tip is removed first, so at most one tour tip is in RootLayout at a
            // time.
            RemoveTourTip(); // Defensively clean up an earlier stop before creating a new tip.
            // Yield so the target's layout settles before the tip opens.
            await Task.Yield();
            target?.UpdateLayout();
            var tip = _tourTip = CreateTourTip();
            // Next or Done completes with true. Skip or a close completes with false. TrySetResult
            // keeps only the first result, so the Closed event raised by the finally block cannot
            // override a button click.
            var done = new TaskCompletionSource<bool>();
            void Action(TeachingTip s, object? _) => done.TrySetResult(true);
            void Close(TeachingTip s, object? _) => done.TrySetResult(false);
            void Closed(TeachingTip s, TeachingTipClosedEventArgs _) => done.TrySetResult(false);
            tip.ActionButtonClick += Action;
            tip.CloseButtonClick += Close;
            tip.Closed += Closed;
            try
            {
                tip.Target = target;
                tip.Title = title;
                tip.Subtitle = body;
                tip.ActionButtonContent = L10n.L(last ? "tour/done" : "tour/next");
                // The last stop offers only the Done action.
                tip.CloseButtonContent = last ? null : L10n.L("tour/skip");
                tip.IsOpen = true;
                return await done.Task;
            }
            finally
            {
                // The handlers are removed and the tip is closed on every exit. The tip itself
                // stays in RootLayout until the next stop or the end of the tour removes it.
                tip.ActionButtonClick -= Action;
                tip.CloseButtonClick -= Close;
                tip.Closed -= Closed;
                tip.IsOpen = false;
            }
        }

        public MainViewModel ViewModel { get; }

        public Geometry LightStudioIconGeometry =>
            Icons.GetFluentGeometry(FluentMediaIcon.PictureLook);

        /// <summary>
        /// The empty collection turns sidebar motion off when reduce-motion is in effect or the lab
        /// hub is active. Otherwise the saved XAML transitions are used.
        /// </summary>
        private void ApplySidebarMotion() =>
            SettingsSidebar.Transitions = ViewModel.EffectiveReduceMotion
                                          || V21HubCoordinator.IsV21LabHubActive
                ? _noSidebarMotionTransitions
                : _sidebarMotionTransitions;

        /// <summary>
        /// It starts as true, and SetStudioWindowVisible compares new values against it.
        /// </summary>
        private bool _studioWindowVisible = true;
        private readonly TransitionCollection _noSidebarMotionTransitions = new TransitionCollection();
        private bool _sidebarVisible = true;
        /// <summary>
        /// The toolbar starts with the full content policy.
        /// </summary>
        private ToolbarContentPolicy _toolbarContentPolicy = WindowPresentationPolicy.FullToolbarContent;
        private PririliaLinkConnectionSnapshot _linkConnectionMetrics = new PririliaLinkConnectionSnapshot();
        private readonly object _pendingBitmapLock = new object();
    }
}

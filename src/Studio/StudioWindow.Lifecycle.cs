/*
 * Manages the workspace control's lifetime: the application-close path that stops outputs and then
 * tears down the workspace, the constructor that creates every control and collection,
 * one-at-a-time workspace preparation, and the switch into a runtime fed only by the single link
 * and back out of it. Stale asynchronous work is caught with epoch counters. A continuation
 * captures an epoch, and after each await it compares that epoch with the current one; any
 * transition increments the counter, so older captures stop matching. Source disposals are merged
 * under a lock into one task, so later steps can wait for every retirement tracked so far. A
 * failed or abandoned demotion takes a fresh epoch and queues a one-time restore of the Director
 * inputs bound to that epoch.
 */
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Windows.Storage.Pickers;
using Windows.UI;
using Visibility = Microsoft.UI.Xaml.Visibility;
using Point = Windows.Foundation.Point;

namespace SelvoNor.Studio;

// The workspace window hosting the DirectX canvas. The view model remains
// the single owner of blocking source, encoding, driver and platform I/O.
internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// Returns false without stopping anything when no window is open, when the window is closed or
    /// busy, when it belongs to another view model, or when its session has no recording. Otherwise
    /// it awaits the stop and returns true.
    /// </summary>
    internal static async Task<bool> StopProgramRecordingFromMainAsync(MainViewModel vm)
    {
        if (_current is not { } window || window._closed || window._busy
            || !ReferenceEquals(window._vm, vm) || !window._session.HasRecording)
            return false;

        await window.StopRecordingAsync();
        return true;
    }

    /// <summary>
    /// Puts _applicationClosing back to 0, undoing the write that FinishBeforeApplicationCloseAsync
    /// makes first.
    /// </summary>
    internal static void EndApplicationCloseAttempt()
        => Volatile.Write(ref _applicationClosing, 0);

    /// <summary>
    /// Returns true only when the recording lifetime completed within its five-second wait. A false
    /// result leaves the workspace unclosed and shows a status on an open window. Any exception
    /// that escapes the filtered handlers also returns false.
    /// </summary>
    internal static async Task<bool> FinishBeforeApplicationCloseAsync()
    {
        // Native source callbacks can run concurrently with the app's
        // spdlog sinks during process teardown.  Once close has won the
        // single final-exit slot, the best-effort capture logs stay inert;
        // startup and real shutdown diagnostics remain fully enabled.
        Volatile.Write(ref _applicationClosing, 1);
        try
        {
            // The Director workspace owns encoders, RTMP, remote links and
            // virtual-camera sessions. The Studio window may not even be
            // constructed before a process-wide quit, so closing it does not
            // eagerly create that workspace. Stop existing workspace outputs
            // exactly once; a previously closed window has already performed
            // (or is finishing) this owner transition.
            StudioWindow? window = _current;
            if (window is not null && !window._closed)
            {
                // The Program preview, active Replay, and Recording are all
                // part of this dependent shutdown graph. Stopping the
                // Director workspace first can retire the DirectX source or
                // camera plan those sinks still reference; stop output first.
                // Startup/resource Replay deliberately uses a detached
                // lifetime that ignores this Studio-owned cancellation, so
                // close must explicitly wait for its exact retired lifetime
                // before releasing camera/audio runtimes. A hard timeout is
                // only an emergency fallback for an impossible wedge.
                Task recordingStop = window._session.StopRecordingAsync(finalizeReview: false);
                // The four stops are started together before anything is awaited, so they run
                // concurrently rather than one after another.
                Task liveState = window._session.StopLiveAsync();
                Task virtualCameraState =
                    window._session.StopVirtualCameraAsync();
                Task replayState =
                    window._session.FinishReplayBeforeCloseAsync();
                // WhenAll faults if any stop faults, and it collects every failure. This is how
                // the filter below can inspect all of them through outputStops.Exception.
                Task outputStops = Task.WhenAll(recordingStop,
                    liveState, virtualCameraState, replayState);
                try
                {
                    // WaitAsync gives up after six seconds but does not cancel the stops. A
                    // timeout or failure is handled here only when OnlyEncoderRetirementFailed
                    // accepts it; any other exception reaches the outer catch, which returns
                    // false.
                    await outputStops.WaitAsync(TimeSpan.FromSeconds(6));
                }
                catch (Exception stopFailure)
                    when (StudioOutputShutdownPolicy.OnlyEncoderRetirementFailed(
                        outputStops.Exception, stopFailure))
                {
                    // Every visible owner still completed before this short
                    // bound. The exact encoder retirement is observed inside
                    // Dismount below, so quit is not held hostage.
                    Logger.Error("Studio", stopFailure,
                        "Program encoder retirement was deferred to full workspace shutdown");
                }
            }

            // These waits are made on the lifetime types rather than on a window, so they run even
            // when _current is null. The replay wait's result is discarded, and only the recording
            // result decides the outcome.
            await StudioReplayLifetime.WaitForCompletionAsync(
                TimeSpan.FromSeconds(5));
            bool recordingFinished =
                await StudioRecordingLifetime.WaitForCompletionAsync(
                    TimeSpan.FromSeconds(5));
            if (!recordingFinished && window is { _closed: false })
                window._recordStatus.Text = T("s_89536137bd");
            // This test does not check _closed, so CloseWorkspaceAsync is also called for a window
            // that is already closed once recording has finished.
            if (recordingFinished && window is not null)
            {
                Task cleanup = window.CloseWorkspaceAsync();
                try
                {
                    // If cleanup outlasts AuxiliaryCleanupDeadline, the task keeps running and is
                    // handed to ObserveWorkspaceCleanup so that a later failure is logged.
                    // Application close continues in either case.
                    await cleanup.WaitAsync(AuxiliaryCleanupDeadline);
                }
                catch (TimeoutException)
                {
                    Logger.Log("Studio",
                        $"Director auxiliary cleanup exceeded {AuxiliaryCleanupDeadline.TotalSeconds:F0}s; " +
                        "the exact workspace task remains observed while application close continues");
                    ObserveWorkspaceCleanup(cleanup);
                }
                catch (Exception ex)
                {
                    Logger.Error("Studio", ex,
                        "Director workspace shutdown failed during application close");
                }
            }
            return recordingFinished;
        }
        catch
        {
            _ = StudioRecordingLifetime.CanStart;
            // The window variable from the try block is out of scope here, so _current is read
            // again before the failure status is written.
            if (_current is { _closed: false } window)
                window._recordStatus.Text = T("s_01134fbc5b");
            return false;
        }
    }

    /// <summary>
    /// A task that has already succeeded needs no observer. Any other task gets a detached observer
    /// that logs failures and treats cancellation as expected.
    /// </summary>
    private static void ObserveWorkspaceCleanup(Task cleanup)
    {
        if (cleanup.IsCompletedSuccessfully)
            return;
        _ = ObserveWorkspaceCleanupCoreAsync(cleanup);
    }

    private static async Task ObserveWorkspaceCleanupCoreAsync(Task cleanup)
    {
        try
        {
            // ConfigureAwait(false) lets the continuation run off the UI dispatcher, which is
            // acceptable because only logging follows.
            await cleanup.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Explicit close race; not an unexpected background failure.
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex,
                "Director auxiliary cleanup failed after close deadline");
        }
    }

    /// <summary>
    /// Every field is assigned before BuildWorkspaceRoot runs near the end. Workspace preparation
    /// is deferred to the root's Loaded event.
    /// </summary>
    private StudioWindow(MainViewModel vm,
        StudioSingleViewAppearance singleViewAppearance)
    {
        _panel = new SwapChainPanel { Width = 1920, Height = 1080 };
        _status = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _previewStatus = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _recordStatus = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _endpoint = new TextBox { Header = "RTMP / RTMPS",
            PlaceholderText = "rtmps://server/app" };
        _key = new PasswordBox();
        // Default choices are 30 FPS and 1080p, with index 4 of BitrateChoices for bitrate. Saved
        // settings applied on the next line replace these defaults.
        _fps = new ComboBox { ItemsSource = new[] { "24 FPS", "25 FPS", "30 FPS", "50 FPS", "60 FPS" }, SelectedIndex = 2 };
        _resolution = new ComboBox { ItemsSource = new[] { "540p", "720p", "1080p" }, SelectedIndex = 2 };
        _bitrate = new ComboBox { ItemsSource = BitrateChoices, SelectedIndex = 4 };
        // This runs after all three quality boxes exist, and only when saved output settings are
        // found.
        if (SavedOutputSettings() is { } savedQuality) SetQualityControls(savedQuality);
        _cameraPicker = new ComboBox { DisplayMemberPath = "Name", MinWidth = 180, MaxWidth = 300 };
        _layers = new StackPanel { Spacing = 2 };
        _cameras = new(); _epochs = new(); _occupied = new();
        _closeGate = new(); _scene = new StudioSceneEditor();
        _directorOnlyRetirement = Task.CompletedTask;
        _sourceRetirementGate = new object();
        _sourceRetirement = Task.CompletedTask;
        // Both epochs start at 1 because 0 is the value the current-checks treat as never current.
        _workspaceLifecycleEpoch = 1;
        _linkWorkspaceEpoch = 1;
        _workspacePreparationGate = new object();
        // The preparation generation starts as pending with a fresh completion. The first Loaded
        // call joins that generation and launches its attempt.
        _workspacePreparationPending = true;
        _workspacePreparation = NewWorkspacePreparationCompletion();
        _editCanvas = new Canvas { Width = 1920, Height = 1080 };
        _draftStatus = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _runtimes = new(); _appliedEpochs = new(); _sourceMixer = new(StringComparer.Ordinal);
        _sourceHealth = new(); _lastDirectorApplyFailureCode = "none";
        _keepAspect = true; _previewPresented = true;
        _selectedPictureLabel = new TextBlock { FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis };
        _canvasCursors = new();
        // A new GUID in "N" form gives each window its own drag data format name.
        _sourceDragFormat = "ElreRio.SourceOrder."
            + Guid.NewGuid().ToString("N");
        // The ten mixer tracks default to a gain of 1 with mute off; their listen states start as
        // null.
        _mixerGains = Enumerable.Repeat(1f, 10).ToArray();
        _mixerMutes = new bool[10];
        _audioMeters = new TextBlock();
        _imageSnapshots = new();
        _mixerListens = new bool?[10]; _sourceListens = new();
        _trackMeters = new(); _audioMixerRows = new StackPanel { Spacing = 6,
            Orientation = Orientation.Vertical };
        _microphoneState = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12 };
        _audioEndpointNames = new(StringComparer.OrdinalIgnoreCase);
        _pictureLutPayloads = new(StringComparer.Ordinal);
        _pictureBeauty = new StudioPortraitBeautyService();
        _pictureTools = new();
        _programEnhancementNotice = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Visibility = Visibility.Collapsed
        };
        _primaryPictureChoice = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Visibility = Visibility.Collapsed
        };
        _programEnhancementNoticeKey = "";
        _primaryPictureNativeSent = -1;
        _resourcePressureReplayStop = new StudioReplayPressureGate();
        _audioChannelOrder = new List<StudioAudioChannelIdentity>();
        _audioChannelAvailability = new Dictionary<StudioAudioChannelIdentity, bool>();
        _mixerControls = new Dictionary<int,
            (Slider gain, ToggleSwitch mute)>();
        _scenePersistence = new StudioScenePersistenceCoordinator();
        _collectionHistory = new StudioSceneCollectionHistory();
        _sceneButtons = new Grid { ColumnSpacing = 6, RowSpacing = 6 };
        _quotaStatus = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12 };
        _sceneName = new TextBox { MaxLength = 64 };
        _automaticScenePersistenceAllowed = true;
        _singleLinkRouteGate = new SemaphoreSlim(1, 1);
        _desktops = new(); _desktopNames = new();
        _captureAffinities = new();
        _linkStatus = new();
        _links = new(); _linkOwners = new();
        _reservedLinkSlots = new(); _linkEndpoints = new();
        _linkDirectoryIdentities = new();
        _linkTransportDescriptors = new();
        _linkReconnectRequiresScan = new();
        _linkConnection = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _videos = new(); _videoState = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _outputSpecs = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
        _recordDirectoryLabel = new TextBlock { FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis };
        _encodedRate = new StudioEncodedRate();
        _outputBadge = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _liveFeedback = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis,
            FontSize = 11, Visibility = Visibility.Collapsed };
        _separateAudioCheck = new CheckBox { Content = T("") };
        _sceneQuick = new ComboBox { MinWidth = 130, MaxWidth = 260, DisplayMemberPath = "Name" };
        _appliedSceneName = T("s_a86f42322c");
        _dock = new Grid { ColumnSpacing = 12 }; _dockPanels = new();
        _sessionOwnerEpoch = 1;
        // Dock height comes from app settings, defaulting to 284, and is clamped before use.
        _dockHeight = StudioWorkspaceSizing.ClampDesiredDockHeight(
            AppSettings.Instance.Get("Studio.Dock.Height.v3", 284.0));
        _vm = vm; _initialSingleViewAppearance = singleViewAppearance;
        // Each window takes a distinct owner epoch from a shared counter. Interlocked keeps the
        // value unique even if two windows are constructed concurrently.
        _windowOwnerEpoch = Interlocked.Increment(
            ref _nextWindowOwnerEpoch);
        _session = new StudioSession(vm);
        _root = BuildWorkspaceRoot();
        Content = _root;
        // The theme source is the main page found in the main window content, or that content
        // itself when no page is found. The root adopts its current theme and follows its later
        // theme changes.
        if (FindMainPage(App.MainWindow?.Content) is not FrameworkElement t)
            t = App.MainWindow?.Content as FrameworkElement;
        _themeSource = t;
        if (_themeSource != null)
        {
            _root.RequestedTheme = _themeSource.ActualTheme;
            _themeSource.ActualThemeChanged += MainThemeChanged;
        }
        // A dispatcher timer ticks every 200 ms from construction onward.
        _timer = DispatcherQueue.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(200);
        _timer.Tick += Tick; _timer.Start();
        KeyDown += OnWorkspaceKeyDown;
        if (App.MainWindow != null) App.MainWindow.Closed += MainClosed;
        // Preparation starts on Loaded rather than in the constructor. A repeated Loaded event
        // joins the running attempt instead of starting another one.
        _root.Loaded += async (_, _) =>
        {
            await StartOrJoinWorkspacePreparationAsync();
            UpdateSourceButtons();
        };
    }

    /// <summary>
    /// RunContinuationsAsynchronously stops awaiters from running inline inside the call that
    /// completes the task.
    /// </summary>
    private static TaskCompletionSource<bool>
        NewWorkspacePreparationCompletion() => new(
            TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Returns a completed true task once the workspace has started; otherwise it returns the
    /// current generation's task. A new completion is created when none is pending or the last one
    /// already finished, so a caller never receives a stale result. Only the caller that sets
    /// _workspacePreparationAttemptRunning launches an attempt; every other caller only awaits.
    /// </summary>
    private Task<bool> StartOrJoinWorkspacePreparationAsync()
    {
        TaskCompletionSource<bool> completion;
        bool startAttempt;
        lock (_workspacePreparationGate)
        {
            if (_started)
                return Task.FromResult(true);
            if (!_workspacePreparationPending
                || _workspacePreparation.Task.IsCompleted)
            {
                _workspacePreparation = NewWorkspacePreparationCompletion();
                _workspacePreparationPending = true;
            }
            completion = _workspacePreparation;
            startAttempt = !_workspacePreparationAttemptRunning;
            if (startAttempt)
                _workspacePreparationAttemptRunning = true;
        }

        // The completion belongs to this one preparation generation.  Close
        // or an inner lifecycle cancellation finishes the task without
        // restarting; route restoration registers later callers before
        // completing the previous pendency so none can both miss the result
        // and repeatedly rescan hardware/RTMP/virtual-camera error paths.
        if (startAttempt)
            _ = RunWorkspacePreparationAttemptAsync(completion);
        return completion.Task;
    }

    internal static SelvoNor.Views.MainPage? FindHostPage(
        DependencyObject? node) => FindMainPage(node) as SelvoNor.Views.MainPage;

    /// <summary>
    /// Yields 0 when the workspace is not current. A caller can store the result and later pass it
    /// to IsDirectorWorkspaceCurrent, which never treats 0 as current.
    /// </summary>
    private long CaptureDirectorWorkspaceEpoch()
    {
        long epoch = Volatile.Read(ref _workspaceLifecycleEpoch);
        return (IsDirectorWorkspaceCurrent(epoch)) ? epoch : 0;
    }

    /// <summary>
    /// An epoch is current when it is nonzero, the window is open, no single-link-only runtime is
    /// active, the view model is in Director mode, and the counter is unchanged. Example: capture
    /// 3, a demotion increments the counter to 4, and the check against 3 now fails.
    /// </summary>
    private bool IsDirectorWorkspaceCurrent(long epoch)
        => epoch != 0 && !_closed && !_singleLinkOnlyRuntime
           && _vm.IsDirectorMode
           && Volatile.Read(ref _workspaceLifecycleEpoch) == epoch;

    private long CaptureLinkWorkspaceEpoch(bool addToCurrentScene)
    {
        long epoch = _linkWorkspaceEpoch;
        return IsLinkWorkspaceCurrent(epoch, addToCurrentScene) ? epoch : 0;
    }

    /// <summary>
    /// addToCurrentScene is not consulted; the check compares only the epoch and the closed flag.
    /// </summary>
    private bool IsLinkWorkspaceCurrent(long epoch,
        bool addToCurrentScene) => epoch != 0 && !_closed
        && _linkWorkspaceEpoch == epoch;

    /// <summary>
    /// If the previous retirement already succeeded, it is replaced. Otherwise both tasks are
    /// joined, so an earlier task that is still running or has faulted stays part of what waiters
    /// see. The exact task passed in is returned unchanged.
    /// </summary>
    private Task TrackSourceRetirement(Task exactRetirement)
    {
        lock (_sourceRetirementGate)
        {
            _sourceRetirement = _sourceRetirement.IsCompletedSuccessfully
                ? exactRetirement
                : Task.WhenAll(_sourceRetirement, exactRetirement);
        }
        return exactRetirement;
    }

    /// <summary>
    /// Returns a snapshot taken under the lock. Awaiting it covers only the retirements tracked up
    /// to this call.
    /// </summary>
    private Task CaptureSourceRetirement()
    {
        lock (_sourceRetirementGate)
            return _sourceRetirement;
    }

    /// <summary>
    /// Primary ingest stays on unless the single-link-only runtime is active with no links and no
    /// single-view output owner.
    /// </summary>
    private void RefreshPrimaryIngest()
        => StudioSession.SetPrimaryIngest(
            !_singleLinkOnlyRuntime || _links.Count > 0
            || HasSingleViewOutputOwner());

    /// <summary>
    /// The flags and the epoch change first, so Director work already in flight finds itself stale;
    /// the busy flags then block UI actions. Director-only runtimes are retired within the
    /// deadline. The blocking checks run both before and after restoreSinglePrimary, because that
    /// await gives conditions time to change. Any false return or exception leaves completed false,
    /// and the finally block then reverts to Director and queues a restore.
    /// </summary>
    internal async Task<bool> DemoteToSingleLinkRuntimeAsync(
        Func<Task<bool>> restoreSinglePrimary)
    {
        // Refuses before any state is changed when a transition block is reported.
        if (GetSingleLinkRuntimeTransitionBlock(_vm) != default)
            return false;

        bool completed = false;
        bool restoreDirector = false;
        long restoreEpoch = 0;
        Task retirement = Task.CompletedTask;
        _singleLinkTransitionPending = true;
        _singleLinkOnlyRuntime = true;
        // The increment invalidates every epoch captured earlier. Setting the pending restore
        // epoch to 0 makes any restore already queued return early.
        Interlocked.Increment(ref _workspaceLifecycleEpoch);
        _pendingDirectorRestoreEpoch = 0;
        _microphoneCheckRevision++;
        _programReviewRevision++;
        _busy = _audioBusy = _cameraBusy = _replayBusy = true;
        UpdatePhoneControlScope();
        UpdateSourceButtons();
        UpdateProgramReplay();
        try
        {
            retirement = RetireDirectorOnlyRuntimesAsync();
            _directorOnlyRetirement = retirement;
            // If the deadline passes, WaitAsync throws a TimeoutException. The catch below logs it
            // and returns false, and the finally block then restores Director.
            await retirement.WaitAsync(AuxiliaryCleanupDeadline);
            if (StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(
                    CaptureSourceRetirement())
                || StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(
                    _retiringSession ?? Task.CompletedTask)
                || StudioCameraOwnership.HasAnyAuxiliary)
                return false;

            // A second SRT/RTMP path (or a Director output resumed by another
            // window) is a complete frame; stop device work and keep it lit.
            if (HasSingleViewOutputOwner())
                return false;

            if (!await restoreSinglePrimary())
                return false;
            if (StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(
                    CaptureSourceRetirement())
                || StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(
                    _retiringSession ?? Task.CompletedTask)
                || StudioCameraOwnership.HasAnyAuxiliary
                || HasSingleViewOutputOwner())
                return false;
            completed = true;
            RefreshPrimaryIngest();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex,
                "Single Link-only runtime transition failed");
            return false;
        }
        finally
        {
            _busy = _audioBusy = _cameraBusy = _replayBusy = false;
            _singleLinkTransitionPending = false;
            // On failure the single-link flag is cleared and a fresh epoch is taken. Epochs
            // captured during the attempt therefore stay stale, and the restore is bound to the
            // new epoch.
            if (!completed)
            {
                // Explicitly demote failure and process exit both restore a
                // Director source runtime that may have started while the
                // single primary source was still the full app.
                _singleLinkOnlyRuntime = false;
                restoreEpoch = Interlocked.Increment(ref _workspaceLifecycleEpoch);
                _pendingDirectorRestoreEpoch = restoreEpoch;
                restoreDirector = true;
            }
            RefreshSystemAudioState();
            UpdateProgramReplay();
            UpdateSourceButtons();
            // The restore waits for this attempt's retirement and for every tracked source
            // retirement before it re-creates inputs.
            if (restoreDirector)
                QueueDirectorRuntimeRestore(
                    restoreEpoch,
                    Task.WhenAll(retirement, CaptureSourceRetirement()));
        }
    }

    /// <summary>
    /// Gathers camera, desktop, window and video-file runtimes together with every key of the
    /// camera, desktop and video maps. The list is deduplicated and excludes link sources. ToArray
    /// materializes it first because the loop removes entries from those same maps.
    /// </summary>
    private async Task RetireDirectorOnlyRuntimesAsync()
    {
        var disposals = new List<Task>();
        foreach (int input in _runtimes.Where(pair => pair.Value.Kind
                    is StudioSourceKind.Camera or StudioSourceKind.Desktop
                    or StudioSourceKind.Window or StudioSourceKind.VideoFile)
                .Select(pair => pair.Key)
                .Concat(_cameras.Keys).Concat(_desktops.Keys)
                .Concat(_videos.Keys).Distinct()
                .Where(source => !_links.ContainsKey(source)).ToArray())
        {
            // Remove the native GPU routes synchronously before the first
            // await, matching the live-removal boundary that prevents an old
            // source from being re-retained in the merged off-screen layer.
            InvalidateSource(input);
            // Each source leaves its map before its disposal is queued. All disposals are awaited
            // together at the end, so one failure faults the task only after every disposal has
            // completed.
            if (_cameras.Remove(input, out StudioCameraSource camera))
                disposals.Add(camera.DisposeAsync().AsTask());
            if (_desktops.Remove(input, out StudioDesktopSource desktop))
                disposals.Add(desktop.DisposeAsync().AsTask());
            if (_videos.Remove(input, out StudioVideoFileSource video))
                disposals.Add(video.DisposeAsync().AsTask());
            _desktopNames.Remove(input);
        }
        // Called only when the desktop map is empty after the removals.
        if (_desktops.Count == 0)
            RestoreOwnCaptureWindows();

        // The microphone and system-sound fields are cleared before their disposal is queued, so
        // code that reads those fields afterwards finds null.
        if (_microphone is { } microphone)
        {
            _microphone = null;
            disposals.Add(microphone.DisposeAsync().AsTask());
            _microphoneState.Text = T("");
        }
        if (_systemSound is { } systemSound)
        {
            _systemSound = null;
            disposals.Add(systemSound.DisposeAsync().AsTask());
        }
        _session.SetMonitorRoutesActive(programActive: false,
            presentationActive: false);
        // When nothing was queued for disposal, the method completes without awaiting.
        if (disposals.Count != 0)
            await Task.WhenAll(disposals);
    }

    /// <summary>
    /// Queues work only when the epoch is nonzero, still pending and the window is open. Without an
    /// explicit task, it waits on _directorOnlyRetirement. If the dispatcher rejects the work item,
    /// the pending epoch is cleared.
    /// </summary>
    private void QueueDirectorRuntimeRestore(long epoch,
        Task? exactRetirement = null)
    {
        if (epoch == 0 || _pendingDirectorRestoreEpoch != epoch
            || _closed)
            return;
        Task retirement = exactRetirement ?? _directorOnlyRetirement;
        if (!DispatcherQueue.TryEnqueue(async () =>
            await RestoreDirectorOnlyRuntimesOnceAsync(epoch, retirement)))
            _pendingDirectorRestoreEpoch = 0;
    }

    /// <summary>
    /// Runs at most once per epoch: the pending epoch is cleared before the first await, so a
    /// second queued call returns early. The early return when not started happens before that
    /// clear, so the pending epoch is kept for a later call.
    /// </summary>
    private async Task RestoreDirectorOnlyRuntimesOnceAsync(long epoch,
        Task exactRetirement)
    {
        if (_pendingDirectorRestoreEpoch != epoch
            || !IsDirectorWorkspaceCurrent(epoch))
            return;
        if (!_started)
            return;

        _pendingDirectorRestoreEpoch = 0;
        try
        {
            await exactRetirement.WaitAsync(AuxiliaryCleanupDeadline);
            if (!IsDirectorWorkspaceCurrent(epoch))
                return;
            // When busy or a picker is open, restoration gives up with a status message. The
            // pending epoch is already cleared, so no automatic retry follows.
            if (_busy || _audioBusy || _pickerOpen)
            {
                _draftStatus.Text = T(
                    "s_338583fd48");
                return;
            }

            // _busy is held across RestoreKnownDraftInputsAsync and released in finally, even when
            // restoration throws.
            _busy = true;
            bool restored;
            try
            {
                restored = await RestoreKnownDraftInputsAsync();
            }
            finally
            {
                _busy = false;
            }
            // Skips the redraw and the route update when a transition happened while restoration
            // was running.
            if (!IsDirectorWorkspaceCurrent(epoch))
                return;
            RefreshDraft();
            UpdateMonitorRoutes();
            if (!restored)
                _draftStatus.Text = T(
                    "s_338583fd48");
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex,
                "Director source restoration after Single View failed");
            if (IsDirectorWorkspaceCurrent(epoch))
                _draftStatus.Text = T("");
        }
    }

}

using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Windows.Storage;
using Windows.UI;
using WinRT;
using static SelvoNor.Helpers.StateBrushes;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    internal static async Task<bool> FinishBeforeApplicationCloseAsync()
    {
        Volatile.Write(ref _applicationClosing, 1);
        try
        {
            var window = _current;
            if (window is not null && !window._closed)
            {
                var stops = Task.WhenAll(
                    window._session.StopRecordingAsync(wait: false),
                    window._session.StopLiveAsync(),
                    window._session.StopVirtualCameraAsync(),
                    window._session.FinishReplayBeforeCloseAsync());
                try { await stops.WaitAsync(TimeSpan.FromSeconds(6)); }
                catch (Exception exception) when (StudioOutputShutdownPolicy.OnlyEncoderRetirementFailed(
                    stops.Exception, exception))
                {
                    SelvoNor.Helpers.Logger.Error(
                        "Studio", exception,
                        "Program encoder retirement was deferred to full workspace shutdown");
                }
            }
            await StudioReplayLifetime.WaitForCompletionAsync(
                TimeSpan.FromSeconds(5));

            var finished = await StudioRecordingLifetime.WaitForCompletionAsync(TimeSpan.FromSeconds(5));
            if (!finished && window is not null && !window._closed)
                window._recordStatus.Text = "保存を確認しています。アプリケーションを開いたままお待ちください。";
            if (finished && window is not null)
            {
                var cleanup = window.CloseWorkspaceAsync();
                try { await cleanup.WaitAsync(AuxiliaryCleanupDeadline); }
                catch (TimeoutException)
                {
                    SelvoNor.Helpers.Logger.Log(
                        "Studio",
                        $"Director auxiliary cleanup exceeded {AuxiliaryCleanupDeadline.TotalSeconds:F0}s; " +
                        "the exact workspace task remains observed while application close continues");
                    ObserveWorkspaceCleanup(cleanup);
                }
                catch (Exception exception) { SelvoNor.Helpers.Logger.Error("Studio", exception, "Director workspace shutdown failed during application close"); }
            }
            return finished;
        }
        catch
        {
            _ = StudioRecordingLifetime.CanStart;
            var window = _current;
            if (window is not null && !window._closed)
                window._recordStatus.Text = "終了処理を完了できませんでした。切り替え、録画、配信と関連リソースを確認してください。";
            return false;
        }
    }

    private static void ObserveWorkspaceCleanup(Task cleanup)
    {
        if (cleanup.IsCompletedSuccessfully) return;
        _ = ObserveWorkspaceCleanupCoreAsync(cleanup);
    }

    private static async Task ObserveWorkspaceCleanupCoreAsync(Task cleanup)
    {
        try { await cleanup.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            SelvoNor.Helpers.Logger.Error(
                "Studio", exception,
                "Director auxiliary cleanup failed after close deadline");
        }
    }

    private StudioWindow(MainViewModel vm,
        StudioSingleViewAppearance singleViewAppearance)
    {
        _panel = new SwapChainPanel { Width = 1920, Height = 1080 };
        _status = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _previewStatus = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _recordStatus = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _endpoint = new TextBox { Header = "RTMP / RTMPS", PlaceholderText = "rtmps://server/app" };
        _key = new PasswordBox();
        _fps = new ComboBox { ItemsSource = new[] { "24 FPS", "25 FPS", "30 FPS", "50 FPS", "60 FPS" }, SelectedIndex = 2 }; _resolution = new ComboBox { ItemsSource = new[] { "540p", "720p", "1080p" }, SelectedIndex = 2 };
        _bitrate = new ComboBox { ItemsSource = BitrateChoices, SelectedIndex = 4 }; _cameraPicker = new ComboBox { DisplayMemberPath = nameof(CameraChoice.Name), MinWidth = 180, MaxWidth = 300 };
        _layers = new StackPanel { Spacing = 2 }; _cameras = new(); _epochs = new(); _occupied = new();
        _closeGate = new object();
        _directorOnlyRetirement = Task.CompletedTask;
        _sourceRetirementGate = new object();
        _sourceRetirement = Task.CompletedTask;
        _workspaceLifecycleEpoch = 1;
        _linkWorkspaceEpoch = 1;
        _workspacePreparationGate = new();
        _workspacePreparationPending = true;
        _workspacePreparation = NewWorkspacePreparationCompletion();
        _scene = new(); _editCanvas = new Canvas { Width = 1920, Height = 1080 }; _draftStatus = new TextBlock { TextWrapping = TextWrapping.Wrap }; _runtimes = new(); _appliedEpochs = new();
        _sourceMixer = new(StringComparer.Ordinal);
        _sourceHealth = new();
        _lastDirectorApplyFailureCode = "none";
        _keepAspect = true; _previewPresented = true; _selectedPictureLabel = new TextBlock { FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis };
        _canvasCursors = new Dictionary<InputSystemCursorShape, InputCursor>();
        _sourceDragFormat = "ElreRio.SourceOrder." + Guid.NewGuid().ToString("N");
        _mixerGains = Enumerable.Repeat(1f, 10).ToArray();
        _mixerMutes = new bool[10];
        _audioMeters = new TextBlock();
        _imageSnapshots = new();
        _mixerListens = new bool?[10];
        _sourceListens = new();
        _trackMeters = new();
        _audioMixerRows = new StackPanel { Spacing = 6, Orientation = Orientation.Vertical };
        _microphoneState = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12 };
        _audioEndpointNames = new(StringComparer.OrdinalIgnoreCase);
        _pictureLutPayloads = new(StringComparer.Ordinal);
        _pictureBeauty = new();
        _pictureTools = new();
        _resourcePressureReplayStop = new();
        _audioChannelOrder = new();
        _audioChannelAvailability = new();
        _mixerControls = new();
        _scenePersistence = new();
        _collectionHistory = new();
        _sceneButtons = new Grid { ColumnSpacing = 6, RowSpacing = 6 };
        _quotaStatus = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12 };
        _sceneName = new TextBox { MaxLength = 64 };
        _automaticScenePersistenceAllowed = true;
        _singleLinkRouteGate = new SemaphoreSlim(1, 1);
        _desktops = new(); _desktopNames = new();
        _captureAffinities = new();
        _linkStatus = new(); _links = new(); _linkOwners = new(); _reservedLinkSlots = new(); _linkEndpoints = new(); _linkDirectoryIdentities = new(); _linkTransportDescriptors = new(); _linkReconnectRequiresScan = new();
        _linkConnection = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _videos = new();
        _videoState = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _outputSpecs = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
        _recordDirectoryLabel = new TextBlock { FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis };
        _encodedRate = new();
        _outputBadge = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _liveFeedback = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, FontSize = 11, Visibility = Visibility.Collapsed };
        _separateAudioCheck = new CheckBox { Content = "音声も完成ファイルを作成する" };
        _sceneQuick = new ComboBox { MinWidth = 130, MaxWidth = 260, DisplayMemberPath = nameof(SelvoNor.Models.StudioScene.Name) }; _appliedSceneName = "シーン 1";
        _dock = new Grid { ColumnSpacing = 12 }; _dockPanels = new(); _dockHeight = StudioWorkspaceSizing.ClampDesiredDockHeight(SelvoNor.Helpers.AppSettings.Instance.Get("Studio.Dock.Height.v3", 284d));
        _vm = vm;
        _initialSingleViewAppearance = singleViewAppearance;
        _windowOwnerEpoch = Interlocked.Increment(ref _nextWindowOwnerEpoch);
        _sessionOwnerEpoch = 1;
        _session = new StudioSession(vm);
        _root = BuildWorkspaceRoot();
        Content = _root;
        // Match the app's own dark/light token set. Do not follow Windows'
        // app-mode separately from the redesigned host.
        _themeSource = FindMainPage(App.MainWindow?.Content) ?? (App.MainWindow?.Content as FrameworkElement);
        if (_themeSource != null)
        {
            _root.RequestedTheme = _themeSource.ActualTheme;
            _themeSource.ActualThemeChanged += MainThemeChanged;
        }
        _timer = DispatcherQueue.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(200);
        _timer.Tick += Tick;
        _timer.Start();
        if (App.MainWindow is not null) App.MainWindow.Closed += MainClosed;
        _root.Loaded += async (_, _) =>
        {
            // The workspace is interactive as soon as the surface exists;
            // preparation continues in the background.
            await StartOrJoinWorkspacePreparationAsync();
            UpdateSourceButtons();
        };
    }

    private static TaskCompletionSource<bool> NewWorkspacePreparationCompletion() =>
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    private Task<bool> StartOrJoinWorkspacePreparationAsync()
    {
        TaskCompletionSource<bool> owned;
        bool startAttempt;
        lock (_workspacePreparationGate)
        {
            if (_started)
                return Task.FromResult(true);
            if (!_workspacePreparationPending || _workspacePreparation.Task.IsCompleted)
            {
                _workspacePreparation = NewWorkspacePreparationCompletion();
                _workspacePreparationPending = true;
            }
            owned = _workspacePreparation;
            startAttempt = !_workspacePreparationAttemptRunning;
            if (startAttempt)
                _workspacePreparationAttemptRunning = true;
        }

        // Joining callers share the running attempt; only one attempt starts.
        if (startAttempt)
            _ = RunWorkspacePreparationAttemptAsync(owned);
        return owned.Task;
    }

    private async Task RunWorkspacePreparationAttemptAsync(TaskCompletionSource<bool> completion)
    {
        try
        {
            if (_previewFailed)
                await RetryProgramAsync();
            else
                await PrepareAsync();
            if (_started)
                await EnumerateCamerasAsync();
        }
        catch (Exception exception)
        {
            SelvoNor.Helpers.Logger.Error(
                "Studio",
                new InvalidOperationException(exception.GetType().Name),
                "Background Link workspace preparation attempt failed");
        }
        finally
        {
            var ready = _started;
            lock (_workspacePreparationGate)
                if (ReferenceEquals(_workspacePreparation, completion))
                {
                    _workspacePreparationPending = false;
                    _workspacePreparationAttemptRunning = false;
                }
            completion.TrySetResult(ready);
            UpdateSourceButtons();
        }
    }

    internal static MainPage? FindHostPage(DependencyObject node) =>
        FindMainPage(node) as MainPage;

    private bool HasSingleViewOutputOwner() =>
        Volatile.Read(ref _singleLinkRecordingStartLease) is not null ||
        _session.HasEncodedOutputs ||
        _session.HasVirtualCamera ||
        _session.HasNativeOutputOwnership ||
        _session.ReplaySaving ||
        _session.ProgramHighlightsEnabled ||
        _programHighlightStarting != 0 ||
        Volatile.Read(ref _replayStartingEpoch) != 0 ||
        _session.RecordState == "finalizing";

    private long CaptureDirectorWorkspaceEpoch()
    {
        var epoch = Volatile.Read(ref _workspaceLifecycleEpoch);
        return IsDirectorWorkspaceCurrent(epoch) ? epoch : 0;
    }

    private bool IsDirectorWorkspaceCurrent(long epoch) =>
        epoch != 0 && !_closed && !_singleLinkOnlyRuntime && _vm.IsDirectorMode &&
        Volatile.Read(ref _workspaceLifecycleEpoch) == epoch;

    private long CaptureLinkWorkspaceEpoch(bool addToCurrentScene)
    {
        var epoch = _linkWorkspaceEpoch;
        return IsLinkWorkspaceCurrent(epoch, addToCurrentScene) ? epoch : 0;
    }

    private bool IsLinkWorkspaceCurrent(long epoch, bool addToCurrentScene) =>
        epoch != 0 && !_closed && _linkWorkspaceEpoch == epoch;

    private Task TrackSourceRetirement(Task exactRetirement)
    {
        lock (_sourceRetirementGate)
            _sourceRetirement = _sourceRetirement.IsCompletedSuccessfully
                ? exactRetirement
                : Task.WhenAll(_sourceRetirement, exactRetirement);
        return exactRetirement;
    }

    private Task CaptureSourceRetirement()
    {
        lock (_sourceRetirementGate) return _sourceRetirement;
    }

    private void RefreshPrimaryIngest() =>
        StudioSession.SetPrimaryIngest(!_singleLinkOnlyRuntime || _links.Count > 0 || HasSingleViewOutputOwner());

    internal void EnterDirectorRuntime()
    {
        if (_closed) return;
        StudioSession.SetPrimaryIngest(true);
        if (_singleLinkOnlyRuntime)
        {
            _singleLinkOnlyRuntime = false;
            var epoch = Interlocked.Increment(ref _workspaceLifecycleEpoch);
            _pendingDirectorRestoreEpoch = epoch;
            QueueDirectorRuntimeRestore(epoch);
        }
        if (_directorInitialized && AdoptCurrentPrimaryLinkInDraft(false))
            RefreshDraft(true);
        ResumeCurrentView();
        UpdateMonitorRoutes();
    }

    internal async Task<bool> DemoteToSingleLinkRuntimeAsync(
        Func<Task<bool>> restoreSinglePrimary)
    {
        if (GetSingleLinkRuntimeTransitionBlock(_vm) != SingleLinkRuntimeTransitionBlock.None) return false;
        var completed = false;
        var restoreDirector = false;
        long restoreEpoch = 0;
        Task retirement = Task.CompletedTask;
        _singleLinkTransitionPending = true;
        _singleLinkOnlyRuntime = true;
        Interlocked.Increment(ref _workspaceLifecycleEpoch);
        _pendingDirectorRestoreEpoch = 0;
        _microphoneCheckRevision++;
        _programReviewRevision++;
        // Claim the shared source owner synchronously on the Studio thread
        // before the asynchronous retirement gap. Startup and this transition
        // therefore have a mutually exclusive ownership claim; failed entry
        // restores Director runtimes against the latest runtime epoch.
        _busy = _audioBusy = _cameraBusy = _replayBusy = true;
        UpdatePhoneControlScope();
        UpdateSourceButtons();
        UpdateProgramReplay();
        try
        {
            retirement = RetireDirectorOnlyRuntimesAsync();
            _directorOnlyRetirement = retirement;
            await retirement.WaitAsync(AuxiliaryCleanupDeadline);
            if (StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(
                    CaptureSourceRetirement()) ||
                StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(
                    _retiringSession ?? Task.CompletedTask) ||
                StudioCameraOwnership.HasAnyAuxiliary)
                return false;
            if (HasSingleViewOutputOwner()) return false;
            if (!await restoreSinglePrimary().ConfigureAwait(true)) return false;
            if (StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(
                    CaptureSourceRetirement()) ||
                StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(
                    _retiringSession ?? Task.CompletedTask) ||
                StudioCameraOwnership.HasAnyAuxiliary || HasSingleViewOutputOwner()) return false;
            completed = true;
            RefreshPrimaryIngest();
            return true;
        }
        catch (Exception exception)
        {
            SelvoNor.Helpers.Logger.Error(
                "Studio", exception, "Single Link-only runtime transition failed");
            return false;
        }
        finally
        {
            _busy = _audioBusy = _cameraBusy = _replayBusy = false;
            _singleLinkTransitionPending = false;
            if (!completed)
            {
                _singleLinkOnlyRuntime = false;
                restoreEpoch = Interlocked.Increment(ref _workspaceLifecycleEpoch);
                _pendingDirectorRestoreEpoch = restoreEpoch;
                restoreDirector = true;
            }
            RefreshSystemAudioState();
            UpdateProgramReplay();
            UpdateSourceButtons();
            if (restoreDirector)
                QueueDirectorRuntimeRestore(
                    restoreEpoch, Task.WhenAll(retirement, CaptureSourceRetirement()));
        }
    }

    private async Task RetireDirectorOnlyRuntimesAsync()
    {
        var retirements = new List<Task>();
        // Link sources are exempt and stay alive.
        foreach (var source in _runtimes.Where(static pair => pair.Value.Kind is
                     StudioSourceKind.Camera or StudioSourceKind.Desktop or
                     StudioSourceKind.Window or StudioSourceKind.VideoFile).Select(pair => pair.Key)
                     .Concat(_cameras.Keys).Concat(_desktops.Keys)
                     .Concat(_videos.Keys).Distinct().Where(source => !_links.ContainsKey(source)).ToArray())
        {
            InvalidateSource(source);
            if (_cameras.Remove(source, out var camera)) retirements.Add(camera.DisposeAsync().AsTask());
            if (_desktops.Remove(source, out var desktop)) retirements.Add(desktop.DisposeAsync().AsTask());
            if (_videos.Remove(source, out var video)) retirements.Add(video.DisposeAsync().AsTask());
            _desktopNames.Remove(source);
        }
        if (_desktops.Count == 0) RestoreOwnCaptureWindows();
        if (_microphone is { } microphone)
        {
            _microphone = null;
            retirements.Add(microphone.DisposeAsync().AsTask());
            _microphoneState.Text = "マイクを準備中";
        }
        if (_systemSound is { } systemSound)
        {
            _systemSound = null;
            retirements.Add(systemSound.DisposeAsync().AsTask());
        }
        _session.SetMonitorRoutesActive(false, false);
        if (retirements.Count != 0) await Task.WhenAll(retirements);
    }

    private void QueueDirectorRuntimeRestore(long epoch, Task? exactRetirement = null)
    {
        if (epoch == 0 || _pendingDirectorRestoreEpoch != epoch || _closed)
            return;
        var retirement = exactRetirement ?? _directorOnlyRetirement;
        if (!DispatcherQueue.TryEnqueue(async () =>
            await RestoreDirectorOnlyRuntimesOnceAsync(epoch, retirement)))
            _pendingDirectorRestoreEpoch = 0;
    }

    private async Task RestoreDirectorOnlyRuntimesOnceAsync(long epoch, Task exactRetirement)
    {
        if (_pendingDirectorRestoreEpoch != epoch ||
            !IsDirectorWorkspaceCurrent(epoch)) return;
        if (!_started) return;
        // Consume the requested restoration exactly once. A runtime operation
        // must not queue an unbounded retry loop, and the recorded retirement
        // task is the exact handoff point for source restoration.
        _pendingDirectorRestoreEpoch = 0;
        try
        {
            await exactRetirement.WaitAsync(AuxiliaryCleanupDeadline);
            if (!IsDirectorWorkspaceCurrent(epoch) || _busy || _audioBusy ||
                _pickerOpen) return;
            _busy = true;
            bool restored;
            try { restored = await RestoreKnownDraftInputsAsync(); }
            finally { _busy = false; }
            if (!IsDirectorWorkspaceCurrent(epoch)) return;
            RefreshDraft(selected: false);
            UpdateMonitorRoutes();
            if (!restored)
                _draftStatus.Text = "入力を復帰できませんでした。入力更新を実行してください。";
        }
        catch (Exception exception)
        {
            SelvoNor.Helpers.Logger.Error(
                "Studio", exception,
                "Director source restoration after Single View failed");
            if (IsDirectorWorkspaceCurrent(epoch))
                _draftStatus.Text = "入力を元に戻していません。入力更新を実行してください。";
        }
    }

    private static FrameworkElement? FindMainPage(DependencyObject? node)
    {
        if (node is null) return null;
        if (node is MainPage page) return page;
        for (var index = 0; index < VisualTreeHelper.GetChildrenCount(node); index++)
        {
            var found = FindMainPage(VisualTreeHelper.GetChild(node, index));
            if (found is not null) return found;
        }
        return null;
    }

    private void MainThemeChanged(FrameworkElement sender, object args) =>
        _root.RequestedTheme = sender.ActualTheme;

    private async void MainClosed(object sender, WindowEventArgs e)
    {
        try { await CloseWorkspaceAsync(); }
        catch (Exception exception) { SelvoNor.Helpers.Logger.Error("Studio", exception, "Director workspace shutdown failed after window close"); }
    }
}

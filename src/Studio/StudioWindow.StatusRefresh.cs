/*
 * Runs the Studio window's periodic status refresh and its teardown, and builds the director
 * toolbar and audio mixer. Tick runs on a dispatcher timer. It reconciles admission and refreshes
 * health and output state. Then, depending on the closed, started and busy flags, it either
 * returns early or queues persistence, updates meters and labels, clears stale sources and starts
 * stop paths on failures. CloseWorkspaceCoreAsync stops that timer first, detaches handlers,
 * disposes the audio inputs, session and sources concurrently, and then clears the source maps.
 * ConfigureMixer and InitializeDirectorScene keep gains and mutes in _mixerGains and _mixerMutes
 * and push them to native code only once the session has started.
 */
namespace SelvoNor.Studio;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

/// <summary>Status refresh, shutdown, director toolbar and mixer for the Studio window.</summary>
internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// Timer callback whose step order matters: the retry button and the recovery flag update on
    /// every tick, even when the window is closed or not started. Branches that start a
    /// virtual-camera toggle, a stop or a recovery report return at once, so the remaining labels
    /// are not refreshed on that tick.
    /// </summary>
    private void Tick(DispatcherQueueTimer sender, object args)
    {
        if (!_closed && _started) _pictureBeauty.ReconcileAdmission();
        UpdateRetryProgramButton();
        // Resets the reported flag once recovery is no longer required, so a later recovery
        // requirement starts from an unreported state.
        if (!_session.EncoderRecoveryRequired) _encoderRecoveryReported = false;
        if (_closed || !_started)
        {
            // Before start or after close, no statistics are read; health is updated with default
            // statistics marked as unavailable.
            UpdateProgramHealth(false, default);
            RefreshOutputState();
            if (_session.EncoderRecoveryRequired) ShowEncoderRecoveryRequired(null, "status-refresh");
            return;
        }
        // The availability flag is passed along with stats so UpdateProgramHealth can tell real
        // figures from an empty result.
        bool statisticsAvailable = _session.TryStatisticsV2(out var stats);
        UpdateProgramHealth(statisticsAvailable, stats);
        RefreshOutputState();
        // While _busy is set, only health, output state and encoder recovery are handled;
        // persistence and control updates wait for a later tick.
        if (_busy)
        {
            if (_session.EncoderRecoveryRequired) ShowEncoderRecoveryRequired(null, "status-refresh");
            return;
        }
        // With no presented preview and no output activity, only audio persistence work runs, and
        // only when no encoder recovery is pending.
        if (!_previewPresented && !HasOutputActivity)
        {
            if (_session.EncoderRecoveryRequired) { ShowEncoderRecoveryRequired(null, "status-refresh"); return; }
            QueueAudioPersistence();
            UpdateAudioSaveRetry();
            return;
        }
        if (_session.EncoderRecoveryRequired) { ShowEncoderRecoveryRequired(null, "status-refresh"); return; }
        QueueIdleSynchronization();
        QueueAudioPersistence();
        UpdateAudioSaveRetry();
        UpdateQualityControls();
        RefreshVirtualCamera();
        if (_session.VirtualCameraFailed) { ToggleVirtualCameraAsync(); return; }
        if (_liveStopPending) { StopLiveAsync(); return; }
        if (_recordStopPending) { StopRecordingAsync(false); return; }
        // Any exception thrown by the refresh below is turned into a stop with error, so a failing
        // update does not escape the timer callback.
        try
        {
            UpdateMixerMeters();
            UpdateOutputSpecifications(stats);
            UpdateVideoControls();
            UpdateProgramReplay();
            _vm.StudioProgramHasRecording = _session.HasRecording;
            // Each peak is capped at 1 before percent formatting, so a peak of 1.3 shows as 100%.
            _audioMeters.Text = $"{T("")}: {Math.Min(1f, StudioNative.cc_studio_audio_peak(0)):P0} · {T("")}: {Math.Min(1f, StudioNative.cc_studio_audio_peak(1)):P0}\n{T("s_8913051abf")}: {Math.Min(1f, StudioNative.cc_studio_audio_peak(9)):P0}";
            // Quota status and source buttons are rebuilt only when VisualLimit differs from
            // _lastVisualLimit; this method never assigns _lastVisualLimit itself.
            if (_lastVisualLimit != VisualLimit)
            {
                UpdateQuotaStatus();
                UpdateSourceButtons();
            }
            if (_session.AudioError != null) _audioMeters.Text += "\n" + T("s_976e035717");
            // Failed microphone or system sound inputs are disposed without awaiting; _audioBusy
            // keeps a later tick from starting a second disposal while one is running.
            if (!_audioBusy && (_microphone?.Error != null || _systemSound?.Error != null)) _ = StopFailedAudioInputsAsync();
            var primary = _session.PrimaryHealth();
            // Converts the monotonic gap in 100 ns units to milliseconds by dividing by 10000, so
            // a gap of 5,000,000 units gives 500 ms. A zero arrival means no frame yet and maps to
            // long.MaxValue. A negative gap clamps to 0.
            long sinceArrival = primary.LastArrival100ns == 0 ? long.MaxValue : Math.Max(0, (StudioSession.Monotonic100ns() - primary.LastArrival100ns) / 10000);
            // The last line of the text shows one of two labels, chosen by whether a primary frame
            // arrived within the last 800 ms.
            _previewStatus.Text = $"{T("")}: {primary.Uploaded} / {primary.Offered} · {T("")}: {primary.Rejected} · {primary.Width}×{primary.Height} · {T("s_7705435541")}: {stats.Presented}\n{T("")}: {_session.PrimaryIncoming} · {T("")}: {StudioSession.BitmapFallbacks}\n"
                + (sinceArrival <= 800 ? T("") : T(""));
            // Cameras that have delivered at least one frame but none for over 800 ms of
            // TickCount64 time have their source cleared under the current epoch; cameras with
            // LastFrame 0 are skipped.
            foreach (var (source, camera) in _cameras)
                if (camera.LastFrame != 0 && Environment.TickCount64 - camera.LastFrame > 800)
                    StudioNative.cc_studio_clear_source(source, _epochs[source]);
            // Desktop captures whose status state is 2 or 3 are cleared, but only when an epoch is
            // recorded for their source.
            foreach (var (source, desktop) in _desktops)
                if (desktop.Status().State is 2 or 3 && _epochs.TryGetValue(source, out var epoch))
                    StudioNative.cc_studio_clear_source(source, epoch);
            // A source seen for the first time also counts as a change. Layer rows are rebuilt
            // only when some availability changed, and not while _dragging is set.
            bool healthChanged = false;
            foreach (var layer in _scene.Draft.Layers)
            {
                bool unavailable = SourceUnavailable(layer);
                if (!_sourceHealth.TryGetValue(layer.Source, out var known) || known != unavailable)
                {
                    _sourceHealth[layer.Source] = unavailable;
                    healthChanged = true;
                }
            }
            if (healthChanged && !_dragging) BuildLayerRows();
            // A packet error, or a stalled or faulted encoder while encoded outputs exist, starts
            // a stop with error, but only while _reportedError is false.
            if (!_reportedError && (_session.PacketError != null ||
                (_session.HasProgramEncodedOutputs && _encoderHealth.State is StudioOutputHealthState.Stalled or StudioOutputHealthState.Faulted)))
            {
                _ = StopWithErrorAsync();
                return;
            }
            if (_session.LiveState == "failed") { StopLiveAsync(); return; }
            // _reportedRecordError is set before stopping, so the same failed recording does not
            // start another stop on later ticks.
            if (!_reportedRecordError && _session.HasRecording && _session.RecordState == "failed")
            {
                _reportedRecordError = true;
                StopRecordingAsync(true);
                return;
            }
            // Because && binds tighter than ||, the live branch needs both a non-stopped live
            // state and StudioRecordingLifetime.CanStart. Output offering and entry permission are
            // required in every case.
            _recordStart.IsEnabled = CanOfferNewOutput && (_session.CanStartRecording || _session.LiveState != "stopped" && StudioRecordingLifetime.CanStart) && _vm.StudioCanEnter;
            _recordStop.IsEnabled = _session.HasRecording;
            // The live start button is recomputed only while live is stopped; during a live
            // session its enabled state is left unchanged here.
            if (_session.LiveState == "stopped")
                _start.IsEnabled = CanOfferNewOutput && _vm.StudioCanEnter && (_session.CanStartLive || _session.HasRecording);
            ToolTipService.SetToolTip(_start, !_session.CanStartLive ? L10n.L("windows/tiers/concurrent_unavailable") : null);
            ToolTipService.SetToolTip(_recordStart, !_session.CanStartRecording && _session.LiveState != "stopped" ? L10n.L("windows/tiers/concurrent_unavailable") : null);
            if (_session.RecordState != "stopped")
                _recordStatus.Text = $"{_session.RecordState} · H.264: {_session.RecordedVideo} · AAC: {_session.RecordedAudio}";
            // The summary refreshes on every fifth tick that reaches this line; ticks that
            // returned earlier do not advance _ticks.
            if (++_ticks % 5 == 0)
                _status.Text = $"{T("s_a024824189")}: {PreviewHealthLabel()} · {stats.Presented} · H.264: {stats.VideoEncoded} · AAC: {stats.AudioEncoded}\n{_session.LiveState} · {T("s_60875a7148")}: {OutputHealthLabel(_encoderHealth.State)} · {T("")}: {_session.PacketsSent} · {T("")}: {_session.NetworkDropped}";
        }
        catch
        {
            _ = StopWithErrorAsync();
        }
    }

    /// <summary>
    /// The timer stops first, so Tick cannot run against objects that are being disposed. The key
    /// and endpoint fields are emptied, and the static _current is cleared only when it still
    /// refers to this window.
    /// </summary>
    private async Task CloseWorkspaceCoreAsync()
    {
        _timer.Stop();
        _pictureBeauty.Dispose();
        _key.Password = "";
        _endpoint.Text = "";
        _singleLinkPresentationPending = _singleLinkPresentationVisible = false;
        _singleLinkRoute = null;
        _vm.SetSingleLinkProgramAudioOwned(false);
        ProtectedCursor = null;
        foreach (var cursor in _canvasCursors.Values) cursor.Dispose();
        _canvasCursors.Clear();
        if (_themeSource != null)
        {
            _themeSource.ActualThemeChanged -= MainThemeChanged;
            _themeSource = null;
        }
        if (App.MainWindow != null) App.MainWindow.Closed -= MainClosed;
        if (ReferenceEquals(_current, this)) _current = null;
        // Every source with an epoch is invalidated before disposal; the keys are copied first so
        // the loop is unaffected by changes to _epochs.
        foreach (int source in _epochs.Keys.ToArray()) InvalidateSource(source);
        // Each disposal is started before anything is awaited, and each field is nulled right
        // after its start, so microphone, system sound, session and source disposals run
        // concurrently.
        Task microphoneDisposal = _microphone?.DisposeAsync().AsTask() ?? Task.CompletedTask;
        _microphone = null;
        Task systemSoundDisposal = _systemSound?.DisposeAsync().AsTask() ?? Task.CompletedTask;
        _systemSound = null;
        Task sessionDisposal = _session.DisposeAsync().AsTask();
        Task[] sourceDisposals = _occupied.ToArray().Select(source => DisposeSourceAsync(source, true)).ToArray();
        // The finally block clears the source maps and restores capture windows even if a disposal
        // throws; that exception still propagates, and the closing log line is then skipped.
        try
        {
            await Task.WhenAll(sourceDisposals.Append(microphoneDisposal).Append(systemSoundDisposal).Append(sessionDisposal));
        }
        finally
        {
            _cameras.Clear();
            _desktops.Clear();
            _links.Clear();
            _linkDirectoryIdentities.Clear();
            _runtimes.Clear();
            RestoreOwnCaptureWindows();
        }
        Logger.Log("Studio", "Studio closed; capture session retained");
    }

    /// <summary>
    /// Disposes only the inputs that report an error. Each field is nulled before its disposal is
    /// awaited, so Tick sees the input gone at once. _audioBusy guards against re-entry and is
    /// cleared in finally, after which the system audio state is refreshed.
    /// </summary>
    private async Task StopFailedAudioInputsAsync()
    {
        if (_audioBusy || _closed) return;
        _audioBusy = true;
        try
        {
            if (_microphone?.Error != null)
            {
                var microphone = _microphone;
                _microphone = null;
                await microphone.DisposeAsync();
            }
            if (_systemSound?.Error != null)
            {
                var systemSound = _systemSound;
                _systemSound = null;
                await systemSound.DisposeAsync();
            }
            _draftStatus.Text = T("");
        }
        finally
        {
            _audioBusy = false;
            RefreshSystemAudioState();
        }
    }

    /// <summary>
    /// The draft surface is fixed at 1920×1080. _editCanvas is added after _panel, so it renders
    /// above it in the Grid.
    /// </summary>
    private Grid BuildDraftSurface()
    {
        var surface = new Grid { Width = 1920, Height = 1080 };
        surface.Children.Add(_panel);
        surface.Children.Add(_editCanvas);
        return surface;
    }

    /// <summary>
    /// Builds a four-column bar: modes and templates use auto width, the picture tools scroller
    /// fills the star column, and the trailing undo, redo, apply, more and dock buttons use auto
    /// width. The mixer is built last, into its own panel.
    /// </summary>
    private void BuildDirectorControls(StackPanel controls, StackPanel mixerControls)
    {
        var bar = new Grid { ColumnSpacing = 6, MinHeight = 34 };
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var modes = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        var editPicture = new ToggleButton { Content = T("s_647198fd62"), IsChecked = true, MinWidth = 0, Padding = new Thickness(8, 3, 8, 3) };
        _editPictureButton = editPicture;
        editPicture.Click += (_, _) => ShowEditPicture();
        modes.Children.Add(editPicture);
        AutomationProperties.SetAutomationId(editPicture, "StudioEditDraft");
        var previewPicture = new ToggleButton { Content = T("s_c26b261650"), MinWidth = 0, Padding = new Thickness(8, 3, 8, 3) };
        _previewPictureButton = previewPicture;
        AutomationProperties.SetAutomationId(previewPicture, "StudioPreviewProgram");
        previewPicture.Click += (_, _) => ShowPreviewPicture();
        modes.Children.Add(previewPicture);
        bar.Children.Add(modes);
        _applyDraft = new Button { Content = T(""), Visibility = Visibility.Collapsed };
        AutomationProperties.SetAutomationId(_applyDraft, "StudioApplyDraft");
        _applyDraft.Click += (_, _) => ApplyDraft();
        _sceneQuick.SelectionChanged += (_, _) => QuickSceneSelected();
        // SelectedIndex starts at -1, so no template is applied until one is picked. The handler
        // receives the box itself to read the choice.
        var templates = new ComboBox
        {
            Width = 114,
            MinWidth = 0,
            PlaceholderText = T("s_637832360e"),
            ItemsSource = new[] { T("s_11728713ab"), T(""), T(""), T(""), T(""), T("s_41b7241231"), T(""), T("") },
            SelectedIndex = -1,
        };
        templates.SelectionChanged += (_, _) => ApplySceneTemplate(templates);
        Grid.SetColumn(templates, 1);
        bar.Children.Add(templates);
        var moreMenu = new MenuFlyout();
        var discard = new MenuFlyoutItem { Text = T("s_a858e876eb") };
        // The discard item is refreshed each time the menu opens, so its state is computed against
        // the draft at that moment.
        moreMenu.Opening += (_, _) => RefreshDiscardDraft(discard);
        discard.Click += (_, _) => DiscardDraft();
        moreMenu.Items.Add(discard);
        var aspect = new ToggleMenuFlyoutItem { Text = T("s_0edaedb878"), IsChecked = true };
        aspect.Click += (_, _) => SetAspectLocked(aspect.IsChecked);
        moreMenu.Items.Add(aspect);
        var tools = new ScrollViewer
        {
            Content = BuildPictureTools(),
            HorizontalScrollMode = ScrollMode.Enabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollMode = ScrollMode.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        AutomationProperties.SetAutomationId(tools, "StudioPictureToolsScroller");
        Grid.SetColumn(tools, 2);
        bar.Children.Add(tools);
        var trailing = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        _undoDraft = DraftToolButton(trailing, "\uE7A7", T(""), "StudioDraftUndo", () => UndoDraft());
        _redoDraft = DraftToolButton(trailing, "\uE7A6", T(""), "StudioDraftRedo", () => RedoDraft());
        trailing.Children.Add(_applyDraft);
        var moreButton = new Button { Content = new FontIcon { Glyph = "\uE712", FontSize = 16 }, Flyout = moreMenu, MinWidth = 30, MinHeight = 30, Padding = new Thickness(4) };
        string moreName = T("s_39d296546f");
        AutomationProperties.SetAutomationId(moreButton, "StudioPictureMoreActions");
        AutomationProperties.SetName(moreButton, moreName);
        ToolTipService.SetToolTip(moreButton, moreName);
        trailing.Children.Add(moreButton);
        _dockFold = new Button { Content = new FontIcon { Glyph = "\uE70E", FontSize = 14 }, MinWidth = 30, MinHeight = 30, Padding = new Thickness(4) };
        string dockName = T("s_ecaa42a788");
        AutomationProperties.SetAutomationId(_dockFold, "StudioSoundOutputToggle");
        AutomationProperties.SetName(_dockFold, dockName);
        ToolTipService.SetToolTip(_dockFold, dockName);
        _dockFold.Click += (_, _) => ToggleDockFold();
        trailing.Children.Add(_dockFold);
        Grid.SetColumn(trailing, 3);
        bar.Children.Add(trailing);
        controls.Children.Add(bar);
        ToolTipService.SetToolTip(tools, T("s_b51fbfab53"));
        BuildMixerControls(mixerControls);
    }

    /// <summary>
    /// Returns without any effect while _syncingMixerControls is set. Otherwise it stores gain and
    /// mute per track, records them as pending audio for the track's role, and sends them to native
    /// code as 1 or 0 only after start. It then updates monitor routes and schedules persistence.
    /// </summary>
    private void ConfigureMixer(int track, float gain, bool mute)
    {
        if (_syncingMixerControls) return;
        _mixerGains[track] = gain;
        _mixerMutes[track] = mute;
        RememberPendingAudio(AudioIdentity(track).Role, Guid.Empty, gain, mute, false, null);
        if (_started) StudioNative.cc_studio_audio_config(track, gain, mute ? 1 : 0);
        UpdateMonitorRoutes();
        ScheduleAudioPersistence();
    }

    /// <summary>
    /// The scene library and primary link are set up before occupied sources are collected from the
    /// draft; layers with source 0 are skipped. Stored gains for tracks 0, 1 and 9 reach native
    /// code only if started. The applied scene is pushed and its replay revision confirmed before
    /// the draft is refreshed.
    /// </summary>
    private void InitializeDirectorScene()
    {
        InitializeSceneLibrary();
        AdoptCurrentPrimaryLinkInDraft(true);
        foreach (var layer in _scene.Draft.Layers.Where(layer => layer.Source != 0)) _occupied.Add(layer.Source);
        foreach (int track in new[] { 0, 1, 9 })
            if (_started) StudioNative.cc_studio_audio_config(track, _mixerGains[track], _mixerMutes[track] ? 1 : 0);
        ConfirmAppliedReplayRevision(PushScene(_scene.Applied, true));
        RefreshDraft(true);
    }
}

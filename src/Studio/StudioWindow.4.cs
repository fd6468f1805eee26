using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private async Task StopLiveAsync()
    {
        if (_closed) return;
        if (_busy)
        {
            _liveStopPending = true;
            _session.RequestLiveStop();
            return;
        }
        _liveStopPending = false;
        _liveStopInProgress = true;
        _busy = true;
        _stop.IsEnabled = false;
        bool failed = _session.LiveState == "failed";
        try
        {
            await _session.StopLiveAsync();
            if (!_closed)
            {
                _start.IsEnabled = true;
                _endpoint.IsEnabled = _key.IsEnabled = true;
                _status.Text = failed ? T("toast/studio_broadcast_lost_stopped") : T("toast/studio_program_stopped");
            }
        }
        catch (StudioEncoderRetirementException exception)
        {
            ShowEncoderRecoveryRequired(exception, "live-stop");
        }
        catch (Exception failure)
        {
            Helpers.Logger.Error("Studio", failure, "Program live stop did not complete cleanly");
            if (_session.EncoderRecoveryRequired)
            {
                ShowEncoderRecoveryRequired(failure, "live-cleanup");
                return;
            }
            if (!_closed)
            {
                _status.Text = T("s_feda70d15d");
                ShowLiveFeedback(_status.Text);
            }
        }
        finally
        {
            _liveStopInProgress = false;
            _busy = false;
        }
    }
    private void Tick(DispatcherQueueTimer sender, object args)
    {
        if (!_closed && _started) _pictureBeauty.ReconcileAdmission();
        UpdateRetryProgramButton();
        if (!_session.EncoderRecoveryRequired) _encoderRecoveryReported = false;
        if (_closed || !_started)
        {
            UpdateProgramHealth(false, default);
            RefreshOutputState();
            if (_session.EncoderRecoveryRequired) ShowEncoderRecoveryRequired(null, "status-refresh");
            return;
        }
        bool statisticsAvailable = _session.TryStatisticsV2(out StudioStatisticsV2 stats);
        UpdateProgramHealth(statisticsAvailable, stats);
        RefreshOutputState();
        if (_busy) { if (_session.EncoderRecoveryRequired) ShowEncoderRecoveryRequired(null, "status-refresh"); return; }
        if (!_previewPresented && !HasOutputActivity)
        {
            if (_session.EncoderRecoveryRequired) { ShowEncoderRecoveryRequired(null, "status-refresh"); return; }
            QueueAudioPersistence();
            UpdateAudioSaveRetry();
            return;
        }
        if (_session.EncoderRecoveryRequired)
        {
            ShowEncoderRecoveryRequired(null, "status-refresh");
            return;
        }
        QueueIdleSynchronization();
        QueueAudioPersistence();
        UpdateAudioSaveRetry();
        UpdateQualityControls();
        RefreshVirtualCamera();
        if (_session.VirtualCameraFailed)
        {
            ToggleVirtualCameraAsync();
            return;
        }
        if (_liveStopPending)
        {
            StopLiveAsync();
            return;
        }
        if (_recordStopPending)
        {
            StopRecordingAsync(false);
            return;
        }
        try
        {
            UpdateMixerMeters();
            UpdateOutputSpecifications(stats);
            UpdateVideoControls();
            UpdateProgramReplay();
            _vm.StudioProgramHasRecording = _session.HasRecording;
            _audioMeters.Text = $"{T("streaming/audio_mic")}: {Math.Min(1f, StudioNative.cc_studio_audio_peak(0)):P0} · {T("streaming/audio_system")}: {Math.Min(1f, StudioNative.cc_studio_audio_peak(1)):P0}\n{T("s_8913051abf")}: {Math.Min(1f, StudioNative.cc_studio_audio_peak(9)):P0}";
            if (_lastVisualLimit != VisualLimit) { UpdateQuotaStatus(); UpdateSourceButtons(); }
            if (_session.AudioError is not null) _audioMeters.Text += "\n" + T("s_976e035717");
            if (!_audioBusy && (_microphone?.Error is not null || _systemSound?.Error is not null))
                _ = StopFailedAudioInputsAsync();
            StudioPrimaryHealth primary = _session.PrimaryHealth();
            long age = primary.LastArrival100ns == 0 ? long.MaxValue : Math.Max(0, (StudioSession.Monotonic100ns() - primary.LastArrival100ns) / 10000);
            _previewStatus.Text = $"{T("streaming/preview_quality")}: {primary.Uploaded} / {primary.Offered} · {T("streaming/preview_rejected")}: {primary.Rejected} · {primary.Width}×{primary.Height} · {T("s_7705435541")}: {stats.Presented}\n{T("streaming/preview_native_frames")}: {_session.PrimaryIncoming} · {T("streaming/preview_bitmap_fallbacks")}: {StudioSession.BitmapFallbacks}\n" +
                (age <= 800 ? T("studio/status/source_fresh") : T("studio/status/source_stopped"));
            foreach (var camera in _cameras)
            {
                if (camera.Value.LastFrame != 0 && Environment.TickCount64 - camera.Value.LastFrame > 800)
                    StudioNative.cc_studio_clear_source(camera.Key, _epochs[camera.Key]);
            }
            foreach (var desktop in _desktops)
            {
                var ds = desktop.Value.Status().State;
                if (ds is StudioCaptureState.Lost or StudioCaptureState.Stopped && _epochs.TryGetValue(desktop.Key, out ulong epoch))
                    StudioNative.cc_studio_clear_source(desktop.Key, epoch);
            }
            bool sourceHealthChanged = false;
            foreach (var activeLayer in _scene.Draft.Layers)
            {
                bool unavailable = SourceUnavailable(activeLayer);
                if (!_sourceHealth.TryGetValue(activeLayer.Source, out bool previous) || previous != unavailable)
                {
                    _sourceHealth[activeLayer.Source] = unavailable;
                    sourceHealthChanged = true;
                }
            }
            if (sourceHealthChanged && !_dragging) BuildLayerRows();
            if (!_reportedError && (_session.PacketError is not null ||
                _session.HasProgramEncodedOutputs && _encoderHealth.State is
                    StudioOutputHealthState.Stalled or StudioOutputHealthState.Faulted))
            {
                _ = StopWithErrorAsync();
                return;
            }
            if (_session.LiveState == "failed") { _ = StopLiveAsync(); return; }
            if (!_reportedRecordError && _session.HasRecording && _session.RecordState == "failed")
            {
                _reportedRecordError = true;
                _ = StopRecordingAsync(true);
                return;
            }
            _recordStart.IsEnabled = CanOfferNewOutput && _vm.StudioCanEnter &&
                (_session.CanStartRecording || (_session.LiveState != "stopped" && StudioRecordingLifetime.CanStart));
            _recordStop.IsEnabled = _session.HasRecording;
            if (_session.LiveState == "stopped") _start.IsEnabled = CanOfferNewOutput && _vm.StudioCanEnter && (_session.CanStartLive || _session.HasRecording);
            ToolTipService.SetToolTip(_start, _session.CanStartLive ? null : SelvoNor.Helpers.L10n.L("windows/tiers/concurrent_unavailable"));
            ToolTipService.SetToolTip(_recordStart, !_session.CanStartRecording && _session.LiveState != "stopped" ? SelvoNor.Helpers.L10n.L("windows/tiers/concurrent_unavailable") : null);
            if (_session.RecordState != "stopped") _recordStatus.Text = $"{_session.RecordState} · H.264: {_session.RecordedVideo} · AAC: {_session.RecordedAudio}";
            if (++_ticks % 5 == 0) _status.Text = $"{T("s_a024824189")}: {PreviewHealthLabel()} · {stats.Presented} · H.264: {stats.VideoEncoded} · AAC: {stats.AudioEncoded}\n{_session.LiveState} · {T("s_60875a7148")}: {OutputHealthLabel(_encoderHealth.State)} · {T("streaming/stat_sent")}: {_session.PacketsSent} · {T("streaming/stat_dropped")}: {_session.NetworkDropped}";
        }
        catch { _ = StopWithErrorAsync(); }
    }
    private void UpdateProgramHealth(bool statisticsAvailable, StudioStatisticsV2 stats)
    {
        long now = StudioSession.Monotonic100ns();
        _encoderHealth = StudioOutputHealthPolicy.Classify(new StudioEncoderHealthEvidence(
            statisticsAvailable, _session.HasProgramEncodedOutputs, now,
            stats.EncoderGeneration, stats.EncoderStarted100ns,
            stats.LastVideoOutput100ns, stats.LastAudioOutput100ns,
            stats.EncoderActive, stats.EncoderLastResult));
        _previewHealth = StudioOutputHealthPolicy.Classify(new StudioPreviewHealthEvidence(
            statisticsAvailable, _started, now,
            stats.PipelineGeneration, stats.PipelineStarted100ns,
            stats.PreviewRequestedSelection, stats.PreviewStateChanged100ns,
            stats.PreviewPresentedSelection, stats.LastPreviewPresent100ns,
            stats.PreviewVisibleRequested, stats.PreviewAttachmentCount,
            stats.PreviewLastResult, stats.PipelineActive));
    }

    /// <summary>Finalize outputs and restore controls after a fatal native failure.</summary>
    private async Task StopWithErrorAsync()
    {
        if (_busy || _closed) return;
        _busy = true;
        _reportedError = true;
        _stop.IsEnabled = false;
        try
        {
            await _session.StopOutputsWithErrorAsync();
            if (_session.EncoderRecoveryRequired)
                ShowEncoderRecoveryRequired(null, "automatic-output-stop");
            else
            {
                _status.Text = T("s_e662b7954a");
                _start.IsEnabled = _session.CanStartLive;
                _endpoint.IsEnabled = _key.IsEnabled = true;
                _recordStop.IsEnabled = false;
                _recordStart.IsEnabled = _session.CanStartRecording;
            }
        }
        catch (StudioEncoderRetirementException exception)
        {
            ShowEncoderRecoveryRequired(exception, "automatic-output-stop");
        }
        catch (Exception failure)
        {
            Helpers.Logger.Error("Studio", failure, "Program output failure cleanup did not complete cleanly");
            if (_session.EncoderRecoveryRequired)
                ShowEncoderRecoveryRequired(failure, "automatic-output-cleanup");
            else
            {
                _status.Text = T("toast/studio_broadcast_cleanup_failed");
                ShowLiveFeedback(_status.Text);
                _start.IsEnabled = _session.CanStartLive;
                _recordStart.IsEnabled = _session.CanStartRecording;
            }
        }
        finally
        {
            _busy = false;
        }
    }
    /// <summary>Mark ownership closed and wait for one serialized destructive teardown.</summary>
    private Task CloseWorkspaceAsync()
    {
        TaskCompletionSource completion;
        lock (_closeGate)
        {
            if (_closeTask is not null) return _closeTask;
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _closeTask = completion.Task;
            _closed = true;
            // The same ownership fence makes all later frames deterministically stale.
            Interlocked.Increment(ref _sessionOwnerEpoch);
        }
        UpdatePhoneControlScope();
        _ = CompleteCloseWorkspaceAsync(completion);
        return completion.Task;
    }

    private async Task CompleteCloseWorkspaceAsync(TaskCompletionSource completion)
    {
        try
        {
            await CloseWorkspaceCoreAsync();
            completion.TrySetResult();
        }
        catch (OperationCanceledException exception)
        {
            completion.TrySetCanceled(exception.CancellationToken);
        }
        catch (Exception exception)
        {
            completion.TrySetException(exception);
        }
    }
    private void BuildDirectorControls(StackPanel controls, StackPanel mixerControls)
    {
        Grid pictureRow = new() { ColumnSpacing = 6, MinHeight = 34 };
        pictureRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        pictureRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        pictureRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        pictureRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        StackPanel presentation = new() { Orientation = Orientation.Horizontal, Spacing = 2 };
        _editPictureButton = new ToggleButton { Content = T("s_647198fd62"), IsChecked = true, MinWidth = 0, Padding = new Thickness(8, 3, 8, 3) };
        presentation.Children.Add(_editPictureButton);
        AutomationProperties.SetAutomationId(_editPictureButton, "StudioEditDraft");
        _editPictureButton.Click += (sender, e) => { _editingDraftPicture = true; RefreshDraft(); };
        _previewPictureButton = new ToggleButton { Content = T("s_c26b261650"), MinWidth = 0, Padding = new Thickness(8, 3, 8, 3) };
        AutomationProperties.SetAutomationId(_previewPictureButton, "StudioPreviewProgram");
        _previewPictureButton.Click += (sender, e) => { _editingDraftPicture = false; RefreshDraft(); };
        presentation.Children.Add(_previewPictureButton);
        pictureRow.Children.Add(presentation);

        _applyDraft = new Button { Content = T("studio/button/apply"), Visibility = Visibility.Collapsed };
        AutomationProperties.SetAutomationId(_applyDraft, "StudioApplyDraft");
        _applyDraft.Click += (sender, e) => { if (IsEditingDraftPicture) ApplyDraft(); else ApplyPreview(); };
        _sceneQuick.SelectionChanged += (sender, e) =>
        {
            if (_syncingScenes || _locked || _sceneQuick.SelectedItem is not StudioScene scene || scene.Id == _scene.Draft.Id) return;
            _ = SelectSceneAsync(scene.Id);
        };
        ComboBox templates = new() { Width = 114, MinWidth = 0, PlaceholderText = T("s_637832360e"),
            ItemsSource = new[] { T("s_11728713ab"), T("studio/template/presentation"), T("studio/template/conversation"), T("studio/template/speech"), T("studio/template/review"), T("s_41b7241231"), T("layout/side_by_side"), T("layout/stacked") } };
        templates.SelectedIndex = -1;
        templates.SelectionChanged += (sender, e) => { if (!_syncingTemplates && templates.SelectedIndex >= 0) { int index = templates.SelectedIndex; templates.SelectedIndex = -1; ProjectDraftAsync(() => _scene.ApplyTemplate(index, SelvoNor.Core.StudioCanvas.Standard, SelvoNor.Core.StudioCanvas.Outputs), T("studio/toast/template")); } };
        Grid.SetColumn(templates, 1);
        pictureRow.Children.Add(templates);

        // Reset is rare. Keep it out of the primary row so Apply remains visually and tabbably primary.
        MenuFlyout resetMenu = new();
        MenuFlyoutItem resetDraft = new() { Text = T("s_a858e876eb") };
        resetMenu.Opening += (s, e) => resetDraft.IsEnabled = _scene.Draft != _scene.Applied;
        resetDraft.Click += (sender, e) => ProjectDraft(_scene.ResetDraft, T("studio/toast/reset"));
        resetMenu.Items.Add(resetDraft); ToggleMenuFlyoutItem aspectMenu = new() { Text = T("s_0edaedb878"), IsChecked = true };
        aspectMenu.Click += (s, e) => SetAspectLock(aspectMenu.IsChecked);
        resetMenu.Items.Add(aspectMenu);
        ScrollViewer pictureTools = new() { Content = BuildPictureTools(),
            HorizontalScrollMode = ScrollMode.Enabled, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollMode = ScrollMode.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
        AutomationProperties.SetAutomationId(pictureTools, "StudioPictureToolsScroller");
        Grid.SetColumn(pictureTools, 2);
        pictureRow.Children.Add(pictureTools);
        StackPanel pictureTrailing = new() { Orientation = Orientation.Horizontal, Spacing = 2 };
        _undoDraft = SmallIcon("\uE7A7", T("studio/common/undo"), "StudioDraftUndo", () => _commandHistory.Undo(_draftCommandHost));
        _redoDraft = SmallIcon("\uE7A6", T("studio/common/redo"), "StudioDraftRedo", () => _commandHistory.Redo(_draftCommandHost));
        pictureTrailing.Children.Add(_applyDraft);
        Button moreActions = new()
        {
            Content = new FontIcon { Glyph = "\uE712", FontSize = 16 },
            Flyout = resetMenu,
            MinWidth = 30,
            MinHeight = 30,
            Padding = new Thickness(4),
        };
        string moreActionsLabel = T("s_39d296546f");
        AutomationProperties.SetAutomationId(moreActions, "StudioPictureMoreActions");
        AutomationProperties.SetName(moreActions, moreActionsLabel);
        ToolTipService.SetToolTip(moreActions, moreActionsLabel);
        pictureTrailing.Children.Add(moreActions);
        _dockFold = new Button
        {
            Content = new FontIcon { Glyph = "\uE70E", FontSize = 14 },
            MinWidth = 30,
            MinHeight = 30,
            Padding = new Thickness(4),
        };
        string collapseLabel = T("s_ecaa42a788");
        AutomationProperties.SetAutomationId(_dockFold, "StudioSoundOutputToggle");
        AutomationProperties.SetName(_dockFold, collapseLabel);
        ToolTipService.SetToolTip(_dockFold, collapseLabel);
        _dockFold.Click += (sender, e) => { _directorDockCollapsed = !_directorDockCollapsed; RefreshDraft(); };
        pictureTrailing.Children.Add(_dockFold);
        Grid.SetColumn(pictureTrailing, 3);
        pictureRow.Children.Add(pictureTrailing);
        controls.Children.Add(pictureRow);
        ToolTipService.SetToolTip(pictureTools,
            T("s_b51fbfab53"));
        BuildMixerControls(mixerControls);
    }
    private void ConfigureMixer(int track, float gain, bool mute)
    {
        if (_syncingMixerControls) return;
        _mixerGains[track] = gain; _mixerMutes[track] = mute;
        StudioSceneAudioRole draftRole = track switch
        {
            0 => StudioSceneAudioRole.VoiceMic,
            1 => StudioSceneAudioRole.SystemMix,
            _ => StudioSceneAudioRole.CallReturn,
        };
        RememberPendingAudio(draftRole, Guid.Empty, gain, mute);
        if (_started) StudioNative.cc_studio_audio_config(track, gain, mute ? 1 : 0);
        UpdateMonitorRoutes();
        ScheduleAudioPersistence();
    }
}

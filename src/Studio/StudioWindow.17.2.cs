using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl {
    private async Task ControlVideoAsync(bool replay) {
        if (_busy || _closed || _scene.Draft.Layers.FirstOrDefault(f => f.Source == _selectedSource) is not
            { Kind: StudioSourceKind.VideoFile, Locked: false } layer || !_videos.TryGetValue(layer.Source, out StudioVideoFileSource? video)) return;
        StudioVideoStatus status = video.Status();
        if (status.State is not (StudioVideoTransportState.Ready or StudioVideoTransportState.Playing or StudioVideoTransportState.Ended)) return;
        _busy = true;
        ulong epoch = NewEpoch(layer.Source);
        try {
            await video.ControlAsync(replay || status.State == StudioVideoTransportState.Ended ? StudioVideoCommand.Replay :
                status.State == StudioVideoTransportState.Playing ? StudioVideoCommand.Pause : StudioVideoCommand.Play, epoch);
            if (_closed || !_videos.TryGetValue(layer.Source, out StudioVideoFileSource? active) || !ReferenceEquals(video, active) ||
                !_runtimes.TryGetValue(layer.Source, out StudioSourceRuntime runtime) || !runtime.Matches(layer)) return;
            _runtimes[layer.Source] = runtime with { Epoch = epoch };
            if (_scene.Applied.Layers.Any(actual => actual.RuntimeId == layer.RuntimeId))
                _appliedEpochs[layer.Source] = epoch;
        } catch { _draftStatus.Text = T("s_ea764b70f6"); } finally { _busy = false; UpdateVideoControls(); UpdateSourceButtons(); }
    }

    private void UpdateVideoControls() {
        if (_videoControls is null || _videoPause is null || _videoReplay is null || _videoLoop is null ||
            _videoSeekPosition is null || _videoSeekButton is null) return;
        StudioSceneLayer? layer = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == _selectedSource);
        bool video = layer?.Kind == StudioSourceKind.VideoFile;
        _videoControls.Visibility = video ? Visibility.Visible : Visibility.Collapsed;
        if (!video) return;
        StudioVideoStatus status = _videos.TryGetValue(layer!.Source, out StudioVideoFileSource? file) ? file.Status() :
            new StudioVideoStatus { State = StudioVideoTransportState.Disposed };
        _videoPause.Content = status.State is StudioVideoTransportState.Playing or StudioVideoTransportState.Ended ? T("s_54af2b7721") : T("s_262cefc11c");
        _videoPause.IsEnabled = !layer.Locked && !_busy && status.State is StudioVideoTransportState.Ready or StudioVideoTransportState.Playing or StudioVideoTransportState.Ended;
        _videoReplay.IsEnabled = !layer.Locked && !_busy && status.State is StudioVideoTransportState.Ready or StudioVideoTransportState.Playing
            or StudioVideoTransportState.Ended;
        _videoState.Text = status.State switch {
            StudioVideoTransportState.Ready => T("s_c2cf024481"), StudioVideoTransportState.Playing => T("s_da3c8fc390"),
            StudioVideoTransportState.Ended => T("s_ddefc9d59c"), _ => T("s_8b36252633")
        };
        if (status.Duration100ns > 0)
            _videoState.Text += $" · {TimeSpan.FromTicks(status.Position100ns):mm\\:ss} / {TimeSpan.FromTicks(status.Duration100ns):mm\\:ss}";
        _syncingVideo = true;
        try {
            _videoSeekPosition.Maximum = Math.Max(0d, status.Duration100ns / 10_000_000d);
            if (_videoSeekRuntimeId != layer.RuntimeId || (!_videoSeekEditing && !_videoSeekDirty)) {
                _videoSeekRuntimeId = layer.RuntimeId;
                _videoSeekDirty = false;
                _videoSeekPosition.Value = Math.Clamp(status.Position100ns / 10_000_000d, 0d, _videoSeekPosition.Maximum);
            }
            _videoSeekPosition.IsEnabled = _videoSeekButton.IsEnabled = !layer.Locked && !_busy &&
                status.State is StudioVideoTransportState.Ready or StudioVideoTransportState.Playing or StudioVideoTransportState.Ended &&
                status.Duration100ns > 0;
        } finally { _syncingVideo = false; }
        _syncingVideo = true;
        try {
            _videoLoop.IsOn = layer.VideoLoops;
            _videoLoop.IsEnabled = !layer.Locked && !_busy;
        } finally { _syncingVideo = false; }
    }

    private async Task SeekVideoAsync() {
        if (_busy || _closed || _videoSeekPosition is null || _scene.Draft.Layers.FirstOrDefault(g => g.Source == _selectedSource) is not
            { Kind: StudioSourceKind.VideoFile, Locked: false } layer || !_videos.TryGetValue(layer.Source, out StudioVideoFileSource? video)) return;
        StudioVideoStatus status = video.Status(); double seconds = _videoSeekPosition.Value;
        if (status.State is not (StudioVideoTransportState.Ready or StudioVideoTransportState.Playing or StudioVideoTransportState.Ended)
            || !double.IsFinite(seconds) || seconds < 0 || seconds > status.Duration100ns / 10_000_000d) return;
        _busy = true; ulong epoch = NewEpoch(layer.Source);
        try {
            await video.SeekAsync(checked((long)Math.Round(seconds * 10_000_000d)), epoch);
            if (_closed || !_videos.TryGetValue(layer.Source, out StudioVideoFileSource? active) || !ReferenceEquals(video, active) ||
                !_runtimes.TryGetValue(layer.Source, out StudioSourceRuntime runtime) || !runtime.Matches(layer)) return;
            _runtimes[layer.Source] = runtime with { Epoch = epoch };
            if (_scene.Applied.Layers.Any(actual => actual.RuntimeId == layer.RuntimeId)) _appliedEpochs[layer.Source] = epoch;
            _videoSeekDirty = false;
        } catch { _draftStatus.Text = T("s_c12b58be56"); } finally {
            _busy = false; UpdateVideoControls(); UpdateSourceButtons();
        }
    }

    private void ApplyVideoLoops(StudioScene scene) {
        foreach (StudioSceneLayer layer in scene.Layers.Where(layer => layer.Kind == StudioSourceKind.VideoFile))
            if (_videos.TryGetValue(layer.Source, out StudioVideoFileSource? video)) _ = SetVideoLoopAsync(video, layer.VideoLoops);
    }

    private static async Task SetVideoLoopAsync(StudioVideoFileSource video, bool loop) {
        try { await video.ControlAsync(StudioVideoCommand.Loop, 0, loop); }
        catch { Logger.Log("Studio", "Video loop command did not complete"); }
    }

    private UIElement BuildVirtualCameraButton() {
        Border shell = new() {
            Padding = new Thickness(12, 9, 12, 9), MinHeight = 54, HorizontalAlignment = HorizontalAlignment.Stretch,
            CornerRadius = new CornerRadius(8)
        };
        Grid row = new() { ColumnSpacing = 10 };
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto }); row.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto }); row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        row.Children.Add(new FontIcon { Glyph = "\uE714", FontSize = 18, Foreground = new SolidColorBrush(Colors.DarkOrange), VerticalAlignment = VerticalAlignment.Center });
        StackPanel labels = new() { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        _cameraOutputLabel = new() { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        _cameraOutputStatus = new() { FontSize = 11, Opacity = .68, TextWrapping = TextWrapping.Wrap };
        labels.Children.Add(_cameraOutputLabel); labels.Children.Add(_cameraOutputStatus);
        Grid.SetColumn(labels, 1); row.Children.Add(labels);
        _cameraOutputTier = new() { FontSize = 10, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(_cameraOutputTier, 2); row.Children.Add(_cameraOutputTier);
        Button button = new() { MinWidth = 72, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(button, 3); row.Children.Add(button);
        shell.Child = row; AutomationProperties.SetAutomationId(shell, "StudioVirtualCameraRow"); AutomationProperties.SetAutomationId(button, "StudioVirtualCamera");
        button.Click += async (_, _) => await ToggleVirtualCameraAsync(); _cameraOutputButton = button;
        RefreshVirtualCamera(); return shell;
    }

    private void RefreshVirtualCamera() {
        bool supported = _session!.HasVirtualCamera, publishing = _session.IsVirtualCameraPublishing, failed = _session.VirtualCameraFailed;
        VirtualCameraPresentationState state = VirtualCameraPresentationPolicy.Resolve(supported, publishing, failed);
        if (_cameraOutputLabel is not null) _cameraOutputLabel.Text = T("");
        string status = state switch {
            VirtualCameraPresentationState.Idle => T("s_a02252b77a"),
            VirtualCameraPresentationState.Failed => T("s_3258072dfb"),
            _ => T("s_51479610ff")
        };
        string tooltip = state == VirtualCameraPresentationState.Idle ? T("s_93b27393da") : $"{status} · 720p / 30 FPS";
        if (_cameraOutputTier is not null) _cameraOutputTier.Text = state switch {
            VirtualCameraPresentationState.Failed => "!",
            VirtualCameraPresentationState.Ready => "✓",
            VirtualCameraPresentationState.Transitioning => "…",
            _ => _vm.FeatureAccessBadge(WindowsMembershipFeature.VirtualCamera)
        };
        if (_cameraOutputStatus is not null) _cameraOutputStatus.Text = state switch {
            VirtualCameraPresentationState.Failed => T("s_86ea610a36"), VirtualCameraPresentationState.Ready => T("s_cac916beee"),
            VirtualCameraPresentationState.Transitioning => T("s_4f09aee244"), _ => T("s_197d63843a")
        };
        if (_cameraOutputButton is not null) {
            _cameraOutputButton.Content = status;
            _cameraOutputButton.IsEnabled = !_busy && !_cameraBusy && !_closed && _started && (supported || CanOfferNewOutput);
            ToolTipService.SetToolTip(_cameraOutputButton, tooltip); AutomationProperties.SetName(_cameraOutputButton, $"{status} {T("s_14caa798e2")}");
        }
        _vm.StudioCameraIndicator = state switch {
            VirtualCameraPresentationState.Failed => T("s_51479610ff"),
            VirtualCameraPresentationState.Ready => T("s_f3ec7e874e"),
            VirtualCameraPresentationState.Transitioning => T("s_c33a4a1ac6"),
            _ => ""
        };
        if (_cameraOutputButton is not null) AutomationProperties.SetHelpText(_cameraOutputButton, _vm.StudioCameraIndicator.Length == 0 ? tooltip : _vm.StudioCameraIndicator);
    }

    private async Task ToggleVirtualCameraAsync() {
        if (_busy || _cameraBusy || _closed || !_started || IsApplicationClosing) return;
        if (!_session!.HasVirtualCamera) {
            if (_session.EncoderRecoveryRequired) { ShowEncoderRecoveryRequired(null, "virtual-camera-start"); return; }
            if (!StudioVirtualCamera.IsSupported) { _vm.ShowToast(T("s_242233f386")); return; }
            if (!StudioVirtualCamera.IsRegisteredForCurrentInstallation) { _vm.ShowToast(T("s_964b5a58b8")); return; }
            if (!_vm.RequireMembershipFeature(WindowsMembershipFeature.VirtualCamera, "pro/access_required", null)) return;
            if (!await EnsureAppliedOutputReadyAsync() || !AdmitNewOutput()) return;
        }
        _cameraBusy = true;
        try {
            if (_session.HasVirtualCamera) { await _session.StopVirtualCameraAsync(); }
            else { await _session.StartVirtualCameraAsync(); _vm.ShowToast(T("s_bca78517a2")); }
        } catch (Exception ex) {
            Logger.Error("Studio", ex, "Virtual camera transition did not complete");
            _vm.ShowToast(_session.HasVirtualCamera ? T("s_1024459159") : T("s_d7e850d4f0"));
        } finally { _cameraBusy = false; RefreshVirtualCamera(); UpdateSourceButtons(); }
    }

    internal static async Task StopCameraFromMainAsync(MainViewModel vm) {
        StudioWindow? instance = _current;
        if (instance is null || instance._closed || !ReferenceEquals(instance._vm, vm) || !instance._session!.HasVirtualCamera) return;
        await instance.ToggleVirtualCameraAsync();
    }

    private bool HasOutputActivity => _session!.HasEncodedOutputs || !_session.CanStartRecording || _session.HasNativeOutputOwnership;
    private bool CanSynchronizeIdle => StudioWorkspacePolicy.CanSynchronizeIdle(_session!.HasRecording || _session.HasVirtualCamera,
        _session.LiveState != "stopped", !_session.CanStartRecording, _qualityBusy, _dragging, _busy || _audioBusy || _pickerOpen || _reservedLinkSlots.Count != 0);
    // A pending idle Studio snapshot is not encoded output. It must remain
    // cancellable, otherwise one failed synchronization can strand the app.
    private bool CanOfferNewOutput => StudioWorkspacePolicy.CanOfferOutputStart(_started, _closed, _busy, HasDirectorChanges, HasOutputActivity, CanSynchronizeIdle,
        _session!.EncoderRecoveryRequired);
}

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

    internal static async Task StopCameraFromMainAsync(MainViewModel vm) {
        StudioWindow? instance = _current;
        if (instance is null || instance._closed || !ReferenceEquals(instance._vm, vm) || !instance._session!.HasVirtualCamera) return;
        await instance.ToggleVirtualCameraAsync();
    }
    // A pending idle Studio snapshot is not encoded output. It must remain
    // cancellable, otherwise one failed synchronization can strand the app.
    private bool CanOfferNewOutput => StudioWorkspacePolicy.CanOfferOutputStart(_started, _closed, _busy, HasDirectorChanges, HasOutputActivity, CanSynchronizeIdle,
        _session!.EncoderRecoveryRequired);
}

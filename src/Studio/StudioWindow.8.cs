using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.Media;
using Windows.Media.Playback;
using SelvoNor.CoreLogic;
using SelvoNor.ViewModels;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private void RequestGuideFocus(V2GuideFeature feature)
    {
        _pendingGuideFocus = feature;
        _guideFocusAttempts = 0;
        StopWaitingForGuideTarget();
        RevealEditingControls();
        if (_root.IsLoaded)
        {
            QueuePendingGuideFocus();
        }
        else
        {
            _root.Loaded += OnGuideRootLoaded;
        }
    }

    private void OnGuideRootLoaded(object? sender, RoutedEventArgs args)
    {
        _root.Loaded -= OnGuideRootLoaded;
        QueuePendingGuideFocus();
    }

    private void QueuePendingGuideFocus()
    {
        if (_pendingGuideFocus.HasValue && !_closed)
        {
            DispatcherQueue.TryEnqueue(TryFocusPendingGuideTarget);
        }
    }

    private void TryFocusPendingGuideTarget()
    {
        if (!_pendingGuideFocus.HasValue || _closed) return;
        var feature = _pendingGuideFocus.Value;
        FrameworkElement? disabledTarget = null;
        foreach (var id in GuideTargetIds(feature))
        {
            if (FindAutomationElement(_root, id) is not { } target ||
                target.Visibility != Visibility.Visible) continue;
            if (target is Control { IsEnabled: false })
            {
                disabledTarget ??= target;
                continue;
            }
            target.StartBringIntoView();
            if (target.Focus(FocusState.Programmatic))
            {
                _pendingGuideFocus = null;
                StopWaitingForGuideTarget();
                return;
            }
        }
        if (disabledTarget is Control disabledControl)
            WaitForGuideTarget(disabledControl);
        else if (++_guideFocusAttempts < 3)
            QueuePendingGuideFocus();
    }

    private void WaitForGuideTarget(Control control)
    {
        if (ReferenceEquals(_guideWaitingControl, control)) return;
        StopWaitingForGuideTarget();
        _guideWaitingControl = control;
        _guideEnabledChanged = (_, _) =>
        {
            if (!control.IsEnabled || !_pendingGuideFocus.HasValue) return;
            StopWaitingForGuideTarget();
            _guideFocusAttempts = 0;
            QueuePendingGuideFocus();
        };
        control.IsEnabledChanged += _guideEnabledChanged;
    }

    private void StopWaitingForGuideTarget()
    {
        if (_guideWaitingControl is not null && _guideEnabledChanged is not null)
            _guideWaitingControl.IsEnabledChanged -= _guideEnabledChanged;
        _guideWaitingControl = null;
        _guideEnabledChanged = null;
    }

    private static FrameworkElement? FindAutomationElement(DependencyObject node, string id)
    {
        if (node is FrameworkElement element && AutomationProperties.GetAutomationId(element) == id)
            return element;
        for (var i = 0; i < Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(node); i++)
        {
            if (FindAutomationElement(Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(node, i), id) is { } child)
                return child;
        }
        return null;
    }

    private static string[] GuideTargetIds(V2GuideFeature feature) => feature switch
    {
        V2GuideFeature.director => ["StudioEditDraft"],
        V2GuideFeature.pictureEditing => ["StudioPictureMoreActions", "StudioEditDraft"],
        V2GuideFeature.mediaSources => ["StudioAddSource"],
        V2GuideFeature.audioMix => ["StudioSoundStatus", "StudioAudioGain0"],
        V2GuideFeature.output => ["StudioOutputDiagnostics", "StudioOutputResolution"],
        V2GuideFeature.scenes => ["StudioSceneManage"],
        V2GuideFeature.draftPublish => ["StudioEditDraft", "StudioApplyDraft"],
        V2GuideFeature.cropResize => ["StudioCropPictureButton", "StudioPictureMoreActions"],
        V2GuideFeature.videoPlayback => ["StudioAddVideo"],
        V2GuideFeature.microphone => ["StudioMicrophoneSettings", "StudioSoundStatus"],
        V2GuideFeature.systemAudio => ["StudioSystemAudioButton", "StudioSoundStatus"],
        V2GuideFeature.localMonitor => ["StudioSoundStatus"],
        V2GuideFeature.outputQuality => ["StudioOutputResolution"],
        V2GuideFeature.globalRecording => ["StudioRecordStart", "StudioRecordingSettings"],
        V2GuideFeature.liveStreaming => ["StudioLiveServer", "StudioLiveStart"],
        V2GuideFeature.concurrentOutputs => ["StudioRecordingSettings"],
        V2GuideFeature.independentAudio => ["StudioRecordingSettings"],
        V2GuideFeature.virtualCamera => ["StudioVirtualCamera"],
        _ => ["StudioEditDraft"]
    };

    private void KeepImageSnapshot(int source, SoftwareBitmap bitmap) => TakeImageSnapshot(source, SoftwareBitmap.Copy(bitmap));
    private void TakeImageSnapshot(int source, SoftwareBitmap owned)
    {
        if (!_runtimes.TryGetValue(source, out var owner) || owner.Kind != StudioSourceKind.Image || owner.Epoch == 0)
        {
            owned.Dispose();
            throw new InvalidOperationException("Image descriptor has no owner.");
        }
        if (_imageSnapshots.Remove(source, out var ownedPrevious)) ownedPrevious.Bitmap.Dispose();
        _imageSnapshots[source] = new ImageSnapshot(owned, owner);
    }
    private void RestoreProgramAfterQuality()
    {
        foreach (var (source, snapshot) in _imageSnapshots)
        {
            bool needsLayer() => _scene.Draft.Layers.Concat(_scene.Applied.Layers).Any(layer => layer.Source == source && layer.RuntimeId == snapshot.Owner.RuntimeId);
            if (needsLayer())
            {
                var retry = Array.Empty<byte>();
                StudioSession.OfferBitmap(source, snapshot.Bitmap, snapshot.Owner.Epoch, needsLayer, ref retry, snapshotBitmap: true);
            }
        }
        ConfirmAppliedReplayRevision(PushScene(_scene.Applied, includeText: true));
        PushScene(includeText: false);
        foreach (var track in new[] { 0, 1, 9 })
            StudioNative.cc_studio_audio_config(track, _mixerGains[track], _mixerMutes[track] ? 1 : 0);
        foreach (var layer in _scene.Draft.Layers.Concat(_scene.Applied.Layers)
                     .Where(StudioSceneAudioPolicy.HasAudio).DistinctBy(layer => layer.RuntimeId))
        {
            var (gain, mute) = _sourceMixer.GetValueOrDefault(MixerIdentity(layer), (1f, false));
            if (RuntimeEpoch(layer) != 0) StudioNative.cc_studio_audio_config(layer.Source + 1, gain, mute ? 1 : 0);
        }
        StudioNative.cc_studio_preview_current(_showingCurrent ? 1 : 0);
        StudioNative.cc_studio_preview_visible(_previewPresented ? 1 : 0);
    }
    private static string MixerIdentity(StudioSceneLayer layer)
        => layer.Kind == StudioSourceKind.VideoFile ? layer.RuntimeId.ToString("N") : layer.Identity;
    private void RememberSourceListen(Guid source, bool? listen)
    {
        _sourceListens[source] = listen;
        if (_sourceListens.Count <= 128) return;
        var retained = _scene.Draft.Layers.Concat(_scene.Applied.Layers)
            .Concat(_sceneLibrary?.Scenes.SelectMany(scene => scene.Scene.Layers) ?? [])
            .Select(layer => layer.RuntimeId).ToHashSet();
        foreach (var id in _sourceListens.Keys.Where(id => !retained.Contains(id))
                     .Take(_sourceListens.Count - 128).ToArray()) _sourceListens.Remove(id);
    }
    internal static void UpdateLocalMonitor(MainViewModel vm)
    {
        if (_current is { _closed: false } current && ReferenceEquals(current._vm, vm))
            current._session!.UpdateMonitorOutput();
    }
    private bool RouteListen(int track, StudioSceneLayer? layer = null)
        => layer is not null
            ? _sourceListens.GetValueOrDefault(layer.RuntimeId) ?? StudioSceneAudioPolicy.HasAudio(layer)
            : track == 0 ? _mixerListens[0] ??
                (_vm.StudioPrimaryVideoDevice?.IsCaptureCard == true || _vm.IsPhoneSourceActive)
                : _mixerListens[track].GetValueOrDefault();
    private void ConfigureListen(int track, StudioSceneLayer? layer, bool listen)
    {
        if (_syncingMixerControls || track == 9) return;
        if (layer is not null)
        {
            if (!StudioSceneAudioPolicy.IsAppliedLink(_scene.Applied, layer))
            {
                RememberPendingAudio(StudioSceneAudioRole.Source, layer.RuntimeId,
                    SceneSourceAudio(layer).Gain, SceneSourceAudio(layer).Mute, listenConfigured: true, listen);
                return;
            }
            else
            {
                RememberSourceListen(layer.RuntimeId, listen);
                RememberPendingAudio(StudioSceneAudioRole.Source, layer.RuntimeId,
                    SceneSourceAudio(layer).Gain, SceneSourceAudio(layer).Mute, listenConfigured: false, listen);
            }
        }
        else
        {
            _mixerListens[track] = listen;
            RememberPendingAudio(track == 0 ? StudioSceneAudioRole.Local : StudioSceneAudioRole.Microphone,
                Guid.Empty, _mixerGains[track], _mixerMutes[track], listenConfigured: false, listen);
        }
        UpdateMonitorRoutes();
        ScheduleAudioPersistence();
    }
    private void UpdateMonitorRoutes()
    {
        if (!_started || _closed) return;
        foreach (var track in new[] { 0, 1, 9 })
        {
            StudioNative.cc_studio_monitor_config(track, _mixerGains[track],
                track != 9 && RouteListen(track) ? 1 : 0);
        }
        foreach (var layer in _scene.Applied.Layers.Where(StudioSceneAudioPolicy.HasAudio))
            StudioNative.cc_studio_monitor_config(layer.Source + 1,
                SceneSourceAudio(layer).Gain, RouteListen(layer.Source + 1, layer) ? 1 : 0);
        _session!.SetMonitorRoutesActive(
            RouteListen(0) || (_microphone is not null && RouteListen(1)) ||
            _scene.Applied.Layers.Any(layer => StudioSceneAudioPolicy.HasAudio(layer) &&
                                               RouteListen(layer.Source + 1, layer)));

        _syncingMixerControls = true;
        try
        {
            foreach (var (track, view) in _trackMeters)
            {
                var audio = view.Source is not null &&
                            (_sceneLibrary?.SelectedId == _appliedSceneId ||
                             !StudioSceneAudioPolicy.IsAppliedLink(_scene.Applied, view.Source))
                    ? _pendingSceneAudio?.FirstOrDefault(audio => audio.Role == StudioSceneAudioRole.Source &&
                        audio.SourceId == view.Source.RuntimeId) : null;
                view.Listen.IsOn = audio?.Listen ?? RouteListen(track, view.Source);
            }
        }
        finally { _syncingMixerControls = false; }
    }
    private string AudioRestartRequiredMessage() => T("localMonitor.audioRestart");

    /// <summary>
    /// Native recovery can make monitoring available again, so the alert is
    /// removed when the requirement is no longer true.
    /// </summary>
    private void RefreshAudioRestartRequiredState()
    {
        bool required = _session.AudioRestartRequired;
        if (_retryMonitor is not null)
        {
            string retryText = required ? T("s_0fb583511a") : T("");
            if (!string.Equals(_retryMonitor.Content?.ToString(), retryText, StringComparison.Ordinal))
            {
                _retryMonitor.Content = retryText;
                AutomationProperties.SetName(_retryMonitor, retryText);
            }
        }
        if (_audioRestartNotice is not null)
        {
            Visibility visibility = required ? Visibility.Visible : Visibility.Collapsed;
            if (_audioRestartNotice.Visibility != visibility)
            {
                _audioRestartNotice.Text = required ? AudioRestartRequiredMessage() : "";
                _audioRestartNotice.Visibility = visibility;
            }
        }
        if (required && !_audioRestartPresented)
        {
            _audioRestartPresented = true;
            _draftStatus.Text = AudioRestartRequiredMessage();
        }
        if (required && _soundStatus is not null)
        {
            string soundText = T("s_95c9272129");
            if (!string.Equals(_soundStatus.Content?.ToString(), soundText, StringComparison.Ordinal))
                _soundStatus.Content = soundText;
            AutomationProperties.SetName(_soundStatus, AudioRestartRequiredMessage());
            ToolTipService.SetToolTip(_soundStatus, AudioRestartRequiredMessage());
        }
    }
    private void ShowAudioRestartRequired()
    {
        RefreshAudioRestartRequiredState();
        _draftStatus.Text = AudioRestartRequiredMessage();
    }
}

/*
 * Moves keyboard focus to the control a guide step points at, keeps owned bitmap copies of image
 * sources, and routes tracks and scene layers to the local monitor. A guide request tries each
 * target id in turn. It can wait for a disabled target to become enabled, or retry a bounded
 * number of times. After a quality rebuild, RestoreProgramAfterQuality replays still-current image
 * snapshots and resends both scenes, gains, mutes and preview flags to the native layer.
 * ConfigureListen records a listen choice and then calls UpdateMonitorRoutes. That method pushes
 * monitor gains and flags, tells the session whether any route is live, and resyncs the Listen
 * toggles under the _syncingMixerControls guard.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{

    /// <summary>
    /// Focuses the first target id whose element is visible, enabled and accepts programmatic
    /// focus; success clears the pending request and any enabled-change wait. If nothing took focus
    /// but a visible disabled target exists, the method waits for that control instead. Otherwise
    /// it queues another attempt while the incremented counter stays below three: counts 1 and 2
    /// retry, and 3 stops.
    /// </summary>
    private void TryFocusPendingGuideTarget()
    {
        if (_pendingGuideFocus is not { } feature || _closed) return;
        FrameworkElement? focusable = null;
        foreach (var id in GuideTargetIds(feature))
        {
            // Ids not found under _root, or found but not Visible, are skipped so that a later id
            // in the list can take the step.
            if (FindAutomationElement(_root, id) is not { } element ||
                element.Visibility != Visibility.Visible) continue;
            if (element is Control { IsEnabled: false })
            {
                // The ??= keeps only the first disabled candidate in id order, which is the one
                // waited on if no later id takes focus.
                focusable ??= element;
                continue;
            }
            element.StartBringIntoView();
            // When Focus returns false the loop moves on to the next id, even though this element
            // was already asked to scroll into view.
            if (!element.Focus(FocusState.Programmatic)) continue;
            _pendingGuideFocus = null;
            StopWaitingForGuideTarget();
            return;
        }
        // A disabled control cannot receive focus and never raises GotFocus.
        // When it is the only visible step target, wait for its real enabled
        // transition instead of retrying forever or leaving the Guide passive.
        if (focusable is Control disabled)
        {
            WaitForGuideTarget(disabled);
            return;
        }
        if (++_guideFocusAttempts < 3)
            QueuePendingGuideFocus();
    }

    /// <summary>
    /// The handler is detached only when both the control and the delegate are set; clearing both
    /// fields lets a later wait start from nothing.
    /// </summary>
    private void StopWaitingForGuideTarget()
    {
        if (_guideWaitingControl is not null && _guideEnabledChanged is not null)
            _guideWaitingControl.IsEnabledChanged -= _guideEnabledChanged;
        _guideWaitingControl = null;
        _guideEnabledChanged = null;
    }

    /// <summary>
    /// Each array lists AutomationIds in order of preference, and TryFocusPendingGuideTarget tries
    /// them front to back; any feature not listed falls back to StudioEditDraft.
    /// </summary>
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

    /// <summary>
    /// Copies first so the caller keeps its own bitmap, while the snapshot owns the copy.
    /// </summary>
    private void KeepImageSnapshot(int source, SoftwareBitmap bitmap) =>
        TakeImageSnapshot(source, SoftwareBitmap.Copy(bitmap));

    /// <summary>
    /// Takes ownership of owned: it is either disposed here on failure or stored, in which case any
    /// previous snapshot bitmap for the same source is disposed.
    /// </summary>
    private void TakeImageSnapshot(int source, SoftwareBitmap owned)
    {
        // The owner must be a live image runtime with a nonzero epoch; storing that owner lets
        // IsImageSnapshotCurrent later compare against it.
        if (!_runtimes.TryGetValue(source, out var owner) ||
            owner.Kind != StudioSourceKind.Image ||
            owner.Epoch == 0)
        {
            owned.Dispose();
            // A caller ownership mistake is a programming fault, not image data.
            throw new InvalidOperationException("Image descriptor has no owner.");
        }
        // Remove followed by the indexer set disposes the replaced bitmap exactly once and never
        // the new one.
        if (_imageSnapshots.Remove(source, out var old)) old.Bitmap.Dispose();
        _imageSnapshots[source] = new ImageSnapshot(owned, owner);
    }

    // Quality rebuilds recreate only Program. Preview remains a separate mailbox
    // and still owns its older image descriptor, so replay it to the new compositor
    // while preserving that descriptor's finite recognition deadline.
    private void RestoreProgramAfterQuality()
    {
        // Snapshots that are no longer current, or whose source no image layer in the draft or
        // applied scene uses, are not replayed.
        foreach (var (source, snapshot) in _imageSnapshots)
        {
            if (!IsImageSnapshotCurrent(source, snapshot) ||
                !_scene.Draft.Layers.Concat(_scene.Applied.Layers).Any(
                    layer => layer.Source == source && layer.Kind == StudioSourceKind.Image))
                continue;
            // A fresh empty buffer is passed by ref, and the lambda lets OfferBitmap recheck that
            // the snapshot is still current while it works.
            var replayed = Array.Empty<byte>();
            StudioSession.OfferBitmap(source, snapshot.Bitmap, snapshot.Owner.Epoch,
                () => IsImageSnapshotCurrent(source, snapshot), ref replayed, true);
        }

        // The applied scene is pushed first with the replay flag and its revision confirmed; only
        // then is the draft pushed.
        ConfirmAppliedReplayRevision(PushScene(_scene.Applied, true));
        PushScene(false);
        // Fixed tracks 0, 1 and 9 resend their stored gain and mute; layer tracks follow, numbered
        // Source + 1, so a layer with Source 3 configures track 4.
        foreach (var track in new[] { 0, 1, 9 })
            StudioNative.cc_studio_audio_config(track, _mixerGains[track], _mixerMutes[track] ? 1 : 0);
        foreach (var layer in _scene.Draft.Layers.Concat(_scene.Applied.Layers)
            .Where(StudioSceneAudioPolicy.HasAudio).DistinctBy(layer => layer.RuntimeId))
        {
            // Without a stored mixer entry a layer gets gain 1, unmuted.
            var values = _sourceMixer.GetValueOrDefault(MixerIdentity(layer), (1, false));
            // Only layers whose runtime epoch is nonzero are configured.
            if (RuntimeEpoch(layer) != 0)
                StudioNative.cc_studio_audio_config(layer.Source + 1,
                    values.Item1, values.Item2 ? 1 : 0);
        }
        StudioNative.cc_studio_preview_current(_showingCurrent ? 1 : 0);
        StudioNative.cc_studio_preview_visible(_previewPresented ? 1 : 0);
    }

    /// <summary>
    /// Video files are keyed by runtime id in "N" form (32 hex digits, no hyphens), so two layers
    /// of one file keep separate mixer values; other kinds share their Identity.
    /// </summary>
    private static string MixerIdentity(StudioSceneLayer layer) =>
        layer.Kind == StudioSourceKind.VideoFile ? layer.RuntimeId.ToString("N") : layer.Identity;

    /// <summary>
    /// Stores a tri-state listen choice, where null means use the default. Above 128 entries it
    /// trims ids that no draft, applied or library scene layer references, removing at most Count −
    /// 128 of them. For example, at 130 entries it removes up to 2; referenced ids stay even past
    /// the cap.
    /// </summary>
    private void RememberSourceListen(Guid source, bool? listen)
    {
        _sourceListens[source] = listen;
        if (_sourceListens.Count <= 128) return;
        IEnumerable<StudioSceneLayer> layers = _scene.Draft.Layers
            .Concat(_scene.Applied.Layers)
            .Concat(_sceneLibrary?.Scenes.SelectMany(scene => scene.Scene.Layers) ?? []);
        var retained = layers.Select(layer => layer.RuntimeId).ToHashSet();
        foreach (var id in _sourceListens.Keys.Where(id => !retained.Contains(id))
            .Take(_sourceListens.Count - 128).ToArray()) _sourceListens.Remove(id);
    }

    /// <summary>
    /// Acts only on the open window bound to the same view model.
    /// </summary>
    internal static void UpdateLocalMonitor(MainViewModel vm)
    {
        if (_current is { } window && !window._closed && ReferenceEquals(window._vm, vm))
            window._session.UpdateMonitorOutput(recreateDevice: false);
    }

    /// <summary>
    /// For a layer, a stored choice wins; otherwise the layer listens if it has audio. Track 0
    /// defaults to on for a capture-card primary device or an active phone source. Other tracks
    /// listen only on an explicit true.
    /// </summary>
    private bool RouteListen(int track, StudioSceneLayer? layer = null)
    {
        if (layer is not null) return _sourceListens.GetValueOrDefault(layer.RuntimeId)
            ?? StudioSceneAudioPolicy.HasAudio(layer);
        return track == 0
            ? _mixerListens[0] ?? (_vm.StudioPrimaryVideoDevice?.IsCaptureCard == true || _vm.IsPhoneSourceActive)
            : _mixerListens[track] == true;
    }

    private void ConfigureListen(int track, StudioSceneLayer? layer, bool listen)
    {
        // The guard stops toggle updates made by UpdateMonitorRoutes from being recorded as user
        // edits; track 9 never takes a listen choice.
        if (_syncingMixerControls || track == 9) return;
        if (layer is not null)
        {
            // For a layer outside the applied link, only pending audio is recorded (flag true) and
            // the method returns before the routes or persistence change.
            if (!StudioSceneAudioPolicy.IsAppliedLink(_scene.Applied, layer))
            {
                RememberPendingAudio(StudioSceneAudioRole.Source, layer.RuntimeId,
                    SceneSourceAudio(layer).Gain, SceneSourceAudio(layer).Mute,
                    true, listen);
                return;
            }
            RememberSourceListen(layer.RuntimeId, listen);
            RememberPendingAudio(StudioSceneAudioRole.Source, layer.RuntimeId,
                SceneSourceAudio(layer).Gain, SceneSourceAudio(layer).Mute, false, listen);
        }
        else
        {
            _mixerListens[track] = listen;
            RememberPendingAudio(AudioIdentity(track).Role, Guid.Empty, _mixerGains[track],
                _mixerMutes[track], false, listen);
        }
        UpdateMonitorRoutes();
        ScheduleAudioPersistence();
    }

    private void UpdateMonitorRoutes()
    {
        if (!_started || _closed) return;
        // Track 9 gets its gain, but its listen flag is always sent as 0.
        foreach (var track in new[] { 0, 1, 9 })
            StudioNative.cc_studio_monitor_config(
                track,
                _mixerGains[track],
                track != 9 && RouteListen(track) ? 1 : 0);
        foreach (var layer in _scene.Applied.Layers.Where(StudioSceneAudioPolicy.HasAudio))
            StudioNative.cc_studio_monitor_config(
                layer.Source + 1,
                SceneSourceAudio(layer).Gain,
                RouteListen(layer.Source + 1, layer) ? 1 : 0);
        // The monitor is kept active only while some route listens; the microphone route counts
        // only when a microphone exists.
        _session.SetMonitorRoutesActive(
            RouteListen(0) ||
            (_microphone is not null && RouteListen(1)) ||
            _scene.Applied.Layers.Any(layer => StudioSceneAudioPolicy.HasAudio(layer) && RouteListen(layer.Source + 1, layer)),
            recreateDevice: false);
        _syncingMixerControls = true;
        try
        {
            foreach (var (track, view) in _trackMeters)
            {
                // A pending scene-audio entry overrides the live route when the selected library
                // scene is the applied one or the source is not an applied link. Otherwise
                // RouteListen decides.
                var layer = view.Source is { } source &&
                    (_sceneLibrary?.SelectedId == _appliedSceneId ||
                     !StudioSceneAudioPolicy.IsAppliedLink(_scene.Applied, source))
                        ? _pendingSceneAudio?.FirstOrDefault(audio =>
                            audio.Role == StudioSceneAudioRole.Source &&
                            audio.SourceId == source.RuntimeId)
                        : null;
                view.Listen.IsOn = layer?.Listen ?? RouteListen(track, view.Source);
            }
        }
        finally
        {
            _syncingMixerControls = false;
        }
    }

    private void ShowAudioRestartRequired()
    {
        RefreshAudioRestartRequiredState();
        _draftStatus.Text = AudioRestartRequiredMessage();
    }
}

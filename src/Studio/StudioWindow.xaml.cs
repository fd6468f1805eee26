/*
 * Saves program replay clips, saves scene audio mixer settings in the background, and keeps one
 * ordered list of audio channel identities in step with the draft and applied scene layers. The
 * fixed channels (capture, microphone, system) sit at mixer array slots 0, 1 and 9. Per-layer
 * sources are keyed by runtime id. Each capture, freeze or apply step first normalizes
 * _audioChannelOrder against the current candidates. It then reads or writes mixer state in that
 * order, with _pendingSceneAudio taking precedence until ApplySceneAudioPreferences consumes it.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// Highlight saves also need the membership feature. _replayBusy is set before the first await
    /// and cleared in finally, so overlapping requests are rejected and a failed save still
    /// releases the flag.
    /// </summary>
    private async Task SaveProgramReplayAsync(bool highlight)
    {
        // Returns silently, with no status change, if a save is already running, the window is
        // closed, or the session reports a save in progress.
        if (_replayBusy || _closed || _session.ReplaySaving) return;
        if (highlight && !_vm.RequireMembershipFeature(
            WindowsMembershipFeature.Highlight, "pro/access_required")) return;
        _replayBusy = true;
        UpdateProgramReplay();
        try
        {
            var settings = _vm.Settings;
            string root = MediaFolderStorage.OutputDirectory(
                settings.ReplayDirectory, settings.OrganizeMediaByDate);
            // The output folder may include a date subfolder when OrganizeMediaByDate is set, and
            // it is created if missing before the path is resolved.
            Directory.CreateDirectory(root);
            string directory = Path.GetFullPath(root);
            // The name records Main or Program target, Highlight or Replay kind, a local timestamp
            // to the second and a 32-digit GUID, so two saves in the same second still get
            // distinct files.
            string destination = Path.Combine(
                directory,
                $"Pririlia-{(ReplayTarget == StudioReplayTarget.MainPicture ? "Main" : "Program")}-" +
                $"{(highlight ? "Highlight" : "Replay")}-" +
                $"{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.mp4");
            _replayStatus.Text = T(highlight
                ? "s_13efcac7da"
                : "s_d90a0d81ad");
            await _session.SaveReplayAsync(destination, highlight);
            // On success the status shows a prefix plus the full path, and the same text goes to
            // the toast.
            _replayStatus.Text = T("s_fb753fc880") + destination;
            _vm.ShowToast(_replayStatus.Text, destination);
        }
        catch (Exception exception)
        {
            string tag = "Studio";
            // The exception is logged and swallowed, so callers only see the failure status text.
            Logger.Log(tag,
                $"Replay export failed target={ReplayTarget} concurrent_allowed={_vm.StudioConcurrentOutputAllowed} " +
                $"diagnostic={RuntimeExceptionDiagnostic.Describe(exception)}");
            _replayStatus.Text = T("s_0e2247a572");
        }
        finally
        {
            _replayBusy = false;
            UpdateProgramReplay();
        }
    }

    /// <summary>
    /// Fire-and-forget, with all exceptions caught inside. It runs only when audio is pending, no
    /// save is queued or running, persistence is allowed and the _audioSaveAfter tick deadline has
    /// passed. A failure sets _audioSaveFailed, which keeps this guard closed while it stays set.
    /// </summary>
    private async void QueueAudioPersistence()
    {
        if (_closed || _audioSaveQueued || _audioSaveFailed || _busy
            || !_automaticScenePersistenceAllowed || !_scenePersistence.HasPendingAudio
            || Environment.TickCount64 < _audioSaveAfter) return;
        _audioSaveQueued = true;
        // The batch is snapshotted before the await, so the flush works on that fixed set.
        var batch = _scenePersistence.SnapshotAudio();
        try
        {
            await _scenePersistence.RunAsync(() => FlushAppliedSceneAudioAsync(batch));
        }
        catch (Exception exception)
        {
            _audioSaveFailed = true;
            Logger.Error("Studio", exception, "Sound-only metadata save failed; previous scene bytes retained");
            if (!_closed) _draftStatus.Text = T("s_16273a59cd");
        }
        finally
        {
            _audioSaveQueued = false;
            // Clearing the queued flag before refreshing lets the retry button become enabled
            // again.
            UpdateAudioSaveRetry();
        }
    }

    /// <summary>
    /// The retry button shows only after a failed save. It is enabled only when nothing is queued,
    /// the window is not busy and automatic persistence is allowed.
    /// </summary>
    private void UpdateAudioSaveRetry()
    {
        if (_retryAudioSave == null || _closed) return;
        _retryAudioSave.Visibility = _audioSaveFailed
            ? Visibility.Visible
            : Visibility.Collapsed;
        _retryAudioSave.IsEnabled = !_audioSaveQueued && !_busy
            && _automaticScenePersistenceAllowed;
    }

    /// <summary>
    /// A given source layer always wins and yields its runtime id. Otherwise track 0 is Capture, 1
    /// is Microphone, and any other value, including negatives, is System with an empty id.
    /// </summary>
    private static StudioAudioChannelIdentity AudioIdentity(
        int track, StudioSceneLayer source = null)
    {
        if (source is not null)
            return new StudioAudioChannelIdentity(StudioSceneAudioRole.Source, source.RuntimeId);
        var role = track switch
        {
            0 => StudioSceneAudioRole.Capture,
            1 => StudioSceneAudioRole.Microphone,
            _ => StudioSceneAudioRole.System
        };
        return new StudioAudioChannelIdentity(role, Guid.Empty);
    }

    private StudioAudioChannelIdentity[] AudioChannelCandidates()
    {
        // DistinctBy keeps the first occurrence, so a layer present in both scenes is taken from
        // the draft. The three fixed roles are always listed first.
        var sources = _scene.Draft.Layers.Concat(_scene.Applied.Layers)
            .Where(StudioSceneAudioPolicy.HasAudio).DistinctBy(layer => layer.RuntimeId)
            .Select(layer => new StudioAudioChannelIdentity(
                StudioSceneAudioRole.Source, layer.RuntimeId));
        return [
            new StudioAudioChannelIdentity(StudioSceneAudioRole.Capture, Guid.Empty),
            new StudioAudioChannelIdentity(StudioSceneAudioRole.Microphone, Guid.Empty),
            new StudioAudioChannelIdentity(StudioSceneAudioRole.System, Guid.Empty),
            .. sources
        ];
    }

    /// <summary>
    /// Uses the preferred list when given, otherwise the current order. It drops availability
    /// entries whose identity no longer appears in the order.
    /// </summary>
    private void SynchronizeAudioChannelOrder(
        IEnumerable<StudioSceneAudio> preferred = null)
    {
        var preferredOrder = (preferred?.Select(StudioAudioChannelIdentity.From))
            ?? _audioChannelOrder;
        var normalized = StudioAudioChannelOrder.Normalize(
            preferredOrder, AudioChannelCandidates());
        _audioChannelOrder.Clear();
        _audioChannelOrder.AddRange(normalized);
        var retained = normalized.ToHashSet();
        // The keys are copied with ToArray so the dictionary is not modified while it is
        // enumerated.
        foreach (var identity in _audioChannelAvailability.Keys
            .Where(value => !retained.Contains(value)).ToArray())
            _audioChannelAvailability.Remove(identity);
    }

    /// <summary>
    /// Keeps ordered identities whose track bit is set in mask; for example, mask 5 (binary 101)
    /// keeps tracks 0 and 2. Each is paired with "source:" plus the 32-hex runtime id, or with the
    /// lowercased role name.
    /// </summary>
    private (int Track, string Id)[] FreezeIndependentAudioTrackOrder(uint mask)
    {
        SynchronizeAudioChannelOrder();
        var result = _audioChannelOrder.Select(identity => new
        {
            Identity = identity,
            Track = TrackForAudioIdentity(identity)
        }).Where(value => value.Track is { } track &&
            (mask & (1u << track)) != 0)
            .Select(value => (value.Track!.Value, value.Identity.Role == StudioSceneAudioRole.Source
                ? "source:" + value.Identity.SourceId.ToString("N")
                : value.Identity.Role.ToString().ToLowerInvariant()))
            .ToArray();
        StudioAudioChannelOrder.ValidateTrackSlots(
            result.Select(value => value.Item1), mask);
        // Two entries with the same id string make the whole freeze throw rather than return an
        // ambiguous mapping.
        if (result.Select(value => value.Item2).Distinct(StringComparer.Ordinal).Count()
            != result.Length)
            throw new ArgumentException("Independent audio identities are not unique.");
        return result;
    }

    /// <summary>
    /// Reads the fixed channels from mixer slots 0, 1 and 9, and reads applied-layer sources from
    /// _sourceMixer, defaulting to gain 1 and unmuted.
    /// </summary>
    private StudioSceneAudio[] CaptureAppliedAudio()
    {
        SynchronizeAudioChannelOrder();
        var actual = new Dictionary<StudioAudioChannelIdentity, StudioSceneAudio>();
        foreach (var (role, index) in new[]
        {
            (StudioSceneAudioRole.Capture, 0), (StudioSceneAudioRole.Microphone, 1),
            (StudioSceneAudioRole.System, 9)
        })
        {
            var value = new StudioSceneAudio
            {
                Role = role, Gain = _mixerGains[index], Muted = _mixerMutes[index],
                Listen = _mixerListens[index]
            };
            actual[StudioAudioChannelIdentity.From(value)] = value;
        }
        foreach (var source in _scene.Applied.Layers.Where(StudioSceneAudioPolicy.HasAudio))
        {
            var audio = _sourceMixer.GetValueOrDefault(MixerIdentity(source), (Gain: 1f, Muted: false));
            var value = new StudioSceneAudio
            {
                Role = StudioSceneAudioRole.Source, SourceId = source.RuntimeId,
                Gain = audio.Gain, Muted = audio.Item2,
                Listen = _sourceListens.GetValueOrDefault(source.RuntimeId)
            };
            actual[StudioAudioChannelIdentity.From(value)] = value;
        }
        // Identities in the order but absent from the dictionary are skipped, so the result
        // follows _audioChannelOrder.
        return _audioChannelOrder.Where(actual.ContainsKey)
            .Select(identity => actual[identity]).ToArray();
    }

    /// <summary>
    /// Like CaptureAppliedAudio but over draft layers via SceneSourceAudio. A pending entry with
    /// the same identity replaces the live value for that channel.
    /// </summary>
    private StudioSceneAudio[] CaptureSceneAudio()
    {
        SynchronizeAudioChannelOrder();
        var result = new Dictionary<StudioAudioChannelIdentity, StudioSceneAudio>();
        foreach (var (role, index) in new[]
        {
            (StudioSceneAudioRole.Capture, 0), (StudioSceneAudioRole.Microphone, 1),
            (StudioSceneAudioRole.System, 9)
        })
        {
            var audio = new StudioSceneAudio
            {
                Role = role,
                Gain = _mixerGains[index],
                Muted = _mixerMutes[index],
                Listen = _mixerListens[index]
            };
            result[StudioAudioChannelIdentity.From(audio)] = audio;
        }
        foreach (var source in _scene.Draft.Layers.Where(StudioSceneAudioPolicy.HasAudio))
        {
            var audio = SceneSourceAudio(source);
            var value = new StudioSceneAudio
            {
                Role = StudioSceneAudioRole.Source,
                SourceId = source.RuntimeId,
                Gain = audio.Item1,
                Muted = audio.Item2,
                Listen = _sourceListens.GetValueOrDefault(source.RuntimeId)
            };
            result[StudioAudioChannelIdentity.From(value)] = value;
        }
        return _audioChannelOrder.Where(result.ContainsKey)
            .Select(identity => _pendingSceneAudio?.FirstOrDefault(
                pending => StudioAudioChannelIdentity.From(pending) == identity)
                ?? result[identity]).ToArray();
    }

    /// <summary>
    /// Returns live mixer values for a layer linked from the applied scene while another scene is
    /// selected. Otherwise a pending source entry wins, then the mixer, then (1, false).
    /// </summary>
    private (float Gain, bool Mute) SceneSourceAudio(StudioSceneLayer layer)
    {
        if (_sceneLibrary?.SelectedId != _appliedSceneId
            && StudioSceneAudioPolicy.IsAppliedLink(_scene.Applied, layer))
            return _sourceMixer.GetValueOrDefault(MixerIdentity(layer), (1f, false));
        var audio = _pendingSceneAudio?.FirstOrDefault(value =>
            value.Role == StudioSceneAudioRole.Source && value.SourceId == layer.RuntimeId);
        return audio is null ? _sourceMixer.GetValueOrDefault(
            MixerIdentity(layer), (1f, false)) : (audio.Gain, audio.Muted);
    }

    private void ApplySceneAudioPreferences()
    {
        var preferences = _pendingSceneAudio;
        // Pending preferences are cleared before use, so each set is applied once.
        _pendingSceneAudio = null;
        if (preferences is null) return;
        SynchronizeAudioChannelOrder(preferences);
        // _applyingSceneAudio stays true through the loop and is reset in finally; if the loop
        // throws, the widget refresh below is skipped.
        _applyingSceneAudio = true;
        try
        {
            foreach (var value in preferences)
            {
                if (value.Role == StudioSceneAudioRole.Source)
                {
                    var source = _scene.Draft.Layers.FirstOrDefault(layer =>
                        StudioSceneAudioPolicy.HasAudio(layer) &&
                        layer.RuntimeId == value.SourceId);
                    // Entries whose source has no matching audio layer in the draft are ignored.
                    if (source is null) continue;
                    RememberSourceMixer(MixerIdentity(source),
                        (value.Gain, value.Muted));
                    RememberSourceListen(source.RuntimeId, value.Listen);
                    // The native mixer is configured only for sources that have a running epoch;
                    // the others are only remembered.
                    if (RuntimeEpoch(source) != 0)
                        StudioNative.cc_studio_audio_config(
                            source.Source + 1, value.Gain,
                            value.Muted ? 1 : 0);
                    continue;
                }
                // Any non-source role other than Capture or Microphone maps to slot 9, matching
                // the capture methods.
                int index = value.Role switch
                {
                    StudioSceneAudioRole.Capture => 0,
                    StudioSceneAudioRole.Microphone => 1,
                    _ => 9
                };
                _mixerListens[index] = value.Listen;
                ConfigureMixer(index, value.Gain, value.Muted);
            }
        }
        finally
        {
            _applyingSceneAudio = false;
        }
        SynchronizeMixerWidgets();
        RebuildLinkMixerRows();
        UpdateMonitorRoutes();
    }

    private async Task<bool> RestoreKnownDraftInputsAsync()
    {
        // Selects visible Window, Desktop or VideoFile layers with no runtime epoch. The list is
        // materialized before the awaits in the loop.
        foreach (var layer in _scene.Draft.Layers.Where(layer => layer.Visible &&
            layer.Kind is StudioSourceKind.Window or StudioSourceKind.Desktop or
                StudioSourceKind.VideoFile && RuntimeEpoch(layer) == 0).ToArray())
        {
            // Stops and reports false if the window closes or the draft no longer fits the
            // creation allowance.
            if (_closed || !StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
                return false;
            await RestoreSceneSourceAsync(layer, applying: true);
            if (_closed) return false;
        }
        // Returns true when every visible layer with a nonzero Source has a runtime epoch;
        // otherwise it returns the result of RejectUnrestoredDraftInput.
        return !_scene.Draft.Layers.Any(layer => layer.Source != 0 && layer.Visible &&
            RuntimeEpoch(layer) == 0) || RejectUnrestoredDraftInput();
    }

    /// <summary>
    /// Counts draft layers plus reserved link slots not yet used by a layer. For example, 3 layers
    /// with reserved slots 5 and 7, where slot 5 is used, give 4, which blocks adding when
    /// VisualLimit is 4.
    /// </summary>
    private bool CanAddSceneLayer => _scene.Draft.Layers.Length +
        _reservedLinkSlots.Count(source => !_scene.Draft.Layers.Any(
            layer => layer.Source == source)) < VisualLimit;
}

/*
 * Drives the studio window's audio controls: gain and mute on mixer channels 0, 1 and 9, listing
 * and choosing capture and playback endpoints, a timed microphone level check, and starting or
 * stopping loopback capture of a playback device. Async handlers drop stale completions in three
 * ways: a counter for each microphone refresh, a revision for the level check, and the director
 * workspace epoch captured on entry. The _audioBusy flag keeps the system-sound swap, the
 * microphone check and the on-demand refresh from running over each other. A nested helper ends a
 * pointer drag on release, capture loss or cancel, and redraws the draft once.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// Incremented at the start of every microphone refresh; a refresh whose captured value no
    /// longer matches has been superseded and throws its results away.
    /// </summary>
    private int _microphoneRefreshGeneration;
    private ComboBox microphone;
    private Button microphoneCheck;
    private ComboBox playback;
    private ToggleButton systemStart;

    private sealed partial class alq
    {
        public StudioWindow ozk;
        public bool active;
        public Rectangle control;

        /// <summary>
        /// The active flag makes teardown run once even when a release is followed by capture loss:
        /// it clears the window's drag flag, releases capture, restores the cursor and refreshes
        /// the draft.
        /// </summary>
        internal void EndDrag()
        {
            if (!active) return;
            active = false;
            ozk._dragging = false;
            control.ReleasePointerCaptures();
            ozk.ProtectedCursor = null;
            ozk.RefreshDraft(true);
        }

        /// <summary>
        /// The event is marked handled only when a drag was actually in progress.
        /// </summary>
        internal void OnPointerReleased(object sender, PointerRoutedEventArgs args)
        {
            if (!active) return;
            EndDrag();
            args.Handled = true;
        }

        /// <summary>
        /// Capture loss and cancel call EndDrag without checking; it returns at once if the drag
        /// already ended.
        /// </summary>
        internal void OnPointerCaptureLost(object sender, PointerRoutedEventArgs args)
        {
            EndDrag();
        }

        internal void OnPointerCanceled(object sender, PointerRoutedEventArgs args)
        {
            EndDrag();
        }
    }

    /// <summary>
    /// True only while the window is open, the runtime registered for the source is the same object
    /// that owns the snapshot, and the source's recorded epoch equals the owner's; a source with no
    /// recorded epoch reads as 0.
    /// </summary>
    private bool IsImageSnapshotCurrent(int source, ImageSnapshot snapshot)
    {
        return !_closed && _runtimes.TryGetValue(source, out var runtime) && runtime == snapshot.Owner
               && _epochs.GetValueOrDefault(source) == snapshot.Owner.Epoch;
    }

    /// <summary>
    /// Checks only against the given layer (same source number and an owner that matches it), not
    /// whether the snapshot is still current.
    /// </summary>
    private static bool SnapshotMatchesLayer(StudioSceneLayer layer, int source, ImageSnapshot snapshot)
    {
        return layer.Source == source && snapshot.Owner.Matches(layer);
    }

    private void OnPrimaryMixerChanged(float gain, bool mute)
    {
        ConfigureMixer(0, gain, mute);
    }

    /// <summary>
    /// Restores unity gain, unmuted, on channel 0, then resynchronises the widgets so they show the
    /// reset values.
    /// </summary>
    private void ResetPrimaryMixer(object sender, RoutedEventArgs args)
    {
        ConfigureMixer(0, 1f, false);
        SynchronizeMixerWidgets();
    }

    private async Task RefreshMicrophonesAsync()
    {
        // Taken before the restart check, so even a call that returns early invalidates any
        // refresh still waiting for endpoints.
        var generation = ++_microphoneRefreshGeneration;
        if (_session.AudioRestartRequired) { ShowAudioRestartRequired(); return; }
        try
        {
            var (defaultId, endpoints) = await StudioMicrophoneSource.EndpointsAsync(false);
            // Results are dropped if the window closed or a newer refresh began while enumeration
            // was awaited.
            if (_closed || generation != _microphoneRefreshGeneration) return;
            _audioEndpointNames.Clear();
            foreach (var endpoint in endpoints) _audioEndpointNames[endpoint.Id] = endpoint.Name;
            // The list always starts with a fixed entry with an empty id. Endpoints follow, with
            // the default device first: OrderByDescending on a bool puts true first, and the
            // stable sort keeps the rest in enumeration order.
            microphone.ItemsSource = new[] { new MicrophoneChoice("", T("s_b0ff18420c"), false) }
                .Concat(endpoints.OrderByDescending(device => device.Id == defaultId)
                    .Select(device => new MicrophoneChoice(device.Id,
                        (device.Id == defaultId ? T("") : "") + device.Name, device.Id == defaultId)))
                .ToArray();
            microphone.SelectedIndex = 0;
        }
        catch
        {
            // On failure the list becomes a single empty-id entry, under the same staleness test.
            if (_closed || generation != _microphoneRefreshGeneration) return;
            microphone.ItemsSource = new[] { new MicrophoneChoice("", T("s_c9383e0700"), false) };
            microphone.SelectedIndex = 0;
        }
    }

    private async void OnMicrophoneSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        if (microphone.SelectedItem is MicrophoneChoice choice)
            await SelectMicrophoneAsync(choice);
    }

    private void OnMicrophoneMixerChanged(float gain, bool mute)
    {
        ConfigureMixer(1, gain, mute);
    }

    private async void RefreshMicrophonesOnDemand(object sender, RoutedEventArgs args)
    {
        // Skips the refresh while an audio operation runs or a microphone is active, either
        // directly or through the primary channel.
        if (!_audioBusy && _microphone == null && !_microphoneUsesPrimary)
            await RefreshMicrophonesAsync();
    }

    private async void CheckMicrophone(object sender, RoutedEventArgs args)
    {
        var generation = CaptureDirectorWorkspaceEpoch();
        // An epoch of 0 means there is no current workspace, so the check doesn't start.
        if (generation == 0 || !_started || _closed || _audioBusy) return;
        if (_microphone == null && !_microphoneUsesPrimary)
        {
            _microphoneState.Text = T("");
            return;
        }
        // Bumping the revision stops any check already running at its next poll. The captured
        // source and primary flag also stop this check if the microphone is switched mid-check.
        var revision = ++_microphoneCheckRevision;
        var source = _microphone;
        var usesPrimary = _microphoneUsesPrimary;
        // A microphone routed through the primary is measured on channel 0, otherwise on channel
        // 1.
        var channel = usesPrimary ? 0 : 1;
        microphoneCheck.IsEnabled = false;
        microphone.IsEnabled = false;
        var sawActivity = false;
        var peak = 0d;
        try
        {
            // 40 polls 200 ms apart take about eight seconds. The peak is a running maximum shown
            // as 20·log10 with a floor of 0.001, so a peak of 0.1 shows -20 dB and silence shows
            // -60 dB. Activity values 1 and 2 both count as activity, but only 1 shows the level.
            for (var attempt = 0; attempt < 40; attempt++)
            {
                if (!IsDirectorWorkspaceCurrent(generation) || revision != _microphoneCheckRevision
                    || source != _microphone || usesPrimary != _microphoneUsesPrimary) return;
                var activity = StudioNative.cc_studio_audio_activity(channel);
                peak = Math.Max(peak, StudioNative.cc_studio_audio_input_peak(channel));
                sawActivity |= activity is 1 or 2;
                _microphoneState.Text = activity == 1
                    ? T("") + $"{20d * Math.Log10(Math.Max(peak, 0.001)):F0} dB"
                    : T("");
                await Task.Delay(200);
            }
            if (!IsDirectorWorkspaceCurrent(generation) || revision != _microphoneCheckRevision) return;
            // A peak above the 0.001 floor wins; otherwise whether activity was ever seen picks
            // between the other two messages.
            _microphoneState.Text = peak > 0.001 ? T("s_06181ffa70") : sawActivity ? T("") : T("");
        }
        catch
        {
            if (IsDirectorWorkspaceCurrent(generation) && revision == _microphoneCheckRevision)
                _microphoneState.Text = T("s_205061f22d");
        }
        finally
        {
            // A stale-revision return still passes through here. The controls are re-enabled only
            // if the workspace hasn't changed.
            if (IsDirectorWorkspaceCurrent(generation))
            {
                microphoneCheck.IsEnabled = true;
                microphone.IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// Invalidates a running check through the revision and re-enables the controls at once; the
    /// loop returns on its next poll, within 200 ms.
    /// </summary>
    private void CancelMicrophoneCheck(object sender, object args)
    {
        _microphoneCheckRevision++;
        microphoneCheck.IsEnabled = true;
        microphone.IsEnabled = true;
    }

    /// <summary>
    /// Has no generation counter and no leading empty entry, so index 0 is the default playback
    /// device when there is one.
    /// </summary>
    private async Task RefreshPlaybackDevicesAsync()
    {
        if (_session.AudioRestartRequired) { ShowAudioRestartRequired(); return; }
        try
        {
            var (defaultId, endpoints) = await StudioMicrophoneSource.EndpointsAsync(true);
            if (_closed) return;
            playback.ItemsSource = endpoints.OrderByDescending(device => device.Id == defaultId)
                .Select(device => new MicrophoneChoice(device.Id, (device.Id == defaultId ? T("") : "") + device.Name,
                    device.Id == defaultId)).ToArray();
            playback.SelectedIndex = 0;
        }
        catch
        {
            // The System start action reports the real endpoint-open failure.
        }
    }

    private async void AttachSystemAsync(object sender, RoutedEventArgs args)
    {
        var generation = CaptureDirectorWorkspaceEpoch();
        // When the action can't run, the toggle is reset to show whether system sound is actually
        // attached.
        if (generation == 0 || !_started || _closed || _audioBusy) { systemStart.IsChecked = _systemSound != null; return; }
        if (systemStart.IsChecked == true && _session.AudioRestartRequired)
        {
            systemStart.IsChecked = false;
            ShowAudioRestartRequired();
            return;
        }
        // Held across the whole swap and cleared in finally on every path.
        _audioBusy = true;
        StudioMicrophoneSource? replacement = null;
        try
        {
            // Release the current endpoint before replacing it.
            var old = _systemSound;
            _systemSound = null;
            if (old != null) await old.DisposeAsync();
            if (!IsDirectorWorkspaceCurrent(generation)) return;
            if (systemStart.IsChecked == true && playback.SelectedItem is MicrophoneChoice system)
            {
                // replacement owns the new source until it is stored in _systemSound. If
                // StartAsync throws or the workspace changes first, finally disposes it; setting
                // it to null after storing it passes ownership to the field.
                replacement = new StudioMicrophoneSource(9, loopback: true);
                await replacement.StartAsync(system.Id);
                if (!IsDirectorWorkspaceCurrent(generation)) return;
                _systemSound = replacement;
                replacement = null;
            }
            // Unchecking, or having no playback device selected, leaves _systemSound null, which
            // re-enables the device picker.
            systemStart.Content = _systemSound != null ? T("") : T("s_6bc9561585");
            playback.IsEnabled = _systemSound == null;
        }
        catch
        {
            // Any source already stored is disposed and the toggle goes back off. The failure is
            // reported only if the workspace is still current.
            var partial = _systemSound;
            _systemSound = null;
            if (partial != null) await partial.DisposeAsync();
            systemStart.IsChecked = false;
            if (IsDirectorWorkspaceCurrent(generation)) _draftStatus.Text = T("s_a8a3659361");
        }
        finally
        {
            if (replacement != null) await replacement.DisposeAsync();
            _audioBusy = false;
            RefreshSystemAudioState();
        }
    }

    private void OnSystemMixerChanged(float gain, bool mute)
    {
        ConfigureMixer(9, gain, mute);
    }

    private void MuteAllAudio(object sender, RoutedEventArgs args)
    {
        // Each fixed channel is muted with its stored gain kept, so unmuting later restores the
        // previous level.
        foreach (var channel in new[] { 0, 1, 9 })
            ConfigureMixer(channel, _mixerGains[channel], true);
        // Layers from both the draft and the applied scene are visited once per runtime id, so a
        // layer present in both is configured only once.
        foreach (var layer in _scene.Draft.Layers.Concat(_scene.Applied.Layers)
                     .Where(layer => StudioSceneAudioPolicy.HasAudio(layer))
                     .DistinctBy(layer => layer.RuntimeId))
            ConfigureLinkMixer(layer, SceneSourceAudio(layer).Item1, true);
        SynchronizeMixerWidgets();
        RebuildLinkMixerRows();
    }

    private void EnableMonitorOutput(object sender, RoutedEventArgs args)
    {
        // The restart state is refreshed before it's tested, so the decision uses the current
        // value.
        RefreshAudioRestartRequiredState();
        if (_session.AudioRestartRequired)
        {
            ShowAudioRestartRequired();
            return;
        }
        _session.UpdateMonitorOutput(true);
    }

    private void SaveAudioSettings(object sender, RoutedEventArgs args)
    {
        // Ignored while a save is already queued, the window is busy, or automatic persistence is
        // off; otherwise it clears the failure flag and records the current tick count in
        // _audioSaveAfter before queueing.
        if (_audioSaveQueued || _busy || !_automaticScenePersistenceAllowed) return;
        _audioSaveFailed = false;
        _audioSaveAfter = Environment.TickCount64;
        QueueAudioPersistence();
    }
}

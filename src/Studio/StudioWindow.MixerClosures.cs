/*
 * Handles the studio window's audio controls: mixer gain and mute for channels 0, 1 and 9 and for
 * scene layers, microphone listing and level checks, system sound capture, monitoring and saving
 * audio settings. The nested helpers hold a back-reference to the window and read and write its
 * shared fields directly. The async handlers record a workspace epoch, generation or revision
 * before awaiting, then check it again after each await. They drop their results once the window
 * has closed or a newer request has replaced them. SnapshotScope checks whether an image snapshot
 * still belongs to the live runtime of its source.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.System;

namespace SelvoNor.Studio;

sealed partial class StudioWindow : UserControl
{

    /// <summary>
    /// Ties a snapshot to its source id and window. IsCurrent holds only while the window is open
    /// and the runtime registered for the source is the snapshot's owner. The stored epoch must
    /// also equal the owner's, and a missing epoch reads as 0.
    /// </summary>
    private sealed class SnapshotScope
    {
        public int source;
        public ImageSnapshot snapshot;
        public StudioWindow window;

        internal bool IsCurrent() =>
            !window._closed &&
            window._runtimes.TryGetValue(source, out StudioSourceRuntime? runtime) &&
            runtime == snapshot.Owner &&
            window._epochs.GetValueOrDefault(source) == snapshot.Owner.Epoch;

        /// <summary>
        /// A layer matches only when it has the same source id and the snapshot owner's own Matches
        /// accepts it.
        /// </summary>
        internal bool Matches(StudioSceneLayer layer) =>
            layer.Source == source && snapshot.Owner.Matches(layer);
    }

    private sealed partial class AudioControls
    {
        public StudioWindow window;
        /// <summary>
        /// Raised by each refresh so that an older refresh still awaiting can tell it has been
        /// superseded.
        /// </summary>
        public int microphoneRefreshGeneration;
        public ComboBox microphone;
        public Button microphoneCheck;
        public ComboBox playback;
        public ToggleButton systemStart;

        internal void PrimaryMixerChanged(float gain, bool mute) => window.ConfigureMixer(0, gain, mute);

        internal void ResetPrimaryMixer(object sender, RoutedEventArgs e)
        {
            // Restores unity gain and unmutes channel 0, then pushes the stored values back into
            // the mixer widgets.
            window.ConfigureMixer(0, 1f, false);
            window.SynchronizeMixerWidgets();
        }

        internal async Task RefreshMicrophonesAsync()
        {
            // Taken before the await. If call A gets 1 and call B gets 2, A sees 1 != 2 when it
            // resumes and leaves the list alone.
            int generation = ++microphoneRefreshGeneration;
            // While an audio restart is pending, only the notice is shown and the list is left
            // unchanged.
            if (window._session.AudioRestartRequired)
            {
                window.ShowAudioRestartRequired();
                return;
            }
            try
            {
                var endpointOrder = new ahk();
                var (defaultId, endpoints) = await StudioMicrophoneSource.EndpointsAsync(false);
                if (window._closed || generation != microphoneRefreshGeneration)
                    return;
                endpointOrder.defaultId = defaultId;
                // The name map is rebuilt from scratch, and if an id repeats, the last name wins.
                window._audioEndpointNames.Clear();
                foreach (var endpoint in endpoints)
                    window._audioEndpointNames[endpoint.Item1] = endpoint.Item2;
                // A fixed entry with an empty id comes first. The endpoints follow, sorted
                // descending by endpointOrder.lrd (which has defaultId set) and projected through
                // endpointOrder.lre.
                microphone.ItemsSource = new[] { new MicrophoneChoice("", T("s_b0ff18420c"), false) }
                    .Concat(endpoints.OrderByDescending(endpointOrder.lrd).Select(endpointOrder.lre))
                    .ToArray();
                microphone.SelectedIndex = 0;
            }
            catch
            {
                // On failure the list becomes a single empty-id entry, but only if this refresh is
                // still the newest.
                if (window._closed || generation != microphoneRefreshGeneration)
                    return;
                microphone.ItemsSource = new[] { new MicrophoneChoice("", T("s_c9383e0700"), false) };
                microphone.SelectedIndex = 0;
            }
        }

        internal async void MicrophoneSelected(object sender, SelectionChangedEventArgs e)
        {
            // Ignores a null selection or any item that is not a MicrophoneChoice.
            if (microphone.SelectedItem is MicrophoneChoice choice)
                await window.SelectMicrophoneAsync(choice);
        }

        internal void MicrophoneMixerChanged(float gain, bool mute) => window.ConfigureMixer(1, gain, mute);

        internal async void RefreshMicrophonesClicked(object sender, RoutedEventArgs e)
        {
            // Refreshes only when no audio work is running and no microphone is open, either on
            // its own or through the primary input.
            if (!window._audioBusy && window._microphone == null && !window._microphoneUsesPrimary)
                await RefreshMicrophonesAsync();
        }

        internal async void CheckMicrophoneClicked(object sender, RoutedEventArgs e)
        {
            long workspace = window.CaptureDirectorWorkspaceEpoch();
            // A workspace epoch of 0 means there is no workspace to check against.
            if (workspace == 0 || !window._started || window._closed || window._audioBusy)
                return;
            if (window._microphone == null && !window._microphoneUsesPrimary)
            {
                window._microphoneState.Text = T("");
                return;
            }
            // A newer check, or MicrophoneCheckClosed raising this revision, stops this loop at
            // its next step.
            int revision = ++window._microphoneCheckRevision;
            StudioMicrophoneSource? source = window._microphone;
            bool usesPrimary = window._microphoneUsesPrimary;
            // A microphone that shares the primary input is read on channel 0, otherwise on
            // channel 1.
            int channel = usesPrimary ? 0 : 1;
            microphoneCheck.IsEnabled = false;
            microphone.IsEnabled = false;
            bool heard = false;
            double peak = 0;
            try
            {
                try
                {
                    // 40 polls with a 200 ms delay each, so about 8 seconds of listening.
                    for (int step = 0; step < 40; step++)
                    {
                        // Exits early if the workspace or revision changed, or the microphone
                        // selection changed. The finally block still runs.
                        if (!window.IsDirectorWorkspaceCurrent(workspace) ||
                            revision != window._microphoneCheckRevision ||
                            source != window._microphone ||
                            usesPrimary != window._microphoneUsesPrimary)
                            return;
                        int activity = StudioNative.cc_studio_audio_activity(channel);
                        peak = Math.Max(peak, StudioNative.cc_studio_audio_input_peak(channel));
                        // Activity values 1 and 2 both count as heard, but only 1 shows a live
                        // level.
                        heard |= activity is 1 or 2;
                        // The peak is converted to dB with a floor of 0.001, so silence shows -60
                        // dB and a peak of 0.1 shows -20 dB.
                        window._microphoneState.Text = activity == 1
                            ? T("") + $"{20d * Math.Log10(Math.Max(peak, 0.001)):F0} dB"
                            : T("");
                        await Task.Delay(200);
                    }
                    if (!window.IsDirectorWorkspaceCurrent(workspace) || revision != window._microphoneCheckRevision)
                        return;
                    // A peak above 0.001 decides the result before the heard flag is considered.
                    window._microphoneState.Text = peak > 0.001
                        ? T("s_06181ffa70")
                        : heard ? T("") : T("");
                }
                catch
                {
                    if (window.IsDirectorWorkspaceCurrent(workspace) && revision == window._microphoneCheckRevision)
                        window._microphoneState.Text = T("s_205061f22d");
                }
            }
            finally
            {
                // The controls are re-enabled only while the workspace is still current.
                if (window.IsDirectorWorkspaceCurrent(workspace))
                {
                    microphoneCheck.IsEnabled = true;
                    microphone.IsEnabled = true;
                }
            }
        }

        internal void MicrophoneCheckClosed(object sender, object e)
        {
            // Raising the revision ends a running check at its next poll, and the controls are
            // released right away.
            window._microphoneCheckRevision++;
            microphoneCheck.IsEnabled = true;
            microphone.IsEnabled = true;
        }

        internal async void SystemSoundToggled(object sender, RoutedEventArgs e)
        {
            long workspace = window.CaptureDirectorWorkspaceEpoch();
            if (workspace == 0 || !window._started || window._closed || window._audioBusy)
            {
                // The toggle is reset to show whether a system sound source actually exists.
                systemStart.IsChecked = window._systemSound != null;
                return;
            }
            if (systemStart.IsChecked == true && window._session.AudioRestartRequired)
            {
                systemStart.IsChecked = false;
                window.ShowAudioRestartRequired();
                return;
            }
            // Blocks the microphone check and refresh handlers, and this one, until the finally
            // block clears it.
            window._audioBusy = true;
            StudioMicrophoneSource? started = null;
            try
            {
                try
                {
                    StudioMicrophoneSource? previous = window._systemSound;
                    // The field is cleared before disposal, so no other handler sees a source that
                    // is being disposed.
                    window._systemSound = null;
                    if (previous != null)
                        await previous.DisposeAsync();
                    if (!window.IsDirectorWorkspaceCurrent(workspace))
                        return;
                    if (systemStart.IsChecked == true && playback.SelectedItem is MicrophoneChoice choice)
                    {
                        // Capture for channel 9, the same channel that SystemMixerChanged
                        // configures.
                        started = new StudioMicrophoneSource(9, true);
                        await started.StartAsync(choice.Id);
                        if (!window.IsDirectorWorkspaceCurrent(workspace))
                            return;
                        window._systemSound = started;
                        // Ownership passes to the window. Clearing started stops the finally block
                        // from disposing it. If the workspace went stale after StartAsync, started
                        // stays set and is disposed there.
                        started = null;
                    }
                    systemStart.Content = window._systemSound != null ? T("") : T("s_6bc9561585");
                    // The playback picker stays locked while capture runs.
                    playback.IsEnabled = window._systemSound == null;
                }
                catch
                {
                    // On any failure, whatever source is assigned is torn down and the toggle is
                    // unchecked.
                    StudioMicrophoneSource? current = window._systemSound;
                    window._systemSound = null;
                    if (current != null)
                        await current.DisposeAsync();
                    systemStart.IsChecked = false;
                    if (window.IsDirectorWorkspaceCurrent(workspace))
                        window._draftStatus.Text = T("s_a8a3659361");
                }
            }
            finally
            {
                if (started != null)
                    await started.DisposeAsync();
                window._audioBusy = false;
                window.RefreshSystemAudioState();
            }
        }

        internal void SystemMixerChanged(float gain, bool mute) => window.ConfigureMixer(9, gain, mute);

        internal void MuteAllClicked(object sender, RoutedEventArgs e)
        {
            foreach (int channel in new[] { 0, 1, 9 })
                window.ConfigureMixer(channel, window._mixerGains[channel], true);
            // Layers with audio from both the draft and applied scenes, deduplicated by RuntimeId
            // so a layer in both is configured once.
            foreach (StudioSceneLayer layer in window._scene.Draft.Layers
                         .Concat(window._scene.Applied.Layers)
                         .Where(layer => StudioSceneAudioPolicy.HasAudio(layer))
                         .DistinctBy(layer => layer.RuntimeId))
                window.ConfigureLinkMixer(layer, window.SceneSourceAudio(layer).Item1, true);
            window.SynchronizeMixerWidgets();
            window.RebuildLinkMixerRows();
        }

        internal void MonitorClicked(object sender, RoutedEventArgs e)
        {
            // The restart flag is refreshed first so the check below uses current state.
            window.RefreshAudioRestartRequiredState();
            if (window._session.AudioRestartRequired)
            {
                window.ShowAudioRestartRequired();
                return;
            }
            window._session.UpdateMonitorOutput(true);
        }

        internal void SaveAudioClicked(object sender, RoutedEventArgs e)
        {
            // Does nothing if a save is already queued, the window is busy, or automatic scene
            // persistence is not allowed.
            if (window._audioSaveQueued || window._busy || !window._automaticScenePersistenceAllowed)
                return;
            window._audioSaveFailed = false;
            // The failure flag is cleared and _audioSaveAfter is stamped with the current tick
            // count before the save is queued.
            window._audioSaveAfter = Environment.TickCount64;
            window.QueueAudioPersistence();
        }
    }
}

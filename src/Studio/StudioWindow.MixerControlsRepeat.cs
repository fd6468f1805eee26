/*
 * Builds the audio mixer section. It adds a header with microphone, system-audio and sound-status
 * flyouts, plus a horizontally scrolling strip of rows for tracks 0, 1 and 9 followed by the link
 * rows. Row callbacks write _mixerGains and _mixerMutes and queue a mixer update. Edits that
 * change which channels exist run inside QueueMixerStateMutation, where they save the scene audio
 * settings and rebuild the rows. The system-audio start button also awaits a save and a feature
 * commit, and reloads the mixer afterwards whether or not the commit succeeded.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System.Runtime.InteropServices;
using Microsoft.Graphics.Display;
using SelvoNor.CoreLogic;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Storage;
using Windows.Storage.Streams;
using global::System.Diagnostics;
using global::System.IO.Compression;
using global::System.Linq;
using global::System.Text;
using Windows.ApplicationModel.DataTransfer;
using Windows.Media.Audio;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using Windows.Media.Render;
using ABI.WinRT;
using WinRT;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// The pending channel order is synchronized before rows are built, and the old rows are
    /// cleared so a rebuild does not duplicate them.
    /// </summary>
    private void BuildMixerControls(StackPanel controls)
    {
        SynchronizeAudioChannelOrder(_pendingSceneAudio);
        _audioMixerRows.Children.Clear();
        var split = new StackPanel { Spacing = 8 };
        var head = new Grid { ColumnSpacing = 8 };
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The title fills the star column while the action buttons sit in the auto-sized column to
        // its right.
        head.Children.Add(BuildScopeHeader(T("s_e87802d728"), T("s_f6814c0360"), V2GuideFeature.audioMix));
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        Grid.SetColumn(actions, 1);
        head.Children.Add(actions);
        split.Children.Add(head);

        // Track 0 writes its gain and mute directly and queues an update without going through the
        // mutation queue.
        _audioMixerRows.Children.Add(BuildAudioRow(T("s_e2c63661f5"), 0, (gain, mute) => { _mixerGains[0] = gain; _mixerMutes[0] = mute; _ = QueueAudioMixerUpdateAsync(); }, _mixerGains[0], _mixerMutes[0]));
        var addMicrophone = new Button { Content = T("s_702ea93379") };
        // Adding the microphone channel, saving, rebuilding rows and queueing the update run as
        // one queued mutation, so the rows never show a half-applied state.
        addMicrophone.Click += delegate { QueueMixerStateMutation(() => { AddSceneMicrophoneChannel(); SaveSceneAudioSettings(); RebuildMixerRows(); _ = QueueAudioMixerUpdateAsync(); }); };
        var microphone = new ComboBox { DisplayMemberPath = nameof(AudioSourceDevice.Name), HorizontalAlignment = HorizontalAlignment.Stretch, Header = T("s_e5b475973b") };
        AutomationProperties.SetAutomationId(microphone, "StudioMicrophoneDevice");
        var microphoneRefreshGeneration = 0;
        RefreshMicrophones();
        microphone.SelectionChanged += delegate
        {
            QueueMixerStateMutation(() =>
            {
                // The device gain is taken over only when an active microphone exists; ?? keeps
                // the current track 1 gain when the device reports none.
                if (GetActiveMicrophoneIndex() >= 0)
                {
                    _mixerGains[1] = GetMicrophoneGain() ?? _mixerGains[1];
                    SaveSceneAudioSettings();
                }

                RebuildMixerRows();
                _ = QueueAudioMixerUpdateAsync();
            });
        };
        var microphoneSettings = new StackPanel { Spacing = 6 };
        AutomationProperties.SetAutomationId(microphoneSettings, "StudioMicrophoneSettings");
        microphoneSettings.Children.Add(microphone);
        microphoneSettings.Children.Add(_microphoneState);

        _audioMixerRows.Children.Add(BuildAudioRow(T("s_2075ac612c"), 1, (gain, mute) =>
        {
            // The live microphone gets the new gain and mute at once through
            // SetMicrophoneMixerState, while the track 1 mixer values are updated through the
            // mutation queue.
            _microphoneGain = gain; _microphoneMute = mute; SetMicrophoneMixerState();
            QueueMixerStateMutation(() => { _mixerGains[1] = gain; _mixerMutes[1] = mute; _ = QueueAudioMixerUpdateAsync(); });
        }, _mixerGains[1], _mixerMutes[1]));
        var refreshMicrophone = new Button { Content = T("s_409343c697") };
        AutomationProperties.SetAutomationId(refreshMicrophone, "StudioMicrophoneRefresh");
        refreshMicrophone.Click += delegate { RefreshMicrophones(); Toast(T("s_0f55f317a8"), result: true); };
        microphoneSettings.Children.Add(refreshMicrophone);
        var microphoneCheck = new Button { Content = T("s_1817749b76") };
        AutomationProperties.SetAutomationId(microphoneCheck, "StudioMicrophoneCheck");
        microphoneCheck.Click += delegate { SetMicrophoneCheck(!microphoneChecking); };
        microphoneSettings.Children.Add(microphoneCheck);
        var microphoneSettingsFlyout = new Flyout { Content = microphoneSettings };
        // Closing the flyout always ends the microphone check, so it does not keep running out of
        // sight.
        microphoneSettingsFlyout.Closed += delegate { SetMicrophoneCheck(false); };
        var microphoneButton = new Button { Content = T("s_e5b475973b"), Flyout = microphoneSettingsFlyout };
        AutomationProperties.SetAutomationId(microphoneButton, "StudioMicrophoneSettings");
        actions.Children.Add(microphoneButton);
        var outputPanel = new StackPanel { Spacing = 6 };
        outputPanel.Children.Add(new TextBlock { Text = T("s_529d160eda"), TextWrapping = TextWrapping.Wrap, FontSize = 12 });
        var playback = new ComboBox { DisplayMemberPath = nameof(AudioSourceDevice.Name), Header = T("s_529d160eda"), HorizontalAlignment = HorizontalAlignment.Stretch };
        AutomationProperties.SetAutomationId(outputPanel, "StudioSystemAudioSettings");
        AutomationProperties.SetAutomationId(playback, "StudioSystemAudioDevice");
        RefreshPlaybackDevices();
        outputPanel.Children.Add(playback);
        // Kept in a field so other code can reach the playback selector and start toggle after
        // this method returns.
        _systemPlayback = playback;
        var systemStart = new ToggleButton { Content = T("s_6bc9561585") };
        AutomationProperties.SetAutomationId(systemStart, "StudioSystemAudioStart");
        _systemStart = systemStart;
        // Adds the system audio channel through a mutation that defers reloading until the save.
        // It then awaits the save and the feature commit. On failure it records an incident,
        // clears the recording latch and refreshes the mixer. The finally block reloads the mixer
        // if the control is still loaded and starts another save.
        systemStart.Click += async delegate
        {
            QueueMixerStateMutation(() =>
            {
                var playbackIndex = GetActivePlaybackIndex();
                // The channel is added before any gain is read, so it exists even when no playback
                // device is active.
                AddSceneSystemAudioChannel();
                if (playbackIndex >= 0)
                {
                    _mixerGains[9] = GetSystemAudioGain() ?? _mixerGains[9];
                    SaveSceneAudioSettings();
                }

                RebuildMixerRows();
                _ = QueueAudioMixerUpdateAsync();
            }, deferReloadUntilSave: true);
            try
            {
                await SaveSceneAudioSettingsAsync();
                await CommitSystemAudioFeatureAsync();
            }
            catch (Exception ex)
            {
                _ = DiagnosticIncident.CaptureAsync("StudioSystemAudioCommit", ex);
                SetRecordingLatch(false);
                _ = UpdateAudioMixerAsync();
            }
            finally { if (IsLoaded) MutateMixerState(ReloadMixer); _ = SaveSceneAudioSettingsAsync(); }
        };
        outputPanel.Children.Add(systemStart);
        // The system audio row is labelled with the machine name so it identifies the local
        // computer's sound.
        _audioMixerRows.Children.Add(BuildAudioRow(Environment.MachineName + " · " + T("s_8319db6d84"), 9, (gain, mute) => { _mixerGains[9] = gain; _mixerMutes[9] = mute; _ = QueueAudioMixerUpdateAsync(); }, _mixerGains[9], _mixerMutes[9]));
        outputPanel.MaxWidth = 380;
        var systemButton = new Button { Content = T("s_e400946af7"), Flyout = new Flyout { Content = outputPanel } };
        ToolTipService.SetToolTip(systemButton, T("s_e400946af7"));
        AutomationProperties.SetAutomationId(systemButton, "StudioSystemAudioButton");
        actions.Children.Add(systemButton);
        // Link rows are appended after the three fixed rows.
        RebuildLinkMixerRows();
        var mixerScroll = new ScrollViewer { Content = _audioMixerRows, HorizontalScrollMode = ScrollMode.Enabled, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollMode = ScrollMode.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
        AutomationProperties.SetAutomationId(mixerScroll, "StudioAudioChannels");
        // Index 1 places the scrolling channel strip directly under the header row.
        split.Children.Insert(1, mixerScroll);
        var refresh = new Button { Content = T("s_3bbb67530f") };
        // Refresh re-reads meters, playback devices, microphones and link rows in one click.
        refresh.Click += delegate { Compositor.Meter(_audioMeters); RefreshPlaybackDevices(); RefreshMicrophones(); RebuildLinkMixerRows(); };
        var soundPanel = new StackPanel { Spacing = 8, MaxWidth = 360 };
        soundPanel.Children.Add(addMicrophone);
        soundPanel.Children.Add(_audioMeters);
        soundPanel.Children.Add(refresh);
        _audioRestartNotice = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, Visibility = Visibility.Collapsed };
        AutomationProperties.SetAutomationId(_audioRestartNotice, "StudioAudioRestartRequired");
        soundPanel.Children.Add(_audioRestartNotice);
        _retryMonitor = new Button();
        AutomationProperties.SetAutomationId(_retryMonitor, "StudioMonitorRetry");
        _retryMonitor.Click += delegate { _ = RetryMonitorPublicationAsync(); };
        soundPanel.Children.Add(_retryMonitor);
        RefreshAudioRestartRequiredState();
        _soundStatus = new Button { Content = new FontIcon { Glyph = "\uE713", FontSize = 14 }, Flyout = new Flyout { Content = soundPanel } };
        ToolTipService.SetToolTip(_soundStatus, T("s_e5d830e043"));
        AutomationProperties.SetName(_soundStatus, T("s_e5d830e043"));
        AutomationProperties.SetAutomationId(_soundStatus, "StudioSoundStatus");
        actions.Children.Add(_soundStatus);
        // Runs again now that _soundStatus is assigned.
        RefreshAudioRestartRequiredState();
        _retryAudioSave = new Button { Content = T("s_c344f8e79a"), Visibility = Visibility.Collapsed };
        _retryAudioSave.Click += delegate { _ = RetrySceneAudioSaveAsync(); };
        soundPanel.Children.Add(_retryAudioSave);
        controls.Children.Add(split);
        // Channel visibility is applied last, after every row has been added.
        UpdateAudioChannelVisibility();
    }
}

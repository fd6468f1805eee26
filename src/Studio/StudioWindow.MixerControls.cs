/*
 * Builds the audio mixer section of the studio window: a header with microphone, system audio and
 * sound status flyouts, and a horizontally scrolling strip of channel rows. Each fixed row passes
 * its channel index to ConfigureMixer and reads its starting gain and mute from the shared
 * _mixerGains and _mixerMutes arrays. Device lists load without being awaited, so the flyouts open
 * before their combo boxes are filled. Link rows, restart-required state and channel visibility
 * are refreshed only after the controls they rely on have been created.
 */
using SelvoNor.CoreLogic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private void BuildMixerControls(StackPanel controls)
    {
        // The channel order is synchronized before the rows are cleared and rebuilt, so the
        // rebuilt rows follow the pending scene's audio order.
        SynchronizeAudioChannelOrder(_pendingSceneAudio);
        // The shared row panel is cleared first because each call appends rows to it again, which
        // would otherwise leave duplicate channels.
        _audioMixerRows.Children.Clear();

        var mixer = new StackPanel { Spacing = 8 };
        var header = new Grid { ColumnSpacing = 8 };
        // The star column lets the scope header take the free width, while the auto column keeps
        // the action buttons at their natural size on the right.
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.Children.Add(BuildScopeHeader(T(""), T("s_f6814c0360"), V2GuideFeature.audioMix));
        var headerActions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        Grid.SetColumn(headerActions, 1);
        header.Children.Add(headerActions);
        mixer.Children.Add(header);

        // Channel 0 is the primary row. Its reset button is created here but added to the sound
        // status flyout further down.
        _audioMixerRows.Children.Add(BuildAudioRow(T(""), 0, (gain, mute) => ConfigureMixer(0, gain, mute), _mixerGains[0], _mixerMutes[0], false, null));
        var audioAction = new Button { Content = T("s_702ea93379") };
        audioAction.Click += ResetPrimaryMixer;

        // Microphone settings flyout
        microphone = new ComboBox
        {
            DisplayMemberPath = "Name",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Header = T(""),
        };
        AutomationProperties.SetAutomationId(microphone, "StudioMicrophoneDevice");
        // The discarded task fills the device list in the background, and the selection handler is
        // attached right after the refresh starts.
        _ = RefreshMicrophonesAsync();
        microphone.SelectionChanged += OnMicrophoneSelectionChanged;

        var microphoneSettings = new StackPanel { Spacing = 6 };
        AutomationProperties.SetAutomationId(microphoneSettings, "StudioMicrophoneSettings");
        microphoneSettings.Children.Add(microphone);
        microphoneSettings.Children.Add(_microphoneState);
        _audioMixerRows.Children.Add(BuildAudioRow(T(""), 1, (gain, mute) => ConfigureMixer(1, gain, mute), _mixerGains[1], _mixerMutes[1], false, null));

        var microphoneRefresh = new Button { Content = T("") };
        AutomationProperties.SetAutomationId(microphoneRefresh, "StudioMicrophoneRefresh");
        microphoneRefresh.Click += RefreshMicrophonesOnDemand;
        microphoneSettings.Children.Add(microphoneRefresh);

        microphoneCheck = new Button { Content = T("") };
        AutomationProperties.SetAutomationId(microphoneCheck, "StudioMicrophoneCheck");
        microphoneCheck.Click += CheckMicrophone;
        microphoneSettings.Children.Add(microphoneCheck);

        var microphoneFlyout = new Flyout { Content = microphoneSettings };
        // Closing the flyout stops any microphone check that is still running, so a check cannot
        // outlive its visible panel.
        microphoneFlyout.Closed += CancelMicrophoneCheck;
        var microphoneButton = new Button { Content = T(""), Flyout = microphoneFlyout };
        AutomationProperties.SetAutomationId(microphoneButton, "StudioMicrophoneSettings");
        headerActions.Children.Add(microphoneButton);

        // System audio settings flyout
        var systemSettings = new StackPanel { Spacing = 6 };
        systemSettings.Children.Add(new TextBlock { Text = T(""), TextWrapping = TextWrapping.Wrap, FontSize = 12 });
        playback = new ComboBox
        {
            DisplayMemberPath = "Name",
            Header = T(""),
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        AutomationProperties.SetAutomationId(systemSettings, "StudioSystemAudioSettings");
        AutomationProperties.SetAutomationId(playback, "StudioSystemAudioDevice");
        _ = RefreshPlaybackDevicesAsync();
        systemSettings.Children.Add(playback);
        // The combo box is also kept in _systemPlayback, which gives other members access to it
        // beyond this build.
        _systemPlayback = playback;

        systemStart = new ToggleButton { Content = T("s_6bc9561585") };
        AutomationProperties.SetAutomationId(systemStart, "StudioSystemAudioStart");
        _systemStart = systemStart;
        systemStart.Click += AttachSystemAsync;
        systemSettings.Children.Add(systemStart);
        // Channel 9 is the system audio row. Its label joins the machine name to a translated
        // suffix.
        _audioMixerRows.Children.Add(BuildAudioRow(Environment.MachineName + " · " + T(""), 9, (gain, mute) => ConfigureMixer(9, gain, mute), _mixerGains[9], _mixerMutes[9], false, null));
        systemSettings.MaxWidth = 380;

        var systemButton = new Button { Content = T(""), Flyout = new Flyout { Content = systemSettings } };
        ToolTipService.SetToolTip(systemButton, T(""));
        AutomationProperties.SetAutomationId(systemButton, "StudioSystemAudioButton");
        headerActions.Children.Add(systemButton);
        // Link rows are rebuilt only after the three fixed channel rows exist in _audioMixerRows.
        RebuildLinkMixerRows();

        var channels = new ScrollViewer
        {
            Content = _audioMixerRows,
            HorizontalScrollMode = ScrollMode.Enabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollMode = ScrollMode.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        AutomationProperties.SetAutomationId(channels, "StudioAudioChannels");
        // Index 1 places the channel strip directly below the header. At this point the header is
        // the only child, so this is the same as appending.
        mixer.Children.Insert(1, channels);

        // Sound status flyout
        var audioSecondaryAction = new Button { Content = T("s_3bbb67530f") };
        audioSecondaryAction.Click += MuteAllAudio;
        var soundPanel = new StackPanel { Spacing = 8, MaxWidth = 360 };
        soundPanel.Children.Add(audioAction);
        soundPanel.Children.Add(_audioMeters);
        soundPanel.Children.Add(audioSecondaryAction);

        _audioRestartNotice = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, Visibility = Visibility.Collapsed };
        AutomationProperties.SetAutomationId(_audioRestartNotice, "StudioAudioRestartRequired");
        soundPanel.Children.Add(_audioRestartNotice);

        _retryMonitor = new Button();
        AutomationProperties.SetAutomationId(_retryMonitor, "StudioMonitorRetry");
        _retryMonitor.Click += EnableMonitorOutput;
        soundPanel.Children.Add(_retryMonitor);
        // This first refresh runs once the restart notice and the monitor retry button exist.
        RefreshAudioRestartRequiredState();

        _soundStatus = new Button
        {
            Content = new FontIcon { Glyph = "\uE713", FontSize = 14 },
            Flyout = new Flyout { Content = soundPanel },
        };
        ToolTipService.SetToolTip(_soundStatus, T(""));
        AutomationProperties.SetName(_soundStatus, T(""));
        AutomationProperties.SetAutomationId(_soundStatus, "StudioSoundStatus");
        headerActions.Children.Add(_soundStatus);
        // The refresh is repeated after _soundStatus is assigned, so any restart-required state
        // shown on the status button matches the current state.
        RefreshAudioRestartRequiredState();

        // The save retry button stays collapsed until something makes it visible; it only calls
        // SaveAudioSettings again.
        _retryAudioSave = new Button { Content = T(""), Visibility = Visibility.Collapsed };
        _retryAudioSave.Click += SaveAudioSettings;
        soundPanel.Children.Add(_retryAudioSave);

        controls.Children.Add(mixer);
        // Channel visibility is applied last, after every row, including the link rows, has been
        // added.
        UpdateAudioChannelVisibility();
    }
}

using System;
using System.Linq;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.WinUI.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Graphics;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private FrameworkElement BuildAudioRow(
        string title, int track, Action<float, bool> configure, float initialGain, bool initialMute,
        bool link = false, StudioSceneLayer? source = null)
    {
        var identity = AudioIdentity(track, source);
        var stack = new StackPanel { Spacing = 2, Width = 146, Padding = new Thickness(5) };
        AutomationProperties.SetAutomationId(stack, "StudioAudioChannel" + track);
        var label = new TextBlock { Text = title, FontSize = 12, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis, HorizontalAlignment = HorizontalAlignment.Stretch };
        var titleRow = new Grid { ColumnSpacing = 3 };
        titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        ToolTipService.SetToolTip(label, title);
        titleRow.Children.Add(label);
        var earlier = new Button { Content = T("Earlier"), MinWidth = 0, MinHeight = 26, Padding = new Thickness(8, 2, 8, 2) };
        var later = new Button { Content = T("Later"), MinWidth = 0, MinHeight = 26, Padding = new Thickness(8, 2, 8, 2) };
        earlier.Click += (_, _) => MoveAudioChannel(identity, -1);
        later.Click += (_, _) => MoveAudioChannel(identity, 1);
        var orderActions = new StackPanel { Spacing = 4 };
        orderActions.Children.Add(earlier);
        orderActions.Children.Add(later);
        var moveOrder = new Button
        {
            Content = "↕",
            MinWidth = 24,
            MinHeight = 24,
            Padding = new Thickness(3),
            Flyout = new Flyout { Content = orderActions }
        };
        AutomationProperties.SetAutomationId(moveOrder, "StudioAudioReorder." + (identity.Role == StudioSceneAudioRole.Source ? identity.SourceId.ToString("N") : identity.Role.ToString()));
        AutomationProperties.SetName(moveOrder, title + " " + T("reorder shared-audio channel"));
        ToolTipService.SetToolTip(moveOrder, T("s_1245c4719e"));
        Grid.SetColumn(moveOrder, 1);
        titleRow.Children.Add(moveOrder);
        stack.Children.Add(titleRow);
        var audioState = new TextBlock
        {
            FontSize = 10,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        AutomationProperties.SetAutomationId(audioState, "StudioAudioState" + track);
        stack.Children.Add(audioState);
        var fader = new Grid { ColumnSpacing = 6, Height = 84, HorizontalAlignment = HorizontalAlignment.Center };
        fader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
        fader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(13) });
        fader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

        var scaleLabels = new Grid();
        scaleLabels.Children.Add(new TextBlock { Text = "0", FontSize = 9, VerticalAlignment = VerticalAlignment.Top });
        scaleLabels.Children.Add(new TextBlock { Text = "−30", FontSize = 9, VerticalAlignment = VerticalAlignment.Center });
        scaleLabels.Children.Add(new TextBlock { Text = "−60", FontSize = 9, VerticalAlignment = VerticalAlignment.Bottom });
        fader.Children.Add(scaleLabels);

        var meter = new StackPanel { Spacing = 0, VerticalAlignment = VerticalAlignment.Center };
        var bars = new Border[24];
        for (int i = 23; i >= 0; i--)
        {
            bars[i] = new Border { Height = 3, CornerRadius = new CornerRadius(1), Background = new SolidColorBrush(Windows.UI.Color.FromArgb(36, 128, 128, 128)) };
            meter.Children.Add(bars[i]);
        }
        AutomationProperties.SetName(meter, title + " " + T("input level"));
        Grid.SetColumn(meter, 1);
        fader.Children.Add(meter);

        var gain = new Slider
        {
            Orientation = Orientation.Vertical,
            Minimum = 0,
            Maximum = 1,
            Value = StudioGainControl.ToPosition(initialGain),
            StepFrequency = 0.00001,
            SmallChange = 0.0075,
            LargeChange = 0.075,
            Height = 84,
            Width = 30
        };
        AutomationProperties.SetAutomationId(gain, "StudioAudioGain" + track);
        AutomationProperties.SetName(gain, title + " " + T("gain fader"));
        ToolTipService.SetToolTip(gain, title);
        Grid.SetColumn(gain, 2);
        fader.Children.Add(gain);
        stack.Children.Add(fader);
        var percentRow = new Grid();
        percentRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        percentRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var decibels = new TextBlock { Text = "−∞ dB", FontSize = 10 };
        percentRow.Children.Add(decibels);
        var percent = new NumberBox
        {
            Value = initialGain * 100f,
            Minimum = 0,
            Maximum = 400,
            SmallChange = 1,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Hidden,
            Width = 58,
            MinHeight = 24,
            FontSize = 10
        };
        AutomationProperties.SetAutomationId(percent, "StudioAudioPercent" + track);
        AutomationProperties.SetName(percent, title + " " + T("level percentage"));
        ToolTipService.SetToolTip(percent, T("Gain percentage and decibels"));
        Grid.SetColumn(percent, 1);
        percentRow.Children.Add(percent);
        stack.Children.Add(percentRow);

        var include = new ToggleSwitch { IsOn = !initialMute, OnContent = "", OffContent = "", MinWidth = 0, MinHeight = 26, Width = 40 };
        var includeRow = new Grid();
        includeRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        includeRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        includeRow.Children.Add(new TextBlock { Text = T("s_ea42945a27"), FontSize = 10, VerticalAlignment = VerticalAlignment.Center });
        Grid.SetColumn(include, 1);
        includeRow.Children.Add(include);
        AutomationProperties.SetAutomationId(include, "StudioAudioInclude" + track);
        AutomationProperties.SetName(include, title + " " + T("record included"));

        var listen = new ToggleSwitch { IsOn = RouteListen(track, source), OnContent = "", OffContent = "", MinWidth = 0, MinHeight = 26, Width = 40 };
        var listenRow = new Grid();
        listenRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        listenRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        listenRow.Children.Add(new TextBlock { Text = T("s_f66aa75309"), FontSize = 10, VerticalAlignment = VerticalAlignment.Center });
        Grid.SetColumn(listen, 1);
        listenRow.Children.Add(listen);
        var switchRows = new Grid { ColumnSpacing = 4 };
        switchRows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        switchRows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        switchRows.Children.Add(includeRow);
        Grid.SetColumn(listenRow, 1);
        switchRows.Children.Add(listenRow);
        stack.Children.Add(switchRows);

        AutomationProperties.SetAutomationId(listen, "StudioAudioListen" + track);
        AutomationProperties.SetName(listen, title + " " + T("listen route"));
        ToolTipService.SetToolTip(listen, T("s_f2041c3786"));
        if (track == 9)
        {
            listenRow.Visibility = Visibility.Collapsed;
            ToolTipService.SetToolTip(includeRow, T("s_4bc46224af"));
        }
        listen.Toggled += (_, _) =>
        {
            if (_scene.Selected?.Id is not { } id) return;
            var value = StudioGainControl.ToGain(gain.Value);
            var muted = !include.IsOn;
            var gainPercent = float.IsFinite(value) ? value * 100.0 : 0.0;
            var gainOnly = Math.Abs(gainPercent - percent.Value) <= 0.000_001;
            var instantMix = _session != null && _scene.Applied?.Id == id && _session.RuntimeSceneMatches(_scene.Applied.Layers);
            if (source is null)
            {
                _pendingSceneAudio = instantMix
                    ? SetSceneAudio(StudioSceneAudioRole.Microphone, 1, null, value, muted, null, gainOnly)
                    : StudioAudioRuntimePolicy.RememberMicrophone(
                        _pendingSceneAudio ?? CaptureSceneAudio(),
                        StudioAudioCatalog.InitialMicrophoneGain,
                        StudioAudioCatalog.InitialMicrophoneMuted,
                        value,
                        muted,
                        gainOnly ? null : UseMeasuredRate(),
                        gainOnly);
            }
            else
            {
                _pendingSceneAudio = StudioSceneAudioPolicy.RememberLink(
                    _pendingSceneAudio ?? CaptureSceneAudio(),
                    _scene.Applied?.Layers,
                    source,
                    instantMix,
                    value,
                    muted,
                    RouteListen(track, source),
                    gainOnly ? null : UseMeasuredRate(),
                    gainOnly);
            }
            if (instantMix)
            {
                if (source is null)
                    _vm.StudioAudioService.RouteMonitor(id, StudioRuntimeLayerIndex.Microphone, listen.IsOn);
                else
                {
                    StudioNative.cc_studio_audio_config(source.Source + 1, value, muted ? 1 : 0);
                    UpdateMonitorRoutes();
                }
            }
            ScheduleAudioPersistence();
        };
        var updatingPercent = false;
        gain.ValueChanged += (_, e) =>
        {
            if (_syncingMixerControls || _scene.Selected?.Id is not { } id) return;
            var value = StudioGainControl.ToGain(e.NewValue);
            var muted = !include.IsOn;
            var gainPercent = value * 100.0;
            var gainOnly = Math.Abs(gainPercent - percent.Value) <= 0.000_001;
            if (source is not null)
            {
                ConfigureLinkMixer(source, value, muted);
                return;
            }
            var instantMix = _session!.RuntimeSceneMatches(_scene.Applied!.Layers);
            if (track == 1)
            {
                _pendingSceneAudio = StudioSceneAudioPolicy.RememberMicrophone(
                    _pendingSceneAudio ?? CaptureSceneAudio(), instantMix,
                    StudioAudioCatalog.InitialMicrophoneGain, StudioAudioCatalog.InitialMicrophoneMuted,
                    value, muted, gainOnly ? null : UseMeasuredRate(), gainOnly);
                if (instantMix)
                    _session!.ConfigureAudio(1, value, !include.IsOn, gainOnly ? null : UseMeasuredRate(), gainOnly);
            }
            else
            {
                _pendingSceneAudio = instantMix
                    ? null
                    : StudioSceneAudioPolicy.Remember(
                        _pendingSceneAudio ?? CaptureSceneAudio(), layer => false,
                        StudioSceneAudioRole.System, 0, StudioAudioCatalog.InitialSystemGain,
                        StudioAudioCatalog.InitialSystemMuted, value, muted,
                        null, gainOnly);
                if (instantMix)
                    _session!.ConfigureAudio(0, value, !include.IsOn, gainOnly ? null : UseMeasuredRate(), gainOnly);
                else if (!gainOnly) _pendingSceneAudio = null;
            }
            if (!updatingPercent) percent.Value = gainPercent;
            ScheduleAudioPersistence();
        };
        include.Toggled += (_, _) =>
        {
            if (_syncingMixerControls || _scene.Selected?.Id is not { } id) return;
            var value = StudioGainControl.ToGain(gain.Value);
            var muted = !include.IsOn;
            var gainPercent = value * 100.0;
            if (source is not null)
            {
                ConfigureLinkMixer(source, value, muted);
                return;
            }
            if (track == 1)
            {
                if (_session!.RuntimeSceneMatches(_scene.Applied!.Layers))
                {
                    _pendingSceneAudio = null;
                    _session!.ConfigureAudio(1, value, muted);
                }
                else
                    _pendingSceneAudio = StudioSceneAudioPolicy.RememberMicrophone(
                        _pendingSceneAudio ?? CaptureSceneAudio(), false,
                        StudioAudioCatalog.InitialMicrophoneGain, StudioAudioCatalog.InitialMicrophoneMuted,
                        value, muted);
            }
            else
            {
                _pendingSceneAudio = StudioSceneAudioPolicy.Remember(
                    _pendingSceneAudio ?? CaptureSceneAudio(), layer => false,
                    StudioSceneAudioRole.System, 0, StudioAudioCatalog.InitialSystemGain,
                    StudioAudioCatalog.InitialSystemMuted, value, muted);
                if (_session!.RuntimeSceneMatches(_scene.Applied!.Layers))
                    _session!.ConfigureAudio(0, value, muted);
            }
            if (!updatingPercent) percent.Value = gainPercent;
            ScheduleAudioPersistence();
        };
        percent.ValueChanged += (_, e) =>
        {
            if (updatingPercent || _syncingMixerControls) return;
            updatingPercent = true;
            gain.Value = StudioGainControl.ToPosition(e.NewValue / 100.0);
            updatingPercent = false;
        };
        gain.KeyDown += (_, args) =>
        {
            if (StudioGainControl.TryNext(gain.Value, args.Key, _vm.StudioTransportService.Audio.CtrlDown, out var next))
            {
                gain.Value = next;
                args.Handled = true;
            }
        };
        gain.PointerWheelChanged += (_, e) =>
        {
            uint perDetent = 3;
            var next = Math.Clamp(gain.Value + (double)e.GetCurrentPoint(gain).Properties.MouseWheelDelta / 120.0 * perDetent * StudioGainControl.MinimumPositionStep,
                gain.Minimum, gain.Maximum);
            gain.Value = next;
            e.Handled = true;
        };
        gain.DoubleTapped += (_, args) =>
        {
            if (StudioGainControl.IsUnityTarget(args.GetPosition(gain).Y, gain.ActualHeight))
            {
                gain.Value = StudioGainControl.ToPosition(1);
                args.Handled = true;
            }
        };
        if (!link) _mixerControls[track] = (gain, include);
        var panel = new Border
        {
            Child = stack,
            CornerRadius = new CornerRadius(7),
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(16, 128, 128, 128))
        };
        _trackMeters[track] = new AudioChannelView(panel, label, bars, decibels, audioState, gain, include, listen, source, earlier, later);
        SelvoNor.Views.V2FeatureGuideDialog.AttachWorkspaceHelp(panel,
            SelvoNor.CoreLogic.V2GuideFeature.audioMix);
        return panel;
    }

    private async Task SelectMicrophoneAsync(MicrophoneChoice choice)
    {
        var workspaceEpoch = CaptureDirectorWorkspaceEpoch();
        if (workspaceEpoch == 0L || !_started || _closed || _audioBusy) return;
        _audioBusy = true;
        StudioMicrophoneSource? pending = null;
        _microphoneCheckRevision = unchecked(_microphoneCheckRevision + 1);
        try
        {
            if (choice.Id.Length != 0 && _session!.AudioRestartRequired)
            {
                _microphoneState.Text = AudioRestartRequiredMessage();
                ShowAudioRestartRequired();
                return;
            }
            string? actual = null;
            if (choice.Id.Length != 0)
            {
                if (_primaryIdentityQuery == null || _primaryIdentityQuery.IsCompleted)
                    _primaryIdentityQuery = Task.Run(ReadActualPrimaryEndpoint);
                try { actual = await _primaryIdentityQuery.WaitAsync(TimeSpan.FromSeconds(1)).ConfigureAwait(true); }
                catch { }
                if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
                var integrated = _vm.SelectedVideoDevice?.IsCaptureCard != true && _vm.IsAudioEnabled;
                if (StudioAudioInputPolicy.RejectUnknownDefault(choice.IsDefault, actual, integrated))
                {
                    _microphoneState.Text = T("Microphone unchanged: current input was not verified. Choose a named microphone.");
                    return;
                }
            }
            var old = _microphone;
            _microphone = null;
            _microphoneUsesPrimary = false;
            if (old != null) await old.DisposeAsync().ConfigureAwait(true);
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            var usesPrimary = StudioAudioInputPolicy.ReusesPrimary(choice.Id, actual);
            if (usesPrimary)
            {
                _microphoneState.Text = T("Primary capture card audio");
            }
            else if (choice.Id.Length != 0)
            {
                pending = new StudioMicrophoneSource(1, false);
                await pending.StartAsync(choice.Id).ConfigureAwait(true);
                if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
                _microphone = pending;
                pending = null;
                _microphoneState.Text = choice.Name;
            }
            else
            {
                _microphoneState.Text = T("s_689477f368");
            }
            _microphoneUsesPrimary = usesPrimary;
            if (_mixerControls.TryGetValue(1, out var microphone))
                microphone.Item1.IsEnabled = microphone.Item2.IsEnabled = !_microphoneUsesPrimary;
        }
        catch
        {
            var failed = _microphone;
            _microphone = null;
            _microphoneUsesPrimary = false;
            if (failed != null) await failed.DisposeAsync().ConfigureAwait(true);
            if (IsDirectorWorkspaceCurrent(workspaceEpoch))
                _microphoneState.Text = T("Selected microphone could not start");
        }
        finally
        {
            if (pending != null) await pending.DisposeAsync().ConfigureAwait(true);
            _audioBusy = false;
            if (IsDirectorWorkspaceCurrent(workspaceEpoch) &&
                _trackMeters.TryGetValue(1, out var view))
            {
                view.Heading.Text = choice.Name;
                ToolTipService.SetToolTip(view.Heading, choice.Name);
            }
            UpdateAudioChannelVisibility();
        }
    }
    private void RememberAudioChannelOrderChange()
    {
        if (_sceneLibrary?.SelectedId != _appliedSceneId)
        {
            _pendingSceneAudio = CaptureSceneAudio();
            return;
        }
        ScheduleAudioPersistence();
    }
}

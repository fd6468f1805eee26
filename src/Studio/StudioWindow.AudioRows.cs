/*
 * Builds the studio's audio mixer channels and keeps them in step with the stored mixer state.
 * Each channel pairs a gain slider and a percent box that drive each other, an include switch that
 * is the inverse of mute, a monitor switch and a reorder flyout. Changes go either to the link
 * mixer for a scene source or to the track's remembered gain and the caller's configure callback.
 * SynchronizeMixerWidgets writes stored gains back into the widgets under _syncingMixerControls,
 * so those writes are not applied again. Channel order lives in _audioChannelOrder, is replaced
 * only by StudioAudioChannelOrder results, and sets which move buttons are enabled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Views;
using SelvoNor.ViewModels;
using Windows.Foundation;
using Windows.Storage.Pickers;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Studio
{
    internal sealed partial class StudioWindow : UserControl
    {
        /// <summary>
        /// Builds one channel strip, for a track or, when source is given, for a link source. The
        /// strip is stored in _trackMeters under track, but goes into _mixerControls only when link
        /// is false, so only those strips are rewritten by SynchronizeMixerWidgets.
        /// </summary>
        private FrameworkElement BuildAudioRow(
            string title,
            int track,
            Action<float, bool> configure,
            float initialGain,
            bool initialMute,
            bool link = false,
            StudioSceneLayer source = null)
        {
            // The identity is captured once here, so the reorder buttons always move this channel.
            var identity = AudioIdentity(track, source);
            var panel = new StackPanel { Width = 146, Spacing = 2, Padding = new Thickness(5) };
            AutomationProperties.SetAutomationId(panel, "StudioAudioChannel" + track);
            var name = new TextBlock { Text = title, FontSize = 12, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis, HorizontalAlignment = HorizontalAlignment.Stretch };
            var header = new Grid { ColumnSpacing = 3 };
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ToolTipService.SetToolTip(name, title); header.Children.Add(name);
            var earlier = new Button { Content = T("▲"), MinWidth = 0, MinHeight = 26, Padding = new Thickness(8, 2, 8, 2) };
            var later = new Button { Content = T("▼"), MinWidth = 0, MinHeight = 26, Padding = new Thickness(8, 2, 8, 2) };
            earlier.Click += (_, _) => MoveAudioChannel(identity, -1);
            later.Click += (_, _) => MoveAudioChannel(identity, 1);
            var reorderFlyout = new Flyout { Content = new StackPanel { Spacing = 4, Children = { earlier, later } } };
            var reorder = new Button
            {
                Content = "↕",
                MinWidth = 24,
                MinHeight = 24,
                Padding = new Thickness(3),
                Flyout = reorderFlyout
            };
            // Source channels use their source id in "N" format (32 hex digits, no hyphens) so
            // each id is distinct; other roles use the role name.
            AutomationProperties.SetAutomationId(reorder, "StudioAudioReorder." + (identity.Role == StudioSceneAudioRole.Source ? identity.SourceId.ToString("N") : identity.Role.ToString()));
            AutomationProperties.SetName(reorder, title + " " + T("audio order"));
            ToolTipService.SetToolTip(reorder, T("s_1245c4719e"));
            Grid.SetColumn(reorder, 1);
            header.Children.Add(reorder);
            panel.Children.Add(header);
            var deviceState = new TextBlock { FontSize = 10, TextTrimming = TextTrimming.CharacterEllipsis };
            AutomationProperties.SetAutomationId(deviceState, "StudioAudioState" + track);
            panel.Children.Add(deviceState);

            var gridMixer = new Grid { Height = 84, ColumnSpacing = 6, HorizontalAlignment = HorizontalAlignment.Center };
            gridMixer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
            gridMixer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(13) });
            gridMixer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            var dbScale = new Grid(); dbScale.Children.Add(new TextBlock { Text = "0", FontSize = 9, VerticalAlignment = VerticalAlignment.Top });
            dbScale.Children.Add(new TextBlock { Text = "−30", FontSize = 9, VerticalAlignment = VerticalAlignment.Center });
            dbScale.Children.Add(new TextBlock { Text = "−60", FontSize = 9, VerticalAlignment = VerticalAlignment.Bottom });
            gridMixer.Children.Add(dbScale);
            var meter = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 0 };
            // Segments are created from index 23 down to 0 and appended in that order. Index 0
            // therefore sits at the bottom of the vertical meter, and index 23 sits at the top
            // beside the "0" label.
            var meterSegments = new Border[24];
            for (int index = 23; index >= 0; index--)
            {
                meterSegments[index] = new Border { Height = 3, CornerRadius = new CornerRadius(1), Background = new SolidColorBrush(Windows.UI.Color.FromArgb(36, 128, 128, 128)) };
                meter.Children.Add(meterSegments[index]);
            }
            AutomationProperties.SetName(meter, title + " " + T("meter"));
            Grid.SetColumn(meter, 1); gridMixer.Children.Add(meter);
            // The slider holds a position from 0 to 1, not a gain. StudioGainControl maps gain to
            // position and back, and the very small step keeps slider movement nearly continuous.
            var gain = new Slider { Orientation = Orientation.Vertical, Minimum = 0.0, Maximum = 1.0,
                Value = StudioGainControl.ToPosition(initialGain), StepFrequency = 0.00001,
                SmallChange = 0.0075, LargeChange = 0.075, Height = 84, Width = 30 };
            AutomationProperties.SetAutomationId(gain, "StudioAudioGain" + track);
            AutomationProperties.SetName(gain, title + " " + T("gain"));
            ToolTipService.SetToolTip(gain, title);
            Grid.SetColumn(gain, 2); gridMixer.Children.Add(gain);
            panel.Children.Add(gridMixer);
            var dBRow = new Grid();
            dBRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dBRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var dbReadout = new TextBlock { Text = "−∞ dB", FontSize = 10 };
            dBRow.Children.Add(dbReadout);
            // The percent box shows linear gain times 100, so its maximum of 400 stands for a gain
            // of 4.0.
            var percent = new NumberBox { Value = initialGain * 100, Minimum = 0, Maximum = 400, SmallChange = 1,
                SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Hidden, Width = 58, MinHeight = 24, FontSize = 10 };
            AutomationProperties.SetAutomationId(percent, "StudioAudioPercent" + track);
            AutomationProperties.SetName(percent, title + " " + T("percent"));
            ToolTipService.SetToolTip(percent, T("%"));
            Grid.SetColumn(percent, 1); dBRow.Children.Add(percent); panel.Children.Add(dBRow);
            // Include is the inverse of mute, so a channel that starts muted starts with this
            // switch off.
            var include = new ToggleSwitch { IsOn = !initialMute, OnContent = "", OffContent = "", MinWidth = 0, MinHeight = 26, Width = 40 };
            var includeRow = new Grid();
            includeRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            includeRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            includeRow.Children.Add(new TextBlock { Text = T("s_ea42945a27"), FontSize = 10, VerticalAlignment = VerticalAlignment.Center });
            Grid.SetColumn(include, 1); includeRow.Children.Add(include);
            AutomationProperties.SetAutomationId(include, "StudioAudioInclude" + track);
            AutomationProperties.SetName(include, title + " " + T("mute"));
            var listen = new ToggleSwitch { IsOn = RouteListen(track, source), OnContent = "", OffContent = "", MinWidth = 0, MinHeight = 26, Width = 40 };
            var listenRow = new Grid();
            listenRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            listenRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            listenRow.Children.Add(new TextBlock { Text = T("s_f66aa75309"), FontSize = 10, VerticalAlignment = VerticalAlignment.Center });
            Grid.SetColumn(listen, 1); listenRow.Children.Add(listen);
            var roleRow = new Grid { ColumnSpacing = 4 };
            roleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            roleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            roleRow.Children.Add(includeRow);
            Grid.SetColumn(listenRow, 1);
            roleRow.Children.Add(listenRow);
            panel.Children.Add(roleRow);
            AutomationProperties.SetAutomationId(listen, "StudioAudioListen" + track);
            AutomationProperties.SetName(listen, title + " " + T("Monitor"));
            ToolTipService.SetToolTip(listen, T("s_f2041c3786"));
            // Track 9 has no monitor switch; its include row gets its own tooltip instead.
            if (track == 9)
            {
                listenRow.Visibility = Visibility.Collapsed;
                ToolTipService.SetToolTip(includeRow, T("s_4bc46224af"));
            }
            listen.Toggled += (_, _) => ConfigureListen(track, source, listen.IsOn);

            // Set while apply writes the percent box, so that write is not treated as typed input
            // and fed back into the slider.
            bool updatingPercent = false;
            void apply()
            {
                // Does nothing while SynchronizeMixerWidgets is writing the widgets, and for
                // tracks outside the stored gain array.
                if (_syncingMixerControls || track < 0 || track >= _mixerGains.Length) return;
                float value = StudioGainControl.ToLinear(gain.Value);
                // A link source goes through ConfigureLinkMixer, which may only store the values
                // as pending. Other tracks are remembered and passed to the caller's callback.
                if (source != null)
                    ConfigureLinkMixer(source, value, !include.IsOn);
                else
                {
                    RememberTrackMixer(track, value, !include.IsOn);
                    configure(value, !include.IsOn);
                }
                updatingPercent = true;
                // Rounded away from zero: a gain of 0.125 shows 13, where rounding to even would
                // show 12.
                percent.Value = Math.Round(value * 100, MidpointRounding.AwayFromZero);
                updatingPercent = false;
                UpdateMonitorRoutes();
            }
            gain.ValueChanged += (_, _) => apply();
            include.Toggled += (_, _) => apply();
            // Typed percent is divided by 100 and turned into a slider position. Setting the
            // slider can raise ValueChanged and run apply, which rewrites the percent from the
            // mapped gain; apply then runs once more here.
            percent.ValueChanged += (_, _) => { if (!updatingPercent) { gain.Value = StudioGainControl.ToPosition(percent.Value / 100); apply(); } };
            gain.KeyDown += (_, e) => StudioGainControl.Key(e.Key, gain);
            gain.PointerWheelChanged += (_, e) => StudioGainControl.Wheel(e, gain);
            gain.DoubleTapped += (_, _) => StudioGainControl.Reset(gain);
            if (!link) _mixerControls[track] = (gain, include);

            var channel = new Border { Child = panel, CornerRadius = new CornerRadius(7), Background = new SolidColorBrush(Windows.UI.Color.FromArgb(16, 128, 128, 128)) };
            _trackMeters[track] = new AudioChannelView(channel, name, meterSegments, dbReadout, deviceState, gain, include, listen, source, earlier, later);
            V2FeatureGuideDialog.AttachWorkspaceHelp(channel, V2GuideFeature.audioMix);
            return channel;
        }

        private unsafe string ReadActualPrimaryEndpoint()
        {
            // The buffer starts with a terminator, so a buffer the call leaves untouched reads as
            // empty.
            const int length = 512; char* buffer = stackalloc char[length]; *buffer = '\0';
            // The native endpoint is used only when the call returns 0 and has written a non-empty
            // name. Otherwise, or if the call throws, the audio service's endpoint is returned.
            try { return StudioNative.cc_get_audio_endpoint(buffer, length) == 0 && *buffer != 0 ? new string(buffer) : _vm.StudioAudioService.ActualCaptureEndpoint; }
            catch { return _vm.StudioAudioService.ActualCaptureEndpoint; }
        }

        private void SynchronizeMixerWidgets()
        {
            // While this flag is set, apply returns at once, so the writes below neither
            // reconfigure the mixer nor remember anything.
            _syncingMixerControls = true;
            try
            {
                foreach (var channel in _mixerControls)
                {
                    var (index, (gain, include)) = (channel.Key, channel.Value);
                    gain.Value = StudioGainControl.ToPosition(_mixerGains[index]);
                    include.IsOn = !_mixerMutes[index];
                }
            }
            finally { _syncingMixerControls = false; }
        }

        private void ConfigureLinkMixer(StudioSceneLayer layer, float gain, bool mute)
        {
            // A layer that is not an applied link in the applied scene keeps its gain and mute as
            // pending audio under its runtime id. No native call is made for it.
            if (!StudioSceneAudioPolicy.IsAppliedLink(_scene.Applied, layer))
            {
                RememberPendingAudio(StudioSceneAudioRole.Source, layer.RuntimeId,
                    gain, mute, true, null);
                return;
            }
            RememberSourceMixer(MixerIdentity(layer), (gain, mute));
            // Native mixer channels are numbered as the source index plus one, so source 0 is
            // channel 1. The call is made only while the layer's runtime epoch is nonzero.
            if (RuntimeEpoch(layer) != 0)
                StudioNative.cc_studio_audio_config(layer.Source + 1, gain, mute ? 1 : 0);
            UpdateMonitorRoutes();
            ScheduleAudioPersistence();
        }

        private void MoveAudioChannel(StudioAudioChannelIdentity identity, int direction)
        {
            // The order is synchronized first, so the move works on the current set of channels.
            SynchronizeAudioChannelOrder(null);
            var reordered = StudioAudioChannelOrder.MoveOne(_audioChannelOrder, identity, direction);
            // An unchanged result, such as moving the first channel earlier, records nothing and
            // rebuilds nothing.
            if (reordered.SequenceEqual(_audioChannelOrder)) return;
            // The list's contents are replaced in place; the list object itself is kept.
            _audioChannelOrder.Clear(); _audioChannelOrder.AddRange(reordered);
            RememberAudioChannelOrderChange();
            RebuildLinkMixerRows();
        }

        private void MoveUnavailableAudioChannelToEnd(StudioAudioChannelIdentity identity)
        {
            SynchronizeAudioChannelOrder(null);
            var reordered = StudioAudioChannelOrder.MoveUnavailableToEnd(_audioChannelOrder, identity);
            if (reordered.SequenceEqual(_audioChannelOrder)) return;
            _audioChannelOrder.Clear(); _audioChannelOrder.AddRange(reordered);
            // Unlike MoveAudioChannel, this does not rebuild the link mixer rows.
            RememberAudioChannelOrderChange();
        }

        private void RefreshAudioOrderButtons()
        {
            foreach (var channel in _trackMeters)
            {
                var view = channel.Value;
                var identity = AudioIdentity(channel.Key, view.Source);
                // With three channels, position 2 enables only the earlier button and position 0
                // only the later button. A channel missing from the order gets −1 and has both
                // buttons disabled.
                int position = _audioChannelOrder.IndexOf(identity);
                view.MoveEarlier.IsEnabled = position > 0;
                view.MoveLater.IsEnabled = position >= 0 && position + 1 < _audioChannelOrder.Count;
            }
        }
    }
}

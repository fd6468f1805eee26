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

        private unsafe string ReadActualPrimaryEndpoint()
        {
            const int length = 512; char* buffer = stackalloc char[length]; *buffer = '\0';
            try { return StudioNative.cc_get_audio_endpoint(buffer, length) == 0 && *buffer != 0 ? new string(buffer) : _vm.StudioAudioService.ActualCaptureEndpoint; }
            catch { return _vm.StudioAudioService.ActualCaptureEndpoint; }
        }

        private void SynchronizeMixerWidgets()
        {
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
            if (!StudioSceneAudioPolicy.IsAppliedLink(_scene.Applied, layer))
            {
                RememberPendingAudio(StudioSceneAudioRole.Source, layer.RuntimeId,
                    gain, mute, true, null);
                return;
            }
            RememberSourceMixer(MixerIdentity(layer), (gain, mute));
            if (RuntimeEpoch(layer) != 0)
                StudioNative.cc_studio_audio_config(layer.Source + 1, gain, mute ? 1 : 0);
            UpdateMonitorRoutes();
            ScheduleAudioPersistence();
        }

        private void MoveAudioChannel(StudioAudioChannelIdentity identity, int direction)
        {
            SynchronizeAudioChannelOrder(null);
            var reordered = StudioAudioChannelOrder.MoveOne(_audioChannelOrder, identity, direction);
            if (reordered.SequenceEqual(_audioChannelOrder)) return;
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
            RememberAudioChannelOrderChange();
        }

        private void RefreshAudioOrderButtons()
        {
            foreach (var channel in _trackMeters)
            {
                var view = channel.Value;
                var identity = AudioIdentity(channel.Key, view.Source);
                int position = _audioChannelOrder.IndexOf(identity);
                view.MoveEarlier.IsEnabled = position > 0;
                view.MoveLater.IsEnabled = position >= 0 && position + 1 < _audioChannelOrder.Count;
            }
        }
    }
}

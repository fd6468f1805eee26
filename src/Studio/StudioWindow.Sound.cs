using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow
{
    /// <summary>Remembers a fixed track's gain and mute (and the scene's pending sound) without touching the native mixer.</summary>
    private void RememberTrackMixer(int track, float gain, bool mute)
    {
        if (_syncingMixerControls || track < 0 || track >= _mixerGains.Length) return;
        _mixerGains[track] = gain;
        _mixerMutes[track] = mute;
        RememberPendingAudio(AudioIdentity(track).Role, Guid.Empty, gain, mute, false, null);
        ScheduleAudioPersistence();
    }
}

using SelvoNor.CoreLogic;

namespace SelvoNor.Services
{
    /// <summary>
    /// What the audio sync panel reads from and sets on the managed audio service.
    /// </summary>
    public sealed partial class AudioService
    {
        /// <summary>
        /// The monitor delay the sync panel last set, in ms (0..MaxAudioMonitorDelayMs). The native
        /// monitor applies it (ColorGradingBridge); the managed passthrough keeps its fixed buffer.
        /// </summary>
        public int MonitorDelayMs { get; private set; }

        /// <summary>
        /// The active capture format as (rate, channels, bits), the order the native bridge's
        /// TryGetNativeActiveTrackInfo uses; null while no capture runs.
        /// </summary>
        internal (int Rate, int Channels, int Bits)? GetActiveTrackInfo() =>
            ActivePcmFormat is { } format ? (format.SampleRate, format.Channels, format.BitsPerSample) : null;

        internal void SetMonitorDelayMs(int delayMs) =>
            MonitorDelayMs = Math.Clamp(delayMs, 0, V21WindowsProPolicy.MaxAudioMonitorDelayMs);
    }
}

using Windows.Graphics.Imaging;
using SelvoNor.Helpers;

namespace SelvoNor.Controls;

public sealed partial class MonitorAnalysisOverlay
{
    /// <summary>
    /// The software capture path's frame for the overlay while the native core is not capturing,
    /// scaled to the native sample's size (SoftwareFrameSample) and stored as the shared software
    /// sample, at most once per overlay tick (250 ms). The current gate goes with the sample
    /// so a frame of a stopped or replaced capture is not shown.
    /// </summary>
    internal static void OfferSoftware(SoftwareBitmap bitmap, Func<bool> current)
    {
        if (!_feedEnabled) return;
        long now = Environment.TickCount64;
        lock (FeedLock)
        {
            if (now - _softwareReadTime < 250) return;
            _softwareReadTime = now;
        }
        if (!SoftwareFrameSample.TryDownscale(bitmap, out var pixels, out int w, out int h)) return;
        lock (FeedLock)
        {
            if (_feedEnabled) _software = new Sample(pixels, w, h, 0, now, current);
        }
    }
}

using Windows.Graphics.Imaging;
using SelvoNor.Helpers;

namespace SelvoNor.Services
{
    public sealed partial class PortraitBeautyService
    {
        /// <summary>
        /// The software capture path's frame for face analysis, scaled to the native sample's size
        /// (SoftwareFrameSample) and kept as the software sample, at most once per analysis tick
        /// (250 ms). It carries the epoch and capture generation read now, the software style session
        /// it was produced under and the capture's admission gate, so Current rejects it once any of
        /// them moves on.
        /// </summary>
        internal void OfferSoftware(SoftwareBitmap bitmap, ulong softwareSession, Func<bool> current)
        {
            if (!SoftwareSamplingEnabled) return;
            long now = Environment.TickCount64;
            long epoch, generation;
            lock (_stateLock)
            {
                if (now - _lastOffered < 250) return;
                _lastOffered = now;
                epoch = _epoch;
                generation = _capture?.DiagnosticCaptureGeneration ?? 0;
            }
            if (!SoftwareFrameSample.TryDownscale(bitmap, out var pixels, out int w, out int h)) return;
            var sample = new Sample(pixels, w, h, now, epoch, generation, softwareSession, 0, 0, current);
            lock (_feedLock) _software = sample;
        }
    }
}

using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;

namespace SelvoNor.Services
{
    public sealed partial class PortraitBeautyService
    {
        /// <summary>
        /// The software capture path's frame for face analysis. The Bgra8 frame is scaled down
        /// (nearest pixel) to fit the native sample's 256x144 and kept as the software sample, at
        /// most once per analysis tick (250 ms). It carries the epoch and capture generation read
        /// now, the software style session it was produced under and the capture's admission gate,
        /// so Current rejects it once any of them moves on.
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
            int sw = bitmap.PixelWidth, sh = bitmap.PixelHeight;
            if (sw < 1 || sh < 1 || bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8) return;
            double scale = Math.Min(1.0, Math.Min(256.0 / sw, 144.0 / sh));
            int w = Math.Max(1, (int)(sw * scale)), h = Math.Max(1, (int)(sh * scale));
            var bytes = new byte[sw * sh * 4];
            bitmap.CopyToBuffer(bytes.AsBuffer());
            var pixels = new uint[w * h];
            for (int y = 0; y < h; y++)
            {
                int sy = y * sh / h;
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = BitConverter.ToUInt32(bytes, (sy * sw + x * sw / w) * 4);
            }
            var sample = new Sample(pixels, w, h, now, epoch, generation, softwareSession, 0, 0, current);
            lock (_feedLock) _software = sample;
        }
    }
}

using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;

namespace SelvoNor.Controls;

public sealed partial class MonitorAnalysisOverlay
{
    /// <summary>
    /// The software capture path's frame for the overlay while the native core is not capturing.
    /// The Bgra8 frame is scaled down (nearest pixel) to fit the native sample's 256x144 and stored
    /// as the shared software sample, at most once per overlay tick (250 ms). A Bgra8 pixel read as a
    /// little-endian uint is the ARGB value the analysis takes. The current gate goes with the sample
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
        lock (FeedLock)
        {
            if (_feedEnabled) _software = new Sample(pixels, w, h, 0, now, current);
        }
    }
}

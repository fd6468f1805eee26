using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;

namespace SelvoNor.Helpers;

/// <summary>
/// The software capture path's frame as the native analysis sample: a Bgra8 frame scaled down
/// (nearest pixel) to fit 256x144. A Bgra8 pixel read as a little-endian uint is the ARGB value the
/// analyses take. The monitor overlay and the portrait analysis both sample frames this way.
/// </summary>
internal static class SoftwareFrameSample
{
    internal static bool TryDownscale(SoftwareBitmap bitmap, out uint[] pixels, out int width, out int height)
    {
        pixels = Array.Empty<uint>();
        width = height = 0;
        int sw = bitmap.PixelWidth, sh = bitmap.PixelHeight;
        if (sw < 1 || sh < 1 || bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8) return false;
        double scale = Math.Min(1.0, Math.Min(256.0 / sw, 144.0 / sh));
        int w = Math.Max(1, (int)(sw * scale)), h = Math.Max(1, (int)(sh * scale));
        var bytes = new byte[sw * sh * 4];
        bitmap.CopyToBuffer(bytes.AsBuffer());
        pixels = new uint[w * h];
        for (int y = 0; y < h; y++)
        {
            int sy = y * sh / h;
            for (int x = 0; x < w; x++)
                pixels[y * w + x] = BitConverter.ToUInt32(bytes, (sy * sw + x * sw / w) * 4);
        }
        width = w;
        height = h;
        return true;
    }
}

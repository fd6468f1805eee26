using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;

namespace SelvoNor.Controls;

internal sealed partial class ExternalOutputWindow
{
    /// <summary>
    /// The software capture path's frame for the open output window, while the native core does not
    /// present to it. The Bgra8 pixels are copied as they are into the pending frame that the next
    /// tick publishes; a frame still pending is not copied over again, only its arrival time is
    /// renewed. The current gate goes with it so a frame of a stopped capture is not shown.
    /// </summary>
    internal static void OfferSoftware(SoftwareBitmap bitmap, Func<bool> current)
    {
        if (_current is not { } window || window._closed) return;
        int w = bitmap.PixelWidth, h = bitmap.PixelHeight;
        if (w < 1 || h < 1 || bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8) return;
        lock (window._lock)
        {
            window._lastSoftwareTime = Environment.TickCount64;
            if (window._pending is not null) return;
        }
        var bytes = new byte[w * h * 4];
        bitmap.CopyToBuffer(bytes.AsBuffer());
        var pixels = new uint[w * h];
        Buffer.BlockCopy(bytes, 0, pixels, 0, bytes.Length);
        lock (window._lock)
        {
            window._pending = pixels;
            window._pendingWidth = w;
            window._pendingHeight = h;
            window._pendingCurrent = current;
        }
    }
}

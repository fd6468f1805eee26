/*
 * Quality choices for the Windows desktop sender: smooth, clear or ultra.
 */
using Windows.Storage;
using Windows.Storage.AccessCache;

namespace SelvoNor.CoreLogic;

internal enum WindowsDesktopSenderQuality
{
    Smooth,
    Clear,
    Ultra
}

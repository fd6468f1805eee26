using System.Runtime.InteropServices;

namespace SelvoNor.Studio;

/// <summary>
/// Window display affinity (user32), used to keep the app's own windows out of the desktop
/// sources it captures.
/// </summary>
internal static partial class StudioDesktopNative
{
    /// <summary>WDA_EXCLUDEFROMCAPTURE: the window is left out of every screen capture.</summary>
    internal const uint WdaExcludeFromCapture = 0x00000011;

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static partial bool GetWindowDisplayAffinity(nint window, out uint affinity);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static partial bool SetWindowDisplayAffinity(nint window, uint affinity);
}

using Microsoft.UI;
using Microsoft.UI.Windowing;

namespace SelvoNor.Services;

/// <summary>One display the desktop sender can share: its monitor handle and its size in pixels.</summary>
public sealed record DesktopDisplayChoice(IntPtr Handle, int Width, int Height, bool IsPrimary);

/// <summary>The displays attached to the desktop, in the order Windows lists them.</summary>
public static class DesktopDisplayEnumerator
{
    public static IReadOnlyList<DisplayArea> GetDisplayAreas() => DisplayArea.FindAll().ToArray();

    public static IReadOnlyList<DesktopDisplayChoice> GetDisplays() => GetDisplayAreas()
        .Select(area => new DesktopDisplayChoice(
            Win32Interop.GetMonitorFromDisplayId(area.DisplayId),
            area.OuterBounds.Width,
            area.OuterBounds.Height,
            area.IsPrimary))
        .ToArray();
}

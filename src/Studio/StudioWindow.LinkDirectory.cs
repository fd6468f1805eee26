using SelvoNor.CoreLogic;
using SelvoNor.ViewModels;

namespace SelvoNor.Studio;

/// <summary>The Link hub's Remove action (SidebarPanel) on director Link rows and on the USB (ADB) Primary phone.</summary>
internal sealed partial class StudioWindow
{
    /// <summary>
    /// Disconnects one exact director Link row and forgets its retained identity; null when the row no longer
    /// matches (another epoch, or an output still owns its picture).
    /// </summary>
    internal static async Task<PririliaLinkDirectorTarget?> RemoveLinkDirectorySourceAsync(
        MainViewModel vm, PririliaLinkDirectorTarget target)
    {
        var stopped = await DisconnectLinkDirectorySourceAsync(vm, target);
        return stopped is { } retained && RemoveRetainedLinkDirectorySource(vm, retained) ? retained : null;
    }

    /// <summary>
    /// Stops the USB phone of <paramref name="target"/> while it is still the current one and waits up to five
    /// seconds for the phone source to confirm; false when it still runs after that.
    /// </summary>
    internal static async Task<bool> DeactivateConfirmedAdbDirectoryEntryAsync(
        MainViewModel vm, PririliaLinkAdbHubTarget target)
    {
        var service = vm.CaptureService.PhoneSourceService;
        if (service.IsCurrentAdbHubTarget(target)) await service.StopAsync();
        var deadline = Environment.TickCount64 + 5000;
        while (service.IsCurrentAdbHubTarget(target) && Environment.TickCount64 < deadline)
            await Task.Delay(100);
        return !service.IsCurrentAdbHubTarget(target);
    }
}

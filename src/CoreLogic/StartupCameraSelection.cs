using System.Linq;
using SelvoNor.Models;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Selects a camera when no source was chosen during startup. It knows nothing about device listing;
/// the caller enumerates and this policy picks among non-capture-card, non-virtual cameras.
/// </summary>
public static class StartupCameraSelection
{
    public static CaptureDevice? ChooseDelayed(
        System.Collections.Generic.IEnumerable<CaptureDevice> devices,
        CaptureDevice? selected,
        bool startupPending,
        bool sourceBusy,
        long selectionIntentGeneration)
    {
        // Gives up when startup is done, a source is chosen, the source is busy, or any selection
        // intent has been recorded.
        if (!startupPending || selected != null || sourceBusy || selectionIntentGeneration != 0)
            return null;
        var candidates = devices.ToArray();
        // Any capture card present means no fallback camera is opened, because a card is the
        // intended source.
        if (candidates.Any(device => device.IsCaptureCard)) return null;
        var choice = Choose(candidates);
        return choice is { IsVirtualCamera: false } ? choice : null;
    }

    public static CaptureDevice? Choose(System.Collections.Generic.IEnumerable<CaptureDevice> devices)
    {
        var objects = devices
            .Where(device => !device.IsCaptureCard && !device.IsVirtualCamera)
            .ToArray();
        // Preference order is system built-in, then one with a resolvable identity, then the first
        // remaining camera.
        return objects.FirstOrDefault(device => device.IsBuiltInBySystem == true)
               ?? objects.FirstOrDefault(device => CaptureDeviceIdentityPolicy.Resolve(
                   device.DevicePath, device.WinRTDeviceId, device.Id).IsResolved)
               ?? objects.FirstOrDefault();
    }
}

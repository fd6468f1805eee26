/*
 * Picks a startup camera. Choose considers only devices that are neither capture cards nor
 * virtual, and takes the first system built-in, then the first with a resolvable identity, then
 * the first. ChooseDelayed applies Choose only while startup is pending and nothing is selected,
 * busy or intended.
 */
using System.Collections.Generic;
using System.Linq;
using SelvoNor.Models;

namespace SelvoNor.CoreLogic;

public static class StartupCameraSelection
{
    public static CaptureDevice? ChooseDelayed(IEnumerable<CaptureDevice> devices, CaptureDevice? selected,
        bool startupPending, bool sourceBusy, long selectionIntentGeneration)
    {
        if (!startupPending || selected is not null || sourceBusy || selectionIntentGeneration != 0) return null;
        // The input is materialized once because it is read twice.
        var deviceList = devices.ToArray();
        // If any capture card is present, no fallback camera is offered.
        if (deviceList.Any(device => device.IsCaptureCard)) return null;
        var fallback = Choose(deviceList);
        return fallback is null || fallback.IsVirtualCamera ? null : fallback;
    }

    public static CaptureDevice? Choose(IEnumerable<CaptureDevice> devices)
    {
        var camera = devices.Where(device => !device.IsCaptureCard && !device.IsVirtualCamera).ToArray();
        return camera.FirstOrDefault(device => device.IsBuiltInBySystem == true) ??
               camera.FirstOrDefault(device =>
                   CaptureDeviceIdentityPolicy.Resolve(device.DevicePath, device.WinRTDeviceId, device.Id).IsResolved) ??
               camera.FirstOrDefault();
    }
}

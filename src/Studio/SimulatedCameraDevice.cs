using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio;

/// <summary>
/// Device ids of the simulated cameras that development and test builds register; the add-camera choice never
/// offers them as Studio sources.
/// </summary>
internal static class SimulatedCameraDevice
{
    internal const string ProductionCameraId = "SelvoNor.SimulatedCamera.Production";
    internal const string TestCameraId = "SelvoNor.SimulatedCamera.Test";
}

internal sealed partial class StudioWindow
{
    private bool IsSelectableCamera(Windows.Devices.Enumeration.DeviceInformation device) => !IsPrimaryCamera(device);
}

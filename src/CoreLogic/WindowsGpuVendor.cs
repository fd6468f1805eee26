/*
 * GPU classes recognized on Windows, with Unknown as the zero default.
 */
#pragma warning disable CS0108
using System.Management;
using Windows.Storage;

namespace SelvoNor.CoreLogic;

public enum WindowsGpuVendor
{
    Unknown,
    NvidiaRtx,
    NvidiaGtx,
    AmdRdna,
    IntelArc,
    SoftwareWarp
}

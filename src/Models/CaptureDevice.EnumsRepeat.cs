/*
 * Enumerates capture device media types and the API a device was enumerated through, with Unknown
 * as the default source.
 */
using System.Management;
using System.Runtime.CompilerServices;
using SelvoNor.CoreLogic;
using Windows.Devices.Enumeration;
using Windows.Media.Capture.Frames;

namespace SelvoNor.Models;

public enum CaptureDeviceType
{
    Video,
    Audio
}

public enum DeviceEnumerationSource
{
    Unknown,
    DirectShow,
    MediaFoundation,
    WinRT
}

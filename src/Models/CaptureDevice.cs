/*
 * Capture device type and the API a device was enumerated through.
 */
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

/*
 * Warnings for an output device: not present, muted, low volume or Bluetooth offline.
 */
namespace SelvoNor.Services;

public enum RenderWarning
{
    None,
    NotPresent,
    Muted,
    LowVolume,
    BluetoothOffline
}

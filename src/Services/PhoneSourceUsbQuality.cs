/*
 * USB quality presets for a phone source: balanced, smooth or high.
 */
namespace SelvoNor.Services;

public enum PhoneSourceUsbQuality
{
    Balanced, Smooth, High
}

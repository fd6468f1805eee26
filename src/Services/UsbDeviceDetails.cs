namespace SelvoNor.Services;

/// <summary>
/// What the USB descriptors of a capture device tell: vendor and product ids (hex, as in the
/// device path), the names the device reports and the container it belongs to.
/// </summary>
public sealed record UsbDeviceDetails(
    string? VendorId,
    string? ProductId,
    string? VendorName,
    string? DeviceName,
    string? ContainerId);

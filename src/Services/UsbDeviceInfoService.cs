using System.Text;
using System.Text.RegularExpressions;
using Windows.Devices.Enumeration;

namespace SelvoNor.Services;

/// <summary>
/// USB identity of a capture device: VID/PID from its id, vendor and model names from its device
/// container.
/// </summary>
public sealed record UsbDeviceDetails(
    string? VendorId,
    string? ProductId,
    string? VendorName,
    string? DeviceName,
    string? ContainerId);

public static partial class UsbDeviceInfoService
{
    private const string ContainerIdProperty = "System.Devices.ContainerId";
    private const string ManufacturerProperty = "System.Devices.Manufacturer";
    private const string ModelNameProperty = "System.Devices.ModelName";

    [GeneratedRegex(@"VID_([0-9A-F]{4})", RegexOptions.IgnoreCase)]
    private static partial Regex VidPattern();

    [GeneratedRegex(@"PID_([0-9A-F]{4})", RegexOptions.IgnoreCase)]
    private static partial Regex PidPattern();

    /// <summary>
    /// Reads VID_xxxx and PID_xxxx from a device id or path (upper-case hex); either part is null
    /// when the id does not carry it.
    /// </summary>
    public static (string? Vid, string? Pid) ExtractVidPid(string? deviceId)
    {
        if (string.IsNullOrEmpty(deviceId)) return (null, null);
        var vid = VidPattern().Match(deviceId);
        var pid = PidPattern().Match(deviceId);
        return (vid.Success ? vid.Groups[1].Value.ToUpperInvariant() : null,
                pid.Success ? pid.Groups[1].Value.ToUpperInvariant() : null);
    }

    /// <summary>
    /// The chip and brand names go into telemetry as Base64 of their UTF-8 text.
    /// </summary>
    public static string EncodeForLog(string value) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes(value));

    /// <summary>
    /// Looks the device up by its WinRT id (else its own id) and its container for vendor and model
    /// names; null when neither id is given.
    /// </summary>
    public static async Task<UsbDeviceDetails?> GetDeviceDetailsAsync(string? deviceId, string? winRtDeviceId)
    {
        string? id = !string.IsNullOrEmpty(winRtDeviceId) ? winRtDeviceId : deviceId;
        if (string.IsNullOrEmpty(id)) return null;

        var (vid, pid) = ExtractVidPid(id);
        if (vid is null && !string.IsNullOrEmpty(deviceId)) (vid, pid) = ExtractVidPid(deviceId);

        var device = await DeviceInformation.CreateFromIdAsync(id, new[] { ContainerIdProperty });
        string? containerId = device.Properties.TryGetValue(ContainerIdProperty, out var container) && container is Guid guid
            ? guid.ToString("B")
            : null;

        string? vendorName = null;
        string? modelName = null;
        if (containerId is not null)
        {
            var containerInfo = await DeviceInformation.CreateFromIdAsync(
                containerId,
                new[] { ManufacturerProperty, ModelNameProperty },
                DeviceInformationKind.DeviceContainer);
            vendorName = containerInfo.Properties.TryGetValue(ManufacturerProperty, out var manufacturer) ? manufacturer as string : null;
            modelName = containerInfo.Properties.TryGetValue(ModelNameProperty, out var model) ? model as string : null;
        }

        return new UsbDeviceDetails(vid, pid, vendorName, modelName ?? device.Name, containerId);
    }
}

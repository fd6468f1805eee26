using System.Globalization;

namespace SelvoNor.Services;

/// <summary>
/// A capture device's USB identity read from its path (VID_xxxx / PID_xxxx) and the chip family
/// known for it. A path without an identity gives 0/0 and <see cref="ChipFamily.Unknown"/>.
/// </summary>
public sealed record DeviceProfile(int VendorId, int ProductId, ChipFamily ChipFamily)
{
    public static DeviceProfile Default { get; } = new(0, 0, ChipFamily.Unknown);

    public static DeviceProfile From(string? devicePath, string? name)
    {
        var (vid, pid) = UsbDeviceInfoService.ExtractVidPid(devicePath);
        var vendorId = ParseHex(vid);
        var productId = ParseHex(pid);
        return new DeviceProfile(vendorId, productId, DeviceProfileLogger.FamilyOf(vendorId, productId));
    }

    internal static int ParseHex(string? value) =>
        int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0;
}

/// <summary>
/// Logs the connected device's profile and names its chip family for telemetry.
/// </summary>
public static class DeviceProfileLogger
{
    /// <summary>The chip families the code knows by VID/PID (MS2130: 345F:2130 and 345F:0130; MS2130S: 345F:2132).</summary>
    internal static ChipFamily FamilyOf(int vendorId, int productId) => (vendorId, productId) switch
    {
        (0x345F, 0x2130) or (0x345F, 0x0130) => ChipFamily.MS2130,
        (0x345F, 0x2132) => ChipFamily.MS2130S,
        _ => ChipFamily.Unknown,
    };

    /// <summary>The chip family's name for a VID/PID pair (hex strings), or null when it is not known.</summary>
    public static string? IdentifyChipFamily(string? vendorId, string? productId)
    {
        var family = FamilyOf(DeviceProfile.ParseHex(vendorId), DeviceProfile.ParseHex(productId));
        return family == ChipFamily.Unknown ? null : family.ToString();
    }

    /// <summary>
    /// Writes the device's profile to the log. Returns the text of a toast to show, or null: the
    /// profile itself raises none.
    /// </summary>
    public static string? LogProfile(UsbDeviceDetails? details, string deviceName, string? resolution, string? pixelFormat)
    {
        SelvoNor.Helpers.Logger.Log("DeviceProfile",
            $"device='{deviceName}' vid={details?.VendorId ?? "-"} pid={details?.ProductId ?? "-"} " +
            $"res={resolution ?? "-"} pix={pixelFormat ?? "-"}");
        return null;
    }
}

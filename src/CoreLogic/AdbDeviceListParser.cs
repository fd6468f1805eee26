/*
 * Turns the text output of an adb device listing into device records and picks which device to
 * use. Parse returns records in output order, keeping the first entry for each serial. Preferred
 * and SelectReady then choose from that list, and SelectReady favours a serial the caller already
 * holds.
 */
namespace SelvoNor.CoreLogic;

public enum AdbDeviceConnectionState
{
    Ready,
    Unauthorized,
    Offline,
    Unknown,
}

public sealed record AdbDeviceInfo(
    string Serial,
    AdbDeviceConnectionState State,
    string? Model,
    AdbDeviceTransport Transport = AdbDeviceTransport.Unknown);

public static class AdbDeviceListParser
{
    public static IReadOnlyList<AdbDeviceInfo> Parse(string output)
    {
        if (string.IsNullOrWhiteSpace(output))
            return [];
        var devices = new List<AdbDeviceInfo>();
        foreach (var line in output.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries))
        {
            var trimmed = line.Trim();
            // Header lines and daemon notices starting with '*' are skipped, and lines with fewer
            // than two tokens are ignored as well.
            if (trimmed.Length == 0 ||
                trimmed.StartsWith("List of devices", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith('*'))
                continue;
            // A null separator splits on any whitespace, so serial and state may be divided by
            // spaces or tabs.
            var parts = trimmed.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length is < 2)
                continue;
            // Any state word other than these three maps to Unknown.
            var state = parts[1] switch
            {
                "device" => AdbDeviceConnectionState.Ready,
                "unauthorized" => AdbDeviceConnectionState.Unauthorized,
                "offline" => AdbDeviceConnectionState.Offline,
                _ => AdbDeviceConnectionState.Unknown,
            };
            // The model comes from the first "model:" token, with underscores turned back into
            // spaces, so "model:Abc_X1" gives "Abc X1"; it is null when no such token exists.
            var model = parts.FirstOrDefault(part => part.StartsWith("model:", StringComparison.Ordinal));
            var modelValue = model == null ? null : model["model:".Length..].Replace('_', ' ');
            // A repeated serial keeps its first entry, and the transport is classified from the
            // serial together with all tokens on the line.
            if (!devices.Any(d => d.Serial == parts[0]))
                devices.Add(new AdbDeviceInfo(
                    parts[0], state, modelValue,
                    PririliaLinkUsbDevicePolicy.IdentifyTransport(parts[0], parts)));
        }
        return devices;
    }

    /// <summary>
    /// Falls back by state, Ready, then Unauthorized, then Offline, then the first device of any
    /// state; the result is null only for an empty list.
    /// </summary>
    public static AdbDeviceInfo? Preferred(IReadOnlyList<AdbDeviceInfo> devices) =>
        devices.FirstOrDefault(device => device.State == AdbDeviceConnectionState.Ready) ??
        devices.FirstOrDefault(device => device.State == AdbDeviceConnectionState.Unauthorized) ??
        devices.FirstOrDefault(device => device.State == AdbDeviceConnectionState.Offline) ??
        devices.FirstOrDefault();

    /// <param name="previouslySelectedSerial">The device the user already has
    /// selected. When that device is still present and ready it is reused
    /// verbatim, so model metadata drift and scan ordering cannot switch the
    /// control target underneath an in-flight session.</param>
    public static AdbDeviceInfo? SelectReady(
        IReadOnlyList<AdbDeviceInfo> devices,
        string? previouslySelectedSerial)
    {
        // A remembered serial is reused only while that device is still Ready; an Unauthorized or
        // Offline match is passed over.
        if (!string.IsNullOrWhiteSpace(previouslySelectedSerial))
        {
            var reused = devices.FirstOrDefault(device =>
                device.State == AdbDeviceConnectionState.Ready &&
                string.Equals(
                    device.Serial, previouslySelectedSerial, StringComparison.Ordinal));
            if (reused is not null)
                return reused;
        }
        // Without a usable remembered device, the first Ready device in list order wins, and null
        // means no device is ready.
        return devices.FirstOrDefault(device => device.State == AdbDeviceConnectionState.Ready);
    }
}

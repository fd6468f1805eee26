/*
 * Pure functions that decide how a discovered ADB device is attached, whether a connect request
 * may go ahead, and which guide stage the live area shows. None keeps state, so every result
 * depends only on the serials, device lists and flags passed in.
 */
namespace SelvoNor.CoreLogic;

/// <summary>Pure policy for cable discovery and the guide state shown when no stream is active.</summary>
public static class PririliaLinkUsbDevicePolicy
{
    /// <summary>Classifies a discovered ADB device without depending on mutable process state.</summary>
    public static AdbDeviceTransport IdentifyTransport(string serial, IEnumerable<string> attributes)
    {
        // A "usb:" attribute with text after the prefix marks a cable, while a bare "usb:" does
        // not. This check runs first, so a device that also has a network-style serial is still
        // Cable.
        if (attributes.Any(a => a.StartsWith("usb:", StringComparison.Ordinal) && a.Length > 4))
        {
            return AdbDeviceTransport.Cable;
        }
        if (serial.Contains("._adb-tls-connect._tcp", StringComparison.Ordinal))
        {
            return AdbDeviceTransport.Wireless;
        }
        // Otherwise a serial of the form four dot-separated numbers, a colon and a port counts as
        // wireless. An octet above 255, a port of 0, or a serial with no colon or several colons
        // falls through to Unknown.
        string[] parts = serial.Split(':');
        if (parts.Length == 2 && ushort.TryParse(parts[1], out ushort port) && port > 0)
        {
            string[] octets = parts[0].Split('.');
            if (octets.Length == 4 && octets.All(o => byte.TryParse(o, out _)))
            {
                return AdbDeviceTransport.Wireless;
            }
        }
        return AdbDeviceTransport.Unknown;
    }

    /// <summary>
    /// Returns true only for one explicit, currently ready device that is not already the active one.
    /// </summary>
    public static bool CanConnect(
        string serial,
        IReadOnlyList<AdbDeviceInfo> devices,
        bool blocked,
        string? activeSerial) =>
        !blocked
        && !string.IsNullOrEmpty(serial)
        && serial != activeSerial
        && devices.Any(d => string.Equals(d.Serial, serial, StringComparison.Ordinal) && d.State == AdbDeviceConnectionState.Ready);

    /// <summary>Chooses the instructions shown in the live-area guide.</summary>
    public static UsbGuideStage Guide(
        UsbDiscoveryState discovery,
        IReadOnlyList<AdbDeviceInfo> devices,
        string? focusedSerial,
        string? activeSerial,
        bool videoReceived,
        bool preparing,
        string? failedSerial = null)
    {
        // Order matters. An active session that has received video overrides any discovery error,
        // and Waiting applies only while that session is still preparing.
        if (activeSerial is not null && videoReceived)
        {
            return UsbGuideStage.Visible;
        }
        if (activeSerial is not null && preparing)
        {
            return UsbGuideStage.Waiting;
        }
        if (discovery == UsbDiscoveryState.ResourcesMissing)
        {
            return UsbGuideStage.Resources;
        }
        if (discovery == UsbDiscoveryState.Failed)
        {
            return UsbGuideStage.Failed;
        }
        // With no devices, the guide shows Detecting during a refresh and otherwise prompts for a
        // cable.
        if (devices.Count == 0)
        {
            return discovery == UsbDiscoveryState.Refreshing ? UsbGuideStage.Detecting : UsbGuideStage.Cable;
        }
        // Uses the focused serial when it is in the list and falls back to Preferred otherwise. If
        // that also yields null, the switch lands on Unknown.
        AdbDeviceInfo? focused = devices.FirstOrDefault(d => d.Serial == focusedSerial)
            ?? AdbDeviceListParser.Preferred(devices);
        // A ready device that matches failedSerial shows ConnectionFailed instead of Choose.
        return focused?.State switch
        {
            AdbDeviceConnectionState.Ready => focused.Serial == failedSerial ? UsbGuideStage.ConnectionFailed : UsbGuideStage.Choose,
            AdbDeviceConnectionState.Unauthorized => UsbGuideStage.Authorize,
            AdbDeviceConnectionState.Offline => UsbGuideStage.Offline,
            _ => UsbGuideStage.Unknown
        };
    }
}

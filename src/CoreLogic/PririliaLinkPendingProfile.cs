/*
 * Validates and normalises the fields of a pending pairing profile, and creates one only when
 * every required field passes its checks.
 */
namespace SelvoNor.CoreLogic;

internal sealed record PririliaLinkPendingProfile(
    string Host,
    int Port,
    string PairingCode,
    string DeviceId,
    string? DeviceName,
    string? Platform,
    string Route)
{
    internal static string CanonicalDeviceId(string? value) => value?.Trim() ?? "";

    internal static bool TryCreate(string host, int port, string pairingCode, string deviceId, string deviceName, string platform, string route, out PririliaLinkPendingProfile? profile)
    {
        profile = null;
        var cleanHost = host.Trim();
        var cleanDeviceId = CanonicalDeviceId(deviceId);
        // Required fields: host trimmed to 1–253 characters, port 1–65535, pairing code of exactly
        // six ASCII digits (not trimmed), and device id trimmed to 1–128 characters with no
        // control characters.
        if (cleanHost.Length is < 1 or > 253 ||
            port is < 1 or > 65535 ||
            pairingCode.Length != 6 ||
            !pairingCode.All(character => character is >= '0' and <= '9') ||
            cleanDeviceId.Length is < 1 or > 128 ||
            cleanDeviceId.Any(char.IsControl))
            return false;
        // An invalid device name or platform becomes null instead of failing the whole profile. A
        // blank route becomes "manual".
        profile = new PririliaLinkPendingProfile(
            cleanHost,
            port,
            pairingCode,
            cleanDeviceId,
            CleanOptionalMetadata(deviceName, 160),
            CleanOptionalMetadata(platform, 32),
            string.IsNullOrWhiteSpace(route) ? "manual" : route.Trim());
        return true;
    }

    internal static string? CleanOptionalMetadata(string? value, int maximum)
    {
        var clean = value?.Trim();
        // Empty, too-long or control-character values become null. For example, a 161-character
        // name with a maximum of 160 is dropped.
        return !string.IsNullOrEmpty(clean) && clean.Length <= maximum && !clean.Any(char.IsControl) ? clean : null;
    }
}

using SelvoNor.Capture;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Coalesces DirectShow discovery for one currently attached physical device. USB devices
/// are keyed by VID/PID plus the instance segment, so a reused PID on a different USB body
/// gets its own key; other devices fall back to their normalized id or name.
/// </summary>
internal static class DirectShowHydrationIdentityKey
{
    internal static string Create(CaptureDeviceIdentity identity)
    {
        // Precedence is WinRT id, then Id, then device path; blank or whitespace values are
        // skipped, and the name is used only when all three are empty.
        var raw = FirstNonEmpty(identity.WinRTDeviceId, identity.Id, identity.DevicePath);
        if (raw == null)
            return "NAME:" + Normalize(identity.Name);

        var normalized = Normalize(raw);
        var vidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(raw)?.ToUpperInvariant();
        if (vidPid == null) return "ID:" + normalized;

        // After Normalize, '#' and '/' are also separators, so "USB#VID_1234&PID_5678#ABC" yields
        // segments USB, VID_1234&PID_5678, ABC, and ABC becomes the instance.
        var segments = normalized.Split('\\', StringSplitOptions.RemoveEmptyEntries);
        var vidPidSegment = Array.FindIndex(segments,
            segment => segment.Contains("VID_", StringComparison.OrdinalIgnoreCase)
                       && segment.Contains("PID_", StringComparison.OrdinalIgnoreCase));
        // When the VID/PID segment is last or not found, the whole normalized id stands in as the
        // instance.
        var instance = vidPidSegment >= 0 && vidPidSegment + 1 < segments.Length
            ? segments[vidPidSegment + 1]
            : normalized;
        return "USB:" + vidPid + "|INSTANCE:" + instance;
    }

    internal static bool Matches(CaptureDeviceIdentity expected, CaptureDeviceIdentity current)
    {
        var expectedKey = Create(expected);
        var currentKey = Create(current);
        var expectedUsb = expectedKey.StartsWith("USB:", StringComparison.OrdinalIgnoreCase);
        var currentUsb = currentKey.StartsWith("USB:", StringComparison.OrdinalIgnoreCase);
        // When either side carries a USB key, only an identical USB key counts as the same device.
        if (expectedUsb || currentUsb)
            return expectedUsb && currentUsb
                   && string.Equals(expectedKey, currentKey, StringComparison.OrdinalIgnoreCase);
        return CaptureDeviceIdentityPolicy.IsSameCaptureDevice(expected, current);
    }

    private static string? FirstNonEmpty(params string?[] values)
        => values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));

    private static string Normalize(string value)
        => value.Trim().Replace('#', '\\').Replace('/', '\\').ToUpperInvariant();
}

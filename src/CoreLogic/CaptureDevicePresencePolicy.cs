using SelvoNor.Models;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Decides whether an in-use capture card is still connected.
/// </summary>
public static class CaptureDevicePresencePolicy
{
    /// <summary>
    /// Devices that are not capture cards are always reported present.
    /// </summary>
    public static bool IsPresent(CaptureDeviceIdentity target,
                                 IReadOnlyList<CaptureDeviceIdentity>? present, bool snapshotKnown = false)
    {
        if (!target.IsCaptureCard)
            return true;
        // Absent evidence is not proof of disconnection: an unknown snapshot keeps
        // the device present. An empty list only counts as removal when the caller
        // states that its completed snapshot genuinely contained no devices.
        if (present is null)
            return true;
        // An empty list means removal only when snapshotKnown is true.
        if (present.Count == 0)
            return !snapshotKnown;
        foreach (var candidate in present)
        {
            if (Matches(target, candidate))
                return true;
        }
        return false;
    }

    public static bool Matches(CaptureDeviceIdentity first, CaptureDeviceIdentity second)
    {
        // Any one equal, non-blank id on the same slot matches; ids are not compared across slots.
        if (Equal(first.DevicePath, second.DevicePath) ||
            Equal(first.WinRTDeviceId, second.WinRTDeviceId) ||
            Equal(first.Id, second.Id))
            return true;

        // Takes the first VID/PID found in the order DevicePath, WinRT id, Id; later sources are
        // ignored.
        var firstVidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(first.DevicePath) ??
                          CaptureDeviceIdentityPolicy.ExtractVidPid(first.WinRTDeviceId) ??
                          CaptureDeviceIdentityPolicy.ExtractVidPid(first.Id);
        var secondVidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(second.DevicePath) ??
                           CaptureDeviceIdentityPolicy.ExtractVidPid(second.WinRTDeviceId) ??
                           CaptureDeviceIdentityPolicy.ExtractVidPid(second.Id);
        if (firstVidPid is not null && secondVidPid is not null &&
            !string.Equals(firstVidPid, secondVidPid, StringComparison.OrdinalIgnoreCase))
            return false;

        // Otherwise the same friendly name plus known, matching VID/PID on both
        // sides counts as the same device.
        if (!string.Equals(first.Name, second.Name, StringComparison.OrdinalIgnoreCase))
            return false;

        return firstVidPid is not null && secondVidPid is not null;
    }

    /// <summary>
    /// Copies the sequence so later changes to the source do not alter the presence check.
    /// </summary>
    public static IReadOnlyList<CaptureDeviceIdentity> Snapshot(IEnumerable<CaptureDeviceIdentity> devices)
    {
        var list = new List<CaptureDeviceIdentity>();
        foreach (var device in devices)
            list.Add(device);
        return list;
    }

    private static bool Equal(string? first, string? second)
        => !string.IsNullOrWhiteSpace(first) && string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
}

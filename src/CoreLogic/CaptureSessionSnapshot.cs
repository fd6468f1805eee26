namespace SelvoNor.CoreLogic;

/// <summary>
/// The capture session an observation belongs to: the admission generation and the device
/// identity it was started for. The default value (generation 0) stands for no session.
/// </summary>
public readonly record struct CaptureSessionSnapshot(long Generation, string DeviceIdentity);

/// <summary>
/// Tells whether an observed capture session is still the current one.
/// </summary>
public static class CaptureSessionFence
{
    /// <summary>
    /// True only for a positive generation equal to the current one with the same device
    /// identity, compared without regard to case; a missing current identity matches an empty one.
    /// </summary>
    public static bool IsCurrent(
        CaptureSessionSnapshot snapshot,
        long currentGeneration,
        string? currentDeviceIdentity) =>
        snapshot.Generation > 0 &&
        snapshot.Generation == currentGeneration &&
        string.Equals(
            snapshot.DeviceIdentity ?? string.Empty,
            currentDeviceIdentity ?? string.Empty,
            StringComparison.OrdinalIgnoreCase);
}

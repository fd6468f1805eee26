namespace SelvoNor.CoreLogic;

/// <summary>
/// Deterministic WinUI/WinRT-free format predicates for the Managed path.
///
/// The public contract accepts raw YUY2 from Continuity Camera and MJPG from
/// ordinary UVC/CM4 sources. Keep the MJPEG spelling equivalence here so the
/// Probe, Doctor, diagnostic endpoint, and waitable start reason cannot drift.
/// </summary>
public static class ManagedCaptureFormatPolicy
{
    public static bool MatchesRequestedTiming(
        int actualWidth,
        int actualHeight,
        double actualFps,
        int requestedWidth,
        int requestedHeight,
        double requestedFps) =>
        actualWidth == requestedWidth &&
        actualHeight == requestedHeight &&
        double.IsFinite(actualFps) &&
        actualFps > 0d &&
        double.IsFinite(requestedFps) &&
        requestedFps > 0d &&
        Math.Abs(actualFps - requestedFps) < 1d;

    public static bool MatchesExactRequest(
        int actualWidth,
        int actualHeight,
        double actualFps,
        string? actualSubtype,
        int requestedWidth,
        int requestedHeight,
        double requestedFps,
        string? requestedSubtype) =>
        MatchesRequestedTiming(actualWidth, actualHeight, actualFps,
            requestedWidth, requestedHeight, requestedFps) &&
        SubtypesEquivalent(actualSubtype, requestedSubtype);

    public static bool SubtypesEquivalent(string? left, string? right) =>
        !string.IsNullOrWhiteSpace(left) &&
        !string.IsNullOrWhiteSpace(right) &&
        (string.Equals(left, right, StringComparison.OrdinalIgnoreCase) ||
         (IsMjpeg(left) && IsMjpeg(right)));

    private static bool IsMjpeg(string value) =>
        value.Equals("MJPG", StringComparison.OrdinalIgnoreCase) ||
        value.Equals("MJPEG", StringComparison.OrdinalIgnoreCase);
}

/*
 * Decides whether the capture format a device actually delivered matches the one requested. Width
 * and height must be equal. Both frame rates must be finite, positive and less than one frame per
 * second apart. Subtypes must be equal ignoring case, with MJPG and MJPEG counted as the same, and
 * a blank or null subtype never matches.
 */
namespace SelvoNor.CoreLogic;

public static class ManagedCaptureFormatPolicy
{
    public static bool MatchesRequestedTiming(
        int actualWidth, int actualHeight, double actualFps,
        int requestedWidth, int requestedHeight, double requestedFps) =>
        actualWidth == requestedWidth && actualHeight == requestedHeight &&
            double.IsFinite(actualFps) && actualFps > 0 &&
            double.IsFinite(requestedFps) && requestedFps > 0 &&
            Math.Abs(actualFps - requestedFps) < 1.0;

    public static bool MatchesExactRequest(
        int actualWidth, int actualHeight, double actualFps, string actualSubtype,
        int requestedWidth, int requestedHeight, double requestedFps,
        string requestedSubtype) =>
        MatchesRequestedTiming(
            actualWidth, actualHeight, actualFps,
            requestedWidth, requestedHeight, requestedFps) &&
        SubtypesEquivalent(actualSubtype, requestedSubtype);

    public static bool SubtypesEquivalent(string? left, string? right) =>
        !string.IsNullOrWhiteSpace(left) && !string.IsNullOrWhiteSpace(right) &&
        (string.Equals(left, right, StringComparison.OrdinalIgnoreCase) ||
         IsMjpeg(left) && IsMjpeg(right));

    private static bool IsMjpeg(string value) =>
        value.Equals("MJPG", StringComparison.OrdinalIgnoreCase) ||
        value.Equals("MJPEG", StringComparison.OrdinalIgnoreCase);
}

namespace SelvoNor.CoreLogic;

/// <summary>
/// Decides whether a capture must start through the managed MJPEG path.  This
/// applies only to one specific camera (by vendor and product id) in its
/// 1920x1080 MJPEG mode at about 50 FPS.
/// </summary>
public static class CaptureStartupPolicy
{
    public static bool RequiresManagedMjpegStartup(
        int vendorId,
        int productId,
        int width,
        int height,
        double fps,
        string pixelFormat)
    {
        // The rate window of 48 to 52 accepts nominal 50 FPS modes reported as slightly off, such
        // as 49.95. Any other resolution, rate or format for this device takes the normal path.
        return vendorId == 0x345F && productId == 0x2130
            && width == 1920 && height == 1080
            && fps >= 48.0 && fps <= 52.0
            && IsMjpeg(pixelFormat);
    }

    private static bool IsMjpeg(string pixelFormat)
    {
        // Both four-character and full spellings are accepted, case-insensitively; a null format
        // matches neither and returns false.
        return string.Equals(pixelFormat, "MJPG", StringComparison.OrdinalIgnoreCase)
            || string.Equals(pixelFormat, "MJPEG", StringComparison.OrdinalIgnoreCase);
    }
}

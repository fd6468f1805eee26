namespace SelvoNor.CoreLogic;

/// <summary>
/// Pure helper for safety-clamping capture frame rates.
/// </summary>
public static class FpsClamp
{
    /// <summary>
    /// Clamps fps down to 60 when a source of 1920x1080 or smaller is asked
    /// for above 62; larger sources pass through unchanged.
    /// </summary>
    public static double ClampFpsToSafeBand(int width, int height, double fps)
    {
        // Sources up to 1920x1080 above 62 fps become 60, so 1920x1080 at 120 gives 60 while 62
        // passes unchanged.
        if (width <= 1920 && height <= 1080 && fps > 62.0) return 60.0;
        return fps;
    }
}

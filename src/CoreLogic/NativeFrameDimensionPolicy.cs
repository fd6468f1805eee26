namespace SelvoNor.CoreLogic;

/// <summary>
/// Native drivers occasionally commit a 16-aligned padded raster even though their subtype GUID,
/// stride, and complete byte length still describe the negotiated active format exactly. Preserve
/// the visible 1080p/4K frame and reject only geometry that is not actually represented by its
/// full negotiated pitch. Fail-closed managed fallbacks never receive codec-aligned geometry.
/// </summary>
internal static class NativeFrameDimensionPolicy
{
    private const int CodecAlignment = 16;

    // Mirror the conservative native-buffer safety gate outside the NativeAot DLL. Managed
    // consumers rely on this bit-exact owner rather than accepting any alignment-compatible
    // extent that fits in the same capacity.
    private const int MaximumCodecDimension = 4096;
    private const long MaximumCodecPixels = 3840L * 2160L;

    public static bool MatchesExpected(
        int expectedWidth,
        int expectedHeight,
        int deliveredWidth,
        int deliveredHeight,
        bool allowCodecPadding,
        bool allowCodecReconfiguration = false)
    {
        // A non-positive expectation means the size is unknown, so any delivered size is accepted.
        if (expectedWidth <= 0 || expectedHeight <= 0 ||
            (deliveredWidth == expectedWidth && deliveredHeight == expectedHeight))
        {
            return true;
        }

        if (!allowCodecPadding)
        {
            return false;
        }

        // Accepts only padding to the next multiple of 16 in both dimensions: 1920x1080 expects
        // 1920x1088.
        if (deliveredWidth == AlignUp(expectedWidth, CodecAlignment) &&
            deliveredHeight == AlignUp(expectedHeight, CodecAlignment))
        {
            return true;
        }

        // Native MFT may choose rasters at least as large as an odd visible frame when its safe
        // even-subsampling contract requires it; any such raster must pass the safety gate.
        return allowCodecReconfiguration && IsSafeCodecGeometry(deliveredWidth, deliveredHeight);
    }

    private static bool IsSafeCodecGeometry(int width, int height)
    {
        // Even, at least 2x2, each side at most 4096 and at most 3840*2160 pixels in total;
        // 4096x2160 is refused by the pixel limit.
        return width >= 2 && height >= 2 &&
               width <= MaximumCodecDimension && height <= MaximumCodecDimension &&
               (width & 1) == 0 && (height & 1) == 0 &&
               (long)width * height <= MaximumCodecPixels;
    }

    private static int AlignUp(int value, int alignment)
    {
        // Non-positive values pass through unchanged; checked makes overflow near int.MaxValue
        // throw instead of wrapping.
        if (value <= 0)
        {
            return value;
        }
        return checked((value + alignment - 1) / alignment * alignment);
    }
}

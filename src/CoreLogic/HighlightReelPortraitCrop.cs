namespace SelvoNor.CoreLogic;

/// <summary>
/// An encoder-safe source crop rectangle in pixels.
/// </summary>
internal readonly record struct HighlightCropRect(int X, int Y, int Width, int Height);

/// <summary>
/// Computes crop geometry for converting a source program into a 1080x1920 reel.
/// </summary>
internal static class HighlightReelPortraitCrop
{
    public const int OutputWidth = 1080;
    public const int OutputHeight = 1920;
    public const string Aspect = "9:16";

    /// <summary>
    /// Returns the largest source rectangle centered by <c>cropCx</c> with a 9:16 ratio.
    /// Dimensions are reduced to even numbers for 4:2:0 H.264 output.
    /// </summary>
    public static HighlightCropRect? Rect(int sourceWidth, int sourceHeight, double? cropCx)
    {
        // Below 2 px in either axis no even, non-zero rectangle exists.
        if (sourceWidth < 2 || sourceHeight < 2) return null;

        // A missing or non-finite crop center falls back to the middle; other values are clamped
        // into [0, 1].
        var center = cropCx is { } value && double.IsFinite(value)
            ? Math.Clamp(value, 0, 1)
            : 0.5;
        // The products are compared in long to avoid int overflow; true means the source is at
        // least as wide as 9:16, so full height is kept and the width is cut.
        if (sourceWidth * 16L >= sourceHeight * 9L)
        {
            var width = Even(Math.Min(
                sourceWidth,
                (int)Math.Round(sourceHeight * 9.0 / 16.0)));
            var height = Even(sourceHeight);
            // The crop is centered on cropCx and then held inside the frame; e.g. 1920x1080 at 0.5
            // gives width 608 and x 656.
            var x = EvenOffset(Math.Clamp(
                (int)Math.Round(center * sourceWidth - (width / 2.0)),
                0,
                sourceWidth - width));
            return new HighlightCropRect(x, (sourceHeight - height) / 2, width, height);
        }

        // Sources narrower than 9:16 keep the full width and are cut vertically around the middle.
        var fallbackWidth = Even(sourceWidth);
        var fallbackHeight = Even(Math.Min(
            sourceHeight,
            (int)Math.Round(sourceWidth * 16.0 / 9.0)));
        var fallbackY = EvenOffset((sourceHeight - fallbackHeight) / 2);
        return new HighlightCropRect(0, fallbackY, fallbackWidth, fallbackHeight);
    }

    /// <summary>
    /// Rounds down to even with a floor of 2, since 4:2:0 chroma needs even dimensions.
    /// </summary>
    private static int Even(int value) => Math.Max(2, value - (value & 1));

    private static int EvenOffset(int value) => Math.Max(0, value - (value & 1));
}

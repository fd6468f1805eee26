/*
 * Computes where a watermark goes in the lower-right of a render and blends the artwork into the
 * canvas bytes. Measure sizes the mark from the frame size and the artwork aspect ratio. It
 * returns the rectangle that Composite runs on, and Composite throws if that rectangle does not
 * fit the canvas it is given.
 */
namespace SelvoNor.CoreLogic;

/// <summary>Host-side watermark placement and alpha compositing for studio renders.</summary>
public readonly record struct StudioWatermarkLayout(int X, int Y, int Width, int Height)
{
    public const double Opacity = 0.52;

    public static StudioWatermarkLayout Measure(
        int width,
        int height,
        int artworkWidth,
        int artworkHeight)
    {
        if (width <= 0 || height <= 0 || artworkWidth <= 0 || artworkHeight <= 0)
            throw new ArgumentOutOfRangeException(nameof(width));
        // On a 100x100 frame with square artwork, the 20-pixel floor loses to the 15% cap: min(20,
        // min(32, 15)) gives 15, so the mark is 15x15 at (81, 81) with the 4-pixel minimum margin.
        double artworkAspect = (double)artworkWidth / artworkHeight;
        // Preserve the transparent artwork's aspect ratio.
        double watermarkHeight = Math.Min(
            Math.Max(height * 0.045, 20),
            Math.Min(width * 0.32 / artworkAspect, height * 0.15));
        int watermarkWidth = Math.Clamp(
            (int)Math.Round(watermarkHeight * artworkAspect), 1, width);
        int watermarkHeightInt = Math.Clamp(
            (int)Math.Round(watermarkHeight), 1, height);
        // The same margin offsets both the right and the bottom edge; Math.Max(0, ...) keeps the
        // position on the canvas when the mark plus margin is wider than the frame.
        int horizontalMargin = (int)Math.Round(Math.Max(4, Math.Min(width, height) * 0.02));
        return new StudioWatermarkLayout(
            Math.Max(0, width - watermarkWidth - horizontalMargin),
            Math.Max(0, height - watermarkHeightInt - horizontalMargin),
            watermarkWidth,
            watermarkHeightInt);
    }

    /// <summary>Composites straight-alpha artwork onto a four-channel canvas.</summary>
    public void Composite(byte[] canvas, int canvasWidth, int canvasHeight, byte[] artwork)
    {
        if (canvas.Length != checked(canvasWidth * canvasHeight * 4) ||
            artwork.Length != checked(Width * Height * 4) ||
            X < 0 || Y < 0 || X + Width > canvasWidth || Y + Height > canvasHeight)
            throw new ArgumentException("Invalid watermark pixel layout");
        for (int y = 0; y < Height; y++)
            for (int x = 0; x < Width; x++)
            {
                int sourceOffset = (y * Width + x) * 4;
                int destinationOffset = ((Y + y) * canvasWidth + X + x) * 4;
                // Scaling by Opacity means even a fully opaque artwork pixel covers at most 52% of
                // what lies beneath.
                double sourceAlpha = artwork[sourceOffset + 3] / 255.0 * Opacity;
                double destinationAlpha = canvas[destinationOffset + 3] / 255.0;
                if (sourceAlpha == 0)
                    continue;
                // A half-opaque artwork pixel (128) over a transparent canvas gives an alpha of
                // about 0.261, a colour equal to the artwork colour and a stored alpha byte of 67.
                double outputAlpha = sourceAlpha + destinationAlpha * (1 - sourceAlpha);
                for (int channel = 0; channel < 3; channel++)
                    canvas[destinationOffset + channel] = (byte)Math.Clamp(
                        Math.Round((artwork[sourceOffset + channel] * sourceAlpha +
                            canvas[destinationOffset + channel] * destinationAlpha *
                            (1 - sourceAlpha)) / outputAlpha),
                        0,
                        255);
                canvas[destinationOffset + 3] = (byte)Math.Clamp(
                    Math.Round(outputAlpha * 255),
                    0,
                    255);
            }
    }
}

/*
 * Places a watermark in the bottom-right corner of a frame and blends its straight-alpha RGBA
 * pixels onto a four-byte-per-pixel canvas at a fixed opacity. Measure produces the rectangle that
 * Composite then uses as its destination area.
 */
namespace SelvoNor.CoreLogic;

public readonly record struct StudioWatermarkLayout(
    int X,
    int Y,
    int Width,
    int Height)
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

        double aspect = (double)artworkWidth / artworkHeight;
        // For 1920x1080 with 400x100 artwork, min(48.6, min(153.6, 162)) gives 48.6, so the mark
        // is 194x49 with a margin of 22, placed at (1704, 1009).
        double desiredHeight = Math.Min(
            Math.Max(height * 0.045, 20),
            Math.Min(width * 0.32 / aspect, height * 0.15));
        int w = Math.Clamp((int)Math.Round(desiredHeight * aspect), 1, width);
        int h = Math.Clamp((int)Math.Round(desiredHeight), 1, height);
        int margin = (int)Math.Round(Math.Max(4, Math.Min(width, height) * 0.02));

        return new StudioWatermarkLayout(
            Math.Max(0, width - w - margin),
            Math.Max(0, height - h - margin),
            w,
            h);
    }

    public void Composite(byte[] canvas, int canvasWidth, int canvasHeight, byte[] artwork)
    {
        // The checked products throw on an overflowing pixel count instead of wrapping, and the
        // rectangle must fit inside the canvas.
        if (canvas.Length != checked(canvasWidth * canvasHeight * 4) ||
            artwork.Length != checked(Width * Height * 4) ||
            X < 0 || Y < 0 || X + Width > canvasWidth || Y + Height > canvasHeight)
        {
            throw new ArgumentException("Invalid watermark pixel layout");
        }

        for (int row = 0; row < Height; row++)
        for (int column = 0; column < Width; column++)
        {
            int sourceIndex = (row * Width + column) * 4;
            int destinationIndex = ((Y + row) * canvasWidth + X + column) * 4;
            double sourceAlpha = artwork[sourceIndex + 3] / 255.0 * Opacity;
            double destinationAlpha = canvas[destinationIndex + 3] / 255.0;
            // A fully transparent source pixel leaves the canvas untouched; skipping it also keeps
            // outputAlpha above zero for the division below.
            if (sourceAlpha == 0)
            {
                continue;
            }

            // Source-over: an opaque artwork pixel (0.52 after opacity) over an opaque canvas
            // gives outputAlpha 1.
            double outputAlpha = sourceAlpha + destinationAlpha * (1 - sourceAlpha);
            for (int channel = 0; channel < 3; channel++)
            {
                canvas[destinationIndex + channel] = (byte)Math.Clamp(Math.Round(
                    (artwork[sourceIndex + channel] * sourceAlpha +
                     canvas[destinationIndex + channel] * destinationAlpha *
                     (1 - sourceAlpha)) / outputAlpha), 0, 255);
            }
            canvas[destinationIndex + 3] = (byte)Math.Clamp(Math.Round(
                outputAlpha * 255), 0, 255);
        }
    }
}

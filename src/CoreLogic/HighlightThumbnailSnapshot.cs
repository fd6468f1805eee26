/*
 * Turns raw BGRA frames into fixed 128x72 thumbnails and sets the rules for how long they are
 * kept. TryCreate first checks the dimensions and buffer size. It then center-crops the frame to
 * 16:9 and bilinearly samples each output pixel from the crop. IsExpired and
 * SelectThumbnailIndexesToRelease give callers an age test and a count cap of 50, returning the
 * indexes to drop oldest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic
{
    internal static class HighlightThumbnailPolicy
    {
        internal const int Width = 128;
        internal const int Height = 72;
        internal const int BytesPerPixel = 4;
        internal const int ThumbnailByteCount = Width * Height * BytesPerPixel; // 36,864 (36 KiB)

        internal const int MaxRetainedThumbnails = 50;
        internal const int MaxPendingThumbnailCaptures = 8;
        internal const int MaxRetainedThumbnailBytes = MaxRetainedThumbnails * ThumbnailByteCount; // 1,843,200 bytes

        /// <summary>
        /// Center-crops a BGRA frame to 16:9 and scales it bilinearly down to a
        /// <see cref="Width"/>x<see cref="Height"/> thumbnail. Returns null when the
        /// dimensions are invalid or the buffer is too small.
        /// </summary>
        internal static HighlightThumbnailSnapshot TryCreate(ReadOnlySpan<byte> source, int sourceWidth, int sourceHeight)
        {
            if (sourceWidth < 1 || sourceHeight < 1)
                return null;

            int requiredBytes;
            try
            {
                // Checked arithmetic means a huge frame such as 40000x40000 returns null instead
                // of wrapping to a bogus size.
                requiredBytes = checked(sourceWidth * sourceHeight * BytesPerPixel);
            }
            catch (OverflowException)
            {
                return null;
            }

            // Extra trailing bytes are ignored. Rows are read as tightly packed, with a stride of
            // sourceWidth times 4.
            if (source.Length < requiredBytes)
                return null;

            const double targetAspect = 16d / 9d;
            int cropWidth, cropHeight;
            // Wider than 16:9 trims the sides: 2560x1080 gives cropWidth 1920 and cropLeft 320.
            // Narrower trims the top and bottom: 1920x1200 gives cropHeight 1080 and cropTop 60.
            if ((double)sourceWidth / sourceHeight > targetAspect)
            {
                cropHeight = sourceHeight;
                cropWidth = Math.Clamp((int)Math.Round(sourceHeight * targetAspect, MidpointRounding.AwayFromZero), 1, sourceWidth);
            }
            else
            {
                cropWidth = sourceWidth;
                cropHeight = Math.Clamp((int)Math.Round(sourceWidth / targetAspect, MidpointRounding.AwayFromZero), 1, sourceHeight);
            }

            var cropLeft = (sourceWidth - cropWidth) / 2;
            var cropTop = (sourceHeight - cropHeight) / 2;
            var pixels = new byte[ThumbnailByteCount];

            for (var row = 0; row < Height; row++)
            {
                // Maps the output pixel center back into the crop, clamped to its first and last
                // row. With cropHeight 1080, row 0 gives 0.5 * 15 - 0.5 = 7, so sampling starts at
                // cropTop + 7.
                var srcY = cropTop + Math.Clamp((row + 0.5) * cropHeight / (double)Height - 0.5, 0d, cropHeight - 1);
                var y0 = (int)srcY;
                // Clamping to the crop's last row stops the lower neighbour reading outside the
                // crop. At that edge y1 equals y0, so blending is a no-op.
                var y1 = Math.Min(y0 + 1, cropTop + cropHeight - 1);
                var fracY = srcY - y0;

                for (var col = 0; col < Width; col++)
                {
                    var srcX = cropLeft + Math.Clamp((col + 0.5) * cropWidth / (double)Width - 0.5, 0d, cropWidth - 1);
                    var x0 = (int)srcX;
                    var x1 = Math.Min(x0 + 1, cropLeft + cropWidth - 1);
                    var fracX = srcX - x0;
                    var target = (row * Width + col) * BytesPerPixel;

                    for (var channel = 0; channel < BytesPerPixel; channel++)
                    {
                        // Each of the four channels, alpha included, is interpolated horizontally
                        // on two rows, then those two results are blended vertically.
                        var top = source[(y0 * sourceWidth + x0) * BytesPerPixel + channel] * (1d - fracX)
                                  + source[(y0 * sourceWidth + x1) * BytesPerPixel + channel] * fracX;
                        var bottom = source[(y1 * sourceWidth + x0) * BytesPerPixel + channel] * (1d - fracX)
                                     + source[(y1 * sourceWidth + x1) * BytesPerPixel + channel] * fracX;
                        // Math.Round rounds half to even here. The clamp keeps the result in byte
                        // range.
                        var value = (int)Math.Round(top * (1d - fracY) + bottom * fracY);
                        pixels[target + channel] = (byte)Math.Clamp(value, 0, 255);
                    }
                }
            }

            return new HighlightThumbnailSnapshot(Width, Height, pixels);
        }

        internal static bool IsExpired(DateTime timestampUtc, DateTime nowUtc, TimeSpan retention)
        {
            // Strictly greater, so a thumbnail exactly retention old is still kept.
            return nowUtc - timestampUtc > retention;
        }

        /// <summary>
        /// Picks the oldest thumbnails (ties broken by index) beyond <see cref="MaxRetainedThumbnails"/>.
        /// </summary>
        internal static int[] SelectThumbnailIndexesToRelease(IReadOnlyList<(DateTime, int)> thumbnails)
        {
            // At 50 or fewer nothing is released; at 53 the three oldest are returned.
            var excess = thumbnails.Count - MaxRetainedThumbnails;
            if (excess <= 0)
                return Array.Empty<int>();

            // Returns the Item2 indexes, oldest timestamp first, with the smaller index first on
            // equal timestamps.
            return thumbnails
                .OrderBy(item => item.Item1)
                .ThenBy(item => item.Item2)
                .Take(excess)
                .Select(item => item.Item2)
                .ToArray();
        }
    }

    internal sealed record HighlightThumbnailSnapshot(int Width, int Height, byte[] Bgra)
    {
        /// <summary>
        /// For TryCreate output this equals ThumbnailByteCount.
        /// </summary>
        internal int ByteCount => Bgra.Length;
    }
}

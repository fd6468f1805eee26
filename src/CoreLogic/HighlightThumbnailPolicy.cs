/*
 * Builds fixed 128x72 thumbnails with four bytes per pixel from a tightly packed source frame, and
 * decides which retained thumbnails to drop. TryCreate centre-crops the source to 16:9 and then
 * bilinearly resamples each channel on its own. The retention helpers work only on timestamps and
 * indexes that the caller supplies, and the class keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

internal static class HighlightThumbnailPolicy
{
    internal const int Width = 128;
    internal const int Height = 72;
    internal const int BytesPerPixel = 4;
    /// <summary>
    /// 128 × 72 × 4 = 36,864 bytes per thumbnail, so with the 50-thumbnail cap
    /// MaxRetainedThumbnailBytes is 1,843,200.
    /// </summary>
    internal const int ThumbnailByteCount = Width * Height * BytesPerPixel;
    internal const int MaxRetainedThumbnails = 50;
    internal const int MaxPendingThumbnailCaptures = 8;
    internal const int MaxRetainedThumbnailBytes = ThumbnailByteCount * MaxRetainedThumbnails;

    internal static HighlightThumbnailSnapshot? TryCreate(ReadOnlySpan<byte> source, int sourceWidth, int sourceHeight)
    {
        // Returns null rather than throwing when a size is zero or negative, when the byte count
        // overflows int, or when the buffer is shorter than width × height × 4. Extra trailing
        // bytes are ignored, and rows are read at a stride of exactly sourceWidth × 4.
        if (sourceWidth < 1 || sourceHeight < 1) return null;
        int sourceByteCount;
        try { sourceByteCount = checked(sourceWidth * sourceHeight * BytesPerPixel); }
        catch (OverflowException) { return null; }
        if (source.Length < sourceByteCount) return null;
        const double target = 16.0 / 9.0;
        int cropWidth, cropHeight;
        // A frame wider than 16:9 keeps its full height and trims the sides; any other frame keeps
        // its full width and trims top and bottom. For example, 2560x1080 gives cropWidth
        // round(1080 × 16/9) = 1920 and left = 320, while 1920x1080 keeps the whole frame.
        if ((double)sourceWidth / sourceHeight > target)
        {
            cropHeight = sourceHeight;
            cropWidth = Math.Clamp((int)Math.Round(sourceHeight * target, MidpointRounding.AwayFromZero), 1, sourceWidth);
        }
        else
        {
            cropWidth = sourceWidth;
            cropHeight = Math.Clamp((int)Math.Round(sourceWidth / target, MidpointRounding.AwayFromZero), 1, sourceHeight);
        }
        int left = (sourceWidth - cropWidth) / 2, top = (sourceHeight - cropHeight) / 2;
        byte[] output = new byte[ThumbnailByteCount];
        for (int y = 0; y < Height; y++)
        {
            // Maps each output pixel centre onto a crop pixel centre, clamped inside the crop.
            // With cropHeight 1080, row 0 samples 0.5 × 15 − 0.5 = 7.0. y1 is capped at the last
            // crop row so the lower neighbour never leaves the crop.
            double sourceY = top + Math.Clamp((y + 0.5) * cropHeight / Height - 0.5, 0, cropHeight - 1);
            int y0 = (int)sourceY, y1 = Math.Min(y0 + 1, top + cropHeight - 1);
            double yWeight = sourceY - y0;
            for (int x = 0; x < Width; x++)
            {
                double sourceX = left + Math.Clamp((x + 0.5) * cropWidth / Width - 0.5, 0, cropWidth - 1);
                int x0 = (int)sourceX, x1 = Math.Min(x0 + 1, left + cropWidth - 1);
                double xWeight = sourceX - x0;
                int outIndex = (y * Width + x) * BytesPerPixel;
                for (int channel = 0; channel < BytesPerPixel; channel++)
                {
                    double top0 = source[(y0 * sourceWidth + x0) * BytesPerPixel + channel] * (1.0 - xWeight) +
                        source[(y0 * sourceWidth + x1) * BytesPerPixel + channel] * xWeight;
                    double bottom = source[(y1 * sourceWidth + x0) * BytesPerPixel + channel] * (1.0 - xWeight) +
                        source[(y1 * sourceWidth + x1) * BytesPerPixel + channel] * xWeight;
                    output[outIndex + channel] = (byte)Math.Clamp((int)Math.Round(top0 * (1.0 - yWeight) + bottom * yWeight), 0, 255);
                }
            }
        }
        return new HighlightThumbnailSnapshot(Width, Height, output);
    }

    /// <summary>
    /// An age exactly equal to retention does not count as expired.
    /// </summary>
    internal static bool IsExpired(DateTime timestampUtc, DateTime nowUtc, TimeSpan retention) =>
        nowUtc - timestampUtc > retention;

    internal static int[] SelectThumbnailIndexesToRelease(IReadOnlyList<(DateTime TimestampUtc, int Index)> thumbnails)
    {
        // Releases only the overflow beyond 50, oldest timestamp first and lower index on ties.
        // For example, 53 entries return the 3 oldest indexes, and 50 or fewer return an empty
        // array.
        int releaseCount = thumbnails.Count - MaxRetainedThumbnails;
        return releaseCount <= 0
            ? Array.Empty<int>()
            : thumbnails
                .OrderBy(static item => item.TimestampUtc)
                .ThenBy(static item => item.Index)
                .Take(releaseCount)
                .Select(static item => item.Index)
                .ToArray();
    }
}

/*
 * Downscales a packed BGRA frame plane into a small nearest-neighbour sample. TrySamplePackedBgra
 * sizes the output with TryCalculateSize, checks the plane layout through
 * CaptureFrameContentPolicy.TryValidatePackedBgraPlane, and checks that the destination is long
 * enough. It then maps each output pixel to one source pixel with SourceCoordinate and copies that
 * pixel's four bytes.
 */
using System;

namespace SelvoNor.CoreLogic;

public static class HighlightFrameSamplePolicy
{
    public const int MaximumWidth = 256;
    public const int MaximumHeight = 144;

    public static bool TryCalculateSize(
        int sourceWidth,
        int sourceHeight,
        out HighlightFrameSampleSize size)
    {
        size = default;
        if (sourceWidth <= 0 || sourceHeight <= 0)
            return false;

        // Preserve source aspect.
        double sourceScale = Math.Min(
            1.0,
            Math.Min((double)MaximumWidth / sourceWidth, (double)MaximumHeight / sourceHeight));
        // The scale is capped at 1, so small frames are never enlarged. Max(1, …) keeps a very
        // thin source from flooring to zero: for 10000×1 the scale is 0.0256 and the height floors
        // to 0, then becomes 1.
        int width = Math.Max(1, (int)Math.Floor(sourceWidth * sourceScale));
        int height = Math.Max(1, (int)Math.Floor(sourceHeight * sourceScale));
        size = new HighlightFrameSampleSize(width, height);
        return true;
    }

    /// <summary>
    /// Picks the source pixel under the centre of each sample cell: floor((2i+1)·source /
    /// (2·sample)). For 144 samples over 1080 rows, index 0 gives 1080/288 = 3 and index 143 gives
    /// 309960/288 = 1076. Out-of-range input returns -1, and long arithmetic keeps the product from
    /// overflowing.
    /// </summary>
    public static int SourceCoordinate(int sampleIndex, int sampleExtent, int sourceExtent)
    {
        if (sampleIndex < 0 || sampleIndex >= sampleExtent
            || sampleExtent <= 0 || sourceExtent <= 0)
        {
            return -1;
        }

        long numerator = (2L * sampleIndex + 1L) * sourceExtent;
        return Math.Min(sourceExtent - 1, (int)(numerator / (2L * sampleExtent)));
    }

    public static bool TrySamplePackedBgra(
        ReadOnlySpan<byte> source,
        int sourceWidth,
        int sourceHeight,
        int planeStartIndex,
        int planeStride,
        int planeWidth,
        int planeHeight,
        Span<byte> destination,
        out HighlightFrameSampleSize sampleSize)
    {
        sampleSize = default;
        // If any check fails, the method returns with sampleSize still default and nothing written
        // to the destination.
        if (!TryCalculateSize(sourceWidth, sourceHeight, out HighlightFrameSampleSize size)
            || !CaptureFrameContentPolicy.TryValidatePackedBgraPlane(
                sourceWidth,
                sourceHeight,
                planeStartIndex,
                planeStride,
                planeWidth,
                planeHeight,
                checked((uint)source.Length))
            || destination.Length < size.ByteLength)
        {
            return false;
        }

        int outputOffset = 0;
        for (int outputY = 0; outputY < size.Height; outputY++)
        {
            // The source row depends only on outputY, so it is computed once per output row.
            int inputY = SourceCoordinate(outputY, size.Height, sourceHeight);
            for (int outputX = 0; outputX < size.Width; outputX++)
            {
                int inputX = SourceCoordinate(outputX, size.Width, sourceWidth);
                // The offset is planeStartIndex plus the row times the stride plus four bytes per
                // column; checked throws on int overflow rather than wrapping.
                int inputOffset = checked(
                    planeStartIndex + inputY * planeStride + inputX * 4);
                // The earlier ByteLength check guarantees room for every four-byte write at
                // outputOffset.
                source.Slice(inputOffset, 4)
                    .CopyTo(destination.Slice(outputOffset));
                outputOffset += 4;
            }
        }

        sampleSize = size;
        return true;
    }
}

using System;

namespace SelvoNor.CoreLogic {
    /// <summary>One calculated highlight sample dimension, in pixels.</summary>
    public readonly record struct HighlightFrameSampleSize(int Width, int Height) {
        /// <summary>Bytes in this sample when each pixel occupies four BGRA bytes.</summary>
        public int ByteLength => checked(Width * Height * 4);
    }

    /// <summary>Computes bounded highlight sample dimensions and samples packed BGRA frames.</summary>
    public static class HighlightFrameSamplePolicy {
        /// <summary>Maximum highlight-analysis width, in pixels.</summary>
        public const int MaximumWidth = 256;
        /// <summary>Maximum highlight-analysis height, in pixels.</summary>
        public const int MaximumHeight = 144;

        /// <summary>Calculates a non-upscaling highlight sample size while preserving aspect ratio.</summary>
        public static bool TryCalculateSize(int sourceWidth, int sourceHeight, out HighlightFrameSampleSize size) {
            size = default;
            if (sourceWidth <= 0 || sourceHeight <= 0) return false;
            // Capping the scale at 1 stops upscaling; the tighter bound wins. Example: 1920x1080
            // scales by 0.1333 to 256x144.
            double scale = Math.Min(1.0, Math.Min((double)MaximumWidth / sourceWidth, (double)MaximumHeight / sourceHeight));
            // Extreme aspect ratios could floor to zero, so each side stays at least 1.
            int width = Math.Max(1, (int)Math.Floor(sourceWidth * scale));
            int height = Math.Max(1, (int)Math.Floor(sourceHeight * scale));
            size = new HighlightFrameSampleSize(width, height);
            return true;
        }

        /// <summary>Maps a sample index to a deterministic nearest-cell source coordinate; returns -1 for an invalid dimension.</summary>
        public static int SourceCoordinate(int sampleIndex, int sampleExtent, int sourceExtent) {
            if (sampleIndex < 0 || sampleIndex >= sampleExtent || sampleExtent <= 0 || sourceExtent <= 0) return -1;
            // Picks the source pixel under the centre of the sample cell, using 64-bit maths to
            // avoid overflow. Example: index 0 of 144 over 1080 gives 3.
            return Math.Min(sourceExtent - 1, (int)(((2L * sampleIndex + 1L) * sourceExtent) / (2L * sampleExtent)));
        }

        /// <summary>Samples an exact-length packed BGRA plane without reading outside source or destination buffers.</summary>
        public static bool TrySamplePackedBgra(ReadOnlySpan<byte> source, int sourceWidth, int sourceHeight,
            int planeStartIndex, int planeStride, int planeWidth, int planeHeight, Span<byte> destination,
            out HighlightFrameSampleSize sampleSize) {
            sampleSize = default;
            // The plane is validated against the buffer length before any read, and the
            // destination must hold the whole sample.
            if (!TryCalculateSize(sourceWidth, sourceHeight, out HighlightFrameSampleSize size) ||
                !CaptureFrameContentPolicy.TryValidatePackedBgraPlane(sourceWidth, sourceHeight, planeStartIndex,
                    planeStride, planeWidth, planeHeight, (uint)source.Length) ||
                destination.Length < size.ByteLength) return false;

            int destinationIndex = 0;
            for (int y = 0; y < size.Height; y++) {
                int sourceY = SourceCoordinate(y, size.Height, sourceHeight);
                for (int x = 0; x < size.Width; x++) {
                    int sourceX = SourceCoordinate(x, size.Width, sourceWidth);
                    // Each pixel is four bytes; rows step by the plane stride, which may include
                    // padding past the visible width.
                    int sourceOffset = checked(planeStartIndex + sourceY * planeStride + sourceX * 4);
                    source.Slice(sourceOffset, 4).CopyTo(destination.Slice(destinationIndex));
                    destinationIndex += 4;
                }
            }
            sampleSize = size;
            return true;
        }
    }

    /// <summary>A BGRA highlight thumbnail with its dimensions.</summary>
    internal sealed record HighlightThumbnailSnapshot(int Width, int Height, byte[] Bgra) {
        internal int ByteCount => Bgra.Length;
    }
}

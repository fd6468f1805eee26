/*
 * Checks a mapped BGRA plane and an OCR scan geometry against each other, then fills a tightly
 * packed destination with one source pixel per output pixel, chosen through
 * OcrScanRegionPolicy.SourceCoordinate. Any failed check, short destination, overflow or
 * out-of-range slice yields false instead of an exception.
 */
namespace SelvoNor.CoreLogic;

public static class OcrBgraRegionSampler
{
    /// <summary>
    /// Copies only the selected source pixels from a Direct3D mapped plane.
    /// Source rows may be padded; destinations are tightly packed BGRA.
    /// </summary>
    public static bool TrySample(
        ReadOnlySpan<byte> source,
        int sourceWidth,
        int sourceHeight,
        int planeStartIndex,
        int planeStride,
        int planeWidth,
        int planeHeight,
        OcrScanGeometry geometry,
        Span<byte> destination)
    {
        // The long casts keep SourceX plus region width from wrapping near int.MaxValue, so an
        // out-of-range region is rejected rather than slipping past the bound.
        if (!CaptureFrameContentPolicy.TryValidatePackedBgraPlane(
                sourceWidth, sourceHeight,
                planeStartIndex, planeStride, planeWidth, planeHeight,
                (uint)source.Length) ||
            geometry.SourceWidth != sourceWidth ||
            geometry.SourceHeight != sourceHeight ||
            geometry.SourceX < 0 ||
            geometry.SourceY < 0 ||
            geometry.SourceRegionWidth <= 0 ||
            geometry.SourceRegionHeight <= 0 ||
            geometry.OutputWidth <= 0 ||
            geometry.OutputHeight <= 0 ||
            (long)geometry.SourceX + geometry.SourceRegionWidth > sourceWidth ||
            (long)geometry.SourceY + geometry.SourceRegionHeight > sourceHeight)
        {
            return false;
        }

        int requiredLength;
        // A size too large for int surfaces as OverflowException and is reported as a rejection.
        try { requiredLength = geometry.OutputByteLength; }
        catch (OverflowException) { return false; }
        if (destination.Length < requiredLength)
            return false;

        try
        {
            var output = 0;
            for (var targetYIndex = 0; targetYIndex < geometry.OutputHeight; targetYIndex++)
            {
                var sourceY = OcrScanRegionPolicy.SourceCoordinate(
                    targetYIndex, geometry.OutputHeight, geometry.SourceY,
                    geometry.SourceRegionHeight);

                for (var targetXIndex = 0; targetXIndex < geometry.OutputWidth; targetXIndex++)
                {
                    var sourceX = OcrScanRegionPolicy.SourceCoordinate(
                        targetXIndex, geometry.OutputWidth, geometry.SourceX,
                        geometry.SourceRegionWidth);
                    // With planeStartIndex 0, stride 7680, sourceY 2 and sourceX 10 the offset is
                    // 15360 + 40 = 15400; the stride, not the width, advances rows, so row padding
                    // is skipped.
                    var sourcePixel = checked(planeStartIndex + sourceY * planeStride + sourceX * 4);
                    // A slice past the end of source throws and returns false below, possibly
                    // after earlier pixels were already written.
                    source.Slice(sourcePixel, 4).CopyTo(destination[output..]);
                    output += 4;
                }
            }
            return true;
        }
        catch (ArgumentOutOfRangeException) { return false; }
        catch (OverflowException) { return false; }
    }
}

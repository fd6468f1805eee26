namespace SelvoNor.CoreLogic;

public readonly record struct OcrScanGeometry(
    int RegionIndex,
    int SourceWidth,
    int SourceHeight,
    int SourceX,
    int SourceY,
    int SourceRegionWidth,
    int SourceRegionHeight,
    int OutputWidth,
    int OutputHeight)
{
    public int OutputByteLength => checked(OutputWidth * OutputHeight * 4);
}

public static class OcrScanRegionPolicy
{
    public const int MinimumRegionExtent = 32;

    // Regions in percent of the source. The rotation returns to the center
    // region between each of the others and walks through all regions over
    // six steps.
    private static readonly PercentRegion[] Regions =
    [
        new(20, 30, 60, 40), // center
        new(15, 0, 70, 25),  // upper
        new(60, 25, 40, 35), // right
        new(10, 80, 80, 20)  // bottom
    ];
    private static readonly int[] Rotation = [0, 1, 0, 2, 0, 3];
    public static int RotationLength => Rotation.Length;

    public static bool TryCalculate(
        int sourceWidth,
        int sourceHeight,
        int rotationStep,
        int maximumOutputDimension,
        out OcrScanGeometry geometry)
    {
        geometry = default;
        if (sourceWidth <= 0 || sourceHeight <= 0 ||
            rotationStep < 0 || maximumOutputDimension <= 0)
            return false;

        try
        {
            // The step may grow without bound; the modulo wraps it, and negatives were rejected
            // above.
            var regionIndex = Rotation[rotationStep % Rotation.Length];
            var region = Regions[regionIndex];
            var sourceX = checked((int)((long)sourceWidth * region.X / 100));
            var sourceY = checked((int)((long)sourceHeight * region.Y / 100));
            var maxWidth = checked(sourceWidth - sourceX);
            var maxHeight = checked(sourceHeight - sourceY);
            // The 32-pixel floor can push the region past the source edge, so it is then clamped
            // to what remains; e.g. a 100-wide source gives x=20, width max(32,60)=60.
            var regionWidth = Math.Min(maxWidth, Math.Max(
                MinimumRegionExtent,
                checked((int)((long)sourceWidth * region.Width / 100))));
            var regionHeight = Math.Min(maxHeight, Math.Max(
                MinimumRegionExtent,
                checked((int)((long)sourceHeight * region.Height / 100))));
            // Only a source smaller than 32 in either dimension can fail here, since the clamp to
            // the remaining extent is the only way below the floor.
            if (regionWidth < MinimumRegionExtent || regionHeight < MinimumRegionExtent)
                return false;

            var maximum = Math.Max(regionWidth, regionHeight);
            var outputWidth = regionWidth;
            var outputHeight = regionHeight;
            // Scales both sides by the same factor so the aspect ratio holds; e.g. 600x400 with
            // limit 300 gives 300x200. Max(1, ...) keeps a thin side from rounding to zero.
            if (maximum > maximumOutputDimension)
            {
                outputWidth = Math.Max(1, checked(
                    (int)((long)regionWidth * maximumOutputDimension / maximum)));
                outputHeight = Math.Max(1, checked(
                    (int)((long)regionHeight * maximumOutputDimension / maximum)));
            }

            geometry = new OcrScanGeometry(
                regionIndex, sourceWidth, sourceHeight,
                sourceX, sourceY, regionWidth, regionHeight,
                outputWidth, outputHeight);
            // Forces the checked width*height*4 product so an output too large for an int fails
            // here as false, not later at the caller.
            _ = geometry.OutputByteLength;
            return true;
        }
        catch (OverflowException)
        {
            geometry = default;
            return false;
        }
    }

    public static int SourceCoordinate(
        int outputIndex,
        int outputExtent,
        int regionStart,
        int regionExtent)
    {
        // Returns -1 rather than throwing for any out-of-range argument, so callers must check for
        // it.
        if (outputIndex < 0 || outputIndex >= outputExtent ||
            outputExtent <= 0 || regionStart < 0 || regionExtent <= 0)
            return -1;
        // Center-sample each output pixel inside the region instead of
        // truncating every output coordinate to the top-left corner.
        // (2*i+1)*extent/(2*outputExtent), clamped to extent-1 for the last
        // pixel.
        return checked(regionStart +
            Math.Min(regionExtent - 1,
                (int)(((2L * outputIndex + 1) * regionExtent) / (2L * outputExtent))));
    }
    private readonly record struct PercentRegion(int X, int Y, int Width, int Height);
}

/*
 * Picks one of four fixed percentage crop regions of a source image by cycling a rotation
 * schedule. It clamps the crop to the image edges and a minimum size, then scales it down so its
 * longer side fits a maximum output dimension. TryCalculate returns false on bad input or
 * arithmetic overflow. SourceCoordinate maps an output pixel back to a source pixel by sampling at
 * its centre.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SelvoNor.CoreLogic;

public static class OcrScanRegionPolicy
{
    public const int MinimumRegionExtent = 32;

    private static readonly PercentRegion[] Regions =
    {
        new(20, 30, 60, 40),
        new(15, 00, 70, 25),
        new(60, 25, 40, 35),
        new(10, 80, 80, 20)
    };
    /// <summary>
    /// Region 0 is used on every even step; the others take turns on odd steps.
    /// </summary>
    private static readonly int[] Rotation = { 0, 1, 0, 2, 0, 3 };

    public static int RotationLength => Rotation.Length;
    public static bool TryCalculate(
        int sourceWidth,
        int sourceHeight,
        int rotationStep,
        int maximumOutputDimension,
        out OcrScanGeometry geometry)
    {
        geometry = default;
        if (sourceWidth <= 0 || sourceHeight <= 0 || rotationStep < 0 ||
            maximumOutputDimension <= 0)
            return false;
        try
        {
            // The step wraps, so step 7 gives 7 % 6 = 1 and selects region 1.
            var index = Rotation[rotationStep % Rotation.Length];
            var region = Regions[index];
            var regionLeft = checked((int)((long)sourceWidth * region.X / 100L));
            var regionTop = checked((int)((long)sourceHeight * region.Y / 100L));
            var maximumRegionWidth = checked(sourceWidth - regionLeft);
            var maximumRegionHeight = checked(sourceHeight - regionTop);
            // The width is raised to at least 32 but never past the right edge; a narrow remainder
            // then fails the check below.
            var regionWidth = Math.Min(
                maximumRegionWidth,
                Math.Max(MinimumRegionExtent, checked((int)((long)sourceWidth * region.Width / 100L))));
            var regionHeight = Math.Min(
                maximumRegionHeight,
                Math.Max(MinimumRegionExtent, checked((int)((long)sourceHeight * region.Height / 100L))));
            if (regionWidth < MinimumRegionExtent || regionHeight < MinimumRegionExtent)
                return false;
            var longSide = Math.Max(regionWidth, regionHeight);
            var outputWidth = regionWidth;
            var outputHeight = regionHeight;
            if (longSide > maximumOutputDimension)
            {
                // Both sides shrink by the same factor, so a 600x400 region with a maximum of 300
                // becomes 300x200.
                outputWidth = Math.Max(
                    1,
                    checked((int)((long)regionWidth * maximumOutputDimension / longSide)));
                outputHeight = Math.Max(
                    1,
                    checked((int)((long)regionHeight * maximumOutputDimension / longSide)));
            }
            geometry = new OcrScanGeometry(
                index,
                sourceWidth,
                sourceHeight,
                regionLeft,
                regionTop,
                regionWidth,
                regionHeight,
                outputWidth,
                outputHeight);
            // The byte length is read inside the try, so any OverflowException it raises becomes a
            // false result.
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
        if (outputIndex < 0 || outputIndex >= outputExtent || outputExtent <= 0 ||
            regionStart < 0 || regionExtent <= 0)
            return -1;
        // Samples the centre of each output pixel; with output extent 2 and region extent 5, index
        // 1 gives 3*5/4 = 3.
        return checked(regionStart + Math.Min(
            regionExtent - 1,
            (int)((2L * outputIndex + 1L) * regionExtent / (2L * outputExtent))));
    }
    private readonly record struct PercentRegion(int X, int Y, int Width, int Height);
}

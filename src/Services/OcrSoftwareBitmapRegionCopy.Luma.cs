using Windows.Graphics.Imaging;
using SelvoNor.CoreLogic;
using System.Buffers;
using System.Runtime.InteropServices.WindowsRuntime;

namespace SelvoNor.Services;

internal static partial class OcrSoftwareBitmapRegionCopy
{
    /// <summary>
    /// Crops the admitted OCR region out of a tightly packed Gray8 luma plane (stride = width) and
    /// returns it as an owned Bgra8 bitmap, each gray sample repeated into B, G and R. Returns
    /// false when the plane does not match the geometry or the copy fails.
    /// </summary>
    internal static bool TryCreateOwnedBitmapFromLuma(
        ReadOnlySpan<byte> luma,
        OcrScanGeometry geometry,
        out SoftwareBitmap? ownedBitmap)
    {
        ownedBitmap = null;
        if (geometry.SourceWidth <= 0 || geometry.SourceHeight <= 0 ||
            luma.Length < (long)geometry.SourceWidth * geometry.SourceHeight ||
            geometry.SourceX < 0 || geometry.SourceY < 0 ||
            geometry.SourceRegionWidth <= 0 || geometry.SourceRegionHeight <= 0 ||
            geometry.OutputWidth <= 0 || geometry.OutputHeight <= 0 ||
            (long)geometry.SourceX + geometry.SourceRegionWidth > geometry.SourceWidth ||
            (long)geometry.SourceY + geometry.SourceRegionHeight > geometry.SourceHeight)
        {
            return false;
        }

        byte[]? pixels = null;
        SoftwareBitmap? regionBitmap = null;
        try
        {
            var byteLength = geometry.OutputByteLength;
            pixels = ArrayPool<byte>.Shared.Rent(byteLength);
            var output = 0;
            for (var targetY = 0; targetY < geometry.OutputHeight; targetY++)
            {
                var sourceY = OcrScanRegionPolicy.SourceCoordinate(
                    targetY, geometry.OutputHeight, geometry.SourceY, geometry.SourceRegionHeight);
                for (var targetX = 0; targetX < geometry.OutputWidth; targetX++)
                {
                    var sourceX = OcrScanRegionPolicy.SourceCoordinate(
                        targetX, geometry.OutputWidth, geometry.SourceX, geometry.SourceRegionWidth);
                    var y = luma[checked(sourceY * geometry.SourceWidth + sourceX)];
                    pixels[output] = y;
                    pixels[output + 1] = y;
                    pixels[output + 2] = y;
                    pixels[output + 3] = 255;
                    output += 4;
                }
            }

            regionBitmap = new SoftwareBitmap(
                BitmapPixelFormat.Bgra8,
                geometry.OutputWidth,
                geometry.OutputHeight,
                BitmapAlphaMode.Premultiplied);
            regionBitmap.CopyFromBuffer(pixels.AsBuffer(0, byteLength));
            ownedBitmap = regionBitmap;
            regionBitmap = null;
            return true;
        }
#pragma warning disable CA1031 // SoftwareBitmap copy failures are transient frame failures.
        catch (Exception error) when (!IsOutOfMemory(error))
#pragma warning restore CA1031
        {
            return false;
        }
        finally
        {
            regionBitmap?.Dispose();
            if (pixels is not null)
            {
                ArrayPool<byte>.Shared.Return(pixels);
            }
        }
    }
}

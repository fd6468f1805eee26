/*
 * Copies the region described by an OcrScanGeometry out of a Bgra8 SoftwareBitmap into a new Bgra8
 * bitmap of the geometry's output size, which the caller then owns. Pixels go into a pooled
 * buffer, first through TryCopyBorrowedPlane and, if that returns false, through a full linear
 * readback sampled by OcrBgraRegionSampler. Failures other than out-of-memory return false, while
 * out-of-memory propagates.
 */
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using System.Buffers;
using System.Runtime.InteropServices.WindowsRuntime;

namespace SelvoNor.Services;

internal static partial class OcrSoftwareBitmapRegionCopy
{
    private const int HResultOutOfMemory = unchecked((int)0x8007000E);
    /// <summary>
    /// Shared by all calls and incremented atomically; it only throttles the fallback log.
    /// </summary>
    private static long _linearReadbackFallbackCount;

    internal static bool TryCreateOwnedBitmap(
        SoftwareBitmap sourceBitmap,
        OcrScanGeometry geometry,
        out SoftwareBitmap? ownedBitmap)
    {
        ownedBitmap = null;
        // The geometry must have been computed for exactly this bitmap's size, and only Bgra8
        // sources are copied.
        if (sourceBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
            sourceBitmap.PixelWidth != geometry.SourceWidth ||
            sourceBitmap.PixelHeight != geometry.SourceHeight)
        {
            return false;
        }

        byte[]? pixels = null;
        SoftwareBitmap? regionBitmap = null;
        try
        {
            var byteLength = geometry.OutputByteLength;
            // A rented array may be longer than requested, so only the first byteLength bytes are
            // used, both as the span and as the buffer given to CopyFromBuffer.
            pixels = ArrayPool<byte>.Shared.Rent(byteLength);
            var destination = pixels.AsSpan(0, byteLength);
            // The fallback runs only when the first copy returns false; if the first copy throws,
            // the catch returns false without trying the fallback.
            if (!TryCopyBorrowedPlane(sourceBitmap, geometry, destination) &&
                !TryCopyLinearFallback(sourceBitmap, geometry, destination))
            {
                return false;
            }

            regionBitmap = new SoftwareBitmap(
                BitmapPixelFormat.Bgra8,
                geometry.OutputWidth,
                geometry.OutputHeight,
                BitmapAlphaMode.Premultiplied);
            regionBitmap.CopyFromBuffer(pixels.AsBuffer(0, byteLength));
            ownedBitmap = regionBitmap;
            // Clearing the local hands the bitmap to the caller, so the finally block disposes it
            // only when a failure occurs after construction.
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

    private static bool TryCopyLinearFallback(
        SoftwareBitmap sourceBitmap,
        OcrScanGeometry geometry,
        Span<byte> destination)
    {
        byte[]? pixels = null;
        try
        {
            // Assumes tightly packed rows (offset 0, stride width × 4). For 1920×1080 that is
            // 8,294,400 bytes; an overflow throws and is treated as a copy failure.
            var byteLength = checked(sourceBitmap.PixelWidth * sourceBitmap.PixelHeight * 4);
            pixels = ArrayPool<byte>.Shared.Rent(byteLength);
            sourceBitmap.CopyToBuffer(pixels.AsBuffer(0, byteLength));
            if (!OcrBgraRegionSampler.TrySample(
                    pixels.AsSpan(0, byteLength),
                    sourceBitmap.PixelWidth,
                    sourceBitmap.PixelHeight,
                    0,
                    checked(sourceBitmap.PixelWidth * 4),
                    sourceBitmap.PixelWidth,
                    sourceBitmap.PixelHeight,
                    geometry,
                    destination))
            {
                return false;
            }
            var fallbackCount = Interlocked.Increment(ref _linearReadbackFallbackCount);
            // Logs the first use and every 120th use after that: 1, 120, 240 and so on.
            if (fallbackCount == 1 || fallbackCount % 120 == 0)
            {
                Logger.Log(
                    "OCR",
                    $"ROI copy used linear readback fallback count={fallbackCount} " +
                    $"size={sourceBitmap.PixelWidth}x{sourceBitmap.PixelHeight}");
            }
            return true;
        }
        finally
        {
            if (pixels is not null)
            {
                ArrayPool<byte>.Shared.Return(pixels);
            }
        }
    }

    private static bool IsOutOfMemory(Exception error)
    {
        for (Exception? current = error; current is not null; current = current.InnerException)
        {
            if (current is OutOfMemoryException || current.HResult == HResultOutOfMemory)
            {
                return true;
            }
        }

        return false;
    }
}

/*
 * Holds one scan region's source rectangle and output size, and derives the output buffer's byte
 * length.
 */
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
    /// <summary>
    /// Four bytes per output pixel, so 100x50 gives 20000; checked throws OverflowException instead
    /// of wrapping.
    /// </summary>
    public int OutputByteLength => checked(OutputWidth * OutputHeight * 4);
}

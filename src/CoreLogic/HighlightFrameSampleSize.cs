/*
 * Dimensions of a frame sample; ByteLength allows four bytes per pixel and throws on overflow.
 */
namespace SelvoNor.CoreLogic;

public readonly record struct HighlightFrameSampleSize(int Width, int Height)
{
    public int ByteLength => checked(Width * Height * 4);
}

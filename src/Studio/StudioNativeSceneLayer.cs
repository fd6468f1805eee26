/*
 * Interop struct describing one scene layer: int source, visibility and fill, an epoch, then
 * placement, opacity, crop and colour floats.
 */
using System.Runtime.InteropServices;

namespace SelvoNor.Studio;

[StructLayout(LayoutKind.Sequential)]
internal struct StudioNativeSceneLayer
{
    internal int Source;
    internal int Visible;
    /// <summary>
    /// With Reserved, the four ints fill 16 bytes, so Epoch starts at an 8-byte-aligned offset.
    /// </summary>
    internal int Fill;
    internal int Reserved;
    internal ulong Epoch;
    internal float X;
    internal float Y;
    internal float Width;
    internal float Height;
    internal float Opacity;
    internal float CropX;
    internal float CropY;
    internal float CropWidth;
    internal float CropHeight;
    internal float Brightness;
    internal float Contrast;
    internal float Saturation;
}

/*
 * Interop struct passing a beauty recipe to native code: an int version followed by eight float
 * parameters for smoothing, tone and face shape.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using SelvoNor.CoreLogic;
using SelvoNor.Interop;

namespace SelvoNor.Studio;

[StructLayout(LayoutKind.Sequential)]
internal struct StudioNativeBeautyRecipeV2
{
    internal int Version;
    internal float Smoothing;
    internal float Lift;
    internal float Warmth;
    internal float Contrast;
    internal float Rosiness;
    internal float SlimFace;
    internal float Jaw;
    internal float EyeSize;
}

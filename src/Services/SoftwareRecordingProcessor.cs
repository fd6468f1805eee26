/*
 * Holds a native software-output context keyed by session, frame size and recipe revision, and
 * reads frames from it into one reused byte array.
 */
using System.Runtime.InteropServices;

namespace SelvoNor.Services;

internal sealed partial class SoftwareRecordingProcessor : IDisposable
{
    private nint _context;
    private ulong _session;
    private long _revision = -1;
    private int _width, _height;
    private byte[] _output = Array.Empty<byte>();
    /// <summary>
    /// A change in session, width, height or recipe revision means a reset is required.
    /// </summary>
    internal bool RequiresReset(ulong session, int width, int height, SelvoNor.CoreLogic.SoftwareOutputRecipe recipe) => _session != session || _width != width || _height != height || _revision != recipe.Revision;
    internal unsafe bool ReadPending(out byte[] pixels, out long timestamp, out int pending)
    {
        // The same _output array is returned on every call. Without a context, the method returns
        // false with zeroed outputs.
        pixels = _output; timestamp = 0; pending = 0; if (_context == 0) return false;
        int hr; fixed (byte* p = _output) hr = SelvoNor.Interop.CaptureCore.cc_software_output_read(_context, p, (uint)_output.Length, out timestamp, out pending);
        // Negative HRESULTs throw, and only exactly zero returns true.
        Marshal.ThrowExceptionForHR(hr); return hr == 0;
    }
    public void Dispose() { if (_context != 0) SelvoNor.Interop.CaptureCore.cc_software_output_destroy(_context); _context = 0; _session = 0; _revision = -1; }

    internal static SelvoNor.Interop.CaptureCore.PortraitBeautyRecipeNative NativeRecipe(SelvoNor.CoreLogic.PortraitBeautyRecipeV2 recipe)
    {
        // A null recipe becomes a default-constructed one; otherwise the recipe is normalized
        // before being copied into the version-2 native struct.
        var r = recipe?.Normalize() ?? new SelvoNor.CoreLogic.PortraitBeautyRecipeV2();
        return new SelvoNor.Interop.CaptureCore.PortraitBeautyRecipeNative
        {
            Version = 2,
            Smoothing = r.Smoothing,
            Lift = r.Lift,
            Warmth = r.Warmth,
            Contrast = r.Contrast,
            Rosiness = r.Rosiness,
            SlimFace = r.SlimFace,
            Jaw = r.Jaw,
            EyeSize = r.EyeSize
        };
    }
}

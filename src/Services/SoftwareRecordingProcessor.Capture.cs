using System.Runtime.InteropServices;

namespace SelvoNor.Services;

internal sealed partial class SoftwareRecordingProcessor
{
    /// <summary>
    /// Submits one BGRA frame to the native software output and reads back the processed frame
    /// it has ready, which may belong to an earlier submission (outputTimestamp names it). A change
    /// of session, size or recipe rebuilds the native context first and reports lifecycle = true,
    /// so the caller drops what it still waits for. The beauty mask, when given, goes with the
    /// frame (four floats per face). Failure HRESULTs throw; any other code but S_OK means no
    /// output was ready.
    /// </summary>
    internal unsafe bool Process(
        byte[] input,
        int length,
        int width,
        int height,
        long timestamp,
        ulong session,
        SelvoNor.CoreLogic.SoftwareOutputRecipe recipe,
        float brightness,
        float contrast,
        float saturation,
        SoftwareBeautyOutput? beauty,
        out byte[] output,
        out long outputTimestamp,
        out bool lifecycle)
    {
        lifecycle = false;
        if (_context == 0 || RequiresReset(session, width, height, recipe))
        {
            Dispose();
            Marshal.ThrowExceptionForHR(SelvoNor.Interop.CaptureCore.cc_software_output_create(session, out _context));
            _session = session;
            _width = width;
            _height = height;
            var bytes = recipe.Bytes ?? Array.Empty<byte>();
            fixed (byte* b = bytes)
                Marshal.ThrowExceptionForHR(SelvoNor.Interop.CaptureCore.cc_software_output_recipe(
                    _context, bytes.Length == 0 ? null : b, bytes.Length, recipe.Strength, recipe.Smoothing, (ulong)recipe.Revision));
            _revision = recipe.Revision;
            lifecycle = true;
        }
        int capacity = checked(width * height * 4);
        if (_output.Length != capacity) _output = new byte[capacity];
        var rects = beauty?.Rects ?? Array.Empty<float>();
        var native = beauty is null ? default : NativeRecipe(beauty.Recipe);
        int hr;
        fixed (byte* i = input)
        fixed (byte* o = _output)
        fixed (float* r = rects)
            hr = SelvoNor.Interop.CaptureCore.cc_software_output_frame_v2(
                _context, session, i, (uint)length, width, height, timestamp,
                brightness, contrast, saturation,
                beauty is null ? null : &native,
                rects.Length == 0 ? null : r, rects.Length / 4, beauty?.Time ?? 0UL,
                o, (uint)_output.Length, out outputTimestamp);
        Marshal.ThrowExceptionForHR(hr);
        output = _output;
        return hr == 0;
    }
}

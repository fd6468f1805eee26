/*
 * Declares cdecl P/Invoke entry points into the native CaptureCore library. They cover monitor
 * queries, starting and stopping capture, binding a XAML panel as a swap-chain or external output
 * target, and copying screen regions into caller buffers. Most output calls come in two forms, a
 * global one and one keyed by a presentation generation; ExternalOutputWindow uses the
 * generation-keyed forms. Every signature must match the native export exactly, or arguments and
 * return values are read wrongly.
 */
using System;
using System.Runtime.InteropServices;

namespace SelvoNor.Interop;

public static class CaptureCore
{
    /// <summary>
    /// Named pixel-format codes for the native side.
    /// </summary>
    public const int PixelNV12 = 0;
    public const int PixelRGBA = 1;

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint cc_available_monitors();

    /// <summary>
    /// Returned as a raw byte, so callers compare it with zero themselves.
    /// </summary>
    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern byte cc_monitor_is_primary(uint displayIndex);

    /// <summary>
    /// Returns a raw native pointer, not a string. The marshaller neither converts nor frees it, so
    /// the caller must.
    /// </summary>
    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr cc_monitor_name_ptr(uint displayIndex);

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern void cc_free_string(IntPtr value);

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_start(int displayIndex);

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_stop();

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_wait_frame_ready(double milliseconds);

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_destroy();

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_swapchain_available(uint displayIndex);

    /// <summary>
    /// The panel argument is an IUnknown pointer, as ExternalOutputWindow obtains with
    /// GetIUnknownForObject. Sizes are device pixels and scales are composition scales.
    /// </summary>
    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_attach_swapchain(IntPtr panel, int pixelWidth, int pixelHeight,
        float scaleX, float scaleY, int displayIndex, double cursorWidthDip, double cursorHeightDip,
        double cursorSpotXDip, double cursorSpotYDip);

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_detach_swapchain();

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_set_external_output(IntPtr panel, int pixelWidth, int pixelHeight, float scaleX, float scaleY);

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_clear_external_output();

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint cc_has_external_output();

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_can_present_capture();

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern ulong cc_external_frame_age();

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_attach_swapchain_for_presentation(ulong generation, IntPtr panel, int pixelWidth, int pixelHeight,
        float scaleX, float scaleY, int displayIndex, double cursorWidthDip, double cursorHeightDip,
        double cursorSpotXDip, double cursorSpotYDip);

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_detach_swapchain_for_presentation(ulong generation);

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_invalidate_swapchain_presentation_from(ulong firstGeneration);

    /// <summary>
    /// ExternalOutputWindow treats 0 as success. Passing a zero panel and zero size unbinds the
    /// output.
    /// </summary>
    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_set_external_output_for_presentation(ulong generation, IntPtr panel, int pixelWidth, int pixelHeight, float scaleX, float scaleY);

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_clear_external_output_for_presentation(ulong generation);

    /// <summary>
    /// Nonzero means an output exists for that generation; ExternalOutputWindow reattaches on 0.
    /// </summary>
    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_has_external_output_for_presentation(ulong generation);

    /// <summary>
    /// Compared against 800 by ExternalOutputWindow to decide whether the panel is visible.
    /// </summary>
    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern ulong cc_external_frame_age_for_presentation(ulong generation);

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_in_process_region_available();

    /// <summary>
    /// Only a pointer crosses, so dst must point to memory that stays fixed for the call and is
    /// large enough for dstHeight rows of dstStride.
    /// </summary>
    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint cc_in_process_region_copy(IntPtr dst, int dstWidth, int dstHeight, int dstStride, int rgba,
        double left, double top, double width, double height, double cursorX, double cursorY, double sourceScale);

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_native_output_active();

    [DllImport("CaptureCore", CallingConvention = CallingConvention.Cdecl)]
    public static extern int cc_attach_output_swapchain(ulong generation, IntPtr panel, int pixelWidth, int pixelHeight,
        float scaleX, float scaleY, int displayIndex, double cursorWidthDip, double cursorHeightDip,
        double cursorSpotXDip, double cursorSpotYDip, int defaultUiScale);

    /// <summary>
    /// Sequential layout: field order, types and sizes must match the native struct exactly. IntPtr
    /// fields change size between 32- and 64-bit processes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Frame
    {
        public IntPtr Pixels;
        public IntPtr SecondPlane;
        public int Stride;
        public int SecondStride;
        public int Width;
        public int Height;
        public int CursorX;
        public int CursorY;
        public int CursorOnScreen;
        public int Format;
        public IntPtr Cursor;
        public int CursorCStride;
        public int CursorCWidth;
        public int CursorCHeight;
        /// <summary>
        /// Both ulong fields are 64 bits on every platform, unlike the IntPtr fields.
        /// </summary>
        public ulong Sequence;
        public int Visible;
        public int Measured;
        public ulong PresentationQpc;
    }
}

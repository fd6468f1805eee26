/*
 * Declares the capture_core exports used for colour grading and audio delay through
 * source-generated LibraryImport. It also defines the sequential struct the grading call reads by
 * pointer. Field order and sizes set the memory layout the native side receives, so adding,
 * removing or reordering fields changes what it reads.
 */
using System.Runtime.InteropServices;

namespace SelvoNor.Interop;

/// <summary>
/// 调色扩展 P/Invoke(shell/include/pririlia/pririlia_color_grading.h)。
/// </summary>
internal static partial class ColorGradingPInvoke
{
    private const string DLL = "capture_core";

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct ProColorGradingNativeV1
    {
        /// <summary>
        /// The bridge fills this with sizeof of this struct.
        /// </summary>
        public uint StructSize;
        public int Enabled;
        public float ExposureEv;
        public float Contrast;
        public float Highlights;
        public float Shadows;
        public float Whites;
        public float Blacks;
        public float Temperature;
        public float Tint;
        public float Vibrance;
        public float Saturation;

        public int CurvesEnabled;
        /// <summary>
        /// Inline array of 1024 floats, four per curve entry, stored directly in the struct rather
        /// than as a pointer.
        /// </summary>
        public fixed float CurveRgba[256 * 4];

        public int MixerEnabled;
        // 8 组 × 3 个 float (96B)
        public fixed float MixerHsl[8 * 3];

        public int GradingEnabled;
        public float ShadowsHue, ShadowsSat, ShadowsLum;
        public float MidtonesHue, MidtonesSat, MidtonesLum;
        public float HighlightsHue, HighlightsSat, HighlightsLum;
        public float GradingBalance;

        public int CalibrationEnabled;
        public float RedHue, RedSat, GreenHue, GreenSat, BlueHue, BlueSat;

        public int EffectsEnabled;
        public float Dehaze, Vignette, Grain;
    }

    [LibraryImport(DLL)]
    internal static unsafe partial int cc_set_pro_color_grading(ProColorGradingNativeV1* config);

    [LibraryImport(DLL)]
    internal static partial void cc_wasapi_set_monitor_delay_ms(int delayMs);

    [LibraryImport(DLL)]
    internal static partial void cc_sink_writer_set_audio_delay_ms(int offsetMs);

    /// <summary>
    /// Results come back only through the out parameters; the bridge treats a return of 0 as
    /// success.
    /// </summary>
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_wasapi_get_active_track_info(out int sampleRate, out int channels, out int bitsPerSample);
}

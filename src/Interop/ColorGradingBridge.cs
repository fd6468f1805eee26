/*
 * Sends app settings into the native capture library and reads one value back. Audio sync delays
 * go to two setters each, one pair for monitoring and one for recording. The Pro colour grade is
 * packed into one fixed-layout struct and passed by pointer. The active audio track format can be
 * queried. Each native call sits in its own try block that discards every exception, so a missing
 * library or export skips only that call and later calls still run.
 */
namespace SelvoNor.Interop;

internal static class ColorGradingBridge
{
    internal static void ApplyAudioSyncOffsets(int monitorDelayMs, int recordOffsetMs)
    {
        // Negative monitor delays become 0, and the record offset is limited to -200..200 ms, so
        // 350 becomes 200 and -500 becomes -200.
        var md = Math.Max(0, monitorDelayMs);
        var ro = Math.Clamp(recordOffsetMs, -200, 200);
        try
        {
            CaptureCore.cc_set_audio_monitor_delay_ms(md);
        }
        catch
        {
            // ignore
        }

        try
        {
            CaptureCore.cc_set_audio_record_delay_ms(ro);
        }
        catch
        {
            // ignore
        }

        // The same clamped values also go through the second set of exports: the monitor delay to
        // the WASAPI setter and the record offset to the sink writer.
        try
        {
            ColorGradingPInvoke.cc_wasapi_set_monitor_delay_ms(md);
        }
        catch
        {
            // ignore
        }

        try
        {
            ColorGradingPInvoke.cc_sink_writer_set_audio_delay_ms(ro);
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Hands the Pro colour grading to the native pipeline, section by section (a section that is
    /// off goes as its identity). A missing export or native failure leaves the pipeline as it was.
    /// </summary>
    internal static unsafe void ApplyProColorGrading(SelvoNor.CoreLogic.ProColorGradingState? state)
    {
        // A null state falls back to the default, and the sanitized copy is the only source for
        // the fields below.
        var s = (state ?? SelvoNor.CoreLogic.ProColorGradingState.Default).Sanitize();
        // StructSize is set to this struct's own byte size, and each section flag is written as a
        // 0 or 1 int.
        var n = new ColorGradingPInvoke.ProColorGradingNativeV1
        {
            StructSize = (uint)sizeof(ColorGradingPInvoke.ProColorGradingNativeV1),
            Enabled = s.MasterEnabled ? 1 : 0,
            CurvesEnabled = s.Curves.Enabled ? 1 : 0,
            MixerEnabled = s.Mixer.Enabled ? 1 : 0,
            GradingEnabled = s.ColorGrading.Enabled ? 1 : 0,
            CalibrationEnabled = s.Calibration.Enabled ? 1 : 0,
            EffectsEnabled = s.Effects.Enabled ? 1 : 0,
        };
        // Light and Color values are copied only when their section is enabled; otherwise those
        // floats keep the zero they start with.
        if (s.Light.Enabled)
        {
            n.ExposureEv = (float)s.Light.Exposure;
            n.Contrast = (float)s.Light.Contrast;
            n.Highlights = (float)s.Light.Highlights;
            n.Shadows = (float)s.Light.Shadows;
            n.Whites = (float)s.Light.Whites;
            n.Blacks = (float)s.Light.Blacks;
        }
        if (s.Color.Enabled)
        {
            n.Temperature = (float)s.Color.Temperature;
            n.Tint = (float)s.Color.Tint;
            n.Vibrance = (float)s.Color.Vibrance;
            n.Saturation = (float)s.Color.Saturation;
        }
        // The baked curve fills at most 1024 floats (256 entries times 4 values). A shorter array
        // leaves the rest at 0, and extra values are dropped.
        var curve = SelvoNor.CoreLogic.ProColorCurveSpline.Bake256RgbaLut(s.Curves);
        for (var i = 0; i < 256 * 4 && i < curve.Length; i++) n.CurveRgba[i] = curve[i];
        // Up to 8 bands are written as hue, saturation and luminance starting at band*3, so band 2
        // lands in slots 6, 7 and 8. Bands past the eighth are ignored.
        for (var band = 0; band < 8 && band < s.Mixer.Bands.Count; band++)
        {
            n.MixerHsl[band * 3] = (float)s.Mixer.Bands[band].Hue;
            n.MixerHsl[band * 3 + 1] = (float)s.Mixer.Bands[band].Saturation;
            n.MixerHsl[band * 3 + 2] = (float)s.Mixer.Bands[band].Luminance;
        }
        // Grading, calibration and effects values are copied whatever their enable flags say; only
        // the flags set above mark those sections off.
        var g = s.ColorGrading;
        (n.ShadowsHue, n.ShadowsSat, n.ShadowsLum) = ((float)g.Shadows.Hue, (float)g.Shadows.Saturation, (float)g.Shadows.Luminance);
        (n.MidtonesHue, n.MidtonesSat, n.MidtonesLum) = ((float)g.Midtones.Hue, (float)g.Midtones.Saturation, (float)g.Midtones.Luminance);
        (n.HighlightsHue, n.HighlightsSat, n.HighlightsLum) = ((float)g.Highlights.Hue, (float)g.Highlights.Saturation, (float)g.Highlights.Luminance);
        n.GradingBalance = (float)g.Balance;
        var c = s.Calibration;
        (n.RedHue, n.RedSat, n.GreenHue, n.GreenSat, n.BlueHue, n.BlueSat) =
            ((float)c.RedHue, (float)c.RedSaturation, (float)c.GreenHue, (float)c.GreenSaturation, (float)c.BlueHue, (float)c.BlueSaturation);
        (n.Dehaze, n.Vignette, n.Grain) = ((float)s.Effects.Dehaze, (float)s.Effects.Vignette, (float)s.Effects.Grain);
        try
        {
            // The int result of the native call is not read.
            ColorGradingPInvoke.cc_set_pro_color_grading(&n);
        }
        catch
        {
            // ignore
        }
    }

    internal static (int Rate, int Channels, int Bits)? TryGetNativeActiveTrackInfo()
    {
        try
        {
            // A tuple comes back only when the call returns 0 and both rate and channel count are
            // positive; bits is passed through unchecked. Every other outcome, including any
            // exception, gives null.
            var rc = ColorGradingPInvoke.cc_wasapi_get_active_track_info(out var sr, out var ch, out var bits);
            if (rc == 0 && sr > 0 && ch > 0)
                return (sr, ch, bits);
        }
        catch (DllNotFoundException)
        {
            // ignore
        }
        catch (EntryPointNotFoundException)
        {
            // ignore
        }
        catch
        {
            // ignore
        }

        return null;
    }
}

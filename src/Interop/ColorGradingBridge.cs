namespace SelvoNor.Interop;

internal static class ColorGradingBridge
{
    internal static void ApplyAudioSyncOffsets(int monitorDelayMs, int recordOffsetMs)
    {
        // Monitor delay cannot go negative, while record offset may shift either way up to 200 ms,
        // e.g. 350 becomes 200.
        var md = Math.Max(0, monitorDelayMs);
        var ro = Math.Clamp(recordOffsetMs, -200, 200);
        // Each call is isolated so a missing export or failure in one native path does not stop
        // the remaining setters.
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

    internal static (int Rate, int Channels, int Bits)? TryGetNativeActiveTrackInfo()
    {
        try
        {
            var rc = ColorGradingPInvoke.cc_wasapi_get_active_track_info(out var sr, out var ch, out var bits);
            // Bits is returned unchecked; only a zero return code with positive rate and channel
            // count counts as valid.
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

using SelvoNor.Models;

namespace SelvoNor.Helpers;

/// <summary>
/// Video bitrate for a recording, from its size, frame rate, codec and the user's quality level.
/// Bits per pixel per frame: Low 0.05, Medium 0.1, High 0.15 for H.264; HEVC and AV1 reach the same
/// quality with less (0.6 and 0.5 of it). Example: 1920x1080 at 60 fps, H.264, Medium gives
/// 1920*1080*60*0.1 = 12,441,600 bps. The result is held between 1 and 100 Mbps.
/// </summary>
public static class BitrateCalculator
{
    public static long Calculate(int width, int height, double fps, VideoCodec codec, BitrateLevel level)
    {
        double bitsPerPixel = level switch
        {
            BitrateLevel.Low => 0.05,
            BitrateLevel.High => 0.15,
            _ => 0.1
        };
        double codecFactor = codec switch
        {
            VideoCodec.HEVC => 0.6,
            VideoCodec.AV1 => 0.5,
            _ => 1.0
        };
        double rate = Math.Max(0, width) * (double)Math.Max(0, height) * (fps > 0 ? fps : 30) * bitsPerPixel * codecFactor;
        return (long)Math.Clamp(rate, 1_000_000, 100_000_000);
    }

    /// <summary>"12.4 Mbps"; under 1 Mbps in kbps.</summary>
    public static string FormatBitrate(long bitsPerSecond) =>
        bitsPerSecond >= 1_000_000
            ? $"{bitsPerSecond / 1_000_000.0:F1} Mbps"
            : $"{bitsPerSecond / 1000} kbps";
}

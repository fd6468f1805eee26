/*
 * Describes one resolution and frame-rate range offered by a device, plus a device-default value
 * whose dimensions and rates are all zero.
 */
namespace SelvoNor.Models;

public sealed class MediaFormat
{
    public int Width { get; init; }
    public int Height { get; init; }
    public double MinFrameRate { get; init; }
    public double MaxFrameRate { get; init; }
    public string DisplayResolution => IsDeviceDefault
        ? "Auto (device default)"
        : $"{Width}x{Height}";
    /// <summary>
    /// Equal bounds print one rate, otherwise a range; F0 rounds, so a range of 29.97 to 30
    /// displays as 30-30 fps.
    /// </summary>
    public string DisplayFrameRate => MinFrameRate == MaxFrameRate
        ? $"{MaxFrameRate:F0} fps"
        : $"{MinFrameRate:F0}-{MaxFrameRate:F0} fps";
    public string PixelFormat { get; init; } = string.Empty;
    public string ColorSpace { get; init; } = string.Empty;

    /// <summary>当 true 时，表示未配置分辨率与帧率，需完全跟随设备默认输出（避免写死 1920x1080@60）。</summary>
    public bool IsDeviceDefault =>
        Width <= 0 && Height <= 0 && MaxFrameRate <= 0;

    public static MediaFormat UseDeviceDefault() => new()
    {
        Width = 0,
        Height = 0,
        MinFrameRate = 0,
        MaxFrameRate = 0,
        PixelFormat = string.Empty,
        ColorSpace = string.Empty
    };
}

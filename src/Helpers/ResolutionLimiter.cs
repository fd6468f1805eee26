using System;

namespace SelvoNor.Helpers;

/// <summary>
/// Applies a recording resolution limit (0=Native, 1=Full HD 1080p, 2=HD 720p).
/// Preserves aspect ratio and downscales only when the source exceeds the selected limit.
/// </summary>
public static class ResolutionLimiter
{
    public const int IndexNative = 0;
    public const int IndexFullHD = 1;
    public const int IndexHD = 2;

    public static (int Width, int Height) Apply(int captureWidth, int captureHeight, int limitIndex)
    {
        // Invalid sizes are returned unchanged instead of being scaled.
        if (captureWidth <= 0 || captureHeight <= 0) return (captureWidth, captureHeight);

        // Native and any unknown index mean no limit.
        var (maxW, maxH) = limitIndex switch
        {
            IndexFullHD => (1920, 1080),
            IndexHD => (1280, 720),
            _ => (int.MaxValue, int.MaxValue),
        };
        if (captureWidth <= maxW && captureHeight <= maxH) return (captureWidth, captureHeight);

        // A single uniform scale keeps the aspect ratio. For example, 3840×1600 to 1080p uses
        // min(0.5, 0.675) = 0.5, giving 1920×800.
        var scale = Math.Min((double)maxW / captureWidth, (double)maxH / captureHeight);
        var outW = (int)Math.Round(captureWidth * scale);
        var outH = (int)Math.Round(captureHeight * scale);
        // Odd dimensions are rounded down to even, for example 1281 becomes 1280. Output may then
        // be slightly below the limit.
        if ((outW & 1) == 1) outW--;
        if ((outH & 1) == 1) outH--;
        return (outW, outH);
    }

    public static string LabelForIndex(int limitIndex)
    {
        return limitIndex switch
        {
            IndexFullHD => "1080P",
            IndexHD => "720P",
            _ => "Native",
        };
    }
}

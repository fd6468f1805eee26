/*
 * Picks one capture format from a device's advertised list by walking fixed resolution and
 * frame-rate tiers from 1080p60 down to 720p30. Within each tier a subtype ranker chooses among
 * matches, with frame rate as a tiebreak. The identity overload first applies device-specific
 * shortcuts: for two listed USB id pairs, YUY2 at 1080p60; for the MS2130 ids, MJPEG at 1080p50
 * when no 1080p60 exists. It then falls back to the generic ladder. If no tier matches, a last
 * pass takes the largest format within 1920x1080 and 62 fps. Failing that, it takes the smallest
 * format of all.
 */
using SelvoNor.Models;

namespace SelvoNor.CoreLogic;

public static class GenericUvcBaselinePolicy
{
    /// <summary>
    /// Device shortcuts only return when they find a match; otherwise control falls through to
    /// Select, which runs the generic ladder with ids 0 and 0 so no shortcut repeats there.
    /// </summary>
    public static MediaFormat? SelectForDevice(IReadOnlyList<MediaFormat> formats, CaptureUsbIdentity identity)
    {
        if (IsExactYuy2SafeProfile(identity))
        {
            var yuy2SafeSelection = SelectTier(
                formats,
                width: 1920,
                height: 1080,
                minFps: 58d,
                maxFps: 62d,
                subtypeRanker: static pixelFormat => IsYuy2(pixelFormat) ? 1 : int.MinValue);
            if (yuy2SafeSelection is not null)
            {
                return yuy2SafeSelection;
            }
        }

        if (IsMs2130Profile(identity))
        {
            var mjpeg30Selection = SelectTier(
                formats,
                width: 1920,
                height: 1080,
                minFps: 48d,
                maxFps: 52d,
                subtypeRanker: static pixelFormat => IsMjpeg(pixelFormat) ? 1 : int.MinValue);
            // The 1080p60 probe uses the default ranker, so any ranked subtype at 1080p60, even an
            // unknown one of rank 0, suppresses the MJPEG choice.
            if (mjpeg30Selection is not null &&
                SelectTier(formats, 1920, 1080, 58d, 62d) is null)
            {
                return mjpeg30Selection;
            }
        }

        return Select(formats);
    }

    /// <summary>
    /// With no device ids this is the generic ladder alone, and an empty list gives null.
    /// </summary>
    public static MediaFormat? Select(IReadOnlyList<MediaFormat> formats)
        => SelectForDevice(formats, 0, 0);

    public static MediaFormat? SelectForDevice(IReadOnlyList<MediaFormat> formats, int vendorId, int productId)
    {
        if (formats.Count == 0)
        {
            return null;
        }

        // Same MS2130 rule as the identity overload, reached when callers pass raw vendor and
        // product ids.
        if (vendorId == 0x345F && productId == 0x2130)
        {
            var ms2130Mjpeg30 = SelectTier(
                formats,
                width: 1920,
                height: 1080,
                minFps: 48d,
                maxFps: 52d,
                subtypeRanker: static pixelFormat => IsMjpeg(pixelFormat) ? 1 : int.MinValue);
            if (ms2130Mjpeg30 is not null &&
                SelectTier(formats, 1920, 1080, 58d, 62d) is null)
            {
                return ms2130Mjpeg30;
            }
        }

        // The first tier that yields a match wins, so resolution outranks frame rate: 1080p30 is
        // preferred over 720p60.
        return SelectTier(formats, 1920, 1080, 58d, 62d)
            ?? SelectTier(formats, 1920, 1080, 48d, 52d)
            ?? SelectTier(formats, 1920, 1080, 28d, 32d)
            ?? SelectTier(formats, 1280, 720, 58d, 62d)
            ?? SelectTier(formats, 1280, 720, 28d, 32d)
            ?? SelectHighestRealSafeCapability(formats);
    }

    /// <summary>
    /// Returns the best format with the exact size and a frame rate inside the closed band, or null
    /// if none.
    /// </summary>
    private static MediaFormat? SelectTier(
        IReadOnlyList<MediaFormat> formats,
        int width,
        int height,
        double minFps,
        double maxFps,
        Func<string, int>? subtypeRanker = null)
    {
        MediaFormat? selected = null;
        var selectedRank = int.MinValue;
        var selectedFpsError = double.MaxValue;
        // Bands reaching 50 or more aim at 60 fps, so in the 48 to 52 band a 52 fps format beats a
        // 48 fps one.
        var targetFps = maxFps >= 50 ? 60d : 30d;
        foreach (var format in formats)
        {
            if (format.Width != width || format.Height != height || format.MaxFrameRate < minFps || format.MaxFrameRate > maxFps)
            {
                continue;
            }

            // A rank of int.MinValue excludes a format; the default ranker never returns it, so
            // unknown subtypes stay eligible at rank 0.
            var rank = (subtypeRanker ?? PreferredSubtypeRank)(format.PixelFormat);
            if (rank == int.MinValue)
            {
                continue;
            }

            var fpsError = Math.Abs(format.MaxFrameRate - targetFps);
            // Rank decides first: NV12 at 59 fps beats YUY2 at exactly 60. Equal rank and equal
            // error keep the earlier format.
            if (selected is null ||
                rank > selectedRank ||
                (rank == selectedRank && fpsError < selectedFpsError))
            {
                selected = format;
                selectedRank = rank;
                selectedFpsError = fpsError;
            }
        }

        return selected;
    }

    /// <summary>
    /// First pass bounds formats to 1920x1080 and 0 to 62 fps, then maximises pixel area, then
    /// frame rate, then subtype rank.
    /// </summary>
    private static MediaFormat? SelectHighestRealSafeCapability(IReadOnlyList<MediaFormat> formats)
    {
        MediaFormat? selected = null;
        foreach (var format in formats)
        {
            if (format.Width > 1920 ||
                format.Height > 1080 ||
                format.MaxFrameRate <= 0 ||
                format.MaxFrameRate > 62d)
            {
                continue;
            }

            // Areas are computed in long to avoid int overflow. For example, 1920x1080 at 30 gives
            // 2,073,600 pixels and beats 1600x900 at 60, which gives 1,440,000.
            if (selected is null ||
                (long)format.Width * format.Height > (long)selected.Width * selected.Height ||
                ((long)format.Width * format.Height == (long)selected.Width * selected.Height &&
                 (format.MaxFrameRate > selected.MaxFrameRate ||
                  (Math.Abs(format.MaxFrameRate - selected.MaxFrameRate) < 0.01d &&
                   PreferredSubtypeRank(format.PixelFormat) > PreferredSubtypeRank(selected.PixelFormat)))))
            {
                selected = format;
            }
        }

        if (selected is not null)
        {
            return selected;
        }

        // Reached only when nothing passes the bounds. It takes the smallest area, then the lowest
        // frame rate, and may return zero-fps or oversized formats.
        foreach (var format in formats)
        {
            if (selected is null ||
                (long)format.Width * format.Height < (long)selected.Width * selected.Height ||
                ((long)format.Width * format.Height == (long)selected.Width * selected.Height &&
                 (format.MaxFrameRate < selected.MaxFrameRate ||
                  (Math.Abs(format.MaxFrameRate - selected.MaxFrameRate) < 0.01d &&
                   PreferredSubtypeRank(format.PixelFormat) > PreferredSubtypeRank(selected.PixelFormat)))))
            {
                selected = format;
            }
        }

        return selected;
    }

    /// <summary>
    /// Case-insensitive ranking: NV12 is 3, YUY2 or YUYV is 2, MJPG or MJPEG is 1, and anything
    /// else is 0.
    /// </summary>
    internal static int PreferredSubtypeRank(string pixelFormat)
    {
        if (string.Equals(pixelFormat, "NV12", StringComparison.OrdinalIgnoreCase))
        {
            return 3;
        }

        if (string.Equals(pixelFormat, "YUY2", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(pixelFormat, "YUYV", StringComparison.OrdinalIgnoreCase))
        {
            return 2;
        }

        if (string.Equals(pixelFormat, "MJPG", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(pixelFormat, "MJPEG", StringComparison.OrdinalIgnoreCase))
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so either vendor and product pair matches.
    /// </summary>
    private static bool IsExactYuy2SafeProfile(CaptureUsbIdentity identity)
        => identity.VendorId == 0x3188 && identity.ProductId == 0x1000 ||
           identity.VendorId == 0x048D && identity.ProductId == 0x9339;

    private static bool IsMs2130Profile(CaptureUsbIdentity identity)
        => identity.VendorId == 0x345F && identity.ProductId == 0x2130;

    private static bool IsYuy2(string pixelFormat)
        => string.Equals(pixelFormat, "YUY2", StringComparison.OrdinalIgnoreCase) ||
           string.Equals(pixelFormat, "YUYV", StringComparison.OrdinalIgnoreCase);

    private static bool IsMjpeg(string pixelFormat)
        => string.Equals(pixelFormat, "MJPG", StringComparison.OrdinalIgnoreCase) ||
           string.Equals(pixelFormat, "MJPEG", StringComparison.OrdinalIgnoreCase);
}

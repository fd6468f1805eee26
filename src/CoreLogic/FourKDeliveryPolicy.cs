/*
 * Chooses capture formats and judges measured delivery for 4K capture, with a 30 fps baseline tier
 * and an optional 60 fps stage. The two selectors pass different frame-rate bands to SelectBest,
 * which scans the format list for 4K entries. IsHealthy checks a measured rate against the
 * threshold of the target tier. CanRunSixtyStage allows the 60 stage only after tier 30 is
 * verified and the user asked for it.
 */
using System;
using System.Collections.Generic;
using SelvoNor.Models;
using SelvoNor.Services;

namespace SelvoNor.CoreLogic;

public static class FourKDeliveryPolicy
{
    public const double ThirtyFpsHealthyThreshold = 27;
    public const double SixtyFpsHealthyThreshold = 52;

    /// <summary>
    /// The band of 27 to 30.5 admits nominal 30 fps modes as well as slightly lower ones such as
    /// 29.97.
    /// </summary>
    public static MediaFormat? SelectThirtyFpsBaseline(
        IReadOnlyList<MediaFormat> formats,
        string? preferredPixelFormat = null) =>
        SelectBest(formats, ThirtyFpsHealthyThreshold, 30.5, preferredPixelFormat);

    /// <summary>
    /// The band of 50 to 60.5 admits 59.94 and 60 fps modes. No preferred pixel format is passed,
    /// so ties rank NV12, then MJPG.
    /// </summary>
    public static MediaFormat? SelectSixtyFpsCandidate(IReadOnlyList<MediaFormat> formats, ChipFamily chip) =>
        SelectBest(formats, 50, 60.5);

    public static bool IsHealthy(int width, int height, double measuredFps, int targetTier)
    {
        // NaN and infinite rates are rejected here because, although NaN would fail the final
        // comparison, positive infinity would pass it.
        if (width < 3840 ||
            height < 2160 ||
            double.IsNaN(measuredFps) ||
            double.IsInfinity(measuredFps))
        {
            return false;
        }

        // Any tier of 60 or above needs 52 fps and every other tier needs 27. For example, 55 fps
        // at 3840x2160 is healthy for tier 60, but 50 fps is not.
        double requiredFps = targetTier >= 60
            ? SixtyFpsHealthyThreshold
            : ThirtyFpsHealthyThreshold;
        return measuredFps >= requiredFps;
    }

    public static bool CanRunSixtyStage(int verifiedTier, bool userExplicitlyRequested) =>
        verifiedTier == 30 && userExplicitlyRequested;

    public static bool PreferDirectShowForNativeStart(
        bool deviceDefaultsToDirectShow,
        bool isExplicitFourKValidation) =>
        deviceDefaultsToDirectShow && !isExplicitFourKValidation;

    // Selects the 4K format with the largest frame area whose maximum frame
    // rate lies in [minFps, maxFps]. Ties go to the higher frame rate, then to
    // the preferred pixel format (the requested one, else NV12, then MJPG).
    private static MediaFormat? SelectBest(
        IReadOnlyList<MediaFormat> formats,
        double minFps,
        double maxFps,
        string? preferredPixelFormat = null)
    {
        MediaFormat? best = null;
        long bestArea = 0;
        int bestSubtypeRank = 0;

        foreach (var f in formats)
        {
            if (f.Width < 3840 ||
                f.Height < 2160)
            {
                continue;
            }

            if (f.MaxFrameRate < minFps || f.MaxFrameRate > maxFps)
                continue;

            // The area is computed in long so that large dimensions cannot overflow int.
            long area = (long)f.Width * f.Height;
            // A case-insensitive match to the requested format ranks 100, above every default rank
            // (NV12 3, MJPG 2, anything else 1).
            int subtypeRank = !string.IsNullOrWhiteSpace(preferredPixelFormat) &&
                string.Equals(f.PixelFormat, preferredPixelFormat, StringComparison.OrdinalIgnoreCase)
                    ? 100
                    : PreferredSubtypeRank(f.PixelFormat);

            // While best is null, any 4K area beats the initial 0, so the first candidate is
            // always taken. Rates within 0.01 count as equal for the format tie-break. For
            // example, of two 3840x2160 modes at 30 and 29.97, the 30 one is kept whatever the
            // order or pixel format.
            bool better = area > bestArea ||
                (area == bestArea && f.MaxFrameRate > (best?.MaxFrameRate ?? 0)) ||
                (area == bestArea &&
                    Math.Abs(f.MaxFrameRate - (best?.MaxFrameRate ?? 0)) < 0.01 &&
                    subtypeRank > bestSubtypeRank);

            if (better)
            {
                best = f;
                bestArea = area;
                bestSubtypeRank = subtypeRank;
            }
        }

        return best;
    }

    private static int PreferredSubtypeRank(string? pixelFormat)
    {
        if (string.Equals(pixelFormat, "NV12", StringComparison.OrdinalIgnoreCase))
            return 3;
        if (string.Equals(pixelFormat, "MJPG", StringComparison.OrdinalIgnoreCase))
            return 2;
        // Null or unrecognised pixel formats fall through to rank 1.
        return 1;
    }
}

namespace SelvoNor.CoreLogic;

/// <summary>
/// Advisory output for the frame-generation control.
/// RecommendedMultiplier is the integer multiplier best suited to SourceFps and the monitor refresh;
/// OutputFps is what the chain will actually emit; ExceedsRefresh warns that OutputFps is more than this
/// monitor repeats; Useful is false when frame generation cannot materially improve playback.
/// </summary>
public readonly record struct FrameGenAdvice(
    int RecommendedMultiplier,
    double OutputFps,
    bool ExceedsRefresh,
    bool Useful);

/// <summary>
/// Pure calculation of frame-generation targets.
/// </summary>
public static class FrameGenAdvisor
{
    public const double HighFrameRateThreshold = 45d;

    /// <summary>
    /// Compute the advisory target for frame generation.
    /// Without optical flow, output is sourceFps*2, capped at the larger of refreshHz and sourceFps when
    /// the refresh rate is known. With optical flow, OutputFps=sourceFps*multiplier, clamped to an
    /// optional cap.
    ///
    /// RecommendedMultiplier: with a known refresh rate, floor((refreshHz+1)/sourceFps) clamped to 1..6,
    /// with 5 lowered to 4; with refreshHz unknown, below HighFrameRateThreshold it is 2, otherwise 1.
    /// </summary>
    public static FrameGenAdvice Evaluate(
        double sourceFps,
        double refreshHz,
        bool opticalFlow,
        int multiplier,
        int outputFpsCap = 0)
    {
        // Rates of 1 fps or less, NaN or infinity yield an empty advice with Useful left true.
        if (!double.IsFinite(sourceFps) || sourceFps <= 1d)
            return new FrameGenAdvice(0, 0d, false, true);

        // Unknown or nonsensical refresh rates become 0, which the later branches read as no
        // refresh limit.
        var refresh = double.IsFinite(refreshHz) && refreshHz > 1d ? refreshHz : 0d;

        // The +1 absorbs fractional refresh rates: 24 fps at 143.9 Hz gives floor(144.9/24)=6, and
        // 30 fps at 60 Hz gives 2.
        var recommended = refresh > 0d
            ? Math.Clamp((int)Math.Floor((refresh + 1d) / sourceFps), 1, 6)
            : (sourceFps < HighFrameRateThreshold ? 2 : 1);
        // A result of 5 is lowered to 4, so 5 is never recommended.
        if (recommended == 5) recommended = 4;

        if (!opticalFlow)
        {
            var instant = sourceFps * 2d;
            // 50 fps at 60 Hz gives min(100, 60)=60; the max keeps the cap from falling below the
            // source rate when refresh is lower.
            var outInstant = refresh > 0d
                ? Math.Min(instant, Math.Max(refresh, sourceFps))
                : instant;
            return new FrameGenAdvice(
                recommended,
                outInstant,
                ExceedsRefresh: false,
                Useful: sourceFps < HighFrameRateThreshold);
        }

        // Requested multipliers outside 2..6 are pulled in, so 0 or 1 still doubles.
        var m = Math.Clamp(multiplier, 2, 6);
        var outputFps = sourceFps * m;
        if (outputFpsCap > 0)
            outputFps = Math.Min(outputFps, outputFpsCap);

        // Within 1 Hz of refresh is tolerated: 120.5 fps on a 120 Hz monitor does not count as
        // exceeding.
        var exceeds = refresh > 0d && outputFps > refresh + 1d;
        return new FrameGenAdvice(
            recommended,
            outputFps,
            exceeds,
            Useful: recommended >= 2);
    }
}

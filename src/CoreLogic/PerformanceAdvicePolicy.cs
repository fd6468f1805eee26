using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// One sample of the monitor's session record; raw inputs only.
/// </summary>
public readonly record struct PerfSample(
    double Seconds, bool Running, bool Recording, bool GpuFailure,
    double SourceFps, int FrameGenMultiplier, ulong BusySkips,
    ulong EnhancedPresents, double GpuP95Ms, int SourceHeight,
    int WorkingHeight, int BudgetDegradeLevel);

public readonly record struct PerfAdviceView(
    PerfAdviceKind Kind, PerfVerdict Verdict, double DropPercent,
    double GpuP95Ms, double GpuLineMs, int RecommendedHeight,
    int RestoreHeight, int AutoLevel, bool RecoverReady,
    bool RecommendFrameGenOff = false, bool RestoreFrameGen = false)
{
    public static PerfAdviceView Empty =>
        new(PerfAdviceKind.None, PerfVerdict.Ok, 0, 0, 0, -1, 0, 0, false);
    /// <summary>True when some concrete lower setting exists for either axis.</summary>
    public bool HasLowerOption => RecommendedHeight >= 0 || RecommendFrameGenOff;
}

/// <summary>
/// Pure scoring for the performance advice. Everything here is a function of plain
/// measurements. The GPU time is compared to a fixed fraction of the frame interval.
/// </summary>
public static class PerformanceAdvicePolicy
{
    public const double GpuLineFraction = 0.85;
    public const double StrainedDropFraction = 0.05;
    public const double CannotKeepUpDropFraction = 0.15;
    public const double StrainedHoldSeconds = 3;
    public const double CannotKeepUpHoldSeconds = 5;
    public const double OkHoldSeconds = 5;
    public const double RecoverDropFraction = 0.02;
    public const double RecoverHoldSeconds = 30;
    public const double BannerSeconds = 15;
    public const int DropWindowSeconds = 5;
    public const double RecordingSummaryMinFraction = 0.01;
    public const double CalibrationSeconds = 3;

    /// <summary>Upscale target heights, highest first.</summary>
    public static readonly int[] UpscaleHeights = { 2160, 1440, 1080 };

    /// <summary>Frame interval in milliseconds at the delivered rate; a source rate of 1 fps or less falls back to 60 fps.</summary>
    public static double FrameIntervalMs(double sourceFps, int frameGenMultiplier)
    {
        var source = sourceFps > 1 ? sourceFps : 60.0;
        return 1000.0 / (source * Math.Max(1, frameGenMultiplier));
    }

    /// <summary>
    /// At 60 fps with no multiplier the line is about 14.17 ms.
    /// </summary>
    public static double GpuLineMs(double sourceFps, int frameGenMultiplier) =>
        GpuLineFraction * FrameIntervalMs(sourceFps, frameGenMultiplier);

    /// <summary>
    /// GPU work scales with output pixel count, so an estimate at a target height is
    /// the measured p95 scaled by the pixel ratio.
    /// </summary>
    public static double EstimateGpuMs(double gpuMsAtCurrent, int currentHeight, int targetHeight)
    {
        // Zero signals no usable estimate, which callers treat as unknown.
        if (gpuMsAtCurrent <= 0 || currentHeight <= 0 || targetHeight <= 0) return 0;
        var ratio = (double)targetHeight / currentHeight;
        // Pixel count scales with the square of height: 2160 to 1440 gives 4/9 of the time.
        return gpuMsAtCurrent * ratio * ratio;
    }

    /// <summary>
    /// Highest upscale target below the current height and above the source whose
    /// estimated cost stays within the line. -1 when the current height is at or below
    /// the source (lowering cannot help), 0 when nothing within the budget is eligible.
    /// </summary>
    public static int RecommendHeight(double gpuP95Ms, int currentHeight, int sourceHeight, double lineMs)
    {
        // Candidates are walked highest first, so the first one within the line is the best fit.
        if (currentHeight <= 0 || sourceHeight <= 0 || currentHeight <= sourceHeight)
            return -1;
        foreach (var target in UpscaleHeights)
        {
            if (target >= currentHeight || target <= sourceHeight) continue;
            // With no GPU measurement the highest eligible target is taken without a cost check.
            if (gpuP95Ms <= 0 || EstimateGpuMs(gpuP95Ms, currentHeight, target) <= lineMs)
                return target;
        }
        return 0;
    }

    /// <summary>True when the estimate at the target height keeps 30% headroom under the line.</summary>
    public static bool FitsAt(double gpuP95Ms, int currentHeight, int targetHeight, double lineMs) =>
        gpuP95Ms > 0 && currentHeight > 0 && targetHeight > 0
        && EstimateGpuMs(gpuP95Ms, currentHeight, targetHeight) <= 0.7 * lineMs;

    public static PerfVerdict Classify(double dropFraction, double gpuP95Ms, double lineMs)
    {
        // Drops beyond 15% outrank GPU timing; GPU over the line only counts when measured.
        if (dropFraction > CannotKeepUpDropFraction)
            return PerfVerdict.CannotKeepUp;
        if (dropFraction >= StrainedDropFraction ||
            (gpuP95Ms > 0 && gpuP95Ms >= lineMs))
            return PerfVerdict.Strained;
        return PerfVerdict.Ok;
    }

    /// <summary>
    /// Calibration is keyed per GPU, capture geometry, refresh rate and model tier.
    /// The delivery multiplier is not part of the key.
    /// </summary>
    public static string CalibrationKey(
        string gpuName, int sourceWidth, int sourceHeight, double sourceFps,
        SmartPresetKind smart) =>
        $"{(string.IsNullOrWhiteSpace(gpuName) ? "gpu" : gpuName.Trim())}|{sourceWidth}x{sourceHeight}@{(int)Math.Round(sourceFps)}|smart={(smart == SmartPresetKind.MaxQuality ? "max" : "balanced")}";

    /// <summary>True only when the current settings are settled enough to calibrate.</summary>
    public static bool CalibrationEligible(
        PerfAdviceMode mode, SmartPresetKind smart, bool smartModified,
        bool superResolution, bool recording, int budgetDegradeLevel,
        double runningSeconds, double gpuP95Ms, int sourceWidth, int sourceHeight) =>
        mode != PerfAdviceMode.Ignore
        && smart != SmartPresetKind.None
        && !smartModified
        && superResolution
        && !recording
        && budgetDegradeLevel == 0
        && runningSeconds >= CalibrationSeconds
        && gpuP95Ms > 0
        && sourceWidth > 0 && sourceHeight > 0;

    /// <summary>
    /// Target height to calibrate when the measured p95 exceeds the line; null when it
    /// does not or when lowering the height cannot help.
    /// </summary>
    public static int? CalibrationTarget(double gpuP95Ms, int workingHeight, int sourceHeight, double lineMs)
    {
        if (gpuP95Ms <= 0 || gpuP95Ms <= lineMs)
            return null;
        // A result of 0 (nothing fits) is still returned as a target; only -1 becomes null.
        var target = RecommendHeight(gpuP95Ms, workingHeight, sourceHeight, lineMs);
        return target >= 0 ? target : null;
    }

    /// <summary>
    /// Same shape as the calibration key, but the tier text is passed through as given.
    /// </summary>
    public static string Signature(
        string gpuName, int sourceWidth, int sourceHeight, double sourceFps,
        string tierKey) =>
        $"{(string.IsNullOrWhiteSpace(gpuName) ? "gpu" : gpuName.Trim())}|{sourceWidth}x{sourceHeight}@{(int)Math.Round(sourceFps)}|{tierKey}";
}

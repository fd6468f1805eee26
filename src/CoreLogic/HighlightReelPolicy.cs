namespace SelvoNor.CoreLogic;

/// <summary>
/// Limits and tuning for cutting highlight clips, assembling a reel and planning a GIF. Seconds
/// are source seconds; fractions are of a clip's length or of the frame width.
/// </summary>
public sealed record HighlightReelPolicy
{
    public static HighlightReelPolicy Default { get; } = new();

    public string Version { get; init; } = "hl-reel-1";

    // Clip cutting (HighlightClipPlanner).
    public int ClipSnapWindowSec { get; init; } = 3;
    public double PeakGuardBeforeSec { get; init; } = 2.0;
    public double PeakGuardAfterSec { get; init; } = 1.0;
    public double ClipMinSec { get; init; } = 1.0;
    public int ClipMaxPerSession { get; init; } = 30;

    // Reel assembly (HighlightReelPlanner, HighlightReelValidator).
    public double ReelMaxSec { get; init; } = 60.0;
    public double ReelTargetSec { get; init; } = 45.0;
    public int ReelMaxClips { get; init; } = 8;
    public int ReelMaxPerCategory { get; init; } = 3;
    public double ReelMinPeakGapSec { get; init; } = 10.0;
    public double ReelCoreFraction { get; init; } = 0.6;
    public double ReelCoreMinSec { get; init; } = 4.0;
    public double ReelCoreMaxSec { get; init; } = 10.0;
    public double ReelCoreLeadFraction { get; init; } = 0.6;
    public int ReelSnapWindowSec { get; init; } = 2;
    public double ValleyDropDb { get; init; } = 6.0;
    public int TitleMaxChars { get; init; } = 40;
    public int CaptionMaxChars { get; init; } = 30;

    // Portrait crop: a 9:16 window of a 16:9 frame is (9/16)^2 of its width.
    public int CropMinSamples { get; init; } = 3;
    public double CropWidthFraction { get; init; } = 0.31640625;

    // GIF (HighlightGifPlanner).
    public int GifFps { get; init; } = 12;
    public int GifMaxFrames { get; init; } = 60;
    public double GifMaxSec { get; init; } = 5.0;
    public double GifDefaultSec { get; init; } = 3.0;
    public double GifLeadFraction { get; init; } = 0.25;
    public int GifWidth { get; init; } = 480;
}

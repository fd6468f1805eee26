namespace SelvoNor.CoreLogic;

/// <summary>A generation and the frame data requested for one highlight-detection run.</summary>
public sealed record HighlightFrameDemandSnapshot(
    long DetectionRunGeneration,
    bool NeedVisualSample,
    bool NeedOcrBitmap)
{
    /// <summary>Demand that requests no frame data.</summary>
    public static HighlightFrameDemandSnapshot Inactive { get; } = new(0, false, false);

    /// <summary>
    /// Generation 0 or below means no run, even when flags are set.
    /// </summary>
    public bool IsActive => DetectionRunGeneration > 0 && (NeedVisualSample || NeedOcrBitmap);

    /// <summary>
    /// Every inactive combination collapses to the shared Inactive instance, so callers never
    /// receive a distinct instance that is not active.
    /// </summary>
    public static HighlightFrameDemandSnapshot Create(
        long detectionRunGeneration,
        bool needVisualSample,
        bool needOcrBitmap) =>
        detectionRunGeneration <= 0 || (!needVisualSample && !needOcrBitmap)
            ? Inactive
            : new(detectionRunGeneration, needVisualSample, needOcrBitmap);
}

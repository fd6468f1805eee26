/*
 * Holds what one detection run needs from captured frames (a visual sample, an OCR bitmap, or
 * both) under the run's generation number.
 */
namespace SelvoNor.CoreLogic;

public sealed record HighlightFrameDemandSnapshot(
    long DetectionRunGeneration,
    bool NeedVisualSample,
    bool NeedOcrBitmap)
{
    public static HighlightFrameDemandSnapshot Inactive { get; } = new(0, false, false);

    public bool IsActive => DetectionRunGeneration > 0 && (NeedVisualSample || NeedOcrBitmap);

    public static HighlightFrameDemandSnapshot Create(
        long detectionRunGeneration,
        bool needVisualSample,
        bool needOcrBitmap)
    {
        // A non-positive generation, or no need at all, collapses to the shared Inactive instance,
        // so IsActive is false for every such input.
        if (detectionRunGeneration <= 0 || (!needVisualSample && !needOcrBitmap))
            return Inactive;

        return new HighlightFrameDemandSnapshot(
            detectionRunGeneration,
            needVisualSample,
            needOcrBitmap);
    }
}

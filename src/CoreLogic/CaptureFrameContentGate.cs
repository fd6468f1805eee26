/*
 * Decides whether a capture currently shows near-black content by turning BGRA8 pixels into luma
 * statistics and passing them through a two-sample state machine. TryAnalyzeBgraSamples reads an
 * already extracted buffer. TryAnalyzePackedBgraGrid first checks the frame layout with
 * TryValidatePackedBgraPlane, then reads a grid of pixels in place. Both produce the same metrics
 * record, which Evaluate takes together with the sequence and near-black run count returned by the
 * caller's previous Evaluate call.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Converts fresh, exact capture samples into a content state.
/// </summary>
public static class CaptureFrameContentPolicy
{
    /// <summary>
    /// Evidence with fewer samples is rejected as Unavailable; a 12 by 12 grid gives exactly this
    /// count.
    /// </summary>
    public const int RequiredSampleCount = 144;
    /// <summary>
    /// A single dark sample stays Normal; the state turns NearBlack only once this many consecutive
    /// new samples qualify.
    /// </summary>
    public const int RequiredNearBlackSamples = 2;
    public const double FreshEvidenceSeconds = 2;
    /// <summary>
    /// Luma is on a 0..1 scale here, so this equals 10 on the 0..255 byte scale.
    /// </summary>
    public const double NearBlackMeanMaximum = 10 / 255.0;
    public const double NearBlackVarianceMaximum = 0.0002460592079969243;
    /// <summary>
    /// Ceiling for maximum minus minimum luma, 16 on the byte scale.
    /// </summary>
    public const double NearBlackRangeMaximum = 16 / 255.0;

    /// <summary>Evaluates only when both active capture and monotonic sample IDs match.</summary>
    public static CaptureFrameContentAssessment Evaluate(
        long activeCaptureGeneration,
        CaptureFrameContentEvidence evidence,
        long previousAcceptedSampleSequence,
        int previousConsecutiveNearBlackSamples)
    {
        // Rejected evidence returns zero for both the sequence and the run count, so the caller's
        // next call starts with no history.
        if (!IsCurrentAndValid(activeCaptureGeneration, evidence))
        {
            return new CaptureFrameContentAssessment(
                CaptureFrameContentState.Unavailable,
                AcceptedSampleSequence: 0,
                ConsecutiveNearBlackSamples: 0);
        }

        // Clamping keeps an out-of-range caller count within 0..RequiredNearBlackSamples before it
        // is reused.
        var previousBlackCount = Math.Clamp(previousConsecutiveNearBlackSamples, 0, RequiredNearBlackSamples);
        // An older sample is not counted: the higher accepted sequence is kept, floored at 0, and
        // the run is cleared.
        if (evidence.SampleSequence < previousAcceptedSampleSequence)
        {
            return new CaptureFrameContentAssessment(
                CaptureFrameContentState.Unavailable,
                Math.Max(0, previousAcceptedSampleSequence),
                0);
        }
        // Re-evaluating the same sample repeats the earlier decision without counting it twice;
        // for example, a previous count of 1 stays Normal with count 1.
        if (evidence.SampleSequence == previousAcceptedSampleSequence)
        {
            return new CaptureFrameContentAssessment(
                previousBlackCount >= RequiredNearBlackSamples
                    ? CaptureFrameContentState.NearBlack
                    : CaptureFrameContentState.Normal,
                evidence.SampleSequence,
                previousBlackCount);
        }

        // Traced over new samples: dark gives 1 and Normal, dark again gives 2 and NearBlack, and
        // further dark samples stay at 2 through Min. Any non-dark sample resets the count to 0.
        var blackCount = IsNearBlack(evidence.Metrics)
            ? Math.Min(RequiredNearBlackSamples, previousBlackCount + 1)
            : 0;
        return new CaptureFrameContentAssessment(
            blackCount >= RequiredNearBlackSamples
                ? CaptureFrameContentState.NearBlack
                : CaptureFrameContentState.Normal,
            evidence.SampleSequence,
            blackCount);
    }

    /// <summary>
    /// Computes luma metrics over tightly packed BGRA8 pixels.
    /// </summary>
    public static bool TryAnalyzeBgraSamples(
        ReadOnlySpan<byte> bgra,
        out CaptureFrameContentMetrics metrics)
    {
        metrics = default;
        // At least one whole pixel is required, and a trailing partial pixel rejects the buffer;
        // the alpha byte at offset + 3 is never read.
        if (bgra.Length < 4 || bgra.Length % 4 != 0)
            return false;

        // Minimum and maximum start at opposite ends of the 0..1 range, so the first pixel
        // replaces both.
        double sum = 0, sumSquares = 0, minimum = 1, maximum = 0;
        var count = bgra.Length / 4;
        for (var offset = 0; offset < bgra.Length; offset += 4)
        {
            // BT.709 Y' weights.
            var blue = bgra[offset];
            var green = bgra[offset + 1];
            var red = bgra[offset + 2];
            // The weights sum to 1, so white (255, 255, 255) gives 1.0 and every result lies in
            // 0..1.
            var luma = (0.0722 * blue + 0.7152 * green + 0.2126 * red) / 255.0;
            sum += luma;
            sumSquares += luma * luma;
            minimum = Math.Min(minimum, luma);
            maximum = Math.Max(maximum, luma);
        }
        var mean = sum / count;
        // Variance is computed as the mean of the squares minus the squared mean. Rounding can
        // push it slightly below zero, which would then fail the non-negative check in
        // IsCurrentAndValid.
        var variance = Math.Max(0, sumSquares / count - mean * mean);
        metrics = new CaptureFrameContentMetrics(mean, variance, minimum, maximum, count);
        return true;
    }

    /// <summary>
    /// Validates one read-only view into the complete retained native BGRA
    /// buffer. The stride is the exact four-byte width of the frame: padded,
    /// partial-width, and negative plane views are rejected before access.
    /// </summary>
    public static bool TryValidatePackedBgraPlane(
        int pixelWidth,
        int pixelHeight,
        int planeStartIndex,
        int planeStride,
        int planeWidth,
        int planeHeight,
        uint capacity)
    {
        // The plane width and height are only checked here, to make sure they cover the frame.
        if (pixelWidth <= 0
            || pixelHeight <= 0
            || planeStartIndex < 0
            || planeStride <= 0
            || planeWidth < pixelWidth
            || planeHeight < pixelHeight)
        {
            return false;
        }

        try
        {
            // The stride must equal width times 4 exactly; for example, a width of 1920 needs a
            // stride of 7680.
            var packedRowByteCount = checked((long)pixelWidth * 4);
            if (planeStride != packedRowByteCount)
                return false;

            // With start 0, width 2, height 3 and stride 8, the last row starts at byte 16 and
            // ends at 24, so the capacity must be at least 24. Overflow in these sums returns
            // false.
            var lastRowStart = checked((long)planeStartIndex
                + (long)(pixelHeight - 1) * planeStride);
            var lastByteExclusive = checked(lastRowStart + packedRowByteCount);
            return lastByteExclusive <= capacity;
        }
        catch (OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Samples an exact, tightly packed BGRA8 frame on an evenly spaced grid
    /// without copying it to managed memory.
    /// </summary>
    public static bool TryAnalyzePackedBgraGrid(
        ReadOnlySpan<byte> source,
        int pixelWidth,
        int pixelHeight,
        int planeStartIndex,
        int planeStride,
        int planeWidth,
        int planeHeight,
        int sampleWidth,
        int sampleHeight,
        out CaptureFrameContentMetrics metrics)
    {
        metrics = default;
        if (sampleWidth <= 0
            || sampleHeight <= 0
            || !TryValidatePackedBgraPlane(
                pixelWidth,
                pixelHeight,
                planeStartIndex,
                planeStride,
                planeWidth,
                planeHeight,
                (uint)source.Length))
        {
            return false;
        }

        double sum = 0, sumSquares = 0, minimum = 1, maximum = 0;
        var count = checked(sampleWidth * sampleHeight);
        for (var y = 0; y < sampleHeight; y++)
        {
            // Each sample sits at the centre of its band; with a height of 1080 and 12 sample
            // rows, y = 0 reads row 45 and y = 11 reads row 1035. Min keeps the row index inside
            // the frame.
            var sourceY = Math.Min(
                pixelHeight - 1,
                (int)(((long)y * 2 + 1) * pixelHeight / ((long)sampleHeight * 2)));
            for (var x = 0; x < sampleWidth; x++)
            {
                var sourceX = Math.Min(
                    pixelWidth - 1,
                    (int)(((long)x * 2 + 1) * pixelWidth / ((long)sampleWidth * 2)));
                // The plane has already been validated, so every computed offset stays inside the
                // source span.
                var offset = checked(planeStartIndex + sourceY * planeStride + sourceX * 4);
                var blue = source[offset];
                var green = source[offset + 1];
                var red = source[offset + 2];
                var luma = (0.0722 * blue + 0.7152 * green + 0.2126 * red) / 255.0;
                sum += luma;
                sumSquares += luma * luma;
                minimum = Math.Min(minimum, luma);
                maximum = Math.Max(maximum, luma);
            }
        }

        var mean = sum / count;
        metrics = new CaptureFrameContentMetrics(
            mean,
            Math.Max(0, sumSquares / count - mean * mean),
            minimum,
            maximum,
            count);
        return true;
    }
    
    private static bool IsCurrentAndValid(long activeCaptureGeneration, CaptureFrameContentEvidence evidence)
    {
        var metrics = evidence.Metrics;
        // The generation must be positive, so an active generation of 0 or below always yields
        // Unavailable.
        return activeCaptureGeneration > 0
            && evidence.CaptureGeneration == activeCaptureGeneration
            && evidence.SampleSequence > 0
            && evidence.SampleAgeSeconds >= 0
            && evidence.SampleAgeSeconds <= FreshEvidenceSeconds
            && IsFinite(evidence.SampleAgeSeconds)
            && metrics.SampleCount >= RequiredSampleCount
            && IsUnit(metrics.MeanLuma)
            && IsUnit(metrics.MinimumLuma)
            && IsUnit(metrics.MaximumLuma)
            && IsFinite(metrics.Variance)
            && metrics.Variance >= 0
            && metrics.MinimumLuma <= metrics.MeanLuma
            && metrics.MeanLuma <= metrics.MaximumLuma;
    }

    private static bool IsNearBlack(CaptureFrameContentMetrics metrics)
    {
        // A sample counts as near-black only when all three limits hold.
        return metrics.MeanLuma <= NearBlackMeanMaximum
            && metrics.Variance <= NearBlackVarianceMaximum
            && metrics.MaximumLuma - metrics.MinimumLuma <= NearBlackRangeMaximum;
    }

    /// <summary>
    /// IsUnit rejects NaN and infinities before the 0..1 range test.
    /// </summary>
    private static bool IsUnit(double value) => IsFinite(value) && value is >= 0 and <= 1;

    private static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);

}

/*
 * Decides whether a delivered frame belongs to the current 4K delivery attempt and whether it
 * really is 4K. The attempt baseline records the frame sequence and capture generation seen before
 * the attempt. PrepareCaptureGeneration marks a newer generation as pending, and
 * ActivateCaptureGeneration then promotes that same value to expected, so they must be called in
 * that order. ClassifyForAttempt accepts only frames newer than the baseline that come from the
 * expected generation.
 */
namespace SelvoNor.CoreLogic;

internal readonly record struct DeliveredFrameObservation(
    long Sequence,
    long CaptureGeneration,
    int Width,
    int Height,
    long Timestamp);

internal readonly record struct DeliveredFrameAttemptBaseline(
    long Sequence,
    long CaptureGeneration,
    long PendingCaptureGeneration,
    long ExpectedCaptureGeneration);

internal static class FourKDeliveredFrameClassifier
{
    internal const int MinimumWidth = 3840;
    internal const int MinimumHeight = 2160;

    internal static bool IsFourK(int deliveredWidth, int deliveredHeight) =>
        deliveredWidth >= MinimumWidth && deliveredHeight >= MinimumHeight;

    /// <summary>
    /// A generation is recorded only if it is newer than the baseline's and no generation is
    /// expected yet. Once ExpectedCaptureGeneration is set, both this and ActivateCaptureGeneration
    /// return the baseline unchanged.
    /// </summary>
    internal static DeliveredFrameAttemptBaseline PrepareCaptureGeneration(
        DeliveredFrameAttemptBaseline baseline,
        long captureGeneration) =>
        baseline.ExpectedCaptureGeneration == 0 && captureGeneration > baseline.CaptureGeneration
            ? baseline with { PendingCaptureGeneration = captureGeneration }
            : baseline;

    internal static DeliveredFrameAttemptBaseline ActivateCaptureGeneration(
        DeliveredFrameAttemptBaseline baseline,
        long captureGeneration) =>
        baseline.ExpectedCaptureGeneration == 0 &&
        baseline.PendingCaptureGeneration == captureGeneration
            ? baseline with { ExpectedCaptureGeneration = captureGeneration }
            : baseline;

    internal static DeliveredFrameAttemptClassification ClassifyForAttempt(
        DeliveredFrameObservation frame,
        DeliveredFrameAttemptBaseline baseline)
    {
        // Example: baseline generation 5, then Prepare(6) and Activate(6), gives expected 6. A
        // later frame of generation 6 at 3840x2160 is Fresh4k, and at 1920x1080 it is FreshNot4k.
        bool captureGenerationIsExpected =
            baseline.ExpectedCaptureGeneration > baseline.CaptureGeneration &&
            frame.Sequence > baseline.Sequence &&
            frame.CaptureGeneration == baseline.ExpectedCaptureGeneration;

        if (!captureGenerationIsExpected)
            return DeliveredFrameAttemptClassification.NotForAttempt;

        return IsFourK(frame.Width, frame.Height)
            ? DeliveredFrameAttemptClassification.Fresh4k
            : DeliveredFrameAttemptClassification.FreshNot4k;
    }

    internal static string ActualNotFourKReason(int deliveredWidth, int deliveredHeight) =>
        $"actual_not_4k_{deliveredWidth}x{deliveredHeight}";
}

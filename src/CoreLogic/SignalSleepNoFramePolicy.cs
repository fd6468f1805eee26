/*
 * Decides from a plain evidence record, in seconds, whether capture is running but no frames are
 * arriving. The method returns false at once when capture is off, no generation exists, reconnect
 * grace is running, or the timeout is not positive and finite; otherwise it compares one idle age
 * against the timeout.
 */
namespace SelvoNor.CoreLogic;

public readonly record struct SignalSleepNoFrameEvidence(
    bool IsCapturing,
    long ActiveGeneration,
    double GenerationAgeSeconds,
    bool HasCurrentFrame,
    double LastFrameAgeSeconds,
    bool ReconnectGraceActive);

public static class SignalSleepNoFramePolicy
{
    public const double DefaultTimeoutSeconds = 5.0;

    public static bool ShouldReportNoFrame(
        SignalSleepNoFrameEvidence evidence,
        double timeoutSeconds = DefaultTimeoutSeconds)
    {
        if (!evidence.IsCapturing ||
            evidence.ActiveGeneration <= 0 ||
            evidence.ReconnectGraceActive ||
            !IsPositiveFinite(timeoutSeconds))
        {
            return false;
        }

        // After the generation's first frame, idleness counts from the latest frame; before that,
        // it counts from the generation's start.
        var referenceAge = evidence.HasCurrentFrame
            ? evidence.LastFrameAgeSeconds
            : evidence.GenerationAgeSeconds;

        // The comparison is strict, so with the default 5, an age of exactly 5.0 stays silent and
        // 5.01 reports; NaN or negative ages never report.
        return IsFiniteNonNegative(referenceAge) && referenceAge > timeoutSeconds;
    }

    private static bool IsPositiveFinite(double value) =>
        value > 0 && !double.IsNaN(value) && !double.IsInfinity(value);

    private static bool IsFiniteNonNegative(double value) =>
        value >= 0 && !double.IsNaN(value) && !double.IsInfinity(value);
}

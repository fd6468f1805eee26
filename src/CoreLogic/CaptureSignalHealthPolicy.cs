namespace SelvoNor.CoreLogic;

/// <summary>
/// Immutable observations supplied by the window timer/render tap.  Times are
/// seconds in one monotonic clock.
/// </summary>
public readonly record struct CaptureSignalHealthEvidence(
    bool IsCapturing,
    long CaptureGeneration,
    double GenerationAgeSeconds,
    bool HasReceivedFrame,
    double FrameAgeSeconds,
    double MeasuredFps,
    double RequestedFps,
    int ConsecutiveHealthySamples);

/// <summary>
/// Pure state policy for capture delivery.  Healthy requires live delivery plus
/// two samples at or above 80% of the requested FPS; an absent FPS proves frame
/// freshness but not sustained healthy supply.
/// </summary>
public static class CaptureSignalHealthPolicy
{
    public const double DefaultExpectedFps = 30.0;
    public const double HealthyDeliveryRatio = 0.80;
    public const double FreshFrameSeconds = 2.0;
    public const double FirstFrameGraceSeconds = 3.0;
    public const int RequiredHealthySamples = 2;

    /// <summary>
    /// Checks run in priority order: not capturing beats everything, then a missing generation,
    /// then a missing first frame, then staleness, then rate. Reordering changes which state wins
    /// when several apply at once.
    /// </summary>
    public static CaptureSignalHealthState Classify(
        CaptureSignalHealthEvidence evidence)
    {
        if (!evidence.IsCapturing)
            return CaptureSignalHealthState.Waiting;
        if (evidence.CaptureGeneration <= 0)
            return CaptureSignalHealthState.FlowingUnverified;
        if (!evidence.HasReceivedFrame)
        {
            // With no frame yet, the grace period runs from generation activation; an infinite age
            // from a missing activation tick reports Stalled at once.
            return IsFirstFrameTimedOut(evidence.GenerationAgeSeconds)
                ? CaptureSignalHealthState.Stalled
                : CaptureSignalHealthState.FlowingUnverified;
        }
        if (!IsFresh(evidence.FrameAgeSeconds))
            return CaptureSignalHealthState.Stalled;
        // A fresh frame with no usable FPS reading proves delivery but not rate, so it stays
        // unverified rather than degraded.
        if (!IsPositiveFinite(evidence.MeasuredFps))
            return CaptureSignalHealthState.FlowingUnverified;
        if (evidence.MeasuredFps < MinimumHealthyFps(evidence.RequestedFps))
            return CaptureSignalHealthState.DegradedFps;
        // Rate alone is not enough; two consecutive healthy samples are required so a single good
        // reading cannot flip the state to Healthy.
        return evidence.ConsecutiveHealthySamples >= RequiredHealthySamples
            ? CaptureSignalHealthState.Healthy
            : CaptureSignalHealthState.FlowingUnverified;
    }

    public static double MinimumHealthyFps(double requestedFps)
    {
        // A zero, negative or non-finite requested rate falls back to 30, so the threshold is then
        // 24 FPS; for 60 requested it is 48.
        return (IsPositiveFinite(requestedFps) ? requestedFps : DefaultExpectedFps)
            * HealthyDeliveryRatio;
    }

    public static bool IsFresh(double frameAgeSeconds)
    {
        // NaN fails every comparison anyway, but the explicit checks keep the rule visible;
        // negative ages are rejected rather than treated as fresh.
        return frameAgeSeconds >= 0.0
            && frameAgeSeconds <= FreshFrameSeconds
            && !double.IsNaN(frameAgeSeconds)
            && !double.IsInfinity(frameAgeSeconds);
    }

    public static bool IsFirstFrameTimedOut(double generationAgeSeconds)
    {
        return generationAgeSeconds >= FirstFrameGraceSeconds
            && !double.IsNaN(generationAgeSeconds);
    }

    /// <summary>
    /// Measures preview-session age from its explicit activation tick.  A missing
    /// activation tick or frequency counts as timed out; backwards ticks clamp to
    /// zero.
    /// </summary>
    public static double MeasureGenerationAgeSeconds(
        long activatedAtTimestamp,
        long nowTimestamp,
        long timestampFrequency)
    {
        // Zero is treated as "never activated", so a real tick of zero would also read as timed
        // out.
        if (activatedAtTimestamp <= 0 || timestampFrequency <= 0)
            return double.PositiveInfinity;
        return Math.Max(
            0.0,
            (double)(nowTimestamp - activatedAtTimestamp) / timestampFrequency);
    }

    /// <summary>
    /// A delivered frame belongs to the current preview only while its generation
    /// matches the active generation and its delivery sequence is newer than the
    /// activation sequence.
    /// </summary>
    public static bool IsCurrentGenerationFrame(
        long activeGeneration,
        long activationSequence,
        long observedGeneration,
        long observedSequence)
    {
        // The sequence must be strictly greater, so a frame delivered at the activation sequence
        // itself still belongs to the previous preview.
        return activeGeneration > 0
            && observedGeneration == activeGeneration
            && observedSequence > activationSequence;
    }

    public static bool MeetsHealthyRate(double measuredFps, double requestedFps)
    {
        return IsPositiveFinite(measuredFps)
            && measuredFps >= MinimumHealthyFps(requestedFps);
    }

    /// <summary>
    /// Hysteresis accumulator used by the timer.  A new capture generation or any
    /// unhealthy sample clears the count; the caller supplies a distinct
    /// <paramref name="deliveryAdvanced"/> proof that the current frame changed
    /// after the previous sample.
    /// </summary>
    public static int NextHealthySampleCount(
        int previousCount,
        bool generationChanged,
        bool deliveryAdvanced,
        bool isCapturing,
        bool hasCurrentFrame,
        double frameAgeSeconds,
        double measuredFps,
        double requestedFps)
    {
        // A generation change resets even when the frame is healthy, so samples never carry across
        // previews.
        if (generationChanged)
            return 0;
        if (!isCapturing || !hasCurrentFrame || !deliveryAdvanced
            || !IsFresh(frameAgeSeconds)
            || !MeetsHealthyRate(measuredFps, requestedFps))
        {
            return 0;
        }
        // The count saturates at the required number, e.g. 2 stays 2, so it cannot grow or
        // overflow; a negative previous count restarts from 1.
        return Math.Min(RequiredHealthySamples, Math.Max(0, previousCount) + 1);
    }

    private static bool IsPositiveFinite(double value)
    {
        return value > 0.0 && !double.IsNaN(value) && !double.IsInfinity(value);
    }
}

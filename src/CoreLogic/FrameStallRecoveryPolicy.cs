namespace SelvoNor.CoreLogic;

public static class FrameStallRecoveryPolicy
{
    /// <summary>
    /// Allows D3D/SHM/WGC startup to publish its first 1080p frame under normal load before
    /// treating elapsed wall time as an engine stall. The JS bridge receives source-frame
    /// heartbeats while paused, so brief pauses cannot trigger a recovery restart.
    /// </summary>
    public const double WarmupSeconds = 15;
    /// <summary>
    /// Measured from the last frame and checked only once the warmup has passed, so the earliest
    /// trigger is 15 s after capture starts.
    /// </summary>
    public const double StaleSeconds = 12;

    public static bool ShouldTrigger(
        bool isCapturing,
        bool isDisconnected,
        DateTime captureStartedAt,
        DateTime lastFrameAt,
        DateTime nowUtc)
    {
        // MinValue means no timestamp was recorded, which must not count as a very old frame.
        if (!isCapturing || isDisconnected ||
            captureStartedAt == DateTime.MinValue || lastFrameAt == DateTime.MinValue)
            return false;

        if ((nowUtc - captureStartedAt).TotalSeconds < WarmupSeconds)
            return false;

        // At exactly 12 s without a frame this already triggers, because the comparison is >=.
        return (nowUtc - lastFrameAt).TotalSeconds >= StaleSeconds;
    }
}

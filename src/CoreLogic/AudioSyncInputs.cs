/*
 * Holds the inputs for audio sync: mode, capture and enhancement latencies, feature flags, source
 * frame rate and manual offset. Default is Auto with 18 ms base latency and 60 fps, everything
 * else zero or off.
 */
namespace SelvoNor.CoreLogic;

public sealed record AudioSyncInputs(
    AudioSyncMode Mode,
    double BaseCaptureLatencyMs,
    double EnhancementGpuP95Ms,
    bool EnhancementEnabled,
    bool FrameGenActive,
    double SourceFps,
    int ManualOffsetMs)
{
    public const double DefaultBaseCaptureLatencyMs = 18.0;
    public const int MinOffsetMs = -200;
    public const int MaxOffsetMs = 200;

    public static AudioSyncInputs Default { get; } = new(
        AudioSyncMode.Auto,
        DefaultBaseCaptureLatencyMs,
        0,
        false,
        false,
        60,
        0);
}

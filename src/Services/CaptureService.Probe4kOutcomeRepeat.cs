/*
 * Adds to CaptureService an immutable record holding a probe's result, size, measured frame rate,
 * elapsed milliseconds and optional failure reason.
 */
namespace SelvoNor.Services;

public sealed partial class CaptureService
{
    public sealed record Probe4kOutcome(
        Probe4kResult Result,
        int ProbedWidth,
        int ProbedHeight,
        double MeasuredFps,
        long ElapsedMs,
        string? FailureReason);
}

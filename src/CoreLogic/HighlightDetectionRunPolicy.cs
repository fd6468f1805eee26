/*
 * Chooses the highlight detection mode from capture and recording state; full detection needs
 * capturing plus recording or replay.
 */
namespace SelvoNor.CoreLogic;

internal static class HighlightDetectionRunPolicy
{
    public static HighlightDetectionRun Decide(
        bool fullEnabled, bool capturing, bool activeRecording, bool replayRunning, bool shadowEnabled, bool unlocked, bool autoSliceEnabled)
    {
        if (!capturing) return HighlightDetectionRun.Stop;
        if (fullEnabled && (activeRecording || replayRunning)) return HighlightDetectionRun.Full;
        // Shadow-only also needs unlocked, and replay alone suffices only with auto-slice enabled.
        if (shadowEnabled && unlocked && (activeRecording || (replayRunning && autoSliceEnabled))) return HighlightDetectionRun.ShadowOnly;
        return HighlightDetectionRun.Stop;
    }
}

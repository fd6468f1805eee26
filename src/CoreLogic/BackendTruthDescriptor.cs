/*
 * Describes which super-resolution and frame-generation backends a renderer uses and what it
 * claims about them, then checks those claims against ConsoleScenarioPresetV22's own backend
 * classification and summary key.
 */
using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Renderer backend descriptor.
/// Ensures documentation/settings text never falsely implies real AI/motion-interpolation when fallbacks are used.
/// </summary>
public readonly record struct BackendTruthDescriptor(
    SuperResBackend SrBackend,
    FrameGenBackend FgBackend,
    bool IsTrueAiSuperRes,
    bool IsTrueMotionInterpolation,
    int AddedLatencyFrames,
    string HonestSummaryKey)
{
    /// <summary>
    /// True only when the AI claim matches the preset's classification of SrBackend, the frame-gen
    /// claim fits the backend, and HonestSummaryKey matches the computed key ordinally. Off and
    /// CausalBlend30To60 must claim no interpolation and zero added latency frames. Any other
    /// backend must claim interpolation with at least one frame, so CausalBlend30To60 with
    /// AddedLatencyFrames 1 fails.
    /// </summary>
    public bool IsHonest =>
        IsTrueAiSuperRes == ConsoleScenarioPresetV22.IsTrueAiSuperResBackend(SrBackend) &&
        (
            (FgBackend is FrameGenBackend.Off or FrameGenBackend.CausalBlend30To60)
                ? !IsTrueMotionInterpolation && AddedLatencyFrames == 0
                : IsTrueMotionInterpolation && AddedLatencyFrames >= 1
        ) &&
        string.Equals(HonestSummaryKey, ConsoleScenarioPresetV22.ComputeHonestSummaryKey(SrBackend, FgBackend), StringComparison.Ordinal);
}

/*
 * Eighteen GPU decision reasons in alphabetical order, numbered from zero, so inserting a member
 * renumbers every later one; a default value is AutoHighPerformanceAdapter.
 */
namespace SelvoNor.CoreLogic;

public enum GpuDecisionReason
{
    AutoHighPerformanceAdapter,
    CrossAdapterPresentation,
    FrameGenAboveRecommendation,
    IntegratedGpu,
    LowVram,
    NonNvidiaUsesShader,
    NvidiaDriverTooOld,
    OpticalFlowUnavailable,
    PreferredAdapterUnavailable,
    RtxVsrDriverUnavailable,
    RtxVsrLowVram,
    RtxVsrNeedsRtxGpu,
    RtxVsrRuntimeFallback,
    RunningOnIntegratedWhileDiscreteExists,
    SoftwareRenderer,
    TrueHdrUnavailable,
    UserForcedShader,
    WindowsPowerSavingPreference
}

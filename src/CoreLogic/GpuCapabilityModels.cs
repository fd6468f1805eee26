using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

// ============================================================
// Shared capability detection + decision models (pure C#)
// ============================================================

/// <summary>
/// User preference inputs to the capability decision engine. Pure value type — no UWP/COM dependencies,
/// so the engine is unit-testable and could later be reused by a non-UWP console host.
/// </summary>
/// <param name="SrEngineMode">0 = Auto, 1 = RTX VSR, 2 = Intent Upscaling, 3 = Shader (FSR/Anime/Light).</param>
/// <param name="TrueHdrRequested">User intent toggle from the HDR tab.</param>
/// <param name="FrameGenMultiplier">0 = off, 2/3/4 = generate N-1 intermediate frames per source frame.</param>
/// <param name="FrameGenAlgorithm">0 = applicable synthesis (RIFE on desktop GPUs with a real NPU,
/// Interpolation on capture GPUs — see <see cref="GpuCapabilityEngine.ChooseFrameGenAlgorithm"/>), 1 = Interpolation, 2 = RIFE.</param>
/// <param name="HdrInputActive">Per-capture runtime fact: the source is HDR (renderer pref = SDR is NOT this signal).
/// HDR10-class input is a fact Gen 1 honestly cannot bring back to SDR (its standard BT.2020 absent-transfer metadata
/// normalizes to PQ inside d3d11on12); HLG-only inputs (the Switch 2 tested fixture) are allowed — preflight no longer
/// degrades them on hardware claim alone, per the BT.2020-absent compatibility, pending proof.</param>
/// <param name="EnhancementEnabled">The user's <b>Enhancement</b> master switch: ON splits the output
/// into a separately-scalable enlarged video stage plus a native-resolution overlay canvas (higher enlarge reaches 4K+
/// without denying Theme/FPS/HDR intent); OFF = the native 1x1:1 path
/// (primary branch, unchanged). The engine decides engage/reason from this intent fact like the other toggles.</param>
public readonly record struct GpuUserRequest(
    int SrEngineMode,
    bool TrueHdrRequested,
    int FrameGenMultiplier,
    int FrameGenAlgorithm,
    bool HdrInputActive,
    bool EnhancementEnabled);

/// <summary>
/// The single point of truth answering "what did we decide and why?" — surfaced verbatim by the VC diag dump
/// so a user report's `gpu_*` fields are explainable from the log alone (no UI needed). Every field has a
/// CHECKED boolean guard at its single consumer (invariant — the pacer-caps constant-coupling lesson).
/// </summary>
public sealed record GpuCapabilityDecision(
    GpuVendorKind Vendor,
    GpuFamilyKind Family,
    string DriverVersionText,
    ulong DedicatedVramBytes,
    GpuBackendSet AvailableBackends,
    // The actually-engaged mechanisms (post-gating — these are what the rest of the app reads).
    GpuSrBackend SrBackend,
    GpuFrameGenBackend FrameGenBackend,
    GpuHdrBackend HdrBackend,
    // Tuning recommendations.
    GpuQualityTier RecommendedTier,
    int RecommendedRtxVsrQuality,           // 1..4
    int RecommendedMaxFrameGenMultiplier,   // 0/2/3/4
    int RecommendedMaxOutputHeight,         // 1080/1440/2160/0(=any)
    bool AutoModePrefersShader,
    // Honest "why didn't the exotic path engage?" — drives the non-judgmental UI one-liner.
    IReadOnlyList<GpuDecisionReason> Reasons);

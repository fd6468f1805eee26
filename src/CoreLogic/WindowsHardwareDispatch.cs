/*
 * Immutable records that carry Windows GPU capability data: a D3D11 device gate, a driver probe
 * that nests that gate alongside per-backend readiness flags and a vendor, and a dispatch decision
 * holding scope, vendor, gate and scope outcomes plus a recommendation. Being records with
 * init-only properties, instances are changed only by copying with `with`, and compare by value.
 */
namespace SelvoNor.CoreLogic;

public sealed record D3D11DeviceGateState
{
    /// <summary>D3D11_FEATURE_LEVEL_11_0</summary>
    public bool FeatureLevel11_0OrHigher { get; init; }

    /// <summary>ID3D11Multithread SetMultithreadProtected(TRUE)</summary>
    public bool MultithreadProtected { get; init; }

    /// <summary>D3D11_CREATE_DEVICE_BGRA_SUPPORT</summary>
    public bool BgraSupportEnabled { get; init; }

    public bool VendorNvidiaRtxSdkInstalled { get; init; }

    /// <summary>
    /// Unlike the other gate flags, this defaults to true, so `new()` describes a hardware adapter
    /// unless explicitly set false.
    /// </summary>
    public bool HardwareAdapter { get; init; } = true;
}

public sealed record WindowsDriverProbe
{
    /// <summary>
    /// Starts as a default gate, not null; because the gate is a record, two probes with equal
    /// flags compare equal.
    /// </summary>
    public D3D11DeviceGateState Gate { get; init; } = new();
    public WindowsGpuVendor Vendor { get; init; }

    // DirectSR
    public bool DirectSrDllLoaded { get; init; }
    public bool DirectSrHardwareVariantReady { get; init; }

    // NVIDIA driver video super resolution
    public bool NvidiaDriverVsrSupported { get; init; }

    // NVIDIA optical flow (NVOF)
    public bool NvidiaNvofDllLoaded { get; init; }

    // DirectML
    public bool DirectMlDllLoaded { get; init; }
    public bool DirectMlRifeModelVerified { get; init; }

    // AMD FSR2 compute
    public bool AmdFsr2ComputeReady { get; init; }

    // D3D11 pyramid optical flow
    public bool D3D11PyramidOpticalFlowReady { get; init; }

    // HDR conversion / tone mapping
    public bool HdrTrueHdrOrToneMapReady { get; init; }

    // Temporal noise reduction
    public bool TemporalNrReady { get; init; }

    public bool VerifiedOfflineWorker { get; init; }
}

public sealed record WindowsDispatchDecision
{
    public EnhancementScope Scope { get; init; }
    public WindowsGpuVendor Vendor { get; init; }
    public bool D3D11GatePassed { get; init; }
    public bool ScopeAdmitted { get; init; }
    public bool FrameGenForbiddenByScope { get; init; }
    public bool FrameGenSuppressedByScope { get; init; }
    /// <summary>
    /// Defaults to a fresh instance, so a decision built without one still has a non-null
    /// recommendation.
    /// </summary>
    public ScenarioRecommendation Recommendation { get; init; } = new();
}

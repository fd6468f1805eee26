/*
 * Builds probe facts for one NVIDIA adapter whose VRAM each test picks, pairs them with an auto
 * request asking for 2x frame generation, and checks the backends, reasons and effective engine
 * mode that GpuCapabilityPolicy.Evaluate returns. The last test instead resolves D3D11BackendTruth
 * from signal telemetry and platform capabilities, where the requested and executed
 * frame-generation backends differ. Each test builds its own inputs, so no state is shared between
 * them.
 */
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Color;

// The enhancement panel's GPU decision (PreviewVideoEnhancement.EvaluateGpuCapability hands the
// probed facts and the user's request to GpuCapabilityPolicy.Evaluate): which upscaler, frame
// generation and HDR path engage, and why a richer one did not.
public sealed class GpuCapabilityDecisionTests
{
    /// <summary>
    /// ulong keeps sizes such as 2 * GiB (2,147,483,648) exact, which is one past int.MaxValue.
    /// </summary>
    private const ulong GiB = 1024UL * 1024 * 1024;

    /// <summary>
    /// Only the VRAM varies, so a changed decision can be put down to VRAM alone; 0x10DE is
    /// NVIDIA's PCI vendor id.
    /// </summary>
    private static GpuCapabilityFacts Rtx(ulong vram) => new()
    {
        HasProbe = true, IsHardwareDevice = true, HasRenderDevice = true, VendorId = 0x10DE,
        AdapterName = "NVIDIA GeForce RTX 4070", DedicatedVramBytes = vram, FeatureLevel = 0xb000,
        RtxVsrDriverSupported = true,
    };

    /// <summary>
    /// Variants are derived with `with`, which leaves this shared record unchanged for the other
    /// tests.
    /// </summary>
    private static readonly GpuUserRequest AutoWithFrameGen = new(SrEngineMode: 0, TrueHdrRequested: false,
        FrameGenMultiplier: 2, FrameGenAlgorithm: 0, HdrInputActive: false, EnhancementEnabled: true);

    [Fact]
    public void RtxWithEnoughVram_EngagesVsrAndOpticalFlow()
    {
        var decision = GpuCapabilityPolicy.Evaluate(Rtx(12 * GiB), AutoWithFrameGen);

        Assert.Equal(GpuSrBackend.NvidiaRtxVsr, decision.SrBackend);
        Assert.Equal(GpuFrameGenBackend.OpticalFlowCompute, decision.FrameGenBackend);
        Assert.Equal(GpuHdrBackend.Sdr, decision.HdrBackend);
        Assert.False(decision.AutoModePrefersShader);
        // Auto stays mode 0 when the decision keeps VSR.
        Assert.Equal(0, GpuCapabilityPolicy.ResolveEffectiveSrEngineMode(0, decision));
    }

    [Fact]
    public void LowVramAutoFallsBackToTheShader_AndEnhancementOffEngagesNothing()
    {
        var low = GpuCapabilityPolicy.Evaluate(Rtx(2 * GiB), AutoWithFrameGen);
        Assert.Equal(GpuSrBackend.D3D11Shader, low.SrBackend);
        // Low VRAM is reported as the VSR-specific reason, not the general one.
        Assert.Contains(GpuDecisionReason.RtxVsrLowVram, low.Reasons);
        Assert.DoesNotContain(GpuDecisionReason.LowVram, low.Reasons);
        // Auto resolves to mode 1 once the decision falls back to the shader.
        Assert.Equal(1, GpuCapabilityPolicy.ResolveEffectiveSrEngineMode(0, low));
        // A user who asked for VSR explicitly keeps it.
        Assert.Equal(GpuSrBackend.NvidiaRtxVsr,
            GpuCapabilityPolicy.Evaluate(Rtx(2 * GiB), AutoWithFrameGen with { SrEngineMode = 2 }).SrBackend);

        var off = GpuCapabilityPolicy.Evaluate(Rtx(12 * GiB), AutoWithFrameGen with { EnhancementEnabled = false });
        Assert.Equal((GpuSrBackend.None, GpuFrameGenBackend.Off), (off.SrBackend, off.FrameGenBackend));

        // Default facts have HasProbe false, which the policy treats as unsupported.
        var noProbe = GpuCapabilityPolicy.Evaluate(new GpuCapabilityFacts(), AutoWithFrameGen);
        Assert.Equal(GpuQualityTier.Unsupported, noProbe.RecommendedTier);
        Assert.Equal(GpuSrBackend.None, noProbe.SrBackend);
    }

    [Fact]
    public void CapabilitiesOnlyTruth_ForAFrameGenScenario_IsTruthfulInPreview()
    {
        // A 30 fps 1080p signal is ConsoleSmooth60, which prefers frame generation; the
        // capabilities support it.
        var telemetry = new SignalTelemetry { Width = 1920, Height = 1080, EffectiveContentFps = 30 };
        var caps = new PlatformCapabilities { D3D11Lanczos2Cas = true, NvidiaNvof = true, TemporalNr = true };

        var truth = D3D11BackendTruth.Resolve(telemetry, caps);

        Assert.Equal((ConsoleScenario.ConsoleSmooth60, EnhancementScope.Preview), (truth.Scenario, truth.Scope));
        Assert.Equal(FrameGenBackend.NvidiaNvof, truth.RequestedFgBackend);
        // NVOF is requested and available, yet nothing executes it in preview, so the Lanczos path
        // runs alone.
        Assert.Equal(FrameGenBackend.Off, truth.ExecutedFgBackend);
        Assert.Equal(SuperResBackend.D3D11Lanczos2Cas, truth.ExecutedSrBackend);
        Assert.True(truth.FallbackOccurred);
        // Reporting that fallback still counts as truthful.
        Assert.True(truth.IsTruthful);
    }
}

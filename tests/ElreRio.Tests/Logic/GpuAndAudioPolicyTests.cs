/*
 * Covers GPU family classification and tier recommendation, the smart preset plan built from a
 * tier, the automatic passthrough gain for one capture chip, and the audio sync estimate.
 */
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Logic;

public sealed class GpuAndAudioPolicyTests
{
    private const ulong GiB = 1024UL * 1024 * 1024;

    [Fact]
    public void GpuPolicy_ClassifiesFamilyAndTier()
    {
        Assert.Equal(GpuFamilyKind.NvidiaRtx40, GpuCapabilityPolicy.ClassifyFamily(0x10DE, "NVIDIA GeForce RTX 4070", false, true));
        Assert.Equal(GpuFamilyKind.AmdLegacy, GpuCapabilityPolicy.ClassifyFamily(0x1002, "Radeon RX 580", false, true));
        // With the last flag false the family is Software, even for a name that would otherwise
        // classify as a discrete card.
        Assert.Equal(GpuFamilyKind.Software, GpuCapabilityPolicy.ClassifyFamily(0x10DE, "RTX 4090", false, false));

        // An RTX 40 family card with 12 GiB of VRAM reaches Ultra.
        Assert.Equal(GpuQualityTier.Ultra, GpuCapabilityPolicy.RecommendTier(GpuFamilyKind.NvidiaRtx40, 12 * GiB, false, true));
        // Unknown VRAM (0) caps every discrete family at Light.
        Assert.Equal(GpuQualityTier.Light, GpuCapabilityPolicy.RecommendTier(GpuFamilyKind.NvidiaRtx50, 0, false, true));
        // Software rendering is Unsupported however much VRAM is reported.
        Assert.Equal(GpuQualityTier.Unsupported, GpuCapabilityPolicy.RecommendTier(GpuFamilyKind.Software, 16 * GiB, false, true));
    }

    [Fact]
    public void SmartPreset_FollowsTheTierLadder()
    {
        // At the Never tier the plan is unavailable, even for MaxQuality.
        var never = SmartPresetPolicy.Plan(SmartPresetKind.MaxQuality, GpuQualityTier.Never, 4, 2160, 4, true, 60, 144);
        Assert.False(never.Available);

        // With the same other inputs, Balanced turns on frame generation at 2x at the Ultra tier
        // but leaves it off at Quality.
        var balancedTop = SmartPresetPolicy.Plan(SmartPresetKind.Balanced, GpuQualityTier.Ultra, 4, 2160, 4, true, 30, 60);
        Assert.True(balancedTop.FrameGen);
        Assert.Equal(2, balancedTop.FrameGenMultiplier);
        var balancedLow = SmartPresetPolicy.Plan(SmartPresetKind.Balanced, GpuQualityTier.Quality, 4, 2160, 4, true, 30, 60);
        Assert.False(balancedLow.FrameGen);
    }

    [Fact]
    public void AudioGain_BoostsOnlyQuietMs2130SUpToTheAutomaticCeiling()
    {
        // Only the identity with product 0x2132 gets the boost; product 0x2130 from the same
        // vendor keeps the requested gain.
        var ms2130s = new CaptureUsbIdentity(0x345F, 0x2132, "test", "path");
        var other = new CaptureUsbIdentity(0x345F, 0x2130, "test", "path");

        // Worked cases: a level of 0.05 with gain 1 becomes 3, 0.08 with gain 2 becomes 2.25, and
        // 0.1 gets no boost. With the flag set, a requested 9 is held to 4; the other chip stays
        // at 1; and a zero gain with zero level is raised to 0.5.
        Assert.Equal(3f, AudioGainPolicy.ResolvePassthroughGain(ms2130s, false, 1f, 0.05f));
        Assert.Equal(2.25f, AudioGainPolicy.ResolvePassthroughGain(ms2130s, false, 2f, 0.08f), 3);
        Assert.Equal(1f, AudioGainPolicy.ResolvePassthroughGain(ms2130s, false, 1f, 0.1f));
        Assert.Equal(4f, AudioGainPolicy.ResolvePassthroughGain(ms2130s, true, 9f, 0.05f));
        Assert.Equal(1f, AudioGainPolicy.ResolvePassthroughGain(other, false, 1f, 0.05f));
        Assert.Equal(0.5f, AudioGainPolicy.ResolvePassthroughGain(ms2130s, false, 0f, 0f));
    }

    [Fact]
    public void AudioSync_AutoTrimsTheEstimateAndOffIgnoresIt()
    {
        // In Auto mode these inputs give an estimated latency of 41 ms, and the -10 trim brings
        // the effective offset to 41 - 10 = 31.
        var inputs = new AudioSyncInputs(AudioSyncMode.Auto, 18, 6, true, true, 60, -10);
        var auto = AudioSyncEstimator.Compute(inputs);
        Assert.Equal(41, auto.EstimatedPipelineLatencyMs);
        Assert.Equal(31, auto.EffectiveOffsetMs);
        // Off ignores the estimate and gives an effective offset of zero.
        Assert.Equal(0, AudioSyncEstimator.Compute(inputs with { Mode = AudioSyncMode.Off }).EffectiveOffsetMs);
    }
}

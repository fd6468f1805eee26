/*
 * Pure helpers that turn stored integer and float settings into normalized values. They map an
 * output-resolution override to a base mode, resolve frame-generation multipliers, convert between
 * a boost percent and a (volume, gain) pair, and clamp exclusion zones into the unit square. Every
 * method depends only on its arguments. ResolveDisplayFrameGenMultiplier builds on
 * ResolveEffectiveFrameGenMultiplier. The nested enums name the integer codes that the methods
 * compare against.
 */
using System;

namespace SelvoNor.CoreLogic;

public static class V21WindowsProPolicy
{
    public const uint ExpectedProConfigStructBytes = 160u;
    public const uint ExpectedProDiagnosticsStructBytes = 128u;
    public const uint ExpectedDxgiAdapterInfoStructBytes = 160u;
    public const int MaxExclusionZones = 4;
    public const int MaxMonitorBoostPercent = 300;
    public const int MaxAudioMonitorDelayMs = 250;

    /// <summary>
    /// The scale overrides 2 and 5 both give 3, and the fixed 1080p and 1440p overrides both give
    /// 1. UseBase and any unknown code give 0.
    /// </summary>
    public static int ResolveBaseResolutionMode(int outputResolutionOverride) => outputResolutionOverride switch
    {
        1 => 1,
        2 => 3,
        3 => 1,
        4 => 2,
        5 => 3,
        6 => 4,
        _ => 0,
    };

    public static int ResolveEffectiveFrameGenMultiplier(int storedMultiplier, bool baseSmooth30To60On)
    {
        // A stored value of 2 to 4 is kept as it is. A stored 0 follows the base smoothing toggle,
        // giving 2 when it is on and 1 when it is off. Any other value, such as 1, 5 or a
        // negative, falls back to 1.
        if (storedMultiplier >= 2 && storedMultiplier <= 4)
            return storedMultiplier;
        if (storedMultiplier == 0 && baseSmooth30To60On)
            return 2;
        return 1;
    }

    public static int ResolveDisplayFrameGenMultiplier(int storedMultiplier, bool baseSmooth30To60On, int frameGenAlgorithm)
    {
        int multiplier = ResolveEffectiveFrameGenMultiplier(storedMultiplier, baseSmooth30To60On);
        // SmoothBlend caps the shown multiplier at 2. For example, stored 4 shows as 2 with
        // SmoothBlend and as 4 with OpticalFlowGpu.
        if (multiplier >= 2 && frameGenAlgorithm == (int)FrameGenAlgorithmKind.SmoothBlend)
            return 2;
        return multiplier;
    }

    public static int ResolveBaseFrameGenMode(int frameGenMultiplier, int frameGenAlgorithm)
    {
        // A multiplier of 0 is read as 2, so inputs 0, 2, 3 and 4 give mode 1 and every other
        // value gives 0.
        int multiplier = frameGenMultiplier == 0 ? 2 : frameGenMultiplier;
        if (multiplier < 2 || multiplier > 4)
            return 0;
        return 1;
    }

    public static (int, float) MapMonitorBoostPercent(int boostPercent)
    {
        // Up to 100 the percent is plain volume at unity gain. Above 100 the volume is pinned at
        // 100 and the excess moves into gain, so 250 gives (100, 2.5f).
        int percent = Math.Clamp(boostPercent, 0, MaxMonitorBoostPercent);
        if (percent <= 100)
            return (percent, 1f);
        return (100, percent / 100f);
    }

    public static int BuildMonitorBoostPercent(int volumePercent, float gain)
    {
        // This is the inverse of MapMonitorBoostPercent. A finite gain above 1.01 wins and becomes
        // 100 to 300, so 2.5 gives 250. Otherwise, including a NaN gain, the volume alone is
        // returned, clamped to 0 to 100.
        if (float.IsFinite(gain) && gain > 1.01f)
            return Math.Clamp((int)Math.Round((double)(gain * 100f)), 100, MaxMonitorBoostPercent);
        return Math.Clamp(volumePercent, 0, 100);
    }

    public static ExclusionZoneSpec ClampZone(float x, float y, float w, float h, int shape, float feather)
    {
        // Non-finite inputs get defaults. Size is clamped before origin, so the origin limit of 1
        // minus the size keeps the zone inside the unit square. For example, w 0.5 and x 0.8 give
        // x 0.5.
        float width = Math.Clamp(float.IsFinite(w) ? w : 0.22f, 0.04f, 0.9f);
        float height = Math.Clamp(float.IsFinite(h) ? h : 0.24f, 0.04f, 0.9f);
        float left = Math.Clamp(float.IsFinite(x) ? x : 0f, 0f, Math.Max(0f, 1f - width));
        float top = Math.Clamp(float.IsFinite(y) ? y : 0f, 0f, Math.Max(0f, 1f - height));
        // Any shape code other than Ellipse becomes Rect.
        int zoneShape = shape == (int)ExclusionShapeKind.Ellipse ? 1 : 0;
        float edge = Math.Clamp(float.IsFinite(feather) ? feather : 0.012f, 0.002f, 0.05f);
        return new ExclusionZoneSpec(left, top, width, height, zoneShape, edge);
    }

    public readonly record struct ExclusionZoneSpec(float X, float Y, float W, float H, int Shape, float Feather)
    {
        /// <summary>
        /// ClampZone never produces a size below 0.04, so its zones always pass this test, while a
        /// default all-zero spec does not.
        /// </summary>
        public bool IsActive => W > 0.005f && H > 0.005f;
    }

    public enum DisplaySyncKind
    {
        LowLatency = 0,
        VSync = 1,
    }

    public enum DownscaleBackMode
    {
        AutoViewport = 0,
        LockWorkingExtent = 1,
        ForceNative1xOutput = 2,
    }

    public enum DuplicateRemovalMode
    {
        Off = 0,
        Auto = 1,
        Lock60To30 = 2,
    }

    public enum ExclusionShapeKind
    {
        Rect = 0,
        Ellipse = 1,
    }

    public enum FrameGenAlgorithmKind
    {
        OpticalFlowGpu = 0,
        SmoothBlend = 1,
    }

    public enum GpuPriorityKind
    {
        Normal = 0,
        High = 1,
        Realtime = 2,
    }

    public enum OutputResolutionOverride
    {
        UseBase = 0,
        Res1080p = 1,
        Scale1_5x = 2,
        Res1440p = 3,
        Res4K = 4,
        Scale2x = 5,
        Native1x = 6,
    }

    public enum SrEngineMode
    {
        Auto = 0,
        ForceLanczos2 = 1,
        PreferNvidiaRtxVsr = 2,
    }
}

/*
 * Turns signal telemetry and probed platform capabilities into an enhancement recommendation: a
 * scenario, a super-resolution backend, a frame-generation backend and temporal noise reduction,
 * plus flags recording what was cut. The main path runs DispatchWindowsEnhancement to
 * ProbeWindowsCapabilities to RecommendScenario, which classifies the scenario, picks backends by
 * priority, trims them against the GPU budget and then passes the result through
 * ApplyThermalDegradation. Every backend change goes back through MakeBackendTruthDescriptor so
 * the derived truth fields and summary key stay consistent. The only shared state is the two
 * read-only priority lists; the wire-id helpers convert the enums to and from camelCase strings.
 */
using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>v22 content-aware video enhancement policy engine (decision layer only).</summary>
public static class ConsoleScenarioPresetV22
{
    /// <summary>
    /// Maps each named scenario to its camelCase wire id, the exact inverse of ParseScenario; a
    /// cast integer outside the named values throws ArgumentOutOfRangeException.
    /// </summary>
    public static string ToWireId(ConsoleScenario scenario) => scenario switch
    {
        ConsoleScenario.HandheldClarity => "handheldClarity",
        ConsoleScenario.ConsoleSmooth60 => "consoleSmooth60",
        ConsoleScenario.EsportsZeroLatency => "esportsZeroLatency",
        ConsoleScenario.CinemaHdr => "cinemaHdr",
        _ => throw new ArgumentOutOfRangeException(nameof(scenario), scenario, null),
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so "HandheldClarity" or a padded string is rejected; a
    /// null input matches no constant and lands in the discard arm, throwing ArgumentException.
    /// </summary>
    public static ConsoleScenario ParseScenario(string raw) => raw switch
    {
        "handheldClarity" => ConsoleScenario.HandheldClarity,
        "consoleSmooth60" => ConsoleScenario.ConsoleSmooth60,
        "esportsZeroLatency" => ConsoleScenario.EsportsZeroLatency,
        "cinemaHdr" => ConsoleScenario.CinemaHdr,
        _ => throw new ArgumentException($"Unknown ConsoleScenario id: {raw}", nameof(raw)),
    };

    /// <summary>
    /// Unlike the priority list, this mapping includes Off, so a recommendation with nothing active
    /// still serializes.
    /// </summary>
    public static string ToWireId(SuperResBackend backend) => backend switch
    {
        SuperResBackend.Off => "off",
        SuperResBackend.DirectSr => "directSr",
        SuperResBackend.NvidiaRtxVsr => "nvidiaRtxVsr",
        SuperResBackend.AmdFsr2 => "amdFsr2",
        SuperResBackend.AppleVtMlSr => "appleVtMlSr",
        SuperResBackend.AppleMetalFXTemporal => "appleMetalFXTemporal",
        SuperResBackend.AppleMetalFXSpatial => "appleMetalFXSpatial",
        SuperResBackend.SnapdragonGsr2 => "snapdragonGsr2",
        SuperResBackend.VulkanFsr => "vulkanFsr",
        SuperResBackend.D3D11Lanczos2Cas => "d3d11Lanczos2Cas",
        SuperResBackend.Gles3Lanczos2Cas => "gles3Lanczos2Cas",
        _ => throw new ArgumentOutOfRangeException(nameof(backend), backend, null),
    };

    /// <summary>
    /// The inverse of the backend ToWireId; any id not listed, including a different casing, throws
    /// ArgumentException rather than falling back to Off.
    /// </summary>
    public static SuperResBackend ParseSuperResBackend(string raw) => raw switch
    {
        "off" => SuperResBackend.Off,
        "directSr" => SuperResBackend.DirectSr,
        "nvidiaRtxVsr" => SuperResBackend.NvidiaRtxVsr,
        "amdFsr2" => SuperResBackend.AmdFsr2,
        "appleVtMlSr" => SuperResBackend.AppleVtMlSr,
        "appleMetalFXTemporal" => SuperResBackend.AppleMetalFXTemporal,
        "appleMetalFXSpatial" => SuperResBackend.AppleMetalFXSpatial,
        "snapdragonGsr2" => SuperResBackend.SnapdragonGsr2,
        "vulkanFsr" => SuperResBackend.VulkanFsr,
        "d3d11Lanczos2Cas" => SuperResBackend.D3D11Lanczos2Cas,
        "gles3Lanczos2Cas" => SuperResBackend.Gles3Lanczos2Cas,
        _ => throw new ArgumentException($"Unknown SuperResBackend id: {raw}", nameof(raw)),
    };

    /// <summary>
    /// Covers Off and all five frame-generation backends; an undefined enum value throws.
    /// </summary>
    public static string ToWireId(FrameGenBackend backend) => backend switch
    {
        FrameGenBackend.Off => "off",
        FrameGenBackend.NvidiaNvof => "nvidiaNvof",
        FrameGenBackend.DirectMlRife => "directMlRife",
        FrameGenBackend.AppleVtMlInterpolation => "appleVtMlInterpolation",
        FrameGenBackend.D3D11PyramidOpticalFlow => "d3d11PyramidOpticalFlow",
        FrameGenBackend.CausalBlend30To60 => "causalBlend30To60",
        _ => throw new ArgumentOutOfRangeException(nameof(backend), backend, null),
    };

    /// <summary>
    /// Case-sensitive inverse of the frame-generation ToWireId; unknown ids throw
    /// ArgumentException.
    /// </summary>
    public static FrameGenBackend ParseFrameGenBackend(string raw) => raw switch
    {
        "off" => FrameGenBackend.Off,
        "nvidiaNvof" => FrameGenBackend.NvidiaNvof,
        "directMlRife" => FrameGenBackend.DirectMlRife,
        "appleVtMlInterpolation" => FrameGenBackend.AppleVtMlInterpolation,
        "d3d11PyramidOpticalFlow" => FrameGenBackend.D3D11PyramidOpticalFlow,
        "causalBlend30To60" => FrameGenBackend.CausalBlend30To60,
        _ => throw new ArgumentException($"Unknown FrameGenBackend id: {raw}", nameof(raw)),
    };

    /// <summary>
    /// Levels map one-to-one onto lowercase ids; an undefined value throws.
    /// </summary>
    public static string ToWireId(ThermalLevel level) => level switch
    {
        ThermalLevel.Nominal => "nominal",
        ThermalLevel.Fair => "fair",
        ThermalLevel.Serious => "serious",
        ThermalLevel.Critical => "critical",
        _ => throw new ArgumentOutOfRangeException(nameof(level), level, null),
    };

    /// <summary>
    /// Parses only the four lowercase ids; anything else, null included, throws ArgumentException.
    /// </summary>
    public static ThermalLevel ParseThermalLevel(string raw) => raw switch
    {
        "nominal" => ThermalLevel.Nominal,
        "fair" => ThermalLevel.Fair,
        "serious" => ThermalLevel.Serious,
        "critical" => ThermalLevel.Critical,
        _ => throw new ArgumentException($"Unknown ThermalLevel id: {raw}", nameof(raw)),
    };

    /// <summary>
    /// Serializes every named scope, including Record, Replay and Link, which the Windows admission
    /// check never admits.
    /// </summary>
    public static string ToWireId(EnhancementScope scope) => scope switch
    {
        EnhancementScope.Preview => "preview",
        EnhancementScope.Still => "still",
        EnhancementScope.OfflineVideo => "offlineVideo",
        EnhancementScope.Record => "record",
        EnhancementScope.Replay => "replay",
        EnhancementScope.Link => "link",
        _ => throw new ArgumentOutOfRangeException(nameof(scope), scope, null),
    };

    /// <summary>
    /// SelectBestSuperRes takes the first entry the platform supports, so order is preference: the
    /// three true-AI backends come first, analytical filters last. Off is absent because it is the
    /// fallback when nothing matches.
    /// </summary>
    public static IReadOnlyList<SuperResBackend> SuperResPriority { get; } =
    [
        SuperResBackend.DirectSr,
        SuperResBackend.NvidiaRtxVsr,
        SuperResBackend.AppleVtMlSr,
        SuperResBackend.AppleMetalFXTemporal,
        SuperResBackend.AmdFsr2,
        SuperResBackend.SnapdragonGsr2,
        SuperResBackend.VulkanFsr,
        SuperResBackend.AppleMetalFXSpatial,
        SuperResBackend.D3D11Lanczos2Cas,
        SuperResBackend.Gles3Lanczos2Cas,
    ];

    /// <summary>
    /// Motion-interpolation backends are tried first; CausalBlend30To60 is last, so it is chosen
    /// only when no motion backend is supported.
    /// </summary>
    public static IReadOnlyList<FrameGenBackend> FrameGenPriority { get; } =
    [
        FrameGenBackend.NvidiaNvof,
        FrameGenBackend.DirectMlRife,
        FrameGenBackend.AppleVtMlInterpolation,
        FrameGenBackend.D3D11PyramidOpticalFlow,
        FrameGenBackend.CausalBlend30To60,
    ];

    /// <summary>True AI SR backends only — analytical spatial filters are explicitly excluded.</summary>
    public static bool IsTrueAiSuperResBackend(SuperResBackend backend) =>
        backend switch
        {
            SuperResBackend.DirectSr or
            SuperResBackend.NvidiaRtxVsr or
            SuperResBackend.AppleVtMlSr => true,
            _ => false,
        };

    /// <summary>True motion interpolation FG (not causal blend, not off).</summary>
    public static bool IsTrueMotionInterpolationBackend(FrameGenBackend backend) =>
        backend switch
        {
            FrameGenBackend.NvidiaNvof or
            FrameGenBackend.DirectMlRife or
            FrameGenBackend.AppleVtMlInterpolation or
            FrameGenBackend.D3D11PyramidOpticalFlow => true,
            _ => false,
        };

    /// <summary>Source-frame latency added by the backend itself (motion FG adds one bounded source frame).</summary>
    public static int BackendAddedLatencyFrames(FrameGenBackend backend) =>
        IsTrueMotionInterpolationBackend(backend) ? 1 : 0;

    /// <summary>
    /// Chooses one of nine localization keys from a 3×3 grid: SR off, true AI or analytical,
    /// crossed with FG off, causal blend or motion. The key never labels an analytical filter as
    /// AI.
    /// </summary>
    public static string ComputeHonestSummaryKey(SuperResBackend sr, FrameGenBackend fg)
    {
        var hasSr = sr != SuperResBackend.Off;
        var hasAi = IsTrueAiSuperResBackend(sr);

        // With FG off, the key depends only on whether SR is active and whether it is a true-AI
        // backend.
        if (fg == FrameGenBackend.Off)
        {
            if (!hasSr) return "video_enhancement.truth.off";
            return hasAi
                ? "video_enhancement.truth.ai_sr"
                : "video_enhancement.truth.analytical_sr";
        }

        // Causal blend is checked separately so it is never reported as motion interpolation.
        if (fg == FrameGenBackend.CausalBlend30To60)
        {
            if (!hasSr) return "video_enhancement.truth.causal_blend";
            return hasAi
                ? "video_enhancement.truth.ai_sr_causal_blend"
                : "video_enhancement.truth.analytical_sr_causal_blend";
        }

        // Any FG value other than Off and CausalBlend30To60 reaches here; the four true motion
        // backends all do, so this branch reports motion FG.
        if (!hasSr) return "video_enhancement.truth.motion_fg";
        return hasAi
            ? "video_enhancement.truth.ai_sr_motion_fg"
            : "video_enhancement.truth.analytical_sr_motion_fg";
    }

    /// <summary>
    /// Derives every truth field from the backend pair alone, so callers that change either backend
    /// rebuild the descriptor here instead of editing its fields.
    /// </summary>
    public static BackendTruthDescriptor MakeBackendTruthDescriptor(SuperResBackend sr, FrameGenBackend fg) =>
        new(
            SrBackend: sr,
            FgBackend: fg,
            IsTrueAiSuperRes: IsTrueAiSuperResBackend(sr),
            IsTrueMotionInterpolation: IsTrueMotionInterpolationBackend(fg),
            AddedLatencyFrames: BackendAddedLatencyFrames(fg),
            HonestSummaryKey: ComputeHonestSummaryKey(sr, fg));

    /// <summary>
    /// Walks SuperResPriority and returns the first backend the capabilities support. A null caps
    /// throws, and a platform supporting none yields Off.
    /// </summary>
    public static SuperResBackend SelectBestSuperRes(PlatformCapabilities caps)
    {
        ArgumentNullException.ThrowIfNull(caps);
        foreach (var backend in SuperResPriority)
        {
            if (caps.Supports(backend)) return backend;
        }

        return SuperResBackend.Off;
    }

    /// <summary>
    /// Same first-match walk over FrameGenPriority; yields Off when nothing is supported.
    /// </summary>
    public static FrameGenBackend SelectBestFrameGen(PlatformCapabilities caps)
    {
        ArgumentNullException.ThrowIfNull(caps);
        foreach (var backend in FrameGenPriority)
        {
            if (caps.Supports(backend)) return backend;
        }

        return FrameGenBackend.Off;
    }

    /// <summary>Fixed 4K upscale bound for the active SR backend.</summary>
    public static ScenarioExtent ComputeTargetOutputBounds(
        ScenarioExtent source,
        SuperResBackend srBackend)
    {
        // An invalid source has no meaningful target, so Zero is returned, and this check comes
        // before any SR consideration.
        if (!source.IsValid) return ScenarioExtent.Zero;
        // With SR off there is no upscale, so the target equals the source.
        if (srBackend == SuperResBackend.Off) return source;

        // Scale is the largest factor that fits both axes inside 3840×2160, capped at 2. Examples:
        // 1280×720 gives 3.0 on both axes, capped to 2, so 2560×1440; 2560×1440 gives 1.5, so
        // 3840×2160; 1920×1080 gives exactly 2, so 3840×2160.
        var scaleX = 3840.0 / source.Width;
        var scaleY = 2160.0 / source.Height;
        var scale = Math.Min(2.0, Math.Min(scaleX, scaleY));
        // A source already at or beyond 4K on either axis yields scale ≤ 1, since 3840×2160 gives
        // 1.0; it is never downscaled and is returned unchanged.
        if (!double.IsFinite(scale) || scale <= 1.0) return source;

        // Flooring keeps the output from exceeding the 4K bound through rounding.
        var outWidth = (int)Math.Floor(source.Width * scale);
        var outHeight = (int)Math.Floor(source.Height * scale);
        var bounds = new ScenarioExtent(outWidth, outHeight);
        // If the scaled extent fails validation, the source is returned instead of an invalid
        // target.
        return bounds.IsValid ? bounds : source;
    }

    /// <summary>
    /// The order of checks sets precedence. SDR high-rate or SDR 4K content becomes esports, any
    /// HDR becomes cinema, SDR at 15–44 effective fps becomes smooth-60, and all else is handheld
    /// clarity.
    /// </summary>
    public static ConsoleScenario ClassifyConsoleScenario(SignalTelemetry telemetry)
    {
        ArgumentNullException.ThrowIfNull(telemetry);

        // Missing, non-finite or non-positive transport rates are treated as 60 fps, which fails
        // the ≥100 test below.
        var transportFps = double.IsFinite(telemetry.TransportFps) && telemetry.TransportFps > 0
            ? telemetry.TransportFps
            : 60.0;
        // An unusable effective rate becomes 0, and the checks below read 0 as unknown, not as a
        // real zero rate.
        var effectiveFps = double.IsFinite(telemetry.EffectiveContentFps) && telemetry.EffectiveContentFps > 0
            ? telemetry.EffectiveContentFps
            : 0.0; // 0 = unknown
        var extent = new ScenarioExtent(telemetry.Width, telemetry.Height);

        // Both esports rules apply only to SDR, so HDR content is never classified as esports.
        if (!telemetry.IsHdr)
        {
            // Example: 120 fps transport with unknown content rate is esports; 120 fps transport
            // carrying 60 fps content fails here and falls to the 4K test.
            if (transportFps >= 100.0 &&
                (effectiveFps == 0.0 || effectiveFps >= 90.0))
            {
                return ConsoleScenario.EsportsZeroLatency;
            }

            // 4K SDR counts as esports when the content rate is unknown or at least 45 fps.
            if (extent.IsFourKOrAbove && (effectiveFps == 0.0 || effectiveFps >= 45.0))
            {
                return ConsoleScenario.EsportsZeroLatency;
            }
        }

        // Every HDR signal becomes CinemaHdr whatever its frame rates.
        if (telemetry.IsHdr)
        {
            return ConsoleScenario.CinemaHdr;
        }

        // The bounds are inclusive and unknown (0) is excluded. 30 fps content is smooth-60, while
        // 44.5 fps falls into the 44–45 gap and becomes handheld clarity.
        if (effectiveFps >= 15.0 && effectiveFps <= 44.0)
        {
            return ConsoleScenario.ConsoleSmooth60;
        }

        return ConsoleScenario.HandheldClarity;
    }

    /// <summary>
    /// Thermal cuts are cumulative. Fair turns FG off, Serious also turns SR off, Critical also
    /// turns temporal NR off. Degraded flags already set by the budget pass are kept, never
    /// cleared, and HDR tone mapping is not touched.
    /// </summary>
    public static ScenarioRecommendation ApplyThermalDegradation(
        ScenarioRecommendation rec,
        ThermalLevel thermal)
    {
        ArgumentNullException.ThrowIfNull(rec);

        var sr = rec.Truth.SrBackend;
        var fg = rec.Truth.FgBackend;
        var temporalNr = rec.TemporalNrActive;
        var bounds = rec.TargetOutputBounds;
        var degradedThermal = rec.DegradedByThermal;
        var degradedFg = rec.DegradedFrameGen;
        var degradedSr = rec.DegradedSuperRes;
        var degradedNr = rec.DegradedTemporalNr;

        // The three-way pattern is combined with the FG test, so a recommendation already without
        // FG is not marked as thermally degraded.
        if (thermal is ThermalLevel.Fair
                      or ThermalLevel.Serious
                      or ThermalLevel.Critical
            && fg != FrameGenBackend.Off)
        {
            fg = FrameGenBackend.Off;
            degradedThermal = true;
            degradedFg = true;
        }

        if (thermal is ThermalLevel.Serious or ThermalLevel.Critical && sr != SuperResBackend.Off)
        {
            sr = SuperResBackend.Off;
            // With SR gone the target is reset to the source extent, matching
            // ComputeTargetOutputBounds for SR off.
            bounds = rec.SourceExtent;
            degradedThermal = true;
            degradedSr = true;
        }

        // Only Critical removes temporal NR; Serious leaves it running.
        if (thermal == ThermalLevel.Critical && temporalNr)
        {
            temporalNr = false;
            degradedThermal = true;
            degradedNr = true;
        }

        // Truth is rebuilt even at Nominal, and AppliedThermal always records the level passed in,
        // even when nothing was cut.
        return rec with
        {
            Truth = MakeBackendTruthDescriptor(sr, fg),
            TemporalNrActive = temporalNr,
            DegradedByThermal = degradedThermal,
            DegradedFrameGen = degradedFg,
            DegradedSuperRes = degradedSr,
            DegradedTemporalNr = degradedNr,
            AppliedThermal = thermal,
            TargetOutputBounds = bounds,
        };
    }

    /// <summary>
    /// Null telemetry or capabilities throw. The result always passes through
    /// ApplyThermalDegradation, so its AppliedThermal reflects the telemetry's thermal level on
    /// every path.
    /// </summary>
    public static ScenarioRecommendation RecommendScenario(
        SignalTelemetry telemetry,
        PlatformCapabilities caps)
    {
        ArgumentNullException.ThrowIfNull(telemetry);
        ArgumentNullException.ThrowIfNull(caps);

        var source = new ScenarioExtent(telemetry.Width, telemetry.Height);
        // Classification runs before the validity check, so even an invalid source carries a
        // scenario.
        var scenario = ClassifyConsoleScenario(telemetry);

        // An invalid extent gets all backends off and a zero target; the thermal pass then has
        // nothing to cut but still stamps the level.
        if (!source.IsValid)
        {
            return ApplyThermalDegradation(
                new ScenarioRecommendation
                {
                    Scenario = scenario,
                    Truth = MakeBackendTruthDescriptor(
                        SuperResBackend.Off,
                        FrameGenBackend.Off),
                    SourceExtent = source,
                    TargetOutputBounds = ScenarioExtent.Zero,
                },
                telemetry.Thermal);
        }

        var sr = SuperResBackend.Off;
        var fg = FrameGenBackend.Off;
        var temporalNr = false;
        var hdrToneMap = false;

        // EsportsZeroLatency has no case, so it keeps every backend, NR and tone mapping off.
        switch (scenario)
        {
            case ConsoleScenario.HandheldClarity:
                // Sources already at 4K or above skip SR in every scenario that uses it.
                sr = source.IsFourKOrAbove
                    ? SuperResBackend.Off
                    : SelectBestSuperRes(caps);
                temporalNr = caps.TemporalNr;
                break;
            case ConsoleScenario.ConsoleSmooth60:
                sr = source.IsFourKOrAbove
                    ? SuperResBackend.Off
                    : SelectBestSuperRes(caps);
                // Frame generation is chosen only here, so smooth-60 is the only scenario that can
                // recommend FG.
                fg = SelectBestFrameGen(caps);
                temporalNr = caps.TemporalNr;
                break;
            case ConsoleScenario.CinemaHdr:
                // Without HDR tone mapping support, CinemaHdr enables neither SR nor temporal NR.
                hdrToneMap = caps.HdrToneMap;
                if (caps.HdrToneMap)
                {
                    sr = source.IsFourKOrAbove
                        ? SuperResBackend.Off
                        : SelectBestSuperRes(caps);
                    temporalNr = caps.TemporalNr;
                }

                break;
        }

        var degradedByBudget = false;
        var degradedFg = false;
        var degradedSr = false;
        var degradedNr = false;

        // A positive budget of at most 3 ms is too tight for FG and drops it. A zero, negative or
        // non-finite budget skips this rule.
        if (double.IsFinite(telemetry.GpuBudgetMs))
        {
            var budget = telemetry.GpuBudgetMs;
            if (budget > 0 && budget <= 3.0 && fg != FrameGenBackend.Off)
            {
                fg = FrameGenBackend.Off;
                degradedFg = true;
                degradedByBudget = true;
            }
        }

        // When the p95 GPU time exceeds the budget, cuts follow a ladder: over 1× drops FG, over
        // 1.25× drops SR, over 1.6× drops NR. With an 8 ms budget, 9 ms drops FG, 10.5 ms also
        // drops SR, and 13 ms also drops NR.
        if (double.IsFinite(telemetry.GpuBudgetMs)
            && telemetry.GpuBudgetMs > 0
            && double.IsFinite(telemetry.GpuP95Ms)
            && telemetry.GpuP95Ms > telemetry.GpuBudgetMs)
        {
            // The budget flag is set whenever p95 overruns, even if the ladder finds nothing left
            // to drop.
            degradedByBudget = true;
            if (fg != FrameGenBackend.Off)
            {
                fg = FrameGenBackend.Off;
                degradedFg = true;
            }

            if (telemetry.GpuP95Ms > telemetry.GpuBudgetMs * 1.25 && sr != SuperResBackend.Off)
            {
                sr = SuperResBackend.Off;
                degradedSr = true;
            }

            if (telemetry.GpuP95Ms > telemetry.GpuBudgetMs * 1.6 && temporalNr)
            {
                temporalNr = false;
                degradedNr = true;
            }
        }

        // Bounds come from the SR chosen after the budget pass, and AppliedThermal starts at
        // Nominal before the thermal pass overwrites it.
        return ApplyThermalDegradation(
            new ScenarioRecommendation
            {
                Scenario = scenario,
                Truth = MakeBackendTruthDescriptor(sr, fg),
                TemporalNrActive = temporalNr,
                HdrToneMapActive = hdrToneMap,
                DegradedByBudget = degradedByBudget,
                DegradedFrameGen = degradedFg,
                DegradedSuperRes = degradedSr,
                DegradedTemporalNr = degradedNr,
                AppliedThermal = ThermalLevel.Nominal,
                SourceExtent = source,
                TargetOutputBounds = ComputeTargetOutputBounds(source, sr),
            },
            telemetry.Thermal);
    }

    /// <summary>
    /// Software adapters are checked first, so a WARP device is SoftwareWarp whatever its vendor
    /// ID. The NVIDIA ID splits on hasRtxTensorCores, and any unlisted ID is Unknown.
    /// </summary>
    public static WindowsGpuVendor ClassifyWindowsGpuVendor(
        uint pciVendorId,
        bool isHardwareAdapter,
        bool hasRtxTensorCores = false)
    {
        if (!isHardwareAdapter)
        {
            return WindowsGpuVendor.SoftwareWarp;
        }

        return pciVendorId switch
        {
            0x10DE => hasRtxTensorCores ? WindowsGpuVendor.NvidiaRtx : WindowsGpuVendor.NvidiaGtx,
            0x1002 => WindowsGpuVendor.AmdRdna,
            0x8086 => WindowsGpuVendor.IntelArc,
            _ => WindowsGpuVendor.Unknown,
        };
    }

    /// <summary>True when the probed D3D11 device satisfies the base video gate.</summary>
    public static bool IsWindowsBaseD3D11Ready(WindowsDriverProbe probe)
    {
        // Needs all four gate flags and a non-WARP vendor; a null probe throws here, which also
        // guards every Supports* method below.
        ArgumentNullException.ThrowIfNull(probe);
        return probe.Gate.HardwareAdapter
               && probe.Gate.FeatureLevel11_0OrHigher
               && probe.Gate.MultithreadProtected
               && probe.Gate.BgraSupportEnabled
               && probe.Vendor != WindowsGpuVendor.SoftwareWarp;
    }

    /// <summary>
    /// Only Preview counts as real-time, so FG is never offered for other scopes.
    /// </summary>
    public static bool IsWindowsRealTimeFrameGenScope(EnhancementScope scope) =>
        scope == EnhancementScope.Preview;

    /// <summary>
    /// The base D3D11 gate must pass first. Preview and Still are then admitted, OfflineVideo only
    /// with a verified offline worker, and Record, Replay and Link never.
    /// </summary>
    public static bool IsWindowsScopeAdmitted(EnhancementScope scope, WindowsDriverProbe probe)
    {
        ArgumentNullException.ThrowIfNull(probe);
        if (!IsWindowsBaseD3D11Ready(probe))
        {
            return false;
        }

        return scope switch
        {
            EnhancementScope.Preview or EnhancementScope.Still => true,
            EnhancementScope.OfflineVideo => probe.VerifiedOfflineWorker,
            _ => false,
        };
    }

    /// <summary>
    /// Requires the base gate plus both the DLL load and the hardware variant.
    /// </summary>
    public static bool SupportsWindowsDirectSr(WindowsDriverProbe probe)
    {
        return IsWindowsBaseD3D11Ready(probe)
               && probe.DirectSrDllLoaded
               && probe.DirectSrHardwareVariantReady;
    }

    /// <summary>
    /// Restricted to adapters classified NvidiaRtx that also report driver VSR support.
    /// </summary>
    public static bool SupportsWindowsNvidiaRtxVsr(WindowsDriverProbe probe)
    {
        return IsWindowsBaseD3D11Ready(probe)
               && probe.Vendor == WindowsGpuVendor.NvidiaRtx
               && probe.NvidiaDriverVsrSupported;
    }

    public static bool SupportsWindowsAmdFsr2(WindowsDriverProbe probe)
    {
        return IsWindowsBaseD3D11Ready(probe) && probe.AmdFsr2ComputeReady;
    }

    /// <summary>
    /// Needs only the base gate, so SelectWindowsSuperRes returns Off only when that gate fails.
    /// </summary>
    public static bool SupportsWindowsD3D11Lanczos2Cas(WindowsDriverProbe probe)
    {
        return IsWindowsBaseD3D11Ready(probe);
    }

    /// <summary>
    /// Requires an RTX-classified adapter and the NVOF DLL.
    /// </summary>
    public static bool SupportsWindowsNvidiaNvof(WindowsDriverProbe probe)
    {
        return IsWindowsBaseD3D11Ready(probe)
               && probe.Vendor == WindowsGpuVendor.NvidiaRtx
               && probe.NvidiaNvofDllLoaded;
    }

    /// <summary>
    /// Needs both the DirectML DLL and a verified RIFE model.
    /// </summary>
    public static bool SupportsWindowsDirectMlRife(WindowsDriverProbe probe)
    {
        return IsWindowsBaseD3D11Ready(probe)
               && probe.DirectMlDllLoaded
               && probe.DirectMlRifeModelVerified;
    }

    public static bool SupportsWindowsPyramidOpticalFlow(WindowsDriverProbe probe)
    {
        return IsWindowsBaseD3D11Ready(probe) && probe.D3D11PyramidOpticalFlowReady;
    }

    /// <summary>
    /// Like the Lanczos path, this is available whenever the base gate passes, so it is the last FG
    /// fallback.
    /// </summary>
    public static bool SupportsWindowsCausalBlend(WindowsDriverProbe probe)
    {
        return IsWindowsBaseD3D11Ready(probe);
    }

    /// <summary>
    /// Checks Windows SR backends in the same relative order as SuperResPriority and returns the
    /// first that qualifies.
    /// </summary>
    public static SuperResBackend SelectWindowsSuperRes(WindowsDriverProbe probe)
    {
        if (SupportsWindowsDirectSr(probe))
        {
            return SuperResBackend.DirectSr;
        }

        if (SupportsWindowsNvidiaRtxVsr(probe))
        {
            return SuperResBackend.NvidiaRtxVsr;
        }

        if (SupportsWindowsAmdFsr2(probe))
        {
            return SuperResBackend.AmdFsr2;
        }

        if (SupportsWindowsD3D11Lanczos2Cas(probe))
        {
            return SuperResBackend.D3D11Lanczos2Cas;
        }

        return SuperResBackend.Off;
    }

    /// <summary>
    /// A non-Preview scope returns Off before any probe check, so scope wins over hardware
    /// capability.
    /// </summary>
    public static FrameGenBackend SelectWindowsFrameGen(WindowsDriverProbe probe, EnhancementScope scope)
    {
        if (!IsWindowsRealTimeFrameGenScope(scope))
        {
            return FrameGenBackend.Off;
        }

        if (SupportsWindowsNvidiaNvof(probe))
        {
            return FrameGenBackend.NvidiaNvof;
        }

        if (SupportsWindowsDirectMlRife(probe))
        {
            return FrameGenBackend.DirectMlRife;
        }

        if (SupportsWindowsPyramidOpticalFlow(probe))
        {
            return FrameGenBackend.D3D11PyramidOpticalFlow;
        }

        if (SupportsWindowsCausalBlend(probe))
        {
            return FrameGenBackend.CausalBlend30To60;
        }

        return FrameGenBackend.Off;
    }

    /// <summary>
    /// An unadmitted scope gets default-constructed capabilities. Otherwise FG flags are set only
    /// for Preview, while SR, HDR tone map and NR flags come straight from the probe.
    /// </summary>
    public static PlatformCapabilities ProbeWindowsCapabilities(
        WindowsDriverProbe probe,
        EnhancementScope scope = EnhancementScope.Preview)
    {
        ArgumentNullException.ThrowIfNull(probe);
        if (!IsWindowsScopeAdmitted(scope, probe))
        {
            return new PlatformCapabilities();
        }

        var fgEligible = IsWindowsRealTimeFrameGenScope(scope);
        return new PlatformCapabilities
        {
            DirectSr = SupportsWindowsDirectSr(probe),
            NvidiaRtxVsr = SupportsWindowsNvidiaRtxVsr(probe),
            AmdFsr2 = SupportsWindowsAmdFsr2(probe),
            D3D11Lanczos2Cas = SupportsWindowsD3D11Lanczos2Cas(probe),
            NvidiaNvof = fgEligible && SupportsWindowsNvidiaNvof(probe),
            DirectMlRife = fgEligible && SupportsWindowsDirectMlRife(probe),
            D3D11PyramidOpticalFlow = fgEligible && SupportsWindowsPyramidOpticalFlow(probe),
            CausalBlend30To60 = fgEligible && SupportsWindowsCausalBlend(probe),
            HdrToneMap = probe.HdrTrueHdrOrToneMapReady,
            TemporalNr = probe.TemporalNrReady,
        };
    }

    /// <summary>
    /// Combines gate results, scope admission and the scenario recommendation into one decision;
    /// null telemetry or probe throws.
    /// </summary>
    public static WindowsDispatchDecision DispatchWindowsEnhancement(
        SignalTelemetry telemetry,
        WindowsDriverProbe probe,
        EnhancementScope scope = EnhancementScope.Preview)
    {
        ArgumentNullException.ThrowIfNull(telemetry);
        ArgumentNullException.ThrowIfNull(probe);

        var d3dOk = IsWindowsBaseD3D11Ready(probe);
        var scopeOk = IsWindowsScopeAdmitted(scope, probe);
        var fgForbidden = !IsWindowsRealTimeFrameGenScope(scope);
        // Capabilities are built with the scope applied, so the recommendation is computed against
        // what this scope allows.
        var caps = ProbeWindowsCapabilities(probe, scope);

        var recommendation = RecommendScenario(telemetry, caps);
        var suppressedFg = false;
        if (fgForbidden)
        {
            // Suppression is flagged only for an admitted scope whose scenario is smooth-60, the
            // only scenario that selects FG.
            if (recommendation.Scenario == ConsoleScenario.ConsoleSmooth60 && scopeOk)
            {
                suppressedFg = true;
            }

            // FG is forced off for every non-Preview scope. SR is kept, and the truth descriptor
            // is rebuilt so its derived fields match.
            recommendation = recommendation with
            {
                Truth = MakeBackendTruthDescriptor(recommendation.Truth.SrBackend, FrameGenBackend.Off),
            };
        }

        return new WindowsDispatchDecision
        {
            Scope = scope,
            Vendor = probe.Vendor,
            D3D11GatePassed = d3dOk,
            ScopeAdmitted = scopeOk,
            FrameGenForbiddenByScope = fgForbidden,
            FrameGenSuppressedByScope = suppressedFg,
            Recommendation = recommendation,
        };
    }

    /// <summary>
    /// Converts a recommendation into numeric profile parameters using the catalog entry for its
    /// scenario.
    /// </summary>
    public static ScenarioPolicyProfileMapping ToEnhancementParameters(ScenarioRecommendation rec)
    {
        ArgumentNullException.ThrowIfNull(rec);

        var entry = ConsoleScenarioCatalog.EntryFor(rec.Scenario);
        var mappedPreset = entry.MappedPresetIndex;
        // The idle bypass applies only when SR, FG, temporal NR and HDR tone mapping are all
        // inactive.
        var idleBypass = rec.Truth.SrBackend == SuperResBackend.Off
                         && rec.Truth.FgBackend == FrameGenBackend.Off
                         && !rec.TemporalNrActive
                         && !rec.HdrToneMapActive;
        // An idle recommendation returns a fixed profile with every processing mode and strength
        // at zero, ignoring the catalog entry.
        if (idleBypass)
        {
            return new ScenarioPolicyProfileMapping(
                Preset: 0,
                ResolutionMode: 4,
                DualPassMode: 0,
                HdrInputMode: 0,
                AaPlacement: 0,
                FrameGenMode: 0,
                CleanDenoise: 0f,
                CleanDeband: 0f,
                DetailSharpness: 0f,
                DetailAntiRinging: 0.75f,
                HudTextProtection: 0.55f,
                SkinProtection: 0.4f,
                FrameBudgetMs: 8d);
        }

        // ResolutionMode is 4 when SR is off and 0 when SR is active.
        var policyPreset = rec.Truth.SrBackend == SuperResBackend.Off
            ? 4
            : 0;
        // Each active feature is reduced to a 0/1 flag, and the same flags feed both the
        // frame-budget calculation and the returned mapping.
        int sr = rec.Truth.SrBackend != SuperResBackend.Off ? 1 : 0;
        int hdr = rec.HdrToneMapActive ? 1 : 0;
        int fxaa = entry.PreSrFxaa ? 1 : 0;
        int fg = rec.Truth.FgBackend != FrameGenBackend.Off ? 1 : 0;

        // The catalog's denoise and deband strengths apply only while temporal NR is active;
        // otherwise both are zero.
        var denoise = rec.TemporalNrActive ? entry.CleanDenoise : 0f;
        var deband = rec.TemporalNrActive ? entry.CleanDeband : 0f;

        // The budget is derived from the mapped preset and the SR, HDR and FG flags, with the two
        // fixed arguments passed unchanged.
        var frameBudgetMs = PreviewVideoEnhancementPolicy.ComputeFrameBudgetMs(
            mappedPreset,
            sr,
            hdr,
            1,
            0,
            fg);

        // Detail and protection strengths always come from the catalog entry, unchanged by which
        // backends are active.
        return new ScenarioPolicyProfileMapping(
            Preset: mappedPreset,
            ResolutionMode: policyPreset,
            DualPassMode: sr,
            HdrInputMode: hdr,
            AaPlacement: fxaa,
            FrameGenMode: fg,
            CleanDenoise: denoise,
            CleanDeband: deband,
            DetailSharpness: entry.DetailSharpness,
            DetailAntiRinging: entry.DetailAntiRinging,
            HudTextProtection: entry.HudTextProtection,
            SkinProtection: entry.SkinProtection,
            FrameBudgetMs: frameBudgetMs);
    }
}

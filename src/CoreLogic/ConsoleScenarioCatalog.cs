/*
 * Holds four fixed scenario profiles as static immutable instances and resolves a ConsoleScenario
 * value to one of them by switch. EntryFor and All hand out the same four objects, so a lookup
 * returns the instance found in the list. Entries pair a wire id and localization key with a
 * preset index, frame and GPU budgets, output bounds and filter strengths.
 */
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Canonical scenario profile catalog mapping each ConsoleScenario to its preset index,
/// localization key, game examples and recommended 720p/1080p -> 4K targets.
/// </summary>
public static class ConsoleScenarioCatalog
{
    /// <summary>
    /// Returns the shared instance rather than a copy. Any value outside the four matched arms,
    /// such as an undefined integer cast to ConsoleScenario, throws ArgumentOutOfRangeException.
    /// </summary>
    public static ConsoleScenarioCatalogEntry EntryFor(ConsoleScenario scenario)
    {
        return scenario switch
        {
            ConsoleScenario.HandheldClarity => HandheldClarity,
            ConsoleScenario.ConsoleSmooth60 => ConsoleSmooth60,
            ConsoleScenario.EsportsZeroLatency => EsportsZeroLatency,
            ConsoleScenario.CinemaHdr => CinemaHdr,
            _ => throw new System.ArgumentOutOfRangeException(nameof(scenario), scenario, null)
        };
    }

    /// <summary>
    /// Bounds of 2560x1440 with MaxScale 2.0 fit a 1280x720 input exactly: 1280x2 = 2560 and 720x2
    /// = 1440. The 8 ms GPU budget is about half of the 16.7 ms frame time at 60 fps.
    /// </summary>
    public static ConsoleScenarioCatalogEntry HandheldClarity { get; } = new(
        Id: ConsoleScenario.HandheldClarity,
        WireId: "handheldClarity",
        LocalizationKey: "video_enhancement.scenario.handheld_clarity",
        MappedPresetIndex: 1,
        TargetFps: 60.0,
        GpuBudgetMs: 8.0,
        MaxTargetOutputBounds: new ScenarioExtent(2560, 1440),
        MaxScale: 2.0,
        PrefersSuperRes: true,
        PrefersFrameGen: false,
        PrefersTemporalNr: true,
        PrefersHdrToneMap: false,
        CleanDenoise: 0.0f,
        CleanDeband: 0.18f,
        PreSrFxaa: false,
        DetailSharpness: 0.42f,
        DetailAntiRinging: 0.82f,
        HudTextProtection: 0.60f,
        SkinProtection: 0.35f,
        RecommendedTargets: ["720p60 -> 1440p60 (2x SuperRes + Temporal NR)", "1080p60 -> 4K60 (2x SuperRes + HUD-safe CAS)"],
        GameExamples: ["Open-World Adventure (720p/1080p60)", "Console Action RPG", "Handheld RPG / Adventure"]
    );

    /// <summary>
    /// This is the only entry that prefers frame generation and enables PreSrFxaa, and it also has
    /// the highest denoise and deband values. Its 8 ms budget leaves about 8.7 ms of the 16.7 ms
    /// frame at 60 fps.
    /// </summary>
    public static ConsoleScenarioCatalogEntry ConsoleSmooth60 { get; } = new(
        Id: ConsoleScenario.ConsoleSmooth60,
        WireId: "consoleSmooth60",
        LocalizationKey: "video_enhancement.scenario.console_smooth_60",
        MappedPresetIndex: 2,
        TargetFps: 60.0,
        GpuBudgetMs: 8.0,
        MaxTargetOutputBounds: new ScenarioExtent(3840, 2160),
        MaxScale: 2.0,
        PrefersSuperRes: true,
        PrefersFrameGen: true,
        PrefersTemporalNr: true,
        PrefersHdrToneMap: false,
        CleanDenoise: 0.38f,
        CleanDeband: 0.45f,
        PreSrFxaa: true,
        DetailSharpness: 0.34f,
        DetailAntiRinging: 0.85f,
        HudTextProtection: 0.65f,
        SkinProtection: 0.55f,
        RecommendedTargets: ["1080p30 -> 4K60 (SuperRes + Motion Interpolation / Causal Blend)", "30-in-60 duplicate cadence -> Smooth 60fps"],
        GameExamples: ["30fps Console Action Game (1080p30)", "Quality Mode RPG (30fps)", "Open-World Console Title (30fps)"]
    );

    /// <summary>
    /// MaxScale 1.0 means output is never larger than input, and every Prefers flag is false. All
    /// filter strengths are zero except DetailAntiRinging at 0.75. The 3 ms budget is the tightest,
    /// against a frame time of 8.3 ms at 120 fps.
    /// </summary>
    public static ConsoleScenarioCatalogEntry EsportsZeroLatency { get; } = new(
        Id: ConsoleScenario.EsportsZeroLatency,
        WireId: "esportsZeroLatency",
        LocalizationKey: "video_enhancement.scenario.esports_zero_latency",
        MappedPresetIndex: 4,
        TargetFps: 120.0,
        GpuBudgetMs: 3.0,
        MaxTargetOutputBounds: new ScenarioExtent(3840, 2160),
        MaxScale: 1.0,
        PrefersSuperRes: false,
        PrefersFrameGen: false,
        PrefersTemporalNr: false,
        PrefersHdrToneMap: false,
        CleanDenoise: 0.0f,
        CleanDeband: 0.0f,
        PreSrFxaa: false,
        DetailSharpness: 0.0f,
        DetailAntiRinging: 0.75f,
        HudTextProtection: 0.0f,
        SkinProtection: 0.0f,
        RecommendedTargets: ["4K60 SDR -> Native 4K60 Pass-Through (0 added latency frames)", "1080p120 SDR -> Native 1080p120 Pass-Through (0 added latency frames)"],
        GameExamples: ["Competitive Fighting (4K60)", "Battle Royale / Tactical Shooter (1080p120)", "Platform Fighter (60fps)"]
    );

    /// <summary>
    /// Shares preset index 1 and every filter strength with HandheldClarity. It differs in its
    /// 3840x2160 bounds, which fit 1920x1080 at 2x, and in being the only entry that prefers HDR
    /// tone mapping.
    /// </summary>
    public static ConsoleScenarioCatalogEntry CinemaHdr { get; } = new(
        Id: ConsoleScenario.CinemaHdr,
        WireId: "cinemaHdr",
        LocalizationKey: "video_enhancement.scenario.cinema_hdr",
        MappedPresetIndex: 1,
        TargetFps: 60.0,
        GpuBudgetMs: 8.0,
        MaxTargetOutputBounds: new ScenarioExtent(3840, 2160),
        MaxScale: 2.0,
        PrefersSuperRes: true,
        PrefersFrameGen: false,
        PrefersTemporalNr: true,
        PrefersHdrToneMap: true,
        CleanDenoise: 0.0f,
        CleanDeband: 0.18f,
        PreSrFxaa: false,
        DetailSharpness: 0.42f,
        DetailAntiRinging: 0.82f,
        HudTextProtection: 0.60f,
        SkinProtection: 0.35f,
        RecommendedTargets: ["1080p24 HDR -> 4K24 (ToneMap + SuperRes + Temporal NR)", "4K60 HDR -> 4K60 Tone-Mapped Clean (Fail-closed if tone-map unavailable)"],
        GameExamples: ["Action Adventure (HDR)", "Sci-Fi RPG (HDR)", "UHD Blu-ray / 24p Cinema Playback"]
    );

    /// <summary>
    /// Static initializers run in textual order, so this list must stay below the four entries. If
    /// it were declared above them, it would capture null references.
    /// </summary>
    public static IReadOnlyList<ConsoleScenarioCatalogEntry> All { get; } =
    [
        HandheldClarity, ConsoleSmooth60, EsportsZeroLatency, CinemaHdr
    ];
}

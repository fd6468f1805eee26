using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// One scenario profile: mapped preset, frame/GPU budgets, output bounds, filter strengths,
/// recommended targets and game examples.
/// </summary>
public sealed record ConsoleScenarioCatalogEntry(
    ConsoleScenario Id,
    string WireId,
    string LocalizationKey,
    int MappedPresetIndex,
    double TargetFps,
    double GpuBudgetMs,
    ScenarioExtent MaxTargetOutputBounds,
    double MaxScale,
    bool PrefersSuperRes,
    bool PrefersFrameGen,
    bool PrefersTemporalNr,
    bool PrefersHdrToneMap,
    float CleanDenoise,
    float CleanDeband,
    bool PreSrFxaa,
    float DetailSharpness,
    float DetailAntiRinging,
    float HudTextProtection,
    float SkinProtection,
    IReadOnlyList<string> RecommendedTargets,
    IReadOnlyList<string> GameExamples);

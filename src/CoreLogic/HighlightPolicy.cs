/*
 * Holds the tunable thresholds, weights, time windows and per-preset rules for highlight detection
 * as an immutable record, and turns a JSON string into a policy. ParseRemoteOrDefault is the entry
 * path. TryParse deserializes with camelCase names and turns serializer failures into null.
 * IsWithinSafeBounds then range-checks every field, and any failure yields the shared Default
 * instance instead of a partial merge. Rule looks up a preset's rule by its raw name and falls
 * back to fixed values when the rule is missing.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace SelvoNor.CoreLogic;

public sealed record HighlightPolicy
{
    /// <summary>
    /// Every property is JsonRequired, so JSON missing any one of them makes deserialization throw
    /// and TryParse return null. The initializers only take effect for instances made with new(),
    /// such as Default.
    /// </summary>
    [JsonRequired] public string Version { get; init; } = "hl-policy-2";
    [JsonRequired] public double AudioSilenceDb { get; init; } = -50.0;
    [JsonRequired] public int AudioBaselineWindowSec { get; init; } = 60;
    [JsonRequired] public int AudioWarmupSec { get; init; } = 8;
    [JsonRequired] public double AudioMadFloorDb { get; init; } = 1.5;
    [JsonRequired] public double AudioZStart { get; init; } = 1.5;
    [JsonRequired] public double AudioZFull { get; init; } = 5.0;
    [JsonRequired] public int AudioStepLookaheadSec { get; init; } = 20;
    [JsonRequired] public double AudioStepToleranceDb { get; init; } = 3.0;
    [JsonRequired] public double CutThreshold { get; init; } = 0.22;
    [JsonRequired] public double StaticThreshold { get; init; } = 0.004;
    [JsonRequired] public int StaticHoldSec { get; init; } = 3;
    [JsonRequired] public double BlankLumaMax { get; init; } = 0.06;
    [JsonRequired] public double BlankContrastMax { get; init; } = 0.02;
    [JsonRequired] public int MotionBaselineWindowSec { get; init; } = 60;
    [JsonRequired] public int MotionWarmupSec { get; init; } = 8;
    [JsonRequired] public double MotionMadFloor { get; init; } = 0.004;
    [JsonRequired] public double MotionZStart { get; init; } = 1.0;
    [JsonRequired] public double MotionZFull { get; init; } = 4.0;
    [JsonRequired] public double ActionFullMotion { get; init; } = 0.08;
    [JsonRequired] public double AreaCellDelta { get; init; } = 0.05;
    [JsonRequired] public double UiAreaMax { get; init; } = 0.06;
    [JsonRequired] public double UiMotionMax { get; init; } = 0.02;
    [JsonRequired] public double UiContrastMin { get; init; } = 0.15;
    [JsonRequired] public int UiHoldSec { get; init; } = 4;
    [JsonRequired] public double TransientMadFloorDb { get; init; } = 1.5;
    [JsonRequired] public double TransientZStart { get; init; } = 2.0;
    [JsonRequired] public double TransientZFull { get; init; } = 6.0;
    [JsonRequired] public double TransientGain { get; init; } = 0.8;
    [JsonRequired] public double WeightAudio { get; init; } = 0.5;
    [JsonRequired] public double WeightMotion { get; init; } = 0.3;
    [JsonRequired] public double WeightAction { get; init; } = 0.2;
    [JsonRequired] public double SyncBonus { get; init; } = 0.25;
    [JsonRequired] public double SemanticBonus { get; init; } = 0.35;
    [JsonRequired] public int SmoothRadiusSec { get; init; } = 1;
    /// <summary>
    /// The default map compares keys ordinally. A deserialized map comes straight from the JSON,
    /// and IsWithinSafeBounds checks it for every name in HighlightPresetNames.All.
    /// </summary>
    [JsonRequired] public IReadOnlyDictionary<string, HighlightPresetRule> Presets { get; init; } =
        new Dictionary<string, HighlightPresetRule>(StringComparer.Ordinal)
        {
            ["few"] = new HighlightPresetRule(0.45, 4.0),
            ["balanced"] = new HighlightPresetRule(0.35, 8.0),
            ["many"] = new HighlightPresetRule(0.25, 14.0),
        };
    [JsonRequired] public int MinEvents { get; init; } = 3;
    [JsonRequired] public int MinPeakSeparationSec { get; init; } = 20;
    [JsonRequired] public int PreRollMinSec { get; init; } = 8;
    [JsonRequired] public int PreRollMaxSec { get; init; } = 20;
    [JsonRequired] public int PostRollMinSec { get; init; } = 4;
    [JsonRequired] public int PostRollMaxSec { get; init; } = 10;
    [JsonRequired] public double ExtendRatio { get; init; } = 0.5;
    [JsonRequired] public int MergeGapSec { get; init; } = 3;
    [JsonRequired] public int MaxEventSec { get; init; } = 45;
    [JsonRequired] public int ManualPreRollSec { get; init; } = 12;
    [JsonRequired] public int ManualPostRollSec { get; init; } = 4;
    [JsonRequired] public int RollingLookaheadSec { get; init; } = 8;
    [JsonRequired] public int RollingFinalizeSec { get; init; } = 11;
    [JsonRequired] public int RollingHistorySec { get; init; } = 150;

    /// <summary>
    /// Looks up by the preset's raw name string. A null map, a missing key or a null value falls
    /// back to a new rule with the balanced numbers, so callers always get a non-null rule.
    /// </summary>
    public HighlightPresetRule Rule(HighlightPreset preset)
    {
        if (Presets is not null &&
            Presets.TryGetValue(HighlightPresetNames.RawValue(preset), out var rule) &&
            rule is not null)
        {
            return rule;
        }
        return new HighlightPresetRule(0.35, 8.0); // same as "balanced"
    }

    /// <summary>
    /// Returns null instead of throwing for malformed JSON, missing required properties,
    /// unsupported types or a null argument, since ArgumentNullException derives from
    /// ArgumentException. A JSON literal null also deserializes to null.
    /// </summary>
    public static HighlightPolicy? TryParse(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<HighlightPolicy>(json, JsonOptions);
        }
        catch (JsonException) { return null; }
        catch (NotSupportedException) { return null; }
        catch (ArgumentException) { return null; }
    }

    public static HighlightPolicy ParseRemoteOrDefault(string json)
    {
        // Null or empty input skips parsing entirely.
        if (string.IsNullOrEmpty(json)) return Default;
        var parsed = TryParse(json);
        // A policy that parses but breaks any bound is discarded whole, and none of its fields are
        // kept.
        if (parsed is null || !parsed.IsWithinSafeBounds) return Default;
        return parsed;
    }

    // 緩和は可 ・ 悪魔的値だけ棄却。
    [JsonIgnore]
    public bool IsWithinSafeBounds
    {
        get
        {
            // IsFinite runs first, so NaN and infinities are rejected before the range
            // comparisons.
            static bool Unit(double v) => double.IsFinite(v) && v >= 0 && v <= 1;
            static bool In(int v, int lo, int hi) => v >= lo && v <= hi;

            // Length is counted in text elements, so a character built from several code units,
            // such as an emoji with modifiers, counts once toward the limit of 64.
            if (string.IsNullOrEmpty(Version) || new System.Globalization.StringInfo(Version).LengthInTextElements > 64) return false;

            if (!double.IsFinite(AudioSilenceDb) || AudioSilenceDb < -90 || AudioSilenceDb > -20) return false;
            if (!In(AudioBaselineWindowSec, 10, 600) || !In(MotionBaselineWindowSec, 10, 600)) return false;
            if (!In(AudioWarmupSec, 1, 60) || !In(MotionWarmupSec, 1, 60)) return false;
            if (!double.IsFinite(AudioMadFloorDb) || AudioMadFloorDb < 0.1 || AudioMadFloorDb > 20) return false;
            // Each z pair must have Full strictly above Start, which keeps the span between them
            // positive. The defaults 1.5 and 5.0 pass, while 5.0 and 5.0 fail.
            if (!double.IsFinite(AudioZStart) || !double.IsFinite(AudioZFull) ||
                AudioZStart < 0 || AudioZFull <= AudioZStart || AudioZFull > 50) return false;
            if (!double.IsFinite(MotionZStart) || !double.IsFinite(MotionZFull) ||
                MotionZStart < 0 || MotionZFull <= MotionZStart || MotionZFull > 50) return false;

            if (!Unit(CutThreshold) || !Unit(StaticThreshold) ||
                !Unit(BlankLumaMax) || !Unit(BlankContrastMax)) return false;
            // The negated greater-than form means a NaN in either value would also fail.
            if (!(CutThreshold > StaticThreshold)) return false;
            if (!double.IsFinite(MotionMadFloor) || MotionMadFloor <= 0 || MotionMadFloor > 1) return false;
            if (!double.IsFinite(ActionFullMotion) || ActionFullMotion <= 0 || ActionFullMotion > 1) return false;
            // Each weight, bonus and the extend ratio is bounded to [0,1] on its own. Their sum is
            // not checked, though the default weights 0.5, 0.3 and 0.2 total 1.
            if (!Unit(WeightAudio) || !Unit(WeightMotion) || !Unit(WeightAction) ||
                !Unit(SyncBonus) || !Unit(SemanticBonus) || !Unit(ExtendRatio)) return false;

            if (!In(AudioStepLookaheadSec, 0, 120) ||
                !double.IsFinite(AudioStepToleranceDb) || AudioStepToleranceDb < 0 || AudioStepToleranceDb > 40) return false;
            if (!In(StaticHoldSec, 1, 30) || !In(SmoothRadiusSec, 0, 5)) return false;
            if (!In(MinEvents, 0, 20) || !In(MinPeakSeparationSec, 5, 300)) return false;
            // Min and max rolls must form an ordered range. The defaults 8 and 20 pass, while a
            // min of 25 with a max of 20 fails.
            if (PreRollMinSec < 0 || PreRollMaxSec < PreRollMinSec || PreRollMaxSec > 120) return false;
            if (PostRollMinSec < 0 || PostRollMaxSec < PostRollMinSec || PostRollMaxSec > 120) return false;
            if (!In(MergeGapSec, 0, 60) || !In(MaxEventSec, 5, 300)) return false;
            if (!In(ManualPreRollSec, 0, 120) || !In(ManualPostRollSec, 0, 120)) return false;

            // AreaCellDelta must be strictly positive as well as within [0,1].
            if (!Unit(AreaCellDelta) || AreaCellDelta <= 0 ||
                !Unit(UiAreaMax) || !Unit(UiMotionMax) || !Unit(UiContrastMin)) return false;
            if (!In(UiHoldSec, 1, 60)) return false;

            if (!double.IsFinite(TransientMadFloorDb) || TransientMadFloorDb < 0.1 || TransientMadFloorDb > 20) return false;
            if (!double.IsFinite(TransientZStart) || !double.IsFinite(TransientZFull) ||
                TransientZStart < 0 || TransientZFull <= TransientZStart || TransientZFull > 50 ||
                !Unit(TransientGain)) return false;

            if (!In(RollingLookaheadSec, 0, 60) || !In(RollingFinalizeSec, 1, 120) ||
                !In(RollingHistorySec, 60, 3600)) return false;

            // Extra keys beyond the known preset names are allowed. Each known name must exist
            // with a score floor in [0,1] and a per-hour value in (0,120].
            if (Presets is null) return false;
            foreach (var preset in HighlightPresetNames.All)
            {
                var key = HighlightPresetNames.RawValue(preset);
                if (!Presets.TryGetValue(key, out var rule) || rule is null) return false;
                if (!Unit(rule.ScoreFloor) ||
                    !double.IsFinite(rule.PerHour) || rule.PerHour <= 0 || rule.PerHour > 120) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Built once from the initializers, so every fallback from ParseRemoteOrDefault returns this
    /// same instance.
    /// </summary>
    public static HighlightPolicy Default { get; } = new();
    /// <summary>
    /// The camelCase policy maps properties to keys such as audioSilenceDb. Name matching stays
    /// case-sensitive because no case-insensitive option is set.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
}

/*
 * Holds tuning settings for the highlight inbox and one user's keep/delete counts per detection
 * reason. Default supplies the built-in settings, and IsWithinSafeBounds checks the ranges of any
 * policy. HighlightPreferenceProfile starts from Empty and grows one decision at a time through
 * Recording. Each call returns a new profile with a copied dictionary and leaves the earlier
 * profile unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

public sealed record HighlightInboxPolicy(
    string Version,
    int MinDecisions,
    double PriorStrength,
    double PreferenceGain,
    double MaxAdjust,
    double FeaturedFloor,
    double FeaturedPerHour,
    int FeaturedMin,
    IReadOnlyList<string> ReasonPriority)
{
    public static HighlightInboxPolicy Default { get; } = new(
        Version: "hl-inbox-1",
        MinDecisions: 8,
        PriorStrength: 4,
        PreferenceGain: 0.6,
        MaxAdjust: 0.2,
        FeaturedFloor: 0.5,
        FeaturedPerHour: 4,
        FeaturedMin: 3,
        ReasonPriority: new[]
        {
            "manual",
            "audio_visual_sync",
            "sustained_action",
            "audio_spike",
            "motion_spike",
            "text_evidence",
        });

    /// <summary>
    /// Every numeric field must be finite and inside a fixed range; NaN fails each comparison.
    /// Default passes: MinDecisions 8 ≥ 1, MaxAdjust 0.2 ≤ 0.5, FeaturedPerHour 4 in (0, 60].
    /// Version is not checked, and ReasonPriority only needs one entry.
    /// </summary>
    public bool IsWithinSafeBounds => MinDecisions >= 1
        && double.IsFinite(PriorStrength) && PriorStrength >= 0 && PriorStrength <= 100
        && double.IsFinite(PreferenceGain) && PreferenceGain >= 0 && PreferenceGain <= 2
        && double.IsFinite(MaxAdjust) && MaxAdjust >= 0 && MaxAdjust <= 0.5
        && double.IsFinite(FeaturedFloor) && FeaturedFloor >= 0 && FeaturedFloor <= 1
        && double.IsFinite(FeaturedPerHour) && FeaturedPerHour is > 0 and <= 60
        && FeaturedMin is >= 1 and <= 20
        && ReasonPriority.Count > 0;
}

/// <summary>Observed keep/delete outcomes for one concrete detection reason.</summary>
public readonly record struct HighlightReasonDecisions(
    int Kept = 0,
    int Deleted = 0);

/// <summary>
/// Immutable account of one user's kept/deleted decisions, keyed by detection reason.
/// </summary>
public sealed record HighlightPreferenceProfile(
    int V,
    IReadOnlyDictionary<string, HighlightReasonDecisions> Reasons)
{
    /// <summary>
    /// The starting profile, version 1 with no reasons; Recording copies this dictionary instead of
    /// writing to it.
    /// </summary>
    public static HighlightPreferenceProfile Empty { get; } = new(
        1, new Dictionary<string, HighlightReasonDecisions>(StringComparer.Ordinal));

    public HighlightPreferenceProfile Recording(string primaryReason, bool kept)
    {
        // Manual highlights are never counted, so the same instance comes back unchanged.
        if (primaryReason == "manual")
            return this;

        // The copy always uses ordinal comparison, whatever comparer the incoming Reasons used.
        var next = new Dictionary<string, HighlightReasonDecisions>(Reasons, StringComparer.Ordinal);
        // A reason seen for the first time yields default counts (0 kept, 0 deleted), so its first
        // decision becomes 1.
        next.TryGetValue(primaryReason, out HighlightReasonDecisions observed);
        next[primaryReason] = kept
            ? observed with { Kept = observed.Kept + 1 }
            : observed with { Deleted = observed.Deleted + 1 };
        return this with { Reasons = next };
    }

    /// <summary>Every kept or deleted decision across all reasons.</summary>
    public int TotalDecisions => Reasons.Values.Sum(
        observed => Math.Max(0, observed.Kept) + Math.Max(0, observed.Deleted));
}

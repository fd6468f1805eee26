/*
 * Ranks highlight moments into one ordered list split into Featured and More tiers. Rank takes
 * each moment's primary reason from PrimaryReason and clamps its score into [0,1]. It then scales
 * that score by a per-reason multiplier that Multipliers derives from kept and deleted counts.
 * Manual moments are sorted by start, and the others by adjusted score. A duration-based target, a
 * score floor and a minimum-count top-up decide how many of the scored entries become Featured,
 * and manual entries always come first in the output.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Deterministic ranker used by the candidate inbox: the same moments and
/// decision history produce the same order and multipliers.
/// </summary>
public static class HighlightInboxRanking
{
    public const string ManualReason = "manual";
    public const string OtherReason = "other";

    /// <summary>
    /// Canonical lowercase wire name for a tier.
    /// </summary>
    public static string TierWireName(HighlightInboxTier tier)
    {
        return tier == HighlightInboxTier.Featured ? "featured" : "more";
    }

    /// <summary>
    /// Primary reason = highest-priority reason in policy order, else "other".
    /// "manual" wins if it is among the moment's reasons.
    /// </summary>
    public static string PrimaryReason(HighlightMoment moment, HighlightInboxPolicy? policy = null)
    {
        policy ??= HighlightInboxPolicy.Default;
        // Manual is checked before the policy order, so it wins wherever it sits in
        // ReasonPriority.
        if (moment.Kind == ManualReason || moment.Reasons.Contains(ManualReason))
        {
            return ManualReason;
        }

        foreach (var reason in policy.ReasonPriority)
        {
            if (reason != ManualReason && moment.Reasons.Contains(reason))
            {
                return reason;
            }
        }

        // Reached when no listed reason matches, including when Reasons is empty.
        return OtherReason;
    }

    /// <summary>Laplace-smoothed, clamped, learned score multipliers per reason.</summary>
    public static IReadOnlyDictionary<string, double> Multipliers(
        HighlightPreferenceProfile profile,
        HighlightInboxPolicy? policy = null)
    {
        policy ??= HighlightInboxPolicy.Default;
        var result = new Dictionary<string, double>(StringComparer.Ordinal);

        int keptTotal = 0;
        int deletedTotal = 0;
        // Totals skip manual, and negative counts count as zero.
        foreach (var (reason, d) in profile.Reasons)
        {
            if (reason == ManualReason)
            {
                continue;
            }

            keptTotal += Math.Max(0, d.Kept);
            deletedTotal += Math.Max(0, d.Deleted);
        }

        var decisions = keptTotal + deletedTotal;
        // An empty result also makes Rank report Personalized as false.
        if (decisions < policy.MinDecisions)
        {
            return result; // insufficient evidence -> neutral multiplier 1.0
        }

        // This is the smoothed global keep rate: 6 kept and 2 deleted give 7/10 = 0.7.
        var globalRate = (keptTotal + 1.0) / (decisions + 2.0);
        foreach (var (reason, d) in profile.Reasons)
        {
            if (reason == ManualReason)
            {
                continue;
            }

            double kept = Math.Max(0, d.Kept);
            double n = kept + Math.Max(0, d.Deleted);
            // PriorStrength acts as pseudo-decisions at the global rate. With prior 4, global 0.7
            // and a reason with 0 kept and 4 deleted, this gives 2.8/8 = 0.35, and with gain 1 raw
            // is 0.65.
            var posterior = (kept + policy.PriorStrength * globalRate) / (n + policy.PriorStrength);
            var raw = 1.0 + policy.PreferenceGain * (posterior - globalRate);
            // Clamps into [1 - MaxAdjust, 1 + MaxAdjust], so 0.65 with MaxAdjust 0.25 becomes
            // 0.75. Reasons that no moment uses still get entries.
            result[reason] = Math.Min(1.0 + policy.MaxAdjust, Math.Max(1.0 - policy.MaxAdjust, raw));
        }

        return result;
    }

    public static HighlightInboxRankingResult Rank(
        IReadOnlyList<HighlightMoment> moments,
        double durationSec,
        HighlightPreferenceProfile? profile = null,
        HighlightInboxPolicy? policy = null)
    {
        profile ??= HighlightPreferenceProfile.Empty;
        policy ??= HighlightInboxPolicy.Default;
        var multipliers = Multipliers(profile, policy);

        var manual = new List<Entry>();
        var auto = new List<Entry>();
        foreach (var moment in moments)
        {
            var primary = PrimaryReason(moment, policy);
            if (primary == ManualReason)
            {
                // Manual fast-adds are ALWAYS Featured and bypass every cap.
                manual.Add(new Entry(moment, primary, 1.0, IsManual: true));
                continue;
            }

            // Non-finite scores become 0. The result after the multiplier is clamped again, so a
            // boost cannot push it past 1.
            var score = double.IsFinite(moment.Score) ? Math.Min(1.0, Math.Max(0.0, moment.Score)) : 0.0;
            // A reason with no learned entry, such as "other" unless the profile holds it, keeps a
            // multiplier of 1.0.
            var multiplier = multipliers.TryGetValue(primary, out var learned) ? learned : 1.0;
            var adjusted = Math.Min(1.0, Math.Max(0.0, score * multiplier));
            auto.Add(new Entry(moment, primary, adjusted, IsManual: false));
        }

        // Orders by start, then by ordinal id, so equal starts still sort the same way on every
        // run.
        manual.Sort((a, b) =>
        {
            var byStart = a.Start.CompareTo(b.Start);
            return byStart != 0 ? byStart : string.CompareOrdinal(a.Moment.Id, b.Moment.Id);
        });

        auto.Sort((a, b) =>
        {
            // Sorts by descending adjusted score; ties go to the earlier start, then to the
            // ordinal id.
            var byScore = b.Adjusted.CompareTo(a.Adjusted);
            if (byScore != 0)
            {
                return byScore;
            }

            var byStart = a.Start.CompareTo(b.Start);
            return byStart != 0 ? byStart : string.CompareOrdinal(a.Moment.Id, b.Moment.Id);
        });

        // Featured cap: walk the score-sorted list, take while Adjusted >= FeaturedFloor
        // and the count is below the duration-based target.
        var hours = double.IsFinite(durationSec) && durationSec > 0 ? durationSec / 3600.0 : 0.0;
        // For example, 5400 s gives 1.5 h, and at 4 per hour the target is ceil(6) = 6 if that
        // exceeds FeaturedMin. A zero or non-finite duration leaves the target at FeaturedMin.
        var target = Math.Max(policy.FeaturedMin, (int)Math.Ceiling(policy.FeaturedPerHour * hours));
        var featuredCount = 0;
        for (var i = 0; i < auto.Count; i++)
        {
            var entry = auto[i];
            if (featuredCount >= target)
            {
                break;
            }

            // The list is sorted descending, so the first entry below the floor ends the walk.
            if (entry.Adjusted < policy.FeaturedFloor)
            {
                break;
            }

            featuredCount++;
        }

        // Top up so at least FeaturedMin items (manual included) are featured.
        var shortfall = policy.FeaturedMin - manual.Count - featuredCount;
        if (shortfall > 0)
        {
            // The top-up ignores the floor and takes the next-best entries, capped at auto.Count.
            // With FeaturedMin 3, one manual entry and none featured, two are added.
            featuredCount = Math.Min(auto.Count, featuredCount + shortfall);
        }

        // Rank is assigned from items.Count, giving contiguous 0-based positions with manual
        // entries first.
        var items = new List<HighlightInboxRankedItem>(manual.Count + auto.Count);
        foreach (var entry in manual)
        {
            items.Add(new HighlightInboxRankedItem(
                entry.Moment.Id, items.Count, HighlightInboxTier.Featured, entry.Reason, entry.Adjusted));
        }

        for (var i = 0; i < auto.Count; i++)
        {
            var entry = auto[i];
            items.Add(new HighlightInboxRankedItem(
                entry.Moment.Id,
                items.Count,
                i < featuredCount ? HighlightInboxTier.Featured : HighlightInboxTier.More,
                entry.Reason,
                entry.Adjusted));
        }

        // Personalized is true only when at least one learned multiplier exists.
        return new HighlightInboxRankingResult(policy.Version, multipliers.Count > 0, multipliers, items);
    }

    private sealed record Entry(
        HighlightMoment Moment,
        string Reason,
        double Adjusted,
        bool IsManual)
    {
        /// <summary>
        /// A non-finite start sorts as 0.
        /// </summary>
        public double Start => double.IsFinite(Moment.Start) ? Moment.Start : 0.0;
    }
}

/// <summary>
/// Multipliers is the dictionary Rank consulted, and it is empty when the result is not
/// personalized.
/// </summary>
public sealed record HighlightInboxRankingResult(
    string PolicyVersion,
    bool Personalized,
    IReadOnlyDictionary<string, double> Multipliers,
    IReadOnlyList<HighlightInboxRankedItem> Items);

/// <summary>
/// Rank is the 0-based position in Items, and manual entries carry an AdjustedScore of 1.0.
/// </summary>
public sealed record HighlightInboxRankedItem(
    string Id,
    int Rank,
    HighlightInboxTier Tier,
    string PrimaryReason,
    double AdjustedScore);

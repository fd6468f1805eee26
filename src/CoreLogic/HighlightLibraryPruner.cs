using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>One planned removal: the item and why it's being cut.</summary>
public sealed record HighlightLibraryRemoval(string Id, string Reason);

/// <summary>
/// Retention/budget planner for the highlight library. Given the entries,
/// returns the removals needed to satisfy the policy. Kept items are never
/// touched; only unkept entries are eligible.
/// </summary>
public static class HighlightLibraryPruner
{
    /// <summary>
    /// Expired items come first, in oldest-first order, then budget cuts in that same order; no id
    /// appears twice.
    /// </summary>
    public static IReadOnlyList<HighlightLibraryRemoval> Plan(
        IEnumerable<HighlightLibraryItem> items,
        HighlightLibraryPolicy? policy = null)
    {
        policy ??= HighlightLibraryPolicy.Default;

        var candidates = items.Where(item => !item.Kept).ToList();
        candidates.Sort((left, right) =>
        {
            // A NaN or infinite age counts as zero days, so it sorts as newest and never expires.
            var leftAge = EffectiveAge(left);
            var rightAge = EffectiveAge(right);
            if (leftAge == rightAge)
            {
                // Equal ages fall back to ordinal id order, so the plan is the same for any input
                // order.
                return string.CompareOrdinal(left.Id, right.Id);
            }

            // Oldest first: largest age leads, so expiry and later budget
            // eviction both work from the same ordering.
            return rightAge.CompareTo(leftAge);
        });

        var removals = new List<HighlightLibraryRemoval>();
        var surviving = new List<HighlightLibraryItem>();

        foreach (var item in candidates)
        {
            // The check is strict: an item exactly at UnkeptMaxAgeDays survives expiry.
            if (EffectiveAge(item) > policy.UnkeptMaxAgeDays)
            {
                removals.Add(new HighlightLibraryRemoval(item.Id, "expired"));
            }
            else
            {
                surviving.Add(item);
            }
        }

        // Negative sizes count as zero, so a corrupt size can never shrink the total and spare
        // other items.
        long total = 0;
        foreach (var item in surviving)
        {
            total += Math.Max(0L, item.Bytes);
        }

        foreach (var item in surviving)
        {
            // Oldest survivors go first until the total fits. With a budget of 100 and sizes 60,
            // 50, 30 (oldest first), only the 60 is cut.
            if (total <= policy.UnkeptBudgetBytes)
            {
                break;
            }

            removals.Add(new HighlightLibraryRemoval(item.Id, "over_budget"));
            total -= Math.Max(0L, item.Bytes);
        }

        return removals;
    }

    internal static double EffectiveAge(HighlightLibraryItem item) =>
        double.IsFinite(item.AgeDays) ? item.AgeDays : 0;
}

namespace SelvoNor.CoreLogic;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One structured reel edit op. A malformed op yields
/// <see cref="HighlightReelEditResult.Violations"/> <c>["bad_edit"]</c>.
/// </summary>
public sealed record HighlightReelEdit(
    string Op,
    int? From = null,
    int? To = null,
    int? Index = null,
    string? EventId = null,
    string? Value = null);

/// <summary>Updated plan + the violation codes the edit produced.</summary>
public sealed record HighlightReelEditResult(
    HighlightReelPlan Plan,
    IReadOnlyList<string> Violations);

/// <summary>
/// Applies structured edits (move, remove, add, replace, aspect, outro) to a reel plan.
/// </summary>
public static class HighlightReelEditor
{
    /// <summary>
    /// Applies the edit to a copy of the clips, rebuilds the plan and ALWAYS
    /// re-validates it, returning the new plan with its violations (empty = consistent).
    /// </summary>
    public static HighlightReelEditResult Apply(
        HighlightReelEdit edit,
        HighlightReelPlan plan,
        IReadOnlyList<HighlightMoment> events,
        IReadOnlyList<HighlightSecondRecord> records,
        HighlightReelPolicy? policy = null)
    {
        policy ??= HighlightReelPolicy.Default;
        // Malformed edits return the unchanged plan, so the caller keeps the last consistent
        // state.
        var bad = new HighlightReelEditResult(plan, new[] { "bad_edit" });
        // Edits work on a copy, so the clip list of the input plan is never changed.
        var clips = (plan.Clips ?? Array.Empty<HighlightReelClip>()).ToList();
        int count = clips.Count;

        HighlightReelPlan ApplyPlan;
        switch (edit.Op)
        {
            case "move":
                // Both indices are checked before anything moves.
                if (!FromIdx(edit.From, count) || !FromIdx(edit.To, count))
                {
                    return bad;
                }

                // Take the clip before removing it; Insert then uses To as an index into the
                // shortened list.
                var moved = clips[edit.From!.Value];
                clips.RemoveAt(edit.From.Value);
                clips.Insert(edit.To!.Value, moved);
                ApplyPlan = plan with { Clips = clips };
                break;

            case "remove":
                // Removing the only clip is refused, so a plan cannot be edited into having no
                // clips.
                if (!FromIdx(edit.Index, count) || count <= 1)
                {
                    return bad;
                }

                clips.RemoveAt(edit.Index!.Value);
                ApplyPlan = plan with { Clips = clips };
                break;

            case "add":
            {
                var target = ById(edit.EventId, events);
                if (target is null
                    || clips.Any(c => c.EventId == target.Id)
                    || !(target.End - target.Start >= 1.0)) // NaN-safe (NaN fails ≥)
                {
                    return bad;
                }

                // Inserted just before the last clip (index 0 when empty).
                clips.Insert(Math.Max(0, count - 1),
                    HighlightReelPlanner.CoreClip(target, records, policy));
                ApplyPlan = plan with { Clips = clips };
                break;
            }

            case "replace":
            {
                // Event resolve → index range → duration guard → duplicate scan.
                var target = ById(edit.EventId, events);
                if (!FromIdx(edit.Index, count) || target is null
                    || !(target.End - target.Start >= 1.0))
                {
                    return bad;
                }

                int i = edit.Index!.Value;
                // The slot being replaced is skipped, so an event can replace its own clip.
                for (int j = 0; j < count; j++)
                {
                    if (j != i && clips[j].EventId == target.Id)
                    {
                        return bad;
                    }
                }

                clips[i] = HighlightReelPlanner.CoreClip(target, records, policy);
                ApplyPlan = plan with { Clips = clips };
                break;
            }

            case "aspect":
                if (edit.Value is null || !HighlightReelValidator.Aspects.Contains(edit.Value))
                {
                    return bad;
                }

                ApplyPlan = plan with { Aspect = edit.Value };
                break;

            case "outro":
                if (edit.Value is null || !HighlightReelValidator.Outros.Contains(edit.Value))
                {
                    return bad;
                }

                ApplyPlan = plan with { Outro = edit.Value };
                break;

            default:
                return bad;
        }

        // Even an accepted edit can leave the plan invalid, such as too_long_total after an add,
        // so the result carries fresh violations.
        return new HighlightReelEditResult(
            ApplyPlan,
            HighlightReelValidator.Violations(ApplyPlan, events, policy));
    }

    private static HighlightMoment? ById(string? id, IReadOnlyList<HighlightMoment> events)
        => id is null ? null : events.FirstOrDefault(e => e.Id == id);

    /// <summary>
    /// True when <paramref name="value"/> is present and a valid clip index
    /// (<c>0 ≤ i &lt; count</c>).
    /// </summary>
    private static bool FromIdx(int? value, int count)
        => value is { } i && i >= 0 && i < count;
}

/*
 * Checks a reel plan in one pass and collects every problem as a string code instead of stopping
 * at the first. Plan-level fields are compared with fixed ordinal sets and with the policy limits.
 * Each clip is then matched to its source event by id, and the valid clip durations are summed for
 * the final total check. HighlightReelEditor.Apply runs this after every accepted edit and reuses
 * Aspects and Outros to screen its aspect and outro ops.
 */
namespace SelvoNor.CoreLogic;

using System;
using System.Collections.Generic;

/// <summary>
/// Validates a highlight reel plan against the source events. Returns every violation
/// code found (empty = valid):
///   version | director | aspect | outro | title_too_long | max_duration | no_clips |
///   too_many_clips | non_finite:&lt;id&gt; | duplicate_event:&lt;id&gt; | bad_pace:&lt;id&gt; |
///   caption_too_long:&lt;id&gt; | too_short:&lt;id&gt; | bad_crop:&lt;id&gt; | unknown_event:&lt;id&gt; |
///   seg_mismatch:&lt;id&gt; | out_of_event:&lt;id&gt; | too_long_total
/// </summary>
public static class HighlightReelValidator
{
    /// <summary>
    /// Ordinal comparison makes the match case-sensitive, so "Cloud" is rejected.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> Directors = new(StringComparer.Ordinal)
    {
        "rule", "on_device", "cloud",
    };

    /// <summary>
    /// Internal so that the editor can refuse an aspect edit before any plan is rebuilt.
    /// </summary>
    internal static readonly System.Collections.Generic.HashSet<string> Aspects = new(StringComparer.Ordinal)
    {
        "16:9", "9:16",
    };

    internal static readonly System.Collections.Generic.HashSet<string> Outros = new(StringComparer.Ordinal)
    {
        "brand", "none",
    };

    private static readonly System.Collections.Generic.HashSet<string> Paces = new(StringComparer.Ordinal)
    {
        "normal", "fast", "slow",
    };

    /// <summary>
    /// Duration boundaries are compared with a <c>1e-6</c> epsilon. Clips with
    /// non-finite times are reported and otherwise skipped.
    /// </summary>
    public static IReadOnlyList<string> Violations(
        HighlightReelPlan plan,
        IReadOnlyList<HighlightMoment> events,
        HighlightReelPolicy? policy = null)
    {
        policy ??= HighlightReelPolicy.Default;
        var v = new List<string>();
        if (plan.V is not (1 or 2))
        {
            v.Add("version");
        }

        // A null director becomes "", which is in no set and so is reported.
        if (!Directors.Contains(plan.Director ?? ""))
        {
            v.Add("director");
        }

        if (!Aspects.Contains(plan.Aspect ?? ""))
        {
            v.Add("aspect");
        }

        if (!Outros.Contains(plan.Outro ?? ""))
        {
            v.Add("outro");
        }

        if (HighlightReelMath.TextLength(plan.Title) > policy.TitleMaxChars)
        {
            v.Add("title_too_long");
        }

        // NaN fails IsFinite and is caught here before any comparison.
        if (!double.IsFinite(plan.MaxDurationSec)
            || plan.MaxDurationSec <= 0
            || plan.MaxDurationSec > policy.ReelMaxSec + 1e-6)
        {
            v.Add("max_duration");
        }

        var clips = plan.Clips ?? Array.Empty<HighlightReelClip>();
        if (clips.Count == 0)
        {
            v.Add("no_clips");
        }

        if (clips.Count > policy.ReelMaxClips)
        {
            v.Add("too_many_clips");
        }

        var byId = new Dictionary<string, HighlightMoment>(StringComparer.Ordinal);
        foreach (var e in events)
        {
            // TryAdd keeps the first event for a repeated id and ignores the rest.
            byId.TryAdd(e.Id, e);
        }

        var seen = new HashSet<string>(StringComparer.Ordinal);
        double total = 0;
        foreach (var clip in clips)
        {
            // A null event id becomes "", so two such clips are reported as duplicates and usually
            // as unknown_event: with an empty suffix.
            string u = clip.EventId ?? "";
            if (!double.IsFinite(clip.InSec) || !double.IsFinite(clip.OutSec))
            {
                v.Add($"non_finite:{u}");
                // A non-finite clip gets no further checks and adds nothing to the total.
                continue;
            }

            // Added before the other checks, so a clip with OutSec below InSec lowers the total
            // while still being reported as too_short.
            total += clip.OutSec - clip.InSec;
            if (!seen.Add(u))
            {
                v.Add($"duplicate_event:{u}");
            }

            if (!Paces.Contains(clip.Pace ?? ""))
            {
                v.Add($"bad_pace:{u}");
            }

            if (HighlightReelMath.TextLength(clip.Caption) > policy.CaptionMaxChars)
            {
                v.Add($"caption_too_long:{u}");
            }

            // This is one second less the 1e-6 epsilon: 0.9999995 s passes and 0.99999 s fails.
            if (clip.OutSec - clip.InSec < 0.999999)
            {
                v.Add($"too_short:{u}");
            }

            // Optional per-clip crop fraction is range-checked when present.
            if (clip.CropCx is { } cx && (!double.IsFinite(cx) || cx < 0.0 || cx > 1.0))
            {
                v.Add($"bad_crop:{u}");
            }

            if (!byId.TryGetValue(u, out var ev))
            {
                v.Add($"unknown_event:{u}");
            }
            else
            {
                if (clip.Seg != HighlightMomentSegments.SegmentIndex(ev))
                {
                    v.Add($"seg_mismatch:{u}");
                }

                // The clip must lie inside the event's Start to End range, with a 1e-6 allowance
                // at each end.
                if (clip.InSec < ev.Start - 1e-6 || clip.OutSec > ev.End + 1e-6)
                {
                    v.Add($"out_of_event:{u}");
                }
            }
        }

        // The smaller of the two limits applies. A plan limit of 30 s with a policy limit of 60 s
        // gives 30. A non-finite plan limit falls back to the policy value.
        double cap = Math.Min(
            double.IsFinite(plan.MaxDurationSec) ? plan.MaxDurationSec : policy.ReelMaxSec,
            policy.ReelMaxSec);
        if (total > cap + 1e-6)
        {
            v.Add("too_long_total");
        }

        return v;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

public static class HighlightClipPlanner
{
    /// <summary>The single per-clip cut planner. Output is the Go contract's
    /// clips[] in exactly this order.</summary>
    public static HighlightClipPlanResult Plan(
        IReadOnlyList<HighlightMoment> events,
        IReadOnlyList<HighlightSecondRecord> records,
        IReadOnlyList<HighlightSourceBinding> sources,
        HighlightReelPolicy? policy = null)
    {
        policy ??= HighlightReelPolicy.Default;
        var clips = new List<HighlightClipPlan>();
        var skips = new List<HighlightClipSkip>();
        var indexes = new Dictionary<int, HighlightCutSnapper.Index?>();
        int scored = 0;

        // Ranked order runs manual moments first, so they are placed ahead of scored ones and the
        // per-session budget never holds them back.
        foreach (var ev in HighlightReelMath.Ranked(events))
        {
            if (!double.IsFinite(ev.Start) || !double.IsFinite(ev.End) ||
                !double.IsFinite(ev.Peak) || !(ev.End > ev.Start))
            { skips.Add(new(ev.Id, "outside_source")); continue; }
            int seg = HighlightMomentSegments.SegmentIndex(ev);
            // Only the first binding for a segment is used; other bindings for the same segment
            // are ignored.
            var binding = sources.FirstOrDefault(s => s.Seg == seg);
            if (binding is null || !double.IsFinite(binding.OffsetSec))
            { skips.Add(new(ev.Id, "no_source")); continue; }
            bool manual = HighlightReelMath.IsManual(ev);

            // The edited span is the snapped moment: its ends may step outside
            // the burst to a nearby hard stop, and the snap runs before the
            // budget so the length check sees the span actually delivered.
            // Manual events stay exact.
            double inSec = ev.Start, outSec = ev.End;
            if (!manual)
            {
                if (!indexes.TryGetValue(seg, out var index))
                {
                    index = HighlightCutSnapper.BuildIndex(records, seg);
                    indexes[seg] = index;
                }
                int window = policy.ClipSnapWindowSec;
                inSec = HighlightCutSnapper.Snap(ev.Start, HighlightCutSnapper.Edge.InPoint,
                    ev.Start - window, Math.Max(ev.Start, ev.Peak - policy.PeakGuardBeforeSec),
                    window, policy.ValleyDropDb, index);
                outSec = HighlightCutSnapper.Snap(ev.End, HighlightCutSnapper.Edge.OutPoint,
                    Math.Min(ev.End, ev.Peak + policy.PeakGuardAfterSec), ev.End + window,
                    window, policy.ValleyDropDb, index);
            }

            // Times move to source-relative seconds; with offset 100 and inSec 95 the start clamps
            // to 0 instead of going negative.
            double start = Math.Max(0, inSec - binding.OffsetSec), end = outSec - binding.OffsetSec;
            if (binding.DurationSec is { } shortDuration && double.IsFinite(shortDuration))
                end = Math.Min(end, shortDuration);
            start = HighlightReelMath.Round6(start);
            end = HighlightReelMath.Round6(end);
            // The length check runs after rounding and clamping, so it measures the span that will
            // be cut.
            if (end - start < policy.ClipMinSec)
            { skips.Add(new(ev.Id, "outside_source")); continue; }
            if (!manual)
            {
                // IO-free budget: unusable manual stamps are skipped above.
                if (scored >= policy.ClipMaxPerSession)
                { skips.Add(new(ev.Id, "over_budget")); continue; }
                scored++;
            }
            // clips.Count is the zero-based position of this clip in the output.
            clips.Add(new(ev.Id, seg, start, end, clips.Count, ev.Kind, ev.Category, ev.Score));
        }
        return new(1, policy.Version, clips, skips);
    }
}

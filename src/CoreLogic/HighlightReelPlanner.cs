using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SelvoNor.CoreLogic;

public sealed record HighlightReelPlan(
    string Director,
    double MaxDurationSec,
    IReadOnlyList<HighlightReelClip> Clips,
    string Title = "",
    string Aspect = "16:9",
    string Outro = "brand",
    int V = 2)
{
    public double TotalDurationSec
    {
        get
        {
            double total = 0;
            // Total is the sum of each clip's own span, so gaps or overlaps between clips are not
            // counted.
            foreach (var clip in Clips) total += (clip.OutSec - clip.InSec);
            return total;
        }
    }
}

public static class HighlightMomentSegments
{
    /// <summary>Consensus segment index an event was scored in — read from its
    /// "<seg>-<startIdx>" id prefix. This is NOT a UUID: a session's id is
    /// "<generation-epoch>-<uuid>" and 2+ segments share it. Grouping moments by
    /// session puts them on different segments' timelines.</summary>
    public static int SegmentIndex(this HighlightMoment moment) =>
        SegmentIndexOf(moment.Id);

    /// <summary>
    /// A null or empty id, an id with no dash, or a prefix that does not parse all map to segment
    /// 0.
    /// </summary>
    public static int SegmentIndexOf(string? id)
    {
        if (string.IsNullOrEmpty(id)) return 0;
        // LastIndexOf, so everything before the final dash is the segment; "12-340" gives 12, and
        // "-5" gives an empty prefix and so 0.
        int dash = id.LastIndexOf('-');
        if (dash < 0) return 0;
        return TryParseSwiftInt(id[..dash], out var seg) ? seg : 0;
    }

    // Swift's `Int(_ string:)` accepts exactly this grammar: an optional sign and
    // ASCII digits, nothing else, and reports failure out of Int.max/Int.min
    // rather than clamping. `int.TryParse` with plain AllowLeadingSign matches.
    private static bool TryParseSwiftInt(string text, out int value)
    {
        value = 0;
        // The digit loop below is what rejects whitespace, inner signs and non-ASCII digits, which
        // int.TryParse alone would let through.
        int i = text.Length > 0 && (text[0] == '+' || text[0] == '-') ? 1 : 0;
        if (i == text.Length) return false;           // bare sign, or empty remainder
        for (int k = i; k < text.Length; k++)
            if (text[k] < '0' || text[k] > '9') return false;
        // At this point only the range is left to check; values beyond int range fail instead of
        // clamping.
        return int.TryParse(text, NumberStyles.AllowLeadingSign,
            CultureInfo.InvariantCulture, out value);
    }
}

internal static class HighlightCutSnapper
{
    internal sealed class Index
    {
        public Index(int first, bool[] cut, double?[] loud)
        {
            First = first;
            Cut = cut;
            Loud = loud;
        }

        public int First { get; }
        public bool[] Cut { get; }
        public double?[] Loud { get; }
    }

    internal enum Edge { InPoint, OutPoint }

    /// <summary>Per-second signal for one segment, keyed by absolute second.</summary>
    internal static Index? BuildIndex(
        IReadOnlyList<HighlightSecondRecord> records, int seg)
    {
        var secs = new List<HighlightSecondRecord>();
        foreach (var r in records) if (r.Seg == seg) secs.Add(r);
        if (secs.Count == 0) return null;
        int first = int.MaxValue, maxT = int.MinValue;
        foreach (var r in secs)
        {
            if (r.T < first) first = r.T;
            if (r.T > maxT) maxT = r.T;
        }
        // A segment is at most 24h (SegmentPlanPolicy) — bound the index on that
        // independent of recordCount before allocating two per-second arrays.
        int n = (int)Math.Min((long)maxT - first + 1, 24L * 3600);
        var cut = new bool[n];
        var loud = new double?[n];
        foreach (var r in secs)
        {
            int i = r.T - first;
            // Seconds past the 24h bound are dropped instead of growing the arrays.
            if (i < 0 || i >= n) continue;
            if (r.Cut) cut[i] = true;
            // NaN or infinite loudness stays null, so the quiet-second pass never considers it.
            if (r.LoudDb is { } db && double.IsFinite(db)) loud[i] = db;
        }
        return new Index(first, cut, loud);
    }

    /// <summary>Micro-adjust a CLIP boundary to a nearby hard stop, else a
    /// low-motion boundary. Shared by both call sites because the founder's
    /// feedback applied to every clip in a film, reel or shorts alike.</summary>
    internal static double Snap(double t, Edge edge, double lower, double upper,
        int window, double valleyDropDb, Index? index)
    {
        // Missing signal, a non-positive window, a non-finite t or an empty or NaN range all
        // return t unchanged.
        if (index is null || window <= 0 || !double.IsFinite(t) || !(lower <= upper)) return t;

        bool Allowed(double boundary) =>
            boundary >= lower && boundary <= upper && Math.Abs(boundary - t) <= window;

        // Whole-second boundaries, like the loudness scan: fractional candidates
        // would dump sub-second chunk tails into clips.
        bool Better(double candidate, double? current) =>
            current == null || Math.Abs(candidate - t) < Math.Abs(current.Value - t) ||
            (Math.Abs(candidate - t) == Math.Abs(current.Value - t) && candidate < current.Value);

        // Candidates are whole seconds within window of floor(t); with t = 12.7 and window 2,
        // seconds 10 to 14 are scanned.
        int baseSec = (int)Math.Floor(t);
        double? cut = null;
        for (int s = baseSec - window; s <= baseSec + window; s++)
        {
            int k = s - index.First;
            if (k < 0 || k >= index.Cut.Length || !index.Cut[k]) continue;
            // A hard stop in second s puts an in-point after it (s + 1) and an out-point at its
            // start (s), so the clip never takes in the stop itself.
            double boundary = edge == Edge.InPoint ? s + 1 : s;
            if (Allowed(boundary) && Better(boundary, cut)) cut = boundary;
        }
        // A hard stop always wins over a quiet second, even when the quiet one is closer.
        if (cut is not null) return cut.Value;

        int baseK = baseSec - index.First;
        // With no loudness reading at t's own second there is nothing to compare against, so t is
        // kept.
        if (baseK < 0 || baseK >= index.Loud.Length || index.Loud[baseK] is not { } baseDb)
            return t;

        double? best = null;
        // A candidate must be strictly below baseDb - valleyDropDb; with base -20 dB and a 6 dB
        // drop, only seconds under -26 dB qualify.
        double bestLevel = baseDb - valleyDropDb;
        for (int s = baseSec - window; s <= baseSec + window; s++)
        {
            int k = s - index.First;
            if (k < 0 || k >= index.Loud.Length || index.Loud[k] is not { } db) continue;
            // This mapping is the reverse of the hard-stop one: the quiet second itself goes
            // inside the clip.
            double boundary = edge == Edge.InPoint ? s : s + 1;
            if (!Allowed(boundary)) continue;
            // The quietest second wins, and on equal level the one nearer t, then the earlier one.
            if (db < bestLevel || (db == bestLevel && best is not null &&
                Better(boundary, best)))
            {
                bestLevel = db;
                best = boundary;
            }
        }
        return best ?? t;
    }
}

internal static class HighlightReelMath
{
    internal static double Round6(double value) =>
        Math.Round(value * 1_000_000, MidpointRounding.AwayFromZero) / 1_000_000;

    /// <summary>A founder-added moment. Stored alongside scored ones; the Go
    /// board exports them as kind "manual". The selector never picks it (its
    /// size guards hold every manual moment back), so the reel must not gate it
    /// either -- it is the one moment that overrides those gates.</summary>
    internal static bool IsManual(HighlightMoment moment) => moment.Kind == "manual";

    /// <summary>
    /// Manual moments always rank first, then higher score, earlier start and ordinal id, so ties
    /// sort the same on every run.
    /// </summary>
    internal static List<HighlightMoment> Ranked(IEnumerable<HighlightMoment> events) =>
        events.OrderBy(e => IsManual(e) ? 0 : 1)
            .ThenByDescending(e => e.Score)
            .ThenBy(e => e.Start)
            .ThenBy(e => e.Id, System.StringComparer.Ordinal)
            .ToList();

    internal static int TextLength(string text)
    {
        if (string.IsNullOrEmpty(text)) return 0;
        var info = new StringInfo(text);
        // Counts grapheme clusters, not UTF-16 units, so an emoji or a combined accent counts as
        // one.
        return info.LengthInTextElements;
    }
}

public static class HighlightReelPlanner
{
    /// <summary>The core span of one event: ReelCoreFraction of its length
    /// (clamped to [Min, Max] and its own length), centred on the peak and led
    /// back per ReelCoreLeadFraction so the setup precedes the climax.</summary>
    private sealed class Pick
    {
        public required HighlightMoment Event { get; init; }
        public required int Seg { get; init; }
        public required double Peak { get; init; }
        public double InSec { get; set; }
        public double OutSec { get; set; }
        /// <summary>The snap may shorten a clip only down to this floor.</summary>
        public required double FloorLength { get; init; }
        public double Length => OutSec - InSec;
    }

    private static Pick CorePick(
        HighlightMoment ev, HighlightCutSnapper.Index? index, HighlightReelPolicy policy)
    {
        int seg = HighlightMomentSegments.SegmentIndex(ev);
        double duration = ev.End - ev.Start;
        // Clamp the peak before using it: an out-of-range value must shift the
        // core window, never widen it.
        double peak = Math.Min(Math.Max(ev.Peak, ev.Start), ev.End);

        // Core length, clamped to both policy bounds AND the event's actual
        // length, so a moment shorter than ReelCoreMinSec is kept whole instead
        // of dropped.
        double floorLength = Math.Min(duration,
            Math.Min(Math.Max(duration * policy.ReelCoreFraction, policy.ReelCoreMinSec),
            policy.ReelCoreMaxSec));
        double inSec = peak - floorLength * policy.ReelCoreLeadFraction;
        // This clamp keeps [inSec, inSec + floorLength] inside the event even when the lead pushes
        // past an edge.
        inSec = Math.Min(Math.Max(inSec, ev.Start), ev.End - floorLength);
        double outSec = inSec + floorLength;

        // Snap within the event, keeping each boundary at least a second off
        // the peak.
        int window = policy.ReelSnapWindowSec;
        double snappedIn = HighlightCutSnapper.Snap(inSec, HighlightCutSnapper.Edge.InPoint,
            ev.Start, Math.Max(ev.Start, peak - 1), window, policy.ValleyDropDb, index);
        double snappedOut = HighlightCutSnapper.Snap(outSec, HighlightCutSnapper.Edge.OutPoint,
            Math.Min(ev.End, peak + 1), ev.End, window, policy.ValleyDropDb, index);
        // The snap may shorten a clip only down to ReelCoreMinSec (or the
        // event's own length if shorter); a snapped span below that is rejected.
        double snappedFloor = Math.Min(policy.ReelCoreMinSec, duration);
        // Both edges are kept or both dropped; a partly applied snap never happens.
        if (snappedOut - snappedIn >= snappedFloor) { inSec = snappedIn; outSec = snappedOut; }

        return new Pick
        {
            Event = ev,
            Seg = seg,
            Peak = peak,
            InSec = inSec,
            OutSec = outSec,
            FloorLength = snappedFloor,
        };
    }

    internal static HighlightReelClip CoreClip(
        HighlightMoment ev, IReadOnlyList<HighlightSecondRecord> records, HighlightReelPolicy policy)
    {
        int seg = HighlightMomentSegments.SegmentIndex(ev);
        var index = HighlightCutSnapper.BuildIndex(records, seg);
        var pick = CorePick(ev, index, policy);
        double inSec = HighlightReelMath.Round6(pick.InSec);
        double outSec = HighlightReelMath.Round6(pick.OutSec);
        return new HighlightReelClip(
            ev.Id, pick.Seg, inSec, outSec, "", "normal",
            HighlightReelCrop.CenterX(records, pick.Seg, inSec, outSec, policy));
    }

    public static HighlightReelPlan? Plan(
        IReadOnlyList<HighlightMoment> events,
        IReadOnlyList<HighlightSecondRecord> records,
        string aspect = "16:9",
        HighlightReelPolicy? policy = null)
    {
        policy ??= HighlightReelPolicy.Default;
        var eligible = HighlightReelMath.Ranked(events).Where(e =>
            double.IsFinite(e.Start) && double.IsFinite(e.End) &&
            double.IsFinite(e.Peak) && e.End - e.Start >= 1).ToList();
        if (eligible.Count == 0) return null;

        var indexes = new Dictionary<int, HighlightCutSnapper.Index?>();
        Pick pickFor(HighlightMoment ev)
        {
            int seg = HighlightMomentSegments.SegmentIndex(ev);
            // BuildIndex runs once per segment, and a null result is cached too.
            if (!indexes.TryGetValue(seg, out var index))
            {
                index = HighlightCutSnapper.BuildIndex(records, seg);
                indexes[seg] = index;
            }
            return CorePick(ev, index, policy);
        }
        double SumLength(List<Pick> target) => target.Sum(p => p.Length);

        var picks = new List<Pick>();
        var overflow = new List<HighlightMoment>();
        var categoryCounts = new Dictionary<string, int>(System.StringComparer.Ordinal);
        // Room left in the reel, and no picked peak close to this one on the
        // same segment.
        bool Accept(HighlightMoment ev)
        {
            // The target is checked before adding, so the last pick accepted can carry the total
            // past ReelTargetSec; the tightening below is what enforces ReelMaxSec.
            if (picks.Count >= policy.ReelMaxClips ||
                SumLength(picks) >= policy.ReelTargetSec) return false;
            int seg = HighlightMomentSegments.SegmentIndex(ev);
            foreach (var existing in picks)
                if (existing.Seg == seg &&
                    Math.Abs(existing.Peak - ev.Peak) < policy.ReelMinPeakGapSec)
                    return false;
            return true;
        }

        foreach (var ev in eligible)
        {
            if (!Accept(ev)) continue;
            bool manual = HighlightReelMath.IsManual(ev);
            // Manual moments skip the category cap and are not counted toward it.
            if (!manual && categoryCounts.GetValueOrDefault(ev.Category) >=
                policy.ReelMaxPerCategory)
            {
                overflow.Add(ev);
                continue;
            }
            picks.Add(pickFor(ev));
            if (!manual) categoryCounts[ev.Category] =
                categoryCounts.GetValueOrDefault(ev.Category) + 1;
        }
        // If the per-category cap left budget unused, fill from the overflow.
        foreach (var ev in overflow)
        {
            if (!Accept(ev)) continue;
            picks.Add(pickFor(ev));
        }
        if (picks.Count == 0) return null;

        // Tighten toward ReelMaxSec: scale every clip down, then drop picks.
        for (int attempt = 0; SumLength(picks) > policy.ReelMaxSec + 1e-9 && attempt < 64; attempt++)
        {
            double scale = policy.ReelMaxSec / SumLength(picks);
            foreach (var p in picks)
            {
                // Never below the pick's own floor.
                double length = Math.Max(p.FloorLength, p.Length * scale);
                double inSec = p.Peak - length * policy.ReelCoreLeadFraction;
                // A new span is fitted around the peak, so snapped edges from CorePick are not
                // kept once a clip is scaled.
                inSec = Math.Min(Math.Max(inSec, p.Event.Start), p.Event.End - length);
                p.InSec = inSec;
                p.OutSec = inSec + length;
            }
            if (SumLength(picks) <= policy.ReelMaxSec + 1e-9) break;
            // Still over: drop the last scored moment, else the last pick, while
            // more than one remains.
            int drop = picks.FindLastIndex(p => !HighlightReelMath.IsManual(p.Event));
            // A manual pick is removed only when no scored pick is left, and the last remaining
            // pick is never removed.
            if (drop >= 0 && picks.Count > 1) picks.RemoveAt(drop);
            else if (picks.Count > 1) picks.RemoveAt(picks.Count - 1);
            else break;
        }

        List<Pick> ordered;
        if (picks.Count > 1)
        {
            // Setup -> climax: the second-strongest opens, the strongest closes.
            var head = picks[0];
            var opener = picks[1];
            var middle = picks.Skip(2)
                .OrderBy(p => p.Seg).ThenBy(p => p.InSec)
                .ThenBy(p => p.Event.Id, System.StringComparer.Ordinal);
            ordered = [opener, .. middle, head];
        }
        else
        {
            ordered = picks;
        }

        var clips = ordered.Select(p =>
        {
            double inSec = HighlightReelMath.Round6(p.InSec), outSec = HighlightReelMath.Round6(p.OutSec);
            return new HighlightReelClip(
                p.Event.Id, p.Seg, inSec, outSec, "", "normal",
                HighlightReelCrop.CenterX(records, p.Seg, inSec, outSec, policy));
        }).ToList();

        return new HighlightReelPlan(
            "rule", policy.ReelMaxSec, clips, "",
            aspect == "9:16" ? "9:16" : "16:9", "brand", 2);
    }
}

/*
 * Turns per-second measurement records into ranked highlight moments and a smoothed score
 * timeline. Records are grouped by segment number and each segment is scored in ascending order.
 * Loudness, loudness onset and motion are compared with a trailing robust baseline, static, blank
 * and UI-like stretches are excluded, semantic hints add a bonus, and the per-second score is
 * box-smoothed. Local peaks above the preset floor are ranked across segments, capped by an hourly
 * rate, widened into windows, joined with manual marks, merged when close, then described with
 * reasons and a category. A cancellation callback is polled between segments and every 512 seconds
 * inside scoring, and cancellation yields null rather than a partial result.
 */
using System.Globalization;

namespace SelvoNor.CoreLogic;

public static class HighlightSessionAnalyzer
{
    /// <summary>
    /// Upper bound on the per-segment array length (86400 seconds), so a record far from the
    /// segment's earliest timestamp cannot force a huge allocation.
    /// </summary>
    private const int MaxSegmentSeconds = 24 * 60 * 60;

    public static HighlightSessionResult? Analyze(
        IReadOnlyList<HighlightSecondRecord> records,
        IReadOnlyList<HighlightSemanticHint>? hints = null,
        IReadOnlyList<HighlightManualMark>? marks = null,
        HighlightPreset preset = HighlightPreset.Balanced,
        HighlightPolicy? policy = null,
        Func<bool>? isCancelled = null)
    {
        hints ??= [];
        marks ??= [];
        policy ??= HighlightPolicy.Default;
        isCancelled ??= static () => false;
        // The preset's rule supplies the score floor for peaks and the events-per-hour rate used
        // for the cap below.
        var rule = policy.Rule(preset);
        // Records keep their input order inside each segment list, so when two records share a
        // second, the later one's finite fields overwrite the earlier one's during scoring.
        var grouped = new Dictionary<int, List<HighlightSecondRecord>>();
        foreach (var record in records)
        {
            if (!grouped.TryGetValue(record.Seg, out var list))
            {
                list = [];
                grouped[record.Seg] = list;
            }

            list.Add(record);
        }

        // Segments are sorted so that positions in the scored list follow ascending segment
        // number; Peak and Window refer to segments by that position, so entries may only be
        // appended, never reordered.
        var segments = grouped.Keys.ToList();
        segments.Sort();
        var scored = new List<ScoredSegment>();
        foreach (var seg in segments)
        {
            if (isCancelled())
            {
                return null;
            }

            // Score returns null only when cancellation was seen inside it.
            var scoredSegment = Score(seg, grouped[seg], hints, policy, isCancelled);
            if (scoredSegment is null)
            {
                return null;
            }

            scored.Add(scoredSegment);
        }

        var peaks = new List<Peak>();
        var covered = 0;
        for (var si = 0; si < scored.Count; si += 1)
        {
            var segment = scored[si];
            // Counts every scored second across segments; it drives the event cap and the timeline
            // capacity.
            covered += segment.Smoothed.Length;
            peaks.AddRange(LocalPeaks(si, segment, rule.ScoreFloor, policy.MinPeakSeparationSec));
        }

        // Highest score first, with ties broken by segment position and then second, so the
        // truncation below is deterministic.
        peaks.Sort((a, b) =>
        {
            if (a.Score != b.Score)
            {
                return b.Score.CompareTo(a.Score);
            }

            if (a.SegmentIndex != b.SegmentIndex)
            {
                return a.SegmentIndex.CompareTo(b.SegmentIndex);
            }

            return a.Index.CompareTo(b.Index);
        });
        // Example: PerHour 12 over 1800 covered seconds gives ceil(12 * 1800 / 3600) = 6 events,
        // unless MinEvents is larger; with nothing covered the cap is just MinEvents.
        var cap = Math.Max(policy.MinEvents, (int)Math.Ceiling((rule.PerHour * covered) / 3600D));
        if (peaks.Count > cap)
        {
            peaks.RemoveRange(cap, peaks.Count - cap);
        }

        var windows = new List<Window>(peaks.Count + marks.Count);
        foreach (var peak in peaks)
        {
            windows.Add(WindowFor(peak, scored[peak.SegmentIndex], policy));
        }

        // Manual marks bypass the score floor and the event cap; only non-finite or negative times
        // are dropped.
        foreach (var mark in marks)
        {
            if (!double.IsFinite(mark.T) || mark.T < 0D)
            {
                continue;
            }

            // A mark in a segment with no records gets an empty placeholder segment at FirstSecond
            // 0, so its window still has a valid segment position; a second mark in that segment
            // finds the placeholder through this search.
            var segmentIndex = scored.FindIndex(s => s.Seg == mark.Seg);
            if (segmentIndex < 0)
            {
                scored.Add(new ScoredSegment(
                    mark.Seg,
                    0,
                    [],
                    [],
                    [],
                    []));
                segmentIndex = scored.Count - 1;
            }

            // Manual windows get a fixed score of 1 and are clamped only at zero, not at the
            // segment's first second.
            windows.Add(new Window(
                segmentIndex,
                Math.Max(0D, mark.T - policy.ManualPreRollSec),
                mark.T + policy.ManualPostRollSec,
                mark.T,
                1D,
                Manual: true));
        }

        // Overlapping or close windows are merged before description; moments are ordered by start
        // time with the ordinal id as tie-breaker.
        var moments = Merge(windows, policy)
            .Select(window => Describe(window, scored[window.SegmentIndex], hints))
            .OrderBy(event_ => event_.Start)
            .ThenBy(event_ => event_.Id, StringComparer.Ordinal)
            .ToList();
        // Timeline seconds are absolute (segment first second plus offset); placeholder segments
        // add no points because their arrays are empty.
        var timeline = new List<HighlightTimelinePoint>(covered);
        foreach (var segment in scored)
        {
            for (var index = 0; index < segment.Smoothed.Length; index += 1)
            {
                timeline.Add(new HighlightTimelinePoint(
                    (long)segment.FirstSecond + index,
                    Round6(segment.Smoothed[index])));
            }
        }

        return new HighlightSessionResult(
            1,
            policy.Version,
            moments,
            timeline);
    }

    /// <summary>
    /// Builds dense per-second arrays from the segment's records, marks excluded seconds, converts
    /// measurements into evidence in [0, 1], combines them into a raw score and smooths it. Returns
    /// null only on cancellation.
    /// </summary>
    private static ScoredSegment? Score(
        int seg,
        List<HighlightSecondRecord> records,
        IReadOnlyList<HighlightSemanticHint> hints,
        HighlightPolicy policy,
        Func<bool> isCancelled)
    {
        if (records.Count == 0)
        {
            return new ScoredSegment(seg, 0, [], [], [], []);
        }

        // Example: timestamps 100 through 159 give 60 cells with index 0 at second 100; the count
        // never exceeds MaxSegmentSeconds.
        var minT = records.Min(record => record.T);
        var maxT = records.Max(record => record.T);
        var count = (int)Math.Min((long)maxT - minT + 1L, MaxSegmentSeconds);
        var loud = new double?[count];
        var motion = new double?[count];
        var luma = new double?[count];
        var contrast = new double?[count];
        var transition = new double?[count];
        var area = new double?[count];
        var hasAudio = false;
        foreach (var record in records)
        {
            var offset = (long)record.T - minT;
            if (offset is < 0 or >= MaxSegmentSeconds)
            {
                // Ignore records beyond the capped segment length instead of
                // letting one bad timestamp allocate a huge array.
                continue;
            }

            var index = (int)offset;
            // Loudness is floored at the silence level, so any finite loudness, even silence,
            // marks the segment as having audio.
            if (record.LoudDb is { } loudValue && double.IsFinite(loudValue))
            {
                loud[index] = Math.Max(loudValue, policy.AudioSilenceDb);
                hasAudio = true;
            }

            if (record.Motion is { } motionValue && double.IsFinite(motionValue))
            {
                motion[index] = Math.Min(Math.Max(motionValue, 0D), 1D);
            }

            if (record.Luma is { } lumaValue && double.IsFinite(lumaValue))
            {
                luma[index] = lumaValue;
            }

            if (record.Contrast is { } contrastValue && double.IsFinite(contrastValue))
            {
                contrast[index] = contrastValue;
            }

            // Onset is how far loudness sits above the record's own minimum, both floored at
            // silence. Example: silence -60, loud -20, minimum -45 gives 25.
            if (record.LoudDb is { } actualLoud
                && record.LoudMinDb is { } floorLoud
                && double.IsFinite(actualLoud)
                && double.IsFinite(floorLoud))
            {
                transition[index] = Math.Max(
                    0D,
                    Math.Max(actualLoud, policy.AudioSilenceDb)
                    - Math.Max(floorLoud, policy.AudioSilenceDb));
            }

            if (record.Area is { } areaValue && double.IsFinite(areaValue))
            {
                area[index] = Math.Min(Math.Max(areaValue, 0D), 1D);
            }
        }

        // Excluded seconds score zero and are also left out of every baseline history below.
        var negative = new bool[count];
        var staticStart = null as int?;
        // The loop runs one past the end so a run still open at the last second is closed and
        // checked; a second with no motion value also ends a run.
        for (var index = 0; index <= count; index += 1)
        {
            var isStatic = index < count
                && motion[index] is { } mo
                && mo < policy.StaticThreshold;
            if (isStatic)
            {
                staticStart ??= index;
            }
            else if (staticStart is { } start)
            {
                if (index - start >= policy.StaticHoldSec)
                {
                    for (var exempt = start; exempt < index; exempt += 1)
                    {
                        negative[exempt] = true;
                    }
                }

                staticStart = null;
            }
        }

        // A second is blank only when both luma and contrast are present and below their maxima.
        for (var index = 0; index < count; index += 1)
        {
            if (luma[index] is { } luminance
                && contrast[index] is { } contrastValue
                && luminance < policy.BlankLumaMax
                && contrastValue < policy.BlankContrastMax)
            {
                negative[index] = true;
            }
        }

        staticStart = null;
        // UI-like seconds move a little (at least the static threshold but below UiMotionMax),
        // over a small area with high contrast; only runs of at least UiHoldSec are excluded.
        for (var index = 0; index <= count; index += 1)
        {
            var ui = index < count
                && motion[index] is { } mo
                && mo >= policy.StaticThreshold
                && mo < policy.UiMotionMax
                && area[index] is { } spatial
                && spatial < policy.UiAreaMax
                && contrast[index] is { } contrastValue
                && contrastValue >= policy.UiContrastMin;
            if (ui)
            {
                staticStart ??= index;
            }
            else if (staticStart is { } start)
            {
                if (index - start >= policy.UiHoldSec)
                {
                    for (var exempt = start; exempt < index; exempt += 1)
                    {
                        negative[exempt] = true;
                    }
                }

                staticStart = null;
            }
        }

        var audio = new double[count];
        var transientEvidence = new double[count];
        var motionClean = new double[count];
        var actionOnly = new double[count];
        for (var index = 0; index < count; index += 1)
        {
            // Checked at index 0 and every 512th second after, so a long segment can stop
            // part-way.
            if (index % 512 == 0 && isCancelled())
            {
                // Cancelled: no part of this candidate may be emitted.
                return null;
            }

            if (loud[index] is { } currentLoud && currentLoud > policy.AudioSilenceDb)
            {
                // Baseline: up to AudioBaselineWindowSec earlier seconds that are above silence
                // and not excluded.
                var loudHistory = WindowValues(
                    loud,
                    index,
                    policy.AudioBaselineWindowSec,
                    (cell, value) => value > policy.AudioSilenceDb && !negative[cell]);
                // Until enough baseline exists, audio evidence stays zero.
                if (loudHistory.Count >= policy.AudioWarmupSec)
                {
                    var z = RobustZ(currentLoud, loudHistory, policy.AudioMadFloorDb);
                    audio[index] = Ramp(z, policy.AudioZStart, policy.AudioZFull);
                }

                if (transition[index] is { } onset)
                {
                    // The onset baseline is filtered by the cell's loudness being above silence,
                    // not by its onset value.
                    var onsetHistory = WindowValues(
                        transition,
                        index,
                        policy.AudioBaselineWindowSec,
                        (cell, _) => loud[cell] is { } previousLoud
                            && previousLoud > policy.AudioSilenceDb
                            && !negative[cell]);
                    if (onsetHistory.Count >= policy.AudioWarmupSec)
                    {
                        var onsetZ = RobustZ(onset, onsetHistory, policy.TransientMadFloorDb);
                        transientEvidence[index] = Ramp(
                            onsetZ,
                            policy.TransientZStart,
                            policy.TransientZFull);
                    }
                }
            }

            if (motion[index] is { } currentMotion)
            {
                // Absolute action, independent of any baseline. Example: ActionFullMotion 0.5 and
                // motion 0.3 give 0.6.
                actionOnly[index] = Math.Min(
                    Math.Max(currentMotion / policy.ActionFullMotion, 0D),
                    1D);
                // The motion baseline skips static and excluded seconds, so idle stretches do not
                // lower it.
                var motionHistory = WindowValues(
                    motion,
                    index,
                    policy.MotionBaselineWindowSec,
                    (cell, value) => value >= policy.StaticThreshold && !negative[cell]);
                if (motionHistory.Count >= policy.MotionWarmupSec)
                {
                    var z = RobustZ(currentMotion, motionHistory, policy.MotionMadFloor);
                    motionClean[index] = Ramp(z, policy.MotionZStart, policy.MotionZFull);
                }
            }
        }

        // A loudness rise that the following seconds sustain is a level
        // step, not a spike: drop its audio evidence.
        var lookahead = policy.AudioStepLookaheadSec;
        if (lookahead > 0)
        {
            // Requires loudness on at least half of the lookahead seconds. Example: lookahead 4,
            // current -20 dB, tolerance 3, following median -21 dB; -21 is at least -23, so the
            // second's audio evidence is dropped.
            var following = new List<double>(lookahead);
            for (var index = 0; index < count; index += 1)
            {
                if (audio[index] <= 0D || loud[index] is not { } current)
                {
                    continue;
                }

                following.Clear();
                // The look-ahead stops at the segment end, so late seconds have fewer following
                // values and are less likely to be treated as steps.
                for (
                    int cell = Math.Min(count, index + 1 + lookahead), lookedAhead = index + 1;
                    lookedAhead < cell;
                    lookedAhead += 1)
                {
                    if (loud[lookedAhead] is { } observed)
                    {
                        following.Add(observed);
                    }
                }

                if (following.Count * 2 >= lookahead
                    && Median(following) >= current - policy.AudioStepToleranceDb)
                {
                    audio[index] = 0D;
                }
            }
        }

        // Applied after step removal, so a scaled onset can restore audio evidence on a second the
        // step test cleared.
        for (var index = 0; index < count; index += 1)
        {
            if (transientEvidence[index] > 0D)
            {
                audio[index] = Math.Max(
                    audio[index],
                    policy.TransientGain * transientEvidence[index]);
            }
        }

        var q = new double[count];
        // Floored at 0.01 so the normalisation below cannot divide by zero when both weights are
        // zero.
        var weightSum = Math.Max(
            0.01,
            policy.WeightMotion + policy.WeightAction);
        for (var index = 0; index < count; index += 1)
        {
            // Excluded seconds keep a raw score of zero, though a hint bonus below can still land
            // on them.
            if (negative[index])
            {
                continue;
            }

            var visualAction = Math.Max(motionClean[index], actionOnly[index]);
            var visualActionWeight = (policy.WeightMotion * motionClean[index])
                + (policy.WeightAction * actionOnly[index]);
            var visualActionEvidence = Math.Min(1D, visualActionWeight / weightSum);
            // Visual evidence alone, normalised to at most 1, is used when the segment has no
            // audio or when strong visual evidence coincides with no audio evidence; otherwise the
            // weighted sum plus the sync bonus can exceed 1 and is clipped during smoothing.
            q[index] = !hasAudio
                || (audio[index] <= 0D && motionClean[index] >= 0.7 && actionOnly[index] >= 0.75)
                ? visualActionEvidence
                : (policy.WeightAudio * audio[index])
                    + visualActionWeight
                    + (policy.SyncBonus * Math.Min(audio[index], visualAction));
        }

        foreach (var hint in hints)
        {
            if (hint.Seg != seg || !double.IsFinite(hint.T) || !double.IsFinite(hint.Confidence))
            {
                continue;
            }

            // Hints land on their floored second. Example: T 130.7 with the segment starting at
            // 100 adds to offset 30; offsets outside the segment are ignored.
            var offset = Math.Floor(hint.T) - minT;
            if (offset < 0D || offset >= count)
            {
                continue;
            }

            q[(int)offset] += policy.SemanticBonus * Math.Min(Math.Max(hint.Confidence, 0D), 1D);
        }

        // Centred moving mean of raw scores capped at 1, with shorter windows at the edges.
        // Example: radius 2 at center 0 averages indices 0 to 2 over 3 cells.
        var smoothed = new double[count];
        var radius = policy.SmoothRadiusSec;
        for (var center = 0; center < count; center += 1)
        {
            var low = Math.Max(0, center - radius);
            var high = Math.Min(count - 1, center + radius);
            var sum = 0D;
            for (var index = low; index <= high; index += 1)
            {
                sum += Math.Min(q[index], 1D);
            }

            smoothed[center] = sum / (high - low + 1);
        }

        // The audio array returned is the final one after step removal and onset restoration; all
        // arrays share the same length and origin.
        return new ScoredSegment(seg, minT, audio, motionClean, actionOnly, smoothed);
    }

    /// <summary>
    /// Collects up to length earlier values that pass the filter, nearest first, scanning back at
    /// most three times length seconds. Example: length 30 at index 100 scans cells 99 down to 10.
    /// At index 0 the result is empty.
    /// </summary>
    private static List<double> WindowValues(
        double?[] values,
        int index,
        int length,
        Func<int, double, bool> isValid)
    {
        var result = new List<double>(Math.Max(0, length));
        if (index <= 0)
        {
            return result;
        }

        for (int cell = index - 1, oldest = Math.Max(0, index - (length * 3));
             cell >= oldest && result.Count < length;
             cell -= 1)
        {
            if (values[cell] is { } value && isValid(cell, value))
            {
                result.Add(value);
            }
        }

        return result;
    }

    /// <summary>
    /// Sorts a copy, so the caller's list keeps its order; an even count averages the two middle
    /// values.
    /// </summary>
    internal static double Median(IReadOnlyList<double> values)
    {
        var sorted = values.ToArray();
        Array.Sort(sorted);
        var middle = sorted.Length / 2;
        return sorted.Length % 2 == 1
            ? sorted[middle]
            : (sorted[middle - 1] + sorted[middle]) / 2D;
    }

    /// <summary>
    /// Standardises a value against the history's median and median absolute deviation scaled by
    /// 1.4826, the usual normal-consistency factor. The floor keeps a flat history from giving a
    /// zero divisor. Example: median -30, MAD 2, value -20 gives about 3.37; with floor 4 it gives
    /// 2.5.
    /// </summary>
    private static double RobustZ(double value, List<double> history, double floor)
    {
        var median = Median(history);
        var deviations = new double[history.Count];
        for (var index = 0; index < history.Count; index += 1)
        {
            deviations[index] = Math.Abs(history[index] - median);
        }

        var mad = Median(deviations);
        return (value - median) / Math.Max(1.4826 * mad, floor);
    }

    /// <summary>
    /// Linear map from start to full onto [0, 1], clamped at both ends.
    /// </summary>
    private static double Ramp(double value, double start, double full)
    {
        return Math.Min(Math.Max((value - start) / (full - start), 0D), 1D);
    }

    internal readonly record struct Peak(int SegmentIndex, int Index, double Score);

    /// <summary>
    /// Start, End and Peak are absolute seconds; Peak is the representative second used for the
    /// moment id.
    /// </summary>
    internal readonly record struct Window(
        int SegmentIndex,
        double Start,
        double End,
        double Peak,
        double Score,
        bool Manual);

    /// <summary>
    /// All arrays are indexed by offset from FirstSecond and share one length.
    /// </summary>
    internal sealed record ScoredSegment(
        int Seg,
        int FirstSecond,
        double[] Audio,
        double[] Motion,
        double[] Action,
        double[] Smoothed);

    /// <summary>
    /// Finds local maxima at or above the floor, then greedily keeps the highest ones that are at
    /// least separation seconds from any already kept, within this segment only. The non-strict
    /// left and strict right comparison picks the last second of a flat top, and the -1 sentinel
    /// lets the first and last seconds qualify.
    /// </summary>
    private static List<Peak> LocalPeaks(
        int segmentIndex,
        ScoredSegment segment,
        double floor,
        int separation)
    {
        var values = segment.Smoothed;
        var candidates = new List<Peak>();
        for (var index = 0; index < values.Length; index += 1)
        {
            if (values[index] < floor)
            {
                continue;
            }

            var left = index > 0 ? values[index - 1] : -1D;
            var right = index + 1 < values.Length ? values[index + 1] : -1D;
            if (values[index] >= left && values[index] > right)
            {
                candidates.Add(new Peak(segmentIndex, index, values[index]));
            }
        }

        candidates.Sort((a, b) => a.Score == b.Score
            ? a.Index.CompareTo(b.Index)
            : b.Score.CompareTo(a.Score));
        var accepted = new List<Peak>();
        foreach (var candidate in candidates)
        {
            var keep = true;
            foreach (var existing in accepted)
            {
                if (Math.Abs(existing.Index - candidate.Index) < separation)
                {
                    keep = false;
                    break;
                }
            }

            if (keep)
            {
                accepted.Add(candidate);
            }
        }

        return accepted;
    }

    /// <summary>
    /// Extends left and right while neighbours stay at or above ExtendRatio times the peak score,
    /// up to the max rolls, then enforces the min rolls and clamps to the segment. Example: first
    /// second 100, peak index 20, three seconds before with PreRollMinSec 5 gives start 115; two
    /// after with PostRollMinSec 4 gives end 121 + 4 = 125.
    /// </summary>
    private static Window WindowFor(Peak peak, ScoredSegment segment, HighlightPolicy policy)
    {
        var values = segment.Smoothed;
        var onset = peak.Score * policy.ExtendRatio;
        var before = 0;
        while (before < policy.PreRollMaxSec
            && peak.Index - before - 1 >= 0
            && values[peak.Index - before - 1] >= onset)
        {
            before += 1;
        }

        var after = 0;
        while (after < policy.PostRollMaxSec
            && peak.Index + after + 1 < values.Length
            && values[peak.Index + after + 1] >= onset)
        {
            after += 1;
        }

        var segmentStart = (double)segment.FirstSecond;
        var segmentEnd = (long)segment.FirstSecond + values.Length;
        var absolutePeak = (long)segment.FirstSecond + peak.Index;
        return new Window(
            peak.SegmentIndex,
            Math.Max(segmentStart, absolutePeak - Math.Max(before, policy.PreRollMinSec)),
            Math.Min(
                segmentEnd,
                (double)absolutePeak + 1 + Math.Max(after, policy.PostRollMinSec)),
            absolutePeak,
            peak.Score,
            Manual: false);
    }

    /// <summary>
    /// Joins windows of the same segment whose gap is at most MergeGapSec, overlaps giving a
    /// negative gap. The kept peak belongs to a manual window over an automatic one, otherwise to
    /// the higher score, otherwise to the earlier window; score is the maximum and manual is
    /// sticky.
    /// </summary>
    private static List<Window> Merge(List<Window> windows, HighlightPolicy policy)
    {
        var ordered = windows.OrderBy(w => w.SegmentIndex).ThenBy(w => w.Start).ThenBy(w => w.Peak).ToList();
        var merged = new List<Window>();
        foreach (var window in ordered)
        {
            if (merged.Count > 0)
            {
                var last = merged[^1];
                if (last.SegmentIndex == window.SegmentIndex && window.Start - last.End <= policy.MergeGapSec)
                {
                    var representativeScore = last.Peak;
                    if (window.Manual && !last.Manual)
                    {
                        representativeScore = window.Peak;
                    }
                    else if (window.Manual == last.Manual && window.Score > last.Score)
                    {
                        representativeScore = window.Peak;
                    }

                    merged[^1] = last with
                    {
                        End = Math.Max(last.End, window.End),
                        Peak = representativeScore,
                        Score = Math.Max(last.Score, window.Score),
                        Manual = last.Manual || window.Manual
                    };
                    continue;
                }
            }

            merged.Add(window);
        }

        // Windows over MaxEventSec are cut to that length with the peak about 65 percent of the
        // way in where room allows. Example: cap 30, window 0 to 100, peak 50 gives 30.5 to 60.5.
        var cap = policy.MaxEventSec;
        for (var index = 0; index < merged.Count; index += 1)
        {
            var item = merged[index];
            if (item.End - item.Start <= cap)
            {
                continue;
            }

            var start = Math.Max(item.Start, item.Peak - (cap * 0.65D));
            var end = Math.Min(item.End, start + cap);
            merged[index] = item with { Start = start, End = end };
        }

        return merged;
    }

    /// <summary>
    /// Summarises the evidence inside the window into reasons and a category and builds the moment
    /// id from segment and floored peak second.
    /// </summary>
    private static HighlightMoment Describe(
        Window window,
        ScoredSegment segment,
        IReadOnlyList<HighlightSemanticHint> hints)
    {
        // Window bounds become a half-open range of segment offsets, flooring the start and
        // ceiling the end; an empty range, as for placeholder segments, leaves all evidence at
        // zero.
        var first = (int)Math.Max(0L, (long)Math.Floor(window.Start) - segment.FirstSecond);
        var last = (int)Math.Min(
            segment.Smoothed.Length,
            (long)Math.Ceiling(window.End) - segment.FirstSecond);
        var peakAudio = 0D;
        var peakMotion = 0D;
        var sustainedAction = 0D;
        var synchronized = false;
        if (first < last)
        {
            for (var index = first; index < last; index += 1)
            {
                peakAudio = Math.Max(peakAudio, segment.Audio[index]);
                peakMotion = Math.Max(peakMotion, segment.Motion[index]);
                sustainedAction += segment.Action[index];
                // A second counts as synchronised when both audio and the stronger visual evidence
                // reach 0.4.
                if (Math.Min(segment.Audio[index], Math.Max(segment.Motion[index], segment.Action[index])) >= 0.4D)
                {
                    synchronized = true;
                }
            }
        }

        var meanAction = first < last
            ? sustainedAction / (last - first)
            : 0D;

        // Picks the in-window hint with the highest confidence, the earliest one on ties.
        HighlightSemanticHint? bestHint = null;
        foreach (var hint in hints)
        {
            if (hint.Seg != segment.Seg
                || hint.T < window.Start
                || hint.T > window.End
                || !double.IsFinite(hint.Confidence))
            {
                continue;
            }

            if (bestHint is null
                || bestHint.Confidence < hint.Confidence
                || (bestHint.Confidence == hint.Confidence && hint.T < bestHint.T))
            {
                bestHint = hint;
            }
        }

        var reasons = new List<string>();
        if (window.Manual)
        {
            reasons.Add("manual");
        }

        if (bestHint is not null)
        {
            reasons.Add("text_evidence");
        }

        if (synchronized)
        {
            reasons.Add("audio_visual_sync");
        }

        if (peakAudio >= 0.5D)
        {
            reasons.Add("audio_spike");
        }

        if (peakMotion >= 0.5D)
        {
            reasons.Add("motion_spike");
        }

        if (meanAction >= 0.5D)
        {
            reasons.Add("sustained_action");
        }

        // Category priority: hint category, then combat for sustained action, then manual,
        // otherwise other.
        var category = bestHint is not null
            ? bestHint.Category
            : meanAction >= 0.5D
                ? "combat"
                : window.Manual
                    ? "manual"
                    : "other";
        var localPeak = (long)Math.Floor(window.Peak);
        return new HighlightMoment(
            $"{segment.Seg.ToString(CultureInfo.InvariantCulture)}-{localPeak.ToString(CultureInfo.InvariantCulture)}",
            Round6(window.Start),
            Round6(window.End),
            Round6(window.Peak),
            Round6(Math.Min(window.Score, 1D)),
            category,
            reasons,
            window.Manual ? "manual" : "auto");
    }

    /// <summary>
    /// Rounds to six decimal places with midpoints away from zero.
    /// </summary>
    internal static double Round6(double value)
    {
        return Math.Round(value * 1e6D, MidpointRounding.AwayFromZero) / 1e6D;
    }
}

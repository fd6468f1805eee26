/*
 * Confirms highlights while records stream in by re-running the batch session analyzer over a
 * rolling window and emitting only events that have settled. Append and Mark accumulate
 * deduplicated per-second records and manual marks. Advance trims old history, analyzes what
 * remains, then filters events by finalize delay, overlap with earlier emissions and an hourly
 * automatic cap. Emitted moments and consumed mark indexes persist across calls, so later calls
 * skip what was already reported.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Incrementally confirms highlights without changing the batch analyzer's judgment.
/// </summary>
public sealed class HighlightRollingAnalyzer
{
    /// <summary>
    /// Earliest second ever appended. Trimming does not reset it, so observed time keeps counting
    /// from the first record.
    /// </summary>
    private int? _firstSecond;
    private int _automaticCount;
    private readonly List<HighlightSecondRecord> _records = new();
    /// <summary>
    /// Rebuilt after trimming, so a trimmed second can be appended again.
    /// </summary>
    private HashSet<long> _keys = new();
    private readonly List<HighlightManualMark> _marks = new();
    /// <summary>
    /// Indexes into _marks. Marks are never removed, so these indexes stay valid.
    /// </summary>
    private readonly HashSet<int> _emittedMarks = new();
    private readonly List<HighlightMoment> _emitted = new();

    public HighlightRollingAnalyzer(
        HighlightPreset preset = HighlightPreset.Balanced,
        HighlightPolicy? policy = null)
    {
        Preset = preset;
        Policy = policy ?? HighlightPolicy.Default;
    }

    public HighlightPreset Preset { get; }

    public HighlightPolicy Policy { get; }

    public IReadOnlyList<HighlightMoment> Confirmed => _emitted;

    public IReadOnlyList<HighlightSecondRecord> Records => _records;

    /// <summary>
    /// Packs the segment into the high 32 bits and the second into the low 32. For example, seg 2
    /// and t 5 give 8589934597.
    /// </summary>
    private static long Key(int seg, int t) => ((long)seg << 32) | (uint)t;

    public void Append(IEnumerable<HighlightSecondRecord> newRecords)
    {
        foreach (var record in newRecords)
        {
            // Drops seconds outside 0 to 1,000,000; for a repeated (seg, T) pair, the first record
            // wins.
            if (record.T is < 0 or > 1_000_000) continue;
            if (!_keys.Add(Key(record.Seg, record.T))) continue;
            _records.Add(record);
            _firstSecond = Math.Min(_firstSecond ?? record.T, record.T);
        }
    }

    public void Mark(HighlightManualMark mark)
    {
        if (!double.IsFinite(mark.T) || mark.T is < 0 or > 1_000_000) return;
        _marks.Add(mark);
    }

    public IReadOnlyList<HighlightMoment> Advance(double now, double bufferSec)
    {
        if (!double.IsFinite(now) || !double.IsFinite(bufferSec) || bufferSec <= 0)
            return Array.Empty<HighlightMoment>();

        var oldest = System.Math.Floor(now - Policy.RollingHistorySec);
        if (_records.Exists(r => r.T < oldest))
        {
            _records.RemoveAll(r => r.T < oldest);
            _keys = _records.Select(r => Key(r.Seg, r.T)).ToHashSet();
        }

        // The rolling lookahead replaces the audio step lookahead for this analysis.
        var policy = Policy with { AudioStepLookaheadSec = Policy.RollingLookaheadSec };
        var indexedMarks = new List<(int Index, HighlightManualMark Mark)>();
        for (var index = 0; index < _marks.Count; index++)
        {
            if (!_emittedMarks.Contains(index)) indexedMarks.Add((index, _marks[index]));
        }
        var analysis = HighlightSessionAnalyzer.Analyze(
            _records.OrderBy(r => r.Seg).ThenBy(r => r.T).ToList(),
            marks: indexedMarks.Select(p => p.Mark).ToList(),
            preset: Preset,
            policy: policy);
        if (analysis is null) return Array.Empty<HighlightMoment>();

        var bufferStart = Math.Max(0, now - bufferSec);
        var observed = Math.Max(0, now - (_firstSecond ?? (int)Math.Floor(now)));
        // The cap grows with observed time. With PerHour 12 and 900 observed seconds, it is
        // ceil(3.0) = 3, unless MinEvents is larger.
        var automaticCap = Math.Max(
            Policy.MinEvents,
            (int)System.Math.Ceiling(
                Policy.Rule(Preset).PerHour * observed / 3600.0));
        var result = new List<HighlightMoment>();
        foreach (var evt in analysis.Events.OrderBy(e => e.Start).ThenBy(e => e.Id, StringComparer.Ordinal))
        {
            var seg = HighlightMomentSegments.SegmentIndex(evt);
            if (evt.Kind == "manual")
            {
                var matching = indexedMarks
                    .Where(p => p.Mark.Seg == seg && p.Mark.T >= evt.Start - 1e-9 && p.Mark.T <= evt.End + 1e-9)
                    .ToList();
                if (matching.Count == 0) continue;
                // A manual event waits until every matching mark's post-roll has passed. Its marks
                // are consumed even when clamping then discards it.
                if (!matching.All(p => p.Mark.T + Policy.ManualPostRollSec <= now + 1e-9)) continue;
                foreach (var pair in matching) _emittedMarks.Add(pair.Index);
                var clamped = Clamped(evt, bufferStart);
                if (clamped is not null)
                {
                    result.Add(clamped);
                    _emitted.Add(clamped);
                }
                continue;
            }

            // An automatic event waits RollingFinalizeSec past its peak and until its end has
            // passed. The 1e-9 absorbs floating-point error.
            if (evt.Peak + Policy.RollingFinalizeSec > now + 1e-9) continue;
            if (evt.End > now + 1e-9) continue;
            // Skipped when an earlier emission in the same segment has a nearby peak or an
            // overlapping range.
            if (_emitted.Any(e => HighlightMomentSegments.SegmentIndex(e) == seg &&
                (Math.Abs(e.Peak - evt.Peak) < Policy.MinPeakSeparationSec ||
                 evt.Start < e.End && e.Start < evt.End))) continue;
            if (_automaticCount >= automaticCap) continue;
            var moment = Clamped(evt, bufferStart);
            if (moment is not null)
            {
                _automaticCount += 1;
                result.Add(moment);
                _emitted.Add(moment);
            }
        }
        return result;
    }

    /// <summary>
    /// Pulls the start up to the buffer start and keeps the peak inside the range. For example,
    /// start 10, end 12 and bufferStart 11.5 leave 0.5 seconds, so it returns null.
    /// </summary>
    private static HighlightMoment? Clamped(HighlightMoment evt, double bufferStart)
    {
        var moment = evt;
        if (moment.Start < bufferStart) moment = moment with { Start = HighlightSessionAnalyzer.Round6(bufferStart) };
        if (moment.Peak < moment.Start) moment = moment with { Peak = moment.Start };
        return moment.End - moment.Start >= 1 ? moment : null;
    }
}

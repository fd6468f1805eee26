namespace SelvoNor.CoreLogic;

/// <summary>
/// A source-timed reel clip and its stable crop intent.
/// </summary>
/// <param name="Path">The source path.</param>
/// <param name="Range">The source range in seconds.</param>
/// <param name="CropCx">
/// Normalized source horizontal center in [0, 1] for portrait reframing; null centers 9:16.
/// </param>
public readonly record struct HighlightReelSegment(
    string Path,
    HighlightV21InboxSourceRange Range,
    double? CropCx = null);

/// <summary>
/// Resolves highlight timing and reel segments to the active source domain.
/// </summary>
public static class HighlightReelSources
{
    /// <summary>
    /// Selects confirmed events in session time.
    /// </summary>
    /// <remarks>
    /// Source-backed sessions keep live boundaries. Without a source they still require an
    /// existing confirmed clip because preview and analysis never make media from events.
    /// </remarks>
    /// <param name="session">The session.</param>
    /// <param name="fileExists">The file-existence probe forwarded to clip resolution.</param>
    /// <returns>The confirmed events.</returns>
    public static IReadOnlyList<HighlightMoment> Events(
        HighlightV21InboxSession session,
        Func<string, bool> fileExists)
    {
        var result = session.Result;
        if (result is null) return Array.Empty<HighlightMoment>();
        var liveEvents = HighlightAutoSlicePolicy.LiveEvents(result, session.Feedback);
        // Sessions with a source keep the live event boundaries unchanged, with no clip lookup.
        if (session.HasSourcePath) return liveEvents;

        var confirmed = new List<HighlightMoment>();
        foreach (var evt in liveEvents)
        {
            var clip = session.Manifest?.ClipFor(evt.Id, fileExists);
            if (clip is null) continue;
            // Without a source, each event is cut to the part covered by its stored clip, e.g.
            // event 10-20 and clip 12-30 give 12-20.
            var start = Math.Max(evt.Start, clip.InSec);
            var end = Math.Min(evt.End, clip.OutSec);
            // Overlaps shorter than one second are dropped, the same minimum that Segments uses.
            if (end - start < 1) continue;
            confirmed.Add(evt with
            {
                Start = start,
                End = end,
                Peak = Math.Min(Math.Max(evt.Peak, start), end),
            });
        }
        return confirmed;
    }

    /// <summary>
    /// Plans the deterministic draft from confirmed events.
    /// </summary>
    /// <param name="session">The session.</param>
    /// <param name="records">The aggregate records.</param>
    /// <param name="fileExists">The file-existence probe forwarded to clip resolution.</param>
    /// <returns>The draft in 16:9 session time.</returns>
    public static HighlightReelPlan Draft(
        HighlightV21InboxSession session,
        IReadOnlyList<HighlightSecondRecord> records,
        Func<string, bool> fileExists)
    {
        var events = Events(session, fileExists);
        // The draft is always planned as 16:9 in session time; portrait reframing is applied later
        // through CropCx.
        return HighlightReelPlanner.Plan(events, records, "16:9", null);
    }

    /// <summary>
    /// Maps each reel clip to its render segment in source ingest order.
    /// </summary>
    /// <param name="plan">The session-time plan.</param>
    /// <param name="session">The session.</param>
    /// <param name="sourceDurationSec">The source duration.</param>
    /// <param name="fileExists">The file-existence probe forwarded to clip resolution.</param>
    /// <returns>The segments.</returns>
    /// <remarks>
    /// Source clips render exactly once. A draft clip outside the known source duration is skipped
    /// rather than silently replaced by another part of the source. Clip-store sessions map through
    /// each clip's source start and keep their existing overlap behavior.
    /// </remarks>
    public static IReadOnlyList<HighlightReelSegment> Segments(
        HighlightReelPlan plan,
        HighlightV21InboxSession session,
        double? sourceDurationSec,
        Func<string, bool> fileExists)
    {
        var segments = new List<HighlightReelSegment>();
        if (session.HasSourcePath)
        {
            foreach (var (range, crop) in HighlightAutoSlicePolicy.ReelSourceClips(
                plan, session.SourceOffsetSec, sourceDurationSec))
            {
                segments.Add(new HighlightReelSegment(session.SourcePath!, range, crop));
            }
            return segments;
        }

        foreach (var clip in plan.Clips)
        {
            var sourceClip = session.Manifest?.ClipFor(clip.EventId, fileExists);
            // Clips whose stored media cannot be resolved are skipped, so the segment list can be
            // shorter than plan.Clips.
            if (sourceClip is null) continue;
            var duration = sourceClip.OutSec - sourceClip.InSec;
            // Session times become offsets inside the clip file; e.g. a clip stored at 100-130
            // with draft 105-140 gives 5-30.
            var start = Math.Max(0, clip.InSec - sourceClip.InSec);
            var end = Math.Min(duration, clip.OutSec - sourceClip.InSec);
            // Segments under one second are not rendered.
            if (end - start < 1) continue;
            segments.Add(new HighlightReelSegment(
                sourceClip.Path,
                new HighlightV21InboxSourceRange(start, end),
                clip.CropCx));
        }
        return segments;
    }

    /// <summary>
    /// Maps a stored clip start into the current session timeline.
    /// </summary>
    /// <param name="session">The session.</param>
    /// <param name="clip">The stored clip.</param>
    /// <returns>The session-time range.</returns>
    public static (double Start, double End) ClipSessionRange(
        HighlightV21InboxSession session,
        HighlightClipManifestClip clip)
    {
        // Stored clip times in source-backed sessions are in source time, so the session offset is
        // added.
        return session.HasSourcePath
            ? (clip.InSec + session.SourceOffsetSec, clip.OutSec + session.SourceOffsetSec)
            : (clip.InSec, clip.OutSec);
    }
}

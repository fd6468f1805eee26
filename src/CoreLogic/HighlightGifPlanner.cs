namespace SelvoNor.CoreLogic;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>Window of a clip to render as an animated GIF.</summary>
public sealed record HighlightGifPlan(
    string EventId,
    double StartSec,
    double DurationSec,
    int Fps,
    int Width,
    int FrameCount);

/// <summary>
/// Picks the best moment for a GIF and plans a short window around its peak.
/// </summary>
public static class HighlightGifPlanner
{
    /// <summary>Top-ranked event with finite, non-empty timing; <c>null</c> when none.</summary>
    public static HighlightMoment? BestEvent(IEnumerable<HighlightMoment> events)
        => HighlightReelMath.Ranked(events.Where(e =>
                double.IsFinite(e.Start)
                && double.IsFinite(e.End)
                && double.IsFinite(e.Peak)
                && e.End > e.Start))
            .FirstOrDefault();

    /// <summary>
    /// <c>null</c> when the clip is invalid or shorter than half a second, or the peak
    /// is not finite. The duration is clamped to the policy limits and the clip length;
    /// the window leads the peak by <c>GifLeadFraction</c> and stays inside the clip.
    /// </summary>
    public static HighlightGifPlan? Plan(
        HighlightMoment ev,
        double clipStartSec,
        double clipEndSec,
        double? requestedSec = null,
        HighlightReelPolicy? policy = null)
    {
        policy ??= HighlightReelPolicy.Default;
        if (!double.IsFinite(clipStartSec) || !double.IsFinite(clipEndSec)
            || !(clipEndSec - clipStartSec >= 0.5) || !double.IsFinite(ev.Peak))
        {
            return null;
        }

        double span = clipEndSec - clipStartSec;
        // Frame cap as seconds: for example 60 frames at 12 fps allows 5 s.
        double frameCapSec = (double)policy.GifMaxFrames / policy.GifFps;
        double duration = requestedSec is { } req && double.IsFinite(req)
            ? req
            : policy.GifDefaultSec;
        // Duration is raised to 0.5 s, then capped by GifMaxSec, the frame cap and the clip
        // length; span is at least 0.5, so the result is at least 0.5 only when the policy caps
        // are too.
        duration = Math.Min(Math.Min(Math.Min(Math.Max(duration, 0.5), policy.GifMaxSec), frameCapSec), span);

        // A peak outside the clip is pulled to the nearest clip edge.
        double peak = Math.Min(Math.Max(ev.Peak, clipStartSec), clipEndSec);
        // Start is relative to the clip. With peak 10, clip start 6, duration 4 and lead 0.25,
        // start = 10 - 1 - 6 = 3, which is then capped at span - duration so the window ends
        // inside the clip.
        double start = Math.Min(
            Math.Max(peak - duration * policy.GifLeadFraction - clipStartSec, 0.0),
            span - duration);
        // Frames are floored and kept at one or more, never above GifMaxFrames.
        int frames = Math.Max(1, Math.Min(policy.GifMaxFrames, (int)Math.Floor(duration * policy.GifFps)));

        return new HighlightGifPlan(
            ev.Id,
            HighlightReelMath.Round6(start),
            HighlightReelMath.Round6(duration),
            policy.GifFps,
            policy.GifWidth,
            frames);
    }
}

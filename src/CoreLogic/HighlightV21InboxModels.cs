using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// One captured session as the V2.1 modeless inbox sees it.
///
/// A session is either pending (`Result == null`: `result.json` not written
/// yet) or complete. A directory whose folder name is not a capture session
/// never becomes one of these.
public sealed record HighlightV21InboxSession(
    string Id,
    string Directory,
    DateTimeOffset? StartedAt,
    string? SourcePath,
    double SourceOffsetSec,
    HighlightSessionResult? Result,
    HighlightV21InboxFeedback Feedback,
    HighlightPreset? AnalyzedPreset = null,
    HighlightClipManifest? Manifest = null)
{
    public bool IsPending => Result is null;

    /// Events the user has not deleted (kept events stay visible, marked).
    public IReadOnlyList<HighlightMoment> VisibleEvents
    {
        get
        {
            // A pending session has no result, so it shows no events.
            var events = Result?.Events ?? Array.Empty<HighlightMoment>();
            var decisions = Feedback.Decisions;
            // An event with no decision, or any decision other than "deleted", stays visible.
            return events.Where(item =>
                !decisions.TryGetValue(item.Id, out var decision) || decision != "deleted").ToArray();
        }
    }

    public bool IsKept(HighlightMoment item) =>
        Feedback.Decisions.TryGetValue(item.Id, out var decision) && decision == "kept";

    /// True when there is a real source video to extract clips from.
    public bool HasSourcePath => !string.IsNullOrEmpty(SourcePath);

    /// <summary>
    /// Shifts the moment by this session's source offset; null when the range is unusable.
    /// </summary>
    public HighlightV21InboxSourceRange? SourceRange(HighlightMoment item) =>
        HighlightV21InboxTime.SourceRange(item.Start, item.End, SourceOffsetSec);
}

/// Time labels for timeline rows and tooltips.
public static class HighlightV21InboxTime
{
    /// Session-relative source range for the clip extractor:
    /// `start - sourceOffset` / `end - sourceOffset`. Null for a range the
    /// extractor could not use.
    public static HighlightV21InboxSourceRange? SourceRange(double start, double end, double offsetSec)
    {
        if (!double.IsFinite(start) || !double.IsFinite(end) || !double.IsFinite(offsetSec))
        {
            return null;
        }
        var clipStart = Math.Max(0.0, start - offsetSec);
        var clipEnd = end - offsetSec;
        // Ranges of half a second or less are dropped; e.g. start 10.2, end 10.6, offset 0 gives a
        // 0.4 s span and null. A start before the offset clamps to 0.
        return clipEnd > clipStart + 0.5 ? new HighlightV21InboxSourceRange(clipStart, clipEnd) : null;
    }

    public static string Clock(double seconds)
    {
        // Negative, non-finite and huge values are clamped before the int cast so the cast cannot
        // overflow; e.g. 3725.9 truncates to 3725 and prints "1:02:05", 65 prints "1:05".
        var whole = double.IsFinite(seconds) ? (int)Math.Max(0.0, Math.Min(seconds, int.MaxValue)) : 0;
        return whole >= 3600
            ? string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", whole / 3600, whole % 3600 / 60, whole % 60)
            : string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", whole / 60, whole % 60);
    }
}

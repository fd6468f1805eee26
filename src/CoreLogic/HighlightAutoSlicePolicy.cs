/*
 * Decides when a session's highlight clips are sliced automatically and how their files are named.
 * Gate picks the next step from the saved manifest, the feedback and whether the source exists,
 * comparing the Signature of the live events with the manifest's. Reuse and Pending split planned
 * clips into ones already on disk and ones still to cut. FinalState and Progress summarise the
 * run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SelvoNor.CoreLogic;

public sealed record HighlightAutoSliceReuse(
    IReadOnlyList<HighlightClipManifestClip> Kept,
    IReadOnlyList<string> Discard);

public static class HighlightAutoSlicePolicy
{
    public const string LibraryFolderName = "Highlights";
    public const string EnabledSettingKey = "HlAutoSliceEnabled";
    public const string ReelLandscapeName = "Reel.mp4";
    public const string ReelPortraitName = "Reel-portrait.mp4";

    /// <summary>
    /// An event stays live unless the feedback marks it "deleted"; an event with no decision or any
    /// other value stays.
    /// </summary>
    public static IReadOnlyList<HighlightMoment> LiveEvents(HighlightSessionResult result, HighlightV21InboxFeedback feedback)
        => result.Events.Where(e => !feedback.Decisions.TryGetValue(e.Id, out var decision) || decision != "deleted").ToArray();

    /// <summary>
    /// Event "a" from 3 to 7.5 gives "a:3.0:7.5", joined to the others with "|", so any change of
    /// id, order or time changes the result.
    /// </summary>
    public static string Signature(IEnumerable<HighlightMoment> events)
        => string.Join("|", events.Select(e => $"{e.Id}:{SwiftDouble(e.Start)}:{SwiftDouble(e.End)}"));

    /// Swift's Double description: integral values print as "12.0", others shortest round-trip.
    public static string SwiftDouble(double value)
    {
        if (double.IsNaN(value)) return "nan";
        if (double.IsPositiveInfinity(value)) return "inf";
        if (double.IsNegativeInfinity(value)) return "-inf";
        // Whole values below 1e16 in magnitude print with no exponent plus ".0"; larger or
        // fractional ones use round-trip formatting, so 12.5 stays "12.5".
        if (value == Math.Floor(value) && Math.Abs(value) < 1e16)
            return value.ToString("0", CultureInfo.InvariantCulture) + ".0";
        return value.ToString("R", CultureInfo.InvariantCulture);
    }

    public static HighlightAutoSliceGate Gate(
        HighlightV21InboxFeedback feedback,
        string sourcePath,
        string signature,
        HighlightClipManifest? previous,
        bool sourceExists,
        Func<bool> claimFailureRetry)
    {
        // Order matters here. A missing source path or a dismissed session skips first. For a
        // manifest with the same signature, ready skips, and failed only continues when
        // claimFailureRetry returns true; that is the only case in which the callback runs.
        if (string.IsNullOrEmpty(sourcePath)) return HighlightAutoSliceGate.Skip;
        if (feedback.Dismissed) return HighlightAutoSliceGate.Skip;
        if (previous is not null && previous.Signature == signature)
        {
            if (previous.State == "ready") return HighlightAutoSliceGate.Skip;
            if (previous.State == "failed" && !claimFailureRetry()) return HighlightAutoSliceGate.Skip;
        }
        if (!sourceExists)
        {
            // A missing source with a manifest already waiting on this signature gives
            // StillWaiting; any other missing source gives WaitSource.
            if (previous is not null && previous.State == "waiting_source" && previous.Signature == signature)
                return HighlightAutoSliceGate.StillWaiting;
            return HighlightAutoSliceGate.WaitSource;
        }
        return HighlightAutoSliceGate.Slice;
    }

    public static HighlightClipManifest WaitingManifest(string sourcePath, string signature)
        => new("waiting_source", sourcePath, null, 0, Array.Empty<HighlightClipManifestClip>(), signature, null, null, null, 1);

    public static HighlightAutoSliceReuse Reuse(
        HighlightClipManifest? previous,
        HighlightClipPlanResult plan,
        HighlightV21InboxFeedback feedback,
        Func<string, bool> fileExists)
    {
        var kept = new List<HighlightClipManifestClip>();
        var discard = new List<string>();
        foreach (var old in previous?.Clips ?? Array.Empty<HighlightClipManifestClip>())
        {
            // An old clip is kept when its event is still planned with in and out points within 1
            // ms, or the user kept it and it is still planned, and in both cases its file must
            // exist. Otherwise its path is discarded unless the user kept it, so such user-kept
            // clips land in neither list.
            var current = plan.Clips.FirstOrDefault(c => c.EventId == old.EventId);
            var unchanged = current is not null
                && Math.Abs(current.InSec - old.InSec) < 0.001
                && Math.Abs(current.OutSec - old.OutSec) < 0.001;
            var keptByUser = feedback.Decisions.TryGetValue(old.EventId, out var decision) && decision == "kept";
            if ((unchanged || (keptByUser && current is not null)) && fileExists(old.Path))
                kept.Add(old);
            else if (!keptByUser)
                discard.Add(old.Path);
        }
        return new HighlightAutoSliceReuse(kept, discard);
    }

    public static IReadOnlyList<HighlightClipPlan> Pending(HighlightClipPlanResult plan, HighlightClipManifest manifest)
        => plan.Clips.Where(c => manifest.Clips.All(done => done.EventId != c.EventId)).ToArray();

    /// <summary>
    /// Failures only fail the run when no clip was made: 2 failures with 3 clips gives "ready".
    /// </summary>
    public static string FinalState(int failures, int clipCount) => failures > 0 && clipCount == 0 ? "failed" : "ready";

    /// <summary>
    /// Rank 0, category "Goal" and InSec 75.4 give "HL-01-Goal-01m15s.mp4".
    /// </summary>
    public static string ClipFileName(HighlightClipPlan clip)
        => string.Format(CultureInfo.InvariantCulture, "HL-{0:00}-{1}-{2}.mp4", clip.Rank + 1, SafeFilePart(clip.Category), FileClock(clip.InSec));

    public static string FileClock(double seconds)
    {
        // Negative or non-finite seconds become 0 and fractions are dropped; minutes do not wrap
        // into hours, so 3725 gives "62m05s".
        var total = double.IsFinite(seconds) ? (int)Math.Max(0, Math.Min(seconds, 2147483647)) : 0;
        return string.Format(CultureInfo.InvariantCulture, "{0:00}m{1:00}s", total / 60, total % 60);
    }

    public static string? LibraryDirectory(string? recordingRoot, string sessionDirectory)
    {
        if (string.IsNullOrWhiteSpace(recordingRoot)) return null;
        // Trimming trailing separators lets GetFileName return the session folder's own name; an
        // empty name yields null.
        var name = Path.GetFileName(sessionDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        return string.IsNullOrEmpty(name) ? null : Path.Combine(recordingRoot, LibraryFolderName, name);
    }

    public static IReadOnlyList<HighlightV21InboxSourceRange> ReelSourceRanges(
        HighlightReelPlan plan, double sourceOffsetSec, double? durationSec)
        => ReelSourceClips(plan, sourceOffsetSec, durationSec).Select(item => item.Range).ToList();

    public static IReadOnlyList<(HighlightV21InboxSourceRange Range, double? CropCx)> ReelSourceClips(
        HighlightReelPlan plan, double sourceOffsetSec, double? durationSec)
    {
        var ranges = new List<(HighlightV21InboxSourceRange Range, double? CropCx)>();
        foreach (var clip in plan.Clips)
        {
            // Times are shifted by the source offset, then clamped to 0 at the start and to a
            // positive finite duration at the end, and ranges under 1 s are dropped. InSec 10,
            // OutSec 20 and offset 15 give 0 to 5; offset 19.5 would give 0 to 0.5, which is
            // dropped.
            var start = Math.Max(0, clip.InSec - sourceOffsetSec);
            var end = clip.OutSec - sourceOffsetSec;
            if (durationSec is { } duration && double.IsFinite(duration) && duration > 0) end = Math.Min(end, duration);
            if (end - start >= 1.0) ranges.Add((new HighlightV21InboxSourceRange(start, end), clip.CropCx));
        }
        return ranges;
    }

    public static HighlightV21InboxFeedback KeepAll(HighlightV21InboxFeedback feedback, HighlightClipManifest? manifest)
    {
        var result = feedback;
        foreach (var clip in manifest?.Clips ?? Array.Empty<HighlightClipManifestClip>())
            if (!result.Decisions.TryGetValue(clip.EventId, out var decision) || decision != "deleted")
                result = result.WithKeptExport(clip.EventId, clip.Path);
        return result;
    }

    public static (string State, int Done, int Planned) Progress(HighlightClipManifest manifest, Func<string, bool> fileExists)
        => (manifest.State, manifest.Clips.Count(c => fileExists(c.Path)), manifest.Planned);

    private static string SafeFilePart(string? text)
    {
        if (string.IsNullOrEmpty(text)) return "other";
        var invalid = Path.GetInvalidFileNameChars();
        // Characters invalid in file names on this platform, plus '/', '\\' and ':', become '_';
        // empty or blank text becomes "other".
        var cleaned = new string(text.Select(c => invalid.Contains(c) || c is '/' or '\\' or ':' ? '_' : c).ToArray()).Trim();
        return cleaned.Length == 0 ? "other" : cleaned;
    }
}

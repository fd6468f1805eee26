using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SelvoNor.CoreLogic;

/// Session noticing and feedback IO for the v2.1 modeless inbox.
public static class HighlightV21InboxStore
{
    public const string FeedbackFileName = "feedback.json";

    /// Directory names the recorder writes: `<yyyyMMdd-HHmmss>` with an
    /// optional same-second suffix.
    private static readonly Regex SessionName =
        new(@"^\d{8}-\d{6}(-\d+)?$", RegexOptions.CultureInvariant);

    public static bool IsSessionDirectoryName(string name) =>
        name is not null && SessionName.IsMatch(name);

    /// `HighlightSessions` under the local data root. Null when the data
    /// root is unavailable; the caller treats it exactly like an
    /// unreadable disk.
    public static string? SessionsRoot(string? localDataRoot) =>
        string.IsNullOrWhiteSpace(localDataRoot)
            ? null
            : Path.Combine(localDataRoot, "HighlightSessions");

    /// Newest first; same-second collisions are ordered by their suffix.
    public static int CompareNewestFirst(string a, string b)
    {
        var prefixA = a.Length < 15 ? a : a[..15];
        var prefixB = b.Length < 15 ? b : b[..15];
        // The first 15 characters are the timestamp; with fixed-width digits the ordinal order of
        // b against a puts later times first.
        var order = string.CompareOrdinal(prefixB, prefixA);
        return order != 0 ? order : Suffix(b).CompareTo(Suffix(a));
    }

    private static int Suffix(string name)
    {
        // A name without a suffix ranks as 1, so it sorts after a same-second "-2" or higher when
        // newest first.
        if (name.Length <= 16)
        {
            return 1;
        }
        // The regex owns the "-digits" shape; a run too long for an int
        // maps to 0 instead of throwing out of the sort.
        return int.TryParse(
            name.AsSpan(16), NumberStyles.None, CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : 0;
    }

    /// The fallback for `startedAt` when `meta.json` cannot supply one.
    public static DateTimeOffset? StartedAtFromName(string name)
    {
        if (name.Length < 15)
        {
            return null;
        }
        // The name holds local time, so it is read as local and not UTC.
        return DateTime.TryParseExact(
            name[..15], "yyyyMMdd-HHmmss", CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeLocal, out var parsed)
            ? new DateTimeOffset(parsed)
            : null;
    }

    /// Every session directory under the inbox root, newest first, with
    /// directories whose name is not a session name excluded.
    public static IReadOnlyList<HighlightV21InboxSession> LoadSessions(string root)
    {
        if (string.IsNullOrEmpty(root))
        {
            return Array.Empty<HighlightV21InboxSession>();
        }
        string[] entries;
        try
        {
            // A missing root is an empty inbox, not an error.
            if (!Directory.Exists(root))
            {
                return Array.Empty<HighlightV21InboxSession>();
            }
            entries = Directory.GetDirectories(root);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return Array.Empty<HighlightV21InboxSession>();
        }
        var names = entries
            .Select(path => Path.GetFileName(path))
            .Where(IsSessionDirectoryName)
            .ToList();
        // Sorting names before loading avoids reading files just to order them.
        names.Sort(CompareNewestFirst);
        return names.Select(name => LoadSession(Path.Combine(root, name))).ToArray();
    }

    /// One session's merged noticing state. A missing or unreadable
    /// `result.json` is the pending state, not an error.
    public static HighlightV21InboxSession LoadSession(string directory)
    {
        var name = Path.GetFileName(directory);
        var metaData = Read(Path.Combine(directory, "meta.json"));
        // Each file is optional and parsed alone; one bad file does not hide the others.
        var meta = metaData is null ? null : HighlightV21InboxCodec.ParseMeta(metaData);
        var resultData = Read(Path.Combine(directory, "result.json"));
        var result = resultData is null ? null : HighlightV21InboxCodec.ParseResult(resultData);
        var feedbackData = Read(Path.Combine(directory, FeedbackFileName));
        var feedback = feedbackData is null ? null : HighlightV21InboxCodec.ParseFeedback(feedbackData);
        HighlightPreset? preset = null;
        var presetText = Read(Path.Combine(directory, "preset.txt"));
        // Trimmed so a trailing newline in the file still matches a preset name.
        if (presetText is not null && HighlightPresetNames.TryParse(presetText.Trim(), out var parsed))
        {
            preset = parsed;
        }
        return new HighlightV21InboxSession(
            Id: name,
            Directory: directory,
            StartedAt: meta?.StartedAt ?? StartedAtFromName(name),
            SourcePath: meta?.SourcePath,
            SourceOffsetSec: meta?.SourceOffsetSec ?? 0.0,
            Result: result,
            Feedback: feedback ?? HighlightV21InboxFeedback.Empty,
            AnalyzedPreset: preset,
            Manifest: HighlightClipManifestCodec.Load(directory));
    }

    /// Writes `feedback.json` through a `.tmp` file that then replaces the
    /// target; on a disk error the `.tmp` is removed when possible.
    /// Returns false on a disk error.
    public static bool WriteFeedback(string directory, HighlightV21InboxFeedback feedback)
    {
        var path = Path.Combine(directory, FeedbackFileName);
        var temporary = path + ".tmp";
        try
        {
            // The full content lands in the temporary file first, so a failed write never leaves a
            // half-written `feedback.json`.
            File.WriteAllBytes(temporary, HighlightV21InboxCodec.EncodeFeedback(feedback));
            // Replace, not delete-then-move: the directory can already
            // hold a `feedback.json`.
            File.Move(temporary, path, overwrite: true);
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // Cleanup failure is swallowed; the caller only learns that the write failed.
            try { File.Delete(temporary); } catch (Exception cleanupError) when (cleanupError is IOException or UnauthorizedAccessException) { }
            return false;
        }
    }

    /// Null when the file is missing or cannot be read.
    private static string? Read(string path)
    {
        try
        {
            // Exists and read can race with deletion; the catch turns that into a missing file.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}

/*
 * Turns clips cut during recording, plus optional replay-save clips, into session events, then
 * writes the clips.json manifest, feedback and result.json that describe them. Describe normalises
 * a trigger into a clip, Events places each clip on the session timeline and scores it, and Result
 * merges replay moments with those live events. Manifest and Feedback pair live events with clips
 * by position, which works because the same clips and reserved replay ids always regenerate the
 * same event ids. WriteSession runs these steps in order for a finished session, and
 * AppendReplayClip later adds one replay clip to the files it wrote.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SelvoNor.CoreLogic
{
    /// <summary>Clips already cut during recording, and the index that turns them into reviewable moments.</summary>
    public static class HighlightLiveClipLedger
    {
        /// <summary>
        /// Builds a clip from a trigger; non-finite or negative times become 0 and a null path
        /// becomes empty. Manual clips are tagged manual, and only the text trigger takes its
        /// category from semanticCategory. Every other listed trigger is auto with category other
        /// and one reason naming its signal, and an unlisted trigger gets no reason at all.
        /// </summary>
        public static HighlightLiveClip Describe(
            double triggerSec,
            double durationSec,
            string path,
            HighlightLiveTrigger trigger,
            string? semanticCategory = null)
        {
            double trigger0 = double.IsFinite(triggerSec) ? System.Math.Max(0, triggerSec) : 0;
            double duration = double.IsFinite(durationSec) ? System.Math.Max(0, durationSec) : 0;
            string origin, category;
            string[] reasons;
            switch (trigger)
            {
                case HighlightLiveTrigger.Manual:
                    (origin, category, reasons) = ("manual", "manual", new[] { "manual" });
                    break;
                case HighlightLiveTrigger.Audio:
                    (origin, category, reasons) = ("auto", "other", new[] { "audio_spike" });
                    break;
                case HighlightLiveTrigger.Visual:
                    (origin, category, reasons) = ("auto", "other", new[] { "motion_spike" });
                    break;
                case HighlightLiveTrigger.Text:
                    (origin, category, reasons) = (
                        "auto",
                        HighlightV21InboxLabels.KnownCategory(HighlightShadowRecorder.NormalizeSemanticCategory(semanticCategory)),
                        new[] { "text_evidence" });
                    break;
                case HighlightLiveTrigger.Fusion:
                    (origin, category, reasons) = ("auto", "other", new[] { "audio_visual_sync" });
                    break;
                default:
                    (origin, category, reasons) = ("auto", "other", System.Array.Empty<string>());
                    break;
            }
            return new HighlightLiveClip(trigger0, duration, path ?? "", origin, category, reasons);
        }

        /// <summary>
        /// One reviewable event per clip, positioned where that clip sits on the session
        /// timeline and scored by the best moment it contains.
        /// </summary>
        public static IReadOnlyList<HighlightMoment> Events(
            IReadOnlyList<HighlightLiveClip> clips,
            IReadOnlyList<HighlightTimelinePoint>? timeline,
            IEnumerable<string>? reservedIds = null)
        {
            // Reserved ids, such as replay moment ids, are seeded into the set so live ids
            // generated below never collide with them; comparison is ordinal.
            var ids = new HashSet<string>(reservedIds ?? System.Array.Empty<string>(), System.StringComparer.Ordinal);
            var events = new List<HighlightMoment>(clips.Count);
            foreach (HighlightLiveClip clip in clips)
            {
                double trigger = clip.TriggerSec;
                // The clip is taken to end at its trigger, so it covers the duration before it,
                // floored at 0. For example, trigger 30 with duration 10 gives start 20, and the
                // peak is 2 s before the trigger (28). With duration 3 the peak is half the
                // duration back, at 28.5.
                double start = System.Math.Max(0, trigger - clip.DurationSec);
                double peak = System.Math.Max(start, trigger - System.Math.Min(2, clip.DurationSec / 2));
                // Ids come from the whole-second trigger, and a clash appends -2, -3 and so on;
                // triggers 30.4 and 30.9 give 0-30 and 0-30-2. Because ids depend only on clip
                // order and reserved ids, LiveEventsInClipOrder can regenerate them identically.
                string id = "0-" + ((long)System.Math.Floor(trigger)).ToString(CultureInfo.InvariantCulture);
                string baseId = id;
                for (int suffix = 2; !ids.Add(id); suffix++) id = baseId + "-" + suffix.ToString(CultureInfo.InvariantCulture);
                // Manual clips always score 1; others take the best timeline score between start
                // and trigger inclusive.
                double score = clip.IsManual ? 1.0 : MaxScore(timeline, start, trigger);
                events.Add(new HighlightMoment(id, start, trigger, peak, score, clip.Category, clip.Reasons, clip.Kind));
            }
            return events;
        }

        /// <summary>
        /// Points count on the closed interval from start to end, and non-finite scores are
        /// skipped. Since max starts at 0, a negative score or an empty or null timeline yields 0.
        /// The result is clamped to 0..1.
        /// </summary>
        static double MaxScore(IReadOnlyList<HighlightTimelinePoint>? timeline, double start, double end)
        {
            double max = 0;
            foreach (HighlightTimelinePoint point in timeline ?? System.Array.Empty<HighlightTimelinePoint>())
            {
                if (!(point.T < start) && !(point.T > end) && double.IsFinite(point.Score) && point.Score > max) max = point.Score;
            }
            return System.Math.Clamp(max, 0, 1);
        }

        public static HighlightSessionResult Result(
            HighlightSessionResult? analyzed,
            IReadOnlyList<HighlightLiveClip> clips,
            IReadOnlyList<HighlightReplayClip>? replayClips = null)
        {
            // Without an analysis there is no timeline, so every non-manual live event scores 0.
            IReadOnlyList<HighlightTimelinePoint> timeline = analyzed?.Timeline ?? System.Array.Empty<HighlightTimelinePoint>();
            var replayEvents = (replayClips ?? System.Array.Empty<HighlightReplayClip>()).Select(c => c.Moment).ToList();
            // Replay moments come first and their ids are reserved, so live ids stay distinct from
            // them.
            List<HighlightMoment> events = replayEvents.Concat(Events(clips, timeline, replayEvents.Select(e => e.Id))).ToList();
            // Sorting happens only when replays exist; otherwise events stay in clip order, which
            // lets Manifest and Feedback pair them with clips by index.
            if (replayEvents.Count > 0)
            {
                events = events.OrderBy(e => e.Start).ThenBy(e => e.Id, System.StringComparer.Ordinal).ToList();
            }
            return new HighlightSessionResult(
                analyzed?.V ?? 1,
                analyzed?.PolicyVersion ?? HighlightPolicy.Default.Version,
                events,
                timeline);
        }

        public static HighlightClipManifest Manifest(
            IReadOnlyList<HighlightMoment> events,
            IReadOnlyList<HighlightLiveClip> clips,
            IReadOnlyList<HighlightReplayClip>? replayClips = null)
        {
            replayClips ??= System.Array.Empty<HighlightReplayClip>();
            // live[i] must be the event for clips[i]; the loop below stops at the shorter list if
            // the lengths differ.
            List<HighlightMoment> live = LiveEventsInClipOrder(events, clips, replayClips);
            var manifestClips = new List<HighlightClipManifestClip>(clips.Count + replayClips.Count);
            foreach (HighlightReplayClip clip in replayClips)
            {
                // Replay clips go first with their own in and out times; the last argument is each
                // clip's position in the manifest list.
                manifestClips.Add(new HighlightClipManifestClip(clip.Moment.Id, clip.Path, clip.InSec, clip.OutSec, manifestClips.Count));
            }
            for (int index = 0; index < clips.Count && index < live.Count; index++)
            {
                // Live clips are bounded by their event's start and end rather than by the clip's
                // own fields.
                manifestClips.Add(new HighlightClipManifestClip(live[index].Id, clips[index].Path, live[index].Start, live[index].End, manifestClips.Count));
            }
            string? directory = null;
            // The library directory is the first non-empty directory of any clip path, checking
            // replay paths before live ones; if none is found it stays null.
            foreach (string path in replayClips.Select(c => c.Path).Concat(clips.Select(c => c.Path)))
            {
                directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory)) break;
            }
            return new HighlightClipManifest(
                "ready",
                null,
                string.IsNullOrEmpty(directory) ? null : directory,
                manifestClips.Count,
                manifestClips,
                HighlightAutoSlicePolicy.Signature(events));
        }

        static List<HighlightMoment> LiveEventsInClipOrder(
            IReadOnlyList<HighlightMoment> events,
            IReadOnlyList<HighlightLiveClip> clips,
            IReadOnlyList<HighlightReplayClip> replayClips)
        {
            // With no replays, the events came straight from Events in clip order and are returned
            // as a copy. Otherwise they were sorted by start, so live events are regenerated in
            // clip order with the same reserved replay ids. Each regenerated event is then swapped
            // for the stored event with the same id, keeping its score and fields.
            if (replayClips.Count == 0)
            {
                return events.ToList();
            }
            // GroupBy keeps only the first event per id, so duplicate ids cannot make ToDictionary
            // throw.
            var byId = events
                .GroupBy(e => e.Id, System.StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.First(), System.StringComparer.Ordinal);
            // The null timeline only changes scores, and the lookup replaces those whenever an id
            // matches.
            return Events(clips, null, replayClips.Select(c => c.Moment.Id))
                .Select(e => byId.TryGetValue(e.Id, out HighlightMoment? source) ? source : e)
                .ToList();
        }

        public static HighlightV21InboxFeedback Feedback(
            IReadOnlyList<HighlightMoment> events,
            IReadOnlyList<HighlightLiveClip> clips,
            IReadOnlyList<HighlightReplayClip>? replayClips = null)
        {
            replayClips ??= System.Array.Empty<HighlightReplayClip>();
            List<HighlightMoment> live = LiveEventsInClipOrder(events, clips, replayClips);
            // Each live clip is recorded as a kept export under its event id; replay clips get no
            // feedback entry here.
            HighlightV21InboxFeedback feedback = HighlightV21InboxFeedback.Empty;
            for (int index = 0; index < clips.Count && index < live.Count; index++)
            {
                feedback = feedback.WithKeptExport(live[index].Id, clips[index].Path);
            }
            return feedback;
        }

        /// <summary>Writes the live clips' manifest, feedback and result into the session directory.</summary>
        public static HighlightSessionResult? WriteSession(
            string directory,
            HighlightSessionResult? analyzed,
            IReadOnlyList<HighlightLiveClip> clips,
            System.Action<string>? log = null,
            IReadOnlyList<HighlightReplayClip>? replayClips = null)
        {
            replayClips ??= System.Array.Empty<HighlightReplayClip>();
            // Without a directory or any clip, nothing is written and null is returned.
            if (string.IsNullOrEmpty(directory) || clips.Count + replayClips.Count == 0) return null;
            HighlightSessionResult result = Result(analyzed, clips, replayClips);
            // The manifest is written first, and if it fails the method stops before writing
            // feedback or result; a feedback failure is only logged.
            if (!HighlightClipManifestCodec.Save(directory, Manifest(result.Events, clips, replayClips)))
            {
                log?.Invoke("[HighlightShadow] cannot write clips.json for live clips");
                return null;
            }
            if (!HighlightV21InboxStore.WriteFeedback(directory, Feedback(result.Events, clips, replayClips)))
            {
                log?.Invoke("[HighlightShadow] cannot write feedback.json for live clips");
            }
            string file = Path.Combine(directory, "result.json");
            string tempFile = file + ".tmp";
            try
            {
                // The result is written to a .tmp file and then moved over result.json with
                // overwrite, so a failed write does not leave a half-written result.json. On
                // failure the temp file is deleted on a best-effort basis, ignoring further IO
                // errors.
                File.WriteAllBytes(tempFile, HighlightShadowRecorder.EncodeResult(result));
                File.Move(tempFile, file, true);
            }
            catch (System.Exception ex) when (ex is System.IO.IOException || ex is System.UnauthorizedAccessException)
            {
                try { File.Delete(tempFile); } catch (System.IO.IOException) { } catch (System.UnauthorizedAccessException) { }
                log?.Invoke("[HighlightShadow] cannot write live-clip result: " + ex.Message);
                return null;
            }
            return result;
        }

        /// <summary>Append a late replay-save clip to an already-written live session.</summary>
        public static bool AppendReplayClip(
            string directory,
            HighlightReplayClip clip,
            System.Action<string>? log = null)
        {
            if (string.IsNullOrEmpty(directory)) return false;
            string file = Path.Combine(directory, "result.json");
            HighlightSessionResult? existing = null;
            try
            {
                if (File.Exists(file)) existing = HighlightV21InboxCodec.ParseResult(File.ReadAllText(file));
            }
            catch (System.Exception ex) when (ex is System.IO.IOException || ex is System.UnauthorizedAccessException)
            {
                log?.Invoke("[HighlightShadow] cannot read result for late replay clip: " + ex.Message);
                return false;
            }
            // A missing result.json leaves existing null, so there is no session to append to.
            if (existing == null) return false;
            // Appending the same clip twice would put a duplicate onto the catalogue.
            if (existing.Events.Any(e => e.Id == clip.Moment.Id)) return false;
            // The new moment is merged in and re-sorted by start, then by ordinal id, matching the
            // order Result uses when replays exist.
            List<HighlightMoment> events = existing.Events
                .Append(clip.Moment)
                .OrderBy(e => e.Start)
                .ThenBy(e => e.Id, System.StringComparer.Ordinal)
                .ToList();
            HighlightSessionResult updated = existing with { Events = events };
            HighlightClipManifest? savedSnapshot = HighlightClipManifestCodec.Load(directory);
            // The new manifest clip takes the next position index after any saved clips.
            List<HighlightClipManifestClip> clips = (savedSnapshot?.Clips ?? System.Array.Empty<HighlightClipManifestClip>()).ToList();
            clips.Add(new HighlightClipManifestClip(clip.Moment.Id, clip.Path, clip.InSec, clip.OutSec, clips.Count));
            // A saved library path wins; otherwise the directory of the new clip's path is used.
            string? libraryPath = savedSnapshot?.LibraryPath ?? Path.GetDirectoryName(clip.Path);
            // Without a saved manifest, a fresh ready one is built. Otherwise the saved one is
            // copied with its clip list, signature and library path replaced, and Planned never
            // shrinks below its saved value.
            HighlightClipManifest manifest = savedSnapshot == null
                ? new HighlightClipManifest(
                    "ready",
                    null,
                    libraryPath,
                    clips.Count,
                    clips,
                    HighlightAutoSlicePolicy.Signature(events))
                : savedSnapshot with
                {
                    Clips = clips,
                    Planned = System.Math.Max(savedSnapshot.Planned, clips.Count),
                    LibraryPath = libraryPath,
                    Signature = HighlightAutoSlicePolicy.Signature(events),
                };
            // The manifest is saved before result.json; if it cannot be saved, result.json is left
            // as it was.
            if (!HighlightClipManifestCodec.Save(directory, manifest)) return false;
            string tempFile = file + ".tmp";
            try
            {
                // result.json is replaced through a temp file in the same way as in WriteSession.
                File.WriteAllBytes(tempFile, HighlightShadowRecorder.EncodeResult(updated));
                File.Move(tempFile, file, true);
                return true;
            }
            catch (System.Exception ex) when (ex is System.IO.IOException || ex is System.UnauthorizedAccessException)
            {
                try { File.Delete(tempFile); } catch (System.IO.IOException) { } catch (System.UnauthorizedAccessException) { }
                log?.Invoke("[HighlightShadow] cannot write late replay clip: " + ex.Message);
                return false;
            }
        }

        /// <summary>True when the directory's clips.json holds live-clip sources rather than a full-video source.</summary>
        public static bool IsLiveClipManifest(HighlightClipManifest? manifest)
            => manifest is not null && string.IsNullOrEmpty(manifest.SourcePath) && manifest.Clips.Count > 0;

        /// <summary>True when a catalogued session came from clips cut during recording.</summary>
        public static bool IsLiveClipSession(HighlightV21InboxSession session)
            => !session.HasSourcePath && IsLiveClipManifest(session.Manifest);
    }
}

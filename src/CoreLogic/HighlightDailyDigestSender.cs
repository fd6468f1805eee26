/*
 * Holds the inbox feedback for one highlight session as an immutable record of per-event decisions
 * and export paths, plus the session metadata and source-range records. Every change goes through
 * a With method that copies the affected dictionaries and returns a new record, so earlier
 * instances stay unchanged. Each overload that takes a ledger first does the same update as the
 * plain overload. It then forwards one telemetry event only when the ledger is non-null, its
 * telemetry flag is on and a session is given.
 */
using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic
{
    public sealed record HighlightV21InboxMeta(int V, DateTimeOffset? StartedAt, string SourcePath, double SourceOffsetSec);
    public readonly record struct HighlightV21InboxSourceRange(double StartSec, double EndSec)
    {
        /// <summary>
        /// Not clamped: a range from 12.5 to 20 gives 7.5, and an end before the start gives a
        /// negative duration.
        /// </summary>
        public double DurationSec => EndSec - StartSec;
    }

    public sealed record HighlightV21InboxFeedback(
        int V,
        IReadOnlyDictionary<string, string> Decisions,
        IReadOnlyDictionary<string, string> Exports)
    {
        public const string Kept = "kept";
        public const string Deleted = "deleted";

        /// <summary>
        /// One shared instance with version 1. The With methods build new dictionaries instead of
        /// writing into these, so it stays empty.
        /// </summary>
        public static HighlightV21InboxFeedback Empty { get; } = new(
            1,
            new Dictionary<string, string>(StringComparer.Ordinal),
            new Dictionary<string, string>(StringComparer.Ordinal));

        /// <summary>
        /// Not a positional parameter, so deconstruction leaves it out. In this code it is set only
        /// by WithDismissed.
        /// </summary>
        public bool Dismissed { get; init; }

        public HighlightV21InboxFeedback WithDecision(string eventId, string decision)
        {
            // Copy — never mutate a dictionary other code (or a test) may be enumerating.
            var next = new Dictionary<string, string>(Decisions, StringComparer.Ordinal)
            {
                [eventId] = decision
            };
            // The with expression carries Exports and Dismissed over unchanged. Keys compare
            // ordinally, so event ids are case-sensitive.
            return this with { Decisions = next };
        }

        /// <summary>
        /// Records a clip-level keep/delete decision and, when telemetry is enabled and a
        /// session is given, forwards one telemetry event for it.
        /// </summary>
        public HighlightV21InboxFeedback WithDecision(
            string eventId,
            string decision,
            HighlightFeedbackLedger ledger,
            HighlightV21InboxSession session = null,
            HighlightMoment item = null,
            string installId = null,
            string appVersion = null,
            HighlightPreset? preset = null,
            DateTimeOffset? now = null)
        {
            // The decision is stored whether or not telemetry fires, so the result matches the
            // plain overload.
            var next = WithDecision(eventId, decision);
            if (ledger != null && ledger.IsTelemetryEnabled && session != null)
            {
                // Only the exact, case-sensitive Kept and Deleted strings map to an action. Any
                // other decision string is still stored but sends no event.
                var action = decision switch
                {
                    Kept => HighlightFeedbackAction.Kept,
                    Deleted => HighlightFeedbackAction.Deleted,
                    _ => (HighlightFeedbackAction?)null
                };

                if (action is HighlightFeedbackAction value)
                    HighlightV21InboxTelemetry.RecordClipDecision(ledger, value, session, item, installId, appVersion, preset, now);
            }

            return next;
        }

        public HighlightV21InboxFeedback WithKeptExport(string eventId, string exportPath)
        {
            // Exporting implies keeping: an earlier "deleted" for the same event id is overwritten
            // with "kept".
            var decisions = new Dictionary<string, string>(Decisions, StringComparer.Ordinal)
            {
                [eventId] = Kept
            };
            var exports = new Dictionary<string, string>(Exports, StringComparer.Ordinal)
            {
                [eventId] = exportPath
            };
            return this with { Decisions = decisions, Exports = exports };
        }

        /// <summary>
        /// Same persistence as <see cref="WithKeptExport(string, string)"/>, plus a "kept"
        /// telemetry event when telemetry is enabled and a session is given.
        /// </summary>
        public HighlightV21InboxFeedback WithKeptExport(
            string eventId,
            string exportPath,
            HighlightFeedbackLedger ledger,
            HighlightV21InboxSession session = null,
            HighlightMoment item = null,
            string installId = null,
            string appVersion = null,
            HighlightPreset? preset = null,
            DateTimeOffset? now = null)
        {
            var next = WithKeptExport(eventId, exportPath);
            // Unlike WithDecision, there is no mapping here; the event is always Kept.
            if (ledger != null && ledger.IsTelemetryEnabled && session != null)
                HighlightV21InboxTelemetry.RecordClipDecision(ledger, HighlightFeedbackAction.Kept, session, item, installId, appVersion, preset, now);
            return next;
        }

        /// <summary>
        /// Records a session-level dismissal, with a "session ignored" telemetry event
        /// forwarded only when the telemetry flag is on and a session is given.
        /// </summary>
        public HighlightV21InboxFeedback WithDismissed(
            HighlightFeedbackLedger ledger = null,
            HighlightV21InboxSession session = null,
            string installId = null,
            string appVersion = null,
            HighlightPreset? preset = null,
            DateTimeOffset? now = null)
        {
            // The dismissal is recorded even when telemetry is off, and existing decisions and
            // exports are kept.
            var next = this with { Dismissed = true };
            if (ledger != null && ledger.IsTelemetryEnabled && session != null)
                HighlightV21InboxTelemetry.RecordSessionIgnored(ledger, session, installId, appVersion, preset, now);
            return next;
        }
    }
}

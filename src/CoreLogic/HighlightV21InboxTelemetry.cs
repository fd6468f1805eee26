/*
 * Turns Inbox actions (keep or delete a clip, keep all, ignore a session, reel or GIF export,
 * preset change) into feedback events and hands them to the ledger. Each public recorder returns
 * false or zero early when the ledger is null or telemetry is off. Except for `RecordKeepAll`,
 * each also returns early when the install id is not a valid UUID. Otherwise it fills a
 * `HighlightFeedbackEvent` using the shared helpers below for install id, app version, policy
 * version, session mode and primary reason. The outcome is whatever `ledger.Record` returns.
 * `RecordKeepAll` fans out into `RecordClipDecision` once per undecided manifest clip.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// v2.1 Inbox での判断を、スキーマ v1 のフィードバック台帳イベント（<see cref="HighlightFeedbackLedger"/>）として記録する。
/// <para>
/// ソース動画パスがあるセッション、またはマニフェストにクリップの無いセッションは
/// <see cref="HighlightSessionMode.Record"/>、マニフェストのクリップだけのセッションは Replay。
/// </para>
/// </summary>
public static class HighlightV21InboxTelemetry
{
    // 優先リストの既知語が常に勝つ。一致しなければ reasons の記帳順で最初に解釈できるもの。
    private static readonly string[] ReasonPriority = ["manual", "audio_visual_sync", "sustained_action", "audio_spike", "motion_spike", "text_evidence"];

    /// <summary>
    /// Records a per-clip action. A null item still produces an event, with category Other, kind
    /// Auto and no reason, score or duration bucket.
    /// </summary>
    public static bool RecordClipDecision(
        HighlightFeedbackLedger ledger,
        HighlightFeedbackAction action,
        HighlightV21InboxSession session,
        HighlightMoment item,
        string installId,
        string? appVersion = null,
        HighlightPreset? preset = null,
        DateTimeOffset? now = null)
    {
        if (ledger is null || !ledger.IsTelemetryEnabled)
        {
            return false;
        }

        if (!TryResolveInstallId(installId, out var iid))
        {
            return false;
        }

        // The category goes through `KnownCategory` before parsing; anything unparsable is
        // recorded as Other, not left empty.
        var category = item is not null
            && HighlightFeedbackNames.TryParseCategory(HighlightV21InboxLabels.KnownCategory(item.Category), out var parsedCat)
            ? parsedCat
            : HighlightFeedbackCategory.Other;
        // Only the exact string "manual" counts as Manual; any other kind, including null, is
        // Auto.
        var kind = item?.Kind == "manual"
            ? HighlightClipKind.Manual
            : HighlightClipKind.Auto;
        var durSec = item is null
            ? (double?)null
            : Math.Max(0, item.End - item.Start);
        var ev = new HighlightFeedbackEvent(
            InstallId: iid,
            Platform: HighlightTelemetryPlatform.Windows,
            AppVersion: NormalizeAppVersion(appVersion),
            Action: action,
            PolicyVersion: PolicyVersionFor(session),
            OccurredAt: HighlightFeedbackLedger.FormatIso8601Utc(now ?? DateTimeOffset.UtcNow),
            Preset: (preset ?? session.AnalyzedPreset),
            DetectorMode: HighlightDetectorMode.HeuristicV2,
            ModelVersion: HighlightModelVersion.None,
            ClipKind: kind,
            Category: category,
            ReasonPrimary: item is null ? null : PrimaryReason(item),
            ScoreBucket: item is null ? null : HighlightFeedbackLedger.ScoreBucketFor(item.Score),
            SessionMode: SessionModeFor(session),
            DurationSecBucket:
                durSec is { } d ? HighlightFeedbackLedger.DurationSecBucketFor(d) : null);

        return ledger.Record(ev, now);
    }

    /// <summary>
    /// Returns how many Kept events the ledger actually accepted, not how many clips the manifest
    /// has.
    /// </summary>
    public static int RecordKeepAll(
        HighlightFeedbackLedger ledger,
        HighlightV21InboxSession session,
        HighlightClipManifest manifest,
        string installId,
        string? appVersion = null,
        HighlightPreset? preset = null,
        DateTimeOffset? now = null)
    {
        if (ledger is null || !ledger.IsTelemetryEnabled || manifest is null)
        {
            return 0;
        }

        // Events are grouped by id and the first of each is kept, so duplicate ids do not make
        // `ToDictionary` throw.
        var byId = (session.Result?.Events ?? [])
            .GroupBy(e => e.Id, StringComparer.Ordinal)
            .Select(g => g.First())
            .ToDictionary(e => e.Id, StringComparer.Ordinal);

        var recorded = 0;
        foreach (var clip in manifest.Clips)
        {
            // Clips already marked "deleted" or "kept" are skipped. For example, a manifest of 3
            // clips with one already kept records at most 2 events.
            if (session.Feedback.Decisions.TryGetValue(clip.EventId, out var d) && d is "deleted" or "kept")
            {
                continue;
            }

            byId.TryGetValue(clip.EventId, out var item);
            var end = Math.Max(0, clip.OutSec - clip.InSec);
            // A clip with no matching event gets a placeholder moment from its in/out seconds,
            // with category "other", no reasons and kind "auto". An inverted in/out pair becomes
            // zero length.
            var moment = item
                ?? new HighlightMoment(clip.EventId, clip.InSec, clip.InSec + end, clip.InSec, 0, "other", [], "auto");
            if (RecordClipDecision(ledger, HighlightFeedbackAction.Kept, session, moment, installId, appVersion, preset, now))
            {
                recorded++;
            }
        }

        return recorded;
    }

    /// <summary>
    /// The clip-count bucket comes from the session's visible events at the moment of ignoring.
    /// </summary>
    public static bool RecordSessionIgnored(
        HighlightFeedbackLedger ledger,
        HighlightV21InboxSession session,
        string installId,
        string? appVersion = null,
        HighlightPreset? preset = null,
        DateTimeOffset? now = null)
    {
        if (ledger is null || !ledger.IsTelemetryEnabled)
        {
            return false;
        }

        if (!TryResolveInstallId(installId, out var iid))
        {
            return false;
        }

        var ev = new HighlightFeedbackEvent(
            InstallId: iid,
            Platform: HighlightTelemetryPlatform.Windows,
            AppVersion: NormalizeAppVersion(appVersion),
            Action: HighlightFeedbackAction.SessionIgnored,
            PolicyVersion: PolicyVersionFor(session),
            OccurredAt: HighlightFeedbackLedger.FormatIso8601Utc(now ?? DateTimeOffset.UtcNow),
            Preset: (preset ?? session.AnalyzedPreset),
            DetectorMode: HighlightDetectorMode.HeuristicV2,
            ModelVersion: HighlightModelVersion.None,
            SessionMode: SessionModeFor(session),
            ClipCountBucket:
                HighlightFeedbackLedger.ClipCountBucketFor(session.VisibleEvents.Count));

        return ledger.Record(ev, now);
    }

    /// <summary>
    /// With a null plan, the aspect and duration bucket are omitted and the clip count falls back
    /// to the visible events.
    /// </summary>
    public static bool RecordReelExported(
        HighlightFeedbackLedger ledger,
        HighlightV21InboxSession session,
        HighlightReelPlan plan,
        string installId,
        string? appVersion = null,
        HighlightPreset? preset = null,
        DateTimeOffset? now = null)
    {
        if (ledger is null || !ledger.IsTelemetryEnabled)
        {
            return false;
        }

        if (!TryResolveInstallId(installId, out var iid))
        {
            return false;
        }

        // An aspect string that does not parse is left null rather than replaced with a default.
        var aspect = plan?.Aspect is { } ar
            && HighlightFeedbackNames.TryParseAspect(ar, out var parsedAs)
            ? parsedAs
            : (HighlightFeedbackAspect?)null;
        var count = plan?.Clips.Count ?? session.VisibleEvents.Count;

        var durSec = plan is null
            ? (double?)null
            : Math.Max(0, plan.TotalDurationSec);

        var ev = new HighlightFeedbackEvent(
            InstallId: iid,
            Platform: HighlightTelemetryPlatform.Windows,
            AppVersion: NormalizeAppVersion(appVersion),
            Action: HighlightFeedbackAction.ReelExported,
            PolicyVersion: PolicyVersionFor(session),
            OccurredAt: HighlightFeedbackLedger.FormatIso8601Utc(now ?? DateTimeOffset.UtcNow),
            Preset: (preset ?? session.AnalyzedPreset),
            DetectorMode: HighlightDetectorMode.HeuristicV2,
            ModelVersion: HighlightModelVersion.None,
            SessionMode: SessionModeFor(session),
            Aspect: aspect,
            Director: HighlightDirector.Rule,
            ClipCountBucket: HighlightFeedbackLedger.ClipCountBucketFor(count),
            DurationSecBucket: durSec is { } d
                ? HighlightFeedbackLedger.DurationSecBucketFor(d)
                : null);

        return ledger.Record(ev, now);
    }

    /// <summary>
    /// Unlike `RecordClipDecision`, an unknown category is recorded as null here, not Other.
    /// </summary>
    public static bool RecordGifExported(
        HighlightFeedbackLedger ledger,
        HighlightV21InboxSession session,
        HighlightMoment item,
        HighlightGifPlan plan,
        string installId,
        string? appVersion = null,
        HighlightPreset? preset = null,
        DateTimeOffset? now = null)
    {
        if (ledger is null || !ledger.IsTelemetryEnabled)
        {
            return false;
        }

        if (!TryResolveInstallId(installId, out var iid))
        {
            return false;
        }

        var category = item is not null
            && HighlightFeedbackNames.TryParseCategory(
                HighlightV21InboxLabels.KnownCategory(item.Category), out var parsedCat)
            ? parsedCat
            : (HighlightFeedbackCategory?)null;
        // Duration prefers the GIF plan's own length. Without a plan it uses the item's clamped
        // span, and with neither it is null.
        var durSec = plan is null
            ? (item is null ? null : (double?)Math.Max(0, item.End - item.Start))
            : plan.DurationSec;

        var ev = new HighlightFeedbackEvent(
            InstallId: iid,
            Platform: HighlightTelemetryPlatform.Windows,
            AppVersion: NormalizeAppVersion(appVersion),
            Action: HighlightFeedbackAction.GifExported,
            PolicyVersion: PolicyVersionFor(session),
            OccurredAt: HighlightFeedbackLedger.FormatIso8601Utc(now ?? DateTimeOffset.UtcNow),
            Preset: (preset ?? session.AnalyzedPreset),
            DetectorMode: HighlightDetectorMode.HeuristicV2,
            ModelVersion: HighlightModelVersion.None,
            ClipKind: item is null ? null : (item.Kind == "manual" ? HighlightClipKind.Manual : HighlightClipKind.Auto),
            Category: category,
            ReasonPrimary: item is null ? null : PrimaryReason(item),
            ScoreBucket: item is null ? null : HighlightFeedbackLedger.ScoreBucketFor(item.Score),
            SessionMode: SessionModeFor(session),
            DurationSecBucket: durSec is { } d ? HighlightFeedbackLedger.DurationSecBucketFor(d) : null);

        return ledger.Record(ev, now);
    }

    /// <summary>
    /// `Preset` is the new preset, not the session's analyzed one. The clip-count bucket is set
    /// only when the caller passes `eventCount`.
    /// </summary>
    public static bool RecordPresetChanged(
        HighlightFeedbackLedger ledger,
        HighlightV21InboxSession session,
        HighlightPreset nextPreset,
        HighlightPreset? previousPreset,
        string installId,
        string? appVersion = null,
        int? eventCount = null,
        DateTimeOffset? now = null)
    {
        if (ledger is null || !ledger.IsTelemetryEnabled)
        {
            return false;
        }

        if (!TryResolveInstallId(installId, out var iid))
        {
            return false;
        }

        var ev = new HighlightFeedbackEvent(
            InstallId: iid,
            Platform: HighlightTelemetryPlatform.Windows,
            AppVersion: NormalizeAppVersion(appVersion),
            Action: HighlightFeedbackAction.PresetChanged,
            PolicyVersion: PolicyVersionFor(session),
            OccurredAt: HighlightFeedbackLedger.FormatIso8601Utc(now ?? DateTimeOffset.UtcNow),
            Preset: nextPreset,
            PreviousPreset: previousPreset,
            DetectorMode: HighlightDetectorMode.HeuristicV2,
            ModelVersion: HighlightModelVersion.None,
            SessionMode: SessionModeFor(session),
            ClipCountBucket: eventCount is { } n
                ? HighlightFeedbackLedger.ClipCountBucketFor(n)
                : null);

        return ledger.Record(ev, now);
    }

    /// <summary>
    /// The id is trimmed before both validation and storage, then lowercased, so the same UUID in
    /// any case or padding maps to one value.
    /// </summary>
    private static bool TryResolveInstallId(string? installId, out string resolved)
    {
        if (!string.IsNullOrWhiteSpace(installId)
            && HighlightFeedbackLedger.IsValidUuid(installId.Trim()))
        {
            resolved = installId.Trim().ToLowerInvariant();
            return true;
        }

        resolved = string.Empty;
        return false;
    }

    /// <summary>
    /// Non-blank versions pass through unchanged and untrimmed; blank or null ones become "0.0.0".
    /// </summary>
    private static string NormalizeAppVersion(string? appVersion)
    {
        return string.IsNullOrWhiteSpace(appVersion) ? "0.0.0" : appVersion!;
    }

    /// <summary>
    /// Uses the analysis result's policy version when present, otherwise the fixed "hl-policy-2".
    /// </summary>
    private static string PolicyVersionFor(HighlightV21InboxSession session)
    {
        var fromResult = session.Result?.PolicyVersion;
        return string.IsNullOrWhiteSpace(fromResult)
            ? "hl-policy-2"
            : fromResult;
    }

    /// <summary>
    /// A null manifest counts as zero clips. So a session with no source path and no manifest is
    /// Record, while one with no path and two manifest clips is Replay.
    /// </summary>
    private static HighlightSessionMode SessionModeFor(HighlightV21InboxSession session)
    {
        return session.HasSourcePath || (session.Manifest?.Clips.Count ?? 0) <= 0
            ? HighlightSessionMode.Record
            : HighlightSessionMode.Replay;
    }

    /// <summary>
    /// Example: reasons ["motion_spike", "audio_spike"] give audio_spike, because it comes earlier
    /// in `ReasonPriority`.
    /// </summary>
    private static HighlightReasonPrimary? PrimaryReason(HighlightMoment item)
    {
        foreach (var id in ReasonPriority)
        {
            if (item.Reasons.Contains(id, StringComparer.Ordinal)
                && HighlightFeedbackNames.TryParseReasonPrimary(id, out var exact))
            {
                return exact;
            }
        }

        foreach (var raw in item.Reasons)
        {
            if (HighlightFeedbackNames.TryParseReasonPrimary(raw, out var r))
            {
                return r;
            }
        }

        // When no reason parses, a manual clip still reports Manual and an auto clip reports none.
        return item.Kind == "manual" ? HighlightReasonPrimary.Manual : null;
    }
}

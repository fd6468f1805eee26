using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Globalization;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Bounded retention policy for the feedback ledger: a maximum entry count and a maximum age.
/// </summary>
public sealed record HighlightFeedbackRetentionPolicy(
    int MaxEntries = HighlightFeedbackRetentionPolicy.DefaultMaxEntries,
    double MaxAgeDays = HighlightFeedbackRetentionPolicy.DefaultMaxAgeDays)
{
    public const int DefaultMaxEntries = 200;
    public const double DefaultMaxAgeDays = 30;

    /// <summary>
    /// Shared instance built from the parameter defaults: 200 entries and 30 days.
    /// </summary>
    public static HighlightFeedbackRetentionPolicy Default { get; } = new();

    /// <summary>
    /// Both limits must fall in their ranges for the policy to count as safe. A NaN or infinite
    /// MaxAgeDays fails the IsFinite check, which matters because NaN would fail every range
    /// comparison silently.
    /// </summary>
    public bool IsWithinSafeBounds =>
        MaxEntries is >= 1 and <= 5000
        && double.IsFinite(MaxAgeDays)
        && MaxAgeDays is >= 1 and <= 365;

    /// <summary>
    /// 86400 is seconds per day, so the 30-day default gives 2,592,000 seconds.
    /// </summary>
    public double MaxAgeSeconds => MaxAgeDays * 86400d;
}

/// <summary>
/// User feedback about a specific highlight. Missing event ids and timestamps are filled in
/// as a lowercase GUID and the current UTC time.
/// </summary>
public sealed record HighlightFeedbackEvent(
    [property: JsonPropertyName("install_id")] string InstallId,
    [property: JsonPropertyName("platform")] HighlightTelemetryPlatform Platform,
    [property: JsonPropertyName("appVersion")] string AppVersion,
    [property: JsonPropertyName("action")] HighlightFeedbackAction Action,
    [property: JsonPropertyName("policyVersion")] string PolicyVersion,
    [property: JsonPropertyName("occurredAt")] string? OccurredAt = null,
    [property: JsonPropertyName("eventId")] string? EventId = null,
    [property: JsonPropertyName("schemaVersion")] int SchemaVersion = 1,
    [property: JsonPropertyName("eventType")] string EventType = "highlight_feedback",
    [property: JsonPropertyName("featureKey")] string FeatureKey = "highlight",
    [property: JsonPropertyName("consentVersion")] string ConsentVersion = "v1",
    [property: JsonPropertyName("preset")] HighlightPreset? Preset = null,
    [property: JsonPropertyName("previousPreset")] HighlightPreset? PreviousPreset = null,
    [property: JsonPropertyName("detectorMode")] HighlightDetectorMode? DetectorMode = null,
    [property: JsonPropertyName("modelVersion")] HighlightModelVersion? ModelVersion = null,
    [property: JsonPropertyName("clipKind")] HighlightClipKind? ClipKind = null,
    [property: JsonPropertyName("category")] HighlightFeedbackCategory? Category = null,
    [property: JsonPropertyName("reasonPrimary")] HighlightReasonPrimary? ReasonPrimary = null,
    [property: JsonPropertyName("scoreBucket")] HighlightScoreBucket? ScoreBucket = null,
    [property: JsonPropertyName("sessionMode")] HighlightSessionMode? SessionMode = null,
    [property: JsonPropertyName("aspect")] HighlightFeedbackAspect? Aspect = null,
    [property: JsonPropertyName("director")] HighlightDirector? Director = null,
    [property: JsonPropertyName("clipCountBucket")] HighlightClipCountBucket? ClipCountBucket = null,
    [property: JsonPropertyName("durationSecBucket")] HighlightDurationSecBucket? DurationSecBucket = null,
    [property: JsonPropertyName("latencyMsBucket")] HighlightLatencyMsBucket? LatencyMsBucket = null)
{
    // Computed once when the record is constructed, not on each read, so the id stays the same for
    // the life of the instance. A blank or whitespace-only EventId is treated as missing.
    private readonly string normalizedEventId = string.IsNullOrWhiteSpace(EventId)
        ? Guid.NewGuid().ToString("D").ToLowerInvariant()
        : EventId;

    // Same once-only rule as the event id. An event built without a timestamp gets the UTC time of
    // construction, not the time it is serialized.
    private readonly string normalizedOccurredAt = string.IsNullOrWhiteSpace(OccurredAt)
        ? HighlightFeedbackLedger.FormatIso8601Utc(DateTimeOffset.UtcNow)
        : OccurredAt;

    public string NormalizedEventId
    {
        get => normalizedEventId;
        // A `with` expression copies the stored value rather than recomputing it. Setting EventId
        // through `with` therefore leaves NormalizedEventId unchanged unless this property is set
        // too.
        init => normalizedEventId = value;
    }

    public string NormalizedOccurredAt
    {
        get => normalizedOccurredAt;
        init => normalizedOccurredAt = value;
    }
}

/// <summary>
/// Local ledger of highlight feedback events. Nothing is recorded while telemetry is off; an
/// accepted event is kept in memory and, when a store path is given, the retained events are
/// written there as one JSON object per line with the contract's field names and wire codes.
/// </summary>
public sealed class HighlightFeedbackLedger
{
    private readonly object _gate = new();
    private readonly string? _storePath;
    private readonly HighlightFeedbackRetentionPolicy _retention;
    private readonly List<HighlightFeedbackEvent> _events = new();

    public HighlightFeedbackLedger(
        bool isTelemetryEnabled,
        string? storePath,
        HighlightFeedbackRetentionPolicy? retention)
    {
        IsTelemetryEnabled = isTelemetryEnabled;
        _storePath = storePath;
        // A policy outside its safe bounds is replaced by the default one.
        _retention = retention is { IsWithinSafeBounds: true } ? retention : HighlightFeedbackRetentionPolicy.Default;
    }

    public bool IsTelemetryEnabled { get; set; }

    /// <summary>
    /// Returns false, recording nothing, while telemetry is off or when the event breaks the
    /// contract (install id not a UUID, app or policy version empty or too long).
    /// </summary>
    public bool Record(HighlightFeedbackEvent feedbackEvent, DateTimeOffset? now = null)
    {
        if (!IsTelemetryEnabled || feedbackEvent is null) return false;
        if (!IsValidUuid(feedbackEvent.InstallId)
            || string.IsNullOrWhiteSpace(feedbackEvent.AppVersion)
            || feedbackEvent.AppVersion.Length > HighlightFeedbackContract.MaxAppVersionLength
            || string.IsNullOrWhiteSpace(feedbackEvent.PolicyVersion)
            || feedbackEvent.PolicyVersion.Length > HighlightFeedbackContract.MaxPolicyVersionLength)
        {
            return false;
        }

        var at = now ?? DateTimeOffset.UtcNow;
        lock (_gate)
        {
            _events.Add(feedbackEvent);
            // Events older than the retention age are dropped, then the oldest beyond the count.
            _events.RemoveAll(e =>
                DateTimeOffset.TryParse(e.NormalizedOccurredAt, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal, out var occurred)
                && (at - occurred).TotalSeconds > _retention.MaxAgeSeconds);
            if (_events.Count > _retention.MaxEntries)
                _events.RemoveRange(0, _events.Count - _retention.MaxEntries);
            if (_storePath is not null)
                Persist(_storePath);
        }
        return true;
    }

    public static string FormatIso8601Utc(DateTimeOffset value) =>
        value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

    /// <summary>
    /// Canonical UUID text only: 8-4-4-4-12 hex digits.
    /// </summary>
    public static bool IsValidUuid(string? value) =>
        value is not null && Guid.TryParseExact(value, "D", out _);

    /// <summary>
    /// Lower bounds are inclusive: 0.25 falls in 0.25_0.35. Scores that are not finite fall in the
    /// lowest bucket.
    /// </summary>
    public static HighlightScoreBucket ScoreBucketFor(double score) => score switch
    {
        >= 0.75 => HighlightScoreBucket.B0_75_1_00,
        >= 0.50 => HighlightScoreBucket.B0_50_0_75,
        >= 0.35 => HighlightScoreBucket.B0_35_0_50,
        >= 0.25 => HighlightScoreBucket.B0_25_0_35,
        _ => HighlightScoreBucket.B0_0_0_25,
    };

    /// <summary>
    /// Lower bounds are inclusive; exactly 60 s is still 45_60, and only longer is gt_60.
    /// </summary>
    public static HighlightDurationSecBucket DurationSecBucketFor(double seconds) => seconds switch
    {
        > 60 => HighlightDurationSecBucket.Gt60,
        >= 45 => HighlightDurationSecBucket.S45To60,
        >= 35 => HighlightDurationSecBucket.S35To45,
        >= 20 => HighlightDurationSecBucket.S20To35,
        >= 10 => HighlightDurationSecBucket.S10To20,
        _ => HighlightDurationSecBucket.Lt10,
    };

    public static HighlightClipCountBucket ClipCountBucketFor(int count) => count switch
    {
        <= 0 => HighlightClipCountBucket.Zero,
        1 => HighlightClipCountBucket.One,
        <= 3 => HighlightClipCountBucket.TwoToThree,
        <= 6 => HighlightClipCountBucket.FourToSix,
        _ => HighlightClipCountBucket.SevenPlus,
    };

    private void Persist(string path)
    {
        var lines = new List<string>(_events.Count);
        foreach (var e in _events) lines.Add(ToJson(e));
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
        var temp = path + ".tmp";
        File.WriteAllLines(temp, lines);
        File.Move(temp, path, overwrite: true);
    }

    private static string ToJson(HighlightFeedbackEvent e)
    {
        var fields = new Dictionary<string, object>(StringComparer.Ordinal)
        {
            ["schemaVersion"] = e.SchemaVersion,
            ["eventId"] = e.NormalizedEventId,
            ["eventType"] = e.EventType,
            ["occurredAt"] = e.NormalizedOccurredAt,
            ["install_id"] = e.InstallId,
            ["platform"] = e.Platform.RawValue(),
            ["appVersion"] = e.AppVersion,
            ["featureKey"] = e.FeatureKey,
            ["action"] = e.Action.RawValue(),
            ["policyVersion"] = e.PolicyVersion,
            ["consentVersion"] = e.ConsentVersion,
        };
        // Optional fields are written only when set.
        if (e.Preset is { } preset) fields["preset"] = preset.RawValue();
        if (e.PreviousPreset is { } previous) fields["previousPreset"] = previous.RawValue();
        if (e.DetectorMode is { } detector) fields["detectorMode"] = detector.RawValue();
        if (e.ModelVersion is { } model) fields["modelVersion"] = model.RawValue();
        if (e.ClipKind is { } kind) fields["clipKind"] = kind.RawValue();
        if (e.Category is { } category) fields["category"] = category.RawValue();
        if (e.ReasonPrimary is { } reason) fields["reasonPrimary"] = reason.RawValue();
        if (e.ScoreBucket is { } score) fields["scoreBucket"] = score.RawValue();
        if (e.SessionMode is { } mode) fields["sessionMode"] = mode.RawValue();
        if (e.Aspect is { } aspect) fields["aspect"] = aspect.RawValue();
        if (e.Director is { } director) fields["director"] = director.RawValue();
        if (e.ClipCountBucket is { } clips) fields["clipCountBucket"] = clips.RawValue();
        if (e.DurationSecBucket is { } duration) fields["durationSecBucket"] = duration.RawValue();
        if (e.LatencyMsBucket is { } latency) fields["latencyMsBucket"] = latency.RawValue();
        return JsonSerializer.Serialize(fields);
    }
}

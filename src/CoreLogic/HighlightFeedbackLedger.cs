using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;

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

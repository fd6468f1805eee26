/*
 * Immutable records describe highlight clips: source bindings, planned clips with in and out
 * times, skipped events with reasons, a result bundling both, and reel clips.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SelvoNor.CoreLogic;

public sealed record HighlightSourceBinding(int Seg, double OffsetSec, double? DurationSec = null);

public sealed record HighlightClipPlan(string EventId, int Seg, double InSec, double OutSec, int Rank, string Kind, string Category, double Score);

public sealed record HighlightClipSkip(string EventId, string Reason);

public sealed record HighlightClipPlanResult(int V, string PolicyVersion, IReadOnlyList<HighlightClipPlan> Clips, IReadOnlyList<HighlightClipSkip> Skipped);

/// <summary>
/// When CropCx is null, System.Text.Json leaves it out of the serialized output; Caption and Pace
/// default to empty and "normal".
/// </summary>
public sealed record HighlightReelClip(string EventId, int Seg, double InSec, double OutSec, string Caption = "", string Pace = "normal", [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] double? CropCx = null);

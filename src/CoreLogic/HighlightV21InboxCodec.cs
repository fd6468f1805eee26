/*
 * Converts the recorder's session JSON files to and from records. ParseMeta, ParseResult and
 * ParseFeedback each send the text through Parse, which turns malformed JSON into null. They then
 * read fields through typed helpers that give null for a missing or wrongly typed property, and
 * callers replace that null with a default. ParseResult is strict: one bad event or timeline point
 * rejects the whole file. EncodeFeedback writes feedback back with map keys in ordinal order, so
 * equal feedback always yields identical bytes. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

public static class HighlightV21InboxCodec
{
    /// `yyyy-MM-ddTHH:mm:ssZ` as written by the recorder's `meta.json`.
    /// Null for empty or differently shaped text.
    public static DateTimeOffset? ParseIso(string? text) =>
        DateTimeOffset.TryParseExact(
            text,
            "yyyy-MM-dd'T'HH:mm:ss'Z'",
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out var parsed)
            ? parsed
            : null;

    /// The session's `meta.json`; null when the text is not a JSON object
    /// (a missing source path is fine).
    public static HighlightV21InboxMeta? ParseMeta(string text)
    {
        // The document is disposed when the method returns, so every field is pulled out as a
        // string or number before then.
        using var document = Parse(text);
        if (document is null || document.RootElement.ValueKind != JsonValueKind.Object)
        {
            return null;
        }
        var root = document.RootElement;
        var sourcePath = StringOrNull(root, "sourcePath");
        // A missing or non-integer v reads as 1 and a missing offset as 0.0. An empty sourcePath
        // becomes null, so an empty path and an absent one look the same to callers.
        return new HighlightV21InboxMeta(
            V: IntOrNull(root, "v") ?? 1,
            StartedAt: ParseIso(StringOrNull(root, "startedAt")),
            SourcePath: string.IsNullOrEmpty(sourcePath) ? null : sourcePath,
            SourceOffsetSec: DoubleOrNull(root, "sourceOffsetSec") ?? 0.0);
    }

    /// `result.json`; null for bad JSON, a moment without its contract
    /// fields, or a non-numeric timeline point.
    /// Optional fields decode to their defaults.
    public static HighlightSessionResult? ParseResult(string text)
    {
        using var document = Parse(text);
        if (document is null || document.RootElement.ValueKind != JsonValueKind.Object)
        {
            return null;
        }
        var root = document.RootElement;
        // Both arrays are required. A result that lacks either is treated as unusable, not as
        // empty.
        if (!root.TryGetProperty("events", out var eventsElement) || eventsElement.ValueKind != JsonValueKind.Array)
        {
            return null;
        }
        if (!root.TryGetProperty("timeline", out var timelineElement) || timelineElement.ValueKind != JsonValueKind.Array)
        {
            return null;
        }
        var events = new List<HighlightMoment>(eventsElement.GetArrayLength());
        foreach (var element in eventsElement.EnumerateArray())
        {
            // One malformed event rejects the whole result, not just that event. For example,
            // "start": "3" (a string) makes DoubleOrNull return null, and ParseResult then returns
            // null.
            if (element.ValueKind != JsonValueKind.Object) return null;
            var id = StringOrNull(element, "id");
            var start = DoubleOrNull(element, "start");
            var end = DoubleOrNull(element, "end");
            if (id is null || start is null || end is null) return null;

            var reasons = new List<string>();
            // Unlike events, bad reason entries are skipped quietly, and a missing or non-array
            // reasons gives an empty list.
            if (element.TryGetProperty("reasons", out var reasonsElement) && reasonsElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var reason in reasonsElement.EnumerateArray())
                {
                    if (reason.ValueKind == JsonValueKind.String)
                    {
                        reasons.Add(reason.GetString()!);
                    }
                }
            }
            // For {"id":"a","start":12,"end":20} this yields Peak 12, Score 0.0, Category "other"
            // and Kind "auto". Start and end are not checked against each other.
            events.Add(new HighlightMoment(
                Id: id,
                Start: start.Value,
                End: end.Value,
                Peak: DoubleOrNull(element, "peak") ?? start.Value,
                Score: DoubleOrNull(element, "score") ?? 0.0,
                Category: StringOrNull(element, "category") ?? "other",
                Reasons: reasons,
                Kind: StringOrNull(element, "kind") ?? "auto"));
        }
        // Points keep their file order. The timeline math reads the first and last points as its
        // span.
        var timeline = new List<HighlightTimelinePoint>(timelineElement.GetArrayLength());
        foreach (var element in timelineElement.EnumerateArray())
        {
            if (element.ValueKind != JsonValueKind.Object) return null;
            var t = DoubleOrNull(element, "t");
            // A point without a finite t rejects the result. A missing score only becomes 0.0.
            if (t is null) return null;
            timeline.Add(new HighlightTimelinePoint(t.Value, DoubleOrNull(element, "score") ?? 0.0));
        }
        return new HighlightSessionResult(
            V: IntOrNull(root, "v") ?? 1,
            PolicyVersion: StringOrNull(root, "policyVersion") ?? "",
            Events: events,
            Timeline: timeline);
    }

    /// `feedback.json`; null when the text is not a JSON object.
    public static HighlightV21InboxFeedback? ParseFeedback(string text)
    {
        using var document = Parse(text);
        if (document is null || document.RootElement.ValueKind != JsonValueKind.Object)
        {
            return null;
        }
        var root = document.RootElement;
        // Dismissed is set only for a literal JSON true. Values such as false, "true", 1 or a
        // missing key all read as false.
        return new HighlightV21InboxFeedback(
            V: IntOrNull(root, "v") ?? 1,
            Decisions: StringMap(root, "decisions"),
            Exports: StringMap(root, "exports"))
        {
            Dismissed = root.TryGetProperty("dismissed", out var d) && d.ValueKind == JsonValueKind.True,
        };
    }

    /// The UI's side of `feedback.json`: the `decisions` map, `dismissed`
    /// when set, the `exports` map and `v`, with map keys sorted.
    public static byte[] EncodeFeedback(HighlightV21InboxFeedback feedback)
    {
        using var stream = new MemoryStream();
        // The inner using disposes the writer, which flushes it before ToArray reads the stream.
        // Without the flush the buffer could be incomplete.
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            WriteMap(writer, "decisions", feedback.Decisions);
            // Writing dismissed only when true keeps the file minimal, and ParseFeedback reads the
            // absent key back as false.
            if (feedback.Dismissed)
            {
                writer.WriteBoolean("dismissed", true);
            }
            WriteMap(writer, "exports", feedback.Exports);
            writer.WriteNumber("v", feedback.V);
            writer.WriteEndObject();
        }
        return stream.ToArray();
    }

    private static void WriteMap(Utf8JsonWriter writer, string name, IReadOnlyDictionary<string, string> values)
    {
        writer.WriteStartObject(name);
        // Ordinal sorting makes the output independent of dictionary order. "B" sorts before "a".
        foreach (var pair in values.OrderBy(pair => pair.Key, StringComparer.Ordinal))
        {
            writer.WriteString(pair.Key, pair.Value);
        }
        writer.WriteEndObject();
    }

    /// Null for malformed JSON and for input the parser rejects.
    private static JsonDocument? Parse(string text)
    {
        // Only these two exception types become null. Any other exception propagates to the
        // caller.
        try
        {
            return JsonDocument.Parse(text);
        }
        catch (JsonException)
        {
            return null;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    private static string? StringOrNull(JsonElement element, string name) =>
        element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    /// <summary>
    /// A number that fails TryGetDouble or is not finite reads as missing, so callers fall back to
    /// their defaults.
    /// </summary>
    private static double? DoubleOrNull(JsonElement element, string name) =>
        element.TryGetProperty(name, out var value) &&
        value.ValueKind == JsonValueKind.Number &&
        value.TryGetDouble(out var number) &&
        double.IsFinite(number)
            ? number
            : null;

    /// <summary>
    /// Values such as 2.5 or 3000000000 fail TryGetInt32, so v falls back to 1 in the callers.
    /// </summary>
    private static int? IntOrNull(JsonElement element, string name) =>
        element.TryGetProperty(name, out var value) &&
        value.ValueKind == JsonValueKind.Number &&
        value.TryGetInt32(out var number)
            ? number
            : null;

    private static IReadOnlyDictionary<string, string> StringMap(JsonElement element, string name)
    {
        // With the ordinal comparer, keys that differ only in case stay distinct. If a key
        // repeats, the indexer keeps the later value.
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        if (!element.TryGetProperty(name, out var value) || value.ValueKind != JsonValueKind.Object)
        {
            return result;
        }
        // Properties whose value is not a string are dropped. An absent or non-object map gives an
        // empty dictionary.
        foreach (var property in value.EnumerateObject())
        {
            if (property.Value.ValueKind == JsonValueKind.String)
            {
                result[property.Name] = property.Value.GetString()!;
            }
        }
        return result;
    }
}

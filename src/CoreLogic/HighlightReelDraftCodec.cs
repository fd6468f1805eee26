using System.IO;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Encodes and decodes the agent-to-Studio reel draft contract.
/// </summary>
public static class HighlightReelDraftCodec
{
    /// <summary>The file name the agent writes inside a session folder.</summary>
    public const string FileName = "reel-draft.json";

    /// <summary>
    /// Encodes a plan as the canonical UTF-8 contract JSON.
    /// </summary>
    /// <param name="plan">The plan.</param>
    /// <returns>
    /// Key-sorted compact UTF-8 JSON with every key present. <c>CropCx</c> is omitted when
    /// absent or not finite. Property order follows the ordinal order of the contract key names.
    /// </returns>
    public static byte[] Encode(HighlightReelPlan plan)
    {
        // Encode writes each key in ordinal order by hand, so adding a contract key means
        // inserting its write call at the matching sorted position rather than appending it.
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            writer.WriteString("aspect", plan.Aspect);
            writer.WriteStartArray("clips");
            foreach (var clip in plan.Clips)
            {
                writer.WriteStartObject();
                // caption, cropCx, eventId, inSec, outSec, pace, seg
                writer.WriteString("caption", clip.Caption);
                // A missing or non-finite crop center is dropped instead of written, because JSON
                // has no token for NaN or infinity and Parse reads an absent cropCx as null.
                if (clip.CropCx is { } cropCx && double.IsFinite(cropCx))
                    writer.WriteNumber("cropCx", cropCx);
                writer.WriteString("eventId", clip.EventId);
                // Non-finite times are written as 0 so the output stays valid JSON; a NaN inSec
                // therefore comes back from Parse as 0, not NaN.
                writer.WriteNumber("inSec", Finite(clip.InSec));
                writer.WriteNumber("outSec", Finite(clip.OutSec));
                writer.WriteString("pace", clip.Pace);
                writer.WriteNumber("seg", clip.Seg);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteString("director", plan.Director);
            writer.WriteNumber("maxDurationSec", Finite(plan.MaxDurationSec));
            writer.WriteString("outro", plan.Outro);
            writer.WriteString("title", plan.Title);
            writer.WriteNumber("v", plan.V);
            writer.WriteEndObject();
        }
        return stream.ToArray();
    }

    /// <summary>
    /// Strictly parses contract JSON.
    /// </summary>
    /// <param name="text">The JSON text.</param>
    /// <returns>The plan, or null when malformed or contract-invalid.</returns>
    public static HighlightReelPlan? Parse(string? text)
    {
        if (text is null) return null;

        JsonDocument document;
        // JsonDocument.Parse reports bad syntax as JsonException; ArgumentException is also mapped
        // to null so no parse failure escapes as an exception.
        try { document = JsonDocument.Parse(text); }
        catch (JsonException) { return null; }
        catch (ArgumentException) { return null; }

        using (document)
        {
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;

            // Any missing or wrongly typed required key rejects the whole draft; no defaults are
            // filled in.
            if (Str(root, "director") is not { } director) return null;
            if (Num(root, "maxDurationSec") is not { } maxDuration) return null;
            if (Str(root, "aspect") is not { } aspect) return null;
            if (Str(root, "outro") is not { } outro) return null;
            if (Str(root, "title") is not { } title) return null;
            // The version must fit Int32, so a fractional or oversized "v" makes the draft
            // invalid.
            if (Int(root, "v") is not { } version) return null;
            if (!root.TryGetProperty("clips", out var clipsElement) ||
                clipsElement.ValueKind != JsonValueKind.Array) return null;

            var clips = new List<HighlightReelClip>();
            foreach (var item in clipsElement.EnumerateArray())
            {
                // One malformed clip invalidates the entire plan rather than being skipped.
                if (item.ValueKind != JsonValueKind.Object) return null;
                if (Str(item, "eventId") is not { } eventId) return null;
                if (Int(item, "seg") is not { } seg) return null;
                if (Num(item, "inSec") is not { } inSec) return null;
                if (Num(item, "outSec") is not { } outSec) return null;
                if (Str(item, "caption") is not { } caption) return null;
                if (Str(item, "pace") is not { } pace) return null;

                // cropCx is optional, so its absence or a non-number value gives null instead of
                // rejecting the clip.
                clips.Add(new HighlightReelClip(
                    eventId, seg, inSec, outSec, caption, pace, Num(item, "cropCx")));
            }

            return new HighlightReelPlan(
                director, maxDuration, clips, title, aspect, outro, version);
        }
    }

    /// <summary>
    /// Reads the session's draft file.
    /// </summary>
    /// <param name="sessionDirectory">The session folder.</param>
    /// <returns>The plan, or null when the file is absent or malformed.</returns>
    public static HighlightReelPlan? Load(string sessionDirectory)
    {
        try
        {
            var path = Path.Combine(sessionDirectory, FileName);
            // A missing file gives null just like a malformed one, so callers cannot tell the two
            // apart.
            return File.Exists(path) ? Parse(File.ReadAllText(path)) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// Writes the draft file atomically by replacing through a temporary file.
    /// </summary>
    /// <param name="sessionDirectory">The session folder.</param>
    /// <param name="plan">The plan.</param>
    /// <returns>True when the file was replaced; false on I/O failure.</returns>
    public static bool Save(string sessionDirectory, HighlightReelPlan plan)
    {
        var path = Path.Combine(sessionDirectory, FileName);
        // The temporary file sits next to the target so the move stays in one folder and the
        // target is never left half written.
        var temporaryPath = path + ".tmp";
        try
        {
            File.WriteAllBytes(temporaryPath, Encode(plan));
            // A leftover .tmp from an earlier failed save is simply overwritten by WriteAllBytes.
            File.Move(temporaryPath, path, overwrite: true);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Cleanup failures are swallowed so the original I/O failure is still reported as
            // false.
            try { File.Delete(temporaryPath); }
            catch (Exception cleanupException)
                when (cleanupException is IOException or UnauthorizedAccessException) { }
            return false;
        }
    }

    private static double Finite(double value) => double.IsFinite(value) ? value : 0;

    private static string? Str(JsonElement element, string name)
    {
        return element.TryGetProperty(name, out var value) &&
            value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
    }

    private static double? Num(JsonElement element, string name)
    {
        return element.TryGetProperty(name, out var value) &&
            value.ValueKind == JsonValueKind.Number &&
            value.TryGetDouble(out var number)
                ? number
                : null;
    }

    private static int? Int(JsonElement element, string name)
    {
        return element.TryGetProperty(name, out var value) &&
            value.ValueKind == JsonValueKind.Number &&
            value.TryGetInt32(out var integer)
                ? integer
                : null;
    }
}

/*
 * Serialises the clip manifest to clips.json in a session folder and reads it back. Encode writes
 * fields in a fixed order and leaves out optional ones that are null. Parse rebuilds the record
 * and rejects documents that lack required fields. Load and Save wrap both with file access,
 * turning IO and permission errors into null or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

public static class HighlightClipManifestCodec
{
    public const string FileName = "clips.json";

    public static byte[] Encode(HighlightClipManifest manifest)
    {
        using var stream = new MemoryStream();
        // The writer is disposed before ToArray so its buffered output is flushed into the stream
        // first.
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            writer.WriteStartArray("clips");
            foreach (var clip in manifest.Clips)
            {
                writer.WriteStartObject();
                writer.WriteString("eventId", clip.EventId);
                writer.WriteNumber("inSec", clip.InSec);
                writer.WriteNumber("outSec", clip.OutSec);
                writer.WriteString("path", clip.Path);
                writer.WriteNumber("rank", clip.Rank);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            // Optional fields are written only when set, and Parse reads their absence back as
            // null.
            if (manifest.LibraryPath is not null) writer.WriteString("libraryPath", manifest.LibraryPath);
            writer.WriteNumber("planned", manifest.Planned);
            if (manifest.Pruned is { } pruned) writer.WriteNumber("pruned", pruned);
            if (manifest.ReelAspect is not null) writer.WriteString("reelAspect", manifest.ReelAspect);
            if (manifest.ReelPath is not null) writer.WriteString("reelPath", manifest.ReelPath);
            writer.WriteString("signature", manifest.Signature);
            if (manifest.SourcePath is not null) writer.WriteString("sourcePath", manifest.SourcePath);
            writer.WriteString("state", manifest.State);
            writer.WriteNumber("v", manifest.V);
            writer.WriteEndObject();
        }
        return stream.ToArray();
    }

    public static HighlightClipManifest? Parse(string text)
    {
        try
        {
            using var document = JsonDocument.Parse(text);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;
            // state, signature, planned and a clips array are required; if any is missing or has
            // the wrong JSON type, the whole manifest is rejected with null.
            if (Str(root, "state") is not { } state || Str(root, "signature") is not { } signature) return null;
            if (Int(root, "planned") is not { } planned) return null;
            if (!root.TryGetProperty("clips", out var clipsValue) || clipsValue.ValueKind != JsonValueKind.Array) return null;
            var clips = new List<HighlightClipManifestClip>();
            foreach (var clipValue in clipsValue.EnumerateArray())
            {
                if (clipValue.ValueKind != JsonValueKind.Object) return null;
                // A single malformed clip, such as one without a path or with a rank of 2.5,
                // rejects the whole manifest rather than being skipped.
                if (Str(clipValue, "eventId") is not { } eventId || Str(clipValue, "path") is not { } path || Num(clipValue, "inSec") is not { } inSec || Num(clipValue, "outSec") is not { } outSec || Int(clipValue, "rank") is not { } rank)
                    return null;
                clips.Add(new HighlightClipManifestClip(eventId, path, inSec, outSec, rank));
            }
            return new HighlightClipManifest(
                state, Str(root, "sourcePath"), Str(root, "libraryPath"), planned, clips, signature,
                Str(root, "reelPath"), Str(root, "reelAspect"), Int(root, "pruned"), Int(root, "v") ?? 1);
        }
        catch (JsonException) { return null; }
        catch (ArgumentException) { return null; }
    }

    public static HighlightClipManifest? Load(string sessionDirectory)
    {
        try
        {
            var path = Path.Combine(sessionDirectory, FileName);
            // Returns null both when no file exists and when it cannot be parsed, so callers
            // cannot tell these cases apart.
            return File.Exists(path) ? Parse(File.ReadAllText(path)) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
    }

    public static bool Save(string sessionDirectory, HighlightClipManifest manifest)
    {
        var target = Path.Combine(sessionDirectory, FileName);
        var temp = target + ".tmp";
        try
        {
            // Writing a sibling .tmp file and then moving it over the target replaces clips.json
            // whole. On an IO or permission error the temp file is removed where possible and
            // false is returned.
            File.WriteAllBytes(temp, Encode(manifest));
            File.Move(temp, target, overwrite: true);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            try { File.Delete(temp); } catch (Exception deleteEx) when (deleteEx is IOException or UnauthorizedAccessException) { }
            return false;
        }
    }

    private static string? Str(JsonElement element, string name)
        => element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    private static double? Num(JsonElement element, string name)
        => element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out var d) ? d : null;

    /// <summary>
    /// Only numbers that fit an int with no fraction count; 2.5 or values beyond int range read as
    /// null.
    /// </summary>
    private static int? Int(JsonElement element, string name)
        => element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var i) ? i : null;
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Snapshot of user-visible settings for the Custom preset tile. Saved
/// to v21_custom_presets.json under the local data root.
/// </summary>
public sealed record V21CustomPresetRecord
{
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Defaults here also apply to properties missing from older JSON, since the deserializer
    /// leaves them unset.
    /// </summary>
    public int BasePresetKind { get; init; } = 5;

    public int SrEngineMode { get; init; }
    public int RtxVsrQuality { get; init; } = 2;
    public bool RtxTrueHdrEnabled { get; init; }
    public int OutputResolutionOverride { get; init; }
    public int DownscaleBackMode { get; init; }
    public int FrameGenMultiplier { get; init; } = 1;
    public int FrameGenAlgorithm { get; init; }
    public int DuplicateFrameRemoval { get; init; }
    public int OutputFpsCap { get; init; }
    public int GpuPriorityLevel { get; init; } = 1;
    public int DisplaySyncMode { get; init; }
    public bool PauseFgDuringCompare { get; init; } = true;
    public int HdrInputMode { get; init; }
    public float HdrPeakNits { get; init; } = 1000.0f;
    public float HdrExposure { get; init; }
    public float DetailSharpness { get; init; } = 0.35f;
    public float CleanDenoise { get; init; } = 0.15f;
    public float CleanDeband { get; init; } = 0.25f;
    public bool CleanFxaa { get; init; }
    public int ExclusionZonePreset { get; init; }
    public bool ShowExclusionOutline { get; init; } = true;

    /// <summary>List of exclusion-zone rectangles stored with the preset.</summary>
    public List<V21PresetExclusionZone> Zones { get; init; } = new();

    /// <summary>Wall-clock timestamp of the last rename or duplicate. UTC.</summary>
    public DateTime? ModifiedUtc { get; init; }
}

/// <summary>
/// File-backed V21CustomPresetRecord list. Up to 32 presets per user.
/// Atomic writes go through a .tmp + File.Move pair so a mid-write power
/// loss can't truncate the file.
///
/// Conflict resolution: same name (case-insensitive) = overwrite.
/// </summary>
public static partial class V21CustomPresetStore
{
    /// <summary>Maximum custom presets retained per user. Entries past
    /// this count in the file are not surfaced by Load().</summary>
    public const int MaxPresets = 32;

    public static string DefaultStorePath =>
        Path.Combine(DistributionChannel.LocalDataRoot, "v21_custom_presets.json");

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// A null path uses DefaultStorePath. A missing file gives an empty list, not an error.
    /// </summary>
    public static List<V21CustomPresetRecord> Load(string? path = null)
    {
        return TryLoad(path) ?? new List<V21CustomPresetRecord>();
    }

    /// <summary>
    /// Like Load, but returns null when the file exists and cannot be read or parsed.
    /// </summary>
    private static List<V21CustomPresetRecord>? TryLoad(string? path)
    {
        var target = path ?? DefaultStorePath;
        if (string.IsNullOrWhiteSpace(target) || !File.Exists(target))
        {
            return new List<V21CustomPresetRecord>();
        }

        try
        {
            var raw = File.ReadAllText(target);
            var parsed = JsonSerializer.Deserialize<List<V21CustomPresetRecord>>(raw, JsonOptions);
            // Null entries and blank names are dropped before the cap is applied, so up to 32
            // valid presets are returned even when the file holds bad rows.
            return (parsed ?? new List<V21CustomPresetRecord>())
                .Where(r => r is not null && !string.IsNullOrWhiteSpace(r.Name))
                .Take(MaxPresets)
                .ToList();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The stored preset named <paramref name="name"/> (trimmed, case-insensitive), or null.
    /// </summary>
    public static V21CustomPresetRecord? Find(string name, string? path = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }
        return Load(path).FirstOrDefault(p => string.Equals(p.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Save or overwrite a single preset by Name. Returns true only on
    /// successful atomic write.
    /// </summary>
    public static bool SaveOrUpdate(V21CustomPresetRecord preset, string? path = null)
    {
        if (preset is null || string.IsNullOrWhiteSpace(preset.Name))
        {
            return false;
        }
        var target = path ?? DefaultStorePath;
        // Names are stored trimmed, so " Film " and "film" refer to the same preset.
        var cleanName = preset.Name.Trim();

        var existing = TryLoad(target);
        if (existing is null)
        {
            return false;
        }
        var idx = existing.FindIndex(p => string.Equals(p.Name, cleanName, StringComparison.OrdinalIgnoreCase));
        var stamped = preset with { Name = cleanName };

        if (idx >= 0)
        {
            existing[idx] = stamped;
        }
        else
        {
            // Only a new name can grow the list. At the cap the first entry in file order is
            // dropped, so a save never fails for being full. Overwriting an existing name keeps
            // its position.
            if (existing.Count >= MaxPresets)
            {
                // Drop the oldest entry by list insertion order.
                existing.RemoveAt(0);
            }
            existing.Add(stamped);
        }

        return WriteAtomic(target, existing);
    }

    /// <summary>
    /// Rename in place. Returns false if the source doesn't exist, the
    /// target name is already taken by another preset, or the write
    /// fails.
    /// </summary>
    public static bool Rename(string name, string newName, string? path = null)
    {
        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(newName))
        {
            return false;
        }
        var target = path ?? DefaultStorePath;
        var existing = Load(target);

        var idx = existing.FindIndex(p => string.Equals(p.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
        if (idx < 0)
        {
            return false;
        }

        var clean = newName.Trim();
        // Renaming to the same name in another case (e.g. "night" to "Night") skips the clash
        // check, because the only match would be the preset itself.
        if (!string.Equals(name.Trim(), clean, StringComparison.OrdinalIgnoreCase)
            && existing.Any(p => string.Equals(p.Name, clean, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        existing[idx] = existing[idx] with { Name = clean, ModifiedUtc = DateTime.UtcNow };
        return WriteAtomic(target, existing);
    }

    /// <summary>
    /// Insert a copy of <paramref name="name"/> under a caller-provided copy name,
    /// numbered if that name is taken. Returns null if the source is missing,
    /// the cap is reached, or the write fails.
    /// </summary>
    public static string? Duplicate(
        string name,
        Func<string, string> nameForCopy,
        string? path = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }
        var target = path ?? DefaultStorePath;
        var existing = Load(target);
        var source = existing.FirstOrDefault(p =>
            string.Equals(p.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
        // Duplicate refuses at the cap instead of evicting, unlike SaveOrUpdate, so copying never
        // silently removes another preset.
        if (source is null || existing.Count >= MaxPresets)
        {
            return null;
        }
        var baseName = nameForCopy(source.Name).Trim();
        var candidate = baseName;
        var i = 2;
        // The first clash tries "<base> 2", then "<base> 3" and so on, matching
        // case-insensitively. With "Copy" and "Copy 2" taken, the result is "Copy 3".
        while (existing.Any(p =>
            string.Equals(p.Name, candidate, StringComparison.OrdinalIgnoreCase)))
        {
            candidate = baseName + " " + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
            i++;
        }
        var dup = source with
        {
            Name = candidate,
            ModifiedUtc = DateTime.UtcNow,
            Zones = new List<V21PresetExclusionZone>(source.Zones),
        };
        existing.Add(dup);
        return WriteAtomic(target, existing) ? candidate : null;
    }

    /// <summary>
    /// Same-settings check. Compares every user-visible field; ignores
    /// Name and ModifiedUtc.
    /// </summary>
    public static bool SameSettings(V21CustomPresetRecord a, V21CustomPresetRecord b)
    {
        // Name and ModifiedUtc are blanked so they drop out of the comparison. Every other
        // property, including the Zones list contents, is compared through its serialized JSON
        // text, so a field added to the record is compared automatically.
        V21CustomPresetRecord aNoName = a with { Name = string.Empty, ModifiedUtc = null };
        V21CustomPresetRecord bNoName = b with { Name = string.Empty, ModifiedUtc = null };
        var aJson = JsonSerializer.Serialize(aNoName, JsonOptions);
        var bJson = JsonSerializer.Serialize(bNoName, JsonOptions);
        return aJson == bJson;
    }

    public static bool Delete(string name, string? path = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }
        var target = path ?? DefaultStorePath;
        var existing = Load(target);
        // RemoveAll removes every case-insensitive match, covering files edited to hold duplicate
        // names.
        var removed = existing.RemoveAll(p => string.Equals(p.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
        if (removed <= 0)
        {
            return false;
        }
        return WriteAtomic(target, existing);
    }

    private static bool WriteAtomic(string targetPath, List<V21CustomPresetRecord> items)
    {
        try
        {
            var dir = Path.GetDirectoryName(targetPath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // A unique suffix per write keeps concurrent writers from sharing one temp file. If
            // serialization or the write throws, the target is left untouched, but a partial temp
            // file may remain.
            var tmp = targetPath + ".tmp." + Guid.NewGuid().ToString("N");
            var json = JsonSerializer.Serialize(items, JsonOptions);
            File.WriteAllText(tmp, json);
            // The move replaces the target in one step, so readers see either the old file or the
            // complete new one.
            File.Move(tmp, targetPath, overwrite: true);
            return true;
        }
        catch
        {
            return false;
        }
    }
}

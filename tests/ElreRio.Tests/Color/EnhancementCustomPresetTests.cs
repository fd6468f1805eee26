/*
 * Works against a JSON file at a unique temp path for each test. It saves, overwrites, duplicates,
 * finds and deletes presets by name, and checks both what each call returns and what Load reads
 * back.
 */
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Color;

// The enhancement panel's custom presets (the preset selector lists V21CustomPresetStore.Load
// after the built-ins): saved by name, overwritten by the same name in any case, copied under a
// free numbered name.
public sealed class EnhancementCustomPresetTests
{
    [Fact]
    public void Presets_SaveOverwriteByNameAndDuplicate()
    {
        // The directory is fresh and never created here, so SaveOrUpdate has to create it.
        var path = Path.Combine(Path.GetTempPath(), $"elrerio-enh-{Guid.NewGuid():N}", "v21_custom_presets.json");

        Assert.True(V21CustomPresetStore.SaveOrUpdate(new V21CustomPresetRecord { Name = " Night ", CleanDenoise = 0.4f }, path));
        // The names differ only in spaces and case, so this replaces the first record; the stored
        // name and denoise value become "night" and 0.6.
        Assert.True(V21CustomPresetStore.SaveOrUpdate(new V21CustomPresetRecord { Name = "night", CleanDenoise = 0.6f }, path));

        var night = Assert.Single(V21CustomPresetStore.Load(path));
        Assert.Equal(("night", 0.6f), (night.Name, night.CleanDenoise));

        // The name generator always returns "Copy". The first duplicate takes it, and the second
        // gets "Copy 2" because "Copy" is taken; lookups ignore case.
        Assert.Equal("Copy", V21CustomPresetStore.Duplicate("NIGHT", _ => "Copy", path));
        Assert.Equal("Copy 2", V21CustomPresetStore.Duplicate("night", _ => "Copy", path));
        var copy = V21CustomPresetStore.Find("copy 2", path)!;
        Assert.True(V21CustomPresetStore.SameSettings(night, copy));
        Assert.True(V21CustomPresetStore.Delete("Copy", path));
        // Load keeps the saved order: the original, then the remaining copy.
        Assert.Equal(new[] { "night", "Copy 2" }, V21CustomPresetStore.Load(path).Select(p => p.Name));
    }

    [Fact]
    public void Save_OverAnUnreadableFile_KeepsTheFile()
    {
        var path = Path.Combine(Path.GetTempPath(), $"elrerio-enh-{Guid.NewGuid():N}.json");
        // Truncated JSON. The save must return false and leave the bytes exactly as they were.
        File.WriteAllText(path, "[{\"Name\":\"Film\"},");

        Assert.False(V21CustomPresetStore.SaveOrUpdate(new V21CustomPresetRecord { Name = "Night" }, path));
        Assert.Equal("[{\"Name\":\"Film\"},", File.ReadAllText(path));
    }
}

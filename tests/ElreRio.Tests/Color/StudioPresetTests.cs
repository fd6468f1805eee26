using System.Buffers.Binary;
using SelvoNor.CoreLogic;
using SelvoNor.Lut;

namespace ElreRio.Tests.Color;

// Studio presets (the sidebar's "studio presets" dialog: MainViewModel.SnapshotStudioPreset into
// StudioPresetStore): a look with its canonical table, strength, picture adjustments and guides is
// saved as a file and listed back; a broken recipe is refused before anything is written.
public sealed class StudioPresetTests
{
    private static byte[] Canonical16()
    {
        var bytes = new byte[36 + 16 * 16 * 16 * 12];
        "JDLUT1\0\0"u8.CopyTo(bytes);
        BinaryPrimitives.WriteUInt16LittleEndian(bytes.AsSpan(8), 1);
        BinaryPrimitives.WriteUInt16LittleEndian(bytes.AsSpan(10), 16);
        for (var channel = 0; channel < 3; channel++)
            BinaryPrimitives.WriteSingleLittleEndian(bytes.AsSpan(24 + channel * 4), 1f);
        return bytes;
    }

    private static StudioPreset Preset() => new()
    {
        Name = "Night stream",
        LookId = "game.dark-detail",
        LookName = "Dark detail",
        Canonical = Canonical16(),
        Strength = 0.78,
        GuideCode = new GuideTransfer(GuideConfiguration.Off, false, false, new GuideAnalysisSetup()).Code,
        Cas = 0.2,
        Bcs = new[] { 0.05, 1.1, 1.2 },
        Accent = 2,
    };

    [Fact]
    public async Task SavedPreset_IsListedBackWithItsLookAndAdjustments()
    {
        var store = new StudioPresetStore(Path.Combine(Path.GetTempPath(), $"elrerio-presets-{Guid.NewGuid():N}"));
        var preset = Preset();

        await store.Save(preset);

        var listed = Assert.Single(await store.List());
        Assert.Equal((preset.Id, "Night stream", "game.dark-detail", 0.78), (listed.Id, listed.Name, listed.LookId, listed.Strength));
        Assert.Equal(preset.Canonical, listed.Canonical);
        Assert.Equal(preset.Bcs, listed.Bcs);
        await store.Delete(preset.Id);
        Assert.Empty(await store.List());
    }

    [Fact]
    public async Task BrokenPreset_IsRefusedAndNothingIsWritten()
    {
        var store = new StudioPresetStore(Path.Combine(Path.GetTempPath(), $"elrerio-presets-{Guid.NewGuid():N}"));

        // A named look without its table, a strength past 100 %, and sharpening with FXAA on.
        await Assert.ThrowsAsync<FormatException>(() => store.Save(Preset() with { Canonical = Array.Empty<byte>() }));
        await Assert.ThrowsAsync<FormatException>(() => store.Save(Preset() with { Strength = 1.5 }));
        await Assert.ThrowsAsync<FormatException>(() => store.Save(Preset() with
        {
            GuideCode = new GuideTransfer(GuideConfiguration.Off, false, false, new GuideAnalysisSetup(Fxaa: true)).Code,
        }));
        Assert.Empty(await store.List());
    }
}

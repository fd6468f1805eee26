/*
 * These tests check AppSettings persistence by opening a new instance on the same file. Persisted
 * values come back, a transient value is not stored, a read with another type gives the default,
 * and the install id stays stable. A flush that fails must leave the earlier in-memory values in
 * place.
 */
using SelvoNor.Helpers;

namespace ElreRio.Tests;

public sealed class AppSettingsTests
{
    [Fact]
    public void Settings_SurviveARestartAndFallBackToDefaults()
    {
        // A fresh folder on each run keeps tests from reading each other's files.
        var path = Path.Combine(Path.GetTempPath(), $"elrerio-settings-{Guid.NewGuid():N}", "settings.json");
        var settings = new AppSettings(path);
        settings.Set("PassthroughGain", 1.5);
        settings.Set("AppLanguage", "ko-KR");
        settings.SetTransient("CoreAudioEndpointGain", 0.5f);

        var reopened = new AppSettings(path);
        Assert.Equal(1.5, reopened.Get("PassthroughGain", 1.0));
        Assert.Equal("ko-KR", reopened.Get<string>("AppLanguage"));
        Assert.Equal(7, reopened.Get("AppLanguage", 7)); // another type: the default
        Assert.False(reopened.ContainsKey("CoreAudioEndpointGain"));
        Assert.Equal(reopened.GetOrCreateInstallId(), new AppSettings(path).GetOrCreateInstallId());
    }

    [Fact]
    public void TrySetStringsAndFlush_FailedWriteKeepsTheEarlierValues()
    {
        var dir = Path.Combine(Path.GetTempPath(), $"elrerio-settings-{Guid.NewGuid():N}");
        var path = Path.Combine(dir, "settings.json");
        var settings = new AppSettings(path);
        settings.Set("scene", "old");
        Directory.CreateDirectory(path + ".tmp"); // the temporary file can't be written

        // Both keys are set together, so a failed write must undo "scene" and must not add
        // "library".
        Assert.False(settings.TrySetStringsAndFlush(new Dictionary<string, string> { ["scene"] = "new", ["library"] = "x" }));
        Assert.Equal("old", settings.Get<string>("scene"));
        Assert.False(settings.ContainsKey("library"));
    }
}

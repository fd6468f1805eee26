using SelvoNor.Helpers;

namespace ElreRio.Tests.Logic;

public sealed class AppSettingsRemoveAndFlushTests
{
    [Fact]
    public void RemoveAndFlush_RemovesFromTheFile_AndKeepsTheValuesWhenTheWriteFails()
    {
        var root = Path.Combine(Path.GetTempPath(), "elrerio-settings-" + Guid.NewGuid().ToString("N"));
        try
        {
            Directory.CreateDirectory(root);
            var path = Path.Combine(root, "settings.json");
            var settings = new AppSettings(path);
            settings.Set("AndroidPhoneSource.LastPairingCode", "123456");
            settings.Set("Other", "kept");

            // A key that was never set may be removed alongside one that was.
            Assert.True(settings.RemoveAndFlush("AndroidPhoneSource.LastPairingCode", "AndroidPhoneSource.RecentEndpoints"));
            // Reloading from disk shows the removal reached the file, not just memory.
            var reloaded = new AppSettings(path);
            Assert.False(reloaded.ContainsKey("AndroidPhoneSource.LastPairingCode"));
            Assert.Equal("kept", reloaded.Get<string>("Other", ""));

            // The settings file sits under a plain file, so it cannot be written.
            var blocker = Path.Combine(root, "blocker");
            File.WriteAllText(blocker, "");
            var unwritable = new AppSettings(Path.Combine(blocker, "settings.json"));
            unwritable.Set("AndroidPhoneSource.LastPairingCode", "654321");

            // A failed write returns false and leaves the in-memory value in place.
            Assert.False(unwritable.RemoveAndFlush("AndroidPhoneSource.LastPairingCode"));
            Assert.Equal("654321", unwritable.Get<string>("AndroidPhoneSource.LastPairingCode", ""));
        }
        finally
        {
            Directory.Delete(root, recursive: true);
        }
    }
}

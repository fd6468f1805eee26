/*
 * Checks InAppUpdater's refusals that need no network. Bad package metadata fails with
 * IntegrityFailed, and startup cleanup deletes only old update installers in the temp folder.
 */
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

public sealed class InAppUpdaterTests
{
    /// <summary>
    /// 64 hex characters, the length of a SHA-256 in hex, so in each case only the field under test
    /// is wrong.
    /// </summary>
    private const string Sha = "0123456789abcdef0123456789abcdef0123456789abcdef0123456789abcdef";

    [Theory]
    [InlineData("http://example.invalid/ElreRio-setup.exe", Sha, 1024L)]   // not https
    [InlineData("https://example.invalid/ElreRio-setup.exe", "abc", 1024L)] // not a SHA-256
    [InlineData("https://example.invalid/ElreRio-setup.exe", Sha, 0L)]      // no size
    public async Task IncompletePackageMetadata_IsRefusedBeforeAnyDownload(string url, string sha, long size)
    {
        var result = await new InAppUpdater().DownloadAndInstallAsync(url, sha, size, "1.0.0", "1.0.1", null, CancellationToken.None);
        Assert.Equal(InAppUpdater.UpdaterResult.IntegrityFailed, result);
    }

    [Fact]
    public void StartupCleanup_RemovesOnlyStaleInstallers()
    {
        // Both files follow the installer naming in the temp folder, and their unique GUIDs keep
        // them apart from any other file there.
        var stale = Path.Combine(Path.GetTempPath(), $"ElreRio-update-{Guid.NewGuid():N}.exe");
        var fresh = Path.Combine(Path.GetTempPath(), $"ElreRio-update-{Guid.NewGuid():N}.exe");
        File.WriteAllText(stale, "x");
        File.WriteAllText(fresh, "x");
        // Only the write time differs, seven hours back for the stale file and now for the fresh
        // one, so the cutoff lies between the two.
        File.SetLastWriteTimeUtc(stale, DateTime.UtcNow.AddHours(-7));
        try
        {
            InAppUpdater.CleanupStaleUpdateInstallers();
            Assert.False(File.Exists(stale));
            Assert.True(File.Exists(fresh));
        }
        finally
        {
            // Both files are deleted whatever the outcome; File.Delete does nothing for a file
            // that is already gone.
            File.Delete(stale);
            File.Delete(fresh);
        }
    }
}

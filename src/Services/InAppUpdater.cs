/*
 * Downloads an application update installer to the temp folder, checks it against an expected size
 * and SHA-256 hash, and, when a signer pin is configured, against an Authenticode signature. It
 * then starts the installer elevated with silent-install switches. The whole download and launch
 * runs while holding an update slot from a shared maintenance gate, which a finally block
 * releases; if the slot cannot be acquired, the method returns MaintenanceBusy. Failures are
 * logged and mapped to UpdaterResult values, and most of them delete the downloaded file. A static
 * cleanup removes installer and log files from earlier runs once they are over six hours old.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Security.Cryptography;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

public sealed class InAppUpdater
{
    /// <summary>
    /// One client per updater instance, with a 10-minute timeout and a fixed User-Agent header.
    /// </summary>
    private readonly HttpClient _http;

    public InAppUpdater()
    {
        _http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("SelvoNor/InAppUpdater");
    }

    public static void CleanupStaleUpdateInstallers()
    {
        try
        {
            string tempDirectory = Path.GetTempPath();
            // Example: a matching file last written seven hours ago is deleted, while one written
            // two hours ago is kept.
            DateTime threshold = DateTime.UtcNow.AddHours(-6);
            foreach (string pattern in new[] { "ElreRio-update-*.exe", "ElreRio-setup-*.log" })
            {
                foreach (string path in Directory.EnumerateFiles(tempDirectory, pattern))
                {
                    try
                    {
                        if (File.GetLastWriteTimeUtc(path) < threshold) File.Delete(path);
                    }
                    catch
                    {
                        // The installer may still own an active temporary file.
                    }
                }
            }
        }
        catch
        {
            // Startup cleanup must never block the application.
        }
    }

    /// <summary>
    /// Download the setup EXE, verify SHA256, then spawn it with UAC elevation.
    /// The App must exit immediately after Started is returned.
    /// </summary>
    public async Task<UpdaterResult> DownloadAndInstallAsync(
        string downloadUrl,
        string expectedSha256,
        long expectedSize,
        string currentVersion,
        string targetVersion,
        IProgress<double>? progress,
        CancellationToken ct)
    {
        // The gate is acquired before anything else, and the outer finally disposes it on every
        // return after this point, including early integrity failures.
        var maintenance = ApplicationMaintenanceGate.Shared.TryAcquireUpdate();
        if (maintenance is null)
        {
            Logger.Log("InAppUpdater", "App replacement deferred: firmware maintenance or restart is active");
            return UpdaterResult.MaintenanceBusy;
        }

        try
        {
        // A rejection here returns before the temp path exists, so there is nothing to delete.
        if (!UpdatePackageValidator.IsComplete(downloadUrl, expectedSha256, expectedSize))
        {
            Logger.Log("InAppUpdater", "Update package metadata is incomplete or invalid — refuse download");
            return UpdaterResult.IntegrityFailed;
        }

        // The "N" format gives 32 hex digits without hyphens, and the name matches the installer
        // pattern that CleanupStaleUpdateInstallers removes after six hours.
        var tempPath = Path.Combine(Path.GetTempPath(), $"ElreRio-update-{Guid.NewGuid():N}.exe");
        try
        {
            var gitHubSizeMismatch = false;
            Logger.Log("InAppUpdater", "Download → " + downloadUrl);
            using (var resp = await _http.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead, ct))
            {
                resp.EnsureSuccessStatusCode();
                // A missing Content-Length becomes -1, which skips both the early size check and
                // progress reporting. Example: expected 5,000,000 and header 4,999,000 return
                // IntegrityFailed before any file is created.
                long totalBytes = resp.Content.Headers.ContentLength ?? -1;
                if (totalBytes > 0 && totalBytes != expectedSize)
                {
                    Logger.Log("InAppUpdater", $"Content-Length mismatch: API={expectedSize}, HTTP={totalBytes}");
                    return UpdaterResult.IntegrityFailed;
                }

                // FileShare.None keeps other processes out of the file while it is being written.
                using (var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var src = await resp.Content.ReadAsStreamAsync(ct))
                {
                    var buffer = new byte[81920];
                    long downloaded = 0;
                    int read;
                    while ((read = await src.ReadAsync(buffer.AsMemory(), ct)) > 0)
                    {
                        await fs.WriteAsync(buffer.AsMemory(0, read), ct);
                        downloaded += read;
                        // Progress is a fraction from 0 to 1, e.g. 2,500,000 of 5,000,000 bytes
                        // reports 0.5.
                        if (totalBytes > 0)
                            progress?.Report((double)downloaded / totalBytes);
                    }

                    // Compares the bytes actually written with the expected size, also passing the
                    // header length.
                    if (!UpdatePackageValidator.MatchesExpectedSize(
                            expectedSize, resp.Content.Headers.ContentLength, downloaded
                        ))
                    {
                        Logger.Log(
                            "InAppUpdater",
                            $"Downloaded size mismatch: API={expectedSize}, HTTP={totalBytes}, file={downloaded}"
                        );
                        gitHubSizeMismatch = true;
                    }
                }
            }

            // The delete happens here, after the using blocks have closed the file stream, because
            // the file cannot be deleted while that stream still holds it open with
            // FileShare.None.
            if (gitHubSizeMismatch)
            {
                File.Delete(tempPath);
                return UpdaterResult.IntegrityFailed;
            }

            Logger.Log("InAppUpdater", "Downloaded to " + tempPath);

            // ── SHA256 verification ──────────────────────────────────────────
            var actualSha = ComputeSha256(tempPath);
            // ComputeSha256 returns lowercase hex, and the case-insensitive comparison also
            // accepts an uppercase expected hash. Only the first 8 characters of each hash are
            // logged.
            if (!string.Equals(actualSha, expectedSha256, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Log("InAppUpdater",
                    $"SHA256 mismatch! expected={expectedSha256[..8]}..., actual={actualSha[..8]}...");
                File.Delete(tempPath);
                return UpdaterResult.IntegrityFailed;
            }
            Logger.Log("InAppUpdater", "SHA256 matches");

            // ── Authenticode signature verification ─────────────────────────
            // When a signer pin is configured, the installer must be trusted and
            // signed by the pinned certificate; otherwise it is rejected.
            var executingAssembly = typeof(InAppUpdater).Assembly;
            if (SelvoNor.CoreLogic.AuthenticodeVerifier.HasConfiguredPin(executingAssembly))
            {
                var signed = SelvoNor.CoreLogic.AuthenticodeVerifier.IsTrustedAndPinned(
                    tempPath, executingAssembly
                );
                if (!signed)
                {
                    Logger.Log("InAppUpdater", "Authenticode trust or signer certificate pin verification failed");
                    File.Delete(tempPath);
                    return UpdaterResult.IntegrityFailed;
                }
                Logger.Log("InAppUpdater", "Authenticode trust and signer certificate pin match");
            }
            else
            {
                Logger.Log(
                    "InAppUpdater",
                    "Unsigned direct channel: size and SHA-256 verified; proceeding to UAC installer"
                );
            }

            TelemetryService.MarkUpdatePending(currentVersion, targetVersion, "direct");
            await TelemetryService.ReportUpdateEventAsync(
                "update_downloaded", currentVersion, targetVersion, "direct", null);

            // ── Launch Inno Setup with UAC elevation ─────────────────────────
            var tempLogPath = Path.Combine(Path.GetTempPath(), "ElreRio-setup-" + targetVersion + ".log");
            // UseShellExecute must be true for the "runas" verb to request elevation. The log name
            // includes the target version and matches the setup-log pattern used by the startup
            // cleanup.
            var psi = new ProcessStartInfo
            {
                FileName = tempPath,
                Arguments = "/VERYSILENT /SUPPRESSMSGBOXES /CLOSEAPPLICATIONS /NORESTART /RELAUNCH=1 " +
                            "/LOG=\"" + tempLogPath + "\"",
                UseShellExecute = true,
                Verb = "runas",
            };

            try
            {
                var p = Process.Start(psi);
                if (p == null)
                {
                    Logger.Log("InAppUpdater", "Process.Start returned null (rare)");
                    return UpdaterResult.DownloadFailed;
                }
                // Only a successful launch reaches RetainUntilExit. Every other path leaves the
                // gate to the outer finally block alone.
                maintenance.RetainUntilExit();
                await TelemetryService.ReportUpdateEventAsync(
                    "installer_started", currentVersion, targetVersion, "direct", null);
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
            {
                // ERROR_CANCELLED — user clicked No on UAC.
                Logger.Log("InAppUpdater", "UAC refused by user");
                File.Delete(tempPath);
                return UpdaterResult.UacRefused;
            }

            Logger.Log("InAppUpdater", "Inno Setup launched, App should now exit to release .exe lock");
            return UpdaterResult.Started;
        }
        catch (OperationCanceledException)
        {
            Logger.Log("InAppUpdater", "Download cancelled by user");
            // The delete is wrapped in its own try because cancellation can occur while the file
            // is still open or before it exists, and a delete failure must not replace the
            // UserCancelled result.
            try { File.Delete(tempPath); } catch { }
            return UpdaterResult.UserCancelled;
        }
        catch (HttpRequestException ex)
        {
            Logger.Log("InAppUpdater", "HTTP error: " + ex.Message);
            try { File.Delete(tempPath); } catch { }
            return UpdaterResult.DownloadFailed;
        }
        catch (Exception ex)
        {
            Logger.Log("InAppUpdater", "Unexpected error: " + ex.Message);
            try { File.Delete(tempPath); } catch { }
            return UpdaterResult.DownloadFailed;
        }
        }
        finally
        {
            // The null-conditional has no effect here, since a null gate already returned before
            // the try.
            maintenance?.Dispose();
        }
    }

    private static string ComputeSha256(string filePath)
    {
        using var sha = SHA256.Create();
        using var stream = File.OpenRead(filePath);
        // Hashes the file as a stream, so large installers are not loaded into memory, and
        // lowercases the uppercase hex that Convert.ToHexString returns.
        return Convert.ToHexString(sha.ComputeHash(stream)).ToLowerInvariant();
    }

    /// <summary>
    /// Started means the elevated installer process was launched. IntegrityFailed covers metadata,
    /// size, hash and signature rejections, and DownloadFailed covers HTTP errors, unexpected
    /// exceptions and a null process.
    /// </summary>
    public enum UpdaterResult
    {
        Started,
        IntegrityFailed,
        DownloadFailed,
        UserCancelled,
        UacRefused,
        MaintenanceBusy,
    }
}

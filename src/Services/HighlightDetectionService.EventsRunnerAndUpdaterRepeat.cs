/*
 * Holds the record for a detected highlight and the options of a sensitivity preset, plus two
 * services that run outside executables. The hub runner starts a helper process and writes one
 * request line to its input. It streams the helper's output lines to a callback while draining its
 * error stream, then returns the exit code. How a failure is cleaned up depends on the executing
 * flag. The updater takes a shared maintenance gate, downloads an installer to the temp folder,
 * and checks in turn its size, SHA-256 hash and Authenticode signer before launching it elevated,
 * mapping every outcome to an UpdaterResult value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Channels;
using Windows.Graphics.Imaging;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services
{
    /// <summary>
    /// Apart from ClipPath, every value is set once at construction; the thumbnail can later only
    /// be dropped, never replaced.
    /// </summary>
    public sealed class HighlightEvent
    {
        /// <summary>
        /// Read with Volatile.Read and cleared with Interlocked.Exchange, so a release on one
        /// thread is seen by readers on another as either the snapshot or null.
        /// </summary>
        private HighlightThumbnailSnapshot? _thumbnailSnapshot;

        public DateTime Timestamp { get; init; }
        public HighlightType Type { get; init; }
        public string Reason { get; init; } = "";
        public string? ClipPath { get; set; }
        internal CaptureSessionSnapshot? CaptureSession { get; init; }
        internal HighlightThumbnailSnapshot? ThumbnailSnapshot
        {
            get => Volatile.Read(ref _thumbnailSnapshot);
            init => _thumbnailSnapshot = value;
        }

        /// <summary>
        /// Swaps the reference for null and discards the old value without disposing it; calling it
        /// again just stores null over null.
        /// </summary>
        internal void ReleaseThumbnail() =>
            Interlocked.Exchange(ref _thumbnailSnapshot, null);

        /// <summary>
        /// The getter always yields null and the setter discards whatever is assigned, so no frame
        /// is ever kept here.
        /// </summary>
        [Obsolete("Highlight events no longer retain full-resolution SoftwareBitmap frames.")]
        public SoftwareBitmap? FrameCapture
        {
            get => null;
            set { }
        }
    }

    /// <summary>
    /// Unset values fall back to a 10 second cooldown, a 5 minute random interval and a limit of 20
    /// per hour; both float sensitivities default to 0.
    /// </summary>
    public sealed class SensitivityPreset
    {
        public string Name { get; init; } = "";
        public HighlightSensitivity Sensitivity { get; init; }
        public int CooldownSeconds { get; init; } = 10;
        public bool AudioEnabled { get; init; } = true;
        public bool VisualEnabled { get; init; } = true;
        public bool RandomEnabled { get; init; }
        public int RandomMinutes { get; init; } = 5;
        public bool AutoSave { get; init; } = true;
        public bool OcrEnabled { get; init; } = true;
        public bool HourlyLimitEnabled { get; init; } = true;
        public int HourlyLimitCount { get; init; } = 20;
        public float AudioSensitivity { get; init; }
        public float VisualSensitivity { get; init; }
    }

    /// <summary>Runs the hub firmware helper process and forwards its output lines.</summary>
    public sealed class HubFirmwareProcessRunner : IHubFirmwareRunner
    {
        /// <summary>
        /// Returns the worker's exit code unchanged, so a nonzero code is not an error here; only a
        /// missing helper or a failed start throws HubFirmwareException, and other failures are
        /// rethrown after cleanup.
        /// </summary>
        public async Task<int> RunAsync(string request, bool executing, Action<string> onLine)
        {
            // Resolved from the application base directory, so the helper must ship beside the app
            // under HubFirmware/PririliaHubWorker.
            string helperPath = Path.Combine(
                AppContext.BaseDirectory,
                "HubFirmware",
                "PririliaHubWorker",
                "PririliaHubWorker.exe");
            if (!File.Exists(helperPath))
            {
                throw new HubFirmwareException("helper_missing");
            }

            // Per-user state folder passed as --state-dir; CreateDirectory does nothing when it
            // already exists, and ArgumentList quotes a path that contains spaces.
            string stateDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SelvoNor",
                "HubFirmware");
            Directory.CreateDirectory(stateDirectory);

            // UTF8Encoding(false, true) rejects malformed helper output.
            var startInfo = new ProcessStartInfo(helperPath)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true, // privately drained, never rendered
                StandardOutputEncoding = new UTF8Encoding(false, throwOnInvalidBytes: true),
                StandardErrorEncoding = Encoding.UTF8,
            };
            startInfo.ArgumentList.Add("--state-dir");
            startInfo.ArgumentList.Add(stateDirectory);

            using var process = new Process { StartInfo = startInfo };
            if (!process.Start()) throw new HubFirmwareException("worker_unavailable");

            // While executing there is no deadline and the worker is never
            // killed; otherwise it gets 45 seconds and is killed on failure.
            using var deadline = executing
                ? new CancellationTokenSource()
                : new CancellationTokenSource(TimeSpan.FromSeconds(45));
            // Error output is read concurrently, starting before the request is written, so a full
            // stderr pipe cannot stall the worker while stdout is being read.
            var stderrTask = DrainAsync(process.StandardError);
            try
            {
                // Exactly one request line is sent, then closing the input gives the worker
                // end-of-input.
                await process.StandardInput.WriteLineAsync(request);
                process.StandardInput.Close();
                // The token covers both reading and waiting; in executing mode it is never
                // cancelled, so these wait as long as the worker runs.
                await ReadLinesAsync(process.StandardOutput, onLine, deadline.Token);
                await process.WaitForExitAsync(deadline.Token);
                await stderrTask;
                return process.ExitCode;
            }
            catch
            {
                // Catches any failure, including the 45 second cancellation, invalid UTF-8
                // rejected by the strict stdout decoder, and exceptions thrown by the onLine
                // callback.
                if (!executing)
                {
                    // The whole process tree is killed, then the exit is awaited without a token
                    // so the process has ended before the rethrow.
                    if (!process.HasExited) process.Kill(entireProcessTree: true);
                    await process.WaitForExitAsync();
                }
                else
                {
                    // An executing worker is left to finish; its remaining
                    // output is drained until it exits.
                    if (!process.HasExited)
                        await DrainBytesAsync(process.StandardOutput.BaseStream);
                    await process.WaitForExitAsync();
                }
                // Awaiting the error drain here ensures it has finished before the original
                // exception is rethrown.
                await stderrTask;
                throw;
            }
        }

        /// <summary>
        /// Throws the bytes away until end of stream; an IOException, such as from a broken pipe,
        /// just ends the drain.
        /// </summary>
        private static async Task DrainBytesAsync(Stream stream)
        {
            var buffer = new byte[4096];
            try { while (await stream.ReadAsync(buffer) > 0) { } }
            catch (IOException) { }
        }

        /// <summary>
        /// Same as DrainBytesAsync but reads decoded characters; used for stderr, whose content is
        /// never looked at.
        /// </summary>
        private static async Task DrainAsync(StreamReader stream)
        {
            var buffer = new char[4096];
            try { while (await stream.ReadAsync(buffer) > 0) { } }
            catch (IOException) { }
        }

        /// <summary>
        /// Splits the stream on '\n' and trims a trailing '\r', so both LF and CRLF endings work; a
        /// bare "\n" is passed on as an empty string. For example, "ok\r\nnext" passes "ok", then
        /// reaches end of stream holding "next" and passes the unterminated marker instead of
        /// "next".
        /// </summary>
        internal static async Task ReadLinesAsync(
            StreamReader stream,
            Action<string> line,
            CancellationToken token)
        {
            // Longer lines collapse to one invalid marker line.
            const int maxWorkerLineChars = 1_048_576;
            var buffer = new char[4096];
            var current = new StringBuilder();
            bool oversized = false;
            int read;
            // The token is checked on each read, so cancellation takes effect even in the middle
            // of a line.
            while ((read = await stream.ReadAsync(buffer, token)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    char c = buffer[i];
                    if (c == '\n')
                    {
                        line(oversized
                            ? "invalid-oversized-worker-line"
                            : current.ToString().TrimEnd('\r'));
                        current.Clear();
                        oversized = false;
                    }
                    else if (!oversized)
                    {
                        // A line of exactly 1,048,576 characters followed by '\n' is passed on
                        // intact; the 1,048,577th character clears the buffer and every further
                        // character is ignored until the next '\n' passes the oversized marker.
                        if (current.Length >= maxWorkerLineChars)
                        {
                            current.Clear();
                            oversized = true;
                        }
                        else current.Append(c);
                    }
                }
            }
            // Text left after the last '\n', or an oversized line that was never closed, is
            // reported as one marker line and never as content.
            if (oversized || current.Length != 0)
                line("invalid-unterminated-worker-line");
        }
    }

    /// <summary>Download and silent install of the Inno Setup update executable.</summary>
    /// <remarks>
    /// 1. Downloads the setup .exe to %TEMP% with progress reporting
    /// 2. Verifies the size and SHA256 against the expected package metadata
    /// 3. Verifies Authenticode trust and the pinned signer certificate
    /// 4. Launches the .exe with Inno's silent switches and the RUNAS verb
    /// 5. After a successful start the App should exit so the installer can replace the .exe
    /// </remarks>
    public sealed class InAppUpdater
    {
        /// <summary>
        /// One client per updater, with a ten minute request timeout and a fixed User-Agent header.
        /// </summary>
        private readonly System.Net.Http.HttpClient _http;

        public InAppUpdater()
        {
            _http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromMinutes(10) };
            _http.DefaultRequestHeaders.UserAgent.ParseAdd("SelvoNor/InAppUpdater");
        }

        /// <summary>
        /// The steps run in order: gate, metadata check, download, size, hash, signer, telemetry,
        /// then launch. The downloaded file is deleted on each failure path except the null-start
        /// case, and is left in place after a successful start for the installer.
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
            // When the gate cannot be taken, the method returns MaintenanceBusy before any network
            // or file work; otherwise the using statement releases the gate when the method
            // returns, unless it is retained below.
            using var maintenance = ApplicationMaintenanceGate.Shared.TryAcquireUpdate();
            if (maintenance is null)
            {
                Logger.Log("InAppUpdater", "App replacement deferred: firmware maintenance or restart is active");
                return UpdaterResult.MaintenanceBusy;
            }

            // Checked before a temp path exists, so a rejection here leaves nothing on disk.
            if (!UpdatePackageValidator.IsComplete(downloadUrl, expectedSha256, expectedSize))
            {
                Logger.Log("InAppUpdater", "Update package metadata is incomplete or invalid — refuse download");
                return UpdaterResult.IntegrityFailed;
            }

            // The "N" format gives 32 hex digits without dashes, so repeated or concurrent
            // downloads never share a file.
            string tempPath = Path.Combine(
                Path.GetTempPath(),
                $"ElreRio-update-{Guid.NewGuid():N}.exe");

            try
            {
                bool downloadedSizeMismatch = false;
                Logger.Log("InAppUpdater", "Download → " + downloadUrl);
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
                // chunks and progress can be reported.
                using (var resp = await _http.GetAsync(
                           downloadUrl,
                           System.Net.Http.HttpCompletionOption.ResponseHeadersRead,
                           ct))
                {
                    // A non-success status throws HttpRequestException, which ends as
                    // DownloadFailed.
                    resp.EnsureSuccessStatusCode();
                    // A missing Content-Length becomes -1, which skips the early length check and
                    // all progress reports.
                    long totalBytes = resp.Content.Headers.ContentLength ?? -1L;
                    // Server-reported length is part of the package contract.
                    if (totalBytes > 0 && totalBytes != expectedSize)
                    {
                        Logger.Log("InAppUpdater",
                            $"Content-Length mismatch: API={expectedSize}, HTTP={totalBytes}");
                        return UpdaterResult.IntegrityFailed;
                    }

                    using (var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (var src = await resp.Content.ReadAsStreamAsync(ct))
                    {
                        var buffer = new byte[81920];
                        long downloaded = 0;
                        int read;
                        while ((read = await src.ReadAsync(buffer, ct)) > 0)
                        {
                            await fs.WriteAsync(buffer.AsMemory(0, read), ct);
                            downloaded += read;
                            if (totalBytes > 0)
                            {
                                // Reports a fraction from 0 to 1; for example, 40,960 of 81,920
                                // bytes reports 0.5.
                                progress?.Report((double)downloaded / totalBytes);
                            }
                        }
                        if (!UpdatePackageValidator.MatchesExpectedSize(expectedSize, resp.Content.Headers.ContentLength, downloaded))
                        {
                            Logger.Log("InAppUpdater",
                                $"Downloaded size mismatch: API={expectedSize}, HTTP={totalBytes}, file={downloaded}");
                            // Only a flag is set here: the file is still open with FileShare.None,
                            // so it is deleted after the using blocks close it.
                            downloadedSizeMismatch = true;
                        }
                    }
                }

                if (downloadedSizeMismatch)
                {
                    File.Delete(tempPath);
                    return UpdaterResult.IntegrityFailed;
                }

                Logger.Log("InAppUpdater", "Downloaded to " + tempPath);

                // The hex is lowercase and the comparison ignores case, so an uppercase expected
                // hash still matches.
                string actual = ComputeSha256(tempPath);
                if (!string.Equals(actual, expectedSha256, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first 8 hex characters of each hash are logged.
                    Logger.Log("InAppUpdater", $"SHA256 mismatch! expected={expectedSha256[..8]}..., actual={actual[..8]}...");
                    File.Delete(tempPath);
                    return UpdaterResult.IntegrityFailed;
                }
                Logger.Log("InAppUpdater", "SHA256 matches");

                // The signer check runs only on a file whose size and hash already match.
                if (!AuthenticodeVerifier.IsTrustedAndPinned(tempPath, typeof(InAppUpdater).Assembly))
                {
                    Logger.Log("InAppUpdater", "Authenticode trust or signer certificate pin verification failed");
                    File.Delete(tempPath);
                    return UpdaterResult.IntegrityFailed;
                }
                Logger.Log("InAppUpdater", "Authenticode trust and signer certificate pin match");

                // Marks the update as pending before launch and reports the download as done.
                TelemetryService.MarkUpdatePending(currentVersion, targetVersion, "direct");
                await TelemetryService.ReportUpdateEventAsync(
                    "update_downloaded", currentVersion, targetVersion, "direct");

                // UseShellExecute must be true for the "runas" verb to request elevation; the
                // arguments go to the installer unchanged.
                var startInfo = new ProcessStartInfo
                {
                    FileName = tempPath,
                    Arguments = "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /RELAUNCH=1",
                    UseShellExecute = true,
                    Verb = "runas",
                };

                try
                {
                    // Process.Start can return null when no new process was started, and this code
                    // reports that as DownloadFailed.
                    bool started = Process.Start(startInfo) != null;
                    if (!started)
                    {
                        Logger.Log("InAppUpdater", "Process.Start returned null (rare)");
                        return UpdaterResult.DownloadFailed;
                    }
                    // The installer replaces this executable after process
                    // exit. Keep the global gate until then.
                    maintenance.RetainUntilExit();
                    await TelemetryService.ReportUpdateEventAsync(
                        "installer_started", currentVersion, targetVersion, "direct");
                }
                catch (System.ComponentModel.Win32Exception wex) when (wex.NativeErrorCode == 1223)
                {
                    Logger.Log("InAppUpdater", "UAC refused by user");
                    File.Delete(tempPath);
                    return UpdaterResult.UacRefused;
                }

                Logger.Log("InAppUpdater", "Inno Setup launched, App should now exit to release .exe lock");
                // Started is the only result that leaves the installer running and the temp file
                // on disk.
                return UpdaterResult.Started;
            }
            catch (OperationCanceledException)
            {
                Logger.Log("InAppUpdater", "Download cancelled by user");
                // Deletion is wrapped because the file may never have been created or may still be
                // locked.
                try { File.Delete(tempPath); } catch { }
                return UpdaterResult.UserCancelled;
            }
            catch (System.Net.Http.HttpRequestException hre)
            {
                Logger.Log("InAppUpdater", "HTTP error: " + hre.Message);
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

        /// <summary>
        /// Hashes the whole file from disk and returns 64 lowercase hex characters.
        /// </summary>
        private static string ComputeSha256(string filePath)
        {
            using var sha = System.Security.Cryptography.SHA256.Create();
            using var fs = File.OpenRead(filePath);
            byte[] hash = sha.ComputeHash(fs);
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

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
}

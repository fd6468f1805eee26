/*
 * Coordinates the single restart this process may perform: the first request reserves it, and the
 * rest either coalesce onto it or are refused after a failure. A scheduled restart passes through
 * three gates in order. The first is an atomic reservation flag, the second a persisted budget of
 * recent restart stamps that stops restart loops, and the third the shared maintenance gate, which
 * delays the launch until any firmware or update lease is released. The worker then starts an
 * encoded PowerShell script that waits for this process id to vanish, checks that no sibling
 * process remains, and relaunches with the same arguments. Any failed step after the reservation
 * leaves the process blocked for good, except on a non-Windows host.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Serializes the one process-level restart transition without touching UI or packaging APIs from the core logic library.
    /// </summary>
    public static class ApplicationRestartCoordinator
    {
        /// <summary>
        /// Set to 1 by the one caller that wins the compare-exchange in RequestCore. Only
        /// FailReservation's non-blocking path sets it back to 0.
        /// </summary>
        static int s_restartRequested;
        /// <summary>
        /// Once 1, it is never reset here, so every later Request returns Failed at its first
        /// check.
        /// </summary>
        static int s_restartHandoffFailed;
        /// <summary>
        /// The file sits under LocalApplicationData in the SelvoNor folder and holds a JSON array
        /// of Unix-second stamps, one per admitted restart.
        /// </summary>
        const string RestartBudgetFileName = "restart-budget.json";

        /// <summary>Whole-process admission state, including a failed restart that must not re-arm capture.</summary>
        public static bool IsRestartBlocked => System.Threading.Volatile.Read(ref s_restartRequested) != 0
            || System.Threading.Volatile.Read(ref s_restartHandoffFailed) != 0;

        /// <summary>Rejects new native capture operations while a restart is pending or has failed.</summary>
        public static void ThrowIfRestartBlocked(string operation)
        {
            if (!IsRestartBlocked) return;
            throw new NativeRestartRequiredException("process restart is pending; refusing new native capture operation (" + operation + ")");
        }

        /// <summary>Coalesces restart requests into one operation.</summary>
        public static bool Request(string reason)
        {
            return Request(reason, out _);
        }

        /// <summary>Coalesces restart requests and exposes whether a helper was actually scheduled.</summary>
        public static bool Request(string reason, out ApplicationRestartRequestResult result)
        {
            result = RequestCore(reason);
            return result == ApplicationRestartRequestResult.Scheduled;
        }

        /// <summary>
        /// Hands restart to a detached PowerShell bootstrap before exiting this process. The helper waits for
        /// this process to exit, then launches only after the PID is gone and no sibling exists.
        /// </summary>
        static ApplicationRestartRequestResult RequestCore(string reason)
        {
            // Tested before the compare-exchange so that, after a failure, callers receive Failed
            // instead of AlreadyScheduled.
            if (System.Threading.Volatile.Read(ref s_restartHandoffFailed) != 0)
            {
                Helpers.Logger.Log("Restart", $"restart handoff previously failed; keeping process blocked reason='{reason}'");
                return ApplicationRestartRequestResult.Failed;
            }

            // Exactly one caller swaps 0 to 1; every concurrent or later caller takes this branch
            // and launches nothing.
            if (System.Threading.Interlocked.CompareExchange(ref s_restartRequested, 1, 0) != 0)
            {
                // A hand-off may fail between the first check and the compare-exchange, so the
                // failure flag is read again before a caller is told that a restart is coming.
                if (System.Threading.Volatile.Read(ref s_restartHandoffFailed) != 0)
                {
                    Helpers.Logger.Log("Restart", $"restart handoff failed while coalescing reason='{reason}'");
                    return ApplicationRestartRequestResult.Failed;
                }
                Helpers.Logger.Log("Restart", $"restart already requested; coalescing reason='{reason}'");
                return ApplicationRestartRequestResult.AlreadyScheduled;
            }

            // On a non-Windows host the reservation is released without setting the failure flag,
            // so capture is not blocked.
            if (!System.OperatingSystem.IsWindows())
            {
                return FailReservation(reason, "restart requested on non-Windows host; no process was replaced", blockProcess: false);
            }

            // The budget check comes after the reservation, so at most one request per process can
            // write a stamp. A refusal blocks the process until a manual relaunch.
            if (!TryAdmitAutomaticRestart(reason, out var budgetDetail))
            {
                return FailReservation(
                    reason,
                    $"restart loop suppressed ({budgetDetail}); manual relaunch required",
                    blockProcess: true);
            }

            try
            {
                // Environment.ProcessPath can be null or empty; that case is treated as a hard
                // failure because the script needs a path to relaunch.
                var executable = Environment.ProcessPath;
                if (string.IsNullOrWhiteSpace(executable))
                {
                    return FailReservation(reason, "Environment.ProcessPath is empty", new InvalidOperationException("Environment.ProcessPath is empty"));
                }

                // GetDirectoryName gives null for a root or bare file name, so the base directory
                // serves as the fallback working directory.
                var workingDirectory = Path.GetDirectoryName(executable);
                if (string.IsNullOrWhiteSpace(workingDirectory))
                {
                    workingDirectory = AppContext.BaseDirectory;
                }

                // Skip(1) drops the program name that GetCommandLineArgs places first, leaving
                // only the user arguments to pass on.
                var commandLine = Environment.GetCommandLineArgs();
                var script = BuildRestartScript(
                    Environment.ProcessId,
                    executable,
                    workingDirectory,
                    commandLine.Skip(1).ToArray());
                // The script is Base64 of its UTF-16LE bytes, the form -EncodedCommand requires,
                // so quotes and spaces in paths never reach the command-line parser.
                var encoded = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(script));
                // UseShellExecute false with CreateNoWindow and a hidden window style keeps the
                // helper from showing a console.
                var startInfo = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-NoLogo -NoProfile -NonInteractive -WindowStyle Hidden -EncodedCommand " + encoded,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = workingDirectory,
                };

                // Reservation prevents a second restart; the blocked admission gate prevents new capture while
                // the maintenance worker waits for pending work to drain before the helper is launched.
                var maintenance = ApplicationMaintenanceGate.Shared.QueueRestart();
                // Only a failure to queue the worker is caught here. Failures inside it are
                // reported through FailReservation by LaunchHelperAndExit, after this method has
                // already returned Scheduled.
                try
                {
                    Task.Run(() => LaunchAfterMaintenanceAsync(maintenance, () => LaunchHelperAndExit(startInfo, reason)));
                }
                catch (Exception exception)
                {
                    return FailReservation(reason, "could not schedule restart worker", exception);
                }
                Helpers.Logger.Log("Restart", $"restart worker queued pid={Environment.ProcessId} exe='{executable}' reason='{reason}'");
                return ApplicationRestartRequestResult.Scheduled;
            }
            catch (Exception exception)
            {
                return FailReservation(reason, "process restart request failed", exception);
            }
        }

        /// <summary>
        /// The lease arrives from QueueRestart; if launch returns without exiting, the using
        /// statement releases the lease. The gate keeps its restart completion set, so new firmware
        /// and update leases are still refused.
        /// </summary>
        internal static async Task LaunchAfterMaintenanceAsync(Task<ApplicationMaintenanceGate.MaintenanceLease> maintenance, Action launch)
        {
            using var worker = await maintenance.ConfigureAwait(false);
            launch();
        }

        /// <summary>
        /// Runs on a pool thread. On success it never returns, because Environment.Exit ends the
        /// process.
        /// </summary>
        static void LaunchHelperAndExit(ProcessStartInfo startInfo, string reason)
        {
            try
            {
                // Disposing this Process object only closes the handle; the helper keeps running
                // after this process exits.
                using var helper = Process.Start(startInfo);
                if (helper is null)
                {
                    FailReservation(reason, "PowerShell helper did not start", new InvalidOperationException("PowerShell helper did not start"));
                    return;
                }
                Helpers.Logger.Log("Restart", $"PowerShell restart helper started; reason='{reason}'");
                // Exit code 0; the helper's WaitForExit on this process id returns once the
                // process is gone.
                Environment.Exit(0);
            }
            catch (Exception exception)
            {
                FailReservation(reason, "restart helper failed", exception);
            }
        }

        static ApplicationRestartRequestResult FailReservation(string reason, string message, Exception? exception = null, bool blockProcess = true)
        {
            // The two paths differ only in these flag writes. Blocking sets both flags to 1, while
            // the non-blocking path only clears the reservation.
            if (blockProcess)
            {
                // Keep the process blocked so the user gets a terminal failure instead of a partially shut-down live app.
                System.Threading.Volatile.Write(ref s_restartHandoffFailed, 1);
                System.Threading.Volatile.Write(ref s_restartRequested, 1);
            }
            else
            {
                // Release the reservation so a later request can try the restart again.
                System.Threading.Volatile.Write(ref s_restartRequested, 0);
            }
            // The log call runs after the flags are written, so state is already blocked even if
            // logging throws.
            if (exception is null)
            {
                Helpers.Logger.Log("Restart", $"{message}; reason='{reason}'");
            }
            else
            {
                Helpers.Logger.Error("Restart", exception, $"{message}; reason='{reason}'");
            }
            return ApplicationRestartRequestResult.Failed;
        }

        static string RestartBudgetPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SelvoNor",
            RestartBudgetFileName);

        /// <summary>
        /// The order is fixed: read the history, evaluate it, record the new stamp, then write it.
        /// Admission succeeds only once the new stamp is persisted, so a crash during relaunch
        /// still counts.
        /// </summary>
        static bool TryAdmitAutomaticRestart(string reason, out string detail)
        {
            var nowUnixSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (!TryReadRestartBudget(out var existingStamps))
            {
                detail = "budget-read-failed";
                Helpers.Logger.Log("Restart", $"automatic restart suppressed reason='{reason}'; restart budget could not be read");
                return false;
            }
            // The literal 3 is the same cap that the detail string reports as max=3, applied over
            // RestartLoopBudget.DefaultWindow.
            var verdict = RestartLoopBudget.Evaluate(existingStamps, nowUnixSeconds, 3);
            if (verdict == RestartAdmission.SuppressLoop)
            {
                detail = $"max=3 " +
                    $"window={RestartLoopBudget.DefaultWindow.TotalMinutes:0}min " +
                    $"observed={existingStamps.Count}";
                Helpers.Logger.Log(
                    "Restart",
                    $"restart loop suppressed reason='{reason}' {detail}; " +
                    "no helper launched and no further native capture is admitted");
                return false;
            }
            detail = "allowed";
            // Record builds the new history from the existing stamps and the current time; it is
            // written only on this admitted path.
            var persisted = RestartLoopBudget.Record(existingStamps, nowUnixSeconds);
            if (!TryWriteRestartBudget(persisted))
            {
                detail = "budget-write-failed";
                Helpers.Logger.Log("Restart", $"automatic restart suppressed reason='{reason}'; restart budget could not be persisted");
                return false;
            }
            return true;
        }

        static bool TryReadRestartBudget(out IReadOnlyList<long> history)
        {
            // Set before the try block, so the out value is defined on every return, including the
            // failure path.
            history = Array.Empty<long>();
            try
            {
                var path = RestartBudgetPath;
                // No file means no prior restarts, which counts as a successful read with an empty
                // history.
                if (!File.Exists(path)) return true;
                // Malformed JSON throws and lands in the catch, which suppresses the restart. JSON
                // null deserializes to null and is mapped to an empty history.
                var decoded = System.Text.Json.JsonSerializer.Deserialize<long[]>(File.ReadAllText(path));
                history = decoded ?? Array.Empty<long>();
                return true;
            }
            catch (Exception exception)
            {
                Helpers.Logger.Log("Restart", $"restart budget unreadable; suppressing automatic restart: {exception.GetType().Name}");
                return false;
            }
        }

        static bool TryWriteRestartBudget(IReadOnlyList<long> stamps)
        {
            var path = RestartBudgetPath;
            // The per-process suffix keeps two processes from sharing a temporary file. A partial
            // write therefore never reaches the real budget path.
            var temporaryPath = path + $".{Environment.ProcessId}.tmp";
            try
            {
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                File.WriteAllText(temporaryPath, System.Text.Json.JsonSerializer.Serialize(stamps.ToArray()));
                // overwrite: true replaces an existing budget file in one move, so the previous
                // history is replaced rather than merged.
                File.Move(temporaryPath, path, overwrite: true);
                return true;
            }
            catch (Exception exception)
            {
                Helpers.Logger.Log("Restart", $"restart budget not persisted; suppressing automatic restart: {exception.GetType().Name}");
                // Best-effort removal of the temporary file; a second failure is swallowed because
                // false is already the result.
                try { if (File.Exists(temporaryPath)) File.Delete(temporaryPath); } catch { }
                return false;
            }
        }

        /// <summary>Builds the PowerShell bootstrap that waits for the old process to exit and relaunches the executable.</summary>
        public static string BuildRestartScript(int oldProcessId, string executable, string workingDirectory, IReadOnlyList<string> arguments)
        {
            // Validation runs before the script is built, so a bad process id, an empty path or a
            // null list throws instead of producing a script.
            if (oldProcessId <= 0) throw new ArgumentOutOfRangeException(nameof(oldProcessId));
            ArgumentException.ThrowIfNullOrEmpty(executable);
            ArgumentException.ThrowIfNullOrEmpty(workingDirectory);
            ArgumentNullException.ThrowIfNull(arguments);

            // With no arguments the -ArgumentList switch is omitted entirely. Otherwise each
            // argument is one quoted array element, e.g. @('--port', '5555').
            var argumentLiteral = arguments.Count == 0 ? string.Empty :
                " -ArgumentList @(" + string.Join(", ", arguments.Select(PowerShellQuote)) + ")";
            // Used for the sibling check: C:\Apps\Tool.exe gives Tool, which matches the process
            // name that Get-Process reports.
            var appName = Path.GetFileNameWithoutExtension(executable);

            // Waits up to 15000 ms for the old process. It exits with 42 if that process id is
            // still alive and with 43 if another same-named process exists, and in both cases
            // nothing is started; only a clean pass reaches Start-Process.
            return
                $"$old = Get-Process -Id {oldProcessId} -ErrorAction SilentlyContinue\n" +
                "if ($old) { try { $old.WaitForExit(15000) | Out-Null } catch { } }\n" +
                $"if (Get-Process -Id {oldProcessId} -ErrorAction SilentlyContinue) {{ exit 42 }}\n" +
                $"$other = Get-Process -Name {PowerShellQuote(appName)} -ErrorAction SilentlyContinue | Where-Object {{ $_.Id -ne {oldProcessId} }}\n" +
                "if ($other) { exit 43 }\n" +
                "Start-Process -FilePath " + PowerShellQuote(executable) +
                " -WorkingDirectory " + PowerShellQuote(workingDirectory) +
                argumentLiteral + "\n";
        }

        /// <summary>
        /// PowerShell also treats the typographic single quotes as quote characters inside
        /// single-quoted strings, so each is doubled like the ASCII quote. For example, it's
        /// becomes 'it''s'.
        /// </summary>
        static string PowerShellQuote(string value) => "'" + value
            .Replace("'", "''", StringComparison.Ordinal)
            .Replace("\u2018", "\u2018\u2018", StringComparison.Ordinal)
            .Replace("\u2019", "\u2019\u2019", StringComparison.Ordinal)
            .Replace("\u201A", "\u201A\u201A", StringComparison.Ordinal)
            .Replace("\u201B", "\u201B\u201B", StringComparison.Ordinal) + "'";
    }
}

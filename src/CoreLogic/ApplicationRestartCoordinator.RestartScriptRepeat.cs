/*
 * Turns a restart request into a hand-off to a hidden PowerShell helper that relaunches this
 * executable once the current process is gone. Two static flags hold the shared state: a
 * reservation flag set by the first request, and a failure flag that, once set, keeps
 * IsRestartBlocked true for the rest of the process. RequestCore takes the reservation, then
 * checks a restart budget stored as a JSON array of Unix-second stamps. It then builds and encodes
 * the helper script, queues the restart on ApplicationMaintenanceGate.Shared, and launches the
 * helper on a pool thread once the gate hands over its lease. After the helper starts, this
 * process exits with code 0, and every failure path goes through FailReservation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Helpers;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Live camera/UAC activation creates native D3D, WinMM and activation
/// resources. Releasing every managed reference is deliberately not
/// treated as proof that those resources are gone. Firmware/update replace
/// global app or native resources, so they use an in-place application
/// restart.
///
/// The guarantee is operational, not an attempt to unload unverified
/// native code while it is running: a new managed process rebuilds the
/// native controller graph from zero.
/// </summary>
public static class ApplicationRestartCoordinator
{
    /// <summary>
    /// Set to 1 by the first request that wins the compare-exchange. FailReservation clears it back
    /// to 0 only on its non-blocking path.
    /// </summary>
    private static int s_restartRequested;
    /// <summary>
    /// Nothing here ever clears this once it is 1, so every later request returns Failed and native
    /// capture stays refused.
    /// </summary>
    private static int s_restartHandoffFailed;

    public static bool IsRestartBlocked =>
        Volatile.Read(ref s_restartRequested) != 0 ||
        Volatile.Read(ref s_restartHandoffFailed) != 0;

    /// <summary>
    /// Callers starting native capture call this first. It throws NativeRestartRequiredException
    /// while a restart is pending and also after a failed hand-off.
    /// </summary>
    public static void ThrowIfRestartBlocked(string operation)
    {
        if (!IsRestartBlocked)
            return;
        throw new NativeRestartRequiredException(
            "process restart is pending; refusing new native capture operation (" + operation + ")");
    }

    /// <summary>
    /// Requests an in-place process restart; returns true when a restart
    /// helper was scheduled.
    /// </summary>
    public static bool Request(string reason)
    {
        return Request(reason, out _);
    }

    /// <summary>
    /// Only Scheduled maps to true. AlreadyScheduled and Failed both give false, so a caller that
    /// must tell them apart reads the out value.
    /// </summary>
    public static bool Request(string reason, out ApplicationRestartRequestResult result)
    {
        result = RequestCore(reason);
        return result == ApplicationRestartRequestResult.Scheduled;
    }

    private static ApplicationRestartRequestResult RequestCore(string reason)
    {
        // Checked before reserving, so a failed hand-off is reported as Failed rather than as a
        // coalesced request.
        if (Volatile.Read(ref s_restartHandoffFailed) != 0)
        {
            Logger.Log("Restart", $"restart handoff previously failed; keeping process blocked reason='{reason}'");
            return ApplicationRestartRequestResult.Failed;
        }

        // Only the first caller swaps 0 to 1 and goes on to schedule a helper; every later caller
        // enters this branch.
        if (Interlocked.CompareExchange(ref s_restartRequested, 1, 0) != 0)
        {
            // Checked again because a hand-off can fail between the first check and the
            // compare-exchange, and such a caller must not be told that a restart is coming.
            if (Volatile.Read(ref s_restartHandoffFailed) != 0)
            {
                Logger.Log("Restart", $"restart handoff failed while coalescing reason='{reason}'");
                return ApplicationRestartRequestResult.Failed;
            }
            Logger.Log("Restart", $"restart already requested; coalescing reason='{reason}'");
            return ApplicationRestartRequestResult.AlreadyScheduled;
        }

        // blockProcess false clears the reservation and leaves the failure flag alone, so capture
        // is not blocked and a later request may try again.
        if (!OperatingSystem.IsWindows())
        {
            return FailReservation(reason,
                "restart requested on non-Windows host; no process was replaced",
                blockProcess: false);
        }

        // Runs only after the reservation is taken, so concurrent requests cannot each use up a
        // budget slot. A refusal blocks the process, since blockProcess defaults to true.
        if (!TryAdmitAutomaticRestart(reason, out string restartBudgetDetail))
        {
            return FailReservation(reason,
                $"restart loop suppressed ({restartBudgetDetail}); manual relaunch required");
        }

        try
        {
            var exe = Environment.ProcessPath;
            if (string.IsNullOrWhiteSpace(exe))
                return FailReservation(reason, "Environment.ProcessPath is empty", new InvalidOperationException("Environment.ProcessPath is empty"));

            var workingDir = Path.GetDirectoryName(exe);
            if (string.IsNullOrWhiteSpace(workingDir))
                workingDir = AppContext.BaseDirectory;

            // The first element of GetCommandLineArgs is the program itself, so only the remaining
            // elements are passed to the relaunched process.
            var args = Environment.GetCommandLineArgs();
            var restartArgs = args.Skip(1).ToArray();
            var script = BuildRestartScript(Environment.ProcessId, exe, workingDir, restartArgs);
            // EncodedCommand keeps the path/arguments as data rather than as
            // parseable quoted shell fragments.
            var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));
            // Encoding.Unicode is UTF-16LE, the encoding that -EncodedCommand expects for its
            // Base64 text.
            var startInfo = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "-NoLogo -NoProfile -NonInteractive -WindowStyle Hidden -EncodedCommand " + encoded,
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = workingDir,
            };

            // The returned task completes at once when no firmware/update lease is held, and
            // otherwise when that lease is released. From this call on, TryAcquireFirmware and
            // TryAcquireUpdate return null.
            var maintenance = ApplicationMaintenanceGate.Shared.QueueRestart();
            // Launch the helper from a background thread once any
            // firmware/update lease is released, instead of dropping a
            // device/download mid-operation.
            try
            {
                // The task is not awaited. The catch below covers only a failure to queue it;
                // failures inside the launch are handled by LaunchHelperAndExit.
                Task.Run(() => LaunchAfterMaintenanceAsync(maintenance, () => LaunchHelperAndExit(startInfo, reason)));
            }
            catch (Exception ex)
            {
                return FailReservation(reason, "could not schedule restart worker", ex);
            }

            Logger.Log("Restart", $"restart worker queued pid={Environment.ProcessId} exe='{exe}' reason='{reason}'");
            return ApplicationRestartRequestResult.Scheduled;
        }
        catch (Exception ex)
        {
            return FailReservation(reason, "process restart request failed", ex);
        }
    }

    /// <summary>
    /// If launch returns, the helper did not start and the lease is disposed. The gate's restart
    /// completion stays set, so firmware and update acquisitions remain refused.
    /// </summary>
    internal static async Task LaunchAfterMaintenanceAsync(
        Task<ApplicationMaintenanceGate.MaintenanceLease> maintenance,
        Action launch)
    {
        var lease = await maintenance.ConfigureAwait(false);
        try
        {
            launch();
        }
        finally
        {
            lease?.Dispose();
        }
    }

    private static void LaunchHelperAndExit(ProcessStartInfo startInfo, string reason)
    {
        try
        {
            // The using statement disposes only this process's handle to the helper; the helper
            // itself keeps running after Environment.Exit.
            using var helper = Process.Start(startInfo);
            if (helper == null)
            {
                FailReservation(reason, "PowerShell helper did not start", new InvalidOperationException("PowerShell helper did not start"));
                return;
            }
            Logger.Log("Restart", $"PowerShell restart helper started; reason='{reason}'");
            // Exits with code 0, which lets the helper's wait on this process id return.
            Environment.Exit(0);
        }
        catch (Exception ex)
        {
            FailReservation(reason, "restart helper failed", ex);
        }
    }

    private static ApplicationRestartRequestResult FailReservation(
        string reason, string message, Exception? exception = null, bool blockProcess = true)
    {
        // With blockProcess true both flags end at 1, so IsRestartBlocked stays true and every
        // later request returns Failed.
        if (blockProcess)
        {
            Volatile.Write(ref s_restartHandoffFailed, 1);

            // Keep the process blocked from new native capture operations.
            Volatile.Write(ref s_restartRequested, 1);
        }
        else
            Volatile.Write(ref s_restartRequested, 0);

        if (exception == null)
            Logger.Log("Restart", $"{message}; reason='{reason}'");
        else
            Logger.Error("Restart", exception, $"{message}; reason='{reason}'");
        return ApplicationRestartRequestResult.Failed;
    }

    private const string RestartBudgetFileName = "restart-budget.json";

    private static string RestartBudgetPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SelvoNor", RestartBudgetFileName);

    /// <summary>
    /// Admits a restart only while the persisted restart budget allows it,
    /// so a failing relaunch cannot schedule restarts in a loop.
    /// </summary>
    private static bool TryAdmitAutomaticRestart(string reason, out string detail)
    {
        long nowUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (!TryReadRestartBudget(out var recent))
        {
            detail = "budget-read-failed";
            Logger.Log("Restart",
                $"automatic restart suppressed reason='{reason}'; restart budget could not be read");
            return false;
        }
        // When admission is refused here, nothing is written, so the stored history stays
        // unchanged.
        if (RestartLoopBudget.Evaluate(recent, nowUnix) == RestartAdmission.SuppressLoop)
        {
            detail = "max=3 " +
                $"window={RestartLoopBudget.DefaultWindow.TotalMinutes:0}min " +
                $"observed={recent.Count}";
            Logger.Log("Restart",
                $"restart loop suppressed reason='{reason}' {detail}; " +
                "no helper launched and no further native capture is admitted");
            return false;
        }
        detail = "allowed";
        // The new stamp is persisted before any helper is launched, so a relaunch that crashes
        // early still counts against the budget.
        var nextHistory = RestartLoopBudget.Record(recent, nowUnix);
        if (!TryWriteRestartBudget(nextHistory))
        {
            detail = "budget-write-failed";
            Logger.Log("Restart",
                $"automatic restart suppressed reason='{reason}'; restart budget could not be persisted");
            return false;
        }
        return true;
    }

    private static bool TryReadRestartBudget(out IReadOnlyList<long> history)
    {
        history = Array.Empty<long>();
        try
        {
            var path = RestartBudgetPath;
            // A missing file counts as a first run and returns an empty history with success. A
            // file holding JSON null also yields an empty history.
            if (!File.Exists(path)) return true;
            var parsed = JsonSerializer.Deserialize<long[]>(File.ReadAllText(path));
            history = parsed ?? Array.Empty<long>();
            return true;
        }
        catch (Exception ex)
        {
            // Never replace an unreadable bounded-automatic-restart budget
            // with an empty one. In particular an ACL or partial-write
            // fault must not create an unbounded helper/restart loop.
            Logger.Log("Restart", "restart budget unreadable; suppressing automatic restart: " + ex.GetType().Name);
            return false;
        }
    }

    private static bool TryWriteRestartBudget(IReadOnlyList<long> stamps)
    {
        var path = RestartBudgetPath;
        // The process-id suffix stops two processes from sharing one temporary file. The move then
        // replaces the budget file, so a partial write stays confined to the temporary file.
        var temp = path + $".{Environment.ProcessId}.tmp";
        try
        {
            var folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            File.WriteAllText(temp, JsonSerializer.Serialize(stamps.ToArray()));
            File.Move(temp, path, overwrite: true);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Log("Restart", "restart budget not persisted; suppressing automatic restart: " + ex.GetType().Name);
            // Best-effort cleanup; any error here is ignored because the method already reports
            // false.
            try { if (File.Exists(temp)) File.Delete(temp); } catch { }
            return false;
        }
    }

    public static string BuildRestartScript(
        int oldProcessId, string executable, string workingDirectory,
        IReadOnlyList<string> arguments)
    {
        // Validation throws before anything is built, so an invalid process id, an empty path or a
        // null list never produces a script.
        if (oldProcessId <= 0)
            throw new ArgumentOutOfRangeException(nameof(oldProcessId));
        ArgumentException.ThrowIfNullOrEmpty(executable);
        ArgumentException.ThrowIfNullOrEmpty(workingDirectory);
        ArgumentNullException.ThrowIfNull(arguments);

        // Each argument becomes its own single-quoted array element. For example, [--port, it's]
        // gives -ArgumentList @('--port', 'it''s'). With no arguments the switch is left out.
        var argumentList = arguments.Count == 0
            ? string.Empty
            : " -ArgumentList @(" + string.Join(", ", arguments.Select(PowerShellQuote)) + ")";

        // Do not assume UI shutdown proves every native capture interface
        // has been finally released. Wait for the original process id, then
        // verify that no old process with this executable name remains before
        // launching the replacement. If verification fails, fail closed.
        var currentName = Path.GetFileNameWithoutExtension(executable);
        // Waits up to 15000 ms for the old process id and exits with 42, without launching, if it
        // is still alive. It exits with 43 if any other process has the same base name (Tool for
        // C:\Apps\Tool.exe), and only then runs Start-Process.
        return $"$old = Get-Process -Id {oldProcessId} -ErrorAction SilentlyContinue\n" +
               "if ($old) { try { $old.WaitForExit(15000) | Out-Null } catch { } }\n" +
               $"if (Get-Process -Id {oldProcessId} -ErrorAction SilentlyContinue) {{ exit 42 }}\n" +
               $"$other = Get-Process -Name {PowerShellQuote(currentName)} -ErrorAction SilentlyContinue | Where-Object {{ $_.Id -ne {oldProcessId} }}\n" +
               "if ($other) { exit 43 }\n" +
               "Start-Process -FilePath " + PowerShellQuote(executable) +
               " -WorkingDirectory " + PowerShellQuote(workingDirectory) + argumentList + "\n";
    }

    /// <summary>
    /// PowerShell does not expand anything inside single-quoted strings, and an embedded quote is
    /// escaped by doubling it, so O'Neil becomes 'O''Neil'.
    /// </summary>
    private static string PowerShellQuote(string value) =>
        "'" + value.Replace("'", "''", StringComparison.Ordinal) + "'";
}

/*
 * Runs an external hub-firmware worker executable as a child process, sends it one request line on
 * standard input, and passes each line it prints on standard output to a callback. The only
 * argument the worker gets is a per-user state directory under local application data. Standard
 * error is drained in the background for the whole run, so a full error pipe cannot stall the
 * worker. A non-executing run (a probe) has a 45-second deadline and is killed on failure. An
 * executing run has no deadline and is never killed; on failure its output is drained and the
 * runner waits for it to exit.
 */
using System.Diagnostics;
using System.Text;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
namespace SelvoNor.Services;
public sealed class HubFirmwareProcessRunner : IHubFirmwareRunner
{
    public async Task<int> RunAsync(string request, bool executing, Action<string> onLine)
    {
        string worker = Path.Combine(AppContext.BaseDirectory, "HubFirmware", "PririliaHubWorker", "PririliaHubWorker.exe");
        if (!File.Exists(worker)) throw new HubFirmwareException("helper_missing");
        // A HubFirmwareMappingLab folder next to the executable switches the worker to a separate
        // state folder, so lab runs and normal runs do not share worker state.
        string stateDirectoryName = Directory.Exists(
            Path.Combine(AppContext.BaseDirectory, "HubFirmwareMappingLab"))
            ? "HubFirmwareMappingLab-20261111" : "HubFirmware";
        string stateDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelvoNor", stateDirectoryName);
        Directory.CreateDirectory(stateDirectory);
        // Standard output uses a strict UTF-8 decoder without BOM, so invalid bytes throw while
        // reading and reach the catch block below. Standard error is only discarded, so it uses a
        // lenient decoder.
        var info = new ProcessStartInfo(worker)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = new UTF8Encoding(false, true),
            StandardErrorEncoding = Encoding.UTF8
        };
        // These ask a Python runtime for UTF-8 mode and UTF-8 standard streams, which matches the
        // decoders set above.
        info.Environment["PYTHONUTF8"] = "1";
        info.Environment["PYTHONIOENCODING"] = "utf-8";
        info.ArgumentList.Add("--state-dir");
        info.ArgumentList.Add(stateDirectory);
        using var process = new Process { StartInfo = info };
        if (!process.Start()) throw new HubFirmwareException("worker_unavailable");
        // A source created without a timeout never cancels on its own, so an executing run waits
        // as long as the worker runs.
        using var deadline = executing ? new CancellationTokenSource() : new CancellationTokenSource(TimeSpan.FromSeconds(45));
        var stderr = DrainAsync(process.StandardError);
        try
        {
            await process.StandardInput.WriteLineAsync(request);
            // Closing input signals end-of-file, which tells the worker that the request is
            // complete.
            process.StandardInput.Close();
            await ReadLinesAsync(process.StandardOutput, onLine, deadline.Token);
            await process.WaitForExitAsync(deadline.Token);
            await stderr;
            return process.ExitCode;
        }
        catch
        {
            if (!executing)
            {
                // Probes do not touch hardware and must be cancellable immediately.
                if (!process.HasExited)
                    process.Kill(entireProcessTree: true);
                // The untimed wait ensures the process has exited before the stderr task is
                // awaited and the original exception is rethrown.
                await process.WaitForExitAsync();
            }
            else
            {
                // Do not kill a possibly writing upload. Drain remaining output so the
                // pipe cannot block, then wait for the worker to finish on its own.
                if (!process.HasExited)
                    await DrainBytesAsync(process.StandardOutput.BaseStream);
                await process.WaitForExitAsync();
            }
            await stderr;
            throw;
        }
    }

    /// <summary>
    /// Reads raw bytes instead of characters, so the strict UTF-8 decoder cannot throw again while
    /// leftover output from an executing worker is discarded.
    /// </summary>
    static async Task DrainBytesAsync(Stream stream)
    {
        var buffer = new byte[4096];
        try
        {
            while (await stream.ReadAsync(buffer.AsMemory()) > 0) { }
        }
        catch (System.IO.IOException)
        {
            // The process was already stopped or the stream was closed by exit. Ignore here.
        }
    }

    static async Task DrainAsync(StreamReader stream)
    {
        var buffer = new char[4096];
        try
        {
            while (await stream.ReadAsync(buffer.AsMemory()) > 0) { }
        }
        catch (System.IO.IOException)
        {
            // The process was already stopped or the stream was closed by exit. Ignore here.
        }
    }

    /// <summary>
    /// Splits the stream on '\n' and invokes the callback once per complete line, with a
    /// 1,048,576-character cap per line; cancellation surfaces as an exception from ReadAsync.
    /// </summary>
    internal static async Task ReadLinesAsync(StreamReader stream, Action<string> line, CancellationToken token)
    {
        var buffer = new char[4096];
        var current = new StringBuilder();
        bool oversized = false;
        int read;
        while ((read = await stream.ReadAsync(buffer.AsMemory(), token)) > 0)
        {
            for (int i = 0; i < read; i++)
            {
                char c = buffer[i];
                if (c == '\n')
                {
                    // Trimming '\r' makes CRLF and LF endings arrive identically, e.g. "ok\r\n"
                    // yields "ok".
                    line(oversized ? "invalid-oversized-worker-line" : current.ToString().TrimEnd('\r'));
                    current.Clear();
                    oversized = false;
                    continue;
                }
                if (!oversized)
                {
                    // Example: 1,048,576 characters followed by '\n' are delivered as-is, but a
                    // 1,048,577th character clears the buffer and the next '\n' yields
                    // "invalid-oversized-worker-line" instead.
                    if (current.Length >= 1048576)
                    {
                        current.Clear();
                        oversized = true;
                    }
                    else current.Append(c);
                }
            }
        }
        // Output ending in "done" with no final newline reports the marker, not "done", so partial
        // lines are never delivered.
        if (oversized || current.Length != 0)
        {
            line("invalid-unterminated-worker-line");
        }
    }
}

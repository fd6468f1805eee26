/*
 * Formats timestamped, build-tagged lines and queues them on a bounded background writer, whose
 * batches go to a primary log under the local data root and, after a redirect, are also copied
 * into a second directory. Neither destination throws to callers. After a primary write fails,
 * primary writes are skipped for 30 seconds, and the number of undelivered lines is reported once
 * writing recovers. Tee failures are recorded in the primary log. The display readers work only on
 * the primary log's tail, and process exit triggers a short stopping drain.
 */
using System.Diagnostics;
using System.Reflection;
using SelvoNor.CoreLogic;

namespace SelvoNor.Helpers;

public static class Logger
{
    // The installed app runs from Program Files and cannot safely use an
    // adjacent directory. The configured redirect is only a bounded tee.
    private static readonly string PrimaryLogPath = ResolvePrimaryPath();
    private static readonly string _buildTag = ResolveBuildTag();
    /// <summary>
    /// Stopwatch timestamp before which primary writes are skipped; 0 lets the next batch write at
    /// once.
    /// </summary>
    private static long _primaryRetryAt;
    /// <summary>
    /// Lines not written to the primary log, reported in one recovery line and then reset.
    /// </summary>
    private static long _primaryLostLines;
    private static long _teeRetryAt;
    /// <summary>
    /// Redirect version last seen; a batch with a different version resets the tee path and its
    /// back-off.
    /// </summary>
    private static long _teeVersion = -1;
    private static string? _teePath;
    /// <summary>
    /// Static initializers run in textual order, so the writer is created after PrimaryLogPath and
    /// _buildTag, which WriteBatch reads.
    /// </summary>
    private static readonly BoundedBackgroundLogWriter? Writer = CreateWriter();

    static Logger()
    {
        // Gives the queue at most 250 ms to drain at exit.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Shutdown(TimeSpan.FromMilliseconds(250));
    }

    private static BoundedBackgroundLogWriter? CreateWriter()
    {
        try
        {
            return new BoundedBackgroundLogWriter(WriteBatch, 512, 524288, 32768);
        }
        catch (Exception)
        {
            // Logger must remain total so callers may log during construction
            // failures without losing their original operational error.
            return null;
        }
    }

    private static string ResolvePrimaryPath()
    {
        try
        {
            return Path.Combine(DistributionChannel.LocalDataRoot, "capture.log");
        }
        catch
        {
            // An empty path turns primary writes into lost-line counts and makes both readers
            // return "(no logs)".
            return string.Empty;
        }
    }

    private static string ResolveBuildTag()
    {
        try
        {
            var attr = typeof(Logger).Assembly
                .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>();
            if (string.IsNullOrWhiteSpace(attr?.InformationalVersion)) return "build.unknown";
            // The build tag is the text after '+', e.g. "1.4.0+a1b2c3" gives "a1b2c3"; without '+'
            // the whole version is used.
            var plusIndex = attr.InformationalVersion.IndexOf('+');
            return plusIndex < 0 ? attr.InformationalVersion : attr.InformationalVersion[(plusIndex + 1)..];
        }
        catch
        {
            return "build.unknown";
        }
    }

    private static string FormatLine(string tag, string message) =>
        $"{DateTime.Now:HH:mm:ss.fff} [{_buildTag}] [{tag}] {message}";

    public static void Log(string tag, string message)
    {
        var line = FormatLine(tag, message);
        // If the writer could not be constructed, lines are dropped without error.
        Writer?.Enqueue(line);
    }

    public static bool Flush(TimeSpan timeout) => Writer?.Drain(timeout, stop: false) ?? false;

    public static bool Shutdown(TimeSpan timeout) => Writer?.Drain(timeout, stop: true) ?? false;

    public static void Error(string tag, Exception ex, string context = "")
    {
        var ctxPart = string.IsNullOrEmpty(context) ? "" : context + ": ";
        // X8 prints HResult as eight hex digits, e.g. -2147024894 becomes 0x80070002. Only the
        // first inner exception is logged.
        Log(tag, $"ERROR {ctxPart}{ex.Message} (HRESULT=0x{ex.HResult:X8})");
        if (ex.InnerException != null)
            Log(tag, "  Inner: " + ex.InnerException.Message);
    }

    /// <summary>Path to the current log file (for debug info display).</summary>
    public static string FilePath => PrimaryLogPath;

    /// <summary>Returns last N lines of log that match important patterns (errors, device events, state changes).</summary>
    public static string SmartFilteredLines(int maxLines = 30)
    {
        try
        {
            if (string.IsNullOrEmpty(PrimaryLogPath) || !File.Exists(PrimaryLogPath)) return "(no logs)";
            var allLines = BoundedLogFile.ReadTail(PrimaryLogPath).Split('\n');
            // Focus on last 500 lines for relevance
            var lines = allLines.Length > 500 ? allLines.Skip(allLines.Length - 500).ToArray() : allLines;
            
            // Pattern matching for important lines
            var importantPatterns = new[]
            {
                // Errors & warnings
                "ERROR", "WARN", "[E]", "[W]", "[F]", "Exception",
                // Device events
                "connected", "disconnected", "DEVICE",
                // Recording/Replay state
                "OPENED", "CLOSED", "Recording", "recording", "Replay", "Highlight",
                // State transitions
                "started", "stopped", "failed", "crash", "fatal"
            };
            
            // Exclusions match case-sensitively, inclusions case-insensitively, and an excluded
            // pattern wins even when an important one also matches.
            var excludePatterns = new[] { "fps=", "RMS", "audioRMS", "frame count", "audioLevel", "measuredFps", "FPS:", "rmsLevel" };
            
            var filtered = lines
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .Where(line => !excludePatterns.Any(p => line.Contains(p, StringComparison.Ordinal)))
                .Where(line => importantPatterns.Any(p => line.Contains(p, StringComparison.OrdinalIgnoreCase)))
                .TakeLast(maxLines)
                .ToArray();
            
            return string.Join("\n", filtered);
        }
        catch { return "(read error)"; }
    }

    /// <summary>Returns last N lines from log file.</summary>
    public static string RecentLines(int count = 200)
    {
        try
        {
            if (string.IsNullOrEmpty(PrimaryLogPath) || !File.Exists(PrimaryLogPath)) return "(no logs)";
            var allLines = BoundedLogFile.ReadTail(PrimaryLogPath).Split('\n');
            // A count of 0 or less skips every line and returns an empty string.
            var lines = allLines.Length > count ? allLines.Skip(allLines.Length - count).ToArray() : allLines;
            return string.Join("\n", lines);
        }
        catch { return "(read error)"; }
    }

    /// <summary>
    /// Tees local writes into a second directory. The primary log
    /// remains the diagnostic oracle and tee loss is recorded there.
    /// </summary>
    public static void RedirectTo(string newLogDirectory)
    {
        Writer?.Redirect(newLogDirectory, FormatLine("Logger", "User log directory requested: " + newLogDirectory));
    }

    private static void WriteBatch(BoundedBackgroundLogWriter.Batch batch)
    {
        // A copy lets the overflow warning be prepended without touching the batch, and the tee
        // receives the same lines.
        var primaryLines = batch.Lines.ToList();
        if (batch.DroppedEntries > 0)
            primaryLines.Insert(0, FormatLine("Logger", $"WARN log queue overflow; dropped_entries={batch.DroppedEntries}; newest entries retained"));

        AppendPrimary(primaryLines);

        // A new redirect clears the back-off, so a newly requested directory is tried on this
        // batch.
        if (_teeVersion != batch.DirectoryVersion)
        {
            _teeVersion = batch.DirectoryVersion;
            _teeRetryAt = 0;
            _teePath = null;
        }
        // A null directory means no tee is active.
        if (batch.Directory == null || Stopwatch.GetTimestamp() < _teeRetryAt)
            return;

        try
        {
            _teePath ??= Path.Combine(batch.Directory, "capture.log");
            Directory.CreateDirectory(batch.Directory);
            // When the tee resolves to the primary file (case-insensitive), the batch is not
            // written twice.
            if (string.IsNullOrEmpty(PrimaryLogPath) || !string.Equals(Path.GetFullPath(_teePath), Path.GetFullPath(PrimaryLogPath), StringComparison.OrdinalIgnoreCase))
                BoundedLogFile.AppendLines(_teePath, primaryLines);
        }
        catch (Exception ex)
        {
            // 30 seconds expressed in Stopwatch ticks, so the failing directory is left alone
            // until then or until a new redirect.
            _teeRetryAt = Stopwatch.GetTimestamp() + 30 * Stopwatch.Frequency;
            AppendPrimary([FormatLine("Logger", $"WARN user log directory unavailable: {ex.GetType().Name}: {ex.Message}; primary log retained; retry after 30s or a new redirect")]);
        }
    }

    private static void AppendPrimary(IReadOnlyCollection<string> lines)
    {
        // While backing off, lines are only counted, not written.
        if (string.IsNullOrEmpty(PrimaryLogPath) || Stopwatch.GetTimestamp() < _primaryRetryAt)
        {
            _primaryLostLines += lines.Count;
            return;
        }
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PrimaryLogPath)!);
            IReadOnlyCollection<string> primaryLines = lines;
            if (_primaryLostLines > 0)
            {
                // The recovery notice goes first so it precedes the lines that follow the gap.
                primaryLines = [FormatLine("Logger", $"WARN primary log recovered; undelivered_lines={_primaryLostLines}"), .. lines];
            }
            BoundedLogFile.AppendLines(PrimaryLogPath, primaryLines);
            // The counter is cleared only after the append succeeds, so a failed recovery keeps
            // the full total.
            _primaryLostLines = 0;
        }
        catch (Exception)
        {
            // The failed batch joins the lost count and primary writes pause for 30 seconds.
            _primaryLostLines += lines.Count;
            _primaryRetryAt = Stopwatch.GetTimestamp() + 30 * Stopwatch.Frequency;
        }
    }
}

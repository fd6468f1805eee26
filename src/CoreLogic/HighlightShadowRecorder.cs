using System.Diagnostics;
using System.Globalization;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

/// <summary>Timing, clock, preset and logging dependencies for shadow highlight recording.</summary>
public sealed class HighlightShadowRecorderOptions
{
    public TimeSpan IdleTimeout { get; init; } = TimeSpan.FromSeconds(5);
    public int MaxPendingSamples { get; init; } = 256;
    public int MaxKeptSessions { get; init; } = 20;

    /// <summary>Monotonic clock in seconds used for sample cadence.</summary>
    public Func<double>? MonotonicSeconds { get; init; }

    /// <summary>Wall clock used to label sessions.</summary>
    public Func<DateTimeOffset>? WallClock { get; init; }

    /// <summary>Supplies the highlight preset.</summary>
    public Func<HighlightPreset>? PresetProvider { get; init; }

    /// <summary>Optional diagnostic log sink.</summary>
    public Action<string>? Log { get; init; }
}

/// <summary>Metadata describing a recorded highlight session.</summary>
public sealed record HighlightSessionMeta(
    int V,
    DateTimeOffset StartedAt,
    string SourcePath,
    double SourceOffsetSec);

/// <summary>Completion bookkeeping for one shadow session.</summary>
public sealed record HighlightShadowSessionSummary(
    string Directory,
    int Records,
    int DroppedSamples,
    int Events);

/// <summary>Tracks the peak RMS value of offered audio samples over fixed time windows.</summary>
public sealed class HighlightAudioPeakWindow
{
    private readonly double _windowSeconds;
    private readonly double _staleSeconds;
    private double? _start;
    private double _peak;

    public HighlightAudioPeakWindow(double windowSeconds = 0.1, double staleSeconds = 1.0)
    {
        // Zero, negative, NaN or infinite widths fall back to 0.1 seconds.
        _windowSeconds = windowSeconds > 0 && double.IsFinite(windowSeconds) ? windowSeconds : 0.1;
        // Stale limit is never shorter than one window; otherwise every closing window would be
        // discarded as stale.
        _staleSeconds = Math.Max(_windowSeconds, double.IsFinite(staleSeconds) ? staleSeconds : 1.0);
    }

    public bool Offer(double now, double rms, out double peak, out double windowStart)
    {
        peak = 0;
        windowStart = 0;
        // Invalid input leaves window state untouched.
        if (!double.IsFinite(now) || !double.IsFinite(rms) || rms < 0) return false;
        // Covers first use and a clock that went backward or is NaN-compared: the window restarts
        // at this sample, and nothing is reported.
        if (_start is not { } start || !(now >= start))
        {
            _start = now;
            _peak = rms;
            return false;
        }
        double elapsed = now - start;
        // The 1e-9 slack lets a sample that lands a hair short of the boundary through
        // floating-point error close the window, e.g. 0.1 - 1e-12.
        if (elapsed < _windowSeconds - 1e-9)
        {
            if (rms > _peak) _peak = rms;
            return false;
        }
        // A window that closes after a gap longer than the stale limit restarts observation
        // without being reported.
        bool emit = elapsed <= _staleSeconds;
        peak = _peak;
        windowStart = start;
        // The sample that closes a window opens the next one, so its rms counts toward the next
        // peak rather than the one returned.
        _start = now;
        _peak = rms;
        return emit;
    }
}

/// <summary>Pixel layout of a frame fed to the shadow recorder.</summary>
public enum HighlightPixelFormat
{
    Bgra32,
    Gray8
}

/// <summary>
/// Records a shadow highlight session while capture runs: frames and audio levels become
/// second-by-second feature records (records.jsonl), beside meta.json and preset.txt in a session
/// directory under HighlightSessions. Finishing a session analyses the records and writes
/// result.json (or, with live or replay clips, the clip ledger's files), then raises
/// <see cref="SessionFinished"/>.
/// </summary>
public sealed class HighlightShadowRecorder
{
    private const string RecordsFileName = "records.jsonl";
    private const string SessionsFolder = "HighlightSessions";

    private readonly Func<bool> _enabled;
    private readonly Func<string> _localDataRoot;
    private readonly HighlightShadowRecorderOptions _options;
    private readonly Func<double> _monotonic;
    private readonly object _gate = new();
    private readonly HighlightAudioPeakWindow _audioPeak = new();

    private string? _directory;
    private double _origin;
    private double _lastSampleAt;
    private HighlightPreset _preset;
    private HighlightFeatureAccumulator? _accumulator;
    private readonly List<HighlightSecondRecord> _records = new();
    private readonly List<HighlightSemanticHint> _hints = new();
    private readonly List<HighlightLiveClip> _liveClips = new();
    private readonly List<HighlightReplayClip> _replayClips = new();
    private string? _sourcePath;
    private DateTimeOffset _startedAt;
    private double _latestAudioRms;

    public HighlightShadowRecorder(
        Func<bool> enabled,
        Func<string> localDataRoot,
        HighlightShadowRecorderOptions? options = null)
    {
        _enabled = enabled ?? throw new ArgumentNullException(nameof(enabled));
        _localDataRoot = localDataRoot ?? throw new ArgumentNullException(nameof(localDataRoot));
        _options = options ?? new HighlightShadowRecorderOptions();
        var clock = Stopwatch.StartNew();
        _monotonic = _options.MonotonicSeconds ?? (() => clock.Elapsed.TotalSeconds);
    }

    /// <summary>Raised with the summary once a session's files are written.</summary>
    public event Action<HighlightShadowSessionSummary>? SessionFinished;

    /// <summary>Raised with the active session directory each time new records are written.</summary>
    public event Action<string>? LiveSessionUpdated;

    /// <summary>Raised for a moment confirmed while a replay buffer is running.</summary>
    public event Action<HighlightReplayMoment>? ReplayMomentConfirmed;

    /// <summary>
    /// The replay buffer length (seconds) for a rolling highlight, null when none runs; the view model
    /// hands it on. Nothing here confirms replay moments yet, so nothing reads it.
    /// </summary>
    public Func<double?>? ReplayBufferSecondsProvider { get; set; }

    public string? ActiveSessionDirectory { get { lock (_gate) return _directory; } }

    /// <summary>Seconds since the active session started; 0 with no session.</summary>
    public double ActiveSessionSeconds => CurrentSessionTime() ?? 0;

    public int ActiveReplayClipCount { get { lock (_gate) return _directory is null ? 0 : _replayClips.Count; } }

    /// <summary>Semantic (OCR) hints kept for the active session; 0 with no session.</summary>
    public int ActiveHintCount { get { lock (_gate) return _directory is null ? 0 : _hints.Count; } }

    /// <summary>Manual highlight marks of the active session; 0 with no session.</summary>
    public int ActiveMarkCount { get { lock (_gate) return _directory is null ? 0 : _liveClips.Count(c => c.Kind == "manual"); } }

    /// <summary>The last audio level (RMS) fed; 0 before any.</summary>
    public double LatestAudioRms { get { lock (_gate) return _latestAudioRms; } }

    /// <summary>The motion of the last steady frame pair of the active session (0-1); 0 with no session.</summary>
    public double LatestMotionLevel { get { lock (_gate) return _accumulator?.LastSteadyMotion ?? 0; } }

    public double? CurrentSessionTime()
    {
        lock (_gate) return _directory is null ? null : Math.Max(0, _monotonic() - _origin);
    }

    /// <summary>
    /// Samples the frame on the accumulator's 32x18 luma grid (nearest pixel at each cell
    /// centre) and feeds it at the session time.
    /// </summary>
    public void FeedFrame(ReadOnlySpan<byte> pixels, int width, int height, int stride, HighlightPixelFormat format)
    {
        if (width <= 0 || height <= 0 || stride <= 0 || !_enabled()) return;
        var bytesPerPixel = format == HighlightPixelFormat.Bgra32 ? 4 : 1;
        if (stride < width * bytesPerPixel || pixels.Length < stride * (height - 1) + width * bytesPerPixel) return;
        Span<byte> grid = stackalloc byte[HighlightFeatureAccumulator.GridCount];
        for (var row = 0; row < HighlightFeatureAccumulator.GridHeight; row++)
        {
            var y = (2 * row + 1) * height / (2 * HighlightFeatureAccumulator.GridHeight);
            for (var column = 0; column < HighlightFeatureAccumulator.GridWidth; column++)
            {
                var x = (2 * column + 1) * width / (2 * HighlightFeatureAccumulator.GridWidth);
                var offset = y * stride + x * bytesPerPixel;
                grid[row * HighlightFeatureAccumulator.GridWidth + column] = format == HighlightPixelFormat.Bgra32
                    ? (byte)((pixels[offset] * 29 + pixels[offset + 1] * 150 + pixels[offset + 2] * 77) >> 8)
                    : pixels[offset];
            }
        }
        lock (_gate)
        {
            var t = Touch();
            if (t is { } time) Append(_accumulator!.FeedFrame(time, grid));
        }
    }

    /// <summary>Feeds the peak of each 0.1 s window of audio levels (RMS).</summary>
    public void FeedAudioLevel(double level)
    {
        if (!_enabled()) return;
        lock (_gate)
        {
            _latestAudioRms = level;
            var now = _monotonic();
            if (!_audioPeak.Offer(now, level, out var peak, out var windowStart)) return;
            var t = Touch();
            if (t is not null) Append(_accumulator!.FeedAudio(Math.Max(0, windowStart - _origin), peak));
        }
    }

    /// <summary>A detector's semantic event, kept as a hint for the session analysis.</summary>
    public void FeedSemanticHint(string eventType, double confidence)
    {
        if (!_enabled()) return;
        lock (_gate)
        {
            if (Touch() is { } t)
                _hints.Add(new HighlightSemanticHint(t, 0, NormalizeSemanticCategory(eventType), confidence));
        }
    }

    /// <summary>
    /// A live highlight clip saved during the session (triggeredAt on the session timeline),
    /// written with the session.
    /// </summary>
    public void RegisterLiveClip(string path, double durationSec, HighlightLiveTrigger trigger, string? semanticCategory, double triggeredAt)
    {
        lock (_gate)
        {
            if (Touch() is null) return;
            _liveClips.Add(HighlightLiveClipLedger.Describe(triggeredAt, durationSec, path, trigger, semanticCategory));
        }
    }

    /// <summary>
    /// A replay clip for a session: kept for the active session, appended to the files of a
    /// finished one.
    /// </summary>
    public void RegisterReplayClip(string sessionDirectory, HighlightReplayClip clip)
    {
        lock (_gate)
        {
            if (string.Equals(sessionDirectory, _directory, StringComparison.OrdinalIgnoreCase))
            {
                _replayClips.Add(clip);
                return;
            }
        }
        HighlightLiveClipLedger.AppendReplayClip(sessionDirectory, clip, _options.Log);
    }

    private bool _recordingActive;

    /// <summary>True while a recording runs during the active session.</summary>
    public bool IsActiveRecordingSession { get { lock (_gate) return _directory is not null && _recordingActive; } }

    /// <summary>A recording started: the session running now (or the next one) belongs to it.</summary>
    public void NoteRecordingStarted()
    {
        lock (_gate) _recordingActive = true;
    }

    /// <summary>The recording ended: its file becomes the session's source and the session ends.</summary>
    public void NoteRecordingStopped(string? publishedPath)
    {
        lock (_gate)
        {
            _recordingActive = false;
            if (_directory is not null && !string.IsNullOrWhiteSpace(publishedPath)) _sourcePath = publishedPath;
        }
        ForceFinalizeCurrentSession();
    }

    public void NoteReplayStopped() => ForceFinalizeCurrentSession();

    public Task ForceFinalizeCurrentSessionAsync() => Task.Run(ForceFinalizeCurrentSession);

    /// <summary>Ends the active session, if any, writing its analysis.</summary>
    public void ForceFinalizeCurrentSession()
    {
        HighlightShadowSessionSummary? summary;
        lock (_gate) summary = FinishLocked();
        if (summary is not null) SessionFinished?.Invoke(summary);
    }

    /// <summary>Analyses a session's stored records again with another preset and rewrites its result.</summary>
    public HighlightSessionResult? ReanalyzeSession(string directory, HighlightPreset preset) =>
        AnalyzeStored(directory, preset, _options.Log);

    /// <summary>
    /// Completes a session left without result.json (the app ended mid-session) from its stored
    /// records. A session that already has a result is left alone.
    /// </summary>
    public static HighlightSessionResult? RecoverStaleSession(string directory, HighlightPreset preset, Action<string>? log)
    {
        if (string.IsNullOrEmpty(directory) || File.Exists(Path.Combine(directory, "result.json"))) return null;
        return AnalyzeStored(directory, preset, log);
    }

    private static HighlightSessionResult? AnalyzeStored(string directory, HighlightPreset preset, Action<string>? log)
    {
        var recordsPath = Path.Combine(directory, RecordsFileName);
        if (!File.Exists(recordsPath)) return null;
        var records = new List<HighlightSecondRecord>();
        foreach (var line in File.ReadLines(recordsPath))
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            try
            {
                if (JsonSerializer.Deserialize<HighlightSecondRecord>(line, HighlightPolicy.JsonOptions) is { } record)
                    records.Add(record);
            }
            catch (JsonException)
            {
                // A torn last line from an interrupted write is skipped.
            }
        }
        var result = HighlightSessionAnalyzer.Analyze(records, preset: preset);
        if (result is null) return null;
        WriteAtomically(Path.Combine(directory, "result.json"), EncodeResult(result));
        File.WriteAllText(Path.Combine(directory, "preset.txt"), preset.RawValue());
        log?.Invoke($"[HighlightShadow] analysed {Path.GetFileName(directory)}: {result.Events.Count} events");
        return result;
    }

    /// <summary>
    /// Starts a session on the first sample, or a new one after the idle timeout; returns the
    /// session time, or null when no session directory can be made.
    /// </summary>
    private double? Touch()
    {
        var now = _monotonic();
        if (_directory is not null && now - _lastSampleAt > _options.IdleTimeout.TotalSeconds)
        {
            var finished = FinishLocked();
            if (finished is not null) ThreadPool.QueueUserWorkItem(_ => SessionFinished?.Invoke(finished));
        }
        if (_directory is null && !StartLocked(now)) return null;
        _lastSampleAt = now;
        return Math.Max(0, now - _origin);
    }

    private bool StartLocked(double now)
    {
        try
        {
            var root = Path.Combine(_localDataRoot(), SessionsFolder);
            var startedAt = (_options.WallClock ?? (() => DateTimeOffset.Now))();
            var directory = Path.Combine(root, startedAt.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture));
            for (var suffix = 2; Directory.Exists(directory); suffix++)
                directory = Path.Combine(root, startedAt.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-" + suffix);
            Directory.CreateDirectory(directory);
            _preset = _options.PresetProvider?.Invoke() ?? HighlightPreset.Balanced;
            File.WriteAllText(Path.Combine(directory, "preset.txt"), _preset.RawValue());
            _directory = directory;
            _startedAt = startedAt;
            _origin = now;
            _sourcePath = null;
            _accumulator = new HighlightFeatureAccumulator();
            WriteMeta(startedAt);
            PruneOldSessions(root);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _options.Log?.Invoke($"[HighlightShadow] cannot start a session: {ex.Message}");
            return false;
        }
    }

    private void WriteMeta(DateTimeOffset startedAt)
    {
        var meta = new Dictionary<string, object>
        {
            ["v"] = 1,
            ["startedAt"] = startedAt.ToString("o", CultureInfo.InvariantCulture),
            ["sourcePath"] = _sourcePath ?? string.Empty,
            ["sourceOffsetSec"] = 0,
        };
        WriteAtomically(Path.Combine(_directory!, "meta.json"), JsonSerializer.SerializeToUtf8Bytes(meta));
    }

    private void Append(IReadOnlyList<HighlightSecondRecord> records)
    {
        if (records.Count == 0 || _directory is null) return;
        _records.AddRange(records);
        try
        {
            File.AppendAllLines(Path.Combine(_directory, RecordsFileName),
                records.Select(record => JsonSerializer.Serialize(record, HighlightPolicy.JsonOptions)));
        }
        catch (IOException ex)
        {
            _options.Log?.Invoke($"[HighlightShadow] cannot write records: {ex.Message}");
        }
        var directory = _directory;
        ThreadPool.QueueUserWorkItem(_ => LiveSessionUpdated?.Invoke(directory));
    }

    private HighlightShadowSessionSummary? FinishLocked()
    {
        if (_directory is null) return null;
        var directory = _directory;
        Append(_accumulator!.Finish());
        if (_sourcePath is not null) WriteMeta(_startedAt);
        var analyzed = HighlightSessionAnalyzer.Analyze(_records, _hints, preset: _preset);
        HighlightSessionResult? written;
        if (_liveClips.Count + _replayClips.Count > 0)
        {
            written = HighlightLiveClipLedger.WriteSession(directory, analyzed, _liveClips.ToArray(), _options.Log, _replayClips.ToArray());
        }
        else
        {
            written = analyzed;
            if (analyzed is not null) WriteAtomically(Path.Combine(directory, "result.json"), EncodeResult(analyzed));
        }
        var summary = new HighlightShadowSessionSummary(directory, _records.Count, _accumulator.DroppedSamples, written?.Events.Count ?? 0);
        _directory = null;
        _accumulator = null;
        _records.Clear();
        _hints.Clear();
        _liveClips.Clear();
        _replayClips.Clear();
        _options.Log?.Invoke($"[HighlightShadow] session {Path.GetFileName(directory)} finished: {summary.Records} records, {summary.Events} events");
        return summary;
    }

    /// <summary>Keeps the newest MaxKeptSessions session directories.</summary>
    private void PruneOldSessions(string root)
    {
        var sessions = Directory.GetDirectories(root).OrderByDescending(Path.GetFileName, StringComparer.Ordinal).ToArray();
        foreach (var old in sessions.Skip(Math.Max(1, _options.MaxKeptSessions)))
        {
            try { Directory.Delete(old, recursive: true); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
    }

    private static void WriteAtomically(string path, byte[] bytes)
    {
        var temporary = path + ".tmp";
        File.WriteAllBytes(temporary, bytes);
        File.Move(temporary, path, overwrite: true);
    }

    /// <summary>
    /// The session result as stored in <c>result.json</c>: the result record in the highlight
    /// policy's camel-case JSON, which <see cref="HighlightV21InboxCodec.ParseResult"/> reads back.
    /// </summary>
    public static byte[] EncodeResult(HighlightSessionResult result) =>
        JsonSerializer.SerializeToUtf8Bytes(result, HighlightPolicy.JsonOptions);

    /// <summary>
    /// Maps a detector's semantic label (a game event name such as "Kill" or a category code) to a
    /// highlight category: kills and deaths are combat, victories and goals victory; a known
    /// category code passes through; anything else, or nothing, is "other".
    /// </summary>
    public static string NormalizeSemanticCategory(string? semanticCategory)
    {
        var label = semanticCategory?.Trim().ToLowerInvariant() ?? string.Empty;
        return label switch
        {
            "kill" or "death" => "combat",
            "victory" or "goal" => "victory",
            "combat" or "achievement" or "clutch" or "manual" => label,
            _ => "other",
        };
    }
}

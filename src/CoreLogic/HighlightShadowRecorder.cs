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

/// <summary>
/// Records a shadow highlight session: the second-by-second feature records, the semantic hints
/// and the analysis result beside them in the session directory.
/// </summary>
public sealed class HighlightShadowRecorder
{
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

namespace SelvoNor.Helpers;

/// <summary>
/// Always-on, correlated trace for device / capture / preview / graphics-option events.
/// Each event carries a monotonically increasing sequence number and the delta from the previous
/// event in milliseconds, so interleaved sources stay ordered.
/// </summary>
public static class PnpTrace
{
    private static long _seq;
    private static long _lastTicks;

    /// <summary>
    /// Correlated entry: Logger tag <c>PnP</c>, line format
    /// <c>#{seq} Δ{deltaMs}ms {source}.{verb} — {detail}</c> (bare <c>#{seq} Δ{deltaMs}ms {source}.{verb}</c> with no detail).
    /// </summary>
    public static void Event(string source, string verb, string detail = "")
    {
        // Increment gives every caller a unique, increasing number, even when sources log from
        // different threads at the same moment.
        var seq = Interlocked.Increment(ref _seq);
        var now = DateTime.UtcNow.Ticks;
        // Exchange swaps in the new time and returns the old one in a single step, so two threads
        // each get a distinct predecessor; their deltas can still be computed slightly out of
        // order.
        var last = Interlocked.Exchange(ref _lastTicks, now);
        // A zero previous tick means no earlier event since start or reset, so the first event
        // reports Δ0 instead of the full time since the epoch; example: 25,000 ticks apart gives
        // Δ2ms.
        var deltaMs = last == 0 ? 0L : (now - last) / TimeSpan.TicksPerMillisecond;
        var line = string.IsNullOrEmpty(detail)
            ? $"#{seq} Δ{deltaMs}ms {source}.{verb}"
            : $"#{seq} Δ{deltaMs}ms {source}.{verb} — {detail}";
        Logger.Log(LogTag, line);
    }

    /// <summary>Logger tag for this trace.</summary>
    private const string LogTag = "PnP";

    /// <summary>Resets the sequence and delta so tests see deterministic indices.</summary>
    internal static void ResetForTests()
    {
        Interlocked.Exchange(ref _seq, 0);
        Interlocked.Exchange(ref _lastTicks, 0);
    }
}

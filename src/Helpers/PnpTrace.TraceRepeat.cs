namespace SelvoNor.Helpers;

/// <summary>
/// PnP trace correlation. A single primitive for the "global seq + delta
/// + UTC + write" pattern so different event sources of the same PnP
/// incident visibly share a sequence in the log.
///
/// Format: <c>[PnP] #42 Δ87ms AudioDeviceWatcher.OnDeviceRemoved-path — {...}</c>.
/// Stable prefix so the log analyzer can recognise the pattern; the
/// caller owns the message body. `_lastTicks` updates atomically to make
/// Δ deterministic even when callbacks arrive from OS worker threads.
/// </summary>
public static class PnpTrace
{
    private static long _seq;
    private static long _lastTicks;

    /// <summary>
    /// Bump the global sequence, update the per-event delta, and emit one
    /// log line. The caller stamps the verb (e.g. <c>"DeviceAdded"</c>)
    /// so the same primitive serves every PnP-adjacent code path.
    /// </summary>
    public static void Event(string source, string verb, string detail = "")
    {
        // The sequence number is taken before the timestamp, so under concurrency the #N order and
        // the Δ order can differ slightly.
        var seq = System.Threading.Interlocked.Increment(ref _seq);
        var now = DateTime.UtcNow.Ticks;
        // Exchange returns the prior value — that's the previous event's
        // timestamp, which is the natural delta anchor. First event: 0.
        var prior = System.Threading.Interlocked.Exchange(ref _lastTicks, now);
        // Ticks are 100ns; ms = ticks / 10_000. Clamp first event to 0
        // rather than DateTime.UtcNow.Ticks (which would be ~1.8E18ms).
        var deltaMs = prior == 0 ? 0L : (now - prior) / TimeSpan.TicksPerMillisecond;

        var body = string.IsNullOrEmpty(detail)
            ? $"#{seq} Δ{deltaMs}ms {source}.{verb}"
            : $"#{seq} Δ{deltaMs}ms {source}.{verb} — {detail}";
        Logger.Log("PnP", body);
    }

    /// <summary>Resets the sequence and delta anchor (test isolation).</summary>
    internal static void ResetForTests()
    {
        System.Threading.Interlocked.Exchange(ref _seq, 0L);
        System.Threading.Interlocked.Exchange(ref _lastTicks, 0L);
    }
}

namespace SelvoNor.CoreLogic;

/// <summary>
/// The monitor hosting the window wins over the primary display, which wins over
/// adapter reports. Validation rejects non-finite or out-of-range rates rather than
/// clamping them to a plausible-looking replay cadence; when nothing validates, the
/// source is unknown.
/// </summary>
public static class RefreshRateResolver
{
    public const double MinValidHz = 20.0;
    public const double MaxValidHz = 1000.0;

    /// <summary>
    /// NaN, infinities and rates outside 20 to 1000 Hz fail, so 0 or 2000 is rejected rather than
    /// clamped.
    /// </summary>
    public static bool IsValid(double hz)
        => double.IsFinite(hz) && hz >= MinValidHz && hz <= MaxValidHz;

    /// <summary>
    /// A read time later than now counts as stale, as does an age equal to the TTL: read at 1000,
    /// TTL 500, fresh only up to 1499.
    /// </summary>
    public static bool IsFresh(long nowMs, long? readAtMs, long ttlMs)
        => readAtMs is { } at && nowMs >= at && nowMs - at < ttlMs;

    public static (double Hz, RefreshRateSource Source) Resolve(
        double windowMonitorHz,
        double primaryHz,
        IEnumerable<double> adapterHz)
    {
        if (IsValid(windowMonitorHz))
            return (windowMonitorHz, RefreshRateSource.WindowMonitor);
        if (IsValid(primaryHz))
            return (primaryHz, RefreshRateSource.PrimaryDisplay);

        // Zero marks "none found"; any valid rate is at least 20, so it always beats it.
        var best = 0.0;
        if (adapterHz is not null)
        {
            foreach (var hz in adapterHz)
            {
                // Take the highest valid adapter rate, for example 60, 144 and NaN give 144.
                if (IsValid(hz) && hz > best)
                    best = hz;
            }
        }
        return best > 0.0
            ? (best, RefreshRateSource.AdapterReport)
            : (0.0, RefreshRateSource.Unknown);
    }
}

/*
 * Maps remote microsecond timestamps onto the host's 100-ns clock by anchoring the first remote
 * time to its arrival time; Reset clears the anchor.
 */
namespace SelvoNor.Studio;

internal sealed class StudioLinkTimeline
{
    private long? _remoteOrigin;
    private long _hostOrigin;
    internal void Reset() { _remoteOrigin = null; _hostOrigin = 0; }
    internal bool TryMap(
        long remoteMicroseconds, long arrival100ns, out long host100ns)
    {
        host100ns = 0;
        // The cast to ulong also rejects negative remote times.
        if ((ulong)remoteMicroseconds > long.MaxValue / 10 || arrival100ns <= 0)
            return false;
        if (_remoteOrigin is null)
        {
            _remoteOrigin = remoteMicroseconds;
            _hostOrigin = arrival100ns;
        }
        var remote = remoteMicroseconds - _remoteOrigin.Value;
        if (remote is > long.MaxValue / 10 or < long.MinValue / 10)
            return false;
        var delta = remote * 10;
        if ((delta > 0 && _hostOrigin > long.MaxValue - delta)
            || (delta < 0 && _hostOrigin < -delta))
            return false;
        host100ns = _hostOrigin + delta;
        // A mapped time more than 5 seconds (50,000,000 units) from its arrival is rejected, but
        // the anchor stays set.
        return host100ns > 0
            && Math.Abs((double)host100ns - arrival100ns) <= 50_000_000;
    }
}

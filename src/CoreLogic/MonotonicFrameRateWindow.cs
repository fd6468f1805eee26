/*
 * Estimates a frame rate from 100 ns timestamps and refreshes the reported rate each time at least
 * one second has elapsed since the window began. An earlier timestamp restarts the window and
 * reports 0, and a repeated one returns the previous rate.
 */
namespace SelvoNor.CoreLogic;

public sealed class MonotonicFrameRateWindow
{
    private readonly object _gate = new();
    private bool _hasFirst;
    private long _first;
    private long _last;
    private long _intervals;
    private double _rate;

    public double Observe(long ticks100ns)
    {
        lock (_gate)
        {
            if (!_hasFirst || ticks100ns < _last)
            {
                _hasFirst = true;
                _first = _last = ticks100ns;
                _intervals = 0;
                return _rate = 0;
            }

            if (ticks100ns == _last)
                return _rate;

            _last = ticks100ns;
            _intervals++;
            long span = ticks100ns - _first;
            // Example: 30 new timestamps spanning exactly 10,000,000 ticks give 30 fps, and the
            // next window starts at the last of them.
            if (span >= 10_000_000)
            {
                _rate = _intervals * 10_000_000d / span;
                _first = ticks100ns;
                _intervals = 0;
            }
            return _rate;
        }
    }
}

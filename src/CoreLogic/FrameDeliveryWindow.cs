/*
 * Measures presentation-timestamp delivery under a lock, so Observe, Snapshot and Reset may be
 * called from different threads. Observe accepts only strictly increasing timestamps and counts
 * the rest as non-monotonic. Snapshot derives a frame rate and the largest gap from the first and
 * last accepted timestamps.
 */
namespace SelvoNor.CoreLogic;

public readonly record struct FrameDeliverySnapshot(
    long FrameCount,
    double PtsFps,
    double MaxPtsGapMs,
    long NonMonotonicPtsCount);

public sealed class FrameDeliveryWindow
{
    private readonly object _gate = new();
    private long _frameCount;
    private long _firstPts;
    private long _lastPts;
    private long _maxGap;
    private long _nonMonotonicPtsCount;

    public void Reset()
    {
        lock (_gate)
        {
            _frameCount = 0;
            _firstPts = 0;
            _lastPts = 0;
            _maxGap = 0;
            _nonMonotonicPtsCount = 0;
        }
    }

    public void Observe(long pts100ns)
    {
        lock (_gate)
        {
            if (_frameCount == 0)
            {
                _firstPts = pts100ns;
                _lastPts = pts100ns;
                _frameCount = 1;
                return;
            }

            // A repeated or earlier timestamp is counted but does not move _lastPts or add a
            // frame, so later gaps are measured from the last increasing value.
            long gap = pts100ns - _lastPts;
            if (gap <= 0)
            {
                _nonMonotonicPtsCount++;
                return;
            }

            if (gap > _maxGap)
                _maxGap = gap;

            _lastPts = pts100ns;
            _frameCount++;
        }
    }

    public FrameDeliverySnapshot Snapshot()
    {
        lock (_gate)
        {
            long span = _lastPts - _firstPts;
            // Units are 100 ns. For example, 31 frames spanning 10,000,000 ticks give 30 intervals
            // in one second, which is 30 fps. The largest gap is divided by 10,000 to give
            // milliseconds.
            double ptsFps = _frameCount > 1 && span > 0
                ? (_frameCount - 1) * 10_000_000d / span
                : 0;
            return new FrameDeliverySnapshot(
                _frameCount,
                ptsFps,
                _maxGap / 10_000d,
                _nonMonotonicPtsCount);
        }
    }
}

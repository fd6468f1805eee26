/*
 * Admits at most one OCR scan at a time, spaced by a minimum timestamp interval, and hands out a
 * lease carrying the calculated scan geometry. The lease queries the gate for liveness and frees
 * the slot on Dispose. Invalidation makes the lease report inactive but keeps the slot busy until
 * that Dispose.
 */
using System.Diagnostics;

namespace SelvoNor.CoreLogic;

public sealed class OcrScanAdmissionGate
{
    private readonly long _minimumIntervalTicks;
    private readonly object _gate = new();
    private long _nextLeaseId;
    /// <summary>
    /// Zero means no active lease; lease ids start at 1.
    /// </summary>
    private long _activeLeaseId;
    /// <summary>
    /// Marks the active lease as stale without freeing the slot.
    /// </summary>
    private long _invalidatedLeaseId;
    private long _lastAdmissionTimestamp;
    private bool _hasAdmissionTimestamp;
    private int _rotationStep;

    public OcrScanAdmissionGate(TimeSpan minimumInterval, long timestampFrequency = 0)
    {
        if (minimumInterval < TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(minimumInterval));

        var frequency = timestampFrequency > 0 ? timestampFrequency : Stopwatch.Frequency;
        // Ceiling keeps the interval from rounding down: 0.1 s at 10,000,000 ticks per second
        // gives 1,000,000 ticks.
        _minimumIntervalTicks = checked((long)Math.Ceiling(minimumInterval.TotalSeconds * frequency));
    }

    /// <summary>
    /// Rejects overlapping decode work and enforces the minimum time between
    /// admissions. Interval checks validate the whole snapshot before changing
    /// state, so neither a short interval nor an invalid size consumes the slot.
    /// </summary>
    public bool TryAcquire(
        int sourceWidth,
        int sourceHeight,
        int maximumOutputDimension,
        long captureSessionGeneration,
        long detectionRunGeneration,
        long timestamp,
        out OcrScanLease? lease)
    {
        lease = null;
        if (captureSessionGeneration < 0 || detectionRunGeneration < 0 || timestamp < 0)
            return false;

        lock (_gate)
        {
            // An invalidated lease still blocks admission until it is disposed.
            if (_activeLeaseId != 0)
                return false;

            if (_hasAdmissionTimestamp)
            {
                // A backward timestamp is rejected too; with last 1,000,000, minimum 1,000,000 and
                // now 1,900,000, the gap of 900,000 is refused.
                if (timestamp < _lastAdmissionTimestamp ||
                    timestamp - _lastAdmissionTimestamp < _minimumIntervalTicks)
                    return false;
            }

            // Failing here returns before any field changes, so neither the interval nor the
            // rotation step is consumed.
            if (!OcrScanRegionPolicy.TryCalculate(
                    sourceWidth, sourceHeight, _rotationStep, maximumOutputDimension,
                    out var geometry))
                return false;

            // Checked so the id cannot wrap to the zero sentinel.
            var leaseId = checked(_nextLeaseId + 1);
            lease = new OcrScanLease(
                this,
                leaseId,
                captureSessionGeneration,
                detectionRunGeneration,
                geometry);
            _nextLeaseId = leaseId;
            _activeLeaseId = leaseId;
            _lastAdmissionTimestamp = timestamp;
            _hasAdmissionTimestamp = true;
            // Successive admissions cycle through the region rotation.
            _rotationStep = (_rotationStep + 1) % OcrScanRegionPolicy.RotationLength;
            return true;
        }
    }

    internal bool IsActive(long leaseId)
    {
        lock (_gate)
            return leaseId != 0 && _activeLeaseId == leaseId && _invalidatedLeaseId != leaseId;
    }

    internal void Complete(long leaseId)
    {
        lock (_gate)
        {
            // A stale or repeated id is ignored, leaving a newer lease untouched.
            if (leaseId != 0 && _activeLeaseId == leaseId)
            {
                _activeLeaseId = 0;
                _invalidatedLeaseId = 0;
            }
        }
    }

    internal void InvalidateActiveLease()
    {
        lock (_gate)
        {
            if (_activeLeaseId != 0)
                _invalidatedLeaseId = _activeLeaseId;
        }
    }
}

public sealed class OcrScanLease : IDisposable
{
    private OcrScanAdmissionGate? _owner;
    private readonly long _leaseId;

    internal OcrScanLease(
        OcrScanAdmissionGate owner,
        long leaseId,
        long captureSessionGeneration,
        long detectionRunGeneration,
        OcrScanGeometry geometry)
    {
        _owner = owner;
        _leaseId = leaseId;
        CaptureSessionGeneration = captureSessionGeneration;
        DetectionRunGeneration = detectionRunGeneration;
        Geometry = geometry;
    }

    public long CaptureSessionGeneration { get; }
    public long DetectionRunGeneration { get; }
    public OcrScanGeometry Geometry { get; }

    /// <summary>
    /// Rechecks lifecycle ownership after expensive decode work and immediately
    /// before speculating. Invalidation and disposal clear ownership, so stale
    /// work cannot become observable late.
    /// </summary>
    public bool IsActive => Volatile.Read(in _owner)?.IsActive(_leaseId) == true;

    public void Dispose()
    {
        // The exchange makes Dispose run Complete once; afterwards IsActive reads false.
        Interlocked.Exchange(ref _owner, null)?.Complete(_leaseId);
    }
}

/*
 * Reports whether preview frames are still arriving. It returns true only while the delivered
 * sequence has advanced within the last 1.5 seconds in the same capture generation, with no gap
 * between samples over 1.5 seconds.
 */
namespace SelvoNor.Services;

public sealed class UserDataPreviewFrameHealth
{
    private long _generation;
    private long _sequence;
    private double? _lastSample;
    private double? _freshAt;

    public bool Observe(long captureGeneration, long deliveredSequence, double monotonicSeconds)
    {
        if (!double.IsFinite(monotonicSeconds) || _lastSample is { } last && monotonicSeconds < last)
        {
            return false;
        }
        var lastSample = _lastSample;
        _lastSample = monotonicSeconds;
        if (
            captureGeneration <= 0 ||
            deliveredSequence <= 0 ||
            captureGeneration != _generation ||
            deliveredSequence < _sequence ||
            lastSample is { } previous &&
                monotonicSeconds - previous > 1.5)
        {
            _generation = captureGeneration;
            _sequence = deliveredSequence;
            _freshAt = null;
            return false;
        }
        if (deliveredSequence > _sequence)
        {
            _sequence = deliveredSequence;
            // Freshness dates from the previous sample, the latest time known to precede the
            // advance; e.g. an advance seen at 4.2 after a sample at 4.0 stays fresh until 5.5.
            _freshAt = lastSample;
        }
        return _freshAt is { } freshAt && monotonicSeconds - freshAt is >= 0 and <= 1.5;
    }
}

/*
 * Turns frame-callback timestamps into timing evidence. The tracker, or the lock-free static swap,
 * yields the gap between each strictly increasing timestamp and the one before it. Create then
 * converts source ticks at the TimeSpan rate, and other ticks at a caller-given stopwatch
 * frequency, into milliseconds and frames per second. Invalid inputs become zero, null or default
 * rather than exceptions.
 */
using System.Threading;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Pure, WinUI/WinRT-free presentation timing derived from the MediaFrameReader
/// callback. The intervals are measurements, not proof of compositor display.
/// </summary>
public readonly record struct ManagedCaptureTimingEvidence(
    long CaptureSessionGeneration,
    long ReaderGeneration,
    double? SourceFrameIntervalMilliseconds,
    double? SourceFramesPerSecond,
    double? CallbackIntervalMilliseconds,
    double? CallbackFramesPerSecond,
    double? AcquireBitmapMilliseconds,
    double? ProcessTotalMilliseconds,
    double? UiHandoffMilliseconds)
{
    /// <summary>
    /// Create returns default (both generations zero) when its inputs are invalid, so a default
    /// value reports unavailable.
    /// </summary>
    public bool IsAvailable =>
        CaptureSessionGeneration > 0 &&
        ReaderGeneration > 0;
}

/// <summary>
/// Thread-safe interval state for multiple MediaFrameReader callback threads.
///
/// Out-of-order callback timestamps are ignored before mutating state. That keeps
/// both the monotonic last timestamp and the latest displayed interval stable if
/// an old callback completes after a newer frame.
/// </summary>
public sealed class ManagedCaptureCadenceTracker
{
    private readonly object _gate = new();
    private long _lastTimestampTicks;
    private long _latestIntervalTicks;

    public long LastTimestampTicks
    {
        get { lock (_gate) return _lastTimestampTicks; }
    }

    public long LatestIntervalTicks
    {
        get { lock (_gate) return _latestIntervalTicks; }
    }

    public long Observe(long currentTimestamp)
    {
        // A non-positive timestamp returns 0 and leaves state untouched.
        if (currentTimestamp <= 0)
            return 0;

        lock (_gate)
        {
            // Equal or older timestamps return 0 before any write, so a duplicate or late callback
            // cannot reset the last timestamp or overwrite the latest interval.
            if (currentTimestamp <= _lastTimestampTicks)
                return 0;

            // The first accepted timestamp only seeds state: for 1000 then 1333, the first call
            // returns 0 and the second returns 333.
            var interval = _lastTimestampTicks > 0
                ? currentTimestamp - _lastTimestampTicks
                : 0;
            _lastTimestampTicks = currentTimestamp;
            // A zero interval from the seeding call keeps the previous latest interval.
            if (interval > 0)
                _latestIntervalTicks = interval;
            return interval;
        }
    }
}

public static class ManagedCaptureTimingPolicy
{
    public const long SystemRelativeTimeFrequency = TimeSpan.TicksPerSecond;

    /// <summary>
    /// Lock-free monotonic timestamp swap retained for native compatibility
    /// tests. The managed callback uses the instance tracker above.
    /// </summary>
    public static long ObserveMonotonicDelta(
        ref long lastTimestamp,
        long currentTimestamp)
    {
        if (currentTimestamp <= 0)
            return 0;

        // The compare-exchange retries when another thread changed the value after the read; a
        // retry that now sees a newer value returns 0.
        while (true)
        {
            var prior = Interlocked.Read(ref lastTimestamp);
            if (currentTimestamp <= prior)
                return 0;
            if (Interlocked.CompareExchange(
                    ref lastTimestamp, currentTimestamp, prior) == prior)
            {
                return prior > 0 ? currentTimestamp - prior : 0;
            }
        }
    }

    public static ManagedCaptureTimingEvidence Create(
        long captureSessionGeneration,
        long readerGeneration,
        long sourceFrameIntervalTicks,
        long callbackIntervalTicks,
        long acquireBitmapTicks,
        long processTotalTicks,
        long uiHandoffTicks,
        long stopwatchFrequency)
    {
        // Any non-positive generation or frequency yields default, which IsAvailable reports as
        // false.
        if (captureSessionGeneration <= 0 ||
            readerGeneration <= 0 ||
            stopwatchFrequency <= 0) return default;

        // With 10,000,000 ticks per second, 333,333 ticks gives about 33.33 ms, which gives about
        // 30 frames per second.
        var sourceInterval = ToMilliseconds(
            sourceFrameIntervalTicks, SystemRelativeTimeFrequency);
        var relativeInterval = ToMilliseconds(
            callbackIntervalTicks, stopwatchFrequency);
        return new(
            captureSessionGeneration,
            readerGeneration,
            sourceInterval,
            ToFramesPerSecond(sourceInterval),
            relativeInterval,
            ToFramesPerSecond(relativeInterval),
            ToMilliseconds(acquireBitmapTicks, stopwatchFrequency),
            ToMilliseconds(processTotalTicks, stopwatchFrequency),
            ToMilliseconds(uiHandoffTicks, stopwatchFrequency));
    }

    private static double? ToMilliseconds(long ticks, long frequency)
    {
        // Non-positive ticks map to null rather than 0 ms, so a missing measurement does not read
        // as zero cost.
        if (ticks <= 0 || frequency <= 0) return null;
        // For 5,000 ticks at frequency 1,000,000: 5,000 × 1,000 / 1,000,000 = 5 ms.
        var value = ticks * 1_000d / frequency;
        return double.IsFinite(value) && value >= 0 ? value : null;
    }

    private static double? ToFramesPerSecond(double? intervalMilliseconds)
    {
        // A null or non-positive interval gives null, which also rules out division by zero.
        if (intervalMilliseconds is null || intervalMilliseconds <= 0) return null;
        var value = 1_000d / intervalMilliseconds.Value;
        return double.IsFinite(value) && value >= 0 ? value : null;
    }
}

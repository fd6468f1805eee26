namespace SelvoNor.Studio;

/// <summary>
/// Timestamps captured 48 kHz audio on the studio's monotonic 100 ns clock. Each capture batch
/// is placed where it ended (arrival) minus its duration; timestamps then run on by the frames
/// actually handed on, so they never jitter with callback timing. A batch that lands more than
/// 100 ms away from where the running clock expects it starts a new timeline.
/// </summary>
internal sealed class StudioCaptureAudioClock
{
    private const long Tolerance100ns = 1_000_000;
    private long _origin = -1;
    private long _frames;
    private long _expected = -1;

    /// <summary>Timestamp of the next frame handed on.</summary>
    internal long NextTimestamp100ns => _origin + _frames * 10_000_000L / 48_000;

    /// <summary>
    /// Starts a batch that arrived at <paramref name="arrival100ns"/> and covers
    /// <paramref name="duration100ns"/>. Returns true when the timeline was (re)started.
    /// </summary>
    internal bool BeginBatch(long arrival100ns, long duration100ns)
    {
        long start = arrival100ns - Math.Max(0, duration100ns);
        bool reset = _origin < 0 || Math.Abs(start - _expected) > Tolerance100ns;
        if (reset)
        {
            _origin = start;
            _frames = 0;
            _expected = start;
        }
        _expected += Math.Max(0, duration100ns);
        return reset;
    }

    /// <summary>Moves the clock on by frames of 48 kHz audio handed on.</summary>
    internal void Advance(int frames) => _frames += frames;
}

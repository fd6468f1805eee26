/*
 * Turns media microsecond timestamps into program time measured from the first video keyframe, in
 * 100-ns units and in milliseconds. Each media kind must strictly increase in both units. Packets
 * before that keyframe are dropped, and later violations throw.
 */
namespace SelvoNor.Studio;

internal sealed class StudioStreamTimeline
{
    private long? _origin;
    private uint? _lastVideo, _lastAudio;
    private long? _lastVideo100ns, _lastAudio100ns;
    internal bool TryMap(int kind, long microseconds, bool keyFrame,
                         out uint milliseconds)
    {
        milliseconds = 0;
        if (!TryMap100ns(kind, microseconds, keyFrame, out var time)) return false;
        // For example, a program time of 1,234,567 µs is 12,345,670 in 100-ns units, which becomes
        // 1234 ms. Two packets within the same millisecond pass the 100-ns check but throw below.
        var millis = time / 10000;
        if (millis > uint.MaxValue)
            throw new InvalidDataException(
                "Live media timestamp exceeded the protocol range.");
        milliseconds = (uint)millis;
        var last = kind == 0 ? _lastVideo : _lastAudio;
        if (last is not null && milliseconds <= last)
            throw new InvalidDataException("Live media timestamp is not increasing.");
        if (kind == 0) _lastVideo = milliseconds; else _lastAudio = milliseconds;
        return true;
    }
    internal bool TryMap100ns(int kind, long microseconds, bool keyFrame, out long time100ns)
    {
        time100ns = 0;
        if (kind is < 0 or > 1)
            throw new InvalidDataException("Invalid live media timestamp.");
        if (_origin is null)
        {
            // Audio, and video that isn't a keyframe, are dropped until a video keyframe sets the
            // origin.
            if (kind != 0 || !keyFrame) return false;
            if (microseconds < 0)
                throw new InvalidDataException("Invalid live media timestamp.");
            _origin = microseconds;
        }
        if (microseconds < _origin.Value)
        {
            // Audio older than the origin is dropped only until the first audio packet has been
            // mapped; after that it throws.
            if (kind == 1 && _lastAudio100ns is null) return false;
            throw new InvalidDataException(
                "Live media timestamp moved backwards.");
        }
        var program = microseconds - _origin.Value;
        if (program > long.MaxValue / 10)
            throw new InvalidDataException(
                "Program media timestamp exceeded the container range.");
        time100ns = program * 10;
        var last = kind == 0 ? _lastVideo100ns : _lastAudio100ns;
        if (last is not null && time100ns <= last)
            throw new InvalidDataException(
                "Program media timestamp is not increasing.");
        // This runs before the millisecond check in TryMap, so a throw there leaves this value
        // advanced.
        if (kind == 0) _lastVideo100ns = time100ns; else _lastAudio100ns = time100ns;
        return true;
    }
}

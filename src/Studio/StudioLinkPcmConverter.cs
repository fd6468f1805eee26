/*
 * Resamples interleaved 16-bit PCM packets, mono or stereo at 8 to 192 kHz, into 48 kHz stereo by
 * linear interpolation. Configure sets the input format and resets state. Each Convert call
 * continues one stream, using running source and output frame totals plus the previous packet's
 * last frame so interpolation crosses packet boundaries.
 */
using System.Runtime.InteropServices;

namespace SelvoNor.Studio;

internal sealed class StudioLinkPcmConverter
{
    private int _rate, _channels;
    private long _sourceFrames, _outputFrames;
    private short _lastLeft, _lastRight;
    private bool _hasPrevious;
    private long? _lastPacketTimestampUs;
    internal void Configure(int sampleRate, int channels)
    {
        if (sampleRate is < 8000 or > 192000 || channels is < 1 or > 2)
            throw new ArgumentOutOfRangeException();
        _rate = sampleRate;
        _channels = channels;
        _sourceFrames = _outputFrames = 0;
        _hasPrevious = false;
        _lastPacketTimestampUs = null;
    }
    internal short[] Convert(ReadOnlySpan<byte> pcm, long? packetTimestampUs = null)
    {
        // _rate is 0 until Configure has run. A packet must be non-empty, at most 768,000 bytes,
        // and a whole number of frames of two bytes per channel.
        if (_rate is 0 || pcm.Length is 0 or > 768_000
            || pcm.Length % (_channels * sizeof(short)) != 0)
            throw new ArgumentException("Invalid Link PCM alignment or packet budget.");
        if (packetTimestampUs is < 0 or > long.MaxValue / 10)
            throw new ArgumentOutOfRangeException(nameof(packetTimestampUs));
        // A packet that repeats the last accepted timestamp is dropped before any counter changes,
        // so the stream position stays intact.
        if (packetTimestampUs is { } timestamp && timestamp == _lastPacketTimestampUs)
            return [];
        var input = MemoryMarshal.Cast<byte, short>(pcm);
        var sourceEnd = input.Length / _channels;
        var sourceTotal = _sourceFrames + sourceEnd;
        // Output frames owed for every source frame so far. For example, at 44,100 Hz with 441
        // total source frames, floor(440 × 48000 / 44100) + 1 = 479.
        var outputEnd = _rate == 48000
            ? sourceTotal
            : (long)Math.Floor((sourceTotal - 1) * (48000.0 / _rate)) + 1;
        var count = checked((int)Math.Max(0, outputEnd - _outputFrames));
        if (count > 48000 * 4) throw new ArgumentException("Link PCM output budget exceeded.");
        var output = new short[count * 2];
        for (var frame = 0; frame < count; frame++)
        {
            // Position relative to this packet's first frame. Continuing the example, output frame
            // 479 maps to 479 × 0.91875 − 441 = −0.91875, so index −1 blends the previous packet's
            // last frame with input[0] at weight 0.08125.
            var source = (_outputFrames + frame) * (_rate / 48000.0) - _sourceFrames;
            var index = (int)Math.Floor(source);
            var blend = source - index;
            var next = Math.Min(index + 1, sourceEnd - 1);
            for (var channel = 0; channel < 2; channel++)
            {
                // Mono input feeds both output channels.
                var fromChannel = Math.Min(channel, _channels - 1);
                var first = index < 0 && _hasPrevious
                    ? (channel == 0 ? _lastLeft : _lastRight)
                    : input[Math.Clamp(index, 0, sourceEnd - 1) * _channels + fromChannel];
                var second = input[Math.Clamp(next, 0, sourceEnd - 1) * _channels + fromChannel];
                output[frame * 2 + channel] = (short)Math.Clamp(
                    (int)Math.Round(first + (second - first) * blend), short.MinValue, short.MaxValue);
            }
        }
        // With mono input, both saved values are the same sample.
        _lastLeft = input[(sourceEnd - 1) * _channels];
        _lastRight = input[(sourceEnd - 1) * _channels + _channels - 1];
        _hasPrevious = true;
        _sourceFrames += sourceEnd;
        _outputFrames += count;
        if (packetTimestampUs is not null) _lastPacketTimestampUs = packetTimestampUs;
        return output;
    }
}

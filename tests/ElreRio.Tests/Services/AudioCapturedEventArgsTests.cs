/*
 * Checks how AudioCapturedEventArgs backdates a packet's capture time. It takes the callback's
 * Stopwatch timestamp and subtracts the time span of the packet's bytes, which is worked out from
 * their length, sample rate, bit depth and channel count.
 */
using System.Diagnostics;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

public sealed class AudioCapturedEventArgsTests
{
    [Fact]
    public void CaptureTimestamp_IsTheCallbackTimeLessThePacketLength()
    {
        const long callback = 1_000_000_000;
        // 1920 bytes of 16-bit stereo at 48 kHz are 480 frames: 10 ms.
        var packet = new AudioCapturedEventArgs(new byte[1920], 1920, 48000, 16, 2, callback);
        Assert.Equal(callback - Stopwatch.Frequency / 100, packet.CaptureTimestamp);

        // Float capture of the same length and format: 4 bytes a sample, so 5 ms.
        var floats = new AudioCapturedEventArgs(new byte[1920], 1920, 48000, 32, 2, callback, ieeeFloat: true);
        Assert.Equal(callback - Stopwatch.Frequency / 200, floats.CaptureTimestamp);
        Assert.True(floats.IsIeeeFloat);
    }

    [Fact]
    public void UnknownCallbackTime_OrFormat_LeavesNothingSubtracted()
    {
        // With no callback time the timestamp is 0. With a sample rate of 0, or a 4-bit depth, the
        // callback time of 500 is kept whole.
        Assert.Equal(0, new AudioCapturedEventArgs(new byte[1920], 1920, 48000, 16, 2).CaptureTimestamp);
        Assert.Equal(500, new AudioCapturedEventArgs(new byte[1920], 1920, 0, 16, 2, 500).CaptureTimestamp);
        Assert.Equal(500, new AudioCapturedEventArgs(new byte[1920], 1920, 48000, 4, 2, 500).CaptureTimestamp);
    }
}

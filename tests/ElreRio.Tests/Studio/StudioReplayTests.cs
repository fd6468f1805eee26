/*
 * Tests the replay buffer that keeps the last seconds of encoded program. It needs both headers
 * before media and opens on keyframes. It trims to its duration and clears on a time jump or a
 * changed header. Leases let a highlight window be cut once its post-roll has arrived.
 */
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

public class StudioReplayTests
{
    private static StudioPacket Video(long us, bool key) => new(new byte[100], 0, us, key);
    private static StudioPacket Audio(long us) => new(new byte[20], 1, us, false);

    /// <summary>Headers, then video every 100 ms (key every second) and audio every 20 ms.</summary>
    private static StudioReplayBuffer Filled(long untilUs, int seconds = 32)
    {
        var buffer = new StudioReplayBuffer(seconds);
        buffer.Offer(new StudioPacket([1, 2, 3], 2, 0, false));
        buffer.Offer(new StudioPacket([4, 5], 3, 0, false));
        // Audio runs at time + 1, so it never shares a timestamp with video. Video falls on every
        // 100 ms and is a keyframe on every whole second.
        for (long time = 0; time <= untilUs; time += 20_000)
        {
            if (time % 100_000 == 0) buffer.Offer(Video(time, key: time % 1_000_000 == 0));
            buffer.Offer(Audio(time + 1));
        }
        return buffer;
    }

    [Fact]
    public void Snapshot_starts_at_a_keyframe_with_both_headers_first()
    {
        var buffer = Filled(5_000_000);

        // The last packet is at 5_000_001, so two seconds back is 3_000_000, which is a keyframe.
        // The clip starts there, after the two headers.
        var clip = buffer.Snapshot(2);

        Assert.Equal((2, 0L), (clip[0].Kind, clip[0].Microseconds));
        Assert.Equal((3, 0L), (clip[1].Kind, clip[1].Microseconds));
        var first = clip[2];
        Assert.True(first is { Kind: 0, KeyFrame: true });
        Assert.Equal(3_000_000, first.Microseconds);
        Assert.All(clip.Skip(2), packet => Assert.InRange(packet.Microseconds, 3_000_000, 5_000_001));
    }

    [Fact]
    public void Buffer_trims_to_its_duration_and_reopens_on_a_keyframe()
    {
        // A 3-second buffer fed 10 seconds keeps between 2 and 3 seconds. Asking for 30 seconds
        // returns only what is kept, starting at a keyframe at or after 7 s.
        var buffer = Filled(10_000_000, seconds: 3);
        Assert.InRange(buffer.Seconds, 2, 3);
        var clip = buffer.Snapshot(30);
        Assert.True(clip[2] is { Kind: 0, KeyFrame: true });
        Assert.True(clip[2].Microseconds >= 7_000_000);
    }

    [Fact]
    public void Media_must_wait_for_both_headers_and_open_on_a_keyframe()
    {
        var buffer = new StudioReplayBuffer();
        // Video is refused before the headers arrive. Once both headers are in, audio and non-key
        // video are still refused until a keyframe opens the buffer.
        Assert.False(buffer.Offer(Video(0, key: true)));
        buffer.Offer(new StudioPacket([1], 2, 0, false));
        buffer.Offer(new StudioPacket([2], 3, 0, false));
        Assert.False(buffer.Offer(Audio(10)));
        Assert.False(buffer.Offer(Video(20, key: false)));
        Assert.True(buffer.Offer(Video(30, key: true)));
    }

    [Fact]
    public void A_time_jump_clears_the_buffer_and_stales_earlier_leases()
    {
        var buffer = Filled(3_000_000);
        // The lease starts at 2_000_000, a keyframe inside the buffered range.
        Assert.True(buffer.TryCaptureMediaLease(2_000_000, out var lease));
        Assert.True(buffer.IsCurrent(lease));

        // Jumping from about 3 s to 9 s empties the buffer and makes older leases stale.
        buffer.Offer(Video(9_000_000, key: true));

        Assert.False(buffer.IsCurrent(lease));
        Assert.Equal(0, buffer.Seconds);
        Assert.Throws<InvalidOperationException>(() => buffer.SnapshotWindow(lease, 0));
    }

    [Fact]
    public void Highlight_window_waits_for_the_post_roll()
    {
        var buffer = Filled(4_000_000);
        Assert.True(buffer.TryCaptureMediaLease(2_000_000, out var lease));
        // A 3-second post-roll needs media up to 5 s, but the buffer only reaches about 4 s, so
        // the call throws.
        Assert.Throws<InvalidOperationException>(() => buffer.SnapshotWindow(lease, 3_000_000));

        // With a 1-second post-roll the window runs from the 2 s keyframe to 3 s.
        var clip = buffer.SnapshotWindow(lease, 1_000_000, targetSeconds: 1);

        Assert.Equal(2_000_000, clip[2].Microseconds);
        Assert.Equal(3_000_000, clip.Max(packet => packet.Microseconds));
        // No lease can start at 5 s, past the buffered media, and a default lease is invalid.
        Assert.False(buffer.TryCaptureMediaLease(5_000_000, out _));
        Assert.False(new StudioReplayMediaLease().IsValid);
    }

    [Fact]
    public void Changed_header_drops_media_encoded_against_the_old_one()
    {
        var buffer = Filled(2_000_000);
        // Offering identical header bytes again keeps the media. Different bytes at 613 clear it.
        buffer.Offer(new StudioPacket([1, 2, 3], 2, 0, false));
        Assert.True(buffer.Seconds > 0);
        buffer.Offer(new StudioPacket([9], 2, 0, false));
        Assert.Equal(0, buffer.Seconds);
    }
}

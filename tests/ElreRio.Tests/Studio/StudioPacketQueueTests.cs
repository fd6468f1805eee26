/*
 * Covers the live output's packet queue. Media is accepted only after a video keyframe opens the
 * queue, and refused or flushed packets are counted in Dropped. A backlog longer than half a
 * second is flushed, configuration packets are stored apart, and a pending take completes on the
 * next offer.
 */
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

public class StudioPacketQueueTests
{
    /// <summary>
    /// Kind 0 is video and kind 1 is audio. Kinds 2 and 3 are the video and audio configuration,
    /// read back through Configuration().
    /// </summary>
    private static StudioPacket Video(long us, bool key, int size = 10) => new(new byte[size], 0, us, key);
    private static StudioPacket Audio(long us) => new(new byte[4], 1, us, false);

    [Fact]
    public async Task Queue_starts_at_a_keyframe_and_hands_packets_on_in_order()
    {
        var queue = new StudioPacketQueue();
        Assert.False(queue.TryOffer(Audio(0)));
        Assert.False(queue.TryOffer(Video(0, key: false)));
        Assert.True(queue.TryOffer(Video(10, key: true)));
        Assert.True(queue.TryOffer(Audio(20)));

        Assert.Equal(10, (await queue.TakeAsync(CancellationToken.None)).Microseconds);
        Assert.Equal(20, (await queue.TakeAsync(CancellationToken.None)).Microseconds);
        // The audio and the non-key video offered before the keyframe are the two that were
        // dropped.
        Assert.Equal(2, queue.Dropped);
    }

    [Fact]
    public void Backlog_over_half_a_second_is_flushed_and_waits_for_a_keyframe()
    {
        var queue = new StudioPacketQueue();
        queue.TryOffer(Video(0, key: true));
        queue.TryOffer(Audio(100_000));

        // Audio at 600_001 µs against the queued packet at 0 spans more than 500 ms. The backlog
        // is flushed, and the new packet is refused too, giving 2 + 1 = 3 dropped.
        Assert.False(queue.TryOffer(Audio(600_001)));

        var snapshot = queue.Snapshot();
        Assert.Equal(0, snapshot.Packets);
        Assert.True(snapshot.WaitingForKeyframe);
        Assert.Equal(3, queue.Dropped);
        Assert.True(queue.TryOffer(Video(600_002, key: true)));
    }

    [Fact]
    public void Oversized_packets_are_dropped_and_configuration_is_kept_apart()
    {
        var queue = new StudioPacketQueue();
        Assert.True(queue.TryOffer(new StudioPacket([1, 2], 2, 0, false)));
        // One byte over 2 MiB is refused. The configuration packet is neither queued nor counted
        // as dropped.
        Assert.False(queue.TryOffer(Video(0, key: true, size: 2 * 1024 * 1024 + 1)));
        Assert.Equal(1, queue.Dropped);
        Assert.Equal(new byte[] { 1, 2 }, queue.Configuration().Video);
        Assert.Equal(0, queue.Snapshot().Packets);
    }

    [Fact]
    public async Task Take_waits_for_the_next_offer()
    {
        var queue = new StudioPacketQueue();
        var take = queue.TakeAsync(CancellationToken.None).AsTask();
        // The take is still pending because nothing has been offered.
        Assert.False(take.IsCompleted);
        queue.TryOffer(Video(5, key: true));
        Assert.Equal(5, (await take.WaitAsync(TimeSpan.FromSeconds(5))).Microseconds);
    }

    [Fact]
    public void Reconnect_drops_the_backlog_and_keeps_configuration()
    {
        var queue = new StudioPacketQueue();
        queue.TryOffer(new StudioPacket([7], 3, 0, false));
        queue.TryOffer(Video(0, key: true));
        queue.Reconnect();
        // After Reconnect nothing is queued and the queue again waits for a keyframe, while the
        // stored configuration survives.
        Assert.Equal((0, 0, true), queue.Snapshot());
        Assert.Equal(new byte[] { 7 }, queue.Configuration().Audio);
    }
}

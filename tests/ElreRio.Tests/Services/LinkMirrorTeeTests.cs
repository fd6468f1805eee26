/*
 * Checks LinkMirrorTee, which takes the Link stream's format, configuration, access units and PCM
 * and forwards them to one attached sink pair. Attach needs a known video format and a
 * configuration received since the last format change. It replays that configuration to the new
 * sink and drops units until a key frame. Later format changes restart the video sink, and a
 * failing audio sink is cut off without ending the tee.
 */
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

public sealed class LinkMirrorTeeTests
{
    private sealed class VideoSink : IAndroidVideoSink
    {
        public readonly List<bool> Units = new();
        public int Configurations;
        public readonly List<int> StartedWidths = new();
        /// <summary>
        /// Returned from StartAsync, so a test can hold a restart open by swapping in a pending
        /// task.
        /// </summary>
        public Task Started = Task.CompletedTask;
        public Task StartAsync(int width, int height, double fps, CancellationToken cancellationToken) { StartedWidths.Add(width); return Started; }
        public void SetConfiguration(ReadOnlySpan<byte> annexB) => Configurations++;
        public void PushAccessUnit(ReadOnlySpan<byte> annexB, long presentationTimestampUs, bool keyFrame) => Units.Add(keyFrame);
        public void Stop() { }
    }

    private sealed class FailingAudioSink : IAndroidAudioSink
    {
        public int Pushed;
        public Task StartAsync(int sampleRate, int bitsPerSample, int channels, CancellationToken cancellationToken) => Task.CompletedTask;
        /// <summary>
        /// Counts the push, then throws every time.
        /// </summary>
        public void PushPcm(ReadOnlySpan<byte> pcmS16Le, long presentationTimestampUs) { Pushed++; throw new InvalidDataException("dead"); }
        public void Suspend() { }
        public void Stop() { }
    }

    [Fact]
    public async Task Attach_DropsAccessUnitsUntilKeyFrame()
    {
        var tee = new LinkMirrorTee();
        tee.OnVideoFormat(1280, 720, 30);
        tee.OnConfiguration(new byte[] { 0, 0, 0, 1, 0x67 });
        var video = new VideoSink();
        await tee.AttachAsync(video, null, CancellationToken.None);

        // The delta before the first key frame is dropped; the key frame and the delta after it
        // get through.
        tee.OnAccessUnit(new byte[] { 1 }, 0, keyFrame: false);
        tee.OnAccessUnit(new byte[] { 2 }, 1, keyFrame: true);
        tee.OnAccessUnit(new byte[] { 3 }, 2, keyFrame: false);

        // The configuration held before attach is given to the sink once.
        Assert.Equal(1, video.Configurations);
        Assert.Equal(new[] { true, false }, video.Units);
    }

    [Fact]
    public async Task Attach_RefusesUnknownFormatAndSecondOwner()
    {
        var tee = new LinkMirrorTee();
        await Assert.ThrowsAsync<InvalidOperationException>(() => tee.AttachAsync(new VideoSink(), null, CancellationToken.None));

        tee.OnVideoFormat(640, 360, 30);
        // A format change drops the old configuration: attach waits for the new one.
        Assert.False(tee.CanAttach);
        tee.OnConfiguration(new byte[] { 0, 0, 0, 1 });
        await tee.AttachAsync(new VideoSink(), null, CancellationToken.None);
        // A second attach while a sink is attached is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => tee.AttachAsync(new VideoSink(), null, CancellationToken.None));
    }

    [Fact]
    public async Task Restart_FollowsSizeAndConfigurationThatArriveWhileItRuns()
    {
        var tee = new LinkMirrorTee();
        tee.OnVideoFormat(640, 360, 30);
        tee.OnConfiguration(new byte[] { 0, 0, 0, 1 });
        var video = new VideoSink();
        await tee.AttachAsync(video, null, CancellationToken.None);
        var restart = new TaskCompletionSource();
        // From here on, restarts wait on this task until the test completes it.
        video.Started = restart.Task;

        // Two size changes and a new configuration arrive while the first restart is still
        // pending.
        tee.OnVideoFormat(1280, 720, 30);
        tee.OnVideoFormat(1920, 1080, 30);
        tee.OnConfiguration(new byte[] { 0, 0, 0, 1, 0x67 });
        restart.SetResult();
        // The restart completes asynchronously, so the count is polled with Volatile.Read to see
        // the write made on another thread.
        for (var i = 0; i < 100 && Volatile.Read(ref video.Configurations) < 2; i++) await Task.Delay(20);

        // Each size change restarted the sink, including the one that came mid-restart, and both
        // configurations reached it.
        Assert.Equal(new[] { 640, 1280, 1920 }, video.StartedWidths);
        Assert.Equal(2, video.Configurations);
    }

    [Fact]
    public async Task FailedAudioSink_IsDetachedWhileVideoKeepsFlowing()
    {
        var tee = new LinkMirrorTee();
        tee.OnVideoFormat(640, 360, 30);
        tee.OnAudioFormat(48000, 16, 2);
        tee.OnConfiguration(new byte[] { 0, 0, 0, 1 });
        var video = new VideoSink();
        var audio = new FailingAudioSink();
        var ended = false;
        tee.Ended += _ => ended = true;
        await tee.AttachAsync(video, audio, CancellationToken.None);

        // The first push throws and detaches the audio sink, so the second push never reaches it.
        tee.OnPcm(new byte[4], 0);
        tee.OnPcm(new byte[4], 1);
        tee.OnAccessUnit(new byte[] { 1 }, 0, keyFrame: true);

        Assert.Equal(1, audio.Pushed);
        // The failure neither deactivates the tee nor raises Ended, and the video key frame still
        // reaches its sink.
        Assert.True(tee.IsActive);
        Assert.False(ended);
        Assert.Single(video.Units);
    }
}

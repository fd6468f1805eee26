/*
 * Covers AndroidPhoneSourceService through its static stop and switch decisions and through one
 * instance built with stub sinks. Only the audio sink records anything, a count of Suspend calls,
 * which the test reads after turning audio on and off and then after disposal.
 */
using SelvoNor.Services;

namespace ElreRio.Tests.Capture;

// The phone source rules the capture service leans on: a stop waits for any running recording,
// and turning phone audio off silences the audio sink at once; a disposed source refuses work.
public sealed class PhoneSourceLifecycleTests
{
    [Fact]
    public void Stop_IsDeferredWhileEitherRecordingRuns()
    {
        // A stop is deferred when either recording flag is true; it stops at once only when both
        // are false.
        Assert.Equal(AndroidPhoneSourceStopDecision.StopNow, AndroidPhoneSourceService.DecideStop(false, false));
        Assert.Equal(AndroidPhoneSourceStopDecision.DeferUntilRecordingEnds, AndroidPhoneSourceService.DecideStop(true, false));
        Assert.Equal(AndroidPhoneSourceStopDecision.DeferUntilRecordingEnds, AndroidPhoneSourceService.DecideStop(false, true));
        // Switching sessions is allowed only while no recording is active.
        Assert.False(AndroidPhoneSourceService.CanSwitchSession(recordingActive: true));
        Assert.True(AndroidPhoneSourceService.CanSwitchSession(recordingActive: false));
    }

    [Fact]
    public async Task AudioOff_SuspendsTheSink_AndADisposedSourceRefusesIt()
    {
        var audio = new AudioSink();
        // Only the video and audio sinks are real objects; the other constructor arguments are
        // null or literal values.
        var source = new AndroidPhoneSourceService(new VideoSink(), null, null, audio, null, true, null);

        // Turning audio on does not suspend the sink; turning it off suspends it exactly once.
        await source.SetAudioEnabledAsync(true);
        Assert.Equal(0, audio.Suspends);
        await source.SetAudioEnabledAsync(false);
        Assert.Equal(1, audio.Suspends);

        // After disposal the state is Stopped, and further audio toggles throw
        // ObjectDisposedException.
        await source.DisposeAsync();
        Assert.Equal(AndroidPhoneSourceState.Stopped, source.CurrentStatus.State);
        await Assert.ThrowsAsync<ObjectDisposedException>(() => source.SetAudioEnabledAsync(true));
    }

    /// <summary>
    /// A no-op video sink; the test never checks video.
    /// </summary>
    private sealed class VideoSink : IAndroidVideoSink
    {
        public Task StartAsync(int width, int height, double fps, CancellationToken cancellationToken) => Task.CompletedTask;
        public void SetConfiguration(ReadOnlySpan<byte> annexB) { }
        public void PushAccessUnit(ReadOnlySpan<byte> annexB, long presentationTimestampUs, bool keyFrame) { }
        public void Stop() { }
    }

    private sealed class AudioSink : IAndroidAudioSink
    {
        /// <summary>
        /// Counts Suspend calls, so the test can see that audio-off reached the sink.
        /// </summary>
        public int Suspends;
        public Task StartAsync(int sampleRate, int bitsPerSample, int channels, CancellationToken cancellationToken) => Task.CompletedTask;
        public void PushPcm(ReadOnlySpan<byte> pcmS16Le, long presentationTimestampUs) { }
        public void Suspend() => Suspends++;
        public void Stop() { }
    }
}

using SelvoNor.CoreLogic;
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

public class StudioSessionTests
{
    private static StudioSession Session(bool paid) =>
        new(_ => () => paid);

    [Fact]
    public async Task Recording_is_refused_without_the_membership_feature()
    {
        await using var session = Session(paid: false);

        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => session.StartRecordingAsync(
            Path.Combine(Path.GetTempPath(), "studio-refused.mp4"), 0, null, WindowsMembershipFeature.StudioRecording));

        Assert.False(session.HasRecording);
        Assert.Equal("stopped", session.RecordState);
    }

    [Fact]
    public async Task A_program_that_fails_to_start_leaves_no_session_owning_it()
    {
        await using var session = Session(paid: true);

        await Assert.ThrowsAsync<ArgumentException>(() => session.StartAsync(0, new StudioOutputSettings(1000, 500, 30, 6_000_000)));
        // No capture_core here: the native start fails, and the session gives the program back.
        await Assert.ThrowsAnyAsync<Exception>(() => session.StartAsync(0, StudioOutputSettings.Default));

        Assert.False(StudioSession.IsActive);
        Assert.False(session.CanStartRecording);
        Assert.False(session.CanStartLive);
        Assert.False(session.TryCaptureReplaySessionGeneration(out _));
    }

    [Fact]
    public async Task Outputs_need_a_started_program_and_stopping_nothing_is_confirmed()
    {
        await using var session = Session(paid: true);

        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            session.StartLiveAsync(StudioDestination.Parse("rtmp://127.0.0.1/live", "key")));
        await Assert.ThrowsAsync<InvalidOperationException>(() => session.StartReplayAsync(StudioReplayStartAdmission.Program));
        var stop = await session.StopReplayWithResultAsync();

        Assert.Equal("stopped", session.LiveState);
        Assert.True(stop.IsConfirmed);
        Assert.False(stop.BufferWasActive);
        Assert.Equal(StudioReplayEncoderDisposition.NotRunning, stop.Encoder);
    }
}

/*
 * Drives StudioSession without the native capture core, using a membership check that returns a
 * fixed answer. An unpaid session refuses recording, a program that fails to start is given back,
 * and outputs are refused before a program runs. With its private started flag and replay buffer
 * set through reflection, one routed packet stream feeds a recording, a live stream to a local
 * test server and a saved replay clip. Each test disposes its session with await using.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

public class StudioSessionTests
{
    /// <summary>
    /// The factory ignores its argument and returns a check that yields the fixed paid value.
    /// </summary>
    private static StudioSession Session(bool paid) =>
        new(_ => () => paid);

    [Fact]
    public async Task Recording_is_refused_without_the_membership_feature()
    {
        await using var session = Session(paid: false);

        // The unpaid check makes StartRecordingAsync throw before any recording exists, so
        // RecordState stays "stopped".
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => session.StartRecordingAsync(
            Path.Combine(Path.GetTempPath(), "studio-refused.mp4"), 0, null, WindowsMembershipFeature.StudioRecording));

        Assert.False(session.HasRecording);
        Assert.Equal("stopped", session.RecordState);
    }

    [Fact]
    public async Task A_program_that_fails_to_start_leaves_no_session_owning_it()
    {
        await using var session = Session(paid: true);

        // These output settings are rejected as an argument; the default ones pass that check, but
        // the native start then fails.
        await Assert.ThrowsAsync<ArgumentException>(() => session.StartAsync(0, new StudioOutputSettings(1000, 500, 30, 6_000_000)));
        // No capture_core here: the native start fails, and the session gives the program back.
        await Assert.ThrowsAnyAsync<Exception>(() => session.StartAsync(0, StudioOutputSettings.Default));

        // IsActive is read on the type, so a failed start must leave no session counted as active,
        // and nothing that needs a started program is offered.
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
        // Stopping a replay that never ran still reports confirmed, with no active buffer and the
        // encoder NotRunning.
        var stop = await session.StopReplayWithResultAsync();

        Assert.Equal("stopped", session.LiveState);
        Assert.True(stop.IsConfirmed);
        Assert.False(stop.BufferWasActive);
        Assert.Equal(StudioReplayEncoderDisposition.NotRunning, stop.Encoder);
    }

    [Fact]
    public async Task One_set_of_routed_packets_goes_live_is_recorded_and_saves_a_replay_clip()
    {
        // Port 0 lets the system choose a free port, which is read back below for the RTMP
        // address.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var release = new TaskCompletionSource();
        var recording = Path.Combine(Path.GetTempPath(), $"studio-program-{Guid.NewGuid():N}.mp4");
        var clip = Path.ChangeExtension(recording, ".clip.mp4");
        try
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The test server from StudioRtmpClientTests accepts the publish and keeps serving
            // until release is set in finally.
            _ = StudioRtmpClientTests.ServeAsync(listener, refusePublish: false,
                received => received.Any(message => message.Type == 8 && message.Payload[1] == 1), release.Task);
            await using var session = Session(paid: true);
            // No capture_core here: the program stands as started, with a program replay holding the encoder, so
            // the recording and live join that encoder; the test routes the packets the encoder would.
            var field = BindingFlags.NonPublic | BindingFlags.Instance;
            // The session now behaves as a started program with a replay holding the encoder.
            // Without this, StartRecordingAsync and StartLiveAsync throw
            // InvalidOperationException, as the previous test shows.
            typeof(StudioSession).GetField("_started", field)!.SetValue(session, true);
            typeof(StudioSession).GetField("_replay", field)!.SetValue(session, new StudioReplayBuffer());
            byte[] sps = [0x67, 0x64, 0x00, 0x1f, 0xac], pps = [0x68, 0xee, 0x3c, 0x80], idr = [0, 0, 0, 1, 0x65, 0x88, 0x84];
            long time = 1_000_000;

            await session.StartRecordingAsync(recording, 0, null, WindowsMembershipFeature.StudioRecording);
            var live = session.StartLiveAsync(StudioDestination.Parse($"rtmp://127.0.0.1:{port}/live", "key"));
            // More than a second of media, so that the replay holds a clip.
            for (; time < 11_000_000 && (!live.IsCompleted || time <= 2_100_000); time += 100_000)
            {
                // Each round routes the parameter sets, another packet, the access unit at the
                // current time and a packet 10_000 later. Time starts at 1_000_000 and advances
                // 100_000 per round; the loop stops once live has completed and time is past
                // 2_100_000, or at 11_000_000.
                session.Route(new StudioPacket([0, 0, 0, 1, .. sps, 0, 0, 0, 1, .. pps], 2, 0, false));
                session.Route(new StudioPacket([0x11, 0x90], 3, 0, false));
                session.Route(new StudioPacket(idr, 0, time, true));
                session.Route(new StudioPacket([0x21, 0x10], 1, time + 10_000, false));
                await Task.Delay(50);
            }
            // The live start must finish within ten seconds; the recording is then stopped and the
            // replay saved as a clip.
            await live.WaitAsync(TimeSpan.FromSeconds(10));
            await session.StopRecordingAsync();
            await session.SaveReplayAsync(clip, highlight: false);

            Assert.Equal("live", session.LiveState);
            // RecordingSavedPath is awaited to get the finished file's path.
            Assert.Equal(recording, await session.RecordingSavedPath!);
            foreach (var file in new[] { File.ReadAllBytes(recording), File.ReadAllBytes(clip) })
            {
                // The access unit as a length-prefixed sample, and the parameter sets in avcC.
                Assert.True(file.AsSpan().IndexOf((byte[])[0, 0, 0, 3, 0x65, 0x88, 0x84]) > 0);
                Assert.True(file.AsSpan().IndexOf((byte[])[0xe1, 0, 5, .. sps]) > 0);
            }
        }
        finally
        {
            // The server, the listener and both files are released whether or not the asserts
            // passed.
            release.TrySetResult();
            listener.Stop();
            File.Delete(recording);
            File.Delete(clip);
        }
    }
}
